using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Fna;

/// <summary>
/// Image decoding and encoding through FNA3D: an image read into unmanaged pixels, and pixels
/// written out as PNG or JPG.
/// </summary>
internal static class FnaImage
{
    /// <summary>
    /// The pixels live in unmanaged memory and must be given back through Free.
    /// </summary>
    public static IntPtr Read(Stream stream, out int width, out int height, out int length) =>
        FNA3D.ReadImageStream(stream, out width, out height, out length);

    public static void Free(IntPtr memory) => FNA3D.FNA3D_Image_Free(memory);

    /// <summary>
    /// The source size is passed as the output size, so the image is written unscaled.
    /// </summary>
    public static void WritePng(Stream stream, int width, int height, IntPtr data) =>
        FNA3D.WritePNGStream(stream, width, height, width, height, data);

    public static void WriteJpg(Stream stream, int width, int height, IntPtr data, int quality) =>
        FNA3D.WriteJPGStream(stream, width, height, width, height, data, quality);
}
