using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using ReLogic.Content;
using ReLogic.Content.Sources;

namespace IxbeLia.Core
{
    /// <summary>
    /// The game folder this copy runs from, and what kind of copy it is.
    /// </summary>
    public static class GameFolder
    {
        /// <summary>GOG's copy of the game, told apart by the goggame marker file it carries and by its lack of Steam's library.</summary>
        public const string GogGameId = "1207665503";
        /// <summary>
        /// For example "goggame-1207665503.info", looked for in the folder itself.
        /// </summary>
        public const string GogMarker = "goggame-" + GogGameId + ".info";

        public static string Path => AppDomain.CurrentDomain.BaseDirectory;
        public static bool IsGog => IsGogFolder(Path);

        /// <summary>Whether the game folder holds the named file.</summary>
        public static bool HasFile(string name) => File.Exists(System.IO.Path.Combine(Path, name));

        public static bool IsSteamFolder(string folder) => HasGame(folder) && HasSteamApi(folder);
        /// <summary>
        /// A folder holding both the marker and Steam's library counts as Steam, never GOG, so the
        /// two tests never both pass.
        /// </summary>
        public static bool IsGogFolder(string folder) => HasGame(folder) && File.Exists(System.IO.Path.Combine(folder, GogMarker)) && !HasSteamApi(folder);

        /// <summary>Whether a folder carries Steam's native library, wherever the host platform keeps it.</summary>
        public static bool HasSteamApi(string folder)
        {
            try
            {
                // On Mac the library is accepted either in the osx folder beside the given one or
                // in the folder itself. A path that cannot be combined or probed counts as having
                // no library.
                return HostOS.Kind == HostKind.Linux ? File.Exists(System.IO.Path.Combine(folder, "lib64", "libsteam_api.so"))
                    : HostOS.Kind == HostKind.Mac ? File.Exists(System.IO.Path.Combine(folder, "..", "MacOS", "osx", "libsteam_api.dylib")) || File.Exists(System.IO.Path.Combine(folder, "libsteam_api.dylib"))
                    : File.Exists(System.IO.Path.Combine(folder, "steam_api.dll"));
            }
            catch { return false; }
        }

        /// <summary>Where a copy keeps its native libraries: the root folder on Windows, lib64 on Linux, and the osx folder beside it on Mac.</summary>
        public static string NativeFolder => HostOS.Kind == HostKind.Linux ? System.IO.Path.Combine(Path, "lib64")
            : HostOS.Kind == HostKind.Mac ? System.IO.Path.GetFullPath(System.IO.Path.Combine(Path, "..", "MacOS", "osx"))
            : Path;

        /// <summary>
        /// On Linux the same file name with ".0" appended also counts.
        /// </summary>
        public static bool HasNative(string name) => File.Exists(System.IO.Path.Combine(NativeFolder, NativeLibs.FileName(name))) || (HostOS.IsLinux && File.Exists(System.IO.Path.Combine(NativeFolder, NativeLibs.FileName(name) + ".0")));

        /// <summary>Whether a folder is plausibly a game folder: it has to have a Content tree.</summary>
        public static bool HasGame(string folder)
        {
            try
            {
                // Null or empty is rejected before Combine, which would throw on null.
                return !string.IsNullOrEmpty(folder) && Directory.Exists(System.IO.Path.Combine(folder, "Content"));
            }
            catch { return false; }
        }
    }

    /// <summary>
    /// Content served for the assets a game folder lacks: stand-ins borrowed from assets it does have, icons drawn from scratch, and transparent images for textures the folder is too old to have.
    /// </summary>
    public sealed class GameFolderContent : IContentSource
    {
        /// <summary>Assets the game's own content is short of, served from somewhere it does have.</summary>
        static readonly Dictionary<string, string> StandIns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { @"Images\Projectile_1136", @"Images\Projectile_28" },
            { @"Images\UI\MultiplayerLobby\HeaderBacking", @"Images\UI\PanelBackground" },
            { @"Images\UI\MultiplayerLobby\Button_DropDown", @"Images\UI\ButtonPlay" },
            { @"Images\UI\MultiplayerLobby\Button_DropUp", @"Images\UI\ButtonPlay" },
            { @"Images\UI\MultiplayerLobby\MultiplayerFriends", @"Images\UI\ButtonFavoriteActive" },
            { @"Images\UI\MultiplayerLobby\MultiplayerLocal", @"Images\UI\ButtonCloudInactive" },
            { @"Images\UI\MultiplayerLobby\MultiplayerRemote", @"Images\UI\ButtonCloudActive" }
        };

