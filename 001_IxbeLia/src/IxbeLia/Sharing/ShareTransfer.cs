using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using Terraria;
using Terraria.ID;
using IxbeLia.Net.Pipe;

namespace IxbeLia.Sharing
{
    /// <summary>
    /// Moves code-identified sharings between people who are both running the client.
    /// Pieces ride the pipe carrier on Channel 76. A receiver asks the sender again for
    /// whatever pieces are still missing, and anyone holding the finished bytes answers an ask.
    /// </summary>
    public static class ShareTransfer
    {
        public const byte Channel = 76;
        private const byte Piece = 1, Need = 2, Ask = 3;
        private const int PieceSize = 384; // payload per piece, after the 14-byte header
        /// <summary>Largest sharing a piece header is accepted for.</summary>
        public const int MaxBytes = 61440;
        private const int HeaderSize = 14;

        public static int Version;

        public sealed class Transfer
        {
            public string Code;
            public ShareKind Kind;
            public bool Sending;
            public byte[] Bytes;          // the finished sharing
            public int Pieces;
            public int Total;
            public int From = -1;         // who has it, for Need
            public DateTime Started = DateTime.Now;
            public DateTime LastPiece = DateTime.Now;
            public DateTime NextNeed = DateTime.MinValue;
            // set when a reassembled transfer fails its hash, or its sender has left
            public bool Failed;
            public ArchiveStore.Job Archive, Image;
            internal byte[][] Received;

            public bool Complete { get { return Bytes != null; } }
            /// <summary>Pieces the carrier reported as not sent during a push.</summary>
            public int Lost;
            /// <summary>A push is already running, so repeated Push calls return instead of
            /// queueing the whole file again.</summary>
            public bool Pushing;

            public int Done;

            /// <summary>How much has arrived, as a fraction, for an in-progress bar.
            /// Without any pieces counted it reads as complete once the bytes are held.</summary>
            public float Fraction
            {
                get
                {
                    if (Pieces > 0)
                    {
                        return MathHelperClamp((float)Done / Pieces);
                    }
                    return Complete ? 1f : 0f;
                }
            }
            static float MathHelperClamp(float v) { return v < 0 ? 0 : (v > 1 ? 1 : v); }
        }

        static readonly Dictionary<string, Transfer> _transfers = new Dictionary<string, Transfer>();
        static readonly Dictionary<string, DateTime> _asked = new Dictionary<string, DateTime>();
        // A late joiner gets every announce replayed, and would ask each one the instant it
        // sees it, racing the actual sender. A code has to go quiet for a beat before anyone asks.
        static readonly Dictionary<string, DateTime> _firstSeen = new Dictionary<string, DateTime>();
        static readonly object _lock = new object();

        /// <summary>Fires when a received sharing has arrived whole and matches its code.</summary>
        public static event Action<string, ShareKind, byte[]> Completed;

        /// <summary>The code of a sharing: FNV-1a of its bytes as eight hex digits.</summary>
        public static string CodeOf(byte[] bytes)
        {
            uint hash = 2166136261u;
            foreach (byte b in bytes) { hash = (hash ^ b) * 16777619u; }
            return hash.ToString("x8");
        }

        public static Transfer Get(string code)
        {
            lock (_lock) { Transfer t; _transfers.TryGetValue(code ?? "", out t); return t; }
        }
        public static List<Transfer> All() { lock (_lock) { return _transfers.Values.ToList(); } }

        /// <summary>Have these exact bytes, under the code they hash to. Registering the same
        /// bytes again leaves a finished transfer as it is.</summary>
        public static string Register(ShareKind kind, byte[] bytes)
        {
            string code = CodeOf(bytes);
            lock (_lock)
            {
                Transfer existing;
                if (!_transfers.TryGetValue(code, out existing) || !existing.Complete)
                {
                    _transfers[code] = new Transfer
                    {
                        Code = code, Kind = kind, Sending = true,
                        Bytes = bytes, Total = bytes.Length, Pieces = PiecesOf(bytes.Length)
                    };
                }
            }
            Version++;
            return code;
        }

        static int PiecesOf(int length) { return Math.Max(1, (length + PieceSize - 1) / PieceSize); }

