/*
 * Static hooks that give this mod's projectiles their stats, per-tick behaviour, hit effects and
 * death effects, all keyed on the numeric projectile type or aiStyle. Default stats are set by
 * type first, and some types get later adjustments once loaded or spawned. During play, STWAI
 * scans nearby tiles for breakable crystals and braziers and drives the hovering travel
 * indicators, which use HoverAI and PlayAnimation. Everything reads and writes shared game state
 * held in Main (players, tiles, current map, dust, random source). For the indicators,
 * SetFrameCounts must have registered their frame counts before PlayAnimation cycles them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Terraria.STW.Map;
using Terraria.STWID;
using Microsoft.Xna.Framework;
namespace Terraria.STW
{
	/// <summary>
	/// Derives from Projectile, but almost every member is static and works on a Projectile passed
	/// in; MinionAI is the only instance member.
	/// </summary>
	public class STWProjectile : Projectile
	{
		//Apply projectile default stats
		public static void SetDefaultsSTW(Projectile proj)
		{
			// Each branch matches one exact type id, so the order of branches does not matter. Ids
			// 662–680 are arrows, 683–694 spears, 695–715 boomerangs, and a few single ids follow.
			// Every type in a family gets identical stats apart from its name, so a change to one
			// family member usually has to be repeated across the rest.
			if (proj.type == 662) {
				proj.name = "Copper Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 663) {
				proj.name = "Tin Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 664) {
				proj.name = "Iron Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 665) {
				proj.name = "Lead Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 666) {
				proj.name = "Silver Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 667) {
				proj.name = "Tungsten Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 668) {
				proj.name = "Gold Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 669) {
				proj.name = "Platinum Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 670) {
				proj.name = "Demonite Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 671) {
				proj.name = "Crimtane Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 672) {
				proj.name = "Hellstone Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 673) {
				proj.name = "Cobalt Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 674) {
				proj.name = "Palladium Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 675) {
				proj.name = "Mythril Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 676) {
				proj.name = "Orichalcum Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 677) {
				proj.name = "Adamantite Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 678) {
				proj.name = "Titanium Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 679) {
				proj.name = "Hallowed Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 680) {
				proj.name = "Shroomite Arrow";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 1;
				proj.friendly = true;
				proj.ranged = true;
			} else if (proj.type == 683) {
				// Spears get a penetrate of -1, ignore tiles, are hidden and use ownerHitCheck;
				// aiStyle 19 is shared by every spear id.
				proj.name = "Copper Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 684) {
				proj.name = "Tin Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 685) {
				proj.name = "Iron Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 686) {
				proj.name = "Lead Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 687) {
				proj.name = "Silver Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 688) {
				proj.name = "Tungsten Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 689) {
				proj.name = "Gold Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 690) {
				proj.name = "Platinum Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 694) {
				// Id 694 sits before 691–693 in the chain; since matching is by equality, the
				// position has no effect.
				proj.name = "Demonite Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 691) {
				proj.name = "Meteorite Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 692) {
				proj.name = "Obsidian Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 693) {
				proj.name = "Molten Spear";
				proj.width = 18;
				proj.height = 18;
				proj.aiStyle = 19;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.tileCollide = false;
				proj.scale = 1.2f;
				proj.hide = true;
				proj.ownerHitCheck = true;
				proj.melee = true;
			} else if (proj.type == 695) {
				// Boomerangs differ from arrows in being 22x22, using aiStyle 3 and having
				// penetrate -1, while still flagged ranged.
				proj.name = "Copper Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 696) {
				proj.name = "Tin Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 697) {
				proj.name = "Iron Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 698) {
				proj.name = "Lead Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 699) {
				proj.name = "Silver Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 700) {
				proj.name = "Tungsten Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 701) {
				proj.name = "Gold Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 702) {
				proj.name = "Platinum Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 703) {
				proj.name = "Demonite Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 704) {
				proj.name = "Crimtane Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 705) {
				proj.name = "Meteorite Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 706) {
				proj.name = "Obsidian Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 707) {
				proj.name = "Hellstone Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 708) {
				proj.name = "Cobalt Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 709) {
				proj.name = "Palladium Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 710) {
				proj.name = "Mythril Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 711) {
				proj.name = "Orichalcum Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 712) {
				proj.name = "Adamantite Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 713) {
				proj.name = "Titanium Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 714) {
				proj.name = "Hallowed Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 715) {
				proj.name = "Chlorophyte Boomerang";
				proj.width = 22;
				proj.height = 22;
				proj.aiStyle = 3;
				proj.friendly = true;
				proj.penetrate = -1;
				proj.ranged = true;
			} else if (proj.type == 735) {
				// An alpha of 255 sets the spark to the maximum transparency value.
				proj.name = "Copper Wand Spark";
				proj.width = 10;
				proj.height = 10;
				proj.aiStyle = 2;
				proj.friendly = true;
				proj.magic = true;
				proj.alpha = 255;
			} else if (proj.type == 754) {
				// The three indicator types take an aiStyle equal to their own type id, which is
				// what routes them to their branches in STWAI. timeLeft is multiplied rather than
				// assigned, so the result depends on whatever timeLeft held before this call.
				proj.name = "Up Arrow";
				proj.width = 22;
				proj.height = 30;
				proj.aiStyle = 754;
				proj.friendly = true;
				proj.tileCollide = false;
				proj.penetrate = -1;
				proj.timeLeft *= 5;
				proj.ignoreWater = true;
			} else if (proj.type == 755) {
				proj.name = "Down Arrow";
				proj.width = 22;
				proj.height = 30;
				proj.aiStyle = 755;
				proj.friendly = true;
				proj.tileCollide = false;
				proj.penetrate = -1;
				proj.timeLeft *= 5;
				proj.ignoreWater = true;
			} else if (proj.type == 756) {
				proj.name = "Up and Down Arrows";
				proj.width = 22;
				proj.height = 30;
				proj.aiStyle = 756;
				proj.friendly = true;
				proj.tileCollide = false;
				proj.penetrate = -1;
				proj.timeLeft *= 5;
				proj.ignoreWater = true;
			} else if (proj.type == 758) {
				// The torch is the only type here marked netImportant and given a fixed lifetime
				// of 1800 ticks and a light level of 1.
				proj.netImportant = true;
				proj.name = "Torch";
				proj.width = 6;
				proj.height = 6;
				proj.aiStyle = 14;
				proj.penetrate = -1;
				proj.alpha = 75;
				proj.light = 1f;
				proj.timeLeft = 1800;
			} else {
				// Any type id not listed, including gaps such as 681–682 or 716–734, is
				// deactivated instead of being left with unset stats.
				proj.active = false;
			}
		}
		//Modified projectile stats
		public static void ModProjectileSTW(Projectile proj)
		{
			//Riptide modifications
			if (proj.type == 98) {
				//Different direction and no light
				if (Main.currentMap == Main.Sivania) {					
					// Tile coordinates come from dividing the pixel position by 16 after the cast
					// to int; a projectile whose top-left tile falls in this area is pushed right
					// at 2.75 and loses its light.
					Area swordMonsterStartArea = new Area(2900, 1155, 3002, 1172);//From Sword Monster
					if (swordMonsterStartArea.containsLocation((int)proj.position.X / 16, (int)proj.position.Y / 16)) {
						proj.velocity.X = 2.75f;
						proj.light = 0f;
					}
					// A second area reverses the push to the left at -2.25; light is left
					// unchanged here.
					Area swordMonsterMiddleArea = new Area(3148, 904, 3372, 908);//From RIGHT Sword Monster early at Celestial Plateau
					if (swordMonsterMiddleArea.containsLocation((int)proj.position.X / 16, (int)proj.position.Y / 16)) {
						proj.velocity.X = -2.25f;
					}
				}
			}
			//Arrow magic and ranged bonus
			if (proj.type == 118) {
				// Only the client that owns the projectile re-flags it, based on the item
				// currently selected. Magic is checked before ranged, so an item flagged as both
				// makes the projectile magic; melee is cleared in either case, which matters
				// because getSkillType checks melee first.
				if (proj.owner == Main.myPlayer) {
					//Arrow Magic spell is active
					if (Main.player[proj.owner].inventory[Main.player[proj.owner].selectedItem].magic) {
						proj.melee = false;
						proj.magic = true;
					}
					//Shooting with Sniper Rifle, not arrow magic
					else if (Main.player[proj.owner].inventory[Main.player[proj.owner].selectedItem].ranged) {
						proj.melee = false;
						proj.ranged = true;
					}
				}
			}
		}

		//Set frame counts of any projectiles
		public static void SetFrameCounts()
		{
			// Eight frames for each travel indicator; PlayAnimation wraps at this count, so it
			// must be set before those projectiles animate.
			Main.projFrames[754] = 8;//Falling up arrow
			Main.projFrames[755] = 8;//Falling down arrow
			Main.projFrames[756] = 8;//Falling up and down arrow
		}
		//Defaults change after proj has loaded
		public static void UpdateDefaultsSTW(Projectile proj)
		{
			// Adjustments applied after defaults have loaded: type 19 counts as ranged instead of
			// melee, type 504 hits once and lasts 120 ticks, and type 98 gets a faint light of
			// 0.1.
			if (proj.type == 19) {
				proj.melee = false;
				proj.ranged = true;
			}
			if (proj.type == 504) {
				proj.penetrate = 1;
				proj.timeLeft = 120;
			}
			if (proj.type == 98) {
				proj.light = 0.1f;
			}
		}
	
		//Status NPC 
		public static void StatusNPCSTW(Projectile proj, int npc)
		{
			// Types 504 and 2 apply no status to NPCs at all; every other type falls through to
			// the normal StatusNPC.
			if (proj.type == 504) {
				
			} else if (proj.type == 2) {
				
			} else {
				proj.StatusNPC(npc);
			}
		}
		//Status player 
		public static void StatusPlayerSTW(Projectile proj, int player)
		{
			//Cobalt Javelin
			if (proj.type == 98) {
				//No status in island default map
				if (Main.worldID == 1180627441) {
					// For these two types and their matching world ids the method returns before
					// StatusPlayer, so no status is applied; all other cases reach StatusPlayer.
					return;
				}
			}
			//Wet Yoyo
			if (proj.type == 96) {
				//No status in Yoyoman prestige
				if (Main.worldID == 270290441) {
					return;
				}
			}
			
			//Run normal status
			proj.StatusPlayer(player);
		}
		//Fishing check
		public static void FishingCheckSTW(Projectile proj)
		{
			// Fishing works from the tile under the projectile's centre, 16 pixels per tile.
			int caughtFish = 0;
			int tileX = (int)proj.Center.X / 16;
			int tileY = (int)proj.Center.Y / 16;
			Location fishingLoc = new Location(tileX,tileY);
	
			// Fish lists from every area of the current map that contains the location are
			// concatenated, so overlapping areas can list a fish twice and double its chance of
			// being drawn.
			List<int> fishCatch = new List<int>();
			//Get player fishing level
			int fishingLevel = Main.player[proj.owner].FishingLevel();
			//No fishing level in area
			if (fishingLevel == 0) {
				// A fishing level of 0 ends the attempt before any area is checked, leaving the
				// projectile unchanged.
				return;
			}
			//Get fish
			foreach (Tuple<Area,List<int>> t in Main.currentMap.fishLocations) {
				//Check if player is in area
				if (fishingLoc.isInArea(t.Item1)) {
					//Get all valid fish based on player's fishing level
					fishCatch.AddRange(t.Item2);
				}
			}
			//Choose a random fish
			while (caughtFish == 0 && fishCatch.Count != 0) {
				//Get random fish from possible fish
				caughtFish = fishCatch[Main.rand.Next(fishCatch.Count)];
				//If fish is a special fish, check quest
				if (Main.anglerQuestItemNetIDs.Contains(caughtFish) && !Main.player[proj.owner].fishChallenge2.Contains(caughtFish)) {
					//Not part of a current challenge
					fishCatch.Remove(caughtFish);
					// List.Remove drops only the first occurrence, so a fish listed twice can be
					// drawn and rejected again; the loop still ends once the list is empty.
					caughtFish = 0;//Skip
					continue;
				}
				if (Main.anglerQuestItemNetIDs.Contains(caughtFish) && Main.player[proj.owner].fishingTimer <= 0) {
					//No challenge time left
					fishCatch.Remove(caughtFish);
					caughtFish = 0;//Skip
					continue;
				}
				//If fish is not at level 0, check player's fish level
				if (!(XP.fishingLevelNeeded(caughtFish) <= Main.player[proj.owner].fishingLvl)) {
					// A drawn fish above the player's fishingLvl ends the attempt with no catch
					// rather than drawing again.
					caughtFish = 0;
					break;
				}
			}
			//Fish was found
			if (caughtFish > 0) {
				// Random.Next excludes the upper bound, so the base lies from -180 to -61 and the
				// fishing level is subtracted; a draw of -100 with level 5 stores -105. The caught
				// id goes to localAI[1], and netUpdate marks the projectile for syncing.
				proj.ai[1] = Main.rand.Next(-180, -60) - fishingLevel;
				proj.localAI[1] = caughtFish;
				proj.netUpdate = true;
			}
		}
		
		private static void checkCrystalCollision(Projectile proj)
		{
			// The tile box spans one tile before the hitbox and up to two past it, with exclusive
			// ends. A projectile at X 160 with width 10 gives startX 9 and endX 12, so columns
			// 9–11 are scanned.
			int startX = (int)(proj.position.X / 16f) - 1;
			int endX = (int)((proj.position.X + (float)proj.width) / 16f) + 2;
			int startY = (int)(proj.position.Y / 16f) - 1;
			int endY = (int)((proj.position.Y + (float)proj.height) / 16f) + 2;
			// Clamping keeps the indices inside the tile array near world edges; an end clamped to
			// the last index excludes that last row or column because the loops use <.
			startX = Utils.Clamp<int>(startX, 0, Main.maxTilesX - 1);
			endX = Utils.Clamp<int>(endX, 0, Main.maxTilesX - 1);
			startY = Utils.Clamp<int>(startY, 0, Main.maxTilesY - 1);
			endY = Utils.Clamp<int>(endY, 0, Main.maxTilesY - 1);
			
			//Check crystal break timer
			if (proj.owner == Main.myPlayer && Main.player[Main.myPlayer].crystalTimer == 0)
			{
				//Check crystals
				for (int x = startX; x < endX; x++)
				{
					for (int y = startY; y < endY; y++)
					{
						//Check valid tile
						if (Main.tile[x, y] == null) {
							continue;
						}
						//Check for a crystal
						if (Main.tile[x, y].type == 385) {
							//Soul Shine
							if (Main.currentMap.MAP_ID == 270290441) {
								//Loop through areas
								foreach (Area a in TutorialIsland.crystalAreas) {
									//Check if touching crystal
									if (a.containsLocation(x, y)) {
										//Increase damage
										STWMap.increaseDamage(a);
										// The delay is 30 ticks, except for projectiles that
										// ignore tiles, which take the held item's useTime. A
										// useTime of 20 is raised to 50, while 45 stays 45.
										int breakDelay = 30;
										//Falling - always full damage
										if (proj.tileCollide == false) {
											//Weapon is faster than full damage crystal
											breakDelay = Main.player[Main.myPlayer].inventory[Main.player[Main.myPlayer].selectedItem].useTime;
											if (breakDelay < 30) {
												breakDelay += 30;
											}
										}
										// This block only runs while crystalTimer is 0, so adding
										// the delay amounts to setting it; no further crystal hits
										// register until the timer returns to 0.
										Main.player[Main.myPlayer].crystalTimer += breakDelay;
										// Returning after the first matching crystal means each
										// call damages at most one area.
										return;
									}
								}
							}
						} else if (Main.tile[x, y].type == 161 && !Main.tile[x, y].inActive()) {
							
							//Odin's Fjord
							if (Main.currentMap.MAP_ID == 1307983451) {
								//Loop through areas
								foreach (Area a in OdinsFjord.breakableAreas) {
									//Check if touching crystal
									if (a.containsLocation(x, y)) {
										//Increase damage
										STWMap.increaseDamage(a);
										int breakDelay = 30;
										//Falling - always full damage
										if (proj.tileCollide == false) {
											//Weapon is faster than full damage crystal
											breakDelay = Main.player[Main.myPlayer].inventory[Main.player[Main.myPlayer].selectedItem].useTime;
											if (breakDelay < 30) {
												breakDelay += 30;
											}
										}
										Main.player[Main.myPlayer].crystalTimer += breakDelay;
										return;
									}
								}
							}
						}
					}
				}
			}
		}
	
		//Projectile killed
		public static void Kill(Projectile proj)
		{
			// Arrow types 662–680 make a sound and ten dust particles of style 7 when they die.
			if (proj.type >= 662 && proj.type <= 680) {
				Main.PlaySound(0, (int)proj.position.X, (int)proj.position.Y, 1);
				for (int o = 0; o < 10; o++) {
					Dust.NewDust(new Vector2(proj.position.X, proj.position.Y), proj.width, proj.height, 7, 0f, 0f, 0, default(Color), 1f);
				}
			}
			//Drop Ammo
			int droppedItem = -1;
			// Each arrow type has a one-in-three chance to drop its item; ids run in step, with
			// item id equal to 3797 plus (type − 662). Only one condition can match per call, so
			// at most one item drops.
			if (proj.type == 662 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3797, 1, false, 0, false, false);
			}
			if (proj.type == 663 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3798, 1, false, 0, false, false);
			}
			if (proj.type == 664 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3799, 1, false, 0, false, false);
			}
			if (proj.type == 665 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3800, 1, false, 0, false, false);
			}
			if (proj.type == 666 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3801, 1, false, 0, false, false);
			}
			if (proj.type == 667 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3802, 1, false, 0, false, false);
			}
			if (proj.type == 668 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3803, 1, false, 0, false, false);
			}
			if (proj.type == 669 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3804, 1, false, 0, false, false);
			}
			if (proj.type == 670 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3805, 1, false, 0, false, false);
			}
			if (proj.type == 671 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3806, 1, false, 0, false, false);
			}
			if (proj.type == 672 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3807, 1, false, 0, false, false);
			}
			if (proj.type == 673 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3808, 1, false, 0, false, false);
			}
			if (proj.type == 674 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3809, 1, false, 0, false, false);
			}
			if (proj.type == 675 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3810, 1, false, 0, false, false);
			}
			if (proj.type == 676 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3811, 1, false, 0, false, false);
			}
			if (proj.type == 677 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3812, 1, false, 0, false, false);
			}
			if (proj.type == 678 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3813, 1, false, 0, false, false);
			}
			if (proj.type == 679 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3814, 1, false, 0, false, false);
			}
			if (proj.type == 680 && Main.rand.Next(3) == 0){
				droppedItem = Item.NewItem((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height, 3815, 1, false, 0, false, false);
			}
			// Only when netMode is 1 and an item was actually created is message 21 sent with that
			// item's index.
			if (Main.netMode == 1 && droppedItem >= 0)
			{
				NetMessage.SendData(21, -1, -1, "", droppedItem, 1f, 0f, 0f, 0, 0, 0);
			}
		}
		
		//Heal owner from damage dealt
		public static void CrimsonLifesteal(Projectile proj, int damage)
		{
			if (Main.player[proj.owner].crimsonRegen == true) {
				// The heal is 5% of damage plus 0.25, truncated. Damage 40 gives 2.25, healing 2;
				// damage 10 gives 0.75, healing nothing. Life is then capped at statLifeMax2.
				float healAmount = (float)(damage * 0.05f + 0.25f);
				Main.player[proj.owner].statLife += (int)healAmount;
				if (Main.player[proj.owner].statLife > Main.player[proj.owner].statLifeMax2) {
					Main.player[proj.owner].statLife = Main.player[proj.owner].statLifeMax2;
				}
			}
		}
		//AI Changes
		public static bool STWAI(Projectile proj) 
		{
			//Minion calculations
			if (proj.minion == true) {
				// Minions hand all of their AI to STWMinion.MinionAI and skip the crystal, brazier
				// and indicator logic below.
				return STWMinion.MinionAI(proj);
			} else {
				//Breakable crystals (wall)	
				if (proj.minion == false && proj.owner == Main.myPlayer) {
					//Crystals
					checkCrystalCollision(proj);	
				}
				//Arrow collision
				if (proj.type == 2) {
					// Type 2 scans tiles within one extra tile of its hitbox on every side, and
					// always returns false whether or not anything was hit.
					Rectangle projRect = new Rectangle((int)proj.position.X, (int)proj.position.Y, proj.width, proj.height);
					int startX = (int)((proj.position.X - 16) / 16);
					int endX = (int)((proj.position.X + proj.width + 16) / 16) + 1;
					int startY = (int)((proj.position.Y - 16) / 16);
					int endY = (int)((proj.position.Y + proj.height + 16) / 16) + 1;
					startX = Utils.Clamp<int>(startX, 0, Main.maxTilesX - 1);
					endX = Utils.Clamp<int>(endX, 0, Main.maxTilesX - 1);
					startY = Utils.Clamp<int>(startY, 0, Main.maxTilesY - 1);
					endY = Utils.Clamp<int>(endY, 0, Main.maxTilesY - 1);
					for (int x = startX; x < endX; x++)
					{
						for (int y = startY; y < endY; y++)
						{
							//Check valid tile
							if (Main.tile[x,y] == null) {
								continue;
							}
							//Tutorial Brazier
							if (Main.tile[x, y].type == 473) {
								//Get brazier frame
								int styleOffset = Main.tile[x, y].frameX % 54 / 18;//tileFrameX = style
								// Both objects use 18-pixel frames. For this 3x3 brazier, frameX
								// 36 gives column 2, and frameY 72 gives 72 % 54 = 18, which is
								// row 1. Subtracting those offsets finds the top-left tile.
								int frameOffset = Main.tile[x, y].frameY % 54 / 18;//tileFrameY = frame
								int originX = x - styleOffset;//tileTargetX = X
								int originY = y - frameOffset;//tileTargetY = Y
								int frameChange = 0;//Frame change
								//Check if lit
								if (Main.tile[originX, originY].frameY >= 54) {
									// A top-left frameY of 54 or more means the object uses its
									// second frame set; shifting all nine tiles by -54 moves it to
									// the first set. A frameY below 54 returns at once without
									// changes.
									frameChange = -54;//Unlit
								} else {
									return false;//Already lit
								}
								//Set tiles frameY(182)
								for (int i = originX; i < originX + 3; i++) {
									for (int j = originY; j < originY + 3; j++) {
										// Every tile of the 3x3 object is shifted, so each must
										// exist; the null check only covered the tile that was
										// hit.
										Main.tile[i,j].frameY = (short)(Main.tile[i,j].frameY + frameChange);
										
										//Only send to hitting player
										if (proj.owner == Main.myPlayer) {
											// Quest progress only advances on the owning client,
											// while stage 6 of the quest is active and its fifth
											// data value is positive.
											short stwTutorialBrazierQuest = Main.player[Main.myPlayer].questStatusMap[STWQuestID.TutorialTroubles];
											if (stwTutorialBrazierQuest == 6 &&
												Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][4] > 0) {
												//Softwall & 1 burner lit
												if (Main.currentMap == Main.TutorialIsland) {
													// The two tile-state conditions are mutually
													// exclusive on one tile's frameY, and each requires
													// an exact stage counter before incrementing it. As
													// a result, each message shows once even though this
													// runs for all nine tiles.
													if (Main.tile[3590, 369].frameY < 72 && Main.tile[3602, 362].frameY >= 72)
													{
														if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][4] == 1) {
															Main.NewText("You see another brazier needing lit past the first...");
															Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][4] += 1;
														}
													}
													//Softwall & 2 burners lit
													if (Main.tile[3590, 369].frameY < 72 && Main.tile[3602, 362].frameY < 72 &&
													    Main.tile[3612, 357].frameY >= 72) {
														if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][4] == 2) {
															Main.NewText("Another brazier needs lit. Use a charged shot to reach it.");
															Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][4] += 1;
														}
													}
												}
											}
										}
									}
								}
								// After lighting one brazier the scan stops, so a single arrow
								// lights at most one object per tick.
								return false;
							}
							//Odin's Fjord - Gamble Menu
							if (Main.tile[x, y].type == 215) {
								//Get brazier frame
								int styleOffset = Main.tile[x, y].frameX % 54 / 18;//tileFrameX = style
								// This 3x2 object uses frameY % 36 for its row; a top-left frameY
								// of 36 or more is shifted down by 36 across all six tiles.
								int frameOffset = Main.tile[x, y].frameY % 36 / 18;//tileFrameY = frame
								int originX = x - styleOffset;//tileTargetX = X
								int originY = y - frameOffset;//tileTargetY = Y
								int frameChange = 0;//Frame change
								//Check if lit
								if (Main.tile[originX, originY].frameY >= 36) {
									frameChange = -36;//Unlit
								} else {
									return false;//Already lit
								}
								//Set tiles frameY(182)
								for (int i = originX; i < originX + 3; i++) {
									for (int j = originY; j < originY + 2; j++) {
										Main.tile[i,j].frameY = (short)(Main.tile[i,j].frameY + frameChange);
									}
								}
								return false;
							}
						}
					}
					// Type 2 ends here whether or not a tile matched, so it never reaches the
					// indicator, pixie or torch branches.
					return false;
				}
			}
			
			//Up Arrow
			if (proj.aiStyle == 754) {
				// The up indicator removes itself when no upward route exists, or when some route
				// is open both ways, which the combined indicator shows instead.
				var owner = Main.player[proj.owner];
				//No way up
				if (!owner.canTeleportUp && !owner.canExitWorldUp && !owner.canEnterInstanceUp) {
					proj.Kill();
					return true;
				}
				//Both ways open - shown by the up and down arrows
				if ((owner.canTeleportUp && owner.canTeleportDown) || (owner.canExitWorldUp && owner.canExitWorldDown) ||
				    (owner.canEnterInstanceUp && owner.canEnterInstanceDown)) {
					proj.Kill();
					return true;
				}
				HoverAI(proj, 6);
				return true;
			}
			//Down Arrow
			if (proj.aiStyle == 755) {
				// Mirror of the up indicator, using the downward flags.
				var owner = Main.player[proj.owner];
				//No way down
				if (!owner.canTeleportDown && !owner.canExitWorldDown && !owner.canEnterInstanceDown) {
					proj.Kill();
					return true;
				}
				//Both ways open - shown by the up and down arrows
				if ((owner.canTeleportUp && owner.canTeleportDown) || (owner.canExitWorldUp && owner.canExitWorldDown) ||
				    (owner.canEnterInstanceUp && owner.canEnterInstanceDown)) {
					proj.Kill();
					return true;
				}
				HoverAI(proj, 6);
				return true;
			}
			//Up and Down Arrows
			if (proj.aiStyle == 756) {
				// The combined indicator lives only while at least one route type is open both up
				// and down, so at most one of the three indicators survives for a given set of
				// flags.
				var owner = Main.player[proj.owner];
				//Only shown while both ways are open
				if (!((owner.canTeleportUp && owner.canTeleportDown) || (owner.canExitWorldUp && owner.canExitWorldDown) ||
				      (owner.canEnterInstanceUp && owner.canEnterInstanceDown))) {
					proj.Kill();
					return true;
				}
				HoverAI(proj, 6);
				return true;
			}
			//Up Pixie
			if (proj.type == 654) {
				//Get direction
				int projFlipX = Math.Sign(proj.velocity.X);
				// With ai[0] at 0, ai[1] counts ticks and the pixie dies at 30. Kill is called
				// without returning, so the dust below is still spawned on that final tick.
				if (proj.ai[0] == 0f) {
					proj.ai[1] += 1f;
					if(proj.ai[1] >= 30f) {
						proj.Kill();
					}
					for (int dustIndex = 0; dustIndex < 3; dustIndex++) {
						int dustId = Dust.NewDust(proj.position, proj.width, proj.width, 92, 0f, 0f, 100, default(Color), 1f);
						Main.dust[dustId].scale = 0.1f + Main.rand.Next(5) * 0.1f;
						Main.dust[dustId].fadeIn = 1.5f + Main.rand.Next(5) * 0.1f;
						Main.dust[dustId].noGravity = true;
						// Each dust is placed at the rear edge: half the width behind the centre,
						// rotated to the projectile's heading and stretched by 1.1.
						Main.dust[dustId].position = proj.Center + Utils.RotatedBy(new Vector2((float)(-(float)proj.width) / 2f, 0f), (double)proj.rotation, default(Vector2)) * 1.1f;
					}
				}
				return true;
			} 
			//Arrow Torch
			if (proj.type == 758) {
				// The torch dies as soon as it is wet; dust is still spawned on that tick, and it
				// always returns false.
				if (proj.wet) {
					proj.Kill();
				}
				int dustId = Dust.NewDust(proj.position, proj.width, proj.width, 6, 0f, 0f, 255, default(Color), 1f);
				Main.dust[dustId].noGravity = true;
				Main.dust[dustId].position = proj.Center;
				return false;
			}
			return false;
		}
		//Starwrath Up/Down/Both ai1s
		public static void HoverAI(Projectile proj, int speed = 6) 
		{
			// The indicator sits centred on the owner 40 pixels above, including gfxOffY. Under
			// reversed gravity 120 is added, putting it 80 below the centre, and it rotates by
			// about pi to draw upside down.
			proj.position.X = Main.player[proj.owner].Center.X - (proj.width / 2);
			proj.position.Y = Main.player[proj.owner].Center.Y - (proj.height / 2) + Main.player[proj.owner].gfxOffY - 40;
			
			//Flip upside down with gravity
			if (Main.player[proj.owner].gravDir == -1f) {
				//Fall farther down
				proj.position.Y += 120;
				//Draw upside down
				proj.rotation = 3.14f;
			} else {
				proj.rotation = 0;
			}
			// Position is truncated to whole pixels each tick.
			proj.position.X = (int) proj.position.X;
			proj.position.Y = (int) proj.position.Y;
			//Play Animation - Returns if off
			PlayAnimation(proj, speed);
		}

		//Play an animation for a set duration between frames
		public static void PlayAnimation(Projectile proj, int speed = 6) 
		{
			// The frame advances once frameCounter exceeds speed, so with speed 6 each frame shows
			// for 7 ticks; 8 frames make a 56-tick loop.
			proj.frameCounter += 1;
			//Next animation
			if (proj.frameCounter > speed)	{
				//Next frame
				proj.frame += 1;
				//Reset duration
				proj.frameCounter = 0;
			}
			//Last frame, but reset
			if (proj.frame >= Main.projFrames[proj.type]) {
				proj.frame = 0;
			}
			//Just incase its on a wierd frame
			if (proj.frame < 0) {
				proj.frame = Main.projFrames[proj.type];
			}
		}
		//Create projectile from weapon, fully accurate to terraria
		public static void createWeaponProjectile(STWPlayer player, Item item, int projectileType) 
		{
			// Aims from the rotated mounted centre toward the mouse in world coordinates, found by
			// adding screenPosition to the screen-space mouse position.
			Vector2 origin = player.RotatedRelativePoint(player.MountedCenter, true);
 			int damage = item.damage;
 			float knockBack = item.knockBack;
 			float shootSpeed = item.shootSpeed;

 			float speedX = (float) (Main.mouseX + (double) Main.screenPosition.X - (double) origin.X);
 			float speedY = (float) (Main.mouseY + (double) Main.screenPosition.Y - (double) origin.Y);
 			// With reversed gravity the screen is flipped, so the mouse Y is mirrored across the
 			// screen height before the offset is taken.
 			if (player.gravDir == -1f) 
 				speedY = Main.screenPosition.Y + Main.screenHeight - Main.mouseY - origin.Y;
 			float speedScale = (float) Math.Sqrt(speedX * (double) speedX + speedY * (double) speedY);
 			// A zero or NaN offset falls back to a horizontal shot in the facing direction at full
 			// shootSpeed. Otherwise the scale normalises the offset: an offset of (30, 40) has
 			// length 50, so with shootSpeed 10 the scale is 0.2 and the velocity becomes (6, 8).
 			if ((float.IsNaN(speedX) && float.IsNaN(speedY)) || (speedX == 0.0f && speedY == 0.0f)) {
 				speedX = (float) player.direction;
 				speedY = 0.0f;
 				speedScale = shootSpeed;
 			} else {
 				speedScale = shootSpeed / speedScale;
 			}
 			if (item.type == 1929 || item.type == 2270) {
 				// The spread is divided by the scale before scaling is applied, so after
 				// multiplication each component shifts by r × 0.03, with r from -50 to 50. That is
 				// at most 1.5 pixels per tick, whatever the shootSpeed.
 				speedX = speedX + Main.rand.Next(-50, 51) * 0.03f / speedScale;
 				speedY = speedY + Main.rand.Next(-50, 51) * 0.03f / speedScale;
 			}
 			speedX = speedX * speedScale;
 			speedY = speedY * speedScale;
 			// The new projectile is owned by the player's whoAmI with both ai values at 0, and is
 			// then passed to the player's own ModProjectileSTW.
 			int proj = Projectile.NewProjectile(origin.X, origin.Y, speedX, speedY, projectileType, damage, knockBack, player.whoAmI, 0.0f, 0.0f);
			player.ModProjectileSTW(Main.projectile[proj]);
		}


		//Get proper skill type
		public static Skill getSkillType(Projectile proj)
		{			
			// Flags are checked in a fixed order: melee, then magic, ranged and minion. A
			// projectile flagged as more than one class reports the first match, and one with none
			// reports Combat.
			if (proj.melee) {
				return Skill.Melee;
			}
			if (proj.magic) {
				return Skill.Magic;
			}
			if (proj.ranged) {
				return Skill.Range;
			}
			if (proj.minion) {//Owning Player's minion check
				return Skill.Summoning;
			}
			return Skill.Combat;
		}

		//Ellipse check
		public static bool isPointInEllipse(Vector2 p, Rectangle myEllipse) 
		{
			// Applies the standard ellipse test, (dx/rx)² + (dy/ry)² ≤ 1. For a 100x50 rectangle
			// at the origin, the point (75, 25) gives 625/2500 + 0 = 0.25, so it is inside.
			float distX = p.X - myEllipse.Center.X;
			float distY = p.Y - myEllipse.Center.Y;
			distX *= distX;
			distY *= distY;
			// Width/2 and Height/2 are integer divisions done before conversion, so an odd width
			// of 101 gives a radius of 50.
			float radiusX = myEllipse.Width/2;
			radiusX *= radiusX;
			float radiusY = myEllipse.Height/2;
			radiusY *= radiusY;
			distX /= radiusX;
			distY /= radiusY;
			if (distX + distY <= 1f) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Base default that reports false; minion behaviour in this class actually goes through
		/// STWMinion.MinionAI from STWAI.
		/// </summary>
		public virtual bool MinionAI() 
		{
			return false;
		}
	}
}
