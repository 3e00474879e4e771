// Stand-in for the game's ItemHoldStyleID: every hold style, as the client lists them by reflection.
namespace Terraria.ID
{
	public partial class ItemHoldStyleID
	{
		public const int None = 0;
		public const int HoldFront = 1;
		public const int HoldUp = 2;
		public const int HoldHeavy = 3;
		public const int HoldGolfClub = 4;
		public const int HoldGuitar = 5;
		public const int HoldLamp = 6;
	}
}
