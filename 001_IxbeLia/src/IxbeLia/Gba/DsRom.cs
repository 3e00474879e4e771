using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace IxbeLia.Gba
{
    /// <summary>
    /// What a Nintendo DS cartridge says about itself: its 512-byte header (title, game code, the
    /// header's own checksum) and the banner with its 32×32 icon and its titles.
    /// </summary>
    public static class DsRom
    {
        /// <summary>The banner of a game: the icon as 1024 colours, row by row, and the English title.</summary>
        public sealed class BannerInfo
        {
            public Color[] Icon;
            public string Title;
        }

        /// <summary>
        /// A DS header carries a CRC-16 of its first 0x15E bytes at 0x15E; a Game Boy Advance ROM
        /// has its own code there, so the check tells the two apart.
        /// </summary>
        public static bool IsDs(byte[] head)
        {
            if (head == null || head.Length < 0x160) return false;
            return Crc16(head, 0, 0x15E) == BitConverter.ToUInt16(head, 0x15E);
        }

        public static bool IsDsFile(string name)
        {
            string ext = Path.GetExtension(name ?? "").ToLowerInvariant();
            return ext == ".nds" || ext == ".srl";
        }

        /// <summary>The four letters at 0x0C, e.g. "ADAE"; empty when they aren't letters or digits.</summary>
        public static string Code(byte[] head)
        {
            if (head == null || head.Length < 0x10) return "";
            string code = Encoding.ASCII.GetString(head, 0x0C, 4);
            foreach (char c in code) if (!char.IsLetterOrDigit(c)) return "";
            return code;
        }

        /// <summary>The twelve characters at the top of the header.</summary>
        public static string HeaderTitle(byte[] head)
        {
            if (head == null || head.Length < 12) return "";
            string title = Encoding.ASCII.GetString(head, 0, 12).TrimEnd('\0', ' ');
            return title.Length > 0 ? title : "a DS game";
        }

        /// <summary>The banner's English title, else the header's, else the file's name.</summary>
        public static string Title(string path, byte[] head)
        {
            string banner = Banner(path)?.Title;
            if (!string.IsNullOrWhiteSpace(banner)) return banner;
            string header = head != null && head.Length >= 12 ? Encoding.ASCII.GetString(head, 0, 12).TrimEnd('\0', ' ') : "";
            return header.Length > 0 ? header : Path.GetFileNameWithoutExtension(path ?? "");
        }

        /// <summary>What a game's saves are kept under: its code and its header's checksum, so two dumps of one game differ.</summary>
        public static string Key(byte[] head)
        {
            string code = Code(head);
            return (code.Length == 4 ? code : "NDS") + "-" + BitConverter.ToUInt16(head, 0x15E).ToString("x4");
        }

        /// <summary>The banner, found through the offset at 0x68; null when the file has none or can't be read.</summary>
        public static BannerInfo Banner(string path)
        {
            try
            {
                using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var head = new byte[0x6C];
                    if (f.Read(head, 0, head.Length) < head.Length) return null;
                    long at = BitConverter.ToUInt32(head, 0x68);
                    // Version 1 banners are 0x840 bytes: icon at 0x20, palette at 0x220, six titles from 0x240.
                    if (at == 0 || at + 0x840 > f.Length) return null;
                    var banner = new byte[0x840];
                    f.Position = at;
                    if (f.Read(banner, 0, banner.Length) < banner.Length) return null;
                    var palette = new Color[16];
                    for (int i = 1; i < 16; i++)
                    {
                        int c = BitConverter.ToUInt16(banner, 0x220 + i * 2);
                        palette[i] = new Color((c & 31) << 3, (c >> 5 & 31) << 3, (c >> 10 & 31) << 3);
                    }
                    // Index 0 stays transparent. The icon is 4x4 tiles of 8x8, 4 bits a pixel, low nibble first.
                    var icon = new Color[32 * 32];
                    for (int tile = 0; tile < 16; tile++)
                        for (int y = 0; y < 8; y++)
                            for (int x = 0; x < 8; x++)
                            {
                                byte b = banner[0x20 + tile * 32 + y * 4 + x / 2];
                                int index = (x & 1) == 0 ? b & 15 : b >> 4;
                                icon[(tile / 4 * 8 + y) * 32 + tile % 4 * 8 + x] = palette[index];
                            }
                    // The English title is the second of six 256-byte UTF-16 titles; its first line is the name.
                    string title = Encoding.Unicode.GetString(banner, 0x340, 256).Split('\0')[0];
                    return new BannerInfo { Icon = icon, Title = title.Split('\n')[0].Trim() };
                }
            }
            catch { return null; }
        }

        /// <summary>The CRC-16 the DS uses (polynomial 0xA001, reflected, starting at 0xFFFF).</summary>
        internal static ushort Crc16(byte[] data, int from, int count)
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
