// Stand-in for the game's inventory screen: the Inventory key opens it; its 50 slots sit where the
// game puts them and take hover and clicks through ItemSlot (where the client hooks in). Slots are
// not drawn; ItemSlot.Draw traces each item's name.
using Microsoft.Xna.Framework;
using Terraria.GameInput;
using Terraria.UI;

namespace Terraria
{
	public partial class Main
	{
		/// <summary>Every update in a world: the Inventory trigger opens or closes the inventory.</summary>
		private static void UpdateInventoryKey()
		{
			if (!gameMenu && !drawingPlayerChat && PlayerInput.Triggers.JustPressed.KeyStatusHandler("Inventory"))
				playerInventory = !playerInventory;
		}

		/// <summary>The open inventory's slots, in the game's layout: ten a row from (20, 20).</summary>
		private static void DrawInventory()
		{
			cursorOverride = -1;
			if (!playerInventory)
				return;
			Item[] inv = LocalPlayer.inventory;
			int size = (int)(52 * inventoryScale);
			for (int slot = 0; slot < 50; slot++)
			{
				var position = new Vector2(20 + slot % 10 * 56 * inventoryScale, 20 + slot / 10 * 56 * inventoryScale);
				if (new Rectangle((int)position.X, (int)position.Y, size, size).Contains(mouseX, mouseY))
				{
					LocalPlayer.mouseInterface = true;
					ItemSlot.OverrideHoverFavoriteAndShift(inv, ItemSlot.Context.InventoryItem, slot);
					ItemSlot.LeftClick(inv, ItemSlot.Context.InventoryItem, slot);
					ItemSlot.MouseHover(inv, ItemSlot.Context.InventoryItem, slot);
				}
				ItemSlot.Draw(spriteBatch, inv, ItemSlot.Context.InventoryItem, slot, position);
			}
		}
	}
}
