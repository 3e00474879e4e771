/*
 * Keeps a history of manual and crash reports in a JSON file under the client folder, limits how
 * often they go out, and sends them on pool threads. The history list is only read or changed
 * under _lock. EnsureLoaded reads the file on first use, and Save rewrites the whole list after
 * each change. Submit and Retry queue manual sends, OnCrash builds a crash report and may send it,
 * and Initialize hooks unhandled exceptions and resends recent failed crash reports. SendNow
 * writes each send result back to the report and saves it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using IxbeLia.Core;

namespace IxbeLia.Feedback
{
    /// <summary>
    /// Bug reports, requests and automatic crash reports: the history kept on disk,
    /// the limits on how often they may be sent, and sending them in the background.
    /// </summary>
    public static class FeedbackReports
    {
        /// <summary>
        /// Character caps applied through ReportBuilder.Cut to the title, the text and the contact
        /// field before a report is built.
        /// </summary>
        public const int TitleLimit = 100;
        public const int TextLimit = 2500;
        public const int ContactLimit = 40;

        /// <summary>No more than this many manual reports per hour.</summary>
        private const int PerHour = 8;
        /// <summary>
        /// Minimum gap between manual sends, measured from _lastManual, which is only held in
        /// memory.
        /// </summary>
        private static readonly TimeSpan Cooldown = TimeSpan.FromSeconds(45);
        /// <summary>No more automatic crash reports are sent after this many in a day.</summary>
        private const int CrashesPerDay = 6;

        [Setting("AutoCrashReports")] public static bool AutoCrashReports = true;
        [Setting("FeedbackContact")] public static string Contact = "";
        [Setting("FeedbackInstallId")] public static string InstallId = "";

        /// <summary>
        /// Guards _history, _crashesThisRun and every Save, because pool threads, the crash hook
        /// and callers all touch them.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Stays null until EnsureLoaded runs under _lock; CrashNote depends on that and returns
        /// null while it is unloaded.
        /// </summary>
        private static List<FeedbackReport> _history;
        /// <summary>
        /// Signatures already handled in this process, so a crash that repeats in the same run is
        /// reported once.
        /// </summary>
        private static readonly HashSet<string> _crashesThisRun = new HashSet<string>();
        private static DateTime _lastManual = DateTime.MinValue;

        static string Folder => Path.Combine(ClientSettings.IxbeLiaFolder, "Feedback");
        static string HistoryPath => Path.Combine(Folder, "Reports.json");

        /// <summary>Anonymous identifier of this installation.</summary>
        public static string InstallTag
        {
            // Creates a 10-character hex id on first use and tries to persist it; a failed save is
            // ignored, so the id may change on the next run.
            get
            {
                if (string.IsNullOrEmpty(InstallId))
                {
                    InstallId = Guid.NewGuid().ToString("N").Substring(0, 10);
                    try { ClientSettings.Save(); } catch { }
                }
                return InstallId;
            }
        }

        /// <summary>
        /// Returns a new list, newest first, holding the same report objects, so status changes
        /// made later by SendNow show through it.
        /// </summary>
        public static List<FeedbackReport> History
        {
            get
            {
                lock (_lock)
                {
                    EnsureLoaded();
                    return _history.OrderByDescending(r => r.Time).ToList();
                }
            }
        }

        /// <summary>Seconds to wait before this installation may send a manual report (0 = send now).</summary>
        public static int WaitSeconds
        {
            get
            {
                // The cooldown is checked first. For example, a report sent 20 s ago leaves 45 -
                // 20 = 25 s, and 25 is returned.
                double cooled = (_lastManual + Cooldown - DateTime.Now).TotalSeconds;
                if (cooled > 0)
                    return (int)Math.Ceiling(cooled);
                lock (_lock)
                {
                    EnsureLoaded();
                    // Only non-crash reports from the last hour count toward PerHour; crash
                    // reports never use up this allowance.
                    var timesManual = _history
                        .Where(r => r.Kind != ReportKind.Crash && r.Time > DateTime.Now.AddHours(-1)).Select(r => r.Time).ToList();
                    if (timesManual.Count < PerHour)
                        return 0;
                    // The wait runs until the oldest of these drops out of the hour. If it was
                    // sent 45 minutes ago, 900 s is returned, and at least 1 s while the limit is
                    // still reached.
                    DateTime oldest = timesManual.OrderBy(t => t).ToList()[0];
                    return Math.Max(1, (int)Math.Ceiling((oldest.AddHours(1) - DateTime.Now).TotalSeconds));
                }
            }
        }

        /// <summary>Called once when the game starts: crash hooks and retry of reports a previous run could not send.</summary>
        public static void Initialize()
        {
            // Thread name, or the managed thread id when it has none, becomes the crash report's
            // "Thread" field.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                if (args.ExceptionObject is Exception ex)
                    OnCrash(ex, "Thread " + (Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString()));
            };
            // Runs on the pool so that loading the file and sending do not delay startup.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                List<FeedbackReport> pending;
                lock (_lock)
                {
                    EnsureLoaded();
                    // Reports left mid-send by a previous run are marked failed.
                    foreach (FeedbackReport r in _history.Where(r => r.Status == ReportStatus.Sending))
                    {
                        r.Status = ReportStatus.Failed;
                        r.Error = "The game closed while it was being sent.";
                    }
                    // At most 3 failed crash reports from the last 7 days are resent; none are
                    // resent when AutoCrashReports is off.
                    pending = AutoCrashReports
                        ? _history.Where(r => r.Kind == ReportKind.Crash && r.Status == ReportStatus.Failed && r.Time > DateTime.Now.AddDays(-7))
                                  .Take(3).ToList()
                        : new List<FeedbackReport>();
                    Save();
                }
                // Sends happen one after another outside the lock, each with a 15000 ms timeout.
                foreach (FeedbackReport r in pending)
                    SendNow(r, 15000);
            });
        }

        /// <summary>Sends a report. Returns an error message, or null when on its way.</summary>
        public static string Submit(ReportKind kind, string title, string text, IEnumerable<(string, string)> extra, bool withInfo, bool withErrors)
        {
            // Null becomes empty, so a report needs at least a title or some text.
            title = (title ?? "").Trim();
            text = (text ?? "").Trim();
            if (title.Length == 0 && text.Length == 0)
                return "Write what happened first.";
            // Limits are checked before anything is built, so a refused report leaves no trace in
            // the history.
            int wait = WaitSeconds;
            if (wait > 0)
                return "Wait " + Duration(wait) + " before sending another report.";

            // With no title, the first line of the text is used, shortened by FirstWords.
            if (title.Length == 0)
                title = FirstWords(text);
            var report = new FeedbackReport
            {
                Id = NewId(),
                Kind = kind,
                Title = ReportBuilder.Cut(title, TitleLimit),
                Text = ReportBuilder.Cut(text, TextLimit),
                Time = DateTime.Now,
                Status = ReportStatus.Sending,
            };
            // Copies the extra fields so that adding Contact never changes the caller's sequence.
            List<(string, string)> fields = extra?.ToList() ?? new List<(string, string)>();
            string contact = (Contact ?? "").Trim();
            if (contact.Length > 0)
                fields.Add(("Contact", ReportBuilder.Cut(contact, ContactLimit)));
            string errorsFull = null;
            // The short error list goes into the payload, and the full list becomes an errors.txt
            // attachment when any errors exist.
            string errors = withErrors ? RecentErrors(out errorsFull) : null;
            if (errorsFull != null)
            {
                report.Attachment = errorsFull;
                report.AttachmentName = "errors.txt";
            }
            // An empty text is replaced by a placeholder in the payload only; report.Text itself
            // stays empty.
            report.Payload = ReportBuilder.Payload(report, report.Text.Length > 0 ? report.Text : "*(no details)*", fields, withInfo, errors);
            // Set before the send is queued, so a second Submit right after this one already sees
            // the cooldown.
            _lastManual = DateTime.Now;
            Add(report);
            // The report is already saved with Status Sending; SendNow later records Sent or
            // Failed.
            ThreadPool.QueueUserWorkItem(_ => SendNow(report, 20000));
            return null;
        }

        /// <summary>Sends a report that is still pending (or failed) again. Returns an error message, or null.</summary>
        public static string Retry(FeedbackReport report)
        {
            // Reports that are in flight or already sent are ignored, and null is still returned.
            if (report.Status == ReportStatus.Sending || report.Status == ReportStatus.Sent)
                return null;
            // Crash reports skip the cooldown. Manual reports check only the cooldown here, not
            // the hourly count.
            if (report.Kind != ReportKind.Crash && _lastManual + Cooldown > DateTime.Now)
                return "Wait " + Duration(WaitSeconds) + " before sending again.";
            _lastManual = DateTime.Now;
            report.Status = ReportStatus.Sending;
            report.Error = null;
            ThreadPool.QueueUserWorkItem(_ => SendNow(report, 20000));
            return null;
        }

        public static void Forget(FeedbackReport report)
        {
            lock (_lock)
            {
                EnsureLoaded();
                _history.Remove(report);
                Save();
            }
        }

        public static void ClearHistory()
        {
            lock (_lock)
            {
                EnsureLoaded();
                // Reports still being sent are kept so that SendNow can still record their result.
                _history.RemoveAll(r => r.Status != ReportStatus.Sending);
                Save();
            }
        }

        // ------------------------------ crashes ------------------------------

        /// <summary>Called for an exception that killed a thread.</summary>
        public static void OnCrash(Exception ex, string where)
        {
            // Every failure is swallowed, so reporting a crash can never raise a second exception
            // from the handler.
            try
            {
                GraphicsBackend.NoteFailure(ex);
                string signature = Signature(ex);
                lock (_lock)
                {
                    // Add returns false for a signature already seen in this run, which ends the
                    // call before any report is built.
                    if (!_crashesThisRun.Add(signature))
                        return;
                    EnsureLoaded();
                }
                var report = new FeedbackReport
                {
                    Id = NewId(),
                    Kind = ReportKind.Crash,
                    Title = ex.GetType().Name,
                    Text = ex.Message,
                    Time = DateTime.Now,
                    Signature = signature,
                    Status = ReportStatus.Saved,
                };
                // The full report is kept with the history as an attachment.
                string errors = RecentErrors(out string errorsFull);
                var disk = new StringBuilder();
                disk.AppendLine(ClientInfo.DisplayName + " crash, " + report.Time.ToString("yyyy-MM-dd HH:mm:ss") + " (" + where + ")");
                foreach ((string k, string v) in ReportBuilder.Info())
                    disk.AppendLine(k + ": " + v);
                disk.AppendLine().AppendLine(ex.ToString());
                if (errorsFull != null)
                    disk.AppendLine().AppendLine("Errors before the crash:").AppendLine(errorsFull);
                List<string> graphics = GraphicsBackend.RecentLines;
                if (graphics.Count > 0)
                    disk.AppendLine().AppendLine("Graphics log:").AppendLine(string.Join(Environment.NewLine, graphics));
                report.Attachment = disk.ToString();
                report.AttachmentName = "crash-" + report.Id + ".txt";

                // Bold message capped at 300 characters, then the short trace in a code block
                // capped at 2200.
                string body = "**" + ReportBuilder.Cut(ex.Message, 300) + "**\n```\n" + ReportBuilder.Cut(ShortTrace(ex), 2200) + "\n```";
                report.Payload = ReportBuilder.Payload(report, body, new[] { ("Thread", where) }, true, errors);

                bool seenToday;
                bool send;
                lock (_lock)
                {
                    // A crash counts as seen today only if a report with the same signature was
                    // actually sent in the last 24 hours.
                    seenToday = _history.Any(r => r.Kind == ReportKind.Crash && r.Signature == signature && r.Status == ReportStatus.Sent && r.Time > DateTime.Now.AddDays(-1));
                    int sentToday = _history.Count(r => r.Kind == ReportKind.Crash && r.Status == ReportStatus.Sent && r.Time > DateTime.Now.AddDays(-1));
                    send = AutoCrashReports && !seenToday && sentToday < CrashesPerDay;
                    if (seenToday)
                        report.Error = "The same crash was already reported today.";
                    // A report about to be sent is stored as Failed. If the process ends before
                    // SendNow saves again, the file still says Failed, and Initialize resends it
                    // on the next start.
                    report.Status = send ? ReportStatus.Failed : ReportStatus.Saved;
                    _history.Add(report);
                    Trim();
                    Save();
                }
                // Sent on the calling thread with a 7000 ms timeout, outside the lock.
                if (send)
                    SendNow(report, 7000);
            }
            catch { }
        }

        /// <summary>Status line about the report of this crash, or null.</summary>
        public static string CrashNote(Exception ex)
        {
            try
            {
                string sig = Signature(ex);
                FeedbackReport report;
                lock (_lock)
                    report = _history?.LastOrDefault(r => r.Signature == sig);
                if (report == null)
                    return null;
                switch (report.Status)
                {
                    case ReportStatus.Sent: return "A crash report was sent to the IxbeLia developers. Thanks!";
                    case ReportStatus.Failed: return "The crash report could not be sent now; IxbeLia will send it next time it starts.";
                    default: return AutoCrashReports ? null : "Crash saved. You can send it from the panel: Report a Bug > Crashes.";
                }
            }
            catch { return null; }
        }

        /// <summary>Groups crashes that are really the same bug: type plus a few frames of trace.</summary>
        static string Signature(Exception ex)
        {
            // Exception type plus the first 4 trimmed trace lines. Two crashes that share both get
            // the same signature and are grouped together.
            string frames = string.Join("|", (ex.StackTrace ?? "").Split('\n').Take(4).Select(l => l.Trim()));
            return ex.GetType().FullName + "|" + frames;
        }

        /// <summary>A paste-friendly stack trace: method names without file paths, at most 18 frames per exception.</summary>
        static string ShortTrace(Exception ex)
        {
            var sb = new StringBuilder();
            // Walks the inner exceptions as well, writing a "---" header line before each one
            // after the first.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e != ex)
                    sb.AppendLine("--- " + e.GetType().Name + ": " + e.Message);
                foreach (string line in (e.StackTrace ?? "").Split('\n').Take(18))
                {
                    string frame = line.Trim();
                    int hidden = frame.IndexOf(" in ", StringComparison.Ordinal);
                    sb.AppendLine(hidden > 0 ? frame.Substring(0, hidden) : frame);
                }
            }
            return sb.ToString().TrimEnd();
        }

        // ------------------------------ sending ------------------------------

        static void SendNow(FeedbackReport report, int timeoutMs)
        {
            // Not saved at this point, so the file keeps the status it had before the send.
            report.Status = ReportStatus.Sending;
            string error = ReportSender.Send(report, timeoutMs);
            lock (_lock)
            {
                // A null error from ReportSender.Send means success; any other value is stored as
                // the failure message.
                report.Status = error == null ? ReportStatus.Sent : ReportStatus.Failed;
                report.Error = error;
                Save();
            }
        }

        static void Add(FeedbackReport report)
        {
            lock (_lock)
            {
                EnsureLoaded();
                _history.Add(report);
                Trim();
                Save();
            }
        }

        static void Trim()
        {
            // Keeps the 60 newest reports by Time and drops the oldest one at a time, whatever its
            // kind or status.
            while (_history.Count > 60)
                _history.Remove(_history.OrderBy(r => r.Time).First());
        }

        static void EnsureLoaded()
        {
            if (_history != null)
                return;
            try
            {
                // A missing file, a JSON null or a parse failure all fall back to an empty list; a
                // parse failure is also logged.
                _history = File.Exists(HistoryPath) ? JsonConvert.DeserializeObject<List<FeedbackReport>>(File.ReadAllText(HistoryPath)) : null;
            }
            catch (Exception ex)
            {
                ClientLog.LogOnce(ex);
            }
            if (_history == null)
                _history = new List<FeedbackReport>();
        }

        static void Save()
        {
            try
            {
                Directory.CreateDirectory(Folder);
                // Writes a temporary file first, so a write that fails partway does not damage the
                // existing history; any error is ignored.
                string tmp = HistoryPath + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(_history, Formatting.Indented));
                if (File.Exists(HistoryPath)) File.Delete(HistoryPath);
                File.Move(tmp, HistoryPath);
            }
            catch { }
        }

        /// <summary>Recent client errors: the last few in short for the report and, in full, for an attachment.</summary>
        static string RecentErrors(out string full)
        {
            List<(DateTime, string)> recent = ClientLog.Recent;
            full = null;
            if (recent.Count == 0)
                return null;
            full = string.Join("\n\n", recent.Select(e => e.Item1.ToString("HH:mm:ss") + "\n" + e.Item2));
            // With 8 entries, Skip(3) keeps the last 5. Only the first line of each is used,
            // capped at 170 characters.
            return string.Join("\n", recent.Skip(Math.Max(0, recent.Count - 5))
                .Select(e => e.Item1.ToString("HH:mm:ss") + " " + ReportBuilder.Cut(e.Item2.Split('\n')[0].Trim(), 170)));
        }

        static string NewId()
        {
            // Six uppercase hex characters; they show in the report and in the crash attachment
            // name.
            return Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
        }

        static string FirstWords(string text)
        {
            string first = text.Split('\n')[0].Trim();
            // A first line of 80 characters becomes its first 57 characters, trimmed, plus "..." —
            // at most 60 in all.
            return first.Length > 60 ? first.Substring(0, 57).TrimEnd() + "..." : first;
        }

        public static string Duration(int seconds)
        {
            // For example, 75 gives "1m 15s", 900 gives "15m 0s" and 45 gives "45s".
            return seconds >= 60 ? (seconds / 60) + "m " + (seconds % 60) + "s" : seconds + "s";
        }
    }
}
