// Stand-in for the game's ItemSlot: the inventory slot calls keep their entry points with plain
// state (hover item, cursor, sharing an item in chat); slots are not drawn.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria.GameContent;
using Terraria.UI.Chat;

namespace Terraria.UI
{
	public partial class ItemSlot
	{
		/// <summary>What a slot holds, which decides how it is drawn and clicked (distinct values).</summary>
		public static class Context
		{
			public const int InventoryItem = 0;
			public const int InventoryCoin = 1;
			public const int InventoryAmmo = 2;
			public const int ChestItem = 3;
			public const int BankItem = 4;
			public const int TrashItem = 6;
			public const int EquipArmor = 8;
			public const int EquipArmorVanity = 9;
			public const int EquipAccessory = 10;
			public const int EquipAccessoryVanity = 11;
			public const int EquipDye = 12;
			public const int HotbarItem = 13;
			public const int EquipGrapple = 16;
			public const int EquipMount = 17;
			public const int EquipMinecart = 18;
			public const int EquipPet = 19;
			public const int EquipLight = 20;
			public const int EquipMiscDye = 33;
		}

		/// <summary>Draws nothing but the item's name (for the draw trace).</summary>
		public static void Draw(SpriteBatch spriteBatch, Item[] inv, int context, int slot, Vector2 position, Color lightColor = default)
		{
			if (inv[slot] != null && !inv[slot].IsAir)
				DrawTrace.Text(inv[slot].Name + (inv[slot].stack > 1 ? " x" + inv[slot].stack : ""), position);
			OnDraw(spriteBatch, inv, context, slot, position);
		}

		/// <summary>A click swaps the slot's item with the one on the mouse, unless the client took it.</summary>
		public static void LeftClick(Item[] inv, int context = 0, int slot = 0)
		{
			if (!Main.mouseLeft || !Main.mouseLeftRelease)
				return;
			bool handled = false;
			OnLeftClick(inv, context, slot, ref handled);
			if (handled)
				return;
			Item held = Main.mouseItem;
			Main.mouseItem = inv[slot];
			inv[slot] = held;
			Main.mouseLeftRelease = false;
		}

		/// <summary>Hook: a slot was drawn at position.</summary>
		static partial void OnDraw(SpriteBatch spriteBatch, Item[] inv, int context, int slot, Vector2 position);

		/// <summary>Hook: a click on a slot; set handled to keep the game from taking the item.</summary>
		static partial void OnLeftClick(Item[] inv, int context, int slot, ref bool handled);

		/// <summary>Hook: the mouse is over a slot.</summary>
		static partial void OnMouseHover(Item[] inv, int context, int slot);

		/// <summary>Returns the scale the icon is drawn at.</summary>
		public static float DrawItemIcon(Item item, int context, SpriteBatch spriteBatch, Vector2 screenPositionForItemCenter, float scale, float sizeLimit, Color environmentColor) => scale;

		/// <summary>Shift over a filled slot while the chat is open offers it to the chat (cursor 2).</summary>
		public static void OverrideHoverFavoriteAndShift(Item[] inv, int context = 0, int slot = 0)
		{
			bool shift = Main.keyState.IsKeyDown(Keys.LeftShift) || Main.keyState.IsKeyDown(Keys.RightShift);
			if (shift && Main.drawingPlayerChat && inv[slot] != null && !inv[slot].IsAir)
				Main.cursorOverride = 2;
		}

		/// <summary>A click puts the item's tag into the chat line being typed.</summary>
		public static void LeftClickShareInChat(Item inv)
		{
			if (!Main.mouseLeft || !Main.mouseLeftRelease || inv == null || inv.IsAir)
				return;
			string tag = "[i" + (inv.stack > 1 ? "/s" + inv.stack : "") + ":" + inv.type + "]";
			if (ChatManager.AddChatText(FontAssets.MouseText.Value, tag, Vector2.One))
				Main.mouseLeftRelease = false;
		}

		/// <summary>The slot's item becomes the hovered item, shown by its name.</summary>
		public static void MouseHover(Item[] inv, int context = 0, int slot = 0)
		{
			if (inv[slot] == null || inv[slot].IsAir)
				return;
			Main.HoverItem = inv[slot];
			Main.hoverItemName = inv[slot].Name;
			OnMouseHover(inv, context, slot);
		}
	}
}
