/*
 * Builds and tears down a hidden 16 by 16 window that carries an OpenGL context, separate from the
 * game's own window. Create must run first and throws if video, the window or the context fails.
 * MakeCurrent binds the pair to the calling thread, ProcAddress looks up GL functions, Pump
 * processes pending SDL events, and Destroy undoes Create in reverse order.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using SDL3;
using static SDL3.SDL;

namespace IxbeLia.Fna;

/// <summary>
/// A hidden window with an OpenGL context of its own, through SDL: a core profile, 3.3, or 3.2
/// forward-compatible on macOS.
/// </summary>
public static class FnaGl
{
    public static void Create(bool mac, out IntPtr window, out IntPtr context)
    {
        if (!SDL.SDL_InitSubSystem(SDL_InitFlags.SDL_INIT_VIDEO))
            throw new InvalidOperationException("No video for OpenGL: " + SDL.SDL_GetError());
        // These attributes have to be set before the window and context are created, because SDL
        // reads them at that point.
        SDL.SDL_GL_SetAttribute(SDL_GLAttr.SDL_GL_CONTEXT_PROFILE_MASK, (int)SDL_GLProfile.SDL_GL_CONTEXT_PROFILE_CORE);
        SDL.SDL_GL_SetAttribute(SDL_GLAttr.SDL_GL_CONTEXT_MAJOR_VERSION, 3);
        SDL.SDL_GL_SetAttribute(SDL_GLAttr.SDL_GL_CONTEXT_MINOR_VERSION, mac ? 2 : 3);
        if (mac) SDL.SDL_GL_SetAttribute(SDL_GLAttr.SDL_GL_CONTEXT_FLAGS, (int)SDL_GLContextFlag.SDL_GL_CONTEXT_FORWARD_COMPATIBLE_FLAG);
        SDL.SDL_GL_SetAttribute(SDL_GLAttr.SDL_GL_DEPTH_SIZE, 24);
        SDL.SDL_GL_SetAttribute(SDL_GLAttr.SDL_GL_STENCIL_SIZE, 8);
        window = SDL.SDL_CreateWindow("IxbeLia console", 16, 16,
            SDL_WindowFlags.SDL_WINDOW_OPENGL | SDL_WindowFlags.SDL_WINDOW_HIDDEN);
        if (window == IntPtr.Zero) throw new InvalidOperationException("No hidden window: " + SDL.SDL_GetError());
        context = SDL.SDL_GL_CreateContext(window);
        if (context == IntPtr.Zero) throw new InvalidOperationException("No OpenGL context: " + SDL.SDL_GetError());
    }

    public static void Destroy(IntPtr window, IntPtr context)
    {
        // Unbinds the context before destroying it. The video subsystem is quit last, which
        // balances the init in Create.
        SDL.SDL_GL_MakeCurrent(window, IntPtr.Zero);
        SDL.SDL_GL_DestroyContext(context);
        SDL.SDL_DestroyWindow(window);
        SDL.SDL_QuitSubSystem(SDL_InitFlags.SDL_INIT_VIDEO);
    }

    public static bool MakeCurrent(IntPtr window, IntPtr context) => SDL.SDL_GL_MakeCurrent(window, context);

    public static void Pump() => SDL.SDL_PumpEvents();

    public static IntPtr ProcAddress(string name) => SDL.SDL_GL_GetProcAddress(name);
}
