// Stand-in for the game's MapHelper. The game's map colour tables are not rebuilt: Initialize gives
// every tile and wall its own lookup entry with a placeholder colour (hues spread by the golden
// angle), and there are no per-block option counts.
using Microsoft.Xna.Framework;
using Terraria.ID;

namespace Terraria.Map
{
	public static partial class MapHelper
	{
		public static ushort[] tileLookup = new ushort[TileID.Count];
		public static ushort[] wallLookup = new ushort[WallID.Count];
		public static int[] tileOptionCounts;
		public static int[] wallOptionCounts;
		public static Color[] colorLookup;

		/// <summary>The lookups are ready from the start, as the game's are after it loads.</summary>
		static MapHelper() => Initialize();

		public static void Initialize()
		{
			for (int i = 0; i < tileLookup.Length; i++)
				tileLookup[i] = (ushort)(1 + i);
			for (int i = 1; i < wallLookup.Length; i++)
				wallLookup[i] = (ushort)(tileLookup.Length + i);
			Color[] colors = new Color[1 + tileLookup.Length + wallLookup.Length];
			for (int i = 1; i < colors.Length; i++)
				colors[i] = Main.hslToRgb(i * 0.618034f % 1f, 0.6f, i > tileLookup.Length ? 0.3f : 0.55f);
			colorLookup = colors;
		}

		public static Color GetMapTileXnaColor(MapTile tile, int x, int y)
		{
			if (colorLookup == null)
				Initialize();
			Color color = tile.Type < colorLookup.Length ? colorLookup[tile.Type] : Color.Black;
			float light = tile.Light / 255f;
			return new Color((byte)(color.R * light), (byte)(color.G * light), (byte)(color.B * light), (byte)255);
		}

		/// <summary>The map cell for the world's tile at (i, j): its block, else its wall, else empty.</summary>
		public static MapTile CreateMapTile(int i, int j, byte Light, int option = 0)
		{
			if (colorLookup == null)
				Initialize();
			Tile tile = Framing.GetTileSafely(i, j);
			if (tile.active() && tile.type < tileLookup.Length)
				return MapTile.Create(tileLookup[tile.type], Light, tile.color());
			if (tile.wall > 0 && tile.wall < wallLookup.Length)
				return MapTile.Create(wallLookup[tile.wall], Light, tile.wallColor());
			return MapTile.Create(0, Light, 0);
		}

		/// <summary>Does nothing here: the stand-in writes no map files.</summary>
		public static void SaveMap() { }
	}
}
