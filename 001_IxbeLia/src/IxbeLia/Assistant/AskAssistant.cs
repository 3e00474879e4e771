using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Community;
using IxbeLia.ChatImages;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Terraria;

namespace IxbeLia.Assistant;

/// <summary>
/// The .ask command: questions answered by a language model with web search, printed in the chat with their sources.
/// </summary>
public static class AskAssistant
{
    /// <summary>Models offered for the answer.</summary>
    public static readonly string[] AnswerModels =
    {
        "qwen/qwen3.8-27b",
        "openai/gpt-oss-120b",
        "openai/gpt-oss-20b"
    };

    /// <summary>
    /// The first entry is the default RouterModel, so the order matters.
    /// </summary>
    public static readonly string[] RouterModels =
    {
        "openai/gpt-oss-20b",
        "openai/gpt-oss-120b",
        "qwen/qwen3.8-27b"
    };

    /// <summary>Tone presets: a name and how the answers should sound.</summary>
    public static readonly (string Name, string Style)[] Tones =
    {
        ("Friendly", "friendly and warm, like a helpful friend who knows a lot"),
        ("Neutral", "neutral, clear and direct"),
        ("Expert", "precise and expert, with exact numbers and names"),
        ("Playful", "playful with a touch of humor, but always accurate"),
        ("Formal", "formal and polite")
    };

    /// <summary>Length presets, in characters.</summary>
    public static readonly (string Name, int Chars)[] Lengths =
    {
        ("Short", 320),
        ("Normal", 650),
        ("Detailed", 1300)
    };

    /// <summary>Search regions, by name and code.</summary>
    public static readonly (string Name, string Code)[] Regions =
    {
        ("Anywhere", "wt-wt"),
        ("United States", "us-en"),
        ("Mexico", "mx-es"),
        ("Spain", "es-es"),
        ("Argentina", "ar-es"),
        ("Colombia", "co-es"),
        ("Chile", "cl-es"),
        ("Peru", "pe-es"),
        ("Brazil", "br-pt"),
        ("United Kingdom", "uk-en")
    };

    [Setting("AskSearch")]
    public static string SearchMode = "auto";

    [Setting("AskEngine")]
    public static string Engine = "groq";

    [Setting("AskLanguage")]
    public static string LanguageCode = "auto";

    [Setting("AskTone")]
    public static string Tone = "Friendly";

    [Setting("AskLength")]
    public static string Length = "Normal";

    [Setting("AskModel")]
    public static string AnswerModel = AnswerModels[0];

    [Setting("AskRouterModel")]
    public static string RouterModel = RouterModels[0];

    /// <summary>Pages read per search (1 to 5).</summary>
    [Setting("AskPages", Min = 1, Max = 5)]
    public static int MaxPages = 3;

    /// <summary>Search rounds per question (1 to 4).</summary>
    [Setting("AskRounds", Min = 1, Max = 4)]
    public static int MaxRounds = 2;

    /// <summary>Depth presets for <see cref="MaxRounds"/>.</summary>
    public static readonly (string Name, int Rounds)[] Depths =
    {
        ("Quick", 1), ("Normal", 2), ("Deep", 3), ("Thorough", 4)
    };

    [Setting("AskRegion")]
    public static string Region = "wt-wt";

    /// <summary>
    /// Kept from -2 to 1 and handed unchanged to the engine options.
    /// </summary>
    [Setting("AskSafeSearch", Min = -2, Max = 1)]
    public static int SafeSearch = -1;

    [Setting("AskShowSources")]
    public static bool ShowSources = true;

    /// <summary>Shows each step of the search while she works on an answer.</summary>
    [Setting("AskShowProgress")]
    public static bool ShowProgress = true;

    /// <summary>
    /// When off, no history is sent with a question and no new pairs are kept. Pairs already kept
    /// stay until Forget.
    /// </summary>
    [Setting("AskRemember")]
    public static bool Remember = true;

    /// <summary>A personal Brave Search API key (optional), handed to the web search.</summary>
    [Setting("AskBraveKey")]
    public static string BraveKey = "";

    /// <summary>Your own rules for how she writes.</summary>
    [Setting("AskInstructions")]
    public static string Instructions = "";

    /// <summary>Her name, shown before her answers.</summary>
    [Setting("AskName")]
    public static string Name = "Bellatro";

