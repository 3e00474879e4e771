/*
 * Draws a proxy settings window over the title menu on its own, outside the normal UI element
 * tree. Open stores the current menu state, switches MenuUI to an empty state under menu mode 888
 * and sets a flag. Each frame, Update moves the mouse wheel delta into a private field, and Draw
 * feeds it to HubInput and paints the window: a header, a hero panel, three tabs and a clipped,
 * scrollable content area filled by HubProxy. Draw closes itself when the menu has moved away from
 * the empty state. Close and RestoreMenu put the stored menu back only while that empty state is
 * still current.
 */
using System;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Hub;
using IxbeLia.Languages;
using IxbeLia.Menu;
using IxbeLia.Networking;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameContent.UI.Elements;
using Terraria.GameInput;
using Terraria.UI;

namespace IxbeLia.Menu
{
    public static class ProxyMenu
    {
        /// <summary>
        /// Identity marker: comparing MenuUI.CurrentState against this instance tells whether the
        /// menu is still the one Open installed.
        /// </summary>
        private static readonly UIState _blank = new UIState();

        private static readonly string[] Tabs = new string[]
        {
            "Locations",
            "My Proxies",
            "Settings"
        };

        /// <summary>
        /// Item icon IDs, matched by index to the entries of Tabs.
        /// </summary>
        private static readonly int[] TabIcons = new int[]
        {
            4766,
            327,
            1344
        };

        /// <summary>
        /// Menu state and mode saved by Open, so RestoreMenu can return to them.
        /// </summary>
        private static UIState _returnState;

        private static int _returnMenuMode;

        private static bool _open;

        private static int _tab;

        /// <summary>
        /// Scroll offset in pixels, kept between 0 and the previous frame's content height minus
        /// the visible height.
        /// </summary>
        private static float _scroll;

        private static float _contentHeight;

        /// <summary>
        /// Drag state for the scrollbar, passed by reference to HubKit.Scrollbar.
        /// </summary>
        private static string _scrollDrag;

        private static float _scrollFrom;

        /// <summary>
        /// Opening animation progress from 0 to 1, used for the backdrop alpha and the slide-in
        /// offset.
        /// </summary>
        private static float _fade;

        public static bool IsOpen
        {
            get
            {
                // Needs Main.gameMenu as well as the flag, so it reads false once a world is
                // entered even if _open is still set.
                return _open && Main.gameMenu;
            }
        }

        public static bool CanOpen
        {
            get
            {
                // Allowed only on the title menu in single-player net mode, and not in menu modes
                // 10, 14 or 15.
                return Main.gameMenu && Main.netMode == 0 && Main.menuMode != 10 && Main.menuMode != 14 && Main.menuMode != 15;
            }
        }

