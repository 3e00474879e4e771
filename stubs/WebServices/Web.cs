// Stand-in for web search (DuckDuckGo's HTML results), the Terraria wiki's search API and the web
// pages themselves: the pages are the .html files in the data folder's pages/, searched by the
// words they share with the query.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    /// <summary>
    /// Searches only the .html files of pages/, not DuckDuckGo or the wiki, ranking a page by how
    /// many distinct query words of three or more letters its title and text contain.
    /// </summary>
    public sealed class Web
    {
        readonly Server server;

        public Web(Server server) { this.server = server; }

        public sealed class Page
        {
            public string Name, Title, Text, Url;
        }

        string Folder => Path.Combine(server.DataFolder, "pages");

        public static IEnumerable<string> Words(string text) =>
            Regex.Matches((text ?? "").ToLowerInvariant(), @"\w{3,}").Cast<Match>().Select(m => m.Value);

        public static string Plain(string html) =>
            Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, @"<(script|style)\b.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]+>", " ")), @"[ \t]+", " ").Trim();

        public List<Page> Pages()
        {
            if (!Directory.Exists(Folder))
                return new List<Page>();
            return Directory.GetFiles(Folder, "*.html").OrderBy(f => f).Select(f =>
            {
                string html = File.ReadAllText(f);
                Match title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                string name = Path.GetFileNameWithoutExtension(f);
                return new Page { Name = name, Title = title.Success ? title.Groups[1].Value.Trim() : name, Text = Plain(html), Url = server.Url + "pages/" + name + ".html" };
            }).ToList();
        }

        /// <summary>The pages that share words with the query, the most first.</summary>
        public List<Page> Search(string query)
        {
            var words = new HashSet<string>(Words(query));
            return Pages().Select(p => new { p, score = Words(p.Title + " " + p.Text).Distinct().Count(words.Contains) })
                .Where(x => x.score > 0).OrderByDescending(x => x.score).Select(x => x.p).ToList();
        }

        public Server.Reply Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/pages/") || path.StartsWith("/wiki/wiki/"))
            {
                string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1)).Replace(".html", "").Replace('_', ' ');
                Page page = Pages().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || p.Title.Equals(name, StringComparison.OrdinalIgnoreCase));
                return page == null ? null : new Server.Reply { Body = File.ReadAllBytes(Path.Combine(Folder, page.Name + ".html")), Type = "text/html; charset=utf-8" };
            }
            if (path.StartsWith("/search/html"))
            {
                var html = new System.Text.StringBuilder("<html><body>");
                foreach (Page page in Search(request.QueryString["q"]).Take(10))
                    html.Append("<div class=\"result\"><a class=\"result__a\" href=\"//duckduckgo.com/l/?uddg=").Append(Uri.EscapeDataString(page.Url)).Append("\">")
                        .Append(WebUtility.HtmlEncode(page.Title)).Append("</a><a class=\"result__snippet\" href=\"#\">")
                        .Append(WebUtility.HtmlEncode(Snippet(page, request.QueryString["q"]))).Append("</a></div>");
                return Server.Reply.Text(html.Append("</body></html>").ToString(), "text/html; charset=utf-8");
            }
            if (path == "/wiki/api.php")
            {
                // No upper bound is put on srlimit, while MediaWiki caps it at 500.
                int limit = int.TryParse(request.QueryString["srlimit"], out int n) ? n : 10;
                // Snippets here are plain sentences, whereas MediaWiki's contain HTML with
                // searchmatch spans around the matched words.
                var found = Search(request.QueryString["srsearch"]).Take(limit)
                    .Select(p => new JObject { ["title"] = p.Title, ["snippet"] = Snippet(p, request.QueryString["srsearch"]) });
                return Server.Reply.Text(new JObject { ["query"] = new JObject { ["search"] = new JArray(found) } }.ToString());
            }
            return null;
        }

        /// <summary>The page's sentence that shares the most words with the query.</summary>
        public static string Snippet(Page page, string query)
        {
            var words = new HashSet<string>(Words(query));
            return Sentences(page.Text).OrderByDescending(s => Words(s).Distinct().Count(words.Contains)).FirstOrDefault() ?? "";
        }

        public static IEnumerable<string> Sentences(string text) =>
            Regex.Split(text ?? "", @"(?<=[.!?])\s+|\n").Select(s => s.Trim()).Where(s => s.Length > 0);
    }
}
