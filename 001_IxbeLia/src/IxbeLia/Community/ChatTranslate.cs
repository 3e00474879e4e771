using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Languages;
using Terraria;

namespace IxbeLia.Community
{
    /// <summary>
    /// Translates the chat you write into another language before it is sent.
    /// Turn it on with .translate (.translate es en turns it on as well), pick the language
    /// you write in and the language others see with .translate &lt;from&gt; &lt;to&gt;,
    /// or only the target with .translate &lt;to&gt;, leaving the first at auto.
    /// </summary>
    /// <remarks>
    /// The translation is fetched on a worker thread, so the game never waits on the network.
    /// Links and chat tags aren't translated.
    /// </remarks>
    public static partial class ChatTranslate
    {
        [Setting("TranslateChat")] public static bool Enabled;

        /// <summary>The language you write in (chat language code, "auto" to detect).</summary>
        [Setting("TranslateFrom")] public static string FromCode = "auto";
        [Setting("TranslateTo")] public static string ToCode = "en";

        public static ChatLanguage From
        {
            // Only From accepts "auto"; an unknown saved code falls back to Auto here and to the
            // first listed language in To.
            get { return ChatLanguages.Find(FromCode, true) ?? ChatLanguages.Auto; }
            set { FromCode = value.Code; }
        }

        public static ChatLanguage To
        {
            get { return ChatLanguages.Find(ToCode) ?? ChatLanguages.All[0]; }
            set { ToCode = value.Code; }
        }

        public static string Describe()
        {
            return (From == ChatLanguages.Auto ? "Any language" : From.Name) + " to " + To.Name;
        }

        /// <summary>
        /// Sends the text itself, or, if it should be translated, its translation once it arrives
        /// (the text as typed if the translation fails).
        /// </summary>
        public static void Send(string text, Action<string> send)
        {
            if (!ShouldTranslate(text)) { send(text); return; }
            // Languages are read now, so a later .translate change leaves messages already queued
            // as they were.
            ChatLanguage from = From, to = To;
            Enqueue(() =>
            {
                string result;
                try { result = TranslateMessage(text, from, to); }
                catch (Exception exception)
                {
                    result = text;
                    // Only a TranslatorException's message is shown; any other failure shows just
                    // its type name.
                    string reason = exception is TranslatorException ? exception.Message : exception.GetType().Name;
                    Main.QueueMainThreadAction(() => ClientChat.Notice("Could not translate (" + reason + "); sent as you typed it."));
                }
                // Sending happens on the main thread and is dropped if the player is back in the
                // menu by then.
                Main.QueueMainThreadAction(() => { if (!Main.gameMenu) send(result); });
            });
        }

        /// <summary>Translates without sending anything (.translate test).</summary>
        public static void Preview(string text, ChatLanguage from, ChatLanguage to, Action<string, string> done)
        {
            Enqueue(() =>
            {
                string result = null, error = null;
                try { result = TranslateMessage(text, from, to); }
                catch (Exception exception) { error = exception.Message; }
                Main.QueueMainThreadAction(() => done(result, error));
            });
        }

        private static readonly object _queueLock = new object();
        private static Task _queue = Task.CompletedTask; // FIFO so messages keep their order

        private static void Enqueue(Action work)
        {
            // The lock keeps two callers from chaining onto the same task, which would let their
            // work run side by side; each continuation runs whatever became of the one before.
            lock (_queueLock)
                _queue = _queue.ContinueWith(task =>
                {
                    work();
                }, TaskScheduler.Default);
        }

        /// <summary>
        /// Translate marks text sent to the translator; Escape marks color-tag text whose ] must be
        /// escaped again afterwards.
        /// </summary>
        private sealed class Part
        {
            public string Text;
            public bool Translate;
            public bool Escape;
        }

