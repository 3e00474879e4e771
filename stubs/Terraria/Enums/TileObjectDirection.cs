// Stand-in for the game's TileObjectDirection: which way an object is placed.
namespace Terraria.Enums
{
	public enum TileObjectDirection
	{
		None,
		PlaceLeft,
		PlaceRight
	}
}
