/*
 * Spawns gore near a player who uses item 4082, only while falling (positive Y velocity).
 */
using Microsoft.Xna.Framework;

namespace Terraria.ALREDOR
{
    partial class ALREDORItem : Item
    {
        public static void particlesOnUse(ALREDORPlayer player, int itemID)
        {
            float dx = player.position.X;
            float dy = player.position.Y;

            switch (itemID)
            {
                case 4082:
                    if (player.velocity.Y > 0)
                    {
                        // Offset runs opposite horizontal motion, e.g. velocity.X 2 gives -10.6.
                        float cordX = player.velocity.X * 5.3f * -1;
                        float cordY = -16;
                        if (player.velocity.X == 0) { cordY -= 8; }
                        // One-in-ten chance per call; scale falls between 0.7 and 1.3.
                        if (Main.rand.Next(10) == 0) { Gore.NewGore(new Vector2(dx + cordX, dy + cordY), Utils.RandomVector2(Main.rand, -10, 10), 910, 0.7f + (Utils.NextFloat(Main.rand)) * 0.6f); }
                    }
                    break;
            }
        }
    }
}
