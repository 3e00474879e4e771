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
		}
	}

	public partial class MessageBuffer
	{
		static partial void OnGetData(byte type, byte[] buffer, int start, int length, ref bool handled) =>
			handled = NetHooks.Incoming(type, buffer, start, length);

		static partial void OnLocalSpawn() => PeekJoin.AfterLocalSpawn();
	}
}
