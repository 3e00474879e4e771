/*
 * Maps numeric world IDs to display names and to the STWMap objects held on Main. Each known world
 * has an int ID constant paired with a world-file name string. Both lookups compare the given id
 * against the five world IDs in turn and return null for any other value.
 */
namespace Terraria.STW
{
    public class WorldID
    {
        public const int SIVANIA = 1180627441;
        public const string SIVANIA_NAME = @"\Sivania 1.7.wld";
        public const int ODINS_FJORD = 1307983451;
        public const string ODINS_FJORD_NAME = @"\Odin's Fjord 1.3.8.wld";
        public const int GREAT_FOREST = 1250247972;
        public const string GREAT_FOREST_NAME = @"\The_Great_Forest 1.0.4.wld";
        public const int FERROUSANGUIS = 97299846;
        public const string FERROUSANGUIS_NAME = @"\Ferrousanguis 1.0.11.wld";
        public const int TUTORIAL_ISLAND = 270290441;
        public const string TUTORIAL_ISLAND_NAME = @"\Shipwreck 1.0.10.wld";

        /// <summary>
        /// Compared against Main.currentMap.MAP_ID rather than Main.worldID, as in
        /// STWChangeBackground; neither lookup below knows it, so both return null for it.
        /// </summary>
        public const int HOUSE_INSTANCE = 1;

        public static string getWorldName(int id)
        {
            if (id == SIVANIA)
                return "Sivania";
            if (id == ODINS_FJORD)
                return "Odin's Fjord";
            if (id == GREAT_FOREST)
                return "The Great Forest";
            if (id == FERROUSANGUIS)
                return "Ferrousanguis";
            if (id == TUTORIAL_ISLAND)
                return "Tutorial Island";

            return null;
        }

        public static STWMap getSTWMap(int id)
        {
            if (id == SIVANIA)
                return Main.Sivania;
            if (id == ODINS_FJORD)
                return Main.OdinsFjord;
            if (id == GREAT_FOREST)
                return Main.GreatForest;
            if (id == FERROUSANGUIS)
                return Main.Ferrousanguis;
            if (id == TUTORIAL_ISLAND)
                return Main.TutorialIsland;

            return null;
        }
    }
}
