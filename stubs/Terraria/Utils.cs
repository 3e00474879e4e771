// Stand-in for the game's Utils: the math, random, text and drawing helpers the client calls. The
// drawing helpers draw no panels; strings go through SpriteBatch.DrawString (the draw trace).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ReLogic.Content;
using ReLogic.Graphics;
using Terraria.GameContent;
using Terraria.UI.Chat;
using Terraria.Utilities;

namespace Terraria
{
	public static partial class Utils
	{
		public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
		{
			if (value.CompareTo(max) > 0)
				return max;
			if (value.CompareTo(min) < 0)
				return min;
			return value;
		}

		public static float NextFloat(this UnifiedRandom r) => (float)r.NextDouble();
		public static float NextFloat(this UnifiedRandom random, float maxValue) => (float)random.NextDouble() * maxValue;
		public static float NextFloatDirection(this UnifiedRandom r) => (float)r.NextDouble() * 2f - 1f;
		public static Vector2 NextVector2Circular(this UnifiedRandom r, float circleHalfWidth, float circleHalfHeight) => Vector2.UnitX.RotatedBy(r.NextDouble() * Math.PI * 2) * new Vector2(circleHalfWidth, circleHalfHeight) * (float)Math.Sqrt(r.NextDouble());
		public static Vector2 RandomVector2(UnifiedRandom random, float min, float max) => new Vector2((max - min) * (float)random.NextDouble() + min, (max - min) * (float)random.NextDouble() + min);
		public static T SelectRandom<T>(UnifiedRandom random, params T[] choices) => choices[random.Next(choices.Length)];

		public static float ToRotation(this Vector2 v) => (float)Math.Atan2(v.Y, v.X);
		public static Vector2 RotatedBy(this Vector2 spinningpoint, double radians, Vector2 center = default)
		{
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			Vector2 offset = spinningpoint - center;
			return center + new Vector2(offset.X * cos - offset.Y * sin, offset.X * sin + offset.Y * cos);
		}
		/// <summary>
		/// The angle here is the difference of two uniform draws, so it falls between -maxRadians
		/// and maxRadians and is most often near zero. The game's version takes a single uniform
		/// draw from -maxRadians/2 to maxRadians/2.
		/// </summary>
		public static Vector2 RotatedByRandom(this Vector2 spinninpoint, double maxRadians) => spinninpoint.RotatedBy(Main.rand.NextDouble() * maxRadians - Main.rand.NextDouble() * maxRadians);
		public static Vector2 Floor(this Vector2 vec) => new Vector2((float)Math.Floor(vec.X), (float)Math.Floor(vec.Y));
		public static Point ToPoint(this Vector2 v) => new Point((int)v.X, (int)v.Y);
		public static Vector2 ToVector2(this Point p) => new Vector2(p.X, p.Y);
		public static Point ToTileCoordinates(this Vector2 vec) => new Point((int)vec.X >> 4, (int)vec.Y >> 4);
		public static int ToDirectionInt(this bool value) => value ? 1 : -1;
		public static bool Between(this Vector2 vec, Vector2 minimum, Vector2 maximum) => vec.X >= minimum.X && vec.X <= maximum.X && vec.Y >= minimum.Y && vec.Y <= maximum.Y;

		public static Vector2 Size(this Texture2D tex) => new Vector2(tex.Width, tex.Height);
		public static Vector2 Size(this Rectangle r) => new Vector2(r.Width, r.Height);
		public static Vector2 TopLeft(this Rectangle r) => new Vector2(r.X, r.Y);
		public static Vector2 BottomRight(this Rectangle r) => new Vector2(r.X + r.Width, r.Y + r.Height);
		public static int Width(this Asset<Texture2D> asset) => asset.IsLoaded ? asset.Value.Width : 0;
		public static int Height(this Asset<Texture2D> asset) => asset.IsLoaded ? asset.Value.Height : 0;

		public static Rectangle Frame(this Texture2D tex, int horizontalFrames = 1, int verticalFrames = 1, int frameX = 0, int frameY = 0, int sizeOffsetX = 0, int sizeOffsetY = 0)
		{
			int width = tex.Width / horizontalFrames, height = tex.Height / verticalFrames;
			return new Rectangle(width * frameX, height * frameY, width + sizeOffsetX, height + sizeOffsetY);
		}

		public static Rectangle Frame(this Asset<Texture2D> tex, int horizontalFrames = 1, int verticalFrames = 1, int frameX = 0, int frameY = 0, int sizeOffsetX = 0, int sizeOffsetY = 0)
			=> tex.IsLoaded ? tex.Value.Frame(horizontalFrames, verticalFrames, frameX, frameY, sizeOffsetX, sizeOffsetY) : Rectangle.Empty;

		public static Color MultiplyRGB(this Color firstColor, Color secondColor) => new Color(firstColor.R * secondColor.R / 255, firstColor.G * secondColor.G / 255, firstColor.B * secondColor.B / 255);
		public static Color MultiplyRGBA(this Color firstColor, Color secondColor) => new Color(firstColor.R * secondColor.R / 255, firstColor.G * secondColor.G / 255, firstColor.B * secondColor.B / 255, firstColor.A * secondColor.A / 255);

