/*
 * Holds the emulator settings, stored as gba.json under PokemonGame.Folder, a 14×2 key-binding
 * table, a remembered list of ROM paths, and the record type for one game found by a search.
 * EnsureLoaded runs once: it resets keys to defaults, then overlays whatever the JSON holds,
 * clamping numbers into range. Bind and Save write the file back through a temporary file, and
 * Save also saves ClientSettings. Until EnsureLoaded or ResetKeys runs, every binding is
 * Keys.None, so Down never reports a press.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Xna.Framework.Input;
using IxbeLia.Core;

namespace IxbeLia.Gba
{
    /// <summary>
    /// 模拟器的键位与设置：按键、角色、体型、音量、续玩、平滑、DS 布局、游戏表与 ROM 路径，
    /// 从 gba.json 读取（没有时用默认值）。
    /// </summary>
    public static class GbaConfig
    {
        public static string FilePath { get { return Path.Combine(PokemonGame.Folder, "gba.json"); } }

        /// <summary>
        /// Set before any loading, so a failed parse is not retried and EnsureLoaded does its work
        /// only once per process.
        /// </summary>
        static bool _loaded;

        /// <summary>默认键位。</summary>
        public static void ResetKeys()
        {
            // Slot 0 holds the main key and slot 1 an optional second key; the four directions
            // also answer to the arrow keys.
            Set(GbaButton.Up, Keys.W, Keys.Up);
            Set(GbaButton.Down, Keys.S, Keys.Down);
            Set(GbaButton.Left, Keys.A, Keys.Left);
            Set(GbaButton.Right, Keys.D, Keys.Right);
            Set(GbaButton.A, Keys.Z, Keys.None);
            Set(GbaButton.B, Keys.X, Keys.None);
            Set(GbaButton.L, Keys.Q, Keys.None);
            Set(GbaButton.R, Keys.E, Keys.None);
            Set(GbaButton.Start, Keys.Enter, Keys.None);
            Set(GbaButton.Select, Keys.Back, Keys.None);
            Set(GbaButton.Fast, Keys.Space, Keys.None);
            Set(GbaButton.X, Keys.C, Keys.None);
            Set(GbaButton.Y, Keys.V, Keys.None);
            Set(GbaButton.Swap, Keys.Tab, Keys.None);
        }

        private static void Set(GbaButton b, Keys first, Keys second)
        {
            // The row is the button's enum value and the column is the slot (0 or 1).
            Bindings[(int)b, 0] = first; Bindings[(int)b, 1] = second;
        }

        // ---- 给设置 UI 用的改键与读法 -------------------------------

        /// <summary>把一个键绑到按键的某一格；该键先从别处卸下（同一键一次只归一个按键），存盘。</summary>
        public static void Bind(GbaButton button, int slot, Keys key)
        {
            // Each key belongs to at most one slot: binding Z to B while Z sits on A empties A's
            // slot first. Passing None just empties the chosen slot.
            if (key != Keys.None) {
                for (int i = 0; i < Bindings.GetLength(0); i++)
                    for (int s = 0; s < 2; s++)
                        if (Bindings[i, s] == key) Bindings[i, s] = Keys.None;
            }
            // A slot other than 0 or 1 throws. Every call writes the file straight away.
            Bindings[(int)button, slot] = key;
            Save();
        }

        /// <summary>该键当下是否按着（两格任一）。</summary>
        public static bool Down(KeyboardState k, GbaButton b)
        {
            // An empty slot never counts as pressed, even though None is a Keys value.
            Keys a = Bindings[(int)b, 0], c = Bindings[(int)b, 1];
            return (a != Keys.None && k.IsKeyDown(a)) || (c != Keys.None && k.IsKeyDown(c));
        }

        /// <summary>按键的显示名。</summary>
        public static string KeyName(Keys k)
        {
            switch (k) {
                case Keys.None: return "-";
                case Keys.Back: return "Backspace";
                case Keys.Enter: return "Enter";
                case Keys.Up: return "↑";
                case Keys.Down: return "↓";
                case Keys.Left: return "←";
                case Keys.Right: return "→";
                case Keys.LeftShift: return "L Shift";
                case Keys.RightShift: return "R Shift";
                case Keys.LeftControl: return "L Ctrl";
                case Keys.RightControl: return "R Ctrl";
                case Keys.LeftAlt: return "L Alt";
                case Keys.RightAlt: return "R Alt";
            }
            string n = k.ToString();
            if (n.Length == 2 && n[0] == 'D' && char.IsDigit(n[1])) return n.Substring(1);   // D3 → 3
            // For example NumPad5 becomes "Num 5" and OemComma becomes "Comma".
            return n.Replace("NumPad", "Num ").Replace("Oem", "");
        }

        public static string KeysOf(GbaButton b)
        {
            string a = KeyName(Bindings[(int)b, 0]);
            Keys c = Bindings[(int)b, 1];
            // Gives "Z" for a single key and "W / ↑" for two.
            return c == Keys.None ? a : a + " / " + KeyName(c);
        }

        /// <summary>读 gba.json：按键、角色、体型、音量、续玩、平滑、DS 布局、游戏表、ROM 路径（文件不存在就写一份默认的）。</summary>
        public static void EnsureLoaded()
        {
            if (_loaded) return;
            _loaded = true;
            ResetKeys();
            try {
                // When the file is missing, defaults are written and the method returns early, so
                // the RomPath insertion at the end is skipped.
                if (!File.Exists(FilePath)) { Save(); return; }
                JObject root = JObject.Parse(File.ReadAllText(FilePath));
                // Absent or null entries keep the current PokemonGame values.
                PokemonGame.RomPath = (string)root["RomPath"] ?? PokemonGame.RomPath;
                PokemonGame.Character = (string)root["Character"] ?? PokemonGame.Character;
                // Out-of-range numbers are clamped: a Scale of 7 becomes 4 and 1 becomes 2; Body
                // stays in 0..2 and Volume in 0..100. A value of the wrong type throws, and the
                // catch then leaves every later field at its current value.
                PokemonGame.Body = Math.Max(0, Math.Min(2, (int?)root["Body"] ?? PokemonGame.Body));
                PokemonGame.Scale = Math.Max(2, Math.Min(4, (int?)root["Scale"] ?? PokemonGame.Scale));
                PokemonGame.Volume = Math.Max(0, Math.Min(100, (int?)root["Volume"] ?? PokemonGame.Volume));
                PokemonGame.Resume = (bool?)root["Resume"] ?? PokemonGame.Resume;
                PokemonGame.Smooth = (bool?)root["Smooth"] ?? PokemonGame.Smooth;
                // Clamped to 0..2 before the cast, so only those three layout values can come from
                // the file.
                PokemonGame.DsLayout = (DsLayout)Math.Max(0, Math.Min(2, (int?)root["DsLayout"] ?? (int)PokemonGame.DsLayout));
                PokemonGame.DsSwap = (bool?)root["DsSwap"] ?? PokemonGame.DsSwap;
                PokemonGame.DsEngineId = (string)root["DsEngine"] ?? PokemonGame.DsEngineId;
                if (root["Games"] is JArray arr)
                    foreach (JToken j in arr) {
                        string p = (string)j;
                        // Empty entries are skipped, and exact (case-sensitive) duplicates are
                        // added once.
                        if (!string.IsNullOrEmpty(p) && !Games.Contains(p)) Games.Add(p);
                    }
                if (root["Keys"] is JObject keys)
                    foreach (GbaButton b in Enum.GetValues(typeof(GbaButton))) {
                        // A button missing from Keys keeps its default. A key name that fails to
                        // parse becomes None. A one-element array sets only slot 0.
                        if (!(keys[b.ToString()] is JArray pair)) continue;
                        for (int s = 0; s < 2 && s < pair.Count; s++)
                            Bindings[(int)b, s] = Enum.TryParse((string)pair[s], out Keys k) ? k : Keys.None;
                    }
            } catch (Exception e) { ClientLog.LogException(e); }
            // The current ROM is moved to the front of the list if no entry matches it
            // case-insensitively.
            if (!string.IsNullOrEmpty(PokemonGame.RomPath) && !Games.Exists(g => string.Equals(g, PokemonGame.RomPath, StringComparison.OrdinalIgnoreCase)))
                Games.Insert(0, PokemonGame.RomPath);
        }

        /// <summary>写 gba.json（先写临时文件再替换）。</summary>
        public static void Save()
        {
            try {
                JObject keys = new JObject();
                foreach (GbaButton b in Enum.GetValues(typeof(GbaButton)))
                    keys[b.ToString()] = new JArray(Bindings[(int)b, 0].ToString(), Bindings[(int)b, 1].ToString());
                JObject root = new JObject {
                    ["RomPath"] = PokemonGame.RomPath ?? "", ["Character"] = PokemonGame.Character ?? "auto",
                    ["Body"] = PokemonGame.Body, ["Scale"] = PokemonGame.Scale, ["Volume"] = PokemonGame.Volume, ["Resume"] = PokemonGame.Resume, ["Smooth"] = PokemonGame.Smooth,
                    ["DsLayout"] = (int)PokemonGame.DsLayout, ["DsSwap"] = PokemonGame.DsSwap, ["DsEngine"] = PokemonGame.DsEngineId,
                    ["Keys"] = keys, ["Games"] = new JArray(Games) };
                Directory.CreateDirectory(PokemonGame.Folder);
                // Writing to a temporary file first means the old gba.json survives if the write
                // throws; it is deleted only just before the move.
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, root.ToString(Formatting.Indented));
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tmp, FilePath);
                // 同时保存客户端设置。
                ClientSettings.Save();
            } catch (Exception e) { ClientLog.LogException(e); }
        }

        /// <summary>ROM 路径记忆。</summary>
        public static readonly List<string> Games = new List<string>();
        /// <summary>键位；两格都 None，按键就拿不到键盘。</summary>
        public static readonly Keys[,] Bindings = new Keys[14, 2];
        /// <summary>各按键在设置页里显示的名字。</summary>
        public static readonly string[] Names = {
            "Up", "Down", "Left", "Right", "A", "B", "L", "R", "gba::Start", "gba::Select", "Fast forward",
            "X (DS)", "Y (DS)", "Swap screens (DS)" };
    }

    /// <summary>The buttons that can be bound, in the order of <see cref="GbaConfig.Names"/> (a row of Bindings each).</summary>
    public enum GbaButton { Up, Down, Left, Right, A, B, L, R, Start, Select, Fast, X, Y, Swap }

    /// <summary>一次搜索命中的一条游戏。</summary>
    public sealed class FoundGame
    {
        public string Key;
        public FinderSource Source;
        public string Title;
        public string Author;
        public string Blurb;
        public string Description;
        public string Page;
        public string Cover;
        public string Genre;
        public string[] Tags;

        // 目录来源：路径、slug 与文件名表。
        public string HhBase;
        public string HhSlug;
        public string[] HhFiles;

        // 仓库来源。
        public string Repo;

        // Gamejolt：游戏 id。
        public long GjId;

        // Internet Archive：条目 id 与 ROM 文件名。
        public string IaId;
        public string[] IaFiles;

        public bool Adult;

        // DS 游戏。
        public bool Ds;

        public string[] Urls;
        public string Weight;   // 体量的显示文字
        /// <summary>
        /// Fields marked JsonIgnore are left out when Newtonsoft serializes a FoundGame and stay at
        /// their defaults after deserializing.
        /// </summary>
        [JsonIgnore]
        public bool WeightAsked;
        [JsonIgnore]
        public string SearchTitle, SearchText; // 查询用
        [JsonIgnore]
        public volatile FinderStatus Status;
        [JsonIgnore]
        public volatile string Message;
        /// <summary>
        /// Got and Size are the byte counts for the download in progress.
        /// </summary>
        [JsonIgnore]
        public long Got; [JsonIgnore]
        public long Size;                       // 下载进度
        [JsonIgnore]
        public List<string> Roms;
        [JsonIgnore]
        public bool Checked;
        [JsonIgnore]
        public int More;
    }
}
