/*
 * Static helpers that adjust, classify and describe items. They rewrite one item type's defaults
 * depending on whether the current map is PoW, map item IDs to armor slot indices, and pick a
 * skill category from an item's damage flags. They also choose between two messages when certain
 * item types are dropped, and derive an item's rarity from its crafting or chemistry level.
 * STWColorItemText turns a rarity set by setItemRarity into a tooltip colour that pulses with
 * Main.mouseTextColor.
 */
using System;
using Terraria;

namespace Terraria.STW
{
	internal class STWItem : Item
	{
		public static void STWReloadItemInContext(Item item)
		{
			// Only type 8 is rewritten; any other item passes through unchanged.
			if (item.type == 8)
			{
				// Placing a tile and shooting a projectile are chosen by the same isPoW flag, so
				// in a PoW map the item places tile 4 and shoots nothing (0); elsewhere it places
				// nothing (-1) and shoots 758.
				item.createTile = ((!Main.currentMap.isPoW) ? -1 : 4);
				item.useStyle = 1;
				item.name = "Torch";
				item.shootSpeed = 6f;
				item.shoot = ((!Main.currentMap.isPoW) ? 758 : 0);
				item.width = 12;
				item.height = 12;
				item.maxStack = 99;
				item.consumable = true;
				item.useSound = 1;
				item.useAnimation = 15;
				item.useTime = 15;
				item.noMelee = true;
				item.value = 10;
				item.holdStyle = 1;
			}
		}

		public static int getHeadID(int itemID)
		{
			// Array.IndexOf returns the first matching index, or -1 when the item ID is not in the
			// table. The two methods below work the same way.
			return Array.IndexOf<int>(Item.headType, itemID);
		}

		public static int getBodyID(int itemID)
		{
			return Array.IndexOf<int>(Item.bodyType, itemID);
		}

		public static int getLegsID(int itemID)
		{
			return Array.IndexOf<int>(Item.legType, itemID);
		}

		public static Skill getSkillType(Item item)
		{
			Skill result;
			// The flags are checked in order melee, magic, ranged, so an item with several flags
			// set gets the first match; an item with none falls back to Combat.
			if (item.melee)
			{
				result = Skill.Melee;
			}
			else if (item.magic)
			{
				result = Skill.Magic;
			}
			else if (item.ranged)
			{
				result = Skill.Range;
			}
			else
			{
				result = Skill.Combat;
			}
			return result;
		}

		public static int NewItemSTW(int X, int Y, int Width, int Height, int Type, int Stack = 1, bool noBroadcast = false, int pfix = 0, bool noGrabDelay = false, bool reverseLookup = false)
		{
			int result;
			// Only the Type argument is read. Types 31 and 53 print a message and return 0, and
			// every other type returns 1.
			if (Type == 31)
			{
				Main.NewText("The fragile Bottle breaks when you drop it.", 50, 255, 130, false);
				result = 0;
			}
			else if (Type == 53)
			{
				Main.NewText("The fragile Bottle holding the Cloud breaks when you drop it.", 50, 255, 130, false);
				result = 0;
			}
			else
			{
				result = 1;
			}
			return result;
		}

		public static bool STWPrefix(Item item, int pre)
		{
			return false;
		}

		public static string getItemName(int itemID)
		{
			// A temporary Item is built only so SetDefaults can fill in the name for this ID.
			Item item = new Item();
			item.SetDefaults(itemID, false);
			return item.name;
		}

