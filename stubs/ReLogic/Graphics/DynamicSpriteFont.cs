// Stand-in for ReLogic's DynamicSpriteFont: a fixed-advance font that measures text; drawing it
// draws nothing but feeds the draw trace (see the FNA stand-in's DrawTrace).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ReLogic.Graphics
{
	public class DynamicSpriteFont
	{
		private readonly SpriteFont measure;

		public DynamicSpriteFont(float spacing, int lineSpacing, char defaultCharacter)
		{
			CharacterSpacing = spacing;
			LineSpacing = lineSpacing;
			DefaultCharacter = defaultCharacter;
			measure = new SpriteFont(lineSpacing, spacing, lineSpacing / 2f);
		}

		public float CharacterSpacing { get; set; }
		public int LineSpacing { get; set; }
		public char DefaultCharacter { get; set; }

		public Vector2 MeasureString(string text) => measure.MeasureString(text);

		/// <summary>The fixed-advance font has a glyph for every character but the lone halves of surrogate pairs.</summary>
		public bool IsCharacterSupported(char character) => !char.IsSurrogate(character);

		public void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) =>
			DrawTrace.Text(text, position - origin * scale);
	}
}

// The extension is declared beside SpriteBatch, so drawing a DynamicSpriteFont needs no further using.
namespace Microsoft.Xna.Framework.Graphics
{
	using ReLogic.Graphics;

	public static class DynamicSpriteFontExtensionMethods
	{
		public static void DrawString(this SpriteBatch spriteBatch, DynamicSpriteFont spriteFont, string text, Vector2 position, Color color) =>
			DrawTrace.Text(text, position);
		public static void DrawString(this SpriteBatch spriteBatch, DynamicSpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) =>
			DrawTrace.Text(text, position - origin * scale);
		public static void DrawString(this SpriteBatch spriteBatch, DynamicSpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) =>
			DrawTrace.Text(text, position - origin * scale);
	}
}
