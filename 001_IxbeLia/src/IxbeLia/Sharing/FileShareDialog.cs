/*
 * Shows a file someone linked in the chat in a centered panel and acts on it. Open closes the
 * other two share dialogs, then stores the entry in the one static field; Draw runs each frame
 * while that field is set and reads the entry to pick its status line and buttons. Before the file
 * has arrived, the left button downloads it through FileShare. Once it is here, that button closes
 * the panel and passes the path and type to OpenFile, which routes the file by its type. The Close
 * button and Escape just clear the field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using IxbeLia.Core;
using IxbeLia.Items;
using IxbeLia.Languages;
using IxbeLia.Menu;

namespace IxbeLia.Sharing
{
	/// <summary>
	/// A file someone linked in the chat: how far it has come, then what to do with it by its type (open it the
	/// way a dropped file opens, add its items, or hand it to the system) or show it in its folder.
	/// </summary>
	public static class FileShareDialog
	{
		private static FileShare.Entry _entry;

		public static bool IsOpen => _entry != null;

		public static void Open(FileShare.Entry entry)
		{
			if (entry == null) return;
			PlayerFileDropDialog.Close();
			ShareDialog.Close();
			_entry = entry;
		}

		public static void Close() { _entry = null; }

		public static void Draw(SpriteBatch sb, int screenW, int screenH)
		{
			// The entry is read once into a local so that a Close later in this frame doesn't take
			// it away while it is still used.
			FileShare.Entry e = _entry;
			if (e == null) return;
			// The panel is at most 520 wide and keeps 16 pixels clear on each side of a narrow
			// screen.
			int w = Math.Min(520, screenW - 32), h = 230;
			var box = new Rectangle((screenW - w) / 2, (screenH - h) / 2, w, h);
			UiKit.Panel(sb, box, new Color(33, 43, 79) * 0.97f);
			Utils.DrawBorderStringBig(sb, L10n.T("Shared file"), new Vector2(box.Center.X, box.Y + 28), new Color(255, 231, 69), 0.5f, 0.5f, 0.5f);
			var icon = new Rectangle(box.X + 24, box.Y + 60, 64, 64);
			FileCard.DrawIcon(sb, e.Type, icon, icon.Height / 24f, 1f);
			float tx = icon.Right + 16, tw = box.Right - 20 - tx;
			UiKit.Text(sb, e.Name, tx, icon.Y, Color.White, 1f, tw);
			UiKit.Text(sb, "[c/9AA7BE:" + L10n.T(FileShare.TypeName(e.Type)) + ", " + FileShare.SizeText(e.Size) + "]", tx, icon.Y + 26, Color.White, 0.8f, tw);
			// An error comes before every other state, then a finished file, then the download's
			// progress; 0.456 shows as 45%, since the cast truncates.
			string state = e.Error != null ? "[c/FF8C8C:" + e.Error + "]"
				: e.Here ? "[c/8CF08C:" + L10n.T(e.Mine ? "Your file" : "Received") + "]"
				: e.Busy ? L10n.T("Receiving") + " " + (int)(e.Progress * 100) + "%"
				: L10n.T("Not here yet");
			UiKit.Text(sb, state, tx, icon.Y + 50, Color.White, 0.8f, tw);

			// Two buttons share the width left by 24-pixel margins and a 10-pixel gap: a 520 box
			// gives 231 each, with the second starting at X+265.
			int innerW = (box.Width - 48 - 10) / 2;
			int by = box.Bottom - 56;
			if (!e.Here)
			{
				if (UiKit.Button(sb, new Rectangle(box.X + 24, by, innerW, 38), "Get it", UiKit.Green, enabled: !e.Busy && !e.Mine, tooltip: "Downloads it into IxbeLia/Received/Files."))
					FileShare.Download(e);
			}
			else if (UiKit.Button(sb, new Rectangle(box.X + 24, by, innerW, 38), OpenLabel(e.Type), UiKit.Green, enabled: true, tooltip: "Opens it the way dropping it on the game does."))
			{
				// The panel closes before the file opens, and the return ends this frame's
				// drawing.
				Close();
				OpenFile(e.Path, e.Type);
				return;
			}
			if (UiKit.Button(sb, new Rectangle(box.X + 34 + innerW, by, innerW, 38), "Close", UiKit.Red, enabled: true)) Close();
			UiKit.EndFrame();
			// Escape is read as held rather than newly pressed, so any frame it is down closes the
			// panel.
			if (Main.keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape)) Close();
		}

		private static string OpenLabel(FileType type)
		{
			switch (type)
			{
				case FileType.Item: return "Add to My Items";
				case FileType.Picture: return "Make it pixel art";
				case FileType.Schematic:
				case FileType.TileMap: return "Paste it";
				default: return "Open it";
			}
		}

		/// <summary>Items go into My Items; what the game takes when dropped opens that way; anything else opens with the system.</summary>
		public static void OpenFile(string path, FileType type)
		{
			try
			{
				switch (type)
				{
					case FileType.Item:
						// Each design is saved in turn; a read or save failure lands in the catch
						// below.
						List<ItemDesign> designs = ItemFiles.Read(File.ReadAllText(path));
						foreach (ItemDesign design in designs)
							ItemLibrary.Save(design);
						ClientChat.Info(L10n.F("Imported {0} items into My Items.", designs.Count));
						break;
					case FileType.Character:
					case FileType.World:
					case FileType.Schematic:
					case FileType.TileMap:
					case FileType.Picture:
					case FileType.Song:
					case FileType.Audio:
						// These types are handed over as a one-file drop, so they open just as
						// dropping them on the game would.
						FileDrop.Dropped(new[] { path });
						break;
					default:
						Process.Start(path);
						break;
				}
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				ClientChat.Error(L10n.F("Could not open {0}: {1}", Path.GetFileName(path), ex.Message));
			}
		}
	}
}
