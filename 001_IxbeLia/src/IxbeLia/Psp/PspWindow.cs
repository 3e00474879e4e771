/*
 * Draws and runs a floating handheld-console window inside Terraria's interface. The window holds
 * a framed live screen with drawn buttons and a side menu, plus full-page views for the game list,
 * save slots, key bindings and a finder for community downloads. The first Open registers one
 * surface with MusicPlayerWindow, whose Draw delegate calls back into Draw each frame, while
 * Update, called from outside, auto-opens the window, leaves full screen, tracks focus, captures
 * rebinding keys and tells PspGame.Update whether the keys belong to the game. All state is
 * static: _open, Minimized, FullScreen and _page choose what Draw shows, and _focused with HasKeys
 * decides whether the keyboard reaches the game. Drawing is immediate mode, so each button draws
 * and reports its click in one call, and risky actions such as overwriting, deleting or removing
 * need a second click within three seconds.
 */
namespace IxbeLia.Psp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IxbeLia.Core;
using IxbeLia.Gba;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;

/// <summary>The PSP console window: the handheld drawn around the game's screen, its pages for games,
/// saves and keys, and a finder for free community games.</summary>
public static class PspWindow
{
    /// <summary>
    /// The panel whose Layer string names this window's surface to MusicPlayerWindow. Its
    /// ScreenRect is also the area Update tests when deciding whether a click landed outside the
    /// window.
    /// </summary>
    private static readonly GameOverlay.Panel _panel = new() { Layer = "games:psp" };
    /// <summary>
    /// The largest zoom that fits the player's screen. Each windowed Draw recomputes it, and it
    /// starts at 4 so Zoom follows the chosen scale until the first frame has measured the screen.
    /// </summary>
    private static int _maxZoom = 4;

    /// <summary>
    /// Two-click confirmation, keyed by slot number and action name. The first call arms (slot,
    /// what, now + 3 s) and returns false; a second call for the same pair before that deadline
    /// clears the pending state and returns true. Example: a save click at Now = 10 arms until 13,
    /// and a click at 12 returns true, but a click at 14 only re-arms. Arming another pair replaces
    /// any pending one, so only one confirmation can be open at a time.
    /// </summary>
    private static bool Confirmed(int slot, string what)
    {
        if (_confirm.Slot == slot && _confirm.What == what && GameArt.Now < _confirm.Until)
        {
            _confirm = default;
            return true;
        }
        _confirm = (slot, what, GameArt.Now + 3);
        return false;
    }

    /// <summary>
    /// The same test as Confirmed without consuming or arming anything, so a button can show its
    /// "Overwrite?" or "?" label while a confirmation is pending.
    /// </summary>
    private static bool Asking(int slot, string what) =>
        _confirm.Slot == slot && _confirm.What == what && GameArt.Now < _confirm.Until;
    /// <summary>
    /// Guards Ensure so the surface and the Exiting handler are added only once.
    /// </summary>
    private static bool _registered;
    private static bool _open;
    private static bool _focused;
    /// <summary>
    /// Last tick's left mouse state, so the click-outside test in Update reacts only on the press
    /// edge and not while the button is held.
    /// </summary>
    private static bool _prevMouse;

    public static bool IsOpen => _open;
    /// <summary>
    /// Set by the header's minimize button; Open and the restore button clear it.
    /// </summary>
    public static bool Minimized { get; private set; }
    public static bool FullScreen { get; private set; }

    /// <summary>The screen's zoom: the chosen scale, within what fits.</summary>
    private static int Zoom => Math.Max(2, Math.Min(_maxZoom, Math.Min(4, PspGame.Scale)));

    /// <summary>
    /// Console is the enum's first member, so it is also the value _page starts with; Close puts
    /// _page back to it.
    /// </summary>
    private enum Page { Console, Controls, Saves, Games, Find }

    /// <summary>Opens the window straight onto the Games page.</summary>
    public static void OpenGames()
    {
        Open();
        // Open returns without opening while the main menu is up, so the page changes only when
        // the window really opened.
        if (_open) _page = Page.Games;
    }
    /// <summary>
    /// True while the file dialog is showing. It blocks a second dialog and swaps the add buttons'
    /// labels; the dialog's callback clears it.
    /// </summary>
    private static bool _pickerOpen;
    /// <summary>
    /// Set when games are dropped while the main menu is up. Update then opens the Games page once,
    /// after a world is entered with an active local player.
    /// </summary>
    private static bool _openWhenInWorld;
    private static Page _page;
    /// <summary>
    /// When full screen began; DrawFullScreen fades its Esc hint by the time since this moment.
    /// </summary>
    private static double _fullScreenAt;

    /// <summary>
    /// Height of the title bar, above the console body.
    /// </summary>
    private const int HeaderH = 46;
    /// <summary>
    /// Width kept left of the screen inside the console body, where the d-pad and analog nub sit.
    /// </summary>
    private const int Pad = 104;
    /// <summary>
    /// Width of the side menu to the right of the console body.
    /// </summary>
    private const int Side = 190;
    /// <summary>
    /// Window width apart from the screen: 12 margin + 240 body (104 Pad + 16 before the screen,
    /// 120 after it) + 12 gap + 190 side + 12 margin = 466. At zoom 3 the screen is 720 wide, so
    /// the window is 1186.
    /// </summary>
    private const int FrameW = 466;
    /// <summary>
    /// Window height apart from the screen; Draw never lets the total fall below MinHeight.
    /// </summary>
    private const int FrameH = 154;
    private const int MinHeight = 478;
    private const int MinZoom = 2;

    public static void Open()
    {
        // Nothing opens in the main menu, and the surface's Shown delegate also hides the window
        // there.
        if (Main.gameMenu) return;
        Ensure();
        // Counts a play only on the change from closed to open, so calling Open on an open window
        // adds nothing.
        if (!_open) GamePlays.Count(GamePlays.Gba);

        _open = true;
        Minimized = false;
        _focused = true;
        // Loads the config before any page reads the game list, bindings or scale.
        PspConfig.EnsureLoaded();
        MusicPlayerWindow.BringSurfaceToFront(_panel.Layer);
    }

    public static void Close()
    {
        // Every close stops the game first, including the forced close in Update when the player
        // returns to the main menu. The page is reset so the next opening shows the console.
        PspGame.Stop();
        _open = false;
        _focused = false;
        FullScreen = false;
        _page = Page.Console;
    }

    private static void EnterFullScreen()
    {
        // Only the header's full-screen button calls this, and that button is enabled only while a
        // game is playing. Update leaves full screen again once the game stops.
        FullScreen = true;
        _fullScreenAt = GameArt.Now;
        _focused = true;
        MusicPlayerWindow.BringSurfaceToFront(_panel.Layer);
    }

