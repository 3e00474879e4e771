using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using IxbeLia.MultiClient;
using IxbeLia.Net.Pipe;
using IxbeLia.Networking;
using IxbeLia.Tests.Core;
using Terraria;
using Terraria.Net;
using Terraria.Net.Sockets;
using Xunit;

namespace IxbeLia.Tests.Net
{
    /// <summary>The rules the network jobs rest on: the pipe's ends, the pacing's order, the journal, the proxy's login, chat routes, a bot's password.</summary>
    public class RuleTests
    {
        /// <summary>A socket that keeps what is sent through it.</summary>
        sealed class Kept : ISocket
        {
            /// <summary>
            /// Every byte handed to AsyncSend, in order, so a test can compare it with the packets
            /// it expects.
            /// </summary>
            public readonly List<byte> Sent = new List<byte>();
            public void AsyncSend(byte[] data, int offset, int size, SocketSendCallback callback, object state = null)
            {
                for (int i = 0; i < size; i++) Sent.Add(data[offset + i]);
                // The callback runs at once, inside the send, so the sender's completion path runs
                // before the call returns.
                callback(state);
            }
            public void Close() { }
            public bool IsConnected() => true;
            public void Connect(RemoteAddress address) { }
            public void AsyncReceive(byte[] data, int offset, int size, SocketReceiveCallback callback, object state = null) { }
            public bool IsDataAvailable() => false;
            public bool StartListening(SocketConnectionAccepted callback) => false;
            public void StopListening() { }
            public RemoteAddress GetRemoteAddress() => null;
        }

        /// <summary>
        /// Builds a frame laid out as the game's are: a two-byte little-endian length, then the
        /// type, then the body. Only byte 0 is set, so bodies must stay under 253 bytes. Example:
        /// Packet(17, 1, 10) gives {5, 0, 17, 1, 10}.
        /// </summary>
        static byte[] Packet(byte type, params byte[] body)
        {
            var packet = new byte[3 + body.Length];
            packet[0] = (byte)packet.Length;
            packet[2] = type;
            body.CopyTo(packet, 3);
            return packet;
        }

        [Fact]
        public void ThePipeIsReadyOnlyOnTheServersAnswerAndHearsOnlyOthers()
        {
            Online.AtMenu();
            bool? sent = null;
            // Before any connection has started, a send is expected to fail through its callback
            // rather than throw.
            PipeNet.Send(3, 71, new byte[] { 1 }, 1000, ok => sent = ok);
            Assert.False(sent);
            PipeNet.OnConnectionStarting();
            var heard = new List<PipeInbound>();
            Action<PipeInbound> listen = heard.Add;
            PipeNet.OnMessage += listen;
            try
            {
                // A frame from sender 4 is not the server's answer, so the pipe must stay not
                // ready. Only the 255 frame on the next line makes it ready.
                PipeNet.Receive(new byte[] { 4, 0, 0 }, 0, 3);
                Assert.False(PipeNet.Ready);
                PipeNet.Receive(new byte[] { 255, 0, 0 }, 0, 3);
                Assert.True(PipeNet.Ready);
                // This frame comes from this client's own player slot and must not reach
                // listeners. Only the frame from player 7 below should be heard.
                PipeNet.Receive(new byte[] { (byte)Main.myPlayer, 71, 1, 9 }, 0, 4);
                PipeNet.Receive(new byte[] { 7, 71, 0, 9, 8 }, 0, 5);
                PipeInbound only = Assert.Single(heard);
                Assert.Equal(7, only.FromPlayer);
                Assert.False(only.Broadcast);
                Assert.Equal(new byte[] { 9, 8 }, only.Data);
            }
            finally
            {
                PipeNet.OnMessage -= listen;
                // Resets the pipe so later tests start not ready, which the assertion after the
                // block checks.
                PipeNet.OnConnectionStarting();
            }
            Assert.False(PipeNet.Ready);
        }

