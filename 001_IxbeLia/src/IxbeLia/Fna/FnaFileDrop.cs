using System;
using System.Collections.Generic;
using SDL3;
using static SDL3.SDL;

namespace IxbeLia.Fna;

/// <summary>
/// Files dropped on the game window: an SDL event watcher collects the paths of one drop and,
/// once the drop is complete, hands them over as a batch.
/// </summary>
internal static class FnaFileDrop
{
    private static readonly List<string> _dropped = new List<string>();
    private static SDL.SDL_EventFilter _watch;

    public static void Install()
    {
        // Stays uninstalled until the game instance exists. EveryFrame keeps retrying until then.
        if (_watch != null || Terraria.Main.instance == null) return;
        try
        {
            _watch = Watch();
            // Drop-file events are turned on before the watcher is added.
            SDL.SDL_SetEventEnabled((uint)SDL.SDL_EventType.SDL_EVENT_DROP_FILE, true);
            SDL.SDL_AddEventWatch(_watch, IntPtr.Zero);
        }
        catch (Exception exception)
        {
            Core.ClientLog.LogException(exception);
        }
    }

    private static unsafe SDL.SDL_EventFilter Watch() => OnSdlEvent;

    private static unsafe bool OnSdlEvent(IntPtr userdata, SDL_Event* evt)
    {
        try
        {
            var kind = (SDL.SDL_EventType)(int)evt->type;
            if (kind == SDL.SDL_EventType.SDL_EVENT_DROP_BEGIN)
            {
                // A new drop discards paths left over from an earlier drop that never completed.
                lock (_dropped)
                    _dropped.Clear();
            }
            else if (kind == SDL.SDL_EventType.SDL_EVENT_DROP_FILE && evt->drop.data != null)
            {
                // Paths with null data are skipped.
                var path = FnaBridge.Utf8(evt->drop.data);
                lock (_dropped)
                    _dropped.Add(path);
            }
            else if (kind == SDL.SDL_EventType.SDL_EVENT_DROP_COMPLETE)
            {
                string[] batch;
                // Copied and cleared under one lock, so each path goes out in exactly one batch.
                lock (_dropped)
                {
                    batch = _dropped.ToArray();
                    _dropped.Clear();
                }
                // A drop that yielded no paths is not handed on. The handler runs on whichever
                // thread the watcher is called on.
                if (batch.Length != 0)
                    Menu.FileDrop.Dropped(batch);
            }
        }
        catch
        {
            // An SDL event filter must not throw.
        }
        return true;
    }
}
