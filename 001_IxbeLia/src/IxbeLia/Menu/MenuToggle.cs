/*
 * Renders an on/off settings row: a localized label on the left, and the left or right half of the
 * game's Settings_Toggle texture right-aligned to show the state. Label, state and disabled
 * condition are delegates evaluated on every draw, so the row follows the current state without
 * being notified. Null delegates are replaced with "???", off and never-disabled defaults.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.UI;
using Terraria.UI.Chat;
using ReLogic.Content;
using IxbeLia.Languages;

namespace IxbeLia.Menu
{
    public class MenuToggle : UIElement
    {
        private Color _color;
        private Func<string> _TextDisplayFunction;
        private Func<bool> _IsOnFunction;
        public Func<bool> DisableCondition;
        private Asset<Texture2D> _toggleTexture;

        public MenuToggle(Func<string> getText, Func<bool> getStatus, Color color, Func<bool> disableCon = null)
        {
            _color = color;
            // Loaded immediately so its width and height are available on the first draw.
            _toggleTexture = Main.Assets.Request<Texture2D>("Images/UI/Settings_Toggle", AssetRequestMode.ImmediateLoad);
            if (getText != null)
                _TextDisplayFunction = getText;
            else
                _TextDisplayFunction = () => "???";
            if (getStatus != null)
                _IsOnFunction = getStatus;
            else
                _IsOnFunction = () => false;
            if (disableCon != null)
                DisableCondition = disableCon;
            else
                DisableCondition = () => false;
        }

        internal string LabelText => _TextDisplayFunction();
        internal bool IsOn => _IsOnFunction();

        protected override void DrawSelf(SpriteBatch spriteBatch)
        {
            float textOffset = 6f;
            base.DrawSelf(spriteBatch);
            CalculatedStyle dimensions = base.GetDimensions();
            float panelWidth = dimensions.Width + 1f;
            Vector2 position = new Vector2(dimensions.X, dimensions.Y);
            Vector2 baseScale = new Vector2(0.8f);
            Color color = IsMouseHovering ? Color.White : Color.Silver;
            // When disabled, a Lerp amount of 0 leaves the colour unchanged, so the label keeps
            // its white or silver hover colour and only the panel darkens.
            color = DisableCondition() ? Color.Lerp(color, new Color(160, 160, 160), 0) : Color.Lerp(color, Color.White, IsMouseHovering ? 0.5f : 0f);
            // Same tint rules as MenuListItem: disabled darkens to 140/255, idle darkens to
            // 180/255, and hovered uses the full colour.
            Color panelColor =
                DisableCondition() ? _color.MultiplyRGBA(new Color(140, 140, 140)) :
                IsMouseHovering ? _color : _color.MultiplyRGBA(new Color(180, 180, 180));

            Vector2 drawAt = position;
            Utils.DrawSettingsPanel(spriteBatch, drawAt, panelWidth, panelColor);
            drawAt.X += 8f;
            drawAt.Y += 2f + textOffset;
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, FontAssets.ItemStack.Value, L10n.T(_TextDisplayFunction()), drawAt, color, 0f, Vector2.Zero, baseScale, panelWidth);
            drawAt.X -= 17f;
            // The texture holds two frames side by side with a 2 px gap. For a 34 px wide texture,
            // each frame is 16 px wide; "off" starts at x 0 and "on" at x 18.
            Rectangle frame = new Rectangle((_IsOnFunction() ? (Utils.Width(_toggleTexture) - 2) / 2 + 2 : 0), 0, (Utils.Width(_toggleTexture) - 2) / 2, Utils.Height(_toggleTexture));
            // The switch is right-aligned 10 px inside the panel, on the same baseline as the
            // label.
            Vector2 switchPosition = new Vector2(dimensions.X + dimensions.Width - frame.Width - 10f, dimensions.Y + 2f + textOffset);
            spriteBatch.Draw(_toggleTexture.Value, switchPosition, frame, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
        }
    }
}
