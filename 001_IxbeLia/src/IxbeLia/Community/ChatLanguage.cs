/*
 * Describes the chat languages a user can pick and resolves typed names to them. Each ChatLanguage
 * holds a code, an English name, an optional native name, a service code and a set of aliases.
 * ChatLanguages keeps two special entries, Auto and Game, apart from the fixed list All. Find
 * matches text against an entry's code, name or aliases. GameLanguage maps the game's active
 * culture to an entry, falling back to the first entry in All.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using Terraria.Localization;

namespace IxbeLia.Community
{
    public sealed class ChatLanguage
    {
        public readonly string Code;
        public readonly string Name;
        public readonly string Native;
        public readonly string ServiceCode;
        public readonly string[] Aliases;

        public ChatLanguage(string code, string name, string native, string serviceCode = null, params string[] aliases)
        {
            Code = code;
            Name = name;
            Native = native;
            // ServiceCode falls back to Code, so only entries whose service code differs pass one.
            // For example, "zh" uses "zh-CN", Auto uses "Autodetect", and Game uses "game".
            ServiceCode = serviceCode ?? code;
            Aliases = aliases;
        }

        /// <summary>
        /// Examples: "Spanish (Español)"; when Native is null or equals Name, only the name is
        /// shown, as in "Japanese".
        /// </summary>
        public string Label => Native == null || Native == Name ? Name : Name + " (" + Native + ")";
    }

    public static class ChatLanguages
    {
        /// <summary>
        /// Auto is not in All, so Find returns it only when allowAuto is true.
        /// </summary>
        public static readonly ChatLanguage Auto = new ChatLanguage("auto", "Detect", null, "Autodetect",
            "detect", "any", "autodetect");

        /// <summary>The language the game is running in, whatever it happens to be set to.</summary>
        public static readonly ChatLanguage Game = new ChatLanguage("game", "Game Language", null, null,
            "client", "default", "juego");

        /// <summary>
        /// The order matters: All[0] is the fallback in GameLanguage, and Find returns the first
        /// match.
        /// </summary>
        public static readonly IReadOnlyList<ChatLanguage> All = new[]
        {
            new ChatLanguage("en", "English",    "English",    null,     "english", "ingles", "inglés", "eng"),
            new ChatLanguage("es", "Spanish",    "Español",    null,     "spanish", "espanol", "español", "spa"),
            new ChatLanguage("pt", "Portuguese", "Português",  null,     "portuguese", "portugues", "português", "br", "pt-br"),
            new ChatLanguage("fr", "French",     "Français",   null,     "french", "frances", "francés", "francais"),
            new ChatLanguage("de", "German",     "Deutsch",    null,     "german", "aleman", "alemán", "deutsch", "ger"),
            new ChatLanguage("it", "Italian",    "Italiano",   null,     "italian", "italiano", "ita"),
            new ChatLanguage("ru", "Russian",    "Русский",    null,     "russian", "ruso", "rus"),
            new ChatLanguage("zh", "Chinese",    null,         "zh-CN",  "chinese", "chino", "cn", "zh-cn"),
            new ChatLanguage("ja", "Japanese",   null,         null,     "japanese", "japones", "japonés", "jp"),
            new ChatLanguage("ko", "Korean",     null,         null,     "korean", "coreano", "kr"),
            new ChatLanguage("ar", "Arabic",     null,         null,     "arabic", "arabe", "árabe"),
            new ChatLanguage("hi", "Hindi",      null,         null,     "hindi"),
            new ChatLanguage("tr", "Turkish",    "Türkçe",     null,     "turkish", "turco"),
            new ChatLanguage("pl", "Polish",     "Polski",     null,     "polish", "polaco"),
            new ChatLanguage("nl", "Dutch",      "Nederlands", null,     "dutch", "holandes", "holandés", "neerlandes"),
            new ChatLanguage("uk", "Ukrainian",  null,         null,     "ukrainian", "ucraniano", "ua"),
            new ChatLanguage("id", "Indonesian", "Indonesia",  null,     "indonesian", "indonesio", "bahasa"),
            new ChatLanguage("vi", "Vietnamese", null,         null,     "vietnamese", "vietnamita"),
            new ChatLanguage("sv", "Swedish",    "Svenska",    null,     "swedish", "sueco"),
        };

        public static ChatLanguage GameLanguage
        {
            get
            {
                try
                {
                    // The culture's two-letter ISO code is looked up. A null culture, a code that
                    // is not listed, or any exception all give All[0]; for example, "pt" resolves
                    // to Portuguese.
                    return Find(LanguageManager.Instance.ActiveCulture?.CultureInfo.TwoLetterISOLanguageName)
                        ?? All[0];
                }
                catch
                {
                    return All[0];
                }
            }
        }

        public static ChatLanguage Find(string text, bool allowAuto = false, bool allowGame = false)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            text = text.Trim();
            // Game is prepended after Auto, so the search order is Game, then Auto, then All.
            IEnumerable<ChatLanguage> pool = allowAuto ? new[] { Auto }.Concat(All) : All;
            if (allowGame)
                pool = new[] { Game }.Concat(pool);

            // Native is not compared, so an entry that should match its native name lists it as an
            // alias, as German does with "deutsch". Aliases must match in full.
            return pool.FirstOrDefault(l => l.Code.Equals(text, StringComparison.OrdinalIgnoreCase)
                || l.Name.Equals(text, StringComparison.OrdinalIgnoreCase)
                || l.Aliases.Any(a => a.Equals(text, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The output looks like "en English, es Spanish, ...", in the order of All.
        /// </summary>
        public static string Codes()
            => string.Join(", ", All.Select(l => l.Code + " " + l.Name));
    }
}