    /// <summary>
    /// Stored as "R,G,B" text. Text that does not parse reads as DefaultNameColor through
    /// NameColor.
    /// </summary>
    [Setting("AskNameColor")]
    public static string NameColorText = "120,200,255";

    /// <summary>The colour of the "Thinking..." status line.</summary>
    [Setting("AskStatusColor")]
    public static string StatusColorText = "255,178,120";

    /// <summary>Her answers' colour; empty (the default) uses the chat accent.</summary>
    [Setting("AskAnswerColor")]
    public static string AnswerColorText = "";

    /// <summary>
    /// These match the saved-text defaults, so unreadable colour text looks the same as an
    /// untouched setting.
    /// </summary>
    public static readonly Microsoft.Xna.Framework.Color DefaultNameColor = new Microsoft.Xna.Framework.Color(120, 200, 255);
    public static readonly Microsoft.Xna.Framework.Color DefaultStatusColor = new Microsoft.Xna.Framework.Color(255, 178, 120);
    public static readonly Microsoft.Xna.Framework.Color MutedColor = new Microsoft.Xna.Framework.Color(150, 160, 185);
    static readonly Microsoft.Xna.Framework.Color CiteColor = new(110, 185, 255);

    /// <summary>Recent question and answer pairs for the session, capped at <see cref="HistorySize"/>.</summary>
    const int HistorySize = 4;
    /// <summary>
    /// Added to only inside the main-thread callback. Options hands the run a ToList copy, so the
    /// background task never reads this list directly.
    /// </summary>
    static readonly List<(string Question, string Answer)> _history = new();

    /// <summary>Her name's colour: the saved one, else the default.</summary>
    public static Microsoft.Xna.Framework.Color NameColor
    {
        // The setter writes only R, G and B, so alpha is not saved.
        get => ClientChat.TryParseColor(NameColorText, out Microsoft.Xna.Framework.Color color) ? color : DefaultNameColor;
        set => NameColorText = $"{value.R},{value.G},{value.B}";
    }

    public static Microsoft.Xna.Framework.Color StatusColor
    {
        get => ClientChat.TryParseColor(StatusColorText, out Microsoft.Xna.Framework.Color color) ? color : DefaultStatusColor;
        set => StatusColorText = $"{value.R},{value.G},{value.B}";
    }

    /// <summary>Her answers' colour: the saved one, else the chat accent.</summary>
    public static Microsoft.Xna.Framework.Color AnswerColor
    {
        // Blank text skips parsing and falls back to the chat accent.
        get => !string.IsNullOrWhiteSpace(AnswerColorText) && ClientChat.TryParseColor(AnswerColorText, out Microsoft.Xna.Framework.Color color) ? color : ClientChat.AccentColor;
        set => AnswerColorText = $"{value.R},{value.G},{value.B}";
    }

    /// <summary>
    /// A blank name falls back to "Bellatro", so the prefix and notices never start with ": ".
    /// </summary>
    public static string DisplayName => string.IsNullOrWhiteSpace(Name) ? "Bellatro" : Name.Trim();

    /// <summary>The step she is on while answering, empty when idle.</summary>
    public static string Status { get; private set; } = "";
    /// <summary>
    /// Set on the caller's thread and cleared only in the main-thread callback. This allows one
    /// question at a time.
    /// </summary>
    public static bool Busy { get; private set; }
    public static AskResult Last { get; private set; }
    public static string LastQuestion { get; private set; }
    public static string LastError { get; private set; }
    public static int Remembered => _history.Count;

