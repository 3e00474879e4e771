/*
 * Turns audio files, MIDI files or links into library songs on background tasks, and searches
 * YouTube through yt-dlp. Start records a job at the front of a capped list and queues Run, and a
 * one-slot semaphore makes conversions run one after another. Run downloads links, reads MIDI
 * directly, or passes audio through decoding, note finding, drum finding and arranging, then hands
 * the song to the main thread to be saved. Progress, stage and state are volatile fields the
 * worker writes for the UI to read. Cancel only sets a flag, which is checked between stages and
 * polled inside the long calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Music;
using Terraria;

namespace IxbeLia.Songs
{
    public sealed class ConvertJob
    {
        public string Title, Source;
        public volatile float Progress;
        public volatile string Stage = "Waiting";
        public volatile ConvertState State;
        public string Error;
        public SongEntry Result;
        public DateTime Started = DateTime.Now;
        public ConvertOptions Options;

        internal volatile bool CancelRequested;
        public void Cancel() => CancelRequested = true;
        /// <summary>
        /// Clear keeps every job that is still Queued or Working.
        /// </summary>
        public bool Busy => State == ConvertState.Queued || State == ConvertState.Working;
    }

    public static class SongConvert
    {
        public static readonly string[] AudioExtensions = { ".mp3", ".wav", ".ogg", ".m4a", ".flac", ".aac", ".wma", ".mp4", ".webm", ".opus" };
        private static readonly List<ConvertJob> _jobs = new List<ConvertJob>();
        /// <summary>
        /// The single slot makes a second job wait in Run until the first one finishes.
        /// </summary>
        private static readonly SemaphoreSlim _slot = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it without holding the lock.
        /// </summary>
        public static IReadOnlyList<ConvertJob> Jobs { get { lock (_jobs) return _jobs.ToList(); } }

        public static bool IsAudio(string path) => AudioExtensions.Contains(Path.GetExtension(path ?? "").ToLowerInvariant());
        public static bool IsMidi(string path) { string e = Path.GetExtension(path ?? "").ToLowerInvariant(); return e == ".mid" || e == ".midi"; }
        /// <summary>
        /// This checks prefixes only, nothing more. "youtu" catches youtu.be and youtube.com links
        /// typed without a scheme.
        /// </summary>
        public static bool IsLink(string text) { text = (text ?? "").Trim(); return text.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || text.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || text.StartsWith("www.", StringComparison.OrdinalIgnoreCase) || text.StartsWith("youtu", StringComparison.OrdinalIgnoreCase); }

        public static void Clear()
        {
            lock (_jobs) _jobs.RemoveAll(j => !j.Busy);
        }

        /// <summary> Searches YouTube with yt-dlp (ytsearch, up to 12) and fills Results when done.</summary>
        public static List<SearchHit> Results = new List<SearchHit>();
        public static string SearchedFor = "";
        /// <summary>
        /// While this is true, further searches are ignored; it is cleared in the finally block.
        /// </summary>
        public static volatile bool Searching;
        public static volatile float InstallProgress = -1;

        /// <summary>
        /// Ensures yt-dlp is present, then runs the search on a worker task. Each hit's id,
        /// duration, channel and title are parsed from marker-prefixed lines.
        /// </summary>
        public static void Search(string query)
        {
            query = (query ?? "").Trim();
            if (query.Length == 0 || Searching) return;
            Searching = true;
            SearchedFor = query;
            YtDlp.EnsureYtDlp(() => Task.Run(() =>
            {
                var found = new List<SearchHit>();
                try
                {
                    // Asks for 12 flat results, one marker line per hit, with a 90 second timeout.
                    YtDlp.RunYtDlp(new List<string> { "--flat-playlist", "--print", "ISASONG|%(id)s|%(duration)s|%(channel)s|%(title)s", "ytsearch12:" + query }, 90000, out string stdout, out _, true, null);
                    foreach (string line in stdout.Split('\n'))
                    {
                        string text = line.Trim();
                        if (!text.StartsWith("ISASONG|")) continue;
                        // The split is limited to 5 parts, so a title containing '|' stays whole.
                        string[] parts = text.Split(new[] { '|' }, 5);
                        // Lines are dropped unless the id is 11 characters long.
                        if (parts.Length < 5 || parts[1].Length != 11) continue;
                        // A duration that fails to parse stays 0.
                        double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double dur);
                        found.Add(new SearchHit { Id = parts[1], Duration = dur, Channel = parts[3] == "NA" ? "" : parts[3], Title = parts[4] });
                    }
                }
                catch (Exception ex) { ClientLog.LogException(ex); }
                finally { Results = found; Searching = false; }
            }));
        }

        public static ConvertJob Start(string source, ConvertOptions options, string title = null)
        {
            // The job works on options.Copy(). Its title is the given one, else "Link" for links,
            // else the file name without its extension.
            var job = new ConvertJob { Source = source, Options = options.Copy(), Title = !string.IsNullOrWhiteSpace(title) ? title : (IsLink(source) ? "Link" : Path.GetFileNameWithoutExtension(source)) };
            if (!string.IsNullOrWhiteSpace(title)) job.Options.Title = title;
            lock (_jobs)
            {
                _jobs.Insert(0, job);
                // The list is newest first. When it grows past 30, the last entry is removed.
                if (_jobs.Count > 30) _jobs.RemoveAt(_jobs.Count - 1);
            }
            Task.Run(() => Run(job));
            return job;
        }

        private static async Task Run(ConvertJob job)
        {
            // A job canceled while waiting for the slot is marked Canceled as soon as it gets the
            // slot.
            await _slot.WaitAsync();
            string downloaded = null;
            try
            {
                if (job.CancelRequested) throw new OperationCanceledException();
                job.State = ConvertState.Working;
                string path = job.Source;
                // The downloaded file becomes the input, and it is remembered so the finally block
                // can delete it.
                if (IsLink(path)) { job.Stage = "Getting the audio"; path = downloaded = Download(job); }
                Song song;
                if (IsMidi(path))
                {
                    job.Stage = "Reading the MIDI";
                    ConvertOptions o = job.Options;
                    song = MidiImport.Read(File.ReadAllBytes(path), string.IsNullOrWhiteSpace(o.Title) ? job.Title : o.Title, o);
                }
                else song = FromAudio(job, path);
                // The option's author only fills in a blank song author.
                if (!string.IsNullOrWhiteSpace(job.Options.Author) && string.IsNullOrWhiteSpace(song.Author)) song.Author = job.Options.Author;
                job.Stage = "Saving";
                var saved = new ManualResetEventSlim();
                // SongLibrary.Add runs on the main thread while this worker waits up to 15 s. If
                // the wait times out or Add throws, Result stays null and the job fails.
                Main.QueueMainThreadAction(() =>
                {
                    try { job.Result = SongLibrary.Add(song); }
                    catch (Exception ex) { job.Error = ex.Message; }
                    saved.Set();
                });
                saved.Wait(15000);
                if (job.Result == null) throw new IOException(job.Error ?? "The song could not be saved.");
                job.Progress = 1;
                job.Stage = "Done";
                job.State = ConvertState.Done;
            }
            catch (OperationCanceledException)
            {
                job.State = ConvertState.Canceled; job.Stage = "Canceled";
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
                job.Error = ex.Message;
                job.State = ConvertState.Failed; job.Stage = "Failed";
            }
            finally
            {
                // The temporary download is deleted with errors ignored, and the slot is released
                // in every case so the next job can start.
                if (downloaded != null) { try { File.Delete(downloaded); } catch { } }
                _slot.Release();
                GC.Collect();
            }
        }

        /// <summary>
        /// Progress runs in bands: decoding 5–15%, runtime install 15–30%, note finding 30–85%,
        /// drums 88%, arranging 95%.
        /// </summary>
        private static Song FromAudio(ConvertJob job, string path)
        {
            ConvertOptions o = job.Options;
            job.Stage = "Reading the audio"; job.Progress = 0.05f;
            // The audio is decoded to mono at 22050 Hz, limited to the options' start and
            // duration.
            float[] audio = AudioDecode.Mono(path, 22050, o.StartSeconds, o.DurationSeconds, () => job.CancelRequested, p => job.Progress = 0.05f + p * 0.1f);
            // Fewer than 22050 samples means less than one second of audio.
            if (audio.Length < 22050) throw new InvalidDataException("The audio is too short.");
            if (!OnnxRuntime.Installed)
            {
                job.Stage = "Downloading the note finder (once, 4 MB)";
                OnnxRuntime.Install(p => job.Progress = 0.15f + p * 0.15f);
            }
            if (job.CancelRequested) throw new OperationCanceledException();
            job.Stage = "Finding the notes";
            var heard = BasicPitch.Transcribe(audio, BasicPitch.Settings.ForDetail(o.Detail), p => job.Progress = 0.3f + p * 0.55f, () => job.CancelRequested);
            // Drums too when the track can have them; very long audio is left out to stay light.
            List<(double seconds, int kind, float power)> hits = null;
            const int drumLimitSeconds = 360;
            // Drum mode 2 skips drums, and so does audio of 360 s or more, which is 7,938,000
            // samples. Mode 1 is passed to the drum finder as true.
            if (o.DrumMode != 2 && audio.Length < 22050 * drumLimitSeconds)
            {
                job.Stage = "Listening for drums"; job.Progress = 0.88f;
                hits = DrumFinder.Find(audio, 22050, o.DrumMode == 1, () => job.CancelRequested);
            }
            // The job fails only when there are neither notes nor drum hits.
            if (heard.Count == 0 && (hits == null || hits.Count == 0)) throw new InvalidDataException("No notes were found in this audio.");
            job.Stage = "Arranging"; job.Progress = 0.95f;
            // o is the job's own options object, so the default title is stored there too.
            if (string.IsNullOrWhiteSpace(o.Title)) o.Title = job.Title;
            return Arranger.FromHeard(heard, hits, o);
        }

        /// <summary>
        /// Blocks this background task until yt-dlp is ready, downloads the audio under a unique
        /// file stem, takes the title and uploader from the printed marker line, and returns the
        /// file it wrote.
        /// </summary>
        private static string Download(ConvertJob job)
        {
            // Wait here until yt-dlp is ready (this is a background task).
            var ready = new ManualResetEventSlim();
            YtDlp.EnsureYtDlp(() => ready.Set());
            // Polls every 250 ms. It stops if the job is canceled, or if no install is running and
            // the yt-dlp file is still missing.
            while (!ready.Wait(250))
            {
                if (job.CancelRequested) throw new OperationCanceledException();
                if (!MusicPlayer.Installing && !File.Exists(MusicPlayer.YtDlpPath)) throw new IOException("yt-dlp could not be installed.");
            }
            string folder = Path.Combine(ClientSettings.IxbeLiaFolder, "Songs", "Downloads");
            Directory.CreateDirectory(folder);
            // The stem is the current tick count in hex. '%' is doubled because yt-dlp reads the
            // output path as a template, and .%(ext)s lets yt-dlp pick the extension.
            string stem = DateTime.Now.Ticks.ToString("x"), output = Path.Combine(folder, stem).Replace("%", "%%") + ".%(ext)s";
            string url = job.Source.Trim();
            if (url.StartsWith("www.", StringComparison.OrdinalIgnoreCase) || url.StartsWith("youtu", StringComparison.OrdinalIgnoreCase)) url = "https://" + url;
            // The download may run for up to 30 minutes and stops early when the job is canceled.
            int code = YtDlp.RunYtDlp(new List<string> { "--no-playlist", "--no-mtime", "--no-simulate", "--print", "ISATITLE|%(title)s|%(uploader)s", "-f", MusicPlayer.AudioFormat, "-o", output, url }, 1800000, out string stdout, out string stderr, true, () => job.CancelRequested);
            if (job.CancelRequested) throw new OperationCanceledException();
            foreach (string line in stdout.Split('\n'))
            {
                string text = line.Trim();
                if (!text.StartsWith("ISATITLE|")) continue;
                string[] parts = text.Split(new[] { '|' }, 3);
                // The printed title and uploader fill only options that are still blank; "NA"
                // uploaders are ignored.
                if (parts.Length >= 2 && string.IsNullOrWhiteSpace(job.Options.Title)) { job.Title = parts[1]; job.Options.Title = parts[1]; }
                if (parts.Length >= 3 && parts[2] != "NA" && string.IsNullOrWhiteSpace(job.Options.Author)) job.Options.Author = parts[2];
            }
            // Partial .part files that share the stem are skipped.
            string result = Directory.GetFiles(folder, stem + ".*").FirstOrDefault(f => !f.EndsWith(".part", StringComparison.OrdinalIgnoreCase));
            // The error is the last ERROR line of stderr, or else a message with yt-dlp's exit
            // code.
            if (result == null) throw new IOException((stderr ?? "").Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.StartsWith("ERROR", StringComparison.OrdinalIgnoreCase)) ?? ("yt-dlp could not get that link (code " + code + ")."));
            return result;
        }
    }

    /// <summary>
    /// One search result; Url builds the watch link from Id.
    /// </summary>
    public sealed class SearchHit
    {
        public string Id, Title, Channel;
        public double Duration;
        public string Url => "https://www.youtube.com/watch?v=" + Id;
    }
}
