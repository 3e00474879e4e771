/*
 * Builds a panel with a short text summary of the player chosen by InventoryViewer.TargetPlayer:
 * index, life and mana, and, when that player is active, tile position plus extra lines for other
 * players. ProvideUIElement creates the panel and fills the UIText field, and GenerateStuff builds
 * the text. The panel's height follows the text through a change handler.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Languages;
using Terraria;
using Terraria.GameContent;
using Terraria.GameContent.UI.Elements;
using Terraria.UI;

namespace IxbeLia.Menu
{
    public class FlavorText : UIElement
    {
        public UIText UIText;

        private static int PlayerIndex
        {
            get
            {
                return InventoryViewer.TargetPlayer;
            }
        }

        public UIElement ProvideUIElement()
        {
            // The panel starts at 109 pixels tall and 11 pixels narrower than its parent, moved 3
            // pixels right. Mouse input passes through it.
            UIPanel uiPanel = new UIPanel(Main.Assets.Request<Texture2D>("Images/UI/Bestiary/Stat_Panel", AssetRequestMode.ImmediateLoad), (Asset<Texture2D>)null, 12, 7)
            {
                Width = new StyleDimension(-11f, 1f),
                Height = new StyleDimension(109f, 0f),
                IgnoresMouseInteraction = true,
                BackgroundColor = new Color(43, 56, 101),
                BorderColor = Color.Transparent,
                Left = new StyleDimension(3f, 0f),
                PaddingLeft = 4f,
                PaddingRight = 4f
            };
            // The generated string goes through L10n.T before it is shown. Wrapping is on, so long
            // lines make the text taller rather than wider.
            UIText uiText = new UIText(L10n.T(GenerateStuff()), 0.8f)
            {
                HAlign = 0f,
                VAlign = 0f,
                IgnoresMouseInteraction = true,
                Width = StyleDimension.FromPixelsAndPercent(0f, 1f),
                Height = StyleDimension.FromPixelsAndPercent(0f, 1f),
                IsWrapped = true
            };
            // On each text change the panel height is set to the text's minimum height, so the
            // fixed 109 pixels only lasts until the first change.
            uiText.OnInternalTextChange += () =>
            {
                uiPanel.Height = new StyleDimension(uiText.MinHeight.Pixels, 0f);
            };
            // The public field stays null until this method has run.
            UIText = uiText;
            uiPanel.Append(uiText);
            return uiPanel;
        }

        public string GenerateStuff()
        {
            List<string> list = new List<string>();
            // PlayerIndex is read from InventoryViewer.TargetPlayer on every access, so the lines
            // describe whoever is selected at the time of this call.
            Player player = Main.player[PlayerIndex];
            list.Add("Index: " + PlayerIndex);
            // For example, 250 life out of a maximum of 400 gives the interface label followed by
            // "250/400".
            list.Add(Lang.inter[0].Value + " " + $"{player.statLife}/{player.statLifeMax2}");
            list.Add(Lang.inter[2].Value + ": " + $"{player.statMana}/{player.statManaMax2}");

            if (player.active)
            {
                if (!Spectate.IsInsideWorld(player))
                {
                    list.Add("Position: Unavailable!");
                }
                else
                {
                    // Tile coordinates are the player's bottom point divided by 16 and truncated,
                    // so a bottom at (1608, 3200) gives "Position: 100, 200".
                    list.Add("Position: " + (int)(player.Bottom.X / 16f) + ", " + (int)(player.Bottom.Y / 16f));
                }

                // The client and spammer lines are skipped for the local player.
                if (PlayerIndex != Main.myPlayer)
                {
                    // Only kinds 1 to 3 add a line; any other value adds nothing.
                    switch (player.IxbeLiaKind)
                    {
                        case 1:
                            list.Add("IxbeLia User");
                            break;
                        case 2:
                            list.Add("zMod User");
                            break;
                        case 3:
                            list.Add("TerraAngel User");
                            break;
                    }

                    if (player.isProjectileSpammer)
                    {
                        list.Add("Projectile Spammer: True");
                    }

                    if (player.isParticleSpammer)
                    {
                        list.Add("Particle Spammer: True");
                    }

                    if (player.isSoundSpammer)
                    {
                        list.Add("Sound Spammer: True");
                    }

                    if (player.isNebulaSpammer)
                    {
                        list.Add("Nebula Spammer: True");
                    }
                }
            }
            else
            {
                list.Add("Active: False");
            }

            // An inactive player yields four lines, the last being "Active: False".
            return string.Join("\n", list);
        }
    }
}
