// Stand-in for the game's ResourcePack: a pack folder whose files are its content source.
using ReLogic.Content.Sources;

namespace Terraria.IO
{
	public class ResourcePack
	{
		public readonly string FullPath;
		private readonly IContentSource _contentSource;

		public ResourcePack(string fullPath, IContentSource contentSource)
		{
			FullPath = fullPath;
			_contentSource = contentSource;
		}

		public IContentSource GetContentSource() => _contentSource;
	}
}
