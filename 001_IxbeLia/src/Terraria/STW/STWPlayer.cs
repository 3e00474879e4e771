/*
 * Holds the extended per-player state for skills, potion chemistry, quests, zones and travel,
 * along with the rules that read and change that state. The constructor fills the lookup tables
 * with their starting values. The check methods (equipping by skill level, unlocking a potion
 * tier, crafting a potion) only read those tables and the level fields. The mining and crafting
 * methods turn a tile or item id into an XP amount and pass it to UpdateExperience.
 * updateQuestData keeps the current quest step and the per-quest status map equal and sends the
 * change over the network, and SpawnNPC places NPCs around the player anywhere but on a client.
 */
using System;
using System.Collections.Generic;
using Terraria.STWID;
using Terraria.Localization;
using Terraria.DataStructures;
using Microsoft.Xna.Framework;
using Terraria.ID;
using Terraria.STW.UI;
using Terraria.Audio;

namespace Terraria.STW
{
    public partial class STWPlayer : Player
    {
        /// <summary>
        /// The constructor fills this with eight item ids, and each value is the XP granted for
        /// that id. The same eight ids form tier 0 in canCraftPotion.
        /// </summary>
        public Dictionary<short, int> potionXPMap;//Used for consumed potions which count arbitrary amounts of XP

