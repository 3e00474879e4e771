using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Psp;
using Ionic.Zip;
using Terraria;

namespace IxbeLia.Gba
{
    /// <summary>How a DS game's two screens are shown: one big, one above the other, or side by side.</summary>
    public enum DsLayout { Single, Stacked, SideBySide }

    /// <summary>
    /// One of the two libretro cores that run DS games. Each is its own download and keeps its own
    /// saves and states; the core is always asked for the two screens one above the other, the
    /// touch screen below, and the view lays them out.
    /// </summary>
    public sealed class DsEngine
    {
        public static readonly DsEngine MelonDS = new DsEngine("melonds", "melonDS", "GPL 3.0",
            "accurate and quick, the DS's own firmware not needed");
        public static readonly DsEngine DeSmuME = new DsEngine("desmume", "DeSmuME", "GPL 2.0",
            "the long-standing DS emulator, lighter on older computers");
        public static readonly DsEngine[] All = { MelonDS, DeSmuME };

        /// <summary>The core's name on libretro's build server, and the part of a state's name that tells engines apart.</summary>
        public readonly string Id;
        public readonly string Name;
        public readonly string License;
        public readonly string About;

        private DsEngine(string id, string name, string license, string about)
        {
            Id = id; Name = name; License = license; About = about;
        }

        /// <summary>An unknown id, as an old settings file may hold, gives melonDS.</summary>
        public static DsEngine ById(string id)
        {
            return All.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.OrdinalIgnoreCase)) ?? MelonDS;
        }

        /// <summary>The core file, in IxbeLia/Libraries.</summary>
        public string Path => System.IO.Path.Combine(ClientSettings.IxbeLiaFolder, "Libraries", LibretroCores.FileName(Id));

        public bool Installed
        {
            get { try { return File.Exists(Path) && new FileInfo(Path).Length > 0; } catch { return false; } }
        }

        /// <summary>The settings the view needs (two screens stacked, a stylus by mouse) and the game's language.</summary>
        public IDictionary<string, string> Options(string language)
        {
            if (this == DeSmuME)
                return new Dictionary<string, string>
                {
                    ["desmume_screens_layout"] = "top/bottom",
                    ["desmume_screens_gap"] = "0",
                    ["desmume_pointer_mouse"] = "enable",
                    ["desmume_pointer_type"] = "touch",
                    ["desmume_pointer_device"] = "none",
                    ["desmume_firmware_language"] = language,
                };
            return new Dictionary<string, string>
            {
                ["melonds_console_mode"] = "DS",
                ["melonds_boot_directly"] = "enabled",
                ["melonds_screen_layout"] = "Top/Bottom",
                ["melonds_screen_gap"] = "0",
                ["melonds_touch_mode"] = "Touch",
                ["melonds_language"] = language,
            };
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// Fetches a DS core from libretro's build server the first time it's wanted, in the background,
    /// checks that it is a library for this computer, and puts it in IxbeLia/Libraries.
    /// </summary>
    public static class DsDownload
    {
        public static bool Busy { get; private set; }
        /// <summary>0 to 1.</summary>
        public static float Progress { get; private set; }
        /// <summary>Why the last download failed, or null.</summary>
        public static string Error { get; private set; }
        /// <summary>The engine being (or last) downloaded.</summary>
        public static DsEngine Engine { get; private set; }

        /// <summary>A call made while a download runs is ignored. <paramref name="done"/> runs on the main thread, after a success only.</summary>
        public static void Start(DsEngine engine, Action done)
        {
            if (Busy) return;
            Busy = true;
            Progress = 0;
            Error = null;
            Engine = engine;
            Task.Run(() =>
            {
                string error = null;
                try { Install(engine, PspEmulator.Get(LibretroCores.Url(engine.Id), p => Progress = p * 0.95f)); }
                catch (Exception e) { error = e.Message; ClientLog.LogException(e); }
                Main.QueueMainThreadAction(() =>
                {
                    Busy = false;
                    Error = error;
                    if (error == null) { Progress = 1; done?.Invoke(); }
                });
            });
        }

        /// <summary>Takes the core out of the zip, checks it, and writes it through a temporary file.</summary>
        private static void Install(DsEngine engine, byte[] zip)
        {
            string name = LibretroCores.FileName(engine.Id);
            byte[] bytes = null;
            using (var stream = new MemoryStream(zip))
            using (ZipFile archive = ZipFile.Read(stream))
                foreach (ZipEntry entry in archive)
                    if (!entry.IsDirectory && string.Equals(System.IO.Path.GetFileName(entry.FileName), name, StringComparison.OrdinalIgnoreCase))
                        using (var output = new MemoryStream())
                        {
                            entry.Extract(output);
                            bytes = output.ToArray();
                        }
            string problem = LibretroCores.Check(bytes);
            if (problem != null) throw new InvalidDataException(name + ": " + problem + ".");
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(engine.Path));
            string temp = engine.Path + ".tmp";
            File.WriteAllBytes(temp, bytes);
            if (File.Exists(engine.Path)) File.Delete(engine.Path);
            File.Move(temp, engine.Path);
        }
    }
}
