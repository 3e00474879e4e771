using System.IO;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using ReLogic.Content.Readers;
using ReLogic.Content.Sources;
using Terraria.GameContent;
using Terraria.Map;

namespace Terraria.IO;

public class ResourcePackContentValidator {
	public void ValidateResourePack(ResourcePack pack) {
		// Returns at once, doing nothing, when no AssetReaderCollection service is registered with
		// the game's services.
		if (Main.instance.Services.GetService(typeof(AssetReaderCollection)) == null) {
			return;
		}

		IContentSource contentSource = pack.GetContentSource();
		// Collects the pack's assets whose paths begin with the Images folder, joined with the
		// platform's directory separator so the prefix matches on each operating system.
		var source = contentSource.GetAllAssetsStartingWith($"Images{Path.DirectorySeparatorChar}");
		var validImageFilePaths = VanillaContentValidator.Instance.GetValidImageFilePaths();
	}
}
