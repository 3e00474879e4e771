// Stand-in for the game's Framing: only the safe tile lookup.
namespace Terraria
{
	public static partial class Framing
	{
		/// <summary>The tile at (i, j), made if the slot is empty; a loose blank tile outside the world.</summary>
		public static Tile GetTileSafely(int i, int j)
		{
			if (Main.tile == null || i < 0 || j < 0 || i >= Main.tile.GetLength(0) || j >= Main.tile.GetLength(1))
				return new Tile();
			return Main.tile[i, j] ?? (Main.tile[i, j] = new Tile());
		}
	}
}
