/*
 * Lets the local game client take over another client session's connection, and later give it
 * back. Begin checks the request and either swaps at once, when both sessions are on the same
 * server, or starts a fade; UpdateMainThread runs the fade and performs the swap once the screen
 * is dark. Swap pauses the game's socket reads and hands the game's TCP connection to the old
 * session to run headless. It then puts the target's connection into Netplay and replays the
 * target's WorldJournal frames, so the local world and player match that session. Shared static
 * state (MainSession, Current, the journals, WorldEpoch, and the fade phase) links these steps,
 * and Draw renders the overlay from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using IxbeLia.Assistant;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.Map;
using Terraria.Net.Sockets;
using Terraria.UI.Chat;

namespace IxbeLia.MultiClient
{
    public static class Possession
    {
        /// <summary>
        /// Set on the first switch away from the player's own connection and cleared when switching
        /// back or disconnecting; while possessing, it holds the player's own connection as a
        /// session.
        /// </summary>
        public static ClientSession MainSession { get; private set; }
        /// <summary>
        /// Null while the player is themselves; Active and GameJournal both derive from it.
        /// </summary>
        public static ClientSession Current { get; private set; }
        public static bool Active { get { return Current != null; } }
        /// <summary>
        /// While possessing, the stored original player keeps its name even though Main.LocalPlayer
        /// is now the possessed character.
        /// </summary>
        public static string OriginalName { get { return _originalPlayer != null ? _originalPlayer.name : Main.LocalPlayer.name; } }
        public static bool InTransition { get { return _phase != Phase.None; } }
        /// <summary>
        /// Raised by PauseGameReads and cleared in the finally blocks of Swap, OnGameDisconnected
        /// and the UpdateMainThread handler; volatile because other threads read it.
        /// </summary>
        public static volatile bool HoldReads;
        /// <summary>
        /// Locked by PauseGameReads while it raises HoldReads.
        /// </summary>
        public static readonly object ReadGate = new object();
        /// <summary>
        /// Packets from the game connection go to the player's own journal when not possessing, and
        /// to the possessed session's journal otherwise.
        /// </summary>
        private static WorldJournal GameJournal { get { return Current == null ? _ownJournal : Current.Journal; } }
        /// <summary>
        /// Bumped on each new connection and each RebuildWorld; a journal cursor saved under an
        /// older epoch is treated as stale and replay restarts from 0.
        /// </summary>
        public static int WorldEpoch;
        private static WorldJournal _ownJournal;
        /// <summary>
        /// True while Swap replays journal frames, so OnGamePacket does not record those frames a
        /// second time.
        /// </summary>
        static bool _replaying;
        /// <summary>
        /// Starts a fresh own-world journal, or none if RecordOwnWorld is off, and advances the
        /// epoch so saved cursors from the previous world are ignored.
        /// </summary>
        public static void OnConnectionStarting()
        {
            // The journal is built with a limit of 64*1024*1024 = 67,108,864.
            _ownJournal = RecordOwnWorld ? new WorldJournal(64L * 1024 * 1024) : null;
            WorldEpoch++;
        }
        public static void OnGamePacket(byte type, byte[] buffer, int start, int length)
        {
            // Replayed frames, empty packets and types WorldJournal does not keep are all dropped.
            if (_replaying || length < 1 || !WorldJournal.IsInteresting(type))
                return;
            var j = GameJournal;
            // Records the packet from start + 1 with length − 1, so the first byte at start is not
            // stored.
            if (j != null) j.Record(type, buffer, start + 1, length - 1);
        }
        /// <summary>
        /// Returns false with a message the caller can show; on success, either the swap is done
        /// already (same server) or the FadeOut phase has been started.
        /// </summary>
        public static bool Begin(ClientSession target, out string error)
        {
            error = null;
            if (Main.netMode != 1 || Main.gameMenu) { error = "Join a server first."; return false; }
            if (_phase != Phase.None || HoldReads) { error = "Already switching."; return false; }
            // A null target or MainSession means "return to myself", which needs an active
            // possession and a live in-game main connection.
            if (target == null || target == MainSession)
            {
                if (!Active) { error = "You are already playing as yourself."; return false; }
                if (MainSession == null || !MainSession.IsConnected || MainSession.State != ClientSessionState.InGame)
                { error = "Your own connection was lost. Leave the world to go back to the menu."; return false; }
                target = MainSession;
            }
            else
            {
                if (target == Current) { error = "You are already playing as " + target.Name + "."; return false; }
                if (target.State != ClientSessionState.InGame || !target.Spawned || !target.IsConnected)
                { error = target.Name + " is not in game (" + target.StatusText + ")."; return false; }
            }
            // Swap needs a TcpSocket, because it reuses the raw sidecar from it and wraps the
            // target's connection in a new TcpSocket.
            if (!(Netplay.Connection.Socket is TcpSocket))
            { error = "Only direct TCP connections can switch sessions (not Steam friend joins or crossplay over UDP)."; return false; }
            if (Main.mouseItem != null && !Main.mouseItem.IsAir)
            { error = "Put down the item on your cursor first."; return false; }
            // On another server the world must be rebuilt from the target's journal, so the
            // journal has to contain at least the world-info frame.
            bool sameWorld = IsOnMyServer(target);
            if (!sameWorld)
            {
                var j = target.Journal;
                if (j == null || j.WorldInfo() == null)
                { error = target == MainSession ? "Your own world was not recorded (turn on \"Remember my world\" in Bots > Options and rejoin)." : target.Name + "'s world is not known yet; wait a moment."; return false; }
            }
            _target = target;
            _title = target == MainSession ? OriginalName : target.Name;
            // Same-server switches skip the fade, since the world does not change; _target is
            // cleared so a pending fade cannot swap again.
            if (sameWorld)
            {
                _target = null;
                if (Swap(target, false))
                    SoundEngine.PlaySound(SoundID.MenuTick);
                return true;
            }
            _subtitle = target == MainSession
                ? "back to yourself  -  " + target.Host + ":" + target.Port
                : "now playing as  -  " + target.Host + ":" + target.Port;
            // The actual Swap happens when FadeOut ends in UpdateMainThread, with the screen fully
            // covered.
            _phase = Phase.FadeOut;
            _timer = 0;
            SoundEngine.PlaySound(SoundID.MenuOpen);
            return true;
        }
        public static bool IsOnMyServer(ClientSession session)
        {
            string host;
            int port;
            if (session == null || !MultiClientManager.TryGetCurrentServer(out host, out port)) return false;
            // Matching needs both the port and the host; hosts can match by name or by a shared
            // resolved address.
            return port == session.Port && SameHost(host, session.Host);
        }
        public static bool SameHost(string a, string b)
        {
            if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return true;
            IPAddress[] ipsA = Resolve(a), ipsB = Resolve(b);
            return ipsA.Any(x => ipsB.Contains(x));
        }
        /// <summary>
        /// Keyed case-insensitively, like SameHost's first check; failed lookups are cached as
        /// empty arrays, so they are not retried.
        /// </summary>
        static readonly Dictionary<string, IPAddress[]> _dnsCache = new Dictionary<string, IPAddress[]>(StringComparer.OrdinalIgnoreCase);
        static IPAddress[] Resolve(string host)
        {
            if (host == null) return new IPAddress[0];
            // The lock covers only the cache reads and writes; two threads may look up the same
            // host at once, and the last write wins.
            lock (_dnsCache) { IPAddress[] cached; if (_dnsCache.TryGetValue(host, out cached)) return cached; }
            IPAddress[] result;
            try
            {
                IPAddress ip;
                // Literal IP strings are parsed without a DNS query.
                result = IPAddress.TryParse(host, out ip) ? new[] { ip } : Dns.GetHostAddresses(host);
            }
            catch { result = new IPAddress[0]; }
            lock (_dnsCache) { _dnsCache[host] = result; }
            return result;
        }
        static volatile string _lostReason;
        /// <summary>
        /// Called with the server's kick reason; it returns true only when a possession is active
        /// and the player's own connection is still up, so the loss can be handled by switching
        /// back. The work is done later on the main thread.
        /// </summary>
        public static bool InterceptKick(string reason)
        {
            if (!Active || MainSession == null || !MainSession.IsConnected) return false;
            _lostReason = "was kicked: " + reason;
            _connectionLost = true;
            return true;
        }
        public static bool CatchLostConnection()
        {
            if (!Active || MainSession == null || !MainSession.IsConnected) return false;
            // Keeps a kick reason that InterceptKick has already set.
            if (_lostReason == null) _lostReason = "lost its connection";
            _connectionLost = true;
            return true;
        }
        static volatile bool _connectionLost;
        static int _landingGuard;
        static int _groundedTicks;
        /// <summary>
        /// After a placement, this keeps resetting the fall start to the current height for up to
        /// 600 ticks, so that falling from the new position does not count as a long fall. It ends
        /// early once the player has stood still vertically for 20 ticks in a row.
        /// </summary>
        static void UpdateLandingGuard()
        {
            if (_landingGuard <= 0 || Main.gameMenu || HoldReads) return;
            var me = Main.LocalPlayer;
            me.fallStart = me.fallStart2 = (int)(me.position.Y / 16f);
            _groundedTicks = me.velocity.Y == 0 ? _groundedTicks + 1 : 0;
            _landingGuard--;
            if (_groundedTicks >= 20) _landingGuard = 0;
        }
        /// <summary>
        /// Called once per game tick: it runs the landing guard, handles a lost possessed
        /// connection, then advances the fade. Each phase counts _timer up to its tick limit, for
        /// 18 + 16 + 30 = 64 calls in all.
        /// </summary>
        public static void UpdateMainThread()
        {
            try
            {
                UpdateLandingGuard();
                // A lost possessed connection forces an immediate return to MainSession, with
                // currentIsDead set so the old session is marked gone instead of kept headless.
                if (_connectionLost && Active)
                {
                    _connectionLost = false;
                    string name = Current.Name;
                    string why = _lostReason ?? "lost its connection";
                    _lostReason = null;
                    _phase = Phase.None;
                    // Read before Swap, because a successful Swap back to MainSession clears
                    // MainSession.
                    bool onMyServer = IsOnMyServer(MainSession);
                    if (MainSession != null && Swap(MainSession, true))
                    {
                        // Returning from another server rebuilds the world, so the screen is shown
                        // dark with the reason at once (Hold) and then fades in.
                        if (!onMyServer)
                        {
                            _title = OriginalName;
                            _subtitle = name + " " + why;
                            _phase = Phase.Hold;
                            _timer = 0;
                            _alpha = 1f;
                        }
                        MultiClientManager.Announce(name + " " + why + ". You are yourself again.");
                    }
                    return;
                }
                // Drops loss flags that were raised after the possession already ended.
                if (!Active && _connectionLost) { _connectionLost = false; _lostReason = null; }
                switch (_phase)
                {
                    case Phase.FadeOut:
                        _timer++;
                        // With FadeOutTicks 18, at _timer 9 the value is Ease(0.5) = 0.5.
                        _alpha = Ease(_timer / (float)FadeOutTicks);
                        if (_timer >= FadeOutTicks)
                        {
                            _alpha = 1f;
                            var target = _target;
                            _target = null;
                            // Swap runs only here, at full darkness; on failure the overlay still
                            // holds and fades in, showing "could not switch".
                            if (!Swap(target, false))
                                _subtitle = "could not switch";
                            else
                                SoundEngine.PlaySound(SoundID.Item, -1, -1, 6, 0.6f);
                            _phase = Phase.Hold;
                            _timer = 0;
                        }
                        break;
                    case Phase.Hold:
                        _alpha = 1f;
                        if (++_timer >= HoldTicks)
                        {
                            _phase = Phase.FadeIn;
                            _timer = 0;
                        }
                        break;
                    case Phase.FadeIn:
                        _timer++;
                        _alpha = 1f - Ease(_timer / (float)FadeInTicks);
                        if (_timer >= FadeInTicks)
                        {
                            _alpha = 0f;
                            _phase = Phase.None;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                HoldReads = false;
                _replaying = false;
                _phase = Phase.None;
                _alpha = 0f;
            }
        }
        /// <summary>
        /// Smoothstep: 3t² − 2t³ on t clamped to 0..1; for example t = 0.25 gives 0.0625 × 2.5 =
        /// 0.15625.
        /// </summary>
        static float Ease(float t)
        {
            t = MathHelper.Clamp(t, 0f, 1f);
            return t * t * (3f - 2f * t);
        }
        /// <summary>
        /// Sets HoldReads, then waits up to 2000 ms for the game's reader to finish its current
        /// read. It returns false if the reader is still busy; callers must still clear HoldReads,
        /// which Swap and OnGameDisconnected do in their finally blocks.
        /// </summary>
        static bool PauseGameReads()
        {
            lock (ReadGate) { HoldReads = true; }
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (Netplay.Connection.IsReading && sw.ElapsedMilliseconds < 2000)
                Thread.Sleep(1);
            return !Netplay.Connection.IsReading;
        }
        /// <summary>
        /// Processes anything pending in receive buffer 256, then takes the bytes left in it and
        /// empties it. These leftovers belong to the connection being handed away, and are passed
        /// to AttachHeadless with that connection.
        /// </summary>
        static byte[] FlushGameBuffer()
        {
            var buffer = NetMessage.buffer[256];
            if (buffer.checkBytes) NetMessage.CheckBytes(256);
            lock (buffer)
            {
                var data = new byte[buffer.totalData];
                System.Buffer.BlockCopy(buffer.readBuffer, 0, data, 0, buffer.totalData);
                buffer.totalData = 0;
                buffer.checkBytes = false;
                return data;
            }
        }
        static int _originalIndex = -1;
        /// <summary>
        /// Exchanges the game's connection for target's. Order matters: reads are paused before
        /// sockets change, and the leftover buffer is flushed before the old connection is handed
        /// off. The new socket is installed before the journal replay, and the auth bytes are fed
        /// only after the replay. currentIsDead skips closing the UI and drops the old session
        /// instead of keeping it headless.
        /// </summary>
        static bool Swap(ClientSession target, bool currentIsDead)
        {
            var connection = Netplay.Connection;
            var tcp = connection.Socket as TcpSocket;
            if (tcp == null || target == null) return false;
            bool sameWorld = IsOnMyServer(target);
            int myIndex = Main.myPlayer;
            Player oldPlayer = Main.player[myIndex];
            if (!currentIsDead) CloseLocalUi(oldPlayer);
            try
            {
                if (!PauseGameReads())
                {
                    MultiClientManager.AnnounceError("The game was busy reading from the server; try again.");
                    return false;
                }
                byte[] authKey;
                // authKey is filled by DetachForGame; a null return means the target's connection
                // is no longer usable.
                var newInner = target.DetachForGame(out authKey);
                if (newInner == null)
                {
                    MultiClientManager.AnnounceError(target.Name + " lost its connection.");
                    return false;
                }
                byte[] gameResidual = FlushGameBuffer();
                bool firstSwitch = Current == null;
                var oldSession = Current;
                // On the first switch, the player's own live connection becomes a ClientSession,
                // taking over the journal recorded so far, or a new one if recording was off.
                if (firstSwitch)
                {
                    string host; int port;
                    MultiClientManager.TryGetCurrentServer(out host, out port);
                    var journal = _ownJournal ?? new WorldJournal(64L * 1024 * 1024);
                    _ownJournal = null;
                    MainSession = ClientSession.AdoptMain(oldPlayer.name, Main.clientUUID, host, port, myIndex, journal);
                    MainSession.OnChat += MultiClientManager.SessionChatReceived;
                    MainSession.OnStateChanged += MultiClientManager.SessionStateChanged;
                    oldSession = MainSession;
                }
                oldSession.AiEnabled = AiAssistant.Enabled;
                // Stores the cursor position and the world epoch of the session being left, so
                // that a later same-world return replays only frames recorded after this point.
                oldSession.Journal.Cursor = oldSession.Journal.OrderedCount;
                oldSession.Journal.CursorEpoch = WorldEpoch;
                var sidecar = tcp.EvveRen();
                // A dead or closed sidecar cannot run headless, so the old session is marked gone,
                // closed and forgotten.
                if (currentIsDead || sidecar == null || !sidecar.Connected)
                {
                    oldSession.MarkGone("disconnected");
                    try { if (sidecar != null) sidecar.Close(); } catch { }
                    MultiClientManager.Forget(oldSession);
                }
                else
                    oldSession.AttachHeadless(sidecar, gameResidual, oldPlayer);
                // The game now reads from target's connection; the reset flags and timeout keep
                // the connection from being seen as ending or mid-read.
                connection.Socket = new TcpSocket(newInner);
                connection.PendingTermination = false;
                connection.IsReading = false;
                connection.TimeOutTimer = 0;
                if (firstSwitch)
                {
                    _originalPlayer = oldPlayer;
                    _originalIndex = myIndex;
                }
                // The finally clears _replaying even if a replay step throws.
                _replaying = true;
                try
                {
                    if (sameWorld)
                        ApplySameWorld(target, firstSwitch, oldPlayer, myIndex);
                    else
                        RebuildWorld(target);
                }
                finally { _replaying = false; }
                // Fed after the replay, straight into buffer 256.
                if (authKey != null && authKey.Length > 0)
                    NetMessage.ReceiveBytes(authKey, authKey.Length, 256);
                var me = Main.player[Main.myPlayer];
                // Refreshes Main.clientPlayer from the new local player.
                me.clientClone(Main.clientPlayer);
                Main.screenPosition = me.Center - new Vector2(Main.screenWidth, Main.screenHeight) / 2f;
                Netplay.ServerIPText = target.Host;
                Netplay.ListenPort = target.Port;
                AiAssistant.Enabled = target.AiEnabled;
                // Returning home ends the possession: the own journal resumes recording through
                // GameJournal, and Active becomes false.
                if (target == MainSession)
                {
                    _ownJournal = MainSession.Journal;
                    MainSession = null;
                    Current = null;
                    _originalPlayer = null;
                    _originalIndex = -1;
                }
                else
                    Current = target;
                return true;
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                MultiClientManager.AnnounceError("Switch failed: " + e.Message);
                return false;
            }
            finally { HoldReads = false; }
        }
        /// <summary>
        /// Used when the target is on the same server: the world is already loaded, so only the
        /// target's journal frames since its cursor are replayed before the local player is chosen
        /// and placed.
        /// </summary>
        static void ApplySameWorld(ClientSession target, bool firstSwitch, Player oldPlayer, int oldIndex)
        {
            if (firstSwitch)
                Main.player[oldIndex] = MakeRemoteCopy(oldPlayer, oldIndex);
            var j = target.Journal;
            // Example: leaving a session at OrderedCount 120 in epoch 3 stores cursor 120.
            // Returning while WorldEpoch is still 3 replays from frame 120; after a rebuild (epoch
            // 4) it replays from 0.
            int from = j.CursorEpoch == WorldEpoch ? j.Cursor : 0;
            foreach (var frame in j.OrderedFrom(from))
                Feed(frame);
            int index = target.MyIndex;
            if (target == MainSession)
            {
                Main.player[index] = _originalPlayer;
            }
            else if ((target.Template != null && !Main.ServerSideCharacter)
                || Main.player[index] == null || !Main.player[index].active)
            {
                Main.player[index] = target.CreateLocalPlayer();
            }
            var me = Main.player[index];
            // The mount is read before placing and replaying, then reapplied by KeepMount
            // afterwards.
            int mount = MountFor(me, target);
            PlaceLocalPlayer(me, target, index);
            ReplayOwnState(j, index);
            ApplyServerLook(target, index);
            KeepMount(me, mount);
        }
        /// <summary>
        /// Used when the target is on another server. It saves the current map, clears every player
        /// slot and the world, sizes the world from the journal's world-info frame, and replays the
        /// journal in layers: world info, world state, ordered frames, then other players' state.
        /// The local player is set up last.
        /// </summary>
        static void RebuildWorld(ClientSession target)
        {
            var j = target.Journal;
            var info = j.WorldInfo();
            try { MapHelper.SaveMap(); } catch (Exception e) { ClientLog.LogException(e); }
            for (int i = 0; i < 255; i++)
                Main.player[i] = new Player { whoAmI = i };
            // Reads the width and height as 16-bit values at byte offsets 9 and 11 of the info
            // frame.
            Main.maxTilesX = BitConverter.ToInt16(info, 9);
            Main.maxTilesY = BitConverter.ToInt16(info, 11);
            WorldGen.setWorldSize();
            WorldGen.clearWorld();
            // Invalidates every saved cursor, since the world was rebuilt from scratch.
            WorldEpoch++;
            Feed(info);
            foreach (var frame in j.WorldState())
                if (frame != info) Feed(frame);
            foreach (var frame in j.OrderedFrom(0))
                Feed(frame);
            int index = target.MyIndex;
            foreach (var frame in j.PlayerState(-1))
                if (frame.Length > 3 && frame[3] != index) Feed(frame);
            Player me = target == MainSession ? _originalPlayer : target.CreateLocalPlayer();
            Main.player[index] = me;
            int mount = MountFor(me, target);
            PlaceLocalPlayer(me, target, index);
            ReplayOwnState(j, index);
            ApplyServerLook(target, index);
            KeepMount(me, mount);
            try { Main.Map.Load(); } catch (Exception e) { ClientLog.LogException(e); }
            if (j.Overflowed)
                MultiClientManager.Announce("Part of " + target.Host + "'s world was too big to keep; far areas may look empty until you rejoin.");
        }
        /// <summary>
        /// For another session, the character is moved to the session's position and revived. Life
        /// is kept if above 0, else the session's StatLife is used, with a floor of 1; for example,
        /// 0 and 0 give 1. Every placement grants at least 90 ticks of immunity and restarts the
        /// landing guard.
        /// </summary>
        static void PlaceLocalPlayer(Player me, ClientSession target, int index)
        {
            me.whoAmI = index;
            me.active = true;
            if (target != MainSession)
            {
                me.name = target.Name;
                me.position = target.Position;
                me.velocity = Vector2.Zero;
                me.dead = false;
                me.ghost = false;
                me.respawnTimer = 0;
                me.statLife = Math.Max(1, me.statLife > 0 ? me.statLife : target.StatLife);
            }
            me.fallStart = me.fallStart2 = (int)(me.position.Y / 16f);
            me.immune = true;
            me.immuneTime = Math.Max(me.immuneTime, 90);
            _landingGuard = 600;
            _groundedTicks = 0;
            Main.myPlayer = index;
        }
        /// <summary>
        /// Returns −1 for no mount; for the main session it reads the live mount, otherwise the
        /// session's recorded MountType.
        /// </summary>
        static int MountFor(Player me, ClientSession target)
        {
            if (target == MainSession) return me.mount.Active ? me.mount.Type : -1;
            return target.MountType;
        }
        /// <summary>
        /// Reapplies the mount only when it is missing or of a different type, and adds its buff
        /// for 3600 ticks if absent; errors are logged instead of breaking the swap.
        /// </summary>
        static void KeepMount(Player me, int mountType)
        {
            if (mountType < 0) return;
            try
            {
                if (!me.mount.Active || me.mount.Type != mountType)
                    me.mount.SetMount(mountType, me);
                if (me.mount.Active && me.FindBuffIndex(me.mount.BuffType) == -1)
                    me.AddBuff(me.mount.BuffType, 3600, false);
            }
            catch (Exception e) { ClientLog.LogException(e); }
        }
        /// <summary>
        /// Only with server-side characters: it searches the target's journal, then other sessions
        /// on the same host and port, then the player's own journal. It feeds the first matching
        /// frame found, or nothing.
        /// </summary>
        static void ApplyServerLook(ClientSession target, int index)
        {
            if (!Main.ServerSideCharacter || target == MainSession) return;
            var frame = FindLook(target.Journal, index);
            if (frame == null)
            {
                var all = MultiClientManager.All;
                if (MainSession != null) all.Add(MainSession);
                foreach (var other in all)
                {
                    if (other != target && other.Port == target.Port && SameHost(other.Host, target.Host))
                    {
                        frame = FindLook(other.Journal, index);
                        if (frame != null) break;
                    }
                }
            }
            if (frame == null && _ownJournal != null)
                frame = FindLook(_ownJournal, index);
            if (frame != null) Feed(frame);
        }
        static byte[] FindLook(WorldJournal journal, int index)
        {
            if (journal == null) return null;
            // Returns the first frame for that index whose byte at offset 2 is 4.
            return journal.PlayerState(index).FirstOrDefault(f => f[2] == 4);
        }
        /// <summary>
        /// Replays only the target's own frames whose byte at offset 2 is one of the listed values,
        /// in journal order.
        /// </summary>
        static void ReplayOwnState(WorldJournal journal, int index)
        {
            foreach (var frame in journal.PlayerState(index))
            {
                switch (frame[2])
                {
                    case 5:
                    case 16:
                    case 42:
                    case 50:
                    case 147:
                        Feed(frame);
                        break;
                }
            }
        }
        /// <summary>
        /// Each frame is processed at once; a bad frame is logged and skipped, so the rest of a
        /// replay still runs.
        /// </summary>
        static void Feed(byte[] frame)
        {
            try
            {
                NetMessage.ReceiveBytes(frame, frame.Length);
                NetMessage.CheckBytes(256);
            }
            catch (Exception e) { ClientLog.LogException(e); }
        }
        static Player MakeRemoteCopy(Player p, int index)
        {
            Player copy;
            try
            {
                copy = p.SerializedClone();
            }
            catch
            {
                copy = new Player { name = p.name };
                copy.CopyVisuals(p);
            }
            copy.whoAmI = index;
            copy.active = true;
            copy.position = p.position;
            copy.velocity = Vector2.Zero;
            copy.direction = p.direction;
            copy.statLife = p.statLife;
            copy.statLifeMax = p.statLifeMax;
            copy.statLifeMax2 = p.statLifeMax2;
            copy.team = p.team;
            copy.hostile = p.hostile;
            copy.dead = p.dead;
            copy.zone5 = p.zone5;
            if (p.mount.Active)
            {
                try { copy.mount.SetMount(p.mount.Type, copy); }
                catch { }
            }
            return copy;
        }
        /// <summary>
        /// Closes an open chest, NPC chat, sign and the crafting menus, and releases the use button
        /// before the character stops being local. Errors are ignored, so the swap goes on.
        /// </summary>
        static void CloseLocalUi(Player p)
        {
            try
            {
                if (p.chest != -1)
                {
                    p.chest = -1;
                    // Sent after setting chest to -1, followed by a recipe list refresh.
                    NetMessage.SendData(33);
                    Recipe.UpdateRecipeList();
                }
                if (p.talkNPC != -1 || p.sign != -1) Main.CloseNPCChatOrSign(true);
                Main.playerInventory = false;
                Main.editSign = false;
                Main.editChest = false;
                Main.InGuideCraftMenu = false;
                Main.InReforgeMenu = false;
                p.controlUseItem = false;
                p.releaseUseItem = true;
            }
            catch { }
        }
        /// <summary>
        /// Runs when the game leaves the server while a possession may be active. If the own
        /// connection is still in game, the possessed session's connection is handed back to it to
        /// keep running headless. The own connection is then put into Netplay, so the game's
        /// disconnect ends the own link and not the bot's. All possession state is reset in every
        /// case.
        /// </summary>
        public static void OnGameDisconnected()
        {
            try
            {
                var oldSession = Current;
                var main = MainSession;
                if (oldSession != null && main != null && !main.Possessed && main.State == ClientSessionState.InGame)
                {
                    var tcp = Netplay.Connection != null ? Netplay.Connection.Socket as TcpSocket : null;
                    if (tcp != null && PauseGameReads())
                    {
                        var sidecar = tcp.EvveRen();
                        byte[] key;
                        var back = sidecar != null && sidecar.Connected ? main.DetachForGame(out key) : null;
                        if (back != null)
                        {
                            byte[] residual = FlushGameBuffer();
                            Player me = Main.player[Main.myPlayer];
                            oldSession.Journal.Cursor = oldSession.Journal.OrderedCount;
                            // −1 never equals WorldEpoch, so the next switch to this session
                            // replays its journal from 0.
                            oldSession.Journal.CursorEpoch = -1;
                            oldSession.AiEnabled = AiAssistant.Enabled;
                            oldSession.AttachHeadless(sidecar, residual, me);
                            Netplay.Connection.Socket = new TcpSocket(back);
                            // Clearing oldSession keeps the session from being marked gone below.
                            oldSession = null;
                        }
                    }
                }
                // Puts the original character back in its slot, so the game's leave logic acts on
                // the player's own character.
                if (_originalPlayer != null && _originalIndex >= 0)
                {
                    Main.player[_originalIndex] = _originalPlayer;
                    Main.myPlayer = _originalIndex;
                }
                if (main != null)
                {
                    Netplay.ServerIPText = main.Host;
                    Netplay.ListenPort = main.Port;
                }
                _originalPlayer = null;
                _originalIndex = -1;
                Current = null;
                if (oldSession != null)
                {
                    oldSession.MarkGone("left with you");
                    MultiClientManager.Forget(oldSession);
                }
                MainSession = null;
                // If possessing did not switch the connections back, the own connection is closed
                // here.
                if (main != null && !main.Possessed)
                    main.Disconnect("left");
                _ownJournal = null;
                _phase = Phase.None;
                _alpha = 0f;
                _connectionLost = false;
                _lostReason = null;
            }
            catch (Exception e) { ClientLog.LogException(e); }
            finally { HoldReads = false; }
        }
        static Player _originalPlayer;
        enum Phase { None, FadeOut, Hold, FadeIn }
        const int FadeOutTicks = 18;
        const int HoldTicks = 16;
        const int FadeInTicks = 30;
        static Phase _phase = Phase.None;
        static int _timer;
        static ClientSession _target;
        static string _title = "";
        static string _subtitle = "";
        /// <summary>
        /// Read by OnConnectionStarting only, so a change takes effect on the next join.
        /// </summary>
        public static bool RecordOwnWorld = true;
        static float _alpha;
        static readonly Color _sessionColor = new Color(120, 220, 160);
        /// <summary>
        /// Draws the fade overlay with the target's name and subtitle, plus the "Playing as" hint
        /// bar while possessing. The sprite batch is restarted with an identity matrix so positions
        /// are raw viewport pixels; the finally block restores the UI scale matrix the game
        /// expects.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            if (Main.gameMenu || (_alpha <= 0f && (!Active || Main.hideUI))) return;
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Matrix.Identity);
            try
            {
                var vp = spriteBatch.GraphicsDevice.Viewport;
                float w = vp.Width, h = vp.Height;
                float ui = Math.Max(0.5f, Main.UIScale);
                var deathFont = FontAssets.DeathText.Value;
                var mouseFont = FontAssets.MouseText.Value;
                var px = TextureAssets.MagicPixel.Value;
                if (_alpha > 0f)
                {
                    // The dark rectangle extends 64 pixels past each edge of the viewport.
                    spriteBatch.Draw(px, new Rectangle(-64, -64, (int)w + 128, (int)h + 128), new Color(8, 10, 20) * _alpha);
                    // Text appears only after the overlay passes 0.35 alpha; for example, _alpha
                    // 0.675 gives text alpha 0.5.
                    float textAlpha = MathHelper.Clamp((_alpha - 0.35f) / 0.65f, 0f, 1f);
                    if (textAlpha > 0f)
                    {
                        // During FadeIn the text drifts upward, by up to 14 pixels times the UI
                        // scale.
                        float drift = _phase == Phase.FadeIn ? (1f - _alpha) * -14f * ui : 0f;
                        var s = new Vector2(0.9f * ui);
                        var subSize = ChatManager.GetStringSize(mouseFont, L10n.T(_subtitle), s);
                        var nameSize = ChatManager.GetStringSize(deathFont, L10n.T(_title), s);
                        var center = new Vector2(w / 2f, h / 2f + drift);
                        ChatManager.DrawColorCodedStringWithShadow(spriteBatch, mouseFont, L10n.T(_subtitle),
                            center + new Vector2(-subSize.X / 2f, -nameSize.Y / 2f - subSize.Y - 2f),
                            new Color(170, 180, 200) * textAlpha, 0f, Vector2.Zero, s);
                        ChatManager.DrawColorCodedStringWithShadow(spriteBatch, deathFont, L10n.T(_title),
                            center - nameSize / 2f, _sessionColor * textAlpha, 0f, Vector2.Zero, s);
                    }
                }
                // The hint fades in as the overlay fades out, using 1 − _alpha as its alpha.
                if (Active && _alpha < 1f && !Main.hideUI)
                {
                    string hint = "Playing as " + Current.Name + "   [c/9AA7BE:.bot return  -  back to " + OriginalName + "]";
                    var s = new Vector2(0.75f * ui);
                    var size = ChatManager.GetStringSize(mouseFont, L10n.T(hint), s);
                    var pos = new Vector2(w / 2f - size.X / 2f, h - size.Y - 14 * ui);
                    float a = 1f - _alpha;
                    Utils.DrawInvBG(spriteBatch, new Rectangle((int)(pos.X - 12 * ui), (int)(pos.Y - 5 * ui), (int)(size.X + 24 * ui), (int)(size.Y + 8 * ui)), new Color(20, 28, 60) * (0.8f * a));
                    ChatManager.DrawColorCodedStringWithShadow(spriteBatch, mouseFont, L10n.T(hint), pos, _sessionColor * a, 0f, Vector2.Zero, s);
                }
            }
            finally
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, Main.UIScaleMatrix);
            }
        }
    }
}
