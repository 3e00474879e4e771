using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
	/// <summary>The parts of a character that can be worn from another one.</summary>
	[Flags]
	public enum WearParts
	{
		/// <summary>Hair, skin, voice and colors.</summary>
		Look = 1,
		/// <summary>The inventory with its coins and ammo (not the item on the cursor).</summary>
		Inventory = 2,
		/// <summary>Armor, accessories, vanity, dyes, equipment slots and the loadouts.</summary>
		Equipment = 4,
		/// <summary>Max life and mana and the permanent upgrades.</summary>
		Stats = 8,
		All = Look | Inventory | Equipment | Stats,
	}

	/// <summary>
	/// Wearing other characters: your own is kept aside on the first wear and comes back with
	/// <see cref="Restore"/>. Your name never changes.
	/// </summary>
	public static partial class CharacterPresets
	{
		/// <summary>The game's packet of a player's name, looks and difficulty.</summary>
		private const int PlayerInfoMessage = 4;

		/// <summary>Your own character as it was before the first wear; null while you wear it.</summary>
		private static Player _own;

		/// <summary>You are wearing someone else's character (or part of it).</summary>
		public static bool Wearing => _own != null;

		/// <summary>Whose character you wear.</summary>
		public static string WornName { get; private set; }

		/// <summary>Wears the <paramref name="parts"/> of <paramref name="source"/>; your own character is kept to give back.</summary>
		public static void Wear(Player source, WearParts parts, string name)
		{
			if (source == null || (parts & WearParts.All) == 0)
				return;
			if (_own == null)
			{
				_own = new Player();
				Copy(Main.LocalPlayer, _own, WearParts.All);
			}
			ApplyToMe(source, parts, true);
			WornName = string.IsNullOrEmpty(name) ? source.name : name;
			ClientChat.Info("You are wearing the " + Describe(parts) + " of " + WornName + ". " + ChatCommands.CommandSpecifier + "wear restore gives you yours back.");
		}

		/// <summary>Puts your own character back: the one kept at the first wear, or (<paramref name="fromDisk"/>) the one in your character file.</summary>
		public static void Restore(bool fromDisk)
		{
			Player own = _own;
			if (fromDisk)
			{
				string path = Main.ActivePlayerFileData?.Path;
				own = path != null && File.Exists(path) ? LoadFile(path, out string error) : null;
				if (own == null)
				{
					ClientChat.Error("Your character file could not be read.");
					return;
				}
			}
			if (own == null)
				return;
			ApplyToMe(own, WearParts.All, true);
			_own = null;
			WornName = null;
			ClientChat.Info("Your own character is back.");
		}

		/// <summary>Makes the <paramref name="parts"/> of your character those of <paramref name="source"/>; <paramref name="sync"/> tells the server.</summary>
		public static void ApplyToMe(Player source, WearParts parts, bool sync)
		{
			Player me = Main.LocalPlayer;
			Copy(source, me, parts);
			if (!sync || Main.netMode != NetmodeID.MultiplayerClient)
				return;
			int who = Main.myPlayer;
			if ((parts & WearParts.Look) != 0)
				NetMessage.SendData(PlayerInfoMessage, -1, -1, null, who);
			if ((parts & WearParts.Inventory) != 0)
				for (int i = 0; i < PlayerItemSlotID.InventoryMouseItem; i++)
					NetMessage.SendData(MessageID.SyncEquipment, -1, -1, null, who, PlayerItemSlotID.Inventory0 + i);
			if ((parts & WearParts.Equipment) != 0)
				for (int slot = PlayerItemSlotID.Armor0; slot < PlayerItemSlotID.Bank1_0; slot++)
					NetMessage.SendData(MessageID.SyncEquipment, -1, -1, null, who, slot);
			if ((parts & WearParts.Stats) != 0)
			{
				NetMessage.SendData(MessageID.PlayerLifeMana, -1, -1, null, who);
				NetMessage.SendData(MessageID.PlayerMana, -1, -1, null, who);
			}
		}

		/// <summary>What the parts are, in words: "look and inventory", or "everything".</summary>
		public static string Describe(WearParts parts)
		{
			if ((parts & WearParts.All) == WearParts.All)
				return "everything";
			var words = new List<string>();
			if ((parts & WearParts.Look) != 0) words.Add("look");
			if ((parts & WearParts.Inventory) != 0) words.Add("inventory");
			if ((parts & WearParts.Equipment) != 0) words.Add("equipment");
			if ((parts & WearParts.Stats) != 0) words.Add("life & mana");
			if (words.Count == 0)
				return "nothing";
			return words.Count == 1 ? words[0] : string.Join(", ", words.Take(words.Count - 1)) + " and " + words[words.Count - 1];
		}

		/// <summary>Writes <paramref name="player"/> to a character file at <paramref name="path"/>; false (and a chat line) when it fails.</summary>
		public static bool WriteFile(Player player, string path)
		{
			try
			{
				Player.SavePlayer(new Terraria.IO.PlayerFileData(path, false) { Name = player.name, Player = player });
				return true;
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				ClientChat.Error("Could not write " + Path.GetFileName(path) + ": " + ex.Message);
				return false;
			}
		}

		/// <summary>Saves a copy of <paramref name="player"/> to the Players folder under a file name no character has yet.</summary>
		public static void SaveCopy(Player player)
		{
			if (player == null)
				return;
			Player copy = new Player { name = player.name, difficulty = player.difficulty };
			Copy(player, copy, WearParts.All);
			string baseName = string.IsNullOrWhiteSpace(player.name) ? "Character" : player.name;
			foreach (char bad in Path.GetInvalidFileNameChars())
				baseName = baseName.Replace(bad, '_');
			Directory.CreateDirectory(Main.PlayerPath);
			string path = Path.Combine(Main.PlayerPath, baseName + " (copy).plr");
			for (int n = 2; File.Exists(path); n++)
				path = Path.Combine(Main.PlayerPath, baseName + " (copy " + n + ").plr");
			if (WriteFile(copy, path))
				ClientChat.Info("Saved a copy of " + player.name + " as " + Path.GetFileName(path) + ".");
		}

		/// <summary>The look of <paramref name="from"/> on <paramref name="to"/>: hair, skin, voice and colors.</summary>
		internal static void CopyLook(Player from, Player to)
		{
			to.Male = from.Male;
			to.hair = from.hair;
			to.hairDye = from.hairDye;
			to.hairDyeColor = from.hairDyeColor;
			to.hairDyeVar = from.hairDyeVar;
			to.skinVariant = from.skinVariant;
			to.voiceVariant = from.voiceVariant;
			to.voicePitchOffset = from.voicePitchOffset;
			to.hairColor = from.hairColor;
			to.skinColor = from.skinColor;
			to.eyeColor = from.eyeColor;
			to.shirtColor = from.shirtColor;
			to.underShirtColor = from.underShirtColor;
			to.pantsColor = from.pantsColor;
			to.shoeColor = from.shoeColor;
		}

		/// <summary>Copies the parts, items as copies of their own, so the two players share nothing.</summary>
		private static void Copy(Player from, Player to, WearParts parts)
		{
			if ((parts & WearParts.Look) != 0)
				CopyLook(from, to);
			if ((parts & WearParts.Inventory) != 0)
				for (int i = 0; i < PlayerItemSlotID.InventoryMouseItem && i < from.inventory.Length; i++)
					to.inventory[i] = from.inventory[i].Clone();
			if ((parts & WearParts.Equipment) != 0)
			{
				to.armor = Items(from.armor);
				to.dye = Items(from.dye);
				to.miscEquips = Items(from.miscEquips);
				to.miscDyes = Items(from.miscDyes);
				to.hideVisibleAccessory = (bool[])from.hideVisibleAccessory.Clone();
				to.hideMisc = from.hideMisc;
				to.Loadouts = from.Loadouts.Select(l => new EquipmentLoadout { Armor = Items(l.Armor), Dye = Items(l.Dye), Hide = (bool[])l.Hide.Clone() }).ToArray();
				to.CurrentLoadoutIndex = from.CurrentLoadoutIndex;
			}
			if ((parts & WearParts.Stats) != 0)
			{
				to.statLifeMax = from.statLifeMax;
				to.statManaMax = from.statManaMax;
				to.statLife = to.statLifeMax2 = from.statLifeMax;
				to.statMana = to.statManaMax2 = from.statManaMax;
				to.extraAccessory = from.extraAccessory;
				to.ateArtisanBread = from.ateArtisanBread;
				to.usedAegisCrystal = from.usedAegisCrystal;
				to.usedAegisFruit = from.usedAegisFruit;
				to.usedArcaneCrystal = from.usedArcaneCrystal;
				to.usedGalaxyPearl = from.usedGalaxyPearl;
				to.usedGummyWorm = from.usedGummyWorm;
				to.usedAmbrosia = from.usedAmbrosia;
				to.unlockedBiomeTorches = from.unlockedBiomeTorches;
				to.unlockedSuperCart = from.unlockedSuperCart;
				to.enabledSuperCart = from.enabledSuperCart;
			}
		}

		private static Item[] Items(Item[] items) => items.Select(i => i.Clone()).ToArray();
	}
}
