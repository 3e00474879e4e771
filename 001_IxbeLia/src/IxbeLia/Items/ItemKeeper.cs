using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using Newtonsoft.Json;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Items
{
    /// <summary>
    /// Keeps changed items alive on a server that doesn't know about them: remembers
    /// them per character file and per server, and puts them back into their slots.
    /// </summary>
    public static class ItemKeeper
    {
        [Setting("KeepChangedItems")] public static bool Enabled = true;

        /// <summary>One row of the sidecar files: the slot, what the server is sent for it,
        /// whether the server doesn't know the item and so shouldn't be trusted with it, and
        /// the design to put back.</summary>
        public sealed class Entry
        {
            public int Slot;
            public int SentType;
            public bool Keep;
            public ItemDesign Design;
        }

        /// <summary>An item the server can't be trusted to know: a vanilla ID the game
        /// marks deprecated, or a custom legacy item.</summary>
        public static bool Unknown(int type)
        {
            return type > 0 && type < ItemID.Count
                && (ItemID.Sets.Deprecated[type] || LegacyItems.IsCustom(type));
        }

        /// <summary>An item that carries a mark or was changed by the toolkit.</summary>
        private static bool Changed(Item item)
        {
            return item != null && !item.IsAir && (item.bellatroMark != null || item.modifiedByItemMods);
        }

        public static List<Entry> Snapshot(Player player, bool withUnknown)
        {
            List<Entry> list = new List<Entry>();
            for (int i = 0; i < PlayerItemSlotID.Count; i++)
            {
                Item item;
                try { item = new PlayerItemSlotID.SlotReference(player, i).Item; }
                catch { continue; }
                if (item == null || item.IsAir) continue;
                bool changed = Changed(item);
                bool unknown = withUnknown && Unknown(item.type);
                if (!changed && !unknown) continue;
                ItemDesign design = ItemDesign.Capture(item);
                if (!changed)
                {
                    // Nothing the toolkit did to it: only the type, prefix and stack matter.
                    design = new ItemDesign { Type = item.type, Prefix = (byte)item.prefix, Stack = item.stack, Name = null };
                }
                list.Add(new Entry { Slot = i, SentType = ItemNet.Id(item), Keep = unknown, Design = design });
            }
            return list;
        }

        /// <summary>Puts a remembered item back into its slot if what's there is the
        /// remembered type or the type sent for it, keeping the slot's stack and favourite
        /// flag. With <paramref name="fillEmpty"/>, an item that needed keeping also fills
        /// the slot when it is empty.</summary>
        private static bool Restore(Entry e, PlayerItemSlotID.SlotReference slot, bool fillEmpty)
        {
            Item cur = slot.Item;
            ItemDesign d = e.Design;
            if (d == null || d.Type <= 0 || d.Type >= ItemID.Count) return false;
            if (cur != null && !cur.IsAir && (cur.type == d.Type || cur.type == e.SentType))
            {
                int stack = cur.stack;
                bool favorited = cur.favorited;
                if (cur.type != d.Type || cur.prefix != d.Prefix)
                {
                    cur.SetDefaults(d.Type);
                    if (d.Prefix > 0) cur.Prefix(d.Prefix);
                }
                if (d.Name != null) d.Apply(cur);
                cur.stack = Math.Min(stack, Math.Max(1, cur.maxStack));
                cur.favorited = favorited;
                return true;
            }
            if (fillEmpty && e.Keep && (cur == null || cur.IsAir))
            {
                slot.Item = d.Name != null ? d.Make(d.Stack) : Plain(d);
                return true;
            }
            return false;
        }

        /// <summary>A fresh item of the design's type and prefix, nothing else applied.</summary>
        private static Item Plain(ItemDesign d)
        {
            Item item = new Item();
            item.SetDefaults(d.Type);
            if (d.Prefix > 0) item.Prefix(d.Prefix);
            item.stack = Math.Max(1, d.Stack);
            return item;
        }

        // === Sidecar save files =============================================================
        // A file next to the character file with its changed items. Cloud-saved characters
        // get none.

        private static string SidecarPath(string plrPath)
        {
            return plrPath + ".bellatro";
        }

        public static void SaveSidecar(string plrPath, Player player, bool cloud)
        {
            if (!Enabled || cloud || string.IsNullOrEmpty(plrPath) || player == null) return;
            try
            {
                List<Entry> entries = Snapshot(player, false);
                string path = SidecarPath(plrPath);
                if (entries.Count == 0)
                {
                    if (File.Exists(path)) File.Delete(path);
                    return;
                }
                File.WriteAllText(path, JsonConvert.SerializeObject(entries));
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        public static void LoadSidecar(string plrPath, Player player, bool cloud)
        {
            if (!Enabled || cloud || string.IsNullOrEmpty(plrPath) || player == null) return;
            try
            {
                string path = SidecarPath(plrPath);
                if (!File.Exists(path)) return;
                List<Entry> entries = JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(path));
                if (entries == null) return;
                foreach (Entry e in entries)
                {
                    if (e.Slot < 0 || e.Slot >= PlayerItemSlotID.Count) continue;
                    Restore(e, new PlayerItemSlotID.SlotReference(player, e.Slot), false);
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        // === Multiplayer ====================================================================
        // Keyed per server and per local player: one small file per character in the
        // client's folder.

        private static string SscFolder
        {
            get { return Path.Combine(ClientSettings.IxbeLiaFolder, "SSC Items"); }
        }

        private static string KeyFile(string key)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in key) sb.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
            return Path.Combine(SscFolder, sb.ToString() + ".json");
        }

        private static string _key;
        private static Dictionary<int, Entry> _remembered;
        private static int _lastSlotTick;
        private static int _connectedTick;
        private static string _lastWritten;
        private static int _restored;

        private static string CurrentKey()
        {
            string path = Main.ActivePlayerFileData != null ? Main.ActivePlayerFileData.Path : null;
            string player = string.IsNullOrEmpty(path) ? (Main.LocalPlayer != null ? Main.LocalPlayer.name ?? "player" : "player") : Path.GetFileName(path);
            return (Terraria.Netplay.ServerIPText + "_" + Terraria.Netplay.ListenPort + "_" + player).ToLowerInvariant();
        }

        public static void OnConnectionStarting()
        {
            _key = null;
            _remembered = null;
            _lastWritten = null;
            _restored = 0;
            _connectedTick = (int)Main.GameUpdateCount;
            _lastSlotTick = _connectedTick;
        }

        /// <summary>Called once per synced slot with whatever the server sent. The
        /// remembered layout for this server and character is loaded on the first call;
        /// a remembered item goes back into its slot, and within the first minute after
        /// connecting an emptied slot is filled too.</summary>
        public static void OnServerSlot(int slotId, PlayerItemSlotID.SlotReference slot)
        {
            if (!Enabled) return;
            _lastSlotTick = (int)Main.GameUpdateCount;
            try
            {
                if (_remembered == null)
                {
                    _key = CurrentKey();
                    _remembered = new Dictionary<int, Entry>();
                    string path = KeyFile(_key);
                    if (File.Exists(path))
                    {
                        List<Entry> entries = JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(path));
                        if (entries != null) foreach (Entry e in entries) _remembered[e.Slot] = e;
                    }
                }
                Entry entry;
                if (_remembered.TryGetValue(slotId, out entry))
                {
                    bool justConnected = (uint)((int)Main.GameUpdateCount - _connectedTick) < 3600;
                    if (Restore(entry, slot, justConnected)) _restored++;
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        /// <summary>Once the server has stopped sending slots, reports what was restored
        /// and every few seconds writes the current layout when it changed.</summary>
        public static void Update()
        {
            if (!Enabled || Main.netMode != NetmodeID.MultiplayerClient || !Main.ServerSideCharacter || Main.gameMenu || Main.LocalPlayer == null) return;
            uint tick = Main.GameUpdateCount;
            if (_remembered == null || (uint)((int)tick - _lastSlotTick) < 300) return;
            if (tick % 180 != 0) return;
            try
            {
                if (_restored > 0)
                {
                    ClientChat.Info(L10n.F("Kept {0} of your changed or server-unknown items as they were.", _restored));
                    _restored = 0;
                }
                List<Entry> now = Snapshot(Main.LocalPlayer, true);
                string json = JsonConvert.SerializeObject(now);
                if (json == _lastWritten) return;
                _lastWritten = json;
                _remembered = now.ToDictionary(e => e.Slot);
                Directory.CreateDirectory(SscFolder);
                File.WriteAllText(KeyFile(_key ?? CurrentKey()), json);
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }
    }
}
