/*
 * Rewrites an existing Item's fields in place according to its type, adding a custom progression
 * on top of its defaults: craftingLvl, requiredLvl, chemistryLvl, skillType, weaponType and
 * questItemSTW. A single static method does all the work. It first applies tooltip and stack rules
 * that cover every item, then goes through guards on item category (pick, axe, damage with melee,
 * ranged or magic, armour slot, buff, healing, bait), and inside each guard matches item.type
 * against fixed IDs. Values written early feed later steps: the weaponType chosen in the weapon
 * section selects the timing and knockback branch, and the torch block at the end overwrites
 * fields set earlier. Nothing is returned, so callers see the result only through the changed
 * item.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;
using Terraria.STW;
using Terraria.STWID;

namespace Terraria.STW
{
	/// <summary>
	/// Derives from Item but keeps no state of its own. Its one member is static and acts on the
	/// Item passed to it, never on an instance of this class.
	/// </summary>
	class STWItem : Item
	{
		/// <summary>
		/// Changes item in place and returns nothing. The blocks run top to bottom, and most are
		/// plain ifs rather than else-if chains, so one item can be changed by several sections; a
		/// torch, for example, is set by the early crafting chain and again by the final torch
		/// block. A type listed nowhere gets only the tooltip and stack rules. item must not be
		/// null, since the first statement dereferences it.
		/// </summary>
		public static void STWUpdateItem(Item item)
		{
			// The lookup runs twice, once to test and once to assign. The override is applied only
			// when the lookup returns non-null, so a type without an entry keeps the toolTip it
			// already has.
			if (STWLang.itemToolTip(item.type) != null)
			{
				item.toolTip = STWLang.itemToolTip(item.type);
			}
			// Heart and Star are reset through SetDefaults with type 0. Every later check reads
			// item.type after this call, so these items are matched on whatever type SetDefaults
			// leaves, not as Heart or Star.
			if (item.type == ItemID.Heart || item.type == ItemID.Star)
            {
				item.SetDefaults(0, false);
            }
			// Only a cap of exactly 999 is replaced with Item.gold; a maxStack of 99 or 1 stays as
			// it is. The torch block at the end sets maxStack to 99 afterwards, so a torch never
			// keeps the value assigned here.
			if (item.maxStack == 999)
			{
				item.maxStack = Item.gold;
			}
			// This is the only statement in the method that writes buffTime. It runs before, and
			// separately from, the buffType guard further down, so it applies whatever buffType
			// this item has.
			if (item.type == 2425)
			{
				item.craftingLvl = 1;
				item.buffTime = 18000;
			}
			// The wooden arrow, the torch and type 2289 form one else-if chain, so an item matches
			// at most one of them. All three get crafting level 1 and rare -1.
			if (item.type == ItemID.WoodenArrow)
			{
				item.craftingLvl = 1;
				// The arrow's damage is fixed at 2 outside the damage > 0 guard, so it applies
				// even if the default were 0. With damage now above zero, the arrow also enters
				// the weapon section later, but nothing there matches its type.
				item.damage = 2;
				item.rare = -1;
				// Arrow has no branch in the weaponType timing chain below, so this assignment
				// leaves the arrow's useTime and knockBack unchanged.
				item.weaponType = WeaponType.Arrow;
			}
			else if (item.type == ItemID.Torch)
			{
				// The torch is changed again by the final torch block. That block does not write
				// craftingLvl or rare, so the values set here survive.
				item.craftingLvl = 1;
				item.rare = -1;
			}
			else if (item.type == 2289)
			{
				item.craftingLvl = 1;
				item.rare = -1;
			}
			// Bars map to crafting tiers 1, 8, 15, 20, 25, 30, 40, 50, 60, 70, 75, 80 and 90. Each
			// ore pair, such as Copper and Tin or Iron and Lead, shares a tier. These are separate
			// ifs rather than else-ifs, but a single type can match only one of them.
			if (item.type == ItemID.CopperBar) 
			{
				item.craftingLvl = 1;
			}
			if (item.type == ItemID.TinBar) 
			{
				item.craftingLvl = 1;
			}
			if (item.type == ItemID.IronBar) 
			{
				item.craftingLvl = 8;
				// In a pair, only the first bar (Iron, Silver, Gold, Demonite, Cobalt, Mythril,
				// Adamantite) gets a rare value; its partner keeps its own. Across the bars, rare
				// runs 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 12, 13 in step with the tiers, and Copper
				// and Tin get none.
				item.rare = 1;
			}
			if (item.type == ItemID.LeadBar) 
			{
				item.craftingLvl = 8;
			}
			if (item.type == ItemID.SilverBar) 
			{
				item.craftingLvl = 15;
				item.rare = 2;
			}
			if (item.type == ItemID.TungstenBar) 
			{
				item.craftingLvl = 15;
			}
			if (item.type == ItemID.GoldBar) 
			{
				item.craftingLvl = 20;
				item.rare = 3;
			}
			if (item.type == ItemID.PlatinumBar) 
			{
				item.craftingLvl = 20;
			}
			if (item.type == ItemID.DemoniteBar) 
			{
				item.craftingLvl = 25;
				item.rare = 4;
			}
			if (item.type == ItemID.CrimtaneBar)
			{
				item.craftingLvl = 25;
			}
			if (item.type == ItemID.MeteoriteBar) 
			{
				item.craftingLvl = 30;
				// Meteorite has no partner bar, so tier 30 holds a single entry, and the same is
				// true of Hellstone at 40 and of the tiers from Hallowed up.
				item.rare = 5;
			}
			if (item.type == ItemID.HellstoneBar) 
			{
				item.craftingLvl = 40;
				item.rare = 7;
			}
			if (item.type == ItemID.CobaltBar) 
			{
				item.craftingLvl = 50;
				item.rare = 8;
			}
			if (item.type == ItemID.PalladiumBar)
			{
				item.craftingLvl = 50;
			}
			if (item.type == ItemID.MythrilBar) 
			{
				item.craftingLvl = 60;
				item.rare = 9;
			}
			if (item.type == ItemID.OrichalcumBar)
			{
				item.craftingLvl = 60;
			}
			if (item.type == ItemID.AdamantiteBar) 
			{
				item.craftingLvl = 70;
				item.rare = 10;
			}
			if (item.type == ItemID.TitaniumBar)
			{
				item.craftingLvl = 70;
			}
			if (item.type == ItemID.HallowedBar) 
			{
				item.craftingLvl = 75;
				item.rare = 11;
			}
			if (item.type == ItemID.ChlorophyteBar) 
			{
				item.craftingLvl = 80;
				item.rare = 12;
			}
			if (item.type == ItemID.LunarBar) 
			{
				item.craftingLvl = 90;
				item.rare = 13;
			}
			// Bottle, Cloud in a Bottle and types 480, 2340 and 3199 form one else-if chain, and
			// every one of them is marked questItemSTW. Only the plain Bottle is also made an
			// accessory, and it gets no crafting level or rare.
			if (item.type == ItemID.Bottle) 
			{
				item.questItemSTW = true;
				item.accessory = true;
			}
            else if (item.type == ItemID.CloudinaBottle)
            {
                // Cloud in a Bottle is the only entry that gets value 0 and charges 2. No other
                // statement in the method writes charges.
                item.value = 0;
                item.questItemSTW = true;
                item.craftingLvl = 1;
                item.charges = 2;
                // The four non-Bottle entries all use rare -11, with crafting levels 1, 8, 8 and
                // 15.
                item.rare = -11;
            }
            else if (item.type == 480)
            {
                item.questItemSTW = true;
                item.craftingLvl = 8;
                item.rare = -11;
            }
            else if (item.type == 2340)
            {
                item.questItemSTW = true;
                item.craftingLvl = 8;
                item.rare = -11;
            }
            else if (item.type == 3199)
            {
                item.questItemSTW = true;
                item.craftingLvl = 15;
                item.rare = -11;
            }

            // The pickaxe section runs only when pick > 0 on entry. Because the axe section is its
            // else, an item with both pick and axe above 0 is handled here and never reaches the
            // axe entries. Pick power is reassigned by tier as 25, 35, 45, 55, 75, 100, 125, 150,
            // 175, 200, 225, paired with crafting levels 1, 8, 15, 20, 25, 40, 50, 60, 70, 75, 80.
            if (item.pick > 0)
            {
                if (item.type == ItemID.CopperPickaxe)
                {
                    // Only the copper pickaxe has tileBoost forced to 0. The tin pickaxe at the
                    // same tier keeps its own tileBoost.
                    item.tileBoost = 0;
                    item.pick = 25;
                    item.craftingLvl = 1;
                }
                if (item.type == ItemID.TinPickaxe)
                {
                    item.pick = 25;
                    item.craftingLvl = 1;
                }
                if (item.type == ItemID.IronPickaxe)
                {
                    item.pick = 35;
                    item.craftingLvl = 8;
                }
                if (item.type == ItemID.LeadPickaxe)
                {
                    item.pick = 35;
                    item.craftingLvl = 8;
                }
                if (item.type == ItemID.SilverPickaxe)
                {
                    item.pick = 45;
                    item.craftingLvl = 15;
                }
                if (item.type == ItemID.TungstenPickaxe)
                {
                    item.pick = 45;
                    item.craftingLvl = 15;
                }
                if (item.type == ItemID.GoldPickaxe)
                {
                    item.pick = 55;
                    item.craftingLvl = 20;
                }
                if (item.type == ItemID.PlatinumPickaxe)
                {
                    item.pick = 55;
                    item.craftingLvl = 20;
                }
                if (item.type == ItemID.NightmarePickaxe)
                {
                    // Tier 25 uses pick 75, so the step from tier 20 is 20 points instead of the
                    // 10-point steps below it; the steps above it are 25 points each.
                    item.pick = 75;
                    item.craftingLvl = 25;
                }
                if (item.type == ItemID.DeathbringerPickaxe)
                {
                    item.pick = 75;
                    item.craftingLvl = 25;
                }
                if (item.type == ItemID.MoltenPickaxe)
                {
                    item.pick = 100;
                    item.craftingLvl = 40;
                }
                // From tier 50 up, each entry is a bare type number, with two numbers per tier
                // sharing the same pick and crafting level, for example 776 and 1188 at pick 125
                // and level 50.
                if (item.type == 776)
                {
                    item.pick = 125;
                    item.craftingLvl = 50;
                }
                if (item.type == 1188)
                {
                    item.pick = 125;
                    item.craftingLvl = 50;
                }
                if (item.type == 777)
                {
                    item.pick = 150;
                    item.craftingLvl = 60;
                }
                if (item.type == 1195)
                {
                    item.pick = 150;
                    item.craftingLvl = 60;
                }
                if (item.type == 778)
                {
                    item.pick = 175;
                    item.craftingLvl = 70;
                }
                if (item.type == 1202)
                {
                    item.pick = 175;
                    item.craftingLvl = 70;
                }
                // Type 990 is the only pickaxe at tier 75, so this tier has one entry, and 1230
                // alone fills tier 80 at pick 225.
                if (item.type == 990)
                {
                    item.pick = 200;
                    item.craftingLvl = 75;
                }
                if (item.type == 1230)
                {
                    item.pick = 225;
                    item.craftingLvl = 80;
                }
            }

            else if (item.axe > 0)
            {
                // The axe section is reached only when pick is 0 or less and axe > 0 on entry.
                // Some entries rewrite axe power: tin 7, lead 8, tungsten 9, platinum 11, then 15,
                // 25, 30, 35 and 45 in the higher tiers. Their partners (copper, iron, silver,
                // gold and 992) get only a crafting level and keep their default axe value.
                if (item.type == ItemID.CopperAxe)
                {
                    // As with the pickaxes, only the copper axe has tileBoost forced to 0.
                    item.tileBoost = 0;
                    item.craftingLvl = 1;
                }
                if (item.type == ItemID.TinAxe)
                {
                    item.axe = 7;
                    item.craftingLvl = 1;
                }
                if (item.type == ItemID.IronAxe)
                {
                    item.craftingLvl = 8;
                }
                if (item.type == ItemID.LeadAxe)
                {
                    item.axe = 8;
                    item.craftingLvl = 8;
                }
                if (item.type == ItemID.SilverAxe)
                {
                    item.craftingLvl = 15;
                }
                if (item.type == ItemID.TungstenAxe)
                {
                    item.axe = 9;
                    item.craftingLvl = 15;
                }
                if (item.type == ItemID.GoldAxe)
                {
                    item.craftingLvl = 20;
                }
                if (item.type == ItemID.PlatinumAxe)
                {
                    item.axe = 11;
                    item.craftingLvl = 20;
                }
                // Tier 25 sets axe 15 on both of its entries, the war axe and 799, unlike the
                // lower pairs where only one entry is rewritten.
                if (item.type == ItemID.WarAxeoftheNight)
                {
                    item.axe = 15;
                    item.craftingLvl = 25;
                }
                if (item.type == 799)
                {
                    item.axe = 15;
                    item.craftingLvl = 25;
                }
                // Types 991 and 1222 share axe 25 at crafting level 50. Type 992 at level 60 keeps
                // its default axe, while its partner 1223 gets 30.
                if (item.type == 991)
                {
                    item.axe = 25;
                    item.craftingLvl = 50;
                }
                if (item.type == 1222)
                {
                    item.axe = 25;
                    item.craftingLvl = 50;
                }
                if (item.type == 992)
                {
                    item.craftingLvl = 60;
                }
                if (item.type == 1223)
                {
                    item.axe = 30;
                    item.craftingLvl = 60;
                }
                if (item.type == 993)
                {
                    item.axe = 35;
                    item.craftingLvl = 70;
                }
                if (item.type == 1224)
                {
                    item.axe = 35;
                    item.craftingLvl = 70;
                }
                // Type 990 also has an entry in the pickaxe section. Because this section is the
                // else of pick > 0, this entry takes effect only when 990 arrives with pick not
                // above 0. Otherwise its crafting level of 75 comes from the pickaxe entry
                // instead.
                if (item.type == 990)
                {
                    item.craftingLvl = 75;
                }
                if (item.type == 1233)
                {
                    item.axe = 45;
                    item.craftingLvl = 80;
                }
            }

            // The weapon section runs only for items whose damage is above 0 at this point; the
            // wooden arrow qualifies because of the damage 2 set above. Melee, ranged and magic
            // are tested as separate ifs, so a flag changed in one subsection is seen by the next.
            if (item.damage > 0)
            {
                // Melee entries set a crafting level and a weaponType. The timing chain after this
                // section then turns that weaponType into useTime, useAnimation and knockBack.
                if (item.melee)
                {
                    // Broadsword tiers run 1, 8, 15, 20, 25, 30, 50, 60, 70, 75, 80. For example,
                    // a copper broadsword ends with crafting level 1, useTime 24, useAnimation 24
                    // and knockBack 2 once the timing chain has run.
                    if (item.type == ItemID.WoodenSword)
                    {
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.CopperBroadsword)
                    {
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.TinBroadsword)
                    {
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.IronBroadsword)
                    {
                        item.craftingLvl = 8;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.LeadBroadsword)
                    {
                        item.craftingLvl = 8;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.SilverBroadsword)
                    {
                        item.craftingLvl = 15;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.TungstenBroadsword)
                    {
                        item.craftingLvl = 15;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.GoldBroadsword)
                    {
                        item.craftingLvl = 20;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.PlatinumBroadsword)
                    {
                        item.craftingLvl = 20;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == ItemID.LightsBane)
                    {
                        item.craftingLvl = 25;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == 795)
                    {
                        item.craftingLvl = 25;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    // Six types share tier 30 and are tested in one condition. The order of the
                    // comparisons does not change the result.
                    if (item.type == 198 || item.type == 200 || item.type == 201 || item.type == 199 || item.type == 202 || item.type == 203)
                    {
                        item.craftingLvl = 30;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == 483)
                    {
                        item.craftingLvl = 50;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == 1185)
                    {
                        item.craftingLvl = 50;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == 484)
                    {
                        item.craftingLvl = 60;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == 1192)
                    {
                        item.craftingLvl = 60;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == 482)
                    {
                        item.craftingLvl = 70;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == 1199)
                    {
                        item.craftingLvl = 70;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    // Type 368 fills tier 75 alone, and 1227 fills tier 80.
                    if (item.type == 368)
                    {
                        item.craftingLvl = 75;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    if (item.type == 1227)
                    {
                        item.craftingLvl = 80;
                        item.weaponType = WeaponType.Broadsword;
                    }
                    // Shortswords add 4 to the crit they already hold instead of setting it, so
                    // the result depends on crit at entry: 0 becomes 4, and 4 becomes 8. After the
                    // timing chain, each shortsword also has useTime 15 and knockBack 1.5.
                    if (item.type == ItemID.CopperShortsword)
                    {
                        item.crit += 4;
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Shortsword;
                    }
                    if (item.type == ItemID.TinShortsword)
                    {
                        item.crit += 4;
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Shortsword;
                    }
                    if (item.type == ItemID.IronShortsword)
                    {
                        item.crit += 4;
                        item.craftingLvl = 8;
                        item.weaponType = WeaponType.Shortsword;
                    }
                    if (item.type == ItemID.LeadShortsword)
                    {
                        item.crit += 4;
                        item.craftingLvl = 8;
                        item.weaponType = WeaponType.Shortsword;
                    }
                    if (item.type == ItemID.SilverShortsword)
                    {
                        item.crit += 4;
                        item.craftingLvl = 15;
                        item.weaponType = WeaponType.Shortsword;
                    }
                    if (item.type == ItemID.TungstenShortsword)
                    {
                        item.crit += 4;
                        item.craftingLvl = 15;
                        item.weaponType = WeaponType.Shortsword;
                    }
                    if (item.type == ItemID.GoldShortsword)
                    {
                        item.crit += 4;
                        item.craftingLvl = 20;
                        item.weaponType = WeaponType.Shortsword;
                    }
                    if (item.type == ItemID.PlatinumShortsword)
                    {
                        item.crit += 4;
                        item.craftingLvl = 20;
                        item.weaponType = WeaponType.Shortsword;
                    }
                    // Spears start at tier 25 with type 802, with tiers 50, 60 and 70 holding two
                    // types each. A spear gets the slowest timing in the chain, 40, and knockBack
                    // 3.
                    if (item.type == 802)
                    {
                        item.craftingLvl = 25;
                        item.weaponType = WeaponType.Spear;
                    }
                    if (item.type == 537)
                    {
                        item.craftingLvl = 50;
                        item.weaponType = WeaponType.Spear;
                    }
                    if (item.type == 1186)
                    {
                        item.craftingLvl = 50;
                        item.weaponType = WeaponType.Spear;
                    }
                    if (item.type == 390)
                    {
                        item.craftingLvl = 60;
                        item.weaponType = WeaponType.Spear;
                    }
                    if (item.type == 1193)
                    {
                        item.craftingLvl = 60;
                        item.weaponType = WeaponType.Spear;
                    }
                    if (item.type == 406)
                    {
                        item.craftingLvl = 70;
                        item.weaponType = WeaponType.Spear;
                    }
                    if (item.type == 1200)
                    {
                        item.craftingLvl = 70;
                        item.weaponType = WeaponType.Spear;
                    }
                    if (item.type == 550)
                    {
                        item.craftingLvl = 75;
                        item.weaponType = WeaponType.Spear;
                    }
                    if (item.type == 1228)
                    {
                        item.craftingLvl = 80;
                        item.weaponType = WeaponType.Spear;
                    }
                    // Boomerangs are switched from melee to ranged here. The ranged guard below
                    // reads item.ranged after this change, so a boomerang also enters that
                    // subsection, but no ranged entry matches its type.
                    if (item.type == ItemID.WoodenBoomerang)
                    {
                        item.melee = false;
                        item.ranged = true;
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Boomerang;
                    }
                    // The Flamarang gets crafting level 40. After the timing chain, both
                    // boomerangs have useTime 30 and knockBack 2.
                    if (item.type == ItemID.Flamarang)
                    {
                        item.melee = false;
                        item.ranged = true;
                        item.craftingLvl = 40;
                        item.weaponType = WeaponType.Boomerang;
                    }
                }
                if (item.ranged)
                {
                    // The flaming arrow gets fixed damage 5 and is marked questItemSTW, but no
                    // crafting level is set. As an Arrow, its timing is left unchanged below.
                    if (item.type == ItemID.FlamingArrow)
                    {
                        item.damage = 5;
                        item.weaponType = WeaponType.Arrow;
                        item.questItemSTW = true;
                    }
                    // Ammunition entries 278, 1235 and 1179 get fixed damage (4, 16, 14) and a
                    // weaponType of Bullet or Arrow. Neither weaponType has a timing branch, so
                    // only damage and crafting level change.
                    if (item.type == 278)
                    {
                        item.damage = 4;
                        item.craftingLvl = 15;
                        item.weaponType = WeaponType.Bullet;
                    }
                    if (item.type == 1235)
                    {
                        item.craftingLvl = 80;
                        item.damage = 16;
                        item.weaponType = WeaponType.Arrow;
                    }
                    if (item.type == 1179)
                    {
                        item.craftingLvl = 80;
                        item.damage = 14;
                        item.weaponType = WeaponType.Bullet;
                    }
                    // Bow tiers mirror the broadswords at 1, 8, 15, 20, 25, 50, 60, 70, 75, 80.
                    // Every bow later gets useTime 25 and knockBack 2.
                    if (item.type == ItemID.WoodenBow)
                    {
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.CopperBow)
                    {
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.TinBow)
                    {
                        item.craftingLvl = 1;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.IronBow)
                    {
                        item.craftingLvl = 8;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.LeadBow)
                    {
                        item.craftingLvl = 8;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.SilverBow)
                    {
                        item.craftingLvl = 15;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.TungstenBow)
                    {
                        item.craftingLvl = 15;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.GoldBow)
                    {
                        item.craftingLvl = 20;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.PlatinumBow)
                    {
                        item.craftingLvl = 20;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == ItemID.DemonBow)
                    {
                        item.craftingLvl = 25;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 796)
                    {
                        item.craftingLvl = 25;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 435)
                    {
                        item.craftingLvl = 50;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 1187)
                    {
                        item.craftingLvl = 50;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 436)
                    {
                        item.craftingLvl = 60;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 1194)
                    {
                        item.craftingLvl = 60;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 481)
                    {
                        item.craftingLvl = 70;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 1201)
                    {
                        item.craftingLvl = 70;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 578)
                    {
                        item.craftingLvl = 75;
                        item.weaponType = WeaponType.Bow;
                    }
                    if (item.type == 1229)
                    {
                        item.craftingLvl = 80;
                        item.weaponType = WeaponType.Bow;
                    }
                    // Type 219 is the only Pistol entry. The timing chain gives it useTime 15 and
                    // knockBack 0, the same speed as a shortsword but with no knockback.
                    if (item.type == 219)
                    {
                        item.craftingLvl = 40;
                        item.weaponType = WeaponType.Pistol;
                    }
                }
                // Types 127 and 3069 form an else-if pair. Both become Wand, so both end with
                // useTime 18 and knockBack 0.
                if (item.magic)
                {
                    if (item.type == 127)
                    {
                        item.craftingLvl = 30;
                        item.weaponType = WeaponType.Wand;
                    }
                    else if (item.type == 3069)
                    {
                        // Type 3069 gets mana 1 and damage 5 and is marked questItemSTW, but it
                        // gets no crafting level, unlike 127 at level 30.
                        item.mana = 1;
                        item.damage = 5;
                        item.weaponType = WeaponType.Wand;
                        item.questItemSTW = true;
                    }
                }
            }
            // This timing table is keyed on weaponType and runs after every assignment above, so a
            // weaponType set earlier in this call takes effect immediately. useTime and
            // useAnimation are always set to the same value. Arrow, Bullet and any weaponType not
            // listed keep their timing and knockBack. No statement in the method assigns Staff, so
            // that branch fires only for items that were already Staff on entry.
            if (item.weaponType == WeaponType.Staff)
            {
                item.useTime = 30;
                item.useAnimation = 30;
                item.knockBack = 3F;
            }
            else if (item.weaponType == WeaponType.Wand)
            {
                item.useTime = 18;
                item.useAnimation = 18;
                item.knockBack = 0F;
            }
            else if (item.weaponType == WeaponType.Broadsword)
            {
                item.useTime = 24;
                item.useAnimation = 24;
                item.knockBack = 2F;
            }
            else if (item.weaponType == WeaponType.Boomerang)
            {
                item.useTime = 30;
                item.useAnimation = 30;
                item.knockBack = 2F;
            }
            else if (item.weaponType == WeaponType.Spear)
            {
                item.useTime = 40;
                item.useAnimation = 40;
                item.knockBack = 3F;
            }
            else if (item.weaponType == WeaponType.Shortsword)
            {
                item.useTime = 15;
                item.useAnimation = 15;
                item.knockBack = 1.5F;
            }
            else if (item.weaponType == WeaponType.Bow)
            {
                item.useTime = 25;
                item.useAnimation = 25;
                item.knockBack = 2F;
            }
            else if (item.weaponType == WeaponType.Pistol)
            {
                item.useTime = 15;
                item.useAnimation = 15;
                item.knockBack = 0F;
            }

            // In every head entry, crafting level and required level are equal. requiredLvl is
            // written only in the three armour sections. Low tiers use skillType Combat. From tier
            // 50 up there are several head entries per tier, split across Magic, Melee and Range.
            if (item.headSlot > 0)
            {
                if (item.type == 727)
                {
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.CopperHelmet)
                {
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                // Types 687, 690, 693 and 696 set defense 1, 2, 3 and 4 at tiers 1, 8, 15 and 20.
                // Their same-tier partners (copper, iron, silver and gold helmets) keep their
                // default defense.
                if (item.type == 687)
                {
                    item.defense = 1;
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.IronHelmet)
                {
                    item.craftingLvl = 8;
                    item.requiredLvl = 8;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 690)
                {
                    item.defense = 2;
                    item.craftingLvl = 8;
                    item.requiredLvl = 8;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.SilverHelmet)
                {
                    item.craftingLvl = 15;
                    item.requiredLvl = 15;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 693)
                {
                    item.defense = 3;
                    item.craftingLvl = 15;
                    item.requiredLvl = 15;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.GoldHelmet)
                {
                    item.craftingLvl = 20;
                    item.requiredLvl = 20;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 696)
                {
                    item.defense = 4;
                    item.craftingLvl = 20;
                    item.requiredLvl = 20;
                    item.skillType = Skill.Combat;
                }
                // The Shadow helmet and 792 share tier 25 and defense 5. The Shadow helmet is tied
                // to Melee and 792 to Combat.
                if (item.type == ItemID.ShadowHelmet)
                {
                    item.defense = 5;
                    item.craftingLvl = 25;
                    item.requiredLvl = 25;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 792)
                {
                    item.defense = 5;
                    item.craftingLvl = 25;
                    item.requiredLvl = 25;
                    item.skillType = Skill.Combat;
                }
                // Meteor uses Magic and Molten uses Melee, and each is the only head entry at its
                // tier. Only Meteor has defense overridden, to 6.
                if (item.type == ItemID.MeteorHelmet)
                {
                    item.defense = 6;
                    item.craftingLvl = 30;
                    item.requiredLvl = 30;
                    item.skillType = Skill.Magic;
                }
                if (item.type == ItemID.MoltenHelmet)
                {
                    item.craftingLvl = 40;
                    item.requiredLvl = 40;
                    item.skillType = Skill.Melee;
                }
                // Types 371, 372 and 373 and types 1207, 1206 and 1205 each cover Magic, Melee and
                // Range at tier 50. The same three-way split repeats at tiers 60 and 70.
                if (item.type == 371)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Magic;
                }
                if (item.type == 372)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 373)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Range;
                }
                if (item.type == 1207)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Magic;
                }
                if (item.type == 1206)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Range;
                }
                if (item.type == 1205)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 378)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Range;
                }
                if (item.type == 377)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 376)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Magic;
                }
                if (item.type == 1212)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Magic;
                }
                if (item.type == 1211)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Range;
                }
                if (item.type == 1210)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 400)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Magic;
                }
                if (item.type == 401)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 402)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Range;
                }
                if (item.type == 1217)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Magic;
                }
                if (item.type == 1216)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Range;
                }
                if (item.type == 1215)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Melee;
                }
                // Tiers 75 and 80 each hold one Magic, one Melee and one Range entry: 558, 559 and
                // 553, then 1003, 1001 and 1002.
                if (item.type == 558)
                {
                    item.craftingLvl = 75;
                    item.requiredLvl = 75;
                    item.skillType = Skill.Magic;
                }
                if (item.type == 559)
                {
                    item.craftingLvl = 75;
                    item.requiredLvl = 75;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 553)
                {
                    item.craftingLvl = 75;
                    item.requiredLvl = 75;
                    item.skillType = Skill.Range;
                }
                if (item.type == 1003)
                {
                    item.craftingLvl = 80;
                    item.requiredLvl = 80;
                    item.skillType = Skill.Magic;
                }
                if (item.type == 1002)
                {
                    item.craftingLvl = 80;
                    item.requiredLvl = 80;
                    item.skillType = Skill.Range;
                }
                if (item.type == 1001)
                {
                    item.craftingLvl = 80;
                    item.requiredLvl = 80;
                    item.skillType = Skill.Melee;
                }
            }
            // Every body entry has matching crafting and required levels and skillType Combat,
            // except the Shadow scalemail, which uses Melee. defense is overridden only for 694
            // (4), 697 (5), the Shadow scalemail (6) and 793 (6).
            if (item.bodySlot > 0)
            {
                if (item.type == 728)
                {
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.CopperChainmail)
                {
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 688)
                {
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.IronChainmail)
                {
                    item.craftingLvl = 8;
                    item.requiredLvl = 8;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 691)
                {
                    item.craftingLvl = 8;
                    item.requiredLvl = 8;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.SilverChainmail)
                {
                    item.craftingLvl = 15;
                    item.requiredLvl = 15;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 694)
                {
                    item.defense = 4;
                    item.craftingLvl = 15;
                    item.requiredLvl = 15;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.GoldChainmail)
                {
                    item.craftingLvl = 20;
                    item.requiredLvl = 20;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 697)
                {
                    item.defense = 5;
                    item.craftingLvl = 20;
                    item.requiredLvl = 20;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.ShadowScalemail)
                {
                    item.defense = 6;
                    item.craftingLvl = 25;
                    item.requiredLvl = 25;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 793)
                {
                    item.defense = 6;
                    item.craftingLvl = 25;
                    item.requiredLvl = 25;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.MeteorSuit)
                {
                    item.craftingLvl = 30;
                    item.requiredLvl = 30;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.MoltenBreastplate)
                {
                    item.craftingLvl = 40;
                    item.requiredLvl = 40;
                    item.skillType = Skill.Combat;
                }
                // From tier 50 up, each tier pairs a named breastplate or chainmail with a
                // numbered type. Tiers 75 and 80 each have a single entry.
                if (item.type == ItemID.CobaltBreastplate)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 1208)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.MythrilChainmail)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 1213)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.AdamantiteBreastplate)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 1218)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.HallowedPlateMail)
                {
                    item.craftingLvl = 75;
                    item.requiredLvl = 75;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 1004)
                {
                    item.craftingLvl = 80;
                    item.requiredLvl = 80;
                    item.skillType = Skill.Combat;
                }
            }
            // Every leg entry has matching crafting and required levels and skillType Combat,
            // except the Shadow greaves, which use Melee. defense is overridden for 729 (1), 698
            // (4), the Shadow greaves (5) and 794 (5).
            if (item.legSlot > 0)
            {
                // Type 729 gets defense 1 at tier 1, so it is the only tier-1 leg entry that
                // changes defense.
                if (item.type == 729)
                {
                    item.defense = 1;
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.CopperGreaves)
                {
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 689)
                {
                    item.craftingLvl = 1;
                    item.requiredLvl = 1;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.IronGreaves)
                {
                    item.craftingLvl = 8;
                    item.requiredLvl = 8;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 692)
                {
                    item.craftingLvl = 8;
                    item.requiredLvl = 8;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.SilverGreaves)
                {
                    item.craftingLvl = 15;
                    item.requiredLvl = 15;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 695)
                {
                    item.craftingLvl = 15;
                    item.requiredLvl = 15;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.GoldGreaves)
                {
                    item.craftingLvl = 20;
                    item.requiredLvl = 20;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 698)
                {
                    item.defense = 4;
                    item.craftingLvl = 20;
                    item.requiredLvl = 20;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.ShadowGreaves)
                {
                    item.defense = 5;
                    item.craftingLvl = 25;
                    item.requiredLvl = 25;
                    item.skillType = Skill.Melee;
                }
                if (item.type == 794)
                {
                    item.defense = 5;
                    item.craftingLvl = 25;
                    item.requiredLvl = 25;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.MeteorLeggings)
                {
                    item.craftingLvl = 30;
                    item.requiredLvl = 30;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.MoltenGreaves)
                {
                    item.craftingLvl = 40;
                    item.requiredLvl = 40;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.CobaltLeggings)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 1209)
                {
                    item.craftingLvl = 50;
                    item.requiredLvl = 50;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.MythrilGreaves)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 1214)
                {
                    item.craftingLvl = 60;
                    item.requiredLvl = 60;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.AdamantiteLeggings)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 1219)
                {
                    item.craftingLvl = 70;
                    item.requiredLvl = 70;
                    item.skillType = Skill.Combat;
                }
                if (item.type == ItemID.HallowedGreaves)
                {
                    item.craftingLvl = 75;
                    item.requiredLvl = 75;
                    item.skillType = Skill.Combat;
                }
                if (item.type == 1005)
                {
                    item.craftingLvl = 80;
                    item.requiredLvl = 80;
                    item.skillType = Skill.Combat;
                }
            }
            // Only items with buffType above 0 on entry are checked here. Every listed type gets
            // the same pair of values, buffMagnitude 1 and chemistryLvl 25, so the types differ
            // only in whether they are in the list.
            if (item.buffType > 0)
            {
                if (item.type == 2344)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 303)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 2346)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 292)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 2345)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 294)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 293)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 2347)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 289)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 290)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 2359)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
                if (item.type == 2349)
                {
                    item.buffMagnitude = 1;
                    item.chemistryLvl = 25;
                }
            }
            // An item passes if it restores either life or mana, so life-only and mana-only
            // potions share this table. chemistryLvl runs in tiers of 1, 25, 50 and 75, with two
            // types per tier.
            if (item.healLife > 0 || item.healMana > 0)
            {
                if (item.type == ItemID.LesserHealingPotion)
                {
                    item.chemistryLvl = 1;
                }
                if (item.type == 110)
                {
                    item.chemistryLvl = 1;
                }
                if (item.type == 188)
                {
                    item.chemistryLvl = 25;
                }
                if (item.type == 189)
                {
                    item.chemistryLvl = 25;
                }
                if (item.type == 499)
                {
                    item.chemistryLvl = 50;
                }
                if (item.type == 500)
                {
                    item.chemistryLvl = 50;
                }
                if (item.type == 3544)
                {
                    item.chemistryLvl = 75;
                }
                if (item.type == 2209)
                {
                    item.chemistryLvl = 75;
                }
            }
            // The three bait types form an else-if chain, and each has its value replaced with the
            // Item.buyPrice result for the arguments shown. Any other bait keeps its default
            // value.
            if (item.bait > 0)
            {
                if (item.type == 2674)
                {
                    item.value = Item.buyPrice(0, 0, 0, 25);
                }
                else if (item.type == 2675)
                {
                    item.value = Item.buyPrice(0, 0, 1, 0);
                }
                else if (item.type == 2676)
                {
                    item.value = Item.buyPrice(0, 0, 5, 0);
                }
            }
            // The torch block runs last, so it overrides earlier writes to the torch. maxStack 99
            // replaces the result of the 999 rule, and useTime and useAnimation are set to 15
            // here, since the torch has no weaponType in the timing chain. craftingLvl and rare
            // from the first chain are not touched here.
            if (item.type == ItemID.Torch)
            {
                // Main.currentMap.isPoW decides how the torch behaves. When it is true, the torch
                // places TileID.Torches and shoots 0; otherwise createTile is -1 and it shoots
                // type 758. Both ternaries read the same flag, so they agree within one call. The
                // values are stored when this method runs, so a later change of currentMap does
                // not update an item already processed.
                item.createTile = Main.currentMap.isPoW ? TileID.Torches : -1;
                item.useStyle = 1;
                // name is set to the literal "Torch" regardless of the tooltip looked up at the
                // start.
                item.name = "Torch";
                item.shootSpeed = 6f;
                item.shoot = Main.currentMap.isPoW ? 0 : 758;
                item.width = 12;
                item.height = 12;
                item.maxStack = 99;
                item.consumable = true;
                // The remaining fields fix the torch's use sound, hold style, value 10 and
                // consumable flag, and noMelee stops it from dealing melee hits.
                item.useSound = 1;
                item.useAnimation = 15;
                item.useTime = 15;
                item.noMelee = true;
                item.value = 10;
                item.holdStyle = 1;
            }
        }
	}
}
