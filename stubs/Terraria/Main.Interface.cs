// Stand-in for the game's Main: the interface calls. Nothing is drawn and no texture is loaded;
// the hover text is written to the draw trace at the mouse, as the game draws it there.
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
