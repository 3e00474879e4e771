using System;
using System.Globalization;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Terraria;

namespace IxbeLia.Core
{
    /// <summary>
    /// The client's own lines in the game's chat: information in the client's text color (the
    /// <c>.textcolor</c> setting), errors in red and notices in yellow. Each line is shown in the
    /// client's language.
    /// </summary>
    public static class ClientChat
    {
        /// <summary>The client's text color when no other is set.</summary>
        public static readonly Color DefaultTextColor = new Color(140, 200, 255);

        public static readonly Color ErrorColor = new Color(255, 110, 110);

        public static readonly Color NoticeColor = new Color(255, 215, 90);

        /// <summary>"" for the default color, otherwise "r,g,b".</summary>
        [Setting("TextColor")]
        public static string TextColor = "";

        /// <summary>The client's text color: the chosen one, or the default one.</summary>
        public static Color AccentColor => TryParseColor(TextColor, out Color color) ? color : DefaultTextColor;

        public static Color InfoColor => AccentColor;

        public static void Info(string text) => Show(text, InfoColor);

        public static void Error(string text) => Show(text, ErrorColor);

        public static void Notice(string text) => Show(text, NoticeColor);

        private static void Show(string text, Color color) => Main.NewText(L10n.T(text ?? ""), color.R, color.G, color.B);

        /// <summary>The text in a color of its own, as a chat tag: [c/RRGGBB:text].</summary>
        public static string Tint(string text, Color color) =>
            string.IsNullOrEmpty(text) ? text : "[c/" + NamedColors.Hex(color) + ":" + text + "]";

        /// <summary>
        /// A color as people type it: a name ("red", "sky"), a hex code ("FF66FF" or "#ff66ff"), or
        /// three numbers from 0 to 255 ("255,102,255" or "255 102 255").
        /// </summary>
        public static bool TryParseColor(string text, out Color color)
        {
            color = default(Color);
            string value = (text ?? "").Trim();
            if (value.Length == 0)
                return false;
            if (NamedColors.TryGet(value, out color))
                return true;
            string hex = value.TrimStart('#');
            if (hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
            {
                color = new Color((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
                return true;
            }
            string[] parts = value.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                return false;
            byte[] channels = new byte[3];
            for (int i = 0; i < 3; i++)
                if (!byte.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out channels[i]))
                    return false;
            color = new Color(channels[0], channels[1], channels[2]);
            return true;
        }
    }
}
