/*
 * Shows a full-screen Bots window over the title menu by swapping the menu UI to an empty state
 * under menu mode 888 and remembering what was there, so Close can put it back. Update holds wheel
 * movement in a private counter so the menu underneath does not scroll, and Draw passes it to
 * HubInput before drawing. While DrawWindow runs, HubBots.ShowTab and HubBots.ScrollTo point at
 * this page's tab and scroll fields, and the earlier delegates are restored afterwards. The scroll
 * range on each frame comes from the content height drawn on the frame before.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxbeLia.Core;
using IxbeLia.Hub;
using IxbeLia.Languages;
using IxbeLia.MultiClient;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent.UI.Chat;
using Terraria.GameInput;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Menu
{
    // The Bots page, full size over the menu background: running sessions, new bots,
    // saved ones, options, connection routes and sets.
    public static class BotsMenu
    {
        private static HubTheme Theme => HubTheme.Current;
        /// <summary>
        /// Marker state: Close and Draw compare against it by reference to tell whether this page
        /// still owns the menu.
        /// </summary>
        private static readonly UIState _blank = new UIState();
        /// <summary>
        /// Kept only when the menu was already in mode 888; otherwise Close restores the plain menu
        /// mode number in _returnMenuMode.
        /// </summary>
        private static UIState _returnState;
        private static int _returnMenuMode;
        private static bool _open;
        private static int _tab;
        private static float _scroll;
        private static float _contentHeight;
        private static string _scrollDrag;
        private static float _scrollFrom;
        /// <summary>
        /// A value of -1 means no animated scroll is pending; HubBots.ScrollTo sets a value of zero
        /// or more.
        /// </summary>
        private static float _scrollTarget = -1f;
        private static float _fade;
        /// <summary>
        /// Wheel delta gathered in Update and handed to HubInput at the start of the next Draw.
        /// </summary>
        private static int _scrollWheel;

        /// <summary>
        /// Parallel to TabIcons; the index is the value stored in _tab and the one the switch in
        /// DrawWindow selects on.
        /// </summary>
        private static readonly string[] Tabs = { "Sessions", "New Bot", "Saved", "Options", "Connection", "Sets" };
        private static readonly int[] TabIcons = { 263, 498, 149, 1344, 4766, 264 };

        /// <summary>
        /// Also requires the title menu, so the flag never reports open while in a world.
        /// </summary>
        public static bool IsOpen => _open && Main.gameMenu;
        public static bool CanOpen => ProxyMenu.CanOpen;

        public static void Toggle()
        {
            if (IsOpen) Close(); else Open();
        }

        public static void Open()
        {
            if (!CanOpen || IsOpen)
                return;
            ProxyMenu.Close();
            // A null return state means Close will restore a menu mode rather than a UI state.
            _returnState = Main.menuMode == 888 ? Main.MenuUI.CurrentState : null;
            _returnMenuMode = Main.menuMode;
            Main.MenuUI.SetState(_blank);
            Main.menuMode = 888;
            _open = true;
            _fade = 0f;
            _scroll = 0f;
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        public static void Close()
        {
            if (!_open)
                return;
            _open = false;
            HubInput.Focus = null;
            SoundEngine.PlaySound(SoundID.MenuClose);
            // Restore only if the blank state is still showing; if other code replaced it, that
            // screen is left alone.
            if (Main.gameMenu && Main.menuMode == 888 && ReferenceEquals(Main.MenuUI.CurrentState, _blank))
            {
                if (_returnState != null)
                {
                    Main.MenuUI.SetState(_returnState);
                    Main.menuMode = 888;
                }
                else
                {
                    Main.MenuUI.SetState(null);
                    // A previous mode of 888 with no saved state would leave an empty screen, so
                    // it falls back to mode 0.
                    Main.menuMode = _returnMenuMode == 888 ? 0 : _returnMenuMode;
                }
            }
            _returnState = null;
        }

        public static bool OpenFromCommand()
        {
            // In a world there is no title menu, so the bots section of the client hub is opened
            // instead.
            if (!Main.gameMenu)
            {
                ClientHub.OpenSection("bots", 0);
                InputState.TildeTerminal = true;
                return true;
            }
            if (!CanOpen)
                return false;
            Open();
            return true;
        }

        public static void Update()
        {
            if (!IsOpen)
                return;
            if (PlayerInput.ScrollWheelDelta != 0)
            {
                _scrollWheel += PlayerInput.ScrollWheelDelta;
                // Both deltas are cleared so no other menu code also scrolls on the same input.
                PlayerInput.ScrollWheelDelta = 0;
                PlayerInput.ScrollWheelDeltaForUI = 0;
            }
        }

        public static void Draw(SpriteBatch sb)
        {
            if (!_open)
                return;
            // Something else changed the menu, so the page closes itself quietly, without sound or
            // state restore.
            if (!Main.gameMenu || Main.menuMode != 888 || !ReferenceEquals(Main.MenuUI.CurrentState, _blank))
            {
                _open = false;
                HubInput.Focus = null;
                return;
            }
            // Saved so the finally block can restore whatever handlers were set before this frame.
            var previousShowTab = HubBots.ShowTab;
            var previousScrollTo = HubBots.ScrollTo;
            try
            {
                HubPrefs.EnsureLoaded();
                HubInput.Begin();
                if (_scrollWheel != 0)
                {
                    HubInput.Wheel = _scrollWheel;
                    _scrollWheel = 0;
                }
                // With animations on, fade rises 0.12 per frame and reaches 1 on the ninth frame
                // (0.96 after eight).
                _fade = HubPrefs.Animations ? Math.Min(1f, _fade + 0.12f) : 1f;
                // The window starts 16 units low and slides up as the fade completes.
                HubInput.Matrix = Matrix.CreateTranslation(0f, (1f - _fade) * 16f, 0f) * HubInput.Matrix;
                HubInput.Restart(sb, false);
                HubBots.ShowTab = tab => { _tab = tab; _scroll = 0f; };
                HubBots.ScrollTo = offset => _scrollTarget = Math.Max(0f, offset);

                DrawWindow(sb);

                if (HubInput.Clicked)
                    HubInput.Consume();
                HubInput.End(sb);
                var tooltip = HubInput.Tooltip;
                // The batch is restarted with Main.UIScaleMatrix so the tooltip is drawn in the
                // game's own UI transform.
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
                    RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
                if (tooltip != null)
                    Main.instance.MouseText(L10n.T(tooltip));
                // Only the key-down edge counts, and not while a text field has focus, so Esc
                // typed into a field does not close the page.
                if (Main.keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape)
                    && !Main.oldKeyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape)
                    && HubInput.Focus == null)
                    Close();
            }
            catch (Exception e)
            {
                // After logging, clipping is switched off and the scissor reset to the whole
                // viewport, and the batch reopened, so the rest of the frame can still draw.
                ClientLog.LogOnce(e);
                HubInput.Clipping = false;
                try { sb.End(); } catch { }
                sb.GraphicsDevice.ScissorRectangle = sb.GraphicsDevice.Viewport.Bounds;
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
                    RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
            }
            finally
            {
                HubBots.ShowTab = previousShowTab;
                HubBots.ScrollTo = previousScrollTo;
            }
        }

        private static void DrawWindow(SpriteBatch sb)
        {
            var size = Main.instance.GraphicsDevice.Viewport;
            // Screen size in hub units; e.g. a 1920-wide viewport at UIScale 1 and hub scale 1
            // gives 1920, so width is clamped to 1000 and the window starts at x 460.
            float screenW = size.Width / Main.UIScale / HubInput.Scale;
            size = Main.instance.GraphicsDevice.Viewport;
            float screenH = size.Height / Main.UIScale / HubInput.Scale;
            int width = (int)MathHelper.Clamp(screenW - 60f, 640f, 1000f);
            int height = (int)MathHelper.Clamp(screenH - 110f, 420f, 720f);
            // Centred with a 10-unit downward shift, but never closer than 20 units to the top.
            var window = new Rectangle((int)(screenW - width) / 2, (int)Math.Max(20f, (screenH - height) / 2f + 10f), width, height);
            // Dim layer overshoots the screen by 10 on each side; its alpha follows the fade.
            HubKit.Fill(sb, new Rectangle(-10, -10, (int)screenW + 20, (int)screenH + 20), Color.Black * (0.35f * _fade));
            HubKit.Panel(sb, window, Theme.Window * Math.Max(0.92f, HubPrefs.Opacity), Color.Black);
            if (HubInput.In(window))
                HubInput.Hover("bm:window", null);

            var title = new Rectangle(window.X + 16, window.Y + 10, window.Width - 32, 50);
            // Icon bobs up and down by up to 2 units.
            float bob = (float)Math.Sin(Main.GlobalTimeWrappedHourly * 2f) * 2f;
            HubIcon.Item(263).Draw(sb, new Rectangle(title.X, (int)(title.Y + 6 + bob), 36, 36), Color.White, 2f);
            HubKit.Title(sb, "Bots", title.X + 48, title.Y + 2, 300f, 0.62f, Color.White);
            HubKit.Text(sb, "Extra players you control: play as them, here or on a friend's server, at the same time.",
                title.X + 50, title.Y + 30, Theme.Muted, 0.7f, title.Width - 100);
            if (HubKit.IconButton(sb, "bm:close", new Rectangle(title.Right - 32, title.Y + 8, 32, 32),
                HubIcon.Texture("Images/UI/SearchCancel"), "Close (Esc)", false))
            {
                Close();
                return;
            }
            HubKit.Line(sb, window.X + 12, title.Bottom + 4, window.Width - 24, Theme.Muted * 0.18f);

            var tabsRow = new Rectangle(window.X + 16, title.Bottom + 12, window.Width - 32, 38);
            int x = tabsRow.X;
            int totalWidth = 0;
            for (int i = 0; i < Tabs.Length; i++)
                totalWidth += (int)HubKit.Measure(Tabs[i] + (i == 0 ? " (00)" : ""), 0.8f) + 54 + 6;
            // Overflow is spread across the tabs, with padding not below 40; e.g. 900 needed in
            // 868 gives 54 - 32/6 - 1 = 48.
            int pad = totalWidth > tabsRow.Width ? Math.Max(40, 54 - (totalWidth - tabsRow.Width) / Tabs.Length - 1) : 54;
            for (int i = 0; i < Tabs.Length; i++)
            {
                string label = Tabs[i] + (i == 0 ? " (" + MultiClientManager.Count + ")" : "");
                int pillWidth = (int)HubKit.Measure(label, 0.8f) + pad;
                var pill = new Rectangle(x, tabsRow.Y, pillWidth, tabsRow.Height);
                bool selected = _tab == i;
                bool inside = HubInput.In(pill);
                // Switching resets scroll; the New Bot tab also refreshes the character list
                // first.
                if (inside && HubInput.Hover("bm:tab:" + i, null) && !selected)
                {
                    _tab = i;
                    _scroll = 0f;
                    if (i == 1)
                        MultiClientManager.RefreshCharacters();
                    HubInput.Sound(SoundID.MenuTick);
                }
                // Eased 0 to 1 value that blends the card colour toward the hover colour.
                float t = HubInput.Anim("bm:tab:" + i, inside || selected, 0.2f);
                HubKit.Box(sb, pill, (selected ? Color.Lerp(Theme.Slot, Theme.Accent, 0.35f) : Color.Lerp(Theme.Card, Theme.CardHover, t)) * 0.95f);
                HubIcon.Item(TabIcons[i]).Draw(sb, new Rectangle(pill.X + 10, pill.Y + 9, 20, 20), Color.White, 2f);
                HubKit.Text(sb, label, pill.X + 36, pill.Y + 10, selected ? Color.White : Theme.Text, 0.8f);
                x += pillWidth + 6;
            }

            // Width leaves 16 units on the right for the scrollbar.
            var content = new Rectangle(window.X + 16, tabsRow.Bottom + 10, window.Width - 32 - 16, window.Bottom - tabsRow.Bottom - 22);
            float viewport = content.Height;
            // _contentHeight is from the previous frame, so a tab switch may clamp against the old
            // height for one frame.
            float maxScroll = Math.Max(0f, _contentHeight - viewport);
            // The wheel area includes the scrollbar strip; each wheel unit moves 0.4, so a delta
            // of 120 scrolls 48.
            if (HubInput.Wheel != 0 && HubInput.In(new Rectangle(content.X, content.Y, content.Width + 16, content.Height)))
                _scroll -= HubInput.Wheel * 0.4f;
            if (_scrollTarget >= 0f)
            {
                float target = Math.Min(_scrollTarget, maxScroll);
                // Moves 25% of the remaining distance each frame, or jumps straight there with
                // animations off.
                _scroll = HubPrefs.Animations ? MathHelper.Lerp(_scroll, target, 0.25f) : target;
                // The target is dropped once within 1 unit, or as soon as the wheel is used, so
                // manual scrolling wins.
                if (Math.Abs(_scroll - target) < 1f || HubInput.Wheel != 0)
                    _scrollTarget = -1f;
            }
            _scroll = MathHelper.Clamp(_scroll, 0f, maxScroll);
            HubInput.BeginClip(sb, content);
            int body = content.Y - (int)_scroll;
            // Index 0 and any value not listed draw the sessions tab.
            int drawnHeight = _tab switch
            {
                1 => HubBots.DrawNew(sb, content.X, body, content.Width - 4),
                2 => HubBots.DrawSaved(sb, content.X, body, content.Width - 4),
                3 => HubBots.DrawOptions(sb, content.X, body, content.Width - 4),
                4 => HubBotRoutes.Draw(sb, content.X, body, content.Width - 4),
                5 => HubBotSets.Draw(sb, content.X, body, content.Width - 4),
                _ => HubBots.DrawSessions(sb, content.X, body, content.Width - 4),
            };
            HubInput.EndClip(sb);
            // Adds a 10-unit bottom margin; read on the next frame for maxScroll.
            _contentHeight = drawnHeight + 10;
            // The scrollbar returns the new offset and keeps drag state across frames through the
            // two ref fields.
            if (_contentHeight > viewport)
                _scroll = HubKit.Scrollbar(sb, "bm:scroll", new Rectangle(content.Right + 4, content.Y, 12, content.Height),
                    _scroll, _contentHeight, viewport, ref _scrollDrag, ref _scrollFrom);
        }
    }
}
