using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Assistant;

/// <summary>
/// Browser-backed answers: the model searches and opens pages itself. Each turn is sent as a fresh
/// conversation, with the earlier turns carried along as text.
/// </summary>
internal static class GroqBrowser
{
    // strips the 【n†L5-7】-style line markers that leak from cited pages into answers
    private static readonly Regex Marks = new(@"【[^】]*】", RegexOptions.Compiled);

    /// <summary>Links in the answer text — in square brackets, in parentheses, or bare. Each is replaced by
    /// its footnote number.</summary>
    private static readonly Regex Cited = new(
        @"\[(?<u>https?://[^\]\s]+)\]|\((?<u>https?://[^)\s]+)\)|(?<u>https?://[^\s)\]<>""]+)", RegexOptions.Compiled);
    /// <summary>
    /// Removes whole lines that start with a sources-style label, in English or Spanish. The prompt
    /// asks for no such list, and the sources are added as footnotes instead.
    /// </summary>
    private static readonly Regex SourcesLine = new(
        @"^\s*(?:[-*]\s*)?(?:sources?|fuentes?|references?|referencias|links?|enlaces)\s*:[^\n]*$",
        RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
    /// <summary>URLs the model opened with the browser tool, in the order it opened them.</summary>
    private static readonly Regex OpenedUrl = new(@"URL: (?<u>https?://\S+)", RegexOptions.Compiled);

    /// <summary>Titles and addresses from a tool's results: "'title': 'X', 'url': 'https…'".</summary>
    private static readonly Regex Titles = new(@"'title': (['""])(?<t>.*?)\1, 'url': (['""])(?<u>.*?)\3", RegexOptions.Compiled);

    /// <summary>One turn of a browsing conversation: the answer, the pages behind it in order, and what the
    /// model did to find them — the searches it ran and the pages it actually opened (as opposed to ones it
    /// only saw listed in search results).</summary>
    public sealed class Outcome
    {
        public string Answer;
        public List<AskSource> Sources = new();
        public List<string> Queries = new();
        public List<string> Opened = new();
    }

    public static Outcome Answer(string question, AskOptions options, string today, string model, string effort,
        bool mustSearch)
    {
        // who the assistant is first, then the rules
        var system = new StringBuilder();
        system.Append("You are ").Append(options.Name)
            .Append(", a helpful assistant inside the game Terraria (the player uses Terraria 1.4.6.2 on PC). Today is ").Append(today).Append(".\n");
        system.Append("When the question needs facts, use the browser: search, open the most relevant pages (two or three, official and well-known ones first), and search again with other words if needed. ");
        system.Append("Read them carefully and answer only from what they say, never from memory: report exactly what a page states (what was added is not what was changed or fixed, a rumor is not a fact) and add no guesses or explanations of your own. If you couldn't find something, say so briefly. Never invent names, numbers, dates or stats. When facts change over time, say the date they refer to.\n");
        // the player can't go look without a link
        system.Append("Cite each fact with the full address of its page in square brackets right after it, like [https://example.com/page]. Don't add a list of sources at the end.\n");
        system.Append("Language: ").Append(options.Language).Append(". Tone: ").Append(options.Tone).Append(".\n");
        system.Append("Format: plain text for a small game chat box. No markdown: no headings, bold, tables or code. Short paragraphs; lists as lines starting with \"- \" (a comparison too: one line per item). Go straight to the answer. ");
        system.Append("Keep it under ").Append(options.MaxChars).Append(" characters.");
        if (!string.IsNullOrWhiteSpace(options.Instructions))
            system.Append("\nThe player's own instructions: ").Append(options.Instructions.Trim());

        // earlier turns matter for browsing too: "is there another?" means another recipe, so the history is
        // carried as text, with each earlier answer cut to 400 characters
        var conversation = new StringBuilder();
        if (options.History.Count > 0)
        {
            conversation.Append("Earlier in this conversation:\n");
            // Only the assistant's earlier replies are cut: a 900-character reply becomes its
            // first 400 characters plus "...". The player's words are kept whole.
            foreach (var (followerMessage, replyText) in options.History)
                conversation.Append("Player: ").Append(followerMessage)
                    .Append("\nAssistant: ").Append(replyText.Length > 400 ? replyText.Substring(0, 400) + "..." : replyText)
                    .Append('\n');
            conversation.Append('\n');
        }
        conversation.Append(question);

        return Build(GroqClient.CompleteWithBrowser(model, system.ToString(), conversation.ToString(), 2500,
            effort, mustSearch, out var tools), tools, options);
    }

    /// <summary>Pulls the answer out of the reply and the sources out of the tool calls: the searches run,
    /// the pages opened and the titles of results, citation links replaced by footnote numbers.</summary>
    private static Outcome Build(string reply, JArray tools, AskOptions options)
    {
        var outcome = new Outcome();
        var titles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var seen = new List<string>();                // results only listed, in encounter order
        foreach (var tool in tools)
        {
            // Falls back to the type, then to "", so a tool with neither matches no branch.
            var tool_name = (string)tool["name"] ?? (string)tool["type"] ?? "";
            if (tool_name.EndsWith("search", StringComparison.OrdinalIgnoreCase))
            {
                // The query is read from the call's JSON arguments. A missing or blank query is
                // not recorded.
                var query = (string)GroqClient.ParseJson(tool["arguments"]?.ToString())?["query"];
                if (!string.IsNullOrWhiteSpace(query)) outcome.Queries.Add(query);
            }
            bool opened = tool_name.EndsWith("open", StringComparison.OrdinalIgnoreCase);
            if (opened)
            {
                var match = OpenedUrl.Match(tool["output"]?.ToString() ?? "");
                if (match.Success) outcome.Opened.Add(match.Groups["u"].Value);
            }
            // Results attached to an open call count as opened pages; any others only count as
            // listed.
            foreach (Match m in Titles.Matches(tool["search_results"]?.ToString() ?? ""))
            {
                var url = m.Groups["u"].Value;
                // a page is something the model OPENED, not something it was shown
                if (opened) outcome.Opened.Add(url); else seen.Add(url);
                if (!titles.ContainsKey(url) || !opened)
                    titles[url] = Regex.Replace(m.Groups["t"].Value, @"\s*-\s*viewing lines.*$", "");
            }
        }

        var urls = new List<string>();                // in order of first citation
        var text = Marks.Replace(reply ?? "", "");
        // Each distinct link is numbered by its first citation, and repeats reuse that number:
        // links x, y, x become [1], [2], [1].
        text = Cited.Replace(text, m =>
        {
            // Trailing punctuation and slashes are trimmed, so a link cited with and without a
            // final "/" or "." gets one number.
            var url = m.Groups["u"].Value.TrimEnd('.', ',', ';', ':', '/');
            // A bare link keeps the sentence punctuation that followed it.
            var tail = m.Value == m.Groups["u"].Value
                ? m.Value.Substring(m.Value.TrimEnd('.', ',', ';', ':').Length) : "";
            int i = urls.FindIndex(u => string.Equals(u, url, StringComparison.OrdinalIgnoreCase));
            if (i < 0) { urls.Add(url); i = urls.Count - 1; }
            return "[" + (i + 1) + "]" + tail;
        });
        text = SourcesLine.Replace(text, "");

        // a little room past MaxChars for the footnote numbers
        outcome.Answer = AnswerFormat.Limit(AnswerFormat.Clean(text), (int)(options.MaxChars * 1.4));
        // With no links in the text, up to three sources are taken from opened pages, or from
        // listed results when none were opened. They are deduplicated without regard to case.
        if (urls.Count == 0)
            urls.AddRange((outcome.Opened.Count > 0 ? outcome.Opened : seen)
                .Select(u => u.TrimEnd('/'))
                .Where(u => !u.Contains("exa.ai/search"))  // keep what the model actually read
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(3));

        for (int i = 0; i < urls.Count; i++)
        {
            // Title keys are compared with their trailing slash trimmed, because the links were
            // trimmed. With no title, the domain is shown instead.
            var title = titles.FirstOrDefault(t => string.Equals(t.Key.TrimEnd('/'), urls[i], StringComparison.OrdinalIgnoreCase)).Value;
            var note = new AskNote { Url = urls[i] };
            // Numbers start at 1, matching the footnote numbers in the answer.
            outcome.Sources.Add(new AskSource { Number = i + 1, Url = urls[i], Title = string.IsNullOrEmpty(title) ? note.Domain : title, Domain = note.Domain });
        }
        return outcome;
    }

}