        [Fact]
        public void PacingHoldsTileEditsInOrderAndNothingWhileTheServerIsSilent()
        {
            Online.AtMenu();
            int rate = PacketPacing.TilePacketRate;
            Main.netMode = 1;
            try
            {
                // Waits out more than a second, so the pacing window left by an earlier test has
                // passed before the rate is set to one.
                Thread.Sleep(1100);
                PacketPacing.Update();
                PacketPacing.TilePacketRate = 1;
                var socket = new Kept();
                var stream = new MemoryStream();
                foreach (byte[] p in new[] { Packet(17, 1, 10), Packet(16, 0), Packet(17, 1, 11), Packet(17, 1, 12) })
                    stream.Write(p, 0, p.Length);
                byte[] data = stream.ToArray();
                int offset = 0, size = data.Length;
                // With one tile edit allowed, the first type-17 frame (5 bytes) and the type-16
                // frame after it (4 bytes) go through, so size becomes 9. The two later tile edits
                // are held in their order.
                PacketPacing.Pace(socket, ref data, ref offset, ref size);
                Assert.Equal(Packet(17, 1, 10).Length + Packet(16, 0).Length, size);
                Assert.Equal(2, PacketPacing.QueuedPackets);
                // A nonzero timeout timer stands for a server that has gone quiet. No held frame
                // may leave then, even after a full window.
                Netplay.Connection.TimeOutTimer = 100;
                Thread.Sleep(1100);
                PacketPacing.Update();
                Assert.Empty(socket.Sent);
                Netplay.Connection.TimeOutTimer = 0;
                PacketPacing.Update();
                // Once the server is heard again, the next held edit leaves first: 11 before 12.
                Assert.Equal(Packet(17, 1, 11), socket.Sent.ToArray());
                Thread.Sleep(1100);
                PacketPacing.Update();
                Assert.Equal(0, PacketPacing.QueuedPackets);
                Assert.Equal(12, socket.Sent[socket.Sent.Count - 1]);
            }
            finally
            {
                Main.netMode = 0;
                PacketPacing.TilePacketRate = rate;
                // Restores the rate and lets pacing run once with netMode 0, so nothing held stays
                // queued for later tests.
                PacketPacing.Update();
            }
        }

        [Fact]
        public void TheJournalKeepsEachPlayersLatestStateAndStopsWhenFull()
        {
            // The journal is given 40 bytes of room. In a kept frame the payload starts at index
            // 3, after the length and type, so payload byte 3 shows up as f[6].
            var journal = new WorldJournal(40);
            journal.Record(5, new byte[] { 3, 1, 0, 7 }, 0, 4);
            // A second type-5 record for player 3, slot 1, replaces the first, so only the newer
            // value 8 stays next to slot 2.
            journal.Record(5, new byte[] { 3, 1, 0, 8 }, 0, 4);
            journal.Record(5, new byte[] { 3, 2, 0, 9 }, 0, 4);
            journal.Record(16, new byte[] { 4, 50 }, 0, 2);
            journal.Record(7, new byte[12], 0, 12);
            // Two 30-byte ordered records do not both fit in 40 bytes. The test expects one of
            // them kept and the journal marked as overflowed.
            journal.Record(10, new byte[30], 0, 30);
            journal.Record(10, new byte[30], 0, 30);
            journal.Record(99, new byte[30], 0, 30);
            Assert.Equal(2, journal.PlayerState(3).Count);
            Assert.Contains(journal.PlayerState(3), f => f[6] == 8);
            Assert.DoesNotContain(journal.PlayerState(3), f => f[6] == 7);
            // Player -1 is expected to give every kept player frame: player 3's two and player 4's
            // type-16 frame.
            Assert.Equal(3, journal.PlayerState(-1).Count);
            Assert.Equal(7, journal.WorldInfo()[2]);
            Assert.Equal(1, journal.OrderedCount);
            Assert.True(journal.Overflowed);
        }

        [Fact]
        public void AProxysLoginIsRefusedOrCarriesTheConnection()
        {
            using (var server = Online.Server())
            using (var proxy = new Socks5Proxy.Proxy(0) { User = "me", Password = "right" }.Start())
            {
                var wrong = new ProxyServer { Host = "127.0.0.1", Port = proxy.Port, Protocol = ProxyProtocol.Socks5, Username = "me", Password = "wrong" };
                using (var client = ProxyTunnel.ConnectTo(wrong, 5000))
                    Assert.Contains("refused the login", Assert.Throws<IOException>(() => ProxyTunnel.Open(client.GetStream(), wrong, IPAddress.Loopback, server.Port, 5000)).Message);
                ProxyTunnel.TestServer = "127.0.0.1:" + server.Port;
                // Test returns -1 when the proxy refuses and a positive number when a tunnel
                // reaches TestServer. The proxy's Tunnels list then shows the target.
                Assert.Equal(-1, ProxyTunnel.Test(wrong, 5000));
                wrong.Password = "right";
                Assert.True(ProxyTunnel.Test(wrong, 5000) > 0);
                Assert.Contains("127.0.0.1:" + server.Port, proxy.Tunnels);
            }
        }

