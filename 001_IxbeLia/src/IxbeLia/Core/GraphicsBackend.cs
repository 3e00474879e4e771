using System;
using System.IO;
using System.Collections.Generic;
using IxbeLia.Fna;

namespace IxbeLia.Core;

/// Selects the graphics driver before the game window is created, and detects driver/device failures.
public static class GraphicsBackend
{
    /// 0 = automatic, else an index into Drivers; the change takes effect after a restart.
    [Setting("GraphicsDriver")] public static int Driver;

    /// <summary>
    /// Indexes line up with Drivers and the Driver setting. Index 0 forces no driver.
    /// </summary>
    private static readonly string[] DriverIds = { "", "D3D11", "OpenGL", "Vulkan" }; // FNA3D names
    public static readonly string[] Drivers = { "Automatic", "Direct3D 11", "OpenGL", "Vulkan" };
    private const string FallbackDriver = "OpenGL"; // the stable default when the chosen driver keeps failing
    private static readonly List<string> _lines = new();
    private static string _savePath;

    public static string Active { get; private set; } = "";
    public static string Adapter { get; private set; } = "";
    public static string Summary => (Active.Length > 0 ? Active : "?") + (Adapter.Length > 0 ? " · " + Adapter : "");
    private static string FallbackFile => Path.Combine(_savePath ?? "", "IxbeLia", "GraphicsFallback.txt");

    /// Recent driver report lines.
    public static List<string> RecentLines
    {
        get { lock (_lines) return new List<string>(_lines); }
    }

    /// Runs at start-up: forces the chosen or remembered fallback driver through the FNA3D environment variable,
    /// unless a driver is already forced.
    public static void ApplyAtStart(string savePath)
    {
        _savePath = savePath;
        HookLogger();
        if (!HostOS.IsWindows || Engine.IsXna) return;
        // A driver already forced in the environment takes precedence over both the setting and
        // the fallback.
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FNA3D_FORCE_DRIVER"))) return;
        string id = "";
        try
        {
            string configPath = Path.Combine(savePath, "IxbeLia", "QuameNex.json");
            // The setting is read straight from the saved JSON. A missing key counts as automatic.
            int selected = File.Exists(configPath)
                ? (int?)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(configPath))["GraphicsDriver"] ?? 0 : 0;
            // An explicit choice outranks the remembered fallback. The fallback is used only under
            // automatic selection.
            if (selected > 0 && selected < DriverIds.Length) id = DriverIds[selected];
            else if (File.Exists(FallbackFile)) id = File.ReadAllText(FallbackFile).Trim();
        }
        catch { }
        // This only has an effect if it runs before FNA3D creates the device.
        if (id.Length > 0) Environment.SetEnvironmentVariable("FNA3D_FORCE_DRIVER", id);
    }

    /// True when the exception chain holds a failure of the device to create a resource.
    public static bool IsDeviceFailure(Exception ex)
    {
        for (Exception e = ex; e != null; e = e.InnerException)
            if (e is InvalidOperationException && e.Message != null && e.Message.StartsWith("Failed to create", StringComparison.Ordinal))
                return true;
        return false;
    }

    /// On a device failure with automatic driver selection, remembers OpenGL as the driver for the next start.
    public static void NoteFailure(Exception ex)
    {
        if (!HostOS.IsWindows || Engine.IsXna || _savePath == null || Driver != 0 || !IsDeviceFailure(ex)) return;
        // The fallback is written once. It is skipped if the device already runs on OpenGL or a
        // fallback is already remembered.
        if (Active.IndexOf(FallbackDriver, StringComparison.OrdinalIgnoreCase) >= 0 || File.Exists(FallbackFile)) return;
        try
        {
            File.WriteAllText(FallbackFile, FallbackDriver);
            ClientLog.LogException(new Exception("The graphics card stopped making textures with " + Summary + ". " +
                "Next start uses OpenGL (Client > Graphics Driver changes it)."));
        }
        catch { }
    }

    /// Stores the selection and drops any remembered fallback.
    public static void Set(int driver)
    {
        // driver must be a valid index into Drivers.
        Driver = driver;
        ClientSettings.Save();
        // Deleting the file means a later automatic start is no longer forced onto OpenGL.
        try { if (File.Exists(FallbackFile)) File.Delete(FallbackFile); } catch { }
        ClientChat.Info("Graphics driver: " + Drivers[driver] + ". Restart the game to use it.");
    }

    private static void HookLogger()
    {
        if (Engine.IsXna)
        {
            Active = "XNA (Direct3D 9)"; // the XNA build has no driver choice
            return;
        }
        FnaBridge.HookLogger(Remember);
    }

    /// Records the driver and adapter from the "FNA3D Driver: ..." and adapter lines, and keeps the last 40 lines.
    private static void Remember(string level, string msg)
    {
        if (string.IsNullOrEmpty(msg)) return;
        string line = msg.Trim();
        if (line.StartsWith("FNA3D Driver:", StringComparison.Ordinal))
            Active = line.Substring("FNA3D Driver:".Length).Trim();
        else if (line.IndexOf("Adapter:", StringComparison.Ordinal) >= 0 ||
                 line.StartsWith("OpenGL Renderer:", StringComparison.Ordinal) ||
                 line.StartsWith("Vulkan Device:", StringComparison.Ordinal))
            Adapter = line.Substring(line.IndexOf(':') + 1).Trim();
        lock (_lines)
        {
            // The same lock guards RecentLines, which hands out a copy. Past 40 lines the oldest
            // is dropped.
            _lines.Add(DateTime.Now.ToString("HH:mm:ss") + " [" + level + "] " + line);
            if (_lines.Count > 40) _lines.RemoveAt(0);
        }
    }
}
