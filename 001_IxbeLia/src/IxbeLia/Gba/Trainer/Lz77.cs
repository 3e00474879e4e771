using System;
using System.Collections.Generic;
using System.IO;

namespace IxbeLia.Gba.Trainer
{
    /// <summary>
    /// The Game Boy Advance BIOS's LZ77 (type 0x10): a header of 0x10 and the unpacked size in 24
    /// bits, then blocks of eight, each a literal byte or a copy of 3 to 18 bytes from up to 4096 back.
    /// </summary>
    public static class Lz77
    {
        public static byte[] Decompress(byte[] data, int offset)
        {
            if (offset < 0 || offset + 4 > data.Length || data[offset] != 0x10)
                throw new InvalidDataException("No LZ77 data at 0x" + offset.ToString("X"));
            int size = data[offset + 1] | data[offset + 2] << 8 | data[offset + 3] << 16;
            var output = new byte[size];
            int at = offset + 4, done = 0;
            while (done < size)
            {
                int flags = data[at++];
                for (int bit = 0; bit < 8 && done < size; bit++, flags <<= 1)
                {
                    if ((flags & 0x80) == 0) { output[done++] = data[at++]; continue; }
                    int length = (data[at] >> 4) + 3;
                    int back = ((data[at] & 0xF) << 8 | data[at + 1]) + 1;
                    at += 2;
                    if (back > done) throw new InvalidDataException("LZ77 data reaches before its start");
                    for (int i = 0; i < length && done < size; i++, done++) output[done] = output[done - back];
                }
            }
            return output;
        }

        /// <summary>
        /// Copies reach at least two bytes back, so the result also unpacks straight into video
        /// memory, which is written two bytes at a time. The result is padded to four bytes.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            var output = new List<byte> { 0x10, (byte)data.Length, (byte)(data.Length >> 8), (byte)(data.Length >> 16) };
            int at = 0;
            while (at < data.Length)
            {
                int flagAt = output.Count;
                output.Add(0);
                for (int bit = 0; bit < 8 && at < data.Length; bit++)
                {
                    int bestLength = 0, bestBack = 0;
                    for (int back = 2; back <= Math.Min(4096, at); back++)
                    {
                        int length = 0;
                        while (length < 18 && at + length < data.Length && data[at + length - back] == data[at + length]) length++;
                        if (length > bestLength) { bestLength = length; bestBack = back; if (length == 18) break; }
                    }
                    if (bestLength >= 3)
                    {
                        output[flagAt] |= (byte)(0x80 >> bit);
                        output.Add((byte)((bestLength - 3) << 4 | (bestBack - 1) >> 8));
                        output.Add((byte)(bestBack - 1));
                        at += bestLength;
                    }
                    else output.Add(data[at++]);
                }
            }
            while (output.Count % 4 != 0) output.Add(0);
            return output.ToArray();
        }
    }
}
