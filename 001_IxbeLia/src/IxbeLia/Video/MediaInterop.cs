/*
 * Declares the Media Foundation functions, attribute keys, flags and COM interfaces used to decode
 * and write media on Windows. Media Foundation is started with MFStartup and stopped with
 * MFShutdown. In between, attribute and media-type objects are created and filled with the GUID
 * keys here, and a source reader is opened from a URL or from a byte stream wrapped around an
 * IStream. A sink writer is opened for an output URL. Each PreserveSig method returns an HRESULT,
 * which Check turns into an exception when it is negative. Release frees COM objects at once, and
 * SampleBytes copies a sample's data into managed memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IxbeLia.Video
{
    /// <summary>
    /// Windows Media Foundation, as far as the video player, the saver and the GIF maker use it: the
    /// source reader (decoding a file or a byte stream), the sink writer (copying streams into an
    /// MP4), and the attribute keys and formats they are set up with. Used on Windows only; the
    /// other systems go through ffmpeg.
    /// </summary>
    internal static class MediaInterop
    {
        // ---- attribute keys and formats (mfapi.h, mfidl.h, mfreadwrite.h) ----

        public static readonly Guid MajorType = new Guid("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        /// <summary>
        /// Paired with MajorType on a media type: MajorType says video or audio, and Subtype gives
        /// the exact format, such as VideoFormatRgb32 or AudioFormatPcm.
        /// </summary>
        public static readonly Guid Subtype = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        /// <summary>
        /// These two are values for the MajorType key.
        /// </summary>
        public static readonly Guid MediaTypeVideo = new Guid("73646976-0000-0010-8000-00AA00389B71");
        public static readonly Guid MediaTypeAudio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        public static readonly Guid VideoFormatRgb32 = new Guid("00000016-0000-0010-8000-00AA00389B71");
        public static readonly Guid AudioFormatPcm = new Guid("00000001-0000-0010-8000-00AA00389B71");
        /// <summary>
        /// Width and height packed into one 64-bit value, width in the high 32 bits and height in
        /// the low 32, so it is read with GetUINT64.
        /// </summary>
        public static readonly Guid FrameSize = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
        /// <summary>
        /// Bytes per row, stored as a 32-bit value that is negative for bottom-up images, which is
        /// why it is read into a signed int.
        /// </summary>
        public static readonly Guid DefaultStride = new Guid("644b4e48-1e02-4516-b0eb-c01ca9d49ac6");
        /// <summary>
        /// A presentation attribute of the whole source, in 100-nanosecond units, read through
        /// GetPresentationAttribute as a 64-bit PropVariant.
        /// </summary>
        public static readonly Guid Duration = new Guid("6c990d33-bb8e-477a-8598-0d5d96fcd88a");
        /// <summary>
        /// Format keys for PCM audio, each one a 32-bit value.
        /// </summary>
        public static readonly Guid AudioChannels = new Guid("37e48bf5-645e-4c5b-89de-ada9e29b696a");
        public static readonly Guid AudioSampleRate = new Guid("5faeeae7-0290-4c31-9e8a-c534f68d9dba");
        public static readonly Guid AudioBitsPerSample = new Guid("f2deb57f-40fa-4764-aa33-ed4f2d1ff669");
        /// <summary>
        /// Set on the reader's attributes so it may convert decoded video to a requested format
        /// such as RGB32.
        /// </summary>
        public static readonly Guid EnableAdvancedVideoProcessing = new Guid("0f81da2c-b537-4672-a8b2-a681b17307a3");
        /// <summary>
        /// A sink writer attribute: with throttling off, the writer takes samples as fast as they
        /// come instead of pacing them.
        /// </summary>
        public static readonly Guid SinkWriterDisableThrottling = new Guid("08b845d8-2b74-4afe-9d53-be16d2d5ae4f");
        /// <summary>
        /// Set on a byte stream's attributes to say what the bytes hold, since a stream has no file
        /// extension to go by.
        /// </summary>
        public static readonly Guid ByteStreamContentType = new Guid("fc358289-3cb6-460c-a424-b6681260375a");

        /// <summary>
        /// Special stream indexes the reader accepts in place of a real stream number. As ints they
        /// are negative; 0xFFFFFFFC is -4.
        /// </summary>
        public const int MF_SOURCE_READER_FIRST_VIDEO_STREAM = unchecked((int)0xFFFFFFFC);
        public const int MF_SOURCE_READER_ALL_STREAMS = unchecked((int)0xFFFFFFFE);
        public const int MF_SOURCE_READER_MEDIASOURCE = unchecked((int)0xFFFFFFFF);
        /// <summary>
        /// Bits in ReadSample's streamFlags. Several can be set at once, so each is tested with a
        /// bitwise and.
        /// </summary>
        public const int MF_SOURCE_READERF_ENDOFSTREAM = 0x00000002;
        public const int MF_SOURCE_READERF_CURRENTMEDIATYPECHANGED = 0x00000020;

        // ---- functions ----

        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFStartup(int version, int flags);

        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFShutdown();

        /// <summary>
        /// The initial size is only a hint for how many attributes will be stored.
        /// </summary>
        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFCreateAttributes(out IMFAttributes attributes, int initialSize);

        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFCreateMediaType(out IMFMediaType mediaType);

        /// <summary>
        /// Wraps a COM IStream, so the reader can decode from memory or any stream rather than only
        /// from a file.
        /// </summary>
        [DllImport("mfplat.dll", ExactSpelling = true)]
        public static extern int MFCreateMFByteStreamOnStream(IStream stream, out IMFByteStream byteStream);

        [DllImport("mfreadwrite.dll", ExactSpelling = true)]
        public static extern int MFCreateSourceReaderFromURL([MarshalAs(UnmanagedType.LPWStr)] string url,
            IMFAttributes attributes, out IMFSourceReader reader);

        [DllImport("mfreadwrite.dll", ExactSpelling = true)]
        public static extern int MFCreateSourceReaderFromByteStream(IMFByteStream byteStream,
            IMFAttributes attributes, out IMFSourceReader reader);

        /// <summary>
        /// The byte stream is taken as a raw pointer so that a null one can be passed, which makes
        /// the writer open the URL itself.
        /// </summary>
        [DllImport("mfreadwrite.dll", ExactSpelling = true)]
        public static extern int MFCreateSinkWriterFromURL([MarshalAs(UnmanagedType.LPWStr)] string url,
            IntPtr byteStream, IMFAttributes attributes, out IMFSinkWriter writer);

        /// <summary>A failed call becomes an error that says what was being done.</summary>
        public static void Check(int hr, string what)
        {
            // Negative HRESULTs are failures, while S_FALSE and other non-negative codes pass.
            // E_FAIL during a lock comes out as "Lock (0x80004005)".
            if (hr < 0) throw new InvalidOperationException(what + " (0x" + hr.ToString("X8") + ")");
        }

        /// <summary>Lets go of a COM object at once rather than at the next collection; null is fine.</summary>
        public static void Release(object o)
        {
            // ReleaseComObject drops the runtime wrapper's reference, so the wrapper must not be
            // used again afterwards.
            if (o != null && Marshal.IsComObject(o)) Marshal.ReleaseComObject(o);
        }

        /// <summary>A sample's bytes, all its buffers as one.</summary>
        public static byte[] SampleBytes(IMFSample sample)
        {
            // A sample can hold several buffers; the contiguous buffer joins them when needed, so
            // a single Lock covers every byte.
            Check(sample.ConvertToContiguousBuffer(out IMFMediaBuffer buffer), "ConvertToContiguousBuffer");
            try
            {
                // The current length, not the maximum length, is the number of valid bytes.
                Check(buffer.Lock(out IntPtr data, out _, out int length), "Lock");
                try
                {
                    var bytes = new byte[length];
                    // The copy happens before Unlock because the pointer is valid only while the
                    // buffer is locked.
                    Marshal.Copy(data, bytes, 0, length);
                    return bytes;
                }
                finally { buffer.Unlock(); }
            }
            finally { Release(buffer); }
        }

        /// <summary>
        /// PROPVARIANT as far as a 64-bit value goes: the type (VT_I8 is 20) at 0 and the value at 8;
        /// 24 bytes, its size in a 64-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)]
        public struct PropVariant
        {
            /// <summary>
            /// The type tag; VT_I8 says that HVal holds the value.
            /// </summary>
            [FieldOffset(0)] public ushort Vt;
            /// <summary>
            /// Offset 8 skips the tag and the three reserved 16-bit fields that follow it.
            /// </summary>
            [FieldOffset(8)] public long HVal;
        }

        // ---- interfaces, every method in its vtable place up to the last one called ----

        [ComImport, Guid("2cd2d921-c447-44a7-a13c-4adabfc247e3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMFAttributes
        {
            /// <summary>
            /// Placeholders fill the vtable slots of methods that are not called, so the declared
            /// methods land at their real positions. A placeholder cannot be called with arguments.
            /// </summary>
            void GetItem(); void GetItemType(); void CompareItem(); void Compare();
            /// <summary>
            /// PreserveSig returns the HRESULT instead of throwing, so the caller can hand it to
            /// Check.
            /// </summary>
            [PreserveSig] int GetUINT32([MarshalAs(UnmanagedType.LPStruct)] Guid key, out int value);
            [PreserveSig] int GetUINT64([MarshalAs(UnmanagedType.LPStruct)] Guid key, out long value);
            void GetDouble(); void GetGUID(); void GetStringLength(); void GetString(); void GetAllocatedString();
            void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown();
            void SetItem(); void DeleteItem(); void DeleteAllItems();
            /// <summary>
            /// The setters follow in IMFAttributes order, and the interface ends at SetString, the
            /// last method used.
            /// </summary>
            [PreserveSig] int SetUINT32([MarshalAs(UnmanagedType.LPStruct)] Guid key, int value);
            void SetUINT64(); void SetDouble();
            [PreserveSig] int SetGUID([MarshalAs(UnmanagedType.LPStruct)] Guid key, [MarshalAs(UnmanagedType.LPStruct)] Guid value);
            [PreserveSig] int SetString([MarshalAs(UnmanagedType.LPStruct)] Guid key, [MarshalAs(UnmanagedType.LPWStr)] string value);
        }

        /// <summary>An IMFAttributes first: its methods are repeated, in the same places.</summary>
        [ComImport, Guid("44ae0fa8-ea31-4109-8d2e-4cae4997c555"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMFMediaType
        {
            /// <summary>
            /// Redeclared rather than inherited, because a COM interop interface does not put its
            /// base interface's methods into its own vtable. The order must match IMFAttributes
            /// exactly.
            /// </summary>
            void GetItem(); void GetItemType(); void CompareItem(); void Compare();
            [PreserveSig] int GetUINT32([MarshalAs(UnmanagedType.LPStruct)] Guid key, out int value);
            [PreserveSig] int GetUINT64([MarshalAs(UnmanagedType.LPStruct)] Guid key, out long value);
            void GetDouble(); void GetGUID(); void GetStringLength(); void GetString(); void GetAllocatedString();
            void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown();
            void SetItem(); void DeleteItem(); void DeleteAllItems();
            [PreserveSig] int SetUINT32([MarshalAs(UnmanagedType.LPStruct)] Guid key, int value);
            void SetUINT64(); void SetDouble();
            [PreserveSig] int SetGUID([MarshalAs(UnmanagedType.LPStruct)] Guid key, [MarshalAs(UnmanagedType.LPStruct)] Guid value);
        }

        [ComImport, Guid("c40a00f2-b93a-4d80-ae8c-5a1c634f58e4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMFSample
        {
            /// <summary>
            /// The thirty IMFAttributes methods come first, on these six lines; their count fixes
            /// where the sample's own methods begin.
            /// </summary>
            void GetItem(); void GetItemType(); void CompareItem(); void Compare(); void GetUINT32(); void GetUINT64();
            void GetDouble(); void GetGUID(); void GetStringLength(); void GetString(); void GetAllocatedString();
            void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown(); void SetItem();
            void DeleteItem(); void DeleteAllItems(); void SetUINT32(); void SetUINT64(); void SetDouble(); void SetGUID();
            void SetString(); void SetBlob(); void SetUnknown(); void LockStore(); void UnlockStore(); void GetCount();
            void GetItemByIndex(); void CopyAllItems();
            /// <summary>
            /// The sample's own methods, kept as placeholders up to ConvertToContiguousBuffer,
            /// which is the thirty-ninth slot.
            /// </summary>
            void GetSampleFlags(); void SetSampleFlags(); void GetSampleTime(); void SetSampleTime();
            void GetSampleDuration(); void SetSampleDuration(); void GetBufferCount(); void GetBufferByIndex();
            [PreserveSig] int ConvertToContiguousBuffer(out IMFMediaBuffer buffer);
        }

        [ComImport, Guid("045FA593-8799-42b8-BC8D-8968C6453507"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMFMediaBuffer
        {
            /// <summary>
            /// The pointer stays valid until Unlock. maxLength is the allocated size and
            /// currentLength the bytes of data.
            /// </summary>
            [PreserveSig] int Lock(out IntPtr buffer, out int maxLength, out int currentLength);
            [PreserveSig] int Unlock();
        }

        /// <summary>Only handed from one function to the next; asked for IMFAttributes to set its content type.</summary>
        [ComImport, Guid("ad4c1b00-4bf7-422f-9175-756693d9130d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMFByteStream
        {
        }

        [ComImport, Guid("70ae66f2-c809-4e4f-8915-bdcb406b7993"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMFSourceReader
        {
            [PreserveSig] int GetStreamSelection(int streamIndex, [MarshalAs(UnmanagedType.Bool)] out bool selected);
            [PreserveSig] int SetStreamSelection(int streamIndex, [MarshalAs(UnmanagedType.Bool)] bool selected);
            /// <summary>
            /// mediaTypeIndex walks the formats a stream offers natively; an index past the last
            /// one fails.
            /// </summary>
            [PreserveSig] int GetNativeMediaType(int streamIndex, int mediaTypeIndex, out IMFMediaType mediaType);
            [PreserveSig] int GetCurrentMediaType(int streamIndex, out IMFMediaType mediaType);
            /// <summary>
            /// The reserved argument must be IntPtr.Zero.
            /// </summary>
            [PreserveSig] int SetCurrentMediaType(int streamIndex, IntPtr reserved, IMFMediaType mediaType);
            /// <summary>
            /// The position is in 100-nanosecond units as a VT_I8 PropVariant. An empty Guid as the
            /// time format selects that unit.
            /// </summary>
            [PreserveSig] int SetCurrentPosition([MarshalAs(UnmanagedType.LPStruct)] Guid timeFormat, [In] ref PropVariant position);
            /// <summary>
            /// At end of stream, streamFlags carries MF_SOURCE_READERF_ENDOFSTREAM and the sample
            /// may be null.
            /// </summary>
            [PreserveSig] int ReadSample(int streamIndex, int controlFlags, out int actualStreamIndex,
                out int streamFlags, out long timestamp, out IMFSample sample);
            [PreserveSig] int Flush(int streamIndex);
            [PreserveSig] int GetServiceForStream(int streamIndex, [MarshalAs(UnmanagedType.LPStruct)] Guid service,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr result);
            /// <summary>
            /// Takes MF_SOURCE_READER_MEDIASOURCE as the stream index for attributes of the whole
            /// source, such as Duration.
            /// </summary>
            [PreserveSig] int GetPresentationAttribute(int streamIndex, [MarshalAs(UnmanagedType.LPStruct)] Guid attribute,
                out PropVariant value);
        }

        [ComImport, Guid("3137f1cd-fe5e-4805-a5d8-fb477448cb3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMFSinkWriter
        {
            /// <summary>
            /// The writer's order is: add the streams, set their input types, call BeginWriting,
            /// write the samples, then call DoFinalize.
            /// </summary>
            [PreserveSig] int AddStream(IMFMediaType targetMediaType, out int streamIndex);
            [PreserveSig] int SetInputMediaType(int streamIndex, IMFMediaType inputMediaType, IntPtr encodingParameters);
            /// <summary>
            /// No stream can be added after this call, so every AddStream and SetInputMediaType
            /// must come first.
            /// </summary>
            [PreserveSig] int BeginWriting();
            [PreserveSig] int WriteSample(int streamIndex, IMFSample sample);
            /// <summary>
            /// Marks a gap in one stream at the given timestamp, in 100-nanosecond units.
            /// </summary>
            [PreserveSig] int SendStreamTick(int streamIndex, long timestamp);
            [PreserveSig] int PlaceMarker(int streamIndex, IntPtr context);
            [PreserveSig] int NotifyEndOfSegment(int streamIndex);
            [PreserveSig] int Flush(int streamIndex);
            /// <summary>IMFSinkWriter::Finalize, named so it isn't taken for a destructor.</summary>
            [PreserveSig] int DoFinalize();
        }
    }
}
