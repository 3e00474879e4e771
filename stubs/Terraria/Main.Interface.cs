// Stand-in for the game's Main: the interface calls. Nothing is drawn and no texture is loaded;
// the hover text is written to the draw trace at the mouse, as the game draws it there.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria.Enums;

namespace Terraria
{
	public partial class Main
	{
		public void LoadItem(int i) { }

		public void LoadNPC(int i) { }

		public void LoadProjectile(int i) { }

		public void LoadTiles(int i) { }

		public void DrawProjDirect(Projectile proj, object extra = null) { }

		public void MouseText(string cursorText, int rare = 0, byte diff = 0, int hackedMouseX = -1, int hackedMouseY = -1, int hackedScreenWidth = -1, int hackedScreenHeight = -1, int pushWidthX = 0)
		{
			if (!string.IsNullOrEmpty(cursorText))
				DrawTrace.Text(cursorText, new Vector2(hackedMouseX >= 0 ? hackedMouseX : mouseX, hackedMouseY >= 0 ? hackedMouseY : mouseY) + new Vector2(16f));
		}

		public void MouseTextHackZoom(string text, string buffTooltip = null) => MouseText(buffTooltip == null ? text : text + "\n" + buffTooltip);

		public void MouseTextHackZoom(string text, int itemRarity, byte diff = 0, string buffTooltip = null) => MouseTextHackZoom(text, buffTooltip);

		public static Color MouseText_DrawItemTooltip_GetItemNameColor(int rare, byte diff) => new Color(255, 255, 255);

		/// <summary>The game fills the tooltip lines from its item table, which is not rebuilt: no line is added.</summary>
		public static void MouseText_DrawItemTooltip_GetLinesInfo(Item item, ref int yoyoLogo, float oldKB, ref int numLines, string[] toolTipLine, Color[] lineColors) { }

		/// <summary>The hovered item's tooltip lines, after the game's own (line 0 is its name).</summary>
		static partial void OnItemTooltipLines(Item item, string[] lines, Color[] colors, ref int count);

		/// <summary>The text at the mouse over an NPC, a dropped item, or a block with nothing else over it.</summary>
		static partial void OnNPCMouseText(NPC npc, ref string text);

		static partial void OnItemMouseText(WorldItem item, ref string text);

		static partial void OnTileMouseText(Tile tile, ref string text);

		/// <summary>The mouse-over, last in a world's draw: the hovered inventory item's tooltip, else the NPC,
		/// dropped item or block under the cursor; the hovered item is let go for the next frame.</summary>
		private void DrawMouseOver()
		{
			string text = "";
			Point mouse = MouseWorld.ToPoint();
			if (!HoverItem.IsAir)
			{
				var lines = new string[30];
				var colors = new Color[30];
				int count = 1, yoyoLogo = -1;
				lines[0] = hoverItemName;
				MouseText_DrawItemTooltip_GetLinesInfo(HoverItem, ref yoyoLogo, HoverItem.knockBack, ref count, lines, colors);
				OnItemTooltipLines(HoverItem, lines, colors, ref count);
				text = string.Join("\n", lines, 0, count);
			}
			else if (!LocalPlayer.mouseInterface)
			{
				NPC over = Array.Find(npc, n => n != null && n.active && n.Hitbox.Contains(mouse));
				WorldItem dropped = Array.Find(item, i => i != null && i.active && i.Hitbox.Contains(mouse));
				if (over != null)
				{
					text = over.FullName;
					OnNPCMouseText(over, ref text);
				}
				else if (dropped != null)
				{
					text = dropped.AffixName();
					OnItemMouseText(dropped, ref text);
				}
				else if (WorldGen.InWorld(mouse.X >> 4, mouse.Y >> 4))
					OnTileMouseText(Framing.GetTileSafely(mouse.X >> 4, mouse.Y >> 4), ref text);
			}
			MouseText(text);
			HoverItem = new Item();
			hoverItemName = "";
		}

		public static string GetBuffTooltip(Player player, int buffType) => "";

		/// <summary>Shows an item's tooltip at the mouse, for an item made for it.</summary>
		public static Item DisplayAndGetFakeItem(ItemRarityColor itemRarityColor)
		{
			HoverItem = new Item { rare = (int)itemRarityColor };
			return HoverItem;
		}

		public static void CloseNPCChatOrSign(bool playSound = false)
		{
			LocalPlayer.talkNPC = -1;
			LocalPlayer.sign = -1;
			editSign = false;
			npcChatText = "";
		}
	}
}
