/*
 * Uploads byte arrays to archive.org through its S3-style endpoint and downloads them back. Each
 * transfer runs on a background task that reports through a Job object the caller polls. Upload
 * first checks the public download URL with Exists and calls Put only when the file is not there
 * yet. Fetch calls Get repeatedly until a caller-supplied check accepts the bytes or the caller
 * asks it to stop. Both base URLs come from settings, and every request first adds TLS 1.2 to the
 * process-wide ServicePointManager protocols.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using IxbeLia.Core;

namespace IxbeLia.Sharing
{
    /// <summary>
    /// Talks to archive.org's S3-style API. Auth is a LOW access/secret pair.
    /// </summary>
    public static class ArchiveStore
    {
        private const string Access = "YOUR_ACCESS_KEY";
        private const string Secret = "YOUR_SECRET_KEY";

        /// <summary>
        /// State shared between the worker task, which writes it, and the caller, which polls it;
        /// the flags are volatile so reads on another thread see those writes. Busy starts true and
        /// is cleared only in the worker's finally block.
        /// </summary>
        public sealed class Job
        {
            public volatile float Progress;
            public volatile bool Done, Busy = true, Failed, Waiting;
            public string Error;
            public string Link;
            public readonly DateTime Started = DateTime.Now;
        }

        /// <summary>
        /// Builds a public download address: item "abc" and file "x.bin" give DownloadUrl followed
        /// by "abc/x.bin".
        /// </summary>
        public static string Url(string item, string file) { return DownloadUrl + item + "/" + file; }

        /// <summary>Where shared files are fetched from, and where they are put.</summary>
        [Setting("ArchiveDownloadUrl")] public static string DownloadUrl = "https://archive.org/download/";
        [Setting("ArchiveUploadUrl")] public static string UploadUrl = "https://s3.us.archive.org/";

        /// <summary>
        /// Sends a HEAD request with a 15 second timeout. Only a 200 answer counts, and any
        /// exception, including the WebException raised for a 404, yields false.
        /// </summary>
        public static bool Exists(string url)
        {
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "HEAD";
                req.Timeout = 15000;
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse()) return res.StatusCode == HttpStatusCode.OK;
            }
            catch { return false; }
        }

        /// <summary>
        /// Streams the bytes to UploadUrl with a PUT signed with the LOW scheme, asking the server
        /// to create the item if needed and not to queue derivation. Failures surface as exceptions
        /// from GetRequestStream, the writes or GetResponse.
        /// </summary>
        public static void Put(string item, string file, byte[] bytes, string title, string subject, Action<float> progress)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(UploadUrl + item + "/" + file);
            req.Method = "PUT";
            req.Timeout = 120000;
            req.ReadWriteTimeout = 120000;
            // With buffering off and ContentLength set, each Write goes to the network, so
            // progress follows what was actually sent.
            req.AllowWriteStreamBuffering = false;
            req.ContentLength = bytes.Length;
            req.ContentType = "application/octet-stream";
            req.Headers["Authorization"] = "LOW " + Access + ":" + Secret;
            req.Headers["x-archive-auto-make-bucket"] = "1";
            req.Headers["x-archive-queue-derive"] = "0";
            req.Headers["x-archive-interactive-priority"] = "1";
            req.Headers["x-archive-size-hint"] = bytes.Length.ToString();
            req.Headers["x-archive-meta-mediatype"] = "data";
            req.Headers["x-archive-meta-collection"] = "opensource";
            // The title is percent-escaped and wrapped in uri(...) so characters a header can't
            // carry still reach the metadata.
            req.Headers["x-archive-meta-title"] = "uri(" + Uri.EscapeDataString(title) + ")";
            req.Headers["x-archive-meta-subject"] = subject;
            using (Stream s = req.GetRequestStream())
            {
                // Writes in 16 KB chunks; for 40000 bytes, progress reports 0.41, 0.82 and then
                // 1.0.
                for (int sent = 0; sent < bytes.Length;)
                {
                    int n = Math.Min(16384, bytes.Length - sent);
                    s.Write(bytes, sent, n);
                    sent += n;
                    if (progress != null) progress(sent / (float)bytes.Length);
                }
            }
            // Reading the response completes the upload and turns a server rejection into a
            // WebException.
            using (req.GetResponse()) { }
        }

        /// <summary>
        /// Reads the whole body into memory. When the server sends no length, ContentLength is -1
        /// and progress is not reported.
        /// </summary>
        public static byte[] Get(string url, Action<float> progress)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = 30000;
            req.ReadWriteTimeout = 60000;
            req.UserAgent = "IxbeLia";
            using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
            {
                long length = res.ContentLength;
                using (Stream s = res.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] b = new byte[16384];
                    int n;
                    while ((n = s.Read(b, 0, b.Length)) > 0)
                    {
                        ms.Write(b, 0, n);
                        if (length > 0 && progress != null) progress(ms.Length / (float)length);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts the upload in the background and returns at once. Progress is scaled to at most
        /// 0.95 during Put, so 1.0 appears only when the finally block ends the job, which also
        /// happens on failure.
        /// </summary>
        public static Job Upload(string item, string file, byte[] bytes, string title, string subject)
        {
            Job job = new Job();
            Task.Run(() =>
            {
                try
                {
                    // A file already present at the download URL is taken as shared, so Put is
                    // skipped.
                    if (!Exists(Url(item, file))) Put(item, file, bytes, title, subject, p => job.Progress = p * 0.95f);
                    job.Done = true;
                }
                catch (Exception e) { job.Error = e.Message; job.Failed = true; ClientLog.LogOnce(e); }
                finally { job.Progress = 1f; job.Busy = false; }
            });
            return job;
        }

        /// <summary>
        /// Retries the download up to 40 times until valid accepts the bytes or stop returns true.
        /// The wait before the second attempt is 5 s and grows by one second per attempt, capped at
        /// 15 s from the eleventh attempt on.
        /// </summary>
        public static Job Fetch(string url, Func<byte[], bool> valid, Func<bool> stop)
        {
            Job job = new Job();
            Task.Run(async () =>
            {
                try
                {
                    for (int attempt = 0; attempt < 40 && !stop(); attempt++)
                    {
                        if (attempt > 0)
                        {
                            // Waiting stays true through the delay and until the next Get reports
                            // its first progress.
                            job.Waiting = true;
                            await Task.Delay(Math.Min(15000, 4000 + attempt * 1000));
                            if (stop()) break;
                        }
                        try
                        {
                            byte[] bytes = Get(url, p => { job.Waiting = false; job.Progress = p; });
                            if (valid(bytes)) { job.Done = true; return; }
                        }
                        catch (WebException) { }
                        catch (Exception e) { ClientLog.LogException(e); }
                    }
                    // A stopped fetch ends with neither Done nor Failed set.
                    if (!stop()) job.Failed = true;
                }
                finally { job.Waiting = false; job.Busy = false; }
            });
            return job;
        }
    }
}
