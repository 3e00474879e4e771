/*
 * Runs a full-screen mini-game as a floating surface of the music player window: a controller
 * prompt, a fake install screen while GtaTrailer fetches the video, the trailer itself, a title
 * screen, and a system check that always fails. Update drives one static stage machine each frame
 * from keyboard and gamepad edge presses. Draw is called through the surface that Register adds
 * once; it paints the current stage and turns mouse clicks into a _pending action that the next
 * Update runs. All timing compares GameArt.Now against _stageAt, _fadeAt and _startAt, where a
 * negative value means that phase hasn't begun.
 */
using System;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Menu;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;

namespace IxbeLia.Gta
{
    // Grand Theft Auto VI mini-game
    //
    // ask for a controller -> pretend to download the 212 GB game while the
    // trailer is fetched -> the Rockstar trailer -> the title screen over the
    // key art -> a "system check" the player's PC always fails
    public static class GtaSix
    {
        /// <summary>
        /// Surface key, used both when registering the surface and when Open brings it to the
        /// front.
        /// </summary>
        const string Layer = "games:gta";
        /// <summary>
        /// Owner name given to MediaFocus.Claim in Open and to MediaFocus.Release in Close; the two
        /// calls must use the same name.
        /// </summary>
        const string FocusOwner = "gta";

        /// <summary>
        /// Stages in the order Update advances them. Closed is the default value, so the game
        /// starts closed, and Replay loops Outro back to Loading.
        /// </summary>
        enum Stage
        {
            Closed,
            Controller,
            Loading,
            Intro,
            Title,
            Outro
        }

        static Stage _stage;
        /// <summary>
        /// Time the current stage began; each stage's elapsed time is Now minus this value.
        /// </summary>
        static double _stageAt;
        /// <summary>
        /// Start of a fade to black, or -1 when none is running; Loading and Intro both time their
        /// exit from it.
        /// </summary>
        static double _fadeAt = -1;
        /// <summary>
        /// Time a controller was last plugged in. Starting at -10 makes the swell already finished,
        /// because lit clamps to 1 and sin(π) is about 0, so nothing swells until a real connection
        /// happens.
        /// </summary>
        static double _padAt = -10;
        /// <summary>
        /// Moment the title's start was accepted, or -1 while the prompt is still waiting; it
        /// drives HidesCursor and the Story Mode fade.
        /// </summary>
        static double _startAt = -1;
        static bool _registered;
        /// <summary>
        /// Connection state seen by the previous Update, used to spot a fresh plug-in.
        /// </summary>
        static bool _padWas;
        /// <summary>
        /// Chosen on the controller screen; it only changes which button names the prompts and
        /// hints show.
        /// </summary>
        static bool _withPad;
        /// <summary>
        /// Set when the player asks to skip the trailer; cleared each time Intro begins.
        /// </summary>
        static bool _skip;
        /// <summary>
        /// Previous frame's gamepad and keyboard states, so a held button counts only on the frame
        /// it goes down.
        /// </summary>
        static GamePadState _prevPad;
        static KeyboardState _prevKeys;

        /// <summary>
        /// Blurred key art for the outro. It is owned here and disposed in Close, in Replay, and
        /// before BeginOutro makes a new one.
        /// </summary>
        static Texture2D _blurred;
        /// <summary>
        /// Blurred cover behind the controller screen, built lazily by Backdrop; Close leaves it in
        /// place, so later opens reuse it.
        /// </summary>
        static Texture2D _backdrop;
        /// <summary>
        /// Zoom last used by the title screen, kept so the outro's key art continues from the same
        /// scale instead of jumping.
        /// </summary>
        static float _titleZoom = 1f;

        /// <summary>
        /// Loading-screen tips, translated at draw time and rotated every six seconds.
        /// </summary>
        static readonly string[] Tips = new[]
        {
            "Tip: the police remember your face. Wear a hat.",
            "Tip: Leonida's beaches are best at sunset. So are its car chases.",
            "Tip: honking at a flamingo is not a crime. Yet.",
            "Tip: your phone has 74 apps. Three of them are legal.",
            "Tip: stay hydrated. Florida is hot.",
        };

        public static bool IsOpen => _stage != Stage.Closed;

        /// <summary>
        /// Hides the cursor while nothing can be clicked: during install and trailer, after start
        /// is accepted on the title, and for the outro's first 1.1 seconds.
        /// </summary>
        public static bool HidesCursor => _stage == Stage.Loading
            || _stage == Stage.Intro
            || (_stage == Stage.Title && _startAt >= 0)
            || (_stage == Stage.Outro && Now - _stageAt < 1.1);

        static double Now => GameArt.Now;

