/*
 * Decodes the first frame of a picture through COM. The bytes are wrapped in a memory stream, and
 * the imaging factory creates a decoder for them. The frame is converted to 32-bit BGRA, copied
 * straight into a pinned Pixels buffer, and swapped to RGBA in place. Every failing HRESULT
 * becomes an exception through Check, and every COM object that was obtained is released in a
 * finally block, whether decoding succeeds or not.
 */
using System;
using System.Runtime.InteropServices;
using IxbeLia.Core;

namespace IxbeLia.ChatImages
{
    // Windows Imaging Component decoding, for the containers the bundled decoder does not read.
    // Only the vtable slots up to the methods used are declared.
    internal static class WicDecoder
    {
        /// <summary>
        /// The class id handed to GetTypeFromCLSID to create the imaging factory.
        /// </summary>
        private static readonly Guid FactoryClass = new Guid("cacaf262-9370-4615-a13b-9f5539da4c0a");
        private static readonly Guid Bgra32 = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90f");   // GUID_WICPixelFormat32bppBGRA

        [ComImport, Guid("ec5ec8a9-c395-4314-9c77-54d7a935ff70"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IWICImagingFactory
        {
            /// <summary>
            /// This is a slot holder only and is never called. It must stay first so that
            /// CreateDecoderFromStream lands on the second slot. The same holds for every
            /// parameterless stub below.
            /// </summary>
            void CreateDecoderFromFilename();
            /// <summary>
            /// PreserveSig returns the HRESULT as an int instead of throwing, so the caller passes
            /// it to Check.
            /// </summary>
            [PreserveSig] int CreateDecoderFromStream(System.Runtime.InteropServices.ComTypes.IStream stream,
                                                     IntPtr vendor, int options, out IWICBitmapDecoder decoder);
        }

        [ComImport, Guid("9edde9e7-8dee-47ea-99df-e6faf2ed44bf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IWICBitmapDecoder
        {
            void QueryCapability();
            void Initialize();
            void GetContainerFormat();
            void GetDecoderInfo();
            void CopyPalette();
            void GetMetadataQueryReader();
            void GetPreview();
            void GetColorContexts();
            void GetThumbnail();
            void GetFrameCount();   // only frame 0 is asked for here
            [PreserveSig] int GetFrame(int index, out IWICBitmapSource frame);
        }

        [ComImport, Guid("00000120-a8f2-4877-ba0a-fd2b6645fb94"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IWICBitmapSource
        {
            [PreserveSig] int GetSize(out int width, out int height);
            void GetPixelFormat();
            void GetResolution();
            void CopyPalette();
            [PreserveSig] int CopyPixels(IntPtr rectangle, int stride, int bufferSize, IntPtr buffer);
        }

        [DllImport("shlwapi.dll")]
        private static extern System.Runtime.InteropServices.ComTypes.IStream SHCreateMemStream(byte[] data, int size);

        [DllImport("windowscodecs.dll")]
        private static extern int WICConvertBitmapSource([MarshalAs(UnmanagedType.LPStruct)] Guid format,
                                                        IWICBitmapSource source, out IWICBitmapSource converted);

        public static Pixels Decode(byte[] data)
        {
            IWICImagingFactory factory = (IWICImagingFactory) Activator.CreateInstance(Type.GetTypeFromCLSID(FactoryClass));
            // Without a stream there is nothing to decode, so a null result stops here before any
            // COM call.
            System.Runtime.InteropServices.ComTypes.IStream stream = SHCreateMemStream(data, data.Length);
            if (stream == null) throw new InvalidOperationException("No memory stream.");
            IWICBitmapDecoder decoder = null;
            IWICBitmapSource frame = null, pixels = null;
            try
            {
                Check(factory.CreateDecoderFromStream(stream, IntPtr.Zero, 1, out decoder));
                Check(decoder.GetFrame(0, out frame));
                // Converting makes the copy 4 bytes per pixel whatever the source format, which
                // the stride of width * 4 below relies on.
                Check(WICConvertBitmapSource(Bgra32, frame, out pixels));

                int width, height;
                Check(pixels.GetSize(out width, out height));
                // 8192 x 8192 comes to exactly 256 MiB and passes, while 8193 x 8192 is refused.
                // The cap also keeps width * 4 * height within int for CopyPixels.
                if (width <= 0 || height <= 0 || (long) width * height * 4 > 256L * 1024 * 1024)
                    throw new InvalidOperationException("Unsupported picture size.");

                Pixels result = new Pixels(width, height);
                // Pinning keeps the garbage collector from moving the array while native code
                // writes into it. The handle is freed even if the copy fails.
                GCHandle pin = GCHandle.Alloc(result.Data, GCHandleType.Pinned);
                // A null rectangle asks for the whole frame.
                try { Check(pixels.CopyPixels(IntPtr.Zero, width * 4, width * 4 * height, pin.AddrOfPinnedObject())); }
                finally { pin.Free(); }
                byte[] d = result.Data;
                // Swaps bytes 0 and 2 of each pixel, so green and alpha stay where they are.
                for (int i = 0; i < d.Length; i += 4) { byte b = d[i]; d[i] = d[i + 2]; d[i + 2] = b; }   // BGRA to RGBA
                return result;
            }
            finally
            {
                // Releases in the reverse order of creation. Anything not yet obtained when an
                // earlier step threw is still null and is skipped.
                Release(pixels); Release(frame); Release(decoder); Release(stream); Release(factory);
            }
        }

        /// <summary>
        /// A negative HRESULT is a failure, and Marshal turns it into the matching exception.
        /// </summary>
        private static void Check(int hr) { if (hr < 0) Marshal.ThrowExceptionForHR(hr); }

        /// <summary>
        /// Skips nulls and anything that is not a runtime-callable wrapper.
        /// </summary>
        private static void Release(object com) { if (com != null && Marshal.IsComObject(com)) Marshal.ReleaseComObject(com); }
    }
}
