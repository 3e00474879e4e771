using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using IxbeLia.Core;
using Newtonsoft.Json.Linq;

namespace IxbeLia.ChatImages
{
    /// <summary>A GIF found by a search: its link, its name and a smaller version for previews.</summary>
    public sealed class GifItem
    {
        public string Url;
        public string Title;
        public string Preview;
    }

    /// <summary>Where GIFs come from: Klipy's search (and what is trending) and nekos.best's anime reactions. The addresses are settings.</summary>
    public static class GifSources
    {
        /// <summary>Klipy's API with the app's key in the path.</summary>
        [Setting("KlipyAddress")]
        public static string KlipyUrl = "https://api.klipy.com/api/v1/YOUR_KLIPY_KEY";

        [Setting("NekosAddress")]
        public static string NekosUrl = "https://nekos.best/api/v2";

        /// <summary>The anime reaction kinds nekos.best has, shown as the picker's tabs.</summary>
        public static readonly string[] AnimeKinds = { "hug", "pat", "kiss", "wave", "smile", "happy", "cry", "dance", "laugh", "poke", "slap", "wink" };

        /// <summary>GIFs for the words; empty words give what is trending.</summary>
        public static List<GifItem> Search(string query, int count)
        {
            string url = KlipyUrl + (string.IsNullOrWhiteSpace(query) ? "/gifs/trending?per_page=" + count : "/gifs/search?per_page=" + count + "&q=" + Uri.EscapeDataString(query.Trim()));
            JObject reply = JObject.Parse(Get(url));
            return ((JArray)reply["data"]?["data"] ?? new JArray()).Select(g => new GifItem
            {
                Title = (string)g["title"] ?? "",
                Url = (string)(g["file"]?["hd"]?["gif"]?["url"] ?? g["file"]?["md"]?["gif"]?["url"]),
                Preview = (string)(g["file"]?["sm"]?["gif"]?["url"] ?? g["file"]?["xs"]?["gif"]?["url"]),
            }).Where(g => g.Url != null).ToList();
        }

        /// <summary>Anime reaction GIFs of one kind.</summary>
        public static List<GifItem> Anime(string kind, int count)
        {
            JObject reply = JObject.Parse(Get(NekosUrl + "/" + Uri.EscapeDataString(kind) + "?amount=" + count));
            return ((JArray)reply["results"] ?? new JArray()).Select(r => new GifItem
            {
                Url = (string)r["url"],
                Title = (string)r["anime_name"] ?? kind,
                Preview = (string)r["url"],
            }).Where(g => g.Url != null).ToList();
        }

        /// <summary>One anime reaction GIF of the kind, at random; null when there is none.</summary>
        public static string RandomAnime(string kind) => Anime(kind, 1).FirstOrDefault()?.Url;

        private static string Get(string url)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "IxbeLia";
            request.Timeout = 15000;
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (WebException e)
            {
                throw new InvalidOperationException("the GIF search didn't answer (" + ((e.Response as HttpWebResponse)?.StatusCode.ToString() ?? e.Status.ToString()) + ")");
            }
        }
    }
}
