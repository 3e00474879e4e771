/*
 * Draws three credit icons, and while an icon is hovered it shows a tooltip holding a coloured
 * list of names. Each tooltip is a fake item whose name is the title and whose notes are the list
 * text. Each notes string is built once on first hover and then cached. The lists use four custom
 * chat tags that EnsureRegistered adds to ChatManager before any notes are shown. Each tag carries
 * a hex colour option and maps to a snippet class here: scrambled random text, a procedurally
 * drawn flower symbol, a horizontal rule, and per-letter rainbow text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI;
using Terraria.UI.Chat;

namespace IxbeLia.Menu
{
    public static class CreditsScreen
    {
        public static void DrawThanks(SpriteBatch spriteBatch, Vector2 center, Point mouse)
        {
            // The notes contain the custom tags, so the handlers must be registered before the
            // tooltip text is parsed.
            EnsureRegistered();
            // The tooltip is set only on frames where MenuIcon.DrawItem returns true.
            if (MenuIcon.DrawItem(spriteBatch, ItemID.Heart, center, mouse, Color.White))
                ShowTooltip("Thanks", _thanksNotes ?? (_thanksNotes = BuildThanks()));
        }

        public static void DrawOriginCredits(SpriteBatch spriteBatch, Vector2 center, Point mouse)
        {
            EnsureRegistered();
            if (MenuIcon.DrawItem(spriteBatch, 2737, center, mouse, Color.White))
                ShowTooltip("Zaza Credits", _originNotes ?? (_originNotes = BuildOriginCredits()));
        }

        public static void DrawTerraAngelCredits(SpriteBatch spriteBatch, Vector2 center, Point mouse)
        {
            EnsureRegistered();
            if (MenuIcon.DrawItem(spriteBatch, 2731, center, mouse, Color.White))
                ShowTooltip("TerraAngel Credits", _terraAngelNotes ?? (_terraAngelNotes = BuildList(_terraAngelCredits)));
        }

        /// <summary>
        /// Colour of the closing symbol and name in the thanks list; Hex turns it into "FFCD96".
        /// </summary>
        private static readonly Color _paleOrange = new Color(255, 205, 150);

        /// <summary>
        /// Names and colours for the thanks list, written in this order by BuildThanks.
        /// </summary>
        private static readonly (string name, Color color)[] _thanks =
        {
            ("Helper1", new Color(255, 160, 50)),
            ("Helper2", new Color(70, 105, 255)),
            ("Helper3", new Color(150, 210, 255)),
            ("Helper4", new Color(250, 128, 114)),
            ("Helper5", new Color(255, 255, 255)),
            ("Helper6", new Color(110, 220, 110))
        };

        private static readonly (string name, Color color)[] _originCredits =
        {
            ("Friend1", Color.Orange),
            ("Friend2", new Color(129, 216, 208)),
            ("Friend3", new Color(190, 150, 255)),
            ("Friend4", new Color(255, 150, 200)),
            ("Friend5", new Color(150, 230, 110)),
            ("Friend6", new Color(255, 215, 90)),
            ("Friend7", new Color(110, 170, 255)),
            ("tML Team", new Color(225, 225, 240))
        };

        private static readonly (string name, Color color)[] _terraAngelCredits =
        {
            ("Dev1", new Color(255, 120, 120)),
            ("Dev2", new Color(255, 190, 90)),
            ("Dev3", new Color(255, 230, 110)),
            ("Dev4", new Color(150, 230, 110)),
            ("Dev5", new Color(110, 220, 210)),
            ("Dev6", new Color(110, 170, 255)),
            ("Dev7", new Color(170, 140, 255)),
            ("Dev8", new Color(240, 140, 230)),
            ("Dev9", new Color(225, 225, 240))
        };

        /// <summary>
        /// Joins the entries as bullet lines, inserting a line break only between entries, so the
        /// result has no trailing newline.
        /// </summary>
        private static string BuildList((string name, Color color)[] names)
        {
            StringBuilder sb = new StringBuilder();
            foreach ((string name, Color color) in names)
            {
                if (sb.Length > 0) sb.AppendLine();
                sb.Append("• " + ClientChat.Tint(name, color));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Marks the mouse as over the interface and fills the game's fake display item, so the
        /// game's tooltip drawing shows the title and notes.
        /// </summary>
        private static void ShowTooltip(string title, string notes)
        {
            Main.LocalPlayer.mouseInterface = true;
            Item item = Main.DisplayAndGetFakeItem((Terraria.Enums.ItemRarityColor)(-12));
            item.SetNameOverride(title);
            item.BestiaryNotes = notes;
        }

        /// <summary>
        /// Writes the colour as six uppercase hex digits RRGGBB with alpha dropped, the form
        /// ParseColor reads back from tag options.
        /// </summary>
        private static string Hex(Color color) => color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");

        /// <summary>
        /// Lazily built notes strings, null until their icon is first hovered.
        /// </summary>
        private static string _terraAngelNotes;
        private static string _thanksNotes;
        private static string _originNotes;

        /// <summary>
        /// Each name line ends with a newline, so the rainbow line, the rule and the closing symbol
        /// line follow in that order, and only the last line has no trailing newline.
        /// </summary>
        private static string BuildThanks()
        {
            StringBuilder sb = new StringBuilder();
            foreach ((string name, Color color) in _thanks)
                sb.AppendLine("• " + ClientChat.Tint(name, color));
            sb.AppendLine("• [isarainbow:You]");
            // The rule tag's text is just "-", because RuleSnippet ignores the text and draws a
            // line instead.
            sb.AppendLine("[isaline/" + Hex(new Color(120, 120, 150)) + ":-]");
            sb.Append("[isasym/" + Hex(_paleOrange) + ":❋] " + ClientChat.Tint("Claude", _paleOrange));
            return sb.ToString();
        }

        private static string BuildOriginCredits()
        {
            StringBuilder sb = new StringBuilder();
            // The origin list opens with a scrambled-text entry in crimson; later entries each
            // start on a new line.
            sb.Append("• [isarand/" + Hex(Color.Crimson) + ":676767]");
            foreach ((string name, Color color) in _originCredits)
            {
                sb.AppendLine();
                sb.Append("• " + ClientChat.Tint(name, color));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Set on the first call so the four tags are registered only once per process.
        /// </summary>
        private static bool _registered;

        private static void EnsureRegistered()
        {
            if (_registered) return;
            _registered = true;
            ChatManager.Register<ScrambledTagHandler>("isarand");
            ChatManager.Register<SymbolTagHandler>("isasym");
            ChatManager.Register<RuleTagHandler>("isaline");
            ChatManager.Register<RainbowTagHandler>("isarainbow");
        }

        /// <summary>
        /// Reads an "RRGGBB" option: "FFCD96" gives 0xFFCD96, so R = 255, G = 205 and B = 150.
        /// Non-hex or overflowing input falls back to the caller's base colour.
        /// </summary>
        private static Color ParseColor(string options, Color fallback)
        {
            if (!int.TryParse(options, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hex))
                return fallback;
            return new Color((hex >> 16) & 0xFF, (hex >> 8) & 0xFF, hex & 0xFF);
        }

        private class ScrambledTagHandler : ITagHandler
        {
            public TextSnippet Parse(string text, Color baseColor, string options)
                => new ScrambledSnippet(text.Length, ParseColor(options, baseColor));
        }

        /// <summary>
        /// Shows random characters in place of the tag text and reports a fixed size.
        /// </summary>
        private class ScrambledSnippet : TextSnippet
        {
            private const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            private readonly string _measure;

            /// <summary>
            /// The random text is fixed once the snippet is built, while _measure holds zeros sized
            /// from the original length. Length 6 gives 6 + 2 + 0 = 8 zeros, and length 10 gives 10
            /// + 2 + 1 = 13.
            /// </summary>
            public ScrambledSnippet(int length, Color color) : base(Randomize(length), color)
            {
                _measure = new string('0', length + 2 + (length - 2) / 8);
            }

            private static string Randomize(int length)
            {
                // Next(-1, 2) yields -1, 0 or 1, so six source characters become five to seven
                // random ones, never fewer than one.
                int size = System.Math.Max(1, length + Main.rand.Next(-1, 2));
                char[] c = new char[size];
                for (int i = 0; i < size; i++)
                    c[i] = Chars[Main.rand.Next(Chars.Length)];
                return new string(c);
            }

            public override bool UniqueDraw(bool justCheckingSize, out Vector2 size, SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
            {
                size = Vector2.Zero;
                // On a drawing pass it returns false and leaves drawing the random Text to the
                // caller.
                if (!justCheckingSize) return false;
                // The reported size comes from the zero string rather than the random text, so the
                // layout does not depend on how long the random output came out.
                size = FontAssets.MouseText.Value.MeasureString(L10n.T(_measure)) * scale;
                return true;
            }
        }

        /// <summary>
        /// Caches one rendered texture per text key, storing null after a failed render so that
        /// failure is not retried.
        /// </summary>
        private static class SymbolTextures
        {
            private static readonly System.Collections.Generic.Dictionary<string, Texture2D> _cache
                = new System.Collections.Generic.Dictionary<string, Texture2D>();

            public static Texture2D Get(string text)
            {
                // A cached null is returned as is, while a disposed texture falls through and is
                // rendered again.
                if (_cache.TryGetValue(text, out Texture2D cached) && (cached is null || !cached.IsDisposed))
                    return cached;
                try
                {
                    cached = Render(text);
                }
                catch (System.Exception e)
                {
                    ClientLog.LogException(e);
                    cached = null;
                }
                _cache[text] = cached;
                return cached;
            }

            /// <summary>
            /// Renders a 64×64 white shape on a transparent background, taking 4×4 samples per
            /// pixel for smooth edges.
            /// </summary>
            private static Texture2D Render(string text)
            {
                const int s = 64, n = 4;
                Color[] pixels = new Color[s * s];
                for (int y = 0; y < s; y++)
                {
                    for (int x = 0; x < s; x++)
                    {
                        int hits = 0;
                        for (int j = 0; j < n; j++)
                        {
                            for (int i = 0; i < n; i++)
                            {
                                // Sample offsets fall at 1/8, 3/8, 5/8 and 7/8 of a pixel, shifted
                                // so that (0, 0) is the texture centre.
                                float px = x + (i + 0.5f) / n - s / 2f;
                                float py = y + (j + 0.5f) / n - s / 2f;
                                for (int k = 0; k < 8; k++)
                                {
                                    // Eight petals 45° apart, with the first at -90°, pointing up
                                    // in screen coordinates; a and b are the sample's distance
                                    // along and across the petal axis.
                                    double angle = k * System.Math.PI / 4 - System.Math.PI / 2;
                                    double a = px * System.Math.Cos(angle) + py * System.Math.Sin(angle);
                                    double b = -px * System.Math.Sin(angle) + py * System.Math.Cos(angle);
                                    // Each petal runs from 7 to 31 pixels out, which leaves a
                                    // hollow centre.
                                    if (a <= 7 || a >= 31) continue;
                                    double t = (a - 7) / 24;
                                    // The half-width is 0 at both ends of the petal and peaks at
                                    // 7.5 where t^0.75 = 0.5, about t = 0.4, or 16.5 pixels from
                                    // the centre.
                                    double width = 7.5 * System.Math.Pow(System.Math.Sin(System.Math.PI * System.Math.Pow(t, 0.75)), 0.9);
                                    if (System.Math.Abs(b) <= width) { hits++; break; }
                                }
                            }
                        }
                        // Coverage becomes alpha: 8 of 16 samples inside gives 127. All four
                        // channels get this value, giving premultiplied white.
                        int alpha = hits * 255 / (n * n);
                        pixels[y * s + x] = new Color(alpha, alpha, alpha, alpha);
                    }
                }
                Texture2D texture = new Texture2D(Main.instance.GraphicsDevice, s, s);
                texture.SetData(pixels);
                return texture;
            }
        }

        private class SymbolTagHandler : ITagHandler
        {
            public TextSnippet Parse(string text, Color baseColor, string options)
                => new SymbolSnippet(text, ParseColor(options, baseColor));
        }

        /// <summary>
        /// Draws the symbol texture scaled to text height, tinted with the draw colour.
        /// </summary>
        private class SymbolSnippet : TextSnippet
        {
            private const float Height = 17f;

            public SymbolSnippet(string text, Color color) : base(text, color) { }

            public override bool UniqueDraw(bool justCheckingSize, out Vector2 size, SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
            {
                // If rendering failed, it reports zero size and returns false.
                Texture2D texture = SymbolTextures.Get(Text);
                if (texture is null)
                {
                    size = Vector2.Zero;
                    return false;
                }
                // A 64-pixel texture at scale 1 gives s ≈ 0.266 and a width of 17 + 3 pixels,
                // where the extra 3 pixels keep a gap before the next text. The height uses the
                // font's line spacing, so the line height does not change.
                float s = Height / texture.Height * scale;
                size = new Vector2(texture.Width * s + 3f * scale, FontAssets.MouseText.Value.LineSpacing * scale);
                // Drawn 2 pixels lower than the text position, so the symbol sits level with the
                // letters.
                if (!justCheckingSize)
                    spriteBatch.Draw(texture, position + new Vector2(0f, 2f * scale), null, color, 0f, Vector2.Zero, s, SpriteEffects.None, 0f);
                return true;
            }
        }

        private class RuleTagHandler : ITagHandler
        {
            public TextSnippet Parse(string text, Color baseColor, string options)
                => new RuleSnippet(ParseColor(options, baseColor));
        }

        /// <summary>
        /// Draws a 2-pixel horizontal line instead of its text.
        /// </summary>
        private class RuleSnippet : TextSnippet
        {
            public RuleSnippet(Color color) : base(" ", color)
            {
                UseRawColor = true;
            }

            public override bool UniqueDraw(bool justCheckingSize, out Vector2 size, SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
            {
                // The line width comes from measuring a fixed sample string, not from the tag
                // text.
                float width = FontAssets.MouseText.Value.MeasureString(L10n.T("   Mythos 5/5.1")).X * scale;
                size = new Vector2(width, FontAssets.MouseText.Value.LineSpacing * scale);
                // A draw colour of pure black draws nothing; otherwise the line sits on the
                // vertical middle of the line height.
                if (!justCheckingSize && !(color.R == 0 && color.G == 0 && color.B == 0))
                    spriteBatch.Draw(TextureAssets.MagicPixel.Value, new Rectangle((int)position.X, (int)(position.Y + size.Y / 2f - 2f), (int)width, 2), color);
                return true;
            }
        }

        private class RainbowTagHandler : ITagHandler
        {
            public TextSnippet Parse(string text, Color baseColor, string options)
                => new RainbowSnippet(text);
        }

        /// <summary>
        /// Draws each letter in its own hue, shifting over time; the tag's colour option is
        /// ignored.
        /// </summary>
        private class RainbowSnippet : TextSnippet
        {
            public RainbowSnippet(string text) : base(text) { }

            public override bool UniqueDraw(bool justCheckingSize, out Vector2 size, SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
            {
                DynamicSpriteFont font = FontAssets.MouseText.Value;
                size = font.MeasureString(L10n.T(Text)) * scale;
                if (justCheckingSize) return true;
                // A pure-black draw colour is used as it stands, so every letter is drawn in that
                // colour instead of in rainbow colours.
                bool fixedColor = color.R == 0 && color.G == 0 && color.B == 0;

                float x = position.X;
                for (int i = 0; i < Text.Length; i++)
                {
                    string character = Text[i].ToString();
                    // The hue is (time × 0.35 + index × 0.17) mod 1, so at time 0 the third letter
                    // has hue 0.34, and neighbouring letters stay 0.17 apart as the hue cycles.
                    Color c = fixedColor
                        ? color
                        : Main.hslToRgb((Main.GlobalTimeWrappedHourly * 0.35f + i * 0.17f) % 1f, 1f, 0.68f);
                    spriteBatch.DrawString(font, L10n.T(character), new Vector2(x, position.Y), c, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    // Each letter is placed after the measured width of the one before, because
                    // letters are drawn one at a time.
                    x += font.MeasureString(L10n.T(character)).X * scale;
                }
                return true;
            }
        }
    }
}
