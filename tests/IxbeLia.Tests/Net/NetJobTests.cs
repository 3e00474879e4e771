using System;
using System.IO;
using System.Linq;
using System.Reflection;
using IxbeLia.Building;
using IxbeLia.MultiClient;
using IxbeLia.Networking;
using IxbeLia.Menu;
using IxbeLia.Net.Pipe;
using IxbeLia.Tests.Core;
using IxbeLia.WorldTools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ReLogic.OS;
using Terraria;
using Terraria.GameContent.UI.Elements;
using Terraria.GameContent.UI.States;
using Terraria.IO;
using Terraria.Social.Base;
using Terraria.UI;
using Xunit;

namespace IxbeLia.Tests.Net
{
    /// <summary>Each network job as a player starts it, against the game server stand-in.</summary>
    public class NetJobTests
    {
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        static UIMultiplayerLobby.UIServerEntry Row(string world)
        {
            Online.Frame();
            return Online.All(Main.MenuUI.CurrentState).OfType<UIMultiplayerLobby.UIServerEntry>()
                .First(r => Field<UIMultiplayerLobby.ServerInformation>(r, "_data").WorldName == world);
        }

        /// <summary>The title screen's Multiplayer opens the lobby with the lobby's saved servers at the menu.</summary>
        static UIMultiplayerLobby OpenLobby(GameServer.Server server, string world)
        {
            Online.AtMenu();
            Main.RecentServer[0] = new Main.RecentServerInfo { World = world, IP = "127.0.0.1", Port = server.Port };
            Online.Click("Multiplayer");
            Online.Frame();
            return Assert.IsType<UIMultiplayerLobby>(Main.MenuUI.CurrentState);
        }

        [Fact]
        public void MultiplayerOpensTheLobbyWhoseSavedServerJoins()
        {
            using (var server = Online.Server())
            {
                OpenLobby(server, "Saved World");
                UIElement play = Online.All(Row("Saved World")).OfType<UIImageButton>().First();
                Online.Click(play);
                Online.Until(() => !Main.gameMenu);
                Assert.Equal(1, server.Players().Count);
                Online.AtMenu();
            }
        }

        // Apart, so that the settings are first read once the client has started.
        static System.Collections.Generic.List<string> SavedOrder() => IxbeLia.Core.ClientSettings.Store.Get<System.Collections.Generic.List<string>>("LobbySectionOrder", null);
        static void ForgetOrder() => IxbeLia.Core.ClientSettings.Store.Put("LobbySectionOrder", null);

        [Fact]
        public void LobbySectionsDraggedIntoANewOrderKeepIt()
        {
            var order = typeof(LobbySections).GetField("_order", BindingFlags.NonPublic | BindingFlags.Static);
            using (var server = Online.Server())
            {
                UIMultiplayerLobby lobby = OpenLobby(server, "Any");
                UIElement Header(UIMultiplayerLobby.ServerInformation.EntryType type) => Online.All(lobby).OfType<UIMultiplayerLobby.UIServerHeader>()
                    .First(h => Field<UIMultiplayerLobby.ServerInformation>(h, "_data").TypeId == type);
                var servers = UIMultiplayerLobby.ServerInformation.EntryType.DedicatedHeader;
                var local = UIMultiplayerLobby.ServerInformation.EntryType.LANHeader;
                Online.Click(Header(servers));
                Online.Click(Header(local));
                bool serversFirst = LobbySections.Compare((int)servers, (int)local) < 0;
                UIElement moved = Header(serversFirst ? servers : local), other = Header(serversFirst ? local : servers);
                Online.Drag(moved, other.GetDimensions().Center() + new Microsoft.Xna.Framework.Vector2(0, 10));
                Assert.Equal(!serversFirst, LobbySections.Compare((int)servers, (int)local) < 0);
                var saved = SavedOrder();
                Assert.Equal(!serversFirst, saved.IndexOf("servers") < saved.IndexOf("local"));
                order.SetValue(null, null);
                ForgetOrder();
                Online.AtMenu();
            }
        }

