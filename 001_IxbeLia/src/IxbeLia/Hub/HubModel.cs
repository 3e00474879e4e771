namespace IxbeLia.Hub;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
using System;

using IxbeLia.Languages;
using IxbeLia.Sharing;

/// <summary>
/// A tab of the hub's top bar. <see cref="Special"/> sections are drawn with a banner of their own
/// (the Customize tab), not with the regular tab treatment.
/// </summary>
internal sealed class HubSection
{
	public HubSection(string id, string title, string subtitle, HubIcon icon, Color accent)
	{
		Id = id;
		Title = title;
		Subtitle = subtitle;
		Icon = icon;
		Accent = accent;
	}

	public string Id { get; }
	public string Title { get; }
	public string Subtitle { get; }
	public HubIcon Icon { get; }
	public Color Accent { get; }

	public List<HubPage> Pages { get; } = new();
	public bool Special;

	/// <summary>All the features in this section, across its pages.</summary>
	public IEnumerable<HubFeature> Features => Pages.SelectMany(page => page.Groups).SelectMany(group => group.Features);

	/// <summary>How many of its features are on, worn as a number on the tab.</summary>
	public int ActiveCount => Features.Count(feature => feature.Cheat && feature.Kind == FeatureKind.Toggle && feature.IsOn);
}

/// <summary>One page of its own inside a <see cref="HubSection"/>, a tab of the sub row.</summary>
internal sealed class HubPage
{
	public HubPage(string title, HubIcon icon)
	{
		Title = title;
		Icon = icon;
	}

	public string Title { get; }
	public HubIcon Icon { get; }

	public List<HubGroup> Groups { get; } = new();
	public HubEmbed? Embed;

	/// <summary>A page that draws something of its own instead of its groups.</summary>
	public HubPageDrawer? Custom;

	/// <summary>Extra cards below the groups, for what a group's rows can't hold.</summary>
	public HubPageDrawer? Below;
}

/// <summary>
/// Draws a whole page of its own, after its heading, from the given y. Returns the height it took, so the page
/// can scroll as one.
/// </summary>
internal delegate int HubPageDrawer(SpriteBatch sb, int x, int y, int width);

/// <summary>One labelled card of features inside a page.</summary>
internal sealed class HubGroup
{
	public HubGroup(string title, HubIcon icon, string? hint = null)
	{
		Title = title;
		Icon = icon;
		Hint = hint;
	}

	public string Title { get; }
	public HubIcon Icon { get; }
	public string? Hint { get; }

	public List<HubFeature> Features { get; } = new();

	/// <summary>Holds what goes on the card's title row.</summary>
	public List<HubFeature> HeaderActions { get; } = new();

	/// <summary>Marks the group as the page's preferences.</summary>
	public bool Preferences;
}

/// <summary>
/// The things you can send in the chat as links, drawn in the hub's Sharing page. The characters are read
/// from Terraria's Players list when the page is drawn, pressing a row's button does what IxbeLia's other
/// code does (the chat paste, <see cref="StyleLibrary"/>, <see cref="ShareChat"/>), and what arrived is
/// <see cref="ShareInbox"/>.
/// </summary>
public static partial class HubShare
{
	/// <summary>Height of the rows shared by all the lists.</summary>
	private const int RowH = 50;

	/// <summary>The space between a row's buttons, so the tight rows don't run them together.</summary>
	private const int Gap = 6;

	/// <summary>Terraria's copy icon, for the row that shows what was copied rather than loaded.</summary>
	private const int CopiedIcon = 3611;

	/// <summary>The button fills. Send reads as the cyan of a link, Red as a delete, Green as being
	/// up when it's something of yours to check.</summary>
	private static readonly Color Send = new(40, 110, 100);
	private static readonly Color Green = new(60, 140, 80);
	private static readonly Color Red = new(150, 58, 58);

