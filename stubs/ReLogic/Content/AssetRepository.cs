// Stand-in for ReLogic's asset repository: one asset per name, loaded from the first content
// source that has it, through the reader registered for its extension. An asset that no source
// serves is missing art: a texture gets a blank (transparent, one pixel) placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content.Readers;
using ReLogic.Content.Sources;

namespace ReLogic.Content
{
	public interface IAssetRepository
	{
		Asset<T> Request<T>(string assetName, AssetRequestMode mode = AssetRequestMode.AsyncLoad) where T : class;
	}

	public class AssetRepository : IAssetRepository
	{
		private readonly Dictionary<string, object> assets = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly AssetReaderCollection readers;
		private IContentSource[] sources;

		public AssetRepository(AssetReaderCollection readers, IEnumerable<IContentSource> sources = null)
		{
			this.readers = readers;
			this.sources = sources?.ToArray() ?? new IContentSource[0];
		}

		public void SetSources(IEnumerable<IContentSource> sources)
		{
			lock (assets) { this.sources = sources.ToArray(); assets.Clear(); }
		}

		/// <summary>Names are kept with backslashes and without an extension, as the sources take them.</summary>
		public Asset<T> Request<T>(string assetName, AssetRequestMode mode = AssetRequestMode.AsyncLoad) where T : class
		{
			string name = Path.ChangeExtension(assetName.Replace('/', '\\'), null);
			lock (assets)
			{
				if (!assets.TryGetValue(name, out object known) || !(known is Asset<T> asset))
					assets[name] = asset = new Asset<T>(name);
				if (mode != AssetRequestMode.DoNotLoad && !asset.IsLoaded) asset.SetValue(Load<T>(name));
				return asset;
			}
		}

		private T Load<T>(string name) where T : class
		{
			foreach (IContentSource source in sources)
			{
				if (!source.HasAsset(name) || readers == null || !readers.TryGetReader(source.GetExtension(name), out IAssetReader reader)) continue;
				using (Stream stream = source.OpenStream(name))
					return reader.FromStream<T>(stream);
			}
			return typeof(T) == typeof(Texture2D) ? (T)(object)new Texture2D(null, 1, 1) : null;
		}
	}
}

namespace ReLogic.Content.Readers
{
	public interface IAssetReader
	{
		T FromStream<T>(Stream stream) where T : class;
	}

	/// <summary>The reader for each file extension (".png", ...).</summary>
	public class AssetReaderCollection
	{
		private readonly Dictionary<string, IAssetReader> readers = new Dictionary<string, IAssetReader>(StringComparer.OrdinalIgnoreCase);

		public void RegisterReader(IAssetReader reader, params string[] extensions)
		{
			foreach (string extension in extensions) readers[extension] = reader;
		}

		public bool TryGetReader(string extension, out IAssetReader reader) => readers.TryGetValue(extension ?? "", out reader);
	}

	public class PngReader : IAssetReader
	{
		private readonly GraphicsDevice device;
		public PngReader(GraphicsDevice device) { this.device = device; }
		public T FromStream<T>(Stream stream) where T : class => typeof(T) == typeof(Texture2D) ? (T)(object)Texture2D.FromStream(device, stream) : throw new AssetLoadException("A picture cannot be read as " + typeof(T).Name);
	}
}
