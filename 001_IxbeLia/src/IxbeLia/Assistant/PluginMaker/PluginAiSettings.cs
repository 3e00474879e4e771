using System;
using System.IO;
using IxbeLia.Core;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Assistant.PluginMaker
{
    /// <summary>The Plugin Maker's settings and keys, kept in IxbeLia/PluginMaker/settings.json.</summary>
    public static class PluginAiSettings
    {
        public static readonly string[] Efforts = { "low", "medium", "high" };

        /// <summary>"auto" or a model's key (<see cref="AiModel.Key"/>).</summary>
        public static string Model = "auto";
        public static string Effort = "medium";
        public static int MaxSteps = 40;
        public static int TimeoutSeconds = 120;
        public static float Temperature = 0.3f;
        public static string NvidiaKey = "";
        public static string MistralKey = "";
        public static bool Router = true;
        public static bool Fallback = true;
        public static bool AutoEnable = true;
        public static bool EchoToChat = true;

        private static bool _loaded;

        public static string FilePath => Path.Combine(ClientSettings.IxbeLiaFolder, "PluginMaker", "settings.json");

        public static void EnsureLoaded()
        {
            if (_loaded)
                return;
            _loaded = true;
            try
            {
                if (!File.Exists(FilePath))
                    return;
                JObject json = JObject.Parse(File.ReadAllText(FilePath));
                Model = (string)json["Model"] ?? Model;
                Effort = Array.IndexOf(Efforts, (string)json["Effort"]) >= 0 ? (string)json["Effort"] : Effort;
                MaxSteps = Math.Max(5, Math.Min(200, (int?)json["MaxSteps"] ?? MaxSteps));
                TimeoutSeconds = Math.Max(30, Math.Min(600, (int?)json["TimeoutSeconds"] ?? TimeoutSeconds));
                Temperature = Math.Max(0f, Math.Min(1.5f, (float?)json["Temperature"] ?? Temperature));
                NvidiaKey = (string)json["NvidiaKey"] ?? "";
                MistralKey = (string)json["MistralKey"] ?? "";
                Router = (bool?)json["Router"] ?? Router;
                Fallback = (bool?)json["Fallback"] ?? Fallback;
                AutoEnable = (bool?)json["AutoEnable"] ?? AutoEnable;
                EchoToChat = (bool?)json["EchoToChat"] ?? EchoToChat;
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, new JObject
                {
                    ["Model"] = Model, ["Effort"] = Effort, ["MaxSteps"] = MaxSteps, ["TimeoutSeconds"] = TimeoutSeconds,
                    ["Temperature"] = Temperature, ["NvidiaKey"] = NvidiaKey, ["MistralKey"] = MistralKey, ["Router"] = Router,
                    ["Fallback"] = Fallback, ["AutoEnable"] = AutoEnable, ["EchoToChat"] = EchoToChat,
                }.ToString());
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        /// <summary>A key as it may be shown: its start and end, the rest hidden.</summary>
        public static string Mask(string key)
        {
            key = (key ?? "").Trim();
            return key.Length <= 10 ? new string('*', key.Length) : key.Substring(0, 6) + "..." + key.Substring(key.Length - 4);
        }
    }
}