        [Fact]
        public void WhispersRepliesAndPartyLinesKeepTheirWay()
        {
            Assert.Null(PipeChat.RouteFor("/list", out _));
            Assert.Null(PipeChat.RouteFor("/w", out _));
            // A whisper keeps its quoted name in the route and returns only the words after it. A
            // bare command, or /w with no name, gets no route.
            Action<string> route = PipeChat.RouteFor("/w \"Some One\" look", out string spoken);
            Assert.Equal("look", spoken);
            Online.AtMenu();
            TextWriter output = Console.Out;
            var chat = new StringWriter();
            Console.SetOut(chat);
            // Console output is captured because the route's sends are expected to write each line
            // there. The picture line must go down the same whisper route as the text.
            try { PipeChat.SendWithPictures(route, spoken, new List<string> { "«pipe plan»" }); }
            finally { Console.SetOut(output); }
            Assert.Contains("/w \"Some One\" look", chat.ToString());
            Assert.Contains("/w \"Some One\" «pipe plan»", chat.ToString());
            PipeChat.RouteFor("/p all here", out spoken);
            Assert.Equal("all here", spoken);
        }

        [Fact]
        public void ABotJoinsOnlyWithThePasswordTheServerAsks()
        {
            using (var server = Online.Server(s => s.Password = "pw"))
            {
                Online.AtMenu();
                var none = new ClientSession(0, "NoPass", null);
                var wrong = new ClientSession(1, "WrongPass", null);
                var right = new ClientSession(2, "RightPass", null);
                none.Connect("127.0.0.1", server.Port, null);
                wrong.Connect("127.0.0.1", server.Port, "nope");
                right.Connect("127.0.0.1", server.Port, "pw");
                // All three sessions run at once. Only the one with the server's password is
                // expected to reach InGame, and each refusal leaves its own status text.
                Assert.True(HeadlessRun.Eventually(() => none.State == ClientSessionState.Disconnected && wrong.State == ClientSessionState.Disconnected && right.State == ClientSessionState.InGame));
                Assert.Contains("needs a password", none.StatusText);
                Assert.Contains("Incorrect password", wrong.StatusText);
                right.Disconnect("done");
            }
        }

        [Fact]
        public void PeekMapFetchesThroughHiddenJoinsWhereTheServerDoesNotAnswer()
        {
            using (var server = Online.Server(s => s.AnswersMapRequests = false))
            {
                Online.Join(server, peek: true);
                int before = PeekMap.LoadedSections;
                string chat = Online.Say(".peekmap 3900 1000", () => PeekMap.LoadedSections > before, 20);
                Assert.Contains("hidden joins", chat);
                Assert.True(PeekMap.LoadedSections > before);
                Online.AtMenu();
            }
        }

        /// <summary>While a peek join is still joining, the map under the camera isn't asked for: the camera is still in the last world.</summary>
        [Fact]
        public void APeekJoinAfterAnotherWorldEntersTheNewOne()
        {
            using (var first = Online.Server())
            using (var second = Online.Server(s => { s.WorldName = "Second World"; s.Password = "pw"; }))
            {
                Online.Join(first);
                // The camera over a part of the first world that never came (and back after: the worlds of later tests are small).
                Microsoft.Xna.Framework.Vector2 camera = Main.screenPosition;
                // Moves the camera to the far corner of the first world, which this client never
                // received, and puts it back afterwards.
                Main.screenPosition = new Microsoft.Xna.Framework.Vector2(first.Width * 16 - Main.screenWidth, first.Height * 16 - Main.screenHeight);
                Online.AtMenu();
                Netplay.ServerPassword = second.Password;
                PeekJoin.Request(true, "127.0.0.1", Netplay.ListenPort = second.Port);
                Netplay.SetRemoteIPAsync(Main.getIP = "127.0.0.1");
                // No frame before the server asks for the password: the frame that answers it is still joining.
                Assert.True(HeadlessRun.Eventually(() => NetMessage.buffer[256].totalData > 0));
                Online.Until(() => !Main.gameMenu);
                // Clears the password so later joins to servers without one do not send it.
                Netplay.ServerPassword = "";
                Main.screenPosition = camera;
                Assert.Equal("Second World", Main.worldName);
                Assert.NotNull(Main.tile);
                Online.AtMenu();
            }
        }
    }
}