	/// <summary>The hub's palette, read live so the page follows a switch.</summary>
	private static HubTheme Theme => HubTheme.Current;

	/// <summary>The hint in a card of its own, and the y below it.</summary>
	private static int Note(SpriteBatch sb, string text, int x, int y, int width)
	{
		// Wrap to the card width less the 14 px inset on each side, the same inset the text is
		// drawn at, with at most 6 lines.
		string[] lines = HubKit.Wrap(text, width - 28, 0.7f, 6);
		// Each line takes 18 px, plus 9 px above and below, so three lines make a 72 px card.
		Rectangle card = new(x, y, width, 18 + (lines.Length * 18));
		HubKit.Box(sb, card, Theme.Card * HubPrefs.Opacity);
		HubKit.RawText(sb, string.Join("\n", lines), card.X + 14, card.Y + 9, Theme.Muted, 0.7f);
		// This is the card's own bottom with no gap below it; callers add their own spacing (+12
		// or +10).
		return card.Bottom;
	}

	/// <summary>A list's heading with its count beside it, and the y below it.</summary>
	private static int Heading(SpriteBatch sb, string text, int x, int y, int count = -1)
	{
		HubKit.Text(sb, text, x, y, Theme.Muted, 0.72f);
		// A negative count draws no chip, which is why the default is -1. The chip sits 8 px past
		// the translated heading, measured at the same 0.72 scale the heading is drawn at.
		if (count >= 0)
			HubKit.Chip(sb, count.ToString(), x + (int)HubKit.Measure(L10n.T(text), 0.72f) + 8, y - 2, Color.Lerp(Theme.Slot, Theme.Accent, 0.3f), Color.White, 0.66f);
		// Lists start 22 px below the heading's top. The Refresh and Folder buttons, drawn at y -
		// 26, sit back on this heading row.
		return y + 22;
	}

	/// <summary>A row to draw in, and its left square to draw the thing in (<paramref name="pictureWidth"/> for a map, which isn't square).</summary>
	private static Rectangle Row(SpriteBatch sb, int x, int y, int width, out Rectangle picture, int pictureWidth = 38)
	{
		Rectangle row = new(x, y, width, RowH);
		HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
		// A 38 px picture with 6 px above and below fills the 50 px row exactly; only its width
		// varies.
		picture = new Rectangle(row.X + 6, row.Y + 6, pictureWidth, 38);
		HubKit.Fill(sb, picture, Color.Black * 0.22f);
		return row;
	}

	/// <summary>Draws the title and the line under it, so a long line can't run under the buttons.</summary>
	private static void Lines(SpriteBatch sb, Rectangle row, int textX, string title, string under, int buttonsWidth, Color? underColor = null)
	{
		// Text stops 14 px short of the button block. buttonsWidth must come from ButtonsWidth
		// with the same labels, or the text and buttons overlap.
		float width = row.Right - buttonsWidth - 14 - textX;
		HubKit.RawText(sb, title, textX, row.Y + 7, Color.White, 0.8f, width);
		if (!string.IsNullOrEmpty(under))
		{
			// A line with a colour tag in it is drawn as rich text
			if (under.Contains("[c/"))
				HubKit.RichText(sb, under, textX, row.Y + 28, underColor ?? Theme.Muted, 0.66f);
			else
				HubKit.RawText(sb, under, textX, row.Y + 28, underColor ?? Theme.Muted, 0.66f, width);
		}
	}

