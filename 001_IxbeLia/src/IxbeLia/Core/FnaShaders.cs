/*
 * Serves three embedded shader assets as a content source, and only while the FNA engine is
 * running; under XNA, HasAsset and GetAllAssetsStartingWith report nothing. Each method that takes
 * an asset name passes it through Clean first. OpenStream then reads the manifest resource with
 * that cleaned name. A name passed to RejectAsset stays hidden from HasAsset until ClearRejections
 * empties the set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ReLogic.Content;
using ReLogic.Content.Sources;

namespace IxbeLia.Core
{
    /// <summary>
    /// Serves the shaders embedded in the client as a content source, for the FNA
    /// engine only.
    /// </summary>
    public sealed class FnaShaders : IContentSource
    {
        public IContentValidator ContentValidator { get; set; }

        public string FileWatcherPath => null;

        public bool HasAsset(string assetName)
        {
            if (Engine.IsXna)
                return false;
            var name = Clean(assetName);
            // The match against Names is exact and case-sensitive through Array.IndexOf, while the
            // rejected set ignores case.
            return !_rejected.Contains(name) && Array.IndexOf(Names, name) >= 0;
        }

        public List<string> GetAllAssetsStartingWith(string assetNameStart)
        {
            var result = new List<string>();
            if (Engine.IsXna)
                return result;
            var name = Clean(assetNameStart);
            foreach (var asset in Names)
                if (asset.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    result.Add(asset + ".xnb");
            return result;
        }

        public string GetExtension(string assetName)
        {
            return ".xnb";
        }

        public Stream OpenStream(string assetName)
        {
            // For example, "PixelShader.xnb" becomes the resource
            // "IxbeLia.Shaders.PixelShader.xnb"; a missing resource throws instead of returning
            // null.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("IxbeLia.Shaders." + Clean(assetName) + ".xnb");
            if (stream == null)
                throw AssetLoadException.FromMissingAsset(assetName);
            return stream;
        }

        public void RejectAsset(string assetName, IRejectionReason reason)
        {
            _rejected.Add(Clean(assetName));
        }

        public void ClearRejections()
        {
            _rejected.Clear();
        }

        public bool TryGetRejections(List<string> rejectionReasons)
        {
            return false;
        }

        public void Refresh()
        {
        }

        private static string Clean(string assetName)
        {
            // For example, "/TileShader.xnb" becomes "TileShader", and a null name becomes an
            // empty string.
            var name = (assetName ?? "").Replace('/', '\\').Trim('\\');
            return name.EndsWith(".xnb", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }

        private readonly HashSet<string> _rejected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private static readonly string[] Names =
        {
            "PixelShader", "TileShader", "ScreenShader"
        };
    }
}