    /// <summary>
    /// Registers the window's one floating surface. Its delegates read the static state every
    /// frame, so nothing here needs updating later.
    /// </summary>
    private static void Ensure()
    {
        if (_registered) return;
        _registered = true;

        MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
        {
            Layer = _panel.Layer,
            Shown = () => _open && !Main.gameMenu,
            ScreenRect = () => FullScreen
                ? new Rectangle(0, 0, Main.screenWidth, Main.screenHeight)
                : _panel.ScreenRect,
            Draw = Draw
        });
        // Stops the game immediately when Terraria itself exits.
        Main.instance.Exiting += (_, _) => PspGame.StopNow();
    }

    /// <summary>Opens the window once in a world if asked to, and leaves full screen on Esc.</summary>
    public static void Update()
    {
        // The deferred opening from a drop on the main menu. The flag is cleared before OpenGames,
        // so it happens only once.
        if (!_open && _openWhenInWorld && !Main.gameMenu && Main.LocalPlayer is { active: true })
        {
            _openWhenInWorld = false;
            OpenGames();
        }
        // The game is still updated while the window is closed, but never given keys.
        if (!_open) { PspGame.Update(false); return; }
        // Returning to the main menu closes the window, and Close stops the game.
        if (Main.gameMenu) { Close(); return; }
        // Leaves full screen when the game stops, or when Esc is newly pressed while Terraria has
        // focus. _prevKeys still holds last tick's keyboard here because CaptureKey, which
        // overwrites it, runs after this check.
        if (FullScreen && (!PspGame.Playing
            || (Main.hasFocus && Main.keyState.IsKeyDown(Keys.Escape)
                && !_prevKeys.IsKeyDown(Keys.Escape))))
        {
            FullScreen = false;
        }

        // A new left click outside the panel drops focus, which takes the keys from the game. This
        // never happens in full screen, where the whole screen is the window.
        bool mouse = Main.mouseLeft;
        if (mouse && !_prevMouse && !FullScreen && !_panel.ScreenRect.Contains(Main.mouseX, Main.mouseY))
            _focused = false;
        _prevMouse = mouse;

        // Runs every tick even when no key is being rebound, because it also keeps _prevKeys
        // current for the Esc edge test above.
        CaptureKey();

        // Tells the game whether it may read the keyboard this tick.
        PspGame.Update(HasKeys);
    }

    /// <summary>The keys drive the PSP only while the window is focused, on the console page,
    /// and a game is playing.</summary>
    private static bool HasKeys => _focused && !Minimized && _page == Page.Console
        && Main.hasFocus && !Main.drawingPlayerChat && !Main.editSign && !Main.editChest
        && PspGame.Playing;

    // ---------------------------------------------------------------- drawing

    private static void Draw(SpriteBatch sb, int screenW, int screenH)
    {
        // Full screen and minimized each draw their own layout and skip the framed window
        // entirely.
        if (FullScreen) { DrawFullScreen(sb, screenW, screenH); return; }
        if (Minimized) { DrawMinimized(sb, screenW, screenH); return; }

        // The biggest zoom that still fits on the player's screen.
        _maxZoom = 2;
        for (int step = 3; step <= 4; step++)
        {
            if (FrameW + 240 * step <= screenW && Math.Max(FrameH + 136 * step, MinHeight) <= screenH)
                _maxZoom = step;
        }
        int zoom = Zoom;
        // 240x136 is half of the 480x272 named in the sharpness tips, so zoom 2 shows the screen
        // at its native pixel size.
        int screenWPx = 240 * zoom;
        int screenHPx = 136 * zoom;
        int w = FrameW + screenWPx;
        // At zoom 2 the frame needs only 154 + 272 = 426, so MinHeight raises it to 478, which
        // keeps the side menu's full stack visible.
        int h = Math.Max(FrameH + screenHPx, MinHeight);
        Rectangle r = GameOverlay.Place(_panel, w, h, screenW, screenH);
        GameOverlay.Window(sb, r, HeaderH);
        GameOverlay.Grip(sb, r);

        // DrawHeader returns true only after Close, so nothing more is drawn for a window that
        // just closed.
        if (DrawHeader(sb, r))
        {
            return;
        }

        // 120 px after the screen hold the face buttons, and Pad + 16 before it hold the d-pad,
        // which is why the screen starts at body.X + Pad + 16.
        int bodyW = 120 + screenWPx + 16 + Pad;
        Rectangle body = new(r.X + 12, r.Y + HeaderH + 8, bodyW, h - HeaderH - 20);
        // Height added by the MinHeight floor. Half of it goes above the screen to center it.
        // Example at zoom 2: 478 - 426 = 52, so the screen moves down 26.
        int extra = h - (FrameH + screenHPx);
        Rectangle screen = new(body.X + Pad + 16, body.Y + 22 + extra / 2, screenWPx, screenHPx);
        // The other pages replace both the console body and the side menu, so their area spans
        // body, the 12 px gap and the side menu.
        Rectangle full = new(body.X, body.Y, body.Width + 12 + Side, body.Height);

        switch (_page)
        {
            case Page.Controls:
                DrawControlsPage(sb, full);
                break;
            case Page.Saves:
                DrawSavesPage(sb, full);
                break;
            case Page.Games:
                DrawGamesPage(sb, full);
                break;
            case Page.Find:
                DrawFindPage(sb, full);
                break;
            default:
                DrawConsole(sb, body, screen);
                DrawScreen(sb, screen);
                DrawSide(sb, new Rectangle(body.Right + 12, body.Y, Side, body.Height));
                break;
        }

        // The screen rectangle is worked out even when another page is shown, so toasts appear at
        // the same place on every page.
        DrawToast(sb, screen);

        // While the game holds the keys, it raises the same flags Terraria sets while text is
        // being typed, so the player's own controls don't act on the game's keys.
        if (_focused && HasKeys)
        {
            PlayerInput.WritingText = true;
            Main.chatRelease = false;
        }

        // A click anywhere in the window gives focus back; it runs after the pages so their own
        // click handling comes first.
        if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(r))
            _focused = true;

        // The drag strip stops 150 px short of the right edge. The header buttons occupy the last
        // 134 px, so pressing them never starts a drag.
        GameOverlay.Drag(_panel, new Rectangle(r.X, r.Y, r.Width - 150, 42), screenW, screenH);
    }

    private static void DrawFullScreen(SpriteBatch sb, int screenW, int screenH)
    {
        MusicDrawing.Fill(sb, new Rectangle(0, 0, screenW, screenH), Color.Black);
        // Fits the 240:136 shape to the screen and letterboxes the rest. Example 1920x1080: min(8,
        // 7.94) = 7.94, which gives a 1905x1080 image 7 px in from each side.
        float scale = Math.Min(screenW / 240f, screenH / 136f);
        int w = (int)(240 * scale);
        int h = (int)(136 * scale);
        Rectangle screen = new((screenW - w) / 2, (screenH - h) / 2, w, h);

        Texture2D tex = PspGame.Screen;
        if (tex != null && !tex.IsDisposed)
        {
            // The live frame is drawn in its own batch with opaque blending and linear filtering;
            // GameArt.Smooth follows, as after each raw frame draw in this class.
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, null,
                Main.UIScaleMatrix);
            sb.Draw(tex, screen, Color.White);
            GameArt.Smooth(sb);
        }

        bool paused = PspGame.Machine?.Paused == true;
        double phase = GameArt.Now - _fullScreenAt;
        // The chip stays while the machine is paused. Otherwise the Esc hint shows for 3.5 s after
        // entering and fades over the last half second: at 3.25 s its alpha is (3.5 - 3.25) / 0.5
        // = 0.5.
        if (paused || phase < 3.5)
        {
            string note = L10n.T(paused ? "Paused" : "Esc to leave full screen");
            float alpha = paused ? 1f : GameArt.Clamp01((3.5 - phase) / 0.5);
            float noteWidth = MusicDrawing.Measure(note, 0.74f);
            Rectangle chip = new(screenW / 2 - (int)noteWidth / 2 - 14, 18, (int)noteWidth + 28, 30);
            MusicDrawing.Box(sb, chip, Color.Black * 0.7f * alpha);
            MusicDrawing.RawText(sb, note, chip.X + 14, chip.Y + 6,
                MusicPlayerWindow.AccentColor * alpha, 0.74f, 0f);
        }

        DrawToast(sb, screen);

        // Every full-screen frame claims the keyboard and swallows the frame's click, so nothing
        // under the black cover reacts to input.
        PlayerInput.WritingText = true;
        Main.chatRelease = false;
        MusicPlayerWindow.Clicked = false;
    }

    private static void DrawMinimized(SpriteBatch sb, int screenW, int screenH)
    {
        // A 320x40 strip placed with the same panel, so it keeps the window's position.
        Rectangle r = GameOverlay.Place(_panel, 320, 40, screenW, screenH);
        GameOverlay.Window(sb, r, 18);
        Handheld(sb, new Rectangle(r.X + 8, r.Y + 13, 30, 14));
        // The label reads "paused" whenever a game is playing. HasKeys is false while minimized,
        // so the game gets no keys in this state.
        string state = L10n.T(PspGame.Playing ? "paused" : "off");

        MusicDrawing.RawText(sb, (PspGame.HasGame ? PspGame.Title : "PSP") + "  ·  " + state, r.X + 46, r.Y + 11,
            Color.White, 0.74f, r.Width - 86);
        if (MusicDrawing.TextButton(sb, "psp:restore", new Rectangle(r.Right - 34, r.Y + 9, 24, 22), "+",
            MusicPlayerWindow.PanelColor, "Show", true))
        {
            Minimized = false;
            _focused = true;
        }
        // The drag strip leaves out the 40 px on the right that hold the restore button.
        GameOverlay.Drag(_panel, new Rectangle(r.X, r.Y, r.Width - 40, r.Height), screenW, screenH);
    }

    private static bool DrawHeader(SpriteBatch sb, Rectangle r)
    {
        Handheld(sb, new Rectangle(r.X + 12, r.Y + 14, 34, 16));
        string title = PspGame.HasGame ? PspGame.Title : "PlayStation Portable";
        MusicDrawing.RawText(sb, title, r.X + 54, r.Y + 9, MusicPlayerWindow.AccentColor, 0.86f, r.Width - 250);
        // The sub line shows the first state that applies: no game, booting, playing with keys,
        // playing without keys ("click the screen to play"), and otherwise off.
        string sub = !PspGame.HasGame ? L10n.T("Bring your own games to play")
            : PspGame.Booting ? L10n.T("turning on...")
            : L10n.T(PspGame.Playing ? (HasKeys ? "playing" : "click the screen to play") : "off");
        MusicDrawing.RawText(sb, sub, r.X + 54, r.Y + 28, MusicPlayerWindow.MutedColor, 0.64f, r.Width - 250);

        int right = r.Right - 34;
        // Returns true at once after Close so Draw stops drawing this frame.
        if (MusicDrawing.BareIcon(sb, "psp:close", new Rectangle(right, r.Y + 13, 17, 18), MusicDrawing.Tex("Images/MapDeath"),
            null, "Close (the game keeps this moment)", Color.White)) { Close(); return true; }
        right -= 32;
        // Minimizing also drops focus, and HasKeys then stays false until the window is restored.
        if (MusicDrawing.TextButton(sb, "psp:min", new Rectangle(right, r.Y + 11, 24, 22), "-",
            MusicPlayerWindow.PanelColor, "Minimize (pauses the game)", true)) { Minimized = true; _focused = false; }
        right -= 32;
        bool canGrow = _maxZoom > 2;
        string sizeTip = canGrow
            ? L10n.F("Screen size (up to {0}x on your screen)", _maxZoom)
            : L10n.T("A bigger screen doesn't fit: lower Terraria's UI scale");
        if (MusicDrawing.TextButton(sb, "psp:zoom", new Rectangle(right, r.Y + 11, 28, 22), Zoom + "x",
            MusicPlayerWindow.PanelColor, sizeTip, canGrow))
        {
            // Cycles through the zooms that fit and wraps to 2. With _maxZoom 3 it goes 2, 3, 2.
            // It steps from Zoom rather than the raw Scale, so an out-of-range saved scale snaps
            // into range on the first click, and the choice is saved at once.
            PspGame.Scale = Zoom >= _maxZoom ? 2 : Zoom + 1;
            PspConfig.Save();
        }
        right -= 36;
        Rectangle fsRect = new(right, r.Y + 11, 28, 22);
        // Full screen can only be entered while the game runs, because Update would leave it again
        // on the next tick if nothing were playing.
        bool canFs = PspGame.Playing;
        if (MusicDrawing.TextButton(sb, "psp:full", fsRect, "",
            MusicPlayerWindow.PanelColor,
            canFs ? "Full screen (Esc to leave)" : "Full screen: turn the console on first", canFs))
            EnterFullScreen();
        // The icon is four corner brackets drawn by hand: a 5x2 bar and a 2x5 bar at each corner
        // of a 14x12 box, dimmed while the button is disabled.
        Color marks = Color.White * (canFs ? 0.9f : 0.35f);
        Rectangle g = new(fsRect.X + 7, fsRect.Y + 5, 14, 12);
        foreach (Point corner in new[] { new Point(g.X, g.Y), new Point(g.Right - 5, g.Y),
            new Point(g.X, g.Bottom - 2), new Point(g.Right - 5, g.Bottom - 2) })
            MusicDrawing.Fill(sb, new Rectangle(corner.X, corner.Y, 5, 2), marks);
        foreach (Point corner in new[] { new Point(g.X, g.Y), new Point(g.Right - 2, g.Y),
            new Point(g.X, g.Bottom - 5), new Point(g.Right - 2, g.Bottom - 5) })
            MusicDrawing.Fill(sb, new Rectangle(corner.X, corner.Y, 2, 5), marks);
        return false;
    }

    /// <summary>The message every finished step reports; fades out by itself.</summary>
    private static void DrawToast(SpriteBatch sb, Rectangle screen)
    {
        // A toast lasts 2.2 s after PspGame.ToastAt and fades during its last 0.4 s, so it is
        // fully opaque until 1.8 s. A null Toast shows nothing.
        double phase = GameArt.Now - PspGame.ToastAt;
        if (PspGame.Toast == null || phase > 2.2) return;
        float alpha = GameArt.Clamp01((2.2 - phase) / 0.4);
        string text = L10n.T(PspGame.Toast);
        float w = MusicDrawing.Measure(text, 0.7f);
        Rectangle chip = new(screen.Center.X - (int)w / 2 - 12, screen.Bottom - 40, (int)w + 24, 28);
        MusicDrawing.Box(sb, chip, Color.Black * 0.75f * alpha);
        MusicDrawing.RawText(sb, text, chip.X + 12, chip.Y + 5, MusicPlayerWindow.AccentColor * alpha, 0.7f, 0f);
    }

    // ----------------------------------------------------------- handheld art

    private static readonly Color Body = new(30, 31, 38);
    private static readonly Color BodyLight = new(62, 64, 76);
    private static readonly Color BodyDark = new(14, 14, 18);
    private static readonly Color Key = new(46, 47, 56);
    private static readonly Color Green = new(60, 140, 80);
    private static readonly Color CardBlue = new(63, 82, 151);

    /// <summary>
    /// A tiny console icon. The two overlapping light rectangles leave the corners cut, the body is
    /// inset by 1 px, and a blue screen sits between side notches each a fifth of the width, at
    /// least 3 px. Example: width 34 gives notches of 6 and a 22 px screen.
    /// </summary>
    internal static void Handheld(SpriteBatch sb, Rectangle r)
    {
        MusicDrawing.Fill(sb, new Rectangle(r.X + 2, r.Y, r.Width - 4, r.Height), BodyLight);
        MusicDrawing.Fill(sb, new Rectangle(r.X, r.Y + 2, r.Width, r.Height - 4), BodyLight);
        MusicDrawing.Fill(sb, new Rectangle(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2), Body);
        int notch = Math.Max(3, r.Width / 5);
        MusicDrawing.Fill(sb, new Rectangle(r.X + notch, r.Y + 2, r.Width - notch * 2, r.Height - 4),
            new Color(56, 92, 170));
    }

    private static void DrawConsole(SpriteBatch sb, Rectangle body, Rectangle screen)
    {
        // Bit mask of the pressed buttons. As this method and DPad read it: 0 Cross, 1 Square, 2
        // Select, 3 Start, 4 to 7 Up, Down, Left, Right, 8 Circle, 9 Triangle, 10 L, 11 R.
        int held = PspGame.Held;
        bool Down(int bit) => (held & (1 << bit)) != 0;

        // The shoulder buttons are drawn first and start 2 px above the body, so the body's box
        // then covers their lower part.
        Shoulder(sb, new Rectangle(body.X + 14, body.Y - 2, 84, 12), "L", Down(10));
        Shoulder(sb, new Rectangle(body.Right - 98, body.Y - 2, 84, 12), "R", Down(11));

        MusicDrawing.Box(sb, new Rectangle(body.X, body.Y + 6, body.Width, body.Height - 6), BodyDark);
        MusicDrawing.Box(sb, new Rectangle(body.X + 2, body.Y + 6, body.Width - 4, body.Height - 10), Body);
        GameArt.Gradient(sb, new Rectangle(body.X + 10, body.Y + 10, body.Width - 20, 30),
            BodyLight * 0.5f, Color.Transparent);

        Rectangle bezel = new(screen.X - 10, screen.Y - 8, screen.Width + 20, screen.Height + 16);
        MusicDrawing.Box(sb, bezel, new Color(8, 8, 11));
        MusicDrawing.Fill(sb, new Rectangle(screen.X - 2, screen.Y - 2, screen.Width + 4, screen.Height + 4),
            Color.Black);

        // The d-pad sits 46 px above the screen's vertical middle and the nub 96 px below the
        // d-pad, both on the same column near the left edge.
        int controlY = screen.Y + screen.Height / 2 - 46;
        int leftX = body.X + 52 + 6;
        DPad(sb, leftX, controlY, held);
        Nub(sb, leftX, controlY + 96);

        int rightX = body.Right - 52 - 6;
        int faceY = screen.Y + screen.Height / 2 - 12;
        // The face buttons form a diamond 30 px from its center: Triangle at the top, Circle on
        // the right, Cross at the bottom, Square on the left. Each has its own held bit.
        Face(sb, new Vector2(rightX, faceY - 30), 0, Down(9));
        Face(sb, new Vector2(rightX + 30, faceY), 1, Down(8));
        Face(sb, new Vector2(rightX, faceY + 30), 2, Down(0));
        Face(sb, new Vector2(rightX - 30, faceY), 3, Down(1));

        bool playing = PspGame.Playing;
        // The small light near the bottom right shows green while a game is playing.
        MusicDrawing.Fill(sb, new Rectangle(body.Right - 34, body.Bottom - 26, 10, 4),
            playing ? new Color(110, 255, 130) : new Color(50, 58, 54));

        int pillY = bezel.Bottom + 12;
        // Select and Start are centered under the bezel and light up with bits 2 and 3.
        Pill(sb, new Rectangle(body.Center.X - 74, pillY, 60, 14), "SELECT", Down(2));
        Pill(sb, new Rectangle(body.Center.X + 14, pillY, 60, 14), "START", Down(3));

        MusicDrawing.RawText(sb, "IxbeLia  PSP", body.X + 16, body.Bottom - 24,
            BodyLight * 1.6f, 0.6f);
    }

    private static void Shoulder(SpriteBatch sb, Rectangle r, string label, bool down)
    {
        MusicDrawing.Box(sb, r, down ? BodyLight : BodyDark);
        float w = MusicDrawing.Measure(label, 0.46f);
        MusicDrawing.RawText(sb, label, r.Center.X - w / 2, r.Y - 1, down ? Color.White : MusicPlayerWindow.MutedColor,
            0.46f);
    }

    private static void DPad(SpriteBatch sb, int cx, int cy, int held)
    {
        // Draws one arm with a half-black shadow 1 px right and 2 px down, lit in the accent
        // colour while its bit is held.
        void Arm(Rectangle a, int bit)
        {
            bool down = (held & (1 << bit)) != 0;
            MusicDrawing.Fill(sb, new Rectangle(a.X + 1, a.Y + 2, a.Width, a.Height), Color.Black * 0.5f);
            MusicDrawing.Fill(sb, a, down ? MusicPlayerWindow.AccentColor * 0.9f : Key);
        }

        // Each arm is 17x22 and starts 7 px from the center, so the four arms leave a small square
        // gap in the middle.
        Rectangle up = new(cx - 8, cy - 7 - 22, 17, 22);
        Rectangle down = new(cx - 8, cy + 7, 17, 22);
        Rectangle left = new(cx - 7 - 22, cy - 8, 22, 17);
        Rectangle right = new(cx + 7, cy - 8, 22, 17);

        GameArt.Disc(sb, new Vector2(cx, cy), 82, 82, BodyDark);
        Arm(up, 4);
        Arm(down, 5);
        Arm(left, 6);
        Arm(right, 7);
    }

    /// <summary>The analog nub: where the stick points.</summary>
    private static void Nub(SpriteBatch sb, int cx, int cy)
    {
        Vector2 c = new(cx, cy);
        GameArt.Disc(sb, c, 40, 40, BodyDark);
        // The cap moves up to 8 px in the stick's direction, and its colour brightens whenever the
        // stick is off center.
        Vector2 tip = c + PspGame.Stick * 8;
        bool moved = PspGame.Stick != Vector2.Zero;
        GameArt.Disc(sb, tip + new Vector2(1, 2), 26, 26, Color.Black * 0.5f);
        GameArt.Disc(sb, tip, 25, 25, moved ? new Color(96, 98, 112) : new Color(68, 70, 82));
        GameArt.Disc(sb, tip - new Vector2(3, 3), 9, 7, Color.White * 0.14f);
    }

    private static void Face(SpriteBatch sb, Vector2 c, int mark, bool down)
    {
        GameArt.Disc(sb, c + new Vector2(1, 2), 29, 29, Color.Black * 0.5f);
        GameArt.Disc(sb, c, 27, 27, down ? new Color(106, 108, 124) : Key);
        // A pressed button's mark is blended 60% toward white.
        Mark(sb, c, mark, 6.5f, Color.Lerp(MarkColor(mark), Color.White, down ? 0.6f : 0));
    }

    private static Color MarkColor(int mark) => mark switch
    {
        0 => new Color(90, 210, 170),    // Triangle
        1 => new Color(236, 96, 96),     // Circle
        2 => new Color(130, 160, 240),   // Cross
        _ => new Color(232, 130, 190)    // Square
    };

    /// <summary>The four PSP shapes, drawn: triangle, circle, cross and square.</summary>
    private static void Mark(SpriteBatch sb, Vector2 c, int mark, float s, Color color)
    {
        // mark selects the shape: 0 triangle, 1 circle, 2 cross, anything else square, matching
        // MarkColor. s is the shape's half size in pixels.
        switch (mark)
        {
            case 0:
                Vector2 a = c + new Vector2(0, -s), b = c + new Vector2(s, s * 0.75f), d = c + new Vector2(-s, s * 0.75f);
                GameArt.Line(sb, a, b, 1.6f, color);
                GameArt.Line(sb, b, d, 1.6f, color);
                GameArt.Line(sb, d, a, 1.6f, color);
                break;
            case 1:
                // The circle is a ring made by covering the middle of a disc with a disc in Key
                // colour, so it reads as a ring only on a Key background, which is what Face and
                // Glyph both draw under it.
                GameArt.Disc(sb, c, s * 2.1f, s * 2.1f, color);
                GameArt.Disc(sb, c, s * 1.45f, s * 1.45f, Key);
                break;
            case 2:
                GameArt.Line(sb, c + new Vector2(-s, -s), c + new Vector2(s, s), 1.8f, color);
                GameArt.Line(sb, c + new Vector2(-s, s), c + new Vector2(s, -s), 1.8f, color);
                break;
            default:
                GameArt.Frame(sb, new Rectangle((int)(c.X - s * 0.9f), (int)(c.Y - s * 0.9f), (int)(s * 1.8f), (int)(s * 1.8f)),
                    color, 2);
                break;
        }
    }

    private static void Pill(SpriteBatch sb, Rectangle r, string label, bool down)
    {
        // The bar is inset 14 px on each side and sits above its label.
        MusicDrawing.Box(sb, new Rectangle(r.X + 14, r.Y, r.Width - 28, 8),
            down ? MusicPlayerWindow.AccentColor : Key);
        float w = MusicDrawing.Measure(label, 0.42f);
        MusicDrawing.RawText(sb, label, r.Center.X - w / 2, r.Y + 8, BodyLight * 1.6f, 0.42f);
    }

    // ---------------------------------------------------------------- screen

    private static void DrawScreen(SpriteBatch sb, Rectangle screen)
    {
        Texture2D tex = PspGame.Screen;
        // The live frame is shown only while playing and past booting, and only while the texture
        // exists and isn't disposed. Any other state falls through to the backdrop and an info
        // card.
        if (PspGame.Playing && !PspGame.Booting && tex != null && !tex.IsDisposed)
        {
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, null,
                Main.UIScaleMatrix);
            sb.Draw(tex, screen, Color.White);
            GameArt.Smooth(sb);
            // Without keys the frame carries a corner hint: "Paused" when the machine reports
            // paused, otherwise "Click to play".
            if (!HasKeys)
            {
                string note = L10n.T(PspGame.Machine?.Paused == true ? "Paused" : "Click to play");
                float w = MusicDrawing.Measure(note, 0.66f);
                Rectangle chip = new(screen.Right - (int)w - 26, screen.Y + 8, (int)w + 18, 24);
                MusicDrawing.Box(sb, chip, Color.Black * 0.6f);
                MusicDrawing.RawText(sb, note, chip.X + 9, chip.Y + 4, MusicPlayerWindow.AccentColor, 0.66f);
            }
            // This click is what gives the game the keys. It is consumed here so the window-wide
            // click test in Draw doesn't handle it again.
            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(screen))
            {
                MusicPlayerWindow.Clicked = false;
                _focused = true;
            }
            return;
        }

        Waves(sb, screen);
        PspEntry current = PspGame.Current;
        // The backdrop is the animated waves, with the current game's background picture laid over
        // them at 55% if it has one.
        Texture2D picture = current?.Background != null ? GbaSaves.Picture(current.Background) : null;
        if (picture != null)
        {
            GameArt.Sharp(sb);
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, null,
                Main.UIScaleMatrix);
            sb.Draw(picture, screen, Color.White * 0.55f);
            GameArt.Smooth(sb);
        }

        // Only one card is drawn, in this order of priority: booting, a game import in progress,
        // no game chosen, emulator not installed, and finally the start card.
        if (PspGame.Booting) { DrawBooting(sb, screen); return; }

        if (PspLibrary.ImportBusy) { DrawImportCard(sb, screen); return; }

        if (!PspGame.HasGame)
        {
            DrawWelcomeCard(sb, screen);
            return;
        }
        if (!PspEmulator.Installed) { DrawInstallCard(sb, screen); return; }

        DrawStartCard(sb, screen);
    }

    private static void Waves(SpriteBatch sb, Rectangle screen)
    {
        GameArt.Gradient(sb, screen, new Color(22, 26, 70), new Color(66, 34, 104));
        float time = (float)GameArt.Now;
        // Four wave lines of 32 segments each; every later line sits lower, swings wider, moves
        // faster and is fainter. Wave 0 has its baseline at 48% of the height, amplitude 7% and
        // opacity 0.2; wave 3 has 70.5%, 12.4% and 0.095.
        for (int wave = 0; wave < 4; wave++)
        {
            float baseY = screen.Y + screen.Height * (0.48f + wave * 0.075f);
            float amp = screen.Height * (0.07f + wave * 0.018f);
            float speed = 0.28f + wave * 0.09f;
            Color color = Color.White * (0.2f - wave * 0.035f);
            Vector2 prev = Vector2.Zero;
            for (int i = 0; i <= 32; i++)
            {
                float t = i / 32f;
                // Two sines are summed, one moving with time and a slower one moving against it,
                // so the lines don't look like a single sliding sine.
                float y = baseY + (float)Math.Sin(t * 5.2f + time * speed + wave * 1.7f) * amp
                    + (float)Math.Sin(t * 2.3f - time * speed * 0.6f) * amp * 0.6f;
                Vector2 point = new(screen.X + t * screen.Width, y);
                if (i > 0) GameArt.Line(sb, prev, point, 2, color);
                prev = point;
            }
        }
    }

    private static void DrawBooting(SpriteBatch sb, Rectangle screen)
    {
        string text = L10n.T("Turning on...");
        float w = MusicDrawing.Measure(text, 0.8f);
        // Counts 0 to 3 at three steps a second, lighting that many of the three dots, so the
        // cycle repeats every 4/3 s.
        int spin = (int)(GameArt.Now * 3 % 4);
        Rectangle chip = new(screen.Center.X - (int)w / 2 - 16, screen.Bottom - 56, (int)w + 32, 34);
        MusicDrawing.Box(sb, chip, Color.Black * 0.6f);
        MusicDrawing.RawText(sb, text, chip.X + 16, chip.Y + 7, MusicPlayerWindow.AccentColor, 0.8f);
        for (int i = 0; i < 3; i++)
            MusicDrawing.Fill(sb, new Rectangle(chip.Center.X - 16 + i * 12, chip.Bottom + 6, 6, 6),
                Color.White * (i < spin ? 0.9f : 0.25f));
    }

    /// <summary>A game being added: its progress, on a card over the screen.</summary>
    private static void DrawImportCard(SpriteBatch sb, Rectangle screen)
    {
        // The card is at most 420 wide and always leaves 15 px of screen on each side.
        int width = Math.Min(420, screen.Width - 30);
        Rectangle card = new(screen.Center.X - width / 2, screen.Center.Y - 56, width, 112);
        GameOverlay.MenuPanel(sb, card, CardBlue * 0.95f, Color.Black);
        ImportBar(sb, card);
    }

    // ------------------------- a PSP in your games

    /// <summary>Opening the PSP: nothing comes with IxbeLia, so the player brings games.</summary>
    private static void DrawWelcomeCard(SpriteBatch sb, Rectangle screen)
    {
        int width = Math.Min(440, screen.Width - 30);
        Rectangle card = new(screen.Center.X - width / 2, screen.Center.Y - 94, width, 186);
        GameOverlay.MenuPanel(sb, card, CardBlue * 0.95f, Color.Black);
        Handheld(sb, new Rectangle(card.Center.X - 34, card.Y + 12, 68, 30));
        Tetris.Centered(sb, L10n.T("Bring your own games"), card, card.Y + 48, MusicPlayerWindow.AccentColor, 0.82f);
        int y = card.Y + 72;
        // Each wrapped line is centered on its own and the lines are spaced 16 px apart. The last
        // problem reported by PspGame shows under them in red.
        foreach (string line in PokemonWindow.Wrap(L10n.T(
            "IxbeLia doesn't include any game. Add your own PSP games: .iso, .cso, .chd, .pbp, .elf, .prx, or a .zip or .7z with them. They're only read, never changed."),
            width - 30, 0.6f))
        {
            Tetris.Centered(sb, line, card, y, Color.White * 0.9f, 0.62f);
            y += 16;
        }
        if (PspGame.Problem != null)
            Tetris.Centered(sb, PspGame.Problem, card, y + 2, Bad, 0.56f);
        // The add button is disabled while the file dialog is open and reads "Choosing..."
        // meanwhile.
        if (MusicDrawing.TextButton(sb, "psp:add", new Rectangle(card.Center.X - 90, card.Bottom - 42, 180, 32),
            _pickerOpen ? "Choosing..." : "Add games", Green, "Or drop them on Terraria's window", !_pickerOpen))
            PickGames();
    }

    // ------------------------------------------- a PSP in your games (the list)

    /// <summary>The Games page: every game in the list, then the cards to add and find more.</summary>
    private static void DrawGamesPage(SpriteBatch sb, Rectangle area)
    {
        // Back from the Games page goes to the console.
        if (PageHeader(sb, area, "Games", "Your PSP games. Each one keeps its own saves."))
        { _page = Page.Console; return; }
        List<string> games = PspConfig.Games;
        Rectangle box = new(area.X + 12, area.Y + 58, area.Width - 24, area.Height - 70);
        // A grid of 190x196 cards on a 202x208 pitch, with two extra cells after the games for the
        // add and find cards. Example: a 900 wide box gives (900 + 12) / 202 = 4 columns; five
        // games make 7 cells, that is 2 rows, so the content is 2 x 208 - 12 = 404 high.
        int cols = Math.Max(1, (box.Width + 12) / 202);
        int cells = games.Count + 2;
        float total = (cells + cols - 1) / cols * 208 - 12;
        if (MusicPlayerWindow.WheelDelta != 0 && MusicPlayerWindow.MouseIn(box))
        {
            // The wheel scrolls half its delta in pixels and is consumed so nothing else scrolls
            // with it.
            _gamesScroll -= MusicPlayerWindow.WheelDelta / 2f;
            MusicPlayerWindow.WheelDelta = 0;
        }
        // Scrolling is clamped to 0 through whatever content overhangs the box, or to 0 when the
        // content fits.
        _gamesScroll = MathHelper.Clamp(_gamesScroll, 0, Math.Max(0, total - box.Height));
        // Centers the grid's width, 202 per column minus the last gap, within the box.
        int x0 = box.X + (box.Width - (cols * 202 - 12)) / 2;

        // Clipping to the box: the batch is ended, the scissor is set to the box in screen pixels
        // (clamped to the viewport), and the batch restarts with a scissor-testing rasterizer.
        // GameArt.Raster is set to the same state for the duration.
        GraphicsDevice gd = Terraria.Main.instance.GraphicsDevice;
        Rectangle old = gd.ScissorRectangle;
        RasterizerState clip = new() { CullMode = CullMode.None, ScissorTestEnable = true };
        sb.End();
        gd.ScissorRectangle = Rectangle.Intersect(MusicPlayerWindow.ToScreen(box), gd.Viewport.Bounds);
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
            DepthStencilState.None, clip, null, Main.UIScaleMatrix);
        string takeOut = null;
        GameArt.Raster = clip;
        try
        {
            for (int i = 0; i < cells; i++)
            {
                Rectangle card = new(x0 + i % cols * 202, box.Y + i / cols * 208 - (int)_gamesScroll, 190, 196);
                // Cards entirely above or below the box are skipped.
                if (card.Bottom < box.Y || card.Y > box.Bottom) continue;
                if (i == games.Count)
                {
                    DrawAddCard(sb, card, box);
                    continue;
                }
                if (i == games.Count + 1)
                {
                    DrawFindCard(sb, card, box);
                    continue;
                }
                // Removal is only recorded here and carried out after the loop, once the list is
                // no longer being drawn and the clip is restored.
                if (DrawGameCard(sb, card, box, PspLibrary.Entry(games[i]))) takeOut = games[i];
            }
        }
        finally
        {
            // The finally block puts back the rasterizer, the old scissor and a normal batch, even
            // if drawing a card throws.
            GameArt.Raster = RasterizerState.CullCounterClockwise;
            sb.End();
            gd.ScissorRectangle = old;
            Resume(sb);
        }
        if (total > box.Height)
        {
            Rectangle lane = new(box.Right - 4, box.Y, 4, box.Height);
            MusicDrawing.Fill(sb, lane, Color.Black * 0.4f);
            // The thumb is sized by the visible share, at least 24 px. Example: 400 visible of 800
            // gives 400 x 400 / 800 = 200, and its top moves over the remaining 200 px as
            // scrolling goes from 0 to the maximum.
            int thumb = Math.Max(24, (int)(box.Height * box.Height / total));
            int thumbY = lane.Y + (int)((box.Height - thumb) * (_gamesScroll / Math.Max(1, total - box.Height)));
            MusicDrawing.Fill(sb, new Rectangle(lane.X, thumbY, 4, thumb), MusicPlayerWindow.MutedColor);
        }
        // Done after the clip is lifted, so the list can change without disturbing the loop above.
        if (takeOut != null) PspGame.RemoveGame(takeOut);
    }

    private static float _gamesScroll;

    private static string FormatName(PspFormat format) => format switch
    {
        PspFormat.Iso => "ISO",
        PspFormat.Cso => "CSO",
        PspFormat.Chd => "CHD",
        PspFormat.Pbp => "PBP",
        PspFormat.Elf => "ELF",
        _ => "PSP"
    };

    private static bool DrawGameCard(SpriteBatch sb, Rectangle card, Rectangle box, PspEntry e)
    {
        // Paths are compared without regard to case to decide which card is the console's current
        // game.
        bool current = string.Equals(e.Path, PspGame.RomPath, StringComparison.OrdinalIgnoreCase);
        bool hover = MusicPlayerWindow.MouseIn(card) && MusicPlayerWindow.MouseIn(box);
        PokemonWindow.ListPanel(sb, card, current, hover);

        int lift = hover ? 3 : 0;
        // The icon keeps a 144:80 shape and rises 3 px under the mouse.
        DrawIcon(sb, new Rectangle(card.X + 14, card.Y + 16 - lift, card.Width - 28, (card.Width - 28) * 80 / 144), e);

        MusicDrawing.RawText(sb, e.Title, card.X + 10, card.Y + 124, Color.White, 0.66f, card.Width - 20);
        int tagY = card.Y + 146;
        int tagX = card.X + 10;
        if (e.Missing)
            MusicDrawing.RawText(sb, L10n.T("File not found"), tagX, tagY, Bad, 0.56f, card.Width - 20);
        else
        {
            if (current) tagX = GameOverlay.Chip(sb, L10n.T(PspGame.Playing ? "Playing" : "In the console"),
                tagX, tagY, Green, Color.White, card.Right - 10);
            GameOverlay.Chip(sb, FormatName(e.Format), tagX, tagY, new Color(70, 92, 150), Color.White, card.Right - 10);
        }

        int by = card.Bottom - 30;
        bool removed = false;
        // Play is hidden for a missing file and disabled while the entry is still being read. It
        // always switches to the game and the console page, but it starts the machine only when
        // this game isn't already the one playing, so "Back to it" just returns.
        if (!e.Missing && MusicDrawing.TextButton(sb, "psp:game:play:" + e.Path,
            new Rectangle(card.X + 10, by, card.Width - 50, 24),
            current && PspGame.Playing ? "Back to it" : "Play", Green, null, !e.Reading))
        {
            bool wasCurrent = current && PspGame.Playing;
            PspGame.SelectGame(e.Path);
            _page = Page.Console;
            _focused = true;
            if (!wasCurrent) PspGame.Start(PspGame.Resume);
        }
        Rectangle remove = new(card.Right - 34, by, 24, 24);
        string ask = "game:" + e.Path;
        // Removal uses its own pending key and deadline rather than _confirm: the first click arms
        // "game:" + path for 3 s, and a second click on the same card within that time takes the
        // game out.
        bool confirm = _confirmGame == ask && GameArt.Now < _confirmUntil;
        if (MusicDrawing.TextButton(sb, "psp:game:del:" + e.Path, remove, confirm ? "?" : "x",
            confirm ? new Color(160, 50, 50) : MusicPlayerWindow.PanelColor,
            confirm ? "Click again to take it out (its saves stay)" : "Take it out of the list", true))
        {
            if (confirm) { _confirmGame = null; removed = true; }
            else { _confirmGame = ask; _confirmUntil = GameArt.Now + 3; }
        }
        else if (hover && !e.Missing && MusicPlayerWindow.Clicked
            && !MusicPlayerWindow.MouseIn(new Rectangle(card.X, by, card.Width, 24)))
        {
            MusicPlayerWindow.Clicked = false;
            PspGame.SelectGame(e.Path);
        }
        return removed;
    }

    private static string _confirmGame;
    private static double _confirmUntil;

    /// <summary>The card after the last game: add more, or the progress of one being added.</summary>
    private static void DrawAddCard(SpriteBatch sb, Rectangle card, Rectangle box)
    {
        // While an import runs, the card shows its progress instead of the plus sign and the
        // click.
        bool hover = DashedCard(sb, card, box);
        if (PspLibrary.ImportBusy) { ImportBar(sb, new Rectangle(card.X, card.Y + 40, card.Width, card.Height - 40)); return; }
        Color ink = MusicPlayerWindow.MutedColor * (hover ? 0.9f : 0.5f);
        Vector2 mid = new(card.Center.X, card.Y + 70);
        MusicDrawing.Fill(sb, new Rectangle((int)mid.X - 18, (int)mid.Y - 4, 36, 8), ink);
        MusicDrawing.Fill(sb, new Rectangle((int)mid.X - 4, (int)mid.Y - 18, 8, 36), ink);
        Tetris.Centered(sb, L10n.T(_pickerOpen ? "Choosing..." : "Add games"), card, card.Y + 110, Color.White, 0.72f);
        Tetris.Centered(sb, L10n.T(".iso .cso .chd .pbp .zip .7z"), card, card.Y + 132, MusicPlayerWindow.MutedColor, 0.56f);
        Tetris.Centered(sb, L10n.T("You bring the games: none come with IxbeLia."), card, card.Y + 150,
            MusicPlayerWindow.MutedColor * 0.8f, 0.5f);
        if (PspGame.Problem != null)
            Tetris.Centered(sb, PspGame.Problem, card, card.Y + 12, Bad, 0.5f);
        // The whole card acts as the add button, except while the dialog is already open.
        if (hover && MusicPlayerWindow.Clicked && !_pickerOpen)
        {
            MusicPlayerWindow.Clicked = false;
            PickGames();
        }
    }

    /// <summary>
    /// Which of a button's two key slots is waiting for a new key.
    /// </summary>
    private static int _listenSlot;
    /// <summary>
    /// Last tick's keyboard, for the new-press tests in CaptureKey and the Esc test in Update.
    /// </summary>
    private static KeyboardState _prevKeys;
    /// <summary>
    /// The button waiting for a key on the Controls page; null when nothing is waiting.
    /// </summary>
    private static PspButton? _listenButton;

    /// <summary>
    /// The one pending two-click confirmation, used by Confirmed and Asking; the default value
    /// means none.
    /// </summary>
    private static (int Slot, string What, double Until) _confirm;

    /// <summary>The saved games page: eight slots, two to a row.</summary>
    private static void DrawSavesPage(SpriteBatch sb, Rectangle area)
    {
        // Back from the Saves page goes to the console.
        if (PageHeader(sb, area, "Saved games", "Each slot keeps the exact moment. The game's own saves stay on its memory stick."))
        { _page = Page.Console; return; }
        bool playing = PspGame.Playing;
        int top = area.Y + 58;
        const int cols = 2, rows = 4;
        int cardW = (area.Width - 24 - 8) / cols;
        // Rows are as tall as four fit in the area after 8 px gaps, but never over 130.
        int cardH = Math.Min(130, (area.Bottom - 12 - top - 8 * (rows - 1)) / rows);
        // Slots are numbered 1 to 8, filling each row left to right before the next.
        for (int i = 1; i <= 8; i++)
        {
            int col = (i - 1) % cols;
            int row = (i - 1) / cols;
            DrawSlot(sb, new Rectangle(area.X + 12 + col * (cardW + 8), top + row * (cardH + 8), cardW, cardH), i,
                playing);
        }
    }

    // ----------------------------------------------------------- save slots

    /// <summary>One slot: the moment it kept, a picture of the screen there, and its buttons.</summary>
    private static void DrawSlot(SpriteBatch sb, Rectangle card, int i, bool playing)
    {
        SaveSlot slot = PspSaves.Info(i);
        bool hover = MusicPlayerWindow.MouseIn(card);
        MusicDrawing.Box(sb, card, slot.Used
            ? hover ? new Color(62, 78, 146) : new Color(50, 64, 124)
            : new Color(38, 46, 88));

        // The picture keeps the 30:17 shape of the screen (240:136) and takes at most half the
        // card. Example: a 300x100 card gives 88 high, then min(155, 140) = 140 wide, then 140 x
        // 17 / 30 = 79 high.
        int frameH = card.Height - 12;
        int frameW = Math.Min(frameH * 30 / 17, card.Width / 2 - 10);
        frameH = frameW * 17 / 30;
        Rectangle frame = new(card.X + 6, card.Y + (card.Height - frameH) / 2, frameW, frameH);
        MusicDrawing.Fill(sb, new Rectangle(frame.X - 2, frame.Y - 2, frame.Width + 4, frame.Height + 4),
            Color.Black);
        Texture2D thumb = slot.Used ? PspSaves.Thumb(i) : null;
        if (thumb != null)
            sb.Draw(thumb, frame, Color.White);
        else
        {
            MusicDrawing.Fill(sb, frame, new Color(20, 24, 46));
            Tetris.Centered(sb, L10n.T("Empty"), frame, frame.Center.Y - 8,
                MusicPlayerWindow.MutedColor * 0.7f, 0.6f);
        }

        int textX = frame.Right + 10;
        int textW = card.Right - textX - 8;
        MusicDrawing.RawText(sb, L10n.F("Slot {0}", i), textX, card.Y + 6, MusicPlayerWindow.AccentColor, 0.72f, textW);
        if (slot.Used)
        {
            MusicDrawing.RawText(sb, slot.Trainer, textX, card.Y + 26, Color.White, 0.62f, textW);
            MusicDrawing.RawText(sb, slot.When.ToString("dd/MM/yyyy  HH:mm"), textX, card.Y + 42,
                MusicPlayerWindow.MutedColor, 0.56f, textW);
        }
        else
            MusicDrawing.RawText(sb, L10n.T("Nothing saved here"), textX, card.Y + 26,
                MusicPlayerWindow.MutedColor, 0.58f, textW);

        int by = card.Bottom - 32;
        int barW = Math.Max(56, (textW - 34) / 2);
        // PspSaves.Busy holds the slot being written and is negative while idle, so any write in
        // progress disables every slot's buttons.
        bool busy = PspSaves.Busy >= 0;

        // Load exists only for used slots, and works whether or not the game is playing, as its
        // two tips describe.
        if (slot.Used && MusicDrawing.TextButton(sb, "psp:slot:load" + i, new Rectangle(textX, by, barW, 26),
            "Load", Green, playing ? "Go back to this moment (what you haven't saved is lost)"
                : "Turn the console on at this moment", !busy))
        {
            PspSaves.Load(i);
            _page = Page.Console;
            _focused = true;
        }
        // An empty slot saves on the first click. A used slot needs Confirmed, which runs only
        // after the button reports a click, so the first click arms "Overwrite?" and the second,
        // within 3 s, saves.
        string saveLabel = Asking(i, "save") ? "Overwrite?" : slot.Used ? "Save here" : "Save";
        Rectangle saveBar = slot.Used
            ? new Rectangle(textX + barW + 4, by, barW, 26)
            : new Rectangle(textX, by, barW, 26);
        if (MusicDrawing.TextButton(sb, "psp:slot:save" + i, saveBar, saveLabel,
            Asking(i, "save") ? new Color(160, 110, 40) : MusicPlayerWindow.PanelColor,
            playing ? (slot.Used ? "Click twice to save over this slot" : "Save this moment here")
                : "Turn the console on to save", playing && !busy) && (!slot.Used || Confirmed(i, "save")))
            PspSaves.Save(i);

        // Delete is offered only for used slots and always goes through the two-click
        // confirmation.
        if (slot.Used)
        {
            Rectangle del = new(card.Right - 30, by, 24, 26);
            if (MusicDrawing.TextButton(sb, "psp:slot:del" + i, del, Asking(i, "delete") ? "?" : "x",
                Asking(i, "delete") ? new Color(160, 50, 50) : MusicPlayerWindow.PanelColor,
                Asking(i, "delete") ? "Click again to delete it" : "Delete this save", !busy)
                && Confirmed(i, "delete"))
                PspSaves.Delete(i);
        }

        // The slot being written is covered until PspSaves reports it done.
        if (PspSaves.Busy == i)
        {
            MusicDrawing.Box(sb, card, Color.Black * 0.45f);
            Tetris.Centered(sb, L10n.T("Saving..."), card, card.Center.Y - 8, Color.White, 0.7f);
        }
    }

    // ------------------------------------------------------------------ keys

    private static void CaptureKey()
    {
        KeyboardState keys = Main.keyState;
        // Binding happens only while a button is waiting on the Controls page and Terraria has
        // focus. The first newly pressed key is bound, or Esc cancels without binding; either way
        // waiting ends after that one key.
        if (_listenButton != null && _page == Page.Controls && Main.hasFocus)
        {
            foreach (Keys key in keys.GetPressedKeys())
            {
                if (_prevKeys.IsKeyDown(key)) continue;
                if (key != Keys.Escape) PspConfig.Bind(_listenButton.Value, _listenSlot, key);
                _listenButton = null;
                break;
            }
        }
        else if (_page != Page.Controls)
        {
            _listenButton = null;
        }
        // Updated on every call, listening or not.
        _prevKeys = keys;
    }

    /// <summary>Which key drives each button, and how to change it.</summary>
    private static void DrawControlsPage(SpriteBatch sb, Rectangle area)
    {
        // Back from Controls also cancels a pending rebind.
        if (PageHeader(sb, area, "Controls", "Click a key, then press the new one. Right click empties it, Esc cancels."))
        { _page = Page.Console; _listenButton = null; return; }
        // While waiting for a key, the keyboard is claimed so that the key pressed doesn't also
        // act in the world.
        if (_listenButton != null)
        {
            PlayerInput.WritingText = true;
            Main.chatRelease = false;
        }

        // Two columns: the stick, the d-pad and fast forward in the first (9 rows), the face
        // buttons, shoulders, Start and Select in the second (8).
        PspButton[][] rows =
        {
            new[] { PspButton.StickUp, PspButton.StickDown, PspButton.StickLeft, PspButton.StickRight, PspButton.Up,
                PspButton.Down, PspButton.Left, PspButton.Right, PspButton.Fast },
            new[] { PspButton.Cross, PspButton.Circle, PspButton.Square, PspButton.Triangle, PspButton.L,
                PspButton.R, PspButton.Start, PspButton.Select }
        };
        int colW = (area.Width - 36) / 2;
        // Rows are sized for the longer, 9-row column, at most 36 px each.
        int rowH = Math.Min(36, (area.Height - 62 - 80) / 9);
        for (int c = 0; c < 2; c++)
        {
            int x = area.X + 12 + c * (colW + 12);
            int y = area.Y + 60;
            foreach (PspButton button in rows[c])
            {
                Rectangle row = new(x, y, colW, rowH - 3);
                MusicDrawing.Box(sb, row, new Color(46, 58, 110));
                Glyph(sb, button, new Vector2(row.X + 19, row.Center.Y));
                MusicDrawing.RawText(sb, L10n.T(PspConfig.Names[(int)button]), row.X + 40, row.Center.Y - 9,
                    Color.White, 0.66f, 110);

                // Two key slots sit at the row's right end, each at least 60 wide. Slot 0 starts
                // at row.Right - 2 x (slotW + 6) and slot 1 just after it.
                int slotW = Math.Max(60, (row.Width - 170) / 2);
                for (int s = 0; s < 2; s++)
                {
                    Rectangle slot = new(row.Right - (2 - s) * (slotW + 6), row.Y + 2, slotW, row.Height - 4);
                    bool listening = _listenButton == button && _listenSlot == s;
                    // Bindings is indexed by the button's enum value and the slot number.
                    string label = listening ? "..." : GbaConfig.KeyName(PspConfig.Bindings[(int)button, s]);
                    if (MusicDrawing.TextButton(sb, "psp:key:" + button + s, slot, label,
                        listening ? new Color(150, 120, 40) : MusicPlayerWindow.PanelColor,
                        listening ? "Press a key (Esc cancels)" : "Click, then press a key", true))
                    {
                        _listenButton = button;
                        _listenSlot = s;
                    }
                    // A right click on a slot clears it to Keys.None.
                    if (MusicPlayerWindow.RightClicked && MusicPlayerWindow.MouseIn(slot))
                        PspConfig.Bind(button, s, Keys.None);
                }
                y += rowH;
            }
        }

        int actionsY = area.Bottom - 44;
        MusicDrawing.RawText(sb, L10n.T(
            "Gamepad: left stick, D-pad, A = Cross, B = Circle, X = Square, Y = Triangle, LB / RB, Start, Back = Select, RT = fast forward."),
            area.X + 14, actionsY - 22, MusicPlayerWindow.MutedColor, 0.56f, area.Width - 28);
        if (MusicDrawing.TextButton(sb, "psp:keys:reset", new Rectangle(area.X + 12, actionsY, 220, 32),
            "Default keys", MusicPlayerWindow.PanelColor,
            "WASD = stick, arrows = D-pad, I J K L = the four buttons, Q / E = L / R, Enter = Start, Backspace = Select, Space = fast",
            true))
        {
            // The reset is saved at once and ends any pending rebind.
            PspConfig.ResetKeys();
            PspConfig.Save();
            _listenButton = null;
        }
        if (MusicDrawing.TextButton(sb, "psp:keys:done", new Rectangle(area.Right - 152, actionsY, 140, 32),
            "Done", Green, null, true))
        {
            _page = Page.Console;
            _listenButton = null;
        }
    }

    /// <summary>The button each row binds, drawn like the console reads: its shape, or a d-pad arm.</summary>
    private static void Glyph(SpriteBatch sb, PspButton b, Vector2 c)
    {
        // The four face buttons draw their console shapes on a Key disc; every other button falls
        // through to the switch below.
        int mark = b switch
        {
            PspButton.Triangle => 0,
            PspButton.Circle => 1,
            PspButton.Cross => 2,
            PspButton.Square => 3,
            _ => -1
        };
        if (mark >= 0)
        {
            GameArt.Disc(sb, c, 24, 24, Key);
            Mark(sb, c, mark, 5.5f, MarkColor(mark));
            return;
        }
        switch (b)
        {
            case PspButton.StickUp: case PspButton.StickDown: case PspButton.StickLeft: case PspButton.StickRight:
            {
                // A stick direction is drawn as a small cap pushed 4 px that way on a dark disc.
                Vector2 dir = b == PspButton.StickLeft ? new Vector2(-1, 0)
                    : b == PspButton.StickDown ? new Vector2(0, 1) : b == PspButton.StickUp ? new Vector2(0, -1)
                    : new Vector2(1, 0);
                GameArt.Disc(sb, c, 24, 24, BodyDark);
                GameArt.Disc(sb, c + dir * 4, 14, 14, new Color(96, 98, 112));
                break;
            }
            case PspButton.Up: case PspButton.Down: case PspButton.Left: case PspButton.Right:
            {
                MusicDrawing.Fill(sb, new Rectangle((int)c.X - 10, (int)c.Y - 3, 20, 7), Key);
                MusicDrawing.Fill(sb, new Rectangle((int)c.X - 3, (int)c.Y - 10, 7, 20), Key);
                // A d-pad direction is drawn as a cross with the pressed arm lit.
                Rectangle arm = b == PspButton.Left ? new Rectangle((int)c.X - 10, (int)c.Y - 3, 7, 7)
                    : b == PspButton.Down ? new Rectangle((int)c.X - 3, (int)c.Y + 3, 7, 7)
                    : b == PspButton.Up ? new Rectangle((int)c.X - 3, (int)c.Y - 10, 7, 7)
                    : new Rectangle((int)c.X + 3, (int)c.Y - 3, 7, 7);
                MusicDrawing.Fill(sb, arm, MusicPlayerWindow.AccentColor);
                break;
            }
            default:
            {
                // Remaining buttons get a short text label; the last fallback, ">>", is what the
                // fast-forward row shows.
                string mini = b == PspButton.Select ? "SE" : b == PspButton.Start ? "ST" : b == PspButton.R ? "R" : b == PspButton.L ? "L" : ">>";
                float w = MusicDrawing.Measure(mini, 0.6f);
                MusicDrawing.Box(sb, new Rectangle((int)c.X - 12, (int)c.Y - 9, 24, 18), Key);
                MusicDrawing.RawText(sb, mini, c.X - w / 2, c.Y - 8, Color.White * 0.9f, 0.6f);
                break;
            }
        }
    }
    /// <summary>
    /// The finder's search text. DrawFindPage compares each frame's field result with it to notice
    /// edits.
    /// </summary>
    private static string _findQuery = "";

    // ------------------------------------------------------------ adding games

    /// <summary>Adding games opens the file picker for PSP games and the archives that hold them.</summary>
    private static void PickGames()
    {
        // Ignored while a dialog is already open or an import is running.
        if (_pickerOpen || PspLibrary.ImportBusy) return;
        _pickerOpen = true;
        Desktop.OpenFiles("Add PSP games", new[]
        {
            new FileFilter("PSP games (*.iso, *.cso, *.chd, *.pbp, *.elf, *.prx, *.zip, *.7z)",
                new[] { ".iso", ".cso", ".chd", ".pbp", ".elf", ".prx", ".zip", ".7z" }),
            new FileFilter("All files", new[] { "*" })
        }, true, null, files =>
        {
            // The flag is cleared whatever the outcome; a null file list means the dialog was
            // cancelled.
            _pickerOpen = false;
            if (files != null) AddPicked(files, null);
        });
    }

    /// <summary>
    /// PspLibrary.Add reports the first added path, or null when nothing was added. The first game
    /// is selected only when nothing is playing or no game is chosen, so adding never replaces a
    /// running game. The optional follow-up is called in both cases.
    /// </summary>
    private static void AddPicked(string[] files, Action<string> then) =>
        PspLibrary.Add(files, first =>
        {
            if (first != null)
            {
                if (!PspGame.Playing || !PspGame.HasGame) PspGame.SelectGame(first);
                PspGame.ShowToast("Games added");
            }
            then?.Invoke(first);
        });

    /// <summary>Files dropped on Terraria's window: into the Games window, where they can be played.</summary>
    public static void AddDroppedGames(string[] files)
    {
        // The config is loaded first because a drop can arrive before the window was ever opened.
        PspConfig.EnsureLoaded();
        AddPicked(files, null);
        // In the main menu the window can't open, so the opening waits for Update to see a world.
        if (Main.gameMenu) { _openWhenInWorld = true; return; }
        OpenGames();
    }

    private static readonly Color Bad = new(255, 150, 150);

    // ------------------------------------------------- the finder

    private static void OpenFinder()
    {
        // The list is loaded when there isn't one yet or when it is more than three days old;
        // otherwise the kept list is shown as is.
        PokemonWindow.EnsureFinderFolders();
        _page = Page.Find;
        if (PspFinder.Games.Count == 0 || DateTime.UtcNow - PspFinder.LoadedAt > TimeSpan.FromDays(3))
            PspFinder.Load(false);
    }

    private static void DrawFindCard(SpriteBatch sb, Rectangle card, Rectangle box)
    {
        bool hover = DashedCard(sb, card, box);
        PokemonWindow.MagnifyingGlass(sb, new Vector2(card.Center.X, card.Y + 68), 18,
            new Color(120, 200, 255) * (hover ? 0.9f : 0.5f));
        Tetris.Centered(sb, L10n.T("Find games"), card, card.Y + 110, Color.White, 0.72f);
        Tetris.Centered(sb, L10n.T("Free PSP games by the community"), card, card.Y + 132,
            MusicPlayerWindow.MutedColor, 0.56f);
        Tetris.Centered(sb, L10n.T("archive.org, itch.io"), card, card.Y + 150,
            MusicPlayerWindow.MutedColor * 0.8f, 0.5f);
        if (hover && MusicPlayerWindow.Clicked)
        {
            MusicPlayerWindow.Clicked = false;
            OpenFinder();
        }
    }

    // ----------------------------------------------- one dashed card with a label

    /// <summary>The sources each have their own colour on their cards.</summary>
    private static readonly Color ItchColor = new(196, 64, 72);
    private static readonly Color ArchiveColor = new(70, 92, 150);
    private static readonly Color PspTagColor = new(44, 60, 150);

    /// <summary>
    /// Draws a card with a dashed border: 5 px dashes every 10 px, inset 4 to 6 px from the edges.
    /// Hover needs the mouse inside the clipping box as well, so a card partly scrolled out doesn't
    /// react to the mouse outside the visible area.
    /// </summary>
    private static bool DashedCard(SpriteBatch sb, Rectangle card, Rectangle box)
    {
        bool hover = MusicPlayerWindow.MouseIn(card) && MusicPlayerWindow.MouseIn(box);
        MusicDrawing.Box(sb, card, hover ? new Color(52, 64, 120) : new Color(34, 42, 82));
        Color line = MusicPlayerWindow.MutedColor * (hover ? 0.9f : 0.5f);
        for (int x = card.X + 6; x < card.Right - 6; x += 10)
        {
            MusicDrawing.Fill(sb, new Rectangle(x, card.Y + 4, 5, 2), line);
            MusicDrawing.Fill(sb, new Rectangle(x, card.Bottom - 6, 5, 2), line);
        }

        for (int y = card.Y + 6; y < card.Bottom - 6; y += 10)
        {
            MusicDrawing.Fill(sb, new Rectangle(card.X + 4, y, 2, 5), line);
            MusicDrawing.Fill(sb, new Rectangle(card.Right - 6, y, 2, 5), line);
        }

        return hover;
    }

    // ------------------------------------------------- the page

    private static void DrawFindPage(SpriteBatch sb, Rectangle area)
    {
        // Back from the finder returns to the Games page and releases the search field if it had
        // the keyboard.
        if (PageHeader(sb, area, "Find games", "Free PSP games made by the community, from archive.org's homebrew library and itch.io."))
        {
            if (MusicPlayerWindow.FocusedField == "psp:find") MusicPlayerWindow.FocusedField = null;
            _page = Page.Games;
            return;
        }
        // Finished downloads are only moved into the library while this page is drawn, one per
        // frame.
        TakeFoundGames();
        PokemonWindow.NewPictureFrame();

        int y = area.Y + 58;
        Rectangle search = new(area.X + 12, y, Math.Min(260, area.Width / 3), 30);
        string typed = MusicDrawing.Field(sb, "psp:find", search, _findQuery, "Search games...", 40, true);
        // A new query starts the results from the top.
        if (typed != _findQuery)
        {
            _findQuery = typed;
            _findScroll = 0;
        }

        int x = search.Right + 10;
        // Each source button returns the x for the next one; "All" stands for a null source.
        x = SourceButton(sb, x, y, "All", null);
        x = SourceButton(sb, x, y, "archive.org", FinderSource.Archive);
        x = SourceButton(sb, x, y, "itch.io", FinderSource.Itch);

        Rectangle refresh = new(area.Right - 112, y, 100, 30);
        if (MusicDrawing.TextButton(sb, "psp:find:refresh", refresh,
            PspFinder.Loading ? "Looking..." : "Refresh",
            MusicPlayerWindow.PanelColor, "Look at the sites again (the list is kept for a few days)", !PspFinder.Loading))
            PspFinder.Load(true);

        List<FoundGame> results = FindResults();
        // No count while the first load has nothing to show yet. If a reload runs over an existing
        // list, the count is prefixed with "Updating the list...".
        string count = (PspFinder.Loading && PspFinder.Games.Count == 0) ? ""
            : L10n.F("{0} games", results.Count);
        if (PspFinder.Loading && PspFinder.Games.Count > 0) count = L10n.T("Updating the list...") + "  " + count;
        float countW = MusicDrawing.Measure(count, 0.62f);
        // The count is drawn only if it fits between the source buttons and Refresh.
        if (x + countW + 12 < refresh.X)
            MusicDrawing.RawText(sb, count, refresh.X - 12 - countW, y + 7, MusicPlayerWindow.MutedColor, 0.62f);

        Rectangle box = new(area.X + 12, y + 38, area.Width - 24, area.Bottom - 30 - (y + 38));
        Tetris.Centered(sb, L10n.T("These games come from other sites: what you download, and what you do with it, is your own responsibility."),
            area, area.Bottom - 22, MusicPlayerWindow.MutedColor * 0.85f, 0.5f);

        if (results.Count == 0)
        {
            DrawFindEmpty(sb, box);
            return;
        }
        DrawFoundGrid(sb, box, results);
    }

    private static int SourceButton(SpriteBatch sb, int x, int y, string label, FinderSource? source)
    {
        int w = (int)MusicDrawing.Measure(L10n.T(label), 0.78f) + 26;
        if (PokemonWindow.Choice(sb, "psp:find:src:" + label, new Rectangle(x, y, w, 30), label,
            _findSource == source, null)) { _findSource = source; _findScroll = 0; }
        return x + w + 6;
    }

    /// <summary>
    /// The chosen source filter; null means all sources.
    /// </summary>
    private static FinderSource? _findSource;
    private static float _findScroll;
    /// <summary>
    /// The cached search result with the list instance, query and source it was made from.
    /// FindResults rebuilds it when any of them changes.
    /// </summary>
    private static List<FoundGame> _findResults;
    private static List<FoundGame> _findResultsOf;
    private static string _findResultsQuery;
    private static FinderSource? _findResultsSource;

    /// <summary>What to show is worked out once per frame, not once per card.</summary>
    private static List<FoundGame> FindResults()
    {
        List<FoundGame> games = PspFinder.Games;
        // The list is compared by reference, so a newly loaded list counts as a change even if its
        // contents look the same.
        if (_findResults == null || !ReferenceEquals(_findResultsOf, games) || _findResultsQuery != _findQuery
            || _findResultsSource != _findSource)
        {
            _findResults = PspFinder.Search(_findQuery, _findSource);
            _findResultsOf = games;
            _findResultsQuery = _findQuery;
            _findResultsSource = _findSource;
        }
        return _findResults;
    }

    // ------------------------------------------------- the results

    private static void DrawFindEmpty(SpriteBatch sb, Rectangle box)
    {
        MusicDrawing.Box(sb, box, Color.Black * 0.18f);
        string line, second = null;
        // Three cases: still loading, nothing loaded (with the load's problem and a retry button),
        // or a loaded list the filter leaves empty.
        if (PspFinder.Loading) line = L10n.T("Looking for games...");
        else if (PspFinder.Games.Count == 0)
        {
            line = L10n.T("No games could be found.");
            second = PspFinder.LoadProblem;
            if (MusicDrawing.TextButton(sb, "psp:find:retry",
                new Rectangle(box.Center.X - 60, box.Center.Y + 40, 120, 30), "Try again", Green, null, true))
                PspFinder.Load(true);
        }
        else
        {
            line = L10n.T("Nothing matches that.");
            second = L10n.T("Try other words, or both sources.");
        }
        Tetris.Centered(sb, line, box, box.Center.Y - 22, Color.White, 0.8f);
        if (second != null) Tetris.Centered(sb, second, box, box.Center.Y + 2, MusicPlayerWindow.MutedColor, 0.56f);
    }

    private static void DrawFoundGrid(SpriteBatch sb, Rectangle box, List<FoundGame> results)
    {
        // Cards are 190x252 on a 202x264 pitch, and 8 px are held back on the right for the
        // scrollbar lane. Example: a 900 wide box gives (900 - 8 + 12) / 202 = 4 columns.
        int cols = Math.Max(1, (box.Width - 8 + 12) / 202);
        float total = (results.Count + cols - 1) / cols * 264 - 12;
        if (MusicPlayerWindow.WheelDelta != 0 && MusicPlayerWindow.MouseIn(box))
        {
            _findScroll -= MusicPlayerWindow.WheelDelta / 2f;
            MusicPlayerWindow.WheelDelta = 0;
        }
        _findScroll = MathHelper.Clamp(_findScroll, 0, Math.Max(0, total - box.Height));
        int x0 = box.X + (box.Width - 8 - (cols * 202 - 12)) / 2;
        // Skips whole rows above the view. Example: scrolled 600 px with 4 columns, row 600 / 264
        // = 2 is the first drawn, so drawing starts at index 8.
        int first = Math.Max(0, (int)(_findScroll / 264) * cols);

        GraphicsDevice gd = Terraria.Main.instance.GraphicsDevice;
        Rectangle old = gd.ScissorRectangle;
        RasterizerState clip = new() { CullMode = CullMode.None, ScissorTestEnable = true };
        sb.End();
        gd.ScissorRectangle = Rectangle.Intersect(MusicPlayerWindow.ToScreen(box), gd.Viewport.Bounds);
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
            DepthStencilState.None, clip, null, Main.UIScaleMatrix);
        GameArt.Raster = clip;
        try
        {
            for (int i = first; i < results.Count; i++)
            {
                Rectangle card = new(x0 + i % cols * 202, box.Y + i / cols * 264 - (int)_findScroll, PspWindow.Side, 252);
                // Later cards only go lower, so the loop stops at the first card below the box.
                if (card.Y > box.Bottom) break;
                if (card.Bottom < box.Y) continue;
                DrawFoundCard(sb, card, box, results[i]);
            }
        }
        finally
        {
            // Restores the rasterizer, scissor and normal batch, as the Games page does, even if a
            // card throws.
            GameArt.Raster = RasterizerState.CullCounterClockwise;
            sb.End();
            gd.ScissorRectangle = old;
            Resume(sb);
        }

        if (total <= box.Height) return;
        Rectangle lane = new(box.Right - 4, box.Y, 4, box.Height);
        MusicDrawing.Fill(sb, lane, Color.Black * 0.4f);
        int thumb = Math.Max(24, (int)(box.Height * box.Height / total));
        int thumbY = lane.Y + (int)((box.Height - thumb) * (_findScroll / Math.Max(1, total - box.Height)));
        MusicDrawing.Fill(sb, new Rectangle(lane.X, thumbY, 4, thumb), MusicPlayerWindow.MutedColor);
    }

    private static void DrawFoundCard(SpriteBatch sb, Rectangle card, Rectangle box, FoundGame g)
    {
        // Once per game object, a game with no status whose earlier download is recorded in the
        // config, and whose file still exists, is shown as already in the games.
        if (!g.Checked)
        {
            g.Checked = true;
            if (g.Status == FinderStatus.None && PspConfig.Found.TryGetValue(g.Key, out string kept) && File.Exists(kept))
            {
                g.Roms = new List<string> { kept };
                g.Status = FinderStatus.Done;
            }
        }
        bool hover = MusicPlayerWindow.MouseIn(card) && MusicPlayerWindow.MouseIn(box);
        bool ready = g.Status == FinderStatus.Done;
        MusicDrawing.Box(sb, card, ready ? new Color(50, 70, 104)
            : hover ? new Color(58, 72, 136) : new Color(42, 52, 100));

        Rectangle frame = new(card.X + 8, card.Y + 8, card.Width - 16, 116);
        MusicDrawing.Fill(sb, frame, new Color(14, 16, 30));
        Texture2D picture = PokemonWindow.FoundPicture(g.Cover);
        if (picture != null)
        {
            // Fills the frame and crops the overflow evenly. Example: a 400x300 cover in a 174x116
            // frame gives scale max(0.435, 0.387) = 0.435, so the source is 400 wide and min(300,
            // ceil(266.7)) = 267 high, starting 16 px down.
            float scale = Math.Max((float)frame.Width / picture.Width, (float)frame.Height / picture.Height);
            int w = Math.Min(picture.Width, (int)Math.Ceiling(frame.Width / scale));
            int h = Math.Min(picture.Height, (int)Math.Ceiling(frame.Height / scale));
            sb.Draw(picture, frame, new Rectangle((picture.Width - w) / 2, (picture.Height - h) / 2, w, h),
                Color.White);
        }
        else PspWindow.Handheld(sb, new Rectangle(frame.Center.X - 40, frame.Center.Y - 18, 80, 36));
        GameArt.Frame(sb, frame, Color.Black * 0.6f, 1);
        // Called on every draw of the card; a known size appears as a "~" chip on the picture's
        // corner.
        PspFinder.AskWeight(g);
        if (g.Weight != null)
        {
            string w = "~" + g.Weight;
            int ww = (int)MusicDrawing.Measure(w, 0.54f) + 12;
            Rectangle chip = new(frame.Right - ww - 4, frame.Bottom - 22, ww, 18);
            MusicDrawing.Fill(sb, chip, Color.Black * 0.72f);
            MusicDrawing.RawText(sb, w, chip.X + 6, chip.Y + 1, Color.White, 0.54f);
        }
        // The description appears on hover over the picture.
        if (hover && MusicPlayerWindow.MouseIn(frame) && !string.IsNullOrEmpty(g.Description))
            MusicDrawing.Hover("psp:find:about:" + g.Key, PokemonWindow.Wrap(g.Description, 56, 9));

        // The source chip starts where the PSP chip ends.
        int right = GameOverlay.Chip(sb, "PSP", frame.X + 4, frame.Y + 4, PspTagColor * 0.95f, Color.White, frame.Right - 4);
        GameOverlay.Chip(sb, g.Source == FinderSource.Archive ? "archive.org" : "itch.io", right, frame.Y + 4,
            (g.Source == FinderSource.Archive ? ArchiveColor : ItchColor) * 0.92f, Color.White, frame.Right - 4);

        MusicDrawing.RawText(sb, g.Title, card.X + 9, card.Y + 130, Color.White, 0.66f, card.Width - 18);
        if (!string.IsNullOrEmpty(g.Author))
            MusicDrawing.RawText(sb, L10n.F("by {0}", g.Author), card.X + 9, card.Y + 148,
                MusicPlayerWindow.MutedColor, 0.54f, card.Width - 18);

        int tagY = card.Y + 166;
        switch (g.Status)
        {
            case FinderStatus.Working:
            {
                // Interlocked.Read gives whole 64-bit values for the size and bytes received.
                long of = Interlocked.Read(ref g.Size), done = Interlocked.Read(ref g.Got);
                Rectangle bar = new(card.X + 9, tagY + 6, card.Width - 18, 6);
                MusicDrawing.Fill(sb, bar, Color.Black * 0.45f);
                // With a known size the bar fills by done / size, capped at full. Without one, a
                // 40 px block sweeps across at 90 px a second, starting 40 px before the bar and
                // clipped to it.
                if (of > 0)
                    MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, (int)(bar.Width * Math.Min(1, (double)done / of)), bar.Height),
                        MusicPlayerWindow.AccentColor);
                else
                {
                    int off = (int)(GameArt.Now * 90 % (bar.Width + 40)) - 40;
                    MusicDrawing.Fill(sb, Rectangle.Intersect(new Rectangle(bar.X + off, bar.Y, 40, bar.Height), bar),
                        MusicPlayerWindow.AccentColor);
                }
                MusicDrawing.RawText(sb, g.Message, card.X + 9, tagY + 18, MusicPlayerWindow.MutedColor, 0.5f,
                    card.Width - 18);
                break;
            }
            case FinderStatus.Failed:
                FoundLines(sb, card, tagY, g.Message, new Color(255, 150, 150));
                break;
            case FinderStatus.Done:
                GameOverlay.Chip(sb, L10n.T("In your games"), card.X + 9, tagY + 2, Green, Color.White, card.Right - 9);
                break;
            default:
                if (!string.IsNullOrEmpty(g.Blurb) && g.Blurb != g.Title)
                    FoundLines(sb, card, tagY, g.Blurb, new Color(200, 206, 226));
                break;
        }

        int by = card.Bottom - 30;
        Rectangle get = new(card.X + 9, by, card.Width - 18 - 32, 24);
        // Failed offers "Try again", which goes through the same download call as Get.
        string label = g.Status switch
        {
            FinderStatus.Working => "Getting...",
            FinderStatus.Done => "Play",
            FinderStatus.Failed => "Try again",
            _ => "Get"
        };
        string tip = g.Status switch
        {
            FinderStatus.Working => null,
            FinderStatus.Done => "Play it now",
            _ => "Download it and add it to your games"
        };
        if (MusicDrawing.TextButton(sb, "psp:find:get:" + g.Key, get, label,
            g.Status == FinderStatus.Failed ? new Color(150, 90, 60) : Green, tip, g.Status != FinderStatus.Working))
        {
            // Play only when the download is done and has files. Any other state calls
            // PspFinder.Get, and the button is disabled while a download runs.
            if (ready && g.Roms != null && g.Roms.Count > 0) PlayFound(g);
            else PspFinder.Get(g);
        }
        // The info button opens the game's page only when it has one.
        if (MusicDrawing.TextButton(sb, "psp:find:page:" + g.Key, new Rectangle(card.Right - 35, by, 26, 24), "i",
            MusicPlayerWindow.PanelColor, "Open its page in your browser (more about it)", true)
            && !string.IsNullOrEmpty(g.Page)) PokemonWindow.OpenPage(g.Page);
    }

    private static void FoundLines(SpriteBatch sb, Rectangle card, int y, string text, Color color)
    {
        // Null text becomes empty; each wrapped line goes 14 px below the last.
        string[] lines = PokemonWindow.Wrap(text ?? "", 34, 3).Split('\n');
        for (int i = 0; i < lines.Length; i++)
            MusicDrawing.RawText(sb, lines[i], card.X + 9, y + i * 14, color, 0.5f, card.Width - 18);
    }

    private static void PlayFound(FoundGame g)
    {
        // Plays the first downloaded file still on disk. If none remains, the game goes back to no
        // status with no files, so its button offers the download again.
        string game = g.Roms.FirstOrDefault(File.Exists);
        if (game == null) { g.Status = FinderStatus.None; g.Roms = null; return; }
        // Adds the file to the configured list unless it is already there, compared without regard
        // to case.
        if (!PspConfig.Games.Exists(p => string.Equals(p, game, StringComparison.OrdinalIgnoreCase)))
        {
            PspConfig.Games.Add(game);
            PspConfig.Save();
        }
        bool current = string.Equals(game, PspGame.RomPath, StringComparison.OrdinalIgnoreCase) && PspGame.Playing;
        PspGame.SelectGame(game);
        _page = Page.Console;
        _focused = true;
        // Like the Play button on a game card, the machine is started only if this game wasn't
        // already the one playing.
        if (!current) PspGame.Start(PspGame.Resume);
    }

    /// <summary>One finished download crosses over into the library per frame.</summary>
    private static void TakeFoundGames()
    {
        // Waits while an import is running and takes at most one finished download per call.
        if (PspLibrary.ImportBusy || !PspFinder.Finished.TryDequeue(out FoundGame g)) return;
        List<string> downloads = g.Roms;
        PspLibrary.Add(downloads.ToArray(), first =>
        {
            // A download that yields no game marks the entry failed, with the last PspGame problem
            // as its message, or a fixed one when there is none.
            if (first == null)
            {
                g.Status = FinderStatus.Failed;
                g.Message = PspGame.Problem ?? "It isn't a PSP game.";
                return;
            }
            // On success the downloaded files are handed to PspFinder.Forget and the entry now
            // points at the library's copy. That path is saved under the game's key, which is what
            // DrawFoundCard checks in later sessions.
            PspFinder.Forget(downloads);
            g.Roms = new List<string> { first };
            g.Message = null;
            g.Status = FinderStatus.Done;
            PspConfig.Found[g.Key] = first;
            PspConfig.Save();
            PspGame.ShowToast(L10n.F("Added to your games: {0}", g.Title));
        });
    }

    /// <summary>The progress of a game being added: its file and a bar.</summary>
    private static void ImportBar(SpriteBatch sb, Rectangle card)
    {
        Tetris.Centered(sb, L10n.T("Adding the game..."), card, card.Y + 12, MusicPlayerWindow.AccentColor, 0.76f);
        string file = PspLibrary.Importing ?? "";
        MusicDrawing.RawText(sb, file, card.X + 18, card.Y + 36, Color.White * 0.85f, 0.58f, card.Width - 36);
        Rectangle bar = new(card.X + 18, card.Y + 58, card.Width - 36, 10);
        MusicDrawing.Fill(sb, bar, Color.Black * 0.5f);
        // The bar fills by ImportProgress, and the label shows the same value as a whole percent:
        // 0.456 shows 45%.
        MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, (int)(bar.Width * PspLibrary.ImportProgress), bar.Height),
            new Color(110, 200, 120));
        Tetris.Centered(sb, ((int)(PspLibrary.ImportProgress * 100)) + "%", card, card.Y + 74,
            MusicPlayerWindow.MutedColor, 0.56f);
    }

    /// <summary>Installing PPSSPP: what it is, and the download's progress.</summary>
    private static void DrawInstallCard(SpriteBatch sb, Rectangle screen)
    {
        int width = Math.Min(440, screen.Width - 30);
        Rectangle card = new(screen.Center.X - width / 2, screen.Center.Y - 124, width, 238);
        GameOverlay.MenuPanel(sb, card, CardBlue * 0.95f, Color.Black);
        CardTop(sb, card, PspGame.Current);
        string text = L10n.F("PSP games need an emulator. IxbeLia doesn't include one: {0} is downloaded once (about 16 MB) from libretro's build server.", "PPSSPP");
        int y = card.Y + 106;
        foreach (string line in PokemonWindow.Wrap(text, width - 30, 0.58f))
        {
            Tetris.Centered(sb, line, card, y, Color.White * 0.88f, 0.58f);
            y += 15;
        }
        // While the emulator downloads, only its progress is shown, with no buttons.
        if (PspEmulator.Busy)
        {
            Rectangle bar = new(card.X + 20, card.Bottom - 50, width - 40, 10);
            MusicDrawing.Fill(sb, bar, Color.Black * 0.5f);
            MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, (int)(bar.Width * PspEmulator.Progress), bar.Height),
                new Color(110, 200, 120));
            Tetris.Centered(sb, L10n.F("Downloading {0}... {1}%", "PPSSPP", (int)(PspEmulator.Progress * 100)),
                card, card.Bottom - 34, MusicPlayerWindow.AccentColor, 0.62f);
            return;
        }
        // A download error, phrased as one, takes the place of PspGame's problem.
        string problem = PspEmulator.Error != null
            ? L10n.F("Couldn't download it: {0}", PspEmulator.Error)
            : PspGame.Problem;
        if (problem != null) Tetris.Centered(sb, problem, card, card.Bottom - 60, Bad, 0.54f);
        Rectangle get = new(card.X + 12, card.Bottom - 40, (width - 36) * 3 / 5, 30);
        Rectangle more = new(get.Right + 12, get.Y, card.Right - 12 - get.Right - 12, 30);
        if (MusicDrawing.TextButton(sb, "psp:get", get,
            PspEmulator.Error != null ? "Try again" : "Download and play", Green, "PPSSPP (GPL 2.0)", true))
        {
            _focused = true;
            // The game starts with the Resume setting once the emulator download finishes.
            PspEmulator.Download(() => PspGame.Start(PspGame.Resume));
        }
        if (MusicDrawing.TextButton(sb, "psp:games2", more, "Games...", MusicPlayerWindow.PanelColor,
            "Your games: switch or add more", true)) _page = Page.Games;
    }

    /// <summary>The console opens straight onto the screen: the game's cover and a start button.</summary>
    private static void DrawStartCard(SpriteBatch sb, Rectangle screen)
    {
        int width = Math.Min(400, screen.Width - 30);
        // Continue appears only when a resume point exists and resuming is chosen. Otherwise the
        // first button plays from power-on.
        bool resuming = PspGame.HasResume && PspGame.Resume;
        Rectangle card = new(screen.Center.X - width / 2, screen.Center.Y - 110, width, 212);
        GameOverlay.MenuPanel(sb, card, CardBlue * 0.95f, Color.Black);
        PspEntry current = PspGame.Current;
        CardTop(sb, card, current);

        string save = L10n.T(PspGame.HasSave ? "Your saves are kept in IxbeLia/PSP." : "No save yet: a new adventure!");
        Tetris.Centered(sb, save, card, card.Y + 104, MusicPlayerWindow.MutedColor, 0.58f);
        // A reported problem wins over the stopping notice, and only a problem is drawn in red.
        string problem = PspGame.Problem ?? (PspGame.Stopping ? L10n.T("Keeping this moment...") : null);
        if (problem != null)
            Tetris.Centered(sb, problem, card, card.Y + 120,
                PspGame.Problem != null ? Bad : MusicPlayerWindow.AccentColor, 0.54f);

        int barW = (width - 48) / 3;
        int by = card.Bottom - 74;
        Rectangle resume = new(card.X + 12, by, barW, 30);
        Rectangle loadGame = new(resume.Right + 12, by, barW, 30);
        Rectangle more = new(loadGame.Right + 12, by, barW, 30);
        if (resuming)
        {
            if (MusicDrawing.TextButton(sb, "psp:continue", resume, "Continue", Green, "Right where you closed it", true))
            {
                _focused = true;
                PspGame.Start(true);
            }
        }
        else if (MusicDrawing.TextButton(sb, "psp:start", resume, "Play", Green,
            "Turns the console on: title screen, then your in-game save", true))
        {
            _focused = true;
            PspGame.Start(false);
        }
        if (MusicDrawing.TextButton(sb, "psp:loadgame", loadGame, "Load game", MusicPlayerWindow.PanelColor,
            "Your saved games (slots)", true)) _page = Page.Saves;

        // When Continue is shown, the third button offers the cold start instead; otherwise that
        // space stays empty.
        if (resuming && MusicDrawing.TextButton(sb, "psp:boot", more, "Power on", MusicPlayerWindow.PanelColor,
            "Turns the console on: title screen, then your in-game save", true))
        {
            _focused = true;
            PspGame.Start(false);
        }
        int gamesW = (width - 36) / 2;
        if (MusicDrawing.TextButton(sb, "psp:games3", new Rectangle(card.Center.X - gamesW / 2, card.Bottom - 38, gamesW, 26),
            "Games...", MusicPlayerWindow.PanelColor, "Your games: switch or add more", true)) _page = Page.Games;
    }

    /// <summary>The game's icon, or its initials on a plain gradient.</summary>
    private static void DrawIcon(SpriteBatch sb, Rectangle r, PspEntry game)
    {
        MusicDrawing.Fill(sb, new Rectangle(r.X - 2, r.Y - 2, r.Width + 4, r.Height + 4), Color.Black * 0.7f);
        // A null game or one without an icon falls back to initials on a gradient.
        Texture2D picture = game is { Icon: not null } ? GbaSaves.Picture(game.Icon) : null;
        if (picture != null)
        {
            sb.Draw(picture, r, Color.White);
            return;
        }
        GameArt.Gradient(sb, r, new Color(40, 44, 92), new Color(70, 40, 110));
        string title = game?.Title ?? "";
        string letters = "";
        // Colons count as spaces. The first characters of up to three words are taken,
        // upper-cased, skipping words that start with neither a letter nor a digit. Example:
        // "Tales: of the World" gives "TOT"; an empty title gives "PSP".
        foreach (string word in title.Replace(":", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            if (char.IsLetterOrDigit(word[0]) && letters.Length < 3) letters += char.ToUpperInvariant(word[0]);
        Tetris.Centered(sb, letters.Length > 0 ? letters : "PSP", r, r.Center.Y - 12, Color.White * 0.85f, 0.9f);
    }

    private static void CardTop(SpriteBatch sb, Rectangle card, PspEntry game)
    {
        // 124x69 is about the same 144:80 shape as the game cards' icons.
        Rectangle icon = new(card.Center.X - 62, card.Y + 10, 124, 69);
        DrawIcon(sb, icon, game);
        Tetris.Centered(sb, game?.Title ?? "", card, card.Y + 84, Color.White, 0.74f);
    }

    // ------------------------------------------------- the menu beside it

    private static void DrawSide(SpriteBatch sb, Rectangle side)
    {
        MusicDrawing.Box(sb, side, MusicPlayerWindow.PanelDarkColor * 0.9f);
        int x = side.X + 10;
        int w = side.Width - 20;
        int top = side.Y + 10;
        bool playing = PspGame.Playing;

        // The layout is one column: each block draws at top, then moves top down by its own
        // height.
        Rectangle icon = new(x + 2, top + 2, w - 4, (w - 4) * 80 / 144);
        DrawIcon(sb, icon, PspGame.Current);
        top = icon.Bottom + 10;

        if (MusicDrawing.TextButton(sb, "psp:side:games", new Rectangle(x, top, w, 28), "Games",
            MusicPlayerWindow.PanelColor, "Your games: switch or add more", true)) { _page = Page.Games; }
        top += 36;

        MusicDrawing.Text(sb, "Saved games", x, top, MusicPlayerWindow.MutedColor, 0.6f);
        top += 18;
        int barW = (w - 6) / 2;
        // Save and Load only open the Saves page; Save needs a playing game and Load a chosen one.
        if (MusicDrawing.TextButton(sb, "psp:qs", new Rectangle(x, top, barW, 28), "Save",
            MusicPlayerWindow.PanelColor, "Save this moment in a slot (or over one)", playing) ) _page = Page.Saves;
        if (MusicDrawing.TextButton(sb, "psp:ql", new Rectangle(x + barW + 6, top, barW, 28), "Load",
            MusicPlayerWindow.PanelColor, "Go back to one of your saved games", PspGame.HasGame))
            _page = Page.Saves;
        top += 34;

        MusicDrawing.Text(sb, "Volume", x, top, MusicPlayerWindow.MutedColor, 0.6f);
        top += 18;
        if (MusicDrawing.TextButton(sb, "psp:vol-", new Rectangle(x, top, 28, 24), "-", MusicPlayerWindow.PanelColor))
        {
            // Volume moves in steps of 10 and is saved at once. The bar below shows it out of 100
            // with integer width.
            PspGame.SetVolume(PspGame.Volume - 10);
            PspConfig.Save();
        }
        Rectangle bar = new(x + 34, top + 8, w - 68, 8);
        MusicDrawing.Fill(sb, bar, Color.Black * 0.5f);
        MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, bar.Width * PspGame.Volume / 100, bar.Height),
            MusicPlayerWindow.AccentColor);
        if (MusicDrawing.TextButton(sb, "psp:vol+", new Rectangle(x + w - 28, top, 28, 24), "+", MusicPlayerWindow.PanelColor))
        {
            PspGame.SetVolume(PspGame.Volume + 10);
            PspConfig.Save();
        }
        top += 32;

        if (MusicDrawing.TextButton(sb, "psp:reset", new Rectangle(x, top, barW, 26), "Reset",
            MusicPlayerWindow.PanelColor, "Restarts the console (unsaved progress is lost)", playing))
            PspGame.Reset();
        // Power is usable while playing (to turn off) or when a game is chosen and not booting (to
        // turn on with the Resume setting).
        bool powerReady = playing || (PspGame.HasGame && !PspGame.Booting);
        if (MusicDrawing.TextButton(sb, "psp:power", new Rectangle(x + barW + 6, top, barW, 26),
            playing ? "Off" : "On",
            playing ? new Color(150, 60, 60) : Green,
            playing ? "Turns it off and keeps this moment" : "Turns it on", powerReady))
        {
            if (playing) PspGame.Stop();
            else { _focused = true; PspGame.Start(PspGame.Resume); }
        }
        top += 34;

        MusicDrawing.Text(sb, "Sharpness", x, top, MusicPlayerWindow.MutedColor, 0.6f);
        top += 18;
        int sharpW = (w - 12) / 3;
        // Sharpness is 1x to 3x of the console's resolution, and the current choice is
        // highlighted.
        for (int i = 1; i <= 3; i++)
        {
            string tip = i switch { 1 => "The PSP's own 480x272: the lightest", 2 => "Twice the PSP's resolution: sharp, and light for any graphics card", _ => "Three times the PSP's resolution: the sharpest" };
            if (PokemonWindow.Choice(sb, "psp:res" + i, new Rectangle(x + (i - 1) * (sharpW + 6), top, sharpW, 26),
                i + "x", PspGame.Resolution == i, tip))
                PspGame.SetResolution(i);
        }
        top += 34;

        if (MusicDrawing.TextButton(sb, "psp:controls", new Rectangle(x, top, w, 28), "Controls...",
            MusicPlayerWindow.PanelColor, "Change the keys", true)) _page = Page.Controls;
        top += 36;

        DrawSideStatus(sb, side, x, top, w);
    }

    /// <summary>What the performance means: slow, or without the graphics card.</summary>
    private static void DrawSideStatus(SpriteBatch sb, Rectangle side, int x, int y, int w)
    {
        string problem = null;
        Color color = MusicPlayerWindow.MutedColor;
        // The slow warning needs at least 3 s of slow running and wins over the warning about
        // drawing without the graphics card. Neither shows while booting or stopped.
        if (PspGame.Playing && !PspGame.Booting && PspGame.SlowSeconds >= 3f)
        {
            problem = L10n.F("Running at {0}%: try a lower sharpness", PspGame.SpeedPercent);
            color = new Color(255, 200, 120);
        }
        else if (PspGame.Playing && !PspGame.Booting && !PspGame.OnGraphicsCard)
        {
            problem = L10n.T("Drawing without the graphics card (slower)");
            color = new Color(255, 200, 120);
        }
        if (problem != null)
        {
            foreach (string line in PokemonWindow.Wrap(problem, w, 0.54f))
            {
                MusicDrawing.RawText(sb, line, x, y, color, 0.54f, w);
                y += 14;
            }
            y += 4;
        }

        // What the keys do, so the Controls page isn't the only way to learn them.
        (PspButton[] keys, string does)[] hints =
        {
            (new[] { PspButton.StickUp, PspButton.StickLeft, PspButton.StickDown, PspButton.StickRight }, "Move"),
            (new[] { PspButton.Triangle, PspButton.Square, PspButton.Cross, PspButton.Circle }, "Buttons"),
            (new[] { PspButton.Start }, "Menu"),
            (new[] { PspButton.Fast }, "Fast")
        };
        // Hints stop once less than 34 px remain above the side menu's footer line.
        foreach ((PspButton[] keys, string does) in hints)
        {
            if (y > side.Bottom - 34) break;
            string bound = "";
            // Only each button's first key slot is shown, with the names placed side by side.
            foreach (PspButton k in keys) bound += GbaConfig.KeyName(PspConfig.Bindings[(int)k, 0]);
            MusicDrawing.RawText(sb, L10n.T(does), x, y, MusicPlayerWindow.MutedColor, 0.56f, 62);
            MusicDrawing.RawText(sb, bound, x + 64, y, Color.White * 0.85f, 0.56f, w - 64);
            y += 15;
        }
        MusicDrawing.RawText(sb, "PPSSPP (GPL 2.0)", x, side.Bottom - 18, MusicPlayerWindow.MutedColor * 0.6f,
            0.5f, w);
    }

    /// <summary>
    /// Reopens a batch with this window's usual settings after a scissored section.
    /// </summary>
    private static void Resume(SpriteBatch sb)
    {
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
            DepthStencilState.None, RasterizerState.CullCounterClockwise, null,
            Main.UIScaleMatrix);
    }

    /// <summary>The shared page chrome: title, sub line and Back button. Returns true when Back is hit.</summary>
    private static bool PageHeader(SpriteBatch sb, Rectangle area, string title, string sub)
    {
        MusicDrawing.Box(sb, area, MusicPlayerWindow.PanelDarkColor * 0.97f);
        Handheld(sb, new Rectangle(area.X + 12, area.Y + 16, 30, 14));
        MusicDrawing.RawText(sb, L10n.T(title), area.X + 50, area.Y + 9, MusicPlayerWindow.AccentColor, 0.82f,
            area.Width - 170);
        MusicDrawing.RawText(sb, L10n.T(sub), area.X + 50, area.Y + 28,
            MusicPlayerWindow.MutedColor, 0.58f, area.Width - 170);
        MusicDrawing.Fill(sb, new Rectangle(area.X + 12, area.Y + 48, area.Width - 24, 2), Color.Black * 0.35f);
        // Every page shares one button id, since only one page is drawn per frame.
        return MusicDrawing.TextButton(sb, "psp:pageback", new Rectangle(area.Right - 102, area.Y + 11, 90, 28),
            "Back", MusicPlayerWindow.PanelColor);
    }
}
