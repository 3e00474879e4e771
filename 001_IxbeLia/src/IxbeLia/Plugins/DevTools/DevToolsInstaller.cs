using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Ionic.Zip;
using IxbeLia.Core;
using Terraria;

namespace IxbeLia.Plugins.DevTools;

/// <summary>
/// Downloads the Developer tools' own libraries - the C# compiler, the decompiler and what they
/// depend on, from nuget.org - and loads them, once, the first time the feature is used. They stay
/// in <c>Libraries\DevTools\</c> under the client folder and are loaded from there.
/// </summary>
public static class DevToolsInstaller
{
    /// <summary>nuget package, version, folder inside it (the netstandard or .NET 4.6 build).</summary>
    private static readonly (string, string, string)[] Packages = new(string, string, string)[]
    {
        ("Microsoft.CodeAnalysis.Common", "5.0.0", "netstandard2.0"),
        ("Microsoft.CodeAnalysis.CSharp", "5.0.0", "netstandard2.0"),
        ("Microsoft.CodeAnalysis.Scripting.Common", "5.0.0", "netstandard2.0"),
        ("Microsoft.CodeAnalysis.CSharp.Scripting", "5.0.0", "netstandard2.0"),
        ("ICSharpCode.Decompiler", "11.1.0.9782", "netstandard2.0"),
        ("System.Collections.Immutable", "9.0.0", "net462"),
        ("System.Reflection.Metadata", "9.0.0", "net462"),
        ("System.Memory", "4.6.0", "net462"),
        ("System.Text.Encoding.CodePages", "8.0.0", "net462"),
        ("System.Threading.Tasks.Extensions", "4.6.0", "net462"),
    };

    /// <summary>Every assembly that has to be on disk for the compiler to start.</summary>
    private static readonly string[] RequiredFiles = new string[10] { "Microsoft.CodeAnalysis.dll", "Microsoft.CodeAnalysis.CSharp.dll", "Microsoft.CodeAnalysis.Scripting.dll", "Microsoft.CodeAnalysis.CSharp.Scripting.dll", "ICSharpCode.Decompiler.dll", "System.Collections.Immutable.dll", "System.Reflection.Metadata.dll", "System.Memory.dll", "System.Text.Encoding.CodePages.dll", "System.Threading.Tasks.Extensions.dll" };

    /// <summary>
    /// The version of the installed copy is written beside it. If a client is still carrying
    /// libraries from an older Developer tools release, the version doesn't match and they are
    /// downloaded afresh.
    /// </summary>
    private const string VersionFile = "devtools.version";

    /// <summary>
    /// Compared with the trimmed file content. Any change to Packages needs a new value here, or
    /// installs of the old set still count as installed.
    /// </summary>
    private const string CurrentVersion = "roslyn-5.0.0+decompiler-11.1";
    /// <summary>
    /// Guards Installing and _waiting together, so only one download starts.
    /// </summary>
    private static readonly object _lock = new object();
    private static readonly List<Action> _waiting = new List<Action>();
    private static bool _resolverAdded;

    /// <summary>The package feed the libraries are downloaded from (NuGet's flat container).</summary>
    [Setting("DevToolsFeed")]
    public static string Feed = "https://api.nuget.org/v3-flatcontainer/";

    public static string Folder => Path.Combine(ClientSettings.IxbeLiaFolder, "Libraries", "DevTools");

    /// <summary>True while a download is running.</summary>
    public static bool Installing { get; private set; }