        /// <summary>
        /// The constructor lists the keys in four tiers of twelve, and each tier's order matches
        /// the slot index canCraftPotion reads from t1PotUnlocked.
        /// </summary>
        public Dictionary<short, bool> potionUnlockedMap;//Map of all unlockable potion products. True if available for chemistry player, but not necessarily crafted.
        /// <summary>
        /// Four rows of twelve flags: row tier-1 holds the unlock state of that tier's potions, by
        /// slot. canUnlockPotion reads a whole row to decide whether the next tier may be unlocked.
        /// </summary>
        public bool[][] t1PotUnlocked;
        public Dictionary<STWQuestID, short> questStatusMap;//Note: the value here should always be the same as questStep.
        public Dictionary<STWQuestID, int[]> questDataMap;//A map that holds quest-specific variable arrays. Varies by quest. Needs to be shared between clients for multiplayer
        public int manaRegenBuffMagnitude;
        public int ammoPotionBuffMagnitude;
        public int archeryPotionBuffMagnitude;
        /// <summary>
        /// Each skill keeps four counters: XP within the current level, the level (starting at 1),
        /// XP needed for the next level (starting at 100) and lifetime XP. CanEquipItem compares
        /// the Lvl fields against item.requiredLvl.
        /// </summary>
        public int meleeXP = 0, meleeLvl = 1, meleeXPtoNext = 100, meleeXPTotal = 0;
        public int rangeXP = 0, rangeLvl = 1, rangeXPtoNext = 100, rangeXPTotal = 0;
        public int magicXP = 0, magicLvl = 1, magicXPtoNext = 100, magicXPTotal = 0;
        public int miningXP = 0, miningLvl = 1, miningXPtoNext = 100, miningXPTotal = 0;
        public int craftingXP = 0, craftingLvl = 1, craftingXPtoNext = 100, craftingXPTotal = 0;
        public int chemistryXP = 0, chemistryLvl = 1, chemistryXPtoNext = 100, chemistryXPTotal = 0;
        public int fishingXP = 0, fishingLvl = 1, fishingXPtoNext = 100, fishingXPTotal = 0;
        public int summoningXP = 0, summoningLvl = 1, summoningXPtoNext = 100, summoningXPTotal = 0;
        private bool canMineOtherTile = false;
        private bool canPlaceTracks = false;
        private bool canPlaceWoodBeams = false;
        public int torchCounter = 0;
        public int iceTorchCounter = 0;
        public int redTorchCounter = 0;
        public int orangeTorchCounter = 0;
        public int yellowTorchCounter = 0;
        public int greenTorchCounter = 0;
        public int blueTorchCounter = 0;
        public int purpleTorchCounter = 0;
        public int whiteTorchCounter = 0;
        public int cursedTorchCounter = 0;
        public int demonTorchCounter = 0;
        public int ichorTorchCounter = 0;
        public int ultrabrightTorchCounter = 0;
        public int boneTorchCounter = 0;
        public int rainbowTorchCounter = 0;
        public int pinkTorchCounter = 0;
        public int glowstickCounter = 0;
        public int stickyGlowstickCounter = 0;
        public int spelunkerGlowstickCounter = 0;
        public int bouncyGlowstickCounter = 0;
        public int fishingTimer = 0;
        public int[] fishChallenge = new int[3];
        public List<
            int> fishChallenge2 = new List<
            int>();
        public bool onChallenge = false;
        public bool chemistryUnlocked = false;
        public int potionUnlockPoints = 0;
        public bool questChatOpen = false;//Forces use ff secondary menus to imitate quest dialogue; removes cancel option
        public STWQuestID questID = STWQuestID.None;//Stores quest info for extended dialogues (checks for match on NPC ID and quest ID)
        /// <summary>
        /// Starts at -1 before any step is set; updateQuestData overwrites it together with the
        /// quest's questStatusMap entry.
        /// </summary>
        public short questStep = -1;//Stores current quest step
        public int curCavern = 0;
        public bool teleToEntrance = false;
        public Location spawn;//The location the player most recently spawned at
        public Location mirror;//The location the player was last when he grabbed a frozen mirror
        public bool halfSize;
        public Microsoft.Xna.Framework.Point lastKnownLocation;
        private int prevTileY = 0;
        private int prevTileX = 0;
        public int currentMap = 270290441;
        public bool ShadowDamage = false;
        public bool ShadowSet = false;
        public bool MeteorSetMelee = false;
        public bool MeteorSetMagic = false;
        public bool MeteorSetRange = false;
        public bool ObsidianSet = false;
        public bool HellstoneSet = false;
        public bool canTeleportDown = false;
        public bool canTeleportUp = false;
        public bool canExitWorldDown = false;
        public bool canExitWorldUp = false;
        public bool canEnterInstanceUp = false;
        public bool canEnterInstanceDown = false;
        public Dictionary<STWGameTipID, bool> gameTipMap;//Stores game tips seen by player
        public bool displayElevatorTop = true;
        public bool displayElevatorMid = true;
        public bool displayElevatorBottom = true;
        public bool displayTunnel = true;
        public bool gotMessage = false;
        public bool zoneDesertOutpost = false;
        public bool zoneFossilCave = false;
        public bool zoneSivaniaForest = false;
        public bool zoneDeadGreatForest = false;
        public bool zoneDeadGreatForestBattle = false;
        public bool zoneFerrousanguisFort = false;
        public bool zoneFerrousanguisBattleField = false;
        public bool zoneTutorialMountain = false;
        public bool zoneTutorialTunnel = false;
        public bool zoneTutorialFakeBeach = false;
        public bool zoneIceImpRoom = false;
        public int teleportDelay = -1;
        public bool jailed = false;
        public bool CDFlag = false;
        public bool noRightClick = false;
        public bool isTransferring = false;
        public int HouseBackground = 0;
        public TravelPoint transfer = null;//If not null, we're transferring to another map
        public bool TravelZoneVikingBoat = false;
        /// <summary>
        /// Starts as an empty list built in the constructor.
        /// </summary>
        public List<STWMinion> activeMinions;
        public bool SummoningSickness = false;
        public STWMinion activeMinion = null;//Used for handling hit distribution and XP gain for minions. Set to null when all are dead.

