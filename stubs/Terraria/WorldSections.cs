// Stand-in for the game's WorldSections: which sections of the world this client holds.
namespace Terraria
{
	public class WorldSections
	{
		private readonly bool[,] _loaded;

		public WorldSections(int numSectionsX, int numSectionsY) { _loaded = new bool[numSectionsX, numSectionsY]; }

		public bool SectionLoaded(int x, int y) => x >= 0 && y >= 0 && x < _loaded.GetLength(0) && y < _loaded.GetLength(1) && _loaded[x, y];

		public void SetSectionLoaded(int x, int y) => _loaded[x, y] = true;
	}
}
