/*
 * Decodes a GIF or still picture into frames scaled to fit a size limit, and plays animated GIFs
 * by swapping in the next frame once the shown frame's delay has passed. Open decodes frame 0
 * synchronously. Each Update uploads the waiting frame when its time comes, then starts a
 * background decode of the following frame. The lock guards the decoder and the pixel buffer
 * passed between the render thread and the worker, and at most one decode runs at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.ChatImages
{
	internal sealed class ImageFrames : IDisposable
	{
		private readonly object _sync = new object();

		private GifDecoder _gif;

		private Pixels _still;

		private int[] _delays;

		private Texture2D _texture;

		private readonly Stopwatch _clock = new Stopwatch();

		private Color[] _ready;

		private int _readyIndex = -1;

		private int _shown = -1;

		private bool _decoding;

		private bool _disposed;

		private long _frameStart;

		public int Width { get; private set; }

		public int Height { get; private set; }

		public int SourceWidth { get; private set; }

		public int SourceHeight { get; private set; }

		public int FrameCount { get; private set; } = 1;

		public bool Animated => FrameCount > 1;

		public static Point Measure(byte[] data, out bool animated)
		{
			if (!ImageInfo.TryMeasure(data, out var width, out var height, out animated))
			{
				throw new InvalidDataException("Not a picture");
			}
			return new Point(width, height);
		}

		public static ImageFrames Open(byte[] data, int maxWidth, int maxHeight, bool animate)
		{
			ImageFrames frames = new ImageFrames();
			try
			{
				int frameCount = 1;
				if (GifDecoder.IsGif(data))
				{
					frames._gif = new GifDecoder(data);
					frameCount = (animate ? frames._gif.FrameCount : 1);
					frames.SourceWidth = frames._gif.Width;
					frames.SourceHeight = frames._gif.Height;
				}
				else
				{
					frames._still = PictureFiles.ReadPixels(data) ?? throw new InvalidDataException("Not a picture");
					frames.SourceWidth = frames._still.Width;
					frames.SourceHeight = frames._still.Height;
				}
				// Fits the source inside the limits without ever upscaling: a 400x200 GIF with
				// limits 200x200 gives scale 0.5 and a 200x100 result, while a 50x50 picture keeps
				// scale 1.
				double scale = Math.Min(1.0, Math.Min((double)maxWidth / frames.SourceWidth, (double)maxHeight / frames.SourceHeight));
				frames.Width = Math.Max(1, (int)Math.Round(frames.SourceWidth * scale));
				frames.Height = Math.Max(1, (int)Math.Round(frames.SourceHeight * scale));
				frames.FrameCount = frameCount;
				if (frameCount > 1)
				{
					frames._delays = frames._gif.Delays();
				}
				frames._ready = frames.Decode(0);
				frames._readyIndex = 0;
				// Stills and non-animated opens drop the source once frame 0 is decoded, so
				// RequestDecode later finds nothing to decode.
				if (frameCount <= 1)
				{
					frames.ReleaseImage();
				}
				return frames;
			}
			catch
			{
				frames.ReleaseImage();
				throw;
			}
		}

		private Color[] Decode(int index)
		{
			GifDecoder gif;
			Pixels still;
			// Only the source snapshot is taken under the lock; decoding and resizing run outside
			// it so Update is not blocked.
			lock (_sync)
			{
				gif = _gif;
				still = _still;
			}
			Pixels pixels = (gif != null) ? gif.Frame(index) : still;
			if (pixels == null)
			{
				return null;
			}
			// Resizes only when the decoded size differs from the target; the third argument is
			// true when shrinking.
			return ((pixels.Width == Width && pixels.Height == Height) ? pixels : pixels.Resized(Width, Height, Width < SourceWidth)).ToColors(true);
		}

		public Texture2D Update(bool animate)
		{
			if (_disposed)
			{
				return null;
			}
			lock (_sync)
			{
				if (_ready != null && (_shown < 0 || !_clock.IsRunning || _clock.ElapsedMilliseconds - _frameStart >= _delays[_shown]))
				{
					if (_texture == null || _texture.IsDisposed)
					{
						_texture = new Texture2D(Main.instance.GraphicsDevice, Width, Height, false, SurfaceFormat.Color);
					}
					_texture.SetData(_ready);
					long elapsedMilliseconds = _clock.ElapsedMilliseconds;
					// Advances the start by exactly one delay to keep a steady cadence, unless
					// playback fell more than two delays behind: with a delay of 100 and a start
					// of 0, an elapsed time of 150 gives a start of 100, but 250 restarts at 250.
					_frameStart = ((_shown < 0 || elapsedMilliseconds - _frameStart > 2L * _delays[_shown]) ? elapsedMilliseconds : (_frameStart + _delays[_shown]));
					_shown = _readyIndex;
					_ready = null;
					_readyIndex = -1;
					if (!_clock.IsRunning)
					{
						_clock.Start();
					}
				}
			}
			if (Animated && animate && _shown >= 0)
			{
				RequestDecode((_shown + 1) % FrameCount);
			}
			return _texture;
		}

		private void RequestDecode(int index)
		{
			lock (_sync)
			{
				// Skips when a frame is already waiting, a decode is running, or the source was
				// released.
				if (_ready != null || _decoding || (_gif == null && _still == null))
				{
					return;
				}
				_decoding = true;
			}
			Task.Run(delegate
			{
				Color[] pixels = null;
				try
				{
					pixels = Decode(index);
				}
				catch (Exception ex)
				{
					ClientLog.LogException(ex);
				}
				lock (_sync)
				{
					_decoding = false;
					// A result that finishes after Dispose is discarded.
					if (pixels != null && !_disposed)
					{
						_ready = pixels;
						_readyIndex = index;
					}
				}
			});
		}

		private void ReleaseImage()
		{
			lock (_sync)
			{
				_gif = null;
				_still = null;
			}
		}

		public void Dispose()
		{
			_disposed = true;
			ReleaseImage();
			lock (_sync)
			{
				_ready = null;
			}
			Texture2D texture = _texture;
			_texture = null;
			if (texture != null)
			{
				// The texture is released through the main-thread action queue rather than
				// directly here.
				Main.QueueMainThreadAction(texture.Dispose);
			}
		}
	}
}
