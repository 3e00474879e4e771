/*
 * Wraps outgoing chat text in [c/hex:...] color tags so the server shows it tinted, while
 * recognized formatting tags pass through unchanged. The chosen color is kept as an "R,G,B" string
 * setting, and Current parses it lazily and caches the result. ApplyToOutgoing checks the setting
 * and skips slash commands before handing off to Colorize. Colorize splits the text into plain
 * runs and known tags, and AppendPlain wraps each non-blank run. ChatColorCommand changes Enabled
 * or Current, saves the settings and echoes the new state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria.UI.Chat;

namespace IxbeLia.Community
{
    /// <summary>
    /// Tints everything you send without writing codes. The server renders [c/RRGGBB:...] as a
    /// color for everyone. A message that already has your own coloring is left alone.
    /// </summary>
    public static class ChatColor
    {
        public static readonly Color DefaultColor = new Color(255, 102, 255);

        [Setting("ColoredChat")]
        public static bool Enabled = false;

        [Setting("ColoredChatColor")]
        public static string Value = "255,102,255";

        private static string _parsedText;
        private static Color _parsedColor = DefaultColor;

        public static Color Current
        {
            get
            {
                // The check is by reference, not by value, so any newly assigned string triggers
                // one reparse. On the first read _parsedText is null, so the text is always parsed
                // then.
                if (!ReferenceEquals(_parsedText, Value))
                {
                    _parsedText = Value;
                    // Unparseable text falls back to DefaultColor but leaves Value as it is, so
                    // the bad text is not parsed again until Value changes.
                    _parsedColor = ClientChat.TryParseColor(Value, out Color color) ? color : DefaultColor;
                }

                return _parsedColor;
            }
            // The setter stores a fresh string, which the getter's reference check notices; for
            // example, Color(255,102,255) becomes "255,102,255".
            set => Value = value.R + "," + value.G + "," + value.B;
        }

        public static string ApplyToOutgoing(string text)
        {
            if (!Enabled || string.IsNullOrWhiteSpace(text) || text[0] == '/')
                return text;
            return Colorize(text, Current);
        }

        /// <summary>Wraps the message in one color, leaving anything you colored yourself alone.</summary>
        public static string Colorize(string text, Color color)
        {
            string hex = NamedColors.Hex(color);
            StringBuilder result = new StringBuilder(text.Length + 32);
            StringBuilder plain = new StringBuilder();

            int i = 0;
            while (i < text.Length)
            {
                // A '[' right after a backslash counts as escaped and stays in the plain run.
                if (text[i] == '[' && (i == 0 || text[i - 1] != '\\'))
                {
                    Match tag = ChatManager.Regexes.Format.Match(text, i);
                    // Match(text, i) may find a tag further on, so the match must start exactly at
                    // i and name a tag in KnownTags. For example, "hi [i:58] yo" becomes
                    // "[c/<hex>:hi ][i:58][c/<hex>: yo]".
                    if (tag.Success && tag.Index == i && KnownTags.Contains(tag.Groups["tag"].Value))
                    {
                        // The pending plain text is flushed before the tag so the original order
                        // is kept.
                        AppendPlain(result, plain, hex);
                        result.Append(tag.Value);
                        i += tag.Length;
                        continue;
                    }
                }

                plain.Append(text[i]);
                i++;
            }

            AppendPlain(result, plain, hex);
            return result.ToString();
        }

        private static void AppendPlain(StringBuilder result, StringBuilder plain, string hex)
        {
            if (plain.Length == 0)
                return;

            string run = plain.ToString();
            plain.Clear();

            // Whitespace-only runs, such as a space between two tags, are appended without a color
            // wrapper.
            if (run.Trim().Length == 0)
            {
                result.Append(run);
                return;
            }

            // Brackets are escaped so a ']' in the text cannot close the color tag early.
            run = run.Replace("]", "\\]");
            // A trailing backslash would pair with the closing ']' appended below, so a space is
            // added after it.
            if (run.EndsWith("\\", StringComparison.Ordinal))
                run += " ";
            result.Append("[c/").Append(hex).Append(':').Append(run).Append(']');
        }

        internal static void ChatColorCommand(CommandContext command)
        {
            string text = command.Rest.Trim();
            string lower = text.ToLowerInvariant();

            switch (lower)
            {
                case "":
                    Enabled = !Enabled;
                    break;
                case "on":
                    Enabled = true;
                    break;
                case "off":
                    Enabled = false;
                    break;
                case "list":
                case "colors":
                    ClientChat.Info("Colors: " + NamedColors.ColoredList() + ". Any hex works too: .chatcolor ff66ff");
                    return;
                case "reset":
                case "default":
                    Current = DefaultColor;
                    break;
                default:
                    // The color is parsed from the original-case text; a valid color also switches
                    // the feature on.
                    if (!ClientChat.TryParseColor(text, out Color color))
                    {
                        ClientChat.Error("Unknown color '" + text + "'. "
                            + "Usage: .chatcolor <name> | <RRGGBB> | <r> <g> <b> | on | off | reset | list");
                        return;
                    }
                    Current = color;
                    Enabled = true;
                    break;
            }

            // Every branch except list and a failed parse reaches this point, saving the settings
            // and showing the color's name, or "Custom".
            ClientSettings.Save();
            Color shown = Current;
            string label = (NamedColors.NameOf(shown) ?? "Custom") + " (" + NamedColors.Hex(shown) + ")";
            ClientChat.Info("Colored chat " + (Enabled ? "on" : "off") + ": " + ClientChat.Tint(label, shown)
                + (Enabled ? "" : "  (.chatcolor on to use it)"));
        }

        /// <summary>
        /// Bracket tags named here count as formatting, compared case-insensitively; any other
        /// bracket text is colored as plain text.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> KnownTags
            = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "c", "color", "i", "item", "n", "name", "a", "achievement", "g", "glyph", "gx"
        };
    }
}
