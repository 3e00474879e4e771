/*
 * Handles a wire signal on three tile types and returns true when it consumed it. Type 471 tries
 * to open a large door in direction -1, then 1. Type 472 closes a large door. Type 473 flips a
 * whole 3x3 block between two frame rows. Any other type returns false, and TripWire just forwards
 * to Wiring.TripWire.
 */
using Microsoft.Xna.Framework;

namespace Terraria.STW
{
    public static class STWWiring
    {
        public static void TripWire(int left, int top, int width, int height)
        {
            Wiring.TripWire(left, top, width, height);
        }

        public static bool HitWireSingle(int x, int y)
        {
            Tile tile = Main.tile[x, y];
            if (tile.type == 471)
            {
                if (STWMap.OpenLargeDoor(x, y, -1))
                {
                    return true;
                }
                else if (STWMap.OpenLargeDoor(x, y, 1))
                {
                    return true;
                }
            }
            else if (tile.type == 472)
            {
                if (STWMap.CloseLargeDoor(x, y, true))
                {
                    return true;
                }
            }
            else if (tile.type == 473)
            {
                // Each tile cell is 18 units and the block is 54 wide and tall, so modulo then
                // divide gives the cell index. For example, frameX 90 gives 36, which is offset 2.
                int offsetX = (int)((tile.frameX % 54) / 18);
                int offsetY = (int)((tile.frameY % 54) / 18);
                int originX = x - offsetX;
                int originY = y - offsetY;
                int frameShift = 54;
                // When the origin's frameY is 54 or more, the block is in its second row and is
                // shifted back up by 54.
                if (Main.tile[originX, originY].frameY >= 54)
                {
                    frameShift = -frameShift;
                }
                for (int i = originX; i < (originX + 3); i++)
                {
                    for (int j = originY; j < (originY + 3); j++)
                    {
                        // All nine tiles go through Wiring.SkipWire before their frameY changes.
                        Wiring.SkipWire(i, j);
                        Main.tile[i, j].frameY = (short)(Main.tile[i, j].frameY + frameShift);
                    }
                }
                return true;
            }
            return false;
        }
    }
}
