/*
 * Renders a settings row with a label and a horizontal value bar drawn by the game's
 * IngameOptions.DrawValueBar, and passes dragged values to a caller-supplied setter. Sliders
 * coordinate through the shared static fields IngameOptions.rightLock and rightHover. Each slider
 * clears rightHover at the start of its draw and claims it when the mouse is in its bar. A free
 * lock is taken from rightHover, and any lock is released whenever the left mouse button is up.
 * While one slider holds the lock, every other slider renders as not hovered and ignores input.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.UI;
using Terraria.UI.Chat;
using ReLogic.Content;
using IxbeLia.Languages;

namespace IxbeLia.Menu
{
    public class MenuSlider : UIElement
    {
        public Color Color;
        /// <summary>
        /// Getter, status and setter delegates fall back to "???", 0 and a no-op, so drawing never
        /// meets a null.
        /// </summary>
        private Func<string> _TextDisplayFunction;
        public Func<float> GetStatusFunction;
        private Action<float> _SlideKeyboardAction;
        /// <summary>
        /// Compared against the shared rightLock and rightHover, so it must be distinct among
        /// sliders drawn on the same page.
        /// </summary>
        private int _sliderIDInPage;
        private Asset<Texture2D> _toggleTexture;

        /// <summary>
        /// Seeded from the getter and refreshed while the bar is hovered or locked by this slider.
        /// </summary>
        public float Perc;
        public MenuSlider(Func<string> getText, Func<float> getStatus, Action<float> setStatusKeyboard, Action setStatusGamepad, int sliderIDInPage, Color color)
        {
            Color = color;
            _toggleTexture = Main.Assets.Request<Texture2D>("Images/UI/Settings_Toggle", AssetRequestMode.ImmediateLoad);
            if (getText != null)
                _TextDisplayFunction = getText;
            else
                _TextDisplayFunction = () => "???";
            if (getStatus != null)
                GetStatusFunction = getStatus;
            else
                GetStatusFunction = () => 0;
            if (setStatusKeyboard != null)
                _SlideKeyboardAction = setStatusKeyboard;
            else
                _SlideKeyboardAction = (float a) => { };
            _sliderIDInPage = sliderIDInPage;

            Perc = GetStatusFunction();
        }

        internal string LabelText => _TextDisplayFunction();
        internal float Value => GetStatusFunction();

        internal void SetValue(float value)
        {
            _SlideKeyboardAction(value);
        }


        protected override void DrawSelf(SpriteBatch spriteBatch)
        {
            float textOffset = 6f;
            base.DrawSelf(spriteBatch);
            // 0 means no lock is held, 1 means this slider holds it, and 2 means another slider
            // does. The value forces the hover look and is passed to DrawValueBar.
            int lockState = 0;
            IngameOptions.rightHover = -1;
            if (!Main.mouseLeft)
            {
                // Releasing the mouse frees the lock before ownership is checked below.
                IngameOptions.rightLock = -1;
            }
            if (IngameOptions.rightLock == _sliderIDInPage)
            {
                lockState = 1;
            }
            else if (IngameOptions.rightLock != -1)
            {
                lockState = 2;
            }

            CalculatedStyle dimensions = base.GetDimensions();

            float panelWidth = dimensions.Width + 1f;
            Vector2 position = new Vector2(dimensions.X, dimensions.Y);
            bool isMouseHovering = base.IsMouseHovering;
            if (lockState == 1)
            {
                isMouseHovering = true;
            }
            if (lockState == 2)
            {
                isMouseHovering = false;
            }
            Vector2 baseScale = new Vector2(0.8f);
            Color color = isMouseHovering ? Color.White : Color.Silver;
            color = Color.Lerp(color, Color.White, isMouseHovering ? 0.5f : 0f);
            Color panelColor = isMouseHovering ? Color : Color.MultiplyRGBA(new Color(180, 180, 180));

            Vector2 drawAt = position;
            Utils.DrawSettingsPanel(spriteBatch, drawAt, panelWidth, panelColor);
            drawAt.X += 8f;
            drawAt.Y += 2f + textOffset;
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, FontAssets.ItemStack.Value, L10n.T(_TextDisplayFunction()), drawAt, color, 0f, Vector2.Zero, baseScale, panelWidth);
            drawAt.X -= 17f;
            Utils.Frame(TextureAssets.ColorBar, 1, 1, 0, 0, 0, 0);
            // The bar is anchored 10 px from the right edge and is positioned through the shared
            // IngameOptions.valuePosition, which must be set just before DrawValueBar.
            drawAt = new Vector2(dimensions.X + dimensions.Width - 10, dimensions.Y + 10f + textOffset);
            IngameOptions.valuePosition = drawAt;
            float barValue = IngameOptions.DrawValueBar(spriteBatch, 1f, GetStatusFunction(), lockState, null);
            if (IngameOptions.inBar || IngameOptions.rightLock == _sliderIDInPage)
            {
                Perc = GetStatusFunction();
                IngameOptions.rightHover = _sliderIDInPage;
                // The value is written only by mouse (not gamepad), only by the lock holder, and
                // not while the map is being dragged.
                if (PlayerInput.Triggers.Current.MouseLeft && !PlayerInput.UsingGamepad && IngameOptions.rightLock == _sliderIDInPage && !Main.grabbingMap)
                {
                    // This flag feeds MenuState.DraggingCustomUISlider; it is not cleared here.
                    CheatPanel.DraggingSlider = true;
                    _SlideKeyboardAction(barValue);
                }
            }
            // When the mouse is over some slider's bar and no lock is held, that slider takes the
            // lock for the rest of the press.
            if (IngameOptions.rightHover != -1 && IngameOptions.rightLock == -1)
            {
                IngameOptions.rightLock = IngameOptions.rightHover;
            }
        }
    }
}
