using System;
using IxbeLia.Core;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The panel's sections for items and the world: the Item Editor and My Items (the "items" section,
    /// pages 1 and 2, which they open themselves), the sprite art, Picture to Blocks and the tile search.
    /// Added before <see cref="ClientContent"/>, so the Settings section stays last.
    /// </summary>
    internal static class WorldContent
    {
        public static void Build(CatalogBuilder b)
        {
            b.Section(CommandSection.Items.Key, CommandSection.Items.Title, "Change your items, keep your designs, paste sprites as blocks",
                HubIcon.Item(398), CommandSection.Items.Color);
            b.Page("Sprite Art", HubIcon.Item(ItemID.IronPickaxe)).Custom = HubSpriteArt.Draw;
            b.Find("Sprite pixel art", "Any item, NPC, boss, projectile or buff sprite pasted into the world as blocks.", "sprite pixel art item npc boss paste blocks");
            b.Page("Item Editor", HubIcon.Item(398)).Custom = HubItemEditor.Draw;
            b.Find("Item Editor", "Change any stat of the item you hold or of one in your inventory: damage, use, shooting, looks.", "item editor edit stats damage shoot projectile");
            b.Page("My Items", HubIcon.Item(ItemID.TinkerersWorkshop)).Custom = HubMyItems.Draw;
            b.Find("My Items", "Your saved item designs: give, edit, share in chat, import and export.", "my items saved designs library share");

            b.Section(CommandSection.World.Key, CommandSection.World.Title, "Pictures as blocks, and finding any tile in the world",
                HubIcon.Item(ItemID.Binoculars), CommandSection.World.Color);
            b.Page("Picture to Blocks", HubIcon.Item(1071)).Custom = HubPictureArt.Draw;
            b.Find("Picture to Blocks", "A picture turned into walls and blocks, to paste into the world.", "picture image photo pixel art blocks walls paint drawpic");
            b.Page("Tile Search", HubIcon.Item(ItemID.Binoculars)).Custom = HubTileSearch.Draw;
            b.Find("Tile Search", "Find every place a tile or a liquid is in the world, nearest first, and show it on the map.", "tile search find ore chest liquid map reveal");
        }

        /// <summary>
        /// A slider over whole numbers from <paramref name="min"/> to <paramref name="max"/>, saved with the
        /// client settings. <paramref name="curved"/> gives the low values most of its travel.
        /// </summary>
        public static HubFeature Slider(CatalogBuilder b, string id, string title, string description, int icon,
            int min, int max, Func<int> get, Action<int> set, Func<int, string> show, bool curved)
        {
            HubFeature f = b.Native(id, title, description, HubIcon.Item(icon), FeatureKind.Slider);
            f.GetSlider = () =>
            {
                float at = (Math.Max(min, Math.Min(max, get())) - min) / (float)(max - min);
                return curved ? (float)Math.Sqrt(at) : at;
            };
            f.SetSlider = at =>
            {
                set(min + (int)Math.Round((curved ? at * at : at) * (max - min)));
                ClientSettings.Save();
            };
            f.GetValue = () => show(get());
            f.Cheat = false;
            return f;
        }
    }
}
