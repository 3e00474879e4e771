/*
 * Holds an RGBA picture as a flat byte array, four bytes per pixel, and supports the steps from
 * decoding to drawing. Decoders (native codec, GIF, icon directory, 32-bit DIB, texture, color
 * array) each fill a new instance. Editing methods either return a fresh instance (Resized, Crop,
 * Oriented, Flattened) or change Data in place (Clear, Blend, Fill, Frame, Draw). Fill,
 * FillGradient, Frame and Draw all go through Blend, which clips to the bounds, so callers may
 * pass areas partly outside the picture. Encoders pin Data and hand it to the native PNG or JPEG
 * writer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Core
{
    /// <summary>
    /// A mutable 32-bit RGBA bitmap. Reading and writing PNG / JPEG goes through the native image codec;
    /// the editing and composition are managed.
    /// </summary>
    public sealed class Pixels
    {
        /// <summary>
        /// Width and Height are at least 1, because both constructors clamp them, so a zero-size
        /// request still yields one pixel.
        /// </summary>
        public readonly int Width;
        public readonly int Height;

        /// <summary>Top row first, red green blue alpha.</summary>
        public readonly byte[] Data;

        /// <summary>
        /// Sizes the buffer with the same clamping as the three-argument constructor, so
        /// Data.Length is always Width * Height * 4 here, zero-filled (transparent black).
        /// </summary>
        public Pixels(int width, int height)
            : this(width, height, new byte[Math.Max(1, width) * Math.Max(1, height) * 4])
        {
        }

        /// <summary>
        /// The array is kept as given and becomes the live pixel store. The indexer and every loop
        /// assume it holds Width * Height * 4 bytes.
        /// </summary>
        public Pixels(int width, int height, byte[] data)
        {
            Width = Math.Max(1, width);
            Height = Math.Max(1, height);
            Data = data;
        }

        /// <summary>The pixel at the given position.</summary>
        public Color this[int x, int y]
        {
            get
            {
                // No coordinate check: an x past Width lands in the next row, and only the array's
                // own bounds check stops reads outside the buffer. Callers must keep 0 <= x <
                // Width and 0 <= y < Height.
                int offset = (y * Width + x) * 4;

                return new Color(Data[offset], Data[offset + 1], Data[offset + 2], Data[offset + 3]);
            }

            set
            {
                int offset = (y * Width + x) * 4;

                Data[offset] = value.R;
                Data[offset + 1] = value.G;
                Data[offset + 2] = value.B;
                Data[offset + 3] = value.A;
            }
        }

        /// <summary>Decodes a picture; of a GIF, the first frame.</summary>
        public static Pixels Decode(byte[] data)
        {
            // Fewer than four bytes cannot hold any signature, so they are rejected before any
            // decoder runs.
            if (data == null || data.Length < 4)
            {
                throw new InvalidDataException("Not a picture");
            }

            // GIFs skip the native codec and the orientation step. Only the first frame returned
            // by Next is kept.
            if (GifDecoder.IsGif(data))
            {
                var gif = new GifDecoder(data);

                return gif.Next();
            }

            using (var stream = new MemoryStream(data))
            {
                var pixels = Load(stream);

                // An orientation of 0 or 1 means the picture is already upright, so only larger
                // values cost a rotated copy.
                int orientation = ImageInfo.Orientation(data);

                return orientation > 1 ? pixels.Oriented(orientation) : pixels;
            }
        }

        /// <summary>Decodes a picture stream.</summary>
        public static Pixels Decode(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                // The whole stream is buffered, because Decode needs random access for the GIF
                // test and the orientation lookup.
                stream.CopyTo(buffer);
                
                return Decode(buffer.ToArray());
            }
        }

        /// <summary>Decodes, null when the bytes are not a picture.</summary>
        public static Pixels TryDecode(byte[] data)
        {
            try
            {
                // Any exception, including one from the native codec or the GIF decoder, becomes
                // null.
                return Decode(data);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Decodes a picture file.</summary>
        public static Pixels FromFile(string path)
        {
            return Decode(File.ReadAllBytes(path));
        }

        /// <summary>The picture's image, decoded by the native codec.</summary>
        private static Pixels Load(Stream stream)
        {
            // The codec returns native memory that this method owns. The finally block frees it on
            // every path after the check below.
            IntPtr pixels = ImageCodec.Read(stream, out int width, out int height, out int size);

            if (pixels == IntPtr.Zero || width <= 0 || height <= 0)
            {
                throw new InvalidDataException("Not a picture");
            }

            try
            {
                var data = new byte[width * height * 4];
                // Copies at most the bytes the codec reports, so a short buffer leaves the
                // remaining pixels transparent black.
                Marshal.Copy(pixels, data, 0, Math.Min(size, data.Length));

                return new Pixels(width, height, data);
            }
            finally
            {
                ImageCodec.FNA3D_Image_Free(pixels);
            }
        }

        /// <summary>The image of an icon file, the smallest picture at least the requested size, else the largest.</summary>
        public static Pixels FromIcon(byte[] ico, int size)
        {
            // An icon starts with a six-byte header whose image count is at offset 4, followed by
            // one 16-byte directory entry per image.
            if (ico == null || ico.Length < 6)
            {
                throw new InvalidDataException("Not an icon");
            }

            int count = BitConverter.ToUInt16(ico, 4);

            // Uses long arithmetic so that a large count cannot overflow before it is compared
            // with the array length.
            if (6L + count * 16L > ico.Length)
            {
                throw new InvalidDataException("Truncated icon");
            }

            int best = -1;
            int bestSize = 0;

            for (int i = 0; i < count; i++)
            {
                int entry = 6 + i * 16;
                // A width byte of 0 stands for 256 in the icon directory.
                int width = ico[entry] == 0 ? 256 : ico[entry];
                // Prefers the smallest image at or above size, else the largest below it. For size
                // 32 with entries 16, 48 and 32: 16 is taken first, 48 replaces it (at least size
                // while 16 is not), and 32 replaces 48 (still at least size but smaller). The
                // result is 32.
                bool better = best < 0
                    || width >= size && bestSize >= size && width < bestSize
                    || width >= size && bestSize < size
                    || width < size && bestSize < size && width > bestSize;

                if (better)
                {
                    best = i;
                    bestSize = width;
                }
            }

            // Reached only when the directory count is zero.
            if (best < 0)
            {
                throw new InvalidDataException("Empty icon");
            }

            int position = 6 + best * 16;
            // Each directory entry keeps the image's byte length at +8 and its offset within the
            // file at +12.
            int length = BitConverter.ToInt32(ico, position + 8);
            int offset = BitConverter.ToInt32(ico, position + 12);

            // Comparing the offset with Length - length, instead of adding offset and length,
            // avoids int overflow on hostile values.
            if (length <= 0 || offset < 0 || offset > ico.Length - length)
            {
                throw new InvalidDataException("Truncated icon");
            }
            
            var image = new byte[length];
            Array.Copy(ico, offset, image, 0, length);

            // Entries whose bytes start like a PNG signature go to the general decoder, all others
            // are read as a headerless bitmap.
            Pixels result = image.Length > 4 && image[0] == 0x89 && image[1] == 0x50 ? Decode(image) : FromDib(image);

            // Only the width is compared, so any image whose width is not size is resized to a
            // square of size by size.
            return result.Width != size ? result.Resized(size, size) : result;
        }

        /// <summary>An icon's bitmap image: BMP data without the file header, bottom row first.</summary>
        private static Pixels FromDib(byte[] dib)
        {
            if (dib.Length < 16)
            {
                throw new InvalidDataException("Truncated icon");
            }

            // Reads three values: the header size at 0, where pixel rows begin, then the width at
            // 4 and the height at 8. The stored height covers the color rows plus the mask, so it
            // is halved. Abs runs on a long so that int.MinValue cannot overflow.
            int header = BitConverter.ToInt32(dib, 0);
            int width = BitConverter.ToInt32(dib, 4);
            int height = (int)(Math.Abs((long)BitConverter.ToInt32(dib, 8)) / 2);

            // Only 32 bits per pixel are handled: this reads the alpha channel from the color data
            // and ignores the mask.
            if (BitConverter.ToUInt16(dib, 14) != 32)
            {
                throw new InvalidDataException("Only 32-bit icons");
            }

            // The long product keeps width * height * 4 from overflowing before it is compared
            // with the bytes after the header.
            if (header < 0 || header > dib.Length || width <= 0 || height <= 0
                || (long)width * height * 4 > dib.Length - header)
            {
                throw new InvalidDataException("Truncated icon");
            }

            var result = new Pixels(width, height);

            for (int y = 0; y < height; y++)
            {
                // Rows are stored bottom first, so output row y reads stored row height - 1 - y.
                int row = header + (height - 1 - y) * width * 4;

                for (int x = 0; x < width; x++)
                {
                    int offset = row + x * 4;
                    int destinationAt = (y * width + x) * 4;

                    // Stored pixels are blue, green, red, alpha. They are swapped into this
                    // class's red, green, blue, alpha order.
                    result.Data[destinationAt] = dib[offset + 2];
                    result.Data[destinationAt + 1] = dib[offset + 1];
                    result.Data[destinationAt + 2] = dib[offset];
                    result.Data[destinationAt + 3] = dib[offset + 3];
                }
            }

            return result;
        }

        /// <summary>A texture's pixels.</summary>
        public static Pixels FromTexture(Texture2D texture)
        {
            // Reads the texture's colors as stored, with no attempt to undo premultiplication.
            var colors = new Color[texture.Width * texture.Height];
            texture.GetData(colors);

            var result = new Pixels(texture.Width, texture.Height);

            for (int i = 0; i < colors.Length; i++)
            {
                Color color = colors[i];

                result.Data[i * 4] = color.R;
                result.Data[i * 4 + 1] = color.G;
                result.Data[i * 4 + 2] = color.B;
                result.Data[i * 4 + 3] = color.A;
            }

            return result;
        }

        /// <summary>Colors as they are, row by row.</summary>
        public static Pixels FromColors(Color[] colors, int width, int height)
        {
            var result = new Pixels(width, height);

            // Reads exactly width * height entries, so colors must hold at least that many.
            for (int i = 0; i < width * height; i++)
            {
                Color color = colors[i];

                result.Data[i * 4] = color.R;
                result.Data[i * 4 + 1] = color.G;
                result.Data[i * 4 + 2] = color.B;
                result.Data[i * 4 + 3] = color.A;
            }

            return result;
        }

        public Pixels Clone()
        {
            // Copies the byte array, so edits to the clone never reach this picture.
            return new Pixels(Width, Height, (byte[])Data.Clone());
        }

        /// <summary>Any pixel not fully opaque.</summary>
        public bool HasTransparency
        {
            get
            {
                for (int offset = 3; offset < Data.Length; offset += 4)
                {
                    if (Data[offset] != 255)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public byte[] ToPng()
        {
            using (var stream = new MemoryStream())
            {
                WritePng(stream);

                return stream.ToArray();
            }
        }

        public void WritePng(Stream stream)
        {
            // Pins Data so the garbage collector cannot move it while the native writer reads
            // through the raw pointer. It is unpinned in finally even if writing throws.
            var pinned = GCHandle.Alloc(Data, GCHandleType.Pinned);

            try
            {
                ImageCodec.WritePng(stream, Width, Height, pinned.AddrOfPinnedObject());
            }
            finally
            {
                pinned.Free();
            }
        }

        public void SavePng(string path)
        {
            using (var stream = File.Create(path))
            {
                WritePng(stream);
            }
        }

        public byte[] ToJpeg(int quality = 90)
        {
            return ToJpeg(quality, Color.White);
        }

        public byte[] ToJpeg(int quality, Color background)
        {
            // JPEG carries no alpha, so the picture is first composited onto the background. The
            // flattened copy has the same size, which is why Width and Height still describe it.
            Pixels flat = Flattened(background);

            using (var stream = new MemoryStream())
            {
                var pinned = GCHandle.Alloc(flat.Data, GCHandleType.Pinned);

                try
                {
                    // Quality is clamped to 1..100, so 0 becomes 1 and 150 becomes 100.
                    ImageCodec.WriteJpg(stream, Width, Height, pinned.AddrOfPinnedObject(), Math.Max(1, Math.Min(100, quality)));
                }
                finally
                {
                    pinned.Free();
                }

                return stream.ToArray();
            }
        }

        /// <summary>Onto an opaque background, for formats that cannot carry alpha.</summary>
        public Pixels Flattened(Color background)
        {
            var result = new Pixels(Width, Height);

            for (int offset = 0; offset < Data.Length; offset += 4)
            {
                int alpha = Data[offset + 3];

                // Straight-alpha blend with integer division. For red 200 at alpha 128 over white:
                // (200*128 + 255*127) / 255 = 57985 / 255, which gives 227.
                result.Data[offset] = (byte)((Data[offset] * alpha + background.R * (255 - alpha)) / 255);
                result.Data[offset + 1] = (byte)((Data[offset + 1] * alpha + background.G * (255 - alpha)) / 255);
                result.Data[offset + 2] = (byte)((Data[offset + 2] * alpha + background.B * (255 - alpha)) / 255);
                result.Data[offset + 3] = 255;
            }

            return result;
        }

        public Color[] ToColors(bool premultiply = true)
        {
            var result = new Color[Width * Height];

            for (int i = 0; i < result.Length; i++)
            {
                int offset = i * 4;
                int alpha = Data[offset + 3];

                // Premultiplying scales each color by alpha / 255, so red 200 at alpha 128 becomes
                // 100. Fully opaque pixels would be unchanged, so they skip the arithmetic.
                result[i] = premultiply && alpha != 255
                    ? new Color(Data[offset] * alpha / 255, Data[offset + 1] * alpha / 255, Data[offset + 2] * alpha / 255, alpha)
                    : new Color(Data[offset], Data[offset + 1], Data[offset + 2], (byte)alpha);
            }

            return result;
        }

        /// <summary>A texture SpriteBatch can draw, premultiplied to match.</summary>
        public Texture2D ToTexture(GraphicsDevice device, bool premultiply = true)
        {
            var texture = new Texture2D(device, Width, Height, false, SurfaceFormat.Color);
            texture.SetData(ToColors(premultiply));

            return texture;
        }

        /// <summary>Inside a box, never enlarged.</summary>
        public Pixels Fit(int maxWidth, int maxHeight, bool smooth = true)
        {
            // The scale is the smaller of the two box ratios, capped at 1. Example: 400x200 into a
            // 100x100 box gives min(0.25, 0.5) = 0.25, which yields 100x50.
            double scale = Math.Min(1.0, Math.Min((double)maxWidth / Width, (double)maxHeight / Height));

            if (scale >= 1.0)
            {
                // Returns this instance, not a copy, so callers that edit the result also edit the
                // source.
                return this;
            }

            return Resized(Math.Max(1, (int)Math.Round(Width * scale)), Math.Max(1, (int)Math.Round(Height * scale)), smooth);
        }

        /// <summary>To a new size: area averaged down, bilinear up, nearest when asked.</summary>
        public Pixels Resized(int width, int height, bool smooth = true)
        {
            // Clamped to at least 1, matching the constructor, so that the size test and the loops
            // agree with the result's size.
            width = Math.Max(1, width);
            height = Math.Max(1, height);

            if (width == Width && height == Height)
            {
                // A same-size request still returns a copy, so the caller can always edit the
                // result without touching this picture.
                return Clone();
            }

            var result = new Pixels(width, height);

            if (!smooth)
            {
                for (int y = 0; y < height; y++)
                {
                    // Maps each target row to a source row by integer scaling. The long product
                    // avoids overflow for large sizes, and Min keeps the index inside the picture.
                    int source = Math.Min(Height - 1, (int)((long)y * Height / height));

                    for (int x = 0; x < width; x++)
                    {
                        int sourceX = Math.Min(Width - 1, (int)((long)x * Width / width));

                        Buffer.BlockCopy(Data, (source * Width + sourceX) * 4, result.Data, (y * width + x) * 4, 4);
                    }
                }
            }
            else if (width <= Width && height <= Height)
            {
                AreaAverage(result);
            }
            else
            {
                Bilinear(result);
            }

            return result;
        }

        /// <summary>Downscaling: each target pixel is the source area it covers, weighted by coverage and opacity.</summary>
        private void AreaAverage(Pixels result)
        {
            double ratioX = (double)Width / result.Width;
            double ratioY = (double)Height / result.Height;

            for (int y = 0; y < result.Height; y++)
            {
                // Target pixel y covers source rows top to bottom in fractional source units. The
                // loops below visit each source row and column the span touches, from floor to
                // ceiling, clipped to the picture.
                double top = y * ratioY;
                double bottom = top + ratioY;

                for (int x = 0; x < result.Width; x++)
                {
                    double left = x * ratioX;
                    double right = left + ratioX;

                    double red = 0;
                    double green = 0;
                    double blue = 0;
                    double alpha = 0;
                    double area = 0;

                    for (int sourceY = (int)top; sourceY < Math.Min(Height, (int)Math.Ceiling(bottom)); sourceY++)
                    {
                        double height = Math.Min(bottom, sourceY + 1) - Math.Max(top, sourceY);

                        for (int sourceX = (int)left; sourceX < Math.Min(Width, (int)Math.Ceiling(right)); sourceX++)
                        {
                            double weight = (Math.Min(right, sourceX + 1) - Math.Max(left, sourceX)) * height;
                            int offset = (sourceY * Width + sourceX) * 4;
                            // Colors are weighted by opacity as well as coverage, so transparent
                            // pixels add no color. Averaging an opaque red pixel with a
                            // transparent black one gives pure red at alpha 128, not dark red.
                            double coverage = Data[offset + 3] * weight;

                            red += Data[offset] * coverage;
                            green += Data[offset + 1] * coverage;
                            blue += Data[offset + 2] * coverage;
                            alpha += coverage;
                            area += weight;
                        }
                    }

                    int destination = (y * result.Width + x) * 4;

                    // When every covered pixel is fully transparent, the color stays at the zero
                    // the new picture started with.
                    if (alpha > 0)
                    {
                        result.Data[destination] = (byte)Math.Min(255, red / alpha + 0.5);
                        result.Data[destination + 1] = (byte)Math.Min(255, green / alpha + 0.5);
                        result.Data[destination + 2] = (byte)Math.Min(255, blue / alpha + 0.5);
                    }

                    // Alpha is the coverage-weighted mean opacity. In the example above, 255 / 2 +
                    // 0.5 rounds to 128.
                    result.Data[destination + 3] = (byte)Math.Min(255, area > 0 ? alpha / area + 0.5 : 0);
                }
            }
        }

        private void Bilinear(Pixels result)
        {
            double ratioX = (double)Width / result.Width;
            double ratioY = (double)Height / result.Height;

            for (int y = 0; y < result.Height; y++)
            {
                // Maps pixel centers to pixel centers and clamps at 0. Enlarging 2 to 4 pixels
                // gives source positions 0, 0.25, 0.75 and 1.25. At the last edge x2 is clamped to
                // x1, so the pixel repeats the border value.
                double fromY = Math.Max(0, (y + 0.5) * ratioY - 0.5);
                int y1 = Math.Min(Height - 1, (int)fromY);
                int y2 = Math.Min(Height - 1, y1 + 1);
                double weightY = fromY - y1;

                for (int x = 0; x < result.Width; x++)
                {
                    double fromX = Math.Max(0, (x + 0.5) * ratioX - 0.5);
                    int x1 = Math.Min(Width - 1, (int)fromX);
                    int x2 = Math.Min(Width - 1, x1 + 1);
                    double weightX = fromX - x1;

                    int destination = (y * result.Width + x) * 4;

                    // Interpolates all four channels independently on the straight, not
                    // premultiplied, values.
                    for (int channel = 0; channel < 4; channel++)
                    {
                        double top = Data[(y1 * Width + x1) * 4 + channel] * (1 - weightX) + Data[(y1 * Width + x2) * 4 + channel] * weightX;
                        double bottom = Data[(y2 * Width + x1) * 4 + channel] * (1 - weightX) + Data[(y2 * Width + x2) * 4 + channel] * weightX;

                        // Adding 0.5 before the byte cast rounds to the nearest value, and Min
                        // keeps rounding from passing 255.
                        result.Data[destination + channel] = (byte)Math.Min(255, top * (1 - weightY) + bottom * weightY + 0.5);
                    }
                }
            }
        }

        /// <summary>A copy of a part, cut to the picture's bounds.</summary>
        public Pixels Crop(Rectangle area)
        {
            // With no overlap the intersection has zero size. The result is then one transparent
            // pixel, because the constructor clamps to 1x1 and the copy loop does not run.
            area = Rectangle.Intersect(area, new Rectangle(0, 0, Width, Height));
            var result = new Pixels(area.Width, area.Height);

            for (int y = 0; y < area.Height; y++)
            {
                // Copies one clipped row per call, since source and result rows have different
                // strides.
                Buffer.BlockCopy(Data, ((area.Y + y) * Width + area.X) * 4, result.Data, y * result.Width * 4, area.Width * 4);
            }

            return result;
        }

        /// <summary>Turned to the right way up, per an EXIF orientation.</summary>
        public Pixels Oriented(int orientation)
        {
            // Orientations 5 to 8 turn the picture a quarter turn, so width and height swap. Any
            // other value than 2 to 8 copies the picture unchanged.
            bool quarter = orientation >= 5 && orientation <= 8;
            int resultWidth = quarter ? Height : Width;
            int resultHeight = quarter ? Width : Height;
            var result = new Pixels(resultWidth, resultHeight);

            for (int sourceY = 0; sourceY < Height; sourceY++)
            {
                for (int sourceX = 0; sourceX < Width; sourceX++)
                {
                    int x;
                    int y;

                    switch (orientation)
                    {
                        case 2: x = Width - 1 - sourceX; y = sourceY; break;
                        case 3: x = Width - 1 - sourceX; y = Height - 1 - sourceY; break;
                        case 4: x = sourceX; y = Height - 1 - sourceY; break;
                        case 5: x = sourceY; y = sourceX; break;
                        // Example for orientation 6 on a 3x2 source: the result is 2x3, and source
                        // (0,0) lands at (1,0), the top right, so the picture turns clockwise.
                        case 6: x = Height - 1 - sourceY; y = sourceX; break;
                        case 7: x = Height - 1 - sourceY; y = Width - 1 - sourceX; break;
                        case 8: x = sourceY; y = Width - 1 - sourceX; break;
                        default: x = sourceX; y = sourceY; break;
                    }

                    // Each pixel is written to its mapped position, using the result's width as
                    // the row stride.
                    Buffer.BlockCopy(Data, (sourceY * Width + sourceX) * 4, result.Data, (y * resultWidth + x) * 4, 4);
                }
            }

            return result;
        }

        public void Clear(Color color)
        {
            // Overwrites every pixel without blending, unlike Fill.
            for (int offset = 0; offset < Data.Length; offset += 4)
            {
                Data[offset] = color.R;
                Data[offset + 1] = color.G;
                Data[offset + 2] = color.B;
                Data[offset + 3] = color.A;
            }
        }

        /// <summary>One pixel blended over what is there.</summary>
        public void Blend(int x, int y, Color color)
        {
            // Positions outside the picture are ignored here, which lets the fill and draw methods
            // pass unclipped coordinates.
            if (x < 0 || y < 0 || x >= Width || y >= Height || color.A == 0)
            {
                return;
            }

            int offset = (y * Width + x) * 4;

            // An opaque color simply replaces the pixel.
            if (color.A == 255)
            {
                Data[offset] = color.R;
                Data[offset + 1] = color.G;
                Data[offset + 2] = color.B;
                Data[offset + 3] = 255;

                return;
            }

            int alpha = color.A;
            int existing = Data[offset + 3];
            // Source-over on straight alpha. Red at alpha 128 over opaque blue gives 128 +
            // 255*127/255 = 255 alpha, red 255*128/255 = 128 and blue 255*127/255 = 127.
            int result = alpha + existing * (255 - alpha) / 255;

            // Only possible when both the new and existing alpha round to nothing. Returning early
            // avoids division by zero.
            if (result == 0)
            {
                return;
            }

            Data[offset] = (byte)((color.R * alpha + Data[offset] * existing * (255 - alpha) / 255) / result);
            Data[offset + 1] = (byte)((color.G * alpha + Data[offset + 1] * existing * (255 - alpha) / 255) / result);
            Data[offset + 2] = (byte)((color.B * alpha + Data[offset + 2] * existing * (255 - alpha) / 255) / result);
            Data[offset + 3] = (byte)result;
        }

        public void Fill(Rectangle area, Color color)
        {
            // Each pixel is blended, so a translucent color tints the area instead of replacing
            // it.
            area = Rectangle.Intersect(area, new Rectangle(0, 0, Width, Height));

            for (int y = area.Top; y < area.Bottom; y++)
            {
                for (int x = area.Left; x < area.Right; x++)
                {
                    Blend(x, y, color);
                }
            }
        }

        public void FillGradient(Rectangle area, Color top, Color bottom)
        {
            Rectangle clipped = Rectangle.Intersect(area, new Rectangle(0, 0, Width, Height));

            for (int y = clipped.Top; y < clipped.Bottom; y++)
            {
                // The fraction comes from the unclipped area, so a clipped gradient keeps the
                // colors it would have at full size. For an area 11 rows high, row Top + 5 gets
                // 0.5.
                float amount = area.Height <= 1 ? 0 : (float)(y - area.Top) / (area.Height - 1);
                Color color = Color.Lerp(top, bottom, amount);

                for (int x = clipped.Left; x < clipped.Right; x++)
                {
                    Blend(x, y, color);
                }
            }
        }

        public void Frame(Rectangle area, Color color, int thickness = 1)
        {
            // The top and bottom bars take the full width, and the side bars fill only the rows
            // between them. No corner pixel is blended twice, which would darken translucent
            // frames.
            Fill(new Rectangle(area.X, area.Y, area.Width, thickness), color);
            Fill(new Rectangle(area.X, area.Bottom - thickness, area.Width, thickness), color);
            Fill(new Rectangle(area.X, area.Y + thickness, thickness, area.Height - thickness * 2), color);
            Fill(new Rectangle(area.Right - thickness, area.Y + thickness, thickness, area.Height - thickness * 2), color);
        }

        public void Draw(Pixels source, Rectangle area, bool smooth = true)
        {
            // The source is resized only when its size differs from the target area. It is then
            // blended pixel by pixel at the area's position.
            Pixels image = source.Width == area.Width && source.Height == area.Height ? source : source.Resized(area.Width, area.Height, smooth);

            for (int y = 0; y < image.Height; y++)
            {
                int targetY = area.Y + y;

                // Rows outside the picture are skipped early. Columns are left to Blend's bounds
                // check.
                if (targetY < 0 || targetY >= Height)
                {
                    continue;
                }

                for (int x = 0; x < image.Width; x++)
                {
                    int offset = (y * image.Width + x) * 4;

                    Blend(area.X + x, targetY, new Color(image.Data[offset], image.Data[offset + 1], image.Data[offset + 2], image.Data[offset + 3]));
                }
            }
        }
    }
}
