using System;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Net.Pipe;
using Terraria;
using Terraria.Chat;
using Terraria.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI;
using Terraria.UI.Chat;
using System.Linq;

namespace IxbeLia.Casino;


///<summary> Casino news spread among players. </summary>
public static class CasinoNews
{
    /// <summary> Pipe channel for casino news. </summary>
    public const byte Channel = 81;

    /// <summary> Message kinds. </summary>
    private const byte BigWin = 1;

    /// <summary> Gain (in chips) from which a win gets reported to the server. </summary>
    public const long Big = 2500;

    /// <summary> Detail of a slot machine win that hit the Jackpot. </summary>
    public const int Jackpot = 1;

    /// <summary> Game numbers of the shared betting tables. </summary>
    private const int RouletteId = 4;
    private const int HorsesId = 5;

    /// <summary> Item icons shown before the lines and links. </summary>
    private const int CardsIcon = 5461;
    private const int LuckIcon = 5574;

    private static readonly Color Line = new Color(255, 214, 110);

    /// <summary> Seconds of silence between two reports coming from the same table (a spinning wheel
    /// should tell once. The Jackpot of the slot machine gets through anyway).</summary>
    private const double Quiet = 20;

    /// <summary> Seconds. Starts far back, so that the first win is told at once. </summary>
    private static double _lastTold = -100;

    /// <summary> The last line proclaimed (so that it can be clicked on). </summary>
    internal static string LastLine = "";

    /// <summary> The clickable link of a table invitation: [isatable/game.table.host:Text]. </summary>
    private sealed class TableTagHandler : ITagHandler
    {
        public TextSnippet Parse(string text, Color baseColor, string options)
        {
            // Options hold the part after the slash, game.table.host. A null becomes one empty
            // part and falls through to plain text.
            string[] v = (options ?? "").Split('.');
            // All three parts must parse as integers. Otherwise the label shows as plain text with
            // no link.
            if (v.Length == 3 && int.TryParse(v[0], out int g)
                && int.TryParse(v[1], out int t) && int.TryParse(v[2], out int h))
                return new TableSnippet(g, t, h, text);
            return new TextSnippet(text);
        }
    }

    /// <summary> A relative invitation to a casino table: click it from the chat to sit at. </summary>
    private sealed class TableSnippet : TextSnippet
    {
        private static readonly Color Link = new Color(255, 222, 120);
        private readonly int _game, _table, _host;
        /// <summary>
        /// Starts far back so that a new link never draws as hovered.
        /// </summary>
        private double _lastHover = -100;

        public TableSnippet(int game, int table, int host, string label) : base(label, Link)
        {
            _game = game;
            _table = table;
            _host = host;
            // Without this flag the chat never calls OnHover or OnClick on the snippet.
            this.CheckForHover = true;
        }

        public override void OnHover()
        {
            // UniqueDraw treats the link as hovered for two ticks after this stamp.
            _lastHover = Main.timeForVisualEffects;
            Main.instance.MouseText(L10n.T(Main.drawingPlayerChat ? "Click to sit at the table" : "Open the chat to click links"));
        }

        public override void OnClick()
        {
            // Clicks count only while the chat box is open, as the hover hint says.
            if (!Main.drawingPlayerChat) return;
            // Marks the left button as used so the same press is not taken again elsewhere.
            Main.mouseLeftRelease = false;
            SoundEngine.PlaySound(SoundID.MenuTick);
            Sit(_game, _table, _host);
        }

        public override Color GetVisibleColor() => Color;

