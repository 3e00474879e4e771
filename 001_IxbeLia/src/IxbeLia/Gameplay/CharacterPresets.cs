using System;
using System.IO;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
	/// <summary>
	/// Character tools: reading and importing .plr files, turning a player into
	/// pixel art, and looking up online players.
	/// </summary>
	public static partial class CharacterPresets
	{
		#region .plr files

		/// <summary>
		/// Read a character off disk without registering it anywhere, using Player.LoadPlayer.
		/// </summary>
		public static Player LoadFile(string path, out string error)
		{
			error = null;
			try
			{
				var data = Player.LoadPlayer(path, false);
				Player player = data?.Player;
				// A non-zero loadStatus means the file was not loaded properly, so it is treated
				// as unreadable.
				if (player == null || player.loadStatus != 0)
				{
					error = "That .plr could not be read (corrupt, or made by a newer Terraria).";
					return null;
				}
				return player;
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				error = "That .plr could not be read: " + ex.Message;
				return null;
			}
		}

		/// <summary>Bring a .plr from anywhere (another folder, another machine) into the player folder.</summary>
		public static void ImportFile(string path, Player loaded)
		{
			try
			{
				Directory.CreateDirectory(Main.PlayerPath);
				// This uses the character's own name for the target file, and falls back to the
				// source file name if nothing was loaded.
				string name = loaded?.name ?? Path.GetFileNameWithoutExtension(path);
				string target = Main.GetPlayerPathFromName(name, false);
				// Overwrite is off, so an existing character with that name throws here. The catch
				// below then reports the error.
				File.Copy(path, target, false);
				// The .bellatro file is copied only if it sits next to the source and the target has
				// none yet.
				if (File.Exists(path + ".bellatro") && !File.Exists(target + ".bellatro"))
					File.Copy(path + ".bellatro", target + ".bellatro", false);
				ClientChat.Info("Added " + Path.GetFileName(target) + " to your characters.");
				SoundEngine.PlaySound(SoundID.MenuTick, -1, -1, 1, 1f, 0f);
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				ClientChat.Error("Could not copy the character: " + ex.Message);
			}
		}
		#endregion
		#region Pixel art

		[Setting("PixelArtSize", Min = 1d, Max = 4d)]
		public static int ArtScale = 1;
		[Setting("PixelArtWalkThrough")]
		public static bool ArtWalkThrough = true;
		[Setting("PixelArtGlow")]
		public static bool ArtGlow = true;

		private static Player _pendingArt;
		private static string _pendingArtName;

		/// <summary>Turn this player into a sprite made of blocks (ready to paste).
		/// The drawing itself happens on the next Update.</summary>
		public static void RequestPixelArt(Player source, string label)
		{
			if (source == null || Main.gameMenu)
				return;

			// If cloning throws, the request is dropped and only logged.
			try { _pendingArt = source.SafeSerializedClone(); }
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				return;
			}

			_pendingArtName = string.IsNullOrEmpty(label) ? source.name : label;
		}

		/// <summary>Runs every frame; draws the pixel art once RequestPixelArt has been called.</summary>
		public static void Update()
		{
			if (_pendingArt == null)
				return;

			// The request is cleared before drawing, so one that fails or arrives in the menu is
			// not retried every frame.
			Player player = _pendingArt;
			string name = _pendingArtName;
			_pendingArt = null;
			if (Main.gameMenu)
				return;

			try
			{
				Color[] paste = Building.CharacterArt.Capture(player, out int width, out int height);
				if (paste == null)
				{
					ClientChat.Error("Nothing to draw for " + name + ".");
					return;
				}
				Building.CharacterArt.LoadIntoPaste(paste, width, height, ArtScale, ArtWalkThrough, ArtGlow);
				// The size is read from the selection after LoadIntoPaste, so it includes
				// ArtScale.
				ClientChat.Info("Pixel art of " + name + " ready to paste (" + Building.Selection.SchematicSizeX + "x" + Building.Selection.SchematicSizeY + " blocks" + (ArtWalkThrough ? ", walk-through" : "") + (ArtGlow ? ", glowing" : "") + "). Left click in the world to place it; Ctrl+Z undoes it.");
				SoundEngine.PlaySound(SoundID.MenuTick, -1, -1, 1, 1f, 0f);
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				ClientChat.Error("Could not make the pixel art: " + ex.Message);
			}
		}

		public static string ArtOptionsText()
		{
			return "x" + ArtScale + (ArtWalkThrough ? ", walk-through blocks" : ", solid blocks") + (ArtGlow ? ", glowing" : "");
		}

		#endregion
		#region Player lookup

		/// <summary>Find an online player by id or (exact, then partial, case-insensitive) name.</summary>
		public static Player FindOnline(string query)
		{
			if (string.IsNullOrWhiteSpace(query))
				return null;
			query = query.Trim();
			if (query.Equals("me", StringComparison.OrdinalIgnoreCase))
				return Main.LocalPlayer;
			// A numeric query is tried as a slot index first. A player named "3" is found by name
			// only when slot 3 is inactive.
			if (int.TryParse(query, out int id) && id >= 0 && id < Main.maxPlayers && Main.player[id].active)
				return Main.player[id];

			Player partial = null;
			// An exact match returns at once. Otherwise the first partial match in slot order is
			// used.
			for (int i = 0; i < Main.maxPlayers; i++)
			{
				Player candidate = Main.player[i];
				if (!candidate.active || string.IsNullOrEmpty(candidate.name))
					continue;
				if (candidate.name.Equals(query, StringComparison.OrdinalIgnoreCase))
					return candidate;
				if (partial == null && candidate.name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
					partial = candidate;
			}
			return partial;
		}

		#endregion
	}
}
