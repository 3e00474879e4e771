/*
 * Wraps a PlayerPortrait in a container that fills the parent's width and is 112 pixels tall,
 * placing the portrait 4 pixels from the left edge, with mouse input ignored on both.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.UI;

namespace IxbeLia.Menu
{
    internal class PlayerPortraitElement : UIElement
    {
        /// <summary>
        /// Read each time ProvideUIElement runs, so the portrait shows whichever player
        /// InventoryViewer holds at that moment.
        /// </summary>
        private static Player OurPlayer
        {
            get
            {
                return InventoryViewer.OurPlayer;
            }
        }

        public UIElement ProvideUIElement()
        {
            UIElement uIElement = new UIElement
            {
                Width = new StyleDimension(0f, 1f),
                Height = new StyleDimension(112f, 0f),
                IgnoresMouseInteraction = true
            };
            uIElement.SetPadding(0f);
            uIElement.Append(new PlayerPortrait(OurPlayer)
            {
                Left = new StyleDimension(4f, 0f),
                HAlign = 0f,
                IgnoresMouseInteraction = true
            });
            return uIElement;
        }
    }
}