    /// <summary>Ask her. Returns false when the question is empty or she is still answering (one at a time).</summary>
    public static bool Ask(string question, bool toChat, Action<AskResult, string> done = null,
        List<AskImage> images = null)
    {
        question = (question ?? "").Trim();
        // A list the caller passes in is extended with the picture links found in the question.
        images = images ?? new();
        images.AddRange(AskVision.LinksIn(question));

        // A question that only has pictures gets a default prompt. With neither text nor pictures,
        // Ask returns false before the Busy check, so no notice is printed.
        if (question.Length == 0 && images.Count > 0)
            question = L10n.T("What is in this picture?");
        if (question.Length == 0) return false;

        if (Busy)
        {
            if (toChat) ClientChat.Notice($"{DisplayName} is still on your last question.");

            return false;
        }

        Busy = true;
        Status = "Thinking...";
        LastQuestion = question;
        LastError = null;

        // The settings are read once here. Changes made while the question runs do not affect it.
        AskOptions options = Options();
        options.Images = images;
        string tags = images.Count > 0 ? " " + AskVision.Tags(images.Count) : "";

        // The background task writes these and the main-thread callback queued after it reads
        // them.
        AskResult result = null;
        string error = null;

        // The question is echoed first; Escape keeps its brackets from reading as chat tags.
        if (toChat)
        {
            Main.NewText("> " + Escape(question) + tags, MutedColor.R, MutedColor.G, MutedColor.B);
            AskStatus.Start();
        }

        System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                // The step callback runs on the background thread. Status is set there, and only
                // the chat line is queued to the main thread.
                result = AskEngine.Run(question, options, step =>
                {
                    Status = step;

                    if (toChat && ShowProgress)
                        Main.QueueMainThreadAction(() => AskStatus.Detail("  " + Escape(step)));
                });
            }
            catch (Exception ex)
            {
                // AssistantException messages are shown as they are. Any other exception is
                // prefixed with its type name, e.g. "HttpRequestException: ...".
                error = ex is AssistantException ? ex.Message : $"{ex.GetType().Name}: {ex.Message}";
            }

