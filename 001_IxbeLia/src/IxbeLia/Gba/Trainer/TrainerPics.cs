/*
 * Finds the trainer picture and palette tables in a FireRedRom image, builds recoloured back and
 * front trainer pictures with a new head drawn on, and writes edited pictures back into the ROM.
 * The constructor locates all four tables once by scanning for 8-byte entries (a 4-byte ROM
 * pointer, a 16-bit size and a 16-bit index), so both Build and Write rely on those offsets. Build
 * decodes the uncompressed back frames and one compressed front frame, erases the old head,
 * estimates how far each later frame has shifted from frame 0, recolours body zones and overlays
 * the head image. Write puts compressed palettes and front tiles in the area starting at FreeBase,
 * which FreeSpace checks is blank.
 */
using System;
using System.Collections.Generic;

namespace IxbeLia.Gba.Trainer;

public sealed class TrainerPics
{
    /// <summary>
    /// Start of a 0x8000-byte region: back data goes at this offset and front data at FreeBase +
    /// 0x4000.
    /// </summary>
    public const int FreeBase = 0x00_FE_00_00;

    private readonly FireRedRom _rom;
    private readonly TrainerGame _game;
    private readonly int _backTable;
    private readonly int _backPalTable;
    private readonly int _frontTable;
    private readonly int _frontPalTable;

    public TrainerPics(FireRedRom rom)
    {
        _rom = rom;
        _game = rom.Game;
        int size = _game.BackPicSize;
        // The search pattern is the size and index halves of an entry, so a match sits 4 bytes
        // past the entry's pointer.
        byte[] want = FireRedRom.Pack16(new[] { size, 0 });
        int typeMark = rom.Find(want, 0);
        int span = -1;
        while (typeMark >= 0)
        {
            span = typeMark - 4;
            // An entry is accepted only if it is word aligned, its pointer's top byte is 8 (GBA
            // ROM space begins at 0x08000000), and the next entry has the same size and index 1.
            if (span % 4 == 0 && (rom.U32(span) >> 24) == 8 &&
                rom.U16(span + 12) == size && rom.U16(span + 14) == 1)
                break;
            // Resumes 2 bytes later so that overlapping halfword matches are still found.
            typeMark = rom.Find(want, typeMark + 2);
        }

        if (typeMark < 0)
            throw new InvalidOperationException("trainer back pic table not found");
        _backTable = span;
        // The palette search begins six entries (48 bytes) past the table start.
        _backPalTable = PalTableAfter(span + 48, 4);

        (_frontTable, int n) = FindFrontTable();
        _frontPalTable = PalTableAfter(_frontTable + n * 8, 5);
    }

    private int PalTableAfter(int start, int n)
    {
        // Scans up to 1024 bytes in 4-byte steps for n consecutive entries that each have index k
        // and a ROM pointer.
        for (int i = start; i < start + 1024; i += 4)
        {
            bool good = true;
            for (int k = 0; k < n && good; k++)
                good = _rom.U16(i + 8 * k + 4) == k && (_rom.U32(i + 8 * k) >> 24) == 8;
            if (good)
                return i;
        }

        throw new InvalidOperationException("palette table not found");
    }

    private (int Table, int N) FindFrontTable()
    {
        // Front entries are matched on a size of 0x800 followed by index 0, the first entry of the
        // table.
        byte[] want = FireRedRom.Pack16(new[] { 0x800, 0 });
        int from = 0;
        while (true)
        {
            int at = _rom.Find(want, from);
            if (at < 0)
                throw new InvalidOperationException("trainer front pic table not found");
            int span = at - 4;
            int i = 0;
            while (true)
            {
                int size = _rom.U16(span + 8 * i + 4);
                int unused = _rom.U16(span + 8 * i + 6);
                // Counts consecutive entries whose size is 0x800 or 0x1000, whose index equals
                // their position and whose pointer is in ROM space.
                if (size != 0x800 && size != 0x1000)
                    break;
                if (unused != i || (_rom.U32(span + 8 * i) >> 24) != 8)
                    break;
                i++;
            }

            // A candidate with fewer than FrontCount entries, or more than 64 extra, is rejected
            // and the search continues past this match.
            if (i >= _game.FrontCount && i <= _game.FrontCount + 64)
                return (span, i);
            from = at + 2;
        }
    }

    /// <summary>
    /// Turns a stored ROM address into an offset into Data by removing the 0x08000000 base.
    /// </summary>
    private int Ptr(int table, int i) => (int)_rom.U32(table + 8 * i) - 0x08000000;

    private Rgb[] Pal(int table, int i)
    {
        byte[] raw = Lz77.Decompress(_rom.Data, Ptr(table, i));
        Rgb[] result = new Rgb[16];
        for (int c = 0; c < 16; c++)
            result[c] = FireRedRom.Bgr555(raw[c * 2] | (raw[c * 2 + 1] << 8));
        return result;
    }

