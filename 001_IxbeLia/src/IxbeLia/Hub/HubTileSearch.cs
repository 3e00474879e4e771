/*
 * Draws the tile-search panel as three stacked sections: the picker, the picked card and the
 * results. Each section takes a y and returns the bottom it reached, so the next one starts below
 * it. The picker filters TileSearch kinds by the typed query and keeps that list in static fields
 * until the text changes; hovering a grid cell can set _picked. The picked card starts
 * TileSearch.Start and shows its progress while it runs. The results section reads TileSearch.Last
 * and lists places in the order Places holds them, with map, teleport and clear buttons.
 */
using IxbeLia.Languages;
using IxbeLia.WorldTools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The tile search: pick a tile or a liquid, watch it search the whole world and
    /// get every place it is, nearest first, then put those places on the big map with the marks.
    /// Read off the client's own copy of the world.
    /// </summary>
    internal static class HubTileSearch
    {
        /// <summary>
        /// Cell is the side of one grid slot in pixels; slots sit 4 pixels apart, so one grid step
        /// is 50. GridRows caps the visible rows before the grid scrolls. MaxPlaces caps the listed
        /// places and is also passed to the query field.
        /// </summary>
        private const int Cell = 46, GridRows = 4, MaxPlaces = 40;

        // what was filtered for last, what is picked, and where the holder is scrolled to
        private static string _filteredFor;
        /// <summary>
        /// Compared with ReferenceEquals against the filtered list, so a cell is highlighted only
        /// when the list holds this same object.
        /// </summary>
        private static TileSearch.Kind _picked;
        /// <summary>
        /// Pixel offset of the grid, set back to 0 each time the filter reruns.
        /// </summary>
        private static float _scroll;
        /// <summary>
        /// Passed by ref to HubKit.Scrollbar together with _scrollDragFrom, so the drag state lasts
        /// across frames.
        /// </summary>
        private static string _scrollDrag;
        private static float _scrollDragFrom;

        /// <summary>
        /// Fill colour for the search and teleport buttons.
        /// </summary>
        private static readonly Color Green = new Color(60, 140, 80);

        private static HubTheme Theme => HubTheme.Current;

        /// <summary>
        /// Draws the picker, the search, and what came of it. The caller clips this to the panel.
        /// </summary>
        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            // Kept so the method returns the total height drawn, not the bottom.
            int top = y;
            // Each section returns its own bottom, and 12 pixels of gap go between sections.
            y = DrawPicker(sb, x, y, width) + 12;
            y = DrawPicked(sb, x, y, width) + 12;
            y = DrawResults(sb, x, y, width);
            return y - top;
        }

        /// <summary>
        /// A kind with a positive Item shows that item's icon. Any other kind shows a 16x16 cut of
        /// its tile sheet, and the lambda calls LoadTiles before reading TextureAssets.Tile, so the
        /// sheet is loaded whenever the lambda runs.
        /// </summary>
        private static HubIcon Icon(TileSearch.Kind kind)
        {
            if (kind.Item > 0) return HubIcon.Item(kind.Item);
            int type = kind.Type;
            // a framed tile shows the first frame of its sheet, a loose tile a middle one
            Rectangle frame = Main.tileFrameImportant[type]
                ? new Rectangle(0, 0, 16, 16) : new Rectangle(162, 54, 16, 16);
            return HubIcon.Sprite(() => { Main.instance.LoadTiles(type); return TextureAssets.Tile[type].Value; }, frame);
        }

        /// <summary>
        /// What you are searching for: a box of tiles with a filter.
        /// </summary>
        private static string _query = "";
        /// <summary>
        /// The filtered kinds on show, replaced as a whole each time the query changes.
        /// </summary>
        private static List<TileSearch.Kind> _shown = new List<TileSearch.Kind>();

        private static int DrawPicker(SpriteBatch sb, int x, int y, int width)
        {
            // Field returns the edited text, and the key string tells this field apart from
            // others.
            _query = HubKit.Field(sb, "tilesearch:q", new Rectangle(x, y, width, 34), _query,
                "Find a tile or liquid: name or id (ore, chest, life crystal, lava, 21...)", MaxPlaces,
                HubIcon.Item(3102), false, true);
            // 34 pixels of field plus an 8 pixel gap.
            y += 42;
            // this draws every frame, so it reruns only when the text actually changes
            if (_filteredFor != _query)
            {
                _filteredFor = _query;
                _shown = TileSearch.Find(_query);
                _scroll = 0f;
            }
            // 16 pixels are held back for padding and the bar; for example, width 416 gives 400 /
            // 50 = 8 columns, and never fewer than 1.
            int cols = System.Math.Max(1, (width - 16) / (Cell + 4));
            // Ceiling division: 17 kinds in 8 columns need 3 rows.
            int rowsAll = (_shown.Count + cols - 1) / cols;
            // The holder shows at least one row, even for an empty list, and at most GridRows; 4
            // rows give 4 * 50 + 8 = 208 pixels.
            int rows = System.Math.Max(1, System.Math.Min(GridRows, rowsAll));
            Rectangle holder = new Rectangle(x, y, width, rows * (Cell + 4) + 8);
            HubKit.Box(sb, holder, Theme.Card * HubPrefs.Opacity);

            if (_shown.Count == 0)
            {
                HubKit.Text(sb, "No tile has that name.", holder.X + 14, holder.Y + 18, Theme.Muted, 0.72f);
                return holder.Bottom;
            }

            // the grid scrolls inside its own clip, with a bar
            float content = rowsAll * (Cell + 4) + 8;
            // 20 pixels are left free on the right for the scrollbar.
            Rectangle inner = new Rectangle(holder.X + 4, holder.Y + 4, holder.Width - 20, holder.Height - 8);
            // Scrolling starts only when the rows overflow; 6 rows give 308 pixels against 208, so
            // the scroll runs from 0 to 100.
            if (content > holder.Height)
            {
                HubInput.InnerScroll = holder;
                // The wheel moves the grid by half its value, then Wheel is set to 0 so later
                // readers this frame do not scroll again.
                if (HubInput.Wheel != 0 && HubInput.In(holder)) { _scroll -= HubInput.Wheel / 2f; HubInput.Wheel = 0; }
                _scroll = MathHelper.Clamp(_scroll, 0f, content - holder.Height);
                _scroll = HubKit.Scrollbar(sb, "tilesearch:bar", new Rectangle(holder.Right - 12, holder.Y + 4, 8, holder.Height - 8),
                    _scroll, content, holder.Height, ref _scrollDrag, ref _scrollDragFrom);
            }
            else _scroll = 0f;

            // The outer clip is saved, and the grid is clipped to its overlap with it, so cells
            // cannot draw outside the panel; the outer clip is restored afterwards.
            bool was = HubInput.Clipping; Rectangle outer = HubInput.Clip;
            HubInput.BeginClip(sb, was ? Rectangle.Intersect(inner, outer) : inner);
            // Starts at the first row that is at least partly in view; a scroll of 120 starts at
            // row 2, index 2 * cols.
            for (int i = System.Math.Max(0, (int)(_scroll / (Cell + 4))) * cols; i < _shown.Count; i++)
            {
                int row = i / cols;
                Rectangle box = new Rectangle(inner.X + (i % cols) * (Cell + 4), inner.Y + row * (Cell + 4) - (int)_scroll, Cell, Cell);
                // Stops at the first cell whose top lies below the view. Cells cut by the top edge
                // are still drawn and trimmed by the clip.
                if (box.Y > inner.Bottom) break;
                TileSearch.Kind kind = _shown[i];
                bool picked = ReferenceEquals(_picked, kind);
                bool hot = HubInput.In(box);
                // The hover key carries the kind's Id, so each cell keeps its own hover and
                // animation state.
                if (hot && HubInput.Hover("tilesearch:k:" + kind.Id, kind.Name + "  " + kind.Id)) _picked = kind;
                // The glow drives both the colour blend and the icon's growth, up to 2 pixels on
                // each side.
                float glow = HubInput.Anim("tilesearch:k:" + kind.Id, hot || picked);
                HubKit.Box(sb, box, picked ? Color.Lerp(Theme.Slot, Theme.Accent, 0.55f) : Color.Lerp(Theme.Slot, Theme.CardHover, glow));
                Rectangle glyph = new Rectangle(box.X + 8, box.Y + 8, box.Width - 16, box.Height - 16);
                glyph.Inflate((int)(glow * 2), (int)(glow * 2));
                Icon(kind).Draw(sb, glyph, Color.White, 2f);
            }
            HubInput.EndClip(sb);
            if (was) HubInput.BeginClip(sb, outer);

            // Drawn just under the holder, inside the 14 pixels the return adds.
            HubKit.RawText(sb, L10n.F("{0} tiles", _shown.Count), holder.Right - 90, holder.Bottom + 4, Theme.Muted * 0.8f, 0.6f);
            return holder.Bottom + 14;
        }

        /// <summary>
        /// What is picked, and the button that searches the world for it.
        /// </summary>
        private static int DrawPicked(SpriteBatch sb, int x, int y, int width)
        {
            Rectangle card = new Rectangle(x, y, width, 76);
            HubKit.Box(sb, card, Color.Lerp(Theme.Card, Theme.Accent, 0.1f) * HubPrefs.Opacity);
            // Falls back to the kind being searched, then to the last result's kind, so the card
            // still has content after a search even when nothing is picked.
            TileSearch.Kind thing = _picked
                ?? (TileSearch.Searching ? TileSearch.SearchingFor : TileSearch.Last?.Kind);
            if (thing == null)
            {
                HubIcon.Item(3102).Draw(sb, new Rectangle(card.X + 14, card.Y + 16, 44, 44), Color.White * 0.5f, 2f);
                HubKit.Text(sb, "Pick a tile above, then search the whole world for it.", card.X + 72, card.Y + 18, Color.White, 0.8f, width - 90);
                HubKit.Text(sb, "The places show on the full map the next time you open it.", card.X + 72, card.Y + 42, Theme.Muted, 0.66f, width - 90);
                return card.Bottom;
            }

            Rectangle pick = new Rectangle(card.X + 12, card.Y + 12, 52, 52);
            HubKit.Box(sb, pick, Theme.Slot);
            Icon(thing).Draw(sb, new Rectangle(pick.X + 8, pick.Y + 8, 36, 36), Color.White, 2.5f);
            HubKit.RawText(sb, thing.Name, card.X + 76, card.Y + 12, Color.White, 0.92f, width - 300);
            HubKit.RawText(sb, thing.Id + "  ·  " + thing.Internal, card.X + 76, card.Y + 38, Theme.Muted, 0.64f, width - 300);

            // Anchored to the card's right edge, 200 pixels in.
            Rectangle go = new Rectangle(card.Right - 200, card.Y + 20, 186, 36);
            if (TileSearch.Searching)
            {
                HubKit.Box(sb, go, Theme.Slot);
                // The bar fills in proportion to Progress; at 0.5 it is 89 of 178 pixels.
                Rectangle bar = new Rectangle(go.X + 4, go.Bottom - 8, (int)((go.Width - 8) * TileSearch.Progress), 4);
                HubKit.Fill(sb, bar, TileSearch.TileColor);
                HubKit.TextCentered(sb, L10n.F("Searching... {0}%", (int)(TileSearch.Progress * 100f)),
                    new Rectangle(go.X, go.Y - 2, go.Width, go.Height), Color.White, 0.74f);
            }
            else if (HubKit.Button(sb, "tilesearch:go", go, "Search the world", Green,
                "Reads every tile of the world for this one.", !Main.gameMenu, HubIcon.Item(3102)))
                TileSearch.Start(thing);
            return card.Bottom;
        }

        /// <summary>
        /// What the search found: how many, how spread out, where the nearest are, and the maps.
        /// </summary>
        private static int DrawResults(SpriteBatch sb, int x, int y, int width)
        {
            TileSearch.Result result = TileSearch.Last;
            // With no result, nothing is drawn and y comes back unchanged.
            if (result == null) return y;

            // the world it read is only the part the client had loaded, so say so when that is not all of it
            if (result.Loaded < 0.99f && Main.netMode == NetmodeID.MultiplayerClient)
            {
                Rectangle warn = new Rectangle(x, y, width, 44);
                HubKit.Box(sb, warn, Color.Lerp(Theme.Card, new Color(255, 190, 80), 0.18f) * HubPrefs.Opacity);
                HubKit.Text(sb, L10n.F("Only {0}% of the world is loaded here, so some may be missing. Reveal the map to load the rest, then search again.", (int)(result.Loaded * 100f)),
                    warn.X + 14, warn.Y + 6, Color.White, 0.66f, width - 190);
                if (HubKit.Button(sb, "tilesearch:reveal", new Rectangle(warn.Right - 160, warn.Y + 7, 148, 30),
                    "Reveal map", Theme.Slot, "Asks the server for the whole map (.revmap).",
                    true, HubIcon.Item(893)))
                    WorldTools.MapReveal.RevealMapFromUI();
                y = warn.Bottom + 10;
            }

            // The player's position in tile coordinates; on the main menu it is (0, 0).
            Point you = Main.gameMenu ? Point.Zero : Terraria.Utils.ToTileCoordinates(Main.LocalPlayer.Center);
            Rectangle summary = new Rectangle(x, y, width, 48);
            HubKit.Box(sb, summary, Theme.Card * HubPrefs.Opacity);
            if (result.Total == 0)
            {
                HubKit.Text(sb, L10n.F("No {0} in the world.", result.Kind.Name), summary.X + 14, summary.Y + 15, Color.White, 0.8f, width - 28);
                return summary.Bottom + 8;
            }
            HubKit.RawText(sb, L10n.F("{0} {1} in {2} places", result.Total.ToString("N0"), result.Kind.Name, result.Places.Count),
                summary.X + 14, summary.Y + 6, Color.White, 0.84f, width - 350);
            HubKit.RawText(sb, L10n.F("Searched in {0:0.0} s · on the full map: tiles in pink, places ringed.", result.Seconds),
                summary.X + 14, summary.Y + 28, Theme.Muted, 0.6f, width - 350);

            // Opens on the first place in the list.
            if (HubKit.Button(sb, "tilesearch:map", new Rectangle(summary.Right - 312, summary.Y + 9, 150, 30),
                "Show on map", Theme.Slot, "Opens the full map on the nearest place, with the marks. They go away when you close it.",
                !Main.gameMenu, HubIcon.Item(893)))
                TileSearch.ShowOnMap(result.Places[0].Spot);
            if (HubKit.Button(sb, "tilesearch:clear", new Rectangle(summary.Right - 156, summary.Y + 9, 144, 30),
                "Clear", Theme.Slot, "Forgets this search and its marks.", true,
                HubIcon.Item(348)))
            { TileSearch.Clear(); return summary.Bottom + 8; }
            y = summary.Bottom + 10;

            HubKit.Text(sb, "Places, nearest first", x, y, Theme.Muted, 0.72f);
            y += 22;
            // Only the first MaxPlaces places get rows; a line after the loop counts the rest.
            int shown = System.Math.Min(MaxPlaces, result.Places.Count);
            for (int i = 0; i < shown; i++)
            {
                TileSearch.Place place = result.Places[i];
                Rectangle row = new Rectangle(x, y, width, 42);
                // Rows out of view skip drawing but still move y, so the returned height stays the
                // same while scrolling.
                if (!HubInput.Visible(row)) { y = row.Bottom + 5; continue; }
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);

                string nth = (i + 1).ToString();
                HubKit.RawText(sb, nth, row.X + 12, row.Y + 11, TileSearch.RingColor, 0.8f);
                Icon(result.Kind).Draw(sb, new Rectangle(row.X + 40, row.Y + 9, 24, 24), Color.White, 2f);
                HubKit.RawText(sb, "×" + place.Count.ToString("N0"), row.X + 70, row.Y + 5, Color.White, 0.78f);
                HubKit.RawText(sb, L10n.F("X {0}, Y {1}", place.Spot.X, place.Spot.Y), row.X + 70, row.Y + 23, Theme.Muted, 0.6f);
                HubKit.RawText(sb, Where(place.Spot, you), row.X + 200, row.Y + 13, Color.White * 0.9f, 0.66f, width - 420);

                // The button keys include the row index, so each row's buttons are told apart.
                if (HubKit.Button(sb, "tilesearch:pm:" + i, new Rectangle(row.Right - 196, row.Y + 6, 90, 30), "Map", Theme.Slot,
                    "Opens the full map here, with the marks.", !Main.gameMenu, HubIcon.Item(893)))
                    TileSearch.ShowOnMap(place.Spot);
                if (HubKit.Button(sb, "tilesearch:tp:" + i, new Rectangle(row.Right - 100, row.Y + 6, 90, 30), "TP", Green,
                    "Teleports you on top of it.", !Main.gameMenu, HubIcon.Item(ItemID.MagicMirror)))
                    TileSearch.TeleportTo(place.Spot);
                y = row.Bottom + 5;
            }
            if (result.Places.Count > shown)
            {
                HubKit.Text(sb, L10n.F("And {0} more places: all of them are on the map.", result.Places.Count - shown), x + 4, y + 2, Theme.Muted, 0.66f);
                y += 24;
            }
            return y;
        }

        /// <summary>
        /// Builds a direction from the player to the spot, with y growing downward. For a spot at
        /// (110, 50) and the player at (100, 60), dx is 10 and dy is -10, which gives "10 right, 10
        /// up · N tiles away", where N is TileSearch.Distance cut to an int. When both offsets are
        /// 0 it returns "Right here".
        /// </summary>
        private static string Where(Point spot, Point you)
        {
            int dx = spot.X - you.X, dy = spot.Y - you.Y;
            string across = dx == 0 ? "" : L10n.F(dx > 0 ? "{0} right" : "{0} left", System.Math.Abs(dx));
            string deep = dy == 0 ? "" : L10n.F(dy > 0 ? "{0} down" : "{0} up", System.Math.Abs(dy));
            string dir = across.Length > 0 && deep.Length > 0 ? across + ", " + deep : across + deep;
            if (dir.Length == 0) return L10n.T("Right here");
            return L10n.F("{0}  ·  {1} tiles away", dir, (int)TileSearch.Distance(spot, you));
        }
    }
}