        [Fact]
        public void SavedServersAreAddedEditedAndDeletedFromTheLobby()
        {
            using (var server = Online.Server())
            {
                UIMultiplayerLobby lobby = OpenLobby(server, "Kept");
                Online.Click(Field<UIElement>(lobby, "_connectButton"));
                var options = Assert.IsType<UIMultiplayerConnectOptions>(Main.MenuUI.CurrentState);
                Online.Click(Field<UIElement>(options, "_ipPlate"));
                Online.Type("127.0.0.2");
                Online.Click(Field<UIElement>(options, "_portPlate"));
                Online.Type("7001");
                Online.Click(Field<UIElement>(options, "_connectButton"));
                Assert.Contains(Main.RecentServer, s => s.IP == "127.0.0.2" && s.Port == 7001);

                Online.Click(Online.All(Row("127.0.0.2")).OfType<UIImageButton>().ElementAt(2));
                options = Assert.IsType<UIMultiplayerConnectOptions>(Main.MenuUI.CurrentState);
                Online.Click(Field<UIElement>(options, "_portPlate"));
                Online.Type("7002");
                Online.Click(Field<UIElement>(options, "_connectButton"));
                Assert.Contains(Main.RecentServer, s => s.IP == "127.0.0.2" && s.Port == 7002);

                Online.Click(Online.All(Row("127.0.0.2")).OfType<UIImageButton>().Last());
                Assert.DoesNotContain(Main.RecentServer, s => s.IP == "127.0.0.2");
                Online.AtMenu();
            }
        }

        [Fact]
        public void HostTabWorldOpensTheHostOptions()
        {
            using (var server = Online.Server())
            {
                Directory.CreateDirectory(Main.WorldPath);
                File.WriteAllText(Path.Combine(Main.WorldPath, "Hosted.wld"), "world");
                UIMultiplayerLobby lobby = OpenLobby(server, "Any");
                Online.Click(Field<UIElement[]>(lobby, "_categoryButtons")[1]);
                Online.Click(Online.All(lobby).OfType<UIWorldListItem>().First());
                var options = Assert.IsType<UIMultiplayerHostOptions>(Main.MenuUI.CurrentState);
                Assert.Equal("Hosted", Main.ActiveWorldFileData.Name);
                Online.Click(Field<UIElement>(options, "_passwordButton"));
                Online.Type("hostpass");
                Assert.Same(options, Main.MenuUI.CurrentState);
                Assert.Equal("hostpass", Netplay.ServerPassword);
                Netplay.ServerPassword = "";
                Online.AtMenu();
            }
        }

