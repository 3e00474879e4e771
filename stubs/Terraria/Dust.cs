// Stand-in for the game's Dust: plain particle state in Main.dust. A dust only drifts by its
// velocity and fades; nothing is drawn.
using Microsoft.Xna.Framework;

namespace Terraria
{
	public partial class Dust
	{
		public static float dCount;
		public static int lavaBubbles;
		public static int SandStormCount;

		public int dustIndex;
		public bool active;
		public int type;
		public Vector2 position;
		public Vector2 velocity;
		public float scale = 1f;
		public float rotation;
		public int alpha;
		public Color color;
		public Rectangle frame;
		public bool noGravity;

		public Color GetAlpha(Color newColor) => newColor * ((255 - alpha) / 255f);
		public Color GetColor(Color newColor) => new Color(color.R * newColor.R / 255, color.G * newColor.G / 255, color.B * newColor.B / 255, color.A * newColor.A / 255);
		public float GetVisualScale() => scale;
		public float GetVisualRotation() => rotation;

		/// <summary>Before a dust is made; set blocked to make none (where the shipped game was patched to call the client).</summary>
		static partial void OnNewDust(ref bool blocked);

		/// <summary>Takes the first free slot of Main.dust; returns its index, or the last (spare) slot when all are taken or the dust is blocked.</summary>
		public static int NewDust(Vector2 Position, int Width, int Height, int Type, float SpeedX = 0f, float SpeedY = 0f, int Alpha = 0, Color newColor = default, float Scale = 1f)
		{
			int last = Main.dust.Length - 1;
			bool blocked = false;
			OnNewDust(ref blocked);
			if (blocked)
				return last;
			for (int i = 0; i < last; i++)
			{
				Dust dust = Main.dust[i] ?? (Main.dust[i] = new Dust { dustIndex = i });
				if (dust.active)
					continue;
				dust.active = true;
				dust.type = Type;
				dust.position = Position + new Vector2(Main.rand.Next(Width), Main.rand.Next(Height));
				dust.velocity = new Vector2(SpeedX, SpeedY);
				dust.alpha = Alpha;
				dust.color = newColor;
				dust.scale = Scale;
				dust.rotation = 0f;
				dust.noGravity = false;
				dust.frame = new Rectangle(0, 0, 8, 8);
				return i;
			}
			return last;
		}

		public static void UpdateDust()
		{
			dCount = 0f;
			foreach (Dust dust in Main.dust)
			{
				if (dust == null || !dust.active)
					continue;
				dCount++;
				dust.position += dust.velocity;
				dust.velocity *= 0.9f;
				dust.scale -= 0.05f;
				if (dust.scale <= 0.1f)
					dust.active = false;
			}
			dCount /= Main.dust.Length;
		}
	}
}
