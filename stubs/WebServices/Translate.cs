// Stand-in for the translation services (MyMemory's /get and Google's free endpoint): text is
// translated word by word with the word pairs of the data folder's glossary.txt (lines
// "<from> <to> <word> <translation>"); words it has no pair for stay as they are. "auto" and
// "Autodetect" take the language whose words the text has most of.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    public static class Translate
    {
        public static Server.Reply Answer(Server server, HttpListenerRequest request)
        {
            string text = request.QueryString["q"] ?? "";
            string from, to;
            if (request.Url.AbsolutePath.StartsWith("/translate/mymemory"))
            {
                string[] pair = (request.QueryString["langpair"] ?? "").Split('|');
                if (pair.Length != 2)
                    return Server.Reply.Text(new JObject { ["responseStatus"] = 403, ["responseDetails"] = "INVALID LANGUAGE PAIR" }.ToString());
                from = pair[0];
                to = pair[1];
                if (from == to)
                    return Server.Reply.Text(new JObject { ["responseStatus"] = 403, ["responseDetails"] = "PLEASE SELECT TWO DISTINCT LANGUAGES" }.ToString());
                string result = Words(server, text, from, to);
                return Server.Reply.Text(new JObject { ["responseStatus"] = 200, ["responseData"] = new JObject { ["translatedText"] = result }, ["responseDetails"] = "" }.ToString());
            }
            from = request.QueryString["sl"] ?? "auto";
            to = request.QueryString["tl"] ?? "en";
            // Google's reply: a list of [translated, original] per line, then the language it read.
            var sentences = new JArray(text.Split('\n').Select((line, i) =>
                new JArray(Words(server, line, from, to) + (i < text.Split('\n').Length - 1 ? "\n" : ""), line)));
            return Server.Reply.Text(new JArray(sentences, null, Detect(server, text, from, to)).ToString(Newtonsoft.Json.Formatting.None));
        }

        static List<string[]> Glossary(Server server)
        {
            string file = Path.Combine(server.DataFolder, "glossary.txt");
            return File.Exists(file)
                ? File.ReadAllLines(file).Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length == 4).ToList()
                : new List<string[]>();
        }

        static string Detect(Server server, string text, string from, string to)
        {
            if (from != "auto" && from != "Autodetect")
                return from;
            // Each pair gives a word to either of its languages; the language other than the target
            // that has most of the text's words is the one it is written in.
            var words = Web.Words(text).ToList();
            return Glossary(server).SelectMany(p => new[] { new[] { p[0], p[2] }, new[] { p[1], p[3] } })
                .Where(w => w[0] != to && words.Contains(w[1].ToLowerInvariant()))
                .GroupBy(w => w[0]).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault() ?? to;
        }

        static string Words(Server server, string text, string from, string to)
        {
            string source = Detect(server, text, from, to);
            var pairs = new Dictionary<string, string>();
            foreach (string[] p in Glossary(server))
            {
                if (p[0] == source && p[1] == to) pairs[p[2].ToLowerInvariant()] = p[3];
                else if (p[1] == source && p[0] == to) pairs[p[3].ToLowerInvariant()] = p[2];
            }
            return Regex.Replace(text, @"\w+", m =>
            {
                if (!pairs.TryGetValue(m.Value.ToLowerInvariant(), out string word))
                    return m.Value;
                return char.IsUpper(m.Value[0]) ? char.ToUpperInvariant(word[0]) + word.Substring(1) : word;
            });
        }
    }
}
