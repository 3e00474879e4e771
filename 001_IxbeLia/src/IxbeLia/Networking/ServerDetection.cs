using System;
using IxbeLia.Core;
using Terraria;

namespace IxbeLia.Networking
{
    /// <summary>
    /// What the server is and does to you: whether it runs TShock (told by a test packet on join: a map
    /// request, which TShock leaves unanswered once you are in, and by its "disabled" notices), whether
    /// TShock has disabled you just now, and, when asked, a chat line whenever the server changes your
    /// own player.
    /// </summary>
    public static class ServerDetection
    {
        [Setting("NotifyServerModifiedPlayer")]
        public static bool NotifyServerModifiedPlayer;

        [Setting("NotifyPacket4")]
        public static bool NotifyPacket4;

        /// <summary>The test packet on join.</summary>
        [Setting("TShockProbe")]
        public static bool Probe = true;

        public static bool OnTshockServer { get; private set; }

        /// <summary>Frames left of TShock's last "disabled": while it lasts the server ignores what you do.</summary>
        public static int TShockDisableTime;

        public static bool DidTShockDisableYou => TShockDisableTime > 0;

        private const int ProbeAfterTicks = 120;
        private const int ProbeWaitTicks = 300;
        private const int DisableTicks = 600;

        private static int _inWorldTicks;
        private static int _probeWait;
        private static bool _probeAnswered;
        private static readonly DateTime[] _notified = new DateTime[256];

        public static void OnConnectionStarting()
        {
            OnTshockServer = false;
            TShockDisableTime = 0;
            _inWorldTicks = 0;
            _probeWait = 0;
            _probeAnswered = false;
        }

        /// <summary>A packet from the server (<paramref name="start"/> is its type byte).</summary>
        public static void OnPacket(byte type, byte[] buffer, int start, int length)
        {
            int player = length > 1 ? buffer[start + 1] : -1;
            switch (type)
            {
            case 10:
                _probeAnswered = true;
                break;
            case 82:
                // A chat line of the server's own (module 1, author 255) saying you are disabled.
                if (length > 4 && buffer[start + 1] == 1 && buffer[start + 2] == 0 && buffer[start + 3] == 255
                    && System.Text.Encoding.UTF8.GetString(buffer, start + 4, length - 4).IndexOf("disabled", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Detected();
                    TShockDisableTime = DisableTicks;
                }
                break;
            case 5:
            case 16:
            case 42:
            case 50:
                if (NotifyServerModifiedPlayer && !Main.gameMenu && player == Main.myPlayer && DateTime.UtcNow - _notified[type] > TimeSpan.FromSeconds(5))
                {
                    _notified[type] = DateTime.UtcNow;
                    ClientChat.Notice("The server changed your " + (type == 5 ? "items" : type == 16 ? "life" : type == 42 ? "mana" : "buffs") + ".");
                }
                break;
            }
        }

        /// <summary>Every update: the disable runs out, and the test packet goes out once in a world.</summary>
        public static void Update()
        {
            if (TShockDisableTime > 0)
                TShockDisableTime--;
            if (Main.netMode != 1 || Main.gameMenu || !Probe || PeekJoin.Active)
                return;
            _inWorldTicks++;
            if (_inWorldTicks == ProbeAfterTicks)
            {
                _probeAnswered = false;
                _probeWait = ProbeWaitTicks;
                NetMessage.SendData(8, number: Main.spawnTileX, number2: Main.spawnTileY);
            }
            else if (_probeWait > 0 && --_probeWait == 0 && !_probeAnswered)
                Detected();
        }

        /// <summary>The server runs TShock: its mode is told on a card, once per server while it stays the same.</summary>
        private static void Detected()
        {
            if (OnTshockServer)
                return;
            OnTshockServer = true;
            string mode = "This server runs TShock" + (Main.ServerSideCharacter ? ", with server-side characters (SSC)." : ".");
            if (ServerPopups.FirstModeCard(mode))
                ServerPopups.Show("TShock server", mode);
        }
    }
}
