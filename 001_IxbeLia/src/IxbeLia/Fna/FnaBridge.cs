using System;
using System.Runtime.InteropServices;
using System.Text;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SDL3;
using static SDL3.SDL;

namespace IxbeLia.Fna;

/// <summary>
/// The SDL, FNA and FAudio calls the rest of the client goes through: the window, the clipboard,
/// native message boxes, FNA's log and a voice's playback state.
/// </summary>
public static class FnaBridge
{
    /// <summary>The wheel and the drop watchers, each installed once.</summary>
    public static void EveryFrame()
    {
        // Called every frame so the drop watcher, which waits for the game instance, gets
        // installed once that instance exists. Each Install returns at once after its first
        // success.
        FnaFileDrop.Install();
        FnaWheel.Install();
    }

    /// <summary>The native Win32 handle of an SDL window.</summary>
    public static IntPtr WindowHwnd(IntPtr window) =>
        SDL.SDL_GetPointerProperty(SDL.SDL_GetWindowProperties(window), "SDL.window.win32.hwnd", IntPtr.Zero);

    public static void Maximize(IntPtr window) => SDL.SDL_MaximizeWindow(window);

    public static bool IsMaximized(IntPtr window) => (SDL.SDL_GetWindowFlags(window) & SDL.SDL_WindowFlags.SDL_WINDOW_MAXIMIZED) != 0;

    public static void GetWindowSize(IntPtr window, out int width, out int height) => SDL.SDL_GetWindowSize(window, out width, out height);

    /// <summary>
    /// The icon's pixels are read as ABGR8888, four bytes per pixel, top row first.
    /// </summary>
    public static void SetWindowIcon(IntPtr window, Pixels icon)
    {
        // The array is pinned because the surface points into it rather than owning a copy. The
        // pin is freed only after the surface is destroyed.
        var pins = GCHandle.Alloc(icon.Data, GCHandleType.Pinned);
        try
        {
            // The pitch is the row length in bytes. A 32-pixel-wide icon gives 32 * 4 = 128.
            var surface = SDL.SDL_CreateSurfaceFrom(icon.Width, icon.Height,
                SDL.SDL_PixelFormat.SDL_PIXELFORMAT_ABGR8888, pins.AddrOfPinnedObject(), icon.Width * 4);
            // If the surface cannot be made, the window keeps its current icon.
            if (surface != IntPtr.Zero)
            {
                SDL.SDL_SetWindowIcon(window, surface);
                SDL.SDL_DestroySurface(surface);
            }
        }
        finally
        {
            pins.Free();
        }
    }

    public static string ClipboardText
    {
        // Never returns null: no text, or a null from SDL, both give an empty string.
        get => SDL.SDL_HasClipboardText() ? SDL.SDL_GetClipboardText() ?? "" : "";
        // A null value is sent as an empty string.
        set => SDL.SDL_SetClipboardText(value ?? "");
    }

    public static bool HasClipboardText => SDL.SDL_HasClipboardText();

    public static bool HasClipboardData(string mime) => SDL.SDL_HasClipboardData(mime);

    /// <summary>What the clipboard holds under a MIME type, or null if it holds none.</summary>
    public static byte[] ClipboardData(string mime) => FnaClipboard.Data(mime);

    /// <summary>A PNG put on the clipboard as an image.</summary>
    public static void SetClipboardPng(byte[] png) => FnaClipboard.SetPng(png);

    /// <summary>
    /// A native message box: returns the index of the button the player picked, or -1 if the box
    /// could not be shown.
    /// </summary>
    public static unsafe int ShowMessageBox(string message, string title, string[] buttonLabels,
        int returnButtonIndex, int cancelButtonIndex, uint iconFlags)
    {
        // Every string is copied to unmanaged memory for the call and freed once the box closes.
        var buttons = (SDL_MessageBoxButtonData*)Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SDL_MessageBoxButtonData)) * buttonLabels.Length);
        // Each button's ID is its index, so the clicked ID is the index returned. If
        // returnButtonIndex and cancelButtonIndex are equal, only the Return-key default is set.
        // An index outside the array sets neither.
        for (var index = 0; index < buttonLabels.Length; index++)
            buttons[index] = new SDL_MessageBoxButtonData
            {
                flags = index == returnButtonIndex ? SDL_MessageBoxButtonFlags.SDL_MESSAGEBOX_BUTTON_RETURNKEY_DEFAULT :
                    index == cancelButtonIndex ? SDL_MessageBoxButtonFlags.SDL_MESSAGEBOX_BUTTON_ESCAPEKEY_DEFAULT : 0,
                buttonID = index,
                text = AllocUtf8(buttonLabels[index]),
            };
        // Buttons laid out left to right.
        var data = new SDL_MessageBoxData
        {
            flags = (SDL_MessageBoxFlags)(iconFlags | 0x00000080),
            message = AllocUtf8(message),
            title = AllocUtf8(title),
            buttons = buttons,
            numbuttons = buttonLabels.Length,
        };
        try
        {
            // -1 only when SDL reports failure. Otherwise it is the ID SDL hands back.
            return SDL.SDL_ShowMessageBox(ref data, out var clicked) ? clicked : -1;
        }
        finally
        {
            // Freed in finally, so the strings and the button array are released even if showing
            // the box throws.
            for (var index = 0; index < buttonLabels.Length; index++)
                Marshal.FreeHGlobal((IntPtr)buttons[index].text);
            Marshal.FreeHGlobal((IntPtr)data.message);
            Marshal.FreeHGlobal((IntPtr)data.title);
            Marshal.FreeHGlobal((IntPtr)buttons);
        }
    }

    /// <summary>
    /// Each level's previous handler still runs, after remember is given the level name and
    /// message. A second call wraps the wrapped handlers, so every message would reach remember
    /// twice.
    /// </summary>
    public static void HookLogger(Action<string, string> remember)
    {
        var info = FNALoggerEXT.LogInfo;
        var warn = FNALoggerEXT.LogWarn;
        var error = FNALoggerEXT.LogError;
        FNALoggerEXT.LogInfo = message => { remember("info", message); info?.Invoke(message); };
        FNALoggerEXT.LogWarn = message => { remember("warn", message); warn?.Invoke(message); };
        FNALoggerEXT.LogError = message => { remember("error", message); error?.Invoke(message); };
    }

    /// <summary>
    /// Always returns true.
    /// </summary>
    public static bool VoiceState(IntPtr voice, out ulong samples, out int buffers)
    {
        FAudio.FAudioSourceVoice_GetState(voice, out var state, 0);
        samples = state.SamplesPlayed;
        // BuffersQueued is unsigned; the cast to int keeps values up to int.MaxValue unchanged.
        buffers = (int)state.BuffersQueued;
        return true;
    }

    // A NUL-terminated UTF-8 copy in unmanaged memory; the caller frees it.
    private static unsafe byte* AllocUtf8(string text)
    {
        // The terminator is encoded with the text so the copy ends in a zero byte. A null string
        // concatenates as empty, giving a one-byte empty C string.
        var bytes = Encoding.UTF8.GetBytes(text + "\0");
        var pointer = (byte*)Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, (IntPtr)pointer, bytes.Length);
        return pointer;
    }

    /// <summary>
    /// Reads up to the first zero byte, so the pointer must be non-null and NUL-terminated. A
    /// leading zero gives an empty string.
    /// </summary>
    internal static unsafe string Utf8(byte* text)
    {
        var length = 0;
        while (text[length] != 0) length++;
        return Encoding.UTF8.GetString(text, length);
    }
}
