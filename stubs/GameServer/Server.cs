// Stand-in for a game server (the game's server is not rebuilt): a TCP server on 127.0.0.1 that lets
// clients join a blank world in the game's framing (two length bytes, a type byte, the body) and
// hands their own packets on to each other (their item slots, life, buffs and zones also to those who join later):
// players, movement, zones, hurts, tile edits, chat, and the IxbeLia
// pipe (packet 250), which it also answers to say that it carries it. Options: a password, a
// server-side character that it sends on join, map requests left unanswered after the first
// (as TShock does), and the one release whose clients it lets in.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public sealed class Server : IDisposable
    {
        public const byte PipePacket = 250;

        public string Password = "";
        /// <summary>The release a client's hello must name ("Terraria" and the number); 0 lets any in.</summary>
        public int Release;
        public string WorldName = "Stand-in World";
        public int Width = 4200, Height = 1200;
        /// <summary>Characters are the server's: each player gets its slots from the server on joining.</summary>
        public bool ServerSideCharacters;
        /// <summary>Off: only the first map request of a join is answered.</summary>
        public bool AnswersMapRequests = true;
        /// <summary>Tile edits (place, kill, liquid, paint) the clients sent.</summary>
        public int TileEdits;
        /// <summary>Every chat line said, as "name: text".</summary>
        public readonly List<string> ChatLog = new List<string>();

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public int SpawnX => Width / 2;
        public int SpawnY => Height / 4;

        private sealed class Client
        {
            public TcpClient Tcp;
            public int Slot;
            public string Name = "";
            public bool Joined, Spawned, GotWorld;
            public byte[] Info;
            /// <summary>The player's last item slots, life, mana, buffs and zones (packets 5, 16, 42, 50, 36), keyed by type and slot, for those who join later.</summary>
            public readonly Dictionary<int, byte[]> Kept = new Dictionary<int, byte[]>();
            public readonly object WriteLock = new object();
        }

        private readonly TcpListener _listener;
        private readonly Client[] _slots = new Client[255];
        private volatile bool _stopped;

        public Server(int port)
        {
            // Binds only to the loopback address, so clients on other machines cannot join; the
            // game's own server listens on every address by default.
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public Server Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "Game server stand-in" }.Start();
            new Thread(KeepAlive) { IsBackground = true, Name = "Game server stand-in time" }.Start();
            return this;
        }

        public static void Main(string[] args)
        {
            int port = 7777;
            var options = new Server(0);
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                case "-port": port = int.Parse(args[++i]); break;
                case "-password": options.Password = args[++i]; break;
                case "-world": options.WorldName = args[++i]; break;
                case "-ssc": options.ServerSideCharacters = true; break;
                case "-nomap": options.AnswersMapRequests = false; break;
                case "-release": options.Release = int.Parse(args[++i]); break;
                default: Console.WriteLine("Usage: GameServer.exe [-port N] [-password P] [-world NAME] [-ssc] [-nomap] [-release N]"); return;
                }
            }
            var server = new Server(port)
            {
                Password = options.Password, WorldName = options.WorldName,
                ServerSideCharacters = options.ServerSideCharacters, AnswersMapRequests = options.AnswersMapRequests, Release = options.Release,
            }.Start();
            Console.WriteLine("Game server stand-in on 127.0.0.1:" + server.Port + ", world " + server.WorldName);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
            lock (_slots)
                foreach (Client c in _slots.Where(c => c != null))
                    c.Tcp.Close();
        }

        /// <summary>The names of the players in the world.</summary>
        public List<string> Players()
        {
            lock (_slots)
                return _slots.Where(c => c != null && c.Spawned).Select(c => c.Name).ToList();
        }

        private void Accept()
        {
            while (!_stopped)
            {
                TcpClient tcp;
                try { tcp = _listener.AcceptTcpClient(); }
                catch { return; }
                Client client;
                lock (_slots)
                {
                    int slot = Array.IndexOf(_slots, null);
                    if (slot < 0) { tcp.Close(); continue; }
                    client = _slots[slot] = new Client { Tcp = tcp, Slot = slot };
                }
                new Thread(() => Read(client)) { IsBackground = true, Name = "Game server stand-in client " + client.Slot }.Start();
            }
        }

        /// <summary>Twice a second the world's state goes to everyone in it, as a live server is never a
        /// second silent (a client takes a second's silence for a server that has stopped answering).</summary>
        private void KeepAlive()
        {
            while (!_stopped)
            {
                Thread.Sleep(500);
                foreach (Client c in Spawned()) SendWorld(c);
            }
        }

        private void Read(Client client)
        {
            try
            {
                var reader = new BinaryReader(client.Tcp.GetStream());
                while (!_stopped)
                {
                    int length = reader.ReadUInt16();
                    if (length < 3) break;
                    byte type = reader.ReadByte();
                    byte[] body = reader.ReadBytes(length - 3);
                    if (body.Length < length - 3) break;
                    Handle(client, type, body);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            Leave(client);
        }

        private void Handle(Client c, byte type, byte[] body)
        {
            var r = new BinaryReader(new MemoryStream(body), Encoding.UTF8);
            switch (type)
            {
            case 1:
                if (Release != 0 && r.ReadString() != "Terraria" + Release) Kick(c, "You are not using the same version as this server.");
                else if (Password.Length > 0) Send(c, 37);
                else Welcome(c);
                break;
            case 38:
                if (r.ReadString() == Password) Welcome(c);
                else Kick(c, "Incorrect password.");
                break;
            case 4:
                if (!c.Joined) return;
                body[0] = (byte)c.Slot;
                r.ReadBytes(3);
                c.Name = r.ReadString();
                c.Info = body;
                if (c.Spawned) Others(c, 4, body);
                break;
            case 6:
                if (!c.Joined) return;
                SendWorld(c);
                break;
            case 8:
                if (!c.Joined) return;
                int x = r.ReadInt32(), y = r.ReadInt32();
                bool first = !c.GotWorld;
                c.GotWorld = true;
                if (first || AnswersMapRequests)
                    SendSections(c, x < 0 ? SpawnX : x, y < 0 ? SpawnY : y);
                if (first) Send(c, 49);
                break;
            case 12:
                if (!c.Joined) return;
                body[0] = (byte)c.Slot;
                Spawn(c, body);
                break;
            case 5:
            case 13:
            case 16:
            case 36:
            case 42:
            case 50:
            case 117:
                if (!c.Joined || body.Length == 0) return;
                // A hurt packet names whom the sender hurt: another player, in PvP.
                if (type != 117) body[0] = (byte)c.Slot;
                if (type != 13 && type != 117)
                    lock (c.Kept) c.Kept[type << 16 | (type == 5 && body.Length > 2 ? BitConverter.ToUInt16(body, 1) : 0)] = body;
                if (c.Spawned) Others(c, type, body);
                break;
            case 17:
            case 48:
            case 63:
            case 64:
                Interlocked.Increment(ref TileEdits);
                if (c.Spawned) Others(c, type, body);
                break;
            case 82:
                if (!c.Spawned || r.ReadUInt16() != 1 || r.ReadString() != "Say") return;
                Say(c.Slot, r.ReadString());
                break;
            case PipePacket:
                if (!c.Joined || body.Length < 2) return;
                Pipe(c, body[0], body[1], body.Skip(2).ToArray());
                break;
            }
        }

        private void Welcome(Client c)
        {
            c.Joined = true;
            Send(c, 3, new[] { (byte)c.Slot });
        }

        private void SendWorld(Client c)
        {
            // The game's own world info runs on after the world's name with many more fields; this
            // body ends there.
            Send(c, 7, Write(w =>
            {
                w.Write(0);
                w.Write((byte)(ServerSideCharacters ? 64 : 0));
                w.Write((byte)0);
                w.Write((short)Width);
                w.Write((short)Height);
                w.Write((short)SpawnX);
                w.Write((short)SpawnY);
                w.Write((short)(Height / 4));
                w.Write((short)(Height / 3));
                w.Write(WorldName.GetHashCode());
                w.Write(WorldName);
            }));
        }

        /// <summary>The map around a tile: two sections left, three right, one up and two down.</summary>
        private void SendSections(Client c, int x, int y)
        {
            int sx = Clamp(x / 200, 0, Width / 200 - 1), sy = Clamp(y / 150, 0, Height / 150 - 1);
            int left = Math.Max(0, sx - 2), right = Math.Min(Width / 200 - 1, sx + 3);
            int top = Math.Max(0, sy - 1), bottom = Math.Min(Height / 150 - 1, sy + 2);
            for (int i = left; i <= right; i++)
                for (int j = top; j <= bottom; j++)
                    Send(c, 10, Section(i * 200, j * 150, 200, 150));
            Send(c, 11, Write(w => { w.Write((short)left); w.Write((short)top); w.Write((short)right); w.Write((short)bottom); }));
        }

        /// <summary>A blank section: its place and size, deflated as the game sends sections.</summary>
        private static byte[] Section(int x, int y, int width, int height)
        {
            // Carries only these four values and no tiles, so every section arrives empty; the
            // game's sections go on with the tiles of that area.
            var stream = new MemoryStream();
            using (var deflate = new DeflateStream(stream, CompressionMode.Compress, true))
            using (var w = new BinaryWriter(deflate))
            {
                w.Write(x);
                w.Write(y);
                w.Write((short)width);
                w.Write((short)height);
            }
            return stream.ToArray();
        }

        private void Spawn(Client c, byte[] spawn)
        {
            List<Client> others;
            lock (_slots)
            {
                c.Spawned = true;
                others = _slots.Where(o => o != null && o != c && o.Spawned).ToList();
            }
            foreach (Client o in others)
            {
                if (c.Info != null) Send(o, 4, c.Info);
                Send(o, 14, new[] { (byte)c.Slot, (byte)1 });
                Send(o, 12, spawn);
                if (o.Info != null) Send(c, 4, o.Info);
                Send(c, 14, new[] { (byte)o.Slot, (byte)1 });
                Replay(c, o);
                Replay(o, c);
            }
            if (!ServerSideCharacters) return;
            // The server's character: a slot packet for each of the first inventory slots.
            for (int slot = 0; slot < 12; slot++)
            {
                // Slot n gets one item of type n + 1 (slot 0 type 1, slot 11 type 12), stack 1 and
                // prefix 0, rather than the items of a character kept for the player on the
                // server.
                int itemType = slot + 1;
                Send(c, 5, Write(w => { w.Write((byte)c.Slot); w.Write((short)slot); w.Write((short)1); w.Write((byte)0); w.Write((short)itemType); }));
            }
        }

        private void Say(int author, string text)
        {
            string name;
            lock (_slots) name = _slots[author]?.Name ?? "";
            lock (ChatLog) ChatLog.Add(name + ": " + text);
            byte[] body = Write(w => { w.Write((ushort)1); w.Write((byte)author); w.Write(text); w.Write((byte)255); w.Write((byte)255); w.Write((byte)255); });
            foreach (Client o in Spawned()) Send(o, 82, body);
        }

        private void Pipe(Client from, int to, byte channel, byte[] data)
        {
            if (channel == 0)
            {
                if (to == 255) Send(from, PipePacket, new byte[] { 255, 0, 0 });
                return;
            }
            byte[] body = new byte[3 + data.Length];
            body[0] = (byte)from.Slot;
            body[1] = channel;
            body[2] = (byte)(to == 255 ? 1 : 0);
            Buffer.BlockCopy(data, 0, body, 3, data.Length);
            if (to == 255) Others(from, PipePacket, body);
            else
            {
                Client target;
                lock (_slots) target = to < _slots.Length ? _slots[to] : null;
                if (target != null && target.Joined) Send(target, PipePacket, body);
            }
        }

        private void Kick(Client c, string reason)
        {
            Send(c, 2, Write(w => w.Write(reason)));
            ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(200); c.Tcp.Close(); });
        }

        private void Leave(Client c)
        {
            bool wasSpawned;
            lock (_slots)
            {
                if (_slots[c.Slot] != c) return;
                _slots[c.Slot] = null;
                wasSpawned = c.Spawned;
            }
            try { c.Tcp.Close(); } catch { }
            if (wasSpawned)
                foreach (Client o in Spawned()) Send(o, 14, new[] { (byte)c.Slot, (byte)0 });
        }

        /// <summary>Hands what one player keeps on to another.</summary>
        private static void Replay(Client from, Client to)
        {
            KeyValuePair<int, byte[]>[] kept;
            lock (from.Kept) kept = from.Kept.ToArray();
            foreach (KeyValuePair<int, byte[]> packet in kept) Send(to, (byte)(packet.Key >> 16), packet.Value);
        }

        private List<Client> Spawned()
        {
            lock (_slots) return _slots.Where(o => o != null && o.Spawned).ToList();
        }

        private void Others(Client from, byte type, byte[] body)
        {
            List<Client> others;
            lock (_slots) others = _slots.Where(o => o != null && o != from && (o.Spawned || type == PipePacket && o.Joined)).ToList();
            foreach (Client o in others) Send(o, type, body);
        }

        private static void Send(Client c, byte type, byte[] body = null)
        {
            body = body ?? new byte[0];
            byte[] packet = new byte[3 + body.Length];
            packet[0] = (byte)(packet.Length & 0xFF);
            packet[1] = (byte)(packet.Length >> 8);
            packet[2] = type;
            Buffer.BlockCopy(body, 0, packet, 3, body.Length);
            try
            {
                lock (c.WriteLock) c.Tcp.GetStream().Write(packet, 0, packet.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        private static byte[] Write(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream, Encoding.UTF8);
            write(w);
            w.Flush();
            return stream.ToArray();
        }

        private static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
    }
}