		public static void setItemRarity(Item item)
		{
			int rarity = 0;
			// Crafting level takes precedence: chemistry level is consulted only when craftingLvl
			// is zero or negative.
			if (item.craftingLvl > 0)
			{
				// Only the listed levels map to a rarity; any other level, such as 2 or 45, leaves
				// rarity at 0. For example, craftingLvl 25 passes 30 to XP.itemRarity.
				switch (item.craftingLvl)
				{
				case 1:
					rarity = XP.itemRarity(5);
					break;
				case 8:
					rarity = XP.itemRarity(9);
					break;
				case 15:
					rarity = XP.itemRarity(12);
					break;
				case 20:
					rarity = XP.itemRarity(18);
					break;
				case 25:
					rarity = XP.itemRarity(30);
					break;
				case 30:
					rarity = XP.itemRarity(48);
					break;
				case 35:
					rarity = XP.itemRarity(78);
					break;
				case 40:
					rarity = XP.itemRarity(126);
					break;
				case 50:
					rarity = XP.itemRarity(204);
					break;
				case 60:
					rarity = XP.itemRarity(330);
					break;
				case 70:
					rarity = XP.itemRarity(432);
					break;
				case 75:
					rarity = XP.itemRarity(597);
					break;
				case 80:
					rarity = XP.itemRarity(813);
					break;
				case 85:
					rarity = XP.itemRarity(1112);
					break;
				case 90:
					rarity = XP.itemRarity(1518);
					break;
				}
			}
			else if (item.chemistryLvl > 0)
			{
				switch (item.chemistryLvl)
				{
				case 1:
					rarity = XP.itemRarity(5);
					break;
				case 25:
					rarity = XP.itemRarity(30);
					break;
				case 50:
					rarity = XP.itemRarity(204);
					break;
				case 75:
					rarity = XP.itemRarity(597);
					break;
				}
			}
			if (item.questItemSTW)
			{
				rarity = -11;
			}
			// This check runs after the questItemSTW check, so an item with both flags ends up at
			// -12.
			if (item.questItem)
			{
				rarity = -12;
			}
			item.rare = rarity;
		}

		public static Microsoft.Xna.Framework.Color STWColorItemText(int rare)
		{
			// percent scales each base channel by the current mouse text brightness. With
			// mouseTextColor 200, percent is about 0.784, so rare 1 gives red 250 × 0.784 ≈ 196,
			// green 196 and blue 0, with alpha 200.
			float percent = (float)Main.mouseTextColor / 255f;
			// This grey is the result for any value no branch matches, for example 0, -12 or other
			// negatives.
			Microsoft.Xna.Framework.Color color = new Microsoft.Xna.Framework.Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor);
			// The tests are separate ifs, but each tests a different value or range, so at most
			// one of them changes the colour.
			if (rare == -11)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(255f * percent)), (int)((byte)(175f * percent)), (int)((byte)(0f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == -10)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(65f * percent)), (int)((byte)(255f * percent)), (int)((byte)(110f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == -1)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(130f * percent)), (int)((byte)(130f * percent)), (int)((byte)(130f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 1)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(250f * percent)), (int)((byte)(250f * percent)), (int)((byte)(0f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 2)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(200f * percent)), (int)((byte)(250f * percent)), (int)((byte)(0f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 3)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(150f * percent)), (int)((byte)(250f * percent)), (int)((byte)(0f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 4)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(0f * percent)), (int)((byte)(250f * percent)), (int)((byte)(0f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 5)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(0f * percent)), (int)((byte)(250f * percent)), (int)((byte)(150f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 6)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(0f * percent)), (int)((byte)(250f * percent)), (int)((byte)(250f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 7)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(0f * percent)), (int)((byte)(125f * percent)), (int)((byte)(250f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 8)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(0f * percent)), (int)((byte)(0f * percent)), (int)((byte)(250f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 9)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(150f * percent)), (int)((byte)(0f * percent)), (int)((byte)(250f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 10)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(200f * percent)), (int)((byte)(0f * percent)), (int)((byte)(250f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 11)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(250f * percent)), (int)((byte)(0f * percent)), (int)((byte)(250f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 12)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(250f * percent)), (int)((byte)(0f * percent)), (int)((byte)(150f * percent)), (int)Main.mouseTextColor);
			}
			if (rare == 13)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(250f * percent)), (int)((byte)(0f * percent)), (int)((byte)(0f * percent)), (int)Main.mouseTextColor);
			}
			// Every rarity above 13 shares this single colour.
			if (rare > 13)
			{
				color = new Microsoft.Xna.Framework.Color((int)((byte)(186f * percent)), (int)((byte)(218f * percent)), (int)((byte)(85f * percent)), (int)Main.mouseTextColor);
			}
			return color;
		}
	}
}
