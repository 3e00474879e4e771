/*
 * Draws the hub tab where the player picks an NPC whose AI will drive their character, and starts
 * or stops that through NpcBrain. Draw stacks up to three sections: a status card, a row of other
 * players to chase (only in target mode 1), and a searchable grid of NPCs. It returns the total
 * height used. The grid and the card share the static _picked id: hovering a grid cell sets it,
 * the card describes it, and the card's button passes it to NpcBrain.Start. Input is read through
 * HubInput while drawing, so each section reacts in the same pass that draws it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Languages;
using IxbeLia.Movement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent.Bestiary;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// Hub tab: moves your character with an NPC's own AI (NpcBrain). Others see you move,
    /// only you see the NPC's look.
    /// </summary>
    internal static class HubNpcBrain
    {
        static readonly Color Green = new Color(60, 140, 80);
        static readonly Color Danger = new Color(150, 60, 70);

        /// <summary>
        /// The query the current _shown list was built for. It starts null, so on the first frame
        /// the empty _query differs from it and the full list is fetched.
        /// </summary>
        static string _filteredFor;
        static string _query = "";
        static List<int> _shown = new List<int>();
        /// <summary>
        /// Sentinel meaning nothing has been picked yet; Draw replaces it with the NPC currently in
        /// use.
        /// </summary>
        static int _picked = int.MinValue;

        /// <summary>
        /// Bestiary icons keyed by NPC net id, built on first draw and reused on later frames.
        /// </summary>
        static readonly Dictionary<int, UnlockableNPCEntryIcon> _icons =
            new Dictionary<int, UnlockableNPCEntryIcon>();

        /// <summary>
        /// Grid scroll offset in pixels, plus the drag state that the scrollbar widget keeps
        /// between frames.
        /// </summary>
        static float _scroll;
        static string _scrollDrag;
        static float _scrollDragFrom;
        const int Cell = 60;
        const int GridRows = 4;

        static HubTheme Theme { get { return HubTheme.Current; } }

        /// <summary>
        /// Returns the pixel height of everything drawn, measured from the starting y.
        /// </summary>
        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int start = y;
            // The first open of the tab preselects whatever NpcBrain is already using.
            if (_picked == int.MinValue) _picked = NpcBrain.Type;

            y = DrawCard(sb, x, y, width) + 12;
            // The player row appears only in target mode 1, the mode that chases one chosen
            // player.
            if (NpcBrain.TargetMode == 1)
                y = DrawPlayers(sb, x, y, width) + 12;
            y = DrawPicker(sb, x, y, width);

            return y - start;
        }

        static void Chip(SpriteBatch sb, string text, Color color, ref int cx, int cy)
        {
            Rectangle r = HubKit.Chip(sb, text, cx, cy, color * 0.30f, color, 0.62f);
            // Moves the caller's cursor past this chip plus a 6 px gap, so consecutive chips line
            // up on one row.
            cx = r.Right + 6;
        }

        /// <summary>
        /// The game's live bestiary portrait, clipped to the box. Icons are kept per NPC.
        /// </summary>
        static void Icon(SpriteBatch sb, int netId, Rectangle box, bool portrait, bool hovered)
        {
            if (!NpcBrain.Valid(netId)) return;

            bool was = HubInput.Clipping;
            Rectangle outer = HubInput.Clip;
            // Narrows the icon box to any clip already active, so the icon can't spill out of an
            // enclosing scroll panel. A fully hidden box draws nothing.
            Rectangle inner = was ? Rectangle.Intersect(box, outer) : box;
            if (inner.Width <= 0 || inner.Height <= 0) return;

            HubInput.BeginClip(sb, inner);
            try
            {
                UnlockableNPCEntryIcon icon;
                if (!_icons.TryGetValue(netId, out icon))
                {
                    icon = new UnlockableNPCEntryIcon(netId);
                    _icons[netId] = icon;
                }

                EntryIconDrawSettings settings = new EntryIconDrawSettings
                {
                    iconbox = box,
                    IsPortrait = portrait,
                    IsHovered = hovered
                };
                // The default collection info is passed to both Update and Draw. The icon is
                // updated with the same settings just before it is drawn each frame.
                icon.Update(default(BestiaryUICollectionInfo), box, settings);
                icon.Draw(default(BestiaryUICollectionInfo), sb, settings);
            }
            catch { }
            finally
            {
                HubInput.EndClip(sb);
                // Puts back the enclosing clip, if there was one, so drawing that follows stays
                // clipped as before.
                if (was) HubInput.BeginClip(sb, outer);
            }
        }

        static int DrawCard(SpriteBatch sb, int x, int y, int width)
        {
            // Copied once so the whole card describes the same NPC even if _picked changes during
            // this frame.
            int picked = _picked;
            Rectangle card = new Rectangle(x, y, width, 150);
            bool on = NpcBrain.Active;

            HubKit.Box(sb, card, Color.Lerp(Theme.Card, on ? new Color(110, 230, 110) : Theme.Accent,
                on ? 0.14f : 0.08f) * HubPrefs.Opacity);

            Rectangle iconBox = new Rectangle(card.X + 12, card.Y + 12, 126, 126);
            HubKit.Box(sb, iconBox, Color.Black * 0.30f);

            if (NpcBrain.Valid(picked))
            {
                Icon(sb, picked, new Rectangle(iconBox.X + 2, iconBox.Y + 2, iconBox.Width - 4, iconBox.Height - 4),
                    true, true);
            }

            int tx = iconBox.Right + 14;
            int maxW = card.Right - tx - 14;

            string name = NpcBrain.Valid(picked) ? Lang.GetNPCNameValue(picked) : "";
            // Text width is reduced by 210 px so the name stops before the buttons, which start
            // 200 px from the card's right edge.
            HubKit.RawText(sb, name, tx, card.Y + 12, Color.White, 0.95f, maxW - 210);

            NPC model = NpcBrain.Model(picked);
            if (model != null)
            {
                string statName;
                // Shows the NPCID constant name when the search finds one for the model's type.
                // Otherwise it shows an empty string.
                string registered = NPCID.Search.TryGetName(model.type, out statName) ? statName : "";
                HubKit.RawText(sb, "#" + picked + "  ·  " + registered + "  ·  " + L10n.F("AI style {0}", model.aiStyle), tx,
                    card.Y + 38, Theme.Muted, 0.62f, maxW - 210);

                int cx = tx, cy = card.Y + 60;
                Chip(sb, model.noGravity ? L10n.T("Flies") : L10n.T("Walks"), new Color(140, 220, 255), ref cx, cy);
                if (model.noTileCollide) Chip(sb, L10n.T("Through blocks"), new Color(220, 160, 255), ref cx, cy);
                if (model.boss) Chip(sb, L10n.T("Boss"), new Color(255, 120, 120), ref cx, cy);
                if (model.townNPC || model.friendly) Chip(sb, L10n.T("npc::Friendly"), new Color(120, 230, 120), ref cx, cy);
                Chip(sb, L10n.F("{0} x {1}", model.width, model.height), Theme.Muted, ref cx, cy);
            }

            // The description is wrapped to at most two lines at 15 px spacing. While the NPC AI
            // is active, it names the NPC in use and its target instead of the instructions.
            string[] body = HubKit.Wrap(on
                ? L10n.F("You are {0} now, after {1}.", Lang.GetNPCNameValue(NpcBrain.Type), TargetName())
                : L10n.T("Pick an NPC below, then become it. It moves you with its own AI; others see you, only you see its look."),
                maxW, 0.64f, 2);
            for (int i = 0; i < body.Length; i++)
                HubKit.RawText(sb, body[i], tx, card.Y + 90 + i * 15, on ? new Color(170, 240, 170) : Theme.Muted, 0.64f);

            // True only when the NPC in use is the one shown. The main button then stops.
            // Otherwise it starts or switches, and a second Stop button appears below while some
            // other NPC is active.
            bool being = on && NpcBrain.Type == picked;

            Rectangle bigButton = new Rectangle(card.Right - 200, card.Y + 14, 186, 34);
            if (being)
            {
                if (HubKit.Button(sb, "brain:stop", bigButton, "Stop", Danger, "Go back to moving as yourself.", true,
                    HubIcon.Item(3223)))
                    NpcBrain.Stop();
            }
            else
            {
                // The button is passed as usable only outside the main menu and when the picked id
                // is valid.
                if (HubKit.Button(sb, "brain:go", bigButton, on ? "Switch to it" : "Become it", Green,
                    "Your character moves with this NPC's own AI (.npcai).",
                    !Main.gameMenu && NpcBrain.Valid(picked), HubIcon.Item(3223)))
                    NpcBrain.Start(picked);
            }

            if (on && !being)
            {
                Rectangle stopBtn = new Rectangle(card.Right - 200, card.Y + 54, 186, 30);
                if (HubKit.Button(sb, "brain:stop2", stopBtn, "Stop", Theme.Slot, "Go back to moving as yourself."))
                    NpcBrain.Stop();
            }

            return card.Bottom;
        }

        static string TargetName()
        {
            // A chosen player is named only if the index is set and that slot is active. Otherwise
            // the label of the current target mode is shown in lower case.
            if (NpcBrain.TargetMode == 1 && NpcBrain.TargetPlayer >= 0 && Main.player[NpcBrain.TargetPlayer].active)
                return Main.player[NpcBrain.TargetPlayer].name;
            return L10n.T(NpcBrain.TargetModes[NpcBrain.TargetMode]).ToLowerInvariant();
        }

        /// <summary>Who it should run after.</summary>
        static int DrawPlayers(SpriteBatch sb, int x, int y, int width)
        {
            HubKit.Text(sb, "Who it goes after", x, y, Theme.Muted, 0.72f);
            y += 22;

            // Lists active players from the first 255 slots, leaving out the local player.
            List<Player> others = Main.player.Take(255).Where(p => p.active && p.whoAmI != Main.myPlayer).ToList();
            if (others.Count == 0)
            {
                Rectangle none = new Rectangle(x, y, width, 40);
                HubKit.Box(sb, none, Theme.Card * HubPrefs.Opacity);
                HubKit.Text(sb, "No other players right now.", none.X + 14, none.Y + 12, Theme.Muted, 0.70f, width - 28);
                return none.Bottom;
            }

            int rowX, rowY;
            rowX = x;
            rowY = y;
            foreach (Player p in others)
            {
                // Each chip is the name width plus 58 px for the head and padding, capped at 220.
                // A chip that would pass the right edge wraps to a new row 44 px lower.
                int w = (int)Math.Min(220f, HubKit.Measure(p.name, 0.74f) + 58);
                if (rowX + w > x + width) { rowX = x; rowY += 44; }

                Rectangle r = new Rectangle(rowX, rowY, w, 38);
                bool on = NpcBrain.TargetPlayer == p.whoAmI;
                bool hot = r.Contains(Main.mouseX, Main.mouseY);
                // The hover check on a player's chip makes that player the target.
                if (hot && HubInput.Hover("brain:p:" + p.whoAmI))
                    NpcBrain.TargetPlayer = p.whoAmI;

                HubKit.Box(sb, r, on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.55f)
                    : Color.Lerp(Theme.Slot, Theme.CardHover, HubInput.Anim("brain:p:" + p.whoAmI, hot, 0.20f)));
                HubKit.Head(sb, p, new Vector2(r.X + 20, r.Center.Y - 1), 0.62f);
                HubKit.RawText(sb, p.name, r.X + 40, r.Y + 10, on ? Color.White : new Color(220, 224, 235), 0.74f, w - 46);

                rowX += w + 6;
            }

            // Bottom of the last chip row, since chips are 38 px tall.
            return rowY + 38;
        }

        static int DrawPicker(SpriteBatch sb, int x, int y, int width)
        {
            HubKit.Text(sb, "Every NPC of the game", x, y, Theme.Muted, 0.72f);
            y += 22;

            _query = HubKit.Field(sb, "brain:q", new Rectangle(x, y, width, 34), _query,
                "Find an NPC: name or id (slime, eye, pixie, 75...)", 40, HubIcon.Item(3223), false, true);
            y += 42;

            // The NPC list is searched again only when the query text changes, and scrolling
            // resets to the top.
            if (_filteredFor != _query)
            {
                _filteredFor = _query;
                _shown = NpcBrain.Find(_query);
                _scroll = 0f;
            }

            // Cells per row, with 20 px kept for the scrollbar. Example: width 420 gives 400/64 =
            // 6 per row; 50 NPCs make (50+5)/6 = 9 rows, and at most 4 rows are visible, so the
            // panel is 4*64+8 = 264 px tall.
            int per = Math.Max(1, (width - 20) / (Cell + 4));
            int rows = (_shown.Count + per - 1) / per;
            int view = Math.Max(1, Math.Min(GridRows, rows));

            Rectangle panel = new Rectangle(x, y, width, view * (Cell + 4) + 8);
            HubKit.Box(sb, panel, Theme.Card * HubPrefs.Opacity);

            if (_shown.Count == 0)
            {
                HubKit.Text(sb, "No NPC has that name.", panel.X + 14, panel.Y + 18, Theme.Muted, 0.72f);
                return panel.Bottom;
            }

            // With the example above, content is 9*64+8 = 584 px, so scrolling is possible from 0
            // to 584-264 = 320 px.
            float content = rows * (Cell + 4) + 8;
            Rectangle inner = new Rectangle(panel.X + 4, panel.Y + 4, panel.Width - 20, panel.Height - 8);
            if (content > panel.Height)
            {
                // The wheel is used only while the pointer is over the panel. Clearing it
                // afterward means later code in the frame sees no wheel movement.
                HubInput.InnerScroll = panel;
                if (HubInput.Wheel != 0 && HubInput.In(panel))
                {
                    // The wheel delta is halved and applied in reverse to the scroll offset.
                    _scroll -= HubInput.Wheel / 2f;
                    HubInput.Wheel = 0;
                }
                // The offset is clamped before the scrollbar draws, so a wheel step or a shrunken
                // list can't leave it out of range.
                _scroll = MathHelper.Clamp(_scroll, 0f, content - panel.Height);
                _scroll = HubKit.Scrollbar(sb, "brain:bar", new Rectangle(panel.Right - 12, panel.Y + 4, 8, panel.Height - 8),
                    _scroll, content, panel.Height, ref _scrollDrag, ref _scrollDragFrom);
            }
            else _scroll = 0f;

            bool was = HubInput.Clipping;
            Rectangle outer = HubInput.Clip;
            HubInput.BeginClip(sb, was ? Rectangle.Intersect(inner, outer) : inner);

            // Starts at the first row that is partly visible. Example: scroll 130 gives row 2, so
            // index 2*6 = 12.
            int first = Math.Max(0, (int)(_scroll / (Cell + 4))) * per;
            for (int i = first; i < _shown.Count; i++)
            {
                int col = i % per, row = i / per;
                // Each cell is shifted up by the scroll offset. The clip rectangle hides the parts
                // outside the panel.
                Rectangle cell = new Rectangle(inner.X + col * (Cell + 4), inner.Y + row * (Cell + 4) - (int)_scroll, Cell, Cell);
                // Cells come in row order, so once one begins below the visible area, every later
                // one does too.
                if (cell.Y > inner.Bottom) break;

                int net = _shown[i];
                bool selected = _picked == net;
                bool acting = NpcBrain.Active && NpcBrain.Type == net;
                bool hot = HubInput.In(cell);
                if (hot && HubInput.Hover("brain:n:" + net, Lang.GetNPCNameValue(net) + "  #" + net))
                    _picked = net;

                float lift = HubInput.Anim("brain:n:" + net, hot || selected, 0.20f);

                // Highlight priority: the NPC in use is green, then the picked one takes the
                // accent color, and any other cell fades toward the hover color.
                Color bg = acting ? Color.Lerp(Theme.Slot, new Color(110, 230, 110), 0.45f)
                    : selected ? Color.Lerp(Theme.Slot, Theme.Accent, 0.55f)
                    : Color.Lerp(Theme.Slot, Theme.CardHover, lift);

                HubKit.Box(sb, cell, bg);
                Icon(sb, net, new Rectangle(cell.X + 1, cell.Y + 1, cell.Width - 2, cell.Height - 2), false, hot || selected);
            }

            // Restores the clip that was active before the grid, as Icon does.
            HubInput.EndClip(sb);
            if (was) HubInput.BeginClip(sb, outer);

            HubKit.RawText(sb, L10n.F("{0} NPCs", _shown.Count), panel.Right - 90, panel.Bottom + 4, Theme.Muted * 0.8f, 0.60f);
            // Leaves 22 px below the panel for the NPC count label.
            return panel.Bottom + 22;
        }
    }
}
