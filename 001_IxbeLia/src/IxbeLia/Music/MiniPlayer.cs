/*
 * Draws the floating mini player each frame. Each button call both draws the button and reports a
 * click, and a click changes MusicPlayerWindow state and saves settings at once. The collapsed
 * strip shows play, a scrolling title, expand and close. The expanded card adds the cover, a
 * status line, a window toggle, transport controls, a seek bar and times. Dragging is handled
 * after the buttons, and Marquee scrolls titles that are too wide while keeping any clip region
 * already active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Music
{
	public static class MiniPlayer
	{
		internal static void DrawMini(SpriteBatch sb, int screenW, int screenH)
		{
			MusicPlayer.Track current = MusicPlayer.Current;
			int width = ((MusicPlayerWindow.MiniCollapsed == false) ? 340 : 260);
			int height = ((MusicPlayerWindow.MiniCollapsed == false) ? 104 : 40);
			// Clamps the saved position onto the screen, defaulting to 20 pixels from the right
			// and 150 from the bottom. The box is stored for hit-testing elsewhere.
			Rectangle box = MusicPlayerWindow.ClampToScreen(ref MusicPlayerWindow.MiniPosition, width, height, screenW, screenH, new Vector2(screenW - width - 20, screenH - height - 150));
			MusicPlayerWindow.MiniRect = box;
			MusicPlayerWindow.MiniScreenRect = MusicPlayerWindow.ToScreen(box);
			MusicDrawing.Box(sb, box, MusicPlayerWindow.BackColor * 0.96f);
			string coverId = current?.Id;
			// A track without a title shows its Source instead.
			string title = ((current == null) ? (MusicPlayer.Loading ? "Loading..." : "Nothing playing") : (current.Title ?? current.Source));
			Texture2D playPause = MusicDrawing.Tex("Images/UI/IconPlayPause");
			// Uses the second 16-pixel frame of the play/pause sheet while playing.
			Rectangle sourceRect = new Rectangle(0, MusicPlayer.IsPlaying ? 16 : 0, 16, 16);
			if (MusicPlayerWindow.MiniCollapsed)
			{
				MusicDrawing.Icon(sb, MusicDrawing.Tex("Images/UI/CharCreation/Voice"), null, new Rectangle(box.X + 8, box.Y + 6, 22, 28), Color.White, 2f);
				if (MusicDrawing.IconButton(sb, "mini:play", new Rectangle(box.X + 34, box.Y + 6, 28, 28), playPause, sourceRect, MusicPlayer.IsPlaying ? "Pause" : "Play", false, true, null))
				{
					MusicPlayerWindow.TogglePlay();
				}
				// The collapsed width is 260, so the title slot is 260 - 124 = 136 pixels, leaving
				// room for the expand and close icons.
				Marquee(sb, title, new Rectangle(box.X + 68, box.Y + 11, width - 68 - 56, 20), Color.White, 0.78f);
				if (MusicDrawing.BareIcon(sb, "mini:expand", new Rectangle(box.Right - 48, box.Y + 11, 18, 18), MusicDrawing.Tex("Images/UI/TexturePackButtons"), new Rectangle(0, 0, 32, 32), "Expand", Color.White))
				{
					MusicPlayerWindow.MiniCollapsed = false;
					MusicPlayer.Save();
				}
				if (MusicDrawing.BareIcon(sb, "mini:close", new Rectangle(box.Right - 24, box.Y + 11, 16, 17), MusicDrawing.Tex("Images/MapDeath"), null, "Close the mini player (.miniplayer brings it back)", Color.White))
				{
					MusicPlayerWindow.MiniVisible = false;
					MusicPlayer.Save();
				}
				MusicPlayerWindow.HandleDrag(ref MusicPlayerWindow.DraggingMini, ref MusicPlayerWindow.MiniPosition, box, null);
				return;
			}
			MusicDrawing.Cover(sb, coverId, new Rectangle(box.X + 10, box.Y + 10, 60, 60), 1f);
			float textX = (float)box.X + 80f;
			// The expanded width of 340 leaves 340 - 154 = 186 pixels of text between the cover
			// and the right-hand icons.
			float textWidth = (float)(box.Right - 74) - textX;
			Marquee(sb, title, new Rectangle((int)textX, box.Y + 12, (int)textWidth, 20), Color.White, 0.85f);
			string status = StatusLine();
			MusicDrawing.Text(sb, status, textX, box.Y + 34, MusicPlayerWindow.MutedColor, 0.68f, textWidth);
			if (MusicDrawing.BareIcon(sb, "mini:window", new Rectangle(box.Right - 66, box.Y + 8, 18, 22), MusicDrawing.Tex("Images/UI/CharCreation/Voice"), null, MusicPlayerWindow.WindowOpen ? "Close the music window" : "Open the music window (.musicui)", MusicPlayerWindow.WindowOpen ? MusicPlayerWindow.AccentColor : Color.White))
			{
				MusicPlayerWindow.ToggleWindow();
			}
			if (MusicDrawing.BareIcon(sb, "mini:collapse", new Rectangle(box.Right - 44, box.Y + 10, 18, 18), MusicDrawing.Tex("Images/UI/TexturePackButtons"), new Rectangle(32, 0, 32, 32), "Collapse", Color.White))
			{
				MusicPlayerWindow.MiniCollapsed = true;
				MusicPlayer.Save();
			}
			if (MusicDrawing.BareIcon(sb, "mini:close", new Rectangle(box.Right - 22, box.Y + 10, 15, 16), MusicDrawing.Tex("Images/MapDeath"), null, "Close the mini player (.miniplayer brings it back)", Color.White))
			{
				MusicPlayerWindow.MiniVisible = false;
				MusicPlayer.Save();
			}
			int row = box.Y + 52;
			int left = (int)textX;
			MusicPlayerWindow.Controls(sb, "mini", left, row, 24, coverId, true);
			MusicPlayerWindow.Seekbar(sb, "mini", new Rectangle(box.X + 10, box.Bottom - 22, width - 20, 6), false);
			MusicDrawing.Text(sb, MusicPlayer.FormatTime(MusicPlayer.Position), box.X + 10, box.Bottom - 15, MusicPlayerWindow.MutedColor, 0.6f, 0f);
			string lengthText = MusicPlayer.FormatTime(MusicPlayer.Length);
			// Right-aligns the length by subtracting its measured width from the box edge.
			MusicDrawing.Text(sb, lengthText, (float)box.Right - 10f - MusicDrawing.Measure(lengthText, 0.6f), box.Bottom - 15, MusicPlayerWindow.MutedColor, 0.6f, 0f);
			MusicPlayerWindow.HandleDrag(ref MusicPlayerWindow.DraggingMini, ref MusicPlayerWindow.MiniPosition, box, null);
		}

		/// <summary>
		/// Joins the active parts with bullets. For example, loading with shuffle and 3 queued
		/// gives "Downloading...  •  Shuffle  •  3 up next". With nothing active, the result is
		/// empty.
		/// </summary>
		internal static string StatusLine()
		{
			System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
			if (MusicPlayer.Loading)
			{
				parts.Add("Downloading...");
			}
			else if (MusicPlayer.HasSong)
			{
				parts.Add(MusicPlayer.IsPlaying ? "Playing" : "Paused");
			}
			if (MusicPlayer.Shuffle)
			{
				parts.Add("Shuffle");
			}
			switch (MusicPlayer.Loop)
			{
			case MusicPlayer.LoopMode.Song:
				parts.Add("Repeat one");
				break;
			case MusicPlayer.LoopMode.Queue:
				parts.Add("Repeat all");
				break;
			}
			int queueCount = MusicPlayer.QueueCount;
			if (queueCount > 0)
			{
				parts.Add(queueCount + " up next");
			}
			return string.Join("  •  ", parts);
		}

		internal static void Marquee(SpriteBatch sb, string text, Rectangle r, Color color, float scale)
		{
			text = text ?? "";
			float textWidth = MusicDrawing.Measure(text, scale);
			if (textWidth <= (float)r.Width)
			{
				MusicDrawing.Text(sb, text, r.X, r.Y, color, scale, 0f);
				return;
			}
			// The extra 12 pixels let the text scroll slightly past its last glyph.
			float overflow = textWidth - (float)r.Width + 12f;
			double seconds = (double)Main.timeForVisualEffects / 60.0;
			// Sweep time grows with overflow: 112 pixels of overflow gives a sweep of 4 + 4.48 =
			// 8.48 seconds each way.
			double period = 4.0 + (double)overflow / 25.0;
			double phase = seconds % (period * 2.0);
			// A triangle wave over two periods is stretched by 1.4, shifted by 0.2 and clamped.
			// This holds the text still at each end for about a seventh of a sweep; halfway
			// through a sweep, 0.5 × 1.4 - 0.2 gives 0.5 of the overflow.
			float offset = MathHelper.Clamp((float)(((phase < period) ? (phase / period) : (2.0 - phase / period)) * 1.4 - 0.2), 0f, 1f) * overflow;
			bool clipping = MusicPlayerWindow.Clipping;
			Rectangle clipRect = MusicPlayerWindow.ClipRect;
			// Widens the clip vertically so glyphs extending past the row stay visible, then
			// narrows it to any clip already active.
			Rectangle visibleRect = new Rectangle(r.X, r.Y - 2, r.Width, r.Height + 6);
			if (clipping)
			{
				visibleRect = Rectangle.Intersect(visibleRect, clipRect);
			}
			MusicPlayerWindow.BeginClip(sb, visibleRect);
			MusicDrawing.Text(sb, text, r.X - offset, r.Y, color, scale, 0f);
			MusicPlayerWindow.EndClip(sb);
			// Reapplies the outer clip region once the marquee's own clip has ended.
			if (clipping)
			{
				MusicPlayerWindow.BeginClip(sb, clipRect);
			}
		}
	}
}
