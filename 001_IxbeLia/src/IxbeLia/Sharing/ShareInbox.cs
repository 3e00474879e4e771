using System;
using System.Collections.Generic;
using System.Linq;
using Terraria;
using IxbeLia.Core;
using IxbeLia.Gameplay;

namespace IxbeLia.Sharing
{
	/// <summary>
	/// What has been shared: kept even when it did not open at the time, so it can be opened later, the way a chat
	/// image lingers behind its line.
	/// </summary>
	public static class ShareInbox
	{
		public sealed class Item
		{
			public string Code;
			public ShareKind Kind;
			public string Name = "";
			public string From = "";
			public bool Mine;
			public DateTime When = DateTime.Now;
			public StyleLook Look;
			// A character keeps where its file landed, so the shared character can be opened again like any saved
			// player.
			public string Path;
			// The character itself, read off that file once; looked up at most once per item, a file that will not
			// load not being asked for again every frame.
			public Player Loaded;
			public bool LoadTried;
			public SchematicShare.Entry Schematic;
			private Player _mannequin;
			/// <summary>
			/// The mannequin is built once from Look and kept. With no Look it stays null and is
			/// tried again on the next read.
			/// </summary>
			public Player Mannequin { get { return _mannequin ?? (_mannequin = Look?.Mannequin()); } }
		}

		public static int Version;
		private static readonly List<Item> _items = new List<Item>();

		/// <summary>
		/// This returns a copy, so callers can walk it without holding the lock.
		/// </summary>
		public static List<Item> Items { get { lock (_items) return _items.ToList(); } }

		public static Item Find(string code, ShareKind kind)
		{
			lock (_items) return _items.FirstOrDefault(i => i.Code == code && i.Kind == kind);
		}

		/// <summary>Remember a share, keeping (by code and kind) at most one entry for it.</summary>
		public static Item Remember(string code, ShareKind kind, string name, bool mine, StyleLook look = null, SchematicShare.Entry schematic = null, string from = null)
		{
			// New entries go first. For an existing entry, a name or sender is replaced only by a
			// non-empty one, Mine stays true once set, and Look and Schematic are filled only
			// while empty.
			lock (_items)
			{
				var item = _items.FirstOrDefault(i => i.Code == code && i.Kind == kind);
				if (item == null)
				{
					item = new Item { Code = code, Kind = kind };
					_items.Insert(0, item);
					// The 61st entry pushes out the oldest, keeping 60.
					if (_items.Count > 60) _items.RemoveAt(_items.Count - 1);
				}
				if (!string.IsNullOrEmpty(name)) item.Name = name;
				item.Mine |= mine;
				if (item.Look == null) item.Look = look;
				if (item.Schematic == null) item.Schematic = schematic;
				if (!string.IsNullOrEmpty(from)) item.From = from;
				else if (mine && string.IsNullOrEmpty(item.From)) item.From = Main.LocalPlayer?.name ?? "";
				// Version changes with every change to the list or to an entry.
				Version++;
				return item;
			}
		}

		/// <summary>The character behind a shared-character entry, loaded once off its file.</summary>
		public static Player Character(Item item)
		{
			if (item == null || item.Path == null) return null;
			if (item.Loaded == null && !item.LoadTried)
			{
				// LoadTried is set before loading, so a file that gives back no player is not read
				// again.
				item.LoadTried = true;
				item.Loaded = CharacterPresets.LoadFile(item.Path, out _);
			}
			return item.Loaded;
		}

		/// <summary>Take an entry off the list.</summary>
		public static void Forget(Item item)
		{
			lock (_items) _items.Remove(item);
			// Version goes up even when the item was not on the list.
			Version++;
		}

		/// <summary>A transfer reconstructed into its content: wake whatever was waiting on it.</summary>
		internal static void OnCompleted(string code, ShareKind kind, byte[] bytes)
		{
			try
			{
				var transfer = ShareTransfer.Get(code);
				// Only a sender slot from 0 to 254 is read; otherwise the sender stays blank.
				string from = transfer != null && transfer.From >= 0 && transfer.From < 255 ? Main.player[transfer.From].name : "";
				if (kind == ShareKind.Character)
				{
					// A character is written to its file as soon as its bytes are here.
					var item = Remember(code, kind, null, false, null, null, from);
					// The item's own name, if it has one, wins over the one inside the file.
					item.Path = CharacterShare.Unpack(bytes, string.IsNullOrEmpty(item.Name) ? CharacterShare.NameIn(bytes) : item.Name, code);
					// These are cleared so the next Character call reads the file just written.
					item.Loaded = null;
					item.LoadTried = false;
					Version++;
				}
				else if (kind == ShareKind.Schematic) SchematicShare.FromPipe(code, bytes);
			}
			catch (Exception ex) { ClientLog.LogException(ex); }
		}
	}
}
