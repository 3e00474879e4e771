/*
 * Connects GNS_API's native connection handles to the ISocket interface, for both outgoing
 * connects and a listening server. A static Update pass runs under GNS_API.UpdateLock, polls
 * connection events, and drains incoming messages. It splits each message into 1024-byte slices of
 * a per-socket 524288-byte receive buffer and queues them in Data. AsyncReceive copies those
 * slices out in order and returns each one to AvailableBuffers. Connect blocks on
 * ConnectionFinished until a connect or close event, a shutdown, or Close releases it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxbeLia.Networking;
using Terraria.Utilities;

namespace Terraria.Net.Sockets
{
	public class GNS_Socket : ISocket
	{
		public int Id { get; private set; }

		public bool Connected { get; private set; }

		public bool IsDataAvailable
		{
			get
			{
				return this.ReceiveBufferSize > 0;
			}
		}

		public int Available
		{
			get
			{
				return this.ReceiveBufferSize;
			}
		}

		void ISocket.Close()
		{
			// Connected is cleared and the event set first, so a Connect still waiting wakes up
			// and throws.
			this.Connected = false;
			this.ConnectionFinished.Set();
			lock (this.socketState)
			{
				if (this.ListenPortHandle != 0U)
				{
					GNS_API.CloseListen(this.ListenPortHandle);
					this.ListenPortHandle = 0U;
				}
				if (this.ConnectionHandle != 0U)
				{
					GNS_Socket removedSocket;
					// Removing the handle stops Update from routing later events or messages to
					// this socket.
					GNS_Socket.Connections.TryRemove(this.ConnectionHandle, out removedSocket);
					GNS_API.CloseSocket(this.ConnectionHandle);
					this.ConnectionHandle = 0U;
				}
				if (this == GNS_Socket.ListenSocket)
				{
					GNS_Socket.ListenSocket = null;
				}
			}
		}

		bool ISocket.IsConnected()
		{
			return this.Connected;
		}

		void ISocket.Connect(RemoteAddress remote)
		{
			this.ConnectionFinished.Reset();
			IPAddress ipaddress = IPAddress.None;
			// A non-TCP address keeps IPAddress.None and port 7777 in the connect string.
			int port = 7777;
			if (remote.Type == AddressType.Tcp)
			{
				TcpAddress tcpAddress = (TcpAddress)remote;
				ipaddress = tcpAddress.Address;
				port = tcpAddress.Port;
			}
			lock (this.socketState)
			{
				this.ConnectionHandle = GNS_API.ConnectString(string.Format("{0}:{1}", ipaddress.ToString(), port));
				if (this.ConnectionHandle == 0U)
				{
					throw new SocketException();
				}
				// The buffers and the registration must exist before the wait below, because
				// Update finds sockets in Connections by handle when their events and data arrive.
				this.SetupBuffers();
				GNS_Socket.Connections[this.ConnectionHandle] = this;
			}
			// Waits until an event, a shutdown or Close sets this; Connected then tells success
			// from failure.
			this.ConnectionFinished.WaitOne();
			if (!this.Connected)
			{
				throw new SocketException();
			}
			this._remoteAddress = new TcpAddress(ipaddress, port);
		}

		private void SetupRemoteAddress()
		{
			// With no handle, an empty address string or no colon, the result stays IPAddress.None
			// with port 0.
			IPAddress address = IPAddress.None;
			int port = 0;
			if (this.ConnectionHandle != 0U)
			{
				string socketAddress = GNS_API.GetSocketAddresss(this.ConnectionHandle);
				if (!string.IsNullOrEmpty(socketAddress))
				{
					// Splits on the last colon so an IPv6 host keeps its inner colons, then strips
					// the brackets; for example "[::1]:7777" gives host "::1" and port 7777.
					int separatorIndex = socketAddress.LastIndexOf(':');
					string portText = string.Empty;
					string hostText = string.Empty;
					if (separatorIndex != -1)
					{
						hostText = socketAddress.Substring(0, separatorIndex);
						portText = socketAddress.Substring(separatorIndex + 1);
					}
					if (!string.IsNullOrEmpty(hostText) && !string.IsNullOrEmpty(portText))
					{
						hostText = hostText.Replace("[", "");
						hostText = hostText.Replace("]", "");
						IPAddress.TryParse(hostText, out address);
						int.TryParse(portText, out port);
					}
				}
			}
			this._remoteAddress = new TcpAddress(address, port);
		}

		private void SetupBuffers()
		{
			// The null check runs setup once per socket, so later calls don't add a second set of
			// slices to the pool, which is bounded at 512.
			if (this.ReceiveBuffer == null)
			{
				this.ReceiveBuffer = new byte[524288];
				this.ReceiveBufferSize = 0;
				// Makes 512 slices of 1024 bytes at offsets 0, 1024, … up to 523264, which
				// together cover the whole buffer.
				for (int i = 0; i < 512; i++)
				{
					this.AvailableBuffers.Add(new GNS_Socket.DataEntry(i * 1024, 1024));
				}
			}
		}

		unsafe void ISocket.AsyncSend(byte[] data, int offset, int size, SocketSendCallback callback, object state)
		{
			// When the filter returns false, nothing is sent, but the callback still runs, so the
			// caller sees the send as complete.
			if (!PeekJoin.FilterOutgoing(this, ref data, ref offset, ref size))
			{
				callback(state);
				return;
			}
			lock (this.socketState)
			{
				if (this.ConnectionHandle == 0U || !this.Connected)
				{
					throw new SocketException(-1);
				}
				int sent = 0;
				fixed (byte* ptr = data)
				{
					byte* current = ptr + offset;
					while (sent < size)
					{
						// Sends at most 8192 bytes per call; a 20000-byte payload goes out as
						// 8192, 8192 and 3616.
						int chunkSize = Math.Min(size - sent, 8192);
						GNS_API.SocketSend(this.ConnectionHandle, current, chunkSize);
						current += chunkSize;
						sent += chunkSize;
					}
				}
			}
			callback(state);
		}

		void ISocket.AsyncReceive(byte[] data, int offset, int size, SocketReceiveCallback callback, object state)
		{
			object receiveBuffer = this.ReceiveBuffer;
			lock (receiveBuffer)
			{
				int remaining = size;
				int receiveBufferSize = this.ReceiveBufferSize;
				// A read is limited to the bytes Update has counted; a 4096-byte request with 1500
				// bytes buffered copies and reports 1500, and with nothing buffered it reports 0.
				if (remaining > receiveBufferSize)
				{
					remaining = receiveBufferSize;
				}
				int totalRead = remaining;
				while (remaining > 0)
				{
					// A negative offset means no slice is in progress. Update queues a slice
					// before it counts the slice's bytes, so Take finds one waiting here.
					if (this.currentEntry.dataIndexOffset < 0)
					{
						this.currentEntry = this.Data.Take();
						this.currentEntryOffset = 0;
					}
					int copyLength = Math.Min(remaining, this.currentEntry.dataLength - this.currentEntryOffset);
					Array.Copy(this.ReceiveBuffer, this.currentEntry.dataIndexOffset + this.currentEntryOffset, data, offset, copyLength);
					this.currentEntryOffset += copyLength;
					offset += copyLength;
					// A fully read slice goes back to the pool with its 1024-byte length restored.
					// DataEntry is a struct, so resetting currentEntry afterward leaves the pooled
					// copy unchanged.
					if (this.currentEntryOffset == this.currentEntry.dataLength)
					{
						this.currentEntry.dataLength = 1024;
						this.AvailableBuffers.Add(this.currentEntry);
						this.currentEntry.dataIndexOffset = -1;
						this.currentEntry.dataLength = 0;
					}
					Interlocked.Add(ref this.ReceiveBufferSize, -copyLength);
					remaining -= copyLength;
				}
				callback(state, totalRead);
			}
		}

		bool ISocket.IsDataAvailable()
		{
			return this.IsDataAvailable;
		}

		RemoteAddress ISocket.GetRemoteAddress()
		{
			return this._remoteAddress;
		}

		private void OnAccepted(ISocket client)
		{
			// The field is read once, so the null check and the call use the same delegate.
			SocketConnectionAccepted listenerCallback = this._listenerCallback;
			if (listenerCallback == null)
			{
				return;
			}
			listenerCallback(client);
		}

		bool ISocket.StartListening(SocketConnectionAccepted callback)
		{
			lock (this.socketState)
			{
				this.SetupBuffers();
				this.ListenPortHandle = GNS_API.Listen(Netplay.ListenPort);
				if (this.ListenPortHandle == 0U)
				{
					return false;
				}
				// Update hands each new inbound connection to whichever socket last set
				// ListenSocket.
				GNS_Socket.ListenSocket = this;
				this._listenerCallback = callback;
			}
			return true;
		}

		void ISocket.StopListening()
		{
			lock (this.socketState)
			{
				if (this.ListenPortHandle != 0U)
				{
					GNS_API.CloseListen(this.ListenPortHandle);
					this.ListenPortHandle = 0U;
				}
				this._listenerCallback = null;
				if (this == GNS_Socket.ListenSocket)
				{
					GNS_Socket.ListenSocket = null;
				}
			}
		}

		public unsafe static void Update()
		{
			object updateLock = GNS_API.UpdateLock;
			lock (updateLock)
			{
				if (GNS_Socket.Connections.Count <= 0 && GNS_Socket.ListenSocket == null)
				{
					return;
				}
				// When GNS_API is not started, every tracked connection is marked failed, any
				// waiting Connect is released, and the table is cleared.
				if (!GNS_API.Started)
				{
					foreach (KeyValuePair<uint, GNS_Socket> connection in GNS_Socket.Connections)
					{
						if (connection.Value != null)
						{
							connection.Value.Connected = false;
							connection.Value.ConnectionFinished.Set();
						}
					}
					GNS_Socket.Connections.Clear();
				}
				else
				{
					fixed (uint* events = GNS_Socket.ConnectionEventBuffer)
					{
						// Events arrive as pairs of event code and handle, so the 256-slot buffer
						// holds at most 128 events per pass.
						int eventCount = GNS_API.ConnectionEvents(events, GNS_Socket.ConnectionEventBuffer.Length / 2);
						for (int i = 0; i < eventCount; i++)
						{
							GNS_Socket.ProcessConnectionEvent(events[i * 2], events[i * 2 + 1]);
						}
					}
				}
				uint handle = 0U;
				int length = 0;
				fixed (byte* transportBuffer = GNS_Socket.TransportBuffer)
				{
					// Messages are pulled one at a time into the shared TransportBuffer until a
					// zero handle or a zero length ends the loop.
					handle = GNS_API.Recieve(transportBuffer, ref length, TransportBufferSize);
				}
				while (handle != 0U && length > 0)
				{
					try
					{
						GNS_Socket socket;
						GNS_Socket.Connections.TryGetValue(handle, out socket);
						// A message whose handle is not in Connections is dropped.
						if (socket != null)
						{
							int sourceOffset = 0;
							int remaining = length;
							while (remaining > 0)
							{
								// A 2500-byte message fills slices of 1024, 1024 and 452 bytes,
								// and Take blocks when no free slice is left.
								int chunkSize = Math.Min(remaining, 1024);
								GNS_Socket.DataEntry dataEntry = socket.AvailableBuffers.Take();
								dataEntry.dataLength = chunkSize;
								Array.Copy(GNS_Socket.TransportBuffer, sourceOffset, socket.ReceiveBuffer, dataEntry.dataIndexOffset, dataEntry.dataLength);
								socket.Data.Add(dataEntry);
								// The count rises only after the slice is queued, which
								// AsyncReceive relies on when it calls Data.Take.
								Interlocked.Add(ref socket.ReceiveBufferSize, chunkSize);
								remaining -= chunkSize;
								sourceOffset += chunkSize;
							}
						}
					}
					catch (Exception value)
					{
						// The failure is reported, and the loop goes on to the next message.
						CrashWatcher.ReportNetworkException(value);
					}
					fixed (byte* transportBuffer2 = GNS_Socket.TransportBuffer)
					{
						handle = GNS_API.Recieve(transportBuffer2, ref length, TransportBufferSize);
					}
				}
			}
		}

		private static void ProcessConnectionEvent(uint connectionEvent, uint connectionHandle)
		{
			uint eventType = connectionEvent;
			// Code 1 marks a known socket connected, or creates an accepted socket when someone is
			// listening; code 2 marks a known socket disconnected; any other code is ignored.
			if (eventType != 1U)
			{
				if (eventType != 2U)
				{
					return;
				}
				GNS_Socket closedSocket = null;
				GNS_Socket.Connections.TryGetValue(connectionHandle, out closedSocket);
				if (closedSocket != null)
				{
					closedSocket.Connected = false;
					closedSocket.ConnectionFinished.Set();
					return;
				}
			}
			else
			{
				GNS_Socket existingSocket = null;
				GNS_Socket.Connections.TryGetValue(connectionHandle, out existingSocket);
				if (existingSocket != null)
				{
					existingSocket.Connected = true;
					existingSocket.ConnectionFinished.Set();
					return;
				}
				// A connect event for an unknown handle is treated as a new client only while a
				// listener exists.
				if (GNS_Socket.ListenSocket != null)
				{
					GNS_Socket acceptedSocket = new GNS_Socket();
					acceptedSocket.ConnectionHandle = connectionHandle;
					acceptedSocket.SetupRemoteAddress();
					acceptedSocket.SetupBuffers();
					acceptedSocket.Connected = true;
					// The socket is registered before the accept callback runs, so Update routes
					// later data for this handle to it.
					GNS_Socket.Connections[connectionHandle] = acceptedSocket;
					GNS_Socket.ListenSocket.OnAccepted(acceptedSocket);
				}
			}
		}

		/// <summary>
		/// Filled slices in arrival order, bounded at 512.
		/// </summary>
		private BlockingCollection<GNS_Socket.DataEntry> Data = new BlockingCollection<GNS_Socket.DataEntry>(new ConcurrentQueue<GNS_Socket.DataEntry>(), 512);

		/// <summary>
		/// Free slices that Update fills and AsyncReceive returns.
		/// </summary>
		private BlockingCollection<GNS_Socket.DataEntry> AvailableBuffers = new BlockingCollection<GNS_Socket.DataEntry>(new ConcurrentQueue<GNS_Socket.DataEntry>(), 512);

		/// <summary>
		/// The slice AsyncReceive is reading from; an offset of -1 means none.
		/// </summary>
		private GNS_Socket.DataEntry currentEntry = new GNS_Socket.DataEntry(-1, 0);

		private const int Num1kBuffers = 512;

		private const int NumTransmitBuffers = 512;

		private const int TransportBufferSize = 65536;

		private ManualResetEvent ConnectionFinished = new ManualResetEvent(false);

		private uint ConnectionHandle;

		private uint ListenPortHandle;

		private byte[] ReceiveBuffer;

		/// <summary>
		/// Bytes buffered but not yet read. It changes through Interlocked because Update and
		/// AsyncReceive hold different locks.
		/// </summary>
		private int ReceiveBufferSize;

		private const int MaximumReceiveBufferSize = 524288;

		/// <summary>
		/// Bytes already copied out of currentEntry.
		/// </summary>
		private int currentEntryOffset;

		/// <summary>
		/// Shared by all sockets and used only inside Update, under GNS_API.UpdateLock.
		/// </summary>
		private static readonly byte[] TransportBuffer = new byte[65536];

		private static GNS_Socket ListenSocket = null;

		private static ConcurrentDictionary<uint, GNS_Socket> Connections = new ConcurrentDictionary<uint, GNS_Socket>();

		private static uint[] ConnectionEventBuffer = new uint[256];

		private object socketState = new object();

		private RemoteAddress _remoteAddress;

		private SocketConnectionAccepted _listenerCallback;

		/// <summary>
		/// One slice of ReceiveBuffer, given by its start offset and byte count.
		/// </summary>
		public struct DataEntry
		{
			public DataEntry(int indexOffset, int length)
			{
				this.dataIndexOffset = indexOffset;
				this.dataLength = length;
			}

			public int dataIndexOffset;

			public int dataLength;
		}
	}
}
