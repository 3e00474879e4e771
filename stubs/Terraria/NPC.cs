// Stand-in for the game's NPC: plain creature state and the spawn calls, which fill a free slot of
// Main.npc. It runs no AI and knows no creature table.
using Microsoft.Xna.Framework;
using Terraria.DataStructures;
using Terraria.ID;

namespace Terraria
{
	public partial class NPC
	{
		// The spawn rate and cap the game starts from (the stand-in spawns nothing; modules change them by reflection).
#pragma warning disable CS0414
		private static int defaultSpawnRate = 600;
		private static int defaultMaxSpawns = 5;
#pragma warning restore CS0414

		public static int mechQueen = -1;
		public static bool downedBoss3;
		public static bool downedGolemBoss;

		public int whoAmI;
		public bool active;
		public int type;
		public int netID;
		public Vector2 position;
		public Vector2 velocity;
		public Vector2 netOffset;
		public int width;
		public int height;
		public int direction = 1;
		public int spriteDirection = -1;
		public float gfxOffY;
		public int life;
		public int lifeMax;
		public int damage;
		public int defense;
		public float value;
		public float extraValue;
		public int aiStyle;
		public float[] ai = new float[4];
		public int target = 255;
		public int timeLeft;
		public int[] immune = new int[256];
		public bool friendly;
		public bool townNPC;
		public bool boss;
		public bool dontTakeDamage;
		public bool noTileCollide;
		public bool noGravity;
		public bool despawnEncouraged;
		public bool CanBeReplacedByOtherNPCs;
		public float shimmerTransparency;
		public byte generation;

		public bool isLikeATownNPC;
		public bool CountsAsACritter;
		public bool HasPlayerTarget => target >= 0 && target < 255;
		public bool HasNPCTarget => false;
		public int TranslatedTargetIndex => target;

		/// <summary>The id's name; an id the stand-in has no name for reads "NPC" and its number.</summary>
		public string TypeName => Lang.GetNPCNameValue(netID).Length > 0 ? Lang.GetNPCNameValue(netID) : "NPC " + netID;
		public string FullName => TypeName;

		public Vector2 Center
		{
			get => new Vector2(position.X + width / 2f, position.Y + height / 2f);
			set => position = new Vector2(value.X - width / 2f, value.Y - height / 2f);
		}

		public Vector2 Bottom
		{
			get => new Vector2(position.X + width / 2f, position.Y + height);
			set => position = new Vector2(value.X - width / 2f, value.Y - height);
		}

		public Rectangle Hitbox => new Rectangle((int)position.X, (int)position.Y, width, height);

		public void SetDefaults(int Type)
		{
			type = netID = Type;
			width = height = 20;
			life = lifeMax = Type > 0 ? 100 : 0;
			ai = new float[4];
			target = 255;
			timeLeft = 750;
			aiStyle = damage = defense = 0;
			friendly = townNPC = boss = dontTakeDamage = noTileCollide = noGravity = isLikeATownNPC = CountsAsACritter = false;
		}

		public void HitEffect(int hitDirection = 0, double dmg = 10.0) { }

		/// <summary>The creature's own AI for one update: the stand-in runs none.</summary>
		public void AI() { }

		public static IEntitySource GetBossSpawnSource(int targetPlayerIndex) => new EntitySource_BossSpawn(Main.player[targetPlayerIndex]);

		/// <summary>Fills the first free slot from start on with a new creature whose bottom centre is at (X, Y); returns its index, or Main.maxNPCs when all are taken.</summary>
		public static int NewNPC(IEntitySource source, int X, int Y, int Type, int Start = 0, float ai0 = 0f, float ai1 = 0f, float ai2 = 0f, float ai3 = 0f, int Target = 255)
		{
			for (int i = Start; i < Main.maxNPCs; i++)
			{
				NPC npc = Main.npc[i] ?? (Main.npc[i] = new NPC());
				if (npc.active)
					continue;
				npc.SetDefaults(Type);
				npc.whoAmI = i;
				npc.active = true;
				npc.Bottom = new Vector2(X, Y);
				npc.velocity = Vector2.Zero;
				npc.ai = new[] { ai0, ai1, ai2, ai3 };
				npc.target = Target;
				return i;
			}
			return Main.maxNPCs;
		}

		public static void SpawnOnPlayer(int plr, int Type)
		{
			Player player = Main.player[plr];
			NewNPC(GetBossSpawnSource(plr), (int)player.Center.X, (int)player.Center.Y - 600, Type, 1, 0f, 0f, 0f, 0f, plr);
		}

		public static void SpawnBoss(int spawnPositionX, int spawnPositionY, int Type, int targetPlayerIndex)
		{
			NewNPC(GetBossSpawnSource(targetPlayerIndex), spawnPositionX, spawnPositionY, Type, 1, 0f, 0f, 0f, 0f, targetPlayerIndex);
		}

		public static void SpawnWOF(Vector2 pos)
		{
			NewNPC(new EntitySource_BossSpawn(null), (int)pos.X, (int)pos.Y, NPCID.WallofFlesh, 1);
		}

		public static bool AnyNPCs(int Type) => FindFirstNPC(Type) >= 0;

		public static int FindFirstNPC(int Type)
		{
			for (int i = 0; i < Main.maxNPCs; i++)
				if (Main.npc[i] != null && Main.npc[i].active && Main.npc[i].type == Type)
					return i;
			return -1;
		}
	}
}
