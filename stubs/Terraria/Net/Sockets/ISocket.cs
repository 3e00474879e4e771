// Stand-in for the game's socket interface and its callbacks.
namespace Terraria.Net.Sockets
{
	public delegate void SocketConnectionAccepted(ISocket client);

	public delegate void SocketSendCallback(object state);

	public delegate void SocketReceiveCallback(object state, int size);

	public interface ISocket
	{
		void Close();
		bool IsConnected();
		void Connect(RemoteAddress address);
		void AsyncSend(byte[] data, int offset, int size, SocketSendCallback callback, object state = null);
		void AsyncReceive(byte[] data, int offset, int size, SocketReceiveCallback callback, object state = null);
		bool IsDataAvailable();
		bool StartListening(SocketConnectionAccepted callback);
		void StopListening();
		RemoteAddress GetRemoteAddress();
	}
}
