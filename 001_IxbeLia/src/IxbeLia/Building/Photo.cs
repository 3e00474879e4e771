/*
 * Turns a picture file into a grid of tiles with before and after previews, then optionally arms
 * it as the paste clipboard. Start (through a file picker) and Refresh run Run on a background
 * task. Run takes a new number from the shared _job counter, so any newer run or Cancel makes
 * older work drop its result. Make loads and scales the image, Adjust edits its pixels in place,
 * Pick matches each pixel to a palette entry, and Build turns those picks into tiles, counts and
 * previews. The result is stored in Last and armed on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Building
{
    /// <summary>
    /// A picture turned into tiles, with a before and after preview.
    /// </summary>
    internal sealed class PhotoResult
    {
        public string Path, Name;
        public int Width, Height, SourceWidth, SourceHeight;
        public bool Fitted;
        /// <summary>
        /// One tile per pixel, column by column, with air where the pixel is see-through.
        /// </summary>
        public List<TileCopy> Tiles;
        public Color[] Before, After;
        public int PreviewWidth, PreviewHeight;
        /// <summary>
        /// Blocks and Walls count pixels; Kinds and Paints count distinct types and paints among
        /// the entries used.
        /// </summary>
        public int Blocks, Walls, Kinds, Paints;
        public double Seconds;
        /// <summary>
        /// Taken from a counter that increases with each finished conversion, so a newer result
        /// always has a higher number.
        /// </summary>
        public int Version;
    }

    internal static class PhotoImport
    {
        /// <summary>
        /// Longest side, in pixels, of the Before and After previews.
        /// </summary>
        private const int PreviewSide = 640;

        /// <summary>
        /// At 2, Run hands the file to GeneratorClone.Convert instead of the matching below; at any
        /// other value the status also mentions measuring block colors until they are measured.
        /// </summary>
        [Setting("DrawPhotoTarget", Min = 0, Max = 2)]
        public static int Target = 0;
        [Setting("DrawPhotoMatch", Min = 0, Max = 2)]
        public static int Match = 0;
        /// <summary>
        /// Percentage of each pixel's matching error that is passed on to its neighbours; 0 turns
        /// diffusion off and lets every row be matched in parallel.
        /// </summary>
        [Setting("DrawPhotoDithering", Min = 0, Max = 100)]
        public static int Dither = 0;
        [Setting("DrawPhotoPlain", Min = 0, Max = 100)]
        public static int Plain = 25;
        [Setting("DrawPhotoPaint")]
        public static bool UsePaint = true;
        [Setting("DrawPhotoOddPaints")]
        public static bool OddPaints = true;
        [Setting("DrawPhotoGlow")]
        public static bool Glow = false;
        /// <summary>Gemspark blocks and walls only.</summary>
        [Setting("DrawPhotoGemsparkOnly")]
        public static bool GemsparkOnly = false;
        [Setting("DrawPhotoBrightness", Min = -100, Max = 100)]
        public static int Brightness = 0;
        [Setting("DrawPhotoContrast", Min = -100, Max = 100)]
        public static int Contrast = 0;
        [Setting("DrawPhotoSaturation", Min = 0, Max = 200)]
        public static int Saturation = 100;
        /// <summary>
        /// A pixel whose alpha is below this becomes air, and alpha 0 is always air, even at 0.
        /// </summary>
        [Setting("DrawPhotoAlphaCut", Min = 0, Max = 255)]
        public static int AlphaCut = 30;
        [Setting("DrawPhotoSharpResize")]
        public static bool SharpResize = false;
        [Setting("DrawPhotoFlip")]
        public static bool Flip = false;

        /// <summary>
        /// Puts the matching settings back to the recommended ones: no
        /// dithering, plain colors at 25, paint and odd paints on, and every
        /// adjustment at its neutral value.
        /// </summary>
        public static void Recommended()
        {
            Target = 0;
            PixelArt.DrawPhotoType = 2;
            Match = 0; Dither = 0; Plain = 25; UsePaint = true; OddPaints = true;
            Brightness = 0; Contrast = 0; Saturation = 100; AlphaCut = 30; GemsparkOnly = false;
        }

        /// <summary>The gemspark blocks (262-268) and the gemspark walls.</summary>
        public static bool IsGemspark(bool wall, int type)
        {
            if (wall) return type == 153 || type == 154 || type == 155 || type == 156
                || type == 164 || type == 165 || type == 166;
            return type >= 262 && type <= 268;
        }

        public static bool Busy => _running > 0;
        /// <summary>
        /// _job is a generation number that every Run and Cancel increments; work compares its own
        /// number with it to learn it was superseded. _choosing guards the picker, _running counts
        /// runs in progress, and _version numbers results.
        /// </summary>
        private static int _job, _choosing, _running, _version;
        public static PhotoResult Last;
        public static string Status;

        /// <summary>
        /// Any conversion in progress now sees a different number, stops at its next check and
        /// publishes nothing.
        /// </summary>
        public static void Cancel() { Interlocked.Increment(ref _job); }

        /// <summary>Asks for a picture when no path is given, then prepares it
        /// and arms it for pasting.</summary>
        public static void Start(string path)
        {
            if (Selection.OpeningTEDITSchematic) { ClientChat.Error("Already loading a schematic, please wait for the operation to finish."); return; }
            // Only one file picker may be open at a time.
            if (path == null && Interlocked.Exchange(ref _choosing, 1) == 1)
            {
                ClientChat.Info("Pick the picture in the window that is already open.");
                return;
            }
            // The picker and the conversion both run off the calling thread, and _choosing is
            // reset in the finally even if the picker throws.
            Task.Run(() =>
            {
                if (path == null) try { ClientChat.Info("Select an image file..."); path = Terraria.Utilities.FileBrowser.FileBrowser.OpenFilePanel("Select Photo To Print", Filters); }
                                  finally { _choosing = 0; }
                // A dismissed picker gives an empty path and nothing happens; a chosen file is
                // armed and reported in chat.
                if (!string.IsNullOrEmpty(path)) Run(path, true, false);
            });
        }

        /// <summary>Prepare the last picture again with the settings as they are now,
        /// arming it when asked to or when it is the one already armed.</summary>
        public static void Refresh(bool arm)
        {
            PhotoResult prior = Last;
            if (prior == null || Selection.OpeningTEDITSchematic) return;
            // True when the clipboard holds this very list, so a refresh re-arms a picture that is
            // already waiting to be placed.
            bool ours = ReferenceEquals(Selection.CopiedTiles, prior.Tiles);
            Task.Run(() => Run(prior.Path, arm || ours, true));
        }

        public static void Arm()
        {
            PhotoResult r = Last;
            if (r == null || Selection.OpeningTEDITSchematic) return;
            ArmPaste(r);
            ClientChat.Info(L10n.F("{0} ready to paste ({1}x{2} blocks). Left click in the world to place it; Ctrl+Z undoes it.", r.Name, r.Width, r.Height));
        }

        private static void Run(string path, bool arm, bool quiet)
        {
            // Taking a new number here supersedes every older run; the checks after conversion and
            // again on the main thread drop stale results.
            int job = Interlocked.Increment(ref _job);
            Interlocked.Increment(ref _running);
            string file = System.IO.Path.GetFileName(path);
            try
            {
                Stopwatch clock = Stopwatch.StartNew();
                Status = L10n.F("Loading {0}...", file); if (!quiet) ClientChat.Info("Loading " + file + "...");
                bool unreadable = false;
                var result = Target == 2
                    ? GeneratorClone.Convert(path, PixelArt.DrawPhotoScale, () => job != _job)
                    : Make(path, file, job, quiet, out unreadable);
                if (job != _job) return;
                // An error is shown only when the file could not be decoded, or when the generator
                // path returned nothing; a cancelled conversion returns silently.
                if (result == null) { if (unreadable || Target == 2) ClientChat.Error(file + " is not a picture Windows can read."); return; }
                result.Path = path; result.Name = file;
                result.Seconds = clock.Elapsed.TotalSeconds;
                result.Version = Interlocked.Increment(ref _version);
                // The job is checked again inside the action, because another run can start while
                // it waits in the main-thread queue.
                Main.QueueMainThreadAction(() =>
                {
                    if (job != _job || Selection.OpeningTEDITSchematic) return;
                    Last = result;
                    if (arm) ArmPaste(result);
                    if (!quiet) ClientChat.Info("Selected: " + path + "  |  Size: [X: " + result.Width + ", Y: " + result.Height + "]  (" + result.Seconds.ToString("0.0", CultureInfo.InvariantCulture) + " s)");
                });
            }
            catch (Exception ex)
            {
                // Failures of superseded runs are ignored, so only the latest request reports
                // errors.
                if (job == _job) { ClientChat.Error("Could not load " + file + ": " + ex.Message); ClientLog.LogException(ex); }
            }
            finally
            {
                Interlocked.Decrement(ref _running);
                // Status is cleared only when the last overlapping run finishes.
                if (_running == 0) Status = null;
            }
        }

        private static PhotoResult Make(string path, string name, int job, bool quiet, out bool unreadable)
        {
            unreadable = false;
            int sides = PixelArt.DrawPhotoMaxSize;
            // Each side is capped at DrawPhotoMaxSize; Load also reports the original size and
            // whether it had to shrink the picture.
            PixelImage image = PixelImage.Load(path, PixelArt.DrawPhotoScale, sides, SharpResize, out int origW, out int origH, out bool fitted);
            try
            {
                if (job != _job) return null;
                // Marks a decode failure, as opposed to a cancel, so Run knows to report it.
                if (image == null) { unreadable = true; return null; }
                if (fitted && !quiet) ClientChat.Info(name + " is " + origW + "x" + origH + ": fitted to " + image.Width + "x" + image.Height
                                     + " (at most " + sides + " blocks per side, change it with .picscale max <blocks>).");
                Adjust(image);
                Status = (Target != 0 && !BlockColors.IsMeasured ? L10n.T("Measuring block colors (only the first time)...") + " " : "") + L10n.T("Matching colors...");
                PhotoPalette palette = PhotoPalette.Current();
                int[] picks = Pick(image, palette, () => job != _job);
                if (picks == null || job != _job) return null;
                var result = Build(image, palette, picks);
                result.SourceWidth = origW; result.SourceHeight = origH; result.Fitted = fitted;
                return result;
            }
            finally { image?.Dispose(); }
        }

        private static void ArmPaste(PhotoResult result)
        {
            BrushState.DisableBrushes();
            Selection.SelectionMode = false; Selection.CopyMode = false; Selection.PasteMode = false;
            PixelArt.DrawPhotoMode = false;
            PixelArt.DrawPhotoWidth = result.Width;
            PixelArt.DrawPhotoHeight = result.Height;
            // The clipboard holds the result's own list, which is how Refresh later recognises it
            // with ReferenceEquals.
            Selection.CopiedTiles = result.Tiles;
            Selection.SchematicSizeX = result.Width;
            Selection.SchematicSizeY = result.Height;
            Selection.PasteMode = true;
            Selection.PasteDelayCounter = Selection.PasteDelay;
        }

        /// <summary>Flip + Brightness + Contrast + Saturation. Rows are
        /// independent, so they go to every core.</summary>
        private static void Adjust(PixelImage image)
        {
            // Four bytes per pixel in B, G, R, A order, as the indices below read them.
            byte[] px = image.Data;
            int w = image.Width;
            if (Flip)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    int row = y * w * 4;
                    // Swaps whole pixels from both ends toward the middle; the centre pixel of an
                    // odd width stays put.
                    for (int l = 0, r = w - 1; l < r; l++, r--)
                    {
                        int a = row + l * 4, b = row + r * 4;
                        for (int k = 0; k < 4; k++) { byte t = px[a + k]; px[a + k] = px[b + k]; px[b + k] = t; }
                    }
                }
            }
            // Neutral settings leave the pixels as they are and skip the per-pixel pass.
            if (Brightness == 0 && Contrast == 0 && Saturation == 100) return;
            float bright = Brightness * 2.55f;
            float c = Contrast * 2.55f;
            // Maps c in -255..255 to a contrast factor. Contrast 0 gives 1; Contrast 50 gives c =
            // 127.5 and 259*382.5/(255*131.5), about 2.95; Contrast -100 gives 0, which flattens
            // every channel to 128 plus brightness.
            float contrast = 259f * (c + 255f) / (255f * (259f - c));
            float saturation = Saturation / 100f;
            Parallel.For(0, image.Height, y =>
            {
                int end = (y + 1) * w * 4;
                for (int o = y * w * 4; o < end; o += 4)
                {
                    // Contrast stretches around mid-gray 128, and brightness then shifts by up to
                    // 255 either way.
                    float r = (px[o + 2] - 128f) * contrast + 128f + bright;
                    float g = (px[o + 1] - 128f) * contrast + 128f + bright;
                    float b = (px[o + 0] - 128f) * contrast + 128f + bright;
                    // Luma weights 0.299/0.587/0.114. Saturation scales each channel's distance
                    // from that gray, so 0 gives grayscale and 2 doubles it, and values are
                    // clamped only at the end.
                    float gray = 0.299f * r + 0.587f * g + 0.114f * b;
                    px[o + 2] = (byte)MathHelper.Clamp(gray + (r - gray) * saturation, 0, 255);
                    px[o + 1] = (byte)MathHelper.Clamp(gray + (g - gray) * saturation, 0, 255);
                    px[o + 0] = (byte)MathHelper.Clamp(gray + (b - gray) * saturation, 0, 255);
                }
            });
        }

        /// <summary>The palette entry behind each pixel, -1 where the pixel is
        /// see-through. Without dithering every pixel is independent, so the
        /// work goes to every core; with dithering the diffusion runs
        /// serpentine, reusing two row buffers and stopping when cancelled.</summary>
        private static int[] Pick(PixelImage image, PhotoPalette palette, Func<bool> cancelled)
        {
            int w = image.Width, h = image.Height;
            byte[] px = image.Data;
            int cut = AlphaCut;
            var picks = new int[w * h];
            if (Dither <= 0)
            {
                if (!Parallel.For(0, h, (y, state) =>
                {
                    if (cancelled()) { state.Stop(); return; }
                    for (int x = 0, o = y * w * 4; x < w; x++, o += 4)
                        picks[y * w + x] = px[o + 3] < cut || px[o + 3] == 0 ? -1 : palette.Nearest(px[o + 2], px[o + 1], px[o]);
                }).IsCompleted) return null;
                return picks;
            }
            float fraction = Dither / 100f;
            // One spare slot at each end (index x + 1) lets error pushed past the row edges land
            // in padding instead of out of range.
            var current = new Vector3[w + 2];
            var next = new Vector3[w + 2];
            for (int y = 0; y < h; y++)
            {
                if (cancelled()) return null;
                Array.Clear(next, 0, next.Length);
                // Even rows run from x = 0 upward and odd rows run back down, so the diffusion
                // direction alternates.
                bool leftward = (y & 1) == 0;
                for (int i = 0; i < w; i++)
                {
                    int x = leftward ? i : w - 1 - i;
                    int off = (y * w + x) * 4;
                    if (px[off + 3] < cut || px[off + 3] == 0) { picks[y * w + x] = -1; continue; }
                    // Error carried in from earlier pixels is added before matching and clamped to
                    // 0..255. A see-through pixel neither uses nor spreads the error meant for it.
                    Vector3 want = new Vector3(px[off + 2], px[off + 1], px[off + 0]) + current[x + 1];
                    want = Vector3.Clamp(want, Vector3.Zero, new Vector3(255));
                    int pick = palette.Nearest((int)want.X, (int)want.Y, (int)want.Z);
                    picks[y * w + x] = pick;
                    // Only the Dither share of the error is spread, in 7/16 to the next pixel,
                    // then 3/16 behind, 5/16 below and 1/16 ahead on the next row. At Dither 50,
                    // an error of 32 becomes 16, spread as 7, 3, 5 and 1.
                    Vector3 error = (want - palette.Rgb[pick]) * fraction;
                    int dx = leftward ? 1 : -1;
                    current[x + 1 + dx] += error * (7f / 16f);
                    next[x + 1 - dx] += error * (3f / 16f);
                    next[x + 1] += error * (5f / 16f);
                    next[x + 1 + dx] += error * (1f / 16f);
                }
                // The next row's gathered error becomes current; the old buffer is cleared before
                // it is reused.
                var swap = current; current = next; next = swap;
            }
            return picks;
        }

        private static PhotoResult Build(PixelImage image, PhotoPalette palette, int[] picks)
        {
            int w = image.Width, h = image.Height;
            var result = new PhotoResult { Width = w, Height = h };
            var air = new TileCopy();
            var tiles = new List<TileCopy>(w * h);
            var used = new bool[palette.Count];
            // X in the outer loop gives the same column-by-column order as
            // PasteUndo.CaptureRegion.
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                {
                    int pick = picks[y * w + x];
                    // See-through pixels become air and count as neither a block nor a wall.
                    if (pick < 0) { tiles.Add(air); continue; }
                    tiles.Add(palette.Tiles[pick]);
                    used[pick] = true;
                    if (palette.Entries[pick].Wall) result.Walls++; else result.Blocks++;
                }
            result.Tiles = tiles;
            var kinds = new HashSet<int>(); var paints = new HashSet<int>();
            for (int i = 0; i < used.Length; i++)
                if (used[i])
                {
                    BlockColor e = palette.Entries[i];
                    // Walls are offset by 100000 so a wall and a block sharing a type number count
                    // as two kinds.
                    kinds.Add((e.Wall ? 100000 : 0) + e.Type);
                    if (e.Paint != 0) paints.Add(e.Paint);
                }
            result.Kinds = kinds.Count; result.Paints = paints.Count;
            // The previews are capped at 640 pixels on their longest side.
            float scale = Math.Min(1f, PreviewSide / (float)Math.Max(w, h));
            // Example: 1000x500 gives scale 0.64 and a 640x320 preview; smaller pictures keep
            // scale 1 and their size, and Max(1) keeps a side from rounding to 0.
            int pw = Math.Max(1, (int)(w * scale)), ph = Math.Max(1, (int)(h * scale));
            result.Before = new Color[pw * ph]; result.After = new Color[pw * ph];
            byte[] px = image.Data;
            for (int y = 0; y < ph; y++)
            {
                // Nearest-neighbour sampling: each preview pixel reads the source pixel at its
                // position divided by scale, clamped to the last row or column.
                int sy = Math.Min(h - 1, (int)(y / scale));
                for (int x = 0; x < pw; x++)
                {
                    int sx = Math.Min(w - 1, (int)(x / scale));
                    int srcIndex = sy * w + sx;
                    int src = srcIndex * 4;
                    result.Before[y * pw + x] = px[src + 3] < AlphaCut || px[src + 3] == 0 ? Color.Transparent : new Color(px[src + 2], px[src + 1], px[src + 0]);
                    int pick = picks[srcIndex];
                    // The palette color is stored in 0..255 and divided down to the 0..1 range
                    // that this Color constructor takes.
                    result.After[y * pw + x] = pick < 0 ? Color.Transparent : new Color(palette.Rgb[pick] / 255f);
                }
            }
            result.PreviewWidth = pw; result.PreviewHeight = ph;
            return result;
        }

        /// <summary>The filters the file picker offers.</summary>
        private static readonly Terraria.Utilities.FileBrowser.ExtensionFilter[] Filters = new[]
        {
            new Terraria.Utilities.FileBrowser.ExtensionFilter("Images", "png", "jpg", "jpeg", "jfif", "webp", "bmp", "gif", "tif", "tiff", "ico", "heic", "heif", "avif", "jxr"),
            new Terraria.Utilities.FileBrowser.ExtensionFilter("PNG Files", "png"),
            new Terraria.Utilities.FileBrowser.ExtensionFilter("JPEG Files", "jpg", "jpeg", "jfif"),
            new Terraria.Utilities.FileBrowser.ExtensionFilter("WEBP Files", "webp"),
            new Terraria.Utilities.FileBrowser.ExtensionFilter("BMP Files", "bmp"),
            new Terraria.Utilities.FileBrowser.ExtensionFilter("GIF Files", "gif"),
            new Terraria.Utilities.FileBrowser.ExtensionFilter("All Files", "*"),
        };

        /// <summary>The picture file extensions.</summary>
        internal static readonly string[] Extensions = { ".png", ".jpg", ".jpeg", ".jfif", ".webp", ".bmp", ".gif", ".tif", ".tiff", ".ico", ".heic", ".heif", ".avif", ".jxr" };
    }
}
