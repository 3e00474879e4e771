// Stand-in for the game's GetItemSettings: how a picked-up item is announced.
namespace Terraria
{
	public struct GetItemSettings
	{
		public readonly bool LongText;
		public readonly bool NoText;
		public readonly bool CanGoIntoVoidVault;

		public GetItemSettings(bool LongText = false, bool NoText = false, bool CanGoIntoVoidVault = false)
		{
			this.LongText = LongText;
			this.NoText = NoText;
			this.CanGoIntoVoidVault = CanGoIntoVoidVault;
		}
	}
}
