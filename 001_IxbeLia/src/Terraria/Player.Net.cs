using IxbeLia.Networking;
using Terraria.IO;

namespace Terraria
{
	// The client's additions to the game's Player for keeping a server-side character.
	public partial class Player
	{
		/// <summary>Writes the player's file as it is, past the client's save handling and the game's
		/// rule that a server-side character is not written.</summary>
		public static void BellatroWritePlayerFile(PlayerFileData playerFile) => InternalSavePlayerFile(playerFile);

		/// <summary>On a server with server-side characters, the character the server sent is written
		/// over your own file when Keep SSC Character is on.</summary>
		static partial void OnSavePlayer(PlayerFileData playerFile, ref bool handled)
		{
			if (!SscSync.ShouldSync(playerFile))
				return;
			SscSync.Save(playerFile);
			handled = true;
		}
	}
}
