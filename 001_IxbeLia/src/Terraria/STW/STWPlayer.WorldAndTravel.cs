/*
 * Handles the player's side of world interaction: hover icons and right-click actions on special
 * tile types, a limited-charge double jump, per-update position checks, teleporting, herb bags and
 * switching to another world or instance. CheckPlayerCoordinates runs the map's teleport, exit and
 * portal checks on each call. On one map it also feeds the player's tile into
 * CheckAreasForTempleOfRaQuest, which advances the TempleOfRa quest status and then calls
 * CheckTempleOfRaShortcuts to set that map's wired mechanisms to match the status. SaveAndTransfer
 * resets the current map's per-visit state and sets the static saveAndTransferLock. It then queues
 * SaveAndTransferCallBack on the thread pool, which saves, loads Main.transferWorld and clears the
 * lock. Quest progress lives in questStatusMap and questDataMap, and the Ferrousanguis pedestals
 * share state through Ferrousanguis.deadSoldierFrame.
 */
using System;
using System.Threading;
using Terraria.STW.Map;
using Terraria.IO;
using Microsoft.Xna.Framework;
using Terraria.STWID;
using Terraria.ID;

namespace Terraria.STW
{
    public partial class STWPlayer : Player
    {
        /// <summary>
        /// For each handled tile type, sets noThrow to 2 and showItemIcon to true, and picks the
        /// item id for showItemIcon2 from the hovered tile's frame. Styles without a listed id
        /// still get noThrow and showItemIcon, but showItemIcon2 keeps its previous value. Tile
        /// types not listed here are not touched.
        /// </summary>
        public override void CheckTileTargetOnHover(Tile targetTile)
        {
            if (targetTile.type == 466)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameX / 18;

                showItemIcon2 = 3989;
            }
            else if(targetTile.type == 467)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameX / 18;

                // The frame column is frameX / 18, so frameX 0 gives 3990 and frameX 18 gives
                // 4082.
                if (type == 0)
                {
                    showItemIcon2 = 3990;          
                }
                else if (type == 1)
                {
                    showItemIcon2 = 4082;
                }
            }
            else if (targetTile.type == 482)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameX / 18;

