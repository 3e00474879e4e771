using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeLia.Core;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Net.Pipe
{
    /// <summary>
    /// The pipe: a byte channel between IxbeLia clients on one server, multiplexed by channel number
    /// (games 71, chat 72, identity 73, scores 74, items 75, sharing 76, Lucy 77, casino 79-81). Each
    /// message rides in its own game packet to the server, which hands it on to the player it is for,
    /// or to everyone, without reading it.
    ///
    /// On the wire (after the game's two length bytes and the packet type <see cref="PacketType"/>):
    /// to the server <c>[to][channel][data]</c>, from the server <c>[from][channel][broadcast][data]</c>.
    /// A player slot is 0-254; 255 as "to" is everyone, as "from" the server itself. Channel 0 is the
    /// pipe's own: the probe that asks whether the server carries the pipe, and its answer.
    /// </summary>
    public static class PipeNet
    {
        /// <summary>The packet type the pipe rides in.</summary>
        public const byte PacketType = 250;

        /// <summary>As a destination: every other player; as a sender: the server.</summary>
        public const int Everyone = 255;

        private const byte ControlChannel = 0;
        private const int MaxData = ushort.MaxValue - 5;
        private const int ProbeEveryTicks = 300;
        private const int ProbeTries = 4;
        private const int BytesPerTick = 65536;

        /// <summary>The one switch for everything that goes between IxbeLia players.</summary>
        [Setting("PipeEnabled")]
        public static bool Enabled = true;

        /// <summary>The server answered the pipe's probe on this connection, so it carries the pipe.</summary>
        public static bool Ready { get; private set; }

        /// <summary>On, carried by this server, and in its world: a message sent now goes out.</summary>
        public static bool CanSend => Enabled && Ready && Main.netMode == NetmodeID.MultiplayerClient && !Main.gameMenu;

        /// <summary>Each message from another player, on the game's thread.</summary>
        public static event Action<PipeInbound> OnMessage;

        private sealed class Outgoing
        {
            public byte[] Packet;
            public long Due;
            public Action<bool> Done;
        }

        private static readonly object _lock = new object();
        private static readonly Queue<Outgoing> _queue = new Queue<Outgoing>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static int _probeTimer;
        private static int _probes;

        /// <summary>A message for one player.</summary>
        public static void SendTo(int player, byte channel, byte[] data) => Send(player, channel, data, 0, null);

        /// <summary>A message for every other player.</summary>
        public static void Broadcast(byte channel, byte[] data) => Send(Everyone, channel, data, 0, null);

        /// <summary>
        /// Queues a message for a player (or <see cref="Everyone"/>). <paramref name="done"/> hears true once
        /// it has gone out to the server, false when it could not be sent: the pipe is down, or it
        /// waited in the queue longer than <paramref name="timeoutMs"/> (0: no limit).
        /// </summary>
        public static void Send(int to, byte channel, byte[] data, int timeoutMs, Action<bool> done)
        {
            data = data ?? new byte[0];
            if (!CanSend || channel == ControlChannel || data.Length > MaxData || to < 0 || to > Everyone)
            {
                done?.Invoke(false);
                return;
            }
            lock (_lock)
                _queue.Enqueue(new Outgoing
                {
                    Packet = Packet((byte)to, channel, data),
                    Due = timeoutMs > 0 ? _clock.ElapsedMilliseconds + timeoutMs : long.MaxValue,
                    Done = done,
                });
        }

        /// <summary>The game packet for one message to the server.</summary>
        internal static byte[] Packet(byte to, byte channel, byte[] data)
        {
            byte[] packet = new byte[5 + data.Length];
            packet[0] = (byte)(packet.Length & 0xFF);
            packet[1] = (byte)(packet.Length >> 8);
            packet[2] = PacketType;
            packet[3] = to;
            packet[4] = channel;
            Buffer.BlockCopy(data, 0, packet, 5, data.Length);
            return packet;
        }

        /// <summary>Every update: asks the server whether it carries the pipe, then sends what is queued.</summary>
        public static void Update()
        {
            PipeChat.Hook();
            if (!Enabled || Main.netMode != NetmodeID.MultiplayerClient || Main.gameMenu || !Netplay.Connection.Socket.IsConnected())
            {
                Drop();
                return;
            }
            if (!Ready)
            {
                if (_probes < ProbeTries && --_probeTimer <= 0)
                {
                    _probeTimer = ProbeEveryTicks;
                    _probes++;
                    Write(Packet(Everyone, ControlChannel, new byte[0]), null);
                }
                return;
            }
            int budget = BytesPerTick;
            while (budget > 0)
            {
                Outgoing next;
                lock (_lock)
                {
                    if (_queue.Count == 0)
                        break;
                    next = _queue.Dequeue();
                }
                if (_clock.ElapsedMilliseconds > next.Due)
                {
                    next.Done?.Invoke(false);
                    continue;
                }
                budget -= next.Packet.Length;
                Write(next.Packet, next.Done);
            }
        }

        private static void Write(byte[] packet, Action<bool> done)
        {
            try
            {
                Netplay.Connection.Socket.AsyncSend(packet, 0, packet.Length, _ => done?.Invoke(true));
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                done?.Invoke(false);
            }
        }

        /// <summary>Everything still queued fails: the connection is gone or the pipe was turned off.</summary>
        private static void Drop()
        {
            List<Outgoing> dropped;
            lock (_lock)
            {
                if (_queue.Count == 0)
                    return;
                dropped = new List<Outgoing>(_queue);
                _queue.Clear();
            }
            foreach (Outgoing o in dropped)
                o.Done?.Invoke(false);
        }

        /// <summary>A new connection: the pipe is unknown there until the server answers the probe.</summary>
        public static void OnConnectionStarting()
        {
            Ready = false;
            _probes = 0;
            _probeTimer = 0;
            Drop();
        }

        /// <summary>
        /// A pipe packet from the server (its body after the type byte). The server's answer to the
        /// probe makes the pipe ready; a message from a player goes to <see cref="OnMessage"/>.
        /// </summary>
        public static void Receive(byte[] buffer, int start, int length)
        {
            if (length < 3)
                return;
            int from = buffer[start];
            byte channel = buffer[start + 1];
            bool broadcast = buffer[start + 2] != 0;
            if (channel == ControlChannel)
            {
                if (from == Everyone)
                    Ready = true;
                return;
            }
            if (!Enabled || from == Main.myPlayer)
                return;
            byte[] data = new byte[length - 3];
            Buffer.BlockCopy(buffer, start + 3, data, 0, data.Length);
            var message = new PipeInbound { Channel = channel, Data = data, FromPlayer = from, Broadcast = broadcast };
            Action<PipeInbound> handlers = OnMessage;
            if (handlers == null)
                return;
            foreach (Action<PipeInbound> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(message);
                }
                catch (Exception e)
                {
                    ClientLog.LogException(e);
                }
            }
        }

        /// <summary>.pipe [on | off]: turns the pipe on or off, or says how it stands.</summary>
        internal static void PipeCommand(CommandContext command)
        {
            string mode = command.ArgumentCount > 0 ? command.Parts[1].ToLowerInvariant() : "";
            if (mode == "on" || mode == "off")
            {
                Enabled = mode == "on";
                if (!Enabled)
                    OnConnectionStarting();
                ClientSettings.Save();
            }
            else if (mode.Length > 0)
            {
                ClientChat.Error("Usage: .pipe [on | off]");
                return;
            }
            ClientChat.Info(!Enabled ? "The pipe is off: nothing goes between IxbeLia players."
                : Main.netMode != NetmodeID.MultiplayerClient ? "The pipe is on: it connects when you join a server."
                : Ready ? "The pipe is on and this server carries it."
                : "The pipe is on; this server hasn't answered it (yet).");
        }
    }
}
