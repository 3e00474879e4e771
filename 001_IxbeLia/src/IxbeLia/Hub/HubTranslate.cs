/*
 * Draws the two chat-translation settings panels, one for outgoing and one for incoming messages.
 * Drawing and input handling happen in the same call, and each call returns the height it used so
 * the caller can stack panels. DrawOutgoing and DrawIncoming build their layout by chaining
 * helpers and adding each helper's returned height to y. Any click changes a static setting on a
 * Community type and persists it at once with ClientSettings.Save. The "Try it" box keeps its
 * text, busy flag and last result in static fields between frames; the callback handed to
 * ChatTranslate.Preview fills them in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Hub
{
	internal static class HubTranslate
	{
		private const int TileWidth = 158;

		/// <summary>
		/// Height of one language tile in Grid. Rows are placed 44 apart, which is this height plus
		/// an 8 px gap.
		/// </summary>
		private const int TileHeight = 36;

		/// <summary>
		/// Last preview output or error text. Null means no result box is drawn.
		/// </summary>
		private static string _result;

		/// <summary>
		/// Chooses how _result is drawn: with the "Could not translate" prefix in the Danger color,
		/// or as rich text.
		/// </summary>
		private static bool _resultIsError;

		/// <summary>
		/// Set when a preview starts and cleared only by the Preview callback. While it is set, no
		/// new request can be made.
		/// </summary>
		private static bool _busy;

		/// <summary>
		/// Status returns a bool rather than its height, so callers add this fixed height
		/// themselves.
		/// </summary>
		private const int StatusHeight = 64;

		/// <summary>
		/// Text of the try-it field. It lives in a static field because the field is rebuilt every
		/// frame from this value.
		/// </summary>
		private static string _sample = "";

		/// <summary>
		/// The order here sets the order of the service buttons and the index used in their ids
		/// ("tr:service:0", "tr:service:1"). The row width is split equally among them.
		/// </summary>
		private static readonly Community.TranslationService[] Services = new Community.TranslationService[2]
		{
			Community.TranslationService.Google,
			Community.TranslationService.MyMemory
		};

		private static HubTheme Theme => HubTheme.Current;

		/// <summary>
		/// One-line state text: "On: " or "Off: " followed by ChatTranslate's own description.
		/// </summary>
		public static string Summary()
		{
			return (Community.ChatTranslate.Enabled ? "On: " : "Off: ") + Community.ChatTranslate.Describe();
		}

		public static string IncomingSummary()
		{
			return (Community.IncomingTranslation.Enabled ? "On: " : "Off: ") + "in " + Community.IncomingTranslation.To.Name + " (" + Community.IncomingTranslation.Filters() + ")";
		}

		/// <summary>
		/// Lays out the outgoing panel top to bottom and returns the total height as y - top.
		/// </summary>
		public static int DrawOutgoing(SpriteBatch sb, int x, int y, int width)
		{
			int top = y;
			y += Header(sb, "Translate what I write", "What you type is translated before it is sent. Server commands (/), client commands (" + ChatCommands.CommandSpecifier.ToString() + "), links and anything in brackets like [i:58] or [c/FF66FF:text] go out exactly as you wrote them.", x, y, width);
			// Swapping needs a concrete source language. Auto cannot become a target, so the swap
			// button stays disabled while From is Auto.
			bool hasSource = Community.ChatTranslate.From != Community.ChatLanguages.Auto;
			// Status returns true only when an enabled swap button was pressed. The swap itself
			// and the save are done here.
			if (Status(sb, "tr:out", x, y, width, Community.ChatTranslate.Enabled, "your messages", "messages go as typed", Community.ChatTranslate.From, Community.ChatTranslate.To, hasSource ? "Swap the two languages" : "Pick the language you write in to swap", hasSource, delegate
			{
				Community.ChatTranslate.Enabled = !Community.ChatTranslate.Enabled;
			}))
			{
				Community.ChatLanguage oldFrom = Community.ChatTranslate.From;
				Community.ChatTranslate.From = Community.ChatTranslate.To;
				Community.ChatTranslate.To = oldFrom;
				ClientSettings.Save();
			}
			// The status card's height is fixed, so the offset is StatusHeight plus 14 px of
			// spacing.
			y += StatusHeight + 14;
			y += Label(sb, "I write in", null, x, y);
			// Auto is offered first, and only in the source grid. The target grid below lists
			// ChatLanguages.All only.
			y += Grid(sb, "tr:hasSource", new Community.ChatLanguage[1] { Community.ChatLanguages.Auto }.Concat(Community.ChatLanguages.All), Community.ChatTranslate.From, x, y, width, PickFrom) + 12;
			y += Label(sb, "Send my messages in", null, x, y);
			y += Grid(sb, "tr:to", Community.ChatLanguages.All, Community.ChatTranslate.To, x, y, width, PickTo) + 14;
			y += DrawTry(sb, x, y, width) + 10;
			y += DrawService(sb, x, y, width) + 10;
			y += Footer(sb, "If a translation fails, the message is sent as you typed it. Command: .translate <hasSource> <to>", x, y, width);
			return y - top;
		}

		/// <summary>
		/// Lays out the incoming panel and returns its height. The source language is always shown
		/// as Auto, which appears as "Any language".
		/// </summary>
		public static int DrawIncoming(SpriteBatch sb, int x, int y, int width)
		{
			int top = y;
			y += Header(sb, "Translate the chat", "Messages that arrive are shown in your language and look just as they came: names, items and colors stay. They wait a moment so they appear already translated.", x, y, width);
			// The return value is ignored: with a null swapTooltip no swap button is drawn, so
			// Status cannot return true.
			Status(sb, "tr:in", x, y, width, Community.IncomingTranslation.Enabled, "the chat", "messages show as they come", Community.ChatLanguages.Auto, Community.IncomingTranslation.To, null, canSwap: false, delegate
			{
				Community.IncomingTranslation.Enabled = !Community.IncomingTranslation.Enabled;
			});
			y += StatusHeight + 14;
			y += Label(sb, "Show messages in", null, x, y);
			// Game is prepended as the first choice. The pick is stored in Choice and saved right
			// away, even if it equals the current choice, because Grid filters out clicks on the
			// chosen tile.
			y += Grid(sb, "tr:in", new Community.ChatLanguage[1] { Community.ChatLanguages.Game }.Concat(Community.ChatLanguages.All), Community.IncomingTranslation.Choice, x, y, width, delegate(Community.ChatLanguage language)
			{
				Community.IncomingTranslation.Choice = language;
				ClientSettings.Save();
			}) + 14;
			y += Label(sb, "What to translate", "messages already in your language stay as they are", x, y);
			// The second Option argument is the item id that Options passes to HubIcon.Item for
			// the card icon.
			y += Options(sb, x, y, width, new Option[4]
			{
				new Option("tr:f:players", 890, "Players", "What other players write (also the \"Name: text\" chat of TShock servers).", () => Community.IncomingTranslation.Players, delegate(bool v)
				{
					Community.IncomingTranslation.Players = v;
				}),
				new Option("tr:f:mine", 171, "My Messages", "What you write, as it comes back from the server.", () => Community.IncomingTranslation.Mine, delegate(bool v)
				{
					Community.IncomingTranslation.Mine = v;
				}),
				new Option("tr:f:server", 149, "Server Messages", "Joins, events, command replies and other server text.", () => Community.IncomingTranslation.Server, delegate(bool v)
				{
					Community.IncomingTranslation.Server = v;
				}),
				new Option("tr:f:client", 1344, "Client Messages", "IxbeLia's own replies and notes.", () => Community.IncomingTranslation.Client, delegate(bool v)
				{
					Community.IncomingTranslation.Client = v;
				})
			}) + 14;
			y += Label(sb, "How it works", null, x, y);
			y += Options(sb, x, y, width, new Option[3]
			{
				new Option("tr:o:wait", 3099, "Wait for the Translation", "Up to 2.5 seconds, so a message never changes on screen. Off: it shows at once and then changes.", () => Community.IncomingTranslation.Wait, delegate(bool v)
				{
					Community.IncomingTranslation.Wait = v;
				}),
				new Option("tr:o:hover", 1299, "Original on Hover", "With the chat open, hovering a translated message shows what it said.", () => Community.IncomingTranslation.OriginalOnHover, delegate(bool v)
				{
					Community.IncomingTranslation.OriginalOnHover = v;
				}),
				new Option("tr:o:ctrl", 171, "Ctrl + Right Click", "Translates one message (even with the chat translation off), or shows its original again.", () => Community.IncomingTranslation.CtrlRightClick, delegate(bool v)
				{
					Community.IncomingTranslation.CtrlRightClick = v;
				})
			}) + 10;
			y += DrawService(sb, x, y, width) + 10;
			y += Footer(sb, "Right click copies a message as it came; Ctrl + right click translates it. Command: .translate in <language> (and players, server, client or mine to pick what is translated).", x, y, width);
			return y - top;
		}

		/// <summary>
		/// Draws one button per service and a line naming the active and fallback services.
		/// Example: width 400 with two services gives (400 - 8) / 2 = 196 px per button, and the
		/// second button starts at x + 204.
		/// </summary>
		private static int DrawService(SpriteBatch sb, int x, int y, int width)
		{
			int top = y;
			y += Label(sb, "Translation service", "the other one is used if it fails", x, y);
			int buttonWidth = (width - (Services.Length - 1) * 8) / Services.Length;
			for (int i = 0; i < Services.Length; i++)
			{
				Community.TranslationService service = Services[i];
				bool current = Community.Translator.Service == service;
				string tooltip = ((service == Community.TranslationService.Google) ? "Google Translate: fast and natural, no quota to watch." : ("MyMemory: free daily quota per install (" + Community.TranslatorAccounts.Email + "); another one is used when it runs out."));
				// The "&& !current" check makes clicking the already active service a no-op, so
				// nothing is saved or played.
				if (HubKit.Button(sb, "tr:service:" + i, new Rectangle(x + i * (buttonWidth + 8), y, buttonWidth, 32), Community.Translator.NameOf(service), current ? Color.Lerp(Theme.Slot, Theme.Accent, 0.45f) : Theme.Slot, tooltip, true, HubIcon.Item(4766)) && !current)
				{
					Community.Translator.Service = service;
					ClientSettings.Save();
					HubInput.Sound();
				}
			}
			// 32 px button height plus a 6 px gap. The 18 added at return covers the summary line
			// below.
			y += 38;
			HubKit.Text(sb, Languages.L10n.F("Translations go through {0}; {1} is used if it fails.", Community.Translator.NameOf(Community.Translator.Service), Community.Translator.NameOf(Community.Translator.Fallback)), x, y, Theme.Muted, 0.66f, 0f);
			return y + 18 - top;
		}

		/// <summary>
		/// Icon and title on top, then the text wrapped to at most 3 lines. Height is 36 + 18 per
		/// line + 6; three lines give 96.
		/// </summary>
		private static int Header(SpriteBatch sb, string title, string text, int x, int y, int width)
		{
			HubIcon.Item(4766).Draw(sb, new Rectangle(x + 2, y + 2, 22, 22), Color.White, 2f, 0f);
			HubKit.Text(sb, title, x + 30, y + 4, Theme.Accent, 0.92f, 0f);
			string[] lines = HubKit.Wrap(text, width - 34, 0.72f, 3);
			for (int i = 0; i < lines.Length; i++)
			{
				HubKit.Text(sb, lines[i], x + 30, y + 28 + i * 18, Theme.Muted, 0.72f, 0f);
			}
			return 36 + lines.Length * 18 + 6;
		}

		/// <summary>
		/// Fixed 24 px row. The optional note is drawn in parentheses, 8 px after the measured
		/// width of the label.
		/// </summary>
		private static int Label(SpriteBatch sb, string text, string note, int x, int y)
		{
			HubKit.Text(sb, text, x, y, Theme.Text, 0.82f, 0f);
			if (note != null)
			{
				HubKit.Text(sb, "(" + note + ")", x + HubKit.Measure(text, 0.82f) + 8f, y + 3, Theme.Muted, 0.66f, 0f);
			}
			return 24;
		}

		/// <summary>
		/// Divider line, then up to 4 wrapped lines at 16 px each. Height is 10 + 16n + 6; two
		/// lines give 48.
		/// </summary>
		private static int Footer(SpriteBatch sb, string text, int x, int y, int width)
		{
			HubKit.Line(sb, x, y, width, Theme.Muted * 0.25f);
			y += 10;
			string[] lines = HubKit.Wrap(text, width, 0.66f, 4);
			for (int i = 0; i < lines.Length; i++)
			{
				HubKit.Text(sb, lines[i], x, y + i * 16, Theme.Muted * 0.9f, 0.66f, 0f);
			}
			return 10 + lines.Length * 16 + 6;
		}

		/// <summary>
		/// Draws the status card: a 200x40 toggle area at left, an optional swap button at right,
		/// and the language pair centered between them. The toggle saves and plays a sound itself.
		/// The swap result is handed back to the caller as the return value.
		/// </summary>
		private static bool Status(SpriteBatch sb, string id, int x, int y, int width, bool on, string onText, string offText, Community.ChatLanguage from, Community.ChatLanguage to, string swapTooltip, bool canSwap, Action toggle)
		{
			Rectangle card = new Rectangle(x, y, width, StatusHeight);
			HubKit.Box(sb, card, Color.Lerp(Theme.Card, Theme.Accent, on ? 0.12f : 0f) * HubPrefs.Opacity);
			Rectangle toggleArea = new Rectangle(x + 12, y + 12, 200, 40);
			bool overToggle = HubInput.In(toggleArea);
			// The toggle fires only when the pointer is inside the area and HubInput.Hover reports
			// true for this id.
			if (overToggle && HubInput.Hover(id + ":toggle", on ? "Turn it off" : "Turn it on"))
			{
				toggle();
				ClientSettings.Save();
				HubInput.Sound();
			}
			HubKit.Switch(sb, id + ":toggle", new Rectangle(toggleArea.X, toggleArea.Y + 8, 48, 24), on, overToggle);
			HubKit.Text(sb, on ? "Translating" : "Off", toggleArea.X + 58, toggleArea.Y + 4, on ? Theme.On : Theme.Muted, 0.86f, 0f);
			HubKit.Text(sb, on ? onText : offText, toggleArea.X + 58, toggleArea.Y + 22, Theme.Muted, 0.66f, 0f);
			bool result = false;
			// The pair's right edge starts 10 px inside the card and moves to 10 px left of the
			// swap button when one is drawn.
			int pairRight = card.Right - 10;
			if (swapTooltip != null)
			{
				int swapWidth = 84;
				Rectangle swapButton = new Rectangle(card.Right - swapWidth - 12, y + 16, swapWidth, 32);
				// canSwap is passed as the button's enabled flag and checked again, so a disabled
				// button can never return true.
				if (HubKit.Button(sb, id + ":swap", swapButton, "Swap", Theme.Slot, swapTooltip, canSwap) && canSwap)
				{
					result = true;
					HubInput.Sound();
				}
				pairRight = swapButton.X - 10;
			}
			int pairLeft = toggleArea.Right + 10;
			// The language pair is skipped entirely unless more than 120 px are free between the
			// toggle and the right edge.
			if (pairRight - pairLeft > 120)
			{
				string fromName = ((from == Community.ChatLanguages.Auto) ? "Any language" : from.Name);
				float fromWidth = HubKit.Measure(fromName, 0.84f);
				float toWidth = HubKit.Measure(to.Name, 0.84f);
				float toWordWidth = HubKit.Measure("to", 0.7f);
				// Full row width: 36 per flag (30 px flag + 6 gap), two 14 px gaps around "to",
				// plus the text widths. With names 80 and 60 px wide and "to" 14 px wide:
				// 36+80+14+14+14+36+60 = 254.
				float rowWidth = 36f + fromWidth + 14f + toWordWidth + 14f + 36f + toWidth;
				int middleY = y + 32;
				if (rowWidth <= pairRight - pairLeft)
				{
					int at = pairLeft + (int)((pairRight - pairLeft - rowWidth) / 2f);
					HubFlags.Draw(sb, from.Code, new Rectangle(at, middleY - 10, 30, 20));
					HubKit.Text(sb, fromName, at + 36, middleY - 9, Theme.Text, 0.84f, 0f);
					at += 36 + (int)fromWidth + 14;
					HubKit.Text(sb, "to", at, middleY - 7, Theme.Accent, 0.7f, 0f);
					at += (int)toWordWidth + 14;
					HubFlags.Draw(sb, to.Code, new Rectangle(at, middleY - 10, 30, 20));
					HubKit.Text(sb, to.Name, at + 36, middleY - 9, Theme.Text, 0.84f, 0f);
				}
				else
				{
					// Compact form with flags and "to" only. Its width is 74 + toWordWidth (the
					// to-flag starts at 44 + toWordWidth and is 30 wide). Math.Max stops it from
					// starting left of pairLeft when even that does not fit.
					int at = pairLeft + (int)Math.Max(0f, (pairRight - pairLeft - (74f + toWordWidth)) / 2f);
					HubFlags.Draw(sb, from.Code, new Rectangle(at, middleY - 10, 30, 20));
					HubKit.Text(sb, "to", at + 40, middleY - 7, Theme.Accent, 0.7f, 0f);
					HubFlags.Draw(sb, to.Code, new Rectangle(at + 44 + (int)toWordWidth, middleY - 10, 30, 20));
				}
			}
			return result;
		}

		/// <summary>
		/// Toggle cards in two columns once width reaches 560, otherwise one column. Cards are 58
		/// px high and rows are spaced 66 apart. Height is rows * 58 + (rows - 1) * 8, so 4 options
		/// in 2 columns give 2 rows, or 124 px.
		/// </summary>
		private static int Options(SpriteBatch sb, int x, int y, int width, Option[] options)
		{
			int columns = ((width >= 560) ? 2 : 1);
			int cardWidth = (width - (columns - 1) * 8) / columns;
			for (int i = 0; i < options.Length; i++)
			{
				Option option = options[i];
				Rectangle card = new Rectangle(x + i % columns * (cardWidth + 8), y + i / columns * 66, cardWidth, 58);
				// Cards outside the visible area are skipped for drawing and input. The returned
				// height still counts them, since it is based on options.Length.
				if (!HubInput.Visible(card))
				{
					continue;
				}
				bool on = option.Get();
				bool over = HubInput.In(card);
				if (over && HubInput.Hover(option.Id))
				{
					// A click flips the current value, writes it back through the setter and saves
					// right away.
					on = !on;
					option.Set(on);
					ClientSettings.Save();
					HubInput.Sound();
				}
				float hover = HubInput.Anim(option.Id, over);
				HubKit.Box(sb, card, Color.Lerp(Theme.Card, Theme.CardHover, hover) * HubPrefs.Opacity);
				HubIcon.Item(option.Icon).Draw(sb, new Rectangle(card.X + 10, card.Y + 17, 24, 24), Color.White * (on ? 1f : 0.55f), 2f, 0f);
				// Text width leaves 44 px for the icon at left and 66 px for the switch at right.
				int textWidth = card.Width - 44 - 66;
				HubKit.Text(sb, option.Title, card.X + 44, card.Y + 9, on ? Theme.Text : Theme.Muted, 0.8f, textWidth);
				string[] lines = HubKit.Wrap(option.Text, textWidth, 0.62f, 2);
				for (int j = 0; j < lines.Length; j++)
				{
					HubKit.Text(sb, lines[j], card.X + 44, card.Y + 27 + j * 14, Theme.Muted, 0.62f);
				}
				HubKit.Switch(sb, option.Id + ":sw", new Rectangle(card.Right - 58, card.Y + 17, 46, 24), on, over);
			}
			int rows = (options.Length + columns - 1) / columns;
			return rows * 58 + Math.Max(0, rows - 1) * 8;
		}

		/// <summary>
		/// Language tile grid. The column count keeps each cell at least 158 px wide plus the 8 px
		/// gap. Example: width 500 gives 508 / 166 = 3 columns of (500 - 16) / 3 = 161 px.
		/// </summary>
		private static int Grid(SpriteBatch sb, string id, IEnumerable<Community.ChatLanguage> languages, Community.ChatLanguage selected, int x, int y, int width, Action<Community.ChatLanguage> pick)
		{
			int columns = Math.Max(1, (width + 8) / 166);
			int cellWidth = (width - (columns - 1) * 8) / columns;
			int count = 0;
			foreach (Community.ChatLanguage language in languages)
			{
				Rectangle tile = new Rectangle(x + count % columns * (cellWidth + 8), y + count / columns * 44, cellWidth, TileHeight);
				// count grows before the visibility check, so hidden tiles still keep their slot
				// and are counted in the returned height.
				count++;
				if (!HubInput.Visible(tile))
				{
					continue;
				}
				bool chosen = language == selected;
				bool over = HubInput.In(tile);
				string tooltip = ((language == Community.ChatLanguages.Auto) ? "Detect the language of each message" : ((language == Community.ChatLanguages.Game) ? "Follow the game's language (Settings > Language)" : (language.Label + " (" + language.Code + ")")));
				// Clicking the selected tile does nothing. This is why the pick delegates only run
				// for a different language.
				if (over && HubInput.Hover(id + ":" + language.Code, tooltip) && !chosen)
				{
					pick(language);
					HubInput.Sound();
				}
				// The hover animation is held on while the tile is chosen, so the chosen tile does
				// not fade.
				float hover = HubInput.Anim(id + ":" + language.Code, over || chosen);
				Color color = (chosen ? Color.Lerp(Theme.Slot, Theme.Accent, 0.35f) : Color.Lerp(Theme.Card, Theme.CardHover, hover));
				HubKit.Box(sb, tile, color * HubPrefs.Opacity);
				if (chosen)
				{
					HubKit.Fill(sb, new Rectangle(tile.X + 6, tile.Bottom - 4, tile.Width - 12, 2), Theme.Accent);
				}
				HubFlags.Draw(sb, language.Code, new Rectangle(tile.X + 9, tile.Y + 8, 30, 20), (chosen || over) ? 1f : 0.85f);
				string name = ((language == Community.ChatLanguages.Auto) ? "Detect" : ((language == Community.ChatLanguages.Game) ? "Game" : language.Name));
				HubKit.Text(sb, name, tile.X + 47, tile.Y + 6, chosen ? Color.White : Theme.Text, 0.78f, tile.Width - 54);
				string detail = ((language == Community.ChatLanguages.Auto) ? "auto" : ((language == Community.ChatLanguages.Game) ? ("now " + Community.ChatLanguages.GameLanguage.Name) : ((language.Native != null && language.Native != language.Name) ? (language.Native + " (" + language.Code + ")") : language.Code)));
				HubKit.Text(sb, detail, tile.X + 47, tile.Y + 21, Theme.Muted, 0.6f, tile.Width - 54);
			}
			int rows = (count + columns - 1) / columns;
			return rows * TileHeight + Math.Max(0, rows - 1) * 8;
		}

		/// <summary>
		/// Source pick. If the new source equals the current target, the target takes the old
		/// source, which is a swap. When the old source was Auto, the target instead takes the
		/// first language other than the new source, because Auto is not a valid target. Example:
		/// From Auto, To X, pick X: To becomes the first entry of All that is not X.
		/// </summary>
		private static void PickFrom(Community.ChatLanguage language)
		{
			if (language == Community.ChatTranslate.To)
			{
				Community.ChatTranslate.To = ((Community.ChatTranslate.From == Community.ChatLanguages.Auto) ? Community.ChatLanguages.All.First((Community.ChatLanguage l) => l != language) : Community.ChatTranslate.From);
			}
			Community.ChatTranslate.From = language;
			ClientSettings.Save();
		}

		/// <summary>
		/// Target pick. If the new target equals the source, the source takes the old target. Auto
		/// is never offered here, so a source of Auto is never swapped.
		/// </summary>
		private static void PickTo(Community.ChatLanguage language)
		{
			if (language == Community.ChatTranslate.From)
			{
				Community.ChatTranslate.From = Community.ChatTranslate.To;
			}
			Community.ChatTranslate.To = language;
			ClientSettings.Save();
		}

		/// <summary>
		/// Try-it row: the sample field, a Translate button, and, once a result exists, a box
		/// showing it. Returns the height used.
		/// </summary>
		private static int DrawTry(SpriteBatch sb, int x, int y, int width)
		{
			int top = y;
			HubKit.Text(sb, "Try it", x, y, Theme.Text, 0.82f);
			HubKit.Text(sb, "(only you see this)", x + HubKit.Measure("Try it", 0.82f) + 8f, y + 3, Theme.Muted, 0.66f);
			y += 24;
			int buttonWidth = 110;
			// The field keeps at least 120 px even when the width leaves less room beside the 110
			// px button.
			Rectangle field = new Rectangle(x, y, Math.Max(120, width - buttonWidth - 8), 32);
			_sample = HubKit.Field(sb, "tr:sample", field, _sample, "Hola [i:58] como andas?", 200, HubIcon.Item(171));
			// Enter in the focused field acts like pressing the button. The canTry check below
			// applies to both.
			bool entered = HubInput.Focus == "tr:sample" && Main.inputTextEnter;
			bool canTry = !_busy && !string.IsNullOrWhiteSpace(_sample);
			if ((HubKit.Button(sb, "tr:try", new Rectangle(field.Right + 8, y, buttonWidth, 32), _busy ? "Translating" : "Translate", Theme.On * 0.6f, null, canTry) || entered) && canTry)
			{
				_busy = true;
				// Clearing the old result hides it until the callback delivers the new one.
				_result = null;
				Community.ChatTranslate.Preview(_sample, Community.ChatTranslate.From, Community.ChatTranslate.To, delegate(string result, string error)
				{
					_busy = false;
					// An error takes precedence: when error is non-null it replaces the result
					// text and selects the error style.
					_resultIsError = error != null;
					_result = error ?? result;
				});
				HubInput.Sound();
			}
			y += 40;
			if (_result != null)
			{
				// The message is wrapped to at most 4 lines. The box height is 14 + 20 per line.
				string[] lines = HubKit.Wrap(_resultIsError ? ("Could not translate: " + _result) : _result, width - 12, 0.78f, 4);
				Rectangle box = new Rectangle(x, y, width, 14 + lines.Length * 20);
				HubKit.Box(sb, box, Theme.Card * HubPrefs.Opacity);
				for (int i = 0; i < lines.Length; i++)
				{
					if (_resultIsError)
					{
						HubKit.Text(sb, lines[i], x + 10, y + 8 + i * 20, Theme.Danger, 0.78f);
					}
					else
					{
						// Successful output is drawn with RichText, while error text uses plain
						// Text in the Danger color.
						HubKit.RichText(sb, lines[i], x + 10, y + 8 + i * 20, Theme.Text, 0.78f);
					}
				}
				y += box.Height + 4;
			}
			return y - top;
		}

		/// <summary>
		/// One toggle card for Options. Id keys input and animation state, Icon is an item id for
		/// HubIcon.Item, and Get and Set read and write the underlying setting.
		/// </summary>
		private sealed class Option
		{
			public readonly string Id;

			public readonly int Icon;

			public readonly string Title;

			public readonly string Text;

			public readonly Func<bool> Get;

			public readonly Action<bool> Set;

			public Option(string id, int icon, string title, string text, Func<bool> get, Action<bool> set)
			{
				Id = id;
				Icon = icon;
				Title = title;
				Text = text;
				Get = get;
				Set = set;
			}
		}
	}
}
