// Stand-in for the sites the client's music and song jobs reach, on 127.0.0.1, answering from a
// folder of audio files (and whatever else lies in it):
//   files/<name>            the file, with byte ranges (as a download site or package feed serves it)
//   search?q=<words>        a video site's search: redirects to the file whose name holds most of the words
//   service/track/<name>    a music service's song page: names the song and its artist ("Artist - Title" file names)
//   service/playlist/<any>  a music service's playlist page: every audio file, as schema.org tracks
//   s/<name>                a short link: redirects to the song page
//   ytdlp/<build>           a release download of yt-dlp: hands on the yt-dlp program installed on this machine
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace MusicSites
{
    /// <summary>
    /// Serves a folder over HttpListener on 127.0.0.1. A background thread takes each request and
    /// queues it on the thread pool, where Handle picks a route from the unescaped path. Search,
    /// the song page and the playlist page all go through AudioFiles, which rereads the folder on
    /// every request and sorts it by ordinal name, so files added while the server runs show up at
    /// once. The song and playlist pages split each file name at its first " - " after the start
    /// into artist and title; a name without one gives only a title. Handle sets 500 when a route
    /// throws and closes the response in every case.
    /// </summary>
    public class Server : IDisposable
    {
        static readonly string[] AudioExtensions = { ".ogg", ".mp3", ".wav", ".m4a", ".flac", ".opus", ".webm" };

        public readonly string Folder;
        public readonly string Url;
        readonly HttpListener listener = new HttpListener();

        public Server(int port, string folder)
        {
            Folder = Path.GetFullPath(folder);
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: MusicSites.exe <port> <folder of audio files>");
                return;
            }
            var server = new Server(int.Parse(args[0]), args[1]);
            Console.WriteLine("Music sites stand-in on " + server.Url + " serving " + server.Folder);
            Thread.Sleep(Timeout.Infinite);
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                if (path.StartsWith("files/"))
                    SendFile(context, Path.Combine(Folder, path.Substring(6)));
                else if (path == "search")
                    Redirect(response, Search(context.Request.QueryString["q"] ?? ""));
                else if (path.StartsWith("service/track/"))
                    SongPage(response, path.Substring(14));
                else if (path.StartsWith("service/playlist/"))
                    PlaylistPage(response);
                else if (path.StartsWith("s/"))
                    Redirect(response, "service/track/" + Uri.EscapeDataString(path.Substring(2)));
                else if (path.StartsWith("ytdlp/"))
                    SendFile(context, Program("yt-dlp"));
                else
                    response.StatusCode = 404;
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Console.Error.WriteLine(e);
            }
            finally
            {
                try { response.Close(); } catch { }
            }
        }

        IEnumerable<string> AudioFiles() =>
            Directory.GetFiles(Folder).Where(f => AudioExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal);

        /// <summary>The file whose name holds the most of the words (the shorter name on a tie), as a files/ address; null when no word matches.</summary>
        string Search(string query)
        {
            string[] words = query.ToLowerInvariant().Split(new[] { ' ', '-', '_', '+' }, StringSplitOptions.RemoveEmptyEntries);
            string best = null;
            int bestScore = 0;
            foreach (string file in AudioFiles())
            {
                string name = Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
                int score = words.Count(w => name.Contains(w));
                if (score > bestScore || (score == bestScore && score > 0 && name.Length < Path.GetFileNameWithoutExtension(best).Length))
                {
                    best = file;
                    bestScore = score;
                }
            }
            return best == null ? null : "files/" + Uri.EscapeDataString(Path.GetFileName(best));
        }

        void SongPage(HttpListenerResponse response, string name)
        {
            string file = AudioFiles().FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                response.StatusCode = 404;
                return;
            }
            Split(name, out string artist, out string title);
            var html = new StringBuilder("<!DOCTYPE html><html><head><title>" + WebUtility.HtmlEncode(title) + " | Music service</title>");
            html.Append("<meta property=\"og:title\" content=\"" + WebUtility.HtmlEncode(title) + "\">");
            if (artist != null)
                html.Append("<meta name=\"music:musician_description\" content=\"" + WebUtility.HtmlEncode(artist) + "\">");
            html.Append("</head><body><h1>" + WebUtility.HtmlEncode(title) + "</h1></body></html>");
            Send(response, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html.ToString()));
        }

        void PlaylistPage(HttpListenerResponse response)
        {
            var tracks = new List<string>();
            foreach (string file in AudioFiles())
            {
                Split(Path.GetFileNameWithoutExtension(file), out string artist, out string title);
                tracks.Add("{\"@type\":\"MusicRecording\",\"name\":\"" + Json(title) + "\"" + (artist == null ? "" : ",\"byArtist\":{\"@type\":\"MusicGroup\",\"name\":\"" + Json(artist) + "\"}") + "}");
            }
            string data = "{\"@context\":\"https://schema.org\",\"@type\":\"MusicPlaylist\",\"name\":\"Everything\",\"track\":[" + string.Join(",", tracks) + "]}";
            string html = "<!DOCTYPE html><html><head><title>Everything | Music service</title><script type=\"application/ld+json\">" + data + "</script></head><body></body></html>";
            Send(response, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
        }

        static void Split(string name, out string artist, out string title)
        {
            int dash = name.IndexOf(" - ", StringComparison.Ordinal);
            artist = dash > 0 ? name.Substring(0, dash).Trim() : null;
            title = dash > 0 ? name.Substring(dash + 3).Trim() : name;
        }

        static string Json(string text) => text.Replace("\\", "\\\\").Replace("\"", "\\\"");

        /// <summary>A program on the PATH, as this machine's package manager installed it.</summary>
        static string Program(string name) =>
            (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Select(d => Path.Combine(d, name)).FirstOrDefault(File.Exists);

        void Redirect(HttpListenerResponse response, string relative)
        {
            if (relative == null)
            {
                response.StatusCode = 404;
                return;
            }
            response.StatusCode = 302;
            response.RedirectLocation = Url + relative;
        }

        static void SendFile(HttpListenerContext context, string file)
        {
            HttpListenerResponse response = context.Response;
            if (file == null || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            long length = new FileInfo(file).Length;
            long from = 0, to = length - 1;
            string range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes="))
            {
                string[] ends = range.Substring(6).Split('-');
                from = ends[0].Length > 0 ? long.Parse(ends[0]) : Math.Max(0, length - long.Parse(ends[1]));
                if (ends[0].Length > 0 && ends[1].Length > 0) to = Math.Min(to, long.Parse(ends[1]));
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + length);
            }
            response.AddHeader("Accept-Ranges", "bytes");
            response.ContentType = ContentType(file);
            response.ContentLength64 = Math.Max(0, to - from + 1);
            if (context.Request.HttpMethod == "HEAD")
                return;
            using (var stream = File.OpenRead(file))
            {
                stream.Position = from;
                var buffer = new byte[65536];
                long left = to - from + 1;
                while (left > 0)
                {
                    int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    if (read <= 0) break;
                    response.OutputStream.Write(buffer, 0, read);
                    left -= read;
                }
            }
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".ogg": case ".opus": return "audio/ogg";
                case ".mp3": return "audio/mpeg";
                case ".wav": return "audio/wav";
                case ".m4a": return "audio/mp4";
                case ".flac": return "audio/flac";
                case ".webm": return "audio/webm";
                default: return "application/octet-stream";
            }
        }

        static void Send(HttpListenerResponse response, string type, byte[] body)
        {
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }
    }
}
