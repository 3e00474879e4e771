using System;

namespace IxbeLia.Video
{
	/// <summary>
	/// Changes the speed of 16-bit PCM audio without changing its pitch,
	/// using WSOLA: each window is placed where it best matches the tail of
	/// the previous one and crossfaded into it.
	///
	/// Audio is given as the decoder produces it and stretched as far as
	/// what has been received allows; the stretched result is buffered until
	/// it is taken.
	///
	/// Works on interleaved samples; a Speed above 1 plays faster.
	/// </summary>
	internal sealed class TimeStretch
	{
		private readonly int _channels;
		private readonly int _hop;
		private readonly int _overlap;
		private readonly int _search;

		// `_in` holds input not yet dropped; `_analysis` is the read position
		// in it, in frames.
		private float[] _in = new float[0];
		private int _inFrames;
		/// <summary>
		/// Fractional so non-integer speeds add up without drift. At 48 kHz and Speed 1.25, each
		/// window advances 1800 frames.
		/// </summary>
		private double _analysis;

		// The stretched audio waiting to be taken.
		private float[] _out = new float[0];
		private readonly float[] _tail;
		private bool _haveTail;
		private int _outFrames;

		public float Speed = 1f;

		public TimeStretch(int sampleRate, int channels)
		{
			_channels = channels;

			// 30ms windows, a 10ms crossfade and an 8ms search either way.
			_hop = Math.Max(64, sampleRate * 30 / 1000);
			_overlap = Math.Max(32, sampleRate * 10 / 1000);
			_search = Math.Max(16, sampleRate * 8 / 1000);

			_tail = new float[_overlap * channels];
		}

		public void Reset()
		{
			_inFrames = 0;
			_outFrames = 0;
			_analysis = 0;
			_haveTail = false;
		}

		public void Put(byte[] pcm, int offset, int bytes)
		{
			// A trailing partial frame is dropped, not carried into the next call.
			int frames = bytes / (2 * _channels);

			Ensure(ref _in, (_inFrames + frames) * _channels);
			int at = _inFrames * _channels;
			for (int i = 0; i < frames * _channels; i++)
			{
				// Little-endian signed 16-bit, scaled to [-1, 1).
				_in[at + i] = (short)(pcm[offset + i * 2] | (pcm[offset + i * 2 + 1] << 8)) / 32768f;
			}
			_inFrames += frames;

			Process();
		}

		// Adds audio to the output as it is, without stretching it.
		public void Queue(byte[] pcm, int offset, int bytes)
		{
			int frames = bytes / (2 * _channels);

			Ensure(ref _out, (_outFrames + frames) * _channels);
			int at = _outFrames * _channels;
			for (int i = 0; i < frames * _channels; i++)
			{
				_out[at + i] = (short)(pcm[offset + i * 2] | (pcm[offset + i * 2 + 1] << 8)) / 32768f;
			}
			_outFrames += frames;
		}

		// Copies up to `maxFrames` of stretched audio to `destination` (16-bit,
		// interleaved) and removes it. Returns how many frames were copied.
		public int Take(short[] destination, int maxFrames)
		{
			// destination must hold at least maxFrames × channels samples.
			int frames = Math.Min(maxFrames, _outFrames);
			int take = frames * _channels;

			for (int i = 0; i < take; i++)
			{
				// Scaled by 32767 and clamped, so 1.0 becomes 32767.
				float f = _out[i] * 32767f;
				destination[i] = (short)(f > 32767f ? 32767f : f < -32768f ? -32768f : f);
			}

			Array.Copy(_out, take, _out, 0, _outFrames * _channels - take);
			_outFrames -= frames;
			return frames;
		}

		public int Buffered
		{
			get { return _outFrames; }
		}

		// Runs as much WSOLA as the audio already received allows, leaving its
		// state (the read position, the last emitted window) intact so it can
		// be called again once more audio arrives.
		private void Process()
		{
			int channels = _channels;
			// A window needs the whole search range ahead plus hop and overlap frames. At 48 kHz
			// that is _analysis + 2305 < _inFrames.
			while ((int)_analysis + _search + _hop + _overlap + 1 < _inFrames)
			{
				int target = (int)_analysis;
				int best = target;

				if (_haveTail)
				{
					double bestCorrelation = double.NegativeInfinity;
					int from = Math.Max(0, target - _search);
					int to = target + _search;
					// Every other position is tried, halving the work.
					for (int start = from; start <= to; start += 2)
					{
						double correlation = 0;
						// The tiny start keeps silence from dividing by zero.
						double energy = 1e-9;
						int at = start * channels;
						for (int i = 0; i < _overlap; i++)
						{
							float inSample = 0, tailSample = 0;
							// Channels are summed, so matching uses a mono mix.
							for (int c = 0; c < channels; c++)
							{
								inSample += _in[at + i * channels + c];
								tailSample += _tail[i * channels + c];
							}
							correlation += inSample * tailSample;
							energy += inSample * inSample;
						}

						// Normalised, so a candidate doesn't win just for
						// being louder.
						double score = correlation / Math.Sqrt(energy);
						if (score > bestCorrelation)
						{
							bestCorrelation = score;
							best = start;
						}
					}
				}

				Ensure(ref _out, (_outFrames + _hop) * channels);
				int outAt = _outFrames * channels;
				int inAt = best * channels;
				for (int i = 0; i < _hop; i++)
				{
					// The first window after Reset has no tail and is not faded in.
					float fade = i < _overlap && _haveTail ? (float)i / _overlap : 1f;
					for (int c = 0; c < channels; c++)
					{
						float newSample = _in[inAt + i * channels + c];
						_out[outAt + i * channels + c] = fade < 1f ? _tail[i * channels + c] * (1 - fade) + newSample * fade : newSample;
					}
				}
				_outFrames += _hop;

				// Remember the `_overlap` frames that follow the window just
				// written, for the next one's correlation and crossfade.
				Array.Copy(_in, (best + _hop) * channels, _tail, 0, _overlap * channels);
				_haveTail = true;

				// Each window outputs hop frames but moves the input hop × Speed. At Speed 2, 1440
				// frames out cover 2880 in.
				_analysis += _hop * (double)Speed;

				// Drop whatever has been fully passed, so `_in` doesn't grow.
				int consumed = Math.Min(_inFrames, (int)_analysis - _search - 1);
				if (consumed > 0)
				{
					Array.Copy(_in, consumed * channels, _in, 0, (_inFrames - consumed) * channels);
					_inFrames -= consumed;
					_analysis -= consumed;
				}
			}
		}

		private static void Ensure(ref float[] array, int size)
		{
			if (array.Length < size)
			{
				// Doubling keeps repeated small growth cheap.
				Array.Resize(ref array, Math.Max(size, array.Length * 2));
			}
		}
	}
}
