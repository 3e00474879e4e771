/*
 * Draws the Plugin Maker card every frame: a bar with chips and buttons on top, then either the
 * chat transcript or one of the in-card windows, then the input row with attached pictures and the
 * Send button. The chat text is split into Block objects that are cached against
 * PluginAgent.Version and the chat width, so wrapping only reruns when the transcript or the width
 * changes. UI state lives in static fields from one frame to the next: scroll positions, whether
 * the view is pinned to the bottom, the Tab-cycling state of slash commands, the cached list of
 * saved conversations and the pictures waiting to be sent. Draw sizes the input box before the
 * chat so the chat shrinks as the box grows. Sending hands the text and the pictures' data to
 * PluginAgent.Send and then disposes the preview textures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Assistant;
using IxbeLia.Assistant.PluginMaker;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Plugins;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ReLogic.Graphics;
using Terraria.GameContent;
using Terraria.UI;

namespace IxbeLia.Hub
{
	/// <summary>
	/// The "Plugin Maker" card: a chat with the assistant that writes this client's plugins. The work happens
	/// in <see cref="PluginAgent"/>; this card only draws it.
	/// </summary>
	internal static class HubPluginMaker
	{
		/// <summary>
		/// Text scale for prose lines, model labels and conversation titles; Wrap measures at the
		/// same scale, so a wrapped line fits the width it is drawn at.
		/// </summary>
		private const float BodyScale = 0.74f;

		// The agent's working words.
		private static readonly string[] Verbs =
		{
			"Tinkering", "Compiling", "Forging", "Flambeing", "Conjuring", "Smelting", "Hammering", "Wiring",
			"Enchanting", "Reforging", "Brewing", "Whittling", "Debugging", "Spelunking", "Refactoring",
			"Pondering", "status::Crafting", "Soldering", "Summoning", "Mining", "Polishing", "Assembling",
			"Weaving", "Sleuthing", "Noodling", "Percolating", "Shimmering", "Roosting"
		};

		// A newcomer's first ideas: things that would take them a while alone.
		private static readonly string[] Ideas =
		{
			"Make a plugin that shows boxes around chests near me, with a toggle in its tab",
			"Make a DPS meter window for the boss I'm fighting",
			"Make a .heal command that fills my life and mana",
			"Look at my plugins and tell me what each one does"
		};

		// How the agent decides what to do, shown in the help window.
		private static readonly string[] HowItWorks =
		{
			"How it decides what to do: a quick model (the router) reads your message first, with the list of your plugins, the one it worked on last and the goal. It says whether it's small talk or real work, and which plugin it's about. The main model then gets that plugin's files in view.",
			"Edit or create: if you name one of your plugins, or talk about \"my plugin\" / \"it\" right after it worked on one, it edits that one (reads it first, changes only what you asked). It makes a new plugin only when you ask for something none of yours does. If it could be either, it asks. To be sure, name the plugin, or set a /goal.",
			"Each message: it reads, searches the game's API, writes the code, builds it, fixes the errors and turns the plugin on, until it works; then it tells you what it did. Stop once: it stops after the step it's on. Twice: right away.",
			"Models: Auto starts with MiniMax M3.1 (fast) and falls back to the other NVIDIA models, then Groq. Every model of the NVIDIA chain and Groq's Qwen see pictures."
		};

		/// <summary>
		/// The id "pmaker:input" is what other code assigns to HubInput.Focus to give this box the
		/// keyboard; DrawInput replaces the placeholder every frame, depending on whether the agent
		/// is busy.
		/// </summary>
		private static readonly HubTextArea _box = new HubTextArea("pmaker:input") { Placeholder = "Tell it what to make or change...  (/ for commands, Shift+Enter: new line)" };
		/// <summary>
		/// Attached pictures: the key holds the bytes and type sent to the agent, the value is a
		/// preview texture, or null when decoding failed; AddPicture caps the list at five, and
		/// each texture is disposed when its picture is removed or sent.
		/// </summary>
		private static readonly List<KeyValuePair<AskImage, Texture2D>> _pictures = new List<KeyValuePair<AskImage, Texture2D>>();
		/// <summary>
		/// Window.None shows the chat and the command suggestions; any other value draws that
		/// window over the chat area.
		/// </summary>
		private static Window _window = Window.None;
		/// <summary>
		/// Count of blocks when the view was last at the bottom; the blocks beyond it are the "New
		/// (n)" count on the jump button.
		/// </summary>
		private static int _seenCount;
		/// <summary>
		/// One-frame request to scroll to the newest, set after sending or resuming and cleared in
		/// DrawChat.
		/// </summary>
		private static bool _jump;
		/// <summary>
		/// True while the view sits at the end; DrawChat then snaps to the new maximum each frame,
		/// so growing content stays in view.
		/// </summary>
		private static bool _atBottom = true;
		/// <summary>
		/// True while the file dialog is open, which keeps the attach button disabled until the
		/// dialog's callback runs.
		/// </summary>
		private static bool _picking;
		/// <summary>
		/// Tab's state in the last frame, so holding the key counts as one press.
		/// </summary>
		private static bool _tabDown;
		private static float _scroll;
		/// <summary>
		/// Id of the scrollbar being dragged; the chat scrollbar and the window scrollbar share it
		/// and its start value below through ref parameters.
		/// </summary>
		private static string _scrollDrag;
		private static float _scrollDragFrom;

		/// <summary>One block of the chat, measured for its width.</summary>
		private sealed class Block
		{
			public PluginAgent.Entry Entry;
			public List<KeyValuePair<string, bool>> Lines;	// the text split in lines; bool = it's code (drawn as such)
			/// <summary>
			/// Full pixel height including the bottom margin; DrawChat stacks blocks with it and
			/// skips the ones outside the view.
			/// </summary>
			public int Height;
		}

		private static readonly List<Block> _blocks = new List<Block>();
		/// <summary>
		/// Version and width the blocks were built for; Layout rebuilds only when one of them
		/// differs.
		/// </summary>
		private static int _laidVersion = -1;
		private static int _laidWidth;

		private enum Window { None, Model, Settings, Chats, Help }
		/// <summary>
		/// Scroll of the open window, set back to 0 by Toggle.
		/// </summary>
		private static float _windowScroll;
		/// <summary>
		/// Cache of PluginAgent.Saved(); setting it to null makes the next reader reload it, which
		/// happens on opening Conversations, after a delete and before /resume.
		/// </summary>
		private static List<PluginAgent.Conversation> _saved;
		/// <summary>
		/// Id of the conversation whose Delete was clicked once and now shows "Sure?".
		/// </summary>
		private static string _confirmDelete;
		private static string _cycle;		// the value picked with Tab in the command being typed
		private static string _cycleFrom;	// what it was typed from: retyping starts anew
		/// <summary>
		/// -1 means no choice has been written yet, so the first Tab goes to index 0.
		/// </summary>
		private static int _cycleIndex;

		private static HubTheme Theme { get { return HubTheme.Current; } }
		private static DynamicSpriteFont Font { get { return FontAssets.MouseText.Value; } }

		/// <summary>
		/// Short status for the card: "No key" without any key, "Working..." while the agent runs,
		/// otherwise the chosen model's name; settings are loaded first so the model is known.
		/// </summary>
		public static string Summary()
		{
			PluginAiSettings.EnsureLoaded();
			return !PluginAgent.HasAnyKey ? "No key" : (PluginAgent.Busy ? "Working..." : PluginAgent.ModelName(PluginAiSettings.Model));
		}

		public static int Draw(SpriteBatch sb, int x, int y, int width)
		{
			PluginAiSettings.EnsureLoaded();
			// The card claims at least 420 px, and that height is what Draw returns whatever the
			// content.
			int view = Math.Max(420, ClientHub.PageViewHeight - 14);
			int bottom = y + view;

			// The bar above the chat: the conversation, the model, the effort and the goal.
			y = DrawBar(sb, x, y, width);

			// Measured at about the width DrawInput gives the box (less when the Stop button is
			// shown), so each typed line adds height and pushes the chat up.
			int boxHeight = Math.Max(36, _box.Height(width - (PluginAgent.Busy ? 280 : 180)));	// every last typed line fits
			// Space under the chat: the box, 22 px for the hint line, and 64 px for the picture
			// row when pictures are attached.
			int below = boxHeight + 22 + (_pictures.Count > 0 ? 64 : 0);
			// The chat takes what is left, at least 160 px; with a 500 px view, the bar ending 56
			// px down, a 36 px box and no pictures: 500 - 58 - 8 - 56 = 378 px.
			Rectangle chatArea = new Rectangle(x, y, width, Math.Max(160, bottom - below - 8 - y));

			if (_window == Window.None)
			{
				DrawChat(sb, chatArea);
				// Drawn after the chat so the command popup lies over the messages.
				DrawSuggestions(sb, chatArea);
			}
			else DrawWindow(sb, chatArea);

			// The input, the picture buttons and the send.
			DrawInput(sb, x, chatArea.Bottom + 8, width, boxHeight);
			return view;
		}

		// --------------------------------------------------------------------------------- The bar above the chat.

		/// <summary>Buttons to the right, chips to the left.</summary>
		private static int DrawBar(SpriteBatch sb, int x, int y, int width)
		{
			// A fixed 48 px bar; the method returns its bottom plus 8, where the chat area starts.
			Rectangle bar = new Rectangle(x, y, width, 48);
			HubKit.Box(sb, bar, Color.Lerp(Theme.Card, new Color(120, 200, 255), 0.12f) * HubPrefs.Opacity);
			HubIcon.Item(398).Draw(sb, new Rectangle(bar.X + 10, bar.Y + 8, 32, 32), Color.White, 3f, 0f);
			HubKit.Text(sb, "Plugin Maker", bar.X + 50, bar.Y + 5, Color.White, 0.84f, 0f);
			// A null or empty title falls back to the localized "New conversation".
			string title = (PluginAgent.Current.Title ?? "").Length > 0 ? PluginAgent.Current.Title : L10n.T("New conversation");
			HubKit.RawText(sb, Safe(title), bar.X + 50, bar.Y + 27, Theme.Muted, 0.62f, 200f);

			// Chips start 262 px from the left edge; each Chip call returns the x of the next one.
			int chip = bar.X + 262;
			chip = Chip(sb, "pmaker:chip:model", chip, bar.Y + 11, L10n.T("Model") + ": " + (PluginAiSettings.Model == "auto" ? "Auto" : PluginAgent.ModelName(PluginAiSettings.Model)), Window.Model, "Which AI model works (and the ones it falls back to).");
			// The effort chip opens the same Model window as the model chip, where both are set.
			chip = Chip(sb, "pmaker:chip:effort", chip, bar.Y + 11, L10n.T("Effort") + ": " + L10n.T(PluginAiSettings.Effort), Window.Model, "How thorough it is: /effort low | medium | high");
			// Only shown with a goal, cut to 40 characters by PluginAgent.Flat; a click opens
			// Help.
			if (PluginAgent.Goal.Length > 0) Chip(sb, "pmaker:chip:goal", chip, bar.Y + 11, L10n.T("Goal") + ": " + PluginAgent.Flat(PluginAgent.Goal, 40), Window.Help, "The goal of this conversation: it keeps it in mind in every message. /goal clear removes it.");

			// Buttons are placed from the right edge leftwards, 36 px apart.
			int button = bar.Right - 40;
			if (HubKit.IconButton(sb, "pmaker:help", new Rectangle(button, bar.Y + 9, 32, 30), HubIcon.Item(171), "Help: commands and how it works", _window == Window.Help, true)) Toggle(Window.Help);
			button -= 36;
			if (HubKit.IconButton(sb, "pmaker:settings", new Rectangle(button, bar.Y + 9, 32, 30), HubIcon.Item(1344), "Settings", _window == Window.Settings, true)) Toggle(Window.Settings);
			button -= 36;
			// Opens the folder of the plugin last worked on when it exists, else the sources
			// folder (see OpenFolder).
			if (HubKit.IconButton(sb, "pmaker:folder", new Rectangle(button, bar.Y + 9, 32, 30), HubIcon.Item(48), "Open the plugins' folder (Plugins/Sources)", false, true)) OpenFolder(PluginAgent.LastPlugin);
			button -= 36;
			if (HubKit.IconButton(sb, "pmaker:chats", new Rectangle(button, bar.Y + 9, 32, 30), HubIcon.Item(149), "Conversations: resume one or start a new one", _window == Window.Chats, true))
			{
				// Dropping the cache makes the window list the conversations as they are on disk
				// now.
				_saved = null;
				Toggle(Window.Chats);
			}
			button -= 36;
			// Enabled only when the transcript has entries, so an empty conversation is not
			// replaced.
			if (HubKit.IconButton(sb, "pmaker:new", new Rectangle(button, bar.Y + 9, 32, 30), HubIcon.Item(75), "New conversation (this one is saved)", false, PluginAgent.Transcript.Count > 0))
			{
				PluginAgent.New();
				_window = Window.None;
				HubInput.Sound(12);
			}
			return bar.Bottom + 8;
		}

		/// <summary>
		/// Button width for a label: its width at scale 0.78 plus 26 px of padding, or 52 with an
		/// icon; a label measuring 100 px becomes 78 + 26 = 104.
		/// </summary>
		private static int Wide(string label, bool icon = false)
		{
			return (int)HubKit.Measure(label, 0.78f) + (icon ? 52 : 26);
		}

		/// <summary>
		/// A text button sized to its label and tinted while its window is open; a click toggles
		/// that window, and the return value is the x after it plus a 6 px gap.
		/// </summary>
		private static int Chip(SpriteBatch sb, string id, int x, int y, string text, Window window, string tip)
		{
			text = Safe(text);
			int width = Wide(text, false);
			if (HubKit.Button(sb, id, new Rectangle(x, y, width, 26), text, _window == window ? Color.Lerp(Theme.Slot, Theme.Accent, 0.45f) : Theme.Slot, tip, true)) Toggle(window);
			return x + width + 6;
		}

		private static void Toggle(Window window)
		{
			// Clicking the open window's chip or button closes it; any other switches to that
			// window.
			_window = _window == window ? Window.None : window;
			_windowScroll = 0f;
			HubInput.Sound(12);
		}

		// --------------------------------------------------------------------------------- The chat.

		private static void DrawChat(SpriteBatch sb, Rectangle area)
		{
			HubKit.Box(sb, area, Color.Black * 0.22f);
			// 8 px of padding, with 18 more on the right for the scrollbar.
			Rectangle inner = new Rectangle(area.X + 8, area.Y + 8, area.Width - 26, area.Height - 16);

			// Must run before the heights are summed, so _blocks matches the transcript of this
			// frame.
			Layout(inner.Width);
			List<PluginAgent.Entry> entries = PluginAgent.Transcript;
			// 40 extra pixels hold the working line while busy; an empty transcript uses the
			// height of the ideas list instead.
			int total = _blocks.Sum(b => b.Height) + (PluginAgent.Busy ? 40 : 0);
			if (entries.Count == 0) total = DrawEmptyHeight(inner.Width);
			float max = Math.Max(0f, total - inner.Height);

			HubInput.InnerScroll = area;
			// Pinned or asked to jump: the view goes to the end; _atBottom is recomputed below, so
			// a pinned view keeps following new content.
			if (_jump || _atBottom) { _scroll = max; _jump = false; }
			// Setting Wheel to 0 consumes the wheel, so the page around the card does not scroll
			// as well.
			if (HubInput.Wheel != 0 && HubInput.In(area)) { _scroll -= HubInput.Wheel / 2f; HubInput.Wheel = 0; }
			_scroll = MathHelper.Clamp(_scroll, 0f, max);

			float handled = HubKit.Scrollbar(sb, "pmaker:scroll", new Rectangle(area.Right - 14, area.Y + 6, 10, area.Height - 12), _scroll, total, inner.Height, ref _scrollDrag, ref _scrollDragFrom);
			// The scrollbar's value is taken only while this bar is being dragged; otherwise
			// _scroll keeps the wheel and pinning result.
			if (_scrollDrag == "pmaker:scroll") _scroll = handled;

			// A 4 px tolerance still counts a view near the end as at the bottom.
			_atBottom = _scroll >= max - 4f;
			if (_atBottom) _seenCount = _blocks.Count;

			bool clipping = HubInput.Clipping;
			Rectangle outer = HubInput.Clip;
			// Clips to the chat, inside any clip already set, and that outer clip is restored
			// after drawing.
			HubInput.BeginClip(sb, clipping ? Rectangle.Intersect(inner, outer) : inner);
			int sy = inner.Y - (int)_scroll;
			if (entries.Count == 0) DrawEmpty(sb, inner.X, sy, inner.Width);
			foreach (Block block in _blocks)
			{
				// Only blocks overlapping the view are drawn, but sy advances for all of them so
				// positions stay right.
				if (sy + block.Height >= inner.Y && sy <= inner.Bottom) DrawBlock(sb, block, inner.X, sy, inner.Width);
				sy += block.Height;
			}
			if (PluginAgent.Busy) DrawWorking(sb, inner.X, sy + 4, inner.Width);
			HubInput.EndClip(sb);
			if (clipping) HubInput.BeginClip(sb, outer);

			// The jump button shows once the view is over 30 px above the end; with 12 blocks and
			// 9 seen it reads "New (3)" in the accent colour.
			if (!_atBottom && max - _scroll > 30f)
			{
				int unseen = Math.Max(0, _blocks.Count - _seenCount);
				string label = unseen > 0 ? L10n.T("New") + " (" + unseen + ")" : L10n.T("Bottom");
				if (HubKit.Button(sb, "pmaker:tobottom", new Rectangle(area.Right - 20 - Wide(label, false), area.Bottom - 34, Wide(label, false), 26), label, unseen > 0 ? Color.Lerp(Theme.Slot, Theme.Accent, 0.5f) : Theme.Slot, "Scroll to the newest", true)) _jump = true;
			}
		}

		private static void Layout(int width)
		{
			// Nothing changed since the last layout: the cached blocks stay.
			if (_laidVersion == PluginAgent.Version && _laidWidth == width) return;
			_laidVersion = PluginAgent.Version;
			_laidWidth = width;
			_blocks.Clear();
			foreach (PluginAgent.Entry entry in PluginAgent.Transcript)
			{
				Block block = new Block { Entry = entry };
				if (entry.Kind == PluginAgent.EntryKind.Summary || entry.Kind == PluginAgent.EntryKind.At)
				{
					// Summary and At entries take one fixed small line and have no Lines.
					block.Height = 22;	// one small line, between messages
				}
				else
				{
					// User bubbles are indented 60 px, the others stop 30 px short of the right,
					// and 24 px go to padding; at width 600 user text gets 516 px, other text 546.
					int textWidth = (entry.Kind == PluginAgent.EntryKind.User ? width - 60 : width - 30) - 24;
					block.Lines = LayoutText(entry.Text, textWidth);
					// 30 px for the name, 18 per code line, 20 per prose line, then 8 of padding
					// and 8 of margin; 3 prose and 2 code lines give 30 + 60 + 36 + 16 = 142.
					block.Height = 30 + block.Lines.Sum(l => l.Value ? 18 : 20) + 8 + 8;	// name, lines, gap, margin
				}
				_blocks.Add(block);
			}
		}

		private static void DrawBlock(SpriteBatch sb, Block block, int x, int y, int width)
		{
			PluginAgent.Entry entry = block.Entry;
			// The bubbles get Height - 8, leaving the 8 px margin between blocks.
			switch (entry.Kind)
			{
				case PluginAgent.EntryKind.User:
					// Detail, when set, is shown in parentheses after "You".
					Bubble(sb, entry.Detail != null ? L10n.T("You") + "  (" + entry.Detail + ")" : L10n.T("You"), block.Lines, x + 60, y, width - 60, block.Height - 8, Color.Lerp(Theme.Card, Theme.Accent, 0.22f), Theme.Accent);
					break;
				case PluginAgent.EntryKind.Assistant:
					Bubble(sb, "Plugin Maker", block.Lines, x, y, width - 30, block.Height - 8, Theme.Card, new Color(150, 220, 255));
					break;
				case PluginAgent.EntryKind.Error:
					Bubble(sb, L10n.T("Error"), block.Lines, x, y, width - 30, block.Height - 8, Color.Lerp(Theme.Card, new Color(200, 60, 60), 0.25f), new Color(255, 150, 140));
					break;
				case PluginAgent.EntryKind.Step:
					// Step entries are one line with a dot: red and a reddish text when Failed,
					// green otherwise.
					Color dot = entry.Failed ? new Color(240, 110, 100) : new Color(120, 220, 140);
					HubKit.Fill(sb, new Rectangle(x + 14, y + 8, 6, 6), dot);
					string line = Safe(entry.Text) + (entry.Detail != null ? "   " + Safe(entry.Detail) : "");
					HubKit.RawText(sb, line, x + 28, y + 1, entry.Failed ? new Color(240, 160, 150) : Theme.Muted, 0.66f, width - 40);
					break;
				default:
					// Summary, At and any other kind: one small yellowish line.
					HubKit.RawText(sb, Safe(entry.Text), x + 28, y + 1, new Color(200, 190, 140), 0.64f, width - 40);
					break;
			}
		}

		/// <summary>
		/// Draws the box and the name, then the lines from 28 px down, advancing 18 per code line
		/// and 20 per prose line as Layout counted, so the text fills the height it was given.
		/// </summary>
		private static void Bubble(SpriteBatch sb, string who, List<KeyValuePair<string, bool>> lines, int x, int y, int width, int height, Color back, Color name)
		{
			HubKit.Box(sb, new Rectangle(x, y, width, height), back * HubPrefs.Opacity);
			HubKit.RawText(sb, Safe(who), x + 12, y + 7, name, 0.72f, 0f);

			int ty = y + 28;
			int i = 0;
			while (i < lines.Count)
			{
				if (lines[i].Value)	// a code block: grey background, monospace, indented lines as they are
				{
					// Consecutive code lines are collected so one dark backdrop of count * 18 + 4
					// px covers them all.
					int start = i;
					while (i < lines.Count && lines[i].Value) i++;
					HubKit.Fill(sb, new Rectangle(x + 10, ty - 2, width - 20, (i - start) * 18 + 4), Color.Black * 0.35f);
					for (int j = start; j < i; j++) { HubKit.RawText(sb, lines[j].Key, x + 16, ty, new Color(210, 225, 190), 0.64f, width - 32); ty += 18; }
				}
				else
				{
					string text = lines[i].Key;
					Color color = Color.White;
					if (text.StartsWith("#")) { text = text.TrimStart('#', ' '); color = new Color(255, 225, 150); }	// a heading reads as one
					HubKit.RawText(sb, text, x + 12, ty, color, BodyScale, 0f);
					ty += 20;
					i++;
				}
			}
		}

		/// <summary>A message in lines, code blocks kept apart and not wrapped.</summary>
		private static List<KeyValuePair<string, bool>> LayoutText(string text, int width)
		{
			List<KeyValuePair<string, bool>> lines = new List<KeyValuePair<string, bool>>();
			// Each fence line flips the code state and is itself dropped; a fence left open makes
			// the rest of the message code.
			bool code = false;
			foreach (string line in Safe(text).Replace("\r", "").Split('\n'))
			{
				if (line.TrimStart().StartsWith("```")) { code = !code; continue; }
				// Code lines are kept whole, not wrapped, with tabs as four spaces; Bubble cuts
				// their drawing at the bubble's width.
				if (code) { lines.Add(new KeyValuePair<string, bool>(line.Replace("\t", "    "), true)); continue; }
				string prose = line.Replace("**", "").Replace("`", "");	// light markdown: the emphasis marks and code spans go
				// A "* " bullet is shown as "- ".
				if (prose.TrimStart().StartsWith("* ")) prose = "- " + prose.TrimStart().Substring(2);
				foreach (string wrapped in Wrap(prose, width, BodyScale)) lines.Add(new KeyValuePair<string, bool>(wrapped, false));
			}
			while (lines.Count > 0 && !lines[lines.Count - 1].Value && lines[lines.Count - 1].Key.Trim().Length == 0) lines.RemoveAt(lines.Count - 1);
			// Trailing blank prose lines were removed just above, so a bubble does not end in
			// empty space.
			return lines;
		}

		private static IEnumerable<string> Wrap(string line, int width, float scale)
		{
			// A line that fits, the empty one included, comes back as is, which keeps blank lines
			// between paragraphs.
			if (Font.MeasureString(line).X * scale <= width) { yield return line; yield break; }
			StringBuilder current = new StringBuilder();
			foreach (string word in line.Split(' '))
			{
				string trial = current.Length == 0 ? word : current + " " + word;
				// Greedy wrap by words; the Length check always places the first word, so a word
				// wider than the width gets a line of its own.
				if (Font.MeasureString(trial).X * scale > width && current.Length > 0) { yield return current.ToString(); current.Clear().Append(word); }
				else current.Clear().Append(trial);
			}
			if (current.Length > 0) yield return current.ToString();
		}

		/// <summary>Only what the game's font can draw (the user's text can hold arrows or symbols: nothing crashes).</summary>
		private static string Safe(string text)
		{
			text = ChatText.Plain(text ?? "");	// no tags left from the model's chat answers
			StringBuilder sb = new StringBuilder(text.Length);
			DynamicSpriteFont font = Font;
			// Newline and tab are kept even when the font lacks them, since LayoutText splits and
			// expands on them; surrogate halves and other unsupported characters are dropped.
			foreach (char c in text) if (c == '\n' || c == '\t' || (!char.IsSurrogate(c) && font.IsCharacterSupported(c))) sb.Append(c);
			return sb.ToString();
		}

		/// <summary>"Crafting..." with the lime sparkles of assistant replies, the elapsed time and a way to play.</summary>
		private static void DrawWorking(SpriteBatch sb, int x, int y, int width)
		{
			double elapsed = (DateTime.Now - PluginAgent.StartedAt).TotalSeconds;
			// The verb changes every 2.6 s, stepping 5 places through Verbs; at 6 s the index is 2
			// * 5 % 28 = 10, "Brewing", and since 5 and 28 share no factor every verb comes up
			// before one repeats.
			string verb = L10n.T(PluginAgent.Stopping ? "Stopping" : Verbs[(int)(elapsed / 2.6) * 5 % Verbs.Length]) + "...";
			Color color = AskAssistant.StatusColor;
			Vector2 lamp = new Vector2(x + 16, y + 11);
			double clock = Terraria.Main.timeForVisualEffects;
			// pulse swings between 0.44 and 1.0 on the game's visual clock and spin grows with it.
			float pulse = 0.72f + 0.28f * (float)Math.Sin(clock * 0.11);
			float spin = (float)(clock * 0.02);
			// Four one-pixel strips rotated 45 degrees apart and scaled by pulse draw the
			// twinkling star, each at least 1.5 px thick.
			for (int i = 0; i < 4; i++)
				sb.Draw(Terraria.GameContent.TextureAssets.MagicPixel.Value, lamp, new Rectangle(0, 0, 1, 1), color, spin + i * (float)(Math.PI / 4f), new Vector2(0.5f, 0.5f), new Vector2(16f * pulse, Math.Max(1.5f, 2.6f * pulse)), SpriteEffects.None, 0f);
			HubKit.RawText(sb, verb, x + 32, y + 1, color, 0.8f, 0f);
			// The hover area spans the star and the verb; a click runs Tetris.Open.
			if (HubInput.In(new Rectangle(x, y, 40 + (int)(Font.MeasureString(verb).X * 0.8f), 24)) && HubInput.Hover("pmaker:tetris", "Play Tetris while you wait")) { Tetris.Open(); HubInput.Sound(12); }	// the lamp or the words, both work
			// The step count is only added once there is a step.
			string stats = "(" + AskStatus.Stats(DateTime.Now - PluginAgent.StartedAt, PluginAgent.Tokens) + (PluginAgent.StepCount > 0 ? " · " + PluginAgent.StepCount + " steps" : "") + " · " + PluginAgent.ModelLabel + ")";
			// Placed just after the verb's measured width, plus 10 px.
			HubKit.RawText(sb, Safe(stats), x + 32 + Font.MeasureString(verb).X * 0.8f + 10f, y + 4, new Color(150, 150, 160), 0.64f, width - 260);
		}

		private static int DrawEmptyHeight(int width)
		{
			// Matches DrawEmpty: 36 px of intro text and 34 px per idea, plus slack; with four
			// ideas, 196 px.
			return 60 + Ideas.Length * 34;
		}

		private static void DrawEmpty(SpriteBatch sb, int x, int y, int width)
		{
			HubKit.Text(sb, "Tell it what you want, like you'd tell a programmer friend: it writes the plugin, compiles it and turns it on. Type / for commands. Some ideas:", x + 4, y + 6, Theme.Muted, 0.7f, width - 8);
			int top = y + 36;
			foreach (string idea in Ideas)
			{
				string label = L10n.T(idea);
				// The id comes from the idea's hash so each button is distinct; the width fits the
				// text plus 44 px for the icon, up to the chat's width.
				if (HubKit.Button(sb, "pmaker:idea:" + idea.GetHashCode(), new Rectangle(x + 4, top, Math.Min(width - 8, (int)(Font.MeasureString(label).X * 0.68f) + 44), 28), idea, Theme.Slot, "Click to write it in the box below.", true, HubIcon.Item(75)))
				{
					// Fills the box and focuses it instead of sending, so the idea can be edited
					// first.
					_box.SetText(label);
					HubInput.Focus = "pmaker:input";
				}
				top += 34;
			}
		}

		// --------------------------------------------------------------------------------- The slash commands and the model menu.

		/// <summary>While you type a command: a list you pick with the mouse, or with Tab writing the first match.</summary>
		private static void DrawSuggestions(SpriteBatch sb, Rectangle area)
		{
			// Edge detection: pressed is true only in the frame Tab goes down.
			bool tab = Terraria.Main.keyState.IsKeyDown(Keys.Tab);
			bool pressed = tab && !_tabDown;
			_tabDown = tab;
			string typed = _box.Text;
			// Suggestions are only for single-line text starting with "/"; anything else ends a
			// Tab cycle.
			if (!typed.StartsWith("/") || typed.Contains("\n")) { _cycle = null; return; }
			int space = typed.IndexOf(' ');
			// After a space the text is a command and an argument, and the command's choices are
			// listed instead.
			if (space > 0) { DrawChoices(sb, area, typed.Substring(0, space), typed.Substring(space + 1), pressed); return; }
			_cycle = null;
			// Commands whose name starts with the text, ignoring case; "/" alone lists them all.
			List<PluginAgent.SlashCommand> shown = PluginAgent.Commands.Where(c => c.Name.StartsWith(typed, StringComparison.OrdinalIgnoreCase)).ToList();
			if (shown.Count == 0) return;
			// Tab writes the first match with a space, so the next frame shows that command's
			// choices.
			if (pressed && HubInput.Focus == "pmaker:input") { _box.SetText(shown[0].Name + " "); return; }	// Tab completes the command
			int rowHeight = 26;
			int height = shown.Count * rowHeight + 10;
			// The popup grows upward from the chat's bottom, at most 620 px wide.
			Rectangle back = new Rectangle(area.X + 8, area.Bottom - height - 6, Math.Min(area.Width - 30, 620), height);
			HubKit.Box(sb, back, Color.Lerp(Theme.Card, Color.Black, 0.25f));
			int y = back.Y + 5;
			foreach (PluginAgent.SlashCommand command in shown)
			{
				Rectangle row = new Rectangle(back.X + 4, y, back.Width - 8, rowHeight - 2);
				if (HubInput.In(row))
				{
					HubKit.Fill(sb, row, Color.White * 0.08f);
					// A click writes the command and returns focus to the box.
					if (HubInput.Hover("pmaker:slash:" + command.Name, null)) { _box.SetText(command.Name + " "); HubInput.Focus = "pmaker:input"; }
				}
				HubKit.RawText(sb, command.Name + (command.Args.Length > 0 ? " " + command.Args : ""), row.X + 6, row.Y + 3, new Color(150, 220, 255), 0.68f, 0f);
				HubKit.Text(sb, command.Help, row.X + 230, row.Y + 3, Theme.Muted, 0.64f, row.Width - 236);
				y += rowHeight;
			}
		}

		/// <summary>The choices of a command (effort, models, goal, rewind, conversations), gone through with Tab like the commands.</summary>
		private static List<KeyValuePair<string, string>> Choices(string command)
		{
			string name = command.ToLowerInvariant();
			List<KeyValuePair<string, string>> rows = new List<KeyValuePair<string, string>>();
			// Fixed effort levels, written as the argument.
			if (name == "/effort") { rows.Add(new KeyValuePair<string, string>("low", "Quick, few checks")); rows.Add(new KeyValuePair<string, string>("medium", "Balanced")); rows.Add(new KeyValuePair<string, string>("high", "Thorough, slower")); }
			else if (name == "/model")
			{
				rows.Add(new KeyValuePair<string, string>("auto", "MiniMax M3.1 first, then the other NVIDIA models, then Groq"));
				// One row per catalog model by label, noting when its provider has no key.
				foreach (AiModel model in AiModel.Catalog) rows.Add(new KeyValuePair<string, string>(model.Label, (model.Provider.HasKey ? "" : "(needs a " + model.Provider.Name + " key) ") + model.Speed + (model.Sees ? ", sees pictures" : "")));
			}
			else if (name == "/goal") rows.Add(new KeyValuePair<string, string>("clear", "Removes the goal"));
			else if (name == "/rewind")
			{
				rows.Add(new KeyValuePair<string, string>("1", "Before your last message (files too)"));
				rows.Add(new KeyValuePair<string, string>("2", "Before your last two messages"));
				rows.Add(new KeyValuePair<string, string>("3", "Before your last three messages"));
				rows.Add(new KeyValuePair<string, string>("1 chat", "Only the conversation; files stay as they are"));
			}
			else if (name == "/resume")
			{
				// Loaded once and kept in the cache until something drops it.
				if (_saved == null) _saved = PluginAgent.Saved();
				int number = 1;
				// Leaves out the current conversation, takes at most 12 and numbers them from 1;
				// the number is what goes after /resume.
				foreach (PluginAgent.Conversation conversation in _saved.Where(c => c.Id != PluginAgent.Current.Id).Take(12))
				{
					rows.Add(new KeyValuePair<string, string>(number.ToString(), conversation.Title + "  (" + conversation.Updated.ToString("MMM d HH:mm") + ")"));
					number++;
				}
			}
			return rows;
		}

		/// <summary>Tab over the choices of a command, or pick one with the mouse.</summary>
		private static void DrawChoices(SpriteBatch sb, Rectangle area, string command, string arg, bool tab)
		{
			List<KeyValuePair<string, string>> choices = Choices(command);
			if (choices.Count == 0) return;
			string written = command + " " + arg;
			// _cycle holds the text Tab last wrote; when the box differs the user typed, so the
			// filter restarts from the typed argument and the index goes back to -1.
			if (_cycle != written) { _cycle = null; _cycleFrom = arg; _cycleIndex = -1; }
			// A case-insensitive substring match on _cycleFrom, not on the written choice, so
			// cycling does not narrow the list: "/effort " with no argument Tabs through low,
			// medium, high, low.
			List<KeyValuePair<string, string>> shown = choices.Where(c => c.Key.IndexOf(_cycleFrom ?? "", StringComparison.OrdinalIgnoreCase) >= 0).ToList();
			if (shown.Count == 0) return;
			if (tab && HubInput.Focus == "pmaker:input")
			{
				// Wraps to the first choice after the last.
				_cycleIndex = (_cycleIndex + 1) % shown.Count;
				_cycle = command + " " + shown[_cycleIndex].Key;
				_box.SetText(_cycle);
				return;
			}
			// At most 10 rows are drawn, though Tab goes through all of the filtered choices.
			int count = Math.Min(shown.Count, 10);
			int height = count * 26 + 10;
			Rectangle back = new Rectangle(area.X + 8, area.Bottom - height - 6, Math.Min(area.Width - 30, 620), height);
			HubKit.Box(sb, back, Color.Lerp(Theme.Card, Color.Black, 0.25f));
			int y = back.Y + 5;
			for (int i = 0; i < count; i++)
			{
				KeyValuePair<string, string> choice = shown[i];
				Rectangle row = new Rectangle(back.X + 4, y, back.Width - 8, 24);
				bool selected = i == _cycleIndex;
				// The choice Tab picked gets a stronger tint than the hovered one.
				if (selected || HubInput.In(row)) HubKit.Fill(sb, row, Color.White * (selected ? 0.14f : 0.08f));
				if (HubInput.In(row) && HubInput.Hover("pmaker:choice:" + i, null)) { _box.SetText(command + " " + choice.Key); HubInput.Focus = "pmaker:input"; }
				HubKit.RawText(sb, Safe(choice.Key), row.X + 6, row.Y + 3, new Color(150, 220, 255), 0.68f, 220f);
				HubKit.RawText(sb, Safe(choice.Value), row.X + 230, row.Y + 3, Theme.Muted, 0.64f, row.Width - 236);
				y += 26;
			}
		}

		// --------------------------------------------------------------------------------- The input, the send and the pictures.

		private static void DrawInput(SpriteBatch sb, int x, int y, int width, int boxHeight)
		{
			// The picture row sits above the box and moves it down 64 px.
			if (_pictures.Count > 0) y = DrawPictures(sb, x, y);

			bool busy = PluginAgent.Busy;
			Color sendColor = Theme.On * 0.6f;
			// Two picture buttons and Send take 176 px; the Stop button adds 100.
			int buttons = 176 + (busy ? 100 : 0);
			Rectangle box = new Rectangle(x, y, width - buttons, boxHeight);
			_box.Placeholder = busy ? "Write more (it reads it when it finishes)..." : "Tell it what to make or change...  (/ for commands, Shift+Enter: new line)";
			// An empty input history is filled from the conversation's user messages, so the
			// history works after resuming.
			if (_box.HistoryEmpty) foreach (PluginAgent.Entry entry in PluginAgent.Transcript.Where(e => e.Kind == PluginAgent.EntryKind.User)) _box.Remember(entry.Text);
			// Rewound text goes into the box once and is cleared so it is not put back next frame.
			if (PluginAgent.Rewound != null) { _box.SetText(PluginAgent.Rewound); PluginAgent.Rewound = null; HubInput.Focus = "pmaker:input"; }
			_box.Draw(sb, box);
			if (_box.PastedNothing) PastePicture(true);	// Ctrl+V saw only text, and there might be a picture

			int bx = box.Right + 6;
			// The buttons follow the box's last line as the box grows.
			int by = box.Y + box.Height - 34;	// the row with the last line of the box
			// Disabled while the dialog is open or five pictures are attached.
			if (HubKit.IconButton(sb, "pmaker:pic", new Rectangle(bx, by + 2, 34, 30), HubIcon.Item(3059), _picking ? "Choosing..." : "Attach pictures (a screenshot of an error, the window you want...)", false, !_picking && _pictures.Count < 5)) PickPictures();
			bx += 40;
			if (HubKit.IconButton(sb, "pmaker:paste", new Rectangle(bx, by + 2, 34, 30), HubIcon.Item(149), "Paste the picture you copied (also Ctrl+V while writing here)", false, _pictures.Count < 5)) PastePicture(false);
			bx += 40;

			if (busy)
			{
				// The first press asks for a stop after the current step; once Stopping, the label
				// and tip change and the next press stops at once.
				if (HubKit.Button(sb, "pmaker:stop", new Rectangle(bx, by, Math.Max(94, Wide("Stop now", false)), 34), PluginAgent.Stopping ? "Stop now" : "Stop", new Color(160, 60, 60), PluginAgent.Stopping ? "Stops right now, even in the middle of a step." : "Stops after the step it's on (press again to stop right now).", true))
				{
					PluginAgent.Stop();
					HubInput.Sound(11);
				}
				bx += 100;
			}

			// Sending needs some text or a picture.
			bool can = _box.Text.Trim().Length > 0 || _pictures.Count > 0;
			bool ctrlEnter = _box.Submitted;
			// The single | and & evaluate both sides, so the Send button is drawn even when Enter
			// submitted; can still blocks an empty send.
			if ((HubKit.Button(sb, "pmaker:send", new Rectangle(bx, by, 92, 34), "Send", sendColor, "Enter sends too (Shift+Enter: a new line).", can) | ctrlEnter) & can)
			{
				string text = _box.Text;
				_box.Remember(text);
				_box.SetText("");
				// These three exact commands only open a window here and never reach the agent;
				// "/model auto" with an argument is sent.
				if (text.Trim() == "/model") _window = Window.Model;
				else if (text.Trim() == "/resume") { _saved = null; _window = Window.Chats; }
				else if (text.Trim() == "/help") _window = Window.Help;
				else
				{
					// The agent gets the pictures' data; ClearPictures then disposes only the
					// previews.
					PluginAgent.Send(text, false, _pictures.Select(p => p.Key).ToList());
					ClearPictures();
					_window = Window.None;
					// Comes after Send so the new message is shown.
					_jump = true;	// and the chat goes to the newest, wherever it was scrolled to
				}
				HubInput.Sound(12);
			}
			HubKit.Text(sb, "Enter: send   Shift+Enter: new line   /: commands (Tab completes)   Ctrl+V: paste text or a picture   In the game chat: .pai (Plugin Maker mode)", x + 2, box.Bottom + 5, Theme.Muted, 0.6f, width);
		}

		private static int DrawPictures(SpriteBatch sb, int x, int y)
		{
			int left = x;
			for (int i = 0; i < _pictures.Count; i++)
			{
				Rectangle slot = new Rectangle(left, y, 76, 56);
				HubKit.Slot(sb, slot, Theme.Slot);
				Texture2D texture = _pictures[i].Value;
				if (texture != null && !texture.IsDisposed)
				{
					// The preview fits the slot less 3 px on each side, keeping its aspect:
					// 1920x1080 scales by min(70/1920, 50/1080) to 70x39.
					float scale = Math.Min((slot.Width - 6f) / texture.Width, (slot.Height - 6f) / texture.Height);
					int drawWidth = (int)(texture.Width * scale), drawHeight = (int)(texture.Height * scale);
					sb.Draw(texture, new Rectangle(slot.Center.X - drawWidth / 2, slot.Center.Y - drawHeight / 2, drawWidth, drawHeight), Color.White);
				}
				else HubIcon.Item(3059).Draw(sb, new Rectangle(slot.X + 20, slot.Y + 10, 36, 36), Color.White, 2f, 0f);
				// Removing disposes the preview and leaves the loop, since the later indices have
				// shifted.
				if (HubKit.Button(sb, "pmaker:picx" + i, new Rectangle(slot.Right - 18, slot.Y + 2, 16, 16), "x", new Color(150, 60, 60), "Take it out"))
				{
					_pictures[i].Value?.Dispose();
					_pictures.RemoveAt(i);
					break;
				}
				left += slot.Width + 6;
			}
			HubKit.RawText(sb, _pictures.Count + " / " + 5, left + 6, y + 20, Theme.Muted, 0.66f, 0f);
			// Returns 64 px down, the same 64 Draw reserves for this row.
			return y + 64;
		}

		private static void AddPicture(byte[] data, string type)
		{
			// Null or empty data, or five pictures already, and nothing is added.
			if (data == null || data.Length == 0 || _pictures.Count >= 5) return;
			Texture2D texture = null;
			// The preview is optional; when decoding fails the bytes are still attached.
			try { using (MemoryStream stream = new MemoryStream(data)) texture = Texture2D.FromStream(Terraria.Main.instance.GraphicsDevice, stream); }
			catch { /* A format the game can't decode: still attached, without a preview. */ }
			// The raw bytes go to the agent with their MIME type.
			_pictures.Add(new KeyValuePair<AskImage, Texture2D>(new AskImage { Data = data, Type = type }, texture));
			HubInput.Sound(12);
		}

		private static void ClearPictures()
		{
			foreach (KeyValuePair<AskImage, Texture2D> pair in _pictures) pair.Value?.Dispose();
			_pictures.Clear();
		}

		/// <summary>
		/// quiet comes from Ctrl+V: with no image in the clipboard it stays silent, because the
		/// paste was most likely text; any exception is logged.
		/// </summary>
		private static void PastePicture(bool quiet)
		{
			try
			{
				byte[] png = Desktop.ClipboardPng();
				if (png == null) { if (!quiet) ClientChat.Error("There's no picture in the clipboard (copy one first, or use the picture button)."); return; }
				AddPicture(png, "image/png");
			}
			catch (Exception exception) { ClientLog.LogException(exception); }
		}

		private static void PickPictures()
		{
			_picking = true;
			// Multi-select dialog; the callback adds at most five files (AddPicture caps the total
			// too), with png and gif by extension and any other as jpeg.
			Desktop.OpenFiles("Pictures for the Plugin Maker", new[] { new FileFilter("Pictures", ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp"), new FileFilter("All files", "*") }, true, Desktop.Pictures, picked =>
			{
				// Cleared in the callback, which re-enables the attach button.
				_picking = false;
				foreach (string path in (picked ?? new string[0]).Take(5))
					try
					{
						string extension = Path.GetExtension(path).ToLowerInvariant();
						AddPicture(File.ReadAllBytes(path), extension == ".png" ? "image/png" : extension == ".gif" ? "image/gif" : "image/jpeg");
					}
					catch (Exception exception) { ClientLog.LogException(exception); }
			});
		}

		// --------------------------------------------------------------------------------- The windows (inside the card).

		/// <summary>
		/// Model, settings, conversations or help, drawn over the chat, with a scroll bar when their content is
		/// longer than the card.
		/// </summary>
		private static void DrawWindow(SpriteBatch sb, Rectangle area)
		{
			HubKit.Box(sb, area, Color.Lerp(Theme.Card, Color.Black, 0.15f) * HubPrefs.Opacity);
			string title = _window == Window.Model ? "Model & effort" : _window == Window.Settings ? "Settings" : _window == Window.Chats ? "Conversations" : "Help";
			HubKit.Text(sb, title, area.X + 14, area.Y + 10, Theme.Accent, 0.86f, 0f);
			string back = "Back to chat";
			// Closing returns at once, so the window's content is not drawn in this frame.
			if (HubKit.Button(sb, "pmaker:close", new Rectangle(area.Right - 18 - Wide(back, false), area.Y + 8, Wide(back, false), 28), back, Theme.Slot, null)) { _window = Window.None; HubInput.Sound(11); return; }

			Rectangle page = new Rectangle(area.X + 14, area.Y + 46, area.Width - 40, area.Height - 56);
			// Each window's content height decides the scroll range; Settings uses a fixed 300.
			int content = _window == Window.Model ? ModelWindowHeight(page.Width) : _window == Window.Settings ? 300 : _window == Window.Chats ? ChatsWindowHeight() : HelpWindowHeight(page.Width);
			float max = Math.Max(0f, content - page.Height);
			HubInput.InnerScroll = area;
			if (HubInput.Wheel != 0 && HubInput.In(area)) { _windowScroll -= HubInput.Wheel / 2f; HubInput.Wheel = 0; }
			_windowScroll = MathHelper.Clamp(_windowScroll, 0f, max);
			// Unlike the chat, the scrollbar's value is taken every frame.
			_windowScroll = HubKit.Scrollbar(sb, "pmaker:wscroll", new Rectangle(area.Right - 14, page.Y, 10, page.Height), _windowScroll, content, page.Height, ref _scrollDrag, ref _scrollDragFrom);

			bool clipping = HubInput.Clipping;
			Rectangle outer = HubInput.Clip;
			HubInput.BeginClip(sb, clipping ? Rectangle.Intersect(page, outer) : page);
			int y = page.Y - (int)_windowScroll;	// the window's content scrolls as a whole, inside the card's clip
			if (_window == Window.Model) DrawModelWindow(sb, page.X, y, page.Width);
			else if (_window == Window.Settings) DrawSettingsWindow(sb, page.X, y, page.Width);
			else if (_window == Window.Chats) DrawChatsWindow(sb, page.X, y, page.Width);
			else DrawHelpWindow(sb, page.X, y, page.Width);
			HubInput.EndClip(sb);
			if (clipping) HubInput.BeginClip(sb, outer);
		}

		// --------------------------------------------------------------------------------- The window: model and effort.

		private static int ModelWindowHeight(int width)
		{
			// 184 px for the effort part and the Auto row, 40 per provider heading and 46 per
			// model row (42 + 4), plus 30.
			return 184 + AiProvider.All.Length * 40 + AiModel.Catalog.Length * 46 + 30;
		}

		private static void DrawModelWindow(SpriteBatch sb, int x, int y, int width)
		{
			HubKit.Text(sb, "Effort", x, y + 4, Color.White, 0.76f, 0f);
			int scroll = x + 90;
			string[] tips = { "Quick: few steps, short answers.", "Balanced.", "Thorough: reads more, double-checks, polishes. Slower." };
			for (int i = 0; i < PluginAiSettings.Efforts.Length; i++)
			{
				string effort = PluginAiSettings.Efforts[i];
				bool chosen = PluginAiSettings.Effort == effort;
				// A click saves at once.
				if (HubKit.Button(sb, "pmaker:effort:" + effort, new Rectangle(scroll, y, 96, 28), effort, chosen ? Color.Lerp(Theme.Slot, Theme.Accent, 0.5f) : Theme.Slot, tips[i])) { PluginAiSettings.Effort = effort; PluginAiSettings.Save(); HubInput.Sound(12); }
				scroll += 102;
			}
			y += 34;
			foreach (string line in HubKit.Wrap("Low: quick, few checks. High: reads more, double-checks and polishes (slower). Groq's Qwen and GPT-OSS also think less or more.", width - 90, 0.62f, 2))
			{
				HubKit.Text(sb, line, x + 90, y, Theme.Muted, 0.62f, 0f);
				y += 16;
			}

			y += 12;
			// The Auto row is tall (56 px) and always selectable.
			y = ModelRow(sb, "auto", "Auto", "MiniMax M3.1 first; when it fails: DeepSeek V4.1, Mistral Large 4, Step 5, GLM 5.3 (all NVIDIA), then Groq's Qwen and GPT-OSS.", "", true, true, x, y, width);
			y += 10;
			foreach (AiProvider provider in AiProvider.All)
			{
				// Without a key a provider's models are drawn dimmed and can't be picked.
				bool configured = provider.HasKey;
				HubKit.Text(sb, provider.Name, x, y + 10, Theme.Accent, 0.76f, 0f);
				HubKit.Text(sb, configured ? (provider == AiProvider.Groq && AiAssistant.ApiKey == "YOUR_SHARED_GROQ_API_KEY" ? "shared key" : "your key") : "no key", x + 110, y + 12, configured ? Theme.On : Theme.Muted, 0.64f, 0f);
				// Jumps to the hub's AI section, where the key is entered.
				if (!configured && HubKit.Button(sb, "pmaker:addkey:" + provider.Id, new Rectangle(x + 200, y + 6, 110, 26), "Add key", Theme.Slot, "AI Assistant > Connection")) ClientHub.OpenSection("ai", 3);
				y += 40;
				foreach (AiModel model in AiModel.Catalog.Where(m => m.Provider == provider))
					y = ModelRow(sb, model.Key, model.Label, model.Note, model.Speed + (model.Sees ? "   sees pictures" : "") + (model.HasEffort ? "   effort" : ""), configured, false, x, y, width);
			}
		}

		/// <summary>
		/// One selectable row: half-transparent and not hoverable when unusable; a click saves the
		/// model and calls PluginAgent.ModelChanged; returns the bottom plus 4 px.
		/// </summary>
		private static int ModelRow(SpriteBatch sb, string key, string label, string note, string facts, bool usable, bool tall, int x, int y, int width)
		{
			Rectangle row = new Rectangle(x, y, width, tall ? 56 : 42);
			bool selected = PluginAiSettings.Model == key;
			bool hovered = usable && HubInput.In(row) && HubInput.Visible(row);
			HubKit.Box(sb, row, (selected ? Color.Lerp(Theme.Slot, Theme.Accent, 0.35f) : hovered ? Theme.CardHover : Theme.Card) * (usable ? 1f : 0.5f));
			HubKit.Fill(sb, new Rectangle(row.X + 10, row.Y + 15, 10, 10), selected ? Theme.Accent : Theme.Slot);
			HubKit.RawText(sb, Safe(label), row.X + 30, row.Y + 5, usable ? Color.White : Theme.Muted, BodyScale, 0f);
			if (facts.Length > 0) HubKit.Text(sb, facts.Trim(), row.X + 290, row.Y + 7, new Color(160, 200, 160), 0.62f, width - 300);
			if (!string.IsNullOrEmpty(note)) HubKit.Text(sb, note, row.X + 30, row.Y + 24, Theme.Muted, 0.6f, width - 40);
			if (hovered && HubInput.Hover("pmaker:model:" + key))
			{
				PluginAiSettings.Model = key;
				PluginAiSettings.Save();
				PluginAgent.ModelChanged();
				HubInput.Sound(12);
			}
			return row.Bottom + 4;
		}

		// --------------------------------------------------------------------------------- The window: settings.

		private static void DrawSettingsWindow(SpriteBatch sb, int x, int y, int width)
		{
			// Seven 40 px rows come to 280 px, within the 300 DrawWindow reserves for this window.
			Switch(sb, "pmaker:router", x, y, width, "Smart routing", "A quick model reads each message first: small talk gets a fast answer, real work goes to the main model with the plugin it's about already in view.", ref PluginAiSettings.Router);
			y += 40;
			Switch(sb, "pmaker:fallback", x, y, width, "Fall back to other models", "When the chosen model fails or takes too long, the others of Auto take over.", ref PluginAiSettings.Fallback);
			y += 40;
			Switch(sb, "pmaker:autoenable", x, y, width, "Turn on what it builds", "Plugins it builds are turned on and reloaded by themselves, so you can try them right away.", ref PluginAiSettings.AutoEnable);
			y += 40;
			Switch(sb, "pmaker:echo", x, y, width, "Show my message in the chat (.pai)", "With .pai, your message is written in the chat above its answer.", ref PluginAiSettings.EchoToChat);
			y += 40;
			// Steps change by 5, between 5 and 200.
			Stepper(sb, "pmaker:steps", x, y, "Most steps per message", PluginAiSettings.MaxSteps.ToString(), "Each file read, edit, build or search is a step.", () => PluginAiSettings.MaxSteps = Math.Max(5, PluginAiSettings.MaxSteps - 5), () => PluginAiSettings.MaxSteps = Math.Min(200, PluginAiSettings.MaxSteps + 5));
			y += 40;
			// Timeout changes by 30 s, between 30 and 600.
			Stepper(sb, "pmaker:timeout", x, y, "Wait for a model (seconds)", PluginAiSettings.TimeoutSeconds.ToString(), "Longer than this, it tries the next model.", () => PluginAiSettings.TimeoutSeconds = Math.Max(30, PluginAiSettings.TimeoutSeconds - 30), () => PluginAiSettings.TimeoutSeconds = Math.Min(600, PluginAiSettings.TimeoutSeconds + 30));
			y += 40;
			// Rounding to one decimal keeps repeated 0.1 steps from drifting; the range is 0 to
			// 1.5.
			Stepper(sb, "pmaker:temp", x, y, "Creativity (temperature)", PluginAiSettings.Temperature.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), "Low: precise code (recommended). High: more varied ideas.", () => PluginAiSettings.Temperature = Math.Max(0f, (float)Math.Round(PluginAiSettings.Temperature - 0.1f, 1)), () => PluginAiSettings.Temperature = Math.Min(1.5f, (float)Math.Round(PluginAiSettings.Temperature + 0.1f, 1)));
		}

		/// <summary>
		/// The ref points straight at a PluginAiSettings field; a click anywhere on the row flips
		/// it and saves, while HubKit.Switch only draws it.
		/// </summary>
		private static void Switch(SpriteBatch sb, string id, int x, int y, int width, string label, string tip, ref bool value)
		{
			Rectangle row = new Rectangle(x, y, width, 34);
			bool hovered = HubInput.In(row) && HubInput.Visible(row);
			HubKit.Box(sb, row, hovered ? Theme.CardHover : Theme.Card);
			HubKit.Switch(sb, id, new Rectangle(x + 8, y + 6, 44, 22), value, hovered);
			HubKit.Text(sb, label, x + 62, y + 4, Color.White, 0.72f, 0f);
			HubKit.Text(sb, tip, x + 62, y + 19, Theme.Muted, 0.56f, width - 70);
			if (hovered && HubInput.Hover(id))
			{
				value = !value;
				PluginAiSettings.Save();
				HubInput.Sound(12);
			}
		}

		/// <summary>
		/// The less and more actions change the setting, then it is saved.
		/// </summary>
		private static void Stepper(SpriteBatch sb, string id, int x, int y, string label, string value, string tip, Action less, Action more)
		{
			HubKit.Text(sb, label, x + 8, y + 2, Color.White, 0.72f, 0f);
			HubKit.Text(sb, tip, x + 8, y + 18, Theme.Muted, 0.56f, 330f);
			if (HubKit.Button(sb, id + "-", new Rectangle(x + 360, y + 2, 30, 28), "-", Theme.Slot)) { less(); PluginAiSettings.Save(); }
			HubKit.RawText(sb, value, x + 402, y + 7, Color.White, 0.76f, 0f);
			if (HubKit.Button(sb, id + "+", new Rectangle(x + 450, y + 2, 30, 28), "+", Theme.Slot)) { more(); PluginAiSettings.Save(); }
		}

		private static int ChatsWindowHeight()
		{
			if (_saved == null) _saved = PluginAgent.Saved();
			// 44 px for the header and 52 per row, with at least one row for "No conversations
			// yet."
			return 44 + Math.Max(1, _saved.Count) * 52;
		}

		private static void DrawChatsWindow(SpriteBatch sb, int x, int y, int width)
		{
			if (_saved == null) _saved = PluginAgent.Saved();
			if (HubKit.Button(sb, "pmaker:chats:new", new Rectangle(x, y, 180, 30), "New conversation", Theme.On * 0.6f, "This one is saved; you can come back to it here.", true, HubIcon.Item(75)))
			{
				PluginAgent.New();
				_window = Window.None;
				// Returning after New or Resume stops drawing a list that no longer matches the
				// state.
				return;
			}
			HubKit.Text(sb, "Saved in IxbeLia/PluginMaker/Chats", x + 196, y + 8, Theme.Muted, 0.6f, 0f);
			y += 44;
			if (_saved.Count == 0)
			{
				HubKit.Text(sb, "No conversations yet.", x + 4, y + 6, Theme.Muted, 0.7f, 0f);
				return;
			}
			foreach (PluginAgent.Conversation conversation in _saved)
			{
				bool current = conversation.Id == PluginAgent.Current.Id;
				Rectangle row = new Rectangle(x, y, width, 46);
				HubKit.Box(sb, row, current ? Color.Lerp(Theme.Card, Theme.Accent, 0.25f) : Theme.Card);
				HubKit.RawText(sb, Safe(string.IsNullOrEmpty(conversation.Title) ? "(untitled)" : conversation.Title), row.X + 10, row.Y + 5, Color.White, BodyScale, width - 260);
				string facts = conversation.Updated.ToString("MMM d, HH:mm") + "   " + conversation.Messages + " " + L10n.T("messages") + ((conversation.Goal ?? "").Length > 0 ? "   " + L10n.T("Goal") + ": " + PluginAgent.Flat(conversation.Goal, 50) : "") + (current ? "   " + L10n.T("(this one)") : "");
				HubKit.RawText(sb, Safe(facts), row.X + 10, row.Y + 25, Theme.Muted, 0.6f, width - 260);
				// The current conversation has no Resume button.
				if (!current && HubKit.Button(sb, "pmaker:resume:" + conversation.Id, new Rectangle(row.Right - 220, row.Y + 9, 100, 28), "Resume", Theme.On * 0.6f, "Go back to this conversation"))
				{
					PluginAgent.Resume(conversation);
					_window = Window.None;
					_jump = true;
					return;
				}
				// Two clicks delete: the first marks the id, the second deletes and drops the
				// cache; clicking another row's Delete moves the mark.
				bool sure = _confirmDelete == conversation.Id;
				if (HubKit.Button(sb, "pmaker:delete:" + conversation.Id, new Rectangle(row.Right - 112, row.Y + 9, 100, 28), sure ? "Sure?" : "Delete", sure ? new Color(170, 60, 60) : Theme.Slot, "Deletes it (click twice)"))
				{
					if (sure) { PluginAgent.Delete(conversation); _saved = null; _confirmDelete = null; return; }
					_confirmDelete = conversation.Id;
				}
				y += 52;
			}
		}

		private static int HelpWindowHeight(int width)
		{
			int wrapped = HowItWorks.Sum(p => HubKit.Wrap(p, width - 8, 0.66f, 20).Length);
			// Mirrors DrawHelpWindow: 26 for the heading, 26 per command, 14 of gap, 17 per
			// wrapped line and 8 per paragraph, plus 20.
			return PluginAgent.Commands.Length * 26 + 40 + wrapped * 17 + HowItWorks.Length * 8 + 20;
		}

		private static void DrawHelpWindow(SpriteBatch sb, int x, int y, int width)
		{
			HubKit.Text(sb, "Commands (type them in the box)", x, y, Color.White, 0.76f, 0f);
			y += 26;
			foreach (PluginAgent.SlashCommand command in PluginAgent.Commands)
			{
				HubKit.RawText(sb, command.Name + (command.Args.Length > 0 ? " " + command.Args : ""), x + 6, y, new Color(150, 220, 255), 0.68f, 0f);
				HubKit.Text(sb, command.Help, x + 240, y, Theme.Muted, 0.66f, width - 244);
				y += 26;
			}
			y += 14;
			foreach (string paragraph in HowItWorks)
			{
				foreach (string line in HubKit.Wrap(paragraph, width - 8, 0.66f, 20))
				{
					HubKit.Text(sb, line, x + 4, y, Theme.Text, 0.66f, 0f);
					y += 17;
				}
				y += 8;
			}
		}

		/// <summary>Opens the plugins' folder (or the one the agent was last working on).</summary>
		private static void OpenFolder(string plugin)
		{
			// The sources folder is created when missing; the plugin's own folder is opened only
			// when it exists, and any failure is logged.
			try
			{
				string folder = PluginLoader.SourcesFolder;
				Directory.CreateDirectory(folder);
				if (!string.IsNullOrEmpty(plugin) && Directory.Exists(Path.Combine(folder, plugin))) folder = Path.Combine(folder, plugin);
				Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
			}
			catch (Exception exception) { ClientLog.LogException(exception); }
		}
	}
}
