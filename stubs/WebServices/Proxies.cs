// Stand-in for the public proxy lists and the geo-IP service the proxy pool uses. /proxylists/<the
// list's own host and path> answers the proxies of proxies.txt (one scheme://host:port a line) that
// speak the protocol the path or query names (socks5, socks4 or http; a path naming none gets them all, with
// their schemes), one ip:port a line. /geoip/<address> answers, as ip-api does, the country and city
// of the longest prefix of geoip.txt (prefix|code|country|city a line) that the address starts with.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    public static class Proxies
    {
        public static Server.Reply Answer(Server server, HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            return path.StartsWith("/proxylists/") ? Lists(server, request.Url.PathAndQuery.ToLowerInvariant()) : Locate(server, Uri.UnescapeDataString(path.Substring("/geoip/".Length)));
        }

        static Server.Reply Lists(Server server, string path)
        {
            string file = Path.Combine(server.DataFolder, "proxies.txt");
            string[] lines = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Contains("://")).ToArray() : new string[0];
            string wanted = new[] { "socks5", "socks4", "http" }.FirstOrDefault(path.Contains);
            string answer = wanted == null
                ? string.Join("\n", lines)
                : string.Join("\n", lines.Where(l => l.StartsWith(wanted + "://")).Select(l => l.Substring(l.IndexOf("://") + 3)));
            return Server.Reply.Text(answer + "\n", "text/plain; charset=utf-8");
        }

        static Server.Reply Locate(Server server, string address)
        {
            string file = Path.Combine(server.DataFolder, "geoip.txt");
            string[] best = (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                .Select(l => l.Split('|')).Where(p => p.Length == 4 && address.StartsWith(p[0]))
                .OrderByDescending(p => p[0].Length).FirstOrDefault();
            var answer = best == null
                ? new JObject { ["status"] = "fail", ["message"] = "reserved range" }
                : new JObject { ["status"] = "success", ["countryCode"] = best[1].ToUpperInvariant(), ["country"] = best[2], ["city"] = best[3] };
            return Server.Reply.Text(answer.ToString());
        }
    }
}
