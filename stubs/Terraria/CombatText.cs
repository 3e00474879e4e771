// Stand-in for the game's CombatText: the floating numbers and words over the world, kept in
// Main.combatText; nothing is drawn.
using Microsoft.Xna.Framework;

namespace Terraria
{
	public partial class CombatText
	{
		public bool active;
		public string text;
		public Vector2 position;
		public Color color;
		public bool crit;
		public int lifeTime;

		/// <summary>Takes the first free slot of Main.combatText; returns its index, or 100 when all are taken.</summary>
		public static int NewText(Rectangle location, Color color, string text, bool dramatic = false, bool dot = false)
		{
			for (int i = 0; i < Main.combatText.Length; i++)
			{
				CombatText combat = Main.combatText[i] ?? (Main.combatText[i] = new CombatText());
				if (combat.active)
					continue;
				combat.active = true;
				combat.text = text;
				combat.position = new Vector2(location.X + location.Width / 2f, location.Y + location.Height / 4f);
				combat.color = color;
				combat.crit = dramatic;
				combat.lifeTime = dramatic ? 120 : 60;
				return i;
			}
			return 100;
		}
	}
}
