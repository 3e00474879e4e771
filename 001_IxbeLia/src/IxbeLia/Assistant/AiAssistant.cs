/*
 * Lets the local Terraria client answer multiplayer chat through an OpenAI-style chat-completions
 * HTTP API while the player is away, with settings kept in a JSON preferences file. Incoming lines
 * pass through OnChatMessage, or OnSessionChat for an Agent. Each strips chat tags, works out the
 * sender, records the line in a capped history, then checks mentions, the follow-up window,
 * ReplyToEveryone, the cooldown and a busy flag to decide whether to ask for a reply. RequestReply
 * and AgentReply build a system prompt plus a transcript instruction, call CallApi on a background
 * task, pass the answer through Clean, wait out the reply delay and send it. Each sent line is
 * also parked in a pending list, so its echo from the server is tagged as an automatic reply
 * instead of being treated as the player's own words.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxbeLia.ChatImages;
using IxbeLia.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Terraria;
using Terraria.Chat;
using Terraria.IO;
using Terraria.Localization;

namespace IxbeLia.Assistant
{
	/// <summary>
	/// Optional AI that can answer chat for the player while they are AFK. Off by default.
	/// </summary>
	public static class AiAssistant
	{
		// Placeholder; set your own key in the config file.
		public const string DefaultApiKey = "YOUR_API_KEY";
		/// <summary>
		/// Same as the first entry of SuggestedModels, so CycleModel moves from the default to the
		/// second suggestion.
		/// </summary>
		public const string DefaultModel = "openai/gpt-oss-120b";
		/// <summary>
		/// CallApi POSTs its JSON body here and reads choices[0].message.content from the response,
		/// so any endpoint with that request and response shape works.
		/// </summary>
		public const string DefaultEndpoint = "https://api.groq.com/openai/v1/chat/completions";

		/// <summary>Models the model setting cycles through.</summary>
		public static readonly string[] SuggestedModels = new[]
		{
			"openai/gpt-oss-120b",
			"openai/gpt-oss-20b",
			"qwen/qwen3.8-27b",
		};

		// Stock prompts, one per supported language. {name} = the player, {nicks} = their
		// other names, {about}, {game}, {language}. Used unless SystemPrompt is set.

		private const string PromptEnglish =
			"You are {name}, a real person playing Terraria on a multiplayer server, chatting with friends. " +
			"Right now {name} is away (AFK) and you write in the chat in their place, as if you were them. " +
			"Other names people use for you: {nicks}. {about}\n" +
			"What is going on: {game}\n" +
			"Read the whole conversation to understand the context, who is talking to whom and what you " +
			"(and your earlier automatic replies) already said; do not repeat yourself and keep your story consistent. " +
			"Answer like a normal player in a game chat: short (usually one sentence, never more than two), " +
			"natural, relaxed, friendly. Default language: {language}, but if the others write in another " +
			"language, answer in theirs. Do not say you are an AI or a bot unless someone asks you directly " +
			"and seriously. If they need something only the real {name} can do (give items, come over, decide " +
			"something important), say you will do it when you are back. Never invent that you did things in the game.";

		/// <summary>
		/// Picked instead of the English prompt when the game's two-letter language code is "es"
		/// and SystemPrompt is blank. It uses the same placeholders.
		/// </summary>
		private const string PromptSpanish =
			"Eres {name}, una persona real jugando Terraria en un servidor multijugador, hablando con amigos. " +
			"Ahora mismo {name} esta ausente (AFK) y tu escribes en el chat en su lugar, como si fueras {name}. " +
			"Otros nombres con los que te llaman: {nicks}. {about}\n" +
			"Lo que esta pasando: {game}\n" +
			"Lee toda la conversacion para entender el contexto, quien habla con quien y lo que tu (y tus " +
			"respuestas automaticas anteriores) ya dijiste; no te repitas y se coherente. Responde como un " +
			"jugador normal en el chat de un juego: corto (normalmente una frase, nunca mas de dos), natural, " +
			"relajado y amable. Idioma por defecto: {language}, pero si los demas escriben en otro idioma, " +
			"responde en el suyo. No digas que eres una IA o un bot salvo que alguien te lo pregunte en serio y " +
			"directamente. Si necesitan algo que solo el {name} real puede hacer (dar items, ir a algun sitio, " +
			"decidir algo importante), di que lo haras cuando vuelvas. Nunca inventes que hiciste cosas en el juego.";

		/// <summary>
		/// Never sent to the model. Load compares a stored SystemPrompt with this exact text and
		/// blanks it on a match, so the per-language built-in prompt takes over.
		/// </summary>
		private const string LegacyDefaultPrompt =
			"You are {name}, a Terraria player in a multiplayer server chat. {name} is away from the keyboard (AFK) " +
			"and you answer on their behalf. Other names people use for {name}: {nicks}. " +
			"Keep every reply short (one or two sentences, under 150 characters), casual and friendly, " +
			"and always in the same language the others are writing in. Do not use emojis or line breaks. " +
			"Never say you are an AI unless someone asks directly. If someone needs something only {name} can do, " +
			"say {name} will answer when back.";

		// --- configuration (global, saved in Ixbelia/BellatroAI.json) -------------------------

		public static bool Enabled;                 // whether the AI answers for this client
		/// <summary>
		/// Sent as a Bearer token in CallApi. HasKey only checks for whitespace, so the default
		/// value counts as a key.
		/// </summary>
		public static string ApiKey = DefaultApiKey;
		public static string Model = DefaultModel;
		public static string Endpoint = DefaultEndpoint;
		/// <summary>
		/// Custom prompts get the same placeholder substitution and style rules as the built-in
		/// ones.
		/// </summary>
		public static string SystemPrompt = "";     // empty = built-in prompt in the game's language
		public static string AboutMe = "";          // free text with facts about the player
		public static string ReplyLanguage = "";    // empty = game language
		public static List<string> Nicknames = new List<string>(); // extra names that count as mentions
		/// <summary>
		/// Load does not clamp this; it goes to the API unchanged.
		/// </summary>
		public static float Temperature = 0.8f;
		/// <summary>
		/// Clamped to 0..600 on load. The clock starts when a request begins, not when the reply is
		/// sent.
		/// </summary>
		public static int CooldownSeconds = 6;      // minimum seconds between our own replies
		/// <summary>
		/// Thinking time counts toward this delay. The sender sleeps only for what is left after
		/// the API call returns.
		/// </summary>
		public static float ReplyDelaySeconds = 2f; // human-like wait before sending each reply
		/// <summary>
		/// Clamped to 20..500. Clean cuts longer replies and appends "...", so a sent reply can be
		/// up to three characters longer than this.
		/// </summary>
		public static int MaxReplyLength = 180;
		/// <summary>
		/// Clamped to 0..200. Trimming always keeps at least one line, so 0 still keeps the newest
		/// line.
		/// </summary>
		public static int ContextMessages = 40;     // how many chat lines to keep and send
		/// <summary>
		/// Clamped to 1..1440. It is compared against local-time stamps on the history entries.
		/// </summary>
		public static int ContextMinutes = 30;      // drop conversation older than this
		public static string ReplyPrefix = "";
		public static bool ReplyToEveryone;         // also reply to messages that do not mention us
		/// <summary>
		/// Measured from the moment we last sent a reply to that sender, not from their last
		/// message.
		/// </summary>
		public static int FollowUpSeconds = 45;     // keep answering someone followed up for this long
		public static bool Lowercase = true;        // lowercase the replies so they look typed by a human
		public static bool RemoveAccents = true;    // strip ¿ ¡ and accents/tildes (keeps ñ)
		public static bool RemoveEmojis = true;     // strip emojis and symbol pictographs
		public static bool IncludeGameInfo = true;  // let the AI see where we are, who is online, our health, time, held item

		/// <summary>
		/// Not written to the config file. AddNicknames removes a name from here when it moves it
		/// to the saved list, so no name is listed twice.
		/// </summary>
		private static readonly List<string> _sessionNicknames = new List<string>(); // .ai --nick a,b,c
		/// <summary>
		/// Written on the chat thread and copied by BuildTranscript; every access takes a lock on
		/// the list.
		/// </summary>
		private static readonly List<ChatEntry> _history = new List<ChatEntry>();
		/// <summary>
		/// At most 20 entries are kept, with the oldest dropped first. Echoes are matched against
		/// these by exact trimmed text.
		/// </summary>
		private static readonly List<string> _pendingAIMessages = new List<string>();     // our automated outbound lines
		/// <summary>
		/// Maps a sender name, case-insensitively, to the UTC time we last replied to them. This
		/// drives the follow-up window.
		/// </summary>
		private static readonly Dictionary<string, DateTime> _conversations = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
		private static DateTime _lastReply = DateTime.MinValue;
		/// <summary>
		/// Set when a request starts and cleared in the background task's finally block. While it
		/// is set, new automatic requests are dropped, not queued.
		/// </summary>
		private static bool _busy;

		// Chat lines arrive with formatting tags like [c/F05050:Name], or the sender's name.
		private static readonly Regex _chatTag = new Regex(@"\[(?:c|i|g|a|n)(?:/[^:\]]*)?:([^\]]*)\]", RegexOptions.Compiled);
		/// <summary>
		/// Fallback sender parser. It skips leading bracket groups and takes a name of up to 32
		/// characters ending in ':' or '&gt;'. Example: "[x] Bob: hi" gives name "Bob" and msg
		/// "hi".
		/// </summary>
		private static readonly Regex _senderPattern = new Regex(@"^(?:\[[^\]]*\]\s*)*<?(?<name>[^<>:\[\]]{1,32}?)>?\s*[:>]\s*(?<msg>.+)$", RegexOptions.Compiled);
		/// <summary>
		/// Stricter parser for the "&lt;Name&gt; message" form. Example: "&lt;Bob&gt; hi" gives
		/// "Bob" and "hi". Callers try this one before the colon form.
		/// </summary>
		private static readonly Regex _anglePattern = new Regex(@"^(?:\[[^\]]*\]\s*)*<(?<name>[^<>]{1,32})>\s*(?<msg>.+)$", RegexOptions.Compiled);

		// --- settings ----------------------------------------------------------------------

		private static Preferences _config;

		/// <summary>
		/// True for any non-blank key, including the default value. It does not check that the key
		/// works.
		/// </summary>
		public static bool HasKey
		{
			get { return !string.IsNullOrWhiteSpace(ApiKey); }
		}

		public static string ConfigPath
		{
			get { return Path.Combine(ClientSettings.IxbeLiaFolder, "BellatroAI.json"); }
		}

		/// <summary>
		/// When the file exists, each key is read with its default, numeric values are clamped, and
		/// Save then rewrites the file in normalized form. Errors are logged, and any fields
		/// already read keep their new values.
		/// </summary>
		public static void Load()
		{
			try
			{
				Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
				_config = new Preferences(ConfigPath, false, false);
				// A missing or unreadable file is replaced with one holding the current in-memory
				// values, which are the defaults on first start.
				if (!_config.Load())
				{
					Save();
					return;
				}
				ApiKey = _config.Get("ApiKey", DefaultApiKey);
				Model = _config.Get("Model", DefaultModel);
				Endpoint = _config.Get("Endpoint", DefaultEndpoint);
				SystemPrompt = _config.Get("SystemPrompt", "") ?? "";
				if (SystemPrompt == LegacyDefaultPrompt)
				{
					SystemPrompt = ""; // old stock prompt, switch to the per-language one
				}
				AboutMe = _config.Get("AboutMe", "") ?? "";
				ReplyLanguage = _config.Get("ReplyLanguage", "") ?? "";
				Nicknames = _config.Get("Nicknames", new List<string>()) ?? new List<string>();
				Temperature = _config.Get("Temperature", 0.8f);
				// Example: a stored CooldownSeconds of 900 becomes 600, and that clamped value is
				// what the following Save writes back.
				CooldownSeconds = Utils.Clamp(_config.Get("CooldownSeconds", 6), 0, 600);
				// Float values have no Utils.Clamp overload used here, so the 0..60 range is
				// applied with Min and Max.
				ReplyDelaySeconds = Math.Max(0f, Math.Min(60f, _config.Get("ReplyDelaySeconds", 2f)));
				MaxReplyLength = Utils.Clamp(_config.Get("MaxReplyLength", 180), 20, 500);
				ContextMessages = Utils.Clamp(_config.Get("ContextMessages", 40), 0, 200);
				ContextMinutes = Utils.Clamp(_config.Get("ContextMinutes", 30), 1, 1440);
				ReplyPrefix = _config.Get("ReplyPrefix", "") ?? "";
				ReplyToEveryone = _config.Get("ReplyToEveryone", false);
				FollowUpSeconds = Utils.Clamp(_config.Get("FollowUpSeconds", 45), 0, 3600);
				Lowercase = _config.Get("Lowercase", true);
				RemoveAccents = _config.Get("RemoveAccents", true);
				RemoveEmojis = _config.Get("RemoveEmojis", true);
				IncludeGameInfo = _config.Get("IncludeGameInfo", true);
				// Writing back right after reading adds any keys the file lacked and stores the
				// clamped values.
				Save();
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
			}
		}

		/// <summary>
		/// Clears the preferences object and puts every setting again, so the file holds exactly
		/// these keys. Enabled and the session nicknames are not among them. The _SystemPromptHelp
		/// entry is a note for people editing the file; Load never reads it.
		/// </summary>
		public static void Save()
		{
			try
			{
				Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
				// Save can run before Load has created the preferences object, for example from a
				// command, so one is made on demand.
				if (_config == null)
				{
					_config = new Preferences(ConfigPath, false, false);
				}
				_config.Clear();
				_config.Put("ApiKey", ApiKey);
				_config.Put("Model", Model);
				_config.Put("Endpoint", Endpoint);
				_config.Put("_SystemPromptHelp", "Empty = built-in prompt in the game's language. Placeholders: {name} {nicks} {about} {game} {language}");
				_config.Put("SystemPrompt", SystemPrompt);
				_config.Put("AboutMe", AboutMe);
				_config.Put("ReplyLanguage", ReplyLanguage);
				_config.Put("Nicknames", Nicknames);
				_config.Put("Temperature", Temperature);
				_config.Put("CooldownSeconds", CooldownSeconds);
				_config.Put("ReplyDelaySeconds", ReplyDelaySeconds);
				_config.Put("MaxReplyLength", MaxReplyLength);
				_config.Put("ContextMessages", ContextMessages);
				_config.Put("ContextMinutes", ContextMinutes);
				_config.Put("ReplyPrefix", ReplyPrefix);
				_config.Put("ReplyToEveryone", ReplyToEveryone);
				_config.Put("FollowUpSeconds", FollowUpSeconds);
				_config.Put("Lowercase", Lowercase);
				_config.Put("RemoveAccents", RemoveAccents);
				_config.Put("RemoveEmojis", RemoveEmojis);
				_config.Put("IncludeGameInfo", IncludeGameInfo);
				_config.Save(true);
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
			}
		}

		/// <summary>
		/// Saves first so the file exists and shows current values. It then tries three launches in
		/// order: the system Notepad, the shell's default handler, and a file-manager view of the
		/// folder. It stops at the first launch that does not throw.
		/// </summary>
		public static void OpenConfigFile()
		{
			Save();
			// Quoted so a path containing spaces reaches Notepad and Explorer as one argument.
			string path = "\"" + ConfigPath + "\"";
			string notepad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "notepad.exe");
			Exception error = null;
			ProcessStartInfo[] attempts = new[]
			{
				new ProcessStartInfo(notepad, path) { UseShellExecute = false },
				new ProcessStartInfo(ConfigPath) { UseShellExecute = true },
				HostOS.IsWindows
					? new ProcessStartInfo("explorer.exe", "/select," + path) { UseShellExecute = false }
					: new ProcessStartInfo(HostOS.IsMac ? "open" : "xdg-open", "\"" + Path.GetDirectoryName(ConfigPath) + "\"") { UseShellExecute = false },
			};
			foreach (ProcessStartInfo attempt in attempts)
			{
				try
				{
					Process.Start(attempt);
					return;
				}
				catch (Exception ex)
				{
					error = ex;
				}
			}
			// Runs only after all three attempts threw. It reports the last exception's message.
			ClientChat.Error("Could not open " + ConfigPath + ": " + (error != null ? error.Message : null));
		}

		public static void CycleModel()
		{
			// Cycles through the suggested models.
			int i = Array.IndexOf(SuggestedModels, Model);
			// If Model is a custom name, IndexOf returns -1 and this picks index 0. From the last
			// entry, (2 + 1) % 3 = 0 wraps back to the first.
			Model = SuggestedModels[(i + 1) % SuggestedModels.Length];
			Save();
		}

		// --- nicknames ------------------------------------------------------------------------

		/// <summary>Extra names the AI counts as mentions, for this session only (typed in chat with .ai --nick).</summary>
		public static IReadOnlyList<string> SessionNicknames
		{
			get { return _sessionNicknames; }
		}

		/// <summary>Adds nicknames from a comma separated string or list. Returns how many were added.</summary>
		public static int AddNicknames(string text)
		{
			// Skips empty names, names over 32 characters, and names already saved, ignoring case.
			// A name repeated inside the same text is caught on its second occurrence because the
			// first was just added.
			int added = 0;
			foreach (string raw in (text ?? "").Split(','))
			{
				string nick = raw.Trim();
				if (nick.Length == 0 || nick.Length > 32
					|| Nicknames.Any(n => string.Equals(n, nick, StringComparison.OrdinalIgnoreCase)))
				{
					continue;
				}
				Nicknames.Add(nick);
				// A name promoted to the saved list no longer needs to stay in the session list.
				_sessionNicknames.RemoveAll(n => string.Equals(n, nick, StringComparison.OrdinalIgnoreCase));
				added++;
			}
			// Writes the file only when something was actually added.
			if (added > 0)
			{
				Save();
			}
			return added;
		}

		/// <summary>
		/// Removes the name, ignoring case, from both the saved and session lists. The file is
		/// rewritten only if the saved list changed.
		/// </summary>
		public static void RemoveNickname(string nick)
		{
			if (Nicknames.RemoveAll(n => string.Equals(n, nick, StringComparison.OrdinalIgnoreCase)) > 0)
			{
				Save();
			}
			_sessionNicknames.RemoveAll(n => string.Equals(n, nick, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Yields the player's own name first when there is one, then saved and then session
		/// nicknames, trimmed. It can yield duplicates, so callers apply Distinct.
		/// BuildSystemPrompt relies on the own name coming first.
		/// </summary>
		private static IEnumerable<string> AllNames()
		{
			if (Main.LocalPlayer != null && !string.IsNullOrWhiteSpace(Main.LocalPlayer.name))
			{
				yield return Main.LocalPlayer.name;
			}
			foreach (string n in Nicknames.Concat(_sessionNicknames))
			{
				if (!string.IsNullOrWhiteSpace(n))
				{
					yield return n.Trim();
				}
			}
		}

		// --- commands ----------------------------------------------------------------------

		public static void Toggle()
		{
			// Enabled is not persisted by Save, so this switch lasts only for the running session.
			Enabled = !Enabled;
			Announce();
		}

		public static void SetEnabled(bool enabled)
		{
			Enabled = enabled;
			Announce();
		}

		private static void Announce()
		{
			// Lists the names that count as mentions, or "everyone" when ReplyToEveryone is on.
			ClientChat.Info("AFK AI " + (Enabled ? "En" : "Dis") + "abled"
				+ (Enabled ? ". Answering " + (ReplyToEveryone ? "everyone" : "mentions of: " + string.Join(", ", AllNames().Distinct(StringComparer.OrdinalIgnoreCase))) : ""));
		}

		/// <summary>
		/// Returns false for any command name other than ai or afk, so the caller can try other
		/// handlers. Returns true whenever the command was consumed. Substring(1) drops the leading
		/// command character and Skip(1) drops the command word. Example: ".ai lang auto" gives
		/// args ["lang", "auto"].
		/// </summary>
		public static bool HandleCommand(string name, string chatText, string[] parts)
		{
			if (name != "ai" && name != "afk") // .afk works too
			{
				return false;
			}
			List<string> args = ChatCommands.SplitArguments(chatText.Substring(1)).Skip(1).ToList();

			// Bare .ai / .afk toggles the AI on or off
			if (args.Count == 0)
			{
				Toggle();
				return true;
			}

			// .ai --nick <names>: extra names the AI must count as mentions (this session only).
			// Bare .ai --nick clears them.
			string subFlag = args[0].ToLowerInvariant();
			if (subFlag == "--nick" || subFlag == "-n" || subFlag == "nick")
			{
				_sessionNicknames.Clear();
				if (args.Count > 1)
				{
					// The remaining arguments are joined with spaces and then split on commas.
					// Example: ".ai --nick bob, big b" gives ["bob", "big b"]. The flag also turns
					// the AI on.
					_sessionNicknames.AddRange(string.Join(" ", args.Skip(1)).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).Where(n => n.Length > 0));
				}
				Enabled = true;
				Announce();
				return true;
			}

			string sub = args[0].ToLowerInvariant();
			string rest = string.Join(" ", args.Skip(1));
			switch (sub)
			{
				case "on": SetEnabled(true); break;
				case "off": SetEnabled(false); break;
				case "model":
					// Only the first word after the subcommand is used; the same applies to key
					// below.
					if (args.Count > 1) { Model = args[1]; Save(); }
					ClientChat.Info("AI model: " + Model + "  (suggested: " + string.Join(", ", SuggestedModels) + ")");
					break;
				case "key":
					if (args.Count > 1) { ApiKey = args[1]; Save(); ClientChat.Info("AI API key updated."); }
					break;
				case "prompt":
					// The word "default", in any case, resets to the built-in per-language prompt.
					if (args.Count > 1) { SystemPrompt = rest.ToLowerInvariant() == "default" ? "" : rest; Save(); }
					ClientChat.Info("AI system prompt: " + (string.IsNullOrEmpty(SystemPrompt) ? "(built-in, " + GameLanguageName() + ")" : SystemPrompt));
					break;
				case "about":
					if (args.Count > 1) { AboutMe = rest.ToLowerInvariant() == "clear" ? "" : rest; Save(); }
					ClientChat.Info("About you: " + (AboutMe.Length > 0 ? AboutMe : "(nothing, .ai about <text>)"));
					break;
				case "lang":
				case "language":
					if (args.Count > 1) { ReplyLanguage = rest.ToLowerInvariant() == "auto" ? "" : rest; Save(); }
					ClientChat.Info("AI default language: " + TargetLanguage() + (string.IsNullOrEmpty(ReplyLanguage) ? " (game language)" : ""));
					break;
				case "all":
				case "everyone":
					// Each use flips the setting and saves it; the command takes no on or off
					// argument.
					ReplyToEveryone = !ReplyToEveryone;
					Save();
					ClientChat.Info("AI replies to " + (ReplyToEveryone ? "every message it thinks is worth answering" : "mentions only") + ".");
					break;
				case "clear":
				case "forget":
					// Clears the context and the follow-up windows. The cooldown and the pending
					// echo list stay as they are.
					_history.Clear();
					_conversations.Clear();
					ClientChat.Info("AI conversation memory cleared.");
					break;
				case "config":
				case "edit":
					OpenConfigFile();
					break;
				case "reload":
					Load();
					ClientChat.Info("Reloaded " + ConfigPath);
					break;
				case "test":
					// sendToChat is false, so the answer, or a note that the model chose to stay
					// quiet, appears only in the local chat. mayStayQuiet is false, so the model
					// is not offered [skip].
					RequestReply("tester", string.IsNullOrWhiteSpace(rest) ? (Spanish ? "hola " + Main.LocalPlayer.name + ", estas?" : "hi " + Main.LocalPlayer.name + ", are you there?") : rest, false);
					break;
				default:
					ClientChat.Info("Usage: .ai | .afk [--nick a,b,c] | .ai on/off | .ai everyone | .ai about <text> | .ai lang <language|auto> | .ai model <name>");
					ClientChat.Info(".ai key <key> | .ai prompt <text|default> | .ai forget | .ai config | .ai reload | .ai test [message]    Config: " + ConfigPath);
					break;
			}
			return true;
		}

		// --- incoming chat -----------------------------------------------------------------

		public static void OnChatMessage(string rawText, byte author)
		{
			// Runs only as a multiplayer client (netMode 1) and outside the menu.
			if (Main.netMode != 1 || Main.gameMenu || string.IsNullOrWhiteSpace(rawText))
			{
				return;
			}
			try
			{
				string sender;
				string message;
				// Replaces each tag with its inner text. Example: "[c/F05050:Bob]: hi" becomes
				// "Bob: hi".
				string text = _chatTag.Replace(rawText, "$1").Trim();
				// An index below 255 names a real player slot. 255 means the line has no player
				// author, so the sender has to be parsed from the text.
				if (author < 255)
				{
					sender = Main.player[author].name;
					message = text;
				}
				else
				{
					Match m = _anglePattern.Match(text);
					if (!m.Success)
					{
						m = _senderPattern.Match(text);
					}
					if (!m.Success)
					{
						return;
					}
					sender = m.Groups["name"].Value.Trim();
					message = m.Groups["msg"].Value.Trim();
				}
				if (sender.Length == 0 || message.Length == 0)
				{
					return;
				}

				// Our own lines are recognised by player slot or by a case-insensitive name match.
				bool myOwnMessage = author == Main.myPlayer || string.Equals(sender, Main.LocalPlayer.name, StringComparison.OrdinalIgnoreCase);

				// Our own replies come back through the same server chat; recognise the ones the AI sent.
				bool callerSentIt = false;
				if (myOwnMessage)
				{
					lock (_pendingAIMessages)
					{
						// Only the first matching pending entry is removed, so two identical
						// replies sent in a row pair up with two echoes.
						int index = _pendingAIMessages.FindIndex(m => string.Equals(m.Trim(), message.Trim(), StringComparison.Ordinal));
						if (index >= 0)
						{
							callerSentIt = true;
							_pendingAIMessages.RemoveAt(index);
						}
					}
				}

				// Keep a short memory of the conversation so replies can be in context
				AddHistory(new ChatEntry { Time = DateTime.Now, Sender = sender, Text = message, Mine = myOwnMessage, ByAI = callerSentIt });

				// Lines are recorded before this check, so the history already holds context when
				// the AI gets turned on.
				if (!Enabled || myOwnMessage)
				{
					return;
				}
				bool mentioned = MentionsMe(message);
				// Example: with FollowUpSeconds 45, if we replied to Bob at 12:00:00 UTC and Bob
				// writes at 12:00:30, then 30 ≤ 45 and Bob gets an answer without naming us.
				bool followUp = _conversations.TryGetValue(sender, out DateTime lastExchange) && (DateTime.UtcNow - lastExchange).TotalSeconds <= FollowUpSeconds;
				if (!mentioned && !followUp && !ReplyToEveryone)
				{
					return;
				}
				// Example: with a 6 s cooldown and the last request 4 s ago, this message is
				// dropped for good, not delayed.
				if ((DateTime.UtcNow - _lastReply).TotalSeconds < CooldownSeconds || _busy)
				{
					return;
				}
				// When we were not named, the model is allowed to answer [skip] and stay silent.
				RequestReply(sender, message, true, !mentioned);
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
			}
		}

		/// <summary>
		/// Mine marks the player's own lines. ByAI marks those among them that matched a pending
		/// automatic reply.
		/// </summary>
		internal sealed class ChatEntry
		{
			public DateTime Time;
			public string Sender;
			public string Text;
			public bool Mine;
			public bool ByAI;
		}

		/// <summary>
		/// Appends the entry, then removes from the front while the list is over the count limit or
		/// the oldest entry is older than the cutoff. Example: with ContextMessages 40, adding the
		/// 41st line drops the oldest one.
		/// </summary>
		private static void AddHistory(ChatEntry entry)
		{
			lock (_history)
			{
				_history.Add(entry);
				DateTime cutoff = DateTime.Now.AddMinutes(-ContextMinutes);
				while (_history.Count > 0 && (_history.Count > Math.Max(1, ContextMessages) || _history[0].Time < cutoff))
				{
					_history.RemoveAt(0);
				}
			}
		}

		private static bool MentionsMe(string message)
		{
			foreach (string name in AllNames())
			{
				if (Regex.IsMatch(message, @"(?<![\p{L}\p{N}])@?" + Regex.Escape(name) + @"(?![\p{L}\p{N}])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
				{
					return true;
				}
			}
			return false;
		}

		// --- asking the AI (main client) ------------------------------------------------------

		private static string GameLanguageCode()
		{
			// Falls back to "en" if the active culture cannot be read.
			try { return Language.ActiveCulture.CultureInfo.TwoLetterISOLanguageName; }
			catch { return "en"; }
		}

		private static string GameLanguageName()
		{
			try { return new System.Globalization.CultureInfo(GameLanguageCode()).EnglishName; }
			catch { return "English"; }
		}

		/// <summary>
		/// ReplyLanguage is free text sent to the model as given. When it is blank, the game
		/// language's English name is used.
		/// </summary>
		private static string TargetLanguage()
		{
			return string.IsNullOrWhiteSpace(ReplyLanguage) ? GameLanguageName() : ReplyLanguage.Trim();
		}

		/// <summary>
		/// Selects the prompt, the style rules, the transcript labels and the instruction wording.
		/// It only checks the game language, not ReplyLanguage.
		/// </summary>
		private static bool Spanish { get { return GameLanguageCode() == "es"; } }

		/// <summary>
		/// Appended after every system prompt. The line-break rule is always included; the other
		/// rules follow the cleanup switches that Clean also applies.
		/// </summary>
		private static string StyleRules()
		{
			var parts = new List<string>();
			if (Spanish)
			{
				if (Lowercase) parts.Add("escribe todo en minusculas");
				if (RemoveAccents) parts.Add("sin tildes ni signos de apertura (¿ ¡)");
				if (RemoveEmojis) parts.Add("sin emojis ni emoticonos");
				parts.Add("sin saltos de linea");
				return "Estilo: " + string.Join(", ", parts) + ", como escribe la gente en un chat.";
			}
			if (Lowercase) parts.Add("write everything in lowercase");
			if (RemoveAccents) parts.Add("no accents or diacritics");
			if (RemoveEmojis) parts.Add("no emojis or emoticons");
			parts.Add("no line breaks");
			return "Style: " + string.Join(", ", parts) + ", like people type in a game chat.";
		}

		/// <summary>
		/// Lists every other active player slot from 0 to 254, the held item or "-", and the time
		/// as 24-hour decimal with invariant formatting. Example: half past one in the afternoon
		/// reads "13.5h".
		/// </summary>
		private static string GameInfo()
		{
			if (!IncludeGameInfo || Main.gameMenu)
			{
				return Spanish ? "(sin informacion)" : "(no info)";
			}
			Player player = Main.LocalPlayer;
			var others = new List<string>();
			for (int i = 0; i < 255; i++)
			{
				if (Main.player[i].active && i != Main.myPlayer)
				{
					others.Add(Main.player[i].name);
				}
			}
			string held = player.HeldItem != null && !player.HeldItem.IsAir ? player.HeldItem.Name : "-";
			string time = Utils.GetDayTimeAs24FloatStartingFromMidnight().ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
			if (Spanish)
			{
				return "estas en el mundo \"" + Main.worldName + "\" (" + (Main.hardMode ? "hardmode" : "prehardmode") + ", hora del juego " + time + "h)."
					+ " Jugadores conectados: " + (others.Count > 0 ? string.Join(", ", others) : "nadie mas")
					+ ". Tu personaje: " + player.statLife + "/" + player.statLifeMax2 + " de vida" + (player.dead ? ", muerto" : "") + ", con " + held + " en la mano.";
			}
			return "you are in the world \"" + Main.worldName + "\" (" + (Main.hardMode ? "hardmode" : "pre-hardmode") + ", in-game time " + time + "h)."
				+ " Players online: " + (others.Count > 0 ? string.Join(", ", others) : "nobody else")
				+ ". Your character: " + player.statLife + "/" + player.statLifeMax2 + " HP" + (player.dead ? ", dead" : "") + ", holding " + held + ".";
		}

		/// <summary>
		/// Skip(1) drops the player's own name, which AllNames yields first, leaving only the
		/// nicknames. The "{about}" placeholder is removed entirely when AboutMe is empty.
		/// </summary>
		private static string BuildSystemPrompt(string myName)
		{
			string nicks = string.Join(", ", AllNames().Skip(1).Distinct(StringComparer.OrdinalIgnoreCase));
			string template = string.IsNullOrWhiteSpace(SystemPrompt) ? (Spanish ? PromptSpanish : PromptEnglish) : SystemPrompt;
			return template
				.Replace("{name}", myName)
				.Replace("{nicks}", nicks.Length > 0 ? nicks : (Spanish ? "ninguno" : "none"))
				.Replace("{about}", AboutMe.Length > 0 ? (Spanish ? "Sobre ti: " : "About you: ") + AboutMe : "")
				.Replace("{game}", GameInfo())
				.Replace("{language}", TargetLanguage())
				+ "\n" + StyleRules();
		}

		/// <summary>
		/// Copies the list under the lock, then formats each line as "[HH:mm] who: text" outside
		/// it. Our own lines are labelled, with automatic replies marked separately.
		/// </summary>
		private static string BuildTranscript(string myName)
		{
			List<ChatEntry> entries;
			lock (_history)
			{
				entries = _history.ToList();
			}
			if (entries.Count == 0)
			{
				return "";
			}
			var sb = new StringBuilder();
			foreach (ChatEntry entry in entries)
			{
				string who = entry.Mine ? myName + (entry.ByAI ? (Spanish ? " (tu, respuesta automatica)" : " (you, automatic reply)") : (Spanish ? " (tu)" : " (you)")) : entry.Sender;
				sb.Append('[').Append(entry.Time.ToString("HH:mm")).Append("] ").Append(who).Append(": ").AppendLine(entry.Text);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Entry point for an agent that answers for another session. The agent keeps its own
		/// memory instead of using the main client's.
		/// </summary>
		public static void OnSessionChat(
			Agent agent, string myName, bool authorIsMe, string authorName, string rawText,
			ICollection<string> ownNames, string gameInfo, Func<bool> stillOn, Action<string> say)
		{
			// Works like OnChatMessage, but all state lives in the given Agent, and the caller
			// supplies the name, our other names, the game-info text, a still-on check and a send
			// callback. Nicknames are not used here.
			if (agent == null || string.IsNullOrWhiteSpace(rawText) || string.IsNullOrWhiteSpace(myName))
			{
				return;
			}
			try
			{
				string sender;
				string message;
				string text = _chatTag.Replace(rawText, "$1").Trim();

				// A supplied author name is used as given; only when it is missing is the sender
				// parsed from the text.
				if (!string.IsNullOrEmpty(authorName))
				{
					sender = authorName;
					message = text;
				}
				else
				{
					Match m = _anglePattern.Match(text);
					if (!m.Success)
					{
						m = _senderPattern.Match(text);
					}
					if (!m.Success)
					{
						return;
					}
					sender = m.Groups["name"].Value.Trim();
					message = m.Groups["msg"].Value.Trim();
				}
				if (sender.Length == 0 || message.Length == 0)
				{
					return;
				}

				bool myOwnMessage = authorIsMe || string.Equals(sender, myName, StringComparison.OrdinalIgnoreCase);

				// Our own lines come back through the same server chat: an agent must not answer
				// its own (or another of our own names') replies.
				bool callerSentIt = false;
				if (myOwnMessage)
				{
					lock (agent.Pending)
					{
						int index = agent.Pending.FindIndex(m => string.Equals(m.Trim(), message.Trim(), StringComparison.Ordinal));
						if (index >= 0)
						{
							callerSentIt = true;
							agent.Pending.RemoveAt(index);
						}
					}
				}

				// Uses the same count and age trimming as AddHistory, but on the agent's own list.
				lock (agent.History)
				{
					agent.History.Add(new ChatEntry { Time = DateTime.Now, Sender = sender, Text = message, Mine = myOwnMessage, ByAI = callerSentIt });
					DateTime cutoff = DateTime.Now.AddMinutes(-ContextMinutes);
					while (agent.History.Count > 0 && (agent.History.Count > Math.Max(1, ContextMessages) || agent.History[0].Time < cutoff))
					{
						agent.History.RemoveAt(0);
					}
				}

				// Lines from any of our other names are recorded but never answered, so agents for
				// the same player do not reply to each other.
				if (myOwnMessage || (ownNames != null && ownNames.Any(n => string.Equals(n, sender, StringComparison.OrdinalIgnoreCase))))
				{
					return;
				}
				// Only the session's own name counts as a mention here.
				bool mentioned = Regex.IsMatch(message, @"(?<![\p{L}\p{N}])@?" + Regex.Escape(myName) + @"(?![\p{L}\p{N}])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				bool followUp;
				lock (agent.Conversations)
				{
					followUp = agent.Conversations.TryGetValue(sender, out DateTime lastExchange)
						&& (DateTime.UtcNow - lastExchange).TotalSeconds <= FollowUpSeconds;
				}
				if (!mentioned && !followUp && !ReplyToEveryone)
				{
					return;
				}
				// Each agent has its own LastReply and Busy but shares the global CooldownSeconds.
				if ((DateTime.UtcNow - agent.LastReply).TotalSeconds < CooldownSeconds || agent.Busy)
				{
					return;
				}
				AgentReply(agent, myName, sender, message, !mentioned, gameInfo, stillOn, say);
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
			}
		}

		/// <summary>
		/// Builds the same prompt as BuildSystemPrompt, but with no nicknames, no about text, and
		/// the caller's game info. It does no picture handling.
		/// </summary>
		private static void AgentReply(
			Agent agent, string myName, string sender, string message, bool mayStayQuiet,
			string gameInfo, Func<bool> stillOn, Action<string> say)
		{
			// Set before the task starts so a second message cannot start another request; the
			// finally block clears it.
			agent.Busy = true;
			agent.LastReply = DateTime.UtcNow;
			string template = string.IsNullOrWhiteSpace(SystemPrompt) ? (Spanish ? PromptSpanish : PromptEnglish) : SystemPrompt;
			string system = template
				.Replace("{name}", myName)
				.Replace("{nicks}", Spanish ? "ninguno" : "none")
				.Replace("{about}", "")
				.Replace("{game}", string.IsNullOrEmpty(gameInfo) ? (Spanish ? "(sin informacion)" : "(no info)") : gameInfo)
				.Replace("{language}", TargetLanguage())
				+ "\n" + StyleRules();
			string transcript;
			lock (agent.History)
			{
				var sb = new StringBuilder();
				foreach (ChatEntry entry in agent.History)
				{
					string who = entry.Mine ? myName + (entry.ByAI ? (Spanish ? " (tu, respuesta automatica)" : " (you, automatic reply)") : (Spanish ? " (tu)" : " (you)")) : entry.Sender;
					sb.Append('[').Append(entry.Time.ToString("HH:mm")).Append("] ").Append(who).Append(": ").AppendLine(entry.Text);
				}
				transcript = sb.ToString();
			}
			string instruction = Spanish
				? (transcript.Length > 0 ? "Conversacion reciente del chat (de mas antigua a mas nueva):\n" + transcript + "\n" : "")
				  + "Mensaje nuevo de " + sender + ": " + message + "\n"
				  + "Escribe solo tu respuesta como " + myName + ", sin tu nombre delante." + (mayStayQuiet ? " Si el mensaje no va dirigido a ti o no hace falta que respondas, escribe exactamente [skip]." : "")
				: (transcript.Length > 0 ? "Recent chat conversation (oldest first):\n" + transcript + "\n" : "")
				  + "New message from " + sender + ": " + message + "\n"
				  + "Write only your reply as " + myName + ", without your name in front." + (mayStayQuiet ? " If the message is not meant for you or does not need an answer, write exactly [skip]." : "");
			Task.Run(() =>
			{
				try
				{
					DateTime thinkingSince = DateTime.UtcNow;
					string reply = CallApi(system, instruction);
					// The whole reply is dropped if "[skip]" appears anywhere in it, even
					// alongside other text.
					if (reply.IndexOf("[skip]", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						return;
					}
					reply = Clean(reply, myName);
					if (string.IsNullOrWhiteSpace(reply))
					{
						return;
					}
					// Example: with a 2 s delay and a 1.5 s API call, it sleeps 500 ms. If the
					// call took 3 s, wait is negative and it sends at once.
					int wait = (int)(ReplyDelaySeconds * 1000f - (float)(DateTime.UtcNow - thinkingSince).TotalMilliseconds);
					if (wait > 0)
					{
						Thread.Sleep(wait);
					}
					// The player may have run .ai off while this was thinking
					if (stillOn != null && !stillOn())
					{
						return;
					}
					string outbound = ReplyPrefix + reply;
					// The line is stored before say runs, so its echo can be matched even if it
					// arrives at once.
					lock (agent.Pending)
					{
						agent.Pending.Add(outbound);
						if (agent.Pending.Count > 20)
						{
							agent.Pending.RemoveAt(0);
						}
					}
					lock (agent.Conversations)
					{
						agent.Conversations[sender] = DateTime.UtcNow;
					}
					// Called on the background task's thread, not on the game's main thread.
					say(outbound);
				}
				catch (Exception ex)
				{
					ClientLog.LogException(ex);
				}
				finally
				{
					agent.Busy = false;
				}
			});
		}

		/// <summary>
		/// _busy and _lastReply are set before any work, so the cooldown is counted from when the
		/// request starts.
		/// </summary>
		private static void RequestReply(string sender, string message, bool sendToChat, bool mayStayQuiet = false)
		{
			_busy = true;
			_lastReply = DateTime.UtcNow;
			string myName = Main.LocalPlayer.name;
			string system = BuildSystemPrompt(myName);
			string transcript = BuildTranscript(myName);

			// The pictures people share get looked at too, not just listed by URL.
			var pictures = AskVision.LinksIn(PictureCodes.Expand(message));
			// When links are found, the expanded text replaces the message and each link's URL
			// becomes a numbered label. Example: two links become "[Image 1]" and "[Image 2]".
			if (pictures.Count > 0)
			{
				message = PictureCodes.Expand(message);
				for (int i = 0; i < pictures.Count; i++)
				{
					message = message.Replace(pictures[i].Url, "[Image " + (i + 1) + "]");
				}
			}
			string instruction = Spanish
				? (transcript.Length > 0 ? "Conversacion reciente del chat (de mas antigua a mas nueva):\n" + transcript + "\n" : "")
				  + "Mensaje nuevo de " + sender + ": " + message + "\n"
				  + "Escribe solo tu respuesta como " + myName + ", sin tu nombre delante." + (mayStayQuiet ? " Si el mensaje no va dirigido a ti o no hace falta que respondas, escribe exactamente [skip]." : "")
				: (transcript.Length > 0 ? "Recent chat conversation (oldest first):\n" + transcript + "\n" : "")
				  + "New message from " + sender + ": " + message + "\n"
				  + "Write only your reply as " + myName + ", without your name in front." + (mayStayQuiet ? " If the message is not meant for you or does not need an answer, write exactly [skip]." : "");
			Task.Run(() =>
			{
				try
				{
					DateTime thinkingSince = DateTime.UtcNow;
					// The picture description is added to the instruction. If it fails, the
					// exception is swallowed and the reply goes ahead without it.
					if (pictures.Count > 0)
					{
						try
						{
							string pictureDescription = AskVision.Describe(pictures, message);
							if (!string.IsNullOrWhiteSpace(pictureDescription))
							{
								instruction += (Spanish ? "\nLo que muestran las imagenes del mensaje:\n" : "\nWhat the pictures in the message show:\n") + pictureDescription;
							}
						}
						catch (Exception) { /* the reply still goes out without it */ }
					}
					string reply = CallApi(system, instruction);
					if (reply.IndexOf("[skip]", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						// In test mode the user still sees that the model declined to answer.
						if (!sendToChat)
						{
							Main.QueueMainThreadAction(() => ClientChat.Info("[AI] (would stay quiet)"));
						}
						return;
					}
					reply = Clean(reply, myName);
					if (string.IsNullOrWhiteSpace(reply))
					{
						return;
					}
					// Test replies skip the human-like wait.
					if (sendToChat)
					{
						int wait = (int)(ReplyDelaySeconds * 1000f - (float)(DateTime.UtcNow - thinkingSince).TotalMilliseconds);
						if (wait > 0)
						{
							Thread.Sleep(wait);
						}
					}
					string outbound = ReplyPrefix + reply;
					// Sending runs on the main thread. It first rechecks the connection, the menu
					// state and Enabled, because any of them may have changed during the call and
					// the wait.
					Main.QueueMainThreadAction(() =>
					{
						if (sendToChat && Main.netMode == 1 && !Main.gameMenu && Enabled)
						{
							// Remember it first so we can recognise our own message bouncing back from the server
							lock (_pendingAIMessages)
							{
								_pendingAIMessages.Add(outbound);
								if (_pendingAIMessages.Count > 20)
								{
									_pendingAIMessages.RemoveAt(0);
								}
							}
							// Opens or extends this sender's follow-up window.
							_conversations[sender] = DateTime.UtcNow;
							ChatHelper.SendChatMessageFromClient(new ChatMessage(outbound));
						}
						else if (!sendToChat)
						{
							ClientChat.Info("[AI] " + outbound);
						}
					});
				}
				catch (Exception ex)
				{
					// For HTTP errors, the server's response body is appended, and the message is
					// cut to 300 characters before it is shown.
					string error = ex.Message;
					var web = ex as WebException;
					if (web != null && web.Response != null)
					{
						using (StreamReader sr = new StreamReader(web.Response.GetResponseStream()))
						{
							error += " " + sr.ReadToEnd();
						}
					}
					Main.QueueMainThreadAction(() => ClientChat.Error("[AI] Request failed: " + (error.Length > 300 ? error.Substring(0, 300) : error)));
				}
				finally
				{
					// Cleared on every path, including skips and failures, so later messages can
					// trigger requests again.
					_busy = false;
				}
			});
		}

		/// <summary>
		/// Runs synchronously on the calling background task. Returns the first choice's message
		/// content, or "" when that path is missing from the response.
		/// </summary>
		private static string CallApi(string system, string instruction)
		{
			// Adds TLS 1.2 to the protocols already enabled without removing any.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
			JArray messages = new JArray
			{
				new JObject { ["role"] = "system", ["content"] = system },
				new JObject { ["role"] = "user", ["content"] = instruction },
			};
			JObject body = new JObject
			{
				["model"] = Model,
				["messages"] = messages,
				["temperature"] = Temperature,
				// Roomy on purpose: reasoning models (gpt-oss) spend these tokens thinking before they answer.
				["max_completion_tokens"] = 600,
			};
			// The model string is checked by substring, so any name containing these words gets
			// the matching extra field.
			if (Model.Contains("gpt-oss"))
			{
				// 'low' stops these models dumping minutes of chain of thought for a two-line chat reply
				body["reasoning_effort"] = "low";
			}
			else if (Model.Contains("qwen"))
			{
				body["reasoning_format"] = "hidden";
			}
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Endpoint);
			request.Method = "POST";
			request.ContentType = "application/json";
			request.Headers[HttpRequestHeader.Authorization] = "Bearer " + ApiKey;
			// The request gives up after 30 seconds; the exception reaches the caller's catch
			// block.
			request.Timeout = 30000;
			byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(bytes, 0, bytes.Length);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				JObject json = JObject.Parse(sr.ReadToEnd());
				return (string)json["choices"]?[0]?["message"]?["content"] ?? "";
			}
		}

		/// <summary>
		/// Steps run in this order: collapse whitespace and strip quotes, remove a leading own
		/// name, drop emoji, drop accents and opening marks, lowercase, then truncate. Each step
		/// after the name removal can be switched off.
		/// </summary>
		private static string Clean(string reply, string myName)
		{
			reply = Regex.Replace(reply ?? "", @"\s+", " ").Trim().Trim('"');
			// The model sometimes repeats its own name ("Name: hola")
			foreach (string prefix in new[] { myName + ":", myName + " (" })
			{
				// Example: for "Ana: hola" the text after the colon, "hola", is kept. "Ana (you):
				// hi" also matches through the " (" prefix.
				if (reply.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					int colon = reply.IndexOf(':');
					// The colon must fall within the prefix plus 30 characters, so a colon much
					// later in the sentence is left alone.
					if (colon >= 0 && colon < prefix.Length + 30)
					{
						reply = reply.Substring(colon + 1).Trim();
					}
				}
			}
			if (RemoveEmojis)
			{
				StringBuilder cleaned = new StringBuilder(reply.Length);
				for (int i = 0; i < reply.Length; i++)
				{
					char c = reply[i];
					System.Globalization.UnicodeCategory category = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c);
					// Any surrogate is dropped, which removes every character outside the Basic
					// Multilingual Plane along with emoji.
					bool symbol = char.IsSurrogate(c)
						|| category == System.Globalization.UnicodeCategory.OtherSymbol
						|| c == '\uFE0F' || c == '\u200D'; // variation selectors and zero-width joiners from emoji sequences
					if (!symbol)
					{
						cleaned.Append(c);
					}
				}
				reply = Regex.Replace(cleaned.ToString(), @"\s+", " ").Trim();
			}
			if (RemoveAccents)
			{
				StringBuilder cleaned = new StringBuilder(reply.Length);
				foreach (char c in reply)
				{
					// Spanish ñ is a letter, not an accented n
					if (c == 'ñ' || c == 'Ñ')
					{
						cleaned.Append(c);
						continue;
					}
					// Drop the opening ¿ ¡
					if (c == '¿' || c == '¡')
					{
						continue;
					}
					// FormD splits a letter from its accent. Example: 'é' becomes 'e' plus a
					// combining mark, and the mark is then dropped.
					string decomposed = c.ToString().Normalize(NormalizationForm.FormD);
					foreach (char part in decomposed)
					{
						if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(part) != System.Globalization.UnicodeCategory.NonSpacingMark)
						{
							cleaned.Append(part);
						}
					}
				}
				// Recomposes whatever combined characters are left after the marks are gone.
				reply = cleaned.ToString().Normalize(NormalizationForm.FormC).Trim();
			}
			if (Lowercase)
			{
				reply = reply.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			}
			// Example: with MaxReplyLength 20, a 30-character reply keeps its first 20 characters,
			// loses trailing spaces, and gets "..." added.
			if (reply.Length > MaxReplyLength)
			{
				reply = reply.Substring(0, MaxReplyLength).TrimEnd() + "...";
			}
			return reply;
		}

		/// <summary>
		/// Holds per-session state for OnSessionChat and AgentReply. Busy is volatile because the
		/// chat thread sets it and the background task clears it.
		/// </summary>
		public sealed class Agent
		{
			internal volatile bool Busy;
			internal readonly List<ChatEntry> History = new List<ChatEntry>();
			internal readonly Dictionary<string, DateTime> Conversations = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
			internal readonly List<string> Pending = new List<string>();
			/// <summary>
			/// UTC time the last request started; it is compared with CooldownSeconds.
			/// </summary>
			internal DateTime LastReply = DateTime.MinValue;
		}
	}
}