        /// <summary>
        /// For a Progress of 0.425 this reads "Installing... 42%", because the cast truncates;
        /// before the download starts it shows the 212 GB label, and once the trailer is ready,
        /// "Installed".
        /// </summary>
        public static string StatusText =>
            GtaTrailer.Downloading ? L10n.F("Installing... {0}%", (int)(GtaTrailer.Progress * 100))
                : !GtaTrailer.Ready ? L10n.T("212 GB download")
                : L10n.T("Installed");

        /// <summary>
        /// Does nothing on Terraria's main menu, because Update would close the game on its first
        /// frame anyway.
        /// </summary>
        public static void Open()
        {
            if (Main.gameMenu) return;

            Register();
            InputState.TildeTerminal = false;

            _stage = Stage.Controller;
            _stageAt = Now;
            _fadeAt = -1;
            _withPad = false;

            // Seeds the previous-frame input with the current state, so the key or button held
            // while opening isn't read as a fresh press on the first Update.
            _padWas = PadConnected();
            _prevPad = PadState();
            _prevKeys = Main.keyState;

            // Starts preparing the trailer at once, so it can download while the controller screen
            // is up; Begin calls Prepare again.
            GtaTrailer.Prepare();
            MediaFocus.Claim(FocusOwner);
            MusicPlayerWindow.BringSurfaceToFront(Layer);
        }

        /// <summary>
        /// Returns at once when already closed, so extra calls do nothing. Clearing _pending stops
        /// a queued click from reopening a stage after the game closes.
        /// </summary>
        public static void Close()
        {
            if (_stage == Stage.Closed) return;

            _stage = Stage.Closed;
            _pending = null;
            GtaTrailer.Stop();
            GtaVolume.Restore();

            // Only the outro's blur is freed here; the Backdrop texture is kept.
            _blurred?.Dispose();
            _blurred = null;

            MediaFocus.Release(FocusOwner);
        }

        /// <summary>
        /// Runs only once per process. The surface's Shown delegate hides it while the game is
        /// closed or on the main menu, so it can stay registered between opens.
        /// </summary>
        static void Register()
        {
            if (_registered) return;
            _registered = true;

            MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
            {
                Layer = Layer,
                Shown = () => _stage != Stage.Closed && !Main.gameMenu,
                ScreenRect = () => new Rectangle(0, 0, Main.screenWidth, Main.screenHeight),
                Draw = Draw
            });

            // so the title screen's "new game" music doesn't play underneath us
            MediaFocus.CinemaPlaying = () => _stage != Stage.Closed;

            // Stops trailer playback when the whole game exits.
            Main.instance.Exiting += (_, _) => GtaTrailer.Stop();
        }

        /// <summary>
        /// Returns the first connected pad among players One to Four. When there is none, or
        /// GetState throws, it returns the default state, which is disconnected and has no buttons
        /// down.
        /// </summary>
        static GamePadState PadState()
        {
            for (var i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                try
                {
                    var pad = GamePad.GetState(i);
                    if (pad.IsConnected) return pad;
                }
                catch { return default; }
            }
            return default;
        }

        static bool PadConnected() => PadState().IsConnected;

