/*
 * Keeps the hub's interface preferences in static fields and stores them in a JSON file through a
 * Terraria Preferences store. EnsureLoaded reads the file once, clamps numeric values and replaces
 * null lists. Code that changes a preference calls Changed, and SaveIfChanged or Save then writes
 * every field back into a cleared store. Favorites and Recent hold feature ids, and Recent is kept
 * newest first with at most ten entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxbeLia.Core;
using Terraria;
using Terraria.IO;

namespace IxbeLia.Hub
{
    /// <summary>
    /// Saved and loaded as one element of the CustomActions list.
    /// </summary>
    public sealed class CustomAction
    {
        public string Name = "";
        public string Commands = "";
        public int Icon = 75;
    }

    public sealed class FeatureProfile
    {
        public string Name = "";
        public List<string> Features = new List<string>();
    }

    internal static class HubPrefs
    {
        public static bool UseClassic;
        public static string Theme = "Ocean";
        public static float Opacity = 0.96f;
        public static float Scale = 1f;
        public static bool Compact;
        public static bool ShowDescriptions = true;
        public static bool CollapsedSidebar;
        public static bool Animations = true;
        public static bool Sounds = true;
        public static bool OpenOnHome;
        public static string LastSection = "home";
        public static int LastPage;
        /// <summary>
        /// On disk an unset value is written as -1, and loading turns all four back into NaN when
        /// any position is negative or any size is not positive.
        /// </summary>
        public static float WindowX = float.NaN, WindowY = float.NaN, WindowW = float.NaN, WindowH = float.NaN; // NaN = defaults
        public static List<string> Favorites = new List<string>();
        public static List<string> Recent = new List<string>();
        public static List<string> HiddenSections = new List<string>();
        public static List<CustomAction> Actions = new List<CustomAction>();
        public static List<FeatureProfile> Profiles = new List<FeatureProfile>();

        private static Preferences _store;
        private static bool _loaded, _dirty;

        private static string FilePath { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "IxneRio.json"); } }

        public static void EnsureLoaded()
        {
            // _loaded is set before the try block, so a load that throws is not retried and the
            // fields keep whatever was read before the failure.
            if (_loaded) return;
            _loaded = true;
            try
            {
                Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
                _store = new Preferences(FilePath);
                // When the file cannot be loaded, every field keeps its in-memory value.
                if (!_store.Load()) return;
                UseClassic = _store.Get("UseClassic", UseClassic);
                Theme = _store.Get("Theme", Theme);
                // Values outside the range are clamped rather than rejected, so a stored Scale of
                // 2.0 becomes 1.3.
                Opacity = Utils.Clamp(_store.Get("Opacity", Opacity), 0.5f, 1f);
                Scale = Utils.Clamp(_store.Get("Scale", Scale), 0.8f, 1.3f);
                Compact = _store.Get("Compact", Compact);
                ShowDescriptions = _store.Get("ShowDescriptions", ShowDescriptions);
                CollapsedSidebar = _store.Get("CollapsedSidebar", CollapsedSidebar);
                Animations = _store.Get("Animations", Animations);
                Sounds = _store.Get("Sounds", Sounds);
                OpenOnHome = _store.Get("AlwaysOpenOnHome", OpenOnHome);
                LastSection = _store.Get("LastSection", LastSection);
                LastPage = _store.Get("LastPage", LastPage);
                WindowX = _store.Get("WindowX", -1f);
                WindowY = _store.Get("WindowY", -1f);
                WindowW = _store.Get("WindowW", -1f);
                WindowH = _store.Get("WindowH", -1f);
                // One bad value resets all four: a stored width of 0 with a valid position still
                // gives NaN for X, Y, W and H.
                if (WindowX < 0 || WindowY < 0 || WindowW <= 0 || WindowH <= 0) WindowH = WindowW = WindowY = WindowX = float.NaN;
                // A null stored list becomes an empty list, so later Contains, Remove and Insert
                // calls never receive null.
                Favorites = _store.Get("Favorites", Favorites) ?? new List<string>();
                // Maps the stored id "row:Shift+Click Wiki Lookup" to "row:Wiki Lookup" and leaves
                // every other id as it is.
                Favorites = Favorites.ConvertAll(id => id == "row:Shift+Click Wiki Lookup" ? "row:Wiki Lookup" : id);
                Recent = _store.Get("Recent", Recent) ?? new List<string>();
                HiddenSections = _store.Get("HiddenSections", HiddenSections) ?? new List<string>();
                Actions = _store.Get("CustomActions", Actions) ?? new List<CustomAction>();
                Profiles = _store.Get("Profiles", Profiles) ?? new List<FeatureProfile>();
            }
            catch (Exception e) { ClientLog.LogException(e); }
        }

        public static void Changed() { _dirty = true; }
        public static void SaveIfChanged() { if (_dirty) Save(); }

        public static void Save()
        {
            // The flag is cleared before writing, so SaveIfChanged does not repeat a save that
            // throws until Changed is called again.
            _dirty = false;
            try
            {
                // If nothing has been loaded yet, this first replaces the fields with the stored
                // values, and those values are then written back.
                EnsureLoaded();
                // The store is still null if loading threw before it was created.
                if (_store == null) _store = new Preferences(FilePath);
                // Clearing first means that no key left out of the Put calls below stays in the
                // file.
                _store.Clear();
                _store.Put("UseClassic", UseClassic);
                _store.Put("Theme", Theme);
                _store.Put("Opacity", Opacity);
                _store.Put("Scale", Scale);
                _store.Put("Compact", Compact);
                _store.Put("ShowDescriptions", ShowDescriptions);
                _store.Put("CollapsedSidebar", CollapsedSidebar);
                _store.Put("Animations", Animations);
                _store.Put("Sounds", Sounds);
                _store.Put("AlwaysOpenOnHome", OpenOnHome);
                _store.Put("LastSection", LastSection);
                _store.Put("LastPage", LastPage);
                _store.Put("WindowX", float.IsNaN(WindowX) ? -1f : WindowX);
                _store.Put("WindowY", float.IsNaN(WindowY) ? -1f : WindowY);
                _store.Put("WindowW", float.IsNaN(WindowW) ? -1f : WindowW);
                _store.Put("WindowH", float.IsNaN(WindowH) ? -1f : WindowH);
                _store.Put("Favorites", Favorites);
                _store.Put("Recent", Recent);
                _store.Put("HiddenSections", HiddenSections);
                _store.Put("CustomActions", Actions);
                _store.Put("Profiles", Profiles);
                _store.Save();
            }
            catch (Exception e) { ClientLog.LogException(e); }
        }

        public static bool IsFavorite(HubFeature feature)
        {
            return Favorites.Contains(feature.Id);
        }

        public static void ToggleFavorite(HubFeature feature)
        {
            // Remove returns false when the id is absent, so one call either removes the id or
            // adds it. When an id appears twice, only its first copy is removed.
            if (!Favorites.Remove(feature.Id)) Favorites.Add(feature.Id);
            Changed();
        }

        public static void Used(HubFeature feature)
        {
            // Removing the id before inserting it moves a feature that was used again to the
            // front, so it is not listed twice.
            Recent.Remove(feature.Id);
            Recent.Insert(0, feature.Id);
            // With ten entries, a new id makes eleven, and RemoveRange(10, 1) drops the oldest
            // entry at the end.
            if (Recent.Count > 10) Recent.RemoveRange(10, Recent.Count - 10);
            Changed();
        }
    }
}
