// Stand-in for the game's dungeon styles: which bricks and walls each style of dungeon section uses.
using System.Collections.Generic;
using Terraria.GameContent.Generation.Dungeon.Features;
using Terraria.GameContent.Generation.Dungeon.Rooms;

namespace Terraria.GameContent.Generation.Dungeon
{
	public class DungeonGenerationStyleData
	{
		public byte Style;
		public ushort BrickTileType;
		public ushort BrickCrackedTileType;
		public ushort PitTrapTileType;
		public ushort BrickWallType;

		/// <summary>Whether a feature may be made at (x, y): there the stand-in only asks that it is inside the world.</summary>
		public bool CanGenerateFeatureAt(DungeonData data, DungeonRoom room, DungeonFeature feature, int x, int y) => WorldGen.InWorld(x, y, 10);
	}

	public static class DungeonGenerationStyles
	{
		public static class DungeonStyle
		{
			public const byte Corrupt = 1;
			public const byte Crimson = 2;
			public const byte Jungle = 3;
			public const byte Hive = 4;
			public const byte Desert = 5;
			public const byte Snow = 6;
			public const byte Cavern = 7;
		}

		public static readonly DungeonGenerationStyleData Desert = new DungeonGenerationStyleData { Style = DungeonStyle.Desert };
		public static readonly DungeonGenerationStyleData Snow = new DungeonGenerationStyleData { Style = DungeonStyle.Snow };
		public static readonly DungeonGenerationStyleData Cavern = new DungeonGenerationStyleData { Style = DungeonStyle.Cavern };

		/// <summary>The style among styles whose bricks are the given tile type, or null.</summary>
		public static DungeonGenerationStyleData GetStyleForTile(List<DungeonGenerationStyleData> styles, int tileType)
		{
			foreach (DungeonGenerationStyleData style in styles)
				if (style.BrickTileType == tileType || style.BrickCrackedTileType == tileType || style.PitTrapTileType == tileType)
					return style;
			return null;
		}
	}
}
