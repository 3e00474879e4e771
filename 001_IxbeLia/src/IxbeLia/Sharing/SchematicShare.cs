using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IxbeLia.Building;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Map;

namespace IxbeLia.Sharing
{
	/// <summary>
	/// Shares .TEditSch schematics as chat item tags: "i" + the id + the size
	/// + the name. The file itself crosses the share pipe or archive.org;
	/// its preview is drawn from the tiles.
	/// </summary>
	public static class SchematicShare
	{
		public sealed class Entry
		{
			public string Id;
			public string Name = "";
			public string From = "";
			public int Width;
			public int Height;
			public string Path;
			public bool Mine;
			public DateTime When = DateTime.Now;
			/// <summary>between 0 and 1 while bytes are moving.</summary>
			public float Progress;
			public string Status = "";
			public bool Uploading;
			public bool Uploaded;
			public bool Downloading;
			public bool Failed;
			/// <summary>the preview pixels and the texture made from them.</summary>
			public Color[] Pixels;
			public int PreviewWidth;
			public int PreviewHeight;
			public Texture2D Preview;
			public bool PreviewStarted;
			public ArchiveStore.Job Image;

			/// <summary>records who it came from, unless it is one of ours.</summary>
			public void SetFrom(string name)
			{
				if (!Mine && !string.IsNullOrEmpty(name)) From = name;
			}

			/// <summary>
			/// The first eight characters of the id; an id shorter than that throws.
			/// </summary>
			public string Code { get { return Id.Substring(0, 8); } }

			public bool Ready { get { return Path != null && File.Exists(Path); } }

			/// <summary>the archive.org item; one per schematic so the image sits with the file.</summary>
			public string Item { get { return "ixbelia-sch-" + Id; } }

			public string FileName { get { return Id + ".TEditSch"; } }

			public string Url { get { return ArchiveStore.Url(Item, FileName); } }
		}

		public static int Version;

