// Stand-in for the game's WorldMap: the explored map cells of the current world. No map file is
// read or written.
using Terraria.IO;

namespace Terraria.Map
{
	public partial class WorldMap
	{
		private readonly MapTile[,] _tiles;

		public WorldMap(int maxWidth, int maxHeight)
		{
			_tiles = new MapTile[maxWidth, maxHeight];
		}

		public MapTile this[int x, int y] => x >= 0 && y >= 0 && x < _tiles.GetLength(0) && y < _tiles.GetLength(1) ? _tiles[x, y] : default;

		public void Load() { }

		public static bool TryGetMapPath(PlayerFileData playerFileData, WorldFileData worldFileData, out string mapPath)
		{
			mapPath = null;
			return false;
		}
	}
}