        /// <summary>
        /// Sets position to (-1, -1) first, then builds every lookup table, so a new player starts
        /// with no potion unlocked, no game tip seen, and every listed quest at step 0 except
        /// TutorialTroubles.
        /// </summary>
        public STWPlayer() { position.X = -1; position.Y = -1;potionXPMap =
                new Dictionary<short, int>
                {
                    {28, 20 },
                    {188, 100 },
                    {499, 200 },
                    {3973, 400 },
                    {110, 20 },
                    {189, 100 },
                    {500, 200 },
                    {2209, 400 },
                };
                // Forty-eight entries, all false at start, in four commented tiers of twelve item
                // ids. Moving an id within its tier breaks the match with the slot canCraftPotion
                // uses for it.
                potionUnlockedMap =
                new Dictionary<short, bool>
                {
                    //Tier 1:
                    {3816, false},
                    {3819, false},
                    {3822, false},
                    {3825, false},
                    {3828, false},
                    {3831, false},
                    {3834, false},
                    {3837, false},
                    {3840, false},
                    {3843, false},
                    {3846, false},
                    {3849, false},

                    //Tier 2:
                    {2344, false},
                    {303, false},
                    {2346, false},
                    {292, false},
                    {2345, false},
                    {294, false},
                    {293, false},
                    {2347, false},
                    {289, false},
                    {290, false},
                    {2359, false},
                    {2349, false},

                    //Tier 3:
                    {3817, false},
                    {3820, false},
                    {3823, false},
                    {3826, false},
                    {3829, false},
                    {3832, false},
                    {3835, false},
                    {3838, false},
                    {3841, false},
                    {3844, false},
                    {3847, false},
                    {3850, false},

                    //Tier 4:
                    {3818, false},
                    {3821, false},
                    {3824, false},
                    {3827, false},
                    {3830, false},
                    {3833, false},
                    {3836, false},
                    {3839, false},
                    {3842, false},
                    {3845, false},
                    {3848, false},
                    {3851, false},
                };
                // Jagged array of four rows of twelve, all false. The row count and row length
                // must match the four tiers of twelve above, since canUnlockPotion loops to 12 and
                // canCraftPotion indexes rows 0 to 3.
                t1PotUnlocked =
                new bool[4][] {new bool[12], new bool[12], new bool[12], new bool[12]};
                // TutorialTroubles starts at step 1, the value updateQuestData treats as a started
                // quest, so it counts as already begun. Every other listed quest starts at 0.
                questStatusMap =
                new Dictionary<STWQuestID, short>
                {
                    {STWQuestID.MushroomPicking, 0 },
                    {STWQuestID.FrozenMirror, 0},
                    {STWQuestID.TempleOfRa, 0},
                    {STWQuestID.MinecartMadness, 0},
                    {STWQuestID.MikisDeliveryService, 0},
                    {STWQuestID.DryadsDistress, 0 },
                    {STWQuestID.TutorialTroubles, 1 },
                    {STWQuestID.AGhoulishTask, 0 },
                };
                // Only five quests get data arrays, so indexing this dictionary with another quest
                // id, such as FrozenMirror, throws KeyNotFoundException. MinecartMadness starts
                // with 5, 20 and 6. The other arrays start zeroed, with lengths 4, 9, 4 and 9.
                questDataMap =
                new Dictionary<STWQuestID, int[]>()
                {
                    {STWQuestID.TutorialTroubles, new int[4]},
                    {STWQuestID.MinecartMadness, new int[] { 5, 20, 6 }},
                    {STWQuestID.DryadsDistress, new int[9]},
                    {STWQuestID.AGhoulishTask, new int[4]},
                    {STWQuestID.MushroomPicking, new int[9]},
                };
                // Thirteen tips, all marked unseen at start.
                gameTipMap = new Dictionary<STWGameTipID, bool>()
                {
                    {STWGameTipID.Lighting, false},
                    {STWGameTipID.TilePlacing, false},
                    {STWGameTipID.DestroyingTiles, false},
                    {STWGameTipID.Health, false},
                    {STWGameTipID.QuestItems, false},
                    {STWGameTipID.GeneralInfo, false},
                    {STWGameTipID.Melee, false},
                    {STWGameTipID.Ranged, false},
                    {STWGameTipID.Magic, false},
                    {STWGameTipID.Mining, false},
                    {STWGameTipID.Crafting, false},
                    {STWGameTipID.Chemistry, false},
                    {STWGameTipID.Fishing, false},
                };
                activeMinions = new List<STWMinion>();
                // With Main.adventureMod set, the base accessory slot count becomes 4; otherwise
                // this constructor leaves it unchanged.
                if (Main.adventureMod) { baseNumAccessories = 4; }

        }

