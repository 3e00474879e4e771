// Stand-in for the game's UIPanel, UIText and UITextPanel<T>. Panels draw nothing; text is
// drawn through the font's DrawString, so it reaches the draw trace.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using ReLogic.Graphics;
using Terraria.Localization;
using Terraria.UI;

namespace Terraria.GameContent.UI.Elements
{
	public partial class UIPanel : UIElement
	{
		public Color BorderColor = Color.Black;
		public Color BackgroundColor = new Color(63, 82, 151) * 0.7f;

		public UIPanel()
		{
			SetPadding(12f);
		}

		/// <summary>
		/// All four arguments are ignored here; the game's panel draws with the given background,
		/// border, corner size and bar size.
		/// </summary>
		public UIPanel(Asset<Texture2D> customBackground, Asset<Texture2D> customborder, int customCornerSize = 12, int customBarSize = 4) : this() { }
	}

	public partial class UIText : UIElement
	{
		private object _text = "";
		private float _textScale = 1f;
		private bool _isLarge;
		private Vector2 _textSize;
		public Color TextColor = Color.White;
		public float TextOriginX;
		public float TextOriginY;
		public bool IsWrapped;
		public event Action OnInternalTextChange;

		public UIText(string text, float textScale = 1f, bool large = false) { InternalSetText(text, textScale, large); }

		public UIText(LocalizedText text, float textScale = 1f, bool large = false) { InternalSetText(text, textScale, large); }

		public string Text => _text?.ToString() ?? "";
		public float TextScale => _textScale;

		public override void Recalculate()
		{
			InternalSetText(_text, _textScale, _isLarge);
			base.Recalculate();
		}

		public void SetText(string text) => InternalSetText(text, _textScale, _isLarge);
		public void SetText(LocalizedText text) => InternalSetText(text, _textScale, _isLarge);
		public void SetText(string text, float textScale, bool large) => InternalSetText(text, textScale, large);
		public void SetText(LocalizedText text, float textScale, bool large) => InternalSetText(text, textScale, large);

		/// <summary>Keeps the text and sizes the element to it (the least width and height it needs).</summary>
		private void InternalSetText(object text, float textScale, bool large)
		{
			bool changed = Text != (text?.ToString() ?? "");
			_text = text;
			_textScale = textScale;
			_isLarge = large;
			_textSize = Font.MeasureString(Text) * textScale;
			// IsWrapped only skips the minimum width here and the text is never wrapped, unlike
			// the game's UIText, which breaks the text to fit its width.
			if (!IsWrapped)
				MinWidth.Set(_textSize.X + PaddingLeft + PaddingRight, 0f);
			MinHeight.Set(_textSize.Y + PaddingTop + PaddingBottom, 0f);
			if (changed)
				OnInternalTextChange?.Invoke();
		}

		private DynamicSpriteFont Font => (_isLarge ? FontAssets.DeathText : FontAssets.MouseText).Value;

		protected override void DrawSelf(SpriteBatch spriteBatch)
		{
			CalculatedStyle inner = GetInnerDimensions();
			Vector2 position = inner.Position() + new Vector2((inner.Width - _textSize.X) * TextOriginX, (inner.Height - _textSize.Y) * TextOriginY);
			// The text is drawn plain, while the game's UIText draws it with a dark border.
			spriteBatch.DrawString(Font, Text, position, TextColor, 0f, Vector2.Zero, _textScale, SpriteEffects.None, 0f);
		}
	}

	public partial class UITextPanel<T> : UIPanel
	{
		protected T _text;
		protected float _textScale = 1f;
		protected Vector2 _textSize = Vector2.Zero;
		protected bool _isLarge;
		public Color TextColor = Color.White;
		public bool DrawPanel = true;

		public UITextPanel(T text, float textScale = 1f, bool large = false) { SetText(text, textScale, large); }

		public string Text => _text?.ToString() ?? "";

		public float TextScale
		{
			get => _textScale;
			set => SetText(_text, value, _isLarge);
		}

		public override void Recalculate()
		{
			SetText(_text, _textScale, _isLarge);
			base.Recalculate();
		}

		public void SetText(T text) => SetText(text, _textScale, _isLarge);

		/// <summary>Keeps the text and sizes the panel to it (the least width and height it needs).</summary>
		public virtual void SetText(T text, float textScale, bool large)
		{
			_text = text;
			_textScale = textScale;
			_isLarge = large;
			_textSize = Font.MeasureString(Text) * textScale;
			MinWidth.Set(_textSize.X + PaddingLeft + PaddingRight, 0f);
			MinHeight.Set(_textSize.Y + PaddingTop + PaddingBottom, 0f);
		}

		private DynamicSpriteFont Font => (_isLarge ? FontAssets.DeathText : FontAssets.MouseText).Value;

		protected override void DrawSelf(SpriteBatch spriteBatch)
		{
			// DrawPanel is not checked here; the game's text panel skips its background when
			// DrawPanel is false.
			base.DrawSelf(spriteBatch);
			CalculatedStyle inner = GetInnerDimensions();
			Vector2 position = inner.Position() + new Vector2((inner.Width - _textSize.X) * 0.5f, (inner.Height - _textSize.Y) * 0.5f);
			spriteBatch.DrawString(Font, Text, position, TextColor, 0f, Vector2.Zero, _textScale, SpriteEffects.None, 0f);
		}
	}
}
