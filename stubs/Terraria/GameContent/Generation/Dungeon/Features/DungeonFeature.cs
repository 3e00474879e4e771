// Stand-in for the game's dungeon features (traps, clumps, whole-dungeon passes): their settings
// as plain state. The stand-in builds none: a local feature reports that it was not made.
using Microsoft.Xna.Framework;
using Terraria.GameContent.Generation.Dungeon.Rooms;

namespace Terraria.GameContent.Generation.Dungeon.Features
{
	public class DungeonFeatureSettings
	{
	}

	public abstract class DungeonFeature
	{
		public DungeonFeatureSettings settings;
		public bool generated;

		protected DungeonFeature(DungeonFeatureSettings settings)
		{
			this.settings = settings;
		}

		public virtual bool GenerateFeature(DungeonData data, int x, int y) => false;
	}

	public abstract class GlobalDungeonFeature : DungeonFeature
	{
		protected GlobalDungeonFeature(DungeonFeatureSettings settings) : base(settings) { }

		public abstract bool GenerateFeature(DungeonData data);
	}

	public class DungeonPitTrapSettings : DungeonFeatureSettings
	{
		public DungeonGenerationStyleData Style;
		public int Width;
		public int Height;
		public int EdgeWidth;
		public int EdgeHeight;
		public int TopDensity;
		public DungeonRoom ConnectedRoom;
		public bool Flooded;
	}

	public class DungeonPitTrap : DungeonFeature
	{
		public DungeonPitTrap(DungeonPitTrapSettings settings, bool addToFeatures) : base(settings) { }
	}

	public enum DungeonDropTrapType
	{
		QuickSand,
		DesertFossil,
		Slush,
		Silt
	}

	public class DungeonDropTrapSettings : DungeonFeatureSettings
	{
		public DungeonGenerationStyleData StyleData;
		public DungeonDropTrapType DropTrapType;
	}

	public class DungeonDropTrap : DungeonFeature
	{
		public DungeonDropTrap(DungeonDropTrapSettings settings, bool addToFeatures) : base(settings) { }
	}

	public class DungeonTileClumpSettings : DungeonFeatureSettings
	{
		public int RandomSeed;
		public int Strength;
		public int Steps;
		public ushort TileType;
		public ushort WallType;
		public Rectangle? AreaToGenerateIn;
		public ushort OnlyReplaceThisTileType;
		public ushort OnlyReplaceThisWallType;
	}

	public class DungeonTileClump : DungeonFeature
	{
		public DungeonTileClump(DungeonTileClumpSettings settings, bool addToFeatures) : base(settings) { }
	}
}
