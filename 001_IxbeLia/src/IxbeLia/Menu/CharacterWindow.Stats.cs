using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;

namespace IxbeLia.Menu
{
    public partial class CharacterWindow
    {
        /// <summary>
        /// A stat of the header ("200 life"): a click turns it into a number field, Enter sets the
        /// stat, Escape or a click elsewhere leaves it. Returns where the next chip starts.
        /// </summary>
        private float StatChip(SpriteBatch sb, string stat, int value, Color color, float x, float centerY, float scale)
        {
            if (_editing != stat)
            {
                if (Chip(sb, value + " " + stat, x, centerY, scale, color, "Click to change your max " + stat, out Rectangle rect))
                {
                    _editing = stat;
                    _editText = value.ToString();
                    _ghostMenu = false;
                    Main.clrInput();
                }
                return rect.Right + 8;
            }

            Rectangle field = new Rectangle((int)x - 4, (int)(centerY - 12), 90, 24);
            Utils.DrawInvBG(sb, field, new Color(40, 55, 110) * 0.95f);
            PlayerInput.WritingText = true;
            Main.CurrentInputTextTakerOverride = _editMarker;
            Main.instance.HandleIME();
            string typed = Main.GetInputText(_editText);
            // Only digits stay, at most five of them.
            string digits = "";
            foreach (char c in typed)
                if (char.IsDigit(c) && digits.Length < 5)
                    digits += c;
            _editText = digits;
            bool blink = Main.GameUpdateCount / 30u % 2 == 0;
            UiKit.Text(sb, _editText + (blink ? "|" : ""), x, centerY, color, scale, 80);
            if (Main.keyState.IsKeyDown(Keys.Enter) && !Main.oldKeyState.IsKeyDown(Keys.Enter))
            {
                ApplyStat(stat);
                _editing = null;
            }
            else if (Main.inputTextEscape || (UiKit.Clicked && !field.Contains(UiKit.Mouse)))
            {
                Main.inputTextEscape = false;
                _editing = null;
            }
            return field.Right + 8;
        }
    }
}
