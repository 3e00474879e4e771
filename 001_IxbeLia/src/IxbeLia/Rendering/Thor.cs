using System;
using System.Linq;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.GameContent.Drawing;

namespace IxbeLia.Rendering
{
	public static class Thor
	{
		public static readonly string[] ColorModes = { "Mixed bright colors", "One color", "Between two colors", "Rainbow going round", "Any color" };
		public static readonly string[] Places = { "Around you", "Where you point", "On the players around you", "All over the screen", "Right at the mouse" };

		// Mixed colors: white, pink, a pastel pink, cyan, red, purple, yellow, green, orange.
		private static readonly Color[] Mixed = { new Color(255, 255, 255), new Color(255, 40, 220), new Color(255, 120, 200), new Color(60, 255, 230), new Color(255, 30, 60), new Color(150, 60, 255), new Color(255, 250, 140), new Color(80, 255, 90), new Color(255, 150, 40) };

		/// <summary>
		/// 0xRRGGBB: the default ColorA 0x3CFFE6 is (60, 255, 230).
		/// </summary>
		public static Color FromInt(int rgb) { return new Color((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255); }
		public static int ToInt(Color c) { return (c.R << 16) | (c.G << 8) | c.B; }

		public static bool On = false;
		[Setting("ThorRate")] public static int Rate = 6;
		[Setting("ThorColors", Min = 0, Max = 4)] public static int ColorMode;
		[Setting("ThorWhere", Min = 0, Max = 4)] public static int Where;
		[Setting("ThorColorA")] public static int ColorA = 0x3CFFE6;
		[Setting("ThorColorB")] public static int ColorB = 0xFF28DC;
		[Setting("ThorSpread", Min = 0, Max = 4000)] public static int Spread = 900;
		[Setting("ThorStorm")] public static bool Storm;

		public static void ThorCommand(CommandContext command)
		{
			string word = command.Parts.Length > 1 ? command.Parts[1] : "";
			if (word.Equals("flash", StringComparison.OrdinalIgnoreCase))
			{
				Flash();
				return;
			}
			// `.thor 6` sets how many a second and turns on.
			if (int.TryParse(word, out int count))
			{
				// A number always turns it on; it never toggles.
				Rate = Math.Max(1, count);
				ClientSettings.Save();
				On = true;
				ClientChat.Info("Thor: " + Rate + " bolts a second.");
				return;
			}
			On = !On;
			_due = 0;
			ClientChat.Info(On ? "Thor on: lightning all around. .thor again stops it." : "Thor off.");
		}

		private static float _due;
		private const int FlashBolts = 18;
		private const int FlashPerTick = 6;
		private static int _flashLeft;

		// A burst of bright bolts around you.
		public static void Flash()
		{
			if (Main.gameMenu) return;
			// Sets rather than adds, so a second flash restarts the 18; at 6 a tick it lands over
			// 3 ticks.
			_flashLeft = FlashBolts;
		}

		public static void Update()
		{
			if (Main.gameMenu || Main.netMode == 2)
			{
				// A pending flash is dropped, not kept for later.
				_flashLeft = 0;
				return;
			}
			Player me = Main.LocalPlayer;
			// While you are dead a flash waits, since _flashLeft only counts down below.
			if (me == null || !me.active || me.dead) return;
			// A flash pours out over a few frames so it's cheap and you can see it land.
			for (int i = 0; i < FlashPerTick && _flashLeft > 0; i++)
			{
				FlashBolt(me);
				_flashLeft--;
			}
			if (!On) return;
			// Rate 6 adds 0.1 a tick: one bolt every 10 ticks.
			_due += Math.Max(1, Rate) / 60f;
			while (_due >= 1)
			{
				_due -= 1;
				Strike(me);
			}
		}

		private static void Strike(Player me)
		{
			Vector2 center = Target(me, out float spread);
			float x = center.X + Utils.NextFloatDirection(Main.rand) * spread;
			// At the mouse the spread and the ground search are skipped; it lands within 12
			// pixels.
			Spawn(Where == 4 ? Main.MouseWorld + Utils.NextVector2Circular(Main.rand, 12, 12) : new Vector2(x, Ground(x, center.Y)), NextColor(), Storm);
		}

		// A bright one for the flash, somewhere near you.
		private static void FlashBolt(Player me)
		{
			float x = me.Center.X + Utils.NextFloatDirection(Main.rand) * 420;
			Spawn(new Vector2(x, Ground(x, me.Center.Y)), Mixed[Main.rand.Next(Mixed.Length)], false);
		}

		private static void Spawn(Vector2 point, Color color, bool storm)
		{
			// The bolt is only a particle: it harms nothing.
			ParticleOrchestrator.RequestParticleSpawn(false, (ParticleOrchestraType)61, new ParticleOrchestraSettings
			{
				PositionInWorld = point,
				MovementVector = new Vector2(Main.rand.Next(1, 1 << 23), 0),
				UniqueInfoPiece = (int)color.PackedValue,
			}, storm ? (int?)255 : null);
		}

		// The middle of the lightning, and how wide it spreads around it (in pixels).
		private static Vector2 Target(Player me, out float spread)
		{
			spread = Spread;
			switch (Where)
			{
				case 1: return Main.MouseWorld;
				case 2:
					Rectangle onScreen = new Rectangle((int)Main.screenPosition.X - 200, (int)Main.screenPosition.Y - 200, Main.screenWidth + 400, Main.screenHeight + 400);
					int pick = -1;
					int met = 0;
					// Each player on the screen, widened by 200 pixels, replaces the pick with
					// chance 1/met, so all are equally likely in one pass.
					for (int i = 0; i < 255; i++)
					{
						Player player = Main.player[i];
						if (player != null && player.active && !player.dead && onScreen.Contains(player.Center.ToPoint()))
							if (Main.rand.Next(++met) == 0) pick = i;
					}
					spread = 40;
					return pick >= 0 ? Main.player[pick].Center : me.Center;
				case 3:
					// Half the width either side covers the whole screen.
					spread = Main.screenWidth / 2f;
					return Main.screenPosition + new Vector2(Main.screenWidth / 2f, Main.screenHeight / 2f);
			}
			return me.Center;
		}

		private static Color NextColor()
		{
			switch (ColorMode)
			{
				case 1: return FromInt(ColorA);
				case 2: return Color.Lerp(FromInt(ColorA), FromInt(ColorB), Utils.NextFloat(Main.rand));
				// The hue goes round once every 1/0.35, about 2.9 seconds of game time.
				case 3: return Main.hslToRgb(Main.GlobalTimeWrappedHourly * 0.35f % 1f, 1f, 0.6f);
				case 4: return Main.hslToRgb(Utils.NextFloat(Main.rand), 1f, 0.6f);
				default: return Mixed[Main.rand.Next(Mixed.Length)];
			}
		}

		// Where it strikes: the first solid, active tile downwards from 300 pixels above, or
		// a little below the point if there is none.
		private static float Ground(float x, float y)
		{
			// Tiles are 16 pixels; the scan covers at most 70 tiles, keeps off the edge rows and
			// columns, counts platforms but not inactive tiles, and returns a tile's top edge.
			int tx = (int)(x / 16f);
			int ty = (int)((y - 300f) / 16f);
			if (tx < 1 || tx >= Main.maxTilesX - 1) return y;
			for (int t = Math.Max(1, ty); t < Math.Min(Main.maxTilesY - 1, ty + 70); t++)
			{
				Tile tile = Main.tile[tx, t];
				if (tile != null && tile.active() && (Main.tileSolid[tile.type] || Main.tileSolidTop[tile.type]) && !tile.inActive()) return t * 16f;
			}
			return y + 20f;
		}
	}
}
