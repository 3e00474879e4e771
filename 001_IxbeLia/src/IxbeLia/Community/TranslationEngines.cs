using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeLia.Core;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Community
{
    /// <summary>The translation services the chat can ask.</summary>
    public enum TranslationService
    {
        Google,
        MyMemory,
    }

    /// <summary>One translation service: its name, the longest text it takes at once, and the request.</summary>
    public interface ITranslationEngine
    {
        string Name { get; }

        int MaxBytes { get; }

        string Request(string text, ChatLanguage from, ChatLanguage to);
    }

    /// <summary>Google's free translation endpoint (no key): it detects the language when asked for auto.</summary>
    internal sealed class GoogleTranslator : ITranslationEngine
    {
        [Setting("GoogleTranslateAddress")]
        public static string Endpoint = "https://translate.googleapis.com/translate_a/single";

        public string Name => "Google";

        public int MaxBytes => 1800;

        public string Request(string text, ChatLanguage from, ChatLanguage to)
        {
            string url = Endpoint + "?client=gtx&dt=t&sl=" + Uri.EscapeDataString(from.ServiceCode) + "&tl=" + Uri.EscapeDataString(to.ServiceCode) + "&q=" + Uri.EscapeDataString(text);
            string body = TranslatorWeb.Get(url, Name, out int status);
            if (status == 429)
                throw new TranslatorException("Google is limiting requests right now");
            if (status != 200)
                throw new TranslatorException("Google error " + status);
            // The reply is nested lists: the first holds one [translated, original, ...] per sentence.
            if (!(JToken.Parse(body) is JArray reply) || !(reply.FirstOrDefault() is JArray sentences))
                throw new TranslatorException("Google sent no translation");
            var result = new StringBuilder();
            foreach (JToken sentence in sentences)
                if (sentence is JArray parts && parts.Count > 0 && parts[0].Type == JTokenType.String)
                    result.Append((string)parts[0]);
            return result.ToString();
        }
    }

    /// <summary>
    /// The contact addresses sent to MyMemory, whose free words a day are counted per address: the
    /// player's own list (a setting, comma separated); when one has used its day, the next is taken.
    /// </summary>
    internal static class TranslatorAccounts
    {
        [Setting("MyMemoryEmails")]
        public static string Emails = "";

        private static int _current;

        private static List<string> All => Emails.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        /// <summary>The address in use; empty when the player gave none.</summary>
        public static string Email
        {
            get
            {
                List<string> all = All;
                return _current < all.Count ? all[_current] : "";
            }
        }

        /// <summary>Moves to the next address; false when none is left for today.</summary>
        public static bool Rotate()
        {
            if (_current + 1 >= All.Count)
                return false;
            _current++;
            return true;
        }
    }
}