    /// <summary>Are the developer tools' libraries installed, at the current version?</summary>
    public static bool Installed
    {
        get
        {
            try
            {
                return RequiredFiles.All((string f) => File.Exists(Path.Combine(Folder, f))) && File.Exists(Path.Combine(Folder, VersionFile)) && File.ReadAllText(Path.Combine(Folder, VersionFile)).Trim() == CurrentVersion;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Make sure the developer tools are installed, then call <paramref name="then" /> on the main
    /// thread. Idempotent and cheap when they are already installed.
    /// </summary>
    public static void Ensure(string reason, Action then)
    {
        // Added before the Installed check, so libraries that are already on disk resolve too.
        AddResolver();
        if (Installed)
        {
            // Runs synchronously on the caller's thread.
            then?.Invoke();
            return;
        }

        lock (_lock)
        {
            if (then != null)
            {
                _waiting.Add(then);
            }

            // Later callers only queue their callback; the running download serves them all.
            if (Installing)
            {
                return;
            }

            Installing = true;
        }

        Say("Downloading the plugin developer tools (C# compiler, first time only, ~15 MB) for " + reason + "...");
        Task.Run(delegate
        {
            string err = null;
            try
            {
                Install();
            }
            catch (Exception ex)
            {
                err = ex.Message;
                PluginLog.Error("Developer tools download: " + ex.Message, ex);
            }

            // Callbacks run on the main thread.
            Main.QueueMainThreadAction(delegate
            {
                List<Action> list;
                lock (_lock)
                {
                    // The queue is emptied even on failure. Failed callbacks are dropped, and the
                    // next Ensure starts a fresh download.
                    Installing = false;
                    list = _waiting.ToList();
                    _waiting.Clear();
                }

                // Report a failure only once, not once per window that tried.
                if (err != null)
                {
                    IxbeLia.Core.ClientChat.Error("Could not download the developer tools: " + err);
                    return;
                }

                Say("Developer tools installed.");
                foreach (Action a in list)
                {
                    try
                    {
                        // One throwing callback does not stop the others.
                        a();
                    }
                    catch (Exception ex2)
                    {
                        PluginLog.Error("After installing the developer tools: " + ex2.Message, ex2);
                    }
                }
            });
        });
    }

    private static void Install()
    {
        Directory.CreateDirectory(Folder);
        string tmp = Path.Combine(Folder, "download");
        Directory.CreateDirectory(tmp);
        // OR adds TLS 1.2 and keeps the protocols already enabled.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        // nuget.org wants no credentials and lists the package by a lower-cased id.
        foreach ((string Id, string Version, string Tfm) in Packages)
        {
            string id = Id.ToLowerInvariant();
            // Yields e.g. "system.memory.4.6.0.nupkg" under the lower-cased id and version.
            string url = Feed.TrimEnd('/') + "/" + id + "/" + Version + "/" + id + "." + Version + ".nupkg";
            string nupkg = Path.Combine(tmp, id + ".nupkg");
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.UserAgent] = "IxbeLia";
                web.DownloadFile(url, nupkg);
            }

            using (ZipFile zip = ZipFile.Read(nupkg))
            {
                string prefix = "lib/" + Tfm + "/";
                foreach (ZipEntry e in zip)
                {
                    string name = e.FileName.Replace('\\', '/');
                    // Only DLLs directly inside lib/<tfm>/ are taken.
                    // "lib/netstandard2.0/Microsoft.CodeAnalysis.dll" becomes
                    // "Microsoft.CodeAnalysis.dll", while subfolders such as
                    // "lib/netstandard2.0/de/" are skipped. Existing files are overwritten.
                    if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) && name.IndexOf('/', prefix.Length) < 0)
                    {
                        using FileStream dest = File.Create(Path.Combine(Folder, name.Substring(prefix.Length)));
                        e.Extract(dest);
                    }
                }
            }

            File.Delete(nupkg);
        }

        Directory.Delete(tmp, recursive: true);
        // Written last, so an interrupted download leaves no version file and is redone.
        File.WriteAllText(Path.Combine(Folder, VersionFile), CurrentVersion);
        // Confirms every RequiredFiles name came out of some package.
        if (!Installed)
        {
            throw new InvalidOperationException("some files are missing after the download");
        }
    }

    /// <summary>The tools ship as DLLs in <c>Libraries\DevTools</c>, loaded on demand once present.</summary>
    public static void AddResolver()
    {
        if (_resolverAdded)
        {
            return;
        }

        // The handler is added at most once per process.
        _resolverAdded = true;
        var loaded = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
        AppDomain.CurrentDomain.AssemblyResolve += delegate (object _, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);
            lock (loaded)
            {
                // Keyed by simple name only, so any requested version gets the folder's copy.
                if (loaded.TryGetValue(name.Name, out var a))
                {
                    return a;
                }

                string path = Path.Combine(Folder, name.Name + ".dll");
                if (!File.Exists(path))
                {
                    return null;
                }

                // Loaded from bytes, so the file is not kept open and a reinstall can overwrite
                // it. The result has an empty Location.
                Assembly result = Assembly.Load(File.ReadAllBytes(path));
                loaded[name.Name] = result;
                return result;
            }
        };
    }

    private static void Say(string text)
    {
        ClientChat.Info(text);
        PluginLog.Info(text);
    }
}