        public bool CanEquipItem(Item item)//Can the player equip the item based on their skill levels?
        {
            // Starts false, so any skill type without a case below, such as Mining or Crafting,
            // makes the item unequippable.
            bool retVal = false;
            switch (item.skillType)
            {
                // Items with no skill requirement can be equipped whatever requiredLvl holds.
                case Skill.None:
                    retVal = true;
                    break;
                // Combat needs just one of melee, magic or range to meet the level, while
                // MeleeAndRange below needs both. Example: requiredLvl 5 with meleeLvl 6 and
                // rangeLvl 3 passes Combat and Melee but fails Range and MeleeAndRange.
                case Skill.Combat:
                    if ((meleeLvl >= item.requiredLvl) || (magicLvl >= item.requiredLvl) || rangeLvl >= item.requiredLvl) { retVal = true; }
                    break;
                case Skill.Melee:
                    if (meleeLvl >= item.requiredLvl) { retVal = true; }
                    break;
                case Skill.Range:
                    if (rangeLvl >= item.requiredLvl) { retVal = true; }
                    break;
                case Skill.Magic:
                    if (magicLvl >= item.requiredLvl) { retVal = true; }
                    break;
                case Skill.MeleeAndRange:
                    if ((meleeLvl >= item.requiredLvl) && rangeLvl >= item.requiredLvl) { retVal = true; }
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Tier 1 can always be unlocked. Tiers 2 to 4 need all twelve flags of the previous tier's
        /// row, so tier 3 reads t1PotUnlocked[1]. Any other tier returns false.
        /// </summary>
        public bool canUnlockPotion(int tier)
        {
            bool retVal = true;
            if (tier == 1) { return retVal; }
            // An out-of-range tier sets retVal to false, which fails the loop condition before
            // t1PotUnlocked[tier - 2] is read with a bad index.
            if(!(tier >= 1 && tier <=4)) { retVal = false; }
            // The loop stops at the first locked slot. Example: tier 2 with row 0 slots 0 to 4
            // true and slot 5 false stops after i = 5 and returns false.
            for(int i = 0; i < 12 && retVal; i++)
            {
                retVal = t1PotUnlocked[tier - 2][i];
            }
            return retVal;
        }

        /// <summary>
        /// Maps a potion item id to its unlock flag. Only id 2425 bypasses the chemistry check.
        /// </summary>
        public bool canCraftPotion(int potionID)
        {
            bool retVal;
            if (potionID == 2425) { return true; }
            // Returns false here. Past this line chemistryUnlocked is true, so every tier 0 case
            // below yields true.
            if (!chemistryUnlocked) { return chemistryUnlocked; }
            switch (potionID)
            {
                //Tier 0:
                case 28:
                case 110:
                case 188:
                case 189:
                case 499:
                case 500:
                case 2209:
                case 3973:
                    // Tier 0 ids are the eight keys of potionXPMap and need nothing beyond
                    // chemistry itself.
                    retVal = chemistryUnlocked;
                    break;

                //Tier 1 (Prof 1)
                case 3816:
                    // Each tier reads row tier-1 of t1PotUnlocked, with the slot given by the id's
                    // position in its potionUnlockedMap tier, so the slot whose flag is set
                    // decides which potion becomes craftable.
                    retVal = t1PotUnlocked[0][0];
                    break;
                case 3819:
                    retVal = t1PotUnlocked[0][1];
                    break;
                case 3822:
                    retVal = t1PotUnlocked[0][2];
                    break;
                case 3825:
                    retVal = t1PotUnlocked[0][3];
                    break;
                case 3828:
                    retVal = t1PotUnlocked[0][4];
                    break;
                case 3831:
                    retVal = t1PotUnlocked[0][5];
                    break;
                case 3834:
                    retVal = t1PotUnlocked[0][6];
                    break;
                case 3837:
                    retVal = t1PotUnlocked[0][7];
                    break;
                case 3840:
                    retVal = t1PotUnlocked[0][8];
                    break;
                case 3843:
                    retVal = t1PotUnlocked[0][9];
                    break;
                case 3846:
                // Ids 4022 and 4026 share slot 10 with 3846, so one flag unlocks all three. Each
                // later tier repeats this with its own pair of ids.
                case 4022:
                case 4026:
                    retVal = t1PotUnlocked[0][10];
                    break;
                case 3849:
                    retVal = t1PotUnlocked[0][11];
                    break;

                //Tier 2 (Prof 2)
                case 2344:
                    retVal = t1PotUnlocked[1][0];
                    break;
                case 303:
                    retVal = t1PotUnlocked[1][1];
                    break;
                case 2346:
                    retVal = t1PotUnlocked[1][2];
                    break;
                case 292:
                    retVal = t1PotUnlocked[1][3];
                    break;
                case 2345:
                    retVal = t1PotUnlocked[1][4];
                    break;
                case 294:
                    retVal = t1PotUnlocked[1][5];
                    break;
                case 293:
                    retVal = t1PotUnlocked[1][6];
                    break;
                case 2347:
                    retVal = t1PotUnlocked[1][7];
                    break;
                case 289:
                    retVal = t1PotUnlocked[1][8];
                    break;
                case 290:
                    retVal = t1PotUnlocked[1][9];
                    break;
                case 2359:
                case 4023:
                case 4027:
                    retVal = t1PotUnlocked[1][10];
                    break;
                case 2349:
                    retVal = t1PotUnlocked[1][11];
                    break;

                //Tier 3 (Prof 3)
                case 3817:
                    retVal = t1PotUnlocked[2][0];
                    break;
                case 3820:
                    retVal = t1PotUnlocked[2][1];
                    break;
                case 3823:
                    retVal = t1PotUnlocked[2][2];
                    break;
                case 3826:
                    retVal = t1PotUnlocked[2][3];
                    break;
                case 3829:
                    retVal = t1PotUnlocked[2][4];
                    break;
                case 3832:
                    retVal = t1PotUnlocked[2][5];
                    break;
                case 3835:
                    retVal = t1PotUnlocked[2][6];
                    break;
                case 3838:
                    retVal = t1PotUnlocked[2][7];
                    break;
                case 3841:
                    retVal = t1PotUnlocked[2][8];
                    break;
                case 3844:
                    retVal = t1PotUnlocked[2][9];
                    break;
                case 3847:
                case 4024:
                case 4028:
                    retVal = t1PotUnlocked[2][10];
                    break;
                case 3850:
                    retVal = t1PotUnlocked[2][11];
                    break;

                //Tier 4 (Prof 4)
                case 3818:
                    retVal = t1PotUnlocked[3][0];
                    break;
                case 3821:
                    retVal = t1PotUnlocked[3][1];
                    break;
                case 3824:
                    retVal = t1PotUnlocked[3][2];
                    break;
                case 3827:
                    retVal = t1PotUnlocked[3][3];
                    break;
                case 3830:
                    retVal = t1PotUnlocked[3][4];
                    break;
                case 3833:
                    retVal = t1PotUnlocked[3][5];
                    break;
                case 3836:
                    retVal = t1PotUnlocked[3][6];
                    break;
                case 3839:
                    retVal = t1PotUnlocked[3][7];
                    break;
                case 3842:
                    retVal = t1PotUnlocked[3][8];
                    break;
                case 3845:
                    retVal = t1PotUnlocked[3][9];
                    break;
                case 3848:
                case 4025:
                case 4029:
                    retVal = t1PotUnlocked[3][10];
                    break;
                case 3851:
                    retVal = t1PotUnlocked[3][11];
                    break;

                // Ids without a case cannot be crafted, including any potionUnlockedMap key added
                // without a matching case.
                default:
                    retVal = false;
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Spawns amount NPCs of the given type, each at its own random clear tile within
        /// tileXRange by tileYRange tiles of the player's centre.
        /// </summary>
        public void SpawnNPC(int type, string name, int amount, int tileXRange = 100, int tileYRange = 50)
        {
            if (Main.netMode == 1)//Clients never spawn enemy NPCs
            {
                return;
            }
            // The pixel position is cast to int and then integer-divided by 16 to get tile
            // coordinates. Example: Center.X 1000 gives tile 62.
            int CenterXTile = (int)Center.X / 16;
            int CenterYTile = (int)Center.Y / 16;
            for (int i = 0; i < amount; i++)
            {
                int placeX, placeY;
                STWUtils.GetRandomClearTileWithInRange(CenterXTile, CenterYTile, tileXRange, tileYRange, out placeX, out placeY);
                // NPC.NewNPC takes pixel coordinates, so the chosen tile is scaled back by 16,
                // which puts the spawn at the tile's top-left corner.
                int npc = NPC.NewNPC(placeX * 16, placeY * 16, type, 0, 0f, 0f, 0f, 0f, 255);
            }
        }

        /// <summary>
        /// Writes the same step to questStep and to the quest's questStatusMap entry, keeping the
        /// two equal. Step 1 and step 999 also print a start or finish message to chat.
        /// </summary>
        public void updateQuestData(STWQuestID questID, short questStep)
        {

            this.questStep = questStep;
            // The dictionary indexer adds the key if it is missing, so a quest id outside the
            // constructor's list is accepted here rather than throwing.
            questStatusMap[questID] = questStep;
            if (questStep == 1)
            {
                Main.NewText("New quest started: " + STWLang.GetQuestName(questID) + "!", 255, 255, 255);
            } else if(questStep == 999)
            {
                Main.NewText("Finished quest: " + STWLang.GetQuestName(questID) + "! View your quest log for more info.", 255, 255, 255);
            }
            // Runs for every step, not only 1 and 999, and sends the quest id and new step through
            // NetMessage.SendData after the local state is already updated.
            NetMessage.SendData(67, -1, -1, "", -4, (int)questID, questStep, 0f, 0, 0, 0);
        }
        /// <summary>
        /// Awards mining XP by tile type. Tile type 0 and tile types without a case give no XP.
        /// </summary>
        public void updateMiningExp(ushort tileType)
        {
            if(tileType == 0) { return; }
            switch (tileType)
            {
                case TileID.Stone:
                    // Stone gives 1 XP, and only when the current map is not an instance.
                    if (!Main.currentMap.isInstance) { UpdateExperience(Skill.Mining, 1); }
                    break;
                // Ore values rise with the ore's tier, from 5 for copper or tin up to 813 for
                // chlorophyte, and paired ores of one tier give equal XP. updateCraftingEXP uses
                // these same numbers as its per-ore base.
                case TileID.Copper:
                case TileID.Tin:
                    UpdateExperience(Skill.Mining, 5);
                    break;
                case TileID.Iron:
                case TileID.Lead:
                    UpdateExperience(Skill.Mining, 9);
                    break;
                case TileID.Silver:
                case TileID.Tungsten:
                    UpdateExperience(Skill.Mining, 12);
                    break;
                case TileID.Gold:
                case TileID.Platinum:
                    UpdateExperience(Skill.Mining, 18);
                    break;
                case TileID.Demonite:
                case TileID.Crimtane:
                    UpdateExperience(Skill.Mining, 30);
                    break;
                case TileID.Meteorite:
                    UpdateExperience(Skill.Mining, 48);
                    break;
                case TileID.Obsidian:
                    UpdateExperience(Skill.Mining, 78);
                    break;
                case TileID.Hellstone:
                    UpdateExperience(Skill.Mining, 126);
                    break;
                case TileID.Cobalt:
                case TileID.Palladium:
                    UpdateExperience(Skill.Mining, 204);
                    break;
                case TileID.Mythril:
                case TileID.Orichalcum:
                    UpdateExperience(Skill.Mining, 330);
                    break;
                case TileID.Adamantite:
                case TileID.Titanium:
                    UpdateExperience(Skill.Mining, 432);
                    break;
                case TileID.Chlorophyte:
                    UpdateExperience(Skill.Mining, 813);
                    break;
            }
        }
        /// <summary>
        /// Computes crafting XP for a crafted stack of itemStack items. Wood-like items give 1 plus
        /// a tenth of the stack. Bars give two thirds, and ores one third, of the per-ore value
        /// times XP.oresPerBar of that value times the stack. Any other item gives 1 whatever the
        /// stack.
        /// </summary>
        public void updateCraftingEXP(short itemID, int itemStack)
        {
            int xpToAdd = 1;
            switch (itemID)
            {
                case ItemID.Wood:
                case ItemID.Cactus:
                case ItemID.Ebonwood:
                case ItemID.RichMahogany:
                case ItemID.Pearlwood:
                case ItemID.Shadewood:
                case ItemID.Pumpkin:
                case ItemID.BorealWood:
                case ItemID.PalmWood:
                    // This uses integer division, so a stack of 25 gives 1 + 2 = 3 and a stack of
                    // 9 gives 1.
                    xpToAdd = 1 + (itemStack / 10);
                    break;
                case ItemID.CopperBar:
                case ItemID.TinBar:
                    // The multiplications run before the division by 3, so rounding happens only
                    // once at the end. If XP.oresPerBar(5) were 3, two copper bars would give 5 *
                    // 3 * 2 * 2 / 3 = 20.
                    xpToAdd = 5 * XP.oresPerBar(5) * itemStack * 2 / 3;
                    break;
                case ItemID.IronBar:
                case ItemID.LeadBar:
                    xpToAdd = 9 * XP.oresPerBar(9) * itemStack * 2 / 3;
                    break;
                case ItemID.SilverBar:
                case ItemID.TungstenBar:
                // Item 3976 is scored like silver and tungsten bars.
                case 3976:
                    xpToAdd = 12 * XP.oresPerBar(12) * itemStack * 2 / 3;
                    break;
                case ItemID.GoldBar:
                case ItemID.PlatinumBar:
                    xpToAdd = 18 * XP.oresPerBar(18) * itemStack * 2 / 3;
                    break;
                case ItemID.DemoniteBar:
                case ItemID.CrimtaneBar:
                    xpToAdd = 30 * XP.oresPerBar(30) * itemStack * 2 / 3;
                    break;
                case ItemID.MeteoriteBar:
                    xpToAdd = 48 * XP.oresPerBar(48) * itemStack * 2 / 3;
                    break;
                // Item 3879 is scored with 78, the value updateMiningExp gives obsidian tiles.
                case 3879:
                    xpToAdd = 78 * XP.oresPerBar(78) * itemStack * 2 / 3;
                    break;
                case ItemID.HellstoneBar:
                    xpToAdd = 126 * XP.oresPerBar(126) * itemStack * 2 / 3;
                    break;
                case ItemID.CobaltBar:
                case ItemID.PalladiumBar:
                    xpToAdd = 204 * XP.oresPerBar(204) * itemStack * 2 / 3;
                    break;
                case ItemID.MythrilBar:
                case ItemID.OrichalcumBar:
                    xpToAdd = 330 * XP.oresPerBar(330) * itemStack * 2 / 3;
                    break;
                case ItemID.AdamantiteBar:
                case ItemID.TitaniumBar:
                    xpToAdd = 432 * XP.oresPerBar(432) * itemStack * 2 / 3;
                    break;
                // Hallowed bars use 597, a value that has no tile case in updateMiningExp.
                case ItemID.HallowedBar:
                    xpToAdd = 597 * XP.oresPerBar(597) * itemStack * 2 / 3;
                    break;
                case ItemID.ChlorophyteBar:
                    xpToAdd = 813 * XP.oresPerBar(813) * itemStack * 2 / 3;
                    break;
                case ItemID.CopperOre:
                case ItemID.TinOre:
                    // Ores give half of the bar formula before rounding. With the same assumed
                    // XP.oresPerBar(5) of 3, one copper ore gives 5 * 3 * 1 / 3 = 5.
                    xpToAdd = 5 * XP.oresPerBar(5) * itemStack / 3;
                    break;
                case ItemID.IronOre:
                case ItemID.LeadOre:
                    xpToAdd = 9 * XP.oresPerBar(9) * itemStack / 3;
                    break;
                case ItemID.SilverOre:
                case ItemID.TungstenOre:
                    xpToAdd = 12 * XP.oresPerBar(12) * itemStack / 3;
                    break;
                case ItemID.GoldOre:
                case ItemID.PlatinumOre:
                    xpToAdd = 18 * XP.oresPerBar(18) * itemStack / 3;
                    break;
                case ItemID.DemoniteOre:
                case ItemID.CrimtaneOre:
                    xpToAdd = 30 * XP.oresPerBar(30) * itemStack / 3;
                    break;
                case ItemID.Meteorite:
                    xpToAdd = 48 * XP.oresPerBar(48) * itemStack / 3;
                    break;
                case ItemID.Obsidian:
                    xpToAdd = 78 * XP.oresPerBar(78) * itemStack / 3;
                    break;
                case ItemID.Hellstone:
                    xpToAdd = 126 * XP.oresPerBar(126) * itemStack / 3;
                    break;
                case ItemID.CobaltOre:
                case ItemID.PalladiumOre:
                    xpToAdd = 204 * XP.oresPerBar(204) * itemStack / 3;
                    break;
                case ItemID.MythrilOre:
                case ItemID.OrichalcumOre:
                    xpToAdd = 330 * XP.oresPerBar(330) * itemStack / 3;
                    break;
                case ItemID.AdamantiteOre:
                case ItemID.TitaniumOre:
                    xpToAdd = 432 * XP.oresPerBar(432) * itemStack / 3;
                    break;
                // Item 3880 is scored with 597, the value hallowed bars use.
                case 3880:
                    xpToAdd = 597 * XP.oresPerBar(597) * itemStack / 3;
                    break;
                case ItemID.ChlorophyteOre:
                    xpToAdd = 813 * XP.oresPerBar(813) * itemStack / 3;
                    break;
                default:
                    xpToAdd = 1;
                    break;
            }

            // Every branch of the switch ends here, so each call makes exactly one crafting
            // UpdateExperience call.
            UpdateExperience(Skill.Crafting, xpToAdd);
        }
    }
}
