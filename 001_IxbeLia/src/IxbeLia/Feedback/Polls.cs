/*
 * Fetches one poll from a server once the game's async load has finished, shows it as a modal
 * panel on the title menu, and posts the answer back with the install tag. BeginMenuFrame must run
 * each menu frame before Draw. It starts the fetch once, ends the thanks screen when its time is
 * up, and while the panel is modal copies the left mouse flags into private fields and clears the
 * game's own flags. Draw then lays out the panel and consumes those copied clicks through Clicked.
 * The state moves from None to Asking when an unseen poll arrives, then to Sending, then to Thanks
 * or Failed, and back to None on close or after thanks. Ids of polls that were answered, or
 * dismissed for good, are kept in a JSON file so they are not asked again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReLogic.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.Localization;

namespace IxbeLia.Feedback
{
	/// <summary>
	/// A question from the team, shown on the title screen and only there.
	/// An answer travels with the install's opaque tag.
	/// </summary>
	public static class Polls
	{
		/// <summary>A question from the team: options to pick, optionally with free text, or free text only.</summary>
		private sealed class Poll
		{
			[JsonProperty("id")]
			public string Id;
			[JsonProperty("kind")]
			public string Kind;
			[JsonProperty("multi")]
			public bool Multi;
			[JsonProperty("other")]
			public bool Other;
			[JsonProperty("question")]
			public Dictionary<string, string> Question;
			[JsonProperty("options")]
			public List<Dictionary<string, string>> Options;
		}

		/// <summary>
		/// Record on disk of poll ids not to be shown again; LoadSeen gives an empty one when the
		/// file is missing or unreadable.
		/// </summary>
		private sealed class Seen
		{
			[JsonProperty("done")]
			public List<string> Done = new List<string>();
		}

		/// <summary>
		/// None hides the panel; Asking and Failed accept input; Sending waits for the upload;
		/// Thanks shows the confirmation until _thanksUntil passes or a click lands.
		/// </summary>
		private enum State { None, Asking, Sending, Thanks, Failed }

		/// <summary>
		/// DrawField cuts the typed text to this many characters each frame, and a counter appears
		/// once the text passes 225.
		/// </summary>
		public const int TextLimit = 300;

		/// <summary>Where the questions come from and the answers go.</summary>
		[Setting("PollServer")]
		public static string Server = "https://client.example";

		private static State _state;
		private static Poll _poll;
		/// <summary>
		/// Indexes into _poll.Options; a single-choice poll keeps at most one.
		/// </summary>
		private static readonly HashSet<int> _picked = new HashSet<int>();
		private static string _text = "";
		private static bool _started;
		/// <summary>
		/// Whether the text box is taking keyboard input.
		/// </summary>
		private static bool _typing;
		private static string _error;
		private static DateTime _thanksUntil;
		private static readonly Color Gold = new Color(255, 231, 69);
		private static readonly Color Soft = new Color(200, 205, 230);
		/// <summary>
		/// Copies of the game's left mouse flags, taken in BeginMenuFrame before those are cleared;
		/// Clicked consumes _leftRelease so that one click reaches one widget.
		/// </summary>
		private static bool _left, _leftRelease;
		/// <summary>
		/// The widget key hovered last frame, which Draw compares against so the tick sound plays
		/// only when the hover moves to a new widget.
		/// </summary>
		private static string _hovered;

		private static string FilePath => Path.Combine(ClientSettings.IxbeLiaFolder, "Feedback", "Polls.json");

		/// <summary>
		/// Kind "text" means free text only, with no options.
		/// </summary>
		private static bool IsText => _poll?.Kind == "text";

		/// <summary>
		/// The panel counts as open only on the main menu screen (menuMode 0), and it gives way
		/// while the updater's modal is up.
		/// </summary>
		public static bool IsModal => _state != State.None && Main.gameMenu && Main.menuMode == 0 && !Updater.IsModal;

		/// <summary>
		/// A text poll needs non-blank text; an option poll needs at least one pick, or non-blank
		/// text when the poll allows an "other" answer.
		/// </summary>
		private static bool CanSend => IsText ? !string.IsNullOrWhiteSpace(_text)
			: _picked.Count > 0 || (_poll.Other && !string.IsNullOrWhiteSpace(_text));

		public static void BeginMenuFrame()
		{
			// _started makes the fetch run once per session, and only after the game's async load
			// is complete.
			if (!_started && Main._isAsyncLoadComplete)
			{
				_started = true;
				Check();
			}

			if (_state == State.Thanks && DateTime.UtcNow >= _thanksUntil)
			{
				_state = State.None;
			}

			// The game's flags are cleared after copying, so the menu beneath sees no click while
			// the panel is open; right clicks are dropped entirely.
			if (IsModal)
			{
				_left = Main.mouseLeft;
				_leftRelease = Main.mouseLeftRelease;
				Main.mouseLeft = false;
				Main.mouseLeftRelease = false;
				Main.mouseRight = false;
				Main.mouseRightRelease = false;
			}
		}

		private static void Check()
		{
			// Runs off the main thread; any failure, network or JSON, is only written to the
			// console and leaves no poll shown.
			Task.Run(() =>
			{
				try
				{
					Poll poll;
					// OR-ing in Tls12 keeps whatever protocols the process already allows.
					ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
					using (WebClient client = Client())
					{
						string json = client.DownloadString(Server + "/api/poll");
						poll = JsonConvert.DeserializeObject<Poll>(json);
						bool text = poll?.Kind == "text";
						// A poll is dropped if it lacks an id or a question, or if it is an option
						// poll with fewer than two options; text polls need no options.
						if (poll?.Id == null || poll.Question == null || (!text && (poll.Options == null || poll.Options.Count < 2)))
						{
							return;
						}

						string id = poll.Id;
						if (!LoadSeen().Done.Contains(id))
						{
							// UI state changes only on the main thread, through the queued action;
							// _typing starts on for text polls so the player can type at once.
							Main.QueueMainThreadAction(() =>
							{
								_poll = poll;
								_picked.Clear();
								_text = "";
								_typing = IsText;
								_state = State.Asking;
								SoundEngine.PlaySound(SoundID.MenuOpen);
							});
						}
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("[SeldaZo] " + e.Message);
				}
			});
		}

		private static WebClient Client()
		{
			// Each call makes a new client that the caller disposes; UTF-8 lets translated text
			// decode, and no-cache makes a changed poll visible.
			WebClient client = new WebClient { Encoding = Encoding.UTF8 };
			client.Headers[HttpRequestHeader.UserAgent] = "IxbeLia/" + ClientInfo.FullVersion;
			client.Headers[HttpRequestHeader.CacheControl] = "no-cache";
			return client;
		}

		/// <summary>
		/// A missing file, an unreadable file or one that deserializes to null all give an empty
		/// record; exceptions are logged, not thrown.
		/// </summary>
		private static Seen LoadSeen()
		{
			try
			{
				if (File.Exists(FilePath))
				{
					return JsonConvert.DeserializeObject<Seen>(File.ReadAllText(FilePath)) ?? new Seen();
				}
			}
			catch (Exception e)
			{
				ClientLog.LogException(e);
			}
			return new Seen();
		}

		/// <summary>
		/// Reads, changes and rewrites the whole file, skipping an id it already holds and creating
		/// the folder if needed; a failure is only logged, so the poll may come back next session.
		/// </summary>
		private static void Remember(string id)
		{
			try
			{
				Seen seen = LoadSeen();
				if (!seen.Done.Contains(id))
				{
					seen.Done.Add(id);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(seen, Formatting.Indented));
			}
			catch (Exception e)
			{
				ClientLog.LogException(e);
			}
		}

		/// <summary>
		/// Picks a translation for the current language in this order: the exact key with non-blank
		/// text, then any key with the same part before '-', then "en", then the first value, then
		/// "". For example, lang "pt-br" with keys {"pt","en"} has no exact match, bare "pt"
		/// matches the "pt" key, and that text is returned.
		/// </summary>
		private static string Pick(Dictionary<string, string> texts)
		{
			if (texts == null)
			{
				return "";
			}

			string lang = L10n.Current ?? "en";
			if (texts.TryGetValue(lang, out string exact) && !string.IsNullOrWhiteSpace(exact))
			{
				return exact;
			}

			//'pt-br' against a server that only wrote 'pt': same language either way.
			string bare = lang.Split('-')[0];
			KeyValuePair<string, string> near = texts.FirstOrDefault(t => t.Key.Split('-')[0].Equals(bare, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(t.Value));
			// When nothing matches, FirstOrDefault gives a default pair whose Value is null, and
			// that is how a failed search is detected here.
			if (near.Value != null)
			{
				return near.Value;
			}

			return texts.TryGetValue("en", out string english) ? english : texts.Values.FirstOrDefault() ?? "";
		}

		private static void Send()
		{
			// The poll and the body are captured on the main thread before the upload, so later
			// edits to _picked or _text don't change what is sent; choices are sent sorted
			// ascending.
			Poll poll = _poll;

			object body = new
			{
				poll = poll.Id,
				install = FeedbackReports.InstallTag,
				lang = L10n.Current ?? "en",
				version = ClientInfo.FullVersion,
				choices = _picked.OrderBy(i => i).ToArray(),
				//The box only belongs to the answer when the question shows it.
				text = IsText || poll.Other ? _text.Trim() : ""
			};

			// In Sending, Draw shows no buttons, so Send can't run again while the upload is under
			// way.
			_state = State.Sending;
			_typing = false;
			Task.Run(() =>
			{
				string error = null;
				try
				{
					ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
					using (WebClient client = Client())
					{
						client.Headers[HttpRequestHeader.ContentType] = "application/json";
						client.UploadString(Server + "/api/poll/answer", "POST", JsonConvert.SerializeObject(body));
					}
				}
				catch (WebException we) when (we.Response is HttpWebResponse hr && ((int)hr.StatusCode == 409 || (int)hr.StatusCode == 410))
				{
					//Already recorded, or the question is closed: nothing to keep asking about.
				}
				catch (Exception e)
				{
					error = e.Message;
				}

				// The result is applied on the main thread: success records the id and shows
				// thanks for 2.5 seconds, while failure keeps the answer and shows the message
				// with a "Try again" button.
				Main.QueueMainThreadAction(() =>
				{
					if (error == null)
					{
						Remember(poll.Id);
						_state = State.Thanks;
						_thanksUntil = DateTime.UtcNow.AddSeconds(2.5);
						SoundEngine.PlaySound(SoundID.MenuOpen);
					}
					else
					{
						_error = error;
						_state = State.Failed;
					}
				});
			});
		}

		/// <summary>"Later" shelves it for this session; "Don't ask again" shelves it for good.</summary>
		private static void Close(bool forever)
		{
			if (forever && _poll != null)
			{
				Remember(_poll.Id);
			}
			_typing = false;
			_state = State.None;
			SoundEngine.PlaySound(SoundID.MenuClose);
		}

		/// <summary>
		/// Draws the panel and handles its input in the same pass. Height is 120 + lines×26 +
		/// options×40, plus 54 when the text box shows, plus 70, plus 26 on failure; for example, 3
		/// lines, 3 options and a text box give 120+78+120+54+70 = 442.
		/// </summary>
		public static void Draw(SpriteBatch sb)
		{
			if (!IsModal || _poll == null)
			{
				return;
			}
			Main.LocalPlayer.mouseInterface = true;
			DynamicSpriteFont font = FontAssets.MouseText.Value;
			int sw = Main.screenWidth, sh = Main.screenHeight;
			sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(0, 0, sw + 2, sh + 2), Color.Black * 0.55f);

			int width = Math.Min(600, sw - 32);
			string question = Pick(_poll.Question);
			string[] asked = Utils.WordwrapString(question, font, width - 60, 5, out int lines);
			// One more than the wrap count, capped at the five lines WordwrapString was asked for.
			lines = Math.Min(lines + 1, 5);
			int optionsH = IsText ? 0 : _poll.Options.Count;
			bool asksOther = IsText || _poll.Other;
			int height = 120 + lines * 26 + optionsH * 40 + (asksOther ? 54 : 0) + 70;
			if (_state == State.Failed)
			{
				height += 26;
			}

			// Centered, but its top stays at least 8 px from the screen edge when the panel is
			// taller than the screen.
			Rectangle panel = new Rectangle((sw - width) / 2, Math.Max(8, (sh - height) / 2), width, height);
			Utils.DrawInvBG(sb, panel, new Color(33, 43, 79) * 0.96f);

			Utils.DrawBorderStringBig(sb, L10n.T(_state == State.Thanks ? "Thank you!" : "Quick question"), new Vector2(panel.Center.X, panel.Y + 30), Gold, 0.55f, 0.5f, 0.5f);

			float y = panel.Y + 62;
			Centered(sb, font, L10n.T("The IxbeLia team would like to know"), panel.Center.X, y, Soft, 0.8f);
			y += 30;

			for (int i = 0; i < lines; i++)
			{
				Centered(sb, font, asked[i] ?? "", panel.Center.X, y, Color.White, 1f);
				y += 26;
			}
			y += 8;

			Point mouse = new Point(Main.mouseX, Main.mouseY);
			string hovered = null;
			// Options and the text box react only in Asking or Failed, not while sending or
			// thanking.
			bool asking = _state == State.Asking || _state == State.Failed;

			if (!IsText)
			{
				Centered(sb, font, L10n.T(_poll.Multi ? "Pick one or more:" : "Pick one:"), panel.Center.X, y - 4, Soft * 0.8f, 0.75f);
				y += 16;

				for (int i = 0; i < optionsH; i++)
				{
					Rectangle box = new Rectangle(panel.X + 30, (int)y, panel.Width - 60, 34);
					bool picked = _picked.Contains(i);
					bool over = asking && box.Contains(mouse);
					Utils.DrawInvBG(sb, box, picked ? new Color(73, 94, 171) : over ? new Color(63, 82, 151) : new Color(45, 58, 110) * 0.9f);

					Rectangle mark = new Rectangle(box.X + 8, box.Y + 7, 20, 20);
					Utils.DrawInvBG(sb, mark, new Color(15, 20, 45) * 0.95f);
					if (picked)
					{
						sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(mark.X + 5, mark.Y + 5, 10, 10), Gold);
					}

					string option = Pick(_poll.Options[i]);
					// Each pass cuts four characters and adds "...", one shorter in net, until the
					// text at 0.9 scale fits the box width minus 50, or only four characters are
					// left.
					for (; option.Length > 4 && font.MeasureString(option).X * 0.9f > box.Width - 50;) { option = option.Substring(0, option.Length - 4) + "..."; }
					Shadowed(sb, font, option, new Vector2(box.X + 38, box.Y + 8), picked || over ? Gold : Color.White, 0.9f);

					if (over)
					{
						hovered = $"option{i}";
						if (Clicked())
						{
							// Clicking a picked option unpicks it; in a single-choice poll,
							// picking clears the others first.
							if (picked) { _picked.Remove(i); } else { if (!_poll.Multi) { _picked.Clear(); } _picked.Add(i); }
							SoundEngine.PlaySound(SoundID.MenuTick);
						}
					}
					y += 40;
				}
			}

			if (asksOther)
			{
				y += 4;
				Rectangle field = new Rectangle(panel.X + 30, (int)y, panel.Width - 60, 40);
				DrawField(sb, font, field, mouse, asking, ref hovered);
				y += 54;
			}

			if (_state == State.Failed)
			{
				Centered(sb, font, L10n.T("Could not send it:") + " " + _error, panel.Center.X, y, new Color(255, 160, 160), 0.8f);
			}

			// Three 160 px buttons at center −250, −80 and +90, with 10 px gaps between them.
			int buttonsY = panel.Bottom - 58;
			switch (_state)
			{
				case State.Asking:
				case State.Failed:
					Rectangle a = new Rectangle(panel.Center.X - 250, buttonsY, 160, 40);
					Rectangle b = new Rectangle(panel.Center.X - 80, buttonsY, 160, 40);
					Rectangle c = new Rectangle(panel.Center.X + 90, buttonsY, 160, 40);
					if (Button(sb, font, a, _state == State.Failed ? "Try again" : "Send", mouse, CanSend, ref hovered))
					{
						SoundEngine.PlaySound(SoundID.MenuOpen);
						Send();
					}
					if (Button(sb, font, b, "Later", mouse, true, ref hovered))
					{
						Close(false);
					}
					if (Button(sb, font, c, "Don't ask again", mouse, true, ref hovered))
					{
						Close(true);
					}
					break;
				case State.Sending:
					Centered(sb, font, L10n.T("Sending..."), panel.Center.X, buttonsY + 10, Gold, 1f);
					break;
				case State.Thanks:
					Centered(sb, font, L10n.T("Your answer was sent."), panel.Center.X, buttonsY + 10, new Color(150, 230, 170), 1f);
					// On the thanks screen, any click closes the panel early.
					if (Clicked())
					{
						_state = State.None;
					}
					break;
			}

			if (hovered != null && hovered != _hovered)
			{
				SoundEngine.PlaySound(SoundID.MenuTick);
			}
			_hovered = hovered;
		}

		/// <summary>
		/// A click inside the box turns typing on and clears pending input; a click elsewhere turns
		/// it off. While typing, the game's text input goes to _text each frame.
		/// </summary>
		private static void DrawField(SpriteBatch sb, DynamicSpriteFont font, Rectangle field, Point mouse, bool asking, ref string hovered)
		{
			if (asking && field.Contains(mouse))
			{
				hovered = "field";
				if (Clicked())
				{
					_typing = true;
					Main.clrInput();
				}
			}
			else if (asking && _left && _leftRelease)
			{
				//Clicking elsewhere stops typing.
				_typing = false;
			}

			Utils.DrawInvBG(sb, field, _typing ? new Color(40, 55, 110) : new Color(15, 20, 45) * 0.95f);

			if (_typing && asking)
			{
				Terraria.GameInput.PlayerInput.WritingText = true;
				Main.chatRelease = false;
				Main.instance.HandleIME();

				string before = _text ?? "";
				string typed = Main.GetInputText(before, false);
				_text = typed.Length > TextLimit ? typed.Substring(0, TextLimit) : typed;

				// Escape and Enter only stop typing; neither sends the answer.
				if (Main.inputTextEscape)
				{
					Main.inputTextEscape = false;
					_typing = false;
				}
				if (Main.inputTextEnter)
				{
					Main.inputTextEnter = false;
					_typing = false;
				}
			}

			string placeholder = L10n.T(IsText ? "Write your answer here" : "Something else? Write it here");
			string shown = string.IsNullOrEmpty(_text) ? placeholder : _text;
			Color color = string.IsNullOrEmpty(_text) ? new Color(120, 130, 160) : Color.White;
			float width = field.Width - 24;
			// Characters are dropped from the front until the text plus a caret fits at 0.9 scale,
			// so a long answer shows its tail.
			while (shown.Length > 0 && font.MeasureString(shown + "|").X * 0.9f > width)
			{
				shown = shown.Substring(1);
			}
			// The caret blinks every 30 update ticks; over an empty box it replaces the
			// placeholder.
			if (_typing && asking && Main.GameUpdateCount / 30 % 2 == 0)
			{
				shown = (string.IsNullOrEmpty(_text) ? "" : shown) + "|";
				color = Color.White;
			}

			font.DrawString(sb, shown, new Vector2(field.X + 12, field.Y + 10), color, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);

			if (_text.Length > 225)
			{
				string count = _text.Length + "/" + TextLimit;
				font.DrawString(sb, count, new Vector2(field.Right - 8 - font.MeasureString(count).X * 0.7f, field.Bottom + 2), Soft * 0.7f, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
			}
		}

		/// <summary>
		/// Takes the click, so that one click reaches one widget only.
		/// </summary>
		private static bool Clicked()
		{
			if (_left && _leftRelease)
			{
				_leftRelease = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A disabled button is never hovered or clicked. The label shrinks to fit the width minus
		/// 12 px and moves down to stay centered; a 296 px label in a 160 px box gets scale 148/296
		/// = 0.5 and moves down 4 px.
		/// </summary>
		private static bool Button(SpriteBatch sb, DynamicSpriteFont font, Rectangle box, string text, Point mouse, bool enabled, ref string hovered)
		{
			bool over = enabled && box.Contains(mouse);
			Utils.DrawInvBG(sb, box, !enabled ? new Color(45, 50, 80) * 0.7f : over ? new Color(73, 94, 171) : new Color(63, 82, 151) * 0.8f);
			string shown = L10n.T(text);
			float scale = Math.Min(1f, (box.Width - 12) / Math.Max(1f, font.MeasureString(shown).X));
			Centered(sb, font, shown, box.Center.X, box.Y + 9 + (1f - scale) * 8, !enabled ? Color.White * 0.4f : over ? Gold : Color.White, scale);

			if (!over)
			{
				return false;
			}
			hovered = text;
			return Clicked();
		}

		private static void Centered(SpriteBatch sb, DynamicSpriteFont font, string text, float centerX, float y, Color color, float scale)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			Vector2 size = font.MeasureString(text) * scale;
			Shadowed(sb, font, text, new Vector2(centerX - size.X / 2f, y), color, scale);
		}

		/// <summary>
		/// Four black copies offset 1.5 px diagonally, then the text on top.
		/// </summary>
		private static void Shadowed(SpriteBatch sb, DynamicSpriteFont font, string text, Vector2 at, Color color, float scale)
		{
			for (int i = 0; i < 4; i++)
			{
				Vector2 offset = new Vector2(i % 2 == 0 ? -1.5f : 1.5f, i < 2 ? -1.5f : 1.5f);
				font.DrawString(sb, text, at + offset, Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			}
			font.DrawString(sb, text, at, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}
	}
}
