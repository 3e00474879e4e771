namespace Terraria.UI
{
	// The client's addition to the game's ItemSlot: the player whose items a slot belongs to while the
	// panel draws someone else's inventory (the player view), so favourites and colours are theirs.
	public partial class ItemSlot
	{
		public static Player BellatroDrawPlayer;
	}
}
