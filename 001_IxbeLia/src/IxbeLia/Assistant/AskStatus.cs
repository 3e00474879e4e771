using System;
using System.Threading;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.GameContent.UI.Chat;
using Terraria.UI.Chat;

namespace IxbeLia.Assistant;

/// <summary>
/// A chat line shown while the assistant is working. It has a spinning star, a word that changes every
/// 2.6 seconds ("Pondering...", "Noodling...") and the time and tokens spent so far. The line is removed and
/// placed again whenever it changes, so it always stays the newest line in chat. Clicking it opens Tetris.
/// </summary>
internal static class AskStatus
{
    private static readonly string[] Verbs =
    {
        "Vibing", "Pondering", "Noodling", "Cogitating", "Spelunking", "Conjuring", "Brewing", "Percolating",
        "Tinkering", "Moseying", "Wrangling", "Rummaging", "Mulling", "Simmering", "Sleuthing", "Unravelling",
        "Smelting", "status::Crafting", "Enchanting", "Shimmering", "Reforging", "Excavating", "Discombobulating",
        "Flibbertigibbeting", "Bamboozling", "Hatching", "Marinating", "Schlepping", "Finagling", "Lollygagging",
        "Puttering", "Befuddling", "Galumphing", "Mining", "Summoning", "Divining", "Whittling", "Pixelating",
        "Boulderizing", "Slime-wrangling",
    };
    private static readonly Random _random = new();

    private static ChatMessageContainer _line;
    private static Timer _timer;
    private static bool _active;
    private static bool _registered;
    private static string _verb = "Vibing";   // the current word, so the next one always differs
    private static DateTime _started = DateTime.Now;
    private static int _tokens;

    /// <summary>Tokens used so far by the work in progress.</summary>
    public static void AddTokens(int count)
    {
        // Zero and negative counts are ignored. Interlocked keeps additions made at the same time
        // from being lost.
        if (count > 0) Interlocked.Add(ref _tokens, count);
    }

    /// <summary>How long elapsed and how many tokens went into an answer: "12s" by itself when no tokens were
    /// counted, "12s · ↓ 1.2k tokens" (or "· 980 tokens" where the game's font has no arrow) otherwise.
    /// Past a minute the time reads "46m 13s".</summary>
    public static string Stats(TimeSpan elapsed, int tokens)
    {
        // Below a minute only whole seconds show. After that the minutes are truncated and the
        // seconds part is added, so 2773 seconds reads "46m 13s".
        string time = elapsed.TotalSeconds < 60
            ? ((int)elapsed.TotalSeconds) + "s"
            : (int)elapsed.TotalMinutes + "m " + elapsed.Seconds + "s";
        if (tokens <= 0) return time;
        // From 1000 up the count is shown in thousands with one decimal. The invariant culture
        // always uses a dot: 1234 gives "1.2k", while 999 stays "999".
        string count = tokens >= 1000 ? (tokens / 1000f).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "k" : tokens.ToString();
        // The arrow and its space are left out when the mouse-text font can't draw the glyph.
        string arrow = Terraria.GameContent.FontAssets.MouseText.Value.IsCharacterSupported('↓') ? "↓ " : "";
        return time + " · " + arrow + count + " tokens";
    }

    /// <summary>
    /// Resets the clock and the token count, then places the line. Calling this again while active
    /// disposes the old timer, so only one timer ever ticks.
    /// </summary>
    public static void Start()
    {
        // The tag has to be known to the chat parser before Place writes a line that uses it.
        Register();
        _active = true;
        _started = DateTime.Now;
        _tokens = 0;
        _verb = Verbs[_random.Next(Verbs.Length)];
        Place();
        _timer?.Dispose();
        // The timer fires off the main thread, so the chat change is queued to it. The _active
        // check drops ticks that were queued before Stop.
        _timer = new Timer(_ => Main.QueueMainThreadAction(() =>
        {
            if (!_active) return;
            _verb = Next();
            Place();
        }), null, 2600, 2600);
    }

    /// <summary>One step of the work, as a chat line of its own; the status line moves below it.</summary>
    public static void Detail(string text)
    {
        // The status line comes out first so the detail lands above it. It goes back as the newest
        // line only while work is active.
        Take();
        Color c = AskAssistant.MutedColor;
        Main.NewText(L10n.T(text), c.R, c.G, c.B);
        if (_active) Place();
    }

    public static void Stop()
    {
        // _active is cleared first, so a tick already queued returns without placing the line
        // again.
        _active = false;
        _timer?.Dispose();
        _timer = null;
        Take();
    }

    private static string Next()
    {
        string verb;
        // Draws again until the word differs from the current one. This relies on Verbs holding at
        // least two different words.
        do { verb = Verbs[_random.Next(Verbs.Length)]; } while (verb == _verb);
        return verb;
    }

