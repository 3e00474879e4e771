/*
 * Journey Powers filter that lets through only items carrying a mark. Its display key is returned
 * as literal text, and its icon is the whole frame of item texture 346, centred.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.DataStructures;
using Terraria.GameContent;
using Terraria.GameContent.Creative;
using Terraria.GameContent.UI.Elements;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Items
{
    /// <summary>
    /// A Journey Powers filter that shows only marked items.
    /// </summary>
    public sealed class JourneyFilter : IItemEntryFilter
    {
        public bool FitsFilter(Item entry)
        {
            return entry != null && entry.bellatroMark != null;
        }

        public string GetDisplayNameKey()
        {
            return "IxbeLia Items";
        }

        public UIElement GetImage()
        {
            // The texture asset is loaded before it is read, since the asset may not be loaded
            // yet.
            Main.instance.LoadItem(346);
            var texture = TextureAssets.Item[346].Value;
            return new UIImageFramed(TextureAssets.Item[346], texture.Frame()) { HAlign = 0.5f, VAlign = 0.5f };
        }
    }
}
