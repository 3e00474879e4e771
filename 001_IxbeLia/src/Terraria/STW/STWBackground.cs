using Microsoft.Xna.Framework;

namespace Terraria.STW
{
    public static class STWBackground
    {
        /// <summary>
        /// Color is a struct, so changes to white and white2 reach the caller only through whites,
        /// while Main.bgColor is changed in place.
        /// </summary>
        public static void MainDrawAdjustBackgroundColor(Color white, Color white2, out Color[] whites)
        {
            //methinks all methods in main that have to do with the backgroundcolor should be here
            STWPlayer player = Main.player[Main.myPlayer];
            whites = new Color[2];
            if (player.zoneFerrousanguisFort)
            {
                // Fixed at full strength; a lower value would scale every reduction below down.
                float percentWorldHellish = 1f;
                int r = (int)Main.bgColor.R;
                int g = (int)Main.bgColor.G;
                int b = (int)Main.bgColor.B;
                // Each channel loses a scaled amount and is floored at 15; red's cut here is
                // scaled by the green channel. A bgColor of (255,255,255) becomes (185,145,105).
                int rCut = (int)(70f * percentWorldHellish * ((float)Main.bgColor.G / 255f));
                int gCut = (int)(110f * percentWorldHellish * ((float)Main.bgColor.G / 255f));
                int bCut = (int)(150f * percentWorldHellish * ((float)Main.bgColor.B / 255f));
                r -= rCut;
                // The floor of 15 keeps each value in byte range, and values only fall, so the
                // byte casts below cannot wrap.
                if (r < 15)
                {
                    r = 15;
                }
                g -= gCut;
                if (g < 15)
                {
                    g = 15;
                }
                b -= bCut;
                if (b < 15)
                {
                    b = 15;
                }
                Main.bgColor.R = (byte)r;
                Main.bgColor.G = (byte)g;
                Main.bgColor.B = (byte)b;
                // white's red is only floored, never reduced: (255,255,255) becomes (255,165,145).
                gCut = (int)(90f * percentWorldHellish * ((float)white.G / 255f));
                bCut = (int)(110f * percentWorldHellish * ((float)white.B / 255f));
                r = (int)white.R;
                g = (int)white.G;
                b = (int)white.B;
                g -= gCut;
                b -= bCut;
                if (r < 15)
                {
                    r = 15;
                }
                if (g < 15)
                {
                    g = 15;
                }
                if (b < 15)
                {
                    b = 15;
                }
                white.R = (byte)r;
                white.G = (byte)g;
                white.B = (byte)b;
                // white2 of (255,255,255) becomes (155,135,75).
                rCut = (int)(100f * percentWorldHellish * ((float)white2.R / 255f));
                gCut = (int)(120f * percentWorldHellish * ((float)white2.G / 255f));
                bCut = (int)(180f * percentWorldHellish * ((float)white2.B / 255f));
                r = (int)white2.R;
                g = (int)white2.G;
                b = (int)white2.B;
                r -= rCut;
                g -= gCut;
                b -= bCut;
                if (r < 15)
                {
                    r = 15;
                }
                if (g < 15)
                {
                    g = 15;
                }
                if (b < 15)
                {
                    b = 15;
                }
                white2.R = (byte)r;
                white2.G = (byte)g;
                white2.B = (byte)b;
            }

            whites[0] = white;
            whites[1] = white2;
        }

        //this method should hold all the random bullshit random ifs that for random regions that are otherwise troubling to me D:
        //returns background ID of the specific region the player is in of a given map, returns -1 if none found   
        //used in Main.Draw
        public static int STWChangeBackground()
        {
            //default value
            int ID = -1;

            // -1 tells the caller that no override applies. Among the zones the first match wins,
            // so zone checks stay ahead of the house-instance and the whole-world Odin's Fjord
            // fallbacks.
            if (!Main.adventureMod)
                return ID;

            // Runs on every call outside instances and before the zone checks, so ocean bounds are
            // reset even when the result stays -1.
            if (!Main.currentMap.isInstance)          
                SetOceanBounds();

            // Upper desert
            if (Main.player[Main.myPlayer].zoneDesertOutpost)
                ID = 2;
            // Underground Lower Desert
            else if (Main.player[Main.myPlayer].zoneFossilCave)
                ID = 2;
            // Great Forest Wasteland
            else if (Main.player[Main.myPlayer].zoneDeadGreatForest)
                ID = 1;
            // Ferrousanguis Fort
            else if (Main.player[Main.myPlayer].zoneFerrousanguisFort)
                ID = 5;
            // Tutorial Tunnel
            else if (Main.player[Main.myPlayer].zoneTutorialTunnel)
                ID = 3;
            // Hub 
            else if (Main.player[Main.myPlayer].zoneTutorialFakeBeach)
                ID = 4;
            // House instance - taken from house json entry
            else if (Main.currentMap.MAP_ID == WorldID.HOUSE_INSTANCE)
                ID = Main.player[Main.myPlayer].HouseBackground;
            // Odin's Fjord
            else if (Main.worldID == WorldID.ODINS_FJORD)
                ID = 7;

            return ID;
        }

        //taken from WorldGen.worldGen() - will change ocean bounds based on our world ID
        public static void SetOceanBounds()
        {
            // Both sides are reset to 380-tile margins first, so an override from another world
            // never carries over. Sivania then moves its right ocean to tile 895 and Tutorial
            // Island its left ocean to tile 2000.
            Main.rightOcean = Main.maxTilesX - 380;
            Main.leftOcean = 380;
            if (Main.worldID == Main.Sivania.MAP_ID)
                Main.rightOcean = 895;
            if (Main.worldID == Main.TutorialIsland.MAP_ID)
                Main.leftOcean = 2000;
        }
    }
}
