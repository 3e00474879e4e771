// Stand-in for FNA's textures: a texture keeps its size and its pixels (SetData/GetData), and
// FromStream decodes a picture through the FNA3D stand-in (System.Drawing). Nothing is uploaded to a device.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum SurfaceFormat { Color = 0 }

	public abstract class GraphicsResource : IDisposable
	{
		public GraphicsDevice GraphicsDevice { get; protected set; }
		public bool IsDisposed { get; private set; }
		public string Name { get; set; }
		public object Tag { get; set; }
		public event EventHandler<EventArgs> Disposing;
		public void Dispose()
		{
			if (IsDisposed) return;
			Disposing?.Invoke(this, EventArgs.Empty);
			IsDisposed = true;
		}
	}

	public abstract class Texture : GraphicsResource
	{
		public SurfaceFormat Format { get; protected set; }
		/// <summary>
		/// Always 1 here, even for a texture made with mipMap true; in FNA such a texture reports
		/// the length of its whole mip chain.
		/// </summary>
		public int LevelCount => 1;
	}

	public class Texture2D : Texture
	{
		private readonly Color[] pixels;

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
		{
			if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException(width <= 0 ? nameof(width) : nameof(height));
			GraphicsDevice = graphicsDevice;
			Width = width;
			Height = height;
			Format = SurfaceFormat.Color;
			pixels = new Color[width * height];
		}

		/// <summary>
		/// mipMap and format are dropped here, so the texture is always one level of
		/// SurfaceFormat.Color; FNA keeps the format it is given and allocates mip levels when
		/// mipMap is true.
		/// </summary>
		public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
			: this(graphicsDevice, width, height) { }

		internal void Fill(Color color) { for (int i = 0; i < pixels.Length; i++) pixels[i] = color; }

		public int Width { get; }
		public int Height { get; }
		public Rectangle Bounds => new Rectangle(0, 0, Width, Height);

		public void SetData<T>(T[] data) where T : struct => SetData(0, null, data, 0, data.Length);
		public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct => SetData(0, null, data, startIndex, elementCount);
		/// <summary>
		/// level is ignored and no argument is checked, unlike FNA, which throws on a null array or
		/// a start index outside it; copying just stops at whichever of the converted data and the
		/// rectangle runs out first.
		/// </summary>
		public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
		{
			Rectangle r = rect ?? Bounds;
			Color[] source = ToColors(data, startIndex, elementCount);
			for (int i = 0; i < source.Length && i < r.Width * r.Height; i++)
				pixels[(r.Y + i / r.Width) * Width + r.X + i % r.Width] = source[i];
		}

		public void GetData<T>(T[] data) where T : struct => GetData(0, null, data, 0, data.Length);
		public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct => GetData(0, null, data, startIndex, elementCount);
		public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
		{
			Rectangle r = rect ?? Bounds;
			Color[] region = new Color[r.Width * r.Height];
			for (int i = 0; i < region.Length; i++)
				region[i] = pixels[(r.Y + i / r.Width) * Width + r.X + i % r.Width];
			FromColors(region, data, startIndex, elementCount);
		}

		private static Color[] ToColors<T>(T[] data, int start, int count) where T : struct
		{
			if (data is Color[] colors)
			{
				Color[] copy = new Color[count];
				Array.Copy(colors, start, copy, 0, count);
				return copy;
			}
			int size = Marshal.SizeOf(typeof(T));
			byte[] bytes = new byte[count * size];
			GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
			try { Marshal.Copy(h.AddrOfPinnedObject() + start * size, bytes, 0, bytes.Length); }
			finally { h.Free(); }
			Color[] result = new Color[bytes.Length / 4];
			for (int i = 0; i < result.Length; i++)
				result[i] = new Color(bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3]);
			return result;
		}

		private static void FromColors<T>(Color[] source, T[] data, int start, int count) where T : struct
		{
			if (data is Color[] colors)
			{
				Array.Copy(source, 0, colors, start, Math.Min(count, source.Length));
				return;
			}
			int size = Marshal.SizeOf(typeof(T));
			byte[] bytes = new byte[Math.Min(count * size, source.Length * 4)];
			for (int i = 0; i < bytes.Length; i++)
			{
				Color c = source[i / 4];
				bytes[i] = (i % 4) switch { 0 => c.R, 1 => c.G, 2 => c.B, _ => c.A };
			}
			GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
			try { Marshal.Copy(bytes, 0, h.AddrOfPinnedObject() + start * size, bytes.Length); }
			finally { h.Free(); }
		}

		/// <summary>Decodes a picture through the FNA3D stand-in's image routine.</summary>
		public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
		{
			IntPtr memory = FNA3D.ReadImageStream(stream, out int width, out int height, out int length);
			if (memory == IntPtr.Zero) throw new ArgumentException("The stream holds no picture.", nameof(stream));
			try
			{
				var texture = new Texture2D(graphicsDevice, width, height);
				byte[] rgba = new byte[length];
				Marshal.Copy(memory, rgba, 0, length);
				for (int i = 0; i < texture.pixels.Length; i++)
					texture.pixels[i] = new Color(rgba[i * 4], rgba[i * 4 + 1], rgba[i * 4 + 2], rgba[i * 4 + 3]);
				return texture;
			}
			finally { FNA3D.FNA3D_Image_Free(memory); }
		}

		public void SaveAsPng(Stream stream, int width, int height)
		{
			byte[] rgba = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; i++)
			{
				rgba[i * 4] = pixels[i].R; rgba[i * 4 + 1] = pixels[i].G; rgba[i * 4 + 2] = pixels[i].B; rgba[i * 4 + 3] = pixels[i].A;
			}
			GCHandle h = GCHandle.Alloc(rgba, GCHandleType.Pinned);
			try { FNA3D.WritePNGStream(stream, Width, Height, width, height, h.AddrOfPinnedObject()); }
			finally { h.Free(); }
		}
	}

	public enum DepthFormat { None, Depth16, Depth24, Depth24Stencil8 }

	public enum RenderTargetUsage { DiscardContents, PreserveContents, PlatformContents }

	public class RenderTarget2D : Texture2D
	{
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height) : base(graphicsDevice, width, height) { }
		/// <summary>
		/// Depth format, multisample count and usage are ignored here, so there is no depth buffer
		/// and the target is only a texture; FNA's RenderTarget2D allocates a depth buffer when one
		/// is asked for.
		/// </summary>
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat)
			: base(graphicsDevice, width, height) { }
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat, int preferredMultiSampleCount, RenderTargetUsage usage)
			: base(graphicsDevice, width, height) { }
	}
}
