using System.Text.RegularExpressions;

namespace IxbeLia.Core
{
    /// <summary>Chat text as words alone: the chat's tags give their text (a color tag its words) or nothing (an item, a glyph).</summary>
    public static class ChatText
    {
        private static readonly Regex Tag = new Regex(@"\[(?<tag>[a-zA-Z]{1,10})(?:/(?<options>[^:\]]*))?:(?<text>(?:\\.|[^\]\\])*)\]", RegexOptions.Compiled);

        /// <summary>"[c/FF0000:hi] [i:29]" gives "hi "; text without tags comes back as it is.</summary>
        public static string Plain(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0)
                return text ?? "";
            return Tag.Replace(text, m =>
            {
                string tag = m.Groups["tag"].Value.ToLowerInvariant();
                string inner = m.Groups["text"].Value.Replace("\\]", "]").Replace("\\[", "[");
                return tag == "i" || tag == "item" || tag == "g" || tag == "glyph" || tag == "a" || tag == "achievement" ? "" : inner;
            });
        }
    }
}
