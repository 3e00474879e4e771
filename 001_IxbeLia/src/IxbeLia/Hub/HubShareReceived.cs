/*
 * Draws the Sharing page's received list from ShareInbox.Items, split into what others linked and
 * what you sent, with every row drawn by DrawItem. DrawItem picks the row's picture, its line of
 * details and its progress bar by kind: a schematic gets its map and size, while a character or
 * style gets a head, drawn from the arrived character, a mannequin or the kind's item icon.
 * Transfer progress comes from the schematic entry or from ShareTransfer by the item's code. Like
 * the other lists, it returns the height drawn.
 */
namespace IxbeLia.Hub;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

using IxbeLia.Languages;
using IxbeLia.Sharing;
using OtherPlayer = Terraria.Player;

public static partial class HubShare
{
	/// <summary>Everything any IxbeLia player has linked in chat lately, with a button to open each.</summary>
	public static int DrawReceived(SpriteBatch sb, int x, int y, int width)
	{
		int top = y;
		List<ShareInbox.Item> all = ShareInbox.Items;
		// Split by the Mine flag; the others list always gets a heading, while yours gets one only
		// when there is something in it.
		List<ShareInbox.Item> others = all.Where(i => !i.Mine).ToList();
		List<ShareInbox.Item> mine = all.Where(i => i.Mine).ToList();

		y = Heading(sb, "From others", x, y, others.Count);
		if (others.Count == 0)
			y = Note(sb, "Characters, styles and schematics others link in chat show here (this session). Received files are kept in IxbeLia/Received.", x, y, width) + 12;
		foreach (ShareInbox.Item item in others)
			y = DrawItem(sb, item, x, y, width) + Gap;

		if (mine.Count > 0)
		{
			y = Heading(sb, "Sent by you", x, y + 6, mine.Count);
			foreach (ShareInbox.Item item in mine)
				y = DrawItem(sb, item, x, y, width) + Gap;
		}
		return y - top;
	}

	private static int DrawItem(SpriteBatch sb, ShareInbox.Item item, int x, int y, int width)
	{
		bool isSchematic = item.Kind == ShareKind.Schematic;
		// A schematic row gets a 60-pixel-wide picture because a map isn't square.
		Rectangle row = Row(sb, x, y, width, out Rectangle face, isSchematic ? 60 : 38);

		// Any kind other than Character or Style is labelled Schematic.
		string kind = item.Kind == ShareKind.Character ? "Character" : item.Kind == ShareKind.Style ? "Style" : "Schematic";
		// -1 means no bar is drawn; any value of 0 or above draws one.
		float progress = -1;
		string under;
		if (isSchematic)
		{
			Map(sb, item.Schematic!, face);
			var schematic = item.Schematic;
			under = schematic == null ? "" : schematic.Width + " x " + schematic.Height;
			if (schematic != null && schematic.Uploading)
			{
				progress = schematic.Progress;
				under += "   " + L10n.T("Uploading");
			}
			else if (schematic != null && !schematic.Ready && !schematic.Mine)
			{
				// The progress is the larger of its own and the pipe transfer's
				ShareTransfer.Transfer? moving = ShareTransfer.Get(schematic.Code);
				// For example, 0.2 from the schematic and 0.6 from the pipe shows 0.6; with no
				// pipe transfer, the pipe side counts as 0.
				progress = System.Math.Max(schematic.Progress, moving != null ? moving.Fraction : 0);
				under += "   " + L10n.T(schematic.Failed ? "Couldn't get it" : "Receiving");
			}
		}
		else
		{
			// The character if it arrived, else a mannequin wearing what's in the link
			OtherPlayer? on = ShareInbox.Character(item) ?? item.Mannequin;
			if (on != null)
				HubKit.Head(sb, on, new Vector2(face.Center.X, face.Center.Y - 1), 0.8f);
			else
				Item(sb, ShareKinds.Item(item.Kind), face);

			under = L10n.T(kind);
			if (item.Kind == ShareKind.Character)
			{
				// The pipe's character transfer: the bar under its look while it goes out, and while it arrives.
				ShareTransfer.Transfer? moving = ShareTransfer.Get(item.Code);
				// The bar shows while the transfer is pushing, or while it is incoming and not yet
				// complete; a Fraction of 0.456 reads as 45%.
				if (moving != null && (moving.Pushing || (!moving.Sending && !moving.Complete)))
				{
					progress = moving.Fraction;
					under = under + "   " + L10n.T(moving.Sending ? "Uploading" : "Receiving") + " " + (int)(moving.Fraction * 100) + "%";
				}
				else if (ShareInbox.Character(item) is OtherPlayer onIt)
					under = IxbeLia.Menu.UiKit.Summary(onIt);
			}
		}
		if (!string.IsNullOrEmpty(item.From)) under += "   " + L10n.F("from {0}", item.From);
		under += "   " + item.When.ToString("t");

		int buttonsWidth = ButtonsWidth("Open");
		string title = string.IsNullOrWhiteSpace(item.Name) ? L10n.T(kind) : item.Name;
		Lines(sb, row, face.Right + 10, title, under, buttonsWidth);

		if (progress >= 0)
			Bar(sb, row, face.Right + 10, progress, buttonsWidth);

		// Open is enabled for any style, for a character only once it has a path, and for a
		// schematic only when its entry exists.
		bool canLoad = item.Kind == ShareKind.Style || (item.Kind == ShareKind.Character && item.Path != null) || (isSchematic && item.Schematic != null);
		// The id joins the kind and the code, so each item's button keeps an id of its own.
		int pressed = Buttons(sb, "share:got:" + item.Kind + item.Code, row, ("Open", Theme.Slot, "What to do with it.", canLoad));
		if (pressed == 0)
			ShareDialog.Open(item.Kind, item);
		return row.Bottom;
	}
}
