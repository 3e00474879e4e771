/*
 * Rewrites palettes inside an mGBA GBA save state held as bytes. After a size check and a header
 * check, it looks in work RAM for the game's palette buffers. It first tries an exact 1 KB copy of
 * palette memory, and otherwise takes a pair of equal, varied 1 KB blocks. For each buffer found,
 * and then for palette memory itself, it walks the sixteen 32-byte palettes of the upper half. It
 * recognises a player or reflection palette by its first two colours or by a known old palette,
 * and overwrites it. It returns how many palettes it wrote and reports in where which buffers it
 * used.
 */
using System;
using System.Collections.Generic;

namespace IxbeLia.Gba
{
    // Rewrites the player's and the reflection's palettes in an mGBA GBA save state: in the
    // palette memory and in the copies of it found in work RAM.
    public static class StatePalette
    {
        private const int PaletteAt = 0x800;
        private const int WorkRamAt = 0x21000;
        private const int WorkRamSize = 0x40000;

        // Returns how many palettes it replaced.
        public static int Patch(byte[] state, byte[] player, byte[] reflection, IList<byte[]> oldPlayers, IList<byte[]> oldReflections, out string where)
        {
            where = "not an mGBA GBA state";
            // The 0x61000 minimum is WorkRamAt plus WorkRamSize (0x21000 + 0x40000), so every work
            // RAM offset used below is inside the array; a palette needs 32 bytes, 16 colours of 2
            // bytes each.
            if (state == null || state.Length < 0x61000 || player == null || player.Length < 32 || reflection == null || reflection.Length < 32) return 0;
            // Only the top three bytes of the little-endian first word are compared; the lowest
            // byte may hold anything.
            if ((BitConverter.ToUInt32(state, 0) & 0xFFFFFF00u) != 0x01000000) return 0;
            var buffers = new List<int>();
            // The search steps 2 bytes at a time through work RAM, looking for a copy of the whole
            // 1 KB at PaletteAt.
            int found = Find(state, WorkRamAt, WorkRamSize, PaletteAt, 0x400);
            if (found >= 0)
            {
                buffers.Add(found);
                // found + PaletteAt is found + 0x800, so this test keeps the following 1 KB block
                // inside the array. If that block equals the first, it becomes the second buffer;
                // otherwise the 1 KB before is taken without comparing it.
                if (found + PaletteAt <= 0x61000 && Equal(state, found, found + 0x400, 0x400)) buffers.Add(found + 0x400);
                else if (found - 0x400 >= WorkRamAt) buffers.Add(found - 0x400);
            }
            else
            {
                // Fallback: the first 4-aligned spot where two adjacent 1 KB blocks are equal and
                // the first holds at least 24 distinct colours, which rules out blank filler.
                for (int p = WorkRamAt; p + PaletteAt <= 0x61000; p += 4)
                    if (Equal(state, p, p + 0x400, 0x400) && Varied(state, p)) { buffers.Add(p); buffers.Add(p + 0x400); break; }
            }
            if (buffers.Count == 0) { where = "palette buffers not found"; return 0; }
            // Palette memory is added last, so buffers[0] is always a work RAM copy.
            buffers.Add(PaletteAt);
            where = "buffers at 0x" + (0x02000000 + buffers[0] - WorkRamAt).ToString("X8");

            int colours = 0;
            int reflectionStart = reflection[0] | (reflection[1] << 8);
            int reflectionDark = reflection[2] | (reflection[3] << 8);
            foreach (int at in buffers)
                for (int pal = 0; pal < 16; pal++)
                {
                    // The +0x200 skips the lower 16 palettes; each palette spans 0x20 bytes.
                    int o = at + 0x200 + pal * 0x20;
                    int c0 = state[o] | (state[o + 1] << 8);
                    int c1 = state[o + 2] | (state[o + 3] << 8);
                    byte[] colours32 = null;
                    // The player test runs first, so a palette matching both the player and the
                    // reflection gets the player colours.
                    if ((c0 == 0 && c1 == 0x842) || Any(state, o, oldPlayers)) colours32 = player;
                    else if ((c0 == reflectionStart && c1 == reflectionDark) || Any(state, o, oldReflections)) colours32 = reflection;
                    // Palettes that already hold the new colours are not counted, so the result
                    // counts only real writes, across all buffers.
                    if (colours32 == null || Equal(state, o, colours32)) continue;
                    Buffer.BlockCopy(colours32, 0, state, o, 32);
                    colours++;
                }
            return colours;
        }

        private static int Find(byte[] d, int start, int len, int patternAt, int patternLen)
        {
            for (int a = start; a + patternLen <= start + len; a += 2)
                if (Equal(d, a, patternAt, patternLen)) return a;
            return -1;
        }

        private static bool Equal(byte[] d, int a, int b, int len)
        {
            for (int i = 0; i < len; i++) if (d[a + i] != d[b + i]) return false;
            return true;
        }

        private static bool Equal(byte[] d, int at, byte[] b)
        {
            for (int i = 0; i < 32; i++) if (d[at + i] != b[i]) return false;
            return true;
        }

        private static bool Any(byte[] d, int at, IList<byte[]> list)
        {
            if (list == null) return false;
            foreach (var palette in list) if (palette != null && palette.Length >= 32 && Equal(d, at, palette)) return true;
            return false;
        }

        private static bool Varied(byte[] d, int o)
        {
            var seen = new HashSet<int>();
            // The loop stops as soon as 24 distinct colours have been seen.
            for (int i = 0; i < 0x400 && seen.Count < 24; i += 2) seen.Add(d[o + i] | (d[o + i + 1] << 8));
            return seen.Count >= 24;
        }
    }
}
