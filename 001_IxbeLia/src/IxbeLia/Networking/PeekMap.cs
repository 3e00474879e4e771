using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.MultiClient;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.GameContent.UI.States;
using Terraria.Net;
using Terraria.Net.Sockets;

namespace IxbeLia.Networking
{
    /// <summary>
    /// More of the map for a peeking client, asked for per area. If the server doesn't answer the
    /// request, each area is fetched by a hidden extra join instead and its map packets are taken over.
    /// </summary>
    public static class PeekMap
    {
        const byte MapRequestPacket = 8;
        const int AnswerTimeoutTicks = 240;
        const int RequestCooldownTicks = 30;
        const int FetchTimeoutTicks = 1200;
        const int MaxFetchFailures = 3;
        const int TileFramesPerTick = 8;
        const string NoMoreMap = "The hidden joins for the map keep failing on this server, no more of the map is asked for.";
        public const string Commands = ".peekmap [x y | all | stop]   .peekfollow   .peekwlddown   .revmap   .peektalk [name]";

        /// <summary>Refresh what is around the camera as it moves, on top of what's being asked for.</summary>
        [Setting("PeekFollowMap")] public static bool Follow = true;

        static bool? _serverAnswersAgain;
        static readonly List<Point> _pending = new List<Point>();
        static Point _waiting;
        static int _waitTimer;
        static int _cooldown;
        static bool _announceDone;

        static ClientSession _fetch;
        //filled from the fetch's callback, emptied a few packets a tick by PutArrivedSections
        static readonly ConcurrentQueue<byte[]> _arrived = new ConcurrentQueue<byte[]>();
        static bool _fetchGotMap;
        static int _fetchTimer;
        static int _fetchFailures;

        /// <summary>Areas still waiting to be asked for.</summary>
        public static int AreasLeft { get { return _pending.Count; } }

        /// <summary>An area is waiting to be asked for, or one asked for hasn't come yet.</summary>
        public static bool Asking { get { return _pending.Count > 0 || _waitTimer > 0 || _fetch != null; } }

        /// <summary>Map sections the client currently has.</summary>
        public static int LoadedSections
        {
            get
            {
                return Main.sectionManager == null ? 0 :
                    AllSections().Count(section => Main.sectionManager.SectionLoaded(section.X, section.Y));
            }
        }

        public static int TotalSections { get { return Main.maxSectionsX * Main.maxSectionsY; } }

        public static void OnConnectionStarting()
        {
            _fetch?.Disconnect("peek ended");
            _fetch = null;
            _fetchFailures = 0;
            while (_arrived.TryDequeue(out byte[] unread)) { }
            _pending.Clear();
            _serverAnswersAgain = null;
            _waitTimer = 0;
            _cooldown = 0;
            _announceDone = false;
        }

        public static void Update()
        {
            if (!PeekJoin.Active) return;
            PutArrivedSections();
            if (_waitTimer > 0)
            {
                WaitForAnswer();
                return;
            }
            if (_fetch != null)
            {
                WatchFetch();
                return;
            }
            if (_cooldown > 0) { _cooldown--; return; }
            _pending.RemoveAll(AreaLoaded);
            if (_pending.Count > 0)
            {
                Ask(_pending[0]);
                return;
            }
            if (_announceDone)
            {
                _announceDone = false;
                ClientChat.Info("Map: " + LoadedSections + " of " + TotalSections + " sections.");
            }
            // The camera is in the world only once it is entered: while joining, the sections are the last world's.
            if (Follow && !Main.gameMenu)
            {
                Point camera = CameraTile();
                if (!AreaLoaded(camera))
                    Ask(camera);
            }
        }

        static void Ask(Point point)
        {
            _cooldown = RequestCooldownTicks;
            if (_serverAnswersAgain == false)
            {
                if (_fetchFailures < MaxFetchFailures)
                {
                    _pending.Remove(point);
                    Fetch(point);
                }
                return;
            }
            _waiting = point;
            _waitTimer = AnswerTimeoutTicks;
            NetMessage.SendData(MapRequestPacket, number: point.X, number2: point.Y,
                number3: Main.LocalPlayer.team);
        }

        /// <summary>
        /// If the asked area arrives, the server answers requests; if the wait runs out, the map
        /// comes from hidden joins from then on.
        /// </summary>
        static void WaitForAnswer()
        {
            if (AreaLoaded(_waiting))
            {
                _waitTimer = 0;
                _serverAnswersAgain = true;
                _pending.Remove(_waiting);
                return;
            }
            if (--_waitTimer > 0) return;
            _serverAnswersAgain = false;
            ClientChat.Notice("This server sends the map only with a join (TShock): it comes from hidden joins in the background now.");
        }

        static void Fetch(Point point)
        {
            _fetch = new ClientSession(0, "Peek" + Main.rand.Next(1000, 10000), Guid.NewGuid().ToString())
            {
                MapOnly = point
            };
            _fetch.OnMapReceived += done =>
            {
                foreach (byte[] packet in done.Journal.OrderedFrom(0))
                    if (packet[2] == 10 || packet[2] == 11)
                        _arrived.Enqueue(packet);
                _fetchGotMap = true;
            };
            _fetchGotMap = false;
            _fetchTimer = FetchTimeoutTicks;
            _fetch.Connect(Netplay.ServerIPText, Netplay.ListenPort, Netplay.ServerPassword);
        }

