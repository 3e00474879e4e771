// Stand-in for the sites the client's consoles and video player reach, on 127.0.0.1, answering from a
// data folder (games/, videos/, cores/, system/; a game or video may have a <file>.json beside it with
// its title, author or channel, description, tags, system and collection):
//   buildbot/nightly/.../<core>_libretro.<ext>.zip   libretro's build server: the core from cores/ (or the
//                                                    given cores folder), zipped
//   buildbot/assets/system/<Name>.zip                a core's data files: system/<Name>, zipped
//   itch/games/free/<tag>?format=json&page=N         itch.io's free games of a tag (gba, nds, psp), 30 a page
//   itch/game/<n>, POST itch/game/<n>/file/<n>       a game's page with its upload, and the upload's address
//   hh/api/search?platform=GBA&page=N                Homebrew Hub's Game Boy Advance games, with their files
//   udb/data/full.json                               Universal-DB's list, DS games with their downloads
//   gamejolt/site-api/web/...                        Game Jolt's game search, builds and download addresses
//   archive/advancedsearch.php?q=, metadata/<id>,    archive.org's search (field:value, AND, OR, brackets,
//     download/<id>/<file>                           words), an item's files, and the files
//   video/search?q=, video/video/<id>,               a video site: search over the videos' titles, a video
//     video/vi/<id>/mqdefault.jpg                    described as yt-dlp describes one (see yt_dlp_plugins/),
//                                                    and a picture of it
//   files/games/<name>, files/videos/<name>          the files, with byte ranges
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace EmuSites
{
    public class Server : IDisposable
    {
        static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".webm", ".mkv", ".mov" };

        public readonly string Folder, Cores, Url;
        readonly HttpListener listener = new HttpListener();

        public Server(int port, string folder, string cores = null)
        {
            Folder = Path.GetFullPath(folder);
            Cores = cores;
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: EmuSites.exe <port> <data folder> [folder of libretro cores]");
                return;
            }
            var server = new Server(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : null);
            Console.WriteLine("Console and video sites stand-in on " + server.Url + " serving " + server.Folder);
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

        /// <summary>
        /// Files under archive/download are sent straight from the data folder, unlike archive.org,
        /// which answers that path with a redirect to one of its storage servers.
        /// </summary>
        void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Trim('/'));
                var query = context.Request.QueryString;
                string[] parts = path.Split('/');
                Game game;
                Match m;
                if (path.StartsWith("buildbot/nightly/"))
                    Zip(response, CoreFile(parts.Last().Replace(".zip", "")), null);
                else if ((m = Regex.Match(path, @"^buildbot/assets/system/(\w+)\.zip$")).Success)
                    Zip(response, Path.Combine(Folder, "system", m.Groups[1].Value), m.Groups[1].Value);
                else if (path.StartsWith("files/games/") || path.StartsWith("hh/static/database-gba/entries/"))
                    SendFile(context, Games().FirstOrDefault(g => g.Name == parts.Last())?.File);
                else if (path.StartsWith("files/videos/"))
                    SendFile(context, Videos().FirstOrDefault(v => v.Name == parts.Last())?.File);
                else if (path.StartsWith("itch/games/free/"))
                    Json(response, ItchList(parts.Last(), int.Parse(query["page"] ?? "1")));
                else if ((m = Regex.Match(path, @"^itch/game/(\d+)/file/\d+$")).Success && (game = Number(m.Groups[1].Value)) != null)
                    Json(response, new JObject { ["url"] = Url + "files/games/" + Uri.EscapeDataString(game.Name) });
                else if ((m = Regex.Match(path, @"^itch/game/(\d+)$")).Success && (game = Number(m.Groups[1].Value)) != null)
                    Send(response, "text/html; charset=utf-8", ItchPage(game));
                else if (path == "hh/api/search")
                    Json(response, HomebrewHub(int.Parse(query["page"] ?? "1")));
                else if (path == "udb/data/full.json")
                    Json(response, new JArray(Games().Where(g => g.System == "nds").Select(g => new JObject
                    {
                        ["title"] = g.Title, ["author"] = g.Author, ["description"] = g.Description, ["slug"] = g.Id,
                        ["systems"] = new JArray("DS"), ["categories"] = new JArray(g.Tags),
                        ["downloads"] = new JObject { [g.Name] = new JObject { ["url"] = Url + "files/games/" + Uri.EscapeDataString(g.Name), ["size"] = g.Size } },
                    })));
                else if (path == "gamejolt/site-api/web/search/games")
                    Json(response, new JObject { ["payload"] = new JObject { ["games"] = new JArray(Games().Where(g => Matches(g, query["q"] ?? "")).Select(g => new JObject
                    {
                        ["id"] = g.Number, ["title"] = g.Title, ["slug"] = g.Id, ["description"] = g.Description + " " + g.System,
                        ["tags"] = new JArray(g.Tags), ["developer"] = new JObject { ["display_name"] = g.Author },
                    })) } });
                else if ((m = Regex.Match(path, @"^gamejolt/site-api/web/discover/games/(\d+)$")).Success && (game = Number(m.Groups[1].Value)) != null)
                    Json(response, new JObject { ["payload"] = new JObject { ["builds"] = new JArray(new JObject
                    {
                        ["id"] = game.Number, ["primary_file"] = new JObject { ["filename"] = game.Name, ["filesize"] = game.Size },
                    }) } });
                else if ((m = Regex.Match(path, @"^gamejolt/site-api/web/discover/games/builds/get-download-url/(\d+)$")).Success && (game = Number(m.Groups[1].Value)) != null)
                    Json(response, new JObject { ["payload"] = new JObject { ["url"] = Url + "files/games/" + Uri.EscapeDataString(game.Name) } });
                else if (path == "archive/advancedsearch.php")
                    Json(response, ArchiveSearch(query["q"] ?? "", int.Parse(query["rows"] ?? "50")));
                else if (path.StartsWith("archive/metadata/") && (game = Games().FirstOrDefault(g => g.Id == parts.Last())) != null)
                    Json(response, new JObject { ["files"] = new JArray(new JObject { ["name"] = game.Name, ["size"] = game.Size }) });
                else if (path.StartsWith("archive/download/") && parts.Length == 4)
                    SendFile(context, Games().FirstOrDefault(g => g.Id == parts[2] && g.Name == parts[3])?.File);
                else if (path == "video/search")
                    Json(response, new JArray(Videos().Where(v => Words(query["q"]).All(w => v.Title.ToLowerInvariant().Contains(w)))
                        .Take(int.Parse(query["n"] ?? "15")).Select(v => new JObject { ["id"] = v.Id, ["title"] = v.Title, ["channel"] = v.Channel, ["duration"] = v.Duration })));
                else if (path.StartsWith("video/video/") && Videos().FirstOrDefault(v => v.Id == parts.Last()) is Video video)
                    Json(response, VideoInfo(video));
                else if ((m = Regex.Match(path, @"^video/vi/([\w-]+)/mqdefault\.jpg$")).Success && Videos().FirstOrDefault(v => v.Id == m.Groups[1].Value) is Video shown)
                    Send(response, "image/jpeg", Thumbnail(shown));
                else
                    response.StatusCode = 404;
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + " -> " + response.StatusCode);
            }
            catch (Exception e)
            {
                try { response.StatusCode = 500; } catch { }
                Console.Error.WriteLine(context.Request.RawUrl + " -> " + e);
            }
            finally
            {
                try { response.Close(); } catch { }
            }
        }

        // ---------------------------------------------------------------- the games

        sealed class Game
        {
            public string File, Name, Id, Title, Author, Description, System;
            public string[] Tags, Collections;
            public long Size;
            public int Number;
            public bool Adult;
        }

        List<Game> Games()
        {
            string dir = Path.Combine(Folder, "games");
            if (!Directory.Exists(dir)) return new List<Game>();
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".json")).OrderBy(f => f, StringComparer.Ordinal).Select((file, i) =>
            {
                JObject about = Sidecar(file);
                string ext = Path.GetExtension(file).ToLowerInvariant();
                string system = (string)about["system"] ?? (ext == ".nds" || ext == ".srl" ? "nds" : ext == ".gba" || ext == ".zip" ? "gba" : "psp");
                string[] tags = about["tags"]?.Select(t => (string)t).ToArray() ?? new string[0];
                return new Game
                {
                    File = file, Name = Path.GetFileName(file), Number = 1000 + i, Size = new FileInfo(file).Length, System = system,
                    Id = Regex.Replace(Path.GetFileNameWithoutExtension(file).ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-'),
                    Title = (string)about["title"] ?? Path.GetFileNameWithoutExtension(file),
                    Author = (string)about["author"] ?? "Someone", Description = (string)about["description"] ?? "",
                    Tags = tags, Adult = (bool?)about["adult"] ?? false,
                    Collections = about["collection"]?.Select(c => (string)c).ToArray() ?? new[] { system == "psp" ? "psp-homebrew-library" : "homebrew" },
                };
            }).ToList();
        }

        static JObject Sidecar(string file) =>
            File.Exists(file + ".json") ? JObject.Parse(File.ReadAllText(file + ".json")) : new JObject();

        Game Number(string n) => Games().FirstOrDefault(g => g.Number.ToString() == n);

        static string[] Words(string text) =>
            (text ?? "").ToLowerInvariant().Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);

        static string Text(Game g) => (g.Title + " " + g.Author + " " + g.Description + " " + g.System + " " + string.Join(" ", g.Tags)).ToLowerInvariant();

        static bool Matches(Game g, string query) => Words(query).All(w => Text(g).Contains(w));

        static readonly Dictionary<string, string> ItchTags = new Dictionary<string, string>
        {
            ["tag-game-boy-advance"] = "gba", ["tag-gba"] = "gba", ["tag-nintendo-ds"] = "nds", ["tag-nds"] = "nds",
            ["tag-psp"] = "psp", ["tag-playstation-portable"] = "psp",
        };

        JObject ItchList(string tag, int page)
        {
            ItchTags.TryGetValue(tag, out string system);
            var games = Games().Where(g => g.System == system).Skip((page - 1) * 30).Take(30).ToList();
            var html = new StringBuilder();
            foreach (Game g in games)
            {
                string link = Url + "itch/game/" + g.Number;
                html.Append("<div data-game_id=\"" + g.Number + "\" class=\"game_cell" + (g.Adult ? " adult" : "") + "\">")
                    .Append("<div class=\"game_thumb\"><a href=\"" + link + "\" class=\"thumb_link game_link\"></a></div>")
                    .Append("<div class=\"game_cell_data\"><div class=\"game_title\"><a class=\"title game_link\" href=\"" + link + "\">" + WebUtility.HtmlEncode(g.Title) + "</a></div>")
                    .Append("<div class=\"game_text\" title=\"" + WebUtility.HtmlEncode(g.Description) + "\">" + WebUtility.HtmlEncode(g.Description) + "</div>")
                    .Append("<div class=\"game_author\"><a href=\"" + Url + "itch\">" + WebUtility.HtmlEncode(g.Author) + "</a></div>")
                    .Append("<div class=\"game_genre\">" + WebUtility.HtmlEncode(string.Join(", ", g.Tags)) + "</div></div></div>");
            }
            return new JObject { ["page"] = page, ["num_items"] = games.Count, ["content"] = html.ToString() };
        }

        static byte[] ItchPage(Game g) => Encoding.UTF8.GetBytes(
            "<!DOCTYPE html><html><head><title>" + WebUtility.HtmlEncode(g.Title) + " by " + WebUtility.HtmlEncode(g.Author) + "</title></head><body>"
            + "<div class=\"upload_list_widget\"><div class=\"upload\"><div class=\"info_column\"><div class=\"upload_name\">"
            + "<strong class=\"name\" title=\"" + WebUtility.HtmlEncode(g.Name) + "\">" + WebUtility.HtmlEncode(g.Name) + "</strong>"
            + "<span class=\"file_size\"><span>" + Math.Max(1, g.Size / 1024) + " kB</span></span></div></div>"
            + "<a data-upload_id=\"" + g.Number + "\" class=\"button download_btn\" href=\"#\">Download</a></div></div></body></html>");

        JObject HomebrewHub(int page)
        {
            var all = Games().Where(g => g.System == "gba").ToList();
            return new JObject
            {
                ["page_total"] = Math.Max(1, (all.Count + 9) / 10),
                ["entries"] = new JArray(all.Skip((page - 1) * 10).Take(10).Select(g => new JObject
                {
                    ["slug"] = g.Id, ["title"] = g.Title, ["developer"] = g.Author, ["typetag"] = "game", ["description"] = g.Description,
                    ["tags"] = new JArray(g.Tags), ["screenshots"] = new JArray(), ["files"] = new JArray(new JObject { ["filename"] = g.Name, ["default"] = true }),
                })),
            };
        }

        // ---------------------------------------------------------------- archive.org's search

        JObject ArchiveSearch(string q, int rows)
        {
            // Only brackets, AND and OR work as operators here, unlike archive.org's Lucene
            // search, where NOT, a leading minus, wildcards and ranges are also operators; in this
            // stub such tokens are matched as plain words against the game's text.
            var tokens = Regex.Matches(q, @"\(|\)|[\w.-]+:""[^""]*""|""[^""]*""|[^\s()]+").Cast<Match>().Select(t => t.Value).ToList();
            var docs = new JArray();
            foreach (Game g in Games())
            {
                int at = 0;
                if (Or(tokens, ref at, g) && docs.Count < rows)
                    docs.Add(new JObject
                    {
                        ["identifier"] = g.Id, ["title"] = g.Title, ["creator"] = g.Author, ["description"] = g.Description,
                        ["subject"] = new JArray(g.Tags.Concat(new[] { g.System, "game" })),
                    });
            }
            // numFound counts only the docs kept, so it is never more than rows, unlike
            // archive.org, which gives the count of all matches. This stub also ignores the page
            // and fl[] parameters and always returns the same fixed fields.
            return new JObject { ["response"] = new JObject { ["numFound"] = docs.Count, ["docs"] = docs } };
        }

        // or := and (OR and)*; and := term (AND? term)*; term := ( or ) | field:value | word
        static bool Or(List<string> t, ref int at, Game g)
        {
            bool value = And(t, ref at, g);
            while (at < t.Count && t[at] == "OR") { at++; value |= And(t, ref at, g); }
            return value;
        }

        static bool And(List<string> t, ref int at, Game g)
        {
            bool value = Term(t, ref at, g);
            while (at < t.Count && t[at] != "OR" && t[at] != ")")
            {
                if (t[at] == "AND") at++;
                value &= Term(t, ref at, g);
            }
            return value;
        }

        static bool Term(List<string> t, ref int at, Game g)
        {
            if (at >= t.Count) return true;
            string token = t[at++];
            if (token == "(")
            {
                bool inner = Or(t, ref at, g);
                if (at < t.Count && t[at] == ")") at++;
                return inner;
            }
            int colon = token.IndexOf(':');
            string value = (colon > 0 ? token.Substring(colon + 1) : token).Trim('"').ToLowerInvariant();
            switch (colon > 0 ? token.Substring(0, colon) : "")
            {
                case "collection": return g.Collections.Any(c => c.ToLowerInvariant() == value);
                case "subject": return g.Tags.Concat(new[] { g.System, "game" }).Any(s => s.ToLowerInvariant() == value);
                case "mediatype": return value == "software";
                case "identifier": return g.Id == value;
                case "title": return g.Title.ToLowerInvariant().Contains(value);
                default: return Text(g).Contains(value);
            }
        }

        // ---------------------------------------------------------------- the videos

        sealed class Video
        {
            public string File, Name, Id, Title, Channel, VideoCodec, AudioCodec;
            public double Duration, Fps;
            public int Width, Height;
            public long Size;
        }

        readonly Dictionary<string, Video> probed = new Dictionary<string, Video>();

        List<Video> Videos()
        {
            string dir = Path.Combine(Folder, "videos");
            if (!Directory.Exists(dir)) return new List<Video>();
            var videos = new List<Video>();
            foreach (string file in Directory.GetFiles(dir).Where(f => VideoExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal))
                lock (probed)
                {
                    if (!probed.TryGetValue(file, out Video v)) probed[file] = v = Probe(file);
                    videos.Add(v);
                }
            return videos;
        }

        /// <summary>A video's id is eleven letters made from its name, as the video site's ids are.</summary>
        static Video Probe(string file)
        {
            JObject about = Sidecar(file);
            string name = Path.GetFileName(file);
            byte[] hash;
            using (var sha = SHA1.Create()) hash = sha.ComputeHash(Encoding.UTF8.GetBytes(name));
            var v = new Video
            {
                File = file, Name = name, Size = new FileInfo(file).Length,
                Id = Convert.ToBase64String(hash).Replace('+', '-').Replace('/', '_').Substring(0, 11),
                Title = (string)about["title"] ?? Path.GetFileNameWithoutExtension(file),
                Channel = (string)about["channel"] ?? "Local videos",
                VideoCodec = "none", AudioCodec = "none",
            };
            // What the file holds, as ffprobe (Debian's ffmpeg) reads it.
            var start = new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_type,codec_name,width,height,avg_frame_rate:format=duration -of json \"" + file + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (Process p = Process.Start(start))
            {
                JObject probe = JObject.Parse(p.StandardOutput.ReadToEnd());
                p.WaitForExit();
                v.Duration = double.TryParse((string)probe["format"]?["duration"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : 0;
                foreach (JObject s in probe["streams"] ?? new JArray())
                {
                    string codec = (string)s["codec_name"];
                    if ((string)s["codec_type"] == "video")
                    {
                        // Every H.264 stream gets one fixed avc1 string and every AAC stream one
                        // fixed mp4a string, whatever profile or level the file really uses.
                        // yt-dlp instead reports the codec string of each YouTube format.
                        v.VideoCodec = codec == "h264" ? "avc1.42c01e" : codec;
                        v.Width = (int?)s["width"] ?? 0;
                        v.Height = (int?)s["height"] ?? 0;
                        string[] rate = ((string)s["avg_frame_rate"] ?? "0/1").Split('/');
                        v.Fps = rate.Length == 2 && double.Parse(rate[1]) > 0 ? Math.Round(double.Parse(rate[0]) / double.Parse(rate[1])) : 0;
                    }
                    else if ((string)s["codec_type"] == "audio") v.AudioCodec = codec == "aac" ? "mp4a.40.2" : codec;
                }
            }
            return v;
        }

        /// <summary>
        /// Only one format is listed. It uses YouTube's format id 18, which on YouTube is a 360p
        /// MP4, but here it stands for the file whatever its container, size and codecs.
        /// webpage_url points at YouTube rather than at this server.
        /// </summary>
        JObject VideoInfo(Video v) => new JObject
        {
            ["id"] = v.Id, ["title"] = v.Title, ["channel"] = v.Channel, ["uploader"] = v.Channel, ["duration"] = v.Duration,
            ["webpage_url"] = "https://www.youtube.com/watch?v=" + v.Id, ["is_live"] = false, ["thumbnail"] = Url + "video/vi/" + v.Id + "/mqdefault.jpg",
            ["formats"] = new JArray(new JObject
            {
                ["format_id"] = "18", ["url"] = Url + "files/videos/" + Uri.EscapeDataString(v.Name), ["ext"] = Path.GetExtension(v.Name).TrimStart('.'),
                ["vcodec"] = v.VideoCodec, ["acodec"] = v.AudioCodec, ["width"] = v.Width, ["height"] = v.Height, ["fps"] = v.Fps,
                ["filesize"] = v.Size, ["tbr"] = v.Duration > 0 ? Math.Round(v.Size * 8 / 1000.0 / v.Duration) : 0, ["format_note"] = v.Height + "p",
            }),
        };

        /// <summary>A frame from the clip's middle, as a JPEG (by ffmpeg).</summary>
        static byte[] Thumbnail(Video v)
        {
            // The JPEG is one frame at the video's own size, because the ffmpeg command does no
            // scaling, unlike YouTube, whose mqdefault.jpg is 320 by 180.
            var start = new ProcessStartInfo("ffmpeg", "-v error -ss " + (v.Duration / 2).ToString(System.Globalization.CultureInfo.InvariantCulture)
                + " -i \"" + v.File + "\" -frames:v 1 -f image2 -c:v mjpeg pipe:1") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (Process p = Process.Start(start))
            using (var jpeg = new MemoryStream())
            {
                p.StandardOutput.BaseStream.CopyTo(jpeg);
                p.WaitForExit();
                return jpeg.ToArray();
            }
        }

        // ---------------------------------------------------------------- answers

        /// <summary>A core file, from cores/ or the cores folder given at the start.</summary>
        string CoreFile(string name) =>
            new[] { Path.Combine(Folder, "cores"), Cores }.Where(d => d != null).Select(d => Path.Combine(d, name)).FirstOrDefault(File.Exists);

        /// <summary>A file, or a folder under the given name, zipped.</summary>
        static void Zip(HttpListenerResponse response, string what, string folderName)
        {
            if (what == null || (!File.Exists(what) && !Directory.Exists(what))) { response.StatusCode = 404; return; }
            var memory = new MemoryStream();
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                if (File.Exists(what)) zip.CreateEntryFromFile(what, Path.GetFileName(what));
                else
                    foreach (string file in Directory.GetFiles(what, "*", SearchOption.AllDirectories))
                        zip.CreateEntryFromFile(file, folderName + "/" + file.Substring(what.Length + 1).Replace('\\', '/'));
            }
            Send(response, "application/zip", memory.ToArray());
        }

        static void Json(HttpListenerResponse response, JToken json) =>
            Send(response, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json.ToString()));

        static void Send(HttpListenerResponse response, string type, byte[] body)
        {
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        static void SendFile(HttpListenerContext context, string file)
        {
            HttpListenerResponse response = context.Response;
            if (file == null || !File.Exists(file)) { response.StatusCode = 404; return; }
            long length = new FileInfo(file).Length, from = 0, to = length - 1;
            Match range = Regex.Match(context.Request.Headers["Range"] ?? "", @"^bytes=(\d*)-(\d*)");
            if (range.Success && range.Groups[1].Length + range.Groups[2].Length > 0)
            {
                from = range.Groups[1].Length > 0 ? long.Parse(range.Groups[1].Value) : Math.Max(0, length - long.Parse(range.Groups[2].Value));
                if (range.Groups[1].Length > 0 && range.Groups[2].Length > 0) to = Math.Min(to, long.Parse(range.Groups[2].Value));
                if (from > to) { response.StatusCode = 416; response.AddHeader("Content-Range", "bytes */" + length); return; }
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + length);
            }
            response.AddHeader("Accept-Ranges", "bytes");
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(file) + "\"");
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = to - from + 1;
            if (context.Request.HttpMethod == "HEAD") return;
            using (FileStream stream = File.OpenRead(file))
            {
                stream.Position = from;
                var buffer = new byte[65536];
                for (long left = to - from + 1; left > 0;)
                {
                    int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    if (read <= 0) break;
                    response.OutputStream.Write(buffer, 0, read);
                    left -= read;
                }
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }
    }
}
