using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using ImGuiNET;
using IxbeLia.Core;

namespace IxbeLia.Plugins
{
    /// <summary>
    /// The plugin API IxbeLia's own plugins derive from: a TerraAngel plugin that also gets a tab in
    /// the overlay, a draw over the game every frame, the world-entered and before-draw calls, chat
    /// commands, chat lines, a data folder and a Harmony instance that is undone when it turns off.
    /// </summary>
    public abstract class ClientPlugin : TerraAngel.Plugin.Plugin
    {
        private static readonly Dictionary<string, KeyValuePair<ClientPlugin, Action<string>>> _commands =
            new Dictionary<string, KeyValuePair<ClientPlugin, Action<string>>>(StringComparer.OrdinalIgnoreCase);
        private static bool _parserAdded;
        private Harmony _harmony;
        private bool _enabled;

        protected ClientPlugin() { }

        protected ClientPlugin(string path) : base(path) { }

        public virtual string Author => "";

        public virtual string Version => "1.0";

        public virtual string Description => "";

        /// <summary>True while the plugin is loaded; turning it off drops its chat commands.</summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                if (!value)
                    lock (_commands)
                        foreach (string name in new List<string>(_commands.Keys))
                            if (_commands[name].Key == this)
                                _commands.Remove(name);
            }
        }

        /// <summary>True when the plugin draws its tools in a window of its own, so the overlay doesn't list them.</summary>
        public virtual bool HasOwnToolWindow => false;

        /// <summary>Its tab in the plugin overlay.</summary>
        public virtual void DrawTab(ImGuiIOPtr io) { }

        /// <summary>Every frame over the game, even with the overlay closed.</summary>
        public virtual void DrawOverlay(ImGuiIOPtr io) { }

        public virtual void OnEnterWorld() { }

        public virtual void BeforeGameDraw() { }

        /// <summary>A folder for the plugin's own files.</summary>
        public string DataFolder
        {
            get
            {
                string folder = Path.Combine(PluginLoader.PluginsFolder, "Data", Name);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>The plugin's Harmony instance; its patches are removed when the plugin turns off.</summary>
        public Harmony Harmony => _harmony ?? (_harmony = new Harmony("ixbelia.plugin." + GetType().FullName));

        /// <summary>A line in the chat, in the client's color.</summary>
        public void Chat(string text) => ClientChat.Info(text);

        public void ChatError(string text) => ClientChat.Error(text);

        /// <summary>A chat command (.name) while the plugin is on; the action gets the rest of the line.</summary>
        public void AddChatCommand(string name, string args, string help, Action<string> action)
        {
            lock (_commands)
            {
                if (!_parserAdded)
                {
                    _parserAdded = true;
                    CommandRegistry.RegisterParser(RunCommand);
                }
                _commands[name] = new KeyValuePair<ClientPlugin, Action<string>>(this, action);
            }
        }

        private static bool RunCommand(CommandContext command)
        {
            KeyValuePair<ClientPlugin, Action<string>> found;
            lock (_commands)
                if (!_commands.TryGetValue(command.Name, out found))
                    return false;
            try { found.Value(command.Rest); }
            catch (Exception e) { PluginLog.Error(found.Key.Name + " (." + command.Name + "): " + e.Message, e); }
            return true;
        }
    }
}
