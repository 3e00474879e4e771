// Stand-in for the GIF search services: Klipy's search and trending, and nekos.best's anime
// reactions, over the .gif files of the data folder's gifs/ (a file's name is its words, e.g.
// "hug-cat.gif"); the files are served under /klipy/files/.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    /// <summary>
    /// Answers GIF searches and reaction requests only from the .gif files in gifs/, matching query
    /// words against file names instead of searching a live catalog, and serves those files back by
    /// name.
    /// </summary>
    public static class Gifs
    {
        public static Server.Reply Answer(Server server, HttpListenerRequest request)
        {
            string folder = Path.Combine(server.DataFolder, "gifs");
            string path = request.Url.AbsolutePath;
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.gif").OrderBy(f => f).ToList() : new System.Collections.Generic.List<string>();
            string Link(string file) => server.Url + "klipy/files/" + Uri.EscapeDataString(Path.GetFileName(file));
            if (path.StartsWith("/klipy/files/"))
            {
                string file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path)));
                return File.Exists(file) ? new Server.Reply { Body = File.ReadAllBytes(file), Type = "image/gif" } : null;
            }
            if (path.StartsWith("/nekos/"))
            {
                string kind = path.Substring("/nekos/".Length).Trim('/');
                int amount = int.TryParse(request.QueryString["amount"], out int n) ? n : 1;
                var matching = files.Where(f => Path.GetFileNameWithoutExtension(f).Split('-').Contains(kind)).ToList();
                var random = new Random();
                var picked = Enumerable.Range(0, Math.Min(amount, matching.Count)).Select(_ => matching[random.Next(matching.Count)]);
                return Server.Reply.Text(new JObject { ["results"] = new JArray(picked.Select(f => new JObject { ["url"] = Link(f), ["anime_name"] = Path.GetFileNameWithoutExtension(f) })) }.ToString());
            }
            int count = int.TryParse(request.QueryString["per_page"], out int c) ? c : 24;
            var words = Web.Words(request.QueryString["q"] ?? "").ToList();
            // Trending gives every file in name order, not a list ranked by popularity as the live
            // service's is.
            var found = path.EndsWith("/trending") ? files : files.Where(f => Web.Words(Path.GetFileNameWithoutExtension(f).Replace('-', ' ')).Any(words.Contains)).ToList();
            JObject Gif(string f) => new JObject
            {
                ["title"] = Path.GetFileNameWithoutExtension(f).Replace('-', ' '),
                ["file"] = new JObject { ["hd"] = new JObject { ["gif"] = new JObject { ["url"] = Link(f) } }, ["sm"] = new JObject { ["gif"] = new JObject { ["url"] = Link(f) } } },
            };
            return Server.Reply.Text(new JObject { ["result"] = true, ["data"] = new JObject { ["data"] = new JArray(found.Take(count).Select(Gif)) } }.ToString());
        }
    }
}
