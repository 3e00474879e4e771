// Stand-in for the game's TileObjectData. The game's table of multi-tile objects is not rebuilt:
// no tile has object data, so every lookup answers null.
using Terraria.DataStructures;
using Terraria.Enums;

namespace Terraria.ObjectData
{
	public partial class TileObjectData
	{
		public int Width = 1;
		public int Height = 1;
		public int CoordinateWidth = 16;
		public int CoordinatePadding = 2;
		public int[] CoordinateHeights = { 16 };
		public int StyleWrapLimit;
		public int StyleLineSkip = 1;
		public bool StyleHorizontal;
		public int AlternatesCount;
		public int RandomStyleRange;
		public TileObjectDirection Direction;
		public Point16 Origin;

		public int CoordinateFullWidth => (CoordinateWidth + CoordinatePadding) * Width;
		public int CoordinateFullHeight
		{
			get
			{
				int height = 0;
				foreach (int row in CoordinateHeights)
					height += row + CoordinatePadding;
				return height;
			}
		}

		/// <summary>
		/// The stub returns style unchanged and ignores alternate and random, while the game folds
		/// them into the placement style.
		/// </summary>
		public int CalculatePlacementStyle(int style, int alternate, int random) => style;

		public static TileObjectData GetTileData(int type, int style, int alternate = 0) => null;

		public static TileObjectData GetTileData(Tile getTile) => null;

		public static bool CustomPlace(int type, int style) => false;

		public static void CallPostPlacementPlayerHook(int tileX, int tileY, int type, int style, int dir, int alternate, TileObject data) { }
	}
}
