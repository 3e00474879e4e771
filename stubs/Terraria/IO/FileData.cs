// Stand-in for the game's file entries: a player or world file on disk with its name.
using System;

namespace Terraria.IO
{
	public abstract class FileData
	{
		public string Name = "";
		public string Path = "";
		public bool IsCloudSave;
		public bool IsFavorite;
		public readonly string Type;

		protected FileData(string type) { Type = type; }

		protected FileData(string type, string path, bool isCloud) : this(type)
		{
			Path = path ?? "";
			IsCloudSave = isCloud;
		}

		public string GetFileName(bool includeExtension = true) =>
			includeExtension ? System.IO.Path.GetFileName(Path) : System.IO.Path.GetFileNameWithoutExtension(Path);

		/// <summary>
		/// Only flips the flag in this stub; the game's toggle also records the change in its
		/// favorites data and saves it.
		/// </summary>
		public void ToggleFavorite() => IsFavorite = !IsFavorite;
	}

	public partial class PlayerFileData : FileData
	{
		public Player Player = new Player();
		public bool ServerSideCharacter;

		public PlayerFileData() : base("Player") { }

		public PlayerFileData(string path, bool cloudSave) : base("Player", path, cloudSave) { }

		public void SetAsActive() => Main.ActivePlayerFileData = this;
	}

	public class WorldFileData : FileData
	{
		public int WorldSizeX;
		public int WorldSizeY;
		public int GameMode;
		public bool HasCorruption = true;
		public bool IsHardMode;
		public bool IsValid = true;
		public bool DrunkWorld;
		public bool ForTheWorthy;
		public bool Anniversary;
		public bool DontStarve;
		public bool NotTheBees;
		public bool RemixWorld;
		public bool NoTrapsWorld;
		public bool ZenithWorld;
		public bool SkyblockWorld;
		public DateTime CreationTime = DateTime.Now;
		public DateTime LastPlayed = DateTime.Now;
		public Guid UniqueId = Guid.NewGuid();
		public ulong WorldGeneratorVersion;
		public string SeedText = "";

		public WorldFileData() : base("World") { }

		public WorldFileData(string path, bool cloudSave) : base("World", path, cloudSave) { }

		public string WorldSizeName => WorldSizeX == 4200 ? "Small" : WorldSizeX == 6400 ? "Medium" : WorldSizeX == 8400 ? "Large" : WorldSizeX + "x" + WorldSizeY;

		/// <summary>
		/// This stub ignores allowCropping and always returns the whole name; the game shortens
		/// long names when it is set.
		/// </summary>
		public string GetWorldName(bool allowCropping = false) => Name;

		public string GetFullSeedText(bool forDisplay = false) => SeedText;

		public void SetAsActive() => Main.ActiveWorldFileData = this;
	}
}
