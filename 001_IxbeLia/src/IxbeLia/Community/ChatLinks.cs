/*
 * Makes URLs in chat clickable. Linkify splits plain text snippets around URL matches and replaces
 * each match with a picture snippet or a LinkSnippet, then adds blank lines below any line that
 * holds a picture. Tag builds a custom [isalink/...] tag, and LinkTagHandler parses it back into a
 * labeled LinkSnippet; the handler is registered on first use. LinkSnippet draws underlined text
 * with a hover glow. On click it passes the URL to PlayVideo or opens it through Open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI.Chat;

namespace IxbeLia.Community
{
    /// <summary>
    /// Clickable links in chat.
    /// </summary>
    public static class ChatLinks
    {
        /// <summary>
        /// Both hooks are optional; if either is null, every link opens through Open.
        /// </summary>
        public static Predicate<string> IsVideoLink;
        public static Action<string> PlayVideo;

        private static bool _tagRegistered;
        private static readonly Regex _urlPattern = new Regex(
            @"\b(?:https?://|www\.)[^\s<>""\[\]]+[^\s<>""\[\].,;:!?)]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Color _linkColor = new Color(110, 185, 255);

        public static string Tag(string url, string text)
        {
            RegisterTag();
            return "[isalink/" + Uri.EscapeDataString(url) + ":" + text.Replace("]", "\\]") + "]";
        }

        public static void RegisterTag()
        {
            // The flag ensures the handler is registered only once.
            if (_tagRegistered)
                return;
            _tagRegistered = true;
            ChatManager.Register<LinkTagHandler>("isalink");
        }

        private sealed class LinkTagHandler : ITagHandler
        {
            public TextSnippet Parse(string text, Color baseColor, string options)
            {
                string url;
                // This reverses the escaping done in Tag; if unescaping throws, the raw options
                // are used as the URL.
                try { url = Uri.UnescapeDataString(options ?? ""); }
                catch { url = options ?? ""; }
                return new LinkSnippet(url, text);
            }
        }

        /// <summary>Runs over a chat message's snippets before the client draws them; a picture's
        /// link becomes its thumbnail, with empty lines below it for the thumbnail's height.</summary>
        public static void Linkify(List<List<TextSnippet>> lines)
        {
            for (int l = 0; l < lines.Count; l++)
            {
                List<TextSnippet> line = lines[l];
                bool picture = false;
                for (int s = 0; s < line.Count; s++)
                {
                    TextSnippet snippet = line[s];

                    // Only plain text: leave other snippets' own formatting alone
                    if (snippet.GetType() != typeof(TextSnippet) || string.IsNullOrEmpty(snippet.Text)
                        || snippet.Text.IndexOf('.') < 0)
                        continue;

                    MatchCollection matches = _urlPattern.Matches(snippet.Text);
                    if (matches.Count == 0)
                        continue;

                    List<TextSnippet> parts = new List<TextSnippet>();
                    int pos = 0;
                    foreach (Match match in matches)
                    {
                        // Text between matches keeps the original snippet's styling through
                        // CopyMorph.
                        if (match.Index > pos)
                            parts.Add(snippet.CopyMorph(snippet.Text.Substring(pos, match.Index - pos)));

                        bool shows = ChatImages.PictureSnippet.Shows(match.Value);
                        picture |= shows;
                        parts.Add(shows ? new ChatImages.PictureSnippet(match.Value) : new LinkSnippet(match.Value));
                        pos = match.Index + match.Length;
                    }
                    if (pos < snippet.Text.Length)
                        parts.Add(snippet.CopyMorph(snippet.Text.Substring(pos)));

                    line.RemoveAt(s);
                    line.InsertRange(s, parts);
                    s += parts.Count - 1;
                }
                // After a line with a picture, ThumbLines-1 empty lines are inserted below it.
                // Pre-incrementing l keeps the outer loop from scanning them.
                for (int room = 1; picture && room < ChatImages.ChatImages.ThumbLines; room++)
                    lines.Insert(++l, new List<TextSnippet>());
            }
        }

        public static void Open(string url)
        {
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = "https://" + url;

            try
            {
                // With UseShellExecute the system's default handler opens the URL; failures are
                // logged and shown in chat.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
                ClientChat.Error("Could not open the link: " + ex.Message);
            }
        }

        public sealed class LinkSnippet : TextSnippet
        {
            private float _glow;
            /// <summary>
            /// The value starts far in the past, so no hover counts as recent at first.
            /// </summary>
            private double _lastHover = -100.0;
            private readonly string _url;

            public string Url => _url;

            /// <summary>True when the link shows its own address rather than a label.</summary>
            public bool ShowsAddress => Text == _url;

            public LinkSnippet(string url, string label = null) : base(label ?? url, _linkColor)
            {
                _url = url;
                CheckForHover = true;
            }

            public override void OnHover()
            {
                _lastHover = Main.timeForVisualEffects;
                string hint = WatchesHere
                    ? "Click to watch it here (Shift+click: open it in your browser)"
                    : "Click to open";

                // The tooltip always shows the URL, but the click hint appears only while the chat
                // is open, since OnClick ignores clicks otherwise.
                Main.instance.MouseText(Main.drawingPlayerChat ? _url + "\n" + hint : _url + "\nOpen the chat to click links");
            }

            private bool WatchesHere => PlayVideo != null && IsVideoLink != null && IsVideoLink(_url);

            public override void OnClick()
            {
                if (!Main.drawingPlayerChat)
                    return;

                // Keeps the same click from counting again
                Main.mouseLeftRelease = false;
                SoundEngine.PlaySound(SoundID.MenuTick);

                // Holding Shift always opens the link in the browser, even for a video link.
                if (WatchesHere && !Utils.PressingShift(Main.keyState))
                    PlayVideo(_url);
                else
                    Open(_url);
            }

            public override Color GetVisibleColor() => Color;

            public override bool UniqueDraw(bool justCheckingSize, out Vector2 size, SpriteBatch spriteBatch,
                Vector2 position = default, Color color = default, float scale = 1f)
            {
                DynamicSpriteFont font = FontAssets.MouseText.Value;
                size = font.MeasureString(Text) * scale;

                if (justCheckingSize)
                    return true;

                // Only when the incoming color is near black (every channel under 20) does the
                // snippet update its glow, draw the highlight and use its own link color. Any
                // other color is drawn as given.
                if (color.R < 20 && color.G < 20 && color.B < 20)
                {
                    bool hovered = Main.timeForVisualEffects - _lastHover <= 2.0;
                    // The glow rises 0.15 per draw while the last hover is within 2 time units and
                    // falls 0.1 otherwise. From zero it takes 7 hovered draws to reach 1.
                    _glow = MathHelper.Clamp(_glow + (hovered ? 0.15f : -0.1f), 0f, 1f);

                    if (_glow > 0f)
                    {
                        // The pulse swings between 0.7 and 1.0, which scales the highlight's
                        // opacity.
                        float pulse = 0.85f + 0.15f * (float)Math.Sin(Main.timeForVisualEffects * 0.12);
                        Rectangle under = new Rectangle((int)position.X - 2, (int)(position.Y + 1 * scale),
                            (int)size.X + 4, (int)(size.Y * 0.78f));
                        spriteBatch.Draw(TextureAssets.MagicPixel.Value, under, new Color(110, 185, 255) * (0.22f * _glow * pulse));
                    }

                    // At full glow the text color is 60% of the way from the link blue to white.
                    color = Color.Lerp(_linkColor, Color.White, _glow * 0.6f);
                }

                spriteBatch.DrawString(font, Text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

                // The underline sits at 72% of the text height and is at least 1 px thick. At
                // scale 1 it is 1 px, since 1.5 is truncated, and at scale 2 it is 3 px.
                int lineY = (int)(position.Y + size.Y * 0.72f);
                spriteBatch.Draw(TextureAssets.MagicPixel.Value,
                    new Rectangle((int)position.X, lineY, (int)size.X, Math.Max(1, (int)(1.5f * scale))), color);
                return true;
            }
        }
    }
}
