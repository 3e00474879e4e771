/*
 * Edits a Terraria Player held in static state. The Open methods build a working copy (a clone of
 * the local player, a clone of a loaded player, or a fresh random one) and pass it to Start, which
 * resets the selection state and shows the panel. Each frame Draw lays out the tab strip and
 * action buttons, then one of three pages. Every edit writes straight into the copy and calls
 * Changed to set the dirty flag. Commit sends the copy out through CharacterPresets, and Close or
 * Dismiss drop it; IsOpen tests exactly that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Menu;
using IxbeLia.Networking;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Terraria.ID;
using Terraria.Localization;
using Terraria.UI;

namespace IxbeLia.Hub
{
    /// <summary>
    ///     Character editor in the hub: look, items and a few stats on a character. It edits a copy of your
    ///     own character, of a .plr file or of a new one, so nothing changes until you apply, save a file or
    ///     create a character.
    /// </summary>
    internal static class HubCharacterEditor
    {
        /// <summary>
        /// Draw casts the tab button index straight to Tab, so this order must stay the same as its
        /// labels Look, Items, Stats.
        /// </summary>
        private enum Tab { Look, Items, Stats }
        /// <summary>
        /// Chooses what Commit does, which action buttons appear and whether the name and
        /// difficulty rows are shown.
        /// </summary>
        private enum Target { Me, File, New }

        /// <summary>
        /// The working copy that every page reads and writes; null means the editor is closed.
        /// </summary>
        private static Player _p;
        private static Target _target;
        /// <summary>
        /// Only set for Target.File; Commit writes back to this path and the subtitle shows its
        /// file name.
        /// </summary>
        private static string _path;
        /// <summary>
        /// When true and a world is loaded, Close reopens the character window instead of playing
        /// the close sound.
        /// </summary>
        private static bool _returnToCharacterWindow;
        private static Tab _tab;
        /// <summary>
        /// Set by Changed on any edit and cleared only after a successful Commit; it drives the
        /// Discard label, the "*" on the commit button and the subtitle prefix.
        /// </summary>
        private static bool _dirty;
        /// <summary>
        /// The name typed in the field, kept apart from the copy's name and written into it only by
        /// Commit or the Save as new and Send buttons.
        /// </summary>
        private static string _name = "";

        /// <summary>
        /// The order matches the cases of GetColor and SetColor (0 is hair, 6 is shoes), so the tab
        /// index doubles as the color index.
        /// </summary>
        private static readonly string[] _colorNames =
            { "Hair", "Skin", "Eyes", "Shirt", "Undershirt", "Pants", "Shoes" };

        // The slot picked by clicking a cell; then the browser on the right puts items there.
        private static int _color;
        /// <summary>
        /// Index into _storageNames and _storageIcons; DrawSlots maps 0 to the inventory, 1 to
        /// equipment and 2 to 5 to the four banks.
        /// </summary>
        private static int _storage;
        /// <summary>
        /// The array holding the selected slot, compared by reference, so the same index in two
        /// arrays is never taken for one slot; null means nothing is selected.
        /// </summary>
        private static Item[] _slotArray;
        /// <summary>
        /// Index into _slotArray; -1 means no slot. Readers check it against the array length
        /// before use.
        /// </summary>
        private static int _slot = -1;
        private static int _slotContext;
        private static string _itemSearch = "";
        /// <summary>
        /// Index into _categories, matched by the switch in InCategory.
        /// </summary>
        private static int _category;
        /// <summary>
        /// When on, PutItem gives every new item a full stack, as holding Shift does for one click.
        /// </summary>
        private static bool _maxStacks;
        /// <summary>
        /// Pixel offset of the browser grid, clamped each frame to the content height; Start does
        /// not reset it, nor the search, category or Full stacks switch, so those carry over
        /// between openings.
        /// </summary>
        private static float _browserScroll;
        /// <summary>
        /// Built once on first use and then reused for the whole session.
        /// </summary>
        private static List<int> _allItems;
        /// <summary>
        /// Category and search text of the last filter run; Filtered compares it with the current
        /// pair to skip recomputing.
        /// </summary>
        private static string _filterKey;
        /// <summary>
        /// Drag state handed by ref to HubKit.Scrollbar so a drag can carry on across frames.
        /// </summary>
        private static string _browserDrag;
        private static float _browserDragFrom;

        /// <summary>
        /// Paired by index with _storageIcons for the page buttons and title; the switch in
        /// DrawSlots follows the same order.
        /// </summary>
        private static readonly string[] _storageNames =
            { "Inventory", "Equipment", "Piggy Bank", "Safe", "Forge", "Void Vault" };

        // Icons to tell the pages apart.
        private static readonly int[] _storageIcons = { 48, 81, 87, 346, 3813, 4076 };

        /// <summary>
        /// Index 0 is All; indexes 1 to 9 match the cases of InCategory, so new entries need a
        /// matching case there.
        /// </summary>
        private static readonly string[] _categories =
            { "All", "Weapons", "Tools", "Armor", "Vanity", "Accessories", "Blocks", "Potions", "Ammo", "Other" };


        // ===== opening ===========================================================================

        public static bool IsOpen => _p != null;

        /// <summary>
        /// Read on every use, so a theme change shows on the next frame.
        /// </summary>
        private static HubTheme Theme => HubTheme.Current;

        /// <summary>Edits your own character (a copy of it, until you Apply).</summary>
        public static void OpenMe(bool fromCharacterWindow)
        {
            // Returns without opening when the server mode blocks the tool, on the main menu, or
            // with no local player.
            if (ServerModes.BlocksTool()) return;
            if (Main.gameMenu || Main.LocalPlayer == null) return;
            // The live player is cloned, so nothing reaches it until Commit calls ApplyToMe.
            Start(Main.LocalPlayer.SafeSerializedClone(), Target.Me, null, fromCharacterWindow);
        }

        /// <summary>Edits a .plr file (ours or any other).</summary>
        public static void OpenFile(Player player, string path, bool fromCharacterWindow)
        {
            if (ServerModes.BlocksTool()) return;
            if (player == null) return;
            // The caller's player is cloned as well, so the caller's object stays as it was even
            // after a Save.
            Start(player.SafeSerializedClone(), Target.File, path, fromCharacterWindow);
        }

        /// <summary>A new character with a random look and the three starter tools.</summary>
        public static void OpenNew(bool fromCharacterWindow)
        {
            if (ServerModes.BlocksTool()) return;

            // A blank player with an empty name; the Create button stays disabled until a
            // non-blank name is typed.
            Player p = new Player();
            p.name = "";
            // 0 shows as Softcore in DifficultyName.
            p.difficulty = 0;
            p.savedPerPlayerFieldsThatArentInThePlayerClass = new Player.SavedPlayerDataWithAnnoyingRules();
            // A failure here is logged and the editor still opens with the new player.
            try { Terraria.GameContent.Creative.CreativePowerManager.Instance.ResetDataForNewPlayer(p); }
            catch (Exception x) { ClientLog.LogException(x); }

            // The look is rolled before Start, which then reads the copy's empty name into the
            // name field.
            RandomLook(p);
            StarterItems(p);
            Start(p, Target.New, null, fromCharacterWindow);
        }

        /// <summary>
        /// The one entry point for all three Open methods: it takes ownership of the given player
        /// and clears the tab, dirty flag, slot selection, storage page and color tab from any
        /// earlier session.
        /// </summary>
        private static void Start(Player p, Target target, string path, bool fromCharacterWindow)
        {
            _p = p;
            _target = target;
            _path = path;
            _returnToCharacterWindow = fromCharacterWindow;
            _tab = Tab.Look;
            _dirty = false;
            _slotArray = null;
            _slot = -1;
            _storage = 0;
            _color = 0;
            // The name field starts from the copy's name, or empty when it has none.
            _name = p.name ?? "";

            InputState.TildeTerminal = true;
            // Shows the cheat panel UI state, which hosts this editor.
            MenuState.CustomUI2.SetState(CheatPanel.UiStateNewCheatPanel);
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        /// <summary>
        /// Drops the copy with no sound, no focus change and no return to the character window,
        /// unlike Close.
        /// </summary>
        public static void Dismiss()
        {
            _p = null;
        }

        /// <summary>
        /// Clears the text focus so the name or search field does not keep taking keys after the
        /// editor is gone.
        /// </summary>
        public static void Close()
        {
            _p = null;
            HubInput.Focus = null;
            // The character window is reopened only while a world is loaded; on the main menu the
            // close sound plays instead.
            if (_returnToCharacterWindow && !Main.gameMenu)
                CharacterWindow.Open();
            else
                SoundEngine.PlaySound(SoundID.MenuClose);
        }


        // ===== title =============================================================================

        public static string Title
        {
            get
            {
                // For Target.Me the live player's name is shown, since that target has no name
                // field.
                switch (_target)
                {
                    case Target.Me: return "Edit " + Main.LocalPlayer.name;
                    case Target.New: return "New character";
                    default: return "Edit " + (_p?.name ?? "character");
                }
            }
        }

        public static string Subtitle
        {
            get
            {
                string sub = SubtitleText;
                // Example: a file target with edits reads "Not saved yet  ·  " followed by the
                // file name and the Save note.
                return _dirty ? "Not saved yet  ·  " + sub : sub;
            }
        }

        private static string SubtitleText
        {
            get
            {
                switch (_target)
                {
                    case Target.Me: return "Changes go on your character when you press Apply (everyone sees them).";
                    case Target.New: return "Pick a name, a look and some items, then Create.";
                    default:
                        // Only the file name part of the path is shown.
                        return Path.GetFileName(_path) +
                               "  ·  Save writes the file (the old one is kept as .isabak).";
                }
            }
        }


        // ===== drawing ===========================================================================

        public static void Draw(SpriteBatch sb, Rectangle body)
        {
            // Tabs plus the actions on the right.
            int x = body.X;
            string[] tabs = { "Look", "Items", "Stats" };
            // Item types used as tab icons, paired by index with the labels.
            int[] icons = { 271, 48, 29 };
            for (int i = 0; i < tabs.Length; i++)
            {
                Rectangle r = new Rectangle(x, body.Y + 2, 112, 30);
                // A click on the tab already open does nothing, so the text focus stays where it
                // is.
                bool chosen = (int)_tab == i;
                if (HubKit.Button(sb, "editor:tab" + i, r, tabs[i],
                        chosen ? Theme.Slot : Theme.Sidebar, null, true, HubIcon.Item(icons[i])) && !chosen)
                {
                    _tab = (Tab)i;
                    HubInput.Focus = null;
                }

                // A 2 pixel accent line along the bottom, inset 10 pixels each side, marks the
                // open tab.
                if (chosen) HubKit.Fill(sb, new Rectangle(r.X + 10, r.Bottom - 3, r.Width - 20, 2), Theme.Accent);
                x = r.Right + 6;
            }

            // The actions take the rest of the row to the right of the tabs, 6 pixels past the
            // last one.
            DrawActions(sb, new Rectangle(x + 6, body.Y + 2, body.Right - x - 6, 30));

            // The page area starts 40 pixels below the tab row and fills the rest of the body.
            Rectangle area = new Rectangle(body.X, body.Y + 40, body.Width, body.Height - 40);
            switch (_tab)
            {
                case Tab.Look: DrawLook(sb, area); break;
                case Tab.Items: DrawItems(sb, area); break;
                default: DrawStats(sb, area); break;
            }
        }

        /// <summary>
        /// Lays out buttons from the right edge leftwards; each button moves the running right edge
        /// to its own left side less a 6 pixel gap.
        /// </summary>
        private static void DrawActions(SpriteBatch sb, Rectangle r)
        {
            int right = r.Right;

            Rectangle cancel = new Rectangle(right - 90, r.Y, 90, 30);
            // With unsaved edits the button reads Discard and warns on hover; either way it closes
            // without committing.
            if (HubKit.Button(sb, "editor:back", cancel, _dirty ? "Discard" : "Back", Theme.Card,
                    _dirty ? "Leave without applying the changes" : null))
            {
                Close();
                // Close has just set the copy to null, so drawing stops here before later buttons
                // read it.
                return;
            }

            right = cancel.X - 6;

            string label;
            string tip;
            bool enabled = true;
            switch (_target)
            {
                case Target.Me:
                    label = "Apply to me";
                    tip = "Puts this look, these items and stats on your character now.";
                    break;
                case Target.New:
                    label = "Create";
                    tip = "Saves this character as a new .plr in your Players folder.";
                    // Create stays disabled until the name has a non-whitespace character; Commit
                    // trims it before building the file path.
                    enabled = !string.IsNullOrWhiteSpace(_name);
                    break;
                default:
                    label = "Save";
                    tip = "Writes the changes to " + Path.GetFileName(_path) +
                          " (the old file is kept as .isabak).";
                    break;
            }

            // The commit button is brighter while there are unsaved edits.
            Rectangle apply = new Rectangle(right - 130, r.Y, 130, 30);
            if (HubKit.Button(sb, "editor:commit", apply, _dirty ? label + " *" : label,
                    _dirty ? Theme.On * 0.8f : Theme.On * 0.5f, tip, enabled))
            {
                Commit();
                // Commit can close the editor (after Create) and null the copy, so nothing more is
                // drawn this frame.
                return;
            }

            right = apply.X - 6;

            // Save as a new file: the original stays as it is.
            if (_target != Target.New)
            {
                Rectangle copy = new Rectangle(right - 120, r.Y, 120, 30);
                if (HubKit.Button(sb, "editor:copy", copy, "Save as new", Theme.Card,
                        "Saves the edited character as a new .plr (nothing is overwritten)."))
                {
                    // The copy's name is set first so the saved file carries the live name for
                    // Target.Me or the typed name otherwise; an empty field gives an empty name.
                    _p.name = _target == Target.Me ? Main.LocalPlayer.name : _name;
                    CharacterPresets.SaveCopy(_p);
                }

                right = copy.X - 6;
            }

            // Sharing to chat needs a world, so the button is hidden on the main menu.
            if (!Main.gameMenu)
            {
                Rectangle send = new Rectangle(right - 120, r.Y, 120, 30);
                if (HubKit.Button(sb, "editor:send", send, "Send in chat", new Color(40, 110, 100),
                        "Puts the character as you see it here in the chat line: IxbeLia players get the " +
                        "whole character (with its IxbeLia items)."))
                    Sharing.ShareChat.LinkPlayer(_p, _target == Target.Me ? Main.LocalPlayer.name : _name);
                right = send.X - 6;
            }
        }

        /// <summary>
        /// Writes the copy to its target. Any exception is logged and shown in chat, and the dirty
        /// flag stays set so the edits are still marked unsaved.
        /// </summary>
        private static void Commit()
        {
            try
            {
                switch (_target)
                {
                    case Target.Me:
                        // Everything: look, items and stats.
                        CharacterPresets.ApplyToMe(_p, WearParts.All, true);
                        // Runs after ApplyToMe returns without throwing, which is taken as
                        // success.
                        ClientChat.Info("Your character was updated.");
                        SoundEngine.PlaySound(SoundID.MenuOpen);
                        _dirty = false;

                        // Keep editing the (changed) copy.
                        _p = Main.LocalPlayer.SafeSerializedClone();
                        // The old selection pointed into arrays of the discarded copy, so it is
                        // cleared to keep edits from landing in an array no longer shown.
                        _slotArray = null;
                        _slot = -1;
                        break;

                    case Target.New:
                        // The name is trimmed before the path is built from it, so surrounding
                        // spaces never reach the file name.
                        _p.name = _name.Trim();
                        string path = Main.GetPlayerPathFromName(_p.name, false);
                        // The editor closes only when WriteFile reports success; otherwise it
                        // stays open with the edits still marked unsaved.
                        if (CharacterPresets.WriteFile(_p, path))
                        {
                            ClientChat.Info("Created " + Path.GetFileName(path) +
                                            ". You can play it from the character list.");
                            SoundEngine.PlaySound(SoundID.MenuOpen);
                            _dirty = false;
                            Close();
                        }

                        break;

                    default:
                        // A blank name field keeps the name the file already had.
                        _p.name = string.IsNullOrWhiteSpace(_name) ? _p.name : _name.Trim();
                        // WriteFile decides the outcome; on a false result the dirty flag is left
                        // set.
                        if (CharacterPresets.WriteFile(_p, _path))
                        {
                            ClientChat.Info("Saved " + Path.GetFileName(_path) + ".");
                            SoundEngine.PlaySound(SoundID.MenuOpen);
                            _dirty = false;
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                // The exception message goes into chat so the user sees why nothing was saved.
                ClientLog.LogException(e);
                ClientChat.Error("Could not save the character: " + e.Message);
            }
        }


        // ===== Look ==============================================================================

        private static void Changed()
        {
            // Every editing path funnels through here, so this is the one place the dirty flag is
            // set.
            _dirty = true;
        }

        /// <summary>
        /// Indexes 0 to 5 follow _colorNames; any other value, 6 included, returns the shoe color.
        /// </summary>
        private static Color GetColor(int index)
        {
            switch (index)
            {
                case 0: return _p.hairColor;
                case 1: return _p.skinColor;
                case 2: return _p.eyeColor;
                case 3: return _p.shirtColor;
                case 4: return _p.underShirtColor;
                case 5: return _p.pantsColor;
                default: return _p.shoeColor;
            }
        }

        /// <summary>
        /// Same index mapping as GetColor, and it marks the copy as changed.
        /// </summary>
        private static void SetColor(int index, Color color)
        {
            switch (index)
            {
                case 0: _p.hairColor = color; break;
                case 1: _p.skinColor = color; break;
                case 2: _p.eyeColor = color; break;
                case 3: _p.shirtColor = color; break;
                case 4: _p.underShirtColor = color; break;
                case 5: _p.pantsColor = color; break;
                default: _p.shoeColor = color; break;
            }

            Changed();
        }

        /// <summary>
        /// Lays out the portrait on the left (shorter by 74 pixels when a name field goes under
        /// it), then on the right the style rows, color tabs, HSL sliders and random buttons, each
        /// stacked by the y value its helper returns.
        /// </summary>
        private static void DrawLook(SpriteBatch sb, Rectangle area)
        {
            // The portrait takes a third of the width, up to 240 pixels.
            int portraitW = Math.Min(240, area.Width / 3);
            Rectangle portrait = new Rectangle(area.X, area.Y, portraitW,
                area.Height - (_target == Target.Me ? 0 : 74));
            HubKit.Box(sb, portrait, Theme.Sidebar * HubPrefs.Opacity);
            // Example: a 340 pixel portrait gives (340 - 40) / 60 = 5, clamped to 3.5; a 100 pixel
            // one gives 1, raised to 1.5.
            float scale = MathHelper.Clamp((portrait.Height - 40) / 60f, 1.5f, 3.5f);
            HubKit.Portrait(sb, _p, portrait, scale);

            // Your own character keeps its live name, so the name field appears only for file and
            // new targets.
            if (_target != Target.Me)
            {
                HubKit.Text(sb, "Name", area.X + 2, portrait.Bottom + 8, Theme.Muted, 0.72f);
                string before = _name;
                _name = HubKit.Field(sb, "editor:name",
                    new Rectangle(area.X, portrait.Bottom + 28, portraitW, 30), _name,
                    "Character name", Player.nameLen);
                // The dirty flag is set only when the returned text differs from the text before.
                if (_name != before) Changed();
            }

            int x = portrait.Right + 16;
            int width = area.Right - x;
            int y = area.Y;

            // Hair styles wrap over 0 to 227; going back adds 227, which modulo 228 is a step of
            // minus one, e.g. 0 goes to 227.
            y = Row(sb, "Hair", x, y, width, "Style " + (_p.hair + 1),
                back => { _p.hair = (_p.hair + (back ? 227 : 1)) % 228; Changed(); });

            // skinVariant is the torso sheet (dress, sports shirt).
            y = Row(sb, "Clothes", x, y, width, ClothesName(_p.skinVariant),
                back => { _p.skinVariant = (_p.skinVariant + (back ? PlayerVariantID.Count - 1 : 1)) % PlayerVariantID.Count; Changed(); });

            // Difficulty cycles 0 to 3 and wraps; back adds 3, so Softcore (0) steps back to 3.
            if (_target != Target.Me)
                y = Row(sb, "Difficulty", x, y, width, DifficultyName(_p.difficulty),
                    back => { _p.difficulty = (byte)((_p.difficulty + (back ? 3 : 1)) % 4); Changed(); });

            y += 6;
            HubKit.Text(sb, "Colors", x, y, Theme.Accent, 0.86f);
            if (HubKit.Button(sb, "editor:random", new Rectangle(area.Right - 150, y - 4, 150, 26),
                    "Random look", Theme.Card, "A random hair style and colors, like when you create a character.",
                    true, HubIcon.Texture("Images/UI/CharCreation/Randomize")))
            {
                // Rolls a new hair style and skin variant too, not only colors, and marks the copy
                // changed.
                RandomLook(_p);
                Changed();
            }

            y += 28;

            // Color tabs.
            int slotW = (width - 36) / 7;
            // Seven tabs with six 6 pixel gaps, which is why 36 is taken off the width before
            // dividing by seven.
            for (int i = 0; i < _colorNames.Length; i++)
            {
                Rectangle tab = new Rectangle(x + i * (slotW + 6), y, slotW, 46);
                bool chosen = _color == i;
                bool hover = HubInput.In(tab) && HubInput.Hover("editor:color" + i, _colorNames[i]);
                // HubInput.Hover returning true is taken as a click here and makes that tab the
                // one the sliders edit.
                if (hover) _color = i;

                HubKit.Box(sb, tab, (chosen ? Theme.Slot : Theme.Card) * HubPrefs.Opacity);
                // A swatch of the stored color with a thin dark line along its top edge.
                HubKit.Fill(sb, new Rectangle(tab.X + 8, tab.Y + 6, tab.Width - 16, 16), GetColor(i));
                HubKit.Fill(sb, new Rectangle(tab.X + 8, tab.Y + 6, tab.Width - 16, 1),
                    Color.Black * 0.4f);
                HubKit.TextCentered(sb, _colorNames[i], new Rectangle(tab.X, tab.Y + 24, tab.Width, 20),
                    chosen ? Color.White : Theme.Muted, 0.64f);
                if (chosen) HubKit.Fill(sb, new Rectangle(tab.X + 8, tab.Bottom - 3, tab.Width - 16, 2), Theme.Accent);
            }

            y += 56;

            // Hue, saturation and lightness sliders.
            Vector3 hsl = Main.rgbToHsl(GetColor(_color));
            // Each slider changes one HSL component and rebuilds the color from the other two as
            // read at the start of this frame.
            y = HslSlider(sb, "Hue", x, y, width, hsl.X, v => SetColor(_color, Main.hslToRgb(v, hsl.Y, hsl.Z)));
            y = HslSlider(sb, "Saturation", x, y, width, hsl.Y, v => SetColor(_color, Main.hslToRgb(hsl.X, v, hsl.Z)));
            y = HslSlider(sb, "Lightness", x, y, width, hsl.Z, v => SetColor(_color, Main.hslToRgb(hsl.X, hsl.Y, v)));

            Color now = GetColor(_color);
            // Shows the color as six hex digits, RRGGBB.
            HubKit.Text(sb, _colorNames[_color] + ": #" + now.R.ToString("X2") + now.G.ToString("X2") +
                            now.B.ToString("X2"), x, y + 4, Theme.Muted, 0.72f);
            // Lightness is kept between 0.15 and 0.85 so the random color is never pure black or
            // white.
            if (HubKit.Button(sb, "editor:randomcolor", new Rectangle(area.Right - 150, y, 150, 26),
                "Random color", Theme.Card))
                SetColor(_color, Main.hslToRgb(Main.rand.NextFloat(), Main.rand.NextFloat(),
                    0.15f + Main.rand.NextFloat() * 0.7f));
        }

        /// <summary>A value picker with arrows: left click goes forward, right click goes back.</summary>
        private static int Row(SpriteBatch sb, string label, int x, int y, int w, string value, Action<bool> cycle)
        {
            // Draws the label, a box with both arrows and the value; the callback gets true to
            // step back and false to step forward, and the next row's y is returned.
            HubKit.Text(sb, label, x, y + 7, Color.White, 0.84f);
            // The value box starts 120 pixels in and is at most 260 pixels wide.
            Rectangle box = new Rectangle(x + 120, y, Math.Min(260, w - 120), 30);
            bool hover = HubInput.In(box);
            HubKit.Box(sb, box, Color.Lerp(Theme.Sidebar, Theme.Slot, hover ? 0.6f : 0.3f) * HubPrefs.Opacity);

            HubIcon.Texture("Images/UI/IconPrev").Draw(sb, new Rectangle(box.X + 6, box.Y + 8, 12, 14), Color.White);
            HubIcon.Texture("Images/UI/IconNext").Draw(sb, new Rectangle(box.Right - 18, box.Y + 8, 12, 14),
                Color.White);
            HubKit.TextCentered(sb, value, new Rectangle(box.X + 20, box.Y, box.Width - 40, box.Height),
                Color.White, 0.80f);

            // Both clicks only count while the pointer is inside the box.
            if (hover)
            {
                // HubInput.Hover returning true is taken as the left click; a right click is
                // consumed so no other control under it acts on it.
                if (HubInput.Hover("editor:row:" + label, "Left click: next. Right click: previous."))
                {
                    cycle(false);
                    SoundEngine.PlaySound(SoundID.MenuTick);
                }
                else if (HubInput.RightClicked)
                {
                    cycle(true);
                    SoundEngine.PlaySound(SoundID.MenuTick);
                    HubInput.Consume();
                }
            }

            // Rows are 30 pixels tall with an 8 pixel gap below.
            return y + 38;
        }

        /// <summary>
        /// The slider works in the 0 to 1 range that rgbToHsl gives; the drag state shared through
        /// ClientHub.SliderDrag keeps one slider dragging across frames.
        /// </summary>
        private static int HslSlider(SpriteBatch sb, string label, int x, int y, int w, float value, Action<float> set)
        {
            HubKit.Text(sb, label, x, y + 2, Theme.Muted, 0.74f);
            float? v = HubKit.Slider(sb, "editor:hsl:" + label, new Rectangle(x + 120, y + 2, w - 130, 16),
                value, true, ref ClientHub.SliderDrag, null);
            // A null result means the slider did not move, so the color is left alone and the copy
            // is not marked changed.
            if (v != null) set(v.Value);
            return y + 30;
        }

        private static string ClothesName(int variant)
        {
            string[] names = { "Style 1", "Style 2", "Style 3", "Style 4", "Style 5 (dress)", "Style 6",
                               "Style 7", "Style 8", "Style 9", "Style 10", "Style 11", "Style 12" };
            // Variants outside the 12 named ones fall back to a plain number, e.g. 12 shows as
            // "Style 13".
            return variant >= 0 && variant < names.Length ? names[variant] : "Style " + (variant + 1);
        }

        /// <summary>
        /// Values other than 1, 2 and 3 show as Softcore.
        /// </summary>
        private static string DifficultyName(byte difficulty)
        {
            switch (difficulty)
            {
                case 1: return Language.GetTextValue("UI.Mediumcore");
                case 2: return Language.GetTextValue("UI.Hardcore");
                case 3: return Language.GetTextValue("UI.Creative");
                default: return Language.GetTextValue("UI.Softcore");
            }
        }

        /// <summary>A random hair style, skin, clothes and colors.</summary>
        private static void RandomLook(Player p)
        {
            // Any hair style from 0 to 227.
            p.hair = Main.rand.Next(228);
            // Eye lightness stays between 0.15 and 0.65.
            p.eyeColor = Main.hslToRgb(Main.rand.NextFloat(), Main.rand.NextFloat(), 0.15f + Main.rand.NextFloat() * 0.5f);
            // Next(60, 120) gives 60 to 119, so t runs from 0.60 to 1.19 and is capped at 1; it
            // darkens all three skin channels alike.
            float t = Math.Min(1f, Main.rand.Next(60, 120) * 0.01f);
            // Example: t = 0.8 with rolls 250, 120 and 90 gives a skin of (200, 96, 72).
            p.skinColor = new Color((int)(Main.rand.Next(240, 255) * t), (int)(Main.rand.Next(110, 140) * t), (int)(Main.rand.Next(75, 110) * t));
            // Hair and clothing share one helper with lightness from 0.15 up to 1.
            p.hairColor = RandomClothColor();
            p.shirtColor = RandomClothColor();
            p.underShirtColor = RandomClothColor();
            p.pantsColor = RandomClothColor();
            p.shoeColor = RandomClothColor();
            // Any skin variant from 0 to PlayerVariantID.Count - 1.
            p.skinVariant = Main.rand.Next(PlayerVariantID.Count);
        }

        /// <summary>
        /// Random hue and saturation; lightness is 0.15 plus up to 0.85.
        /// </summary>
        private static Color RandomClothColor()
        {
            return Main.hslToRgb(Main.rand.NextFloat(), Main.rand.NextFloat(),
                Main.rand.NextFloat() * 0.85f + 0.15f);
        }

        /// <summary>What a character gets when it is created by hand, with the game defaults.</summary>
        private static void StarterItems(Player p)
        {
            // Fills the first three inventory slots with fixed item types by calling SetDefaults
            // on the items already in those slots.
            p.inventory[0].SetDefaults(3507);
            p.inventory[1].SetDefaults(3509);
            p.inventory[2].SetDefaults(3506);
        }


        // ===== Items =============================================================================

        private static void DrawItems(SpriteBatch sb, Rectangle area)
        {
            // Storage pages on the left, the item browser on the right.
            int browserW = Math.Min(432, area.Width * 56 / 100);
            // The slot side gets 56 percent of the width, up to 432 pixels; the browser gets the
            // rest less a 12 pixel gap.
            Rectangle slots = new Rectangle(area.X, area.Y, browserW, area.Height);
            Rectangle browser = new Rectangle(slots.Right + 12, area.Y, area.Right - slots.Right - 12,
                area.Height);

            // Slots are drawn first, so a selection made there this frame is already set when the
            // browser handles a click.
            DrawSlots(sb, slots);
            DrawBrowser(sb, browser);
        }

        /// <summary>
        /// Draws the page buttons, the slot grid of the chosen page and the selected-slot panel
        /// below it.
        /// </summary>
        private static void DrawSlots(SpriteBatch sb, Rectangle area)
        {
            int x = area.X;
            for (int i = 0; i < _storageNames.Length; i++)
            {
                Rectangle tab = new Rectangle(x, area.Y, 34, 30);
                bool chosen = _storage == i;
                if (HubKit.IconButton(sb, "editor:storage" + i, tab, HubIcon.Item(_storageIcons[i]),
                        _storageNames[i], chosen)) { _storage = i; _slotArray = null; _slot = -1; }
                x = tab.Right + 4;
            }

            // The page title sits to the right of the last page button.
            HubKit.Text(sb, _storageNames[_storage], x + 6, area.Y + 7, Color.White, 0.82f);

            int y = area.Y + 40;
            // Ten cells with 2 pixel gaps make 18 pixels of gaps; e.g. a 400 pixel area gives (400
            // - 18) / 10 = 38 pixel cells.
            int size = Math.Min(40, (area.Width - 18) / 10);
            // The game's slots are 52 pixels; scale them to the cell size.
            float oldScale = Main.inventoryScale;
            // Main.inventoryScale is game-wide state read by ItemSlot.Draw; it is set for this
            // grid and restored after the switch.
            Main.inventoryScale = size / 52f;

            switch (_storage)
            {
                case 0:
                    // Slots 0 to 49 of the inventory, five rows of ten.
                    y = SlotRows(sb, _p.inventory, ItemSlot.Context.InventoryItem, 0, 50, area.X, y, size, "Inventory");
                    // Slots 50 to 53 hold coins; sameRow makes the call return the row's own y
                    // advanced by one cell, so the ammo call can step back onto it.
                    y = SlotRows(sb, _p.inventory, ItemSlot.Context.InventoryCoin, 50, 4, area.X, y, size, null, true);
                    // Ammo goes on the same row as the coins.
                    y = SlotRows(sb, _p.inventory, ItemSlot.Context.InventoryAmmo, 54, 4, area.X + 5 * (size + 2),
                        y - (size + 2), size, null);
                    break;

                // The equipment page shows armor slots 0 to 9, vanity slots 10 to 19, the ten
                // dyes, and the five misc equips with their five dyes side by side.
                case 1:
                    y = SlotRows(sb, _p.armor, ItemSlot.Context.EquipArmor, 0, 10, area.X, y, size,
                        "Armor & accessories");
                    y = SlotRows(sb, _p.armor, ItemSlot.Context.EquipArmorVanity, 10, 10, area.X, y, size, "Vanity");
                    y = SlotRows(sb, _p.dye, ItemSlot.Context.EquipDye, 0, 10, area.X, y, size, "Dyes");
                    y = SlotRows(sb, _p.miscEquips, ItemSlot.Context.EquipGrapple, 0, 5, area.X, y, size,
                        "Pet, light, cart, mount, hook", true);
                    // Stepping y back by one cell height and x right by five cells puts the misc
                    // dyes on the row of the misc equips.
                    y = SlotRows(sb, _p.miscDyes, ItemSlot.Context.EquipDye, 0, 5, area.X + 5 * (size + 2),
                        y - (size + 2), size, null);
                    break;

                default:
                    // Pages 2, 3 and 4 pick bank, bank2 and bank3; any other page, which in
                    // practice is 5, picks bank4.
                    Item[] pig = _storage == 2 ? _p.bank.item
                        : _storage == 3 ? _p.bank2.item
                        : _storage == 4 ? _p.bank3.item
                        : _p.bank4.item;
                    // Bank pages show 40 slots as four rows of ten.
                    y = SlotRows(sb, pig, ItemSlot.Context.BankItem, 0, 40, area.X, y, size, null);
                    break;
            }

            // Put back before anything else draws item slots at the game's normal scale.
            Main.inventoryScale = oldScale;
            y += 8;
            // The selected-slot panel fills what is left below the grid.
            DrawSelected(sb, new Rectangle(area.X, y, area.Width, area.Bottom - y));
        }

        /// <summary>Ten slots per row; the caller gets back the y of where to continue.</summary>
        private static int SlotRows(SpriteBatch sb, Item[] items, int context, int first, int count,
            int x, int y, int size, string label, bool sameRow = false)
        {
            // An optional label line takes 16 pixels above the cells.
            if (label != null)
            {
                HubKit.Text(sb, label, x, y, Theme.Muted, 0.66f);
                y += 16;
            }

            for (int i = 0; i < count; i++)
            {
                int index = first + i;
                // Stops early when the array is shorter than first + count.
                if (index >= items.Length) break;

                // Cell i sits at column i % 10 and row i / 10; e.g. i = 23 is column 3 of the
                // third row.
                Rectangle cell = new Rectangle(x + i % 10 * (size + 2), y + i / 10 * (size + 2), size, size);
                // The highlight needs both the same array reference and the same index.
                bool chosen = _slotArray == items && _slot == index;
                ItemSlot.Draw(sb, items, context, index, new Vector2(cell.X, cell.Y));
                if (chosen)
                {
                    HubKit.Fill(sb, new Rectangle(cell.X, cell.Y, cell.Width, 2), Theme.Accent);
                    HubKit.Fill(sb, new Rectangle(cell.X, cell.Bottom - 2, cell.Width, 2), Theme.Accent);
                    HubKit.Fill(sb, new Rectangle(cell.X, cell.Y, 2, cell.Height), Theme.Accent);
                    HubKit.Fill(sb, new Rectangle(cell.Right - 2, cell.Y, 2, cell.Height), Theme.Accent);
                }

                if (HubInput.In(cell))
                {
                    Item item = items[index];
                    string text = item == null || item.IsAir
                        ? "Empty: click to choose it, then pick an item on the right."
                        : item.AffixName() + (item.stack > 1 ? " (" + item.stack + ")" : "") +
                          "\nRight click: empty the slot";
                    // HubInput.Hover returning true is taken as the left click; it selects the
                    // slot and records its array, index and context.
                    if (HubInput.Hover("editor:slot:" + context + ":" + index, text))
                    {
                        _slotArray = items;
                        _slot = index;
                        _slotContext = context;
                        SoundEngine.PlaySound(SoundID.MenuTick);
                    }
                    else if (HubInput.RightClicked)
                    {
                        // A right click puts a new empty Item in the slot and consumes the click.
                        items[index] = new Item();
                        Changed();
                        SoundEngine.PlaySound(SoundID.MenuClose);
                        HubInput.Consume();
                    }
                }
            }

            // Rows round up; e.g. a count of 4 gives one row and 50 gives five.
            int rows = (count + 9) / 10;
            int bottom = y + rows * (size + 2);
            // With sameRow the y after one cell is returned with no extra gap; otherwise the
            // bottom of the last row plus 4 pixels.
            return sameRow ? y + size + 2 : bottom + 4;
        }

        /// <summary>The chosen slot under the pages: its item, the stack, the prefix and a button to empty it.</summary>
        private static void DrawSelected(SpriteBatch sb, Rectangle r)
        {
            // Too short a space draws nothing at all.
            if (r.Height < 60) return;

            HubKit.Box(sb, r, Theme.Card * HubPrefs.Opacity);
            // No valid selection shows only the help text.
            if (_slotArray == null || _slot < 0 || _slot >= _slotArray.Length)
            {
                HubKit.Text(sb, "Click a slot, then pick an item on the right.", r.X + 12, r.Y + 12, Theme.Muted,
                    0.76f, r.Width - 24);
                HubKit.Text(sb, "Right click a slot to empty it. Shift + click an item: full stack.", r.X + 12,
                    r.Y + 34, Theme.Muted * 0.8f, 0.7f, r.Width - 24);
                return;
            }

            // A null slot is shown as an empty item.
            Item item = _slotArray[_slot] ?? new Item();
            Rectangle icon = new Rectangle(r.X + 10, r.Y + 10, 44, 44);
            HubKit.Slot(sb, icon, Theme.Slot);
            if (!item.IsAir)
                HubIcon.Item(item.type).Draw(sb, new Rectangle(icon.X + 6, icon.Y + 6, 32, 32), Color.White, 2f);

            HubKit.Text(sb, item.IsAir ? "Empty slot" : item.AffixName(), icon.Right + 10, r.Y + 12,
                item.IsAir ? Theme.Muted : Color.White, 0.84f, r.Width - 80);
            if (item.IsAir) return;

            HubKit.Text(sb, "ID " + item.type + (item.maxStack > 1 ? "  ·  stack up to " + item.maxStack : ""),
                icon.Right + 10, r.Y + 34, Theme.Muted, 0.68f);

            int y = r.Y + 62;
            int x = r.X + 10;
            // The stack controls appear only for items that can stack.
            if (item.maxStack > 1)
            {
                HubKit.Text(sb, "Stack " + item.stack, x, y + 5, Color.White, 0.78f);
                x += 90;
                if (HubKit.Button(sb, "editor:stack-", new Rectangle(x, y, 30, 26), "-", Theme.Slot, "Shift: -10"))
                {
                    // Left Shift steps by 10, and the stack never falls below 1; e.g. 5 minus 10
                    // gives 1.
                    item.stack = Math.Max(1, item.stack - (Main.keyState.IsKeyDown(Keys.LeftShift) ? 10 : 1));
                    Changed();
                }

                if (HubKit.Button(sb, "editor:stack+", new Rectangle(x + 34, y, 30, 26), "+", Theme.Slot,
                        "Shift: +10"))
                {
                    // The stack is capped at maxStack; e.g. 995 plus 10 with a maxStack of 999
                    // gives 999.
                    item.stack = Math.Min(item.maxStack,
                        item.stack + (Main.keyState.IsKeyDown(Keys.LeftShift) ? 10 : 1));
                    Changed();
                }

                if (HubKit.Button(sb, "editor:stackmax", new Rectangle(x + 68, y, 50, 26), "Max", Theme.Slot))
                {
                    item.stack = item.maxStack;
                    Changed();
                }

                y += 32;
                x = r.X + 10;
            }

            // Prefixes only for single items that can take one.
            if (item.maxStack == 1 && (item.damage > 0 || item.accessory || item.defense > 0))
            {
                HubKit.Text(sb, "Prefix", x, y + 5, Color.White, 0.78f);
                // The prefix box starts 90 pixels in and is at most 220 pixels wide.
                Rectangle box = new Rectangle(x + 90, y, Math.Min(220, r.Width - 110), 26);
                bool hover = HubInput.In(box);
                HubKit.Box(sb, box, Color.Lerp(Theme.Sidebar, Theme.Slot, hover ? 0.6f : 0.3f));
                // Prefix 0 shows as None.
                string prefixName = item.prefix > 0 ? Lang.prefix[item.prefix].Value : "None";
                HubIcon.Texture("Images/UI/IconPrev").Draw(sb, new Rectangle(box.X + 5, box.Y + 6, 12, 14),
                    Color.White);
                HubIcon.Texture("Images/UI/IconNext").Draw(sb, new Rectangle(box.Right - 17, box.Y + 6, 12, 14),
                    Color.White);
                HubKit.TextCentered(sb, prefixName, new Rectangle(box.X + 18, box.Y, box.Width - 36, box.Height),
                    Color.White, 0.76f);

                if (hover)
                {
                    if (HubInput.Hover("editor:prefix", "Left click: next prefix. Right click: previous."))
                    {
                        CyclePrefix(item, 1);
                    }
                    else if (HubInput.RightClicked)
                    {
                        CyclePrefix(item, -1);
                        HubInput.Consume();
                    }
                }

                y += 32;
            }

            // The button is held at least 34 pixels above the panel's bottom edge so it stays
            // inside the box.
            if (HubKit.Button(sb, "editor:clear", new Rectangle(r.X + 10, Math.Min(y, r.Bottom - 34), 110, 26),
                    "Empty slot", Theme.Danger * 0.6f))
            {
                _slotArray[_slot] = new Item();
                Changed();
            }
        }

        /// <summary>Steps to the next prefix the item can take (0 is no prefix), keeping its stack.</summary>
        private static void CyclePrefix(Item item, int step)
        {
            // Tries prefixes one step at a time from the current one, wrapping round
            // PrefixID.Count, and takes the first the item accepts; 0 is always accepted. If none
            // matches within one full turn, the item stays as it is.
            int current = item.prefix;
            for (int i = 1; i < PrefixID.Count; i++)
            {
                // The double modulo keeps a negative step in range; e.g. current 0 with step -1
                // gives Count - 1 on the first try.
                int prefix = ((current + step * i) % PrefixID.Count + PrefixID.Count) % PrefixID.Count;
                Item fresh = new Item();
                fresh.SetDefaults(item.type);
                // A fresh item of the same type is tried each time and kept only when its prefix
                // came out as the one asked for.
                if (prefix == 0 || (fresh.Prefix(prefix) && fresh.prefix == prefix))
                {
                    // The fresh item takes the old item's place, so the prefix change goes through
                    // the same path as any other replacement.
                    ReplaceSelected(fresh, item.stack);
                    return;
                }
            }
        }

        private static void ReplaceSelected(Item item, int stack)
        {
            // The stack carried over is held between 1 and the new item's maxStack.
            item.stack = Math.Max(1, Math.Min(stack, item.maxStack));
            _slotArray[_slot] = item;
            Changed();
            SoundEngine.PlaySound(SoundID.MenuTick);
        }

        /// <summary>Search, category chips and a scrolling grid of every item; a click puts it in the chosen slot.</summary>
        private static void DrawBrowser(SpriteBatch sb, Rectangle area)
        {
            // Draws the search field, the category chips, the Full stacks switch with the match
            // count, and then only the visible rows of the item grid inside a clip rectangle.
            HubKit.Box(sb, area, Theme.Sidebar * (HubPrefs.Opacity * 0.8f));
            Rectangle inner = new Rectangle(area.X + 8, area.Y + 8, area.Width - 16, area.Height - 16);
            // The search text is kept to 40 characters.
            _itemSearch = HubKit.Field(sb, "editor:itemsearch", new Rectangle(inner.X, inner.Y, inner.Width, 30),
                _itemSearch, "Search items (name or ID)...", 40, HubIcon.Texture("Images/UI/Cursor_2"));

            // Category chips, wrapping when they do not fit.
            int y = inner.Y + 36;
            int x = inner.X;
            for (int i = 0; i < _categories.Length; i++)
            {
                float chipW = HubKit.Measure(_categories[i], 0.66f) + 16f;
                if (x + chipW > inner.Right)
                {
                    x = inner.X;
                    y += 24;
                }

                Rectangle chip = new Rectangle(x, y, (int)chipW, 20);
                bool chosen = _category == i;
                bool hover = HubInput.In(chip);
                HubKit.Box(sb, chip, chosen ? Theme.Slot : hover ? Theme.CardHover : Theme.Card);
                HubKit.TextCentered(sb, _categories[i], chip, chosen ? Color.White : Theme.Muted, 0.66f);
                // Picking a different category scrolls the grid back to the top.
                if (hover && HubInput.Hover("editor:cat" + i, null) && !chosen)
                {
                    _category = i;
                    _browserScroll = 0f;
                }

                x = chip.Right + 4;
            }

            y += 26;
            Rectangle toggle = new Rectangle(inner.X, y, 150, 18);
            // The switch is drawn highlighted when the pointer is anywhere over the 150 pixel
            // toggle strip, not just the switch itself.
            HubKit.Switch(sb, "editor:maxstack", new Rectangle(inner.X, y, 36, 18), _maxStacks, HubInput.In(toggle));
            HubKit.Text(sb, "Full stacks", inner.X + 42, y + 1, Theme.Muted, 0.68f);
            // A click anywhere on the strip flips the setting.
            if (HubInput.In(toggle) && HubInput.Hover("editor:maxstacktoggle",
                    "New items come as a full stack (Shift + click does it once)."))
                _maxStacks = !_maxStacks;

            // Gives the cached list while category and search are unchanged.
            List<int> list = Filtered();
            string countText = list.Count + " items";
            HubKit.Text(sb, countText, inner.Right - HubKit.Measure(countText, 0.66f), y + 1, Theme.Muted * 0.8f,
                0.66f);
            y += 24;

            Rectangle grid = new Rectangle(inner.X, y, inner.Width - 14, inner.Bottom - y);
            int cell = 40;
            // Cells are 40 pixels with 4 pixel gaps; e.g. a 396 pixel grid gives (396 + 4) / 44 =
            // 9 columns, never fewer than 1.
            int columns = Math.Max(1, (grid.Width + 4) / (cell + 4));
            // Rows round up; e.g. 100 items in 9 columns give 12 rows.
            int rows = (list.Count + columns - 1) / columns;
            // The full content height is rows times 44, e.g. 12 rows give 528 pixels.
            float content = rows * (cell + 4);

            if (HubInput.Wheel != 0 && HubInput.In(grid))
            {
                // The wheel is consumed here so nothing else under the pointer scrolls as well.
                _browserScroll -= HubInput.Wheel / 2f;
                HubInput.Wheel = 0;
            }

            // Scrolling stops at the last row; content shorter than the grid pins it at 0.
            _browserScroll = MathHelper.Clamp(_browserScroll, 0f, Math.Max(0f, content - grid.Height));
            // The scrollbar sits in the 14 pixels left free on the right of the grid and may set a
            // new offset.
            _browserScroll = HubKit.Scrollbar(sb, "editor:browserbar",
                new Rectangle(grid.Right + 4, grid.Y + 6, 10, grid.Height - 12), _browserScroll, content,
                grid.Height, ref _browserDrag, ref _browserDragFrom);

            // Clipping hides the cells cut by the top and bottom edges.
            HubInput.BeginClip(sb, grid);
            // Only the rows in view are drawn.
            int firstRow = (int)(_browserScroll / (cell + 4));
            // One extra row covers a row cut in half at the bottom, and the last index is capped
            // at the final row.
            int lastRow = Math.Min(rows - 1, firstRow + grid.Height / (cell + 4) + 1);
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int col = 0; col < columns; col++)
                {
                    int index = row * columns + col;
                    if (index >= list.Count) break;

                    int type = list[index];
                    Rectangle slot = new Rectangle(grid.X + col * (cell + 4),
                        grid.Y + row * (cell + 4) - (int)_browserScroll, cell, cell);
                    bool hover = HubInput.In(slot);
                    HubKit.Slot(sb, slot, (hover ? Theme.CardHover : Theme.Slot) * 0.95f);
                    HubIcon.Item(type).Draw(sb, new Rectangle(slot.X + 6, slot.Y + 6, cell - 12, cell - 12),
                        Color.White, 1.5f);
                    // HubInput.Hover returning true is taken as the click that puts this item in
                    // the selected slot.
                    if (hover && HubInput.Hover("editor:item:" + type,
                            Lang.GetItemNameValue(type) + "  (ID " + type + ")"))
                        PutItem(type);
                }
            }

            HubInput.EndClip(sb);
        }

        /// <summary>Puts the item in the chosen slot (a full stack with Shift or with Full stacks on), then moves
        /// the choice to the next empty slot.</summary>
        private static void PutItem(int type)
        {
            // With no valid selection the item goes nowhere and a chat notice explains what to do.
            if (_slotArray == null || _slot < 0 || _slot >= _slotArray.Length)
            {
                ClientChat.Notice("Click a slot on the left first.");
                return;
            }

            // A new Item each time, so no two slots ever share one object.
            Item mine = new Item();
            mine.SetDefaults(type);
            // Either Shift key counts here, unlike the stack buttons, which only check Left Shift.
            bool full = _maxStacks || Main.keyState.IsKeyDown(Keys.LeftShift) ||
                        Main.keyState.IsKeyDown(Keys.RightShift);
            // Items with a maxStack of 1 get 1 either way.
            mine.stack = full ? mine.maxStack : 1;
            _slotArray[_slot] = mine;
            Changed();
            SoundEngine.PlaySound(SoundID.Grab);
            // Moves the selection to the next empty slot after this one, so clicks in a row fill a
            // run of slots; with none left the selection stays where it is.
            for (int i = _slot + 1; i < _slotArray.Length; i++)
                if (_slotArray[i] == null || _slotArray[i].IsAir)
                {
                    // In the main inventory the selection does not move into slot 50 or past it,
                    // so the coin and ammo slots are never picked on their own.
                    if (_slotArray == _p.inventory && i >= 50) break;
                    _slot = i;
                    return;
                }
        }

        /// <summary>
        /// The list handed out by Filtered; it is reused until the key changes.
        /// </summary>
        private static List<int> _filtered = new List<int>();

        /// <summary>Every item of the game that is not deprecated, filtered by name/ID and by category.</summary>
        private static List<int> Filtered()
        {
            // Types run from 1 to ItemID.Count - 1; deprecated types and types with no sample item
            // are left out.
            if (_allItems == null)
            {
                _allItems = new List<int>();
                for (int i = 1; i < ItemID.Count; i++)
                    if (!ItemID.Sets.Deprecated[i] && ContentSamples.ItemsByType.ContainsKey(i))
                        _allItems.Add(i);
            }

            // Filtering thousands of items every frame is costly; compute only when the text or the category
            // changes.
            string search = (_itemSearch ?? "").Trim();
            // Example: category 2 with search "pick" gives the key "2|pick"; the search is
            // trimmed, so surrounding spaces do not start a new filter run.
            string key = _category + "|" + search;
            // A null _filterKey never matches, so the first call always computes.
            if (key == _filterKey) return _filtered;
            _filterKey = key;
            int id;
            // A search that parses as a whole number matches only that exact ID, not names that
            // contain the digits.
            bool byId = int.TryParse(search, out id);
            // Name matching is a case-insensitive substring test on the display name; an empty
            // search keeps every item in the category.
            _filtered = _allItems.Where(type => InCategory(ContentSamples.ItemsByType[type], _category) &&
                                                 (search.Length == 0 || (byId
                                                     ? type == id
                                                     : Lang.GetItemNameValue(type).IndexOf(search,
                                                         StringComparison.OrdinalIgnoreCase) >= 0)))
                .ToList();
            return _filtered;
        }

        /// <summary>
        /// Sorts an item sample into the nine categories; an item can fit more than one, and Other
        /// takes only items that fit none.
        /// </summary>
        private static bool InCategory(Item item, int category)
        {
            // Fishing poles count as tools next to picks, axes and hammers.
            bool tool = item.pick > 0 || item.axe > 0 || item.hammer > 0 || item.fishingPole > 0;
            // Armor is anything with a head, body or leg slot that is not vanity; vanity items
            // have their own category.
            bool armor = (item.headSlot >= 0 || item.bodySlot >= 0 || item.legSlot >= 0) && !item.vanity;
            bool block = item.createTile >= 0 || item.createWall >= 0;
            bool potion = item.consumable && (item.healLife > 0 || item.healMana > 0 || item.buffType > 0) &&
                          item.damage <= 0;
            // Items with notAmmo set are not counted as ammo even with an ammo value.
            bool ammo = item.ammo > 0 && !item.notAmmo;
            // Damage alone is not enough: tools, ammo and accessories with damage stay out of
            // Weapons.
            bool weapon = item.damage > 0 && !tool && !ammo && !item.accessory;
            switch (category)
            {
                case 1: return weapon;
                case 2: return tool;
                case 3: return armor;
                case 4: return item.vanity;
                case 5: return item.accessory;
                // Blocks that are also weapons or tools are left out of Blocks.
                case 6: return block && !weapon && !tool;
                case 7: return potion;
                case 8: return ammo;
                // The tests match those of the other cases, so Other is never shown for an item
                // another category would show.
                case 9: return !weapon && !tool && !armor && !item.vanity && !item.accessory && !block && !potion &&
                               !ammo;
                default: return true; // All
            }
        }


        // ===== Stats ==============================================================================

        private static void DrawStats(SpriteBatch sb, Rectangle area)
        {
            // Draws the two stat sliders and then the grid of upgrade switches; each switch writes
            // the player flag through its setter and marks the copy changed.
            int x = area.X;
            // The sliders take at most 560 pixels.
            int width = Math.Min(560, area.Width);
            int y = area.Y;
            HubKit.Text(sb, "Life and mana", x, y, Theme.Accent, 0.88f);
            y += 30;
            // Max life runs from 100 to 600 in steps of 20.
            y = StatSlider(sb, "Max life", x, y, width, _p.statLifeMax, 100, 600, 20, v =>
            {
                _p.statLifeMax = v;
                // Current life is kept between 1 and the new maximum; e.g. 500 life with a new
                // maximum of 300 drops to 300.
                _p.statLife = Math.Min(Math.Max(_p.statLife, 1), v);
            });
            y = StatSlider(sb, "Max mana", x, y, width, _p.statManaMax, 20, 400, 20, v =>
            {
                _p.statManaMax = v;
                // Current mana is cut to the new maximum, never raised.
                _p.statMana = Math.Min(_p.statMana, v);
            });

            y += 10;
            HubKit.Text(sb, "Permanent upgrades", x, y, Theme.Accent, 0.88f);
            y += 30;
            (string, int, Func<bool>, Action<bool>)[] upgrades =
            {
                ("Demon Heart (extra accessory slot)", 3335, () => _p.extraAccessory,
                    v => _p.extraAccessory = v),
                ("Vital Crystal", 5337, () => _p.usedAegisCrystal, v => _p.usedAegisCrystal = v),
                ("Aegis Fruit", 5338, () => _p.usedAegisFruit, v => _p.usedAegisFruit = v),
                ("Arcane Crystal", 5339, () => _p.usedArcaneCrystal, v => _p.usedArcaneCrystal = v),
                ("Ambrosia", 5342, () => _p.usedAmbrosia, v => _p.usedAmbrosia = v),
                ("Gummy Worm", 5341, () => _p.usedGummyWorm, v => _p.usedGummyWorm = v),
                ("Galaxy Pearl", 5340, () => _p.usedGalaxyPearl, v => _p.usedGalaxyPearl = v),
                ("Artisan Loaf", 5326, () => _p.ateArtisanBread, v => _p.ateArtisanBread = v),
                ("Torch God's Favor", 5043, () => _p.unlockedBiomeTorches,
                    v => _p.unlockedBiomeTorches = v),
                ("Minecart Upgrade Kit", 5289, () => _p.unlockedSuperCart,
                    v => _p.unlockedSuperCart = v),
            };

            // Two columns when there is room, one otherwise.
            int columns = area.Width >= 640 ? 2 : 1;
            // Columns share the width after 8 pixel gaps; e.g. 800 pixels in two columns give 396
            // each.
            int w = (area.Width - 8 * (columns - 1)) / columns;
            for (int i = 0; i < upgrades.Length; i++)
            {
                (string label, int icon, Func<bool> get, Action<bool> set) = upgrades[i];
                // Upgrade i sits at column i % columns and row i / columns, 46 pixels apart.
                Rectangle row = new Rectangle(x + i % columns * (w + 8), y + i / columns * 46, w, 40);
                bool on = get();
                bool hover = HubInput.In(row);
                HubKit.Box(sb, row, Color.Lerp(Theme.Card, Theme.CardHover, hover ? 0.6f : 0f) * HubPrefs.Opacity);
                HubIcon.Item(icon).Draw(sb, new Rectangle(row.X + 8, row.Y + 6, 28, 28), Color.White, 2f);
                HubKit.Text(sb, label, row.X + 44, row.Y + 11, Color.White, 0.78f, row.Width - 110);
                HubKit.Switch(sb, "editor:up" + i, new Rectangle(row.Right - 54, row.Y + 9, 44, 22), on, hover);
                // HubInput.Hover returning true is taken as the click that flips the flag read
                // just above.
                if (hover && HubInput.Hover("editor:upgrade" + i, null))
                {
                    set(!on);
                    Changed();
                    // The sound follows the old state: switching off plays the close sound,
                    // switching on the open sound.
                    SoundEngine.PlaySound(on ? SoundID.MenuClose : SoundID.MenuOpen);
                }
            }
        }

        /// <summary>
        /// Maps an integer stat between min and max onto a 0 to 1 slider and back, snapped to whole
        /// steps; the next row's y is returned.
        /// </summary>
        private static int StatSlider(SpriteBatch sb, string label, int x, int y, int w, int value, int min, int max,
            int step, Action<int> set)
        {
            HubKit.Text(sb, label, x, y + 2, Color.White, 0.8f);
            HubKit.Text(sb, value.ToString(), x + w - HubKit.Measure(value.ToString(), 0.8f), y + 2, Theme.Accent,
                0.8f);
            // Example: max life 340 in 100 to 600 shows at (340 - 100) / 500 = 0.48.
            float? v = HubKit.Slider(sb, "editor:stat:" + label, new Rectangle(x + 120, y + 4, w - 180, 16),
                (float)(value - min) / (max - min), true, ref ClientHub.SliderDrag, null);
            if (v != null)
            {
                // Example: a slider at 0.52 for life gives 0.52 × 500 / 20 = 13 steps, so 100 + 13
                // × 20 = 360.
                int nv = min + ((int)Math.Round(v.Value * (max - min) / step)) * step;
                // A move within the same step changes nothing and leaves the dirty flag alone.
                if (nv != value)
                {
                    set(nv);
                    Changed();
                }
            }

            // Stat rows are 34 pixels apart.
            return y + 34;
        }
    }
}
