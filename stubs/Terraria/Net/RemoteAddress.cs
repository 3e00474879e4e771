// Stand-in for the game's network addresses: the address a socket connects to.
using System.Net;

namespace Terraria.Net
{
	public enum AddressType { Tcp, Steam, WeGame }

	public abstract class RemoteAddress
	{
		public AddressType Type;
	}

	public class TcpAddress : RemoteAddress
	{
		public IPAddress Address;
		public int Port;

		public TcpAddress(IPAddress address, int port)
		{
			Type = AddressType.Tcp;
			Address = address;
			Port = port;
		}
	}
}
