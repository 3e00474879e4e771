/*
 * Turns a framed image blob into one texture that plays back as a picture or a loop. The blob is
 * either fetched in numbered chunks and checked against its SHA-256, or parsed directly from
 * bytes. Parse keeps each frame's encoded bytes and delay, and decodes frame 0 at once. Update
 * uploads the waiting decoded frame when its delay is over, then asks a worker task to decode the
 * next frame. The two sides share _ready, _readyIndex and _decoding under _sync, so at most one
 * decoded frame waits and at most one decode runs at a time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Terraria;

namespace IxbeLia.Core
{
    /// <summary>
    /// A picture or a looping animation for the update screen.
    ///
    /// The client downloads it through /api/blob and checks the file against the recorded SHA-256.
    ///
    /// Format, little-endian: "ISAM", version, width, height, frame count, then per frame a delay
    /// in milliseconds, the image length and the image. Frames after the first are decoded in the
    /// background.
    /// </summary>
    public sealed class UpdateMedia
    {
        public const int MaxBytes = 48 * 1024 * 1024;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int FrameCount => _frames.Count;
        public bool Animated => _frames.Count > 1;
        public bool HasPicture => _texture != null && _shown >= 0;

        /// <summary>
        /// How far playback has come through the whole loop, from 0 to 1.
        /// </summary>
        public float PlaybackProgress
        {
            get
            {
                // Static media, or media with no frame shown yet, reports 0.
                if (!Animated || _shown < 0) return 0f;
                long total = 0;
                long before = 0;
                for (int i = 0; i < _delays.Count; i++)
                {
                    if (i < _shown) before += _delays[i];
                    total += _delays[i];
                }
                // The time on the current frame is capped at that frame's delay, so progress
                // stalls rather than running into the next frame's share while its decode is late.
                // With delays 100, 100 and 200, frame 1 shown and 150 ms elapsed: before 100,
                // current 100, total 400, giving 0.5.
                var current = Math.Min(_clock.ElapsedMilliseconds - _frameStartMs, (long)_delays[_shown]);
                return total > 0 ? MathHelper.Clamp((float)(before + current) / total, 0f, 1f) : 0f;
            }
        }

        private Texture2D _texture;
        private readonly List<byte[]> _frames = new List<byte[]>();
        private readonly List<int> _delays = new List<int>();
        private Color[] _ready;
        /// <summary>
        /// -1 means no frame uploaded yet; likewise -1 in _decoding means no decode running and in
        /// _readyIndex means no frame waiting.
        /// </summary>
        private int _shown = -1;
        private int _decoding = -1;
        private int _readyIndex = -1;
        private long _frameStartMs;
        private readonly System.Diagnostics.Stopwatch _clock = new System.Diagnostics.Stopwatch();
        private readonly object _sync = new object();

        /// <summary>
        /// Downloads the recorded blob and parses it. Returns null when the size, the hash or the
        /// header is wrong.
        /// </summary>
        /// <param name="downloadChunk">Downloads one chunk of the blob by its "/api" path.</param>
        public static UpdateMedia Download(Func<string, byte[]> downloadChunk, string sha256, long size, int chunks)
        {
            if (size <= 0 || size > MaxBytes || chunks <= 0 || string.IsNullOrEmpty(sha256))
                return null;
            // Size was checked against MaxBytes above, so the cast to int fits.
            using (var stream = new MemoryStream((int)size))
            {
                for (int i = 0; i < chunks; i++)
                {
                    var chunk = downloadChunk("/api/blob/" + sha256 + "/" + i);
                    stream.Write(chunk, 0, chunk.Length);
                    // The cap is checked after every chunk, whatever size was declared.
                    if (stream.Length > MaxBytes)
                        return null;
                }
                var data = stream.ToArray();
                using (var hasher = SHA256.Create())
                {
                    // Hex digits without dashes, compared ignoring case.
                    var actual = BitConverter.ToString(hasher.ComputeHash(data)).Replace("-", "");
                    if (!string.Equals(actual, sha256, StringComparison.OrdinalIgnoreCase))
                        return null;
                }
                return Parse(data);
            }
        }

        public static UpdateMedia Parse(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                // Four magic bytes, then version byte 1; anything else is rejected.
                if (reader.ReadByte() != 'I' || reader.ReadByte() != 'S' ||
                    reader.ReadByte() != 'A' || reader.ReadByte() != 'M' ||
                    reader.ReadByte() != 1)
                    return null;
                var media = new UpdateMedia
                {
                    Width = reader.ReadUInt16(),
                    Height = reader.ReadUInt16(),
                };
                var count = reader.ReadUInt16();
                // The fields are unsigned, so the lower bounds only reject zero.
                if (media.Width <= 0 || media.Height <= 0 || media.Width > 2048 || media.Height > 2048 ||
                    count <= 0)
                    return null;
                for (int i = 0; i < count; i++)
                {
                    var delay = reader.ReadUInt16();
                    var length = reader.ReadInt32();
                    if (length <= 0 || length > data.Length)
                        return null;
                    // Delays under 20 ms are raised to 20.
                    media._delays.Add(Math.Max(20, (int)delay));
                    media._frames.Add(reader.ReadBytes(length));
                }
                // Frame 0 is decoded right away so the first Update can show it without waiting
                // for a task.
                media._ready = media.Decode(0);
                media._readyIndex = 0;
                return media;
            }
        }

        /// <summary>
        /// Returns the current frame, switching to the next decoded one when the delay runs out.
        /// A static image is the same call with FrameCount == 1.
        /// </summary>
        public Texture2D Update()
        {
            if (_texture == null)
            {
                _texture = new Texture2D(Main.instance.GraphicsDevice, Width, Height);
                _clock.Start();
            }
            lock (_sync)
            {
                var next = (_shown + 1) % _frames.Count;
                var due = _shown < 0 || (Animated && _clock.ElapsedMilliseconds - _frameStartMs >= _delays[_shown]);
                // Swaps only when the waiting frame is the expected one: 0 at first, otherwise the
                // next. If that decode is not finished, the current frame stays up and the check
                // repeats on the next call.
                if (due && _ready != null && _readyIndex == (_shown < 0 ? 0 : next))
                {
                    _texture.SetData(_ready);
                    _shown = _readyIndex;
                    _ready = null;
                    _readyIndex = -1;
                    var now = _clock.ElapsedMilliseconds;
                    // The start time moves on by the delay of the frame just finished, which keeps
                    // the cadence. It resets to now when the loop restarts or the swap is over
                    // twice that delay late. With delay 100 and start 0: a swap at 105 gives 100,
                    // a swap at 250 gives 250.
                    _frameStartMs = _shown == 0 || now - _frameStartMs > 2 * _delays[Math.Max(0, _shown - 1)]
                        ? now
                        : _frameStartMs + _delays[Math.Max(0, _shown - 1)];
                }
            }
            // If no swap happened, this request returns early because a frame is already waiting
            // or decoding.
            if (Animated) RequestDecode((_shown + 1) % _frames.Count);
            return _texture;
        }

        private void RequestDecode(int index)
        {
            lock (_sync)
            {
                if (_ready != null || _decoding >= 0) return;
                _decoding = index;
            }
            Task.Run(() =>
            {
                Color[] pixels = null;
                // A failed decode is logged and clears _decoding, so the next Update retries it.
                try { pixels = Decode(index); }
                catch (Exception ex) { ClientLog.LogException(ex); }
                lock (_sync)
                {
                    _decoding = -1;
                    if (pixels != null) { _ready = pixels; _readyIndex = index; }
                }
            });
        }

        private Color[] Decode(int index)
        {
            var frame = Pixels.Decode(_frames[index]);
            // A frame whose size differs from the header is resized, so its colour array matches
            // the texture.
            return (frame.Width == Width && frame.Height == Height
                ? frame
                : frame.Resized(Width, Height, true)).ToColors(true);
        }

        /// <summary>
        /// Only the texture is released; a later Update would create a new one.
        /// </summary>
        public void Dispose()
        {
            _texture?.Dispose();
            _texture = null;
        }
    }
}
