/*
 * Plays either a file or an IPcmSource on one background thread, which the constructor creates and
 * Start launches. Pause, Resume, Stop, Volume and Seek only set volatile flags or Interlocked
 * fields, which the thread polls every 15 ms; the thread publishes position and duration back the
 * same way. On Windows, Run decodes files through a Media Foundation source reader into 16-bit PCM
 * and keeps six waveOut blocks cycling. Elsewhere, RunPortable pipes ffmpeg's output into
 * PcmOutput. Both loops raise their events on the playback thread, and neither raises one once
 * _stop is set.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using IxbeLia.Core;

namespace IxbeLia.Music
{
    /// <summary>
    /// Plays an audio file or a synthesized tune and reports when it finishes and where playback is.
    /// On Windows, Media Foundation decodes and waveOut plays; elsewhere ffmpeg decodes and PcmOutput plays.
    /// </summary>
    public sealed class AudioPlayer : IDisposable
    {
        // ---- Media Foundation (decoder) ----
        const int MF_VERSION = 0x00020070;
        /// <summary>
        /// Special stream indexes handed to the source reader: FirstAudioStream goes to every
        /// ReadSample and media-type call, AllStreams to the deselect-everything call, and
        /// MediaSource to the presentation-attribute query for the whole file.
        /// </summary>
        const int FirstAudioStream = unchecked((int)0xFFFFFFFD);
        const int AllStreams = unchecked((int)0xFFFFFFFE);
        const int MediaSource = unchecked((int)0xFFFFFFFF);
        /// <summary>
        /// Bit tested in the stream flags that ReadSample returns; when set, ReadChunk reports end
        /// of stream.
        /// </summary>
        const int EndOfStreamFlag = 0x00000002;

        /// <summary>
        /// Attribute keys and values passed to Media Foundation; the code uses them only as opaque
        /// identifiers in SetGUID, SetUINT32, GetUINT32 and GetPresentationAttribute.
        /// </summary>
        static readonly Guid MF_MT_MAJOR_TYPE = new Guid("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        static readonly Guid MF_MT_SUBTYPE = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        static readonly Guid MFMediaType_Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        static readonly Guid MFAudioFormat_PCM = new Guid("00000001-0000-0010-8000-00AA00389B71");
        static readonly Guid MF_MT_AUDIO_NUM_CHANNELS = new Guid("37e48bf5-645e-4c5b-89de-ada9e29b696a");
        static readonly Guid MF_MT_AUDIO_SAMPLES_PER_SECOND = new Guid("5faeeae7-0290-4c31-9e8a-c534f68d9dba");
        static readonly Guid MF_MT_AUDIO_BITS_PER_SAMPLE = new Guid("f2deb57f-40fa-4764-aa33-ed4f2d1ff669");
        static readonly Guid MF_PD_DURATION = new Guid("6c990d33-bb8e-477a-8598-0d5d96fcd88a");

        [DllImport("mfplat.dll", ExactSpelling = true, PreserveSig = true)]
        static extern int MFStartup(int version, int flags);
        [DllImport("mfplat.dll", ExactSpelling = true, PreserveSig = true)]
        static extern int MFShutdown();
        [DllImport("mfplat.dll", ExactSpelling = true, PreserveSig = true)]
        static extern int MFCreateMediaType(out IMFMediaType mediaType);
        [DllImport("mfreadwrite.dll", ExactSpelling = true, PreserveSig = true)]
        static extern int MFCreateSourceReaderFromURL([MarshalAs(UnmanagedType.LPWStr)] string url,
            IntPtr attributes, out IMFSourceReader reader);

        /// <summary>
        /// The layout follows the native PROPVARIANT: the type tag at offset 0 and the 64-bit value
        /// at offset 8, 24 bytes in all, its size in a 64-bit process (16 in a 32-bit one).
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)]
        struct PropVariant
        {
            [FieldOffset(0)] public ushort Vt;
            [FieldOffset(8)] public long HVal; // VT_I8 / VT_UI8
        }

        // ---- Media Foundation (sample reader) ----
        [ComImport, Guid("045FA593-8799-42b8-BC8D-8968C6453507"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IMFMediaBuffer
        {
            /// <summary>
            /// Lock hands out a pointer to the buffer's bytes and their current length; ReadChunk
            /// copies that many bytes and calls Unlock before releasing the buffer.
            /// </summary>
            [PreserveSig] int Lock(out IntPtr buffer, out int maxLength, out int currentLength);
            [PreserveSig] int Unlock();
            [PreserveSig] int GetCurrentLength(out int length);
        }

        /// <summary>
        /// COM interop binds interface methods to vtable slots in declaration order, so the
        /// parameterless void members only keep ConvertToContiguousBuffer at its slot and are never
        /// called.
        /// </summary>
        [ComImport, Guid("c40a00f2-b93a-4d80-ae8c-5a1c634f58e4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IMFSample
        {
            void GetItem(); void GetItemType(); void CompareItem(); void Compare();
            void GetUINT32(); void GetUINT64(); void GetDouble(); void GetGUID();
            void GetStringLength(); void GetString(); void GetAllocatedString();
            void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown();
            void SetItem(); void DeleteItem(); void DeleteAllItems();
            void SetUINT32(); void SetUINT64(); void SetDouble(); void SetGUID(); void SetString(); void SetBlob(); void SetUnknown();
            void LockStore(); void UnlockStore(); void GetCount(); void GetItemByIndex(); void CopyAllItems();
            void GetSampleFlags(); void SetSampleFlags(); void GetSampleTime(); void SetSampleTime();
            void GetSampleDuration(); void SetSampleDuration(); void GetBufferCount(); void GetBufferByIndex();
            [PreserveSig] int ConvertToContiguousBuffer(out IMFMediaBuffer buffer);
        }

        /// <summary>
        /// The same slot ordering applies here: only GetUINT32, SetUINT32 and SetGUID are called,
        /// and the declarations around them fix their positions.
        /// </summary>
        [ComImport, Guid("44ae0fa8-ea31-4109-8d2e-4cae4997c555"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IMFMediaType
        {
            void GetItem(); void GetItemType(); void CompareItem(); void Compare();
            [PreserveSig] int GetUINT32([MarshalAs(UnmanagedType.LPStruct)] Guid key, out int value);
            void GetUINT64(); void GetDouble(); void GetGUID();
            void GetStringLength(); void GetString(); void GetAllocatedString();
            void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown();
            void SetItem(); void DeleteItem(); void DeleteAllItems();
            [PreserveSig] int SetUINT32([MarshalAs(UnmanagedType.LPStruct)] Guid key, int value);
            void SetUINT64(); void SetDouble();
            [PreserveSig] int SetGUID([MarshalAs(UnmanagedType.LPStruct)] Guid key, [MarshalAs(UnmanagedType.LPStruct)] Guid value);
        }

        /// <summary>
        /// Every member uses PreserveSig, so failures come back as negative return values instead
        /// of exceptions; Run routes some of them through Check and ignores the rest, such as
        /// SetStreamSelection and SetCurrentPosition.
        /// </summary>
        [ComImport, Guid("70ae66f2-c809-4e4f-8915-bdcb406b7993"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IMFSourceReader
        {
            [PreserveSig] int GetStreamSelection(int streamIndex, [MarshalAs(UnmanagedType.Bool)] out bool selected);
            [PreserveSig] int SetStreamSelection(int streamIndex, [MarshalAs(UnmanagedType.Bool)] bool selected);
            [PreserveSig] int GetNativeMediaType(int streamIndex, int mediaTypeIndex, out IMFMediaType mediaType);
            [PreserveSig] int GetCurrentMediaType(int streamIndex, out IMFMediaType mediaType);
            [PreserveSig] int SetCurrentMediaType(int streamIndex, IntPtr reserved, IMFMediaType mediaType);
            [PreserveSig] int SetCurrentPosition([MarshalAs(UnmanagedType.LPStruct)] Guid timeFormat,
                [In] ref PropVariant position);
            [PreserveSig] int ReadSample(int streamIndex, int controlFlags, out int actualStreamIndex,
                out int streamFlags, out long timestamp, out IMFSample sample);
            [PreserveSig] int Flush(int streamIndex);
            [PreserveSig] int GetServiceForStream(int streamIndex, [MarshalAs(UnmanagedType.LPStruct)] Guid service,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr result);
            [PreserveSig] int GetPresentationAttribute(int streamIndex, [MarshalAs(UnmanagedType.LPStruct)] Guid attribute,
                out PropVariant value);
        }

        // ---- waveOut shim ----
        const int WaveMapper = -1;
        const int WHDR_DONE = 0x00000001;
        /// <summary>
        /// Six blocks of roughly 125 ms each, so about three quarters of a second can be queued in
        /// waveOut at once.
        /// </summary>
        const int BufferCount = 6;

        /// <summary>
        /// Passed by ref to waveOutOpen; sequential layout keeps the field order of the native
        /// WAVEFORMATEX.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct WaveFormatEx
        {
            public short WFormatTag, NChannels;
            public int NSamplesPerSec, NAvgBytesPerSec;
            public short NBlockAlign, WBitsPerSample, CbSize;
        }

        // WAVEHDR: `flags` at offset 2*P+8.
        static readonly int _headerSize = IntPtr.Size * 3 + 20 + IntPtr.Size;
        static readonly int _flagsOffset = IntPtr.Size * 2 + 8;

        [DllImport("winmm.dll", EntryPoint = "waveOutOpen")] static extern int WaveOutOpen(out IntPtr handle, int deviceId, ref WaveFormatEx format,
            IntPtr callback, IntPtr instance, int flags);
        [DllImport("winmm.dll", EntryPoint = "waveOutPrepareHeader")] static extern int WaveOutPrepareHeader(IntPtr handle, IntPtr header, int size);
        [DllImport("winmm.dll", EntryPoint = "waveOutUnprepareHeader")] static extern int WaveOutUnprepareHeader(IntPtr handle, IntPtr header, int size);
        [DllImport("winmm.dll", EntryPoint = "waveOutWrite")] static extern int WaveOutWrite(IntPtr handle, IntPtr header, int size);
        [DllImport("winmm.dll", EntryPoint = "waveOutPause")] static extern int WaveOutPause(IntPtr handle);
        [DllImport("winmm.dll", EntryPoint = "waveOutRestart")] static extern int WaveOutRestart(IntPtr handle);
        [DllImport("winmm.dll", EntryPoint = "waveOutReset")] static extern int WaveOutReset(IntPtr handle);
        [DllImport("winmm.dll", EntryPoint = "waveOutClose")] static extern int WaveOutClose(IntPtr handle);

        readonly string _path;
        readonly IPcmSource _source;            // a synthesized tune (null = decode the file at _path)
        readonly Thread _thread;
        /// <summary>
        /// Written by the public methods and read by the playback thread on every pass; volatile
        /// keeps each read current without a lock.
        /// </summary>
        volatile bool _stop, _paused;
        volatile float _volume;
        /// <summary>
        /// Written only by the playback thread with Interlocked.Exchange and read with
        /// Interlocked.Read, so a 64-bit value is never seen half-written in a 32-bit process. Both
        /// hold 100 ns ticks, and the duration stays zero until a decoder reports one.
        /// </summary>
        long _positionTicks, _durationTicks;

        /// <summary>
        /// Both events run on the playback thread. Each is raised only if _stop is still clear at
        /// the moment it is checked.
        /// </summary>
        public event Action Finished;
        public event Action<string> Failed;

        public bool IsPaused { get { return _paused; } }
        /// <summary>
        /// Stays true from Start until Run returns, which includes cleanup and any Finished or
        /// Failed handler.
        /// </summary>
        public bool IsAlive { get { return _thread.IsAlive; } }

        /// <summary>0..1, read at every block, so it fades in playback.</summary>
        public float Volume
        {
            get { return _volume; }
            // Clamped to 0..1. The loops square it, so a volume of 0.5 plays at a quarter of the
            // amplitude.
            set { _volume = Math.Max(0f, Math.Min(1f, value)); }
        }

        /// <summary>Where the decoded audio is (roughly; waveOut queues a few hundred ms ahead of its playhead).</summary>
        public TimeSpan Position
        {
            get { return TimeSpan.FromTicks(Interlocked.Read(ref _positionTicks)); }
        }
        public TimeSpan Duration
        {
            get { return TimeSpan.FromTicks(Interlocked.Read(ref _durationTicks)); }
        }

        /// <summary>
        /// -1 means no pending request. Seek stores a tick count and the loop swaps it back to -1,
        /// so each request is applied once; of several quick requests, only the last survives.
        /// </summary>
        long _seekRequest = -1;

        /// <summary>
        /// Only builds the thread; no file or device is opened until Start. Background status keeps
        /// the thread from holding the process open.
        /// </summary>
        public AudioPlayer(string path, float volume)
        {
            _path = path;
            _volume = volume;
            _thread = new Thread(Run) { IsBackground = true, Name = "IxbeLia Music", Priority = ThreadPriority.AboveNormal };
            // The apartment must be set before the thread starts. Every Media Foundation object is
            // created and used on this thread, which runs in the multithreaded apartment.
            _thread.SetApartmentState(ApartmentState.MTA);
        }

        /// <summary>Playback of a synthesized tune rather than a file.</summary>
        public AudioPlayer(IPcmSource source, float volume) : this((string)null, volume) { _source = source; }

        /// <summary>
        /// Thread.Start can be called only once, so each player plays once.
        /// </summary>
        public void Start() { _thread.Start(); }
        /// <summary>
        /// Pause and Resume only flip a flag; the loop applies the change to the device on its next
        /// pass, within about 15 ms.
        /// </summary>
        public void Pause() { _paused = true; }
        public void Resume() { _paused = false; }

        /// <summary>Requests a jump to the given position; the playback thread carries it out.</summary>
        public void Seek(TimeSpan position) { Interlocked.Exchange(ref _seekRequest, Math.Max(0L, position.Ticks)); }

        /// <summary>
        /// Stop and Dispose only request the end and do not wait for it. The thread notices on its
        /// next pass, releases everything in its finally block and raises no event.
        /// </summary>
        public void Stop() { _stop = true; }
        public void Dispose() { _stop = true; }

        void Run()
        {
            // Non-Windows hosts take the ffmpeg path; everything below this point runs only on
            // Windows.
            if (!HostOS.IsWindows) { RunPortable(); return; }

            IMFSourceReader reader = null;
            IntPtr device = IntPtr.Zero;
            // Parallel arrays: unmanaged PCM block i is described by header i. Both stay zero
            // until allocated, so the finally block frees only what exists.
            var headers = new IntPtr[BufferCount];
            var pcm = new IntPtr[BufferCount];
            // mfStarted pairs MFShutdown with a successful MFStartup; playedOut marks a natural
            // end, the only case that raises Finished.
            bool mfStarted = false, playedOut = false;
            try
            {
                int channels, rate;
                // A synthesized tune supplies its own layout and needs no Media Foundation, which
                // leaves reader null; the later reader checks then skip duration and seeking for
                // it.
                if (_source != null)
                {
                    channels = _source.Channels;
                    rate = _source.SampleRate;
                }
                else
                {
                    Check(MFStartup(MF_VERSION, 0), "MFStartup");
                    mfStarted = true;
                    Check(MFCreateSourceReaderFromURL(_path, IntPtr.Zero, out reader), "Could not open the file");

                    // Deselect every stream, then select the first audio one, so ReadSample
                    // returns only audio.
                    reader.SetStreamSelection(AllStreams, false);
                    reader.SetStreamSelection(FirstAudioStream, true);

                    // Ask for 16-bit PCM, so the decoder converts and we copy.
                    IMFMediaType wanted;
                    Check(MFCreateMediaType(out wanted), "MFCreateMediaType");
                    wanted.SetGUID(MF_MT_MAJOR_TYPE, MFMediaType_Audio);
                    wanted.SetGUID(MF_MT_SUBTYPE, MFAudioFormat_PCM);
                    wanted.SetUINT32(MF_MT_AUDIO_BITS_PER_SAMPLE, 16);
                    // Fails when no decoder can produce the requested PCM; Check turns that
                    // failure into the message reported through Failed.
                    Check(reader.SetCurrentMediaType(FirstAudioStream, IntPtr.Zero, wanted), "This audio format is not supported by Windows");
                    Marshal.ReleaseComObject(wanted);

                    IMFMediaType actual;
                    Check(reader.GetCurrentMediaType(FirstAudioStream, out actual), "GetCurrentMediaType");
                    // Read back what the decoder actually chose: channels and rate come from the
                    // file, while the sample width stays 16 bits.
                    actual.GetUINT32(MF_MT_AUDIO_NUM_CHANNELS, out channels);
                    actual.GetUINT32(MF_MT_AUDIO_SAMPLES_PER_SECOND, out rate);
                    Marshal.ReleaseComObject(actual);
                }

                // Guards the waveOut format and the block arithmetic below; for example, 0
                // channels would make blockAlign zero before it is used as a divisor. The
                // exception reaches the catch and goes out through Failed.
                if (channels < 1 || channels > 8 || rate < 4000)
                    throw new InvalidOperationException("Unsupported audio layout (" + channels + " channels, " + rate + " Hz).");

                if (reader != null)
                {
                    PropVariant duration;
                    // The duration comes in 100 ns units, the same unit as TimeSpan ticks. If the
                    // attribute is unavailable, Duration stays zero.
                    if (reader.GetPresentationAttribute(MediaSource, MF_PD_DURATION, out duration) >= 0)
                        Interlocked.Exchange(ref _durationTicks, duration.HVal);
                }

                // Bytes per frame are two per 16-bit sample times the channel count, for example 4
                // for stereo.
                int blockAlign = channels * 2;
                var format = new WaveFormatEx
                {
                    WFormatTag = 1, NChannels = (short)channels, NSamplesPerSec = rate,
                    NAvgBytesPerSec = rate * blockAlign, NBlockAlign = (short)blockAlign, WBitsPerSample = 16,
                };
                // The device is opened without a callback, so the loop detects finished blocks by
                // polling each header's done flag.
                Check(WaveOutOpen(out device, WaveMapper, ref format, IntPtr.Zero, IntPtr.Zero, 0), "No audio output device");

                // A block roughly an eighth of a second long, so Stop and pause take effect quickly.
                int blockBytes = Math.Max(blockAlign * 256, (rate * blockAlign / 8 / blockAlign) * blockAlign);
                // blockBytes is a whole number of frames and at least 256 of them. At 44100 Hz
                // stereo, 44100*4/8 = 22050, /4 = 5512 frames, *4 = 22048 bytes. Each block then
                // gets that much PCM memory and a header pointing at it.
                for (int i = 0; i < BufferCount; i++)
                {
                    pcm[i] = Marshal.AllocHGlobal(blockBytes);
                    headers[i] = Marshal.AllocHGlobal(_headerSize);
                    // Zero the whole header, then set its data pointer at offset 0 and its buffer
                    // length at offset IntPtr.Size, the first two WAVEHDR fields.
                    for (int b = 0; b < _headerSize; b += 4) Marshal.WriteInt32(headers[i], b, 0);
                    Marshal.WriteIntPtr(headers[i], 0, pcm[i]);
                    Marshal.WriteInt32(headers[i], IntPtr.Size, blockBytes);
                    WaveOutPrepareHeader(device, headers[i], _headerSize);
                    // Each header starts with the done bit set, the same state a played block is
                    // left in.
                    Marshal.WriteInt32(headers[i], _flagsOffset, Marshal.ReadInt32(headers[i], _flagsOffset) | WHDR_DONE);
                }

                // submitTicks holds, per block, the stream time at the end of its audio; inFlight
                // records whether waveOut still owns that block.
                var submitTicks = new long[BufferCount];
                var inFlight = new bool[BufferCount];
                // The current decoded chunk and the read offset into it; one block can take bytes
                // from several chunks, and one chunk can feed several blocks.
                byte[] chunk = new byte[0];
                int chunkAt = 0;
                long playedTicks = 0;       // decoded position of the next block to submit
                long writtenBytes = 0;      // bytes handed to waveOut so far, for position estimation
                bool endOfStream = false, wasPaused = false;
                var wide = new short[blockBytes / 2];
                while (!_stop)
                {
                    // Take and clear the pending seek in one step. A synthesized tune has no
                    // reader, so its request is consumed and ignored.
                    long seek = Interlocked.Exchange(ref _seekRequest, -1);
                    if (seek >= 0 && reader != null)
                    {
                        WaveOutReset(device); // drops what's queued, marks all blocks done
                        // After the reset waveOut owns no block, so every block becomes free to
                        // refill.
                        for (int i = 0; i < BufferCount; i++) inFlight[i] = false;

                        var position = new PropVariant { Vt = 20, HVal = seek }; // VT_I8, in 100 ns ticks
                        // Guid.Empty selects 100 ns units for the position. Leftover bytes from
                        // before the jump are dropped and the time base restarts at the seek
                        // point, so later submitTicks count from there.
                        reader.SetCurrentPosition(Guid.Empty, ref position);
                        chunk = new byte[0];
                        chunkAt = 0;
                        playedTicks = seek;
                        writtenBytes = 0;
                        endOfStream = false;
                        Interlocked.Exchange(ref _positionTicks, seek);
                        // Keeps the device paused after the jump when playback was paused.
                        if (wasPaused) WaveOutPause(device);
                    }

                    // wasPaused mirrors what was last applied to the device, so each change of
                    // _paused reaches waveOut exactly once.
                    if (_paused != wasPaused)
                    {
                        wasPaused = _paused;
                        if (wasPaused) WaveOutPause(device); else WaveOutRestart(device);
                    }

                    bool anyInFlight = false;
                    for (int i = 0; i < BufferCount; i++)
                    {
                        // A submitted block whose done bit waveOut has set is retired, and the
                        // position moves to the end time recorded for it.
                        bool done = (Marshal.ReadInt32(headers[i], _flagsOffset) & WHDR_DONE) != 0;
                        if (inFlight[i] && done)
                        {
                            inFlight[i] = false;
                            Interlocked.Exchange(ref _positionTicks, submitTicks[i]);
                        }
                        // Free slots are refilled at once, so up to six blocks stay queued until
                        // the stream ends.
                        if (inFlight[i]) anyInFlight = true;
                        else if (!endOfStream)
                        {
                            // Assemble a full block, possibly spanning several file chunks.
                            int filled = 0;
                            while (filled < blockBytes && !endOfStream)
                            {
                                // An exhausted chunk, including an empty one from a stream gap,
                                // triggers the next read; the loop ends only on a full block or at
                                // end of stream.
                                if (chunkAt >= chunk.Length)
                                {
                                    chunk = _source != null ? ReadSource(out endOfStream) : ReadChunk(reader, out endOfStream);
                                    chunkAt = 0;
                                }
                                else
                                {
                                    int n = Math.Min(blockBytes - filled, chunk.Length - chunkAt);
                                    // Buffer.BlockCopy counts bytes, so filled and chunkAt are
                                    // byte offsets into wide even though wide holds shorts.
                                    Buffer.BlockCopy(chunk, chunkAt, wide, filled, n);
                                    filled += n;
                                    chunkAt += n;
                                }
                            }
                            // Drop a trailing partial frame; for example, 10 bytes of stereo
                            // become 8. If nothing is left, the stream ended without more data and
                            // the slot stays free.
                            filled -= filled % blockAlign;
                            if (filled == 0) continue;

                            // Volume is the only scaling, applied here.
                            float scale = _volume * _volume;
                            int samples = filled / 2;
                            // Each sample is scaled in place: at volume 0.5 the scale is 0.25, so
                            // a sample of 20000 becomes 5000.
                            for (int s = 0; s < samples; s++) wide[s] = (short)(wide[s] * scale);

                            Marshal.Copy(wide, 0, pcm[i], samples);
                            // The trimmed byte count is written as the length, so a short final
                            // block plays only its real data.
                            Marshal.WriteInt32(headers[i], IntPtr.Size, filled);
                            // Clear the done bit before handing the block over, so the poll above
                            // cannot retire it until waveOut sets the bit again.
                            Marshal.WriteInt32(headers[i], _flagsOffset, Marshal.ReadInt32(headers[i], _flagsOffset) & ~WHDR_DONE);

                            writtenBytes += filled;
                            // The block's end time is the seek origin plus all bytes written
                            // since, converted at the byte rate. At 176400 bytes/s, the first
                            // 22048-byte block ends at 1249886 ticks, about 0.125 s.
                            submitTicks[i] = playedTicks + writtenBytes * 10000000L / format.NAvgBytesPerSec;
                            WaveOutWrite(device, headers[i], _headerSize);
                            inFlight[i] = true;
                            anyInFlight = true;
                        }
                    }

                    // Finish only after the stream has ended and every submitted block has been
                    // played.
                    if (endOfStream && !anyInFlight)
                    {
                        playedOut = true;
                        break;
                    }
                    // Polling interval: pause, stop and seek take effect within one pass, while
                    // volume changes reach only blocks filled afterwards.
                    Thread.Sleep(15);
                }
            }
            catch (Exception ex)
            {
                // If _stop is already set, an error reports nothing; otherwise the exception's
                // message goes to Failed.
                if (!_stop) Failed?.Invoke(ex.Message);
            }
            finally
            {
                if (device != IntPtr.Zero)
                {
                    // Reset first returns every queued block, so each header can be unprepared
                    // before the device closes and its memory is freed.
                    WaveOutReset(device);
                    for (int i = 0; i < BufferCount; i++)
                        if (headers[i] != IntPtr.Zero) WaveOutUnprepareHeader(device, headers[i], _headerSize);
                    WaveOutClose(device);
                }
                for (int i = 0; i < BufferCount; i++)
                {
                    if (headers[i] != IntPtr.Zero) Marshal.FreeHGlobal(headers[i]);
                    if (pcm[i] != IntPtr.Zero) Marshal.FreeHGlobal(pcm[i]);
                }
                if (reader != null) Marshal.ReleaseComObject(reader);
                // The player owns the synthesized source and disposes it when the thread ends.
                if (_source != null) _source.Dispose();
                if (mfStarted) MFShutdown();
            }

            // Raised only after every resource above has been released.
            if (playedOut && !_stop) Finished?.Invoke();
        }

        // ---- Linux and macOS: the same state machine, the engine being ffmpeg + PcmOutput instead of MF + waveOut ----

        void RunPortable()
        {
            PcmOutput output = null;
            System.Diagnostics.Process ffmpeg = null;
            System.IO.Stream stream = null;
            bool finishedNaturally = false;
            try
            {
                // Files are decoded by ffmpeg to stereo at 48000 Hz, matching the arguments passed
                // below. A synthesized tune keeps its own rate and is cut to at most two channels.
                int channels = _source != null ? Math.Min(2, _source.Channels) : 2;
                int rate = _source != null ? _source.SampleRate : 48000;

                if (_source == null)
                {
                    // ffmpeg must be available before a file can play; if it is missing, that
                    // becomes the message sent through Failed.
                    if (!FfmpegTool.EnsureNow(null))
                        throw new InvalidOperationException("ffmpeg is needed to play this on " + HostOS.Name + ": install it with your package manager");
                    string path = _path;
                    // The duration probe runs on the thread pool so it does not hold up playback.
                    // Duration reads zero until the probe completes, and stays zero if the probe
                    // finds no length.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        TimeSpan length = FfmpegTool.Probe(path).Duration;
                        if (length > TimeSpan.Zero) Interlocked.Exchange(ref _durationTicks, length.Ticks);
                    });
                }

                output = new PcmOutput(rate, channels);
                // A block is a tenth of a second and at least 256 frames: 4800 frames at 48000 Hz,
                // so wide holds 9600 samples and raw holds 19200 bytes.
                int block = Math.Max(256, rate / 10);
                short[] wide = new short[block * channels];
                // Only a source with more than two channels needs this full-width buffer, which
                // Downmix reduces into wide.
                short[] full = _source != null && _source.Channels > 2 ? new short[block * _source.Channels] : null;
                byte[] raw = new byte[wide.Length * 2];

                long originTicks = 0;            // where the decoded stream begins (seeks restart it)
                bool endOfStream = false;
                bool wasPaused = false;

                while (!_stop)
                {
                    long seek = Interlocked.Exchange(ref _seekRequest, -1);
                    // Seeking applies only to files; for a synthesized tune, the request taken
                    // above is dropped.
                    if (_source == null)
                    {
                        // A seek restarts ffmpeg at the requested position.
                        if (seek >= 0 || ffmpeg == null)
                        {
                            // On the first pass there is no process yet, so ffmpeg starts at zero.
                            // A seek kills the running process and starts a new one at the
                            // requested time, which becomes originTicks.
                            FfmpegTool.Kill(ffmpeg);
                            output.Reset();
                            originTicks = Math.Max(0, seek);
                            ffmpeg = FfmpegTool.Decode(_path, TimeSpan.FromTicks(originTicks),
                                "-vn -f s16le -acodec pcm_s16le -ac 2 -ar " + 48000);
                            stream = ffmpeg.StandardOutput.BaseStream;
                            endOfStream = false;
                            Interlocked.Exchange(ref _positionTicks, originTicks);
                            if (wasPaused) output.Pause();
                        }
                    }

                    if (_paused != wasPaused)
                    {
                        wasPaused = _paused;
                        if (wasPaused) output.Pause(); else output.Resume();
                    }

                    // Keep a handful of blocks queued (about half a second): enough so a slow decode start or
                    // a GC pause never underruns the device, few enough that volume changes and seeks are crisp.
                    for (int queued = output.Queued; !endOfStream && queued < 5 && !_stop; queued++)
                    {
                        int frames;
                        if (_source != null)
                        {
                            if (full != null)
                            {
                                int wrote = _source.Read(full, full.Length);
                                frames = Downmix(full, wrote, _source.Channels, wide);
                            }
                            else frames = _source.Read(wide, wide.Length);
                        }
                        else
                        {
                            int got = 0;
                            // Fill raw completely unless the pipe ends; a Read result of zero
                            // means ffmpeg closed its output.
                            while (got < raw.Length)
                            {
                                int n = stream.Read(raw, got, raw.Length - got);
                                if (n <= 0) break;
                                got += n;
                            }
                            // Trim to whole 4-byte stereo frames, so 19198 bytes become 19196.
                            // frames then holds the number of 16-bit samples, the same unit
                            // Downmix returns.
                            got -= got % (2 * channels);
                            Buffer.BlockCopy(raw, 0, wide, 0, got);
                            frames = got / 2;
                        }
                        // If nothing was read, the stream has ended; the loop then waits for
                        // output.Queued to reach zero before finishing.
                        if (frames <= 0) { endOfStream = true; break; }

                        float scale = _volume * _volume; // at full volume the samples pass through untouched
                        // Near full volume, the scaling loop is skipped, since it would not change
                        // any sample.
                        if (scale < 0.999f)
                            for (int i = 0; i < frames; i++) wide[i] = (short)(wide[i] * scale);

                        output.Submit(wide, frames);
                    }

                    // The position is the seek origin plus played frames converted to ticks: with
                    // originTicks at 30 s and PlayedFrames at 96000 at 48000 Hz, the result is 32
                    // s.
                    Interlocked.Exchange(ref _positionTicks, originTicks + output.PlayedFrames * TimeSpan.TicksPerSecond / rate);

                    // A natural end requires an empty queue, so Finished is never raised while
                    // audio is still queued.
                    if (endOfStream && output.Queued == 0) { finishedNaturally = true; break; }
                    Thread.Sleep(15);
                }
            }
            catch (Exception ex)
            {
                if (!_stop) Failed?.Invoke(ex.Message);
            }
            finally
            {
                // Runs on every exit path: the decoder process, the output and an owned source are
                // all released here.
                FfmpegTool.Kill(ffmpeg);
                if (output != null) output.Dispose();
                if (_source != null) _source.Dispose();
            }
            // Like the Windows path, this raises Finished only after cleanup and only on a natural
            // end.
            if (finishedNaturally && !_stop) Finished?.Invoke();
        }

        /// <summary>
        /// Keeps the first two channels of each interleaved frame and drops the rest. With 6
        /// channels and a count of 12 there are 2 frames, so four shorts are written and 4 is
        /// returned, a count of samples rather than frames.
        /// </summary>
        static int Downmix(short[] wide, int count, int channels, short[] stereo)
        {
            int frames = count / channels;
            for (int f = 0; f < frames; f++) { stereo[f * 2] = wide[f * channels]; stereo[f * 2 + 1] = wide[f * channels + 1]; }
            return frames * 2;
        }

        byte[] ReadSource(out bool endOfStream)
        {
            // Reads about a twentieth of a second, at least 256 frames: at 44100 Hz stereo that is
            // 2205 frames, 4410 samples and 8820 bytes.
            var samples = new short[Math.Max(256, _source.SampleRate / 20) * _source.Channels];
            int wrote = _source.Read(samples, samples.Length);
            // A read of zero or less ends the stream and yields an empty chunk.
            endOfStream = wrote <= 0;
            if (wrote <= 0) return new byte[0];
            var bytes = new byte[wrote * 2];
            // Copies the shorts' bytes in memory order, the layout that later goes to waveOut.
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        static byte[] ReadChunk(IMFSourceReader reader, out bool endOfStream)
        {
            endOfStream = false;
            int flags;
            IMFSample sample;
            long timestamp;
            int streamIndex;
            int hr = reader.ReadSample(FirstAudioStream, 0, out streamIndex, out flags, out timestamp, out sample);
            // A failed read counts as end of stream, so a decode error ends playback through
            // Finished, not Failed.
            if (hr < 0 || (flags & EndOfStreamFlag) != 0)
            {
                endOfStream = true;
                if (sample != null) Marshal.ReleaseComObject(sample);
                return new byte[0];
            }
            if (sample == null) return new byte[0]; // a gap in the stream

            byte[] result = new byte[0];
            try
            {
                IMFMediaBuffer buffer;
                // Flattens the sample into one buffer. If this or Lock fails, the result stays
                // empty and the caller simply reads the next sample.
                if (sample.ConvertToContiguousBuffer(out buffer) >= 0)
                {
                    try
                    {
                        IntPtr data;
                        int max, length;
                        if (buffer.Lock(out data, out max, out length) >= 0)
                        {
                            // Copy out while the buffer is locked, then unlock; the finally block
                            // releases the COM buffer either way.
                            result = new byte[length];
                            Marshal.Copy(data, result, 0, length);
                            buffer.Unlock();
                        }
                    }
                    finally { Marshal.ReleaseComObject(buffer); }
                }
            }
            finally { Marshal.ReleaseComObject(sample); }
            return result;
        }

        static void Check(int hr, string what)
        {
            // Negative HRESULTs mean failure; the message carries the step name and the code as
            // eight hex digits.
            if (hr < 0) throw new InvalidOperationException(what + " (0x" + hr.ToString("X8") + ").");
        }
    }
}
