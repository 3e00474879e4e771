/*
 * Tracks per-skill experience and levels for the player, and also handles potion unlock
 * bookkeeping, menu hotkeys and per-update equipment effects. UpdateExperience adds earned XP to a
 * skill's running total, derives the level from that total through XP.LevelAtXP, and on a rise
 * rebases the in-level progress against the XP.XPToLevel thresholds. setExperience skips that
 * derivation and writes a given total, level and remaining XP directly. Both paths apply the same
 * chemistry rule for potionUnlockPoints and show floating CombatText over the player. The
 * chemistry rule is a point on odd levels except 99, but between 47 and 53 only on 47, 50 and 53.
 */
using System;
using Microsoft.Xna.Framework;
using Terraria.GameContent.Skies;
using Terraria.STW.UI;
using Terraria.STWID;

namespace Terraria.STW
{
	public partial class STWPlayer : Player
	{
		/// <summary>
		/// Adds xp to one skill, applying instance halving first, and raises the level when the new
		/// total crosses a threshold. Each skill keeps three values in step: a lifetime total,
		/// progress within the current level, and the size of the current level's span.
		/// </summary>
		public void UpdateExperience(Skill skill, int xp)
		{
			// The position and size are read once so that every floating text in this call is
			// anchored to the same rectangle.
			int hitboxX = (int) this.position.X;
			int hitboxY = (int) this.position.Y;
			int hitboxWidth = this.width;
			int hitboxHeight = this.height;
			int xpEarned = xp;
		
			// Inside an instance the award is halved with integer division, so 7 becomes 3, and an
			// award of 1 or less is dropped before any text or tip is shown.
			if (Main.currentMap.isInstance)
			{
				if (xpEarned <= 1)
				{
					return;
				}
				xpEarned /= 2;
			}

			switch(skill)
			{
			case Skill.Melee:
                // The first XP in a skill marks its game tip as seen and stores it as lastGameTip,
                // which the game-tip hotkey in CheckSTWHotKeys opens.
                if (!gameTipMap[STWGameTipID.Melee])
                {
                    gameTipMap[STWGameTipID.Melee] = true;
                    lastGameTip = STWGameTipID.Melee;
                    Main.NewText("You gained some Melee XP. Press P to see the Melee Game Tip.");
                }
                // Both counters grow by the award, so without a level-up the in-level progress
                // simply accumulates.
                this.meleeXPTotal += xpEarned;
				this.meleeXP += xpEarned;
				// The level comes from the lifetime total, not the in-level counter, so a large
				// award can skip several levels in one call.
				int meleeLevelCheck = XP.LevelAtXP(this.meleeXPTotal);
                if (meleeLevelCheck > this.meleeLvl)
                {
                    this.meleeLvl = meleeLevelCheck;
                    // On a rise, progress is recomputed from the total, which discards the old
                    // in-level count. With assumed thresholds XPToLevel[1] = 100 and XPToLevel[2]
                    // = 250, a total of 130 at level 2 gives meleeXP = 30 and meleeXPtoNext = 150.
                    // XPToLevel must have an entry at the new level's index.
                    this.meleeXP = this.meleeXPTotal - XP.XPToLevel[this.meleeLvl - 1];
                    this.meleeXPtoNext = XP.XPToLevel[this.meleeLvl] - XP.XPToLevel[this.meleeLvl - 1];
                    // The level-up text sits 60 pixels above the gain text so the two messages do
                    // not overlap.
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Melee Level Up!");
                    // The player's center is divided by 16 to turn world pixels into tile
                    // coordinates for the rocket effect.
                    WorldGen.LaunchRocketSmall((int) this.Center.X / 16, (int) this.Center.Y / 16);
                }
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Melee XP");
				break;
			case Skill.Range:
                if (!gameTipMap[STWGameTipID.Ranged])
                {
                    gameTipMap[STWGameTipID.Ranged] = true;
                    lastGameTip = STWGameTipID.Ranged;
                    Main.NewText("You gained some Ranged XP. Press P to see the Ranged Game Tip.");
                }
				this.rangeXPTotal += xpEarned;
				this.rangeXP += xpEarned;
				int rangeLevelCheck = XP.LevelAtXP(this.rangeXPTotal);
                if (rangeLevelCheck > this.rangeLvl)
                {
                    this.rangeLvl = rangeLevelCheck;
                    this.rangeXP = this.rangeXPTotal - XP.XPToLevel[this.rangeLvl - 1];
                    this.rangeXPtoNext = XP.XPToLevel[this.rangeLvl] - XP.XPToLevel[this.rangeLvl - 1];
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Ranged Level Up!");
                    WorldGen.LaunchRocketSmall((int) this.Center.X / 16, (int) this.Center.Y / 16);
                }
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Ranged XP");
				break;
			case Skill.Magic:
                if (!gameTipMap[STWGameTipID.Magic])
                {
                    gameTipMap[STWGameTipID.Magic] = true;
                    lastGameTip = STWGameTipID.Magic;
                    Main.NewText("You gained some Magic XP. Press P to see the Magic Game Tip.");
                }
				this.magicXPTotal += xpEarned;
				this.magicXP += xpEarned;
				int magicLevelCheck = XP.LevelAtXP(this.magicXPTotal);
                if (magicLevelCheck > this.magicLvl)
                {
                    this.magicLvl = magicLevelCheck;
                    this.magicXP = this.magicXPTotal - XP.XPToLevel[this.magicLvl - 1];
                    this.magicXPtoNext = XP.XPToLevel[this.magicLvl] - XP.XPToLevel[this.magicLvl - 1];
                    // The mana bonus is checked against the level reached. Reaching level 10
                    // grants 5 max mana and 5 current mana, and reaching 11 grants nothing.
                    if (this.magicLvl % 5 == 0)
                    {
                        CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Mana Power Increased!");
                        this.statManaMax += 5;
                        this.statManaMax2 += 5;
                        this.statMana += 5;
                        // The mana popup is shown only when this player is the local one.
                        if (Main.myPlayer == whoAmI)
                        {
                            this.ManaEffect(5);
                        }
                    }
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Magic Level Up!");
                    WorldGen.LaunchRocketSmall((int) this.Center.X / 16, (int) this.Center.Y / 16);
                }
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Magic XP");
				break;
			case Skill.Mining:
                if (!gameTipMap[STWGameTipID.Mining])
                {
                    gameTipMap[STWGameTipID.Mining] = true;
                    lastGameTip = STWGameTipID.Mining;
                    Main.NewText("You gained some Mining XP. Press P to see the Mining Game Tip.");
                }
				this.miningXPTotal += xpEarned;
				this.miningXP += xpEarned;
				int miningLevelCheck = XP.LevelAtXP(this.miningXPTotal);
                if (miningLevelCheck > this.miningLvl)
                {
                    this.miningLvl = miningLevelCheck;
                    this.miningXP = this.miningXPTotal - XP.XPToLevel[this.miningLvl - 1];
                    this.miningXPtoNext = XP.XPToLevel[this.miningLvl] - XP.XPToLevel[this.miningLvl - 1];
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Mining Level Up!");
                    WorldGen.LaunchRocketSmall((int) this.Center.X / 16, (int) this.Center.Y / 16);
                }
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Mining XP");
				break;
			case Skill.Crafting:
                if (!gameTipMap[STWGameTipID.Crafting])
                {
                    gameTipMap[STWGameTipID.Crafting] = true;
                    lastGameTip = STWGameTipID.Crafting;
                    Main.NewText("You gained some Crafting XP. Press P to see the Crafting Game Tip.");
                }
				this.craftingXPTotal += xpEarned;
				this.craftingXP += xpEarned;
				int craftingLevelCheck = XP.LevelAtXP(this.craftingXPTotal);
                if (craftingLevelCheck > this.craftingLvl)
                {
                    this.craftingLvl = craftingLevelCheck;
                    this.craftingXP = this.craftingXPTotal - XP.XPToLevel[this.craftingLvl - 1];
                    this.craftingXPtoNext = XP.XPToLevel[this.craftingLvl] - XP.XPToLevel[this.craftingLvl - 1];
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Crafting Level Up!");
                    WorldGen.LaunchRocketSmall((int) this.Center.X / 16, (int) this.Center.Y / 16);
                }
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Crafting XP");
				break;
			case Skill.Chemistry:
                if (!gameTipMap[STWGameTipID.Chemistry])
                {
                    gameTipMap[STWGameTipID.Chemistry] = true;
                    lastGameTip = STWGameTipID.Chemistry;
                    Main.NewText("You gained some Chemistry XP. Press P to see the Chemistry Game Tip.");
                }
                this.chemistryXPTotal += xpEarned;
				this.chemistryXP += xpEarned;
				int chemistryLevelCheck = XP.LevelAtXP(this.chemistryXPTotal);
                if (chemistryLevelCheck > this.chemistryLvl)
                {
                    this.chemistryLvl = chemistryLevelCheck;
                    this.chemistryXP = this.chemistryXPTotal - XP.XPToLevel[this.chemistryLvl - 1];
                    this.chemistryXPtoNext = XP.XPToLevel[this.chemistryLvl] - XP.XPToLevel[this.chemistryLvl - 1];
                    // Potion points for a single level-up are judged on the level reached. Levels
                    // 47, 50 and 53 grant one and 48, 49, 51 and 52 grant none. Outside that band
                    // odd levels grant one, so 45 does, 46 does not, and 99 is excluded.
                    if (chemistryLvl >= 47 && chemistryLvl <= 53)
                    {
                        switch (chemistryLvl)
                        {
                            case 47:
                            case 50:
                            case 53:
                                potionUnlockPoints++;
                                CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "New Potion Available!");
                                break;
                        }
                    }
                    else
                    {
                        if (chemistryLvl % 2 != 0)
                        {
                            if (chemistryLvl != 99)
                            {
                                potionUnlockPoints++;
                                CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "New Potion Available!");
                            }
                        }
                    }
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Chemistry Level Up!");
                    WorldGen.LaunchRocketSmall((int) this.Center.X / 16, (int) this.Center.Y / 16);
                }
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Chemistry XP");
				break;
			case Skill.Fishing:
                if (!gameTipMap[STWGameTipID.Fishing])
                {
                    gameTipMap[STWGameTipID.Fishing] = true;
                    lastGameTip = STWGameTipID.Fishing;
                    Main.NewText("You gained some Fishing XP. Press P to see the Fishing Game Tip.");
                }
				this.fishingXPTotal += xpEarned;
				this.fishingXP += xpEarned;
				int fishingLevelCheck = XP.LevelAtXP(this.fishingXPTotal);
                if (fishingLevelCheck > this.fishingLvl)
                {
                    this.fishingLvl = fishingLevelCheck;
                    this.fishingXP = this.fishingXPTotal - XP.XPToLevel[this.fishingLvl - 1];
                    this.fishingXPtoNext = XP.XPToLevel[this.fishingLvl] - XP.XPToLevel[this.fishingLvl - 1];
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Fishing Level Up!");
                    WorldGen.LaunchRocketSmall((int) this.Center.X / 16, (int) this.Center.Y / 16);
                }
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Fishing XP");
				break;
			case Skill.Summoning:
				// Summoning XP needs an active minion with a positive ExperienceYield. The award
				// is quartered and taken from that yield. In an instance 40 becomes 20 and then 5,
				// and yield falling to zero or below stops later awards. This branch sets no game
				// tip.
				if ((activeMinion != null) && (activeMinion.ExperienceYield > 0))
				{
					xpEarned /= 4;
					activeMinion.ExperienceYield -= xpEarned;

					this.summoningXPTotal += xpEarned;
					this.summoningXP += xpEarned;
					int summoningLevelCheck = XP.LevelAtXP(this.summoningXPTotal);
					if (summoningLevelCheck > this.summoningLvl)
					{
						this.summoningLvl = summoningLevelCheck;
						this.summoningXP = this.summoningXPTotal - XP.XPToLevel[this.summoningLvl - 1];
						this.summoningXPtoNext = XP.XPToLevel[this.summoningLvl] - XP.XPToLevel[this.summoningLvl - 1];
                        CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Summoning Level Up!");
                        WorldGen.LaunchRocketSmall((int)this.Center.X / 16, (int)this.Center.Y / 16);
					}
					CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Summoning XP");
				}
				break;
			default:
				// Any skill value without a case above reaches this message, and no counters
				// change.
				Main.NewText("You gained XP in a skill that doesn't exist! Congratulations! Notify a developer to level up!");
				break;
			}
		}

		/// <summary>
		/// Overwrites one skill's state with given values: the lifetime total, the level, and
		/// xpToLvl, the XP still needed for the next level. The shown gain is the new total minus
		/// the old, so it can be zero or negative. Unlike UpdateExperience, no rockets are launched
		/// and the level comes from the caller rather than from XP.LevelAtXP.
		/// </summary>
		public void setExperience(int totalSkillExp, Skill skill, int lvl, int xpToLvl)
		{
			int hitboxX = (int) this.position.X;
			int hitboxY = (int) this.position.Y;
			int hitboxWidth = this.width;
			int hitboxHeight = this.height;
			int xpEarned = 0;
		
			// Declared outside the switch because C# case sections share one scope. Only the Magic
			// case uses it.
			int magicLevelsGained;
			switch(skill)
			{
			case Skill.Melee:
				xpEarned = this.meleeXPTotal;
				this.meleeXPTotal = totalSkillExp;
				xpEarned = this.meleeXPTotal - xpEarned;
                // The level-up text shows only when the given level is above the current one, and
                // it appears once however many levels were gained.
                if (this.meleeLvl < lvl)
                {
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Melee Level Up!");
                }
                this.meleeLvl = lvl;
                // Progress is derived from the remaining amount. If xpToNextLevel(lvl) is 150 and
                // xpToLvl is 120, meleeXP becomes 30.
                this.meleeXPtoNext = XP.xpToNextLevel(lvl);
                this.meleeXP = this.meleeXPtoNext - xpToLvl;
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Melee XP");
				break;
			case Skill.Range:
				xpEarned = this.rangeXPTotal;
				this.rangeXPTotal = totalSkillExp;
				xpEarned = this.rangeXPTotal - xpEarned;
                if (this.rangeLvl < lvl)
                {
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Range Level Up!");
                }
                this.rangeLvl = lvl;
                this.rangeXPtoNext = XP.xpToNextLevel(lvl);
                this.rangeXP = this.rangeXPtoNext - xpToLvl;
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Range XP");
				break;
			case Skill.Magic:
				xpEarned = this.magicXPTotal;
				this.magicXPTotal = totalSkillExp;
				xpEarned = this.magicXPTotal - xpEarned;
				// The gain is measured before magicLvl is overwritten below, so it must be read
				// here.
				magicLevelsGained = lvl - magicLvl;
                // The level text and mana bonus show only for a gain of 1 to 3 levels. A jump from
                // 6 to 15 sets the level without them. The bonus checks only the target level, so
                // going from 8 to 10 grants 5 mana once.
                if (this.magicLvl < lvl && (magicLevelsGained < 4))
                {
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Magic Level Up!");
                    if (lvl % 5 == 0)
                    {
                        CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Mana Power Increased!");
                        this.statManaMax += 5;
                        this.statManaMax2 += 5;
                        this.statMana += 5;
                        if (Main.myPlayer == whoAmI)
                        {
                            this.ManaEffect(5);
                        }
                    }
                }
                this.magicLvl = lvl;
                this.magicXPtoNext = XP.xpToNextLevel(lvl);
                this.magicXP = this.magicXPtoNext - xpToLvl;
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Magic XP");
				break;
			case Skill.Mining:
				xpEarned = this.miningXPTotal;
				this.miningXPTotal = totalSkillExp;
				xpEarned = this.miningXPTotal - xpEarned;
                if (this.miningLvl < lvl)
                {
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Mining Level Up!");
                }
                this.miningLvl = lvl;
                this.miningXPtoNext = XP.xpToNextLevel(lvl);
                this.miningXP = this.miningXPtoNext - xpToLvl;
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Mining XP");
				break;
			case Skill.Crafting:
				xpEarned = this.craftingXPTotal;
				this.craftingXPTotal = totalSkillExp;
				xpEarned = this.craftingXPTotal - xpEarned;
				if (this.craftingLvl < lvl)
                {
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Crafting Level Up!");
				}
                this.craftingLvl = lvl;
                this.craftingXPtoNext = XP.xpToNextLevel(lvl);
                this.craftingXP = this.craftingXPtoNext - xpToLvl;
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Crafting XP");
				break;
			case Skill.Chemistry:
				xpEarned = this.chemistryXPTotal;
				this.chemistryXPTotal = totalSkillExp;
				xpEarned = this.chemistryXPTotal - xpEarned;
                if (this.chemistryLvl < lvl)
                {
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Chemistry Level Up!");
                    // Unlike UpdateExperience, this walks every gained level, so multi-level jumps
                    // still collect each point. Going from 45 to 50 visits 46 (none), 47 (one), 48
                    // and 49 (none) and 50 (one), adding 2.
                    for (int gainedLvl = this.chemistryLvl + 1; gainedLvl <= lvl; gainedLvl++)
                    {
                        if (gainedLvl >= 47 && gainedLvl <= 53)
                        {
                            if (gainedLvl == 47 || gainedLvl == 50 || gainedLvl == 53)
                            {
                                this.potionUnlockPoints++;
                            }
                        }
                        else if (gainedLvl % 2 == 1 && gainedLvl != 99)
                        {
                            this.potionUnlockPoints++;
                        }
                    }
                }
                // The level and progress are written whether or not the level rose, so a lower lvl
                // also lowers the skill.
                this.chemistryLvl = lvl;
                this.chemistryXPtoNext = XP.xpToNextLevel(lvl);
                this.chemistryXP = this.chemistryXPtoNext - xpToLvl;
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Chemistry XP");
				break;
			case Skill.Fishing:
				xpEarned = this.fishingXPTotal;
				this.fishingXPTotal = totalSkillExp;
				xpEarned = this.fishingXPTotal - xpEarned;
                if (this.fishingLvl < lvl)
                {
                    CombatText.NewText(new Rectangle(hitboxX, hitboxY - 60, hitboxWidth, hitboxHeight), new Color(245, 148, 10), "Fishing Level Up!");
                }
                this.fishingLvl = lvl;
                this.fishingXPtoNext = XP.xpToNextLevel(lvl);
                this.fishingXP = this.fishingXPtoNext - xpToLvl;
				CombatText.NewText(new Rectangle(hitboxX, hitboxY, hitboxWidth, hitboxHeight), new Color(249, 234, 0), "+" + xpEarned + " Fishing XP");
				break;
			// Skills without a case here, including any not listed above, only print this message
			// and keep their stored values.
			default:
				Main.NewText("Invalid Skill enum sent:" + skill, 50, 255, 130);
				break;
			}
		}

		/// <summary>
		/// Maps a potion item ID to a column x and row y of the t1PotUnlocked grid, then marks both
		/// that cell and the potion's entry in potionUnlockedMap. IDs in the first case group
		/// return at once. IDs with no case leave x and y at -1, so nothing is written.
		/// </summary>
		public void setChemistryInfo(short potionID)
		{
			int x = -1;
			int y = -1;
			switch(potionID)
			{
				case 28:
				case 110:
				case 188:
				case 189:
				case 499:
				case 500:
				case 2209:
				case 3973:
					return;
				// Columns 0, 2 and 3 use IDs that step by 3 down the rows, so consecutive IDs such
				// as 3816, 3817 and 3818 land in the same row, in columns 0, 2 and 3. Column 1
				// uses a separate list.
				case 3816:
					x = 0;
					y = 0;
					break;
				case 3819:
					x = 0;
					y = 1;
					break;
				case 3822:
					x = 0;
					y = 2;
					break;
				case 3825:
					x = 0;
					y = 3;
					break;
				case 3828:
					x = 0;
					y = 4;
					break;
				case 3831:
					x = 0;
					y = 5;
					break;
				case 3834:
					x = 0;
					y = 6;
					break;
				case 3837:
					x = 0;
					y = 7;
					break;
				case 3840:
					x = 0;
					y = 8;
					break;
				case 3843:
					x = 0;
					y = 9;
					break;
				case 3846:
					x = 0;
					y = 10;
					break;
				case 3849:
					x = 0;
					y = 11;
					break;
				case 2344:
					x = 1;
					y = 0;
					break;
				case 303:
					x = 1;
					y = 1;
					break;
				case 2346:
					x = 1;
					y = 2;
					break;
				case 292:
					x = 1;
					y = 3;
					break;
				case 2345:
					x = 1;
					y = 4;
					break;
				case 294:
					x = 1;
					y = 5;
					break;
				case 293:
					x = 1;
					y = 6;
					break;
				case 2347:
					x = 1;
					y = 7;
					break;
				case 289:
					x = 1;
					y = 8;
					break;
				case 290:
					x = 1;
					y = 9;
					break;
				case 2359:
					x = 1;
					y = 10;
					break;
				case 2349:
					x = 1;
					y = 11;
					break;
				case 3817:
					x = 2;
					y = 0;
					break;
				case 3820:
					x = 2;
					y = 1;
					break;
				case 3823:
					x = 2;
					y = 2;
					break;
				case 3826:
					x = 2;
					y = 3;
					break;
				case 3829:
					x = 2;
					y = 4;
					break;
				case 3832:
					x = 2;
					y = 5;
					break;
				case 3835:
					x = 2;
					y = 6;
					break;
				case 3838:
					x = 2;
					y = 7;
					break;
				case 3841:
					x = 2;
					y = 8;
					break;
				case 3844:
					x = 2;
					y = 9;
					break;
				case 3847:
					x = 2;
					y = 10;
					break;
				case 3850:
					x = 2;
					y = 11;
					break;
				case 3818:
					x = 3;
					y = 0;
					break;
				case 3821:
					x = 3;
					y = 1;
					break;
				case 3824:
					x = 3;
					y = 2;
					break;
				case 3827:
					x = 3;
					y = 3;
					break;
				case 3830:
					x = 3;
					y = 4;
					break;
				case 3833:
					x = 3;
					y = 5;
					break;
				case 3836:
					x = 3;
					y = 6;
					break;
				case 3839:
					x = 3;
					y = 7;
					break;
				case 3842:
					x = 3;
					y = 8;
					break;
				case 3845:
					x = 3;
					y = 9;
					break;
				case 3848:
					x = 3;
					y = 10;
					break;
				case 3851:
					x = 3;
					y = 11;
					break;
			}
			// Every case that breaks sets both coordinates, so this test passes exactly when the
			// ID had a grid case.
			if (x != -1 && y != -1)
			{
				// t1PotUnlocked must have at least 4 columns of 12 entries for these indices.
				this.t1PotUnlocked[x][y] = true;
				this.potionUnlockedMap[potionID] = true;
			}
		}

		/// <summary>
		/// Assigns an XP value to potionID based on how many entries potionXPMap held before the
		/// call, so the order of calls sets each potion's value. Counts 8 through 55 map to rising
		/// values from 20 to 1261. Any other count gives 0, and then nothing is written.
		/// </summary>
		public void updatePotionXPMap(short potionID)
		{
			int xp = 0;
			// With 10 entries already present the case for 0xa applies, and 25 is stored for this
			// potion.
			int count = this.potionXPMap.Count;
			switch (count)
			{
				case 8:
					xp = 0x14;			//20
					break;
				case 0x9:
					xp = 0x16;			//22
					break;
				case 0xa:
					xp = 0x19;			//25
					break;
				case 0xb:				
					xp = 0x1d;			//29
					break;
				case 0xc:
					xp = 0x22;			//34
					break;
				case 0xd:
					xp = 0x27;			//39
					break;
				case 0xe:
					xp = 0x2d;			//45
					break;
				case 0xf:
					xp = 0x33;			//51
					break;
				case 0x10:
					xp = 0x3b;			//59
					break;
				case 0x11:
					xp = 70;			//70
					break;
				case 0x12:
					xp = 0x52;			//82
					break;
				case 0x13:
					xp = 0x5e;			//94
					break;
				case 20:
					xp = 100;			//100
					break;
				case 0x15:
					xp = 0x6a;			//106
					break;
				case 0x16:
					xp = 0x70;			//112
					break;
				case 0x17:
					xp = 0x77;			//119
					break;
				case 0x18:
					xp = 0x7e;			//126
					break;
				case 0x19:
					xp = 0x86;			//134
					break;
				case 0x1a:
					xp = 0x8e;			//142
					break;
				case 0x1b:
					xp = 150;			//150
					break;
				case 0x1c:
					xp = 160;			//160
					break;
				case 0x1d:
					xp = 0xa9;			//169
					break;
				case 30:
					xp = 0xb3;			//179
					break;
				case 0x1f:
					xp = 0xbd;			//189
					break;
				case 0x20:
					xp = 200;			//200
					break;
				case 0x21:
					xp = 0xd4;			//212
					break;
				case 0x22:
					xp = 0xe0;			//224
					break;
				case 0x23:
					xp = 0xee;			//238
					break;
				case 0x24:
					xp = 0xfc;			//252
					break;
				case 0x25:
					xp = 0x10b;			//267
					break;
				case 0x26:
					xp = 0x11b;			//283
					break;
				case 0x27:
					xp = 0x12d;			//301
					break;
				case 40:
					xp = 0x13f;			//319
					break;
				case 0x29:
					xp = 0x152;			//338
					break;
				case 0x2a:
					xp = 0x166;			//358
					break;
				case 0x2b:
					xp = 0x17b;			//379
					break;
				case 0x2c:
					xp = 400;			//400
					break;
				case 0x2d:
					xp = 0x1bc;			//444
					break;
				case 0x2e:
					xp = 0x1ec;			//492
					break;
				case 0x2f:
					xp = 0x223;			//547
					break;
				case 0x30:
					xp = 0x25f;			//607
					break;
				case 0x31:
					xp = 0x2a2;			//674
					break;
				case 50:
					xp = 0x2ec;			//748
					break;
				case 0x33:
					xp = 0x33e;			//830
					break;
				case 0x34:
					xp = 0x396;			//922
					break;
				case 0x35:
					xp = 0x3fb;			//1023
					break;
				case 0x36:
					xp = 0x46f;			//1135
					break;
				case 0x37:
					xp = 0x4f5;			//1261
					break;
				default:
					xp = 0;
					break;
			}
			// A zero here means the count was outside the table, so the map is left unchanged.
			if (xp != 0)
			{
				this.potionXPMap[potionID] = xp;
			}
		}

		/// <summary>
		/// Handles four toggle hotkeys, and only when adventureMod is on. Each pair of control and
		/// release flags acts as an edge trigger. The action fires on the first update the key is
		/// held, release is then cleared, and it is armed again only after an update with the key
		/// up. Holding the key therefore does not toggle every update.
		/// </summary>
		public override void CheckSTWHotKeys()
		{
			if (!Main.adventureMod)
			{
				return;
			}

			if (this.controlChem)
			{
				if (this.releaseChem)
				{
					// Before switching windows, a fullscreen map is closed with a sound and the
					// quest and travel windows are shut, so only one of these panels stays open.
					if (Main.mapFullscreen)
					{
						Main.mapFullscreen = false;
						Main.PlaySound(11, -1, -1, 1);
					}
					if (Main.questWindow)
					{
						QuestUI.Close();
					}
					if (Main.travelWindow)
					{
						TravelUI.Close();
					}
					// Pressing the key with the hero menu already on category 0 closes it.
					// Otherwise the chemistry tab opens, which also switches away from another
					// hero menu tab.
					if (STWGUI.heroMenuWindow && (HeroMenu.category == 0))
					{
						HeroMenu.Close();
					}
					else
					{
						HeroMenu.OpenChem();
					}
				}
				// Cleared on every held update, whether or not the action fired, so the next press
				// needs the key released first.
				this.releaseChem = false;
			}
			else
			{
				this.releaseChem = true;
			}

			if (this.controlQuests)
			{
				if (this.releaseQuests)
				{
					if (Main.mapFullscreen)
					{
						Main.mapFullscreen = false;
						Main.PlaySound(11, -1, -1, 1);
					}
					// The quest key closes the hero menu on any tab, then toggles the quest window
					// itself.
					if (STWGUI.heroMenuWindow)
					{
						HeroMenu.Close();
					}
					if (Main.travelWindow)
					{
						TravelUI.Close();
					}
					if (Main.questWindow)
					{
						QuestUI.Close();
					}
					else
					{
						QuestUI.Open();
					}
				}
				this.releaseQuests = false;
			}
			else
			{
				this.releaseQuests = true;
			}

			if (this.controlLore)
			{
				if (this.releaseLore)
				{
					if (Main.mapFullscreen)
					{
						Main.mapFullscreen = false;
						Main.PlaySound(11, -1, -1, 1);
					}
					if (Main.questWindow)
					{
						QuestUI.Close();
					}
					if (Main.travelWindow)
					{
						TravelUI.Close();
					}
					// Category 2 is the tab this key toggles, in the same way as category 0 for
					// chemistry.
					if (STWGUI.heroMenuWindow && (HeroMenu.category == 2))
					{
						HeroMenu.Close();
					}
					else
					{
						HeroMenu.OpenLore();
					}
				}
				this.releaseLore = false;
			}
			else
			{
				this.releaseLore = true;
			}

			if (this.controlGameTips)
			{
				if (this.releaseGameTips)
				{
					if (Main.mapFullscreen)
					{
						Main.mapFullscreen = false;
						Main.PlaySound(11, -1, -1, 1);
					}
					if (Main.questWindow)
					{
						QuestUI.Close();
					}
					if (Main.travelWindow)
					{
						TravelUI.Close();
					}
					// Category 4 is toggled here. Opening shows the tip stored in lastGameTip,
					// which is the last skill to give its first XP in UpdateExperience.
					if (STWGUI.heroMenuWindow && (HeroMenu.category == 4))
					{
						HeroMenu.Close();
					}
					else
					{
						HeroMenu.OpenGameTip(this.lastGameTip);
					}
				}
				this.releaseGameTips = false;
			}
			else
			{
				this.releaseGameTips = true;
			}
		}

		/// <summary>
		/// Clears the set-bonus and status flags, so each stays true only if other code sets it
		/// again after this reset.
		/// </summary>
		public override void ResetEffectsSTW()
		{
			ShadowDamage = false;
			ShadowSet = false;
			MeteorSetMelee = false;
			MeteorSetMagic = false;
			MeteorSetRange = false;
			ObsidianSet = false;
			HellstoneSet = false;
            biomeResist = false;
			SummoningSickness = false;
		}

		/// <summary>
		/// Recomputes the bonus slot count from zero on each call, so it does not add up across
		/// calls. A MushroomPicking quest status of 999 grants exactly one extra slot.
		/// </summary>
		public override void UpdateAccessorySlotsSTW()
		{
			this.extraAccessory = true;
			this.extraAccessorySlots = 0;
			if (questStatusMap[STWQuestID.MushroomPicking] == 999)
			{
				++this.extraAccessorySlots;
			}
		}

		/// <summary>
		/// Applies stats from the base accessory slots plus extraAccessorySlots, using the count
		/// last set by UpdateAccessorySlotsSTW. The armor array must be at least that long.
		/// </summary>
		public override void UpdateEquipsSTW(int i)
		{
			for (int slot = 0; slot < this.baseNumAccessories + this.extraAccessorySlots; slot++)
			{
				// Defense and life regen from each slot are added to what has already built up, so
				// they stack across slots.
				this.statDefense += this.armor[slot].defense;
				this.lifeRegen += this.armor[slot].lifeRegen;
				int equipmentID = this.armor[slot].type;
				// This ID gives the double-jump flag only while the item has charges left.
				if ((equipmentID == 53) && (this.armor[slot].charges > 0))
				{
					this.doubleJumpCloud = true;
				}
				// Each of these five IDs adds 0.05 move speed on its own, so equipping several
				// stacks the bonus.
				if (equipmentID == 102)
				{
					this.moveSpeed += 0.05f;
				}
				if (equipmentID == 3882)
				{
					this.moveSpeed += 0.05f;
				}
				if (equipmentID == 3881)
				{
					this.moveSpeed += 0.05f;
				}
				if (equipmentID == 101)
				{
					this.moveSpeed += 0.05f;
				}
				if (equipmentID == 100)
				{
					this.moveSpeed += 0.05f;
				}
				// This is an assignment, not an addition, so the run speed is 6 regardless of
				// other items in the loop.
				if (equipmentID == 4038)
				{
					this.accRunSpeed = 6f;
				}
				// Sets several info accessory fields at once from a single item.
				if (equipmentID == 3123)
				{
					this.accWatch = 3;
					this.accDepthMeter = 1;
					this.accCompass = 1;
					this.accWeatherRadio = true;
				}
			}
		}

	}
}