            // Clearing state, keeping history and printing all run on the main thread, after both
            // success and failure.
            Main.QueueMainThreadAction(() =>
            {
                // Busy is cleared before done runs, so the callback can ask again.
                Busy = false;
                Status = "";

                if (toChat)
                    AskStatus.Stop();
                if (result != null)
                {
                    Last = result;

                    if (Remember)
                    {
                        // The picture tags and notes are kept in the history, so later questions
                        // still know pictures were shown.
                        string q = string.IsNullOrWhiteSpace(options.ImageNotes) ? question + tags : question + tags + "\n(" + options.ImageNotes + ")"; // type tags travel with the question
                        _history.Add((q, result.Answer));

                        // Only the last four pairs are kept, and the oldest goes first.
                        while (_history.Count > HistorySize)
                            _history.RemoveAt(0);
                    }

                    if (toChat) Print(result);
                }
                else
                {
                    LastError = error;

                    if (toChat) ClientChat.Error($"{DisplayName} couldn't answer: {error}");
                }

                // done gets the result with a null error on success, and a null result on failure.
                done?.Invoke(result, error);
            });
        });

        return true;
    }

    public static void Forget() => _history.Clear();

    static AskOptions Options()
    {
        // Set globally on every question; null becomes empty.
        WebSearch.BraveApiKey = BraveKey ?? "";

        // An unknown Tone matches the default tuple, whose Style is null, so the first preset is
        // used. Pages and rounds are clamped here to 1-5 and 1-4 whatever value is stored.
        return new()
        {
            AnswerModel = AnswerModel,
            RouterModel = RouterModel,
            SearchMode = SearchMode, Engine = Engine,
            Language = LanguagePrompt(),
            Tone = Tones.FirstOrDefault(t => t.Name == Tone).Style ?? Tones[0].Style,
            MaxChars = MaxChars,
            MaxPages = Math.Max(1, Math.Min(5, MaxPages)), MaxRounds = Math.Max(1, Math.Min(4, MaxRounds)),
            Region = Region, SafeSearch = SafeSearch, Instructions = Instructions,
            Name = DisplayName, History = Remember ? _history.ToList() : new()
        };
    }

    /// <summary>
    /// An unknown Length matches the default tuple with 0 characters, so it falls back to 650.
    /// </summary>
    public static int MaxChars => Lengths.FirstOrDefault(l => l.Name == Length).Chars is var chars && chars > 0 ? chars : 650;

    /// <summary>null for "auto" (the model picks, or mirrors the language the question is written in).</summary>
    public static ChatLanguage Language => LanguageCode switch
    {
        "auto" => null,
        "game" => ChatLanguages.GameLanguage,
        _ => ChatLanguages.Find(LanguageCode)
    };

    /// <summary>
    /// For "auto" the prompt gets a sentence asking the model to mirror the question's language.
    /// </summary>
    static string LanguagePrompt() => Language?.Name ?? "the same language the question is written in";

    /// <summary>Prints the answer over several lines (the chat wraps at its own width), sites at the end, each one clickable.</summary>
    static void Print(AskResult result)
    {
        // Empty lines are dropped, so paragraph breaks are not printed as blank chat lines.
        string[] lines = result.Answer.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < lines.Length; i++)
        {
            // Escape must run before Cite. Otherwise the brackets of the link tags Cite adds would
            // be turned into parentheses.
            string cited = Cite(Escape(lines[i].TrimEnd()), result);

            // The first line carries her name in its own colour.
            Microsoft.Xna.Framework.Color color = AnswerColor;
            Main.NewText(L10n.T((i == 0 ? ClientChat.Tint(Escape(DisplayName) + ": ", NameColor) : "") + cited), color.R, color.G, color.B);
        }

        if (ShowSources && result.Sources.Count > 0)
        {
            // Each source becomes a link labelled "(n) domain", and the links are separated by
            // three spaces.
            string sites = string.Join("   ", result.Sources.Select(s => ChatLinks.Tag(s.Url, "(" + s.Number + ") " + s.Domain)));

            Main.NewText(L10n.T("Sources: " + sites), MutedColor.R, MutedColor.G, MutedColor.B);
        }
    }

    /// <summary>The answer's own (n) markers are coloured and clickable; any other parentheses stay as written.</summary>
    static string Cite(string text, AskResult result) => System.Text.RegularExpressions.Regex.Replace(text, @"\((\d{1,2}(?:, \d{1,2})*)\)",
        m =>
        {
            var built = new System.Text.StringBuilder();

            // The pattern only matches ", " separators, which is the form AnswerFormat.Clean
            // writes. "(2, 7)" with only source 2 known prints a link "(2)" and a tinted "(7)",
            // without the comma.
            foreach (string number in m.Groups[1].Value.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries))
            {
                AskSource source = result.Sources.FirstOrDefault(s => s.Number.ToString() == number);
                built.Append(source != null ? ChatLinks.Tag(source.Url, "(" + number + ")") : ClientChat.Tint("(" + number + ")", CiteColor));
            }

            return built.ToString();
        });

    /// <summary>'[' and ']' in a model answer would read back as a chat tag (e.g. "[c/FF0000:...]"), so they become parentheses.</summary>
    static string Escape(string text) => (text ?? "").Replace("[", "(").Replace("]", ")");

    /// <summary>Handles <c>.ask &lt;question&gt;</c>, <c>.ask forget</c> and <c>.ask sources</c>.</summary>
    internal static void AskCommand(CommandContext command)
    {
        // Keywords are matched case-insensitively, but the question keeps its original case.
        string rest = command.Rest.Trim();
        string lower = rest.ToLowerInvariant();

        switch (lower)
        {
            case "":
                // A bare .ask with pictures attached asks about them; with none it explains itself.
                if (ChatAttachments.ReadyCount > 0)
                    Ask("", true, null, Busy ? null : AttachedPictures());
                else ClientChat.Info("Ask me anything: .ask <question>   (attach pictures to ask about them; .ask sources: links of the last answer, .ask forget: start a new conversation). Settings: AI Assistant > Ask.");

                return;

            case "forget":
            case "new":
            case "reset":
                Forget();
                ClientChat.Info("Ask: new conversation.");
                return;

            case "sources":
            case "links":
                if (Last == null || Last.Sources.Count == 0)
                {
                    ClientChat.Info("Ask: the last answer has no sources.");
                    return;
                }
                foreach (AskSource source in Last.Sources)
                    Main.NewText(L10n.T(ClientChat.Tint("(" + source.Number + ")", CiteColor) + " " + Escape(source.Title) + "  " + source.Url), MutedColor.R, MutedColor.G, MutedColor.B);
                return;
        }

        // Any text other than a keyword is the question, so ".ask forget" can never be asked as
        // one.
        Ask(rest, true, null, Busy ? null : AttachedPictures());
    }

    /// <summary>The pictures waiting in the chat's attachments, taken for a question.</summary>
    internal static List<AskImage> AttachedPictures() => ChatAttachments.TakeReady().Select(picture =>
        new AskImage { Data = picture.Item1, Type = picture.Item2, Url = picture.Item3 }).ToList();
}