        /// <summary>Assets nothing in the game has at all, drawn from scratch.</summary>
        static readonly Dictionary<string, Func<byte[]>> Drawn = new Dictionary<string, Func<byte[]>>(StringComparer.OrdinalIgnoreCase)
        {
            { @"Images\UI\Invite_0", () => Icon(Envelope) },
            { @"Images\UI\Invite_1", () => Icon(Envelope, new Color(255, 222, 110)) },
            { @"Images\UI\MultiplayerLobby\JoinHeader", () => Icon(Join) },
            { @"Images\UI\MultiplayerLobby\HostHeader", () => Icon(Host) }
        };

        /// <summary>
        /// Each grid is 16 rows of 16 cells. '.' is transparent, 'o' is outline, 'w' is fill and
        /// 's' is shade, and Icon turns a grid into a 32 by 32 image.
        /// </summary>
        static readonly string[] Envelope = {
            "................",
            "................",
            "................",
            ".oooooooooooooo.",
            ".owwwwwwwwwwwwo.",
            ".oowwwwwwwwwwoo.",
            ".osowwwwwwwwoso.",
            ".owsowwwwwwoswo.",
            ".owwsowwwwoswwo.",
            ".owwwsooooswwwo.",
            ".owwwwssssswwwo.",
            ".owwwwwwwwwwwwo.",
            ".oooooooooooooo.",
            "................",
            "................",
            "................"
        };

        static readonly string[] Join = {
            "................",
            "........ooooooo.",
            "........owwwwwo.",
            "....o...owsssso.",
            "....oo..owsssso.",
            "ooooowo.owsssso.",
            "owwwwwwoowsssso.",
            "owwwwwwwowsssso.",
            "owwwwwwoowsssso.",
            "ooooowo.owsssso.",
            "....oo..owsssso.",
            "....o...owsssso.",
            "........owsssso.",
            "........owwwwwo.",
            "........ooooooo.",
            "................"
        };

        static readonly string[] Host = {
            "................",
            ".......oo.......",
            "......owwo......",
            ".....owwwwo.....",
            "....owwwwwwo....",
            "...owwwwwwwwo...",
            "..owwwwwwwwwwo..",
            ".oooowwwwwwoooo.",
            "....owwwwwwo....",
            "....owoooowo....",
            "....owossowo....",
            "....owossowo....",
            "....owossowo....",
            "....oooooooo....",
            "................",
            "................"
        };

        /// <summary>
        /// Only dots, so every pixel comes out transparent.
        /// </summary>
        static readonly string[] Blank = Enumerable.Repeat("................", 16).ToArray();

        /// <summary>A grid drawn as a PNG, each cell of it as two by two pixels.</summary>
        static byte[] Icon(string[] grid, Color? outline = null)
        {
            // The width comes from the first row, so every row should be as wide as it. An empty
            // grid throws here.
            var pixels = new Pixels(grid[0].Length * 2, grid.Length * 2);
            for (var y = 0; y < grid.Length; y++)
            {
                for (var x = 0; x < grid[y].Length; x++)
                {
                    var c = Ink(grid[y][x], outline);
                    // i from 0 to 3 covers the offsets (0,0), (1,0), (0,1) and (1,1) of the cell's
                    // two-by-two block.
                    for (var i = 0; i < 4; i++) pixels[x * 2 + i % 2, y * 2 + i / 2] = c;
                }
            }
            return pixels.ToPng();
        }

        static Color Ink(char c, Color? outline)
        {
            switch (c)
            {
                // Only outline cells take the override, which is how Invite_1 differs from
                // Invite_0.
                case 'o': return outline ?? new Color(35, 37, 72);
                case 'w': return new Color(232, 232, 240);
                case 's': return new Color(160, 166, 210);
                // Dots and any other character are transparent.
                default: return Color.Transparent;
            }
        }

        public IContentValidator ContentValidator { get; set; }
        public string FileWatcherPath => null;

