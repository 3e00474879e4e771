// Stand-in for the game's Netplay: the connection's settings and state, and the client side of a
// plain TCP connection to a server (the game's server is not rebuilt; stubs/GameServer stands in for
// one). StartTcpClient connects on its own thread and keeps reading into NetMessage.buffer[256];
// the game's update reads the messages out of it (NetMessage.CheckBytes).
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Terraria.Net;
using Terraria.Net.Sockets;

namespace Terraria
{
	public class RemoteServer
	{
		public ISocket Socket = new TcpSocket();
		public bool IsActive;
		public bool IsReading;
		public bool PendingTermination;
		public int TimeOutTimer;
		/// <summary>How far the join is: 0 connecting, 2 the world asked for, 3 its map asked for, 10 playing.</summary>
		public int State;
		public string StatusText = "";
		public byte[] ReadBuffer = new byte[1024];

		public void Reset()
		{
			IsActive = IsReading = PendingTermination = false;
			TimeOutTimer = 0;
			State = 0;
			StatusText = "";
		}
	}

	public static partial class Netplay
	{
		public static RemoteServer Connection = new RemoteServer();
		public static string ServerPassword = "";
		public static string ServerIPText = "";
		public static IPAddress ServerIP;
		public static int ListenPort = 7777;
		public static bool UseUPNP = true;
		/// <summary>Set to end the client's connection; the client thread then goes back to the menu.</summary>
		public static bool Disconnect;

		/// <summary>A new connection is about to be made (the client resets what belongs to the last one).</summary>
		static partial void OnConnectionStarting();

		/// <summary>The connection was lost while in a world; set handled to keep the game from leaving it.</summary>
		static partial void OnConnectionLost(ref bool handled);

		/// <summary>Before each read of the server's bytes; set hold to wait instead of reading.</summary>
		static partial void OnBeforeRead(ref bool hold);

		/// <summary>The client's socket for a join, before it connects: the client may put in another (crossplay's).</summary>
		static partial void OnClientSocket(ref ISocket socket);

		public static int GetSectionX(int x) => x / 200;

		public static int GetSectionY(int y) => y / 150;

		/// <summary>Takes the address typed in the menu and starts connecting to it.</summary>
		public static void SetRemoteIPAsync(string remoteAddress)
		{
			ServerIPText = remoteAddress;
			StartTcpClient();
		}

		/// <summary>Puts the server being joined first in the recent-server list (once) and saves the
		/// list. Until a world is joined there, the entry is named by its address.</summary>
		public static void AddNewServerEntry()
		{
			var list = Main.RecentServer.ToList();
			list.RemoveAll(s => s.IP == ServerIPText && s.Port == ListenPort);
			list.Insert(0, new Main.RecentServerInfo { World = ServerIPText, IP = ServerIPText, Port = ListenPort, Password = ServerPassword });
			while (list.Count < Main.RecentServer.Length)
				list.Add(new Main.RecentServerInfo());
			Main.RecentServer = list.Take(Main.RecentServer.Length).ToArray();
			Main.SaveRecent();
		}

		/// <summary>Connects to ServerIPText:ListenPort as a client, on a thread of its own.</summary>
		public static void StartTcpClient()
		{
			Disconnect = false;
			OnConnectionStarting();
			Main.menuMode = 14;
			Main.statusText = "Connecting to " + ServerIPText;
			new Thread(TcpClientLoop) { IsBackground = true, Name = "TCP Client" }.Start();
		}

		private static void TcpClientLoop()
		{
			Main.netMode = 1;
			Main.gameMenu = true;
			Connection.Reset();
			Connection.Socket = new TcpSocket();
			OnClientSocket(ref Connection.Socket);
			lock (NetMessage.buffer[256])
				NetMessage.buffer[256].totalData = 0;
			try
			{
				ServerIP = IPAddress.TryParse(ServerIPText, out IPAddress ip) ? ip
					: Dns.GetHostAddresses(ServerIPText).First(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
				Connection.Socket.Connect(new TcpAddress(ServerIP, ListenPort));
			}
			catch (Exception e)
			{
				Main.QueueMainThreadAction(() => BackToMenu("Connection failed: " + e.Message));
				return;
			}
			Connection.IsActive = true;
			AddNewServerEntry();
			NetMessage.SendData(1);
			while (!Disconnect)
			{
				ISocket socket = Connection.Socket;
				if (!socket.IsConnected())
				{
					bool handled = false;
					OnConnectionLost(ref handled);
					if (!handled)
						break;
					Thread.Sleep(10);
					continue;
				}
				bool hold = false;
				OnBeforeRead(ref hold);
				if (hold || Connection.IsReading)
				{
					Thread.Sleep(1);
					continue;
				}
				Connection.IsReading = true;
				try
				{
					socket.AsyncReceive(Connection.ReadBuffer, 0, Connection.ReadBuffer.Length, ReadCallback, socket);
				}
				catch
				{
					Connection.IsReading = false;
					Thread.Sleep(10);
				}
			}
			try { Connection.Socket.Close(); } catch { }
			// What arrived before the close is read first: a kick's reason may be in it. A player who left is at the title already.
			Main.QueueMainThreadAction(() =>
			{
				if (Main.netMode == 0)
				{
					Connection.Reset();
					return;
				}
				NetMessage.CheckBytes();
				BackToMenu(Connection.StatusText.Length > 0 ? Connection.StatusText : "Lost connection");
			});
		}

		private static void ReadCallback(object state, int size)
		{
			if (size > 0)
			{
				NetMessage.ReceiveBytes(Connection.ReadBuffer, size);
				Connection.TimeOutTimer = 0;
			}
			else if (state == Connection.Socket)
				try { Connection.Socket.Close(); } catch { }
			Connection.IsReading = false;
		}

		/// <summary>The connection is over: back to the menu with the reason on the status line.</summary>
		private static void BackToMenu(string reason)
		{
			if (!Main.gameMenu)
				WorldGen.SaveAndQuit();
			Main.netMode = 0;
			Main.gameMenu = true;
			Main.menuMode = 14;
			Main.statusText = reason;
			Connection.Reset();
		}
	}
}
