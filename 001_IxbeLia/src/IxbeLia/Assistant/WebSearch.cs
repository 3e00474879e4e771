using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Assistant
{
    /// <summary>One search result: the page's address, title and the text the search showed for it.</summary>
    public sealed class SearchResult
    {
        public string Url;
        public string Title;
        public string Snippet;

        public string Domain => new AskNote { Url = Url }.Domain;
    }

    /// <summary>
    /// Web search for the assistant: Brave's search API when the player gave a key, else
    /// DuckDuckGo's HTML results; and the Terraria wiki's own search. The addresses are settings.
    /// </summary>
    public static class WebSearch
    {
        [Setting("AskSearchAddress")]
        public static string DuckDuckGoUrl = "https://html.duckduckgo.com/html/";

        [Setting("AskBraveAddress")]
        public static string BraveUrl = "https://api.search.brave.com/res/v1/web/search";

        [Setting("AskWikiAddress")]
        public static string WikiApiUrl = "https://terraria.wiki.gg/api.php";

        /// <summary>A Brave Search API key; empty searches through DuckDuckGo.</summary>
        public static string BraveApiKey = "";

        private static readonly Regex DuckResult = new Regex(
            @"<a[^>]*class=""[^""]*result__a[^""]*""[^>]*href=""(?<u>[^""]+)""[^>]*>(?<t>.*?)</a>(?<rest>.*?)(?=<a[^>]*class=""[^""]*result__a|$)",
            RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex DuckSnippet = new Regex(@"class=""[^""]*result__snippet[^""]*""[^>]*>(?<s>.*?)</(?:a|div|td)>", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Up to <paramref name="count"/> results for a query, in the region (e.g. "us-en") with
        /// safe search from -2 (off) to 1 (strict); <paramref name="site"/> keeps one site's pages.
        /// </summary>
        public static List<SearchResult> Search(string query, string region, int safe, int count, string site)
        {
            if (!string.IsNullOrEmpty(site))
                query += " site:" + site;
            try
            {
                return string.IsNullOrWhiteSpace(BraveApiKey) ? SearchDuckDuckGo(query, region, safe, count) : SearchBrave(query, safe, count);
            }
            catch (WebException e)
            {
                throw new AssistantException("the web search failed (" + e.Status + ")");
            }
        }

        private static List<SearchResult> SearchDuckDuckGo(string query, string region, int safe, int count)
        {
            string html = Get(DuckDuckGoUrl + "?q=" + Uri.EscapeDataString(query) + "&kl=" + Uri.EscapeDataString(region ?? "wt-wt") + "&kp=" + safe, null);
            var results = new List<SearchResult>();
            foreach (Match m in DuckResult.Matches(html))
            {
                string url = WebUtility.HtmlDecode(m.Groups["u"].Value);
                // Results link through the search's own redirect, which names the page in uddg.
                Match target = Regex.Match(url, @"[?&]uddg=([^&]+)");
                if (target.Success)
                    url = Uri.UnescapeDataString(target.Groups[1].Value);
                if (url.StartsWith("//"))
                    url = "https:" + url;
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase) || results.Any(r => r.Url == url))
                    continue;
                Match snippet = DuckSnippet.Match(m.Groups["rest"].Value);
                results.Add(new SearchResult { Url = url, Title = WebReader.PlainHtml(m.Groups["t"].Value), Snippet = snippet.Success ? WebReader.PlainHtml(snippet.Groups["s"].Value) : "" });
                if (results.Count >= count)
                    break;
            }
            return results;
        }

        private static List<SearchResult> SearchBrave(string query, int safe, int count)
        {
            string json = Get(BraveUrl + "?q=" + Uri.EscapeDataString(query) + "&count=" + Math.Min(20, count) + "&safesearch=" + (safe >= 1 ? "strict" : safe <= -2 ? "off" : "moderate"), BraveApiKey);
            return ((JArray)JObject.Parse(json)["web"]?["results"] ?? new JArray())
                .Select(r => new SearchResult { Url = (string)r["url"], Title = WebReader.PlainHtml((string)r["title"] ?? ""), Snippet = WebReader.PlainHtml((string)r["description"] ?? "") })
                .Where(r => r.Url != null).Take(count).ToList();
        }

        /// <summary>The Terraria wiki's best pages for a title or words, as results with the wiki's own snippets.</summary>
        public static List<SearchResult> SearchTerrariaWiki(string title, int count)
        {
            string json;
            try { json = Get(WikiApiUrl + "?action=query&list=search&format=json&srlimit=" + count + "&srsearch=" + Uri.EscapeDataString(title), null); }
            catch (WebException e) { throw new AssistantException("the wiki search failed (" + e.Status + ")"); }
            string wiki = WikiApiUrl.Substring(0, WikiApiUrl.LastIndexOf('/'));
            return ((JArray)JObject.Parse(json)["query"]?["search"] ?? new JArray()).Select(r => new SearchResult
            {
                Title = (string)r["title"],
                Url = wiki + "/wiki/" + Uri.EscapeDataString(((string)r["title"] ?? "").Replace(' ', '_')).Replace("%2F", "/"),
                Snippet = WebReader.PlainHtml((string)r["snippet"] ?? ""),
            }).Take(count).ToList();
        }

        private static string Get(string url, string braveKey)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "Mozilla/5.0 (IxbeLia)";
            request.Timeout = 15000;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (braveKey != null)
                request.Headers["X-Subscription-Token"] = braveKey;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }

    /// <summary>Reads web pages as plain text and picks the parts of them that bear on a question.</summary>
    public static class WebReader
    {
        private const int MaxBytes = 3 * 1024 * 1024;
        private static readonly Regex Hidden = new Regex(@"<(script|style|noscript|svg|nav|footer|header|form)\b.*?</\1\s*>|<!--.*?-->", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Block = new Regex(@"<(?:/?(?:p|div|li|tr|h[1-6]|section|article|table|ul|ol|dd|dt)\b[^>]*|br\s*/?)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Tag = new Regex(@"<[^>]+>", RegexOptions.Compiled);
        private static readonly Regex Title = new Regex(@"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>HTML text as plain text: tags gone, entities decoded, spaces folded.</summary>
        public static string PlainHtml(string html) => Regex.Replace(WebUtility.HtmlDecode(Tag.Replace(html ?? "", "")), @"\s+", " ").Trim();

        /// <summary>A page's text, one block a line; null when it is not text (a picture, a PDF...).</summary>
        public static string Read(string url, out string title)
        {
            title = null;
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "Mozilla/5.0 (IxbeLia)";
            request.Timeout = 15000;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            string html;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                string type = response.ContentType ?? "";
                if (type.Length > 0 && !type.StartsWith("text/", StringComparison.OrdinalIgnoreCase) && type.IndexOf("xml", StringComparison.OrdinalIgnoreCase) < 0)
                    return null;
                using (var stream = response.GetResponseStream())
                {
                    var buffer = new MemoryStream();
                    var chunk = new byte[16384];
                    int read;
                    while (buffer.Length < MaxBytes && (read = stream.Read(chunk, 0, chunk.Length)) > 0)
                        buffer.Write(chunk, 0, read);
                    html = Encoding.UTF8.GetString(buffer.ToArray());
                }
            }
            Match t = Title.Match(html);
            if (t.Success)
                title = PlainHtml(t.Groups[1].Value);
            string text = Tag.Replace(Block.Replace(Hidden.Replace(html, " "), "\n"), " ");
            var lines = WebUtility.HtmlDecode(text).Split('\n')
                .Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0);
            return string.Join("\n", lines);
        }

        /// <summary>
        /// The lines of a page that share the most words with the questions, kept in page order,
        /// within <paramref name="budget"/> characters.
        /// </summary>
        public static string Passages(string text, string[] questions, int budget)
        {
            if (text.Length <= budget)
                return text;
            var words = new HashSet<string>(questions.SelectMany(Words), StringComparer.OrdinalIgnoreCase);
            string[] lines = text.Split('\n');
            var ranked = lines.Select((line, i) => new { i, line, score = Words(line).Count(words.Contains) })
                .OrderByDescending(l => l.score).ThenBy(l => l.i);
            var chosen = new List<int>();
            int used = 0;
            foreach (var l in ranked)
            {
                if (used + l.line.Length + 1 > budget)
                    continue;
                chosen.Add(l.i);
                used += l.line.Length + 1;
            }
            return string.Join("\n", chosen.OrderBy(i => i).Select(i => lines[i]));
        }

        private static IEnumerable<string> Words(string text) =>
            Regex.Matches(text ?? "", @"\w{3,}").Cast<Match>().Select(m => m.Value.ToLowerInvariant());
    }
}
