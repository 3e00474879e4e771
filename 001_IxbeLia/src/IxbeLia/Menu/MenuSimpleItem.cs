using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.UI;
using Terraria.UI.Chat;
using IxbeLia.Languages;

namespace IxbeLia.Menu
{
    /// <summary>
    /// A centred text button. Long labels are cut with an ellipsis, and the panel tint marks a
    /// selected tab or a disabled button.
    /// </summary>
    public class MenuSimpleItem : UIElement
    {

        public Color Color;
        private Func<string> _GetTextFunction;
        public Func<bool> DisableCondition;
        public bool IsSelectedTab;
        public MenuSimpleItem(Func<string> getText, Color color, Func<bool> disableCon = null)
        {
            Color = color;
            if (getText != null)
                _GetTextFunction = getText;
            else
                _GetTextFunction = () => "???";
            if (disableCon != null)
                DisableCondition = disableCon;
            else
                DisableCondition = () => false;
        }

        internal string LabelText => _GetTextFunction() ?? string.Empty;

        protected override void DrawSelf(SpriteBatch spriteBatch)
        {
            float textOffset = 6f;
            // heightScale is the requested height relative to the panel texture, or 1 when no positive
            // height is set. The text offset scales by its square: at half the texture height, 6 *
            // 0.25 = 1.5 px.
            float heightScale = Height.Pixels > 0 ? Height.Pixels / (float)TextureAssets.SettingsPanel.Value.Height : 1;
            textOffset *= heightScale * heightScale;
            base.DrawSelf(spriteBatch);
            CalculatedStyle dimensions = base.GetDimensions();
            float panelWidth = dimensions.Width + 1f;
            Vector2 position = new Vector2(dimensions.X, dimensions.Y);
            Vector2 baseScale = new Vector2(0.8f);
            // Lerp with weight 0 returns the first colour, so disabled text stays White or Silver
            // without the hover brightening.
            Color color = DisableCondition() ? Color.Lerp(base.IsMouseHovering ? Color.White : Color.Silver, new Color(160, 160, 160), 0) : Color.Lerp(base.IsMouseHovering ? Color.White : Color.Silver, Color.White, base.IsMouseHovering ? 0.5f : 0f);

            // A selected tab and a disabled button share the dark 140 tint. A hovered selected tab
            // that is not disabled uses 220.
            Color panelColor =
                !IsSelectedTab && !DisableCondition() ? (base.IsMouseHovering ? Color : Color.MultiplyRGBA(new Color(180, 180, 180))) : 
                (base.IsMouseHovering && !DisableCondition() ? Color.MultiplyRGBA(new Color(220, 220, 220)) : Color.MultiplyRGBA(new Color(140, 140, 140)));
            Vector2 drawAt = position;
            Utils.DrawSettings2Panel(spriteBatch, drawAt, panelWidth, panelColor, heightScale);
            drawAt.X += 8f;
            drawAt.Y += 2f + textOffset;
            string text = _GetTextFunction() ?? string.Empty;
            float textRoom = panelWidth - 20f;
            // Drops one character at a time until the text plus "..." fits within the width less
            // 20 px. It stops at one character even if that still does not fit.
            if (ChatManager.GetStringSize(FontAssets.ItemStack.Value, L10n.T(text), baseScale).X > textRoom)
            {
                int i = text.Length;
                for (; i > 1 && ChatManager.GetStringSize(FontAssets.ItemStack.Value, L10n.T(text.Substring(0, i).TrimEnd() + "..."), baseScale).X > textRoom; i--)
                {
                }
                text = text.Substring(0, i).TrimEnd() + "...";
            }
            Vector2 stringSize = ChatManager.GetStringSize(FontAssets.ItemStack.Value, L10n.T(text), baseScale);
            drawAt.X = dimensions.X + dimensions.Width / 2f - stringSize.X / 2f;
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, FontAssets.ItemStack.Value, L10n.T(text), drawAt, color, 0f, Vector2.Zero, baseScale, panelWidth);
        }
    }
}
