/*
 * Reads image width and height cheaply. PNG and BMP come from fixed header offsets, JPEG by
 * walking its segments to the first frame header, GIF through GifDecoder, and any other format by
 * fully decoding it with Pixels. For JPEG, Orientation walks the same segment chain to the EXIF
 * block so that rotated photos report their displayed size. WebP is recognised but reported as not
 * measured. Failures return false, or the orientation default of 1, instead of throwing.
 */
using System;

namespace IxbeLia.Core
{
    /// <summary>
    /// Pixel dimensions of an image, from its header where the format allows.
    /// </summary>
    public static class ImageInfo
    {
        /// <summary>Dimensions, and whether the image moves. </summary>
        public static bool TryMeasure(byte[] data, out int width, out int height, out bool animated)
        {
            width = height = 0;
            animated = false;
            // Below 24 bytes the PNG header fields cannot be read in full, so such input is
            // rejected before any format test.
            if (data == null || data.Length < 24)
                return false;

            if (GifDecoder.IsGif(data))
            {
                try
                {
                    var decoder = new GifDecoder(data);
                    width = decoder.Width;
                    height = decoder.Height;
                    animated = decoder.FrameCount > 1;
                    return true;
                }
                catch { return false; }
            }

            // PNG
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                // IHDR follows the 8-byte signature, chunk length and chunk type, which puts the
                // big-endian width at 16 and the height at 20. A value above 2^31-1 turns negative
                // and fails the check.
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
                return width > 0 && height > 0;
            }
            // BMP
            if (data[0] == 0x42 && data[1] == 0x4D && data.Length >= 26)
            {
                width = BitConverter.ToInt32(data, 18);
                // A negative height marks a top-down bitmap, so only its size is kept.
                // BitConverter reads in host byte order, which matches the little-endian file on
                // little-endian machines.
                height = Math.Abs(BitConverter.ToInt32(data, 22));
                return width > 0 && height > 0;
            }
            // JPEG
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int at = 2;
                // The bound keeps at + 8, the last byte read from a frame header, inside the
                // array.
                while (at + 9 < data.Length)
                {
                    if (data[at] != 0xFF)
                    {
                        at++;
                        continue;
                    }
                    byte marker = data[at + 1];
                    // SOI, TEM and the restart markers carry no length field, so only their two
                    // marker bytes are skipped.
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                    {
                        at += 2;
                        continue;
                    }
                    int length = (data[at + 2] << 8) | data[at + 3];
                    // C0 to CF are frame headers except C4, C8 and CC, which are other segment
                    // types. A frame header holds the length (2 bytes), the precision (1), then
                    // height and width, both big-endian.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[at + 5] << 8) | data[at + 6];
                        width = (data[at + 7] << 8) | data[at + 8];

                        // EXIF orientation 5-8 turns the stored frame sideways, so the
                        // displayed image is height x width.
                        int orientation = Orientation(data);
                        if (orientation >= 5 && orientation <= 8)
                        {
                            int t = width;
                            width = height;
                            height = t;
                        }
                        return width > 0 && height > 0;
                    }
                    // Skips the two marker bytes plus a length that counts its own two bytes and
                    // the payload.
                    at += 2 + length;
                }
                return false;
            }
            // WebP — recognised but not measured.
            if (data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' &&
                data[8] == 'W' && data[9] == 'E' && data[10] == 'B' && data[11] == 'P')
                return false;
            // Anything else through the full decoder.
            try
            {
                var pixels = Pixels.Decode(data);
                width = pixels.Width;
                height = pixels.Height;
                return true;
            }
            catch { return false; }
        }

        public static bool IsWebP(byte[] data)
        {
            return data != null && data.Length >= 12
                && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F'
                && data[8] == 'W' && data[9] == 'E' && data[10] == 'B' && data[11] == 'P';
        }

        /// <summary>
        /// The EXIF orientation tag of a JPEG — 1 (as stored) when there is none.
        /// </summary>
        public static int Orientation(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
                    return 1;
                int at = 2;
                while (at + 4 < data.Length)
                {
                    if (data[at] != 0xFF)
                        return 1;
                    byte marker = data[at + 1];
                    int length = (data[at + 2] << 8) | data[at + 3];
                    if (marker == 0xDA)
                        return 1; // start of scan — no more headers
                    // An APP1 segment starting with "Exif" holds TIFF data 10 bytes after the
                    // marker: 2 marker bytes, 2 length bytes, then "Exif" and two more bytes.
                    if (marker == 0xE1 && at + 10 < data.Length && data[at + 4] == 'E' && data[at + 5] == 'x' &&
                        data[at + 6] == 'i' && data[at + 7] == 'f')
                    {
                        int tiff = at + 10;
                        // "II" (0x49) marks little-endian TIFF data; anything else is read as
                        // big-endian.
                        bool little = data[tiff] == 0x49;
                        // The first IFD's offset is relative to the TIFF header. An offset of 8
                        // with the header at 12 puts the entry count at 20.
                        int ifd = tiff + Read32(data, tiff + 4, little);
                        int entries = Read16(data, ifd, little);
                        for (int i = 0; i < entries; i++)
                        {
                            int entry = ifd + 2 + i * 12;
                            if (entry + 12 > data.Length)
                                break;
                            // Each 12-byte entry starts with its tag. 0x0112 is the EXIF
                            // orientation tag, and its short value sits 8 bytes into the entry.
                            if (Read16(data, entry, little) == 0x0112)
                            {
                                int value = Read16(data, entry + 8, little);
                                return value >= 1 && value <= 8 ? value : 1;
                            }
                        }
                        // Only the first Exif block is examined; without the tag the answer is 1.
                        return 1;
                    }
                    at += 2 + length;
                }
            }
            catch { }
            // Truncated or malformed data throws an out-of-range exception and ends here with the
            // default.
            return 1;
        }

        private static int BigEndian(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }

        private static int Read16(byte[] data, int at, bool little)
        {
            return little ? data[at] | (data[at + 1] << 8) : (data[at] << 8) | data[at + 1];
        }

        private static int Read32(byte[] data, int at, bool little)
        {
            return little
                ? data[at] | (data[at + 1] << 8) | (data[at + 2] << 16) | (data[at + 3] << 24)
                : (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }
    }
}