		/// <summary>where ones that came across the pipe live until pasted.</summary>
		public static string Folder { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "Received", "Schematics"); } }

		/// <summary>ones copied off the map, so the link survives a restart too.</summary>
		public static string MineFolder { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "Shared", "Schematics"); } }

		static readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

		/// <summary>snapshot for the backup writer.</summary>
		public static List<Entry> All()
		{
			lock (_entries) return new List<Entry>(_entries.Values);
		}

		public static Entry Get(string id)
		{
			lock (_entries)
			{
				Entry e;
				// Dictionary rejects null keys, so a null id becomes an empty string and finds
				// nothing.
				_entries.TryGetValue(id ?? "", out e);
				return e;
			}
		}

		/// <summary>the content's own name, so the same file is the same schematic everywhere.</summary>
		private static string IdOf(byte[] bytes)
		{
			// FNV-1a 64-bit; the halves are XORed to 32 bits and written as eight hex digits after
			// CodeOf.
			ulong h = 14695981039346656037UL;
			foreach (byte b in bytes) h = (h ^ b) * 1099511628211UL;
			return ShareTransfer.CodeOf(bytes) + ((uint)(h >> 32) ^ (uint)h).ToString("x8");
		}

		/// <summary>the chat tag that links it: i + id + size + name.</summary>
		public static string Tag(Entry e)
		{
			// Each size is clamped to fit four hex digits; a width of 300 becomes "012c".
			return "[i/" + ShareKinds.Letter(ShareKind.Schematic) + e.Id
				+ ((ushort)Math.Min(65535, e.Width)).ToString("x4")
				+ ((ushort)Math.Min(65535, e.Height)).ToString("x4")
				+ ShareKinds.NameHex(e.Name) + ":" + ShareKinds.Item(ShareKind.Schematic) + "]";
		}

		/// <summary>where the files become links.</summary>
		public static string Link(string path)
		{
			try
			{
				byte[] bytes = File.ReadAllBytes(path);
				int w, h;
				string name;
				// The file is read twice, raw for the hash and as tiles for the size and preview.
				List<TileCopy> tiles = SchematicFiles.ReadTiles(path, out name, out w, out h);
				if (tiles == null)
				{
					ClientChat.Error(Path.GetFileName(path) + " isn't a TEdit schematic this client can read.");
					return null;
				}
				if (string.IsNullOrWhiteSpace(name)) name = Path.GetFileNameWithoutExtension(path);

				string id = IdOf(bytes);
				Entry e = Get(id);
				// Identical content reuses the existing entry, so the preview is built only once.
				if (e == null)
				{
					e = new Entry { Id = id, Name = name, Width = w, Height = h, Path = path, Mine = true,
						From = Main.LocalPlayer?.name ?? "" };
					lock (_entries) _entries[id] = e;
					MakePreview(e, tiles);
				}
				// Only files up to 61440 bytes are offered on the pipe; larger ones go through
				// archive.org alone.
				if (bytes.Length <= 61440)
					ShareTransfer.Register(ShareKind.Schematic, bytes);
				if (!e.Uploaded && !e.Uploading) Upload(e, bytes);
				ShareInbox.Remember(e.Code, ShareKind.Schematic, e.Name, true, null, e, null);
				Version++;
				return Tag(e);
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				ClientChat.Error("Could not read the schematic: " + ex.Message);
				return null;
			}
		}

		/// <summary>links what was last copied, saving it as a schematic first.</summary>
		public static string LinkCopied()
		{
			try
			{
				Directory.CreateDirectory(MineFolder);
				int w = Selection.SchematicSizeX, h = Selection.SchematicSizeY;
				string name = "Copy " + w + "x" + h;
				string path = Path.Combine(MineFolder, "copy-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".TEditSch");
				if (!SchematicFiles.WriteCopied(path, name))
				{
					ClientChat.Error("There's nothing copied (.copy) to send.");
					return null;
				}
				return Link(path);
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				ClientChat.Error("Could not save what you copied: " + ex.Message);
				return null;
			}
		}

		/// <summary>A link was seen; finds or fetches its file.</summary>
		public static Entry Seen(string id, int width, int height, string name)
		{
			Entry e = Get(id);
			if (e != null) return e;
			// The entry is registered before any fetch, so repeat sightings return early and
			// FromPipe can find it by hash.
			e = new Entry { Id = id, Name = name, Width = width, Height = height };
			lock (_entries) _entries[id] = e;

			string saved = Path.Combine(Folder, e.FileName);
			if (File.Exists(saved))
			{
				Arrived(e, saved);
				return e;
			}

			byte[] pipe = ShareTransfer.Get(e.Code)?.Bytes;
			// The code is only a prefix of the id, so pipe bytes count only when their full hash
			// matches.
			if (pipe != null && IdOf(pipe) == id)
			{
				FromPipe(e.Code, pipe);
				return e;
			}

			// Asks the pipe and archive.org together; whichever makes the entry Ready first ends
			// the other's loop.
			ShareTransfer.Want(e.Code, ShareKind.Schematic);
			Download(e);
			return e;
		}

		/// <summary>Uploads the file with a cover picture; only for ones we made.</summary>
		public static ArchiveStore.Job UploadImage(Entry e)
		{
			if (e == null || !e.Mine || e.Path == null) return null;
			// The path is captured so that a later change to e.Path does not alter what gets
			// uploaded.
			lock (e)
			{
				string path = e.Path;
				return e.Image = ShareImage.Upload(ShareKind.Schematic, e.Id,
					() => File.ReadAllBytes(path), () => ShareImage.SchematicCover(e));
			}
		}

		/// <summary>
		/// Fetches a schematic through its shared image link; the bytes only
		/// count if they hash to the id.
		/// </summary>
		public static void FetchImage(string id, string link)
		{
			Entry e = Get(id);
			if (e == null || e.Ready || e.Mine || e.Image != null) return;
			e.Image = ShareImage.Fetch(ShareKind.Schematic, id, link, bytes =>
			{
				// Rejects bytes whose hash doesn't match the id.
				if (IdOf(bytes) != id) return false;
				Main.QueueMainThreadAction(() => FromPipe(e.Code, bytes));
				return true;
			}, null);
		}

		/// <summary>A schematic that arrived through the share pipe.</summary>
		public static void FromPipe(string code, byte[] bytes)
		{
			// Looks up by the hash of the bytes, not the code, so bytes for an unseen schematic
			// are dropped and a Ready file is never rewritten.
			Entry e = Get(IdOf(bytes));
			if (e == null || e.Ready) return;
			try
			{
				Directory.CreateDirectory(Folder);
				string saved = Path.Combine(Folder, e.FileName);
				File.WriteAllBytes(saved, bytes);
				Arrived(e, saved);
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
			}
		}

		/// <summary>The file is on disk; its tiles give the name, size and preview.</summary>
		private static void Arrived(Entry e, string path)
		{
			e.Path = path;
			e.Downloading = false;
			e.Progress = 1;
			e.Status = "";
			e.Failed = false;
			Version++;
			// The name, size and preview read from the tiles replace the values the link carried,
			// once parsing finishes.
			Task.Run(() =>
			{
				try
				{
					int w, h;
					string name;
					List<TileCopy> tiles = SchematicFiles.ReadTiles(path, out name, out w, out h);
					if (tiles != null)
					{
						if (!string.IsNullOrWhiteSpace(name)) e.Name = name;
						e.Width = w;
						e.Height = h;
						MakePreview(e, tiles);
					}
				}
				catch (Exception ex)
				{
					ClientLog.LogException(ex);
				}
			});
		}

		private static void Upload(Entry e, byte[] bytes)
		{
			e.Uploading = true;
			e.Failed = false;
			e.Progress = 0;
			e.Status = "Uploading";
			Task.Run(() =>
			{
				try
				{
					// Identical content means the same item name, so an existing upload is not
					// repeated.
					if (ArchiveStore.Exists(e.Url)) { e.Uploaded = true; e.Status = ""; return; }
					ArchiveStore.Put(e.Item, e.FileName, bytes,
						"IxbeLia schematic: " + e.Name,
						"terraria;tedit;schematic;ixbelia",
						p => { e.Progress = p * 0.95f; Version++; });
					e.Uploaded = true;
					e.Status = "";
				}
				catch (Exception ex)
				{
					e.Failed = true;
					e.Status = "Upload failed";
					ClientLog.LogOnce(ex);
					string reason = ex.Message;
					Main.QueueMainThreadAction(() =>
						ClientChat.Error("Couldn't upload " + e.Name + " to archive.org: " + reason));
				}
				finally { e.Uploading = false; e.Progress = 1; Version++; }
			});
		}

		private static void Download(Entry e)
		{
			e.Downloading = true;
			e.Status = "Receiving";
			Task.Run(async () =>
			{
				// Waits start at 5 s and rise by one second per attempt to a 15 s cap, about nine
				// minutes over 40 tries.
				for (int attempt = 0; attempt < 40 && !e.Ready; attempt++)
				{
					if (attempt > 0)
					{
						e.Status = "Waiting for archive.org";
						Version++;
						await Task.Delay(Math.Min(15000, 4000 + attempt * 1000));
						// The pipe may have delivered the file meanwhile; if so, stop rather than
						// overwrite it.
						if (e.Ready) return;
					}
					try
					{
						byte[] bytes = ArchiveStore.Get(e.Url, p =>
						{
							e.Status = "Receiving";
							e.Progress = p;
							Version++;
						});
						if (e.Ready) return;
						// Bytes that don't hash to the id are treated as not there yet, and the
						// loop retries.
						if (IdOf(bytes) != e.Id) continue;

						Directory.CreateDirectory(Folder);
						string path = Path.Combine(Folder, e.FileName);
						File.WriteAllBytes(path, bytes);
						Arrived(e, path);
						return;
					}
					catch (System.Net.WebException) { continue; }
					catch (Exception ex) { ClientLog.LogException(ex); continue; }
				}
				if (!e.Ready)
				{
					e.Downloading = false;
					e.Failed = true;
					e.Status = "Couldn't get it";
					Version++;
				}
			});
		}

		/// <summary>
		/// The drawing the tiles make: color is borrowed from what the cell
		/// is made of rather than stored, so nothing extra has to travel.
		/// </summary>
		private static void MakePreview(Entry e, List<TileCopy> tiles)
		{
			int w = e.Width, h = e.Height;
			// Tiles are stored column by column, index x * h + y, so there must be at least w * h
			// of them.
			if (tiles == null || w <= 0 || h <= 0 || tiles.Count < w * h) return;
			// Coarser than tiles, and no larger than 240x160; a drawing
			// only has to say what the schematic is at a glance.
			float step = Math.Max(1, Math.Max(w / 240f, h / 160f));
			int pw = Math.Max(1, (int)(w / step)), ph = Math.Max(1, (int)(h / step));
			Color[] pixels = new Color[pw * ph];
			for (int y = 0; y < ph; y++)
			{
				for (int x = 0; x < pw; x++)
				{
					// Samples the tile at the centre of each pixel's block, clamped to the last
					// row or column.
					int tx = Math.Min(w - 1, (int)((x + 0.5f) * step));
					int ty = Math.Min(h - 1, (int)((y + 0.5f) * step));
					pixels[y * pw + x] = ColorOf(tiles[tx * h + ty]);
				}
			}
			e.PreviewWidth = pw;
			e.PreviewHeight = ph;
			e.Pixels = pixels;
			// Only pixels are made here, since this may run on a worker thread; PreviewOf rebuilds
			// the texture from them.
			e.Preview = null;
			Version++;
		}

		private static Color ColorOf(TileCopy tile)
		{
			try
			{
				// A block's colour wins, then liquid, then wall; an empty cell is transparent.
				if (tile.active() && tile.type < MapHelper.tileLookup.Length)
					return MapHelper.GetMapTileXnaColor(MapTile.Create(MapHelper.tileLookup[tile.type], 255, tile.color()), 0, 0);
				if (tile.liquid > 0)
				{
					switch (tile.liquidType())
					{
						case 1: return new Color(253, 90, 3);
						case 2: return new Color(254, 194, 20);
						case 3: return new Color(220, 180, 255);
						default: return new Color(30, 90, 210);
					}
				}
				if (tile.wall > 0 && tile.wall < MapHelper.wallLookup.Length)
				{
					Color c = MapHelper.GetMapTileXnaColor(MapTile.Create(MapHelper.wallLookup[tile.wall], 255, tile.wallColor()), 0, 0);
					// Walls are drawn at three quarters brightness, 200 becoming 150, so they read
					// behind blocks.
					return new Color(c.R * 3 / 4, c.G * 3 / 4, c.B * 3 / 4);
				}
			}
			catch { }
			return Color.Transparent;
		}

		public static Texture2D PreviewOf(Entry e)
		{
			if (e == null || e.Pixels == null) return null;
			if (e.Preview == null || e.Preview.IsDisposed)
			{
				try
				{
					Texture2D t = new Texture2D(Main.instance.GraphicsDevice, e.PreviewWidth, e.PreviewHeight);
					t.SetData(e.Pixels);
					e.Preview = t;
				}
				catch (Exception ex)
				{
					ClientLog.LogException(ex);
					// Dropping the pixels stops the texture from being retried on every call.
					e.Pixels = null;
					return null;
				}
			}
			return e.Preview;
		}

		/// <summary>pastes it as if the file had been picked in the load dialog.</summary>
		public static void Paste(Entry e)
		{
			if (e == null || !e.Ready) return;
			// Load takes this path instead of opening the file dialog.
			SchematicFiles.ForcedDialogPath = e.Path;
			SchematicFiles.Load();
		}

		/// <summary>keeps a copy under the Schematics folder, beside ones TEdit made.</summary>
		public static void SaveCopy(Entry e)
		{
			if (e == null || !e.Ready) return;
			try
			{
				string folder = Path.Combine(Main.SavePath, "Schematics");
				Directory.CreateDirectory(folder);
				string name = e.Name;
				foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
				if (string.IsNullOrWhiteSpace(name)) name = "Schematic";
				string dest = Path.Combine(folder, name + ".TEditSch");
				// Clashes get a number, e.g. "Castle 2.TEditSch", then "Castle 3".
				for (int n = 2; File.Exists(dest); n++) dest = Path.Combine(folder, name + " " + n + ".TEditSch");
				File.Copy(e.Path, dest);
				ClientChat.Info("Saved " + Path.GetFileName(dest) + " in your Schematics folder.");
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				ClientChat.Error("Could not save the schematic: " + ex.Message);
			}
		}
	}
}
