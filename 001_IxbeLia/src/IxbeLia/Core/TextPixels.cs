using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using System;
using System.Threading;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.Core
{
    /// <summary>
    /// Rendering a string goes through the game's own font atlases. Those are GPU textures, so the
    /// rasterization has to happen on the main thread — other threads queue it and get the result
    /// back.
    /// </summary>
    public static class TextPixels
    {
        private static SpriteBatch _batch;

        public static Vector2 Measure(string text, float scale, bool big = false)
        {
            return (big ? FontAssets.DeathText : FontAssets.MouseText).Value.MeasureString(text ?? "") * scale;
        }

        public static void Draw(Pixels target, string text, int x, int y, Color color, float scale,
            bool big = false, bool shadow = false)
        {
            if (string.IsNullOrEmpty(text)) return;
            var rendered = Render(text, color, scale, big, shadow);
            if (rendered != null)
                target.Draw(rendered, new Rectangle(x, y, rendered.Width, rendered.Height), true);
        }

        /// <summary>
        /// Returns null when the game is not ready: no game instance, a headless server start, or a
        /// timeout while the main thread is blocked.
        /// </summary>
        public static Pixels Render(string text, Color color, float scale, bool big = false, bool shadow = false)
        {
            // Null means the caller gets nothing to draw; a dedicated server has no fonts to
            // render with.
            if (string.IsNullOrEmpty(text) || Main.instance == null || Main.dedServ) return null;
            // Only a thread named "Main Thread" renders directly; every other thread goes through
            // the main-thread queue and blocks here.
            if (Thread.CurrentThread.Name == "Main Thread")
                return RenderNow(text, color, scale, big, shadow);

            Pixels result = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Main.QueueMainThreadAction(() =>
                {
                    try { result = RenderNow(text, color, scale, big, shadow); }
                    catch (Exception ex) { ClientLog.LogException(ex); }
                    finally { done.Set(); }
                });
                // Waits at most five seconds; if the queued action has not finished by then,
                // result is still null and null is returned.
                done.Wait(5000);
                return result;
            }
        }

        private static Pixels RenderNow(string text, Color color, float scale, bool big, bool shadow)
        {
            var device = Main.instance.GraphicsDevice;
            var font = big ? FontAssets.DeathText.Value : FontAssets.MouseText.Value;
            var size = font.MeasureString(text) * scale;
            // Two pixels of padding on each side leave room for the text drawn at (2,2) and the
            // shadow at (3,3), e.g. a measured width of 10.2 gives 11 + 4 = 15.
            var width = Math.Max(1, (int)Math.Ceiling(size.X) + 4);
            var height = Math.Max(1, (int)Math.Ceiling(size.Y) + 4);

            // Draw into an offscreen target and read it back, so the result is plain pixel data.
            var saved = device.GetRenderTargets();
            using (var target = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color,
                DepthFormat.None, 0, RenderTargetUsage.PreserveContents))
            {
                // Created once, on the main thread, and reused for every later render.
                if (_batch == null) _batch = new SpriteBatch(device);
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                _batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                    DepthStencilState.None, RasterizerState.CullNone);
                if (shadow)
                    _batch.DrawString(font, text, new Vector2(3, 3), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                _batch.DrawString(font, text, new Vector2(2, 2), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                _batch.End();
                // Restores the caller's targets before reading back, so the game's own drawing
                // continues where it was.
                device.SetRenderTargets(saved);

                var raw = new Color[width * height];
                target.GetData(raw);
                var result = new Pixels(width, height);
                for (int i = 0; i < raw.Length; i++)
                {
                    var px = raw[i];
                    // Fully transparent pixels stay at the zeroed bytes of the new image.
                    if (px.A == 0) continue;
                    // The batch uses premultiplied alpha; storing back non-premultiplied keeps the
                    // result usable as an ordinary image.
                    int inv = px.A;
                    int o = i * 4;
                    // Example: premultiplied (64, 0, 0, 128) becomes red 64 * 255 / 128 = 127 at
                    // alpha 128; Math.Min keeps the byte within 255.
                    result.Data[o] = (byte)Math.Min(255, px.R * 255 / inv);
                    result.Data[o + 1] = (byte)Math.Min(255, px.G * 255 / inv);
                    result.Data[o + 2] = (byte)Math.Min(255, px.B * 255 / inv);
                    result.Data[o + 3] = px.A;
                }
                return result;
            }
        }
    }
}
