using System;
using System.IO;
using System.Text;
using Ionic.Zlib;

namespace IxbeLia.Psp {
    /// <summary>The kinds of PSP game file; None is one that isn't.</summary>
    public enum PspFormat { None, Iso, Cso, Chd, Pbp, Elf }

    /// <summary>What a game file is: which kind of disc or file, and what it says about itself.</summary>
    public sealed class PspInfo {
        /// <summary>Found in PARAM.SFO, or made from the file's name when there is none.</summary>
        public string Title = "";
        public string DiscId = "";
        public PspFormat Format;

        /// <summary>ICON0.PNG, as the file holds it.</summary>
        public byte[] Icon;
        public byte[] Background;
    }

    /// <summary>
    /// Recognises PSP game files and reads their title, disc id and pictures, from a raw disc image,
    /// a compressed CSO image or a PBP.
    /// 
    /// A CSO is read block by block, each block inflated when it is needed rather than the whole
    /// image being expanded.
    /// </summary>
    public static class PspRom {
        public static readonly string[] Extensions = { ".iso", ".cso", ".chd", ".pbp", ".elf", ".prx" };

        public static bool IsGameFile(string name) {
            string ext = Path.GetExtension(name ?? "").ToLowerInvariant();
            return Array.IndexOf(Extensions, ext) >= 0;
        }

        public static bool IsArchive(string name) {
            string ext = Path.GetExtension(name ?? "").ToLowerInvariant();
            return ext == ".zip" || ext == ".7z";
        }

        /// <summary>Says which it is without needing to read everything, and gives a reason when what
        /// is there is one it can say will not run rather than one it does not understand.</summary>
        public static PspFormat Identify(string path, out string why) {
            why = null;
            try {
                using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    // 32784 bytes reach past 32773, the last byte the raw image check reads.
                    // Sector 16 of 2048 bytes starts at 32768.
                    var head = new byte[32784];
                    int n = Fill(f, head);
                    if (n >= 4) {
                        // Tag compares only the first bytes, so each test needs n at least the
                        // tag's length: 4 here, 8 for the test further down.
                        if (Tag(head, "CISO")) return PspFormat.Cso;
                        if (Tag(head, "ZISO")) { why = "ZSO images don't run: use the .iso or .cso of the game."; return PspFormat.None; }
                        // A PBP is refused when its data turns out to be PlayStation 1's.
                        if (head[0] == 0 && head[1] == 80 && head[2] == 66 && head[3] == 80) {
                            if (IsPs1Classic(f, head)) {
                                why = "That's a PlayStation 1 game: the PSP emulator only plays PSP games.";
                                return PspFormat.None;
                            }
                            return PspFormat.Pbp;
                        }
                        if (head[0] == 0x7F && head[1] == 0x45 && head[2] == 0x4C && head[3] == 0x46
                            || Tag(head, "~PSP")) return PspFormat.Elf;
                    }
                    if (n >= 8 && Tag(head, "MComprHD")) return PspFormat.Chd;
                    // A raw image is recognised the same way everything that reads one recognises it: by
                    // the identifier at 32769, where nothing else a disc begins with would have it.
                    if (n >= 32774 && head[32769] == 67 && head[32770] == 68 && head[32771] == 48
                        && head[32772] == 48 && head[32773] == 49) return PspFormat.Iso;
                }
            } catch (Exception ex) { why = "Couldn't read it: " + ex.Message; }
            // Any read failure gives None, with the exception's message as the reason.
            return PspFormat.None;
        }

        /// <summary>
        /// Bytes are compared against chars, so tags must be ASCII, and data must be at least as
        /// long as the tag.
        /// </summary>
        private static bool Tag(byte[] data, string tag) {
            for (int i = 0; i < tag.Length; i++) if (data[i] != tag[i]) return false;
            return true;
        }