        /// <summary>
        /// Order matters: the main-menu check, then the deferred action, then reading input, the
        /// stage switch, and last the previous-state update. Paths that return after Close skip
        /// that last step, and Open reseeds the previous state instead.
        /// </summary>
        public static void Update()
        {
            if (_stage == Stage.Closed) return;
            // the window is gone: something changed the game underneath us
            if (Main.gameMenu)
            {
                Close();
                return;
            }

            // a button from the last frame, once we're outside all our own
            // callbacks, so it can open another stage without being nested
            var postponed = _pending;
            _pending = null;
            postponed?.Invoke();
            // The deferred action may itself have closed the game, for example the Back button, so
            // stop before reading input for a stage that no longer exists.
            if (_stage == Stage.Closed) return;

            var pad = PadState();
            var keys = Main.keyState;
            var focus = Main.hasFocus;

            // Keys count only while the window has focus and only on the frame they go down;
            // gamepad presses don't check focus.
            bool Pressed(Keys k) => focus && keys.IsKeyDown(k) && !_prevKeys.IsKeyDown(k);
            bool PadPressed(Buttons b) => pad.IsButtonDown(b) && !_prevPad.IsButtonDown(b);

            var back = Pressed(Keys.Escape) || PadPressed(Buttons.B) || PadPressed(Buttons.Back);
            var accept = Pressed(Keys.Enter) || PadPressed(Buttons.A) || PadPressed(Buttons.Start);

            // the controller glyph swells as soon as a controller is plugged in
            if (pad.IsConnected && !_padWas) _padAt = Now;
            _padWas = pad.IsConnected;

            switch (_stage)
            {
                case Stage.Controller:
                {
                    if (back) { Close(); return; }
                    // Accept moves on only with a pad connected, so Enter without a controller
                    // does nothing; the keyboard route is the "Play with keyboard" button.
                    if (accept && pad.IsConnected) Begin(true);
                    break;
                }
                case Stage.Loading:
                {
                    // Back leaves even while the download is still running.
                    if (back) { Close(); return; }
                    // a failed download waits for the player's word
                    if (GtaTrailer.Error != null && !GtaTrailer.Downloading)
                    {
                        // Accept on the failure dialog starts the download again.
                        if (accept) GtaTrailer.Prepare();
                        break;
                    }
                    // stay on the picture for a moment so the
                    // trailer's first frames don't arrive mid-scene
                    if (_fadeAt < 0 && GtaTrailer.Ready && Now - _stageAt > 3.2) _fadeAt = Now;
                    if (_fadeAt >= 0 && Now - _fadeAt > 0.8)
                    {
                        // the player's own volume setting is never
                        // raised, just lifted from its quiet floor
                        _volume = 1f;
                        GtaVolume.Raise(0.75f);
                        GtaTrailer.Play(_volume);
                        _stage = Stage.Intro;
                        _stageAt = Now;
                        _fadeAt = -1;
                        _skip = false;
                    }
                    break;
                }
                case Stage.Intro:
                {
                    // Skipping only sets a flag; the fade below handles the actual exit.
                    if (back || accept) _skip = true;
                    var length = GtaTrailer.Length;
                    // a trailer that won't play any picture (an .avi with
                    // codecs Windows can't read, say) would otherwise sit
                    // here forever
                    var silent = !GtaTrailer.HasPicture && Now - _stageAt > 10;
                    // The fade starts on skip, after 10 silent seconds, when the trailer ends, or
                    // within 0.9 s of its end, so the 0.8 s fade finishes as the trailer runs out.
                    if (_fadeAt < 0 && (_skip || silent || GtaTrailer.Ended
                        || GtaTrailer.Position >= length - 0.9))
                        _fadeAt = Now;
                    if (_fadeAt >= 0)
                    {
                        // Volume falls linearly: 0.4 s into the fade it is 1 × (1 − 0.5) = 0.5,
                        // and it reaches 0 at 0.8 s. The stage changes at 0.9 s, once DrawIntro's
                        // own 0.8 s blackout is complete.
                        GtaTrailer.SetVolume(_volume * GameArt.Clamp01(1 - (Now - _fadeAt) / 0.8));
                        if (Now - _fadeAt > 0.9)
                        {
                            GtaTrailer.Stop();
                            _stage = Stage.Title;
                            _stageAt = Now;
                            _fadeAt = -1;
                            _startAt = -1;
                        }
                    }
                    break;
                }
                case Stage.Title:
                {
                    if (_startAt < 0)
                    {
                        if (back) { Close(); return; }
                        // Accept is ignored for the first 0.8 s, which is when the start prompt
                        // begins fading in.
                        if (accept && Now - _stageAt > 0.8) _startAt = Now;
                    }
                    else if (Now - _startAt > 3.4)
                    {
                        BeginOutro();
                    }
                    break;
                }
                case Stage.Outro:
                {
                    // Input is ignored for the outro's first 1.6 s. X replays only from a pad;
                    // mouse users have the "Watch again" button.
                    if (Now - _stageAt > 1.6)
                    {
                        if (back || accept) Close();
                        else if (PadPressed(Buttons.X)) Replay();
                    }
                    break;
                }
            }

            // Saved only on frames that reach the end of Update.
            _prevPad = pad;
            _prevKeys = keys;
        }

        // the controller question comes first: the player chooses it up front
        static void Begin(bool pad)
        {
            _withPad = pad;
            _stage = Stage.Loading;
            _stageAt = Now;
            _fadeAt = -1;
            GtaTrailer.Prepare();
        }

        /// <summary>
        /// Blurs the key art, or the cover when there is no key art, freeing any earlier blur
        /// first.
        /// </summary>
        static void BeginOutro()
        {
            _blurred?.Dispose();
            _blurred = GtaArt.Blurred(GtaArt.KeyArt ?? GtaArt.Cover);
            _stage = Stage.Outro;
            _stageAt = Now;
        }

        // back to the loading screen, already past its wait and fading into the trailer
        static void Replay()
        {
            _blurred?.Dispose();
            _blurred = null;
            _stage = Stage.Loading;
            _stageAt = Now - 4;
            _fadeAt = Now - 0.7;
        }

        /// <summary>
        /// Fills black, draws the current stage, then takes the input for itself: it marks text
        /// entry, clears chatRelease, sets the local player's mouseInterface and clears
        /// MusicPlayerWindow.Clicked, so a click is spent on this surface.
        /// </summary>
        static void Draw(SpriteBatch sb, int screenW, int screenH)
        {
            var screen = new Rectangle(0, 0, screenW, screenH);
            GtaArt.Smooth(sb);
            GtaArt.Fill(sb, screen, Color.Black);

            switch (_stage)
            {
                case Stage.Controller: DrawController(sb, screen); break;
                case Stage.Loading: DrawLoading(sb, screen); break;
                case Stage.Intro: DrawIntro(sb, screen); break;
                case Stage.Title: DrawTitle(sb, screen); break;
                case Stage.Outro: DrawOutro(sb, screen); break;
            }

            GameArt.Smooth(sb);
            PlayerInput.WritingText = true;
            Main.chatRelease = false;
            if (Main.LocalPlayer != null) Main.LocalPlayer.mouseInterface = true;
            MusicPlayerWindow.Clicked = false;
        }