        /// <summary>The stand-ins and drawings this folder actually lacks, worked out on each refresh.</summary>
        readonly HashSet<string> _missing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public void Refresh()
        {
            // Cleared first so that assets which have since appeared on disk drop out.
            _missing.Clear();
            lock (_blank) _blank.Clear();
            foreach (var standIn in StandIns.Keys)
                if (!HasXnb(standIn) && HasXnb(StandIns[standIn])) _missing.Add(standIn);
            foreach (var drawn in Drawn.Keys)
                if (!HasXnb(drawn)) _missing.Add(drawn);
        }

        public GameFolderContent(string rootDirectory)
        {
            // Set before Refresh, because HasXnb builds its paths from the root.
            _root = rootDirectory;
            Refresh();
        }

        /// <summary>Rejected first, per the source contract, since an asset both blank here and rejected elsewhere has to be the one rejected rather than getting served blank instead.</summary>
        public bool HasAsset(string assetName)
        {
            if (_rejections.IsRejected(assetName)) return false;
            if (_missing.Contains(assetName) || IsBlank(assetName)) return true;

            // Anything else under the Images tree that the folder lacks is a texture the game folder is too old to have: drawn transparent rather than left to fail the load.
            var image = assetName.Replace('/', '\\');
            if (!image.StartsWith(@"Images\", StringComparison.OrdinalIgnoreCase) || HasXnb(image)) return false;
            // _blank has its own lock here and in IsBlank, and it is only read or written under
            // that lock.
            lock (_blank)
            {
                // The log entry is only written when the first blank asset is recorded, and it
                // names that asset.
                if (_blank.Count == 0) ClientLog.LogOnce(new FileNotFoundException("The game folder is older than IxbeLia: missing textures are drawn transparent, starting with " + assetName));
                // Once recorded, IsBlank makes GetExtension answer ".png" and OpenStream serve the
                // transparent image.
                _blank.Add(assetName);
            }
            return true;
        }

        readonly HashSet<string> _blank = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        bool IsBlank(string assetName) { lock (_blank) return _blank.Contains(assetName); }

        public List<string> GetAllAssetsStartingWith(string assetNameStart)
        {
            var found = new List<string>();
            foreach (var asset in _missing)
                if (asset.StartsWith(assetNameStart, StringComparison.OrdinalIgnoreCase)) found.Add(asset);
            return found;
        }

        /// <summary>Drawn and blank assets are PNGs; stand-ins answer as the .xnb they stand in for.</summary>
        public string GetExtension(string assetName) => Drawn.ContainsKey(assetName) || IsBlank(assetName) ? ".png" : ".xnb";

        public Stream OpenStream(string assetName)
        {
            // Blank is checked first, since blank assets are never in _missing.
            if (IsBlank(assetName)) return new MemoryStream(BlankPng());
            // Anything HasAsset did not accept as missing or blank throws the standard
            // missing-asset error.
            if (!_missing.Contains(assetName)) throw AssetLoadException.FromMissingAsset(assetName);
            if (Drawn.TryGetValue(assetName, out var draw)) return new MemoryStream(draw());
            return File.OpenRead(XnbPath(StandIns[assetName]));
        }

        /// <summary>A fully transparent image, drawn once.</summary>
        static byte[] _blankPng;
        /// <summary>
        /// Drawn on first use, and the same array backs every blank asset after that.
        /// </summary>
        static byte[] BlankPng() => _blankPng ?? (_blankPng = Icon(Blank));

        readonly ReLogic.Content.RejectedAssetCollection _rejections = new ReLogic.Content.RejectedAssetCollection();
        public void RejectAsset(string assetName, IRejectionReason reason) => _rejections.Reject(assetName, reason);
        public void ClearRejections() => _rejections.Clear();
        public bool TryGetRejections(List<string> rejectionReasons) => _rejections.TryGetRejections(rejectionReasons);

        readonly string _root;
        /// <summary>
        /// For example, Images\Projectile_28 maps to that path under the root with ".xnb" appended.
        /// </summary>
        string XnbPath(string name) => System.IO.Path.Combine(_root, name) + ".xnb";
        bool HasXnb(string name) => File.Exists(XnbPath(name));
    }
}
