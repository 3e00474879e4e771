/*
 * Maps an entry of Main.sign to a fixed number by its tile coordinates on particular maps. Both
 * methods first read Main.currentMap.MAP_ID, then compare the sign's x and y against hard-coded
 * positions. Any other map or position returns -1. A few entries accept a five-tile span of x. The
 * two methods never give a number to the same sign, since their positions on the shared map do not
 * overlap.
 */
#region Using

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria.GameContent.UI.Elements;
using Terraria.Graphics;
using Terraria.ID;
using Terraria.UI;
using Terraria.STW.UI;

#endregion

namespace Terraria.STW
{
    public class STWSign : Sign
    {
        public STWSign()
        {
        }

        /// <summary>
        /// The index i must point to an existing entry of Main.sign, since its x and y are read
        /// directly. The first matching branch wins, but no two branches here share a position, so
        /// each sign gets at most one ID from 0 to 21.
        /// </summary>
        public static int isWorldSign(int i)
        {
            int worldSignID = -1;
            // Every world sign ID belongs to this single map. On any other map the method returns
            // -1 without looking at the sign.
            if (Main.currentMap.MAP_ID == 1180627441)
            {
                if (Main.sign[i].x == 7515 && Main.sign[i].y == 654)
                {
                    worldSignID = 0;
                }
                else if (Main.sign[i].x == 7512 && Main.sign[i].y == 654)
                {
                    worldSignID = 1;
                }
                else if (Main.sign[i].x == 7103 && Main.sign[i].y == 531)
                {
                    worldSignID = 2;
                }
                else if (Main.sign[i].x == 7100 && Main.sign[i].y == 531)
                {
                    worldSignID = 3;
                }
                else if (Main.sign[i].x == 6700 && Main.sign[i].y == 520)
                {
                    worldSignID = 4;
                }
                else if (Main.sign[i].x == 6697 && Main.sign[i].y == 520)
                {
                    worldSignID = 5;
                }
                else if (Main.sign[i].x == 6281 && Main.sign[i].y == 625)
                {
                    worldSignID = 6;
                }
                else if (Main.sign[i].x == 6230 && Main.sign[i].y == 627)
                {
                    worldSignID = 7;
                }
                else if (Main.sign[i].x == 6149 && Main.sign[i].y == 654)
                {
                    worldSignID = 8;
                }
                else if (Main.sign[i].x == 6121 && Main.sign[i].y == 665)
                {
                    worldSignID = 9;
                }
                else if (Main.sign[i].x == 6137 && Main.sign[i].y == 666)
                {
                    worldSignID = 10;
                }
                else if (Main.sign[i].x == 5647 && Main.sign[i].y == 591)
                {
                    worldSignID = 11;
                }
                else if (Main.sign[i].x == 5651 && Main.sign[i].y == 591)
                {
                    worldSignID = 12;
                }
                else if (Main.sign[i].x == 4345 && Main.sign[i].y == 612)
                {
                    worldSignID = 13;
                }
                else if (Main.sign[i].x == 4342 && Main.sign[i].y == 612)
                {
                    worldSignID = 14;
                }
                else if (Main.sign[i].x == 3734 && Main.sign[i].y == 607)
                {
                    worldSignID = 15;
                }
                else if (Main.sign[i].x == 3731 && Main.sign[i].y == 607)
                {
                    worldSignID = 16;
                }
                else if (Main.sign[i].x == 7118 && Main.sign[i].y == 769)
                {
                    worldSignID = 17;
                }
                else if (Main.sign[i].x == 7110 && Main.sign[i].y == 769)
                {
                    worldSignID = 18;
                }
                else if (Main.sign[i].x == 7048 && Main.sign[i].y == 1412)
                {
                    worldSignID = 19;
                }
                else if (Main.sign[i].x == 7050 && Main.sign[i].y == 1412)
                {
                    worldSignID = 20;
                }
                else if (Main.sign[i].x >= 2796 && Main.sign[i].x <= 2800 && Main.sign[i].y == 1096)
                {
                    worldSignID = 21;
                }
            }
            return worldSignID;
        }

        /// <summary>
        /// Quest sign numbers are not in coordinate order: the first map yields 2, 1, 3, 0, 4 and
        /// 9, and the second yields 5 to 8. Like isWorldSign, it returns -1 for unmatched signs or
        /// other maps.
        /// </summary>
        public static int isQuestSign(int i)
        {
            int questSignID = -1;
            if (Main.currentMap.MAP_ID == 1307983451)
            {
                if (Main.sign[i].x == 592 && Main.sign[i].y == 548)
                {
                    questSignID = 2;
                }
                else if (Main.sign[i].x == 633 && Main.sign[i].y == 605)
                {
                    questSignID = 1;
                }
                else if (Main.sign[i].x == 478 && Main.sign[i].y == 686)
                {
                    questSignID = 3;
                }
                else if (Main.sign[i].x == 478 && Main.sign[i].y == 955)
                {
                    questSignID = 0;
                }
                else if (Main.sign[i].x == 555 && Main.sign[i].y == 961)
                {
                    questSignID = 4;
                }
                else if (Main.sign[i].x == 288 && Main.sign[i].y == 954)
                {
                    questSignID = 9;
                }
            }
            else if (Main.currentMap.MAP_ID == 1180627441)
            {
                // Span entries cover five tiles of x. For example, a sign at x 2656, y 1164
                // returns 5.
                if (Main.sign[i].x >= 2654 && Main.sign[i].x <= 2658 && Main.sign[i].y == 1164)
                {
                    questSignID = 5;
                }
                else if (Main.sign[i].x >= 2708 && Main.sign[i].x <= 2712 && Main.sign[i].y == 1164)
                {
                    questSignID = 6;
                }
                else if (Main.sign[i].x == 2673 && Main.sign[i].y == 298)
                {
                    questSignID = 7;
                }
                else if (Main.sign[i].x >= 3051 && Main.sign[i].x <= 3055 && Main.sign[i].y == 1131)
                {
                    questSignID = 8;
                }
            }
            return questSignID;
        }
    }
}