        // the blurred cover behind the first screen, blurred once and kept
        static Texture2D Backdrop => _backdrop is { IsDisposed: false } ? _backdrop : _backdrop = GtaArt.Blurred(GtaArt.Cover);

        // -----------------------------------------------------------
        // The first screen: you're asked which controls you want to play on.
        // Whatever you choose, the story goes on.
        static void DrawController(SpriteBatch sb, Rectangle screen)
        {
            // Fades in over 0.6 s, eased. The breathe zoom swings between 1.06 and 1.10 with a
            // period of about 25 s (2π / 0.25).
            var fade = GameArt.EaseOut(GameArt.Clamp01((Now - _stageAt) / 0.6));
            var breathe = 1.08f + 0.02f * (float)Math.Sin(Now * 0.25);
            GtaArt.CoverFit(sb, Backdrop, screen, Color.White * fade, breathe);
            GtaArt.Fill(sb, screen, Color.Black * 0.42f);
            GtaArt.VerticalShade(sb, new Rectangle(0, screen.Height / 2, screen.Width, screen.Height - screen.Height / 2), Color.Transparent, Color.Black * 0.75f);

            var cx = screen.Width / 2f;
            // Content column at most 620 px wide, keeping 40 px margins on narrow screens.
            var col = Math.Min(620, screen.Width - 80);
            var rise = (1 - fade) * 18;
            var logo = GtaArt.Logo;
            var logoH = Math.Min(160, screen.Height / 6);
            // Starts 300 px above centre but never above 28 px; rise slides the content up 18 px
            // as it fades in.
            var y = (int)Math.Max(28, screen.Height / 2f - 300 + rise);

            if (logo != null)
            {
                // Keeps the logo's aspect ratio: at 160 px high, a 400×200 image draws 320 px
                // wide.
                var w = logoH * logo.Width / logo.Height;
                sb.Draw(logo, new Rectangle((int)(cx - w / 2f), y, w, logoH), Color.White * fade);
            }
            y += logoH + 34;

            // a brief swell when a controller turns up, so the player notices it
            var connected = PadConnected();
            // lit runs from 0 to 1 over 0.5 s after a plug-in, and sin(lit·π) peaks at 0.25 s, so
            // the glyph grows by up to 8% and settles back.
            var lit = GameArt.Clamp01((Now - _padAt) / 0.5);
            var glow = connected ? (float)Math.Sin(lit * Math.PI) : 0f;
            var puff = connected ? 1f + 0.08f * glow : 1f;
            var mint = connected ? Color.Lerp(Color.White, new Color(120, 230, 150), 0.55f) : Color.White;
            // Without a pad the glyph and halo pulse between 0.55 and 1 roughly every 2.6 s (2π /
            // 2.4).
            var pulse = connected ? 1f : 0.55f + 0.45f * (float)(0.5 + 0.5 * Math.Sin(Now * 2.4));
            const int glyphS = 92;
            var glyph = new Vector2(cx, y + glyphS / 2f);
            GameArt.Disc(sb, glyph, glyphS * 2.6f, glyphS * 1.9f,
                (connected ? new Color(80, 220, 140) : GtaArt.Pink) * (0.16f * fade * pulse));
            if (GtaArt.Pad is { } pad)
            {
                float s = glyphS * puff;
                var w = s * pad.Width / pad.Height;
                sb.Draw(pad, new Rectangle((int)(glyph.X - w / 2), (int)(glyph.Y - s / 2), (int)w, (int)s),
                    mint * (fade * (connected ? 1f : 0.7f + 0.3f * pulse)));
            }
            y += glyphS + 26;

            var prompt = L10n.T(connected ? "Controller connected" : "Connect a controller");
            // Shrinks the heading to fit the column, up to 0.86; Max(1, …) avoids dividing by zero
            // on an empty measure.
            var promptScale = Math.Min(0.86f, col / Math.Max(1f, GtaArt.Measure(prompt, 1f, true).X));
            GtaArt.Centered(sb, prompt, cx, y, Color.White * fade, promptScale, true);
            y += (int)GtaArt.Measure(prompt, promptScale, true).Y + 2;
            var body = L10n.T(connected
                ? "You're all set. Press A or click Continue to start."
                : "Grand Theft Auto VI plays best with a controller. Plug one in or turn it on.");
            GtaArt.Centered(sb, GtaArt.FitText(body, col, 0.92f), cx, y, GtaArt.Soft * fade, 0.92f);
            y += 40;

            // a live read of whether there's a controller at all, next to the
            // buttons that move on from here
            var state = L10n.T(connected ? "Ready" : "Waiting for a controller");
            var stSize = GtaArt.Measure(state, 0.78f);
            // The chip is the label width plus 44 px, leaving room for the status dot centred 18
            // px in and the text starting at 30 px.
            var chip = new Rectangle((int)(cx - (stSize.X + 44) / 2), y, (int)stSize.X + 44, 30);
            GtaArt.Fill(sb, chip, Color.Black * (0.45f * fade));
            var dot = connected ? new Color(110, 235, 150) : GtaArt.Pink;
            var dotPulse = connected ? 1f : 0.35f + 0.65f * (float)(0.5 + 0.5 * Math.Sin(Now * 4.0));
            GameArt.Disc(sb, new Vector2(chip.X + 18, chip.Center.Y), 10, 10, dot * (dotPulse * fade));
            GtaArt.Text(sb, state, new Vector2(chip.X + 30, chip.Y + 6), Color.White * (0.9f * fade), 0.78f);
            y += 52;

            var btnW = Math.Min(300, col);
            var go = new Rectangle((int)(cx - btnW / 2f), y, btnW, 48);
            // Button only reports the click; Begin is deferred through _pending so the stage
            // doesn't change in the middle of drawing.
            if (GtaArt.Button(sb, "gta:continue", go, "Continue", true, connected, GtaArt.Pad, fade))
                _pending = () => Begin(true);
            y += 60;

            var noPad = new Rectangle((int)(cx - btnW / 2f), y, btnW, 44);
            if (GtaArt.Button(sb, "gta:keyboard", noPad, "Play with keyboard", false, true, GtaArt.Keys, fade))
                _pending = () => Begin(false);
            y += 54;

            GtaArt.Centered(sb, L10n.T("No controller? You can set one up later in Settings."),
                cx, y, GtaArt.Soft * (0.7f * fade), 0.74f);

            Hint(sb, screen, L10n.T("Esc  Back"), fade * 0.8f);

        }

