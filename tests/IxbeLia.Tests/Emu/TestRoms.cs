using System;
using System.Text;

namespace IxbeLia.Tests.Emu
{
    /// <summary>Homebrew test programs, made byte by byte: nothing here comes from a commercial game.</summary>
    static class TestRoms
    {
        static void Put32(byte[] rom, int at, uint value) => BitConverter.GetBytes(value).CopyTo(rom, at);

        static void Code(byte[] rom, int at, params uint[] words)
        {
            for (int i = 0; i < words.Length; i++) Put32(rom, at + i * 4, words[i]);
        }

        /// <summary>
        /// A Game Boy Advance program: it starts a 440 Hz square wave on sound channel 1, paints the
        /// screen red in mode 3 and waits.
        /// </summary>
        public static byte[] Gba(string code = "AIXE")
        {
            var rom = new byte[0x8000];
            Put32(rom, 0, 0xEA00002E);                              // b 0xC0
            Encoding.ASCII.GetBytes("IXBELIA TEST").CopyTo(rom, 0xA0);
            Encoding.ASCII.GetBytes(code).CopyTo(rom, 0xAC);
            Encoding.ASCII.GetBytes("01").CopyTo(rom, 0xB0);
            rom[0xB2] = 0x96;
            int sum = 0;
            for (int i = 0xA0; i < 0xBD; i++) sum += rom[i];
            rom[0xBD] = (byte)(-(sum + 0x19));
            Code(rom, 0xC0,
                0xE3A00301,             // mov r0, #0x04000000
                0xE3A01080, 0xE1C018B4, // SOUNDCNT_X = 0x80: sound on
                0xE3A01077, 0xE3811CFF, 0xE1C018B0, // SOUNDCNT_L = 0xFF77: full volume, every channel both sides
                0xE3A01002, 0xE1C018B2, // SOUNDCNT_H = 2: square channels at full
                0xE3A01080, 0xE3811CF0, 0xE1C016B2, // SOUND1CNT_H = 0xF080: volume 15, half duty
                0xE3A010D6, 0xE3811C06, 0xE3811C80, 0xE1C016B4, // SOUND1CNT_X = 0x86D6: start at 440 Hz
                0xE3A01003, 0xE3811C04, 0xE1C010B0, // DISPCNT = 0x403: mode 3, background 2
                0xE3A02406,             // mov r2, #0x06000000
                0xE3A0301F,             // mov r3, #0x1F (red)
                0xE3A04C96,             // mov r4, #240*160
                0xE0C230B2,             // loop: strh r3, [r2], #2
                0xE2544001,             // subs r4, r4, #1
                0x1AFFFFFC,             // bne loop
                0xEAFFFFFE);            // b .
            return rom;
        }

        /// <summary>A Nintendo DS program whose two processors wait, with a banner titled "IxbeLia test".</summary>
        public static byte[] Nds()
        {
            var rom = new byte[0x20000];
            Encoding.ASCII.GetBytes("IXBELIA TEST").CopyTo(rom, 0);
            Encoding.ASCII.GetBytes("AIXE01").CopyTo(rom, 0x0C);
            Put32(rom, 0x20, 0x1000); Put32(rom, 0x24, 0x02000000); Put32(rom, 0x28, 0x02000000); Put32(rom, 0x2C, 0x100);
            Put32(rom, 0x30, 0x1100); Put32(rom, 0x34, 0x02380000); Put32(rom, 0x38, 0x02380000); Put32(rom, 0x3C, 0x100);
            Put32(rom, 0x68, 0x2000);
            Put32(rom, 0x80, (uint)rom.Length); Put32(rom, 0x84, 0x4000);
            Code(rom, 0x1000, 0xEAFFFFFE);
            Code(rom, 0x1100, 0xEAFFFFFE);
            rom[0x2000] = 1;
            for (int i = 0; i < 6; i++) Encoding.Unicode.GetBytes("IxbeLia test\nHomebrew").CopyTo(rom, 0x2240 + i * 256);
            BitConverter.GetBytes(Crc16(rom, 0, 0x15E)).CopyTo(rom, 0x15E);
            return rom;
        }

        const int Base = 0x08000000;

