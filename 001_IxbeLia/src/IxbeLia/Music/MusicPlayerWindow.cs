/*
 * Draws and drives an in-game music player interface: a large window with a sidebar of views, a
 * mini player, right-click menus, a short toast, and any extra floating surfaces registered from
 * elsewhere. Each frame, Update handles hotkeys and takes the mouse wheel, then BeforeInterface
 * picks which layer owns the mouse and hides the buttons from the rest of the game.
 * DrawBehindPanel and Draw then share one BeginFrame, draw each layer in z-order, and finish with
 * EndFrame. While a layer draws, MousePoint is the real mouse only for the owning layer, and
 * handlers consume the shared Clicked and right-click flags so one click acts once. EndFrame
 * closes menus and focus, restores the stashed buttons, and clears wheel and confirmation state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Languages;
using IxbeLia.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.ID;
using Terraria.IO;
using Terraria.UI;

namespace IxbeLia.Music;

/// <summary>The spotify like music player: a movable mini player, and a bigger window with its own tabs: library, favorites, queues and playlists.
public static class MusicPlayerWindow
{
    /// <summary>
    /// Whether the big window is drawn; ToggleWindow flips it and the "+ New playlist..." menu
    /// action forces it on.
    /// </summary>
    public static bool WindowOpen;
    /// <summary>
    /// The player's preference only: the mini player actually appears through MiniShown, which also
    /// needs the player enabled and a song loaded or loading.
    /// </summary>
    public static bool MiniVisible = true;
    public static bool MiniCollapsed;
    /// <summary>
    /// Which tab DrawContent shows; when it is View.Playlist, _playlist holds the playlist's name
    /// and NavItem compares both to mark the selected row.
    /// </summary>
    private static View _view;
    private static string _playlist;
    /// <summary>
    /// Id of the text field taking typed input, compared with ids such as "newpl", "rename" and
    /// "ytsearch"; null when no field is focused. EndFrame clears it when a click lands on no
    /// "field:" control.
    /// </summary>
    internal static string FocusedField;
    /// <summary>
    /// Whether the inline "new playlist" field in the sidebar and the rename field under the
    /// playlist header are shown.
    /// </summary>
    private static bool _creatingPlaylist, _renaming;

    /// <summary>
    /// Shared palette; the internal colors are also read by the other music drawing classes.
    /// </summary>
    internal static readonly Color BackColor = new(33, 43, 79);
    internal static readonly Color PanelColor = new(44, 57, 105);
    internal static readonly Color PanelDarkColor = new(26, 34, 66);
    private static readonly Color _row = new(52, 66, 120);
    internal static readonly Color RowHoverColor = new(72, 92, 160);
    internal static readonly Color SelectedColor = new(86, 112, 190);
    internal static readonly Color AccentColor = new(255, 231, 69);
    private static readonly Color _pink = new(255, 150, 210);
    internal static readonly Color MutedColor = new(154, 167, 190);
    private static readonly Color _green = new(120, 220, 120);

    /// <summary>
    /// NaN means "no position yet": ClampToScreen then replaces it with a centered fallback, and
    /// SaveSettings writes it as -1.
    /// </summary>
    private static Vector2 _winPos = new(float.NaN, float.NaN);
    internal static Vector2 MiniPosition = new(float.NaN, float.NaN);

    /// <summary>
    /// Scroll offsets and content heights keyed by list id ("side" for the sidebar playlists,
    /// "content" for the song list); switching views or starting a search puts "content" back to 0.
    /// </summary>
    internal static readonly Dictionary<string, float> ScrollOffsets = new();
    internal static readonly Dictionary<string, float> ContentHeights = new();
    private static string _libraryFilter = "", _searchText = "", _newPlaylist = "", _renameText = "";
    /// <summary>
    /// Non-null while a right-click menu is open. An open menu also makes the music windows own the
    /// mouse, and MouseIn refuses every point inside _menuRect so controls under the menu stay
    /// inert.
    /// </summary>
    internal static List<MenuEntry> MenuEntries;
    private static Vector2 _menuPos;
    /// <summary>
    /// Set by DrawMenu during drawing, so BeforeInterface and BeginFrame test the rectangle from
    /// the previous frame.
    /// </summary>
    private static Rectangle _menuRect;
    /// <summary>
    /// Set by OpenMenu so the click that opened a menu neither picks one of its rows nor closes it
    /// in EndFrame.
    /// </summary>
    private static bool _menuOpenedNow;
    /// <summary>
    /// Set when a button focuses a field this frame, so EndFrame does not drop that focus because
    /// the same click hit no field.
    /// </summary>
    private static bool _focusSetNow;
    /// <summary>
    /// Id of an action waiting for a second click ("delpl" for a playlist, "del:" plus a song key
    /// for the library); EndFrame forgets it once Main.timeForVisualEffects passes _confirmUntil.
    /// </summary>
    private static string _confirm;
    private static double _confirmUntil;

    /// <summary>
    /// Id of the control under the mouse this frame, reset in BeginFrame. It keeps row clicks from
    /// firing under icons, blocks window dragging from controls, and drives the hover tick sound.
    /// </summary>
    internal static string HoveredControl;
    private static string _lastHover;
    /// <summary>
    /// Tooltip text for this frame, shown through Main.instance.MouseText after translation in
    /// EndFrame.
    /// </summary>
    internal static string PendingTooltip;
    /// <summary>
    /// The mouse point every control in this class tests. DrawSurface sets it to the real mouse for
    /// the owning layer and to _offscreen for all others, so only one window reacts.
    /// </summary>
    internal static Point MousePoint;
    /// <summary>
    /// A fresh left press this frame; any handler that acts on it sets it back to false so controls
    /// drawn later in the same frame ignore it.
    /// </summary>
    internal static bool Clicked;
    private static bool _rightClick;
    /// <summary>
    /// Active drags; while any is set, Dragging is true and BeforeInterface gives the mouse to
    /// _dragLayer even when the pointer leaves that window.
    /// </summary>
    private static bool _dragWin, _dragSeek, _dragVolume;
    internal static bool DraggingMini;
    /// <summary>
    /// Id of the seekbar being dragged, since the player bar and the mini player each draw one with
    /// the same shared drag flag.
    /// </summary>
    private static string _seekOwner;
    private static Vector2 _dragOffset;
    internal static readonly object InputMarker = new();

    /// <summary>
    /// The window and mini rectangles in UI space (for CoversUiPoint and drawing) and in screen
    /// space (for OwnerAt, which tests raw mouse coordinates).
    /// </summary>
    private static Rectangle _winRect;
    internal static Rectangle MiniRect;
    private static Rectangle _winScreen;
    internal static Rectangle MiniScreenRect;

    /// <summary>
    /// Wheel movement taken from the game in Update for the scroll lists to read; EndFrame sets it
    /// back to 0 and BeginFrame does so while the save picker is open.
    /// </summary>
    internal static int WheelDelta;
    /// <summary>
    /// The game's four mouse button flags as they were before BeforeInterface cleared them;
    /// _stashed says the copies are live and RestoreMouse writes them back.
    /// </summary>
    private static bool _stashed;
    private static bool _stLeft, _stLeftRelease, _stRight, _stRightRelease;

    private const string LayerWindow = "win";
    private const string LayerMini = "mini";
    private const string LayerPanel = "panel";
    /// <summary>The drawing order of the floating windows, back to front; extra floating surfaces join it when added.
    private static readonly List<string> _zOrder = new() { LayerPanel, LayerMini, LayerWindow };
    private static readonly List<FloatingSurface> _surfaces = new();
    /// <summary>
    /// A point far outside any window, given as MousePoint to layers that do not own the mouse so
    /// every Contains test fails.
    /// </summary>
    private static readonly Point _offscreen = new(-100000, -100000);
    /// <summary>The clip rectangle while a scroll list is drawing (screen space).
    internal static Rectangle ClipRect;
    /// <summary>
    /// True between BeginClip and EndClip; MouseIn and Visible then also test ClipRect.
    /// </summary>
    internal static bool Clipping;

    /// <summary>
    /// Header entries draw as a title with a rule under them and cannot be clicked; an entry's
    /// Action runs after the menu has closed.
    /// </summary>
    internal sealed class MenuEntry { public string Label; public Action Action; public bool Header; }

    /// <summary>Another floating surface: who it is, whether it shows, where it lives, and how it draws.
    internal sealed class FloatingSurface
    {
        /// <summary>
        /// Layer is the surface's id in _zOrder and in SurfaceFor, which returns the first surface
        /// with a matching name.
        /// </summary>
        public string Layer;
        public Func<bool> Shown;
        public Func<Rectangle> ScreenRect;
        public Action<SpriteBatch, int, int> Draw;
    }

    /// <summary>
    /// Calls every registered Shown delegate each time it is read.
    /// </summary>
    private static bool AnySurfaceShown
    {
        get
        {
            foreach (FloatingSurface surface in _surfaces)
                if (surface.Shown()) return true;
            return false;
        }
    }

    /// <summary>Whether a UI point is on the music window or the mini player.
    internal static bool CoversUiPoint(Point point)
        => _winRect.Contains(point) || MiniRect.Contains(point);

    /// <summary>
    /// Appends the layer to the end of _zOrder, so a newly registered surface starts in front of
    /// everything.
    /// </summary>
    internal static void AddSurface(FloatingSurface surface)
    {
        _surfaces.Add(surface);
        _zOrder.Add(surface.Layer);
    }

    /// <summary>
    /// Linear lookup by layer name; returns null for the three built-in layers and for a null
    /// layer, so "SurfaceFor(x) != null" is used as "x is a registered extra surface".
    /// </summary>
    private static FloatingSurface SurfaceFor(string layer)
    {
        foreach (FloatingSurface surface in _surfaces)
            if (surface.Layer == layer) return surface;
        return null;
    }

    /// <summary>Brings a window to the front in the z-order.
    internal static void BringSurfaceToFront(string layer) => BringToFront(layer);

    /// <summary>
    /// Mouse state exposed to external surfaces; RightDown reads the stashed right button while
    /// BeforeInterface has hidden it from the game.
    /// </summary>
    internal static bool MouseDown => _mouseDown;
    internal static bool RightClicked => _rightClick;
    internal static bool RightDown => _stashed ? _stRight : Main.mouseRight;

    /// <summary>
    /// Lets an external surface start a drag from inside its Draw callback, where _layer is that
    /// surface's layer, so BeforeInterface keeps routing the mouse to it. The click is consumed,
    /// and BeginFrame ends the drag once the left button is up.
    /// </summary>
    internal static void StartSurfaceDrag()
    {
        SurfaceDragging = true;
        _dragLayer = _layer;
        Clicked = false;
        Main.mouseLeftRelease = false;
    }

    /// <summary>
    /// Clears focus and any open menu, so no text field or menu survives the window closing or
    /// reopening.
    /// </summary>
    public static void ToggleWindow()
    {
        WindowOpen = !WindowOpen;
        FocusedField = null;
        MenuEntries = null;
        if (WindowOpen) BringToFront(LayerWindow);
        Terraria.Audio.SoundEngine.PlaySound(WindowOpen ? SoundID.MenuOpen : SoundID.MenuClose);
    }

    /// <summary>
    /// Saves right away, so the choice persists even if nothing else saves later.
    /// </summary>
    public static void ToggleMini()
    {
        MiniVisible = !MiniVisible;
        if (MiniVisible) BringToFront(LayerMini);
        MusicPlayer.Save();
        MusicPlayer.Say("Mini player " + (MiniVisible ? "on: it shows while a song plays (drag it anywhere)." : "off (.miniplayer brings it back)."));
    }

    public static void OnSongStarted()
    {
    }

    /// <summary>
    /// The mini player is drawn only when the preference is on, the player is enabled, and a song
    /// is loaded or loading.
    /// </summary>
    private static bool MiniShown => MiniVisible && MusicPlayer.Enabled && (MusicPlayer.HasSong || MusicPlayer.Loading);

    /// <summary>Each update: the hotkeys, and the mouse wheel over one of our windows scrolls it instead of the game.
    public static void Update()
    {
        HandleHotkeys();
        Point raw = new(PlayerInput.MouseX, PlayerInput.MouseY);
        // The save picker is modal, so nothing of ours owns the point while it is open.
        string owner = PlayerFileDropDialog.IsOpen ? null : OwnerAt(raw);
        if (owner != null && owner != LayerPanel && PlayerInput.ScrollWheelDelta != 0)
        {
            WheelDelta += PlayerInput.ScrollWheelDelta;
            PlayerInput.ScrollWheelDelta = 0;
            PlayerInput.ScrollWheelDeltaForUI = 0;
        }
    }

    public static void LoadSettings(Preferences config)
    {
        MiniVisible = config.Get("MiniPlayer", true);
        MiniCollapsed = config.Get("MiniPlayerCollapsed", false);
        MiniPosition = LoadPosition(config, "MiniPlayerX", "MiniPlayerY");
        _winPos = LoadPosition(config, "WindowX", "WindowY");
    }

    /// <summary>
    /// Any negative stored coordinate means no position: a saved -1 comes back as NaN, and the next
    /// draw centers the window.
    /// </summary>
    private static Vector2 LoadPosition(Preferences config, string x, string y)
    {
        Vector2 at = new(config.Get(x, -1f), config.Get(y, -1f));
        return at.X >= 0f && at.Y >= 0f ? at : new Vector2(float.NaN, float.NaN);
    }

    /// <summary>
    /// NaN positions are written as -1 so LoadPosition can turn them back into NaN.
    /// </summary>
    public static void SaveSettings(Preferences config)
    {
        config.Put("MiniPlayer", MiniVisible);
        config.Put("MiniPlayerCollapsed", MiniCollapsed);
        config.Put("MiniPlayerX", float.IsNaN(MiniPosition.X) ? -1f : MiniPosition.X);
        config.Put("MiniPlayerY", float.IsNaN(MiniPosition.Y) ? -1f : MiniPosition.Y);
        config.Put("WindowX", float.IsNaN(_winPos.X) ? -1f : _winPos.X);
        config.Put("WindowY", float.IsNaN(_winPos.Y) ? -1f : _winPos.Y);
    }

    /// <summary>Whether any drag is going on (here or on another floating surface).
    private static bool Dragging => _dragWin || DraggingMini || _dragSeek || _dragVolume || SurfaceDragging;
    internal static bool SurfaceDragging;
    /// <summary>
    /// Layer that owns the mouse this frame, chosen in BeforeInterface: the drag layer during a
    /// drag, otherwise the frontmost layer under the mouse.
    /// </summary>
    private static string _owner;
    /// <summary>
    /// Layer currently being drawn; null while the menu draws, and copied into _dragLayer when a
    /// drag starts.
    /// </summary>
    private static string _layer;
    private static string _dragLayer;
    /// <summary>
    /// Panel visibility on the previous frame, used to detect the panel opening and bring it to the
    /// front.
    /// </summary>
    private static bool _panelWasOpen;
    /// <summary>
    /// BeginFrame is called from both DrawBehindPanel and Draw; _frameBegun makes it do its work
    /// once per frame, and _frameActive caches the answer for the second call.
    /// </summary>
    private static bool _frameBegun, _frameActive;
    private static Point _realMouse;
    private static bool _mouseDown;
    /// <summary>
    /// Whether any click existed at frame start, before handlers consumed Clicked or the right
    /// click; EndFrame uses it to decide whether to swallow the click's release flags.
    /// </summary>
    private static bool _clickedRaw;
    /// <summary>
    /// Whether a menu was open at frame start and the mouse was inside it, so EndFrame can close
    /// only a menu that a click outside dismissed.
    /// </summary>
    private static bool _menuWasOpen, _menuClickInside;
    /// <summary>
    /// Screen size in UI units (pixels divided by Main.UIScale), used for layout and clamping.
    /// </summary>
    private static int _screenW, _screenH;

    // ----- everything floating keeps a z-order, and whatever the player clicks comes to the front,
    // so the windows never trade places
    private static bool PanelVisible => !Main.gameMenu && InputState.TildeTerminal && MenuState.UiRework && MenuState.CustomUI2 != null && MenuState.CustomUI2.CurrentState != null;

    /// <summary>Is the floating panel (like the hub) showing at a raw screen point.
    private static bool PanelContains(Point raw)
    {
        if (!PanelVisible) return false;
        if (Hub.ClientHub.TakesPanel) return Hub.ClientHub.ScreenRect.Contains(raw);
        try
        {
            UIState state = MenuState.CustomUI2.CurrentState;
            UIElement at = state.GetElementAt(new Vector2(raw.X, raw.Y) / Main.UIScale);
            return at != null && at != state;
        }
        catch { return false; }
    }

    /// <summary>
    /// Walks the z-order from front to back and returns the first layer whose visible area holds
    /// the raw point. Built-in layers are tested by name, extra layers through SurfaceFor, and null
    /// means none of ours.
    /// </summary>
    private static string OwnerAt(Point raw)
    {
        for (int i = _zOrder.Count - 1; i >= 0; i--)
        {
            string layer = _zOrder[i];
            if (layer == LayerWindow && WindowOpen && _winScreen.Contains(raw)) return layer;
            if (layer == LayerMini && MiniShown && MiniScreenRect.Contains(raw)) return layer;
            if (layer == LayerPanel && PanelContains(raw)) return layer;

            FloatingSurface surface = SurfaceFor(layer);
            if (surface?.Shown() == true && surface.ScreenRect().Contains(raw)) return layer;
        }
        return null;
    }

    /// <summary>
    /// Moves an existing layer to the end (the front); unknown layers are ignored. For example,
    /// [panel, mini, win] with mini brought forward becomes [panel, win, mini].
    /// </summary>
    private static void BringToFront(string layer)
    {
        if (_zOrder.Remove(layer)) _zOrder.Add(layer);
    }

    /// <summary>Whether the music windows (their menu, a drag, or the window under the mouse) hold the mouse right now.
    public static bool MouseOwnedByMusic
        => !PlayerFileDropDialog.IsOpen && (WindowOpen || MiniShown || AnySurfaceShown)
        && (MenuEntries != null || Dragging || _owner == LayerWindow || _owner == LayerMini || SurfaceFor(_owner) != null);

    /// <summary>
    /// Runs before the rest of the interface draws: while our windows own the mouse, the buttons are hidden
    /// from it, so nothing behind them acts on a click.
    /// </summary>
    public static void BeforeInterface()
    {
        // A new frame starts with nothing stashed and BeginFrame not yet run.
        _stashed = false;
        _frameBegun = false;
        // A window that appears takes the front, so the panel never opens behind one.
        bool panel = PanelVisible;
        if (panel && !_panelWasOpen) BringToFront(LayerPanel);
        _panelWasOpen = panel;

        // The save picker is a modal: nothing underneath owns the mouse while it is open
        if (PlayerFileDropDialog.IsOpen)
        {
            _owner = null;
            return;
        }

        Point raw = new(PlayerInput.MouseX, PlayerInput.MouseY);
        // During a drag the drag layer keeps the mouse even after the pointer leaves it, and a
        // slider dragged in the panel keeps the panel as owner the same way.
        if (Dragging) _owner = _dragLayer;
        else if (panel && MenuState.DraggingCustomUISlider) _owner = LayerPanel;
        else _owner = OwnerAt(raw);

        // What a click landed on comes to the front, so windows never trade places
        bool clicked = (Main.mouseLeft && Main.mouseLeftRelease) || (Main.mouseRight && Main.mouseRightRelease);
        // A click inside the open menu does not reorder windows; this uses last frame's _menuRect.
        bool menu = MenuEntries != null && ToScreen(_menuRect).Contains(raw);
        if (clicked && !Dragging && _owner != null && !menu) BringToFront(_owner);

        // When neither a menu, a drag nor one of our windows holds the mouse, the game keeps its
        // buttons; a panel owner also returns here because the panel handles its own input.
        if (MenuEntries == null && !Dragging && _owner != LayerWindow && _owner != LayerMini && SurfaceFor(_owner) == null) return;

        // Copies the buttons, then clears them so the rest of the interface sees no click; setting
        // mouseInterface keeps the player from using the held item.
        _stashed = true;
        _stLeft = Main.mouseLeft; _stLeftRelease = Main.mouseLeftRelease;
        _stRight = Main.mouseRight; _stRightRelease = Main.mouseRightRelease;
        Main.mouseLeft = false; Main.mouseLeftRelease = false;
        Main.mouseRight = false; Main.mouseRightRelease = false;
        if (Main.LocalPlayer != null) Main.LocalPlayer.mouseInterface = true;
    }

    // ---------- helpers

    internal static Rectangle ToScreen(Rectangle ui)
    {
        Vector2 a = Vector2.Transform(new Vector2(ui.X, ui.Y), Main.UIScaleMatrix);
        Vector2 b = Vector2.Transform(new Vector2(ui.Right, ui.Bottom), Main.UIScaleMatrix);
        return new Rectangle((int)a.X, (int)a.Y, (int)(b.X - a.X), (int)(b.Y - a.Y));
    }

    /// <summary>
    /// Point sampling on the main menu, linear sampling in game.
    /// </summary>
    private static SamplerState Sampler => Main.gameMenu ? SamplerState.PointClamp : SamplerState.LinearClamp;

    /// <summary>
    /// Switches the spritebatch to clip everything drawn until <see cref="EndClip"/>; interaction is gated by the clip too.
    internal static void BeginClip(SpriteBatch sb, Rectangle area)
    {
        Rectangle scissor = ToScreen(area);
        Rectangle viewport = sb.GraphicsDevice.Viewport.Bounds;
        // The scissor has to stay inside the viewport, so the part off the viewport is cut off the rectangle.
        Rectangle safe = Rectangle.Intersect(scissor, viewport);
        // A scissor fully off the viewport becomes a 1x1 rectangle at the corner, so almost
        // nothing drawn in the clip shows.
        if (safe.Width <= 0 || safe.Height <= 0) safe = new Rectangle(0, 0, 1, 1);

        sb.End();
        sb.GraphicsDevice.ScissorRectangle = safe;
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Sampler, DepthStencilState.None,
            new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true }, null, Main.UIScaleMatrix);
        // ClipRect stays in UI space because MouseIn compares it with MousePoint, which is in UI
        // space too.
        ClipRect = area;
        Clipping = true;
    }

    /// <summary>
    /// Restores a full-viewport scissor and the default rasterizer, and turns the clip tests in
    /// MouseIn and Visible off.
    /// </summary>
    internal static void EndClip(SpriteBatch sb)
    {
        sb.End();
        sb.GraphicsDevice.ScissorRectangle = sb.GraphicsDevice.Viewport.Bounds;
        sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Sampler, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
        Clipping = false;
    }

    /// <summary>
    /// A control counts as hovered only if the point is inside it, inside the active clip, and not
    /// under an open menu.
    /// </summary>
    internal static bool MouseIn(Rectangle r)
    {
        if (!r.Contains(MousePoint)) return false;
        if (Clipping && !ClipRect.Contains(MousePoint)) return false;
        if (MenuEntries != null && _menuRect.Contains(MousePoint)) return false;
        return true;
    }

    /// <summary>
    /// Only vertical overlap is tested, since the lists scroll vertically; with no clip every
    /// rectangle is visible.
    /// </summary>
    internal static bool Visible(Rectangle r) => !Clipping || (r.Bottom > ClipRect.Top && r.Top < ClipRect.Bottom);

    // ---------- frame

    // Draws the windows that sit behind the floating panel.
    public static void DrawBehindPanel(SpriteBatch sb)
    {
        if (!PanelVisible || !BeginFrame()) return;
        for (int i = _zOrder.IndexOf(LayerPanel), j = 0; j < i; j++) DrawSurface(sb, _zOrder[j]);
    }

    // Draws the windows above the panel (all of them when no panel shows), then the menu
    public static void Draw(SpriteBatch sb)
    {
        DrawToast(sb);
        if (!BeginFrame())
        {
            RestoreMouse();
            _frameBegun = false;
            return;
        }

        // With the panel visible, only the layers after it are drawn here, since DrawBehindPanel
        // drew the ones before; with no panel every layer is drawn and the panel entry skipped.
        for (int i = PanelVisible ? _zOrder.IndexOf(LayerPanel) + 1 : 0; i < _zOrder.Count; i++)
            if (_zOrder[i] != LayerPanel) DrawSurface(sb, _zOrder[i]);

        // The menu always shows above every other window
        _layer = null;
        MousePoint = _realMouse;
        if (MenuEntries != null) DrawMenu(sb, _screenW, _screenH);
        EndFrame();
    }

    /// <summary>
    /// Runs once per frame and caches its result. Rectangles of hidden windows are emptied so
    /// OwnerAt and CoversUiPoint ignore them, and with nothing open every drag, the menu and focus
    /// are dropped.
    /// </summary>
    private static bool BeginFrame()
    {
        if (_frameBegun) return _frameActive;
        _frameBegun = true;

        bool mini = MiniShown;
        if (!WindowOpen) { _winScreen = Rectangle.Empty; _winRect = Rectangle.Empty; }
        if (!mini) { MiniScreenRect = Rectangle.Empty; MiniRect = Rectangle.Empty; }

        if (!WindowOpen && !mini && !AnySurfaceShown)
        {
            // Nothing of ours left open: stop holding anything
            SurfaceDragging = false;
            MenuEntries = null;
            FocusedField = null;
            _dragWin = DraggingMini = _dragSeek = _dragVolume = false;
            _frameActive = false;
            return false;
        }

        _realMouse = new Point(Main.mouseX, Main.mouseY);

        // The buttons as they were before BeforeInterface hid them from the rest of the interface
        bool left = _stashed ? _stLeft : Main.mouseLeft;
        bool leftRelease = _stashed ? _stLeftRelease : Main.mouseLeftRelease;
        bool right = _stashed ? _stRight : Main.mouseRight;
        bool rightRelease = _stashed ? _stRightRelease : Main.mouseRightRelease;

        _mouseDown = left;
        // Any external surface drag ends as soon as the left button is up.
        if (!left) SurfaceDragging = false;
        // The button is down now and was up before, so a held button gives one Clicked frame, not
        // one per frame.
        Clicked = left && leftRelease;
        _rightClick = right && rightRelease;

        // The save picker dialog owns the mouse while it is open
        if (PlayerFileDropDialog.IsOpen) { Clicked = false; _rightClick = false; WheelDelta = 0; }

        // Taken after the save picker check, so clicks swallowed by the picker do not count here.
        _clickedRaw = Clicked || _rightClick;
        HoveredControl = null;
        PendingTooltip = null;
        _menuOpenedNow = false;
        _focusSetNow = false;
        _screenW = (int)(Main.instance.GraphicsDevice.Viewport.Width / Main.UIScale);
        _screenH = (int)(Main.instance.GraphicsDevice.Viewport.Height / Main.UIScale);
        _menuWasOpen = MenuEntries != null;
        _menuClickInside = _menuWasOpen && _menuRect.Contains(_realMouse);
        _frameActive = true;
        return true;
    }

    /// <summary>
    /// Only the owning layer receives the real mouse; the mini player and big window are drawn
    /// here, other layers through their own Draw callback.
    /// </summary>
    private static void DrawSurface(SpriteBatch sb, string layer)
    {
        _layer = layer;
        MousePoint = _owner == layer ? _realMouse : _offscreen;

        if (layer == LayerMini && MiniShown) { MiniPlayer.DrawMini(sb, _screenW, _screenH); return; }
        if (layer == LayerWindow && WindowOpen) { DrawWindow(sb, _screenW, _screenH); return; }
        FloatingSurface surface = SurfaceFor(layer);
        if (surface?.Shown() == true) surface.Draw(sb, _screenW, _screenH);
    }

    /// <summary>
    /// Writes the saved buttons back only if BeforeInterface stashed them, so running twice is
    /// harmless.
    /// </summary>
    private static void RestoreMouse()
    {
        if (!_stashed) return;
        Main.mouseLeft = _stLeft; Main.mouseLeftRelease = _stLeftRelease;
        Main.mouseRight = _stRight; Main.mouseRightRelease = _stRightRelease;
        _stashed = false;
    }

    private static void EndFrame()
    {
        // A click outside the open menu closes it
        if (_menuWasOpen && (Clicked || _rightClick) && !_menuClickInside && MenuEntries != null && !_menuOpenedNow) MenuEntries = null;

        // the interface is ours while the player is on any of our windows
        bool music = _owner == LayerWindow || _owner == LayerMini || SurfaceFor(_owner) != null ||
                     (MenuEntries != null && _menuRect.Contains(_realMouse));
        if (music && Main.LocalPlayer != null) Main.LocalPlayer.mouseInterface = true;

        // a click that hit no field closes the text box
        if (Clicked && FocusedField != null && !_focusSetNow)
        {
            // A click that hit a control other than a text field takes focus away from the field.
            if (HoveredControl == null || !HoveredControl.StartsWith("field:")) FocusedField = null;
        }

        // Plays a tick when the hover moves to a new button; fields and list rows stay silent.
        if (HoveredControl != null && HoveredControl != _lastHover && !HoveredControl.StartsWith("field:") && !HoveredControl.StartsWith("row:"))
            Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuTick);
        _lastHover = HoveredControl;

        // the game must not also pick up or use the item under a click on our windows
        bool restored = _stashed;
        RestoreMouse();
        if (_clickedRaw && (music || restored))
        {
            Main.mouseLeftRelease = false;
            Main.mouseRightRelease = false;
        }

        // Tooltip text is translated as a whole just before drawing.
        if (PendingTooltip != null) Main.instance.MouseText(L10n.T(PendingTooltip));

        WheelDelta = 0;
        // A pending double-click confirmation lapses once its deadline passes.
        if (_confirm != null && Main.timeForVisualEffects > _confirmUntil) _confirm = null;
        _frameBegun = false;
    }

    // ---------- toast

    private static string _toast;
    /// <summary>
    /// Expiry in Main.timeForVisualEffects ticks; Toast sets it to 110 ticks after the call.
    /// </summary>
    private static double _toastUntil;

    private static void Toast(string text)
    {
        _toast = text;
        _toastUntil = Main.timeForVisualEffects + 110;
    }

    /// <summary>
    /// Fades during the last 20 ticks: alpha is min(1, left / 20), so 10 ticks left gives 0.5. The
    /// box is centered horizontally at y = 84 in UI units and is the text width plus 56 wide,
    /// leaving room for the icon.
    /// </summary>
    private static void DrawToast(SpriteBatch sb)
    {
        if (_toast == null) return;
        double left = _toastUntil - Main.timeForVisualEffects;
        if (left <= 0) { _toast = null; return; }
        float alpha = (float)Math.Min(1, left / 20.0);
        int screenW = (int)(Main.instance.GraphicsDevice.Viewport.Width / Main.UIScale);
        float width = MusicDrawing.Measure(_toast, 0.85f);
        var box = new Rectangle((int)((screenW - width - 56) / 2), 84, (int)width + 56, 36);
        MusicDrawing.Box(sb, box, BackColor * 0.95f * alpha);
        MusicDrawing.Icon(sb, MusicDrawing.Tex("Images/UI/CharCreation/Voice"), null, new Rectangle(box.X + 10, box.Y + 6, 20, 24), Color.White * alpha, 2f);
        MusicDrawing.Text(sb, _toast, box.X + 38, box.Y + 9, Color.White * alpha, 0.85f);
    }

    // ---------- hotkeys

    public static readonly List<string> HotkeyTriggers = new()
    {
        "Music Player", "Mini Player", "Play/Pause Music", "Stop Music", "Next Song", "Previous Song",
        "Music Volume Up", "Music Volume Down", "Music Shuffle", "Music Repeat", "Favorite Song"
    };

    /// <summary>
    /// Hotkeys are ignored without window focus, while typing, chatting, editing a sign or chest,
    /// rebinding keys, or inside a fancy UI on the main menu.
    /// </summary>
    private static void HandleHotkeys()
    {
        if (!Main.hasFocus || PlayerInput.WritingText || Main.drawingPlayerChat || Main.editSign || Main.editChest || PlayerInput.CurrentlyRebinding || (Main.inFancyUI && Main.gameMenu)) return;

        var triggers = PlayerInput.Triggers.JustPressed;
        if (triggers.KeyStatusHandler("Music Player")) ToggleWindow();
        if (triggers.KeyStatusHandler("Mini Player")) ToggleMini();
        if (triggers.KeyStatusHandler("Play/Pause Music"))
        {
            // Shows a toast only when a song was already loaded; otherwise TogglePlay starts
            // something new and reports it itself.
            bool wasPlaying = MusicPlayer.HasSong;
            TogglePlay();
            if (wasPlaying) Toast(MusicPlayer.IsPaused ? "Paused" : "Playing");
        }
        if (triggers.KeyStatusHandler("Stop Music") && MusicPlayer.HasSong) { MusicPlayer.Stop(true); Toast("Stopped"); }
        if (triggers.KeyStatusHandler("Next Song")) { MusicPlayer.Skip(1); Toast("Next song"); }
        if (triggers.KeyStatusHandler("Previous Song")) { MusicPlayer.Previous(); Toast("Previous song"); }
        if (triggers.KeyStatusHandler("Music Volume Up") || triggers.KeyStatusHandler("Music Volume Down"))
        {
            // Up wins when both keys are pressed. The result snaps to 5% steps: 0.43 + 0.05 =
            // 0.48, times 20 is 9.6, which rounds to 10, giving 0.5; the value is then clamped to
            // 0..1.
            float step = triggers.KeyStatusHandler("Music Volume Up") ? 0.05f : -0.05f;
            MusicPlayer.SetVolume(MathHelper.Clamp((float)Math.Round((MusicPlayer.Volume + step) * 20f) / 20f, 0f, 1f));
            MusicPlayer.Save();
            Toast("Volume " + (int)Math.Round(MusicPlayer.Volume * 100f) + "%");
        }
        if (triggers.KeyStatusHandler("Music Shuffle")) { MusicPlayer.ToggleShuffle(); Toast("Shuffle " + (MusicPlayer.Shuffle ? "on" : "off")); }
        if (triggers.KeyStatusHandler("Music Repeat")) { MusicPlayer.CycleLoop(); Toast("Repeat: " + (MusicPlayer.Loop == MusicPlayer.LoopMode.Off ? "off" : MusicPlayer.Loop == MusicPlayer.LoopMode.Song ? "this song" : "the whole queue")); }
        // Flips favorite on the current song only when a current key exists.
        if (triggers.KeyStatusHandler("Favorite Song") && MusicPlayer.CurrentKey != null)
        {
            string key = MusicPlayer.CurrentKey;
            bool favorite = !MusicLibrary.IsFavorite(key);
            MusicLibrary.SetFavorite(key, favorite);
            Toast(favorite ? "Added to favorites" : "Removed from favorites");
        }
    }

    /// <summary>
    /// The position is written back through the ref, so a window pushed in by a smaller screen
    /// stays there. For example, on an 800-wide screen an 860-wide window gets a maximum X of
    /// max(0, -60) = 0. NaN positions take the fallback first.
    /// </summary>
    internal static Rectangle ClampToScreen(ref Vector2 pos, int w, int h, int screenW, int screenH, Vector2 fallback)
    {
        if (float.IsNaN(pos.X) || float.IsNaN(pos.Y)) pos = fallback;
        pos.X = MathHelper.Clamp(pos.X, 0, Math.Max(0, screenW - w));
        pos.Y = MathHelper.Clamp(pos.Y, 0, Math.Max(0, screenH - h));
        return new Rectangle((int)pos.X, (int)pos.Y, w, h);
    }

    /// <summary>
    /// While dragging, the position follows the mouse minus the grab offset, kept at or above zero;
    /// ClampToScreen handles the right and bottom edges on the next draw. A drag starts only on a
    /// fresh click on the handle where no control is hovered and no menu covers it, and saves when
    /// the button is released.
    /// </summary>
    internal static void HandleDrag(ref bool dragging, ref Vector2 pos, Rectangle handle, string blockedBy)
    {
        if (dragging)
        {
            if (!_mouseDown) { dragging = false; MusicPlayer.Save(); return; }
            pos = Vector2.Max(Vector2.Zero, new Vector2(MousePoint.X, MousePoint.Y) - _dragOffset);
        }
        else if (Clicked && handle.Contains(MousePoint) && HoveredControl == null &&
                 (MenuEntries == null || !_menuRect.Contains(MousePoint)))
        {
            dragging = true;
            // The drag layer keeps the mouse in BeforeInterface until the button is released.
            _dragLayer = _layer;
            _dragOffset = new Vector2(MousePoint.X, MousePoint.Y) - pos;
            Clicked = false;
            // Consumes the click so controls drawn later and the game ignore it.
            Main.mouseLeftRelease = false;
        }
    }

    /// <summary>
    /// Tries in order: pause or resume a loaded song, start the queue from its first entry, then
    /// play favorites or, with none, the whole library. With shuffle on the start is a random
    /// index, otherwise 0.
    /// </summary>
    internal static void TogglePlay()
    {
        if (MusicPlayer.HasSong) { MusicPlayer.TogglePause(); return; }
        if (MusicPlayer.QueueSnapshot().Count > 0) { MusicPlayer.JumpTo(0); return; }

        var favorites = FavoriteSongs();
        List<MusicLibrary.Song> all = favorites.Count > 0 ? favorites : LibrarySongs("");
        if (all.Count > 0)
            MusicPlayer.PlayList(all.Select(MusicPlayer.TrackFor).ToList(), MusicPlayer.Shuffle ? Main.rand.Next(all.Count) : 0, favorites.Count > 0 ? "your favorites" : "your library");
        else
            MusicPlayer.Say("Nothing to play yet: search a song (Search tab) or use .play <song>.");
    }

    // ---------- transport row

    /// <summary>Draws shuffle/previous/play/next/repeat and the favorite heart; returns the x after the row.
    internal static int Controls(SpriteBatch sb, string id, int x, int y, int size, string key, bool small)
    {
        int gap = small ? 4 : 6;
        var playPause = MusicDrawing.Tex("Images/UI/IconPlayPause");

        if (MusicDrawing.IconButton(sb, id + ":shuffle", new Rectangle(x, y, size, size), MusicDrawing.Tex("Images/UI/CharCreation/Randomize"), null,
                "Shuffle: " + (MusicPlayer.Shuffle ? "on" : "off"), MusicPlayer.Shuffle)) MusicPlayer.ToggleShuffle();
        x += size + gap;

        if (MusicDrawing.IconButton(sb, id + ":prev", new Rectangle(x, y, size, size), MusicDrawing.Tex("Images/UI/IconPrev"), null,
                "Previous (restarts the song after its first seconds)")) MusicPlayer.Previous();
        x += size + gap;

        // In the large layout the play button is 8 larger and shifted up 4, so it stays centered
        // on the row.
        int playSize = small ? size : size + 8;
        if (MusicDrawing.IconButton(sb, id + ":play", new Rectangle(x, y - (playSize - size) / 2, playSize, playSize), playPause,
                new Rectangle(0, MusicPlayer.IsPlaying ? 16 : 0, 16, 16), MusicPlayer.IsPlaying ? "Pause" : "Play", MusicPlayer.IsPlaying)) TogglePlay();
        x += playSize + gap;

        if (MusicDrawing.IconButton(sb, id + ":next", new Rectangle(x, y, size, size), MusicDrawing.Tex("Images/UI/IconNext"), null,
                "Next", enabled: MusicPlayer.HasSong || MusicPlayer.QueueCount > 0)) MusicPlayer.Skip(1);
        x += size + gap;

        string repeat = MusicPlayer.Loop == MusicPlayer.LoopMode.Off ? "off" : MusicPlayer.Loop == MusicPlayer.LoopMode.Song ? "this song" : "the whole queue";
        var repeatRect = new Rectangle(x, y, size, size);
        if (MusicDrawing.IconButton(sb, id + ":repeat", repeatRect, MusicDrawing.Tex("Images/UI/IconReset"), null, "Repeat: " + repeat, MusicPlayer.Loop != MusicPlayer.LoopMode.Off))
            MusicPlayer.CycleLoop();
        // A small "1" on the repeat icon marks single-song repeat.
        if (MusicPlayer.Loop == MusicPlayer.LoopMode.Song)
            MusicDrawing.Text(sb, "1", repeatRect.Right - 9, repeatRect.Bottom - 15, AccentColor, 0.6f);
        x += size + gap;

        if (key != null)
        {
            bool favorite = MusicLibrary.IsFavorite(key);
            if (MusicDrawing.BareIcon(sb, id + ":heart", new Rectangle(x + 2, y + (size - 20) / 2, 20, 20), TextureAssets.Heart.Value, null,
                    favorite ? "Remove from favorites" : "Add to favorites", favorite ? Color.White : new Color(70, 70, 90)))
            {
                MusicLibrary.SetFavorite(key, !favorite);
                Terraria.Audio.SoundEngine.PlaySound(favorite ? SoundID.MenuClose : SoundID.MenuOpen);
            }
            x += 26;
        }
        return x;
    }

    /// <summary>Draws the seekable progress bar with times on each side; hovering shows where a click seeks.
    internal static void Seekbar(SpriteBatch sb, string id, Rectangle bar, bool showTimes)
    {
        var length = MusicPlayer.Length;
        float fraction = length.TotalSeconds > 0 ? (float)(MusicPlayer.Position.TotalSeconds / length.TotalSeconds) : 0f;
        bool hit = MouseIn(new Rectangle(bar.X, bar.Y - 5, bar.Width, bar.Height + 10)) && MusicPlayer.HasSong;
        if (hit)
            MusicDrawing.Hover(id + ":seek", MusicPlayer.FormatTime(TimeSpan.FromSeconds(length.TotalSeconds * MathHelper.Clamp((MousePoint.X - bar.X) / (float)bar.Width, 0f, 1f))));
        if (hit && Clicked)
        {
            _dragSeek = true;
            _dragLayer = _layer;
            // The id keeps the other seekbar drawn in the same frame from following this drag.
            _seekOwner = id;
            Clicked = false;
        }
        if (_dragSeek && _seekOwner == id)
        {
            fraction = MathHelper.Clamp((MousePoint.X - bar.X) / (float)bar.Width, 0f, 1f);
            if (!_mouseDown) { _dragSeek = false; MusicPlayer.SeekTo(TimeSpan.FromSeconds(length.TotalSeconds * fraction)); }
        }
        MusicDrawing.ProgressBar(sb, bar, fraction, _pink, hit);
        if (showTimes)
        {
            string now = MusicPlayer.FormatTime(MusicPlayer.Position), total = MusicPlayer.FormatTime(length);
            MusicDrawing.Text(sb, now, bar.X - MusicDrawing.Measure(now, 0.65f) - 8, bar.Y - 7, MutedColor, 0.65f);
            MusicDrawing.Text(sb, total, bar.Right + 8, bar.Y - 7, MutedColor, 0.65f);
        }
    }

    /// <summary>
    /// Unlike the seekbar, volume changes continuously while dragging and is saved only when the
    /// button is released.
    /// </summary>
    private static void VolumeSlider(SpriteBatch sb, Rectangle r)
    {
        MusicDrawing.Icon(sb, MusicDrawing.Tex("Images/UI/CharCreation/Voice"), null, new Rectangle(r.X, r.Y - 4, 18, 22), Color.White, 2f);
        var bar = new Rectangle(r.X + 24, r.Y + 5, r.Width - 24, 6);
        bool hit = MouseIn(new Rectangle(bar.X - 4, r.Y - 4, bar.Width + 8, 22));
        if (hit)
        {
            MusicDrawing.Hover("volume", "Volume " + (int)Math.Round(MusicPlayer.Volume * 100) + "%  (.volume 0-100)");
            if (Clicked) { _dragVolume = true; _dragLayer = _layer; Clicked = false; }
        }
        if (_dragVolume)
        {
            if (!_mouseDown) { _dragVolume = false; MusicPlayer.Save(); }
            else MusicPlayer.SetVolume(MathHelper.Clamp((MousePoint.X - bar.X) / (float)bar.Width, 0f, 1f));
        }
        MusicDrawing.ProgressBar(sb, bar, MusicPlayer.Volume, new Color(120, 190, 255), hit || _dragVolume);
    }

    // ---------- the big window

    private static void DrawWindow(SpriteBatch sb, int screenW, int screenH)
    {
        // The window is at most 860x560 and keeps 24 pixels free inside the screen; with no saved
        // position it is centered.
        int width = Math.Min(860, screenW - 24), height = Math.Min(560, screenH - 24);
        Rectangle win = ClampToScreen(ref _winPos, width, height, screenW, screenH, new Vector2((screenW - width) / 2, (screenH - height) / 2));
        _winRect = win;
        _winScreen = ToScreen(win);

        MusicDrawing.Box(sb, win, BackColor * 0.97f);

        // Title bar
        var titleBar = new Rectangle(win.X, win.Y, win.Width, 40);
        MusicDrawing.Icon(sb, MusicDrawing.Tex("Images/UI/CharCreation/Voice"), null, new Rectangle(win.X + 12, win.Y + 6, 22, 28), Color.White, 2f);
        Utils.DrawBorderStringBig(sb, L10n.T("Music"), new Vector2(win.X + 42, win.Y + 6), AccentColor, 0.5f);
        MusicDrawing.Text(sb, MiniPlayer.StatusLine(), win.X + 120, win.Y + 13, MutedColor, 0.72f, win.Width - 120 - 110);

        // Closing returns at once so nothing more of the window is drawn or handled this frame.
        if (MusicDrawing.BareIcon(sb, "win:close", new Rectangle(win.Right - 30, win.Y + 11, 18, 19), MusicDrawing.Tex("Images/MapDeath"), null, "Close (.musicui)")) { ToggleWindow(); return; }
        // If the mini player is hidden, it is shown and saved first, so playback controls remain
        // visible once the window closes.
        if (MusicDrawing.BareIcon(sb, "win:mini", new Rectangle(win.Right - 58, win.Y + 10, 20, 20), MusicDrawing.Tex("Images/UI/TexturePackButtons"), new Rectangle(32, 0, 32, 32),
                MiniVisible ? "Hide the window (the mini player keeps playing controls)" : "Show the mini player and hide the window"))
        {
            if (!MiniVisible) { MiniVisible = true; MusicPlayer.Save(); }
            ToggleWindow();
            return;
        }

        // Bottom player bar
        int barHeight = 84;
        Rectangle bar = new(win.X + 8, win.Bottom - barHeight - 8, win.Width - 16, barHeight);
        DrawPlayerBar(sb, bar);

        // Sidebar + content
        Rectangle side = new(win.X + 8, titleBar.Bottom + 2, 196, bar.Y - titleBar.Bottom - 10);
        Rectangle content = new(side.Right + 8, titleBar.Bottom + 2, win.Right - side.Right - 16, side.Height);
        DrawSidebar(sb, side);
        DrawContent(sb, content);

        // Dragging is handled last, so the title bar's buttons have already set HoveredControl and
        // a click on them does not start a drag.
        HandleDrag(ref _dragWin, ref _winPos, titleBar, null);
    }

    private static void DrawPlayerBar(SpriteBatch sb, Rectangle bar)
    {
        MusicDrawing.Box(sb, bar, PanelColor * 0.95f);
        var track = MusicPlayer.Current;

        // Now playing: cover and text on the left
        string coverKey = track?.Id;
        MusicDrawing.Cover(sb, coverKey, new Rectangle(bar.X + 10, bar.Y + 10, 64, 64));
        float left = bar.X + 84;

        int size = 30;
        // Width estimate of the transport row; with size 30 it is 208, and the row is centered 40
        // pixels right of the bar's middle.
        int controlsWidth = 5 * size + 8 + 24 + 26;
        int controlsX = bar.Center.X - controlsWidth / 2 + 40;
        // Room for the title and status text between the cover and the controls, never below 60.
        float textRight = Math.Max(60f, controlsX - left - 16);
        string title = track == null ? (MusicPlayer.Loading ? "Loading..." : "Nothing playing") : (track.Title ?? track.Source);
        MiniPlayer.Marquee(sb, title, new Rectangle((int)left, bar.Y + 10, (int)textRight, 20), Color.White, 0.85f);
        MusicDrawing.Text(sb, MiniPlayer.StatusLine(), left, bar.Y + 33, MutedColor, 0.64f, textRight);

        Controls(sb, "bar", controlsX, bar.Y + 12, size, coverKey, small: false);
        // The volume slider starts 16 past the controls or 140 from the right edge, whichever is
        // further right.
        int volumeX = Math.Max(controlsX + controlsWidth + 16, bar.Right - 140);
        VolumeSlider(sb, new Rectangle(volumeX, bar.Y + 21, bar.Right - 14 - volumeX, 12));

        string now = MusicPlayer.FormatTime(MusicPlayer.Position), total = MusicPlayer.FormatTime(MusicPlayer.Length);
        // Room for a time label on each side of the seekbar; the width of "00:00" is used for
        // both.
        float timeW = MusicDrawing.Measure("00:00", 0.62f) + 6;
        var seek = new Rectangle((int)(left + timeW), bar.Bottom - 16, (int)(bar.Right - 14 - timeW - left - timeW), 6);
        Seekbar(sb, "bar", seek, showTimes: false);
        MusicDrawing.Text(sb, now, left, seek.Y - 6, MutedColor, 0.62f);
        MusicDrawing.Text(sb, total, seek.Right + 6, seek.Y - 6, MutedColor, 0.62f);
    }

    // ---------- left side: sections + playlists

    private static void DrawSidebar(SpriteBatch sb, Rectangle side)
    {
        MusicDrawing.Box(sb, side, PanelDarkColor * 0.9f);
        int y = side.Y + 8, x = side.X + 8, w = side.Width - 16;

        NavItem(sb, View.NowPlaying, null, new Rectangle(x, y, w, 32), "Now Playing", MusicDrawing.Tex("Images/UI/CharCreation/Voice"), null, null);
        y += 36;
        NavItem(sb, View.Queue, null, new Rectangle(x, y, w, 32), "Queue", MusicDrawing.Tex("Images/UI/IconNext"), null, MusicPlayer.QueueCount.ToString());
        y += 36;
        // Loads the music box item texture before TextureAssets.Item is read.
        Main.instance.LoadItem(ItemID.MusicBox);
        NavItem(sb, View.Library, null, new Rectangle(x, y, w, 32), "Library", TextureAssets.Item[ItemID.MusicBox].Value, null, MusicLibrary.Count.ToString());
        y += 36;
        NavItem(sb, View.Favorites, null, new Rectangle(x, y, w, 32), "Favorites", TextureAssets.Heart.Value, null, MusicLibrary.Favorites.Count.ToString());
        y += 36;
        NavItem(sb, View.Search, null, new Rectangle(x, y, w, 32), "Search Music", MusicDrawing.Tex("Images/UI/Cursor_2"), null, null);
        y += 42;

        MusicDrawing.Text(sb, "Playlists", x + 2, y, AccentColor, 0.8f);
        // The button toggles the name field; Main.clrInput empties the typed text so earlier
        // keystrokes do not land in the field.
        if (MusicDrawing.IconButton(sb, "pl:new", new Rectangle(side.Right - 34, y - 3, 24, 24), MusicDrawing.Tex("Images/UI/ButtonFavoriteActive"), null, "New playlist"))
        {
            _creatingPlaylist = !_creatingPlaylist;
            _newPlaylist = "";
            FocusedField = _creatingPlaylist ? "newpl" : null;
            _focusSetNow = true;
            Main.clrInput();
        }
        y += 26;
        if (_creatingPlaylist)
        {
            _newPlaylist = MusicDrawing.Field(sb, "newpl", new Rectangle(x, y, w, 28), _newPlaylist, "Name, then Enter");
            // Enter while the field has focus creates the playlist.
            if (FocusedField == "newpl" && Main.inputTextEnter) CreatePlaylistNow();
            y += 32;
        }

        // Settings live at the bottom of the sidebar, out of the way of the playlists.
        bool room = side.Height >= 360;
        int settingsHeight = room ? 95 : 0;
        if (room)
        {
            int top = side.Bottom - settingsHeight;
            MusicDrawing.Fill(sb, new Rectangle(x + 2, top, w - 4, 1), MutedColor * 0.35f);
            if (ToggleRow(sb, "set:autoplay", new Rectangle(x - 4, top + 6, w + 8, 26), "Autoplay",
                MusicPlayer.AutoplayEnabled, "When the queue ends, keep playing songs related to the last one (.autoplay)"))
                MusicPlayer.SetAutoplay(!MusicPlayer.AutoplayEnabled);
            if (ToggleRow(sb, "set:background", new Rectangle(x - 4, top + 35, w + 8, 26), "Play in background",
                MusicPlayer.PlayInBackground, "Keep the music playing while the game is minimized or behind other windows (.background)"))
                MusicPlayer.SetPlayInBackground(!MusicPlayer.PlayInBackground);
            if (ToggleRow(sb, "set:note", new Rectangle(x - 4, top + 64, w + 8, 26), "Music note button",
                HudButtons.MusicNote, "The small note that opens this window, on the main menu and in game. Hold it and drag to move it."))
                HudButtons.SetEnabled("note", !HudButtons.MusicNote);
        }

        // BeginScroll returns the offset, rows are placed from list.Y minus it, and EndScroll
        // receives the full content height measured from the first row.
        var list = new Rectangle(side.X + 4, y, side.Width - 8, side.Bottom - y - 6 - settingsHeight);
        float scroll = MusicDrawing.BeginScroll("side", list);
        BeginClip(sb, list);
        float start = list.Y - scroll, bottom = start;
        var playlists = MusicLibrary.Playlists;
        if (playlists.Count == 0)
        {
            MusicDrawing.Text(sb, "No playlists yet: + to make one.", x + 2, bottom + 4, MutedColor, 0.66f, w);
            bottom += 24;
        }
        foreach (var pl in playlists)
        {
            var rect = new Rectangle(x - 4, (int)bottom, w + 8, 30);
            // Playlist rows have no icon, so NavItem draws the cover of the playlist's first song.
            NavItem(sb, View.Playlist, pl.Name, rect, pl.Name, null, pl.Songs.FirstOrDefault(), pl.Songs.Count.ToString());
            bottom += 33;
        }
        EndClip(sb);
        MusicDrawing.EndScroll(sb, "side", list, bottom - start);
    }

    /// <summary>An on/off setting row with the same small switch the settings screen uses; returns true when clicked.
    private static bool ToggleRow(SpriteBatch sb, string id, Rectangle r, string label, bool on, string tooltip)
    {
        if (!Visible(r)) return false;
        bool hit = MouseIn(r);
        if (hit) MusicDrawing.Hover(id, tooltip);
        MusicDrawing.Box(sb, r, (hit ? RowHoverColor : _row) * 0.8f);

        Texture2D tex = MusicDrawing.Tex("Images/UI/Settings_Toggle");
        int half = (tex.Width - 2) / 2;
        var src = new Rectangle(on ? half + 2 : 0, 0, half, tex.Height);
        MusicDrawing.Text(sb, label, r.X + 9, r.Y + (r.Height - 18) / 2f + 1f, on ? Color.White : MutedColor, 0.72f, r.Width - half - 26);
        sb.Draw(tex, new Vector2(r.Right - half - 9, r.Y + (r.Height - tex.Height) / 2), src, Color.White);

        if (hit && Clicked)
        {
            Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuTick);
            Clicked = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// An empty or blank name becomes "My playlist"; the view switches to the name CreatePlaylist
    /// returns.
    /// </summary>
    private static void CreatePlaylistNow()
    {
        string name = MusicLibrary.CreatePlaylist(string.IsNullOrWhiteSpace(_newPlaylist) ? "My playlist" : _newPlaylist);
        _creatingPlaylist = false;
        FocusedField = null;
        _view = View.Playlist;
        _playlist = name;
        Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuOpen);
    }

    /// <summary>
    /// A row is selected when its view matches and, for playlists, its name matches too. A click
    /// switches only to a different view or playlist, ending any rename, confirmation and content
    /// scroll; a right click on a playlist row opens that playlist's menu.
    /// </summary>
    private static void NavItem(SpriteBatch sb, View view, string playlist, Rectangle r, string label, Texture2D icon, string coverKey, string badge)
    {
        if (!Visible(r)) return;
        bool selected = _view == view && (view != View.Playlist || _playlist == playlist);
        bool hit = MouseIn(r);
        if (hit) MusicDrawing.Hover("nav:" + view + playlist);
        MusicDrawing.Box(sb, r, selected ? SelectedColor : (hit ? RowHoverColor : _row) * 0.9f);
        if (selected) MusicDrawing.Fill(sb, new Rectangle(r.X + 3, r.Y + 5, 3, r.Height - 10), AccentColor);

        var iconRect = new Rectangle(r.X + 9, r.Y + 4, r.Height - 8, r.Height - 8);
        if (icon != null) MusicDrawing.Icon(sb, icon, null, iconRect, Color.White, 2f);
        else MusicDrawing.Cover(sb, coverKey ?? playlist, iconRect, 1f);

        float textLeft = iconRect.Right + 8, badgeW = badge != null ? MusicDrawing.Measure(badge, 0.68f) + 8 : 0;
        MusicDrawing.Text(sb, label, textLeft, r.Y + (r.Height - 18) / 2f + 1f, selected ? AccentColor : Color.White, 0.78f, r.Right - textLeft - badgeW - 6);
        if (badge != null) MusicDrawing.Text(sb, badge, r.Right - badgeW, r.Y + (r.Height - 16) / 2f + 1f, MutedColor, 0.68f);

        if (hit && Clicked && (_view != view || _playlist != playlist))
        {
            _view = view;
            _playlist = playlist;
            _renaming = false;
            _confirm = null;
            ScrollOffsets["content"] = 0;
            Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuTick);
        }
        if (hit && _rightClick && view == View.Playlist)
            OpenPlaylistMenu(playlist);
    }

    // ---------- content area

    /// <summary>A song row's worth of state, plus its position in the queue or playlist it comes from.</summary>
    private sealed class Entry { public string Key, Title, Sub; public double Duration; public bool Downloaded; public MusicPlayer.Track Track; public MusicPlayer.SearchResult Result; public int Index; }

    /// <summary>
    /// Now Playing has its own layout. The other views draw a header that returns the rows and may
    /// push listTop down to make room for a text field, then share DrawSongList. A playlist header
    /// returning null means the playlist is gone or was just deleted, so nothing more is drawn this
    /// frame.
    /// </summary>
    private static void DrawContent(SpriteBatch sb, Rectangle area)
    {
        MusicDrawing.Box(sb, area, PanelDarkColor * 0.6f);
        if (_view == View.NowPlaying) { DrawNowPlaying(sb, area); return; }

        var header = new Rectangle(area.X + 10, area.Y + 8, area.Width - 20, 34);
        int listTop = header.Bottom + 8;
        List<Entry> entries = null;
        string empty = "", context = "";

        switch (_view)
        {
            case View.Queue:
                entries = QueueHeader(sb, header);
                empty = "The queue is empty. Play a playlist, your favorites or a search result.";
                context = "queue";
                break;
            case View.Library:
                entries = LibraryHeader(sb, header, ref listTop);
                empty = string.IsNullOrEmpty(_libraryFilter) ? "No songs yet. Every song you play is kept here." : "No song matches \"" + _libraryFilter + "\".";
                context = "library";
                break;
            case View.Favorites:
                entries = FavoritesHeader(sb, header);
                empty = "No favorites yet: click the heart of any song.";
                context = "favorites";
                break;
            case View.Playlist:
                entries = PlaylistHeader(sb, header, ref listTop);
                if (entries == null) return;
                empty = "This playlist is empty. Right click any song (or its + button) to add it here.";
                context = "playlist";
                break;
            case View.Search:
                entries = SearchHeader(sb, header, ref listTop);
                empty = MusicPlayer.Searching ? "Searching \"" + MusicPlayer.SearchedFor + "\"..." : (string.IsNullOrEmpty(MusicPlayer.SearchedFor) ? "Type a song or artist and press Enter." : "No results for \"" + MusicPlayer.SearchedFor + "\".");
                context = "search";
                break;
        }

        Rectangle list = new(area.X + 4, listTop, area.Width - 8, area.Bottom - listTop - 6);
        DrawSongList(sb, list, entries ?? new List<Entry>(), empty, context);
    }

    /// <summary>
    /// The subline reads "3 plays" or "1 play" for a downloaded song with plays, "Saved" for one
    /// with none, and a download note for a song not on disk yet.
    /// </summary>
    private static Entry EntryFor(MusicLibrary.Song song, int index) => new()
    {
        Key = song.Key, Title = song.Display, Duration = song.Duration, Downloaded = song.Downloaded,
        Sub = song.Downloaded ? (song.Plays > 0 ? song.Plays + (song.Plays == 1 ? " play" : " plays") : "Saved") : "Not downloaded yet (downloads when played)",
        Index = index
    };

    private static List<MusicLibrary.Song> _libraryCache = new();
    private static int _libraryVersion = -1;
    private static string _libraryCacheFilter;

    /// <summary>The library sorted by when each song was last played or added, cached per search text and library version.
    private static List<MusicLibrary.Song> LibrarySongs(string filter)
    {
        if (_libraryVersion != MusicLibrary.Version || _libraryCacheFilter != filter)
        {
            _libraryVersion = MusicLibrary.Version;
            _libraryCacheFilter = filter;
            _libraryCache = MusicLibrary.Search(filter).OrderByDescending(s => s.LastPlayed > s.Added ? s.LastPlayed : s.Added).ToList();
        }
        return _libraryCache;
    }

    /// <summary>
    /// Favorite keys with no library entry are dropped.
    /// </summary>
    private static List<MusicLibrary.Song> FavoriteSongs() => MusicLibrary.Favorites.Select(MusicLibrary.Get).Where(s => s != null).ToList();

    /// <summary>
    /// Each row resolves in order through its Track, its search Result, then a library lookup; rows
    /// that resolve to nothing are dropped, so positions in the result can differ from positions in
    /// the entries.
    /// </summary>
    private static List<MusicPlayer.Track> TracksOf(List<Entry> entries) => entries.Select(e => e.Track ?? (e.Result != null ? MusicPlayer.TrackFor(e.Result) : TrackForKey(e.Key))).Where(t => t != null).ToList();

    private static MusicPlayer.Track TrackForKey(string key)
    {
        var song = MusicLibrary.Get(key);
        return song == null ? null : MusicPlayer.TrackFor(song);
    }

    /// <summary>
    /// Title + subline; the subline sits under the title.
    private static void Title(SpriteBatch sb, Rectangle head, string title, string sub, float buttonsWidth)
    {
        Utils.DrawBorderStringBig(sb, L10n.T(MusicDrawing.FitBig(title, head.Width - buttonsWidth - 16, 0.5f)),
            new Vector2(head.X, head.Y - 2), Color.White, 0.5f);
        if (sub != null)
            MusicDrawing.Text(sb, sub, head.X, head.Y + 22, MutedColor, 0.66f, head.Width - buttonsWidth - 10);
    }

    /// <summary>Right aligned action buttons at the title row; returns the clicked button (-1 none).</summary>
    private static int HeaderButtons(SpriteBatch sb, string id, Rectangle head, string[] labels, string[] tips, bool[] enabled = null)
    {
        int x = head.Right, clicked = -1;
        for (int i = labels.Length - 1; i >= 0; i--)
        {
            int w = (int)MusicDrawing.Measure(labels[i], 0.78f) + 22;
            x -= w;
            if (MusicDrawing.TextButton(sb, id + i, new Rectangle(x, head.Y + 2, w, 28), labels[i], PanelColor, tips?[i], enabled == null || enabled[i])) clicked = i;
            x -= 6;
        }
        return clicked;
    }

    /// <summary>
    /// 28 per label covers a button's 22 of padding plus its 6-pixel gap.
    /// </summary>
    private static float HeaderWidth(string[] labels) => labels.Sum(l => MusicDrawing.Measure(l, 0.78f) + 28);

    // Queue: the songs up next (the arrows reorder them)
    private static List<Entry> QueueHeader(SpriteBatch sb, Rectangle head)
    {
        var queue = MusicPlayer.QueueSnapshot();
        string[] labels = { "Shuffle", "Save as playlist", "Clear" };
        Title(sb, head, "Queue", queue.Count + " song" + (queue.Count == 1 ? "" : "s") + " up next" + (MusicPlayer.AutoplayEnabled ? "  •  autoplay on" : ""), HeaderWidth(labels));
        // Shuffle needs two or more queued songs, saving needs a current song or a queue, and
        // clearing needs a queue.
        int clicked = HeaderButtons(sb, "qh", head, labels, new[] { "Shuffle the queue (and turn shuffle on)", "Make a playlist from the current song and the queue", "Remove every song from the queue" }, new[] { queue.Count > 1, queue.Count > 0 || MusicPlayer.HasSong, queue.Count > 0 });
        switch (clicked)
        {
            case 0:
                if (!MusicPlayer.Shuffle) MusicPlayer.ToggleShuffle();
                else { MusicPlayer.ToggleShuffle(); MusicPlayer.ToggleShuffle(); } // reshuffle when already on
                break;
            case 1:
                // The playlist is named from the current date and time, holds the current song
                // first and then the queued ids. Queued tracks not yet in the library are
                // registered first so the playlist's keys resolve; a source is kept only when it
                // is an http link.
                string name = MusicLibrary.CreatePlaylist("Queue " + DateTime.Now.ToString("MMM d HH:mm"));
                var keys = new List<string>();
                if (MusicPlayer.CurrentKey != null) keys.Add(MusicPlayer.CurrentKey);
                keys.AddRange(queue.Where(t => t.Id != null).Select(t => t.Id));
                foreach (var track in queue.Where(t => t.Id != null && MusicLibrary.Get(t.Id) == null))
                    MusicLibrary.Register(track.Id, track.Title, track.Duration, null, track.Source.StartsWith("http") ? track.Source : null);
                MusicLibrary.AddToPlaylist(name, keys);
                _view = View.Playlist;
                _playlist = name;
                Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuOpen);
                break;
            case 2: MusicPlayer.ClearQueue(); break;
        }

        var list = new List<Entry>();
        for (int i = 0; i < queue.Count; i++)
        {
            var track = queue[i];
            list.Add(new Entry
            {
                Key = track.Id ?? track.Source, Title = track.Title ?? track.Source, Duration = track.Duration, Downloaded = track.FilePath != null,
                Sub = track.Autoplay ? "Autoplay pick" : (track.FilePath != null ? "Ready" : (i < MusicPlayer.PrefetchCount ? "Downloading..." : "Waiting")),
                Track = track, Index = i,
            });
        }
        return list;
    }

    // Library: everything ever played, searchable, with plays and the downloaded state
    private static List<Entry> LibraryHeader(SpriteBatch sb, Rectangle head, ref int listTop)
    {
        var songs = LibrarySongs(_libraryFilter);
        string[] labels = { "Play all", "Shuffle all", "Open folder" };
        Title(sb, head, "Library", songs.Count + " song" + (songs.Count == 1 ? "" : "s") + "  •  saved in Music/Songs with their real names", HeaderWidth(labels));
        int clicked = HeaderButtons(sb, "lh", head, labels, new[] { "Play every song shown, in order", "Play every song shown, shuffled", "Open the Music folder" }, new[] { songs.Count > 0, songs.Count > 0, true });
        switch (clicked)
        {
            case 0: PlayEntries(songs.Select(EntryFor).ToList(), 0, false, "your library"); break;
            // Math.Max keeps the random bound at least 1; the button is disabled when there are no
            // songs.
            case 1: PlayEntries(songs.Select(EntryFor).ToList(), Main.rand.Next(Math.Max(1, songs.Count)), true, "your library"); break;
            case 2: YtDlp.OpenFolder(); break;
        }

        _libraryFilter = MusicDrawing.Field(sb, "libfilter", new Rectangle(head.X, head.Bottom + 6, head.Width, 30), _libraryFilter, "Search your songs...", 80, clearButton: true);
        listTop = head.Bottom + 44;
        return songs.Select(EntryFor).ToList();
    }

    private static List<Entry> FavoritesHeader(SpriteBatch sb, Rectangle head)
    {
        var songs = FavoriteSongs();
        string[] labels = { "Play", "Shuffle", "Add to queue" };
        Title(sb, head, "Favorites", songs.Count + " song" + (songs.Count == 1 ? "" : "s") + "  •  never removed to save space", HeaderWidth(labels));
        var entries = songs.Select(EntryFor).ToList();
        int clicked = HeaderButtons(sb, "fh", head, labels, null, new[] { songs.Count > 0, songs.Count > 0, songs.Count > 0 });
        switch (clicked)
        {
            case 0: PlayEntries(entries, 0, false, "your favorites"); break;
            case 1: PlayEntries(entries, Main.rand.Next(Math.Max(1, entries.Count)), true, "your favorites"); break;
            // Adds every favorite that resolves to a track to the end of the queue.
            case 2: MusicPlayer.Enqueue(TracksOf(entries)); break;
        }
        return entries;
    }

    private static List<Entry> PlaylistHeader(SpriteBatch sb, Rectangle head, ref int listTop)
    {
        // A playlist that no longer exists sends the view back to the library.
        var playlist = MusicLibrary.GetPlaylist(_playlist);
        if (playlist == null) { _view = View.Library; return null; }
        var entries = new List<Entry>();
        for (int i = 0; i < playlist.Songs.Count; i++)
            if (MusicLibrary.Get(playlist.Songs[i]) is { } song) entries.Add(EntryFor(song, i));
        double total = entries.Sum(e => e.Duration);
        // Deleting needs two clicks within 180 ticks; the label changes while the first click is
        // pending.
        string[] labels = { "Play", "Shuffle", "Add to queue", "Rename", _confirm == "delpl" ? "Sure? Click again" : "Delete" };
        Title(sb, head, playlist.Name, entries.Count + " song" + (entries.Count == 1 ? "" : "s") + (total > 0 ? "  •  " + MusicPlayer.FormatTime(TimeSpan.FromSeconds(total)) : ""), HeaderWidth(labels));
        int clicked = HeaderButtons(sb, "ph", head, labels, new[] { "Play this playlist", "Play it shuffled", "Add it to the queue", "Rename the playlist", "Delete the playlist (the songs stay in your library)" },
            new[] { entries.Count > 0, entries.Count > 0, entries.Count > 0, true, true });
        switch (clicked)
        {
            case 0: PlayEntries(entries, 0, false, playlist.Name); break;
            case 1: PlayEntries(entries, Main.rand.Next(Math.Max(1, entries.Count)), true, playlist.Name); break;
            case 2: MusicPlayer.Enqueue(TracksOf(entries)); break;
            case 3:
                _renaming = !_renaming;
                _renameText = playlist.Name;
                FocusedField = _renaming ? "rename" : null;
                _focusSetNow = true;
                Main.clrInput();
                break;
            case 4:
                if (_confirm == "delpl")
                {
                    MusicLibrary.DeletePlaylist(playlist.Name);
                    _confirm = null;
                    _view = View.Library;
                    Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuClose);
                    return null;
                }
                _confirm = "delpl";
                _confirmUntil = Main.timeForVisualEffects + 180;
                break;
        }
        if (_renaming)
        {
            _renameText = MusicDrawing.Field(sb, "rename", new Rectangle(head.X, head.Bottom + 6, head.Width, 30), _renameText, "New name, then Enter");
            // Enter renames, and _playlist follows the name RenamePlaylist returns so the view
            // stays on the same playlist.
            if (FocusedField == "rename" && Main.inputTextEnter) { _playlist = MusicLibrary.RenamePlaylist(playlist.Name, _renameText); _renaming = false; FocusedField = null; }
            listTop = head.Bottom + 44;
        }
        return entries;
    }

    /// <summary>
    /// A search runs on the Search button or Enter in the field, and only when the text is not
    /// blank. A link is normalized and played directly; other text starts a search and scrolls the
    /// results back to the top.
    /// </summary>
    private static List<Entry> SearchHeader(SpriteBatch sb, Rectangle head, ref int listTop)
    {
        var results = MusicPlayer.SearchResults;
        string[] labels = { MusicPlayer.Searching ? "Searching..." : "Search", "Play all" };
        Title(sb, head, "Search Music", MusicPlayer.Searching ? "Looking for songs..." : (results.Count > 0 ? results.Count + " results for \"" + MusicPlayer.SearchedFor + "\"" : "Find any song; click a result to play it"), HeaderWidth(labels));
        int clicked = HeaderButtons(sb, "sh", head, labels, new[] { "Search (or press Enter)", "Play every result" }, new[] { !MusicPlayer.Searching && _searchText.Trim().Length > 0, results.Count > 0 });

        _searchText = MusicDrawing.Field(sb, "ytsearch", new Rectangle(head.X, head.Bottom + 6, head.Width, 30), _searchText, "Song, artist or link...", 120, clearButton: true);
        bool pressed = FocusedField == "ytsearch" && Main.inputTextEnter;
        if ((clicked == 0 || pressed) && _searchText.Trim().Length > 0)
        {
            string trimmed = _searchText.Trim();
            if (MusicLinks.IsLink(trimmed)) MusicPlayer.PlayNow(new MusicPlayer.Track { Source = MusicLinks.NormalizeQuery(trimmed) });
            else { MusicPlayer.SearchYouTube(trimmed); ScrollOffsets["content"] = 0; }
            FocusedField = null;
        }

        // Each result's row notes whether the song's file is already in the library and dims
        // nothing, since search covers are always drawn at full strength.
        var entries = results.Select((result, i) => new Entry
        {
            Key = result.Id, Title = result.Title, Duration = result.Duration,
            Downloaded = MusicLibrary.TryGetFile(result.Id, out _),
            Sub = (string.IsNullOrEmpty(result.Channel) ? "Online" : result.Channel) + (MusicLibrary.TryGetFile(result.Id, out _) ? "  •  in your library" : ""),
            Result = result, Index = i,
        }).ToList();
        if (clicked == 1) PlayEntries(entries, 0, false, "the search results");

        listTop = head.Bottom + 44;
        return entries;
    }

    /// <summary>
    /// To shuffle, Shuffle is turned on just for the PlayList call and turned back off if it was
    /// off before, so the player's setting is unchanged. The start index counts into the resolved
    /// tracks; with none resolved, nothing plays.
    /// </summary>
    private static void PlayEntries(List<Entry> entries, int start, bool shuffle, string label)
    {
        var tracks = TracksOf(entries);
        if (tracks.Count == 0) return;
        bool wasShuffle = MusicPlayer.Shuffle;
        if (shuffle && !wasShuffle) MusicPlayer.Shuffle = true;
        MusicPlayer.PlayList(tracks, start, label);
        if (shuffle && !wasShuffle) MusicPlayer.Shuffle = false;
        Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuOpen);
    }

    // ---------- Now Playing view

    private static void DrawNowPlaying(SpriteBatch sb, Rectangle area)
    {
        var track = MusicPlayer.Current;
        string key = track?.Id;
        // The cover is at most 180 and shrinks so 120 pixels stay free below it for the queue.
        int coverSize = Math.Min(180, area.Height - 120);
        var cover = new Rectangle(area.X + 24, area.Y + 24, coverSize, coverSize);
        MusicDrawing.Cover(sb, key, cover);

        float left = cover.Right + 24, width = area.Right - left - 20;
        string title = track == null ? (MusicPlayer.Loading ? "Loading..." : "Nothing playing") : (track.Title ?? track.Source);
        MusicDrawing.BigTitle(sb, title, new Vector2(left, cover.Y), width, 0.55f, 0.42f, Color.White);
        var info = MusicLibrary.Get(key);
        string meta = track == null ? "Pick something from your library, favorites or a playlist, or search for music." :
            ((MusicPlayer.Length.Ticks > 0 ? MusicPlayer.FormatTime(MusicPlayer.Length) : "") +
             (info != null && info.Plays > 0 ? "  •  played " + info.Plays + (info.Plays == 1 ? " time" : " times") : "") +
             (track.Autoplay ? "  •  autoplay pick" : ""));
        MusicDrawing.Text(sb, meta, left, cover.Y + 36, MutedColor, 0.75f, width);

        if (track != null)
        {
            int y = cover.Y + 66;
            // Three buttons share the width next to the cover, each at most 150.
            int bw = (int)Math.Min(150, (width - 16) / 3);
            bool favorite = MusicLibrary.IsFavorite(key);
            if (MusicDrawing.TextButton(sb, "np:fav", new Rectangle((int)left, y, bw, 30), favorite ? "In favorites" : "Add to favorites", favorite ? new Color(150, 60, 100) : PanelColor))
            { MusicLibrary.SetFavorite(key, !favorite); Terraria.Audio.SoundEngine.PlaySound(favorite ? SoundID.MenuClose : SoundID.MenuOpen); }
            if (key != null && MusicDrawing.TextButton(sb, "np:pl", new Rectangle((int)left + bw + 8, y, bw, 30), "Add to playlist...", PanelColor))
                OpenAddToPlaylist(new List<string> { key }, new Vector2(left + bw + 8, y + 32));
            // The link button only appears for sources that start with "http".
            if (track.Source is { } link && link.StartsWith("http") && MusicDrawing.TextButton(sb, "np:link", new Rectangle((int)left + (bw + 8) * 2, y, bw, 30), "Open link", PanelColor, "Opens the song in your browser"))
                Community.ChatLinks.Open(link);
        }

        // Upcoming queue
        var queue = MusicPlayer.QueueSnapshot();
        int qy = cover.Bottom + 18;
        MusicDrawing.Text(sb, "Up next", area.X + 24, qy, AccentColor, 0.85f);
        if (ToggleRow(sb, "np:autoplay", new Rectangle(area.Right - 24 - 132, qy - 4, 132, 24), "Autoplay", MusicPlayer.AutoplayEnabled,
            "When the queue ends, keep playing songs related to the last one"))
            MusicPlayer.SetAutoplay(!MusicPlayer.AutoplayEnabled);
        qy += 26;
        if (queue.Count == 0)
        {
            MusicDrawing.Text(sb, MusicPlayer.AutoplayEnabled ? "Autoplay will pick a related song." : "Nothing queued.", area.X + 24, qy, MutedColor, 0.72f);
            return;
        }
        int rowH = 40;
        // Shows only the queued rows that fit above the area's bottom, with no scrolling. A click
        // plays that entry; a right click removes it. Either way the method returns, since the
        // queue has changed.
        for (int i = 0; i < queue.Count && qy + rowH <= area.Bottom - 6; i++, qy += rowH)
        {
            var t = queue[i];
            var row = new Rectangle(area.X + 18, qy, area.Width - 36, rowH - 4);
            bool hit = MouseIn(row);
            if (hit) MusicDrawing.Hover("row:up" + i, "Click: play now  •  Right click: remove from the queue");
            MusicDrawing.Box(sb, row, (hit ? RowHoverColor : _row * 0.85f));
            MusicDrawing.Cover(sb, t.Id ?? t.Source, new Rectangle(row.X + 4, row.Y + 3, row.Height - 6, row.Height - 6));
            MusicDrawing.Text(sb, t.Title ?? t.Source, row.X + row.Height + 6, row.Y + 9, Color.White, 0.75f, row.Width - row.Height - 80);
            string dur = t.Duration > 0 ? MusicPlayer.FormatTime(TimeSpan.FromSeconds(t.Duration)) : "";
            MusicDrawing.Text(sb, dur, row.Right - MusicDrawing.Measure(dur, 0.7f) - 10, row.Y + 9, MutedColor, 0.7f);
            if (hit && Clicked) { MusicPlayer.JumpTo(i); return; }
            if (hit && _rightClick) { MusicPlayer.RemoveQueued(i); _rightClick = false; Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuTick); return; }
        }
    }

    // ---------- a song list (the heart of the tab)

    private static void DrawSongList(SpriteBatch sb, Rectangle list, List<Entry> entries, string emptyText, string context)
    {
        float scroll = MusicDrawing.BeginScroll("content", list);
        BeginClip(sb, list);
        float y = list.Y - scroll, start = y;

        if (entries.Count == 0) { MusicDrawing.Text(sb, emptyText, list.X + 12, y + 10, MutedColor, 0.75f, list.Width - 24); y += 40; }

        // The song playing right now is highlighted (outside the queue view)
        string current = MusicPlayer.CurrentKey;
        for (int i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            var row = new Rectangle(list.X + 6, (int)y, list.Width - 18, 42);
            y += 46;
            if (!Visible(row)) continue;

            // The playing row is highlighted in every view except the queue, which holds only what
            // comes next.
            bool playing = entry.Key != null && entry.Key == current && context != "queue";
            bool hit = MouseIn(row);
            MusicDrawing.Box(sb, row, playing ? SelectedColor * 0.95f : (hit ? RowHoverColor : _row * 0.85f));
            if (playing) MusicDrawing.Fill(sb, new Rectangle(row.X + 3, row.Y + 6, 3, row.Height - 12), AccentColor);

            // Library and favorite songs not downloaded yet get a dimmed cover; search and queue
            // rows are always full strength.
            MusicDrawing.Cover(sb, entry.Key, new Rectangle(row.X + 8, row.Y + 3, row.Height - 6, row.Height - 6),
                entry.Downloaded || context == "search" || context == "queue" ? 1f : 0.55f);

            // Icons are placed right to left from 30 inside the row's right edge; x ends where the
            // title text must stop.
            int x = row.Right - 30, icony = row.Y + (row.Height - 24) / 2;
            // Control ids carry the context and row number so each row's buttons stay distinct.
            string hid = context + ":" + i + ":";

            // Set when an icon on the row acted, so the same click does not also play or open the
            // row.
            bool handled = false;

            if (context == "queue")
            {
                if (MusicDrawing.BareIcon(sb, hid + "rm", new Rectangle(x + 4, icony + 4, 16, 17), MusicDrawing.Tex("Images/MapDeath"), null, "Remove from the queue")) { MusicPlayer.RemoveQueued(entry.Index); handled = true; }
                x -= 26;
                // In the queue, Index matches the row's position, so the last row has no "down"
                // and the first has no "up".
                if (entry.Index < entries.Count - 1 && MusicDrawing.BareIcon(sb, hid + "down", new Rectangle(x, icony + 2, 20, 20), MusicDrawing.Tex("Images/UI/TexturePackButtons"), new Rectangle(32, 0, 32, 32), "Move down")) { MusicPlayer.MoveQueued(entry.Index, entry.Index + 1); handled = true; }
                x -= 24;
                if (entry.Index > 0 && MusicDrawing.BareIcon(sb, hid + "up", new Rectangle(x, icony + 2, 20, 20), MusicDrawing.Tex("Images/UI/TexturePackButtons"), new Rectangle(0, 0, 32, 32), "Move up")) { MusicPlayer.MoveQueued(entry.Index, entry.Index - 1); handled = true; }
                x -= 30;
            }
            else if (context == "playlist")
            {
                if (MusicDrawing.BareIcon(sb, hid + "rm", new Rectangle(x + 4, icony + 4, 16, 17), MusicDrawing.Tex("Images/MapDeath"), null, "Remove from this playlist")) { MusicLibrary.RemoveFromPlaylist(_playlist, entry.Key); handled = true; }
                x -= 26;
                // Playlist moves use the neighboring row's Index because skipped songs can leave
                // gaps in playlist positions.
                if (i < entries.Count - 1 && MusicDrawing.BareIcon(sb, hid + "down", new Rectangle(x, icony + 2, 20, 20), MusicDrawing.Tex("Images/UI/TexturePackButtons"), new Rectangle(32, 0, 32, 32), "Move down")) { MusicLibrary.MoveInPlaylist(_playlist, entry.Index, entries[i + 1].Index); handled = true; }
                x -= 24;
                if (i > 0 && MusicDrawing.BareIcon(sb, hid + "up", new Rectangle(x, icony + 2, 20, 20), MusicDrawing.Tex("Images/UI/TexturePackButtons"), new Rectangle(0, 0, 32, 32), "Move up")) { MusicLibrary.MoveInPlaylist(_playlist, entry.Index, entries[i - 1].Index); handled = true; }
                x -= 30;
            }
            else if (context == "library")
            {
                // The confirmation is tied to one song key, so clicking delete on another row
                // starts over.
                bool confirming = _confirm == "del:" + entry.Key;
                if (MusicDrawing.BareIcon(sb, hid + "del", new Rectangle(x + 2, icony, 20, 24), MusicDrawing.Tex("Images/Trash"), null,
                        confirming ? "Click again to delete the song and its file" : "Delete from your library", confirming ? new Color(255, 90, 90) : Color.White))
                {
                    if (confirming) { MusicLibrary.Delete(entry.Key); _confirm = null; Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuClose); }
                    else { _confirm = "del:" + entry.Key; _confirmUntil = Main.timeForVisualEffects + 180; }
                    handled = true;
                }
                x -= 30;
            }

            // The song is remembered first so a search or queue track has a library entry before
            // its key goes into a playlist.
            if (MusicDrawing.BareIcon(sb, hid + "pl", new Rectangle(x, icony + 1, 22, 22), MusicDrawing.Tex("Images/UI/ButtonFavoriteActive"), null, "Add to a playlist"))
            { RememberEntry(entry); OpenAddToPlaylist(new List<string> { entry.Key }, new Vector2(MousePoint.X - 10, MousePoint.Y + 12)); handled = true; }
            x -= 28;
            if (context != "queue")
            {
                if (MusicDrawing.BareIcon(sb, hid + "q", new Rectangle(x + 2, icony + 4, 18, 18), MusicDrawing.Tex("Images/UI/IconNext"), null, "Add to the queue (right click: play next)")) { MusicPlayer.Enqueue(TracksOf(new List<Entry> { entry })); handled = true; }
            }
            // A right click on the queue icon puts the song next in the queue instead of at the
            // end.
            if (context != "queue" && MouseIn(new Rectangle(x + 2, icony + 4, 18, 18)) && _rightClick) { MusicPlayer.Enqueue(TracksOf(new List<Entry> { entry }), next: true); _rightClick = false; handled = true; }
            x -= 28;
            bool favorite = MusicLibrary.IsFavorite(entry.Key);
            if (entry.Key != null && MusicDrawing.BareIcon(sb, hid + "fav", new Rectangle(x, icony + 2, 20, 20), TextureAssets.Heart.Value, null,
                    favorite ? "Remove from favorites" : "Add to favorites", favorite ? Color.White : new Color(70, 70, 90)))
            { RememberEntry(entry); MusicLibrary.SetFavorite(entry.Key, !favorite); Terraria.Audio.SoundEngine.PlaySound(favorite ? SoundID.MenuClose : SoundID.MenuOpen); handled = true; }
            x -= 12;

            float textLeft = row.X + row.Height + 8;
            string duration = entry.Duration > 0 ? MusicPlayer.FormatTime(TimeSpan.FromSeconds(entry.Duration)) : "";
            float durationW = MusicDrawing.Measure(duration, 0.7f), textRight = x - textLeft - durationW - 14;
            MusicDrawing.Text(sb, entry.Title, textLeft, row.Y + 5, playing ? AccentColor : Color.White, 0.8f, textRight);
            MusicDrawing.Text(sb, entry.Sub, textLeft, row.Y + 24, MutedColor, 0.62f, textRight);
            MusicDrawing.Text(sb, duration, x - durationW - 4, row.Y + 14, MutedColor, 0.7f);

            // The row claims the hover only when no icon did, and acts only if it is still the
            // hovered control, so clicks on icons never fall through to the row.
            if (hit && HoveredControl == null) MusicDrawing.Hover("row:" + hid, context == "queue" ? "Click: play now  •  Right click: more" : "Click: play  •  Right click: more");
            if (!hit || handled || HoveredControl != "row:" + hid) continue;
            if (Clicked)
            {
                // The queue jumps to the entry, search plays the single result, and other views
                // play the whole list starting at this row.
                if (context == "queue") MusicPlayer.JumpTo(entry.Index);
                else if (context == "search") MusicPlayer.PlayNow(MusicPlayer.TrackFor(entry.Result));
                else PlayEntries(entries, i, false, null);
            }
            else if (_rightClick) OpenSongMenu(entry, entries, i, context);
        }

        EndClip(sb);
        // The extra 6 leaves padding under the last row.
        MusicDrawing.EndScroll(sb, "content", list, (y - start) + 6);
    }

    /// <summary>
    /// Search results are handed to MusicPlayer.Remember; a queue track with an id not in the
    /// library is registered, keeping its source only when it is an http link.
    /// </summary>
    private static void RememberEntry(Entry entry)
    {
        if (entry.Result != null) { MusicPlayer.Remember(entry.Result); return; }
        if (entry.Track != null && entry.Track.Id != null && MusicLibrary.Get(entry.Track.Id) == null)
            MusicLibrary.Register(entry.Track.Id, entry.Track.Title, entry.Track.Duration, entry.Track.FilePath, entry.Track.Source != null && entry.Track.Source.StartsWith("http") ? entry.Track.Source : null);
    }

    // ---------- context menus

    internal static void OpenMenu(List<MenuEntry> entries, Vector2 at)
    {
        MenuEntries = entries;
        _menuPos = at;
        _menuOpenedNow = true;
        Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuTick);
    }

    /// <summary>
    /// Each action captures this row's entry, and the favorite label and action use the state read
    /// when the menu opened. Playlist and queue rows get their own remove entries.
    /// </summary>
    private static void OpenSongMenu(Entry entry, List<Entry> entries, int index, string context)
    {
        var menu = new List<MenuEntry>
        {
            new() { Label = entry.Title, Header = true },
            new() { Label = "Play now", Action = () => { if (context == "queue") MusicPlayer.JumpTo(entry.Index); else MusicPlayer.PlayNow(TracksOf(new List<Entry> { entry }).FirstOrDefault()); } },
        };
        if (context != "queue")
        {
            menu.Add(new MenuEntry { Label = "Play next", Action = () => MusicPlayer.Enqueue(TracksOf(new List<Entry> { entry }), next: true) });
            menu.Add(new MenuEntry { Label = "Add to queue", Action = () => MusicPlayer.Enqueue(TracksOf(new List<Entry> { entry })) });
        }
        if (entry.Key != null)
        {
            bool favorite = MusicLibrary.IsFavorite(entry.Key);
            menu.Add(new MenuEntry { Label = favorite ? "Remove from favorites" : "Add to favorites", Action = () => { RememberEntry(entry); MusicLibrary.SetFavorite(entry.Key, !favorite); } });
            menu.Add(new MenuEntry { Label = "Add to playlist...", Action = () => { RememberEntry(entry); OpenAddToPlaylist(new List<string> { entry.Key }, new Vector2(MousePoint.X, MousePoint.Y)); } });
        }
        if (context == "playlist")
            menu.Add(new MenuEntry { Label = "Remove from this playlist", Action = () => MusicLibrary.RemoveFromPlaylist(_playlist, entry.Key) });
        if (context == "queue")
            menu.Add(new MenuEntry { Label = "Remove from the queue", Action = () => MusicPlayer.RemoveQueued(entry.Index) });
        var info = MusicLibrary.Get(entry.Key);
        // Search results build a watch link from the result id; library songs use their Source
        // unless the key starts with "file:".
        string link = entry.Result != null ? "https://www.youtube.com/watch?v=" + entry.Result.Id : (info != null && !info.Key.StartsWith("file:") ? info.Source : null);
        if (link != null)
            menu.Add(new MenuEntry { Label = "Open link", Action = () => Community.ChatLinks.Open(link) });
        OpenMenu(menu, new Vector2(MousePoint.X + 4, MousePoint.Y + 4));
    }

    /// <summary>
    /// The entries are resolved when the menu opens, so the menu's actions play the playlist as it
    /// was at that moment.
    /// </summary>
    private static void OpenPlaylistMenu(string name)
    {
        var playlist = MusicLibrary.GetPlaylist(name);
        if (playlist == null) return;
        var entries = playlist.Songs.Select(MusicLibrary.Get).Where(s => s != null).Select(EntryFor).ToList();
        var menu = new List<MenuEntry>
        {
            new() { Label = playlist.Name, Header = true },
            new() { Label = "Play", Action = () => PlayEntries(entries, 0, false, playlist.Name) },
            new() { Label = "Shuffle", Action = () => PlayEntries(entries, Main.rand.Next(Math.Max(1, entries.Count)), true, playlist.Name) },
            new() { Label = "Add to queue", Action = () => MusicPlayer.Enqueue(TracksOf(entries)) },
            new() { Label = "Delete playlist", Action = () => { MusicLibrary.DeletePlaylist(playlist.Name); if (_playlist == playlist.Name) _view = View.Library; } },
        };
        OpenMenu(menu, new Vector2(MousePoint.X + 4, MousePoint.Y + 4));
    }

    /// <summary>
    /// Width is the longest label plus 28, kept within 170..320. Rows are 26 tall but shrink so the
    /// menu fits the screen, never below 18: with a 200-tall screen and 12 entries, 182 / 12 = 15
    /// gives 18. The menu is then clamped 4 pixels inside the screen.
    /// </summary>
    private static void DrawMenu(SpriteBatch sb, int screenW, int screenH)
    {
        const float scale = 0.78f;
        int width = (int)MathHelper.Clamp(MenuEntries.Max(e => MusicDrawing.Measure(e.Label, scale)) + 28, 170, 320);
        int rowHeight = Math.Max(18, Math.Min(26, (screenH - 18) / Math.Max(1, MenuEntries.Count)));
        int height = MenuEntries.Count * rowHeight + 10;
        Vector2 p = _menuPos;
        p.X = MathHelper.Clamp(p.X, 4, screenW - width - 4);
        p.Y = MathHelper.Clamp(p.Y, 4, screenH - height - 4);
        _menuRect = new Rectangle((int)p.X, (int)p.Y, width, height);

        MusicDrawing.Box(sb, _menuRect, PanelDarkColor * 0.98f);
        int y = _menuRect.Y + 5;
        MenuEntry clicked = null;
        foreach (var entry in MenuEntries)
        {
            var row = new Rectangle(_menuRect.X + 4, y, width - 8, rowHeight - 2);
            if (entry.Header)
            {
                MusicDrawing.Text(sb, entry.Label, row.X + 6, row.Y + 3, AccentColor, scale, row.Width - 12);
                MusicDrawing.Fill(sb, new Rectangle(row.X + 4, row.Bottom, row.Width - 8, 1), MutedColor * 0.5f);
            }
            else
            {
                // Draw sets MousePoint to the real mouse before the menu draws, so the menu always
                // gets the pointer.
                bool hit = row.Contains(MousePoint);
                if (hit)
                {
                    HoveredControl = "menu:" + entry.Label;
                    MusicDrawing.Fill(sb, row, RowHoverColor * 0.9f);
                    // A click on the frame the menu opened cannot pick an entry.
                    if (Clicked && !_menuOpenedNow) clicked = entry;
                }
                MusicDrawing.Text(sb, entry.Label, row.X + 8, row.Y + 3, hit ? Color.White : new Color(225, 230, 240), scale, row.Width - 16);
            }
            y += rowHeight;
        }
        if (clicked != null)
        {
            // The menu closes before the action runs, so an action that opens a new menu, such as
            // "Add to playlist...", keeps it open.
            MenuEntries = null;
            Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuTick);
            clicked.Action?.Invoke();
        }
    }

    /// <summary>The "add to playlist" submenu: existing playlists plus a quick "new playlist" with the songs inside.</summary>
    private static void OpenAddToPlaylist(List<string> keys, Vector2 at)
    {
        var playlists = MusicLibrary.Playlists;
        var menu = new List<MenuEntry> { new() { Label = "Add to playlist", Header = true } };
        foreach (var pl in playlists)
        {
            string name = pl.Name;
            menu.Add(new MenuEntry { Label = name, Action = () => MusicPlayer.Say(MusicLibrary.AddToPlaylist(name, keys) > 0 ? "Added to " + name + "." : "Already in " + name + ".") });
        }
        menu.Add(new MenuEntry
        {
            Label = "+ New playlist...",
            Action = () =>
            {
                string name = MusicLibrary.CreatePlaylist("Playlist " + (MusicLibrary.Playlists.Count + 1));
                MusicLibrary.AddToPlaylist(name, keys);
                WindowOpen = true;
                _view = View.Playlist;
                _playlist = name;
                _renaming = true;
                _renameText = name;
                FocusedField = "rename";
                _focusSetNow = true;
                Main.clrInput();
            },
        });
        OpenMenu(menu, at);
    }

    /// <summary>
    /// The tabs of the big window; DrawContent picks the header and list for each.
    /// </summary>
    private enum View
    {
        NowPlaying,
        Queue,
        Library,
        Favorites,
        Playlist,
        Search,
    }
}
