/*
 * Reads and writes TEdit schematic files (.TEditSch) for the copy buffer held in Selection. Save
 * and Load run on a background task behind a busy flag, take a path from ForcedDialogPath or a
 * file dialog, and move tiles between Selection.CopiedTiles and the file. WriteCopied and
 * ReadTiles do the same work without chat messages or mode changes. Tiles are stored column by
 * column (x outer, y inner), each as one to four header bytes plus data, and a run of identical
 * cells down a column becomes one entry with a count. StoreSingleTileData and FetchSingleTileData
 * must agree bit for bit, and the reader takes frame importance from the file's table through the
 * thread-static FileFrameImportant, which callers set before reading and clear afterward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Terraria;
using Terraria.ID;
using Terraria.Utilities.FileBrowser;
using IxbeLia.Core;

namespace IxbeLia.Building
{
	public static class SchematicFiles
	{
		/// <summary>
		/// Being async void, it returns to the caller at the first await; the try/catch reports any
		/// failure, including one thrown inside the task, in chat and clears SavingTEDITSchematic.
		/// </summary>
		public static async void Save()
		{
			try
			{
				// Refuses while a fill/delete copy is still filling CopiedTiles, or while another
				// save holds the flag.
				if (Selection.CopyingFromFillOrDelMode)
				{
					ClientChat.Error("Please wait for the copying to finish.");
				}
				else if (Selection.SavingTEDITSchematic)
				{
					ClientChat.Error("Already saving a schematic, please wait for the operation to finish.");
				}
				else
				{
					// Set before the task starts so a second call made meanwhile hits the check
					// above; each exit path below, including the catch, resets it.
					Selection.SavingTEDITSchematic = true;
					await Task.Run(delegate()
					{
						// With an active selection the buffer is rebuilt from the world first;
						// otherwise the tiles already in CopiedTiles, such as a loaded schematic,
						// are saved as they are.
						if (Selection.SelectionMode)
						{
							// The corners may be given in any order; e.g. A=(10,5) and B=(7,8)
							// give start (7,5) and size 4x4.
							int startX = Math.Min(Selection.SelectionA.X, Selection.SelectionB.X);
							int startY = Math.Min(Selection.SelectionA.Y, Selection.SelectionB.Y);
							Selection.SchematicSizeX = Math.Abs(Selection.SelectionA.X - Selection.SelectionB.X) + 1;
							Selection.SchematicSizeY = Math.Abs(Selection.SelectionA.Y - Selection.SelectionB.Y) + 1;
							// Columns are filled top to bottom, x outer and y inner, which is the
							// order SaveAllTileData walks the list in.
							Selection.CopiedTiles.Clear();
							// Cells outside the world are stored as empty tiles, so the list always
							// holds width*height entries.
							for (int i = startX; i < startX + Selection.SchematicSizeX; i++)
							{
								for (int j = startY; j < startY + Selection.SchematicSizeY; j++)
								{
									Tile tile = Framing.GetTileSafely(i, j);
									if (WorldGen.InWorld(i, j, 0))
									{
										TileCopy tileCopy = new TileCopy(tile);
										Selection.CopiedTiles.Add(tileCopy);
									}
									else
									{
										Selection.CopiedTiles.Add(new TileCopy());
									}
								}
							}
						}
						// Reached when there is no selection and nothing has been loaded or
						// copied.
						if (Selection.CopiedTiles.Count <= 0)
						{
							ClientChat.Error("You haven't loaded any schematics nor have you copied any tiles.");
							Selection.SavingTEDITSchematic = false;
						}
						else
						{
							ClientChat.Info("Saving T-Edit Schematics...");
							string path;
							// A forced path is used once and cleared, so the next save shows the
							// file dialog again.
							if (SchematicFiles.ForcedDialogPath != null)
							{
								path = SchematicFiles.ForcedDialogPath;
								SchematicFiles.ForcedDialogPath = null;
							}
							else
							{
								path = FileBrowser.OpenFileSavePanel("Save TEdit Schematic File", "TEditSch");
							}
							if (!Directory.Exists(Path.Combine(Main.SavePath, "Schematics")))
							{
								Directory.CreateDirectory(Path.Combine(Main.SavePath, "Schematics"));
							}
							// A null path writes nothing and only clears the flag.
							if (path != null)
							{
								// The check ignores case, so "a.TEDITSCH" is kept as is while "a"
								// becomes "a.TEditSch".
								if (!path.ToLower().EndsWith(".teditsch"))
								{
									path += ".TEditSch";
								}
								// FileMode.Create replaces an existing file of that name.
								using (FileStream fileStream = new FileStream(path, FileMode.Create))
								{
									using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                                    {
										string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
										// When nothing is selected, the size comes from
										// SchematicSizeX/Y.
										int width = (!Selection.SelectionMode) ? Selection.SchematicSizeX : (Math.Abs(Selection.SelectionA.X - Selection.SelectionB.X) + 1);
										int height = (!Selection.SelectionMode) ? Selection.SchematicSizeY : (Math.Abs(Selection.SelectionA.Y - Selection.SelectionB.Y) + 1);
										if (width >= 1000 || height >= 1000)
										{
											ClientChat.Info("Larger sizes take longer to save...");
										}
										// Header order is name, version, tile-type count, packed
										// frame-important bits, width, height; ReadTiles and Load
										// read them back in exactly this order.
										short tileCount = (short)TileID.Count;
										binaryWriter.Write(fileNameWithoutExtension);
										binaryWriter.Write(SchematicVersion);
										binaryWriter.Write(tileCount);
										// Readers take (tileCount + 7) / 8 bytes here, so the
										// written table must be exactly that long or every later
										// field shifts.
										binaryWriter.Write(TileItemLookup.BuildTileFrameImportantBits());
										binaryWriter.Write(width);
										binaryWriter.Write(height);
										SchematicFiles.SaveAllTileData(binaryWriter, width, height);
										// Trailer after the tile data: an int 0, a short 0 and an
										// int 0, then name, version, width and height again;
										// WriteCopied writes the same bytes.
										binaryWriter.Write(0);
										short emptyCount = 0;
										binaryWriter.Write(emptyCount);
										binaryWriter.Write(0);
										binaryWriter.Write(fileNameWithoutExtension);
										binaryWriter.Write(SchematicVersion);
										binaryWriter.Write(width);
										binaryWriter.Write(height);
										ClientChat.Info(string.Format("Saved: {0}  |  Size: [X: {1} Y: {2}]  |  Version: {3}", new object[]
										{
								fileNameWithoutExtension,
								width,
								height,
								SchematicVersion
										}));
										Selection.SavingTEDITSchematic = false;
									}
								}
							}
							Selection.SavingTEDITSchematic = false;
						}
					});
					Selection.SavingTEDITSchematic = false;
				}
			}
			catch (Exception ex)
			{
				ClientChat.Error(string.Format("An error has occured while attempting to save TEditSch files\n{0}", ex));
				Selection.SavingTEDITSchematic = false;
				ClientLog.LogException(ex);
			}
		}

		/// <summary>
		/// Writes CopiedTiles in Save's layout to a given path and name without chat; returns false
		/// without writing when the buffer is empty or holds fewer than
		/// SchematicSizeX*SchematicSizeY tiles, because SaveAllTileData indexes up to width*height
		/// - 1.
		/// </summary>
		public static bool WriteCopied(string path, string name) {
			System.Collections.Generic.List<IxbeLia.Building.TileCopy> tileCopyList = IxbeLia.Building.Selection.CopiedTiles;
			int width = IxbeLia.Building.Selection.SchematicSizeX;
			int height = IxbeLia.Building.Selection.SchematicSizeY;
			if (tileCopyList == null || tileCopyList.Count <= 0 || width <= 0 || height <= 0 || tileCopyList.Count < width * height) {
				return false;
			}

			using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create))
			using (System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(fileStream)) {
				binaryWriter.Write(name);
				binaryWriter.Write(IxbeLia.Building.SchematicFiles.SchematicVersion);
				binaryWriter.Write((short)Terraria.ID.TileID.Count);
				binaryWriter.Write(IxbeLia.Building.TileItemLookup.BuildTileFrameImportantBits());
				binaryWriter.Write(width);
				binaryWriter.Write(height);
				IxbeLia.Building.SchematicFiles.SaveAllTileData(binaryWriter, width, height);
				binaryWriter.Write(0);
				binaryWriter.Write((short)0);
				binaryWriter.Write(0);
				binaryWriter.Write(name);
				binaryWriter.Write(IxbeLia.Building.SchematicFiles.SchematicVersion);
				binaryWriter.Write(width);
				binaryWriter.Write(height);
			}

			return true;
		}

		/// <summary>
		/// Reads a schematic without touching Selection and returns null for an unsupported version
		/// or size; the out values then hold whatever was read before the rejection.
		/// </summary>
		public static System.Collections.Generic.List<IxbeLia.Building.TileCopy> ReadTiles(string path, out string name, out int width, out int height) {
			name = "";
			width = 0;
			height = 0;

			using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
			using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(fileStream)) {
				name = binaryReader.ReadString();
				int schematicVersion = binaryReader.ReadInt32();
				// Version numbers carry an offset of 10000 or 20000; e.g. 10326 gives 326 and
				// 20300 gives 300, and the reduced value must lie in 269..400.
				int compatibleSchematicVersion = schematicVersion > 20000 ? schematicVersion - 20000 :
					schematicVersion > 10000 ? schematicVersion - 10000 : schematicVersion;
				if (schematicVersion < 10000 || compatibleSchematicVersion < 269 || compatibleSchematicVersion > 400)
				{
					return null;
				}

				int tileCount = (int)binaryReader.ReadInt16();
				// Flags are packed eight per byte, lowest bit first; e.g. 700 types take (700 + 7)
				// / 8 = 88 bytes and type 10 is bit 2 of byte 1.
				byte[] packedFrameBits = binaryReader.ReadBytes((tileCount + 7) / 8);
				width = binaryReader.ReadInt32();
				height = binaryReader.ReadInt32();

				// The product is taken in long so a huge width*height cannot overflow before it is
				// compared with the 4,000,000-cell cap.
				if (width <= 0 || height <= 0 || (long)width * height > 4000000L)
				{
					return null;
				}

				bool[] frameImportantBits = new bool[tileCount];
				for (int i = 0; i < tileCount; i++)
				{
					frameImportantBits[i] = (packedFrameBits[i / 8] >> i % 8 & 1) != 0;
				}

				List<TileCopy> tiles = new List<TileCopy>(width * height);

				// FetchSingleTileData reads the table from here; clearing it in finally means a
				// later read on this thread falls back to the game table even if this one throws.
				FileFrameImportant = frameImportantBits;
				try
				{
					for (int x = 0; x < width; x++)
					{
						for (int y = 0; y < height; y++)
						{
							int compression;
							TileCopy tile = FetchSingleTileData(binaryReader, compatibleSchematicVersion, out compression);
							tiles.Add(tile);
							// A run repeats the tile only down the current column; any count left
							// when the column ends is dropped.
							while (compression > 0 && y + 1 < height)
							{
								compression--;
								y++;
								tiles.Add(tile);
							}
						}
					}
				}
				finally
				{
					FileFrameImportant = null;
				}

				return tiles;
			}
		}

		/// <summary>
		/// Loads a chosen .TEditSch into CopiedTiles and, on success, switches the client to paste
		/// mode; like Save it returns to its caller at the await.
		/// </summary>
		public static async void Load()
		{
			try
			{
				if (Selection.OpeningTEDITSchematic)
				{
					ClientChat.Error("Already loading a schematic, please wait for the operation to finish.");
					return;
				}
				else
				{
					// The flag is set before the task starts so a second call made meanwhile is
					// refused above.
					Selection.OpeningTEDITSchematic = true; PhotoImport.Cancel();
					await Task.Run(delegate ()
					{
						ClientChat.Info("Opening T-Edit Schematics...");
						string path;
						if (SchematicFiles.ForcedDialogPath != null)
						{
							path = SchematicFiles.ForcedDialogPath;
							SchematicFiles.ForcedDialogPath = null;
						}
						else
						{
							path = FileBrowser.OpenFilePanel("Import TEdit Schematic File", "TEditSch");
						}
						if (!Directory.Exists(Path.Combine(Main.SavePath, "Schematics")))
						{
							Directory.CreateDirectory(Path.Combine(Main.SavePath, "Schematics"));
						}
						if (path != null)
						{
							// Unlike Save, a missing extension is refused rather than appended.
							if (!path.ToLower().EndsWith(".teditsch"))
							{
								ClientChat.Error("This isn't a valid TEdit Schematic file. Schematic files use the .TEditSch extension.");
								Selection.OpeningTEDITSchematic = false;
							}
							else
							{
								Selection.PasteDelayCounter = Selection.PasteDelay;
								bool loaded = false;
								using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
								{
									using (BinaryReader binaryReader = new BinaryReader(fileStream))
									{
										string sch_Name = binaryReader.ReadString();
										int rawVersion = binaryReader.ReadInt32();
										// Same offset rule as ReadTiles; messages show the reduced
										// number for too-old files but the raw number for too-new
										// ones and on success.
										int schematicVersion = (rawVersion > 20000) ? (rawVersion - 20000) : ((rawVersion > 10000) ? (rawVersion - 10000) : rawVersion);
										if (rawVersion < 10000 || schematicVersion < 269)
										{
											ClientChat.Error(string.Format("Schematic version {0} isn't compatible with this client.\nThe schematic you've selected was saved on an outdated world.\nRe-save it with TEdit for 1.4.4.9 or newer.", schematicVersion));
										}
										else
										{
											if (schematicVersion <= 400)
											{
												// The buffer is cleared only after the version
												// passes but before the size check, so a version
												// rejection keeps the old copy while a size
												// rejection leaves it empty.
												if (Selection.CopiedTiles.Count > 0)
												{
													Selection.CopiedTiles.Clear();
												}
												int tileCount = (int)binaryReader.ReadInt16();
												byte[] packedFrameBits = binaryReader.ReadBytes((tileCount + 7) / 8);
												// Set inside the task, on the same thread that then
												// runs LoadAllTileData, since each thread sees its
												// own value.
												FileFrameImportant = new bool[tileCount];
												for (int i = 0; i < tileCount; i++)
												{
													FileFrameImportant[i] = ((packedFrameBits[i / 8] >> i % 8 & 1) != 0);
												}
												int maxX = binaryReader.ReadInt32();
												int maxY = binaryReader.ReadInt32();
												if (maxX <= 0 || maxY <= 0 || (long)maxX * maxY > 4000000L)
												{
													FileFrameImportant = null;
													ClientChat.Error(string.Format("Schematic size [X: {0}, Y: {1}] isn't supported by this client.", maxX, maxY));
												}
												else
												{
													try
													{
														// LoadAllTileData also sets SchematicSizeX/Y, so
														// size and tiles stay in step.
														Selection.CopiedTiles = SchematicFiles.LoadAllTileData(binaryReader, maxX, maxY, sch_Name, schematicVersion);
													}
													finally
													{
														FileFrameImportant = null;
													}
													ClientChat.Info(string.Format("Selected: {0}  |  Size: [X: {1}, Y: {2}]  |  Version: {3}", new object[]
													{
											sch_Name,
											maxX,
											maxY,
											rawVersion
													}));
													loaded = true;
												}
												Selection.OpeningTEDITSchematic = false;
											}
											else
											{
												ClientChat.Error(string.Format("Schematic version {0} isn't compatible with this client.\nThe schematic you've selected was saved on a newer, unsupported version.", rawVersion));
											}
										}
									}
								}
								Selection.OpeningTEDITSchematic = false;
								// Mode changes happen only after a full read; an exception from
								// LoadAllTileData reaches the outer catch and leaves the modes as
								// they were.
								if (loaded)
								{
									BrushState.DisableBrushes();
									Selection.SelectionMode = false;
									Selection.CopyMode = false;
									PixelArt.DrawPhotoMode = false;
									Selection.PasteMode = true;
									Selection.PasteDelayCounter = Selection.PasteDelay;
								}
							}
						}
						Selection.OpeningTEDITSchematic = false;
					});
				}
			}
			catch (Exception ex)
			{
				ClientChat.Error(string.Format("An error has occured while attempting to load TEditSch files\n{0}", ex));
				ClientLog.LogException(ex);
			}
			// Runs after the task or an error; the early return above skips it, so another load's
			// flag is left alone.
			Selection.OpeningTEDITSchematic = false;
		}
		/// <summary>
		/// Decodes one tile in the order StoreSingleTileData writes it and reports in compression
		/// how many following cells in the column repeat it.
		/// </summary>
		public static TileCopy FetchSingleTileData(BinaryReader r, int schematicVersion, out int compression)
		{
			TileCopy tileCopy = new TileCopy();
			byte header4 = 0;
			byte header3 = 0;
			byte header2 = 0;
			// Bit 0 of each header says the next header byte follows, so a tile without wires,
			// shapes or extras takes a single header byte.
			byte header1 = r.ReadByte();
			bool hasHeader2 = false;
			bool hasHeader3 = false;
			bool header1HasNext = (header1 & 1) == 1;
			if (header1HasNext)
			{
				hasHeader2 = true;
				header2 = r.ReadByte();
			}
			if (hasHeader2 && (header2 & 1) == 1)
			{
				hasHeader3 = true;
				header3 = r.ReadByte();
			}
			if (schematicVersion >= 269 & hasHeader3 && (header3 & 1) == 1)
			{
				header4 = r.ReadByte();
			}
			// In header1, bit 1 marks an active tile, bit 2 a wall, bits 3-4 the liquid kind, bit
			// 5 a two-byte type and bits 6-7 the size of the run count.
			if ((header1 & 2) == 2)
			{
				tileCopy.active(true);
				int tileType;
				if ((header1 & 32) != 32)
				{
					tileType = (int)r.ReadByte();
				}
				else
				{
					// Two-byte types are little-endian; e.g. bytes 0x2C then 0x01 give type 300.
					byte lowByte = r.ReadByte();
					byte highByte = r.ReadByte();
					tileType = (int)highByte;
					tileType = ((tileType << 8) | lowByte);
				}
				tileCopy.type = (ushort)tileType;
				bool[] frameImportant = FileFrameImportant;
				// The file's table decides when it is set and long enough for the type; otherwise
				// the running game's table decides whether frames follow.
				bool isFrameImportant = frameImportant != null && tileType < frameImportant.Length ? frameImportant[tileType] : Main.tileFrameImportant[tileType];
				bool readFrames = isFrameImportant;
				if (readFrames)
				{
					tileCopy.frameX = r.ReadInt16();
					tileCopy.frameY = r.ReadInt16();
					if (tileCopy.type ==TileID.MinecartTrack)
					{
						tileCopy.frameY = -1;
					}
				}
				else
				{
					tileCopy.frameX = -1;
					tileCopy.frameY = -1;
				}
				if ((header3 & 8) == 8)
				{
					tileCopy.color(r.ReadByte());
				}
			}
			if ((header1 & 4) == 4)
			{
				tileCopy.wall = (ushort)r.ReadByte();
				if ((header3 & 16) == 16)
				{
					tileCopy.wallColor(r.ReadByte());
				}
			}
			// Bits 3-4 give 1 with no kind flag, 2 lava and 3 honey; header3 bit 7 overrides them
			// as shimmer, matching StoreSingleTileData.
			byte liquidBits = (byte)((header1 & 24) >> 3);
			if (liquidBits != 0)
			{
				tileCopy.liquid = r.ReadByte();
				if (schematicVersion >= 269 && (header3 & 128) == 128)
				{
					tileCopy.shimmer(true);
				}
				else if (liquidBits > 1)
				{
					if (liquidBits == 2)
					{
						tileCopy.lava(true);
					}
					else
					{
						tileCopy.honey(true);
					}
				}
			}
			// A value above 1 means some bit other than the continuation bit is set.
			if (header2 > 1)
			{
				if ((header2 & 2) == 2)
				{
					tileCopy.wire(true);
				}
				if ((header2 & 4) == 4)
				{
					tileCopy.wire2(true);
				}
				if ((header2 & 8) == 8)
				{
					tileCopy.wire3(true);
				}
				// Bits 4-6 hold the shape: 1 is a half brick and n > 1 is slope n - 1, so 48 gives
				// 3 and slope 2; shapes apply only to solid types or those in NonSolidSaveSlopes.
				header2 = (byte)((header2 & 112) >> 4);
				if (header2 != 0 && (Main.tileSolid[(int)tileCopy.type] || TileID.Sets.NonSolidSaveSlopes[(int)tileCopy.type] == true))
				{
					if (header2 == 1)
					{
						tileCopy.halfBrick(true);
					}
					else
					{
						header2 -= 1;
						tileCopy.slope(header2);
					}
				}
			}
			if (header3 > 1)
			{
				if ((header3 & 2) == 2)
				{
					tileCopy.actuator(true);
				}
				if ((header3 & 4) == 4)
				{
					tileCopy.inActive(true);
				}
				if ((header3 & 32) == 32)
				{
					tileCopy.wire4(true);
				}
				// Bit 6 adds the wall's high byte, which comes after the liquid byte; e.g. low
				// 0x2C and high 0x01 give wall 300.
				if (schematicVersion >= 222 && (header3 & 64) == 64)
				{
					tileCopy.wall = (ushort)((int)r.ReadByte() << 8 | (int)tileCopy.wall);
				}
			}
			if (schematicVersion >= 269 && header4 > 1)
			{
				if ((header4 & 2) == 2)
				{
					tileCopy.invisibleBlock(true);
				}
				if ((header4 & 4) == 4)
				{
					tileCopy.invisibleWall(true);
				}
				if ((header4 & 8) == 8)
				{
					tileCopy.fullbrightBlock(true);
				}
				if ((header4 & 16) == 16)
				{
					tileCopy.fullbrightWall(true);
				}
			}
			// Bits 6-7: 0 means no run, 1 a one-byte count, 2 or 3 a two-byte count; the count is
			// read last, after all other tile data.
			byte compressionBits = (byte)((header1 & 192) >> 6);
			compression = 0;
			if (compressionBits == 1)
			{
				compression = (int)r.ReadByte();
			}
			else
			{
				if (compressionBits == 0)
				{
					compression = 0;
				}
				else
				{
					compression = (int)r.ReadInt16();
				}
			}
			return tileCopy;
		}

		/// <summary>
		/// Reads maxX*maxY cells column by column into a new list after setting SchematicSizeX/Y;
		/// the default version applies only when a caller omits it.
		/// </summary>
		public static List<TileCopy> LoadAllTileData(BinaryReader r, int maxX, int maxY, string schematicName, int schematicVersion = 279) {
			List<TileCopy> tileCopies = new List<TileCopy>();
			Selection.SchematicSizeX = maxX; Selection.SchematicSizeY = maxY;
			for (int x = 0; x < maxX; x++) {
				for (int y = 0; y < maxY; y++) {
					try {
						int compression;
						TileCopy copy = SchematicFiles.FetchSingleTileData(r, schematicVersion, out compression);
						tileCopies.Add(copy);
						// A run that passes the column's end is cut off there, matching ReadTiles.
						while (compression > 0) {
							y++;
							if (y >= maxY) break;
							tileCopies.Add(copy); compression--;
						}
					} catch (Exception e) {
						// Reports and then rethrows, so no partial list is returned and the
						// caller's handler runs too.
						ClientChat.Error(string.Format("Something broke in LoadAllTileData!\n{0}", e));
						ClientLog.LogException(e);

						throw;
					}
				}
			}
			
			return tileCopies;
		}

		/// <summary>
		/// Packs one tile into a 16-byte scratch array. Data is written forward from index 4 and
		/// the header bytes backward from index 3, so the caller writes
		/// bytes[headerIndex..dataIndex) as one block with header1 first.
		/// </summary>
		public static byte[] StoreSingleTileData(TileCopy tile, BinaryWriter bw, out int dataIndex, out int headerIndex) {
			byte[] bytes = new byte[16];
			dataIndex = 4;
			byte header4 = 0; byte header3 = 0; byte header2 = 0; byte header1 = 0;

			// Type bytes and header1 bit 1 are written only for active tiles passing these type
			// checks; other cells are saved without a block.
			if (tile.active() && tile.type <= TileID.Count && tile.type != 127) {
				header1 |= 2;
				bytes[dataIndex++] = (byte)tile.type;
				// Types above 255 add a high byte and set bit 5; e.g. 300 stores 0x2C then 0x01.
				if (tile.type > 255) {
					bytes[dataIndex++] = (byte)(tile.type >> 8);
					header1 |= 32;
				}
				// Frames go out as little-endian shorts by the running game's table, while the
				// reader decides by the table in the file header, so both must agree for this
				// type.
				if (Main.tileFrameImportant[(int)tile.type]) {
					bytes[dataIndex++] = (byte)(tile.frameX & 0xFF);
					bytes[dataIndex++] = (byte)((tile.frameX & 0xFF00) >> 8);
					bytes[dataIndex++] = (byte)(tile.frameY & 0xFF);
					bytes[dataIndex++] = (byte)((tile.frameY & 0xFF00) >> 8);
				}
				// Colour 31 is not stored as paint; it becomes the fullbright bit in header4
				// below.
				if (tile.color() != 0 && tile.color() != 31) {
					byte color = tile.color();
					header3 |= 8;
					bytes[dataIndex++] = color;
				}
			}
			if (tile.wall != 0 && tile.wall <= WallID.Count) {
				header1 |= 4;
				bytes[dataIndex++] = (byte)tile.wall;
				if (tile.wallColor() != 0 && tile.wallColor() != 31) {
					byte wallColor = tile.wallColor();
					header3 |= 16;
					bytes[dataIndex++] = wallColor;
				}
			}
			if (tile.liquid != 0) {
				// Liquid type 1 sets 16 (read as 2, lava), type 2 sets 24 (read as 3, honey),
				// other kinds set 8; type 3 sets 8 plus header3 bit 7, read back as shimmer.
				if (tile.liquidType() != 3) {
					if (tile.liquidType() == 1) {
						header1 |= 16;
					} else if (tile.liquidType() == 2) {
						header1 |= 24;
					} else {
						header1 |= 8;
					}
				} else {
					header3 |= 128;
					header1 |= 8;
				}
				bytes[dataIndex++] = tile.liquid;
			}
			if (tile.wire()) {
				header2 |= 2;
			}
			if (tile.wire2()) {
				header2 |= 4;
			}
			if (tile.wire3()) {
				header2 |= 8;
			}
			// A half brick stores shape 1 and slope s stores s + 1 in bits 4-6; e.g. slope 2 gives
			// 3 << 4 = 48.
			int slopeBits = tile.halfBrick() ? 16 : (tile.slope() != 0 ? ((int)(tile.slope() + 1 << 4)) : 0); // Slopes and half-bricks
			header2 |= (byte)slopeBits;
			if (tile.actuator()) {
				header3 |= 2;
			}
			if (tile.inActive()) {
				header3 |= 4;
			}
			if (tile.wire4()) {
				header3 |= 32;
			}
			// The wall's high byte follows the liquid byte, where FetchSingleTileData reads it.
			if (tile.wall > 255) {
				header3 |= 64;
				bytes[dataIndex++] = (byte)(tile.wall >> 8);
			}
			if (tile.invisibleBlock()) {
				header4 |= 2;
			}
			if (tile.invisibleWall()) {
				header4 |= 4;
			}
			if (tile.fullbrightBlock() || tile.color() == 31) {
				header4 |= 8;
			}
			if (tile.fullbrightWall() || tile.wallColor() == 31) {
				header4 |= 16;
			}

			// Headers are placed from the last one back so each earlier one can gain its
			// continuation bit; with only header4 flags, header4 sits at 3, header3 = 1 at 2,
			// header2 = 1 at 1 and header1 at 0.
			headerIndex = 3;
			if (header4 != 0) {
				header3 |= 1;
				bytes[headerIndex--] = header4;
			}
			if (header3 != 0) {
				header2 |= 1;
				bytes[headerIndex--] = header3;
			}
			if (header2 != 0) {
				header1 |= 1;
				bytes[headerIndex--] = header2;
			}
			bytes[headerIndex] = header1;
			return bytes;
		}

		/// <summary>
		/// Writes CopiedTiles as maxX columns of maxY cells, merging a tile with identical cells
		/// below it in its column into one entry with a run count; CopiedTiles must hold at least
		/// maxX*maxY tiles.
		/// </summary>
		public static void SaveAllTileData(BinaryWriter bw, int maxX, int maxY) {
			int tileIndex = 0;
			try {
				for (int x = 0; x < maxX; x++) {
					for (int y = 0; y < maxY; y++) {

						TileCopy copy = Selection.CopiedTiles[tileIndex];
						int dataIndex; int headerIndex;
						byte[] bytes = SchematicFiles.StoreSingleTileData(copy, bw, out dataIndex, out headerIndex);

						// Header1 is taken from the array so the run-size bits can be added before
						// writing.
						byte header = bytes[headerIndex];
						short sameCount = 0;
						int j = tileIndex + 1;
						// Matching stops at the column's end, at the first different tile, or at
						// once if the type disallows batching; each match advances y and tileIndex
						// so those cells are not written again, e.g. five equal cells become one
						// entry with count 4.
						for (int remaining = maxY - y - 1; remaining > 0; remaining--) {
							if (!copy.isTheSameAs(Selection.CopiedTiles[j]) || !TileID.Sets.AllowsSaveCompressionBatching[(int)copy.type])
								break;
							sameCount++; j++; tileIndex++; y++;
						}
						if (sameCount > 0) {
							// The count follows the tile data; e.g. 300 is written as 0x2C then
							// 0x01 with header1 bit 7, and 4 as a single 0x04 with bit 6.
							bytes[dataIndex++] = (byte)(sameCount & 0xFF); // Low byte of the run length
							if (sameCount > 0xFF) {
								header |= 128; // Run length is stored in two bytes
								bytes[dataIndex++] = (byte)((sameCount & 0xFF00) >> 8);
							}
							else {
								header |= 64; // Run length is stored in one byte
							}
						}
						bytes[headerIndex] = header;
						// Writes the header and data bytes from the scratch array as one block,
						// header1 first.
						bw.Write(bytes, headerIndex, dataIndex - headerIndex);
						tileIndex++;
					}
				}
			}
			catch (Exception e) {
				ClientChat.Error(string.Format("Something broke in SaveAllTileData!\n{0}", e));
				ClientLog.LogException(e);
				// Rethrows after reporting so Save's or WriteCopied's caller sees the failure.
				throw;
			}
		} 

		/// <summary>
		/// Written into every file; it reduces to 10326 - 10000 = 326, inside the 269..400 range
		/// that ReadTiles and Load accept.
		/// </summary>
		public const int SchematicVersion = 10326;

		public const int MinSchematicVersion = 10279;

		/// <summary>
		/// When set, the next Save or Load uses this path once instead of opening a file dialog.
		/// </summary>
		public static string ForcedDialogPath;

		/// <summary>
		/// Holds one value per thread: Load and ReadTiles set it on the thread that then calls
		/// FetchSingleTileData and clear it afterward, so reads on other threads never see this
		/// table.
		/// </summary>
		[ThreadStatic]
		public static bool[] FileFrameImportant;
	}
}
