/*
 * Draws the Lucy tab and handles its clicks in the same pass: a note, an input box with Add, a
 * header with a count, and one row per stored line with Say it and Remove buttons. Adding and
 * removing both go back through LucyChorus.SetCustomLines. Draw returns the pixel height it used,
 * so the caller can stack whatever follows.
 */
using System.Collections.Generic;
using IxbeLia.Languages;
using IxbeLia.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Hub;

/// <summary>
/// The Lucy tab: your own lines for Lucy to say. IxbeLia players see them over the one she talks over.
/// </summary>
public static class HubLucy
{
    /// <summary>
    /// Row height in pixels, and also the step from the add box down to the header, leaving 8 px
    /// under the 32 px field.
    /// </summary>
    private const int RowH = 40;

    private static HubTheme Theme => HubTheme.Current;

    /// <summary>
    /// Text typed in the add box, kept between frames and cleared after Add.
    /// </summary>
    private static string _draft = "";

    public static int Draw(SpriteBatch sb, int x, int y, int width)
    {
        int top = y;

        y = Note(sb, "Lines Lucy says for you when Lines is Your lines or Both. IxbeLia players " +
            "see them over the one she talks over, in her color and voice; players without IxbeLia " +
            "see one of her own lines instead (if you want).", x, y, width) + 12;

        // The box to write one, with Add.
        Rectangle field = new(x, y, width - 96, 32);
        _draft = HubKit.Field(sb, "lucy:new", field, _draft, "Something for Lucy to say...", 80,
            HubIcon.Item(5095), false, true);
        // Add stays disabled while the draft is empty or only spaces; Concat1 trims what gets
        // stored.
        bool canAdd = !string.IsNullOrWhiteSpace(_draft);
        if (HubKit.Button(sb, "lucy:add", new Rectangle(field.Right + 6, y, 90, 32), "Add",
            new Color(60, 140, 80), "Adds it to your lines.", canAdd))
        {
            // Appends to a copy and hands that copy to SetCustomLines, so the list returned by
            // CustomLines is not changed while adding.
            LucyChorus.SetCustomLines(LucyChorus.CustomLines.Concat1(_draft));
            _draft = "";
        }

        y += RowH;

        var lines = LucyChorus.CustomLines;
        HubKit.Text(sb, "Your lines", x, y, Theme.Muted, 0.72f);
        HubKit.Chip(sb, lines.Count.ToString(),
            x + (int)HubKit.Measure(L10n.T("Your lines"), 0.72f) + 8, y - 2,
            Color.Lerp(Theme.Slot, Theme.Accent, 0.30f), Color.White, 0.66f);
        y += 22;

        if (lines.Count == 0)
        {
            return Note(sb, "No lines yet: write one above.", x, y, width) - top;
        }

        // Removal waits until after the loop, so the indices of the remaining rows stay valid
        // while this frame draws them.
        int remove = -1;
        for (int i = 0; i < lines.Count; i++)
        {
            Rectangle row = new(x, y, width, RowH);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            // Capped at width - 200 so the text stays clear of the two 78 px buttons at the right.
            HubKit.RawText(sb, lines[i], row.X + 12, row.Y + 11, LucyChorus.LucyColor, 0.80f, width - 200);

            if (HubKit.Button(sb, "lucy:del:" + i, new Rectangle(row.Right - 86, row.Y + 6, 78, 28),
                "Remove", new Color(150, 58, 58)))
            {
                remove = i;
            }
            // Speak it now.
            if (HubKit.Button(sb, "lucy:try:" + i, new Rectangle(row.Right - 170, row.Y + 6, 78, 28),
                "Say it", Theme.Slot, "Lucy says it over the one in Over Whom (IxbeLia players see it).",
                !Main.gameMenu))
            {
                // The button is disabled while Main.gameMenu is set, that is, outside a world.
                LucyChorus.SayNow(lines[i]);
            }

            y = row.Bottom + 6;
        }

        if (remove >= 0)
        {
            lines.RemoveAt(remove);
            LucyChorus.SetCustomLines(lines);
        }

        return y - top;
    }

    /// <summary>Returns a copy of the list with one line added.</summary>
    private static List<string> Concat1(this List<string> list, string more)
    {
        var copy = new List<string>(list);
        copy.Add(more.Trim());
        return copy;
    }

    private static int Note(SpriteBatch sb, string text, int x, int y, int width)
    {
        // The box is 18 px of padding plus 18 px per wrapped line, so three lines make it 72 px
        // tall; returning its bottom lets the caller continue below it.
        var lines = HubKit.Wrap(text, width - 28, 0.70f, 6);
        Rectangle box = new(x, y, width, 18 + lines.Length * 18);
        HubKit.Box(sb, box, Theme.Card * HubPrefs.Opacity);
        HubKit.RawText(sb, string.Join("\n", lines), box.X + 14, box.Y + 9, Theme.Muted, 0.70f);
        return box.Bottom;
    }
}
