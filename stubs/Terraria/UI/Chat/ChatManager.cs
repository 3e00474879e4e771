// Stand-in for the game's chat text kit: tagged text ("[tag/options:text]") is parsed into
// snippets through the registered tag handlers, measured with the font, and drawn through the
// font's DrawString (so it reaches the draw trace; no shadow is drawn).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria.GameContent.UI.Chat;

namespace Terraria.UI.Chat
{
	public interface ITagHandler
	{
		TextSnippet Parse(string text, Color baseColor = default, string options = null);
	}

	public partial class TextSnippet
	{
		public string Text;
		public Color Color = Color.White;
		public float Scale = 1f;
		public bool CheckForHover;
		public bool DeleteWhole;
		public bool UseRawColor;

		public TextSnippet(string text = "")
		{
			Text = text;
		}

		public TextSnippet(string text, Color color, float scale = 1f) : this(text)
		{
			Color = color;
			Scale = scale;
		}

		public virtual void Update() { }
		public virtual void OnHover() { }
		public virtual void OnClick() { }
		public virtual Color GetVisibleColor() => Color;

		/// <summary>Returns true when the snippet draws (or measures) itself; size is what it takes.</summary>
		public virtual bool UniqueDraw(bool justCheckingString, out Vector2 size, SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
		{
			size = Vector2.Zero;
			return false;
		}

		public virtual TextSnippet CopyMorph(string newText)
		{
			TextSnippet copy = (TextSnippet)MemberwiseClone();
			copy.Text = newText;
			return copy;
		}

		public override string ToString() => Text;
	}

	public static partial class ChatManager
	{
		public static class Regexes
		{
			public static readonly Regex Format = new Regex(@"(?<!\\)\[(?<tag>[a-zA-Z]{1,10})(\/(?<options>[^:]+))?:(?<text>.+?)(?<!\\)\]", RegexOptions.Compiled);
		}

		private static readonly ConcurrentDictionary<string, ITagHandler> _handlers = new ConcurrentDictionary<string, ITagHandler>(StringComparer.OrdinalIgnoreCase);

		static ChatManager()
		{
			// Only colour and name tags get handlers here. The game also registers item,
			// achievement and glyph tags, which in this stub stay plain text unless OnParseTag
			// takes them.
			Register<ColorTagHandler>("c", "color");
			Register<NameTagHandler>("n", "name");
		}

		public static void Register<T>(params string[] names) where T : ITagHandler, new()
		{
			T handler = new T();
			foreach (string name in names)
				_handlers[name] = handler;
		}

		/// <summary>A tag in chat text, before the tag handlers: set snippet to draw it another way (the game's item tags were patched here).</summary>
		static partial void OnParseTag(string tag, string options, string text, Color baseColor, ref TextSnippet snippet);

		/// <summary>Splits the text at its tags; a tag no handler knows stays as plain text.</summary>
		public static List<TextSnippet> ParseMessage(string text, Color baseColor)
		{
			List<TextSnippet> snippets = new List<TextSnippet>();
			text = text ?? "";
			int at = 0;
			foreach (Match match in Regexes.Format.Matches(text))
			{
				if (match.Index > at)
					snippets.Add(new TextSnippet(text.Substring(at, match.Index - at), baseColor));
				at = match.Index + match.Length;
				TextSnippet snippet = null;
				OnParseTag(match.Groups["tag"].Value, match.Groups["options"].Success ? match.Groups["options"].Value : null, match.Groups["text"].Value, baseColor, ref snippet);
				if (snippet == null && _handlers.TryGetValue(match.Groups["tag"].Value, out ITagHandler handler))
					snippet = handler.Parse(match.Groups["text"].Value, baseColor, match.Groups["options"].Success ? match.Groups["options"].Value : null);
				snippets.Add(snippet ?? new TextSnippet(match.Value, baseColor));
			}
			if (at < text.Length)
				snippets.Add(new TextSnippet(text.Substring(at), baseColor));
			return snippets;
		}

		/// <summary>Puts text at the end of the chat line being typed, when it still fits.</summary>
		public static bool AddChatText(DynamicSpriteFont font, string text, Vector2 baseScale)
		{
			// Only the character count is checked here, against 500; font and baseScale are
			// ignored. The game instead measures the resulting line's width with the font.
			if (Main.chatText.Length + text.Length > 500)
				return false;
			Main.chatText += text;
			return true;
		}

		public static Vector2 GetStringSize(DynamicSpriteFont font, string text, Vector2 baseScale, float maxWidth = -1f) =>
			GetStringSize(font, ParseMessage(text, Color.White).ToArray(), baseScale, maxWidth);

