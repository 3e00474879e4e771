using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IxbeLia.Gba.Trainer
{
    /// <summary>
    /// A Pokémon ROM of the Game Boy Advance (FireRed, LeafGreen, Emerald), read and written in
    /// place. The overworld pictures and palettes are found by their shape rather than at fixed
    /// addresses, so every language and revision works.
    /// </summary>
    public sealed class FireRedRom
    {
        /// <summary>ROM addresses map the file at 0x08000000.</summary>
        private const int RomBase = 0x08000000;

        public readonly byte[] Data;
        public readonly TrainerGame Game;
        private int _graphicsTable = -1;

        public FireRedRom(byte[] data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Game = TrainerGame.For(data) ?? throw new InvalidDataException("That ROM isn't FireRed, LeafGreen or Emerald.");
        }

        /// <summary>The four letters at 0xAC, e.g. "BPRE"; empty when there are none.</summary>
        public static string GameCode(byte[] data)
        {
            if (data == null || data.Length < 0xB0) return "";
            string code = Encoding.ASCII.GetString(data, 0xAC, 4);
            foreach (char c in code) if (!char.IsLetterOrDigit(c)) return "";
            return code;
        }

        /// <summary>Little-endian 16-bit words, for searching.</summary>
        public static byte[] Pack16(int[] values)
        {
            var bytes = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++) { bytes[i * 2] = (byte)values[i]; bytes[i * 2 + 1] = (byte)(values[i] >> 8); }
            return bytes;
        }

        /// <summary>A colour of the console: five bits of red, green and blue from the bottom up.</summary>
        public static Rgb Bgr555(int value) => new Rgb((value & 31) << 3, (value >> 5 & 31) << 3, (value >> 10 & 31) << 3);

        public static int ToBgr555(Rgb c) => (c.R >> 3 & 31) | (c.G >> 3 & 31) << 5 | (c.B >> 3 & 31) << 10;

        /// <summary>A picture of 8×8 tiles, 4 bits a pixel with the left one in the low half of each byte, as [row, column].</summary>
        public static byte[,] Decode4bpp(byte[] data, int off, int w, int h)
        {
            var pixels = new byte[h, w];
            int tilesAcross = w / 8;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int tile = y / 8 * tilesAcross + x / 8;
                    byte b = data[off + tile * 32 + (y % 8) * 4 + (x % 8) / 2];
                    pixels[y, x] = (byte)((x & 1) == 0 ? b & 15 : b >> 4);
                }
            return pixels;
        }

        public static byte[] Encode4bpp(byte[,] pixels)
        {
            int h = pixels.GetLength(0), w = pixels.GetLength(1), tilesAcross = w / 8;
            var data = new byte[w * h / 2];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int at = (y / 8 * tilesAcross + x / 8) * 32 + (y % 8) * 4 + (x % 8) / 2;
                    data[at] |= (byte)((pixels[y, x] & 15) << ((x & 1) == 0 ? 0 : 4));
                }
            return data;
        }

        /// <summary>Where the bytes next appear from <paramref name="from"/> on, or -1.</summary>
        public int Find(byte[] pattern, int from)
        {
            for (int i = Math.Max(0, from); i <= Data.Length - pattern.Length; i++)
            {
                i = Array.IndexOf(Data, pattern[0], i, Data.Length - pattern.Length + 1 - i);
                if (i < 0) return -1;
                int k = 1;
                while (k < pattern.Length && Data[i + k] == pattern[k]) k++;
                if (k == pattern.Length) return i;
            }
            return -1;
        }

        public int U16(int at) => Data[at] | Data[at + 1] << 8;

        public uint U32(int at) => (uint)(Data[at] | Data[at + 1] << 8 | Data[at + 2] << 16 | Data[at + 3] << 24);

        public void Put32(int at, uint value)
        {
            Data[at] = (byte)value; Data[at + 1] = (byte)(value >> 8); Data[at + 2] = (byte)(value >> 16); Data[at + 3] = (byte)(value >> 24);
        }

        /// <summary>A pointer into the ROM, as a file offset; -1 when it points anywhere else.</summary>
        private int Pointer(int at)
        {
            if (at < 0 || at + 4 > Data.Length) return -1;
            uint p = U32(at);
            if (p >> 24 != 8 && p >> 24 != 9) return -1;
            long offset = p - RomBase;
            return offset < Data.Length ? (int)offset : -1;
        }

        // ---- palettes ---------------------------------------------------------

        /// <summary>
        /// The overworld palettes are a list of {pointer, tag, 0}, the tags all 0x11xx. An entry
        /// counts when a neighbour looks the same, so a lone match elsewhere isn't taken for it.
        /// </summary>
        internal int PaletteAt(int tag)
        {
            byte[] want = Pack16(new[] { tag, 0 });
            bool Entry(int e) => e >= 0 && e + 8 <= Data.Length && Pointer(e) >= 0 && (U16(e + 4) & 0xFF00) == 0x1100 && U16(e + 6) == 0;
            for (int p = Find(want, 4); p >= 0; p = Find(want, p + 2))
            {
                int e = p - 4;
                if (e % 4 != 0 || !Entry(e) || !(Entry(e + 8) || Entry(e - 8))) continue;
                int data = Pointer(e);
                if (data + 32 <= Data.Length) return data;
            }
            return -1;
        }

        /// <summary>The 16 colours of a palette, as the ROM stores them (32 bytes).</summary>
        public byte[] RawPalette(int tag)
        {
            int at = PaletteAt(tag);
            if (at < 0) throw new InvalidDataException("Palette 0x" + tag.ToString("X4") + " wasn't found.");
            var raw = new byte[32];
            Buffer.BlockCopy(Data, at, raw, 0, 32);
            return raw;
        }

        internal Rgb[] Palette(int tag)
        {
            byte[] raw = RawPalette(tag);
            var colors = new Rgb[16];
            for (int i = 0; i < 16; i++) colors[i] = Bgr555(raw[i * 2] | raw[i * 2 + 1] << 8);
            return colors;
        }

        internal void PutPalette(int tag, Rgb[] colors)
        {
            int at = PaletteAt(tag);
            if (at < 0) return;
            for (int i = 0; i < 16; i++)
            {
                int c = ToBgr555(colors[i]);
                Data[at + i * 2] = (byte)c;
                Data[at + i * 2 + 1] = (byte)(c >> 8);
            }
        }

        // ---- the overworld pictures ----------------------------------------------

        /// <summary>
        /// The table of pointers to the overworld objects' descriptions (0x24 bytes each: tile tag
        /// 0xFFFF, palette tag, reflection palette tag, frame bytes, width, height, ..., the frame
        /// list at 0x1C). Its first entry is the male player walking, 16×32 in the player's palette.
        /// </summary>
        private int GraphicsTable()
        {
            if (_graphicsTable >= 0) return _graphicsTable;
            bool Info(int at) { int s = Pointer(at); return s >= 0 && s + 0x24 <= Data.Length && U16(s) == 0xFFFF; }
            byte[] signature = Pack16(new[] { 0xFFFF, Game.PaletteTags[0].Male });
            for (int s = Find(signature, 0); s >= 0; s = Find(signature, s + 2))
            {
                if (s % 4 != 0 || s + 0x24 > Data.Length || U16(s + 6) != 0x100 || U16(s + 8) != 16 || U16(s + 10) != 32) continue;
                byte[] pointer = BitConverter.GetBytes((uint)(s + RomBase));
                for (int p = Find(pointer, 0); p >= 0; p = Find(pointer, p + 1))
                {
                    if (p % 4 != 0 || Info(p - 4)) continue;
                    int run = 0;
                    while (run < 16 && Info(p + run * 4)) run++;
                    if (run == 16) return _graphicsTable = p;
                }
            }
            throw new InvalidDataException("The overworld pictures weren't found in this ROM.");
        }

        /// <summary>The description of an overworld object, as a file offset.</summary>
        internal int GraphicsInfo(int picId) => Pointer(GraphicsTable() + picId * 4);

        /// <summary>The first <paramref name="count"/> frames of an object: where each is, and its size.</summary>
        public IEnumerable<Tuple<int, int, int>> Frames(int picId, int count)
        {
            int info = GraphicsInfo(picId);
            int w = U16(info + 8), h = U16(info + 10);
            int images = Pointer(info + 0x1C);
            if (images < 0) throw new InvalidDataException("Object " + picId + " has no frames.");
            for (int i = 0; i < count; i++)
            {
                int at = Pointer(images + i * 8);
                if (at < 0 || at + w * h / 2 > Data.Length) yield break;
                yield return Tuple.Create(at, w, h);
            }
        }

        public byte[,] ReadFrame(int off, int w, int h) => Decode4bpp(Data, off, w, h);
    }
}
