/*
 * Keeps the PSP player's settings and key bindings in a JSON file, and downloads and installs the
 * emulator core and its data files. PspConfig loads once through EnsureLoaded, which starts from
 * the default keys and then lays the file's values over them; Bind and Save write everything back
 * through a temporary file. PspEmulator runs Fetch on a worker task, which downloads each missing
 * piece through Get, unpacks it and reports one combined progress, then hands Busy and Error back
 * on the main thread. Options and ResolutionText build the option values passed to the core.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Terraria;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.IO;
using Terraria.UI;
using Ionic.Zip;
using IxbeLia.Core;
using IxbeLia.Gba;

namespace IxbeLia.Psp
{
    /// <summary>The buttons that can be bound, in the order of <see cref="PspConfig.Names"/> (a row of Bindings each).</summary>
    public enum PspButton
    {
        /// <summary>
        /// Each value's number is its row in Bindings and its index in Names, so these three must
        /// keep the same order and count (17).
        /// </summary>
        Up, Down, Left, Right, StickUp, StickDown, StickLeft, StickRight,
        Cross, Circle, Square, Triangle, L, R, Start, Select, Fast,
    }

    public static class PspConfig
    {
        public static readonly List<string> Games = new List<string>();
        public static readonly Dictionary<string, string> Found = new Dictionary<string, string>();
        /// <summary>
        /// One row per PspButton and two slots per row; Keys.None marks an empty slot.
        /// </summary>
        public static readonly Keys[,] Bindings = new Keys[17, 2];
        public static readonly string[] Names =
        {
            "D-pad up", "D-pad down", "D-pad left", "D-pad right",
            "Stick up", "Stick down", "Stick left", "Stick right",
            "Cross", "Circle", "Square", "Triangle", "L", "R", "Start", "Select", "Fast forward",
        };

        /// <summary>
        /// Set before the file is read, so a file that fails to parse is not read again, and the
        /// defaults from ResetKeys stay in place.
        /// </summary>
        private static bool _loaded;

        public static string FilePath => Path.Combine(PspGame.Folder, "psp.json");

        public static void ResetKeys()
        {
            // Arrows for the d-pad, WASD for the stick, K/L/J/I for cross, circle, square, triangle,
            // Q/E shoulders, Enter and Backspace for start and select, Space for fast forward.
            Set(PspButton.Up, Keys.Up);
            Set(PspButton.Down, Keys.Down);
            Set(PspButton.Left, Keys.Left);
            Set(PspButton.Right, Keys.Right);
            Set(PspButton.StickUp, Keys.W);
            Set(PspButton.StickDown, Keys.S);
            Set(PspButton.StickLeft, Keys.A);
            Set(PspButton.StickRight, Keys.D);
            Set(PspButton.Cross, Keys.K);
            Set(PspButton.Circle, Keys.L);
            Set(PspButton.Square, Keys.J);
            Set(PspButton.Triangle, Keys.I);
            Set(PspButton.L, Keys.Q);
            Set(PspButton.R, Keys.E);
            Set(PspButton.Start, Keys.Enter);
            Set(PspButton.Select, Keys.Back);
            Set(PspButton.Fast, Keys.Space);
        }

        /// <summary>
        /// Puts the key in the first slot and empties the second, so a reset leaves exactly one key
        /// per button.
        /// </summary>
        private static void Set(PspButton b, Keys key)
        {
            Bindings[(int)b, 0] = key;
            Bindings[(int)b, 1] = Keys.None;
        }

        public static void Bind(PspButton button, int slot, Keys key)
        {
            // Removes the key from every slot of every button first, so one key never drives two
            // buttons; binding Keys.None just empties this slot.
            if (key != Keys.None)
                for (int b = 0; b < Bindings.GetLength(0); b++)
                    for (int s = 0; s < 2; s++)
                        if (Bindings[b, s] == key)
                            Bindings[b, s] = Keys.None;
            Bindings[(int)button, slot] = key;
            Save();
        }

        public static bool Down(KeyboardState k, PspButton b)
        {
            Keys first = Bindings[(int)b, 0], second = Bindings[(int)b, 1];
            // Either slot being held counts as pressed.
            return (first != Keys.None && k.IsKeyDown(first)) || (second != Keys.None && k.IsKeyDown(second));
        }

        public static string KeysOf(PspButton b)
        {
            string first = GbaConfig.KeyName(Bindings[(int)b, 0]);
            Keys second = Bindings[(int)b, 1];
            // Shows the second key after " / " only when one is set.
            return second == Keys.None ? first : first + " / " + GbaConfig.KeyName(second);
        }

        public static void EnsureLoaded()
        {
            if (_loaded)
                return;
            _loaded = true;
            // Defaults first, so a button missing from the file keeps its default key.
            ResetKeys();

            try
            {
                if (!File.Exists(FilePath))
                    return;
                JObject json = JObject.Parse(File.ReadAllText(FilePath));
                PspGame.RomPath = (string)json["RomPath"] ?? PspGame.RomPath;
                // Out-of-range values are clamped, e.g. a stored Scale of 7 becomes 4 and 0
                // becomes 2; a missing value keeps the current one.
                PspGame.Scale = Math.Max(2, Math.Min(4, (int?)json["Scale"] ?? PspGame.Scale));
                PspGame.Volume = Math.Max(0, Math.Min(100, (int?)json["Volume"] ?? PspGame.Volume));
                PspGame.Resume = (bool?)json["Resume"] ?? PspGame.Resume;
                PspGame.Resolution = Math.Max(1, Math.Min(3, (int?)json["Resolution"] ?? PspGame.Resolution));
                if (json["Games"] is JArray favourites)
                    foreach (JToken game in favourites)
                    {
                        string path = (string)game;
                        // Empty paths and duplicates are dropped.
                        if (!string.IsNullOrEmpty(path) && !Games.Contains(path))
                            Games.Add(path);
                    }
                if (json["Found"] is JObject foundGames)
                    foreach (JProperty game in foundGames.Properties())
                        Found[game.Name] = (string)game.Value;
                if (json["Keys"] is JObject keys)
                    foreach (PspButton b in (PspButton[])Enum.GetValues(typeof(PspButton)))
                    {
                        // A stored key name that does not parse empties that slot instead of
                        // keeping the default.
                        if (keys[b.ToString()] is JArray pair)
                            for (int s = 0; s < 2 && s < pair.Count; s++)
                                Bindings[(int)b, s] = Enum.TryParse((string)pair[s], out Keys key) ? key : Keys.None;
                    }
            }
            catch (Exception e)
            {
                // A broken file is logged and whatever was read before the failure is kept.
                ClientLog.LogException(e);
            }
        }

        public static void Save()
        {
            try
            {
                JObject keys = new JObject();
                foreach (PspButton b in (PspButton[])Enum.GetValues(typeof(PspButton)))
                    keys[b.ToString()] = new JArray(Bindings[(int)b, 0].ToString(), Bindings[(int)b, 1].ToString());

                JObject json = new JObject
                {
                    ["RomPath"] = PspGame.RomPath ?? "",
                    ["Scale"] = PspGame.Scale,
                    ["Volume"] = PspGame.Volume,
                    ["Resume"] = PspGame.Resume,
                    ["Resolution"] = PspGame.Resolution,
                    ["Keys"] = keys,
                    ["Games"] = new JArray(Games),
                    ["Found"] = JObject.FromObject(Found),
                };
                Directory.CreateDirectory(PspGame.Folder);
                // Writes to a side file, then swaps it in, so a write that fails part-way leaves
                // the old settings file intact.
                string temp = FilePath + ".tmp";
                File.WriteAllText(temp, json.ToString(Formatting.Indented));
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
                File.Move(temp, FilePath);
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }
    }

    // The libretro PPSSPP core.
    public static class PspEmulator
    {
        public const string Name = "PPSSPP";
        public const string License = "GPL 2.0";
        private static string AssetsUrl { get { return LibretroCores.Server + "/assets/system/PPSSPP.zip"; } }

        private const long CoreBytes = 6L << 20;
        private const long AssetsBytes = 10L << 20;

        private static string Dll { get { return LibretroCores.FileName("ppsspp"); } }
        private static string CoreUrl { get { return LibretroCores.Url("ppsspp"); } }

        public static string CorePath { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "Libraries", Dll); } }
        public static string SystemFolder { get { return Path.Combine(PspGame.Folder, "System"); } }

        // The data files unpack into System/PPSSPP/, and compat.ini tells us a complete set is there.
        private static string AssetsMark
        {
            get { return Path.Combine(SystemFolder, Name, "compat.ini"); }
        }

        public static bool Installed
        {
            get
            {
                // The core must be over 1,000,000 bytes and the data files' mark must exist; any
                // file error counts as not installed.
                try { return File.Exists(CorePath) && new FileInfo(CorePath).Length > 1000 * 1000 && File.Exists(AssetsMark); }
                catch { return false; }
            }
        }

        // Both downloads, progress 0 to 1, and Error holds a message when they fail.
        public static float Progress { get; private set; }
        public static string Error { get; private set; }
        public static bool Busy { get; private set; }

        static PspEmulator()
        {
            // ORs TLS 1.2 into the allowed protocols without removing those already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        // Fetches the core and the core's data files (System/PPSSPP) in the background.
        public static void Download(Action done = null)
        {
            // Busy guards against a second download starting while one runs.
            if (Busy)
                return;
            Busy = true;
            Progress = 0;
            Error = null;
            Task.Run(() =>
            {
                string error = null;
                try { Fetch(); }
                catch (Exception e) { error = e.Message; ClientLog.LogException(e); }
                // Busy and Error change on the main thread, and done runs only when both pieces
                // succeeded.
                Main.QueueMainThreadAction(() =>
                {
                    Busy = false;
                    Error = error;
                    if (error == null)
                        done?.Invoke();
                });
            });
        }

        private static void Fetch()
        {
            // Pieces already present are skipped, so a retry after a failed data download does not
            // fetch the core again.
            if (!File.Exists(CorePath) || new FileInfo(CorePath).Length <= 1000 * 1000)
                InstallCore(Get(CoreUrl, p => Progress = p * 0.375f));
            Progress = 0.375f;
            if (!File.Exists(AssetsMark))
                InstallAssets(Get(AssetsUrl, p => Progress = 0.375f + p * 0.595f));
            Progress = 1;
        }

        internal static byte[] Get(string url, Action<float> progress)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "IxbeLia";
            request.Timeout = 30000;
            request.ReadWriteTimeout = 60000;
            request.AllowAutoRedirect = true;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (MemoryStream output = new MemoryStream())
            {
                // ContentLength is -1 when the server gives no length, so no progress is reported
                // then.
                long total = response.ContentLength;
                byte[] buffer = new byte[64 * 1024];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    if (total > 0)
                        progress(Math.Min(1, (float)output.Length / total));
                    // 3L << 25 is 100,663,296 bytes (96 MiB); the whole body is held in memory.
                    if (output.Length > 3L << 25)
                        throw new InvalidDataException("The download is too big.");
                }
                return output.ToArray();
            }
        }

        // Takes the dll out of the archive, checks it, and writes it through a temporary file.
        private static void InstallCore(byte[] zip)
        {
            byte[] bytes = null;
            // Matches by file name alone, whatever folder it sits in inside the archive; if
            // several entries match, the last one wins.
            using (MemoryStream stream = new MemoryStream(zip))
            using (ZipFile archive = ZipFile.Read(stream))
                foreach (ZipEntry entry in archive)
                    if (!entry.IsDirectory && string.Equals(Path.GetFileName(entry.FileName), Dll, StringComparison.OrdinalIgnoreCase))
                        using (MemoryStream output = new MemoryStream())
                        {
                            entry.Extract(output);
                            bytes = output.ToArray();
                        }
            string error = LibretroCores.Check(bytes);
            if (error != null)
                throw new InvalidDataException(Dll + ": " + error + ".");
            Directory.CreateDirectory(Path.GetDirectoryName(CorePath));
            string temp = CorePath + ".tmp";
            File.WriteAllBytes(temp, bytes);
            if (File.Exists(CorePath))
                File.Delete(CorePath);
            File.Move(temp, CorePath);
        }

        // Entries whose path steps out of the system folder are skipped.
        private static void InstallAssets(byte[] zip)
        {
            // The trailing separator stops a sibling folder whose name starts with the same text
            // from passing the prefix test.
            string root = Path.GetFullPath(SystemFolder) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            ZipEntry complete = null;
            using (MemoryStream stream = new MemoryStream(zip))
            using (ZipFile archive = ZipFile.Read(stream))
            {
                foreach (ZipEntry entry in archive)
                {
                    if (entry.IsDirectory)
                        continue;
                    // Archive names use '/', which is turned into the local separator before the
                    // full path is resolved.
                    string target = Path.GetFullPath(Path.Combine(root, entry.FileName.Replace('/', Path.DirectorySeparatorChar)));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        continue;
                    // The mark goes in last, so a download that stops short looks unfinished and gets re-fetched.
                    if (string.Equals(target, Path.GetFullPath(AssetsMark), StringComparison.OrdinalIgnoreCase))
                        complete = entry;
                    else
                        Write(entry, target);
                }
                // Without the mark the data files are not treated as installed, though the other
                // files are already written.
                if (complete == null)
                    throw new InvalidDataException("The PSP data files are incomplete.");
                Write(complete, AssetsMark);
            }
        }

        private static void Write(ZipEntry entry, string target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // File.Create overwrites a file of the same name.
            using (FileStream output = File.Create(target))
                entry.Extract(output);
        }

        internal static Dictionary<string, string> Options(bool graphicsCard, int resolution, string language)
        {
            // Without a graphics card the backend is "none".
            return new Dictionary<string, string>
            {
                ["ppsspp_backend"] = graphicsCard ? "opengl" : "none",
                ["ppsspp_internal_resolution"] = ResolutionText(resolution),
                ["ppsspp_language"] = language,
                ["ppsspp_button_preference"] = "Cross",
                // JIT is the fast CPU core: PPSSPP recompiles the game's MIPS code to native x86.
                ["ppsspp_cpu_core"] = "JIT",
                ["ppsspp_fast_memory"] = "enabled",
                ["ppsspp_cache_iso"] = "disabled",
                ["ppsspp_detect_vsync_swap_interval"] = "disabled",
                ["ppsspp_enable_wlan"] = "disabled",
                ["ppsspp_enable_upnp"] = "disabled",
            };
        }

        internal static string ResolutionText(int times)
        {
            // The native 480x272 screen times the factor, e.g. 2 gives "960x544".
            return (480 * times) + "x" + (272 * times);
        }
    }
}
