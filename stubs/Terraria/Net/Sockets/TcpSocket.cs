// Stand-in for the game's TcpSocket: an ISocket over a .NET TcpClient. Listening needs the game's
// server, which is not rebuilt.
using System.Net.Sockets;

namespace Terraria.Net.Sockets
{
	public class TcpSocket : ISocket
	{
		private readonly TcpClient _connection;
		private RemoteAddress _remoteAddress;

		public TcpSocket() : this(new TcpClient { NoDelay = true }) { }

		public TcpSocket(TcpClient tcpClient) { _connection = tcpClient; }

		/// <summary>The TcpClient under this socket.</summary>
		public TcpClient EvveRen() => _connection;

		public void Close() => _connection.Close();

		public bool IsConnected() => _connection.Client != null && _connection.Connected;

		public void Connect(RemoteAddress address)
		{
			var tcp = (TcpAddress)address;
			_connection.Connect(tcp.Address, tcp.Port);
			_remoteAddress = address;
		}

		public void AsyncSend(byte[] data, int offset, int size, SocketSendCallback callback, object state = null) =>
			_connection.GetStream().BeginWrite(data, offset, size, result => { _connection.GetStream().EndWrite(result); callback(state); }, null);

		public void AsyncReceive(byte[] data, int offset, int size, SocketReceiveCallback callback, object state = null) =>
			_connection.GetStream().BeginRead(data, offset, size, result => callback(state, _connection.GetStream().EndRead(result)), null);

		public bool IsDataAvailable() => _connection.Connected && _connection.GetStream().DataAvailable;

		public bool StartListening(SocketConnectionAccepted callback) => false;

		public void StopListening() { }

		public RemoteAddress GetRemoteAddress() => _remoteAddress;
	}
}
