/*
 * Draws the proxy part of the hub as immediate-mode UI: each draw method paints its controls and
 * acts on clicks in the same call, reading and changing the state held by Proxy and ProxyPool.
 * Page methods take a top y and a width and return the height they used, so callers can stack
 * them; DrawConnectPage chains DrawHero, PoolStatus and DrawLocations this way. Page state that
 * has to last between frames is kept in the static fields below: sort order, search text, the open
 * country, the add-proxy form and the block field. Every page calls Proxy.EnsureLoaded before
 * reading settings, either directly or through DrawHero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Networking;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The proxy page and controls.
    /// </summary>
    static class HubProxy
    {
        /// <summary>
        /// Shared green for the on state, selected rows, the working count and fast pings.
        /// </summary>
        static readonly Color Green = new Color(80, 220, 140);
        /// <summary>
        /// The index matches the position of the chips in DrawLocations' sortNames array; any value
        /// other than 1 or 2 falls through to the fastest order in the sort switch.
        /// </summary>
        static int _sort;            // 0 fastest, 1 alphabetical, 2 most servers
        static string _search = "";
        /// <summary>
        /// Holds the list name followed by the country code, so the same country can be opened
        /// separately under Favorites ("fav") and All ("all"). Null means nothing is open. Only one
        /// key is stored, so opening a row closes any other row.
        /// </summary>
        static string _expanded;     // country currently shown with its servers
        /// <summary>
        /// Text of the add field on the My Proxies page; cleared only after Proxy.AddMine accepts
        /// it.
        /// </summary>
        static string _newProxy = "";
        static ProxyProtocol _newProtocol = ProxyProtocol.Socks5;
        /// <summary>
        /// Error returned by the last Proxy.AddMine call. It stays on screen until the next add
        /// attempt replaces it, and a successful add sets it back to null.
        /// </summary>
        static string _addError;
        /// <summary>
        /// Text of the block-prefix field on the settings page; cleared once the prefix is added.
        /// </summary>
        static string _newBlock = "";

        /// <summary>
        /// Read again on every use, so a change of the current theme shows on the next frame
        /// without any cache to reset.
        /// </summary>
        static HubTheme Theme => HubTheme.Current;

        /// <summary>What the ON/OFF button shows beside "Proxy".</summary>
        public static string Summary()
        {
            // Loads the saved settings before Enabled is read, so the button text is right even if
            // no proxy page has been drawn yet.
            Proxy.EnsureLoaded();
            return Proxy.Enabled ? "On, " + Proxy.ChoiceName : "Off";
        }

        // ------------------------------------------------------------------ the big card

        /// <summary>How tall the full screen version of the card is.</summary>
        public static int HeroHeight(int width) => width < 560 ? 430 : 172;

        /// <summary>The ON/OFF card with the flag. Tells you where you are, or that you are not protected.</summary>
        public static void DrawHero(SpriteBatch sb, Rectangle r)
        {
            // Both calls run on every frame the card is drawn, so the settings are loaded and the
            // pool is running no matter which page is opened first.
            Proxy.EnsureLoaded();
            ProxyPool.Start();       // looking before the first connection costs nothing

            bool on = Proxy.Enabled;
            // glow is used as a blend factor between the plain card colour and a dark green, so
            // the card tints over several frames instead of jumping when the proxy is switched.
            float glow = HubInput.Anim("px:on", on, 0.12f);
            HubKit.Box(sb, r, Color.Lerp(Theme.Card, new Color(20, 70, 50), glow * 0.55f) * HubPrefs.Opacity);

            // The 560 threshold is the same one HeroHeight uses. At 560 or more, the button sits
            // on the left with text beside it and the card is 172 tall. Below 560, everything is
            // stacked and the card is 430 tall.
            bool wide = r.Width >= 560;
            int btn = wide ? 116 : 136;
            // Wide layout: the button is centred vertically, 26 px from the left. For a 172-tall
            // card with a 116 button, that is y + 28. Narrow layout: the button is centred
            // horizontally, 22 px from the top.
            Rectangle power = wide ? new Rectangle(r.X + 26, r.Y + (r.Height - btn) / 2, btn, btn)
                                 : new Rectangle(r.Center.X - btn / 2, r.Y + 22, btn, btn);
            PowerButton(sb, power, on, glow);

            // The text column starts 26 px right of the button in the wide layout and ends 18 px
            // from the card edge. In the narrow layout it spans the card less 18 px on each side,
            // so a 400-wide card gives textW 364.
            int textX = wide ? power.Right + 26 : r.X + 18;
            int ty = wide ? r.Y + 22 : power.Bottom + 18;
            int textW = wide ? r.Right - textX - 18 : r.Width - 36;

            // Connected is tested first, so it wins over the plain on and off wording.
            string state = Proxy.Connected ? "Connected" : (on ? "Protected" : "Not protected");
            Color stateColor = on ? Color.Lerp(Green, Color.White, 0.15f) : Theme.Muted;
            float stateScale = 1.25f;
            // Left aligned next to the flag, centred when there is no room beside it.
            if (wide) HubKit.Text(sb, state, textX, ty, stateColor, stateScale, textW);
            else HubKit.TextCentered(sb, state, new Rectangle(r.X, ty, r.Width, 30), stateColor, stateScale);
            // 34 px leaves room for the title drawn at scale 1.25.
            ty += 34;

            var lines = HubKit.Wrap(StatusText(), textW, 0.7f, 3);
            for (int i = 0; i < lines.Length; i++)
            {
                if (wide) HubKit.Text(sb, lines[i], textX, ty + i * 17, Theme.Muted, 0.7f);
                else HubKit.TextCentered(sb, lines[i], new Rectangle(r.X + 10, ty + i * 17, r.Width - 20, 17), Theme.Muted, 0.7f);
            }
            // At least two lines of space are reserved even when the status fits on one, so the
            // location card does not move as the text changes length. One line adds 44 px; three
            // lines add 61 px.
            ty += Math.Max(2, lines.Length) * 17 + 10;

            // Where you are right now. One click away from the full list.
            var loc = new Rectangle(textX, ty, wide ? Math.Min(textW, 420) : textW, 50);
            // The card only reacts to clicks while ShowLocations is set. DrawConnectPage clears it
            // first, so on that page the card only shows the choice.
            LocationCard(sb, loc);
            ty = loc.Bottom + 10;

            // The narrow layout stacks a full-width Fastest button and the pool status, then
            // returns. The wide layout leaves the pool status to DrawConnectPage, which draws it
            // under the card.
            if (!wide)
            {
                Rectangle fastest = new Rectangle(textX, ty, textW, 32);
                // HubKit.Button returns true for the click. The fill turns to the Slot colour once
                // Fastest is the active choice and the proxy is on.
                if (HubKit.Button(sb, "px:fast", fastest, "Fastest location",
                    Proxy.Mode == ProxyMode.Fastest && on ? Theme.Slot : Theme.On * 0.55f,
                    "Connect through the best proxy anywhere", true, HubIcon.Item(290)))
                { Proxy.UseFastest(); HubInput.Sound(12); }
                // The pool status is anchored to the card's bottom edge rather than to ty, so it
                // stays at the foot of the tall card however much text sits above it.
                ty = fastest.Bottom + 12;

                // The live pool is the whole point of the mod, so it is on the first screen,
                // not three clicks away.
                PoolStatus(sb, new Rectangle(textX, r.Bottom - 54, textW, 42), true);
                return;
            }

            // Fastest, beside the location when there is room for it.
            Rectangle favBtn = new Rectangle(loc.Right + 10, loc.Y + 9, 150, 32);
            // The Fastest button is drawn only if it ends at least 14 px inside the card. At width
            // 600, textX is x+168, the location card ends at x+582 and the button would end at
            // x+742, so it is hidden. At width 800, the location card is capped at 420 and ends at
            // x+588, the button ends at x+748 ≤ x+786, and it is shown.
            if (favBtn.Right <= r.Right - 14)
                if (HubKit.Button(sb, "px:fast", favBtn, "Fastest",
                    Proxy.Mode == ProxyMode.Fastest && on ? Theme.Slot : Theme.On * 0.55f,
                    "Connect through the best proxy anywhere", true, HubIcon.Item(290)))
                { Proxy.UseFastest(); HubInput.Sound(12); }
        }

        /// <summary>What the card says under the word, depending on where you are.</summary>
        static string StatusText()
        {
            // Three cases, checked in order: playing through a proxy, switched off, or switched on
            // and waiting for a candidate.
            if (Proxy.Connected)
            {
                var s = Proxy.Active;
                return "You are playing through " + CountryNames.Name(s.Country) + " (" + s.Address + ", " + s.ProtocolName + "). The server sees that address, not yours.";
            }
            // When off, the text shows the last error if there is one; otherwise it invites the
            // player to turn the proxy on.
            if (!Proxy.Enabled)
                return Proxy.LastError == null
                    ? "Turn it on to hide your IP from the servers you join."
                    : "Last try: " + Proxy.LastError;

            // The first candidate's ping is reported as the best. Main.gameMenu picks wording for
            // the main menu or for being in a world.
            var list = Proxy.Candidates();
            string where = (Main.gameMenu ? "Your next server connection" : "From your next connection, it") + " goes through " + Proxy.ChoiceName + ".";
            return list.Count == 0 ? where + " No working server there yet: still looking..."
                                   : where + " Best server: " + list[0].Ping + " ms.";
        }

        static void PowerButton(SpriteBatch sb, Rectangle r, bool on, float glow)
        {
            // on was read before this click is handled, so the click sound uses the old state and
            // this frame is drawn with it: sound 11 when turning off, 10 when turning on. The new
            // state shows from the next frame.
            bool hover = HubInput.In(r);
            if (hover && HubInput.Hover("px:power", on ? "Turn the proxy off (direct connection)" : "Turn the proxy on"))
            { Proxy.TurnOn(!on); HubInput.Sound(on ? 11 : 10); }
            float tick = HubInput.Anim("px:power:h", hover, 0.2f);

            // pulse swings between 0 and 1 on the visual-effects clock. It is multiplied by glow,
            // so the halo only breathes while the proxy is on, between 1.18 and 1.24 times the
            // button width.
            float pulse = 0.5f + 0.5f * (float)Math.Sin(Main.timeForVisualEffects * 0.05);
            Vector2 c = r.Center.ToVector2();
            float rr = r.Width * (1.18f + 0.06f * pulse * glow);
            // The disc and ring are drawn with origin (64,64) and scale size/128, which centres a
            // 128-pixel texture on c and sizes it to the given pixel width.
            sb.Draw(CountryFlags.Disc, c, null, Green * (0.16f * glow + 0.05f * tick), 0, new Vector2(64, 64), rr / 128f, SpriteEffects.None, 0);
            sb.Draw(CountryFlags.Disc, c, null, Color.Lerp(new Color(28, 32, 48), new Color(18, 60, 42), glow), 0, new Vector2(64, 64), r.Width / 128f, SpriteEffects.None, 0);
            sb.Draw(CountryFlags.Ring, c, null, Color.Lerp(new Color(90, 98, 130), Green, glow) * (0.8f + 0.2f * tick), 0, new Vector2(64, 64), r.Width / 128f, SpriteEffects.None, 0);

            // While it connects, the ring turns around.
            if (on && Proxy.Candidates().Count == 0)
            {
                // While the proxy is on but no candidate exists yet, eight dots orbit 9 px outside
                // the rim. Their alpha rises from 0.15 to 0.85 by index, so the circle reads as a
                // turning tail.
                float spin = (float)(Main.timeForVisualEffects * 0.08);
                for (int i = 0; i < 8; i++)
                {
                    float a = spin + i * (float)Math.PI * 2 / 8;
                    Vector2 d = c + new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * (r.Width / 2f + 9);
                    sb.Draw(CountryFlags.Disc, d, null, Green * (0.15f + 0.1f * i), 0, new Vector2(64, 64), 7 / 128f, SpriteEffects.None, 0);
                }
            }

            // The glyph is half the button width, growing to 54% on hover. It is raised 6 px so
            // the ON/OFF label fits underneath.
            int glyph = (int)(r.Width * (0.5f + 0.04f * tick));
            var icon = HubIcon.Item(on ? 156 : 156);
            icon.Draw(sb, new Rectangle((int)c.X - glyph / 2, (int)c.Y - glyph / 2 - 6, glyph, glyph),
                on ? Color.White : Color.White * 0.45f, 4f);

            string label = on ? "ON" : "OFF";
            HubKit.TextCentered(sb, label, new Rectangle(r.X, r.Bottom - 34, r.Width, 20),
                on ? Green : Theme.Muted, 0.72f);
        }

        static void LocationCard(SpriteBatch sb, Rectangle r)
        {
            // The click is acted on only when a ShowLocations target exists; hovering still
            // animates the card.
            bool hover = HubInput.In(r);
            if (hover && HubInput.Hover("px:loc", "Change the location") && ShowLocations != null)
            { ShowLocations(); HubInput.Sound(12); }
            float h = HubInput.Anim("px:loc", hover, 0.2f);

            HubKit.Box(sb, r, Color.Lerp(Theme.Slot, Theme.CardHover, h) * 0.95f);
            CountryFlags.Draw(sb, Proxy.ChoiceFlag, new Rectangle(r.X + 12, r.Y + 13, 36, 24));
            HubKit.Text(sb, "Location", r.X + 60, r.Y + 6, Theme.Muted, 0.62f);
            // The name is clipped so that 70 px stay free for "Change" when the card is clickable,
            // and 12 px otherwise.
            HubKit.Text(sb, Proxy.ChoiceName, r.X + 60, r.Y + 23, Color.White, 0.82f, r.Width - 60 - (ShowLocations != null ? 70 : 12));
            if (ShowLocations != null)
                HubKit.Text(sb, "Change", r.Right - 66, r.Y + 17, Color.Lerp(Theme.Accent, Color.White, h), 0.68f);
        }

        static void PoolStatus(SpriteBatch sb, Rectangle r, bool compact)
        {
            // The first line gives priority to an unreachable test server, then to a paused
            // search, and only then reports the counts.
            int working = ProxyPool.WorkingCount;
            int countries = ProxyPool.Countries().Count;
            string act = ProxyPool.Activity;
            string line1;
            if (!ProxyPool.CanTest) line1 = "Can't reach the test server: check your internet.";
            else if (ProxyPool.Paused) line1 = "Background search paused (Settings).";
            else line1 = working + " working in " + countries + " " + (countries == 1 ? "country" : "countries");
            HubKit.Text(sb, line1, r.X, r.Y, Theme.Text * 0.9f, 0.68f, r.Width);

            // The second line shows the running activity with how many are waiting. If nothing
            // runs, it shows the resting message when the pool reports Enough, or otherwise the
            // age of the lists.
            string line2 = act != null ? act + "... " + ProxyPool.Waiting + " to go"
                         : (ProxyPool.Enough ? "Found " + 250 + ": search resting, the good ones are checked every few minutes"
                         : "Updated " + Ago(ProxyPool.ListsUpdated));
            HubKit.Text(sb, line2, r.X, r.Y + 17, Theme.Muted, 0.62f, r.Width);

            // A 3 px bar along the bottom edge: a moving segment while something runs, solid dim
            // green when idle.
            var bar = new Rectangle(r.X, r.Bottom - 4, r.Width, 3);
            HubKit.Fill(sb, bar, Theme.Slot * 0.8f);
            if (act != null)
            {
                // Something is actually running, not frozen: a lit segment slides across.
                float t = (float)(Main.timeForVisualEffects * 0.012 % 1.0);
                // The segment is a quarter of the bar wide, and its left edge runs from -pulseW to
                // the bar width as t cycles from 0 to 1, so it slides in and out. Intersect clips
                // it to the bar. For width 400 and t 0.5: (500 × 0.5) − 100 = 150, so it covers
                // 150 to 250.
                int pulseW = bar.Width / 4;
                Rectangle pulse = Rectangle.Intersect(new Rectangle(bar.X + (int)((bar.Width + pulseW) * t) - pulseW, bar.Y, pulseW, bar.Height), bar);
                HubKit.Fill(sb, pulse, Theme.Accent);
            }
            else HubKit.Fill(sb, bar, Green * 0.5f);
        }

        // ------------------------------------------------------------------ pages

        /// <summary>What the location card opens when it is clicked.</summary>
        public static System.Action ShowLocations;

        /// <summary>The connect page: the switch and what it does.</summary>
        public static int DrawConnectPage(SpriteBatch sb, int x, int y, int width)
        {
            int start = y;
            // Cleared before the hero is drawn, so on this page the location card ignores clicks,
            // since the full list is drawn further down. A caller that draws DrawHero alone must
            // assign ShowLocations before that call for the card to open anything.
            ShowLocations = null;

            int hero = HeroHeight(width);
            DrawHero(sb, new Rectangle(x, y, width, hero));
            y += hero + 8;

            PoolStatus(sb, new Rectangle(x + 4, y, width - 8, 40), compact: false);
            // 40 px of pool status plus a 10 px gap.
            y += 50;

            // Every country with working proxies, and its servers.
            y += DrawLocations(sb, x, y, width);
            // The total height used, so the caller can place what follows.
            return y - start;
        }

        /// <summary>The searchable list: every country with working proxies, and its servers.</summary>
        public static int DrawLocations(SpriteBatch sb, int x, int y, int width)
        {
            Proxy.EnsureLoaded();
            ProxyPool.Start();
            int start = y;

            // Search and sort.
            var search = new Rectangle(x, y, Math.Max(160, width - 300), 32);
            // Field returns the edited text each frame, limited to 40 characters.
            _search = HubKit.Field(sb, "px:search", search, _search, "Search a country", 40, HubIcon.Texture("Images/UI/Cursor_2"), false);

            string[] sortNames = { "Fastest", "A-Z", "Most servers" };
            int sx = search.Right + 8;
            // Chips are laid left to right, each 20 px wider than its label. Chip never reports a
            // click on the active chip, so re-picking the current sort does nothing.
            for (int i = 0; i < sortNames.Length; i++)
            {
                int w = (int)HubKit.Measure(sortNames[i], 0.68f) + 20;
                if (Chip(sb, "px:sort:" + i, new Rectangle(sx, y + 2, w, 28), sortNames[i], _sort == i, Theme.Accent))
                    _sort = i;
                sx += w + 5;
            }
            y += 44;

            // Country data is fetched fresh on every frame; the filter and sort build new lists
            // rather than changing it.
            var all = ProxyPool.Countries();
            string query = _search.Trim();
            // A country matches if its display name contains the query or its code equals it,
            // ignoring case. So "de" matches the code DE and also any name containing "de".
            if (query.Length > 0)
                all = all.Where(c => CountryNames.Name(c.Code).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                                  || c.Code.Equals(query, StringComparison.OrdinalIgnoreCase)).ToList();
            // A-Z sorts by display name. Most servers sorts by server count, with ties going to
            // the lower best ping. Anything else sorts by best ping, lowest first.
            all = _sort switch
            {
                1 => all.OrderBy(c => CountryNames.Name(c.Code)).ToList(),
                2 => all.OrderByDescending(c => c.Servers).ThenBy(c => c.BestPing).ToList(),
                _ => all.OrderBy(c => c.BestPing).ToList(),
            };

            // Fastest anywhere.
            if (query.Length == 0) y += FastestRow(sb, x, y, width) + 6;

            // Favourites first, then everything.
            var favs = all.Where(c => Proxy.FavoriteCountries.Contains(c.Code)).ToList();
            if (favs.Count > 0)
            {
                y += Heading(sb, "Favorites", x, y);
                foreach (var c in favs) { y += CountryRow(sb, c, x, y, width, "fav") + 4; }
                y += 8;
            }

            // The count is that of the filtered list, favourites included.
            y += Heading(sb, query.Length > 0 ? "Results (" + all.Count + ")" : "All countries (" + all.Count + ")", x, y);
            // The empty box explains either that nothing matches the search or that the first
            // search is still running.
            if (all.Count == 0)
                y += Empty(sb, x, y, width,
                    query.Length > 0 ? "No country with working proxies matches." : "Finding working proxies...",
                    query.Length > 0 ? "Try another name, or wait: new ones keep coming."
                                     : "The first time this takes a minute. They are tested for real, so the ones here connect.");
            foreach (var c in all) y += CountryRow(sb, c, x, y, width, "all") + 4;

            return y - start;
        }

        static int FastestRow(SpriteBatch sb, int x, int y, int width)
        {
            var r = new Rectangle(x, y, width, 52);
            // Shown as selected only while the proxy is on and in Fastest mode.
            bool on = Proxy.Enabled && Proxy.Mode == ProxyMode.Fastest;
            bool hover = HubInput.In(r);
            if (hover && HubInput.Hover("px:row:fast", "Connect through the best proxy anywhere"))
            { Proxy.UseFastest(); HubInput.Sound(12); }

            RowBack(sb, r, "px:row:fast", hover, on);
            HubIcon.Item(290).Draw(sb, new Rectangle(r.X + 18, r.Y + 12, 28, 28), Color.White, 2f);
            HubKit.Text(sb, "Fastest location", r.X + 62, r.Y + 8, Color.White, 0.84f);

            // The same call CountryRow makes with a country code, here with null and a limit of
            // one.
            var best = ProxyPool.Best(null, 1);
            // The subtitle is clipped to leave 200 px for the signal bars and the chip on the
            // right.
            HubKit.Text(sb, best.Count > 0 ? "Right now: " + CountryNames.Name(best[0].Country) + ", " + best[0].Ping + " ms" : "Picks the best server anywhere",
                r.X + 62, r.Y + 29, Theme.Muted, 0.66f, r.Width - 200);
            if (best.Count > 0) Signal(sb, new Rectangle(r.Right - 60, r.Y + 15, 22, 22), best[0].Ping);

            if (on) HubKit.Chip(sb, "Selected", r.Right - 72, r.Y + 16, Green * 0.35f, Color.White, 0.62f, true);
            return r.Height;
        }

        /// <summary>A country: flag, number of working servers, how fast, and its servers under it.</summary>
        static int CountryRow(SpriteBatch sb, ProxyPool.CountryInfo country, int x, int y, int width, string list)
        {
            // The id includes the list name, so the Favorites copy and the All copy keep separate
            // hover, click and animation state.
            string id = "px:c:" + list + ":" + country.Code;
            bool open = _expanded == list + country.Code;
            // Up to 12 servers are fetched, and only while the row is open.
            var servers = open ? ProxyPool.Best(country.Code, 12) : null;
            // Row height is 52, plus 8, 34 per server and 4 when open. Three servers give 52 + 8 +
            // 102 + 4 = 166.
            int height = 52 + (open ? 8 + servers.Count * 34 + 4 : 0);

            var r = new Rectangle(x, y, width, 52);
            // Rows outside the view skip drawing and input but still return their full height, so
            // everything below stays in place.
            if (!HubInput.Visible(new Rectangle(x, y, width, height))) return height;

            // A country also counts as selected when one of its servers is chosen, since Server
            // mode keeps the country code as well.
            bool selected = Proxy.Enabled && ((Proxy.Mode == ProxyMode.Country && Proxy.Country == country.Code)
                                            || (Proxy.Mode == ProxyMode.Server && Proxy.Country == country.Code));
            // The buttons on the right, decided before the row so a button click is not a row click.
            var starR = new Rectangle(r.Right - 112, r.Y + 14, 24, 24);
            var openR = new Rectangle(r.Right - 40, r.Y + 12, 28, 28);
            // Clicks over the star or the open button are kept off the row, so pressing them does
            // not also switch to this country.
            bool over = HubInput.In(starR) || HubInput.In(openR);
            bool rowHover = HubInput.In(r) && !over;
            if (rowHover && HubInput.Hover(id, "Connect through " + CountryNames.Name(country.Code)))
            { Proxy.UseCountry(country.Code); HubInput.Sound(12); }

            RowBack(sb, r, id, rowHover, selected);

            if (open)
                HubKit.Box(sb, new Rectangle(x + 10, r.Bottom - 6, width - 20, height - 46), new Color(8, 10, 20) * 0.45f);

            CountryFlags.Draw(sb, country.Code, new Rectangle(r.X + 16, r.Y + 14, 36, 24));
            HubKit.Text(sb, CountryNames.Name(country.Code), r.X + 64, r.Y + 8, Color.White, 0.84f, r.Width - 250);
            string stats = country.Servers + (country.Servers == 1 ? " server" : " servers") + " · best " + country.BestPing + " ms";
            HubKit.Text(sb, stats, r.X + 64, r.Y + 29, Theme.Muted, 0.66f, r.Width - 250);

            if (selected) HubKit.Chip(sb, "Selected", r.Right - 196, r.Y + 16, Green * 0.35f, Color.White, 0.62f, true);

            // A favourite is one click away.
            bool fav = Proxy.FavoriteCountries.Contains(country.Code);
            if (HubKit.BareIcon(sb, id + ":star", starR, HubIcon.Texture(fav ? "Images/UI/ButtonFavoriteActive" : "Images/UI/ButtonFavoriteInactive"), fav ? "Remove from favorites" : "Add to favorites", Color.White, 2f))
            { Proxy.ToggleFavorite(country.Code); HubInput.Sound(12); }

            // How strong the fastest of them is.
            Signal(sb, new Rectangle(r.Right - 78, r.Y + 15, 22, 22), country.BestPing);

            // The servers of the country, without leaving the page.
            if (HubKit.BareIcon(sb, id + ":open", openR, HubIcon.Texture(open ? "Images/UI/ButtonDelete" : "Images/UI/ButtonPlay"),
                open ? "Hide the servers" : "Show the servers", Color.White, 1f))
            { _expanded = open ? null : list + country.Code; HubInput.Sound(12); }

            if (open)
            {
                // Server rows start 6 px below the country row, are indented 20 px, and are 30
                // tall with a 34 px step, which matches the height worked out above.
                int ry = r.Bottom + 6;
                foreach (var s in servers)
                {
                    ServerRow(sb, s, new Rectangle(x + 20, ry, width - 40, 30), id);
                    ry += 34;
                }
            }
            return height;
        }

        static void ServerRow(SpriteBatch sb, ProxyServer server, Rectangle r, string parent)
        {
            // The id is nested under the country row's id, so the same server in two lists keeps
            // separate state.
            string id = parent + ":" + server.Key;
            // Selected only in Server mode with a matching key; Country mode highlights the
            // country row instead.
            bool selected = Proxy.Enabled && Proxy.Mode == ProxyMode.Server && Proxy.ServerKey == server.Key;
            bool hover = HubInput.In(r);
            HubKit.Fill(sb, r, (selected ? Color.Lerp(Theme.Slot, Green, 0.3f) : Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(id, hover, 0.2f))) * 0.9f);

            HubKit.Chip(sb, server.ProtocolName, r.X + 6, r.Y + 5, ProtocolColor(server.Protocol) * 0.4f, Color.White, 0.56f);
            HubKit.Text(sb, server.Address, r.X + 72, r.Y + 7, Theme.Text, 0.68f);
            string where = string.IsNullOrEmpty(server.City) ? "" : server.City;
            // The city column starts 250 px in and keeps 300 px free for ping, reliability and
            // buttons, with at least 10 px.
            HubKit.Text(sb, where, r.X + 250, r.Y + 7, Theme.Muted, 0.64f, Math.Max(10, r.Width - 250 - 300));

            HubKit.Text(sb, server.Ping + " ms", r.Right - 288, r.Y + 7, PingColor(server.Ping), 0.66f);
            // Reliability is scaled to a whole percent, so 0.874 shows as "87% ok".
            HubKit.Text(sb, ((int)Math.Round(server.Reliability * 100f)) + "% ok", r.Right - 228, r.Y + 7, Theme.Muted, 0.62f);

            bool mine = Proxy.IsMine(server);
            // The label switches to "Kept" once Proxy.IsMine reports the server, and !mine is
            // passed as the button's final flag.
            if (HubKit.Button(sb, id + ":keep", new Rectangle(r.Right - 160, r.Y + 3, 70, 24), mine ? "Kept" : "Keep", Theme.Slot,
                "Keep it in My Proxies", !mine))
            { Proxy.KeepServer(server); HubInput.Sound(12); }
            if (HubKit.Button(sb, id + ":use", new Rectangle(r.Right - 84, r.Y + 3, 80, 24), selected ? "In use" : "Use", selected ? Theme.Slot : Green * 0.5f,
                "Always connect through this server (others of the country if it fails)", !selected))
            { Proxy.UseServer(server); HubInput.Sound(12); }
        }

        /// <summary>Proxies the player owns: typed by hand, or kept from Locations.</summary>
        public static int DrawMine(SpriteBatch sb, int x, int y, int width)
        {
            Proxy.EnsureLoaded();
            int start = y;

            HubIcon.Item(327).Draw(sb, new Rectangle(x + 2, y + 2, 24, 24), Color.White, 2f);
            HubKit.Text(sb, "Your own proxies", x + 34, y + 4, Theme.Accent, 0.9f);
            HubKit.Text(sb, "A proxy you trust or pay for, or ones you kept from the list. SOCKS5, SOCKS4 and HTTP, with a login if needed.", x + 34, y + 27, Theme.Muted, 0.68f, width - 40);
            y += 56;

            // The field is at least 200 px wide and leaves 128 px for the Add button.
            var f = new Rectangle(x, y, Math.Max(200, width - 128), 34);
            _newProxy = HubKit.Field(sb, "px:new", f, _newProxy, "1.2.3.4:1080  or  user:pass@1.2.3.4:1080", 200, HubIcon.Item(327));
            // Enter counts as pressing Add, but only while the add field has focus.
            bool enter = HubInput.Focus == "px:new" && Main.inputTextEnter;
            // The outer trimmed-length test also guards the Enter path. The untrimmed text and the
            // chosen protocol go to Proxy.AddMine.
            if ((HubKit.Button(sb, "px:add", new Rectangle(f.Right + 8, y, 120, 34), "Add", Green * 0.55f, null,
                _newProxy.Trim().Length > 0, HubIcon.Item(327)) || enter) && _newProxy.Trim().Length > 0)
            {
                var error = Proxy.AddMine(_newProxy, _newProtocol);
                _addError = error;
                // The input is cleared only on success; on failure the text stays for editing and
                // the error is shown below.
                if (error == null) { _newProxy = ""; HubInput.Sound(10); }
            }
            y += 42;

            // What kind of server it is: the format does not always say, and SOCKS4 looks like nothing else.
            HubKit.Text(sb, "Type", x + 2, y + 6, Theme.Muted, 0.68f);
            int cx = x + 50;
            foreach (var p in new[] { ProxyProtocol.Socks5, ProxyProtocol.Socks4, ProxyProtocol.Http })
            {
                // A throwaway ProxyServer is used only to get the display name for the protocol.
                string label = new ProxyServer { Protocol = p }.ProtocolName;
                int cw = (int)HubKit.Measure(label, 0.68f) + 22;
                if (Chip(sb, "px:proto:" + p, new Rectangle(cx, y, cw, 28), label, _newProtocol == p, ProtocolColor(p)))
                    _newProtocol = p;
                cx += cw + 6;
            }
            // The hint is clipped to the space left after the last chip.
            HubKit.Text(sb, "(or write socks4:// or http:// before it)", cx + 6, y + 7, Theme.Muted * 0.8f, 0.6f, x + width - cx - 10);
            y += 36;

            // The error line adds 22 px, and only while an error is set.
            if (_addError != null) { HubKit.Text(sb, _addError, x + 2, y, Theme.Danger, 0.66f, width); y += 22; }
            y += 6;

            var mine = Proxy.Mine;
            if (mine.Count == 0) y += Empty(sb, x, y, width, "No proxies of your own yet.", "Add one above, or press Keep on a server in Locations.");
            foreach (var server in mine) { y += MineRow(sb, server, x, y, width) + 6; }
            return y - start;
        }

        static int MineRow(SpriteBatch sb, ProxyServer server, int x, int y, int width)
        {
            var r = new Rectangle(x, y, width, 52);
            string id = "px:m:" + server.Key;
            // Selected only in Custom mode with a matching key, separate from the Server mode used
            // by Locations.
            bool selected = Proxy.Enabled && Proxy.Mode == ProxyMode.Custom && Proxy.CustomKey == server.Key;
            bool hover = HubInput.In(r);
            // The row gets no hover highlight; only its buttons respond.
            RowBack(sb, r, id, false, selected);

            // An empty country code falls back to the "xx" flag.
            CountryFlags.Draw(sb, server.Country.Length > 0 ? server.Country : "xx", new Rectangle(r.X + 16, r.Y + 14, 36, 24));
            HubKit.Text(sb, server.Address + (string.IsNullOrEmpty(server.Username) ? "" : "  (login)"), r.X + 64, r.Y + 8, Color.White, 0.8f, r.Width - 400);
            string detail;
            Color detailColor;
            // Untested servers say so. A server counts as working when it has no strikes and a
            // ping of zero or more. Anything else is shown as not working, in the danger colour.
            if (!server.Tested) { detail = "Not tested yet"; detailColor = Theme.Muted; }
            else if (server.Strikes == 0 && server.Ping >= 0) { detail = server.ProtocolName + " · " + server.Ping + " ms" + (server.CountryName.Length > 0 ? " · " + server.CountryName : ""); detailColor = PingColor(server.Ping); }
            else { detail = server.ProtocolName + " · not working right now"; detailColor = Theme.Danger; }
            HubKit.Text(sb, detail, r.X + 64, r.Y + 29, detailColor, 0.64f, r.Width - 400);

            // Buttons are placed right to left. With r.Right at 1000: delete at 954, Test at 870,
            // Use at 778.
            int bx = r.Right - 12;
            bx -= 34;
            if (HubKit.IconButton(sb, id + ":del", new Rectangle(bx, r.Y + 11, 30, 30), HubIcon.Item(348), "Remove it")) { Proxy.RemoveMine(server); HubInput.Sound(11); }
            bx -= 84;
            if (HubKit.Button(sb, id + ":test", new Rectangle(bx, r.Y + 11, 78, 30), "Test", Theme.Slot, "Tests a real connection through it")) { ProxyPool.TestNow(server); HubInput.Sound(12); }
            bx -= 92;
            if (HubKit.Button(sb, id + ":use", new Rectangle(bx, r.Y + 11, 86, 30), selected ? "In use" : "Use", selected ? Theme.Slot : Green * 0.55f,
                "Connect through this proxy", !selected))
            { Proxy.UseCustom(server); HubInput.Sound(12); }
            return r.Height;
        }

        /// <summary>The other page: what background searching may do, and how it went.</summary>
        public static int DrawSettings(SpriteBatch sb, int x, int y, int width)
        {
            Proxy.EnsureLoaded();
            int start = y;

            // How connecting behaves.
            y += Heading(sb, "Connection", x, y);
            // The toggle writes FallbackDirect and saves at once.
            y += Toggle(sb, "px:t:direct", "If no proxy works, connect directly",
                "Off (privacy first): the connection fails instead of showing your IP.",
                Proxy.FallbackDirect, v => { Proxy.FallbackDirect = v; Proxy.Save(); }, x, y, width) + 6;
            // The switch shows the opposite of Paused, so switching it on clears Paused.
            y += Toggle(sb, "px:t:search", "Find and test proxies in the background",
                "Keeps the list fresh from the moment the game starts. While you play online it tests slowly.",
                !ProxyPool.Paused, v => ProxyPool.Paused = !v, x, y, width) + 14;

            // What has been found so far.
            y += Heading(sb, "Search", x, y);
            var box = new Rectangle(x, y, width, 74);
            HubKit.Box(sb, box, new Color(10, 12, 24) * 0.5f);
            // Four stat cells: found, tested, working and countries; the working cell (index 2) is
            // drawn in green.
            var numbers = new[] {
                (ProxyPool.KnownCount.ToString("N0"), "found"),
                (ProxyPool.TestedCount.ToString("N0"), "tested"),
                (ProxyPool.WorkingCount.ToString("N0"), "working"),
                (ProxyPool.Countries().Count.ToString(), "countries")
            };
            // The cells share width − 20 equally, starting 10 px in.
            int cw = (width - 20) / numbers.Length;
            for (int i = 0; i < numbers.Length; i++)
            {
                var cell = new Rectangle(x + 10 + i * cw, y + 10, cw, 54);
                HubKit.TextCentered(sb, numbers[i].Item1, new Rectangle(cell.X, cell.Y, cell.Width, 28), i == 2 ? Green : Color.White, 1f);
                HubKit.TextCentered(sb, numbers[i].Item2, new Rectangle(cell.X, cell.Y + 30, cell.Width, 18), Theme.Muted, 0.64f);
            }
            y += box.Height + 10;

            // Buttons.
            int bw = Math.Min(200, (width - 16) / 3);
            // bw, set just above, is at most 200 px, or a third of the width after the two 8 px
            // gaps.
            var refreshButton = new Rectangle(x, y, bw, 32);
            // While the activity text starts with "Downloading", !busy is passed to the reload
            // button.
            bool busy = ProxyPool.Activity != null && ProxyPool.Activity.StartsWith("Downloading");
            if (HubKit.Button(sb, "px:refresh", refreshButton, "Reload the lists", Theme.On * 0.55f, "Downloads every list again and tests what is new", !busy, HubIcon.Item(509)))
            { ProxyPool.Refresh(); HubInput.Sound(12); }
            if (HubKit.Button(sb, "px:retest", new Rectangle(x + bw + 8, y, bw, 32), "Test the good ones", Theme.Slot, "Tests the working proxies again now", true, HubIcon.Item(3099)))
            { ProxyPool.RetestWorking(); HubInput.Sound(12); }
            if (HubKit.Button(sb, "px:reset", new Rectangle(x + (bw + 8) * 2, y, bw, 32), "Start over", Theme.Slot, "Forgets every result and searches from zero", true, HubIcon.Item(348)))
            { ProxyPool.Reset(); HubInput.Sound(11); }
            y += 40;

            HubKit.Text(sb, "Lists updated " + Ago(ProxyPool.ListsUpdated) + ". Each proxy is tested with a real connection that carries Terraria's first packet, twice, and again every few minutes.",
                x + 2, y, Theme.Muted, 0.62f, width);
            y += 28;

            // The proxy lists, each with how many it listed and how many of them work.
            y += Heading(sb, "Proxy lists", x, y);
            // Working servers are counted per Source, and each list looks up its own number by
            // src.Name.
            var foundWhere = ProxyPool.Best(null, int.MaxValue).GroupBy(s => s.Source).ToDictionary(g => g.Key, g => g.Count());
            foreach (var src in ProxyPool.Sources)
            {
                var sr = new Rectangle(x, y, width, 40);
                string id = "px:src:" + src.Name;
                bool hover = HubInput.In(sr);
                // A click anywhere on the row flips the list on or off and saves; the tooltip
                // shows the list's URL.
                if (hover && HubInput.Hover(id, src.Url)) { src.Enabled = !src.Enabled; Proxy.Save(); HubInput.Sound(12); }

                HubKit.Box(sb, sr, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(id, hover, 0.2f)) * HubPrefs.Opacity);
                // A list that mixes protocols says so.
                HubKit.Chip(sb, src.Mixed ? "MIXED" : new ProxyServer { Protocol = src.Protocol }.ProtocolName,
                    sr.X + 10, sr.Y + 10, ProtocolColor(src.Protocol) * 0.4f, Color.White, 0.56f);
                HubKit.Text(sb, src.Name, sr.X + 80, sr.Y + 11, src.Enabled ? Theme.Text : Theme.Muted, 0.74f, sr.Width - 400);
                // TryGetValue leaves n at 0 for a list with no working server.
                foundWhere.TryGetValue(src.Name, out int n);
                // A download error wins. Otherwise, counts appear only once the list has
                // downloaded something, and the text stays empty before that.
                string foundText = src.Error != null ? "could not download"
                    : src.Downloaded > 0 ? src.Downloaded.ToString("N0") + " listed · " + n + " working" : "";
                HubKit.Text(sb, foundText, sr.Right - 300, sr.Y + 12, src.Error != null ? Theme.Danger : Theme.Muted, 0.64f, 230);

                HubKit.Switch(sb, id + ":sw", new Rectangle(sr.Right - 56, sr.Y + 9, 44, 22), src.Enabled, hover);
                y += 44;
            }
            y += 10;

            // Addresses the player does not want to use.
            y += Heading(sb, "Never use addresses starting with", x, y);
            int bx = x;
            // ToList iterates over a copy, so removing a prefix from Blocked inside the loop does
            // not change the collection being enumerated.
            foreach (string pre in ProxyPool.Blocked.ToList())
            {
                // The chip width fits the prefix with its trailing "*" plus room for the remove
                // icon.
                int w = (int)HubKit.Measure(pre + "*", 0.7f) + 40;
                var chip = new Rectangle(bx, y, w, 28);
                HubKit.Box(sb, chip, Theme.Danger * 0.35f);
                HubKit.Text(sb, pre + "*", chip.X + 10, chip.Y + 6, Color.White, 0.7f);
                if (HubKit.BareIcon(sb, "px:unblock:" + pre, new Rectangle(chip.Right - 22, chip.Y + 7, 14, 14), HubIcon.Texture("Images/UI/SearchCancel"), "Allow it again"))
                { ProxyPool.Blocked.Remove(pre); Proxy.Save(); }
                bx += w + 6;
            }
            // The field sits just after the last chip on the same line.
            var addBlock = new Rectangle(bx, y - 2, 170, 32);
            _newBlock = HubKit.Field(sb, "px:block", addBlock, _newBlock, "e.g. 103.21.", 20);
            // Only a trimmed prefix longer than two characters is accepted: "12." is added, "12"
            // is not.
            if (HubInput.Focus == "px:block" && Main.inputTextEnter && _newBlock.Trim().Length > 2)
            {
                ProxyPool.Blocked.Add(_newBlock.Trim());
                _newBlock = "";
                Proxy.Save();
            }
            y += 40;
            HubKit.Text(sb, "45.74.* proxies answer the tests now and then but drop the game, so they are blocked by default. Press Enter to add one.", x + 2, y, Theme.Muted, 0.62f, width);
            y += 26;
            return y - start;
        }

        // ------------------------------------------------------------------ pieces

        static void RowBack(SpriteBatch sb, Rectangle r, string id, bool hover, bool selected)
        {
            // Hover and selection use separate animations, the second under id + ":sel".
            float h = HubInput.Anim(id, hover, 0.2f);
            float s = HubInput.Anim(id + ":sel", selected, 0.2f);
            // The hover colour is blended towards a green-tinted card by the selection amount.
            Color c = Color.Lerp(Color.Lerp(Theme.Card, Theme.CardHover, h), Color.Lerp(Theme.Card, Green, 0.22f), s);
            HubKit.Box(sb, r, c * HubPrefs.Opacity);
            // A thin green stripe on the left fades in with the selection amount and is skipped
            // once it is nearly gone.
            if (s > 0.01f) HubKit.Fill(sb, new Rectangle(r.X + 5, r.Y + 10, 3, r.Height - 20), Green * s);
        }

        /// <summary>Four bars, the way a phone shows signal. One look tells how strong a proxy is.</summary>
        internal static void Signal(SpriteBatch sb, Rectangle r, int ping)
        {
            // A negative ping means no bars. Under 150 ms gives 4 bars, under 300 gives 3, under
            // 600 gives 2, and anything slower gives 1. So 220 ms shows three bars.
            int level = ping < 0 ? 0 : ping < 150 ? 4 : ping < 300 ? 3 : ping < 600 ? 2 : 1;
            var color = PingColor(ping);
            // Each bar is (width − 6) / 4 wide with 2 px gaps. A 22 px box gives 4 px bars at
            // offsets 0, 6, 12 and 18, with heights 5, 11, 16 and 22.
            int bar = (r.Width - 6) / 4;
            for (int i = 0; i < 4; i++)
            {
                int h = r.Height * (i + 1) / 4;
                HubKit.Fill(sb, new Rectangle(r.X + i * (bar + 2), r.Bottom - h, bar, h), i < level ? color : Theme.Muted * 0.25f);
            }
            // Every signal shares the hover id "px:sig"; the tooltip gives the ping or says it is
            // untested.
            if (HubInput.In(r)) HubInput.Hover("px:sig", ping < 0 ? "Not tested" : ping + " ms round trip");
        }

        internal static Color PingColor(int ping)
        {
            // The thresholds are the same as Signal's, so bar count and colour always agree.
            if (ping < 0) return Theme.Muted;
            if (ping < 150) return Green;
            if (ping < 300) return new Color(190, 225, 90);
            if (ping < 600) return new Color(255, 190, 80);
            return new Color(240, 100, 90);
        }

        /// <summary>
        /// Socks4 and Http have their own colours; every other protocol, Socks5 included, gets the
        /// default teal-green.
        /// </summary>
        internal static Color ProtocolColor(ProxyProtocol protocol) => protocol switch
        {
            ProxyProtocol.Socks4 => new Color(120, 170, 255),
            ProxyProtocol.Http => new Color(255, 170, 90),
            _ => new Color(80, 220, 160),
        };

        static int Heading(SpriteBatch sb, string text, int x, int y)
        {
            HubKit.Text(sb, text, x + 2, y, Theme.Text, 0.8f);
            // Headings always take 24 px, whatever their text.
            return 24;
        }

        static int Empty(SpriteBatch sb, int x, int y, int width, string title, string text)
        {
            var r = new Rectangle(x, y, width, 62);
            HubKit.Box(sb, r, new Color(10, 12, 24) * 0.45f);
            HubIcon.Item(4766).Draw(sb, new Rectangle(r.X + 16, r.Y + 15, 32, 32), Color.White * 0.85f, 2f);
            HubKit.Text(sb, title, r.X + 60, r.Y + 12, Theme.Text, 0.78f);
            HubKit.Text(sb, text, r.X + 60, r.Y + 34, Theme.Muted, 0.64f, r.Width - 70);
            // Empty takes 70 px: a 62 px box and an 8 px gap.
            return r.Height + 8;
        }

        static bool Chip(SpriteBatch sb, string id, Rectangle r, string label, bool active, Color color)
        {
            bool hover = HubInput.In(r);
            // An active chip never reports a click, so re-selecting it plays no sound and changes
            // nothing.
            bool clicked = hover && HubInput.Hover(id, null) && !active;
            if (clicked) HubInput.Sound(12);
            // The highlight stays lit while the chip is active, not only on hover.
            float h = HubInput.Anim(id, hover || active, 0.2f);
            Color c = active ? Color.Lerp(Theme.Slot, color, 0.45f) : Color.Lerp(Theme.Card, Theme.CardHover, h);
            HubKit.Box(sb, r, c * HubPrefs.Opacity);
            HubKit.Text(sb, label, r.X + 10, r.Y + 6, active ? Color.White : Theme.Text, 0.68f);
            return clicked;
        }

        static int Toggle(SpriteBatch sb, string id, string title, string tip, bool on, Action<bool> set, int x, int y, int width)
        {
            var r = new Rectangle(x, y, width, 52);
            bool hover = HubInput.In(r);
            // on is flipped locally so this frame already draws the new state; storing it is left
            // to the set callback.
            if (hover && HubInput.Hover(id, null)) { set(!on); on = !on; HubInput.Sound(12); }
            HubKit.Box(sb, r, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(id, hover, 0.2f)) * HubPrefs.Opacity);
            HubKit.Text(sb, title, r.X + 14, r.Y + 8, on ? Theme.Text : Theme.Muted, 0.78f, r.Width - 90);
            HubKit.Text(sb, tip, r.X + 14, r.Y + 29, Theme.Muted, 0.62f, r.Width - 90);
            HubKit.Switch(sb, id + ":sw", new Rectangle(r.Right - 58, r.Y + 15, 44, 22), on, hover);
            return r.Height;
        }

        static string Ago(DateTime time)
        {
            // DateTime.MinValue stands for lists that have never been updated.
            if (time == DateTime.MinValue) return "never";
            var s = DateTime.Now - time;
            // Under a minute shows "just now", under an hour whole minutes, and otherwise whole
            // hours rounded down, so 95 minutes shows "1 h ago".
            return s.TotalMinutes < 1 ? "just now" : s.TotalHours < 1 ? (int)s.TotalMinutes + " min ago" : (int)s.TotalHours + " h ago";
        }
    }
}
