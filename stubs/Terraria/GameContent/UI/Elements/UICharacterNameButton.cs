// Stand-in for the game's UICharacterNameButton, UICharacter and GroupOptionButton<T>: plain
// elements that keep their state; their texts are drawn through the font, so they reach the
// draw trace.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria.Localization;
using Terraria.UI;

namespace Terraria.GameContent.UI.Elements
{
	/// <summary>A plate with a title on the left and its value (or the empty text) on the right.</summary>
	public partial class UICharacterNameButton : UIElement
	{
		private readonly LocalizedText _textToShowWhenEmpty;
		private string _actualContents = "";
		public readonly UIText TitleValue;
		public readonly UIText TextValue;

		public UICharacterNameButton(LocalizedText titleText, LocalizedText emptyContentText, LocalizedText description = null)
		{
			Width.Set(0f, 1f);
			Height.Set(40f, 0f);
			_textToShowWhenEmpty = emptyContentText;
			TitleValue = new UIText(titleText) { Left = StyleDimension.FromPixels(10f), TextOriginY = 0.5f, IgnoresMouseInteraction = true };
			TitleValue.Height.Set(0f, 1f);
			Append(TitleValue);
			TextValue = new UIText(emptyContentText) { Left = StyleDimension.FromPixels(TitleValue.MinWidth.Pixels + 20f), TextOriginY = 0.5f, IgnoresMouseInteraction = true };
			TextValue.Width.Set(-TextValue.Left.Pixels, 1f);
			TextValue.Height.Set(0f, 1f);
			Append(TextValue);
		}

		public void SetContents(string name)
		{
			_actualContents = name ?? "";
			if (string.IsNullOrEmpty(_actualContents))
				TextValue.SetText(_textToShowWhenEmpty);
			else
				TextValue.SetText(_actualContents);
			TextValue.Recalculate();
		}
	}

	/// <summary>A player's preview; nothing is drawn.</summary>
	public partial class UICharacter : UIElement
	{
		private readonly Player _player;
		private bool _animated;

		public UICharacter(Player player, bool animated = false, bool hasBackPanel = true, float characterScale = 1f, bool useAClone = false)
		{
			_player = player;
			_animated = animated;
			Width.Set(59f * characterScale, 0f);
			Height.Set(58f * characterScale, 0f);
		}

		public void SetAnimated(bool animated) => _animated = animated;
	}

	/// <summary>One button of a group of options: it shows its title and is selected when the group's value is its own.</summary>
	public partial class GroupOptionButton<T> : UIElement
	{
		private T _currentOption;
		private readonly T _myOption;
		private readonly LocalizedText TitleValue;
		private readonly Color _textColor;
		private readonly float _textSize;
		public float IconScale = 1f;
		public Vector2 IconOffset;

		public GroupOptionButton(T option, LocalizedText title, LocalizedText description, Color textColor, string iconTexturePath, float textSize = 1f, float titleAlignmentX = 0.5f, float titleWidthReduction = 10f)
		{
			_myOption = option;
			TitleValue = title;
			_textColor = textColor;
			_textSize = textSize;
			Width.Set(0f, 1f);
			Height.Set(44f, 0f);
		}

		public T OptionValue => _myOption;
		public bool IsSelected => Equals(_currentOption, _myOption);

		public void SetCurrentOption(T option) => _currentOption = option;

		protected override void DrawSelf(SpriteBatch spriteBatch)
		{
			if (TitleValue == null)
				return;
			CalculatedStyle dimensions = GetDimensions();
			DynamicSpriteFont font = FontAssets.MouseText.Value;
			Vector2 size = font.MeasureString(TitleValue.Value) * _textSize;
			spriteBatch.DrawString(font, TitleValue.Value, dimensions.Center() - size / 2f, _textColor, 0f, Vector2.Zero, _textSize, SpriteEffects.None, 0f);
		}
	}
}
