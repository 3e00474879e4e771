// Stand-in for FNA's FNA3D binding: the image routines do their work in managed code through
// System.Drawing. Pixels are RGBA, four bytes each, top row first, in unmanaged memory that
// FNA3D_Image_Free gives back.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public static class FNA3D
	{
		/// <summary>Decodes a PNG, JPEG, BMP or GIF (its first frame); IntPtr.Zero if the stream holds no picture.</summary>
		public static IntPtr ReadImageStream(Stream stream, out int width, out int height, out int len)
		{
			width = height = len = 0;
			byte[] rgba;
			int w, h;
			try
			{
				using (var bitmap = new Bitmap(stream))
				{
					w = bitmap.Width;
					h = bitmap.Height;
					rgba = new byte[w * h * 4];
					BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					try
					{
						for (int y = 0; y < h; y++)
							Marshal.Copy(bits.Scan0 + y * bits.Stride, rgba, y * w * 4, w * 4);
					}
					finally { bitmap.UnlockBits(bits); }
				}
			}
			catch (Exception e) when (e is ArgumentException || e is ExternalException) { return IntPtr.Zero; }
			// BGRA in memory becomes RGBA.
			for (int i = 0; i < rgba.Length; i += 4) { byte b = rgba[i]; rgba[i] = rgba[i + 2]; rgba[i + 2] = b; }
			IntPtr memory = Marshal.AllocHGlobal(rgba.Length);
			Marshal.Copy(rgba, 0, memory, rgba.Length);
			width = w;
			height = h;
			len = rgba.Length;
			return memory;
		}

		public static void FNA3D_Image_Free(IntPtr mem) { if (mem != IntPtr.Zero) Marshal.FreeHGlobal(mem); }

		public static void WritePNGStream(Stream stream, int srcW, int srcH, int dstW, int dstH, IntPtr data) =>
			Write(stream, srcW, srcH, dstW, dstH, data, ImageFormat.Png, null);

		public static void WriteJPGStream(Stream stream, int srcW, int srcH, int dstW, int dstH, IntPtr data, int quality)
		{
			var parameters = new EncoderParameters(1);
			parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
			Write(stream, srcW, srcH, dstW, dstH, data, ImageFormat.Jpeg, parameters);
		}

		// RGBA pixels of srcW x srcH, written scaled to dstW x dstH.
		private static void Write(Stream stream, int srcW, int srcH, int dstW, int dstH, IntPtr data, ImageFormat format, EncoderParameters parameters)
		{
			byte[] bgra = new byte[srcW * srcH * 4];
			Marshal.Copy(data, bgra, 0, bgra.Length);
			for (int i = 0; i < bgra.Length; i += 4) { byte r = bgra[i]; bgra[i] = bgra[i + 2]; bgra[i + 2] = r; }
			using (var source = new Bitmap(srcW, srcH, PixelFormat.Format32bppArgb))
			{
				BitmapData bits = source.LockBits(new System.Drawing.Rectangle(0, 0, srcW, srcH), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				try
				{
					for (int y = 0; y < srcH; y++)
						Marshal.Copy(bgra, y * srcW * 4, bits.Scan0 + y * bits.Stride, srcW * 4);
				}
				finally { source.UnlockBits(bits); }
				using (var target = dstW == srcW && dstH == srcH ? (Bitmap)source.Clone() : new Bitmap(source, dstW, dstH))
				{
					if (parameters == null) target.Save(stream, format);
					else target.Save(stream, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == format.Guid), parameters);
				}
			}
		}
	}
}
