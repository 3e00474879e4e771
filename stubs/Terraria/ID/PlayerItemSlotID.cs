// Stand-in for the game's PlayerItemSlotID: one number for every item slot of a player, as the
// server syncs them, and a reference that reads and writes the slot a number names.
namespace Terraria.ID
{
	public partial class PlayerItemSlotID
	{
		public const int Inventory0 = 0;
		public const int InventoryMouseItem = 58;
		public const int Armor0 = 59;
		public const int Dye0 = 79;
		public const int Misc0 = 89;
		public const int MiscDye0 = 94;
		public const int Bank1_0 = 99;
		public const int Bank2_0 = 139;
		public const int TrashItem = 179;
		public const int Bank3_0 = 180;
		public const int Bank4_0 = 220;
		public const int Loadout1_Armor_0 = 260;
		public const int Loadout1_Dye_0 = 280;
		public const int Loadout2_Armor_0 = 290;
		public const int Loadout2_Dye_0 = 310;
		public const int Loadout3_Armor_0 = 320;
		public const int Loadout3_Dye_0 = 340;
		public const int Count = 350;

		private static readonly int[] Starts = { Inventory0, Armor0, Dye0, Misc0, MiscDye0, Bank1_0, Bank2_0, TrashItem, Bank3_0, Bank4_0,
			Loadout1_Armor_0, Loadout1_Dye_0, Loadout2_Armor_0, Loadout2_Dye_0, Loadout3_Armor_0, Loadout3_Dye_0, Count };

		public struct SlotReference
		{
			public readonly Player Player;
			public readonly int SlotId;

			public SlotReference(Player player, int slot)
			{
				Player = player;
				SlotId = slot;
			}

			public Item Item
			{
				get { Item[] items = Resolve(out int index); return items == null ? Player.trashItem : items[index]; }
				set { Item[] items = Resolve(out int index); if (items == null) Player.trashItem = value; else items[index] = value; }
			}

			// The array that holds the slot and the slot's index in it; null for the trash slot. A
			// number outside 0 to Count - 1 throws.
			private Item[] Resolve(out int index)
			{
				int part = 0;
				while (SlotId >= Starts[part + 1])
					part++;
				index = SlotId - Starts[part];
				switch (part)
				{
					case 0: return Player.inventory;
					case 1: return Player.armor;
					case 2: return Player.dye;
					case 3: return Player.miscEquips;
					case 4: return Player.miscDyes;
					case 5: return Player.bank.item;
					case 6: return Player.bank2.item;
					case 7: return null;
					case 8: return Player.bank3.item;
					case 9: return Player.bank4.item;
					default: return part % 2 == 0 ? Player.Loadouts[(part - 10) / 2].Armor : Player.Loadouts[(part - 10) / 2].Dye;
				}
			}
		}
	}
}