        // -----------------------------------------------------------
        // Stage 1: while the "game downloads".
        // Meanwhile the real trailer is being fetched.
        static void DrawLoading(SpriteBatch sb, Rectangle screen)
        {
            // The cover fades in over 0.9 s while it zooms 6% and drifts 14 px left over 14 s.
            var t = Now - _stageAt;
            var show = GameArt.Clamp01(t / 0.9);
            var zoom = 1f + 0.06f * GameArt.Clamp01(t / 14f);

            GtaArt.CoverFit(sb, GtaArt.Cover, screen, Color.White * show, zoom, new Vector2(-14 * GameArt.Clamp01(t / 14f), 0));

            var shadeH = screen.Height * 2 / 5;
            GtaArt.VerticalShade(sb, new Rectangle(0, screen.Height - shadeH, screen.Width, shadeH), Color.Transparent, Color.Black * 0.88f);

            var pad = Math.Max(28, screen.Width / 28);
            var bottom = screen.Height - pad;

            GtaArt.Text(sb, GtaArt.Spaced("Grand Theft Auto VI"), new Vector2(pad, bottom - 64), GtaArt.Pink * show, 0.8f);

            // The tip index follows the global clock, not the stage: at Now = 13 it is 13 / 6 → 2.
            // Alpha ramps over 0.5 s at each end, so at Now % 6 = 0.25 it is 0.5.
            var tip = L10n.T(Tips[(int)(Now / 6.0) % Tips.Length]);
            var tipAlpha = (float)Math.Min(1, Math.Min(Now % 6.0 / 0.5, (6.0 - Now % 6.0) / 0.5));
            GtaArt.Text(sb, GtaArt.FitText(tip, screen.Width * 0.6f, 0.95f), new Vector2(pad, bottom - 36), Color.White * (show * tipAlpha), 0.95f);

            // the download failed: say so, and let the player try again or leave
            if (GtaTrailer.Error != null && !GtaTrailer.Downloading)
            {
                DrawFailed(sb, screen, show);
                if (_fadeAt >= 0)
                    GtaArt.Fill(sb, screen, Color.Black * GameArt.Clamp01((Now - _fadeAt) / 0.7));
                return;
            }

            var barPos = new Vector2(screen.Width - pad - 18, bottom - 22);
            GtaArt.Spinner(sb, barPos, 15, Color.White * show);

            // the trailer's own download, shown as if it were the 212 GB game
            var label = GtaTrailer.Ready ? L10n.T("Loading")
                : GtaTrailer.Downloading ? L10n.F("Installing  {0} / 212 GB", (GtaTrailer.Progress * 212f).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture))
                : L10n.T("Getting ready");
            var size = GtaArt.Measure(label, 0.86f);
            GtaArt.Text(sb, label, new Vector2(barPos.X - 30 - size.X, barPos.Y - size.Y / 2 + 3), Color.White * (0.92f * show), 0.86f);

