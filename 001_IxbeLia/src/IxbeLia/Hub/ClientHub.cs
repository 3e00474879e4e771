/*
 * Runs the panel frame by frame. Update reads the tilde key and toggles InputState.TildeTerminal,
 * picks the section on the frame the panel opens, drops focus and saves preferences on the frame
 * it closes, and takes the mouse wheel from the game while the pointer is over the window. Draw
 * then starts HubInput, hands it the stored wheel, and lays out the window: title bar, sidebar,
 * then one body, which is the character editor, search results, Home or a section's pages, each in
 * a clipped scrolling view. The open section, page, search text, scroll, window rectangle, drag
 * flags and pending confirmation live in static fields that carry over between frames, so every
 * draw starts from the last one's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The IxbeLia panel: a window with the sections down its left side, the pages of the open section
    /// as tabs, and the page's cards (or its own drawing) in a scrolling body. A search box finds
    /// features and pages; Home shows favourites, what is on and every section. It stands in for the
    /// classic panel while the new interface is chosen (<see cref="TakesPanel"/>).
    /// </summary>
    internal static class ClientHub
    {
        /// <summary>The id of the slider being dragged, shared by every slider of the panel.</summary>
        public static string SliderDrag;

        /// <summary>The height of the page's visible body, for pages that fill the view.</summary>
        public static int PageViewHeight = 480;

        /// <summary>
        /// Set by each DrawWindow; Update reads the value left by the previous frame's draw to
        /// decide whether to take the wheel.
        /// </summary>
        public static bool MouseOver { get; private set; }
        /// <summary>
        /// The window rectangle turned back into screen coordinates by HubInput.ToScreen, since the
        /// window itself is kept in panel units.
        /// </summary>
        public static Rectangle ScreenRect { get; private set; }
        /// <summary>
        /// True while the window is being moved or resized, or while any slider or the body's
        /// scrollbar is being dragged.
        /// </summary>
        public static bool Dragging => _move || _resize || SliderDrag != null || _scrollDrag != null;

        /// <summary>The new panel stands in for the classic one, except while My Character shows there.</summary>
        public static bool TakesPanel => !HubPrefs.UseClassic && !(MenuState.CustomUI2.CurrentState is CharacterWindow);
        /// <summary>
        /// Only the preference, unlike TakesPanel, which also gives way while the character window
        /// is shown.
        /// </summary>
        public static bool ClassicNow => HubPrefs.UseClassic;

        /// <summary>
        /// Not a catalog section id: CurrentSection falls back to it when _section is null, and
        /// DrawWindow shows Home for it.
        /// </summary>
        private const string Home = "home";
        private static string _section;
        private static int _page;
        /// <summary>
        /// _chosen marks a section opened on purpose, so the opening step in Update does not
        /// replace it; _wasOpen is last frame's open state, used to find the frames where the panel
        /// opens and closes.
        /// </summary>
        private static bool _chosen, _wasOpen;
        private static string _search = "";
        /// <summary>
        /// _contentHeight is the height the last draw measured, plus 12, and bounds the next
        /// frame's scroll; _scrollFrom and _scrollDrag are handed to the scrollbar by ref.
        /// </summary>
        private static float _scroll, _contentHeight, _scrollFrom;
        private static string _scrollDrag;
        /// <summary>
        /// Wheel movement gathered in Update and handed to HubInput at the start of Draw, then
        /// cleared.
        /// </summary>
        private static int _wheel;
        /// <summary>
        /// Kept in panel units, that is screen pixels divided by UIScale and HubInput.Scale; a
        /// width of 0 means it has not been placed yet.
        /// </summary>
        private static Rectangle _window;
        private static bool _move, _resize;
        /// <summary>
        /// The mouse's offset from the window's top-left corner when a move starts, so the window
        /// does not jump to the pointer.
        /// </summary>
        private static Point _grab;
        private static HubFeature _confirm;
        /// <summary>
        /// A confirming action stays armed until this moment, three seconds after the first click.
        /// </summary>
        private static DateTime _confirmUntil;

        private static HubTheme Theme => HubTheme.Current;

        public static string CurrentSection => _section ?? Home;
        public static int CurrentPage => _page;

        // ---- opening ---------------------------------------------------------------------------

        public static void OpenSection(string id, int page = 0)
        {
            HubPrefs.EnsureLoaded();
            _section = id;
            // A negative page becomes 0; the top end is clamped against the section's real page
            // count in DrawSection.
            _page = Math.Max(0, page);
            _search = "";
            _scroll = 0f;
            // Keeps Update from replacing this choice with Home or the last section when the panel
            // opens on this frame.
            _chosen = true;
            HubPrefs.LastSection = id;
            HubPrefs.LastPage = _page;
            HubPrefs.Changed();
            // The editor takes the body before everything else in DrawWindow, so it is closed here
            // or the section would stay hidden.
            HubCharacterEditor.Dismiss();
            // In a world this also opens the panel; on the title menu it only records the choice.
            if (!Main.gameMenu) InputState.TildeTerminal = true;
        }

        /// <summary>Opens the page of a section by its title (the first page when there is none).</summary>
        public static void OpenPage(string section, string pageTitle)
        {
            HubSection s = HubCatalog.Section(section);
            // FindIndex gives -1 when no page has that title, and Math.Max turns it into page 0;
            // an unknown section also gets 0, and DrawWindow then shows Home.
            OpenSection(section, s == null ? 0 : Math.Max(0, s.Pages.FindIndex(p => p.Title == pageTitle)));
        }

        /// <summary>One player's look and items, on the Players page.</summary>
        public static void ShowPlayer(int index)
        {
            OpenPage("multiplayer", "Players");
            HubPlayerView.Open(index);
        }

        /// <summary>
        /// Focus is cleared because Update only lets the tilde key work while nothing has focus,
        /// and a field of a panel about to be hidden would otherwise keep it; the preference is
        /// saved at once rather than marked as changed.
        /// </summary>
        public static void SetClassic(bool classic)
        {
            HubPrefs.EnsureLoaded();
            HubPrefs.UseClassic = classic;
            HubInput.Focus = null;
            HubPrefs.Save();
        }

        public static void ResetWindow()
        {
            // NaN tells PlaceWindow that no size was saved, so it centres a default window; the
            // empty rectangle makes it place the window again on the next draw.
            HubPrefs.WindowX = HubPrefs.WindowY = HubPrefs.WindowW = HubPrefs.WindowH = float.NaN;
            _window = Rectangle.Empty;
            HubPrefs.Changed();
        }

        /// <summary>Shrinks the panel on small screens so its smallest size still fits.</summary>
        public static float FitScale()
        {
            Viewport view = Main.instance.GraphicsDevice.Viewport;
            float w = view.Width / Main.UIScale, h = view.Height / Main.UIScale;
            // The smaller of the width and height ratios, kept between 0.5 and 1. With a 1280×720
            // view at UIScale 2 and Scale 1: 640/720 = 0.89, 360/460 = 0.78, so 0.78; at UIScale 1
            // both ratios pass 1 and the result is 1.
            return MathHelper.Clamp(Math.Min(w / (720f * HubPrefs.Scale), h / (460f * HubPrefs.Scale)), 0.5f, 1f);
        }

        // ---- features --------------------------------------------------------------------------

        /// <summary>The switches that are on, outside the panel's own settings and preference groups.</summary>
        public static IEnumerable<HubFeature> ActiveFeatures() => HubCatalog.Features
            .Where(f => f.Section?.Id != "settings" && f.Group != null && !f.Group.Preferences && f.Cheat && f.Kind == FeatureKind.Toggle && f.IsOn);

        public static void TurnAllOff()
        {
            // Taken as a list before anything is switched off, because SetOn changes IsOn, which
            // the lazy query filters on; the count in the chat line is the size of this list, even
            // if some switches failed.
            List<HubFeature> on = ActiveFeatures().ToList();
            foreach (HubFeature f in on)
            {
                // Each failure is logged and the loop goes on to the rest.
                try { f.SetOn?.Invoke(false); }
                catch (Exception e) { ClientLog.LogException(e); }
            }
            HubPrefs.Changed();
            ClientChat.Info(L10n.F("Turned off {0} features.", on.Count));
        }

        /// <summary>Whether an action that asks twice was clicked once, moments ago.</summary>
        public static bool Confirming(HubFeature f) => _confirm == f && DateTime.UtcNow < _confirmUntil;

        /// <summary>What a click on a card does: a switch flips, a choice steps, a color opens its picker, an action runs.</summary>
        public static void Activate(HubFeature f)
        {
            // Any exception from a feature's own code is logged and shown in chat, and the use is
            // still recorded and the tick still played below.
            try
            {
                switch (f.Kind)
                {
                    case FeatureKind.Toggle: f.SetOn?.Invoke(!f.IsOn); break;
                    case FeatureKind.Choice: f.Cycle?.Invoke(false); break;
                    case FeatureKind.Color: HubColorPicker.Open(f); break;
                    // Sliders do nothing on a click; DrawCard changes them while dragging. This
                    // return also skips recording the use and the sound.
                    case FeatureKind.Slider: return;
                    default:
                        // First click arms the action and returns before it is recorded as used; a
                        // second click within three seconds runs it. Clicks at 0 s and 2 s run it,
                        // clicks at 0 s and 4 s only arm it again.
                        if (f.Confirm && !Confirming(f))
                        {
                            _confirm = f;
                            _confirmUntil = DateTime.UtcNow.AddSeconds(3);
                            HubInput.Sound(SoundID.MenuTick);
                            return;
                        }
                        // Disarmed before running, so the button's label goes back from "Click
                        // again" to its verb.
                        _confirm = null;
                        f.Run?.Invoke();
                        break;
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                ClientChat.Error(L10n.F("That failed: {0}", e.Message));
            }
            // The panel's own controls, whose ids start with "hub:", are not counted as uses.
            if (!f.Id.StartsWith("hub:")) HubPrefs.Used(f);
            HubInput.Sound(SoundID.MenuTick);
        }

        // ---- per frame -------------------------------------------------------------------------

        /// <summary>The panel key (~), what the panel does when it opens or closes, and the wheel over it.</summary>
        public static void Update()
        {
            HubPrefs.EnsureLoaded();
            // Each frame rebuilds the tilde state from the keyboard; nothing here reads key
            // events.
            bool down = Main.keyState.IsKeyDown(Keys.OemTilde);
            // The key only counts in a world, outside chat and while no panel field has focus, so
            // typing a tilde into the search box does not close the panel.
            InputState.ControlTildeTerminal = down && !Main.gameMenu && !Main.drawingPlayerChat && HubInput.Focus == null;
            // ReleaseTildeTerminal holds whether the key was up on the previous frame, so holding
            // the key toggles the panel once, not every frame.
            if (InputState.ControlTildeTerminal && InputState.ReleaseTildeTerminal)
            {
                InputState.TildeTerminal = !InputState.TildeTerminal;
                Terraria.Audio.SoundEngine.PlaySound(InputState.TildeTerminal ? SoundID.MenuOpen : SoundID.MenuClose);
            }
            InputState.ReleaseTildeTerminal = !down;

            bool open = InputState.TildeTerminal && !Main.gameMenu;
            // On the frame the panel opens, unless OpenSection already chose: Home or the last
            // section and page, as the OpenOnHome preference says.
            if (open && !_wasOpen && !_chosen)
            {
                _section = HubPrefs.OpenOnHome ? Home : HubPrefs.LastSection;
                _page = HubPrefs.OpenOnHome ? 0 : HubPrefs.LastPage;
            }
            // On the frame it closes: drop focus, let the next opening pick the default again, and
            // write any changed preferences.
            if (!open && _wasOpen)
            {
                HubInput.Focus = null;
                _chosen = false;
                HubPrefs.SaveIfChanged();
            }
            _wasOpen = open;
            // The wheel is taken only while the new panel is shown and the pointer was over the
            // last drawn window; zeroing both PlayerInput deltas stops the game and its UI from
            // scrolling as well.
            if (open && TakesPanel && MouseOver && PlayerInput.ScrollWheelDelta != 0)
            {
                _wheel += PlayerInput.ScrollWheelDelta;
                PlayerInput.ScrollWheelDelta = 0;
                PlayerInput.ScrollWheelDeltaForUI = 0;
            }
        }

        public static void Draw(SpriteBatch sb)
        {
            try
            {
                HubPrefs.EnsureLoaded();
                // The wheel gathered since the last Update is handed over here and cleared, so
                // each movement is used once.
                HubInput.Begin(true);
                HubInput.Wheel = _wheel;
                _wheel = 0;
                HubInput.Restart(sb);
                DrawWindow(sb);
                HubColorPicker.Draw(sb);
                HubInput.End(sb);
                // The tooltip is read before the batch is restarted; the new batch has the game's
                // UI matrix and no clipping, so the tooltip is drawn above the panel. The player
                // view's own hover tooltip wins over it.
                string tooltip = HubInput.Tooltip;
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
                    RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
                if (!HubPlayerView.DrawHoverTooltip() && tooltip != null)
                    Main.instance.MouseText(tooltip);
                HubPrefs.SaveIfChanged();
            }
            catch (Exception e)
            {
                // LogOnce keeps a failure that repeats every frame from filling the log.
                ClientLog.LogOnce(e);
                HubInput.Clipping = false;
                // End throws if the batch was not begun when the failure came, and that is
                // ignored; then clipping is turned off and the scissor reset to the whole view so
                // the restarted batch is not cut to a card.
                try { sb.End(); } catch { }
                sb.GraphicsDevice.ScissorRectangle = sb.GraphicsDevice.Viewport.Bounds;
                // The batch is left begun with the same settings as on the normal path.
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
                    RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
            }
        }

        // ---- the window ------------------------------------------------------------------------

        private static void PlaceWindow(float screenW, float screenH)
        {
            // Runs only when the window has not been placed: a saved size is used as it is,
            // otherwise a default one is centred.
            if (_window.Width == 0)
            {
                if (float.IsNaN(HubPrefs.WindowW))
                {
                    // The screen less margins, held to 640..1100 by 420..760. For 1280×720: width
                    // 1200 becomes 1100 and height 600 stays, so the window sits at (90, 60).
                    int w = (int)MathHelper.Clamp(screenW - 80f, 640f, 1100f), h = (int)MathHelper.Clamp(screenH - 120f, 420f, 760f);
                    _window = new Rectangle((int)(screenW - w) / 2, (int)Math.Max(10f, (screenH - h) / 2f), w, h);
                }
                else
                    _window = new Rectangle((int)HubPrefs.WindowX, (int)HubPrefs.WindowY, (int)HubPrefs.WindowW, (int)HubPrefs.WindowH);
            }
            // Every frame the size is held to at least 640×420 and at most the screen, but never
            // below the minimum, so on a small screen the window can be larger than the screen.
            _window.Width = (int)MathHelper.Clamp(_window.Width, 640f, Math.Max(640f, screenW));
            _window.Height = (int)MathHelper.Clamp(_window.Height, 420f, Math.Max(420f, screenH));
            // Then the window is kept on screen; when it is wider than the screen, Math.Max pins
            // it to the left edge.
            _window.X = (int)MathHelper.Clamp(_window.X, 0f, Math.Max(0f, screenW - _window.Width));
            _window.Y = (int)MathHelper.Clamp(_window.Y, 0f, Math.Max(0f, screenH - _window.Height));
        }

        private static void DrawWindow(SpriteBatch sb)
        {
            Viewport view = Main.instance.GraphicsDevice.Viewport;
            // The screen size in the same panel units as HubInput.Mouse and _window.
            float screenW = view.Width / Main.UIScale / HubInput.Scale, screenH = view.Height / Main.UIScale / HubInput.Scale;
            PlaceWindow(screenW, screenH);
            // The drag is applied after the limits, so a window dragged past the edge is pulled
            // back only on the next frame.
            MoveAndResize();
            Rectangle win = _window;
            ScreenRect = HubInput.ToScreen(win);
            MouseOver = HubInput.In(win);
            HubKit.Panel(sb, win, Theme.Window * HubPrefs.Opacity, Color.Black);
            if (MouseOver) HubInput.Hover("hub:window");

            // the title bar: what this is, the search, close
            Rectangle bar = new Rectangle(win.X + 12, win.Y + 8, win.Width - 24, 40);
            HubIcon.Item(Theme.IconItem).Draw(sb, new Rectangle(bar.X, bar.Y + 4, 30, 30), Color.White);
            HubKit.Title(sb, "IxbeLia", bar.X + 38, bar.Y + 4, 160f, 0.55f, Color.White);
            Rectangle search = new Rectangle(bar.X + 200, bar.Y + 4, Math.Min(360, bar.Width - 260), 32);
            // The field returns the text as typed this frame; a change puts the scroll back to the
            // top, so results are shown from their first line.
            string typed = HubKit.Field(sb, "hub:search", search, _search, "Search features...", 40);
            if (typed != _search)
            {
                _search = typed;
                _scroll = 0f;
            }
            // Clearing TildeTerminal closes the panel; Update then handles the close on the next
            // frame.
            if (HubKit.IconButton(sb, "hub:close", new Rectangle(bar.Right - 32, bar.Y + 4, 32, 32), HubIcon.Texture("Images/UI/SearchCancel"), "Close", false))
            {
                InputState.TildeTerminal = false;
                HubInput.Sound(SoundID.MenuClose);
            }
            // A click on the title bar that is neither in the search box nor in the close button's
            // column starts a move; Consume keeps anything else from taking the same click.
            if (HubInput.Clicked && HubInput.In(bar) && !HubInput.In(search) && !HubInput.In(new Rectangle(bar.Right - 32, bar.Y, 32, 40)))
            {
                _move = true;
                _grab = new Point(HubInput.Mouse.X - win.X, HubInput.Mouse.Y - win.Y);
                HubInput.Consume();
            }
            // The resize grip is the bottom-right corner, drawn as two short lines.
            Rectangle grip = new Rectangle(win.Right - 18, win.Bottom - 18, 16, 16);
            HubKit.Fill(sb, new Rectangle(grip.X + 6, grip.Bottom - 3, 10, 2), Theme.Muted * 0.6f);
            HubKit.Fill(sb, new Rectangle(grip.Right - 3, grip.Y + 6, 2, 10), Theme.Muted * 0.6f);
            if (HubInput.Clicked && HubInput.In(grip))
            {
                _resize = true;
                HubInput.Consume();
            }

            // The collapsed sidebar is only wide enough for icons; SideTab stops after drawing the
            // icon in that case.
            int sideW = HubPrefs.CollapsedSidebar ? 52 : 196;
            Rectangle side = new Rectangle(win.X + 10, bar.Bottom + 8, sideW, win.Bottom - bar.Bottom - 20);
            Rectangle body = new Rectangle(side.Right + 12, side.Y, win.Right - side.Right - 24, side.Height);
            DrawSidebar(sb, side);
            // Precedence of the body: the editor, then search results whenever the box has text,
            // then Home (also for an unknown section), then the section.
            if (HubCharacterEditor.IsOpen)
                DrawCharacterEditor(sb, body);
            else if (_search.Trim().Length > 0)
                DrawScroll(sb, body, DrawResults);
            else if (CurrentSection == Home || HubCatalog.Section(CurrentSection) == null)
                DrawScroll(sb, body, HubHome.Draw);
            else
                DrawSection(sb, body, HubCatalog.Section(CurrentSection));
        }

        private static void MoveAndResize()
        {
            if (!_move && !_resize) return;
            // Letting go of the button ends the drag and stores the window as it stands, already
            // held to the screen by this frame's PlaceWindow.
            if (!HubInput.Down)
            {
                _move = _resize = false;
                HubPrefs.WindowX = _window.X;
                HubPrefs.WindowY = _window.Y;
                HubPrefs.WindowW = _window.Width;
                HubPrefs.WindowH = _window.Height;
                HubPrefs.Changed();
                return;
            }
            if (_move)
            {
                // The grab offset keeps the same point of the title bar under the pointer.
                _window.X = HubInput.Mouse.X - _grab.X;
                _window.Y = HubInput.Mouse.Y - _grab.Y;
            }
            else
            {
                // The bottom-right corner follows the pointer 8 units out: pointer at X 900 with
                // the window at X 100 gives width 808. Limits are applied by PlaceWindow on the
                // next frame.
                _window.Width = HubInput.Mouse.X - _window.X + 8;
                _window.Height = HubInput.Mouse.Y - _window.Y + 8;
            }
            // Every frame of a drag takes the mouse, so cards under the pointer do not react.
            HubInput.Consume();
        }

        private static void DrawSidebar(SpriteBatch sb, Rectangle side)
        {
            HubKit.Box(sb, side, Theme.Sidebar * HubPrefs.Opacity);
            // Special sections and those the player hid are left out of the sidebar.
            List<HubSection> sections = HubCatalog.Sections.Where(s => !s.Special && !HubPrefs.HiddenSections.Contains(s.Id)).ToList();
            // The height is shared between the sections and Home, each row held to 20..34. At
            // height 500 with 10 sections: 488 / 11 = 44, so 34; with 30 sections it is 15.7, so
            // 20, and rows run past the bottom.
            int rowH = (int)MathHelper.Clamp((side.Height - 12) / (float)(sections.Count + 1), 20f, 34f);
            int y = side.Y + 6;
            // Home comes first, with an active count of 0, so it shows no chip.
            SideTab(sb, Home, "Home", "Favorites, what is on and every section", HubIcon.Item(ItemID.FallenStar), Theme.Accent, 0, new Rectangle(side.X + 4, y, side.Width - 8, rowH - 2));
            foreach (HubSection s in sections)
            {
                y += rowH;
                SideTab(sb, s.Id, s.Title, s.Subtitle, s.Icon, s.Accent, s.ActiveCount, new Rectangle(side.X + 4, y, side.Width - 8, rowH - 2));
            }
        }

        private static void SideTab(SpriteBatch sb, string id, string title, string hint, HubIcon icon, Color accent, int on, Rectangle r)
        {
            // No tab is marked while a search or the editor fills the body, since then no section
            // is shown.
            bool selected = CurrentSection == id && _search.Trim().Length == 0 && !HubCharacterEditor.IsOpen;
            bool hot = HubInput.In(r);
            // Collapsed, the tooltip is the title, since no text is drawn beside the icon; when
            // Hover reports true the section opens at its first page.
            if (hot && HubInput.Hover("side:" + id, HubPrefs.CollapsedSidebar ? title : hint))
                OpenSection(id, 0);
            // Anim gives a fade from 0 to 1 for this id; the hover colour is mixed in by it, while
            // the selected tab is filled at full strength.
            float t = HubInput.Anim("side:" + id, hot || selected);
            if (selected || t > 0.01f)
                HubKit.Fill(sb, r, Color.Lerp(Theme.Sidebar, selected ? Theme.Slot : Theme.CardHover, selected ? 1f : t) * HubPrefs.Opacity);
            if (selected) HubKit.Fill(sb, new Rectangle(r.X, r.Y + 3, 3, r.Height - 6), accent);
            int size = Math.Min(22, r.Height - 4);
            icon.Draw(sb, new Rectangle(r.X + 10, r.Y + (r.Height - size) / 2, size, size), Color.White);
            if (HubPrefs.CollapsedSidebar) return;
            HubKit.Text(sb, title, r.X + 40, r.Y + (r.Height - 18) / 2f + 2, selected ? Color.White : Theme.Text, 0.78f, r.Width - 76);
            // The chip shows how many of the section's features are on.
            if (on > 0) HubKit.Chip(sb, on.ToString(), r.Right - 4, r.Y + (r.Height - 20) / 2, Theme.On * 0.6f, Color.White, 0.62f, true);
        }

        private static void DrawSection(SpriteBatch sb, Rectangle body, HubSection s)
        {
            // The stored page may come from a section with more pages, so it is clamped; with no
            // pages this gives 0 and nothing is drawn below.
            _page = Utils.Clamp(_page, 0, Math.Max(0, s.Pages.Count - 1));
            s.Icon.Draw(sb, new Rectangle(body.X, body.Y + 2, 30, 30), Color.White);
            HubKit.Title(sb, s.Title, body.X + 38, body.Y, body.Width - 40, 0.5f, s.Accent);
            HubKit.Text(sb, s.Subtitle, body.X + 40, body.Y + 26, Theme.Muted, 0.7f, body.Width - 40);
            int top = body.Y + 50;
            // Tabs appear only when there is more than one page.
            if (s.Pages.Count > 1)
            {
                int x = body.X;
                for (int i = 0; i < s.Pages.Count; i++)
                {
                    HubPage p = s.Pages[i];
                    int w = (int)HubKit.Measure(p.Title, 0.76f) + 40;
                    // A tab that would pass the right edge starts a new row 34 lower, unless it is
                    // the first of its row. With width 500 and tabs 200 wide: tabs at 0 and 206,
                    // then 412 + 200 > 500 wraps.
                    if (x + w > body.Right && x > body.X)
                    {
                        x = body.X;
                        top += 34;
                    }
                    Rectangle tab = new Rectangle(x, top, w, 30);
                    bool selected = i == _page;
                    bool hot = HubInput.In(tab);
                    // Choosing another tab resets the scroll and remembers the page for the next
                    // opening.
                    if (hot && HubInput.Hover("page:" + s.Id + ":" + i) && !selected)
                    {
                        _page = i;
                        _scroll = 0f;
                        HubPrefs.LastPage = i;
                        HubPrefs.Changed();
                    }
                    float t = HubInput.Anim("page:" + s.Id + ":" + i, hot || selected);
                    HubKit.Box(sb, tab, (selected ? Color.Lerp(Theme.Slot, s.Accent, 0.3f) : Color.Lerp(Theme.Card, Theme.CardHover, t)) * HubPrefs.Opacity);
                    p.Icon.Draw(sb, new Rectangle(tab.X + 8, tab.Y + 6, 18, 18), Color.White);
                    HubKit.Text(sb, p.Title, tab.X + 30, tab.Y + 8, selected ? Color.White : Theme.Text, 0.76f);
                    x += w + 6;
                }
                // 40 units of space under the last row of tabs before the page begins.
                top += 40;
            }
            HubPage page = s.Pages.Count > 0 ? s.Pages[_page] : null;
            if (page != null)
                DrawScroll(sb, new Rectangle(body.X, top, body.Width, body.Bottom - top), (b, x, y, w) => DrawPage(b, page, x, y, w));
        }

        /// <summary>The body's scrolling view: the wheel and the bar move it, and what falls outside is cut off.</summary>
        private static void DrawScroll(SpriteBatch sb, Rectangle view, HubPageDrawer drawer)
        {
            // Pages that fill the view read PageViewHeight while drawing.
            PageViewHeight = view.Height;
            if (HubInput.Wheel != 0 && HubInput.In(view))
                _scroll -= HubInput.Wheel * 0.4f;
            // Held between 0 and the content height from the previous frame less the view, so
            // content shorter than the view cannot scroll.
            _scroll = MathHelper.Clamp(_scroll, 0f, Math.Max(0f, _contentHeight - view.Height));
            HubInput.BeginClip(sb, view);
            int height;
            // The drawer gets the top moved up by the scroll and 18 units less width for the
            // scrollbar; finally ends the clip even if it throws, before Draw's handler runs.
            try { height = drawer(sb, view.X, view.Y - (int)_scroll, view.Width - 18); }
            finally { HubInput.EndClip(sb); }
            // The drawer's returned height plus a 12-unit margin bounds the next frame's scroll.
            _contentHeight = height + 12;
            _scroll = HubKit.Scrollbar(sb, "hub:scroll", new Rectangle(view.Right - 12, view.Y + 6, 10, view.Height - 12), _scroll, _contentHeight, view.Height, ref _scrollDrag, ref _scrollFrom);
        }

        private static int DrawPage(SpriteBatch sb, HubPage page, int x, int y, int width)
        {
            // A page that draws itself returns its own height and has no groups.
            if (page.Custom != null) return page.Custom(sb, x, y, width);
            int top = y;
            foreach (HubGroup g in page.Groups)
            {
                g.Icon.Draw(sb, new Rectangle(x, y + 2, 22, 22), Color.White);
                HubKit.Text(sb, g.Title, x + 30, y + 4, Theme.Accent, 0.88f);
                // The hint sits just past the title, and its width is what is left of the row.
                if (!string.IsNullOrEmpty(g.Hint))
                    HubKit.Text(sb, g.Hint, x + 40 + HubKit.Measure(g.Title, 0.88f), y + 7, Theme.Muted, 0.66f, width - 50 - HubKit.Measure(g.Title, 0.88f));
                y += 30;
                // 30 units of group heading, the cards, then 6 units before the next group.
                y += DrawCards(sb, g.Features, x, y, width) + 6;
            }
            if (page.Below != null) y += page.Below(sb, x, y, width);
            // The height used, measured from where the page began.
            return y - top;
        }

        private static void DrawCharacterEditor(SpriteBatch sb, Rectangle body)
        {
            HubKit.Title(sb, HubCharacterEditor.Title, body.X, body.Y, body.Width - 140, 0.5f, Color.White);
            HubKit.Text(sb, HubCharacterEditor.Subtitle, body.X + 2, body.Y + 26, Theme.Muted, 0.7f, body.Width - 140);
            // Closing returns before the editor is drawn, so a closed editor is not drawn for one
            // more frame.
            if (HubKit.Button(sb, "hub:editor:close", new Rectangle(body.Right - 110, body.Y, 110, 30), "Close", Theme.Card))
            {
                HubCharacterEditor.Close();
                return;
            }
            Rectangle area = new Rectangle(body.X, body.Y + 50, body.Width, body.Height - 50);
            // The editor is not inside DrawScroll, so the view height is set here.
            PageViewHeight = area.Height;
            HubCharacterEditor.Draw(sb, area);
        }

        /// <summary>What the search box finds: matching features as cards, then pages that draw their own.</summary>
        private static int DrawResults(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            string query = _search.Trim();
            // At most 40 features and 20 pages are shown for one search.
            List<HubFeature> found = HubCatalog.Features.Where(f => f.Matches(query)).Take(40).ToList();
            List<HubFind> pages = HubCatalog.Finds.Where(f => f.Matches(query)).Take(20).ToList();
            HubKit.Text(sb, L10n.F("{0} features and {1} pages for \"{2}\"", found.Count, pages.Count, query), x, y, Theme.Muted, 0.76f);
            y += 26;
            if (found.Count == 0 && pages.Count == 0)
                return y + EmptyNote(sb, x, y, width, HubIcon.Item(ItemID.Binoculars), "Nothing found", "Try another word: a feature's name, what it does, or its command.") - top;
            y += DrawCards(sb, found, x, y, width);
            foreach (HubFind page in pages)
            {
                Rectangle row = new Rectangle(x, y, width, 46);
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                page.Section.Icon.Draw(sb, new Rectangle(row.X + 10, row.Y + 11, 24, 24), Color.White);
                HubKit.Text(sb, page.Title, row.X + 44, row.Y + 6, Color.White, 0.8f, row.Width - 160);
                HubKit.Text(sb, page.Section.Title + "  ·  " + L10n.T(page.Text), row.X + 44, row.Y + 26, Theme.Muted, 0.64f, row.Width - 160);
                if (HubKit.Button(sb, "find:" + page.Section.Id + ":" + page.Title, new Rectangle(row.Right - 96, row.Y + 8, 86, 30), "Open", Theme.Slot))
                    OpenSection(page.Section.Id, page.PageIndex);
                y += 52;
            }
            return y - top;
        }

        // ---- cards -----------------------------------------------------------------------------

        /// <summary>A card for a title and a line of text, where a list has nothing to show. Returns its height.</summary>
        public static int EmptyNote(SpriteBatch sb, int x, int y, int width, HubIcon icon, string title, string text)
        {
            // The text is wrapped to the width left beside the icon.
            string[] lines = HubKit.Wrap(text, width - 80, 0.72f, 4);
            // At least 64 high, otherwise 38 plus 18 a line: two lines give 74.
            Rectangle box = new Rectangle(x, y, width, Math.Max(64, 38 + lines.Length * 18));
            HubKit.Box(sb, box, Theme.Card * (HubPrefs.Opacity * 0.7f));
            icon.Draw(sb, new Rectangle(box.X + 14, box.Y + (box.Height - 32) / 2, 32, 32), Color.White * 0.8f);
            HubKit.Text(sb, title, box.X + 60, box.Y + 10, Color.White, 0.84f, width - 76);
            HubKit.RawText(sb, string.Join("\n", lines), box.X + 60, box.Y + 32, Theme.Muted, 0.72f);
            // The 10 added is the gap below the note.
            return box.Height + 10;
        }

        /// <summary>Features as cards, two across on a wide page (a wide feature takes the whole row). Returns the height.</summary>
        public static int DrawCards(SpriteBatch sb, IEnumerable<HubFeature> features, int x, int y, int width)
        {
            // Two columns from a width of 620 up. At 700: (700 − 8) / 2 = 346 a card.
            int across = width >= 620 ? 2 : 1;
            const int gap = 8;
            int cardW = (width - gap * (across - 1)) / across;
            // Compact cards are 42 high, cards with descriptions 62, others 46.
            int cardH = HubPrefs.Compact ? 42 : HubPrefs.ShowDescriptions ? 62 : 46;
            int column = 0, top = y, rows = 0;
            foreach (HubFeature f in features)
            {
                bool wide = f.Wide || across == 1;
                // A wide card first closes a half-filled row, then fills its own row.
                if (wide && column > 0)
                {
                    column = 0;
                    rows++;
                }
                Rectangle card = new Rectangle(x + column * (cardW + gap), top + rows * (cardH + gap), wide ? width : cardW, cardH);
                // Only cards in the visible part are drawn, but each one is laid out, so the
                // returned height covers the whole list.
                if (HubInput.Visible(card)) DrawCard(sb, f, card);
                // A wide card fills the row, which sends the next card to a new row. For normal,
                // wide, normal in two columns: rows 0, 1 and 2, giving 3 × (46 + 8) + 4 = 166.
                column = wide ? across : column + 1;
                if (column >= across)
                {
                    column = 0;
                    rows++;
                }
            }
            // A last row that is only half filled still counts.
            if (column > 0) rows++;
            return rows * (cardH + gap) + (rows > 0 ? 4 : 0);
        }

        private static void DrawCard(SpriteBatch sb, HubFeature f, Rectangle r)
        {
            string id = "card:" + f.Id;
            bool favorite = HubPrefs.IsFavorite(f);
            Rectangle star = new Rectangle(r.Right - 20, r.Y + 4, 14, 14);
            // The control's width depends on its kind; an action's width fits its label, including
            // "Click again" while armed.
            int controlW = f.Kind switch
            {
                FeatureKind.Toggle => 46,
                FeatureKind.Slider => Math.Min(220, r.Width / 2 - 30),
                FeatureKind.Color => 34,
                FeatureKind.Action => Math.Max(80, (int)HubKit.Measure(ActionLabel(f), 0.78f) + 26),
                _ => Math.Min(200, r.Width / 2 - 40),
            };
            // Right-aligned, with 26 units left over for the favourite star.
            Rectangle control = new Rectangle(r.Right - 26 - controlW, r.Y + (r.Height - 26) / 2, controlW, 26);
            bool inCard = HubInput.In(r);
            // Slider and action controls and the star take their own clicks, so the card's own
            // click and tooltip are skipped while the pointer is on them.
            bool onControl = (f.Kind is FeatureKind.Slider or FeatureKind.Action && HubInput.In(control)) || HubInput.In(star);
            float t = HubInput.Anim(id, inCard);
            HubKit.Box(sb, r, Color.Lerp(Theme.Card, Theme.CardHover, t * 0.6f) * HubPrefs.Opacity);

            int iconSize = HubPrefs.Compact ? 22 : 28;
            f.Icon.Draw(sb, new Rectangle(r.X + 10, r.Y + (r.Height - iconSize) / 2, iconSize, iconSize), Color.White);
            int textX = r.X + 18 + iconSize;
            float textW = control.X - textX - 8;
            bool twoLines = !HubPrefs.Compact && HubPrefs.ShowDescriptions;
            HubKit.Text(sb, f.Title, textX, r.Y + (twoLines ? 9 : (r.Height - 18) / 2 + 2), Color.White, 0.8f, textW);
            // An action shows its current value under the title when it has one, otherwise its
            // description.
            string under = f.Kind is FeatureKind.Action ? f.Value ?? f.Description : f.Description;
            if (twoLines && !string.IsNullOrEmpty(under))
            {
                // Text with a "[c/" colour tag is drawn as rich text, without the width limit.
                if (under.Contains("[c/")) HubKit.RichText(sb, under, textX, r.Y + 33, Theme.Muted, 0.64f);
                else HubKit.Text(sb, under, textX, r.Y + 33, Theme.Muted, 0.64f, textW);
            }

            switch (f.Kind)
            {
                case FeatureKind.Toggle:
                    HubKit.Switch(sb, id, control, f.IsOn, inCard);
                    break;
                case FeatureKind.Slider:
                    float value;
                    // A failing getter is logged once and the slider shows 0.
                    try { value = f.GetSlider?.Invoke() ?? 0f; }
                    catch (Exception e) { ClientLog.LogOnce(e); value = 0f; }
                    Rectangle track = new Rectangle(control.X, control.Y + 14, control.Width, 12);
                    HubKit.Text(sb, f.Value, control.X, control.Y - 6, Theme.Accent, 0.66f, control.Width);
                    float? moved = HubKit.Slider(sb, "slider:" + f.Id, track, value, true, ref SliderDrag);
                    // Only a real move is passed on and recorded as a use; SliderDrag is shared,
                    // so only one slider moves at a time.
                    if (moved.HasValue && Math.Abs(moved.Value - value) > 0.0001f)
                    {
                        f.SetSlider?.Invoke(moved.Value);
                        HubPrefs.Used(f);
                    }
                    break;
                case FeatureKind.Choice:
                    HubKit.Box(sb, control, Theme.Slot * 0.9f);
                    // A null value is shown as an empty box.
                    string shown = f.Value ?? "";
                    if (shown.Contains("[c/")) HubKit.RichText(sb, shown, control.X + 8, control.Y + 5, Color.White, 0.72f);
                    else HubKit.TextCentered(sb, shown, control, Color.White, 0.72f);
                    break;
                case FeatureKind.Color:
                    HubKit.Box(sb, control, Color.Black * 0.5f);
                    Color c;
                    // A failing getter is logged once and white is shown.
                    try { c = f.GetColor?.Invoke() ?? Color.White; }
                    catch (Exception e) { ClientLog.LogOnce(e); c = Color.White; }
                    HubKit.Fill(sb, new Rectangle(control.X + 4, control.Y + 4, control.Width - 8, control.Height - 8), c);
                    break;
                case FeatureKind.Action:
                    bool confirm = Confirming(f);
                    // The button turns to the danger colour while a second click is awaited.
                    if (HubKit.Button(sb, "run:" + f.Id, control, ActionLabel(f), confirm ? Theme.Danger * 0.85f : Theme.Slot, f.Command))
                        Activate(f);
                    // A right click on the action's button runs its other direction, when it has
                    // one.
                    if (f.RunBack != null && HubInput.In(control) && HubInput.RightClicked)
                    {
                        HubInput.Consume();
                        f.RunBack();
                    }
                    break;
            }

            // The star shows on favourites, and on other cards only while the pointer is over
            // them.
            if (favorite || inCard)
            {
                if (HubKit.BareIcon(sb, "fav:" + f.Id, star, HubIcon.Texture(favorite ? "Images/UI/ButtonFavoriteActive" : "Images/UI/ButtonFavoriteInactive"),
                        favorite ? "Remove from favorites" : "Add to favorites (Home)", Color.White))
                    HubPrefs.ToggleFavorite(f);
            }
            // The rest is only for the card under the pointer.
            if (!inCard) return;
            string tip = string.IsNullOrEmpty(f.Command) ? f.Description : f.Description + "\n" + L10n.T("Command: ") + f.Command;
            // A click on the card itself flips a switch, steps a choice or opens a colour; actions
            // and sliders need their control. Without a click the description (and command)
            // becomes the tooltip, unless another tooltip was set first.
            if (!onControl && f.Kind != FeatureKind.Action && f.Kind != FeatureKind.Slider && HubInput.Hover(id, tip))
                Activate(f);
            else if (!onControl && HubInput.Tooltip == null && tip != null)
                HubInput.Tooltip = L10n.T(tip);
            // A right click steps a choice backward; on any other card it adds or removes a
            // favourite. On an action's button it is left to the handling above.
            if (HubInput.RightClicked && !(f.Kind == FeatureKind.Action && onControl))
            {
                HubInput.Consume();
                if (f.Kind == FeatureKind.Choice) f.Cycle?.Invoke(true);
                else HubPrefs.ToggleFavorite(f);
                HubInput.Sound(SoundID.MenuTick);
            }
        }

        /// <summary>
        /// While armed, the button asks for the second click; otherwise it shows the feature's
        /// verb, or "Open" when it has none.
        /// </summary>
        private static string ActionLabel(HubFeature f) => Confirming(f) ? "Click again" : f.Verb ?? "Open";
    }
}
