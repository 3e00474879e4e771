using System;
using System.IO;
using IxbeLia.Core;
using Terraria;
using Terraria.Net.Sockets;

namespace IxbeLia.Networking
{
    /// <summary>
    /// "Peek" joins a server without spawning: the connection is made, but only the packets a server
    /// takes before a spawn go out. For more of the world than the server sends on its own,
    /// <see cref="PeekMap"/> asks for it.
    /// </summary>
    public static class PeekJoin
    {
        const byte SpawnPacket = 12;
        const int KeepAliveTicks = 1800;

        /// <summary>Client packets that were held back instead of sent.</summary>
        public static int DroppedPackets { get; private set; }
        public static bool Active => _peeking && Main.netMode == 1;
        public const string ButtonLabel = "Peek (join without spawning)";
        public const string OnlyWhilePeeking = "Only while peeking: join with the eye button in the server list.";

        static string _requestedServer; //"ip:port" of a peek join the next connection should be one of
        static bool _peeking;
        static int _keepAliveTimer;

        public static void Request(bool peek, string address, int port)
        {
            _requestedServer = peek ? ServerKey(address, port) : null;
        }

        public static void OnConnectionStarting()
        {
            _peeking = _requestedServer != null && _requestedServer == ServerKey(Main.getIP, Netplay.ListenPort);
            _requestedServer = null;
            DroppedPackets = 0;
            _keepAliveTimer = 0;
        }

        /// <summary>
        /// On a peek, only the world preparation is moved on after the local spawn.
        /// </summary>
        public static void AfterLocalSpawn()
        {
            if (!Active) return;
            Main.FixUIScale();
            Main.TrySetPreparationState(Main.WorldPreparationState.ProcessingData);
        }

        public static void OnEnterWorld()
        {
            if (!Active) return;
            ClientChat.Notice("Peeking: the server hasn't spawned you. Nobody sees you join and nothing you do is sent.");
            ClientChat.Notice("You get the map around the spawn, the NPCs and items as they were, and the chat that reaches unspawned players.");
            ClientChat.Notice("Commands: .peekmap [x y | all | stop]   .peekfollow   .peekwlddown   .revmap   .peektalk [name]");
        }

        public static bool BlockChat(string text)
        {
            if (!Active) return false;
            if (PeekTalk.Active && MultiClient.MultiClientManager.SayAsChatTarget(text)) return true;
            ClientChat.Error("Not sent, you are peeking (.peektalk sends it through a bot): " + text);
            return true;
        }

        /// <summary>
        /// While peeking, sends the local player's life and mana now and then as a keep-alive.
        /// </summary>
        public static void Update()
        {
            if (!Active) return;
            if (++_keepAliveTimer >= KeepAliveTicks)
            {
                _keepAliveTimer = 0;
                NetMessage.SendData(16, number: Main.myPlayer);
            }
        }

        /// <summary>
        /// Lets through only what a server takes before the 12 packet spawns a player; every other
        /// packet is taken out of the buffer and counted.
        /// </summary>
        public static bool FilterOutgoing(ISocket socket, ref byte[] data, ref int offset, ref int size)
        {
            if (!_peeking || socket != Netplay.Connection.Socket) return true;
            int end = offset + size;
            MemoryStream kept = null;
            int position = offset;
            while (position + 3 <= end)
            {
                int length = BitConverter.ToUInt16(data, position); //a packet's length covers its own two bytes
                if (length < 3 || position + length > end)
                    break; //not packets, leave the buffer alone
                if (ServerTakesBeforeSpawn(data[position + 2]))
                {
                    if (kept != null) kept.Write(data, position, length);
                }
                else
                {
                    if (kept == null)
                    {
                        kept = new MemoryStream(size);
                        kept.Write(data, offset, position - offset);
                    }
                    DroppedPackets++;
                }
                position += length;
            }
            if (kept == null) return true;
            kept.Write(data, position, end - position);
            data = kept.ToArray();
            offset = 0;
            size = data.Length;
            return size > 0;
        }

        /// <summary>
        /// What a server takes from a client that hasn't sent the spawn: the handshake and login
        /// packets below 12, and a fixed list of others.
        /// </summary>
        static bool ServerTakesBeforeSpawn(byte type)
        {
            if (type == SpawnPacket) return false;
            return type < 12 || type == 16 || type == 38 || type == 42 || type == 50
                || type == 68 || type == 93 || type == 147 || type == 161 || type == 164;
        }

        static string ServerKey(string address, int port)
        {
            return address + ":" + port;
        }
    }
}
