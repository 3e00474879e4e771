/*
 * Draws an in-game item editor panel each frame in immediate-mode style and changes a live Item in
 * place. Draw resolves the target through Target (the held item, one inventory slot, or a detached
 * workbench item), draws a header of source and save actions, then shows either a picker grid or
 * one of seven tab pages. Every control helper (Number, Toggle, Chips, Icons, Cards, PlaceRow)
 * follows one order: Before snapshots the item onto the undo stack, the setter changes the item,
 * and After stamps a mark, mirrors a cursor item and resends the slot when asked. Picker lists,
 * hold styles, projectile-to-item and projectile-to-NPC lookups and sprite crops are all built
 * lazily and cached in static fields for the session. Projectile icons fall back from their own
 * trimmed art to the item that shoots them, then an NPC, then a rotated crop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Identity;
using IxbeLia.Items;
using IxbeLia.Languages;
using IxbeLia.Menu;
using IxbeLia.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The Item Editor section: changes the stats, looks and network id of the held item, an inventory item
    /// or the item on the workbench.
    /// </summary>
    internal static class HubItemEditor
    {
        /// <summary>
        /// Tab captions; index i must match the Tab enum value i and TabIcons[i], because DrawTabs
        /// casts the loop index straight to Tab, so all three must keep the same order and length.
        /// </summary>
        private static readonly string[] TabNames =
        [
            "Stats", "Use", "Shooting", "Tools & Building", "Type & Defense", "Looks & Text", "Network"
        ];

        /// <summary>
        /// Item ids drawn as each tab's icon, parallel to TabNames.
        /// </summary>
        private static readonly int[] TabIcons = [3507, 3099, 533, 1294, 490, 1071, 4766];

        private enum Tab { Stats, Use, Shooting, Tools, Type, Looks, Network }

        /// <summary>
        /// Which list, if any, replaces the tab pages; None shows the tabs, and Inventory and
        /// Catalog can show even when there is no item to edit.
        /// </summary>
        private enum Picker { None, Inventory, Catalog, Projectile, Buff, NetId, PlaceTile, PlaceWall }

        /// <summary>
        /// One option of an Icons or Cards grid: the value the setter writes, the icon drawn, and
        /// the label (tooltip in Icons, visible text in Cards).
        /// </summary>
        private struct Choice
        {
            public int Value;
            public HubIcon Icon;
            public string Label;

            public Choice(int value, HubIcon icon, string label)
            {
                Value = value;
                Icon = icon;
                Label = label;
            }
        }

        /// <summary>
        /// Most Full info boxes DrawInfo will show; it draws one more box than the stored lines,
        /// capped here.
        /// </summary>
        private const int InfoLines = 12;
        /// <summary>
        /// The world height the preview stage stands for; zoom is stage pixel height over this, so
        /// a 380 px stage gives 0.5 and one world unit draws as half a pixel.
        /// </summary>
        private const float StageWorldHeight = 760f;

        private static Tab _tab;
        private static Picker _picker;
        /// <summary>
        /// Pixel offset of the picker grid, clamped each frame and reset to 0 by OpenPicker.
        /// </summary>
        private static float _pickerScroll;
        /// <summary>
        /// _pickerDrag and _pickerDragFrom are passed by ref to HubKit.Scrollbar so its drag
        /// survives between frames.
        /// </summary>
        private static string _pickerDrag;
        private static float _pickerDragFrom;

        // what the editor changes, and what a picker fills
        private static int _source = -1;              // -1 held in hand, 0..57 inventory slot, -2 workbench
        /// <summary>
        /// Only the workbench item lives here; Target returns it whenever _source is -2, even on
        /// the main menu, and it reaches an inventory only through Give.
        /// </summary>
        private static Item _bench = new();           // an item taken from the catalog, nobody's yet
        private static string _pickerSearch = "";
        /// <summary>
        /// Holds the raw text of a focused number box by field id, so the box shows what is being
        /// typed instead of the reformatted value; Number commits and removes it when focus leaves.
        /// </summary>
        private static readonly Dictionary<string, string> _typing = [];
        /// <summary>
        /// Snapshot stacks: Before pushes to _undo and empties _redo, Undo moves frames between the
        /// two; _undo keeps at most 60.
        /// </summary>
        private static readonly List<ItemDesign> _undo = [], _redo = [];
        /// <summary>
        /// The player's head as fractions of the preview stage's width and height; dragging clamps
        /// it inside the stage.
        /// </summary>
        private static Vector2 _stagePlayer = new(0.20f, 0.68f);

        // the shot preview: what it was started for, when it ended, and the head being dragged
        private static string _shotKey;
        /// <summary>
        /// GameUpdateCount when the current preview was first seen finished; 0 means running or not
        /// yet noted.
        /// </summary>
        private static uint _shotEnded;
        /// <summary>
        /// When set, the preview fires the projectile, speed and ammo of the item the chosen shot
        /// pattern comes from instead of this item's.
        /// </summary>
        private static bool _patternProjectile;
        private static bool _draggingHead;

        // ---- cached sprite lookup: crops of each art, for the preview and the lists ----
        private sealed class SpriteLook { public Rectangle Crop; public bool Good; public bool Thin; }
        /// <summary>
        /// Crop cache shared by projectiles and NPCs: projectile art uses its positive type as key,
        /// NPC art uses the negated NPC type, so the two never collide.
        /// </summary>
        private static readonly Dictionary<int, SpriteLook> _spriteLooks = [];
        /// <summary>
        /// Memo of ProjectileSourceNpc, including 0 for projectiles with no NPC, so the name scan
        /// runs once per type.
        /// </summary>
        private static readonly Dictionary<int, int> _projectileNpcs = [];

        // projectiles whose NPC the name doesn't tell; the name search below covers the rest
        private static readonly Dictionary<int, int> KnownProjectileNpcs = new()
        {
            [83] = 114,
            [96] = 126,
            [101] = 126,
            [100] = 125,
            [102] = 127,
            [270] = 35,
            [259] = 246,
            [258] = 246,
            [275] = 262,
            [276] = 262,
            [277] = 262,
            [55] = 42,
            [329] = 327,
            [348] = 345,
            [349] = 345,
            [448] = 395,
            [449] = 395,
            [450] = 395,
            [452] = 396,
            [454] = 396,
            [455] = 396,
            [462] = 396,
            [290] = 283,
            [291] = 285,
            [292] = 285,
            [293] = 281,
            [576] = 424,
            [577] = 425,
            [670] = 576,
            [683] = 576,
            [674] = 564,
            [922] = 657,
            [924] = 636,
            [622] = 396,
        };

        // each projectile's item, built once from the catalog: ammo first, then what shoots it by itself,
        // then what shoots it from ammo; deprecated items are left out
        private static Dictionary<int, int> _projectileItems;

        // a projectile's item from its own name: the item with the same display name, else the longest
        // internal item name the projectile's name starts with
        private static readonly Dictionary<int, int> _projectileNamedItems = [];

        // each picker's list, built once for the session
        private static readonly Dictionary<Picker, List<PickEntry>> _pickLists = [];

        // the ammo the Shooting tab offers (0: none)
        private static readonly int[] Ammo = [0, 23, 40, 71, 75, 97, 169, 283, 771, 780, 931, 949, 1261, 1783, 1785, 1836, 3108];

        /// <summary>
        /// Read on every use, so a theme change shows on the next frame.
        /// </summary>
        private static HubTheme Theme => HubTheme.Current;

        // ---- the item the whole section is about ----
        private static Item Target
        {
            get
            {
                var player = Main.LocalPlayer;
                // The workbench is checked first, which is why it still works on the title menu.
                if (_source == -2) return _bench;
                // Held and inventory sources need a player in a world; otherwise the editor has no
                // target.
                if (player == null || Main.gameMenu) return null;
                // Any index 0..57 reads that inventory entry directly; every other value, in
                // practice -1, falls through to the held item.
                if (_source is >= 0 and < 58) return player.inventory[_source];
                return player.HeldItem;
            }
        }

        /// <summary>
        /// Maps the _source convention to a label, showing slots 1-based: slot 0 reads "Inventory
        /// slot 1".
        /// </summary>
        private static string SourceName => _source switch
        {
            -2 => L10n.T("Workbench"),
            >= 0 => L10n.F("Inventory slot {0}", _source + 1),
            _ => L10n.T("In your hand"),
        };

        // ---- undo and redo: every change is one frame of the item before it ----
        private static void Before(string control)
        {
            Item item = Target;
            // Nothing is recorded for an empty target, so the undo stack never holds air.
            if (item == null || item.IsAir) return;
            uint now = Main.GameUpdateCount;
            // one change, one frame: a slider's ticks and the letters of one box don't fill it
            if (control == _undoControl && now - _undoAt < 45 && _undoType == item.type)
            {
                // Same control, same item type and under 45 ticks since its last touch: the change
                // joins the open frame and only the time moves on, so a slider dragged at ticks
                // 100, 130 and 170 makes one frame, while a touch at 220 opens a new one.
                _undoAt = now;
                return;
            }
            _undoControl = control;
            _undoAt = now;
            _undoType = item.type;
            // The snapshot is taken before the setter runs, so popping it gives back the state
            // before this change.
            _undo.Add(ItemDesign.Capture(item));
            // The oldest frame goes once there are more than 60.
            if (_undo.Count > 60) _undo.RemoveAt(0);
            // A fresh change makes any redo history meaningless, so it is dropped.
            _redo.Clear();
        }

        // marks an edited item as IxbeLia's, hands a cursor item back to the cursor, and resends the slot
        // when asked
        private static void After(Item item, bool resend = false)
        {
            if (item == null || item.IsAir) return;
            // The first edit of a plain item gives it a new mark; the header then reports it as an
            // IxbeLia item.
            item.bellatroMark ??= ItemMark.New();
            var player = Main.LocalPlayer;
            // When the held item is slot 58, which the "In your hand" tooltip treats as the
            // cursor, a clone is written back to Main.mouseItem so the cursor carries the edit.
            if (_source == -1 && player != null && player.selectedItem == 58)
                Main.mouseItem = item.Clone();
            // Resending happens only on request, only as a multiplayer client, and never for the
            // workbench, which sits in no slot.
            if (resend && Main.netMode == NetmodeID.MultiplayerClient && player != null && _source != -2)
            {
                // A held source resends the selected slot; the range check below keeps slot 58
                // from being sent.
                int slot = _source >= 0 ? _source : player.selectedItem;
                if (slot is >= 0 and < 58) NetMessage.SendData(MessageID.SyncEquipment, -1, -1, null, Main.myPlayer, slot);
            }
        }

        // the item with its own code, for the settings only it carries
        private static ItemMark EditMark(Item item)
        {
            // The mark is replaced by its Copy(), or a New() one when absent, and stored on the
            // item before being handed back for the caller to change, so the change lands on this
            // item's own mark.
            item.bellatroMark = item.bellatroMark == null ? ItemMark.New() : item.bellatroMark.Copy();
            return item.bellatroMark;
        }

        private static void SetTarget(int source)
        {
            // A new target voids the undo history, closes any picker and drops half-typed numbers
            // so they are not committed to the new item; clearing _undoControl makes its first
            // edit open a new frame.
            _source = source;
            _undo.Clear();
            _redo.Clear();
            _undoControl = null;
            _picker = Picker.None;
            _typing.Clear();
        }

        /// <summary>
        /// Opens a saved design on the workbench, outside any inventory.
        /// </summary>
        public static void EditDesign(ItemDesign design)
        {
            // The design is built into a fresh item held only on the workbench, then that becomes
            // the target and the items section is opened.
            _bench = design.Make();
            SetTarget(-2);
            ClientHub.OpenSection("items", 1);
            InputState.TildeTerminal = true;
        }

        private static void Undo(bool redo)
        {
            Item item = Target;
            // redo swaps the roles: undo pops from _undo and pushes the current state to _redo,
            // redo does the reverse.
            List<ItemDesign> from = redo ? _redo : _undo, to = redo ? _undo : _redo;
            if (item == null || from.Count == 0) return;
            var frame = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            // The current state is pushed to the other stack before the type test, so the popped
            // frame is consumed even when it is not applied.
            to.Add(ItemDesign.Capture(item));
            // A different type means the slot now holds another item, and applying the frame would
            // overwrite it.
            if (frame.Type != item.type) return;       // the slot changed since: don't stomp what is there
            // The prefix is copied onto the item before Apply runs.
            if (frame.Prefix != item.prefix) item.prefix = frame.Prefix;
            frame.Apply(item);
            // Clearing the merge key makes the next edit start its own frame instead of joining an
            // old one.
            _undoControl = null;
            // Resent so a multiplayer server holds the restored item.
            After(item, resend: true);
            HubInput.Sound(SoundID.MenuTick);
        }

        // ------------------------------------------------------------------ drawing

        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            // Returns the height used, measured from top, so the caller can stack what comes
            // after.
            int top = y;
            // On the title menu only the workbench can be edited.
            if (Main.gameMenu && _source != -2)
                return ClientHub.EmptyNote(sb, x, y, width, HubIcon.Item(398), "Item Editor",
                    "Join a world to change your items. Items from My Items can still be opened on the workbench.") + y - top;

            Item item = Target;
            y = DrawHeader(sb, x, y, width, item) + 10;

            // The inventory and catalog pickers show even without an item, since they are how one
            // is chosen; the other pickers need an item, so they are tested after the empty check.
            if (_picker is Picker.Inventory or Picker.Catalog) return DrawPicker(sb, x, y, width) - top;
            if (item == null || item.IsAir)
            {
                string why = _source == -1 ? "Hold an item, or pick one from your inventory or the catalog above."
                    : "That slot is empty: pick another item above.";
                return ClientHub.EmptyNote(sb, x, y, width, HubIcon.Item(398), "Nothing to change", why) + y - top;
            }

            if (_picker != Picker.None) return DrawPicker(sb, x, y, width) - top;

            y = DrawTabs(sb, x, y, width) + 10;
            switch (_tab)
            {
                case Tab.Stats: y = DrawStats(sb, item, x, y, width); break;
                case Tab.Use: y = DrawUse(sb, item, x, y, width); break;
                case Tab.Shooting: y = DrawShooting(sb, item, x, y, width); break;
                case Tab.Tools: y = DrawTools(sb, item, x, y, width); break;
                case Tab.Type: y = DrawType(sb, item, x, y, width); break;
                case Tab.Looks: y = DrawLooks(sb, item, x, y, width); break;
                case Tab.Network: y = DrawNetwork(sb, item, x, y, width); break;
            }
            // 10 px of bottom padding are added to the height.
            return y + 10 - top;
        }

        private static int DrawHeader(SpriteBatch sb, int x, int y, int width, Item item)
        {
            // The header is always 150 px tall; the method returns card.Bottom.
            var card = new Rectangle(x, y, width, 150);
            HubKit.Box(sb, card, Color.Lerp(Theme.Card, new Color(255, 214, 90), 0.08f) * HubPrefs.Opacity);

            // the stage it is drawn on
            var stage = new Rectangle(card.X + 10, card.Y + 10, 130, 130);
            // A checkerboard stage sits behind the sprite.
            Checker(sb, stage);
            bool has = item != null && !item.IsAir;
            // The item may be drawn up to three times its size.
            if (has) DrawItem(sb, item, stage, 3f);

            int right = stage.Right + 14;
            int wide = card.Right - right - 12;
            if (has)
            {
                // Expert items colour their name as rarity -12, the same value the rarity chips
                // use for Expert.
                HubKit.RawText(sb, item.AffixName(), right, card.Y + 10, NameColor(item.expert ? -12 : item.rare), 0.95f, wide - 160);
                string line = Lang.GetItemNameValue(item.type) + "  #" + item.type;
                // When a network id is set, the second line also tells what others receive.
                if (item.bellatroMark is { NetId: > 0 } netMark) line += "  " + L10n.F("(others see: {0})", Lang.GetItemNameValue(netMark.NetId));
                HubKit.RawText(sb, line, right, card.Y + 34, Theme.Muted, 0.62f, wide - 160);
                // TagOf gives -1 for untagged items, so only tagged ones colour the maker line.
                int tag = TagArt.TagOf(item);
                string made = item.bellatroMark != null
                    ? L10n.F("IxbeLia item by {0}", item.bellatroMark.CreatorName)
                    : L10n.T("Plain item (changing it makes it yours)");
                HubKit.RawText(sb, made, right, card.Y + 54,
                    tag >= 0 ? Color.Lerp(TagArt.ColorOf(tag), Color.White, 0.30f) : Theme.Muted, 0.62f, wide - 160);
            }

            // The buttons are laid out right to left from the card edge: Redo, then Undo 66 px
            // further left, then the 28 px reset button 32 px further.
            int bx = card.Right - 12;
            // Undo is enabled only when there is a frame to undo.
            bool canSave = has && _undo.Count > 0;
            bx -= 64;
            if (HubKit.Button(sb, "itemed:redo", new Rectangle(bx, card.Y + 10, 62, 28), "Redo", Theme.Slot, null,
                    _redo.Count > 0 && has)) Undo(true);
            bx -= 66;
            if (HubKit.Button(sb, "itemed:undo", new Rectangle(bx, card.Y + 10, 62, 28), "Undo", Theme.Slot, null,
                    canSave)) Undo(false);
            bx -= 32;
            // Reset needs two clicks: Ask arms it for 180 ticks and a second click in that window
            // fires, while Confirming swaps the tooltip and highlight.
            if (HubKit.IconButton(sb, "itemed:reset", new Rectangle(bx, card.Y + 10, 28, 28), HubIcon.Item(35),
                    Confirming("reset") ? "Click again to put every stat back to normal" : "Reset to the normal item (click twice)",
                    Confirming("reset"), has)
                && Ask("reset"))
            {
                // A snapshot first, so a reset can be undone.
                Before("reset");
                // a fresh copy of the item, but keeping how many there were and the prefix it already had
                int stack = item.stack;
                byte prefix = item.prefix;
                bool fav = item.favorited;
                item.SetDefaults(item.type);
                // Prefix reapplies the prefix's stat changes onto the fresh defaults.
                if (prefix > 0) item.Prefix(prefix);
                item.stack = stack;
                item.favorited = fav;
                var self = Main.LocalPlayer;
                // The cursor copy is mirrored here by hand, because After is not called for a
                // reset, so no mark is added and the slot is not resent.
                if (_source == -1 && self != null && self.selectedItem == 58) Main.mouseItem = item.Clone();
                HubInput.Sound(SoundID.Item37.Style);
            }

            // where it comes from, and what it becomes
            int by = card.Y + 78, bx2 = right;
            var toneC = Color.Lerp(Theme.Slot, Theme.Accent, 0.45f);
            // Hand and Inventory are disabled on the title menu, Catalog always works, and
            // Workbench needs a non-air bench item.
            if (Fit(sb, "itemed:src:hand", ref bx2, by, "In your hand", _source == -1 ? toneC : Theme.Slot,
                "Change the item you're holding (or carrying on the cursor).", !Main.gameMenu, 3507)) SetTarget(-1);
            // Inventory lights up for any slot source or while its picker is open.
            if (Fit(sb, "itemed:src:inv", ref bx2, by, "Inventory", _source >= 0 || _picker == Picker.Inventory ? toneC : Theme.Slot,
                "Pick any item of your inventory.", !Main.gameMenu, 87)) OpenPicker(Picker.Inventory);
            if (Fit(sb, "itemed:src:cat", ref bx2, by, "Catalog", _picker == Picker.Catalog ? toneC : Theme.Slot,
                "Start from any item of the game, on the workbench (it's not in your inventory until you take it).", true, 149))
                OpenPicker(Picker.Catalog);
            if (Fit(sb, "itemed:src:bench", ref bx2, by, "Workbench", _source == -2 ? toneC : Theme.Slot,
                "The item on the workbench.", _bench is { IsAir: false }, 36)) SetTarget(-2);

            by += 34;
            bx2 = right;
            // A saved design with the same mark id makes the button read "Update" instead of
            // "Save".
            var known = has && item.bellatroMark != null ? ItemLibrary.Get(item.bellatroMark.Id) : null;
            if (Fit(sb, "itemed:save", ref bx2, by, known != null ? "Update in My Items" : "Save to My Items", new Color(60, 120, 70),
                "Keeps this item in My Items (and the Journey menu's IxbeLia tab).", has, 149))
                SaveToLibrary(item);
            if (Fit(sb, "itemed:give", ref bx2, by, "Take a copy", Theme.Slot, "Puts a copy in your inventory.",
                has && !Main.gameMenu, 48))
            {
                // The mark is added to the captured copy only, so the edited item itself stays as
                // it is while the given copy carries a mark.
                var fresh = ItemDesign.Capture(item); EnsureMark(fresh); Give(fresh);
            }
            if (Fit(sb, "itemed:share", ref bx2, by, "Link in chat", Theme.Slot, "Puts it in the chat line: IxbeLia players see it as it is and can keep it.",
                has && !Main.gameMenu, 890))
            {
                var fresh = ItemDesign.Capture(item); EnsureMark(fresh);
                // The item then carries a copy of the mark on the design that goes into chat.
                item.bellatroMark = fresh.Mark.Copy();
                ItemShare.PutInChat(fresh);
            }
            // Opens page 2 of the items section.
            if (Fit(sb, "itemed:mine", ref bx2, by, "My Items", Theme.Slot, "Your saved IxbeLia items.", true, 346))
                ClientHub.OpenSection("items", 2);
            return card.Bottom;
        }

        // a header button sized to its label: the row moves along
        private static bool Fit(SpriteBatch sb, string id, ref int x, int y, string label, Color color,
            string tip, bool enabled, int icon)
        {
            // Width is the translated label measured at 0.78 plus 48 px for icon and padding: a
            // 100 px label makes a 148 px button and moves x by 153.
            int w = (int)HubKit.Measure(L10n.T(label), 0.78f) + 48;   // icon + padding
            bool hit = HubKit.Button(sb, id, new Rectangle(x, y, w, 28), label, color, tip, enabled, HubIcon.Item(icon));
            x += w + 5;
            return hit;
        }

        private static void EnsureMark(ItemDesign design)
        {
            if (design.Mark == null) design.Mark = ItemMark.New();
        }

        // keeps the item in My Items, keeping when it was first saved
        private static void SaveToLibrary(Item item)
        {
            // A mark is ensured first so the design has an id to be saved under.
            item.bellatroMark ??= ItemMark.New();
            var design = ItemDesign.Capture(item);
            // Saving again under the same id keeps the first Created time.
            var earlier = ItemLibrary.Get(design.Mark.Id);
            if (earlier != null) design.Created = earlier.Created;
            ItemLibrary.Save(design);
            HubInput.Sound(SoundID.Item37.Style);
            ClientChat.Info(L10n.F("Saved {0} to My Items.", design.Title));
        }

        // a copy of the design goes into the first free seat of the local inventory
        public static bool Give(ItemDesign design)
        {
            // Fails on the title menu and when the design builds into air.
            var player = Main.LocalPlayer;
            if (player == null || Main.gameMenu) return false;
            Item made = design.Make();
            if (made.IsAir) return false;
            // Only the first 50 entries are searched, and the first air one takes the item.
            for (int i = 0; i < 50; i++)
            {
                if (player.inventory[i].IsAir)
                {
                    player.inventory[i] = made;
                    // The new slot is sent so the server knows it.
                    if (Main.netMode == NetmodeID.MultiplayerClient)
                        NetMessage.SendData(MessageID.SyncEquipment, -1, -1, null, Main.myPlayer, i);
                    HubInput.Sound(SoundID.Grab);
                    return true;
                }
            }
            // With a full inventory the empty cursor takes it and the inventory opens so it can be
            // seen.
            if (Main.mouseItem.IsAir)
            {
                Main.mouseItem = made;
                Main.playerInventory = true;
                HubInput.Sound(SoundID.Grab);
                return true;
            }
            ClientChat.Error("Your inventory is full.");
            return false;
        }

        // ------------------------------------------------------------------ the category bar

        private static int DrawTabs(SpriteBatch sb, int x, int y, int width)
        {
            int n = TabNames.Length;
            // Equal widths with 4 px gaps: width 700 and 7 tabs give (700 - 24) / 7 = 96 px each.
            int w = (width - (n - 1) * 4) / n;
            for (int i = 0; i < n; i++)
            {
                bool on = (int)_tab == i;
                var r = new Rectangle(x + i * (w + 4), y, w, 34);
                bool hover = HubInput.In(r);
                // Anim eases the highlight in and out while hovered or selected.
                float lit = HubInput.Anim("itemed:tab:" + i, hover || on, 0.20f);
                HubKit.Box(sb, r, Color.Lerp(Theme.Card, on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.5f) : Theme.CardHover, lit) * HubPrefs.Opacity);
                if (on) HubKit.Fill(sb, new Rectangle(r.X + 8, r.Bottom - 3, r.Width - 16, 2), Theme.Accent);
                HubIcon.Item(TabIcons[i]).Draw(sb, new Rectangle(r.X + 6, r.Y + 7, 20, 20), Color.White);
                HubKit.Text(sb, TabNames[i], r.X + 30, r.Y + 9, on ? Color.White : Theme.Muted, 0.66f, r.Width - 34);
                // The same hover-then-Hover gate every clickable cell here uses; selecting a tab
                // casts its index to Tab.
                if (hover && HubInput.Hover("itemed:tab:" + i, null)) { _tab = (Tab)i; HubInput.Sound(SoundID.MenuTick); }
            }
            return y + 34;
        }

        // ------------------------------------------------------------------ Stats

        private static int DrawStats(SpriteBatch sb, Item item, int x, int y, int width)
        {
            // Two columns with an 8 px gap; each column tracks its own y and the page continues
            // under the taller.
            int cw = (width - 8) / 2;
            int y0 = y;

            // left column: what it does
            int a = y0;
            // Number takes the value, the slider's min and max, the most a typed value may reach
            // and the decimals: damage slides 0 to 1000 but can be typed up to 999999.
            a = Number(sb, "dmg", "Damage", 3507, x, a, cw, item.damage, 0, 1000, 999999, 0, v => { item.damage = (int)v; });
            a = Number(sb, "crit", "Critical chance %", 1248, x, a, cw, item.crit, 0, 100, 100, 0, v => { item.crit = (int)v; });
            a = Number(sb, "kb", "Knockback", 1314, x, a, cw, item.knockBack, 0, 20, 1000, 2, v => { item.knockBack = (float)v; });
            a = Number(sb, "mana", "Mana cost", 109, x, a, cw, item.mana, 0, 400, 10000, 0, v => { item.mana = (int)v; });

            // right column: the body
            int b = y0;
            int rx = x + cw + 8;
            b = Number(sb, "heal", "Heals health", 3544, rx, b, cw, item.healLife, 0, 500, 100000, 0, v => { item.healLife = (int)v; });
            b = Number(sb, "healmana", "Restores mana", 2209, rx, b, cw, item.healMana, 0, 400, 100000, 0, v => { item.healMana = (int)v; });
            b = Number(sb, "def", "Defense", 156, rx, b, cw, item.defense, 0, 200, 10000, 0, v => { item.defense = (int)v; });
            b = Number(sb, "regen", "Life regeneration", 49, rx, b, cw, item.lifeRegen, 0, 50, 10000, 0, v => { item.lifeRegen = (int)v; });
            y = Math.Max(a, b) + 8;

            // prefixes: each weapon only takes the ones it is allowed
            y = Section(sb, "Prefix", "Changing it keeps the stats you changed by hand.", x, y, width);
            // No rollable prefixes gives an empty list, leaving only the None chip.
            int[] rollable = item.GetRollablePrefixes() ?? [];
            var prefixes = new List<(int, string)> { (0, L10n.T("None")) };
            // Ids outside Lang.prefix are left out so the name lookup stays in range.
            prefixes.AddRange(rollable.Where(p => p > 0 && p < Lang.prefix.Length).Select(p => (p, Lang.prefix[p].Value)));
            // Chips wraps the choice in Before and After; SetPrefix keeps stats changed by hand.
            y = Chips(sb, "prefix", prefixes, item.prefix, x, y, width, p => SetPrefix(item, p));
            y += 6;

            // how much it sells for
            y = Section(sb, "Value", null, x, y, width);
            // The value is counted in copper coins.
            y = Number(sb, "value", "Sells for (copper)", 73, x, y, width, item.value, 0, 1000000, 999999999, 0, v => { item.value = (int)v; });
            return y;
        }

        // ------------------------------------------------------------------ Use

        private static int DrawUse(SpriteBatch sb, Item item, int x, int y, int width)
        {
            int cw = (width - 8) / 2;
            int y0 = y;
            // useTime may reach 0 but useAnimation keeps at least 1; SpeedName puts the speed band
            // under each label.
            int a = Number(sb, "usetime", "Use time (ticks)", 3099, x, y0, cw, item.useTime, 0, 60, 1000, 0, v => { item.useTime = Math.Max(0, (int)v); }, SpeedName(item.useTime));
            int b = Number(sb, "anim", "Animation time (ticks)", 3099, x + cw + 8, y0, cw, item.useAnimation, 1, 60, 1000, 0, v => { item.useAnimation = Math.Max(1, (int)v); }, SpeedName(item.useAnimation));
            y = Math.Max(a, b);
            y = Number(sb, "scale", "Size", 536, x, y, width, item.scale, 0.1, 10, 100, 2, v => { item.scale = (float)v; });

            y += 4;
            y = Section(sb, "Use style", "How the item is swung, held or used.", x, y, width);
            var styles = new List<Choice>();
            // Use styles 0 through 16, seventeen cards, each with a fixed icon.
            for (int s = 0; s <= 16; s++) styles.Add(new Choice(s, StyleIcon(s), InfoOverlays.UseStyleName(s)));
            y = Cards(sb, "usestyle", styles, item.useStyle, x, y, width, 150, v => { item.useStyle = v; });

            y += 6;
            y = Section(sb, "Hold style", "How it's held while you're not using it.", x, y, width);
            y = Cards(sb, "holdstyle", HoldStyles(), item.holdStyle, x, y, width, 170, v => { item.holdStyle = v; });

            y += 6;
            y = Section(sb, "Behavior", null, x, y, width);
            // Three toggles per row, 4 px apart, two rows.
            int tw = (width - 8) / 3;
            int by = y;
            Toggle(sb, "auto", "Auto swing", "Keeps using while you hold the button.", 211, item.autoReuse, v => { item.autoReuse = v; }, new Rectangle(x, by, tw, 34));
            Toggle(sb, "turn", "Turn while using", "You can turn around mid-use.", 1344, item.useTurn, v => { item.useTurn = v; }, new Rectangle(x + tw + 4, by, tw, 34));
            Toggle(sb, "channel", "Hold to use", "Keeps going while the button is held (like Last Prism).", 3541, item.channel, v => { item.channel = v; }, new Rectangle(x + (tw + 4) * 2, by, tw, 34));
            by += 38;
            Toggle(sb, "nomelee", "No melee hitbox", "The swing itself doesn't hit.", 1344, item.noMelee, v => { item.noMelee = v; }, new Rectangle(x, by, tw, 34));
            Toggle(sb, "nographic", "Hidden while used", "The item isn't drawn while it's being used.", 297, item.noUseGraphic, v => { item.noUseGraphic = v; }, new Rectangle(x + tw + 4, by, tw, 34));
            Toggle(sb, "consumable", "Consumable", "Using it spends one.", 4009, item.consumable, v => { item.consumable = v; }, new Rectangle(x + (tw + 4) * 2, by, tw, 34));
            return by + 38;
        }

        // ------------------------------------------------------------------ Shooting

        private static int DrawShooting(SpriteBatch sb, Item item, int x, int y, int width)
        {
            // the pattern preview runs down the right side; the controls sit to the left of it
            const int previewW = 380;
            // The controls take what is left after the 380 px preview and a 10 px gap.
            int full = width - previewW - 10;
            int y0 = y;

            // projectile
            var proj = new Rectangle(x, y, full, 52);
            HubKit.Box(sb, proj, Theme.Card * HubPrefs.Opacity);
            var graphic = new Rectangle(proj.X + 8, proj.Y + 6, 40, 40);
            HubKit.Slot(sb, graphic, Theme.Slot);
            if (item.shoot > 0) DrawProjectile(sb, item.shoot, graphic);
            HubKit.Text(sb, "Projectile", proj.X + 56, proj.Y + 6, Theme.Muted, 0.6f, 0);
            HubKit.RawText(sb, item.shoot > 0 ? Lang.GetProjectileName(item.shoot).Value + "  #" + item.shoot : L10n.T("Shoots nothing"),
                proj.X + 56, proj.Y + 24, Color.White, 0.74f, proj.Width - 200);
            if (HubKit.Button(sb, "itemed:proj", new Rectangle(proj.Right - 128, proj.Y + 11, 80, 30), "Change", Theme.Slot, "Pick any projectile of the game.")) OpenPicker(Picker.Projectile);
            // The X button is enabled only while the item shoots something.
            if (HubKit.Button(sb, "itemed:projnone", new Rectangle(proj.Right - 44, proj.Y + 11, 36, 30), "X", Theme.Slot, "Shoot nothing.", item.shoot > 0))
            {
                // A direct Before and After pair around the clear, since it is not one of the
                // helper controls.
                Before("proj"); item.shoot = 0; After(item);
            }
            y = proj.Bottom + 6;

            y = Number(sb, "speed", "Shot speed", 533, x, y, full, item.shootSpeed, 0, 40, 1000, 2, v => { item.shootSpeed = (float)v; });
            // Shots per use is kept at 1 or more and stored as a ushort.
            y = Number(sb, "times", "Shots per use", 534, x, y, full, item.timesToShoot, 1, 20, 1000, 0, v => { item.timesToShoot = (ushort)Math.Max(1, (int)v); });
            int tw = (full - 4) / 2;
            Toggle(sb, "everyuse", "Shoots every use", "Shoots on every use, not only when the animation starts.", 1344, item.shootsEveryUse, v => { item.shootsEveryUse = v; }, new Rectangle(x, y, tw, 34));
            Toggle(sb, "invincible", "Hits invincible NPCs", "It (and what it shoots) hurts NPCs that can't be hurt.", 272, item.hitsInvincibleNpc, v => { item.hitsInvincibleNpc = v; }, new Rectangle(x + tw + 4, y, tw, 34));
            y += 40;

            // ammo it consumes (None = shoots for free)
            y = Section(sb, "Ammo it uses", null, x, y, full);
            // Each ammo id becomes a choice; 0 shows a fixed icon and the "No ammo" label.
            y = Icons(sb, "ammo", [.. Ammo.Select(ammo => new Choice(ammo, HubIcon.Item(ammo == 0 ? 1344 : ammo), ammo == 0 ? L10n.T("No ammo") : Lang.GetItemNameValue(ammo)))], item.useAmmo, x, y, full, v => { item.useAmmo = v; }) + 6;

            // the pattern preview, beside the controls above
            var area = new Rectangle(x + full + 10, y0, previewW, Math.Max(300, y - y0 - 6));
            DrawPatternPreview(sb, item, area);

            y = Math.Max(y, area.Bottom + 6);

            // shot pattern
            y = Section(sb, "Shot pattern", "Shoots like the weapon you pick (its real code). The preview shows one use.", x, y, width);
            var patterns = new List<Choice>();
            // One choice per shot behaviour: those with a source item show its icon and a "(like
            // ...)" label, the rest get fixed icons, behaviour 0 its own.
            for (int behavior = 0; behavior < ShootBehaviors.Count; behavior++)
            {
                int source = ShootBehaviors.Source(behavior);
                string name = ShootBehaviors.Name(behavior);
                HubIcon icon = source > 0 ? HubIcon.Item(source) : HubIcon.Item(behavior == 0 ? 40 : 1345);
                string label = source > 0 ? L10n.F("{0} (like {1})", name, Lang.GetItemNameValue(source)) : name;
                patterns.Add(new Choice(behavior, icon, label));
            }
            y = Icons(sb, "pattern", patterns, item.itemShootBehavior, x, y, width, v => { item.itemShootBehavior = v; });
            return y;
        }

        // ------------------------------------------------------------------ Tools & Building

        private static int DrawTools(SpriteBatch sb, Item item, int x, int y, int width)
        {
            int cw = (width - 8) / 2;
            int a = y;
            a = Number(sb, "pick", "Pickaxe power %", 1294, x, a, cw, item.pick, 0, 250, 10000, 0, v => { item.pick = (int)v; });
            a = Number(sb, "axe", "Axe power", 1305, x, a, cw, item.axe, 0, 50, 10000, 0, v => { item.axe = (int)v; });
            a = Number(sb, "hammer", "Hammer power %", 367, x, a, cw, item.hammer, 0, 150, 10000, 0, v => { item.hammer = (int)v; });

            int b = y;
            int rx = x + cw + 8;
            // Reach may go negative, down to -10 tiles on the slider.
            b = Number(sb, "range", "Extra reach (tiles)", 407, rx, b, cw, item.tileBoost, -10, 50, 1000, 0, v => { item.tileBoost = (int)v; });
            b = Number(sb, "fish", "Fishing power", 2294, rx, b, cw, item.fishingPole, 0, 100, 10000, 0, v => { item.fishingPole = (int)v; });
            b = Number(sb, "placestyle", "Place style", 3, rx, b, cw, item.placeStyle, 0, 120, 10000, 0, v => { item.placeStyle = (int)v; });
            y = Math.Max(a, b) + 6;

            y = Section(sb, "What it places", "Pick an item that places something: this one will place the same.", x, y, width);
            // A tile id of 0 is a real tile, so tiles count from 0 and walls from 1; clearing sets
            // -1 for both.
            y = PlaceRow(sb, "tile", "Places block", item.createTile >= 0 ? TileName(item.createTile) : null, x, y, width, Picker.PlaceTile, () => { item.createTile = -1; });
            y = PlaceRow(sb, "wall", "Places wall", item.createWall > 0 ? WallName(item.createWall) : null, x, y, width, Picker.PlaceWall, () => { item.createWall = -1; });
            return y;
        }

        // ------------------------------------------------------------------ Type & Defense

        private static int DrawType(SpriteBatch sb, Item item, int x, int y, int width)
        {
            y = Section(sb, "Damage class", "Which bonuses it takes (they can be combined).", x, y, width);
            // Five toggles with 4 px gaps across the full width.
            int cw5 = (width - 16) / 5;
            Toggle(sb, "melee", "Melee", null, 490, item.melee, v => { item.melee = v; }, new Rectangle(x, y, cw5, 40));
            Toggle(sb, "ranged", "Ranged", null, 491, item.ranged, v => { item.ranged = v; }, new Rectangle(x + (cw5 + 4), y, cw5, 40));
            Toggle(sb, "magic", "Magic", null, 489, item.magic, v => { item.magic = v; }, new Rectangle(x + (cw5 + 4) * 2, y, cw5, 40));
            Toggle(sb, "summon", "item::Summon", null, 2998, item.summon, v => { item.summon = v; }, new Rectangle(x + (cw5 + 4) * 3, y, cw5, 40));
            Toggle(sb, "sentry", "Sentry", null, 2366, item.sentry, v => { item.sentry = v; }, new Rectangle(x + (cw5 + 4) * 4, y, cw5, 40));
            y += 48;

            y = Section(sb, "Equipment", null, x, y, width);
            int tw = (width - 8) / 3;
            Toggle(sb, "accessory", "Accessory", "Can go in accessory slots.", 49, item.accessory, v => { item.accessory = v; }, new Rectangle(x, y, tw, 34));
            Toggle(sb, "vanity", "Vanity", "Counts as vanity.", 239, item.vanity, v => { item.vanity = v; }, new Rectangle(x + tw + 4, y, tw, 34));
            y += 40;

            int cw = (width - 8) / 2;
            int a = Number(sb, "manabonus", "Max mana bonus", 109, x, y, cw, item.manaIncrease, 0, 200, 10000, 0, v => { item.manaIncrease = (int)v; });
            // -1 means no wings; the setter caps the value at sbyte.MaxValue before the cast.
            int b = Number(sb, "wing", "Wings (slot id, -1 none)", 493, x + cw + 8, y, cw, item.wingSlot, -1, 50, 200, 0, v => { item.wingSlot = (sbyte)Math.Min(sbyte.MaxValue, v); });
            y = Math.Max(a, b);

            y = Section(sb, "Buff when used", null, x, y + 4, width);
            var row = new Rectangle(x, y, width, 46);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            // A buff icon and name are drawn only for ids inside the buff table.
            if (item.buffType > 0 && item.buffType < BuffID.Count)
            {
                sb.Draw(TextureAssets.Buff[item.buffType].Value, new Rectangle(row.X + 9, row.Y + 7, 32, 32), Color.White);
                HubKit.RawText(sb, Lang.GetBuffName(item.buffType), row.X + 50, row.Y + 14, Color.White, 0.74f, width - 400);
            }
            else HubKit.Text(sb, "No buff", row.X + 14, row.Y + 14, Theme.Muted, 0.74f);
            if (HubKit.Button(sb, "itemed:buff", new Rectangle(row.Right - 300, row.Y + 8, 80, 30), "Change", Theme.Slot, "Pick a buff.")) OpenPicker(Picker.Buff);
            // buffTime is kept in ticks but shown in seconds at 60 ticks each: 3600 ticks shows
            // 60, and typing 90 stores 5400; compact drops the box and icon.
            Number(sb, "bufftime", "Seconds", 3099, row.Right - 214, row.Y + 6, 206, item.buffTime / 60d, 0, 600, 100000, 0, v => { item.buffTime = (int)(v * 60d); }, null, true);
            return row.Bottom + 6;
        }

        // ------------------------------------------------------------------ Looks & Text

        private static int DrawLooks(SpriteBatch sb, Item item, int x, int y, int width)
        {
            var mark = item.bellatroMark;
            y = Section(sb, "Names", null, x, y, width);
            int cw = (width - 8) / 2;
            HubKit.Text(sb, "Item name", x, y, Theme.Muted, 0.62f);
            HubKit.Text(sb, "Name in My Items", x + cw + 8, y, Theme.Muted, 0.62f);
            y += 18;
            // The field returns its text every frame; it counts as an edit only when it differs
            // from the current override, and a blank name clears the override so the game's name
            // shows again.
            string name = HubKit.Field(sb, "itemed:name", new Rectangle(x, y, cw, 30), item.NameOverride ?? "", Lang.GetItemNameValue(item.type), 40);
            if (name != (item.NameOverride ?? ""))
            {
                Before("name");
                if (string.IsNullOrWhiteSpace(name)) item.ClearNameOverride();
                else item.SetNameOverride(name);
                After(item);
            }
            // The My Items title lives on the mark, so it is written through EditMark.
            string title = HubKit.Field(sb, "itemed:title", new Rectangle(x + cw + 8, y, cw, 30), mark?.Title ?? "", "Same as the item", 40);
            if (title != (mark?.Title ?? ""))
            {
                Before("title");
                EditMark(item).Title = string.IsNullOrWhiteSpace(title) ? null : title;
                After(item);
            }
            y += 38;

            // the description: up to three lines of the player's own
            y = Section(sb, "Description", "Your own lines, shown at the end of its tooltip (also to others when you link it).", x, y, width);
            // The description is one string with '\n' between lines, shown as three boxes; when
            // any box changes, the three boxes replace the whole string.
            string[] oldLines = (mark?.Description ?? "").Split('\n');
            var lines = new string[3];
            bool changed = false;
            for (int i = 0; i < 3; i++)
            {
                string was = i < oldLines.Length ? oldLines[i] : "";
                lines[i] = HubKit.Field(sb, "itemed:desc" + i, new Rectangle(x, y, width, 28), was, i == 0 ? "A line about this item..." : "", 70);
                changed |= lines[i] != was;
                y += 32;
            }
            if (changed)
            {
                Before("desc");
                // Trailing empty lines are cut, the text is capped at 220 characters, and blank
                // text is stored as null.
                string text = string.Join("\n", lines).TrimEnd('\n');
                if (text.Length > 220) text = text.Substring(0, 220);
                EditMark(item).Description = string.IsNullOrWhiteSpace(text) ? null : text;
                After(item);
            }
            y += 4;
            y = DrawInfo(sb, item, x, y, width);

            // tag color
            y = Section(sb, "Tag color", "The wire knot on its icon: sort your items by color.", x, y, width);
            // An unmarked item has no tag, so no card is highlighted.
            int tag = mark == null ? -1 : mark.Tag;
            int tx = x;
            for (int t = 0; t < TagArt.Count; t++)
            {
                // Cards are 64 px wide on a 68 px step and wrap to a new 56 px row when the next
                // would pass the right edge.
                var r = new Rectangle(tx, y, 64, 52);
                bool on = tag == t, hover = HubInput.In(r);
                HubKit.Box(sb, r, (on ? Color.Lerp(Theme.Slot, TagArt.ColorOf(t), 0.35f) : hover ? Theme.CardHover : Theme.Slot) * 0.95f);
                TagArt.Draw(sb, t, new Vector2(r.Center.X, r.Y + 18), 2.2f, Color.White, 0f);
                HubKit.Text(sb, TagArt.Names[t], r.X + 4, r.Y + 32, on ? Color.White : Theme.Muted, 0.52f, r.Width - 8);
                if (hover && HubInput.Hover("itemed:tag:" + t, null))
                {
                    Before("tag");
                    EditMark(item).Tag = (byte)t;
                    After(item);
                    HubInput.Sound(SoundID.MenuTick);
                }
                tx += 68;
                if (tx + 64 > x + width) { tx = x; y += 56; }
            }
            // y only moved for wrapped rows, so 60 px more clears the last one.
            y += 60;

            // rarity
            y = Section(sb, "Rarity", "The color of its name.", x, y, width);
            var rarities = new List<(int, string)>();
            // Rarities -1 to 11, then -12 for Expert and -13 for Master; picking -12 also sets the
            // expert flag and any other value clears it.
            for (int r = -1; r <= 11; r++) rarities.Add((r, r.ToString()));
            rarities.Add((-12, L10n.T("Expert")));
            rarities.Add((-13, L10n.T("Master")));
            y = Chips(sb, "rare", rarities, item.rare, x, y, width, v => { item.rare = v; item.expert = v == -12; }, NameColor);
            y += 4;

            // tint: one slider per channel
            y = Section(sb, "Tint", "Paints the item's sprite (white: its own colors).", x, y, width);
            // An all-zero colour means no tint and is shown as white.
            Color tint = item.color == default(Color) ? Color.White : item.color;
            int sw = (width - 70) / 3;
            for (int ch = 0; ch < 3; ch++)
            {
                int channel = ch;
                byte level = ch == 0 ? tint.R : ch == 1 ? tint.G : tint.B;
                float? moved = HubKit.Slider(sb, "itemed:tint" + ch, new Rectangle(x + ch * (sw + 4), y + 4, sw, 22), level / 255f, true, ref ClientHub.SliderDrag,
                    f => channel == 0 ? new Color(f, 0f, 0f) : channel == 1 ? new Color(0f, f, 0f) : new Color(0f, 0f, f));
                if (moved.HasValue)
                {
                    Before("tint");
                    Color next = tint;
                    // The cast truncates, so a slider at 0.5 gives 127, not 128.
                    byte value = (byte)(moved.Value * 255f);
                    if (channel == 0) next.R = value;
                    else if (channel == 1) next.G = value;
                    else next.B = value;
                    // Alpha is forced to 255, and pure white is stored back as default so "no
                    // tint" has a single form.
                    next.A = 255;
                    item.color = next == Color.White ? default : next;
                    After(item);
                }
            }
            // None is enabled only while a tint is set.
            if (HubKit.Button(sb, "itemed:tintoff", new Rectangle(x + width - 62, y, 62, 30), "None", Theme.Slot, "Its own colors.", item.color != default(Color)))
            {
                Before("tint");
                item.color = default;
                After(item);
            }
            y += 38;

            // who made it
            if (mark != null)
            {
                // The maker line adds the creator's IxbeLia id in hex when it is not 0.
                string maker = mark.MadeByMe ? L10n.T("Made by you") : L10n.F("Made by {0}", mark.CreatorName);
                HubKit.RawText(sb, maker + (mark.CreatorId != 0 ? "  ·  IxbeLia ID " + ClientIdentity.Hex(mark.CreatorId) : ""), x, y, Theme.Muted, 0.6f);
                y += 20;
                // Only the maker may change the name shown for them; an empty box clears it back
                // to the name CreatorNames gives.
                if (mark.MadeByMe)
                {
                    HubKit.Text(sb, "Show me as", x, y + 7, Theme.Muted, 0.62f);
                    string shown = HubKit.Field(sb, "itemed:maker", new Rectangle(x + 110, y, Math.Min(260, width - 110), 30), mark.CreatorShown ?? "",
                        CreatorNames.Of(mark.CreatorId, mark.Creator), 24);
                    if (shown != (mark.CreatorShown ?? ""))
                    {
                        Before("maker");
                        EditMark(item).CreatorShown = string.IsNullOrWhiteSpace(shown) ? null : shown;
                        After(item);
                    }
                    y += 38;
                }
            }
            return y;
        }

        // the item's whole info written by the player, with placeholders for its numbers
        private static int DrawInfo(SpriteBatch sb, Item item, int x, int y, int width)
        {
            var mark = item.bellatroMark;
            // own means the item carries its own info text; the first button turns it off (null)
            // or on, starting from the game's info with its numbers as placeholders.
            bool own = mark != null && mark.Info != null;
            y = Section(sb, "Full info", "Write all of its info yourself (others see it too when you link it).", x, y, width);
            var toneC = Color.Lerp(Theme.Slot, Theme.Accent, 0.45f);
            int bx = x;
            if (Fit(sb, "itemed:infoon", ref bx, y, "Use my own info", own ? toneC : Theme.Slot,
                "Its info is the text below instead of the game's.", true, 171))
            {
                Before("info");
                EditMark(item).Info = own ? null : Limit(ItemTooltip.GameInfoTemplate(item));
                After(item);
                // Returns at once because the local mark still refers to the mark EditMark has
                // just replaced, so the boxes below would read the old text.
                return y + 38;
            }
            if (own && Fit(sb, "itemed:infogame", ref bx, y, "From the game's info", Theme.Slot,
                "Start again from the game's info, its numbers as placeholders.", true, 149))
            {
                Before("info");
                EditMark(item).Info = Limit(ItemTooltip.GameInfoTemplate(item));
                After(item);
            }
            y += 38;
            if (!own) return y;

            // The placeholders are printed over two lines, the first ten and then the rest, so the
            // list needs at least ten entries.
            HubKit.RawText(sb, L10n.T("Placeholders:") + " " + string.Join(" ", ItemTooltip.Placeholders, 0, 10), x, y, Theme.Muted, 0.55f);
            y += 16;
            HubKit.RawText(sb, string.Join(" ", ItemTooltip.Placeholders, 10, ItemTooltip.Placeholders.Length - 10) + "  "
                + L10n.T("({info} alone on a line: the game's info)"), x, y, Theme.Muted, 0.55f);
            y += 20;

            string[] oldLines = mark.Info.Split('\n');
            var lines = new string[InfoLines];
            bool changed = false;
            // One spare box below the stored lines, at least 3 and at most 12: four stored lines
            // give five boxes, twelve give twelve.
            int count = Math.Min(InfoLines, Math.Max(oldLines.Length + 1, 3));
            for (int i = 0; i < count; i++)
            {
                string was = i < oldLines.Length ? oldLines[i] : "";
                lines[i] = HubKit.Field(sb, "itemed:info" + i, new Rectangle(x, y, width, 28), was, i == 0 ? "{damage} magic damage" : "", 90);
                changed |= lines[i] != was;
                y += 32;
            }
            if (changed)
            {
                Before("info");
                // Only the drawn boxes are joined, trailing empty lines cut, then Limit caps the
                // text.
                EditMark(item).Info = Limit(string.Join("\n", lines, 0, count).TrimEnd('\n'));
                After(item);
            }
            return y + 4;
        }

        private static string Limit(string info)
        {
            // null becomes empty, and anything longer than 900 characters is cut to 900.
            info ??= "";
            return info.Length <= 900 ? info : info.Substring(0, 900);
        }

        // ------------------------------------------------------------------ Network

        private static int DrawNetwork(SpriteBatch sb, Item item, int x, int y, int width)
        {
            y = Section(sb, "How others see it", null, x, y, width);
            var card = new Rectangle(x, y, width, 86);
            HubKit.Box(sb, card, Theme.Card * HubPrefs.Opacity);
            // A NetId of 0 means the item goes out under its own type.
            int netId = item.bellatroMark?.NetId ?? 0;

            var here = new Rectangle(card.X + 10, card.Y + 10, 44, 44);
            HubKit.Slot(sb, here, Theme.Slot);
            DrawItem(sb, item, here, 1f);
            HubKit.Text(sb, "Here", here.X, here.Bottom + 4, Theme.Muted, 0.56f);
            HubKit.RawText(sb, "→", here.Right + 14, here.Y + 10, Theme.Muted, 1f);

            var server = new Rectangle(here.Right + 44, card.Y + 10, 44, 44);
            HubKit.Slot(sb, server, Theme.Slot);
            // The server slot shows the item others receive: the NetId item when set, else the
            // item itself.
            HubIcon.Item(netId > 0 ? netId : item.type).Draw(sb, new Rectangle(server.X + 6, server.Y + 6, 32, 32), Color.White);
            HubKit.Text(sb, "Server", server.X, server.Bottom + 4, Theme.Muted, 0.56f);

            int tx = server.Right + 16;
            HubKit.RawText(sb, netId > 0
                    ? L10n.F("Servers and other players get it as {0} (#{1}).", Lang.GetItemNameValue(netId), netId)
                    : L10n.T("Servers and other players get it as what it is."),
                tx, card.Y + 14, Color.White, 0.7f, card.Right - tx - 200);
            HubKit.Text(sb, "It stays the same item here; only its id on the network changes (drops, chests, your inventory as the server keeps it, chat links).",
                tx, card.Y + 38, Theme.Muted, 0.58f, card.Right - tx - 200);

            if (HubKit.Button(sb, "itemed:netid", new Rectangle(card.Right - 186, card.Y + 12, 100, 30), "Change", Theme.Slot, "Pick the item it's sent as."))
                OpenPicker(Picker.NetId);
            // "Own id" resets NetId to 0 and resends the slot so the server hears it.
            if (HubKit.Button(sb, "itemed:netidoff", new Rectangle(card.Right - 80, card.Y + 12, 70, 30), "Own id", Theme.Slot, "Sent as what it is.", netId > 0))
            {
                Before("netid");
                EditMark(item).NetId = 0;
                After(item, resend: true);
            }
            y = card.Bottom + 8;
            HubKit.Text(sb, "Servers with server-side characters keep the item under that id: IxbeLia turns it back into this one when you join again.",
                x, y, Theme.Muted, 0.6f, width);
            return y + 40;
        }

        // a new prefix: every stat still at what the old prefix made it takes the new prefix's, a stat
        // changed by hand stays
        private static void SetPrefix(Item item, int prefix)
        {
            // Builds the plain item, the plain item with the old prefix, and with the new one; a
            // stat still equal to the old-prefix value takes the new-prefix value, any other
            // stays.
            var normal = new Item();
            normal.SetDefaults(item.type);
            Item was = normal.Clone();
            if (item.prefix > 0) was.Prefix(item.prefix);
            Item next = normal.Clone();
            if (prefix > 0) next.Prefix(prefix);
            // Base damage 20, old prefix making 22, new one making 24: a damage of 22 becomes 24,
            // while a hand-set 30 stays 30. Float stats compare exactly.
            if (item.damage == was.damage) item.damage = next.damage;
            if (item.crit == was.crit) item.crit = next.crit;
            if (item.knockBack == was.knockBack) item.knockBack = next.knockBack;
            if (item.useTime == was.useTime) item.useTime = next.useTime;
            if (item.useAnimation == was.useAnimation) item.useAnimation = next.useAnimation;
            if (item.scale == was.scale) item.scale = next.scale;
            if (item.mana == was.mana) item.mana = next.mana;
            if (item.shootSpeed == was.shootSpeed) item.shootSpeed = next.shootSpeed;
            if (item.value == was.value) item.value = next.value;
            // Only these nine stats follow the new prefix; the prefix number is written directly
            // rather than through Prefix on the item. The undo frame comes from the Chips call
            // around it.
            item.prefix = (byte)prefix;
            HubInput.Sound(SoundID.Item37.Style);
        }

        // the rarity's name color, fully opaque
        private static Color NameColor(int rare)
        {
            // The colour is rebuilt from its red, green and blue so it draws fully opaque.
            Color color = Main.MouseText_DrawItemTooltip_GetItemNameColor(rare, 0);
            return new Color(color.R, color.G, color.B);
        }

        // the shots of the weapon as it is now, one use, started again after they have all gone
        private static void DrawPatternPreview(SpriteBatch sb, Item item, Rectangle area)
        {
            HubKit.Box(sb, area, new Color(14, 16, 30) * 0.95f);
            HubKit.Text(sb, "Pattern preview", area.X + 10, area.Y + 8, Theme.Muted, 0.6f);
            // A preview setting, not an item change: changesItem false skips the undo frame, and
            // clearing _shotKey restarts the shot.
            Toggle(sb, "patternproj", "Pattern's own shot", "Plays it with the projectile of the weapon the pattern comes from.", 533,
                _patternProjectile, v => { _patternProjectile = v; _shotKey = null; }, new Rectangle(area.Right - 196, area.Y + 4, 190, 28), changesItem: false);

            var stage = new Rectangle(area.X + 6, area.Y + 36, area.Width - 12, area.Height - 42);
            HubKit.Fill(sb, stage, Color.Black * 0.35f);
            // The shot preview needs a world, so on the title menu only a note is drawn.
            if (Main.gameMenu)
            {
                HubKit.Text(sb, "Join a world to see it.", stage.X + 10, stage.Y + 10, Theme.Muted, 0.62f);
                return;
            }

            uint now = Main.GameUpdateCount;
            float zoom = stage.Height / StageWorldHeight;
            var head = new Vector2(stage.X + stage.Width * _stagePlayer.X, stage.Y + stage.Height * _stagePlayer.Y);

            // the player's head can be dragged around the stage
            if (Vector2.Distance(new Vector2(HubInput.Mouse.X, HubInput.Mouse.Y), head) < 22f && HubInput.Clicked) _draggingHead = true;
            if (_draggingHead)
            {
                if (HubInput.Down)
                {
                    _stagePlayer = new Vector2(
                        MathHelper.Clamp((float)(HubInput.Mouse.X - stage.X) / stage.Width, 0.03f, 0.97f),
                        MathHelper.Clamp((float)(HubInput.Mouse.Y - stage.Y) / stage.Height, 0.05f, 0.95f));
                    head = new Vector2(stage.X + stage.Width * _stagePlayer.X, stage.Y + stage.Height * _stagePlayer.Y);
                    HubInput.Consume();
                }
                else _draggingHead = false;
            }
            if (HubInput.In(stage))
            {
                HubInput.Hover("itemed:stage", "Drag the head to move the player. Right click to aim there.");
                if (HubInput.RightClicked)
                {
                    // A right click stores the aim as a world offset from the head: 100 px to the
                    // right at zoom 0.5 becomes 200 units.
                    ShotPreview.Aim = (new Vector2(HubInput.Mouse.X, HubInput.Mouse.Y) - head) / zoom;
                    HubInput.Consume();
                }
            }

            // a changed weapon starts a new shot; a finished one starts again a little later
            string key = item.type + ":" + item.shoot + ":" + item.shootSpeed + ":" + item.itemShootBehavior + ":" + item.timesToShoot
                + ":" + item.useAmmo + ":" + item.damage + ":" + _patternProjectile + ":" + ShotPreview.Aim;
            // && binds tighter than ||: finished means no live projectiles and no dust, or more
            // than 360 ticks whatever is left.
            bool done = (ShotPreview.Count == 0 || ShotPreview.Alive == 0) && !ShotPreview.HasDust || ShotPreview.Ticks > 360;
            // The first finished frame is noted once.
            if (done && _shotEnded == 0) _shotEnded = now;
            // Restarts on a new key, or more than 25 ticks after finishing: finished at tick 1000
            // means a restart at 1026.
            if (key != _shotKey || (done && now - _shotEnded > 25))
            {
                _shotKey = key;
                _shotEnded = 0;
                // The preview shoots a clone, so swapping in the pattern's projectile never
                // touches the real item.
                Item shot = item.Clone();
                int source = ShootBehaviors.Source(item.itemShootBehavior);
                if (_patternProjectile && source > 0 && ContentSamples.ItemsByType.TryGetValue(source, out var sample))
                {
                    shot.shoot = sample.shoot;
                    shot.shootSpeed = sample.shootSpeed;
                    shot.useAmmo = sample.useAmmo;
                }
                ShotPreview.Start(shot);
            }
            // The simulation advances one step per drawn frame.
            ShotPreview.Step();

            // A red crosshair marks the aim point in stage pixels.
            var aim = head + ShotPreview.Aim * zoom;
            HubKit.Fill(sb, new Rectangle((int)aim.X - 7, (int)aim.Y, 15, 1), Color.Red * 0.7f);
            HubKit.Fill(sb, new Rectangle((int)aim.X, (int)aim.Y - 7, 1, 15), Color.Red * 0.7f);
            HubKit.Head(sb, Main.LocalPlayer, head, 1f);

            if (ShotPreview.Count == 0 && !ShotPreview.HasDust)
            {
                // Tells why nothing is shown: nothing to shoot, missing ammo, or simply nothing
                // for one use.
                string why = item.shoot <= 0 && !_patternProjectile ? "It shoots nothing."
                    : item.useAmmo > 0 ? "Nothing to show: no ammo for it in your inventory?"
                    : "Nothing to show for one use.";
                HubKit.Text(sb, why, stage.X + 10, stage.Y + 10, Theme.Muted, 0.62f, stage.Width - 20);
                return;
            }
            ShotPreview.Draw(sb, stage, head, zoom, HubInput.Matrix, HubInput.Clipping);
            HubKit.RawText(sb, L10n.F("{0} projectiles per use", ShotPreview.Count), stage.X + 6, stage.Bottom - 18, Theme.Muted, 0.56f);
        }

        // a trimmed copy of an art's first frame: the box around its visible pixels; cached per key
        private static SpriteLook LookOf(int key, Asset<Texture2D> asset, int frames)
        {
            // A key is scanned once: the result is cached even when it is not usable. An unloaded
            // asset returns null without caching, so the caller tries again next frame.
            if (_spriteLooks.TryGetValue(key, out var cached)) return cached;
            if (!asset.IsLoaded) return null;
            cached = new SpriteLook();
            try
            {
                var tex = asset.Value;
                // Only the first frame is read: the texture height split by the frame count, at
                // least 1 px.
                int sw = tex.Width, sh = Math.Max(1, tex.Height / Math.Max(1, frames));
                var pixels = new Color[sw * sh];
                tex.GetData(0, new Rectangle(0, 0, sw, sh), pixels, 0, pixels.Length);
                // The crop is the box around pixels with alpha above 20.
                int minX = sw, minY = sh, maxX = -1, maxY = -1, seen = 0, tags = 0;
                // The top-left pixel serves as the border colour; solid stays true only if every
                // pixel equals it.
                var border = pixels.Length > 0 ? pixels[0] : Color.Transparent;
                bool solid = true;
                for (int py = 0; py < sh; py++)
                    for (int px = 0; px < sw; px++)
                    {
                        var p = pixels[py * sw + px];
                        if (p != border) solid = false;
                        if (p.A <= 20) continue;
                        seen++;
                        // Counts near-magenta pixels (red and blue above 235, green under 30).
                        if (p.R > 235 && p.G < 30 && p.B > 235) tags++;
                        minX = Math.Min(minX, px); minY = Math.Min(minY, py);
                        maxX = Math.Max(maxX, px); maxY = Math.Max(maxY, py);
                    }
                // Usable when at least 6 pixels are visible, under half of them are magenta, and
                // the frame is not one uniform opaque colour.
                if (seen >= 6 && tags * 2 < seen && (!solid || border.A == 0))
                {
                    cached.Crop = new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
                    cached.Good = true;
                    // Thin when the long side is more than five times the short: a 4×30 crop is
                    // thin, 30 being above 20.
                    cached.Thin = Math.Max(cached.Crop.Width, cached.Crop.Height) > 5 * Math.Min(cached.Crop.Width, cached.Crop.Height);
                }
            }
            catch (Exception ex) { ClientLog.LogException(ex); }
            // A failed read still caches a not-usable look, so it is not retried.
            _spriteLooks[key] = cached;
            return cached;
        }

        // the item that shoots a projectile, from the catalog
        private static int ProjectileSourceItem(int type)
        {
            // Built once from every catalog item that shoots, deprecated ones skipped.
            if (_projectileItems == null)
            {
                _projectileItems = [];
                var best = new Dictionary<int, int>();
                foreach (var pair in ContentSamples.ItemsByType)
                {
                    var item = pair.Value;
                    if (item.shoot <= 0 || ItemID.Sets.Deprecated[pair.Key]) continue;
                    // ammo first, then what shoots it by itself, then what shoots it from ammo
                    int rank = (item.useAmmo > 0 ? 2 : item.ammo > 0 ? 0 : 1) * 100000 + pair.Key;
                    if (!best.TryGetValue(item.shoot, out int have) || rank < have)
                    { best[item.shoot] = rank; _projectileItems[item.shoot] = pair.Key; }
                }
            }
            // 0 when no item shoots it.
            return _projectileItems.TryGetValue(type, out int found) ? found : 0;
        }

        // the NPC a projectile belongs to: the table above, else the longest NPC name the projectile's
        // internal name starts with
        private static int ProjectileSourceNpc(int type)
        {
            if (_projectileNpcs.TryGetValue(type, out int cached)) return cached;
            cached = 0;
            // The fixed table wins; otherwise the internal names are compared.
            if (KnownProjectileNpcs.TryGetValue(type, out int known)) cached = known;
            else if (ProjectileID.Search.TryGetName(type, out string name))
            {
                // best starts at 3, so an NPC name must be at least 4 characters, strictly shorter
                // than the projectile's name and its ordinal prefix; the longest such name wins.
                int best = 3;
                for (int n = 1; n < NPCID.Count; n++)
                    if (NPCID.Search.TryGetName(n, out string npcName)
                        && npcName.Length > best && name.Length > npcName.Length
                        && name.StartsWith(npcName, StringComparison.Ordinal)) { best = npcName.Length; cached = n; }
            }
            // The result, 0 included, is cached.
            _projectileNpcs[type] = cached;
            return cached;
        }

        // the art fitted in the box: upright in whole steps, or turned a quarter as a diamond
        private static void DrawSprite(SpriteBatch sb, Texture2D tex, Rectangle crop, Rectangle box, bool diagonal)
        {
            float w = box.Width - 4;
            var center = new Vector2(box.Center.X, box.Center.Y);
            if (diagonal)
            {
                // Turned a quarter, the long side may reach 1.3 times the box width and the short
                // side half of it; a scale of 1 or more is rounded down to a whole step, at most
                // 2.
                float patch = Math.Max(crop.Width, crop.Height), across = Math.Min(crop.Width, crop.Height);
                float diag = Math.Min(w * 1.3f / patch, w * 0.5f / Math.Max(1f, across));
                float inst = diag >= 1f ? Math.Min(2f, (float)Math.Floor(diag)) : diag;
                // Taller crops turn clockwise, wider ones the other way.
                float spin = crop.Height >= crop.Width ? MathHelper.PiOver4 : -MathHelper.PiOver4;
                sb.Draw(tex, center, crop, Color.White, spin, new Vector2(crop.Width, crop.Height) / 2f, inst, SpriteEffects.None, 0f);
                return;
            }
            // whole steps up to three times its size, scaled down when it doesn't fit
            float s = Math.Min(w / crop.Width, w / crop.Height);
            float drawScale = s >= 1f ? Math.Min(3f, (float)Math.Floor(s)) : s;
            sb.Draw(tex, center, crop, Color.White, 0f, new Vector2(crop.Width, crop.Height) / 2f, drawScale, SpriteEffects.None, 0f);
        }

        private static void DrawProjectile(SpriteBatch sb, int type, Rectangle box)
        {
            // Out-of-range types draw nothing.
            if (type <= 0 || type >= ProjectileID.Count) return;
            // projectiles drawn as a fixed item's icon
            int want = type == 857 ? 4722
                : type == 933 ? 4956 : 0;
            // These two types skip the art search and draw a fixed item icon.
            if (want > 0) { HubIcon.Item(want).Draw(sb, new Rectangle(box.X + 2, box.Y + 2, box.Width - 4, box.Height - 4), Color.White); return; }

            var art = TextureAssets.Projectile[type];
            // Requests the texture and draws nothing this frame; a later frame finds it loaded.
            if (!art.IsLoaded) { Main.instance.LoadProjectile(type); return; }
            var own = LookOf(type, art, Main.projFrames[type]);
            if (own == null) return;                           // still loading
            // Usable, non-thin art is drawn upright as it is.
            if (own.Good && !own.Thin) { DrawSprite(sb, art.Value, own.Crop, box, false); return; }

            // a thin or empty art: the item that shoots it, then the NPC it belongs to, then its own art
            // as a diamond
            int source = ProjectileSourceItem(type);
            // Projectiles in the NPC table skip the name-based item search and go to their NPC.
            if (source <= 0 && !KnownProjectileNpcs.ContainsKey(type)) source = ProjectileNamedItem(type);
            if (source > 0)
            {
                HubIcon.Item(source).Draw(sb, new Rectangle(box.X + 3, box.Y + 3, box.Width - 6, box.Height - 6), Color.White);
                return;
            }
            int npc = ProjectileSourceNpc(type);
            if (npc > 0)
            {
                var npcArt = TextureAssets.Npc[npc];
                // Same load-then-skip pattern for the NPC texture.
                if (!npcArt.IsLoaded) { Main.instance.LoadNPC(npc); return; }
                // NPC crops are cached under the negated NPC type.
                var look = LookOf(-npc, npcArt, Main.npcFrameCount[npc]);
                if (look != null && look.Good) { DrawSprite(sb, npcArt.Value, look.Crop, box, false); return; }
            }
            // Last resort: the thin art on a diagonal, or "?" when even that has no usable crop.
            if (own.Good) DrawSprite(sb, art.Value, own.Crop, box, true);
            else HubKit.Text(sb, "?", box.Center.X - 4, box.Center.Y - 9, Theme.Muted, 0.8f);
        }

        private static int ProjectileNamedItem(int type)
        {
            if (_projectileNamedItems.TryGetValue(type, out int cached)) return cached;
            cached = 0;
            // An item whose display name equals the projectile's wins and ends the scan; otherwise
            // the longest internal item name of at least 5 characters that is a strict ordinal
            // prefix of the projectile's internal name wins. Deprecated items are skipped, and the
            // display check runs only when the projectile has an internal name.
            string display = Lang.GetProjectileName(type).Value;
            if (ProjectileID.Search.TryGetName(type, out string name))
            {
                int best = 4;
                for (int i = 1; i < ItemID.Count; i++)
                {
                    if (ItemID.Sets.Deprecated[i]) continue;
                    // the same display name wins outright
                    if (!string.IsNullOrEmpty(display) && Lang.GetItemNameValue(i) == display)
                    {
                        cached = i;
                        break;
                    }
                    if (ItemID.Search.TryGetName(i, out string itemName)
                        && itemName.Length > best && name.Length > itemName.Length
                        && name.StartsWith(itemName, StringComparison.Ordinal)) { best = itemName.Length; cached = i; }
                }
            }
            // The result, 0 included, is cached.
            _projectileNamedItems[type] = cached;
            return cached;
        }

        private static void OpenPicker(Picker picker)
        {
            // Pressing the same picker's button again closes it; opening one clears the search and
            // scroll.
            _picker = _picker == picker ? Picker.None : picker;
            _pickerSearch = "";
            _pickerScroll = 0;
            HubInput.Sound(SoundID.MenuTick);
        }

        // ------------------------------------------------------------------ pickers

        private sealed class PickEntry(int id, string name, int icon)
        {
            /// <summary>
            /// Icon is an item id for item lists and 0 for projectiles and buffs, which draw their
            /// own art.
            /// </summary>
            public int Id = id, Icon = icon;
            public string Name = name;
        }

        // each picker's list, built once for the session
        private static List<PickEntry> PickList(Picker picker)
        {
            // Each list is built on first use and kept for the session.
            if (_pickLists.TryGetValue(picker, out var cached)) return cached;
            cached = [];
            switch (picker)
            {
                case Picker.Catalog:
                case Picker.NetId:
                    for (int i = 1; i < ItemID.Count; i++)
                    {
                        string name = Lang.GetItemNameValue(i);
                        if (string.IsNullOrWhiteSpace(name)) continue;
                        // The catalog keeps deprecated items while the network picker leaves them
                        // out; items with blank names are skipped in both.
                        if (picker == Picker.Catalog || !ItemID.Sets.Deprecated[i]) cached.Add(new(i, name, i));
                    }
                    break;
                case Picker.PlaceTile:
                case Picker.PlaceWall:
                    foreach (var pair in ContentSamples.ItemsByType)
                    {
                        var item = pair.Value;
                        // Tiles count from 0 and walls from 1, as in DrawTools.
                        if (picker == Picker.PlaceTile ? item.createTile >= 0 : item.createWall > 0)
                        {
                            string name = Lang.GetItemNameValue(pair.Key);
                            if (!string.IsNullOrWhiteSpace(name)) cached.Add(new(pair.Key, name, pair.Key));
                        }
                    }
                    // Sorted by id, since dictionary order is not guaranteed.
                    cached.Sort(static (p, q) => p.Id.CompareTo(q.Id));
                    break;
                case Picker.Projectile:
                    for (int i = 1; i < ProjectileID.Count; i++)
                    {
                        string name = Lang.GetProjectileName(i).Value;
                        // Projectiles whose name is still the untranslated "ProjectileName." key
                        // are left out.
                        if (!string.IsNullOrWhiteSpace(name) && !name.StartsWith("ProjectileName.")) cached.Add(new(i, name, 0));
                    }
                    break;
                case Picker.Buff:
                    for (int i = 1; i < BuffID.Count; i++)
                    {
                        string name = Lang.GetBuffName(i);
                        if (!string.IsNullOrWhiteSpace(name)) cached.Add(new(i, name, 0));
                    }
                    break;
            }
            _pickLists[picker] = cached;
            return cached;
        }

        private static int DrawPicker(SpriteBatch sb, int x, int y, int width)
        {
            string title = _picker switch
            {
                Picker.Inventory => "Pick an item of your inventory",
                Picker.Catalog => "Pick any item: it goes on the workbench",
                Picker.Projectile => "Pick the projectile it shoots",
                Picker.Buff => "Pick the buff it gives",
                Picker.NetId => "Pick the item servers and others see",
                Picker.PlaceTile => "Pick an item: this one will place what it places",
                _ => "Pick an item: this one will place its wall",
            };
            HubKit.Text(sb, title, x, y + 6, Color.White, 0.80f);
            if (HubKit.Button(sb, "itemed:pickclose", new Rectangle(x + width - 100, y, 100, 30), "Back", Theme.Slot, null, true,
                HubIcon.Texture("Images/UI/SearchCancel")))
            {
                _picker = Picker.None;
                return y + 40;
            }
            y += 38;

            // The inventory picker has its own layout and no search box.
            if (_picker == Picker.Inventory) return DrawInventoryPicker(sb, x, y, width);

            _pickerSearch = HubKit.Field(sb, "itemed:picksearch", new Rectangle(x, y, width, 30), _pickerSearch,
                "Search by name or id...", 40, HubIcon.Texture("Images/UI/Cursor_2"));
            y += 38;

            var list = PickList(_picker);
            string q = _pickerSearch.Trim();
            // A numeric query matches that exact id or any name containing the digits: "12" finds
            // id 12 and names with "12" in them.
            bool number = int.TryParse(q, out int qid);
            var entries = q.Length == 0 ? list : list.Where(e => (number && e.Id == qid) || e.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

            const int square = 50;
            var area = new Rectangle(x, y, width, Math.Max(260, ClientHub.PageViewHeight - 320));
            HubKit.Box(sb, area, Color.Black * 0.25f);
            var inner = new Rectangle(area.X + 6, area.Y + 6, area.Width - 22, area.Height - 12);
            // Columns of 50 px, at least one: 600 px of inner width holds 12.
            int per = Math.Max(1, (inner.Width + 4) / square);
            // Rows round up, so 25 entries at 12 per row make 3 rows.
            int rows = (entries.Count + per - 1) / per;
            float total = rows * square;

            HubInput.InnerScroll = area;
            // The wheel moves half its delta and is zeroed so the page behind does not scroll too.
            if (HubInput.Wheel != 0 && HubInput.In(area)) { _pickerScroll -= HubInput.Wheel / 2f; HubInput.Wheel = 0; }
            // Clamped so the last row can reach the bottom but no further.
            _pickerScroll = MathHelper.Clamp(_pickerScroll, 0, Math.Max(0, total - inner.Height));
            _pickerScroll = HubKit.Scrollbar(sb, "itemed:pickbar", new Rectangle(area.Right - 12, area.Y + 6, 10, area.Height - 12),
                _pickerScroll, total, inner.Height, ref _pickerDrag, ref _pickerDragFrom);

            bool oldClip = HubInput.Clipping; var oldClipArea = HubInput.Clip;
            // Clips to the grid, intersected with any clip already active, and restores that clip
            // afterwards.
            HubInput.BeginClip(sb, oldClip ? Rectangle.Intersect(inner, oldClipArea) : inner);
            // Only rows in view are drawn, plus one for the partly shown row: a scroll of 120
            // makes row 2 the first.
            int first = (int)(_pickerScroll / square), last = Math.Min(rows - 1, first + inner.Height / square + 1);
            for (int row = first; row <= last; row++)
                for (int col = 0; col < per; col++)
                {
                    int index = row * per + col;
                    if (index >= entries.Count) break;
                    var entry = entries[index];
                    var slot = new Rectangle(inner.X + col * square, inner.Y + row * square - (int)_pickerScroll, square - 4, square - 4);
                    bool hover = HubInput.In(slot);
                    HubKit.Slot(sb, slot, hover ? Color.Lerp(Theme.Slot, Color.White, 0.15f) : Theme.Slot);
                    var art = new Rectangle(slot.X + 6, slot.Y + 6, slot.Width - 12, slot.Height - 12);
                    if (_picker == Picker.Projectile) DrawProjectile(sb, entry.Id, art);
                    else if (_picker == Picker.Buff) sb.Draw(TextureAssets.Buff[entry.Id].Value, art, Color.White);
                    else HubIcon.Item(entry.Icon).Draw(sb, art, Color.White);
                    // Choosing an entry hands its id to Picked; the tooltip shows its name and id.
                    if (hover && HubInput.Hover("itemed:pick:" + entry.Id, entry.Name + "  #" + entry.Id)) Picked(entry.Id);
                }
            HubInput.EndClip(sb);
            if (oldClip) HubInput.BeginClip(sb, oldClipArea);
            HubKit.RawText(sb, L10n.F("{0} found", entries.Count), x, area.Bottom + 4, Theme.Muted, 0.6f);
            return area.Bottom + 24;
        }

        private static void Picked(int id)
        {
            var picked = _picker;
            // The picker closes before the choice is applied.
            _picker = Picker.None;
            HubInput.Sound(SoundID.MenuTick);

            // A catalog pick puts a fresh item on the workbench and makes it the target, which
            // also clears the undo history.
            if (picked == Picker.Catalog)
            {
                _bench = new Item();
                _bench.SetDefaults(id);
                SetTarget(-2);
                return;
            }

            Item item = Target;
            if (item == null || item.IsAir) return;
            // One undo frame per picker kind.
            Before("pick:" + picked);
            switch (picked)
            {
                case Picker.Projectile:
                    item.shoot = id;
                    // A shot speed of 0 becomes 10 so the new projectile moves.
                    if (item.shootSpeed <= 0) item.shootSpeed = 10f;
                    break;
                case Picker.Buff:
                    item.buffType = id;
                    // A buff with no time gets 3600 ticks, shown as 60 seconds.
                    if (item.buffTime <= 0) item.buffTime = 3600;
                    break;
                case Picker.NetId:
                    // Picking the item's own type stores 0; this case returns with its own
                    // resending After, skipping the one at the end.
                    EditMark(item).NetId = id == item.type ? 0 : id;
                    After(item, resend: true);     // only its id on the network changes
                    return;
                case Picker.PlaceTile:
                    if (ContentSamples.ItemsByType.TryGetValue(id, out var tileItem))
                    {
                        item.createTile = tileItem.createTile;
                        item.placeStyle = tileItem.placeStyle;
                        // An item with no use style gets Swing so it can place; consumable can
                        // only be turned on here.
                        item.useStyle = item.useStyle == ItemUseStyleID.None ? ItemUseStyleID.Swing : item.useStyle;
                        item.consumable |= tileItem.consumable;
                    }
                    break;
                case Picker.PlaceWall:
                    if (ContentSamples.ItemsByType.TryGetValue(id, out var wallItem))
                    {
                        item.createWall = wallItem.createWall;
                        item.useStyle = item.useStyle == ItemUseStyleID.None ? ItemUseStyleID.Swing : item.useStyle;
                    }
                    break;
            }
            After(item);
        }

        // the player's own inventory, seat by seat, in its own layout
        private static int DrawInventoryPicker(SpriteBatch sb, int x, int y, int width)
        {
            var player = Main.LocalPlayer;
            const int square = 52;
            // Ten columns of 52 px, centred in the width.
            int total = 10 * square;
            int bx = x + Math.Max(0, (width - total) / 2);
            for (int i = 0; i < 58; i++)
            {
                int col, row;
                // Entries 50..57 share a sixth row 10 px lower: 50–53 in columns 0–3, 54–57 in
                // columns 4–7 with 20 px more gap; entry 55 lands in column 5, shifted 20 px.
                if (i < 50) { col = i % 10; row = i / 10; }                     // inventory, coins, ammo
                else { col = (i - 50) % 4 + (i < 54 ? 0 : 4); row = 5; }
                int cx = bx + col * square + (i >= 50 ? (i < 54 ? 0 : 20) : 0);
                var slot = new Rectangle(cx, y + row * square + (i >= 50 ? 10 : 0), square - 4, square - 4);
                var item = player.inventory[i];
                bool hover = HubInput.In(slot);
                bool on = _source == i;
                HubKit.Slot(sb, slot, on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.55f) : hover ? Color.Lerp(Theme.Slot, Color.White, 0.15f) : Theme.Slot);
                if (!item.IsAir)
                {
                    DrawItem(sb, item, new Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8), 1f);
                    // Only filled slots can be chosen; the chosen slot is highlighted.
                    if (hover && HubInput.Hover("itemed:inv:" + i, item.AffixName())) { SetTarget(i); HubInput.Sound(SoundID.MenuTick); }
                }
            }
            // Six rows plus 20 px for the lower row's offset and spacing.
            return y + 6 * square + 20;
        }

        // ------------------------------------------------------------------ rows

        // what the item places: which one, picked from the items that place something, or none
        private static int PlaceRow(SpriteBatch sb, string id, string label, string current, int x, int y, int width, Picker picker, Action clear)
        {
            var row = new Rectangle(x, y, width, 40);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            HubKit.Text(sb, label, row.X + 12, row.Y + 11, Theme.Muted, 0.66f);
            HubKit.RawText(sb, current ?? L10n.T("Nothing"), row.X + 150, row.Y + 11,
                current != null ? Color.White : Theme.Muted, 0.72f, width - 340);
            // Change opens the row's picker; None is enabled only while something is placed.
            if (HubKit.Button(sb, "itemed:place:" + id, new Rectangle(row.Right - 176, row.Y + 5, 90, 30), "Change", Theme.Slot)) OpenPicker(picker);
            if (HubKit.Button(sb, "itemed:placeoff:" + id, new Rectangle(row.Right - 82, row.Y + 5, 76, 30), "None", Theme.Slot, null, current != null))
            {
                // The clear lambda writes to the item captured when the tab was drawn; Target is
                // read for After.
                Item item = Target;
                Before("place:" + id);
                clear();
                After(item);
            }
            return row.Bottom + 6;
        }

        /// <summary>
        /// A confirmation lasts 180 ticks after the first click.
        /// </summary>
        private static bool Confirming(string what) => _confirm == what && Main.GameUpdateCount - _confirmAt < 180;
        private static string _confirm;
        private static uint _confirmAt;
        private static bool Ask(string what)
        {
            // A second call in the window disarms and returns true; otherwise it arms for this
            // action, replacing any other.
            if (Confirming(what)) { _confirm = null; return true; }
            _confirm = what;
            _confirmAt = Main.GameUpdateCount;
            HubInput.Sound(SoundID.MenuTick);
            return false;
        }

        private static int Section(SpriteBatch sb, string title, string note, int x, int y, int width)
        {
            HubKit.Text(sb, title, x, y, Color.White, 0.74f);
            if (note != null)
            {
                // The note starts 12 px after the measured title and uses the rest of the width.
                float titleW = HubKit.Measure(L10n.T(title), 0.74f);
                HubKit.Text(sb, note, x + titleW + 12f, y + 3, Theme.Muted, 0.58f, width - titleW - 12f);
            }
            return y + 22;
        }

        /// <summary>
        /// _undoType, _undoControl and _undoAt identify the open undo frame that Before may merge
        /// into.
        /// </summary>
        private static int _undoType;
        private static string _undoControl;
        private static uint _undoAt;

        // a label + value + slider, the label flush left and the text box flush right
        private static int Number(SpriteBatch sb, string id, string label, int icon, int x, int y, int width,
            double value, double min, double max, double hardMax, int decimals, Action<double> set, string hint = null, bool compact = false)
        {
            // Target is read once for the After calls below.
            Item target = Target;
            var row = new Rectangle(x, y, width, 34);
            if (!compact)
            {
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                HubIcon.Item(icon).Draw(sb, new Rectangle(row.X + 7, row.Y + 7, 20, 20), Color.White);
            }
            int cx = compact ? row.X : row.X + 32;
            // The label takes 36 % of the width up to 170 px, or 56 px when compact.
            int labelWidth = compact ? 56 : Math.Min(170, (int)(width * 0.36f));
            HubKit.Text(sb, label, cx, row.Y + 9, Theme.Muted, 0.6f, labelWidth);
            if (hint != null) HubKit.RawText(sb, hint, cx, row.Y + 22, Theme.Accent * 0.9f, 0.48f, labelWidth);

            // The slider fills the space between the label and the 74 px text box.
            var track = new Rectangle(cx + labelWidth + 6, row.Y + 7, row.Right - (cx + labelWidth + 6) - 74 - 14, 20);
            // The value is clamped into the slider's range, so a typed value above max shows a
            // full track; the 1e-6 floor guards a zero-width range.
            float frac = (float)((Math.Min(max, Math.Max(min, value)) - min) / Math.Max(1e-6, max - min));
            var moved = HubKit.Slider(sb, "itemed:sl:" + id, track, frac, true, ref ClientHub.SliderDrag);
            if (moved != null && target != null)
            {
                // Knockback, 0 to 20 with 2 decimals: a track at 0.333 gives 6.66.
                double v = min + moved.Value * (max - min);
                v = Math.Round(v, decimals);
                // Moves that round to the same value make no undo frame and no change.
                if (Math.Abs(v - value) > 1e-9)
                {
                    Before(id);
                    set(v);
                    After(target, resend: false);
                }
            }

            string typeId = "itemed:num:" + id;
            // While focused the box shows the typed letters; otherwise it shows the formatted
            // value.
            string typed = HubInput.Focus == typeId && _typing.TryGetValue(typeId, out var letters) ? letters : Format(value, decimals);
            string now = HubKit.Field(sb, typeId, new Rectangle(row.Right - 74 - 6, row.Y + 3, 74, 28), typed, "", 9);
            // Losing focus commits the last typed text once; a comma is accepted as a decimal
            // point.
            if (HubInput.Focus == typeId) _typing[typeId] = now;
            else if (_typing.TryGetValue(typeId, out string lastTyped))
            {
                _typing.Remove(typeId);
                if (target != null && double.TryParse(lastTyped.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                {
                    // Typed values are kept between min(min, 0) and hardMax: a Size of 500 becomes
                    // 100, and an animation time of 0 passes here and is raised to 1 by its
                    // setter.
                    v = Math.Round(Math.Max(Math.Min(min, 0), Math.Min(hardMax, v)), decimals);
                    // A separate control id keeps a typed commit from merging with a slider frame.
                    Before(id + ":typed");
                    set(v);
                    After(target);
                }
            }
            return row.Bottom + 4;
        }

        /// <summary>
        /// Decimals use '#', so trailing zeros drop: 2.50 prints "2.5"; whole numbers are rounded.
        /// </summary>
        private static string Format(double value, int decimals) => decimals > 0
            ? value.ToString("0." + new string('#', decimals), CultureInfo.InvariantCulture)
            : ((long)Math.Round(value)).ToString(CultureInfo.InvariantCulture);

        // an on/off switch
        private static void Toggle(SpriteBatch sb, string id, string label, string tip, int icon, bool value, Action<bool> set, Rectangle card, bool changesItem = true)
        {
            bool hover = HubInput.In(card);
            float lift = HubInput.Anim("itemed:tg:" + id, hover, 0.2f);
            HubKit.Box(sb, card, Color.Lerp(value ? Color.Lerp(Theme.Slot, Theme.On, 0.12f) : Theme.Slot, Color.White, 0.08f * lift) * 0.95f);
            HubIcon.Item(icon).Draw(sb, new Rectangle(card.X + 7, card.Y + (card.Height - 20) / 2, 20, 20), Color.White * (value ? 1f : 0.6f));
            HubKit.Text(sb, label, card.X + 32, card.Y + (card.Height - 16) / 2, value ? Color.White : Theme.Muted, 0.62f, card.Width - 86);
            HubKit.Switch(sb, "itemed:tg:" + id, new Rectangle(card.Right - 48, card.Y + (card.Height - 22) / 2, 42, 22), value, hover);
            if (hover && HubInput.Hover("itemed:tgrow:" + id, tip))
            {
                Item item = Target;
                // With changesItem false no undo frame is made and no mark is added, for settings
                // of the editor itself.
                if (changesItem) Before(id);
                set(!value);
                if (changesItem) After(item);
                // The sound follows the old value: turning off plays close, turning on plays open.
                HubInput.Sound(value ? SoundID.MenuClose : SoundID.MenuOpen);
            }
        }

        // a row of labeled chips: which option is on
        private static int Chips(SpriteBatch sb, string id, List<(int value, string label)> chips, int current, int x, int y, int width,
            Action<int> set, Func<int, Color> color = null)
        {
            int cx = x;
            foreach (var (value, label) in chips)
            {
                int w = (int)HubKit.Measure(label, 0.64f) + 18;
                // A chip that would pass the right edge starts a new 30 px line.
                if (cx + w > x + width) { cx = x; y += 30; }
                var r = new Rectangle(cx, y, w, 26);
                bool on = value == current, hover = HubInput.In(r);
                HubKit.Box(sb, r, (on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.55f) : hover ? Theme.CardHover : Theme.Slot) * 0.95f);
                // A colour function, as for rarity, paints every label in its own colour
                // regardless of selection.
                HubKit.RawText(sb, label, r.X + 9, r.Y + 5, color != null ? color(value) : on ? Color.White : Theme.Muted, 0.64f);
                if (hover && HubInput.Hover("itemed:" + id + ":" + value, null)) { Item item = Target; Before(id); set(value); After(item); }
                cx += w + 4;
            }
            return y + 32;
        }

        // a grid of single icons: ammo, the shot patterns
        private static int Icons(SpriteBatch sb, string id, List<Choice> choices, int current, int x, int y, int width, Action<int> set)
        {
            // 44 px cells, as many per row as fit.
            int per = Math.Max(1, (width + 4) / 44);
            for (int i = 0; i < choices.Count; i++)
            {
                var c = choices[i];
                var r = new Rectangle(x + i % per * 44, y + i / per * 44, 40, 40);
                bool on = c.Value == current, hover = HubInput.In(r);
                HubKit.Slot(sb, r, on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.6f) : hover ? Color.Lerp(Theme.Slot, Color.White, 0.15f) : Theme.Slot);
                c.Icon.Draw(sb, new Rectangle(r.X + 5, r.Y + 5, r.Width - 10, r.Height - 10), Color.White);
                if (hover && HubInput.Hover("itemed:" + id + ":" + c.Value, c.Label)) { Item item = Target; Before(id); set(c.Value); After(item); HubInput.Sound(SoundID.MenuTick); }
            }
            return y + (choices.Count + per - 1) / per * 44 + 2;
        }

        // a column of cards with a name each: hold styles, use styles
        private static int Cards(SpriteBatch sb, string id, List<Choice> choices, int current, int x, int y, int width, int cardW, Action<int> set)
        {
            // Columns come from the minimum card width, then cards stretch to fill: width 700 and
            // cards of 150 give 4 columns of 172 px.
            int per = Math.Max(1, (width + 4) / (cardW + 4));
            int cardWidth = (width - (per - 1) * 4) / per;
            for (int i = 0; i < choices.Count; i++)
            {
                var c = choices[i];
                var r = new Rectangle(x + i % per * (cardWidth + 4), y + i / per * 36, cardWidth, 32);
                bool on = c.Value == current, hover = HubInput.In(r);
                HubKit.Box(sb, r, (on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.55f) : hover ? Theme.CardHover : Theme.Slot) * 0.95f);
                c.Icon.Draw(sb, new Rectangle(r.X + 6, r.Y + 6, 20, 20), Color.White);
                HubKit.RawText(sb, c.Label, r.X + 30, r.Y + 8, on ? Color.White : Theme.Muted, 0.6f, r.Width - 34);
                if (hover && HubInput.Hover("itemed:" + id + ":" + c.Value, "#" + c.Value)) { Item item = Target; Before(id); set(c.Value); After(item); HubInput.Sound(SoundID.MenuTick); }
            }
            return y + (choices.Count + per - 1) / per * 36;
        }

        private static List<Choice> _holdStyles;

        // the game's hold styles, each with an item that is held that way
        private static List<Choice> HoldStyles()
        {
            if (_holdStyles != null) return _holdStyles;
            _holdStyles = [new(0, HubIcon.Item(1344), L10n.T("None"))];
            // Reads every public int constant of ItemHoldStyleID, skipping values of 0 or below
            // because None is added first; the list is built once.
            foreach (var field in typeof(ItemHoldStyleID).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!field.IsLiteral || field.FieldType != typeof(int)) continue;
                int value = (int)field.GetRawConstantValue();
                if (value <= 0) continue;
                int icon = value switch { 1 => 8, 2 => 946, 3 => 50,
                    4 => 4039, 5 => 506, 6 => 4372, _ => 1344 };
                _holdStyles.Add(new Choice(value, HubIcon.Item(icon),
                    Regex.Replace(field.Name, "(?<=[a-z])(?=[A-Z])", " ")));
            }
            return _holdStyles;
        }

        /// <summary>
        /// Each use style gets a fixed item icon; 0, 15, 16 and anything unknown share one.
        /// </summary>
        private static HubIcon StyleIcon(int style) => HubIcon.Item(style switch
        {
            1 => 3508,
            2 => 4009,
            3 => 3507,
            4 => 29,
            5 => 98,
            6 => 351,
            7 => 4039,
            8 => 28,
            9 => 126,
            10 => 297,
            11 => 4049,
            12 => 4372,
            13 => 4463,
            14 => 3043,
            _ => 1344,
        });

        private static string SpeedName(int ticks)
        {
            // Speed bands by ticks: 22 reads "Fast", 46 "Snail".
            if (ticks <= 8) return L10n.T("Insanely fast");
            if (ticks <= 20) return L10n.T("Very fast");
            if (ticks <= 25) return L10n.T("Fast");
            if (ticks <= 30) return L10n.T("Average");
            if (ticks <= 35) return L10n.T("Slow");
            if (ticks <= 45) return L10n.T("Very slow");
            return L10n.T("Snail");
        }

        private static string TileName(int tile)
        {
            // First item whose createTile matches names the tile; with none, only the number
            // shows. It scans the catalog on every call.
            foreach (var pair in ContentSamples.ItemsByType) if (pair.Value.createTile == tile) return Lang.GetItemNameValue(pair.Key) + "  (#" + tile + ")";
            return "#" + tile;
        }

        private static string WallName(int wall)
        {
            foreach (var pair in ContentSamples.ItemsByType) if (pair.Value.createWall == wall) return Lang.GetItemNameValue(pair.Key) + "  (#" + wall + ")";
            return "#" + wall;
        }

        private static void Checker(SpriteBatch sb, Rectangle stage)
        {
            // 10 px squares in two shades; the last row and column are cut to fit the stage.
            for (int y = 0; y < stage.Height; y += 10)
                for (int xx = 0; xx < stage.Width; xx += 10)
                {
                    bool dark = ((xx / 10) + (y / 10)) % 2 == 0;
                    HubKit.Fill(sb, new Rectangle(stage.X + xx, stage.Y + y, Math.Min(10, stage.Width - xx), Math.Min(10, stage.Height - y)),
                        dark ? new Color(40, 44, 70) : new Color(50, 55, 86));
                }
        }

        // an item drawn the way the game draws inventory icons, scaled to fit the box
        internal static void DrawItem(SpriteBatch sb, Item item, Rectangle box, float maxScale)
        {
            if (item == null || item.IsAir) return;
            try
            {
                // The texture is loaded first; animated items use their current frame, others the
                // whole texture.
                Main.instance.LoadItem(item.type);
                var tex = TextureAssets.Item[item.type].Value;
                var frame = Main.itemAnimations[item.type] != null ? Main.itemAnimations[item.type].GetFrame(tex) : tex.Frame(1, 1);
                // Fits the frame inside the box less 4 px, never above maxScale.
                float scale = Math.Min(maxScale, Math.Min((box.Width - 4f) / frame.Width, (box.Height - 4f) / frame.Height));
                float dim = Math.Max(frame.Width, frame.Height) * scale;
                // The game's own icon drawing is used so the icon matches its inventory look.
                ItemSlot.DrawItemIcon(item, 31, sb,
                    new Vector2(box.Center.X, box.Center.Y), scale, dim, Color.White);
            }
            catch { /* the slot stays empty this frame */ }
        }
    }
}
