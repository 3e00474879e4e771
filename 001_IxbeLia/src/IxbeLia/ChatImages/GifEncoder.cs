/*
 * Turns RGB frames into the bytes of one looping animated GIF: a header with a fixed 256-entry
 * colour table, a looping block, and then one delay block, image descriptor and LZW data per
 * frame. Each pixel is rounded to the nearest palette entry, and its index is r*42 + g*6 + b.
 * Encode can be cancelled between frames, and it reports progress after each one.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxbeLia.ChatImages
{
    /// <summary>
    /// Writes frames (RGB, 3 bytes a pixel, rows top first) as an animated GIF that loops: one
    /// 252-color palette (6 reds, 7 greens, 6 blues) for all frames, each frame LZW-packed with
    /// its delay in hundredths of a second.
    /// </summary>
    public static class GifEncoder
    {
        public static byte[] Encode(List<byte[]> frames, int width, int height, List<int> delays, Action<float> progress, Func<bool> cancelled)
        {
            // An empty or null list throws, so a GIF with no frames is never written.
            if (frames == null || frames.Count == 0)
                throw new InvalidOperationException("The video gave no frames.");
            using (var gif = new MemoryStream())
            {
                var w = new BinaryWriter(gif);
                w.Write(new[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' });
                w.Write((ushort)width);
                w.Write((ushort)height);
                // The low three bits give the table size as 2^(7+1), so every byte index 0..255
                // has an entry.
                w.Write((byte)0xF7); // a global color table of 256 entries
                w.Write((byte)0);
                w.Write((byte)0);
                for (int i = 0; i < 256; i++)
                {
                    // Index i unpacks the same way the frames are packed: red i/42, green (i/6)%7,
                    // blue i%6; entries 252..255 are black and unused.
                    int r = i / 42 % 6, g = i / 6 % 7, b = i % 6;
                    bool used = i < 252;
                    w.Write((byte)(used ? r * 51 : 0));
                    // Green has 7 steps, so 0..6 map to 0, 42, 85, ... 255, while red and blue use
                    // steps of 51.
                    w.Write((byte)(used ? g * 255 / 6 : 0));
                    w.Write((byte)(used ? b * 51 : 0));
                }
                // Loops for ever.
                w.Write(new byte[] { 0x21, 0xFF, 0x0B });
                w.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
                // Sub-block of 3 bytes: id 1, then a loop count of 0 (little-endian), then the
                // block terminator.
                w.Write(new byte[] { 3, 1, 0, 0, 0 });

                // Reused for every frame, so each frame must hold at least width*height*3 bytes.
                var indexes = new byte[width * height];
                for (int f = 0; f < frames.Count; f++)
                {
                    if (cancelled != null && cancelled())
                        throw new OperationCanceledException();
                    byte[] rgb = frames[f];
                    for (int p = 0; p < indexes.Length; p++)
                    {
                        int o = p * 3;
                        // Rounds each channel to its nearest step, e.g. red 200 gives
                        // (1000+127)/255 = 4 (204) and green 200 gives (1200+127)/255 = 5 (212).
                        int r = (rgb[o] * 5 + 127) / 255, g = (rgb[o + 1] * 6 + 127) / 255, b = (rgb[o + 2] * 5 + 127) / 255;
                        indexes[p] = (byte)(r * 42 + g * 6 + b);
                    }
                    // A frame with no delay given gets 10 hundredths.
                    int delay = delays != null && f < delays.Count ? delays[f] : 10;
                    w.Write(new byte[] { 0x21, 0xF9, 4, 0 });
                    // Delays below 2 hundredths are raised to 2.
                    w.Write((ushort)Math.Max(2, delay));
                    w.Write(new byte[] { 0, 0 });
                    w.Write((byte)0x2C);
                    w.Write((ushort)0);
                    w.Write((ushort)0);
                    w.Write((ushort)width);
                    w.Write((ushort)height);
                    // No local colour table and no interlacing, so the global palette applies to
                    // every frame.
                    w.Write((byte)0);
                    WriteLzw(w, indexes);
                    // With 4 frames this reports 0.25, 0.5, 0.75 and 1.
                    progress?.Invoke((f + 1) / (float)frames.Count);
                }
                w.Write((byte)0x3B);
                w.Flush();
                return gif.ToArray();
            }
        }

        /// <summary>The indexes LZW-packed with 8-bit codes to start, in sub-blocks of at most 255 bytes.</summary>
        private static void WriteLzw(BinaryWriter w, byte[] indexes)
        {
            // Codes 0..255 are the pixels, 256 clears the table, 257 ends the data, and new
            // strings start at 258 with 9-bit codes, up to 12 bits.
            const int MinCodeSize = 8, Clear = 256, End = 257, MaxCode = 4095;
            w.Write((byte)MinCodeSize);
            var output = new List<byte>();
            int bitBuffer = 0, bitCount = 0, codeSize = MinCodeSize + 1, next = End + 1;
            void Emit(int code)
            {
                // Codes are packed least significant bit first; at most 7 leftover bits plus a
                // 12-bit code fit in the int.
                bitBuffer |= code << bitCount;
                bitCount += codeSize;
                while (bitCount >= 8)
                {
                    output.Add((byte)bitBuffer);
                    bitBuffer >>= 8;
                    bitCount -= 8;
                }
            }
            var table = new Dictionary<int, int>();
            Emit(Clear);
            int prefix = indexes.Length > 0 ? indexes[0] : 0;
            for (int i = 1; i < indexes.Length; i++)
            {
                // A string is keyed by its code shifted left 8 bits, plus the next byte.
                int key = prefix << 8 | indexes[i];
                if (table.TryGetValue(key, out int code))
                {
                    prefix = code;
                    continue;
                }
                Emit(prefix);
                // Once code 4095 is taken, a Clear is sent and the table and code width start over
                // instead of a new entry being added.
                if (next <= MaxCode)
                {
                    table[key] = next++;
                    if (next > 1 << codeSize && codeSize < 12)
                        codeSize++;
                }
                else
                {
                    Emit(Clear);
                    table.Clear();
                    next = End + 1;
                    codeSize = MinCodeSize + 1;
                }
                prefix = indexes[i];
            }
            Emit(prefix);
            Emit(End);
            // Flushes the last partial byte.
            if (bitCount > 0)
                output.Add((byte)bitBuffer);
            // Splits the data into sub-blocks of at most 255 bytes, each preceded by its length,
            // e.g. 600 bytes go as 255, 255 and 90, followed by the zero-length terminator.
            for (int i = 0; i < output.Count; i += 255)
            {
                int n = Math.Min(255, output.Count - i);
                w.Write((byte)n);
                for (int j = 0; j < n; j++)
                    w.Write(output[i + j]);
            }
            w.Write((byte)0);
        }
    }
}