        public static Transfer Expect(string code, ShareKind kind)
        {
            lock (_lock)
            {
                Transfer t;
                if (!_transfers.TryGetValue(code, out t)) { t = new Transfer { Code = code, Kind = kind }; _transfers[code] = t; }
                return t;
            }
        }

        /// <summary>Seed a transfer with finished bytes (the sender has them already).
        /// Bytes that do not hash to the code are ignored.</summary>
        public static void Deliver(string code, ShareKind kind, byte[] bytes)
        {
            Transfer t = Expect(code, kind);
            if (t.Complete || CodeOf(bytes) != code) { return; }
            t.Bytes = bytes; t.Total = bytes.Length; t.Pieces = PiecesOf(bytes.Length); t.Received = null; t.Failed = false;
            Version++;
            if (Completed != null) { Completed(code, kind, bytes); }
        }

        /// <summary>Send the whole thing, counting the pieces the carrier reports as sent
        /// or lost through its callbacks.</summary>
        public static void Push(string code)
        {
            Transfer t = Get(code);
            if (t == null || !t.Complete || !PipeNet.CanSend || t.Pushing) { return; }
            t.Sending = true; t.Pushing = true; t.Done = 0; t.Lost = 0; t.Started = DateTime.Now;
            // The whole file queues at once.
            for (int i = 0; i < t.Pieces; i++)
            {
                PipeNet.Send(255, Channel, PieceMessage(t, i), 6000,
                    delegate(bool ok) { if (ok) { System.Threading.Interlocked.Increment(ref t.Done); } else { System.Threading.Interlocked.Increment(ref t.Lost); } if (t.Done + t.Lost >= t.Pieces) { t.Pushing = false; } Version++; });
            }
            Version++;
        }

