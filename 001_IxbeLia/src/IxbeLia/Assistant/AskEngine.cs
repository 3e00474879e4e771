using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Assistant;

/// <summary>One source the answer was built from (the (n) markers in the text point at its number).</summary>
public sealed class AskSource
{
    public int Number;
    public string Title;
    public string Url;
    public string Domain;
}

/// <summary>One page read for an answer: its title, address and text.</summary>
public sealed class AskNote
{
    public string Title;
    public string Url;
    public string Text;

    public string Domain
    {
        get
        {
            try
            {
                string host = new Uri(Url).Host;
                return host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? host.Substring(4) : host;
            }
            catch { return Url; }
        }
    }
}

/// <summary>What came back: the short chat answer, the sources it points at, and how it was built.</summary>
public sealed class AskResult
{
    public string Answer;
    /// <summary>
    /// Starts empty, so a new result never has null Sources or Queries.
    /// </summary>
    public List<AskSource> Sources = new();
    public bool Searched;
    public List<string> Queries = new();
    public int Rounds;
    public int PagesRead;
}

public sealed class AskOptions
{
    public string AnswerModel, RouterModel, SearchMode;
    public string Engine = "groq";
    public string Language, Tone;
    public int MaxChars;
    /// <summary>
    /// AskAssistant.Options always sets both, clamped from the settings.
    /// </summary>
    public int MaxPages = 3, MaxRounds = 3;
    public string Region;
    public int SafeSearch;
    public string Instructions;
    public string Name = "Bellatro";
    public List<(string Question, string Answer)> History = new();

    /// <summary>Pictures attached to the question.</summary>
    public List<AskImage> Images = new();

    /// <summary>Notes on the pictures, kept with the question in the history.</summary>
    public string ImageNotes;
}

/// <summary>The engine's helpers for the models' JSON replies (the engine itself is in AskEngine.Research.cs).</summary>
internal static partial class AskEngine
{
    /// <summary>
    /// The texts of a JSON list (or of one JSON text), trimmed, blanks and repeats left out, at
    /// most <paramref name="max"/>; nothing when the value is missing or of another kind.
    /// </summary>
    static List<string> Strings(JToken token, int max)
    {
        IEnumerable<JToken> items = token is JArray array ? array : token?.Type == JTokenType.String ? new[] { token } : Enumerable.Empty<JToken>();
        return items.Where(t => t.Type == JTokenType.String).Select(t => ((string)t).Trim()).Where(t => t.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase).Take(max).ToList();
    }
}
