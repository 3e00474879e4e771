using System;
using System.Collections.Generic;

namespace IxbeLia.Building
{
    /// <summary>
    /// One Paste or Print operation. The jobs inside it go through Barrier
    /// before they place, so no job places while another is still erasing.
    /// </summary>
    public sealed class PasteGroup
    {
        /// <summary>
        /// Volatile because CancelNow sets it on one job's thread while Barrier loops on other
        /// threads read it.
        /// </summary>
        public volatile bool Cancelled;
        public bool Quiet;
        public readonly System.Collections.Generic.List<PasteJob> Jobs = new System.Collections.Generic.List<PasteJob>();
        public readonly DateTime Started = DateTime.UtcNow;
        public string Kind = "Paste";
        public Action OnFinished;
        /// <summary>
        /// Counted under the Jobs lock, the same lock Barrier holds while it scans the list.
        /// </summary>
        public int Done { get { lock (Jobs) { int n = 0; foreach (PasteJob j in Jobs) if (j.Finished) n++; return n; } } }
        /// <summary>
        /// A group with no jobs counts as finished, since 0 &gt;= 0.
        /// </summary>
        public bool Finished { get { return Done >= Jobs.Count; } }

        /// <summary>
        /// Keyed by job name and text, and guarded by locking the set itself in Error.
        /// </summary>
        internal readonly System.Collections.Generic.HashSet<string> Errors = new System.Collections.Generic.HashSet<string>();
    }

    /// <summary>
    /// One paste job. The job running on the current thread decides which
    /// rates, cancel flags and disabled state apply, and a job with its own
    /// Send channel has its packets routed through it.
    /// </summary>
    public sealed class PasteJob
    {
        /// <summary>
        /// Each worker thread sees only the job it entered. A thread that never called Enter sees
        /// null, so every getter below falls back to the global paste settings.
        /// </summary>
        [ThreadStatic]
        private static PasteJob _current;
        /// <summary>How many jobs with their own Send channel are running right now.</summary>
        private static int _botParts;
        public System.Collections.Generic.List<TileCopy> Tiles;
        public int SizeX, SizeY;
        public Microsoft.Xna.Framework.Point Origin;
        public bool BlendAir;
        /// <summary>Where this job's packets go instead of the client's own connection.</summary>
        public System.Action<byte[]> Send;
        /// <summary>Whether the server has disabled this job's connection.</summary>
        public System.Func<bool> Disabled;
        public bool MaxMode;
        public int PlayerIndex = -1;
        public int TileRate = 3;
        public int MountType = -1;
        public PasteGroup Group;
        public string Name = "you";
        /// <summary>The last position this job sent in a player update packet.</summary>
        public Microsoft.Xna.Framework.Vector2 LastPosition;
        public volatile bool Finished;
        private bool _arrived;

        public static PasteJob Current { get { return _current; } }
        /// <summary>Whether a job with its own Send channel is running on this thread.</summary>
        public static bool InBotPart { get { return _current != null && _current.Send != null; } }
        public static int BotParts { get { return _botParts; } }
        /// <summary>
        /// Must be paired with one Leave on the same thread. A second Enter without a Leave would
        /// count a Send job twice, because Leave decrements only once.
        /// </summary>
        internal static void Enter(PasteJob job)
        {
            _current = job;
            if (job != null && job.Send != null) System.Threading.Interlocked.Increment(ref _botParts);
        }
        internal static void Leave()
        {
            PasteJob j = _current;
            _current = null;
            if (j == null) return;
            if (j.Send != null) System.Threading.Interlocked.Decrement(ref _botParts);
            // Set after the thread is cleared. Barrier treats a finished job as arrived, so a job
            // that ends early never holds the rest of the group back.
            j.Finished = true;
        }

        /// <summary>The job's own Max mode, or the paste setting when there is no such job.</summary>
        public static bool MaxModeNow
        {
            get
            {
                return _current != null && _current.Send != null
                    ? _current.MaxMode : IxbeLia.Networking.PacketPacing.TilePacketMaxMode;
            }
        }

