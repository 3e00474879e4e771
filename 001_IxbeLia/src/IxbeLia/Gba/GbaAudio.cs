using System;
using IxbeLia.Core;

namespace IxbeLia.Gba
{
    /// <summary>
    /// A console's sound: the core's stereo 16-bit frames, at the core's own rate, handed to the
    /// game's audio a video frame's worth at a time. A rate the output can't take is resampled.
    /// </summary>
    public sealed class GbaAudio : IDisposable
    {
        private readonly PcmOutput _out;
        private readonly int _rate;
        /// <summary>Source frames per output frame: 1 when the core's rate is played as it is.</summary>
        private readonly double _step;
        private readonly int _chunk;
        private readonly object _lock = new object();
        private short[] _pending;
        private int _pendingFrames;
        private long _submitted;
        private double _phase;
        private short _lastL, _lastR;
        private bool _disposed;

        /// <summary>0..1, applied to every sample as it goes out.</summary>
        public float Volume = 1f;

        public GbaAudio(double sampleRate, double fps)
        {
            // The output takes whole rates from 8 to 48 kHz; anything else is played at 48 kHz.
            double rounded = Math.Round(sampleRate);
            _rate = sampleRate >= 8000 && sampleRate <= 48000 && Math.Abs(rounded - sampleRate) < 0.01 ? (int)rounded : 48000;
            _step = sampleRate / _rate;
            // One buffer per frame of the machine, e.g. 32768 Hz at 59.73 fps gives 548 frames.
            _chunk = Math.Max(64, (int)Math.Ceiling(_rate / Math.Max(1.0, fps)));
            _pending = new short[_chunk * 2];
            _out = new PcmOutput(_rate, 2);
        }

        /// <summary>Seconds of sound handed over and not played yet.</summary>
        public double Queued
        {
            get
            {
                lock (_lock)
                {
                    if (_disposed) return 0;
                    long waiting = _submitted + _pendingFrames - _out.PlayedFrames;
                    return Math.Max(0, waiting) / (double)_rate;
                }
            }
        }

        /// <summary><paramref name="frames"/> stereo frames: 2 × frames shorts, left first.</summary>
        public void Submit(short[] stereo, int frames)
        {
            if (stereo == null || frames <= 0) return;
            float volume = Math.Max(0f, Math.Min(1f, Volume));
            lock (_lock)
            {
                if (_disposed) return;
                if (_step == 1.0)
                {
                    for (int i = 0; i < frames; i++) Put(stereo[i * 2], stereo[i * 2 + 1], volume);
                    return;
                }
                // Linear steps between the last frame of the previous batch and this batch's frames.
                for (int i = 0; i < frames; i++)
                {
                    short l = stereo[i * 2], r = stereo[i * 2 + 1];
                    while (_phase < 1.0)
                    {
                        Put((short)(_lastL + (l - _lastL) * _phase), (short)(_lastR + (r - _lastR) * _phase), volume);
                        _phase += _step;
                    }
                    _phase -= 1.0;
                    _lastL = l; _lastR = r;
                }
            }
        }

        private void Put(short l, short r, float volume)
        {
            _pending[_pendingFrames * 2] = (short)(l * volume);
            _pending[_pendingFrames * 2 + 1] = (short)(r * volume);
            if (++_pendingFrames < _chunk) return;
            _out.Submit(_pending, _pendingFrames * 2);
            _submitted += _pendingFrames;
            _pendingFrames = 0;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                _out.Dispose();
            }
        }
    }
}