            if (GtaTrailer.Downloading)
            {
                // a thin bar that tracks the trailer's download
                var rect = new Rectangle((int)(barPos.X - 30 - 220), (int)barPos.Y + 20, 220, 3);
                GtaArt.Fill(sb, rect, Color.White * (0.15f * show));
                GtaArt.HorizontalShade(sb, new Rectangle(rect.X, rect.Y, (int)(rect.Width * GtaTrailer.Progress), rect.Height), GtaArt.Pink * show, GtaArt.Orange * show);
            }

            // This 0.7 s blackout completes before Update starts the trailer at 0.8 s.
            if (_fadeAt >= 0)
                GtaArt.Fill(sb, screen, Color.Black * GameArt.Clamp01((Now - _fadeAt) / 0.7));
        }

        // the trailer couldn't be fetched, and the player is offered the
        // chance to try again or to leave
        static void DrawFailed(SpriteBatch sb, Rectangle screen, float appear)
        {
            // Dialog is 560 px wide, or the screen width minus 30 px margins on each side, centred
            // slightly above the middle.
            var w = Math.Min(560, screen.Width - 60);
            var box = new Rectangle((screen.Width - w) / 2, screen.Height / 2 - 110, w, 200);
            GtaArt.Fill(sb, box, Color.Black * (0.78f * appear));
            GtaArt.Fill(sb, new Rectangle(box.X, box.Y, box.Width, 2), GtaArt.Pink * appear);

            GtaArt.Centered(sb, L10n.T("Couldn't install the game"),
                box.Center.X, box.Y + 24, Color.White * appear, 1.05f);
            GtaArt.Centered(sb, GtaArt.FitText(L10n.T(GtaTrailer.Error), w - 40, 0.78f),
                box.Center.X, box.Y + 62, GtaArt.Soft * appear, 0.78f);

            // Two equal buttons: 30 px margins on each side plus a 16 px gap make the 76 px taken
            // from the width.
            var half = (w - 76) / 2;
            var retry = new Rectangle(box.X + 30, box.Bottom - 70, half, 44);
            var leave = new Rectangle(retry.Right + 16, retry.Y, half, 44);
            if (GtaArt.Button(sb, "gta:retry", retry, "Try again", true, true, null, appear))
                GtaTrailer.Prepare();
            if (GtaArt.Button(sb, "gta:leave", leave, "Back", false, true, null, appear))
                _pending = Close;
        }

        // -----------------------------------------------------------
        // The real Rockstar trailer, with its own sound. Without a frame to
        // show it shows a spinner instead.
        static void DrawIntro(SpriteBatch sb, Rectangle screen)
        {
            var t = Now - _stageAt;

            // Frame stays null until the trailer has a decoded picture, and the spinner covers
            // that gap.
            var frame = GtaTrailer.Frame();
            if (frame != null)
                GtaArt.CoverFit(sb, frame, screen, Color.White);
            else
                GtaArt.Spinner(sb, new Vector2(screen.Width - 46, screen.Height - 46), 15, Color.White * 0.8f);

            // The trailer fades up from black over its first 0.8 s.
            GtaArt.Fill(sb, screen, Color.Black * (1f - GameArt.Clamp01(t / 0.8)));

            // The skip hint shows between 1 s and 5 s, fading in over 0.6 s and out over 0.8 s; at
            // t = 4.6 its alpha is 0.5.
            var hintAlpha = GameArt.Clamp01((t - 1f) / 0.6f) * GameArt.Clamp01((5 - t) / 0.8f);
            Hint(sb, screen, L10n.T(_withPad ? "B  Skip" : "Esc  Skip"), hintAlpha * 0.55f);

            if (_fadeAt >= 0)
                GtaArt.Fill(sb, screen, Color.Black * GameArt.Clamp01((Now - _fadeAt) / 0.8));
        }

        // -----------------------------------------------------------
        // Stage 3: the title screen over the key art.
        static void DrawTitle(SpriteBatch sb, Rectangle screen)
        {
            var t = Now - _stageAt;
            var appear = GameArt.Clamp01(t / 1.2);
            // The key art zooms 5% over 24 s and then holds.
            _titleZoom = 1f + 0.05f * GameArt.Clamp01(t / 24f);

            // the key art itself, not a blurred copy, slowly zooming in
            GtaArt.CoverFit(sb, GtaArt.KeyArt ?? GtaArt.Cover, screen, Color.White, _titleZoom);

            // darken the bottom so the prompt stands out
            var shadeH = screen.Height / 3;
            GtaArt.VerticalShade(sb, new Rectangle(0, screen.Height - shadeH, screen.Width, shadeH), Color.Transparent, Color.Black * 0.8f);

            var cx = screen.Width / 2f;
            var pad = Math.Max(28, screen.Width / 28);

            if (_startAt < 0)
            {
                // blinking prompt, as on the PS5
                var blink = 0.55f + 0.45f * (float)(0.5 + 0.5 * Math.Sin(Now * 3.2));
                // The prompt fades in over 0.6 s starting 0.8 s in, matching when Update starts
                // accepting input.
                var entered = GameArt.Clamp01((t - 0.8) / 0.6);

                var prompt = L10n.T(_withPad ? "Press A to start" : "Press Enter to start");
                var pSize = GtaArt.Measure(prompt, 1.05f);
                var pBox = new Rectangle((int)(cx - pSize.X / 2 - 34), screen.Height - pad - 70, (int)pSize.X + 68, 46);
                GtaArt.Fill(sb, pBox, Color.Black * (0.55f * entered));
                GtaArt.HorizontalShade(sb, new Rectangle(pBox.X, pBox.Bottom - 2, pBox.Width, 2), GtaArt.Pink * entered, GtaArt.Orange * entered);
                GtaArt.Centered(sb, prompt, cx, pBox.Y + 11, Color.White * (blink * entered), 1.05f);

                // Once the prompt is fully shown, a click anywhere on screen starts the game,
                // deferred to the next Update.
                if (entered >= 1f && MusicPlayerWindow.MouseIn(screen))
                {
                    MusicDrawing.Hover("gta:start");
                    if (MusicPlayerWindow.Clicked) _pending = () => _startAt = Now;
                }

                Hint(sb, screen, L10n.T(_withPad ? "B  Back" : "Esc  Back"), entered * 0.5f);
            }
            else
            {
                // fading towards the story mode
                var fade = GameArt.Clamp01((Now - _startAt) / 0.6);
                GtaArt.Fill(sb, screen, Color.Black * (0.25f * fade));

                var pos = new Vector2(screen.Width - pad - 18, screen.Height - pad - 22);
                GtaArt.Spinner(sb, pos, 15, Color.White * fade);

                var where = L10n.T("Loading Story Mode");
                var size = GtaArt.Measure(where, 0.86f);
                GtaArt.Text(sb, where, new Vector2(pos.X - 30 - size.X, pos.Y - size.Y / 2 + 3), Color.White * (0.92f * fade), 0.86f);
            }

            // The whole title screen rises from black over 1.2 s.
            GtaArt.Fill(sb, screen, Color.Black * (1f - appear));
        }

        // -----------------------------------------------------------
        // The end: a "system check" with the player's real hardware in the
        // table instead of invented stats, which it always fails.
        static void DrawOutro(SpriteBatch sb, Rectangle screen)
        {
            var t = Now - _stageAt;
            // The blur and dark tint come in over 1.4 s, eased.
            var appear = GameArt.EaseOut(GameArt.Clamp01(t / 1.4));

            // the sharp key art fades into its blurred copy instead of jumping between the two
            if (appear < 1)
            {
                GtaArt.CoverFit(sb, GtaArt.KeyArt ?? GtaArt.Cover, screen, Color.White, _titleZoom);
                GtaArt.Fill(sb, screen, Color.Black * 0.25f);
            }
            if (_blurred != null)
                GtaArt.CoverFit(sb, _blurred, screen, Color.White * appear, _titleZoom + 0.03f);
            GtaArt.Fill(sb, screen, Color.Black * (0.6f * appear));
            GtaArt.VerticalShade(sb, new Rectangle(0, screen.Height / 2, screen.Width, screen.Height / 2), Color.Transparent, new Color(60, 10, 40) * (0.45f * appear));

            // Text starts 1 s in and fades up over 0.9 s; until then only the background is drawn.
            var show = GameArt.EaseOut(GameArt.Clamp01((t - 1.0) / 0.9));
            if (show <= 0) return;

            var cx = screen.Width / 2f;
            var col = Math.Min(660, screen.Width - 60);
            var rise = (1 - show) * 16;
            var y = (int)(screen.Height / 2f - 230 + rise);

            GtaArt.Centered(sb, GtaArt.Spaced(L10n.T("System check")), cx, y, GtaArt.Pink * show, 0.74f);
            y += 30;
            var head = L10n.T("Your PC isn't powerful enough");
            var headScale = Math.Min(1f, col / Math.Max(1f, GtaArt.Measure(head, 1f, true).X));
            GtaArt.Centered(sb, head, cx, y, Color.White * show, headScale, true);
            y += (int)GtaArt.Measure(head, headScale, true).Y + 4;
            GtaArt.Centered(sb, GtaArt.FitText(L10n.T("Grand Theft Auto VI needs a lot more than this computer can give."), col, 0.94f), cx, y, GtaArt.Soft * show, 0.94f);
            y += 46;

            // the player's real machine, measured, against the joke's own
            var stats = new[] { (L10n.T("Graphics"), GtaArt.Gpu, "NVIDIA GeForce RTX 6090 Ti"), (L10n.T("Processor"), GtaArt.Cpu, "AMD Ryzen 9 11950X3D"), (L10n.T("Memory"), GtaArt.Memory, "128 GB") };
            // 166 px high: a 34 px header plus three rows of 44 px.
            var table = new Rectangle((int)(cx - col / 2f), y, col, 166);
            GtaArt.Fill(sb, table, Color.Black * (0.5f * show));
            GtaArt.HorizontalShade(sb, new Rectangle(table.X, table.Y, table.Width, 2), GtaArt.Pink * show, GtaArt.Orange * show);
            var left = table.X + 20;
            // The player's values start at 24% of the column and the required values at 62%, and
            // each is fitted to the width before the next column.
            var valueL = table.X + (int)(col * 0.24f);
            var valueX = table.X + (int)(col * 0.62f);
            var valueW = valueX - valueL - 16;
            var needW = table.Right - valueX - 16;
            GtaArt.Text(sb, L10n.T("Your PC"), new Vector2(valueL, table.Y + 10), GtaArt.Soft * (0.7f * show), 0.7f);
            GtaArt.Text(sb, L10n.T("Required"), new Vector2(valueX, table.Y + 10), GtaArt.Soft * (0.7f * show), 0.7f);
            for (var i = 0; i < stats.Length; i++)
            {
                var rowY = table.Y + 34 + i * 44;
                // Rows stagger by 0.18 s: the third row (i = 2) starts at 1.66 s and is fully
                // shown at 2.06 s.
                var rowAlpha = show * GameArt.Clamp01((t - 1.3 - i * 0.18) / 0.4);
                GtaArt.Fill(sb, new Rectangle(table.X + 16, rowY, table.Width - 32, 1), Color.White * (0.08f * show));
                GtaArt.Text(sb, stats[i].Item1, new Vector2(left, rowY + 12), GtaArt.Soft * (0.8f * rowAlpha), 0.8f);
                Cross(sb, new Vector2(valueL + 6, rowY + 22), new Color(255, 96, 110) * rowAlpha);
                GtaArt.Text(sb, GtaArt.FitText(stats[i].Item2, valueW - 20, 0.82f), new Vector2(valueL + 20, rowY + 12), new Color(255, 170, 178) * rowAlpha, 0.82f);
                GtaArt.Text(sb, GtaArt.FitText(stats[i].Item3, needW, 0.82f), new Vector2(valueX, rowY + 12), Color.White * rowAlpha, 0.82f);
            }
            y = table.Bottom + 30;

            var buttons = GameArt.Clamp01((t - 1.9) / 0.5);
            // Two buttons side by side with a 16 px gap, each at most 240 px wide.
            var bw = Math.Min(240, (col - 16) / 2);
            var left_ = new Rectangle((int)(cx - bw - 8), y, bw, 48);
            var right = new Rectangle((int)(cx + 8), y, bw, 48);
            // Returns right after queuing Close, so nothing else is drawn or clicked that frame.
            if (GtaArt.Button(sb, "gta:home", left_, "Back to Terraria", true, true, null, buttons)) { _pending = Close; return; }
            if (GtaArt.Button(sb, "gta:again", right, "Watch again", false, true, null, buttons)) _pending = Replay;
            y += 66;
            GtaArt.Centered(sb, L10n.T("Terraria runs great on it, though."), cx, y, GtaArt.Soft * (0.6f * buttons), 0.78f);

            // Pad button hints appear only when the player chose a controller.
            if (_withPad) Hint(sb, screen, L10n.T("A  Back to Terraria     X  Watch again"), buttons * 0.7f);
        }

        /// <summary>
        /// An X of two 2 px lines, each crossing a 10×10 box centred on the point.
        /// </summary>
        static void Cross(SpriteBatch sb, Vector2 center, Color color)
        {
            GameArt.Line(sb, center + new Vector2(-5, -5), center + new Vector2(5, 5), 2f, color);
            GameArt.Line(sb, center + new Vector2(-5, 5), center + new Vector2(5, -5), 2f, color);
        }

        /// <summary>
        /// Draws in the bottom-right corner with a 30 px margin, and skips the measuring and
        /// drawing when fully transparent.
        /// </summary>
        static void Hint(SpriteBatch sb, Rectangle screen, string text, float alpha)
        {
            if (alpha <= 0) return;
            var size = GtaArt.Measure(text, 0.78f);
            GtaArt.Text(sb, text, new Vector2(screen.Width - 30 - size.X, screen.Height - 30 - size.Y), Color.White * alpha, 0.78f);
        }

        /// <summary>
        /// Base trailer volume, set to 1 when Intro starts; the Intro fade multiplies it down to 0.
        /// </summary>
        static float _volume;
        // acting on a button pressed last frame, outside everything, so a click
        // only has to outrun the screen and not its own callbacks
        static Action _pending;
    }
}
