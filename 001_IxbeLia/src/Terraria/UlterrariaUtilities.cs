/*
 * Sets up extra game tables, builds the mod's storage path, and handles boss bags: DropBossBags
 * maps an NPC type to a bag item type, and OpenBossBags fills that bag with random items for a
 * player. NPC frame counts from index 540 up exist only after InitializeExtras runs.
 */
using System;

namespace Terraria
{
    partial class UlterrariaUtilities
    {
        public static void InitializeExtras()
        {
            // Array.Resize keeps the existing entries, and the new length of 553 leaves indices
            // 540 to 552 for the copy below, so an NPCFrameCount with more than 13 entries would
            // throw IndexOutOfRangeException.
            Array.Resize(ref Main.npcFrameCount, 553);

            int count = 0;

            foreach (int i in NPCFrameCount)
            {
                // Entry k goes to slot 540 + k; for example, entry 2 lands at 542.
                Main.npcFrameCount[540 + count] = NPCFrameCount[count];
                count++;
            }

            Item.staff[3632] = true;
            Item.staff[3637] = true;
            Item.staff[3646] = true;
            Item.staff[3650] = true;
            Item.staff[3667] = true;

            Item.staff[3728] = true;
            Item.staff[3729] = true;
            Item.staff[3730] = true;

            Main.projFrames[666] = 4;
            Main.projFrames[667] = 4;
            Main.projFrames[668] = 4;
            Main.projFrames[669] = 4;
            Main.projFrames[670] = 4;
            Main.projFrames[671] = 4;
            Main.projFrames[672] = 4;
            Main.projFrames[673] = 4;
            Main.projFrames[694] = 6;
            Main.projFrames[696] = 4;
            Main.projFrames[700] = 4;
            Main.projFrames[701] = 4;
            Main.projFrames[702] = 4;
            Main.projFrames[703] = 2;
            Main.projFrames[704] = 5;
            Main.projFrames[705] = 4;
            Main.projFrames[706] = 4;
        }

        public static string GetStoragePath()
        {
            // Joins the Personal folder, "My Games" and the mod folder name with the platform's
            // separator; the folder is not created here.
            var world = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar +
                        "My Games" + System.IO.Path.DirectorySeparatorChar + "Ulterraria - A Terraria Mod";

            return world;
        }

        public static int DropBossBags(int type)
        {
            int bag;

            // Every other NPC type returns 0.
            if (type == 541)
                bag = 3617;
            else if (type == 543)
                bag = 3758;
            else bag = 0;

            return bag;
        }

        public static void OpenBossBags(Player p, int type)
        {
            int stack;

            if (type == 3617)
            {
                // The upper bound is exclusive, so the stack is 3 to 6; Next(6) == 0 is a 1-in-6
                // roll, and Next(2) == 0 is a half chance.
                stack = Main.rand.Next(3, 7);
                p.QuickSpawnItem(58, stack);
                if (Main.rand.Next(6) == 0) { p.QuickSpawnItem(3715, 1); }
                if (Main.rand.Next(2) == 0) { p.QuickSpawnItem(3753, 1); }
                p.QuickSpawnItem(3618, 1);
            }
            if (type == 3758)
            {
                p.TryGettingDevArmor();
                stack = Main.rand.Next(3, 7);
                p.QuickSpawnItem(58, stack);
                if (Main.rand.Next(6) == 0) { p.QuickSpawnItem(3716, 1); }
                if (Main.rand.Next(2) == 0) { p.QuickSpawnItem(3754, 1); }
                p.QuickSpawnItem(3665, 1);
                // Item 3754 is rolled twice, so zero, one or two may drop.
                if (Main.rand.Next(2) == 0) { p.QuickSpawnItem(3754, 1); }
                // This gives 25 to 40 of item 3720 and 15 to 30 of item 1225.
                p.QuickSpawnItem(3720, Main.rand.Next(25, 41));
                p.QuickSpawnItem(1225, Main.rand.Next(15, 31));
            }
        }
    }
}
