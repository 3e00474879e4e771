using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.MultiClient
{
    public enum ClientSessionState { Disconnected, Connecting, Joining, InGame }

    /// <summary>
    /// One bot: a headless client of its own on a server, over a <see cref="ClientConnection"/>. It
    /// joins as its character (the game's join: hello, password, player, world, map, spawn), keeps the
    /// server's packets in its <see cref="Journal"/>, and does what it is told: say things, follow,
    /// move, wear an outfit and buffs, fight in PvP. Packets are read on the connection's thread; chat
    /// and state changes reach the game on its own thread through <see cref="Update"/>.
    /// </summary>
    public sealed class ClientSession
    {
        /// <summary>The author of the server's own chat lines.</summary>
        private const int ServerAuthor = 255;

        public readonly int Index;
        public string Name;
        public string Uuid;
        public string Host = "";
        public int Port = 7777;
        /// <summary>The server's password it joins with (null: none).</summary>
        internal string Password;
        /// <summary>The memory of the AI that answers for it.</summary>
        internal readonly Assistant.AiAssistant.Agent Agent = new Assistant.AiAssistant.Agent();

        public volatile ClientSessionState State = ClientSessionState.Disconnected;
        public string StatusText = "Not connected";
        public int MyIndex = -1;
        public bool Spawned;
        public Vector2 Position;
        public int StatLife = 100;
        public bool Dead => Spawned && StatLife <= 0;

        /// <summary>The character it plays, and the file it came from (null: a new character).</summary>
        public Player Template;
        public string TemplatePath;
        public int MountType => Template != null && Template.mount.Active ? Template.mount.Type : -1;

        /// <summary>What the server sent this connection, for rebuilding its world.</summary>
        public WorldJournal Journal = new WorldJournal(16L * 1024 * 1024);

        /// <summary>Set: a hidden join that only fetches the map around this tile, then leaves.</summary>
        public Point? MapOnly;

        /// <summary>The map of a <see cref="MapOnly"/> join has arrived (raised on the connection's thread).</summary>
        public event Action<ClientSession> OnMapReceived;
        /// <summary>A chat line it heard: the speaker's name and the text.</summary>
        public event Action<ClientSession, string, string> OnChat;
        public event Action<ClientSession> OnStateChanged;

        // Set membership and behaviour.
        public string SetId;
        public BotMember Member;
        public BotScript Script;
        internal int Joins, ScriptJoin;
        public bool IsPixie;
        public bool Hostile { get; private set; }
        public bool AiEnabled;
        public bool FightOverride;
        public int WorkBuff { get; private set; }
        public int WorkMount => WorkBuff > 0 ? MountType : -1;
        public bool InOutfit { get; private set; }
        public bool OutfitIntact => InOutfit && !_outfitBroken;

        // Flags.
        public bool Pasting;
        public bool InMultiPaste;
        public bool TShockDisabled => DateTime.UtcNow < _disabledUntil;
        public bool Possessed { get; private set; }
        public bool IsMainSession { get; private set; }
        public bool UserRemoved;

        public bool IsConnected => _connection != null && _connection.IsConnected;

        private ClientConnection _connection;
        private readonly string[] _names = new string[256];
        private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();
        private DateTime _disabledUntil = DateTime.MinValue;
        private DateTime _buffsAt = DateTime.MinValue;
        private bool _outfitBroken;
        private int[] _outfit;
        private int _follow = -1;
        private int _moveTimer;

        public ClientSession(int index, string name, string uuid)
        {
            Index = index;
            Name = name ?? "";
            Uuid = string.IsNullOrEmpty(uuid) ? Guid.NewGuid().ToString() : uuid;
            Template = new Player { name = Name };
        }

        /// <summary>The game's own connection as a session, when you first play as a bot: it stays in the
        /// world headless (see <see cref="AttachHeadless"/>) while you are away.</summary>
        public static ClientSession AdoptMain(string name, string uuid, string host, int port, int index, WorldJournal journal)
        {
            return new ClientSession(-1, name, uuid)
            {
                Host = host, Port = port, MyIndex = index, Journal = journal ?? new WorldJournal(64L * 1024 * 1024),
                IsMainSession = true, Spawned = true, State = ClientSessionState.InGame, StatusText = "In game",
            };
        }

        /// <summary>A player to play as this bot in the game: its character, at its place.</summary>
        public Player CreateLocalPlayer()
        {
            Player player;
            try { player = Template.SerializedClone(); }
            catch { player = new Player(); }
            player.name = Name;
            player.whoAmI = MyIndex;
            player.active = true;
            player.position = Position;
            player.statLife = Math.Max(1, StatLife);
            return player;
        }

        // ---- connection ----

        /// <summary>Joins a server, on a thread of its own; a null password is none.</summary>
        public void Connect(string host, int port, string password)
        {
            Disconnect(null);
            Host = host ?? "";
            Port = port;
            Password = password;
            Spawned = false;
            MyIndex = -1;
            Journal = new WorldJournal(16L * 1024 * 1024);
            SetState(ClientSessionState.Connecting, "Connecting to " + Host + ":" + Port);
            var connection = new ClientConnection();
            connection.OnPacket += (type, body) => Receive(connection, type, body);
            connection.OnClosed += reason => Closed(connection, reason);
            _connection = connection;
            new Thread(() =>
            {
                try
                {
                    connection.Connect(Host, Port);
                }
                catch (Exception e)
                {
                    if (_connection == connection)
                        SetState(ClientSessionState.Disconnected, "Can't connect: " + e.Message);
                    return;
                }
                Send(1, w => w.Write(NetMessage.Release));
            }) { IsBackground = true, Name = "IxbeLia Session Connect" }.Start();
        }

        public void Disconnect(string reason)
        {
            ClientConnection connection = _connection;
            _connection = null;
            connection?.Close(reason);
            Spawned = false;
            if (reason != null || State != ClientSessionState.Disconnected)
                SetState(ClientSessionState.Disconnected, reason ?? "Left");
        }

        /// <summary>Takes it out of the game for good, saying why.</summary>
        public void MarkGone(string reason)
        {
            _connection = null;
            Possessed = false;
            Spawned = false;
            SetState(ClientSessionState.Disconnected, reason);
        }

        /// <summary>Hands its connection to the game, to play as it; <paramref name="rest"/> holds what the
        /// server sent past the last whole packet.</summary>
        public TcpClient DetachForGame(out byte[] rest)
        {
            rest = new byte[0];
            ClientConnection connection = _connection;
            if (connection == null)
                return null;
            TcpClient tcp = connection.Detach(out rest);
            if (tcp == null)
                return null;
            _connection = null;
            Possessed = true;
            return tcp;
        }

        /// <summary>Takes over a connection that is in the world (the game's, when you leave it for another
        /// session), with the bytes already read from it and the player it was.</summary>
        public void AttachHeadless(TcpClient tcp, byte[] rest, Player player)
        {
            var connection = new ClientConnection();
            connection.OnPacket += (type, body) => Receive(connection, type, body);
            connection.OnClosed += reason => Closed(connection, reason);
            _connection = connection;
            Possessed = false;
            Spawned = true;
            if (player != null)
            {
                Position = player.position;
                StatLife = player.statLife;
            }
            SetState(ClientSessionState.InGame, "In game");
            connection.Adopt(tcp, rest);
        }

        private void Closed(ClientConnection connection, string reason)
        {
            if (_connection != connection)
                return;
            _connection = null;
            Spawned = false;
            SetState(ClientSessionState.Disconnected, string.IsNullOrEmpty(reason) ? "Lost connection" : reason);
        }

        private void SetState(ClientSessionState state, string status)
        {
            State = state;
            StatusText = status;
            _events.Enqueue(() => OnStateChanged?.Invoke(this));
        }

        // ---- the game's join, on the connection's thread ----

        private void Receive(ClientConnection connection, byte type, byte[] body)
        {
            if (connection != _connection)
                return;
            Journal.Record(type, body, 0, body.Length);
            var r = new BinaryReader(new MemoryStream(body), Encoding.UTF8);
            switch (type)
            {
            case 2:
                string reason = r.ReadString();
                if (reason.IndexOf("disabled", StringComparison.OrdinalIgnoreCase) >= 0)
                    _disabledUntil = DateTime.UtcNow.AddSeconds(10);
                Disconnect("Kicked: " + reason);
                break;
            case 3:
                MyIndex = r.ReadByte();
                SetState(ClientSessionState.Joining, "Joining");
                SendPlayer();
                Send(6, w => { });
                break;
            case 37:
                if (string.IsNullOrEmpty(Password))
                    Disconnect("The server needs a password");
                else
                    Send(38, w => w.Write(Password));
                break;
            case 7:
                if (Spawned || State != ClientSessionState.Joining || _askedMap)
                    break;
                _askedMap = true;
                Point at = MapOnly ?? new Point(-1, -1);
                Send(8, w => { w.Write(at.X); w.Write(at.Y); });
                break;
            case 49:
                if (MapOnly != null)
                {
                    OnMapReceived?.Invoke(this);
                    Disconnect("Map received");
                    break;
                }
                SpawnNow();
                break;
            case 4:
                int who = r.ReadByte();
                r.ReadBytes(2);
                _names[who] = r.ReadString();
                break;
            case 13:
                int moved = r.ReadByte();
                r.ReadBytes(5);
                if (moved == MyIndex)
                    Position = new Vector2(r.ReadSingle(), r.ReadSingle());
                break;
            case 16:
                if (r.ReadByte() == MyIndex)
                    StatLife = r.ReadInt16();
                break;
            case 5:
                if (r.ReadByte() == MyIndex && _outfit != null && InOutfit)
                {
                    int slot = r.ReadInt16();
                    r.ReadInt16();
                    r.ReadByte();
                    int item = r.ReadInt16();
                    int part = Array.IndexOf(OutfitSlots, slot);
                    if (part >= 0 && _outfit[part] != item)
                        _outfitBroken = true;
                }
                break;
            case 82:
                if (r.ReadUInt16() != 1)
                    break;
                int author = r.ReadByte();
                string text = r.ReadString();
                if (author == ServerAuthor && text.IndexOf("disabled", StringComparison.OrdinalIgnoreCase) >= 0)
                    _disabledUntil = DateTime.UtcNow.AddSeconds(10);
                string speaker = author == ServerAuthor ? "" : _names[author] ?? "";
                _events.Enqueue(() => OnChat?.Invoke(this, speaker, text));
                break;
            }
        }

        private bool _askedMap;

        private void SpawnNow()
        {
            Send(12, w => { w.Write((byte)MyIndex); w.Write((short)-1); w.Write((short)-1); });
            Spawned = true;
            Joins++;
            SetState(ClientSessionState.InGame, "In game");
        }

        /// <summary>Who it is: its look, name, id, life and mana, buffs, and its first inventory slots.</summary>
        private void SendPlayer()
        {
            _askedMap = false;
            Player t = Template;
            Send(4, w => { w.Write((byte)MyIndex); w.Write((byte)t.skinVariant); w.Write((byte)t.hair); w.Write(Name); });
            Send(68, w => w.Write(Uuid));
            Send(16, w => { w.Write((byte)MyIndex); w.Write((short)Math.Max(1, t.statLife)); w.Write((short)t.statLifeMax); });
            Send(42, w => { w.Write((byte)MyIndex); w.Write((short)t.statMana); w.Write((short)t.statManaMax); });
            ResendBuffs();
            for (int slot = 0; slot < 10; slot++)
                SendSlot(slot, t.inventory[slot]);
        }

        // ---- sending ----

        /// <summary>A whole packet (length, type, body) through its connection.</summary>
        public void SendRaw(byte[] packet) => _connection?.Send(packet);

        private void Send(byte type, Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream, Encoding.UTF8);
            w.Write((ushort)0);
            w.Write(type);
            body(w);
            w.Flush();
            byte[] packet = stream.ToArray();
            packet[0] = (byte)(packet.Length & 0xFF);
            packet[1] = (byte)(packet.Length >> 8);
            SendRaw(packet);
        }

        private void SendSlot(int slot, Item item)
        {
            item = item ?? new Item();
            Send(5, w => { w.Write((byte)MyIndex); w.Write((short)slot); w.Write((short)item.stack); w.Write(item.prefix); w.Write((short)item.type); });
        }

        /// <summary>Says a line in the server's chat (commands with '/' too).</summary>
        public void Say(string text)
        {
            if (State == ClientSessionState.InGame)
                Send(82, w => { w.Write((ushort)1); w.Write("Say"); w.Write(text ?? ""); });
        }

        private void SendPosition()
        {
            if (State == ClientSessionState.InGame && MyIndex >= 0)
                Send(13, w => { w.Write((byte)MyIndex); w.Write(new byte[4]); w.Write((byte)0); w.Write(Position.X); w.Write(Position.Y); });
        }

        // ---- what it does ----

        /// <summary>Walks after a player of your world (-1: stays).</summary>
        public void Follow(int player) => _follow = player;

        public void TeleportTo(Player player)
        {
            if (player != null)
                PlaceAt(player.position);
        }

        public void PlaceAt(Vector2 position)
        {
            Position = position;
            SendPosition();
        }

        public void SetHostile(bool hostile)
        {
            Hostile = hostile;
            Send(30, w => { w.Write((byte)MyIndex); w.Write(hostile); });
        }

        /// <summary>Its buffs again: the Pixie's, the work buff, and its character's own.</summary>
        public void ResendBuffs()
        {
            _buffsAt = DateTime.UtcNow;
            if (MyIndex < 0)
                return;
            Send(50, w =>
            {
                w.Write((byte)MyIndex);
                if (IsPixie && BotSets.PixieBuff > 0) w.Write((ushort)BotSets.PixieBuff);
                if (WorkBuff > 0) w.Write((ushort)WorkBuff);
                foreach (int buff in Template.buffType.Where(b => b > 0))
                    w.Write((ushort)buff);
            });
        }

        /// <summary>Sends its buffs again before they would run out on the server.</summary>
        public void KeepOwnBuffs()
        {
            if (State == ClientSessionState.InGame && DateTime.UtcNow - _buffsAt > TimeSpan.FromSeconds(50))
                ResendBuffs();
        }

        public void SetWorkBuff(int buff)
        {
            WorkBuff = Math.Max(0, buff);
            ResendBuffs();
        }

        /// <summary>The vanity head, body and legs slots and their dyes.</summary>
        private static readonly int[] OutfitSlots = { PlayerItemSlotID.Armor0 + 10, PlayerItemSlotID.Armor0 + 11, PlayerItemSlotID.Armor0 + 12 };

        public void WearOutfit(int head, int body, int legs, int dye)
        {
            _outfit = new[] { head, body, legs };
            InOutfit = true;
            _outfitBroken = false;
            for (int i = 0; i < 3; i++)
            {
                var item = new Item();
                item.SetDefaults(_outfit[i]);
                SendSlot(OutfitSlots[i], item);
                var dyeItem = new Item();
                dyeItem.SetDefaults(dye);
                SendSlot(PlayerItemSlotID.Dye0 + i, dyeItem);
            }
        }

        /// <summary>Its own vanity and dyes again.</summary>
        public void TakeOffOutfit()
        {
            InOutfit = false;
            _outfit = null;
            for (int i = 0; i < 3; i++)
            {
                SendSlot(OutfitSlots[i], Template.armor[10 + i]);
                SendSlot(PlayerItemSlotID.Dye0 + i, Template.dye[i]);
            }
        }

        /// <summary>Every update, on the game's thread: its chat and state changes, and its moves.</summary>
        public void Update()
        {
            while (_events.TryDequeue(out Action raise))
            {
                try { raise(); }
                catch (Exception e) { ClientLog.LogException(e); }
            }
            if (State != ClientSessionState.InGame || Possessed || !Possession.IsOnMyServer(this))
                return;
            Vector2? goal = null;
            if (IsPixie && BotSets.YourTarget != null)
                goal = BotSets.YourTarget.Center;
            else if (IsPixie && BotSets.YourPlayerTarget != null)
                goal = BotSets.YourPlayerTarget.Center;
            else if (_follow >= 0 && _follow < Main.maxPlayers && Main.player[_follow].active)
                goal = Main.player[_follow].position + new Vector2(-32 * (1 + Index % 4), 0);
            if (goal == null)
                return;
            Vector2 way = goal.Value - Position;
            if (way.Length() < 48f)
                return;
            Position += way.Length() > 600f ? way : way * (8f / way.Length());
            if (++_moveTimer % 3 == 0)
                SendPosition();
        }
    }
}
