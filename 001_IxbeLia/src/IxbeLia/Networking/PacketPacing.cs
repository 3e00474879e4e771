using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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

        private sealed class Held
        {
            public ISocket Socket;
            public byte[] Packet;
            public int Kind;
        }

        private static readonly Queue<Held> _held = new Queue<Held>();
        private static readonly int[] _sentInWindow = new int[4];
        private static readonly Stopwatch _window = Stopwatch.StartNew();
        [ThreadStatic] private static bool _releasing;

        /// <summary>The pace of each kind, in packets per window (a second, or half of one in Max Mode).</summary>
        private static int RateOf(int kind) => Math.Max(1, kind == 0 ? TilePacketRate : kind == 1 ? ErasePacketRate : kind == 2 ? LiquidPacketRate : PaintPacketRate);

        /// <summary>Which pace a packet goes at: 0 tiles and walls, 1 erasing, 2 liquid, 3 paint; -1 none.</summary>
        private static int KindOf(byte[] data, int position, int length)
        {
            switch (data[position + 2])
            {
            case 17:
                // The action byte: killing a tile or wall (0, 2, 4) erases; the rest places.
                int action = length > 3 ? data[position + 3] : 1;
                return action == 0 || action == 2 || action == 4 ? 1 : 0;
            case 48: return 2;
            case 63:
            case 64: return 3;
            default: return -1;
            }
        }

        /// <summary>
        /// Every send to the server: tile, erase, liquid and paint packets past their pace (or while the
        /// server is silent) wait in a queue, in order, and go out with <see cref="Update"/>. Others pass.
        /// </summary>
        public static void Pace(ISocket socket, ref byte[] data, ref int offset, ref int size)
        {
            if (_releasing || size < 3 || Main.netMode != 1)
                return;
            int end = offset + size, position = offset;
            MemoryStream kept = null;
            lock (_held)
            {
                NewWindow();
                while (position + 3 <= end)
                {
                    int length = BitConverter.ToUInt16(data, position);
                    if (length < 3 || position + length > end)
                        break;
                    int kind = KindOf(data, position, length);
                    bool hold = kind >= 0 && (_held.Count > 0 || ServerSilentGuard || _sentInWindow[kind] >= RateOf(kind));
                    if (hold)
                    {
                        if (kept == null)
                        {
                            kept = new MemoryStream(size);
                            kept.Write(data, offset, position - offset);
                        }
                        byte[] packet = new byte[length];
                        Buffer.BlockCopy(data, position, packet, 0, length);
                        _held.Enqueue(new Held { Socket = socket, Packet = packet, Kind = kind });
                    }
                    else
                    {
                        if (kind >= 0)
                            _sentInWindow[kind]++;
                        kept?.Write(data, position, length);
                    }
                    position += length;
                }
                QueuedPackets = _held.Count;
            }
            if (kept == null)
                return;
            kept.Write(data, position, end - position);
            data = kept.ToArray();
            offset = 0;
            size = data.Length;
        }

        private static void NewWindow()
        {
            if (_window.ElapsedMilliseconds < (TilePacketMaxMode ? 500 : 1000))
                return;
            _window.Restart();
            Array.Clear(_sentInWindow, 0, _sentInWindow.Length);
        }

        /// <summary>Every update: sends the waiting packets their pace allows, in order.</summary>
        public static void Update()
        {
            var due = new List<Held>();
            lock (_held)
            {
                if (Main.netMode != 1)
                    _held.Clear();
                NewWindow();
                while (_held.Count > 0 && !ServerSilentGuard && _sentInWindow[_held.Peek().Kind] < RateOf(_held.Peek().Kind))
                {
                    Held next = _held.Dequeue();
                    _sentInWindow[next.Kind]++;
                    due.Add(next);
                }
                QueuedPackets = _held.Count;
            }
            _releasing = true;
            try
            {
                foreach (Held held in due)
                    held.Socket.AsyncSend(held.Packet, 0, held.Packet.Length, state => { });
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
            finally
            {
                _releasing = false;
            }
        }
    }
}
