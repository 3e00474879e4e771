// Stand-in for the game's MessageBuffer: a connection's receive buffer, and GetData, which reads one
// message from it. Only what a client needs to join a server and see the others is read (slot,
// password, world, map sections, spawn, players, inventory slots, chat, kick); the client's hook sees
// every message first. The game's full protocol is not rebuilt.
using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace Terraria
{
	public partial class MessageBuffer
	{
		public const int readBufferMax = 131070;
		public byte[] readBuffer = new byte[readBufferMax];
		public int totalData;
		public bool checkBytes;
		public int whoAmI;

		/// <summary>Every message, before the game reads it: <paramref name="start"/> is its type byte and
		/// <paramref name="length"/> counts from there. Set handled to keep the game from reading it.</summary>
		static partial void OnGetData(byte type, byte[] buffer, int start, int length, ref bool handled);

		/// <summary>The local player has just been spawned in the world the server sent.</summary>
		static partial void OnLocalSpawn();

		public void GetData(int start, int length)
		{
			byte type = readBuffer[start];
			bool handled = false;
			OnGetData(type, readBuffer, start, length, ref handled);
			if (handled)
				return;
			var reader = new BinaryReader(new MemoryStream(readBuffer, start + 1, length - 1), Encoding.UTF8);
			try
			{
				Read(type, reader, length - 1);
			}
			catch (EndOfStreamException)
			{
				// A message shorter than its type needs is skipped.
			}
		}

		private static void Read(byte type, BinaryReader reader, int size)
		{
			switch (type)
			{
			case 2:
				Netplay.Connection.StatusText = reader.ReadString();
				Netplay.Disconnect = true;
				break;
			case 3:
				int slot = reader.ReadByte();
				Player me = Main.ActivePlayerFileData.Player ?? Main.LocalPlayer;
				if (string.IsNullOrEmpty(me.name))
					me.name = "Player";
				if (string.IsNullOrEmpty(Main.ActivePlayerFileData.Path))
					Main.ActivePlayerFileData = new IO.PlayerFileData(Main.GetPlayerPathFromName(me.name, false), false) { Name = me.name, Player = me };
				me.whoAmI = slot;
				me.active = true;
				// The player moves to its slot on the server; the slot it leaves is nobody's.
				if (Main.player[Main.myPlayer] == me)
					Main.player[Main.myPlayer] = new Player { whoAmI = Main.myPlayer };
				Main.player[slot] = me;
				Main.myPlayer = slot;
				Main.statusText = "Found server";
				foreach (int message in new[] { 4, 68, 16, 42, 50 })
					NetMessage.SendData(message, number: slot);
				for (int i = 0; i < 10; i++)
					NetMessage.SendData(5, number: slot, number2: i);
				NetMessage.SendData(6);
				Netplay.Connection.State = 2;
				break;
			case 37:
				if (string.IsNullOrEmpty(Netplay.ServerPassword))
				{
					Netplay.Connection.StatusText = "This server needs a password.";
					Netplay.Disconnect = true;
				}
				else
					NetMessage.SendData(38);
				break;
			case 7:
				reader.ReadInt32();
				byte flags = reader.ReadByte();
				reader.ReadByte();
				int width = reader.ReadInt16(), height = reader.ReadInt16();
				Main.spawnTileX = reader.ReadInt16();
				Main.spawnTileY = reader.ReadInt16();
				Main.worldSurface = reader.ReadInt16();
				Main.rockLayer = reader.ReadInt16();
				Main.worldID = reader.ReadInt32();
				Main.worldName = reader.ReadString();
				Main.ServerSideCharacter = (flags & 64) != 0;
				Main.ActivePlayerFileData.ServerSideCharacter = Main.ServerSideCharacter;
				if (Netplay.Connection.State == 2)
				{
					Netplay.Connection.State = 3;
					Main.maxTilesX = width;
					Main.maxTilesY = height;
					Main.rightWorld = width * 16f;
					Main.bottomWorld = height * 16f;
					WorldGen.setWorldSize();
					WorldGen.clearWorld();
					Main.sectionManager = new WorldSections(Main.maxSectionsX, Main.maxSectionsY);
					Main.Map = new Map.WorldMap(width, height);
					Main.ActiveWorldFileData = new IO.WorldFileData(Main.GetWorldPathFromName(Main.worldName, false), false) { Name = Main.worldName, WorldSizeX = width, WorldSizeY = height };
					Main.statusText = "Requesting tile data";
					NetMessage.SendData(8, number: -1, number2: -1);
				}
				break;
			case 10:
				NetMessage.DecompressTileBlock(reader.BaseStream);
				break;
			case 11:
				WorldGen.SectionTileFrame(reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16());
				break;
			case 49:
				Player local = Main.LocalPlayer;
				local.position = new Vector2(Main.spawnTileX * 16, Main.spawnTileY * 16 - local.height);
				NetMessage.SendData(12, number: Main.myPlayer);
				NetMessage.SendData(36, number: Main.myPlayer);
				OnLocalSpawn();
				Netplay.Connection.State = 10;
				Main.gameMenu = false;
				Main.menuMode = 0;
				Main.statusText = "";
				Main.EnteredWorld();
				break;
			case 4:
				Player other = Main.player[reader.ReadByte()];
				reader.ReadByte();
				reader.ReadByte();
				other.name = reader.ReadString();
				break;
			case 5:
				Player owner = Main.player[reader.ReadByte()];
				int index = reader.ReadInt16();
				int stack = reader.ReadInt16();
				byte prefix = reader.ReadByte();
				int netId = reader.ReadInt16();
				if (index >= 0 && index < ID.PlayerItemSlotID.Count)
				{
					var item = new Item();
					item.SetDefaults(netId);
					item.stack = stack;
					item.prefix = prefix;
					var slotOf = new ID.PlayerItemSlotID.SlotReference(owner, index);
					slotOf.Item = item;
				}
				break;
			case 12:
				Player spawned = Main.player[reader.ReadByte()];
				spawned.position = new Vector2(reader.ReadInt16() * 16, reader.ReadInt16() * 16 - spawned.height);
				break;
			case 13:
				Player moved = Main.player[reader.ReadByte()];
				byte[] controls = reader.ReadBytes(5);
				moved.position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
				// Bit 64 of the third control byte: a camera target follows.
				moved.netCameraTarget = (controls[2] & 64) != 0 ? new Vector2(reader.ReadSingle(), reader.ReadSingle()) : (Vector2?)null;
				break;
			case 36:
				Player zoned = Main.player[reader.ReadByte()];
				zoned.zone1 = reader.ReadByte();
				zoned.zone2 = reader.ReadByte();
				zoned.zone3 = reader.ReadByte();
				zoned.zone4 = reader.ReadByte();
				zoned.zone5 = reader.ReadByte();
				break;
			case 117:
				// The player hurt, the reason (flags; flag 2: the NPC's index follows), the damage.
				Player struck = Main.player[reader.ReadByte()];
				struck.lastHurtReason = new DataStructures.PlayerDeathReason();
				if ((reader.ReadByte() & 2) != 0)
					struck.lastHurtReason.SourceNPCIndex = reader.ReadInt16();
				struck.lastHurtDamage = reader.ReadInt16();
				break;
			case 14:
				Player joined = Main.player[reader.ReadByte()];
				joined.active = reader.ReadByte() != 0;
				break;
			case 16:
				Player hurt = Main.player[reader.ReadByte()];
				hurt.statLife = reader.ReadInt16();
				hurt.statLifeMax = reader.ReadInt16();
				break;
			case 82:
				if (reader.ReadUInt16() != 1)
					break;
				int author = reader.ReadByte();
				string text = reader.ReadString();
				var color = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
				Main.NewText(author < Main.maxPlayers ? "<" + Main.player[author].name + "> " + text : text, color.R, color.G, color.B);
				break;
			}
		}
	}
}
