// Stand-in for FNA's SpriteBatch: it draws nothing. When the environment variable
// IXBELIA_DRAW_TRACE names a file, each frame's drawn strings are written there with their
// positions ("x y text", one a line), so a run can read the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }

	[Flags]
	public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }

	public class Effect : GraphicsResource
	{
		public EffectTechnique CurrentTechnique { get; set; } = new EffectTechnique();
	}

	/// <summary>Stand-in only: the text drawn during the current frame.</summary>
	public static class DrawTrace
	{
		private static readonly string path = Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE");
		private static readonly StringBuilder frame = new StringBuilder();

		public static bool Enabled => !string.IsNullOrEmpty(path);

		public static void Text(string text, Vector2 position)
		{
			if (!Enabled || string.IsNullOrEmpty(text)) return;
			frame.Append(((int)position.X).ToString(CultureInfo.InvariantCulture)).Append(' ')
				.Append(((int)position.Y).ToString(CultureInfo.InvariantCulture)).Append(' ')
				.Append(text.Replace('\n', ' ').Replace('\r', ' ')).Append('\n');
		}

		/// <summary>Called once a frame has been drawn: the file then holds that frame.</summary>
		public static void EndFrame()
		{
			if (!Enabled) return;
			try { File.WriteAllText(path, frame.ToString()); }
			catch (IOException) { }
			frame.Clear();
		}
	}

	public class SpriteFont
	{
		public SpriteFont(int lineSpacing = 16, float spacing = 0f, float charWidth = 8f)
		{
			LineSpacing = lineSpacing; Spacing = spacing; CharWidth = charWidth;
		}
		public int LineSpacing { get; set; }
		public float Spacing { get; set; }
		/// <summary>Stand-in only: the fixed advance of one character.</summary>
		public float CharWidth { get; }
		public Vector2 MeasureString(string text)
		{
			if (string.IsNullOrEmpty(text)) return Vector2.Zero;
			string[] lines = text.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			// Width is the longest line's length times CharWidth plus Spacing, e.g. lines "ab" and
			// "cde" with the defaults give 24 by 32; FNA measures real glyphs.
			return new Vector2(longest * (CharWidth + Spacing), lines.Length * LineSpacing);
		}
	}

	public class SpriteBatch : GraphicsResource
	{
		public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

		public bool Begun { get; private set; }

		/// <summary>
		/// Begin only sets a flag and ignores its arguments; a second Begin before End does not
		/// throw here, though FNA throws.
		/// </summary>
		public void Begin() => Begun = true;
		public void Begin(SpriteSortMode sortMode, BlendState blendState) => Begun = true;
		public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState) => Begun = true;
		public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect) => Begun = true;
		public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect, Matrix transformMatrix) => Begun = true;
		public void End()
		{
			if (!Begun) throw new InvalidOperationException("End was called before Begin.");
			Begun = false;
		}

		public void Draw(Texture2D texture, Vector2 position, Color color) { }
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { }
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) => DrawTrace.Text(text, position);
		/// <summary>
		/// Only the shift by origin times scale is traced and rotation is ignored, so position
		/// (100, 50), origin (10, 4) and scale 2 trace at 80 42.
		/// </summary>
		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) => DrawTrace.Text(text, position - origin * scale);
		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) => DrawTrace.Text(text, position - origin * scale);
	}
}
