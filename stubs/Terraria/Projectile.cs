// Stand-in for the game's Projectile: plain projectile state and NewProjectile, which fills a free
// slot of Main.projectile. It runs no AI: Update only moves it by its velocity and counts down.
using Microsoft.Xna.Framework;
using Terraria.DataStructures;

namespace Terraria
{
	public partial class Projectile
	{
		public int whoAmI;
		public bool active;
		public int type;
		public int owner = 255;
		public int identity;
		public ProjectileKey key;
		public Vector2 position;
		public Vector2 velocity;
		public int width;
		public int height;
		public float rotation;
		public int direction;
		public int spriteDirection = 1;
		public float[] ai = new float[3];
		public int damage;
		public int originalDamage;
		public float knockBack;
		public bool friendly;
		public bool hostile;
		public int timeLeft;
		public int bannerIdToRespondTo;

		public Vector2 Center
		{
			get => new Vector2(position.X + width / 2f, position.Y + height / 2f);
			set => position = new Vector2(value.X - width / 2f, value.Y - height / 2f);
		}

		public Vector2 Bottom => new Vector2(position.X + width / 2f, position.Y + height);
		public Rectangle Hitbox => new Rectangle((int)position.X, (int)position.Y, width, height);

		public static ProjectileKey LegacyNetKey(int owner, int identity, bool local) => new ProjectileKey(owner, identity);

		public void SetDefaults(int Type)
		{
			type = Type;
			width = height = 16;
			timeLeft = 3600;
			ai = new float[3];
			damage = originalDamage = 0;
			knockBack = 0f;
			friendly = hostile = false;
		}

		/// <summary>The box the game tests this update for hits (for some projectiles not their hitbox); where the shipped game was patched to call the client.</summary>
		static partial void OnDamageHitbox(Projectile projectile, Rectangle hitbox);

		/// <summary>A projectile was just made in this slot; where the shipped game was patched to call the client.</summary>
		static partial void OnNewProjectile(int index);

		public void Update(int i)
		{
			if (!active)
				return;
			position += velocity;
			OnDamageHitbox(this, Hitbox);
			if (--timeLeft <= 0)
				active = false;
		}

		public static int NewProjectile(IEntitySource spawnSource, Vector2 position, Vector2 velocity, int Type, int Damage, float KnockBack, int Owner = -1, float ai0 = 0f, float ai1 = 0f, float ai2 = 0f)
			=> NewProjectile(spawnSource, position.X, position.Y, velocity.X, velocity.Y, Type, Damage, KnockBack, Owner, ai0, ai1, ai2);

		/// <summary>Fills the first free slot with a projectile centred at (X, Y); returns its index, or Main.maxProjectiles when all are taken.</summary>
		public static int NewProjectile(IEntitySource spawnSource, float X, float Y, float SpeedX, float SpeedY, int Type, int Damage, float KnockBack, int Owner = -1, float ai0 = 0f, float ai1 = 0f, float ai2 = 0f)
		{
			if (Owner == -1)
				Owner = Main.myPlayer;
			for (int i = 0; i < Main.maxProjectiles; i++)
			{
				Projectile projectile = Main.projectile[i] ?? (Main.projectile[i] = new Projectile());
				if (projectile.active)
					continue;
				projectile.SetDefaults(Type);
				projectile.whoAmI = projectile.identity = i;
				projectile.active = true;
				projectile.owner = Owner;
				projectile.key = new ProjectileKey(Owner, i);
				projectile.Center = new Vector2(X, Y);
				projectile.velocity = new Vector2(SpeedX, SpeedY);
				projectile.damage = projectile.originalDamage = Damage;
				projectile.knockBack = KnockBack;
				projectile.ai = new[] { ai0, ai1, ai2 };
				OnNewProjectile(i);
				return i;
			}
			return Main.maxProjectiles;
		}
	}
}