    private static void Place()
    {
        Take();
        // Take runs before this check, so the old line is removed even when no new one can be
        // placed. In the main menu, or with another chat monitor, no line is kept.
        if (Main.gameMenu || Main.chatMonitor is not RemadeChatMonitor monitor) return;
        Color c = AskAssistant.StatusColor;
        // The word travels as the text of an isawork tag, and the color goes in its options as
        // "R,G,B". WorkTagHandler turns them back into a WorkSnippet.
        Main.NewText(L10n.T("[isawork/" + c.R + "," + c.G + "," + c.B + ":" + L10n.T(_verb) + "...]"), 255, 255, 255);
        // Keeps the message just added so Take removes exactly that one.
        _line = monitor.Newest;
    }

    private static void Take()
    {
        if (_line is not null && Main.chatMonitor is RemadeChatMonitor monitor) monitor.Remove(_line);
        _line = null;
    }

    private static void Register()
    {
        // Registers the tag once; later calls to Start skip it.
        if (!_registered)
        {
            _registered = true;
            ChatManager.Register<WorkTagHandler>("isawork");
        }
    }

    private sealed class WorkTagHandler : ITagHandler
    {
        public TextSnippet Parse(string text, Color baseColor, string options)
        {
            // the options carry the color as "R,G,B"
            var parts = (options ?? "").Split(',');
            // Needs exactly three parts that each parse as 0–255. Missing options or any other
            // form fall back to baseColor.
            Color color = parts.Length == 3
                && byte.TryParse(parts[0], out var r) && byte.TryParse(parts[1], out var g) && byte.TryParse(parts[2], out var b)
                    ? new Color(r, g, b)
                    : baseColor;
            return new WorkSnippet(text, color);
        }
    }

    private sealed class WorkSnippet : TextSnippet
    {
        public WorkSnippet(string text, Color color) : base(text, color) => CheckForHover = true;
        public override void OnHover() => Main.instance.MouseText(L10n.T("Play Tetris while you wait"), 0, 0);
        public override void OnClick()
        {
            // Marks the click as used so the game doesn't act on it too.
            Main.mouseLeftRelease = false;
            Games.Tetris.Open();
        }

        private const float IconWidth = 22f;

        public override bool UniqueDraw(bool justCheckingSize, out Vector2 size,
            SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
        {
            var font = FontAssets.MouseText.Value;
            Vector2 wordSize = font.MeasureString(L10n.T(Text)) * scale;
            // the clock and the token count follow the word, smaller, while the work goes on
            string stats = _active ? "  (" + Stats(DateTime.Now - _started, _tokens) + ")" : "";
            // The stats are drawn at 0.85 scale, so they are measured at that scale; otherwise the
            // size would come out too wide.
            float statsWidth = font.MeasureString(stats).X * scale * 0.85f;
            // an icon, then the word, then the clock
            size = new Vector2(IconWidth * scale + wordSize.X + statsWidth, wordSize.Y);
            // The size pass stops here and draws nothing.
            if (justCheckingSize) return true;

            // A dark draw color is the shadow pass: icon, word and clock are all drawn in it.
            bool achromatic = color.R < 20 && color.G < 20 && color.B < 20;
            Color accent = achromatic ? color : Color;
            // the star: pales and brightens and turns
            double timer = Main.timeForVisualEffects;
            // Ranges from 0.72 to 1.0, so at scale 1 each arm is between 5.04 and 7 pixels long.
            float pulse = 0.72f + 0.28f * (float)Math.Sin(timer * 0.11);   // about one cycle per second
            Vector2 center = position + new Vector2(9f * scale, wordSize.Y * 0.42f);
            float arm = 7f * scale * pulse;
            float spin = (float)(timer * 0.02);    // ~5s per revolution
            // four bars 45° apart make an eight-pointed sparkle
            for (int i = 0; i < 4; i++)
            {
                float angle = spin + i * (float)(Math.PI / 4);
                // A 1×1 pixel with its origin at the center, stretched to arm*2 in length. The
                // thickness never drops below 1.5.
                spriteBatch.Draw(TextureAssets.MagicPixel.Value, center, new Rectangle(0, 0, 1, 1), accent,
                    angle, new Vector2(0.5f, 0.5f), new Vector2(arm * 2, Math.Max(1.5f, 2.4f * scale * pulse)), SpriteEffects.None, 0f);
            }
            spriteBatch.DrawString(font, L10n.T(Text), position + new Vector2(IconWidth * scale, 0),
                accent, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            if (stats.Length > 0)
            {
                Color muted = achromatic ? color : new Color(150, 150, 160);   // gray, not the word's color
                // Drawn right after the word and slightly lower, at the smaller scale it was
                // measured with.
                spriteBatch.DrawString(font, stats,
                    position + new Vector2(IconWidth * scale + wordSize.X, wordSize.Y * 0.08f),
                    muted, 0f, Vector2.Zero, scale * 0.85f, SpriteEffects.None, 0f);
            }
            return true;
        }
    }
}
