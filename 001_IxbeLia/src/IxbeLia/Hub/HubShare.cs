/*
 * Draws three lists of the Sharing page (your characters, your kept styles and your Schematics
 * folder), each as a stack of rows built from the shared Note, Heading, Row, Lines and Buttons
 * helpers. Each Draw method takes the top y, lays its cards downward and returns the height it
 * used, so the caller can scroll the page as one. A button press is handled in the same draw pass
 * that lays the button out, by handing that row's data to the sharing code. Outside a world,
 * InWorld adds its note and the buttons that need a world are drawn disabled.
 */
namespace IxbeLia.Hub;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using Terraria.IO;

using IxbeLia.Building;
using IxbeLia.Languages;
using IxbeLia.Sharing;
using OtherPlayer = Terraria.Player;

public static partial class HubShare
{
	/// <summary>
	/// The character search text, kept across frames because the field hands back the edited text
	/// on each draw; it starts empty, so every character shows.
	/// </summary>
	private static string _search = "";

	/// <summary>Your characters from the Players folder, each with buttons to link, style or open it.</summary>
	public static int DrawCharacters(SpriteBatch sb, int x, int y, int width)
	{
		// Kept so the method can return the height it drew, which is the final y minus top.
		int top = y;
		y = Note(sb, "Link a character in chat and IxbeLia players get the whole file through the pipe (inside an Imgur picture when the pipe is off), with its IxbeLia items. You can also Ctrl+V a .plr in the chat, or drop one on the game.", x, y, width) + 12;
		// Outside a world InWorld draws its own note and moves y past it, and the false flag then
		// disables the row buttons below.
		bool inWorld = InWorld(sb, x, ref y, width);

		// Only characters that loaded and have a file
		List<PlayerFileData> all = (Terraria.Main.PlayerList ?? new()).Where(p => p?.Player != null && p.Path != null).ToList();
		// A null search counts as empty and surrounding spaces are ignored, so a blank or
		// all-space field shows every character.
		string search = (_search ?? "").Trim();
		// A character matches when the text appears, ignoring case, in either its in-game name or
		// its file name; "bob" matches a player named Bobby as well as a file Bob_2.plr.
		List<PlayerFileData> shown = search.Length == 0 ? all : all.Where(p => (p.Player.name ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 || Path.GetFileNameWithoutExtension(p.Path).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
		y = Heading(sb, "Your characters", x, y, shown.Count);

		// The Refresh button sits at the right end of the heading's line, 26 pixels above the y
		// that Heading returned.
		if (HubKit.Button(sb, "share:reload", new Rectangle(x + width - 96, y - 26, 96, 24), "Refresh", Theme.Slot, "Reads your Players folder again."))
			Terraria.Main.LoadPlayers();

		// The field returns the text as edited this frame, which is stored back so typing carries
		// over to the next draw.
		_search = HubKit.Field(sb, "share:search", new Rectangle(x, y, width, 30), _search, "Search by name...", 40, HubIcon.Item(ShareKinds.Item(ShareKind.Character)), fill: true);
		y += 38;

		// With nothing to list, the method ends after one note that tells an empty Players folder
		// apart from a search that matched nothing.
		if (shown.Count == 0)
			return Note(sb, all.Count == 0 ? "No characters found in your Players folder." : "No character has that name.", x, y, width) - top;

		// How wide the row's buttons are, so the name can't run under them
		int buttonsWidth = ButtonsWidth("Send in chat", "Style", "Open");
		foreach (PlayerFileData pfd in shown)
		{
			// face is the row's 38-pixel left square, and the head is centred in it, one pixel up.
			Rectangle row = Row(sb, x, y, width, out Rectangle face);
			HubKit.Head(sb, pfd.Player, new Vector2(face.Center.X, face.Center.Y - 1), 0.8f);

			Lines(sb, row, face.Right + 10, pfd.Player.name, IxbeLia.Menu.UiKit.Summary(pfd.Player) + "   " + Path.GetFileName(pfd.Path), buttonsWidth);
			// The path's hash keeps each row's button ids apart; the first tuple lands at the
			// right edge, and Send is also off for cloud saves.
			int pressed = Buttons(sb, "share:char:" + pfd.Path.GetHashCode(), row,
				("Send in chat", Send, "Links this character in the chat line.", inWorld && !pfd.IsCloudSave),
				("Style", Theme.Slot, "Links only its look (hair, clothes, colors) in the chat line.", inWorld),
				("Open", Theme.Slot, "Wear it, paste it as pixel art...", inWorld));

			// Buttons returns the pressed index in the order the tuples were listed, or -1 when
			// nothing was pressed this frame.
			if (pressed == 0)
				ShareChat.LinkCharacter(pfd.Path, pfd.Player);
			else if (pressed == 1)
				ShareChat.LinkStyle(StyleLook.Of(pfd.Player), pfd.Player.name);
			else if (pressed == 2)
				IxbeLia.Menu.PlayerFileDropDialog.Open(pfd.Path);
			y = row.Bottom + Gap;
		}
		// The height used, including the note, the heading, the search field and every row.
		return y - top;
	}

	/// <summary>
	/// Draws a row for your current look while in a world, then every style kept in StyleLibrary,
	/// and returns the height it used.
	/// </summary>
	public static int DrawStyles(SpriteBatch sb, int x, int y, int width)
	{
		int top = y;
		y = Note(sb, "A style is the look from character creation: hair, clothing style and colors. It fits in the chat line itself, so it arrives at once. Copy a template in character creation and Ctrl+V it in the chat to link it.", x, y, width) + 12;
		bool inWorld = InWorld(sb, x, ref y, width);

		if (inWorld && Terraria.Main.LocalPlayer != null)
		{
			y = Heading(sb, "Your look now", x, y);
			// These labels are only measured, so the name stops short of the two buttons drawn
			// below it.
			string[] meBtns = { "Send in chat", "Keep" };
			Rectangle row = Row(sb, x, y, width, out Rectangle face);
			HubKit.Head(sb, Terraria.Main.LocalPlayer, new Vector2(face.Center.X, face.Center.Y - 1), 0.8f);
			StyleLook look = StyleLook.Of(Terraria.Main.LocalPlayer);
			// Hairstyle and clothing style are shown counting from one, so a stored Hair of 0
			// reads as Hairstyle 1.
			Lines(sb, row, face.Right + 10, Terraria.Main.LocalPlayer.name, L10n.F("Hairstyle {0}, clothing style {1}", look.Hair + 1, look.SkinVariant + 1), ButtonsWidth(meBtns));

			// Keep is disabled once StyleLibrary already has this look, so the same look isn't
			// kept twice.
			int pressed = Buttons(sb, "share:mylook", row,
				("Send in chat", Send, "Links your look in the chat line.", true),
				("Keep", Theme.Slot, "Saves your look in your styles.", !StyleLibrary.Has(look)));

			if (pressed == 0)
				ShareChat.LinkStyle(look, Terraria.Main.LocalPlayer.name);
			else if (pressed == 1)
				StyleLibrary.Add(look);

			// A 12-pixel gap, wider than the one between list rows, sets this single row apart
			// from the heading below it.
			y = row.Bottom + 12;
		}

		List<StyleLook> styles = StyleLibrary.Styles;
		y = Heading(sb, "Your styles", x, y, styles.Count);
		if (styles.Count == 0)
			return Note(sb, "Styles you keep (from the chat or your look) show here.", x, y, width) - top;

		int buttonsWidth = ButtonsWidth("Send in chat", "Try on", "Delete");
		foreach (StyleLook style in styles)
		{
			Rectangle row = Row(sb, x, y, width, out Rectangle face);
			HubKit.Head(sb, style.Mannequin(), new Vector2(face.Center.X, face.Center.Y - 1), 0.8f);

			// A style with no name, or only spaces, falls back to the translated "Character style"
			// label, which is also the name passed to Wear.
			string name = string.IsNullOrWhiteSpace(style.Name) ? L10n.T("Character style") : style.Name;
			Lines(sb, row, face.Right + 10, name, L10n.F("Hairstyle {0}, clothing style {1}", style.Hair + 1, style.SkinVariant + 1), buttonsWidth);

			// The colours of the look, beside its name
			Swatches(sb, style, (int)(face.Right + 10 + HubKit.Measure(name, 0.8f) + 12), row.Y + 9);

			// The id joins the style's hex and its name, so each kept style's buttons get ids of
			// their own.
			int pressed = Buttons(sb, "share:style:" + style.Hex() + style.Name, row,
				// Trash on the far side, where it can't be hit for the others
				("Delete", Red, null, true),
				("Try on", Green, "Puts this look on you (Restore My Character brings yours back).", inWorld),
				("Send in chat", Send, "Links it in the chat line.", inWorld));

			if (pressed == 0)
				StyleLibrary.Remove(style);
			else if (pressed == 1)
				IxbeLia.Gameplay.CharacterPresets.Wear(style.Mannequin(), IxbeLia.Gameplay.WearParts.Look, name);
			else if (pressed == 2)
				ShareChat.LinkStyle(style, style.Name);
			y = row.Bottom + Gap;
		}
		return y - top;
	}

	/// <summary>A style's colours in small squares, the cheapest cue of what's in a link before reading it.</summary>
	private static void Swatches(SpriteBatch sb, StyleLook style, int x, int y)
	{
		// Seven colours in a fixed order, from hair first to shoes last.
		Color[] colours = { style.HairColor, style.EyeColor, style.SkinColor, style.ShirtColor, style.UnderShirtColor, style.PantsColor, style.ShoeColor };
		for (int i = 0; i < colours.Length; i++)
		{
			// Each swatch is 11 pixels wide on a 13-pixel stride, leaving 2 pixels between them;
			// the 9-pixel inner square leaves a 1-pixel dark border.
			Rectangle dot = new(x + (i * 13), y + 2, 11, 11);
			HubKit.Fill(sb, dot, Color.Black * 0.5f);
			HubKit.Fill(sb, new Rectangle(dot.X + 1, dot.Y + 1, 9, 9), colours[i]);
		}
	}

	/// <summary>The .TEditSch files, for the button to load, read at most every 5 seconds.</summary>
	private static List<string>? _schematicFiles;
	/// <summary>
	/// The time of the last read; while _schematicFiles is still null, the first call reads the
	/// folder whatever this holds.
	/// </summary>
	private static DateTime _schematicFilesAt;

	/// <summary>
	/// Returns the cached list, reading the folder again only when there is no list yet or the last
	/// read is more than 5 seconds old.
	/// </summary>
	private static List<string> SchematicFilesNow()
	{
		if (_schematicFiles == null || (DateTime.Now - _schematicFilesAt).TotalSeconds > 5)
		{
			// The time is set before the read, so a failed read also waits its 5 seconds before
			// the next try.
			_schematicFilesAt = DateTime.Now;
			try
			{
				string folder = Path.Combine(Terraria.Main.SavePath, "Schematics");
				// The 60 most recently written files, newest first, or an empty list when the
				// folder doesn't exist.
				_schematicFiles = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.TEditSch").OrderByDescending(File.GetLastWriteTime).Take(60).ToList() : new();
			}
			catch
			{
				// Any error while reading the folder leaves an empty list in place of the old one.
				_schematicFiles = new();
			}
		}
		return _schematicFiles;
	}

	public static int DrawSchematics(SpriteBatch sb, int x, int y, int width)
	{
		int top = y;
		y = Note(sb, "Schematics go to archive.org (and through the pipe when they're small), so everyone with IxbeLia sees a small map of them in the chat. Ctrl+V a .TEditSch in the chat, or right after .copy press Ctrl+V in the chat to send what you copied.", x, y, width) + 12;
		bool inWorld = InWorld(sb, x, ref y, width);

		// The copied row shows only in a world, and only when there are copied tiles and a width
		// above zero.
		if (inWorld && Selection.CopiedTiles != null && Selection.CopiedTiles.Count > 0 && Selection.SchematicSizeX > 0)
		{
			y = Heading(sb, "What you copied", x, y);
			string[] copiedBtns = { "Send in chat" };
			Rectangle row = Row(sb, x, y, width, out Rectangle face);
			Item(sb, CopiedIcon, face);

			Lines(sb, row, face.Right + 10, L10n.F("{0} x {1} tiles", Selection.SchematicSizeX, Selection.SchematicSizeY), L10n.T(ShareChat.CopyIsFresh ? "Just copied: Ctrl+V in the chat sends it too." : "From .copy, a loaded schematic or pixel art."), ButtonsWidth(copiedBtns));
			if (Buttons(sb, "share:copied", row, ("Send in chat", Send, "Saves it as a schematic and links it in the chat line.", true)) == 0)
				ShareChat.LinkCopied();
			y = row.Bottom + 12;
		}

		List<string> files = SchematicFilesNow();
		y = Heading(sb, "Your Schematics folder", x, y, files.Count);
		// Folder first creates the Schematics folder if it's missing, then opens it; any failure
		// is logged instead of thrown.
		if (HubKit.Button(sb, "share:schfolder", new Rectangle(x + width - 96, y - 26, 96, 24), "Folder", Theme.Slot, "Opens your Schematics folder."))
		{
			try
			{
				string folder = Path.Combine(Terraria.Main.SavePath, "Schematics");
				Directory.CreateDirectory(folder);
				System.Diagnostics.Process.Start(folder);
			}
			catch (Exception ex) { IxbeLia.Core.ClientLog.LogException(ex); }
		}

		if (files.Count == 0)
			return Note(sb, "No .TEditSch files there yet (.save writes them).", x, y, width) - top;

		int buttonsWidth = ButtonsWidth("Send in chat", "Paste");
		foreach (string path in files)
		{
			Rectangle row = Row(sb, x, y, width, out Rectangle face);
			Item(sb, ShareKinds.Item(ShareKind.Schematic), face);

			// A file whose size can't be read shows as 0 B; 2500 bytes shows as 2 KB, since the
			// division is on whole numbers.
			long size = 0;
			try { size = new FileInfo(path).Length; } catch { }
			string sizeText = size >= 1024 ? (size / 1024) + " KB" : size + " B";

			Lines(sb, row, face.Right + 10, Path.GetFileNameWithoutExtension(path), sizeText + "   " + File.GetLastWriteTime(path).ToString("g"), buttonsWidth);

			int pressed = Buttons(sb, "share:sch:" + path.GetHashCode(), row,
				("Paste", Green, "Loads it to paste, like dropping it on the game.", inWorld),
				("Send in chat", Send, "Links it in the chat line.", inWorld));

			if (pressed == 0)
			{
				SchematicFiles.ForcedDialogPath = path;
				SchematicFiles.Load();
			}
			else if (pressed == 1)
				ShareChat.LinkSchematic(path);
			y = row.Bottom + Gap;
		}
		return y - top;
	}
}
