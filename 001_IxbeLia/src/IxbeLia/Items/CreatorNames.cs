/*
 * Keeps a map from account id (as ClientIdentity.Hex text) to the last name seen for it, read
 * lazily from names.json in the IxbeLia folder. Of answers lookups: an active player with that id
 * comes first, then the cached name, then the caller's fallback, then "?". Seen records new or
 * changed names and arms a save countdown. Update hooks peer sightings on its first call, records
 * the local player's name every 300 game updates, and writes the file once the countdown runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using IxbeLia.Core;
using IxbeLia.Identity;

namespace IxbeLia.Items
{
    /// <summary>
    /// Who made what, by id, so a rename carries through every mark that
    /// person ever made. The last name seen for each id is kept on disk.
    /// </summary>
    public static class CreatorNames
    {
        /// <summary>
        /// Null until Names is first read; Update serializes this field directly, which is non-null
        /// whenever _dirty is set because Seen goes through Names.
        /// </summary>
        static Dictionary<string, string> _names;
        static bool _dirty;
        /// <summary>
        /// Countdown in Update calls. Each change resets it to 120, so a burst of renames gives one
        /// write 120 calls after the last change.
        /// </summary>
        static int _saveIn;
        static bool _hooked;

        static string FilePath => Path.Combine(ClientSettings.IxbeLiaFolder, "names.json");

        static Dictionary<string, string> Names
        {
            get
            {
                // Loaded once. A missing file, malformed JSON or a JSON null leaves an empty map,
                // and read errors are swallowed without retry, so the next save overwrites the
                // file.
                if(_names == null)
                {
                    _names = new Dictionary<string, string>();
                    try
                    {
                        if(File.Exists(FilePath))
                            _names = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
                    }
                    catch
                    {
                    }
                }
                return _names;
            }
        }

        /// <summary>
        /// The name to show for this id, falling back to the one stored on
        /// the item. A live player's name wins over the cached one.
        /// </summary>
        public static string Of(ulong id, string fallback)
        {
            // Id 0 means no account is known, so only the fallback or "?" can be shown.
            if(id == 0)
                return string.IsNullOrEmpty(fallback) ? "?" : fallback;

            var player = ClientIdentity.PlayerWith(id);
            // PlayerWith can return a negative index, so the slot is range-checked before
            // Main.player is indexed.
            if(player >= 0 && player < Terraria.Main.maxPlayers && Terraria.Main.player[player].active && !string.IsNullOrEmpty(Terraria.Main.player[player].name))
                return Terraria.Main.player[player].name;

            string cached;
            if(Names.TryGetValue(ClientIdentity.Hex(id), out cached) && !string.IsNullOrEmpty(cached))
                return cached;

            return string.IsNullOrEmpty(fallback) ? "?" : fallback;
        }

        /// <summary>Remembers that this id goes by this name.</summary>
        public static void Seen(ulong id, string name)
        {
            // Id 0 and blank names are never stored.
            if(id == 0 || string.IsNullOrWhiteSpace(name))
                return;
            var key = ClientIdentity.Hex(id);
            string previous;
            // Only a new or different name sets _dirty, so seeing the same name again does not
            // restart the countdown.
            if(!Names.TryGetValue(key, out previous) || previous != name)
            {
                Names[key] = name;
                _dirty = true;
                _saveIn = 120;
            }
        }

        public static void Update()
        {
            if(!_hooked)
            {
                _hooked = true;
                // Subscribed once, guarded by _hooked; peers reported with an out-of-range slot
                // are ignored.
                ClientIdentity.PeerSeen += delegate (int player, ulong id)
                {
                    if(player >= 0 && player < Terraria.Main.maxPlayers)
                        Seen(id, Terraria.Main.player[player].name);
                };
            }

            // Only in a world, every 300 game updates, so a local rename reaches the file without
            // a per-call lookup.
            if(!Terraria.Main.gameMenu && Terraria.Main.LocalPlayer != null && Terraria.Main.GameUpdateCount % 300 == 0)
                Seen(ClientIdentity.Id, Terraria.Main.LocalPlayer.name);

            // The counter only runs down while there is something to save. _dirty is cleared
            // before writing, so a failed write is logged and not retried until the next change.
            if(_dirty && --_saveIn <= 0)
            {
                _dirty = false;
                try
                {
                    Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(_names, Formatting.Indented));
                }
                catch(Exception e)
                {
                    ClientLog.LogException(e);
                }
            }
        }
    }
}
