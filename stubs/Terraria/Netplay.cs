// Stand-in for the game's Netplay: the connection's settings and state. The game's server and its
// protocol are not rebuilt, so nothing here connects.
using System.Linq;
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
	}

	public static class Netplay
	{
		public static RemoteServer Connection = new RemoteServer();
		public static string ServerPassword = "";
		public static string ServerIPText = "";
		public static int ListenPort = 7777;
		public static bool UseUPNP = true;

		public static int GetSectionX(int x) => x / 200;

		public static int GetSectionY(int y) => y / 150;

		public static void SetRemoteIPAsync(string remoteAddress) => ServerIPText = remoteAddress;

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
	}
}
