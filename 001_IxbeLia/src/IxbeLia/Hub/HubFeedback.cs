/*
 * Draws the hub's Feedback pages in immediate mode. Each Draw method lays out its widgets from a
 * starting y, handles clicks and typing while it draws, and returns the height it used so the
 * caller can stack the next section below. The report form keeps what the user is writing in
 * static fields, so the text survives from frame to frame and across page switches. Send passes
 * those fields to FeedbackReports.Submit and then empties them. The crash and history pages read
 * FeedbackReports.History every frame and draw one ReportCard per report, whose buttons forget,
 * copy or resend that report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Feedback;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.OS;
using Terraria;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The Feedback page: ways to tell the developers the client is broken, plus
    /// the list of crash reports. Only sends happen here, the reports are built
    /// and delivered by <see cref="FeedbackReports"/>.
    /// </summary>
    internal static class HubFeedback
    {
        /// <summary>
        /// Selects the form's kind from outside. Crash is ignored, so _kind stays one of the three
        /// kinds that KindTiles offers.
        /// </summary>
        public static void Pick(ReportKind kind)
        {
            if (kind != ReportKind.Crash) _kind = kind;
        }

        /// <summary>
        /// Counts the sent reports that are not crashes and appends the automatic-crash setting.
        /// For example, two sent bugs plus one sent crash with the setting on give "2 sent, crash
        /// reports on".
        /// </summary>
        public static string Summary()
            => FeedbackReports.History.Count(r => r.Kind != ReportKind.Crash && r.Status == ReportStatus.Sent) + " sent, crash reports "
               + (FeedbackReports.AutoCrashReports ? "on" : "off");

        // ===== Report form =====
        #region The report

        public static int DrawReport(SpriteBatch sb, int x, int y, int width)
        {
            // Keeps the starting y so the total height can be returned; every section below adds
            // its own height to y.
            int top = y;
            // The header takes the current kind's color, so it changes color as soon as a
            // different tile is picked.
            y += Hero(sb, x, y, width, HubIcon.Item(3194), "Help make IxbeLia better",
                      "Found something broken, or have an idea? Tell us here: it goes straight to the developers, and every report is read.",
                      FeedbackReport.KindColor(_kind));
            y += 14;

            y += Label(sb, "What is it?", x, y);
            // KindTiles can change _kind during this frame. The hints, chip rows and send label
            // drawn after it read _kind later, so they reflect the click in the same frame.
            y += KindTiles(sb, x, y, width) + 14;

            // The counter on the right matches the 100-character cap given to the field below.
            y += Label(sb, "Title", x, y, _title.Length + " / 100", width);
            // HubKit.Field returns the edited text, and assigning it back is what keeps the edit
            // for the next frame.
            _title     = HubKit.Field(sb, "fb:title", new Rectangle(x, y, width, 34), _title,
                                      TitleHint(), 100, HubIcon.Item(FeedbackReport.KindIcon(_kind)));
            // The 34-pixel field plus a 10-pixel gap.
            y += 44;

            y += Label(sb, _kind == ReportKind.Bug ? "What happened?" : "Tell us more", x,
                       y, _text.Length + " / " + MaxLength, width);
            // TextArea edits _text through ref and returns its own height, which grows as more
            // lines are written.
            y += TextArea(sb, "fb:text", x, y, width, ref _text, DetailsHint(), MaxLength) + 12;

            // Extra detail only for bugs: severity and frequency help triage.
            if (_kind == ReportKind.Bug)
            {
                // ChipRow writes the picked index through ref, with -1 meaning none. These two
                // values stay in their fields if the kind is later switched, but Send only uses
                // them for bugs.
                y += ChipRow(sb, "fb:sev", "How bad is it?", x, y, width, Severities, ref _severity);
                y += ChipRow(sb, "fb:freq", "How often?", x, y, width, Frequencies, ref _frequency);
            }
            // The area question is shown for every kind and is sent whenever a chip is picked.
            y += ChipRow(sb, "fb:area", "Part of the client", x, y, width, Areas, ref _area) + 4;

            y += Label(sb, "Your Discord (optional)", x, y);
            // ??= loads the saved contact only while _contact is null, which is the first time the
            // form is drawn. After that it keeps whatever was typed, and ClearForm leaves it
            // alone.
            _contact ??= FeedbackReports.Contact ?? "";
            // The field is capped at 360 pixels so the short hint fits to its right; the hint gets
            // whatever width remains.
            var contactRect = new Rectangle(x, y, Math.Min(width, 360), 32);
            _contact = HubKit.Field(sb, "fb:contact", contactRect, _contact,
                                    "So we can ask you about it", 40, HubIcon.Item(890));
            HubKit.Text(sb, "Only if you want an answer.", contactRect.Right + 10, y + 8,
                        Theme.Muted * 0.85f, 0.68f, x + width - contactRect.Right - 10);
            y += 44;

            // The error count appears in the toggle's title and text. For example, 1 gives "(1)"
            // and "The 1 error", while 3 gives "(3)" and "The 3 errors".
            int errors = ClientLog.Recent.Count;
            // Toggles receives the flags as tuple values, so it only reports which row was
            // clicked; the flag itself is flipped here.
            y += Toggles(sb, x, y, width, out int flipped,
                ("fb:t:info", "Include game & PC info",
                    "Client version, where you are (menu, singleplayer, multiplayer), Windows version, screen size, memory and loaded plugins. Helps a lot to find bugs.",
                    _withInfo),
                ("fb:t:err", "Include recent errors" + (errors > 0 ? " (" + errors + ")" : ""),
                    errors > 0 ? "The " + errors + " error" + (errors == 1 ? "" : "s") + " IxbeLia logged since the game started." : "No errors logged since the game started.",
                    _withErrors));
            // Index 0 is the info row, 1 is the errors row, and -1 means nothing was clicked.
            if (flipped == 0) _withInfo = !_withInfo;
            else if (flipped == 1) _withErrors = !_withErrors;
            y += 8;

            // The preview of what the info toggle will send is drawn only while that toggle is on.
            if (_withInfo) y += InfoBox(sb, x, y, width) + 12;

            y += SendBar(sb, x, y, width);

            // Total height of the form, measured from the starting y.
            return y - top;
        }

        /// <summary>
        /// The title placeholder depends on the kind; the fallback covers Feedback.
        /// </summary>
        private static string TitleHint() => _kind switch
        {
            ReportKind.Bug        => "Short summary: \"Freecam stops working after dying\"",
            ReportKind.Suggestion => "Your idea in a few words: \"Waypoints on the map\"",
            _                     => "What is it about?",
        };

        /// <summary>
        /// Same choice as TitleHint, but for the details box placeholder.
        /// </summary>
        private static string DetailsHint() => _kind switch
        {
            ReportKind.Bug        => "What did you do, what happened, and what did you expect? Steps to make it happen again help the most. (Enter = new line)",
            ReportKind.Suggestion => "Describe the feature or the change: what it does, how you would use it, where it would go in the panel...",
            _                     => "Anything you want to tell the developers.",
        };

        /// <summary>
        /// Draws one tile per kind; clicking a tile that is not already selected makes its kind
        /// current. Returns the height the tiles used.
        /// </summary>
        private static int KindTiles(SpriteBatch sb, int x, int y, int width)
        {
            var kinds = new (ReportKind Kind, string Name, string Text)[]
            {
                (ReportKind.Bug, "Bug", "Something is broken or wrong"),
                (ReportKind.Suggestion, "Suggestion", "A new feature or an improvement"),
                (ReportKind.Feedback, "Feedback", "Anything else you want to say"),
            };
            // The tiles sit three across when there is room, and otherwise stack in one column.
            int columns = width >= 540 ? 3 : 1;
            // For example, width 600 gives (600 - 2 * 10) / 3 = 193 pixels per tile, while width
            // 500 gives one 500-pixel column.
            int gap = 10, tileWidth = (width - (columns - 1) * gap) / columns;
            for (int i = 0; i < kinds.Length; i++)
            {
                var (kind, name, text) = kinds[i];
                // i % columns picks the column and i / columns picks the row. Rows are 70 pixels
                // apart and tiles are 62 tall, leaving the 8-pixel gap the return value counts.
                var r = new Rectangle(x + i % columns * (tileWidth + gap), y + i / columns * 70, tileWidth, 62);
                string id = "fb:kind:" + i;
                bool on = _kind == kind;
                bool hit = HubInput.In(r);
                // The !on check keeps a click on the already selected tile from replaying the
                // sound.
                if (hit && HubInput.Hover(id) && !on) { _kind = kind; HubInput.Sound(12); }
                Color color = FeedbackReport.KindColor(kind);
                float hover = HubInput.Anim(id, hit);
                float select = HubInput.Anim(id + ":on", on);
                // The hover animation blends Card toward CardHover, and the selection animation
                // then blends that toward a 35% tint of the kind's color.
                Color f = Color.Lerp(Color.Lerp(Theme.Card, Theme.CardHover, hover), Color.Lerp(Theme.Card, color, 0.35f), select);
                HubKit.Box(sb, r, f * HubPrefs.Opacity);
                HubKit.Fill(sb, new Rectangle(r.X + 6, r.Y + 10, 3, r.Height - 20), color * (0.35f + 0.65f * select));

                // The icon grows by up to 4 pixels as the hover animation rises.
                int s = 30 + (int)(4 * hover);
                HubIcon.Item(FeedbackReport.KindIcon(kind)).Draw(sb, new Rectangle(r.X + 32 - s / 2, r.Center.Y - s / 2, s, s), Color.White, 2, 0);
                HubKit.Text(sb, name, r.X + 56, r.Y + 11, on ? Color.White : Theme.Text, 0.86f, r.Width - 64);
                HubKit.Text(sb, text, r.X + 56, r.Y + 34, on ? Color.Lerp(Theme.Muted, Color.White, 0.5f) : Theme.Muted, 0.66f, r.Width - 64);
            }
            // Ceiling division gives the row count. Three tiles in one column give 3 rows, so 3 *
            // 62 + 2 * 8 = 202; three columns give one row, so 62.
            int rows = (kinds.Length + columns - 1) / columns;
            return rows * 62 + (rows - 1) * 8;
        }

        /// <summary>
        /// Rebuilt every frame from ReportBuilder.Info, with the player name put first when it is
        /// not empty. Height is 12 + 18 per row + 8, so six rows give 128. Keys sit in an 82-pixel
        /// column and values start 90 pixels in.
        /// </summary>
        private static int InfoBox(SpriteBatch sb, int x, int y, int width)
        {
            var info = ReportBuilder.Info();
            string player = ReportBuilder.PlayerName();
            if (player.Length > 0) info.Insert(0, ("Player", player));
            int height = 12 + info.Count * 18 + 8;
            var box = new Rectangle(x, y, width, height);
            HubKit.Box(sb, box, new Color(10, 12, 24) * 0.55f);
            for (int i = 0; i < info.Count; i++)
            {
                HubKit.Text(sb, info[i].Item1, x + 14, y + 10 + i * 18, Theme.Muted, 0.66f, 82);
                HubKit.Text(sb, info[i].Item2, x + 14 + 90, y + 10 + i * 18, Theme.Text * 0.9f, 0.66f, width - 90 - 28);
            }
            return height;
        }

        /// <summary>
        /// Draws the Send and Clear buttons, a status line, and after a successful send the thanks
        /// card. Returns the height used.
        /// </summary>
        private static int SendBar(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;

            // A nonzero wait blocks sending, and the button shows the remaining time instead.
            int wait = FeedbackReports.WaitSeconds;
            // True only while the report last sent from this form is still in flight; a null
            // _justSent gives false.
            bool sending = _justSent?.Status == ReportStatus.Sending;
            // Either a title or details text is enough, but whitespace alone does not count.
            bool ready = !sending && wait == 0 && (_title.Trim().Length > 0 || _text.Trim().Length > 0);
            Color color = FeedbackReport.KindColor(_kind);

            string label = sending ? "Sending..."
                         : wait > 0 ? "Wait " + FeedbackReports.Duration(wait)
                         : "Send " + FeedbackReport.KindName(_kind).ToLower();
            var send = new Rectangle(x + width - 210, y, 210, 40);
            // The button is disabled when not ready, and ready is checked again before Send, so a
            // click never sends a form that is not ready.
            if (HubKit.Button(sb, "fb:send", send, label, color * 0.75f, ready ? "Sends it to the developers" : null, ready, HubIcon.Item(4343))
                && ready) Send();
            // Clear uses untrimmed lengths, so a form holding only spaces can still be cleared.
            if (HubKit.Button(sb, "fb:clear", new Rectangle(send.X - 108, y, 100, 40), "Clear", Theme.Slot,
                              "Empties the form", _title.Length > 0 || _text.Length > 0))
            { ClearForm(); HubInput.Sound(11); }

            // Status line: this report, then the message of the last action.
            string status = null;
            Color statusColor = Theme.Muted;
            // The line follows the last sent report's status; a Saved status has no case here, so
            // it shows nothing.
            if (_justSent != null) switch (_justSent.Status)
            {
                case ReportStatus.Sending:
                    // timeForVisualEffects / 20 modulo 4 cycles through 0 to 3 dots.
                    status = "Sending" + new string('.', (int)(Main.timeForVisualEffects / 20d) % 4);
                    break;
                case ReportStatus.Sent:
                    status = "Sent! Thank you, the developers got it.";
                    statusColor = Theme.On;
                    break;
                case ReportStatus.Failed:
                    status = "Not sent: " + _justSent.Error + " It is in My Reports to try again.";
                    statusColor = Theme.Danger;
                    break;
            }
            // A message set by Say overrides the report status for 8 seconds after it was set.
            if (_message != null && (DateTime.Now - _messageTime).TotalSeconds < 8)
            {
                status = _message;
                statusColor = _messageIsError ? Theme.Danger : Theme.On;
            }
            if (status != null)
            {
                // Wraps to at most two lines within the space left of the Clear button, which
                // starts at send.X - 108. A single line is drawn at +12 to center it in the
                // 40-pixel bar; two lines start at +3.
                var lines = HubKit.Wrap(status, send.X - 118 - x, 0.72f, 2);
                for (int i = 0; i < lines.Length; i++)
                    HubKit.Text(sb, lines[i], x + 4, y + (lines.Length == 1 ? 12 : 3) + i * 18, statusColor, 0.72f);
            }
            else
            {
                HubKit.Text(sb, "Reports are private: only the IxbeLia developers see them.",
                            x + 4, y + 12, Theme.Muted * 0.85f, 0.68f, send.X - 118 - x);
            }
            // The 40-pixel buttons plus a 12-pixel gap.
            y += 52;

            // The thanks card appears only once the report has reached Sent.
            if (_justSent != null && _justSent.Status == ReportStatus.Sent) y += Thanks(sb, x, y, width);

            return y - top;
        }

        /// <summary>
        /// Only called when _justSent is non-null and Sent. Returns the 52-pixel card plus a
        /// 6-pixel gap.
        /// </summary>
        private static int Thanks(SpriteBatch sb, int x, int y, int width)
        {
            var card = new Rectangle(x, y, width, 52);
            Color color = FeedbackReport.KindColor(_justSent.Kind);
            HubKit.Box(sb, card, Color.Lerp(Theme.Card, color, 0.25f) * HubPrefs.Opacity);
            // The icon bobs up and down by up to 2 pixels.
            float bob = (float)Math.Sin(Main.timeForVisualEffects * 0.06) * 2;
            HubIcon.Item(1859).Draw(sb, new Rectangle(card.X + 12, card.Y + 10 + (int)bob, 32, 32), Color.White, 2, 0);
            HubKit.Text(sb, FeedbackReport.KindName(_justSent.Kind) + " #" + _justSent.Id + " sent",
                        card.X + 54, card.Y + 8, Color.White, 0.80f, card.Width - 64);
            HubKit.Text(sb, "\"" + _justSent.Title + "\"", card.X + 54, card.Y + 29, Theme.Muted, 0.68f, card.Width - 64);
            return card.Height + 6;
        }

        /// <summary>
        /// Collects the optional answers as key/value pairs, skipping any left at -1. Severity and
        /// frequency are added only for bugs, even if they were picked before the kind was
        /// switched.
        /// </summary>
        private static void Send()
        {
            var extra = new List<(string Key, string Value)>();
            if (_kind == ReportKind.Bug && _severity >= 0) extra.Add(("Severity", Severities[_severity]));
            if (_kind == ReportKind.Bug && _frequency >= 0) extra.Add(("Happens", Frequencies[_frequency]));
            if (_area >= 0) extra.Add(("Area", Areas[_area]));

            // The Discord is remembered: saved if it changed, sent along with the report.
            string contact = (_contact ?? "").Trim();
            // The trimmed contact is saved only when it differs from the stored one. This runs
            // before Submit, so a failed send still keeps the new contact.
            if (contact != FeedbackReports.Contact) { FeedbackReports.Contact = contact; ClientSettings.Save(); }

            // Submit returns null on success or an error message on failure. On failure the form
            // is left intact and the message shows for 8 seconds through Say.
            string result = FeedbackReports.Submit(_kind, _title, _text, extra, _withInfo, _withErrors);
            if (result != null) { Say(result, error: true); HubInput.Sound(11); return; }

            // The first History entry is kept as _justSent. The status line and thanks card read
            // its Status every frame, so they follow it from Sending to Sent or Failed.
            _justSent = FeedbackReports.History.FirstOrDefault();
            // Dropping the old message keeps an earlier error from hiding the new report's status.
            _message = null;
            ClearForm();
            // Releasing focus stops further keystrokes from landing in the emptied text box.
            HubInput.Focus = null;
            HubInput.Sound(10);
        }

        /// <summary>
        /// Resets only the text and the chip choices; the kind, both toggles and the contact are
        /// kept. It also clears the game's pending text input.
        /// </summary>
        private static void ClearForm()
        {
            _title = "";
            _text = "";
            _severity = _frequency = _area = -1;
            Main.clrInput();
        }

        /// <summary>
        /// The timestamp starts the 8-second window during which SendBar shows this message.
        /// </summary>
        private static void Say(string text, bool error)
        {
            _message = text;
            _messageIsError = error;
            _messageTime = DateTime.Now;
        }
        #endregion

        // ===== Crashes and history =====
        #region Crashes

        public static int DrawCrashes(SpriteBatch sb, int x, int y, int width)
        {
            // Draws the automatic-sending toggle, one card per crash report, and a button that
            // opens the reports folder on disk.
            int top = y;
            y += Hero(sb, x, y, width, HubIcon.Item(167), "Crash reports",
                      "When IxbeLia crashes, the error is sent to the developers so it gets fixed. Only the error, the client version, your Windows version, screen size, plugins and character name: nothing else.",
                      FeedbackReport.KindColor(ReportKind.Crash));
            y += 14;
            y += Toggles(sb, x, y, width, out int flipped,
                ("fb:auto", "Send crash reports automatically",
                 "On: crashes are sent when they happen (or the next time the game starts). Off: they are only kept here for you to send.",
                 FeedbackReports.AutoCrashReports)) + 12;
            // There is only one toggle, so index 0 means it was clicked. The setting is saved at
            // once.
            if (flipped == 0) { FeedbackReports.AutoCrashReports = !FeedbackReports.AutoCrashReports; ClientSettings.Save(); }

            // The count next to the label is left out when there are no crashes.
            var crashes = FeedbackReports.History.Where(r => r.Kind == ReportKind.Crash).ToList();
            y += Label(sb, "Crashes", x, y, crashes.Count == 0 ? null : crashes.Count.ToString(), width);
            if (crashes.Count == 0)
                y += Empty(sb, x, y, width, HubIcon.Item(75), "No crashes so far.",
                           "If the game ever closes with an error, it shows up here.");
            // Each card returns its own height, plus an 8-pixel gap between cards.
            foreach (var report in crashes) y += ReportCard(sb, report, x, y, width) + 8;

            // Everything is on disk as well, open it.
            y += 6;
            if (HubKit.Button(sb, "fb:folder", new Rectangle(x, y, 200, 32), "Open reports folder", Theme.Slot,
                              "IxbeLia/Feedback: the history of your reports", true, HubIcon.Item(48)))
            {
                try
                {
                    // The folder is created first so opening it also works before any report
                    // exists.
                    Directory.CreateDirectory(Path.Combine(ClientSettings.IxbeLiaFolder, "Feedback"));
                    // Any exception is logged once instead of being thrown, so drawing goes on.
                    Utils.OpenFolder(Path.Combine(ClientSettings.IxbeLiaFolder, "Feedback"));
                }
                catch (Exception e) { ClientLog.LogOnce(e); }
            }
            y += 40;
            return y - top;
        }

        // ===== History =====

        public static int DrawHistory(SpriteBatch sb, int x, int y, int width)
        {
            // Draws a header with sent and unsent counts, a row of filter chips, and the cards
            // that match the selected filter.
            int top = y;

            var reports = FeedbackReports.History;
            // _filter stores an index into this array, so the order here defines what each stored
            // value means.
            var filters = new (string Name, ReportKind? Kind)[]
            {
                ("All", null), ("Bugs", ReportKind.Bug), ("Suggestions", ReportKind.Suggestion),
                ("Feedback", ReportKind.Feedback), ("Crashes", ReportKind.Crash),
            };

            var iconMy = HubIcon.Item(149);
            iconMy.Draw(sb, new Rectangle(x + 2, y + 2, 22, 22), Color.White, 2, 0);
            HubKit.Text(sb, "My reports", x + 30, y + 4, Theme.Accent, 0.92f);
            // For example, 5 reports with 3 sent show "3 sent, 2 not sent"; when all are sent,
            // only the first part shows.
            int sent = reports.Count(r => r.Status == ReportStatus.Sent);
            HubKit.Text(sb, sent + " sent" + (reports.Count > sent ? ", " + (reports.Count - sent) + " not sent" : ""),
                        x + 30, y + 28, Theme.Muted, 0.70f);
            // Enabled only while the list has reports.
            if (HubKit.Button(sb, "fb:clearall", new Rectangle(x + width - 110, y + 4, 110, 32), "Clear all",
                              Theme.Slot, "Removes the list here (what was sent stays sent)", reports.Count > 0))
            { FeedbackReports.ClearHistory(); HubInput.Sound(11); }
            y += 54;

            int chipX = x;
            for (int i = 0; i < filters.Length; i++)
            {
                // Each chip shows its own count, and "All" counts every report.
                int count = filters[i].Kind == null ? reports.Count : reports.Count(r => r.Kind == filters[i].Kind);
                string name = filters[i].Name + "  " + count;
                // Chips are sized to their text plus 22 pixels and placed left to right with
                // 6-pixel gaps, without wrapping.
                int cw = (int)HubKit.Measure(name, 0.70f) + 22;
                var r = new Rectangle(chipX, y, cw, 28);
                bool on = _filter == i;
                // Chip returns true on a click, which makes that filter current.
                if (Chip(sb, "fb:filter:" + i, r, name, on, filters[i].Kind == null ? Theme.Accent : FeedbackReport.KindColor(filters[i].Kind.Value))) _filter = i;
                chipX += cw + 6;
            }
            y += 42;

            // Clamping keeps the index inside the array whatever value _filter holds.
            var kind = filters[Utils.Clamp(_filter, 0, filters.Length - 1)].Kind;
            // A null kind, the "All" filter, keeps every report.
            var shown = reports.Where(r => kind == null || r.Kind == kind).ToList();
            if (shown.Count == 0)
                y += Empty(sb, x, y, width, HubIcon.Item(4343), "Nothing here yet.", "Reports you send show up here with their status.");
            foreach (var report in shown) y += ReportCard(sb, report, x, y, width) + 8;

            return y - top;
        }

        /// <summary>
        /// The height is computed before the visibility check, so an off-screen card still moves y
        /// down but is neither drawn nor clickable. Height is 40 for the header, 17 per text line
        /// (at most two), 18 when an error shows, and 38 for the actions; two lines plus an error
        /// give 130.
        /// </summary>
        private static int ReportCard(SpriteBatch sb, FeedbackReport report, int x, int y, int width)
        {
            Color color = FeedbackReport.KindColor(report.Kind);
            var lines = HubKit.Wrap((report.Text ?? "").Replace("\r", ""), width - 70, 0.68f, 2);
            // The error text is shown only for Failed and Saved reports.
            string error = report.Status is ReportStatus.Failed or ReportStatus.Saved ? report.Error : null;
            int height = 40 + lines.Length * 17 + (error == null ? 0 : 18) + 38;
            var r = new Rectangle(x, y, width, height);
            if (!HubInput.Visible(r)) return height;
            string id = "fb:card:" + report.Id;
            bool hit = HubInput.In(r);
            HubKit.Box(sb, r, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(id, hit)) * HubPrefs.Opacity);
            HubKit.Fill(sb, new Rectangle(r.X + 6, r.Y + 10, 3, r.Height - 20), color * 0.8f);

            HubIcon.Item(FeedbackReport.KindIcon(report.Kind)).Draw(sb, new Rectangle(r.X + 18, r.Y + 12, 26, 26), Color.White, 2, 0);

            // Any status other than the three named ones, Saved included, falls to "Saved here".
            var status = report.Status switch
            {
                ReportStatus.Sent => ("Sent", Theme.On),
                ReportStatus.Sending => ("Sending", new Color(255, 210, 90)),
                ReportStatus.Failed => ("Not sent", Theme.Danger),
                _ => ("Saved here", Theme.Muted),
            };
            // The chip is right-aligned to r.Right - 12, and its returned rectangle places the age
            // text to its left.
            var chip = HubKit.Chip(sb, status.Item1, r.Right - 12, r.Y + 12, status.Item2 * 0.35f,
                                   Color.Lerp(status.Item2, Color.White, 0.4f), 0.66f, true);
            string ago = Ago(report.Time);
            float w = HubKit.Measure(ago, 0.64f);
            HubKit.Text(sb, ago, chip.X - 10 - w, r.Y + 15, Theme.Muted, 0.64f);

            // The title is limited to the width left of the age text and the chip.
            HubKit.Text(sb, FeedbackReport.KindName(report.Kind) + ": " + report.Title,
                        r.X + 54, r.Y + 13, Theme.Text, 0.78f, chip.X - w - 24 - (r.X + 54));
            int ty = r.Y + 40;
            foreach (string l in lines) { HubKit.Text(sb, l, r.X + 54, ty, Theme.Muted, 0.68f); ty += 17; }
            if (error != null)
                HubKit.Text(sb, error, r.X + 54, ty, report.Status == ReportStatus.Failed ? Theme.Danger : Theme.Muted, 0.64f, r.Width - 66);

            // Actions.
            int bx = r.Right - 12, by = r.Bottom - 36;
            // Buttons are placed right to left: bx moves left by each button's width before it is
            // drawn, so Forget always sits at the right edge.
            bx -= 84;
            // Forget is disabled while the report is Sending.
            if (HubKit.Button(sb, id + ":forget", new Rectangle(bx, by, 84, 26), "Forget", Theme.Slot,
                              "Removes it from this list", report.Status != ReportStatus.Sending))
            { FeedbackReports.Forget(report); HubInput.Sound(11); }
            // A crash report with an attachment copies the attachment; any other report copies the
            // title, a blank line and the text.
            if (report.Attachment != null || report.Text != null)
            {
                bx -= 90;
                if (HubKit.Button(sb, id + ":copy", new Rectangle(bx, by, 84, 26), "Copy", Theme.Slot,
                                  report.Kind == ReportKind.Crash ? "Copies the whole crash log" : "Copies the text", true))
                { Platform.Get<IClipboard>().Value = report.Kind == ReportKind.Crash && report.Attachment != null
                        ? report.Attachment : report.Title + "\n\n" + report.Text; HubInput.Sound(12); }
            }
            // Failed and Saved reports can be sent again; the label reads "Send" for Saved. Retry
            // returns an error message, which goes to chat.
            if (report.Status is ReportStatus.Failed or ReportStatus.Saved)
            {
                bx -= 110;
                if (HubKit.Button(sb, id + ":retry", new Rectangle(bx, by, 104, 26),
                                  report.Status == ReportStatus.Saved ? "Send" : "Send again", color * 0.7f,
                                  "Sends it to the developers", true))
                { string err = FeedbackReports.Retry(report); if (err != null) ClientChat.Error(err); HubInput.Sound(12); }
            }
            // The report id sits at bottom left, on the same baseline as the buttons.
            HubKit.Text(sb, "#" + report.Id, r.X + 54, by + 5, Theme.Muted * 0.6f, 0.62f);
            return height;
        }
        #endregion

        // ===== Small pieces =====
        #region Pieces

        private static int Hero(SpriteBatch sb, int x, int y, int width, HubIcon icon, string title, string text, Color color)
        {
            // The text is wrapped to at most three lines, and the card is at least 72 pixels tall.
            // Three lines give 42 + 54 + 10 = 106.
            var lines = HubKit.Wrap(text, width - 92, 0.72f, 3);
            int height = Math.Max(72, 42 + lines.Length * 18 + 10);
            var card = new Rectangle(x, y, width, height);
            HubKit.Box(sb, card, Color.Lerp(Theme.Card, color, 0.18f) * HubPrefs.Opacity);
            float bob = (float)Math.Sin(Main.timeForVisualEffects * 0.045) * 2;
            // The icon is centered vertically in the card and bobs by up to 2 pixels.
            icon.Draw(sb, new Rectangle(card.X + 16, card.Y + (height - 44) / 2 + (int)bob, 44, 44), Color.White, 2, 0);
            HubKit.Text(sb, title, card.X + 76, card.Y + 12, Color.Lerp(color, Color.White, 0.35f), 0.95f, width - 92);
            for (int i = 0; i < lines.Length; i++)
                HubKit.Text(sb, lines[i], card.X + 76, card.Y + 40 + i * 18, Theme.Text * 0.85f, 0.72f);
            return height;
        }

        /// <summary>
        /// Always returns 24. The optional right-hand text is right-aligned to x + width, so
        /// callers that pass right also pass width.
        /// </summary>
        private static int Label(SpriteBatch sb, string text, int x, int y, string right = null, int width = 0)
        {
            HubKit.Text(sb, text, x + 2, y, Theme.Text, 0.80f);
            if (right != null)
            {
                float w = HubKit.Measure(right, 0.64f);
                HubKit.Text(sb, right, x + width - w - 4, y + 3, Theme.Muted * 0.8f, 0.64f);
            }
            return 24;
        }

        /// <summary>
        /// A placeholder box for an empty list. Returns the 62-pixel box plus an 8-pixel gap.
        /// </summary>
        private static int Empty(SpriteBatch sb, int x, int y, int width, HubIcon icon, string title, string text)
        {
            var r = new Rectangle(x, y, width, 62);
            HubKit.Box(sb, r, new Color(10, 12, 24) * 0.45f);
            icon.Draw(sb, new Rectangle(r.X + 16, r.Y + 15, 32, 32), Color.White * 0.8f, 2, 0);
            HubKit.Text(sb, title, r.X + 60, r.Y + 12, Theme.Text, 0.78f);
            HubKit.Text(sb, text, r.X + 60, r.Y + 34, Theme.Muted, 0.66f, r.Width - 70);
            return r.Height + 8;
        }

        /// <summary>A selectable pill, used for the option rows and filters. True when clicked.</summary>
        private static bool Chip(SpriteBatch sb, string id, Rectangle r, string label, bool active, Color color)
        {
            // A click counts when the pointer is inside and HubInput.Hover returns true for this
            // id.
            bool hit = HubInput.In(r);
            bool clicked = hit && HubInput.Hover(id);
            if (clicked) HubInput.Sound(12);
            // The hover animation stays on while the chip is active, so a picked chip keeps its
            // raised look.
            float hover = HubInput.Anim(id, hit || active);
            Color f = active ? Color.Lerp(Theme.Slot, color, 0.45f) : Color.Lerp(Theme.Card, Theme.CardHover, hover);
            HubKit.Box(sb, r, f * HubPrefs.Opacity);
            HubKit.Text(sb, label, r.X + 10, r.Y + 6, active ? Color.White : Theme.Text, 0.70f);
            return clicked;
        }

        /// <summary>
        /// The label sits in a 132-pixel column and the chips start 140 pixels in. Returns rowY +
        /// 28 + 10 - y, so one row gives 38 and two rows give 72.
        /// </summary>
        private static int ChipRow(SpriteBatch sb, string id, string label, int x, int y, int width,
                                   string[] options, ref int picked)
        {
            HubKit.Text(sb, label, x + 2, y + 6, Theme.Muted, 0.72f, 132);
            int cx = x + 140, rowX = cx, rowY = y;
            Color color = FeedbackReport.KindColor(_kind);
            for (int i = 0; i < options.Length; i++)
            {
                int cw = (int)HubKit.Measure(options[i], 0.70f) + 20;
                // A chip moves to a new row when it would pass the right edge, except when it is
                // the first on its row; a chip wider than the space is still placed.
                if (rowX > cx && rowX + cw > x + width) { rowX = cx; rowY += 34; }
                var r = new Rectangle(rowX, rowY, cw, 28);
                rowX += cw + 6;
                // Clicking the picked chip sets the choice back to -1, so every answer can be left
                // blank.
                if (Chip(sb, id + ":" + i, r, options[i], picked == i, color)) picked = picked == i ? -1 : i;
            }
            return rowY + 28 + 10 - y;
        }

        /// <summary>Two-up toggle rows. Sets <paramref name="flipped"/> to the index clicked, -1 if none.</summary>
        private static int Toggles(SpriteBatch sb, int x, int y, int width, out int flipped,
                                   params (string Id, string Title, string Text, bool On)[] toggles)
        {
            // If several rows were clicked, the last one in order wins.
            flipped = -1;
            // Two columns are used only with at least 560 pixels and more than one toggle.
            int columns = width >= 560 && toggles.Length > 1 ? 2 : 1;
            int gap = 8, w = (width - (columns - 1) * gap) / columns;
            for (int i = 0; i < toggles.Length; i++)
            {
                var (id, title, text, on) = toggles[i];
                // Rows are 48 pixels apart and 40 tall, leaving the 8-pixel gap the return value
                // counts.
                var r = new Rectangle(x + i % columns * (w + gap), y + i / columns * 48, w, 40);
                bool hit = HubInput.In(r);
                if (hit && HubInput.Hover(id, text)) { flipped = i; HubInput.Sound(12); }
                HubKit.Box(sb, r, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(id, hit)) * HubPrefs.Opacity);
                HubKit.Text(sb, title, r.X + 12, r.Y + 11, on ? Theme.Text : Theme.Muted, 0.76f, r.Width - 76);
                HubKit.Switch(sb, id + ":sw", new Rectangle(r.Right - 56, r.Y + 9, 44, 22), on, hit);
            }
            int rows = (toggles.Length + columns - 1) / columns;
            // Two toggles in one column give 2 * 40 + 8 = 88 pixels; in two columns, 40.
            return rows * 40 + (rows - 1) * 8;
        }

        /// <summary>A text box that grows while typing (up to a few lines) and wraps the words, Enter makes a new line.</summary>
        private static int TextArea(SpriteBatch sb, string id, int x, int y, int width, ref string value, string placeholder, int maxLength)
        {
            bool active = HubInput.Focus == id;
            var lines = WrapHard(value ?? "", width - 28, 0.78f);
            // The box shows between 5 and 12 lines, growing with the text and then stopping. The
            // height 16 + 20 per line ranges from 116 to 256 pixels.
            int visible = Utils.Clamp(lines.Count, 5, 12);
            var rect = new Rectangle(x, y, width, 16 + visible * 20);

            // Not on screen: keep the focus but do not draw or read the keyboard.
            if (HubInput.Visible(rect))
            {
                bool hit = HubInput.In(rect);
                // A click focuses the box; the focus is kept until something else takes it.
                if (hit && HubInput.Hover("field:" + id) && !active) { HubInput.SetFocus(id); active = true; }
                float hover = HubInput.Anim("field:" + id, active || hit);
                HubKit.Box(sb, rect, Color.Lerp(Theme.Sidebar, Theme.CardHover, hover * 0.6f) * 0.98f);
                if (active) HubKit.Fill(sb, new Rectangle(rect.X + 8, rect.Bottom - 4, rect.Width - 16, 2), Theme.Accent * 0.8f);
            }

            if (active)
            {
                // While focused, typed characters are applied by TypeInto, capped at maxLength.
                value = HubInput.TypeInto(value, maxLength);
                // Enter takes the new line, unless the limit is hit.
                if (Main.inputTextEnter && value.Length < maxLength)
                {
                    value += "\n";
                    Main.inputTextEnter = false;
                }
                // TypeInto may have moved the focus, so active is read again.
                active = HubInput.Focus == id;
                // Wrapping again after the edit makes the drawing below use the new text.
                lines = WrapHard(value, width - 28, 0.78f);
            }

            // The height is returned either way, so the layout below stays the same whether or not
            // the box is drawn.
            if (!HubInput.Visible(rect)) return rect.Height;

            if (string.IsNullOrEmpty(value))
            {
                var hint = HubKit.Wrap(placeholder, width - 28, 0.78f, visible);
                for (int i = 0; i < hint.Length; i++)
                    HubKit.Text(sb, hint[i], rect.X + 12, rect.Y + 10 + i * 20, Theme.Muted * 0.85f, 0.78f);
                // GameUpdateCount / 30 % 2 shows the caret for 30 updates and hides it for the
                // next 30.
                if (active && Main.GameUpdateCount / 30 % 2 == 0) HubKit.Text(sb, "|", rect.X + 10, rect.Y + 10, Color.White, 0.78f);
                return rect.Height;
            }

            // Once it fills the box, show the tail of what is written so the new text is visible.
            int first = lines.Count > visible ? (active ? lines.Count - visible : 0) : 0;
            for (int i = 0; i < visible && first + i < lines.Count; i++)
            {
                string line = lines[first + i];
                // The caret is added only to the last line, where new text appears.
                if (active && first + i == lines.Count - 1 && Main.GameUpdateCount / 30 % 2 == 0) line += "|";
                HubKit.Text(sb, line, rect.X + 12, rect.Y + 10 + i * 20, Color.White, 0.78f);
            }
            if (lines.Count > visible)
            {
                string more = active ? "^ " + first + " more lines" : "+ " + (lines.Count - visible) + " more lines";
                float mw = HubKit.Measure(more, 0.60f);
                HubKit.Text(sb, more, rect.Right - mw - 12, rect.Bottom - 20, Theme.Muted * 0.8f, 0.60f);
            }
            return rect.Height;
        }

        /// <summary>Wraps the words, and breaks words that are too long on their own.</summary>
        private static List<string> WrapHard(string text, float maxWidth, float scale)
        {
            // Each newline-separated paragraph yields at least one line, even an empty one. So
            // "a\n" gives "a" and an empty line, and the caret moves down right after Enter.
            var result = new List<string>();
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    // Greedy wrapping: a word joins the current line while the result still fits
                    // within maxWidth.
                    string joined = line.Length == 0 ? word : line + " " + word;
                    if (HubKit.Measure(joined, scale) <= maxWidth) { line = joined; continue; }
                    if (line.Length > 0) result.Add(line);
                    // A word that does not fit starts a new line; if it is too wide even alone,
                    // the loop below splits it.
                    line = word;
                    while (line.Length > 1 && HubKit.Measure(line, scale) > maxWidth)
                    {
                        // Cuts the longest prefix that fits, but never less than one character, so
                        // the loop always makes progress. A single character wider than maxWidth
                        // is kept as its own line.
                        int cut = line.Length - 1;
                        while (cut > 1 && HubKit.Measure(line.Substring(0, cut), scale) > maxWidth) cut--;
                        result.Add(line.Substring(0, cut));
                        line = line.Substring(cut);
                    }
                }
                result.Add(line);
            }
            return result;
        }

        /// <summary>
        /// For example, 30 seconds gives "just now", 90 minutes gives "1 h ago", and 3 days gives
        /// "3 d ago". Anything a week or older shows the month and day in the current culture.
        /// </summary>
        private static string Ago(DateTime time)
        {
            var span = DateTime.Now - time;
            if (span.TotalMinutes < 1) return "just now";
            if (span.TotalHours < 1) return (int)span.TotalMinutes + " min ago";
            if (span.TotalDays < 1) return (int)span.TotalHours + " h ago";
            if (span.TotalDays < 7) return (int)span.TotalDays + " d ago";
            return time.ToString("MMM d");
        }

        // The form being written.
        private static ReportKind _kind = ReportKind.Bug;
        /// <summary>
        /// These fields keep the form between frames and across page switches until Send or Clear
        /// empties them.
        /// </summary>
        private static string _title = "", _text = "";
        /// <summary>
        /// -1 means no choice; otherwise each value is an index into Severities, Frequencies or
        /// Areas.
        /// </summary>
        private static int _severity = -1, _frequency = -1, _area = -1;
        private static bool _withInfo = true, _withErrors = true;
        /// <summary>
        /// Stays null until the form is first drawn, when the saved contact is loaded.
        /// </summary>
        private static string _contact;

        // Last action, for the send bar.
        private static FeedbackReport _justSent;
        /// <summary>
        /// Set by Say and shown by SendBar for 8 seconds after _messageTime.
        /// </summary>
        private static string _message;
        private static bool _messageIsError;
        private static DateTime _messageTime;
        /// <summary>
        /// An index into DrawHistory's filter array; the default 0 is "All".
        /// </summary>
        private static int _filter;

        /// <summary>
        /// Caps the details text, including newlines added with Enter.
        /// </summary>
        private const int MaxLength = 2500;

        private const float BodyScale = 0.78f;
        private const int LineHeight = 20;
        private const int ChipHeight = 28;

        /// <summary>
        /// These labels are shown as chips, and Send puts the label of the chosen chip into the
        /// report.
        /// </summary>
        private static readonly string[] Severities = { "Small detail", "Annoying", "Breaks the game" };
        private static readonly string[] Frequencies = { "Every time", "Sometimes", "Only once" };
        private static readonly string[] Areas = { "Panel", "Commands", "Player & Combat", "Building", "World", "Multiplayer", "Music", "AI", "Plugins", "Other" };

        /// <summary>
        /// Read from HubTheme.Current on every access, so a theme change shows on the next frame.
        /// </summary>
        private static HubTheme Theme => HubTheme.Current;
        #endregion
    }
}
