using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Assistant
{
    /// <summary>
    /// The chat-completion client of the assistant: Groq's OpenAI-style endpoint with the key and
    /// address of the AI settings (<see cref="AiAssistant.ApiKey"/>, <see cref="AiAssistant.Endpoint"/>).
    /// Failures come back as <see cref="AssistantException"/>s a player can read; the tokens used
    /// go to the status line.
    /// </summary>
    internal static class GroqClient
    {
        /// <summary>Models that were refused or rate limited, and until when they are skipped.</summary>
        private static readonly Dictionary<string, DateTime> _resting = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A plain completion: a system and a user message; with json, the reply is a JSON object.</summary>
        public static string Complete(string model, string system, string user, int maxTokens, float temperature, bool json)
        {
            var messages = new JArray
            {
                new JObject { ["role"] = "system", ["content"] = system },
                new JObject { ["role"] = "user", ["content"] = user },
            };
            JObject body = Body(model, messages, maxTokens, temperature, null);
            if (json)
                body["response_format"] = new JObject { ["type"] = "json_object" };
            return (string)Message(Post(model, body))["content"] ?? "";
        }

        /// <summary>A completion of a whole conversation (its messages may hold pictures); effort "none" asks for no reasoning.</summary>
        public static string CompleteMessages(string model, JArray messages, int maxTokens, float temperature, string effort)
        {
            return (string)Message(Post(model, Body(model, messages, maxTokens, temperature, effort)))["content"] ?? "";
        }

        /// <summary>
        /// A completion by a model that searches and opens pages itself with the service's browser
        /// tool; <paramref name="tools"/> gets what it ran (searches, pages opened, their results).
        /// </summary>
        public static string CompleteWithBrowser(string model, string system, string user, int maxTokens, string effort, bool mustSearch, out JArray tools)
        {
            var messages = new JArray
            {
                new JObject { ["role"] = "system", ["content"] = system },
                new JObject { ["role"] = "user", ["content"] = user },
            };
            JObject body = Body(model, messages, maxTokens, 0.3f, effort);
            body["tools"] = new JArray { new JObject { ["type"] = "browser_search" } };
            body["tool_choice"] = mustSearch ? "required" : "auto";
            JObject message = Message(Post(model, body));
            tools = message["executed_tools"] as JArray ?? new JArray();
            return (string)message["content"] ?? "";
        }

        /// <summary>False while the model rests after a refusal or a rate limit, or when there is no key.</summary>
        public static bool IsAvailable(string model)
        {
            if (!AiAssistant.HasKey)
                return false;
            lock (_resting)
                return !_resting.TryGetValue(model, out DateTime until) || DateTime.UtcNow >= until;
        }

        /// <summary>The JSON object in a model's reply (fences and text around it are ignored); null when there is none.</summary>
        public static JObject ParseJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            int start = text.IndexOf('{'), end = text.LastIndexOf('}');
            if (start < 0 || end <= start)
                return null;
            try { return JObject.Parse(text.Substring(start, end - start + 1)); }
            catch (JsonException) { return null; }
        }

        /// <summary>The models the key may use at this address; throws with the reason when the key or the address fails.</summary>
        public static List<string> TestKey(string key, string endpoint)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(endpoint.Replace("/chat/completions", "/models"));
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + (key ?? "").Trim();
            request.Timeout = 20000;
            try
            {
                var models = new List<string>();
                foreach (JToken model in (JArray)Read(request)["data"] ?? new JArray())
                    models.Add((string)model["id"]);
                return models;
            }
            catch (WebException e)
            {
                throw new AssistantException(Describe("", e));
            }
        }

        private static JObject Body(string model, JArray messages, int maxTokens, float temperature, string effort)
        {
            var body = new JObject
            {
                ["model"] = model,
                ["messages"] = messages,
                ["temperature"] = temperature,
                ["max_completion_tokens"] = maxTokens,
            };
            if (model.Contains("gpt-oss"))
                body["reasoning_effort"] = effort == null || effort == "none" ? "low" : effort;
            else if (model.Contains("qwen"))
            {
                body["reasoning_format"] = "hidden";
                if (effort == "none")
                    body["reasoning_effort"] = "none";
            }
            return body;
        }

        private static JObject Post(string model, JObject body)
        {
            if (!AiAssistant.HasKey)
                throw new AssistantException("there is no AI key yet (AI Assistant > Connection)");
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(AiAssistant.Endpoint);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + AiAssistant.ApiKey.Trim();
            request.Timeout = 90000;
            request.ReadWriteTimeout = 90000;
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                JObject reply = Read(request);
                AskStatus.AddTokens((int?)reply["usage"]?["total_tokens"] ?? 0);
                return reply;
            }
            catch (WebException e)
            {
                int code = (int?)(e.Response as HttpWebResponse)?.StatusCode ?? 0;
                if (code == 404 || code == 429)
                    lock (_resting)
                        _resting[model] = DateTime.UtcNow.AddSeconds(code == 429 ? 30 : 600);
                throw new AssistantException(Describe(model, e));
            }
        }

        private static JObject Read(HttpWebRequest request)
        {
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        private static JObject Message(JObject reply)
        {
            if (!(reply["choices"]?[0]?["message"] is JObject message))
                throw new AssistantException("the AI service gave back no answer");
            return message;
        }

        private static string Describe(string model, WebException e)
        {
            if (e.Response is HttpWebResponse response)
            {
                string detail = "";
                try
                {
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        detail = (string)JObject.Parse(reader.ReadToEnd())["error"]?["message"] ?? "";
                }
                catch { }
                switch ((int)response.StatusCode)
                {
                    case 401:
                    case 403: return "the AI key was refused";
                    case 404: return (model.Length > 0 ? model : "the address") + " isn't available for this key";
                    case 429: return "the AI service is busy (rate limit)";
                    default: return "the AI service answered " + (int)response.StatusCode + (detail.Length > 0 ? ": " + Regex.Replace(detail, @"\s+", " ") : "");
                }
            }
            return e.Status == WebExceptionStatus.Timeout ? "the AI service took too long" : "can't reach the AI service (" + e.Status + ")";
        }
    }
}
