using System;
using System.Collections.Generic;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using ReLogic.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI.Chat;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Cards the server asks the client to show. A card the player switches off stays off
    /// on that server, and the choice survives a restart.
    /// </summary>
    public static class ServerPopups
    {
        /// <summary>The longest title a server card may have.</summary>
        public const int TitleLimit = 80;

        /// <summary>The longest message a server card may have.</summary>
        public const int BodyLimit = 700;

        /// <summary>The widest a card is drawn.</summary>
        private const int Width = 460;

        /// <summary>How many cards may wait at once, the oldest dropped.</summary>
        private const int MaxWaiting = 6;

        /// <summary>
        /// One server's cards: its own message, seen once unless it has changed, and the
        /// titles the player turned off.
        /// </summary>
        private sealed class SeenServer
        {
            /// <summary>The fingerprint of the last mode card shown.</summary>
            [JsonProperty("modeCard")]
            public string ModeCard;

            /// <summary>The cards the player switched off.</summary>
            [JsonProperty("hidden")]
            public List<string> Hidden = new List<string>();
        }

        /// <summary>One card, ready to draw.</summary>
        private sealed class Card
        {
            /// <summary>The heading.</summary>
            public string Title;

            /// <summary>The message.</summary>
            public string Body;

            /// <summary>Which colour.</summary>
            public PopupStyle Style;

            /// <summary>The item icon shown beside the heading.</summary>
            public int Icon;

            /// <summary>Closes itself after this many seconds, 0 while it stays.</summary>
            public int Seconds;

            /// <summary>Stops it from coming back.</summary>
            public string Key;

            /// <summary>When it appeared, so a timed card can close.</summary>
            public double ShownAt = -1;
        }

        /// <summary>Where the seen servers are remembered.</summary>
        private static string ServersPath => Path.Combine(ClientSettings.IxbeLiaFolder, "ServerCards.json");

        /// <summary>The seen servers, loaded once.</summary>
        private static Dictionary<string, SeenServer> _servers;

        /// <summary>The key of the server being played, its address and port.</summary>
        private static string ServerKey
        {
            // Surrounding spaces and letter case are ignored, so "Host" and "host " share one
            // entry; the port keeps two servers on one host apart.
            get { return (Netplay.ServerIPText ?? "").Trim().ToLowerInvariant() + ":" + Netplay.ListenPort; }
        }

        /// <summary>This server's remembered cards, made the first time it is seen.</summary>
        private static SeenServer Current
        {
            get
            {
                // The file is read once, on first use; later reads come from memory.
                if (_servers == null)
                {
                    try
                    {
                        _servers = File.Exists(ServersPath)
                            ? JsonConvert.DeserializeObject<Dictionary<string, SeenServer>>(File.ReadAllText(ServersPath))
                            : null;
                    }
                    catch (Exception exception)
                    {
                        // An unreadable file is logged and treated as empty, so the next save
                        // writes a fresh file over it.
                        ClientLog.LogException(exception);
                    }
                    // A file holding only a JSON null also lands here.
                    if (_servers == null)
                        _servers = new Dictionary<string, SeenServer>(StringComparer.OrdinalIgnoreCase);
                }
                SeenServer card;
                // A server seen for the first time gets an empty entry in memory; it is written to
                // disk only when something is remembered.
                if (!_servers.TryGetValue(ServerKey, out card))
                {
                    card = new SeenServer();
                    _servers[ServerKey] = card;
                }
                // A stored entry with "hidden": null would otherwise break Contains and Add.
                if (card.Hidden == null)
                    card.Hidden = new List<string>();
                return card;
            }
        }

        /// <summary>Writes the remembered servers out.</summary>
        private static void SaveServers()
        {
            try
            {
                // The settings folder may not exist yet on a first run.
                Directory.CreateDirectory(Path.GetDirectoryName(ServersPath));
                // The whole map is written each time. If the write fails, the choice still holds
                // in memory until the game closes.
                File.WriteAllText(ServersPath, JsonConvert.SerializeObject(_servers, Formatting.Indented));
            }
            catch (Exception exception)
            {
                ClientLog.LogException(exception);
            }
        }

        /// <summary>A short id for the text of a card, so changing it brings it back.</summary>
        private static string Fingerprint(string text)
        {
            // This is 32-bit FNV-1a over UTF-16 chars. Any change to the text, even one letter,
            // gives a new id, so an edited card shows again.
            uint hash = 2166136261u;
            string value = text ?? "";
            for (int index = 0; index < value.Length; index++)
            {
                char c = value[index];
                hash = (hash ^ c) * 16777619u;
            }
            // The result is always eight lowercase hex digits, e.g. 0x00ab12cd gives "00ab12cd".
            return hash.ToString("x8");
        }

        /// <summary>
        /// Says whether the mode sentence is new, and remembers it, so the same sentence is
        /// not shown a second time.
        /// </summary>
        public static bool FirstModeCard(string what)
        {
            // Outside netMode 1 there is no server to remember against, so every mode card counts
            // as new.
            if (Main.netMode != 1)
                return true;
            SeenServer card = Current;
            string print = Fingerprint(what);
            // If the same sentence arrives again, the file is not rewritten.
            if (card.ModeCard == print)
                return false;
            card.ModeCard = print;
            SaveServers();
            return true;
        }

        /// <summary>Whether this card was switched off.</summary>
        private static bool IsHidden(string key)
        {
            // Outside netMode 1 nothing is hidden, and Current is not touched.
            return Main.netMode == 1 && Current.Hidden.Contains(key);
        }

        /// <summary>Stops this card from coming back.</summary>
        private static void Hide(string key)
        {
            // Outside netMode 1, or with no key, nothing is remembered.
            if (Main.netMode != 1 || string.IsNullOrEmpty(key))
                return;
            SeenServer card = Current;
            // A repeat press neither duplicates the entry nor rewrites the file.
            if (!card.Hidden.Contains(key))
            {
                card.Hidden.Add(key);
                SaveServers();
            }
        }

        /// <summary>
        /// Queues a card to be shown, unless it was switched off; the oldest waiting card is
        /// dropped when too many are queued.
        /// </summary>
        public static void Show(string title, string body, PopupStyle style = PopupStyle.Info,
            int icon = 0, int seconds = 0)
        {
            // A dedicated server has no screen to draw on.
            if (Main.dedServ)
                return;
            Ensure();
            // Trimming comes before the length check. A 90-character title keeps its first 80.
            title = Clip(title, 80);
            // Carriage returns are dropped so that "\r\n" bodies split on '\n' like any other.
            body = Clip((body ?? "").Replace("\r", ""), 700);
            // A card with neither title nor body is ignored.
            if (title.Length == 0 && body.Length == 0)
                return;
            // The key is built from the clipped text and the "\n" keeps the parts apart, so title
            // "a" with body "bc" differs from title "ab" with body "c".
            string key = Fingerprint(title + "\n" + body);
            if (IsHidden(key))
                return;
            // Only waiting cards count here. The card already showing is held apart, so up to
            // seven can exist at once.
            while (_waiting.Count >= MaxWaiting)
                _waiting.Dequeue();
            // An icon id outside 1 to ItemID.Count-1 falls back to the style's icon. Seconds is
            // held to 0..600, so -5 becomes 0 (stays open) and 900 becomes 600.
            _waiting.Enqueue(new Card
            {
                Title = title,
                Body = body,
                Style = style,
                Icon = icon > 0 && icon < ItemID.Count ? icon : DefaultIcon(style),
                Seconds = Math.Max(0, Math.Min(600, seconds)),
                Key = key
            });
        }

        /// <summary>Forgets the cards waiting, when this client leaves a server.</summary>
        public static void Clear()
        {
            _waiting.Clear();
            // The showing card goes too, and it goes without the closing sound that Close plays.
            _card = null;
        }

        /// <summary>A string reduced to at most this many characters.</summary>
        private static string Clip(string text, int max)
        {
            text = (text ?? "").Trim();
            return text.Length <= max ? text : text.Substring(0, max);
        }

        /// <summary>A default icon for a colour, used when the server does not say one.</summary>
        private static int DefaultIcon(PopupStyle style)
        {
            switch (style)
            {
                case PopupStyle.Success:
                    return ItemID.LifeCrystal;
                case PopupStyle.Warning:
                    return 5328;
                case PopupStyle.Danger:
                    return 5328;
                default:
                    return 171;
            }
        }

        /// <summary>The accent a card is drawn in.</summary>
        private static Color Accent(PopupStyle style)
        {
            switch (style)
            {
                case PopupStyle.Success:
                    return new Color(110, 220, 130);
                case PopupStyle.Warning:
                    return new Color(255, 196, 80);
                case PopupStyle.Danger:
                    return new Color(255, 105, 105);
                default:
                    return new Color(110, 180, 255);
            }
        }

        /// <summary>
        /// _height is measured by the last Draw, so the first frame places the card with 140.
        /// </summary>
        private static readonly Queue<Card> _waiting = new Queue<Card>();
        private static readonly GameOverlay.Panel _panel = new GameOverlay.Panel { Layer = "server:popup" };
        private static int _height = 140;
        private static bool _registered;
        private static Card _card;

        /// <summary>Registers the card's drawing surface, once.</summary>
        private static void Ensure()
        {
            if (_registered)
                return;
            _registered = true;
            // Shown calls Next, so merely checking visibility can move the next waiting card into
            // _card. Nothing shows while on the game menu.
            MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
            {
                Layer = _panel.Layer,
                Shown = () => !Main.gameMenu && Next() != null,
                ScreenRect = () => _panel.ScreenRect,
                Draw = Draw
            });
        }

        /// <summary>The card showing, or the next one waiting.</summary>
        private static Card Next()
        {
            // A card becomes current the first time it is asked for. It stays current until
            // closed, expired or cleared.
            if (_card == null && _waiting.Count > 0)
                _card = _waiting.Dequeue();
            return _card;
        }

        /// <summary>
        /// Switches the showing card off for this server and closes it, for checking the
        /// "show once" behaviour.
        /// </summary>
        internal static void TestNever()
        {
            Card card = Next();
            if (card != null)
            {
                Hide(card.Key);
                Close();
            }
        }

        /// <summary>Closes the card, used by an in game check.</summary>
        internal static void Close()
        {
            _card = null;
            SoundEngine.PlaySound(12);
        }

        /// <summary>Draws the showing card now, used by an in game check.</summary>
        internal static void TestDraw(SpriteBatch sb, int screenW, int screenH)
        {
            Card card = Next();
            // Backdating by a second skips the first-frame sound and the slide-in, since the slide
            // ends at 0.25 s.
            if (card != null && card.ShownAt < 0)
                card.ShownAt = GameArt.Now - 1;
            // Clearing the position before and after makes the check draw at the default spot and
            // leaves no drag behind.
            _panel.Position = null;
            Draw(sb, screenW, screenH);
            _panel.Position = null;
        }

        /// <summary>Draws the card over the game.</summary>
        private static void Draw(SpriteBatch sb, int screenW, int screenH)
        {
            Card card = Next();
            if (card == null)
                return;
            // ShownAt below zero marks the first frame this card is drawn.
            if (card.ShownAt < 0)
            {
                card.ShownAt = GameArt.Now;
                SoundEngine.PlaySound(10);
                MusicPlayerWindow.BringSurfaceToFront(_panel.Layer);
            }
            double age = GameArt.Now - card.ShownAt;
            // Seconds 0 never expires. Expiry is checked before anything is drawn, so an expired
            // card never shows one last frame.
            if (card.Seconds > 0 && age > card.Seconds)
            {
                _card = null;
                return;
            }
            DynamicSpriteFont font = FontAssets.MouseText.Value;
            // Keeps a 10 px margin on narrow screens; a 400 px screen gives a 380 px card.
            int width = Math.Min(Width, screenW - 20);
            int padding = 16;
            // The card is centred 86 px from the top only until the player drags it.
            if (!_panel.Position.HasValue)
                _panel.Position = new Vector2((screenW - width) / 2f, 86);
            Rectangle bounds = GameOverlay.Place(_panel, width, _height, screenW, screenH);
            // The card slides down 14 px over its first quarter second; at 0.125 s it sits 7 px
            // above its place.
            float appear = (float)Math.Min(1, age / 0.25);
            bounds.Y -= (int)((1 - appear) * 14);
            Color accent = Accent(card.Style);
            GameOverlay.Window(sb, bounds, 34);
            MusicDrawing.Fill(sb, new Rectangle(bounds.X + 4, bounds.Y + 10, 3, bounds.Height - 20),
                accent * (0.7f + 0.3f * GameArt.Pulse(2)));
            Rectangle iconBox = new Rectangle(bounds.X + padding, bounds.Y + 14, 44, 44);
            MusicDrawing.Box(sb, iconBox, MusicPlayerWindow.PanelDarkColor * 0.9f);
            DrawItem(sb, card.Icon, new Rectangle(iconBox.X + 6, iconBox.Y + 6, 32, 32));
            int textX = iconBox.Right + 12;
            int titleWidth = bounds.Right - padding - textX;
            MusicDrawing.RawText(sb, (string.IsNullOrWhiteSpace(Main.worldName) ? L10n.T("This server") : Main.worldName).ToUpperInvariant(),
                textX, bounds.Y + 12, MusicPlayerWindow.MutedColor, 0.6f, titleWidth - 30);
            MusicDrawing.RawText(sb, card.Title, textX, bounds.Y + 29, accent, 0.92f, titleWidth - 10);
            // Each button returns once pressed, so nothing more is drawn for a closed card in this
            // frame.
            if (MusicDrawing.TextButton(sb, "server:popup:x", new Rectangle(bounds.Right - 34, bounds.Y + 10, 24, 22),
                "x", MusicPlayerWindow.PanelColor, "Close", true))
            {
                Close();
                return;
            }
            float textY = bounds.Y + 68;
            float textScale = 0.82f;
            int textPad = bounds.X + 20;
            int textMax = bounds.Width - 40;
            foreach (string rawLine in card.Body.Split('\n'))
            {
                string text = rawLine.TrimEnd();
                // A blank line adds an 8 px gap instead of a full line.
                if (text.Length == 0)
                {
                    textY += 8;
                    continue;
                }
                // A "- " or "* " line drops the marker, draws a square and indents the wrapped
                // text by 16 px.
                bool bullet = text.StartsWith("- ") || text.StartsWith("* ");
                float wrapX = textPad;
                if (bullet)
                {
                    text = text.Substring(2);
                    MusicDrawing.Fill(sb, new Rectangle(textPad + 3, (int)textY + 8, 5, 5), accent);
                    wrapX += 16;
                }
                float wrap = textPad + textMax - wrapX;
                Vector2 size = ChatManager.GetStringSize(font, text, new Vector2(textScale), wrap);
                ChatManager.DrawColorCodedStringWithShadow(sb, font, text, new Vector2(wrapX, textY),
                    new Color(226, 230, 242), 0f, Vector2.Zero, new Vector2(textScale), wrap, 1.5f);
                // Each line advances at least 20 px plus 2, even when the measured height is
                // smaller.
                textY += Math.Max(20, size.Y) + 2;
            }
            textY += 8;
            Rectangle ok = new Rectangle(bounds.Right - padding - 84, (int)textY, 84, 28);
            // Buttons are laid out right to left: each is its width plus an 8 px gap left of the
            // one before.
            Rectangle never = new Rectangle(ok.X - 156, (int)textY, 148, 28);
            Rectangle leave = new Rectangle(never.X - 118, (int)textY, 110, 28);
            if (MusicDrawing.TextButton(sb, "server:popup:ok", ok, "OK", new Color(60, 120, 80),
                _waiting.Count > 0 ? L10n.F("{0} more", _waiting.Count) : null, true))
            {
                Close();
                return;
            }
            if (MusicDrawing.TextButton(sb, "server:popup:never", never, "Don't show again",
                MusicPlayerWindow.PanelColor, "This card won't show again on this server", true))
            {
                Hide(card.Key);
                Close();
                return;
            }
            // The disconnect button is drawn only in netMode 1.
            if (Main.netMode == 1 && MusicDrawing.TextButton(sb, "server:popup:leave", leave, "Disconnect",
                new Color(120, 50, 60), "Leave this server (your character is saved, as with Save & Exit)", true))
            {
                // Waiting cards are dropped first so none carry over to the next world.
                Clear();
                SoundEngine.PlaySound(11);
                WorldGen.SaveAndQuit();
                return;
            }
            if (_waiting.Count > 0)
                MusicDrawing.RawText(sb, L10n.F("{0} more", _waiting.Count), bounds.X + padding + 2, ok.Y + 7,
                    MusicPlayerWindow.MutedColor, 0.6f, leave.X - bounds.X - padding - 8);
            // This height is used to place the card on the next frame.
            _height = ok.Bottom - bounds.Y + 14;
            if (card.Seconds > 0)
            {
                // Shows the fraction of time left; a 30 s card at 12 s fills 0.6 of the bar.
                float left = MathHelper.Clamp((float)(1 - age / card.Seconds), 0, 1);
                MusicDrawing.Fill(sb, new Rectangle(bounds.X + 10, bounds.Bottom - 6, bounds.Width - 20, 2),
                    MusicPlayerWindow.PanelDarkColor);
                MusicDrawing.Fill(sb, new Rectangle(bounds.X + 10, bounds.Bottom - 6, (int)((bounds.Width - 20) * left), 2),
                    accent * 0.8f);
            }
            // The drag strip is the top 26 px, minus 40 px on the right so the close button still
            // takes clicks.
            GameOverlay.Drag(_panel, new Rectangle(bounds.X, bounds.Y, bounds.Width - 40, 26), screenW, screenH);
        }

        /// <summary>Draws an item texture centred in a box.</summary>
        private static void DrawItem(SpriteBatch sb, int type, Rectangle box)
        {
            try
            {
                // The texture may not be loaded yet when a card first names an item.
                Main.instance.LoadItem(type);
                Texture2D texture = TextureAssets.Item[type].Value;
                Rectangle frame = Main.itemAnimations[type] != null
                    ? Main.itemAnimations[type].GetFrame(texture, -1)
                    : texture.Frame();
                // The icon is fitted to the box but enlarged at most 1.5 times; a 16×16 sprite in
                // a 32 px box draws at 24 px, not 32.
                float scale = Math.Min(1.5f, Math.Min(box.Width / (float)frame.Width, box.Height / (float)frame.Height));
                Vector2 size = new Vector2(frame.Width, frame.Height) * scale;
                sb.Draw(texture,
                    new Vector2(box.Center.X - size.X / 2, box.Center.Y - size.Y / 2),
                    frame, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
            catch
            {
                // A card still reads without its icon.
            }
        }
    }
}
