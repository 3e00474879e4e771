using System;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using SDL3;
using static SDL3.SDL;

namespace IxbeLia.Fna;

/// <summary>
/// The mouse wheel's fractions: an SDL event watcher takes the part of each wheel event that is
/// not a whole notch, in units of 120 per notch, carries what is under one unit to the next event,
/// and adds the rest to FNA's wheel value.
/// </summary>
internal static class FnaWheel
{
    private static readonly FieldInfo WheelField = typeof(Mouse)
        .GetField("INTERNAL_MouseWheel", BindingFlags.Static | BindingFlags.NonPublic);

    private static SDL.SDL_EventFilter _watch;
    private static float _rest;

    public static void Install()
    {
        // Does nothing if FNA has no such field, so fractions are then dropped.
        if (_watch != null || WheelField == null) return;
        try
        {
            // The delegate stays in a static field so it is not collected while SDL still calls
            // it.
            _watch = Watch();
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
            if (evt->type == (uint)SDL_EventType.SDL_EVENT_MOUSE_WHEEL)
            {
                var y = evt->wheel.y;
                // The whole part of y is dropped here. y = 0.004 gives 0.48 units, then 0.96. The
                // third event reaches 1.44, so 1 unit is added and 0.44 carried. Casts truncate
                // toward zero, so a negative y carries a negative rest.
                var accumulated = y * 120f - (int)y * 120 + _rest;
                var detents = (int)accumulated;
                _rest = accumulated - detents;
                if (detents != 0)
                    WheelField.SetValue(null, (int)WheelField.GetValue(null) + detents);
            }
        }
        catch
        {
            // An SDL event filter must not throw.
        }
        // The event always goes on to SDL's queue unchanged.
        return true;
    }
}
