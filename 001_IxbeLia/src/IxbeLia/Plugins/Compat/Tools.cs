using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ImGuiNET;
using IxbeLia.Plugins;

namespace TerraAngel.Tools
{
    /// <summary>The overlay's tabs a tool can sit in; NewTab gives a tool a tab of its own.</summary>
    public enum ToolTabs
    {
        MainTools,
        VisualTools,
        ESPTools,
        LightingTools,
        AutomationTools,
        Inspector,
        MiscTools,
        BrokenTools,
        NewTab,
    }

    /// <summary>A tool of the plugin API: drawn in its tab of the overlay, updated every frame.</summary>
    public abstract class Tool
    {
        public virtual string Name => GetType().Name;

        public virtual ToolTabs Tab => ToolTabs.MiscTools;

        public virtual void DrawUI(ImGuiIOPtr io) { }

        public virtual void Update() { }
    }

    /// <summary>The tools the plugins added.</summary>
    public static class ToolManager
    {
        private static readonly List<Tool> _tools = new List<Tool>();

        public static T AddTool<T>() where T : Tool, new()
        {
            var tool = new T();
            lock (_tools) _tools.Add(tool);
            return tool;
        }

        public static IEnumerable<Tool> GetToolsOfTab(ToolTabs tab)
        {
            lock (_tools) return _tools.Where(t => t.Tab == tab).ToList();
        }

        public static void RemoveToolsOf(Assembly assembly)
        {
            lock (_tools) _tools.RemoveAll(t => t.GetType().Assembly == assembly);
        }

        /// <summary>Updates the tools that <paramref name="here"/> lets through; one that throws is logged once and the rest go on.</summary>
        public static void Update(Func<Tool, bool> here)
        {
            List<Tool> tools;
            lock (_tools) tools = _tools.ToList();
            foreach (Tool tool in tools.Where(here))
            {
                try { tool.Update(); }
                catch (Exception e) { PluginLog.ErrorOnce(tool.Name + " (update): " + e.Message, e); }
            }
        }
    }
}
