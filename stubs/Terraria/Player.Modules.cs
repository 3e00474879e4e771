// Stand-in for the game's Player members that the 002 modules and their loading client call: the
// pickup into the inventory, one item's equipment effect and the Void Vault switch, as plain state.
namespace Terraria
{
	public partial class Player
	{
		/// <summary>Whether pickups may go into the Void Vault (bank4) this update.</summary>
		public bool IsVoidVaultEnabled { get; set; }

		/// <summary>Applies what an equipped item gives; the stand-in's items give only their defense.</summary>
		public void ApplyEquipmentEffect(Item currentItem)
		{
			if (!currentItem.IsAir)
				statDefense += currentItem.defense;
		}

		/// <summary>Puts a picked-up item into the main inventory (slots 0 to 49): first onto stacks of
		/// the same item, then into the first empty slot. Returns what did not fit (air if all did).</summary>
		public Item GetItem(int plr, Item newItem, GetItemSettings settings)
		{
			for (int i = 0; i < 50 && newItem.stack > 0; i++)
			{
				Item slot = inventory[i];
				if (slot.IsAir || !slot.IsTheSameAs(newItem))
					continue;
				int move = System.Math.Min(slot.maxStack - slot.stack, newItem.stack);
				if (move <= 0)
					continue;
				slot.stack += move;
				newItem.stack -= move;
			}
			for (int i = 0; i < 50 && newItem.stack > 0; i++)
			{
				if (!inventory[i].IsAir)
					continue;
				inventory[i] = newItem.Clone();
				newItem.TurnToAir();
			}
			if (newItem.stack <= 0)
				newItem.TurnToAir();
			return newItem;
		}
	}
}
