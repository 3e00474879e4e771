/*
 * Runs a chat-driven coding agent inside the game client. A user message reaches Send through the
 * UI, Command or TryChatMode, and Send either handles it as a slash command or hands it to Start.
 * Start launches a background thread (Work) that calls AI models in a loop, runs the tools they
 * ask for and records each step. All shared static state (the visible transcript, the model-facing
 * history, the queue of waiting messages, Busy and the generation counter) is changed under _lock.
 * Every run carries its generation number, so a run that was stopped, deleted or replaced drops
 * its late results instead of writing them. Conversations are saved as JSON files and can be
 * resumed, deleted or rewound, and rewinding also restores the file contents that Checkpoint
 * captured before a turn changed them.
 */
using System.Text.RegularExpressions;


using System.Collections.Generic;

using System.Diagnostics;

using System.IO;

using System;

using System.Threading;

using System.Linq;

using IxbeLia.Core;

using IxbeLia.Hub;

using IxbeLia.Languages;

using IxbeLia.Plugins;

using Microsoft.Xna.Framework;

using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

using Terraria;

namespace IxbeLia.Assistant.PluginMaker;

public static partial class PluginAgent
{
	/// <summary>
	/// Kinds of transcript entry. Only User entries count as turns: Messages, _turn, Rewind and
	/// /retry all look for them, and the router's recent context takes only User and Assistant
	/// entries.
	/// </summary>
	public enum EntryKind
	{
		User,
		Assistant,
		Step,
		Note,
		Error,
		Summary,
		At
	}

	/// <summary>
	/// One line of the visible transcript. Detail carries an extra note such as a picture count or
	/// a tool detail, and Failed and Plugin are filled for tool steps.
	/// </summary>
	public sealed class Entry
	{
		public EntryKind Kind;

		public string Text;

		public string Detail;

		public bool Failed;

		public string Plugin;

		public DateTime Time = DateTime.Now;
	}

	/// <summary>
	/// Saved form of a conversation, written by Newtonsoft.Json to ChatsFolder/&lt;Id&gt;.json.
	/// Entries and History are refreshed from live state only by Save. History is the model-facing
	/// message list stored as a JSON array string, with pictures already flattened to text notes.
	/// </summary>
	public sealed class Conversation
	{
		public string Id;

		/// <summary>
		/// Derived from Entries, so JsonIgnore keeps it out of the saved file.
		/// </summary>
		[JsonIgnore]
		public int Messages
		{
			get
			{
				return Entries.Count((Entry e) => e.Kind == EntryKind.User);
			}
		}

		public string Title = "";

		public string Goal = "";

		public DateTime Created = DateTime.Now;

		public DateTime Updated = DateTime.Now;

		public List<Entry> Entries = new List<Entry>();

		public string History = "[]";

		/// <summary>
		/// File contents captured before a turn first changed each file; Rewind restores from
		/// these.
		/// </summary>
		public List<FileCheckpoint> Checkpoints = new List<FileCheckpoint>();
	}

	/// <summary>
	/// Turn is the _turn value at capture time. A null Content means the file did not exist yet, so
	/// rewinding past that turn deletes the file.
	/// </summary>
	public sealed class FileCheckpoint
	{
		public int Turn;

		public string Path;

		public string Content;
	}

	/// <summary>
	/// A user message as it travels from Send to Start, going through _queue when a run is already
	/// in progress.
	/// </summary>
	private sealed class Message
	{
		public string Text;

		public bool ToChat;

		public List<AskImage> Images;
	}

	/// <summary>
	/// A row of the help table printed by /help. The switch in Slash does the dispatching, so a row
	/// added here alone adds no behavior.
	/// </summary>
	public sealed class SlashCommand
	{
		public string Name;

		public string Args;

		public string Help;
	}

	/// <summary>
	/// Picture limit per message; Send keeps at most five pictures.
	/// </summary>
	public const int MaxPictures = 5;

	/// <summary>
	/// Soft-stop flag set by Stop and cleared by Start. It is checked between steps and passed as
	/// the cancel callback to AiCall and the tools.
	/// </summary>
	private static volatile bool _stop;

	/// <summary>
	/// Run counter. Start increments it for each run, and HardStop and Delete increment it to
	/// orphan the running thread. Any write tagged with an older number is dropped through Alive.
	/// </summary>
	private static int _generation;

	/// <summary>
	/// User-visible entries, kept at 800 or fewer by AddLocked.
	/// </summary>
	private static readonly List<Entry> _transcript = new List<Entry>();

	/// <summary>
	/// Model-facing messages (user, assistant with tool_calls, tool results), shrunk by Compact
	/// before each request.
	/// </summary>
	private static readonly List<JObject> _history = new List<JObject>();

	/// <summary>
	/// Messages that arrived while Busy. Finish starts the next one when a run ends, and Stop and
	/// HardStop empty the queue.
	/// </summary>
	private static readonly Queue<Message> _queue = new Queue<Message>();

	private static readonly object _lock = new object();

	/// <summary>
	/// Updated through Interlocked in AddTokens and reset to zero by Start for each run.
	/// </summary>
	private static int _tokens;

	/// <summary>
	/// Set by ModelChanged. Work's AssistantException handler checks it and restarts from the first
	/// model of the rebuilt chain instead of counting a model failure.
	/// </summary>
	private static volatile bool _switchModel;

	/// <summary>
	/// One-shot timer that turns a soft stop into a hard stop if the run is still going after four
	/// seconds.
	/// </summary>
	private static Timer _stopTimer;

	/// <summary>
	/// Number of user entries at the start of the current run, so the first message is turn 1.
	/// Checkpoint tags captures with it, Rewind lowers it, and Route retitles the conversation only
	/// while it is 1 or less.
	/// </summary>
	private static int _turn;

	/// <summary>
	/// Incremented on each change to the transcript or run state, so a reader can detect changes by
	/// comparing it with the value it saw before.
	/// </summary>
	public static int Version { get; private set; }

	public static bool Busy { get; private set; }

	/// <summary>
	/// True only while a run is in progress and a soft stop has been asked for.
	/// </summary>
	public static bool Stopping
	{
		get
		{
			if (Busy)
			{
				return _stop;
			}
			return false;
		}
	}

	public static DateTime StartedAt { get; private set; }

	/// <summary>
	/// Number of tool calls run in the current run.
	/// </summary>
	public static int StepCount { get; private set; }

	/// <summary>
	/// Plugin named by the most recent tool step. Work gives it to the state prompt and Route gives
	/// it to the router when the router names no plugin.
	/// </summary>
	public static string LastPlugin { get; private set; }

	public static string ModelLabel { get; private set; } = "";


	public static string TaskTitle { get; private set; } = "";


	/// <summary>
	/// Text of the earliest user message removed by the last rewind; only Rewind sets it.
	/// </summary>
	public static string Rewound;

	/// <summary>
	/// Case-insensitive pattern for key-like tokens: one of several fixed prefixes followed by a
	/// long run (16 or 20 characters or more) of letters and digits, most also allowing dashes and
	/// underscores.
	/// </summary>
	private static readonly Regex _keys = new Regex("(?:nvapi-[A-Za-z0-9_\\-]{20,}|gsk_[A-Za-z0-9]{20,}|mstrl_[A-Za-z0-9_\\-]{16,}|sk-[A-Za-z0-9_\\-]{20,})", RegexOptions.IgnoreCase);

	/// <summary>
	/// Fragments of tool-call markup. A reply that has no structured tool_calls but contains any of
	/// them is treated as garbled by Broken.
	/// </summary>
	private static readonly string[] _brokenMarks = new string[11] { "<invoke", "</invoke>", "<tool_call", "</tool_call>", "</query>", "<parameter name", "minimax:tool_call", "]<]", "[>[", "<|tool", "<function=" };

	public static int Tokens => _tokens;

	/// <summary>
	/// Negative counts are clamped to zero, so the total never goes down within a run.
	/// </summary>
	internal static void AddTokens(int count)
	{
		Interlocked.Add(ref _tokens, Math.Max(0, count));
	}

	public static Conversation Current
	{
		get
		{
			return _conversation;
		}
	}

	/// <summary>
	/// Created when the type initializes, and replaced by New, Resume and Delete.
	/// </summary>
	private static Conversation _conversation = NewConversation();

	public static string Goal
	{
		get
		{
			return _conversation.Goal ?? "";
		}
	}

	public static bool HasAnyKey
	{
		get
		{
			return AiProvider.All.Any((AiProvider p) => p.HasKey);
		}
	}

	/// <summary>
	/// Returns a copy taken under the lock, so callers can enumerate it while the worker thread
	/// keeps appending.
	/// </summary>
	public static List<Entry> Transcript
	{
		get
		{
			lock (_lock)
			{
				return _transcript.ToList();
			}
		}
	}

