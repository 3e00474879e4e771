using System;
using System.Collections.Generic;
using System.Text;
using IxbeLia.Core;
using Terraria;

namespace IxbeLia.Community
{
    // Translates chat text through a public web translation service, so a player can be talked to in their own
    // language. The service to ask first is a setting.
    public static class Translator
    {
        [Setting("TranslatorService")]
        public static TranslationService Service = TranslationService.Google;

        private static readonly ITranslationEngine GoogleEngine = new GoogleTranslator();
        private static readonly ITranslationEngine MyMemoryEngine = new MyMemoryTranslator();

        // What gets asked next when the one in use has to be given up on.
        public static TranslationService Fallback => Service == TranslationService.Google
            ? TranslationService.MyMemory : TranslationService.Google;

        public static string NameOf(TranslationService service) => Engine(service).Name;

        public static TranslationService? Find(string text)
        {
            switch ((text ?? "").Trim().ToLowerInvariant())
            {
                case "google": case "googletranslate": case "gt":
                    return TranslationService.Google;
                case "mymemory": case "memory": case "mm":
                    return TranslationService.MyMemory;
            }
            return null;
        }

        /// <summary>
        /// Any value other than MyMemory uses Google.
        /// </summary>
        private static ITranslationEngine Engine(TranslationService service) =>
            service == TranslationService.MyMemory ? (ITranslationEngine)MyMemoryEngine : GoogleEngine;

        public static string Translate(string text, ChatLanguage from, ChatLanguage to)
        {
            // Blank text, null included, and a same-language pair come back unchanged with no
            // request made.
            if (string.IsNullOrWhiteSpace(text) || from == to)
                return text;

            // When the chosen service fails, the other one is tried once; if that fails too, the first failure is
            // the one reported.
            TranslatorException first;
            try
            {
                return Translate(Engine(Service), text, from, to);
            }
            catch (TranslatorException e) { first = e; }
            try
            {
                return Translate(Engine(Fallback), text, from, to);
            }
            catch (TranslatorException)
            {
                throw first;
            }
        }

        private static string Translate(ITranslationEngine engine, string text, ChatLanguage from, ChatLanguage to)
        {
            try
            {
                // The limit is in UTF-8 bytes, not characters, so accented or CJK text reaches it
                // with fewer characters.
                if (Encoding.UTF8.GetByteCount(text) <= engine.MaxBytes)
                    return engine.Request(text, from, to);

                // Text over the service's limit is sent in parts cut at words, each translated on its own and
                // joined again with spaces.
                var result = new StringBuilder();
                foreach (string part in Chunks(text, engine.MaxBytes))
                {
                    if (result.Length > 0)
                        result.Append(' ');
                    result.Append(engine.Request(part, from, to));
                }
                return result.ToString();
            }
            catch (TranslatorException) { throw; }
            catch (Exception e)
            {
                // Any other exception escaping the engine is logged and rewrapped, so the fallback
                // in the public Translate still catches it; TranslatorExceptions raised by the
                // engine pass through above with their own message.
                try { Core.ClientLog.LogException(e); } catch (Exception) { }
                throw new TranslatorException(engine.Name + " sent a reply that could not be read");
            }
        }

        // Words are kept whole, a word is only moved when it would push a request over the limit, and a word too long
        // to fit is cut on its own.
        private static IEnumerable<string> Chunks(string text, int maxBytes)
        {
            var chunk = new StringBuilder();
            foreach (string raw in text.Split(' '))
            {
                string piece = raw;
                while (Encoding.UTF8.GetByteCount(piece) > maxBytes)
                {
                    // No char takes more than 4 UTF-8 bytes, so a quarter of the limit in chars
                    // always fits: with a 500-byte limit, 125 chars are cut off.
                    int cut = Math.Min(piece.Length, maxBytes / 4);
                    // The words gathered so far go out first, keeping the parts in the text's
                    // order.
                    if (chunk.Length > 0)
                    {
                        yield return chunk.ToString();
                        chunk.Clear();
                    }
                    yield return piece.Substring(0, cut);
                    // What is left of the long word fits, and is packed with the next words as
                    // usual.
                    piece = piece.Substring(cut);
                }
                // The joining space is counted when checking whether the next word still fits.
                if (chunk.Length > 0 && Encoding.UTF8.GetByteCount(chunk + " " + piece) > maxBytes)
                {
                    yield return chunk.ToString();
                    chunk.Clear();
                }
                if (chunk.Length > 0)
                    chunk.Append(' ');
                chunk.Append(piece);
            }
            if (chunk.Length > 0)
                yield return chunk.ToString();
        }
    }
}
