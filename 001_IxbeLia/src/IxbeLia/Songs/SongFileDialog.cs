/*
 * Shows a modal panel in one of two modes: a list of songs waiting to be kept, or a single audio
 * file waiting to be converted. `Open` and `OpenAudio` first call `Close`, so only one mode is set
 * at a time and any preview from the old list is stopped. `Draw` must run every frame while
 * `IsOpen`; it picks the mode, lays out the panel and handles the clicks. `Keep` records each
 * added song in `_kept`, so one song can't be added twice while the panel stays open; `Close`
 * empties that record. Listening goes through `SongPlayer`, and adding goes through `SongLibrary`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Menu;
using IxbeLia.Sharing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Songs
{
    /// <summary>
    /// A song found somewhere (a song file, a pack, a converted song, a chat attachment, the clipboard)
    /// waiting for "Keep".
    /// </summary>
    public static class SongFileDialog
    {
        /// <summary>
        /// True while either mode is set. `Close` clears both fields, so a new `Open` call always
        /// starts from a closed state.
        /// </summary>
        public static bool IsOpen => _songs != null || _audio != null;

        private static List<Song> _songs;
        private static string _source;
        private static string _audio;
        private static float _scroll;
        private static ConvertOptions _options;
        /// <summary>
        /// Holds the songs from the current list that were already added to the library. It drives
        /// the "Kept" label, the disabled Keep button and the "Keep all" button. It is cleared on
        /// every `Close`.
        /// </summary>
        private static readonly HashSet<Song> _kept = new HashSet<Song>();

        // --- opening ---

        public static void Open(List<Song> songs, string source)
        {
            // Closing first stops a preview that belongs to the previous list, empties `_kept` and
            // clears `_audio`, so `Draw` shows this list and not an older audio request.
            Close();
            FileShareDialog.Close();
            _songs = songs;
            _source = source;
            _scroll = 0;
            SoundEngine.PlaySound(SoundID.MenuOpen, -1, -1, 1, 1f, 0f);
        }

        public static void OpenAudio(string path)
        {
            Close();
            FileShareDialog.Close();
            _audio = path;
            _options = HubSongsOptions.Current.Copy();
            // The conversion title defaults to the file name without its folder or extension, so
            // "C:/music/tune.mp3" gives "tune".
            _options.Title = System.IO.Path.GetFileNameWithoutExtension(path);
            SoundEngine.PlaySound(SoundID.MenuOpen, -1, -1, 1, 1f, 0f);
        }

        public static void Close()
        {
            // Stops playback only when the song playing is one of this list's songs and the player
            // has no library entry. A song played from the library keeps playing.
            if (_songs != null && System.Linq.Enumerable.Any(_songs, s => s == SongPlayer.Song) && SongPlayer.Entry == null)
                SongPlayer.Stop();
            _songs = null;
            _audio = null;
            _kept.Clear();
        }

        private static bool Kept(Song song) { return _kept.Contains(song); }

        // --- drawing ---

        public static void Draw(SpriteBatch sb, int screenW, int screenH)
        {
            if (_audio != null)
                DrawAudio(sb, screenW, screenH);
            else if (_songs != null)
                DrawSongs(sb, screenW, screenH);
            UiKit.EndFrame();
            // Checked after drawing, so the frame where Escape is down still draws before the
            // panel closes. Holding the key closes the panel again on each later frame.
            if (Main.keyState.IsKeyDown(Keys.Escape)) Close();
        }

        /// <summary>
        /// Keeps at least 16 px between the panel and each screen edge, then centres it. The caller
        /// lays out its rows from the rectangle returned here.
        /// </summary>
        private static Rectangle Frame(SpriteBatch sb, int screenW, int screenH, int width, int height, string title)
        {
            width = Math.Min(width, screenW - 32);
            height = Math.Min(height, screenH - 32);
            var rect = new Rectangle((screenW - width) / 2, (screenH - height) / 2, width, height);
            UiKit.Panel(sb, rect, new Color(33, 43, 79) * 0.97f);
            Utils.DrawBorderStringBig(sb, L10n.T(title), new Vector2(rect.Center.X, rect.Y + 28), new Color(255, 231, 69), 0.5f, 0.5f, 0.5f);
            return rect;
        }

        private static void DrawSongs(SpriteBatch sb, int screenW, int screenH)
        {
            // At most four rows are shown at once; the rest are reached by scrolling. Three songs
            // give a panel 150 + 3·70 + 50 = 410 px high.
            int visible = Math.Min(_songs.Count, 4);
            var rect = Frame(sb, screenW, screenH, 640, 150 + visible * 70 + 50, _songs.Count == 1 ? "Song" : "Songs");
            UiKit.Text(sb, "[c/9AA7BE:" + L10n.F("From {0}", _source) + "]", rect.Center.X, rect.Y + 56, Color.White, 0.72f, rect.Width - 48, true);

            int y = rect.Y + 74;
            var view = new Rectangle(rect.X + 20, y, rect.Width - 40, visible * 70);
            float contentHeight = _songs.Count * 70f;
            int wheel;
            // The wheel only scrolls while the mouse is over the list. The scroll is clamped to
            // the overflow: with six songs the content is 420 px and the view is 280 px, so the
            // limit is 140 px.
            if (view.Contains(UiKit.Mouse) && (wheel = PlayerInput_Scroll()) != 0)
                _scroll = MathHelper.Clamp(_scroll - wheel * 0.4f, 0, Math.Max(0, contentHeight - view.Height));

            // Rows sit 70 px apart, and each is 64 px tall. Rows wholly above or below the view
            // are skipped, while rows only partly inside the view are still drawn.
            int itemY = view.Y - (int)_scroll;
            foreach (var song in _songs)
            {
                var item = new Rectangle(view.X, itemY, view.Width, 64);
                itemY += 70;
                if (item.Bottom <= view.Y || item.Y >= view.Bottom) continue;

                Utils.DrawInvBG(sb, item, new Color(24, 30, 60) * 0.95f);
                var icon = new Rectangle(item.X + 8, item.Y + 8, 48, 48);
                // The disc turns with the game clock only for the song now playing; every other
                // disc gets 0.
                SongArt.Disc(sb, song, icon, SongPlayer.IsCurrent(song) ? (float)Main.GlobalTimeWrappedHourly : 0, 1f);

                int tx = icon.Right + 12;
                // Width kept free for three 86 px buttons on a 92 px pitch plus padding: 3·92 + 16
                // = 292. The title, the details line and the roll are all narrowed by this amount.
                const int buttonsWidth = 3 * 92 + 16;
                UiKit.Text(sb, Safe(song.Title), tx, item.Y + 18, Color.White, 0.85f, item.Right - buttonsWidth - tx);
                string details = Song.Time(song.DurationMs) + "  ·  " + L10n.F("{0} tracks", song.Tracks.Count) + (string.IsNullOrWhiteSpace(song.Author) ? "" : "  ·  " + Safe(song.Author));
                UiKit.Text(sb, "[c/9AA7BE:" + details + "]", tx, item.Y + 40, Color.White, 0.7f, item.Right - buttonsWidth - tx);
                // The roll needs a length of at least one tick, even for an empty song. A position
                // of -1 marks a song that isn't playing.
                SongArt.Roll(sb, song, new Rectangle(tx, item.Bottom - 10, item.Right - buttonsWidth - tx - 8, 6), 0,
                    Math.Max(1, song.LengthTicks), SongPlayer.IsCurrent(song) ? SongPlayer.Position : -1, 1f);

                int x = item.Right - buttonsWidth + 8;
                bool isPlaying = SongPlayer.IsCurrent(song);
                if (UiKit.Button(sb, new Rectangle(x, item.Y + 14, 86, 36), isPlaying ? "Stop" : "Listen", isPlaying ? UiKit.Red : UiKit.Blue,
                    tooltip: "Plays it only for you."))
                {
                    if (isPlaying) SongPlayer.Stop();
                    else SongPlayer.Play(song);
                }

                x += 92;
                // After a song is kept, the button turns to "Kept" and stays disabled until the
                // panel is closed.
                if (UiKit.Button(sb, new Rectangle(x, item.Y + 14, 86, 36), Kept(song) ? "Kept" : "Keep", UiKit.Green, !Kept(song),
                    "Adds it to your songs (Experimental > Songs)."))
                    Keep(song);

                x += 92;
                if (UiKit.Button(sb, new Rectangle(x, item.Y + 14, 86, 36), "Edit", UiKit.Purple, tooltip: "Opens it in the Song Studio (it's kept in your songs)."))
                {
                    // `Keep` returns the existing library entry when the song was kept earlier.
                    // `Close` then nulls `_songs`, and the code below the loop reads
                    // `_songs.Count`, so the method has to return here.
                    var entry = Keep(song);
                    Close();
                    SongStudio.Open(entry);
                    return;
                }
            }

            int bottomY = rect.Bottom - 54;
            int half = (rect.Width - 48 - 10) / 2;
            // A list of several songs gets "Keep all", enabled while any song is still unkept. A
            // single song instead gets "Send in chat", which is disabled on the main menu.
            if (_songs.Count > 1)
            {
                if (UiKit.Button(sb, new Rectangle(rect.X + 24, bottomY, half, 38), L10n.F("Keep all ({0})", _songs.Count),
                    UiKit.Green, _songs.Any(s => !Kept(s)), tooltip: null))
                    foreach (var song in _songs) Keep(song);
            }
            else if (UiKit.Button(sb, new Rectangle(rect.X + 24, bottomY, half, 38), "Send in chat", UiKit.Purple,
                !Main.gameMenu, "Sends this song in the chat."))
            {
                // The song is taken before `Close` nulls `_songs`.
                var song = _songs[0];
                Close();
                SongFiles.SendInChat(song);
                return;
            }

            // The two bottom buttons split the inner width minus a 10 px gap. For 640 px that is
            // (640 − 48 − 10) / 2 = 291 px each, with the second starting 10 px after the first.
            if (UiKit.Button(sb, new Rectangle(rect.X + 34 + half, bottomY, half, 38), "Close", UiKit.Red)) Close();
        }

        /// <summary>
        /// Reads the UI wheel delta and sets it back to zero, so the same wheel movement isn't
        /// applied again elsewhere this frame.
        /// </summary>
        private static int PlayerInput_Scroll()
        {
            int delta = Terraria.GameInput.PlayerInput.ScrollWheelDeltaForUI;
            Terraria.GameInput.PlayerInput.ScrollWheelDeltaForUI = 0;
            return delta;
        }

        /// <summary>
        /// On a second call for the same song, it looks the entry up in `SongLibrary.All` instead
        /// of adding a duplicate. The result is null if no entry holds that song.
        /// </summary>
        private static SongEntry Keep(Song song)
        {
            if (_kept.Contains(song))
                return SongLibrary.All.FirstOrDefault(e => e.Song == song);

            _kept.Add(song);
            var entry = SongLibrary.Add(song);
            ClientChat.Info(L10n.F("Added \"{0}\" to your songs.", song.Title));
            return entry;
        }

        /// <summary>
        /// Replaces square brackets with round ones, so a title or author can't open or close the
        /// `[c/...:...]` colour tags used around the text. Null becomes an empty string.
        /// </summary>
        private static string Safe(string text) { return (text ?? "").Replace("[", "(").Replace("]", ")"); }

        // --- audio to song ---

        private static void DrawAudio(SpriteBatch sb, int screenW, int screenH)
        {
            var rect = Frame(sb, screenW, screenH, 560, 360, "Turn into a song");

            var icon = new Rectangle(rect.X + 24, rect.Y + 56, 64, 64);
            Utils.DrawInvBG(sb, icon, new Color(20, 26, 50) * 0.9f);
            SongArt.Item(sb, ItemID.Harp, new Rectangle(icon.X + 12, icon.Y + 12, 40, 40), Color.White, 2f);

            float contentX = icon.Right + 16;
            float contentWidth = rect.Right - 20 - contentX;
            UiKit.Text(sb, Safe(System.IO.Path.GetFileName(_audio)), contentX, icon.Y + 18, Color.White, 0.9f, contentWidth);
            UiKit.Text(sb, "[c/9AA7BE:" + L10n.T("IxbeLia listens to it and writes the notes it hears for the Terraria instruments.") + "]",
                contentX, icon.Y + 44, Color.White, 0.68f, contentWidth);

            int y = icon.Bottom + 16;
            int fullWidth = rect.Width - 48;
            // Each click moves to the next style and wraps back to the first after the last name
            // in `StyleNames`.
            if (UiKit.Button(sb, new Rectangle(rect.X + 24, y, fullWidth, 34), L10n.T("Style") + ": " + L10n.T(ConvertOptions.StyleNames[(int)_options.Style]), UiKit.Blue, tooltip: ConvertOptions.StyleTips[(int)_options.Style]))
                _options.Style = (ConvertStyle)((int)(_options.Style + 1) % ConvertOptions.StyleNames.Length);
            y += 40;
            // Detail and drum mode each cycle through three values: 0, 1, 2, then back to 0.
            if (UiKit.Button(sb, new Rectangle(rect.X + 24, y, fullWidth, 34), L10n.T("Detail") + ": " + L10n.T(ConvertOptions.DetailNames[_options.Detail]), UiKit.Blue, tooltip: "How many of the softer notes it keeps."))
                _options.Detail = (_options.Detail + 1) % 3;
            y += 40;
            if (UiKit.Button(sb, new Rectangle(rect.X + 24, y, fullWidth, 34), L10n.T(ConvertOptions.DrumNames[_options.DrumMode]), UiKit.Blue, tooltip: "Drums are added when the song has a beat."))
                _options.DrumMode = (_options.DrumMode + 1) % 3;

            int bottomY = rect.Bottom - 54;
            int half = (fullWidth - 10) / 2;
            if (UiKit.Button(sb, new Rectangle(rect.X + 24, bottomY, half, 38), "Convert", UiKit.Green, true, null))
            {
                // Conversion runs from the file path with the options picked here. The panel
                // closes right away and the progress is shown elsewhere, as the chat line says.
                SongConvert.Start(_audio, _options, _options.Title);
                ClientChat.Info("Converting: follow it in Experimental > Songs > Convert.");
                Close();
                return;
            }

            if (UiKit.Button(sb, new Rectangle(rect.X + 34 + half, bottomY, half, 38), "Close", UiKit.Red)) Close();
        }
    }
}
