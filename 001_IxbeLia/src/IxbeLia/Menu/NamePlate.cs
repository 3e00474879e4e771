/*
 * Shows the name of the player selected by InventoryViewer.TargetPlayer as centered white text
 * with a border, in a strip 24 pixels high and as wide as its parent. ProvideUIElement builds the
 * strip and keeps the text element in UIText so callers can change the name later with SetText.
 * The name is read only once, when the element is built. PlainText shrinks the text when it is too
 * wide for the element.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.UI;

namespace IxbeLia.Menu
{
	public class NamePlate : UIElement
	{
		/// <summary>
		/// Looked up on each access, so it follows whichever player InventoryViewer targets at that
		/// moment.
		/// </summary>
		private static int PlayerIndex => InventoryViewer.TargetPlayer;

		public PlainText UIText;

		public UIElement ProvideUIElement()
		{
			var text = new PlainText
			{
				Width = new StyleDimension(0f, 1f),
				Height = new StyleDimension(0f, 1f),
				IgnoresMouseInteraction = true
			};
			// Main.player is indexed with the current target, so the index must be valid when this
			// runs.
			text.SetText(Main.player[PlayerIndex].name);

			var container = new UIElement
			{
				Width = new StyleDimension(0f, 1f),
				Height = new StyleDimension(24f, 0f)
			};
			container.Append(text);

			UIText = text;
			return container;
		}

		public sealed class PlainText : UIElement
		{
			private string _text = "";

			/// <summary>
			/// Null becomes an empty string, so drawing and measuring never see null.
			/// </summary>
			public void SetText(string text) => _text = text ?? "";

			protected override void DrawSelf(SpriteBatch spriteBatch)
			{
				CalculatedStyle dims = GetDimensions();
				float scale = 1f;

				float measured = Terraria.GameContent.FontAssets.MouseText.Value.MeasureString(_text).X;
				// The text keeps a 4-pixel margin on each side. With a width of 108 and a measured
				// 200, the scale is (108 - 8) / 200 = 0.5; text that fits is drawn at full size.
				if (measured > dims.Width - 8f && measured > 0f)
					scale = (dims.Width - 8f) / measured;

				// Anchors of 0.5 and 0.5 center the text on this point, which sits 2 pixels below
				// the element's middle.
				Utils.DrawBorderString(
					spriteBatch,
					_text,
					new Vector2(dims.X + dims.Width / 2f, dims.Y + dims.Height / 2f + 2f),
					Color.White,
					scale,
					0.5f,
					0.5f);
			}
		}
	}
}
