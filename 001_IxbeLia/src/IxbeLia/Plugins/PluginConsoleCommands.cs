/*
 * Registers the terminal's plugins and reload commands and handles the .plugins, TerraAngel pack
 * and .pc chat commands through PluginLoader and PluginHost. Each chat handler first checks that
 * the host has started and the system is on, and reports the reason if not. Handlers that look
 * plugins up call PluginLoader.Scan first, so files added since the last scan are found. State
 * supplies the one-line status that every listing prints.
 */
using IxbeLia.Core;
using IxbeLia.Languages;
using System;
using System.IO;
using System.Linq;
using TerraAngel.UI.ClientWindows.Console;
using Terraria;

namespace IxbeLia.Plugins
{
    // chat commands for the plugin system, and the plugins / reload terminal commands
    public static class PluginConsoleCommands
    {
        /// <summary>
        /// The plugins command lists entries as of the last scan. The reload command goes through
        /// Targets, so an unknown name reloads nothing and no name reloads every enabled plugin.
        /// </summary>
        internal static void Register()
        {
            TerraAngel.ClientLoader.Console.AddCommand("plugins", a =>
            {
                foreach (var entry in PluginLoader.Entries)
                    TerraAngel.ClientLoader.Console.WriteLine(entry.Key + ": " + State(entry));
            }, "Lists the plugins and their state");
            TerraAngel.ClientLoader.Console.AddCommand("reload", cmd =>
            {
                foreach (var entry in Targets(cmd.FullArgs)) PluginLoader.Reload(entry);
            }, "Reloads one plugin (reload name) or every plugin that is on (reload)");
        }

        /// <summary>
        /// Checks in priority order. An error wins over everything, a loaded plugin also reports
        /// whether a newer build is on disk, and an unloaded one is shown as on or off by its
        /// enabled setting.
        /// </summary>
        static string State(PluginEntry entry)
        {
            if (entry.Error != null) return "error: " + entry.Error;
            if (entry.Loaded) return entry.ChangedOnDisk ? "on (a new build is on disk: reload)" : "on";
            return PluginLoader.IsEnabled(entry) ? "on (not loaded)" : "off";
        }

        /// <summary>
        /// Rescans first. A blank name selects every enabled entry, any other name selects what
        /// Find returns for the trimmed text, and the result is an empty array when nothing
        /// matches.
        /// </summary>
        static PluginEntry[] Targets(string name)
        {
            PluginLoader.Scan();
            if (string.IsNullOrWhiteSpace(name)) return PluginLoader.Entries.Where(PluginLoader.IsEnabled).ToArray();
            var entry = PluginLoader.Find(name.Trim());
            return entry == null ? new PluginEntry[0] : new[] { entry };
        }

        /// <summary>
        /// While the system is off, the error is shown and then only ".plugins system on" is acted
        /// on. Before startup finishes, StartError is shown if it is set.
        /// </summary>
        internal static void PluginsCommand(CommandContext command)
        {
            if (!PluginHost.Started || PluginHost.SystemOff)
            {
                ClientChat.Error(PluginHost.SystemOff
                    ? "Plugins are turned off (Settings > Client > Plugins & TerraAngel, or .plugins system on)."
                    : PluginHost.StartError ?? "The plugin system is still starting.");
                // Parts[1] and Parts[2] are the first two arguments, so requiring an ArgumentCount
                // of at least 2 guards both reads.
                if (PluginHost.SystemOff && command.ArgumentCount >= 2 && command.Parts[1].Equals("system", StringComparison.OrdinalIgnoreCase) && command.Parts[2].Equals("on", StringComparison.OrdinalIgnoreCase))
                {
                    PluginHost.SetSystemOn(true);
                    ClientChat.Info("Plugins turned on: they start in a moment.");
                }
                return;
            }

            // The subcommand is lower-cased, and rest joins every argument after it with spaces,
            // so ".plugins on My Plugin" looks up "My Plugin".
            string sub = command.ArgumentCount >= 1 ? command.Parts[1].ToLowerInvariant() : "";
            string rest = command.ArgumentCount >= 2 ? string.Join(" ", command.Parts.Skip(2)) : "";
            switch (sub)
            {
                case "" : // .plugins = show / hide the overlay
                    PluginHost.ToggleOverlay();
                    break;
                case "list":
                    PluginLoader.Scan();
                    if (PluginLoader.Entries.Count == 0) ClientChat.Info("No plugins in " + PluginLoader.PluginsFolder);
                    foreach (var entry in PluginLoader.Entries) ClientChat.Info(entry.Key + ": " + State(entry));
                    break;
                case "on":
                case "off":
                    PluginLoader.Scan();
                    var target = PluginLoader.Find(rest);
                    if (target == null) { ClientChat.Error("No plugin called " + rest + " (.plugins list)"); break; }
                    PluginLoader.SetEnabled(target, sub == "on");
                    ClientChat.Info(target.Name + ": " + State(target));
                    break;
                case "reload":
                    var targets = Targets(rest);
                    // A blank rest means every enabled plugin; an unknown name, or no enabled
                    // plugins at all, stops here.
                    if (targets.Length == 0) { ClientChat.Error("Nothing to reload."); break; }
                    foreach (var entry in targets)
                    {
                        PluginLoader.Reload(entry);
                        ClientChat.Info(entry.Name + ": " + State(entry));
                    }
                    break;
                case "folder":
                    PluginOverlay.OpenFolder();
                    break;
                case "fork":
                case "forks":
                    PluginOverlay.OpenForksFolder();
                    ClientChat.Info("Put your TerraAngel fork in a folder here (as you edit it), then turn it on in the plugin overlay. README.txt explains it.");
                    break;
                case "devtools":
                    // The second argument is a callback that posts the ready message to chat.
                    DevTools.DevToolsInstaller.Ensure("plugin sources, .NET 10 builds and the C# console",
                        () => ClientChat.Info("Developer tools ready: Plugins/Sources folders compile, TerraAngel .NET 10 builds convert, and the plugin console runs C#."));
                    break;
                case "console":
                    PluginHost.OverlayVisible = true;
                    PluginHost.SetWindowShown(TerraAngel.ClientLoader.ConsoleWindow, true);
                    break;
                case "system":
                    // Only "off" is acted on; turning the system back on is handled in the guard
                    // at the top, since that code runs while the system is off.
                    if (rest.Equals("off", StringComparison.OrdinalIgnoreCase))
                    {
                        PluginHost.SetSystemOn(false);
                        ClientChat.Info("Plugins, TerraAngel and ImGui are off (.plugins system on brings them back).");
                    }
                    break;
                default:
                    ClientChat.Error("Usage: .plugins [list | on <name> | off <name> | reload [name] | folder | forks | console | devtools]");
                    break;
            }
        }

