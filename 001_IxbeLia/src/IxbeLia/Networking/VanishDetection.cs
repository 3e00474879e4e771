using System;
using System.Collections.Generic;
using IxbeLia.Core;
using Terraria;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Tells you when players join (with "Notify When Players Connect"): a player's info arriving for a
    /// free slot is someone joining; a player the server calls gone who still moves is vanished. With
    /// <see cref="Detailed"/>, the join line also says what they synced and how long they took.
    /// </summary>
    public static class VanishDetection
    {
        [Setting("JoinDetails")]
        public static bool Detailed;

        private static readonly DateTime[] _joinStarted = new DateTime[256];
        private static readonly HashSet<string>[] _synced = new HashSet<string>[256];

        /// <summary>A packet from the server about a player, before the game reads it.</summary>
        public static void OnPacket(byte type, byte[] buffer, int start, int length)
        {
            if (!ServerDetection.NotifyPacket4 || Main.gameMenu || length < 2)
                return;
            int index = buffer[start + 1];
            if (index >= Main.maxPlayers || index == Main.myPlayer)
                return;
            Player player = Main.player[index];
            switch (type)
            {
            case 4:
                if (player.active || player.joining)
                    return;
                player.joining = true;
                _joinStarted[index] = DateTime.UtcNow;
                _synced[index] = new HashSet<string>();
                ClientChat.Notice(Name(buffer, start) + " is joining.");
                break;
            case 5:
            case 16:
            case 42:
            case 50:
                if (player.joining)
                    _synced[index]?.Add(type == 5 ? "items" : type == 16 ? "life" : type == 42 ? "mana" : "buffs");
                break;
            case 12:
                if (!player.joining)
                    return;
                player.joining = false;
                if (Detailed)
                    ClientChat.Notice(player.name + " joined in " + (DateTime.UtcNow - _joinStarted[index]).TotalSeconds.ToString("0.0") + " s"
                        + (_synced[index]?.Count > 0 ? ", syncing " + string.Join(", ", _synced[index]) : "") + ".");
                break;
            case 13:
                if (player.active || player.wasDetectedInVanish || string.IsNullOrEmpty(player.name))
                    return;
                player.wasDetectedInVanish = true;
                ClientChat.Notice(player.name + " is here but vanished: they still send data.");
                break;
            case 14:
                if (length > 2 && buffer[start + 2] != 0)
                    player.wasDetectedInVanish = false;
                break;
            }
        }

        /// <summary>The name in a player info packet (after the slot, skin and hair bytes).</summary>
        private static string Name(byte[] buffer, int start)
        {
            try
            {
                using (var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(buffer, start + 4, buffer.Length - start - 4)))
                    return reader.ReadString();
            }
            catch (Exception)
            {
                return "Someone";
            }
        }
    }
}
