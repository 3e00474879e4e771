/*
 * Static helpers that switch the in-game interface to the quest menu and back. Open clears other
 * windows and installs Main.questMenu, and Close drops the state and restores the inventory. Draw
 * runs each frame and keeps the menu only while on the title menu or while the player is alive or
 * a ghost, drawing the bars and the cursor over it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.UI;

namespace Terraria.STW.UI
{
	public class QuestUI
	{
		public static void Open()
		{
			// Chat, inventory, chest editing and NPC dialogue are shut first, so only the quest
			// window is open when its state is installed.
			Main.player[Main.myPlayer].questChatOpen = false;
			Main.playerInventory = false;
			Main.editChest = false;
			Main.npcChatText = "";
			Main.questWindow = true;
			Main.InGameUI.SetState(Main.questMenu);
		}

		public static void OpenAndGoto(Quest quest)
		{
			// Open runs first so the menu is the active state before it is scrolled to the quest.
			QuestUI.Open();
			Main.questMenu.GotoQuest(quest);
		}

		public static void Close()
		{
			Main.questWindow = false;
			Main.PlaySound(11, -1, -1, 1);
			// The inventory is reopened only in game, never on the title menu.
			if (!Main.gameMenu)
			{
				Main.playerInventory = true;
			}
			Main.InGameUI.SetState(null);
		}

		public static void Draw(SpriteBatch spriteBatch, GameTime gameTime)
		{
			// Draws when on the title menu, or when the player is alive or a ghost; a dead player
			// who is not a ghost falls to the else branch.
			if (Main.gameMenu || !Main.player[Main.myPlayer].dead || Main.player[Main.myPlayer].ghost)
			{
				if (!Main.gameMenu)
				{
					Main.mouseText = false;
					Main.instance.GUIBarsDraw();
					if (!Main.questWindow)
					{
						// If the window flag was cleared elsewhere, the UI state is dropped here
						// as well.
						Main.InGameUI.SetState(null);
					}
					Main.instance.DrawMouseOver();
					Vector2 cursorOffset = Main.DrawThickCursor(false);
					// This is a shadow pass: the cursor at 20% colour and 50% alpha, 1.1x scale
					// and offset one pixel, drawn under the real cursor on the next line.
					spriteBatch.Draw(Main.cursorTextures[0], new Vector2((float)Main.mouseX, (float)Main.mouseY) + cursorOffset + Vector2.One, null, new Color((int)(Main.cursorColor.R * 0.2f), (int)(Main.cursorColor.G * 0.2f), (int)(Main.cursorColor.B * 0.2f), (int)(Main.cursorColor.A * 0.5f)), 0f, default(Vector2), Main.cursorScale * 1.1f, SpriteEffects.None, 0f);
					spriteBatch.Draw(Main.cursorTextures[0], new Vector2((float)Main.mouseX, (float)Main.mouseY) + cursorOffset, null, Main.cursorColor, 0f, default(Vector2), Main.cursorScale, SpriteEffects.None, 0f);
				}
			}
			else
			{
				QuestUI.Close();
				// Close has just set playerInventory to true in game, so it is turned back off for
				// the dead player.
				Main.playerInventory = false;
			}
		}

		public static void MouseOver()
		{
			// Sets the mouse-text flag while the cursor rests on a menu element; Draw resets it to
			// false each frame.
			if (Main.questWindow && Main.InGameUI.IsElementUnderMouse())
			{
				Main.mouseText = true;
			}
		}
	}
}
