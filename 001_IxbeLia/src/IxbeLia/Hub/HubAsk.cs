/*
 * Draws the Ask settings panel anew on every frame, with a try-it card, rows of option chips,
 * switches, a look preview and a free-text rules box. Each helper draws at the given y and returns
 * the height it used, and Draw adds these heights up so every section sits below the one before
 * it. Chips and switches write straight into AskAssistant and save ClientSettings on the same
 * frame. Text fields instead edit static drafts that are committed only by Save or Enter. The
 * static fields keep those drafts, the cached color pickers and the last answer or error across
 * frames, and the Ask callback fills in the answer and error when a request finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;
using Terraria.Localization;

namespace IxbeLia.Hub
{
	/// <summary>
	/// The "Ask it" panel: ask an assistant anything in the chat, it searches the web,
	/// reads the pages, answers with its sources, and remembers your conversation.
	/// A card to ask from right here, the switches for how it searches, the answer language,
	/// model choices, the number of pages, and your house rules.
	/// </summary>
	internal static class HubAsk
	{
		/// <summary>
		/// Height of every option chip, which Row and the Forget button share; Row steps 34 px per
		/// wrapped line, which is the chip plus a 6 px gap.
		/// </summary>
		private const int ChipHeight = 28;

		private static HubTheme Theme { get { return HubTheme.Current; } }

		/// <summary>
		/// Kept across frames because the panel is redrawn every frame; it starts empty, so the Ask
		/// button needs text or a picture before it works.
		/// </summary>
		private static string _question = "";
		/// <summary>
		/// Null until the first Draw copies the saved instructions in; after that it holds the
		/// unsaved draft.
		/// </summary>
		private static string _instructions;
		/// <summary>
		/// Null until DrawLook first copies the saved display name in; after that it holds the
		/// unsaved draft.
		/// </summary>
		private static string _name;
		/// <summary>
		/// Cleared when a question is sent and set by the Ask callback; DrawTry shows it only while
		/// the assistant is not busy and no error is set.
		/// </summary>
		private static IxbeLia.Assistant.AskResult _result;
		private static string _error;
		/// <summary>
		/// Built once on first DrawLook, so each picker passed to HubColorPicker.Open is the same
		/// instance from frame to frame.
		/// </summary>
		private static HubFeature[] _colors;

		/// <summary>What the sidebar card says.</summary>
		public static string Summary()
		{
			// Any SearchMode other than "always" or "never" reads as "Searches when needed".
			string search = IxbeLia.Assistant.AskAssistant.SearchMode == "always" ? "Always searches"
				: IxbeLia.Assistant.AskAssistant.SearchMode == "never" ? "No web search"
				: "Searches when needed";
			return search + ", " + IxbeLia.Assistant.AskAssistant.Tone + ", " + IxbeLia.Assistant.AskAssistant.Length;
		}

		/// <summary>
		/// Returns the total height drawn, measured from the starting y to the final y.
		/// </summary>
		public static int Draw(SpriteBatch sb, int x, int y, int width)
		{
			int start = y;

			HubIcon.Item(ItemID.CrystalBall).Draw(sb, new Rectangle(x + 2, y + 2, 22, 22), Color.White, 2f);
			HubKit.Text(sb, "Ask anything", x + 30, y + 4, Theme.Accent, 0.92f);
			// The intro wraps to at most 3 lines, and the header takes 36 + 18 per line + 6, so 3
			// lines give 96 px.
			string[] intro = HubKit.Wrap("Ask in the chat with .ask <question>: game data, news, prices, how-tos... It searches the web, reads the best pages and answers only from them, with numbered sources. Answers are shown only to you.", width - 34, 0.72f, 3);
			for (int i = 0; i < intro.Length; i++)
				HubKit.Text(sb, intro[i], x + 30, y + 28 + i * 18, Theme.Muted, 0.72f);
			y += 36 + intro.Length * 18 + 6;

			y += DrawTry(sb, x, y, width) + 16;

			// ---- how it answers ------------------------------------------------------------------------------
			y += Section(sb, "Answers", x, y);
			// A chip counts as active when the setting already holds its value; Row runs its
			// action only when an inactive chip is picked.
			y += Row(sb, "ask:search", "Web search", x, y, width, new[]
			{
				Chip("When needed", IxbeLia.Assistant.AskAssistant.SearchMode == "auto", () => IxbeLia.Assistant.AskAssistant.SearchMode = "auto"),
				Chip("Always", IxbeLia.Assistant.AskAssistant.SearchMode == "always", () => IxbeLia.Assistant.AskAssistant.SearchMode = "always"),
				Chip("Never", IxbeLia.Assistant.AskAssistant.SearchMode == "never", () => IxbeLia.Assistant.AskAssistant.SearchMode = "never"),
			});
			// The first two choices are "auto" and "game"; the game chip also passes the game
			// language code so Row draws its flag.
			var languages = new List<ChipSpec>
			{
				Chip("Same as question", IxbeLia.Assistant.AskAssistant.LanguageCode == "auto", () => IxbeLia.Assistant.AskAssistant.LanguageCode = "auto"),
				Chip("Game (" + IxbeLia.Community.ChatLanguages.GameLanguage.Name + ")", IxbeLia.Assistant.AskAssistant.LanguageCode == "game",
					() => IxbeLia.Assistant.AskAssistant.LanguageCode = "game", IxbeLia.Community.ChatLanguages.GameLanguage.Code),
			};
			// Every entry in ChatLanguages.All gets a chip after the two fixed ones, and each
			// passes its code as the flag.
			languages.AddRange(System.Linq.Enumerable.Select(IxbeLia.Community.ChatLanguages.All,
				l => Chip(l.Name, IxbeLia.Assistant.AskAssistant.LanguageCode == l.Code, () => IxbeLia.Assistant.AskAssistant.LanguageCode = l.Code, l.Code)));
			y += Row(sb, "ask:lang", "Language", x, y, width, languages);
			y += Row(sb, "ask:tone", "Tone", x, y, width, System.Linq.Enumerable.Select(IxbeLia.Assistant.AskAssistant.Tones,
				t => Chip(t.Item1, IxbeLia.Assistant.AskAssistant.Tone == t.Item1, () => IxbeLia.Assistant.AskAssistant.Tone = t.Item1)).ToList());
			y += Row(sb, "ask:len", "Length", x, y, width, System.Linq.Enumerable.Select(IxbeLia.Assistant.AskAssistant.Lengths,
				l => Chip(l.Item1, IxbeLia.Assistant.AskAssistant.Length == l.Item1, () => IxbeLia.Assistant.AskAssistant.Length = l.Item1)).ToList());
			y += 8;

			// ---- the web -------------------------------------------------------------------------------------
			y += Section(sb, "Web search", x, y);
			// Each pair holds the stored engine value first and the chip label second.
			y += Row(sb, "ask:engine", "Search with", x, y, width, System.Linq.Enumerable.Select(new[] { ("groq", "Groq browser (recommended)"), ("free", "Free engines from here") },
				o => Chip(o.Item2, IxbeLia.Assistant.AskAssistant.Engine == o.Item1, () => IxbeLia.Assistant.AskAssistant.Engine = o.Item1)).ToList());
			// The label uses the singular for one round, so a depth of 1 shows "(1 round)" and a
			// depth of 3 shows "(3 rounds)".
			y += Row(sb, "ask:depth", "Research depth", x, y, width, System.Linq.Enumerable.Select(IxbeLia.Assistant.AskAssistant.Depths,
				d => Chip(d.Item1 + " (" + d.Item2 + (d.Item2 == 1 ? " round)" : " rounds)"), IxbeLia.Assistant.AskAssistant.MaxRounds == d.Item2, () => IxbeLia.Assistant.AskAssistant.MaxRounds = d.Item2)).ToList());
			// Offers 1 to 5 pages; a MaxPages value outside that range leaves no chip active.
			y += Row(sb, "ask:pages", "Pages per round", x, y, width, System.Linq.Enumerable.Select(Enumerable.Range(1, 5),
				n => Chip(n.ToString(), IxbeLia.Assistant.AskAssistant.MaxPages == n, () => IxbeLia.Assistant.AskAssistant.MaxPages = n)).ToList());
			// The chips show Item1 as the label but compare and store Item2.
			y += Row(sb, "ask:region", "Region", x, y, width, System.Linq.Enumerable.Select(IxbeLia.Assistant.AskAssistant.Regions,
				r => Chip(r.Item1, IxbeLia.Assistant.AskAssistant.Region == r.Item2, () => IxbeLia.Assistant.AskAssistant.Region = r.Item2)).ToList());
			// Each chip stores its own integer (1, -1 or -2) and is active when SafeSearch holds
			// exactly that integer.
			y += Row(sb, "ask:safe", "Safe search", x, y, width, new[]
			{
				Chip("Strict", IxbeLia.Assistant.AskAssistant.SafeSearch == 1, () => IxbeLia.Assistant.AskAssistant.SafeSearch = 1),
				Chip("Moderate", IxbeLia.Assistant.AskAssistant.SafeSearch == -1, () => IxbeLia.Assistant.AskAssistant.SafeSearch = -1),
				Chip("Off", IxbeLia.Assistant.AskAssistant.SafeSearch == -2, () => IxbeLia.Assistant.AskAssistant.SafeSearch = -2),
			});
			y += 8;

			// ---- backup models (used when Groq's browser is out of tokens) -----------------------------------
			y += Section(sb, "Backup models (when Groq's browser is out of tokens)", x, y);
			// Chip labels drop any prefix up to the first slash, but the full model string is what
			// gets compared and stored.
			y += Row(sb, "ask:model", "Writes answers", x, y, width, System.Linq.Enumerable.Select(IxbeLia.Assistant.AskAssistant.AnswerModels,
				m => Chip(ModelName(m), IxbeLia.Assistant.AskAssistant.AnswerModel == m, () => IxbeLia.Assistant.AskAssistant.AnswerModel = m)).ToList());
			y += Row(sb, "ask:router", "Plans & reads", x, y, width, System.Linq.Enumerable.Select(IxbeLia.Assistant.AskAssistant.RouterModels,
				m => Chip(ModelName(m), IxbeLia.Assistant.AskAssistant.RouterModel == m, () => IxbeLia.Assistant.AskAssistant.RouterModel = m)).ToList());
			y += 8;

			// ---- how it shows up -----------------------------------------------------------------------------
			y += Section(sb, "Chat", x, y);
			y += Toggles(sb, x, y, width) + 12;

			y += Section(sb, "Look", x, y);
			y += DrawLook(sb, x, y, width) + 12;

			// ---- its house rules -----------------------------------------------------------------------------
			y += Section(sb, "Your instructions", x, y);
			// Loads the saved text only once, so an edit in progress is not overwritten on later
			// frames.
			if (_instructions == null) _instructions = IxbeLia.Assistant.AskAssistant.Instructions;
			// Leaves 98 px for the Save button (8 gap + 90 wide) and never narrows the field below
			// 160 px.
			var box = new Rectangle(x, y, Math.Max(160, width - 98), 32);
			_instructions = HubKit.Field(sb, "ask:rules", box, _instructions,
				"Optional: \"call me Bellatro\", \"always add an example\"...", 300, HubIcon.Item(ItemID.Book), false);
			// Save is enabled only while the draft differs from the saved value.
			bool dirty = _instructions != IxbeLia.Assistant.AskAssistant.Instructions;
			// Enter in the focused field saves just like the button does, and the final dirty
			// check stops either one from saving unchanged text.
			if ((HubKit.Button(sb, "ask:rules:save", new Rectangle(box.Right + 8, y, 90, 32), "Save", Theme.On * 0.6f, enabled: dirty) || (HubInput.Focus == "ask:rules" && Main.inputTextEnter)) && dirty)
			{
				IxbeLia.Assistant.AskAssistant.Instructions = _instructions.Trim();
				IxbeLia.Core.ClientSettings.Save();
				HubInput.Sound(SoundID.MenuOpen);
			}
			// 32 px field plus 12 px spacing.
			y += 44;

			HubKit.Line(sb, x, y, width, Theme.Muted * 0.25f);
			y += 10;
			// The footer wraps to at most 4 lines of 16 px each.
			string[] how = HubKit.Wrap("Uses your Groq key (BellatroAI.json). Groq's browser searches and reads on Groq's servers and answers in one call; when its free daily tokens run out, the backup searches DuckDuckGo, Brave, Wikipedia and the Terraria wiki from here. Commands: .ask <question>, .ask sources, .ask forget.", width, 0.66f, 4);
			for (int i = 0; i < how.Length; i++)
				HubKit.Text(sb, how[i], x, y + i * 16, Theme.Muted * 0.9f, 0.66f);
			y += how.Length * 16 + 6;
			return y - start;
		}

		/// <summary>
		/// The name and the colors of how it shows up in chat: a preview of exactly what players see
		/// (working line, then the answer), so what you pick is what you get.
		/// </summary>
		private static int DrawLook(SpriteBatch sb, int x, int y, int width)
		{
			int start = y;

			// ---- the name ---------------------------------------------------------------------------------------
			HubKit.Text(sb, "Name", x + 4, y + 8, Theme.Muted, 0.72f, 112);
			// Loads the saved display name only once, so typing is not overwritten on later
			// frames.
			if (_name == null) _name = IxbeLia.Assistant.AskAssistant.DisplayName;
			// The field is capped at 260 px so the 98 px for Save still fits beside it.
			var nameBox = new Rectangle(x + 120, y, Math.Min(260, width - 120 - 98), 30);
			_name = HubKit.Field(sb, "ask:name", nameBox, _name, "Bellatro", 24, HubIcon.Item(ItemID.Sign), false);
			// A blank or all-space name never enables Save, and the comparison uses the trimmed
			// text.
			bool nameDirty = _name.Trim().Length > 0 && _name.Trim() != IxbeLia.Assistant.AskAssistant.DisplayName;
			if ((HubKit.Button(sb, "ask:name:save", new Rectangle(nameBox.Right + 8, y, 90, 30), "Save", Theme.On * 0.6f, enabled: nameDirty) || (HubInput.Focus == "ask:name" && Main.inputTextEnter)) && nameDirty)
			{
				IxbeLia.Assistant.AskAssistant.Name = _name.Trim();
				IxbeLia.Core.ClientSettings.Save();
				HubInput.Sound(SoundID.MenuOpen);
			}
			y += 40;

			// ---- the colors ---------------------------------------------------------------------------------------
			if (_colors == null)
				_colors = new[]
				{
					ColorFeature("ask:c:name", "Name color", () => IxbeLia.Assistant.AskAssistant.NameColor, c => IxbeLia.Assistant.AskAssistant.NameColor = c, IxbeLia.Assistant.AskAssistant.DefaultNameColor),
					ColorFeature("ask:c:work", "Working line", () => IxbeLia.Assistant.AskAssistant.StatusColor, c => IxbeLia.Assistant.AskAssistant.StatusColor = c, IxbeLia.Assistant.AskAssistant.DefaultStatusColor),
					ColorFeature("ask:c:text", "Answer text", () => IxbeLia.Assistant.AskAssistant.AnswerColor, c => IxbeLia.Assistant.AskAssistant.AnswerColor = c, IxbeLia.Core.ClientChat.AccentColor),
				};
			// Color chips flow from the same 120 px label column that Row uses and wrap 36 px
			// down.
			int cx = x + 120;
			HubKit.Text(sb, "Colors", x + 4, y + 8, Theme.Muted, 0.72f, 112);
			foreach (var color in _colors)
			{
				int w = (int)HubKit.Measure(color.Title, 0.7f) + 46;
				// The first chip on a line is never wrapped, even when it is wider than the space
				// left, so the loop always moves forward.
				if (cx > x + 120 && cx + w > x + width)
				{
					cx = x + 120;
					y += 36;
				}
				var chip = new Rectangle(cx, y, w, 30);
				bool hot = HubInput.In(chip);
				// When HubInput.Hover returns true for the hovered chip, the shared picker opens
				// on this color.
				if (hot && HubInput.Hover(color.Id, "Click to pick a color"))
				{
					HubColorPicker.Open(color);
					HubInput.Sound(SoundID.MenuTick);
				}
				HubKit.Box(sb, chip, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(color.Id, hot, 0.2f)) * HubPrefs.Opacity);
				// The swatch reads the current color through GetColor, so changes made in the
				// picker show here on the next frame.
				HubKit.Fill(sb, new Rectangle(chip.X + 8, chip.Y + 7, 16, 16), color.GetColor());
				HubKit.Text(sb, color.Title, chip.X + 32, chip.Y + 7, Theme.Text, 0.7f);
				cx += w + 6;
			}
			y += 40;

			// ---- the preview ------------------------------------------------------------------------------------
			var strip = new Rectangle(x + 120, y, Math.Max(200, width - 120), 52);
			HubKit.Box(sb, strip, new Color(10, 12, 24) * 0.75f);
			// The sine swings pulse between 0.44 and 1.0.
			float pulse = 0.72f + 0.28f * (float)Math.Sin(Main.timeForVisualEffects * 0.11);
			var orbit = new Vector2(strip.X + 18, strip.Y + 15);
			// Each spoke is the 1×1 pixel scaled around its center and rotated π/4 further than
			// the one before, so four spokes make an eight-pointed star that turns 0.02 rad per
			// visual tick.
			for (int spoke = 0; spoke < 4; spoke++)
				sb.Draw(HubKit.Pixel, orbit, new Rectangle(0, 0, 1, 1), IxbeLia.Assistant.AskAssistant.StatusColor,
					(float)(Main.timeForVisualEffects * 0.02) + spoke * (float)(Math.PI / 4), new Vector2(0.5f, 0.5f),
					new Vector2(14 * pulse, 2.2f * pulse), SpriteEffects.None, 0f);
			HubKit.Text(sb, "Spelunking...", strip.X + 30, strip.Y + 6, IxbeLia.Assistant.AskAssistant.StatusColor, 0.78f);
			// Only the name part is tinted with NameColor through Tint; the rest of the line uses
			// AnswerColor, just as a real answer would.
			HubKit.RichText(sb, IxbeLia.Core.ClientChat.Tint(IxbeLia.Assistant.AskAssistant.DisplayName + ": ", IxbeLia.Assistant.AskAssistant.NameColor)
				+ "the Zenith does 190 damage", strip.X + 12, strip.Y + 27, IxbeLia.Assistant.AskAssistant.AnswerColor, 0.78f, strip.Width - 20);
			y += strip.Height + 4;

			return y - start;
		}

		/// <summary>One picker for one color: reading, setting, saving and its default.</summary>
		private static HubFeature ColorFeature(string id, string title, Func<Color> get, Action<Color> set, Color fallback) => new HubFeature
		{
			Id = id,
			Title = title,
			NativeKind = FeatureKind.Color,
			GetColor = get,
			SetColor = set,
			ColorDone = IxbeLia.Core.ClientSettings.Save,
			DefaultColor = fallback,
		};

		/// <summary>
		/// A count of 1 uses the singular phrase; any other count, zero included, uses the
		/// formatted plural, and both go through L10n.
		/// </summary>
		private static string AssistantTags(int count)
		{
			return count == 1 ? IxbeLia.Languages.L10n.T("1 picture") : IxbeLia.Languages.L10n.F("{0} pictures", count);
		}

		/// <summary>One chip in a picker row. Flag, when set, is a language code whose flag is drawn before the label.</summary>
		private sealed class ChipSpec
		{
			public string Label;
			public bool Active;
			/// <summary>
			/// Row runs this only when the chip is clicked while inactive, then saves
			/// ClientSettings.
			/// </summary>
			public Action Pick;
			public string Flag;
		}

		/// <summary>The question box with its Ask button, the running line, then the answer and its sources.</summary>
		private static int DrawTry(SpriteBatch sb, int x, int y, int width)
		{
			int start = y;
			const int editWidth = 34;
			// The field gets what is left after the Ask button (110 + 8) and the attach button (34
			// + 8), but never less than 160 px.
			var box = new Rectangle(x, y, Math.Max(160, width - 118 - (editWidth + 8)), 34);
			_question = HubKit.Field(sb, "ask:q", box, _question, "What weapons did Terraria 1.4.5 add?", 300, HubIcon.Item(ItemID.CrystalBall), false);
			int pictures = IxbeLia.ChatImages.ChatAttachments.ReadyCount;
			var pickButton = new Rectangle(box.Right + 8, y, editWidth, 34);
			// The icon button shows as lit when pictures are ready, and clicking it always opens
			// the picker to add more.
			if (HubKit.IconButton(sb, "ask:attach", pickButton, HubIcon.Item(3059),
				pictures > 0 ? IxbeLia.Languages.L10n.F("{0} attached: they go with the question. Click to add more.", AssistantTags(pictures)) : "Attach pictures to ask about them", pictures > 0, true))
				IxbeLia.ChatImages.ChatAttachments.OpenPicker();
			if (pictures > 0)
				HubKit.Chip(sb, pictures.ToString(), pickButton.Right - 4, pickButton.Y - 6, Theme.Accent * 0.8f, Color.Black, 0.55f, true);
			// Asking is allowed when no request is running and there is text or at least one
			// picture, so a picture alone can be sent.
			bool canAsk = !IxbeLia.Assistant.AskAssistant.Busy && (!string.IsNullOrWhiteSpace(_question) || pictures > 0);
			bool enter = HubInput.Focus == "ask:q" && Main.inputTextEnter;
			if ((HubKit.Button(sb, "ask:go", new Rectangle(pickButton.Right + 8, y, 110, 34), IxbeLia.Assistant.AskAssistant.Busy ? "Thinking" : "Ask", Theme.On * 0.6f, null, canAsk) || enter) && canAsk)
			{
				// The old answer and error are cleared before the request starts; the callback
				// fills them in later.
				_result = null;
				_error = null;
				IxbeLia.Assistant.AskAssistant.Ask(_question, false, (result, error) =>
				{
					_result = result;
					_error = error;
				}, IxbeLia.Assistant.AskAssistant.AttachedPictures());
				HubInput.Sound(SoundID.MenuTick);
			}
			// 34 px row plus 10 px spacing.
			y += 44;

			if (IxbeLia.Assistant.AskAssistant.Busy)
			{
				// Counts 0 to 3 dots and moves on every 20 visual ticks; for example, time 130
				// gives 6 % 4 = 2 dots.
				int dots = (int)(Main.timeForVisualEffects / 20.0) % 4;
				HubKit.Text(sb, (IxbeLia.Assistant.AskAssistant.Status.Length > 0 ? IxbeLia.Assistant.AskAssistant.Status : "Thinking") + new string('.', dots), x + 4, y, Theme.Muted, 0.72f, width - 8);
				// While busy only the status line is drawn, and the answer panel is left out.
				return y + 22 - start;
			}
			if (_error != null)
			{
				HubKit.Text(sb, "Could not answer: " + _error, x + 4, y, Theme.Danger, 0.74f, width - 8);
				return y + 24 - start;
			}
			// Before any question has been asked, only the question row's height is returned.
			if (_result == null) return y - start;

			// The answer, with anything that looks like a source number colored.
			var lines = new List<string>();
			// Blank lines stay as empty entries so paragraph gaps survive; each paragraph wraps to
			// at most 40 lines.
			foreach (string raw in _result.Answer.Split('\n'))
				lines.AddRange(raw.Trim().Length == 0 ? new[] { "" } : HubKit.Wrap(raw, width - 28, 0.78f, 40));
			// The sources strip takes 34 px only when the answer has sources.
			int sourceHeight = _result.Sources.Count > 0 ? 34 : 0;
			// Height is 18 + 20 per line + the strip; for example, 5 lines with sources give 18 +
			// 100 + 34 = 152.
			var panel = new Rectangle(x, y, width, 18 + lines.Count * 20 + sourceHeight);
			HubKit.Box(sb, panel, Theme.Card * HubPrefs.Opacity);
			for (int i = 0; i < lines.Count; i++)
				HubKit.RichText(sb, Cite(lines[i]), x + 14, y + 10 + i * 20, Theme.Text, 0.78f);

			if (sourceHeight > 0)
			{
				int cx = x + 14;
				int sy = panel.Bottom - sourceHeight + 2;
				HubKit.Text(sb, "Sources", cx, sy + 6, Theme.Muted, 0.66f);
				cx += (int)HubKit.Measure("Sources", 0.66f) + 10;
				foreach (var source in _result.Sources)
				{
					string pill = "(" + source.Number + ") " + source.Domain;
					int pillWidth = (int)HubKit.Measure(pill, 0.66f) + 16;
					// Pills that would pass the panel's right edge and every pill after them are
					// dropped; there is no second row.
					if (cx + pillWidth > panel.Right - 10) break;
					var chip = new Rectangle(cx, sy, pillWidth, 24);
					bool hot = HubInput.In(chip);
					// Hovering shows the title and URL, and when Hover returns true the source URL
					// is opened.
					if (hot && HubInput.Hover("ask:src:" + source.Number, source.Title + "\n" + source.Url))
						IxbeLia.Community.ChatLinks.Open(source.Url);
					HubKit.Box(sb, chip, Color.Lerp(Theme.Slot, Theme.Accent, hot ? 0.4f : 0.15f));
					HubKit.Text(sb, pill, chip.X + 8, chip.Y + 5, Color.White, 0.66f);
					cx += pillWidth + 6;
				}
			}
			// The 4 px margin under the panel is part of the returned height.
			return panel.Bottom + 4 - start;
		}

		/// <summary>Turns "(3)" or "(2, 5)" in an answer into colored [c/rrggbb:text] markup.</summary>
		private static string Cite(string line)
		{
			// Matches one or more 1 or 2 digit numbers in parentheses separated by exactly ", ",
			// so "(3)" and "(2, 5)" match but "(123)" and "(2,5)" do not; the parentheses are
			// colored along with the numbers.
			return System.Text.RegularExpressions.Regex.Replace(line, @"\((\d{1,2}(?:, \d{1,2})*)\)",
				match => "[c/6EB9FF:" + match.Value + "]");
		}

		private static ChipSpec Chip(string label, bool active, Action pick, string flag = null)
		{
			return new ChipSpec { Label = label, Active = active, Pick = pick, Flag = flag };
		}

		private static int Section(SpriteBatch sb, string title, int x, int y)
		{
			HubKit.Text(sb, title, x, y, Theme.Text, 0.84f);
			return 26;
		}

		/// <summary>
		/// Returns the height down to the last chip line plus 8 px; for example, chips on two lines
		/// give 34 + 28 + 8 = 70.
		/// </summary>
		private static int Row(SpriteBatch sb, string id, string label, int x, int y, int width, IEnumerable<ChipSpec> chips)
		{
			HubKit.Text(sb, label, x + 4, y + 6, Theme.Muted, 0.72f, 112);
			// Each width is the label at scale 0.7 plus 20 px padding, plus 26 px more when a flag
			// is drawn.
			var items = chips.Select(c => new
			{
				Chip = c,
				Width = (int)HubKit.Measure(c.Label, 0.7f) + 20 + (c.Flag != null ? 26 : 0),
			}).ToList();

			int cx = x + 120;
			int rowX = cx;
			int rowY = y;
			int index = 0;
			foreach (var item in items)
			{
				// Wraps only when the chip is not first on its line, so a chip too wide for the
				// row still gets drawn.
				if (rowX > cx && rowX + item.Width > x + width)
				{
					rowX = cx;
					rowY += 34;
				}
				var chip = new Rectangle(rowX, rowY, item.Width, ChipHeight);
				rowX += item.Width + 6;
				// Hover and animation state are keyed by the chip's position in the row, so
				// reordering the options moves that state to other chips.
				string key = id + ":" + index++;
				bool hot = HubInput.In(chip);
				// Clicking the chip that is already active does nothing, which avoids a needless
				// save.
				if (hot && HubInput.Hover(key) && !item.Chip.Active)
				{
					item.Chip.Pick();
					IxbeLia.Core.ClientSettings.Save();
					HubInput.Sound(SoundID.MenuTick);
				}
				// The animation also runs toward lit for the active chip, but the fill uses it
				// only for inactive chips.
				float anim = HubInput.Anim(key, hot || item.Chip.Active, 0.2f);
				var fill = item.Chip.Active ? Color.Lerp(Theme.Slot, Theme.Accent, 0.4f) : Color.Lerp(Theme.Card, Theme.CardHover, anim);
				HubKit.Box(sb, chip, fill * HubPrefs.Opacity);
				int textX = chip.X + 10;
				if (item.Chip.Flag != null)
				{
					HubFlags.Draw(sb, item.Chip.Flag, new Rectangle(chip.X + 8, chip.Y + 7, 21, 14), 1f);
					textX += 26;
				}
				HubKit.Text(sb, item.Chip.Label, textX, chip.Y + 6, item.Chip.Active ? Color.White : Theme.Text, 0.7f);
			}
			return rowY + ChipHeight + 8 - y;
		}

		/// <summary>Three switches: show sources, show progress, remember.</summary>
		private static int Toggles(SpriteBatch sb, int x, int y, int width)
		{
			var rows = new[]
			{
				("ask:t:src", "Show Sources", "A line with the sites the answer comes from.", (Func<bool>)(() => IxbeLia.Assistant.AskAssistant.ShowSources), (Action<bool>)(v => IxbeLia.Assistant.AskAssistant.ShowSources = v)),
				("ask:t:prog", "Show Searches", "Gray lines with what it searched and read, above the working line.", (Func<bool>)(() => IxbeLia.Assistant.AskAssistant.ShowProgress), (Action<bool>)(v => IxbeLia.Assistant.AskAssistant.ShowProgress = v)),
				("ask:t:mem", "Remember Conversation", "Follow-up questions know what you asked before (last 4).", (Func<bool>)(() => IxbeLia.Assistant.AskAssistant.Remember), (Action<bool>)(v => IxbeLia.Assistant.AskAssistant.Remember = v)),
			};
			// Three cards sit side by side when the width is at least 620 px; otherwise they stack
			// in one column.
			int columns = width >= 620 ? 3 : 1;
			int gap = 8;
			// For example, a width of 700 gives (700 − 16) / 3 = 228 px per card.
			int cardWidth = (width - (columns - 1) * gap) / columns;
			for (int i = 0; i < rows.Length; i++)
			{
				var row = rows[i];
				// Column comes from i % columns and row from i / columns, with rows 48 px apart
				// (40 card + 8 gap).
				var card = new Rectangle(x + (i % columns) * (cardWidth + gap), y + (i / columns) * 48, cardWidth, 40);
				bool on = row.Item4();
				bool cardHot = HubInput.In(card);
				if (cardHot && HubInput.Hover(row.Item1, row.Item3))
				{
					row.Item5(!on);
					// The local flag is flipped too, so this frame already draws the new state.
					on = !on;
					IxbeLia.Core.ClientSettings.Save();
					HubInput.Sound(SoundID.MenuTick);
				}
				HubKit.Box(sb, card, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(row.Item1, cardHot, 0.2f)) * HubPrefs.Opacity);
				HubKit.Text(sb, row.Item2, card.X + 12, card.Y + 11, on ? Theme.Text : Theme.Muted, 0.76f, card.Width - 76);
				HubKit.Switch(sb, row.Item1 + ":sw", new Rectangle(card.Right - 56, card.Y + 9, 44, 22), on, cardHot);
			}
			// Ceiling division gives 1 line with three columns and 3 lines with one column.
			int lines = (rows.Length + columns - 1) / columns;
			// With one column this is 120 + 16 + 8 = 144 px below y, which is where the memory
			// line starts.
			int top = y + lines * 40 + (lines - 1) * 8 + 8;
			// Shows "Nothing remembered" at zero and the singular "question" at one.
			string memory = IxbeLia.Assistant.AskAssistant.Remembered == 0 ? "Nothing remembered" : IxbeLia.Assistant.AskAssistant.Remembered + " question" + (IxbeLia.Assistant.AskAssistant.Remembered == 1 ? "" : "s") + " remembered";
			HubKit.Text(sb, memory, x + 4, top + 7, Theme.Muted, 0.7f);
			// The Forget button sits just after the memory text and is enabled only when something
			// is remembered.
			if (HubKit.Button(sb, "ask:forget", new Rectangle(x + 12 + (int)HubKit.Measure(memory, 0.7f), top, 100, ChipHeight), "Forget", Theme.Slot, "Start a new conversation", enabled: IxbeLia.Assistant.AskAssistant.Remembered > 0))
			{
				IxbeLia.Assistant.AskAssistant.Forget();
				HubInput.Sound(SoundID.MenuClose);
			}
			// This matches the cards block height used for top plus the height of the memory row.
			return lines * 40 + (lines - 1) * 8 + 8 + ChipHeight;
		}

		private static string ModelName(string model)
		{
			// Only the part after the first slash is kept, so "a/b/c" becomes "b/c", and a name
			// with no slash is returned as is.
			int slash = model.IndexOf('/');
			return slash < 0 ? model : model.Substring(slash + 1);
		}
	}
}