        /// <summary> An item icon before the underlined link. </summary>
        public override bool UniqueDraw(bool justCheckingSize, out Vector2 size,
            SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
        {
            DynamicSpriteFont font = FontAssets.MouseText.Value;
            Vector2 visual = font.MeasureString(Text) * scale;
            float h = 24f * scale;
            // The width is the icon square (24 at scale 1), a 3 pixel gap and the text. At scale 1
            // with text 80 wide, that gives 107.
            size = new Vector2(h + 3f + visual.X, visual.Y);
            if (justCheckingSize) return true;

            // A near-black colour draws only the text, with no icon, highlight or underline.
            bool plain = color.R < 20 && color.G < 20 && color.B < 20;
            bool hover = Main.timeForVisualEffects - _lastHover <= 2;

            if (!plain)
            {
                if (hover)
                    spriteBatch.Draw(TextureAssets.MagicPixel.Value, new Rectangle(
                        (int) position.X - 2, (int) (position.Y + scale),
                        (int) size.X + 4, (int) (size.Y * 0.78f)), Link * 0.2f);
                color = hover ? Color.White : Link;

                int icon = (_game == RouletteId || _game == HorsesId)
                    ? LuckIcon : CardsIcon;
                // Item textures load on demand, so the icon is requested before its size is read.
                Main.instance.LoadItem(icon);
                Texture2D t = TextureAssets.Item[icon].Value;
                // Fits the icon into an h by h square and keeps its shape. A 32 by 48 texture at h
                // 24 gets k 0.5, is drawn 16 by 24 and is moved 4 right to centre it.
                float k = Math.Min(h / t.Width, h / t.Height);
                spriteBatch.Draw(t, position + new Vector2((h - t.Width * k) / 2f, 1f),
                    null, Color.White, 0f, Vector2.Zero, k, SpriteEffects.None, 0f);
            }

            Vector2 tp = position + new Vector2(h + 3f, 0);
            spriteBatch.DrawString(font, Text, tp, color, 0f, Vector2.Zero, scale,
                SpriteEffects.None, 0f);
            // The underline sits at 72% of the text height and is never thinner than one pixel.
            if (!plain)
                spriteBatch.Draw(TextureAssets.MagicPixel.Value, new Rectangle(
                    (int) tp.X, (int) (position.Y + visual.Y * 0.72f),
                    (int) visual.X, Math.Max(1, (int) (1.5f * scale))), color);
            return true;
        }
    }
    
    /// <summary> Hooks the casino news on the pipe messages (once). </summary>
    public static void Update()
    {
        // Repeated calls are harmless because the handler is added to the pipe only once.
        if (_hooked) return;
        _hooked = true;
        PipeNet.OnMessage += OnMessage;
    }
    private static bool _hooked;
    private static bool _tag;

    private static double Now => GameArt.Now;

    /// <summary> Reports it winning a handsome amount of chips: a Jackpot, all the same.
    /// On a server, the others in the game too. </summary>
    public static void Won(CasinoGame game, long amount, int detail = 0)
    {
        // Below 2500 chips, only a slot Jackpot (detail 1) is told.
        if (amount < Big && !(game == CasinoGame.Slots && detail == Jackpot)) return;
        // Within 20 seconds of the last report only a Jackpot gets through. The stamp moves only
        // when a line is actually told.
        if (Now - _lastTold < Quiet && !(game == CasinoGame.Slots && detail == Jackpot)) return;
        _lastTold = Now;

        Show(Main.LocalPlayer.name, game, amount, detail);
        // The win is shown locally first. Others get it only when this is a multiplayer client
        // with the pipe up.
        if (Main.netMode == NetmodeID.MultiplayerClient && PipeNet.Enabled && PipeNet.Ready)
        {
            // The layout is kind, game, detail, then the amount as four bytes from index 3. Game
            // and detail are cut to one byte each.
            byte[] d = new byte[7];
            d[0] = BigWin;
            d[1] = (byte) game;
            d[2] = (byte) detail;
            // The amount is capped at int.MaxValue so that it fits in four bytes.
            BitConverter.GetBytes((int) Math.Min(int.MaxValue, amount)).CopyTo(d, 3);
            PipeNet.Broadcast(Channel, d);
        }
    }

    private static void OnMessage(PipeInbound m)
    {
        // Messages shorter than the seven byte layout are dropped before any index is read.
        if (m.Channel != Channel || m.Data == null || m.Data.Length < 7) return;
        // Nothing is shown while on the main menu.
        if (m.FromPlayer == Main.myPlayer || Main.gameMenu) return; // our own one is already on screen

        if (m.Data[0] == BigWin)
            Show(GameLobby.Name(m.FromPlayer), (CasinoGame) m.Data[1],
                BitConverter.ToInt32(m.Data, 3), m.Data[2]);
    }

