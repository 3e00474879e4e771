using IxbeLia.MultiClient;
using IxbeLia.Networking;

namespace Terraria
{
	// The client's side of the game connection's hook points.
	public static partial class Netplay
	{
		static partial void OnConnectionStarting() => NetHooks.ConnectionStarting();

		static partial void OnConnectionLost(ref bool handled) => handled = Possession.CatchLostConnection();

		static partial void OnBeforeRead(ref bool hold)
		{
			lock (Possession.ReadGate)
				hold = Possession.HoldReads;
			// Crossplay's socket hands out what the update pumped; until then there is nothing to read.
			hold |= Connection.Socket is Net.Sockets.GNS_Socket && !Connection.Socket.IsDataAvailable();
		}

		// With its native library there, a join goes through crossplay's socket.
		static partial void OnClientSocket(ref Net.Sockets.ISocket socket)
		{
			if (!Crossplay.Allowed)
				return;
			GNS_API.Startup();
			socket = new Net.Sockets.GNS_Socket();
		}

	}

	public partial class MessageBuffer
	{
		static partial void OnGetData(byte type, byte[] buffer, int start, int length, ref bool handled) =>
			handled = NetHooks.Incoming(type, buffer, start, length);

		static partial void OnLocalSpawn() => PeekJoin.AfterLocalSpawn();
	}
}
