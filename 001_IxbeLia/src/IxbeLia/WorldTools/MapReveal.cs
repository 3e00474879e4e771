using System.Threading;
using IxbeLia.Core;
using Terraria;

namespace IxbeLia.WorldTools
{
    /// <summary>
    /// Loads the whole map from the server: each section the client hasn't got yet is asked for with the
    /// game's tile request (packet 8), a few at a time, until all are here or it is stopped.
    /// </summary>
    public static class MapReveal
    {
        public static volatile bool IsRevealing;

        /// <summary>Sections of the world the client hasn't received.</summary>
        public static int CountUnloadedSections() => Main.sectionManager == null ? 0 : MapTools.DetermineUnloadedSections;

        /// <summary>.revmap</summary>
        internal static void RevealMapCommand(CommandContext command) => RevealMapFromUI();

        /// <summary>Starts asking for the missing sections; a second call while it runs stops it.</summary>
        public static void RevealMapFromUI()
        {
            if (Main.gameMenu)
            {
                ClientChat.Error("Join a world first.");
                return;
            }
            if (IsRevealing)
            {
                MapTools.StopMapReveal = true;
                ClientChat.Info("Stopping the map reveal.");
                return;
            }
            int missing = CountUnloadedSections();
            if (Main.netMode != 1 || missing == 0)
            {
                ClientChat.Info("The whole map is already here.");
                return;
            }
            IsRevealing = true;
            MapTools.StopMapReveal = false;
            ClientChat.Info($"Revealing the map: {missing} sections to load...");
            new Thread(Reveal) { IsBackground = true, Name = "Map reveal" }.Start();
        }

        private static void Reveal()
        {
            try
            {
                for (int sx = 0; sx < Main.maxSectionsX; sx++)
                    for (int sy = 0; sy < Main.maxSectionsY; sy++)
                    {
                        if (MapTools.StopMapReveal || Main.gameMenu || Main.netMode != 1)
                            return;
                        if (Main.sectionManager.SectionLoaded(sx, sy))
                            continue;
                        NetMessage.SendData(8, -1, -1, null, sx * 200 + 100, sy * 150 + 75);
                        Thread.Sleep(150);
                    }
                Thread.Sleep(1000);
                int left = CountUnloadedSections();
                ClientChat.Info(left == 0 ? "The whole map is revealed." : $"The server left {left} sections unsent.");
            }
            finally
            {
                IsRevealing = false;
            }
        }
    }
}