        public static void Toggle()
        {
            if (IsOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        public static void Open()
        {
            if (!CanOpen || IsOpen)
            {
                return;
            }
            Proxy.EnsureLoaded();
            ProxyPool.Start();
            // The MenuUI state is kept only when the menu is already in mode 888, because that is
            // the only mode in which that state is showing.
            _returnState = ((Main.menuMode == 888) ? Main.MenuUI.CurrentState : null);
            _returnMenuMode = Main.menuMode;
            // Showing the empty state under mode 888 leaves the screen to Draw.
            Main.MenuUI.SetState(_blank);
            Main.menuMode = 888;
            _open = true;
            _fade = 0f;
            _scroll = 0f;
        }

        public static void Close()
        {
            if (_open)
            {
                _open = false;
                HubInput.Focus = null;
                RestoreMenu();
            }
        }

        /// <summary>
        /// In a world, this opens the hub's proxy section and sets the terminal flag instead. On
        /// the menu it returns true whenever CanOpen holds, even if Open then returns early because
        /// the window is already open.
        /// </summary>
        public static bool OpenFromCommand()
        {
            if (!Main.gameMenu)
            {
                ClientHub.OpenSection("proxy");
                InputState.TildeTerminal = true;
                return true;
            }
            if (CanOpen)
            {
                Open();
                return true;
            }
            return false;
        }
        public static void Draw(SpriteBatch sb)
        {
            if (!_open)
            {
                return;
            }
            // Something else changed the menu, so the flag is cleared without restoring anything,
            // which would otherwise overwrite the new state.
            if (!Main.gameMenu || Main.menuMode != 888 || Main.MenuUI.CurrentState != _blank)
            {
                _open = false;
                HubInput.Focus = null;
                return;
            }
            try
            {
                HubPrefs.EnsureLoaded();
                HubInput.Begin();
                // The wheel delta collected by Update is handed to HubInput once and then cleared,
                // so each scroll applies in one frame only.
                if (ScrollWheel != 0)
                {
                    HubInput.Wheel = ScrollWheel;
                    ScrollWheel = 0;
                }
                // Adds 0.12 per frame, so the fade reaches 1 on the ninth frame (8 × 0.12 = 0.96,
                // then clamped to 1); with animations off it starts at 1.
                _fade = (HubPrefs.Animations ? Math.Min(1f, _fade + 0.12f) : 1f);
                // Slides the window up from 16 pixels below its final place as the fade goes from
                // 0 to 1.
                HubInput.Matrix = Matrix.CreateTranslation(0f, (1f - _fade) * 16f, 0f) * HubInput.Matrix;
                HubInput.Restart(sb, false);
                DrawWindow(sb);
                if (HubInput.Clicked)
                {
                    HubInput.Consume();
                }
                HubInput.End(sb);
                // The tooltip is captured before the batch is restarted with the plain UI scale
                // matrix, so MouseText draws without HubInput's transform.
                string tooltip = HubInput.Tooltip;
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
                if (tooltip != null)
                {
                    Main.instance.MouseText(L10n.T(tooltip));
                }
                // Escape closes the window only on a fresh key press, and only while no text field
                // holds focus.
                if (Main.keyState.IsKeyDown(Keys.Escape) && !Main.oldKeyState.IsKeyDown(Keys.Escape) && HubInput.Focus == null)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                // On any draw error the exception is logged through LogOnce, and clipping and the
                // scissor rectangle are reset. The batch is then ended, with a failure ignored,
                // and begun again, so later menu drawing finds an open batch with the usual UI
                // settings.
                ClientLog.LogOnce(ex);
                HubInput.Clipping = false;
                try
                {
                    sb.End();
                }
                catch
                {
                }
                sb.GraphicsDevice.ScissorRectangle = sb.GraphicsDevice.Viewport.Bounds;
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
            }
        }

        public static void Update()
        {
            // Updated on every frame, whether or not the window is open: true only inside a world
            // as a multiplayer client.
            ProxyPool.PlayingOnline = !Main.gameMenu && Main.netMode == 1;
            if (!IsOpen)
            {
                return;
            }
            // The wheel delta is taken and PlayerInput's deltas are zeroed, so other code reading
            // them later in the frame sees no scroll.
            if (PlayerInput.ScrollWheelDelta != 0)
            {
                ScrollWheel += PlayerInput.ScrollWheelDelta;
                PlayerInput.ScrollWheelDelta = 0;
                PlayerInput.ScrollWheelDeltaForUI = 0;
            }
        }

        private static HubTheme Theme
        {
            get
            {
                return HubTheme.Current;
            }
        }

        private static void RestoreMenu()
        {
            // If the menu has moved on since Open, the saved state is dropped without touching the
            // menu.
            if (!Main.gameMenu || Main.menuMode != 888 || Main.MenuUI.CurrentState != _blank)
            {
                _returnState = null;
                return;
            }
            if (_returnState != null)
            {
                Main.MenuUI.SetState(_returnState);
                Main.menuMode = 888;
            }
            else
            {
                // With no saved state, the previous mode is restored; a previous mode of 888
                // without a state would show nothing, so mode 0 is used instead.
                Main.menuMode = ((_returnMenuMode == 888) ? 0 : _returnMenuMode);
            }
            _returnState = null;
        }
        private static void DrawWindow(SpriteBatch sb)
        {
            int width = Main.instance.GraphicsDevice.Viewport.Width;
            Viewport viewport = Main.instance.GraphicsDevice.Viewport;
            // Sizes are in unscaled UI units. For a 1920×1080 viewport at scale 1, the width
            // clamps from 1860 to 1040 and the height from 970 to 680, placing the window at (440,
            // 210).
            float screenWidth = width / Main.UIScale / HubInput.Scale;
            float screenHeight = viewport.Height / Main.UIScale / HubInput.Scale;
            int windowWidth = (int)MathHelper.Clamp(screenWidth - 60f, 640f, 1040f);
            int windowHeight = (int)MathHelper.Clamp(screenHeight - 110f, 420f, 680f);
            Rectangle window = new Rectangle((int)(screenWidth - windowWidth) / 2, (int)Math.Max(20f, (screenHeight - windowHeight) / 2f + 10f), windowWidth, windowHeight);
            // The dimming backdrop extends 10 pixels past every screen edge and fades in with
            // _fade.
            HubKit.Fill(sb, new Rectangle(-10, -10, (int)screenWidth + 20, (int)screenHeight + 20), Color.Black * (0.35f * _fade));
            HubKit.Panel(sb, window, Theme.Window * Math.Max(0.92f, HubPrefs.Opacity), Color.Black);
            if (HubInput.In(window))
            {
                HubInput.Hover("px:window");
            }
            Rectangle header = new Rectangle(window.X + 16, window.Y + 10, window.Width - 32, 50);
            HubIcon.Item(156).Draw(sb, new Rectangle(header.X, header.Y + 6, 36, 36));
            HubKit.Title(sb, "Proxy", header.X + 48, header.Y + 2, 300f, 0.62f, Color.White);
            HubKit.Text(sb, "Hide your IP from the servers you join: pick a country, like a VPN.", header.X + 50, header.Y + 30, Theme.Muted, 0.7f, header.Width - 100);
            HubIcon closeIcon = HubIcon.Texture("Images/UI/SearchCancel");
            // Returns right after closing so that nothing else is drawn or handled for a window
            // that is already closed.
            if (HubKit.IconButton(sb, "px:close", new Rectangle(header.Right - 32, header.Y + 8, 32, 32), closeIcon, "Close (Esc)"))
            {
                Close();
                return;
            }
            HubKit.Line(sb, window.X + 12, header.Bottom + 4, window.Width - 24, Theme.Muted * 0.18f);
            int bodyTop = header.Bottom + 12;
            // Wider windows, 880 pixels or more, get a 320-pixel hero panel; narrower ones get
            // 290.
            int heroWidth = ((window.Width >= 880) ? 320 : 290);
            Rectangle hero = new Rectangle(window.X + 12, bodyTop, heroWidth, window.Bottom - bodyTop - 12);
            // Reassigned on every frame so HubProxy can jump back to the Locations tab with the
            // scroll reset.
            Action show = delegate
            {
                _tab = 0;
                _scroll = 0f;
            };
            HubProxy.ShowLocations = show;
            HubProxy.DrawHero(sb, hero);
            Rectangle column = new Rectangle(hero.Right + 12, bodyTop, window.Right - hero.Right - 24, hero.Height);
            Rectangle tabsRow = new Rectangle(column.X, column.Y, column.Width, 38);
            int tabX = tabsRow.X;
            for (int i = 0; i < Tabs.Length; i++)
            {
                // Each pill is its label's width at 0.8 scale plus 54 pixels for the icon and
                // padding, with a 6-pixel gap between pills.
                int pillWidth = (int)HubKit.Measure(Tabs[i], 0.8f) + 54;
                Rectangle pill = new Rectangle(tabX, tabsRow.Y, pillWidth, tabsRow.Height);
                bool selected = _tab == i;
                bool inside = HubInput.In(pill);
                // A tab that is not selected becomes selected, with the scroll reset and a sound
                // played, when HubInput.Hover returns true for its pill.
                if (inside && HubInput.Hover("px:tab:" + i) && !selected)
                {
                    _tab = i;
                    _scroll = 0f;
                    HubInput.Sound(12);
                }
                float hover = HubInput.Anim("px:tab:" + i, inside || selected);
                HubKit.Box(sb, pill, (selected ? Color.Lerp(Theme.Slot, Theme.Accent, 0.35f) : Color.Lerp(Theme.Card, Theme.CardHover, hover)) * 0.95f);
                HubIcon.Item(TabIcons[i]).Draw(sb, new Rectangle(pill.X + 10, pill.Y + 9, 20, 20));
                HubKit.Text(sb, Tabs[i], pill.X + 36, pill.Y + 10, selected ? Color.White : Theme.Text, 0.8f);
                tabX += pillWidth + 6;
            }
            // 16 pixels on the right are kept free for the scrollbar, and the wheel hit area below
            // includes that strip.
            Rectangle content = new Rectangle(column.X, tabsRow.Bottom + 8, column.Width - 16, column.Bottom - tabsRow.Bottom - 8);
            float viewHeight = content.Height;
            // This uses the content height measured on the previous frame, because the current
            // height is known only after drawing.
            float maxScroll = Math.Max(0f, _contentHeight - viewHeight);
            if (HubInput.Wheel != 0 && HubInput.In(new Rectangle(content.X, content.Y, content.Width + 16, content.Height)))
            {
                // A wheel delta of 120 moves the view by 48 pixels; a positive delta scrolls
                // towards the top.
                _scroll -= HubInput.Wheel * 0.4f;
            }
            _scroll = MathHelper.Clamp(_scroll, 0f, maxScroll);
            HubInput.BeginClip(sb, content);
            // Content is drawn shifted up by the scroll offset and clipped to the content
            // rectangle.
            int body = content.Y - (int)_scroll;
            int height;
            // Tab index 1 draws the user's own proxies and 2 the settings; 0, or any other value,
            // draws the locations.
            if (_tab == 1)
            {
                height = HubProxy.DrawMine(sb, content.X, body, content.Width - 4);
            }
            else if (_tab == 2)
            {
                height = HubProxy.DrawSettings(sb, content.X, body, content.Width - 4);
            }
            else
            {
                height = HubProxy.DrawLocations(sb, content.X, body, content.Width - 4);
            }
            HubInput.EndClip(sb);
            // Adds 10 pixels of bottom padding; the next frame clamps the scroll against this
            // value.
            _contentHeight = height + 10;
            // The scrollbar appears only when content overflows the view, and its return value
            // replaces the scroll offset, so a drag overrides the wheel.
            if (_contentHeight > viewHeight)
            {
                _scroll = HubKit.Scrollbar(sb, "px:scroll", new Rectangle(content.Right + 4, content.Y, 12, content.Height), _scroll, _contentHeight, viewHeight, ref _scrollDrag, ref _scrollFrom);
            }
        }

        /// <summary>
        /// Wheel delta gathered by Update and consumed by Draw.
        /// </summary>
        private static int ScrollWheel;
    }
}