    private (List<byte[,]> Frames, Rgb[] Pal) BackFrames()
    {
        int ptr = Ptr(_backTable, _game.BackMale);
        List<byte[,]> tiles = new();
        for (int f = 0; f < _game.BackFrames; f++)
            tiles.Add(FireRedRom.Decode4bpp(_rom.Data, ptr + f * 64 * 64 / 2, 64, 64));
        return (tiles, Pal(_backPalTable, _game.BackMale));
    }

    private (List<byte[,]> Frames, Rgb[] Pal) FrontFrames(bool red)
    {
        int n = red ? _game.FrontMale : _game.FrontFemale;
        byte[] raw = Lz77.Decompress(_rom.Data, Ptr(_frontTable, n));
        return (new List<byte[,]> { FireRedRom.Decode4bpp(raw, 0, 64, 64) }, Pal(_frontPalTable, n));
    }

    private static byte[,] StripHead(byte[,] idx, PicSpec spec, int dx, int dy)
    {
        // Works on a copy, so frame 0 stays intact for FindShift to use as the reference.
        byte[,] busted = (byte[,])idx.Clone();
        // Clears every pixel above the shifted neck row inside the shifted head columns; for
        // example, Neck 20 with dy −2 clears rows 0 to 17.
        int neck = spec.Neck + dy;
        for (int row = 0; row < 64; row++)
            for (int col = 0; col < 64; col++)
                if (row < neck && col >= spec.X0 + dx && col < spec.X1 + dx)
                    busted[row, col] = 0;
        // Each strip rectangle is shifted, clipped to the 64 × 64 frame, and clears only the
        // pixels whose index is in its keep list.
        if (spec.Strip != null)
            foreach ((int r0, int r1, int c0, int c1, int[] keep) in spec.Strip)
                for (int rr = Math.Max(0, r0 + dy); rr < Math.Min(64, r1 + dy); rr++)
                    for (int cc = Math.Max(0, c0 + dx); cc < Math.Min(64, c1 + dx); cc++)
                        if (Array.IndexOf(keep, busted[rr, cc]) >= 0)
                            busted[rr, cc] = 0;

        // Stray pixels are marked first and cleared afterwards, so a removal cannot change the
        // neighbour counts of later pixels.
        bool[,] isolated = new bool[64, 64];
        for (int row = 0; row < 64; row++)
            for (int col = 0; col < 64; col++)
            {
                if (busted[row, col] == 0) continue;
                int around = 0;
                for (int r = row - 1; r <= row + 1; r++)
                    for (int c = col - 1; c <= col + 1; c++)
                        if (r >= 0 && r < 64 && c >= 0 && c < 64 && busted[r, c] > 0)
                            around++;
                // The count includes the pixel itself, so a pixel with at most one non-empty
                // neighbour counts as isolated.
                isolated[row, col] = around <= 2;
            }

        for (int row = 0; row < 64; row++)
            for (int col = 0; col < 64; col++)
                if (isolated[row, col])
                    busted[row, col] = 0;
        return busted;
    }

    private static (int Dx, int Dy) FindShift(byte[,] reference, byte[,] frame, PicSpec spec)
    {
        List<int> keepR = new(), keepC = new();
        List<byte> keepI = new();
        // Collects the non-empty head pixels of the reference frame from its unshifted head box.
        for (int r = 0; r < spec.Neck; r++)
            for (int c = spec.X0; c < spec.X1; c++)
                if (reference[r, c] != 0)
                {
                    keepR.Add(r); keepC.Add(c); keepI.Add(reference[r, c]);
                }

        double best = double.MinValue;
        (int Dx, int Dy) row = (0, 0);
        // Tries dx from −20 to 12 and dy from −12 to 12; because the comparison is strict, ties
        // keep the first offset tried.
        for (int dy = -12; dy <= 12; dy++)
            for (int dx = -20; dx <= 12; dx++)
            {
                int hits = 0, gone = 0;
                for (int j = 0; j < keepR.Count; j++)
                {
                    int r = keepR[j] + dy, c = keepC[j] + dx;
                    // Positions outside the frame read as empty, so they count as gone.
                    int v = r >= 0 && r < 64 && c >= 0 && c < 64 ? frame[r, c] : 0;
                    if (v == keepI[j]) hits++;
                    if (v == 0) gone++;
                }

                // For example, 30 matching pixels and 10 emptied ones score 30 − 5 = 25.
                double score = hits - 0.5 * gone;
                if (score > best)
                {
                    best = score;
                    row = (dx, dy);
                }
            }

        return row;
    }

