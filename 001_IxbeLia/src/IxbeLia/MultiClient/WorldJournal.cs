using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.MultiClient
{
    /// <summary>
    /// The packets a server sent one connection, kept so its world can be rebuilt in the game later
    /// (possession on another server, the peek map). Each packet is kept whole (length, type, body):
    /// the world info, the map and tile edits in the order they came, and each player's latest state.
    /// </summary>
    public sealed class WorldJournal
    {
        private const byte WorldInfoType = 7;

        /// <summary>Tile data and edits: they only make sense replayed in order.</summary>
        private static readonly HashSet<byte> OrderedTypes = new HashSet<byte> { 10, 11, 17, 20, 48, 63, 64 };

        /// <summary>A player's state: only the latest of each kind (and of each item slot) counts.</summary>
        private static readonly HashSet<byte> PlayerTypes = new HashSet<byte> { 4, 5, 12, 13, 14, 16, 30, 42, 45, 50, 147 };

        private readonly object _lock = new object();
        private readonly long _capacity;
        private readonly List<byte[]> _ordered = new List<byte[]>();
        private readonly Dictionary<long, byte[]> _players = new Dictionary<long, byte[]>();
        private readonly Dictionary<byte, byte[]> _world = new Dictionary<byte, byte[]>();
        private long _bytes;

        /// <summary>Where a session was left in <see cref="OrderedFrom"/>, and under which world epoch.</summary>
        public int Cursor;
        public int CursorEpoch = -1;

        /// <summary>Some ordered packets were left out because the journal was full.</summary>
        public bool Overflowed { get; private set; }

        public WorldJournal(long capacity) { _capacity = capacity; }

        public static bool IsInteresting(byte type) =>
            type == WorldInfoType || OrderedTypes.Contains(type) || PlayerTypes.Contains(type);

        /// <summary>Keeps one packet: its type and <paramref name="count"/> body bytes from <paramref name="start"/>.</summary>
        public void Record(byte type, byte[] buffer, int start, int count)
        {
            if (!IsInteresting(type))
                return;
            byte[] frame = new byte[count + 3];
            frame[0] = (byte)(frame.Length & 0xFF);
            frame[1] = (byte)(frame.Length >> 8);
            frame[2] = type;
            Buffer.BlockCopy(buffer, start, frame, 3, count);
            lock (_lock)
            {
                if (type == WorldInfoType)
                    _world[type] = frame;
                else if (PlayerTypes.Contains(type))
                {
                    if (count < 1)
                        return;
                    // A slot packet is kept per slot (bytes 4 and 5), the others per player and kind.
                    long key = (long)type << 32 | (long)frame[3] << 16 | (type == 5 && count >= 3 ? BitConverter.ToUInt16(frame, 4) : 0);
                    _players[key] = frame;
                }
                else if (_bytes + frame.Length > _capacity)
                    Overflowed = true;
                else
                {
                    _ordered.Add(frame);
                    _bytes += frame.Length;
                }
            }
        }

        public int OrderedCount { get { lock (_lock) return _ordered.Count; } }

        /// <summary>The ordered packets from index <paramref name="from"/> on.</summary>
        public List<byte[]> OrderedFrom(int from)
        {
            lock (_lock)
                return _ordered.Skip(Math.Max(0, from)).ToList();
        }

        /// <summary>The latest world info packet, or null before one came.</summary>
        public byte[] WorldInfo()
        {
            lock (_lock)
                return _world.TryGetValue(WorldInfoType, out byte[] frame) ? frame : null;
        }

        /// <summary>The world's own state packets (the world info among them).</summary>
        public List<byte[]> WorldState()
        {
            lock (_lock)
                return _world.Values.ToList();
        }

        /// <summary>The latest state packets of one player, or of every player for -1.</summary>
        public List<byte[]> PlayerState(int player)
        {
            lock (_lock)
                return _players.Values.Where(f => player < 0 || f[3] == player).ToList();
        }
    }
}
