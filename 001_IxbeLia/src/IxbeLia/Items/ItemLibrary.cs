/*
 * Holds every saved ItemDesign in memory, loaded lazily from one JSON file per mark id in the
 * Items folder and sorted newest Updated first. Save and Delete keep the list and the files in
 * step and bump Version. JourneyItems rebuilds its game items only when Version has moved since
 * its last build. ImportOldPresets turns each preset item into a new marked design and stores it
 * through Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using Newtonsoft.Json;
using Terraria.ID;

namespace IxbeLia.Items
{
    /// <summary>
    /// Every item this machine has made, kept as JSON on disk, one file
    /// per item named by its id.
    /// </summary>
    public static class ItemLibrary
    {
        /// <summary>
        /// Null until All is first read.
        /// </summary>
        static List<ItemDesign> _items;

        /// <summary>Bumped on every change so UI can cache off it.</summary>
        public static int Version { get; private set; }

        public static string Folder => Path.Combine(ClientSettings.IxbeLiaFolder, "Items");

        public static List<ItemDesign> All
        {
            get
            {
                if(_items == null)
                    Load();
                return _items;
            }
        }

        static void Load()
        {
            // A fresh list is set before anything can fail, so a missing folder or a failed
            // listing gives an empty library.
            _items = new List<ItemDesign>();
            try
            {
                if(!Directory.Exists(Folder))
                    return;

                foreach(var path in Directory.GetFiles(Folder, "*.json"))
                {
                    try
                    {
                        var design = JsonConvert.DeserializeObject<ItemDesign>(File.ReadAllText(path));
                        // Designs without a mark id, or with a type outside the range between None
                        // and Count, are skipped; a file that fails to parse is logged and the
                        // rest still load.
                        if(design != null && design.Mark != null && !string.IsNullOrEmpty(design.Mark.Id) && design.Type > ItemID.None && design.Type < ItemID.Count)
                            _items.Add(design);
                    }
                    catch(Exception e)
                    {
                        ClientLog.LogException(e);
                    }
                }

                // Comparing b to a sorts descending, so the most recently updated design comes
                // first.
                _items.Sort(delegate (ItemDesign a, ItemDesign b)
                {
                    return b.Updated.CompareTo(a.Updated);
                });
            }
            catch(Exception e)
            {
                ClientLog.LogException(e);
            }
            // Bumped even when loading failed, so cached views rebuild either way.
            Version++;
        }

        public static ItemDesign Get(string id)
        {
            // Linear search over the list; a null id returns null instead of being compared.
            return id == null ? null : All.FirstOrDefault(delegate (ItemDesign d) { return d.Mark.Id == id; });
        }

        public static bool Has(string id)
        {
            return Get(id) != null;
        }

        public static void Save(ItemDesign design)
        {
            // The mark id names the file, so designs without a mark are ignored.
            if(design?.Mark == null)
                return;

            design.Updated = ItemDesign.Now;
            // Created is stamped only on the first save and then kept.
            if(design.Created == 0)
                design.Created = design.Updated;

            // Removing any entry with the same id and inserting at the front keeps one entry per
            // id and the newest-first order. This happens before the write, so if writing fails
            // the list holds the new version while the file keeps the old; the user is told in
            // chat.
            All.RemoveAll(delegate (ItemDesign d) { return d.Mark.Id == design.Mark.Id; });
            All.Insert(0, design);

            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, design.Mark.Id + ".json"), JsonConvert.SerializeObject(design, Formatting.Indented));
            }
            catch(Exception e)
            {
                ClientLog.LogException(e);
                ClientChat.Error("Could not save the item: " + e.Message);
            }
            Version++;
        }

        public static void Delete(string id)
        {
            // The design leaves memory even if the file delete then fails.
            All.RemoveAll(delegate (ItemDesign d) { return d.Mark.Id == id; });
            try
            {
                var path = Path.Combine(Folder, id + ".json");
                if(File.Exists(path))
                    File.Delete(path);
            }
            catch(Exception e)
            {
                ClientLog.LogException(e);
            }
            Version++;
        }

        static int _journeyVersion = -1;
        static List<Terraria.Item> _journey;

        /// <summary>
        /// The library's items as game items for the Journey Powers menu,
        /// rebuilt whenever the library changes.
        /// </summary>
        public static List<Terraria.Item> JourneyItems()
        {
            // The cache is keyed on Version; starting at -1 forces the first build.
            if(_journeyVersion != Version || _journey == null)
            {
                _journeyVersion = Version;
                _journey = new List<Terraria.Item>();
                foreach(var d in All)
                {
                    try
                    {
                        // One item per design, stack 1; designs that throw or make air are left
                        // out.
                        var item = d.Make(1);
                        if(!item.IsAir)
                            _journey.Add(item);
                    }
                    catch
                    {
                    }
                }
            }
            return _journey;
        }

        /// <summary>
        /// Carries the old presets across, each of their items turned into a
        /// marked item of its own unless one with the same type and title
        /// is already in the library.
        /// </summary>
        public static int ImportOldPresets()
        {
            // Counts only designs actually saved.
            var done = 0;
            ItemModPresets.RefreshAllPresets();
            foreach(var preset in ItemModPresets.Presets)
            {
                foreach(var m in preset.Items)
                {
                    try
                    {
                        var item = new Terraria.Item();
                        item.SetDefaults(m.NetID);
                        if(item.IsAir)
                            continue;

                        m.ApplyToItem(item, preset.Name);
                        var d = ItemDesign.Capture(item);
                        d.LegacyPreset = null;
                        d.Mark = ItemMark.New();
                        // Titles are cut to MaxTitle characters, so a long preset name can push
                        // the item name off the end.
                        d.Mark.Title = preset.Name + " - " + d.ItemName;
                        if(d.Mark.Title.Length > ItemMark.MaxTitle)
                            d.Mark.Title = d.Mark.Title.Substring(0, ItemMark.MaxTitle);
                        // A real author is kept as Creator with CreatorId 0, so CreatorNames.Of
                        // shows that text as its fallback instead of an account's name.
                        if(!string.IsNullOrWhiteSpace(preset.Author) && preset.Author != "Terrarian" && preset.Author != "None")
                        {
                            d.Mark.Creator = preset.Author;
                            d.Mark.CreatorId = 0;
                        }

                        // Matching on type and title makes a second import add nothing, and two
                        // items of one type in the same preset give only one design.
                        var duplicate = All.Any(delegate (ItemDesign o) { return o.Type == d.Type && o.Mark.Title == d.Mark.Title; });
                        if(!duplicate)
                        {
                            Save(d);
                            done++;
                        }
                    }
                    catch(Exception e)
                    {
                        ClientLog.LogException(e);
                    }
                }
            }
            return done;
        }
    }
}
