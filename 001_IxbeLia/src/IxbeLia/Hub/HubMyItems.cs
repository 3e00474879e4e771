/*
 * Draws the "My Items" hub section each frame: a header with save-from-hand and preset-import
 * buttons, a row for importing and exporting files, a search field with color-tag filter buttons,
 * the designs other players linked in chat, and then the saved library as a grid of cards. Static
 * fields keep the search text, tag filter, a timed focus highlight, a timed delete confirmation
 * and a cache of built sample items across frames. Show opens the section with one design
 * highlighted, and Draw returns the height it used. Card buttons pass their work to ItemLibrary,
 * HubItemEditor, ItemShare and ItemFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Items;
using IxbeLia.Languages;
using IxbeLia.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    internal static class HubMyItems
    {

        private static HubTheme Theme => HubTheme.Current;

        /// <summary>
        /// Search text kept between frames; the field in Draw edits it, Shown reads it and Show
        /// resets it to empty.
        /// </summary>
        private static string _search = "";

        /// <summary>
        /// -1 means no tag filter; any other value keeps only designs whose Mark.Tag equals it.
        /// </summary>
        private static int _tagFilter = -1;

        /// <summary>
        /// Mark id of the card to highlight; Card pulses it for 240 game updates after _focusAt.
        /// </summary>
        private static string _focus;

        private static uint _focusAt;

        /// <summary>
        /// Key of the card whose Delete was clicked once; a second click within 180 updates of
        /// _confirmAt deletes it.
        /// </summary>
        private static string _confirm;

        private static uint _confirmAt;

        /// <summary>
        /// Built items per design, so Make is not called for every card on every frame; once it
        /// holds more than 300 entries, Sample empties it before adding.
        /// </summary>
        private static readonly Dictionary<ItemDesign, Item> _samples = new Dictionary<ItemDesign, Item>();

        /// <summary>
        /// Clears search and tag filter so the focused card cannot be filtered out; a null design
        /// or mark leaves _focus null and nothing is highlighted.
        /// </summary>
        public static void Show(ItemDesign d)
        {
            _focus = d?.Mark?.Id;
            _focusAt = Main.GameUpdateCount;
            _search = "";
            _tagFilter = -1;
            HubInput.IgnoreUntilRelease = true;
            // Clears the mouse release flag so the click that led here does not also count as a
            // press in the hub.
            Main.mouseLeftRelease = false;
            InputState.TildeTerminal = true;
            ClientHub.OpenSection("items", 2);
        }

        /// <summary>
        /// Lays rows out top to bottom by advancing y and returns y - top, the total height drawn.
        /// </summary>
        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            var all = ItemLibrary.All;

            var head = new Rectangle(x, y, width, 58);
            HubKit.Box(sb, head, Color.Lerp(Theme.Card, new Color(255, 214, 90), 0.10f) * HubPrefs.Opacity);
            HubIcon.Item(ItemID.Safe).Draw(sb, new Rectangle(head.X + 12, head.Y + 11, 36, 36), Color.White, 3f, 0f);
            HubKit.Text(sb, "My Items", head.X + 58, head.Y + 8, Color.White, 0.9f);
            HubKit.Text(sb, "Your IxbeLia items and the ones others linked you. Also in the Journey menu (IxbeLia tab).",
                head.X + 58, head.Y + 31, Theme.Muted, 0.62f, width - 420);

            // There is no local player on the main menu, so hasHand is false there and the button
            // is disabled.
            var player = Main.gameMenu ? null : Main.LocalPlayer;
            bool hasHand = player != null && !player.HeldItem.IsAir;
            if (HubKit.Button(sb, "myitems:savehand", new Rectangle(head.Right - 340, head.Y + 14, 180, 30),
                    "Save item in hand", new Color(60, 120, 70), "Keeps the item you're holding here, as it is.",
                    hasHand, HubIcon.Item(ItemID.CopperShortsword)))
            {
                var held = player.HeldItem;
                // Writes a new mark onto the held item itself, so the captured design has an id to
                // save and focus.
                if (held.bellatroMark == null) held.bellatroMark = ItemMark.New();
                var d = ItemDesign.Capture(held);
                ItemLibrary.Save(d);
                _focus = d.Mark.Id;
                _focusAt = Main.GameUpdateCount;
                HubInput.Sound(SoundID.Grab);
            }
            if (HubKit.Button(sb, "myitems:import", new Rectangle(head.Right - 154, head.Y + 14, 144, 30),
                    "Import presets", Theme.Slot, "Turns the items of your old item presets (Terraria/Item Mods) into items here.",
                    true, HubIcon.Item(ItemID.Book)))
            {
                int n = ItemLibrary.ImportOldPresets();
                ClientChat.Info(L10n.F("Imported {0} items from your old presets.", n));
            }

            // second top row: files
            y = head.Bottom + 10;
            int fx = x;
            // Action moves fx past each button it draws, so the file buttons sit side by side.
            if (Action(sb, "myitems:importfile", ref fx, y, "Import from file", Theme.Slot, "Adds the items of .isaitem files (several at once) to My Items.", true, ItemID.Book))
            {
                // The callback runs for each imported design, so the last one imported ends up
                // focused.
                ItemFiles.Import(d =>
                {
                    _focus = d.Mark.Id;
                    _focusAt = Main.GameUpdateCount;
                });
            }
            // The label reads "Export all" only when the filters hide nothing.
            var shown = Shown(all);
            if (Action(sb, "myitems:exportall", ref fx, y, shown.Count == all.Count ? "Export all" : "Export these", Theme.Slot,
                    "Saves the items shown here in one .isaitem file, to share or keep.", shown.Count > 0, ItemID.Safe))
            {
                ItemFiles.Export(shown, "My IxbeLia items");
            }
            y += 34;

            // filter
            _search = HubKit.Field(sb, "myitems:search",
                new Rectangle(x, y, Math.Max(200, width - 336 - 20), 30), _search, "Search your items...", 40,
                HubIcon.Texture("Images/UI/Cursor_2"));
            int fxb = x + Math.Max(200, width - 336 - 20) + 10;
            // t = -1 draws the "*" button for every color, then one 26-pixel button per tag with a
            // 2-pixel gap.
            for (int t = -1; t < TagArt.Count; t++)
            {
                var r = new Rectangle(fxb, y + 2, 26, 26);
                bool on = _tagFilter == t;
                bool over = HubInput.In(r);
                HubKit.Box(sb, r, (on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.5f) : over ? Theme.CardHover : Theme.Slot) * 0.95f);
                if (t < 0) HubKit.RawText(sb, "*", r.X + 9, r.Y + 5, Color.White, 0.8f);
                else TagArt.Draw(sb, t, new Vector2(r.Center.X, r.Center.Y), 1.8f, Color.White);
                // Clicking a tag selects it. Hovering only shows its name. The value -1 means every color.
                if (over && HubInput.Hover("myitems:tag:" + t, t < 0 ? "Every color" : TagArt.Names[t])) _tagFilter = t;
                fxb += 28;
            }
            y += 40;

            // from chat
            var inbox = ItemShare.Inbox;
            if (inbox.Count > 0)
            {
                HubKit.Text(sb, "Linked to you", x, y, Color.White, 0.76f);
                HubKit.Text(sb, "Items other IxbeLia players linked in chat. Keep the ones you like.", x + 120, y + 3, Theme.Muted, 0.6f);
                y += 24;
                // Grid returns the bottom of its last row; 10 pixels separate this list from the
                // saved list.
                y = Grid(sb, inbox.Select(r => (r.Design, r.From)).ToList(), x, y, width, true) + 10;
            }

            // saved
            shown = Shown(all);
            HubKit.Text(sb, "Saved", x, y, Color.White, 0.76f);
            HubKit.RawText(sb, L10n.F("{0} items", shown.Count), x + 70, y + 3, Theme.Muted, 0.6f);
            y += 24;
            // Tests the whole library, not the filtered list: if filters hide every item, an empty
            // grid and "0 items" are shown instead of this note.
            if (all.Count == 0)
            {
                y += ClientHub.EmptyNote(sb, x, y, width, HubIcon.Item(ItemID.TinkerersWorkshop), "Nothing saved yet",
                    "Change an item in the Item Editor and press Save to My Items, or keep one someone links in chat.");
                return y - top;
            }
            y = Grid(sb, shown.Select(d => (d, (string)null)).ToList(), x, y, width, fromChat: false);
            return y + 10 - top;
        }

        /// <summary>
        /// Uses two columns when width is at least 700, otherwise one, with an 8-pixel gap and rows
        /// 120 apart. For width 1000, w = (1000 - 8) / 2 = 496, and item 3 is at x + 504, y + 120.
        /// Three items need 2 rows, so it returns y + 240. Only visible cards are drawn, but the
        /// height counts all of them.
        /// </summary>
        private static int Grid(SpriteBatch sb, List<(ItemDesign, string)> items, int x, int y, int width, bool fromChat)
        {
            int cols = width >= 700 ? 2 : 1;
            int w = (width - (cols - 1) * 8) / cols;
            for (int i = 0; i < items.Count; i++)
            {
                var r = new Rectangle(x + (i % cols) * (w + 8), y + (i / cols) * 120, w, 112);
                if (HubInput.Visible(r)) Card(sb, items[i].Item1, items[i].Item2, r, fromChat);
            }
            return y + ((items.Count + cols - 1) / cols) * 120;
        }

        private static void Card(SpriteBatch sb, ItemDesign d, string from, Rectangle r, bool fromChat)
        {
            // The prefix keeps the chat copy and library copy of the same id from sharing button
            // ids or a delete confirmation.
            string key = (fromChat ? "chat:" : "lib:") + d.Mark.Id;
            // Counts in game updates; the highlight lasts 240 of them after _focus was set.
            bool focused = _focus == d.Mark.Id && Main.GameUpdateCount - _focusAt < 240;
            var ring = TagArt.ColorOf(d.Mark.Tag);
            // A focused card's tint swings between 0.15 and 0.35 toward its tag color; other cards
            // use 0.05.
            HubKit.Box(sb, r, Color.Lerp(Theme.Card, ring, focused ? 0.25f + (float)Math.Sin(Main.GlobalTimeWrappedHourly * 6f) * 0.1f : 0.05f) * HubPrefs.Opacity);
            HubKit.Fill(sb, new Rectangle(r.X, r.Y + 8, 3, r.Height - 16), ring * 0.9f);
            // icon
            var iconR = new Rectangle(r.X + 12, r.Y + 12, 56, 56);
            HubKit.Slot(sb, iconR, Theme.Slot);
            var item = Sample(d);
            HubItemEditor.DrawItem(sb, item, iconR, 1.5f);
            if (HubInput.In(iconR))
            {
                // Sets the game's hover item to a clone of the cached sample, so its tooltip
                // shows.
                Main.HoverItem = item.Clone();
                Main.hoverItemName = item.Name;
            }
            int tx = iconR.Right + 12;
            int tw = r.Right - tx - 10;
            HubKit.RawText(sb, d.Title, tx, r.Y + 10, Terraria.GameContent.UI.ItemRarity.GetColor(d.Rare), 0.82f, tw);
            string sub = d.ItemName + (d.Title != d.ItemName ? "" : "") + "  ·  " + Lang.GetItemNameValue(d.Type);
            HubKit.RawText(sb, sub, tx, r.Y + 30, Theme.Muted, 0.56f, tw);
            string by = d.Mark.MadeByMe ? L10n.T("by you") : L10n.F("by {0}", d.Mark.CreatorName);
            // The sharer's name is added only when it differs from the creator's.
            if (from != null && from != d.Mark.CreatorName) by += "  ·  " + L10n.F("linked by {0}", from);
            HubKit.RawText(sb, by, tx, r.Y + 46, Color.Lerp(ring, Color.White, 0.35f), 0.56f, tw);
            if (!string.IsNullOrWhiteSpace(d.Mark.Description))
                HubKit.RawText(sb, d.Mark.Description.Split('\n')[0], tx, r.Y + 62, new Color(200, 200, 220), 0.54f, tw);

            // actions
            int ay = r.Bottom - 32;
            int ax = r.X + 12;
            // Take and Link need a world to be loaded; the other actions also work on the main
            // menu.
            bool loaded = !Main.gameMenu;
            if (fromChat)
            {
                // Keep is disabled once the library already has this id, and it saves a copy of
                // the linked design.
                bool have = ItemLibrary.Has(d.Mark.Id);
                if (Action(sb, key + ":keep", ref ax, ay, have ? "Kept" : "Keep", new Color(60, 120, 70), "Keeps it in My Items (its maker stays on it).", !have, ItemID.Book))
                {
                    ItemLibrary.Save(d.Copy());
                    HubInput.Sound(SoundID.Grab);
                }
            }
            if (Action(sb, key + ":take", ref ax, ay, "Take", Theme.Slot, "Puts a copy in your inventory.", loaded, ItemID.Chest))
            {
                HubItemEditor.Give(d);
            }
            if (Action(sb, key + ":edit", ref ax, ay, "Edit", Theme.Slot, "Opens it in the Item Editor (on the workbench). Saving updates it here.", true, ItemID.TinkerersWorkshop))
            {
                HubItemEditor.EditDesign(d);
            }
            if (Action(sb, key + ":link", ref ax, ay, "Link", Theme.Slot, "Puts it in the chat line: IxbeLia players see it as it is.", loaded, ItemID.Megaphone))
            {
                ItemShare.PutInChat(d);
            }
            if (Action(sb, key + ":export", ref ax, ay, "Export", Theme.Slot, "Saves it as an .isaitem file, to share or keep.", true, ItemID.Safe))
            {
                ItemFiles.Export(new[] { d }, d.Title);
            }
            if (!fromChat)
            {
                // Outside the 180-update window the first click only arms the button, and a click
                // after the window arms it again.
                bool sure = _confirm == key && Main.GameUpdateCount - _confirmAt < 180;
                if (Action(sb, key + ":del", ref ax, ay, sure ? "Sure?" : "Delete", sure ? new Color(170, 60, 60) : Theme.Slot,
                        "Deletes it from My Items (click twice).", true, 348))
                {
                    if (sure)
                    {
                        ItemLibrary.Delete(d.Mark.Id);
                        _confirm = null;
                        HubInput.Sound(SoundID.MenuClose);
                    }
                    else
                    {
                        _confirm = key;
                        _confirmAt = Main.GameUpdateCount;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps designs that pass the tag filter and whose title, item name or creator contains
        /// the trimmed query, ignoring case. A blank query passes every design, and a null creator
        /// counts as an empty string. For example, "sword" matches the title "Big Sword".
        /// </summary>
        private static List<ItemDesign> Shown(List<ItemDesign> all)
        {
            string q = _search.Trim();
            return all.Where(d => (_tagFilter < 0 || d.Mark.Tag == _tagFilter)
                               && (q.Length == 0 || d.Title.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                                   || d.ItemName.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                                   || (d.Mark.Creator ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        }

        /// <summary>
        /// Sizes the button to the localized label measured at scale 0.78 plus 44 pixels, then
        /// moves x past it with a 4-pixel gap for the next button.
        /// </summary>
        private static bool Action(SpriteBatch sb, string id, ref int x, int y, string label, Color color, string tip, bool enabled, int icon)
        {
            int w = (int)HubKit.Measure(L10n.T(label), 0.78f) + 44;
            bool done = HubKit.Button(sb, id, new Rectangle(x, y, w, 26), label, color, tip, enabled, HubIcon.Item(icon));
            x += w + 4;
            return done;
        }

        private static Item Sample(ItemDesign d)
        {
            if (!_samples.TryGetValue(d, out var it))
            {
                if (_samples.Count > 300) _samples.Clear();
                // Builds one item from the design for the icon and the hover tooltip.
                it = d.Make(1);
                _samples[d] = it;
            }
            return it;
        }
    }
}
