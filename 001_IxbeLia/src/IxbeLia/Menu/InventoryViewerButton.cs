/*
 * A full-width menu button drawn as a bordered panel holding one centred text label. The label
 * switches to an alternate text whenever a supplied condition returns true, and it shrinks so it
 * fits the button. The button shows an optional tooltip while hovered and changes its border
 * colour on hover. SetLayout moves it between full-row and half-row geometry, and CompareTo orders
 * it by OrderInUIList against other manually ordered elements.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.UI.Elements;
using Terraria.ID;
using Terraria.UI;
using IxbeLia.Languages;

namespace IxbeLia.Menu
{
    public class InventoryViewerButton : UIPanel, IManuallyOrderedUIElement
    {
        private readonly string _text;
        private readonly string _altText;
        private readonly string _mouseOverText;
        /// <summary>
        /// Polled on every draw; the constructor replaces a null condition with one returning
        /// false, so the primary text shows by default.
        /// </summary>
        private readonly Func<bool> _altTextCondition;

        private readonly UITextPanel<string> _textPanel;

        public int OrderInUIList { get; set; }

        public InventoryViewerButton(string text, string mouseOverText = "", string altText = "", Func<bool> altTextCon = null)
        {
            _text = text;
            _altText = altText;
            _mouseOverText = mouseOverText;
            _altTextCondition = altTextCon ?? (() => false);
            SetPadding(0f);
            PaddingLeft = 10f;
            PaddingRight = 10f;
            // Full-row geometry: parent width minus 14 pixels, shifted 5 pixels right;
            // SetLayout(false) restores exactly these values.
            Width.Set(-14f, 1f);
            Height.Set(32f, 0f);
            Left.Set(5f, 0f);
            OnMouseOver += HoverIn;
            OnMouseOut += HoverOut;
            BorderColor = new Color(89, 116, 213, 255);
            UITextPanel<string> panel0 = new UITextPanel<string>(L10n.T(_text), 1f, false);
            // The label ignores the mouse so hover and click events land on the button itself
            // rather than its child.
            panel0.IgnoresMouseInteraction = true;
            panel0.DrawPanel = false;
            panel0.HAlign = 0.5f;
            panel0.Top = new StyleDimension(-4f, 0f);
            UITextPanel<string> panel = panel0;
            _textPanel = panel;
            Append(panel);
        }

        public void SetLayout(bool half, bool right = false)
        {
            Top.Set(0f, 0f);
            if (half)
            {
                Width.Set(-9f, 0.5f);
                // With a 200-pixel row each half is 0.5*200-9 = 91 wide, so the left half spans 5
                // to 96 and the right half 100 to 191, leaving a gap between them.
                Left.Set(right ? 0f : 5f, right ? 0.5f : 0f);
                PaddingLeft = 4f;
                PaddingRight = 4f;
            }
            else
            {
                Width.Set(-14f, 1f);
                Left.Set(5f, 0f);
                PaddingLeft = 10f;
                PaddingRight = 10f;
            }
            // Width, left and padding change after any earlier layout, so recalculating applies
            // them before the next draw.
            Recalculate();
        }

        protected override void DrawSelf(SpriteBatch spriteBatch)
        {
            base.DrawSelf(spriteBatch);
            // Chosen every frame, so the label follows state such as spectating without the button
            // being rebuilt.
            string text = _altTextCondition() ? _altText : _text;
            float innerW = GetInnerDimensions().Width - 4f;
            float width = FontAssets.MouseText.Value.MeasureString(L10n.T(text)).X;
            // Shrinks only when the text is wider than the inner width minus 4, never below 0.45:
            // inner 100 with text 160 gives 0.625, while text 300 gives 0.33, clamped to 0.45.
            _textPanel.TextScale = width > innerW && width > 0f ? Math.Max(0.45f, innerW / width) : 1f;
            _textPanel.SetText(L10n.T(text));
            if (IsMouseHovering && !string.IsNullOrEmpty(_mouseOverText))
            {
                Main.instance.MouseText(L10n.T(_mouseOverText));
            }
        }

        public override int CompareTo(object obj)
        {
            IManuallyOrderedUIElement manuallyOrderedUIElement = obj as IManuallyOrderedUIElement;
            if (manuallyOrderedUIElement != null)
            {
                // Elements carrying an order compare by OrderInUIList alone; anything else falls
                // back to the base comparison.
                return OrderInUIList.CompareTo(manuallyOrderedUIElement.OrderInUIList);
            }
            return base.CompareTo(obj);
        }

        private void HoverIn(UIMouseEvent evt, UIElement listeningElement)
        {
            SoundEngine.PlaySound(12, -1, -1, 1, 1f, 0f);
            BorderColor = Colors.FancyUIFatButtonMouseOver;
        }

        private void HoverOut(UIMouseEvent evt, UIElement listeningElement)
        {
            // Puts back the same colour the constructor set, undoing HoverIn.
            BorderColor = new Color(89, 116, 213, 255);
        }
    }
}
