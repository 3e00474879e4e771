// Stand-in for the game's WorldMap: the explored map cells of the current world, revealed where the
// player sees. No map file is read or written.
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

		private bool Holds(int x, int y) => x >= 0 && y >= 0 && x < _tiles.GetLength(0) && y < _tiles.GetLength(1);

		public MapTile this[int x, int y] => Holds(x, y) ? _tiles[x, y] : default;

		/// <summary>Marks the cell explored with the world's block or wall there, at this light.</summary>
		public void UpdateLighting(int x, int y, byte light)
		{
			if (Holds(x, y))
				_tiles[x, y] = MapHelper.CreateMapTile(x, y, light);
		}

		public void Load() { }

		public static bool TryGetMapPath(PlayerFileData playerFileData, WorldFileData worldFileData, out string mapPath)
		{
			mapPath = null;
			return false;
		}
	}
}
