/*
 * Turns a model's Markdown reply into plain chat text and shortens it to a length. Clean runs one
 * fixed chain of regex passes: it normalises newlines, removes think blocks, flattens tables
 * through Tables, IsRow, IsSeparator and Cells, strips block and inline markup, then removes
 * emoji. Last, it rewrites citations into merged parenthesised groups and tidies whitespace. Limit
 * is separate and takes already cleaned text.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace IxbeLia.Assistant;

/// <summary>
/// The model's replies are Markdown (## headers, **bold**). The chat panel shows plain text, so the markers are removed before
/// wrapping and keeping.
/// </summary>
internal static class AnswerFormat
{
    static readonly Regex Think = new("<think>.*?</think>", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
    static readonly Regex Fence = new(@"^\s*(```|~~~).*$", RegexOptions.Multiline | RegexOptions.Compiled);
    static readonly Regex Heading = new(@"^\s{0,3}#{1,6}\s+(?<t>.+?)\s*#*\s*$", RegexOptions.Multiline | RegexOptions.Compiled);
    static readonly Regex Image = new(@"!\[[^\]]*\]\([^)]*\)", RegexOptions.Compiled);
    static readonly Regex Link = new(@"\[(?<t>[^\]]+)\]\((?<u>[^)\s]+)[^)]*\)", RegexOptions.Compiled);
    static readonly Regex Bold = new(@"(\*\*|__)(?=\S)(?<t>.+?)(?<=\S)\1", RegexOptions.Compiled);
    static readonly Regex Italic = new(@"(?<![\w*])([*_])(?=\S)(?<t>[^*_\n]+?)(?<=\S)\1(?![\w*])", RegexOptions.Compiled);
    static readonly Regex Strike = new(@"~~(?<t>.+?)~~", RegexOptions.Compiled);
    static readonly Regex Code = new(@"`(?<t>[^`]+)`", RegexOptions.Compiled);
    static readonly Regex Bullet = new(@"^(?<i>\s*)[*+•●▪–-]\s+", RegexOptions.Multiline | RegexOptions.Compiled);
    static readonly Regex Quote = new(@"^\s*>\s?", RegexOptions.Multiline | RegexOptions.Compiled);
    static readonly Regex Rule = new(@"^\s*([-*_=])(\s*\1){2,}\s*$", RegexOptions.Multiline | RegexOptions.Compiled);
    static readonly Regex Citation = new(@"\[(?<n>\d{1,2}(?:\s*[,;]\s*\d{1,2})*)\]", RegexOptions.Compiled);
    static readonly Regex Latex = new(@"\\[()\[\]]|\$\$?", RegexOptions.Compiled);

    public static string Clean(string reply)
    {
        // Every line ending becomes "\n", so the Multiline anchors and the Split in Tables see one
        // kind of line break.
        string text = IxbeLia.Core.ChatText.Plain(reply ?? "").Replace("\r\n", "\n").Replace('\r', '\n');
        // Singleline lets a reasoning block span lines; the lazy match stops at the first closing
        // tag.
        text = Think.Replace(text, "");
        text = Tables(text);
        // Only the fence lines are dropped; the code between them stays as plain text.
        text = Fence.Replace(text, "");
        text = Rule.Replace(text, "");
        // "## Drops ##" becomes "Drops:"; a heading that already ends in ":" gives "::", which is
        // collapsed further down.
        text = Heading.Replace(text, "${t}:");
        text = Image.Replace(text, "");
        text = Link.Replace(text, m => m.Groups["t"].Value == m.Groups["u"].Value ? m.Groups["u"].Value : m.Groups["t"].Value + " (" + m.Groups["u"].Value + ")");
        text = Quote.Replace(text, "");
        // Indents of two or more whitespace characters become a three-space nested bullet, and
        // every marker kind becomes "- ".
        text = Bullet.Replace(text, m => (m.Groups["i"].Value.Length >= 2 ? "   " : "") + "- ");
        text = Bold.Replace(text, "${t}");
        text = Italic.Replace(text, "${t}");
        text = Strike.Replace(text, "${t}");
        text = Code.Replace(text, "${t}");
        text = Latex.Replace(text, "");
        text = text.Replace("::", ":");
        text = NoEmojis(text);
        // Bracketed citations become parentheses so Terraria's chat formatter leaves them alone.
        text = Citation.Replace(text, m => "(" + Regex.Replace(m.Groups["n"].Value, @"\s*[,;]\s*", ", ") + ")");
        // Any remaining brackets become parentheses, including ones that are not citations.
        text = text.Replace("[", "(").Replace("]", ")");

        // Adjacent citation groups merge into one ("(2, 4) (3)" becomes "(2, 4, 3)").
        string previous;
        do
        {
            previous = text;
            // "(2, 4) (3)" matches as far as "(3" and gives "(2, 4, 3)". The loop repeats until
            // nothing changes, so three or more adjacent groups fold into one.
            text = Regex.Replace(text, @"\((\d{1,2}(?:, \d{1,2})*)\)\s?\((\d{1,2})", "($1, $2");

        } while (text != previous);

        text = Regex.Replace(text, @"[ \t]+([:,.;!?])", "$1"); // stray spacing before punctuation
        text = Regex.Replace(text, @"[ \t]+\n", "\n");
        text = Regex.Replace(text, @"\n{3,}", "\n\n");
        // The lookbehind only collapses runs after visible text, so the leading three-space indent
        // of nested bullets survives.
        text = Regex.Replace(text, @"(?<=\S)[ \t]{2,}", " ");
        return text.Trim();
    }

    /// <summary>Tables become one line per row: the first cell leads, the others are labelled with their header (two-column tables read "- first: second").</summary>
    static string Tables(string text)
    {
        string[] lines = text.Split('\n');
        var output = new System.Text.StringBuilder(text.Length);

        for (int i = 0; i < lines.Length;)
        {
            // A table needs a pipe row followed directly by a separator row. Its body ends at the
            // first line that is not a row.
            if (IsRow(lines[i]) && i + 1 < lines.Length && IsSeparator(lines[i + 1]))
            {
                string[] header = Cells(lines[i]);
                i += 2;
                while (i < lines.Length && IsRow(lines[i]))
                {
                    string[] row = Cells(lines[i]);
                    // With two header cells, a row reads "- Slime: Gel". Otherwise, the header
                    // Item|Drop|Rate and the row Slime|Gel|5% give "- Slime, Drop: Gel, Rate: 5%".
                    // The first cell is never labelled, and empty cells are skipped.
                    if (header.Length == 2 && row.Length >= 2)
                        output.Append("- ").Append(row[0]).Append(": ").Append(row[1]).Append('\n');
                    else
                    {
                        var parts = new System.Collections.Generic.List<string>();
                        for (int c = 0; c < row.Length; c++)
                        {
                            if (row[c].Length == 0) continue;
                            string label = c < header.Length && header[c].Length > 0 && c > 0 ? header[c] + ": " : "";
                            parts.Add(label + row[c]);
                        }
                        output.Append("- ").Append(string.Join(", ", parts)).Append('\n');
                    }
                    i++;
                }
            }
            else
            {
                // Every line gets a trailing "\n", including the last; the final Trim in Clean
                // removes it.
                output.Append(lines[i]).Append('\n');
                i++;
            }
        }

        return output.ToString();
    }

    static bool IsRow(string line)
    {
        string trimmed = line.Trim();
        // A row must start with "|" and contain a second pipe; "||" alone is too short to count.
        return trimmed.Length > 2 && trimmed.StartsWith("|", System.StringComparison.Ordinal) && trimmed.IndexOf('|', 1) > 0;
    }

    /// <summary>
    /// Matches alignment rows such as "|:--|--:|", where each cell has at least two dashes.
    /// </summary>
    static bool IsSeparator(string line) =>
        Regex.IsMatch(line.Trim(), @"^\|?\s*:?-{2,}:?\s*(\|\s*:?-{2,}:?\s*)*\|?$");

    static string[] Cells(string line) =>
        line.Trim().Trim('|').Split('|').Select(c => c.Trim()).ToArray();

    static string NoEmojis(string text)
    {
        var output = new System.Text.StringBuilder(text.Length);

        foreach (char c in text)
        {
            // Each surrogate half is skipped, so every character outside the Basic Multilingual
            // Plane is removed, not only emoji.
            if (char.IsSurrogate(c)) continue;
            if (c == '\uFE0F' || c == '\u200D') continue;
            if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherSymbol) continue;
            output.Append(c);
        }

        return output.ToString();
    }

    /// <summary>
    /// The cleaned reply shortened to about <paramref name="max"/> characters at a sentence (or line) end, else cut at <paramref name="max"/> with "...".
    /// </summary>
    public static string Limit(string text, int max)
    {
        if (text.Length <= max) return text;

        int cut = -1;

        // Only the second half of the allowed length is searched. With max 10, indexes 10 down to
        // 6 are checked, and a "." at 7 followed by a space cuts at 8.
        for (int i = System.Math.Min(max, text.Length - 1); i > max / 2; i--)
        {
            if (text[i] == '\n' || (text[i] is '.' or '!' or '?') && (i + 1 >= text.Length || char.IsWhiteSpace(text[i + 1])))
            {
                cut = i + 1;
                break;
            }
        }

        // With no break found, the result is max characters plus "...", so it can run three past
        // max.
        if (cut <= 0) return text.Substring(0, max).TrimEnd() + "...";

        return text.Substring(0, cut).TrimEnd();
    }
}
