// Stand-in for the game's NetMessage and MessageBuffer: the receive buffers keep the bytes they are
// given, and CheckBytes takes the complete messages (two-byte length first) out of them. The
// game's messages are not read or sent, since its protocol is not rebuilt.
using System;
using System.IO;
using Terraria.Localization;

namespace Terraria
{
	public class MessageBuffer
	{
		public const int readBufferMax = 131070;
		public byte[] readBuffer = new byte[readBufferMax];
		public int totalData;
		public bool checkBytes;
		public int whoAmI;
	}

	public static class NetMessage
	{
		public static MessageBuffer[] buffer = CreateBuffers();

		private static MessageBuffer[] CreateBuffers()
		{
			var buffers = new MessageBuffer[257];
			for (int i = 0; i < buffers.Length; i++)
				buffers[i] = new MessageBuffer { whoAmI = i };
			return buffers;
		}

		public static void SendData(int msgType, int remoteClient = -1, int ignoreClient = -1, NetworkText text = null, int number = 0, float number2 = 0f, float number3 = 0f, float number4 = 0f, int number5 = 0, int number6 = 0, int number7 = 0) { }

		public static void ReceiveBytes(byte[] bytes, int streamLength, int i = 256)
		{
			MessageBuffer b = buffer[i];
			lock (b)
			{
				int count = Math.Min(streamLength, b.readBuffer.Length - b.totalData);
				Buffer.BlockCopy(bytes, 0, b.readBuffer, b.totalData, count);
				b.totalData += count;
				b.checkBytes = true;
			}
		}

		public static void CheckBytes(int bufferIndex = 256)
		{
			MessageBuffer b = buffer[bufferIndex];
			lock (b)
			{
				int start = 0;
				while (b.totalData - start >= 2)
				{
					int length = BitConverter.ToUInt16(b.readBuffer, start);
					if (length < 2 || b.totalData - start < length)
						break;
					start += length;
				}
				Buffer.BlockCopy(b.readBuffer, start, b.readBuffer, 0, b.totalData - start);
				b.totalData -= start;
				b.checkBytes = false;
			}
		}

		public static void DecompressTileBlock(Stream stream) { }
	}
}
