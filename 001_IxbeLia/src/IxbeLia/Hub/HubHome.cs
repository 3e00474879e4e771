/*
 * Draws the hub's home page as one vertical stack: a welcome banner, a row of quick buttons, then
 * favorites, features that are on, pinned action tiles, recently used features and section tiles.
 * Each helper draws at the current y and returns its own height, Draw adds these up, and the sum
 * is returned so the caller knows how tall the page is. Input is handled during drawing, through
 * HubKit.Button and HubInput.Hover, so a press acts in the same frame the control is drawn. The
 * class keeps no state of its own besides the shared turn-all-off feature.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>"Home": everything important, in one glance. Your favorites keep
    /// their slot, whatever you are switching on right now is always listed, and
    /// anything you pinned yourself is a card you can press to run.</summary>
    internal static class HubHome
    {
        /// <summary>
        /// Re-read on every use instead of cached, so a change to HubTheme.Current shows on the
        /// next draw.
        /// </summary>
        private static HubTheme Theme => HubTheme.Current;

        /// <summary>
        /// Returns the pixels used below the starting y, not the final y.
        /// </summary>
        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            y += Welcome(sb, x, y, width);
            y += QuickButtons(sb, x, y, width);

            // Saved favorite ids that HubCatalog.Find cannot resolve come back null and are
            // dropped, so the count and cards cover only features that still exist.
            var favorites = HubPrefs.Favorites.Select(HubCatalog.Find).Where(f => f != null).ToList();
            // A null count tells Heading to draw no chip, so an empty list shows no "0".
            y += Heading(sb, "Favorites", HubIcon.Texture("Images/UI/ButtonFavoriteActive"), x, y, width,
                favorites.Count > 0 ? favorites.Count.ToString() : null);
            if (favorites.Count == 0)
                y += ClientHub.EmptyNote(sb, x, y, width, HubIcon.Texture("Images/UI/ButtonFavoriteInactive"),
                    "No favorites yet", "Click the star next to any feature (or right click it) to pin it here.");
            else
                y += ClientHub.DrawCards(sb, favorites, x, y, width);

            // ---- what is on right now
            var active = ClientHub.ActiveFeatures().ToList();
            y += Heading(sb, "On right now", HubIcon.Item(2274), x, y, width,
                active.Count > 0 ? active.Count.ToString() : null);
            if (active.Count == 0)
                y += ClientHub.EmptyNote(sb, x, y, width, HubIcon.Item(8), "Nothing is on",
                    "Everything you turn on shows up here, so you can turn it off quickly.");
            else
                y += ClientHub.DrawCards(sb, active, x, y, width);

            // ---- pinned buttons
            y += Heading(sb, "My buttons", HubIcon.Item(1923), x, y, width, null);
            y += HubToolkit.DrawActionTiles(sb, x, y, width);

            // ---- recently used
            var recent = HubPrefs.Recent.Select(HubCatalog.Find).Where(f => f != null && !favorites.Contains(f))
                .Take(6).ToList();
            // Recent features already shown as favorites are left out and at most six are kept;
            // unlike favorites and active features, an empty list hides the whole heading instead
            // of showing an empty note.
            if (recent.Count > 0)
            {
                y += Heading(sb, "Recently used", HubIcon.Item(3099), x, y, width, null);
                y += ClientHub.DrawCards(sb, recent, x, y, width);
            }

            // ---- every section one press away, for people who browse by area
            y += Heading(sb, "Explore", HubIcon.Item(4766), x, y, width, null);
            y += SectionTiles(sb, x, y, width);

            // Total height used, summed from every part's returned height.
            return y - top;
        }

        /// <summary>Section title with an icon and a faint rule leading to the right edge.</summary>
        private static int Heading(SpriteBatch sb, string title, HubIcon icon, int x, int y, int width, string count)
        {
            icon.Draw(sb, new Rectangle(x + 2, y + 2, 22, 22), Color.White);
            // The title starts 30 pixels in, leaving room for the 22 pixel icon.
            HubKit.Text(sb, title, x + 30, y + 4, Theme.Accent, 0.92f);
            float end = HubKit.Measure(title, 0.92f);
            if (count != null)
            {
                // The chip sits just past the title, and end grows by the chip's width plus 8 so
                // the rule starts after it.
                end += HubKit.Chip(sb, count, (int)(x + 38 + end), y + 3, font: 0.66f).Width + 8;
            }
            // The rule fills what is left to the right edge; the clamp at zero keeps a very long
            // title from giving it a negative width.
            HubKit.Line(sb, (int)(x + 40 + end), y + 14, System.Math.Max(0, (int)(width - 44 - end)),
                Theme.Muted * 0.15f);
            // Every heading takes a fixed 32 pixels, whatever it draws.
            return 32;
        }

        /// <summary>The opening banner: who you are, where you are, and how busy the client is.</summary>
        private static int Welcome(SpriteBatch sb, int x, int y, int width)
        {
            var banner = new Rectangle(x, y, width, 92);
            HubKit.Box(sb, banner, Color.Lerp(Theme.Card, Theme.Slot, 0.35f) * HubPrefs.Opacity);

            // a slow lit stripe drifting across the banner
            float drift = (float)(Main.GlobalTimeWrappedHourly * 0.25 % 1.0);
            // drift cycles 0 to 1 once every four seconds of game time, and the stripe travels
            // from 100 pixels left of the banner to 100 pixels past its right edge, so it enters
            // and leaves unseen. Example: width 600 and drift 0.5 put stripeX at banner.X + 300.
            int stripeX = banner.X + (int)((banner.Width + 200) * drift) - 100;
            // Sixty one-pixel columns whose alpha peaks at 0.035 in the middle (i = 30) and fades
            // linearly toward both ends; columns within 6 pixels of the banner's sides are
            // skipped.
            for (int i = 0; i < 60; i++)
            {
                int cx = stripeX + i;
                if (cx > banner.X + 6 && cx < banner.Right - 6)
                    HubKit.Fill(sb, new Rectangle(cx, banner.Y + 4, 1, banner.Height - 8),
                        Color.White * (0.035f * (1f - System.Math.Abs(i - 30) / 30f)));
            }

            // your actual head, on its own dark square
            var player = Main.LocalPlayer;
            var faceBox = new Rectangle(banner.X + 12, banner.Y + 12, 68, 68);
            HubKit.Box(sb, faceBox, Theme.Sidebar * (HubPrefs.Opacity * 0.6f));
            // The head is drawn only for an active player; the dark square is drawn regardless.
            if (player != null && player.active)
                HubKit.Head(sb, player, new Vector2(faceBox.Center.X, faceBox.Center.Y), 1.9f);

            // Falls back to "adventurer" when there is no player or the name is empty.
            string playerName = player != null && !string.IsNullOrEmpty(player.name) ? player.name : "adventurer";
            HubKit.Title(sb, "Welcome back, " + playerName + "!", faceBox.Right + 14, banner.Y + 12, width - 260,
                font: 0.62f);
            HubKit.Text(sb, WhereText(), faceBox.Right + 16, banner.Y + 50, Theme.Muted, 0.76f, width - 280);

            // ---- little stats on the right
            int active = ClientHub.ActiveFeatures().Count();
            // Stats are laid out right to left: each call returns its box's left edge, and the
            // next box ends 8 pixels before it.
            int right = banner.Right - 12;
            right = Stat(sb, right, banner.Y + 16, active.ToString(), "on", Theme.On);
            right = Stat(sb, right - 8, banner.Y + 16, HubPrefs.Favorites.Count.ToString(), "favorites", Theme.Accent);
            return banner.Height + 10;
        }

        private static int Stat(SpriteBatch sb, int right, int y, string number, string label, Color color)
        {
            // The box is as wide as the wider of the label and the big number at 0.6 scale, plus
            // 20 pixels of padding.
            float w = System.Math.Max(HubKit.Measure(label, 0.68f), HubKit.BigFont.MeasureString(Languages.L10n.T(number)).X * 0.6f) + 20;
            var box = new Rectangle((int)(right - w), y, (int)w, 60);
            HubKit.Box(sb, box, Theme.Sidebar * HubPrefs.Opacity);
            float numberWidth = HubKit.BigFont.MeasureString(Languages.L10n.T(number)).X * 0.6f;
            Utils.DrawBorderStringBig(sb, Languages.L10n.T(number), new Vector2(box.X + (box.Width - numberWidth) / 2f, box.Y + 6), color, 0.6f);
            float labelWidth = HubKit.Measure(label, 0.68f);
            HubKit.Text(sb, label, box.X + (box.Width - labelWidth) / 2f, box.Y + 38, Theme.Muted, 0.68f);
            return box.X;
        }

        private static string WhereText()
        {
            // In single player only the world name is shown; otherwise the count covers every
            // non-null, active slot in Main.player.
            if (Main.netMode == NetmodeID.SinglePlayer)
                return "Single player  ·  " + Main.worldName;
            int online = Main.player.Count(p => p != null && p.active);
            string role = Networking.ServerDetection.OnTshockServer ? "TShock server" : "Server";
            return role + "  ·  " + Main.worldName + "  ·  " + online + (online == 1 ? " player" : " players") + " online";
        }

        /// <summary>The things you reach for most, as large single clicks.</summary>
        private static int QuickButtons(SpriteBatch sb, int x, int y, int width)
        {
            int across = 5;
            const int gap = 8;
            // Five equal columns with 8 pixel gaps; width 600 gives (600 - 32) / 5 = 113, and any
            // remainder from the division stays empty on the right.
            int w = (width - gap * (across - 1)) / across;
            int h = 34;

            // While ClientHub reports _allOff as confirming, the button reads "Click again" in the
            // danger color. It is only enabled when at least one feature is on.
            bool confirm = ClientHub.Confirming(_allOff);
            if (HubKit.Button(sb, "home:alloff",
                    new Rectangle(x, y, w, h),
                    confirm ? "Click again" : "Turn all off",
                    confirm ? Theme.Danger * 0.85f : Theme.Card,
                    "Turns off every feature that is on.",
                    ClientHub.ActiveFeatures().Any(), HubIcon.Item(8)))
                ClientHub.Activate(_allOff);

            if (HubKit.Button(sb, "home:music", new Rectangle(x + (w + gap), y, w, h), "Music player",
                    Theme.Card, "Opens the music window.", true, HubIcon.Item(562)))
                Music.MusicPlayerWindow.ToggleWindow();

            if (HubKit.Button(sb, "home:character", new Rectangle(x + (w + gap) * 2, y, w, h), "My character",
                    Theme.Card, "Your character: inventory, buffs, looks and saved characters.", true,
                    HubIcon.Item(ItemID.Mannequin)))
                Menu.CharacterWindow.Open();

            // Disabled on the game menu.
            if (HubKit.Button(sb, "home:buffs", new Rectangle(x + (w + gap) * 3, y, w, h), "Buffs",
                    Theme.Card, "Give yourself any buff.", !Main.gameMenu, HubIcon.Item(2349)))
                Menu.CharacterWindow.OpenBuffs();

            if (HubKit.Button(sb, "home:new", new Rectangle(x + (w + gap) * 4, y, w, h), "New button",
                    Theme.Card, "Make your own button that runs commands.", true, HubIcon.Item(1923)))
            {
                // The new action is started before the toolkit section opens.
                HubToolkit.StartNewAction();
                ClientHub.OpenSection("toolkit", 0);
            }
            return h + 14;
        }

        private static int SectionTiles(SpriteBatch sb, int x, int y, int width)
        {
            var sections = HubCatalog.Sections.Where(s => !s.Special && !HubPrefs.HiddenSections.Contains(s.Id))
                .ToList();
            // One column per 190 pixels, never fewer than two; width 800 gives 4 columns, each
            // (800 - 24) / 4 = 194 wide.
            int across = Math.Max(2, width / 190);
            const int gap = 8;
            int w = (width - gap * (across - 1)) / across;
            int h = 64;

            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                // Row-major grid: with 4 across, i = 5 lands in column 1 of row 1.
                var tile = new Rectangle(x + (i % across) * (w + gap), y + (i / across) * (h + gap), w, h);
                // Tiles outside the clip area are neither drawn nor clickable but still hold their
                // grid slot, since the returned height counts every section.
                if (!HubInput.Visible(tile))
                    continue;
                string id = "tile:" + section.Id;
                bool hot = HubInput.In(tile);
                // Hover is only asked when the mouse is really over the tile; it returns true on a
                // click, which opens the section.
                if (hot && HubInput.Hover(id, section.Subtitle))
                    ClientHub.OpenSection(section.Id, 0);
                // t eases between 0 and 1 and drives the background blend, the accent bar growing
                // from a quarter to full width, and the icon rising 3 pixels.
                float t = HubInput.Anim(id, hot);

                HubKit.Box(sb, tile, Color.Lerp(Theme.Card, Theme.CardHover, t) * HubPrefs.Opacity);
                HubKit.Fill(sb, new Rectangle(tile.X + 8, tile.Bottom - 6, (int)((tile.Width - 16) * (0.25f + 0.75f * t)), 2),
                    section.Accent * (0.5f + 0.5f * t));

                int icon = 34;
                float rise = t * 3f;
                section.Icon.Draw(sb, new Rectangle(tile.X + 10, (int)(tile.Y + (h - icon) / 2 - rise), icon, icon),
                    Color.White);
                HubKit.Text(sb, section.Title, tile.X + 52, tile.Y + 13, Color.White, 0.84f, tile.Width - 60);
                int count = section.Features.Count();
                int on = section.ActiveCount;
                HubKit.Text(sb, count + " features" + (on > 0 ? "  ·  " + on + " on" : ""),
                    tile.X + 52, tile.Y + 35, on > 0 ? Theme.On * 0.95f : Theme.Muted, 0.68f, tile.Width - 60);
            }
            // Rounds up: 5 sections at 4 across need 2 rows, giving 2 * 72 + 6 = 150 pixels.
            int rows = (sections.Count + across - 1) / across;
            return rows * (h + gap) + 6;
        }

        /// <summary>
        /// A single instance is used for both the Confirming check and Activate, so the two calls
        /// always refer to the same object on every frame.
        /// </summary>
        private static readonly HubFeature _allOff = new HubFeature
        {
            Id = "hub:alloff",
            Title = "Turn all off",
            NativeKind = FeatureKind.Action,
            Confirm = true,
            Cheat = false,
            Run = ClientHub.TurnAllOff
        };
    }
}
