/*
 * Builds a menu window that lists saved characters and ones dropped in during the session, and
 * shows a portrait and details for the one selected. For that character it offers actions to edit,
 * wear, paste as tile art, send in chat, or copy. Open reloads the entry list before showing the
 * singleton, and Update refreshes a cloned copy of the local player for the "current" row. Draw
 * calls DrawContents, which draws either the buff picker or the list and detail layout. Each
 * button's return value is its click. The list ends and restarts the SpriteBatch for scissor
 * clipping and for each portrait, then restores the batch state the window expects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Hub;
using IxbeLia.Languages;
using IxbeLia.MultiClient;
using IxbeLia.Networking;
using IxbeLia.Sharing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.UI.Elements;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Menu
{
    /// <summary>My Character.</summary>
    public partial class CharacterWindow : UIState
    {
        /// <summary>
        /// One shared window, built on first use; Reset clears it so the next Instance call builds
        /// a fresh one.
        /// </summary>
        private static CharacterWindow _instance;
        public static CharacterWindow Instance => _instance ?? (_instance = new CharacterWindow());

        public static void Open()
        {
            // When BlocksTool reports true, the window is neither reloaded nor shown.
            if (ServerModes.BlocksTool())
            {
                return;
            }
            // Reload runs before SetState so the list shows current files each time the window
            // opens.
            Instance.Reload();
            MenuState.CustomUI2.SetState(Instance);
            SoundEngine.PlaySound(10);
        }

        public static void OpenBuffs()
        {
            Open();
            // These flags are set after Open, so the window opens straight into the buff picker;
            // _buffsOnly makes its Back button return to the cheat panel instead of My Character.
            Instance._buffView = true;
            Instance._buffsOnly = true;
            BuffPicker.Reset();
        }

        public static void Reset()
        {
            // Only the window is dropped: the static _dropped list and _parts keep their contents.
            _instance = null;
        }

        //Characters received this session.
        private static readonly List<Entry> _dropped = new List<Entry>();

        /// <summary>
        /// One row of the list; Preview is the clone that the portrait code mutates, so Player
        /// itself is left as loaded.
        /// </summary>
        private sealed class Entry
        {
            public string Path;
            public Player Player;
            public Player Preview;  //a copy, used only for drawing the portrait
            /// <summary>
            /// True only for characters added through AddDropped, which get a tag in the list and
            /// their file name in the details.
            /// </summary>
            public bool Dropped;
        }

        public static void AddDropped(string path, Player player)
        {
            // Any earlier drop with the same path, ignoring case, is removed first, so dropping a
            // file twice leaves one row, and the newest drop is first.
            _dropped.RemoveAll(e => string.Equals(e.Path, path, StringComparison.OrdinalIgnoreCase));
            _dropped.Insert(0, new Entry { Path = path, Player = player, Preview = player.SafeSerializedClone(), Dropped = true });
            // An open window rebuilds its list at once; with no window yet, the next Open picks
            // the entry up.
            _instance?.Reload();
        }

        /// <summary>
        /// Dropped entries come first, then characters from MultiClientManager, in that order.
        /// </summary>
        private List<Entry> _entries = new List<Entry>();
        /// <summary>
        /// -1 selects the "You (current)" row drawn above the entries; 0 and up index into
        /// _entries.
        /// </summary>
        private int _selected = -1;
        /// <summary>
        /// Scroll offset of the list in pixels; it is clamped to the content height each time
        /// DrawList runs.
        /// </summary>
        private float _scroll;
        private Player _me;
        /// <summary>
        /// Countdown in Update calls until _me is cloned again.
        /// </summary>
        private int _meRefresh;
        private UIElement _area;
        /// <summary>
        /// Reset to false at the start of every Update and set true while the mouse is over the
        /// panel.
        /// </summary>
        public static bool MousedOver;

        /// <summary>
        /// A flags value combined with XOR by the wear toggles; being static, the choice survives
        /// Reset.
        /// </summary>
        private static WearParts _parts = WearParts.All;
        private bool _buffView;
        private bool _buffsOnly;
        private string _editing;
        private string _editText = "";
        private bool _ghostMenu;
        /// <summary>
        /// Rectangle of the mode chip that was clicked, used to place the ghost menu just below it.
        /// </summary>
        private Rectangle _ghostAnchor;

        private static readonly object _editMarker = new object();

        /// <summary>
        /// The list is rebuilt from a copy of _dropped plus every character whose Player loaded,
        /// each with its own preview clone.
        /// </summary>
        private void Reload()
        {
            MultiClientManager.RefreshCharacters();
            List<Entry> list = new List<Entry>(_dropped);
            foreach (CharacterEntry c in MultiClientManager.Characters)
            {
                if (c.Player != null)
                {
                    list.Add(new Entry { Path = c.Path, Player = c.Player, Preview = c.Player.SafeSerializedClone() });
                }
            }
            _entries = list;
            // With 5 entries and _selected at 7 before a reload that leaves 3, the bounds passed
            // are -1 and 2; an empty list leaves only -1, the current-player row.
            _selected = _selected.Clamp(-1, _entries.Count - 1);
        }

        public override void OnInitialize()
        {
            // The outer area is 87.5% of the screen wide, held between 640 and 900 pixels,
            // centered, starting 120 pixels down and filling the rest of the height.
            UIElement area = new UIElement();
            area.Width.Set(0f, 0.875f);
            area.MaxWidth.Set(900f, 0f);
            area.MinWidth.Set(640f, 0f);
            area.Top.Set(120f, 0f);
            area.Height.Set(-120f, 1f);
            area.HAlign = 0.5f;
            Append(area);

            UIPanel panel = new UIPanel();
            panel.Width.Set(0f, 1f);
            // The panel leaves 90 pixels free at the bottom of the area; its inner rectangle is
            // what DrawContents lays out in.
            panel.Height.Set(-90f, 1f);
            panel.BackgroundColor = new Color(33, 43, 79) * 0.8f;
            area.Append(panel);
            _area = panel;
        }

        public override void ScrollWheel(UIScrollWheelEvent evt)
        {
            base.ScrollWheel(evt);
            // The wheel drives whichever view is visible; a step of 120 moves 60 pixels, and the
            // list clamps its value when it draws.
            if (_buffView)
            {
                BuffPicker.Scroll -= evt.ScrollWheelValue / 2f;
                return;
            }
            _scroll -= evt.ScrollWheelValue / 2f;
        }

        public override void Update(GameTime gameTime)
        {
            // Cleared before base.Update so the flag only holds for frames where the panel is
            // really hovered.
            MousedOver = false;
            base.Update(gameTime);
            if (_area != null && _area.IsMouseHovering)
            {
                // Marking mouseInterface keeps clicks on the panel from also acting on the game
                // world.
                Main.LocalPlayer.mouseInterface = true;
                MousedOver = true;
            }
            // The current-player clone is refreshed every 30 updates, or at once when missing; if
            // cloning throws, the old clone stays in use.
            if (--_meRefresh <= 0 || _me == null)
            {
                _meRefresh = 30;
                try { _me = Main.LocalPlayer.SafeSerializedClone(); }
                catch { }
            }
        }

        public override void Draw(SpriteBatch sb)
        {
            base.Draw(sb);
            // Errors while drawing are logged instead of escaping the UI draw, and EndFrame still
            // runs afterwards.
            try
            {
                DrawContents(sb);
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
            UiKit.EndFrame();
        }

        /// <summary>
        /// Null both for the current-player row (-1) and for an index left beyond the list.
        /// </summary>
        private Entry Selected => _selected >= 0 && _selected < _entries.Count ? _entries[_selected] : null;

        private void DrawContents(SpriteBatch sb)
        {
            CalculatedStyle dims = _area.GetInnerDimensions();
            Rectangle area = new Rectangle((int)dims.X, (int)dims.Y, (int)dims.Width, (int)dims.Height);

            if (_buffView)
            {
                Utils.DrawBorderStringBig(sb, L10n.T("Buffs"), new Vector2(area.X + 4, area.Y + 2), new Color(255, 231, 69), 0.5f);
                // The tooltip says where Back leads, as the click handler below decides.
                if (UiKit.Button(sb, new Rectangle(area.Right - 90, area.Y, 90, 30), "Back", UiKit.Blue, true, _buffsOnly ? "Back to the panel" : "Back to My Character"))
                {
                    _buffView = false;
                    BuffPicker.Reset();
                    SoundEngine.PlaySound(11);
                    if (_buffsOnly)
                    {
                        _buffsOnly = false;
                        // Opened through OpenBuffs, Back leaves the window; opened from the Buffs
                        // button, it returns to My Character.
                        MenuState.CustomUI2.SetState(CheatPanel.UiStateNewCheatPanel);
                    }
                    return;
                }
                BuffPicker.Draw(sb, new Rectangle(area.X, area.Y + 40, area.Width, area.Height - 40));
                return;
            }

            Utils.DrawBorderStringBig(sb, L10n.T("My Character"), new Vector2(area.X + 4, area.Y + 2), new Color(255, 231, 69), 0.5f);
            if (UiKit.Button(sb, new Rectangle(area.Right - 90, area.Y, 90, 30), "Back", UiKit.Blue))
            {
                MenuState.CustomUI2.SetState(CheatPanel.UiStateNewCheatPanel);
                SoundEngine.PlaySound(11);
                return;
            }
            // Placed 8 pixels left of the Back button; classic mode opens InventoryViewer,
            // otherwise ClientHub shows the player.
            if (UiKit.Button(sb, new Rectangle(area.Right - 90 - 8 - 150, area.Y, 150, 30), "View my inventory", UiKit.Blue))
            {
                if (ClientHub.ClassicNow)
                {
                    InventoryViewer.Open(Main.myPlayer);
                }
                else
                {
                    ClientHub.ShowPlayer(Main.myPlayer);
                }
                return;
            }

            int top = area.Y + 40;
            // The list takes two fifths of the width but at most 300 pixels: 800 wide gives 300,
            // 600 wide gives 240.
            int listW = Math.Min(300, area.Width * 2 / 5);
            Rectangle list = new Rectangle(area.X, top, listW, area.Bottom - top);
            // Details take the rest of the width after a 12-pixel gap.
            Rectangle details = new Rectangle(list.Right + 12, top, area.Right - list.Right - 12, area.Bottom - top);

            DrawList(sb, list);
            DrawDetails(sb, details);
            // Drawn after the details so the popup lies on top of them.
            DrawGhostMenu(sb);
        }

        private void DrawList(SpriteBatch sb, Rectangle box)
        {
            // The title is limited to the width left beside the 80-pixel Refresh button.
            UiKit.Text(sb, "Your characters", box.X + 4, box.Y + 10, Color.White, 0.85f, box.Width - 90);
            if (UiKit.Button(sb, new Rectangle(box.Right - 80, box.Y, 80, 24), "Refresh", UiKit.Blue, true,
                "Reads your Players folder again. Drop a .plr on the window to add one."))
            {
                Reload();
            }
            Rectangle inner = new Rectangle(box.X, box.Y + 30, box.Width, box.Height - 30);
            UiKit.Panel(sb, inner, new Color(20, 26, 50) * 0.75f);

            const int rowH = 56;
            // Rows are 56 pixels apart and drawn 52 high; the +1 counts the current-player row.
            // With 5 entries total is 336, so a view of 292 gives a maximum scroll of 44.
            int total = (_entries.Count + 1) * rowH;
            float maxScroll = Math.Max(0f, total - (inner.Height - 8));
            _scroll = MathHelper.Clamp(_scroll, 0f, maxScroll);

            Rectangle view = new Rectangle(inner.X + 4, inner.Y + 4, inner.Width - 8, inner.Height - 8);
            // The batch is ended so the scissor and a scissor-enabled rasterizer can take effect;
            // the previous values are kept to restore at the end.
            RasterizerState prevRaster = sb.GraphicsDevice.RasterizerState;
            Rectangle prevScissor = sb.GraphicsDevice.ScissorRectangle;
            sb.End();
            sb.GraphicsDevice.ScissorRectangle = ToScissor(view, prevScissor);
            RasterizerState raster = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor, DepthStencilState.None,
                raster, null, Main.UIScaleMatrix);

            // Hover is limited to the visible view, so rows scrolled out of it can't be hovered or
            // clicked.
            bool hovering = view.Contains(UiKit.Mouse);
            float y = view.Y - _scroll;
            // i = -1 draws the current-player row before the entries.
            for (int i = -1; i < _entries.Count; i++)
            {
                Rectangle row = new Rectangle(view.X, (int)y, view.Width, rowH - 4);
                y += rowH;
                // Rows entirely outside the view are skipped; partly visible rows are drawn and
                // cut by the scissor.
                if (row.Bottom < view.Top || row.Top > view.Bottom)
                {
                    continue;
                }
                Entry entry = i >= 0 ? _entries[i] : null;
                bool selected = i == _selected;
                bool mouseOver = hovering && row.Contains(UiKit.Mouse);
                Color rowColor = selected ? new Color(90, 110, 190) : mouseOver ? new Color(70, 88, 160) : new Color(50, 62, 115);
                UiKit.Panel(sb, row, rowColor * 0.92f);

                //Portrait.
                Player pp = entry != null ? entry.Preview : _me;
                // The clip rasterizer is passed on so the portrait's own batch restarts keep the
                // scissor test.
                DrawPortraitClipped(sb, pp, new Rectangle(row.X + 4, row.Y + 2, 44, 48), raster);

                string name = entry != null ? entry.Player.name : "You (current)";
                if (entry != null && entry.Dropped)
                {
                    // Chat-tag markup that colors the "(dropped)" suffix.
                    name += "  [c/C8A0FF:(dropped)]";
                }
                UiKit.Text(sb, name, row.X + 54, row.Y + 16, Color.White, 0.85f, row.Width - 60);
                // The current-player row shows the name of the worn character while one is worn,
                // otherwise the local player's summary.
                UiKit.Text(sb, entry != null ? UiKit.Summary(entry.Player)
                    : CharacterPresets.Wearing ? "[c/FFE645:wearing " + CharacterPresets.WornName + "]" : UiKit.Summary(Main.LocalPlayer),
                    row.X + 54, row.Y + 37, Color.White, 0.7f, row.Width - 60);

                if (mouseOver)
                {
                    Main.LocalPlayer.mouseInterface = true;
                    if (UiKit.Clicked)
                    {
                        // Clearing mouseLeftRelease uses up the click so no other control reacts
                        // to it in the same frame.
                        Main.mouseLeftRelease = false;
                        _selected = i;
                        SoundEngine.PlaySound(12);
                    }
                }
            }

            // Restores the saved scissor and rasterizer and begins the batch again with a plain
            // rasterizer for the rest of the window.
            sb.End();
            sb.GraphicsDevice.ScissorRectangle = prevScissor;
            sb.GraphicsDevice.RasterizerState = prevRaster;
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor, DepthStencilState.None,
                RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
        }

        /// <summary>
        /// Changes p itself (effects, frame, held item slot), so callers hand it a preview clone; a
        /// null player draws nothing.
        /// </summary>
        private static void DrawPortraitClipped(SpriteBatch sb, Player p, Rectangle box, RasterizerState clipRaster)
        {
            if (p == null)
            {
                return;
            }
            // Declared outside the try so the finally block can put the held item back.
            int slot = 0;
            Item held = null;
            try
            {
                //Keep another player's animation state from leaking.
                p.bellatroAlwaysLit = true;
                p.socialIgnoreLight = true;
                p.direction = 1;
                p.gravDir = 1f;
                p.ResetEffects();
                p.ResetVisibleAccessories();
                p.UpdateMiscCounter();
                p.UpdateDyes();
                p.PlayerFrame();
                // Frame rows set to 0 so every portrait uses the same first animation frame.
                p.bodyFrame.Y = p.legFrame.Y = p.headFrame.Y = 0;

                //The character is shown holding nothing: leaving the saved item in the slot
                //shows a floating copy of it below the feet.
                p.bellatroAlwaysLit = true;
                // The held item is swapped for an empty Item only for the length of the draw and
                // put back in finally, also when the draw throws.
                slot = p.selectedItem;
                held = p.inventory[slot];
                p.inventory[slot] = new Item();

                sb.End();
                // The player is drawn in an Immediate batch with point sampling, still using the
                // clip rasterizer.
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
                    clipRaster, null, Main.UIScaleMatrix);
                // Centers the player's hitbox in the box; DrawPlayer takes a world position, so
                // the screen position is added back.
                Vector2 topLeft = new Vector2(box.Center.X - p.width / 2f, box.Center.Y - p.height / 2f);
                Main.PlayerRenderer.DrawPlayer(Main.Camera, p, topLeft + Main.screenPosition, 0f, Vector2.Zero, 0f, 1f);
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
            finally
            {
                // held stays null only when the try failed before the swap, and then there is
                // nothing to put back.
                if (held != null)
                    p.inventory[slot] = held;
                //Put the batch back the way the window expects it.
                sb.End();
                // Returns to the Deferred batch with the clip rasterizer, which the list loop is
                // still drawing with.
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor, DepthStencilState.None,
                    clipRaster, null, Main.UIScaleMatrix);
            }
        }

        private void DrawMyStats(SpriteBatch sb, float x, float centerY)
        {
            Player p = Main.LocalPlayer;
            string mode;
            // Difficulty 1, 2 and 3 map to named modes; any other value shows Classic.
            switch (p.difficulty)
            {
                case 1: mode = "Mediumcore"; break;
                case 2: mode = "Hardcore"; break;
                case 3: mode = "Journey"; break;
                default: mode = "Classic"; break;
            }
            if (p.ghost)
            {
                mode += " (ghost)";
            }
            if (Chip(sb, mode, x, centerY, 0.8f, p.ghost ? new Color(190, 200, 255) : Color.White,
                "Click: ghost mode", out Rectangle modeRect))
            {
                // Clicking the mode chip toggles the ghost menu under it and ends any stat edit in
                // progress.
                _ghostMenu = !_ghostMenu;
                _ghostAnchor = modeRect;
                _editing = null;
            }
            x = modeRect.Right + 8;
            // Each StatChip result is the x where the next item starts.
            x = StatChip(sb, "life", p.statLifeMax, new Color(255, 110, 110), x, centerY, 0.8f);
            x = StatChip(sb, "mana", p.statManaMax, new Color(110, 150, 255), x, centerY, 0.8f);
            if (UiKit.Button(sb, new Rectangle((int)x, (int)centerY - 12, 74, 24), "Buffs",
                UiKit.Green, true, "Give yourself buffs: hover one to see what it does, right click for infinite, left click to choose the time."))
            {
                // Opens the picker inside this window; _buffsOnly false makes its Back return
                // here.
                _buffView = true;
                _buffsOnly = false;
                _editing = null;
                _ghostMenu = false;
                BuffPicker.Reset();
            }
        }

        /// <summary>A header value that reacts when clicked.</summary>
        private static bool Chip(SpriteBatch sb, string text, float x, float centerY, float scale, Color color, string tooltip, out Rectangle rect)
        {
            // The hit box is the text width plus 4 pixels on each side and 24 pixels tall around
            // centerY.
            float w = UiKit.Measure(text, scale);
            rect = new Rectangle((int)x - 4, (int)(centerY - 12), (int)w + 8, 24);
            bool hover = rect.Contains(UiKit.Mouse);
            if (hover)
            {
                Utils.DrawInvBG(sb, rect, new Color(90, 110, 190) * 0.75f);
                Main.LocalPlayer.mouseInterface = true;
                Main.instance.MouseText(L10n.T(tooltip));
            }
            else
            {
                // When not hovered, a faint 1-pixel line under the text marks it as clickable.
                sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(rect.X + 4, rect.Bottom - 4, rect.Width - 8, 1), color * 0.35f);
            }
            UiKit.Text(sb, text, x, centerY, color, scale);
            // True only for a click while hovered; the click is consumed so other controls ignore
            // it.
            if (hover && UiKit.Clicked)
            {
                Main.mouseLeftRelease = false;
                SoundEngine.PlaySound(12);
                return true;
            }
            return false;
        }

        private void ApplyStat(string stat)
        {
            // Text that is not a whole number changes nothing.
            if (!int.TryParse(_editText, out int value))
            {
                return;
            }
            Player p = Main.LocalPlayer;
            if (stat == "life")
            {
                // Life is held between 1 and 32767 and mana between 0 and 32767; entering 50000
                // sets 32767. Current life or mana is set to the new maximum as well.
                value = value.Clamp(1, 32767);
                p.statLifeMax = value;
                p.statLife = value;
                // netMode 1 is a multiplayer client, so the new values are sent on to the server.
                if (Main.netMode == 1)
                {
                    NetMessage.SendData(MessageID.PlayerLifeMana, -1, -1, null, Main.myPlayer);
                }
            }
            else
            {
                value = value.Clamp(0, 32767);
                p.statManaMax = value;
                p.statMana = value;
                if (Main.netMode == 1)
                {
                    NetMessage.SendData(MessageID.PlayerMana, -1, -1, null, Main.myPlayer);
                }
            }
            SoundEngine.PlaySound(10);
            ClientChat.Info("Max " + stat + " set to " + value + ".");
        }

        /// <summary>Small menu for ghost mode, opened from the mode chip.</summary>
        private void DrawGhostMenu(SpriteBatch sb)
        {
            if (!_ghostMenu)
            {
                return;
            }
            // The box opens 4 pixels under the mode chip that opened it.
            Rectangle box = new Rectangle(_ghostAnchor.X, _ghostAnchor.Bottom + 4, 230, 74);
            Utils.DrawInvBG(sb, box, new Color(26, 34, 66) * 0.97f);
            UiKit.Text(sb, "Ghost mode (.ghost)", box.X + 10, box.Y + 15, UiKit.Muted, 0.75f, box.Width - 20);

            bool inside = box.Contains(UiKit.Mouse);
            if (inside)
            {
                Main.LocalPlayer.mouseInterface = true;
            }
            // Using the toggle switches ghost mode and closes the menu; a click outside the box
            // also closes it, and clicks elsewhere inside keep it open.
            if (UiKit.Toggle(sb, new Rectangle(box.X + 8, box.Y + 32, box.Width - 16, 32), "Ghost",
                Main.LocalPlayer.ghost, "Fly through everything, unseen by monsters. Turn it off to return to normal."))
            {
                PlayerTools.ToggleGhost();
                _ghostMenu = false;
            }
            else if (!inside && UiKit.Clicked)
            {
                _ghostMenu = false;
            }
        }

        private void DrawDetails(SpriteBatch sb, Rectangle box)
        {
            Entry entry = Selected;
            // With nothing selected, the details describe the local player through the _me clone.
            Player preview = entry != null ? entry.Preview : _me;
            string name = entry != null ? entry.Player.name : "You";

            //Small windows can't afford the full-size character box: lower and narrower.
            int portraitH = (box.Height - 370 - 12).Clamp(70, 170);
            int portraitW = Math.Min(Math.Max(portraitH - 20, 70), box.Width / 3);
            Rectangle portrait = new Rectangle(box.X, box.Y, portraitW, portraitH);
            // Scale 2 from 140 pixels tall, 1.5 from 100, 1 below.
            float scale = portraitH >= 140 ? 2f : portraitH >= 100 ? 1.5f : 1f;
            UiKit.Portrait(sb, preview, portrait, scale, new Color(20, 26, 50) * 0.85f);

            float x = portrait.Right + 12;
            float textW = box.Right - x;
            bool compact = portraitH < 100;
            int headerStep = compact ? 20 : 24;
            int pad = compact ? 8 : 12;
            UiKit.Text(sb, name, x, box.Y + pad, Color.White, compact ? 0.9f : 1f, textW);
            if (entry != null)
            {
                UiKit.Text(sb, UiKit.Summary(entry.Player), x, box.Y + pad + headerStep + 2, Color.White, 0.8f, textW);
            }
            else
            {
                // The current player gets clickable mode, life, mana and buff controls instead of
                // a plain summary.
                DrawMyStats(sb, x, box.Y + pad + headerStep + 2);
            }
            string wearLine = CharacterPresets.Wearing
                ? "[c/FFE645:You are wearing " + CharacterPresets.WornName + ".]"
                : "[c/9AA7BE:You are wearing your own character.]";
            UiKit.Text(sb, wearLine, x, box.Y + pad + headerStep * 2 + 2, Color.White, 0.75f, textW);
            // The hint or file-name line at y + 84 only fits when the header isn't compact.
            if (!compact)
            {
                if (entry == null)
                {
                    UiKit.Text(sb, "[c/9AA7BE:Pick a character on the left to wear it.]", x, box.Y + 84, Color.White, 0.72f, textW);
                }
                else if (entry.Dropped)
                {
                    UiKit.Text(sb, "[c/9AA7BE:" + Path.GetFileName(entry.Path) + "]", x, box.Y + 84, Color.White, 0.7f, textW);
                }
            }

            int y = portrait.Bottom + 12;
            const int gap = 8;
            // Widths for two, three or four buttons per row after the gaps: a 480-pixel box gives
            // 236, 154 and 114.
            int wide = (box.Width - gap) / 2;
            int third = (box.Width - gap * 2) / 3;
            int quarter = (box.Width - gap * 3) / 4;

            //Edit row
            Color head = new Color(170, 185, 215);
            UiKit.Text(sb, "Edit (look, items, stats)", box.X, y + 8, head, 0.8f, box.Width);
            y += 20;
            if (UiKit.Button(sb, new Rectangle(box.X, y, third, 30), "Edit selected", UiKit.Purple, entry != null,
                entry == null ? "Pick a character first." : "Change " + entry.Player.name + "'s look, items and stats and save the file."))
            {
                HubCharacterEditor.OpenFile(entry.Player, entry.Path, true);
            }
            if (UiKit.Button(sb, new Rectangle(box.X + third + gap, y, third, 30), "Edit me", UiKit.Purple, !Main.gameMenu,
                "Change your own look, items and stats right now."))
            {
                HubCharacterEditor.OpenMe(true);
            }
            if (UiKit.Button(sb, new Rectangle(box.X + (third + gap) * 2, y, third, 30), "New character", UiKit.Green, true,
                "Make a new character file with any look and items."))
            {
                HubCharacterEditor.OpenNew(true);
            }

            //Wear row
            y += 42;
            UiKit.Text(sb, "Wear (your name never changes)", box.X, y + 8, head, 0.8f, box.Width);
            y += 20;
            WearParts[] parts = { WearParts.Look, WearParts.Inventory, WearParts.Equipment, WearParts.Stats };
            string[] labels = { "Look", "Inventory", "Equipment", "Life & mana" };
            string[] tips =
            {
                "Hair, skin and colors.",
                "Inventory, coins and ammo (not the item on your cursor).",
                "Armor, accessories, vanity, dyes, equipment slots and all three loadouts.",
                "Max life and mana and permanent upgrades (extra slot, Aegis fruit, Artisan loaf...)."
            };
            for (int i = 0; i < 4; i++)
            {
                bool on = (_parts & parts[i]) != 0;
                if (UiKit.Toggle(sb, new Rectangle(box.X + i * (quarter + gap), y, quarter, 28), labels[i], on, tips[i]))
                {
                    // XOR flips only this part; the choice is kept in the static _parts.
                    _parts ^= parts[i];
                }
            }
            y += 34;

            // Wearing needs a selected character, at least one part, and being in a world.
            bool canWear = entry != null && _parts != 0 && !Main.gameMenu;
            if (UiKit.Button(sb, new Rectangle(box.X, y, wide, 32), "Wear selected", UiKit.Green, canWear,
                entry == null ? "Pick a character first." : "Wear " + CharacterPresets.Describe(_parts) + " of " + entry.Player.name + "."))
            {
                CharacterPresets.Wear(entry.Player, _parts, entry.Player.name);
            }
            if (UiKit.Button(sb, new Rectangle(box.X + wide + gap, y, wide, 32), "Restore my character", UiKit.Amber, CharacterPresets.Wearing,
                "Puts your own look, inventory, equipment, life and mana back."))
            {
                CharacterPresets.Restore(false);
            }

            //Pixel art row: the same character, but built out of real tiles.
            y += 44;
            UiKit.Text(sb, "Pixel art (paste a character made of real tiles)", box.X, y + 8, head, 0.8f, box.Width);
            y += 20;
            if (UiKit.Button(sb, new Rectangle(box.X, y, wide, 32), "Paste selected", UiKit.Purple, entry != null && !Main.gameMenu,
                "Builds the selected character out of tiles and starts a paste."))
            {
                CharacterPresets.RequestPixelArt(entry.Player, entry.Player.name);
            }
            if (UiKit.Button(sb, new Rectangle(box.X + wide + gap, y, wide, 32), "Paste me", UiKit.Purple, !Main.gameMenu,
                "Builds your current character out of tiles and starts a paste."))
            {
                CharacterPresets.RequestPixelArt(Main.LocalPlayer, Main.LocalPlayer.name);
            }
            y += 38;
            if (UiKit.Button(sb, new Rectangle(box.X, y, third, 28), "Size: x" + CharacterPresets.ArtScale, UiKit.Blue, true,
                "Tiles per pixel of the character's sprite (x1 = its real size, about 20x42 tiles)."))
            {
                // Cycles the scale 1, 2, 3, 4 and back to 1, and saves it with the settings.
                CharacterPresets.ArtScale = CharacterPresets.ArtScale % 4 + 1;
                ClientSettings.Save();
            }
            if (UiKit.Toggle(sb, new Rectangle(box.X + third + gap, y, third, 28), "Walk-through", CharacterPresets.ArtWalkThrough,
                "The outline is always made of blocks (walls and blocks may be used inside).\n" +
                "On: blocks are left deactivated with an actuator (placed, toggled and removed), so you can walk through.\n" +
                "Off: solid blocks. The game draws deactivated blocks at 40% brightness."))
            {
                CharacterPresets.ArtWalkThrough = !CharacterPresets.ArtWalkThrough;
                ClientSettings.Save();
            }
            if (UiKit.Toggle(sb, new Rectangle(box.X + (third + gap) * 2, y, third, 28), "Glow", CharacterPresets.ArtGlow,
                "Illuminant Coating on every tile: the art stays visible in the dark."))
            {
                CharacterPresets.ArtGlow = !CharacterPresets.ArtGlow;
                ClientSettings.Save();
            }

            //Chat row
            y += 40;
            UiKit.Text(sb, "Send in chat (to IxbeLia players)", box.X, y + 8, head, 0.8f, box.Width);
            y += 20;
            Color shareColor = new Color(40, 110, 100);
            if (UiKit.Button(sb, new Rectangle(box.X, y, third, 30), "Send selected", shareColor, entry != null && !Main.gameMenu,
                entry == null ? "Pick a character first." : "Puts " + entry.Player.name + " in the chat line (the whole character, with its IxbeLia items)."))
            {
                ShareChat.LinkCharacter(entry.Path, entry.Player);
            }
            if (UiKit.Button(sb, new Rectangle(box.X + third + gap, y, third, 30), "Send me", shareColor, !Main.gameMenu,
                "Puts your character as it is now in the chat line."))
            {
                ShareChat.LinkPlayer(Main.LocalPlayer, null);
            }
            if (UiKit.Button(sb, new Rectangle(box.X + (third + gap) * 2, y, third, 30), "Send look", shareColor, !Main.gameMenu,
                "Only the look (hair, clothes, colors) of " + (entry != null ? entry.Player.name : "you") + ", to try on or use in character creation."))
            {
                Player who = entry != null ? entry.Player : Main.LocalPlayer;
                ShareChat.LinkStyle(StyleLook.Of(who), who.name);
            }

            //Player list row
            y += 42;
            UiKit.Text(sb, "You", box.X, y + 8, head, 0.8f, box.Width);
            y += 20;
            if (UiKit.Toggle(sb, new Rectangle(box.X, y, third, 30), "Show me as IxbeLia", PlayerListPanel.ShareMyInfo,
                "Other IxbeLia users see the I statue next to you in their Player List.\nzMod and vanilla clients never see it. Saved in your settings."))
            {
                PlayerListPanel.ShareMyInfo = !PlayerListPanel.ShareMyInfo;
                ClientSettings.Save();
            }
            if (UiKit.Button(sb, new Rectangle(box.X + third + gap, y, third, 30), "Save a .plr copy", UiKit.Blue, !Main.gameMenu,
                "Writes a copy of your current character to your Players folder (new file name)."))
            {
                // The list is reloaded so the new file appears in it.
                CharacterPresets.SaveCopy(Main.LocalPlayer);
                Reload();
            }
            if (UiKit.Button(sb, new Rectangle(box.X + (third + gap) * 2, y, third, 30), "Players folder", UiKit.Blue, true,
                "Opens the folder with your character files."))
            {
                try
                {
                    // The folder is created first so opening it works even when it doesn't exist
                    // yet; errors are logged.
                    Directory.CreateDirectory(Main.PlayerPath);
                    Process.Start(Main.PlayerPath);
                }
                catch (Exception ex)
                {
                    ClientLog.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Turns a UI rectangle into screen pixels through the UI scale: at scale 1.5,
        /// (100,100,200,100) becomes (150,150,300,150). Intersecting with the current scissor keeps
        /// the clip inside it.
        /// </summary>
        private static Rectangle ToScissor(Rectangle ui, Rectangle current)
        {
            Vector2 a = Vector2.Transform(new Vector2(ui.X, ui.Y), Main.UIScaleMatrix);
            Vector2 b = Vector2.Transform(new Vector2(ui.Right, ui.Bottom), Main.UIScaleMatrix);
            Rectangle r = Rectangle.Intersect(new Rectangle((int)a.X, (int)a.Y, (int)(b.X - a.X), (int)(b.Y - a.Y)), current);
            // When nothing overlaps, a 1x1 rectangle at the origin is returned instead of an empty
            // one.
            return r.Width > 0 && r.Height > 0 ? r : new Rectangle(0, 0, 1, 1);
        }
    }
}
