/*
 * Decodes an audio file into one mono float array at a requested rate, optionally limited to a
 * start and a duration. On Windows, Mono runs DecodeMf on its own MTA thread and waits for it.
 * DecodeMf has Media Foundation deliver 32-bit float samples, averages the channels, and hands the
 * result to Resample. Ogg files go to Vorbis: directly off Windows, or as a fallback after a Media
 * Foundation failure other than cancellation. Other files off Windows go to DecodeFfmpeg, where
 * ffmpeg trims, downmixes and resamples.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using IxbeLia.Core;

namespace IxbeLia.Songs
{
    // Media Foundation reads practically any audio file Windows knows (mp3, m4a,
    // flac, wav, wma) and we turn it into one mono float stream at a target rate.
    public static class AudioDecode
    {
        const int MF_VERSION=0x00020070, MFSTARTUP_FULL=0;
        const int FirstAudioStream=unchecked((int)0xFFFFFFFD), MF_SOURCE_READERF_ENDOFSTREAM=2;
        static readonly Guid MajorType=new Guid("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        static readonly Guid SubType=new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        static readonly Guid AudioMajor=new Guid("73647561-0000-0010-8000-00AA00389B71");
        static readonly Guid FloatFormat=new Guid("00000003-0000-0010-8000-00AA00389B71");
        static readonly Guid Channels=new Guid("37e48bf5-645e-4c5b-89de-ada9e29b696a");
        static readonly Guid Rate=new Guid("5faeeae7-0290-4c31-9e8a-c534f68d9dba");
        static readonly Guid Bits=new Guid("f2deb57f-40fa-4764-aa33-ed4f2d1ff669");
        /// <summary>
        /// FirstAudioStream and FirstAudioReaderStream hold the same value: the first selects the
        /// stream and sets its type, the second is used for reading. AllStreams only deselects
        /// everything.
        /// </summary>
        const int AllStreams=unchecked((int)0xFFFFFFFE), FirstAudioReaderStream=unchecked((int)0xFFFFFFFD);

        [DllImport("mfplat.dll",ExactSpelling=true)] static extern int MFStartup(int version, int flags);
        [DllImport("mfplat.dll",ExactSpelling=true)] static extern int MFShutdown();
        [DllImport("mfplat.dll",ExactSpelling=true)] static extern int MFCreateMediaType(out IMFMediaType mediaType);
        [DllImport("mfreadwrite.dll",ExactSpelling=true)] static extern int MFCreateSourceReaderFromURL([MarshalAs(UnmanagedType.LPWStr)] string url, IntPtr attributes, out IMFSourceReader reader);
        [ComImport,Guid("70ae66f2-c809-4e4f-8915-bdcb406b7993"),InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IMFSourceReader
        {
            [PreserveSig] int GetStreamSelection(int streamIndex,[MarshalAs(UnmanagedType.Bool)] out bool selected);
            [PreserveSig] int SetStreamSelection(int streamIndex,[MarshalAs(UnmanagedType.Bool)] bool selected);
            [PreserveSig] int GetNativeMediaType(int streamIndex,int mediaTypeIndex,out IMFMediaType mediaType);
            [PreserveSig] int GetCurrentMediaType(int streamIndex,out IMFMediaType mediaType);
            [PreserveSig] int SetCurrentMediaType(int streamIndex,IntPtr reserved,IMFMediaType mediaType);
            [PreserveSig] int SetCurrentPosition([MarshalAs(UnmanagedType.LPStruct)] Guid timeFormat,ref PropVariant position);
            [PreserveSig] int ReadSample(int streamIndex,int controlFlags,out int actualStreamIndex,out int streamFlags,out long timestamp,out IMFSample sample);
        }

        [ComImport,Guid("44ae0fa8-ea31-4109-8d2e-4cae4997c555"),InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IMFMediaType
        {
            /// <summary>
            /// The parameterless void members only fill vtable slots in declaration order, so the
            /// used methods land at the right positions. Reordering or removing any of them would
            /// call the wrong native method.
            /// </summary>
            void GetItem(); void GetItemType(); void CompareItem(); void Compare();
            [PreserveSig] int GetUINT32([MarshalAs(UnmanagedType.LPStruct)] Guid key,out int value);
            void GetUINT64(); void GetDouble(); void GetGUID(); void GetStringLength(); void GetString(); void GetAllocatedString(); void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown(); void SetItem(); void DeleteItem(); void DeleteAllItems();
            [PreserveSig] int SetUINT32([MarshalAs(UnmanagedType.LPStruct)] Guid key,int value);
            void SetUINT64(); void SetDouble();
            [PreserveSig] int SetGUID([MarshalAs(UnmanagedType.LPStruct)] Guid key,[MarshalAs(UnmanagedType.LPStruct)] Guid value);
        }

        [ComImport,Guid("c40a00f2-b93a-4d80-ae8c-5a1c634f58e4"),InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IMFSample
        {
            /// <summary>
            /// Same slot filling: every member before ConvertToContiguousBuffer only holds its
            /// place.
            /// </summary>
            void GetItem(); void GetItemType(); void CompareItem(); void Compare(); void GetUINT32(); void GetUINT64(); void GetDouble(); void GetGUID(); void GetStringLength(); void GetString(); void GetAllocatedString(); void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown(); void SetItem(); void DeleteItem(); void DeleteAllItems(); void SetUINT32(); void SetUINT64(); void SetDouble(); void SetGUID(); void SetString(); void SetBlob(); void SetUnknown(); void LockStore(); void UnlockStore(); void GetCount(); void GetItemByIndex(); void CopyAllItems();	void GetSampleFlags(); void SetSampleFlags(); void GetSampleTime(); void SetSampleTime(); void GetSampleDuration(); void SetSampleDuration(); void GetBufferCount(); void GetBufferByIndex();
            [PreserveSig] int ConvertToContiguousBuffer(out IMFMediaBuffer buffer);
        }

        [ComImport,Guid("045FA593-8799-42b8-BC8D-8968C6453507"),InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IMFMediaBuffer
        {
            [PreserveSig] int Lock(out IntPtr buffer,out int maxLength,out int currentLength);
            [PreserveSig] int Unlock();
            [PreserveSig] int GetCurrentLength(out int length);
        }

        /// <summary>
        /// Explicit 16-byte layout with the type tag at offset 0 and the value at offset 8,
        /// matching the native PROPVARIANT passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Explicit,Size=16)]
        struct PropVariant
        {
            [FieldOffset(0)] public ushort Vt;
            [FieldOffset(8)] public long HVal;
        }

        // Start/duration in seconds let big sets decode a few songs at a time
        // without holding a whole album of float samples in memory.
        public static float[] Mono(string path, int targetRate, double startSeconds, double durationSeconds, Func<bool> cancel, Action<float> progress)
        {
            // Windows: Media Foundation (every format Windows knows, on a thread with
            // an MTA apartment). Linux/macOS: read through ffmpeg.
            if(!HostOS.IsWindows) {
                string extension=Path.GetExtension(path);
                if(extension.Equals(".ogg",StringComparison.OrdinalIgnoreCase)) { int rate; return Resample(Vorbis(path, out rate), rate, targetRate, startSeconds, durationSeconds); }
                return DecodeFfmpeg(path, targetRate, startSeconds, durationSeconds, cancel, progress);
            }
            // The worker hands back its result or exception through captured locals. Join blocks
            // the caller until decoding ends, and the exception is rethrown here.
            float[] result=null;
            Exception failure=null;
            var worker=new Thread(() =>
            {
                try { result=DecodeMf(path, targetRate, startSeconds, durationSeconds, cancel, progress); }
                catch(Exception e) { failure=e; }
            });
            worker.SetApartmentState(ApartmentState.MTA);
            worker.IsBackground=true;
            worker.Start();
            worker.Join();
            if(failure!=null) {
                // A failed Media Foundation decode of an .ogg file is retried through Vorbis, and
                // Resample applies start and duration. Cancellation is rethrown, not retried.
                if(!(failure is OperationCanceledException) && Path.GetExtension(path).ToLowerInvariant()==".ogg") { int ogg; return Resample(Vorbis(path, out ogg), ogg, targetRate, startSeconds, durationSeconds); }
                throw failure;
            }
            return result;
        }

        static float[] DecodeMf(string path, int targetRate, double startSeconds, double durationSeconds, Func<bool> cancel, Action<float> progress)
        {
            // Each call does its own MFStartup, balanced by MFShutdown in the finally block even
            // when opening or reading throws.
            int hr=MFStartup(MF_VERSION, MFSTARTUP_FULL);
            if(hr<0) throw new InvalidOperationException("Windows Media Foundation is not available.");
            IMFSourceReader reader=null;
            try {
                hr=MFCreateSourceReaderFromURL(path, IntPtr.Zero, out reader);
                if(hr<0) throw new InvalidDataException("Windows can't open this audio file (0x"+hr.ToString("X8")+").");

                reader.SetStreamSelection(AllStreams, false);
                reader.SetStreamSelection(FirstAudioStream, true);
                IMFMediaType want;
                MFCreateMediaType(out want);
                want.SetGUID(MajorType, AudioMajor);
                want.SetGUID(SubType, FloatFormat);
                want.SetUINT32(Bits, 32);
                // Requests only the major type, the float subtype and a 32-bit depth. The channel
                // count and rate stay as the source has them and are read back below.
                hr=reader.SetCurrentMediaType(FirstAudioStream, IntPtr.Zero, want);
                Marshal.ReleaseComObject(want);
                if(hr<0) throw new InvalidDataException("This audio format is not supported by Windows.");

                IMFMediaType have;
                reader.GetCurrentMediaType(FirstAudioStream, out have);
                have.GetUINT32(Channels, out int channels);
                have.GetUINT32(Rate, out int rate);
                Marshal.ReleaseComObject(have);
                // Rejecting zero channels and rates below 4000 Hz also keeps the rate*60 capacity
                // and the rate*10 progress modulus positive.
                if(channels<1 || rate<4000) throw new InvalidDataException("Unsupported audio layout.");

                if(startSeconds>0) {
                    // Media Foundation positions are in 100-nanosecond units, so 1.5 s becomes
                    // 15,000,000.
                    var position=new PropVariant { Vt=(ushort)20 /*VT_I8*/, HVal=(long)(startSeconds*10000000) };
                    reader.SetCurrentPosition(Guid.Empty, ref position);
                }
                // need counts frames at the source rate: 30 s at 44100 Hz is 1,323,000. With no
                // duration, the loop runs until end of stream.
                long need=durationSeconds>0 ? (long)(durationSeconds*rate) : long.MaxValue;
                List<float> mono=new List<float>(rate*60);
                while(mono.Count<need) {
                    if(cancel!=null && cancel()) throw new OperationCanceledException();
                    // Cancellation is checked before each read. A read may return no sample, and
                    // then only the end-of-stream flag is examined.
                    hr=reader.ReadSample(FirstAudioReaderStream, 0, out _, out int flags, out _, out IMFSample sample);
                    if(hr<0) throw new InvalidDataException("The audio could not be read (0x"+hr.ToString("X8")+").");
                    if(sample!=null) {
                        sample.ConvertToContiguousBuffer(out IMFMediaBuffer buffer);
                        buffer.Lock(out IntPtr data, out _, out int bytes);
                        // Lock reports bytes, four per float. The data is copied out and the
                        // buffer and sample are released before downmixing.
                        int floats=bytes/4;
                        float[] pcm=new float[floats];
                        Marshal.Copy(data, pcm, 0, floats);
                        buffer.Unlock();
                        Marshal.ReleaseComObject(buffer);
                        Marshal.ReleaseComObject(sample);
                        // Averages each interleaved frame into one value. A trailing partial frame
                        // is ignored, and copying stops mid-buffer once need frames are collected.
                        for(int i=0;i+channels<=floats && mono.Count<need;i+=channels) {
                            float sum=0;
                            for(int c=0;c<channels;c++) sum+=pcm[i+c];
                            mono.Add(sum/channels);
                        }
                        // Fires roughly when the count crosses a multiple of ten seconds, because
                        // only then is the remainder below the frames just delivered. The fraction
                        // assumes four minutes and is capped at 0.95: at 44100 Hz, 441500 frames
                        // report about 0.042.
                        if(mono.Count%(rate*10)<floats/channels && progress!=null) progress(Math.Min(0.95f,(float)mono.Count/(rate*240)));
                    }
                    if((flags&MF_SOURCE_READERF_ENDOFSTREAM)!=0) break;
                }
                // Seeking already applied the start and need the duration, so Resample only
                // changes the rate.
                return Resample(mono.ToArray(), rate, targetRate, 0, 0);
            }
            finally {
                if(reader!=null) Marshal.ReleaseComObject(reader);
                MFShutdown();
            }
        }

        // Ogg Vorbis decode through NVorbis.
        static float[] Vorbis(string path, out int sampleRate)
        {
            using(NVorbis.VorbisReader reader=new NVorbis.VorbisReader(path)) {
                sampleRate=reader.SampleRate;
                int channels=reader.Channels;
                List<float> mono=new List<float>();
                // Reads up to 4096 interleaved frames per call and averages channels as DecodeMf
                // does. The whole file is returned at its own rate, reported through sampleRate.
                float[] pcm=new float[channels*4096];
                int read;
                while((read=reader.ReadSamples(pcm, 0, pcm.Length))>0) {
                    for(int i=0;i+channels<=read;i+=channels) {
                        float sum=0;
                        for(int c=0;c<channels;c++) sum+=pcm[i+c];
                        mono.Add(sum/channels);
                    }
                }
                return mono.ToArray();
            }
        }

        // Streams mono float PCM out of ffmpeg in small blocks instead of
        // reading its whole output at once.
        static float[] DecodeFfmpeg(string path, int targetRate, double startSeconds, double durationSeconds, Func<bool> cancel, Action<float> progress)
        {
            if(!FfmpegTool.EnsureNow(null)) throw new InvalidOperationException("ffmpeg is needed to read this file on "+HostOS.Name+": install it with your package manager");
            double total=durationSeconds;
            // total only sizes the list and scales progress. Without a duration it is the probed
            // length minus the start, floored at zero.
            if(total<=0) {
                TimeSpan length=FfmpegTool.Probe(path).Duration;
                total=Math.Max(0, length.TotalSeconds-Math.Max(0, startSeconds));
            }
            // ffmpeg drops video, downmixes to one channel, resamples to targetRate and writes raw
            // little-endian 32-bit floats. -t uses the invariant culture, so its decimal separator
            // is a point.
            string extra="-vn -ac 1 -ar "+targetRate+" -f f32le -acodec pcm_f32le";
            if(durationSeconds>0) extra="-t "+durationSeconds.ToString("0.###", CultureInfo.InvariantCulture)+" "+extra;
            Process process=FfmpegTool.Decode(path, TimeSpan.FromSeconds(Math.Max(0, startSeconds)), extra);
            try {
                Stream stream=process.StandardOutput.BaseStream;
                List<float> result=new List<float>(Math.Max(1024, (int)(total*targetRate)));
                byte[] buffer=new byte[65536];
                int carried=0;
                int read;
                // Each read lands after the carried bytes. Whole floats are converted, and the 0–3
                // bytes of a split float move to the front: 10 available bytes give two floats and
                // carry 2.
                while((read=stream.Read(buffer, carried, buffer.Length-carried))>0) {
                    if(cancel!=null && cancel()) throw new OperationCanceledException();
                    int available=carried+read;
                    int floats=available-available%4;
                    for(int i=0;i<floats;i+=4) result.Add(BitConverter.ToSingle(buffer, i));
                    carried=available-floats;
                    if(carried>0) Buffer.BlockCopy(buffer, floats, buffer, 0, carried);
                    if(total>0 && progress!=null) progress((float)Math.Min(1, result.Count/(total*targetRate)));
                }
                // The process gets five seconds to exit and is killed in finally whether decoding
                // finished, failed or was cancelled. An empty result is reported as unreadable.
                process.WaitForExit(5000);
                if(result.Count==0) throw new InvalidDataException("ffmpeg could not read this file");
                return result.ToArray();
            }
            finally {
                FfmpegTool.Kill(process);
            }
        }

        public static float[] Resample(float[] input, int from, int to, double startSeconds, double durationSeconds)
        {
            if(startSeconds>0 || durationSeconds>0) {
                // Trimming is counted in input samples before the rate change: at 44100 Hz, start
                // 2 s and duration 1.5 s give begin 88200 and 66150 samples, both clamped to the
                // input.
                int begin=(int)Math.Min(input.Length, Math.Max(0, startSeconds)*from);
                int length=durationSeconds>0 ? (int)Math.Min(input.Length-begin, durationSeconds*from) : input.Length-begin;
                float[] cut=new float[Math.Max(0,length)];
                Array.Copy(input,begin,cut,0,cut.Length);
                input=cut;
            }
            // With equal rates the trimmed input, or the same array, comes back unfiltered.
            if(from==to) return input;
            double ratio=(double)to/from;
            int outLength=(int)(input.Length*ratio);
            float[] output=new float[outLength];
            // Windowed sinc anti-aliasing so downsampling doesn't fold the top
            // octave back as noise.
            const int Half=16;
            // Output sample i sits at input position i*step. From 44100 to 22050 Hz, ratio is 0.5,
            // step 2 and cutoff 0.475; upsampling keeps cutoff at 0.95.
            double cutoff=Math.Min(1, ratio)*0.95, step=1/ratio;
            int blocks=(outLength+4095)/4096;
            // Output is split into 4096-sample blocks run in parallel; each writes only its own
            // range.
            System.Threading.Tasks.Parallel.For(0, blocks, block =>
            {
                int end=Math.Min(outLength, (block+1)*4096);
                for(int i=block*4096;i<end;i++) {
                    double position=i*step;
                    int center=(int)Math.Floor(position);
                    double sum=0, weight=0;
                    // Sums 32 taps, center-15 to center+16, each weighted by a cutoff-scaled sinc
                    // times a Blackman window. Taps outside the input are skipped.
                    for(int k=center-Half+1;k<=center+Half;k++) {
                        if(k<0 || k>=input.Length) continue;
                        double x=position-k;
                        double sinc=Math.Abs(x)<1e-9 ? 1 : Math.Sin(Math.PI*x*cutoff)/(Math.PI*x*cutoff);
                        double window=0.42+0.5*Math.Cos(Math.PI*x/Half)+0.08*Math.Cos(2*Math.PI*x/Half);
                        double w=sinc*window;
                        sum+=input[k]*w; weight+=w;
                    }
                    // Dividing by the total weight keeps the gain at 1 near the edges, where taps
                    // are missing. A zero weight gives silence.
                    output[i]=weight!=0 ? (float)(sum/weight) : 0;
                }
            });
            return output;
        }
    }
}
