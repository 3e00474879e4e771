namespace Terraria.IO
{
	// The client's addition to the game's PlayerFileData.
	public partial class PlayerFileData
	{
		/// <summary>Marks the file as the server's character or as a local one.</summary>
		public void BellatroSetServerSide(bool serverSide) => ServerSideCharacter = serverSide;
	}
}
