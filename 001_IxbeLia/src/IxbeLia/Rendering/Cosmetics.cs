using System;
using System.Linq;
using System.Text;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.GameContent;
using Terraria.GameContent.Drawing;

namespace IxbeLia.Rendering
{
	/// <summary>
	/// The Cosmetic page: a trail where you walk, what happens when you (or anyone) die, Lucy's
	/// lines, and the drawing flags the game reads (after-images, pulsing, rainbow map icons).
	/// </summary>
	public static class Cosmetics
	{
		/// <summary>0 none, 1 Aetherium block, 2 flames, 3 flames in your mount dye's color.</summary>
		[Setting("WalkParticleType", Min = 0, Max = 3)] public static int WalkParticleType;

		[Setting("DeathParticleCosmeticEnabled")] public static bool DeathParticleCosmeticEnabled;
		[Setting("DeathParticleCosmeticId")] public static byte DeathParticleCosmeticId = (byte)ParticleOrchestraType.Keybrand;
		[Setting("DeathGoreCosmeticEnabled")] public static bool DeathGoreCosmeticEnabled;
		[Setting("DeathGoreCosmeticId")] public static int DeathGoreCosmeticId = 6;
		[Setting("DeathSoundCosmeticEnabled")] public static bool DeathSoundCosmeticEnabled;
		[Setting("DeathSoundCosmeticId")] public static byte DeathSoundCosmeticId = (byte)ParticleOrchestraType.SlapHand;
		[Setting("DeathCosmeticsForAll")] public static bool DeathCosmeticsForAll;
		[Setting("ArmorShadowCosmetic")] public static bool ArmorShadowCosmetic;
		[Setting("ArmorOutlineCosmetic")] public static bool ArmorOutlineCosmetic;
		[Setting("RgbPlayerOutline")] public static bool RgbPlayerOutline;
		[Setting("RgbNpcIcons")] public static bool RgbNpcIcons;
		[Setting("RgbBossIcons")] public static bool RgbBossIcons;

		/// <summary>0 no override, 1 forced off, 2 forced on, 3 forced on for everyone.</summary>
		[Setting("LucyMessagesMode", Min = 0, Max = 3)] public static int LucyMessagesMode;

		/// <summary>Lucy speaks when someone dies: 0 never, 1 you, 2 others, 3 everyone.</summary>
		[Setting("LucyDeathMessageMode", Min = 0, Max = 3)] public static int LucyDeathMessageMode;

		/// <summary>The particles a death may burst into.</summary>
		public static readonly ParticleOrchestraType[] DeathParticles =
		{
			ParticleOrchestraType.Keybrand, ParticleOrchestraType.StellarTune, ParticleOrchestraType.RainbowRodHit,
			ParticleOrchestraType.StardustPunch, ParticleOrchestraType.PrincessWeapon, ParticleOrchestraType.NightsEdge,
			ParticleOrchestraType.TrueNightsEdge, ParticleOrchestraType.Excalibur, ParticleOrchestraType.TrueExcalibur,
			ParticleOrchestraType.TerraBlade, ParticleOrchestraType.SilverBulletSparkle, ParticleOrchestraType.ChlorophyteLeafCrystalShot,
		};

		/// <summary>The particles that are only a sound.</summary>
		public static readonly ParticleOrchestraType[] DeathSounds =
		{
			ParticleOrchestraType.SlapHand, ParticleOrchestraType.FlyMeal, ParticleOrchestraType.WaffleIron, ParticleOrchestraType.HarpyCharm,
		};

		/// <summary>The dust a death scatters (silent, lasting longer than a particle).</summary>
		public static readonly int[] DeathEffects = { 6, 27, 66, 135, 139, 173 };

		private static readonly string[] DeathEffectNames = { "Flames", "Shadowflame", "Rainbow Sparks", "Frost", "Confetti", "Purple Smoke" };

		/// <summary>The flames of the walking trail, and the Aetherium block's sparkle.</summary>
		private const int FlameDust = 6, AetheriumDust = 306;

		private static readonly bool[] _wasDead = new bool[256];

		/// <summary>The next (or previous) particle of the list after <paramref name="current"/>, wrapping round.</summary>
		public static byte CycleParticle(ParticleOrchestraType[] list, byte current, bool back) =>
			(byte)list[Step(Array.IndexOf(list, (ParticleOrchestraType)current), list.Length, back)];

		/// <summary>The next (or previous) value of the list after <paramref name="current"/>, wrapping round.</summary>
		public static int CycleValue(int[] list, int current, bool back) => list[Step(Array.IndexOf(list, current), list.Length, back)];

