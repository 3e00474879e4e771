/*
 * Decodes a GIF byte array into full-size RGBA canvases, one per frame. The constructor reads the
 * screen size and global palette, then Scan walks the blocks once to record each image's offset
 * together with the delay, disposal and transparent index from the control extension before it.
 * Next composites frames in order onto the shared _canvas, first applying the previous frame's
 * disposal and then drawing the new image through DecodeImage and Lzw. Frame and Next wrap around
 * by calling Reset, so seeking backwards replays from frame 0.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxbeLia.Core;

/// Decodes GIFs into one RGBA pixel buffer per frame, with the frame delays in milliseconds.
public sealed class GifDecoder
{
    public int Width { get; }
    public int Height { get; }

    private readonly byte[] _data;
    private readonly List<FrameInfo> _frames = new();
    private readonly byte[] _global;
    private readonly int _background;
    /// <summary>
    /// The composited RGBA image that persists across frames; each Next draws onto it, and callers
    /// get a copy.
    /// </summary>
    private byte[] _canvas;
    /// <summary>
    /// Snapshot taken before drawing a frame with disposal 3, restored before the following frame.
    /// </summary>
    private byte[] _previous;
    private int _next;
    /// <summary>
    /// Disposal and rectangle of the last drawn frame, applied at the start of the next Next call.
    /// </summary>
    private int _lastDisposal;
    private int _lastX, _lastY, _lastW, _lastH;

    public int FrameCount => _frames.Count;
    public int NextIndex => _next;

    /// <summary>
    /// Checks only the "GIF" signature, not the version bytes.
    /// </summary>
    public static bool IsGif(byte[] data) =>
        data != null && data.Length >= 6 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F';

    public GifDecoder(byte[] data)
    {
        if (!IsGif(data) || data.Length < 13) throw new InvalidDataException("Not a GIF");
        _data = data;
        // Header fields are 16-bit little-endian.
        Width = data[6] | data[7] << 8;
        Height = data[8] | data[9] << 8;
        if (Width <= 0 || Height <= 0) throw new InvalidDataException("Bad GIF size");
        // The canvas holds Width*Height*4 bytes, so the product must fit in an int.
        if ((long)Width * Height * 4 > int.MaxValue) throw new InvalidDataException("Bad GIF size");
        int packed = data[10];
        _background = data[11];
        int pos = 13;
        if ((packed & 0x80) != 0)
        {
            // Addition binds tighter than shift, so this is 3 << ((packed & 7) + 1): a size field
            // of 7 gives 768 bytes, 256 colours.
            int n = 3 << (packed & 7) + 1;
            _global = new byte[n];
            // A truncated table is copied only as far as the data goes; missing entries stay zero.
            Array.Copy(data, pos, _global, 0, Math.Min(n, data.Length - pos));
            pos += n;
        }
        Scan(pos);
        if (_frames.Count == 0) throw new InvalidDataException("GIF without frames");
        Reset();
    }

    /// <summary>
    /// Milliseconds, as converted in Scan.
    /// </summary>
    public int Delay(int index) => _frames[index].Delay;
    public int[] Delays()
    {
        int[] d = new int[_frames.Count];
        for (int i = 0; i < d.Length; i++) d[i] = _frames[i].Delay;
        return d;
    }

    /// Back to the first frame, for looping.
    public void Reset()
    {
        _canvas = new byte[Width * Height * 4];
        _previous = null;
        _next = 0;
        _lastDisposal = 0;
    }

    /// A specific frame; restarts from frame 0 when it is behind the last decoded one, as in a loop.
    public Pixels Frame(int index)
    {
        // Frames depend on the canvas left by earlier ones, so going back means replaying from the
        // start.
        if (index < _next) Reset();
        Pixels f = null;
        while (_next <= index) f = Next();
        return f;
    }

    /// The next frame with the disposal of the previous one applied.
    public Pixels Next()
    {
        if (_next >= _frames.Count) Reset();
        var frame = _frames[_next];
        // Disposal belongs to the previous frame and is applied before this one is drawn.
        if (_lastDisposal == 2) // restore to background
            ClearArea(_lastX, _lastY, _lastW, _lastH);
        else if (_lastDisposal == 3 && _previous != null) // restore to previous
            Buffer.BlockCopy(_previous, 0, _canvas, 0, _canvas.Length);

        // Taken before drawing, so the next frame can restore the canvas as it was before this
        // one.
        if (frame.Disposal == 3) _previous = (byte[])_canvas.Clone();
        DecodeImage(frame);
        _lastDisposal = frame.Disposal;
        _next++;
        // Cloned so returned frames don't change when later frames draw on the canvas.
        return new Pixels(Width, Height, (byte[])_canvas.Clone());
    }

    private void ClearArea(int x, int y, int w, int h)
    {
        for (int py = Math.Max(0, y); py < Math.Min(Height, y + h); py++)
            for (int px = Math.Max(0, x); px < Math.Min(Width, x + w); px++)
            {
                int i = (py * Width + px) * 4;
                _canvas[i] = _canvas[i + 1] = _canvas[i + 2] = _canvas[i + 3] = 0;
            }
    }

    private void Scan(int pos)
    {
        int delay = 100, disposal = 0, transparent = -1;
        while (pos < _data.Length)
        {
            int b = _data[pos++];
            if (b == 0x3B) break; // trailer
            if (b == 0x21) // extension
            {
                if (pos >= _data.Length) break;
                int label = _data[pos++];
                // Graphic control extension: _data[pos] is the block size, then flags, a delay in
                // hundredths of a second, and the transparent index.
                if (label == 0xF9 && pos + 5 < _data.Length && _data[pos] >= 4)
                {
                    int f = _data[pos + 1];
                    int d = _data[pos + 2] | _data[pos + 3] << 8;
                    // A delay of 0 or 1 becomes 100 ms; otherwise 5 becomes 50 ms.
                    delay = d <= 1 ? 100 : d * 10;
                    disposal = f >> 2 & 7;
                    transparent = (f & 1) != 0 ? _data[pos + 4] : -1;
                }
                // SkipBlocks starts at the block-size byte, so it skips this extension's data and
                // its terminator whatever the label.
                pos = SkipBlocks(pos);
            }
            else if (b == 0x2C) // frame
            {
                // Offset points at the 0x2C separator; DecodeImage reads the descriptor from
                // Offset + 1.
                int start = pos - 1;
                if (pos + 9 > _data.Length) break;
                int packed = _data[pos + 8];
                pos += 9;
                if ((packed & 0x80) != 0) pos += 3 << (packed & 7) + 1;
                pos++; // minimum code size
                pos = SkipBlocks(pos);
                _frames.Add(new FrameInfo { Offset = start, Delay = delay, Disposal = disposal, Transparent = transparent });
                // Control values apply only to the next image, so they go back to defaults after
                // it.
                delay = 100; disposal = 0; transparent = -1;
            }
            else break;
        }
    }

    /// <summary>
    /// Skips length-prefixed sub-blocks and returns the position after the zero terminator, or the
    /// data length if it runs out.
    /// </summary>
    private int SkipBlocks(int pos)
    {
        while (pos < _data.Length)
        {
            int size = _data[pos++];
            if (size == 0) break;
            pos += size;
        }
        return pos;
    }

    private struct FrameInfo
    {
        public int Offset, Delay, Disposal, Transparent;
    }

    private void DecodeImage(FrameInfo frame)
    {
        int p = frame.Offset + 1;
        int x = _data[p] | _data[p + 1] << 8, y = _data[p + 2] | _data[p + 3] << 8;
        int w = _data[p + 4] | _data[p + 5] << 8, h = _data[p + 6] | _data[p + 7] << 8;
        int packed = _data[p + 8];
        p += 9;
        byte[] palette = _global;
        if ((packed & 0x80) != 0)
        {
            int n = 3 << (packed & 7) + 1;
            palette = new byte[n];
            Array.Copy(_data, p, palette, 0, Math.Min(n, _data.Length - p));
            p += n;
        }
        bool interlace = (packed & 0x40) != 0;
        // Recorded before the early returns, so disposal 2 still clears this rectangle when the
        // image isn't drawn.
        _lastX = x; _lastY = y; _lastW = w; _lastH = h;
        if (palette == null || w <= 0 || h <= 0 || p >= _data.Length) return;
        if ((long)w * h > int.MaxValue) return;

        int minCode = _data[p++];
        byte[] pixels = Lzw(ref p, minCode, w * h);
        int paletteCount = palette.Length / 3;
        for (int row = 0; row < h; row++)
        {
            // Pixels arrive in pass order, so decoded row `row` is image row `sy`.
            int sy = interlace ? InterlacedRow(row, h) : row;
            int dy = y + sy;
            if (dy < 0 || dy >= Height) continue;
            for (int col = 0; col < w; col++)
            {
                int dx = x + col;
                if (dx < 0 || dx >= Width) continue;
                int index = pixels[row * w + col];
                // Transparent and out-of-palette pixels leave the canvas as it is.
                if (index == frame.Transparent || index >= paletteCount) continue;
                int o = (dy * Width + dx) * 4;
                _canvas[o] = palette[index * 3];
                _canvas[o + 1] = palette[index * 3 + 1];
                _canvas[o + 2] = palette[index * 3 + 2];
                _canvas[o + 3] = 255;
            }
        }
    }

    /// <summary>
    /// Maps the decode order of interlaced rows to image rows: every 8th row from 0, every 8th from
    /// 4, every 4th from 2, then the odd rows. For height 10 the passes hold 2, 1 and 2 rows, so i
    /// = 3 maps to row 2.
    /// </summary>
    private static int InterlacedRow(int i, int height)
    {
        int pass1 = (height + 7) / 8;
        if (i < pass1) return i * 8;
        i -= pass1;
        int pass2 = (height + 3) / 8;
        if (i < pass2) return i * 8 + 4;
        i -= pass2;
        int pass3 = (height + 1) / 4;
        if (i < pass3) return i * 4 + 2;
        i -= pass3;
        return i * 2 + 1;
    }

    /// LZW as in the GIF specification; tolerant on corrupt input.
    private byte[] Lzw(ref int pos, int minCode, int count)
    {
        // Pixels the stream doesn't reach stay index 0.
        var output = new byte[count];
        if (minCode < 2 || minCode > 11)
        {
            pos = SkipBlocks(pos);
            return output;
        }
        // For minCode 8, clear is 256, end 257, the first free code 258, and codes start at 9
        // bits.
        int clear = 1 << minCode, end = clear + 1;
        var prefix = new int[4096];
        var suffix = new byte[4096];
        // A chain holds at most 4096 bytes, plus one for the KwKwK case.
        var stack = new byte[4097];
        int codeSize = minCode + 1, free = clear + 2, old = -1;
        byte first = 0;
        int top = 0, outCount = 0;

        int block = 0, bits = 0, accumulator = 0;
        for (int i = 0; i < clear; i++) { prefix[i] = -1; suffix[i] = (byte)i; }

        while (outCount < count)
        {
            // Bits are pulled in one byte at a time; block counts what is left of the current
            // sub-block and a new size byte is read when it reaches zero.
            if (bits < codeSize)
            {
                if (block == 0)
                {
                    if (pos >= _data.Length) return output;
                    block = _data[pos++];
                    if (block == 0) return output;
                }
                if (pos >= _data.Length) return output;
                accumulator |= _data[pos++] << bits;
                bits += 8;
                block--;
                continue;
            }
            // Codes are packed least significant bit first.
            int code = accumulator & (1 << codeSize) - 1;
            accumulator >>= codeSize;
            bits -= codeSize;
            if (code == clear)
            {
                codeSize = minCode + 1;
                free = clear + 2;
                old = -1;
                continue;
            }
            if (code == end) break;
            // The first code after a clear is written directly and adds no table entry.
            if (old == -1)
            {
                if (code >= clear) break;
                output[outCount++] = suffix[code];
                old = code;
                first = suffix[code];
                continue;
            }
            // a code not yet in the table stands for the previous string plus its first byte
            top = 0;
            int look = code;
            // KwKwK case: the string is the previous code's string plus its own first byte.
            if (code >= free)
            {
                stack[top++] = first;
                look = old;
            }
            // Suffixes are pushed from the end of the string back to its root, then popped in
            // order.
            for (; look >= clear && top < 4096; look = prefix[look])
                stack[top++] = suffix[look];
            if (look < 0 || look >= 4096) break;
            first = suffix[look];
            stack[top++] = first;
            while (top > 0 && outCount < count) output[outCount++] = stack[--top];
            if (free < 4096)
            {
                prefix[free] = old;
                suffix[free] = first;
                free++;
                // Width grows when the next free code no longer fits: at 9 bits, free reaching 512
                // moves to 10 bits, up to 12. Once 4096 entries exist, no more are added until a
                // clear code.
                if (free == 1 << codeSize && codeSize < 12) codeSize++;
            }
            old = code;
        }
        // skip the rest of the current sub-block
        while (block > 0 && pos < _data.Length)
        {
            pos++;
            block--;
        }
        pos = SkipBlocks(pos);
        return output;
    }
}
