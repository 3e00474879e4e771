using System;
using IxbeLia.Core;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Picks which network protocol this client speaks, so 1.4.6.2, 1.4.5.8 and 1.4.5.6 servers
    /// can be joined from the same game.
    /// </summary>
    public static class NetworkVersion
    {
        public enum Protocol
        {
            V1461,
            V1458,
            V1456
        }

        static readonly string[] Names = { "1.4.6.2", "1.4.5.8", "1.4.5.6" };
        static readonly int[] Releases = { 329, 326, 319 };

        public static Protocol Current;

        public static string Name { get { return NameOf(Current); } }
        public static int Release { get { return ReleaseOf(Current); } }
        public static bool IsLatest { get { return Current == Protocol.V1461; } }
        public static bool CanChange { get { return Main.netMode == 0; } }

        public static string NameOf(Protocol protocol) { return Names[(int)protocol]; }
        public static int ReleaseOf(Protocol protocol) { return Releases[(int)protocol]; }

        public static Protocol Parse(string name)
        {
            int index = Array.IndexOf(Names, name);
            return index < 0 ? Protocol.V1461 : (Protocol)index;
        }

        public static void Cycle()
        {
            if (!CanChange) return;
            Current = (Protocol)(((int)Current + 1) % Names.Length);
            SoundEngine.PlaySound(SoundID.MenuTick);
            ClientSettings.Save();
        }

        /// <summary>
        /// Whether a packet may be sent under the chosen protocol; the older protocols leave out
        /// what they can't carry.
        /// </summary>
        public static bool AllowSend(int msgType, int number, float number2, float number3, float number4)
        {
            return Compat1458.AllowSend(msgType, number) && Compat1456.AllowSend(msgType, number, number2, number3, number4);
        }

        public static string Tooltip
        {
            get
            {
                switch (Current)
                {
                    case Protocol.V1458:
                        return "Network version used to join servers: 1.4.5.8 (older servers).\n" +
                            "Packets that changed in 1.4.6 are translated; crossplay is off.\n" +
                            "Click (or [F5]) for 1.4.5.6 servers.";
                    case Protocol.V1456:
                        return "Network version used to join servers: 1.4.5.6 (older servers).\n" +
                            "Packets that changed in 1.4.5.7 and 1.4.6 are translated; content added after 1.4.5.6 is not sent.\n" +
                            "Click (or [F5]) to go back to 1.4.6.2.";
                    default:
                        return "Network version used to join servers: 1.4.6.2 (current).\n" +
                            "Click (or [F5]) for 1.4.5.8 servers.";
                }
            }
        }
    }
}
