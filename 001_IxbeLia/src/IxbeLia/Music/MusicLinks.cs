using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Music
{
    /// <summary>
    /// What the player pastes into .play: links are cleaned up, short links followed, and music
    /// services (which host no audio) read for the song names they show, so those can be
    /// searched for instead.
    /// </summary>
    public static class MusicLinks
    {
        /// <summary>Hosts (or host/path beginnings) whose links only hide the real address.</summary>
        [Setting("MusicShortLinkHosts")]
        public static string[] ShortLinkHosts =
        {
            "bit.ly", "t.co", "tinyurl.com", "goo.gl", "spoti.fi", "apple.co", "amzn.to",
            "deezer.page.link", "link.deezer.com", "on.soundcloud.com", "tidal.link"
        };

        /// <summary>Music services (hosts or host/path beginnings): their pages name the songs but hold no audio.</summary>
        [Setting("MusicLookupServices")]
        public static string[] LookupServices =
        {
            "open.spotify.com", "music.apple.com", "deezer.com", "tidal.com", "music.amazon.com",
            "song.link", "album.link", "odesli.co"
        };

        static readonly string[] TrackingParameters = { "si", "feature", "pp", "ab_channel", "fbclid", "gclid", "igshid" };

        /// <summary>
        /// Trims the text and the quotes or brackets around it; a link gets its scheme, the
        /// usual YouTube host for mobile, music and short YouTube links, and loses its tracking
        /// parameters. Other text comes back trimmed.
        /// </summary>
        public static string NormalizeQuery(string query)
        {
            string text = (query ?? "").Trim().Trim('"', '\'', '<', '>').Trim();
            if (!LooksLikeLink(text)) return text;
            if (!text.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !text.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                text = "https://" + text;
            if (!Uri.TryCreate(text, UriKind.Absolute, out Uri uri)) return text;

            string host = uri.Host.ToLowerInvariant();
            var parameters = ParseQuery(uri.Query).Where(p => !TrackingParameters.Contains(p.Key) && !p.Key.StartsWith("utm_")).ToList();
            if (host == "youtu.be" && uri.AbsolutePath.Length > 1)
            {
                // youtu.be/ID?t=5 is the watch page of ID.
                parameters.Insert(0, new KeyValuePair<string, string>("v", uri.AbsolutePath.Substring(1)));
                return Build("https://www.youtube.com/watch", parameters);
            }
            if (host == "m.youtube.com" || host == "music.youtube.com" || host == "youtube.com")
                return Build("https://www.youtube.com" + uri.AbsolutePath, parameters);
            return Build(uri.GetLeftPart(UriPartial.Path), parameters);
        }

        /// <summary>An http(s) address, or text that reads as one without its scheme ("www.", "youtu.be/").</summary>
        public static bool IsLink(string text)
        {
            string link = NormalizeQuery(text);
            return LooksLikeLink(link) && Uri.TryCreate(link, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsShortLink(string url) => Matches(url, ShortLinkHosts);

        public static bool IsLookupService(string url) => Matches(url, LookupServices);

        /// <summary>
        /// A link to many songs: a YouTube playlist page, a SoundCloud set, or a music service's
        /// playlist or album (an album link that points at one of its songs is that song).
        /// </summary>
        public static bool IsPlaylistLink(string url)
        {
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri)) return false;
            string path = uri.AbsolutePath.ToLowerInvariant();
            var query = ParseQuery(uri.Query);
            if (uri.Host.EndsWith("youtube.com", StringComparison.OrdinalIgnoreCase))
                return path == "/playlist" && query.Any(p => p.Key == "list");
            if (uri.Host.EndsWith("soundcloud.com", StringComparison.OrdinalIgnoreCase))
                return path.Contains("/sets/");
            if (IsLookupService(url))
                return (path.Contains("/playlist") || path.Contains("/album")) && !query.Any(p => p.Key == "i");
            return false;
        }

        /// <summary>Where a link leads after its redirects; the link itself when it can't be reached.</summary>
        public static string FollowRedirects(string url)
        {
            try
            {
                var request = Request(url);
                request.Method = "HEAD";
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.ResponseUri.AbsoluteUri;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse answer)
            {
                // A server that refuses HEAD still says where it ended up.
                using (answer) return answer.ResponseUri.AbsoluteUri;
            }
            catch (Exception ex)
            {
                ClientLog.LogOnce(ex);
                return url;
            }
        }

        /// <summary>
        /// The song a page shows, as search words: its artist (when the page names one) and its
        /// title, from the page's own description tags or else its title. Null when the page
        /// can't be read or names nothing.
        /// </summary>
        public static string SongNameFromPage(string url)
        {
            string page;
            try { page = Download(url); }
            catch (Exception ex) { ClientLog.LogOnce(ex); return null; }

            string title = Meta(page, "og:title") ?? Meta(page, "twitter:title") ?? TitleTag(page);
            if (string.IsNullOrWhiteSpace(title)) return null;
            string artist = Meta(page, "music:musician_description") ?? Meta(page, "twitter:audio:artist_name");
            string name = string.IsNullOrWhiteSpace(artist) || title.IndexOf(artist, StringComparison.OrdinalIgnoreCase) >= 0
                ? title : artist + " - " + title;
            return name.Trim();
        }

        /// <summary>
        /// The songs of a music service's playlist or album, read from the page's structured data
        /// (schema.org tracks), or else from the song links it lists. Each becomes a queue entry
        /// that is searched for (or read from its own page) when its turn comes.
        /// </summary>
        public static List<MusicPlayer.Track> ReadServiceCollection(string url)
        {
            string page = Download(url);
            var tracks = new List<MusicPlayer.Track>();
            foreach (Match script in Regex.Matches(page, "<script[^>]*application/ld\\+json[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                JToken data;
                try { data = JToken.Parse(WebUtility.HtmlDecode(script.Groups[1].Value)); }
                catch { continue; }
                foreach (var item in data.SelectTokens("$..track[*]").Concat(data.SelectTokens("$..itemListElement[*]")))
                {
                    JToken song = item["item"] ?? item;
                    string name = (string)song["name"];
                    if (string.IsNullOrWhiteSpace(name)) continue;
                    JToken by = song["byArtist"];
                    if (by is JArray many) by = many.FirstOrDefault();
                    string artist = by == null ? null : by.Type == JTokenType.String ? (string)by : (string)by["name"];
                    string words = string.IsNullOrWhiteSpace(artist) ? name : artist + " - " + name;
                    tracks.Add(new MusicPlayer.Track { Title = words, Source = words, Duration = Seconds((string)song["duration"]) });
                }
            }
            if (tracks.Count > 0) return tracks;

            // Pages without structured data still link their songs.
            foreach (Match link in Regex.Matches(page, "<meta[^>]+(?:name|property)=\"music:song\"[^>]+content=\"([^\"]+)\"", RegexOptions.IgnoreCase))
            {
                string song = WebUtility.HtmlDecode(link.Groups[1].Value);
                if (Uri.TryCreate(new Uri(url), song, out Uri absolute))
                    tracks.Add(new MusicPlayer.Track { Source = absolute.AbsoluteUri });
            }
            return tracks;
        }

        // --- helpers

        static bool LooksLikeLink(string text)
        {
            if (text.Length == 0 || text.Any(char.IsWhiteSpace)) return false;
            return text.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || text.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                || text.StartsWith("www.", StringComparison.OrdinalIgnoreCase) || text.StartsWith("youtu.be/", StringComparison.OrdinalIgnoreCase)
                || text.StartsWith("youtube.com/", StringComparison.OrdinalIgnoreCase) || text.StartsWith("m.youtube.com/", StringComparison.OrdinalIgnoreCase)
                || text.StartsWith("music.youtube.com/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>An entry matches the link's host (or a subdomain of it), or the start of host/path ("host:port/path" for a local server).</summary>
        static bool Matches(string url, IEnumerable<string> entries)
        {
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri)) return false;
            string host = uri.Host.ToLowerInvariant();
            string place = uri.Authority.ToLowerInvariant() + uri.AbsolutePath;
            foreach (string raw in entries ?? Enumerable.Empty<string>())
            {
                string entry = (raw ?? "").Trim().ToLowerInvariant();
                if (entry.Length == 0) continue;
                if (entry.Contains('/') || entry.Contains(':'))
                {
                    if (place.StartsWith(entry)) return true;
                }
                else if (host == entry || host.EndsWith("." + entry)) return true;
            }
            return false;
        }

        static List<KeyValuePair<string, string>> ParseQuery(string query)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (string part in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                list.Add(eq < 0 ? new KeyValuePair<string, string>(part, "") : new KeyValuePair<string, string>(part.Substring(0, eq), part.Substring(eq + 1)));
            }
            return list;
        }

        static string Build(string address, List<KeyValuePair<string, string>> query)
            => query.Count == 0 ? address : address + "?" + string.Join("&", query.Select(p => p.Value.Length == 0 ? p.Key : p.Key + "=" + p.Value));

        static HttpWebRequest Request(string url)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "Mozilla/5.0 IxbeLia";
            request.AllowAutoRedirect = true;
            request.Timeout = 15000;
            return request;
        }

        static string Download(string url)
        {
            using (var response = (HttpWebResponse)Request(url).GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        static string Meta(string page, string name)
        {
            foreach (Match tag in Regex.Matches(page, "<meta\\s[^>]*>", RegexOptions.IgnoreCase))
            {
                string text = tag.Value;
                var key = Regex.Match(text, "(?:property|name)\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (!key.Success || !key.Groups[1].Value.Equals(name, StringComparison.OrdinalIgnoreCase)) continue;
                var content = Regex.Match(text, "content\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (content.Success && content.Groups[1].Value.Trim().Length > 0)
                    return WebUtility.HtmlDecode(content.Groups[1].Value).Trim();
            }
            return null;
        }

        static string TitleTag(string page)
        {
            var title = Regex.Match(page, "<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!title.Success) return null;
            string text = WebUtility.HtmlDecode(title.Groups[1].Value).Trim();
            // "Song - Artist | Service" keeps the part before the service's name.
            int bar = text.LastIndexOf(" | ", StringComparison.Ordinal);
            return bar > 0 ? text.Substring(0, bar).Trim() : text;
        }

        /// <summary>An ISO 8601 length such as PT3M20S, in seconds; 0 when there is none.</summary>
        static double Seconds(string duration)
        {
            if (string.IsNullOrEmpty(duration)) return 0;
            try { return System.Xml.XmlConvert.ToTimeSpan(duration).TotalSeconds; }
            catch { return double.TryParse(duration, NumberStyles.Float, CultureInfo.InvariantCulture, out double s) ? s : 0; }
        }
    }
}
