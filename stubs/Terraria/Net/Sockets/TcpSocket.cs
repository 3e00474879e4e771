// Stand-in for the game's TcpSocket: an ISocket over a .NET TcpClient. Listening needs the game's
// server, which is not rebuilt. The client may hand over the connection to use (a proxy) and sees
// every send first.
using System;
using System.Net.Sockets;

namespace Terraria.Net.Sockets
{
	public partial class TcpSocket : ISocket
	{
		private TcpClient _connection;
		private RemoteAddress _remoteAddress;

		public TcpSocket() : this(new TcpClient { NoDelay = true }) { }

		public TcpSocket(TcpClient tcpClient) { _connection = tcpClient; }

		/// <summary>Before connecting: the client may give an already opened connection to use instead.</summary>
		static partial void OnConnect(TcpAddress address, ref TcpClient connected);

		/// <summary>Before each send: the client may change the bytes, or set size to 0 to send nothing.</summary>
		static partial void OnAsyncSend(ISocket socket, ref byte[] data, ref int offset, ref int size);

		/// <summary>The TcpClient under this socket.</summary>
		public TcpClient EvveRen() => _connection;

		public void Close() => _connection.Close();

		public bool IsConnected() => _connection.Client != null && _connection.Connected;

		public void Connect(RemoteAddress address)
		{
			var tcp = (TcpAddress)address;
			TcpClient connected = null;
			OnConnect(tcp, ref connected);
			if (connected != null)
				_connection = connected;
			else
				_connection.Connect(tcp.Address, tcp.Port);
			_remoteAddress = address;
		}

		public void AsyncSend(byte[] data, int offset, int size, SocketSendCallback callback, object state = null)
		{
			OnAsyncSend(this, ref data, ref offset, ref size);
			if (size <= 0)
			{
				callback(state);
				return;
			}
			NetworkStream stream = _connection.GetStream();
			stream.BeginWrite(data, offset, size, result =>
			{
				try
				{
					stream.EndWrite(result);
				}
				catch
				{
					// The connection is gone; the read side notices.
				}
				callback(state);
			}, null);
		}

		public void AsyncReceive(byte[] data, int offset, int size, SocketReceiveCallback callback, object state = null)
		{
			NetworkStream stream = _connection.GetStream();
			stream.BeginRead(data, offset, size, result =>
			{
				int read;
				try
				{
					read = stream.EndRead(result);
				}
				catch
				{
					read = 0;
				}
				callback(state, read);
			}, null);
		}

		public bool IsDataAvailable() => _connection.Connected && _connection.GetStream().DataAvailable;

		public bool StartListening(SocketConnectionAccepted callback) => false;

		public void StopListening() { }

		public RemoteAddress GetRemoteAddress() => _remoteAddress;
	}
}
