/*
 * Keeps eight numbered save slots on disk, each a base file holding the serialized machine state
 * with `.sav`, `.pal`, `.png` and `.json` files beside it. `Info` reads a slot's metadata once and
 * caches it. `Save` asks the running machine for a `Snapshot`, writes the files from that
 * callback, then goes back to the main thread to clear `Busy` and drop the cached entry. `Load`
 * reads the files and either restores them into the running machine or starts a new one with them.
 * Thumbnails are decoded into textures that are cached by the PNG's last write time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json.Linq;
using Terraria;

namespace IxbeLia.Gba
{
    /// <summary>
    /// What `Info` reports about one slot; `Trainer` stays empty when there is no readable
    /// metadata.
    /// </summary>
    public sealed class SaveSlot
    {
        public int Index;
        public bool Used;
        public DateTime When;
        public string Trainer = "";
    }

    /// <summary>
    /// Eight slots, each with its state, the save of the game and the screen
    /// when it was saved. The state is the whole machine: loading one puts the
    /// game back exactly where it was, even mid-battle, and the save comes
    /// back with it (the caught Pokémon!).
    ///
    /// The screen is the slot's thumbnail.
    /// </summary>
    public static class GbaSaves
    {
        public const int Count = 8;

        private static string Base(int i) => PokemonGame.StatePath("slot" + i);

        /// <summary>
        /// The per-index cache: an entry is dropped only by `Forget`, a finished `Save` or
        /// `Delete`, so a slot file changed any other way shows stale data until then.
        /// </summary>
        private static readonly Dictionary<int, SaveSlot> _info = new();
        /// <summary>
        /// Index of the slot being saved, or -1 when none; `Save` does nothing while it is 0 or
        /// more.
        /// </summary>
        public static int Busy = -1;

        /// <summary>To ask again, so a save made straight afterwards counts.</summary>
        public static void Forget() => _info.Clear();

        public static SaveSlot Info(int i)
        {
            if (_info.TryGetValue(i, out var s)) return s;
            s = new SaveSlot { Index = i };
            string b = Base(i);
            // `Used` and `When` come from the state file itself; the JSON, if present, sets
            // `Trainer` and overrides `When`, and a broken JSON is ignored, leaving the file time.
            if (File.Exists(b))
            {
                s.Used = true;
                s.When = File.GetLastWriteTime(b);
                try
                {
                    if (File.Exists(b + ".json"))
                    {
                        var o = JObject.Parse(File.ReadAllText(b + ".json"));
                        s.Trainer = (string)o["Trainer"] ?? "";
                        s.When = (DateTime?)o["When"] ?? s.When;
                    }
                }
                catch { }
            }
            _info[i] = s;
            return s;
        }

        public static void Save(int i)
        {
            var m = PokemonGame.Machine;
            // With no machine, or with a save already in flight, it returns without a toast.
            if (m == null || Busy >= 0) return;
            Busy = i;
            string b = Base(i);
            // The palette and trainer name are read now, on the calling thread, because the
            // snapshot callback runs later on the core thread.
            byte[] pal = PokemonGame.RunningPal;

            // The trainer's name where the game has one, else the ROM's name.
            string trainer = PokemonGame.SupportsTrainer
                ? (PokemonGame.ChosenFile()?.Player?.name ?? PokemonGame.TrainerFamily.MaleName + " / " + PokemonGame.TrainerFamily.FemaleName)
                : PokemonGame.RomName;

            // `Snapshot` queues the job, and the machine's loop runs it inside its core lock, so
            // these file writes happen on the core thread between frames.
            m.Snapshot((state, sram, frame, frameWidth) =>
            {
                // The other files are written only if the state file succeeded, and their own
                // failures don't change `ok`.
                bool ok = state != null && Write(b, state);
                if (ok)
                {
                    if (sram != null) Write(b + ".sav", sram);
                    if (pal != null) Write(b + ".pal", pal);
                    SavePng(b + ".png", frame, frameWidth);
                    var meta = new JObject
                    {
                        ["Trainer"] = trainer, ["When"] = DateTime.Now, ["Rom"] = PokemonGame.RomCode
                    };
                    Write(b + ".json", System.Text.Encoding.UTF8.GetBytes(meta.ToString()));
                }

                // `Busy` and the cache are only touched back on the main thread, so the UI never
                // sees a half-updated slot.
                Main.QueueMainThreadAction(() =>
                {
                    Busy = -1;
                    _info.Remove(i);
                    PokemonGame.ShowToast(ok ? L10n.F("Saved in slot {0}", i) : L10n.T("Couldn't save"));
                });
            });
        }

        public static void Load(int i)
        {
            string b = Base(i);
            // A slot without its state file is ignored, with no message.
            if (!File.Exists(b)) return;
            try
            {
                byte[] state = File.ReadAllBytes(b);
                byte[] sram = File.Exists(b + ".sav") ? File.ReadAllBytes(b + ".sav") : null;
                byte[] srcPal = File.Exists(b + ".pal") ? File.ReadAllBytes(b + ".pal") : null;
                var m = PokemonGame.Machine;
                if (m != null)
                {
                    PokemonGame.Recolor(state, srcPal, PokemonGame.RunningPal);
                    // `Restore` puts the SRAM back before unserializing the state; the toast comes
                    // from its callback and is sent to the main thread.
                    m.Restore(state, sram, ok => Main.QueueMainThreadAction(() =>
                        PokemonGame.ShowToast(ok ? L10n.F("Slot {0} loaded", i)
                            : L10n.T("That save doesn't fit this game"))));
                }
                else
                {
                    PokemonGame.StartWith(state, sram, srcPal);
                }
            }
            catch (Exception e)
            {
                PokemonGame.Problem = "Couldn't read that save: " + e.Message;
                Core.ClientLog.LogException(e);
            }
        }

        public static void Delete(int i)
        {
            string b = Base(i);
            // The empty extension is the base state file itself.
            foreach (string ext in new[] { "", ".sav", ".pal", ".png", ".json" })
            {
                try { if (File.Exists(b + ext)) File.Delete(b + ext); }
                catch (Exception e) { Core.ClientLog.LogException(e); }
            }

            _info.Remove(i);
        }

        // ---- the screen -----------------------------------------------------

        private static readonly Dictionary<string, (DateTime, Texture2D)> _pictures = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The screen of a slot, made once from the file written.</summary>
        public static Texture2D Thumb(int i) => Picture(Base(i) + ".png");

        /// <summary>Any screenshot, kept until its file changes.</summary>
        public static Texture2D Picture(string png)
        {
            if (!File.Exists(png)) return null;
            var when = File.GetLastWriteTime(png);
            // A texture is reused only while the file's write time is unchanged and it isn't
            // disposed; a failed decode caches null with that time, so the same broken file isn't
            // retried until it changes.
            if (_pictures.TryGetValue(png, out var have) && have.Item1 == when && have.Item2 != null && !have.Item2.IsDisposed)
                return have.Item2;
            have.Item2?.Dispose();
            Texture2D t = null;
            try { t = Pixels.FromFile(png).Flattened(Microsoft.Xna.Framework.Color.Black).ToTexture(Main.instance.GraphicsDevice, true); }
            catch (Exception e) { Core.ClientLog.LogException(e); }
            _pictures[png] = (when, t);
            return t;
        }

        internal static void SavePng(string path, uint[] frame, int width)
        {
            try
            {
                if (frame == null || width <= 0 || frame.Length < width) return;
                // Rows are the frame length over the width: a 240×160 frame gives 160, not 360,
                // and is used whole; a 256×384 frame gives 384 == 256*3/2, so H becomes 192 and
                // the picture starts at row 192 when `DsSwap` is set, else at row 0.
                int H = frame.Length / width;

                // Two screens stacked: only one of them goes in the picture,
                // the one chosen by the swap.
                if (H == width * 3 / 2) { H /= 2; }
                int first = 0;
                if (frame.Length / width == width * 3 / 2) first = PokemonGame.DsSwap ? H : 0;

                var px = new Pixels(width, H);
                for (int i = 0; i < width * H; i++)
                {
                    // `OnVideo` stores pixels as 0xFF000000 | b<<16 | g<<8 | r, so the low byte is
                    // red; bytes go out as R, G, B, then an opaque alpha.
                    uint p = frame[first * width + i]; // ABGR
                    px.Data[i * 4] = (byte)(p & 0xFF);
                    px.Data[i * 4 + 1] = (byte)(p >> 8 & 0xFF);
                    px.Data[i * 4 + 2] = (byte)(p >> 16 & 0xFF);
                    px.Data[i * 4 + 3] = 0xFF;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                px.SavePng(path);
            }
            catch (Exception e) { Core.ClientLog.LogException(e); }
        }

        private static bool Write(string path, byte[] data)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Written to `.tmp` and moved over the old file; a failure is logged and returns
                // false.
                File.WriteAllBytes(path + ".tmp", data);
                if (File.Exists(path)) File.Delete(path);
                File.Move(path + ".tmp", path);
                return true;
            }
            catch (Exception e) { Core.ClientLog.LogException(e); return false; }
        }
    }
}
