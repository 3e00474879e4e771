/*
 * Draws a small floating player panel for the song that is playing. Ensure registers it once as a
 * surface of the music player window, and that window calls Draw every frame while the Shown
 * condition holds. Draw lays out the disc art, the title and status, the studio and stop icons,
 * the transport buttons, the level meters and a seek bar. It does this directly against
 * SongPlayer, so every click acts on the player at once. The panel's position and the seeking flag
 * are static, so they last between frames.
 */
using System;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Songs
{
    // A compact player drawn over the world while a song is playing and the
    // Song Studio is closed.
    public static class SongMiniPlayer
    {
        /// <summary>
        /// Checked by Shown each frame, so turning it off hides the panel without unregistering it.
        /// </summary>
        [Setting("SongMiniPlayer")] public static bool Visible = true;

        static readonly GameOverlay.Panel _panel = new GameOverlay.Panel { Layer = "songs:mini" };

        /// <summary>
        /// The fixed panel size used for placement, the first-time position and the seek bar width.
        /// </summary>
        const int Width = 340, Height = 108;

        public static void Ensure()
        {
            // Guards against adding a second surface if Ensure is called again.
            if (_registered) return;
            _registered = true;
            // Shown hides the panel whenever the studio is open. That is why the studio and stop
            // handlers below return at once: the panel will not be shown for the rest of that
            // state.
            MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
            {
                Layer = _panel.Layer,
                Shown = () => Visible && SongPlayer.Playing && !SongStudio.IsOpen
                    && !Main.gameMenu && !TetrisArt.OwnsMusic,
                ScreenRect = () => _panel.ScreenRect,
                Draw = Draw,
            });
        }
        static bool _registered;

        static void Draw(SpriteBatch sb, int screenW, int screenH)
        {
            var song = SongPlayer.Song;
            // With nothing loaded there is nothing to draw, and the panel keeps its last position.
            if (song == null) return;

            // First time: towards the bottom right of the screen.
            if (_panel.Position == null)
                _panel.Position = new Vector2(screenW - Width - 20, screenH - Height - 260);

            var body = GameOverlay.Place(_panel, Width, Height, screenW, screenH);
            MusicDrawing.Box(sb, body, MusicPlayerWindow.BackColor * 0.96f);

            // The same kind of disc the list itself shows, spinning along with
            // it — one picture for "what's on" everywhere it appears.
            SongArt.Disc(sb, song, new Rectangle(body.X + 10, body.Y + 10, 60, 60),
                SongPlayer.Paused ? 0f : (float)Main.GlobalTimeWrappedHourly);

            // The text may run up to 52 pixels short of the right edge, leaving room for the two
            // icons at the top right.
            float x = body.X + 80, right = body.Right - x - 52;
            MusicDrawing.RawText(sb, (song.Title ?? "").Replace("[", "(").Replace("]", ")"),
                x, body.Y + 12, Color.White, 0.85f, right);
            MusicDrawing.RawText(sb, L10n.T(SongPlayer.Paused ? "Paused" : "Playing")
                + (SongPerformer.Active ? "  ·  " + L10n.T("everyone hears it") : ""),
                x, body.Y + 34, MusicPlayerWindow.MutedColor, 0.68f, right);

            // Top right: open in the studio, and stop.
            Main.instance.LoadItem(Instruments.Item(SongInstrument.Harp));
            // LoadItem runs first so the texture asset is loaded before its Value is read.
            var harp = TextureAssets.Item[Instruments.Item(SongInstrument.Harp)].Value;
            if (MusicDrawing.BareIcon(sb, "songmini:studio", new Rectangle(body.Right - 44, body.Y + 9, 20, 20), harp, null, "Open it in the Song Studio", Color.White))
            { if (SongPlayer.Entry != null) SongStudio.Open(SongPlayer.Entry); else SongStudio.New(); return; }
            if (MusicDrawing.BareIcon(sb, "songmini:close", new Rectangle(body.Right - 22, body.Y + 10, 15, 16), MusicDrawing.Tex("Images/MapDeath"), null, "Stop the song", Color.White))
            { SongPlayer.Stop(); return; }

            // Transport: shuffle, previous, play/pause, next and repeat, then
            // the level meters.
            int x0 = (int)x, yb = body.Y + 52;
            var playpause = MusicDrawing.Tex("Images/UI/IconPlayPause");
            if (MusicDrawing.IconButton(sb, "songmini:shuffle", new Rectangle(x0, yb, 24, 24), MusicDrawing.Tex("Images/UI/CharCreation/Randomize"), null, SongPlayer.Shuffle ? "Shuffle: on" : "Shuffle: off", SongPlayer.Shuffle))
            { SongPlayer.Shuffle = !SongPlayer.Shuffle; ClientSettings.Save(); }
            x0 += 28;
            // Next(false) steps backwards through the list, and Next(true) below steps forwards.
            if (MusicDrawing.IconButton(sb, "songmini:prev", new Rectangle(x0, yb, 24, 24), MusicDrawing.Tex("Images/UI/IconPrev"), null, "Previous song"))
                SongPlayer.Next(false);
            x0 += 28;
            if (MusicDrawing.IconButton(sb, "songmini:play", new Rectangle(x0, yb, 24, 24), playpause, new Rectangle(0, SongPlayer.Paused ? 0 : 16, 16, 16), SongPlayer.Paused ? "Play" : "Pause", !SongPlayer.Paused))
                SongPlayer.TogglePause();
            x0 += 28;
            if (MusicDrawing.IconButton(sb, "songmini:next", new Rectangle(x0, yb, 24, 24), MusicDrawing.Tex("Images/UI/IconNext"), null, "Next song"))
                SongPlayer.Next(true);
            x0 += 28;
            var repeatModes = new[] { "Repeat: off", "Repeat: this song", "Repeat: all songs" };
            var repeatRect = new Rectangle(x0, yb, 24, 24);
            // The label is picked by the enum value, while a click cycles the stored mode through
            // 0, 1, 2. For example, 2 becomes (2+1)%3 = 0, which is off.
            if (MusicDrawing.IconButton(sb, "songmini:repeat", repeatRect, MusicDrawing.Tex("Images/UI/IconReset"), null, repeatModes[(int)SongPlayer.Repeat], SongPlayer.Repeat != SongRepeat.Off))
            { SongPlayer.RepeatMode = (SongPlayer.RepeatMode + 1) % 3; ClientSettings.Save(); }
            // A small "1" marks repeat-one, because it uses the same icon as repeat-all.
            if (SongPlayer.Repeat == SongRepeat.One)
                MusicDrawing.Text(sb, "1", repeatRect.Right - 9, repeatRect.Bottom - 15, MusicPlayerWindow.AccentColor, 0.6f, 0);
            x0 += 32;
            // The meters fill whatever width is left after the last button, minus a 10 pixel
            // margin.
            SongArt.Meters(sb, new Rectangle(x0, yb + 2, body.Right - 10 - x0, 20), 1f);

            // The seek bar: click or drag along it to jump.
            var bar = new Rectangle(body.X + 10, body.Bottom - 22, Width - 20, 6);
            // The hit area reaches 5 pixels above and below the 6 pixel bar, so it is 16 pixels
            // tall.
            bool overBar = MusicPlayerWindow.MouseIn(new Rectangle(bar.X, bar.Y - 5, bar.Width, bar.Height + 10));
            if (overBar)
            {
                MusicDrawing.Hover("songmini:seek", "Click or drag to jump");
                if (MusicPlayerWindow.Clicked)
                {
                    // The click is consumed so no other surface reacts to it in the same frame.
                    MusicPlayerWindow.Clicked = false;
                    MusicPlayerWindow.StartSurfaceDrag();
                    _seeking = true;
                }
            }
            if (_seeking)
            {
                // Seeking goes on while the button is held, even off the bar, and the fraction is
                // clamped. The bar is 320 wide, so a mouse at bar.X + 160 seeks to 0.5 ×
                // LengthTicks.
                if (!MusicPlayerWindow.MouseDown) _seeking = false;
                else SongPlayer.Seek(MathHelper.Clamp((float)(MusicPlayerWindow.MousePoint.X - bar.X) / bar.Width, 0, 1) * song.LengthTicks);
            }
            MusicDrawing.ProgressBar(sb, bar, SongPlayer.Progress, MusicPlayerWindow.AccentColor, overBar || _seeking);
            MusicDrawing.Text(sb, Song.Time(SongPlayer.PositionMs), body.X + 10, body.Bottom - 15, MusicPlayerWindow.MutedColor, 0.6f, 0);
            // Measured so the total time sits right-aligned against the panel's inner edge.
            string stop = Song.Time(song.DurationMs);
            MusicDrawing.Text(sb, stop, body.Right - 10 - MusicDrawing.Measure(stop, 0.6f), body.Bottom - 15, MusicPlayerWindow.MutedColor, 0.6f, 0);

            // Only the top strip, beside the buttons, drags the panel.
            GameOverlay.Drag(_panel, new Rectangle(body.X, body.Y, body.Width - 52, 46), screenW, screenH);
        }

        /// <summary>
        /// Kept between frames, so a drag that started on the bar continues until the mouse is
        /// released.
        /// </summary>
        static bool _seeking;
    }
}
