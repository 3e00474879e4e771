/*
 * Keeps a local mirror of downloadable language packs. A background refresh fetches an index that
 * lists each pack's code, file, size and SHA-256, and saves it beside the packs. Then, on the main
 * thread, it reloads localization and downloads every pack whose local hash differs from the
 * index, plus the wanted pack if it is absent. Each download runs on a worker task tracked per
 * code in a job table; one lock guards that table, the cached index and the cache of local hashes.
 * Fetch tries each base in turn and rejects bodies whose hash disagrees with the index, and
 * results are written through a temp file and announced through Notice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using IxbeLia.Core;
using Newtonsoft.Json;
using Terraria;

namespace IxbeLia.Languages
{
    public static class LanguageRepo
    {
        public const string RepoUrl = "https://github.com/l10n-owner/bellatro-l10n";

        /// <summary>
        /// Fetch tries these in order: the BELLATRO_L10N_URL override first, then raw GitHub, then
        /// jsDelivr. TrimEnd plus "/" leaves exactly one slash before the file name.
        /// </summary>
        private static readonly string[] Bases = BuildBases();
        /// <summary>
        /// Runs once, from the static initializer, so a change to the environment variable after
        /// the type loads has no effect until the process restarts.
        /// </summary>
        private static string[] BuildBases()
        {
            var list = new List<string>();
            string env = System.Environment.GetEnvironmentVariable("BELLATRO_L10N_URL");
            if (!string.IsNullOrWhiteSpace(env)) list.Add(env.TrimEnd('/') + "/");
            list.Add("https://raw.githubusercontent.com/l10n-owner/bellatro-l10n/main/");
            list.Add("https://cdn.jsdelivr.net/gh/l10n-owner/bellatro-l10n@main/");
            return list.ToArray();
        }
        private static readonly object _sync = new object();
        /// <summary>
        /// Keyed case-insensitively, so "De" and "de" share one job; a finished job stays here with
        /// its error and failure time until Remove or a new download replaces it.
        /// </summary>
        private static readonly Dictionary<string, Job> _jobs = new Dictionary<string, Job>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Caches each downloaded pack's hash so NeedsUpdate doesn't rehash the file on every call;
        /// Download refreshes an entry after writing and Remove drops it.
        /// </summary>
        private static readonly Dictionary<string, string> _localSha = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public sealed class Entry
        {
            public string Code, Name, EnglishName, Flag, Author, File, Sha256, Updated;
            public long Bytes;
            public int Translated, Total;
            public float Percent;
        }
        private sealed class IndexFile
        {
            public int Format;
            public string Updated;
            public List<Entry> Languages;
        }
        private sealed class Job
        {
            /// <summary>
            /// Total starts from the index's Bytes; Get replaces it with the response length only
            /// when the index gave none.
            /// </summary>
            public long Done, Total;
            public bool Running;
            public string Error;
            /// <summary>
            /// Lets Want hold off retrying a failed pack for 60 seconds.
            /// </summary>
            public DateTime FailedAt;
        }

        public static string Folder { get { return Path.Combine(L10n.Folder, "Downloaded"); } }
        private static string IndexPath { get { return Path.Combine(Folder, "index.json"); } }

        private static List<Entry> _index;
        public static List<Entry> Index
        {
            // Loads lazily from the saved copy; a missing or unreadable file gives an empty list,
            // so every EntryFor returns null until a Refresh succeeds.
            get { lock (_sync) { if (_index == null) _index = ReadIndex(IndexPath) ?? new List<Entry>(); return _index; } }
        }
        public static Entry EntryFor(string code)
        {
            return string.IsNullOrEmpty(code) ? null
                : Index.FirstOrDefault(e => string.Equals(e.Code, code, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Safe keeps only letters, digits, '-' and '_', so a code like "../x" becomes "x.json"
        /// inside Folder.
        /// </summary>
        public static string PathOf(string code) { return Path.Combine(Folder, Safe(code) + ".json"); }
        public static bool IsDownloaded(string code) { return File.Exists(PathOf(code)); }
        /// <summary>
        /// True only when the index has a hash, the pack exists locally and the hashes differ; a
        /// pack missing locally is not an update, and an entry without a hash never triggers one.
        /// </summary>
        public static bool NeedsUpdate(string code)
        {
            var entry = EntryFor(code);
            return entry != null
                && !string.IsNullOrEmpty(entry.Sha256)
                && IsDownloaded(code)
                && !string.Equals(LocalSha(code), entry.Sha256, StringComparison.OrdinalIgnoreCase);
        }

        public static float? Progress(string code)
        {
            lock (_sync)
            {
                Job job;
                if (!_jobs.TryGetValue(code, out job) || !job.Running) return null;
                // Null when no job runs, 0 when the size is unknown, otherwise Done over Total
                // clamped to 1, e.g. 150 KB received against a listed 100 KB gives 1.
                return job.Total > 0 ? Math.Min(1f, (float)job.Done / job.Total) : 0f;
            }
        }
        public static string Failure(string code)
        {
            lock (_sync)
            {
                Job job;
                // Only a finished job reports here; a successful one has a null Error.
                return _jobs.TryGetValue(code, out job) && !job.Running ? job.Error : null;
            }
        }

        private static bool _started;
        private static volatile bool _checking;
        public static DateTime? CheckedAt { get; private set; }
        public static string CheckError { get; private set; }
        public static bool Checking { get { return _checking; } }

        public static event Action<string> Notice;

        public static void Start()
        {
            if (_started) return;
            _started = true;
            Refresh();
        }

        public static void Refresh()
        {
            // Keeps a single index fetch in flight; the flag is cleared in finally, so a failure
            // doesn't block the next Refresh.
            if (_checking) return;
            _checking = true;
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    byte[] bytes = Fetch("index.json", null);
                    List<Entry> list = Parse(Encoding.UTF8.GetString(bytes));
                    // An index without a Languages array counts as a failed check, so the saved
                    // index is not overwritten.
                    if (list == null) throw new InvalidDataException("index.json has no languages");
                    Directory.CreateDirectory(Folder);
                    // The raw bytes are saved only after they parsed, so the next start's lazy
                    // Index reads the same list.
                    File.WriteAllBytes(IndexPath, bytes);
                    lock (_sync) _index = list;
                    CheckedAt = DateTime.UtcNow;
                    CheckError = null;
                    Main.QueueMainThreadAction(() =>
                    {
                        L10n.Reload();
                        // Every pack that changed upstream comes down with the
                        // same request that found out about it.
                        foreach (var e in list)
                            if (NeedsUpdate(e.Code)) Download(e.Code);
                        // The wanted pack is fetched here too, because a Want made before any
                        // index existed returns early when EntryFor finds nothing.
                        string wanted = L10n.WantedCode;
                        if (wanted != null && !IsDownloaded(wanted) && EntryFor(wanted) != null)
                            Download(wanted);
                    });
                }
                catch (Exception ex) { CheckError = Short(ex); }
                finally { _checking = false; }
            });
        }

        /// <summary>Make sure the given pack is here.</summary>
        public static void Want(string code)
        {
            Start();
            if (string.IsNullOrEmpty(code)) return;
            // Packs already present and codes the index doesn't list are ignored; updates to
            // existing packs come from Refresh.
            if (IsDownloaded(code) || EntryFor(code) == null) return;
            lock (_sync)
            {
                Job job;
                // Skips while a download runs or within 60 seconds of a failure, so repeated calls
                // don't retry a failing pack continuously.
                if (_jobs.TryGetValue(code, out job) && (job.Running || DateTime.UtcNow - job.FailedAt < TimeSpan.FromSeconds(60)))
                    return;
            }
            Download(code);
        }

        public static void Download(string code)
        {
            Entry entry = EntryFor(code);
            if (entry == null) return;
            Job job;
            lock (_sync)
            {
                // The check and the new job happen under one lock, so two callers can't start the
                // same download; a finished or failed job is replaced.
                if (_jobs.TryGetValue(code, out job) && job.Running) return;
                job = new Job { Running = true, Total = entry.Bytes };
                _jobs[code] = job;
            }
            // Read before the task writes the file, so the notice can tell an update from a first
            // download.
            bool update = IsDownloaded(code);
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Without a File in the index the pack is looked up at packs/<code>.json;
                    // passing the index hash makes a base still serving an older file fail, so the
                    // next base is tried.
                    byte[] bytes = Fetch(string.IsNullOrEmpty(entry.File) ? "packs/" + entry.Code + ".json" : entry.File, job, entry.Sha256);
                    L10n.Pack pack = L10n.Parse(Encoding.UTF8.GetString(bytes));
                    if (pack == null || string.IsNullOrWhiteSpace(pack.Code))
                        throw new InvalidDataException("not a language file");

                    Directory.CreateDirectory(Folder);
                    string path = PathOf(code);
                    // Writing to a .part file and then moving it means a failure mid-write never
                    // leaves a half-written file under the pack's name.
                    string tmp = Path.ChangeExtension(path, ".part");
                    File.WriteAllBytes(tmp, bytes);
                    if (File.Exists(path)) File.Delete(path);
                    File.Move(tmp, path);
                    // The hash comes from the bytes just written, so the next NeedsUpdate needs no
                    // reread.
                    lock (_sync) { _localSha[code] = Sha(bytes); job.Running = false; job.Error = null; }
                    Main.QueueMainThreadAction(() =>
                    {
                        L10n.Reload();
                        if (Notice != null) Notice(L10n.F(update ? "{0} updated" : "{0} is ready", entry.Name));
                    });
                }
                catch (Exception ex)
                {
                    // FailedAt starts Want's 60-second backoff; the job stays in the table so
                    // Failure can report the error.
                    lock (_sync) { job.Running = false; job.Error = Short(ex); job.FailedAt = DateTime.UtcNow; }
                    Main.QueueMainThreadAction(() =>
                        { if (Notice != null) Notice(L10n.F("{0} could not be downloaded: {1}", entry.Name, job.Error)); });
                }
            });
        }
        public static void Remove(string code)
        {
            try
            {
                string path = PathOf(code);
                if (File.Exists(path)) File.Delete(path);
                // Dropping the job and cached hash lets a later Want download the pack at once,
                // with no backoff.
                lock (_sync) { _localSha.Remove(code); _jobs.Remove(code); }
            }
            catch (Exception ex) { ClientLog.LogException(ex); }
            // Reload runs whether or not the delete succeeded.
            L10n.Reload();
        }

        private static byte[] Fetch(string file, Job job, string sha256 = null)
        {
            // OR-ing adds TLS 1.2 while keeping protocols already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            Exception last = null;
            foreach (string baseUrl in Bases)
            {
                try
                {
                    // HTTP bases get a query value of whole minutes since year one, so requests
                    // within one minute share a URL and a cached copy is at most about a minute
                    // stale; other bases get none.
                    string url = baseUrl + file + (baseUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? "?t=" + (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute) : "");
                    byte[] data = Get(url, job);
                    // A hash mismatch counts as a failure of this base, so the loop moves on.
                    if (!string.IsNullOrEmpty(sha256) && !string.Equals(Sha(data), sha256, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("the file doesn't match the index yet");
                    return data;
                }
                catch (Exception ex) { last = ex; }
            }
            // Only the last base's error is rethrown; with no bases at all, an IOException.
            throw last ?? new IOException("no source");
        }
        private static byte[] Get(string url, Job job)
        {
            var request = WebRequest.Create(url);
            // Timeout bounds getting the response; ReadWriteTimeout bounds each read of the body.
            request.Timeout = 15000;
            var http = request as HttpWebRequest;
            if (http != null)
            {
                http.UserAgent = "IxbeLia/1.6.5";
                http.ReadWriteTimeout = 30000;
                http.AutomaticDecompression = HostOS.HttpDecompression;
            }
            using (var response = request.GetResponse())
            using (var body = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                // The response length becomes the progress total only when the index gave no size.
                if (job != null && response.ContentLength > 0 && job.Total <= 0) job.Total = response.ContentLength;
                var buffer = new byte[16 * 1024];
                int read;
                while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memory.Write(buffer, 0, read);
                    // Done follows the bytes buffered so far, so Progress rises as chunks arrive.
                    if (job != null) job.Done = memory.Length;
                }
                return memory.ToArray();
            }
        }

        private static List<Entry> Parse(string json)
        {
            var file = JsonConvert.DeserializeObject<IndexFile>(json);
            if (file == null) return null;
            var list = file.Languages;
            // Null entries and entries without a code are dropped, so every listed entry can be
            // looked up.
            return list == null ? null : list.Where(e => e != null && !string.IsNullOrWhiteSpace(e.Code)).ToList();
        }
        private static List<Entry> ReadIndex(string path)
        {
            // Any read or JSON error is swallowed and treated as no index.
            try { return File.Exists(path) ? Parse(File.ReadAllText(path, Encoding.UTF8)) : null; }
            catch { return null; }
        }

        private static string LocalSha(string code)
        {
            // On a cache miss the file is hashed and cached; an unreadable or missing file gives
            // null.
            lock (_sync) { string value; if (_localSha.TryGetValue(code, out value)) return value; }
            try
            {
                string value = Sha(File.ReadAllBytes(PathOf(code)));
                lock (_sync) _localSha[code] = value;
                return value;
            }
            catch { return null; }
        }
        private static string Sha(byte[] data)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2")));
        }
        private static string Safe(string code)
        {
            return new string((code ?? "").Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_').ToArray());
        }
        private static string Short(Exception ex)
        {
            var web = ex as WebException;
            var http = web == null ? null : web.Response as HttpWebResponse;
            // HTTP errors become text like "HTTP 404"; other errors use the inner exception's
            // message when there is one, cut to 80 characters plus "...".
            if (http != null) return "HTTP " + (int)http.StatusCode;
            string message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
            return message.Length > 80 ? message.Substring(0, 80) + "..." : message;
        }
    }
}
