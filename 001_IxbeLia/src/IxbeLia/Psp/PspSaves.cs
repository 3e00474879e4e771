/*
 * Keeps the numbered save-state slots of the running game. Each slot's path comes from Base, which
 * is null when no game is current or it is still being read; Info then returns a blank slot, Save,
 * Load and Delete do nothing, and Thumb returns null. Info caches what it finds about a slot, Save
 * and Delete drop that entry so the next Info reads the file again, and Forget clears all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Gba;
using IxbeLia.Languages;

namespace IxbeLia.Psp {
    /// <summary>
    /// The numbered save states of the game that is running, one file per slot, with an optional
    /// picture beside each.
    /// </summary>
    public static class PspSaves {
        public const int Count = 8;
        /// <summary>
        /// Index of the slot whose save is in flight, or -1 when none is. Save refuses to start
        /// another save until the answer resets it.
        /// </summary>
        public static int Busy = -1;
        private static readonly Dictionary<int, SaveSlot> Slots = new Dictionary<int, SaveSlot>();

        private static string Base(int i) {
            var entry = PspGame.Current;
            return entry != null && !entry.Reading ? PspGame.StatePath(entry.Key, "slot" + i) : null;
        }

        public static void Forget() => Slots.Clear();

        public static SaveSlot Info(int i) {
            if (Slots.TryGetValue(i, out SaveSlot slot)) return slot;
            slot = new SaveSlot { Index = i };
            string path = Base(i);
            // Without a path the blank slot is returned but not cached, so a later call looks
            // again once a game is current.
            if (path == null) return slot;
            if (File.Exists(path)) {
                slot.Used = true;
                slot.When = File.GetLastWriteTime(path);
                slot.Trainer = PspGame.Title;       // which game, rather than who saved it
            }

            Slots[i] = slot;
            return slot;
        }

        public static void Save(int i) {
            var machine = PspGame.Machine;
            string path = Base(i);
            if (machine == null || path == null || Busy >= 0) return;
            Busy = i;
            // Runs when the emulator answers. Dropping the cached entry makes the next Info read
            // the new file and its date.
            machine.SaveTo(path, ok => {
                Busy = -1;
                Slots.Remove(i);
                PspGame.ShowToast(ok ? L10n.F("Saved in slot {0}", i) : L10n.T("Couldn't save"));
            });
        }

        public static void Load(int i) {
            string path = Base(i);
            if (path == null || !File.Exists(path)) return;
            var machine = PspGame.Machine;
            // No machine means nothing is running yet: the game is started from its saved state.
            if (machine == null) { PspGame.StartFrom(path); return; }
            machine.LoadFrom(path, ok => PspGame.ShowToast(ok ? L10n.F("Slot {0} loaded", i) : L10n.T("That save doesn't fit this game")));
        }

        public static void Delete(int i) {
            string path = Base(i);
            if (path == null) return;
            // Covers the state file and the picture beside it, which has .png appended to the same
            // path. A failure on one is logged, and the other is still tried.
            foreach (string part in new[] { "", ".png" }) {
                try { if (File.Exists(path + part)) File.Delete(path + part); }
                catch (Exception ex) { ClientLog.LogException(ex); }
            }
            Slots.Remove(i);
        }

        public static Microsoft.Xna.Framework.Graphics.Texture2D Thumb(int i) {
            string path = Base(i);
            return path == null ? null : GbaSaves.Picture(path + ".png");
        }
    }
}
