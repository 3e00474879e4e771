/*
 * Holds one map's gameplay layout and runs the per-tick checks that read it. The layout covers
 * teleports, world exits, instance portals, enemy spawn areas and triggers, ore, pot, fish and
 * plant areas, zones, wire and area triggers, and NPC locations, each stored as a list of Area
 * entries. The instance Add methods fill these lists. The static check methods convert the local
 * player's pixel position to tiles by dividing by 16 and test it against the lists of
 * Main.currentMap. The rest of the class places, frames, checks and breaks custom multi-tile
 * objects and large doors, drops items when they break, and dispatches world-specific work on
 * Main.worldID. Shared state lives on Main (currentMap, currentInstance, transferWorld, the tile
 * and chest arrays) and in WorldGen.destroyObject, which each Check method sets around its
 * KillTile loop and returns early on while it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Terraria;
using Terraria.ID;
using Terraria.ALREDOR;
using Terraria.ALREDOR.Map;
using Terraria.ALREDOR.UI;
using Terraria.STWID;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.ALREDOR
{
	/// <summary>
	/// Instance methods fill this object's lists, but every static check reads Main.currentMap, so
	/// a map's areas act only while it is the current map.
	/// </summary>
	public class ALREDORMap
	{
		/// <summary>
		/// The constructor copies the world's layer depths and creates every list empty, so the Add
		/// methods and checks can iterate at once without null tests.
		/// </summary>
		public ALREDORMap(int ID, string name)
		{
            MAP_ID = ID;
            MAP_NAME = name;

			// IDs -1 and 1 are the instance maps: spawnRate goes from its field default of 1 to 2.
			// ID 1 also gets isPoW and is the one instance that SpawnNormalMobs refuses.
			if (ID == -1 || ID == 1)
			{
				isInstance = true;
				spawnRate = 2;

                if (ID == 1)
                {
                    isPoW = true;
                }
			}

            // These are read from Main when the object is built, so they reflect the world loaded
            // at that moment. For example, maxTilesY 1200 gives cavern 1000, the same offset
            // SetHellLevel uses for hellLevel.
            surface = (int)Main.worldSurface;
            underground = (int)Main.rockLayer;
            cavern = Main.maxTilesY - 200;

            potLocations = new List<Tuple<Area, List<int>>>();
            npcLocations = new List<Tuple<NPC, Location>>();
            npcAreas = new List<Tuple<Area, List<int>>>();
            npcSpawnTriggers = new List<Tuple<Area, Point>>();
            fishLocations = new List<Tuple<Area, List<int>>>();
            oreLocations = new List<Tuple<Area, List<ushort>>>();
            plantLocations = new List<Tuple<Area, int>>();
            wireTriggers = new List<Tuple<Area, Point>>();
            areaTriggers = new List<Area>();
            teleportLocations = new List<Tuple<Area, Point>>();
            worldExits = new List<Tuple<Area, ALREDORMap>>();
            zoneAreas = new List<Area>();
            instancePortals = new List<Tuple<Area, WorldType>>();
		}

        /// <summary>
        /// Mining and tile placing are global Main flags, so whichever map last called this decides
        /// them. Only IDs -1 and 1 turn them on; every other ID turns both off.
        /// </summary>
        public void UpdatePermissions()
        {
            if (MAP_ID == -1 || MAP_ID == 1)
            {
                Main.enableMining = true;
                Main.enableTilePlacing = true;
            }
            else
            {
                Main.enableMining = false;
                Main.enableTilePlacing = false;
            }
        }

        /// <summary>
        /// Returns true only for an instance whose ID is not 1. With the constructor's settings
        /// that is ID -1, since isInstance is a public field and could be set elsewhere.
        /// </summary>
        public bool SpawnNormalMobs()
        {
            bool spawn = false;

            if (isInstance && MAP_ID != 1)
            {
                spawn = true;
            }

            return spawn;
        }

        /// <summary>
        /// Mutates and stores the caller's Area object itself, so later changes to that Area also
        /// change this teleport. The default of up=true makes the teleport fire on an up-key press
        /// in checkTeleports.
        /// </summary>
        public void AddTeleports(Area area, int destX, int destY, bool up = true, bool down = false, bool left = false, bool right = false, TriggerConditions conditions = null)
        {
            area.setDirections(up, down, left, right);
            area.criteria = conditions;
            Point destinationPoint = new Point(destX, destY);
            teleportLocations.Add(new Tuple<Area, Point>(area, destinationPoint));
        }

        /// <summary>
        /// Same as the Area overload, but it builds the Area from inclusive tile bounds with an
        /// empty name.
        /// </summary>
        public void AddTeleports(int minX, int minY, int maxX, int maxY, int destX, int destY, bool up = true, bool down = false, bool left = false, bool right = false, TriggerConditions conditions = null)
        {
            Area area = new Area(minX, minY, maxX, maxY, "");
            area.setDirections(up, down, left, right);
            area.criteria = conditions;
            Point destinationPoint = new Point(destX, destY);
            teleportLocations.Add(new Tuple<Area, Point>(area, destinationPoint));
        }

        /// <summary>
        /// The portal's areaName becomes the .wld file name that CheckInstancePortals looks for.
        /// For PlayerHouse the caller's name is kept, and every other type is renamed.
        /// </summary>
        public void AddInstanceAreas(Area area, WorldType instanceType, int timeLeft = -1, bool up = true, bool down = false, bool left = false, bool right = false, TriggerConditions conditions = null)
        {
            area.setDirections(up, down, left, right);
            area.criteria = conditions;
            
            if (instanceType != WorldType.PlayerHouse)
            {
                //Names instance worlds after the current time (yyyyMMddHHmmssffff)
                area.areaName = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            }

            // Only a positive lifetime makes the area volatile. The default -1, or zero, leaves it
            // without a timer; CheckInstancePortals drops a portal when its countdown() reports 0.
            if (timeLeft > 0)
            {
                area.makeVolatile(timeLeft);
            }

            //Adds new instance portal
            instancePortals.Add(new Tuple<Area, WorldType>(area, instanceType));
        }

        /// <summary>
        /// Unlike the Area overload, this one never renames the area, so areaName stays empty
        /// whatever instanceType is passed.
        /// </summary>
        public void AddInstanceAreas(int minX, int minY, int maxX, int maxY, WorldType instanceType, int timeLeft = -1, bool up = true, bool down = false, bool left = false, bool right = false, TriggerConditions conditions = null)
        {
            Area area = new Area(minX, minY, maxX, maxY, "");
            area.setDirections(up, down, left, right);
            area.criteria = conditions;

            if (timeLeft > 0)
            {
                area.makeVolatile(timeLeft);
            }

            //Adds new instance portal
            instancePortals.Add(new Tuple<Area, WorldType>(area, instanceType));
        }

        /// <summary>
        /// The condition delegate is invoked by checkAreaTriggers on every call while the player
        /// stands inside. An area added with null conditions is stored but never runs anything.
        /// </summary>
        public void AddTriggerArea(int minX, int minY, int maxX, int maxY, TriggerConditions conditions = null)
        {
            Area newTriggerArea = new Area(minX, minY, maxX, maxY, "");
            newTriggerArea.criteria = conditions;

            areaTriggers.Add(newTriggerArea);
        }

        /// <summary>
        /// The time argument becomes spawnTime, which checkWireTriggers counts down while the
        /// player is inside. Each time it reaches zero, the wire at triggerPoint is tripped once.
        /// </summary>
        public void AddTriggerArea(int minX, int minY, int maxX, int maxY, Point triggerPoint, int time = 30)
        {
            Area newTriggerArea = new Area(minX, minY, maxX, maxY, "");
            newTriggerArea.spawnTime = time;

            wireTriggers.Add(new Tuple<Area, Point>(newTriggerArea, triggerPoint));
        }

        /// <summary>
        /// Bounds are inclusive in both loops. Before registering, any tile in the rectangle
        /// painted with color 25 has its paint set back to 0.
        /// </summary>
        public void AddOreArea(int minX, int minY, int maxX, int maxY, List<ushort> itemList, bool force = false, int time = 0, bool dynamic = true)
        {
            for (int i = minX; i <= maxX; i++)
            {
                for (int j = minY; j <= maxY; j++)
                {
                    if (Main.tile[i, j].color() == 25)
                    {
                        WorldGen.paintTile(i, j, 0, false);
                    }
                }
            }

            // With dynamic on, the respawn time is rescaled from the area's size.
            if (dynamic)
            {
                double saveSize = 1;
                // The width and height are plain differences, not inclusive counts. For example,
                // minX 100, maxX 110, minY 50, maxY 55 gives 10 * 5 = 50.
                int totalTiles = (maxX - minX) * (maxY - minY);

                // Integer division first: time 1200 becomes 2, then 2 * 1 * 50 * 60 = 6000 for the
                // 50-tile example. Any time below 600 becomes 0, which makes checkOreAreas respawn
                // that area on every call. saveSize is fixed at 1, so it never scales the result.
                time /= 600;
                time = time * (int)saveSize * totalTiles * 60;
            }

            Area oreArea = new Area(minX, minY, maxX, maxY, "");
            oreArea.forceSpawn = force;
            oreArea.spawnTime = time;
            
            oreLocations.Add(new Tuple<Area, List<ushort>>(oreArea, itemList));
        }
        /// <summary>
        /// Stores the pot area with its item list. force and time go onto the Area fields that
        /// other spawn code reads.
        /// </summary>
        public void AddPotArea(int minX, int minY, int maxX, int maxY, List<int> itemList, bool force = false, int time = 0)
        {
            Area potArea = new Area(minX, minY, maxX, maxY, "");
            potArea.forceSpawn = force;
            potArea.spawnTime = time;

            potLocations.Add(new Tuple<Area, List<int>>(potArea, itemList));
        }

        /// <summary>
        /// Unlike the other area helpers, this keeps the caller's name on the Area.
        /// </summary>
        public void AddFishArea(int minX, int minY, int maxX, int maxY, List<int> itemList, string name = "")
        {
            Area fishArea = new Area(minX, minY, maxX, maxY, name);

            fishLocations.Add(new Tuple<Area, List<int>>(fishArea, itemList));
        }

        /// <summary>
        /// getNPCsLocation finds this pairing again through NPC.Equals.
        /// </summary>
        public void AddNPCLocation(int x, int y, NPC npc)
        {
            Location location = new Location(x, y);
            npcLocations.Add(new Tuple<NPC, Location>(npc, location));
        }

        public void AddPlantArea(int minX, int minY, int maxX, int maxY, int plant, bool force = false, int time = 0)
        {
            Area plantArea = new Area(minX, minY, maxX, maxY, "");
            plantArea.forceSpawn = force;
            plantArea.spawnTime = time;

            plantLocations.Add(new Tuple<Area, int>(plantArea, plant));
        }

        /// <summary>
        /// spawnList and npcList are created empty, with maxSpawns only as their capacity. npcList
        /// collects the NPC slot indexes that RemoveInactiveEnemies later removes. The NPC IDs
        /// travel separately as the tuple's second item.
        /// </summary>
        public void AddEnemySpawnArea(int minX, int minY, int maxX, int maxY, List<int> npcIDs, int time = 300, int maxSpawns = 5, string name = "", bool spawnEnemiesOnScreen = false, bool spawnOnSolidTile = true)
        {
            Area newArea = new Area(minX, minY, maxX, maxY, "");
            newArea.spawnTime = time;
            newArea.spawnMax = maxSpawns;
            newArea.spawnList = new List<int>(maxSpawns);
            newArea.npcList = new List<int>(maxSpawns);
            newArea.areaName = name;
            newArea.spawnEnemiesOnScreen = spawnEnemiesOnScreen;
            newArea.spawnOnSolidTile = spawnOnSolidTile;

            npcAreas.Add(new Tuple<Area, List<int>>(newArea, npcIDs));
        }

        /// <summary>
        /// This overload leaves npcList, areaName, spawnEnemiesOnScreen and spawnOnSolidTile as the
        /// passed Area already had them. It only resets spawnList.
        /// </summary>
        public void AddEnemySpawnArea(Area area, List<int> npcIDs, int time = 300, int maxSpawns = 5)
        {
            area.spawnTime = time;
            area.spawnMax = maxSpawns;
            area.spawnList = new List<int>(maxSpawns);
            npcAreas.Add(new Tuple<Area, List<int>>(area, npcIDs));
        }

        /// <summary>
        /// The random flag is stored in forceSpawn, which CheckNPCSpawnTriggers reads to pick a
        /// random count. spawnList is the caller's list object itself, and only its first ID is
        /// ever spawned.
        /// </summary>
        public void AddEnemySpawnTrigger(int minX, int minY, int maxX, int maxY, int spawnX, int spawnY, List<int> npcIDs, int maxSpawns, bool random = false)
        {
            Area newArea = new Area(minX, minY, maxX, maxY, "");
            Point point = new Point(spawnX, spawnY);

            newArea.spawnMax = maxSpawns;
            newArea.forceSpawn = random;
            newArea.spawnList = npcIDs;

            npcSpawnTriggers.Add(new Tuple<Area, Point>(newArea, point));
        }

        /// <summary>
        /// Scans the 200 NPC slots for entries that have a type but are no longer active.
        /// </summary>
        public static void RemoveInactiveEnemies()
        {
            for (int i = 0; i < 200; i++)
            {
                if (Main.npc[i].type != 0 && !Main.npc[i].active)
                {
                    Area spawnArea = Main.npc[i].spawnArea;

                    // NPCs not spawned through an area are ignored.
                    if (spawnArea == null)
                    {
                        continue;
                    }

                    // Lowering spawnCount frees room for a replacement spawn. Nulling spawnArea
                    // means the same slot is never counted down twice.
                    if (spawnArea.npcList.Contains(i))
                    {
                        spawnArea.spawnCount--;
                        spawnArea.npcList.Remove(i);
                        Main.npc[i].spawnArea = null;
                    }
                }
            }
        }

        /// <summary>
        /// While the player's tile lies inside a trigger area, NPCs are spawned at the area's point
        /// until spawnCount reaches the target. Once the player leaves, the area may be re-armed.
        /// </summary>
        public static void CheckNPCSpawnTriggers(ALREDORPlayer myPlayer)
        {
            int xLoc = (int)myPlayer.position.X / 16;
            int yLoc = (int)myPlayer.position.Y / 16;

            foreach (Tuple<Area, Point> npcArea in Main.currentMap.npcSpawnTriggers)
            {
                if (npcArea.Item1.containsLocation(xLoc, yLoc))
                {
                    // With forceSpawn, Next(1, spawnMax + 1) picks from 1 to spawnMax; for
                    // example, spawnMax 3 gives 1, 2 or 3. The pick is re-rolled on each call, but
                    // the loop below adds nothing once spawnCount has reached it.
                    int num = (npcArea.Item1.forceSpawn ? Main.rand.Next(1, npcArea.Item1.spawnMax + 1) : npcArea.Item1.spawnMax);

                    while (npcArea.Item1.spawnCount < num)
                    {
                        // spawnList must hold at least one ID, since index 0 is read on every
                        // spawn.
                        NPC npc = ALREDORUtils.GetNPCById(npcArea.Item1.spawnList[0]);
                        STWNPC.SpawnNPC(npc.type, npc.name, 1, npcArea.Item2.X, npcArea.Item2.Y, 0, 0);

                        npcArea.Item1.spawnCount++;
                        // The recorded whoAmI is what RemoveInactiveEnemies matches against when
                        // it frees this area's count.
                        npcArea.Item1.npcList.Add(npc.whoAmI);
                    }
                }
                else
                {
					// Runs every call while the player is outside this area.
					ALREDORMap.ResetEnemySpawnTrigger(npcArea.Item1);
                }
            }
        }

        /// <summary>
        /// Clears the count only when a full batch was reached. For example, spawnMax 3 with
        /// spawnCount 2 stays at 2, so leaving and re-entering spawns one more, not three.
        /// </summary>
        public static void ResetEnemySpawnTrigger(Area triggerArea)
        {
            if (triggerArea.spawnCount >= triggerArea.spawnMax)
            {
                triggerArea.spawnCount = 0;
            }
        }

        /// <summary>
        /// Scans every pair without stopping early, so when the same NPC appears twice the last
        /// pair wins. Returns null when there is no match.
        /// </summary>
        public Location getNPCsLocation(NPC npc)
        {
            Location location = null;

            foreach (Tuple<NPC, Location> tuple in npcLocations)
            {
                if (tuple.Item1.Equals(npc))
                {
                    location = tuple.Item2;
                }
            }

            return location;
        }

        public static void placeChests()
        {
            List<Tuple<int, int>> list = new List<Tuple<int, int>>();
        }

        /// <summary>
        /// Builds the (itemID, count) pairs that AddChest passes to Chest.SetSpawnItems.
        /// </summary>
        public static void addItemTuple(List<Tuple<int, int>> list, int itemID, int itemCount)
        {
            list.Add(new Tuple<int, int>(itemID, itemCount));
        }

		/// <summary>
		/// Works out tile coordinates from the player's pixel position and checks each teleport
		/// area of the current map.
		/// </summary>
		public static void checkTeleports(ALREDORPlayer myPlayer)
        {
            int xLoc = (int)myPlayer.position.X / 16;
            int yLoc = (int)myPlayer.position.Y / 16;
            int num = 0;
            // Both hint flags are cleared first, so they stay true only while the player stands in
            // a matching area on this call.
            myPlayer.canTeleportDown = false;
            myPlayer.canTeleportUp = false;

            foreach (Tuple<Area, Point> tpArea in Main.currentMap.teleportLocations)
            {
                if (tpArea.Item1.containsLocation(xLoc, yLoc))
                {
                    // The counter goes up before the criteria test, so an area whose condition
                    // fails still counts as occupied for the gotMessage reset below.
                    num++;

                    if (tpArea.Item1.criteria != null)
                    {
                        if (!tpArea.Item1.criteria())
                        {
                            continue;
                        }
                    }

                    // A forced teleport fires with no input. The later direction checks still run
                    // for the same area afterwards.
                    if (tpArea.Item1.forceTP)
                    {
                        myPlayer.TeleportToLocation(tpArea.Item2, true);
                    }

                    if (tpArea.Item1.up)
                    {
                        myPlayer.canTeleportUp = true;

                        // controlUp together with releaseUp fires on the frame the key goes down
                        // after being released, so holding up does not teleport again every tick.
                        if (myPlayer.controlUp && myPlayer.releaseUp)
                        {
                            myPlayer.TeleportToLocation(tpArea.Item2, true);
                        }
                    }

                    if (tpArea.Item1.down)
                    {
                        myPlayer.canTeleportDown = true;

                        if (myPlayer.controlDown && myPlayer.releaseDown)
                        {
                            myPlayer.TeleportToLocation(tpArea.Item2, true);
                        }
                    }

                    // Side teleports need no key. right fires when the previous X lies left of the
                    // area's min.x, that is, the player crossed the left edge. For example, an
                    // area 100..105 entered from 99 fires, and one entered from 102 does not.
                    if (tpArea.Item1.right && myPlayer.getPrevX() < tpArea.Item1.min.x)
                    {
                        myPlayer.TeleportToLocation(tpArea.Item2, true);
                    }

                    // The mirror of the right case: the player must have come from beyond max.x.
                    if (tpArea.Item1.left && myPlayer.getPrevX() > tpArea.Item1.max.x)
                    {
                        myPlayer.TeleportToLocation(tpArea.Item2, true);
                    }
                }
            }

            // The flag is reset on the local player from Main.player, not on the myPlayer
            // argument.
            if (num == 0)
            {
                Main.player[Main.myPlayer].gotMessage = false;
            }
        }

        /// <summary>
        /// A null target opens the travel UI instead of moving the player.
        /// </summary>
        private static void TransferWorld(ALREDORMap toMap)
        {
            if (toMap == null)
            {
                TravelUI.Open();
            }
            else
            {
				// Leaving an instance keeps the old previousMapId, so it still names the last
				// non-instance map after any number of instance hops.
				if (!Main.currentMap.isInstance)
				{
					Main.previousMapId = Main.currentMap.MAP_ID;
				}

                // The target is handed over through Main.transferWorld before SaveAndTransfer
                // runs.
                Main.transferWorld = toMap;
                ALREDORPlayer.SaveAndTransfer();
            }
        }

        /// <summary>
        /// Registers a world exit that passes the player to another map. A null transferMap makes
        /// the exit open the travel UI.
        /// </summary>
        public void AddWorldExit(int minX, int minY, int maxX, int maxY, ALREDORMap transferMap, bool up = true, bool down = false, bool left = false, bool right = false, TriggerConditions conditions = null)
        {
            Area exitArea = new Area(minX, minY, maxX, maxY, "");
            exitArea.setDirections(up, down, left, right);
            exitArea.criteria = conditions;

            worldExits.Add(new Tuple<Area, ALREDORMap>(exitArea, transferMap));
        }

        /// <summary>
        /// Follows the same pattern as checkTeleports, but each match calls TransferWorld instead
        /// of teleporting.
        /// </summary>
        public static void CheckWorldExits(ALREDORPlayer myPlayer)
        {
            int xLoc = (int)myPlayer.position.X / 16;
            int yLoc = (int)myPlayer.position.Y / 16;
            int num = 0;
            myPlayer.canExitWorldDown = false;
            myPlayer.canExitWorldUp = false;

            foreach (Tuple<Area, ALREDORMap> tpArea in Main.currentMap.worldExits)
            {
                if (tpArea.Item1.containsLocation(xLoc, yLoc))
                {
                    num++;

                    if (tpArea.Item1.criteria != null)
                    {
                        if (!tpArea.Item1.criteria())
                        {
                            continue;
                        }
                    }

                    if (tpArea.Item1.up)
                    {
                        myPlayer.canExitWorldUp = true;

                        // Up and down exits also require noItems to be false. The side exits below
                        // skip that test.
                        if (myPlayer.controlUp && myPlayer.releaseUp && !myPlayer.noItems)
                        {
                            TransferWorld(tpArea.Item2);
                        }
                    }

                    if (tpArea.Item1.down)
                    {
                        myPlayer.canExitWorldDown = true;

                        if (myPlayer.controlDown && myPlayer.releaseDown && !myPlayer.noItems)
                        {
                            TransferWorld(tpArea.Item2);
                        }
                    }

                    // Side exits fire on edge crossing, tested the same way as in checkTeleports.
                    if (tpArea.Item1.right && myPlayer.getPrevX() < tpArea.Item1.min.x)
                    {
                        TransferWorld(tpArea.Item2);
                    }

                    if (tpArea.Item1.left && myPlayer.getPrevX() > tpArea.Item1.max.x)
                    {
                        TransferWorld(tpArea.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the current map's instance portals. Only an up press with PlayerHouse, or with an
        /// existing instance world file, actually transfers; down and side entries only create an
        /// instance.
        /// </summary>
        public static void CheckInstancePortals(ALREDORPlayer myPlayer)
        {
            int xLoc = (int)myPlayer.position.X / 16;
            int yLoc = (int)myPlayer.position.Y / 16;
            int num = 0;
            myPlayer.canEnterInstanceUp = false;
            myPlayer.canEnterInstanceDown = false;

            // Iterates a copy made by ToList, so expired portals can be removed from the real list
            // inside the loop.
            foreach (Tuple<Area, WorldType> tpArea in Main.currentMap.instancePortals.ToList())
            {
                // A countdown() of 0 removes the portal before any containment test, so an expired
                // portal can no longer be entered.
                if (tpArea.Item1.countdown() == 0)
                {
                    Main.currentMap.instancePortals.Remove(tpArea);
                    continue;
                }

                if (tpArea.Item1.containsLocation(xLoc, yLoc))
                {
                    num++;

                    if (tpArea.Item1.criteria != null)
                    {
                        if (!tpArea.Item1.criteria())
                        {
                            continue;
                        }
                    }

                    if (tpArea.Item1.up)
                    {
                        myPlayer.canEnterInstanceUp = true;

                        if (myPlayer.controlUp && myPlayer.releaseUp)
                        {
                            // PlayerHouse portals always connect by name, whether or not a file
                            // exists.
                            if (tpArea.Item2 == WorldType.PlayerHouse)
                            {
                                myPlayer.connectToNewInstance(tpArea.Item2, tpArea.Item1.areaName);
                            }
                            else
                            {
                                // For example, WorldPath "W" and areaName "N" give "W" + separator
                                // + "N.wld", with the separator that of the platform.
                                string path = Main.WorldPath + Path.DirectorySeparatorChar + tpArea.Item1.areaName + ".wld";
                                if (File.Exists(path))
                                {
                                    // An existing file means the instance was created before, so
                                    // the player is transferred to Main.currentInstance rather
                                    // than getting a new connection.
                                    TransferWorld(Main.currentInstance);
                                }
                                else
                                {
                                    myPlayer.connectToNewInstance(tpArea.Item2, tpArea.Item1.areaName);
                                }
                            }
                        }
                    }

                    if (tpArea.Item1.down)
                    {
                        myPlayer.canEnterInstanceDown = true;

                        if (myPlayer.controlDown && myPlayer.releaseDown)
                        {
                            // Down and both side entries build an instance with InstanceWorld and
                            // store it in Main.currentInstance without calling TransferWorld.
                            InstanceWorld newInstance = new InstanceWorld();
                            Main.currentInstance = newInstance.CreateNewInstanceWorld(tpArea.Item2);
                        }
                    }

                    if (tpArea.Item1.right && myPlayer.getPrevX() < tpArea.Item1.min.x)
                    {
                        InstanceWorld newInstance = new InstanceWorld();
                        Main.currentInstance = newInstance.CreateNewInstanceWorld(tpArea.Item2);
                    }

                    if (tpArea.Item1.left && myPlayer.getPrevX() > tpArea.Item1.max.x)
                    {
                        InstanceWorld newInstance = new InstanceWorld();
                        Main.currentInstance = newInstance.CreateNewInstanceWorld(tpArea.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// For each portal other than PlayerHouse, spawns a goblin portal NPC unless any instance
        /// goblins already exist.
        /// </summary>
        public static void RespawnInstancePortalsTEMP()
        {
            foreach (Tuple<Area, WorldType> instancePortal in Main.currentMap.instancePortals)
            {
                if (STWNPC.AnyInstanceGoblins() || instancePortal.Item2 == WorldType.PlayerHouse)
                {
                    continue;
                }

                // The area's rectangle centre is in tiles; multiplying by 16 gives the pixel
                // position that NPC.NewNPC takes.
                Rectangle portalArea = instancePortal.Item1.toRectangle();
                int goblinNPCType = GetGoblinType();
                // The portal NPC type comes from the world's goblin type via
                // STWNPC.GetGoblinPortal. The area's countdown() is passed as the second AI value,
                // with 1 as the first.
                NPC.NewNPC(portalArea.Center.X * 16, portalArea.Center.Y * 16, STWNPC.GetGoblinPortal(goblinNPCType), 0, 1f, instancePortal.Item1.countdown(), 0f, 0f, 255);
            }
        }

		/// <summary>
		/// Runs the map checks that need no input, in a fixed order: zones, spawn triggers, cleanup
		/// of dead spawns, portal NPCs and instance settings. Then the world-specific hook runs.
		/// </summary>
		public static void checkCoordsMisc(ALREDORPlayer myPlayer)
		{
            checkZoneAreas(myPlayer);
            CheckNPCSpawnTriggers(myPlayer);
            RemoveInactiveEnemies();
            RespawnInstancePortalsTEMP();

            InstanceWorld.ApplyInstanceSettings();

			// The world ID picks which map class gets the extra per-tick call. The third ID has an
			// empty branch and runs nothing extra.
			if (Main.worldID == 1180627441)
			{
                Sivania.CheckCoordsMisc(myPlayer);
			}
            else if (Main.worldID == 1307983451)
            {
                OdinsFjord.CheckCoordsMisc(myPlayer);
            }
            else if (Main.worldID == 1250247972)
            {
            }
            else if (Main.worldID == 97299846)
            {
                Ferrousanguis.CheckCoordsMisc(myPlayer);
            }
            else if (Main.worldID == 270290441)
			{
				TutorialIsland.CheckCoordsMisc(myPlayer);
			}
		}

        /// <summary>
        /// Each zone area containing the player calls setZone in list order, so where areas
        /// overlap, the later one's call comes last.
        /// </summary>
        public static void checkZoneAreas(ALREDORPlayer myPlayer)
        {
            int xLoc = (int)myPlayer.position.X / 16;
            int yLoc = (int)myPlayer.position.Y / 16;

            foreach (Area zoneArea in Main.currentMap.zoneAreas)
            {
                if (zoneArea.containsLocation(xLoc, yLoc))
                {
                    myPlayer.setZone(zoneArea.zoneID);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one area both contains the NPC's tile and carries the wanted
        /// zone ID. It returns false when there is no match or zoneAreas is empty.
        /// </summary>
        public static bool checkZoneAreas(STWNPC npc, ALREDORZoneID zoneID)
        {
            int xLoc = (int)npc.position.X / 16;
            int yLoc = (int)npc.position.Y / 16;

            foreach (Area zoneArea in Main.currentMap.zoneAreas)
            {
                if (zoneArea.containsLocation(xLoc, yLoc) && zoneArea.zoneID == zoneID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Zone areas are matched by checkZoneAreas against both players and NPCs.
        /// </summary>
        public void addZoneArea(int minX, int minY, int maxX, int maxY, ALREDORZoneID zone)
        {
            Area newZoneArea = new Area(minX, minY, maxX, maxY, "");
            newZoneArea.zoneID = zone;
            zoneAreas.Add(newZoneArea);
        }

        /// <summary>
        /// The countdown only runs while the local player is inside an area. Leaving pauses it
        /// without resetting it.
        /// </summary>
        public static void checkWireTriggers()
        {
            foreach (Tuple<Area, Point> tpArea in Main.currentMap.wireTriggers)
            {
                if (tpArea.Item1.containsLocation((int)(Main.player[Main.myPlayer].position.X / 16f), (int)(Main.player[Main.myPlayer].position.Y / 16f)))
                {
                    // With the default spawnTime of 30, after the first trip the wire trips once
                    // every 30 calls while the player stays inside.
                    tpArea.Item1.timeTillNextSpawn--;

                    if (tpArea.Item1.timeTillNextSpawn <= 0)
                    {
                        tpArea.Item1.timeTillNextSpawn = tpArea.Item1.spawnTime;
                        ALREDORWiring.TripWire(tpArea.Item2.X, tpArea.Item2.Y, 1, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Invokes the condition of every trigger area containing the local player on each call,
        /// and discards the bool it returns.
        /// </summary>
        public static void checkAreaTriggers()
        {
            int xLoc = (int)(Main.player[Main.myPlayer].position.X / 16f);
            int yLoc = (int)(Main.player[Main.myPlayer].position.Y / 16f);

            foreach (Area triggerArea in Main.currentMap.areaTriggers)
            {
                if (triggerArea.containsLocation(xLoc, yLoc) && triggerArea.criteria != null)
                {
                    triggerArea.criteria();
                }
            }
        }

        /// <summary>
        /// x and y are tile coordinates. Only the first ore area containing the tile is restarted,
        /// because of the break.
        /// </summary>
        public static void setOreAreaRespawnTime(int x, int y)
        {
            foreach (Tuple<Area, List<ushort>> oreLocation in Main.currentMap.oreLocations)
            {
                if (oreLocation.Item1.containsLocation(x, y))
                {
                    oreLocation.Item1.timeTillNextSpawn = oreLocation.Item1.spawnTime;
                    oreLocation.Item1.respawning = true;
                    break;
                }
            }
        }

        /// <summary>
        /// The countdown only moves while respawning is set, but the zero test runs regardless. So
        /// an area whose spawnTime is 0 or less respawns its ores on every call.
        /// </summary>
        public static void checkOreAreas()
        {
            foreach (Tuple<Area, List<ushort>> oreLocation in Main.currentMap.oreLocations)
            {
                if (oreLocation.Item1.respawning)
                {
                    oreLocation.Item1.timeTillNextSpawn--;
                }

                // The timer is reloaded before respawning, so the next round starts from spawnTime
                // again.
                if (oreLocation.Item1.timeTillNextSpawn <= 0)
                {
                    oreLocation.Item1.timeTillNextSpawn = oreLocation.Item1.spawnTime;
                    // The new ore type is drawn at random from the area's list, which must not be
                    // empty.
                    ushort tileID = oreLocation.Item2[Main.rand.Next(oreLocation.Item2.Count)];
                    ALREDORMap.respawnOres(oreLocation.Item1, tileID);
                }
            }
        }

        /// <summary>
        /// Walks the inclusive rectangle and touches only tiles flagged isOreTile. With the default
        /// newTileID of 0, the type is kept and only the mined-by list is cleared.
        /// </summary>
        public static void respawnOres(Area oreArea, ushort newTileID = 0)
        {
            for (int x = oreArea.min.x; x <= oreArea.max.x; x++)
            {
                for (int y = oreArea.min.y; y <= oreArea.max.y; y++)
                {
                    if (Main.tile[x, y].isOreTile)
                    {
                        try
                        {
                            if (newTileID > 0)
                            {
                                // A new Tile is built from the current one, given the new type and
                                // a fresh minedBy list, then put back into the tile array.
                                Tile tempTile = new Tile(Main.tile[x, y]);
                                tempTile.type = newTileID;
                                tempTile.minedBy = new List<int>();
                                Main.tile[x, y] = tempTile;
                            }
                            else
                            {
                                Main.tile[x, y].minedBy.Clear();
                            }

                            // Paint is reset to 0 on every respawned ore tile.
                            WorldGen.paintTile(x, y, 0, false);
                        }
                        catch
                        {
                            // A tile that throws is skipped, and the rest of the area still
                            // respawns.
                            continue;
                        }
                    }
                }
            }

            // Clearing respawning stops checkOreAreas from counting this area down until
            // setOreAreaRespawnTime restarts it.
            oreArea.respawning = false;
        }

        /// <summary>
        /// Ensures a chest at (x, y) and attaches its spawn items and respawn time. The default
        /// respawnTime of -1 leaves it out of respawnChests' SpawnItems pass.
        /// </summary>
        public void AddChest(int x, int y, List<Tuple<int, int>> itemsToSpawn, int respawnTime = -1)
        {
            int chestNumber = -1;

            // If the tile is not type 465, it is removed and a type-465 chest is placed. The chest
            // index comes from PlaceChest.
            if (Main.tile[x, y].type != 465)
            {
                WorldGen.KillTile(x, y, false, false, true);
                chestNumber = WorldGen.PlaceChest(x, y, 465, false, 0);
            }
            else
            {
                // When the tile already has type 465, the existing chest is found at y - 1
                // instead.
                chestNumber = Chest.FindChest(x, y - 1);
            }

            // A chest index of -1 or an empty slot counts as failure and leaves chestsLoaded
            // unchanged.
            if (chestNumber != -1 && Main.chest[chestNumber] != null)
            {
                Main.chest[chestNumber].SetSpawnItems(itemsToSpawn);
                Main.chest[chestNumber].SetSpawnTime(respawnTime);
                chestsLoaded = true;
                Main.NewText("Loaded chest: " + chestNumber);
            }
            else
            {
                Main.NewText("Failed to place chest: " + chestNumber);
            }
        }

        /// <summary>
        /// Calls placeChests first when no chest has been loaded on the current map.
        /// </summary>
        public static void respawnChests()
        {
            if (!Main.currentMap.chestsLoaded)
            {
                ALREDORMap.placeChests();
            }

            int loadedChestCount = 0;
            for (int i = 0; i < 1000; i++)
            {
                // Scans all 1000 chest slots. Any chest with a respawn time of 0 or more refills
                // on every call.
                if (Main.chest[i] != null && Main.chest[i].chestRespawnTime >= 0)
                {
                    Main.chest[i].SpawnItems();
                }
                else if (Main.chest[i] != null && Main.chest[i].itemsToSpawn != null)
                {
                    loadedChestCount++;
                }
            }
        }

        /// <summary>
        /// hellLevel is set before any map loads. Then at most one map's Load runs, chosen by world
        /// ID.
        /// </summary>
        public static void loadWorld()
        {
            SetHellLevel();

            // The mapLoaded flag on the Main map object makes each map's Load run only once per
            // map object, however often loadWorld is called.
            if (Main.worldID == 1180627441 && !Main.Sivania.mapLoaded)
            {
                Sivania.Load();
                Main.Sivania.mapLoaded = true;
            }
            else if (Main.worldID == 1307983451 && !Main.OdinsFjord.mapLoaded)
            {
                OdinsFjord.Load();
                Main.OdinsFjord.mapLoaded = true;
            }
            else if (Main.worldID == 1250247972 && !Main.GreatForest.mapLoaded)
            {
                GreatForest.Load();
                Main.GreatForest.mapLoaded = true;
            }
            else if (Main.worldID == 97299846 && !Main.Ferrousanguis.mapLoaded)
            {
                Ferrousanguis.Load();
                Main.Ferrousanguis.mapLoaded = true;
            }
            else if (Main.worldID == 270290441 && !Main.TutorialIsland.mapLoaded)
            {
                TutorialIsland.Load();
                Main.TutorialIsland.mapLoaded = true;
            }
        }

        /// <summary>
        /// Unlike loadWorld, there is no mapLoaded guard, so the fixed tiles and the map's Reload
        /// run on every call.
        /// </summary>
        public static void ReloadTiles()
        {
            PlaceTEMPPillars();

            if (Main.worldID == 1180627441)
            {
                Sivania.Reload();
            }
            else if (Main.worldID == 1307983451)
            {
                OdinsFjord.Reload();
            }
            else if (Main.worldID == 1250247972)
            {
                GreatForest.Reload();
            }
            else if (Main.worldID == 97299846)
            {
                Ferrousanguis.Reload();
            }
            else if (Main.worldID == 270290441)
            {
                TutorialIsland.Reload();
            }
        }

        /// <summary>
        /// Places tile type 526, style 0, at fixed coordinates for each world.
        /// </summary>
        public static void PlaceTEMPPillars()
        {
            if (Main.worldID == 1180627441)
            {
                // PlaceTileObjectData skips a tile already of type 526, so repeated calls leave
                // placed objects alone.
                PlaceTileObjectData(2893, 617, 526, 0);
                PlaceTileObjectData(2757, 664, 526, 0);
                PlaceTileObjectData(6135, 647, 526, 0);
                PlaceTileObjectData(6717, 501, 526, 0);
                PlaceTileObjectData(7462, 699, 526, 0);
                PlaceTileObjectData(7763, 731, 526, 0);
                PlaceTileObjectData(7633, 921, 526, 0);
                PlaceTileObjectData(5671, 621, 526, 0);
            }
            else if (Main.worldID == 1307983451)
            {
                PlaceTileObjectData(522, 961, 526, 0);
                PlaceTileObjectData(707, 955, 526, 0);
                PlaceTileObjectData(4333, 416, 526, 0);
                PlaceTileObjectData(3503, 465, 526, 0);
            }
            else if (Main.worldID == 1250247972)
            {
            }
            else if (Main.worldID == 97299846)
            {
                PlaceTileObjectData(5212, 600, 526, 0);
                PlaceTileObjectData(5890, 466, 526, 0);
                PlaceTileObjectData(5727, 454, 526, 0);
                PlaceTileObjectData(5346, 599, 526, 0);
            }
            else if (Main.worldID == 270290441)
            {

            }
        }

		/// <summary>
		/// Dispatches NPC spawning to the map class that matches the world ID. Other worlds spawn
		/// nothing here.
		/// </summary>
		public static void SpawnTownNPCs()
		{
			if (Main.worldID == 1180627441)
			{
                Sivania.SpawnNPCs();
			}
			else if (Main.worldID == 1307983451)
			{
				OdinsFjord.SpawnNPCs();
			}
			else if (Main.worldID == 1250247972)
			{
				GreatForest.SpawnNPCs();
			}
			else if (Main.worldID == 97299846)
			{
				Ferrousanguis.SpawnNPCs();
			}
            else if (Main.worldID == 270290441)
			{
				TutorialIsland.SpawnNPCs();
			}
		}

		/// <summary>
		/// Each listed world sets hellLevel to maxTilesY - 200; for example, 1800 gives 1600. Other
		/// worlds keep their current hellLevel.
		/// </summary>
		public static void SetHellLevel()
		{
			if (Main.worldID == 1180627441)
			{
				Main.hellLevel = Main.maxTilesY - 200;
			}
            else if (Main.worldID == 1307983451)
            {
                Main.hellLevel = Main.maxTilesY - 200;
            }
            else if (Main.worldID == 1250247972)
            {
                Main.hellLevel = Main.maxTilesY - 200;
            }
            else if (Main.worldID == 97299846)
            {
                Main.hellLevel = Main.maxTilesY - 200;
            }
            else if (Main.worldID == 270290441)
            {
                Main.hellLevel = Main.maxTilesY - 200;
            }
		}

        /// <summary>
        /// Places tile type 20 at (x, y) when the tile below is suitable and no type 5 or 20 sits
        /// at (x, y) or beside it.
        /// </summary>
        public static void plantAcorn(int x, int y)
        {
            // y now points at the supporting tile one row below the target.
            y++;
            // The first clause returns unless the tile below is missing, or is an active block
            // that is solid and not solid-top. The second returns if the target or either
            // horizontal neighbour is type 5 or 20.
            if (!(Main.tile[x, y] == null || (Main.tile[x, y].active() && Main.tileSolid[(int)Main.tile[x, y].type] && !Main.tileSolidTop[(int)Main.tile[x, y].type])) ||
                (Main.tile[x, y - 1].type == 5 || Main.tile[x, y - 1].type == 20 || Main.tile[x - 1, y - 1].type == 5 || Main.tile[x - 1, y - 1].type == 20 ||
                 Main.tile[x + 1, y - 1].type == 5 || Main.tile[x + 1, y - 1].type == 20))
            {
                return;
            }

            WorldGen.PlaceTile(x, y - 1, 20, false, true, -1, 0);
            return;
        }

        /// <summary>
        /// Runs only with adventureMod on and the current world ID equal to Sivania's MAP_ID. Tile
        /// type 71 is placed only into an empty tile above.
        /// </summary>
        public static void growSlimeyMushroomTiles(int x, int y)
        {
            if (!Main.adventureMod || Main.worldID != Main.Sivania.MAP_ID)
            {
                return;
            }

            if (!Main.tile[x, y - 1].active())
            {
                WorldGen.PlaceTile(x, y - 1, 71, true, false, -1, 0);

                // On a server (netMode 2), a one-tile square is sent to all clients (-1), but only
                // when (x, y) is active.
                if (Main.netMode == 2 && Main.tile[x, y].active())
                {
                    NetMessage.SendTileSquare(-1, x, y, 1);
                }
            }
        }

        /// <summary>
        /// Returns true and spawns NPC 547 when the tile below (x, y) is type 193. Otherwise it
        /// returns false, including when the guard fails or the tile below is null.
        /// </summary>
        public static bool killSlimeyMushroomTiles(int x, int y)
        {
            bool fullyGrown = false;

            if (!Main.adventureMod || Main.worldID != Main.Sivania.MAP_ID)
            {
                return fullyGrown;
            }

            // Keeps the row-below lookup inside the map: y + 1 must stay under maxTilesY.
            if (x + 1 >= 0 && y + 1 < Main.maxTilesY)
            {
                Tile tile_x_ytp1 = Main.tile[x, y + 1];

                if (tile_x_ytp1 == null)
                {
                    Main.NewText("tile below is null", 50, 255, 130);
                    return false;
                }

                // Quest MushroomPicking advances only from status 1 to 2. Other statuses, or a
                // missing entry, leave it as it is.
                if (tile_x_ytp1.type == 193)
                {
                    short questStatus;
                    if (Main.player[Main.myPlayer].questStatusMap.TryGetValue(ALREDORQuestID.MushroomPicking, out questStatus))
                    {
                        if (questStatus == 1)
                        {
                            questStatus++;
                            Main.player[Main.myPlayer].updateQuestData(ALREDORQuestID.MushroomPicking, questStatus);
                        }
                    }

                    // The spawn happens on every such call, whatever the quest state.
                    fullyGrown = true;
                    STWNPC goblin = ALREDORUtils.GetNPCById(547);
                    STWNPC.SpawnNPC(goblin.type, goblin.name, 1, x, y, 0, 0);                        
                }
            }

            return fullyGrown;
        }

        /// <summary>
        /// Does nothing when force is false or the tile is already of the requested type. Otherwise
        /// the old tile is removed with KillTile's last flag set, which in Terraria suppresses its
        /// drop, and then placed anew.
        /// </summary>
        public static void PlaceTileLegacy(int x, int y, int type, int style, int direction = -1, bool force = true)
        {
            if (Main.tile[x, y].type != type && force)
            {
                WorldGen.KillTile(x, y, false, false, true);
                WorldGen.PlaceTile(x, y, type, false, false, direction, style);
            }
        }

        /// <summary>
        /// Same guard as PlaceTileLegacy, but the placement goes through TileObject, so multi-tile
        /// objects get their full footprint.
        /// </summary>
        public static void PlaceTileObjectData(int x, int y, int type, int style, int direction = -1, bool force = true)
        {
            if (Main.tile[x, y].type != type && force)
            {
                WorldGen.KillTile(x, y, false, false, true);
                TileObject tileData = default(TileObject);
                // CanPlace fills tileData from type, style and direction, and Place applies it.
                // SquareTileFrame then re-frames the placed tile and its neighbours.
                TileObject.CanPlace(x, y, type, style, direction, out tileData);
                TileObject.Place(tileData);
                WorldGen.SquareTileFrame(x, y, true);
            }
        }

        /// <summary>
        /// The skip test is for types 471 and 472, the closed and open door types swapped by
        /// OpenLargeDoor and CloseLargeDoor. It is not for the type argument, so any existing door
        /// stays.
        /// </summary>
        public static void PlaceTileObjectDataForDoor(int x, int y, int type, int style, int direction = -1, bool force = true, bool openDoor = false)
        {
            if (Main.tile[x, y].type != 471 && Main.tile[x, y].type != 472 && force)
            {
                WorldGen.KillTile(x, y, false, false, true);
                TileObject tileData = default(TileObject);
                TileObject.CanPlace(x, y, type, style, direction, out tileData);
                TileObject.Place(tileData);
                WorldGen.SquareTileFrame(x, y, true);

                // Opening runs only after a fresh placement, and uses the same direction, where -1
                // swings the door left.
                if (openDoor == true)
                {
                    ALREDORMap.OpenLargeDoor(x, y, direction);
                }
            }
        }

        /// <summary>
        /// Routes each custom tile type to the WorldGen placer for its footprint. Most branches
        /// then re-frame around (i, j). The result is true for every listed type once its placer
        /// has been called, and false for unlisted types, which place nothing.
        /// </summary>
        public static bool PlaceTile(int i, int j, int type, int style, int player)
        {
            bool placed = false;

            if (type == 502 || type == 509 || type == 525)
            {
                WorldGen.PlaceLogicTiles(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 464 || type == 484 || type == 488 || type == 508 || type == 510 || type == 526)
            {
                WorldGen.Place2xX(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 492 || type == 512)
            {
                Place2x2Wall(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 513)
            {
                WorldGen.Place2x3Wall(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 507)
            {
                Place2x4Wall(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 493 || type == 514)
            {
                WorldGen.Place3x2Wall(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 470)
            {
                WorldGen.PlaceSign(i, j, (ushort)type, style);
                placed = true;
            }
            else if (type == 463 || type == 468 || type == 481 || type == 489)
            {
                WorldGen.Place3x4(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 466 || type == 467 || type == 477)
            {
                WorldGen.PlaceOnTable1x1(i, j, type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 505)
            {
                WorldGen.Place1xX(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 506)
            {
                WorldGen.Place1x2Top(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 482)
            {
                WorldGen.Place1x1(i, j, type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 483 || type == 522)
            {
                WorldGen.PlaceBanner(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 479)
            {
                WorldGen.Place3x1(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 469 || type == 475 || type == 490 || type == 491 || type == 496 || type == 499)
            {
                WorldGen.Place3x2(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 504)
            {
                WorldGen.PlaceChand(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 486)
            {
                WorldGen.Place3x3(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 473 || type == 485 || type == 515)
            {
                WorldGen.Place3x3Wall(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 465)
            {
                WorldGen.PlaceChest(i, j, (ushort)type, false, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 495 || type == 498)
            {
                // These branches and the later ones for 500/503, the horizontal 2x2 types, 511,
                // 478/497, 517/523 and 480 call no SquareTileFrame here.
                WorldGen.Place2x1(i, j, (ushort)type, style);
                placed = true;
            }
            else if (type == 500 || type == 503)
            {
                WorldGen.Place2x2(i, j, (ushort)type, style);
                placed = true;
            }
            else if (type == 474 || type == 487 || type == 494 || type == 501 || type == 516 || type == 524)
            {
                WorldGen.Place2x2Horizontal(i, j, (ushort)type, style);
                placed = true;
            }
            else if (type == 476)
            {
                // Type 476 spans (i, j - 1) and (i, j), so both tiles are created when missing
                // before Place1x2 reads them.
                if (Main.tile[i, j - 1] == null)
                {
                    Main.tile[i, j - 1] = new Tile();
                }

                if (Main.tile[i, j] == null)
                {
                    Main.tile[i, j] = new Tile();
                }

                WorldGen.Place1x2(i, j, (ushort)type, style);
                WorldGen.SquareTileFrame(i, j, true);
                placed = true;
            }
            else if (type == 511)
            {
                WorldGen.Place4x2(i, j, (ushort)type, -1, style);
                placed = true;
            }
            else if (type == 478 || type == 497)
            {
                // With no player (player -1 or lower), the object faces direction 1. Otherwise it
                // takes the facing of that player slot.
                int direction = 1;
                if (player > -1)
                {
                    direction = Main.player[player].direction;
                }

                WorldGen.Place4x2(i, j, (ushort)type, direction, style);
                placed = true;
            }
            else if (type == 517 || type == 523)
            {
                Place6x4(i, j, (ushort)type, -1, style);
                placed = true;
            }
            else if (type == 480)
            {
                WorldGen.Place6x4Wall(i, j, (ushort)type, style);
                placed = true;
            }

            return placed;
        }

		/// <summary>
		/// Only type 470 counts as placed. checkX returns an adjusted row for the caller.
		/// </summary>
		public static bool PlaceSign(ushort type, int x, int y, out int checkX)
		{
			bool isPlaced = false;
			// checkX is seeded from y, not x. For example, y = 50 returns 49 when both (x, 51) and
			// (x + 1, 51) are solid, and 50 otherwise.
			checkX = y;

			if (type == 470)
			{
				if (WorldGen.SolidTile2(x, y + 1) && WorldGen.SolidTile2(x + 1, y + 1))
				{
					checkX--;
				}
				isPlaced = true;
			}
			return isPlaced;
		}

        /// <summary>
        /// Writes a 6-wide, 4-tall object directly into the tile array, covering columns x-3..x+2
        /// and rows y-3..y. Check6x4 expects exactly this framing when it validates the object.
        /// </summary>
        public static void Place6x4(int x, int y, ushort type, int direction = -1, int style = 0)
        {
            // Keeps all reads, including row y + 1, away from the world edge.
            if (x < 5 || x > Main.maxTilesX - 5 || y < 5 || y > Main.maxTilesY - 5)
            {
                return;
            }

            bool canPlace = true;

            // Every footprint tile must be inactive. Missing tiles are created along the way.
            for (int i = x - 3; i < x + 3; i++)
            {
                for (int j = y - 3; j <= y; j++)
                {
                    if (Main.tile[i, j] == null)
                    {
                        Main.tile[i, j] = new Tile();
                    }

                    if (Main.tile[i, j].active())
                    {
                        canPlace = false;
                    }
                }

                if (Main.tile[i, y + 1] == null)
                {
                    Main.tile[i, y + 1] = new Tile();
                }

                // Each column needs support below: either a solid tile or any tile that is
                // nactive.
                if (!WorldGen.SolidTile2(i, y + 1) && !Main.tile[i, y + 1].nactive())
                {
                    canPlace = false;
                }
            }

            if (!canPlace)
            {
                return;
            }

            // Frames step by 18 per tile from the origin. For example, with x = 100 and y = 50,
            // tile (97, 47) gets frame (0, 0) and tile (102, 50) gets (90, 54). Check6x4 recovers
            // the origin from these offsets.
            int frameX = 0;

            for (int k = x - 3; k < x + 3; k++)
            {
                int frameY = 0;

                for (int l = y - 3; l <= y; l++)
                {
                    Main.tile[k, l].active(true);
                    Main.tile[k, l].frameY = (short)frameY;
                    Main.tile[k, l].frameX = (short)frameX;
                    Main.tile[k, l].type = type;
                    frameY += 18;
                }

                frameX += 18;
            }
        }

        /// <summary>
        /// Places a 2x2 object over existing walls. It covers columns x-1..x and rows y..y+1; every
        /// tile must be inactive and have a wall.
        /// </summary>
        public static void Place2x2Wall(int x, int y, ushort type, int style)
        {
            int placeStyle = style * 36;
            // The break leaves only the inner loop, but canPlace stays false, so one bad tile is
            // enough to refuse.
            int left = x - 1;
            bool canPlace = true;

            for (int i = left; i < left + 2; i++)
            {
                for (int j = y; j < y + 2; j++)
                {
                    if (Main.tile[i, j].active() || Main.tile[i, j].wall == 0)
                    {
                        canPlace = false;
                        break;
                    }
                }
            }

            if (canPlace)
            {
                int frameXOffset = 0;

                for (int k = left; k < left + 2; k++)
                {
                    int row = y;
                    while (row < y + 2)
                    {
                        Main.tile[k, row].active(true);
                        Main.tile[k, row].type = type;
                        Main.tile[k, row].frameX = (short)(frameXOffset + 18 * (k - left));
                        // Each style takes a 36-pixel band of frameY. For example, style 1 gives
                        // rows 36 and 54, which Check2x2Wall turns back into style 1 by halving
                        // frameY / 18.
                        Main.tile[k, row].frameY = (short)(placeStyle + 18 * (row - y));
                        row++;
                    }
                }
            }
        }

        /// <summary>
        /// Places a 2-wide, 4-tall object over walls, covering columns x..x+1 and rows y-1..y+2.
        /// The same inactive-and-walled rule applies.
        /// </summary>
        public static void Place2x4Wall(int x, int y, ushort type, int style)
        {
            int top = y - 1;
            bool canPlace = true;

            for (int i = x; i < x + 2; i++)
            {
                for (int j = top; j < top + 4; j++)
                {
                    if (Main.tile[i, j].active() || Main.tile[i, j].wall == 0)
                    {
                        canPlace = false;
                        break;
                    }
                }
            }

            if (canPlace)
            {
                int placeStyle = style * 36;
                int frameYOffset = 0;

                for (int k = x; k < x + 2; k++)
                {
                    int row = top;
                    while (row < top + 4)
                    {
                        Main.tile[k, row].active(true);
                        Main.tile[k, row].type = type;
                        // Here style moves frameX in 36-pixel steps instead of frameY. For
                        // example, style 2 gives frameX 72 and 90, while frameY runs 0..54 down
                        // the rows.
                        Main.tile[k, row].frameX = (short)(placeStyle + 18 * (k - x));
                        Main.tile[k, row].frameY = (short)(frameYOffset + 18 * (row - top));
                        row++;
                    }
                }
            }
        }

        /// <summary>
        /// Places a 4-wide, 2-tall object hanging from above. It covers columns x-1..x+2 and rows
        /// y-1..y.
        /// </summary>
        public static void Place4x2Top(int x, int y, ushort type, int direction = -1, int style = 0)
        {
            if (x < 5 || x > Main.maxTilesX - 5 || y < 5 || y > Main.maxTilesY - 5)
            {
                return;
            }

            bool canPlace = true;

            for (int i = x - 1; i < x + 3; i++)
            {
                for (int j = y - 1; j < y + 1; j++)
                {
                    if (Main.tile[i, j] == null)
                    {
                        Main.tile[i, j] = new Tile();
                    }

                    if (Main.tile[i, j].active())
                    {
                        canPlace = false;
                    }
                }

                if (Main.tile[i, y - 2] == null)
                {
                    Main.tile[i, y - 2] = new Tile();
                }

                // The row at y - 2, directly above the object, must be active, solid and not
                // solid-top in every column. Check4x2Top later tests the same row.
                if (!Main.tile[i, y - 2].nactive() || !Main.tileSolid[(int)Main.tile[i, y - 2].type] || Main.tileSolidTop[(int)Main.tile[i, y - 2].type])
                {
                    canPlace = false;
                }
            }

            short directionFrameX = 0;

            // Direction 1 shifts frameX into the second set of four frames (72..126). Check4x2Top
            // detects that set with frameX >= 72.
            if (direction == 1)
            {
                directionFrameX = 72;
            }

            // Each style uses a 36-pixel band, the two rows taking +0 and +18.
            int styleFrameY = 36 * style;


            // The eight tiles are written by hand, row y - 1 first, then row y. frameX runs 0, 18,
            // 36, 54 plus the direction offset.
            if (canPlace)
            {
                Main.tile[x - 1, y - 1].active(true);
                Main.tile[x - 1, y - 1].frameY = (short)styleFrameY;
                Main.tile[x - 1, y - 1].frameX = directionFrameX;
                Main.tile[x - 1, y - 1].type = type;
                Main.tile[x, y - 1].active(true);
                Main.tile[x, y - 1].frameY = (short)styleFrameY;
                Main.tile[x, y - 1].frameX = (short)(18 + directionFrameX);
                Main.tile[x, y - 1].type = type;
                Main.tile[x + 1, y - 1].active(true);
                Main.tile[x + 1, y - 1].frameY = (short)styleFrameY;
                Main.tile[x + 1, y - 1].frameX = (short)(36 + directionFrameX);
                Main.tile[x + 1, y - 1].type = type;
                Main.tile[x + 2, y - 1].active(true);
                Main.tile[x + 2, y - 1].frameY = (short)styleFrameY;
                Main.tile[x + 2, y - 1].frameX = (short)(54 + directionFrameX);
                Main.tile[x + 2, y - 1].type = type;
                Main.tile[x - 1, y].active(true);
                Main.tile[x - 1, y].frameY = (short)(styleFrameY + 18);
                Main.tile[x - 1, y].frameX = directionFrameX;
                Main.tile[x - 1, y].type = type;
                Main.tile[x, y].active(true);
                Main.tile[x, y].frameY = (short)(styleFrameY + 18);
                Main.tile[x, y].frameX = (short)(18 + directionFrameX);
                Main.tile[x, y].type = type;
                Main.tile[x + 1, y].active(true);
                Main.tile[x + 1, y].frameY = (short)(styleFrameY + 18);
                Main.tile[x + 1, y].frameX = (short)(36 + directionFrameX);
                Main.tile[x + 1, y].type = type;
                Main.tile[x + 2, y].active(true);
                Main.tile[x + 2, y].frameY = (short)(styleFrameY + 18);
                Main.tile[x + 2, y].frameX = (short)(54 + directionFrameX);
                Main.tile[x + 2, y].type = type;
            }
        }

        /// <summary>
        /// Frame-check dispatcher for the custom tile types. Each type goes to the WorldGen or
        /// class check that matches how it was placed.
        /// </summary>
        public static void TileFrame(int i, int j, int type)
        {
            // This test is not part of the chain below, but types 502, 509 and 525 match none of
            // its branches, so only CheckLogicTiles runs for them.
            if (type == 502 || type == 509 || type == 525)
            {
                WorldGen.CheckLogicTiles(i, j, type);
            }

            if (type == 464 || type == 484 || type == 488 || type == 508 || type == 510 || type == 526)
            {
                WorldGen.Check2xX(i, j, (ushort)type);
            }
            else if (type == 492 || type == 512)
            {
                Check2x2Wall(i, j, (ushort)type);
            }
            else if (type == 507)
            {
                Check2x4Wall(i, j, (ushort)type);
            }
            else if (type == 513)
            {
                WorldGen.Check2x3Wall(i, j);
            }
            else if (type == 493 || type == 514)
            {
                WorldGen.Check3x2Wall(i, j);
            }
            else if (type == 470)
            {
                WorldGen.CheckSign(i, j, (ushort)type);
            }
            else if (type == 483 || type == 522)
            {
                WorldGen.CheckBanner(i, j, (ushort)type);
            }
            else if (type == 495 || type == 498)
            {
                WorldGen.Check2x1(i, j, (ushort)type);
            }
            else if (type == 487 || type == 516 || type == 524)
            {
                WorldGen.CheckSuper(i, j, (ushort)type);
            }
            else if (type == 494 || type == 500 || type == 501 || type == 503)
            {
                WorldGen.Check2x2(i, j, (ushort)type);
            }
            else if (type == 479)
            {
                WorldGen.Check3x1(i, j, type);
            }
            else if (type == 469 || type == 475 || type == 490 || type == 491 || type == 496 || type == 499 || type == 521)
            {
                WorldGen.Check3x2(i, j, type);
            }
            else if (type == 504)
            {
                WorldGen.CheckChand(i, j, type);
            }
            else if (type == 486)
            {
                WorldGen.Check3x3(i, j, type);
            }
            else if (type == 473 || type == 485 || type == 515)
            {
                WorldGen.Check3x3Wall(i, j);
            }
            else if (type == 463 || type == 468 || type == 481 || type == 489)
            {
                WorldGen.Check3x4(i, j, type);
            }
            else if (type == 465)
            {
                WorldGen.CheckChest(i, j, type);
            }
            else if (type == 471)
            {
                WorldGen.CheckTallGate(i, j, type);
            }
            else if (type == 472)
            {
                ALREDORMap.CheckLargeOpenDoors(i, j, type);
            }
            else if (type == 474)
            {
                WorldGen.CheckSign(i, j, (ushort)type);
            }
            else if (type == 482)
            {
                WorldGen.Check1x1(i, j, (ushort)type);
            }
            else if (type == 476)
            {
                WorldGen.Check1x2(i, j, (ushort)type);
            }
            else if (type == 506)
            {
                WorldGen.Check1x2Top(i, j, (ushort)type);
            }
            else if (type == 505)
            {
                WorldGen.Check1xX(i, j, (short)type);
            }
            else if (type == 477)
            {
                WorldGen.CheckOnTable1x1(i, j, (ushort)type);
            }
            else if (type == 511)
            {
                WorldGen.CheckSuper(i, j, (ushort)type);
            }
            else if (type == 520)
            {
                ALREDORMap.Check4x2Top(i, j, (ushort)type);
            }
            else if (type == 478 || type == 497)
            {
                WorldGen.Check4x2(i, j, (ushort)type);
            }
            else if (type == 517 || type == 523)
            {
                ALREDORMap.Check6x4(i, j, type);
            }
            else if (type == 480)
            {
                WorldGen.Check6x4Wall(i, j);
            }
        }

        /// <summary>
        /// The drop helpers from here on share one pattern. They map (type, style) to an item type,
        /// leave num at -1 for any unlisted pair so nothing drops, and spawn one item in a 32x32
        /// box at the tile's pixel position. For example, tile (10, 20) spawns at pixel (160, 320).
        /// </summary>
        public static void CheckBanner(int x, int y, int type, int style)
		{
			int num = -1;

			if (type == 483)
			{
				if (style == 0)
				{
					num = 4087;
				}
				else if (style == 1)
				{
					num = 4157;
				}
				else if (style == 2)
				{
					num = 4158;
				}
				else if (style == 3)
				{
					num = 4159;
				}
			}
			else if (type == 522)
			{
				if (style == 0)
				{
					num = 4207;
				}
				else if (style == 1)
				{
					num = 4208;
				}
				else if (style == 2)
				{
					num = 4209;
				}
			}

			if (num != -1)
			{
				Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
			}
		}

		/// <summary>
		/// Handles only type 477, style 0 or 1.
		/// </summary>
		public static void CheckOnTable1x1(int x, int y, int type, int style)
		{
			int num = -1;

			if (type == 477)
			{
				if (style == 0)
				{
					num = 4080;
				}
				else if (style == 1)
				{
					num = 4161;
				}
			}

			if (num != -1)
			{
				Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
			}
		}

        /// <summary>
        /// Handles only type 476, style 0.
        /// </summary>
        public static void Check1x2(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 476)
            {
                if (style == 0)
                {
                    num = 4079;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Handles only type 506, style 0.
        /// </summary>
        public static void Check1x2Top(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 506)
            {
                if (style == 0)
                {
                    num = 4164;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Handles only type 505, style 0 or 1.
        /// </summary>
        public static void Check1xX(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 505)
            {
                if (style == 0)
                {
                    num = 4163;
                }
                else if (style == 1)
                {
                    num = 4212;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Like the other drop helpers, except that type 488 style 3 can give two separate drops.
        /// count lets the final drop be a stack.
        /// </summary>
        public static void Check2xX(int x, int y, int type, int style)
        {
            int num = -1;
            int count = 1;

            if (type == 464)
            {
                if (style == 0)
                {
                    num = 3987;
                }
                else if (style == 1)
                {
                    num = 3994;
                }
                else if (style == 2)
                {
                    num = 3995;
                }
            }
            else if (type == 484)
            {
                if (style == 0)
                {
                    num = 4088;
                }
            }
            else if (type == 488)
            {
                if (style == 0)
                {
                    num = 4094;
                }
                else if (style == 1)
                {
                    num = 4090;
                }
                else if (style == 2)
                {
                    num = 4091;
                }
                else if (style == 3)
                {
                    // The message and drop only happen when the player lacks item 4118.
                    if (Main.player[Main.myPlayer].HasItem(4118))
                    {
                        Main.NewText("You already have a bow.");
                    }
                    else
                    {
                        Main.NewText("He succumoned to some spider bite wounds. You take his cracked bow.");

                        if (!Main.player[Main.myPlayer].gameTipMap[ALREDORGameTipID.Ranged])
                        {
                            Main.player[Main.myPlayer].gameTipMap[ALREDORGameTipID.Ranged] = true;
                            Main.player[Main.myPlayer].lastGameTip = ALREDORGameTipID.Ranged;
                            Main.NewText("You've obtained a Ranged weapon. Press P to see the Ranged Game Tip.");
                        }

                        // The first item is dropped right here, and num is reset to -1 so the
                        // final drop does not repeat it. Quest TutorialTroubles slot 4 is marked.
                        num = 4118;
                        Item.NewItem(x * 16, y * 16, 32, 32, num, count, false, 0, false, false);
                        num = -1;
                        Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.TutorialTroubles][4] = 1;
                    }

                    // The second check runs whatever happened above. A player who already has 4118
                    // but lacks item 41 still gets a stack of 10 from the final drop.
                    if (Main.player[Main.myPlayer].HasItem(41))
                    {
                        Main.NewText("You already have some arrows.");
                    }
                    else
                    {
                        num = 41;
                        count = 10;
                    }
                }
                else if (style == 4)
                {
                    num = 4113;
                }
            }
            else if (type == 508)
            {
                if (style == 0)
                {
                    num = 4178;
                }
            }
            else if (type == 510)
            {
                if (style == 0)
                {
                    num = 4181;
                }
            }
            else if (type == 526)
            {
                if (style == 0)
                {
                    num = 4218;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, count, false, 0, false, false);
            }
        }

        /// <summary>
        /// Handles types 495 (styles 0-3) and 498 (styles 0-1).
        /// </summary>
        public static void Check2x1(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 495)
            {
                if (style == 0)
                {
                    num = 4105;
                }
                else if (style == 1)
                {
                    num = 4106;
                }
                else if (style == 2)
                {
                    num = 4196;
                }
                else if (style == 3)
                {
                    num = 4197;
                }
            }
            else if (type == 498)
            {
                if (style == 0)
                {
                    num = 4110;
                }
                else if (style == 1)
                {
                    num = 4151;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// For type 487, styles 4 and 5 drop the same item, and so do styles 9 and 10. Type 524
        /// style 0 shares its item with 487 style 1.
        /// </summary>
        public static void CheckSuper(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 487)
            {
                if (style == 0)
                {
                    num = 4093;
                }
                else if (style == 1)
                {
                    num = 4184;
                }
                else if (style == 2)
                {
                    num = 4185;
                }
                else if (style == 3)
                {
                    num = 4200;
                }
                else if (style == 4 || style == 5)
                {
                    num = 4202;
                }
                else if (style == 6)
                {
                    num = 4203;
                }
                else if (style == 7)
                {
                    num = 4204;
                }
                else if (style == 8)
                {
                    num = 4205;
                }
                else if (style == 9 || style == 10)
                {
                    num = 4206;
                }
            }
            else if (type == 524)
            {
                if (style == 0)
                {
                    num = 4184;
                }
            }
            else if (type == 511)
            {
                if (style == 0)
                {
                    num = 4186;
                }
            }
            else if (type == 516)
            {
                if (style == 0)
                {
                    num = 4192;
                }
                else if (style == 1)
                {
                    num = 4193;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Type 500 and 501 drops are one-time pickups: each is refused while the player holds the
        /// item itself, or, for 500, another item it checks.
        /// </summary>
        public static void Check2x2(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 494)
            {
                if (style == 0)
                {
                    num = 4103;
                }
            }
            else if (type == 500)
            {
                if (style == 0)
                {
                    // Style 0 drops item 4114 only when the player has neither 4114 nor 3509, and
                    // then marks TutorialTroubles slot 1.
                    if (Main.player[Main.myPlayer].HasItem(4114))
                    {
                        Main.NewText("You already have a pickaxe.");
                    }
                    else
                    {
                        if (Main.player[Main.myPlayer].HasItem(3509))
                        {
                            Main.NewText("You no longer need this.");
                        }
                        else
                        {
                            num = 4114;
                            Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.TutorialTroubles][1] = 1;
                        }
                    }
                }
                else if (style == 1)
                {
                    // Style 1 follows the same rule with items 4115 and 3506, and marks slot 0.
                    if (Main.player[Main.myPlayer].HasItem(4115))
                    {
                        Main.NewText("You already have an axe.");
                    }
                    else
                    {
                        if (Main.player[Main.myPlayer].HasItem(3506))
                        {
                            Main.NewText("You no longer need this.");
                        }
                        else
                        {
                            num = 4115;
                            Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.TutorialTroubles][0] = 1;
                        }
                    }
                    
                }
            }
            else if (type == 501)
            {
                if (style == 0)
                {
                    if (Main.player[Main.myPlayer].HasItem(4121))
                    {
                        Main.NewText("You already have the Captain's Log.");
                    }
                    else
                    {
                        Main.NewText("Use the Captain's Log to unlock a new lore! Press O to view your unlocked lore books.");
                        num = 4121;
                        // Slot 2 is marked. With slots 3 and 4 set in Check3x2 and Check2xX, these
                        // pickups fill TutorialTroubles data slots 0 to 4.
                        Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.TutorialTroubles][2] = 1;
                    }
                }
            }
            else if (type == 503)
            {
                if (style == 0)
                {
                    num = 4160;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Checks a 2x2 wall object placed by Place2x2Wall. If any of its four tiles is missing,
        /// has another type, has lost its wall or carries the wrong frame, the whole object is
        /// broken.
        /// </summary>
        public static void Check2x2Wall(int x, int y, int type)
        {
            // While another check is tearing an object down, this check does nothing.
            if (WorldGen.destroyObject)
            {
                return;
            }

            bool flag = false;
            int num = 0;
            // num2 starts as the tile's row in frameY units and is reduced by 2 until it is below
            // 2, with num counting the style. For example, frameY 54 gives row 3, so num becomes
            // 1, num2 becomes 1, and the top is y - 1.
            int num2 = Main.tile[x, y].frameY / 18;

            while (num2 >= 2)
            {
                num2 -= 2;
                num++;
            }

            // The left column comes from frameX / 18. num2 is then reused as the style's base
            // frameY (num * 36) for the comparison below.
            int num3 = y - num2;
            int num4 = x - Main.tile[x, y].frameX / 18;
            num2 = num * 36;

            for (int i = num4; i < num4 + 2; i++)
            {
                for (int j = num3; j < num3 + 2; j++)
                {
                    // The frame expected at each tile is style base + row * 18 for frameY and
                    // column * 18 for frameX.
                    if (Main.tile[i, j].type != type || !Main.tile[i, j].active() || Main.tile[i, j].wall <= 0 || Main.tile[i, j].frameY != num2 + (j - num3) * 18 || Main.tile[i, j].frameX != (i - num4) * 18)
                    {
                        flag = true;
                        break;
                    }
                }
            }

            if (flag)
            {
                // destroyObject stays set while the tiles are killed, so checks that run during
                // those kills return early.
                WorldGen.destroyObject = true;

                for (int k = num4; k < num4 + 2; k++)
                {
                    for (int l = num3; l < num3 + 2; l++)
                    {
                        if (Main.tile[k, l].type == type && Main.tile[k, l].active())
                        {
                            WorldGen.KillTile(k, l, false, false, false);
                        }
                    }
                }

                // Type 492 drops item 4102 for styles 0 and 1. Type 512 drops item 4188 only for
                // style 0.
                if (type == 492)
                {
                    if (num == 0 || num == 1)
                    {
                        Item.NewItem(x * 16, y * 16, 32, 32, 4102, 1, false, 0, false, false);
                    }
                }
                else if (type == 512 && num == 0)
                {
                    Item.NewItem(x * 16, y * 16, 32, 32, 4188, 1, false, 0, false, false);
                }

                WorldGen.destroyObject = false;
            }
        }

        /// <summary>
        /// Handles only type 513, style 0.
        /// </summary>
        public static void Check2x3Wall(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 513)
            {
                if (style == 0)
                {
                    num = 4189;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Checks a 2x4 wall object placed by Place2x4Wall, working from frameX, which carries its
        /// style.
        /// </summary>
        public static void Check2x4Wall(int x, int y, int type)
        {
            if (WorldGen.destroyObject)
            {
                return;
            }

            bool broken = false;
            int style = 0;
            int num2 = Main.tile[x, y].frameY / 18;
            // Style is frameX / 36. For example, frameX 90 gives style 2.
            style = Main.tile[x, y].frameX / 36;

            int top = y - num2;
            // frameX / 18 % 2 is the column within the object. For example, frameX 90 gives 5 % 2
            // = 1, so the left column is x - 1.
            int left = x - Main.tile[x, y].frameX / 18 % 2;
            num2 = style * 36;

            for (int i = left; i < left + 2; i++)
            {
                for (int j = top; j < top + 4; j++)
                {
                    // The expected frames are (row * 18) for frameY and style base + column * 18
                    // for frameX, matching what Place2x4Wall writes.
                    if (Main.tile[i, j].type != type || !Main.tile[i, j].active() || Main.tile[i, j].wall <= 0 || Main.tile[i, j].frameY != (j - top) * 18 || Main.tile[i, j].frameX != num2 + (i - left) * 18)
                    {
                        broken = true;
                        break;
                    }
                }
            }

            if (broken)
            {
                WorldGen.destroyObject = true;

                for (int k = left; k < left + 2; k++)
                {
                    for (int l = top; l < top + 4; l++)
                    {
                        if (Main.tile[k, l].type == type && Main.tile[k, l].active())
                        {
                            WorldGen.KillTile(k, l, false, false, false);
                        }
                    }
                }

                // Only style 0 of type 507 drops an item.
                if (type == 507 && style == 0)
                {
                    Item.NewItem(x * 16, y * 16, 32, 32, 4176, 1, false, 0, false, false);
                }

                WorldGen.destroyObject = false;
            }
        }

        /// <summary>
        /// Handles only type 479, style 0.
        /// </summary>
        public static void Check3x1(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 479)
            {
                if (style == 0)
                {
                    num = 4083;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Type 499 style 1 is a one-time pickup. It drops item 4117 only if the player lacks it,
        /// shows the melee tip once, and marks TutorialTroubles slot 3.
        /// </summary>
        public static void Check3x2(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 469)
            {
                if (style == 0)
                {
                    num = 3992;
                }
                else if (style == 1)
                {
                    num = 3993;
                }
            }
            else if (type == 475)
            {
                if (style == 0)
                {
                    num = 4078;
                }
            }
            else if (type == 490)
            {
                if (style == 0 || style == 1)
                {
                    num = 4098;
                }
            }
            else if (type == 491)
            {
                if (style == 0 || style == 1)
                {
                    num = 4099;
                }
            }
            else if (type == 496)
            {
                if (style == 0)
                {
                    num = 4107;
                }
            }
            else if (type == 499)
            {
                if (style == 0)
                {
                    num = 4111;
                }
                else if (style == 1)
                {
                    if (Main.player[Main.myPlayer].HasItem(4117))
                    {
                        Main.NewText("You already have a sword.");
                    }
                    else
                    {
                        Main.NewText("There is no life left in him. You take his bloody sword.");

                        // The tip flag is set the first time, so the tip message is shown once per
                        // player.
                        if (!Main.player[Main.myPlayer].gameTipMap[ALREDORGameTipID.Melee])
                        {
                            Main.player[Main.myPlayer].gameTipMap[ALREDORGameTipID.Melee] = true;
                            Main.player[Main.myPlayer].lastGameTip = ALREDORGameTipID.Melee;
                            Main.NewText("You've obtained a Melee weapon. Press P to see the Melee Game Tip.");
                        }
                        
                        num = 4117;
                        Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.TutorialTroubles][3] = 1;
                    }
                }
            }
            else if (type == 521)
            {
                if (style == 0)
                {
                    num = 4201;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Handles only type 504, style 0.
        /// </summary>
        public static void CheckChand(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 504)
            {
                if (style == 0)
                {
                    num = 4162;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Handles only type 486, styles 0-4.
        /// </summary>
        public static void Check3x3(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 486)
            {
                if (style == 0)
                {
                    num = 4090;
                }
                else if (style == 1)
                {
                    num = 4091;
                }
                else if (style == 2)
                {
                    num = 4092;
                }
                else if (style == 3)
                {
                    num = 4095;
                }
                else if (style == 4)
                {
                    num = 4096;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Types 468 and 489 both give item 4156 for style 1.
        /// </summary>
        public static void Check3x4(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 463)
            {
                if (style == 0)
                {
                    num = 3984;
                }
                else if (style == 1)
                {
                    num = 3985;
                }
                else if (style == 2)
                {
                    num = 3986;
                }
            }
            else if (type == 468)
            {
                if (style == 0)
                {
                    num = 3991;
                }
                else if (style == 1)
                {
                    num = 4156;
                }
            }
            else if (type == 481)
            {
                if (style == 0)
                {
                    num = 4086;
                }
            }
            else if (type == 489)
            {
                if (style == 0)
                {
                    num = 4097;
                }
                else if (style == 1)
                {
                    num = 4156;
                }
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Type 497 drops item 4108 for any style from 0 to 4.
        /// </summary>
        public static void Check4x2(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 478)
            {
                if (style == 0)
                {
                    num = 4081;
                }
                else if (style == 1)
                {
                    num = 4109;
                }
            }
            else if (type == 497 && style >= 0 && style <= 4)
            {
                num = 4108;
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Validates a hanging 4x2 object placed by Place4x2Top. If it is broken, all its tiles are
        /// killed, a drop is made for type 520 style 0, and the surrounding tiles are re-framed.
        /// </summary>
        public static void Check4x2Top(int i, int j, int type)
        {
            if (WorldGen.destroyObject)
            {
                return;
            }

            bool flag = false;
            // The left column is i - frameX / 18.
            int num = i + Main.tile[i, j].frameX / 18 * -1;

            // Frames of 72 or more belong to the second facing. Adding 4 brings the column back;
            // for example, frameX 90 gives i - 5 + 4 = i - 1.
            if (type == 520 && Main.tile[i, j].frameX >= 72)
            {
                num += 4;
            }

            // num2 is reduced in steps of 2 to the row within the object, and num3 counts the
            // style. For example, frameY 54 gives row 3, so num3 becomes 1 and the row is 1.
            int num2 = Main.tile[i, j].frameY / 18;
            int num3 = 0;

            while (num2 > 1)
            {
                num2 -= 2;
                num3++;
            }

            // num2 now holds the object's top row.
            num2 = j - num2;

            for (int k = num; k < num + 4; k++)
            {
                // In the second facing, the expected frameX starts at 72 instead of 0.
                int num4 = (k - num) * 18;

                if (type == 520 && Main.tile[i, j].frameX >= 72)
                {
                    num4 = (k - num + 4) * 18;
                }

                for (int l = num2; l < num2 + 2; l++)
                {
                    if (Main.tile[k, l] == null)
                    {
                        Main.tile[k, l] = new Tile();
                    }

                    if (!Main.tile[k, l].active() || Main.tile[k, l].type != type || Main.tile[k, l].frameX != num4 || Main.tile[k, l].frameY != (l - num2) * 18 + num3 * 36)
                    {
                        flag = true;
                    }
                }

                if (Main.tile[k, num2 + 2] == null)
                {
                    Main.tile[k, num2 + 2] = new Tile();
                }

                // The tile above each column must carry the object: a solid, half-brick or
                // top-sloped tile that is not a plain solid-top tile, unless it is a sloped or
                // half platform, and is neither NotReallySolid nor bottom-sloped. Anything else
                // breaks the object.
                if ((Main.tile[k, num2 - 1].topSlope() || Main.tile[k, num2 - 1].halfBrick() || Main.tileSolid[Main.tile[k, num2 - 1].type]) && (!Main.tileSolidTop[Main.tile[k, num2 - 1].type] || ((TileID.Sets.Platforms[Main.tile[k, num2 - 1].type] && (Main.tile[k, num2 - 1].halfBrick() || Main.tile[k, num2 - 1].topSlope())))) && !TileID.Sets.NotReallySolid[Main.tile[k, num2 - 1].type] && !Main.tile[k, num2 - 1].bottomSlope())
                {
                }
                else
                {
                    flag = true;
                }
            }

            if (!flag)
            {
                return;
            }

            WorldGen.destroyObject = true;

            for (int m = num; m < num + 4; m++)
            {
                // The kill sweep covers three rows from the top, one more than the object's
                // height.
                for (int n = num2; n < num2 + 3; n++)
                {
                    if (Main.tile[m, n].type == type && Main.tile[m, n].active())
                    {
                        WorldGen.KillTile(m, n, false, false, false);
                    }
                }
            }

            int num5 = -1;
            // num3 is the style found from frameY above.
            int num6 = num3;

            if (type == 520 && num6 == 0)
            {
                num5 = 4199;
            }

            if (num5 != -1)
            {
                Item.NewItem(i * 16, j * 16, 32, 32, num5, 1, false, 0, false, false);
            }

            WorldGen.destroyObject = false;

            // Re-frames a border one tile wider than the object on the left and above, so the
            // neighbours update after the removal.
            for (int num8 = num - 1; num8 < num + 4; num8++)
            {
                for (int num9 = num2 - 1; num9 < num2 + 4; num9++)
                {
                    WorldGen.TileFrame(num8, num9, false, false);
                }
            }
        }

        /// <summary>
        /// Type 493 drops the same item for styles 0 and 1. Type 514 drops only for style 0.
        /// </summary>
        public static void Check3x2Wall(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 493)
            {
                if (style == 0 || style == 1)
                {
                    num = 4102;
                }
            }
            else if (type == 514 && style == 0)
            {
                num = 4190;
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Type 485 maps styles 0 to 16 to its own items one by one. Types 473 and 515 drop only
        /// for style 0.
        /// </summary>
        public static void Check3x3Wall(int x, int y, int type, int style)
        {
            int num = -1;

            if (type == 473)
            {
                if (style == 0)
                {
                    num = 4073;
                }
            }
            else if (type == 485)
            {
                if (style == 0)
                {
                    num = 4089;
                }
                else if (style == 1)
                {
                    num = 4104;
                }
                else if (style == 2)
                {
                    num = 4152;
                }
                else if (style == 3)
                {
                    num = 4153;
                }
                else if (style == 4)
                {
                    num = 4154;
                }
                else if (style == 5)
                {
                    num = 4155;
                }
                else if (style == 6)
                {
                    num = 4166;
                }
                else if (style == 7)
                {
                    num = 4167;
                }
                else if (style == 8)
                {
                    num = 4168;
                }
                else if (style == 9)
                {
                    num = 4169;
                }
                else if (style == 10)
                {
                    num = 4170;
                }
                else if (style == 11)
                {
                    num = 4171;
                }
                else if (style == 12)
                {
                    num = 4172;
                }
                else if (style == 13)
                {
                    num = 4173;
                }
                else if (style == 14)
                {
                    num = 4174;
                }
                else if (style == 15)
                {
                    num = 4175;
                }
                else if (style == 16)
                {
                    num = 4211;
                }
            }
            else if (type == 515 && style == 0)
            {
                num = 4191;
            }

            if (num != -1)
            {
                Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// Validates a 6x4 object placed by Place6x4. Frames must match the origin offsets exactly,
        /// and every column needs support below.
        /// </summary>
        public static void Check6x4(int i, int j, int type)
        {
            if (WorldGen.destroyObject)
            {
                return;
            }

            bool flag = false;
            // The origin is found by subtracting frame / 18 in both axes. This only works because
            // Place6x4 writes frames with no style offset.
            int num = i + Main.tile[i, j].frameX / 18 * -1;
            int num2 = j + Main.tile[i, j].frameY / 18 * -1;

            for (int k = num; k < num + 6; k++)
            {
                for (int l = num2; l < num2 + 4; l++)
                {
                    int num3 = (k - num) * 18;

                    if (Main.tile[k, l] == null)
                    {
                        Main.tile[k, l] = new Tile();
                    }

                    if (!Main.tile[k, l].active() || Main.tile[k, l].type != type || Main.tile[k, l].frameX != num3 || Main.tile[k, l].frameY != (l - num2) * 18)
                    {
                        flag = true;
                    }
                }

                if (Main.tile[k, num2 + 4] == null)
                {
                    Main.tile[k, num2 + 4] = new Tile();
                }

                // Support under each column may be a solid tile that allows a bottom slope, or any
                // tile that is nactive.
                if (!(WorldGen.SolidTileAllowBottomSlope(k, num2 + 4) || Main.tile[k, num2 + 4].nactive()))
                {
                    flag = true;
                }
            }

            if (!flag)
            {
                return;
            }

            WorldGen.destroyObject = true;

            for (int m = num; m < num + 6; m++)
            {
                for (int n = num2; n < num2 + 4; n++)
                {
                    if (Main.tile[m, n].type == type && Main.tile[m, n].active())
                    {
                        WorldGen.KillTile(m, n, false, false, false);
                    }
                }
            }

            int num5 = -1;

            if (type == 517)
            {
                num5 = 4194;
            }
            else if (type == 523)
            {
                num5 = 4210;
            }

            if (num5 != -1)
            {
                Item.NewItem(i * 16, j * 16, 32, 32, num5, 1, false, 0, false, false);
            }

            WorldGen.destroyObject = false;

            // The re-frame area reaches one tile past the object on every side.
            for (int num7 = num - 1; num7 < num + 7; num7++)
            {
                for (int num8 = num2 - 1; num8 < num2 + 5; num8++)
                {
                    WorldGen.TileFrame(num7, num8, false, false);
                }
            }
        }

		/// <summary>
		/// Handles only type 480, style 0 or 1.
		/// </summary>
		public static void Check6x4Wall(int x, int y, int type, int style)
		{
			int num = -1;

			if (type == 480)
			{
				if (style == 0)
				{
					num = 4084;
				}
				else if (style == 1)
				{
					num = 4085;
				}
			}

			if (num != -1)
			{
				Item.NewItem(x * 16, y * 16, 32, 32, num, 1, false, 0, false, false);
			}
		}

        /// <summary>
        /// Reports whether a type-470 object should be destroyed, from which frame column it shows
        /// and the tiles around checkX and checkY. The caller acts on the result.
        /// </summary>
        public static bool CheckSign(ushort type, int frameX, int checkX, int checkY)
		{
			bool destroy = false;

			if (type == 470)
			{
				// Frames 0 and 1 are destroyed when both tiles two rows down are solid. Frames 2
				// and 3 are destroyed when either tile above is not an active, solid,
				// non-solid-top block.
				if ((frameX == 0 || frameX == 1) && WorldGen.SolidTile2(checkX, checkY + 2) && WorldGen.SolidTile2(checkX + 1, checkY + 2))
				{
                    destroy = true;
				}
				else if ((frameX == 2 || frameX == 3) && (!Main.tile[checkX, checkY - 1].nactive() || !Main.tileSolid[Main.tile[checkX, checkY - 1].type] || Main.tileSolidTop[Main.tile[checkX, checkY - 1].type] || !Main.tile[checkX + 1, checkY - 1].nactive() || !Main.tileSolid[Main.tile[checkX + 1, checkY - 1].type] || Main.tileSolidTop[Main.tile[checkX + 1, checkY - 1].type]))
				{
					destroy = true;
				}
			}
			return destroy;
		}

		/// <summary>
		/// Validates an open large door of type 472. If its hinge lost support, or any of its 20
		/// tiles is missing, it drops the door item and kills the whole footprint.
		/// </summary>
		public static void CheckLargeOpenDoors(int x, int y, int type)
		{
			Tile tile = Main.tile[x, y];
			int num = 0;
			int i = x;
			int frameX = tile.frameX;
			int frameY = tile.frameY;
			// Each door style takes 90 pixels of frameY, five rows of 18. For example, frameY 200
			// gives style 2 and row (200 % 90) / 18 = 1, so the top is y - 1.
			int num2 = frameY / 90;
			int j = y - (frameY % 90) / 18;
			bool flag = false;

			if (!WorldGen.destroyObject)
			{
				// frameX tells the column and direction. 0 to 54 is a door opened rightwards, with
				// the hinge at x - frameX / 18. 72 to 126 opened leftwards, with the hinge 3 to 0
				// columns to the right.
				if (frameX == 0)
				{
					i = x;
					num = 1;
				}
				else if (frameX == 18)
				{
					i = x - 1;
					num = 1;
				}
				else if (frameX == 36)
				{
					i = x - 2;
					num = 1;
				}
				else if (frameX == 54)
				{
					i = x - 3;
					num = 1;
				}
				else if (frameX == 72)
				{
					i = x + 3;
					num = -1;
				}
				else if (frameX == 90)
				{
					i = x + 2;
					num = -1;
				}
				else if (frameX == 108)
				{
					i = x + 1;
					num = -1;
				}
				else if (frameX == 126)
				{
					i = x;
					num = -1;
				}

				// The hinge column needs a solid active tile above the door and a solid tile just
				// below its five rows.
				Tile tileAboveLeft = Main.tile[i, j - 1];
				Tile tileBelowLeft = Main.tile[i, j + 5];

				if (tileAboveLeft == null)
				{
					tileAboveLeft = new Tile();
					Main.tile[i, j - 1] = tileAboveLeft;
				}
				if (tileBelowLeft == null)
				{
					tileBelowLeft = new Tile();
					Main.tile[i, j + 5] = tileBelowLeft;
				}

				if (!tileAboveLeft.active() || !Main.tileSolid[(int)tileAboveLeft.type] || !WorldGen.SolidTile(tileBelowLeft))
				{
					flag = true;
					WorldGen.destroyObject = true;
					ALREDORMap.DropDoorItem(x, y, num2);
				}

				// For a leftward door the footprint starts three columns left of the hinge.
				int count = i;

				if (num == -1)
				{
					count = i - 3;
				}

				for (int k = count; k < count + 4; k++)
				{
					for (int l = j; l < j + 5; l++)
					{
						if (!flag)
						{
							Tile secondCheckTile = Main.tile[k, l];

							if (!secondCheckTile.active() || secondCheckTile.type != 472)
							{
								WorldGen.destroyObject = true;
								ALREDORMap.DropDoorItem(x, y, num2);
								flag = true;
								// Resets k and l to the origin, so the kill right after, and the
								// rest of the pass, sweeps all 20 tiles from the first one.
								k = count;
								l = j;
							}
						}

						if (flag)
						{
							WorldGen.KillTile(k, l, false, false, false);
						}
					}
				}

				// The flag is cleared whether or not anything was destroyed.
				WorldGen.destroyObject = false;
			}
		}

		/// <summary>
		/// Returns the dust type for custom tiles. The listed group gives -1, types 465 and 466
		/// give 10, 467 gives 22, 469 gives 148, and every other type gives 0.
		/// </summary>
		public static int GetTileDustType(Tile tile)
		{
			ushort type = tile.type;
			int num;

			if (!(type == 463 || type == 468 || type == 500 || type == 499 || type == 488 || type == 501 || type == 468))
			{
				if (type == 466)
				{
					num = 10;
				}
				else if (type == 467)
				{
					num = 22;
				}
				else if (type == 469)
				{
					num = 148;
				}
				else if (type == 465)
				{
					num = 10;
				}
				else
				{
					num = 0;
				}
			}
			else
			{
				num = -1;
			}

			return num;
		}

		/// <summary>
		/// Handles breaking of types 466, 467 and 482, returning true only for those. Types 466 and
		/// 482 drop their item only when the player does not already hold it.
		/// </summary>
		public static bool KillTile(ushort type, int x, int y, int frameX)
		{
			bool flag = false;
			int dropItem = 0;
            int num;

			if (type == 466)
			{
				num = frameX / 18;
                // Only type 466 plays a sound here.
                Main.PlaySound(13, x * 16, y * 16, 1);

                if (Main.player[Main.myPlayer].HasItem(3989))
                {
                    Main.NewText("You already have a Sun Relic.");
                }
                else
                {
                    dropItem = 3989;
                }

                flag = true;
			}
			else if (type == 467)
			{
				// num is the frame column, and only column 0 drops for 467 and 482. So a wider
				// object drops once, from its first column.
				num = frameX / 18;

				if (num == 0)
				{
					dropItem = 3990;
				}

				flag = true;
			}
			else if (type == 482)
			{
				num = frameX / 18;

                if (num == 0)
                {
                    if (Main.player[Main.myPlayer].HasItem(4082))
                    {
                        Main.NewText("You already have a Magic Leaf");
                    }
                    else
                    {
                        dropItem = 4082;
                    }
                }

                flag = true;
			}

			if (dropItem > 0)
			{
				// Drops here use a 16x16 box and prefix -1, unlike the 32x32 box used by the Check
				// helpers.
				Item.NewItem(x * 16, y * 16, 16, 16, dropItem, 1, false, -1, false, false);
			}
			return flag;
		}

		/// <summary>
		/// Turns a closed door of type 471 at (x, y) into a 4-wide open door of type 472. It
		/// returns false if the tile is not a closed door in the accepted frame range, or if a
		/// blocking tile sits in the swing area.
		/// </summary>
		public static bool OpenLargeDoor(int x, int y, int direction)
		{
			int num = 0;

			// Tiles above and below are created when missing before anything reads them.
			if (Main.tile[x, y - 1] == null)
			{
				Main.tile[x, y - 1] = new Tile();
			}

			if (Main.tile[x, y - 2] == null)
			{
				Main.tile[x, y - 2] = new Tile();
			}

			if (Main.tile[x, y - 3] == null)
			{
				Main.tile[x, y - 3] = new Tile();
			}

			if (Main.tile[x, y - 4] == null)
			{
				Main.tile[x, y - 4] = new Tile();
			}

			if (Main.tile[x, y + 1] == null)
			{
				Main.tile[x, y + 1] = new Tile();
			}

			if (Main.tile[x, y + 2] == null)
			{
				Main.tile[x, y + 2] = new Tile();
			}

			if (Main.tile[x, y + 3] == null)
			{
				Main.tile[x, y + 3] = new Tile();
			}

			if (Main.tile[x, y] == null)
			{
				Main.tile[x, y] = new Tile();
			}

			if (Main.tile[x, y].type != 471)
			{
				return false;
			}

			// Only frameY 594 to 646 is accepted. For example, 612 minus 6 * 90 leaves 72, so num3
			// is style 6 and row 72 / 18 = 4, making (x, y) the bottom row.
			if (Main.tile[x, y].frameY < 594 || Main.tile[x, y].frameY > 646)
			{
				return false;
			}

			int num2 = (int)Main.tile[x, y].frameY;

			int num3 = 0;

			while (num2 >= 90)
			{
				num2 -= 90;
				num3++;
			}

			// num is the door's top row, found from the row offset left after removing the style
			// bands.
			num = y - num2 / 18;
			// Each row's paint is read from the hinge column and later copied onto all four tiles
			// of that row.
			byte color = Main.tile[x, num].color();

			if (Main.tile[x, num + 1] == null)
			{
				Main.tile[x, num + 1] = new Tile();
			}

			byte color2 = Main.tile[x, num + 1].color();

			if (Main.tile[x, num + 2] == null)
			{
				Main.tile[x, num + 2] = new Tile();
			}

			byte color3 = Main.tile[x, num + 2].color();

			if (Main.tile[x, num + 3] == null)
			{
				Main.tile[x, num + 3] = new Tile();
			}

			byte color4 = Main.tile[x, num + 3].color();

			if (Main.tile[x, num + 4] == null)
			{
				Main.tile[x, num + 4] = new Tile();
			}

			byte color5 = Main.tile[x, num + 4].color();
			short num4 = 0;
			int num5;
			int num6;
			int num7;

			// Direction -1 puts the door's left edge at x - 3 with frames from 72, and clears
			// columns x-3..x-1. Otherwise the door starts at x, and columns x+1..x+3 are cleared.
			if (direction == -1)
			{
				num5 = x - 3;
				num4 = 72;
				num6 = num5;
                num7 = x;
			}
			else
			{
				num5 = x;
                num6 = num5 + 1;
                num7 = num5 + 4;
			}

			for (int i = num6; i < num7; i++)
			{
				for (int j = num; j < num + 5; j++)
				{
					if (Main.tile[i, j] == null)
					{
						Main.tile[i, j] = new Tile();
					}

					if (Main.tile[i, j].active())
					{
						// Cuttable tiles and the listed small types are removed from the swing
						// area. Any other active tile stops the opening with false.
						if (!Main.tileCut[(int)Main.tile[i, j].type] && Main.tile[i, j].type != 3 && Main.tile[i, j].type != 24 && Main.tile[i, j].type != 52 && Main.tile[i, j].type != 61 && Main.tile[i, j].type != 62 && Main.tile[i, j].type != 69 && Main.tile[i, j].type != 71 && Main.tile[i, j].type != 73 && Main.tile[i, j].type != 74 && Main.tile[i, j].type != 110 && Main.tile[i, j].type != 113 && Main.tile[i, j].type != 115)
						{
							return false;
						}

						WorldGen.KillTile(i, j, false, false, false);
					}
				}
			}

			// When wiring is running and this is not a client, all 20 door tiles are skipped, so
			// the wire pass that opened the door does not process them again.
			if (Main.netMode != 1 && Wiring.running)
			{
				Wiring.SkipWire(num5, num);
				Wiring.SkipWire(num5, num + 1);
				Wiring.SkipWire(num5, num + 2);
				Wiring.SkipWire(num5, num + 3);
				Wiring.SkipWire(num5, num + 4);
				Wiring.SkipWire(num5 + 1, num);
				Wiring.SkipWire(num5 + 1, num + 1);
				Wiring.SkipWire(num5 + 1, num + 2);
				Wiring.SkipWire(num5 + 1, num + 3);
				Wiring.SkipWire(num5 + 1, num + 4);
				Wiring.SkipWire(num5 + 2, num);
				Wiring.SkipWire(num5 + 2, num + 1);
				Wiring.SkipWire(num5 + 2, num + 2);
				Wiring.SkipWire(num5 + 2, num + 3);
				Wiring.SkipWire(num5 + 2, num + 4);
				Wiring.SkipWire(num5 + 3, num);
				Wiring.SkipWire(num5 + 3, num + 1);
				Wiring.SkipWire(num5 + 3, num + 2);
				Wiring.SkipWire(num5 + 3, num + 3);
				Wiring.SkipWire(num5 + 3, num + 4);
			}

            // The style is kept: num8 is style * 90. Each row below adds 18, and each column adds
            // 18 to frameX, which is how CheckLargeOpenDoors finds hinge and style again.
            int num8 = num3 * 90;
            Main.PlaySound(8, x * 16, y * 16, 1);
            Main.tile[num5, num].active(true);
            Main.tile[num5, num].type = 472;
            Main.tile[num5, num].frameY = (short)num8;
            Main.tile[num5, num].frameX = num4;
            Main.tile[num5, num].color(color);

            if (Main.tile[num5 + 1, num] == null)
            {
                Main.tile[num5 + 1, num] = new Tile();
            }

            Main.tile[num5 + 1, num].active(true);
            Main.tile[num5 + 1, num].type = 472;
            Main.tile[num5 + 1, num].frameY = (short)num8;
            Main.tile[num5 + 1, num].frameX = (short)(num4 + 18);
            Main.tile[num5 + 1, num].color(color);

            if (Main.tile[num5 + 2, num] == null)
            {
                Main.tile[num5 + 2, num] = new Tile();
            }

            Main.tile[num5 + 2, num].active(true);
            Main.tile[num5 + 2, num].type = 472;
            Main.tile[num5 + 2, num].frameY = (short)num8;
            Main.tile[num5 + 2, num].frameX = (short)(num4 + 36);
            Main.tile[num5 + 2, num].color(color);

            if (Main.tile[num5 + 3, num] == null)
            {
                Main.tile[num5 + 3, num] = new Tile();
            }

            Main.tile[num5 + 3, num].active(true);
            Main.tile[num5 + 3, num].type = 472;
            Main.tile[num5 + 3, num].frameY = (short)num8;
            Main.tile[num5 + 3, num].frameX = (short)(num4 + 54);
            Main.tile[num5 + 3, num].color(color);

            if (Main.tile[num5, num + 1] == null)
            {
                Main.tile[num5, num + 1] = new Tile();
            }

            Main.tile[num5, num + 1].active(true);
            Main.tile[num5, num + 1].type = 472;
            Main.tile[num5, num + 1].frameY = (short)(num8 + 18);
            Main.tile[num5, num + 1].frameX = num4;
            Main.tile[num5, num + 1].color(color2);

            if (Main.tile[num5 + 1, num + 1] == null)
            {
                Main.tile[num5 + 1, num + 1] = new Tile();
            }

            Main.tile[num5 + 1, num + 1].active(true);
            Main.tile[num5 + 1, num + 1].type = 472;
            Main.tile[num5 + 1, num + 1].frameY = (short)(num8 + 18);
            Main.tile[num5 + 1, num + 1].frameX = (short)(num4 + 18);
            Main.tile[num5 + 1, num + 1].color(color2);

            if (Main.tile[num5 + 2, num + 1] == null)
            {
                Main.tile[num5 + 2, num + 1] = new Tile();
            }

            Main.tile[num5 + 2, num + 1].active(true);
            Main.tile[num5 + 2, num + 1].type = 472;
            Main.tile[num5 + 2, num + 1].frameY = (short)(num8 + 18);
            Main.tile[num5 + 2, num + 1].frameX = (short)(num4 + 36);
            Main.tile[num5 + 2, num + 1].color(color2);

            if (Main.tile[num5 + 3, num + 1] == null)
            {
                Main.tile[num5 + 3, num + 1] = new Tile();
            }

            Main.tile[num5 + 3, num + 1].active(true);
            Main.tile[num5 + 3, num + 1].type = 472;
            Main.tile[num5 + 3, num + 1].frameY = (short)(num8 + 18);
            Main.tile[num5 + 3, num + 1].frameX = (short)(num4 + 54);
            Main.tile[num5 + 3, num + 1].color(color2);

            if (Main.tile[num5, num + 2] == null)
            {
                Main.tile[num5, num + 2] = new Tile();
            }

            Main.tile[num5, num + 2].active(true);
            Main.tile[num5, num + 2].type = 472;
            Main.tile[num5, num + 2].frameY = (short)(num8 + 36);
            Main.tile[num5, num + 2].frameX = num4;
            Main.tile[num5, num + 2].color(color3);

            if (Main.tile[num5 + 1, num + 2] == null)
            {
                Main.tile[num5 + 1, num + 2] = new Tile();
            }

            Main.tile[num5 + 1, num + 2].active(true);
            Main.tile[num5 + 1, num + 2].type = 472;
            Main.tile[num5 + 1, num + 2].frameY = (short)(num8 + 36);
            Main.tile[num5 + 1, num + 2].frameX = (short)(num4 + 18);
            Main.tile[num5 + 1, num + 2].color(color3);

            if (Main.tile[num5 + 2, num + 2] == null)
            {
                Main.tile[num5 + 2, num + 2] = new Tile();
            }

            Main.tile[num5 + 2, num + 2].active(true);
            Main.tile[num5 + 2, num + 2].type = 472;
            Main.tile[num5 + 2, num + 2].frameY = (short)(num8 + 36);
            Main.tile[num5 + 2, num + 2].frameX = (short)(num4 + 36);
            Main.tile[num5 + 2, num + 2].color(color3);

            if (Main.tile[num5 + 3, num + 2] == null)
            {
                Main.tile[num5 + 3, num + 2] = new Tile();
            }

            Main.tile[num5 + 3, num + 2].active(true);
            Main.tile[num5 + 3, num + 2].type = 472;
            Main.tile[num5 + 3, num + 2].frameY = (short)(num8 + 36);
            Main.tile[num5 + 3, num + 2].frameX = (short)(num4 + 54);
            Main.tile[num5 + 3, num + 2].color(color3);

            if (Main.tile[num5, num + 3] == null)
            {
                Main.tile[num5, num + 3] = new Tile();
            }

            Main.tile[num5, num + 3].active(true);
            Main.tile[num5, num + 3].type = 472;
            Main.tile[num5, num + 3].frameY = (short)(num8 + 54);
            Main.tile[num5, num + 3].frameX = num4;
            Main.tile[num5, num + 3].color(color4);

            if (Main.tile[num5 + 1, num + 3] == null)
            {
                Main.tile[num5 + 1, num + 3] = new Tile();
            }

            Main.tile[num5 + 1, num + 3].active(true);
            Main.tile[num5 + 1, num + 3].type = 472;
            Main.tile[num5 + 1, num + 3].frameY = (short)(num8 + 54);
            Main.tile[num5 + 1, num + 3].frameX = (short)(num4 + 18);
            Main.tile[num5 + 1, num + 3].color(color4);

            if (Main.tile[num5 + 2, num + 3] == null)
            {
                Main.tile[num5 + 2, num + 3] = new Tile();
            }

            Main.tile[num5 + 2, num + 3].active(true);
            Main.tile[num5 + 2, num + 3].type = 472;
            Main.tile[num5 + 2, num + 3].frameY = (short)(num8 + 54);
            Main.tile[num5 + 2, num + 3].frameX = (short)(num4 + 36);
            Main.tile[num5 + 2, num + 3].color(color4);

            if (Main.tile[num5 + 3, num + 3] == null)
            {
                Main.tile[num5 + 3, num + 3] = new Tile();
            }

            Main.tile[num5 + 3, num + 3].active(true);
            Main.tile[num5 + 3, num + 3].type = 472;
            Main.tile[num5 + 3, num + 3].frameY = (short)(num8 + 54);
            Main.tile[num5 + 3, num + 3].frameX = (short)(num4 + 54);
            Main.tile[num5 + 3, num + 3].color(color4);

            if (Main.tile[num5, num + 4] == null)
            {
                Main.tile[num5, num + 4] = new Tile();
            }

            Main.tile[num5, num + 4].active(true);
            Main.tile[num5, num + 4].type = 472;
            Main.tile[num5, num + 4].frameY = (short)(num8 + 72);
            Main.tile[num5, num + 4].frameX = num4;
            Main.tile[num5, num + 4].color(color5);

            if (Main.tile[num5 + 1, num + 4] == null)
            {
                Main.tile[num5 + 1, num + 4] = new Tile();
            }

            Main.tile[num5 + 1, num + 4].active(true);
            Main.tile[num5 + 1, num + 4].type = 472;
            Main.tile[num5 + 1, num + 4].frameY = (short)(num8 + 72);
            Main.tile[num5 + 1, num + 4].frameX = (short)(num4 + 18);
            Main.tile[num5 + 1, num + 4].color(color5);

            if (Main.tile[num5 + 2, num + 4] == null)
            {
                Main.tile[num5 + 2, num + 4] = new Tile();
            }

            Main.tile[num5 + 2, num + 4].active(true);
            Main.tile[num5 + 2, num + 4].type = 472;
            Main.tile[num5 + 2, num + 4].frameY = (short)(num8 + 72);
            Main.tile[num5 + 2, num + 4].frameX = (short)(num4 + 36);
            Main.tile[num5 + 2, num + 4].color(color5);

            if (Main.tile[num5 + 3, num + 4] == null)
            {
                Main.tile[num5 + 3, num + 4] = new Tile();
            }

            Main.tile[num5 + 3, num + 4].active(true);
            Main.tile[num5 + 3, num + 4].type = 472;
            Main.tile[num5 + 3, num + 4].frameY = (short)(num8 + 72);
            Main.tile[num5 + 3, num + 4].frameX = (short)(num4 + 54);
            Main.tile[num5 + 3, num + 4].color(color5);

            // Re-frames the door and the column to its left.
            for (int k = num5 - 1; k <= num5 + 3; k++)
            {
                for (int l = num; l <= num + 4; l++)
                {
                    WorldGen.TileFrame(k, l, false, false);
                }
            }

            return true;
		}

		/// <summary>
		/// Turns an open door of type 472 back into a one-column closed door at its hinge. It
		/// returns false when the tile is not type 472, or, unless forced, when something occupies
		/// the hinge column.
		/// </summary>
		public static bool CloseLargeDoor(int x, int y, bool forced = false)
		{
			int direction = 0;
			int num = x;

			if (Main.tile[x, y] == null)
			{
				Main.tile[x, y] = new Tile();
			}

			int frameX = (int)Main.tile[x, y].frameX;

            if (Main.tile[x, y].type != 472)
            {
                return false;
            }

            int frameY = (int)Main.tile[x, y].frameY;
            int num2 = 0;

            while (frameY >= 90)
            {
                frameY -= 90;
                num2++;
            }

            // The style bands are stripped first, so num3 is the top row. For example, frameY 200
            // leaves 20, so the top is y - 1.
            int num3 = y - frameY / 18;

            // The same frameX-to-hinge mapping as in CheckLargeOpenDoors.
            if (frameX == 0)
            {
                num = x;
                direction = 1;
            }
            else if (frameX == 18)
            {
                num = x - 1;
                direction = 1;
            }
            else if (frameX == 36)
            {
                num = x - 2;
                direction = 1;
            }
            else if (frameX == 54)
            {
                num = x - 3;
                direction = 1;
            }
            else if (frameX == 72)
            {
                num = x + 3;
                direction = -1;
            }
            else if (frameX == 90)
            {
                num = x + 2;
                direction = -1;
            }
            else if (frameX == 108)
            {
                num = x + 1;
                direction = -1;
            }
            else if (frameX == 126)
            {
                num = x;
                direction = -1;
            }

            int num4 = num;

            if (direction == -1)
            {
                num4 = num - 3;
            }

            // Unless forced, each of the five hinge-column tiles must pass Collision.EmptyTile.
            if (!forced)
            {
                for (int j = num3; j < num3 + 5; j++)
                {
                    if (!Collision.EmptyTile(num, j, true))
                    {
                        return false;
                    }
                }
            }

            for (int k = num4; k < num4 + 4; k++)
            {
                for (int l = num3; l < num3 + 5; l++)
                {
                    if (k == num)
                    {
                        if (Main.tile[k, l] == null)
                        {
                            Main.tile[k, l] = new Tile();
                        }

                        // Hinge tiles become type 471 with a random frameX of 0, 18 or 36. frameY
                        // is kept, so the style and row stay readable for OpenLargeDoor.
                        Main.tile[k, l].type = 471;
                        Main.tile[k, l].frameX = (short)(WorldGen.genRand.Next(3) * 18);
                    }
                    else
                    {
                        if (Main.tile[k, l] == null)
                        {
                            Main.tile[k, l] = new Tile();
                        }

                        // The other three columns are only deactivated; their type and frames stay
                        // in the tiles.
                        Main.tile[k, l].active(false);
                    }
                }
            }

            // Skips wire for the hinge column only, the tiles that stay active after closing.
            if (Main.netMode != 1 && Wiring.running)
            {
                Wiring.SkipWire(num, num3);
                Wiring.SkipWire(num, num3 + 1);
                Wiring.SkipWire(num, num3 + 2);
                Wiring.SkipWire(num, num3 + 3);
                Wiring.SkipWire(num, num3 + 4);
            }

            Main.PlaySound(9, x * 16, y * 16, 1);
            return true;
        }

        /// <summary>
        /// Door styles 0 to 4 each map to one item. Any other style drops nothing.
        /// </summary>
        public static void DropDoorItem(int x, int y, int doorStyle)
        {
            int num = 0;

            if (doorStyle == 0)
            {
                num = 4072;
            }
            else if (doorStyle == 1)
            {
                num = 4100;
            }
            else if (doorStyle == 2)
            {
                num = 4101;
            }
            else if (doorStyle == 3)
            {
                num = 4165;
            }
            else if (doorStyle == 4)
            {
                num = 4179;
            }

            if (num != 0)
            {
                Item.NewItem(x * 16, y * 16, 16, 16, num, 1, false, 0, false, false);
            }
        }

        /// <summary>
        /// spawnCount serves as a damage stage from 0 to 3, raised by increaseDamage. Stage 0 does
        /// nothing; stages 1 and 2 draw crack overlays on the area's tiles; stage 3 removes or
        /// disables them.
        /// </summary>
        public static void hurtBreakableArea(Area breakable)
		{
            int spawnCount = breakable.spawnCount;

            if (spawnCount == 0)
            {
                return;
            }

            // The draw offset is offScreenRange on both axes, or zero when drawing straight to the
            // screen.
            Vector2 vector = new Vector2((float)Main.offScreenRange, (float)Main.offScreenRange);

            if (Main.drawToScreen)
            {
                vector = Vector2.Zero;
            }

            int num = 0;

            for (int i = breakable.min.x; i <= breakable.max.x; i++)
            {
                for (int j = breakable.min.y; j <= breakable.max.y; j++)
                {
                    if (Main.tile[i, j].type == breakable.tileType)
                    {
                        // At stage 3, destroyTiles decides between killing each matching tile and
                        // clearing its wall, or deactivating it and painting it with color 29.
                        if (spawnCount == 3)
                        {
                            if (breakable.destoryTiles)
                            {
                                WorldGen.KillTile(i, j, false, false, true);

                                if (Main.tile[i, j].wall > 0)
                                {
                                    Main.tile[i, j].wall = 0;
                                }
                            }
                            else
                            {
                                Wiring.DeActive(i, j);
                                WorldGen.paintTile(i, j, 29, false);
                            }
                        }
                        else
                        {
                            // Cracks are drawn only on full blocks, skipping slopes and half
                            // bricks. The Draw call needs a sprite batch already begun by the
                            // calling draw code.
                            if (Main.tile[i, j].slope() == 0 && !Main.tile[i, j].halfBrick())
                            {
                                // The crack column is (i * j) % 6 and its row is the stage. For
                                // example, tile (10, 7) gives 70 % 6 = 4, so the source rectangle
                                // starts at (72, 18 * stage).
                                num = (i * j) % 6;
                                Rectangle rectangle = new Rectangle(num * 18, 18 * spawnCount, 16, 16);
                                Main.spriteBatch.Draw(Main.tileCrackTexture, new Vector2((float)(i * 16 - (int)Main.screenPosition.X), (float)(j * 16 - (int)Main.screenPosition.Y)) + vector, rectangle, Lighting.GetColor(i, j), 0f, default(Vector2), 1f, SpriteEffects.None, 0f);
                            }
                        }
                    }
                }
            }

            // After destruction, the current map's handler runs. This happens only for
            // TutorialIsland or OdinsFjord; other maps get none.
            if (spawnCount == 3)
            {
                if (Main.currentMap == Main.TutorialIsland)
                {
                    TutorialIsland.handleBreakableArea(breakable);
                }
                else if (Main.currentMap == Main.OdinsFjord)
                {
                    OdinsFjord.handleBreakableArea(breakable);
                }

                // Resetting to 0 makes later calls return at once.
                breakable.spawnCount = 0;
            }
		}

		/// <summary>
		/// Works like hurtBreakableArea, but for tile type 385 only. At stage 3 it always kills the
		/// tiles, then adds dust and an observer spawn.
		/// </summary>
		public static void hurtCrystal(Area crystal)
		{
			int spawnCount = crystal.spawnCount;

			if (spawnCount == 0)
			{
				return;
			}

			Vector2 vector = new Vector2((float)Main.offScreenRange, (float)Main.offScreenRange);

			if (Main.drawToScreen)
			{
				vector = Vector2.Zero;
			}

			int num = 0;

			for (int i = crystal.min.x; i <= crystal.max.x; i++)
			{
				for (int j = crystal.min.y; j <= crystal.max.y; j++)
				{
					if (Main.tile[i, j].type == 385)
					{
						if (spawnCount == 3)
						{
							WorldGen.KillTile(i, j, false, false, true);

							if (Main.tile[i, j].wall > 0)
							{
								Main.tile[i, j].wall = 0;
							}
						}
						else
						{
							if (Main.tile[i, j].slope() == 0 && !Main.tile[i, j].halfBrick())
							{
								num = (i * j) % 6;
								Rectangle rectangle = new Rectangle(num * 18, 18 * spawnCount, 16, 16);
								Main.spriteBatch.Draw(Main.tileCrackTexture, new Vector2((float)(i * 16 - (int)Main.screenPosition.X), (float)(j * 16 - (int)Main.screenPosition.Y)) + vector, rectangle, Lighting.GetColor(i, j), 0f, default(Vector2), 1f, SpriteEffects.None, 0f);
							}
						}
					}
				}
			}

			if (spawnCount == 3)
			{
				// right and left choose where the effect goes. right sends dust diagonally up from
				// max.x and spawns the observer 8 tiles right of and above min. left mirrors this.
				// Otherwise dust rises from the centre column.
				if (crystal.right)
				{
					for (int k = 0; k < 8; k++)
					{
						// Next(68, 71) gives a dust type from 68 to 70.
						int num2 = Main.rand.Next(68, 71);
						Dust.NewDust(new Vector2((float)((crystal.max.x + k) * 16), (float)((crystal.min.y - k) * 16)), 16, 16, num2, 0f, 0f, 0, default(Color), 1f);
					}

					STWNPC.SpawnObserver(crystal.min.x + 8, crystal.min.y - 8);
				}
				else if (crystal.left)
				{
					for (int l = 0; l < 8; l++)
					{
						int num2 = Main.rand.Next(68, 71);
						Dust.NewDust(new Vector2((float)((crystal.min.x - l) * 16), (float)((crystal.min.y - l) * 16)), 16, 16, num2, 0f, 0f, 0, default(Color), 1f);
					}

					STWNPC.SpawnObserver(crystal.min.x - 8, crystal.min.y - 8);
				}
				else
				{
					int num3 = (crystal.max.x + crystal.min.x) / 2;

					for (int m = 0; m < 8; m++)
					{
						int num2 = Main.rand.Next(68, 71);
						Dust.NewDust(new Vector2((float)(num3 * 16), (float)((crystal.min.y - m) * 16)), 16, 16, num2, 0f, 0f, 0, default(Color), 1f);
					}

					STWNPC.SpawnObserver(num3, crystal.min.y - 8);
				}

				// Background tiles listed in TutorialIsland.backgroundCorruptionCrystal are
				// replaced with empty Tiles, but only those still of type 385.
				foreach (KeyValuePair<Point, Tile> keyValuePair in TutorialIsland.backgroundCorruptionCrystal)
				{
					if (Main.tile[keyValuePair.Key.X, keyValuePair.Key.Y].type == 385)
					{
						Main.tile[keyValuePair.Key.X, keyValuePair.Key.Y] = new Tile();
					}
				}

				crystal.spawnCount = 0;
			}
		}

		/// <summary>
		/// Raises the stage by one, capped at 3. For example, 2 becomes 3, so the next hurt call
		/// destroys the area. On TutorialIsland nothing rises until the TutorialTroubles status
		/// reaches 23.
		/// </summary>
		public static void increaseDamage(Area breakable)
		{
            if (Main.currentMap == Main.TutorialIsland && Main.player[Main.myPlayer].questStatusMap[ALREDORQuestID.TutorialTroubles] < 23)
            {
                return;
            }

			if (breakable.spawnCount < 3)
			{
				breakable.spawnCount++;
			}
		}

		/// <summary>
		/// Removes the area from TutorialIsland.crystalAreas when the current map ID matches. It
		/// returns List.Remove's result, and false for any other map.
		/// </summary>
		private static bool RemoveCrystalArea(Area crystal)
		{
			bool result;

			if (Main.currentMap.MAP_ID == 270290441)
			{
				result = TutorialIsland.crystalAreas.Remove(crystal);
			}
			else
			{
				result = false;
			}

			return result;
		}

         /// <summary>
         /// On Sivania and TutorialIsland, night is turned straight into the start of day. It
         /// returns true only when it made that change; during the day, or on other maps, it
         /// returns false.
         /// </summary>
         public static bool ControlTime()
        {
            bool controlled;
            
            if (Main.currentMap == Main.Sivania && Main.dayTime == false)
            {
                Main.dayTime = true;
                Main.time = 0;
                controlled = true;
            }
            else if (Main.currentMap == Main.TutorialIsland && Main.dayTime == false)
            {
                Main.dayTime = true;
                Main.time = 0;
                controlled = true;
            }            
            else
            {
                controlled = false;
            }

            return controlled;
        }

		/// <summary>
		/// Returns true for TutorialIsland on every call. Other maps return false with the weather
		/// untouched.
		/// </summary>
		public static bool ControlWeather()
		{
			bool controlled;

			if (Main.currentMap == Main.TutorialIsland)
			{
				// Rain is started only when it is not already raining, with rainTime 6000 and a
				// maxRaining just under 0.2.
				if (!Main.raining)
				{
					Main.raining = true;
					Main.rainTime = 6000;
					Main.maxRaining = 0.19999999f;
				}

                if (Main.player[Main.myPlayer].zoneTutorialMountain)
                {
                    // On the mountain, intensity is 20 plus 20 per crystal damage stage, so 20 to
                    // 80. For example, stage 2 gives 60, setting maxRaining and windSpeedSet to
                    // 0.6. crystalAreas must hold at least one area.
                    int intensity = 20 + TutorialIsland.crystalAreas[0].spawnCount * 20;

                    // While NPC type 572 is present, intensity is fixed at 80.
                    if (NPC.AnyNPCs(572))
                    {
                        intensity = 80;
                    }

                    Main.maxRaining = intensity * 0.01f;
				    Main.windSpeedSet = intensity * 0.01f;
                }

				controlled = true;
			}
			else
			{
				controlled = false;
			}

			return controlled;
		}

		/// <summary>
		/// Returns the NPC type that RespawnInstancePortalsTEMP hands to GetGoblinPortal.
		/// TutorialIsland and unlisted worlds give 0.
		/// </summary>
		public static int GetGoblinType()
		{
			int goblinNpcID;
			
            if (Main.worldID == 1180627441)
			{
                goblinNpcID = 575;
			}
			else if (Main.worldID == 1307983451)
			{
				goblinNpcID = 579;
			}
			else if (Main.worldID == 1250247972)
			{
				goblinNpcID = 575;
			}
			else if (Main.worldID == 97299846)
			{
				goblinNpcID = 581;
			}
            else if (Main.worldID == 270290441)
			{
				goblinNpcID = 0;
			}
			else
			{
				goblinNpcID = 0;
			}

			return goblinNpcID;
		}

        public static bool AllowMountOverrides()
        {
            bool allowOverride;

            // Overrides are allowed outside adventureMod and on instance maps.
            if (!(Main.adventureMod && !Main.currentMap.isInstance))
            {
                allowOverride = true;
            }
            else if (Main.player[Main.myPlayer].mount.Active && Main.player[Main.myPlayer].mount.Cart)
            {
                // On other adventure maps, only a player riding an active cart mount may override.
                allowOverride = true;
            }
            else
            {
                allowOverride = false;
            }

            return allowOverride;
        }

		/// <summary>
		/// Compared with the constructor's instance IDs, and with Main.worldID through Main.Sivania
		/// in the mushroom methods.
		/// </summary>
		public int MAP_ID;

		public string MAP_NAME;

		public string areaName;

		/// <summary>
		/// Set by loadWorld after the map's Load runs, so Load is not repeated.
		/// </summary>
		public bool mapLoaded = false;

		/// <summary>
		/// Set by AddChest on the first successful chest. respawnChests calls placeChests while it
		/// is false.
		/// </summary>
		public bool chestsLoaded = false;

		/// <summary>
		/// Set for IDs -1 and 1. It decides whether TransferWorld records previousMapId and whether
		/// AllowMountOverrides allows overrides.
		/// </summary>
		public bool isInstance = false;

        public bool isPoW = false;

		public bool hardMode = false;

		public bool crimson = false;

		/// <summary>
		/// Read by both checkZoneAreas overloads.
		/// </summary>
		public List<Area> zoneAreas;

		public List<Tuple<Area, List<int>>> potLocations;

		public List<Tuple<NPC, Location>> npcLocations;

		public List<Tuple<Area, List<int>>> npcAreas;

		public List<Tuple<Area, Point>> npcSpawnTriggers;

		public List<Tuple<Area, List<int>>> fishLocations;

		/// <summary>
		/// Each ore area carries the tile types checkOreAreas picks from at random.
		/// </summary>
		public List<Tuple<Area, List<ushort>>> oreLocations;

		public List<Tuple<Area, int>> plantLocations;

		public List<Tuple<Area, Point>> wireTriggers;

		public List<Area> areaTriggers;

		public List<Tuple<Area, Point>> teleportLocations;

        /// <summary>
        /// A null map in an exit makes TransferWorld open the travel UI.
        /// </summary>
        public List<Tuple<Area, ALREDORMap>> worldExits;

        /// <summary>
        /// Entries can be removed while iterating in CheckInstancePortals, because that loop walks
        /// a copy.
        /// </summary>
        public List<Tuple<Area, WorldType>> instancePortals;

		public int mapMinX = 0;

		public int mapMaxX = 0;

		public int mapMinY = 0;

		public int mapMaxY = 0;

		public int surface;

		public int underground;

		public int cavern;

		public int mapTimeMax = 30;

		/// <summary>
		/// 1 by default and 2 for the instance maps.
		/// </summary>
		public int spawnRate = 1;

        /// <summary>
        /// Maps a tile type (ushort key) to an item type (short value) over 27 pairs. A duplicate
        /// key in this initializer would throw when the class is first initialized, so each key
        /// must stay unique.
        /// </summary>
        public static Dictionary<ushort, short> tileToItemMap = new Dictionary<ushort, short>()
        {
            { 80, 276 },
            { 7, 12 },
            { 166, 699 },
            { 6, 11 },
            { 167, 700 },
            { 9, 14 },
            { 168, 701 },
            { 8, 13 },
            { 169, 702 },
            { 22, 56 },
            { 204, 880 },
            { 37, 116 },
            { 56, 173 },
            { 58, 174 },
            { 107, 364 },
            { 221, 1104 },
            { 108, 365 },
            { 222, 1105 },
            { 111, 366 },
            { 223, 1106 },
            { 211, 947 },
            { 63, 177 },
            { 64, 178 },
            { 65, 179 },
            { 66, 180 },
            { 67, 181 },
            { 68, 182 }
        };
    }
}
