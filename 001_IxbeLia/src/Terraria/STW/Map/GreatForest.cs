/*
 * Sets up the Great Forest map on Main.GreatForest and spawns its Dryad. Load runs every setup
 * step once. Reload repeats only custom tile and trap placement. SpawnNPCs uses the points that
 * addNPCs collected.
 */
#region Using

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Terraria.STW;
using Terraria.ID;
using Terraria.STW.NPCs;
using Terraria.STW.Tiles;
using Terraria.STW.Walls;
using Terraria.STW.Tiles.Trap;
using Terraria.STW.Tiles.Decorations;
using Terraria.STW.Minions;
using Terraria.STW.Tiles.Plants;

#endregion

namespace Terraria.STW.Map
{
    public class GreatForest
    {
		public static void Load()
		{
			placeTraps();
			placeCustomTiles();
			placeChests();
			addFishingAreas();
			addTeleports();
			addAreaTriggers();
			addOreAreas();
			addEnemySpawnAreas();
			addZoneAreas();
			addNPCs();
		}
		
		public static void Reload()
		{
			placeCustomTiles();
			placeTraps();
		}
		
		/// <summary>
		/// Static and only ever appended to, so each Load (through addNPCs) adds another copy of
		/// the point. SpawnNPCs passes the whole list to STWNPC.SpawnTownNPC.
		/// </summary>
		public static List<Point> dryadSpawnLocations = new List<Point>();
		public static void addNPCs()
		{
			dryadSpawnLocations.Add(new Point(364,423));
		}
		
		public static void SpawnNPCs()
		{
			// Counts Dryads that are active town NPCs, so SpawnTownNPC is told how many are
			// already present.
			int numDryad = 0;
			for (int npcIndex = 0; npcIndex < Main.npc.Length; npcIndex++)
			{
				if (Main.npc[npcIndex].active && Main.npc[npcIndex].townNPC)
				{
					if (Main.npc[npcIndex].type == NPCID.Dryad)
						numDryad++;
				}
			}
			// A spawn is attempted only when WorldGen.spawnNPC is zero and the local player's
			// DryadsDistress status is anything but zero.
			if (WorldGen.spawnNPC == 0)
			{
				STWPlayer player = Main.player[Main.myPlayer];
				if (player.questStatusMap[Terraria.STWID.STWQuestID.DryadsDistress] != 0)
				{
					STWNPC.SpawnTownNPC(dryadSpawnLocations, NPCID.Dryad, numDryad);
				}
			}
		}
		
		
		public static void placeTraps()
		{
		}
		public static void placeCustomTiles()
		{
		}
		public static void addFishingAreas()
		{
		}
		public static void addAreaTriggers()
		{
		}
		public static void addEnemySpawnAreas()
		{
		}
		public static void addOreAreas()
		{
		}
		public static void addTeleports()
		{
			Main.GreatForest.AddWorldExit(76, 408, 79, 412, Main.Sivania, false, false, true, false, null);
		}
		public static void addZoneAreas() 
		{
			Main.GreatForest.addZoneArea(35, 256, 596, 425, STWZoneID.DeadGreatForest);
            // This rectangle lies inside the first one (x 306–427 within 35–596, y 388–425 within
            // 256–425), so its tiles belong to both zones.
            Main.GreatForest.addZoneArea(306, 388, 427, 425, STWZoneID.DeadGreatForestBattle);
		}
		public static void placeChests()
		{
		}
    }
}