        [Fact]
        public void HostAndPlayStartsTheServerWithTheChosenWorldPasswordAndPortAndJoinsIt()
        {
            Online.AtMenu();
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            Netplay.ListenPort = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Directory.CreateDirectory(Main.WorldPath);
            File.WriteAllText(Path.Combine(Main.WorldPath, "Hosted.wld"), "world");
            using (var server = Online.Server())
            {
                UIMultiplayerLobby lobby = OpenLobby(server, "Any");
                Online.Click(Field<UIElement[]>(lobby, "_categoryButtons")[1]);
                Online.Click(Online.All(lobby).OfType<UIWorldListItem>().First(w => Field<WorldFileData>(w, "_data").Name == "Hosted"));
                var options = Assert.IsType<UIMultiplayerHostOptions>(Main.MenuUI.CurrentState);
                Online.Click(Field<UIElement>(options, "_passwordButton"));
                Online.Type("hostpass");
                Online.Click(Field<UIElement>(options, "_hostButton"));
                Online.Until(() => !Main.gameMenu, 30);
                var hosted = (System.Diagnostics.Process)typeof(Main).GetField("hostedServer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                try
                {
                    Assert.False(Main.gameMenu, "The client did not get into the hosted world: " + Main.statusText);
                    Assert.Equal("Hosted", Main.worldName);
                    var guest = new ClientSession(0, "Guest", null);
                    guest.Connect("127.0.0.1", Netplay.ListenPort, null);
                    Assert.True(Tests.Core.HeadlessRun.Eventually(() => guest.State == ClientSessionState.Disconnected));
                    Assert.Contains("needs a password", guest.StatusText);
                }
                finally
                {
                    hosted.Kill();
                    Netplay.ServerPassword = "";
                    Netplay.ListenPort = 7777;
                    Online.AtMenu();
                }
            }
        }

        static string Screen() => File.ReadAllText(Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE"));

        static void PressF5()
        {
            Microsoft.Xna.Framework.Input.Keyboard.Feed(new[] { Microsoft.Xna.Framework.Input.Keys.F5 });
            Online.Frame();
            Microsoft.Xna.Framework.Input.Keyboard.Feed(new Microsoft.Xna.Framework.Input.Keys[0]);
            Online.Frame();
        }

        [Fact]
        public void NetworkVersionPickedInTheLobbyJoinsOnlyServersOfThatRelease()
        {
            using (var server = Online.Server(s => s.Release = 319))
            {
                UIMultiplayerLobby lobby = OpenLobby(server, "Older");
                Online.Click(Field<UIElement>(lobby, "_versionButton"));
                Assert.Contains("Network version used to join servers: 1.4.5.8", Screen());
                PressF5();
                Assert.Contains(" 1.4.5.6", Screen());
                Online.Click(Online.All(Row("Older")).OfType<UIImageButton>().First());
                Online.Until(() => !Main.gameMenu);
                Assert.Equal(1, server.Players().Count);
                // A tile the older release lacks stays back; a known one goes.
                NetMessage.SendData(17, number: 1, number2: 100, number3: 100, number4: Compat1456.LegacyTileCount);
                NetMessage.SendData(17, number: 1, number2: 101, number3: 100, number4: 1);
                Online.Until(() => false, 1);
                Assert.Equal(1, server.TileEdits);

                OpenLobby(server, "Older");
                PressF5();
                Assert.Equal(NetworkVersion.Protocol.V1461, NetworkVersion.Current);
                Online.Click(Online.All(Row("Older")).OfType<UIImageButton>().First());
                Online.Until(() => Main.statusText.Contains("version"), 5);
                Assert.True(Main.gameMenu);
                Assert.Contains("not using the same version", Main.statusText);
                Online.AtMenu();
            }
        }

        [Fact]
        public void ATShockServersModeIsShownOnACardOnce()
        {
            using (var server = Online.Server(s => s.AnswersMapRequests = false))
            {
                // The test packet goes out two seconds into the world and is given five to be answered.
                Online.Join(server);
                Online.Until(() => ServerDetection.OnTshockServer, 60);
                Online.Frame();
                Assert.Contains("This server runs TShock.", Screen());
                Online.Click("OK");
                Online.Join(server);
                Online.Until(() => ServerDetection.OnTshockServer, 60);
                Online.Frame();
                Assert.True(ServerDetection.OnTshockServer);
                Assert.DoesNotContain("This server runs TShock.", Screen());
                Online.AtMenu();
            }
        }

        /// <summary>The card's Disconnect leaves the server: the connection ends and the title screen stays.</summary>
        [Fact]
        public void TheCardsDisconnectLeavesTheServer()
        {
            using (var server = Online.Server(s => s.AnswersMapRequests = false))
            {
                Online.Join(server);
                Online.Until(() => ServerDetection.OnTshockServer, 60);
                Online.Click("Disconnect");
                Online.Until(() => server.Players().Count == 0);
                Assert.Empty(server.Players());
                Assert.True(Main.gameMenu);
                Assert.Equal(0, Main.menuMode);
            }
        }

        [Fact]
        public void InviteButtonInAServersWorldCopiesTheInvite()
        {
            using (var server = Online.Server())
            {
                Online.Join(server);
                Online.Click("Invite");
                var invite = Assert.IsType<UIInviteMenu>(Main.InGameUI.CurrentState);
                // The server told its address to the players (a public one).
                Main.ServerHasRemoteIP = true;
                Online.Frame();
                Online.Click(Field<UIElement>(invite, "_copyButton"));
                Assert.Equal("Crossplay.InviteRemoteServerIPText", Platform.Get<IClipboard>().Value);
                Main.ServerHasRemoteIP = false;
                IngameFancyUI.Close();
                Online.AtMenu();
            }
        }

        [Fact]
        public void PeekJoinEntersTheWorldWithoutSpawning()
        {
            using (var server = Online.Server())
            {
                OpenLobby(server, "Peeked");
                Online.Click(Online.All(Row("Peeked")).OfType<PeekJoinButton>().Single());
                string chat = Online.Until(() => !Main.gameMenu);
                Online.Until(() => false, 1);
                Assert.Contains("Peeking: the server hasn't spawned you", chat);
                Assert.Empty(server.Players());
                Assert.True(PeekJoin.DroppedPackets > 0);
                Online.AtMenu();
            }
        }

        [Fact]
        public void PeekMapAsksForTheWholeMap()
        {
            using (var server = Online.Server())
            {
                Online.Join(server, peek: true);
                string chat = Online.Say(".peekmap all", () => PeekMap.LoadedSections == PeekMap.TotalSections, 20);
                Assert.Contains("Asking for the whole map", chat);
                Assert.Equal(PeekMap.TotalSections, PeekMap.LoadedSections);
                Online.AtMenu();
            }
        }

        /// <summary>
        /// .peekwlddown loads the whole map with its status drawn, then saves the world held here into the worlds,
        /// where Single Player lists it to enter; called again it stops.
        /// </summary>
        [Fact]
        public void PeekWorldDownloadSavesTheWorldToPlay()
        {
            // A small world: the stand-in saves and loads the default size in about 20 s each.
            using (var server = Online.Server(s => { s.Width = 2400; s.Height = 600; }))
            {
                Online.Join(server, peek: true);
                HeadlessRun.Chat(".peekwlddown");
                Assert.Contains("World download stopped", HeadlessRun.Chat(".peekwlddown"));
                Main.tile[2000, 250].active(true);
                Main.tile[2000, 250].type = 1;
                string trace = Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE");
                Online.Say(".peekwlddown", () => File.ReadAllText(trace).Contains("Downloading the world"), 5);
                Assert.Contains("Downloading the world", File.ReadAllText(trace));
                Online.Until(() => !MapTools.WorldDownload, 60);
                Assert.Equal(PeekMap.TotalSections, PeekMap.LoadedSections);
                Online.AtMenu();
                Online.Click("Single Player");
                Online.Click("Stand-in World");
                Assert.False(Main.gameMenu);
                Assert.Equal(server.Width, Main.maxTilesX);
                Assert.True(Main.tile[2000, 250].active());
                Online.AtMenu();
                File.Delete(Main.ActiveWorldFileData.Path);
            }
        }

        /// <summary>Leaving while the downloaded world is being saved leaves no world behind, rather than a cut-short one.</summary>
        [Fact]
        public void AWorldDownloadCutShortLeavesNoWorld()
        {
            using (var server = Online.Server())
            {
                Online.Join(server, peek: true);
                Online.Say(".peekwlddown", () => MapTools.DownloadingWorld, 30);
                Online.AtMenu();
                Online.Until(() => !MapTools.DownloadingWorld, 30);
                string worlds = Path.GetDirectoryName(Main.GetWorldPathFromName("Stand-in World", false));
                Assert.False(Directory.Exists(worlds) && Directory.GetFiles(worlds, "Stand-in World*").Length > 0);
            }
        }

        /// <summary>.exportmap in a server's world writes its map: the blocks the player has seen, in colour.</summary>
        [Fact]
        public void TheMapOfAServersWorldIsExported()
        {
            using (var server = Online.Server())
            {
                Online.Join(server);
                Point beside = (Main.LocalPlayer.Center + new Vector2(48, 0)).ToTileCoordinates();
                Main.tile[beside.X, beside.Y].active(true);
                Main.tile[beside.X, beside.Y].type = 1;
                string folder = Path.Combine(Main.SavePath, "Exported Maps");
                Online.Say(".exportmap", () => !MapTools.SavingMapImage && Directory.Exists(folder) && Directory.GetFiles(folder, "Stand-in-World-*.png").Length > 0, 30);
                string file = Assert.Single(Directory.GetFiles(folder, "Stand-in-World-*.png"));
                Assert.NotEqual(Color.Black, IxbeLia.Core.Pixels.FromFile(file)[beside.X, beside.Y]);
                File.Delete(file);
                Online.AtMenu();
            }
        }

        /// <summary>A brush stroke on a server goes out from the brush's queue at the packet pace, the queue drawn at the top meanwhile.</summary>
        [Fact]
        public void BrushStrokesGoOutAtThePacketPace()
        {
            using (var server = Online.Server())
            {
                Online.Join(server);
                Online.Say(".eraserate 6");
                Online.Say(".brush erase 1");
                Mouse.Feed(new MouseState(Main.screenWidth / 2, Main.screenHeight / 2, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                Online.Frame();
                // Stone under the mouse, and below it as far as the falling camera may take it before the click.
                Point at = Selection.MouseTile;
                for (int x = at.X - 2; x <= at.X + 2; x++)
                    for (int y = at.Y - 2; y <= at.Y + 40; y++)
                    {
                        Main.tile[x, y].active(true);
                        Main.tile[x, y].type = 1;
                    }
                Online.Click(Main.screenWidth / 2, Main.screenHeight / 2);
                Assert.Contains("Brush Packets in Queue", File.ReadAllText(Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE")));
                Online.Until(() => server.TileEdits == 18, 10);
                Assert.Equal(18, server.TileEdits);
                Online.Say(".brush off");
                PacketPacing.ErasePacketRate = 75;
                Online.AtMenu();
            }
        }

        [Fact]
        public void PeekFollowTurnsTheCameraMapOff()
        {
            PeekMap.Follow = true;
            Assert.Contains("no longer asked for", Online.Say(".peekfollow"));
            Assert.False(PeekMap.Follow);
            Online.Say(".peekfollow");
        }

        [Fact]
        public void PeekTalkSaysYourChatThroughABotThatJoins()
        {
            using (var server = Online.Server())
            {
                Online.Join(server, peek: true);
                Online.Say(".peektalk Speaker", () => server.Players().Contains("Speaker"), 10);
                Online.Say("hello from the peek", () => server.ChatLog.Count > 0);
                Assert.Contains("Speaker: hello from the peek", server.ChatLog);
                Online.Say(".peektalk");
                Online.AtMenu();
            }
        }

        [Fact]
        public void KeepSscWritesTheServersCharacterToYourFile()
        {
            using (var server = Online.Server(s => s.ServerSideCharacters = true))
            {
                string path = Path.Combine(Main.PlayerPath, "Kept.plr");
                var me = new Player { name = "Kept" };
                Main.ActivePlayerFileData = new PlayerFileData(path, false) { Name = me.name, Player = me };
                Player.SavePlayer(Main.ActivePlayerFileData);
                Online.Join(server);
                Online.Say(".ssc on", () => Main.LocalPlayer.inventory[11].type == 12);
                Online.Say(".ssc save");
                Assert.Equal(12, Player.LoadPlayer(path, false).Player.inventory[11].type);
                Online.Say(".ssc off");
                Online.AtMenu();
            }
        }

        [Fact]
        public void KeepSscBackupsLeaveAnotherCharactersBackups()
        {
            using (var server = Online.Server(s => s.ServerSideCharacters = true))
            {
                string path = Path.Combine(Main.PlayerPath, "Kept.plr");
                string folder = Directory.CreateDirectory(Path.Combine(Main.PlayerPath, "SSC Backups")).FullName;
                string[] theirs = Enumerable.Range(1, 10).Select(d => Path.Combine(folder, "Kept_Two_2020-01-" + d.ToString("00") + "_00-00-00.plr")).ToArray();
                foreach (string file in theirs)
                    File.WriteAllText(file, "");
                var me = new Player { name = "Kept" };
                Main.ActivePlayerFileData = new PlayerFileData(path, false) { Name = me.name, Player = me };
                Player.SavePlayer(Main.ActivePlayerFileData);
                Online.Join(server);
                Online.Say(".ssc on", () => Main.LocalPlayer.inventory[11].type == 12);
                Online.Say(".ssc save");
                Assert.All(theirs, file => Assert.True(File.Exists(file), file));
                Online.Say(".ssc off");
                Online.AtMenu();
                foreach (string file in theirs)
                    File.Delete(file);
            }
        }

        [Fact]
        public void TileRateHoldsTilePacketsPastTheRate()
        {
            using (var server = Online.Server())
            {
                Online.Join(server);
                Online.Say(".tilerate 2");
                for (int i = 0; i < 6; i++)
                    NetMessage.SendData(17, number: 1, number2: 100 + i, number3: 100, number4: 1);
                Assert.Equal(4, PacketPacing.QueuedPackets);
                Online.Until(() => server.TileEdits == 6, 10);
                Assert.Equal(6, server.TileEdits);
                PacketPacing.TilePacketRate = 75;
                Online.AtMenu();
            }
        }

        [Fact]
        public void NetplayShowsTheConnectionAtTheTop()
        {
            using (var server = Online.Server())
            {
                Online.Join(server);
                NetDebug.ShowNetplayText = false;
                Online.Say(".netplay");
                Online.Frame();
                Assert.Contains("TimeOutTimer:", File.ReadAllText(Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE")));
                Online.Say(".netplay");
                Online.AtMenu();
            }
        }

        [Fact]
        public void ProxyAddedByCommandCarriesTheConnection()
        {
            using (var server = Online.Server())
            using (var proxy = new Socks5Proxy.Proxy(0).Start())
            {
                ProxyTunnel.TestServer = "127.0.0.1:" + server.Port;
                Online.AtMenu();
                Assert.Contains("Added and chosen", Online.Say(".proxy add 127.0.0.1:" + proxy.Port));
                Online.Join(server);
                Assert.Contains("127.0.0.1:" + server.Port, proxy.Tunnels);
                Assert.True(Proxy.Connected);
                Online.Say(".proxy off");
                Online.AtMenu();
            }
        }

        [Fact]
        public void ProxyMenuFindsAndPlacesTheListedProxies()
        {
            using (var server = Online.Server())
            using (var proxy = new Socks5Proxy.Proxy(0).Start())
            {
                WebServices.Server web = Tests.Assistant.Services.Server;
                File.WriteAllText(Path.Combine(web.DataFolder, "proxies.txt"), "socks5://127.0.0.1:" + proxy.Port + "\n");
                File.WriteAllText(Path.Combine(web.DataFolder, "geoip.txt"), "127.|de|Germany|Berlin\n");
                ProxyTunnel.TestServer = "127.0.0.1:" + server.Port;
                ProxyPool.ListsMirror = web.Url + "proxylists";
                ProxyPool.GeoIpUrl = web.Url + "geoip/{0}";
                Online.AtMenu();
                Online.Say(".proxy");
                Assert.True(ProxyMenu.IsOpen);
                Online.Until(() => ProxyPool.Best("de").Count > 0, 30);
                Assert.Equal(proxy.Port, ProxyPool.Best("de").First().Port);
                ProxyMenu.Close();
            }
        }

        [Fact]
        public void BotsOpensTheBotsPage()
        {
            Online.AtMenu();
            Online.Say(".bots");
            Assert.True(BotsMenu.IsOpen);
            BotsMenu.Close();
        }

        [Fact]
        public void ABotJoinsTheServerAndSaysWhatItIsTold()
        {
            using (var server = Online.Server())
            {
                ClientSession bot = MultiClientManager.CreateFor("Helper", null, null);
                bot.Connect("127.0.0.1", server.Port, null);
                Online.Until(() => bot.State == ClientSessionState.InGame);
                BotScript.RunLine(bot, "hi from a bot");
                Online.Until(() => server.ChatLog.Count > 0, 5);
                Assert.Contains("Helper: hi from a bot", server.ChatLog);
                MultiClientManager.Remove(bot);
            }
        }

        [Fact]
        public void ABotSetJoinsItsMembersOneByOne()
        {
            using (var server = Online.Server())
            {
                Online.AtMenu();
                BotSet set = BotSets.Create();
                set.Host = "127.0.0.1";
                set.Port = server.Port;
                set.JoinGap = 0.2f;
                BotSets.AddNumbered(set, "Crew", 2);
                BotSets.Start(set);
                // The server names a player when its player packet arrives, a moment after the join.
                Online.Until(() => BotSets.Online(set) == 2 && server.Players().Count == 2);
                Assert.Equal(new[] { "Crew1", "Crew2" }, server.Players().OrderBy(n => n));
                BotSets.Delete(set);
            }
        }

        [Fact]
        public void NumberedMembersOfALongBaseNameGetNamesOfTheirOwn()
        {
            BotSet set = BotSets.Create();
            BotSets.AddNumbered(set, "TwentyLettersLongNam", 2);
            Assert.Equal(new[] { "TwentyLettersLongNa1", "TwentyLettersLongNa2" }, set.Members.Select(m => m.Name));
            BotSets.Delete(set);
        }

        [Fact]
        public void PipeChatReachesTheOtherClient()
        {
            using (var server = Online.Server())
            {
                Tests.Assistant.Services.Start();
                var theirs = new System.Text.StringBuilder();
                var second = Online.Second(server, "@wait 3600\n@quit\n", theirs);
                try
                {
                    Online.Join(server);
                    Online.Until(() => server.Players().Count == 2 && PipeNet.Ready, 60);
                    lock (theirs) Assert.True(server.Players().Count == 2, "The second client did not join: " + (second.HasExited ? "exited " + second.ExitCode : "running") + " " + theirs);
                    Online.Say(".hug Friend", () => { lock (theirs) return theirs.ToString().Contains("hugs"); }, 20);
                    lock (theirs) Assert.Contains("hugs", theirs.ToString());
                }
                finally
                {
                    if (!second.HasExited) second.Kill();
                    Online.AtMenu();
                }
            }
        }

        /// <summary>A player of the server that is no client here: joins, spawns and sends one packet of its own.</summary>
        static System.Net.Sockets.TcpClient RawPlayer(GameServer.Server server, string name, byte type, byte[] body)
        {
            var tcp = new System.Net.Sockets.TcpClient("127.0.0.1", server.Port);
            var stream = tcp.GetStream();
            void Send(byte kind, Action<BinaryWriter> write)
            {
                var packet = new MemoryStream();
                var w = new BinaryWriter(packet);
                w.Write((ushort)0);
                w.Write(kind);
                write(w);
                byte[] bytes = packet.ToArray();
                bytes[0] = (byte)bytes.Length;
                stream.Write(bytes, 0, bytes.Length);
            }
            Send(1, w => w.Write("Terraria279"));
            Send(4, w => { w.Write(new byte[3]); w.Write(name); });
            Send(12, w => w.Write(new byte[5]));
            Send(type, w => w.Write(body));
            return tcp;
        }

        [Fact]
        public void ZoneAndControlsPacketsShowWhichClientAPlayerRuns()
        {
            using (var server = Online.Server())
            {
                Online.Join(server);
                int Kind(string name) => Main.player.FirstOrDefault(p => p.active && p.name == name)?.IxbeLiaKind ?? -1;
                // The zone packet's zMod flag; the controls packet's camera target (control byte 3, bit 64) at the fixed vector.
                byte[] controls = new byte[] { 0, 0, 0, 64, 0, 0 }.Concat(new[] { 0f, 0f, -114514f, -1919810f }.SelectMany(BitConverter.GetBytes)).ToArray();
                using (RawPlayer(server, "Zed", 36, new byte[] { 0, 0, 0, 0, 0, 2 }))
                using (RawPlayer(server, "Angel", 13, controls))
                    try
                    {
                        Online.Until(() => Kind("Zed") == 2 && Kind("Angel") == 3, 10);
                        string said = Online.Say(".clients", () => true);
                        Assert.Contains("Zed: zMod  (last zone packet ", said);
                        Assert.Contains("Angel: TerraAngel", said);
                        IxbeLia.Community.PlayerListPanel.ShowPlayerList = true;
                        Online.Frame();
                        Assert.Matches(@"\d+ \d+ Z\r?\n", Screen());
                    }
                    finally
                    {
                        IxbeLia.Community.PlayerListPanel.ShowPlayerList = false;
                        for (int i = 0; i < Main.maxPlayers; i++)
                            if (Main.player[i].name == "Zed" || Main.player[i].name == "Angel")
                                Main.player[i] = new Player { whoAmI = i };
                        Online.AtMenu();
                    }
            }
        }

        [Fact]
        public void ARefusedJoinSaysWhyThoughTheServerClosedBeforeItWasRead()
        {
            using (var server = Online.Server(s => s.Release = 326))
            {
                Online.AtMenu();
                Netplay.ListenPort = server.Port;
                Netplay.SetRemoteIPAsync("127.0.0.1");
                // No frame reads the kick until the server has closed the connection.
                System.Threading.Thread.Sleep(1000);
                Online.Until(() => !Netplay.Connection.IsActive && Main.netMode == 0, 5);
                Assert.Equal("You are not using the same version as this server.", Main.statusText);
                Online.AtMenu();
            }
        }
    }
}
