/*
 * Draws the detail page for one player slot in the hub: a header row, then a side column (portrait
 * over the biome, life and mana bars, facts, warnings and action buttons) beside an item column
 * (storage tabs, inventory grid, equipment and buffs). Open and Close pick the slot; Draw then
 * lays out each part top to bottom, and each helper returns a height or the next y. Draw calls
 * InventoryViewer.CloneFromIndex first, so every part of a frame reads the same refreshed View.
 * While drawing, DrawSlot and DrawBuffs only record what the cursor is over. DrawHoverTooltip must
 * be called after Draw to show that tooltip above everything and clear the record. Static fields
 * carry the layout slot size, the hover record, two-click arm timers and the open command editor
 * between frames.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using IxbeLia.Menu;
using IxbeLia.Networking;
using IxbeLia.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.Localization;
using Terraria.UI;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The detailed view of one player: their look against their biome, their
    /// stats, their items and what you can do to them.
    /// </summary>
    internal static class HubPlayerView
    {
        /// <summary>
        /// Item ids drawn as the statue icon for the three client kinds that DrawHeader and
        /// DrawSide tell apart; client kind 1 uses this one.
        /// </summary>
        private const int OwnClientStatue = 2720;
        private const int TerraAngelStatue = 2731;
        private const int ZModStatue = 2737;

        /// <summary>
        /// Written by DrawSlot while the grid is drawn and read, then cleared, by DrawHoverTooltip.
        /// If several slots report a hover in one frame, the last one wins.
        /// </summary>
        private static Item[] _hoverItems;
        private static int _hoverContext, _hoverIndex;
        private static bool _hoverArmor;
        /// <summary>
        /// Null, "ban" or "custom". DrawChatActions uses it to decide which editor fields to show
        /// and which pencil to highlight.
        /// </summary>
        private static string _editing;
        /// <summary>
        /// Deadlines on the Main.timeForVisualEffects clock. While the clock is below one, its
        /// button is armed. The first click sets it to clock + 150; the confirming click sets it to
        /// 0.
        /// </summary>
        private static double _banArmedUntil, _saveArmedUntil;
        /// <summary>
        /// Top of the equipment row being drawn. EquipRow and the misc row in DrawEquipment set it,
        /// and DrawEquip adds its dy to it, so it must be set before any DrawEquip call of that
        /// row.
        /// </summary>
        private static int _rowY;
        private static HubTheme Theme
        {
            get { return HubTheme.Current; }
        }

        /// <summary>
        /// The slot being shown, read from InventoryViewer.TargetPlayer. Open keeps it and Target
        /// in step.
        /// </summary>
        private static int Index
        {
            get { return InventoryViewer.TargetPlayer; }
        }

        /// <summary>
        /// The live entry in Main.player. Used for online state, client kind, warnings, buffs, bank
        /// storage and position.
        /// </summary>
        private static Player Owner
        {
            get { return Main.player[Index]; }
        }

        /// <summary>
        /// The player object the viewer holds, refreshed by CloneFromIndex at the start of Draw and
        /// after a loadout preview. Look, stats, equipment and the previewed loadout are read from
        /// here.
        /// </summary>
        private static Player View
        {
            get { return InventoryViewer.OurPlayer; }
        }

        /// <summary>
        /// Does nothing while ServerModes.BlocksTool() is true. Otherwise the index is clamped into
        /// 0..254, so 300 opens slot 254 and -5 opens slot 0.
        /// </summary>
        public static void Open(int index)
        {
            if (ServerModes.BlocksTool())
            {
                return;
            }
            Target = Utils.Clamp(index, 0, 254);
            InventoryViewer.Select(Target);
            HubInput.Sound(SoundID.MenuOpen);
        }

        public static void Close()
        {
            // Open never resets TemporaryLoadoutIndex, so clearing it here is what makes the next
            // opened player start on their worn loadout.
            Target = -1;
            InventoryViewer.TemporaryLoadoutIndex = -1; // back to their real loadout
            HubInput.Sound(SoundID.MenuClose);
        }

        // ----- views -----------------------------------------------------------

        /// <summary>The next or previous slot that holds a player.</summary>
        private static void Step(int direction)
        {
            int index = Index;
            // Tries at most 255 slots, wrapping both ways: from 0 with direction -1 the first
            // candidate is (0 - 1 + 255) % 255 = 254. It stops at the first non-null entry that is
            // active or still carries a name, so offline players with last known data are
            // included. If none qualifies, 255 steps bring the index back to the start, and Open
            // reopens the same player.
            for (int n = 0; n < 255; n++)
            {
                index = (index + direction + 255) % 255;
                Player candidate = Main.player[index];
                if (candidate != null && (candidate.active || !string.IsNullOrEmpty(candidate.name)))
                {
                    break;
                }
            }
            Open(index);
        }

        /// <summary>The whole view: the header, then the character beside their items.</summary>
        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int start = y;
            // Runs before any drawing so the header, side and items of this frame all read the
            // same View.
            InventoryViewer.CloneFromIndex();
            y += DrawHeader(sb, x, y, width);
            y += 10;
            // Side column width example: width 800 gives 236, width 600 gives max(190, 200) = 200,
            // and width 500 gives max(190, 166) = 190.
            int sideWidth = width >= 720 ? 236 : Math.Max(190, width / 3);
            int sideHeight = DrawSide(sb, x, y, sideWidth);
            // The items column takes what is left after a 14 px gap. With width 600 it starts at x
            // + 214 and is 386 wide.
            int itemsX = x + sideWidth + 14;
            int itemsWidth = width - sideWidth - 14;
            // DrawItems overwrites Main.inventoryScale and ItemSlot.BellatroDrawPlayer for its own
            // grid. These copies are what the finally block below puts back.
            float oldScale = Main.inventoryScale;
            Color oldBack = Main.inventoryBack;
            Player oldDrawPlayer = ItemSlot.BellatroDrawPlayer;
            int itemsHeight;
            // The finally puts the game's global inventory scale, slot back color and
            // BellatroDrawPlayer back even if drawing the items throws, so the game's own inventory
            // never inherits this panel's settings.
            try
            {
                itemsHeight = DrawItems(sb, itemsX, y, itemsWidth);
            }
            finally
            {
                ItemSlot.BellatroDrawPlayer = oldDrawPlayer;
                Main.inventoryScale = oldScale;
                Main.inventoryBack = oldBack;
            }
            // The body is as tall as the taller column, so the returned height is header + 10 +
            // that.
            y += Math.Max(sideHeight, itemsHeight);
            return y - start;
        }

        /// <summary>Draws one of the game's slots and handles its hover.</summary>
        private static void DrawSlot(SpriteBatch sb, Item[] items, int drawContext, int hoverContext, int slot, int x, int y, bool locked = false, bool armor = false)
        {
            // Null arrays, slots past the end and null items are skipped silently, which lets
            // callers loop over fixed counts without checking each array.
            if (items == null || slot >= items.Length || items[slot] == null)
            {
                return;
            }
            // _slot is the square size DrawItems computed for this frame.
            Rectangle box = new Rectangle(x, y, _slot, _slot);
            if (!HubInput.Visible(box))
            {
                return; // frustum cull: the slot and its hover logic don't exist
            }
            // A locked slot is drawn on the gray LockedBack. The global back color is put back
            // right after, so only this one slot is tinted.
            Color oldBack = Main.inventoryBack;
            if (locked)
            {
                Main.inventoryBack = LockedBack;
            }
            ItemSlot.Draw(sb, items, drawContext, slot, new Vector2(x, y));
            Main.inventoryBack = oldBack;
            if (!HubInput.In(box))
            {
                return;
            }
            // Only reached when the cursor is inside the slot. The game's hover handling runs
            // first, and the chat share call depends on the cursor override it leaves behind.
            ItemSlot.OverrideHoverFavoriteAndShift(items, hoverContext, slot);
            if (Main.cursorOverride == 2)
            {
                ItemSlot.LeftClickShareInChat(items[slot]);
            }
            // The hover id carries the hover context and slot, so every slot is distinct. The
            // record below is what DrawHoverTooltip later turns into the item tooltip.
            HubInput.Hover("view:slot:" + hoverContext + ":" + slot);
            _hoverItems = items;
            _hoverContext = hoverContext;
            _hoverIndex = slot;
            _hoverArmor = armor;
        }

        /// <summary>One rank of equipment, under its label.</summary>
        private static int EquipRow(SpriteBatch sb, string label, int x, int y, int step, int labelW, Action<int> draw, bool demonHeart, bool masterSlot)
        {
            // The label sits 15 px above the row. Example: y = 100 with step 32 draws the label at
            // 100, the slots at 115, and returns 151 as the top of the next row.
            HubKit.Text(sb, label, x, y, Theme.Muted, 0.62f);
            y += 15;
            _rowY = y;
            // The callbacks place slot n at x + n * step, so a skipped slot 8 leaves an empty cell
            // rather than pulling slot 9 left.
            for (int n = 0; n < 10; n++)
            {
                if (n == 8 && !demonHeart)
                {
                    continue; // the demon heart slot only when it can be used
                }
                if (n == 9 && !masterSlot)
                {
                    continue; // the Master mode slot doesn't exist outside Master mode
                }
                draw(n);
            }
            return y + step + 4;
        }

        /// <summary>One equipment slot: the game's own slot, plus a toggle for the currently worn rows.</summary>
        private static void DrawEquip(SpriteBatch sb, Item[] items, int context, int slot, bool locked, int x, int dy, bool? hidden)
        {
            // hidden is null for armor, vanity, dye and the three lower misc slots. Those get no
            // visibility tick.
            int y = _rowY + dy;
            DrawSlot(sb, items, context, context, slot, x, y, locked, armor: true);
            if (hidden == null)
            {
                return;
            }
            // The vanilla tick, on what they are hiding.
            Texture2D tick = hidden.Value ? TextureAssets.InventoryTickOff.Value : TextureAssets.InventoryTickOn.Value;
            // The tick is anchored at the slot's top-right corner, overlapping it by 70% of the
            // tick's width, and drawn at 0.8 scale. The hit box below uses the same 0.8 scale so
            // it matches what is drawn.
            Vector2 tickPosition = new Vector2(x + _slot - tick.Width * 0.7f, y - 3);
            sb.Draw(tick, tickPosition, null, Color.White * 0.8f, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            // Hovering the tick only sets a tooltip; this method changes no visibility flag.
            if (HubInput.In(new Rectangle((int)tickPosition.X, (int)tickPosition.Y, (int)(tick.Width * 0.8f), (int)(tick.Height * 0.8f))))
            {
                HubInput.Hover("view:tick:" + context + ":" + slot, Lang.inter[hidden.Value ? 60 : 59].Value);
            }
        }

        // ----- chrome ----------------------------------------------------------

        /// <summary>The header: step through their players, name, and what they are.</summary>
        private static int DrawHeader(SpriteBatch sb, int x, int y, int width)
        {
            // The back, previous and next buttons take fixed spots at x, x + 118 and x + 154. The
            // name area starts at x + 198.
            if (HubKit.Button(sb, "view:back", new Rectangle(x, y, 112, 32), "Players", Theme.Slot, "Back to the list of players", true,
                HubIcon.Texture("Images/UI/IconPrev")))
            {
                Close();
            }
            if (HubKit.IconButton(sb, "view:prev", new Rectangle(x + 118, y, 32, 32), HubIcon.Texture("Images/UI/Bestiary/Button_Back"), "Previous player"))
            {
                Step(-1);
            }
            if (HubKit.IconButton(sb, "view:next", new Rectangle(x + 154, y, 32, 32), HubIcon.Texture("Images/UI/Bestiary/Button_Forward"), "Next player"))
            {
                Step(1);
            }

            Player view = View;
            Player owner = Owner;
            bool active = owner.active;
            bool mine = Index == Main.myPlayer;
            int nameX = x + 198;
            // The client kind is only shown for other players who are online; your own row and
            // offline rows get 0, so no statue is drawn.
            int client = active && !mine ? owner.IxbeLiaKind : 0;
            // Kind 3, 2 and 1 each get their own statue constant; any other value gives 0 and
            // skips the statue.
            int statue = client == 3 ? TerraAngelStatue : client == 2 ? ZModStatue : client == 1 ? OwnClientStatue : 0;
            if (statue > 0)
            {
                Rectangle statueBox = new Rectangle(nameX, y + 2, 22, 28);
                HubIcon.Item(statue).Draw(sb, statueBox, Color.Lerp(Color.White, Color.LightCyan, 0.5f), 1f, 0f);
                if (HubInput.In(statueBox))
                {
                    HubInput.Hover("view:statue", client == 2 ? "zMod user" : client == 1 ? "IxbeLia user" : "TerraAngel user");
                }
                // The name moves 28 px right to clear the 22 px statue plus a gap.
                nameX += 28;
            }
            // An unnamed slot is shown as "Player " plus its index, for example "Player 7".
            string name = string.IsNullOrEmpty(view.name) ? "Player " + Index : view.name;
            // The team color is used only when the player is online and their team indexes into
            // Main.teamColor. Otherwise the name is white, and offline names are drawn dark gray
            // below.
            Color nameColor = active && view.team > 0 && view.team < Main.teamColor.Length ? Main.teamColor[view.team] : Color.White;
            int indexWidth = (int)HubKit.Measure("#" + Index, 0.72f) + 8;
            const float GapAfterName = 10f; // breathing room, so a long name never runs into the badges
            // The room left between the name start and the right-aligned "#index" label, minus 8.
            // Example: x = 0, width = 600, nameX = 198 and indexWidth = 40 leave 354 px.
            float nameWidth = x + width - indexWidth - nameX - 8;
            HubKit.RawText(sb, name, nameX, y + 4, active ? nameColor : Color.DarkGray, 1.05f, nameWidth);
            // Badges follow the width actually drawn (the measured width clipped to nameWidth), so
            // a clipped long name cannot push them past the row.
            float drawnWidth = System.Math.Min(HubKit.Measure(name, 1.05f), nameWidth);
            int badgeX = (int)(nameX + drawnWidth + GapAfterName);
            // Each Badge returns the x for the next one, and a null text leaves x unchanged, so
            // only the states that apply are packed left to right.
            badgeX = Badge(sb, mine ? "You" : null, badgeX, y + 8, Theme.Slot);
            badgeX = Badge(sb, !active ? "Offline" : null, badgeX, y + 8, new Color(90, 90, 100));
            badgeX = Badge(sb, active && owner.joining && !mine ? "Joining" : null, badgeX, y + 8, new Color(120, 110, 60));
            badgeX = Badge(sb, active && owner.wasDetectedInVanish && !mine ? "Vanished" : null, badgeX, y + 8, new Color(110, 110, 120));
            badgeX = Badge(sb, active && owner.hostile ? "PvP" : null, badgeX, y + 8, new Color(160, 60, 60));
            // Shown only while a loadout is being previewed. Index 0 reads the text key
            // "UI.Loadout1".
            Badge(sb, InventoryViewer.TemporaryLoadoutIndex >= 0 ? Language.GetTextValue("UI.Loadout" + (InventoryViewer.TemporaryLoadoutIndex + 1)) : null, badgeX, y + 8, new Color(70, 110, 160));

            HubKit.RawText(sb, "#" + Index, x + width - indexWidth, y + 9, Theme.Muted, 0.72f, 0f);
            // The header is a fixed 34 px tall whatever it drew; Draw adds the 10 px gap.
            return 34;
        }

        /// <summary>A small state badge, and the x to draw the next one after it.</summary>
        private static int Badge(SpriteBatch sb, string text, int x, int y, Color back)
        {
            // A null text means the state does not apply; nothing is drawn and x is returned as it
            // came.
            if (text == null)
            {
                return x;
            }
            // The next badge starts 4 px after this chip's right edge.
            return HubKit.Chip(sb, text, x, y, back, Color.White, 0.62f).Right + 4;
        }

        /// <summary>The character, their stats and facts, their warnings and the actions.</summary>
        private static int DrawSide(SpriteBatch sb, int x, int y, int width)
        {
            int start = y;
            Player view = View;
            Player owner = Owner;
            bool active = owner.active;
            bool mine = Index == Main.myPlayer;
            // The portrait frame is 176 px tall, and the inner box is inset 4 px on every side:
            // width 236 gives a 228 × 168 inner box.
            Rectangle frame = new Rectangle(x, y, width, 176);
            HubKit.Box(sb, frame, Theme.Sidebar * HubPrefs.Opacity);
            Rectangle inner = new Rectangle(frame.X + 4, frame.Y + 4, frame.Width - 8, frame.Height - 8);
            // Offline players get the first map background at 0.45 alpha instead of their own
            // biome.
            DrawBiome(sb, inner, active ? InventoryViewerButtons.BiomeBackground(view) : TextureAssets.MapBGs[0], active ? 1f : 0.45f);
            HubKit.Fill(sb, new Rectangle(inner.X, inner.Bottom - 26, inner.Width, 26), Color.Black * 0.25f);
            if (active && view.team > 0 && view.team < Main.teamColor.Length)
            {
                HubKit.Fill(sb, new Rectangle(inner.X, inner.Y, inner.Width, 3), Main.teamColor[view.team]);
            }
            // The portrait starts 10 px below the inner top, clear of the 3 px team stripe.
            HubKit.Portrait(sb, view, new Rectangle(inner.X, inner.Y + 10, inner.Width, inner.Height - 10), 1.6f, active);
            y = frame.Bottom + 8;
            // Bar labels come from the game's interface strings with any trailing colon trimmed.
            // Each bar is 16 px tall, with 20 and then 24 px advances.
            Bar(sb, new Rectangle(x, y, width, 16), view.statLife, view.statLifeMax2, new Color(220, 60, 70), Lang.inter[0].Value.TrimEnd(':'), HubIcon.Item(ItemID.LifeCrystal));
            y += 20;
            Bar(sb, new Rectangle(x, y, width, 16), view.statMana, view.statManaMax2, new Color(70, 120, 230), Lang.inter[2].Value.TrimEnd(':'), HubIcon.Item(ItemID.ManaCrystal));
            y += 24;

            // The facts are gathered first and drawn afterwards as 22 px rows in the order added:
            // difficulty, then position or offline note, then client kind.
            List<KeyValuePair<HubIcon, string>> facts = new List<KeyValuePair<HubIcon, string>>();
            facts.Add(new KeyValuePair<HubIcon, string>(HubIcon.Item(ItemID.Heart), DifficultyName(view)));
            if (active)
            {
                if (Spectate.IsInsideWorld(owner))
                {
                    // Positions are in tiles, pixels divided by 16: a Bottom of (3200, 6400) reads
                    // "Position: 200, 400". The distance in blocks is added only for other players
                    // and only when a local player exists.
                    string where = Fmt("Position: {0}, {1}", (int)owner.Bottom.X / 16, (int)owner.Bottom.Y / 16);
                    if (!mine && Main.LocalPlayer != null)
                    {
                        where = where + "  ·  " + Fmt("{0} blocks", (int)(Vector2.Distance(Main.LocalPlayer.Center, owner.Center) / 16f));
                    }
                    facts.Add(new KeyValuePair<HubIcon, string>(HubIcon.Item(ItemID.GPS), where));
                }
                else
                {
                    // Used when Spectate.IsInsideWorld reports the player is not inside the world.
                    facts.Add(new KeyValuePair<HubIcon, string>(HubIcon.Item(ItemID.GPS), L10n.T("Position: Unavailable!")));
                }
            }
            else
            {
                facts.Add(new KeyValuePair<HubIcon, string>(HubIcon.Item(ItemID.Tombstone), L10n.T("Offline: their last known data")));
            }
            if (active && !mine)
            {
                // Only other online players with a positive client kind get this fact; kinds other
                // than 1 and 2 fall to the third statue and label.
                int client = owner.IxbeLiaKind;
                if (client > 0)
                {
                    int statue = client == 2 ? ZModStatue : client == 1 ? OwnClientStatue : TerraAngelStatue;
                    string who = client == 2 ? "zMod User" : client == 1 ? "IxbeLia User" : "TerraAngel User";
                    facts.Add(new KeyValuePair<HubIcon, string>(HubIcon.Item(statue), L10n.T(who)));
                }
            }
            foreach (KeyValuePair<HubIcon, string> fact in facts)
            {
                // The icon is 18 px at the row's left, and the text starts 26 px in, clipped to
                // width - 28.
                fact.Key.Draw(sb, new Rectangle(x + 2, y, 18, 18), Color.White, 2f, 0f);
                HubKit.RawText(sb, fact.Value, x + 26, y + 1, Theme.Text, 0.72f, width - 28);
                y += 22;
            }

            // Warning chips are only for other online players, each shown only when its flag on
            // Owner is set.
            if (active && !mine)
            {
                int cx = x;
                int cy = y;
                cx = Flag(sb, owner.isProjectileSpammer ? "Projectile spammer" : null, cx, ref cy, x, width);
                cx = Flag(sb, owner.isParticleSpammer ? "Particle spammer" : null, cx, ref cy, x, width);
                cx = Flag(sb, owner.isSoundSpammer ? "Sound spammer" : null, cx, ref cy, x, width);
                cx = Flag(sb, owner.isNebulaSpammer ? "Nebula spammer" : null, cx, ref cy, x, width);
                // Drawing any chip moves cx off x, so y jumps to 24 px below the last chip row.
                // With no warnings y stays where it was.
                y = cx != x || cy != y ? cy + 24 : y;
            }
            y += 4;
            // DrawActions returns an absolute y, not a height, which is why it is assigned to y
            // here.
            y = DrawActions(sb, x, y, width);
            return y - start;
        }

        /// <summary>A warning, wrapping onto a new line when it leaves the panel.</summary>
        private static int Flag(SpriteBatch sb, string text, int cx, ref int cy, int x, int width)
        {
            if (text == null)
            {
                return cx;
            }
            // The chip width is estimated as text plus 14 px. Wrapping happens only when the chip
            // is not first on its row, so an oversized chip is still drawn at the left. Example:
            // width 236 and cx = x + 150 with w = 100 gives 250 > 236, so the chip moves to x and
            // cy grows by 22.
            float w = HubKit.Measure(text, 0.62f) + 14;
            if (cx > x && cx + w > x + width)
            {
                cx = x;
                cy += 22;
            }
            return HubKit.Chip(sb, text, cx, cy, new Color(150, 60, 60), Color.White, 0.62f).Right + 4;
        }
        /// <summary>Formats through the translation table.</summary>
        private static string Fmt(string format, params object[] args)
        {
            // Passes through to L10n.F, so the format string itself is looked up for translation
            // before the arguments are filled in.
            return L10n.F(format, args);
        }

        // ----- the character ---------------------------------------------------

        /// <summary>
        /// The biome background, cropped to fill the box and anchored at its
        /// bottom. A missing or broken texture falls back to a plain sky color.
        /// </summary>
        private static void DrawBiome(SpriteBatch sb, Rectangle box, Asset<Texture2D> asset, float alpha)
        {
            Texture2D texture = null;
            // A null asset yields a null texture, and any exception thrown while reading Value
            // also ends in the plain fill below.
            try
            {
                texture = asset?.Value;
            }
            catch
            {
                texture = null;
            }
            if (texture == null || texture.Width <= 0 || texture.Height <= 0)
            {
                HubKit.Fill(sb, box, new Color(40, 60, 110));
                return;
            }
            // Crop example for a 228 × 168 box (aspect 1.357) and a 1024 × 768 texture (1.333):
            // the texture is not wider, so the else branch keeps the full width, takes a height of
            // 1024 / 1.357 = 754, and starts at Y = 768 - 754 = 14.
            float aspect = (float)box.Width / box.Height;
            Rectangle source = new Rectangle(0, 0, texture.Width, texture.Height);
            if ((float)texture.Width / texture.Height > aspect)
            {
                source.Width = (int)(texture.Height * aspect); // wider than the panel: the full height, a section of the width
                source.X = (texture.Width - source.Width) / 2;
            }
            else
            {
                source.Height = (int)(texture.Width / aspect); // taller than the panel: the full width, its bottom, which is its own bottom edge
                source.Y = texture.Height - source.Height;
            }
            // The source rectangle is stretched onto the whole box. alpha scales white, so 0.45
            // dims an offline background.
            sb.Draw(texture, box, source, Color.White * alpha);
        }

        /// <summary>A labelled bar, sized the way the game sizes life and mana.</summary>
        private static void Bar(SpriteBatch sb, Rectangle r, int value, int max, Color color, string label, HubIcon icon)
        {
            HubKit.Fill(sb, r, new Color(15, 18, 32) * 0.9f);
            // Example: 300 of 400 life on a 236 px bar fills (236 - 2) × 0.75 = 175 px. A max of 0
            // or less draws an empty bar, and values above max fill it completely.
            float fill = max <= 0 ? 0f : MathHelper.Clamp((float)value / max, 0f, 1f);
            HubKit.Fill(sb, new Rectangle(r.X + 1, r.Y + 1, (int)((r.Width - 2) * fill), r.Height - 2), color * 0.85f);
            // A 4 px light band along the top of the filled part, the same width as the fill.
            HubKit.Fill(sb, new Rectangle(r.X + 1, r.Y + 1, (int)((r.Width - 2) * fill), 4), Color.White * 0.15f);
            icon.Draw(sb, new Rectangle(r.X + 3, r.Y + 1, 14, 14), Color.White, 2f, 0f);
            // The text shows the raw numbers, such as "label  500 / 400", even where the fill was
            // clamped.
            HubKit.RawText(sb, label + "  " + value + " / " + max, r.X + 22, r.Y, Color.White, 0.62f, r.Width - 26);
        }
        private static string DifficultyName(Player p)
        {
            // Difficulty 1, 2 and 3 map to their own text keys; 0 and any other value read as
            // Softcore.
            switch (p.difficulty)
            {
                case 1:
                    return Language.GetTextValue("UI.Mediumcore");
                case 2:
                    return Language.GetTextValue("UI.Hardcore");
                case 3:
                    return Language.GetTextValue("UI.Creative");
                default:
                    return Language.GetTextValue("UI.Softcore");
            }
        }

        /// <summary>What you can do to this player, which is the reason you opened them.</summary>
        private static int DrawActions(SpriteBatch sb, int x, int y, int width)
        {
            Player owner = Owner;
            bool active = owner.active;
            bool mine = Index == Main.myPlayer;
            bool named = !string.IsNullOrEmpty(View.name);
            // Two buttons share a row with a 6 px gap: width 236 gives halves of 115.
            int half = (width - 6) / 2;
            Color slot = Theme.Slot;
            HubKit.Text(sb, "Actions", x, y, Theme.Muted, 0.66f);
            y += 18;
            if (active && !mine)
            {
                bool insideWorld = Spectate.IsInsideWorld(owner);
                // Teleport is enabled only when the player's position is inside the world; the
                // tooltip then says why it is disabled.
                if (HubKit.Button(sb, "view:tp", new Rectangle(x, y, half, 30), "Teleport", slot,
                    insideWorld ? "Teleport to them" : "Their position is not known", insideWorld,
                    HubIcon.Item(ItemID.MagicMirror)))
                {
                    Spectate.TeleportToPlayer(Index);
                    SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
                }
                bool spectating = Spectate.SpectatePlayerTarget == Index;
                Rectangle watchBox = new Rectangle(x + half + 6, y, half, 30);
                // Enabled when the target is inside the world or already being spectated, so a
                // running spectate can always be stopped from here.
                if (HubKit.Button(sb, "view:spec", watchBox, spectating ? "Stop" : "Spectate",
                    spectating ? Color.Lerp(slot, Theme.Accent, 0.5f) : slot,
                    spectating ? "Stop spectating" : "Left click: spectate.\nRight click: spectate and see their inventory in your HUD.",
                    insideWorld || spectating, HubIcon.Item(1299)))
                {
                    SpectateThem();
                }
                // Right click is checked separately from the button's own click. It starts
                // spectating with their inventory shown, and the click is then consumed.
                if (HubInput.In(watchBox) && HubInput.RightClicked)
                {
                    SpectateThem(withInventory: true);
                    HubInput.Consume();
                }
                y += 36;
            }
            else if (Spectate.SpectatePlayerTarget != -1)
            {
                if (HubKit.Button(sb, "view:specstop", new Rectangle(x, y, width, 30), "Stop Spectating", slot,
                    null, true, HubIcon.Item(1299)))
                {
                    Spectate.SpectatePlayerTarget = -1;
                    Spectate.ShowSpectatedInventory = false;
                    SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
                }
                y += 36;
            }
            // Copy Look needs a name, which it passes as the preset name, and is not offered on
            // your own row.
            if (named && !mine)
            {
                if (HubKit.Button(sb, "view:look", new Rectangle(x, y, half, 30), "Copy Look", slot,
                    "Wear their hair, skin and colors (your name stays).\nRestore My Character puts yours back.",
                    true, HubIcon.Item(271)))
                {
                    CharacterPresets.Wear(View, WearParts.Look, View.name);
                }
                y += 36;
            }
            // Shown while a worn look or character is active, whoever's page is open.
            if (CharacterPresets.Wearing)
            {
                if (HubKit.Button(sb, "view:restore", new Rectangle(x, y, width, 30), "Restore My Character", Color.Lerp(slot, Theme.Accent, 0.35f),
                    "Puts your own look, inventory, equipment, life and mana back.", true, HubIcon.Item(ItemID.Mannequin)))
                {
                    CharacterPresets.Restore(fromDisk: false);
                }
                y += 36;
            }
            // Pixel Art and Save need a name but are offered on your own row too.
            if (named)
            {
                Rectangle artBox = new Rectangle(x, y, half, 30);
                if (HubKit.Button(sb, "view:art", artBox, "Pixel Art", slot,
                    "Builds this character out of real blocks and starts a paste.\nOptions: " + CharacterPresets.ArtOptionsText()
                        + "\nRight click: change size. Options are in your own row's window and .pixelart",
                    true, HubIcon.Item(1071)))
                {
                    CharacterPresets.RequestPixelArt(View, View.name);
                    SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
                }
                if (HubInput.In(artBox) && HubInput.RightClicked)
                {
                    // Right click cycles the scale 1 → 2 → 3 → 4 → 1 via ArtScale % 4 + 1.
                    CharacterPresets.ArtScale = CharacterPresets.ArtScale % 4 + 1;
                    SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
                    HubInput.Consume();
                }
                // Example: a first click at clock 1000 arms the button until 1150. A second click
                // before then saves; after that the next click only arms it again.
                bool saveArmed = Main.timeForVisualEffects < _saveArmedUntil;
                if (HubKit.Button(sb, "view:save", new Rectangle(x + half + 6, y, half, 30), saveArmed ? "Click again" : "Save .plr",
                    saveArmed ? Theme.Danger * 0.85f : slot,
                    "Saves a copy of this character to your Players folder.\nNew file name, none of your characters is overwritten.",
                    true, HubIcon.Item(ItemID.Book)))
                {
                    // Two clicks, since each save writes a new file to disk.
                    if (saveArmed)
                    {
                        _saveArmedUntil = 0;
                        SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
                        // The saved copy is taken from Owner, while Pixel Art and Copy Look work
                        // from View.
                        CharacterPresets.SaveCopy(Owner);
                    }
                    else
                    {
                        _saveArmedUntil = Main.timeForVisualEffects + 150;
                    }
                }
                y += 36;
            }
            if (mine)
            {
                // Only your own row has the share toggle; each change is saved to settings at
                // once.
                bool share = PlayerListPanel.ShareMyInfo;
                if (HubKit.Button(sb, "view:share", new Rectangle(x, y, width, 30), share ? "Show Me As IxbeLia: On" : "Show Me As IxbeLia: Off",
                    slot, "Lets other IxbeLia users see that you use IxbeLia (the I statue in their Player List).\nzMod and vanilla clients never see it. Saved in your settings.", true,
                    HubIcon.Item(OwnClientStatue)))
                {
                    PlayerListPanel.ShareMyInfo = !share;
                    ClientSettings.Save();
                    SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
                }
                y += 36;
            }

            y = DrawChatActions(sb, x, y, width);
            return y;
        }

        /// <summary>Game invitations, Heal, Ban and a button of your own.</summary>
        private static int DrawChatActions(SpriteBatch sb, int x, int y, int width)
        {
            Player owner = Owner;
            // Offline players get no chat actions; the y passed in is returned unchanged.
            if (!owner.active)
            {
                return y;
            }
            bool mine = Index == Main.myPlayer;
            string name = owner.name ?? "";
            int half = (width - 6) / 2;
            Color slot = Theme.Slot;

            // Game invitations are offered only to other players whose client kind is 1.
            if (!mine && owner.IxbeLiaKind == 1)
            {
                // While an outgoing invitation to this player exists, every game button is
                // disabled, and the invited game shows "Invited...".
                bool invited = GameLobby.Outgoing != null && GameLobby.Outgoing.To == Index;
                bool canInvite = GameLobby.CanPlay && !GameLobby.InOnlineMatch && !invited;
                List<PipeGame> games = GameLobby.Games;
                // Games share the row with 6 px gaps: width 236 with two games gives (236 - 6) / 2
                // = 115 each.
                int gameWidth = (width - 6 * (games.Count - 1)) / games.Count;
                for (int n = 0; n < games.Count; n++)
                {
                    PipeGame game = games[n];
                    bool pending = invited && ReferenceEquals(GameLobby.Outgoing.Game, game);
                    if (HubKit.Button(sb, "view:game:" + game.Id, new Rectangle(x + n * (gameWidth + 6), y, gameWidth, 30), pending ? "Invited..." : game.Name,
                        Color.Lerp(slot, new Color(255, 170, 110), 0.25f),
                        canInvite ? L10n.F("Invite to {0}: they get a little invitation and the board opens when they accept.", L10n.T(game.Name)) : "You need a server, the pipe on and no game going on.",
                        canInvite, HubIcon.Game(game)))
                    {
                        GameLobby.InvitePlayer(game, Index);
                    }
                }
                y += 36;
            }

            // Heal passes 50 to ItemTools.Heal and is also offered on your own row.
            if (HubKit.Button(sb, "view:heal", new Rectangle(x, y, half, 30), "Heal", slot,
                L10n.F("Drops hearts on {0}, like .heal", mine ? L10n.T("you") : name), true, HubIcon.Item(ItemID.Heart)))
            {
                ItemTools.Heal(owner, 50);
                SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
            }
            // The Ban button leaves 30 px on its right for the 26 px pencil and a 4 px gap.
            Rectangle banBox = new Rectangle(x + half + 6, y, half - 26 - 4, 30);
            // Ban is disabled on your own row and while its command is blank.
            bool canBan = !mine && !string.IsNullOrWhiteSpace(BanCommand);
            bool banArmed = Main.timeForVisualEffects < _banArmedUntil;
            if (HubKit.Button(sb, "view:ban", banBox, banArmed ? "Click again" : "Ban",
                banArmed ? Theme.Danger * 0.85f : Color.Lerp(slot, Theme.Danger, 0.3f),
                canBan ? L10n.T("Writes in the chat:") + " " + Fill(BanCommand, owner) + "\n" + L10n.T("The pencil changes the command.") : "Set its command with the pencil.",
                canBan, HubIcon.Item(1513)))
            {
                // Same two-click arming as Save, on its own deadline, so arming one never arms the
                // other.
                if (banArmed)
                {
                    _banArmedUntil = 0;
                    Run(BanCommand, owner);
                }
                else
                {
                    _banArmedUntil = Main.timeForVisualEffects + 150;
                }
            }
            if (HubKit.IconButton(sb, "view:banedit", new Rectangle(banBox.Right + 4, y, 26, 30), HubIcon.Texture("Images/UI/ButtonRename"),
                "Change what Ban writes in the chat", _editing == "ban", true))
            {
                ToggleEditing("ban");
            }
            y += 36;
            if (_editing == "ban")
            {
                // The field writes straight into BanCommand through ref. It is saved when the
                // editor closes through ToggleEditing or Run.
                y = EditField(sb, "view:banfield", x, y, width, ref BanCommand, "/ban add \"<player>\"");
            }

            Rectangle customBox = new Rectangle(x, y, width - 26 - 4, 30);
            // Unlike Ban, the custom button runs on a single click, and only when its command is
            // not blank.
            bool hasCustom = !string.IsNullOrWhiteSpace(CustomCommand);
            // A blank label falls back to "Custom" on the button.
            string customLabel = string.IsNullOrWhiteSpace(CustomLabel) ? "Custom" : CustomLabel;
            if (HubKit.Button(sb, "view:custom", customBox, customLabel, slot,
                hasCustom ? L10n.T("Writes in the chat:") + " " + Fill(CustomCommand, owner) : "Set what it writes in the chat with the pencil.",
                hasCustom, HubIcon.Item(890)))
            {
                Run(CustomCommand, owner);
            }
            if (HubKit.IconButton(sb, "view:customedit", new Rectangle(customBox.Right + 4, y, 26, 30), HubIcon.Texture("Images/UI/ButtonRename"),
                "Change the custom button", _editing == "custom", true))
            {
                ToggleEditing("custom");
            }
            y += 36;
            if (_editing == "custom")
            {
                // The custom editor shows two fields, label then command, each 32 px tall.
                y = EditField(sb, "view:customlabel", x, y, width, ref CustomLabel, "Button name");
                y = EditField(sb, "view:customfield", x, y, width, ref CustomCommand, "/tp <player>  or  .heal <id>");
            }
            return y;
        }

        /// <summary>Opens or closes a command editor, saving whatever was being edited.</summary>
        private static void ToggleEditing(string which)
        {
            // Examples: with "ban" open, ToggleEditing("custom") saves and switches to custom,
            // while ToggleEditing("ban") saves and closes. With nothing open there is nothing to
            // save.
            bool closing = _editing == which;
            if (_editing != null)
            {
                ClientSettings.Save();
            }
            _editing = closing ? null : which;
            if (_editing != null)
            {
                // The focus id matches the EditField ids: "view:banfield" for ban, and
                // "view:customfield" (the command, not the label) for custom.
                HubInput.SetFocus("view:" + which + "field");
            }
        }

        private static int EditField(SpriteBatch sb, string id, int x, int y, int width, ref string value, string placeholder)
        {
            // The field's returned text replaces value every frame it is drawn.
            value = HubKit.Field(sb, id, new Rectangle(x, y, width, 28), value, placeholder, 200, default(HubIcon), false, true);
            y += 32;
            return y;
        }

        /// <summary>What gets written in the chat, filled from what this player is.</summary>
        private static string Fill(string template, Player player)
        {
            // A null name becomes empty, and a null template gives an empty result. Example: "/tp
            // <player> <id>" for a player named Guide in slot 3 becomes "/tp Guide 3".
            string name = player.name ?? "";
            return (template ?? "")
                .Replace("<player>", name)
                .Replace("<jugador>", name) // the old tokens keep working, whatever the game language is
                .Replace("<name>", name)
                .Replace("<id>", player.whoAmI.ToString());
        }

        /// <summary>Writes the command in the game chat.</summary>
        private static void Run(string template, Player player)
        {
            // A template that fills to only whitespace sends nothing and plays no sound.
            string text = Fill(template, player).Trim();
            if (text.Length == 0)
            {
                return;
            }
            if (_editing != null)
            {
                _editing = null; // running a command closes the editor, so you see what it did
                ClientSettings.Save();
            }
            SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
            // The filled command goes out as a normal chat line, so any slash command is handled
            // by whatever receives chat.
            Main.SubmitChatLine(text);
        }
        private static void SpectateThem(bool withInventory = false)
        {
            // Pressing again on the player already spectated stops it and hides their inventory,
            // whichever click started it.
            if (Spectate.SpectatePlayerTarget == Index)
            {
                Spectate.SpectatePlayerTarget = -1;
                Spectate.ShowSpectatedInventory = false;
                SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
                return;
            }
            // A new spectate starts only for an online player inside the world; otherwise the
            // press does nothing.
            if (Owner.active && Spectate.IsInsideWorld(Owner))
            {
                Spectate.ToggleSpectate(Index, withInventory);
                SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
            }
        }

        // ----- inventory -------------------------------------------------------

        /// <summary>Their storage tabs, inventory, equipment and buffs.</summary>
        private static int DrawItems(SpriteBatch sb, int x, int y, int width)
        {
            int start = y;
            Player owner = Owner;
            Player view = View;
            // Twelve columns fit (ten inventory plus coin and ammo), with 48 px for twelve 4 px
            // gaps and 10 px before the coins. Width 386 gives 328 / 12 = 27.3, clamped up to 28;
            // width 700 gives 53.5, clamped down to 46.
            _slot = (int)MathHelper.Clamp((width - 48 - 10) / 12f, 28f, 46f);
            int step = _slot + 4;
            // A full cell of the game's grid, so its padding and spacing keep the scale.
            Main.inventoryScale = _slot / 52f;

            // One 36 px tab every 40 px. The selected tab is drawn as chosen, and clicking sets
            // InventoryViewer.Storage.
            for (int n = 0; n < InventoryViewer._storageIcons.Length; n++)
            {
                Rectangle tb = new Rectangle(x + n * 40, y, 36, 34);
                bool chosen = InventoryViewer.Storage == n;
                bool known = StorageSync.Received(Index, n);
                string tip = InventoryViewer._storageNames[n] + (known ? "" : "\nNot received from the server: may be empty or old.");
                if (HubKit.IconButton(sb, "view:storage:" + n, tb, HubIcon.Item(InventoryViewer._storageIcons[n]), tip, chosen))
                {
                    InventoryViewer.Storage = n;
                }
                // A small muted dot marks a storage StorageSync has not received for this player.
                if (!known)
                {
                    HubKit.Fill(sb, new Rectangle(tb.Right - 9, tb.Y + 3, 6, 6), Theme.Muted * 0.8f);
                }
            }
            int labelX = x + InventoryViewer._storageIcons.Length * 40 + 6;
            HubKit.Text(sb, InventoryViewer._storageNames[InventoryViewer.Storage], labelX, y + 2, Color.White, 0.86f);
            // The server status line only appears for storages past the first, and not on your own
            // row.
            if (InventoryViewer.Storage > 0 && Index != Main.myPlayer)
            {
                bool known = StorageSync.Received(Index, InventoryViewer.Storage);
                HubKit.Text(sb, known ? "Sent by the server" : "Not received from the server", labelX, y + 20, known ? Theme.On * 0.9f : Theme.Muted, 0.62f);
            }
            y += 42;

            // Null means the main inventory (storage 0); 1 to 4 select the four bank arrays of
            // Owner.
            Item[] storage = StorageItems(owner);
            int invX = x;
            int rowY = y;
            // ItemSlot.BellatroDrawPlayer is the player whose favorites and colors the
            // slots show; Draw puts back what was there.
            ItemSlot.BellatroDrawPlayer = owner;
            if (storage != null)
            {
                // Banks show up to 40 slots as four rows of ten.
                for (int n = 0; n < 40 && n < storage.Length; n++)
                {
                    DrawSlot(sb, storage, ItemSlot.Context.ChestItem, ItemSlot.Context.ChestItem, n, invX + (n % 10) * step, rowY + (n / 10) * step);
                }
            }
            else
            {
                for (int n = 0; n < 50; n++)
                {
                    // The inventory shows 50 slots as five rows of ten. The selected slot is drawn
                    // as a hotbar item but hovers as a normal inventory item.
                    DrawSlot(sb, view.inventory, owner.selectedItem == n ? ItemSlot.Context.HotbarItem : ItemSlot.Context.InventoryItem, ItemSlot.Context.InventoryItem, n, invX + (n % 10) * step, rowY + (n / 10) * step);
                }
            }
            // The coin column sits one 10 px gap after ten columns, and the ammo column one step
            // further right.
            int coinX = x + 10 * step + 10;
            int ammoX = coinX + step;
            HubKit.Text(sb, Lang.inter[26].Value, coinX, rowY - 14, Theme.Muted, 0.55f, _slot + 4);
            HubKit.Text(sb, Lang.inter[27].Value, ammoX, rowY - 14, Theme.Muted, 0.55f, _slot + 4);
            // Coins are slots 50–53 and ammo 54–57, one per row.
            for (int n = 0; n < 4; n++)
            {
                DrawSlot(sb, view.inventory, ItemSlot.Context.InventoryCoin, ItemSlot.Context.InventoryCoin, 50 + n, coinX, rowY + n * step);
                DrawSlot(sb, view.inventory, ItemSlot.Context.InventoryAmmo, ItemSlot.Context.InventoryAmmo, 54 + n, ammoX, rowY + n * step);
            }
            int trashY = rowY + 4 * step;
            // Slot 58 appears under the coins only while it is selected or holds an item.
            if (owner.selectedItem == 58 || !view.inventory[58].IsAir)
            {
                DrawSlot(sb, view.inventory, ItemSlot.Context.HotbarItem, ItemSlot.Context.InventoryItem, 58, coinX, trashY);
            }
            // The trash item is wrapped in a fresh one-element array, so it is always slot 0 of
            // that array.
            DrawSlot(sb, new[] { view.trashItem }, ItemSlot.Context.TrashItem, ItemSlot.Context.TrashItem, 0, ammoX, trashY);

            // Equipment starts below all five rows, even when a bank with only four rows was
            // shown.
            y = rowY + 5 * step + 10;
            // From here on slots show View, so a previewed loadout's colors and favorites apply.
            ItemSlot.BellatroDrawPlayer = view;
            y = DrawEquipment(sb, owner, view, x, y, width, step);
            y = DrawBuffs(sb, owner, x, y, width);
            return y - start;
        }

        private static Item[] StorageItems(Player owner)
        {
            // Any storage value outside 1–4 falls to null and so to the main inventory.
            switch (InventoryViewer.Storage)
            {
                case 1:
                    return owner.bank.item;
                case 2:
                    return owner.bank2.item;
                case 3:
                    return owner.bank3.item;
                case 4:
                    return owner.bank4.item;
                default:
                    return null;
            }
        }

        /// <summary>The equipment, loadouts and the visibility toggles, all read from the target.</summary>
        private static int DrawEquipment(SpriteBatch sb, Player owner, Player view, int x, int y, int width, int step)
        {
            HubKit.Line(sb, x, y, width, Theme.Slot * 0.8f);
            y += 8;
            HubKit.Text(sb, "Equipment", x, y, Color.White, 0.86f);

            // A 3 × 3 sheet: column 0 is the normal icon, 1 the current one and 2 the hover glow,
            // with one row per loadout.
            Texture2D ticks = TextureAssets.Extra[259].Value;
            for (int n = 0; n < owner.Loadouts.Length; n++)
            {
                // Right-aligned 36 px apart: three loadouts on width 386 sit at x + 278, x + 314
                // and x + 350.
                Rectangle r = new Rectangle(x + width - (owner.Loadouts.Length - n) * 36, y - 4, 32, 32);
                // The current marker follows View, so a previewed loadout is the one highlighted.
                int sheet = n == view.CurrentLoadoutIndex ? 1 : 0;
                Rectangle frame = ticks.Frame(3, 3, sheet, n);
                sb.Draw(ticks, r.Center.ToVector2(), frame, Color.White, 0f, frame.Size() / 2f, 1f, SpriteEffects.None, 0f);
                if (HubInput.In(r))
                {
                    Rectangle glow = ticks.Frame(3, 3, 2, n);
                    sb.Draw(ticks, r.Center.ToVector2(), glow, Main.OurFavoriteColor, 0f, glow.Size() / 2f, 1f, SpriteEffects.None, 0f);
                    string setName = Language.GetTextValue("UI.Loadout" + (n + 1)) + L10n.T(n == owner.CurrentLoadoutIndex ? " (worn)" : " (click to preview)");
                    if (HubInput.Hover("view:loadout:" + n, setName))
                    {
                        // Picking the worn loadout ends the preview (-1); any other starts one.
                        // CloneFromIndex runs at once so the rest of this frame shows it.
                        InventoryViewer.TemporaryLoadoutIndex = n == owner.CurrentLoadoutIndex ? -1 : n;
                        SoundEngine.PlaySound(SoundID.MenuTick, -1, -1);
                        InventoryViewer.CloneFromIndex();
                    }
                }
            }
            y += 30;

            bool demonHeart = view.CanDemonHeartAccessoryBeShown();
            bool masterSlot = view.CanMasterModeAccessoryBeShown();
            int labelW = 0;

            // Slots 0–2 are armor with no tick; 3 and up are accessories with a tick from
            // hideVisibleAccessory. A slot is drawn locked when View reports it not unlocked and
            // usable.
            y = EquipRow(sb, "Armor & accessories", x, y, step, labelW, n =>
                DrawEquip(sb, view.armor, n > 2 ? ItemSlot.Context.EquipAccessory : ItemSlot.Context.EquipArmor, n,
                    !view.IsItemSlotUnlockedAndUsable(n), x + n * step, 0, n <= 2 ? null : (bool?)view.hideVisibleAccessory[n]),
                demonHeart, masterSlot);
            // Vanity uses the same ten columns but reads armor slots n + 10, with no ticks.
            y = EquipRow(sb, "Vanity", x, y, step, labelW, n =>
                DrawEquip(sb, view.armor, n > 2 ? ItemSlot.Context.EquipAccessoryVanity : ItemSlot.Context.EquipArmorVanity, n + 10,
                    !view.IsItemSlotUnlockedAndUsable(n + 10), x + n * step, 0, null),
                demonHeart, masterSlot);
            // Dyes line up under armor and vanity, using the dye array with slot n.
            y = EquipRow(sb, "Dyes", x, y, step, labelW, n =>
                DrawEquip(sb, view.dye, ItemSlot.Context.EquipDye, n, !view.IsItemSlotUnlockedAndUsable(n), x + n * step, 0, null),
                demonHeart, masterSlot);
            HubKit.Text(sb, "Pet, light pet, minecart, mount, hook  ·  their dyes", x, y, Theme.Muted, 0.62f, width);
            y += 15;
            // The misc row does not go through EquipRow, so it sets the label and _rowY itself.
            _rowY = y;
            for (int n = 0; n < 5; n++)
            {
                // Columns 0–4 get the pet, light pet, minecart, mount and grapple contexts,
                // matching the label above.
                int page = n == 0 ? ItemSlot.Context.EquipPet
                    : n == 1 ? ItemSlot.Context.EquipLight
                    : n == 2 ? ItemSlot.Context.EquipMinecart
                    : n == 3 ? ItemSlot.Context.EquipMount
                    : ItemSlot.Context.EquipGrapple;
                // Only the pet and light pet slots carry a visibility tick, from hideMisc[0] and
                // hideMisc[1].
                DrawEquip(sb, view.miscEquips, page, n, false, x + n * step, 0, n <= 1 ? view.hideMisc[n] : (bool?)null);
                // After the minecart unlock, a key icon over the minecart slot shows whether the
                // super cart is enabled.
                if (n == 2 && view.unlockedSuperCart)
                {
                    Texture2D key = view.enabledSuperCart ? TextureAssets.Extra[255].Value : TextureAssets.Extra[256].Value;
                    sb.Draw(key, new Vector2(x + n * step + _slot - key.Width * 0.6f, y - 2), null, Color.White, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
                }
                // Misc dyes start after five slots plus a 10 px gap, beside the items they color.
                DrawEquip(sb, view.miscDyes, ItemSlot.Context.EquipMiscDye, n, false, x + (5 + n) * step + 10, 0, null);
            }
            y += step + 8;
            return y;
        }

        /// <summary>Their buffs and how long each has left, when it runs out at all.</summary>
        private static int DrawBuffs(SpriteBatch sb, Player owner, int x, int y, int width)
        {
            int active = 0;
            // A first pass counts buffs so the whole section, header included, is skipped when
            // there are none.
            for (int n = 0; n < Player.maxBuffs; n++)
            {
                if (owner.buffType[n] > 0)
                {
                    active++;
                }
            }
            if (active == 0)
            {
                return y;
            }

            HubKit.Line(sb, x, y, width, Theme.Slot * 0.8f);
            y += 8;
            HubKit.Text(sb, "Buffs", x, y, Color.White, 0.86f);
            y += 24;
            // One 38 px cell per column, at least one: width 386 gives 10 per row.
            int per = Math.Max(1, width / 38);
            int shown = 0;
            bool me = Index == Main.myPlayer;
            for (int n = 0; n < Player.maxBuffs; n++)
            {
                int type = owner.buffType[n];
                if (type <= 0)
                {
                    continue;
                }
                // Cells follow the count of buffs drawn, not the buff index, so empty buff entries
                // leave no gaps. shown grows before culling, so a culled buff still keeps its
                // cell.
                Rectangle r = new Rectangle(x + (shown % per) * 38, y + (shown / per) * 46, 32, 32);
                shown++;
                if (!HubInput.Visible(r))
                {
                    continue;
                }
                Texture2D tex = TextureAssets.Buff[type].Value;
                sb.Draw(tex, r, Color.White);
                int time = owner.buffTime[n];
                // Vanilla hides the timer for pets, torches and a few others; the same rule here.
                if (me && time > 2 && !Main.vanityPet[type] && !Main.lightPet[type] && !Main.buffNoTimeDisplay[type])
                {
                    // The buff time is taken as ticks, 60 per second: 3600 reads as one minute.
                    string left = Lang.LocalizedDuration(new TimeSpan(0, 0, time / 60), abbreviated: true, showAllAvailableUnits: false);
                    HubKit.RawText(sb, left, r.X, r.Bottom, Theme.Muted, 0.55f, 0f);
                }
                if (HubInput.In(r))
                {
                    HubInput.Hover("view:buff:" + n);
                    // The buff index is kept, not its type; DrawHoverTooltip reads the type back
                    // from Owner.
                    _hoverBuff = n;
                }
            }
            // Height is the number of rows times 46: 12 buffs at 10 per row give 2 rows, 92 px.
            return y + (shown + per - 1) / per * 46;
        }

        /// <summary>The tooltip of whatever the cursor is on, drawn after the curtain.</summary>
        public static bool DrawHoverTooltip()
        {
            bool drew = false;
            // An item hover takes precedence; a buff is used only when no slot was hovered and a
            // player is open.
            if (_hoverItems != null)
            {
                Main.instance.MouseText("");
                if (_hoverArmor)
                {
                    // Set only for hovers recorded from equipment slots.
                    Main.armorHide = true;
                }
                ItemSlot.MouseHover(_hoverItems, _hoverContext, _hoverIndex);
                drew = true;
            }
            else if (_hoverBuff >= 0 && Target >= 0)
            {
                Player owner = Owner;
                int type = owner.buffType[_hoverBuff];
                if (type > 0)
                {
                    // The buff id is appended when InfoOverlays.ShowIDs is on, such as " (ID: 5)".
                    string buffName = Lang.GetBuffName(type) + (InfoOverlays.ShowIDs ? " (ID: " + type + ")" : "");
                    string tip = Main.GetBuffTooltip(owner, type);
                    Main.instance.MouseText("");
                    if (type == BuffID.MonsterBanner)
                    {
                        Main.bannerMouseOver = true;
                    }
                    if (Main.meleeBuff[type])
                    {
                        Main.instance.MouseTextHackZoom(buffName, -10, (byte)0, tip);
                    }
                    else
                    {
                        Main.instance.MouseTextHackZoom(buffName, tip);
                    }
                    drew = true;
                }
            }
            // Cleared on every call, so a tooltip only shows when this frame's Draw recorded a
            // hover. The return tells the caller whether a tooltip was drawn.
            _hoverItems = null;
            _hoverBuff = -1;
            _hoverArmor = false;
            return drew;
        }

        // ----- persistent settings ---------------------------------------------

        /// <summary>Which player the view is showing, or -1 for the list.</summary>
        public static int Target = -1;
        /// <summary>
        /// The slot size used by DrawSlot and DrawEquip. It holds 40 until DrawItems first sets it.
        /// </summary>
        private static int _slot = 40;
        /// <summary>
        /// -1 means no buff is hovered; otherwise an index into Owner.buffType.
        /// </summary>
        private static int _hoverBuff = -1;
        private static readonly Color LockedBack = new Color(80, 80, 80, 80);

        /// <summary>What the Ban button writes: <player> is replaced with the player's name.</summary>
        [Setting("PlayerViewBanCommand")]
        public static string BanCommand = "/ban add \"<player>\"";

        /// <summary>A button of your own: the label it shows, and what it writes.</summary>
        [Setting("PlayerViewCustomCommand")] public static string CustomCommand = "";
        [Setting("PlayerViewCustomLabel")] public static string CustomLabel = "Custom";
    }
}
