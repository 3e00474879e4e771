using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using Newtonsoft.Json;

namespace IxbeLia.Sharing
{
    /// <summary>
    /// The styles this client has been shown, kept rather than lost when the next one lands.
    /// Like owned characters, these are already in the local player's hands the moment they
    /// arrive, so keeping them is recall of something they have seen, not a grant of anything new.
    /// </summary>
    public static class StyleLibrary
    {
        public static int Version;

        public static List<StyleLook> Styles { get { Load(); return _styles.ToList(); } }

        static List<StyleLook> _styles;
        static bool _loadFailed;
        static string FilePath { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "Styles.json"); } }

        // A failed load is tried again only before a change is saved, not on every read (the
        // Hub reads the styles each frame).
        static void Load(bool retryFailed = false)
        {
            if (_styles != null && !(retryFailed && _loadFailed)) { return; }
            List<StyleLook> added = _styles ?? new List<StyleLook>();
            _styles = new List<StyleLook>();
            _loadFailed = false;
            try
            {
                if (File.Exists(FilePath))
                {
                    foreach (Saved s in JsonConvert.DeserializeObject<List<Saved>>(File.ReadAllText(FilePath)) ?? new List<Saved>())
                    {
                        StyleLook look = StyleLook.FromHex(s.Look);
                        if (look != null) { look.Name = s.Name ?? ""; _styles.Add(look); }
                    }
                }
            }
            catch (Exception ex) { _loadFailed = true; ClientLog.LogException(ex); }
            _styles.InsertRange(0, added.Where(a => !_styles.Any(s => s.Hex() == a.Hex())).ToList());
        }

        static void Save()
        {
            try
            {
                if (!_loadFailed)
                {
                    Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(_styles.Select(s => new Saved { Name = s.Name, Look = s.Hex() }).ToList(), Formatting.Indented));
                }
            }
            catch (Exception ex) { ClientLog.LogException(ex); }
            Version++;
        }

        public static bool Has(StyleLook look) { Load(); string hex = look.Hex(); return _styles.Any(s => s.Hex() == hex); }

        public static void Add(StyleLook look)
        {
            Load(true);
            if (look == null || Has(look)) { return; }
            _styles.Insert(0, look);
            Save();
        }

        public static void Remove(StyleLook look)
        {
            Load(true);
            string hex = look.Hex();
            _styles.RemoveAll(s => s.Hex() == hex && s.Name == look.Name);
            Save();
        }

        sealed class Saved { public string Name = ""; public string Look = ""; }
    }
}
