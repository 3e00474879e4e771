// Stand-in for the game's content validator: the image files the game's own content holds, which a
// resource pack may replace. The game's content is not here, so there are none.
using System.Collections.Generic;
using ReLogic.Content;

namespace Terraria.IO
{
	public class VanillaContentValidator : IContentValidator
	{
		public static VanillaContentValidator Instance = new VanillaContentValidator();

		public HashSet<string> GetValidImageFilePaths() => new HashSet<string>();
	}
}
