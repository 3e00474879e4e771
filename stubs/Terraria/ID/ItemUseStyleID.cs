// Stand-in for the game's ItemUseStyleID: every use style, as the client lists them by reflection.
namespace Terraria.ID
{
	public partial class ItemUseStyleID
	{
		public const int None = 0;
		public const int Swing = 1;
		public const int EatFood = 2;
		public const int Thrust = 3;
		public const int HoldUp = 4;
		public const int Shoot = 5;
		public const int DrinkLong = 6;
		public const int DrinkOld = 7;
		public const int GolfPlay = 8;
		public const int DrinkLiquid = 9;
		public const int HiddenAnimation = 10;
		public const int MowTheLawn = 11;
		public const int Guitar = 12;
		public const int Rapier = 13;
		public const int RaiseLamp = 14;
	}
}
