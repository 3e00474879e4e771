/*
 * Decompresses a gzip member held fully in memory. Gunzip skips the header, takes the trailer's
 * size as the starting output capacity, and runs the DEFLATE decoder over the rest. Run reads
 * block headers and hands each block to Stored, or to Codes after Fixed or Dynamic has built the
 * two Huffman tables that every block reuses. Bits supplies input least-significant bit first,
 * while Decode builds each Huffman code one bit at a time from the most significant end. Output
 * grows by doubling, and Result trims it to the bytes produced.
 */
using System;
using System.IO;

namespace IxbeLia.Core
{
    /// <summary>
    /// A small gzip / DEFLATE decompressor.
    /// </summary>
    public sealed class Inflate
    {
        /// <summary>
        /// Base values and extra-bit counts for length symbols 257 to 285 and distance symbols 0 to
        /// 29. Symbol 266 is index 9, so its length is 13 plus one extra bit, giving 13 or 14.
        /// </summary>
        private static readonly ushort[] LengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
        private static readonly byte[] LengthExtra = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
        private static readonly ushort[] DistanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
        private static readonly byte[] DistanceExtra = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };
        private static readonly byte[] CodeOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        private readonly byte[] _input;
        private int _position;
        /// <summary>
        /// _bits holds the not-yet-used bits of input, lowest first, and _bitCount says how many
        /// there are.
        /// </summary>
        private int _bits;
        private int _bitCount;
        private byte[] _output;
        private int _length;

        private Inflate(byte[] input, int start, int sizeHint)
        {
            _input = input;
            _position = start;
            // Output begins at the size hint, capped at the most DEFLATE can expand the input
            // (1032 to 1), but never below 1024, and doubles as needed. A wrong
            // hint costs only regrowth, and a negative hint from a trailer above 2^31 also starts
            // at 1024.
            _output = new byte[Math.Max(1024, (int)Math.Min(sizeHint, input.Length * 1032L))];
        }

        public static byte[] Gunzip(byte[] data)
        {
            // Ten header bytes plus the 8-byte CRC and size trailer make 18 bytes the smallest
            // member; byte 2 must name DEFLATE (8).
            if (data.Length < 18 || data[0] != 0x1F || data[1] != 0x8B || data[2] != 8)
                throw new InvalidDataException("Not a gzip stream");
            int flags = data[3];
            int at = 10;
            // Optional header fields by flag bit: 4 is an extra field with a 2-byte length, 8 a
            // file name and 16 a comment, both zero-terminated, and 2 a 2-byte header CRC.
            if ((flags & 4) != 0)
                at += 2 + (data[at] | (data[at + 1] << 8));
            if ((flags & 8) != 0)
                while (data[at++] != 0) { }
            if ((flags & 16) != 0)
                while (data[at++] != 0) { }
            if ((flags & 2) != 0)
                at += 2;
            // The last four bytes are the little-endian uncompressed size modulo 2^32, used only
            // as a size hint.
            int size = data[data.Length - 4] | (data[data.Length - 3] << 8)
                     | (data[data.Length - 2] << 16) | (data[data.Length - 1] << 24);
            var inflate = new Inflate(data, at, size);
            inflate.Run();
            return inflate.Result();
        }

