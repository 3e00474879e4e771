/*
 * Builds a fixed 219 by 112 player portrait: a clipped inner frame holding a scaled map background
 * and the animated player, covered by the bestiary front frame. The constructor publishes its
 * background image through a static field, so SetPortraitBG retextures the background of the most
 * recently built portrait, and does nothing until one has been built.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using ReLogic.Graphics;
using Terraria;
using Terraria.DataStructures;
using Terraria.GameContent;
using Terraria.GameContent.Bestiary;
using Terraria.GameContent.ItemDropRules;
using Terraria.GameContent.UI.Elements;
using Terraria.UI;

namespace IxbeLia.Menu
{
    public class PlayerPortrait : UIElement
    {
        /// <summary>
        /// Shared by all instances and overwritten by each constructor, so it refers only to the
        /// newest portrait.
        /// </summary>
        private static UIImage _uIImage;

        public PlayerPortrait(Player player)
        {
            Height.Set(112f, 0f);
            Width.Set(219f, 0f);
            SetPadding(0f);
            // Inset by 4 pixels overall (2 per side) and centred, with overflow hidden so the
            // background and character are clipped inside the front frame.
            UIElement uIElement = new UIElement
            {
                Width = new StyleDimension(-4f, 1f),
                Height = new StyleDimension(-4f, 1f),
                IgnoresMouseInteraction = true,
                OverflowHidden = true,
                HAlign = 0.5f,
                VAlign = 0.5f
            };
            uIElement.SetPadding(0f);
            // If the first map background asset has not loaded yet, an immediate-mode request is
            // made before the UIImage is created from that asset.
            if (!TextureAssets.MapBGs[0].IsLoaded)
            {
                Main.Assets.Request<Texture2D>("Images/MapBG1", AssetRequestMode.ImmediateLoad);
            }
            UIElement uIElement2 = uIElement;
            UIImage uIImage = new UIImage(TextureAssets.MapBGs[0])
            {
                HAlign = 0.5f,
                VAlign = 0.5f,
                ScaleToFit = true,
                IgnoresMouseInteraction = true,
                Width = new StyleDimension(0f, 1f),
                Height = new StyleDimension(0f, 1f),
                Color = Color.White
            };
            _uIImage = uIImage;
            uIElement2.Append(uIImage);
            // Bottom-aligned so the character stands on the lower edge of the clipped frame rather
            // than floating at its centre.
            UICharacter uICharacter = new UICharacter(player, animated: true, hasBackPanel: false, 1f)
            {
                HAlign = 0.5f,
                VAlign = 1f,
                IgnoresMouseInteraction = true
            };
            uICharacter.SetAnimated(animated: true);
            uIElement.Append(uICharacter);
            Append(uIElement);
            // Appended last, so it draws over the background and character as the portrait's
            // frame.
            Append(new UIImage(Main.Assets.Request<Texture2D>("Images/UI/Bestiary/Portrait_Front", AssetRequestMode.ImmediateLoad))
            {
                VAlign = 0.5f,
                HAlign = 0.5f,
                IgnoresMouseInteraction = true
            });
        }

        /// <summary>
        /// Replaces the texture of the latest portrait's background and narrows it to 87.5% of the
        /// parent width; with the 215-pixel inner frame that is about 188 pixels, still centred by
        /// its HAlign.
        /// </summary>
        public static void SetPortraitBG(Asset<Texture2D> asset)
        {
            if (_uIImage != null)
            {
                _uIImage.SetImage(asset);
                _uIImage.Width = new StyleDimension(0f, 0.875f);
                _uIImage.Height = new StyleDimension(0f, 1f);
                _uIImage.IgnoresMouseInteraction = true;
            }
        }
    }
}