        static void WatchFetch()
        {
            if (_fetch.State != ClientSessionState.Disconnected)
            {
                if (--_fetchTimer <= 0)
                    _fetch.Disconnect("timed out");
                return;
            }
            if (_fetchGotMap)
                _fetchFailures = 0;
            else if (++_fetchFailures >= MaxFetchFailures)
            {
                _pending.Clear(); //no more asking: the server can't be getting the map to us this way
                ClientChat.Notice(NoMoreMap + " (" + _fetch.StatusText + ")");
            }
            _fetch = null;
        }

        /// <summary>
        /// Puts the fetched map packets into the world, a few a tick.
        /// </summary>
        static void PutArrivedSections()
        {
            for (int handled = 0; handled < TileFramesPerTick && _arrived.TryDequeue(out byte[] packet); handled++)
            {
                try
                {
                    using (MemoryStream data = new MemoryStream(packet, 3, packet.Length - 3, false))
                        if (packet[2] == 10)
                            NetMessage.DecompressTileBlock(data);
                        else
                            using (BinaryReader reader = new BinaryReader(data))
                                WorldGen.SectionTileFrame(reader.ReadInt16(), reader.ReadInt16(),
                                    reader.ReadInt16(), reader.ReadInt16());
                }
                catch (Exception ex)
                {
                    ClientLog.LogException(ex);
                }
            }
        }

        internal static void Command(CommandContext command)
        {
            if (!PeekJoin.Active)
            {
                ClientChat.Error("Only while peeking: join with the eye button in the server list.");
                return;
            }
            if (_fetchFailures >= MaxFetchFailures)
            {
                ClientChat.Error(NoMoreMap);
                return;
            }
            string mode = command.ArgumentCount > 0 ? command.Parts[1].ToLowerInvariant() : "";
            if (mode == "stop")
            {
                _pending.Clear();
                ClientChat.Info("Stopped asking for more of the map.");
                return;
            }
            if (mode == "all")
            {
                Point camera = CameraTile();
                _pending.Clear();
                _pending.AddRange(WholeWorld().Where(point => !AreaLoaded(point))
                    .OrderBy(point => Vector2.DistanceSquared(point.ToVector2(), camera.ToVector2())));
                _announceDone = true;
                ClientChat.Info("Asking for the whole map: " + _pending.Count + " areas, " + LoadedSections + " of " + TotalSections + " sections already here. .peekmap stop to stop.");
                return;
            }
            Point target = CameraTile();
            if (command.ArgumentCount >= 2)
            {
                if (!int.TryParse(command.Parts[1], out int x) || !int.TryParse(command.Parts[2], out int y))
                {
                    ClientChat.Error("Usage: .peekmap [x y | all | stop]");
                    return;
                }
                target = Clamp(x, y);
            }
            if (AreaLoaded(target))
            {
                ClientChat.Info("That area is already here.");
                return;
            }
            _pending.Insert(0, target);
            _announceDone = true;
            ClientChat.Info("Asking for the area around " + target.X + ", " + target.Y + ".");
        }

        internal static void FollowCommand(CommandContext command)
        {
            Follow = !Follow;
            ClientSettings.Save();
            ClientChat.Info("Peeking: the map under the camera is " + (Follow ? "" : "no longer ") + "asked for as you move.");
        }

        /// <summary>Sections around a tile (2 left, 3 right, 1 up, 2 down).</summary>
        static IEnumerable<Point> RequestedSections(Point tile)
        {
            int sectionX = Netplay.GetSectionX(tile.X);
            int sectionY = Netplay.GetSectionY(tile.Y);
            for (int x = Math.Max(0, sectionX - 2); x <= Math.Min(Main.maxSectionsX - 1, sectionX + 3); x++)
                for (int y = Math.Max(0, sectionY - 1); y <= Math.Min(Main.maxSectionsY - 1, sectionY + 2); y++)
                    yield return new Point(x, y);
        }

        static bool AreaLoaded(Point tile)
        {
            return RequestedSections(tile).All(section => Main.sectionManager.SectionLoaded(section.X, section.Y));
        }

        /// <summary>One tile per area, so that the areas together cover every map section.</summary>
        static IEnumerable<Point> WholeWorld()
        {
            for (int x = 2; x - 2 < Main.maxSectionsX; x += 6)
                for (int y = 1; y - 1 < Main.maxSectionsY; y += 4)
                    yield return Clamp(x * 200 + 100, y * 150 + 75);
        }

        static IEnumerable<Point> AllSections()
        {
            for (int x = 0; x < Main.maxSectionsX; x++)
                for (int y = 0; y < Main.maxSectionsY; y++)
                    yield return new Point(x, y);
        }

        static Point CameraTile()
        {
            Vector2 middle = Main.screenPosition + new Vector2(Main.screenWidth, Main.screenHeight) / 2f;
            return Clamp((int)(middle.X / 16f), (int)(middle.Y / 16f));
        }

        static Point Clamp(int x, int y)
        {
            return new Point(Utils.Clamp(x, 10, Main.maxTilesX - 10), Utils.Clamp(y, 10, Main.maxTilesY - 10));
        }
    }
}