	/// <summary>The buttons at <paramref name="row"/>'s right, laid out from the right edge. Returns the index pressed, or -1.</summary>
	private static int Buttons(SpriteBatch sb, string id, Rectangle row, params (string Label, Color Fill, string? Hint, bool Enabled)[] buttons)
	{
		int pressed = -1;
		// Buttons are laid out from the right edge inward, so the first one in the array is the
		// rightmost.
		int right = row.Right - 8;
		for (int i = 0; i < buttons.Length; i++)
		{
			// A button is at least 78 px wide, otherwise its label plus 13 px on each side.
			// ButtonsWidth repeats this sum and must change along with it.
			int width = Math.Max(78, (int)HubKit.Measure(L10n.T(buttons[i].Label), 0.78f) + 26);
			// A 30 px height starting 10 px down centres the button in the 50 px row.
			Rectangle at = new(right - width, row.Y + 10, width, 30);
			// The index in the id gives each button of a row an id of its own.
			if (HubKit.Button(sb, id + ":" + i, at, buttons[i].Label, buttons[i].Fill, buttons[i].Hint, buttons[i].Enabled))
				pressed = i;
			right = at.X - Gap;
		}
		return pressed;
	}

	/// <summary>What <see cref="Buttons"/> will lay out, measured for <see cref="Lines"/>, so the names can't run under the buttons.</summary>
	private static int ButtonsWidth(params string[] labels) => labels.Sum(l => Math.Max(78, (int)HubKit.Measure(L10n.T(l), 0.78f) + 26) + Gap) + 8;

	/// <summary>Draws an item's icon in the middle of the box.</summary>
	private static void Item(SpriteBatch sb, int type, Rectangle box)
	{
		// This is a 28 px icon centred on the box.
		HubIcon.Item(type).Draw(sb, new Rectangle(box.Center.X - 14, box.Center.Y - 14, 28, 28), Color.White, 1.5f, 0f);
	}

	/// <summary>A schematic's map, fitted in the box, or its fallback item.</summary>
	private static void Map(SpriteBatch sb, SchematicShare.Entry e, Rectangle box)
	{
		Microsoft.Xna.Framework.Graphics.Texture2D? map = SchematicShare.PreviewOf(e);
		if (map == null)
		{
			Item(sb, ShareKinds.Item(ShareKind.Schematic), box);
			return;
		}
		// Fits the map inside the box less 2 px on each side and keeps its proportions. A 120 x 60
		// map in a 60 x 38 box scales by 0.467 to 56 x 28.
		float scale = Math.Min((box.Width - 4f) / map.Width, (box.Height - 4f) / map.Height);
		// The size never drops below 1 px, so a very small scale still draws something.
		int width = Math.Max(1, (int)(map.Width * scale));
		int height = Math.Max(1, (int)(map.Height * scale));
		sb.Draw(map, new Rectangle(box.Center.X - (width / 2), box.Center.Y - (height / 2), width, height), Color.White);
	}

	/// <summary>A thin bar along a row's under-line while its file is transferring.</summary>
	private static void Bar(SpriteBatch sb, Rectangle row, int textX, float fraction, int buttonsWidth)
	{
		// The bar is 3 px tall and sits 9 px above the row's bottom. It is at least 40 px wide,
		// even when the buttons leave less room than that.
		Rectangle bar = new(textX, row.Bottom - 9, Math.Max(40, row.Right - buttonsWidth - 14 - textX), 3);
		HubKit.Fill(sb, bar, Color.Black * 0.4f);
		// The fraction is clamped to 0..1 and the fill is kept to at least 2 px, so a transfer at
		// zero still shows it has started.
		HubKit.Fill(sb, new Rectangle(bar.X, bar.Y, Math.Max(2, (int)(bar.Width * MathHelper.Clamp(fraction, 0f, 1f))), bar.Height), new Color(120, 230, 140));
	}

	/// <summary>Whether there is a world to link things in, saying so on its own when there isn't.</summary>
	private static bool InWorld(SpriteBatch sb, int x, ref int y, int width)
	{
		// Terraria.Main.gameMenu is true at the main menu, where there is no chat to link in.
		if (!Terraria.Main.gameMenu)
			return true;
		// Callers mostly use the returned flag to disable buttons rather than hide lists, so your
		// files can still be browsed from the menu.
		y = Note(sb, "Join a world to link things in chat.", x, y, width) + 10;
		return false;
	}
}