	private static Conversation NewConversation()
	{
		Conversation conversation = new Conversation();
		DateTime dateTime = DateTime.Now;
		// The Id is the local time to the second plus four hex digits from a new Guid. The suffix
		// separates conversations created in the same second, and the Id is also the saved file's
		// name.
		conversation.Id = dateTime.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 4);
		return conversation;
	}

	/// <summary>
	/// Entry point for every user message. It filters the input, hides keys, then either queues the
	/// message behind a running job or starts a new run.
	/// </summary>
	public static void Send(string text, bool toChat, List<AskImage> images = null)
	{
		text = (text ?? "").Trim();
		PluginAiSettings.EnsureLoaded();
		// Slash returns true for every line it gets, including unknown commands, so any text
		// starting with "/" is handled as a command and never reaches the model.
		if (text.StartsWith("/") && Slash(text, toChat))
		{
			return;
		}
		// Drops null pictures and pictures with neither Data nor Url, then keeps only the first
		// five.
		images = (images ?? new List<AskImage>()).Where((AskImage i) => i != null && (i.Data != null || i.Url != null)).Take(5).ToList();
		if (text.Length == 0 && images.Count == 0)
		{
			return;
		}
		// A message made of pictures alone still needs text for the model, so it gets a default
		// prompt.
		if (text.Length == 0)
		{
			text = "Look at this picture.";
		}
		bool hidden;
		// Keys are replaced before the text is stored in the transcript, the history or a saved
		// file.
		text = HideKeys(text, out hidden);
		if (hidden)
		{
			Note("Your message had an API key in it: it was hidden before sending (keys go in AI Assistant > Connection).", toChat);
		}
		Message message = new Message
		{
			Text = text,
			ToChat = toChat,
			Images = images
		};
		// Busy is tested and set inside one lock, so two concurrent Send calls cannot both start a
		// run; the later one is queued with a note instead.
		lock (_lock)
		{
			if (Busy)
			{
				_queue.Enqueue(message);
				AddLocked(new Entry
				{
					Kind = EntryKind.Note,
					Text = "Queued: it reads this when it finishes what it's doing."
				});
				return;
			}
			Busy = true;
		}
		Start(message);
	}

	/// <summary>
	/// Replaces each key-like match with a marker and reports through hidden whether anything was
	/// replaced.
	/// </summary>
	private static string HideKeys(string text, out bool hidden)
	{
		bool found = false;
		string result = _keys.Replace(text, (Match m) =>
		{
			found = true;
			return "(key hidden)";
		});
		hidden = found;
		return result;
	}

	/// <summary>
	/// Two-stage stop. The first call sets _stop, empties the queue and aborts the current model
	/// call, so the run ends at its next check. A second call, or the timer four seconds later,
	/// stops the run at once through HardStop.
	/// </summary>
	public static void Stop()
	{
		if (!Busy)
		{
			return;
		}
		if (_stop)
		{
			HardStop();
			return;
		}
		_stop = true;
		lock (_lock)
		{
			_queue.Clear();
		}
		AiCall.AbortCurrent();
		Add(new Entry
		{
			Kind = EntryKind.Note,
			Text = "Stopping after this step... (Stop again to stop right now)"
		});
		// The generation is captured so the timer acts only on this same run. If the run finishes
		// or a new one starts before four seconds pass, the callback does nothing.
		int generation = _generation;
		_stopTimer?.Dispose();
		// Due time 4000 ms with period -1 makes the timer fire once.
		_stopTimer = new Timer(delegate
		{
			if (Busy && _stop && _generation == generation)
			{
				HardStop();
			}
		}, null, 4000, -1);
	}

	/// <summary>
	/// Has an effect only during a run that is not stopping. The abort makes the pending call fail,
	/// and the handler in Work sees _switchModel and restarts with the new chain.
	/// </summary>
	public static void ModelChanged()
	{
		if (Busy && !_stop)
		{
			_switchModel = true;
			AiCall.AbortCurrent();
		}
	}

	/// <summary>
	/// Orphans the running thread by bumping the generation, so its Finish returns early and its
	/// later entries are dropped. For that reason HardStop clears Busy itself, pads unanswered tool
	/// calls with CloseToolCalls so the history stays well formed, and saves the conversation.
	/// </summary>
	private static void HardStop()
	{
		lock (_lock)
		{
			_generation++;
			_queue.Clear();
			Busy = false;
			CloseToolCalls();
			AddLocked(new Entry
			{
				Kind = EntryKind.Note,
				Text = "Stopped."
			});
		}
		AiCall.AbortCurrent();
		Main.QueueMainThreadAction(AskStatus.Stop);
		Save();
	}

	/// <summary>
	/// Prepares one run: takes a new generation, resets the per-run counters and flags, records the
	/// user entry, echoes the message to chat if asked, then starts the background thread. Busy is
	/// already true here, set by Send or kept true by Finish.
	/// </summary>
	private static void Start(Message message)
	{
		int generation;
		lock (_lock)
		{
			generation = ++_generation;
		}
		string text = message.Text;
		bool toChat = message.ToChat;
		_stop = false;
		_switchModel = false;
		StartedAt = DateTime.Now;
		StepCount = 0;
		_tokens = 0;
		// The first message names the conversation (cut to 60 characters); the router may replace
		// the name on the first turn.
		if (string.IsNullOrEmpty(_conversation.Title))
		{
			_conversation.Title = Flat(text, 60);
		}
		Add(new Entry
		{
			Kind = EntryKind.User,
			Text = text,
			Detail = ((message.Images.Count > 0) ? ("+" + message.Images.Count + ((message.Images.Count == 1) ? " picture" : " pictures")) : null)
		});
		// Computed after the user entry is added, so the first message of a conversation is turn
		// 1.
		lock (_lock)
		{
			_turn = _transcript.Count((Entry e) => e.Kind == EntryKind.User);
		}
		if (toChat)
		{
			Main.QueueMainThreadAction(delegate
			{
				if (PluginAiSettings.EchoToChat)
				{
					Color mutedColor = AskAssistant.MutedColor;
					// Square brackets are swapped for parentheses because the game's chat reads
					// bracketed text as tags.
					Main.NewText(L10n.T(ClientChat.Tint("You: ", new Color(150, 220, 255)) + text.Replace("[", "(").Replace("]", ")") + ((message.Images.Count > 0) ? ("  (+" + message.Images.Count + " pictures)") : "")), mutedColor.R, mutedColor.G, mutedColor.B);
				}
				AskStatus.Start();
			});
		}
		// Finish runs in finally, so a run that returns early or throws still releases Busy or
		// starts the next queued message.
		new Thread(delegate ()
		{
			try
			{
				Work(generation, text, toChat, message.Images);
			}
			catch (Exception ex)
			{
				// Exceptions from an orphaned run are swallowed without a log entry or error
				// message.
				if (Alive(generation))
				{
					ClientLog.LogException(ex);
					Fail(generation, "Something went wrong: " + ex.Message, toChat);
				}
			}
			finally
			{
				Finish(generation, toChat);
			}
		})
		{
			IsBackground = true,
			Name = "Plugin Maker"
		}.Start();
	}

	/// <summary>
	/// Ends a run, but only if it is still the current generation. If messages are waiting and no
	/// stop was asked, the next one is taken and Busy stays true across both runs; otherwise Busy
	/// is cleared. The conversation is saved either way before the next Start.
	/// </summary>
	private static void Finish(int generation, bool toChat)
	{
		Message message = null;
		lock (_lock)
		{
			if (generation != _generation)
			{
				return;
			}
			CloseToolCalls();
			if (_queue.Count > 0 && !_stop)
			{
				message = _queue.Dequeue();
			}
			else
			{
				Busy = false;
				Version++;
			}
		}
		if (toChat)
		{
			Main.QueueMainThreadAction(AskStatus.Stop);
		}
		Save();
		if (message != null)
		{
			Start(message);
		}
	}

	private static bool Alive(int generation)
	{
		return generation == _generation;
	}

	private static void Add(Entry entry)
	{
		lock (_lock)
		{
			AddLocked(entry);
		}
	}

	/// <summary>
	/// Caller must hold _lock. Once the transcript passes 800 entries the oldest 100 are removed,
	/// so it goes from 801 to 701 entries.
	/// </summary>
	private static void AddLocked(Entry entry)
	{
		_transcript.Add(entry);
		if (_transcript.Count > 800)
		{
			_transcript.RemoveRange(0, 100);
		}
		Version++;
	}

	/// <summary>
	/// Adds the entry only if the run is still current, checked under the same lock as the add.
	/// </summary>
	private static void Add(int generation, Entry entry)
	{
		lock (_lock)
		{
			if (generation == _generation)
			{
				AddLocked(entry);
			}
		}
	}

	/// <summary>
	/// Adds a note with no generation check, then also prints it to chat when the message came from
	/// chat.
	/// </summary>
	private static void Note(string text, bool toChat)
	{
		Add(new Entry
		{
			Kind = EntryKind.Note,
			Text = text
		});
		if (toChat)
		{
			Main.QueueMainThreadAction(delegate
			{
				ClientChat.Info("Plugin Maker: " + text);
			});
		}
	}

	/// <summary>
	/// Records an error for a live run and, for chat messages, prints it in red-style error chat. A
	/// stale generation adds nothing.
	/// </summary>
	private static void Fail(int generation, string text, bool toChat)
	{
		if (!Alive(generation))
		{
			return;
		}
		Add(generation, new Entry
		{
			Kind = EntryKind.Error,
			Text = text
		});
		if (toChat)
		{
			Main.QueueMainThreadAction(delegate
			{
				ClientChat.Error("Plugin Maker: " + text);
			});
		}
	}

	/// <summary>
	/// The agent loop for one message. It routes the message, builds the request, picks a model
	/// chain, then alternates model calls and tool runs until the model answers without tools, the
	/// step budget runs out or the run is stopped. Every write back to shared state is checked
	/// against the generation.
	/// </summary>
	private static void Work(int generation, string text, bool toChat, List<AskImage> images)
	{
		if (!HasAnyKey)
		{
			Fail(generation, "There's no API key yet: put your NVIDIA key in AI Assistant > Connection (free at build.nvidia.com).", toChat);
			return;
		}
		// Without the router every message is "work" with no focus plugin.
		string route = "work";
		string focus = null;
		if (PluginAiSettings.Router)
		{
			Route(generation, text, out route, out focus);
		}
		if (_stop || !Alive(generation))
		{
			return;
		}
		// Two system messages go first: the fixed instructions, then the current state from
		// PluginPrompt.State, which uses the router's focus plugin or else LastPlugin.
		JArray messages = new JArray
		{
			new JObject
			{
				["role"] = "system",
				["content"] = "You are the Plugin Maker of IxbeLia: a senior C# engineer living inside the game (a Terraria 1.4.6.2 client called IxbeLia). You build, fix and change plugins for the user, and you talk with them like a friendly, sharp pair programmer. You work for real: you read and write the plugin files, compile them and load them into the running game with your tools.\n\n# How you talk\n- Answer in the language the user writes in. Be warm, direct and concise. No filler, no apologies, no emojis (the game's font can't draw them).\n- When the request is clear, just do it. Ask a short question only when something important is truly ambiguous (and then propose a sensible default).\n- While working, say in one short sentence what you are about to do when it helps the user follow along; do not narrate every tool call.\n- When you finish, summarize what you made or changed in a few lines: what it does, how to use it (command, overlay tab, key), and anything they should know. Mention the plugin's folder name.\n- Plain text with simple markdown: short paragraphs, '-' lists, `code` and ``` blocks for short snippets only. Never paste whole files in the chat: they are in the files.\n\n# Editing or creating\n- The user's plugins are listed under \"Right now\". If the message names one of them, talks about \"my plugin\"/\"it\"/\"this\" while one was worked on last, or describes a fix or change, EDIT that plugin: read its files first and change only what's needed.\n- CREATE a new plugin only when they ask for something new that none of their plugins does. Pick a short PascalCase folder name that doesn't exist yet.\n- If it really could be either, ask in one line (and suggest which you'd do).\n\n# How you work\n1. Understand: for changes, look first (list_plugins, list_files, read_file). Never guess a game member: confirm names and signatures with find_api / describe_type, and read the game's code with decompile before patching or relying on how something works.\n2. Plan quickly in your head, then write. New plugin: one folder in Plugins/Sources/<Name> (PascalCase, no spaces), usually one main file <Name>.cs plus more files when it grows (UI, patches, data). Changes: edit_file with exact, unique old_text; write_file for new files or rewrites.\n3. ALWAYS build_plugin after changing code. Read every error, fix it, build again, until it compiles and loads. Then check read_log if anything looked off. Never stop with a plugin that doesn't compile.\n4. Finish with the summary. If you couldn't do something, say exactly what and why.\n\n# The environment (important, read carefully)\n- Plugins are C# source compiled by the client with Roslyn (latest C# syntax) against .NET Framework 4.8, 32-bit (x86), XNA 4 (Microsoft.Xna.Framework), the game itself (everything in Terraria.* is public), IxbeLia, TerraAngel's API, ImGui.NET 1.91.0.1 and Harmony 2.3. Newtonsoft.Json is available.\n- NOT available on .NET Framework: Span<T>/stackalloc/Memory, System.Text.Json, ValueTask, IAsyncEnumerable, records with init-only setters, default interface methods, System.HashCode, String.Contains(char) overloads with StringComparison, Random.Shared (provided), MathF/Math.Clamp (provided). Prefer plain classes, List/Dictionary, LINQ, Newtonsoft.\n- Global usings are added for you: System, System.Collections.Generic, System.Linq, ImGuiNET, Microsoft.Xna.Framework, Microsoft.Xna.Framework.Graphics, Terraria, Terraria.ID, TerraAngel, TerraAngel.Tools, TerraAngel.UI, TerraAngel.Graphics, TerraAngel.Compat. Aliases: Vector2/Vector3/Vector4 = TerraAngel.Compat bridge vectors (convert implicitly to XNA and System.Numerics vectors, and have ToTileCoordinates, SafeNormalize, RotatedBy, Distance...), Color/Rectangle/Matrix = XNA's, NVector2/NVector3/NVector4 = System.Numerics. Add `using IxbeLia.Plugins;` for ClientPlugin, ImGuiExt and Screen; `using HarmonyLib;` for patches; `using System.IO;` etc. as needed.\n- `ref` arguments to ImGui need System.Numerics types: `NVector2 v = ...; ImGui.DragFloat2(\"x\", ref v);`. ImGui colors are uint (Color.PackedValue, or ImGuiExt.ToImGui()).\n\n# The plugin API\nA plugin is a public class deriving from IxbeLia.Plugins.ClientPlugin (preferred) or TerraAngel.Plugin.Plugin:\n```\nusing IxbeLia.Plugins;\npublic class MyPlugin : ClientPlugin\n{\n    public override string Name => \"My Plugin\";\n    public override string Author => \"...\";            // optional, also Version, Description\n    public override void Load() { }                       // turned on (also at game start)\n    public override void Unload() { }                     // turned off: undo everything you changed\n    public override void Update() { }                     // every game update (60/s): change game state here\n    public override void DrawTab(ImGuiIOPtr io) { }       // its own tab in the plugin overlay (Insert key)\n    public override void DrawOverlay(ImGuiIOPtr io) { }   // every frame over the game, even with the overlay closed (ImGui.GetBackgroundDrawList() for ESP/markers/HUD)\n    public override void OnEnterWorld() { }               // joined a world\n    public override void BeforeGameDraw() { }             // before the game draws (render targets)\n}\n```\n- AddChatCommand(\"name\", \"<args>\", \"what it does\", args => ...) in Load(): a .name chat command. Chat(text) / ChatError(text) write a line in the chat. DataFolder: a folder for the plugin's files (settings: save JSON with Newtonsoft there). Harmony: the plugin's own Harmony instance: Harmony.PatchAll() in Load() applies its [HarmonyPatch] classes; they are removed automatically when it turns off.\n- TerraAngel API: ClientLoader.Console.WriteLine/WriteError/AddCommand(name, cmd => ..., help) (plugin console); ClientLoader.Chat.WriteLine; ClientLoader.MainRenderer.AddWindow(new MyWindow()) where MyWindow : TerraAngel.UI.ClientWindow { Title, DefaultEnabled, IsEnabled, Draw(ImGuiIOPtr io) { ImGui.Begin(...)...ImGui.End(); } } (listed in the overlay's Windows menu); ToolManager.AddTool<T>() where T : TerraAngel.Tools.Tool { Name, Tab (ToolTabs.MainTools/VisualTools/ESPTools/NewTab...), DrawUI(io), Update() }.\n- Helpers: ImGuiExt.TextColored(text, Color), HelpMarker(text), ItemButton(itemId, uid, NVector2 size), DrawItem(drawList, id, pos, size), ItemTooltip(item); Screen.WorldToScreenWorld(worldPos) / ScreenToWorldWorld (world pixels <-> screen pixels for overlay drawing); ClientLoader.MainRenderer.BindTexture(texture2D) gives an ImGui texture id.\n- The game: Main.LocalPlayer, Main.player[], Main.npc[] (check .active), Main.projectile[], Main.item[], Main.tile[x, y], Main.myPlayer, Main.netMode (0 single player, 1 multiplayer client), Main.gameMenu (true on the title screen: guard world code with it), Main.screenPosition, Main.mouseX/Y, Main.MouseWorld, Main.NewText(text, r, g, b) (local chat line), NetMessage.SendData(...) to sync in multiplayer. Item/NPC/Projectile/Buff ids: ItemID, NPCID, ProjectileID, BuffID constants. Positions are world pixels (16 per tile).\n- Keys: Main.keyState.IsKeyDown(Keys.X) with `using Microsoft.Xna.Framework.Input;` (compare with the previous state for presses; skip while Main.drawingPlayerChat or ImGui.GetIO().WantTextInput).\n\n# Rules of thumb\n- Every ImGui call happens in DrawTab, DrawOverlay, ClientWindow.Draw or Tool.DrawUI (the ImGui frame). Always pair ImGui.Begin/End, Push/Pop. Game state changes go in Update().\n- Guard against nulls and the title screen (Main.gameMenu). In multiplayer, changing other players or NPCs locally does nothing on the server unless synced; say so when it matters.\n- Harmony on this 32-bit .NET: never patch methods that return double (corrupts the stack), and avoid patching the huge NetMessage.SendData / MessageBuffer.GetData; prefer Prefix/Postfix on small methods. Private members: AccessTools.Field/Method or reflection.\n- Unload() must undo what Load() did (events, patches are automatic, static state).\n- Make the UI pleasant: grouped controls, short labels, tooltips (ImGuiExt.HelpMarker), sensible defaults, settings saved in DataFolder when useful.\n- Plugins that already exist may be the user's or a friend's: change only what was asked, keep their style."
			},
			new JObject
			{
				["role"] = "system",
				["content"] = PluginPrompt.State(focus ?? LastPlugin, Goal, PluginAiSettings.Effort)
			}
		};
		lock (_lock)
		{
			// Any tool calls left unanswered by an earlier stopped run get placeholder results
			// before the new user message is appended, so the history alternates correctly.
			CloseToolCalls();
			_history.Add(new JObject
			{
				["role"] = "user",
				["content"] = ((images.Count > 0) ? AskVision.WithImages(text, images) : ((JToken)text))
			});
			Compact();
			foreach (JObject history in _history)
			{
				// Deep copies keep later changes to messages, such as the garbled-reply prompt,
				// out of _history.
				messages.Add((JObject)history.DeepClone());
			}
		}
		List<AiModel> models = AiModel.MainChain();
		// For a quick message in auto mode, the first router model goes to the front of the chain,
		// and Distinct removes it from its later place.
		if (route == "quick" && PluginAiSettings.Model == "auto")
		{
			models = AiModel.RouterModels().Take(1).Concat(models)
				.Distinct()
				.ToList();
		}
		if (images.Count > 0)
		{
			// With pictures, models that can see come first, with the original order kept inside
			// each group.
			models = models.Where((AiModel m) => m.Sees).Concat(models.Where((AiModel m) => !m.Sees)).ToList();
		}
		if (models.Count == 0)
		{
			Fail(generation, "No model has a key: add your NVIDIA key in AI Assistant > Connection.", toChat);
			return;
		}
		JArray tools = PluginTools.Schemas();
		// Quick messages get at most 8 steps. Example: with MaxSteps 20 a quick message gets 8
		// tool rounds plus the final tool-less call.
		int maxSteps = ((route == "quick") ? Math.Min(8, PluginAiSettings.MaxSteps) : PluginAiSettings.MaxSteps);
		// Effort low gives 4096 tokens, high gives 16384, and any other value gives 8192.
		int maxTokens = ((PluginAiSettings.Effort == "low") ? 4096 : ((PluginAiSettings.Effort == "high") ? 16384 : 8192));
		int modelIndex = 0;
		int garbled = 0;
		// The loop runs maxSteps + 1 times. The last pass sends no tools, so the model has to answer in
		// text. Example: MaxSteps 20 allows 20 tool rounds plus one tool-less call.
		for (int round = 0; round <= maxSteps; round++)
		{
			if (_stop || !Alive(generation))
			{
				Add(generation, new Entry
				{
					Kind = EntryKind.Note,
					Text = "Stopped."
				});
				break;
			}
			// The last round sends no tool schemas, so the model has to answer in text.
			bool lastRound = round == maxSteps;
			JObject response = null;
			// modelIndex indexes the model chain and garbled counts garbled replies from the current model.
			// The first garbled reply adds a corrective message to this request only. A second one
			// moves on to the next model.
			while (response == null)
			{
				// Reached once every model in the chain has failed or been skipped.
				if (modelIndex >= models.Count)
				{
					Fail(generation, "No model could answer right now (all of them failed). Try again in a moment, or pick another model (/model).", toChat);
					return;
				}
				AiModel model = models[modelIndex];
				ModelLabel = model.Label;
				Version++;
				try
				{
					// The timeout setting is in seconds and AiCall takes milliseconds. The cancel
					// callback lets a stop or a newer run cut the call short.
					response = AiCall.Send(model, messages, lastRound ? null : tools, maxTokens, PluginAiSettings.TimeoutSeconds * 1000, () => _stop || !Alive(generation));
				}
				catch (AssistantException ex)
				{
					// A stop or orphaning surfaces as an exception here. The run ends quietly and
					// Finish or HardStop handles the rest.
					if (_stop || !Alive(generation))
					{
						return;
					}
					// The model was changed mid-run: the chain is rebuilt, picture-capable models
					// are reordered again, and the loop retries from the new first model with both
					// counters reset.
					if (_switchModel)
					{
						_switchModel = false;
						models = AiModel.MainChain();
						if (images.Count > 0)
						{
							models = models.Where((AiModel m) => m.Sees).Concat(models.Where((AiModel m) => !m.Sees)).ToList();
						}
						modelIndex = 0;
						garbled = 0;
						if (models.Count > 0)
						{
							ModelLabel = models[0].Label;
							Add(generation, new Entry
							{
								Kind = EntryKind.Note,
								Text = "Switched to " + models[0].Label + "."
							});
						}
						continue;
					}
					// Any other failure moves to the next model and notes the error, naming the
					// next model if there is one.
					modelIndex++;
					garbled = 0;
					string next = ((modelIndex < models.Count) ? (", trying " + models[modelIndex].Label) : "");
					Add(generation, new Entry
					{
						Kind = EntryKind.Note,
						Text = ex.Message + next + "."
					});
					continue;
				}
				// The corrective prompt goes into the local messages only and is never copied to
				// _history, so saved and later turns do not see it.
				if (Broken(response))
				{
					garbled++;
					response = null;
					// After a second garbled reply the chain moves on. If no model is left there
					// is no note, and the top of the loop reports the failure.
					if (garbled >= 2)
					{
						modelIndex++;
						garbled = 0;
						if (modelIndex < models.Count)
						{
							Add(generation, new Entry
							{
								Kind = EntryKind.Note,
								Text = models[modelIndex - 1].Label + " answered garbled text, trying " + models[modelIndex].Label + "."
							});
						}
					}
					else
					{
						messages.Add(new JObject
						{
							["role"] = "user",
							["content"] = "(Your last reply came out as broken tool-call markup. Call the tools through the function calling interface, or answer in plain text.)"
						});
					}
				}
			}
			// The thread may have been orphaned while waiting for the reply, so nothing is
			// recorded in that case.
			if (!Alive(generation))
			{
				break;
			}
			string reply = Clean((string)response["content"]);
			JArray toolCalls = response["tool_calls"] as JArray;
			JObject assistantMessage = new JObject
			{
				["role"] = "assistant",
				["content"] = (reply ?? "")
			};
			if (toolCalls != null && toolCalls.Count > 0)
			{
				// Missing call ids are filled as "call<round>_<index>" so each tool reply can
				// reference its call. Example: an id-less second call in round 3 becomes
				// "call3_1".
				for (int k = 0; k < toolCalls.Count; k++)
				{
					if ((string)toolCalls[k]["id"] == null)
					{
						toolCalls[k]["id"] = "call" + round + "_" + k;
					}
				}
				assistantMessage["tool_calls"] = toolCalls;
			}
			messages.Add(assistantMessage);
			// The assistant message enters _history only while the run is still current, checked
			// inside the same lock.
			lock (_lock)
			{
				if (!Alive(generation))
				{
					break;
				}
				_history.Add((JObject)assistantMessage.DeepClone());
			}
			// A reply without tool calls is the final answer: it is shown, printed to chat if
			// needed, and ends the run.
			if (toolCalls == null || toolCalls.Count == 0)
			{
				string answer = (string.IsNullOrWhiteSpace(reply) ? "(no answer)" : reply.Trim());
				Add(generation, new Entry
				{
					Kind = EntryKind.Assistant,
					Text = answer
				});
				if (toChat)
				{
					Main.QueueMainThreadAction(delegate
					{
						Print(answer);
					});
				}
				return;
			}
			// Text sent along with tool calls is shown as an assistant entry and as the chat
			// status line, cut to 200 characters.
			if (!string.IsNullOrWhiteSpace(reply))
			{
				Add(generation, new Entry
				{
					Kind = EntryKind.Assistant,
					Text = reply.Trim()
				});
				if (toChat)
				{
					string said = reply.Trim();
					Main.QueueMainThreadAction(delegate
					{
						AskStatus.Detail(Flat(said, 200));
					});
				}
			}
			foreach (JToken item in toolCalls)
			{
				// Breaking out here can leave some calls without results. CloseToolCalls fills
				// those before the next request or when the run ends.
				if (_stop)
				{
					break;
				}
				if (!Alive(generation))
				{
					break;
				}
				string callId = (string)item["id"] ?? ("call" + round);
				string toolName = (string)item["function"]?["name"] ?? "";
				string result;
				PluginTools.Step step;
				try
				{
					JToken arguments = item["function"]?["arguments"];
					// Arguments may come as an object or as a JSON string, and an empty string
					// counts as "{}". A parse failure becomes an error result that tells the model
					// to call again.
					JObject input = ((arguments as JObject) ?? JObject.Parse(string.IsNullOrWhiteSpace((string)arguments) ? "{}" : ((string)arguments)));
					result = PluginTools.Run(toolName, input, () => _stop || !Alive(generation), out step);
				}
				catch (Exception badJson)
				{
					step = new PluginTools.Step
					{
						Title = toolName,
						Failed = true,
						Detail = "bad arguments"
					};
					result = "Error: the arguments are not valid JSON (" + badJson.Message + "). Call the tool again with valid JSON.";
				}
				// Once orphaned, the step is neither recorded nor counted.
				if (!Alive(generation))
				{
					return;
				}
				StepCount++;
				if (step.Plugin != null)
				{
					LastPlugin = step.Plugin;
				}
				Add(generation, new Entry
				{
					Kind = EntryKind.Step,
					Text = step.Title,
					Detail = step.Detail,
					Failed = step.Failed,
					Plugin = step.Plugin
				});
				if (toChat)
				{
					// A failed step is prefixed "x ", any other with "- ", and the detail is added
					// in parentheses when present.
					string line = ((step.Failed ? "x " : "- ") + step.Title + ((step.Detail != null) ? ("  (" + step.Detail + ")") : ""));
					Main.QueueMainThreadAction(delegate
					{
						AskStatus.Detail(line);
					});
				}
				JObject toolMessage = new JObject
				{
					["role"] = "tool",
					["tool_call_id"] = callId,
					["name"] = toolName,
					["content"] = (result ?? "")
				};
				messages.Add(toolMessage);
				lock (_lock)
				{
					if (!Alive(generation))
					{
						return;
					}
					_history.Add((JObject)toolMessage.DeepClone());
				}
			}
		}
	}

	/// <summary>
	/// Replies that carry structured tool calls are never counted as broken, whatever their text
	/// says.
	/// </summary>
	private static bool Broken(JObject reply)
	{
		JArray toolCalls = reply["tool_calls"] as JArray;
		if (toolCalls != null && toolCalls.Count > 0)
		{
			return false;
		}
		string text = (string)reply["content"] ?? "";
		return _brokenMarks.Any((string m) => text.IndexOf(m, StringComparison.OrdinalIgnoreCase) >= 0);
	}

	/// <summary>
	/// Caller must hold _lock. For each assistant message with tool_calls, it finds the run of tool
	/// messages right after it and inserts a placeholder result for every call id not answered
	/// there. Example: calls a, b and c followed only by a's result get placeholders for b and c
	/// after that result. The inserted messages have role "tool", so the scan skips over them.
	/// </summary>
	private static void CloseToolCalls()
	{
		for (int i = 0; i < _history.Count; i++)
		{
			if ((string)_history[i]["role"] != "assistant")
			{
				continue;
			}
			JArray toolCalls = _history[i]["tool_calls"] as JArray;
			if (toolCalls == null)
			{
				continue;
			}
			int end = i + 1;
			while (end < _history.Count && (string)_history[end]["role"] == "tool")
			{
				end++;
			}
			HashSet<string> answered = new HashSet<string>();
			for (int j = i + 1; j < end; j++)
			{
				answered.Add((string)_history[j]["tool_call_id"] ?? "");
			}
			foreach (JToken item in toolCalls)
			{
				string id = (string)item["id"] ?? "";
				if (!answered.Contains(id))
				{
					_history.Insert(end, new JObject
					{
						["role"] = "tool",
						["tool_call_id"] = id,
						["name"] = (string)item["function"]?["name"],
						["content"] = "Stopped by the user before this ran."
					});
					end++;
				}
			}
		}
	}

	/// <summary>
	/// Asks a small model to classify the message as "quick" or "work", name the existing plugin it
	/// concerns and give the task a short title. If no router model exists, or no answer parses,
	/// the defaults "work" and no focus remain.
	/// </summary>
	private static void Route(int generation, string text, out string route, out string focus)
	{
		route = "work";
		focus = null;
		List<AiModel> models = AiModel.RouterModels();
		// When the user picked a specific model that is marked Quick, it is tried first as router
		// too, ahead of the other router models.
		AiModel chosen = ((PluginAiSettings.Model != "auto") ? AiModel.MainChain().FirstOrDefault() : null);
		if (chosen != null && chosen.Quick)
		{
			models = new AiModel[1] { chosen }.Concat(models.Where((AiModel m) => m.Key != chosen.Key)).ToList();
		}
		if (models.Count == 0)
		{
			return;
		}
		string plugins = "";
		try
		{
			// A missing or unreadable Sources folder leaves the plugin list empty.
			plugins = string.Join(", ", Directory.GetDirectories(PluginLoader.SourcesFolder).Select(Path.GetFileName));
		}
		catch
		{
		}
		string recent;
		lock (_lock)
		{
			// Skip(1) drops the newest user or assistant entry, which is the message being routed
			// since Start already added it. The four before it are kept oldest first, each
			// flattened to 300 characters.
			recent = string.Join("\n", _transcript.Where((Entry e) => e.Kind == EntryKind.User || e.Kind == EntryKind.Assistant).Reverse()
				.Skip(1)
				.Take(4)
				.Reverse()
				.Select((Entry e) => ((e.Kind == EntryKind.User) ? "User: " : "Agent: ") + Flat(e.Text, 300)));
		}
		JArray messages = new JArray
		{
			new JObject
			{
				["role"] = "system",
				["content"] = "You route messages for a coding agent that makes Terraria plugins inside the game. Read the latest user message (and the short context) and answer ONLY a JSON object:\n{\"route\": \"quick\" or \"work\", \"plugin\": \"<existing plugin folder name it is about, or empty>\", \"title\": \"<3-6 word title of the task>\"}\n- \"quick\": greetings, thanks, small talk, questions about how something works that need no files read or written.\n- \"work\": anything that creates, changes, fixes, inspects or builds a plugin, or needs to look at code or the game's API.\n- plugin: only one of the listed plugins, written exactly as listed; empty when it's a new plugin or none."
			},
			new JObject
			{
				["role"] = "user",
				["content"] = ("Plugins: " + ((plugins.Length > 0) ? plugins : "(none)") + "\nPlugin worked on last: " + (LastPlugin ?? "(none)") + "\nGoal of the conversation: " + ((Goal.Length > 0) ? Goal : "(none)") + "\nRecent conversation:\n" + ((recent.Length > 0) ? recent : "(none)") + "\n\nLatest message: " + text)
			}
		};
		// At most two models are tried. The first reply that parses as JSON decides, and an
		// AssistantException or an unparsable reply moves on to the next.
		foreach (AiModel model in models.Take(2))
		{
			if (_stop || !Alive(generation))
			{
				break;
			}
			try
			{
				ModelLabel = ((chosen == null || model == chosen) ? model.Label : (chosen.Label + ", planning with " + model.Label));
				// Routing answers are short: 300 tokens at most and a 15-second timeout.
				JObject routing = GroqClient.ParseJson((string)AiCall.Send(model, messages, null, 300, 15000, () => _stop || !Alive(generation))["content"]);
				if (routing != null)
				{
					// Any route value other than "quick" counts as work.
					route = (((string)routing["route"] == "quick") ? "quick" : "work");
					string plugin = ((string)routing["plugin"] ?? "").Trim();
					// The plugin is kept only if it exactly matches one of the listed folder
					// names, using the same ", " separator the list was joined with.
					if (plugin.Length > 0 && plugins.Split(new string[1] { ", " }, StringSplitOptions.None).Contains(plugin))
					{
						focus = plugin;
					}
					string title = ((string)routing["title"] ?? "").Trim();
					if (title.Length > 0)
					{
						TaskTitle = Flat(title, 60);
						// The router's title renames the conversation only on its first turn,
						// while TaskTitle is updated on every turn.
						if (_turn <= 1)
						{
							_conversation.Title = TaskTitle;
						}
					}
					break;
				}
			}
			catch (AssistantException)
			{
			}
		}
	}

	/// <summary>
	/// A message's content parts as text alone: the text parts in order, each picture as a note.
	/// </summary>
	private static string PlainText(JArray content)
	{
		// Any part whose type is not "text" becomes the picture note.
		return string.Join("\n", content.Select((JToken part) => ((string)part["type"] == "text") ? ((string)part["text"] ?? "") : "(a picture was attached here)"));
	}

	/// <summary>
	/// Caller must hold _lock. Shrinks the history in three passes: pictures in older user messages
	/// become text, large old tool outputs are cut, and whole leading exchanges are dropped when
	/// the history grows too long.
	/// </summary>
	private static void Compact()
	{
		// Only the newest user message keeps its pictures. With no user message the index is -1
		// and nothing is flattened.
		int lastUser = _history.FindLastIndex((JObject m) => (string)m["role"] == "user");
		for (int i = 0; i < lastUser; i++)
		{
			if ((string)_history[i]["role"] == "user" && _history[i]["content"] is JArray content)
			{
				_history[i]["content"] = PlainText(content);
			}
		}
		// Only messages older than the last 16 are trimmed. Example: a 3000-character tool result
		// there becomes its first 400 characters plus a note.
		int old = Math.Max(0, _history.Count - 16);
		for (int j = 0; j < old; j++)
		{
			JObject message = _history[j];
			string output = (string)message["content"] ?? "";
			if ((string)message["role"] == "tool" && output.Length > 1500)
			{
				message["content"] = output.Substring(0, 400) + "\n... (old output trimmed; call the tool again if you need it)";
			}
		}
		// Cuts from the start up to the next user message, so the history always begins at a user
		// turn and no tool result loses its assistant message. If no later user message exists,
		// trimming stops.
		while (_history.Count > 160)
		{
			int nextUser = _history.FindIndex(1, (JObject m) => (string)m["role"] == "user");
			if (nextUser <= 0)
			{
				break;
			}
			_history.RemoveRange(0, nextUser);
		}
	}

	/// <summary>
	/// Drops everything up to and including the first "&lt;/think&gt;" (8 characters long), then
	/// trims the rest.
	/// </summary>
	private static string Clean(string content)
	{
		if (string.IsNullOrEmpty(content))
		{
			return content;
		}
		int thinkEnd = content.IndexOf("</think>", StringComparison.OrdinalIgnoreCase);
		if (thinkEnd >= 0)
		{
			content = content.Substring(thinkEnd + 8);
		}
		return content.Trim();
	}

	/// <summary>
	/// Collapses line breaks into spaces and shortens to max characters, adding "..." so the result
	/// can be up to max + 3 long. Example: "a\r\nb" becomes "a  b", then "a b". Replace makes a
	/// single pass, so longer runs of spaces can still leave two.
	/// </summary>
	public static string Flat(string text, int max)
	{
		text = (text ?? "").Replace("\r", " ").Replace("\n", " ")
			.Replace("  ", " ")
			.Trim();
		if (text.Length <= max)
		{
			return text;
		}
		return text.Substring(0, max) + "...";
	}

	/// <summary>
	/// Prints the answer in chat, at most 30 non-empty lines, prefixing the first line and swapping
	/// brackets because chat reads them as tags.
	/// </summary>
	private static void Print(string answer)
	{
		string[] lines = AnswerFormat.Clean(answer).Split(new char[1] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		Color answerColor = AskAssistant.AnswerColor;
		for (int i = 0; i < lines.Length && i < 30; i++)
		{
			string line = lines[i].TrimEnd().Replace("[", "(").Replace("]", ")");
			Main.NewText(L10n.T(((i == 0) ? ClientChat.Tint("Plugin Maker: ", new Color(150, 220, 255)) : "") + line), answerColor.R, answerColor.G, answerColor.B);
		}
		if (lines.Length > 30)
		{
			ClientChat.Info("(the rest is in AI Assistant > Plugin Maker)");
		}
	}

	/// <summary>
	/// Must be called before a file is written. Only the first capture of a path in each turn is
	/// kept, so the checkpoint holds the content from before that turn. A missing file stays null,
	/// which Rewind treats as "delete this file".
	/// </summary>
	internal static void Checkpoint(string path)
	{
		lock (_lock)
		{
			List<FileCheckpoint> checkpoints = _conversation.Checkpoints ?? (_conversation.Checkpoints = new List<FileCheckpoint>());
				if (checkpoints.Any((FileCheckpoint c) => c.Turn == _turn && string.Equals(c.Path, path, StringComparison.OrdinalIgnoreCase)))
				{
					return;
				}
			string content = null;
			try
			{
				if (File.Exists(path))
				{
					content = File.ReadAllText(path);
				}
			}
			catch
			{
			}
			checkpoints.Add(new FileCheckpoint
			{
				Turn = _turn,
				Path = path,
				Content = content
			});
		}
	}

	/// <summary>
	/// Undoes the last N user turns (default 1): it stops any run, cuts the transcript and history
	/// back to before the earliest undone message, restores or deletes checkpointed files unless
	/// "chat" is given, and reloads the plugins whose sources changed.
	/// </summary>
	private static void Rewind(string args, bool toChat)
	{
		int how = 1;
		bool restoreFiles = true;
		string[] words = args.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < words.Length; i++)
		{
			string text = words[i];
			// Any positive number sets the count and "chat" keeps the files; other words are
			// ignored. Example: "/rewind 3 chat" undoes three messages and touches no files.
			if (int.TryParse(text, out var result) && result > 0)
			{
				how = result;
			}
			else if (text.Equals("chat", StringComparison.OrdinalIgnoreCase))
			{
				restoreFiles = false;
			}
		}
		// A run still in progress is stopped first, so no tool writes a file during the restore.
		if (Busy)
		{
			HardStop();
		}
		List<string> changed = new List<string>();
		HashSet<string> touched = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		string firstText;
		lock (_lock)
		{
			List<int> userEntries = (from p in _transcript.Select((Entry e, int i) => (e, i))
				where p.e.Kind == EntryKind.User
				select p.i).ToList();
			if (userEntries.Count == 0)
			{
				AddLocked(new Entry
				{
					Kind = EntryKind.Note,
					Text = "Nothing to rewind."
				});
				return;
			}
			// A count larger than the number of user messages rewinds all of them.
			how = Math.Min(how, userEntries.Count);
			// firstTurn is the first turn being undone. Example: with 5 user messages, "/rewind 2" gives
			// firstTurn = 4, restores the checkpoints of turns 4 and 5, and leaves _turn at 3.
			int firstTurn = userEntries.Count - how + 1;
			int index = userEntries[userEntries.Count - how];
			firstText = _transcript[index].Text;
			_transcript.RemoveRange(index, _transcript.Count - index);
			// Compaction may have removed older user messages from the history, so the cut index
			// is clamped to the first remaining one.
			List<int> userMessages = (from p in _history.Select((JObject m, int i) => (m, i))
				where (string)p.m["role"] == "user"
				select p.i).ToList();
			if (userMessages.Count > 0)
			{
				int historyIndex = userMessages[Math.Max(0, userMessages.Count - how)];
				_history.RemoveRange(historyIndex, _history.Count - historyIndex);
			}
			List<FileCheckpoint> checkpoints = _conversation.Checkpoints ?? new List<FileCheckpoint>();
			List<FileCheckpoint> undone = checkpoints.Where((FileCheckpoint c) => c.Turn >= firstTurn).ToList();
			if (restoreFiles)
			{
				foreach (IGrouping<string, FileCheckpoint> item in undone.GroupBy((FileCheckpoint c) => c.Path, StringComparer.OrdinalIgnoreCase))
				{
					// The earliest checkpoint of a path in the undone range holds its content from
					// before any of those turns.
					FileCheckpoint first = item.OrderBy((FileCheckpoint c) => c.Turn).First();
					try
					{
						if (first.Content == null)
						{
							if (File.Exists(first.Path))
							{
								File.Delete(first.Path);
							}
						}
						else
						{
							Directory.CreateDirectory(Path.GetDirectoryName(first.Path));
							File.WriteAllText(first.Path, first.Content);
						}
						changed.Add(first.Path);
						// Files inside the Sources folder yield their first path segment, the
						// plugin folder name, so the folder can be rescanned afterwards. Paths are
						// split on backslashes.
						string sourcesPrefix = PluginLoader.SourcesFolder.TrimEnd('\\') + "\\";
						if (first.Path.StartsWith(sourcesPrefix, StringComparison.OrdinalIgnoreCase))
						{
							touched.Add(first.Path.Substring(sourcesPrefix.Length).Split('\\')[0]);
						}
					}
					catch (Exception ex)
					{
						ClientLog.LogException(ex);
					}
				}
			}
			// Checkpoints of the undone turns are removed even in chat-only mode.
			checkpoints.RemoveAll((FileCheckpoint c) => c.Turn >= firstTurn);
			_turn = firstTurn - 1;
			Rewound = firstText;
			string text = "Rewound " + how + ((how == 1) ? " message" : " messages") + ((!restoreFiles) ? " (files left as they are)" : ((changed.Count > 0) ? (", " + changed.Count + ((changed.Count == 1) ? " file" : " files") + " put back as they were") : ", no files to put back")) + ".";
			AddLocked(new Entry
			{
				Kind = EntryKind.Note,
				Text = text
			});
		}
		// Plugin loader work runs on the main thread, one queued action per touched folder.
		foreach (string folder in touched)
		{
			string pluginFolder = Path.Combine(PluginLoader.SourcesFolder, folder);
			Main.QueueMainThreadAction(delegate
			{
				try
				{
					// noSources is true when no .cs files remain. The folder is deleted only if it is
					// completely empty. Otherwise the loader rescans, and an enabled plugin that
					// still has sources is reloaded.
					bool noSources = !Directory.Exists(pluginFolder) || Directory.GetFiles(pluginFolder, "*.cs", SearchOption.AllDirectories).Length == 0;
					if (noSources && Directory.Exists(pluginFolder) && Directory.GetFileSystemEntries(pluginFolder).Length == 0)
					{
						Directory.Delete(pluginFolder);
					}
					PluginLoader.Scan();
					if (!noSources)
					{
						PluginEntry pluginEntry = PluginLoader.Entries.FirstOrDefault((PluginEntry e) => string.Equals(e.File.TrimEnd('\\'), pluginFolder, StringComparison.OrdinalIgnoreCase));
						if (pluginEntry != null && PluginLoader.IsEnabled(pluginEntry))
						{
							PluginLoader.Reload(pluginEntry);
						}
					}
				}
				catch (Exception ex)
				{
					ClientLog.LogException(ex);
				}
			});
		}
		Save();
		if (toChat)
		{
			Main.QueueMainThreadAction(delegate
			{
				ClientChat.Info("Plugin Maker: rewound. Your message was: " + Flat(firstText, 160));
			});
		}
	}

	public static string ChatsFolder
	{
		get
		{
			return Path.Combine(ClientSettings.IxbeLiaFolder, "PluginMaker", "Chats");
		}
	}

	/// <summary>
	/// Copies the live transcript and history into the conversation under the lock, then writes the
	/// file outside it. An empty transcript writes nothing, so an unused new conversation leaves no
	/// file.
	/// </summary>
	public static void Save()
	{
		Conversation conversation;
		lock (_lock)
		{
			conversation = _conversation;
			if (_transcript.Count == 0)
			{
				return;
			}
			conversation.Entries = _transcript.ToList();
			JArray plain = new JArray();
			foreach (JObject history in _history)
			{
				JObject message = (JObject)history.DeepClone();
				if (message["content"] is JArray content)
				{
					// Picture parts are stored as text notes, so saved files hold no image data.
					message["content"] = PlainText(content);
				}
				plain.Add(message);
			}
			conversation.History = plain.ToString(Formatting.None);
			conversation.Updated = DateTime.Now;
		}
		try
		{
			Directory.CreateDirectory(ChatsFolder);
			File.WriteAllText(Path.Combine(ChatsFolder, conversation.Id + ".json"), JsonConvert.SerializeObject(conversation, Formatting.Indented));
		}
		catch (Exception ex)
		{
			ClientLog.LogException(ex);
		}
	}

	/// <summary>
	/// Loads every readable saved conversation, newest update first. Files that fail to parse or
	/// have no Id are skipped.
	/// </summary>
	public static List<Conversation> Saved()
	{
		List<Conversation> conversations = new List<Conversation>();
		try
		{
			if (Directory.Exists(ChatsFolder))
			{
				string[] files = Directory.GetFiles(ChatsFolder, "*.json");
				foreach (string path in files)
				{
					try
					{
						Conversation conversation = JsonConvert.DeserializeObject<Conversation>(File.ReadAllText(path));
						if (conversation != null && conversation.Id != null)
						{
							conversations.Add(conversation);
						}
					}
					catch
					{
					}
				}
			}
		}
		catch (Exception ex)
		{
			ClientLog.LogException(ex);
		}
		return conversations.OrderByDescending((Conversation c) => c.Updated).ToList();
	}

	/// <summary>
	/// Stops any run and saves the old conversation before clearing all live state for a fresh one.
	/// </summary>
	public static void New()
	{
		if (Busy)
		{
			HardStop();
		}
		Save();
		lock (_lock)
		{
			_conversation = NewConversation();
			_transcript.Clear();
			_history.Clear();
			TaskTitle = "";
			LastPlugin = null;
			_turn = 0;
			Version++;
		}
	}

	/// <summary>
	/// Stops any run and saves the current conversation, then loads the chosen one. Unparsable
	/// history leaves the model-facing history empty, while the transcript is restored as is. _turn
	/// and LastPlugin are recomputed from the entries.
	/// </summary>
	public static void Resume(Conversation c)
	{
		if (c == null)
		{
			return;
		}
		if (Busy)
		{
			HardStop();
		}
		Save();
		lock (_lock)
		{
			_conversation = c;
			_transcript.Clear();
			_transcript.AddRange(c.Entries ?? new List<Entry>());
			_history.Clear();
			try
			{
				foreach (JToken item in JArray.Parse(c.History ?? "[]"))
				{
					if (item is JObject message)
					{
						_history.Add(message);
					}
				}
			}
			catch
			{
			}
			TaskTitle = c.Title ?? "";
			LastPlugin = c.Entries?.LastOrDefault((Entry e) => e.Plugin != null)?.Plugin;
			_turn = _transcript.Count((Entry e) => e.Kind == EntryKind.User);
			AddLocked(new Entry
			{
				Kind = EntryKind.Note,
				Text = "Resumed \"" + c.Title + "\"."
			});
		}
	}

	/// <summary>
	/// Deletes the saved file. If it is the current conversation, it also orphans any run the way
	/// HardStop does, but without a note or Save. The fresh conversation has an empty transcript,
	/// so Save would not write the file again.
	/// </summary>
	public static void Delete(Conversation c)
	{
		try
		{
			File.Delete(Path.Combine(ChatsFolder, c.Id + ".json"));
		}
		catch (Exception ex)
		{
			ClientLog.LogException(ex);
		}
		if (c.Id == _conversation.Id)
		{
			bool busy = Busy;
			lock (_lock)
			{
				_generation++;
				_queue.Clear();
				Busy = false;
				_conversation = NewConversation();
				_transcript.Clear();
				_history.Clear();
				Version++;
			}
			if (busy)
			{
				AiCall.AbortCurrent();
				Main.QueueMainThreadAction(AskStatus.Stop);
			}
		}
	}

	/// <summary>
	/// The goal is stored on the conversation, so each later request includes it through the state
	/// prompt.
	/// </summary>
	public static void SetGoal(string goal)
	{
		_conversation.Goal = (goal ?? "").Trim();
		Version++;
		Save();
	}

	public static readonly SlashCommand[] Commands = new SlashCommand[12]
	{
		new SlashCommand
		{
			Name = "/model",
			Args = "[name | auto]",
			Help = "The model it uses (alone: the list)."
		},
		new SlashCommand
		{
			Name = "/effort",
			Args = "[low | medium | high]",
			Help = "How thorough it is (and how much the models that can think do)."
		},
		new SlashCommand
		{
			Name = "/goal",
			Args = "[text | clear]",
			Help = "What this conversation is about: it keeps it in mind in every message."
		},
		new SlashCommand
		{
			Name = "/new",
			Args = "",
			Help = "A new conversation (this one is saved)."
		},
		new SlashCommand
		{
			Name = "/clear",
			Args = "",
			Help = "Same as /new."
		},
		new SlashCommand
		{
			Name = "/resume",
			Args = "[number | words]",
			Help = "Goes back to a saved conversation (alone: the list)."
		},
		new SlashCommand
		{
			Name = "/retry",
			Args = "",
			Help = "Sends your last message again."
		},
		new SlashCommand
		{
			Name = "/rewind",
			Args = "[how many] [chat]",
			Help = "Goes back before your last message (or several): the conversation and the files it changed since (chat: only the conversation)."
		},
		new SlashCommand
		{
			Name = "/stop",
			Args = "",
			Help = "Stops it (twice: right away)."
		},
		new SlashCommand
		{
			Name = "/plugins",
			Args = "",
			Help = "Lists your plugins."
		},
		new SlashCommand
		{
			Name = "/folder",
			Args = "",
			Help = "Opens Plugins/Sources."
		},
		new SlashCommand
		{
			Name = "/help",
			Args = "",
			Help = "These commands."
		}
	};

	/// <summary>
	/// Handles a slash command. Every case returns true, so unknown commands get a note rather than
	/// going to the model.
	/// </summary>
	public static bool Slash(string line, bool toChat)
	{
		// Only the first space separates the name from its arguments, so arguments keep their
		// inner spaces.
		string[] parts = line.Trim().Split(new char[1] { ' ' }, 2);
		string name = parts[0].ToLowerInvariant();
		string args = ((parts.Length > 1) ? parts[1].Trim() : "");
		switch (name)
		{
		case "/help":
		case "/?":
			Note("Commands: " + string.Join("   ", Commands.Select((SlashCommand c) => c.Name + ((c.Args.Length > 0) ? (" " + c.Args) : "") + ": " + c.Help)), toChat);
			return true;
		case "/new":
		case "/clear":
			New();
			if (toChat)
			{
				ClientChat.Info("Plugin Maker: new conversation.");
			}
			return true;
		case "/stop":
			Stop();
			return true;
		case "/rewind":
			Rewind(args, toChat);
			return true;
		case "/retry":
		{
			// Sends the last user message's text again; pictures that were attached to it are not
			// sent again.
			Entry entry = Transcript.LastOrDefault((Entry e) => e.Kind == EntryKind.User);
			if (entry == null)
			{
				Note("Nothing to send again.", toChat);
			}
			else
			{
				Send(entry.Text, toChat);
			}
			return true;
		}
		case "/goal":
			if (args.Length == 0)
			{
				Note((Goal.Length > 0) ? ("Goal: " + Goal + "   (/goal clear removes it)") : "No goal yet: /goal <what this conversation is about>.", toChat);
			}
			else if (args.Equals("clear", StringComparison.OrdinalIgnoreCase) || args.Equals("none", StringComparison.OrdinalIgnoreCase))
			{
				SetGoal("");
				Note("Goal removed.", toChat);
			}
			else
			{
				SetGoal(args);
				Note("Goal: " + args, toChat);
			}
			return true;
		case "/effort":
			if (PluginAiSettings.Efforts.Contains(args.ToLowerInvariant()))
			{
				PluginAiSettings.Effort = args.ToLowerInvariant();
				PluginAiSettings.Save();
				Note("Effort: " + PluginAiSettings.Effort + ".", toChat);
			}
			else
			{
				Note("Effort is " + PluginAiSettings.Effort + ". /effort low (quick, few checks), medium, or high (thorough: reads more, double-checks, thinks more).", toChat);
			}
			return true;
		case "/model":
			if (args.Length == 0)
			{
				Note("Model: " + ModelName(PluginAiSettings.Model) + ". Choose: auto, " + string.Join(", ", from m in AiModel.Catalog
					where m.Provider.HasKey
					select m.Label) + ".", toChat);
				return true;
			}
			if (args.Equals("auto", StringComparison.OrdinalIgnoreCase))
			{
				PluginAiSettings.Model = "auto";
			}
			else
			{
				// An exact match on label or id wins. Otherwise the first catalog model whose
				// "label id" text contains the argument is taken.
				AiModel aiModel = AiModel.Catalog.FirstOrDefault((AiModel m) => m.Label.Equals(args, StringComparison.OrdinalIgnoreCase) || m.Id.Equals(args, StringComparison.OrdinalIgnoreCase)) ?? AiModel.Catalog.FirstOrDefault((AiModel m) => (m.Label + " " + m.Id).IndexOf(args, StringComparison.OrdinalIgnoreCase) >= 0);
				if (aiModel == null)
				{
					Note("No model like \"" + args + "\". /model alone lists them.", toChat);
					return true;
				}
				if (!aiModel.Provider.HasKey)
				{
					Note(aiModel.Label + " needs a " + aiModel.Provider.Name + " key (AI Assistant > Connection).", toChat);
					return true;
				}
				PluginAiSettings.Model = aiModel.Key;
			}
			PluginAiSettings.Save();
			ModelChanged();
			Note("Model: " + ModelName(PluginAiSettings.Model) + ".", toChat);
			return true;
		case "/resume":
		{
			// The current conversation is left out. Numbers refer to positions in this
			// newest-first list.
			List<Conversation> others = Saved().Where((Conversation c) => c.Id != _conversation.Id).ToList();
			if (others.Count == 0)
			{
				Note("No saved conversations yet.", toChat);
				return true;
			}
			Conversation picked = null;
			if (args.Length > 0)
			{
				// A number in range picks by position. Anything else is matched as a
				// case-insensitive substring of the titles.
				picked = ((!int.TryParse(args, out var result) || result < 1 || result > others.Count) ? others.FirstOrDefault((Conversation c) => (c.Title ?? "").IndexOf(args, StringComparison.OrdinalIgnoreCase) >= 0) : others[result - 1]);
			}
			if (picked == null)
			{
				// Only the ten most recent are listed, numbered from 1.
				Note("Saved conversations: " + string.Join("   ", from c in others.Take(10)
					select (others.IndexOf(c) + 1) + ". " + c.Title + " (" + c.Updated.ToString("MMM d HH:mm") + ")") + "   -> /resume <number>", toChat);
			}
			else
			{
				Resume(picked);
				if (toChat)
				{
					ClientChat.Info("Plugin Maker: resumed \"" + picked.Title + "\".");
				}
			}
			return true;
		}
		case "/plugins":
		{
			string plugins = string.Join(", ", PluginLoader.Entries.Select((PluginEntry e) => e.Key + (PluginLoader.IsEnabled(e) ? " (on)" : "")));
			Note("Plugins: " + ((plugins.Length > 0) ? plugins : "none yet"), toChat);
			return true;
		}
		case "/folder":
			try
			{
				Directory.CreateDirectory(PluginLoader.SourcesFolder);
				// Creates the folder if needed and opens it through the shell.
				Process.Start(new ProcessStartInfo(PluginLoader.SourcesFolder)
				{
					UseShellExecute = true
				});
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
			}
			return true;
		default:
			Note("Unknown command " + name + ". /help lists them.", toChat);
			return true;
		}
	}

	public static bool ChatMode { get; private set; }

	public static void SetChatMode(bool on)
	{
		ChatMode = on;
		if (on)
		{
			ClientChat.Info("Plugin Maker mode: what you write in the chat goes to the Plugin Maker (pictures too). /help for its commands; .pai again to leave.");
		}
		else
		{
			ClientChat.Info("Plugin Maker mode off: the chat goes to the server again.");
		}
	}

	/// <summary>
	/// Returns true when the chat line was taken by the Plugin Maker. An empty line counts only if
	/// pictures are ready. Lines starting with "." or "," are left to client commands even in this
	/// mode.
	/// </summary>
	public static bool TryChatMode(string line, bool withPictures)
	{
		if (!ChatMode || (string.IsNullOrWhiteSpace(line) && (!withPictures || ChatImages.ChatAttachments.ReadyCount <= 0)))
		{
			return false;
		}
		string text = (line ?? "").Trim();
		if (text.StartsWith(".") || text.StartsWith(","))
		{
			return false;
		}
		Send(text, toChat: true, withPictures ? AskAssistant.AttachedPictures() : null);
		return true;
	}

	/// <summary>
	/// "auto" has a fixed label. Other keys show the catalog label, or the key itself when it is
	/// not in the catalog.
	/// </summary>
	public static string ModelName(string key)
	{
		return key switch
		{
			"auto" => "Auto (MiniMax M3.1 first)", 
			_ => AiModel.Get(key)?.Label ?? key, 
		};
	}

	/// <summary>
	/// Handles the chat command's arguments. With no argument it sends attached pictures if any are
	/// ready and the mode is off, and otherwise toggles the mode. Unrecognized text is sent as a
	/// message together with any attached pictures.
	/// </summary>
	internal static void Command(CommandContext command)
	{
		string rest = command.Rest.Trim();
		switch (rest.ToLowerInvariant())
		{
		case "":
			if (ChatImages.ChatAttachments.ReadyCount > 0 && !ChatMode)
			{
				Send("", toChat: true, AskAssistant.AttachedPictures());
			}
			else
			{
				SetChatMode(!ChatMode);
			}
			break;
		case "on":
			SetChatMode(on: true);
			break;
		case "off":
			SetChatMode(on: false);
			break;
		case "open":
			ClientHub.OpenSection("ai", 4);
			break;
		case "new":
		case "clear":
		case "forget":
			Slash("/new", toChat: true);
			break;
		case "stop":
			Stop();
			break;
		default:
			Send(rest, toChat: true, AskAssistant.AttachedPictures());
			break;
		}
	}
}
