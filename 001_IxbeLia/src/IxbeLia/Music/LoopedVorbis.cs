/*
 * Decodes an in-memory Ogg Vorbis stream into 16-bit PCM. When the loop end or the stream end is
 * reached, it seeks back to the loop start so that Read keeps filling the caller's buffer.
 */
using System;
using System.IO;
using NVorbis;

namespace IxbeLia.Music
{
	public sealed class LoopedVorbis : IPcmSource, IDisposable
	{
		private readonly VorbisReader _reader;

		private readonly long _loopStart;

		private readonly long _loopEnd;

		private float[] _floats = new float[0];

		public int Channels { get; }

		public int SampleRate { get; }

		public LoopedVorbis(byte[] ogg, long loopStart, long loopEnd)
		{
			_reader = new VorbisReader(new MemoryStream(ogg, false), true);
			Channels = _reader.Channels;
			SampleRate = _reader.SampleRate;
			_loopStart = loopStart;
			_loopEnd = loopEnd;
		}

		public int Read(short[] buffer, int count)
		{
			count -= count % Channels;
			if (_floats.Length < count)
			{
				_floats = new float[count];
			}
			int written = 0;
			int retries = 0;
			while (written < count)
			{
				int wanted = count - written;
				if (_loopEnd > 0)
				{
					// DecodedPosition counts per-channel samples, so the room left before the loop
					// end is multiplied by Channels. With 2 channels, loop end 1000 and position
					// 990, at most 20 values are read.
					wanted = (int)Math.Min(wanted, Math.Max(0L, (_loopEnd - _reader.DecodedPosition) * Channels));
				}
				int read = ((wanted > 0) ? _reader.ReadSamples(_floats, 0, wanted) : 0);
				for (int i = 0; i < read; i++)
				{
					float sample = _floats[i];
					buffer[written + i] = (short)((sample >= 1f) ? 32767f : ((!(sample <= -1f)) ? (sample * 32767f) : (-32767f)));
				}
				written += read;
				if (read >= wanted && wanted != 0)
				{
					retries = 0;
					continue;
				}
				// A short or empty read means the loop end or the stream end was hit. A negative
				// loop start turns looping off. More than two seeks in a row without a full read
				// end the call, so it cannot spin forever.
				if (_loopStart < 0)
				{
					break;
				}
				if (++retries > 2)
				{
					break;
				}
				_reader.DecodedPosition = _loopStart;
			}
			return written;
		}

		public void Dispose()
		{
			_reader.Dispose();
		}
	}
}
