// Stand-in for the game's WorldFile: the game's world format is not rebuilt, so a world file's
// entry carries what the file system tells (its name and path), and a saved world is the plainest
// record of what the stand-in holds (name, size, spawn, layers and every tile's fields), deflated.
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework;

namespace Terraria.IO
{
	public static class WorldFile
	{
		public static WorldFileData GetAllMetadata(string file, bool cloudSave)
		{
			if (!File.Exists(file))
				return null;
			return new WorldFileData(file, cloudSave)
			{
				Name = System.IO.Path.GetFileNameWithoutExtension(file),
				IsValid = new FileInfo(file).Length > 0,
				CreationTime = File.GetCreationTime(file),
				LastPlayed = File.GetLastWriteTime(file),
			};
		}

		// Each tile's on/off fields, in the order they are saved.
		private static readonly Func<Tile, bool>[] Flags =
		{
			t => t.active(), t => t.inActive(), t => t.halfBrick(), t => t.actuator(), t => t.wire(), t => t.wire2(), t => t.wire3(),
			t => t.wire4(), t => t.invisibleBlock(), t => t.invisibleWall(), t => t.fullbrightBlock(), t => t.fullbrightWall(),
		};
		private static readonly Action<Tile, bool>[] SetFlags =
		{
			(t, v) => t.active(v), (t, v) => t.inActive(v), (t, v) => t.halfBrick(v), (t, v) => t.actuator(v), (t, v) => t.wire(v), (t, v) => t.wire2(v), (t, v) => t.wire3(v),
			(t, v) => t.wire4(v), (t, v) => t.invisibleBlock(v), (t, v) => t.invisibleWall(v), (t, v) => t.fullbrightBlock(v), (t, v) => t.fullbrightWall(v),
		};

		/// <summary>Writes the world held now into the active world's file.</summary>
		public static void SaveWorld()
		{
			string path = Main.ActiveWorldFileData.Path, written = path + ".tmp";
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			try
			{
				using (var w = new BinaryWriter(new GZipStream(File.Create(written), CompressionLevel.Fastest)))
				{
					w.Write(Main.worldName);
					w.Write(Main.maxTilesX);
					w.Write(Main.maxTilesY);
					w.Write(Main.spawnTileX);
					w.Write(Main.spawnTileY);
					w.Write(Main.worldSurface);
					w.Write(Main.rockLayer);
					for (int x = 0; x < Main.maxTilesX; x++)
						for (int y = 0; y < Main.maxTilesY; y++)
						{
							Tile t = Main.tile[x, y] ?? new Tile();
							int flags = 0;
							for (int i = 0; i < Flags.Length; i++)
								flags |= Flags[i](t) ? 1 << i : 0;
							w.Write((ushort)flags);
							w.Write(t.type);
							w.Write(t.wall);
							w.Write(t.frameX);
							w.Write(t.frameY);
							w.Write(t.liquid);
							w.Write(t.liquidType());
							w.Write(t.slope());
							w.Write(t.color());
							w.Write(t.wallColor());
						}
				}
				// Only a whole world takes the name: a save cut short leaves none.
				File.Delete(path);
				File.Move(written, path);
			}
			finally { File.Delete(written); }
		}

		/// <summary>Reads the active world's file into the game and enters it alone with the player chosen, as playing a world does.</summary>
		public static void LoadWorld()
		{
			using (var r = new BinaryReader(new GZipStream(File.OpenRead(Main.ActiveWorldFileData.Path), CompressionMode.Decompress)))
			{
				Main.worldName = r.ReadString();
				Main.maxTilesX = r.ReadInt32();
				Main.maxTilesY = r.ReadInt32();
				Main.spawnTileX = r.ReadInt32();
				Main.spawnTileY = r.ReadInt32();
				Main.worldSurface = r.ReadDouble();
				Main.rockLayer = r.ReadDouble();
				Main.rightWorld = Main.maxTilesX * 16f;
				Main.bottomWorld = Main.maxTilesY * 16f;
				WorldGen.setWorldSize();
				WorldGen.clearWorld();
				for (int x = 0; x < Main.maxTilesX; x++)
					for (int y = 0; y < Main.maxTilesY; y++)
					{
						Tile t = Main.tile[x, y];
						int flags = r.ReadUInt16();
						for (int i = 0; i < SetFlags.Length; i++)
							SetFlags[i](t, (flags & 1 << i) != 0);
						t.type = r.ReadUInt16();
						t.wall = r.ReadUInt16();
						t.frameX = r.ReadInt16();
						t.frameY = r.ReadInt16();
						t.liquid = r.ReadByte();
						t.liquidType(r.ReadByte());
						t.slope(r.ReadByte());
						t.color(r.ReadByte());
						t.wallColor(r.ReadByte());
					}
			}
			Main.ActiveWorldFileData.WorldSizeX = Main.maxTilesX;
			Main.ActiveWorldFileData.WorldSizeY = Main.maxTilesY;
			Main.sectionManager = new WorldSections(Main.maxSectionsX, Main.maxSectionsY);
			for (int x = 0; x < Main.maxSectionsX; x++)
				for (int y = 0; y < Main.maxSectionsY; y++)
					Main.sectionManager.SetSectionLoaded(x, y);
			Main.netMode = 0;
			Main.myPlayer = 0;
			Player me = Main.ActivePlayerFileData.Player ?? Main.player[0];
			Main.player[0] = me;
			me.whoAmI = 0;
			me.active = true;
			me.position = new Vector2(Main.spawnTileX * 16, Main.spawnTileY * 16 - me.height);
			Main.gameMenu = false;
			Main.menuMode = 0;
			Main.EnteredWorld();
		}
	}
}
