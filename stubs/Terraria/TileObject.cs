// Stand-in for the game's TileObject: where and how a multi-tile object would be placed. With no
// object data (see TileObjectData) nothing can be placed.
namespace Terraria
{
	public struct TileObject
	{
		public int xCoord;
		public int yCoord;
		public int type;
		public int style;
		public int alternate;
		public int random;

		public static bool CanPlace(int x, int y, int type, int style, int dir, out TileObject objectData, bool onlyCheck = false, int? forcedRandom = null, bool checkStay = false)
		{
			objectData = new TileObject { xCoord = x, yCoord = y, type = type, style = style, random = forcedRandom ?? -1 };
			return false;
		}
	}
}
