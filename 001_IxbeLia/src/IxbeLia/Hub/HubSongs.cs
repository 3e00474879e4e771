/*
 * Draws the hub's songs page from scratch each frame. Draw stacks a now-playing card, a tab row
 * and the body of the chosen tab. Each helper takes a top y and returns the bottom it reached, so
 * the next part starts below it. Buttons and fields are drawn and read in the same call, and
 * clicks go straight to SongPlayer, SongLibrary, SongFiles, SongConvert and SongStudio. The open
 * tab, filter, search text, expanded or renamed row and seek drag live in static fields, so they
 * survive between frames and between visits, and options changes save client settings right away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Music;
using IxbeLia.Sharing;
using IxbeLia.Songs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>The songs page: library, player and convert from audio.</summary>
    public static class HubSongs
    {
        /// <summary>
        /// Fixed button tints used across the page; unlike Theme colors they do not follow the
        /// current hub theme.
        /// </summary>
        private static readonly Color Green = new Color(56, 128, 84);
        private static readonly Color Purple = new Color(96, 82, 170);
        private static readonly Color Red = new Color(150, 58, 58);
        private static readonly Color Blue = new Color(63, 82, 151);

        /// <summary>
        /// Index into Tabs is the value of _tab, and Draw's switch maps 1 to Convert, 2 to Options
        /// and anything else to Library.
        /// </summary>
        private static readonly string[] Tabs = { "Library", "Convert", "Options" };
        /// <summary>
        /// Order matters: Filtered treats index 1 as favorites, 2 as songs that are not built in
        /// and 3 as built-in songs; 0 falls through with no filter.
        /// </summary>
        private static readonly string[] Filters = { "All", "Favorites", "Mine", "Included" };

        /// <summary>
        /// Page state kept across frames; the helpers below both read and write these fields while
        /// drawing.
        /// </summary>
        private static int _tab;
        private static int _filter;
        private static string _search = "";
        /// <summary>
        /// Text of the convert tab's search box; it is cleared after a link is started but kept
        /// after a word search.
        /// </summary>
        private static string _source = "";
        /// <summary>
        /// Id of the library row showing its extra actions, or null; only one row can be expanded
        /// at a time.
        /// </summary>
        private static string _expanded;
        /// <summary>
        /// Id of the row whose title is being edited, with _renameText holding the edited text
        /// until it is committed.
        /// </summary>
        private static string _renaming;
        private static string _renameText = "";
        /// <summary>
        /// Passed by ref to the volume slider, so the drag state carries over between frames.
        /// </summary>
        private static string _dragging;
        /// <summary>
        /// True from a click on the progress bar until the mouse button is released; while set,
        /// every frame seeks to the mouse position.
        /// </summary>
        private static bool _seeking;

        private static HubTheme Theme => HubTheme.Current;

        /// <summary>Jumps to a tab from outside.</summary>
        public static void OpenLibrary() => _tab = 0;
        /// <summary>
        /// Switching only sets the tab index; the next Draw call picks it up.
        /// </summary>
        public static void OpenConvert() => _tab = 1;

        /// <summary>Draws the songs page and returns its height.</summary>
        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            // The page height is measured as the distance from this starting y to the final y
            // after all parts are drawn.
            int start = y;
            // Called before anything is drawn, since the card and rows below read SongVisuals
            // settings and draw song art.
            SongVisuals.Ensure();
            // The now-playing card always sits on top, whatever tab is open, with 12 pixels
            // between each section.
            y = NowPlaying(sb, x, y, width) + 12;
            y = TabRow(sb, x, y, width) + 12;
            switch (_tab)
            {
                case 1: y = Convert(sb, x, y, width); break;
                case 2: y = Options(sb, x, y, width); break;
                default: y = Library(sb, x, y, width); break;
            }
            // Returned height lets the caller size or scroll the page; e.g. a start of 100 and a
            // final y of 900 gives 800.
            return y - start;
        }

        /// <summary>A note card: wraps instead of cutting off.</summary>
        private static int Note(SpriteBatch sb, string text, int x, int y, int width)
        {
            // Text is wrapped to the card width minus 28 pixels of padding, and the card grows 18
            // pixels per wrapped line on top of an 18-pixel base, so two lines give a 54-pixel
            // card.
            string[] lines = HubKit.Wrap(text, width - 28, 0.7f, 6);
            var card = new Rectangle(x, y, width, 18 + lines.Length * 18);
            HubKit.Box(sb, card, Theme.Card * HubPrefs.Opacity);
            HubKit.RawText(sb, string.Join("\n", lines), card.X + 14, card.Y + 9, Theme.Muted, 0.7f, 0f);
            return card.Bottom;
        }

        /// <summary>
        /// A count of -1 (the default) draws only the label; zero or more adds a chip with the
        /// number just right of the measured text.
        /// </summary>
        private static int Heading(SpriteBatch sb, string text, int x, int y, int count = -1)
        {
            HubKit.Text(sb, text, x, y, Theme.Muted, 0.72f, 0f);
            if (count >= 0)
                HubKit.Chip(sb, count.ToString(), x + (int)HubKit.Measure(text, 0.72f) + 8, y - 2, Color.Lerp(Theme.Slot, Theme.Accent, 0.3f), Color.White, 0.66f, false);
            // The heading always takes 22 pixels, so the caller continues at y + 22.
            return y + 22;
        }

        /// <summary>
        /// Null becomes an empty string, and square brackets become parentheses before song titles,
        /// authors and other user text reach RawText.
        /// </summary>
        private static string Plain(string text) => (text ?? "").Replace("[", "(").Replace("]", ")");

        // --- tab row ----------------------------------------------------------

        private static int TabRow(SpriteBatch sb, int x, int y, int width)
        {
            int gap = 6;
            // Tab width is (width - 170) / 3 clamped to 80..140, leaving room for the 150-pixel
            // Song Studio button on the right; width 600 gives 430 / 3 = 143, capped to 140.
            int w = Math.Max(80, Math.Min(140, (width - 170) / Tabs.Length));
            for (int i = 0; i < Tabs.Length; i++)
            {
                var rect = new Rectangle(x + i * (w + gap), y, w, 32);
                bool on = _tab == i;
                string label = Tabs[i];
                if (i == 1)
                {
                    // Only the Convert tab shows a live count of busy conversion jobs, e.g.
                    // "Convert (2)"; with none busy the plain label is used.
                    int busy = SongConvert.Jobs.Count(j => j.Busy);
                    if (busy > 0)
                        label = L10n.T(label) + " (" + busy + ")";
                }
                if (HubKit.Button(sb, "songs:tab" + i, rect, label, on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.55f) : Theme.Slot))
                    _tab = i;
            }
            if (HubKit.Button(sb, "songs:studio", new Rectangle(x + width - 150, y, 150, 32), "Song Studio", Purple,
                "Write and edit songs on a piano roll, like a music program.", icon: HubIcon.Item(508)))
            {
                // If the studio is already open it is only raised to the front; otherwise a new
                // empty song is opened.
                if (SongStudio.IsOpen) MusicPlayerWindow.BringSurfaceToFront("songs:studio");
                else SongStudio.New();
            }
            return y + 32;
        }

        // --- now playing ------------------------------------------------------

        private static int NowPlaying(SpriteBatch sb, int x, int y, int width)
        {
            // Player state is read once at the top, so the whole card is drawn from one consistent
            // view of the song and whether it plays.
            Song song = SongPlayer.Song;
            bool playing = SongPlayer.Playing;

            int cardH = 148;
            var card = new Rectangle(x, y, width, cardH);
            // The card tint leans a little further toward the accent while a song plays (10%) than
            // when it is stopped (3%).
            HubKit.Box(sb, card, Color.Lerp(Theme.Card, Theme.Accent, playing ? 0.10f : 0.03f) * HubPrefs.Opacity);

            var disc = new Rectangle(card.X + 12, card.Y + 12, 76, 76);
            // The disc spins with game time only while the song is playing and not paused; a
            // rotation of 0 keeps it still.
            if (song != null)
                SongArt.Disc(sb, song, disc, playing && !SongPlayer.Paused ? (float)Main.GlobalTimeWrappedHourly * 0.8f : 0f);
            else
            {
                HubKit.Fill(sb, disc, Color.Black * 0.25f);
                HubIcon.Item(508).Draw(sb, new Rectangle(disc.X + 18, disc.Y + 18, 40, 40), Color.White * 0.5f, 2f);
            }

            int tx = disc.Right + 14;
            int rightEdge = card.Right - 14;
            if (song == null)
            {
                HubKit.Text(sb, "Nothing playing", tx, card.Y + 16, Color.White, 0.9f, 0f);
                HubKit.Text(sb, "Pick a song below, convert one or write your own in the Song Studio.", tx, card.Y + 40, Theme.Muted, 0.7f,
                    maxWidth: rightEdge - tx);
            }
            else
            {
                int badge = 0;
                // The "Everyone hears it" chip shows only when performing is on, the player is in
                // a world and the game is a multiplayer client; its width plus 8 is then taken
                // from the title's room.
                if (SongPerformer.Enabled && !Main.gameMenu && Main.netMode == NetmodeID.MultiplayerClient)
                    badge = HubKit.Chip(sb, "Everyone hears it", rightEdge - 30, card.Y + 15, new Color(70, 130, 90), Color.White, 0.6f).Width + 8;
                // 40 pixels are kept free at the right edge for the favorite icon.
                HubKit.RawText(sb, Plain(song.Title), tx, card.Y + 14, Color.White, 0.92f, maxWidth: rightEdge - tx - 40 - badge);
                // The author part and its separator are left out when the author is blank, giving
                // e.g. "3 tracks  ·  120 BPM".
                string info = (string.IsNullOrWhiteSpace(song.Author) ? "" : Plain(song.Author) + "  ·  ")
                    + L10n.F("{0} tracks", song.Tracks.Count) + "  ·  " + Math.Round(song.Bpm) + " BPM";
                HubKit.RawText(sb, info, tx, card.Y + 36, Theme.Muted, 0.68f, maxWidth: rightEdge - tx - 10);
                SongEntry entry = SongPlayer.Entry;
                // The favorite toggle needs a library entry; a song playing without one shows no
                // star.
                if (entry != null)
                {
                    var fav = new Rectangle(rightEdge - 22, card.Y + 14, 20, 20);
                    if (HubKit.BareIcon(sb, "songs:np:fav", fav, HubIcon.Texture(entry.Favorite ? "Images/UI/ButtonFavoriteActive" : "Images/UI/ButtonFavoriteInactive"),
                        entry.Favorite ? "Favorite" : "Add to favorites"))
                        entry.Favorite = !entry.Favorite;
                }
            }

            // Progress.
            var bar = new Rectangle(tx, card.Y + 58, rightEdge - tx, 26);
            if (song != null)
            {
                // The roll spans ticks 0 to LengthTicks, with at least 1 so an empty song still
                // has a range; the playhead is passed as -1 when nothing plays.
                SongArt.Roll(sb, song, bar, 0, Math.Max(1, song.LengthTicks), playing ? SongPlayer.Position : -1);
                if (HubInput.In(bar))
                {
                    HubInput.Hover("songs:seek", "Click or drag to jump");
                    // A click inside the bar only starts a seek drag; the actual jump happens in
                    // the block below, also on this same frame.
                    if (HubInput.Clicked) _seeking = true;
                }
                if (_seeking)
                {
                    // Releasing the button anywhere ends the drag, even outside the bar.
                    if (!HubInput.Down) _seeking = false;
                    else
                    {
                        // Mouse input is consumed while dragging so other controls under the
                        // pointer do not react to the same press.
                        HubInput.Consume();
                        // The mouse x is turned into a 0..1 fraction of the bar, clamped, then
                        // scaled to ticks; a 400-pixel bar clicked 100 pixels in on a 9600-tick
                        // song gives 0.25 * 9600 = 2400.
                        double target = MathHelper.Clamp((HubInput.Mouse.X - bar.X) / (float)bar.Width, 0f, 1f) * song.LengthTicks;
                        // When stopped, dragging starts playback at that tick, using the current
                        // entry or, without one, a new entry wrapping this song.
                        if (!SongPlayer.Playing) SongPlayer.Play(SongPlayer.Entry ?? new SongEntry { Song = song }, (int)target);
                        else SongPlayer.Seek(target);
                    }
                }
                // Shows the elapsed time against the full duration, both formatted by Song.Time
                // from milliseconds.
                string time = Song.Time(SongPlayer.PositionMs) + " / " + Song.Time(song.DurationMs);
                HubKit.RawText(sb, time, bar.X, bar.Bottom + 4, Theme.Muted, 0.62f, 0f);
            }
            else HubKit.Fill(sb, bar, Color.Black * 0.25f);

            // Transport.
            int by = card.Bottom - 40;
            int bx = disc.X;
            // True only while a song is actively playing; drives the pause icon frame, tooltip and
            // highlight of the play button.
            bool pause = playing && !SongPlayer.Paused;
            if (HubKit.IconButton(sb, "songs:shuffle", new Rectangle(bx, by, 30, 30), HubIcon.Texture("Images/UI/CharCreation/Randomize"),
                SongPlayer.Shuffle ? "Shuffle: on" : "Shuffle: off", SongPlayer.Shuffle))
            {
                // Shuffle and repeat changes are saved to client settings at once, so they
                // persist.
                SongPlayer.Shuffle = !SongPlayer.Shuffle;
                ClientSettings.Save();
            }
            bx += 36;
            if (HubKit.IconButton(sb, "songs:prev", new Rectangle(bx, by, 30, 30), HubIcon.Texture("Images/UI/IconPrev"), "Previous song", enabled: song != null))
                SongPlayer.Next(false);
            bx += 36;
            // The play/pause icon is one sheet: source y 16 shows the pause frame, y 0 the play
            // frame.
            if (HubKit.IconButton(sb, "songs:play", new Rectangle(bx, by - 4, 38, 38), HubIcon.Texture("Images/UI/IconPlayPause", new Rectangle(0, pause ? 16 : 0, 16, 16)),
                pause ? "Pause" : "Play", active: pause, enabled: song != null))
                SongPlayer.TogglePause();
            bx += 44;
            var stop = new Rectangle(bx, by, 30, 30);
            // The stop button is drawn with an empty label, and the glyph below is painted on top
            // of it.
            if (HubKit.Button(sb, "songs:stop", stop, "", Theme.Card, "Stop", enabled: playing))
                SongPlayer.Stop();
            // The glyph is dimmed to 40% when nothing plays, matching the disabled button.
            SongArt.StopGlyph(sb, new Rectangle(stop.X + 7, stop.Y + 7, 16, 16), SongArt.IconGreen * (playing ? 1f : 0.4f));
            bx += 36;
            if (HubKit.IconButton(sb, "songs:next", new Rectangle(bx, by, 30, 30), HubIcon.Texture("Images/UI/IconNext"), "Next song", enabled: song != null))
                SongPlayer.Next(true);
            bx += 36;
            // Tooltip names indexed by the numeric value of SongPlayer.Repeat, so their order must
            // follow that enum's values.
            string[] names = { "Repeat: off", "Repeat: this song", "Repeat: all songs" };
            var repeat = new Rectangle(bx, by, 30, 30);
            if (HubKit.IconButton(sb, "songs:repeat", repeat, HubIcon.Texture("Images/UI/IconReset"), names[(int)SongPlayer.Repeat], SongPlayer.Repeat != SongRepeat.Off))
            {
                // RepeatMode cycles 0, 1, 2 and back to 0 on each click.
                SongPlayer.RepeatMode = (SongPlayer.RepeatMode + 1) % 3;
                ClientSettings.Save();
            }
            // A small "1" is drawn on the repeat icon only when it repeats one song.
            if (SongPlayer.Repeat == SongRepeat.One)
                HubKit.Text(sb, "1", repeat.Right - 9, repeat.Bottom - 15, Theme.Accent, 0.6f, 0f);
            bx += 36;

            // Volume.
            bx += 6;
            // Whatever is left between the transport buttons and the 150 pixels kept for the
            // volume slider goes to the level meters.
            int volW = Math.Max(0, rightEdge - bx - 150);
            // The meters are skipped entirely when they would be 80 pixels or narrower.
            if (volW > 80)
            {
                SongArt.Meters(sb, new Rectangle(bx, by, volW, 30));
                bx += volW + 10;
            }
            // The volume slider is anchored to the card's right edge, 130 pixels wide, whatever
            // the meters did.
            var volume = new Rectangle(rightEdge - 130, by + 9, 130, 14);
            HubKit.Text(sb, "Volume", volume.X, volume.Y - 16, Theme.Muted, 0.58f, 0f);
            float? v = HubKit.Slider(sb, "songs:volume", volume, SongPlayer.Volume, true, ref _dragging);
            // The slider returns a value only when the user changed it; otherwise the player
            // volume is left alone.
            if (v.HasValue) SongPlayer.Volume = v.Value;

            return card.Bottom;
        }

        // --- library ----------------------------------------------------------

        private static IEnumerable<SongEntry> Filtered()
        {
            // Starts from the whole library, then narrows by the chosen filter and the search
            // text.
            IEnumerable<SongEntry> all = SongLibrary.All;
            switch (_filter)
            {
                case 1: all = all.Where(e => e.Favorite); break;
                case 2: all = all.Where(e => !e.BuiltIn); break;
                case 3: all = all.Where(e => e.BuiltIn); break;
            }
            // The search is trimmed, and a blank search matches everything.
            string q = (_search ?? "").Trim();
            if (q.Length > 0)
                all = all.Where(e => (e.Song.Title ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                    || (e.Song.Author ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
            // The sorted list is copied, then favorites are placed first and the rest after; both
            // Where passes keep the sort order inside each group.
            var list = SongLibrary.Sort(all).ToList();
            return list.Where(e => e.Favorite).Concat(list.Where(e => !e.Favorite));
        }

        private static int Library(SpriteBatch sb, int x, int y, int width)
        {
            int gap = 6;
            int action = 112;
            // The search box takes what is left after three 112-pixel buttons and their gaps,
            // never under 160; width 800 gives 800 - 336 - 18 = 446.
            int search = Math.Max(160, width - action * 3 - gap * 3);
            _search = HubKit.Field(sb, "songs:search", new Rectangle(x, y, search, 32), _search, "Search your songs...", 60, HubIcon.Item(508), false, true);
            int bx = x + search + gap;
            if (HubKit.Button(sb, "songs:new", new Rectangle(bx, y, action, 32), "New song", Green, "Opens an empty song in the Song Studio."))
                SongStudio.New();
            bx += action + gap;
            if (HubKit.Button(sb, "songs:import", new Rectangle(bx, y, action, 32), "Open file", Blue,
                "Songs (.isasong, .json), MIDI or audio files. You can also drop them on the game."))
                SongFiles.Import();
            bx += action + gap;
            if (HubKit.Button(sb, "songs:paste", new Rectangle(bx, y, action, 32), "Paste", Theme.Slot, "A song, a song file or a link from your clipboard."))
                SongFiles.Paste();
            y += 40;

            // Filters.
            int fx = x;
            for (int i = 0; i < Filters.Length; i++)
            {
                // Each filter button is sized to its measured label plus 26 pixels of padding.
                int w = (int)HubKit.Measure(Filters[i], 0.7f) + 26;
                if (HubKit.Button(sb, "songs:filter" + i, new Rectangle(fx, y, w, 24), Filters[i], _filter == i ? Color.Lerp(Theme.Slot, Theme.Accent, 0.5f) : Theme.Card))
                    _filter = i;
                fx += w + gap;
            }
            if (HubKit.Button(sb, "songs:folder", new Rectangle(x + width - 96, y, 96, 24), "Folder", Theme.Slot, "Opens IxbeLia/Songs."))
            {
                try
                {
                    // The folder is created first so opening it works even before any song was
                    // saved.
                    Directory.CreateDirectory(SongLibrary.Folder);
                    System.Diagnostics.Process.Start(SongLibrary.Folder);
                }
                catch (Exception ex)
                {
                    // A failure to create or open the folder is only logged; the page keeps
                    // drawing.
                    ClientLog.LogException(ex);
                }
            }
            if (HubKit.Button(sb, "songs:exportall", new Rectangle(x + width - 200, y, 98, 24), "Export all", Theme.Slot, "Saves the songs shown here in one file."))
                SongFiles.Export(Filtered().Select(e => e.Song).ToList(), "IxbeLia songs");
            y += 32;

            // Filtered is run again here, after the buttons above, so a click earlier in this
            // frame is already reflected in the rows.
            var list = Filtered().ToList();
            if (list.Count == 0)
                return Note(sb, (_search ?? "").Trim().Length > 0 ? "No song has that name." : "No songs here yet.", x, y, width);

            foreach (SongEntry entry in list)
                y = Row(sb, entry, x, y, width) + 6;
            return y;
        }

        private static int Row(SpriteBatch sb, SongEntry entry, int x, int y, int width)
        {
            Song song = entry.Song;
            // Control ids for the row's buttons are built from the hash of the entry id, giving
            // each row its own set of ids.
            string id = "songs:row:" + entry.Id.GetHashCode();
            bool expanded = _expanded == entry.Id;
            // A row counts as current only when its song is the player's song and the player is
            // playing; a stopped player highlights nothing.
            bool current = SongPlayer.Song == song && SongPlayer.Playing;
            // Expanded rows are 40 pixels taller to fit the mini roll and the extra action
            // buttons.
            int h = expanded ? 96 : 56;
            var rect = new Rectangle(x, y, width, h);
            Color color = current ? Color.Lerp(Theme.Card, Theme.Accent, 0.2f) : Theme.Card;
            HubKit.Box(sb, rect, color * HubPrefs.Opacity);

            var disc = new Rectangle(rect.X + 8, rect.Y + 8, 40, 40);
            SongArt.Disc(sb, song, disc, current && !SongPlayer.Paused ? (float)Main.GlobalTimeWrappedHourly : 0f);

            int tx = disc.Right + 12;
            // The title area stops 268 pixels before the row's right edge, leaving room for the
            // play, edit, more and favorite controls.
            int tw = rect.Right - 268 - tx;
            if (_renaming == entry.Id)
            {
                // While renaming, an edit field replaces the title text.
                _renameText = HubKit.Field(sb, "songs:rename", new Rectangle(tx, rect.Y + 8, Math.Max(120, tw), 26), _renameText, "Song name", 60, default(HubIcon), false, false);
                // The rename is committed when the field loses focus or Enter is pressed; blank
                // text is dropped, but rename mode ends either way.
                if (HubInput.Focus != "songs:rename" || Main.inputTextEnter)
                {
                    if (!string.IsNullOrWhiteSpace(_renameText)) SongLibrary.Rename(entry, _renameText);
                    _renaming = null;
                }
            }
            else
                HubKit.RawText(sb, Plain(song.Title), tx, rect.Y + 9, Color.White, 0.8f, maxWidth: tw);
            // The subtitle is the duration plus the author, or "Included" or "Yours" depending on
            // where the song came from when no author is set.
            string sub = Song.Time(song.DurationMs) + "  ·  "
                + (string.IsNullOrWhiteSpace(song.Author) ? (entry.BuiltIn ? L10n.T("Included") : L10n.T("Yours")) : Plain(song.Author));
            HubKit.RawText(sb, sub, tx, rect.Y + 30, Theme.Muted, 0.64f, maxWidth: Math.Max(40, tw - 80));
            // Instrument icons start just after the subtitle text, but no further than the capped
            // subtitle width, so long authors do not push them into the buttons.
            int instrumentX = tx + Math.Min((int)HubKit.Measure(sub, 0.64f) + 10, Math.Max(40, tw - 78));
            SongArt.Instruments(sb, song, instrumentX, rect.Y + 29, 16, 5);

            // Controls are placed from the right edge leftward: favorite, then More, Edit and
            // Play, each 4 pixels apart.
            int rx = rect.Right - 8;
            var fav = new Rectangle(rx - 24, rect.Y + 17, 22, 22);
            if (HubKit.BareIcon(sb, id + ":fav", fav, HubIcon.Texture(entry.Favorite ? "Images/UI/ButtonFavoriteActive" : "Images/UI/ButtonFavoriteInactive"),
                entry.Favorite ? "Favorite" : "Add to favorites"))
                entry.Favorite = !entry.Favorite;
            rx -= 34;
            var more = new Rectangle(rx - 70, rect.Y + 13, 70, 30);
            if (HubKit.Button(sb, id + ":more", more, expanded ? "Less" : "More", Theme.Slot))
                _expanded = expanded ? null : entry.Id;
            rx = more.X - 4;
            var edit = new Rectangle(rx - 70, rect.Y + 13, 70, 30);
            // The tooltip says built-in songs open as a copy and the player's own songs open
            // directly.
            if (HubKit.Button(sb, id + ":edit", edit, "Edit", Purple, entry.BuiltIn ? "Opens a copy of it in the Song Studio." : "Opens it in the Song Studio."))
                SongStudio.Open(entry);
            rx = edit.X - 4;
            var play = new Rectangle(rx - 70, rect.Y + 13, 70, 30);
            if (HubKit.Button(sb, id + ":play", play, current ? "Stop" : "Play", current ? Red : Green,
                current ? null : "Plays it for you (and for everyone with Perform for Everyone on)."))
            {
                // Play queues the current filtered and sorted view starting at this entry, so next
                // and previous follow what the list shows.
                if (current) SongPlayer.Stop(); else SongPlayer.PlayQueue(Filtered(), entry);
            }

            if (expanded)
            {
                var roll = new Rectangle(tx, rect.Y + 52, rect.Right - 12 - tx, 10);
                // Same roll as the now-playing card but 10 pixels high; the playhead shows only
                // for the current row.
                SongArt.Roll(sb, song, roll, 0, Math.Max(1, song.LengthTicks), current ? SongPlayer.Position : -1);

                int ex = tx, ey = rect.Y + 66;
                // Local helper that draws one auto-sized button and moves ex right past it, so the
                // buttons form one row in call order.
                void small(string key, string label, Color tint, string tip, bool enabled, Action run)
                {
                    int w = (int)HubKit.Measure(label, 0.7f) + 24;
                    if (HubKit.Button(sb, id + ":" + key, new Rectangle(ex, ey, w, 24), label, tint, tip, enabled)) run();
                    ex += w + 6;
                }
                // Sending in chat is disabled on the main menu.
                small("send", "Send in chat", new Color(40, 110, 100), "Sends it in the chat: IxbeLia players can play and keep it.", !Main.gameMenu,
                    () => SongFiles.SendInChat(song));
                small("export", "Export", Theme.Slot, "Saves it as a file (.isasong, .json or MIDI).", true, () => SongFiles.Export(new List<Song> { song }, song.Title));
                small("copy", "Copy", Theme.Slot, "Copies the song as text.", true, () => SongFiles.CopyToClipboard(song));
                small("dup", "Duplicate", Theme.Slot, "Makes a copy you can change.", true, () =>
                {
                    // The duplicate is a clone with " (copy)" added to its title, added to the
                    // library as a new song.
                    Song copy = song.Clone();
                    copy.Title = song.Title + " (copy)";
                    SongLibrary.Add(copy);
                });
                // Rename and Delete are offered only for the player's own songs, not built-in
                // ones.
                if (!entry.BuiltIn)
                {
                    // Focus is moved to the rename field right away; without it, the focus check
                    // above would end rename mode as soon as the field is drawn.
                    small("rename", "Rename", Theme.Slot, null, true, () => { _renaming = entry.Id; _renameText = song.Title; HubInput.SetFocus("songs:rename"); });
                    small("delete", "Delete", Red, "Deletes the file from IxbeLia/Songs.", true, () =>
                    {
                        // The player is stopped first if it holds the song being deleted.
                        if (SongPlayer.Song == song) SongPlayer.Stop();
                        SongLibrary.Delete(entry);
                        // The expansion is cleared, as its row is being removed.
                        _expanded = null;
                    });
                }
            }
            return rect.Bottom;
        }

        // --- convert ---------------------------------------------------------

        private static int Convert(SpriteBatch sb, int x, int y, int width)
        {
            y = Note(sb, "Turn any song into notes for the Terraria instruments: search YouTube, paste a link, or open a file from your PC (audio or MIDI). MIDI files come out exact; audio is listened to note by note, so simple pieces (piano, a single instrument) give the best result.", x, y, width) + 12;

            // The shared options object is changed in place by the buttons below, and new jobs
            // started from the link field get it directly.
            ConvertOptions options = HubSongsOptions.Current;

            int action = 112;
            int search = Math.Max(160, width - action * 2 - 12);
            _source = HubKit.Field(sb, "songs:source", new Rectangle(x, y, search, 32), _source, "Search words or a YouTube link...", 300,
                HubIcon.Item(Sharing.FileShare.Icon(FileType.Audio)), false, true);
            // The same text field either searches or converts, depending on whether SongConvert
            // sees a link in it; the button label and tooltip follow that choice.
            bool link = SongConvert.IsLink(_source);
            bool enter = HubInput.Focus == "songs:source" && Main.inputTextEnter;
            int bx = x + search + 6;
            if (HubKit.Button(sb, "songs:go", new Rectangle(bx, y, action, 32), link ? "Convert" : "Search", Green,
                link ? "Converts this link." : "Searches YouTube.", (_source ?? "").Trim().Length > 0 && !SongConvert.Searching)
                || (enter && (_source ?? "").Trim().Length > 0))
            {
                // Links are trimmed and the field is cleared once a job starts; word searches keep
                // the text so it can be refined.
                if (link) { SongConvert.Start(_source.Trim(), options); _source = ""; }
                else SongConvert.Search(_source);
            }
            bx += action + 6;
            if (HubKit.Button(sb, "songs:file", new Rectangle(bx, y, action, 32), "From a file", Blue, "Audio (mp3, wav, ogg, m4a, flac...) or MIDI."))
                SongFiles.Import();
            y += 40;

            int half = (width - 6) / 2;
            if (HubKit.Button(sb, "songs:opt:style", new Rectangle(x, y, half, 28), ConvertOptions.StyleNames[(int)options.Style],
                Theme.Slot, ConvertOptions.StyleTips[(int)options.Style] + " " + L10n.T("Click to change.")))
                options.Style = (ConvertStyle)(((int)options.Style + 1) % ConvertOptions.StyleNames.Length);
            if (HubKit.Button(sb, "songs:opt:detail", new Rectangle(x + half + 6, y, half, 28), ConvertOptions.DetailNames[options.Detail], Theme.Slot,
                "How many of the softer notes it keeps (audio only). Click to change."))
                options.Detail = (options.Detail + 1) % 3;
            y += 34;
            if (HubKit.Button(sb, "songs:opt:drums", new Rectangle(x, y, half, 28), ConvertOptions.DrumNames[options.DrumMode], Theme.Slot,
                "Drums are added when the song has a beat. Click to change."))
                options.DrumMode = (options.DrumMode + 1) % 3;
            if (HubKit.Button(sb, "songs:opt:trim", new Rectangle(x + half + 6, y, half, 28), options.TrimSilence ? "Starts at the first note" : "Keeps the silence before", Theme.Slot,
                "Whether the silence at the start of the audio is kept."))
                options.TrimSilence = !options.TrimSilence;
            y += 38;

            // Jobs.
            var jobs = SongConvert.Jobs.ToList();
            if (jobs.Count > 0)
            {
                y = Heading(sb, "Conversions", x, y, jobs.Count);
                // The Clear button appears only when at least one job is no longer busy; it is
                // placed on the heading line, 26 pixels above the new y.
                if (jobs.Any(j => !j.Busy) && HubKit.Button(sb, "songs:clearjobs", new Rectangle(x + width - 96, y - 26, 96, 24), "Clear", Theme.Slot, "Removes the finished ones from this list."))
                    SongConvert.Clear();
                foreach (ConvertJob job in jobs)
                    y = Job(sb, job, x, y, width) + 6;
                y += 6;
            }

            // Search results.
            if (SongConvert.Searching)
                y = Note(sb, L10n.F("Searching \"{0}\"...", Plain(SongConvert.SearchedFor)), x, y, width) + 8;
            else if (SongConvert.Results.Count > 0)
            {
                y = Heading(sb, L10n.F("Results for \"{0}\"", SongConvert.SearchedFor), x, y, SongConvert.Results.Count);
                foreach (SearchHit hit in SongConvert.Results.ToList())
                {
                    var card = new Rectangle(x, y, width, 44);
                    HubKit.Box(sb, card, Theme.Card * HubPrefs.Opacity);
                    HubIcon.Item(Sharing.FileShare.Icon(FileType.Audio)).Draw(sb, new Rectangle(card.X + 10, card.Y + 10, 24, 24), Color.White, 1f);
                    HubKit.RawText(sb, Plain(hit.Title), card.X + 44, card.Y + 5, Color.White, 0.76f, maxWidth: width - 170);
                    // The subline joins the channel and a duration in seconds, converted to
                    // milliseconds for Song.Time; either part is left out when missing or zero.
                    string sub = (string.IsNullOrEmpty(hit.Channel) ? "" : Plain(hit.Channel) + "  ·  ")
                        + (hit.Duration > 0 ? Song.Time(hit.Duration * 1000) : "");
                    HubKit.RawText(sb, sub, card.X + 44, card.Y + 24, Theme.Muted, 0.62f, maxWidth: width - 170);
                    if (HubKit.Button(sb, "songs:hit:" + hit.Id, new Rectangle(card.Right - 106, card.Y + 7, 96, 30), "Convert", Green,
                        hit.Duration > 420 ? "Long videos take a while (and work best when they are one instrument)." : null))
                    {
                        // The author is set on the result of options.Copy(), not on the shared
                        // options object, before the job is started with the hit's title.
                        ConvertOptions copy = options.Copy();
                        copy.Author = hit.Channel;
                        SongConvert.Start(hit.Url, copy, hit.Title);
                    }
                    y = card.Bottom + 6;
                }
            }
            return y;
        }

        private static int Job(SpriteBatch sb, ConvertJob job, int x, int y, int width)
        {
            var card = new Rectangle(x, y, width, 50);
            HubKit.Box(sb, card, Theme.Card * HubPrefs.Opacity);
            // Status color: green for done, red for failed, muted for canceled, and the accent for
            // anything else such as running jobs.
            Color color = job.State == ConvertState.Done ? new Color(120, 230, 140) : job.State == ConvertState.Failed ? new Color(240, 110, 110)
                : job.State == ConvertState.Canceled ? Theme.Muted : Theme.Accent;
            HubIcon icon = HubIcon.Item(job.State == ConvertState.Done ? 508 : 3000);
            // Busy jobs pulse their icon alpha with 0.6 + 0.4 * sin(time * 5), swinging between
            // 0.2 and 1.0.
            icon.Draw(sb, new Rectangle(card.X + 10, card.Y + 12, 26, 26), Color.White * (job.Busy ? 0.6f + 0.4f * (float)Math.Sin(Main.GlobalTimeWrappedHourly * 5) : 1f), 1f);
            // Finished jobs keep 160 pixels on the right for Play and Edit; other states keep 90
            // for Cancel.
            int right = job.State == ConvertState.Done ? 160 : 90;
            // The title comes from the finished song when there is one, otherwise from the job
            // itself.
            HubKit.RawText(sb, Plain(job.Result?.Song.Title ?? job.Title), card.X + 46, card.Y + 6, Color.White, 0.76f, maxWidth: width - right - 60);
            // The stage text gets a percentage while busy, e.g. Progress 0.42 shows "42%", and the
            // error is appended after a colon when set.
            string status = L10n.T(job.Stage) + (job.Busy ? "  " + (int)(job.Progress * 100f) + "%" : "") + (job.Error != null ? ": " + job.Error : "");
            HubKit.RawText(sb, status, card.X + 46, card.Y + 26, color, 0.62f, maxWidth: width - right - 60);
            if (job.Busy)
            {
                var track = new Rectangle(card.X + 46, card.Bottom - 6, width - right - 60, 3);
                HubKit.Fill(sb, track, Color.Black * 0.4f);
                // The fill width is the track width times Progress clamped to 0..1, so
                // out-of-range progress never draws past the track.
                HubKit.Fill(sb, new Rectangle(track.X, track.Y, (int)(track.Width * MathHelper.Clamp(job.Progress, 0, 1)), 3), Theme.Accent);
                // Button ids include the job's hash code so each job's buttons are told apart.
                if (HubKit.Button(sb, "songs:job:cancel:" + job.GetHashCode(), new Rectangle(card.Right - 86, card.Y + 10, 78, 30), "Cancel", Red)) job.Cancel();
            }
            else if (job.State == ConvertState.Done && job.Result != null)
            {
                if (HubKit.Button(sb, "songs:job:play:" + job.GetHashCode(), new Rectangle(card.Right - 156, card.Y + 10, 72, 30), "Play", Green)) SongPlayer.Play(job.Result);
                if (HubKit.Button(sb, "songs:job:edit:" + job.GetHashCode(), new Rectangle(card.Right - 80, card.Y + 10, 72, 30), "Edit", Purple)) SongStudio.Open(job.Result);
            }
            return card.Bottom;
        }

        // --- options ---------------------------------------------------------

        private static int Toggle(SpriteBatch sb, string id, int x, int y, int width, string title, string text, bool value, Action<bool> set, bool enabled = true)
        {
            // The description wraps beside the 110 pixels kept for the switch; the card is at
            // least 52 pixels tall, or 30 plus 17 per line, so four lines give 98.
            string[] lines = HubKit.Wrap(text, width - 110, 0.66f, 4);
            int h = Math.Max(52, 30 + lines.Length * 17);
            var rect = new Rectangle(x, y, width, h);
            // A disabled toggle never becomes hot, so it neither highlights nor reacts to the
            // mouse.
            bool hot = enabled && HubInput.In(rect);
            HubKit.Box(sb, rect, (hot ? Theme.CardHover : Theme.Card) * HubPrefs.Opacity);
            HubKit.Text(sb, title, rect.X + 14, rect.Y + 8, enabled ? Color.White : Theme.Muted, 0.8f, maxWidth: width - 110);
            HubKit.RawText(sb, string.Join("\n", lines), rect.X + 14, rect.Y + 28, Theme.Muted, 0.66f);
            // The 26-pixel switch is centred vertically in the card, whatever its height.
            var sw = new Rectangle(rect.Right - 66, rect.Y + (h - 26) / 2, 52, 26);
            HubKit.Switch(sb, id, sw, value, hot, enabled);
            // The setting flips when the card is hot and the Hover call for this id returns true,
            // and it is saved right after.
            if (hot && HubInput.Hover(id))
            {
                set(!value);
                ClientSettings.Save();
            }
            return rect.Bottom;
        }

        /// <summary>
        /// Cycles a setting through its values: the step callback gets false for forward and true
        /// for back.
        /// </summary>
        private static int Choice(SpriteBatch sb, string id, int x, int y, int width, string title, string text, string value, Action<bool> step)
        {
            var rect = new Rectangle(x, y, width, 52);
            bool hot = HubInput.In(rect);
            HubKit.Box(sb, rect, (hot ? Theme.CardHover : Theme.Card) * HubPrefs.Opacity);
            HubKit.Text(sb, title, rect.X + 14, rect.Y + 8, Color.White, 0.8f, maxWidth: width - 220);
            HubKit.Text(sb, text, rect.X + 14, rect.Y + 28, Theme.Muted, 0.66f, maxWidth: width - 220);
            var v = new Rectangle(rect.Right - 200, rect.Y + 12, 186, 28);
            HubKit.Box(sb, v, Theme.Slot);
            HubKit.TextCentered(sb, value, v, Color.White, 0.72f);
            // Left click steps forward and right click steps back; each step saves client
            // settings.
            if (hot && HubInput.Hover(id, "Click: next. Right click: back."))
            {
                step(false);
                ClientSettings.Save();
            }
            if (hot && HubInput.RightClicked)
            {
                step(true);
                ClientSettings.Save();
            }
            return rect.Bottom;
        }

        private static int Options(SpriteBatch sb, int x, int y, int width)
        {
            // Option cards are stacked with 6 pixels between them and 8 more before each heading.
            y = Heading(sb, "Who hears it", x, y);
            y = Toggle(sb, "songs:perform", x, y, width, "Perform for Everyone",
                "Online, every player near you hears your songs coming from your character and sees you play them, even without IxbeLia. Nothing changes in your inventory: the server is told you hold each instrument on your cursor, note by note (like the paste does). Some servers may not like it.",
                SongPerformer.Enabled, v => SongPerformer.Enabled = v) + 6;
            y = Toggle(sb, "songs:phones", x, y, width, "Play for Phones & Consoles",
                "Tunes what you play for players on phones and consoles, whose game turns pitch into sound in a different way and plays high notes too low. Harp, bell and The Axe notes above F# go one octave down so they fit. Players on PC hear those notes out of tune while it's on (and so do you with Hear It Like Others Do). Guitar and drums don't change.",
                SongPerformer.ForPhones, v => SongPerformer.ForPhones = v) + 6;
            y += 8;
            y = Heading(sb, "Looks", x, y);
            y = Choice(sb, "songs:effect", x, y, width, "Note Effect",
                SongVisuals.EffectForEveryone ? "Comes out of you with every few notes: everyone around sees it." : "Comes out of you with every few notes.",
                SongVisuals.EffectName, back => SongVisuals.EffectIndex = (SongVisuals.EffectIndex + (back ? SongVisuals.EffectCount - 1 : 1)) % SongVisuals.EffectCount) + 6;
            // Amount is clamped to 1..3 for the label, and the step keeps it in 1..3: forward from
            // 3 gives (2 + 1) % 3 + 1 = 1, back from 1 gives (0 + 2) % 3 + 1 = 3.
            y = Choice(sb, "songs:amount", x, y, width, "How Often", "How often the effect comes out on busy songs.", SongVisuals.Amounts[Math.Max(1, Math.Min(3, SongVisuals.Amount))],
                back => SongVisuals.Amount = (SongVisuals.Amount - 1 + (back ? 2 : 1)) % 3 + 1) + 6;
            // The note color choice is shown only when SongVisuals.LocalNotes is set; adding 2
            // modulo 3 steps back through the three modes.
            if (SongVisuals.LocalNotes)
                y = Choice(sb, "songs:colors", x, y, width, "Note Colors", "The color of the floating notes.", SongVisuals.ColorModes[Math.Max(0, Math.Min(2, SongVisuals.NoteColors))],
                    back => SongVisuals.NoteColors = (SongVisuals.NoteColors + (back ? 2 : 1)) % 3) + 6;
            y = Toggle(sb, "songs:held", x, y, width, "Show the Instrument on You", "You see the instrument of each note in your hand while a song plays. With Perform for Everyone the others see you play it.",
                SongVisuals.ShowInstrument, v => SongVisuals.ShowInstrument = v) + 6;
            y = Toggle(sb, "songs:mini", x, y, width, "Song Mini Player", "A small player with the notes on screen while a song plays: pause, skip or open the studio from it.",
                SongMiniPlayer.Visible, v => SongMiniPlayer.Visible = v) + 6;
            y += 8;
            y = Heading(sb, "Sound", x, y);
            y = Toggle(sb, "songs:asothers", x, y, width, "Hear It Like Others Do", "Your song sounds the way the server sends it to everyone: from your character, every note at the same volume and without pan. Off: you hear the full mix with each track's volume and pan.",
                SongPlayer.HearAsOthers, v => SongPlayer.HearAsOthers = v) + 6;
            y = Toggle(sb, "songs:quiet", x, y, width, "Quiet Game Music", "Lowers the game's music while a song plays.",
                SongPlayer.QuietMusic, v => SongPlayer.QuietMusic = v) + 6;
            // The commands note closes the page after an extra 4-pixel gap, and its bottom is the
            // page's final y.
            y = Note(sb, "Commands: .song <name> plays a song, .song stop, .song next, .song alone opens this page, .studio opens the Song Studio.", x, y + 4, width);
            return y;
        }
    }
}
