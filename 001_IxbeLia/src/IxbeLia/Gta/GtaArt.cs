/*
 * Loads images embedded in the assembly and caches them by name, with a failed or missing load
 * cached as null so it is tried only once. It also supplies the drawing helpers built on them:
 * solid fills, banded gradients, cover and fit scaling, shadowed text, a spinner and a clickable
 * button. Hardware descriptions for the GPU, CPU and memory are worked out on first read and kept
 * in static fields. A blurred, downsampled copy of a frame is built on the CPU, and the caller
 * receives a new texture from each call.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.Gta;

// Everything the player draws: cover art, card, logos, controls, the synthetic
// "blurred screenshot" background. Loaded once, cached. Missing file just means no draw.
internal static class GtaArt
{
    /// <summary>
    /// Keyed by the base name without the extension. Null values are stored on purpose, so a
    /// resource that is missing or fails to decode returns null at once on later reads.
    /// </summary>
    private static readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();

    public static readonly Color Pink = new Color(236, 72, 153);
    public static readonly Color Orange = new Color(251, 170, 92);
    public static readonly Color Violet = new Color(112, 76, 210);
    public static readonly Color Soft = new Color(214, 208, 228);

    /// <summary>
    /// Each art property calls Load on every read, and only the first read touches the assembly.
    /// </summary>
    public static Texture2D Cover
    {
        get { return Load("GtaSix"); }
    }

    public static Texture2D Card
    {
        get { return Load("GtaCard"); }
    }

    public static Texture2D Pad
    {
        get { return Load("GtaPad"); }
    }

    public static Texture2D Keys
    {
        get { return Load("GtaKeys"); }
    }

    public static Texture2D Logo
    {
        get { return Load("GtaLogo"); }
    }

    public static Texture2D KeyArt
    {
        get { return Load("GtaKeyArt", ".jpg"); }
    }

    /// <summary>
    /// The resource name is built as "IxbeLia.Assets." + name + extension, so KeyArt looks up
    /// "IxbeLia.Assets.GtaKeyArt.jpg" and the rest use ".png".
    /// </summary>
    private static Texture2D Load(string name, string extension = ".png")
    {
        if (_textures.TryGetValue(name, out Texture2D texture))
        {
            return texture;
        }

        try
        {
            using System.IO.Stream stream = typeof(GtaArt).Assembly.GetManifestResourceStream("IxbeLia.Assets." + name + extension);
            // A missing resource gives a null stream and so a null texture, not an exception.
            texture = stream == null ? null : Texture2D.FromStream(Main.instance.GraphicsDevice, stream);
        }
        catch (Exception ex)
        {
            ClientLog.LogException(ex);
            texture = null;
        }

        // Failures are cached too, so a broken asset is not reopened and re-decoded every frame.
        _textures[name] = texture;
        return texture;
    }

    /// <summary>
    /// Ends the batch the caller has open, which flushes anything already queued, and begins it
    /// again with linear clamp sampling so scaled art is smoothed. The caller must be between Begin
    /// and End when calling it.
    /// </summary>
    public static void Smooth(SpriteBatch sb, BlendState blend = null)
    {
        sb.End();
        sb.Begin(SpriteSortMode.Deferred, blend ?? BlendState.AlphaBlend, SamplerState.LinearClamp,
            DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
    }

    public static void Fill(SpriteBatch sb, Rectangle r, Color color)
    {
        // Stretches one pixel of the magic pixel texture over the rectangle.
        sb.Draw(TextureAssets.MagicPixel.Value, r, new Rectangle(0, 0, 1, 1), color);
    }

    // Cover the rect with the texture, cropping the overflow. `zoom` > 1 is the slow Ken Burns
    // push-in; `drift` is a small extra pan in pixels.
    public static void CoverFit(SpriteBatch sb, Texture2D tex, Rectangle area, Color color,
        float zoom = 1f, Vector2 drift = default(Vector2))
    {
        if (tex == null)
        {
            return;
        }

        // The larger ratio makes the texture cover both sides. For a 400x200 area and a 100x100
        // texture, scale is max(4, 2) = 4, giving 400x400 placed at y - 100, so 100 px overflow
        // above and below.
        float scale = Math.Max(area.Width / (float)tex.Width, area.Height / (float)tex.Height) * zoom;
        Vector2 size = new Vector2(tex.Width, tex.Height) * scale;
        Vector2 at = new Vector2(area.X + (area.Width - size.X) / 2f, area.Y + (area.Height - size.Y) / 2f) + drift;
        sb.Draw(tex, at, null, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    // Whole texture visible, centered, letterboxed.
    public static void Fit(SpriteBatch sb, Texture2D tex, Rectangle area, Color color)
    {
        if (tex == null)
        {
            return;
        }

        // The smaller ratio keeps the whole texture inside. For the same 400x200 area, scale is 2,
        // giving 200x200 placed 100 px in from the left.
        float scale = Math.Min(area.Width / (float)tex.Width, area.Height / (float)tex.Height);
        Vector2 size = new Vector2(tex.Width, tex.Height) * scale;
        sb.Draw(tex, new Vector2(area.X + (area.Width - size.X) / 2f, area.Y + (area.Height - size.Y) / 2f),
            null, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    // Top-to-bottom gradient, drawn as horizontal bands.
    public static void VerticalShade(SpriteBatch sb, Rectangle r, Color top, Color bottom)
    {
        // About one band per 4 px, clamped to 1..48; a 100 px rect gives 25 bands. Each band takes
        // the colour at its midpoint, (i + 0.5) / bands.
        int bands = Math.Max(1, Math.Min(48, r.Height / 4));
        for (int i = 0; i < bands; i++)
        {
            // Bounds are computed from the total height rather than by adding a band height, so
            // integer rounding leaves no gaps and the last band ends exactly at the bottom.
            int y0 = r.Y + r.Height * i / bands;
            int y1 = r.Y + r.Height * (i + 1) / bands;
            Fill(sb, new Rectangle(r.X, y0, r.Width, y1 - y0), Color.Lerp(top, bottom, (i + 0.5f) / bands));
        }
    }

    // Same, sideways.
    public static void HorizontalShade(SpriteBatch sb, Rectangle r, Color left, Color right)
    {
        // Same banding across the width, capped at 64 bands.
        int bands = Math.Max(1, Math.Min(64, r.Width / 4));
        for (int i = 0; i < bands; i++)
        {
            int x0 = r.X + r.Width * i / bands;
            int x1 = r.X + r.Width * (i + 1) / bands;
            Fill(sb, new Rectangle(x0, r.Y, x1 - x0, r.Height), Color.Lerp(left, right, (i + 0.5f) / bands));
        }
    }

    // --- letters --------------------------------------------------------------------

    private static ReLogic.Graphics.DynamicSpriteFont Body
    {
        get { return FontAssets.MouseText.Value; }
    }

    // Titles use the big death text font.
    private static ReLogic.Graphics.DynamicSpriteFont Title
    {
        get { return FontAssets.DeathText.Value; }
    }

    public static Vector2 Measure(string text, float scale, bool big = false)
    {
        return (big ? Title : Body).MeasureString(text) * scale;
    }

    public static void Text(SpriteBatch sb, string text, Vector2 pos, Color color, float scale,
        bool big = false, float shadow = 0.55f)
    {
        // Empty text and fully transparent colours draw nothing, not even the shadow.
        if (string.IsNullOrEmpty(text) || color.A == 0)
        {
            return;
        }

        ReLogic.Graphics.DynamicSpriteFont font = big ? Title : Body;
        float alpha = color.A / 255f;
        // The shadow sits 2 px below, or 3 px for the big font, scaled with the text but never
        // below 0.6 of that. Its opacity is multiplied by the text alpha so it fades with the
        // text.
        Vector2 drop = new Vector2(0f, big ? 3f : 2f) * Math.Max(0.6f, scale);
        sb.DrawString(font, text, pos + drop, Color.Black * (shadow * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        sb.DrawString(font, text, pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    public static void Centered(SpriteBatch sb, string text, float centerX, float y, Color color,
        float scale, bool big = false)
    {
        Vector2 size = Measure(text, scale, big);
        // The left edge is rounded to a whole pixel.
        Text(sb, text, new Vector2((float)Math.Round(centerX - size.X / 2f), y), color, scale, big);
    }

    // Upper-case letters with a space between each.
    public static string Spaced(string text)
    {
        // "gta" becomes "G T A". A null argument throws.
        return string.Join(" ", text.ToUpperInvariant().ToCharArray());
    }

    // Ellipsis rather than hard-cutoff.
    public static string FitText(string text, float maxWidth, float scale)
    {
        // Always measured with the body font, whatever font the caller draws with.
        if (Measure(text, scale).X <= maxWidth)
        {
            return text;
        }

        // Removes one character at a time until the text plus "..." fits. It stops at one
        // character, so a very narrow width can still return text wider than maxWidth.
        while (text.Length > 1 && Measure(text + "...", scale).X > maxWidth)
        {
            text = text.Substring(0, text.Length - 1);
        }

        return text.TrimEnd() + "...";
    }

    // --- system specs -------------------------------------------------------------------

    public static string Gpu
    {
        get
        {
            // Computed once; any failure or empty description falls back to a localized label.
            if (_gpu == null)
            {
                try
                {
                    _gpu = Clean(Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.Description);
                }
                catch
                {
                    _gpu = "";
                }

                if (_gpu.Length == 0)
                {
                    _gpu = IxbeLia.Languages.L10n.T("Integrated graphics");
                }
            }

            return _gpu;
        }
    }

    public static string Cpu
    {
        get
        {
            if (_cpu == null)
            {
                try
                {
                    // Reads the first processor's name from the registry. Any exception, or a
                    // missing key or value, leads to the core-count fallback, such as "8 cores".
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine
                        .OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0"))
                    {
                        _cpu = Clean(key == null ? null : key.GetValue("ProcessorNameString") as string);
                    }
                }
                catch
                {
                    _cpu = "";
                }

                if (_cpu.Length == 0)
                {
                    _cpu = Environment.ProcessorCount + " cores";
                }
            }

            return _cpu;
        }
    }

    public static string Memory
    {
        get
        {
            if (_memory == null)
            {
                // Both sources are treated as bytes and converted to GiB. A result of 15.9 prints
                // as "16 GB", and zero or a failure prints "?".
                double gb = HostOS.IsWindows ? WindowsMemory() : HostOS.TotalMemory / 1024.0 / 1024.0 / 1024.0;
                _memory = gb > 0 ? Math.Round(gb) + " GB" : "?";
            }

            return _memory;
        }
    }

    private static string _gpu;
    private static string _cpu;
    private static string _memory;

    // Strips trademark marks, the " CPU" suffix, doubled spaces and the clock speed after " @ ".
    private static string Clean(string text)
    {
        // "Maker(R) Model(TM) X1 CPU @ 3.20GHz" becomes "Maker Model X1": the marks and " CPU" are
        // removed first, then everything from " @ " on is dropped.
        text = (text ?? "").Replace("(R)", "").Replace("(TM)", "").Replace("(tm)", "").Replace(" CPU", "").Trim();
        // Repeats until no double spaces remain, because one pass turns four spaces into two.
        while (text.Contains("  "))
        {
            text = text.Replace("  ", " ");
        }

        int at = text.IndexOf(" @ ", StringComparison.Ordinal);
        return at > 0 ? text.Substring(0, at) : text;
    }

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatus status);

    /// <summary>
    /// Field order and sizes follow the native MEMORYSTATUSEX layout that GlobalMemoryStatusEx
    /// fills in.
    /// </summary>
    private struct MemoryStatus
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhys;
        public ulong AvailPhys;
        public ulong TotalPageFile;
        public ulong AvailPageFile;
        public ulong TotalVirtual;
        public ulong AvailVirtual;
        public ulong AvailExtendedVirtual;
    }

    private static double WindowsMemory()
    {
        MemoryStatus status = new MemoryStatus();
        // The native call requires Length to hold the structure size before it is made.
        status.Length = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(MemoryStatus));
        // A failed call returns 0, which Memory turns into "?".
        return GlobalMemoryStatusEx(ref status) ? status.TotalPhys / 1024.0 / 1024.0 / 1024.0 : 0.0;
    }

    // A segmented loading ring: twelve dots, the newest one bright, fading out behind it.
    public static void Spinner(SpriteBatch sb, Vector2 center, float radius, Color color)
    {
        // head runs from 0 to 12, wrapping 1.6 times per unit of GameArt.Now. It picks which of
        // the 12 dots is brightest.
        float head = (float)(GameArt.Now * 1.6 % 1.0) * 12f;
        for (int i = 0; i < 12; i++)
        {
            // Dot 0 sits at the top (-π/2), and later dots follow clockwise because screen y grows
            // downward.
            float angle = MathHelper.TwoPi * i / 12 - MathHelper.PiOver2;
            // Steps the dot trails the head, wrapped into 0..12. The double modulo keeps negative
            // differences positive.
            float age = ((head - i) % 12 + 12) % 12;
            // Cubic falloff. Age 0 gives 1.0, age 6 gives 0.18 + 0.82 * 0.125 ≈ 0.28, and no dot
            // drops below 0.18.
            float bright = 0.18f + 0.82f * (float)Math.Pow(1.0 - age / 12.0, 3.0);
            Vector2 at = center + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
            float dot = radius * (0.30f + 0.12f * bright);
            GameArt.Disc(sb, at, dot, dot, color * bright);
        }
    }

    // A line of text with a focus box behind it when hovered. The whole row is the button,
    // not just the letters.
    public static bool Button(SpriteBatch sb, string id, Rectangle r, string label, bool primary,
        bool enabled = true, Texture2D icon = null, float alpha = 1f)
    {
        // A disabled button, or one still faded to 0.6 alpha or less, neither highlights nor
        // reports a click.
        bool hover = enabled && alpha > 0.6f && MusicPlayerWindow.MouseIn(r);
        if (hover)
        {
            MusicDrawing.Hover(id);
        }

        float lift = hover ? 1f : 0f;
        Color fill = primary
            ? Color.Lerp(Pink, Color.White, 0.12f * lift)
            : Color.White * (hover ? 0.16f : 0.08f);
        if (!enabled)
        {
            fill = Color.White * 0.05f;
        }

        Fill(sb, r, fill * alpha);
        // The side strips start one pixel down and are two pixels shorter, so corners are not
        // painted twice, which would make them darker.
        if (!primary)
        {
            Color edge = Color.White * ((hover ? 0.55f : 0.28f) * alpha);
            Fill(sb, new Rectangle(r.X, r.Y, r.Width, 1), edge);
            Fill(sb, new Rectangle(r.X, r.Bottom - 1, r.Width, 1), edge);
            Fill(sb, new Rectangle(r.X, r.Y + 1, 1, r.Height - 2), edge);
            Fill(sb, new Rectangle(r.Right - 1, r.Y + 1, 1, r.Height - 2), edge);
        }
        else if (enabled)
        {
            // The 3 px dark strip under an enabled primary button gives it a slight edge at the
            // bottom.
            Fill(sb, new Rectangle(r.X, r.Bottom - 3, r.Width, 3), Color.Black * (0.18f * alpha));
        }

        string text = IxbeLia.Languages.L10n.T(label);
        Vector2 size = Measure(text, 0.92f);
        // Icon height is 42% of the row, its width follows its aspect ratio, and 10 px of gap is
        // added. For a 40 px row and a 64x32 icon that is 16.8 + 33.6 + 10 = 43.6 px, centred
        // together with the label.
        float iconW = icon == null ? 0f : r.Height * 0.42f * icon.Width / icon.Height + 10f;
        float x = r.X + (r.Width - size.X - iconW) / 2f;
        Color color = (enabled ? Color.White : Color.White * 0.35f) * alpha;
        if (icon != null)
        {
            float ih = r.Height * 0.42f;
            float iw = ih * icon.Width / icon.Height;
            sb.Draw(icon, new Rectangle((int)x, (int)(r.Center.Y - ih / 2f), (int)iw, (int)ih), color);
            x += iconW;
        }

        // The label is nudged 3 px down from the measured centre and drawn with a lighter shadow.
        Text(sb, text, new Vector2((float)Math.Round(x), r.Y + (r.Height - size.Y) / 2f + 3f), color, 0.92f, false, 0.35f);
        // A click counts only while the pointer is over this row.
        return hover && MusicPlayerWindow.Clicked;
    }

    // A downsampled, blurred copy of one frame. Gaussian-ish: a wide box blur applied a few
    // times over a coarse grid.
    public static Texture2D Blurred(Texture2D frame)
    {
        if (frame == null || frame.IsDisposed)
        {
            return null;
        }

        try
        {
            int w = frame.Width;
            int h = frame.Height;
            Color[] data = new Color[w * h];
            frame.GetData(data);

            // The working grid is a twelfth of the frame each way, at least 16x9; a 1920x1080
            // frame gives 160x90 cells.
            int cw = Math.Max(16, w / 12);
            int ch = Math.Max(9, h / 12);
            float[] r = new float[cw * ch];
            float[] g = new float[cw * ch];
            float[] b = new float[cw * ch];

            for (int y = 0; y < ch; y++)
            {
                int y0 = y * h / ch;
                // The +1 floor keeps every cell at least one pixel wide even when the grid
                // outgrows the frame. Each cell then samples its first pixel, so count is never
                // zero.
                int y1 = Math.Max(y0 + 1, (y + 1) * h / ch);
                for (int x = 0; x < cw; x++)
                {
                    int x0 = x * w / cw;
                    int x1 = Math.Max(x0 + 1, (x + 1) * w / cw);
                    float sr = 0f, sg = 0f, sb = 0f;
                    int count = 0;
                    // Only every second pixel in each direction is read, about a quarter of the
                    // cell.
                    for (int yy = y0; yy < y1; yy += 2)
                    {
                        for (int xx = x0; xx < x1; xx += 2)
                        {
                            Color c = data[yy * w + xx];
                            sr += c.R;
                            sg += c.G;
                            sb += c.B;
                            count++;
                        }
                    }

                    int i = y * cw + x;
                    r[i] = sr / count;
                    g[i] = sg / count;
                    b[i] = sb / count;
                }
            }

            // The blur itself: separable box filter, run several times.
            for (int pass = 0; pass < 3; pass++)
            {
                Box(r, cw, ch);
                Box(g, cw, ch);
                Box(b, cw, ch);
            }

            Color[] outData = new Color[cw * ch];
            for (int i = 0; i < outData.Length; i++)
            {
                // Channels are averages of bytes and stay within 0..255. Alpha is forced opaque.
                outData[i] = new Color((int)r[i], (int)g[i], (int)b[i], 255);
            }

            // Each call creates a new texture that is not cached here, so disposing of it is left
            // to the caller.
            Texture2D result = new Texture2D(Main.instance.GraphicsDevice, cw, ch, false, SurfaceFormat.Color);
            result.SetData(outData);
            return result;
        }
        catch (Exception ex)
        {
            // Any failure, including reading the frame's pixels, is logged and gives null.
            ClientLog.LogException(ex);
            return null;
        }
    }

    /// <summary>
    /// Separable 5-tap mean that runs horizontally into a scratch buffer, then vertically back into
    /// v in place. Indices are clamped at the borders, so n is always 5.
    /// </summary>
    private static void Box(float[] v, int w, int h)
    {
        float[] tmp = new float[v.Length];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                float sum = 0f;
                int n = 0;
                for (int k = -2; k <= 2; k++)
                {
                    // At x = 0 the taps read columns 0, 0, 0, 1 and 2, which weights the edge
                    // value three times.
                    int xx = Math.Max(0, Math.Min(w - 1, x + k));
                    sum += v[y * w + xx];
                    n++;
                }

                tmp[y * w + x] = sum / n;
            }
        }

        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                float sum = 0f;
                int n = 0;
                for (int k = -2; k <= 2; k++)
                {
                    int yy = Math.Max(0, Math.Min(h - 1, y + k));
                    sum += tmp[yy * w + x];
                    n++;
                }

                v[y * w + x] = sum / n;
            }
        }
    }
}