        internal static void TerraAngelCommand(CommandContext command)
        {
            if (!PluginHost.Started || PluginHost.SystemOff)
            {
                ClientChat.Error(PluginHost.SystemOff
                    ? "Plugins are turned off (Settings > Client > Plugins & TerraAngel, or .plugins system on)."
                    : PluginHost.StartError ?? "The plugin system is still starting.");
                return;
            }
            PluginLoader.Scan();
            // the pack is one plugin (TerraAngel.MideNor.dll); if it isn't loaded, this turns it on first
            var pack = PluginLoader.Entries.FirstOrDefault(e => e.File != null && Path.GetFileName(e.File).Equals("TerraAngel.MideNor.dll", StringComparison.OrdinalIgnoreCase));
            // The pack is matched by file name, ignoring case. If it is present but not loaded, it
            // is enabled, its state is reported, the overlay is shown, and the toggle is skipped.
            // If it is absent, a notice is shown and the overlay still toggles.
            if (pack != null && !pack.Loaded)
            {
                PluginLoader.SetEnabled(pack, true);
                ClientChat.Info("TerraAngel: " + State(pack));
                PluginHost.OverlayVisible = true;
                return;
            }
            if (pack == null) ClientChat.Notice("The TerraAngel pack (TerraAngel.MideNor.dll) is not in the Plugins folder.");
            // otherwise show / hide the overlay
            PluginHost.ToggleOverlay();
        }

        // .pc: runs the rest of the line in the terminal, same commands as the Terminal tab takes
        internal static void ConsoleCommand(CommandContext command)
        {
            if (!PluginHost.Started || PluginHost.SystemOff)
            {
                ClientChat.Error(PluginHost.SystemOff
                    ? "Plugins are turned off (Settings > Client > Plugins & TerraAngel, or .plugins system on)."
                    : PluginHost.StartError ?? "The plugin system is not running.");
                return;
            }
            if (command.ArgumentCount < 1)
            {
                ClientChat.Error("Usage: .pc <command> (.pc help lists them)");
                return;
            }
            var console = TerraAngel.ClientLoader.ConsoleWindow;
            // Counting log items first means only lines this command adds are echoed, at most 12
            // of them, each passed through L10n.T and keeping its color. For example, 40 items
            // before and 15 added echoes items 40 to 51. EchoNextToChat is set for this one
            // execution only.
            int logged = console.ConsoleItems.Count;
            DevTools.ScriptConsole.EchoNextToChat = true;
            console.ExecuteCommand(command.Rest);
            DevTools.ScriptConsole.EchoNextToChat = false;
            // what the terminal wrote into its log, to chat too (so it is seen outside the overlay)
            foreach (var item in console.ConsoleItems.Skip(logged).Take(12))
                Terraria.Main.NewText(L10n.T(item.Text), item.TextColor.R, item.TextColor.G, item.TextColor.B);
        }
    }
}