        /// <summary>What is left alone: chat tags and web links.</summary>
        private static readonly Regex Protected = new Regex(
            @"\[(?:\\.|[^\]\\\r\n])*\]" + "|" + @"https?://\S+" + "|" + @"www\.\S+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Color tags ([c/..:text], [color/..:text]): the text inside is translated, the tag stays.
        /// </summary>
        private static readonly Regex ColorTag = new Regex(@"^(?<head>\[(?:c|color)/[^:\]]*:)(?<text>.*)\]$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Translates a whole chat line, keeping chat tags, web links and the spacing around them.
        /// The pieces go to the translator once, joined by line breaks, so its words travel as a whole;
        /// if the answer does not split back into the same number of pieces, each piece is translated alone.
        /// With insideColorTags, the text inside color tags is translated too.
        /// </summary>
        public static string TranslateMessage(string text, ChatLanguage from, ChatLanguage to, bool insideColorTags = false, int keepPrefix = 0)
        {
            var parts = new List<Part>();
            void Add(string token, bool translate, bool escape = false)
            {
                if (token.Length > 0) parts.Add(new Part { Text = token, Translate = translate, Escape = escape });
            }

            // Clamped into 0..text.Length so Substring cannot throw; a prefix of 50 on a
            // 10-character line keeps the whole line as is.
            keepPrefix = Math.Max(0, Math.Min(keepPrefix, text.Length));
            Add(text.Substring(0, keepPrefix), false);
            int start = keepPrefix;
            // Matching starts after the prefix, so a tag or link inside it is not split out.
            foreach (Match match in Protected.Matches(text, keepPrefix))
            {
                Add(text.Substring(start, match.Index - start), true);
                Match color = insideColorTags ? ColorTag.Match(match.Value) : Match.Empty;
                if (color.Success)
                {
                    Add(color.Groups["head"].Value, false);
                    // Escaped brackets are unescaped for the translator; the Escape flag puts them
                    // back afterwards.
                    Add(color.Groups["text"].Value.Replace(@"\]", "]"), true, true);
                    Add("]", false);
                }
                else
                {
                    Add(match.Value, false);
                }
                start = match.Index + match.Length;
            }
            Add(text.Substring(start), true);

            List<Part> sendable = parts.Where(p => p.Translate && p.Text.Trim().Length > 0).ToList();
            // Whitespace-only pieces are never sent; with none left the line is returned untouched
            // and no request is made.
            if (sendable.Count == 0) return text;

            string[] cores = sendable.Select(p => p.Text.Trim()).ToArray();
            string[] results = null;
            // Several pieces go in one request, one per line; if the reply has a different line
            // count, each piece is requested alone.
            if (cores.Length > 1)
            {
                string[] lines = Translator.Translate(string.Join("\n", cores), from, to).Split('\n');
                if (lines.Length == cores.Length) results = lines;
            }
            if (results == null)
                results = cores.Select(core => Translator.Translate(core, from, to)).ToArray();

            for (int i = 0; i < sendable.Count; i++)
            {
                Part part = sendable[i];
                // The piece's own outer whitespace is kept around the trimmed result: " hola "
                // keeps one space on each side.
                string before = part.Text.Substring(0, part.Text.Length - part.Text.TrimStart().Length);
                string after = part.Text.Substring(part.Text.TrimEnd().Length);
                string result = results[i].Trim();
                if (part.Escape)
                {
                    result = result.Replace("]", @"\]");
                    if (result.EndsWith(@"\", StringComparison.Ordinal)) result += " "; // a trailing backslash would escape the tag's own ]
                }
                part.Text = before + result + after;
            }
            // Pieces that were not sent, such as tags and links, are joined back unchanged in
            // their original order.
            return string.Concat(parts.Select(p => p.Text));
        }

        internal static void TranslateCommand(CommandContext command)
        {
            string[] args = command.Parts.Skip(1).ToArray();
            string sub = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            switch (sub)
            {
                case "": Enabled = !Enabled; break;
                case "on": Enabled = true; break;
                case "off": Enabled = false; break;
                case "list": case "languages": case "langs":
                    ClientChat.Info("ChatLanguages: auto (detect), " + ChatLanguages.Codes() + ".");
                    return;
                case "swap":
                    // Auto cannot become the target, so swapping needs a real source language.
                    if (From == ChatLanguages.Auto)
                    {
                        ClientChat.Error("Pick the language you write in first: .translate <from> <to> (e.g. .translate es en).");
                        return;
                    }
                    ChatLanguage swapped = From; From = To; To = swapped;
                    break;
                case "in": case "read": case "incoming":
                    IncomingTranslation.Command(args.Skip(1).ToArray());
                    return;
                case "mymemory": case "service": case "engine": case "google":
                    // "service" and "engine" take the name from the next word and, without one,
                    // only report the current service; "google" and "mymemory" name themselves.
                    ServiceCommand(sub == "service" || sub == "engine" ? (args.Length > 1 ? args[1] : null) : sub);
                    return;
                case "try": case "test":
                    string text = string.Join(" ", args.Skip(1));
                    if (text.Length == 0) { ClientChat.Error("Usage: .translate test <text>"); return; }
                    ClientChat.Info("Translating...");
                    Preview(text, From, To, (result, error) =>
                    {
                        if (error != null) ClientChat.Error("Could not translate: " + error);
                        else ClientChat.Info(Describe() + ": " + result);
                    });
                    return;
                default:
                {
                    // .translate <to>, .translate <from> <to>
                    ChatLanguage first = ChatLanguages.Find(args[0], true);
                    ChatLanguage second = args.Length > 1 ? ChatLanguages.Find(args[1]) : null;
                    // With one word it is the target and may not be auto; with two, only the first
                    // may be auto.
                    if (first == null || (args.Length > 1 && second == null) || (args.Length == 1 && first == ChatLanguages.Auto))
                    {
                        // Points at the second word when that one failed; with a single word
                        // Math.Min keeps the index at 0.
                        string offender = first == null ? args[0] : args[Math.Min(1, args.Length - 1)];
                        ClientChat.Error("Unknown language '" + offender + "'. Usage: .translate <from> <to> (e.g. .translate es en), .translate <to>, on, off, swap, list, test <text>, in <language>");
                        return;
                    }
                    var from = args.Length == 1 ? ChatLanguages.Auto : first;
                    var to = args.Length == 1 ? first : second;
                    if (from == to) { ClientChat.Error("Pick two different languages."); return; }
                    // Picking languages also turns translation on.
                    From = from; To = to; Enabled = true;
                    break;
                }
            }
            // Reached only by on, off, the toggle, swap and a language choice; the other
            // subcommands return before saving.
            ClientSettings.Save();
            ClientChat.Info("Translated chat " + (Enabled ? "on" : "off") + ": " + Describe() + (Enabled ? ". Commands and [tags] are never translated." : "  (.translate on to use it)"));
        }

        private static void ServiceCommand(string name)
        {
            if (name != null)
            {
                TranslationService? service = Translator.Find(name);
                if (service == null) { ClientChat.Error("Unknown service '" + name + "'. Usage: .translate service google|mymemory"); return; }
                Translator.Service = service.Value;
                ClientSettings.Save();
            }
            ClientChat.Info(L10n.F("Translations go through {0}; {1} is used if it fails.", Translator.NameOf(Translator.Service), Translator.NameOf(Translator.Fallback)));
        }
    }
}
