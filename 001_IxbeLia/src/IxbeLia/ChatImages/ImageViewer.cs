/*
 * Shows a picture from the chat full screen, as a floating surface of the music player window.
 * Open stores the picture list and the start rectangle, and Register hooks Draw into that window,
 * which calls it every frame. Draw runs the open and close animation, fits the picture to the
 * screen, runs HandleInput, then draws the picture, the arrows, the toolbar and any short note.
 * The larger image is decoded on a worker task and handed back through Main.QueueMainThreadAction,
 * and it is kept only if that picture is still the one shown. Closing takes two steps: Close
 * starts the fade, and Draw calls Finish once it ends, so IsOpen stays true while the viewer fades
 * out.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ReLogic.OS;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;

namespace IxbeLia.ChatImages
{
    // A picture as a window of its own: it keeps floating while you chat, and
    // the arrows (or Left/Right) flip between every picture in the chat.
    internal static class ImageViewer
    {
        /// <summary>
        /// Surface name, and the prefix of every control id here, as in "chatimage:prev" or
        /// "chatimage:picture".
        /// </summary>
        private const string Layer = "chatimage";
        /// <summary>
        /// Non-null exactly while the viewer is open or fading out; this is the caller's list
        /// object itself.
        /// </summary>
        private static List<ChatPicture> _pictures;
        private static int _index;
        /// <summary>
        /// Decoded frames belonging to _fullFor; _fullLoading allows only one decode at a time.
        /// </summary>
        private static ImageFrames _full;
        private static ChatPicture _fullFor;
        private static bool _fullLoading;
        /// <summary>
        /// Chat rectangle the picture grows out of, with _open as the animation progress from 0 to
        /// 1.
        /// </summary>
        private static Rectangle _from;
        private static float _open;
        private static bool _closing;

        // Picture zoom (mouse wheel): 1 is fit to the screen, more magnifies it,
        // panning lets you reach the corners. Double click toggles 2x.
        private static float _zoom = 1f;
        /// <summary>
        /// Offset of the zoomed picture's centre from the fitted centre, in the same UI units as
        /// the mouse.
        /// </summary>
        private static Vector2 _pan;
        private static bool _dragging;
        private static Point _dragStart;
        private static Vector2 _panStart;
        /// <summary>
        /// Starts far in the past so that the first click can never count as the second half of a
        /// double click.
        /// </summary>
        private static double _lastClick = -100d;
        private static bool _dragMoved;

        /// <summary>
        /// These rectangles come from the previous frame's drawing, because HandleInput hit-tests
        /// them before this frame redraws the buttons and toolbar.
        /// </summary>
        private static Rectangle _screenRect;
        private static Rectangle _toolbar;
        private static Rectangle _previousButton;
        private static Rectangle _nextButton;
        /// <summary>
        /// Keyboard state of the previous frame, used by Pressed to find keys that have only just
        /// gone down.
        /// </summary>
        private static KeyboardState _keys;
        private static string _note;
        private static double _noteUntil;
        private static bool _registered;
        /// <summary>
        /// Scissor rasterizer state, created on first use and then reused.
        /// </summary>
        private static RasterizerState _scissor;

        public static bool IsOpen => _pictures != null;

        internal static bool Shows(ChatPicture picture)
        {
            return _pictures != null && _pictures.Contains(picture);
        }

        /// <summary>
        /// Safe to call repeatedly, because the surface is added to the music player window only
        /// once.
        /// </summary>
        internal static void Register()
        {
            if (_registered)
            {
                return;
            }

            _registered = true;
            MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
            {
                Layer = Layer,
                Shown = () => IsOpen,
                ScreenRect = () => _screenRect,
                Draw = Draw
            });
        }

        public static void Open(List<ChatPicture> pictures, int index, Rectangle from)
        {
            Register();
            _pictures = pictures;
            _from = from;
            _open = 0f;
            _closing = false;
            // Taking the current keys means a key still held from before opening does not count as
            // a fresh press on the first frame.
            _keys = Main.keyState;
            Show(index);
            MusicPlayerWindow.BringSurfaceToFront(Layer);
            SoundEngine.PlaySound(10);
        }

        private static void Show(int index)
        {
            // Wraps the index both ways: with 5 pictures, -1 gives (−1+5)%5 = 4 and 5 gives 0. The
            // list must not be empty, and the index may not be below -Count.
            _index = (index + _pictures.Count) % _pictures.Count;
            _zoom = 1f;
            _pan = Vector2.Zero;
            _dragging = false;
            _pictures[_index].Request();
        }

        public static void Close()
        {
            // A second Close during the fade does nothing, so the sound plays only once.
            if (!IsOpen || _closing)
            {
                return;
            }

            _closing = true;
            SoundEngine.PlaySound(11);
        }

        /// <summary>
        /// Leaves _zoom and _pan as they are, because Show resets them on the next Open.
        /// </summary>
        private static void Finish()
        {
            _toolbar = Rectangle.Empty;
            _previousButton = Rectangle.Empty;
            _nextButton = Rectangle.Empty;
            _pictures = null;
            _full?.Dispose();
            _full = null;
            _fullFor = null;
            _screenRect = Rectangle.Empty;
            _dragging = false;
        }

        private static void Draw(SpriteBatch sb, int screenW, int screenH)
        {
            // Covers the whole viewport, so the surface takes every mouse event on the screen
            // while it is shown.
            _screenRect = new Rectangle(0, 0, Main.instance.GraphicsDevice.Viewport.Width, Main.instance.GraphicsDevice.Viewport.Height);

            // Opening adds 0.12 per frame, which reaches 1 after 9 frames (1.08 is clamped).
            // Closing takes about 7 frames, and Finish runs on the frame where the value reaches
            // 0.
            _open = MathHelper.Clamp(_open + (_closing ? -0.16f : 0.12f), 0f, 1f);
            if (_closing && _open <= 0f)
            {
                Finish();
                return;
            }

            // Cubic ease-out, so the motion starts fast and settles: at _open 0.5, t = 1 − 0.5³ =
            // 0.875.
            float t = 1f - (float)Math.Pow(1f - _open, 3d);
            ChatPicture picture = _pictures[_index];
            picture.LastDrawn = Main.timeForVisualEffects;

            MusicDrawing.Fill(sb, new Rectangle(0, 0, screenW, screenH), Color.Black * (0.78f * t));

            // Margin of 40 on three sides, with 96 left at the bottom for the toolbar; on a
            // 1920×1080 screen this gives (40, 40, 1840, 944).
            Rectangle area = new Rectangle(40, 40, screenW - 80, screenH - 40 - 96);
            Texture2D texture = Picture(picture, screenW, screenH);
            int sourceW = picture.SourceWidth > 0 ? picture.SourceWidth : 400;
            int sourceH = picture.SourceHeight > 0 ? picture.SourceHeight : 300;
            // Fits inside the area but magnifies at most 3x, using 400×300 while the size is
            // unknown; an 800×600 picture in 1840×944 gets min(2.3, 1.573) = 1.573 and becomes
            // 1258×944.
            float fit = Math.Min(Math.Min((float)area.Width / sourceW, (float)area.Height / sourceH), 3f);
            Vector2 size = new Vector2(sourceW, sourceH) * fit;
            Rectangle target = new Rectangle((int)(area.Center.X - size.X / 2f), (int)(area.Center.Y - size.Y / 2f), (int)size.X, (int)size.Y);

            // Runs before the picture is drawn, so a zoom or pan from this frame shows at once.
            HandleInput(picture, target, area, screenW, screenH);

            Rectangle shown = Zoomed(target);
            // Grows from the chat rectangle to its place on screen as t rises.
            Rectangle box = Lerp(_from, shown, t);

            // The shadow and border are drawn only at fit size; while zoomed, the picture is
            // clipped to the area instead.
            bool zoomed = _zoom > 1.01f;
            if (!zoomed)
            {
                MusicDrawing.Fill(sb, new Rectangle(box.X - 2, box.Y + 6, box.Width + 10, box.Height + 4), Color.Black * (0.45f * t));
                MusicDrawing.Fill(sb, new Rectangle(box.X - 5, box.Y - 5, box.Width + 10, box.Height + 10), new Color(14, 18, 38) * t);
                MusicDrawing.Fill(sb, new Rectangle(box.X - 4, box.Y - 4, box.Width + 8, box.Height + 8), new Color(73, 94, 171) * t);
                MusicDrawing.Fill(sb, new Rectangle(box.X - 3, box.Y - 3, box.Width + 6, 1), new Color(150, 170, 235) * t);
            }

            MusicDrawing.Fill(sb, box, new Color(8, 10, 20) * t);
            if (texture != null)
            {
                // Box width is in UI units, so multiplying by UIScale gives pixels. A 200-pixel
                // picture drawn 400 wide at scale 1 passes 300 and is sampled with point filtering
                // to stay crisp.
                bool upscaled = box.Width * Main.UIScale > sourceW * 1.5f;
                DrawPicture(sb, texture, box, zoomed ? area : Rectangle.Empty, Color.White * t, upscaled);
            }
            else
            {
                // A picture marked Failed shows its error text; one that is still loading, or is
                // Ready without data, shows "Loading...".
                string text = picture.State == PictureState.Failed ? "Couldn't load the picture: " + picture.Error : "Loading...";
                Vector2 measure = FontAssets.MouseText.Value.MeasureString(L10n.T(text));
                Utils.DrawBorderString(sb, L10n.T(text), new Vector2(box.Center.X - measure.X / 2f, box.Center.Y - 10f), Color.White * t);
            }

            // The arrows, toolbar and note appear only once the viewer is fully open, and they
            // vanish as soon as closing starts.
            if (_open < 1f || _closing)
            {
                return;
            }

            DrawSideButtons(sb, area);
            DrawToolbar(sb, picture, screenW, screenH);

            // A note stays for 120 ticks of Main.timeForVisualEffects after Note sets it.
            if (_note != null && Main.timeForVisualEffects < _noteUntil)
            {
                Vector2 measure = FontAssets.MouseText.Value.MeasureString(L10n.T(_note)) * 0.85f;
                Rectangle pill = new Rectangle((int)(screenW / 2 - measure.X / 2f - 14f), 18, (int)measure.X + 28, 30);
                MusicDrawing.Box(sb, pill, MusicPlayerWindow.BackColor * 0.95f);
                Utils.DrawBorderString(sb, L10n.T(_note), new Vector2(pill.X + 14f, pill.Y + 7f), Color.White, 0.85f);
            }
        }

        // The larger picture is decoded off the main thread (at least screen
        // sized, more for stills); the chat's thumbnail fills in meanwhile.
        private static Texture2D Picture(ChatPicture picture, int screenW, int screenH)
        {
            // Returning null makes Draw show the status text instead of an image.
            if (picture.State != PictureState.Ready || picture.Data == null)
            {
                return null;
            }

            // Starts a decode only when the held frames belong to some other picture and no decode
            // is already running.
            if (!ReferenceEquals(_fullFor, picture) && !_fullLoading)
            {
                _fullLoading = true;
                ChatPicture wanted = picture;
                byte[] data = picture.Data;
                int screenWidth = Main.instance.GraphicsDevice.Viewport.Width;
                int screenHeight = Main.instance.GraphicsDevice.Viewport.Height;
                // Animated pictures are limited to the screen size, while stills may use at least
                // 2048 on each side, for sharper zooming.
                int maxW = picture.Animated ? screenWidth : Math.Max(screenWidth, 2048);
                int maxH = picture.Animated ? screenHeight : Math.Max(screenHeight, 2048);
                System.Threading.Tasks.Task.Run(delegate
                {
                    ImageFrames made = null;
                    try
                    {
                        made = ImageFrames.Open(data, maxW, maxH, ChatImages.Animate);
                    }
                    catch (Exception ex)
                    {
                        Core.ClientLog.LogException(ex);
                    }

                    // Always posts back, even when decoding failed, so that _fullLoading is
                    // cleared on the main thread.
                    Main.QueueMainThreadAction(delegate
                    {
                        _fullLoading = false;
                        if (made == null)
                        {
                            return;
                        }

                        // The result is dropped if the viewer closed or moved to another picture
                        // while decoding ran.
                        if (!IsOpen || !ReferenceEquals(_pictures[_index], wanted))
                        {
                            made.Dispose();
                            return;
                        }

                        _full?.Dispose();
                        _full = made;
                        _fullFor = wanted;
                    });
                });
            }

            // The decoded frames are used only when they belong to the picture being drawn.
            Texture2D full = ReferenceEquals(_fullFor, picture) ? _full?.Update(ChatImages.Animate) : null;
            if (full != null)
            {
                return full;
            }

            // Until then, the chat thumbnail stands in, requested at the height of the chat
            // picture lines scaled by UIScale.
            int lineHeight = (int)Math.Round((ChatImages.ThumbLines * 22 - 12) * Main.UIScale);
            return picture.Thumbnail(lineHeight, 4096);
        }

        // The picture gets a batch of its own, clipped to the area by a scissor
        // while zoomed, and it scales with Main.UIScale like every other menu.
        private static void DrawPicture(SpriteBatch sb, Texture2D texture, Rectangle rect, Rectangle clip, Color color, bool sharp)
        {
            // Without a clip, the picture uses the same rasterizer state that this method reopens
            // the batch with.
            RasterizerState rasterizer = RasterizerState.CullCounterClockwise;
            if (clip != Rectangle.Empty)
            {
                rasterizer = _scissor ?? (_scissor = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true });
                // The batch the caller opened is ended first, so everything drawn before the
                // picture is flushed without the scissor.
                sb.End();
                // The clip is in UI units while the scissor is in pixels, so it goes through
                // ToScreen and is then kept inside the viewport.
                sb.GraphicsDevice.ScissorRectangle = Rectangle.Intersect(MusicPlayerWindow.ToScreen(clip), sb.GraphicsDevice.Viewport.Bounds);
            }
            else
            {
                sb.End();
            }

            // The picture gets its own batch so that it can use its own sampler and the scissor.
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, sharp ? SamplerState.PointClamp : SamplerState.LinearClamp, DepthStencilState.None, rasterizer, null, Main.UIScaleMatrix);
            sb.Draw(texture, rect, color);
            sb.End();

            // Restores a full-viewport scissor and reopens a batch for the caller, with point
            // sampling on the main menu and linear sampling in game.
            sb.GraphicsDevice.ScissorRectangle = sb.GraphicsDevice.Viewport.Bounds;
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.gameMenu ? SamplerState.PointClamp : SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
        }

        private static void DrawSideButtons(SpriteBatch sb, Rectangle area)
        {
            // A single picture gets no arrows, and the rectangles are cleared so that HandleInput
            // does not treat those spots as buttons.
            if (_pictures.Count < 2)
            {
                _previousButton = Rectangle.Empty;
                _nextButton = Rectangle.Empty;
                return;
            }

            // 44-pixel squares centred vertically, reaching 4 pixels past the left and right edges
            // of the area.
            _previousButton = new Rectangle(area.X - 4, area.Center.Y - 22, 44, 44);
            _nextButton = new Rectangle(area.Right - 40, area.Center.Y - 22, 44, 44);
            if (MusicDrawing.IconButton(sb, Layer + ":prev", _previousButton, MusicDrawing.Tex("Images/UI/IconPrev"), null, "Previous picture (Left arrow)", false))
            {
                Show(_index - 1);
            }

            if (MusicDrawing.IconButton(sb, Layer + ":next", _nextButton, MusicDrawing.Tex("Images/UI/IconNext"), null, "Next picture (Right arrow)", false))
            {
                Show(_index + 1);
            }
        }

        private static void DrawToolbar(SpriteBatch sb, ChatPicture picture, int screenW, int screenH)
        {
            // Delete appears only for a picture this client sent and still holds a delete hash
            // for.
            ChatImages.SentPicture mine = ChatImages.FindSent(picture.Url);
            List<KeyValuePair<string, string>> buttons = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("open", "Open in browser"),
                new KeyValuePair<string, string>("link", "Copy link"),
                new KeyValuePair<string, string>("copy", "Copy picture"),
                new KeyValuePair<string, string>("save", "Save")
            };
            if (mine != null && !string.IsNullOrEmpty(mine.DeleteHash))
            {
                buttons.Add(new KeyValuePair<string, string>("delete", "Delete"));
            }

            buttons.Add(new KeyValuePair<string, string>("close", "Close"));

            // Builds a line such as "800 x 600  GIF   2 / 5   200%"; each part is left out when it
            // does not apply.
            string size = picture.SourceWidth > 0 ? picture.SourceWidth + " x " + picture.SourceHeight : "";
            string animated = picture.Animated ? "  GIF" : "";
            string of = _pictures.Count > 1 ? "   " + (_index + 1) + " / " + _pictures.Count : "";
            string shown = _zoom > 1.01f ? "   " + (int)Math.Round(_zoom * 100f) + "%" : "";
            string info = size + animated + of + shown;
            float infoW = MusicDrawing.Measure(info, 0.75f);

            // Width is 16 of padding on each side of the info text, plus each button's text, 22 of
            // inner padding and a 6 gap; the loop below lays the buttons out the same way.
            int width = 16 + (int)infoW + 16;
            foreach (KeyValuePair<string, string> pair in buttons)
            {
                width += (int)MusicDrawing.Measure(pair.Value, 0.78f) + 22 + 6;
            }

            // Centred horizontally, 74 above the bottom edge, inside the 96 that the area leaves
            // free.
            Rectangle bar = new Rectangle(screenW / 2 - width / 2, screenH - 74, width, 44);
            _toolbar = bar;
            MusicDrawing.Box(sb, bar, MusicPlayerWindow.BackColor * 0.95f);
            MusicDrawing.Text(sb, info, bar.X + 16, bar.Y + 13, MusicPlayerWindow.MutedColor, 0.75f);

            int x = bar.X + 16 + (int)infoW + 16;
            foreach (KeyValuePair<string, string> pair in buttons)
            {
                int buttonWidth = (int)MusicDrawing.Measure(pair.Value, 0.78f) + 22;
                Color color = pair.Key == "delete" ? new Color(150, 45, 60) : MusicPlayerWindow.PanelColor;
                // A button's id is the layer plus its key, and the same key chooses the action in
                // Act.
                if (MusicDrawing.TextButton(sb, Layer + ":" + pair.Key, new Rectangle(x, bar.Y + 8, buttonWidth, 28), pair.Value, color, Tooltip(pair.Key)))
                {
                    Act(pair.Key, picture, mine);
                }

                x += buttonWidth + 6;
            }
        }

        private static string Tooltip(string key)
        {
            switch (key)
            {
                case "open": return "Opens the picture's page in your browser";
                case "link": return "Copies the link (paste it anywhere)";
                case "copy": return "Copies the picture itself";
                case "save": return "Saves it in IxbeLia/ChatImages/Saved";
                case "delete": return "You sent this one: takes it off Imgur, for everyone";
                // Covers "close", the only key that has no case of its own.
                default: return "Close (Escape, right click, or click outside)";
            }
        }

        #region Picture size

        private static void HandleInput(ChatPicture picture, Rectangle target, Rectangle area, int screenW, int screenH)
        {
            Point mouse = MusicPlayerWindow.MousePoint;
            KeyboardState keys = Main.keyState;
            // Arrow keys are ignored while chat, a sign, a chest or a music player field takes the
            // keys; Escape still closes.
            bool typing = Main.drawingPlayerChat || Main.editSign || Main.editChest || MusicPlayerWindow.FocusedField != null;

            if (Pressed(keys, Keys.Escape) || MusicPlayerWindow.RightClicked)
            {
                Close();
            }

            if (!typing && _pictures.Count > 1)
            {
                if (Pressed(keys, Keys.Left))
                {
                    Show(_index - 1);
                }

                if (Pressed(keys, Keys.Right))
                {
                    Show(_index + 1);
                }
            }

            // Saved only after every Pressed check, so each check compares this frame against the
            // previous one.
            _keys = keys;

            // Mouse wheel: zoom towards the cursor, down to fit or up to 8x.
            Rectangle shown = Zoomed(target);
            if (MusicPlayerWindow.WheelDelta != 0 && _open >= 1f)
            {
                float before = _zoom;
                // Each notch multiplies the zoom by 1.25 or by 0.8, kept between 1 and 8.
                _zoom = MathHelper.Clamp(_zoom * (MusicPlayerWindow.WheelDelta > 0 ? 1.25f : 0.8f), 1f, 8f);
                Vector2 focus = new Vector2(target.Center.X, target.Center.Y) + _pan;
                Vector2 cursor = new Vector2(mouse.X, mouse.Y) - focus;
                // Keeps the point under the cursor in place. A cursor 100 right of the focus,
                // zooming from 1 to 1.25, moves pan by 100 − 125 = −25, which pulls the point that
                // would land at 125 back to 100.
                _pan += cursor - cursor * (_zoom / before);
                if (_zoom <= 1.01f)
                {
                    _pan = Vector2.Zero;
                }

                // The wheel is consumed here so that nothing else scrolls with it.
                MusicPlayerWindow.WheelDelta = 0;
                shown = Zoomed(target);
            }

            bool overButtons = _open >= 1f && (_toolbar.Contains(mouse) || _previousButton.Contains(mouse) || _nextButton.Contains(mouse));
            // Only the part of the picture inside the area counts, because a zoomed picture can
            // spill past it.
            bool overPicture = !overButtons && shown.Contains(mouse) && Rectangle.Intersect(shown, area).Contains(mouse);
            // Hover is claimed only when no other control already holds it, so buttons on top of
            // the picture keep priority.
            if (overPicture && MusicPlayerWindow.HoveredControl == null)
            {
                MusicDrawing.Hover(Layer + ":picture", _zoom > 1.01f ? null : "Wheel to zoom, double click for 2x");
            }

            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.HoveredControl == Layer + ":picture")
            {
                // Double click toggles 2x, anything else grabs the picture to pan it.
                if (Main.timeForVisualEffects - _lastClick < 18d)
                {
                    // Resets the time so that a third click starts a new drag and does not toggle
                    // the zoom back.
                    _lastClick = -100d;
                    ToggleZoom(target, mouse);
                }
                else
                {
                    _lastClick = Main.timeForVisualEffects;
                    _dragging = true;
                    _dragMoved = false;
                    _dragStart = mouse;
                    _panStart = _pan;
                    MusicPlayerWindow.StartSurfaceDrag();
                }
            }
            else if (MusicPlayerWindow.Clicked && !overPicture && !overButtons)
            {
                Close();
            }

            if (_dragging)
            {
                // A drag ends on release, and it moves the picture only while zoomed.
                if (!MusicPlayerWindow.MouseDown)
                {
                    _dragging = false;
                }
                else if (_zoom > 1.01f)
                {
                    _pan = _panStart + new Vector2(mouse.X - _dragStart.X, mouse.Y - _dragStart.Y);
                    _dragMoved |= Math.Abs(mouse.X - _dragStart.X) + Math.Abs(mouse.Y - _dragStart.Y) > 3;
                }
            }

            // Keeps the picture from being panned off screen.
            Vector2 limit = new Vector2(Math.Max(0f, (target.Width * _zoom - area.Width) / 2f + area.Width * 0.25f), Math.Max(0f, (target.Height * _zoom - area.Height) / 2f + area.Height * 0.25f));
            _pan = Vector2.Clamp(_pan, -limit, limit);
        }

        /// <summary>
        /// A double click on a zoomed picture returns to fit; otherwise it zooms to 2x around the
        /// cursor.
        /// </summary>
        private static void ToggleZoom(Rectangle target, Point mouse)
        {
            if (_zoom > 1.01f)
            {
                _zoom = 1f;
                _pan = Vector2.Zero;
                return;
            }

            _zoom = 2f;
            // At 2x, a point at offset d from the centre would land at 2d, so a pan of −d keeps it
            // under the cursor: d = 100 gives 200 − 100 = 100.
            _pan = -new Vector2(mouse.X - target.Center.X, mouse.Y - target.Center.Y);
        }

        /// <summary>
        /// Scales the fitted rectangle around its centre, moved by the pan; at zoom 1 with no pan
        /// it returns the target as it is.
        /// </summary>
        private static Rectangle Zoomed(Rectangle target)
        {
            Vector2 size = new Vector2(target.Width, target.Height) * _zoom;
            Vector2 center = new Vector2(target.Center.X, target.Center.Y) + _pan;
            return new Rectangle((int)(center.X - size.X / 2f), (int)(center.Y - size.Y / 2f), (int)size.X, (int)size.Y);
        }

        #endregion

        /// <summary>
        /// True only on the frame where the key goes down, which is why _keys must hold the state
        /// of the frame before.
        /// </summary>
        private static bool Pressed(KeyboardState keys, Keys key)
        {
            return keys.IsKeyDown(key) && !_keys.IsKeyDown(key);
        }

        private static Rectangle Lerp(Rectangle a, Rectangle b, float t)
        {
            // With no start rectangle, the picture appears straight at its final place and does
            // not grow.
            if (a.Width <= 0)
            {
                return b;
            }

            return new Rectangle((int)MathHelper.Lerp(a.X, b.X, t), (int)MathHelper.Lerp(a.Y, b.Y, t), (int)MathHelper.Lerp(a.Width, b.Width, t), (int)MathHelper.Lerp(a.Height, b.Height, t));
        }

        private static void Act(string key, ChatPicture picture, ChatImages.SentPicture mine)
        {
            switch (key)
            {
                case "open":
                    Community.ChatLinks.Open(picture.Url);
                    break;
                case "link":
                    // Sets the link through the platform's clipboard service and confirms with a
                    // note.
                    Platform.Get<IClipboard>().Value = picture.Url;
                    Note("Link copied");
                    break;
                case "copy":
                    CopyPicture(picture);
                    break;
                case "save":
                    Save(picture);
                    break;
                case "delete":
                    Delete(picture, mine);
                    break;
                default:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// The note shows for 120 ticks, and a new note replaces the old one.
        /// </summary>
        private static void Note(string text)
        {
            _note = text;
            _noteUntil = Main.timeForVisualEffects + 120d;
        }

        private static void CopyPicture(ChatPicture picture)
        {
            // Copying does nothing until the picture's bytes exist, and a failure is reported in a
            // note, not thrown.
            byte[] data = picture.Data;
            if (data == null)
            {
                return;
            }

            try
            {
                Core.Pixels pixels = PictureFiles.ReadPixels(data);
                if (pixels == null)
                {
                    return;
                }

                Core.Desktop.SetClipboardImage(pixels);
                Note("Picture copied");
            }
            catch (Exception ex)
            {
                Note("Couldn't copy it: " + ex.Message);
            }
        }

        private static void Save(ChatPicture picture)
        {
            try
            {
                System.IO.Directory.CreateDirectory(ChatImages.SavedFolder);
                // The name is the text after the link's last '/'; GetFileName also drops any part
                // before a backslash.
                string name = System.IO.Path.GetFileName(picture.Url.Substring(picture.Url.LastIndexOf('/') + 1));
                string destination = System.IO.Path.Combine(ChatImages.SavedFolder, name);
                string folder = System.IO.Path.GetFullPath(ChatImages.SavedFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                // Refuses an empty name, and any name that resolves outside the Saved folder, such
                // as "..", whose full path does not start with the folder path plus a separator.
                if (string.IsNullOrEmpty(name) || !System.IO.Path.GetFullPath(destination).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new System.IO.IOException("The picture's link has no usable file name.");
                }
                // The cached file is copied when present, otherwise the bytes in memory are
                // written; an existing file with the same name is overwritten.
                if (System.IO.File.Exists(picture.CacheFile))
                {
                    System.IO.File.Copy(picture.CacheFile, destination, true);
                }
                else if (picture.Data != null)
                {
                    System.IO.File.WriteAllBytes(destination, picture.Data);
                }
                else
                {
                    throw new System.IO.IOException("The picture hasn't finished loading yet.");
                }

                // The note shows the short relative path, while the chat message gives the full
                // destination.
                Note("Saved as ChatImages/Saved/" + name);
                Core.ClientChat.Info("Picture saved: " + destination);
            }
            catch (Exception ex)
            {
                Note("Couldn't save it: " + ex.Message);
            }
        }

        private static void Delete(ChatPicture picture, ChatImages.SentPicture mine)
        {
            // Mine is not null here, because the Delete button appears only when a sent entry with
            // a delete hash was found.
            Note("Deleting...");
            System.Threading.Tasks.Task.Run(delegate
            {
                try
                {
                    ImgurClient.Delete(mine.DeleteHash);
                    ChatImages.ForgetSent(mine);
                    // State that Draw reads is changed only on the main thread.
                    Main.QueueMainThreadAction(delegate
                    {
                        try
                        {
                            // A failure to remove the cached file is ignored, because the picture
                            // is gone online either way.
                            System.IO.File.Delete(picture.CacheFile);
                        }
                        catch
                        {
                        }

                        picture.Error = "The picture was deleted.";
                        // Draw now shows "Couldn't load the picture: The picture was deleted." for
                        // this picture.
                        picture.State = PictureState.Failed;
                        Core.ClientChat.Info("Picture deleted from Imgur: its link no longer works.");
                        Close();
                    });
                }
                catch (Exception ex)
                {
                    // Errors from the web call or from ForgetSent end up here and are shown as a
                    // note on the main thread.
                    Main.QueueMainThreadAction(() => Note("Couldn't delete it: " + ex.Message));
                }
            });
        }
    }
}
