/*
 * Decodes and encodes images held in native memory, either through FnaImage when Engine.IsFna is
 * set or by calling FNA3D's image functions directly. On the direct path a managed Stream is
 * wrapped in cdecl callbacks that native code calls during the load or save. The context pointer
 * stays zero because each callback closes over the stream. Pixel memory returned by Read is
 * released with FNA3D_Image_Free, which picks its backend by the same flag, so the flag has to
 * stay the same between the two calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using IxbeLia.Fna;

namespace IxbeLia.Core
{
    /// <summary>
    /// PNG and JPEG reading and writing through the FNA3D native image routines.
    /// </summary>
    internal static class ImageCodec
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int ReadFunc(IntPtr context, IntPtr data, int size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SkipFunc(IntPtr context, int n);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int EofFunc(IntPtr context);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void WriteFunc(IntPtr context, IntPtr data, int size);

        [DllImport("FNA3D", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FNA3D_Image_Load(
            ReadFunc readFunc, SkipFunc skipFunc, EofFunc eofFunc, IntPtr context,
            out int width, out int height, out int length,
            int forceWidth, int forceHeight, byte zoom);

        [DllImport("FNA3D", EntryPoint = "FNA3D_Image_Free", CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativeFree(IntPtr memory);

        [DllImport("FNA3D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FNA3D_Image_SavePNG(
            WriteFunc writeFunc, IntPtr context, int sourceWidth, int sourceHeight, int width, int height, IntPtr data);

        [DllImport("FNA3D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FNA3D_Image_SaveJPG(
            WriteFunc writeFunc, IntPtr context, int sourceWidth, int sourceHeight, int width, int height, IntPtr data, int quality);

        public static void FNA3D_Image_Free(IntPtr memory)
        {
            if (Engine.IsFna) { FnaImage.Free(memory); return; }
            NativeFree(memory);
        }

        public static IntPtr Read(Stream stream, out int width, out int height, out int length)
        {
            if (Engine.IsFna) { return FnaImage.Read(stream, out width, out height, out length); }

            var buffer = new byte[4096];
            // Fills up to size bytes at data through a 4 KB staging buffer. It loops because
            // Stream.Read may return fewer bytes than asked, and returns a short count once the
            // stream runs out.
            var read = new ReadFunc((context, data, size) =>
            {
                int done = 0;
                while (done < size)
                {
                    int got = stream.Read(buffer, 0, Math.Min(buffer.Length, size - done));
                    if (got <= 0)
                        break;
                    Marshal.Copy(buffer, 0, data + done, got);
                    done += got;
                }
                return done;
            });
            var skip = new SkipFunc((context, n) =>
            {
                // A seekable stream jumps forward. Any other stream is read and discarded in
                // buffer-sized pieces until n bytes are gone or the stream ends.
                if (stream.CanSeek) { stream.Seek(n, SeekOrigin.Current); return; }
                while (n > 0)
                {
                    int got = stream.Read(buffer, 0, Math.Min(buffer.Length, n));
                    if (got <= 0)
                        break;
                    n -= got;
                }
            });
            // A non-seekable stream is never reported as ended, so its end shows only as a short
            // read from the read callback.
            var eof = new EofFunc(context => !stream.CanSeek || stream.Position < stream.Length ? 0 : 1);

            var memory = FNA3D_Image_Load(read, skip, eof, IntPtr.Zero, out width, out height, out length, -1, -1, 0);
            // Native code holds only function pointers to these delegates. They are kept reachable
            // until the load call returns, so the collector cannot free them mid-call.
            GC.KeepAlive(read);
            GC.KeepAlive(skip);
            GC.KeepAlive(eof);
            return memory;
        }

        public static void WritePng(Stream stream, int width, int height, IntPtr data)
        {
            if (Engine.IsFna) { FnaImage.WritePng(stream, width, height, data); return; }
            var write = Writer(stream);
            // Width and height are passed both as the source size and as the output size.
            FNA3D_Image_SavePNG(write, IntPtr.Zero, width, height, width, height, data);
            GC.KeepAlive(write);
        }

        public static void WriteJpg(Stream stream, int width, int height, IntPtr data, int quality)
        {
            if (Engine.IsFna) { FnaImage.WriteJpg(stream, width, height, data, quality); return; }
            var write = Writer(stream);
            FNA3D_Image_SaveJPG(write, IntPtr.Zero, width, height, width, height, data, quality);
            GC.KeepAlive(write);
        }

        private static WriteFunc Writer(Stream stream)
        {
            return (context, data, size) =>
            {
                // Each chunk the encoder hands over is copied into a fresh managed array of
                // exactly that size, then written to the stream.
                var buffer = new byte[size];
                Marshal.Copy(data, buffer, 0, size);
                stream.Write(buffer, 0, size);
            };
        }
    }
}
