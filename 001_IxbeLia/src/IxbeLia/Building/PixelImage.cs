using System.IO;

namespace IxbeLia.Building;

// Color bitmap decoded from picture data and stored as tightly packed BGRA bytes.
public sealed class PixelImage : System.IDisposable
{
    public int Width { get; private set; }
    public int Height { get; private set; }
    public int RowBytes => Width * 4;   // bytes per tightly packed row (no padding in this decode path)
    public System.Byte[] Data { get; private set; }
    // scalePercent is clamped to 0.001..100 of the source dimensions; returns null for unreadable / unsupported bytes
    public static PixelImage Decode(Stream stream) => Decode(stream, 100f);
    /// <summary>
    /// Any failure in decoding or resizing is caught and returned as null, so callers must check
    /// for null rather than catch exceptions.
    /// </summary>
    public static PixelImage Decode(Stream stream, float scalePercent)
    {
        try
        {
            IxbeLia.Core.Pixels source = IxbeLia.Core.Pixels.Decode(stream);
            float factor = System.Math.Max(0.001f, System.Math.Min(100f, scalePercent)) / 100f;
            // Rounding can reach zero for small results, so each side is kept at least 1. For
            // example, 50 px at 0.1% gives 0.05, which rounds to 0 and then becomes 1.
            int width = System.Math.Max(1, (int)System.Math.Round(source.Width * factor));
            int height = System.Math.Max(1, (int)System.Math.Round(source.Height * factor));
            return FromPixels(source, width, height, false);
        }
        catch
        {
            return null;
        }
    }

    // file-based loading with a current scale percentage; results larger than maxSide are fitted to it.
    // Sharp disables smooth resampling.
    public static PixelImage Load(string path, float scalePercent, int maxSide, bool sharp,
        out int sourceWidth, out int sourceHeight, out bool fitted)
    {
        // The outs are zeroed first so they stay defined when ReadPixels yields null. File read
        // errors are not caught here, unlike in Decode.
        sourceWidth = 0; sourceHeight = 0; fitted = false;
        IxbeLia.Core.Pixels source = IxbeLia.ChatImages.PictureFiles.ReadPixels(System.IO.File.ReadAllBytes(path));
        if (source == null) return null;

        sourceWidth = source.Width;
        sourceHeight = source.Height;

        float factor = System.Math.Max(0.001f, System.Math.Min(100f, scalePercent)) / 100f;
        double wantW = System.Math.Max(1, System.Math.Round(source.Width * factor));
        double wantH = System.Math.Max(1, System.Math.Round(source.Height * factor));
        // A maxSide of zero or less disables fitting. Scaling both sides by the longer one keeps
        // the aspect ratio, and Floor keeps the result from exceeding maxSide. For example,
        // 800x600 with maxSide 256 gives fit 0.32 and a result of 256x192.
        if (maxSide > 0 && System.Math.Max(wantW, wantH) > maxSide)
        {
            double fit = maxSide / System.Math.Max(wantW, wantH);
            wantW = System.Math.Max(1, System.Math.Floor(wantW * fit));
            wantH = System.Math.Max(1, System.Math.Floor(wantH * fit));
            fitted = true;
        }
        return FromPixels(source, (int)wantW, (int)wantH, sharp);
    }

    // resizes when needed and swaps the red and blue channels into BGRA order
    private static PixelImage FromPixels(IxbeLia.Core.Pixels source, int width, int height, bool sharp)
    {
        // When the size is unchanged the source is reused without resampling, so sharp has no
        // effect.
        IxbeLia.Core.Pixels scaled = width == source.Width && height == source.Height
            ? source
            : source.Resized(width, height, !sharp);
        System.Byte[] bgra = new System.Byte[scaled.Width * scaled.Height * 4];
        // Source data is read as 4 bytes per pixel. Bytes 0 and 2 are swapped, while bytes 1 and 3
        // keep their place.
        for (int i = 0; i < bgra.Length; i += 4)
        {
            bgra[i] = scaled.Data[i + 2];
            bgra[i + 1] = scaled.Data[i + 1];
            bgra[i + 2] = scaled.Data[i];
            bgra[i + 3] = scaled.Data[i + 3];
        }
        return new PixelImage { Width = scaled.Width, Height = scaled.Height, Data = bgra };
    }

    public PixelImage PeekPixels() => this;

    /// <summary>
    /// This returns the stored array itself, so writes through it change this image.
    /// </summary>
    public System.Byte[] GetPixelSpan() => Data;   // bytes encoded as BGRA

    public void Dispose()
    {
    }
}
