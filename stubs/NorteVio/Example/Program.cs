// Stand-in for the client that loads the 002 modules: a short example that does its part and no
// more. It loads the three modules, enters a blank world on the game stand-in with a player who has
// an inventory (and a second player, "Friend"), then reads lines from standard input:
//   .command args        a chat command, handed to the modules (".help" shows their help)
//   @key KEYS            presses and releases keys joined with "+", e.g. LeftControl+V, LeftAlt+OemPlus
//   @mouse X Y           puts the cursor at screen X,Y
//   @pickup TYPE [STACK] the player picks up an item (the modules first, then the game's pickup)
//   @equip               one equipment update of the player, with the modules' hooks around it
//   @rightclick SLOT [KEYS]  right click on an inventory slot while KEYS are held
//   @show                prints the player's position, defense, inventory, trash, pickup texts
//                        and the game's spawn rate and max spawns
// Any other line is chat. Chat text shown to the player is printed to standard output.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.ID;
using Terraria.UI;

namespace Terraria_NorteVio.Example
{
	public static class Program
	{
		public static ModuleLoader Loader;

		public static void Main(string[] args)
		{
			Start();
			string line;
			while ((line = Console.ReadLine()) != null)
				Handle(line);
		}

		public static void Start()
		{
			Terraria.Main.SavePath = Environment.CurrentDirectory; // the blank world names its files here; nothing is written
			new Terraria.Main(); // fills the player and entity slots
			Terraria.Main.EnterBlankWorld();
			Player me = Terraria.Main.LocalPlayer;
			// The stand-in has no item table: tools are made unstackable here, and the Void Vault item
			// is given defense so its equipment effect shows.
			Give(me.inventory, 0, ItemID.IronPickaxe, 1, 1).favorited = true;
			Give(me.inventory, 1, ItemID.CopperShortsword, 1, 1);
			Give(me.inventory, 10, ItemID.Torch, 99);
			Give(me.inventory, 11, ItemID.Acorn, 30);
			Give(me.inventory, 12, ItemID.Lens, 5).favorited = true;
			for (int i = 13; i < 16; i++)
				Give(me.inventory, i, ItemID.IronPickaxe, 1, 1);
			Give(me.bank4.item, 0, ItemID.HermesBoots, 1, 1).defense = 4;
			Player friend = Terraria.Main.player[1];
			friend.active = true;
			friend.name = "Friend";
			friend.position = new Vector2(2400, 1200);
			Loader = new ModuleLoader();
			Loader.Load(Assembly.Load("TerrariaNorteVioModules"));
			FollowPlayer();
		}

		private static Item Give(Item[] inv, int slot, int type, int stack, int maxStack = Item.CommonMaxStack)
		{
			inv[slot].SetDefaults(type);
			inv[slot].stack = stack;
			inv[slot].maxStack = maxStack;
			return inv[slot];
		}

		public static void Handle(string line)
		{
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			Player me = Terraria.Main.LocalPlayer;
			if (line.StartsWith("."))
			{
				if (!Loader.Command(line))
					Terraria.Main.SendChatFromClient(line);
			}
			else if (words.Length > 0 && words[0].StartsWith("@"))
			{
				switch (words[0])
				{
					case "@key":
						Hold(words[1]);
						Loader.PollHotkeys();
						Hold(null);
						break;
					case "@mouse":
						Terraria.Main.mouseX = int.Parse(words[1]);
						Terraria.Main.mouseY = int.Parse(words[2]);
						break;
					case "@pickup":
						var pickup = new Item();
						pickup.SetDefaults(int.Parse(words[1]));
						if (words.Length > 2)
							pickup.stack = int.Parse(words[2]);
						var settings = new GetItemSettings();
						if (!Loader.GetItem(me, pickup, settings))
							me.GetItem(me.whoAmI, pickup, settings);
						break;
					case "@equip":
						me.ResetEffects();
						me.statDefense = 0; // the game counts defense anew each update
						Loader.UpdateEquips(me);
						break;
					case "@rightclick":
						Hold(words.Length > 2 ? words[2] : null);
						Terraria.Main.mouseRight = true;
						Loader.RightClick(me.inventory, ItemSlot.Context.InventoryItem, int.Parse(words[1]));
						Terraria.Main.mouseRight = false;
						Hold(null);
						break;
					case "@show":
						Console.WriteLine($"Player at ({me.position.X}, {me.position.Y}), defense {me.statDefense}, void vault {(me.IsVoidVaultEnabled ? "on" : "off")}");
						Console.WriteLine("Inventory: " + string.Join(", ", Enumerable.Range(0, 50).Where(i => !me.inventory[i].IsAir).Select(i => i + " " + Describe(me.inventory[i]))));
						Console.WriteLine($"Spawn rate {NpcField("defaultSpawnRate")}, max spawns {NpcField("defaultMaxSpawns")}");
						Console.WriteLine("Trash: " + (me.trashItem.IsAir ? "empty" : Describe(me.trashItem)));
						Console.WriteLine("Pickup texts: " + string.Join(", ", Terraria.Main.popupText.Where(t => t != null && t.active).Select(t => $"{t.stack} {t.name}{(t.context == PopupTextContext.ItemPickupToVoidContainer ? " (void)" : "")}")));
						break;
					default:
						Console.WriteLine("Unknown line: " + line);
						break;
				}
			}
			else if (line.Trim().Length > 0)
			{
				Terraria.Main.SendChatFromClient(line);
			}
			FollowPlayer();
		}

		/// <summary>The game's private spawn values, which the spawn-rate module sets.</summary>
		private static object NpcField(string name) => typeof(NPC).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

		private static string Describe(Item item) => $"{item.Name} x{item.stack}{(item.favorited ? " (favorite)" : "")}";

		/// <summary>The keys held from now on ("+"-joined names; null for none).</summary>
		private static void Hold(string keys)
		{
			Terraria.Main.oldKeyState = Terraria.Main.keyState;
			Terraria.Main.keyState = new KeyboardState(keys == null ? new Keys[0] : keys.Split('+').Select(k => (Keys)Enum.Parse(typeof(Keys), k)).ToArray());
		}

		/// <summary>The camera keeps the player at the middle of the screen, as the game's does.</summary>
		private static void FollowPlayer() => Terraria.Main.screenPosition = Terraria.Main.LocalPlayer.Center - new Vector2(Terraria.Main.screenWidth, Terraria.Main.screenHeight) / 2f;
	}
}
