using System;
using System.Collections.Generic;
using IxbeLia.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Plugins
{
    // extra buttons the plugins add to the game's main menu while they're on
    public static class MainMenuEntries
    {
        /// <summary>
        /// Shown returns entries in the order they were added.
        /// </summary>
        static readonly List<Entry> _entries = new List<Entry>();

        public sealed class Entry
        {
            public Func<string> Label;
            public Action Open;
            public Func<bool> Visible;
        }

        /// <summary>
        /// A null visible check means the entry is always shown. The returned Entry is the handle
        /// to pass to Remove.
        /// </summary>
        public static Entry Add(Func<string> label, Action open, Func<bool> visible = null)
        {
            var entry = new Entry { Label = label, Open = open, Visible = visible };
            _entries.Add(entry);
            return entry;
        }

        public static void Remove(Entry entry)
        {
            // Entries are removed by reference, and an entry that isn't listed is ignored.
            _entries.Remove(entry);
        }

        // no entries are shown while the plugin system is off (.plugins system off)
        public static List<Entry> Shown()
        {
            // A new list is built on every call, so callers never change _entries through it.
            var shown = new List<Entry>();
            if (PluginHost.SystemOff) return shown;
            foreach (var entry in _entries)
            {
                // An entry whose Visible check throws is hidden for this call instead of breaking
                // the menu.
                try
                {
                    if (entry.Visible == null || entry.Visible()) shown.Add(entry);
                }
                catch
                {
                }
            }
            return shown;
        }

        /// <summary>The shown entries as buttons in a column at the title menu's left; a click opens one.</summary>
        public static void Draw(SpriteBatch sb)
        {
            List<Entry> shown = Shown();
            for (int i = 0; i < shown.Count; i++)
            {
                // A plugin's label or open that throws is logged instead of breaking the menu.
                try
                {
                    if (UiKit.Button(sb, new Rectangle(40, 220 + i * 50, 260, 40), shown[i].Label(), UiKit.Blue))
                        shown[i].Open();
                }
                catch (Exception e) { PluginLog.Error("Main menu entry: " + e.Message, e); }
            }
        }
    }
}
