// Stand-in for the game's ProjectileKey: names a projectile by the player that spawned it and its
// index, packed into one number for packets.
namespace Terraria.DataStructures
{
	public struct ProjectileKey
	{
		private readonly int _value;

		public ProjectileKey(int spawner, int index) { _value = (spawner + 1) << 16 | index & 0xFFFF; }

		private ProjectileKey(int value, bool packed) { _value = value; }

		public int Spawner => (_value >> 16) - 1;
		public int Index => _value & 0xFFFF;

		/// <summary>The active projectile this key names, if any.</summary>
		public bool TryGet(out Projectile projectile)
		{
			foreach (Projectile p in Main.projectile)
				if (p != null && p.active && p.key._value == _value && _value != 0)
				{
					projectile = p;
					return true;
				}
			projectile = null;
			return false;
		}

		public static implicit operator int(ProjectileKey key) => key._value;
		public static explicit operator ProjectileKey(int value) => new ProjectileKey(value, true);
	}
}