        /// <summary>
        /// Reads until the buffer is full or the stream ends and returns how much it got, so after
        /// a short file the rest of the buffer stays zero.
        /// </summary>
        private static int Fill(Stream s, byte[] into) {
            int n = 0;
            while (n < into.Length) {
                int got = s.Read(into, n, into.Length - n);
                if (got <= 0) break;
                n += got;
            }
            return n;
        }

        /// <summary>A PBP whose data is PlayStation 1's, which is how a PS1 game finds its way into
        /// the PSP emulator's list. The PBP is only the header and titles; where the data begins says
        /// which system it is.</summary>
        private static bool IsPs1Classic(Stream s, byte[] head) {
            try {
                // The offset at 36 is the eighth of the PBP's part offsets, where the data begins.
                // Anything unreadable counts as not PS1.
                long at = BitConverter.ToUInt32(head, 36);
                if (at <= 0 || at + 10 > s.Length) return false;
                s.Position = at;
                var sig = new byte[10];
                Fill(s, sig);
                // Ten bytes is the length of the longer signature.
                string id = Encoding.ASCII.GetString(sig);
                return id.StartsWith("PSISOIMG") || id.StartsWith("PSTITLEIMG");
            } catch { return false; }
        }

        public static PspInfo Read(string path) {
            // The reason Identify gives is not wanted here. After any failure below the title
            // comes from the file name, and CHD and ELF files only ever get that.
            var result = new PspInfo { Format = Identify(path, out _) };
            try {
                if (result.Format == PspFormat.Iso || result.Format == PspFormat.Cso) {
                    using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (Disc disc = result.Format == PspFormat.Cso ? (Disc)new CsoDisc(f) : new Disc(f)) {
                        ReadSfo(result, disc.File("PSP_GAME/PARAM.SFO"));
                        result.Icon = disc.File("PSP_GAME/ICON0.PNG");
                        result.Background = disc.File("PSP_GAME/PIC1.PNG");
                    }
                } else if (result.Format == PspFormat.Pbp) ReadPbp(path, result);
            } catch { }
            if (result.Title.Length == 0) result.Title = FileTitle(path);
            return result;
        }

        /// <summary>What to show for a game whose file says nothing: its name, without the release
        /// group's tags and without underscores standing in for spaces. A PBP's file is always
        /// "EBOOT", so it gets its folder's name instead.</summary>
        public static string FileTitle(string path) {
            // "Some_Game (EU)" becomes "Some Game".
            string name = Path.GetFileNameWithoutExtension(path ?? "");
            if (string.Equals(name, "EBOOT", StringComparison.OrdinalIgnoreCase))
                name = Path.GetFileName(Path.GetDirectoryName(path) ?? "") ?? name;
            int tag = name.IndexOfAny(new[] { '(', '[' });
            // Cut only when the bracket sits at index 3 or later, so a name that begins with one
            // is kept whole.
            if (tag > 2) name = name.Substring(0, tag);
            return name.Replace('_', ' ').Trim();
        }

        private static long SizeOf(string path) {
            try { return new System.IO.FileInfo(path).Length; } catch { return 0; }
        }

