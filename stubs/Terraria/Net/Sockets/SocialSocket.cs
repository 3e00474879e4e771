// Stand-in for the game's SocialSocket: a connection through a platform's friend network, which
// is not rebuilt; it never connects.
namespace Terraria.Net.Sockets
{
	public class SocialSocket : ISocket
	{
		private readonly RemoteAddress _remoteAddress;

		public SocialSocket(RemoteAddress remoteAddress) { _remoteAddress = remoteAddress; }

		public void Close() { }
		public bool IsConnected() => false;
		public void Connect(RemoteAddress address) { }
		public void AsyncSend(byte[] data, int offset, int size, SocketSendCallback callback, object state = null) { }
		public void AsyncReceive(byte[] data, int offset, int size, SocketReceiveCallback callback, object state = null) { }
		public bool IsDataAvailable() => false;
		public bool StartListening(SocketConnectionAccepted callback) => false;
		public void StopListening() { }
		public RemoteAddress GetRemoteAddress() => _remoteAddress;
	}
}