        /// <summary>
        /// A 16 MB image shaped as FireRed is where the trainer builder reads: the overworld objects'
        /// table with the player's walking, riding, surfing... frames (plain drawn figures), the
        /// object palettes, the battle back pictures and the trainer card pictures with their
        /// palettes, and free space at the end. Everything else is 0xFF.
        /// </summary>
        public static byte[] FireRedShaped()
        {
            var rom = new byte[0x1000000];
            for (int i = 0; i < rom.Length; i++) rom[i] = 0xFF;
            Put32(rom, 0, 0xEA00002E);
            Encoding.ASCII.GetBytes("IXBELIA TESTBPRE01").CopyTo(rom, 0xA0);
            rom[0xB2] = 0x96;
            int data = 0x200000;
            int Blob(byte[] bytes) { int at = data; bytes.CopyTo(rom, at); data = (data + bytes.Length + 3) & ~3; return at; }

            // Objects 0..19: the player's looks (male 0,1,2,3,4,6; female 7..11,13) have 20 frames each.
            var table = new uint[20];
            for (int id = 0; id < 20; id++)
            {
                int look = id < 7 ? id : id - 7;
                bool wide = look == 1 || look == 4 || look == 6;
                int w = wide ? 32 : 16, h = 32;
                var images = new byte[20 * 8];
                for (int f = 0; f < 20; f++)
                {
                    int frame = Blob(Encode4bpp(Figure(w, h, f % 3, f)));
                    Put32(images, f * 8, (uint)(frame + Base));
                    BitConverter.GetBytes((ushort)(w * h / 2)).CopyTo(images, f * 8 + 4);
                    images[f * 8 + 6] = images[f * 8 + 7] = 0;
                }
                int list = Blob(images);
                var info = new byte[0x24];
                BitConverter.GetBytes((ushort)0xFFFF).CopyTo(info, 0);
                BitConverter.GetBytes((ushort)0x1100).CopyTo(info, 2);
                BitConverter.GetBytes((ushort)0x1101).CopyTo(info, 4);
                BitConverter.GetBytes((ushort)(w * h / 2)).CopyTo(info, 6);
                BitConverter.GetBytes((ushort)w).CopyTo(info, 8);
                BitConverter.GetBytes((ushort)h).CopyTo(info, 10);
                Put32(info, 0x10, 0); Put32(info, 0x14, 0); Put32(info, 0x18, 0);
                Put32(info, 0x1C, (uint)(list + Base)); Put32(info, 0x20, 0);
                table[id] = (uint)(Blob(info) + Base);
            }
            int tableAt = data;
            foreach (uint p in table) Blob(BitConverter.GetBytes(p));

            // The object palettes: the player's, its reflection, and one more, then the end mark.
            int[] palettes = { 0x1100, 0x1101, 0x1102 };
            var entries = new byte[(palettes.Length + 1) * 8];
            for (int i = 0; i < palettes.Length; i++)
            {
                Put32(entries, i * 8, (uint)(Blob(Palette(i)) + Base));
                BitConverter.GetBytes((ushort)palettes[i]).CopyTo(entries, i * 8 + 4);
                entries[i * 8 + 6] = entries[i * 8 + 7] = 0;
            }
            BitConverter.GetBytes((ushort)0x11FF).CopyTo(entries, palettes.Length * 8 + 4);
            Blob(entries);

            // Battle backs: six pictures of five 64x64 frames, uncompressed, then their palettes.
            int back = Blob(Join(5, f => Encode4bpp(Picture(41, 30, 12, f))));
            int backPal = Blob(Lz77(Palette(0)));
            var backTable = new byte[6 * 8 + 6 * 8];
            for (int i = 0; i < 6; i++)
            {
                Put32(backTable, i * 8, (uint)(back + Base));
                BitConverter.GetBytes((ushort)0x2800).CopyTo(backTable, i * 8 + 4);
                BitConverter.GetBytes((ushort)i).CopyTo(backTable, i * 8 + 6);
                Put32(backTable, 48 + i * 8, (uint)(backPal + Base));
                BitConverter.GetBytes((ushort)i).CopyTo(backTable, 48 + i * 8 + 4);
                backTable[48 + i * 8 + 6] = backTable[48 + i * 8 + 7] = 0;
            }
            Blob(backTable);

            // Trainer cards: 148 compressed 64x64 pictures, then their palettes.
            int front = Blob(Lz77(Encode4bpp(Picture(32, 18, 9, 0))));
            int frontPal = Blob(Lz77(Palette(0)));
            var frontTable = new byte[148 * 16];
            for (int i = 0; i < 148; i++)
            {
                Put32(frontTable, i * 8, (uint)(front + Base));
                BitConverter.GetBytes((ushort)0x800).CopyTo(frontTable, i * 8 + 4);
                BitConverter.GetBytes((ushort)i).CopyTo(frontTable, i * 8 + 6);
                Put32(frontTable, 148 * 8 + i * 8, (uint)(frontPal + Base));
                BitConverter.GetBytes((ushort)i).CopyTo(frontTable, 148 * 8 + i * 8 + 4);
                frontTable[148 * 8 + i * 8 + 6] = frontTable[148 * 8 + i * 8 + 7] = 0;
            }
            Blob(frontTable);
            return rom;
        }

