/*
 * Plays one movie on two worker threads that share a media clock: the sound thread sets the clock
 * from how much sound the output has played, and the picture thread holds each decoded frame until
 * the clock reaches it. On Windows both threads decode through Media Foundation source readers,
 * the picture as 32-bit RGB and the sound as 16-bit PCM fed to winmm wave buffers; elsewhere each
 * thread reads raw RGBA or PCM from an ffmpeg process. Frames go into a front/back pair of pixel
 * arrays that Frame copies to a texture on the drawing thread. Control calls only change shared
 * fields that the threads poll: Seek posts a target each thread takes once, a speed change becomes
 * a sound restart, and a missing or finished sound switches the clock to wall time. Construct,
 * then call Start once; Stop or Dispose ends the threads, and Finished or Failed is raised from a
 * worker.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using IxbeLia.Core;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Video
{
    /// <summary>
    /// An embedded movie: decodes the picture on one thread and the sound on another (through
    /// Windows Media Foundation, or an ffmpeg pipe elsewhere) and, on Windows, plays the sound
    /// with winmm. The sound's clock drives the picture.
    /// </summary>
    internal sealed class VideoPlayback : IDisposable
    {
        /// <summary>
        /// WAVE_MAPPER: lets winmm pick the default output device for the format given to
        /// waveOutOpen.
        /// </summary>
        private const int WaveMapper = -1;
        private const int WHDR_DONE = 1;
        /// <summary>
        /// Size of the WAVEHDR block allocated for each buffer and passed to every header call; it
        /// is a multiple of four on both pointer sizes, which the zeroing loop in RunAudio relies
        /// on.
        /// </summary>
        private static readonly int _headerSize = IntPtr.Size * 3 + 20 + IntPtr.Size;
        /// <summary>
        /// Byte offset of the header's flags field, which sits after the data pointer, the 4-byte
        /// length, the 4-byte recorded count and the user pointer: 24 in a 64-bit process and 16 in
        /// a 32-bit one.
        /// </summary>
        private static readonly int _flagsOffset = IntPtr.Size * 2 + 8;
        private const int TimeBytes = 4; // winmm TIME_BYTES
        /// <summary>
        /// Number of wave headers cycled through; with 50 ms per buffer, at most about 400 ms of
        /// sound is queued at the device.
        /// </summary>
        private const int BufferCount = 8;

        /// <summary>
        /// Matches the winmm MMTIME layout for a byte position: the type word, then the union,
        /// whose first four bytes hold the byte count when the type is TIME_BYTES; Pad fills out
        /// the rest of the union.
        /// </summary>
        private struct MmTime
        {
            public int WType;
            public uint Cb;
            public int Pad;
        }

        /// <summary>
        /// The PCM format handed to waveOutOpen; RunAudio fills it for 16-bit samples at the
        /// decoder's rate and channel count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WaveFormatEx
        {
            public short WFormatTag;
            public short NChannels;
            public int NSamplesPerSec;
            public int NAvgBytesPerSec;
            public short NBlockAlign;
            public short WBitsPerSample;
            public short CbSize;
        }

        [DllImport("winmm.dll", EntryPoint = "waveOutOpen")]
        private static extern int WaveOutOpen(out IntPtr handle, int deviceId, ref WaveFormatEx format, IntPtr callback, IntPtr instance, int flags);

        [DllImport("winmm.dll", EntryPoint = "waveOutPrepareHeader")]
        private static extern int WaveOutPrepareHeader(IntPtr handle, IntPtr header, int size);

        [DllImport("winmm.dll", EntryPoint = "waveOutUnprepareHeader")]
        private static extern int WaveOutUnprepareHeader(IntPtr handle, IntPtr header, int size);

        [DllImport("winmm.dll", EntryPoint = "waveOutWrite")]
        private static extern int WaveOutWrite(IntPtr handle, IntPtr header, int size);

        [DllImport("winmm.dll", EntryPoint = "waveOutPause")]
        private static extern int WaveOutPause(IntPtr handle);

        [DllImport("winmm.dll", EntryPoint = "waveOutRestart")]
        private static extern int WaveOutRestart(IntPtr handle);

        [DllImport("winmm.dll", EntryPoint = "waveOutReset")]
        private static extern int WaveOutReset(IntPtr handle);

        [DllImport("winmm.dll", EntryPoint = "waveOutClose")]
        private static extern int WaveOutClose(IntPtr handle);

        [DllImport("winmm.dll", EntryPoint = "waveOutGetPosition")]
        private static extern int WaveOutGetPosition(IntPtr handle, ref MmTime time, int size);

        /// <summary>
        /// Either input may be null: a null picture input leaves HasVideo false, and a null sound
        /// input makes Start switch the clock to wall time.
        /// </summary>
        private readonly MediaInput _videoInput;
        private readonly MediaInput _audioInput;
        private readonly Thread _videoThread;
        private readonly Thread _audioThread;
        private readonly object _clockLock = new object();
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        /// <summary>
        /// Written by the control methods and read by both worker threads, which poll them in their
        /// loops instead of being signalled.
        /// </summary>
        private volatile bool _stop;
        private volatile bool _paused;
        /// <summary>
        /// Pending seek targets in 100 ns ticks, with -1 meaning none; Seek writes both, and each
        /// worker takes its own with Interlocked.Exchange, so a request is consumed once.
        /// </summary>
        private long _videoSeek = -1, _audioSeek = -1;
        private volatile float _volume;
        private volatile float _speed;
        /// <summary>
        /// Set by the Speed setter; the sound thread clears it and turns it into a seek to the
        /// current position, so decoding restarts at the new rate.
        /// </summary>
        private volatile bool _speedChanged;

        /// <summary>
        /// The position is _clockTicks plus the wall time since _clockStamp (a Stopwatch tick
        /// count) scaled by the speed; all four clock fields are guarded by _clockLock.
        /// </summary>
        private long _clockTicks;     // media position when the clock stopped/started
        private long _clockStamp;
        /// <summary>
        /// False while the position must hold still, such as after a seek until the sound reports
        /// that it is playing.
        /// </summary>
        private bool _clockRunning;
        private bool _clockFree;      // sound is done or absent: the clock runs on wall time

        private volatile int _audioState; // 0 = loading, 1 = playing, 2 = no sound
        /// <summary>
        /// Set when each stream reaches its end; Seek clears both, and Ended combines them with
        /// whether each stream is present.
        /// </summary>
        private volatile bool _audioDone;
        private volatile bool _videoDone;
        /// <summary>
        /// True when the sound thread has nothing queued at the output yet still has more to read,
        /// which IsBuffering reports as waiting.
        /// </summary>
        private volatile bool _audioStarved;
        /// <summary>
        /// Read and written through Interlocked because this 64-bit value is set from the decoder
        /// threads and read by callers.
        /// </summary>
        private long _durationTicks;

        /// <summary>
        /// Two pixel arrays swapped on each published frame: the decoder fills _back outside the
        /// lock, then under _frameLock makes it _front for Frame to upload, and the old front
        /// becomes the next back.
        /// </summary>
        private uint[] _front, _back;
        private readonly object _frameLock = new object();
        private int _frontWidth, _frontHeight;
        /// <summary>
        /// Set by a publish and cleared by Frame after uploading, so an unchanged frame is not
        /// copied to the texture again.
        /// </summary>
        private bool _newFrame;
        private Texture2D _texture;

        /// <summary>
        /// Holds the message of the failure that stopped playback, alongside the Failed event.
        /// </summary>
        private volatile string _error;
        /// <summary>
        /// 0 or 1, swapped with Interlocked so that Finished is raised once, until a Seek puts it
        /// back to 0.
        /// </summary>
        private int _finishedRaised;

        /// <summary>
        /// Both events are raised on a worker thread, not on the thread that called Start.
        /// </summary>
        public event Action Finished;
        public event Action<string> Failed;

        public bool IsPaused { get { return _paused; } }
        public bool HasPicture { get; private set; }
        public bool HasVideo { get; private set; }
        public bool HasSound { get { return _audioState == 1; } }
        public int VideoWidth { get; private set; }
        public int VideoHeight { get; private set; }

        /// <summary>
        /// True when each stream is either finished or absent: a file with no picture ends with its
        /// sound, and one whose sound was given up (state 2) ends with its picture.
        /// </summary>
        public bool Ended { get { return ((_videoDone || !HasVideo) && (_audioDone || _audioState == 2)); } }

        /// <summary>True while the needed media is still arriving.</summary>
        public bool IsBuffering
        {
            get
            {
                // Paused or finished playback is never reported as buffering, whatever the caches
                // say.
                if (_paused || Ended)
                {
                    return false;
                }
                if (_videoInput?.Cache?.Waiting == true || _audioInput?.Cache?.Waiting == true)
                {
                    return true;
                }
                // A movie with a picture stream counts as buffering until a publish has produced
                // its first frame.
                if (!HasPicture && HasVideo)
                {
                    return true;
                }
                // Sound counts only while it is actually playing, has run out of queued buffers
                // and still has data to read.
                return _audioState == 1 && _audioStarved && !_audioDone;
            }
        }

        public float Volume
        {
            get { return _volume; }
            // Clamped to 0..1; both sound paths square it before scaling samples, so 0.5 gives a
            // quarter of the amplitude.
            set { _volume = Math.Max(0, Math.Min(1, value)); }
        }

        public float Speed
        {
            get { return _speed; }
            set
            {
                // Clamped to 0.25..3; a change under 0.001 is ignored, so setting the same value
                // again does not restart the sound.
                float next = Math.Max(0.25f, Math.Min(3, value));
                if (Math.Abs(next - _speed) < 0.001f)
                {
                    return;
                }
                // The position is taken at the old speed and restamped before the speed changes,
                // so time already played is not rescaled; _clockLock is re-entrant, so reading
                // PositionTicks inside it is allowed.
                lock (_clockLock)
                {
                    _clockTicks = PositionTicks;
                    _clockStamp = _watch.ElapsedTicks;
                    _speed = next;
                }
                // The sound thread picks this up and restarts decoding at the position just fixed.
                _speedChanged = true;
            }
        }

        /// <summary>
        /// A negative clock value is reported as zero.
        /// </summary>
        public TimeSpan Position { get { return TimeSpan.FromTicks(Math.Max(0, PositionTicks)); } }
        public TimeSpan Duration { get { return TimeSpan.FromTicks(Interlocked.Read(ref _durationTicks)); } }

        /// <summary>
        /// Only prepares the state and the two threads; nothing decodes until Start runs.
        /// </summary>
        public VideoPlayback(MediaInput video, MediaInput audio, TimeSpan start, float volume, float speed, bool paused)
        {
            _videoInput = video;
            _audioInput = audio;
            _volume = volume;
            _speed = Math.Max(0.25f, Math.Min(3, speed));
            _paused = paused;
            // The clock begins frozen at the start position, because _clockRunning stays false
            // until the sound reports or the clock is made free.
            _clockTicks = start.Ticks;
            _clockStamp = _watch.ElapsedTicks;
            // A start at zero posts no seek, so both readers begin at the file's start without
            // repositioning.
            if (start > TimeSpan.Zero)
            {
                _videoSeek = start.Ticks;
                _audioSeek = start.Ticks;
            }
            _videoThread = new Thread(RunVideo) { IsBackground = true, Name = "IxbeLia Video Picture" };
            _audioThread = new Thread(RunAudio) { IsBackground = true, Name = "IxbeLia Video Sound", Priority = ThreadPriority.AboveNormal };
            // The apartment must be chosen before Thread.Start, so it is set here rather than in
            // Start.
            _videoThread.SetApartmentState(ApartmentState.MTA);
            _audioThread.SetApartmentState(ApartmentState.MTA);
        }

        /// <summary>Takes a duration known before the file has opened, unless one is already set.</summary>
        public void SetDuration(TimeSpan duration)
        {
            // Only a positive value is taken, and only while no duration is known; the Media
            // Foundation picture reader later overwrites it with the file's own duration, while
            // the sound reader and the ffmpeg paths keep it.
            if (duration > TimeSpan.Zero && Interlocked.Read(ref _durationTicks) <= 0)
            {
                Interlocked.Exchange(ref _durationTicks, duration.Ticks);
            }
        }

        /// <summary>
        /// Call once after construction; a second call would throw from Thread.Start for any worker
        /// already started.
        /// </summary>
        public void Start()
        {
            // HasVideo is set before the threads start because the sound thread reads it to decide
            // whether a failed sound may be dropped.
            HasVideo = _videoInput != null;
            if (_videoInput != null)
            {
                _videoThread.Start();
            }
            if (_audioInput != null)
            {
                _audioThread.Start();
            }
            else
            {
                // With no sound input the clock has nothing to follow, so it runs on wall time
                // from the start.
                _audioState = 2;
                UseFreeClock();
            }
        }

        public void Pause()
        {
            // The current position is frozen into _clockTicks; the sound thread notices _paused on
            // its next pass and pauses the device.
            lock (_clockLock)
            {
                _clockTicks = PositionTicks;
                _clockStamp = _watch.ElapsedTicks;
                _paused = true;
            }
        }

        public void Resume()
        {
            lock (_clockLock)
            {
                // Only the stamp moves, so the time spent paused is not added to the position.
                _clockStamp = _watch.ElapsedTicks;
                _paused = false;
            }
        }

        public void Seek(TimeSpan position)
        {
            long ticks = Math.Max(0, position.Ticks);
            long duration = Interlocked.Read(ref _durationTicks);
            if (duration > 0)
            {
                // Example: for a 60 s file, a request for 70 s becomes 59.5 s; in a file under
                // half a second every seek clamps to 0.
                ticks = Math.Min(ticks, Math.Max(0, duration - 5000000)); // never quite at the end
            }
            lock (_clockLock)
            {
                _clockTicks = ticks;
                _clockStamp = _watch.ElapsedTicks;
                // With a sound-driven clock the position holds at the target until the sound
                // thread reports playback; a free clock carries on at once.
                _clockRunning = _clockFree;
            }
            // Clearing the done flags and the finished latch lets a seek after the end play again
            // and raise Finished once more.
            _audioDone = false;
            _videoDone = false;
            _finishedRaised = 0;
            // Each thread picks up its target on its next loop pass; until then it may still
            // decode at the old position.
            Interlocked.Exchange(ref _videoSeek, ticks);
            Interlocked.Exchange(ref _audioSeek, ticks);
        }

        public void Stop()
        {
            // Only raises the flag; the threads leave their loops at their next check and release
            // their own resources, and this call does not wait for them.
            _stop = true;
        }

        public void Dispose()
        {
            // The texture is disposed here on the caller's thread; the worker threads tear down
            // their decoders themselves as they exit.
            _stop = true;
            _texture?.Dispose();
            _texture = null;
        }

        private long PositionTicks
        {
            get
            {
                lock (_clockLock)
                {
                    // A stopped or paused clock returns the stored position unchanged.
                    if (!_clockRunning || _paused)
                    {
                        return _clockTicks;
                    }
                    // Between reports from the sound the wall clock carries the position, but
                    // only a bounded distance past the last report, so a sound that stalls
                    // cannot run the picture away from it.
                    long elapsed = (_watch.ElapsedTicks - _clockStamp) * 10000000 / Stopwatch.Frequency;
                    // Elapsed is first converted from Stopwatch ticks to 100 ns ticks; with the
                    // sound in charge it is capped at 125 ms, so 300 ms without a report still
                    // advances only 125 ms.
                    if (!_clockFree)
                    {
                        elapsed = Math.Min(elapsed, 1250000); // 125 ms after the sound
                    }
                    // Example: a stored 5 s, 100 ms elapsed and speed 1.5 give 5 s + 150 ms = 5.15
                    // s.
                    return _clockTicks + (long)(elapsed * _speed);
                }
            }
        }

        /// <summary>
        /// Hands the clock to wall time at the position it shows now; a second call is ignored, so
        /// a free clock is not re-anchored.
        /// </summary>
        private void UseFreeClock()
        {
            lock (_clockLock)
            {
                if (_clockFree)
                {
                    return;
                }
                _clockTicks = PositionTicks;
                _clockStamp = _watch.ElapsedTicks;
                _clockFree = true;
                _clockRunning = true;
            }
        }

        /// <summary>
        /// The sound thread's report of the position and of whether it advances between reports. It
        /// is ignored once the clock is free, so seeks and restarts clear _clockFree first to take
        /// the clock back.
        /// </summary>
        private void SetClockFromSound(long ticks, bool running)
        {
            lock (_clockLock)
            {
                if (_clockFree)
                {
                    return;
                }
                _clockTicks = ticks;
                _clockStamp = _watch.ElapsedTicks;
                _clockRunning = running;
            }
        }

        /// <summary>The newest picture, uploaded to a texture. Called when drawing.</summary>
        public Texture2D Frame(GraphicsDevice device)
        {
            // The upload runs under the same lock as the swap in the publish methods, so the front
            // array is not replaced mid-copy; this returns null until the first frame arrives, and
            // the previous texture when nothing new came.
            lock (_frameLock)
            {
                if (_newFrame && _front != null)
                {
                    // A new texture is created only when the picture size differs, such as after a
                    // format change.
                    if (_texture == null || _texture.Width != _frontWidth || _texture.Height != _frontHeight)
                    {
                        _texture?.Dispose();
                        _texture = new Texture2D(device, _frontWidth, _frontHeight, false, SurfaceFormat.Color);
                    }
                    _texture.SetData(_front, 0, _frontWidth * _frontHeight);
                    _newFrame = false;
                }
            }
            return _texture;
        }

        private void RunVideo()
        {
            // Other systems take the ffmpeg path instead of Media Foundation.
            if (!HostOS.IsWindows)
            {
                RunVideoPortable();
                return;
            }
            MediaInterop.IMFSourceReader reader = null;
            bool mediaStarted = false;
            try
            {
                // Each worker thread pairs its own startup with a shutdown in its finally block.
                MediaInterop.Check(MediaInterop.MFStartup(0x20070, 0), "MFStartup");
                mediaStarted = true;
                MediaInterop.IMFAttributes attributes;
                MediaInterop.Check(MediaInterop.MFCreateAttributes(out attributes, 1), "MFCreateAttributes");
                // Lets the source reader convert decoded frames to the RGB32 type requested below.
                attributes.SetUINT32(MediaInterop.EnableAdvancedVideoProcessing, 1);
                reader = _videoInput.CreateReader(attributes);
                MediaInterop.Release(attributes);
                reader.SetStreamSelection(-2, false); // all streams
                MediaInterop.Check(reader.SetStreamSelection(-4, true), "This file has no picture"); // first video stream

                MediaInterop.IMFMediaType wanted;
                MediaInterop.Check(MediaInterop.MFCreateMediaType(out wanted), "MFCreateMediaType");
                wanted.SetGUID(MediaInterop.MajorType, MediaInterop.MediaTypeVideo);
                wanted.SetGUID(MediaInterop.Subtype, MediaInterop.VideoFormatRgb32);
                // The decoder output is 32-bit RGB, so Publish only has to reorder bytes.
                MediaInterop.Check(reader.SetCurrentMediaType(-4, IntPtr.Zero, wanted), "Windows cannot decode this video format");
                MediaInterop.Release(wanted);

                int width, height, stride;
                ReadVideoFormat(reader, out width, out height, out stride);

                MediaInterop.PropVariant prop;
                // The file's duration from the media source replaces any value set earlier.
                if (reader.GetPresentationAttribute(-1, MediaInterop.Duration, out prop) >= 0 && prop.HVal > 0) // the media source
                {
                    Interlocked.Exchange(ref _durationTicks, prop.HVal);
                }

                // The first frame after the start or a seek is shown without waiting for the
                // clock, so a picture appears even before the sound has started; firstStamp holds
                // the seek target used to drop earlier frames.
                bool first = true;
                long firstStamp = -1;
                while (!_stop)
                {
                    // Taking the request resets it to -1, so each seek repositions the reader
                    // once.
                    long jump = Interlocked.Exchange(ref _videoSeek, -1);
                    if (jump >= 0)
                    {
                        MediaInterop.PropVariant p = new MediaInterop.PropVariant { Vt = 20, HVal = jump };
                        // The reader may land before the target; firstStamp then makes the loop
                        // drop the early frames.
                        reader.SetCurrentPosition(Guid.Empty, ref p);
                        firstStamp = jump;
                        first = true;
                        _videoDone = false;
                    }
                    // After the end the thread idles, polling every 20 ms for a seek or a stop.
                    if (_videoDone)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    int readResult;
                    int flags;
                    long timestamp;
                    MediaInterop.IMFSample sample;
                    // ReadSample blocks until it has a sample, a gap or the end of the stream.
                    int result = reader.ReadSample(-4, 0, out readResult, out flags, out timestamp, out sample);
                    if (result < 0)
                    {
                        throw new InvalidOperationException("The picture stopped decoding (0x" + result.ToString("X8") + ").");
                    }
                    if ((flags & 0x00000020) != 0) // the format changed
                    {
                        ReadVideoFormat(reader, out width, out height, out stride);
                    }
                    if ((flags & 0x00000002) != 0) // end of stream
                    {
                        MediaInterop.Release(sample);
                        _videoDone = true;
                        // Finished is raised here only when the sound is absent or done too;
                        // otherwise the sound thread raises it when the sound ends.
                        if (_audioState != 1 || _audioDone)
                        {
                            CheckFinished();
                        }
                        continue;
                    }
                    if (sample == null)
                    {
                        continue; // a gap in the data
                    }
                    try
                    {
                        // Inside the try, continue still releases the sample through the finally
                        // block.
                        if (Interlocked.Read(ref _videoSeek) >= 0)
                        {
                            continue; // a seek arrived while reading
                        }
                        if (firstStamp >= 0)
                        {
                            // Example: a seek to 10 s that lands on a key frame at 8 s drops
                            // frames until 9.95 s, the first within 50 ms of the target.
                            if (timestamp < firstStamp - 500000)
                            {
                                continue; // still before the place the seek asked for
                            }
                            firstStamp = -1;
                        }
                        // A frame that WaitForClock rejects, because it is too late or a seek or
                        // stop came, is dropped without being shown.
                        if (!first && !WaitForClock(timestamp))
                        {
                            continue;
                        }
                        Publish(sample, width, height, stride);
                        first = false;
                    }
                    finally
                    {
                        MediaInterop.Release(sample);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors after Stop are swallowed; otherwise the message is kept, both threads are
                // told to stop, and Failed is raised on this worker thread.
                if (!_stop)
                {
                    _error = ex.Message;
                    _stop = true;
                    Failed?.Invoke(ex.Message);
                }
            }
            finally
            {
                MediaInterop.Release(reader);
                if (mediaStarted)
                {
                    MediaInterop.MFShutdown();
                }
            }
        }

        /// <summary>Holds a frame until the clock has arrived, so the picture keeps the sound's
        /// pace. A frame that is already late is shown at once.</summary>
        private bool WaitForClock(long timestamp)
        {
            // A pending seek or a stop ends the wait with false, so the caller drops the frame and
            // handles the seek.
            while (!_stop && Interlocked.Read(ref _videoSeek) < 0)
            {
                if (_audioState == 0)
                {
                    Thread.Sleep(5);
                    continue; // the sound has not started, so the clock is still frozen
                }
                long clock = PositionTicks;
                long wait = (timestamp - clock);
                // Anything due within 4 ms, or already late, is shown unless it is 120 ms or more
                // late. Example: a frame 30 ms ahead sleeps min(10, 15) = 10 ms, then 10 ms, then
                // 5 ms and smaller steps until it is within 4 ms; a frame 150 ms late is dropped.
                if (wait <= 40000)
                {
                    return wait > -1200000; // drop what is 120+ ms late
                }
                Thread.Sleep((int)Math.Max(1, Math.Min(10, wait / 10000 / 2)));
            }
            return false;
        }

        private void ReadVideoFormat(MediaInterop.IMFSourceReader reader, out int width, out int height, out int stride)
        {
            MediaInterop.IMFMediaType current;
            MediaInterop.Check(reader.GetCurrentMediaType(-4, out current), "GetCurrentMediaType");
            long size;
            // The frame size attribute packs the width into the upper 32 bits and the height into
            // the lower 32.
            current.GetUINT64(MediaInterop.FrameSize, out size);
            width = (int)(size >> 32);
            height = (int)(size & 0xffffffff);
            int st;
            // Without a reported default stride, tightly packed 4-byte pixels are assumed; a
            // negative stride means rows stored bottom-up, which Publish handles.
            stride = current.GetUINT32(MediaInterop.DefaultStride, out st) >= 0 ? st : width * 4;
            MediaInterop.Release(current);
            // The 8192 limit on each side keeps width * height * 4 well inside int range for the
            // pixel arrays.
            if (width <= 0 || height <= 0 || width > 8192 || height > 8192)
            {
                throw new InvalidOperationException("Unsupported picture size " + width + "x" + height + ".");
            }
            // Set only after the check, so callers never see a size that was refused.
            VideoWidth = width;
            VideoHeight = height;
        }

        private unsafe void Publish(MediaInterop.IMFSample sample, int width, int height, int stride)
        {
            MediaInterop.IMFMediaBuffer buffer;
            // A failure to convert or lock skips the frame silently, and the previous picture
            // stays on screen.
            if (sample.ConvertToContiguousBuffer(out buffer) < 0)
            {
                return;
            }
            try
            {
                IntPtr data;
                int max, length;
                if (buffer.Lock(out data, out max, out length) < 0)
                {
                    return;
                }
                try
                {
                    // Example: 640x480 with a stride of 2560 but a 1,200,000-byte buffer needs
                    // 1,228,800 bytes, so rows are taken as 1,200,000 / 480 = 2500 bytes, which is
                    // under 2560, and the frame is skipped.
                    int rowBytes = Math.Abs(stride);
                    if (rowBytes < width * 4 || (long)rowBytes * height > length)
                    {
                        rowBytes = length / height; // a frame without a tidy stride
                        if (rowBytes < width * 4)
                        {
                            return;
                        }
                    }
                    int pixels = width * height;
                    // The back array is reused when it is large enough, so after the first two
                    // frames playback at one size allocates nothing here.
                    uint[] bits = _back;
                    if (bits == null || bits.Length < pixels)
                    {
                        bits = new uint[pixels];
                    }
                    byte* src = (byte*)data;
                    fixed (uint* dst = bits)
                    {
                        for (int row = 0; row < height; row++)
                        {
                            // For a negative stride, output row 0 is read from the last row in the
                            // buffer, which turns a bottom-up image upright.
                            uint* from = (uint*)(src + (long)(stride < 0 ? (height - 1 - row) : row) * rowBytes);
                            uint* to = dst + (long)row * width;
                            for (int x = 0; x < width; x++)
                            {
                                // BGRX arrives, and the renderer wants RGBA with alpha 1
                                uint p = from[x];
                                // Example: p = 0x00112233 (red 0x11, green 0x22, blue 0x33)
                                // becomes 0xFF332211, which as little-endian bytes reads 11 22 33
                                // FF: red, green, blue, alpha.
                                to[x] = 0xff000000u | (p & 0x0000ff00u) | ((p >> 16) & 0xff) | ((p & 0xff) << 16);
                            }
                        }
                    }
                    // Only the swap is locked; the conversion above runs outside it, so Frame is
                    // not held up.
                    lock (_frameLock)
                    {
                        _back = _front;
                        _front = bits;
                        _frontWidth = width;
                        _frontHeight = height;
                        _newFrame = true;
                    }
                    HasPicture = true;
                }
                finally
                {
                    buffer.Unlock();
                }
            }
            finally
            {
                MediaInterop.Release(buffer);
            }
        }

        private void RunAudio()
        {
            if (!HostOS.IsWindows)
            {
                RunAudioPortable();
                return;
            }
            MediaInterop.IMFSourceReader reader = null;
            IntPtr handle = IntPtr.Zero;
            // Unmanaged header and sample memory for each buffer; the finally block frees whatever
            // was allocated, even after a failure partway through the setup loop.
            IntPtr[] headers = new IntPtr[BufferCount];
            IntPtr[] buffers = new IntPtr[BufferCount];
            bool mediaStarted = false;
            try
            {
                MediaInterop.Check(MediaInterop.MFStartup(0x20070, 0), "MFStartup");
                mediaStarted = true;
                // The inner try lets a failure to open or convert the sound be dropped when there
                // is a picture; a sound-only file still fails through the outer catch.
                try
                {
                    reader = _audioInput.CreateReader(null);
                    reader.SetStreamSelection(-2, false); // all streams
                    MediaInterop.Check(reader.SetStreamSelection(-3, true), "no sound"); // first audio stream
                    MediaInterop.IMFMediaType pcm;
                    MediaInterop.Check(MediaInterop.MFCreateMediaType(out pcm), "MFCreateMediaType");
                    pcm.SetGUID(MediaInterop.MajorType, MediaInterop.MediaTypeAudio);
                    pcm.SetGUID(MediaInterop.Subtype, MediaInterop.AudioFormatPcm);
                    pcm.SetUINT32(MediaInterop.AudioBitsPerSample, 16);
                    MediaInterop.Check(reader.SetCurrentMediaType(-3, IntPtr.Zero, pcm), "unsupported sound");
                    MediaInterop.Release(pcm);
                }
                catch (Exception) when (!_stop && HasVideo)
                {
                    _audioState = 2; // recycled sound, or none at all: the picture carries on alone
                    // The clock then runs on wall time; returning still runs the outer finally,
                    // which shuts Media Foundation down.
                    UseFreeClock();
                    return;
                }

                MediaInterop.IMFMediaType format;
                MediaInterop.Check(reader.GetCurrentMediaType(-3, out format), "GetCurrentMediaType");
                int channels;
                int rate;
                format.GetUINT32(MediaInterop.AudioChannels, out channels);
                format.GetUINT32(MediaInterop.AudioSampleRate, out rate);
                MediaInterop.Release(format);
                // Layouts outside 1..8 channels, or under 4000 Hz, are refused.
                if (channels < 1 || channels > 8 || rate < 4000)
                {
                    throw new InvalidOperationException("Unsupported sound layout (" + channels + " channels, " + rate + " Hz).");
                }

                MediaInterop.PropVariant prop;
                // Taken only when no duration is known yet, so the picture reader's value stays.
                if (reader.GetPresentationAttribute(-1, MediaInterop.Duration, out prop) >= 0 && prop.HVal > 0 && Interlocked.Read(ref _durationTicks) <= 0)
                {
                    Interlocked.Exchange(ref _durationTicks, prop.HVal);
                }

                // 16-bit samples: two bytes per channel in each frame, so 4 bytes for stereo.
                int frameBytes = (int)channels * 2;
                // Example: stereo at 48000 Hz gives a block of 4 bytes and 192,000 bytes a second.
                WaveFormatEx out16 = new WaveFormatEx
                {
                    WFormatTag = 1,
                    NChannels = (short)channels,
                    NSamplesPerSec = (int)rate,
                    NAvgBytesPerSec = (int)(rate * frameBytes),
                    NBlockAlign = (short)frameBytes,
                    WBitsPerSample = 16
                };
                // No callback is registered; finished buffers are found by polling the WHDR_DONE
                // flag in each header.
                MediaInterop.Check(WaveOutOpen(out handle, WaveMapper, ref out16, IntPtr.Zero, IntPtr.Zero, 0), "No audio output device");

                // Example: 48000 Hz gives 2400 frames, which is 9600 bytes for stereo; at 4000 Hz
                // rate/20 is 200, so the 256 floor applies.
                int bufferFrames = Math.Max(256, (int)rate / 20); // 50 ms a buffer
                int bufferBytes = bufferFrames * frameBytes;
                for (int i = 0; i < BufferCount; i++)
                {
                    buffers[i] = Marshal.AllocHGlobal(bufferBytes);
                    headers[i] = Marshal.AllocHGlobal(_headerSize);
                    // Each header is zeroed first, then given its data pointer at offset 0 and its
                    // length right after it.
                    for (int b = 0; b < _headerSize; b += 4)
                    {
                        Marshal.WriteInt32(headers[i], b, 0);
                    }
                    Marshal.WriteIntPtr(headers[i], 0, buffers[i]);
                    Marshal.WriteInt32(headers[i], IntPtr.Size, bufferBytes);
                    WaveOutPrepareHeader(handle, headers[i], _headerSize);
                    // Marking each header done after preparing it puts it in the same state as a
                    // buffer the device has finished with.
                    Marshal.WriteInt32(headers[i], _flagsOffset, Marshal.ReadInt32(headers[i], _flagsOffset) | WHDR_DONE);
                }
                // queued[i] is true from the write until the device sets WHDR_DONE on that header.
                bool[] queued = new bool[BufferCount];
                TimeStretch stretch = new TimeStretch(rate, (int)channels);
                short[] samples = new short[bufferFrames * (int)channels];
                // pending holds the last decoded run of bytes, and pendingPos how much of it has
                // gone to the stretcher.
                byte[] pending = new byte[0];
                int pendingPos = 0;
                bool readerDone = false;
                bool paused = false;
                // time is the source position that device byte zero stands for; the clock is time
                // plus what has played, scaled by the speed.
                long time = _clockTicks;
                float lastSpeed = _speed;
                // firstStamp is the timestamp of the first run after a start or restart; skipBytes
                // is how much decoded sound lies before the requested position.
                long firstStamp = -1;
                long skipBytes = 0;
                // From here WaitForClock stops sleeping blindly and compares frames against the
                // clock.
                _audioState = 1;

                while (!_stop)
                {
                    long jump = Interlocked.Exchange(ref _audioSeek, -1);
                    bool swap = _speedChanged;
                    // A speed change becomes a seek to the current position, so sound queued at
                    // the old rate is discarded and the stretch restarts at the new rate.
                    if (jump < 0 && swap)
                    {
                        _speedChanged = false;
                        jump = PositionTicks;
                    }
                    if (jump >= 0)
                    {
                        // waveOutReset returns all queued buffers and restarts the device byte
                        // position from zero, which is why time is set to the target below.
                        WaveOutReset(handle);
                        for (int i = 0; i < BufferCount; i++)
                        {
                            queued[i] = false;
                        }
                        MediaInterop.PropVariant p = new MediaInterop.PropVariant { Vt = 20, HVal = jump };
                        reader.SetCurrentPosition(Guid.Empty, ref p);
                        pending = new byte[0];
                        pendingPos = 0;
                        stretch.Reset();
                        lastSpeed = _speed;
                        stretch.Speed = lastSpeed;
                        time = jump;
                        firstStamp = -1;
                        skipBytes = 0;
                        readerDone = false;
                        _audioDone = false;
                        // The clock is taken back from wall time and held at the target until the
                        // first buffers play.
                        lock (_clockLock)
                        {
                            _clockFree = false;
                        }
                        SetClockFromSound(jump, false);
                        // After the reset the device is paused again when playback is paused.
                        if (paused)
                        {
                            WaveOutPause(handle);
                        }
                    }
                    // paused mirrors _paused, so the device is paused or restarted only when the
                    // value changes.
                    if (_paused != paused)
                    {
                        paused = _paused;
                        if (paused) WaveOutPause(handle); else WaveOutRestart(handle);
                    }

                    bool anyQueued = false;
                    for (int i = 0; i < BufferCount; i++)
                    {
                        // A slot whose header has WHDR_DONE set again has finished playing and is
                        // free to refill.
                        if (queued[i] && (Marshal.ReadInt32(headers[i], _flagsOffset) & WHDR_DONE) != 0)
                        {
                            queued[i] = false;
                        }
                        if (queued[i])
                        {
                            anyQueued = true;
                            continue;
                        }
                        if (readerDone && stretch.Buffered == 0)
                        {
                            continue; // everything is played
                        }
                        // The stretcher is filled to at least one buffer's worth of frames before
                        // a buffer is taken from it.
                        while (!readerDone && !_stop && stretch.Buffered < bufferFrames)
                        {
                            // An exhausted run triggers the next read; a read that returns nothing
                            // loops back and reads again unless it reported the end.
                            if (pendingPos >= pending.Length)
                            {
                                long atTicks;
                                pending = ReadSound(reader, out readerDone, out atTicks);
                                pendingPos = 0;
                                // Example: a seek to 10 s whose first run starts at 9.98 s, at
                                // 48000 Hz stereo, skips 200,000 ticks * 48000 / 10,000,000 = 960
                                // frames, or 3840 bytes.
                                if (firstStamp < 0 && atTicks >= 0 && pending.Length > 0)
                                {
                                    firstStamp = atTicks;
                                    // A run that starts after the target moves time forward
                                    // instead, so the clock matches the sound that will actually
                                    // play.
                                    if (atTicks > time)
                                    {
                                        time = atTicks;
                                        SetClockFromSound(time, false); // a recycled sound can begin late
                                    }
                                    else
                                    {
                                        skipBytes = (long)(time - atTicks) * rate / 10000000 * frameBytes;
                                    }
                                }
                                // The skip is applied to each new run until it is used up, in
                                // whole frames; a run shorter than the remaining skip is passed
                                // over entirely.
                                if (skipBytes > 0 && pending.Length > 0)
                                {
                                    int skip = (int)Math.Min(skipBytes, pending.Length - pendingPos);
                                    skip -= skip % frameBytes;
                                    pendingPos += skip;
                                    skipBytes -= skip;
                                    // When not even one whole frame can be dropped, the skip ends
                                    // rather than being tried on every later run.
                                    if (skip == 0)
                                    {
                                        skipBytes = 0; // nothing more will ever be behind it
                                    }
                                }
                                continue;
                            }
                            // At most one buffer's bytes, trimmed to whole frames, go into the
                            // stretcher per step; a trailing partial frame is dropped by moving
                            // pendingPos to the end.
                            int take = Math.Min(pending.Length - pendingPos, bufferBytes);
                            take -= take % frameBytes;
                            if (take <= 0)
                            {
                                pendingPos = pending.Length;
                                continue;
                            }
                            // At real speed the sound is queued as it is; only other speeds go
                            // through the stretch.
                            if (lastSpeed == 1)
                            {
                                stretch.Queue(pending, pendingPos, take);
                            }
                            else
                            {
                                stretch.Put(pending, pendingPos, take);
                            }
                            pendingPos += take;
                            continue;
                        }
                        // Take can return fewer frames than asked near the end, and 0 while the
                        // stretcher holds none, which leaves the slot free for the next pass.
                        int got = stretch.Take(samples, bufferFrames);
                        if (got == 0)
                        {
                            continue;
                        }
                        // The squared volume; at full volume the samples pass through untouched.
                        float volume = _volume * _volume;
                        int count = got * (int)channels;
                        if (volume < 0.999f)
                        {
                            for (int s = 0; s < count; s++)
                            {
                                samples[s] = (short)(samples[s] * volume);
                            }
                        }
                        Marshal.Copy(samples, 0, buffers[i], count);
                        // The header's length is set to what was actually taken, and WHDR_DONE is
                        // cleared before the write so the poll does not free the slot at once.
                        Marshal.WriteInt32(headers[i], IntPtr.Size, got * frameBytes);
                        Marshal.WriteInt32(headers[i], _flagsOffset, Marshal.ReadInt32(headers[i], _flagsOffset) & ~WHDR_DONE);
                        WaveOutWrite(handle, headers[i], _headerSize);
                        queued[i] = true;
                        anyQueued = true;
                    }

                    // The clock: how much of the sound has gone out.
                    MmTime at = new MmTime { WType = TimeBytes };
                    // The device may report a different time format than the one asked for; only a
                    // byte position is used.
                    if (WaveOutGetPosition(handle, ref at, Marshal.SizeOf(typeof(MmTime))) == 0 && at.WType == TimeBytes)
                    {
                        // Example: 96,000 bytes played at 192,000 bytes a second is 0.5 s of
                        // output; at speed 2 that is 1 s of source, so the clock reads time + 1 s.
                        long media = (long)(at.Cb * 10000000UL) / out16.NAvgBytesPerSec;
                        // The clock runs between reports only while buffers are queued and
                        // playback is not paused.
                        SetClockFromSound(time + (long)(media * lastSpeed), anyQueued && !paused);
                    }
                    _audioStarved = !anyQueued && !readerDone;
                    // The sound is done once the reader has ended and nothing is left queued or in
                    // the stretcher; the clock then moves to wall time so any remaining picture
                    // keeps moving.
                    if (readerDone && !anyQueued && stretch.Buffered == 0 && !_audioDone)
                    {
                        _audioDone = true;
                        UseFreeClockAfterSound();
                        if (_videoDone || !HasVideo)
                        {
                            CheckFinished();
                        }
                    }
                    // The loop polls every 8 ms, which is short against the 50 ms each buffer
                    // holds.
                    Thread.Sleep(8);
                }
            }
            catch (Exception ex)
            {
                if (!_stop)
                {
                    _error = ex.Message;
                    _stop = true;
                    Failed?.Invoke(ex.Message);
                }
            }
            finally
            {
                // The device is reset so that no header is still playing, headers are unprepared
                // before the close, and the memory is freed last.
                if (handle != IntPtr.Zero)
                {
                    WaveOutReset(handle);
                    for (int i = 0; i < BufferCount; i++)
                    {
                        if (headers[i] != IntPtr.Zero)
                        {
                            WaveOutUnprepareHeader(handle, headers[i], _headerSize);
                        }
                    }
                    WaveOutClose(handle);
                }
                for (int i = 0; i < BufferCount; i++)
                {
                    if (headers[i] != IntPtr.Zero) Marshal.FreeHGlobal(headers[i]);
                    if (buffers[i] != IntPtr.Zero) Marshal.FreeHGlobal(buffers[i]);
                }
                MediaInterop.Release(reader);
                if (mediaStarted)
                {
                    MediaInterop.MFShutdown();
                }
            }
        }

        /// <summary>Once the sound is finished the clock runs on wall time, or a movie with
        /// picture left would freeze.</summary>
        private void UseFreeClockAfterSound()
        {
            // Unlike UseFreeClock, this leaves _clockTicks at the sound's last report and only
            // restamps it, and it runs even if the clock was already free.
            lock (_clockLock)
            {
                _clockStamp = _watch.ElapsedTicks; // the sound no longer holds it back
                _clockFree = true;
                _clockRunning = true;
            }
        }

        /// <summary>The next run of sound. An empty result with the flag set means the end.</summary>
        private static byte[] ReadSound(MediaInterop.IMFSourceReader reader, out bool endOfStream, out long time)
        {
            endOfStream = false;
            time = -1;
            int flags;
            long timestamp;
            MediaInterop.IMFSample sample;
            int readResult;
            // A read failure is treated like the end of the stream rather than as an error, so the
            // sound simply stops.
            int result = reader.ReadSample(-3, 0, out readResult, out flags, out timestamp, out sample);
            if (result < 0 || (flags & 0x00000002) != 0)
            {
                endOfStream = true;
                MediaInterop.Release(sample);
                return new byte[0];
            }
            // A gap returns an empty run without the end flag, so the caller reads again.
            if (sample == null)
            {
                return new byte[0];
            }
            try
            {
                // The sample's timestamp lets RunAudio line up the first run after a seek with the
                // target.
                time = timestamp;
                return MediaInterop.SampleBytes(sample);
            }
            finally
            {
                MediaInterop.Release(sample);
            }
        }

        private void CheckFinished()
        {
            // Does nothing after Stop or before both streams have ended; the latch lets only the
            // first caller in each seek cycle raise Finished, on its own worker thread.
            if (!_stop && Ended && Interlocked.Exchange(ref _finishedRaised, 1) == 0)
            {
                Finished?.Invoke();
            }
        }

// =====================================================================
//  Not Windows: the picture and the sound come out of ffmpeg as raw
//  bytes.
// =====================================================================

        private const int PortableFps = 30;
        private const int PortableMaxWidth = 1280; // at most 720p
        private const int PortableRate = 48000;

        /// <summary>
        /// Fails with an install hint when ffmpeg cannot be made available; otherwise returns the
        /// probe of the input.
        /// </summary>
        private static FfmpegTool.Info ProbeInput(string input)
        {
            if (!FfmpegTool.EnsureNow(null))
            {
                throw new InvalidOperationException("ffmpeg is needed to play videos on " + HostOS.Name + ": install it with your package manager");
            }
            return FfmpegTool.Probe(input);
        }

        private void RunVideoPortable()
        {
            Process ffmpeg = null;
            try
            {
                string input = _videoInput.FfmpegInput();
                FfmpegTool.Info info = ProbeInput(input);
                if (!info.HasVideo || info.Width <= 0 || info.Height <= 0)
                {
                    throw new InvalidOperationException("This file has no picture");
                }
                if (info.Duration > TimeSpan.Zero)
                {
                    SetDuration(info.Duration);
                }
                // At most 720p: a movie's original size is what makes it heavy.
                int width = Math.Min(PortableMaxWidth, info.Width) & ~1;
                // Both sides are rounded down to even numbers, and the height has a floor of 2.
                // Example: 1920x1080 becomes 1280x720; an 853x480 file becomes 852 wide and
                // round(480 * 852 / 853) = 479 high, rounded down to 478.
                int height = Math.Max(2, (int)Math.Round(info.Height * (double)width / info.Width)) & ~1;
                VideoWidth = width;
                VideoHeight = height;
                // One RGBA frame is width * height * 4 bytes, and it is read whole from the pipe.
                int frameBytes = width * height * 4;
                byte[] frame = new byte[frameBytes];
                // A pending seek sets the start; without one, the exchange gives -1, which is
                // clamped to 0, and the current clock gives the start instead.
                long from = Math.Max(0, Interlocked.Exchange(ref _videoSeek, -1));
                long position = from != 0 ? from : Math.Max(0, PositionTicks);
                while (!_stop)
                {
                    // Each pass ends the previous ffmpeg process before starting a new one at the
                    // new position, so a seek restarts decoding rather than repositioning a
                    // reader.
                    FfmpegTool.Kill(ffmpeg);
                    // ffmpeg drops sound and subtitles, resamples to 30 frames a second at the
                    // scaled size, and writes raw RGBA.
                    ffmpeg = FfmpegTool.Decode(input, TimeSpan.FromTicks(position), "-an -sn -vf fps=" + PortableFps + ",scale=" + width + ":" + height + " -f rawvideo -pix_fmt rgba", null);
                    Stream stream = ffmpeg.StandardOutput.BaseStream;
                    _videoDone = false;
                    bool first = true;
                    long index = 0;
                    long restartAt = -1;
                    while (!_stop)
                    {
                        long jump = Interlocked.Exchange(ref _videoSeek, -1);
                        if (jump >= 0)
                        {
                            restartAt = jump;
                            break;
                        }
                        // A short read means the stream has ended; the thread then polls every 20
                        // ms for a seek to restart from, or for a stop.
                        if (!ReadFully(stream, frame, frameBytes))
                        {
                            _videoDone = true;
                            if (_audioState != 1 || _audioDone)
                            {
                                CheckFinished();
                            }
                            while (!_stop && (restartAt = Interlocked.Exchange(ref _videoSeek, -1)) < 0)
                            {
                                Thread.Sleep(20);
                            }
                            break;
                        }
                        // Frame times come from the frame count at 30 fps: from a start of 10 s,
                        // frame 45 is at 10 s + 45 * 10,000,000 / 30 = 11.5 s.
                        long timestamp = position + index * 10000000L / PortableFps;
                        index++;
                        if (first || WaitForClock(timestamp))
                        {
                            PublishRgba(frame, width, height);
                            first = false;
                        }
                    }
                    // Only a stop leaves restartAt at -1.
                    if (restartAt < 0)
                    {
                        break; // stopped
                    }
                    position = restartAt;
                }
            }
            catch (Exception ex)
            {
                if (!_stop)
                {
                    _error = ex.Message;
                    _stop = true;
                    Failed?.Invoke(ex.Message);
                }
            }
            finally
            {
                FfmpegTool.Kill(ffmpeg);
            }
        }

        /// <summary>Publishes a raw RGBA frame as the newest picture.</summary>
        private void PublishRgba(byte[] frame, int width, int height)
        {
            int pixels = width * height;
            uint[] bits = _back;
            if (bits == null || bits.Length < pixels)
            {
                bits = new uint[pixels];
            }
            // On a little-endian machine the bytes R, G, B, A land in each uint as 0xAABBGGRR, the
            // layout Frame uploads, so only the alpha needs setting.
            Buffer.BlockCopy(frame, 0, bits, 0, pixels * 4);
            for (int i = 0; i < pixels; i++)
            {
                bits[i] |= 0xff000000u; // a movie has no see-through pixels
            }
            // The same front/back swap as in Publish.
            lock (_frameLock)
            {
                _back = _front;
                _front = bits;
                _frontWidth = width;
                _frontHeight = height;
                _newFrame = true;
            }
            HasPicture = true;
        }

        /// <summary>
        /// Loops because a pipe read can return fewer bytes than asked; returns false when the
        /// stream ends before count bytes, and the caller then ignores the partial data.
        /// </summary>
        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int chunk = stream.Read(buffer, done, count - done);
                if (chunk <= 0)
                {
                    return false;
                }
                done += chunk;
            }
            return true;
        }

        /// <summary>atempo only does 0.5..2 a pass, so larger changes are chained.</summary>
        private static string Tempo(float speed)
        {
            // Speed 1 adds no filter. Example: 0.25 gives " -af atempo=0.5,atempo=0.5", and 3
            // gives " -af atempo=2.0,atempo=1.5".
            if (Math.Abs(speed - 1) < 0.001f)
            {
                return "";
            }
            string filter = "";
            float left = speed;
            while (left < 0.5f)
            {
                filter += "atempo=0.5,";
                left /= 0.5f;
            }
            while (left > 2f)
            {
                filter += "atempo=2.0,";
                left /= 2;
            }
            // Invariant culture keeps a dot as the decimal mark whatever the system locale.
            return " -af " + filter + "atempo=" + left.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }

        private void RunAudioPortable()
        {
            Process ffmpeg = null;
            PcmOutput output = null;
            try
            {
                string input;
                FfmpegTool.Info info;
                // The same fallback as on Windows: a missing or unreadable sound is dropped when
                // there is a picture.
                try
                {
                    input = _audioInput.FfmpegInput();
                    info = ProbeInput(input);
                    if (!info.HasAudio)
                    {
                        throw new InvalidOperationException("no sound");
                    }
                }
                catch (Exception) when (!_stop && HasVideo)
                {
                    _audioState = 2; // recycled sound, or none at all: the picture carries on alone
                    UseFreeClock();
                    return;
                }
                if (info.Duration > TimeSpan.Zero)
                {
                    SetDuration(info.Duration);
                }
                // ffmpeg is asked for 48000 Hz stereo whatever the source, so one output layout
                // serves every file.
                output = new PcmOutput(PortableRate, 2);
                // 2400 frames of two shorts each; data holds the same 9600 bytes before
                // conversion.
                short[] samples = new short[PortableRate / 20 * 2]; // 50 ms, two channels
                byte[] data = new byte[samples.Length * sizeof(short)];
                // The start is a pending seek if there is one, else the clock's stored position,
                // which is the constructor's start.
                long from = Math.Max(0, Interlocked.Exchange(ref _audioSeek, -1));
                if (from == 0)
                {
                    from = Math.Max(0, _clockTicks);
                }
                float speed = _speed;
                // restart starts out true, so the first pass launches ffmpeg.
                bool restart = true;
                bool eof = false;
                bool paused = false;
                System.IO.Stream stdout = null;
                _audioState = 1;
                while (!_stop)
                {
                    long jump = Interlocked.Exchange(ref _audioSeek, -1);
                    // As on Windows, a speed change becomes a restart at the current position.
                    if (jump < 0 && _speedChanged)
                    {
                        _speedChanged = false;
                        jump = PositionTicks;
                    }
                    if (jump >= 0)
                    {
                        from = jump;
                        restart = true;
                    }
                    if (restart)
                    {
                        restart = false;
                        FfmpegTool.Kill(ffmpeg);
                        output.Reset();
                        speed = _speed;
                        // Here ffmpeg's tempo filter applies the speed, so a speed change needs a
                        // new process.
                        ffmpeg = FfmpegTool.Decode(input, TimeSpan.FromTicks(from), "-vn -sn" + Tempo(speed) + " -f s16le -acodec pcm_s16le -ac 2 -ar " + PortableRate, null);
                        stdout = ffmpeg.StandardOutput.BaseStream;
                        eof = false;
                        _audioDone = false;
                        lock (_clockLock)
                        {
                            _clockFree = false;
                        }
                        // The clock is held at the restart position until output plays.
                        SetClockFromSound(from, false);
                        if (paused)
                        {
                            output.Pause();
                        }
                    }
                    if (_paused != paused)
                    {
                        paused = _paused;
                        if (paused) output.Pause(); else output.Resume();
                    }
                    int queued = output.Queued;
                    // Up to four 50 ms chunks, about 200 ms, are kept queued at the output.
                    while (!eof && queued < 4 && !_stop)
                    {
                        int got = 0;
                        // Reads until the chunk is full or the pipe ends, so only the last chunk
                        // can be short.
                        while (got < data.Length)
                        {
                            int chunk = stdout.Read(data, got, data.Length - got);
                            if (chunk <= 0)
                            {
                                break;
                            }
                            got += chunk;
                        }
                        // Four bytes make one frame of two 16-bit channels; a trailing partial
                        // frame is dropped, and a chunk with nothing left means the end.
                        got -= got % 4; // whole frames, both channels in step
                        if (got == 0)
                        {
                            eof = true;
                            break;
                        }
                        Buffer.BlockCopy(data, 0, samples, 0, got);
                        // count is in shorts, both channels together.
                        int count = got / 2;
                        float volume = _volume * _volume;
                        if (volume < 0.999f)
                        {
                            for (int s = 0; s < count; s++)
                            {
                                samples[s] = (short)(samples[s] * volume);
                            }
                        }
                        output.Submit(samples, count);
                        queued++;
                    }
                    queued = output.Queued;
                    // Example: 24,000 played frames are 0.5 s of output; at speed 1.5 that is 0.75
                    // s of source, so the clock reads from + 0.75 s.
                    long media = output.PlayedFrames * 10000000L / PortableRate;
                    SetClockFromSound(from + (long)(media * speed), queued > 0 && !paused);
                    // Starvation and the end are judged as on Windows, with the output's queue
                    // standing in for the wave headers.
                    _audioStarved = queued == 0 && !eof;
                    if (eof && queued == 0 && !_audioDone)
                    {
                        _audioDone = true;
                        UseFreeClockAfterSound();
                        if (_videoDone || !HasVideo)
                        {
                            CheckFinished();
                        }
                    }
                    Thread.Sleep(8);
                }
            }
            catch (Exception ex)
            {
                if (!_stop)
                {
                    _error = ex.Message;
                    _stop = true;
                    Failed?.Invoke(ex.Message);
                }
            }
            finally
            {
                // The process is killed and the output disposed even after a failure.
                FfmpegTool.Kill(ffmpeg);
                output?.Dispose();
            }
        }
    }
}