		/// <summary>
		/// maxWidth is dropped here, so text is never wrapped. The game breaks lines to stay within
		/// the width when one is given, so sizes measured here can be wider and shorter than the
		/// game's.
		/// </summary>
		public static Vector2 GetStringSize(DynamicSpriteFont font, TextSnippet[] snippets, Vector2 baseScale, float maxWidth = -1f) =>
			Layout(null, font, snippets, Vector2.Zero, null, baseScale, out _);

		public static Vector2 DrawColorCodedString(SpriteBatch spriteBatch, DynamicSpriteFont font, string text, Vector2 position, Color baseColor, float rotation, Vector2 origin, Vector2 baseScale, float maxWidth = -1f, bool ignoreColors = false) =>
			Layout(spriteBatch, font, ParseMessage(text, baseColor).ToArray(), position - origin * baseScale, ignoreColors ? baseColor : (Color?)null, baseScale, out _);

		public static Vector2 DrawColorCodedString(SpriteBatch spriteBatch, DynamicSpriteFont font, TextSnippet[] snippets, Vector2 position, Color baseColor, float rotation, Vector2 origin, Vector2 baseScale, out int hoveredSnippet, float maxWidth, bool ignoreColors = false) =>
			Layout(spriteBatch, font, snippets, position - origin * baseScale, ignoreColors ? baseColor : (Color?)null, baseScale, out hoveredSnippet);

		public static Vector2 DrawColorCodedStringWithShadow(SpriteBatch spriteBatch, DynamicSpriteFont font, string text, Vector2 position, Color baseColor, float rotation, Vector2 origin, Vector2 baseScale, float maxWidth = -1f, float spread = 2f) =>
			DrawColorCodedString(spriteBatch, font, text, position, baseColor, rotation, origin, baseScale, maxWidth);

		public static Vector2 DrawColorCodedStringWithShadow(SpriteBatch spriteBatch, DynamicSpriteFont font, TextSnippet[] snippets, Vector2 position, float rotation, Vector2 origin, Vector2 baseScale, out int hoveredSnippet, float maxWidth = -1f, float spread = 2f) =>
			DrawColorCodedString(spriteBatch, font, snippets, position, Color.White, rotation, origin, baseScale, out hoveredSnippet, maxWidth);

		public static Vector2 DrawColorCodedStringWithShadow(SpriteBatch spriteBatch, DynamicSpriteFont font, TextSnippet[] snippets, Vector2 position, Color baseColor, float rotation, Vector2 origin, Vector2 baseScale, out int hoveredSnippet, float maxWidth = -1f, float spread = 2f) =>
			DrawColorCodedString(spriteBatch, font, snippets, position, baseColor, rotation, origin, baseScale, out hoveredSnippet, maxWidth, true);

		/// <summary>Lays the snippets out line by line; with a sprite batch it draws them and finds the
		/// hoverable snippet under the mouse. Returns the size taken.</summary>
		private static Vector2 Layout(SpriteBatch spriteBatch, DynamicSpriteFont font, TextSnippet[] snippets, Vector2 position, Color? color, Vector2 baseScale, out int hoveredSnippet)
		{
			hoveredSnippet = -1;
			Vector2 mouse = new Vector2(Main.mouseX, Main.mouseY);
			float x = 0f, y = 0f, width = 0f, lineHeight = font.LineSpacing * baseScale.Y;
			for (int i = 0; i < snippets.Length; i++)
			{
				TextSnippet snippet = snippets[i];
				snippet.Update();
				Vector2 scale = baseScale * snippet.Scale;
				if (snippet.UniqueDraw(spriteBatch == null, out Vector2 size, spriteBatch, position + new Vector2(x, y), color ?? snippet.GetVisibleColor(), scale.X))
				{
					if (snippet.CheckForHover && spriteBatch != null && new Rectangle((int)(position.X + x), (int)(position.Y + y), (int)size.X, (int)size.Y).Contains(mouse))
						hoveredSnippet = i;
					x += size.X;
					width = Math.Max(width, x);
					continue;
				}
				string[] lines = (snippet.Text ?? "").Split('\n');
				for (int l = 0; l < lines.Length; l++)
				{
					if (l > 0)
					{
						x = 0f;
						y += lineHeight;
					}
					Vector2 measured = font.MeasureString(lines[l]) * scale;
					if (spriteBatch != null && lines[l].Length > 0)
					{
						// The rotation passed to DrawColorCodedString never reaches this call, so
						// text is always drawn unrotated. The game rotates it by that angle.
						spriteBatch.DrawString(font, lines[l], position + new Vector2(x, y), color ?? snippet.GetVisibleColor(), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
						if (snippet.CheckForHover && new Rectangle((int)(position.X + x), (int)(position.Y + y), (int)measured.X, (int)lineHeight).Contains(mouse))
							hoveredSnippet = i;
					}
					x += measured.X;
					width = Math.Max(width, x);
				}
			}
			return new Vector2(width, y + lineHeight);
		}
	}

}
