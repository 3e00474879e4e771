using System.Linq;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using Terraria;

namespace IxbeLia.Community
{
    public static partial class ChatTranslate
    {
        /// <summary>Translation is on and the line is chat with words in it: not a command, and not only tags and links.</summary>
        public static bool ShouldTranslate(string text)
        {
            if (!Enabled || string.IsNullOrWhiteSpace(text))
                return false;
            string trimmed = text.TrimStart();
            if (trimmed[0] == '/' || ChatCommands.IsCommand(trimmed))
                return false;
            return Protected.Replace(text, " ").Any(char.IsLetter);
        }

        /// <summary>
        /// Typed chat the client sends itself when it is to go out translated or in the player's
        /// color: translated first (the text inside a color tag would not be), then colored. False
        /// leaves the line to the game.
        /// </summary>
        public static bool TrySendTyped(string text)
        {
            if (!ShouldTranslate(text) && ChatColor.ApplyToOutgoing(text) == text)
                return false;
            Send(text, line => Main.SendRawChat(ChatColor.ApplyToOutgoing(line)));
            return true;
        }
    }

    public static partial class IncomingTranslation
    {
        private static readonly Regex ColorTagHead = new Regex(@"\[(?:c|color)/[^:\]]*:", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>Whether the line has words to translate after its speaker's prefix: tags (but a color tag's text) and links don't count.</summary>
        private static bool WorthTranslating(string text, int keepPrefix)
        {
            if (string.IsNullOrWhiteSpace(text) || keepPrefix >= text.Length)
                return false;
            string rest = ColorTagHead.Replace(NonWordTags.Replace(text.Substring(keepPrefix), " "), " ");
            return rest.Any(char.IsLetter);
        }
    }
}
