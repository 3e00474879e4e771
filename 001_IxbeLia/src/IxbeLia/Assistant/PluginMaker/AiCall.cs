/*
 * Sends chat requests to an AI provider's OpenAI-style endpoint and turns HTTP failures into
 * readable AssistantException messages. Send builds the JSON body from the model and settings,
 * Post performs the blocking HTTP call, and Describe converts any WebException into a short
 * sentence. Post records each request in a shared static field so AbortCurrent, called from
 * another thread, can cancel it. Send's cancelled callback then tells a user stop apart from a
 * real failure. TestKey checks a key separately with its own requests, which AbortCurrent cannot
 * reach.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Assistant.PluginMaker
{
    public static class AiCall
    {
        // The request that's out right now, so it can be cancelled.
        static volatile HttpWebRequest _current;

        /// <summary>Cancel the request that's in flight, if any.</summary>
        public static void AbortCurrent()
        {
            // The field is read once, so a concurrent overwrite can't cause a null dereference,
            // and anything Abort throws is ignored.
            try { _current?.Abort(); } catch { }
        }

        /// <summary>
        /// Blocking POST that returns the whole response body parsed as JSON; non-success statuses
        /// surface as WebException from GetResponse.
        /// </summary>
        static JObject Post(AiProvider provider, JObject body, int timeout)
        {
            // OR-ing adds TLS 1.2 to the process-wide protocol set without removing protocols
            // already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var req = (HttpWebRequest)WebRequest.Create(provider.Endpoint);
            // Stored before the body is written, so an abort can interrupt either the upload or
            // the wait for the reply; the field is never cleared afterwards.
            _current = req;
            req.Method = "POST";
            req.ContentType = "application/json";
            req.Accept = "application/json";
            req.Headers["Authorization"] = "Bearer " + provider.Key().Trim();
            // The same value bounds both the wait for a response and each read or write on the
            // streams.
            req.Timeout = timeout;
            req.ReadWriteTimeout = timeout;
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None));
            using (var s = req.GetRequestStream())
                s.Write(bytes, 0, bytes.Length);

            using (var res = (HttpWebResponse)req.GetResponse())
            using (var reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>
        /// One turn of the conversation with a model: the assistant's message (its content and any
        /// tool calls). Failures and cancels come back as <see cref="AssistantException"/>s.
        /// </summary>
        public static JObject Send(AiModel model, JArray messages, JArray tools, int maxTokens, int timeoutMs, Func<bool> cancelled)
        {
            var body = new JObject
            {
                ["model"] = model.Id,
                ["messages"] = messages,
                ["max_tokens"] = maxTokens,
                ["temperature"] = PluginAiSettings.Temperature,
            };
            // Tools are only sent when there is at least one, so a null or empty array gives a
            // plain chat request.
            if (tools != null && tools.Count > 0)
            {
                body["tools"] = tools;
                body["tool_choice"] = "auto";
            }
            // Only models flagged with HasEffort get the reasoning_effort field.
            if (model.HasEffort)
                body["reasoning_effort"] = PluginAiSettings.Effort;
            JObject reply;
            try
            {
                reply = Post(model.Provider, body, timeoutMs);
            }
            catch (WebException ex)
            {
                // Aborting makes GetResponse throw a WebException, so the callback is what turns a
                // user stop into "stopped" rather than an error message.
                if (cancelled != null && cancelled())
                    throw new AssistantException("stopped");
                throw new AssistantException(Describe(model, ex));
            }
            // A reply without usage counts as zero tokens; both running totals receive the same
            // amount.
            int tokens = (int?)reply["usage"]?["total_tokens"] ?? 0;
            PluginAgent.AddTokens(tokens);
            AskStatus.AddTokens(tokens);
            // A missing choices key, or a message that is not a JSON object, ends the turn with an
            // error naming the model.
            if (!(reply["choices"]?[0]?["message"] is JObject message))
                throw new AssistantException(model.Label + " gave back no answer");
            return message;
        }

        /// <summary>
        /// HTTP errors are mapped by status code; when there is no response, the network status
        /// decides the message.
        /// </summary>
        static string Describe(AiModel model, WebException ex)
        {
            var res = ex.Response as HttpWebResponse;
            if (res != null)
            {
                var code = (int)res.StatusCode;
                var detail = "";
                try
                {
                    using (var r = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                    {
                        var err = JObject.Parse(r.ReadToEnd());
                        // Takes the first of error.message, detail or message; an unreadable or
                        // non-JSON body leaves detail empty. Only the default case uses it.
                        detail = (string)(err["error"]?["message"] ?? err["detail"] ?? err["message"]) ?? "";
                    }
                }
                catch { }

                switch (code)
                {
                    case 401:
                    case 403:
                        return "the " + model.Provider.Name + " key was refused";
                    case 404:
                        return model.Label + " isn't available for this key";
                    case 413:
                        return "the conversation is too long for " + model.Label + "'s free limit";
                    case 429:
                        return model.Provider.Name + " is busy (rate limit)";
                    default:
                        // For example, a 500 whose body has a 200-character message yields the
                        // provider name, "error 500: ", the first 160 characters and "...".
                        return model.Provider.Name + " error " + code
                            + (detail.Length > 0 ? ": " + Cut(detail, 160) : "");
                }
            }
            if (ex.Status == WebExceptionStatus.Timeout)
                return model.Label + " took too long";
            return "can't reach " + model.Provider.Name + " (" + ex.Status + ")";
        }

        static string Cut(string text, int max)
        {
            // Text of exactly max characters is returned unchanged; longer text becomes max
            // characters plus three dots.
            return text.Length <= max ? text : text.Substring(0, max) + "...";
        }

        /// <summary>Check that a key is accepted by the provider. Throws an
        /// <see cref="AssistantException"/> with a readable reason if not.</summary>
        public static void TestKey(AiProvider provider, string key)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // The probe uses a one-token request to a fixed model; any successful response counts
            // as an accepted key.
            if (provider == AiProvider.Nvidia)
            {
                // This provider has no usable model list, so send the smallest
                // possible chat request instead.
                var model = AiModel.Get("nvidia:minimaxai/minimax-m3.1-flash");
                var body = new JObject
                {
                    ["model"] = model.Id,
                    ["messages"] = new JArray
                    {
                        new JObject { ["role"] = "user", ["content"] = "Say ok." },
                    },
                    ["max_tokens"] = 1,
                };
                var probe = (HttpWebRequest)WebRequest.Create(provider.Endpoint);
                probe.Method = "POST";
                probe.ContentType = "application/json";
                probe.Headers["Authorization"] = "Bearer " + (key ?? "").Trim();
                probe.Timeout = 60000;
                try
                {
                    var bytes = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None));
                    using (var s = probe.GetRequestStream())
                        s.Write(bytes, 0, bytes.Length);
                    using (probe.GetResponse()) { }
                    return;
                }
                catch (WebException ex)
                {
                    throw new AssistantException(Describe(model, ex));
                }
            }

            // The model list is fetched by GET (the default method) from the endpoint with
            // "/chat/completions" replaced by "/models"; an endpoint without that segment is
            // requested unchanged.
            var req = (HttpWebRequest)WebRequest.Create(provider.Endpoint.Replace("/chat/completions", "/models"));
            req.Headers["Authorization"] = "Bearer " + (key ?? "").Trim();
            req.Timeout = 20000;
            try
            {
                using (req.GetResponse()) { }
            }
            catch (WebException ex)
            {
                // A bare AiModel whose Label is the provider name, so the 404, 413 and timeout
                // messages name the provider.
                throw new AssistantException(Describe(new AiModel { Provider = provider, Id = "", Label = provider.Name }, ex));
            }
        }
    }
}
