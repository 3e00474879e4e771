// Stand-in for the game's WorldFile: the game's world format is not rebuilt, so a world file's
// entry carries what the file system tells (its name and path).
using System.IO;

namespace Terraria.IO
{
	public static class WorldFile
	{
		public static WorldFileData GetAllMetadata(string file, bool cloudSave)
		{
			if (!File.Exists(file))
				return null;
			return new WorldFileData(file, cloudSave)
			{
				Name = System.IO.Path.GetFileNameWithoutExtension(file),
				IsValid = new FileInfo(file).Length > 0,
				CreationTime = File.GetCreationTime(file),
				LastPlayed = File.GetLastWriteTime(file),
			};
		}
	}
}
