/*
 * Adventure-mode player logic for one client. It decides what happens when the player mines, takes
 * or places tiles, crafts, fishes or changes maps, and it keeps the quest progress these actions
 * drive. Progress lives in questStatusMap, which holds one stage per quest, and in questDataMap,
 * which holds per-quest counter arrays; some methods reach these through this and others through
 * Main.player[Main.myPlayer]. Placement works in two steps: CanPlaceThingSTW records whether the
 * target is a quest spot in canPlaceTracks or canPlaceWoodBeams, and UpdateQuestDataMapSTW later
 * consumes and clears those flags to count the placement. CanCraftItem reports whether an item is
 * a potion, and postCraftItem uses that flag to choose chemistry or crafting XP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Terraria.GameContent;
using Terraria.DataStructures;
using Terraria.STWID;
using Terraria.STW.UI;
namespace Terraria.STW
{
    public class STWPlayer : Player
    {
        /// <summary>
        /// XP awarded for each crafted potion, keyed by item type; postCraftItem looks up the
        /// crafted type here.
        /// </summary>
        public Dictionary<short, int> potionXPMap;
        /// <summary>
        /// Current stage of each quest; several checks here treat 999 as a finished quest, and
        /// reads that use the indexer require the quest key to be present or Dictionary throws.
        /// </summary>
        public Dictionary<STWQuestID, short> questStatusMap;
        /// <summary>
        /// Per-quest counters; for MinecartMadness, index 0 counts tracks still to lay, 1 rubble
        /// still to clear and 2 supports still to place, each counted down to zero.
        /// </summary>
        public Dictionary<STWQuestID, int[]> questDataMap;
        /// <summary>
        /// Whether each game tip has already been shown, so CanPlaceThingSTW prints its hint only
        /// once.
        /// </summary>
        public Dictionary<STWGameTipID, bool> gameTipMap;
        public int craftingLvl;
        public int chemistryLvl;
        /// <summary>
        /// Set by CanPlaceThingSTW when item 2340 targets a quest track spot, and cleared by
        /// UpdateQuestDataMapSTW once it counts that placement.
        /// </summary>
        private bool canPlaceTracks;
        /// <summary>
        /// Same two-step handshake as canPlaceTracks, for item 480 at a support spot.
        /// </summary>
        private bool canPlaceWoodBeams;
        /// <summary>
        /// Set to 36000 when a challenge starts and lowered by one on each UpdateSTWTimers call.
        /// </summary>
        public int fishingTimer;
        /// <summary>
        /// The up to three fish drawn by setFishingChallenge.
        /// </summary>
        public int[] fishChallenge;
        /// <summary>
        /// Challenge fish not yet caught; handleFishCaught removes each one as it is landed.
        /// </summary>
        public List<int> fishChallenge2;
        public bool onChallenge;
        public int curCavern;
        public int currentMap;
        public bool canTeleportDown;
        public bool canTeleportUp;
        public bool canExitWorldDown;
        public bool canExitWorldUp;
        public bool canEnterInstanceUp;
        public bool canEnterInstanceDown;
        public bool zoneFerrousanguisFort;
        /// <summary>
        /// Counts down in UpdateSTWTimers; reaching zero while jailed calls JailPlayer, which sets
        /// it to -1 so the countdown stops.
        /// </summary>
        public int teleportDelay;
        public bool jailed;
        /// <summary>
        /// Pending destination for TeleportAfterTransfer, used once and then cleared.
        /// </summary>
        public TravelPoint transfer;
        /// <summary>
        /// Returns whether the targeted tile is destroyed: false for ore tiles and for tile 189
        /// once TempleOfRa is at 999, true otherwise. Ore tiles are never removed; the first strike
        /// paints them with colour 25 and grants one item, and further strikes on a painted tile
        /// grant nothing.
        /// </summary>
        public override bool KillTileSTW(Tile targetTile)
        {
            bool killTile = true;
            ushort type = targetTile.type;
            int oreXP = 0;
            // A tile counts as ore only if oreLevelMap gives it a positive value; a missing entry
            // leaves oreXP at 0.
            XP.oreLevelMap.TryGetValue(targetTile.type, out oreXP);
            bool isOre = oreXP > 0;
            // Read before minedBy may be replaced below, so it reflects the tile's earlier record.
            bool alreadyMined = targetTile.wasMinedBy(Main.myPlayer);
            if (isOre)
            {
                killTile = false;
                // Colour 25 is the spent mark; painting it here makes later strikes skip this
                // whole reward block.
                if (targetTile.color() != 25)
                {
                    WorldGen.paintTile(Player.tileTargetX, Player.tileTargetY, 25, false);
                    STWMap.setOreAreaRespawnTime(Player.tileTargetX, Player.tileTargetY);
                    // The first time this tile is mined as ore, a fresh minedBy list is attached
                    // to it.
                    if (!targetTile.isOreTile)
                    {
                        targetTile.isOreTile = true;
                        targetTile.minedBy = new List<int>();
                    }
                    if (!alreadyMined)
                    {
                        targetTile.minedBy.Add(Main.myPlayer);
                        // Instances give the shard mapped for the tile type and other maps give
                        // the item from STWMap.tileToItemMap; both paths also add mining XP for
                        // that tile type.
                        if (Main.currentMap.isInstance)
                        {
                            PutItemInInventory(STWItemSets.tileToShardMap[targetTile.type], -1, 1);
                            updateMiningExp(type);
                        }
                        else
                        {
                            PutItemInInventory(STWMap.tileToItemMap[targetTile.type], -1, 1);
                            updateMiningExp(type);
                        }
                        Main.PlaySound(7, (int)this.position.X, (int)this.position.Y, 1);
                    }
                }
            }
            if (CanMineSTW(targetTile))
            {
                // Mining tile 189 after TempleOfRa reaches 999 charges a bottle instead of
                // breaking the tile; inventory is searched first, then the accessory slots.
                if (type == 189 && this.questStatusMap[STWQuestID.TempleOfRa] == 999)
                {
                    killTile = false;
                    int bottleIndex = this.FindItem(31);
                    int cloudBottleIndex = this.FindItem(53);
                    if (bottleIndex == -1 && cloudBottleIndex == -1)
                    {
                        // If item 53 is equipped, the call short-circuits and bottleIndex keeps
                        // the -1 from the inventory search, so only the existing charge rises;
                        // otherwise cloudBottleIndex becomes -1 and an equipped item 31 is
                        // converted in place.
                        if (this.HasItemEquipped(53, out cloudBottleIndex) || this.HasItemEquipped(31, out bottleIndex))
                        {
                            if (bottleIndex > -1)
                            {
                                this.armor[bottleIndex].SetDefaults(53, false);
                                this.armor[bottleIndex].charges = 0;
                                cloudBottleIndex = bottleIndex;
                            }
                            // Each strike adds 2 charges, capped at 200, so an empty bottle fills
                            // after 100 strikes; for example 198 becomes 200, prints the full
                            // message and skips the spawn roll below.
                            this.armor[cloudBottleIndex].charges += 2;
                            if (this.armor[cloudBottleIndex].charges >= 200)
                            {
                                this.armor[cloudBottleIndex].charges = 200;
                                Main.NewText("Your Cloud in a Bottle is fully charged!", 255, 255, 255, false);
                            }
                            if (this.armor[cloudBottleIndex].charges < 200)
                            {
                                // While not full, each strike has a 1 in 10 chance to spawn NPC
                                // 552 ten tiles above the player; dividing position by 16 converts
                                // pixels to tile coordinates.
                                if ((Main.rand.Next(10) == 0))
                                {
                                    STWNPC npc = STWUtils.GetNPCById(552);
                                    STWNPC.SpawnNPC(npc.type, npc.name, 1, (int)this.position.X / 16, (int)(this.position.Y / 16) - 10, 0, 0);
                                    Main.NewText("A Nimbus is upset by your actions!", 255, 255, 255, false);
                                }
                            }
                        }
                        else
                        {
                            Main.NewText("You do not have a Bottle to store any clouds.", 255, 255, 255, false);
                        }
                    }
                    else if (bottleIndex > -1 || cloudBottleIndex > -1)
                    {
                        // When both items are carried, the plain item 31 wins and is turned into
                        // item 53 with 0 charges before the 2 are added.
                        if (bottleIndex > -1)
                        {
                            this.inventory[bottleIndex].SetDefaults(53, false);
                            this.inventory[bottleIndex].charges = 0;
                            cloudBottleIndex = bottleIndex;
                        }
                        this.inventory[cloudBottleIndex].charges += 2;
                        if (this.inventory[cloudBottleIndex].charges >= 200)
                        {
                            this.inventory[cloudBottleIndex].charges = 200;
                            Main.NewText("Your Cloud in a Bottle is fully charged!", 255, 255, 255, false);
                        }
                        if (this.inventory[cloudBottleIndex].charges < 200)
                        {
                            if ((Main.rand.Next(10) == 0))
                            {
                                STWNPC npc = STWUtils.GetNPCById(552);
                                STWNPC.SpawnNPC(npc.type, npc.name, 1, (int)this.position.X / 16, (int)(this.position.Y / 16) - 10, 0, 0);
                                Main.NewText("A Nimbus is upset by your actions!", 255, 255, 255, false);
                            }
                        }

                    }
                    else
                    {
                        Main.NewText("You do not have a Bottle to store any clouds.", 255, 255, 255, false);
                    }
                    // Tile 189 is placed again at the target; killTile is already false on this
                    // path.
                    WorldGen.PlaceTile(Player.tileTargetX, Player.tileTargetY, 189, false, false, -1, 0);
                }
                else if (Main.currentMap == Main.Sivania)
                {
                    // Each tile of type 1 mined in Sivania lowers MinecartMadness counter 1 while
                    // it is positive; for example 3 becomes 2 and prints "Only 2 to go!", and 1
                    // becomes 0 and prints the finish text. The tile itself is still removed.
                    if (type == 1 && this.questDataMap[STWQuestID.MinecartMadness][1] > 0)
                    {
                        this.questDataMap[STWQuestID.MinecartMadness][1]--;
                        if (this.questDataMap[STWQuestID.MinecartMadness][1] > 0)
                        {
                            Main.NewText("You help clear the away some rubble. Only " + this.questDataMap[STWQuestID.MinecartMadness][1] + " to go!", 255, 255, 255, false);
                        }
                        else
                        {
                            Main.NewText("You finished helping with the rubble on the tracks. The villagers will take care of the rest.", 255, 255, 255, false);
                        }
                    }
                }
                else if (Main.currentMap == Main.TutorialIsland)
                {
                    // Mining tile 129 on the tutorial map sets TutorialTroubles counter 5 to 1.
                    if (type == 129)
                    {
                        this.questDataMap[STWQuestID.TutorialTroubles][5] = 1;
                    }
                }
            }
            return killTile;
        }
        /// <summary>
        /// Searches the local player's armor array from index 0 up to baseNumAccessories +
        /// extraAccessorySlots - 1 for the item type. On a hit, index holds the slot; on a miss, it
        /// is -1. It reads Main.player[Main.myPlayer] rather than this instance.
        /// </summary>
        public bool HasItemEquipped(int type, out int index)
        {
            index = 0;
            while (index < baseNumAccessories + extraAccessorySlots)
            {
                if (Main.player[Main.myPlayer].armor[index].type == type)
                    return true;
                index++;
            }
            index = -1;
            return false;
        }
        /// <summary>
        /// Adds fishing XP for the caught fish, then removes one occurrence of it from the
        /// challenge's remaining list if it is there.
        /// </summary>
        public override void handleFishCaught(int fishID)
        {
            UpdateExperience(Skill.Fishing, XP.fishXP(fishID));
            if (this.fishChallenge2.Contains(fishID))
            {
                this.fishChallenge2.Remove(fishID);
            }
        }
        /// <summary>
        /// Starts a challenge by gathering each fish ID from the current map's fish locations that
        /// also appears in Main.anglerQuestItemNetIDs, then drawing up to three of them without
        /// replacement.
        /// </summary>
        public void setFishingChallenge()
        {
            this.onChallenge = true;
            this.fishingTimer = 36000;
            List<int> uncaughtFish = new List<int>();
            foreach (var areaFish in Main.currentMap.fishLocations)
            {
                foreach (var fishID in areaFish.Item2)
                {
                    if (Main.anglerQuestItemNetIDs.Contains(fishID))
                    {
                        uncaughtFish.Add(fishID);
                    }
                }
            }
            // Stops early when candidates run out; with two candidates, only fishChallenge[0] and
            // [1] are written and slot 2 keeps its previous value.
            for (int i = 0; i < 3 && uncaughtFish.Count > 0; i++)
            {
                int rand = Main.rand.Next(0, uncaughtFish.Count);
                this.fishChallenge[i] = uncaughtFish[rand];
                // fishChallenge2 is appended to here, not cleared.
                this.fishChallenge2.Add(uncaughtFish[rand]);
                uncaughtFish.Remove(uncaughtFish[rand]);
            }
        }
        /// <summary>
        /// Each call moves every positive timer one step toward zero; timers at zero or below are
        /// left alone.
        /// </summary>
        public override void UpdateSTWTimers()
        {
            if (fishingTimer > 0)
            {
                fishingTimer--;
            }
            if (this.rightClickCD > 0)
            {
                this.rightClickCD--;
            }
            if (this.teleportDelay > 0)
            {
                this.teleportDelay--;
                // The jail step runs only on the move from 1 to 0, so a teleportDelay set to -1 or
                // left at 0 never triggers it.
                if (this.teleportDelay == 0)
                {
                    if (this.jailed)
                    {
                        JailPlayer(Main.worldID);
                    }
                }
            }
            if (this.crystalTimer > 0)
            {
                this.crystalTimer--;
            }
        }
        /// <summary>
        /// Keeps one indicator projectile centred on the player, with no velocity or damage. Type
        /// 756 shows when both an upward and a downward transition are available, 754 when only
        /// upward is, and 755 when only downward is. A new one is created only when the player owns
        /// none of that type, so repeated calls do not stack them.
        /// </summary>
        public override void UpdateSTWVisuals()
        {
            if ((this.canTeleportUp || this.canExitWorldUp || this.canEnterInstanceUp) && (this.canTeleportDown || this.canExitWorldDown || this.canEnterInstanceDown))
            {
                if (ownedProjectileCounts[756] == 0)
                {
                    Projectile.NewProjectile(this.position.X + (float)(this.width / 2), this.position.Y + (float)(this.height / 2), 0f, 0f, 756, 0, 0f, this.whoAmI, 0f, 0f);
                }
            }
            else if (this.canTeleportUp || this.canExitWorldUp || this.canEnterInstanceUp)
            {
                if (ownedProjectileCounts[754] == 0)
                {
                    Projectile.NewProjectile(this.position.X + (float)(this.width / 2), this.position.Y + (float)(this.height / 2), 0f, 0f, 754, 0, 0f, this.whoAmI, 0f, 0f);
                }
            }
            else if (this.canTeleportDown || this.canExitWorldDown || this.canEnterInstanceDown)
            {
                if (ownedProjectileCounts[755] == 0)
                {
                    Projectile.NewProjectile(this.position.X + (float)(this.width / 2), this.position.Y + (float)(this.height / 2), 0f, 0f, 755, 0, 0f, this.whoAmI, 0f, 0f);
                }
            }
        }
        /// <summary>
        /// Handles exactly two world IDs. Each sets the spawn point to a fixed tile, teleports
        /// there and sets teleportDelay to -1 so the countdown stays stopped. Any other world ID
        /// does nothing and leaves teleportDelay at 0.
        /// </summary>
        public void JailPlayer(int worldID)
        {
            if (worldID == 97299846)
            {//Diyce
                this.ChangeSpawn(5725, 787);
                this.TeleportToLocation(5725, 787, true, 510);
                this.teleportDelay = -1;
            }
            else if (worldID == 1180627441)
            {//Sivania
                this.ChangeSpawn(3531, 846);
                this.TeleportToLocation(3531, 846, true, 510);
                this.teleportDelay = -1;
            }
        }
        /// <summary>
        /// Decides whether a tile may be picked up. Types 466, 467, 500 and 501 always may; 482 may
        /// once DryadsDistress is at stage 10 or later; 499 and 488 may only on one frame;
        /// everything else may not. The frame checks read the tile at the player's target
        /// coordinates, not the tile argument.
        /// </summary>
        public override bool CanTakeTileSTW(Tile tile)
        {
            int tileType = tile.type;

            if (tileType == 466)
            {
                return true;
            }
            else if (tileType == 467)
            {
                return true;
            }
            else if (tileType == 482)
            {//Flower
                short questStage = this.questStatusMap[STWQuestID.DryadsDistress];
                if (questStage >= 10)
                    return true;
                else
                    return false;
            }
            else if (tileType == 500)
            {//Banded Dyeing Vat
                return true;
            }
            else if (tileType == 499)
            {//Dyeing Vat
                // Frames are 36 pixels apart, so a frameY from 36 to 71 gives frame 1, the only
                // one accepted.
                int frameNumber = Main.tile[Player.tileTargetX, Player.tileTargetY].frameY / 36;
                if (frameNumber == 1)
                {//The workstation is active dye vat
                    return true;
                }
            }
            else if (tileType == 488)
            {//Sawmill
                // Here the frame comes from frameX; a value from 108 to 143 gives frame 3, the
                // only one accepted.
                int frameNumber = Main.tile[Player.tileTargetX, Player.tileTargetY].frameX / 36;
                if (frameNumber == 3)
                {//The workstation is Dye Vat
                    return true;
                }
            }
            else if (tileType == 501)
            {//Simple Mortar
                return true;
            }
            else
            {
                return false;
            }
            // Reached when a 499 or 488 tile is on any other frame.
            return false;
        }

        /// <summary>
        /// Returns false only when global tile placing is off and the target is not a
        /// MinecartMadness spot. As a side effect it sets canPlaceTracks and canPlaceWoodBeams for
        /// UpdateQuestDataMapSTW to consume.
        /// </summary>
        public override bool CanPlaceThingSTW(int itemType)
        {
            // The tip prints once, only while the selected tile-creating item is mid-swing,
            // because the flag is set together with the message.
            if (this.inventory[this.selectedItem].createTile != -1 && itemAnimation > 0 && !gameTipMap[STWGameTipID.TilePlacing])
            {
                gameTipMap[STWGameTipID.TilePlacing] = true;
                lastGameTip = STWGameTipID.TilePlacing;
                Main.NewText("You are attempting to place a tile. Press P to see the Tile Placing Game Tip.", 255, 255, 255, false);
            }
            //Minecart Tracks
            canPlaceTracks = false;
            // Tracks need item 2340, MinecartMadness started and not at 999, and track counter 0
            // still positive; the target must then match one of the fixed coordinates below.
            if (this.inventory[this.selectedItem].type == 2340 && questStatusMap[STWQuestID.MinecartMadness] >= 1 && questStatusMap[STWQuestID.MinecartMadness] != 999 && questDataMap[STWQuestID.MinecartMadness][0] > 0)
            {
                if (Player.tileTargetX == 6512 && Player.tileTargetY == 1059 || Player.tileTargetX == 6516 && Player.tileTargetY == 1059 || Player.tileTargetX == 6517 && Player.tileTargetY == 1059 || Player.tileTargetX == 6518 && Player.tileTargetY == 1059 || Player.tileTargetX == 6531 && Player.tileTargetY == 1059 || Player.tileTargetX == 6532 && Player.tileTargetY == 1059 || Player.tileTargetX == 6533 && Player.tileTargetY == 1059 || Player.tileTargetX == 6540 && Player.tileTargetY == 1059 || Player.tileTargetX == 6541 && Player.tileTargetY == 1059 || Player.tileTargetX == 6542 && Player.tileTargetY == 1059 || Player.tileTargetX == 6543 && Player.tileTargetY == 1059 || Player.tileTargetX == 6544 && Player.tileTargetY == 1059 || Player.tileTargetX == 6545 && Player.tileTargetY == 1059 || Player.tileTargetX == 6556 && Player.tileTargetY == 1059 || Player.tileTargetX == 6557 && Player.tileTargetY == 1059 || Player.tileTargetX == 6558 && Player.tileTargetY == 1059 || Player.tileTargetX == 6559 && Player.tileTargetY == 1059 || Player.tileTargetX == 6560 && Player.tileTargetY == 1059 || Player.tileTargetX == 6577 && Player.tileTargetY == 1059 || Player.tileTargetX == 6578 && Player.tileTargetY == 1059 || Player.tileTargetX == 6579 && Player.tileTargetY == 1059 || Player.tileTargetX == 6580 && Player.tileTargetY == 1059 || Player.tileTargetX == 6581 && Player.tileTargetY == 1059 || Player.tileTargetX == 6582 && Player.tileTargetY == 1059 || Player.tileTargetX == 6583 && Player.tileTargetY == 1059 || Player.tileTargetX == 6589 && Player.tileTargetY == 1059 || Player.tileTargetX == 6590 && Player.tileTargetY == 1059 || Player.tileTargetX == 6556 && Player.tileTargetY == 1063 || Player.tileTargetX == 6567 && Player.tileTargetY == 1074 || Player.tileTargetX == 6568 && Player.tileTargetY == 1075 || Player.tileTargetX == 6582 && Player.tileTargetY == 1079 || Player.tileTargetX == 6583 && Player.tileTargetY == 1079 || Player.tileTargetX == 6584 && Player.tileTargetY == 1079 || Player.tileTargetX == 6585 && Player.tileTargetY == 1079)
                {
                    canPlaceTracks = true;
                }
            }
            //Cave Support
            canPlaceWoodBeams = false;
            // Supports need item 480, the same quest stage rule and support counter 2 still
            // positive, at one of the fixed coordinates below.
            if (this.inventory[this.selectedItem].type == 480 && questStatusMap[STWQuestID.MinecartMadness] >= 1 && questStatusMap[STWQuestID.MinecartMadness] != 999 && questDataMap[STWQuestID.MinecartMadness][2] > 0)
            {
                if (Player.tileTargetX == 6492 && Player.tileTargetY == 1056 || Player.tileTargetX == 6492 && Player.tileTargetY == 1057 || Player.tileTargetX == 6507 && Player.tileTargetY == 1057 || Player.tileTargetX == 6507 && Player.tileTargetY == 1058 || Player.tileTargetX == 6528 && Player.tileTargetY == 1058 || Player.tileTargetX == 6550 && Player.tileTargetY == 1057 || Player.tileTargetX == 6565 && Player.tileTargetY == 1057 || Player.tileTargetX == 6565 && Player.tileTargetY == 1058 || Player.tileTargetX == 6586 && Player.tileTargetY == 1076 || Player.tileTargetX == 6586 && Player.tileTargetY == 1077 || Player.tileTargetX == 6586 && Player.tileTargetY == 1078)
                {
                    canPlaceWoodBeams = true;
                }
            }
            if (!Main.enableTilePlacing && !canPlaceTracks && !canPlaceWoodBeams)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns whether the item may be crafted and reports through potion whether it counts as
        /// a potion, meaning it has a buff or a chemistry requirement. Outside adventure mode,
        /// everything is craftable. In the fort zone, before MikisDeliveryService reaches 999, only
        /// item types 8 and 40 pass.
        /// </summary>
        public bool CanCraftItem(Item createItem, out bool potion)
        {
            potion = false;
            bool canCraft = false;
            bool potionUnlocked = false;
            int reqCraftingLvl = createItem.craftingLvl;
            int reqChemistryLvl = createItem.chemistryLvl;
            if (!Main.adventureMod)
            {
                canCraft = true;
            }
            else if (this.zoneFerrousanguisFort && questStatusMap[STWQuestID.MikisDeliveryService] != 999 && createItem.type != 8 && createItem.type != 40)
            {
                Main.NewText("I should not use this crafting station without permission.", 255, 255, 255, false);
                canCraft = false;
            }
            else
            {
                if (createItem.buffType != 0 || reqChemistryLvl > 0)
                {
                    potion = true;
                    if (this.canCraftPotion(createItem.type))
                    {
                        potionUnlocked = true;
                    }
                }
                // With crafting not globally enabled, an item is craftable when it has a positive
                // crafting or chemistry requirement the player's level meets and, if it is a
                // potion, it is unlocked. For example, a non-potion needing crafting 5 passes at
                // level 7 and fails at level 4. With Main.enableCrafting set, canCraft is true.
                if (!(((reqCraftingLvl <= 0 || this.craftingLvl < reqCraftingLvl) && (reqChemistryLvl <= 0 || this.chemistryLvl < reqChemistryLvl) || potion != potionUnlocked) && !Main.enableCrafting))
                {
                    canCraft = true;
                }
                if (!canCraft)
                {
                    // Items with no level requirement are craftable only if they are building
                    // materials, which return true early.
                    if (reqCraftingLvl == 0 && reqChemistryLvl == 0)
                    {
                        if (STWItemSets.buildingMaterials.Contains((short)createItem.type))
                        {
                            return true;
                        }
                        else
                        {
                            Main.NewText("This item is not craftable", 50, 255, 130, false);
                        }
                    }
                    else if (potion)
                    {
                        // An unlocked potion that still fails must lack chemistry level; a locked
                        // potion gets the unlock message whatever the level.
                        if (potionUnlocked)
                        {
                            Main.NewText("You need a chemistry level of " + reqChemistryLvl + " to craft this potion.", 255, 0, 0, false);
                        }
                        else
                        {
                            Main.NewText("You need to unlock this potion before you can craft it.", 50, 255, 130, false);
                        }
                    }
                    else
                    {
                        Main.NewText("You need a crafting level of " + reqCraftingLvl + " to craft " + createItem.name, 255, 0, 0, false);
                    }
                }
                return canCraft;
            }
            return canCraft;
        }

        /// <summary>
        /// Runs only in adventure mode. It first updates quest stages, then grants XP in single
        /// player when crafting is not globally enabled. Potions give chemistry XP from
        /// potionXPMap; other items, except building materials, give crafting XP based on the first
        /// ingredient's type and stack.
        /// </summary>
        public void postCraftItem(int createItemType, int firstReqItemType, int firstReqItemStack, bool potion)
        {
            if (Main.adventureMod)
            {
                UpdateQuestStatusMapSTW();
                if (Main.netMode == 0)
                {
                    if (!Main.enableCrafting)
                    {
                        if (potion)
                        {
                            int expValue;
                            if (Main.player[Main.myPlayer].potionXPMap.TryGetValue((short)createItemType, out expValue))
                            {
                                Main.player[Main.myPlayer].UpdateExperience(Skill.Chemistry, expValue);
                            }
                            else
                            {
                                //Green Orchid Potion
                                if (createItemType == 2425)
                                {
                                }
                                else
                                {
                                    // A potion missing from potionXPMap gives no XP; item 2425 is
                                    // the one such potion that also prints nothing.
                                    Main.NewText("Error: XP not calculated for potion:" + createItemType, 50, 255, 130, false);
                                }
                            }

                        }
                        else
                        {
                            if (!STWItemSets.buildingMaterials.Contains((short)createItemType))
                            {
                                Main.player[Main.myPlayer].updateCraftingEXP((short)firstReqItemType, firstReqItemStack);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances quests from the item on the mouse cursor and from the targeted tile; each check
        /// is independent, so several can fire in one call. Stage steps advance only from the exact
        /// expected stage: TempleOfRa goes from 7 to 8 for item 53, TutorialTroubles from 3 to 4
        /// for item 3509, and FrozenMirror from 5 to 6 for item 4177.
        /// </summary>
        public override void UpdateQuestStatusMapSTW()
        {
            if (Main.mouseItem.type == 53)
            {
                Main.NewText("You swing your Bottle and quickly place the cap on it. The blowing air you captured magically condenses into a small cloud.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);
                short questStage;
                if (Main.player[Main.myPlayer].questStatusMap.TryGetValue(Terraria.STWID.STWQuestID.TempleOfRa, out questStage))
                {
                    if (questStage == 7)
                    {
                        questStage++;
                        Main.player[Main.myPlayer].updateQuestData(Terraria.STWID.STWQuestID.TempleOfRa, questStage);
                    }
                }
            }
            if (Main.tile[Player.tileTargetX, Player.tileTargetY].type == 466)
            {//Accessible Ra's Altar
                short questStage;
                if (Main.player[Main.myPlayer].questStatusMap.TryGetValue(Terraria.STWID.STWQuestID.TempleOfRa, out questStage))
                {
                    // Targeting tile 466 sets TempleOfRa counter 3 to 1, only while that quest has
                    // a status entry; a value already set is left alone.
                    if (Main.player[Main.myPlayer].questDataMap[Terraria.STWID.STWQuestID.TempleOfRa][3] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[Terraria.STWID.STWQuestID.TempleOfRa][3] = 1;
                    }
                }
            }
            if (Main.tile[Player.tileTargetX, Player.tileTargetY].type == 482)
            {//Dryad's Distress Flower
                short questStage = this.questStatusMap[STWQuestID.DryadsDistress];
                // At stage exactly 10, the quest moves to 999 and the player gains 5 max life and
                // 5 current life; later calls see 999, so the bonus is given once.
                if (questStage == 10)
                {
                    questStage = 999;
                    this.updateQuestData(STWQuestID.DryadsDistress, questStage);
                    this.statLifeMax += 5;
                    this.statLifeMax2 += 5;
                    this.statLife += 5;
                    // The heal number is shown only on the owning client.
                    if (Main.myPlayer == this.whoAmI)
                    {
                        this.HealEffect(5, true);
                    }
                }
            }
            if (Main.mouseItem.type == 3509)
            {//Reforged Copper Pickaxe
                short questStage;
                if (Main.player[Main.myPlayer].questStatusMap.TryGetValue(Terraria.STWID.STWQuestID.TutorialTroubles, out questStage))
                {
                    if (questStage == 3)
                    {
                        questStage++;
                        Main.player[Main.myPlayer].updateQuestData(Terraria.STWID.STWQuestID.TutorialTroubles, questStage);
                        Main.NewText("This reforged pickaxe can mine through the rubble.", 255, 255, 255, false);
                    }
                }
            }
            if (Main.mouseItem.type == 4177)
            {//Ice Crystal Sword
                Main.NewText("You hammer the Silver into a fine blade. When you touch the Ice Crystal to the sword it quickly liquefies around the blade and then hardens.", 255, 255, 255, false);
                short questStage;
                if (Main.player[Main.myPlayer].questStatusMap.TryGetValue(Terraria.STWID.STWQuestID.FrozenMirror, out questStage))
                {
                    if (questStage == 5)
                    {
                        questStage++;
                        Main.player[Main.myPlayer].updateQuestData(Terraria.STWID.STWQuestID.FrozenMirror, questStage);
                    }
                }
            }
        }

        /// <summary>
        /// Consumes the flags left by CanPlaceThingSTW; each set flag lowers its MinecartMadness
        /// counter by one and is cleared, so one placement is counted once. For example, counter 0
        /// at 2 becomes 1 and prints "Only 1 to go!", and at 1 it becomes 0 and prints the finish
        /// text.
        /// </summary>
        public override void UpdateQuestDataMapSTW()
        {
            if (canPlaceTracks)
            {
                canPlaceTracks = false;
                questDataMap[STWQuestID.MinecartMadness][0]--;
                if (questDataMap[STWQuestID.MinecartMadness][0] > 0)
                {
                    Main.NewText("You place a new track down. Only " + questDataMap[STWQuestID.MinecartMadness][0] + " to go!", 255, 255, 255, false);
                }
                else
                {
                    Main.NewText("You finished helping with laying Minecart Tracks. The villagers will take care of the rest.", 255, 255, 255, false);
                }
            }
            if (canPlaceWoodBeams)
            {
                canPlaceWoodBeams = false;
                questDataMap[STWQuestID.MinecartMadness][2]--;
                if (questDataMap[STWQuestID.MinecartMadness][2] > 0)
                {
                    Main.NewText("You fortify the tunnel supports. Only " + questDataMap[STWQuestID.MinecartMadness][2] + " to go!", 255, 255, 255, false);
                }
                else
                {
                    Main.NewText("You finished helping with the tunnel supports. The villagers will take care of the rest.", 255, 255, 255, false);
                }
            }
        }
        public override void Spawn()
        {
            // curCavern is reset before the base spawn logic runs.
            this.curCavern = 0;
            base.Spawn();
        }
        /// <summary>
        /// Places the player after a map change. A pending transfer wins and is cleared so it is
        /// used once. Otherwise, arrival coordinates are chosen from the current map and
        /// Main.previousMapId, and any unmatched combination leaves the player where they are.
        /// </summary>
        public void TeleportAfterTransfer()
        {
            if (transfer != null)
            {
                this.TeleportToLocation(transfer._destination, true, 255);
                this.transfer = null;
            }
            else if (Main.currentMap == Main.Sivania)
            {
                if (Main.previousMapId == 1307983451)
                {//GDEast
                    this.TeleportToLocation(8185, 625, true, 255);
                }
                else if (Main.previousMapId == 270290441)
                {//Isle A
                    this.TeleportToLocation(7763, 654, true, 255);
                }
                else if (Main.previousMapId == 1250247972)
                {//Isle B
                    this.TeleportToLocation(4337, 600, true, 255);
                }
                else if (Main.previousMapId == 97299846)
                {//Diyce
                    this.TeleportToLocation(1438, 597, true, 255);
                }
            }
            else if (Main.currentMap == Main.TutorialIsland)
            {
                // Arriving on the tutorial map from that map ID moves the player only once
                // TutorialTroubles has reached Quest.CompletedStage.
                if (Main.previousMapId == 1180627441 && questStatusMap[STWQuestID.TutorialTroubles] == Quest.CompletedStage)
                {//Sivania
                    this.TeleportToLocation(206, 348, true, 255);
                }
            }
        }
    }
}