    private static void Show(string who, CasinoGame game, long amount, int detail)
    {
        // N0 groups thousands by the current culture, so 12500 becomes "12,500" under an English
        // culture.
        string chips = amount.ToString("N0");
        int item;
        string line;
        switch (game)
        {
            case CasinoGame.Poker:
                item = CardsIcon;
                line = L10n.F("{0} won a pot of {1} chips at a Poker table!", who, chips);
                break;
            case CasinoGame.Blackjack:
                item = CardsIcon;
                line = L10n.F("{0} won {1} chips at Blackjack!", who, chips);
                break;
            case CasinoGame.Slots:
                item = LuckIcon;
                line = detail == Jackpot
                    ? L10n.F("JACKPOT! {0} won {1} chips on the slot machine!", who, chips)
                    : L10n.F("{0} won {1} chips on the slot machine!", who, chips);
                break;
            case CasinoGame.Roulette:
                item = LuckIcon;
                line = L10n.F("{0} won {1} chips at the Roulette on number {2}!", who, chips, detail);
                break;
            case CasinoGame.Horses:
                item = LuckIcon;
                // The horse index is clamped to 0..5, so an out-of-range detail from the pipe
                // still picks a name.
                line = L10n.F("{0} won {1} chips at the races with {2}!", who, chips,
                    L10n.T(HorseRace.Names[Math.Max(0, Math.Min(5, detail))]));
                break;
            // Any other game prints nothing and leaves LastLine as it was.
            default: return;
        }
        // The [i:id] tag makes the chat draw the item icon before the line. LastLine keeps the
        // full text for TestClick.
        LastLine = "[i:" + item + "] " + line;
        Main.NewText(LastLine, Line.R, Line.G, Line.B);
    }

    /// <summary> Reports that someone sat at a table that is around. </summary>
    public static void TableOpened(int host, CasinoGame game, byte table, string stakes)
    {
        // The tag must be registered before the line reaches the chat, or the link shows as raw
        // text.
        RegisterTag();
        string who = GameLobby.Name(host);
        string text;
        if (game == CasinoGame.Roulette)
            text = L10n.F("{0} is at the Roulette: the table is shared by everyone here.", who);
        else if (game == CasinoGame.Horses)
            text = L10n.F("{0} is at the races: bet on the same horses.", who);
        else
            text = L10n.F("{0} opened a {1} table ({2}).", who, CasinoNet.GameName(game), stakes);
        // A ']' in the translated label would end the tag early, so it is removed.
        string link = L10n.T("Join the table").Replace("]", "");

        // The tag form is [isatable/game.table.host:label], which TableTagHandler reads back.
        LastLine = text + " [isatable/" + (byte) game + "." + table + "." + host + ":" + link + "]";
        Main.NewText(LastLine, Line.R, Line.G, Line.B);
    }

    /// <summary> Testing support: clicks the link of the last message as if
    /// someone did it from the chat box. </summary>
    internal static string TestClick()
    {
        // Only the first link found in the line is clicked.
        foreach (TextSnippet s in ChatManager.ParseMessage(LastLine, Color.White))
            if (s is TableSnippet k)
            {
                // OnClick ignores clicks while the chat is closed, so the flag is forced on and
                // then restored.
                bool saved = Main.drawingPlayerChat;
                Main.drawingPlayerChat = true;
                k.OnClick();
                Main.drawingPlayerChat = saved;
                return "clicked " + k.Text;
            }
        return "no link in: " + LastLine;
    }

    public static void RegisterTag()
    {
        if (_tag) return;
        _tag = true;
        ChatManager.Register<TableTagHandler>("isatable");
    }

    /// <summary> Opens the window of the game and sits at the table. </summary>
    private static void Sit(int game, int table, int host)
    {
        // Nothing opens from the main menu.
        if (Main.gameMenu) return;
        // Roulette and races are shared. The window opens even with no matching ad, and then a new
        // table starts.
        if (game == RouletteId || game == HorsesId)
        {
            bool any = BetsNet.Ads.Any(a => (byte) a.Game == game && a.Id == table);
            if (!any) ClientChat.Info(L10n.T("That table is empty now: you start a new one."));
            BetsWindow.OpenGame((CasinoGame) game);
            return;
        }
        // When already seated at this very table, only the window is reopened and there is no
        // second sit.
        if (CasinoNet.AtTable && (byte) CasinoNet.Game == game && CasinoNet.TableId == table)
        {
            CasinoWindow.OpenCards();
            return;
        }
        // The host must match too: the same game and table number from another host is a different
        // table.
        TableAd t = CasinoNet.Ads.FirstOrDefault(a => (byte) a.Game == game && a.Id == table
                                                       && a.Host == host);
        if (t == null)
        {
            ClientChat.Error(L10n.T("That table is closed."));
            return;
        }
        CasinoWindow.OpenCards();
        CasinoWindow.SitAt(t);
    }
}
