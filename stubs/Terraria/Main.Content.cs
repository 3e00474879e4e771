// Stand-in for the game's content loading: assets come from the content sources the client adds
// (a hook) for the game folder's Content; pictures are read, anything missing is blank.
using System;
using System.Collections.Generic;
using System.IO;
using ReLogic.Content;
using ReLogic.Content.Readers;
using ReLogic.Content.Sources;

namespace Terraria
{
	public partial class Main
	{
		private void LoadContentSources()
		{
			var sources = new List<IContentSource>();
			OnContentSources(sources, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"));
			var readers = new AssetReaderCollection();
			readers.RegisterReader(new PngReader(GraphicsDevice), ".png");
			Assets = new AssetRepository(readers, sources);
		}

		/// <summary>Hook: the content sources, in the order they are asked.</summary>
		static partial void OnContentSources(List<IContentSource> sources, string contentDirectory);
	}
}