    private static Rgba[,] ComposePic(byte[,] idx, Rgb[] pal, PicSpec spec,
        int dx, int dy, HeadImage head, Rgba[,] headImg, TrainerColors look)
    {
        byte[,] frame = StripHead(idx, spec, dx, dy);
        Rgba[,] outBuf = new Rgba[64, 64];
        for (int row = 0; row < 64; row++)
            for (int col = 0; col < 64; col++)
            {
                byte v = frame[row, col];
                if (v == 0) continue;
                Rgb c = pal[v];
                // Indices with roles take their colour from the zone of their row: skin uses the
                // skin shade as given, other parts have the shade capped at 2, and None keeps the
                // palette colour.
                if (spec.Roles.TryGetValue(v, out ZoneRoles zr))
                {
                    var (part, s) = zr.Zones[spec.Zone(row)];
                    if (part == BodyRole.Skin)
                        c = look.Skin[s];
                    else if (part != BodyRole.None)
                        c = look.Role(part, Math.Min((int)s, 2));
                }

                outBuf[row, col] = new Rgba(c);
            }

        // The head image's top-left corner is placed at the shifted centre minus 48 on each axis,
        // rounded.
        int left = (int)Math.Round(spec.Cx + dx - 48d), top = (int)Math.Round(spec.Cy + dy - 48d);
        int neck = spec.Neck + dy;
        for (int row = 0; row < head.H; row++)
            for (int col = 0; col < head.W; col++)
            {
                if (!headImg[row, col].A) continue;
                int r = row + top, c = col + left;
                if (r < 0 || r >= 64 || c < 0 || c >= 64) continue;
                // A body pixel survives only when Yaw is 0, the body is drawn there, the row is at
                // or below the neck and the head pixel is marked Back.
                if (spec.Yaw != 0 || !outBuf[r, c].A || r < neck || !head.Back[row, col])
                    outBuf[r, c] = headImg[row, col];
            }

        return outBuf;
    }

    public (List<Rgba[,]> Back, List<Rgba[,]> Front) Build(HeadSet heads, TrainerColors look, bool red)
    {
        List<Rgba[,]> Make(List<byte[,]> frames, Rgb[] pal, PicSpec spec, HeadImage head)
        {
            Rgba[,] headImg = head.Paint(look);
            List<Rgba[,]> pics = new();
            for (int f = 0; f < frames.Count; f++)
            {
                (int dx, int dy) = f == 0 ? (0, 0) : FindShift(frames[0], frames[f], spec);
                pics.Add(ComposePic(frames[f], pal, spec, dx, dy, head, headImg, look));
            }

            return pics;
        }

        (List<byte[,]> backFrames, Rgb[] backPal) = BackFrames();
        List<Rgba[,]> back = Make(backFrames, backPal, _game.Back, heads.Back);
        (List<byte[,]> frontFrames, Rgb[] frontPal) = FrontFrames(red);
        List<Rgba[,]> front = Make(frontFrames, frontPal, red ? _game.FrontMaleSpec : _game.FrontFemaleSpec, heads.Front);
        return (back, front);
    }

    private static byte[] PalBytes(Rgb[] pal)
    {
        byte[] raw = new byte[pal.Length * 2];
        for (int c = 0; c < pal.Length; c++)
        {
            int bgr = FireRedRom.ToBgr555(pal[c]);
            raw[c * 2] = (byte)bgr;
            raw[c * 2 + 1] = (byte)(bgr >> 8);
        }

        return raw;
    }

    public void Write(bool back, List<byte[,]> indexed, Rgb[] pal)
    {
        byte[] data = _rom.Data;
        // Each call restarts at its own region, so a later Write of the same kind overwrites the
        // earlier one.
        int cursor = FreeBase + (back ? 0 : 0x4000);
        int Put(byte[] blob)
        {
            int at = cursor;
            Buffer.BlockCopy(blob, 0, data, at, blob.Length);
            // Rounds the next position up to a multiple of 4; for example, a 0x25-byte blob at
            // 0xFE0000 moves the cursor to 0xFE0028.
            cursor = (at + blob.Length + 3) & ~3;
            return at;
        }

        int palPtr = Put(Lz77.Compress(PalBytes(pal)));
        int frontPtr = 0;
        // The male and female slots both receive the same pictures and palette.
        foreach (bool male in new[] { true, false })
        {
            if (back)
            {
                int n = male ? _game.BackMale : _game.BackFemale;
                int ptr = Ptr(_backTable, n);
                for (int f = 0; f < indexed.Count; f++)
                {
                    byte[] tiles = FireRedRom.Encode4bpp(indexed[f]);
                    // Back frames overwrite the existing tiles in place at the slot's current
                    // pointer, using the 2048-byte frame stride that BackFrames reads with.
                    Buffer.BlockCopy(tiles, 0, data, ptr + f * 64 * 64 / 2, tiles.Length);
                }

                _rom.Put32(_backPalTable + 8 * n, (uint)(palPtr + 0x08000000));
            }
            else
            {
                int n = male ? _game.FrontMale : _game.FrontFemale;
                if (male)
                    frontPtr = Put(Lz77.Compress(FireRedRom.Encode4bpp(indexed[0])));
                _rom.Put32(_frontTable + 8 * n, (uint)(frontPtr + 0x08000000));
                _rom.Put32(_frontPalTable + 8 * n, (uint)(palPtr + 0x08000000));
            }
        }
    }

    public static bool FreeSpace(byte[] data)
    {
        // The whole 0x8000-byte region must fit in the data and be filled entirely with 0xFF or
        // entirely with 0.
        if (data.Length < FreeBase + 0x8000)
            return false;
        byte fill = data[FreeBase];
        if (fill != 0xFF && fill != 0)
            return false;
        for (int i = FreeBase; i < FreeBase + 0x8000; i++)
            if (data[i] != fill)
                return false;
        return true;
    }
}