		public static void WriteVector2(this BinaryWriter bb, Vector2 v)
		{
			bb.Write(v.X);
			bb.Write(v.Y);
		}

		public static bool PressingShift(KeyboardState kb) => kb.IsKeyDown(Keys.LeftShift) || kb.IsKeyDown(Keys.RightShift);

		/// <summary>The hour of the day as a number from 0 to 24: day starts at 4:30, night at 19:30, one hour is 3600 ticks.</summary>
		public static double GetDayTimeAs24FloatStartingFromMidnight() => ((Main.dayTime ? 4.5 : 19.5) + Main.time / 3600.0) % 24.0;

		/// <summary>Does nothing here: the stand-in opens no file manager.</summary>
		public static void OpenFolder(string folderPath) { }

		/// <summary>Breaks text into at most maxLines lines no wider than maxWidth, at spaces where it can.</summary>
		public static string[] WordwrapString(string text, DynamicSpriteFont font, int maxWidth, int maxLines, out int lineAmount)
		{
			List<string> lines = Wrap(text, font, maxWidth, maxLines);
			lineAmount = lines.Count;
			string[] result = new string[maxLines];
			lines.CopyTo(0, result, 0, Math.Min(lines.Count, maxLines));
			return result;
		}

		public static List<List<TextSnippet>> WordwrapStringSmart(string text, Color c, DynamicSpriteFont font, float maxWidth, int maxLines)
		{
			List<List<TextSnippet>> result = new List<List<TextSnippet>>();
			// Each wrapped line becomes a single plain snippet in colour c, so chat tags such as
			// [i:…] stay as literal text. The game's version parses the text into tagged snippets
			// first.
			foreach (string line in Wrap(text, font, maxWidth, maxLines))
				result.Add(new List<TextSnippet> { new TextSnippet(line, c) });
			return result;
		}

		private static List<string> Wrap(string text, DynamicSpriteFont font, float maxWidth, int maxLines)
		{
			List<string> lines = new List<string>();
			foreach (string paragraph in (text ?? "").Split('\n'))
			{
				string line = "";
				foreach (string word in paragraph.Split(' '))
				{
					string wider = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && font.MeasureString(wider).X > maxWidth)
					{
						lines.Add(line);
						line = word;
					}
					else
						line = wider;
				}
				lines.Add(line);
			}
			if (maxLines > 0 && lines.Count > maxLines)
				lines.RemoveRange(maxLines, lines.Count - maxLines);
			return lines;
		}

		/// <summary>
		/// The text is drawn once, with no border or shadow, and chat tags are not parsed. The
		/// game's version draws it colour-coded with a shadow behind it. The returned size, the
		/// measured text times scale, matches the game's.
		/// </summary>
		public static Vector2 DrawBorderString(SpriteBatch sb, string text, Vector2 pos, Color color, float scale = 1f, float anchorx = 0f, float anchory = 0f, int maxCharactersDisplayed = -1)
			=> DrawString(sb, FontAssets.MouseText.Value, text, pos, color, scale, anchorx, anchory, maxCharactersDisplayed);

		public static Vector2 DrawBorderStringBig(SpriteBatch spriteBatch, string text, Vector2 pos, Color color, float scale = 1f, float anchorx = 0f, float anchory = 0f, int maxCharactersDisplayed = -1)
			=> DrawString(spriteBatch, FontAssets.DeathText.Value, text, pos, color, scale, anchorx, anchory, maxCharactersDisplayed);

		private static Vector2 DrawString(SpriteBatch sb, DynamicSpriteFont font, string text, Vector2 pos, Color color, float scale, float anchorx, float anchory, int maxCharactersDisplayed)
		{
			if (maxCharactersDisplayed != -1 && text.Length > maxCharactersDisplayed)
				text = text.Substring(0, maxCharactersDisplayed);
			Vector2 size = font.MeasureString(text);
			sb.DrawString(font, text, pos, color, 0f, new Vector2(anchorx, anchory) * size, scale, SpriteEffects.None, 0f);
			return size * scale;
		}

		/// <summary>
		/// borderColor is ignored here, and the text is drawn once in textColor. The game's version
		/// first draws the text in borderColor, offset in four directions, behind the main text.
		/// </summary>
		public static void DrawBorderStringFourWay(SpriteBatch sb, DynamicSpriteFont font, string text, float x, float y, Color textColor, Color borderColor, Vector2 origin, float scale = 1f)
			=> sb.DrawString(font, text, new Vector2(x, y), textColor, 0f, origin, scale, SpriteEffects.None, 0f);

		public static void DrawInvBG(SpriteBatch sb, Rectangle R, Color c = default) { }
		public static void DrawSplicedPanel(SpriteBatch sb, Texture2D texture, int x, int y, int w, int h, int leftEnd, int rightEnd, int topEnd, int bottomEnd, Color c) { }
		public static void DrawSettingsPanel(SpriteBatch spriteBatch, Vector2 position, float width, Color color) { }
		public static void DrawSettings2Panel(SpriteBatch spriteBatch, Vector2 position, float width, Color color, float heightScale) { }
	}
}
