// Stand-in for the game's dungeon generation data: the plain state one dungeon is built from
// (its bounds, styles, rooms and features). The stand-in builds no dungeon.
using System.Collections.Generic;
using Terraria.GameContent.Generation.Dungeon.Features;
using Terraria.GameContent.Generation.Dungeon.Rooms;

namespace Terraria.GameContent.Generation.Dungeon
{
	public enum DungeonType
	{
		Default,
		DualDungeon
	}

	public class DungeonBounds
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public int Width => Right - Left;
		public int Height => Bottom - Top;
	}

	public class DungeonGenVars
	{
		public DungeonGenerationStyleData dungeonStyle;
		public List<DungeonGenerationStyleData> dungeonGenerationStyles = new List<DungeonGenerationStyleData>();
	}

	public class DungeonData
	{
		public DungeonType Type;
		public DungeonGenVars genVars = new DungeonGenVars();
		public DungeonBounds dungeonBounds = new DungeonBounds();
		public List<DungeonBounds> outerProgressionBounds = new List<DungeonBounds>();
		public List<DungeonRoom> dungeonRooms = new List<DungeonRoom>();
		public List<DungeonFeature> dungeonFeatures = new List<DungeonFeature>();
		public double dungeonStepScalar = 1.0;
		public bool makeNextPitTrapFlooded;
	}

	public static class DungeonCrawler
	{
		public static DungeonData CurrentDungeonData = new DungeonData();
	}
}