        /// <summary>The job's own rate, or the paste settings when there is no such job.</summary>
        public static int TileRateNow
        {
            get
            {
                // Math.Max keeps a zero or negative per-job rate from reaching a modulo or
                // division as zero.
                return _current != null && _current.Send != null
                    ? Math.Max(1, _current.TileRate) : IxbeLia.Networking.PacketPacing.TilePacketRate;
            }
        }
        public static int PaintRateNow
        {
            get
            {
                return _current != null && _current.Send != null
                    ? Math.Max(1, _current.TileRate) : IxbeLia.Networking.PacketPacing.PaintPacketRate;
            }
        }
        public static int LiquidRateNow
        {
            get
            {
                return _current != null && _current.Send != null
                    ? Math.Max(1, _current.TileRate) : IxbeLia.Networking.PacketPacing.LiquidPacketRate;
            }
        }
        public static int EraseRateNow
        {
            get
            {
                return _current != null && _current.Send != null
                    ? Math.Max(1, _current.TileRate) : IxbeLia.Networking.PacketPacing.ErasePacketRate;
            }
        }

        /// <summary>Pauses after every rate-th liquid packet, longer in Max mode.</summary>
        public static void PaceBotLiquid(int sent)
        {
            PasteJob j = PasteJob.Current;
            // With no job the rate is 1, so it pauses after every packet.
            int rate = Math.Max(1, j != null ? j.TileRate : 1);
            if (sent % rate != 0) return;
            // Integer maths. Rate 3 gives max(100, 3*1000/150+20 = 40) = 100 ms, or 500 in Max
            // mode. Rate 150 gives 1020 ms either way.
            System.Threading.Thread.Sleep(Math.Max(j != null && j.MaxMode ? 500 : 100, rate * 1000 / 150 + 20));
        }

        /// <summary>Whether the server has disabled the current job's connection,
        /// or this client when there is no job with its own check.</summary>
        public static bool DisabledNow
        {
            get
            {
                PasteJob j = PasteJob.Current;
                if (j != null && j.Disabled != null)
                {
                    // A check that throws counts as not disabled, so the exception never reaches
                    // the paste loop.
                    try { return j.Disabled(); } catch { return false; }
                }
                return IxbeLia.Networking.ServerDetection.DidTShockDisableYou;
            }
        }

        /// <summary>The global cancel, which also cancels the current job's whole group.</summary>
        public static bool CancelNow
        {
            get
            {
                PasteJob j = PasteJob.Current;
                if (j != null && j.Group != null)
                {
                    // The global flag is copied into the group, so the whole group stays cancelled
                    // even after the global flag is cleared, and Barrier lets go.
                    if (Building.Selection.CancelPaste) j.Group.Cancelled = true;
                    return j.Group.Cancelled || Building.Selection.CancelPaste;
                }
                return Building.Selection.CancelPaste;
            }
        }
        public static bool CancelActionNow
        {
            get
            {
                PasteJob j = PasteJob.Current;
                if (j != null && j.Group != null)
                {
                    if (Building.Selection.CancelAction) j.Group.Cancelled = true;
                    return j.Group.Cancelled || Building.Selection.CancelAction;
                }
                return Building.Selection.CancelAction;
            }
        }

        /// <summary>
        /// Shown only when no job runs on this thread, so parallel jobs do not repeat the same
        /// progress messages.
        /// </summary>
        public static void Info(string text) { if (Current == null) IxbeLia.Core.ClientChat.Info(text); }
        public static void Error(string text)
        {
            PasteJob j = Current;
            if (j == null) { IxbeLia.Core.ClientChat.Error(text); return; }
            // The same error from the same job is shown only once per group.
            if (j.Group != null)
            {
                lock (j.Group.Errors) { if (!j.Group.Errors.Add(j.Name + "|" + text)) return; }
            }
            IxbeLia.Core.ClientChat.Error("[" + j.Name + "] " + text);
        }

