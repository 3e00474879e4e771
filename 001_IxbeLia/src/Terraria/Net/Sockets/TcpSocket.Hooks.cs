using System.Net.Sockets;
using IxbeLia.Networking;

namespace Terraria.Net.Sockets
{
	// The client's side of the TCP socket's hook points: the proxy opens the connection, and every
	// send passes the client's filters.
	public partial class TcpSocket
	{
		static partial void OnConnect(TcpAddress address, ref TcpClient connected) =>
			connected = Proxy.TryConnect(address.Address, address.Port);

		static partial void OnAsyncSend(ISocket socket, ref byte[] data, ref int offset, ref int size) =>
			NetHooks.Outgoing(socket, ref data, ref offset, ref size);
	}
}
