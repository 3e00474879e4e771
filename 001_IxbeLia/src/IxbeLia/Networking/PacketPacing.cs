using IxbeLia.Core;
using Terraria;
using Terraria.Net.Sockets;

namespace IxbeLia.Networking
{
    public static class PacketPacing
    {
        [Setting("Packets500msMode", Remembered = true)]
        public static bool TilePacketMaxMode;

        [Setting("TilePacketRate", Remembered = true)]
        public static int TilePacketRate = 75;
        
        [Setting("ErasePacketRate", Remembered = true, Min = 1, Max = 1000)]
        public static int ErasePacketRate = 75;
        
        [Setting("LiquidPacketRate", Remembered = true, Min = 1, Max = 1000)]
        public static int LiquidPacketRate = 20;
        
        [Setting("PaintPacketRate", Remembered = true, Min = 1, Max = 1000)]
        public static int PaintPacketRate = 50;

        public static bool HandlingPackets;
        public static int QueuedPackets;
        [Setting("BypassPacketProtections", Remembered = true)]
        public static bool BypassPacketProtections;
        public static bool ServerSilentGuard => !BypassPacketProtections && Netplay.Connection.TimeOutTimer > 60;

        internal static void TilePacketLimitCommand(CommandContext command)
        {
            if (command.Parts.Length > 1)
            {
                if (int.TryParse(command.Parts[1], out int rate))
                {
                    TilePacketRate = rate;
                    ClientChat.Info($"Tile & Wall Packet Rate set to {rate}");
                }
                else
                {
                    ClientChat.Error("Invalid packet rate.");
                }
            }
            else
            {
                ClientChat.Error("No packet rate specified.");
            }
        }
        
        internal static void ErasePacketLimitCommand(CommandContext command)
        {
            if (command.Parts.Length > 1)
            {
                if (int.TryParse(command.Parts[1], out int rate))
                {
                    ErasePacketRate = rate;
                    ClientChat.Info($"Erase Packet Rate set to {rate}");
                }
                else
                {
                    ClientChat.Error("Invalid packet rate.");
                }
            }
            else
            {
                ClientChat.Error("No packet rate specified.");
            }
        }
        
        internal static void LiquidPacketLimitCommand(CommandContext command)
        {
            if (command.Parts.Length > 1)
            {
                if (int.TryParse(command.Parts[1], out int rate))
                {
                    LiquidPacketRate = rate;
                    ClientChat.Info($"Liquid Packet Rate set to {rate}");
                }
                else
                {
                    ClientChat.Error("Invalid packet rate.");
                }
            }
            else
            {
                ClientChat.Error("No packet rate specified.");
            }
        }
        
        internal static void PaintPacketLimitCommand(CommandContext command)
        {
            if (command.Parts.Length > 1)
            {
                if (int.TryParse(command.Parts[1], out int rate))
                {
                    PaintPacketRate = rate;
                    ClientChat.Info($"Paint Packet Rate set to {rate}");
                }
                else
                {
                    ClientChat.Error("Invalid packet rate.");
                }
            }
            else
            {
                ClientChat.Error("No packet rate specified.");
            }
        }
    }
}
