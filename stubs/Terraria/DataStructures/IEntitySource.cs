// Stand-in for the game's entity sources: what made an item, creature or projectile appear.
namespace Terraria.DataStructures
{
	public interface IEntitySource
	{
		string Context { get; }
	}

	public class EntitySource_BossSpawn : IEntitySource
	{
		public readonly Player Target;

		public EntitySource_BossSpawn(Player target, string context = null)
		{
			Target = target;
			Context = context;
		}

		public string Context { get; }
	}
}