		/// <summary>A value not in the list steps to the first one.</summary>
		private static int Step(int at, int count, bool back) => at < 0 ? 0 : (at + (back ? count - 1 : 1)) % count;

		/// <summary>The particle's name in words: "StardustPunch" reads "Stardust Punch".</summary>
		public static string ParticleName(ParticleOrchestraType type)
		{
			string raw = type.ToString();
			var words = new StringBuilder();
			for (int i = 0; i < raw.Length; i++)
			{
				if (i > 0 && char.IsUpper(raw[i]) && !char.IsUpper(raw[i - 1]))
					words.Append(' ');
				words.Append(raw[i]);
			}
			return words.ToString();
		}

		public static string DeathEffectName(int dust)
		{
			int at = Array.IndexOf(DeathEffects, dust);
			return at >= 0 ? DeathEffectNames[at] : "Dust " + dust;
		}

		/// <summary>Turns every cosmetic off and puts the choices back to the first ones.</summary>
		public static void DisableAll()
		{
			WalkParticleType = 0;
			DeathParticleCosmeticEnabled = DeathGoreCosmeticEnabled = DeathSoundCosmeticEnabled = DeathCosmeticsForAll = false;
			DeathParticleCosmeticId = (byte)DeathParticles[0];
			DeathGoreCosmeticId = DeathEffects[0];
			DeathSoundCosmeticId = (byte)DeathSounds[0];
			ArmorShadowCosmetic = ArmorOutlineCosmetic = false;
			RgbPlayerOutline = RgbNpcIcons = RgbBossIcons = false;
			LucyMessagesMode = LucyDeathMessageMode = 0;
			WorldView.ServerSideCursor = false;
			ClientSettings.Save();
		}

		/// <summary>Each update in a world: the walking trail, and the death cosmetics of whoever just died.</summary>
		public static void Update()
		{
			if (Main.gameMenu)
			{
				Array.Clear(_wasDead, 0, _wasDead.Length);
				return;
			}
			Player me = Main.LocalPlayer;
			if (WalkParticleType > 0 && !me.dead && me.velocity.Y == 0f && Math.Abs(me.velocity.X) > 0.5f)
			{
				int dust = Dust.NewDust(me.BottomLeft - new Vector2(0f, 4f), me.width, 4, WalkParticleType == 1 ? AetheriumDust : FlameDust);
				Main.dust[dust].noGravity = true;
				if (WalkParticleType == 3)
					Main.dust[dust].color = me.shirtColor;
			}
			for (int i = 0; i < Main.maxPlayers; i++)
			{
				Player p = Main.player[i];
				bool dead = p.active && p.dead;
				if (dead && !_wasDead[i])
					OnDeath(p, i == Main.myPlayer);
				_wasDead[i] = dead;
			}
		}

		/// <summary>Someone died: their death cosmetics (yours, or anyone's with them on for everyone) and Lucy's line.</summary>
		private static void OnDeath(Player p, bool mine)
		{
			if (mine)
				Gameplay.NpcControl.OnLocalPlayerDied(p.direction);
			if (mine || DeathCosmeticsForAll)
			{
				var at = new ParticleOrchestraSettings { PositionInWorld = p.Center };
				if (DeathParticleCosmeticEnabled)
					Spawn((ParticleOrchestraType)DeathParticleCosmeticId, at, mine);
				if (DeathSoundCosmeticEnabled)
					Spawn((ParticleOrchestraType)DeathSoundCosmeticId, at, mine);
				if (DeathGoreCosmeticEnabled)
					for (int n = 0; n < 30; n++)
					{
						int dust = Dust.NewDust(p.position, p.width, p.height, DeathGoreCosmeticId, Main.rand.NextFloat() * 8f - 4f, Main.rand.NextFloat() * 8f - 4f);
						Main.dust[dust].noGravity = true;
					}
			}
			if (LucyDeathMessageMode == 3 || LucyDeathMessageMode == (mine ? 1 : 2))
				LucyAxeMessage.Create(LucyAxeMessage.MessageSource.Idle, p.Top, new Vector2(0f, -7f), mine, (byte)Main.rand.Next(99));
		}

		/// <summary>Your own death goes out to the others; another player's stays on your screen.</summary>
		private static void Spawn(ParticleOrchestraType type, ParticleOrchestraSettings at, bool mine)
		{
			if (mine)
				ParticleOrchestrator.BroadcastOrRequestParticleSpawn(type, at);
			else
				ParticleOrchestrator.RequestParticleSpawn(true, type, at);
		}
	}
}
