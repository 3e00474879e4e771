using System;
using System.Runtime.InteropServices;
using System.Text;
using SDL3;

namespace IxbeLia.Fna;

/// <summary>
/// The clipboard, for a PNG: SDL asks for the data only when something is pasted, so the bytes are
/// kept here and copied into an unmanaged buffer each time they are asked for.
/// </summary>
internal static class FnaClipboard
{
    // Kept alive for as long as SDL may call the callbacks or read the MIME list.
    private static SDL.SDL_ClipboardDataCallback _data;
    /// <summary>
    /// The cleanup callback does nothing: the buffer is freed by the next request instead.
    /// </summary>
    private static SDL.SDL_ClipboardCleanupCallback _cleanup;
    private static byte[] _png;
    private static IntPtr _mime;
    private static IntPtr _buffer;

    public static unsafe void SetPng(byte[] png)
    {
        _png = png;
        // Both delegates are created once, so SDL always holds the same instances that these
        // fields keep referenced.
        _data ??= Provide;
        _cleanup ??= _ => { };
        // The MIME list is built on the first call only and reused after that.
        if (_mime == IntPtr.Zero)
        {
            // Ten bytes: the nine characters of "image/png" plus the NUL.
            var text = Marshal.AllocHGlobal(10);
            Marshal.Copy(Encoding.ASCII.GetBytes("image/png\0"), 0, text, 10);
            _mime = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(_mime, text); // SDL reads the C strings out of an array of pointers
        }
        // One MIME type in the list.
        SDL.SDL_SetClipboardData(_data, _cleanup, IntPtr.Zero, _mime, (UIntPtr)1u);
    }

    /// <summary>What one paste asks for, in its own buffer, sized by the callback.</summary>
    private static unsafe IntPtr Provide(IntPtr userdata, byte* mimeType, IntPtr size)
    {
        // Read once, so the null check, the length and the copy all use the same array.
        var data = _png;
        if (data == null)
        {
            // Nothing to offer: a size of zero.
            Marshal.WriteIntPtr(size, IntPtr.Zero);
            return IntPtr.Zero;
        }
        // Only one buffer is outstanding at a time. The one handed out for the previous paste is
        // freed here, on the next request.
        if (_buffer != IntPtr.Zero) Marshal.FreeHGlobal(_buffer);
        _buffer = Marshal.AllocHGlobal(data.Length);
        Marshal.Copy(data, 0, _buffer, data.Length);
        Marshal.WriteIntPtr(size, (IntPtr)data.Length);
        return _buffer;
    }

    /// <summary>What the clipboard holds under a MIME type, or null if it holds none.</summary>
    public static byte[] Data(string mime)
    {
        if (!SDL.SDL_HasClipboardData(mime)) return null;
        var pointer = SDL.SDL_GetClipboardData(mime, out var size);
        if (pointer == IntPtr.Zero) return null;
        try
        {
            // SDL's buffer is freed in finally, also when allocating or copying throws.
            var data = new byte[(int)(ulong)size];
            Marshal.Copy(pointer, data, 0, data.Length);
            return data;
        }
        finally
        {
            SDL.SDL_free(pointer);
        }
    }
}
