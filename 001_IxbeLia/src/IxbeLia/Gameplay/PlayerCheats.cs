using IxbeLia.Core;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
	/// <summary>
	/// The Player section's cheats (god mode, infinite mana and ammo, dodging every hit) kept up
	/// every update, and the menus you open anywhere (storages, reforge, the Journey menu).
	/// </summary>
	public static class PlayerCheats
	{
		[Setting("GodMode", Remembered = true)] public static bool GodMode;
		[Setting("InfiniteMana", Remembered = true)] public static bool InfiniteMana;
		[Setting("InfiniteAmmo", Remembered = true)] public static bool InfiniteAmmo;
		[Setting("AlwaysDodge", Remembered = true)] public static bool AlwaysDodge;

		/// <summary>The dash you always have (0 none); 4 is no dash of the game's and reads as none.</summary>
		[Setting("ForceDashType", Remembered = true)] public static int ForceDashType;

		/// <summary>The Journey menu may open outside Journey mode; deprecated items then show a tag in the inventory.</summary>
		[Setting("JourneyMenu", Remembered = true)] public static bool JourneyMenu;

		private static readonly int[] _ammoStacks = new int[58];
		private static readonly int[] _ammoTypes = new int[58];

		/// <summary>The value of the panel's Player rows; null for the rows of other pages.</summary>
		public static string PlayerCheatValue(string name)
		{
			switch (name)
			{
				case "Force Dash":
					switch (ForceDashType)
					{
						case 1: return "Master Ninja Gear";
						case 2: return "Shield of Cthulhu";
						case 3: return "Solar Flare Armor";
						case 5: return "Crystal Assassin Armor";
						default: return "None";
					}
				default:
					return null;
			}
		}

		/// <summary>Each update in a world: keeps up the cheats that are on.</summary>
		public static void Update()
		{
			Player me = Main.LocalPlayer;
			if (Main.gameMenu || me == null || !me.active)
				return;
			if (GodMode && !me.dead)
			{
				me.statLife = me.statLifeMax2;
				me.immune = true;
				if (me.immuneTime < 2) me.immuneTime = 2;
			}
			if (AlwaysDodge && !me.dead)
			{
				me.immune = true;
				if (me.immuneTime < 2) me.immuneTime = 2;
			}
			if (InfiniteMana)
				me.statMana = me.statManaMax2;
			for (int i = 0; i < _ammoStacks.Length; i++)
			{
				Item item = me.inventory[i];
				// Ammo that went down since the last update (and is still the same ammo) is put back.
				if (InfiniteAmmo && item.ammo > 0 && item.type == _ammoTypes[i] && item.stack < _ammoStacks[i])
					item.stack = _ammoStacks[i];
				else if (InfiniteAmmo && item.IsAir && _ammoTypes[i] > 0 && _ammoStacks[i] > 0)
				{
					item.SetDefaults(_ammoTypes[i]);
					item.stack = _ammoStacks[i];
				}
				_ammoTypes[i] = item.IsAir || item.ammo <= 0 ? 0 : item.type;
				_ammoStacks[i] = _ammoTypes[i] == 0 ? 0 : item.stack;
			}
		}

		private static void Toggle(ref bool cheat, string name)
		{
			cheat = !cheat;
			ClientSettings.Save();
			ClientChat.Info(name + (cheat ? " on." : " off."));
		}

		internal static void GodModeCommand(CommandContext command) => Toggle(ref GodMode, "God mode");

		internal static void InfiniteManaCommand(CommandContext command) => Toggle(ref InfiniteMana, "Infinite mana");

		internal static void InfiniteAmmoCommand(CommandContext command) => Toggle(ref InfiniteAmmo, "Infinite ammo");

		internal static void DodgeCommand(CommandContext command) => Toggle(ref AlwaysDodge, "Dodging every hit");

		internal static void JourneyCommand(CommandContext command) => Toggle(ref JourneyMenu, "Journey menu outside Journey mode");

		/// <summary>Opens one of your storages where you stand: -2 Piggy Bank, -3 Safe, -4 Defender's Forge, -5 Void Vault.</summary>
		private static void OpenStorage(int chest, string name)
		{
			if (Main.gameMenu)
			{
				ClientChat.Error("Enter a world first.");
				return;
			}
			Player me = Main.LocalPlayer;
			me.chest = me.chest == chest ? -1 : chest;
			Main.playerInventory = me.chest != -1 || Main.playerInventory;
			SoundEngine.PlaySound(me.chest == chest ? SoundID.MenuOpen : SoundID.MenuClose);
			ClientChat.Info(me.chest == chest ? name + " opened." : name + " closed.");
		}

		internal static void PiggyBankCommand(CommandContext command) => OpenStorage(-2, "Piggy Bank");

		internal static void SafeCommand(CommandContext command) => OpenStorage(-3, "Safe");

		internal static void ForgeCommand(CommandContext command) => OpenStorage(-4, "Defender's Forge");

		internal static void VoidVaultCommand(CommandContext command) => OpenStorage(-5, "Void Vault");

		internal static void ReforgeCommand(CommandContext command)
		{
			if (Main.gameMenu)
			{
				ClientChat.Error("Enter a world first.");
				return;
			}
			Main.InReforgeMenu = !Main.InReforgeMenu;
			Main.playerInventory |= Main.InReforgeMenu;
			SoundEngine.PlaySound(Main.InReforgeMenu ? SoundID.MenuOpen : SoundID.MenuClose);
			ClientChat.Info(Main.InReforgeMenu ? "Reforge menu opened." : "Reforge menu closed.");
		}
	}
}
