using System;
using System.IO;
using System.Text;
using IxbeLia.Building;
using IxbeLia.Core;
using IxbeLia.Items;
using IxbeLia.MultiClient;
using IxbeLia.Net.Pipe;
using IxbeLia.Rendering;
using Terraria;
using Terraria.DataStructures;
using Terraria.GameContent.Drawing;
using Terraria.ID;
using Terraria.Net.Sockets;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Where the game's connection meets the client (see the hooks in Terraria/Netplay.Hooks.cs and
    /// beside it): a new connection resets every part that keeps state per connection; each packet
    /// from the server passes the pipe, possession's journal, the server checks, the character keeper
    /// and anti-lag; each send passes peek join, multi paste's routing and the packet pacing.
    /// </summary>
    public static class NetHooks
    {
        /// <summary>A new connection is about to be made.</summary>
        public static void ConnectionStarting()
        {
            PipeNet.OnConnectionStarting();
            PeekJoin.OnConnectionStarting();
            PeekMap.OnConnectionStarting();
            PeekTalk.OnConnectionStarting();
            SscSync.OnConnectionStarting();
            ServerDetection.OnConnectionStarting();
            ServerPopups.Clear();
            Possession.OnConnectionStarting();
        }

        /// <summary>A packet from the server, before the game reads it (<paramref name="start"/> is its
        /// type byte); true when the client took it and the game should not read it.</summary>
        public static bool Incoming(byte type, byte[] buffer, int start, int length)
        {
            Possession.OnGamePacket(type, buffer, start, length);
            ServerDetection.OnPacket(type, buffer, start, length);
            VanishDetection.OnPacket(type, buffer, start, length);
            int player = length > 1 ? buffer[start + 1] : -1;
            switch (type)
            {
            case PipeNet.PacketType:
                PipeNet.Receive(buffer, start + 1, length - 1);
                return true;
            case 2:
                return Possession.InterceptKick(ReadString(buffer, start + 1, length - 1));
            case 5:
                if (length >= 4) Menu.StorageSync.OnSlot(player, BitConverter.ToInt16(buffer, start + 2));
                if (player == Main.myPlayer && length >= 4)
                {
                    SscSync.OnServerSetMySlot();
                    int slot = BitConverter.ToInt16(buffer, start + 2);
                    if (slot >= 0 && slot < PlayerItemSlotID.Count)
                        // After the game has put the server's item in the slot, which the keeper may then replace.
                        Main.QueueMainThreadAction(() => ItemKeeper.OnServerSlot(slot, new PlayerItemSlotID.SlotReference(Main.LocalPlayer, slot)));
                }
                return false;
            // Which client a player runs (the player list), once the game has read the packet into the player.
            case 36:
                if (player >= 0) Main.QueueMainThreadAction(() => Community.PlayerListPanel.OnZonePacket(player));
                return false;
            case 13:
                if (player >= 0) Main.QueueMainThreadAction(() => Community.PlayerListPanel.OnControlsPacket(player));
                return false;
            case 117:
                if (player >= 0) Main.QueueMainThreadAction(() => Community.PlayerListPanel.OnHurtPacket(player, Main.player[player].lastHurtReason, Main.player[player].lastHurtDamage));
                return false;
            case 27:
                // identity, position and velocity, owner, type
                if (length < 24)
                    return false;
                int identity = BitConverter.ToInt16(buffer, start + 1);
                int owner = buffer[start + 19];
                int projectile = BitConverter.ToInt16(buffer, start + 20);
                return AntiLag.ShouldBlockIncomingProjectile(new ProjectileKey(owner, identity), projectile);
            case 58:
                return player >= 0 && AntiLag.ShouldBlockIncomingSound(player);
            case 102:
                return player >= 0 && AntiLag.ShouldBlockIncomingNebula(player);
            case 82:
                // The particles module (9): its effect, where and how it moves (two vectors), a number
                // of its own, then who made it.
                if (length >= 25 && BitConverter.ToUInt16(buffer, start + 1) == 9)
                    return AntiLag.ShouldBlockIncomingParticle((ParticleOrchestraType)buffer[start + 3], buffer[start + 24]);
                return false;
            default:
                return false;
            }
        }

        /// <summary>A send on the game's connection; a size of 0 afterwards sends nothing.</summary>
        public static void Outgoing(ISocket socket, ref byte[] data, ref int offset, ref int size)
        {
            if (!PeekJoin.FilterOutgoing(socket, ref data, ref offset, ref size))
            {
                size = 0;
                return;
            }
            if (socket == Netplay.Connection.Socket && PasteJob.Route(data, offset, size))
            {
                size = 0;
                return;
            }
            PacketPacing.Pace(socket, ref data, ref offset, ref size);
        }

        private static string ReadString(byte[] buffer, int start, int length)
        {
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(buffer, start, length), Encoding.UTF8))
                    return reader.ReadString();
            }
            catch (EndOfStreamException)
            {
                return "";
            }
        }
    }
}
