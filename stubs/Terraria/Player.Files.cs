// Stand-in for the game's player files. The game's own format is not rebuilt: a player file here
// is JSON of the player's name, looks, stats and items (type, stack, prefix), enough to save a
// character and read it back.
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Terraria.IO;

namespace Terraria
{
	public partial class Player
	{
		private class FileForm
		{
			public string Name;
			public byte Difficulty;
			public int Hair, HairDye, SkinVariant, VoiceVariant, StatLifeMax, StatManaMax;
			public float VoicePitchOffset;
			public uint[] Colors;
			public bool[] Flags;
			public int[][] Inventory, Armor, Dye, MiscEquips, MiscDyes, Bank, Bank2, Bank3, Bank4;
		}

		private Color[] LookColors
		{
			get => new[] { hairColor, skinColor, eyeColor, shirtColor, underShirtColor, pantsColor, shoeColor };
			set
			{
				hairColor = value[0]; skinColor = value[1]; eyeColor = value[2]; shirtColor = value[3];
				underShirtColor = value[4]; pantsColor = value[5]; shoeColor = value[6];
			}
		}

		private bool[] Flags
		{
			get => new[] { extraAccessory, ateArtisanBread, usedAegisCrystal, usedAegisFruit, usedArcaneCrystal, usedGalaxyPearl, usedGummyWorm, usedAmbrosia, unlockedBiomeTorches, unlockedSuperCart, enabledSuperCart };
			set
			{
				extraAccessory = value[0]; ateArtisanBread = value[1]; usedAegisCrystal = value[2]; usedAegisFruit = value[3];
				usedArcaneCrystal = value[4]; usedGalaxyPearl = value[5]; usedGummyWorm = value[6]; usedAmbrosia = value[7];
				unlockedBiomeTorches = value[8]; unlockedSuperCart = value[9]; enabledSuperCart = value[10];
			}
		}

		private static int[][] Write(Item[] items) => items.Select(i => new[] { i.type, i.stack, i.prefix }).ToArray();

		private static void Read(int[][] saved, Item[] items)
		{
			for (int i = 0; saved != null && i < saved.Length && i < items.Length; i++)
			{
				items[i] = new Item();
				if (saved[i][0] <= 0)
					continue;
				items[i].SetDefaults(saved[i][0]);
				items[i].stack = saved[i][1];
				items[i].prefix = (byte)saved[i][2];
			}
		}

		/// <summary>Before a player file is saved; set handled when the client saved it itself.</summary>
		static partial void OnSavePlayer(PlayerFileData playerFile, ref bool handled);

		/// <summary>After a player file is written.</summary>
		static partial void OnPlayerSaved(PlayerFileData playerFile);

		/// <summary>After a player file is read.</summary>
		static partial void OnPlayerLoaded(PlayerFileData playerFile);

		/// <summary>Saves the player's file; a server-side character is the server's, so it is not written.</summary>
		public static void SavePlayer(PlayerFileData playerFile, bool skipMapSave = false)
		{
			bool handled = false;
			OnSavePlayer(playerFile, ref handled);
			if (!handled && !playerFile.ServerSideCharacter)
				InternalSavePlayerFile(playerFile);
		}

		/// <summary>Writes the player's file.</summary>
		internal static void InternalSavePlayerFile(PlayerFileData playerFile)
		{
			Player p = playerFile.Player;
			var form = new FileForm
			{
				Name = p.name, Difficulty = p.difficulty, Hair = p.hair, HairDye = p.hairDye, SkinVariant = p.skinVariant,
				VoiceVariant = p.voiceVariant, VoicePitchOffset = p.voicePitchOffset, StatLifeMax = p.statLifeMax, StatManaMax = p.statManaMax,
				Colors = p.LookColors.Select(c => c.PackedValue).ToArray(), Flags = p.Flags,
				Inventory = Write(p.inventory), Armor = Write(p.armor), Dye = Write(p.dye), MiscEquips = Write(p.miscEquips), MiscDyes = Write(p.miscDyes),
				Bank = Write(p.bank.item), Bank2 = Write(p.bank2.item), Bank3 = Write(p.bank3.item), Bank4 = Write(p.bank4.item),
			};
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(playerFile.Path)));
			File.WriteAllText(playerFile.Path, JsonConvert.SerializeObject(form));
			OnPlayerSaved(playerFile);
		}

		/// <summary>Reads a player file; a file that can't be read gives a player whose loadStatus is 1.</summary>
		public static PlayerFileData LoadPlayer(string playerPath, bool cloudSave)
		{
			var data = new PlayerFileData(playerPath, cloudSave);
			Player p = data.Player;
			try
			{
				FileForm form = JsonConvert.DeserializeObject<FileForm>(File.ReadAllText(playerPath));
				p.name = form.Name ?? "";
				p.difficulty = form.Difficulty;
				p.hair = form.Hair;
				p.hairDye = (byte)form.HairDye;
				p.skinVariant = form.SkinVariant;
				p.voiceVariant = form.VoiceVariant;
				p.voicePitchOffset = form.VoicePitchOffset;
				p.statLife = p.statLifeMax = p.statLifeMax2 = form.StatLifeMax;
				p.statMana = p.statManaMax = p.statManaMax2 = form.StatManaMax;
				if (form.Colors?.Length == 7)
					p.LookColors = form.Colors.Select(c => new Color { PackedValue = c }).ToArray();
				if (form.Flags?.Length == 11)
					p.Flags = form.Flags;
				Read(form.Inventory, p.inventory);
				Read(form.Armor, p.armor);
				Read(form.Dye, p.dye);
				Read(form.MiscEquips, p.miscEquips);
				Read(form.MiscDyes, p.miscDyes);
				Read(form.Bank, p.bank.item);
				Read(form.Bank2, p.bank2.item);
				Read(form.Bank3, p.bank3.item);
				Read(form.Bank4, p.bank4.item);
				data.Name = p.name;
				OnPlayerLoaded(data);
			}
			catch (Exception)
			{
				p.loadStatus = 1;
			}
			return data;
		}

		/// <summary>The entry of a player file for the player list; null where it can't be read.</summary>
		public static PlayerFileData GetFileData(string file, bool cloudSave)
		{
			PlayerFileData data = LoadPlayer(file, cloudSave);
			return data.Player.loadStatus == 0 ? data : null;
		}
	}
}