        private static void ReadPbp(string path, PspInfo info) {
            using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                // The header holds eight part offsets from byte 8. Part 0 is PARAM.SFO, 1 the icon
                // and 4 the background.
                var head = new byte[40];
                if (Fill(s, head) < 40) return;
                var at = new long[8];
                for (int i = 0; i < 8; i++) at[i] = BitConverter.ToUInt32(head, 8 + i * 4);
                byte[] Part(int i) {
                    long from = at[i];
                    // Each part ends where the next begins, and the last at the end of the file. A
                    // part out of order, past the end or over 8 MiB gives null.
                    long to = i + 1 < 8 ? at[i + 1] : s.Length;
                    long n = to - from;
                    if (from <= 0 || n <= 0 || n > 8 * 1024 * 1024 || to > s.Length) return null;
                    var data = new byte[n];
                    s.Position = from;
                    return Fill(s, data) == n ? data : null;
                }
                ReadSfo(info, Part(0));
                info.Icon = Part(1);
                info.Background = Part(4);
            }
        }

        /// <summary>PARAM.SFO: the title and disc id, found by the records' keys rather than by where a
        /// particular title would put each one.</summary>
        private static void ReadSfo(PspInfo info, byte[] sfo) {
            // Byte 0 is not checked. The key table offset is at 8, the value table at 12 and the
            // record count at 16; sixteen-byte records follow from 20.
            if (sfo == null || sfo.Length < 20 || sfo[1] != 'P' || sfo[2] != 'S' || sfo[3] != 'F') return;
            int keysAt = BitConverter.ToInt32(sfo, 8), valuesAt = BitConverter.ToInt32(sfo, 12);
            int count = BitConverter.ToInt32(sfo, 16);
            for (int i = 0; i < count; i++) {
                int record = 20 + i * 16;
                // A record past the end stops the reading, while a bad offset only skips that
                // record.
                if (record + 16 > sfo.Length) return;
                // Within a record: key offset at 0, value length at 4, value offset at 12.
                int key = keysAt + BitConverter.ToUInt16(sfo, record);
                int length = BitConverter.ToInt32(sfo, record + 4);
                int value = valuesAt + BitConverter.ToInt32(sfo, record + 12);
                if (key >= sfo.Length || value < 0 || length < 0 || value + length > sfo.Length) continue;
                int end = Array.IndexOf(sfo, (byte)0, key);
                string name = Encoding.ASCII.GetString(sfo, key, (end < 0 ? sfo.Length : end) - key);
                if (name != "TITLE" && name != "DISC_ID") continue;
                // The value is taken up to its first NUL. A later record with the same key
                // overwrites an earlier one.
                string text = Encoding.UTF8.GetString(sfo, value, length).Split('\0')[0];
                if (name == "TITLE") info.Title = Clean(text); else info.DiscId = text.Trim();
            }
        }

        /// <summary>The title on one line, without trademark signs or control characters.</summary>
        private static string Clean(string title) {
            var result = new System.Text.StringBuilder();
            foreach (char c in title) {
                if (c == '\n' || c == '\r') result.Append(' ');
                else if (c == '®' || c == '™' || c == '©' || char.IsControl(c)) continue;
                else result.Append(c);
            }
            return result.ToString().Replace("  ", " ").Trim();
        }

        // ---------------------------------------------------------------- A disc, however it is stored.

        private class Disc : IDisposable {
            protected const int Sector = 2048;
            protected readonly Stream Source;

            public Disc(Stream source) { Source = source; }
            /// <summary>
            /// Does nothing: the stream belongs to the caller.
            /// </summary>
            public void Dispose() { }

            /// <summary>
            /// A read past the end leaves the rest of the buffer zero.
            /// </summary>
            protected virtual byte[] Sectors(long first, int count) {
                var data = new byte[count * Sector];
                Source.Position = first * Sector;
                Fill(Source, data);
                return data;
            }

            /// <summary>The bytes of a file on the disc, however little of them are needed.</summary>
            public byte[] File(string path) {
                // Bytes 158 and 166 of sector 16 give the extent and size of the root directory,
                // where the walk starts.
                long extent = BitConverter.ToUInt32(Sectors(16, 1), 158);
                long size = BitConverter.ToUInt32(Sectors(16, 1), 166);
                // Each part of the path is looked up in the directory found for the part before
                // it.
                foreach (string part in path.Split('/')) if (!Find(extent, size, part, out extent, out size)) return null;
                // Files over 8 MiB are refused.
                if (size <= 0 || size > 8 * 1024 * 1024) return null;
                // Whole sectors are read, then trimmed: 5000 bytes take 3 sectors, 6144 bytes, cut
                // back to 5000.
                var data = Sectors(extent, (int)((size + Sector - 1) / Sector));
                Array.Resize(ref data, (int)size);
                return data;
            }

            private bool Find(long extent, long size, string name, out long fileExtent, out long fileSize) {
                fileExtent = fileSize = 0;
                // Directories over 4 MiB are refused.
                if (size <= 0 || size > 4 * 1024 * 1024) return false;
                var data = Sectors(extent, (int)((size + Sector - 1) / Sector));
                int at = 0;
                while (at + 34 <= size) {
                    int length = data[at];
                    // Records do not cross sectors. A zero length means the rest of this sector is
                    // padding, so at jumps to the next sector: 2100 becomes 4096.
                    if (length == 0) { at = (at / Sector + 1) * Sector; continue; }
                    // The name's length is at +32 and the name itself at +33.
                    int nameLength = data[at + 32];
                    if (at + 33 + nameLength <= data.Length) {
                        string file = Encoding.ASCII.GetString(data, at + 33, nameLength);
                        int semicolon = file.IndexOf(';');
                        // Everything from ';' on is dropped before comparing, and case is ignored.
                        if (semicolon >= 0) file = file.Substring(0, semicolon);
                        if (string.Equals(file, name, StringComparison.OrdinalIgnoreCase)) {
                            // The extent is at +2 and the size at +10.
                            fileExtent = BitConverter.ToUInt32(data, at + 2);
                            fileSize = BitConverter.ToUInt32(data, at + 10);
                            return true;
                        }
                    }
                    at += length;
                }
                return false;
            }
        }

        private sealed class CsoDisc : Disc {
            private readonly uint[] _index;
            private readonly int _align;
            private readonly int _block;

            public CsoDisc(Stream source) : base(source) {
                var header = new byte[24];
                Source.Position = 0;
                Fill(Source, header);
                // The total size is at 8, the block size at 16 and the alignment shift at byte 21.
                long total = BitConverter.ToInt64(header, 8);
                _block = BitConverter.ToInt32(header, 16);
                _align = header[21];
                // Block size must be between 2048 and 1 MiB and the total at most 16 GiB; anything
                // else is refused.
                if (_block < Sector || _block > 1024 * 1024 || total <= 0 || total > (long)16 * 1024 * 1024 * 1024) throw new InvalidDataException("Not a CSO");
                // There is one index entry more than there are blocks, since each block ends where
                // the next entry begins. 1,000,000 bytes in 2048-byte blocks: 489 blocks, 490
                // entries, 1960 bytes.
                int blocks = (int)((total + _block - 1) / _block);
                var table = new byte[(blocks + 1) * 4];
                // The index follows the 24-byte header directly.
                Fill(Source, table);
                _index = new uint[blocks + 1];
                Buffer.BlockCopy(table, 0, _index, 0, table.Length);
            }

            protected override byte[] Sectors(long first, int count) {
                var result = new byte[count * Sector];
                long position = first * Sector;
                int filled = 0;
                while (filled < result.Length) {
                    long block = position / _block;
                    // Stops at the last block, and the rest of the result stays zero.
                    if (block + 1 >= _index.Length) break;
                    byte[] data = Block((int)block);
                    int skip = (int)(position % _block), take = Math.Min(result.Length - filled, Math.Min(data.Length, _block) - skip);
                    if (take <= 0) break;
                    Buffer.BlockCopy(data, skip, result, filled, take);
                    filled += take;
                    position += take;
                }
                return result;
            }

            private byte[] Block(int i) {
                // Top bit set means stored as is. The other 31 bits, shifted left by _align, give
                // the file offset: 0x100 with align 2 is 1024.
                bool plain = (_index[i] & 0x80000000) != 0;
                long at = (long)(_index[i] & 0x7FFFFFFF) << _align, to = (long)(_index[i + 1] & 0x7FFFFFFF) << _align;
                var data = new byte[Math.Max(0, to - at)];
                Source.Position = at;
                Fill(Source, data);
                if (plain) return data;
                var result = new byte[_block];
                // Otherwise the block is raw deflate, inflated to one whole block.
                using (var inflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress)) Fill(inflate, result);
                return result;
            }
        }
    }
}
