/*
 * Draws and drives the casino overlay. It is one floating panel, registered once with the music
 * player's surface list, and each frame it shows the Bets page, a poker table, a blackjack table
 * or the lobby, depending on BetsPage and which table CasinoNet currently holds. Table changes
 * arrive through CasinoNet's PokerChanged and BlackjackChanged events. OnPoker and OnBlackjack
 * compare the old and new snapshots and queue Flight records. The draw methods then read those
 * flights and the _arrive landing times to hide cards until they land, flip them over, and steer
 * the Moon Lord's gaze and hands. Slots are string keys such as "hole:2:0", built by the event
 * handlers and parsed by each table's Where function, so the two sides must agree. Update must run
 * every frame; input is read during drawing and sent on through CasinoNet.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Identity;
using IxbeLia.Languages;
using IxbeLia.Music;
using IxbeLia.Net.Pipe;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Casino
{
/// <summary>
/// The casino: Texas Hold'em and blackjack dealt by the Moon Lord, against computer players
/// or with other IxbeLia players at a posted table, and the Bets page beside them.
/// The cards and chips are drawn, never images.
/// </summary>
public static class CasinoWindow
{
    /// <summary>
    /// Item id drawn by ItemIcon in the header and on the Cards tab; BetsIconItem takes its place
    /// while BetsPage is set.
    /// </summary>
    public const int IconItem = 5461;
    private const int BetsIconItem = 5574;

    /// <summary>
    /// Holds the window's placement. Its Layer string also names the floating surface registered in
    /// Ensure and the one Open brings to the front.
    /// </summary>
    private static readonly GameOverlay.Panel _panel = new GameOverlay.Panel { Layer = "games:casino" };
    /// <summary>
    /// Set by Ensure, so the surface and the two CasinoNet handlers are added only once, however
    /// often Open or Update call it.
    /// </summary>
    private static bool _registered;
    /// <summary>
    /// Controls visibility only: Close clears it but leaves any seat at a table and the networking
    /// running.
    /// </summary>
    private static bool _open;
    /// <summary>
    /// Height of the title strip; Draw starts the body below it, and DrawHeader lays its controls
    /// inside it.
    /// </summary>
    private const int HeaderH = 48;
    /// <summary>
    /// Scale of the Moon Lord on both tables. HandOnScreen is given the same value, so the shoe and
    /// the tray line up with his hands.
    /// </summary>
    private const float DealerScale = 0.22f;

    // A card slot with no card in it.
    private const byte NoCard = 255;

    // The boards the casino keeps among the global scores.
    private const byte PokerBoard = 6, BlackjackBoard = 7, BetsBoard = 8;
    /// <summary>
    /// Casino board scores are stored offset by this amount, so the net result is Score minus
    /// ScoreBase: a stored 100250 shows as +250, and 99800 as -200.
    /// </summary>
    private const long ScoreBase = 100000;

    // Poker moves, as the table numbers them.
    private const byte PokerFold = 1, PokerCheck = 2, PokerCall = 3, PokerBet = 4, PokerRaise = 5, PokerAllIn = 6;

    // Blackjack moves, which are also the plays the best-play table picks from.
    private const byte BlackjackBet = 1, BlackjackHit = 2, BlackjackStand = 3, BlackjackDouble = 4, BlackjackSplit = 5;

    // How a blackjack hand went.
    private const byte ResultNone = 0, ResultLose = 1, ResultPush = 2, ResultWin = 3, ResultNatural = 4;

    private static readonly Color Muted = new(214, 196, 170);

    /// <summary>
    /// Button colours follow meaning: green to play, call or hit, red to fold, stand or leave, gold
    /// for betting and doubling, blue for split, plain for neutral choices.
    /// </summary>
    private static readonly Color GreenButton = new(44, 120, 70);
    private static readonly Color RedButton = new(140, 40, 46);
    private static readonly Color GoldButton = new(150, 106, 34);
    private static readonly Color BlueButton = new(52, 72, 140);
    private static readonly Color PlainButton = new(44, 50, 88);

    /// <summary>
    /// Index into BigBlinds picked in the lobby's Blinds row; 1 starts it at blinds of 25/50.
    /// </summary>
    private static int _pokerStake = 1;
    /// <summary>
    /// Index into MinBets picked in the lobby's blackjack row; 1 means bets from 50.
    /// </summary>
    private static int _bjStake = 1;
    /// <summary>
    /// Count of computer rivals for a poker table, 1 to 5; the Rivals row shows it as an index one
    /// lower.
    /// </summary>
    private static int _bots = 3;

    /// <summary>
    /// Big blind for each stake level; the small blind is shown as half of it, so level 0 reads
    /// 5/10.
    /// </summary>
    private static readonly int[] BigBlinds = { 10, 50, 200, 1000 };
    /// <summary>
    /// Blackjack minimum bet for each stake level; buy-ins and the chip buttons are multiples of
    /// it.
    /// </summary>
    private static readonly int[] MinBets = { 10, 50, 200, 1000 };

    /// <summary>Whether the Bets page is showing instead of the card games.</summary>
    internal static bool BetsPage;

    /// <summary>
    /// Shortcuts so this window shares CasinoArt's palette.
    /// </summary>
    private static Color Cream => CasinoArt.Cream;
    private static Color Gold => CasinoArt.Gold;

    /// <summary>
    /// True while the window should draw; the surface's Shown callback also hides it on the title
    /// menu.
    /// </summary>
    public static bool IsOpen => _open;

    /// <summary>
    /// Shows the window during play and is ignored on the title menu. A play is counted only when
    /// the window goes from closed to open, while CasinoWallet.Load runs on every call.
    /// </summary>
    public static void Open()
    {
        if (Main.gameMenu)
            return;

        // Ensure must come first: the surface has to be registered before it can be brought to the
        // front.
        Ensure();
        if (!_open)
            Games.GamePlays.Count(Games.GamePlays.Casino);

        _open = true;
        CasinoWallet.Load();
        // Raises this panel above the other floating surfaces, so a reopened window is not buried
        // under them.
        MusicPlayerWindow.BringSurfaceToFront(_panel.Layer);
    }

    /// <summary>
    /// Hides the window only; a seat at a table is kept, as the close button's tooltip tells the
    /// player.
    /// </summary>
    public static void Close() => _open = false;

    /// <summary>
    /// Sets the page before opening, so the first drawn frame already shows the chosen page.
    /// </summary>
    public static void OpenCards()
    {
        BetsPage = false;
        Open();
    }

    public static void OpenBets()
    {
        BetsPage = true;
        Open();
    }

    /// <summary>Sit at one of the posted tables, with a sensible amount in front of you.</summary>
    internal static void SitAt(TableAd ad)
    {
        // Poker brings up to 100 big blinds and at least 20; blackjack up to 40 minimum bets and
        // at least 5. With a big blind of 50 and 3,000 free chips, poker gets BuyIn(5000, 1000),
        // which is 3,000.
        int buyIn = ad.Game == CasinoGame.Poker
            ? BuyIn(ad.Stake * 100, ad.Stake * 20)
            : BuyIn(ad.Stake * 40, ad.Stake * 5);
        CasinoNet.JoinTable(ad, buyIn);
    }

    /// <summary>
    /// Draws one frame directly, without the surface or the open check.
    /// </summary>
    internal static void TestDraw(SpriteBatch sb, int screenW, int screenH) => Draw(sb, screenW, screenH);

    /// <summary>
    /// Registers the floating surface and subscribes to table changes, once. The Shown callback
    /// re-reads _open every frame, so later Open and Close calls need no new registration.
    /// </summary>
    private static void Ensure()
    {
        if (_registered)
            return;
        _registered = true;

        MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
        {
            Layer = _panel.Layer,
            Shown = () => _open && !Main.gameMenu,
            ScreenRect = () => _panel.ScreenRect,
            Draw = Draw,
        });

        // These handlers queue the dealing animations. Without them no flight is queued, and
        // Arrived treats every slot as landed, so cards would simply appear.
        CasinoNet.PokerChanged += OnPoker;
        CasinoNet.BlackjackChanged += OnBlackjack;
    }

    /// <summary>
    /// Per-frame tick, run whether or not the window is open: it drives the table and bets
    /// networking, the news, the bets page and the casino music, which is told whether the window
    /// is open.
    /// </summary>
    public static void Update()
    {
        CasinoNet.Update();
        BetsNet.Update();
        CasinoNews.Update();
        BetsWindow.Update();
        CasinoMusic.Update(_open);

        // Sitting at a table needs the window registered, even if it was never opened.
        if (CasinoNet.AtTable && !_registered)
            Ensure();
    }

    /// <summary>Picks the window's batch back up after a seated player has been drawn.</summary>
    internal static void Resume(SpriteBatch sb) => sb.Begin(SpriteSortMode.Deferred,
        BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, GameArt.Raster, null, Main.UIScaleMatrix);

    /// <summary>
    /// Draws one frame: sizes and places the panel, draws the header, then one body view, and last
    /// handles dragging. DrawHeader returns true when the close icon was clicked, and then nothing
    /// else is drawn that frame.
    /// </summary>
    private static void Draw(SpriteBatch sb, int screenW, int screenH)
    {
        // The panel is at most 980 by 680 and shrinks to keep a 10-pixel margin on small screens:
        // on a 900-wide screen it is 880 wide.
        int w = Math.Min(980, screenW - 20);
        int h = Math.Min(680, screenH - 20);
        Rectangle r = GameOverlay.Place(_panel, w, h, screenW, screenH);

        GameOverlay.Window(sb, r, HeaderH);
        GameOverlay.Grip(sb, r);

        if (DrawHeader(sb, r))
            return;

        // The body starts 4 pixels under the header and keeps 10 pixels clear at each side and at
        // the bottom.
        Rectangle body = new Rectangle(r.X + 10, r.Y + HeaderH + 4, r.Width - 20, r.Height - HeaderH - 14);
        // Any exception from a body view is passed to ClientLog.LogOnce instead of leaving the
        // draw call, so the drag handling below still runs that frame.
        try
        {
            // The order sets the priority: the Bets page beats a table, and a poker table beats
            // blackjack if both are set. The lobby shows only when there is neither.
            if (BetsPage)
                BetsWindow.Draw(sb, body);
            else if (CasinoNet.Poker != null)
                DrawPoker(sb, body, CasinoNet.Poker);
            else if (CasinoNet.Blackjack != null)
                DrawBlackjack(sb, body, CasinoNet.Blackjack);
            else
                DrawLobby(sb, body);
        }
        catch (Exception ex)
        {
            ClientLog.LogOnce(ex);
        }

        // The drag strip stops 240 pixels short of the right edge, so the chip pill and the
        // buttons at the far right sit outside it.
        GameOverlay.Drag(_panel, new Rectangle(r.X, r.Y, r.Width - 240, 44), screenW, screenH);
    }

    /// <summary>An item's icon exactly as the inventory and recipes draw it.</summary>
    private static void ItemIcon(SpriteBatch sb, int item, Rectangle area)
    {
        // The item texture is loaded on demand before its asset is read. Animated items use their
        // current frame rather than the whole sheet.
        Main.instance.LoadItem(item);
        Texture2D texture = Terraria.GameContent.TextureAssets.Item[item].Value;
        Rectangle frame = Main.itemAnimations[item] != null
            ? Main.itemAnimations[item].GetFrame(texture) : texture.Bounds;

        MusicDrawing.Icon(sb, texture, frame, area, Color.White, 2f);
    }

    // ------------------------------------------------------------------
    // header
    // ------------------------------------------------------------------

    /// <returns>true when the window was closed</returns>
    private static bool DrawHeader(SpriteBatch sb, Rectangle r)
    {
        ItemIcon(sb, BetsPage ? BetsIconItem : IconItem,
            new Rectangle(r.X + 12, r.Y + 8, 32, 32));

        // Title and subtitle follow the same priority as the body: Bets page, then poker, then
        // blackjack, then the lobby.
        string title, sub;
        if (BetsPage)
            BetsWindow.Titles(out title, out sub);
        else if (CasinoNet.Poker != null)
        {
            PokerTable t = CasinoNet.Poker;
            title = "Texas Hold'em";
            // The subtitle pairs the stakes with who runs the table, as given by HostLine.
            sub = L10n.F("Blinds {0}/{1}", t.SmallBlind.ToString("N0"), t.BigBlind.ToString("N0"))
                + "   " + HostLine();
        }
        else if (CasinoNet.Blackjack != null)
        {
            BlackjackTable t = CasinoNet.Blackjack;
            title = "Blackjack";
            sub = L10n.F("Bets {0} to {1}", t.MinBet.ToString("N0"), t.MaxBet.ToString("N0"))
                + "   " + HostLine();
        }
        else
        {
            title = L10n.T("Casino");
            sub = L10n.T("Dealt by the Moon Lord");
        }

        // Text width is capped at the panel width minus 610, so the title stops short of the tabs
        // and buttons on the right.
        MusicDrawing.RawText(sb, title, r.X + 52, r.Y + 7, Gold, 0.92f, r.Width - 610);
        MusicDrawing.RawText(sb, sub, r.X + 52, r.Y + 28, Muted, 0.62f, r.Width - 610);

        // Each tab is drawn active while its page shows, and clicking the active tab does nothing.
        Tab(sb, "casino:tabcards", new Rectangle(r.Right - 500, r.Y + 10, 96, 28), "Cards",
            IconItem, !BetsPage, OpenCards);
        Tab(sb, "casino:tabbets", new Rectangle(r.Right - 400, r.Y + 10, 96, 28), "Bets",
            BetsIconItem, BetsPage, OpenBets);

        // Free is the wallet money not at a table; the hover text adds the amount that is on the
        // table.
        Rectangle pill = CasinoArt.Pill(sb, new Vector2(r.Right - 250, r.Y + 24),
            CasinoWallet.Free.ToString("N0"), Gold, 0.74f);
        if (MusicPlayerWindow.MouseIn(pill))
            MusicDrawing.Hover("casino:chips", L10n.F("Your chips. {0} more are at the table.",
                CasinoWallet.OnTable.ToString("N0")));

        int xb = r.Right - 34;
        // BareIcon is true on a click. Returning true then makes Draw skip the body for this
        // frame.
        if (MusicDrawing.BareIcon(sb, "casino:close", new Rectangle(xb, r.Y + 14, 17, 18),
            MusicDrawing.Tex("Images/MapDeath"), null,
            CasinoNet.AtTable ? "Close the window (you stay at the table)" : "Close", Color.White))
        {
            Close();
            return true;
        }

        if (BetsPage)
        {
            // Back to the games is the way out of a wager; going while one is open hands
            // the chips back, so the button is locked until it is settled.
            if (BetsWindow.Page != default)
            {
                // Each extra header button takes the next 112-pixel slot to the left of the close
                // icon.
                xb -= 112;
                // The last argument enables the button only while BetsWindow.CanLeave allows it.
                if (CasinoArt.Button(sb, "casino:betsback", new Rectangle(xb, r.Y + 10, 104, 28),
                    "Back", RedButton, "Back to the games (chips not played yet come back)",
                    BetsWindow.CanLeave))
                    BetsWindow.BackToLobby();
            }
        }
        else if (CasinoNet.AtTable)
        {
            xb -= 112;
            // CasinoNet.Close(false) gets up from the table; chips in a hand being played are
            // lost, as the tooltip says.
            if (CasinoArt.Button(sb, "casino:leave", new Rectangle(xb, r.Y + 10, 104, 28),
                "Leave table", RedButton,
                "Get up: your chips go back to your wallet (what's in a hand you're playing is lost)"))
                CasinoNet.Close(false);
        }

        return false;
    }

    /// <summary>
    /// Draws a page tab whose fill and border brighten when active or hovered. A click on an
    /// inactive tab clears MusicPlayerWindow.Clicked before calling open, so no later control
    /// reacts to the same click.
    /// </summary>
    private static void Tab(SpriteBatch sb, string id, Rectangle r, string label, int item,
        bool on, Action open)
    {
        bool over = MusicPlayerWindow.MouseIn(r);
        GameOverlay.MenuPanel(sb, r, on ? new Color(70, 80, 150) : over ? new Color(46, 54, 104) : new Color(30, 36, 70),
            on ? Gold : over ? Gold * 0.5f : new Color(10, 12, 24));
        ItemIcon(sb, item, new Rectangle(r.X + 6, r.Y + 4, 20, 20));
        MusicDrawing.RawText(sb, L10n.T(label), r.X + 32, r.Y + 5,
            on ? Color.White : Cream * 0.8f, 0.7f, r.Width - 38);

        if (over)
        {
            MusicDrawing.Hover(id, null);
            if (MusicPlayerWindow.Clicked && !on)
            {
                MusicPlayerWindow.Clicked = false;
                SoundEngine.PlaySound(SoundID.MenuTick);
                open();
            }
        }
    }

    /// <summary>
    /// Who runs the table: the computer when CasinoNet is not open to others, "your table" when
    /// this player hosts, otherwise the host's name.
    /// </summary>
    private static string HostLine()
    {
        if (!CasinoNet.Open)
            return L10n.T("with the computer");
        return CasinoNet.Hosting ? L10n.T("your table") : L10n.F("{0}'s table", GameLobby.Name(CasinoNet.Host));
    }

    /// <summary>Where the Moon Lord is looking: the direction from his eye to a point.</summary>
    private static Vector2 LookAt(Vector2 core, Vector2 at)
    {
        // The eye is taken to be 90 pixels above the core point. Targets within one pixel of it
        // give zero, so the gaze does not spin around at the eye itself.
        Vector2 v = at - (core + new Vector2(0f, -90f));
        return v.LengthSquared() > 1f ? Vector2.Normalize(v) : Vector2.Zero;
    }

    // ------------------------------------------------------------------
    // lobby: both games, and the tables anyone decided to open
    // ------------------------------------------------------------------

    private static void DrawLobby(SpriteBatch sb, Rectangle body)
    {
        // The lobby puts the Moon Lord with a table on the left, the wallet under him, and the two
        // game cards and the open tables on the right.
        CasinoArt.Room(sb, body, 0.46f);

        // The Moon Lord on the left, overlapping his own table a little so he reads as
        // standing behind it.
        Rectangle card = new Rectangle(body.X + 10, body.Y + 8, 320, 252);
        Vector2 moon = new Vector2(card.Center.X, card.Y + 158);
        // The right hand drifts between 0 and 60 pixels sideways on a sine with a period of about
        // two seconds, held 250 pixels up.
        float sway = (float)Math.Sin(GameArt.Now * 3.2);
        // In the lobby the Moon Lord follows the mouse pointer.
        Vector2 look = LookAt(moon, new Vector2(MusicPlayerWindow.MousePoint.X, MusicPlayerWindow.MousePoint.Y));
        CasinoArt.MoonLord(sb, moon, 0.20f, Vector2.Zero,
            new Vector2(30f + sway * 30f, -250f), 0, 0, look);

        // A table in front of him, with two cards and some chips on it.
        Rectangle felt = new Rectangle(card.X - 4, card.Y + 186, card.Width + 8, 66);
        CasinoArt.Table(sb, felt, new Color(44, 150, 90), new Color(24, 98, 58));
        // Cards and chips are drawn between GameArt.Sharp and GameArt.Smooth, like the other card
        // and chip drawing in this window.
        GameArt.Sharp(sb);
        CasinoArt.Card(sb, new Vector2(card.Center.X - 62, card.Y + 202), 0.7f, 12, true);
        CasinoArt.Card(sb, new Vector2(card.Center.X - 32, card.Y + 204), 0.7f, 24, true);
        CasinoArt.Chips(sb, new Vector2(card.Center.X + 54, card.Y + 236), 1630, 1f, 5);
        GameArt.Smooth(sb);

        // The wallet fills the space under the lobby card, down to 10 pixels above the body's
        // bottom.
        DrawWallet(sb, new Rectangle(body.X + 10, card.Bottom + 10, 320, body.Bottom - card.Bottom - 20));

        Rectangle open = new Rectangle(card.Right + 14, body.Y + 8,
            body.Right - card.Right - 24, body.Height - 18);

        // The poker card is 196 pixels tall and the blackjack card 16 less. The open tables list
        // takes whatever height is left, which DrawTables may find too small.
        int gameH = 196;
        DrawPokerCard(sb, new Rectangle(open.X, open.Y, open.Width, gameH));
        DrawBlackjackCard(sb, new Rectangle(open.X, open.Y + gameH + 10, open.Width, gameH - 16));

        int tablesY = open.Y + gameH * 2 + 4;
        DrawTables(sb, new Rectangle(open.X, tablesY, open.Width, open.Bottom - tablesY));
    }

    /// <summary>The wallet panel, on its own, for the Bets page - the two are the same money.</summary>
    internal static void DrawWalletPanel(SpriteBatch sb, Rectangle r) => DrawWallet(sb, r);

    /// <summary>
    /// Draws the chip total, its breakdown and the boards. The running y is shared with the local
    /// Line function, which moves it down 19 pixels per row, so the calls below must stay in
    /// display order.
    /// </summary>
    private static void DrawWallet(SpriteBatch sb, Rectangle r)
    {
        GameOverlay.MenuPanel(sb, r, new Color(26, 32, 66) * 0.95f, new Color(8, 10, 22));
        int y = r.Y + 12;

        void Line(string label, long value, string tip, bool signed)
        {
            // Signed rows get a + for gains and are coloured by sign, while unsigned rows stay
            // cream. A PokerNet of -1,200 shows in red; 0 stays cream.
            string text = (signed && value > 0 ? "+" : "") + value.ToString("N0");
            Color color = !signed || value == 0 ? Cream : value > 0 ? CasinoArt.SoftGreen : CasinoArt.SoftRed;

            MusicDrawing.RawText(sb, L10n.T(label), r.X + 14, y, Cream * 0.8f, 0.62f, 0);
            float width = MusicDrawing.Measure(text, 0.66f);
            MusicDrawing.RawText(sb, text, r.Right - 14 - width, y, color, 0.66f, 0);

            // The hover id includes the label, so each row keeps its own tooltip.
            if (tip != null && MusicPlayerWindow.MouseIn(new Rectangle(r.X + 8, y - 2, r.Width - 16, 18)))
                MusicDrawing.Hover("casino:wallet:" + label, L10n.T(tip));
            y += 19;
        }

        MusicDrawing.RawText(sb, L10n.T("Your chips"), r.X + 14, y, Muted, 0.64f, 0);

        GameArt.Sharp(sb);
        // Total is a long; it is clamped to int.MaxValue before being passed to Chips.
        CasinoArt.Chips(sb, new Vector2(r.Right - 52, y + 42), (int)Math.Min(int.MaxValue, CasinoWallet.Total), 1.15f, 6);
        GameArt.Smooth(sb);

        y += 18;
        MusicDrawing.RawText(sb, CasinoWallet.Total.ToString("N0"), r.X + 14, y, Gold, 1.25f);
        y += 38;

        Line("From your games", CasinoWallet.FromGames,
            "Every point you have on the global board (the casino aside) is 2 chips, plus 1,000 to start.", false);
        Line("Poker", CasinoWallet.PokerNet, null, true);
        Line("Blackjack", CasinoWallet.BlackjackNet, null, true);
        Line("Bets", CasinoWallet.BetsChips, null, true);
        Line("Gifts from the house", CasinoWallet.Gifts,
            "When you run out, the house always gives you a small lot.", false);

        y += 8;
        MusicDrawing.Fill(sb, new Rectangle(r.X + 12, y, r.Width - 24, 2), Color.Black * 0.3f);
        y += 10;

        // Rows matching the local identity get the accent colour.
        ulong me = ClientIdentity.Id;
        // Two columns share the inner width, after 14-pixel margins on each side.
        int half = (r.Width - 28) / 2;
        int boardY = y;

        // The Bets board on the Bets page, otherwise the Poker and Blackjack boards side by side.
        var boards = BetsPage
            ? new[] { (BetsBoard, L10n.T("Bets")) }
            : new[] { (PokerBoard, L10n.T("Poker")), (BlackjackBoard, L10n.T("Blackjack")) };

        // column puts each board in the left or the right half. The Bets page has one board, which
        // leaves the right half for the wager record below.
        int column = 0;
        foreach ((byte game, string heading) in boards)
        {
            int x = r.X + 14 + column * half;
            int by = boardY;

            MusicDrawing.RawText(sb, heading, x, by, Gold, 0.66f);
            by += 20;

            List<ScoreEntry> board = Scores.Ranking(game);
            // Only the top three are listed; a lower rank gets a separate "You" line.
            for (int i = 0; i < Math.Min(3, board.Count); i++)
            {
                ScoreEntry entry = board[i];
                // Removing ScoreBase turns the stored score into a net gain or loss.
                long net = entry.Score - ScoreBase;
                Color who = entry.Id == me ? MusicPlayerWindow.AccentColor : Cream * 0.85f;

                MusicDrawing.RawText(sb, (i + 1) + ". " + entry.Name, x, by, who, 0.58f, half - 56);
                string value = (net > 0 ? "+" : "") + net.ToString("N0");
                // Values are right-aligned to the column edge; here zero counts as green, while
                // the wallet rows above show zero in cream.
                MusicDrawing.RawText(sb, value, x + half - 8 - MusicDrawing.Measure(value, 0.58f),
                    by, net >= 0 ? CasinoArt.SoftGreen : CasinoArt.SoftRed, 0.58f);
                by += 17;
            }
            if (board.Count == 0)
                MusicDrawing.RawText(sb, "-", x, by, Muted, 0.58f);

            // A rank past the three listed gets its own line at the position a fourth row would
            // take.
            int myRow = Scores.RankOf(game, me);
            if (myRow > 3)
                MusicDrawing.RawText(sb, L10n.F("You: #{0}", myRow), x,
                    boardY + 20 + 3 * 17, MusicPlayerWindow.AccentColor, 0.58f);

            column++;
        }

        // On the Bets page, your own record of wagers beside the board.
        if (BetsPage)
        {
            int x = r.X + 14 + half;
            int by = boardY;

            MusicDrawing.RawText(sb, L10n.T("Your games"), x, by, Gold, 0.66f);
            by += 20;
            // The wager record uses the board's row height and right alignment.
            foreach ((string label, int value, Color color) in new[]
            {
                ("Won", CasinoWallet.BetsWins, CasinoArt.SoftGreen),
                ("Lost", CasinoWallet.BetsLosses, CasinoArt.SoftRed),
                ("Even", CasinoWallet.BetsEven, Cream),
            })
            {
                MusicDrawing.RawText(sb, L10n.T(label), x, by, Cream * 0.85f, 0.58f);
                string text = value.ToString("N0");
                MusicDrawing.RawText(sb, text, x + half - 8 - MusicDrawing.Measure(text, 0.58f), by, color, 0.58f);
                by += 17;
            }
        }

        // Opens the board list at the Bets board or at the Poker board, matching the page.
        if (CasinoArt.Button(sb, "casino:scores", new Rectangle(r.X + 14, r.Bottom - 42, r.Width - 28, 30),
            "Boards", PlainButton, BetsPage ? "The Bets and global boards" : "The Poker, Blackjack and global boards"))
            Hub.HubGames.ShowBoard(BetsPage ? BetsBoard : PokerBoard);
    }

    /// <summary>One row of choices; returns the y of the next row.</summary>
    private static int Choice(SpriteBatch sb, string id, string label, string[] labels,
        int current, int x, int y, Action<int> set)
    {
        // The label column is 86 pixels wide. Buttons follow, each as wide as its text plus 22,
        // with 4-pixel gaps.
        MusicDrawing.RawText(sb, L10n.T(label), x, y + 6, Muted, 0.62f);
        int cx = x + 86;
        for (int i = 0; i < labels.Length; i++)
        {
            int w = (int)MusicDrawing.Measure(labels[i], 0.7f) + 22;
            Rectangle r = new Rectangle(cx, y, w, 26);
            // current is an index into labels; an index outside the range simply highlights
            // nothing.
            bool on = i == current;
            bool over = MusicPlayerWindow.MouseIn(r);

            GameOverlay.MenuPanel(sb, r,
                on ? new Color(70, 80, 150) : over ? new Color(46, 54, 104) : new Color(30, 36, 70),
                on ? Gold : over ? Gold * 0.5f : new Color(10, 12, 24));
            MusicDrawing.RawText(sb, labels[i], r.X + 11, r.Y + 5,
                on ? Color.White : Cream * 0.8f, 0.7f);

            if (over)
            {
                MusicDrawing.Hover(id + ":" + i, null);
                // The click is cleared before set runs, so a control drawn later in this frame
                // does not also take it.
                if (MusicPlayerWindow.Clicked)
                {
                    MusicPlayerWindow.Clicked = false;
                    set(i);
                    SoundEngine.PlaySound(SoundID.MenuTick);
                }
            }
            cx += w + 4;
        }

        // Rows are 26 pixels tall with a 6-pixel gap.
        return y + 32;
    }

    private static void DrawPokerCard(SpriteBatch sb, Rectangle r)
    {
        GameOverlay.MenuPanel(sb, r, new Color(30, 38, 76) * 0.95f, new Color(10, 12, 24));

        Rectangle art = new Rectangle(r.X + 10, r.Y + 10, 170, r.Height - 20);
        GameOverlay.MenuPanel(sb, art, new Color(30, 120, 74), new Color(8, 10, 22));

        // A royal flush, fanned.
        GameArt.Sharp(sb);
        // Cards step 26 pixels to the right, and Math.Abs(i - 2) * 6 drops the outer cards so the
        // middle one stands highest: drops of 12, 6, 0, 6 and 12.
        byte[] royal = { 8, 9, 10, 11, 12 };
        for (int i = 0; i < royal.Length; i++)
            CasinoArt.Card(sb, new Vector2(art.X + 10 + i * 26, art.Y + 22 + Math.Abs(i - 2) * 6),
                1f, (byte)(royal[i] + 13), true);
        CasinoArt.Chips(sb, new Vector2(art.Center.X, art.Bottom - 12), 2630, 1.2f, 5);
        GameArt.Smooth(sb);

        int x = art.Right + 16;
        MusicDrawing.RawText(sb, "Texas Hold'em", x, r.Y + 10, Gold, 0.92f);
        int y = r.Y + 40;

        // Blind labels come from BigBlinds, with half for the small blind: 5/10, 25/50, 100/200,
        // 500/1,000.
        string[] stakes = System.Linq.Enumerable.ToArray(
            System.Linq.Enumerable.Select(BigBlinds, b => (b / 2).ToString("N0") + "/" + b.ToString("N0")));
        y = Choice(sb, "casino:pstake", "Blinds", stakes, _pokerStake, x, y, i => _pokerStake = i);
        // Rivals are stored as a count, so the row index is one less.
        y = Choice(sb, "casino:pbots", "Rivals", new[] { "1", "2", "3", "4", "5" }, _bots - 1, x, y,
            i => _bots = i + 1);

        // What comes out of the wallet to the table.
        int big = BigBlinds[_pokerStake];
        // With a big blind of 50 the table gets up to 5,000 chips, and never less than 1,000 even
        // when the wallet holds fewer.
        int stack = BuyIn(big * 100, big * 20);
        Rectangle chips = CasinoArt.Pill(sb, new Vector2(x + 48, y + 11),
            stack.ToString("N0"), Gold, 0.64f);
        MusicDrawing.RawText(sb, L10n.T("to the table"), chips.Right + 8, chips.Y + 4,
            Muted, 0.6f);
        y += 30;

        // The two buttons split the space right of the art, each at most 210 wide.
        int half = Math.Min(210, (r.Right - x - 20) / 2);

        // The last argument tells this computer-only table apart from the open one below.
        if (CasinoArt.Button(sb, "casino:pbot", new Rectangle(x, y, half, 34), "Play",
            GreenButton, L10n.F("A table with {0} computer players. Works anywhere, even alone.", _bots)))
            CasinoNet.HostPoker(big, stack, _bots, false);

        // Opening a table to others needs a multiplayer client with the pipe enabled and ready;
        // otherwise the button is disabled and its tooltip says why.
        bool piped = Terraria.Main.netMode == Terraria.ID.NetmodeID.MultiplayerClient && PipeNet.Enabled && PipeNet.Ready;
        // An open table starts with at most two computer players, whatever the Rivals setting.
        if (CasinoArt.Button(sb, "casino:popen", new Rectangle(x + half + 8, y, half, 34),
            "Open to everyone", PlainButton,
            piped ? "Every IxbeLia player here can sit at it (the computer players give up their seats)."
                  : "Join a server (with the pipe on) to play with others.", piped))
            CasinoNet.HostPoker(big, stack, Math.Min(_bots, 2), true);
    }

    /// <summary>What to bring to the table out of the wallet: as much of the amount wanted
    /// as the wallet has, but never less than the least.</summary>
    private static int BuyIn(int wanted, int least)
    {
        // Takes what the wallet has, up to wanted, then raises it to least. Wanting 4,000 with a
        // least of 250 and 900 free gives 900; with 100 free it still gives 250.
        long have = CasinoWallet.Free;
        return (int)Math.Max(least, Math.Min(wanted, have));
    }

    /// <summary>
    /// Same layout as the poker card, with a single stake row and a buy-in in minimum bets.
    /// </summary>
    private static void DrawBlackjackCard(SpriteBatch sb, Rectangle r)
    {
        GameOverlay.MenuPanel(sb, r, new Color(30, 38, 76) * 0.95f, new Color(10, 12, 24));

        Rectangle art = new Rectangle(r.X + 10, r.Y + 10, 170, r.Height - 20);
        GameOverlay.MenuPanel(sb, art, new Color(150, 32, 52), new Color(8, 10, 22));

        GameArt.Sharp(sb);
        CasinoArt.Card(sb, new Vector2(art.X + 34, art.Y + 18), 1.2f, 12, true);
        CasinoArt.Card(sb, new Vector2(art.X + 70, art.Y + 30), 1.2f, 24, true);
        CasinoArt.Chips(sb, new Vector2(art.Center.X, art.Bottom - 10), 1130, 1.2f, 4);
        GameArt.Smooth(sb);

        int x = art.Right + 16;
        MusicDrawing.RawText(sb, "Blackjack", x, r.Y + 10, Gold, 0.92f);
        int y = r.Y + 40;

        string[] stakes = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(MinBets, b => b.ToString("N0")));
        y = Choice(sb, "casino:bstake", "Bets from", stakes, _bjStake, x, y, i => _bjStake = i);

        int min = MinBets[_bjStake];
        // Up to 40 minimum bets and at least 5: with bets from 50 that is up to 2,000 and never
        // under 250.
        int stack = BuyIn(min * 40, min * 5);
        Rectangle chips = CasinoArt.Pill(sb, new Vector2(x + 48, y + 11),
            stack.ToString("N0"), Gold, 0.64f);
        MusicDrawing.RawText(sb, L10n.T("to the table"), chips.Right + 8, chips.Y + 4,
            Muted, 0.6f);
        y += 30;

        int half = Math.Min(210, (r.Right - x - 20) / 2);

        if (CasinoArt.Button(sb, "casino:bsolo", new Rectangle(x, y, half, 34), "Play",
            GreenButton, "Just you and the dealer. Works anywhere."))
            CasinoNet.HostBlackjack(min, stack, false);

        bool piped = Terraria.Main.netMode == Terraria.ID.NetmodeID.MultiplayerClient && PipeNet.Enabled && PipeNet.Ready;
        // The Open button has the same pipe condition as poker's.
        if (CasinoArt.Button(sb, "casino:bopen", new Rectangle(x + half + 8, y, half, 34),
            "Open to everyone", PlainButton,
            piped ? "Friends can sit with you (up to 4), each playing against the dealer."
                  : "Join a server (with the pipe on) to play with others.", piped))
            CasinoNet.HostBlackjack(min, stack, true);
    }

    /// <summary>The tables posted by others, each with a button to sit down.</summary>
    private static void DrawTables(SpriteBatch sb, Rectangle r)
    {
        // Below 40 pixels there is no room for a row, so nothing is drawn, not even the heading.
        if (r.Height < 40)
            return;

        GameOverlay.MenuPanel(sb, r, new Color(30, 38, 76) * 0.9f, new Color(10, 12, 24));

        MusicDrawing.RawText(sb, L10n.T("Open tables"), r.X + 14, r.Y + 8, Gold, 0.7f);
        int y = r.Y + 32;

        if (CasinoNet.Ads.Count == 0)
        {
            MusicDrawing.RawText(sb, L10n.T("None right now."), r.X + 14, y, Muted, 0.62f, r.Width - 28);
            return;
        }

        // Iterates a copy of CasinoNet.Ads.
        foreach (TableAd ad in CasinoNet.Ads.ToArray())
        {
            // Rows are 30 pixels tall on a 34-pixel pitch. Rows that would spill past the panel
            // are dropped, not scrolled.
            if (y + 32 > r.Bottom - 6)
                break;

            Rectangle row = new Rectangle(r.X + 8, y, r.Width - 16, 30);
            GameOverlay.MenuPanel(sb, row, new Color(20, 24, 48), new Color(8, 10, 22));

            // A poker ad's stake is the big blind, shown with half of it as the small blind; a
            // blackjack ad shows the minimum bet followed by a plus.
            string what = ad.Game == CasinoGame.Poker
                ? "Texas Hold'em  " + (ad.Stake / 2).ToString("N0") + "/" + ad.Stake.ToString("N0")
                : "Blackjack  " + ad.Stake.ToString("N0") + "+";

            MusicDrawing.RawText(sb, GameLobby.Name(ad.Host), row.X + 10, row.Y + 6, Cream, 0.66f, 160);
            MusicDrawing.RawText(sb, what + "   " + ad.Seated + "/" + ad.Max,
                row.X + 180, row.Y + 6, Muted, 0.64f, row.Width - 300);

            // The buy-in follows the same rules as SitAt, and the button is disabled once the
            // table is full.
            int stack = ad.Game == CasinoGame.Poker ? BuyIn(ad.Stake * 100, ad.Stake * 20) : BuyIn(ad.Stake * 40, ad.Stake * 5);
            // The id joins the host and the ad id, so each row's button keeps its own hover state.
            if (CasinoArt.Button(sb, "casino:join:" + ad.Host + ":" + ad.Id,
                new Rectangle(row.Right - 104, row.Y + 2, 100, 26), "Sit down", GreenButton,
                L10n.F("Sit with {0} chips", stack.ToString("N0")), ad.Seated < ad.Max))
                CasinoNet.JoinTable(ad, stack);

            y += 34;
        }
    }

    // ------------------------------------------------------------------
    // the dealing: cards fly out of the shoe, chips slide to the pot, and the Moon Lord
    // looks where they go and moves his hands after them
    // ------------------------------------------------------------------

    /// <summary>One thing moving across the felt - a card from the shoe, a bet into the pot,
    /// winnings off it.</summary>
    private sealed class Flight
    {
        /// <summary>
        /// Slot keys parsed by each table's Where function: deck, pot, bet:s, stack:s, board:i and
        /// hole:s:i for poker; deck, tray, dealer:i, bj:s:h:i and bjbet:s:h for blackjack.
        /// </summary>
        public string From;
        public string To;
        /// <summary>
        /// Times are in GameArt.Now seconds; a flight is visible only from Start to Start plus
        /// Duration.
        /// </summary>
        public double Start;
        public double Duration;
        /// <summary>
        /// NoCard draws a card back, and FaceUp is then ignored.
        /// </summary>
        public byte Card = NoCard;
        public bool FaceUp;
        /// <summary>
        /// A nonzero amount makes this a chip flight of that amount instead of a card.
        /// </summary>
        public int Chips;
        public int HandSide;     // which of the Moon Lord's hands follows it: 0 left, 1 right, 2 both
    }

    /// <summary>
    /// Flights waiting or in the air. The next table change prunes those that landed more than half
    /// a second earlier.
    /// </summary>
    private static readonly List<Flight> _flights = new List<Flight>();
    /// <summary>
    /// Landing time for each card slot. A slot with no entry counts as already there, so cards
    /// dealt without an animation simply appear.
    /// </summary>
    private static readonly Dictionary<string, double> _arrive = new Dictionary<string, double>();
    /// <summary>
    /// Smoothed gaze direction, starting straight down.
    /// </summary>
    private static Vector2 _look = new Vector2(0f, 1f);

    private static double Now => GameArt.Now;

    /// <summary>When the last thing in flight lands, or now if nothing is moving.</summary>
    private static double FlightsEnd => _flights.Count == 0 ? Now :
        Math.Max(Now, System.Linq.Enumerable.Max(_flights, f => f.Start + f.Duration));

    /// <summary>
    /// Queues one flight that starts delay seconds from now. Only card flights, with no chips,
    /// record a landing time, so chip movements never hide a card slot.
    /// </summary>
    private static void Fly(string from, string to, double delay, double duration,
        byte card, bool faceUp, int chips, int side)
    {
        Flight flight = new Flight
        {
            From = from,
            To = to,
            Start = Now + delay,
            Duration = duration,
            Card = card,
            FaceUp = faceUp,
            Chips = chips,
            HandSide = side,
        };
        _flights.Add(flight);

        if (chips == 0)
            _arrive[to] = flight.Start + duration;
    }

    /// <summary>Whether the card for a slot has landed (or never flew at all).</summary>
    private static bool Arrived(string slot) => !_arrive.TryGetValue(slot, out double at) || Now >= at;

    /// <summary>How far round a card's turn is after it lands, 0 edge-on and 1 flat, over
    /// 0.16 seconds.</summary>
    private static float FlipOf(string slot)
    {
        // A slot with no record is drawn flat at once.
        if (!_arrive.TryGetValue(slot, out double at))
            return 1f;

        // Reaches 1 at 0.16 seconds after landing; at 0.08 seconds it is 0.5.
        return GameArt.Clamp01((Now - at) / 0.16);
    }

    /// <summary>
    /// Turns the difference between two poker snapshots into flights. t is the time when earlier
    /// flights are done, so new movement queues after whatever is still in the air instead of
    /// overlapping it. The steps run in order (deal, bets into the pot, board cards, winnings), and
    /// each one pushes t forward.
    /// </summary>
    private static void OnPoker(PokerTable before, PokerTable now)
    {
        // Flights are kept for half a second after they land.
        _flights.RemoveAll(f => Now > f.Start + f.Duration + 0.5);

        // A null snapshot on either side means nothing is animated.
        if (before == null || now == null)
            return;

        double t = Math.Max(0, FlightsEnd - Now);

        // A new hand from preflop on clears old landing times and the cached equity before
        // dealing.
        if (now.HandNo != before.HandNo && now.Phase >= PokerPhase.Preflop)
        {
            _arrive.Clear();
            _equityKey = null;
            var dealt = new List<int>();
            // Seats are visited from one past the button round to the button itself: with the
            // button at 4 the order is 5, 0, 1, 2, 3, 4.
            for (int i = 1; i <= 6; i++)
            {
                int s = (now.Button + i) % 6;
                if (now.Seats[s].Dealt)
                    dealt.Add(s);
            }

            // Two cards each, round the table twice, starting left of the button.
            double at = 0.15;
            // Two rounds 0.14 seconds apart: with three players dealt, the six cards leave between
            // 0.15 and 0.85 seconds from now.
            for (int round = 0; round < 2; round++)
                foreach (int seat in dealt)
                {
                    // Hole cards fly as backs (NoCard); the real faces are read from the table
                    // when the landed cards are drawn.
                    Fly("deck", "hole:" + seat + ":" + round, at, 0.34, NoCard, false, 0, 1);
                    at += 0.14;
                }

            SoundEngine.PlaySound(SoundID.Grab);
            // Clearing before skips the same-hand steps below, and lets the showdown step fire if
            // this snapshot is already at showdown.
            before = null;   // a new hand: nothing else flies
        }

        if (before != null && now.HandNo == before.HandNo)
        {
            // A street ended (or the hand went to showdown): what they put down goes to the pot.
            if (now.BoardCount > before.BoardCount || (now.Phase == PokerPhase.Showdown && before.Phase != PokerPhase.Showdown))
            {
                // A seat whose bet went from positive to zero had it swept into the pot; every
                // sweep starts at t.
                for (int s = 0; s < 6; s++)
                {
                    int was = before.Seats[s].Bet;
                    if (was > 0 && now.Seats[s].Bet == 0)
                        Fly("bet:" + s, "pot", t, 0.42, NoCard, false, was, 0);
                }
                // If any seat had a bet, the board cards wait 0.48 seconds, just past the
                // 0.42-second sweep.
                if (System.Linq.Enumerable.Any(before.Seats, s => s.Bet > 0))
                    t += 0.48;
            }
        }

        if (before != null && now.HandNo == before.HandNo)
        {
            // Community cards fly off the deck one at a time.
            for (int i = before.BoardCount; i < now.BoardCount; i++)
            {
                Fly("deck", "board:" + i, t, 0.36, now.Board[i], false, 0, 1);
                // Board cards that arrive together with the showdown are spaced 0.5 seconds apart
                // instead of 0.2.
                t += now.Phase == PokerPhase.Showdown && before.Phase != PokerPhase.Showdown ? 0.5 : 0.2;
            }
        }

        if (now.Phase == PokerPhase.Showdown)
        {
            if (before == null || before.Phase != PokerPhase.Showdown)
            {
                // Winnings leave 0.3 seconds after the rest when QuietWin is set and 1.1 seconds
                // after otherwise; each further winner starts 0.2 seconds later.
                double at = t + (now.QuietWin ? 0.3 : 1.1);
                for (int s = 0; s < 6; s++)
                    if (now.Seats[s].Won > 0)
                    {
                        // Side 2 makes both of the Moon Lord's hands follow the chips.
                        Fly("pot", "stack:" + s, at, 0.62, NoCard, false, now.Seats[s].Won, 2);
                        at += 0.2;
                    }
            }
        }
    }

    /// <summary>
    /// The same idea for blackjack. A new round deals two passes of cards to the seats and the
    /// dealer; within a round, added cards, the turn of the hole card and the payout chips are
    /// queued after anything still moving.
    /// </summary>
    private static void OnBlackjack(BlackjackTable before, BlackjackTable now)
    {
        _flights.RemoveAll(f => Now > f.Start + f.Duration + 0.5);

        if (before == null || now == null)
            return;

        double t = Math.Max(0, FlightsEnd - Now);

        // A new round is animated only once it is past betting, when cards exist.
        if (now.RoundNo != before.RoundNo && now.Phase != BlackjackPhase.Betting)
        {
            _arrive.Clear();
            double at = 0.15;
            for (int round = 0; round < 2; round++)
            {
                // Seats 0 to 3 in order and then the dealer, so each pass gives every seat's first
                // hand a card before the dealer's.
                for (int seat = 0; seat < 4; seat++)
                    if (now.Seats[seat].Hands.Count > 0 && now.Seats[seat].Hands[0].Cards.Count > round)
                    {
                        Fly("deck", "bj:" + seat + ":0:" + round, at, 0.34,
                            now.Seats[seat].Hands[0].Cards[round], true, 0, 1);
                        at += 0.16;
                    }
                if (now.Dealer.Count > round)
                {
                    // The dealer's second card flies face down unless the hole card is already
                    // shown.
                    bool faceUp = round == 0 || now.HoleShown;
                    Fly("deck", "dealer:" + round, at, 0.34, now.Dealer[round], faceUp, 0, 1);
                    at += 0.16;
                }
            }
            SoundEngine.PlaySound(SoundID.Grab);
            // Nothing else is animated for a freshly dealt round.
            return;
        }

        // A round that changed but is still betting has nothing to fly.
        if (now.RoundNo != before.RoundNo)
            return;

        // New cards in the players' hands fly from the shoe.
        for (int seat = 0; seat < 4; seat++)
        {
            BlackjackSeat b = before.Seats[seat];
            BlackjackSeat n = now.Seats[seat];

            for (int hand = 0; hand < n.Hands.Count; hand++)
            {
                // had is the card count before this change. A hand that did not exist before
                // counts as holding one card, the one it was split with, so only its later cards
                // fly.
                int had = hand < b.Hands.Count ? b.Hands[hand].Cards.Count : 1;
                // When the number of hands grew, the existing hands also count from one card, so
                // both split hands fly their second card. A pair split into two hands of two cards
                // each flies card 1 of each.
                if (hand < b.Hands.Count && n.Hands.Count > b.Hands.Count)
                    had = Math.Min(had, 1);     // the hands of a split start with one card each

                for (int c = had; c < n.Hands[hand].Cards.Count; c++)
                {
                    Fly("deck", "bj:" + seat + ":" + hand + ":" + c, t, 0.32, n.Hands[hand].Cards[c], true, 0, 1);
                    t += 0.16;
                }
            }
        }

        // The dealer's new cards.
        for (int i = before.Dealer.Count; i < now.Dealer.Count; i++)
        {
            Fly("deck", "dealer:" + i, t, 0.32, now.Dealer[i], true, 0, 1);
            t += 0.16;
        }

        // The hole card gets a new landing time at the end of the queued flights. Until then
        // Arrived reports it as not landed, and FlipOf restarts its turn from that moment.
        if (now.HoleShown && !before.HoleShown)
        {
            // The hole card turns over once the cards before it have landed.
            _arrive["dealer:1"] = Now + t;
            _holeFlipAt = Now + t;
        }

        if (now.Phase == BlackjackPhase.Payout && before.Phase != BlackjackPhase.Payout)
        {
            // Payout chips wait 0.6 seconds after everything else. Wins and naturals fly from the
            // tray to the bet, losses from the bet to the tray, and pushes do not move, yet every
            // hand still adds 0.12 seconds.
            double at = t + 0.6;
            for (int seat = 0; seat < 4; seat++)
            {
                for (int hand = 0; hand < now.Seats[seat].Hands.Count; hand++)
                {
                    BlackjackHand h = now.Seats[seat].Hands[hand];
                    if (h.Result == ResultWin || h.Result == ResultNatural)
                        Fly("tray", "bjbet:" + seat + ":" + hand, at, 0.5, NoCard, false, h.Bet, 0);
                    else if (h.Result == ResultLose)
                        Fly("bjbet:" + seat + ":" + hand, "tray", at, 0.5, NoCard, false, h.Bet, 0);
                    at += 0.12;
                }
            }
        }
    }

    /// <summary>
    /// The flight's position at this moment, or null before it starts or after it lands; progress
    /// is set either way.
    /// </summary>
    private static Vector2? FlightAt(Flight f, Func<string, Vector2> where, out float progress)
    {
        progress = (float)((Now - f.Start) / f.Duration);
        if (progress < 0f || progress > 1f)
            return null;

        // Eased along the straight line and lifted by up to 18 pixels mid-way: at progress 0.5 the
        // point is 18 pixels above the midpoint.
        float k = GameArt.EaseInOut(progress);
        Vector2 from = where(f.From), to = where(f.To);
        Vector2 p = Vector2.Lerp(from, to, k);
        p.Y -= (float)Math.Sin(progress * Math.PI) * 18f;   // a card or a chip is tossed slightly

        return p;
    }

    /// <summary>Where the Moon Lord looks and how his hands move, following whatever is in
    /// flight.</summary>
    private static void MoveDealer(Vector2 core, Func<string, Vector2> where)
    {
        // Targets start at rest, and each flight in the air overwrites them, so with several
        // flights in the air the last one in the list wins.
        Vector2 wantLeft = Vector2.Zero, wantRight = Vector2.Zero;
        int wantL = 0, wantR = 0;
        // bothIdle is set when a card is within 0.3 seconds of leaving the shoe; if nothing else
        // has moved the right hand, it then shows frame 1.
        bool bothIdle = false;
        // With nothing in the air he looks 260 pixels below his core, at the felt.
        Vector2 lookAt = core + new Vector2(0f, 260f);   // down at the felt until something moves

        foreach (Flight f in _flights)
        {
            Vector2? p = FlightAt(f, where, out float k);
            if (p != null)
            {
                lookAt = p.Value;

                Vector2 delta = where(f.To) - where(f.From);
                Vector2 dir = delta.LengthSquared() > 1f ? Vector2.Normalize(delta) : Vector2.Zero;
                // The hand rises and falls over the first 40% of the flight and then rests: lift
                // is 0 at k = 0, 1 at k = 0.2, and 0 again from k = 0.4.
                float lift = (float)Math.Sin(Math.Min(1, k / 0.4) * Math.PI);
                if (f.HandSide == 1)
                {
                    // Card flights use the right hand, reaching up to 110 pixels toward the card's
                    // direction and 50 up; its frame 1 shows during the first 15% of the flight.
                    wantRight = new Vector2(dir.X * 110f, -50f) * lift;
                    wantR = k < 0.15f ? 1 : 0;
                }
                else
                {
                    // Chip flights move the left hand, and side 2 moves the right hand with it.
                    wantLeft = new Vector2(dir.X * 100f, -40f) * lift;
                    if (f.HandSide == 2)
                        wantRight = new Vector2(dir.X * 100f, -40f) * lift;
                }
            }
            else if (f.HandSide == 1 && f.Start > Now && f.Start - Now < 0.3)
            {
                // A card is about to leave the shoe.
                bothIdle = true;
            }
        }

        if (bothIdle && wantRight == Vector2.Zero)
            wantR = 1;

        // Hands and gaze move 30% and 20% of the way to their targets each frame, so they glide
        // instead of jumping.
        _leftMove = Vector2.Lerp(_leftMove, wantLeft, 0.3f);
        _rightMove = Vector2.Lerp(_rightMove, wantRight, 0.3f);
        _leftFrame = wantL;
        _rightFrame = wantR;
        _look = Vector2.Lerp(_look, LookAt(core, lookAt), 0.2f);
    }

    /// <summary>
    /// Dealer pose shared by both tables, written by MoveDealer and read by the MoonLord calls
    /// right after it.
    /// </summary>
    private static Vector2 _leftMove, _rightMove;
    private static int _leftFrame, _rightFrame;
    /// <summary>
    /// When the blackjack hole card turns over, set by OnBlackjack.
    /// </summary>
    private static double _holeFlipAt;

    /// <summary>
    /// A slow bob of up to 6 pixels; the phase offset between the sides keeps the two hands out of
    /// step.
    /// </summary>
    private static Vector2 Breath(int side) => new Vector2(0f, (float)Math.Sin(Now * 2.1 + side * 1.7) * 6f);

    /// <summary>Everything still in the air - the cards off the shoe, the chips to the pot.</summary>
    private static void DrawFlights(SpriteBatch sb, Func<string, Vector2> where, float cardScale)
    {
        GameArt.Sharp(sb);
        foreach (Flight f in _flights)
        {
            Vector2? p = FlightAt(f, where, out float k);
            if (p == null)
                continue;

            if (f.Chips > 0)
            {
                // A chip flight shows one to five chips of the denomination ChipFor picks, stacked
                // upward; the amount divided by that denomination sets the count.
                int denomination = CasinoArt.ChipFor(f.Chips);
                int n = Math.Min(5, Math.Max(1, f.Chips / denomination));
                for (int i = 0; i < n; i++)
                    CasinoArt.Chip(sb, p.Value + new Vector2(i * 5f - n * 2.5f, -i * 3f), denomination, 1.4f);
            }
            else
            {
                Vector2 size = CasinoArt.CardSize(cardScale);
                // A card flight shows its face only when FaceUp is set and the card is real.
                CasinoArt.Card(sb, p.Value - size / 2, cardScale, f.Card, f.FaceUp && f.Card != NoCard);
            }
        }
        GameArt.Smooth(sb);
    }

    /// <summary>
    /// Cached win chance, -1 while unknown or still being worked out.
    /// </summary>
    private static double _equity = -1;
    /// <summary>
    /// Names what the cached chance is for; OnPoker clears it at each new hand.
    /// </summary>
    private static string _equityKey;
    private static System.Threading.Tasks.Task<double> _equityTask;

    /// <summary>Your chance of winning from here, worked out on a background task so it
    /// never stalls the frame, and worked out again only when the hand changes.</summary>
    private static double MyEquity(PokerTable t, int mySeat)
    {
        // No chance is shown unless this player is seated, holds the cards for this hand, is still
        // live, and the hand is between preflop and river.
        if (mySeat < 0 || CasinoNet.MyHoleHand != t.HandNo || CasinoNet.MyHole[0] == NoCard
            || !t.Seats[mySeat].Live || t.Phase < PokerPhase.Preflop || t.Phase > PokerPhase.River)
            return -1;

        // Rivals are the other live seats; at least one is simulated.
        int rivals = System.Linq.Enumerable.Count(t.Seats, s => s.Live) - 1;
        // The key changes with the hand, the number of board cards and the number of rivals, so a
        // fold or a new street starts a new calculation; a hand 5 flop against two rivals gives
        // "5:3:2".
        string key = t.HandNo + ":" + t.BoardCount + ":" + rivals;

        if (key != _equityKey)
        {
            _equityKey = key;
            _equity = -1;

            // The hole and board go to the background task as their own copies.
            byte[] hole = (byte[])CasinoNet.MyHole.Clone();
            byte[] board = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(t.Board, t.BoardCount));
            // 1,500 samples with a fresh Random on a thread-pool task; the frame gets -1 until it
            // finishes.
            _equityTask = System.Threading.Tasks.Task.Run(() =>
                PokerHands.Equity(hole, board, Math.Max(1, rivals), 1500, new Random()));
        }

        // Only a task that ran to completion fills the cache; a faulted task leaves -1 until the
        // key changes.
        if (_equity < 0 && _equityTask != null && _equityTask.IsCompleted
            && _equityTask.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
            _equity = _equityTask.Result;

        return _equity;
    }

    /// <summary>The poker table: the Moon Lord dealing, the players round the felt, and the
    /// bar to act from.</summary>
    private static void DrawPoker(SpriteBatch sb, Rectangle body, PokerTable t)
    {
        // -1 while this player has no seat yet; the layout then uses absolute seat numbers.
        int mySeat = t.SeatOf(CasinoNet.Me);

        // A 58-pixel action bar along the bottom; the felt scene fills the rest.
        Rectangle bar = new Rectangle(body.X, body.Bottom - 58, body.Width, 58);
        Rectangle felt = new Rectangle(body.X, body.Y, body.Width, bar.Y - body.Y - 4);
        CasinoArt.Room(sb, felt, 0.34f);

        // The table oval is inset 120 pixels at each side and starts 134 pixels down, leaving room
        // for the Moon Lord above and the seats around it.
        Rectangle table = new Rectangle(felt.X + 120, felt.Y + 134, felt.Width - 240, felt.Height - 230);
        Vector2 center = new Vector2(table.Center.X, table.Center.Y);
        float rx = table.Width / 2f, ry = table.Height / 2f;

        Vector2 dealerCore = new Vector2(center.X, table.Y - 14f);
        // The shoe is placed relative to one of the Moon Lord's hands at rest, so cards leave from
        // near that hand.
        Vector2 shoe = CasinoArt.HandOnScreen(dealerCore, DealerScale, Vector2.Zero, false) + new Vector2(4f, 46f);
        Vector2 potAt = new Vector2(center.X, center.Y + 36f);   // the middle of the felt

        // Seats count round from mine, so I always sit at the near end.
        int RelativeSeat(int seat) => mySeat < 0 ? seat : (seat - mySeat + 6) % 6;

        // Angles are in degrees and screen y grows downward, so 90 points down: relative seat 0,
        // this player, sits at the bottom of the oval.
        double RelativeAngle(int seat) => PokerAngles[RelativeSeat(seat)];

        // k scales the radius: 0.58 for bets, 0.78 for hole cards, 1 for the stack and 1.14 for
        // the chair just outside the rim.
        Vector2 Seat(int seat, float k)
        {
            double a = RelativeAngle(seat) * Math.PI / 180.0;
            return center + new Vector2((float)Math.Cos(a) * rx * k, (float)Math.Sin(a) * ry * k);
        }

        // This player's bet and cards have fixed spots left and right of the centre near the
        // bottom, where there is room for the larger cards.
        Vector2 Bet(int seat) => seat != mySeat
            ? Seat(seat, 0.58f)
            : center + new Vector2(-96f, ry * 0.52f);

        Vector2 Hole(int seat) => seat != mySeat
            ? Seat(seat, 0.78f) + new Vector2(-8f, 0f)
            : center + new Vector2(86f, ry * 0.5f);

        // Turns a flight's slot key into a point in this frame's layout, and unknown keys fall
        // back to the centre. The keys must match those built in OnPoker.
        Vector2 Where(string slot)
        {
            string[] parts = slot.Split(':');
            switch (parts[0])
            {
                case "deck":
                    return shoe;
                case "pot":
                    return potAt;
                case "bet":
                    return Bet(int.Parse(parts[1]));
                case "stack":
                    return Seat(int.Parse(parts[1]), 1f);
                case "board":
                    return BoardSlot(center, int.Parse(parts[1]));
                case "hole":
                    int seat = int.Parse(parts[1]);
                    // Hole card i is offset by 40 pixels for this player and 16 for others,
                    // matching the spacing used when the cards are drawn.
                    return Hole(seat) + new Vector2(int.Parse(parts[2]) * (seat == mySeat ? 40f : 16f), 0f);
                default:
                    return center;
            }
        }

        // MoveDealer must run before the Moon Lord is drawn, because it updates the pose fields
        // read right after.
        MoveDealer(dealerCore, Where);

        CasinoArt.MoonLord(sb, dealerCore, DealerScale, _leftMove + Breath(0), _rightMove + Breath(1),
            _leftFrame, _rightFrame, _look);

        // Players on the far side of the table are drawn behind it.
        var behind = new List<int>();
        var inFront = new List<int>();
        // Seats with angles between 180 and 360 degrees are on the upper half of the oval.
        for (int s = 0; s < 6; s++)
        {
            if (t.Seats[s].Empty)
                continue;
            (RelativeAngle(s) > 180 && RelativeAngle(s) < 360 ? behind : inFront).Add(s);
        }

        // Those behind are drawn before the table, so the table is drawn over them.
        foreach (int s in behind)
            DrawPokerPerson(sb, t, s, Seat(s, 1.14f), Seat(s, 1.14f).X < center.X);

        CasinoArt.Table(sb, table, new Color(40, 150, 92), new Color(20, 92, 56));
        CasinoArt.Shoe(sb, shoe);

        GameArt.Sharp(sb);
        // A board card shows only after its flight lands, then turns over for 0.16 seconds; the
        // flip is held at 0.05 or more, and Lit marks the cards in a winning hand.
        for (int i = 0; i < 5; i++)
        {
            Vector2 slot = BoardSlot(center, i);
            Vector2 size = CasinoArt.CardSize(1.25f);
            if (i < t.BoardCount && Arrived("board:" + i))
                CasinoArt.Card(sb, slot - size / 2, 1.25f, t.Board[i], true, 1f,
                    Math.Max(0.05f, FlipOf("board:" + i)), Lit(t, t.Board[i]));
        }

        // The pot in the middle leaves out bets still in front of seats: Committed minus Bet. A
        // seat that has put in 300 with 100 still on the felt adds 200.
        int potSize = System.Linq.Enumerable.Sum(t.Seats, s => s.Committed - s.Bet);
        if (potSize > 0)
            CasinoArt.Chips(sb, potAt, potSize, 1.3f, 7);

        GameArt.Smooth(sb);

        if (potSize > 0)
            CasinoArt.Pill(sb, potAt + new Vector2(0, 18), potSize.ToString("N0"), Gold, 0.68f);

        for (int s = 0; s < 6; s++)
        {
            PokerSeat seat = t.Seats[s];
            if (seat.Empty)
                continue;

            bool mine = s == mySeat;

            GameArt.Sharp(sb);

            // Two cards each: mine large in front of me, the others' by their seats; face up
            // once they are shown (or, for mine, once I have them).
            if (seat.Dealt && t.Phase != PokerPhase.Waiting)
            {
                Vector2 at = Hole(s);
                float cardScale = mine ? 1.55f : 0.8f;

                for (int i = 0; i < 2; i++)
                {
                    string slot = "hole:" + s + ":" + i;
                    if (!Arrived(slot))
                        continue;

                    // Others' folded cards are hidden; this player's stay, dimmed to 0.45.
                    if (seat.Folded && !mine)
                        continue;

                    // Here down means a known face is drawn: a card shown at showdown or, for this
                    // player, the private hole cards of this hand; otherwise a back is drawn.
                    byte face = NoCard;
                    bool down = false;
                    if (seat.Shown[i] != NoCard)
                    {
                        face = seat.Shown[i];
                        down = true;
                    }
                    else if (mine && CasinoNet.MyHoleHand == t.HandNo)
                    {
                        face = CasinoNet.MyHole[i];
                        down = face != NoCard;
                    }

                    // Mine spread wide, the others' close together.
                    Vector2 size = CasinoArt.CardSize(cardScale);
                    Vector2 p = at + new Vector2(i * (mine ? 40f : 16f), mine ? i * 4f : 0f) - size / 2;
                    // Only a shown face flips after landing; backs are drawn flat.
                    CasinoArt.Card(sb, p, cardScale, face, down, seat.Folded ? 0.45f : 1f, down ? FlipOf(slot) : 1f, down && Lit(t, face));
                }
            }

            // The bet, in front of the seat.
            if (seat.Bet > 0)
                CasinoArt.Chips(sb, Bet(s), seat.Bet, 1.1f, 5);

            // The dealer button sits beside the bet spot, to the right for this player and to the
            // left for others.
            if (s == t.Button && t.Phase != PokerPhase.Waiting)
            {
                Vector2 core = Bet(s);
                CasinoArt.DealerButton(sb, core + new Vector2(mine ? 34f : -34f, -26f), 1.1f);
            }

            GameArt.Smooth(sb);

            if (seat.Bet > 0)
            {
                string bet = seat.Bet.ToString("N0");
                // The amount label sits 16 pixels below the chips.
                CasinoArt.Pill(sb, Bet(s) + new Vector2(0, 16), bet, Cream, 0.6f, false);
            }
        }

        // Flights are drawn over the seated cards and under the near players, at the small card
        // scale.
        DrawFlights(sb, Where, 0.8f);

        // Those on the near side are drawn over the table and the cards.
        foreach (int s in inFront)
            DrawPokerPerson(sb, t, s, Seat(s, 1.14f), Seat(s, 1.14f).X < center.X);

        // Name plates go last, over everything. Between 220 and 320 degrees they sit beside the
        // chair, elsewhere on the upper half above it, and on the lower half below it.
        foreach (int s in System.Linq.Enumerable.Concat(behind, inFront))
        {
            Vector2 core = Seat(s, 1.14f);
            double a = RelativeAngle(s);

            Vector2 plate = a > 220 && a < 320
                ? core + new Vector2(core.X < center.X ? -100 : 100, -58)
                : a > 180 ? core + new Vector2(0, -112) : core + new Vector2(0, 38);

            DrawPokerPlate(sb, t, s, plate);
        }

        // The hand's name shows only at a played-out showdown with a winning score, and only from
        // 0.6 seconds before the last flight lands.
        string banner = t.Phase == PokerPhase.Showdown && !t.QuietWin && t.WinningScore > 0 && Now > FlightsEnd - 0.6
            ? L10n.T(PokerHands.Name(t.WinningScore)) : null;
        if (banner != null)
            Banner(sb, new Vector2(center.X, center.Y - ry * 0.66f), banner);

        // Only the host gets the add and remove buttons for computer players; add is disabled at
        // six seated, remove when there is no bot.
        if (CasinoNet.Hosting)
        {
            if (CasinoArt.Button(sb, "casino:addbot", new Rectangle(felt.Right - 76, felt.Y + 8, 32, 30), "+",
                PlainButton, "Another computer player sits down", t.Seated < 6))
                CasinoNet.AddBot();
            if (CasinoArt.Button(sb, "casino:rembot", new Rectangle(felt.Right - 40, felt.Y + 8, 32, 30), "-",
                PlainButton, "A computer player gets up (after the hand)",
                System.Linq.Enumerable.Any(t.Seats, s => s.Kind == SeatKind.Bot)))
                CasinoNet.RemoveBot();
        }

        DrawNotice(sb, new Rectangle(felt.X + 10, felt.Y + 10, 380, 24));

        DrawPokerBar(sb, bar, t, mySeat);
    }

    /// <summary>Where each of the five community cards lies.</summary>
    private static Vector2 BoardSlot(Vector2 center, int i) =>
        center + new Vector2((i - 2) * 56f, -26f);

    /// <summary>
    /// A gold-edged plate centred on a point, with 22 pixels of padding at each side of the text.
    /// </summary>
    private static void Banner(SpriteBatch sb, Vector2 center, string text)
    {
        float width = MusicDrawing.Measure(text, 0.9f);
        Rectangle r = new Rectangle((int)(center.X - width / 2 - 22), (int)center.Y - 17,
            (int)width + 44, 34);
        GameOverlay.MenuPanel(sb, r, new Color(70, 44, 18) * 0.96f, Gold);
        MusicDrawing.RawText(sb, text, r.X + 22, r.Y + 7, Gold, 0.9f);
    }

    /// <summary>Whether a card counts towards a winner's hand at showdown: without it, their
    /// best hand would be worse.</summary>
    private static bool Lit(PokerTable t, byte card)
    {
        // Nothing is lit outside a played-out showdown with a score.
        if (t.Phase != PokerPhase.Showdown || t.QuietWin || card == NoCard || t.WinningScore == 0)
            return false;

        foreach (PokerSeat seat in t.Seats)
        {
            // Only winners whose cards were shown are checked.
            if (seat.Won <= 0 || seat.Shown[0] == NoCard)
                continue;

            // Their two shown cards plus the board make up to seven cards.
            byte[] seven = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(seat.Shown,
                System.Linq.Enumerable.Take(t.Board, t.BoardCount)));
            if (!System.Linq.Enumerable.Contains(seven, card))
                continue;

            // The card counts if the best hand without it scores lower than the best hand with it;
            // with fewer than five cards left the test is skipped. A flush card drops the score
            // when removed, so it is lit, while an unused low card leaves the score the same.
            byte[] from = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(seven, c => c != card));
            if (from.Length >= 5 && PokerHands.Best(from) < PokerHands.Best(seven))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Bots get their Player from CasinoArt.Bot. A human seat resolves to the game player at that
    /// index, or null if the index is out of range or the player is not active, and then only the
    /// chair is drawn.
    /// </summary>
    private static Player PlayerOf(SeatKind kind, int player, int bot)
    {
        if (kind == SeatKind.Bot)
            return CasinoArt.Bot(bot);

        if (player < 0 || player >= Main.maxPlayers || Main.player[player] == null || !Main.player[player].active)
            return null;

        return Main.player[player];
    }

    /// <summary>
    /// Relative seat angles in degrees. Index 0, this player, is at 90 (straight down), and the
    /// rest go clockwise on screen.
    /// </summary>
    private static readonly float[] PokerAngles = { 90f, 145f, 196f, 238f, 302f, 344f };

    /// <summary>
    /// Callers pass faceRight as true for seats left of the centre, so everyone faces the table.
    /// </summary>
    private static void DrawPokerPerson(SpriteBatch sb, PokerTable t, int s, Vector2 at, bool faceRight)
    {
        PokerSeat seat = t.Seats[s];
        Vector2 chair = at + new Vector2(0, 30);

        CasinoArt.Chair(sb, chair, faceRight, 1.4f);
        Player p = PlayerOf(seat.Kind, seat.Player, seat.Bot);
        // Resume is passed so Seated can restart this window's batch after drawing the player.
        if (p != null)
            CasinoArt.Seated(sb, p, chair + new Vector2(0, -10), faceRight, 1.4f, Resume);
    }

    private static void DrawPokerPlate(SpriteBatch sb, PokerTable t, int s, Vector2 at)
    {
        PokerSeat seat = t.Seats[s];
        // The seat to act is highlighted only during the betting streets.
        bool toAct = s == t.ToAct && t.Phase >= PokerPhase.Preflop && t.Phase <= PokerPhase.River;
        bool won = seat.Won > 0 && t.Phase == PokerPhase.Showdown;

        float alpha = seat.Folded || seat.SittingOut ? 0.7f : 1f;

        Rectangle plate = new Rectangle((int)at.X - 64, (int)at.Y, 128, 42);
        CasinoArt.Plate(sb, plate, toAct, won, alpha);

        MusicDrawing.RawText(sb, CasinoNet.SeatName(seat), plate.X + 10, plate.Y + 5,
            Cream * alpha, 0.6f, plate.Width - 20);

        GameArt.Sharp(sb);
        CasinoArt.Chip(sb, new Vector2(plate.X + 16, plate.Y + 28), 1000, 0.7f);
        GameArt.Smooth(sb);
        MusicDrawing.RawText(sb, seat.Stack.ToString("N0"), plate.X + 26, plate.Y + 20, Gold * alpha, 0.62f);

        // The status word goes by priority: away, leaving, all in, folded, and then the name of
        // the last action.
        string said = seat.SittingOut ? L10n.T("Away") : seat.Leaving ? L10n.T("Leaving")
            : seat.AllIn ? L10n.T("All in") : seat.Folded ? L10n.T("Fold") : L10n.T(PokerAction.Name(seat.LastAction));
        Color tint = seat.AllIn ? CasinoArt.SoftRed : Muted;

        // A winner shows what they won instead of their last action.
        if (won)
        {
            said = "+" + seat.Won.ToString("N0");
            tint = CasinoArt.SoftGreen;
        }

        // Empty words are skipped.
        if (!string.IsNullOrEmpty(said))
        {
            float width = MusicDrawing.Measure(said, 0.54f);
            MusicDrawing.RawText(sb, said, plate.Right - 10 - width, plate.Y + 21, tint, 0.54f);
        }

        // The clock fraction is taken over 25 seconds per turn, so a Clock of 12.5 gives half.
        if (toAct)
            CasinoArt.Clock(sb, plate, (float)(t.Clock / 25.0));
    }

    private static void DrawNotice(SpriteBatch sb, Rectangle r)
    {
        // A notice shows for six seconds and fades over the last one: at 5.5 seconds its alpha is
        // 0.5.
        if (CasinoNet.Notice == null || Now - CasinoNet.NoticeAt > 6)
            return;

        float fade = GameArt.Clamp01(6 - (Now - CasinoNet.NoticeAt));
        float width = MusicDrawing.Measure(CasinoNet.Notice, 0.64f);

        // The panel shrinks to the text plus 24 pixels, but never grows past the given width.
        GameOverlay.MenuPanel(sb, new Rectangle(r.X, r.Y, (int)Math.Min(r.Width, width + 24), r.Height),
            new Color(20, 24, 48) * (0.92f * fade), new Color(8, 10, 22) * fade);
        MusicDrawing.RawText(sb, CasinoNet.Notice, r.X + 12, r.Y + 4, Cream * fade, 0.64f, r.Width - 24);
    }

    private static void BarBack(SpriteBatch sb, Rectangle bar) =>
        GameOverlay.MenuPanel(sb, bar, new Color(28, 32, 62) * 0.97f, new Color(10, 12, 24));

    /// <summary>
    /// The raise amount and the betting state it belongs to; a different key resets the amount to
    /// the minimum raise.
    /// </summary>
    private static ushort _raiseFor = ushort.MaxValue;
    private static int _raiseTo;

    private static void DrawPokerBar(SpriteBatch sb, Rectangle bar, PokerTable t, int mySeat)
    {
        BarBack(sb, bar);

        int x = bar.X + 12;
        int y = bar.Y + 11;

        if (mySeat < 0)
        {
            MusicDrawing.RawText(sb, L10n.T("Taking a seat..."), x, y + 8, Muted, 0.7f);
            return;
        }

        PokerSeat seat = t.Seats[mySeat];
        bool toAct = t.ToAct == mySeat && t.Phase >= PokerPhase.Preflop && t.Phase <= PokerPhase.River;

        int right = bar.Right - 14;
        // Asked every frame; MyEquity returns the cached value and starts new work only when its
        // key changes.
        double win = MyEquity(t, mySeat);

        if (CasinoNet.MyHoleHand == t.HandNo && CasinoNet.MyHole[0] != NoCard && seat.Live)
        {
            // Before the flop the bar shows the two ranks, plus "suited" when the suits match;
            // from the flop on it names the best hand from hole cards plus board.
            string hand = t.BoardCount >= 3
                ? L10n.T(PokerHands.Name(PokerHands.Best(System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Concat(CasinoNet.MyHole, System.Linq.Enumerable.Take(t.Board, t.BoardCount))))))
                : Cards.RankText(Cards.Rank(CasinoNet.MyHole[0])) + Cards.RankText(Cards.Rank(CasinoNet.MyHole[1]))
                    + (Cards.Suit(CasinoNet.MyHole[0]) == Cards.Suit(CasinoNet.MyHole[1]) ? L10n.T(" suited") : "");

            float hw = MusicDrawing.Measure(hand, 0.66f);
            MusicDrawing.RawText(sb, hand, right - hw, y - 1, Cream, 0.66f);

            if (win >= 0)
            {
                string pct = L10n.F("Win {0}%", (int)Math.Round(win * 100));
                // Green at 50% or more, gold from 25%, red below.
                Color c = win >= 0.5 ? CasinoArt.SoftGreen : win >= 0.25 ? Gold : CasinoArt.SoftRed;
                float pw = MusicDrawing.Measure(pct, 0.66f);
                MusicDrawing.RawText(sb, pct, right - pw, y + 18, c, 0.66f);

                // A meter beside the percentage, so it reads at a glance.
                Rectangle meter = new Rectangle(right - (int)pw - 70, y + 25, 60, 5);
                MusicDrawing.Fill(sb, new Rectangle(meter.X - 1, meter.Y - 1, meter.Width + 2, meter.Height + 2), Color.Black * 0.6f);
                // The fill is the meter width times the chance: 60 pixels at 100%, 15 at 25%.
                MusicDrawing.Fill(sb, new Rectangle(meter.X, meter.Y, (int)(meter.Width * win), meter.Height), c);
            }
        }

        // A player out of chips and not in the hand, or sitting out, gets only the buy button,
        // worth 100 big blinds.
        if ((seat.Stack == 0 && !seat.Dealt) || seat.SittingOut)
        {
            int buy = t.BigBlind * 100;
            if (CasinoArt.Button(sb, "casino:rebuy", new Rectangle(x, y, 230, 36),
                L10n.F("Buy {0} chips", buy.ToString("N0")), GreenButton,
                "From your wallet (the house gives some when it's empty), and back in the game"))
                CasinoNet.AddChips(buy);
            return;
        }

        if (!toAct)
        {
            string text = "";
            if (t.Phase == PokerPhase.Waiting)
            {
                // The waiting text checks for at least two occupied seats with chips that are not
                // sitting out.
                bool enough = System.Linq.Enumerable.Count(t.Seats, s => !s.Empty && !s.SittingOut && s.Stack > 0) >= 2;
                text = enough ? L10n.T("Shuffling...") : L10n.T("Waiting for another player...");
            }
            else if (t.Phase != PokerPhase.Showdown && t.ToAct >= 0)
                text = L10n.F("{0} is thinking...", CasinoNet.SeatName(t.Seats[t.ToAct]));

            MusicDrawing.RawText(sb, text, x, y + 8, Muted, 0.7f, right - x - 220);
            return;
        }

        int toCall = t.ToCall(mySeat);
        int minTo = t.MinRaiseTo(mySeat);
        int maxTo = t.MaxRaiseTo(mySeat);

        // The raise amount starts over whenever the betting moves on.
        ushort handKey = (ushort)(t.HandNo * 7 + t.BoardCount * 131 + t.CurrentBet);
        // The key mixes the hand number, board count and current bet into 16 bits, and the amount
        // is also reset when it falls outside the current raise range. Hand 3 on the flop with a
        // bet of 100 gives 21 + 393 + 100 = 514.
        if (_raiseFor != handKey || _raiseTo < minTo || _raiseTo > maxTo)
        {
            _raiseFor = handKey;
            _raiseTo = minTo;
        }

        if (CasinoArt.Button(sb, "casino:fold", new Rectangle(x, y, 88, 36), "Fold",
            RedButton, null))
            CasinoNet.Act(PokerFold, 0);

        x += 94;

        // Call shows the smaller of what is owed and the stack, since a short stack can only call
        // all in.
        string act = toCall == 0 ? L10n.T("Check") : L10n.F("Call {0}", Math.Min(toCall, seat.Stack).ToString("N0"));
        // Pot odds: calling 50 into a pot of 150 needs to win 25% of the time, 50 / (150 + 50).
        string why = toCall == 0 ? null : L10n.F("Worth it if you win more than {0}% of the time",
            (int)Math.Round(100.0 * toCall / (t.Pot + toCall)));
        if (CasinoArt.Button(sb, "casino:call", new Rectangle(x, y, 128, 36), act, GreenButton, why))
            CasinoNet.Act(toCall == 0 ? PokerCheck : PokerCall, 0);

        x += 136;

        // Sizing controls appear only when a raise above the current bet is possible and the stack
        // covers more than the call.
        if (maxTo > t.CurrentBet && seat.Stack > toCall)
        {
            // "-" and "+" step by the big blind.
            if (CasinoArt.Button(sb, "casino:less", new Rectangle(x, y + 4, 28, 28), "-", PlainButton))
                _raiseTo = Math.Max(minTo, _raiseTo - t.BigBlind);

            x += 30;

            Rectangle amount = new Rectangle(x, y + 4, 84, 28);
            GameOverlay.MenuPanel(sb, amount, new Color(12, 12, 24), new Color(8, 8, 16));
            string shown = _raiseTo.ToString("N0");
            MusicDrawing.RawText(sb, shown, (float)Math.Round(amount.Center.X - MusicDrawing.Measure(shown, 0.74f) / 2f),
                amount.Y + 5, Gold, 0.74f);
            if (MusicPlayerWindow.MouseIn(amount))
            {
                // Scrolling over the amount steps by the big blind within the allowed range, and
                // clears WheelDelta so nothing else scrolls.
                if (MusicPlayerWindow.WheelDelta != 0)
                {
                    _raiseTo = Math.Max(minTo, Math.Min(maxTo,
                        _raiseTo + Math.Sign(MusicPlayerWindow.WheelDelta) * t.BigBlind));
                    MusicPlayerWindow.WheelDelta = 0;
                }
            }

            x += 86;

            if (CasinoArt.Button(sb, "casino:more", new Rectangle(x, y + 4, 28, 28), "+", PlainButton))
                _raiseTo = Math.Min(maxTo, _raiseTo + t.BigBlind);

            x += 34;

            // Half the pot, and the pot.
            int pot = t.Pot + toCall;
            // Pot-sized raises count the call first. With a current bet of 100, 50 to call and a
            // pot of 250, pot is 300, so half pot raises to 250 and pot to 400, each clamped to
            // the allowed range.
            foreach ((string label, int size, string tip) in new[]
            {
                ("1/2", t.CurrentBet + pot / 2, "Half the pot"),
                ("Pot", t.CurrentBet + pot, "The size of the pot"),
            })
            {
                int w = (int)MusicDrawing.Measure(label, 0.72f) + 20;
                if (CasinoArt.Button(sb, "casino:pick:" + label, new Rectangle(x, y + 4, w, 28), label,
                    PlainButton, tip))
                    _raiseTo = Math.Max(minTo, Math.Min(maxTo, size));
                x += w + 4;
            }

            x += 4;

            // An amount at the maximum becomes all in; otherwise it is a bet when nothing has been
            // bet this street, and a raise when something has.
            bool shove = _raiseTo >= maxTo;
            string betLabel = shove ? L10n.T("All in")
                : L10n.F(t.CurrentBet == 0 ? "Bet {0}" : "Raise {0}", _raiseTo.ToString("N0"));
            if (CasinoArt.Button(sb, "casino:raise", new Rectangle(x, y, 128, 36), betLabel, GoldButton,
                null))
                CasinoNet.Act(shove ? PokerAllIn : t.CurrentBet == 0 ? PokerBet : PokerRaise, _raiseTo);

            x += 134;
        }

        // The all-in button sends the maximum raise-to, and its tooltip counts the stack plus what
        // is already bet.
        if (seat.Stack > 0)
        {
            if (CasinoArt.Button(sb, "casino:allin", new Rectangle(x, y, 84, 36), "All in", new Color(160, 46, 30),
                L10n.F("Everything: {0}", (seat.Stack + seat.Bet).ToString("N0"))))
                CasinoNet.Act(PokerAllIn, maxTo);
        }
    }

    /// <summary>
    /// The same scene structure as poker, with four fixed seats along the near edge, one or two
    /// hands per seat, a shoe by one of the Moon Lord's hands and the chip tray by the other.
    /// </summary>
    private static void DrawBlackjack(SpriteBatch sb, Rectangle body, BlackjackTable t)
    {
        int mySeat = t.SeatOf(CasinoNet.Me);

        Rectangle bar = new Rectangle(body.X, body.Bottom - 58, body.Width, 58);
        Rectangle felt = new Rectangle(body.X, body.Y, body.Width, bar.Y - body.Y - 4);
        CasinoArt.Room(sb, felt, 0.34f);

        Rectangle tb = new Rectangle(felt.X + 50, felt.Y + 134, felt.Width - 100, felt.Height - 238);
        Vector2 center = new Vector2(tb.Center.X, tb.Center.Y);
        // Seats are spaced a 4.6th of the table width apart and centred by SeatX: seat 0 sits 1.5
        // spacings left of the centre and seat 3 sits 1.5 spacings right.
        float spacing = tb.Width / 4.6f;

        Vector2 dealerCore = new Vector2(center.X, tb.Y - 14f);
        Vector2 shoe = CasinoArt.HandOnScreen(dealerCore, DealerScale, Vector2.Zero, false) + new Vector2(10, 46f);
        // The chip tray is placed by the Moon Lord's other hand; losing bets fly to it and
        // winnings come from it.
        Vector2 trayAt = CasinoArt.HandOnScreen(dealerCore, DealerScale, Vector2.Zero, true) + new Vector2(-30, 46f);

        float SeatX(int seat) => center.X + (seat - 1.5f) * spacing;

        Vector2 Seat(int seat) => new Vector2(SeatX(seat), tb.Bottom + 6f);

        // Dealer cards lie in a row 34 pixels apart, starting 26 pixels left of the centre.
        Vector2 DealerCard(int i) => new Vector2(center.X - 26f + i * 34f, tb.Y + 84f);

        // Each card steps 15 pixels right and 9 up, so a hand fans upward; split hands sit 74
        // pixels apart, centred on the seat.
        Vector2 Cards(int seat, int hand, int i, int hands) =>
            new Vector2(SeatX(seat) + (hands > 1 ? (hand - 0.5f) * 74f : 0f), tb.Bottom - 146f)
            + new Vector2(i * 15f - 10f, -i * 9f);

        // Bet spots for split hands are 46 pixels apart.
        Vector2 Bet(int seat, int hand, int hands) =>
            new Vector2(SeatX(seat) + (hands > 1 ? (hand - 0.5f) * 46f : 0f), tb.Bottom - 72f);

        // Slot keys here must match OnBlackjack's; a seat with no hands is laid out as if it had
        // one.
        Vector2 Where(string slot)
        {
            string[] parts = slot.Split(':');
            switch (parts[0])
            {
                case "deck":
                    return shoe;
                case "tray":
                    return trayAt;
                case "dealer":
                    return DealerCard(int.Parse(parts[1]));
                case "bj":
                {
                    int seat = int.Parse(parts[1]);
                    return Cards(seat, int.Parse(parts[2]), int.Parse(parts[3]), Math.Max(1, t.Seats[seat].Hands.Count));
                }
                case "bjbet":
                {
                    int seat = int.Parse(parts[1]);
                    return Bet(seat, int.Parse(parts[2]), Math.Max(1, t.Seats[seat].Hands.Count));
                }
                default:
                    return center;
            }
        }

        MoveDealer(dealerCore, Where);

        // The Moon Lord above his table, the hands up level with his head.
        CasinoArt.MoonLord(sb, dealerCore, DealerScale, _leftMove + Breath(0), _rightMove + Breath(1),
            _leftFrame, _rightFrame, _look);

        // The red table with its rule printed on it, the shoe and the chip tray.
        CasinoArt.Table(sb, tb, new Color(176, 40, 62), new Color(112, 20, 40));
        CasinoArt.Print(sb, "BLACKJACK PAYS 3 TO 2",
            new Vector2(center.X, tb.Y + 132), 0.78f, Gold * 0.8f, 330f);
        CasinoArt.Shoe(sb, shoe);
        CasinoArt.ChipRack(sb, trayAt);

        GameArt.Sharp(sb);
        for (int i = 0; i < t.Dealer.Count; i++)
        {
            string slot = "dealer:" + i;
            // The hole card also shows once it is revealed and its flip time has come.
            if (!Arrived(slot) && !(i == 1 && t.HoleShown && Now >= _holeFlipAt))
                continue;

            // The second dealer card stays face down until HoleShown.
            bool faceUp = t.Dealer[i] != NoCard && !(i == 1 && !t.HoleShown);
            Vector2 size = CasinoArt.CardSize(1.2f);
            CasinoArt.Card(sb, DealerCard(i) - size / 2, 1.2f, t.Dealer[i], faceUp,
                1f, faceUp ? FlipOf(slot) : 1f, false);
        }

        GameArt.Smooth(sb);

        // Until the hole card is shown, the total counts the up card alone.
        if (t.Dealer.Count > 0)
        {
            bool shown = t.HoleShown;
            int total = shown ? BlackjackHands.Value(t.Dealer) : BlackjackHands.Value(new[] { t.Dealer[0] });

            string word = shown
                ? total > 21 ? L10n.T("Bust")
                    : BlackjackHands.Natural(t.Dealer) ? "Blackjack" : total.ToString()
                : total.ToString();

            CasinoArt.Pill(sb, DealerCard(0) + new Vector2(-60, 0), word,
                total > 21 ? CasinoArt.SoftRed : Cream, 0.7f, false);
        }

        for (int seat = 0; seat < 4; seat++)
        {
            BlackjackSeat b = t.Seats[seat];
            int hands = Math.Max(1, b.Hands.Count);

            GameArt.Sharp(sb);
            // Bet rings are drawn at every seat, empty or not, one for each hand.
            for (int i = 0; i < hands; i++)
                CasinoArt.BetRing(sb, Bet(seat, i, hands), 1.15f, Gold * 0.75f);

            if (b.Empty)
            {
                GameArt.Smooth(sb);
                continue;
            }

            // Before the cards come, a seat's bet sits in a single ring.
            if (b.Hands.Count == 0 && b.Bet > 0)
                CasinoArt.Chips(sb, Bet(seat, 0, 1) + new Vector2(0, 10), b.Bet, 1.15f, 5);

            for (int h = 0; h < b.Hands.Count; h++)
            {
                BlackjackHand hand = b.Hands[h];

                // A lost bet leaves the felt once its chips have set off for the tray.
                string betKey = "bjbet:" + seat + ":" + h;
                // A lost bet stays drawn until its flight to the tray starts, and from then the
                // flight draws the chips.
                if (!(hand.Result == ResultLose && t.Phase == BlackjackPhase.Payout
                    && !System.Linq.Enumerable.Any(_flights, f => f.From == betKey && Now < f.Start)))
                    CasinoArt.Chips(sb, Bet(seat, h, hands) + new Vector2(0, 10), hand.Bet, 1.15f, 5);

                for (int i = 0; i < hand.Cards.Count; i++)
                {
                    string slot = "bj:" + seat + ":" + h + ":" + i;
                    if (!Arrived(slot))
                        continue;

                    Vector2 size = CasinoArt.CardSize(1.1f);
                    CasinoArt.Card(sb, Cards(seat, h, i, hands) - size / 2, 1.1f, hand.Cards[i], true, 1f, FlipOf(slot), false);
                }
            }

            GameArt.Smooth(sb);

            for (int h = 0; h < b.Hands.Count; h++)
            {
                BlackjackHand hand = b.Hands[h];
                int value = BlackjackHands.Value(hand.Cards, out bool soft);

                // Soft totals under 21 show both counts, so ace-six reads 7/17; naturals and busts
                // get a word.
                string word = hand.Natural ? "Blackjack"
                    : value > 21 ? L10n.T("Bust")
                    : soft && value < 21 ? (value - 10) + "/" + value
                    : value.ToString();

                Color tint = value > 21 ? CasinoArt.SoftRed
                    : hand.Natural ? Gold : Cream;

                // Once paid out, the badge shows what the hand won or lost.
                if (hand.Result != ResultNone && t.Phase == BlackjackPhase.Payout)
                {
                    // A natural shows a 3-to-2 gain with integer division: a bet of 25 shows +37.
                    var result = hand.Result switch
                    {
                        ResultNatural => ("+" + (hand.Bet * 3 / 2).ToString("N0"), Gold),
                        ResultWin => ("+" + hand.Bet.ToString("N0"), CasinoArt.SoftGreen),
                        ResultPush => (L10n.T("Push"), Cream),
                        _ => ("-" + hand.Bet.ToString("N0"), CasinoArt.SoftRed),
                    };
                    word = result.Item1;
                    tint = result.Item2;
                }

                // The hand to act gets a white-on-brown badge.
                bool mine = seat == t.ToActSeat && h == t.ToActHand && t.Phase == BlackjackPhase.Playing;
                // The badge sits 32 pixels left of the first card, centred on its text.
                Vector2 badge = Cards(seat, h, 0, hands) + new Vector2(-32f - MusicDrawing.Measure(word, 0.66f) / 2, -6);
                CasinoArt.Pill(sb, badge, word, mine ? Color.White : tint, 0.66f, false, mine ? new Color(120, 84, 22) : (Color?)null);
            }
        }

        DrawFlights(sb, Where, 1.1f);

        for (int seat = 0; seat < 4; seat++)
        {
            BlackjackSeat b = t.Seats[seat];
            Vector2 core = Seat(seat);
            Vector2 chair = core + new Vector2(0, 34);
            bool faceRight = core.X < center.X;

            CasinoArt.Chair(sb, chair, faceRight, 1.4f);
            if (!b.Empty)
            {
                // Blackjack seats hold only players, so the bot index is not used.
                Player p = PlayerOf(SeatKind.Player, b.Player, 0);
                if (p != null)
                    CasinoArt.Seated(sb, p, chair + new Vector2(0, -10), faceRight, 1.4f, Resume);
            }
        }

        for (int seat = 0; seat < 4; seat++)
        {
            BlackjackSeat b = t.Seats[seat];
            if (b.Empty)
                continue;

            Vector2 core = Seat(seat);

            // The highlighted plate goes to the seat acting during play, and blackjack turns use a
            // 20-second clock.
            bool mine = seat == t.ToActSeat && t.Phase == BlackjackPhase.Playing;
            Rectangle plate = new Rectangle((int)core.X - 64, (int)core.Y + 40, 128, 42);
            CasinoArt.Plate(sb, plate, mine, false);

            MusicDrawing.RawText(sb, GameLobby.Name(b.Player), plate.X + 10, plate.Y + 5, Cream, 0.6f, plate.Width - 20);

            GameArt.Sharp(sb);
            CasinoArt.Chip(sb, new Vector2(plate.X + 16, plate.Y + 28), 1000, 0.7f);
            GameArt.Smooth(sb);
            MusicDrawing.RawText(sb, b.Stack.ToString("N0"), plate.X + 26, plate.Y + 20, Gold, 0.62f);

            if (t.Phase == BlackjackPhase.Betting)
            {
                // While betting, a ready seat shows Ready with a bet or Out without one, and "..."
                // while still choosing.
                string tag = b.Ready ? b.Bet > 0 ? L10n.T("Ready") : L10n.T("Out") : "...";
                float width = MusicDrawing.Measure(tag, 0.54f);
                MusicDrawing.RawText(sb, tag, plate.Right - 10 - width, plate.Y + 21,
                    b.Ready ? CasinoArt.SoftGreen : Muted, 0.54f);
            }

            if (mine)
                CasinoArt.Clock(sb, plate, (float)(t.Clock / 20.0));
        }

        DrawNotice(sb, new Rectangle(felt.X + 10, felt.Y + 10, 380, 24));

        DrawBlackjackBar(sb, bar, t, mySeat);
    }

    /// <summary>A yes/no chance: the word, the number, and a bar the colour moves along.</summary>
    private static void Odds(SpriteBatch sb, int x, int y, string label, double chance, Color color)
    {
        // chance is expected between 0 and 1; the bar is 110 pixels long at 100%.
        string numeral = ((int)Math.Round(chance * 100)) + "%";

        MusicDrawing.RawText(sb, L10n.T(label), x, y, Muted, 0.56f);
        float lw = MusicDrawing.Measure(L10n.T(label), 0.56f);
        MusicDrawing.RawText(sb, numeral, x + lw + 6, y - 1, color, 0.66f);

        Rectangle bar = new Rectangle(x, y + 16, 110, 4);
        MusicDrawing.Fill(sb, bar, Color.Black * 0.5f);
        MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, (int)(bar.Width * chance), bar.Height), color);
    }

    /// <summary>
    /// Bet chosen in the betting bar; it is kept between rounds and clamped again every frame.
    /// </summary>
    private static int _bet;

    private static void DrawBlackjackBar(SpriteBatch sb, Rectangle bar, BlackjackTable t, int mySeat)
    {
        BarBack(sb, bar);

        int x = bar.X + 12;
        int y = bar.Y + 11;

        if (mySeat < 0)
        {
            MusicDrawing.RawText(sb, L10n.T("Taking a seat..."), x, y + 8, Muted, 0.7f);
            return;
        }

        BlackjackSeat b = t.Seats[mySeat];

        int right = bar.Right - 12;
        Rectangle mine = CasinoArt.Pill(sb, new Vector2(right - 60, bar.Center.Y),
            b.Stack.ToString("N0"), Gold, 0.8f);
        if (MusicPlayerWindow.MouseIn(mine))
            MusicDrawing.Hover("casino:bjstack", L10n.T("Your chips at this table"));
        right = mine.X - 14;

        if (t.Phase == BlackjackPhase.Betting)
        {
            if (b.Ready)
            {
                // The clock rounds up, so 3.2 seconds left shows as 4s.
                string note = b.Bet > 0 ? L10n.F("Bet {0}  ·  {1}s", b.Bet.ToString("N0"), (int)Math.Ceiling(t.Clock))
                        : L10n.T("You sit this one out.");
                MusicDrawing.RawText(sb, note, x, y + 8, Muted, 0.7f, right - x);
                return;
            }

            // Below the minimum bet the only choice is to buy 40 minimum bets.
            if (b.Stack < t.MinBet)
            {
                int buy = t.MinBet * 40;
                if (CasinoArt.Button(sb, "casino:bjrebuy", new Rectangle(x, y, 230, 36),
                    L10n.F("Buy {0} chips", buy.ToString("N0")), GreenButton,
                    "From your wallet (the house gives some when it's empty)"))
                    CasinoNet.AddChips(buy);
                return;
            }

            // With no bet chosen yet it starts from last round's bet, limited by the stack. After
            // that the bet is clamped every frame between the minimum and the smaller of the
            // maximum and the stack.
            if (_bet <= 0)
                _bet = Math.Max(t.MinBet, Math.Min(b.LastBet, b.Stack));
            _bet = Math.Max(t.MinBet, Math.Min(Math.Min(t.MaxBet, b.Stack), _bet));

            GameArt.Sharp(sb);
            // Three chip buttons worth 1, 5 and 25 minimum bets: with bets from 50 they add 50,
            // 250 or 1,250.
            int[] denom = { t.MinBet, t.MinBet * 5, t.MinBet * 25 };
            foreach (int v in denom)
            {
                Rectangle r = new Rectangle(x, y, 36, 36);
                bool over = MusicPlayerWindow.MouseIn(r);
                CasinoArt.Chip(sb, new Vector2(r.Center.X, r.Center.Y - (over ? 2 : 0)), CasinoArt.ChipFor(v),
                    over ? 2.05f : 1.9f);
                if (over)
                {
                    MusicDrawing.Hover("casino:chip:" + v, L10n.F("+{0}  (right click: -{0})", v.ToString("N0")));
                    if (MusicPlayerWindow.Clicked)
                    {
                        MusicPlayerWindow.Clicked = false;
                        // A click adds the value up to the cap; a right click subtracts it down to
                        // the minimum.
                        _bet = Math.Min(Math.Min(t.MaxBet, b.Stack), _bet + v);
                        SoundEngine.PlaySound(SoundID.CoinPickup);
                    }
                    else if (MusicPlayerWindow.RightClicked)
                        _bet = Math.Max(t.MinBet, _bet - v);
                }
                x += 40;
            }
            GameArt.Smooth(sb);

            x += 6;
            Rectangle amt = new Rectangle(x, y + 4, 100, 28);
            GameOverlay.MenuPanel(sb, amt, new Color(12, 12, 24), new Color(8, 8, 16));
            string shown = _bet.ToString("N0");
            MusicDrawing.RawText(sb, shown, amt.Center.X - MusicDrawing.Measure(shown, 0.78f) / 2f, amt.Y + 5, Gold, 0.78f);

            x += 106;
            if (CasinoArt.Button(sb, "casino:bjmin", new Rectangle(x, y + 4, 54, 28), "Min", PlainButton))
                _bet = t.MinBet;

            x += 60;
            if (CasinoArt.Button(sb, "casino:bjdeal", new Rectangle(x, y, 140, 36), "Deal", GreenButton,
                "Put the bet and get the cards"))
                CasinoNet.Act(BlackjackBet, _bet);

            x += 146;
            // Sitting out is offered only with more than one player seated, and it sends a bet of
            // 0.
            if (t.Seated > 1 && CasinoArt.Button(sb, "casino:bjskip", new Rectangle(x, y, 110, 36), "Sit out",
                PlainButton, "Skip this round (the others play)"))
                CasinoNet.Act(BlackjackBet, 0);
            return;
        }

        bool toAct = t.Phase == BlackjackPhase.Playing && t.ToActSeat == mySeat;
        // The odds use the hand being played if it is this player's turn, else this player's first
        // hand.
        BlackjackHand hand = t.ToActSeat == mySeat && t.ToActHand < b.Hands.Count ? b.Hands[t.ToActHand]
            : System.Linq.Enumerable.FirstOrDefault(b.Hands);

        if (hand != null && t.Dealer.Count > 0 && t.Phase == BlackjackPhase.Playing)
        {
            double bust = BlackjackHands.BustChance(hand.Cards);
            double dealerBust = BlackjackHands.DealerBustChance(t.Dealer[0]);

            Odds(sb, right - 250, y + 1, "Bust if you hit", bust,
                bust > 0.5 ? CasinoArt.SoftRed : bust > 0.25 ? Gold : CasinoArt.SoftGreen);
            Odds(sb, right - 120, y + 1, "Dealer busts", dealerBust,
                dealerBust > 0.35 ? CasinoArt.SoftGreen : Gold);
        }

        if (!toAct)
        {
            string word = t.Phase == BlackjackPhase.Playing && t.ToActSeat >= 0
                ? L10n.F("{0} is playing...", GameLobby.Name(t.Seats[t.ToActSeat].Player))
                : t.Phase == BlackjackPhase.Dealer ? L10n.T("The dealer plays...") : "";
            MusicDrawing.RawText(sb, word, x, y + 8, Muted, 0.7f, right - x - 270);
            return;
        }

        // BestPlay picks one of the moves, and the matching button is drawn highlighted; double
        // and split are disabled when the table does not allow them.
        byte best = BlackjackHands.BestPlay(hand.Cards, t.Dealer[0], t.CanDouble(mySeat), t.CanSplit(mySeat));

        // The best play for the hand is highlighted.
        if (CasinoArt.Button(sb, "casino:hit", new Rectangle(x, y, 104, 36), "casino::Hit",
            GreenButton, "One more card", true, best == BlackjackHit))
            CasinoNet.Act(BlackjackHit, 0);
        x += 110;

        if (CasinoArt.Button(sb, "casino:stand", new Rectangle(x, y, 104, 36), "Stand", RedButton,
            "No more cards", true, best == BlackjackStand))
            CasinoNet.Act(BlackjackStand, 0);
        x += 110;

        if (CasinoArt.Button(sb, "casino:double", new Rectangle(x, y, 104, 36), "casino::Double",
            GoldButton, "Double the bet, take exactly one card", t.CanDouble(mySeat), best == BlackjackDouble))
            CasinoNet.Act(BlackjackDouble, 0);
        x += 110;

        if (CasinoArt.Button(sb, "casino:split", new Rectangle(x, y, 104, 36), "Split", BlueButton,
            "Two hands from a pair (same bet on the second)", t.CanSplit(mySeat), best == BlackjackSplit))
            CasinoNet.Act(BlackjackSplit, 0);
    }
}
}
