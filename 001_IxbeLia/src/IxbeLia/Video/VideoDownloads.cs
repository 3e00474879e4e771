/*
 * Saves videos to the videos folder and keeps a shared list of download jobs that the video window
 * reads. Each Start adds a Job, makes sure yt-dlp is present, and then works on a thread-pool
 * task: it looks the video up if needed and calls Run. Run hands web videos to SaveWeb. Otherwise
 * it fills one or two range caches completely, using 92% of the progress bar, and then remuxes
 * them into an MP4 for the last 8%. Every error or cancellation ends in Finish. The worker writes
 * the Job's volatile fields, and the UI reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Music;
using Newtonsoft.Json;

namespace IxbeLia.Video;

/// <summary>
/// Saving a video, from a query or from an entry (see <see cref="YtDlp"/> for
/// the yt-dlp half). A download is a one- or two-stream remux into one MP4 in
/// the videos folder.
///
/// The streams are cached whole first, with DownloadAll, and then handed to
/// the remuxer as cached inputs.
/// </summary>
public static class VideoDownloads
{
    /// <summary>
    /// Every access locks this list itself, and Jobs hands out a copy, so the UI can walk the list
    /// while workers add or remove jobs.
    /// </summary>
    private static readonly List<Job> _jobs = new();

    /// <summary>One download, for the video window's list. Read from the main
    /// thread each frame; the worker only sets the volatile fields.</summary>
    public sealed class Job
    {
        /// <summary>
        /// Null for a job started from a query until VideoSource.Resolve fills it in. Title starts
        /// as the query text.
        /// </summary>
        public string Id;

        public string Title;

        /// <summary>
        /// Starts as the requested height; Run overwrites it with the height of the format it
        /// actually picked.
        /// </summary>
        public int Height;

        /// <summary>
        /// Runs from 0 to 1: 0 to 0.92 covers the cache download and 0.92 to 1 the remux, while
        /// SaveWeb jumps straight to 0.95.
        /// </summary>
        public volatile float Progress;

        public volatile string Status = "Starting...";

        public volatile bool Done;

        /// <summary>
        /// Finish sets this for cancellations as well as errors, so Find ignores both kinds of job.
        /// </summary>
        public volatile bool Failed;

        /// <summary>
        /// Set only by Cancel; the worker polls it between steps and in the remux callback.
        /// </summary>
        public volatile bool Cancelled;

        /// <summary>The saved file, once done.</summary>
        public string Output;
    }

    /// <summary>A copy of the download list.</summary>
    public static List<Job> Jobs()
    {
        lock (_jobs) return new List<Job>(_jobs);
    }

    public static Job Find(string id)
    {
        // Returns the most recently added matching job; failed or cancelled ones are skipped so
        // the same video can be tried again.
        lock (_jobs) return _jobs.LastOrDefault(j => j.Id == id && !j.Failed && !j.Cancelled);
    }

    /// <summary>The files in the save folder, newest first.</summary>
    public static List<FileInfo> Saved()
    {
        try
        {
            var dir = new DirectoryInfo(VideoPlayer.VideosFolder);

            if (!dir.Exists) return new List<FileInfo>();

            // Leaves out unfinished .part.mp4 files; the extension is lowercased before it is
            // checked against FileExtensions.
            return dir.GetFiles()
                      .Where(f => VideoSource.FileExtensions.Contains(f.Extension.ToLowerInvariant())
                               && !f.Name.EndsWith(".part.mp4", StringComparison.OrdinalIgnoreCase))
                      .OrderByDescending(f => f.LastWriteTimeUtc)
                      .ToList();
        }
        catch
        {
            // Any I/O failure, such as an unreadable folder, gives an empty list instead of an
            // exception.
            return new List<FileInfo>();
        }
    }

    /// <summary>Looks a query up (yt-dlp if it is not there yet) and downloads
    /// it at the current quality.</summary>
    public static void Start(string query)
    {
        var job = AddJob(null, query, VideoPlayer.Quality);
        job.Status = "Looking it up...";

        // The lookup and download run on a thread-pool task inside the callback, so Start itself
        // does not wait for them.
        YtDlp.EnsureYtDlp(() => Task.Run(() =>
                                         {
                                             try
                                             {
                                                 VideoInfo info = VideoSource.Resolve(query);
                                                 job.Id = info.Id;
                                                 job.Title = info.Title;

                                                 Run(job, info);
                                             }
                                             catch (Exception ex)
                                             {
                                                 Finish(job, ex);
                                             }
                                         }));
    }

    /// <summary>Downloads an entry: one without picture formats, or whose
    /// link has run out of time, is looked up again through its page first.</summary>
    public static void Start(VideoInfo info, int height)
    {
        // Blocks a second download only while a live job for this Id is unfinished; a Done job
        // lets the video be saved again.
        if (Find(info.Id) is { Done: false })
        {
            VideoPlayer.Say("Already downloading: " + info.Title);
            return;
        }

        var job = AddJob(info.Id, info.Title, height);

        YtDlp.EnsureYtDlp(() => Task.Run(() =>
                                         {
                                             try
                                             {
                                                 VideoInfo entry = info;

                                                 // Local entries skip the lookup; Run then rejects
                                                 // them unless they are web videos.
                                                 if (!info.IsLocal && (info.Pictures.Count == 0 || info.Expired))
                                                 {
                                                     job.Status = "Looking it up...";
                                                     entry = VideoSource.Resolve(info.Source);
                                                 }

                                                 Run(job, entry);
                                             }
                                             catch (Exception ex)
                                             {
                                                 Finish(job, ex);
                                             }
                                         }));
    }

    public static void Cancel(Job job)
    {
        job.Cancelled = true;
    }

    /// <summary>Takes a download off the list.</summary>
    public static void Forget(Job job)
    {
        lock (_jobs) _jobs.Remove(job);
    }

    private static Job AddJob(string id, string title, int height)
    {
        var job = new Job { Id = id, Title = title, Height = height };

        lock (_jobs) _jobs.Add(job);

        VideoPlayer.Say("Downloading: " + title);

        return job;
    }

    private static void Run(Job job, VideoInfo info)
    {
        // Web is checked before IsLocal, so a web video with a local file is copied rather than
        // rejected.
        if (info.Web)
        {
            SaveWeb(job, info);
            return;
        }

        if (info.IsLocal)
            throw new InvalidOperationException("That video is already on this computer.");

        var format = info.PictureFor(job.Height);
        job.Height = format.Height;

        // Reuses caches the player already holds for this video and height when it has them;
        // otherwise it builds a picture cache, plus a sound cache when the picture format has no
        // sound and a separate sound stream exists.
        List<RangeCache> caches = VideoPlayer.ShareCaches(info, format.Height);

        if (caches == null)
        {
            caches = new() { NewCache(info, format) };

            if (!format.HasSound && info.Sound != null)
                caches.Add(NewCache(info, info.Sound));
        }

        try
        {
            // Also set on shared caches, so they fetch the whole stream and not just the ranges
            // played so far.
            foreach (RangeCache cache in caches)
                cache.DownloadAll = true;

            job.Status = "Downloading " + format.Height + "p...";

            // Polls every 150 ms, checking first for cancellation and then for any cache error,
            // before it updates progress.
            while (!caches.All(c => c.Complete))
            {
                if (job.Cancelled) throw new OperationCanceledException();

                RangeCache failed = caches.FirstOrDefault(c => c.Error != null);

                if (failed != null)
                    throw new IOException(failed.Error);

                long total = caches.Sum(c => Math.Max(0L, c.Length));

                // Weighted by length: caches of 100 and 20 bytes at progress 0.5 and 1.0 give
                // (50+20)/120 ≈ 0.58, shown as 0.54 after scaling by 0.92. Negative lengths count
                // as zero, and a zero total gives 0.
                float progress = total > 0
                    ? (float)caches.Sum(c => Math.Max(0L, (double)c.Length) * c.Progress) / total
                    : 0f;

                job.Progress = progress * 0.92f;

                Thread.Sleep(150);
            }

            job.Status = "Saving the file...";

            Directory.CreateDirectory(VideoPlayer.VideosFolder);

            string output = Path.Combine(VideoPlayer.VideosFolder, FileName(info.Title) + " [" + info.Id + "].mp4");

            // When the picture format carries its own sound, or there is no separate sound stream,
            // both inputs read the same cache.
            MediaInput picture = new() { Cache = caches[0], ContentType = "video/mp4" },

                       sound = format.HasSound || caches.Count < 2
                           ? new() { Cache = caches[0], ContentType = "video/mp4" }
                           : new() { Cache = caches[1], ContentType = "audio/mp4" };

            // Maps the remux's own progress p into the last 8%, and passes the Cancelled flag as
            // its stop check.
            VideoRemux.Write(picture, sound, output, TimeSpan.FromSeconds(info.Duration),
                             p => job.Progress = 0.92f + p * 0.08f,
                             () => job.Cancelled);

            job.Output = output;
            job.Progress = 1f;
            job.Status = "Saved";
            job.Done = true;

            VideoPlayer.Say("Saved: " + Path.GetFileName(output) + " (.video folder opens it; it is in Saved in the video window).");
        }
        catch (Exception ex)
        {
            Finish(job, ex);
        }
        finally
        {
            // Releases the caches on success, failure and cancel alike, including those borrowed
            // from the player.
            foreach (RangeCache cache in caches)
                cache.Release();
        }
    }

    private static void SaveWeb(Job job, VideoInfo info)
    {
        try
        {
            // A web video that is not on disk yet is fetched before it is
            // copied over.
            if (info.LocalPath == null || !File.Exists(info.LocalPath))
            {
                job.Status = "Downloading...";

                // Fetch receives the cancel check, and the flag is tested again afterwards in case
                // the fetch returned without throwing.
                VideoSource.Fetch(info, job.Height, null,
                                  () => job.Cancelled);
            }

            if (job.Cancelled) throw new OperationCanceledException();

            job.Status = "Saving the file...";
            job.Progress = 0.95f;

            Directory.CreateDirectory(VideoPlayer.VideosFolder);

            // The Id is also cleaned by FileName here, and the extension comes from the fetched
            // file instead of being fixed to .mp4.
            string output = Path.Combine(VideoPlayer.VideosFolder,
                                         FileName(info.Title) + " [" + FileName(info.Id)
                                       + "]" + Path.GetExtension(info.LocalPath));

            // Overwrites an earlier save with the same name.
            File.Copy(info.LocalPath, output, true);

            job.Output = output;
            job.Progress = 1f;
            job.Status = "Saved";
            job.Done = true;

            VideoPlayer.Say("Saved: " + Path.GetFileName(output) + " (.video folder opens it; it is in Saved in the video window).");
        }
        catch (Exception ex)
        {
            Finish(job, ex);
        }
    }

    private static RangeCache NewCache(VideoInfo info, VideoFormat format)
    {
        // The file name combines a hex hash of the Id, the format Id and the current tick count,
        // with .mp4 for picture streams and .m4a for sound-only ones.
        string part = "dl-" + info.Id.GetHashCode().ToString("X") + "-" + format.Id + "-"
                      + Environment.TickCount.ToString("X") + (format.HasPicture ? ".mp4" : ".m4a");

        return new(format.Url, format.Headers, Path.Combine(VideoPlayer.CacheFolder, part))
               {
                   HideEditLists = format.HasPicture,
                   DownloadAll = true
               };
    }

    private static void Finish(Job job, Exception ex)
    {
        // A job that already finished keeps its Saved status even if a later step throws.
        if (job.Done) return;

        job.Failed = true;

        // A job counts as cancelled either by the exception type or by the flag, so a different
        // error thrown after Cancel still reads "Cancelled" and is not logged.
        if (ex is OperationCanceledException || job.Cancelled)
        {
            job.Cancelled = true;
            job.Status = "Cancelled";
            return;
        }

        job.Status = "Failed: " + ex.Message;

        VideoPlayer.SayError("Could not download " + (job.Title ?? "the video") + ": " + ex.Message);
        ClientLog.LogException(ex);
    }

    /// <summary>A title shaped for a file name.</summary>
    private static string FileName(string title)
    {
        char[] invalid = Path.GetInvalidFileNameChars();

        // Each character the file system rejects becomes a space, and a null title becomes
        // "Video".
        string name = new string((title ?? "Video").Select(c => invalid.Contains(c) ? ' ' : c).ToArray()).Trim();

        // Caps the name at 80 characters and trims again so the cut leaves no trailing space.
        if (name.Length > 80) name = name.Substring(0, 80).Trim();

        // A title made only of invalid characters or spaces falls back to "Video".
        return name.Length > 0 ? name : "Video";
    }

    /// <summary>
    /// Deletes cache files more than two minutes old, in the background.
    /// </summary>
    internal static void CleanCache()
    {
        Task.Run(() =>
                 {
                     try
                     {
                         if (!Directory.Exists(VideoPlayer.CacheFolder)) return;

                         foreach (string file in Directory.GetFiles(VideoPlayer.CacheFolder))
                         {
                             try
                             {
                                 // Only files last written more than two minutes ago are deleted;
                                 // a file that cannot be deleted is skipped so the rest of the
                                 // sweep continues.
                                 if (File.GetLastWriteTimeUtc(file) < DateTime.UtcNow.AddMinutes(-2))
                                     File.Delete(file);
                             }
                             catch { }
                         }
                     }
                     catch { }
                 });
    }
}
