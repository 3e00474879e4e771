// Stand-in for the game's NetMessage: the receive buffers keep the bytes they are given, and
// CheckBytes takes the complete messages (two-byte length first) out of them and hands each to
// MessageBuffer.GetData. SendData writes, in the game's framing, the few client messages the
// stand-in's connection needs (join, player, spawn, movement, map request, chat, tile edits); the
// game's full protocol is not rebuilt.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Terraria.Localization;

namespace Terraria
{
	public static partial class NetMessage
	{
		/// <summary>The game's version string a client says hello with: its release, or the one the client names.</summary>
		public static string Release
		{
			get
			{
				int release = 279;
				OnHelloRelease(ref release);
				return "Terraria" + release;
			}
		}

		/// <summary>The release the hello names; the client may name another.</summary>
		static partial void OnHelloRelease(ref int release);

		/// <summary>Every message the game sends; set blocked to keep it from going out.</summary>
		static partial void OnSendData(int msgType, int number, float number2, float number3, float number4, ref bool blocked);

		public static MessageBuffer[] buffer = CreateBuffers();

		private static MessageBuffer[] CreateBuffers()
		{
			var buffers = new MessageBuffer[257];
			for (int i = 0; i < buffers.Length; i++)
				buffers[i] = new MessageBuffer { whoAmI = i };
			return buffers;
		}

		public static void SendData(int msgType, int remoteClient = -1, int ignoreClient = -1, NetworkText text = null, int number = 0, float number2 = 0f, float number3 = 0f, float number4 = 0f, int number5 = 0, int number6 = 0, int number7 = 0)
		{
			if (Main.netMode != 1)
				return;
			bool blocked = false;
			OnSendData(msgType, number, number2, number3, number4, ref blocked);
			if (blocked)
				return;
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream, Encoding.UTF8);
			w.Write((ushort)0);
			w.Write((byte)msgType);
			Player p = number >= 0 && number < Main.player.Length ? Main.player[number] : Main.LocalPlayer;
			switch (msgType)
			{
			case 1:
				w.Write(Release);
				break;
			case 4:
				w.Write((byte)number);
				w.Write((byte)p.skinVariant);
				w.Write((byte)p.hair);
				w.Write(p.name);
				break;
			case 5:
				w.Write((byte)number);
				w.Write((short)number2);
				Item item = number2 >= 0 && number2 < ID.PlayerItemSlotID.Count ? new ID.PlayerItemSlotID.SlotReference(p, (int)number2).Item : new Item();
				w.Write((short)item.stack);
				w.Write(item.prefix);
				int netId = item.type;
				OnItemNetId(item, ref netId);
				w.Write((short)netId);
				break;
			case 6:
				break;
			case 8:
				w.Write(number);
				w.Write((int)number2);
				break;
			case 12:
				w.Write((byte)number);
				w.Write((short)Main.spawnTileX);
				w.Write((short)Main.spawnTileY);
				break;
			case 13:
				w.Write((byte)number);
				w.Write(new byte[4]);
				w.Write((byte)p.selectedItem);
				w.Write(p.position.X);
				w.Write(p.position.Y);
				break;
			case 16:
				w.Write((byte)number);
				w.Write((short)p.statLife);
				w.Write((short)p.statLifeMax);
				break;
			case 17:
				w.Write((byte)number);
				w.Write((short)number2);
				w.Write((short)number3);
				w.Write((short)number4);
				w.Write((byte)number5);
				break;
			case 36:
				w.Write((byte)number);
				foreach (byte zone in new byte[] { p.zone1, p.zone2, p.zone3, p.zone4, p.zone5 })
					w.Write(zone);
				break;
			case 38:
				w.Write(Netplay.ServerPassword ?? "");
				break;
			case 42:
				w.Write((byte)number);
				w.Write((short)p.statMana);
				w.Write((short)p.statManaMax);
				break;
			case 48:
			case 63:
			case 64:
				w.Write((short)number);
				w.Write((short)number2);
				w.Write((byte)number3);
				break;
			case 50:
				w.Write((byte)number);
				break;
			case 68:
				w.Write(Main.clientUUID ?? "");
				break;
			default:
				return;
			}
			SendBytes(stream);
		}

		/// <summary>A chat line the player sends, in the game's chat module (82, module 1, "Say").</summary>
		public static void SendChatMessageFromClient(string text)
		{
			if (Main.netMode != 1)
				return;
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream, Encoding.UTF8);
			w.Write((ushort)0);
			w.Write((byte)82);
			w.Write((ushort)1);
			w.Write("Say");
			w.Write(text ?? "");
			SendBytes(stream);
		}

		/// <summary>The id an item is sent as; the client may name another.</summary>
		static partial void OnItemNetId(Item item, ref int netId);

		private static void SendBytes(MemoryStream stream)
		{
			byte[] packet = stream.ToArray();
			packet[0] = (byte)(packet.Length & 0xFF);
			packet[1] = (byte)(packet.Length >> 8);
			try
			{
				Netplay.Connection.Socket.AsyncSend(packet, 0, packet.Length, state => { });
			}
			catch
			{
				// A send on a connection that is going away is lost, as the game's is.
			}
		}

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

		/// <summary>Hands each complete message in the buffer to its GetData, then keeps what is left.</summary>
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
					if (length > 2)
						b.GetData(start + 2, length - 2);
					start += length;
				}
				Buffer.BlockCopy(b.readBuffer, start, b.readBuffer, 0, b.totalData - start);
				b.totalData -= start;
				b.checkBytes = false;
			}
		}

		/// <summary>A section of tiles (packet 10): deflated x, y (int) and width, height (short). The
		/// stand-in keeps no tile data from it; the sections it covers count as loaded.</summary>
		public static void DecompressTileBlock(Stream stream)
		{
			using (var inflate = new DeflateStream(stream, CompressionMode.Decompress, true))
			using (var reader = new BinaryReader(inflate))
			{
				int x = reader.ReadInt32(), y = reader.ReadInt32();
				int width = reader.ReadInt16(), height = reader.ReadInt16();
				if (Main.sectionManager == null)
					return;
				for (int sx = Netplay.GetSectionX(x); sx <= Netplay.GetSectionX(x + width - 1) && sx < Main.maxSectionsX; sx++)
					for (int sy = Netplay.GetSectionY(y); sy <= Netplay.GetSectionY(y + height - 1) && sy < Main.maxSectionsY; sy++)
						if (sx >= 0 && sy >= 0)
							Main.sectionManager.SetSectionLoaded(sx, sy);
			}
		}
	}
}
