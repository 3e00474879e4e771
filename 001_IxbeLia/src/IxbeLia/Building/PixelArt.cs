using System.Collections.Generic;
using IxbeLia.Core;

namespace IxbeLia.Building
{
	/// <summary>The picture tool's settings (what a picture is made of, its scale and size) and its file loader.</summary>
	public static class PixelArt
	{
		/// <summary>The picture follows the mouse before it is armed to paste.</summary>
		public static bool DrawPhotoMode;

		/// <summary>Made of: 0 blocks, 1 walls, 2 both.</summary>
		[Setting("DrawPhotoType", Min = 0, Max = 2)]
		public static int DrawPhotoType = 1;

		/// <summary>The picture is shrunk to this percent first (100: one block a pixel).</summary>
		[Setting("DrawPhotoScale", Min = 1, Max = 100)]
		public static float DrawPhotoScale = 100f;

		/// <summary>Bigger pictures are fitted to this many blocks on their longest side.</summary>
		[Setting("DrawPhotoMaxSize", Min = 16, Max = 4096)]
		public static int DrawPhotoMaxSize = 512;

		/// <summary>Size in blocks of the picture armed last.</summary>
		public static int DrawPhotoWidth;
		public static int DrawPhotoHeight;

		/// <summary>The old converter's colours: one per block, and the picture's pixels, as RRGGBB.</summary>
		public static Microsoft.Xna.Framework.Color[] HexValues = new Microsoft.Xna.Framework.Color[0];
		public static string[] PixelColorsInHex = new string[0];
		public static List<ColorMatching.WallColorTable> WallColors = new List<ColorMatching.WallColorTable>();

		/// <summary>Loads a picture to paste: the dropped file when there is one, else the one picked in a file window.</summary>
		public static void LoadPhotosFromFile()
		{
			string path = SchematicFiles.ForcedDialogPath;
			SchematicFiles.ForcedDialogPath = null;
			PhotoImport.Start(path);
		}

		/// <summary>.picscale [percent] | max [blocks]: the scale pictures are shrunk to, or their biggest side.</summary>
		public static void PicScaleCommand(CommandContext command)
		{
			string[] parts = command.Parts;
			bool max = parts.Length > 1 && parts[1].ToLowerInvariant() == "max";
			string value = parts.Length > (max ? 2 : 1) ? parts[max ? 2 : 1].TrimEnd('%') : null;
			if (value == null)
			{
				ClientChat.Info($"Pictures are shrunk to {DrawPhotoScale}%, at most {DrawPhotoMaxSize} blocks a side.");
				return;
			}
			if (!float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float number))
			{
				ClientChat.Error("Usage: .picscale <1-100> or .picscale max <16-4096>");
				return;
			}
			if (max)
				DrawPhotoMaxSize = Terraria.Utils.Clamp((int)number, 16, 4096);
			else
				DrawPhotoScale = Terraria.Utils.Clamp(number, 1f, 100f);
			ClientChat.Info(max ? $"Pictures are fitted to {DrawPhotoMaxSize} blocks a side." : $"Pictures are shrunk to {DrawPhotoScale}%.");
			PhotoImport.Refresh(false);
		}
	}
}
