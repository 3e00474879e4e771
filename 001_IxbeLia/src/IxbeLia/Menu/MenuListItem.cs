/*
 * Renders one read-only row of a settings panel: a localized label on the left and the current
 * value right-aligned on the right, greyed when no value is available. GenInput asks HeldItemMenu,
 * PlayerCheats and WorldInfo in that order for a value keyed by the row's name. If all three
 * return null, it falls back to its own switch over row names. DisplayValue then replaces an empty
 * result with a name-specific placeholder. The panel tint reflects the disabled, hovered and
 * listening states, and both strings pass through L10n.T at draw time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.GameContent.UI.Chat;
using Terraria.GameInput;
using Terraria.UI;
using Terraria.UI.Chat;
using IxbeLia.Building;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using IxbeLia.Movement;
using IxbeLia.Networking;
using IxbeLia.WorldTools;

namespace IxbeLia.Menu
{
    public class MenuListItem : UIElement
    {

        public Color Color;
        private string _name;
        /// <summary>
        /// Evaluated on every draw; defaults to a delegate that never disables the row.
        /// </summary>
        public Func<bool> DisableCondition;
        public MenuListItem(string name, Color color, Func<bool> disableCon = null)
        {
            _name = name;
            Color = color;
            if (disableCon != null)
                DisableCondition = disableCon;
            else
                DisableCondition = () => false;
        }

        protected override void DrawSelf(SpriteBatch spriteBatch)
        {
            float textOffset = 6;
            base.DrawSelf(spriteBatch);
            CalculatedStyle dimensions = base.GetDimensions();
            float panelWidth = dimensions.Width + 1f;
            Vector2 position = new Vector2(dimensions.X, dimensions.Y);
            // True while the input system is waiting to rebind the trigger that has this row's
            // name; the label is then drawn gold.
            bool listening = PlayerInput.ListeningTrigger == _name;
            Vector2 baseScale = new Vector2(0.8f);
            Color color = listening ? Color.Gold : (base.IsMouseHovering ? Color.White : Color.Silver);
            // Hovering moves the text colour halfway toward white.
            color = Color.Lerp(color, Color.White, base.IsMouseHovering ? 0.5f : 0f);
            // Disabled takes precedence over hover. Disabled darkens the base colour to 140/255,
            // idle darkens it to 180/255, and hovered uses the full Color.
            Color panelColor =
                DisableCondition() ? Color.MultiplyRGBA(new Color(140, 140, 140)) :
                base.IsMouseHovering ? Color : Color.MultiplyRGBA(new Color(180, 180, 180));

            Vector2 drawAt = position;
            Utils.DrawSettingsPanel(spriteBatch, drawAt, panelWidth, panelColor);
            drawAt.X += 8f;
            drawAt.Y += 2f + textOffset;
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, FontAssets.ItemStack.Value, L10n.T(_name), drawAt, color, 0f, Vector2.Zero, baseScale, panelWidth);
            drawAt.X -= 17f;
            string displayValue = DisplayValue(out bool missing);
            // A missing value is greyed, except while listening, when the gold colour is kept.
            if (missing && !listening)
            {
                color = new Color(80, 80, 80);
            }
            // Measures the localized value so its right edge sits 10 px inside the panel.
            Vector2 stringSize = ChatManager.GetStringSize(FontAssets.ItemStack.Value, L10n.T(displayValue), baseScale);
            drawAt = new Vector2(dimensions.X + dimensions.Width - stringSize.X - 10, dimensions.Y + 2f + textOffset);
            // GlyphsScale is global, so it is shrunk only for this call and reset to 1 afterward,
            // leaving other text unaffected.
            GlyphTagHandler.GlyphsScale = 0.85f;
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, FontAssets.ItemStack.Value, L10n.T(displayValue), drawAt, color, 0f, Vector2.Zero, baseScale, panelWidth);
            GlyphTagHandler.GlyphsScale = 1f;
        }

        internal string Name => _name;

        /// <summary>
        /// missing is true when GenInput returns null or empty. For example, "Fill Selection" with
        /// no tile or wall held gets "" from GetSelectionFillModeText and is shown as "&lt;No
        /// Tile/Wall Held&gt;".
        /// </summary>
        internal string DisplayValue(out bool missing)
        {
            string output = GenInput(_name);
            missing = String.IsNullOrEmpty(output);

            if (!missing)
                return output;

            switch (_name)
            {
                case "Fill Selection":
                    return "<No Tile/Wall Held>";
                case "Remove From Selection":
                    return "<No Tile Held>";
                case "Seed":
                    return "<Unavailble On Servers>";
                case "Dungeon Position":
                case "Smashed Orb Count":
                case "Smashed Altar Count":
                    return "<Unavailble>";
                default:
                    return "<Unknown...>";
            }
        }
        /// <summary>
        /// The first non-null provider wins, so a name answered by an earlier provider is never
        /// looked up in the later ones or in the switch. Any exception becomes "Error!", which is
        /// non-empty and therefore not treated as missing.
        /// </summary>
        private string GenInput(string name)
        {
            try
            {
                string heldItemValue = HeldItemMenu.HeldItemValue(name);
                if (heldItemValue != null)
                {
                    return heldItemValue;
                }

                string cheatValue = PlayerCheats.PlayerCheatValue(name);
                if (cheatValue != null)
                {
                    return cheatValue;
                }

                string worldInfoValue = WorldInfo.PanelValue(name);
                if (worldInfoValue != null)
                {
                    return worldInfoValue;
                }

                switch (name)
                {
                    case "Special Paint Pattern":
                        return GetRainbowPaintName();
                    case "Brush Pattern":
                        return GetBrushPatternName();
                    case "Packet Mode":
                        return (PacketPacing.TilePacketMaxMode) ? "Packet Maximum" : "Packet 100/ms";
                    case "Tile Packet Type":
                        return (!Selection.SelectionTileSyncingMode) ? "Singular" : "Chunk";
                    case "Remove From Selection":
                    case "Fill Selection":
                        return GetSelectionFillModeText();
                    case "Brush Shape":
                        return (BrushState.BrushCircle) ? "Circle" : "Square";
                    case "Noclip Speed":
                        // 9 shows "Slow (9)", 64 shows "Fast (64)", and any other speed such as 20
                        // shows "Default (20)".
                        int noClipSpeed = Noclip.Speed;
                        return noClipSpeed switch
                        {
                            9 => "Slow (9)",
                            64 => "Fast (64)",
                            _ => $"Default ({Noclip.Speed})",
                        };
                    default:
                        // This string is non-empty, so an unrecognised name shows this text rather
                        // than DisplayValue's "<Unknown...>" placeholder.
                        return "<Wrong UIElement...>";
                }
            }
            catch
            {
                return "Error!";
            }
        }
        /// <summary>
        /// Maps RainbowPaintType 0–16 to labels; any other value is shown as its raw number.
        /// </summary>
        private string GetRainbowPaintName()
        {
            return Placement.RainbowPaintType switch
            {
                0 => "Disabled",
                1 => "Diagonal Rainbow",
                2 => "Horizontal Rainbow",
                3 => "Veritcal Rainbow",
                4 => "Rainbow Ripple",
                5 => "Black & White Rings",
                6 => "Rainbow Rings",
                7 => "Rainbow Rings (Big)",
                8 => "Centered Rainbow Diamond",
                9 => "Centered Rainbow Diamond (Huge)",
                10 => "Rainbow Diamonds",
                11 => "Noisy Rainbow",
                12 => "Weaving Rainbow",
                13 => "Wavy Checkered Rainbow",
                14 => "Rainbow Diamonds 2",
                15 => "Rainbow Diamonds 3",
                16 => "Tetris",
                _ => $"{Placement.RainbowPaintType}",
            };
        }
        /// <summary>
        /// Maps BrushPattern 0–40 to labels; any other value is shown as its raw number.
        /// </summary>
        private string GetBrushPatternName()
        {
            return BrushState.BrushPattern switch
            {
                0 => "Normal",
                1 => "Alternating Dither",
                2 => "Inverted Alternating Dither",
                3 => "Two-Spaced H. Dither",
                4 => "Inverted Two-Spaced H. Dither",
                5 => "Three-Spaced H. Dither",
                6 => "Inverted Three-Spaced H. Dither",
                7 => "Two-Spaced V. Dither",
                8 => "Inverted Two-Spaced V. Dither",
                9 => "Three-Spaced V. Dither",
                10 => "Inverted Three-Spaced V. Dither",
                11 => "Right Diagonal",
                12 => "Inverted Right Diagonal",
                13 => "Left Diagonal",
                14 => "Inverted Left Diagonal",
                15 => "Alternating U-D Dither",
                16 => "Inverted Alternating U-D Dither",
                17 => "Right Three-Spaced Diagonal",
                18 => "Inv. Right Three-Spaced Diagonal",
                19 => "Left Three-Spaced Diagonal",
                20 => "Inv. Left Three-Spaced Diagonal",
                21 => "R-Alt. Two-Spaced U-D Dither",
                22 => "Inv. R-Alt. Two-Spaced U-D Dither",
                23 => "L-Alt. Two-Spaced U-D Dither",
                24 => "Inv. L-Alt. Two-Spaced U-D Dither",
                25 => "Horizontal Lines",
                26 => "Inverted Horizontal Lines",
                27 => "Vertical Lines",
                28 => "Inverted Vertical Lines",
                29 => "Cross-Stitch",
                30 => "Every-Other",
                31 => "Empty Diamonds",
                32 => "Inverted Empty Diamonds",
                33 => "Right Snakes",
                34 => "Inverted Right Snakes",
                35 => "Left Snakes",
                36 => "Inverted Left Snakes",
                37 => "Coins",
                38 => "Inverted Coins",
                39 => "Empty Squares",
                40 => "Inverted Empty Squares",
                _ => $"{BrushState.BrushPattern}",
            };
        }

        /// <summary>
        /// Returns "" when the held item places neither a tile nor a wall (createTile and
        /// createWall both ≤ -1), which DisplayValue turns into a placeholder. Otherwise it returns
        /// the item name in parentheses.
        /// </summary>
        private string GetSelectionFillModeText()
        {
            Player player = Main.LocalPlayer;
            if (player.HeldItem.createTile <= -1 && player.HeldItem.createWall <= -1)
            {
                return "";
            }
            return "(" + Main.LocalPlayer.HeldItem.Name + ")";
        }
    }
}
