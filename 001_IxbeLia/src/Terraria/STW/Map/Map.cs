/*
 * Load is the one entry point for map setup and runs its steps in a fixed order. Traps, custom
 * tiles and chests are placed first. Then fishing areas, teleports, area triggers, ore areas and
 * enemy spawn areas are added.
 */
using Microsoft.Xna.Framework;
using Terraria.STW.UI;

namespace Terraria.STW.Map
{
    class Map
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

        }

        public static void placeChests()
        {

        }
    }
}
