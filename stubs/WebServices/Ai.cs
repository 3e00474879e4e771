// Stand-in for the AI chat service (an OpenAI-style chat-completions API as Groq, NVIDIA and Mistral
// serve it). It is no model: it answers in the shape the client parses, worked out from the request
// itself - JSON plans and picks from what the system prompt asks for, answers from the notes or the
// pages it was given, searches and opened pages for its browser tool (over the pages the web
// stand-in serves), plug-in files written and built through the client's own tools from the code
// the user's message holds, and pictures described by their sizes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    public sealed class Ai
    {
        public static readonly string[] Models = { "openai/gpt-oss-120b", "openai/gpt-oss-20b", "qwen/qwen3.8-27b", "minimaxai/minimax-m3.1-flash", "mistral-large-latest" };
        readonly Web web;

        public Ai(Web web) { this.web = web; }

        public Server.Reply Answer(HttpListenerRequest request, byte[] body)
        {
            string key = (request.Headers["Authorization"] ?? "").Replace("Bearer", "").Trim();
            if (key.Length == 0)
                return Server.Reply.Text("{\"error\":{\"message\":\"Invalid API Key\"}}", status: 401);
            if (request.Url.AbsolutePath.EndsWith("/models"))
                return Server.Reply.Text(new JObject { ["data"] = new JArray(Models.Select(m => new JObject { ["id"] = m })) }.ToString());
            JObject ask = JObject.Parse(Encoding.UTF8.GetString(body));
            if (!Models.Contains((string)ask["model"]))
                return Server.Reply.Text("{\"error\":{\"message\":\"The model does not exist\"}}", status: 404);
            JObject message = Respond(ask);
            string said = ask["messages"].ToString();
            return Server.Reply.Text(new JObject
            {
                ["choices"] = new JArray { new JObject { ["index"] = 0, ["message"] = message, ["finish_reason"] = message["tool_calls"] != null ? "tool_calls" : "stop" } },
                ["usage"] = new JObject { ["total_tokens"] = (said.Length + message.ToString().Length) / 4 },
            }.ToString());
        }

        static string Text(JToken content) => content is JArray parts
            ? string.Join("\n", parts.Where(p => (string)p["type"] == "text").Select(p => (string)p["text"]))
            : (string)content ?? "";

        JObject Respond(JObject ask)
        {
            var messages = (JArray)ask["messages"];
            string system = string.Join("\n", messages.Where(m => (string)m["role"] == "system").Select(m => Text(m["content"])));
            JToken lastUser = messages.LastOrDefault(m => (string)m["role"] == "user");
            string user = Text(lastUser?["content"]);
            var tools = ask["tools"] as JArray;
            if (tools != null && tools.Any(t => (string)t["type"] == "browser_search"))
                return Browse(Question(user));
            if (tools != null && tools.Any(t => (string)t["type"] == "function"))
                return Work(messages, user);
            if ((string)ask["response_format"]?["type"] == "json_object" || system.Contains("JSON only"))
                return Say(Json(system, user).ToString(Newtonsoft.Json.Formatting.None));
            if (lastUser?["content"] is JArray parts && parts.Any(p => (string)p["type"] == "image_url"))
                return Say(Describe(parts));
            return Say(Reply(user));
        }

        static JObject Say(string text) => new JObject { ["role"] = "assistant", ["content"] = text };

        /// <summary>The question of a prompt: after its last "Question:", else what its last chat-like line ("someone: text") says, else its last line.</summary>
        static string Question(string user)
        {
            int at = user.LastIndexOf("Question:", StringComparison.Ordinal);
            if (at >= 0)
                return user.Substring(at + 9).Split('\n')[0].Trim();
            Match said = Regex.Matches(user, @"^[^:\n]{1,40}: (.+)$", RegexOptions.Multiline).Cast<Match>().LastOrDefault();
            return said != null ? said.Groups[1].Value.Trim() : user.Split('\n').LastOrDefault(l => l.Trim().Length > 0)?.Trim() ?? "";
        }

        /// <summary>What the system prompt asks for, filled from the user's message.</summary>
        static JObject Json(string system, string user)
        {
            string question = Question(user);
            if (system.Contains("\"pick\""))
            {
                int budget = int.TryParse(Regex.Match(system, @"up to (\d+) ids").Groups[1].Value, out int b) ? b : 1;
                int results = Regex.Matches(user, @"^\d+\. ", RegexOptions.Multiline).Count;
                return new JObject { ["pick"] = new JArray(Enumerable.Range(0, Math.Min(budget, results))) };
            }
            if (system.Contains("\"answered\""))
                return new JObject { ["answered"] = !user.Contains("(nothing useful found yet)"), ["missing"] = "", ["queries"] = new JArray(question), ["wiki"] = new JArray() };
            if (system.Contains("\"route\""))
            {
                string latest = user.Substring(Math.Max(0, user.LastIndexOf("Latest message:", StringComparison.Ordinal)));
                bool work = latest.Contains("```") || Regex.IsMatch(latest, @"\b(make|build|fix|change|plugin|write)\b", RegexOptions.IgnoreCase);
                string title = string.Join(" ", Web.Words(latest.Replace("Latest message:", "")).Take(5));
                return new JObject { ["route"] = work ? "work" : "quick", ["plugin"] = "", ["title"] = title };
            }
            if (system.Contains("\"search\""))
                return new JObject { ["search"] = Web.Words(question).Any(), ["queries"] = new JArray(question), ["wiki"] = new JArray() };
            return new JObject { ["answer"] = Reply(user) };
        }

        /// <summary>An answer from the numbered notes it was given (the sentences that share words with the question, cited), else the message's own words answered back.</summary>
        static string Reply(string user)
        {
            string question = Question(user);
            var words = Web.Words(question).ToList();
            var notes = Regex.Matches(user, @"^\[(\d+)\] [^\n]*\n(.*?)(?=^\[\d+\] |^Question:|\z)", RegexOptions.Multiline | RegexOptions.Singleline).Cast<Match>();
            var cited = notes.SelectMany(n => Web.Sentences(n.Groups[2].Value).Select(s => new { s, n = n.Groups[1].Value, score = Web.Words(s).Count(words.Contains) }))
                .Where(x => x.score > 0).OrderByDescending(x => x.score).Take(2).ToList();
            if (cited.Count > 0)
                return string.Join(" ", cited.Select(x => x.s + " [" + x.n + "]"));
            return "you said: " + question;
        }

        /// <summary>The browser tool: a search over the stand-in's pages, the best one opened, and the answer taken from it with its address cited.</summary>
        JObject Browse(string question)
        {
            var found = web.Search(question);
            var executed = new JArray
            {
                new JObject
                {
                    ["type"] = "browser.search",
                    ["arguments"] = new JObject { ["query"] = question }.ToString(Newtonsoft.Json.Formatting.None),
                    ["output"] = string.Join("\n", found.Select(p => p.Title + " " + p.Url)),
                    ["search_results"] = string.Join(", ", found.Select(p => "{'title': '" + p.Title.Replace("'", "") + "', 'url': '" + p.Url + "'}")),
                },
            };
            if (found.Count == 0)
                return new JObject { ["role"] = "assistant", ["content"] = "Nothing found about " + question + ".", ["executed_tools"] = executed };
            Web.Page best = found[0];
            executed.Add(new JObject
            {
                ["type"] = "browser.open",
                ["arguments"] = new JObject { ["url"] = best.Url }.ToString(Newtonsoft.Json.Formatting.None),
                ["output"] = "URL: " + best.Url + "\n" + best.Text,
                ["search_results"] = "{'title': '" + best.Title.Replace("'", "") + "', 'url': '" + best.Url + "'}",
            });
            return new JObject { ["role"] = "assistant", ["content"] = Web.Snippet(best, question) + " [" + best.Url + "]", ["executed_tools"] = executed };
        }

        /// <summary>
        /// The Plugin Maker's tools: the plug-in code in the user's message is written into a
        /// folder named after its class, then built; the build's answer is reported back.
        /// </summary>
        static JObject Work(JArray messages, string user)
        {
            int lastUser = messages.ToList().FindLastIndex(m => (string)m["role"] == "user");
            JToken tool = messages.Skip(lastUser + 1).LastOrDefault(m => (string)m["role"] == "tool");
            Match code = Regex.Match(user, "```(?:csharp|cs|c#)?\\s*\\n(.*?)```", RegexOptions.Singleline);
            string plugin = code.Success ? Regex.Match(code.Groups[1].Value, @"class\s+(\w+)").Groups[1].Value : "";
            if (tool == null)
            {
                if (!code.Success || plugin.Length == 0)
                    return Say("Send me the plugin's code in a ``` block and I will write, build and load it.");
                return Call("write_file", new JObject { ["plugin"] = plugin, ["path"] = plugin + ".cs", ["content"] = code.Groups[1].Value });
            }
            string result = (string)tool["content"] ?? "";
            if ((string)tool["name"] == "write_file" && plugin.Length > 0)
                return Call("build_plugin", new JObject { ["plugin"] = plugin });
            return Say(plugin + ": " + result.Split('\n')[0].Trim());
        }

        static JObject Call(string name, JObject arguments) => new JObject
        {
            ["role"] = "assistant",
            ["content"] = "",
            ["tool_calls"] = new JArray { new JObject { ["id"] = "call_" + name, ["type"] = "function", ["function"] = new JObject { ["name"] = name, ["arguments"] = arguments.ToString(Newtonsoft.Json.Formatting.None) } } },
        };

        /// <summary>Each picture given as data, by its kind and size.</summary>
        static string Describe(JArray parts)
        {
            int first = int.TryParse(Regex.Match(Text(parts), @"numbered from (\d+)").Groups[1].Value, out int n) ? n : 1;
            var lines = parts.Where(p => (string)p["type"] == "image_url").Select((p, i) =>
            {
                string url = (string)p["image_url"]?["url"] ?? "";
                int comma = url.IndexOf(',');
                byte[] data = url.StartsWith("data:") && comma > 0 ? Convert.FromBase64String(url.Substring(comma + 1)) : null;
                return "[Image " + (first + i) + "] " + (data == null ? "a picture at " + url : Size(data));
            });
            return string.Join("\n", lines);
        }

        static string Size(byte[] d)
        {
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P')
                return "a PNG picture, " + (d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19]) + " by " + (d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]) + " pixels";
            if (d.Length > 10 && d[0] == 'G' && d[1] == 'I')
                return "a GIF, " + (d[6] | d[7] << 8) + " by " + (d[8] | d[9] << 8) + " pixels";
            for (int i = 2; i + 9 < d.Length && d[0] == 0xFF; i += 2 + (d[i + 2] << 8 | d[i + 3]))
                if (d[i + 1] >= 0xC0 && d[i + 1] <= 0xC3)
                    return "a JPEG photo, " + (d[i + 7] << 8 | d[i + 8]) + " by " + (d[i + 5] << 8 | d[i + 6]) + " pixels";
            return "a picture of " + d.Length + " bytes";
        }
    }
}