        public static byte[] Gunzip(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return Gunzip(memory.ToArray());
            }
        }

        private byte[] Result()
        {
            if (_length == _output.Length)
                return _output;
            var result = new byte[_length];
            Buffer.BlockCopy(_output, 0, result, 0, _length);
            return result;
        }

        private int Bits(int need)
        {
            // Whole bytes are added above the bits already held until need bits are available. For
            // example, need 3 with nothing held and byte 0xB5 returns 5 and keeps 0x16 in 5 bits.
            // Bits(0) returns 0 without reading.
            int value = _bits;
            while (_bitCount < need)
            {
                if (_position >= _input.Length)
                    throw new InvalidDataException("Compressed data ended early");
                value |= _input[_position++] << _bitCount;
                _bitCount += 8;
            }
            _bits = value >> need;
            _bitCount -= need;
            return value & ((1 << need) - 1);
        }

        private void Put(byte value)
        {
            if (_length == _output.Length)
                Array.Resize(ref _output, _output.Length * 2);
            _output[_length++] = value;
        }

        private void Run()
        {
            var lengths = new Huffman(288);
            var distances = new Huffman(30);
            int last;
            do
            {
                // Each block header is a final-block flag followed by a 2-bit type; type 3 is
                // invalid.
                last = Bits(1);
                switch (Bits(2))
                {
                    case 0:
                        Stored();
                        break;
                    case 1:
                        Fixed(lengths, distances);
                        Codes(lengths, distances);
                        break;
                    case 2:
                        Dynamic(lengths, distances);
                        Codes(lengths, distances);
                        break;
                    default:
                        throw new InvalidDataException("Bad block type");
                }
            } while (last == 0);
        }

        private void Stored()
        {
            // Stored blocks start on a byte boundary, so the remaining bits of the partly used
            // byte are dropped; Bits never leaves 8 or more held.
            _bits = 0;
            _bitCount = 0;
            int count = _input[_position] | (_input[_position + 1] << 8);
            // Skips the 2-byte length and its 2-byte complement.
            _position += 4;
            if (_position + count > _input.Length)
                throw new InvalidDataException("Stored block ended early");
            while (_length + count > _output.Length)
                Array.Resize(ref _output, _output.Length * 2);
            Buffer.BlockCopy(_input, _position, _output, _length, count);
            _length += count;
            _position += count;
        }

        private int Decode(Huffman huffman)
        {
            int code = 0;
            int first = 0;
            int index = 0;
            // Canonical codes of one length are consecutive numbers. code - first is the offset
            // among the codes of this length, valid when below count. For example, with lengths
            // A=1, B=2 and C=2, the bits 1,1 reach code 3 at length 2 with first 2, giving
            // Symbols[1 + 1] = C.
            for (int length = 1; length < 16; length++)
            {
                code |= Bits(1);
                int count = huffman.Counts[length];
                if (code - count < first)
                    return huffman.Symbols[index + (code - first)];
                index += count;
                first += count;
                first <<= 1;
                code <<= 1;
            }
            throw new InvalidDataException("Bad Huffman code");
        }

        private static void Fixed(Huffman lengths, Huffman distances)
        {
            // This is the fixed code: literal/length lengths 8, 9, 7 and 8 over symbols 0-143,
            // 144-255, 256-279 and 280-287, then 30 distance codes of length 5, all built from one
            // shared 318-entry table.
            var table = new byte[318];
            int symbol = 0;
            for (; symbol < 144; symbol++)
                table[symbol] = 8;
            for (; symbol < 256; symbol++)
                table[symbol] = 9;
            for (; symbol < 280; symbol++)
                table[symbol] = 7;
            for (; symbol < 288; symbol++)
                table[symbol] = 8;
            for (; symbol < 318; symbol++)
                table[symbol] = 5;
            lengths.Build(table, 0, 288);
            distances.Build(table, 288, 30);
        }

        private void Dynamic(Huffman lengths, Huffman distances)
        {
            // The header counts are stored minus their minimums: 257 literal/length codes, 1
            // distance code and 4 code-length codes.
            int lengthCount = Bits(5) + 257;
            int distanceCount = Bits(5) + 1;
            int codeCount = Bits(4) + 4;
            // 320 entries cover the largest 288 literal/length plus 32 distance lengths. Both sets
            // are decoded in one run because a repeat may cross from one set into the other.
            var table = new byte[320];
            for (int i = 0; i < codeCount; i++)
                table[CodeOrder[i]] = (byte)Bits(3);
            var codes = new Huffman(19);
            codes.Build(table, 0, 19);
            Array.Clear(table, 0, 19);

            int at = 0;
            int total = lengthCount + distanceCount;
            while (at < total)
            {
                int symbol = Decode(codes);
                if (symbol < 16)
                {
                    table[at++] = (byte)symbol;
                    continue;
                }
                // Symbol 16 repeats the previous length 3 to 6 times. Symbols 17 and 18 write
                // zeros, 3 to 10 and 11 to 138 times.
                byte previous = 0;
                int repeat;
                if (symbol == 16)
                {
                    if (at == 0)
                        throw new InvalidDataException("Repeat with no previous length");
                    previous = table[at - 1];
                    repeat = 3 + Bits(2);
                }
                else if (symbol == 17)
                    repeat = 3 + Bits(3);
                else
                    repeat = 11 + Bits(7);
                if (at + repeat > total)
                    throw new InvalidDataException("Too many lengths");
                while (repeat-- > 0)
                    table[at++] = previous;
            }
            lengths.Build(table, 0, lengthCount);
            distances.Build(table, lengthCount, distanceCount);
        }

        private void Codes(Huffman lengths, Huffman distances)
        {
            while (true)
            {
                int symbol = Decode(lengths);
                if (symbol < 256)
                {
                    Put((byte)symbol);
                    continue;
                }
                if (symbol == 256)
                    return;
                symbol -= 257;
                if (symbol >= 29)
                    throw new InvalidDataException("Bad length code");
                int length = LengthBase[symbol] + Bits(LengthExtra[symbol]);
                int distanceSymbol = Decode(distances);
                if (distanceSymbol >= 30)
                    throw new InvalidDataException("Bad distance code");
                int distance = DistanceBase[distanceSymbol] + Bits(DistanceExtra[distanceSymbol]);
                // A distance can only reach bytes already produced in this stream.
                if (distance > _length)
                    throw new InvalidDataException("Distance too far back");
                // Capacity is made sure of once for the whole match, so the copy loop needs no
                // per-byte check.
                while (_length + length > _output.Length)
                    Array.Resize(ref _output, _output.Length * 2);
                int from = _length - distance;
                // Copying forward one byte at a time lets a match overlap its own output: distance
                // 1 with length 5 repeats the last byte five times.
                for (int i = 0; i < length; i++)
                    _output[_length++] = _output[from + i];
            }
        }

        private sealed class Huffman
        {
            public readonly short[] Symbols;
            public readonly short[] Counts = new short[16];

            public Huffman(int size)
            {
                Symbols = new short[size];
            }

            public void Build(byte[] lengths, int offset, int count)
            {
                // Counts is reset because one Huffman instance is rebuilt for every block. Zero
                // lengths are counted and then discarded, since they have no code.
                Array.Clear(Counts, 0, 16);
                for (int i = 0; i < count; i++)
                    Counts[lengths[offset + i]]++;
                Counts[0] = 0;

                var offsets = new short[16];
                // offsets[n] is where the first symbol of length n goes. Symbols therefore ends up
                // sorted by code length and then by symbol value, the order Decode walks.
                for (int length = 1; length < 16; length++)
                    offsets[length] = (short)(offsets[length - 1] + Counts[length - 1]);

                for (int i = 0; i < count; i++)
                    if (lengths[offset + i] != 0)
                        Symbols[offsets[lengths[offset + i]]++] = (short)i;
            }
        }
    }
}