                if (type == 0)
                {
                    showItemIcon2 = 4082;
                }

            }
            else if (targetTile.type == 469)
            {
                noThrow = 2;
                showItemIcon = true;

                showItemIcon2 = 3989;
            }
            else if (targetTile.type == 465)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameX / 36;

                showItemIcon2 = 3988;
            }
            else if (targetTile.type == 471 || targetTile.type == 472)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameY;
                int doorType = 0;

                // Repeated subtraction gives the same result as integer division by 90 for a
                // non-negative frameY. For example, frameY 200 leaves doorType 2 and shows 4101.
                // Styles 5 and above set no icon.
                while(type >= 90)
                {
                    type -= 90;
                    doorType++;
                }

                if(doorType == 0)
                {
                    showItemIcon2 = 4072;
                }
                else if(doorType == 1)
                {
                    showItemIcon2 = 4100;
                }
                else if (doorType == 2)
                {
                    showItemIcon2 = 4101;
                }
                else if (doorType == 3)
                {
                    showItemIcon2 = 4165;
                }
                else if (doorType == 4)
                {
                    showItemIcon2 = 4179;
                }

            }
            else if (targetTile.type == 79)
            {
                noThrow = 2;
                showItemIcon = true;

                // The style row is frameY / 36, so only frameY values 0 to 35 show item 4081.
                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameY / 36;

                if (type == 0)
                {
                    showItemIcon2 = 4081;
                }
            }
            else if (targetTile.type == 500)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameY / 36;

                if (type == 0)
                {
                    showItemIcon2 = 4114;
                }
                else if (type == 1)
                {
                    showItemIcon2 = 4115;
                }
            }
            else if (targetTile.type == 499)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameY / 36;

                // Only the second 36-pixel style row (frameY 36 to 71) sets an icon for this tile
                // type.
                if (type == 1)
                {
                    showItemIcon2 = 3508;
                }
            }
            else if (targetTile.type == 488)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameX / 36;

                // Here the style column is frameX / 36, and only column 3 (frameX 108 to 143)
                // shows item 39.
                if (type == 3)
                {
                    showItemIcon2 = 39;
                }
            }
            else if (targetTile.type == 501)
            {
                noThrow = 2;
                showItemIcon = true;

                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameX / 36;

                if (type == 0)
                {
                    showItemIcon2 = 4121;
                }
            }
            else if(targetTile.type == 496)
            {
                int x = tileTargetX;
                int y = tileTargetY;

                // Walks left and then up while the neighbour is also type 496, which reaches the
                // structure's top-left tile. That tile is the key into
                // Ferrousanguis.deadSoldierFrame, so hovering any tile of a pedestal finds the
                // same entry. The right-click handler uses the same walk.
                while (Main.tile[x - 1, y].type == 496)
                {
                    x -= 1;
                }
                while (Main.tile[x, y - 1].type == 496)
                {
                    y -= 1;
                }

                Point pedestal = new Point(x, y);
                // Pedestals only respond once AGhoulishTask status is at least 1. Frame 0 shows
                // item 8, and frame 19 shows a reward that depends on which of the three known
                // pedestal origins was found.
                if (questStatusMap[STWQuestID.AGhoulishTask] >= 1)
                {
                    if (Ferrousanguis.deadSoldierFrame[pedestal] == 0)
                    {
                        noThrow = 2;
                        showItemIcon = true;

                        showItemIcon2 = 8;
                    }
                    else if (Ferrousanguis.deadSoldierFrame[pedestal] == 19)
                    {
                        if (pedestal == new Point(5366, 599))
                        {
                            noThrow = 2;
                            showItemIcon = true;

                            showItemIcon2 = 4144;
                        }
                        if (pedestal == new Point(5334, 597))
                        {
                            noThrow = 2;
                            showItemIcon = true;

                            showItemIcon2 = 4146;
                        }
                        if (pedestal == new Point(5306, 597))
                        {
                            noThrow = 2;
                            showItemIcon = true;

                            showItemIcon2 = 4145;
                        }

                    }
                }
                
            } 
        }

        /// <summary>
        /// special interactions
        /// </summary>
        public override void CheckTileTargetOnRightClick(Tile targetTile)
        {
            // Needs item 3989 somewhere FindItem can see it, since FindItem returns -1 when the
            // item is missing. The destination depends on the player's tile row: at row 670 or
            // lower on screen (Y / 16 >= 670) the player goes to (2672, 299), otherwise to (2935,
            // 943).
            if (targetTile.type == 469)
            {
                int index = FindItem(3989);
                if(index != -1)
                {
                    if((int)(position.Y / 16f) >= 670)
                    {
                        Main.NewText("The Relic Shines brightly when it touches the altar. You appear in a Temple in the sky.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);

                        short status;
                        // TryGetValue leaves the quest untouched if the player has no TempleOfRa
                        // entry yet. Only status 15 advances, to 16, which is the step the area
                        // checks in CheckAreasForTempleOfRaQuest never raise. Unlike the rest of
                        // this method, this reads and writes the local client's player
                        // (Main.player[Main.myPlayer]) rather than this.
                        if(Main.player[Main.myPlayer].questStatusMap.TryGetValue(STWQuestID.TempleOfRa, out status))
                        {
                            if(status == 15)
                            {
                                status++;
                                Main.player[Main.myPlayer].updateQuestData(STWQuestID.TempleOfRa, status);
                            }
                        }

                        TeleportToLocation(2672, 299);
                    }
                    else
                    {
                        Main.NewText("The Relic Shines brightly when it touches the altar. You appear in a back in the pyramid.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);

                        TeleportToLocation(2935, 943);
                    }
                }
            }
            else if (targetTile.type == 471)
            {
                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameY;
                // Door style is frameY / 90, the same grouping as the hover loop. Style 0 doors
                // can never be opened here.
                int doorType = type / 90;

                if (doorType == 0)
                {
                    Main.NewText("This door is too heavy to open.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);

                }
                else
                {
                    // A few gates are identified by map and tile column alone and always refuse to
                    // open. On the tutorial island the refusal also moves TutorialTroubles from 5
                    // to 6.
                    if(Main.currentMap == Main.Sivania && Player.tileTargetX == 3534)
                    {
                        Main.NewText("This gate is locked.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);
                    }
                    else if (Main.currentMap == Main.Ferrousanguis && Player.tileTargetX == 5719)
                    {
                        Main.NewText("This gate is locked.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);
                    }
                    else if (Main.currentMap == Main.TutorialIsland && Player.tileTargetX == 3571)
                    {
                        short status = questStatusMap[STWQuestID.TutorialTroubles];
                        Main.NewText("It won't budge. There appears to be a mechanism controlling the lock.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);

                        if(status == 5)
                        {
                            status++;
                            updateQuestData(STWQuestID.TutorialTroubles, status);
                        }
                    }
                    else
                    {
                        // OpenLargeDoor returns false when the door could not swing toward the
                        // player's facing direction, so a second attempt swings it the other way.
                        bool res = STWMap.OpenLargeDoor(Player.tileTargetX, Player.tileTargetY, direction);

                        if (!res)
                        {
                            STWMap.OpenLargeDoor(Player.tileTargetX, Player.tileTargetY, direction * -1);
                        }
                    }

                    
                }
                // Sent after every branch of the 471 case, including the refusals, with 0 as the
                // action argument here and 1 in the closing case below.
                NetMessage.SendData(19, -1, -1, "", 0, (float)Player.tileTargetX, (float)Player.tileTargetY, (float)direction, 0, 0, 0);
            }
            else if (Main.tile[Player.tileTargetX, Player.tileTargetY].type == 472)
            {
                int type = Main.tile[Player.tileTargetX, Player.tileTargetY].frameY;
                int doorType = type / 90;

                if (doorType == 0)
                {
                    Main.NewText("This door is too heavy to close.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);
                }
                else
                {
                    // These checks mirror the opening case. The tutorial door at column 3571 stays
                    // open, and in OdinsFjord doors at columns 728 to 735 only close if the player
                    // holds item 4177.
                    if (Main.currentMap == Main.TutorialIsland && Player.tileTargetX == 3571)
                    {
                        short status = questStatusMap[STWQuestID.TutorialTroubles];
                        Main.NewText("The mechanism prevents the door from closing.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);
                    }
                    else if (Main.currentMap == Main.OdinsFjord && Player.tileTargetX >= 728 && Player.tileTargetX <= 735  && !HasItem(4177))
                    {
                        Main.NewText("A chill runs down your spine as you reach for the door. You don't feel well equipped to enter this room.", byte.MaxValue, byte.MaxValue, byte.MaxValue, false);
                    }
                    else
                    {
                        STWMap.CloseLargeDoor(Player.tileTargetX, Player.tileTargetY, false);
                    }
                }
                   
                NetMessage.SendData(19, -1, -1, "", 1, (float)Player.tileTargetX, (float)Player.tileTargetY, (float)direction, 0, 0, 0);
            }

            else if (targetTile.type == 478)
            {
                // Derives the spawn tile from the clicked bed tile. The piece's left edge is
                // tileTargetX - frameX / 18. Frame columns 0 to 3 add 2 and columns 4 and up add
                // 5. For example, frameX 36 at column 100 gives x = 100 - 2 + 2 = 100, and frameX
                // 90 at column 100 gives x = 100 - 5 + 5 = 100.
                int x = Player.tileTargetX;
                int y = Player.tileTargetY;
                x += Main.tile[Player.tileTargetX, Player.tileTargetY].frameX / 18 * -1;
                if (Main.tile[Player.tileTargetX, Player.tileTargetY].frameX >= 18 * 4)
                {
                    x += 4;
                    x++;
                }
                else
                {
                    x += 2;
                }

                int frameRow = Main.tile[Player.tileTargetX, Player.tileTargetY].frameY / 18;
                int bedStyle = 0;
                // Reduces the frame row to 0 or 1, its row within a two-row style, so y becomes
                // the top row plus 2. For example, frameY 54 (row 3) leaves frameRow 1, so y =
                // tileTargetY - 1 + 2.
                while (frameRow > 1)
                {
                    frameRow -= 2;
                    bedStyle++;
                }
                y -= frameRow;
                y += 2;
                // The comparison below reads SpawnX and SpawnY after FindSpawn runs. Clicking the
                // bed that is already the spawn point removes it and returns without setting a new
                // one.
                FindSpawn();

                if (SpawnX == x && SpawnY == y)
                {
                    RemoveSpawn();
                    Main.NewText("Spawn point removed!", byte.MaxValue, 240, 20, false);
                    return;
                }
                // Main.adventureMod skips Player.CheckSpawn, so the spawn is set without that
                // validation.
                if (Main.adventureMod || Player.CheckSpawn(x, y))
                {
                    ChangeSpawn(x, y);

                    Main.NewText("Spawn point set!", byte.MaxValue, 240, 20, false);
                }

            }
            else if (targetTile.type == 496)
            {
                int x = tileTargetX;
                int y = tileTargetY;

                while (Main.tile[x - 1, y].type == 496)
                {
                    x -= 1;
                }
                while (Main.tile[x, y - 1].type == 496)
                {
                    y -= 1;
                }

                Point pedestal = new Point(x, y);
                // At frame 0 a click advances the pedestal to frame 1. It also sets that
                // pedestal's slot in questDataMap[AGhoulishTask] from 0 to 1: slot 0, 1 or 2 for
                // the three known origins. Other pedestals only advance their frame. Only frames 0
                // and 19 respond to a click.
                if (questStatusMap[STWQuestID.AGhoulishTask] >= 1)
                {
                    if (Ferrousanguis.deadSoldierFrame[pedestal] == 0)
                    {
                        Ferrousanguis.deadSoldierFrame[pedestal] += 1;

                        if(pedestal == new Point(5366, 599))
                        {
                            if (questDataMap[STWQuestID.AGhoulishTask][0] == 0)
                            {
                                questDataMap[STWQuestID.AGhoulishTask][0] = 1;
                            }
                        }

                        if (pedestal == new Point(5334, 597))
                        {
                            if (questDataMap[STWQuestID.AGhoulishTask][1] == 0)
                            {
                                questDataMap[STWQuestID.AGhoulishTask][1] = 1;
                            }
                        }

                        if (pedestal == new Point(5306, 597))
                        {
                            if (questDataMap[STWQuestID.AGhoulishTask][2] == 0)
                            {
                                questDataMap[STWQuestID.AGhoulishTask][2] = 1;
                            }
                        }
                    }
                    else if (Ferrousanguis.deadSoldierFrame[pedestal] == 19)
                    {
                        // At frame 19 the pedestal's reward item is spawned at its top-left tile
                        // in pixels (x * 16, y * 16) with a 32 by 32 box.
                        if (pedestal == new Point(5366, 599))
                        {
                            Item.NewItem(x * 16, y * 16, 32, 32, 4144, 1, false, 0, false, false);
                        }

                        if (pedestal == new Point(5334, 597))
                        {
                            Item.NewItem(x * 16, y * 16, 32, 32, 4146, 1, false, 0, false, false);
                        }

                        if (pedestal == new Point(5306, 597))
                        {
                            Item.NewItem(x * 16, y * 16, 32, 32, 4145, 1, false, 0, false, false);
                        }

                    }
                }
            }        
        }

        /// <summary>
        /// Each double jump with the cloud effect uses one charge from the equipped Cloud in a
        /// Bottle. When charges reach 0 the accessory becomes an Empty Bottle with charges set to
        /// -1. Without the bottle equipped the method returns without changing anything.
        /// </summary>
        public override void CheckJumpEffect()
        {
            int itemIndex;

            if (this.dJumpEffectCloud)
            {
                bool hasCloudBottle = HasItemEquipped(ItemID.CloudinaBottle, out itemIndex);
                if (!hasCloudBottle)
                {
                    return;
                }

                this.armor[itemIndex].charges--;
                if (this.armor[itemIndex].charges == 0)
                {
                    Main.NewText("The Cloud in your Bottle vanishes.", byte.MaxValue, byte.MaxValue, byte.MaxValue);
                    armor[itemIndex].charges = -1;
                    this.armor[itemIndex].SetDefaults(ItemID.EmptyBottle, false);
                }
            }
        }

        /// <summary>
        /// Runs the map's teleport, exit, portal and misc checks in that order.
        /// </summary>
        public override void CheckPlayerCoordinates()
        {
            STWMap.checkTeleports(this);
            STWMap.CheckWorldExits(this);
            STWMap.CheckInstancePortals(this);
            STWMap.checkCoordsMisc(this);

            // The Temple of Ra areas are only checked on the map with this MAP_ID, using the
            // player's top-left position in tiles.
            if (Main.currentMap.MAP_ID == 1180627441)
            {
                int x = (int)position.X / 16;
                int y = (int)position.Y / 16;
                CheckAreasForTempleOfRaQuest(x, y);  
            }

            // prevTileX and prevTileY are stored after the checks. During them, getPrevX, getPrevY
            // and getPrevTile still return the tile from the previous call.
            prevTileX = (int)position.X / 16;
            prevTileY = (int)position.Y / 16;
        }

        /// <summary>
        /// Sets the single flag for the given zone and clears none of the others. Zones without a
        /// case are ignored.
        /// </summary>
        public void setZone(STWZoneID zone)
        {
            switch (zone)
            {

                case STWZoneID.DesertOutpost:
                    {
                        zoneDesertOutpost = true;
                        break;
                    }
                case STWZoneID.FossilCave:
                    {
                        zoneFossilCave = true;
                        break;
                    }

                case STWZoneID.SivaniaForest:
                    {
                        zoneSivaniaForest = true;
                        break;
                    }

                case STWZoneID.DeadGreatForest:
                    {
                        zoneDeadGreatForest = true;
                        break;
                    }
                case STWZoneID.DeadGreatForestBattle:
                    {
                        zoneDeadGreatForestBattle = true;
                        break;
                    }

                case STWZoneID.FerrousanguisFort:
                    {
                        zoneFerrousanguisFort = true;
                        break;
                    }
                case STWZoneID.FerrousanguisBattleField:
                    {
                        zoneFerrousanguisBattleField = true;
                        break;
                    }

                case STWZoneID.TutorialTunnel:
                    {
                        zoneTutorialTunnel = true;
                        break;
                    }
                case STWZoneID.TutorialMountain:
                    {
                        zoneTutorialMountain = true;
                        break;
                    }
                case STWZoneID.TutorialFakeBeach:
                    {
                        zoneTutorialFakeBeach = true;
                        break;
                    }

                case STWZoneID.IceImpRoom:
                    {
                        zoneIceImpRoom = true;
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Works on a local copy of the TempleOfRa status, with x and y in tile coordinates. Each
        /// area advances the status by one only when the status equals that area's step, so areas
        /// must be reached in order. For example, standing in the entrance area at status 0 saves
        /// 1. No area here raises status 6 or 7, and 15 advances only through the altar
        /// right-click.
        /// </summary>
        public void CheckAreasForTempleOfRaQuest(int x, int y)
        {
            short status = questStatusMap[STWQuestID.TempleOfRa];

            Area area_entrance_0 = new Area(2696, 1164, 2707, 1169, "");
            if (area_entrance_0.containsLocation(x, y))
            {
                if (status == 0)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                // Shortcut areas re-sync the mechanisms on every call while the player stands
                // inside them, even when the status does not change, so mechanisms match the saved
                // step on return visits.
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_1 = new Area(2794, 1153, 2802, 1182, "");
            if (area_temple_shortcuts_1.containsLocation(x, y))
            {
                if (status == 1)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_2 = new Area(2860, 1145, 2863, 1149, "");
            if (area_temple_shortcuts_2.containsLocation(x, y))
            {
                if (status == 2)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            // Steps 3 and 4 only advance the status. Their areas do not call
            // CheckTempleOfRaShortcuts.
            Area area_temple_3 = new Area(2902, 1132, 2904, 1135, "");
            if (area_temple_3.containsLocation(x, y))
            {
                if (status == 3)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
            }

            Area area_temple_4 = new Area(2954, 1114, 2958, 1120, "");
            if (area_temple_4.containsLocation(x, y))
            {
                if (status == 4)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
            }

            Area area_temple_shortcuts_3 = new Area(3039, 1132, 3042, 1137, "");
            if (area_temple_shortcuts_3.containsLocation(x, y))
            {
                if (status == 5)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_4 = new Area(2814, 1051, 2816, 1066, "");
            if (area_temple_shortcuts_4.containsLocation(x, y))
            {
                if (status == 8)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_5 = new Area(2962, 1044, 2965, 1056, "");
            if (area_temple_shortcuts_5.containsLocation(x, y))
            {
                if (status == 9)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_6 = new Area(2962, 964, 2972, 971, "");
            if (area_temple_shortcuts_6.containsLocation(x, y))
            {
                if (status == 10)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_7 = new Area(2845, 1019, 2847, 1031, "");
            if (area_temple_shortcuts_7.containsLocation(x, y))
            {
                if (status == 11)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_8 = new Area(2924, 987, 2926, 1001, "");
            if (area_temple_shortcuts_8.containsLocation(x, y))
            {
                if (status == 12)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_9 = new Area(2871, 987, 2874, 999, "");
            if (area_temple_shortcuts_9.containsLocation(x, y))
            {
                if (status == 13)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }

            Area area_temple_shortcuts_10 = new Area(2924, 954, 2926, 969, "");
            if (area_temple_shortcuts_10.containsLocation(x, y))
            {
                if (status == 14)
                {
                    status += 1;
                    updateQuestData(STWQuestID.TempleOfRa, status);
                }
                CheckTempleOfRaShortcuts(status);
            }
        }

        /// <summary>
        /// Each check has the form (step at or past N and the tile in its not-yet state) or (step
        /// before N and the tile in its done state), because &amp;&amp; binds before ||. A wire is
        /// tripped only when the observed tile disagrees with what the step calls for, so repeated
        /// calls leave matching mechanisms alone. For example, at step 1 a type 471 tile at (2694,
        /// 1165) is tripped, while a 472 tile is not.
        /// </summary>
        public void CheckTempleOfRaShortcuts(short questStep)
        {
            if (questStep >= 1 && Main.tile[2694, 1165].type == 471 || questStep < 1 && Main.tile[2694, 1165].type == 472)
            {
                STWWiring.TripWire(2694, 1165, 1, 1);
            }


            if (questStep >= 2 && Main.tile[2787, 1165].inActive() || questStep < 2 && !Main.tile[2787, 1165].inActive())
            {
                STWWiring.TripWire(2789, 1166, 1, 1);
            }

            if (questStep >= 3 && !Main.tile[2859, 1150].inActive() || questStep < 3 && Main.tile[2859, 1150].inActive())
            {
                STWWiring.TripWire(2860, 1149, 1, 1);
            }

            if (questStep >= 6 && !Main.tile[3038, 1137].inActive() || questStep < 6 && Main.tile[3038, 1137].inActive())
            {
                STWWiring.TripWire(3041, 1137, 1, 1);
            }

            if (questStep >= 7 && Main.tile[2700, 1159].inActive() || questStep < 7 && !Main.tile[2700, 1159].inActive())
            {
                STWWiring.TripWire(2700, 1160, 1, 1);
            }


            // In several checks the tile read (row 1224) differs from the tripped point, so these
            // compare the step with the state of the row 1224 tile, not the tile at the trip
            // coordinates.
            if (questStep >= 9 && Main.tile[2844, 1224].inActive() || questStep < 9 && !Main.tile[2844, 1224].inActive())
            {
                STWWiring.TripWire(2824, 1065, 1, 1);
            }

            if (questStep >= 10 && !Main.tile[2967, 1058].inActive() || questStep < 10 && Main.tile[2967, 1058].inActive())
            {
                STWWiring.TripWire(2967, 1057, 1, 1);
            }

            if (questStep >= 11 && Main.tile[2864, 1224].inActive() || questStep < 11 && !Main.tile[2864, 1224].inActive())
            {
                STWWiring.TripWire(2955, 970, 1, 1);
            }

            if (questStep >= 12 && !Main.tile[2848, 1031].inActive() || questStep < 12 && Main.tile[2848, 1031].inActive())
            {
                STWWiring.TripWire(2844, 1031, 1, 1);
            }

            if (questStep >= 13 && Main.tile[2884, 1224].inActive() || questStep < 13 && !Main.tile[2884, 1224].inActive())
            {
                STWWiring.TripWire(2915, 999, 1, 1);
            }

            if (questStep >= 14 && !Main.tile[2875, 999].inActive() || questStep < 14 && Main.tile[2875, 999].inActive())
            {
                STWWiring.TripWire(2872, 999, 1, 1);
            }

            if (questStep >= 15 && Main.tile[2904, 1224].inActive() || questStep < 15 && !Main.tile[2904, 1224].inActive())
            {
                STWWiring.TripWire(2891, 966, 1, 1);
            }
        }

        public int getPrevX()
        {
            return prevTileX;
        }

        public int getPrevY()
        {
            return prevTileY;
        }

        public Point getPrevTile()
        {
            return new Point(prevTileX, prevTileY);
        }

        /// <summary>
        /// Forwards to the tile-coordinate overload with the same defaults.
        /// </summary>
        public void TeleportToLocation(Point point, bool resetFallStart = true, int BlackFadeIn = 255)
        {
            TeleportToLocation(point.X, point.Y, resetFallStart, BlackFadeIn);
        }

        /// <summary>
        /// Tile coordinates are multiplied by 16 to get pixels, so tile (100, 50) becomes position
        /// (1600, 800).
        /// </summary>
        public void TeleportToLocation(int x, int y, bool resetFallStart = true, int BlackFadeIn = 255)
        {
            this.position.X = x * 16;
            this.position.Y = y * 16;

            // fallStart is the tile row where the current fall began. Resetting it to the new row
            // measures any fall from the destination instead of from where the player was.
            if (resetFallStart)
            {
                this.fallStart = (int)(this.position.Y / 16.0f);
            }

            // The fade, redraw and camera work apply only to the local player. The screen is
            // centred on the player: position plus half the player's size, minus half the screen
            // size.
            if (this.whoAmI == Main.myPlayer)
            {
                Main.BlackFadeIn = BlackFadeIn;

                Main.renderNow = true;
                // netMode 1 is a multiplayer client, the only mode that calls Netplay.newRecent
                // here.
                if (Main.netMode == 1)
                {
                    Netplay.newRecent();
                }
                Main.screenPosition.X = this.position.X + (float)(this.width / 2) - (float)(Main.screenWidth / 2);
                Main.screenPosition.Y = this.position.Y + (float)(this.height / 2) - (float)(Main.screenHeight / 2);
            }
        }

        /// <summary>
        /// Only tile type 79 records the player's current top-left tile as spawn. Any other tile
        /// leaves spawn unchanged.
        /// </summary>
        public void SetTPLocation(Tile tile)
        {
            Point point = new Point((int)position.X / 16, (int)position.Y / 16);
            if (tile.type == 79)
            {
                spawn = new Location(point.X, point.Y);
            }

        }

        public void TeleportItem(Item item)
        {

            // A Magic Mirror returns the player to the stored mirror location, resetting fall
            // start and using the full 255 fade. Any other item does nothing.
            if (item.type == ItemID.MagicMirror)
            {
                TeleportToLocation(mirror.x, mirror.y, true, 255);
            }
        }

        public static void SaveAndTransferCallBack(object threadContext)
        {
            // Any exception from the sounds is swallowed so the save and transfer continues.
            try
            {
                Main.PlaySound(34, -1, -1, 0);
                Main.PlaySound(35, -1, -1, 0);
            }
            catch
            {
            }
            if (Main.netMode == 0)
            {
                Terraria.IO.WorldFile.CacheSaveTime();
            }
            Main.invasionProgress = 0;
            Main.invasionProgressDisplayLeft = 0;
            Main.invasionProgressAlpha = 0;
            // The menu state is switched before saving. The player file is saved with the current
            // map's isInstance flag.
            Main.menuMode = 10;
            Main.gameMenu = true;
            Player.SavePlayer(Main.ActivePlayerFileData, Main.currentMap.isInstance);

            // In single player the world file is saved. In multiplayer the connection is dropped
            // and the game switches to single-player mode before the new world loads.
            if (Main.netMode == 0)
            {
                Terraria.IO.WorldFile.saveWorld(false, false);
                Main.PlaySound(10, -1, -1, 1);
            }
            else
            {
                Netplay.disconnect = true;
                Main.netMode = 0;
            }

            Main.LoadWorlds();
            Main.PlaySound(10, -1, -1, 1);
            // Main.transferWorld must be set before SaveAndTransfer is called. Its MAP_NAME
            // appended to Main.WorldPath locates the world file whose metadata playWorld loads.
            Main.currentMap = Main.transferWorld;

            Main.ActiveWorldFileData = WorldFile.GetAllMetadata(Main.WorldPath + Main.transferWorld.MAP_NAME, false);

            WorldGen.playWorld();
            System.GC.Collect();

            Main.menuMode = 10;

            // Each inventory item is reloaded after the new world is active.
            for (int i = 0; i < Main.player[Main.myPlayer].inventory.Length; i++)
            {
                STWItem.STWReloadItemInContext(Main.player[Main.myPlayer].inventory[i]);
            }

            // The lock is cleared only as the final step, so another transfer cannot start until
            // the whole sequence has run.
            saveAndTransferLock = false;
        }

        /// <summary>
        /// Does nothing while a transfer is already running. Otherwise it resets the leaving map's
        /// per-visit state first; the tutorial island also gets a fresh WorldGen.genRand before its
        /// tiles are reset. The lock is set before the work is queued, so a second call made before
        /// the callback finishes is ignored.
        /// </summary>
        public static void SaveAndTransfer()
        {
            if (!saveAndTransferLock)
            {
                if (Main.currentMap == Main.TutorialIsland)
                {
                    WorldGen.genRand = new Random();
                    TutorialIsland.resetIslandTiles();
                }
                else if (Main.currentMap == Main.Ferrousanguis)
                {
                    Ferrousanguis.resetDeadSoldierFrames();
                }
                else if (Main.currentMap == Main.OdinsFjord)
                {
                    OdinsFjord.resetLostCaverns();
                }
                else if (Main.currentMap == Main.Sivania)
                {
                    Sivania.resetSnakeTileRoom();
                }

                saveAndTransferLock = true;
                Main.PlaySound(11, -1, -1, 1);
                ThreadPool.QueueUserWorkItem(new WaitCallback(SaveAndTransferCallBack), (object)1);
            }

        }

        /// <summary>
        /// Returns true if the item is in the inventory or the trash slot. index comes from
        /// FindItem and stays -1 when the item is only in the trash. inTrash is true only for a
        /// trash match, and both can hold at once.
        /// </summary>
        public bool hasItemInInvOrTash(short itemID ,out int index, out bool inTrash)
        {
            bool result = false;
            index = FindItem(itemID);
            inTrash = false;
            if(index != -1)
            {
                result = true;
            }

            if(this.trashItem.type == itemID)
            {
                result = true;
                inTrash = true;
            }

            return result;
        }

        /// <summary>
        /// Drops 2 to 4 stacks (Next's upper bound is exclusive), plus one more with a 1 in 3
        /// chance, for 2 to 5 in total. Each stack picks any herb from STWItemSets.herbs, so types
        /// can repeat. Its count is 2 to 4, plus 1 to 4 more with a 1 in 3 chance, giving 2 to 8.
        /// </summary>
        public override void OpenHerbBagSTW()
        {
            int herbsToDrop = Main.rand.Next(2, 5);
            if (Main.rand.Next(3) == 0)
            {
                herbsToDrop++;
            }

            for (int i = 0; i < herbsToDrop; i++)
            {
                int herbReward = Main.rand.Next(STWItemSets.herbs.Length);
                herbReward = STWItemSets.herbs[herbReward];

                int herbCount = Main.rand.Next(2, 5);
                if (Main.rand.Next(3) == 0)
                {
                    herbCount += Main.rand.Next(1, 5);
                }

                int index = Item.NewItem((int)this.position.X, (int)this.position.Y, this.width, this.height, herbReward, herbCount, false, 0, false, false);
                // A multiplayer client announces each spawned item with message 21 and the new
                // item's index.
                if (Main.netMode == 1)
                {
                    NetMessage.SendData(21, -1, -1, "", index, 1f, 0f, 0f, 0, 0, 0);
                }
            }
        }

        public override void OpenBossBagSTW(int type)
        {
            if (type == ItemID.KingSlimeBossBag)
            {

            }
        }

        /// <summary>
        /// currentMap and lastKnownLocation are only updated outside instances, so they keep the
        /// last non-instance world. A non-positive position stores (0, 0) even inside an instance.
        /// For example, position (1600, 3200) stores tile (100, 200).
        /// </summary>
        public void setLastKnownLocation()
        {
            if(!Main.currentMap.isInstance)
            {
                currentMap = Main.currentMap.MAP_ID;
            }
            
            if(position.X <= 0 || position.Y <= 0)
            {
                lastKnownLocation = new Point(0, 0);
            }
            else
            {
                if (!Main.currentMap.isInstance)
                {
                    lastKnownLocation = new Point((int)(position.X / 16), (int)(position.Y / 16));
                }
            }
        }

        /// <summary>
        /// setLastKnownLocation runs first, so it records the world being left rather than the new
        /// instance. The created instance becomes Main.currentInstance. The map view is disabled
        /// for every world type except PlayerHouse.
        /// </summary>
        public void connectToNewInstance(WorldType worldType, string instanceName = null)
        {
            setLastKnownLocation();

            InstanceWorld world = new InstanceWorld();
            Main.currentInstance = world.CreateNewInstanceWorld(worldType, instanceName);

            if (worldType != WorldType.PlayerHouse)
            {
                Main.mapEnabled = false;
            }
        }
    }
}
