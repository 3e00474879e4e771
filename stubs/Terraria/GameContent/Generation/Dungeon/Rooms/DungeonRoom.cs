// Stand-in for the game's dungeon rooms: a room's style and its inner area.
using Microsoft.Xna.Framework;

namespace Terraria.GameContent.Generation.Dungeon.Rooms
{
	public class DungeonRoomSettings
	{
		public DungeonGenerationStyleData StyleData;
	}

	public class DungeonRoom
	{
		public DungeonRoomSettings settings = new DungeonRoomSettings();
		public Rectangle InnerBounds;

		public virtual void GenerateEarlyDungeonFeaturesInRoom(DungeonData data) { }
	}

	public class BiomeDungeonRoom : DungeonRoom
	{
	}
}