        /// <summary>Waits until every job in the group has arrived here or finished,
        /// at most 15 minutes. A cancel or going back to the menu lets go at once.</summary>
        public static void Barrier()
        {
            PasteJob j = _current;
            // _arrived makes Barrier one-shot per job; a second call returns at once.
            if (j == null || j.Group == null || j._arrived) return;
            j._arrived = true;
            DateTime give = DateTime.UtcNow.AddMinutes(15);
            // On timeout, cancel or menu it returns as if everyone had arrived, and the caller
            // goes on placing.
            while (DateTime.UtcNow < give && !j.Group.Cancelled && !Terraria.Main.gameMenu)
            {
                bool all = true;
                // A job counts when it has arrived or finished. One that failed before reaching
                // here must not stall the others.
                lock (j.Group.Jobs) { foreach (PasteJob q in j.Group.Jobs) if (!q._arrived && !q.Finished) { all = false; break; } }
                if (all) return;
                System.Threading.Thread.Sleep(25);
            }
        }

        /// <summary>
        /// Writes the mount field into a player update packet, inserting it when
        /// the packet has none and removing it when the mount is -1, and fixes
        /// up the flag bit and the packet length.
        /// </summary>
        private static byte[] WithMount(byte[] packet, int mount)
        {
            // The mount field sits at byte 17, or at 25 when bit 0x04 of byte 5 is set. Bit 0x80
            // of byte 5 marks that the field is present.
            int slot = 17 + ((packet[5] & 0x04) != 0 ? 8 : 0);
            bool has = (packet[5] & 0x80) != 0;
            // Packets too short for the field are passed through unchanged.
            if (packet.Length < slot || (has && packet.Length < slot + 2)) return packet;
            byte[] o;
            // Same size, so the mount is written in place as two little-endian bytes. Route always
            // passes its own copy here.
            if (mount >= 0 & has) { o = packet; o[slot] = (byte)(mount & 0xFF); o[slot + 1] = (byte)(mount >> 8); return o; }
            if (mount >= 0)
            {
                o = new byte[packet.Length + 2];
                Buffer.BlockCopy(packet, 0, o, 0, slot);
                o[slot] = (byte)(mount & 0xFF); o[slot + 1] = (byte)(mount >> 8);
                Buffer.BlockCopy(packet, slot, o, slot + 2, packet.Length - slot);
                // For example, a 30-byte packet becomes 32 bytes, and its length header is
                // rewritten to 32, 0 below.
                o[5] |= 0x80;
            }
            else if (has)
            {
                o = new byte[packet.Length - 2];
                Buffer.BlockCopy(packet, 0, o, 0, slot);
                Buffer.BlockCopy(packet, slot + 2, o, slot, packet.Length - slot - 2);
                o[5] &= 0x7F;
            }
            else return packet;
            // The first two bytes hold the total packet length, little-endian, so they must follow
            // every insert or removal.
            o[0] = (byte)(o.Length & 0xFF); o[1] = (byte)(o.Length >> 8);
            return o;
        }

        /// <summary>
        /// Sends a packet through the current job's own channel instead of the
        /// client's, with the job's player index and mount written in. Returns
        /// false when there is no such job and the client should send it itself.
        /// </summary>
        public static bool Route(byte[] data, int offset, int length)
        {
            PasteJob j = _current;
            if (j == null || j.Send == null || length < 3) return false;
            // Copied so that rewriting the index and the mount never changes the caller's buffer.
            byte[] b = new byte[length];
            Buffer.BlockCopy(data, offset, b, 0, length);
            byte id = b[2];
            // For packet ids 5, 13 and 147, byte 3 holds the player index; it is replaced with
            // this job's own index.
            if (id == 5 || id == 13 || id == 147) if (length > 3) b[3] = (byte)j.PlayerIndex;
            if (id == 13 && length >= 17)
            {
                // The two floats sit at bytes 9 and 13, hence length >= 17. They are read before
                // WithMount, which only moves bytes from offset 17 on.
                j.LastPosition = new Microsoft.Xna.Framework.Vector2(BitConverter.ToSingle(b, 9), BitConverter.ToSingle(b, 13));
                b = WithMount(b, j.MountType);
            }
            // A failing Send is swallowed and still returns true, so the client never sends the
            // packet itself for a job that has a Send channel.
            try { j.Send(b); } catch { }
            return true;
        }
    }
}
