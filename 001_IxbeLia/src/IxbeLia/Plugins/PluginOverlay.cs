/*
 * Draws the plugin overlay each frame: a menu bar, a Plugins tab listing every plugin entry with
 * its controls, tabs for the client's tools, and a tab for each loaded plugin that overrides
 * DrawTab. Draw builds the whole window and writes its close state back to
 * PluginHost.OverlayVisible. Exceptions from a plugin tab or a tool's UI are shown inline and
 * logged through PluginLog.ErrorOnce, so one failing piece does not stop the rest of the window.
 * Tools from the assembly of a loaded plugin that has its own tool window are left out of the tool
 * tabs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ImGuiNET;
using Microsoft.Xna.Framework;
using TerraAngel;
using TerraAngel.Tools;
using TerraAngel.UI;
using System.Reflection;
using IxbeLia.Plugins.DevTools;
using Vector2 = System.Numerics.Vector2;

namespace IxbeLia.Plugins
{
    /// <summary>
    /// The overlay every plugin lives in: one window with tabs for the client's own tools,
    /// one for the plugin list, and one per <see cref="ClientPlugin"/>.
    /// </summary>
    internal static class PluginOverlay
    {
        /// <summary>
        /// This order is the order of the tool tabs; ToolTabs.NewTab is absent because each of
        /// those tools gets a tab of its own in DrawToolTabs.
        /// </summary>
        private static readonly (ToolTabs Tab, string Title)[] _toolTabs =
        {
            (ToolTabs.MainTools, "Main"), (ToolTabs.VisualTools, "Visuals"), (ToolTabs.ESPTools, "ESP"),
            (ToolTabs.LightingTools, "Lighting"), (ToolTabs.AutomationTools, "Automation"),
            (ToolTabs.Inspector, "Inspector"), (ToolTabs.MiscTools, "Misc"), (ToolTabs.BrokenTools, "Broken"),
        };

        public static void Draw(ImGuiIOPtr io)
        {
            // Default size 620 by 520, shrunk to keep margins on small displays: on 800 by 500,
            // width stays 620 (800 - 40 = 760) and height becomes 420, so the top edge lands at
            // 500 - 420 - 40 = 40.
            var size = new Vector2(Math.Min(620f, io.DisplaySize.X - 40f), Math.Min(520f, io.DisplaySize.Y - 80f));
            // FirstUseEver applies position and size only while ImGui has no stored state for the
            // window, so the user's moves and resizes are kept.
            ImGui.SetNextWindowPos(new Vector2(30f, io.DisplaySize.Y - size.Y - 40f), ImGuiCond.FirstUseEver);
            ImGui.SetNextWindowSize(size, ImGuiCond.FirstUseEver);

            // Reset to true each frame, so only a click this frame turns it false; the text after
            // ### is the window's ID, separate from the shown title.
            bool open = true;
            // ImGui draws a close button for the open flag and clears it when it is clicked.
            if (!ImGui.Begin("IxbeLia Plugins###MideNors", ref open, ImGuiWindowFlags.MenuBar))
            {
                // ImGui needs End even when Begin returns false (collapsed window), and the close
                // state is still passed on before returning.
                ImGui.End();
                PluginHost.OverlayVisible = open;
                return;
            }

            PluginHost.OverlayVisible = open;

            DrawMenu();

            if (ImGui.BeginTabBar("##PluginTabs"))
            {
                if (ImGui.BeginTabItem("Plugins"))
                {
                    DrawPlugins();
                    ImGui.EndTabItem();
                }

                // The client's own tools
                DrawToolTabs(io);

                // One tab per plugin
                foreach (var plugin in PluginLoader.LoadedClientPlugins().ToList())
                {
                    // The loop runs over a copied list; plugins that keep the base DrawTab get no
                    // tab.
                    if (!HasTab(plugin))
                        continue;

                    // The ID after ### comes from the type's full name, so two plugins with the
                    // same display name still get separate tabs.
                    if (ImGui.BeginTabItem(plugin.Name + "###plugin:" + plugin.GetType().FullName))
                    {
                        // A throwing tab shows its message in red every frame but is logged once
                        // per message text; EndTabItem still runs because the exception is caught
                        // here.
                        try { plugin.DrawTab(io); }
                        catch (Exception ex)
                        {
                            ImGuiExt.TextColored("Error: " + ex.Message, Bad);
                            PluginLog.ErrorOnce(plugin.Name + " (tab): " + ex.Message, ex);
                        }
                        ImGui.EndTabItem();
                    }
                }

                // Reached only when BeginTabBar returned true, as ImGui requires.
                ImGui.EndTabBar();
            }

            ImGui.End();
        }

        private static void DrawMenu()
        {
            // BeginMenuBar returns true only because the window was begun with the MenuBar flag.
            if (!ImGui.BeginMenuBar())
                return;

            if (ImGui.BeginMenu("Windows"))
            {
                // Client windows that can be shown and hidden
                var windows = ClientLoader.MainRenderer.ClientWindows.Where(w => w.IsToggleable).ToList();
                if (windows.Count == 0)
                    ImGui.TextDisabled("No windows");

                // Each item is ticked by IsEnabled; a click asks PluginHost for the opposite of
                // the current state.
                foreach (var window in windows)
                    if (ImGui.MenuItem(window.Title, null, window.IsEnabled))
                        PluginHost.SetWindowShown(window, !window.IsEnabled);

                ImGui.EndMenu();
            }

            if (ImGui.BeginMenu("Help"))
            {
                if (ImGui.MenuItem("Open the Plugins folder"))
                    OpenFolder();
                if (ImGui.MenuItem("Open plugins.log"))
                    OpenFile(Path.Combine(PluginLoader.PluginsFolder, "plugins.log"));
                ImGui.Separator();
                ImGui.TextDisabled(PluginHost.OverlayKey + " shows and hides this overlay (.plugins too)");
                ImGui.EndMenu();
            }

            ImGui.EndMenuBar();
        }

        /// <summary>
        /// Muted marks secondary text, Good a running plugin, Bad errors, Busy work in progress.
        /// </summary>
        private static readonly Color Muted = new Color(154, 167, 190);
        private static readonly Color Good = new Color(110, 220, 120);
        private static readonly Color Bad = new Color(240, 110, 110);
        private static readonly Color Busy = new Color(255, 210, 90);

        private static void DrawPlugins()
        {
            if (ImGui.Button("Open folder"))
                OpenFolder();
            ImGui.SameLine();
            if (ImGui.Button("Rescan"))
                PluginLoader.Scan();
            ImGui.SameLine();
            ImGuiExt.HelpMarker(
                "Put *.MideNor.dll or TerraAngel *.TAPlugin.dll files (also builds for .NET 10, they are converted) in the Plugins folder, or folders of .cs files in Plugins/Sources (they are compiled), press Rescan and turn them on. Plugins are programs that run inside the game: only use ones you trust.");
            ImGui.SameLine();
            // The install button shows only while the tools are neither downloading nor installed.
            if (DevToolsInstaller.Installing)
                ImGuiExt.TextColored("Developer tools: downloading...", Busy);
            else if (DevToolsInstaller.Installed)
                ImGuiExt.TextColored("Developer tools: installed", Muted);
            else if (ImGui.SmallButton("Install developer tools"))
                DevToolsInstaller.Ensure("plugin sources, .NET 10 builds and the C# console", null);
            // IsItemHovered checks the last item drawn, whichever branch drew it, so the tooltip
            // covers the status text and the button alike.
            if (ImGui.IsItemHovered())
                ImGui.SetTooltip("The C# compiler and decompiler (~15 MB, downloaded once): Plugins/Sources, TerraAngel .NET 10 builds and the C# console need them.");

            ImGui.Separator();

            var entries = PluginLoader.Entries;
            if (entries.Count == 0)
            {
                ImGui.TextWrapped("No plugins yet.");
                ImGuiExt.TextColored(PluginLoader.PluginsFolder, Muted);
                return;
            }

            // Entries are drawn from a copy, so the list can change during the loop without
            // breaking it.
            foreach (var entry in entries.ToList())
            {
                // The file path scopes the ##on checkbox and Reload button IDs, which repeat for
                // every entry; the PopID at the end of the body must match.
                ImGui.PushID(entry.File);

                bool enabled = PluginLoader.IsEnabled(entry);
                // Checkbox returns true only on the click that flips the local value, so
                // SetEnabled runs once per click.
                if (ImGui.Checkbox("##on", ref enabled))
                    PluginLoader.SetEnabled(entry, enabled);
                ImGui.SameLine();
                ImGui.TextUnformatted(entry.Name);

                ImGui.SameLine();
                string kind = entry.Kind == PluginKind.Source ? "source"
                    : entry.Kind == PluginKind.Fork ? "TerraAngel fork (in place of the TerraAngel pack)"
                    : entry.Kind == PluginKind.Converted ? "TerraAngel .NET 10 build, converted"
                    : entry.IsTerraAngel ? "TerraAngel" : "IxbeLia";
                string details = kind;
                // A ClientPlugin instance replaces the kind label with version and author, naming
                // only source and fork kinds: version 1.2, no author, from source gives "v1.2,
                // source".
                if (entry.Instance is ClientPlugin meta)
                    details = $"v{meta.Version}" + (string.IsNullOrEmpty(meta.Author) ? "" : " by " + meta.Author)
                        + (entry.Kind == PluginKind.Source ? ", source" : entry.Kind == PluginKind.Fork ? ", fork" : "");

                ImGuiExt.TextColored(details, Muted);

                if (entry.Building)
                {
                    ImGui.SameLine();
                    ImGuiExt.TextColored(entry.Kind == PluginKind.Converted ? "converting..." : entry.Kind == PluginKind.Fork ? "building the fork..." : "compiling...", Busy);
                }

                if (entry.Loaded)
                {
                    ImGui.SameLine();
                    // A loaded entry whose file changed on disk shows that in Busy's yellow
                    // instead of green.
                    ImGuiExt.TextColored(entry.ChangedOnDisk ? "new build on disk" : "running",
                        entry.ChangedOnDisk ? new Color(255, 210, 90) : Good);
                    // The offset is available width plus cursor X minus 70, which puts Reload
                    // about 70 pixels from the right edge.
                    ImGui.SameLine(ImGui.GetContentRegionAvail().X + ImGui.GetCursorPosX() - 70f);
                    if (ImGui.SmallButton("Reload"))
                        PluginLoader.Reload(entry);
                }

                if (entry.Instance is ClientPlugin metadata && !string.IsNullOrEmpty(metadata.Description))
                {
                    ImGui.Indent(30f);
                    // PushStyleColor takes a packed color, hence PackedValue; each push is popped
                    // right after its text.
                    ImGui.PushStyleColor(ImGuiCol.Text, Muted.PackedValue);
                    ImGui.TextWrapped(metadata.Description);
                    ImGui.PopStyleColor();
                    ImGui.Unindent(30f);
                }

                if (entry.Error != null)
                {
                    ImGui.Indent(30f);
                    ImGui.PushStyleColor(ImGuiCol.Text, Bad.PackedValue);
                    ImGui.TextWrapped(entry.Error);
                    ImGui.PopStyleColor();
                    // The full list is offered only when there are two or more build errors.
                    if (entry.BuildErrors.Count > 1)
                    {
                        if (ImGui.TreeNode("All errors (" + entry.BuildErrors.Count + ")"))
                        {
                            foreach (string line in entry.BuildErrors)
                                ImGui.TextWrapped(line);
                            ImGui.TreePop();
                        }
                    }
                    ImGui.Unindent(30f);
                }

                ImGui.PopID();
            }
        }

        /// <summary>
        /// One tab per built-in tools tab, then one per tool that has a tab of its own.
        /// </summary>
        private static void DrawToolTabs(ImGuiIOPtr io)
        {
            // A built-in tab with no listed tools is not drawn; when BeginTabItem returns false
            // its tools are skipped and EndTabItem is not called, as ImGui requires.
            foreach (var (tab, title) in _toolTabs)
            {
                var tools = ToolManager.GetToolsOfTab(tab).Where(ListedHere).ToList();
                if (tools.Count == 0)
                    continue;

                if (!ImGui.BeginTabItem(title))
                    continue;

                foreach (var tool in tools)
                    DrawTool(tool, io);

                ImGui.EndTabItem();
            }

            // Tools with a tab of their own
            foreach (var tool in ToolManager.GetToolsOfTab(ToolTabs.NewTab).Where(ListedHere))
            {
                if (ImGui.BeginTabItem(tool.Name + "###tool:" + tool.GetType().FullName))
                {
                    DrawTool(tool, io);
                    ImGui.EndTabItem();
                }
            }
        }

        /// <summary>
        /// Tools listed here: not the ones of a loaded plugin that shows its tools in its
        /// own window.
        /// </summary>
        private static bool ListedHere(Tool tool)
        {
            // Tools are matched to plugins by assembly; this scans the loaded plugins for every
            // tool each frame.
            var assembly = tool.GetType().Assembly;

            return !PluginLoader.LoadedClientPlugins().Any(p => p.HasOwnToolWindow && p.GetType().Assembly == assembly);
        }

        private static void DrawTool(Tool tool, ImGuiIOPtr io)
        {
            // The type name scopes the tool's widget IDs, so two tools in one tab with the same
            // labels do not collide.
            ImGui.PushID(tool.GetType().FullName);
            // A throwing tool shows its message in red and is logged once per message text, so the
            // tools after it still draw.
            try { tool.DrawUI(io); }
            catch (Exception ex)
            {
                ImGuiExt.TextColored(tool.Name + ": " + ex.Message, Bad);
                PluginLog.ErrorOnce(tool.Name + " (draw): " + ex.Message, ex);
            }
            ImGui.PopID();
        }

        /// <summary>
        /// GetMethod returns the most derived public DrawTab, whose DeclaringType is ClientPlugin
        /// only when no subclass overrides it.
        /// </summary>
        private static bool HasTab(ClientPlugin plugin)
        {
            // A plugin that does not override DrawTab gets no tab.
            return plugin.GetType().GetMethod("DrawTab").DeclaringType != typeof(ClientPlugin);
        }

        public static void OpenFolder()
        {
            // Created first so the shell has a folder to open before any plugin was added.
            Directory.CreateDirectory(PluginLoader.PluginsFolder);
            OpenFile(PluginLoader.PluginsFolder);
        }

        /// <summary>The folder plugin sources go in when they replace a TerraAngel pack.</summary>
        public static void OpenForksFolder()
        {
            Directory.CreateDirectory(PluginLoader.ForksFolder);
            ForkBuilder.WriteReadme(PluginLoader.ForksFolder);
            OpenFile(PluginLoader.ForksFolder);
        }

        private static void OpenFile(string path)
        {
            // UseShellExecute opens the path with the system's default handler; any failure, such
            // as a missing plugins.log, is logged instead of thrown.
            try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
            catch (Exception ex) { PluginLog.Error("Could not open " + path + ": " + ex.Message); }
        }
    }
}
