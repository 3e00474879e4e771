/*
 * Draws the buff grid and the time row above it once per frame and turns clicks into buff grants.
 * The picked buff lives in a static field that carries over between frames. A left click on a cell
 * only sets the pick, and the time row then offers the durations for that buff. A right click
 * grants the buff at once with the permanent tick count. Grants go through Give, which does
 * nothing while the game menu is up and posts a chat line only when BuffTools.Give reports
 * success.
 */
using System;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Menu
{
	/// <summary>
	/// The buff grid of My Character: hover a buff to see it, right click gives it for good, left
	/// click picks it and the time row gives it for that long.
	/// </summary>
	public static class BuffPicker
	{
		/// <summary>
		/// Cells are laid out on a 40 pixel step but drawn 36 pixels wide, which leaves a 4 pixel
		/// gap between them.
		/// </summary>
		private const int Cell = 40;
		/// <summary>
		/// Seconds and TimeLabels match by index. Give receives Seconds[i] * 60 ticks, so "5 min"
		/// gives 300 * 60 = 18000 ticks.
		/// </summary>
		private static readonly int[] Seconds = { 30, 60, 300, 900, 3600 };
		private static readonly string[] TimeLabels = { "30 s", "1 min", "5 min", "15 min", "1 h" };

		/// <summary>How far the grid is scrolled down, in pixels.</summary>
		public static float Scroll;

		/// <summary>
		/// Zero means no buff is picked, because buff types in the grid start at 1.
		/// </summary>
		private static int _picked;

		/// <summary>Back to the top, nothing picked.</summary>
		public static void Reset()
		{
			Scroll = 0f;
			_picked = 0;
		}

		public static void Draw(SpriteBatch sb, Rectangle box)
		{
			// The time row for the picked buff.
			Rectangle timeRow = new Rectangle(box.X, box.Y, box.Width, 30);
			if (_picked > 0)
			{
				UiKit.Text(sb, Lang.GetBuffName(_picked) + ":", timeRow.X + 4, timeRow.Center.Y, Color.White, 0.8f, 200);
				// The buttons share the width right of the 210 pixel label, capped at 80. For a
				// 600 pixel row that is (600 - 210) / 5 - 6 = 72.
				int w = Math.Min(80, (timeRow.Width - 210) / Seconds.Length - 6);
				for (int i = 0; i < Seconds.Length; i++)
				{
					if (UiKit.Button(sb, new Rectangle(timeRow.X + 210 + i * (w + 6), timeRow.Y, w, 28), TimeLabels[i], UiKit.Green))
						Give(_picked, Seconds[i] * 60, false);
				}
			}
			else
				UiKit.Text(sb, "Left click a buff to choose its time, right click to keep it for good.", timeRow.X + 4, timeRow.Center.Y, UiKit.Muted, 0.75f, timeRow.Width);

			Rectangle grid = new Rectangle(box.X, box.Y + 40, box.Width, box.Height - 40);
			UiKit.Panel(sb, grid, new Color(20, 26, 50) * 0.75f);
			int per = Math.Max(1, (grid.Width - 8) / Cell);
			// Type 0 is skipped, so BuffID.Count - 1 cells are rounded up into whole rows.
			int rows = (BuffID.Count - 1 + per - 1) / per;
			// The clamp stops scrolling once the last row reaches the grid's bottom. When
			// everything fits, the upper bound is 0.
			Scroll = MathHelper.Clamp(Scroll, 0f, Math.Max(0f, rows * Cell - (grid.Height - 8)));
			Point mouse = UiKit.Mouse;
			for (int type = 1; type < BuffID.Count; type++)
			{
				int n = type - 1;
				Rectangle cell = new Rectangle(grid.X + 4 + n % per * Cell, grid.Y + 4 + n / per * Cell - (int)Scroll, Cell - 4, Cell - 4);
				// Cells outside the visible grid are neither drawn nor hit tested.
				if (cell.Bottom < grid.Top + 4 || cell.Top > grid.Bottom - 4)
					continue;
				bool has = Main.LocalPlayer.FindBuffIndex(type) >= 0;
				Color back = type == _picked ? new Color(90, 110, 190) : has ? new Color(56, 128, 84) : new Color(50, 62, 115);
				UiKit.Panel(sb, cell, back * 0.9f);
				Texture2D icon = TextureAssets.Buff[type].Value;
				if (icon != null)
					sb.Draw(icon, new Vector2(cell.Center.X, cell.Center.Y), null, Color.White, 0f, new Vector2(icon.Width, icon.Height) / 2f, 1f, SpriteEffects.None, 0f);
				if (!cell.Contains(mouse))
					continue;
				Main.LocalPlayer.mouseInterface = true;
				Main.instance.MouseText(Lang.GetBuffName(type) + " (" + type + ")" + (BuffTools.IsPermanent(type) ? L10n.T("\nYou keep it for good.") : ""));
				if (UiKit.Clicked)
				{
					// Clearing the release flag keeps the same click from also reaching the game
					// or other widgets.
					Main.mouseLeftRelease = false;
					_picked = type;
					SoundEngine.PlaySound(SoundID.MenuTick);
				}
				else if (Main.mouseRight && Main.mouseRightRelease)
				{
					Main.mouseRightRelease = false;
					Give(type, BuffTools.PermanentTicks, true);
				}
			}
		}

		private static void Give(int type, int ticks, bool permanent)
		{
			// Nothing is given on the title menu, since there is no live player there.
			if (Main.gameMenu)
				return;
			if (BuffTools.Give(type, ticks, permanent))
			{
				SoundEngine.PlaySound(SoundID.MenuOpen);
				ClientChat.Info("Added buff " + Lang.GetBuffName(type) + (permanent ? " for good." : " for " + ticks / 60 + " seconds."));
			}
		}
	}
}