        static byte[] PieceMessage(Transfer t, int index)
        {
            int offset = index * PieceSize;
            int len = Math.Min(PieceSize, t.Bytes.Length - offset);
            byte[] m = new byte[HeaderSize + len];
            m[0] = Piece;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(t.Code, 16)), 0, m, 1, 4);
            m[5] = (byte)t.Kind;
            Array.Copy(BitConverter.GetBytes((ushort)index), 0, m, 6, 2);
            Array.Copy(BitConverter.GetBytes((ushort)t.Pieces), 0, m, 8, 2);
            Array.Copy(BitConverter.GetBytes(t.Bytes.Length), 0, m, 10, 4);
            Array.Copy(t.Bytes, offset, m, HeaderSize, len);
            return m;
        }

        /// <summary>Ask the other player for a sharing we only have the code for.</summary>
        public static void Want(string code, ShareKind kind)
        {
            Transfer existing = Get(code);
            if (existing != null && (existing.Complete || (DateTime.Now - existing.LastPiece).TotalSeconds < 8)) { return; }
            lock (_lock)
            {
                DateTime first;
                if (!_firstSeen.TryGetValue(code, out first)) { _firstSeen[code] = DateTime.Now; return; }
                DateTime asked;
                if ((DateTime.Now - first).TotalSeconds < 6
                    || (_asked.TryGetValue(code, out asked) && (DateTime.Now - asked).TotalSeconds < 12))
                {
                    return;
                }
                _asked[code] = DateTime.Now;
            }
            if (!PipeNet.CanSend) { return; }
            byte[] msg = new byte[6];
            msg[0] = Ask;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(code, 16)), 0, msg, 1, 4);
            msg[5] = (byte)kind;
            PipeNet.Broadcast(Channel, msg);
        }

        static bool _hooked;

        public static void Update()
        {
            if (!_hooked) { _hooked = true; PipeNet.OnMessage += OnMessage; }
            if (!PipeNet.CanSend) { return; }
            foreach (Transfer t in All())
            {
                if (t.Sending || t.Complete) { continue; }
                if (t.Received == null) { continue; }
                if (t.From < 0 || DateTime.Now < t.NextNeed) { continue; }
                // Pieces are still arriving; give them a moment.
                if ((DateTime.Now - t.LastPiece).TotalSeconds < 3) { continue; }
                // The sender left: say so rather than asking forever on a dead line.
                if (!Main.player[t.From].active) { t.Failed = true; continue; }

                // Ask for the others by index. 60 of them per packet.
                List<int> missing = new List<int>();
                for (int i = 0; i < t.Received.Length && missing.Count < 60; i++)
                {
                    if (t.Received[i] == null) { missing.Add(i); }
                }
                byte[] ask = new byte[6 + missing.Count * 2];
                ask[0] = Need;
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(t.Code, 16)), 0, ask, 1, 4);
                ask[5] = (byte)missing.Count;
                for (int i = 0; i < missing.Count; i++) { Array.Copy(BitConverter.GetBytes((ushort)missing[i]), 0, ask, 6 + i * 2, 2); }
                PipeNet.SendTo(t.From, Channel, ask);
                int packets = Math.Max(4, missing.Count * PieceSize / 700 + 3);
                t.NextNeed = DateTime.Now.AddSeconds(packets);
            }
        }

        static void OnMessage(PipeInbound m)
        {
            if (m.Channel != Channel || m.Data == null || m.Data.Length < 6) { return; }
            try
            {
                string code = BitConverter.ToUInt32(m.Data, 1).ToString("x8");
                byte kind = m.Data[0];
                if (kind == Piece)
                {
                    OnPiece(m, code);
                }
                else if (kind == Need)
                {
                    OnNeed(m, code);
                }
                else if (kind == Ask)
                {
                    // Whoever holds the finished bytes sends every piece to the asker.
                    Transfer t = Get(code);
                    if (t != null && t.Complete)
                    {
                        for (int i = 0; i < t.Pieces; i++) { PipeNet.SendTo(m.FromPlayer, Channel, PieceMessage(t, i)); }
                    }
                }
            }
            catch (Exception ex) { ClientLog.LogException(ex); }
        }

        static void OnNeed(PipeInbound m, string code)
        {
            Transfer t = Get(code);
            if (t == null || !t.Complete) { return; }
            int count = m.Data[5];
            for (int i = 0; i < count && 6 + i * 2 + 1 < m.Data.Length; i++)
            {
                int index = BitConverter.ToUInt16(m.Data, 6 + i * 2);
                if (index < t.Pieces) { PipeNet.SendTo(m.FromPlayer, Channel, PieceMessage(t, index)); }
            }
        }

        static void OnPiece(PipeInbound m, string code)
        {
            if (m.Data.Length < HeaderSize) { return; }
            ShareKind sk = (ShareKind)m.Data[5];
            int index = BitConverter.ToUInt16(m.Data, 6);
            int count = BitConverter.ToUInt16(m.Data, 8);
            int total = BitConverter.ToInt32(m.Data, 10);
            if (count <= 0 || index >= count || total <= 0 || total > MaxBytes || count != PiecesOf(total)) { return; }
            Transfer t;
            lock (_lock)
            {
                if (!_transfers.TryGetValue(code, out t))
                {
                    t = new Transfer { Code = code, Kind = sk, Pieces = count, Total = total };
                    _transfers[code] = t;
                }
            }
            // finished already, or our own sending
            if (t.Complete || t.Sending) { return; }
            if (t.Received == null || t.Received.Length != count)
            {
                t.Received = new byte[count][]; t.Pieces = count; t.Total = total; t.Done = 0;
            }
            t.From = m.FromPlayer; t.LastPiece = DateTime.Now;
            t.Failed = false;
            if (t.Received[index] == null)
            {
                byte[] p = new byte[m.Data.Length - HeaderSize];
                Array.Copy(m.Data, HeaderSize, p, 0, p.Length);
                t.Received[index] = p;
                t.Done++;
            }
            Version++;
            if (t.Done < t.Pieces) { return; }

            byte[] bytes = new byte[total];
            int at = 0;
            foreach (byte[] p in t.Received)
            {
                int length = Math.Min(p.Length, total - at);
                Array.Copy(p, 0, bytes, at, length);
                at += length;
            }
            if (at != total || CodeOf(bytes) != code) { t.Received = null; t.Done = 0; t.Failed = true; return; }
            t.Bytes = bytes;
            t.Received = null;
            if (Completed != null) { Completed(code, sk, bytes); }
        }
    }
}
