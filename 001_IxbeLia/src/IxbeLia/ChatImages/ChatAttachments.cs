/*
 * Holds a row of up to eight attachments for the next chat message and draws them as chips above
 * the chat input, beside the attach, GIF, emoji and Plugin Maker mode controls. Pictures and
 * videos are prepared on background tasks, GIF search results go in as links that need no upload,
 * and other mods' shares bring their own drawing, readiness and error callbacks. TrySend moves the
 * whole row into a Sending record and runs Upload on a worker thread. Upload waits for each
 * attachment in turn, uploads prepared data and collects links and errors, then queues Deliver on
 * the main thread to submit the chat line. Update should run each frame so that ready chips get
 * previews, and BeforeChatBar takes clicks on the controls before the chat bar sees them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLia.Assistant.PluginMaker;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Net.Pipe;
using IxbeLia.Sharing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.ID;

namespace IxbeLia.ChatImages {
	// Pictures, GIFs and videos you attach to the chat line before you press Enter.
	// They are shown as thumbnails above the text box, and when you send the message
	// each one is uploaded and added to it as an imgur link.
	public static class ChatAttachments {
		/// <summary>
		/// Height in pixels of every chip, and the base for preview sizes and for StripHeight.
		/// </summary>
		private const int ChipSize = 64;
		/// <summary>
		/// Passed through L10n.T both when measured and when drawn, so the chip's width matches the
		/// words it shows.
		/// </summary>
		private const string ModeChipText = "Plugin Maker";

		/// <summary>
		/// Stays true while a share is pending or an upload is running, even after chat pictures
		/// are switched off, so those still draw and finish.
		/// </summary>
		private static bool Active => ChatImages.Enabled
			|| _pending.Any(a => a.ShareTag != null) || _sending.Count > 0;

		// One thing attached to the next message: a picture, a video, a link or another mod's share.
		internal sealed class Attachment {
			public string Name;
			public bool IsVideo;                 // sent to imgur as a GIF
			/// <summary>
			/// Runs from 0 to 1; video conversion reports into it, and Upload counts it as the
			/// first half of this item's slice of the bar.
			/// </summary>
			public volatile float Progress;
			public volatile bool Ready;
			public volatile bool Failed;
			public volatile bool Cancelled;      // set when the chip is removed
			public volatile string Status = "Preparing...";
			public string Error;
			/// <summary>
			/// Filled by Prepare's task before Ready is set, so a ready non-share item has either
			/// this or a Link.
			/// </summary>
			public PictureFiles.Prepared Prepared;
			public string Link;                  // or a picture already on imgur (a GIF search result)
			public string PreviewLink;           // a small version of it, when the link itself is full size
			public ImageFrames Preview;
			public bool PreviewLoading;
			/// <summary>
			/// For a share, this tag is what goes into the link list, possibly replaced by
			/// ShareFinalTag when the message is sent.
			/// </summary>
			public string ShareTag;
			public Action<SpriteBatch, Rectangle> DrawShare;
			public Func<bool> ShareReady;
			public Func<float> ShareProgress;
			public Func<string> ShareError;
			public Action ShareSent;
			public Func<string> ShareFinalTag;
		}

		// Another mod's attachment waits in the chip row the same way as a picture and
		// goes with the message once it reports itself ready. It can be taken off before
		// that with the others.
		public static bool AddShare(
			string name, string tag, Action<SpriteBatch, Rectangle> draw,
			Func<bool> ready, Func<float> progress, Func<string> error, Action sent,
			Func<string> finalTag = null) {
			// A tag that is already pending counts as success, so the same share is never added
			// twice and the limit is not checked for it.
			if (_pending.Any(a => a.ShareTag == tag)) return true;
			if (!Room()) return false;
			// A share is marked ready at once; whether it can really go is asked of its own
			// callbacks when the message is sent.
			_pending.Add(new Attachment {
				Name = name, ShareTag = tag, DrawShare = draw, ShareReady = ready,
				ShareProgress = progress, ShareError = error, ShareSent = sent, ShareFinalTag = finalTag,
				Ready = true, Progress = 1f, Status = "Ready",
			});
			return true;
		}

		/// <summary>
		/// A missing error callback counts as no error and a missing ready callback counts as
		/// ready.
		/// </summary>
		private static bool ShareGoes(Attachment a) =>
			a.ShareError?.Invoke() == null && (a.ShareReady?.Invoke() ?? true);

		public static int Count => _pending.Count;

		// How much the chat box has grown upwards to make room for the chips.
		public static int StripHeight => Active && Main.drawingPlayerChat
			? (_pending.Count > 0 ? ChipSize + 12 : 0) + (_sending.Count > 0 ? 28 : 0)
			: 0;

		public static bool ShowsButton => ChatImages.Enabled && ChatImages.AttachButton;

		public static bool ShowsGifButton => ChatImages.Enabled && ChatImages.GifButton;

		// Room the buttons and the mode chip take up beside the chat bar.
		public static float ButtonsWidth => (ShowsButton ? 34 : 0)
			+ (ShowsGifButton ? 34 : 0)
			+ (EmoticonPicker.Button ? 32 : 0)
			+ (PluginAgent.ChatMode ? ModeChipWidth + 6 : 0);

		// The mode chip sizes itself to its words (in the game's language).
		private static float ModeChipWidth =>
			FontAssets.MouseText.Value.MeasureString(L10n.T(ModeChipText)).X * 0.7f + 34;

		private static void DrawModeChip(SpriteBatch sb) {
			// The chip sits 6 pixels left of the leftmost button shown; ClickModeChip builds the
			// same rectangle, so both must change together.
			var anchor = EmoticonPicker.Button ? EmoticonButtonRect : ShowsGifButton ? GifButtonRect : ButtonRect;
			int cw = (int)ModeChipWidth;
			var r = new Rectangle(anchor.X - cw - 6, anchor.Center.Y - 11, cw, 22);
			bool hover = r.Contains(Main.mouseX, Main.mouseY) && !PlayerInput.IgnoreMouseInterface;
			if (hover) {
				Main.LocalPlayer.mouseInterface = true;
				Main.instance.MouseText(L10n.T(
					"Plugin Maker mode: what you write goes to the Plugin Maker, not the server.\n.pai again (or a click here) to leave."));
			}
			Utils.DrawInvBG(sb, r,
				(hover ? new Color(60, 100, 150) : new Color(40, 70, 110)) * 0.95f);
			// A loading ring, and the name after it.
			var center = new Vector2(r.X + 12, r.Center.Y);
			// The angle keeps growing with visual-effects time, which turns the ring.
			float t = (float)(Main.timeForVisualEffects * 0.02);
			const int dots = 4;
			// Each bar is centred on the point, so four bars spaced a quarter of pi apart give
			// eight spokes around it.
			for (int i = 0; i < dots; i++) {
				sb.Draw(TextureAssets.MagicPixel.Value, center,
					new Rectangle(0, 0, 1, 1),
					new Color(150, 220, 255),
					t + i * MathHelper.Pi / dots,
					new Vector2(0.5f, 0.5f), new Vector2(11f, 1.6f), SpriteEffects.None, 0f);
			}
			Utils.DrawBorderString(sb, L10n.T(ModeChipText),
				new Vector2(r.X + 24, r.Y + 3), new Color(150, 220, 255), 0.7f);
		}

		private static bool ClickModeChip() {
			// Only a fresh press counts, one where mouseLeftRelease is still set.
			if (!PluginAgent.ChatMode || PlayerInput.IgnoreMouseInterface) return false;
			if (!(Main.mouseLeft && Main.mouseLeftRelease)) return false;
			var anchor = EmoticonPicker.Button ? EmoticonButtonRect : ShowsGifButton ? GifButtonRect : ButtonRect;
			int cw = (int)ModeChipWidth;
			var r = new Rectangle(anchor.X - cw - 6, anchor.Center.Y - 11, cw, 22);
			if (!r.Contains(Main.mouseX, Main.mouseY)) return false;
			// Clearing mouseLeftRelease uses up the click, so no later handler in this frame
			// reacts to it.
			Main.mouseLeftRelease = false;
			Main.LocalPlayer.mouseInterface = true;
			SoundEngine.PlaySound(SoundID.MenuTick);
			// Returning true makes BeforeChatBar skip the other buttons for this frame.
			PluginAgent.SetChatMode(false);
			return true;
		}

		// Attach a picture or a video. Videos are turned into a GIF first.
		public static bool AddFile(string path) {
			// The kind of file is checked before whether it exists, so an unsupported name gets
			// the type message even when the file is missing.
			if (!ChatImages.Enabled) return false;
			bool video = PictureFiles.IsVideo(path);
			if (!video && !PictureFiles.IsPicture(path)) {
				ClientChat.Error(Path.GetFileName(path) + " is not a picture or a video IxbeLia can send.");
				return false;
			}
			if (!File.Exists(path)) {
				ClientChat.Error("Can't find " + path);
				return false;
			}
			if (!Room()) return false;
			// The chip joins the row before its data is ready, so it can show progress while
			// Prepare works on a worker thread.
			var attachment = new Attachment { Name = Path.GetFileName(path), IsVideo = video, Status = video ? "Making a GIF..." : "Preparing..." };
			_pending.Add(attachment);
			Prepare(attachment, () => {
				if (!video) return PictureFiles.FromPictureFile(path);
				// The progress callback fills the chip's bar, and the cancel check lets the
				// conversion stop once Remove sets Cancelled.
				return PictureFiles.FromVideo(path, ChatImages.GifWidth, ChatImages.GifFps, ChatImages.GifSeconds,
					p => attachment.Progress = p, () => attachment.Cancelled);
			});
			return true;
		}

		// A picture from the clipboard or a screenshot.
		private static void AddPicture(Pixels picture) {
			if (!Room()) return;
			var attachment = new Attachment { Name = "Pasted picture" };
			_pending.Add(attachment);
			// The name gets the local time down to the second.
			Prepare(attachment, () => PictureFiles.FromPixels(picture,
				"picture-" + DateTime.Now.ToString("yyyyMMdd-HHmmss")));
		}

		private static bool Room() {
			// Eight is the limit for every way of adding, shares included; DrawChips hides its
			// plus chip at the same count.
			if (_pending.Count >= 8) {
				ClientChat.Error("A message takes up to " + 8 + " pictures.");
				return false;
			}
			return true;
		}

		private static void Prepare(Attachment attachment, Func<PictureFiles.Prepared> make) {
			// Runs on the thread pool; the fields are set in this order so that Ready only turns
			// true after Prepared and Status are in place.
			Task.Run(() => {
				try {
					attachment.Prepared = make();
					attachment.Progress = 1f;
					// Example: 512000 bytes shows "500 KB" and 3145728 bytes shows "3.0 MB".
					attachment.Status = Size(attachment.Prepared.Data.Length);
					attachment.Ready = true;
				} catch (OperationCanceledException) {
					// No Error is set here, so Upload drops a cancelled item without printing a
					// message.
					attachment.Failed = true; // cancelled by removing its chip
				} catch (Exception caught) {
					attachment.Error = caught.Message;
					attachment.Status = "Failed";
					attachment.Failed = true;
					// The message of an InvalidOperationException still shows on the chip, but it
					// is not logged.
					if (!(caught is InvalidOperationException)) ClientLog.LogException(caught);
				}
			});
		}

		// A GIF search result is added as the link itself: it is already on imgur, so
		// there is nothing to upload.
		public static bool AddLink(GifItem gif) {
			// Room is only reached when the GIF and its link pass, so only a full row prints an
			// error.
			if (gif == null || !ChatImages.IsImageLink(gif.Url) || !Room()) return false;
			_pending.Add(new Attachment {
				Name = string.IsNullOrWhiteSpace(gif.Title) ? "GIF" : gif.Title,
				Link = gif.Url,
				PreviewLink = gif.Preview ?? gif.Url,
				Ready = true,
				Progress = 1f,
				Status = "GIF",
			});
			return true;
		}

		// The finished pictures and links leave the row and are handed over; shares stay.
		internal static List<(byte[] data, string contentType, string link)> TakeReady() {
			// Shares and items that are still preparing or have failed stay in the row.
			var sent = _pending.Where(a => a.ShareTag == null && IsUsable(a)).ToList();
			foreach (var a in sent) { _pending.Remove(a); a.Preview?.Dispose(); }
			// Each tuple holds either the prepared bytes and content type, or a link, with the
			// other part null.
			return sent.Select(a => (a.Prepared?.Data, a.Prepared?.ContentType, a.Link)).ToList();
		}

		// Usable now: a share that can go, or a picture that is ready and not failed.
		private static bool IsUsable(Attachment a) =>
			a.ShareTag != null ? ShareGoes(a)
				: a.Ready && !a.Failed && (a.Prepared != null || a.Link != null);

		/// <summary>
		/// Counts usable shares as well as usable pictures and links.
		/// </summary>
		internal static int ReadyCount => _pending.Count(IsUsable);

		internal static void Remove(Attachment attachment) {
			// Setting Cancelled first lets the work that checks it (video conversion, upload,
			// preview loading) stop or throw its result away.
			attachment.Cancelled = true; // a video still being made stops with the chip
			_pending.Remove(attachment);
			attachment.Preview?.Dispose();
			attachment.Preview = null;
		}

		public static void Clear() {
			// Iterates over a copy because Remove changes _pending.
			foreach (var attachment in _pending.ToList()) Remove(attachment);
		}

		// Picture and video files in the clipboard are attached first, otherwise a
		// picture in it.
		public static bool TryPaste() {
			if (!ChatImages.Enabled || !ChatImages.PasteImages) return false;
			try {
				// Files win: a clipboard image is only looked at when no picture or video file is
				// there.
				var files = Desktop.ClipboardFiles().Where(f => PictureFiles.IsPicture(f) || PictureFiles.IsVideo(f)).ToList();
				if (files.Count > 0) {
					// AddFile may refuse some files (missing, or a full row) with its own message;
					// the paste still reports true.
					foreach (string file in files) AddFile(file);
					return true;
				}
				var picture = Desktop.ClipboardImage();
				if (picture != null) {
					AddPicture(picture);
					return true;
				}
			} catch (Exception caught) { ClientLog.LogException(caught); }
			return false;
		}

		/// <summary>
		/// Stops a second dialog from opening until the callback of the first runs, which also
		/// happens on cancel, when files is null.
		/// </summary>
		private static bool _pickerOpen;

		public static void OpenPicker() {
			if (!ChatImages.Enabled || _pickerOpen) return;
			_pickerOpen = true;
			var filters = new[] {
				new FileFilter("All files", "*"),
				new FileFilter("Pictures and videos", PictureFiles.PictureExtensions.Concat(PictureFiles.VideoExtensions).ToArray()),
				new FileFilter("Pictures", PictureFiles.PictureExtensions),
				new FileFilter("Videos (sent as a GIF)", PictureFiles.VideoExtensions),
				new FileFilter("Characters, schematics and items", ".plr", ".TEditSch", ".isaitem"),
			};
			// Chosen files go to FileShare.Attach rather than AddFile, so the sharing code decides
			// how each kind is attached.
			Desktop.OpenFiles("Send files in the chat", filters, true, Desktop.Pictures, files => {
				_pickerOpen = false;
				if (files == null) return;
				foreach (string file in files) IxbeLia.Sharing.FileShare.Attach(file);
				// Opens the chat box so the new chips can be seen.
				if (!Main.gameMenu && !Main.drawingPlayerChat) Main.OpenPlayerChat();
			});
		}

		public static bool TrySend(string text) {
			// With nothing pending, false lets the normal chat path send the text.
			if (!Active || _pending.Count == 0) return false;
			string typed = (text ?? "").Trim();
			// A non-null route gets the spoken text in place of the typed line.
			var route = PipeChat.RouteFor(typed, out string spoken);
			if (route == null) {
				// Without a route, a line starting with '/', the command character or '.' is left
				// to normal handling, and the attachments stay pending.
				if (typed.StartsWith("/") || (typed.Length > 0 && (typed[0] == ChatCommands.CommandSpecifier || typed[0] == '.')))
					return false; // command or secret character: handled (or passed through) normally
			}
			// The whole row moves over, unready items included; clearing _pending means new
			// attachments start the next message.
			var sending = new Sending { Text = route != null ? spoken : typed, Route = route, Attachments = _pending.ToList() };
			_pending.Clear();
			_sending.Add(sending);
			// Upload blocks with Sleep while it waits, so it runs off the main thread.
			Task.Run(() => Upload(sending));
			return true;
		}

		private static void Upload(Sending sending) {
			var links = new List<string>();
			var errors = new List<string>();
			// Each attachment owns 1/total of the bar. Example: the second of four (number 1),
			// half uploaded, gives (1 + 0.5) / 4 = 0.375.
			int total = sending.Attachments.Count;
			for (int i = 0; i < total; i++) {
				var a = sending.Attachments[i];
				int number = i;
				// Another mod's attachment: wait until it is ready or has failed.
				if (a.ShareTag != null) {
					// Polls every 100 ms until the share is ready or reports an error.
					while (!(a.ShareReady?.Invoke() ?? true) && a.ShareError?.Invoke() == null) {
						sending.Status = "Uploading " + a.Name + "...";
						sending.Progress = (number + (a.ShareProgress?.Invoke() ?? 0f)) / total;
						Thread.Sleep(100);
					}
					string error = a.ShareError?.Invoke();
					if (error != null) { errors.Add(a.Name + ": " + error); continue; }
					// A final tag from the mod replaces the pending one, so both the link list and
					// the ShareSent check below use the final tag.
					string finished = a.ShareFinalTag?.Invoke();
					if (finished != null) a.ShareTag = finished;
					links.Add(a.ShareTag);
					continue;
				}
				// Preparation fills the first half of the slice: a video at 0.6 shows (number +
				// 0.3) / total.
				while (!a.Ready && !a.Failed) {
					sending.Status = (a.IsVideo ? "Making a GIF..." : "Preparing...");
					sending.Progress = (number + a.Progress * 0.5f) / total;
					Thread.Sleep(100);
				}
				// A cancelled preparation has no Error and is dropped without a message.
				if (a.Failed) {
					if (a.Error != null) errors.Add(a.Name + ": " + a.Error);
				} else if (a.Link != null) {
					// already on imgur (a GIF search result): nothing to upload, and nothing new to remember
					links.Add(a.Link);
				} else {
					try {
						sending.Status = "Uploading" + (total > 1 ? " " + (number + 1) + " of " + total : "") + "...";
						var upload = ImgurClient.Send(a.Prepared.Data, a.Prepared.FileName, a.Prepared.ContentType,
							p => sending.Progress = (number + p) / total, () => a.Cancelled);
						// The upload result is remembered before its link is added to the list.
						ChatImages.RememberSent(upload);
						links.Add(upload.Link);
						// keep the sent picture, so you can look at it again like any received one
						try {
							// Writes the sent bytes to the cache file for this link, so the
							// picture need not be downloaded to be seen again; any failure here is
							// ignored and is not a send error.
							Directory.CreateDirectory(ChatImages.CacheFolder);
							File.WriteAllBytes(ChatPictures.Get(upload.Link).CacheFile, a.Prepared.Data);
						} catch { }
					} catch (Exception caught) {
						errors.Add(a.Name + ": " + caught.Message);
					}
				}
			}
			// Changes to the lists, chat output and mod callbacks run back on the main thread.
			Main.QueueMainThreadAction(() => {
				_sending.Remove(sending);
				foreach (var a in sending.Attachments) a.Preview?.Dispose();
				foreach (string error in errors) ClientChat.Error("Couldn't send " + error);
				Deliver(sending, links);
				// Tell the mods whose attachments went out.
				foreach (var a in sending.Attachments)
					if (a.ShareTag != null && links.Contains(a.ShareTag)) a.ShareSent?.Invoke();
			});
		}

		// Sends a message with links that are already uploaded right away.
		public static void SendNow(string text, List<string> links) =>
			Deliver(new Sending { Text = (text ?? "").Trim(), Attachments = new List<Attachment>() }, links ?? new List<string>());

		private static void Deliver(Sending sending, List<string> links) {
			// Nothing happens when there is no text and no link.
			if (links.Count == 0 && sending.Text.Length == 0) return;
			// When in the main menu or when netMode is 2, nothing is sent and the user is told
			// instead.
			if (Main.gameMenu || Main.netMode == 2) {
				ClientChat.Error("You left the world before the pictures were sent.");
				return;
			}
			if (sending.Route != null) {
				// A routed message sends its text with the links grouped by PictureCodes.Group,
				// and nothing more.
				PipeChat.SendWithPictures(sending.Route, sending.Text, PictureCodes.Group(links));
				return;
			}
			// When this pipe path applies but there are no links, it falls through to the normal
			// path below.
			if (ChatImages.ViaPipe || (links.Any(ShareChat.IsShareTag) && ShareChat.ViaPipe)) {
				// the pictures travel the pipe
				if (links.Count > 0) {
					// A single space is submitted when there is no text, so a chat line still goes
					// out alongside the pictures.
					Main.SubmitChatLine(sending.Text.Length > 0 ? sending.Text : " ", null);
					PipeChat.SendPictures(links, sending.Text);
					return;
				}
			}
			// Links that ChatData handles become encoded records: link records first, then file
			// records for share tags, with null records left out.
			var handles = links.Where(ChatData.Handles).ToList();
			var records = handles.Count == 0 ? null : ChatData.Encode(
				handles.Select(ChatData.LinkRecord).Concat(handles.Select(ShareChat.FileRecord).Where(r => r != null)));
			// When Encode returns null, the handled links are dropped with this message, but the
			// text and plain links are still sent.
			if (handles.Count > 0 && records == null)
				ClientChat.Error("That's too much to send in the chat at once.");
			// Plain links, neither handled by ChatData nor share tags, are shown as words in the
			// message.
			string visible = string.Join(" ", links.Where(l => !ChatData.Handles(l) && !ShareChat.IsShareTag(l)));
			// The first record rides inside the submitted line unless SecretChat is on, in which
			// case every record is sent on its own.
			bool carry = records != null && !SecretChat.On;
			string sent = (visible + (carry ? " " + records[0] : "")).Trim();
			// Example: text "hi", plain links a and b, and one handled link: "a b" plus the first
			// record goes with "hi", and the rest are sent with Skip(1).
			if (sending.Text.Length > 0 || sent.Length > 0)
				Main.SubmitChatLine(sending.Text, sent.Length > 0 ? sent : null);
			// The records that don't ride with the message go as entries of their own.
			if (records != null) ChatData.SendAlone(records.Skip(carry ? 1 : 0));
		}

		// Load the picture itself (or a smaller version of it) once it is ready.
		internal static void Update() {
			// PreviewLoading is never reset, so each attachment starts at most one preview load,
			// and one that fails leaves its chip without a picture.
			foreach (var a in _pending)
				if (a.Ready && a.Preview == null && !a.PreviewLoading && (a.Prepared != null || a.PreviewLink != null)) {
					a.PreviewLoading = true;
					var data = a.Prepared?.Data;
					var previewLink = a.PreviewLink;
					// Example: a UI scale of 1.5 gives 96, so ImageFrames.Open is given 240 (size
					// * 5 / 2) and 96; the scale counts at most twice.
					int size = (int)Math.Round(ChipSize * Math.Min(2f, Main.UIScale));
					Attachment owner = a;
					ChatPictures.Run(() => {
						ImageFrames preview = null;
						try {
							// Items with no prepared data, such as GIF links, download their
							// preview, limited to 8 MB.
							if (data == null) data = ImgurClient.Download(previewLink, 8 * 1024 * 1024, null, null);
							preview = ImageFrames.Open(data, size * 5 / 2, size, ChatImages.Animate);
						} catch (Exception caught) { owner.Error = caught.Message; }
						Main.QueueMainThreadAction(() => {
							// A chip removed while its preview loaded has the frames disposed here
							// instead of attached to it.
							if (owner.Cancelled || !_pending.Contains(owner)) { preview?.Dispose(); return; }
							owner.Preview = preview;
						});
					});
				}
		}

		public static void Draw(SpriteBatch sb) {
			// The mode chip and emoji button only need the chat box open, so they draw even when
			// Active is false.
			if (Main.drawingPlayerChat && PluginAgent.ChatMode) DrawModeChip(sb);
			// The emoji button goes out with the chat box: it is only useful while typing.
			if (Main.drawingPlayerChat && EmoticonPicker.Button) {
				EmoticonPicker.DrawButton(sb, EmoticonButtonRect);
				EmoticonPicker.DrawPanel(sb, EmoticonButtonRect);
			}
			if (!Active) return;
			// the chat bar sits at the bottom of the screen, with whatever the other
			// chat-box chips have already added above it
			int barY = Main.screenHeight - 36;
			int topY = barY - ChatBox.InputExtraHeight;
			if (Main.drawingPlayerChat && ShowsButton) DrawButton(sb, ButtonRect);
			if (Main.drawingPlayerChat && ShowsGifButton) DrawGifButton(sb, GifButtonRect);
			// The chips sit one chip height plus 10 pixels above the top of the input.
			int baseY = topY - ChipSize - 10;
			if (Main.drawingPlayerChat && _pending.Count > 0) DrawChips(sb, 80, baseY);
			if (_sending.Count > 0) {
				var sending = _sending[0];
				string text = sending.Status + "  " + (int)(sending.Progress * 100) + "%"
					+ (_sending.Count > 1 ? "  (+" + (_sending.Count - 1) + " more)" : "");
				var size = FontAssets.MouseText.Value.MeasureString(L10n.T(text)) * 0.8f;
				// With the chat open the status chip goes 26 pixels above the chips (or above the
				// input); with it closed it sits just below the bar's top line.
				int baseline = Main.drawingPlayerChat ? (_pending.Count > 0 ? baseY : topY) - 26 : barY + 6;
				var chip = new Rectangle(80, baseline, (int)size.X + 40, 22);
				Utils.DrawInvBG(sb, chip, new Color(33, 43, 79) * 0.92f);
				var bar = new Rectangle(chip.X + 6, chip.Bottom - 5, chip.Width - 12, 2);
				sb.Draw(TextureAssets.MagicPixel.Value, bar, Color.Black * 0.5f);
				sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(bar.X, bar.Y, (int)(bar.Width * sending.Progress), bar.Height), FrameHover);
				DrawPictureIcon(sb, new Rectangle(chip.X + 6, chip.Y + 3, 22, 15), false);
				Utils.DrawBorderString(sb, L10n.T(text), new Vector2(chip.X + 32, chip.Y + 2), Color.White, 0.8f);
			}
		}

		// A chat-box chip for something another mod offered: its own picture drawn
		// inside it, and its name in what is left of the chip.
		private static int DrawShareChip(SpriteBatch sb, Attachment attachment, int x, int y, ref Attachment remove) {
			var name = attachment.Name ?? "";
			// The name takes at most 130 pixels at scale 0.7, and the chip is the square picture
			// plus that width plus 14.
			float textWidth = Math.Min(130f, FontAssets.MouseText.Value.MeasureString(name).X * 0.7f);
			var cell = new Rectangle(x, y, ChipSize + (int)textWidth + 14, ChipSize);
			bool hover = cell.Contains(Main.mouseX, Main.mouseY) && !PlayerInput.IgnoreMouseInterface;
			string error = attachment.ShareError?.Invoke();
			bool ready = attachment.ShareReady?.Invoke() ?? true;
			var frame = error != null ? new Color(200, 70, 80) : hover ? FrameHover : FrameColor;
			sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(cell.X + 3, cell.Y + 3, cell.Width, cell.Height), Color.Black * 0.35f);
			sb.Draw(TextureAssets.MagicPixel.Value, cell, new Color(14, 18, 38));
			sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(cell.X + 1, cell.Y + 1, cell.Width - 2, cell.Height - 2), frame);
			var inner = new Rectangle(cell.X + 3, cell.Y + 3, cell.Width - 6, cell.Height - 6);
			sb.Draw(TextureAssets.MagicPixel.Value, inner, new Color(8, 10, 20));
			var picture = new Rectangle(inner.X + 2, inner.Y + 2, inner.Height - 4, inner.Height - 4);
			// An exception from the other mod's drawing is logged once and does not stop the rest
			// of the chat drawing.
			try { attachment.DrawShare?.Invoke(sb, picture); }
			catch (Exception caught) { ClientLog.LogOnce(caught); }
			string shown = name;
			// Drops one character at a time until the name fits, keeping at least one; "..." is
			// then added after it.
			while (shown.Length > 1 && FontAssets.MouseText.Value.MeasureString(shown).X * 0.7f > textWidth)
				shown = shown.Substring(0, shown.Length - 1);
			Utils.DrawBorderString(sb, shown == name ? name : shown + "...", new Vector2(picture.Right + 6, inner.Y + 8), Color.White, 0.7f);
			// its own progress while it is not ready yet
			if (!ready && error == null) {
				var bar = new Rectangle(picture.Right + 6, inner.Bottom - 10, inner.Right - picture.Right - 12, 4);
				sb.Draw(TextureAssets.MagicPixel.Value, bar, Color.Black * 0.7f);
				sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(bar.X, bar.Y, (int)(bar.Width * (attachment.ShareProgress?.Invoke() ?? 0f)), bar.Height), FrameHover);
			}
			if (hover) {
				Main.LocalPlayer.mouseInterface = true;
				sb.Draw(TextureAssets.MagicPixel.Value, inner, Color.Black * 0.45f);
				Utils.DrawBorderString(sb, L10n.T("X"), new Vector2(inner.Center.X - 6, inner.Center.Y - 12), new Color(255, 110, 110), 1.1f);
				string tip = name + "\n" + (error != null ? "Can't send it: " + error : (ready ? "Goes with your message" : "Uploading...")) + "\nClick to remove";
				Main.instance.MouseText(L10n.T(tip));
				if (Main.mouseLeft && Main.mouseLeftRelease) {
					Main.mouseLeftRelease = false;
					SoundEngine.PlaySound(SoundID.MenuTick);
					// The removal goes back through remove so that DrawChips can apply it after it
					// has finished walking _pending.
					remove = attachment;
				}
			}
			return cell.Width;
		}

		// At the right end of the chat bar.
		private static Rectangle ButtonRect {
			get {
				int height = Utils.Height(TextureAssets.TextBack);
				// On screens wider than 800 the bar runs screenWidth - 300 from x 78, otherwise
				// the text-box texture's width; the button sits 34 pixels in from its right end.
				int x = 78 + (Main.screenWidth > 800 ? Main.screenWidth - 300 : Utils.Width(TextureAssets.TextBack)) - 34;
				return new Rectangle(x, Main.screenHeight - 36 + (height - 26) / 2, 28, 26);
			}
		}

		// The GIF button takes the attach button's spot, moving to the left of it
		// while that one is shown too.
		private static Rectangle GifButtonRect {
			get {
				var cam = ButtonRect;
				// 34 pixels left of the attach button when that is shown, otherwise 2 pixels left
				// of its spot.
				return ShowsButton
					? new Rectangle(cam.X - 34, cam.Y, 30, cam.Height)
					: new Rectangle(cam.X - 2, cam.Y, 30, cam.Height);
			}
		}

		private static Rectangle EmoticonButtonRect {
			get {
				var cam = ButtonRect;
				// 30 pixels left of the leftmost button; with neither shown, cam.Right + 2 - 30
				// works out to cam.X, the attach button's own spot.
				int x = (ShowsGifButton ? GifButtonRect.X : ShowsButton ? cam.X : cam.Right + 2) - 30;
				return new Rectangle(x, cam.Y, 26, cam.Height);
			}
		}

		private static void DrawGifButton(SpriteBatch sb, Rectangle r) {
			bool hover = r.Contains(Main.mouseX, Main.mouseY) && !PlayerInput.IgnoreMouseInterface;
			if (hover) {
				Main.LocalPlayer.mouseInterface = true;
				Main.instance.MouseText(L10n.T("Search GIFs (anime reactions too)\n.gif opens it, .hug .pat .kiss... send one with a message"));
			}
			// a framed chip with the word on it
			var frame = hover ? new Color(255, 225, 120) : new Color(222, 172, 64);
			var chip = new Rectangle(r.X + 1, r.Center.Y - 9, r.Width - 2, 18);
			sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(chip.X - 1, chip.Y - 1, chip.Width + 2, chip.Height + 2), new Color(20, 14, 6) * 0.9f);
			sb.Draw(TextureAssets.MagicPixel.Value, chip, frame);
			sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(chip.X + 2, chip.Y + 2, chip.Width - 4, chip.Height - 4),
				hover ? new Color(150, 90, 210) : new Color(120, 70, 180));
			Utils.DrawBorderString(sb, "GIF", new Vector2(chip.Center.X, chip.Center.Y + 2), Color.White, hover ? 0.72f : 0.66f, 0.5f, 0.5f);
		}

		public static void BeforeChatBar() {
			// The order matters: mode chip, emoji, GIF, attach; each one that takes the click
			// returns so the rest don't see it.
			if (Main.drawingPlayerChat && ClickModeChip()) return;
			if (EmoticonPicker.BeforeChatBar(EmoticonButtonRect)) return;
			if (Main.drawingPlayerChat && ShowsGifButton && !PlayerInput.IgnoreMouseInterface) {
				if (GifButtonRect.Contains(Main.mouseX, Main.mouseY) && Main.mouseLeft && Main.mouseLeftRelease) {
					Main.mouseLeftRelease = false;
					Main.LocalPlayer.mouseInterface = true;
					SoundEngine.PlaySound(SoundID.MenuTick);
					GifPicker.Open(null);
					return;
				}
			}
			if (!Main.drawingPlayerChat || !ShowsButton || PlayerInput.IgnoreMouseInterface) return;
			if (ButtonRect.Contains(Main.mouseX, Main.mouseY) && Main.mouseLeft && Main.mouseLeftRelease) {
				Main.mouseLeftRelease = false;
				Main.LocalPlayer.mouseInterface = true;
				SoundEngine.PlaySound(SoundID.MenuTick);
				OpenPicker();
			}
		}

		private static void DrawButton(SpriteBatch sb, Rectangle button) {
			bool hover = button.Contains(Main.mouseX, Main.mouseY) && !PlayerInput.IgnoreMouseInterface;
			if (hover) {
				Main.LocalPlayer.mouseInterface = true;
				Main.instance.MouseText(L10n.T("Attach files\nCtrl+V pastes them too"));
			}
			// grows a little while the pointer is on it
			float scale = hover ? 1.12f : 1f;
			// Example: 22 * 1.12 = 24.64, cut to 24.
			int size = (int)(22 * scale);
			DrawClipIcon(sb, new Rectangle(button.Center.X - size / 2, button.Center.Y - size / 2, size, size), hover);
			if (_pending.Count > 0) {
				// The count includes pending shares.
				string count = _pending.Count.ToString();
				Utils.DrawBorderString(sb, L10n.T(count), new Vector2(button.Right - 6, button.Y - 4), FrameHover, 0.7f);
			}
		}

		// A paperclip traced as one line, with a dark outline first so it reads
		// against a lit chat box.
		internal static void DrawClipIcon(SpriteBatch sb, Rectangle r, bool hover) {
			// Points are in a box about 24 units tall around the centre, and each point joins the
			// one before it into a single line.
			var path = new List<Vector2>();
			void Line(float x, float y1, float y2) { path.Add(new Vector2(x, y1)); path.Add(new Vector2(x, y2)); }
			void Arc(float cx, float cy, float radius, float from, float to) {
				const int segments = 10;
				for (int i = 0; i <= segments; i++) {
					float angle = MathHelper.Lerp(from, to, i / (float)segments);
					path.Add(new Vector2(cx + (float)Math.Cos(angle) * radius, cy + (float)Math.Sin(angle) * radius));
				}
			}
			Line(-1.5f, -3.5f, 6f);
			Arc(0.75f, 6f, 2.25f, MathHelper.Pi, 0f);
			Line(3f, 6f, -7f);
			Arc(-0.5f, -7f, 3.5f, 0f, -MathHelper.Pi);
			Line(-4f, -7f, 8.5f);
			Arc(-0.5f, 8.5f, 3.5f, MathHelper.Pi, 0f);
			Line(3f, 8.5f, 7f);
			// s scales the 24-unit shape to the rectangle's height, and the whole clip is turned
			// by 0.7 radians.
			float s = r.Height / 24f;
			float rotation = 0.7f;
			var center = new Vector2(r.Center.X, r.Center.Y);
			var pixel = TextureAssets.MagicPixel.Value;
			var outline = new Color(20, 14, 6) * 0.9f;
			var stroke = hover ? new Color(255, 225, 120) : new Color(205, 214, 232);
			// The first pass draws a thicker dark outline and the second a thinner stroke over it.
			for (int pass = 0; pass < 2; pass++) {
				float thickness = pass == 0 ? Math.Max(3f, 3.2f * s) : Math.Max(1.5f, 1.6f * s);
				for (int i = 1; i < path.Count; i++) {
					var from = center + path[i - 1].RotatedBy(rotation) * s;
					var delta = center + path[i].RotatedBy(rotation) * s - from;
					float length = delta.Length();
					if (length < 0.01f) continue;
					// Each segment is the 1x1 pixel stretched to its length and turned to its
					// angle from a left-middle origin, and stretched 0.4 of the thickness past
					// each end so the joins close.
					sb.Draw(pixel, from - delta / length * (thickness * 0.4f), new Rectangle(0, 0, 1, 1),
						pass == 0 ? outline : stroke, (float)Math.Atan2(delta.Y, delta.X),
						new Vector2(0f, 0.5f), new Vector2(length + thickness * 0.8f, thickness), SpriteEffects.None, 0f);
				}
			}
		}

		// A little landscape: sky, sun and hills drawn a column at a time.
		internal static void DrawPictureIcon(SpriteBatch sb, Rectangle r, bool hover) {
			var pixel = TextureAssets.MagicPixel.Value;
			var frame = hover ? new Color(255, 225, 120) : new Color(222, 172, 64);
			sb.Draw(pixel, new Rectangle(r.X - 1, r.Y - 1, r.Width + 2, r.Height + 2), new Color(20, 14, 6) * 0.9f);
			sb.Draw(pixel, r, frame);
			var scene = new Rectangle(r.X + 2, r.Y + 2, r.Width - 4, r.Height - 4);
			sb.Draw(pixel, scene, hover ? new Color(140, 195, 255) : new Color(105, 165, 245));
			// The sun is a square a quarter of the scene's height, at least 2 pixels.
			int sun = Math.Max(2, scene.Height / 4);
			sb.Draw(pixel, new Rectangle(scene.Right - sun - 2, scene.Y + 2, sun, sun), new Color(255, 236, 120));
			var land = hover ? new Color(110, 215, 110) : new Color(76, 186, 86);
			int bottom = scene.Bottom;
			for (int x = 0; x < scene.Width; x++) {
				float t = x / (float)scene.Width;
				// Each column's height is the higher of two cosine hills, as a share of the
				// scene's height; at t = 0.3 the first hill gives 0.6.
				float height = Math.Max(0.35f + 0.25f * (float)Math.Cos((t - 0.3f) * 7), 0.25f + 0.2f * (float)Math.Cos((t - 0.85f) * 9)) * scene.Height;
				sb.Draw(pixel, new Rectangle(scene.X + x, bottom - (int)height, 1, (int)height), land);
			}
		}

		// Thumbnails of what is attached, each with its own preview once it is ready.
		private static void DrawChips(SpriteBatch sb, int x, int y) {
			Attachment remove = null;
			foreach (var a in _pending) {
				if (a.ShareTag != null) { x += DrawShareChip(sb, a, x, y, ref remove) + 8; continue; }
				// Update steps any animation and returns the frame to draw now.
				var preview = a.Preview?.Update(ChatImages.Animate);
				int width = ChipSize;
				if (preview != null && preview.Height > 0)
					width = Math.Max(32, Math.Min(160, 6 + (int)Math.Round(ChipSize * 0.88f * preview.Width / preview.Height)));
				var cell = new Rectangle(x, y, width, ChipSize);
				bool hover = cell.Contains(Main.mouseX, Main.mouseY) && !PlayerInput.IgnoreMouseInterface;
				var frame = a.Failed ? new Color(200, 70, 80) : (hover ? FrameHover : FrameColor);
				sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(cell.X + 3, cell.Y + 3, cell.Width, cell.Height), Color.Black * 0.35f);
				sb.Draw(TextureAssets.MagicPixel.Value, cell, new Color(14, 18, 38));
				sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(cell.X + 1, cell.Y + 1, cell.Width - 2, cell.Height - 2), frame);
				var inner = new Rectangle(cell.X + 3, cell.Y + 3, cell.Width - 6, cell.Height - 6);
				sb.Draw(TextureAssets.MagicPixel.Value, inner, new Color(8, 10, 20));
				if (preview != null) sb.Draw(preview, ChatImageLayout.Fit(preview.Width, preview.Height, inner), Color.White);
				if (!a.Ready && !a.Failed) {
					var bar = new Rectangle(inner.X + 4, inner.Bottom - 10, inner.Width - 8, 4);
					sb.Draw(TextureAssets.MagicPixel.Value, bar, Color.Black * 0.7f);
					sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(bar.X, bar.Y, (int)(bar.Width * a.Progress), bar.Height), FrameHover);
					Utils.DrawBorderString(sb, L10n.T(a.IsVideo ? "GIF..." : "..."), new Vector2(inner.X + 5, inner.Y + 4), Color.White, 0.7f);
				} else if (a.Failed) {
					Utils.DrawBorderString(sb, "!", new Vector2(inner.Center.X - 4, inner.Center.Y - 12), new Color(255, 120, 120), 1.2f);
				} else if (a.IsVideo || a.Link != null || a.Prepared?.ContentType == "image/gif") {
					Utils.DrawBorderString(sb, L10n.T("GIF"), new Vector2(inner.X + 3, inner.Bottom - 16), Color.White, 0.6f);
				}
				if (hover) {
					Main.LocalPlayer.mouseInterface = true;
					sb.Draw(TextureAssets.MagicPixel.Value, inner, Color.Black * 0.45f);
					Utils.DrawBorderString(sb, L10n.T("X"), new Vector2(inner.Center.X - 6, inner.Center.Y - 12), new Color(255, 110, 110), 1.1f);
					// A failed chip shows its error; a ready one shows its size, with "GIF" added
					// for videos.
					string tip = a.Name + "\n" + (a.Failed ? "Can't send it: " + a.Error : (a.Ready ? a.Status + (a.IsVideo ? " GIF" : "") : a.Status)) + "\nClick to remove";
					Main.instance.MouseText(L10n.T(tip));
					if (Main.mouseLeft && Main.mouseLeftRelease) {
						Main.mouseLeftRelease = false;
						SoundEngine.PlaySound(SoundID.MenuTick);
						remove = a;
					}
				}
				x += cell.Width + 8;
			}
			// Removal waits until after the loop, since Remove changes _pending.
			if (remove != null) Remove(remove);
			// The plus chip shows only while the row has room, matching the limit in Room.
			if (_pending.Count < 8) {
				var plus = new Rectangle(x, y + ChipSize / 2 - 16, 32, 32);
				bool hover = plus.Contains(Main.mouseX, Main.mouseY) && !PlayerInput.IgnoreMouseInterface;
				Utils.DrawInvBG(sb, plus, (hover ? new Color(73, 94, 171) : new Color(33, 43, 79)) * 0.9f);
				Utils.DrawBorderString(sb, "+", new Vector2(plus.X + 10, plus.Y + 3), hover ? FrameHover : Color.White, 1.1f);
				if (hover) {
					Main.LocalPlayer.mouseInterface = true;
					Main.instance.MouseText(L10n.T("Add more pictures"));
					if (Main.mouseLeft && Main.mouseLeftRelease) {
						Main.mouseLeftRelease = false;
						SoundEngine.PlaySound(SoundID.MenuTick);
						OpenPicker();
					}
				}
			}
		}

		/// <summary>
		/// Kilobytes use whole-number division, so 1500 bytes shows "1 KB" and anything under 1024
		/// shows "0 KB".
		/// </summary>
		private static string Size(long bytes) => bytes < 1024 * 1024 ? (bytes / 1024) + " KB" : (bytes / (1024.0 * 1024.0)).ToString("0.0") + " MB";

		/// <summary>
		/// _pending is the row shown above the input; _sending holds messages still uploading, and
		/// only the first one's status is drawn.
		/// </summary>
		private static readonly List<Attachment> _pending = new List<Attachment>();
		private static readonly List<Sending> _sending = new List<Sending>();
		private static readonly Color FrameColor = new Color(73, 94, 171);
		private static readonly Color FrameHover = new Color(255, 214, 110);

		/// <summary>
		/// Taken when the message is sent: its text, route and attachments. Upload writes Progress
		/// and Status, and Draw reads them.
		/// </summary>
		private sealed class Sending {
			public string Text;
			public Action<string> Route;
			public List<Attachment> Attachments;
			public volatile float Progress;
			public volatile string Status = "Preparing...";
		}

		// The /pic command.
		internal static void SendPicCommand(CommandContext command) {
			// Quotes are stripped so a quoted path works, and the keywords match in any case;
			// anything else is tried as a file path.
			string rest = (command.Rest ?? "").Trim().Trim('"');
			if (!ChatImages.Enabled) {
				ClientChat.Error("Chat pictures are off (turn them on in the panel: Multiplayer > Chat Pictures).");
				return;
			}
			switch (rest.ToLowerInvariant()) {
				case "":
					OpenPicker();
					return;
				case "paste":
					// The chat box opens only when the paste added something.
					if (!TryPaste()) { ClientChat.Error("There is no picture in the clipboard."); return; }
					OpenChatLater();
					return;
				case "clear":
					Clear();
					ClientChat.Info("Attached pictures removed.");
					return;
				case "folder":
					Directory.CreateDirectory(ChatImages.SavedFolder);
					Utils.OpenFolder(ChatImages.SavedFolder);
					return;
			}
			if (AddFile(rest)) OpenChatLater();
		}

		// Opens the chat box on the main thread, after the attachment is in, so the
		// chips show above the input.
		private static void OpenChatLater() {
			// Queued so the chat box opens on the main thread after the attachment is already in
			// the row.
			Main.QueueMainThreadAction(() => {
				if (!Main.gameMenu && !Main.drawingPlayerChat) Main.OpenPlayerChat();
			});
		}
	}
}