        static byte[] Join(int count, Func<int, byte[]> part)
        {
            var all = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < count; i++) all.AddRange(part(i));
            return all.ToArray();
        }

        /// <summary>A figure: a round head (hat 1, skin 2..4) over a body (shirt 11, 12, trousers 7, shoes 6), outlined in 15.</summary>
        static byte[,] Figure(int w, int h, int view, int step)
        {
            var p = new byte[h, w];
            int cx = w / 2;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double dx = x + 0.5 - cx, dy = y + 0.5 - 13;
                    double r = Math.Sqrt(dx * dx + dy * dy);
                    if (r < 6) p[y, x] = (byte)(view == 1 || dy < -1 || (view == 2 && dx > 0) ? 1 : dy > 3 ? 4 : dx < -2 ? 2 : 3);
                    else if (r < 7) p[y, x] = 15;
                    else if (y >= 20 && Math.Abs(x + 0.5 - cx) < 5)
                        p[y, x] = (byte)(Math.Abs(x + 0.5 - cx) > 4 ? 15 : y < 25 ? (x < cx ? 11 : 12) : y < 29 ? 7 : (x + step) % 4 == 0 ? 15 : 6);
                }
            return p;
        }

        /// <summary>A 64x64 battle picture: a head centred on (cx, cy) over shoulders.</summary>
        static byte[,] Picture(int cx, int cy, int radius, int frame)
        {
            var p = new byte[64, 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    double r = Math.Sqrt(Math.Pow(x + 0.5 - cx, 2) + Math.Pow(y + 0.5 - cy - frame, 2));
                    if (r < radius) p[y, x] = (byte)(y < cy ? 1 : 3);
                    else if (r < radius + 1) p[y, x] = 15;
                    else if (y > cy + radius && Math.Abs(x - cx) < 18) p[y, x] = (byte)(y % 2 == 0 ? 11 : 12);
                }
            return p;
        }

        /// <summary>Sixteen colours of the console, a different set for each number.</summary>
        static byte[] Palette(int n)
        {
            var raw = new byte[32];
            for (int i = 0; i < 16; i++)
            {
                int c = i == 15 ? 5 | 5 << 5 | 5 << 10 : (i * 2 + n) & 31 | (31 - i * 2) << 5 | (i + n * 3) % 32 << 10;
                BitConverter.GetBytes((ushort)c).CopyTo(raw, i * 2);
            }
            return raw;
        }

        static byte[] Encode4bpp(byte[,] pixels)
        {
            int h = pixels.GetLength(0), w = pixels.GetLength(1);
            var data = new byte[w * h / 2];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    data[(y / 8 * (w / 8) + x / 8) * 32 + y % 8 * 4 + x % 8 / 2] |= (byte)(pixels[y, x] << (x % 2 * 4));
            return data;
        }

        /// <summary>The BIOS's LZ77 with every byte a literal: what the console unpacks, not how small it gets.</summary>
        static byte[] Lz77(byte[] raw)
        {
            var packed = new System.Collections.Generic.List<byte> { 0x10, (byte)raw.Length, (byte)(raw.Length >> 8), (byte)(raw.Length >> 16) };
            for (int i = 0; i < raw.Length; i++)
            {
                if (i % 8 == 0) packed.Add(0);
                packed.Add(raw[i]);
            }
            while (packed.Count % 4 != 0) packed.Add(0);
            return packed.ToArray();
        }

        /// <summary>
        /// A PSP disc image as far as a game list reads one: an ISO 9660 volume whose PSP_GAME folder
        /// holds PARAM.SFO (the title and disc id) and ICON0.PNG.
        /// </summary>
        public static byte[] PspIso(string title, string discId)
        {
            var iso = new byte[24 * 2048];
            iso[16 * 2048] = 1;
            Encoding.ASCII.GetBytes("CD001").CopyTo(iso, 16 * 2048 + 1);
            Record(iso, 16 * 2048 + 156, 20, 2048, "\0", true);
            int at = 20 * 2048;
            at += Record(iso, at, 20, 2048, "\0", true);
            at += Record(iso, at, 20, 2048, "\u0001", true);
            Record(iso, at, 21, 2048, "PSP_GAME", true);
            byte[] sfo = Sfo(("DISC_ID", discId), ("TITLE", title));
            at = 21 * 2048;
            at += Record(iso, at, 21, 2048, "\0", true);
            at += Record(iso, at, 20, 2048, "\u0001", true);
            at += Record(iso, at, 22, sfo.Length, "PARAM.SFO;1", false);
            Record(iso, at, 23, Png.Length, "ICON0.PNG;1", false);
            sfo.CopyTo(iso, 22 * 2048);
            Png.CopyTo(iso, 23 * 2048);
            return iso;
        }

        /// <summary>A directory record: its length, where the entry's data lies and how long it is, and its name.</summary>
        static int Record(byte[] disc, int at, int sector, int size, string name, bool folder)
        {
            int length = 33 + name.Length + (name.Length % 2 == 0 ? 1 : 0);
            disc[at] = (byte)length;
            Put32(disc, at + 2, (uint)sector);
            Put32(disc, at + 10, (uint)size);
            disc[at + 25] = (byte)(folder ? 2 : 0);
            disc[at + 32] = (byte)name.Length;
            Encoding.ASCII.GetBytes(name).CopyTo(disc, at + 33);
            return length;
        }

        /// <summary>A PARAM.SFO with text entries.</summary>
        static byte[] Sfo(params (string Key, string Value)[] entries)
        {
            var keys = new System.Collections.Generic.List<byte>();
            var values = new System.Collections.Generic.List<byte>();
            var records = new byte[entries.Length * 16];
            for (int i = 0; i < entries.Length; i++)
            {
                byte[] value = Encoding.UTF8.GetBytes(entries[i].Value + "\0");
                BitConverter.GetBytes((ushort)keys.Count).CopyTo(records, i * 16);
                BitConverter.GetBytes((ushort)0x0204).CopyTo(records, i * 16 + 2);
                BitConverter.GetBytes(value.Length).CopyTo(records, i * 16 + 4);
                BitConverter.GetBytes(value.Length).CopyTo(records, i * 16 + 8);
                BitConverter.GetBytes(values.Count).CopyTo(records, i * 16 + 12);
                keys.AddRange(Encoding.ASCII.GetBytes(entries[i].Key + "\0"));
                values.AddRange(value);
            }
            int keysAt = 20 + records.Length, valuesAt = keysAt + keys.Count;
            var sfo = new byte[valuesAt + values.Count];
            Encoding.ASCII.GetBytes("\0PSF").CopyTo(sfo, 0);
            BitConverter.GetBytes(0x0101).CopyTo(sfo, 4);
            BitConverter.GetBytes(keysAt).CopyTo(sfo, 8);
            BitConverter.GetBytes(valuesAt).CopyTo(sfo, 12);
            BitConverter.GetBytes(entries.Length).CopyTo(sfo, 16);
            records.CopyTo(sfo, 20);
            keys.CopyTo(sfo, keysAt);
            values.CopyTo(sfo, valuesAt);
            return sfo;
        }

        /// <summary>A one-pixel PNG.</summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        static ushort Crc16(byte[] data, int from, int count)
        {
            int crc = 0xFFFF;
            for (int i = from; i < from + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }
    }
}
