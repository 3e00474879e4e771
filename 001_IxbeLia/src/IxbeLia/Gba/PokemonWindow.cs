/*
 * Runs a floating game-console window inside the Terraria client and draws every page of it each
 * frame: the console with its screens, the games list, eight save slots, key bindings, the trainer
 * chooser and a browser for downloadable community games. All state is static and shared between
 * pages through a current page value, a focus flag and small per-page caches. Update runs the
 * emulator every frame with keys only while the window is focused, while Draw lays the window out
 * from the zoom and the screen size and then hands the body to one page. Downloads, pictures and
 * searches come from the finder; a finished download is added to the games the next time the Find
 * page draws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Gba.Trainer;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;
using Terraria.IO;
using static IxbeLia.Games.GameOverlay;

namespace IxbeLia.Gba {
    // A Game Boy Advance and DS console inside the client, in a window of its own,
    // with pages for the games, the saves, the controls, the trainer and finding
    // free games made by the community.
    public static class PokemonWindow {
        /// <summary>
        /// Only flips from the toggle on the Find page, which saves the client settings right
        /// after; it is passed to every search and is one of the inputs the cached result list is
        /// checked against.
        /// </summary>
        [Setting("GbaFinderAdult")]
        public static bool FinderShowsAdult;

        /// <summary>
        /// The layer name is shared by the surface registration, the focus calls and the hover ids,
        /// so the window is known to the host by this one string.
        /// </summary>
        static readonly Panel _panel = new Panel { Layer = "games:pokemon" };
        /// <summary>
        /// _registered makes the surface registration happen once; _open and _focused decide
        /// whether keys reach the game; _prevMouse holds last frame's left button so only a fresh
        /// press outside the window takes the focus away.
        /// </summary>
        static bool _registered, _open, _focused, _prevMouse;
        /// <summary>
        /// Only the Console page draws the screens and lets keys through; the other pages replace
        /// the console body and the side column.
        /// </summary>
        static Page _page = Page.Console;
        /// <summary>
        /// True while the file dialog is up; the add buttons are disabled and PickGames returns
        /// early until the dialog's callback clears it.
        /// </summary>
        static bool _pickerOpen;
        /// <summary>
        /// Set when games are dropped while Terraria is still in its menus; Update opens the Games
        /// page once a world is loaded and the local player is active.
        /// </summary>
        static bool _openWhenInWorld;

        /// <summary>
        /// Height of the title bar; the body starts 8 pixels below it and the window height
        /// subtracts it again.
        /// </summary>
        const int HeaderH = 46;

        /// <summary>
        /// The purple shell colors of the GBA body; ShellDark also fills the shoulder buttons at
        /// rest and the L/R glyphs on the Controls page.
        /// </summary>
        static readonly Color Shell       = new Color(58, 46, 120);
        static readonly Color ShellLight  = new Color(92, 78, 170);
        static readonly Color ShellDark   = new Color(34, 26, 74);
        static readonly Color Red         = new Color(220, 60, 60);
        static readonly Color Ink         = new Color(26, 30, 58);

        /// <summary>
        /// GbaPad and GbaSide are the handle and side column widths for GBA; MinZoom is the
        /// smallest screen zoom the header button cycles back to.
        /// </summary>
        const int GbaPad = 66, GbaSide = 170, MinZoom = 2;
        /// <summary>
        /// Height for a DS side column; SideMinH uses its own value instead, so this one is not
        /// read by the layout here.
        /// </summary>
        const int DsSideHeight = 520;
        /// <summary>
        /// Recomputed in every Draw from the screen size, from MinZoom up to 4; Zoom clamps the
        /// saved scale to it.
        /// </summary>
        static int _maxZoom = 4;
        /// <summary>
        /// The last screen size Draw was given; ScreenSize uses it so a DS screen can shrink to
        /// what fits before the window is placed.
        /// </summary>
        static int _screenW = 1920, _screenH = 1080;
        /// <summary>
        /// A DS zoom step is five sixths of a GBA one: zoom 3 gives a DS scale of 2.5, so each
        /// 256x192 screen becomes 640x480 if the screen leaves room.
        /// </summary>
        const float DsPixel = 5f / 6f;
        /// <summary>
        /// Vertical room the body needs besides the screen: header, frame, shoulders and the
        /// Select/Start row; ConsoleHeightFor adds it to the screen height.
        /// </summary>
        const int FrameH = 168;
        /// <summary>
        /// A DS shown on the Console page gets wider handles (78) and a wider side column (200)
        /// than a GBA (66 and 170); every other page keeps the GBA sizes.
        /// </summary>
        static int Pad => DsConsole ? 78 : GbaPad;
        static int Side => DsConsole ? 200 : GbaSide;
        /// <summary>
        /// True only on the Console page with a DS ROM loaded, so the Games or Saves pages of a DS
        /// game keep the GBA layout sizes.
        /// </summary>
        static bool DsConsole => DsShown && _page == Page.Console;

        /// <summary>
        /// Per-path cache for the Games page, case-insensitive like the paths; cleared when a
        /// download adds games and trimmed when a game is removed.
        /// </summary>
        static readonly Dictionary<string, GameEntry> _entries = new Dictionary<string, GameEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// What the Games page needs from a ROM file: Head is the start of the file, Missing means
        /// unreadable or rejected, Trainer means the character swap is supported, Ds picks the DS
        /// cartridge art.
        /// </summary>
        class GameEntry {
            public string Path;
            public byte[] Head;
            public string Title = "", Code = "";
            public bool Trainer, Missing, Ds;
        }

        /// <summary>
        /// Null is treated as "auto" by the list and by the Use button.
        /// </summary>
        static string _selected;          // which trainer is shown: "auto", "original", or a save's path
        /// <summary>
        /// Pixels the trainer list is scrolled, clamped each frame to the content height.
        /// </summary>
        static float _listScroll;
        /// <summary>
        /// The body chosen on the trainer page: 0 follows the character's sex, 1 and 2 force the
        /// family's male or female body.
        /// </summary>
        static int _selectedBody;

        // Taking a game out of the list needs a second click within three seconds.
        static string _confirmGame;
        /// <summary>
        /// Game time until which the second click on the same game's x button counts; three seconds
        /// after the first click.
        /// </summary>
        static double _confirmUntil;

        /// <summary>
        /// Scroll offset of the Games page grid, clamped each frame.
        /// </summary>
        static float _gamesScroll;

        // Confirming a destructive click: the same one twice, within three seconds.
        static (int Slot, string What, double Until) _confirm;

        static GbaButton? _listenButton;       // waiting for a key to rebind
        /// <summary>
        /// Which of the two key slots of _listenButton is waiting, 0 or 1.
        /// </summary>
        static int _listenSlot;
        /// <summary>
        /// Keyboard state of the previous Update; CaptureKey skips keys already down then, so only
        /// a new press is bound.
        /// </summary>
        static KeyboardState _prevKeys;

        /// <summary>
        /// Gap in pixels between two DS screens; ScreenSize, DsRects and the hinge drawing all use
        /// it, so they agree on where each screen is.
        /// </summary>
        const int Hinge = 14;

        // At most this many pictures of the Find page stay on the graphics
        // device, and only a few are uploaded per frame.
        const int FindTextureLimit = 72;
        /// <summary>
        /// Textures made this frame on the Find page; compared against FindUploadsPerFrame in
        /// FoundPicture.
        /// </summary>
        static int _findUploads;
        const int FindUploadsPerFrame = 3;

        /// <summary>
        /// Sets the finder's folders once, under the console's own folder; the null check on Folder
        /// makes later calls do nothing.
        /// </summary>
        internal static void EnsureFinderFolders() {
            if (GbaFinder.Folder != null) return;
            GbaFinder.Folder = Path.Combine(PokemonGame.Folder, "Finder");
            GbaFinder.RomFolder = Path.Combine(PokemonGame.Folder, "Roms", "Downloads");
        }
        // Called once a frame: the upload budget starts again.
        internal static void NewPictureFrame() => _findUploads = 0;

        /// <summary>
        /// Scroll of the results grid; reset to the top whenever the query, source, system or adult
        /// filter changes.
        /// </summary>
        static float _findScroll;
        /// <summary>
        /// Text of the search field; _findTypedAt is the time of its last change, which holds back
        /// the online search.
        /// </summary>
        static string _findQuery = "";
        static double _findTypedAt;
        /// <summary>
        /// Cached search result and the inputs it was made from: the game list instance, query,
        /// source, system, online flag, adult flag and the online results version.
        /// </summary>
        static List<FoundGame> _findResults;
        static List<FoundGame> _findResultsOf;
        static string _findResultsQuery;
        static FinderSource? _findResultsSource;
        static bool _findResultsOnline;
        static bool _findResultsAdult;
        static int _findResultsVersion;
        /// <summary>
        /// The source filter: null shows all sources.
        /// </summary>
        static FinderSource? _findSource;
        /// <summary>
        /// The system filter: null is both, false only GBA, true only DS.
        /// </summary>
        static bool? _findSystem;
        static bool? _findResultsSystem;

        // Textures are made only for the cards that are drawn: making one for
        // every result of every source on every frame would be too costly.
        static readonly Dictionary<string, Texture2D> _findTextures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Least recently used first: FoundPicture moves a URL to the end on each use and disposes
        /// from the front once more than FindTextureLimit are kept.
        /// </summary>
        static readonly LinkedList<string> _findTextureOrder = new LinkedList<string>();

        /// <summary>
        /// Switches to the Find page and loads the list if it is empty or older than 24 hours; a
        /// newer list is kept, the Refresh button forces a reload.
        /// </summary>
        static void OpenFinder() {
            EnsureFinderFolders();
            _page = Page.Find;
            // LoadedAt is compared in UTC; a list loaded 25 hours ago is loaded again on the next
            // open.
            if (GbaFinder.Games.Count == 0 || DateTime.UtcNow - GbaFinder.LoadedAt > TimeSpan.FromHours(24))
                GbaFinder.Load();
        }


        /// <summary>
        /// The last card of the Games grid: it opens the Find page on click; hover needs the mouse
        /// inside both the card and the clipped grid, so a card scrolled half out does not react
        /// outside the visible part.
        /// </summary>
        static void DrawFindCard(SpriteBatch sb, Rectangle card, Rectangle box) {
            bool hover = MusicPlayerWindow.MouseIn(card) && MusicPlayerWindow.MouseIn(box);
            // The fill lightens on hover, matching the add-games card.
            MusicDrawing.Box(sb, card, hover ? new Color(52, 78, 120) : new Color(34, 52, 82));

            // A dashed border, like the card that adds games.
            var border = new Color(120, 200, 255) * (hover ? 0.9f : 0.5f);
            // Dashes 5 pixels long every 10 pixels, on the top and bottom edges, then on the left
            // and right ones.
            for (int x = card.X + 6; x < card.Right - 6; x += 10) {
                MusicDrawing.Fill(sb, new Rectangle(x, card.Y + 4, 5, 2), border);
                MusicDrawing.Fill(sb, new Rectangle(x, card.Bottom - 6, 5, 2), border);
            }
            for (int y = card.Y + 6; y < card.Bottom - 6; y += 10) {
                MusicDrawing.Fill(sb, new Rectangle(card.X + 4, y, 2, 5), border);
                MusicDrawing.Fill(sb, new Rectangle(card.Right - 6, y, 2, 5), border);
            }

            // The glass sits above the three lines of text, centered on the card.
            MagnifyingGlass(sb, new Vector2(card.Center.X, card.Y + 68), 18, border);
            Tetris.Centered(sb, L10n.T("Find games"), card, card.Y + 110, Color.White, 0.72f);
            Tetris.Centered(sb, L10n.T("Free GBA and DS games by the community"), card, card.Y + 132, MusicPlayerWindow.MutedColor, 0.56f);
            Tetris.Centered(sb, L10n.T("itch.io, Universal-DB, Game Jolt..."), card, card.Y + 150, MusicPlayerWindow.MutedColor * 0.8f, 0.5f);
            // The click is consumed so nothing drawn later this frame reacts to it too.
            if (hover && MusicPlayerWindow.Clicked) {
                MusicPlayerWindow.Clicked = false;
                OpenFinder();
            }
        }

        // Drawn from small squares: a ring and a handle.
        internal static void MagnifyingGlass(SpriteBatch sb, Vector2 c, int radius, Color color) {
            // The ring's center is moved up and left by 0.3 of the radius so ring and handle
            // together stay centered on c. The ring is 40 squares 5 pixels wide; the handle is 9
            // squares 7 wide along the down-right diagonal, starting at 0.75 of the radius and 2.2
            // pixels apart per axis: for radius 18 it runs from 13.5 to 31.1 pixels from the
            // ring's center on each axis.
            var eye = c + new Vector2(-radius * 0.3f, -radius * 0.3f);
            for (int i = 0; i < 40; i++) {
                float a = i / 40f * MathHelper.TwoPi;
                var p = eye + new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * radius;
                MusicDrawing.Fill(sb, new Rectangle((int)p.X - 2, (int)p.Y - 2, 5, 5), color);
            }
            for (int i = 0; i < 9; i++) {
                var p = eye + new Vector2(1, 1) * (radius * 0.75f + i * 2.2f);
                MusicDrawing.Fill(sb, new Rectangle((int)p.X - 3, (int)p.Y - 3, 7, 7), color);
            }
        }

        /// <summary>
        /// Draws the search bar, source and system filters, the adult toggle, the refresh button, a
        /// count line and then either the results grid or a message; downloads that finished are
        /// turned into games before anything is drawn.
        /// </summary>
        static void DrawFindPage(SpriteBatch sb, Rectangle area) {
            // Back leaves for the Games page, and the search field gives up the keyboard so typing
            // does not go on into a hidden field.
            if (PageHeader(sb, area, "Find games", "Free Game Boy Advance and DS games made by the community, from Homebrew Hub, Universal-DB, itch.io, Game Jolt and archive.org.")) {
                if (MusicPlayerWindow.FocusedField == "pkmn:find") MusicPlayerWindow.FocusedField = null;
                _page = Page.Games;
                return;
            }

            // Finished downloads are taken before searching so a game that was just added shows as
            // "In your games" on this frame.
            TakeFoundGames();
            // Resets the picture budget here as well as in NewPictureFrame, so the cards of this
            // page always have their three uploads for the frame.
            _findUploads = 0;

            // Row of the search bar, just under the page header line at 48.
            int barY = area.Y + 58;
            // The field takes a quarter of the page, at most 260 pixels; the filter buttons follow
            // it.
            var search = new Rectangle(area.X + 12, barY, Math.Min(260, area.Width / 4), 30);
            string newQuery = MusicDrawing.Field(sb, "pkmn:find", search, _findQuery, "Search games...", 40, true);
            // Each change remembers when it was typed, which holds the online search back, and
            // jumps the grid to the top.
            if (newQuery != _findQuery) { _findQuery = newQuery; _findTypedAt = GameArt.Now; _findScroll = 0; }

            // Each source button returns the x where the next one starts; null as the source means
            // all of them.
            int buttonX = search.Right + 10;
            buttonX = SourceButton(sb, buttonX, barY, "All", null);
            buttonX = SourceButton(sb, buttonX, barY, "Homebrew Hub", FinderSource.HomebrewHub);
            buttonX = SourceButton(sb, buttonX, barY, "Universal-DB", FinderSource.UniversalDb);
            buttonX = SourceButton(sb, buttonX, barY, "itch.io", FinderSource.Itch);
            buttonX = SourceButton(sb, buttonX, barY, "Game Jolt", FinderSource.GameJolt);
            buttonX = SourceButton(sb, buttonX, barY, "archive.org", FinderSource.Archive);

            // Games for adults stay hidden unless this is ticked; the choice is
            // kept with the settings.
            var adultTag = new Rectangle(buttonX + 4, barY, 66, 30);
            // The button has no label of its own: the check box and "18+" are drawn over it below.
            bool toggled = MusicDrawing.TextButton(sb, "pkmn:find:adult", adultTag, "",
                FinderShowsAdult ? new Color(150, 46, 64) : MusicPlayerWindow.PanelColor,
                FinderShowsAdult ? "Games for adults are shown (click to hide them)" : "Show games for adults too");
            var box = new Rectangle(adultTag.X + 8, adultTag.Y + 9, 12, 12);
            MusicDrawing.Fill(sb, box, Color.Black * 0.5f);
            GameArt.Frame(sb, box, Color.White * 0.8f);
            if (FinderShowsAdult) MusicDrawing.Fill(sb, new Rectangle(box.X + 3, box.Y + 3, 6, 6), Color.White);
            MusicDrawing.RawText(sb, "18+", adultTag.X + 26, adultTag.Y + 6, Color.White, 0.72f);
            // Changing the filter scrolls back to the top and saves the settings at once, so the
            // choice survives a restart.
            if (toggled) { FinderShowsAdult = !FinderShowsAdult; _findScroll = 0; ClientSettings.Save(); }

            var refresh = new Rectangle(area.Right - 112, barY, 100, 30);
            // Disabled while a load is running; a forced load ignores the 24-hour rule.
            if (MusicDrawing.TextButton(sb, "pkmn:find:refresh", refresh, GbaFinder.Loading ? "Looking..." : "Refresh",
                MusicPlayerWindow.PanelColor, "Look at the sites again (the list is kept for a day)", !GbaFinder.Loading))
                GbaFinder.Load(force: true);

            // Second row: the console filter, then the count at the right edge.
            int pillsY = barY + 38;
            MusicDrawing.RawText(sb, L10n.T("Console"), area.X + 14, pillsY + 6, MusicPlayerWindow.MutedColor, 0.62f);
            // The pills start after the measured width of the translated word plus 10 pixels.
            int pillX = area.X + 14 + (int)MusicDrawing.Measure(L10n.T("Console"), 0.62f) + 10;
            pillX = SystemButton(sb, pillX, pillsY, "Both", null, "GBA and DS games");
            pillX = SystemButton(sb, pillX, pillsY, "GBA", false, "Only Game Boy Advance games");
            pillX = SystemButton(sb, pillX, pillsY, "DS", true, "Only Nintendo DS games (the DS emulator is downloaded the first time you play one)");

            // Cached: a new search is made only when one of its inputs changed.
            var results = FindResults();
            // No count while the first load runs, since there is nothing to count; during a later
            // reload or an online search a note goes in front of it.
            string info = GbaFinder.Loading && GbaFinder.Games.Count == 0 ? ""
                : L10n.F("{0} games", results.Count);
            if (GbaFinder.Loading && GbaFinder.Games.Count > 0) info = L10n.T("Updating the list...") + "  " + info;
            if (GbaFinder.OnlineSearches > 0) info = L10n.T("Searching Game Jolt and archive.org...") + "  " + info;
            float w = MusicDrawing.Measure(info, 0.62f);
            // The count is left out when it would run into the pills, instead of overlapping them.
            if (pillX + w + 12 < area.Right - 12)
                MusicDrawing.RawText(sb, info, area.Right - 12 - w, pillsY + 6, MusicPlayerWindow.MutedColor, 0.62f);

            // The grid ends 30 pixels above the page bottom, leaving room for the footer line
            // drawn at Bottom - 22.
            var grid = new Rectangle(area.X + 12, pillsY + 36, area.Width - 24, area.Bottom - (pillsY + 36) - 30);
            Tetris.Centered(sb, L10n.T("These games come from other sites: what you download, and what you do with it, is your own responsibility."), area, area.Bottom - 22, MusicPlayerWindow.MutedColor * 0.85f, 0.5f);

            // With no results the empty-state box replaces the grid.
            if (results.Count == 0) { DrawFindEmpty(sb, grid); return; }
            DrawFoundGrid(sb, grid, results);
        }

        /// <summary>
        /// Draws one source filter and returns the x for the next; the width is the translated
        /// label at 0.78 plus 26 pixels of padding, and the button is shown on when it matches
        /// _findSource, which is also what a click sets.
        /// </summary>
        static int SourceButton(SpriteBatch sb, int x, int y, string label, FinderSource? source) {
            int MinWidth = (int)MusicDrawing.Measure(L10n.T(label), 0.78f) + 26;
            if (Choice(sb, "pkmn:find:src:" + label, new Rectangle(x, y, MinWidth, 30), label, _findSource == source, null)) { _findSource = source; _findScroll = 0; }
            return x + MinWidth + 6;
        }

        /// <summary>
        /// Same as SourceButton for the console filter, 28 pixels high to fit the second row; null
        /// stands for both systems.
        /// </summary>
        static int SystemButton(SpriteBatch sb, int x, int y, string label, bool? ds, string tip) {
            int MinWidth = (int)MusicDrawing.Measure(L10n.T(label), 0.78f) + 26;
            if (Choice(sb, "pkmn:find:sys:" + label, new Rectangle(x, y, MinWidth, 28), label, _findSystem == ds, tip)) { _findSystem = ds; _findScroll = 0; }
            return x + MinWidth + 6;
        }

        // The online search waits until you pause typing; the list is worked out
        // again only when something it depends on has changed.
        static List<FoundGame> FindResults() {
            // Online results are asked for only once 0.7 seconds have passed since the last
            // keystroke: typing at 10.0 gives a local search at 10.5, and at 10.8 the online flag
            // turns true, which changes one input and so makes a new search.
            var all = GbaFinder.Games;
            bool words = GameArt.Now - _findTypedAt > 0.7;
            // Read with Volatile because the online searches bump this counter elsewhere; a new
            // value makes the list be worked out again so their results appear.
            int version = Volatile.Read(ref GbaFinder.OnlineVersion);
            // ReferenceEquals catches a reload that swaps in a new game list even when the filters
            // are unchanged.
            if (_findResults == null || !ReferenceEquals(_findResultsOf, all) || _findResultsQuery != _findQuery
                || _findResultsSource != _findSource || _findResultsSystem != _findSystem || _findResultsOnline != words || _findResultsAdult != FinderShowsAdult
                || _findResultsVersion != version)
                _findResults = GbaFinder.Search(_findQuery, _findSource, _findSystem, FinderShowsAdult, online: words);
            // The inputs are stored after every call, so the next frame compares against what this
            // result came from.
            _findResultsSystem = _findSystem;
            _findResultsOf = all;
            _findResultsQuery = _findQuery;
            _findResultsSource = _findSource;
            _findResultsOnline = words;
            _findResultsAdult = FinderShowsAdult;
            _findResultsVersion = version;
            return _findResults;
        }

        /// <summary>
        /// Three cases: a progress bar while loading, a retry button when the load gave nothing,
        /// and a no-match message when only the filters hide everything.
        /// </summary>
        static void DrawFindEmpty(SpriteBatch sb, Rectangle box) {
            MusicDrawing.Box(sb, box, Color.Black * 0.18f);

            string words;
            string detail = null;
            if (GbaFinder.Loading) {
                words = L10n.T("Looking for games...");
                // The total is at least 1 so the fraction never divides by zero, and the fraction
                // is capped at 1: 3 of 8 sources done fills 90 of the 240 pixels.
                int total = Math.Max(1, GbaFinder.LoadTotal);
                float done = Math.Min(1f, (float)GbaFinder.LoadDone / total);
                var bar = new Rectangle(box.Center.X - 120, box.Center.Y + 14, 240, 8);
                MusicDrawing.Fill(sb, bar, Color.Black * 0.4f);
                MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, (int)(bar.Width * done), bar.Height), MusicPlayerWindow.AccentColor);
            } else if (GbaFinder.Games.Count == 0) {
                words = L10n.T("No games could be found.");
                // The load's own problem text, if it has one, goes under the message.
                detail = GbaFinder.LoadProblem;
                var retry = new Rectangle(box.Center.X - 60, box.Center.Y + 40, 120, 30);
                if (MusicDrawing.TextButton(sb, "pkmn:find:retry", retry, "Try again", new Color(60, 140, 80))) GbaFinder.Load(force: true);
            } else {
                words = L10n.T("Nothing matches that.");
                detail = L10n.T("Try other words, or both sources.");
            }
            Tetris.Centered(sb, words, box, box.Center.Y - 22, Color.White, 0.8f);
            if (detail != null) Tetris.Centered(sb, detail, box, box.Center.Y + 2, MusicPlayerWindow.MutedColor, 0.56f);
        }

        static void DrawFoundGrid(SpriteBatch sb, Rectangle box, List<FoundGame> results) {
            // Cards are 190 wide with 12 between; 8 pixels are kept for the scroll bar and the
            // missing trailing gap is added back. A 820-wide box holds (820 - 8 + 12) / 202 = 4
            // cards, and 10 results need (10 + 3) / 4 = 3 rows, so 3 * 264 - 12 = 780 pixels of
            // content.
            int perRow = Math.Max(1, (box.Width - 8 + 12) / (190 + 12));
            int rows = (results.Count + perRow - 1) / perRow;
            float contentHeight = rows * (252 + 12) - 12;

            // The wheel is used only over the grid, and zeroed so the rest of the window does not
            // scroll too.
            if (MusicPlayerWindow.WheelDelta != 0 && MusicPlayerWindow.MouseIn(box)) {
                _findScroll -= (MusicPlayerWindow.WheelDelta / 2f);
                MusicPlayerWindow.WheelDelta = 0;
            }
            // Clamped each frame so a shorter list after a filter change cannot leave the grid
            // scrolled past its end.
            _findScroll = MathHelper.Clamp(_findScroll, 0, Math.Max(0, contentHeight - box.Height));

            // Centers the cards: in the 820 example the grid is 796 wide, so it starts 8 pixels in
            // from the left.
            int gridWidth = perRow * (190 + 12) - 12;
            int left = box.X + (box.Width - 8 - gridWidth) / 2;
            // Skips the rows above the view; with scroll 300 and 4 per row the loop starts at the
            // fourth result, the first card of the second row.
            int first = Math.Max(0, (int)(_findScroll / (252 + 12)) * perRow);

            // The batch is ended and begun again with a scissor test so cards scrolled partly out
            // are cut at the box edge; the box is turned into screen pixels and kept within the
            // viewport.
            var dev = Main.instance.GraphicsDevice;
            var oldScissor = dev.ScissorRectangle;
            var clip = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };
            sb.End();
            dev.ScissorRectangle = Rectangle.Intersect(MusicPlayerWindow.ToScreen(box), dev.Viewport.Bounds);
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, clip, null, Main.UIScaleMatrix);
            // The finally block restores the rasterizer, the scissor and the ordinary batch even
            // if a card throws, so the rest of the window is not drawn clipped.
            try {
                // GameArt draws with this rasterizer while set, so its own batch restarts keep the
                // clip.
                GameArt.Raster = clip;
                for (int i = first; i < results.Count; i++) {
                    var card = new Rectangle(left + (i % perRow) * (190 + 12),
                        box.Y + (i / perRow) * (252 + 12) - (int)_findScroll, 190, 252);
                    // Rows are laid out top to bottom, so the first card below the box ends the
                    // loop.
                    if (card.Y > box.Bottom) break;
                    if (card.Bottom < box.Y) continue;
                    DrawFoundCard(sb, card, box, results[i]);
                }
            } finally {
                GameArt.Raster = RasterizerState.CullCounterClockwise;
                sb.End();
                dev.ScissorRectangle = oldScissor;
                Resume(sb);
            }

            // The bar appears only when the content is taller than the box: with a 400 box and 780
            // of content the thumb is 400 * 400 / 780 = 205 pixels, and at scroll 190 of 380 it
            // sits 97 pixels down.
            if (contentHeight > box.Height) {
                var track = new Rectangle(box.Right - 4, box.Y, 4, box.Height);
                MusicDrawing.Fill(sb, track, Color.Black * 0.4f);
                int thumb = Math.Max(24, (int)(box.Height * box.Height / contentHeight));
                int thumbY = track.Y + (int)((box.Height - thumb) * (_findScroll / Math.Max(1, contentHeight - box.Height)));
                MusicDrawing.Fill(sb, new Rectangle(track.X, thumbY, 4, thumb), MusicPlayerWindow.MutedColor);
            }
        }

        /// <summary>
        /// One result card: cover band with chips, title, author, a status area and a Get/Play
        /// button with an info button beside it.
        /// </summary>
        static void DrawFoundCard(SpriteBatch sb, Rectangle card, Rectangle box, FoundGame g) {
            // Done once per result: a game already on disk is marked done without downloading, and
            // for a multi-file collection the files of its platform not owned yet are counted, so
            // 5 .gba files with 2 owned leave 3 more to get.
            if (!g.Checked) {
                g.Checked = true;
                if (g.Status == FinderStatus.None && GbaFinder.AlreadyGot(g) is List<string> owned) {
                    g.Roms = owned;
                    g.Status = FinderStatus.Done;
                    if (g.Source == FinderSource.Archive && g.IaFiles != null)
                        g.More = Math.Max(0, g.IaFiles.Count(f =>
                            f.EndsWith(g.Ds ? ".nds" : ".gba", StringComparison.OrdinalIgnoreCase)) - owned.Count);
                }
            }
            // Hover needs the mouse both on the card and inside the visible grid.
            bool hover = MusicPlayerWindow.MouseIn(card) && MusicPlayerWindow.MouseIn(box);
            bool got_ = g.Status == FinderStatus.Done;
            MusicDrawing.Box(sb, card, got_ ? new Color(50, 70, 104) : hover ? new Color(58, 72, 136) : new Color(42, 52, 100));

            // The cover fills its band, cropped to it; without one, a cartridge
            // in the source's color stands in.
            var artRect = new Rectangle(card.X + 8, card.Y + 8, card.Width - 16, 116);
            // Dark backing in case the cover does not cover the band.
            MusicDrawing.Fill(sb, artRect, new Color(14, 16, 30));
            var art = FoundPicture(g.Cover);
            if (art != null) {
                // The larger of the two ratios fills the band and crops the rest, centered: a
                // 300x300 cover in the 174x116 band scales by 0.58, so a 300x200 strip from y 50
                // is drawn.
                float scale = Math.Max(artRect.Width / (float)art.Width, artRect.Height / (float)art.Height);
                int srcW = Math.Min(art.Width, (int)Math.Ceiling(artRect.Width / scale));
                int srcH = Math.Min(art.Height, (int)Math.Ceiling(artRect.Height / scale));
                var source = new Rectangle((art.Width - srcW) / 2, (art.Height - srcH) / 2, srcW, srcH);
                sb.Draw(art, artRect, source, Color.White);
            } else if (g.Ds) {
                // Without a cover a DS result gets a DS card; a GBA one gets a cartridge tinted by
                // its source.
                DsCartridge(sb, new Rectangle(artRect.X + 40, artRect.Y + 10, artRect.Width - 80, artRect.Height - 20), null, g.Title ?? "");
            } else {
                Cartridge(sb, new Rectangle(artRect.X + 34, artRect.Y + 10, artRect.Width - 68, artRect.Height - 20),
                    g.Source == FinderSource.HomebrewHub ? new Color(70, 120, 110)
                        : g.Source == FinderSource.GameJolt ? new Color(110, 130, 60)
                        : g.Source == FinderSource.Archive ? new Color(80, 100, 140)
                        : new Color(120, 80, 110), null, g.Title ?? "");
            }
            GameArt.Frame(sb, artRect, Color.Black * 0.6f);
            // The description shows as a tooltip over the picture, wrapped to 9 lines of up to 56
            // characters.
            if (hover && MusicPlayerWindow.MouseIn(artRect) && !string.IsNullOrEmpty(g.Description))
                MusicDrawing.Hover("pkmn:find:about:" + g.Key, Wrap(g.Description, 56, 9));

            // The platform and the source go at the top of the picture.
            int tagX = GameOverlay.Chip(sb, g.Ds ? "DS" : "GBA", artRect.X + 4, artRect.Y + 4,
                (g.Ds ? DsTagColor : GbaTagColor) * 0.95f, Color.White, artRect.Right - 4);
            // Chips go left to right from the x the previous one returned; each source gets its
            // own label and color, and all chips stop at the band's right edge.
            tagX = GameOverlay.Chip(sb, g.Source == FinderSource.HomebrewHub ? "Homebrew Hub" : g.Source == FinderSource.UniversalDb ? "Universal-DB" : g.Source == FinderSource.GameJolt ? "Game Jolt" : g.Source == FinderSource.Archive ? "archive.org" : "itch.io",
                tagX, artRect.Y + 4, (g.Source == FinderSource.HomebrewHub ? HubColor : g.Source == FinderSource.UniversalDb ? UniversalDbColor : g.Source == FinderSource.GameJolt ? GameJoltColor : g.Source == FinderSource.Archive ? ArchiveColor : ItchColor) * 0.92f, Color.White, artRect.Right - 4);
            // The adult chip follows the source chip only for results marked adult.
            if (g.Adult) GameOverlay.Chip(sb, "18+", tagX, artRect.Y + 4, new Color(170, 50, 70) * 0.95f, Color.White, artRect.Right - 4);

            // Title and author are cut to the card width, 9 pixels in from each side.
            MusicDrawing.RawText(sb, g.Title, card.X + 9, card.Y + 130, Color.White, 0.66f, card.Width - 18);
            if (!string.IsNullOrEmpty(g.Author))
                MusicDrawing.RawText(sb, L10n.F("by {0}", g.Author), card.X + 9, card.Y + 148, MusicPlayerWindow.MutedColor, 0.54f, card.Width - 18);

            int buttonY = card.Bottom - 30;
            int blurbY = card.Y + 166;
            // The area under the title depends on the download state: progress, the failure text,
            // an "In your games" chip or the short blurb.
            switch (g.Status) {
                case FinderStatus.Working: {
                    // Size and received bytes are read with Interlocked so a 64-bit value is never
                    // seen half-written; a size of 0 means it is not known yet.
                    long total = Interlocked.Read(ref g.Size), got = Interlocked.Read(ref g.Got);
                    var bar = new Rectangle(card.X + 9, blurbY + 6, card.Width - 18, 6);
                    MusicDrawing.Fill(sb, bar, Color.Black * 0.45f);
                    if (total > 0) MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, (int)(bar.Width * Math.Min(1, (double)got / total)), bar.Height), MusicPlayerWindow.AccentColor);
                    else {
                        // A block sweeps along the bar until the size is known.
                        int offset = (int)(GameArt.Now * 90 % (bar.Width + 40)) - 40;
                        var sweep = Rectangle.Intersect(new Rectangle(bar.X + offset, bar.Y, 40, bar.Height), bar);
                        MusicDrawing.Fill(sb, sweep, MusicPlayerWindow.AccentColor);
                    }
                    MusicDrawing.RawText(sb, g.Message, card.X + 9, blurbY + 18, MusicPlayerWindow.MutedColor, 0.5f, card.Width - 18);
                    break;
                }
                case FinderStatus.Failed: {
                    // A failure shows up to three wrapped lines of its message in red.
                    var lines = Wrap(g.Message ?? "", 34, 3).Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                        MusicDrawing.RawText(sb, lines[i], card.X + 9, blurbY + i * 14, new Color(255, 150, 150), 0.5f, card.Width - 18);
                    break;
                }
                case FinderStatus.Done:
                    GameOverlay.Chip(sb, L10n.T("In your games"), card.X + 9, blurbY + 2, new Color(60, 140, 80), Color.White, card.Right - 9);
                    break;
                default:
                    // The blurb is left out when it only repeats the title.
                    if (!string.IsNullOrEmpty(g.Blurb) && g.Blurb != g.Title) {
                        var lines = Wrap(g.Blurb, 34, 3).Split('\n');
                        for (int i = 0; i < lines.Length; i++)
                            MusicDrawing.RawText(sb, lines[i], card.X + 9, blurbY + i * 14, new Color(200, 206, 226), 0.5f, card.Width - 18);
                    }
                    break;
            }

            // The main button leaves 32 pixels on the right for the info button.
            var button = new Rectangle(card.X + 9, buttonY, card.Width - 18 - 32, 24);
            // A finished collection with files not owned yet offers those next instead of Play.
            bool More = g.Status == FinderStatus.Done && g.More > 0;
            string label = More ? L10n.F("Get more ({0})", g.More)
                : g.Status switch { FinderStatus.Working => "Getting...", FinderStatus.Done => "Play", FinderStatus.Failed => "Try again", _ => "Get" };
            string tip = More ? "The next ROMs of this collection (the ones you have are in your games)"
                : g.Status switch { FinderStatus.Working => null, FinderStatus.Done => "Play it now", _ => "Download it and add it to your games" };
            // Disabled while the download runs; a failed game uses the same call to try again.
            if (MusicDrawing.TextButton(sb, "pkmn:find:get:" + g.Key, button, label,
                    g.Status == FinderStatus.Failed ? new Color(150, 90, 60) : new Color(60, 140, 80), tip,
                    g.Status != FinderStatus.Working))
            {
                // Play needs at least one ROM path; a done game without one is fetched again.
                if (More) GbaFinder.Get(g);
                else if (g.Status == FinderStatus.Done && g.Roms != null && g.Roms.Count > 0) PlayFound(g);
                else GbaFinder.Get(g);
            }

            // The info button opens the source's page only when the result has one; OpenPage
            // itself accepts only http and https links.
            var info = new Rectangle(card.Right - 9 - 26, buttonY, 26, 24);
            if (MusicDrawing.TextButton(sb, "pkmn:find:page:" + g.Key, info, "i", MusicPlayerWindow.PanelColor,
                    "Open its page in your browser (more about it)", true) && !string.IsNullOrEmpty(g.Page))
                OpenPage(g.Page);
        }

        // The tag colors of the sources and the platforms.
        static readonly Color HubColor = new Color(46, 132, 96);
        static readonly Color ItchColor = new Color(196, 64, 72);
        static readonly Color GameJoltColor = new Color(96, 132, 24);
        static readonly Color ArchiveColor = new Color(70, 92, 150);
        static readonly Color UniversalDbColor = new Color(150, 96, 40);
        static readonly Color GbaTagColor = new Color(98, 78, 182);
        static readonly Color DsTagColor = new Color(44, 120, 176);

        // A game that is already downloaded goes straight to the console.
        static void PlayFound(FoundGame g) {
            // The first listed ROM still on disk is played; when none is left the result goes back
            // to not downloaded so its card offers Get again.
            string first = g.Roms.FirstOrDefault(File.Exists);
            if (first == null) { g.Status = FinderStatus.None; g.Roms = null; return; }
            // Only files that exist are added; the same files may already be in the list.
            PokemonGame.AddGames(g.Roms.Where(File.Exists));
            // Compared before SelectGame changes the current path, so a game already running is
            // not restarted.
            bool wasPlaying = string.Equals(first, PokemonGame.RomPath, StringComparison.OrdinalIgnoreCase);
            if (PokemonGame.SelectGame(first)) {
                _page = Page.Console;
                _focused = true;
                // Starts from the resume point when one exists and resuming is on, otherwise from
                // power-on; a game already running keeps going.
                if (!wasPlaying || !PokemonGame.Playing) PokemonGame.Start(PokemonGame.HasResume && PokemonGame.Resume);
            }
        }

        // Games that finished downloading become games of the console.
        static void TakeFoundGames() {
            // Drains the finder's finished queue on the drawing thread, since adding games changes
            // the list the Games page reads. A file the console refuses marks its result failed
            // with the console's reason or a general message; a success empties the entry cache so
            // every card is read again, and shows a toast.
            while (GbaFinder.Finished.TryDequeue(out var g)) {
                string added = PokemonGame.AddGames(g.Roms);
                if (added == null) {
                    g.Status = FinderStatus.Failed;
                    g.Message = PokemonGame.Problem ?? "It isn't a Game Boy Advance or DS game.";
                    continue;
                }
                _entries.Clear();
                PokemonGame.ShowToast(L10n.F("Added to your games: {0}", g.Title));
            }
        }

        // The source's own picture, made into a texture once. Null means no
        // cover, or none ready yet. Only the most recent textures are kept, so
        // old findings do not stay on the graphics device.
        internal static Texture2D FoundPicture(string url) {
            // An empty URL means no cover. A known URL is moved to the end of the use order; a
            // null or disposed texture kept under it gives null and is not made again.
            if (string.IsNullOrEmpty(url)) return null;
            if (_findTextures.TryGetValue(url, out var texture)) {
                _findTextureOrder.Remove(url);
                _findTextureOrder.AddLast(url);
                return texture != null && !texture.IsDisposed ? texture : null;
            }

            // Only a few uploads per frame: the rest come up on the next frames.
            if (_findUploads >= FindUploadsPerFrame) return null;

            bool failed;
            var raw = GbaFinder.TakePicture(url, out failed);
            // Null without failure means the finder has no picture yet; nothing is counted or
            // cached, so the next frame asks again.
            if (raw == null && !failed) return null;  // not ready yet

            // A failed picture still uses one upload and is cached as null, so it is not asked for
            // again.
            _findUploads++;
            if (raw != null) {
                try {
                    texture = new Texture2D(Main.instance.GraphicsDevice, raw.Width, raw.Height);
                    var colors = new Color[raw.Argb.Length];
                    // Each pixel is a packed ARGB int: alpha in the top byte, then red, green and
                    // blue. 0x80FF0000 gives red 255, green 0, blue 0 and alpha 128; masking with
                    // 0xFF makes the arithmetic shift of a negative int harmless.
                    for (int i = 0; i < colors.Length; i++) {
                        int p = raw.Argb[i];
                        colors[i] = new Color((p >> 16) & 0xFF, (p >> 8) & 0xFF, p & 0xFF, (p >> 24) & 0xFF);
                    }
                    texture.SetData(colors);
                } catch (Exception e) { ClientLog.LogOnce(e); texture = null; }
            }
            _findTextures[url] = texture;
            _findTextureOrder.AddLast(url);
            // Evicts from the least recently used end, disposing the texture, until 72 remain;
            // null entries count toward the limit too.
            while (_findTextureOrder.Count > FindTextureLimit) {
                string old = _findTextureOrder.First.Value;
                _findTextureOrder.RemoveFirst();
                if (_findTextures.TryGetValue(old, out var t)) { t?.Dispose(); _findTextures.Remove(old); }
            }
            return texture;
        }

        // Short lines for a card: whole words, maxLines lines at most.
        internal static string Wrap(string text, int width, int maxLines) {
            // Line breaks become spaces and empty words are dropped. A word goes to a new line
            // when it would pass width; a single word longer than width is kept whole. With width
            // 4: "a bb ccc" and two lines gives "a bb\nccc", the same text with one line gives
            // "a...", since the text was cut and "a bb" is shortened to width - 3 characters
            // before the dots.
            var words = (text ?? "").Replace("\r", "").Replace("\n", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var lines = new List<string>();
            var line = new System.Text.StringBuilder();
            foreach (var w in words) {
                // The line is closed before the word that does not fit; when that fills maxLines
                // the loop stops with the word unused and the line empty.
                if (line.Length > 0 && line.Length + 1 + w.Length > width) {
                    lines.Add(line.ToString()); line.Clear();
                    if (lines.Count == maxLines) break;
                }
                if (line.Length > 0) line.Append(' ');
                line.Append(w);
            }
            // The last open line is kept only if there is still room for it.
            if (lines.Count < maxLines && line.Length > 0) { lines.Add(line.ToString()); line.Clear(); }
            // Dots go on the last line when text was left over: either a line that did not fit, or
            // full lines whose joined text is shorter than all the words joined.
            if ((line.Length > 0 || lines.Count == maxLines && string.Join(" ", lines).Length < string.Join(" ", words).Length) && lines.Count > 0) {
                string last = lines[lines.Count - 1];
                // The last line is cut to width - 3 characters so the dots keep it within the
                // width.
                lines[lines.Count - 1] = (last.Length > width - 3 ? last.Substring(0, width - 3) : last) + "...";
            }
            return string.Join("\n", lines);
        }

        internal static void OpenPage(string url) {
            if (!url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) return;
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch (Exception e) { ClientLog.LogOnce(e); }
        }

        public static bool IsOpen => _open;
        /// <summary>
        /// While minimized only a small bar is drawn and the game gets no keys.
        /// </summary>
        public static bool Minimized { get; private set; }

        /// <summary>
        /// Does nothing while Terraria is in its menus. The first opening registers the surface; a
        /// play is counted only when the window was closed. Opening also restores and focuses it,
        /// loads the chosen ROM and raises the window above the other floating ones.
        /// </summary>
        public static void Open() {
            if (Main.gameMenu) return;
            Ensure();
            if (!_open) GamePlays.Count(GamePlays.Gba);
            _open = true;
            Minimized = false;
            _focused = true;
            PokemonGame.LoadRom();
            MusicPlayerWindow.BringSurfaceToFront(_panel.Layer);
        }

        /// <summary>
        /// Opens the trainer page when the loaded game supports it, otherwise the Games page; the
        /// _open check catches Open refusing in the menus.
        /// </summary>
        public static void OpenTrainer() {
            Open();
            if (!_open) return;
            if (PokemonGame.SupportsTrainer) { OpenTrainerPage(); return; }
            _page = Page.Games;
        }

        public static void OpenGames() {
            Open();
            if (_open) _page = Page.Games;
        }

        /// <summary>
        /// Stops the game and puts the window back on the console page for the next opening.
        /// </summary>
        public static void Close() {
            PokemonGame.Stop();
            _open = false;
            _focused = false;
            _page = Page.Console;
        }

        /// <summary>
        /// Registers the window with the host once: it is shown while open outside the menus,
        /// hit-tested by the panel's screen rectangle and drawn by Draw. The game is also stopped
        /// when Terraria exits.
        /// </summary>
        static void Ensure() {
            if (_registered) return;
            _registered = true;
            MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface {
                Layer = _panel.Layer,
                Shown = () => _open && !Main.gameMenu,
                ScreenRect = () => _panel.ScreenRect,
                Draw = PokemonWindow.Draw
            });
            Main.instance.Exiting += (sender, args) => PokemonGame.Stop();
        }

        /// <summary>
        /// Runs once a frame before drawing. A pending open from dropped files happens once a world
        /// is loaded; a closed window still updates the game with no keys, and going back to the
        /// menus closes it.
        /// </summary>
        public static void Update() {
            if (!_open && _openWhenInWorld && !Main.gameMenu && Main.LocalPlayer != null && Main.LocalPlayer.active) {
                _openWhenInWorld = false;
                OpenGames();
            }
            if (!_open) { PokemonGame.Update(false); return; }
            if (Main.gameMenu) { Close(); return; }
            bool mouse = Main.mouseLeft;
            // Only a fresh press outside the window takes the focus; holding the button and
            // dragging in does not.
            if (mouse && !_prevMouse && !_panel.ScreenRect.Contains(Main.mouseX, Main.mouseY)) _focused = false;
            _prevMouse = mouse;
            // Key rebinding is read before the game, so on a rebind frame the same frame's keys
            // still reach the game only if HasKeys allows it.
            CaptureKey();
            PokemonGame.Update(HasKeys);
        }

        /// <summary>
        /// Keys reach the game only while the window is focused, not minimized, on the console
        /// page, Terraria has the OS focus, no chat, sign or chest text is being typed, and a game
        /// runs.
        /// </summary>
        static bool HasKeys => _focused && !Minimized && _page == Page.Console && Main.hasFocus
            && !Main.drawingPlayerChat && !Main.editSign && !Main.editChest && PokemonGame.Playing;

        /// <summary>
        /// The saved scale clamped between MinZoom and the largest zoom that fits, never above 4: a
        /// saved 4 on a screen that fits 3 draws at 3.
        /// </summary>
        static int Zoom => Math.Max(MinZoom, Math.Min(_maxZoom, Math.Min(4, PokemonGame.Scale)));

        /// <summary>
        /// A DS ROM is loaded; the DS drawing is used on the console even when the game is off.
        /// </summary>
        static bool DsShown => PokemonGame.IsDs && PokemonGame.HasRom;

        /// <summary>
        /// Everything beside the screen across the window: GBA gives 12 + 66 + 16 + 16 + 66 + 12 +
        /// 170 + 12 = 370 pixels, DS 424.
        /// </summary>
        static int FrameW => 12 + Pad + 16 + 16 + Pad + 12 + Side + 12;

        /// <summary>
        /// The screen area for a zoom. GBA is 240x160 times the zoom. For DS the layout decides one
        /// or two screens across or down with a hinge between them, and the scale is the zoom times
        /// DsPixel, shrunk to what fits the screen and never below 0.5.
        /// </summary>
        static Point ScreenSize(int zoom) {
            if (DsConsole) {
                var layout = PokemonGame.DsLayout;
                int cols = layout == DsLayout.SideBySide ? 2 : 1, rows = layout == DsLayout.Stacked ? 2 : 1;
                int gapX = cols == 2 ? Hinge : 0, gapY = rows == 2 ? Hinge : 0;
                float fitX = (_screenW - 8 - FrameW - gapX) / (256f * cols);
                // Stacked on 1920x1080 at zoom 2: across fits (1920 - 8 - 424) / 256 = 5.8, down
                // (1080 - 8 - 168 - 14) / 384 = 2.3, and 2 * 5/6 = 1.67 is the smallest, so each
                // screen is 426x320 and the area 426x654.
                float fitY = (_screenH - 8 - FrameH - gapY) / (192f * rows);
                float s = Math.Max(0.5f, Math.Min(zoom * DsPixel, Math.Min(fitX, fitY)));
                int DsW = (int)(256 * s), DsH = (int)(192 * s);
                return new Point(DsW * cols + gapX, DsH * rows + gapY);
            }
            return new Point(240 * zoom, 160 * zoom);
        }

        static int WidthFor(int zoom) => FrameW + ScreenSize(zoom).X;
        /// <summary>
        /// The window is as tall as the console or the DS side column's minimum, whichever is more;
        /// the difference centers the screen.
        /// </summary>
        static int HeightFor(int zoom) => Math.Max(ConsoleHeightFor(zoom), SideMinH);
        static int ConsoleHeightFor(int zoom) => FrameH + ScreenSize(zoom).Y;
        /// <summary>
        /// The DS side column has the layout and emulator buttons, so it needs 586 pixels even with
        /// a small screen.
        /// </summary>
        static int SideMinH => DsConsole ? 586 : 0;

        /// <summary>
        /// Lays out and draws the whole window each frame. Minimized draws only the bar; otherwise
        /// the zoom limit is worked out, the window placed, the header drawn and the body given to
        /// the current page, then the toast, the touch input and the focus handling.
        /// </summary>
        static void Draw(SpriteBatch sb, int screenW, int screenH) {
            if (Minimized) { DrawMinimized(sb, screenW, screenH); return; }
            _screenW = screenW;
            _screenH = screenH;

            // How far the game can grow: each step needs the console to fit on the screen.
            _maxZoom = MinZoom;
            // Each zoom needs the GBA frame width 370 plus 240 per zoom across and FrameH plus 160
            // per zoom down: on 1366x768, zoom 3 needs 1090x648 and fits, zoom 4 needs 1330x808
            // and does not, so the limit is 3.
            for (int z = MinZoom + 1; z <= 4; z++)
                if (370 + 240 * z <= screenW && FrameH + 160 * z <= screenH)
                    _maxZoom = z;

            int zoom = Zoom;
            var size = ScreenSize(zoom);
            int bodyW = Pad + 16 + size.X + 16 + Pad;
            int width = WidthFor(zoom), height = HeightFor(zoom);
            var r = GameOverlay.Place(_panel, width, height, screenW, screenH);
            GameOverlay.Window(sb, r, HeaderH);
            GameOverlay.Grip(sb, r);
            // True when the close button was clicked; nothing else is drawn for a closed window.
            if (DrawHeader(sb, r)) return;

            var body = new Rectangle(r.X + 12, r.Y + HeaderH + 8, bodyW, height - HeaderH - 20);
            // When the side column makes the window taller than the console needs, half the extra
            // goes above the screen so it stays centered.
            int extra = height - ConsoleHeightFor(zoom);
            var screen = new Rectangle(body.X + Pad + 16, body.Y + 24 + extra / 2, size.X, size.Y);
            DrawConsole(sb, body, screen);
            var side = new Rectangle(body.Right + 12, body.Y, Side, body.Height);

            // Cleared before the pages draw: only a DS screen drawn this frame sets it again, so a
            // touch cannot go on once that screen is hidden.
            _touchRect = Rectangle.Empty;
            // Every page other than the console takes the body and the side column together.
            if (_page == Page.Trainer) DrawTrainerPage(sb, new Rectangle(body.X, body.Y, body.Width + 12 + Side, body.Height));
            else if (_page == Page.Controls) DrawControlsPage(sb, new Rectangle(body.X, body.Y, body.Width + 12 + Side, body.Height));
            else if (_page == Page.Saves) DrawSavesPage(sb, new Rectangle(body.X, body.Y, body.Width + 12 + Side, body.Height));
            else if (_page == Page.Games) DrawGamesPage(sb, new Rectangle(body.X, body.Y, body.Width + 12 + Side, body.Height));
            else if (_page == Page.Find) DrawFindPage(sb, new Rectangle(body.X, body.Y, body.Width + 12 + Side, body.Height));
            else {
                DrawScreen(sb, screen);
                DrawSide(sb, side);
            }
            DrawToast(sb, screen);
            // After the pages, so a touch started by a click this frame is sent the same frame.
            UpdateTouch();

            // Marks input as text entry so keys meant for the console do not also act on Terraria.
            if (_focused && HasKeys) {
                PlayerInput.WritingText = true;
                Main.chatRelease = false;
            }
            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(r)) _focused = true;
            // The title bar drags the window, except the right 110 pixels where the buttons are.
            GameOverlay.Drag(_panel, new Rectangle(r.X, r.Y, r.Width - 110, 42), screenW, screenH);
        }

        // Minimized: one bar with the game's name and a button to bring it back.
        static void DrawMinimized(SpriteBatch sb, int screenW, int screenH) {
            // A minimized window releases any DS touch.
            PokemonGame.Touch(false, 0, 0);
            int h = 40;
            var r = GameOverlay.Place(_panel, 320, h, screenW, screenH);
            GameOverlay.Window(sb, r, 18);
            GameIcon(sb, new Rectangle(r.X + 10, r.Y + 9, 22, 22));
            string state = PokemonGame.Playing ? "paused" : "off";
            // The bar shows the game name, or "GBA" without one, and whether the game is paused or
            // off.
            MusicDrawing.RawText(sb, (PokemonGame.HasRom ? PokemonGame.RomName : "GBA") + "  ·  " + state, r.X + 40, r.Y + 11, Color.White, 0.74f, r.Width - 80);
            if (MusicDrawing.TextButton(sb, "pkmn:restore", new Rectangle(r.Right - 34, r.Y + 9, 24, 22), "+",
                MusicPlayerWindow.PanelColor, "Show", true)) { Minimized = false; _focused = true; }
            GameOverlay.Drag(_panel, new Rectangle(r.X, r.Y, r.Width - 40, r.Height), screenW, screenH);
        }

        // The header: close (the moment is kept), minimize (pauses the game)
        // and the screen size.
        static bool DrawHeader(SpriteBatch sb, Rectangle r) {
            // Draws the icon, title and state line and the three buttons; returns true only when
            // the window was closed.
            GameIcon(sb, new Rectangle(r.X + 12, r.Y + 8, 30, 30));
            string title = PokemonGame.HasRom ? PokemonGame.RomName : "Game Boy Advance  ·  DS";
            MusicDrawing.RawText(sb, title, r.X + 50, r.Y + 9, MusicPlayerWindow.AccentColor, 0.86f, r.Width - 200);
            string sub;
            if (!PokemonGame.HasRom) sub = L10n.T("Bring your own games to play");
            else {
                // Three states: playing with keys, running but unfocused, or off.
                string state = PokemonGame.Playing ? HasKeys ? L10n.T("playing") : L10n.T("click the screen to play") : L10n.T("off");
                sub = PokemonGame.IsDs ? "Nintendo DS  ·  " + PokemonGame.Engine.Name + "  ·  " + state : state;
                // For trainer-capable games the line names the chosen Terraria character, or the
                // game's own trainer.
                if (PokemonGame.SupportsTrainer) {
                    var saveFile = PokemonGame.ChosenFile();
                    string who = saveFile?.Player != null ? L10n.F("Trainer: {0}", saveFile.Player.name)
                        : L10n.T("Trainer: the original");
                    sub = who + "  ·  " + state;
                }
            }
            MusicDrawing.RawText(sb, sub, r.X + 50, r.Y + 28, MusicPlayerWindow.MutedColor, 0.64f, r.Width - 200);

            int right = r.Right - 34;
            // Close stops the game; the window reports it so Draw stops.
            if (MusicDrawing.BareIcon(sb, "pkmn:close", new Rectangle(right, r.Y + 13, 17, 18), MusicDrawing.Tex("Images/MapDeath"), null,
                "Close (the game keeps this moment)")) { Close(); return true; }
            right -= 32;
            // Minimize drops focus, which also takes the keys from the game.
            if (MusicDrawing.TextButton(sb, "pkmn:min", new Rectangle(right, r.Y + 11, 24, 22), "-", MusicPlayerWindow.PanelColor, "Minimize (pauses the game)")) {
                Minimized = true;
                _focused = false;
            }
            right -= 32;
            // With only one zoom that fits, the button is disabled and its tip says why.
            bool can = _maxZoom > MinZoom;
            string tip = can ? L10n.F("Screen size (up to {0}x on your screen)", _maxZoom) : L10n.T("A bigger screen doesn't fit: lower Terraria's UI scale");
            if (MusicDrawing.TextButton(sb, "pkmn:zoom", new Rectangle(right, r.Y + 11, 28, 22), Zoom + "x", MusicPlayerWindow.PanelColor, tip, can)) {
                // Cycles upward and wraps back to the smallest: with a limit of 3 it goes 2, 3, 2;
                // the choice is saved at once.
                PokemonGame.Scale = Zoom >= _maxZoom ? MinZoom : Zoom + 1;
                GbaConfig.Save();
            }
            return false;
        }

        // The GBA body: shoulders, the screen in its frame, the d-pad, A and B,
        // select/start and the speaker.
        static void DrawConsole(SpriteBatch sb, Rectangle body, Rectangle screen) {
            // A loaded DS ROM gets the DS body instead.
            if (PokemonGame.IsDs && PokemonGame.HasRom) { DrawDsConsole(sb, body, screen); return; }
            // Held is a bitmask of the buttons down: in this drawing bit 0 is B, 2 Select, 3
            // Start, 4 to 7 up, down, left and right, 8 A, 10 L and 11 R.
            int held = PokemonGame.Held;
            bool Down(int bit) => (held & (1 << bit)) != 0;

            Shoulder(sb, new Rectangle(body.X + 10, body.Y - 2, 90, 14), "L", Down(10));
            Shoulder(sb, new Rectangle(body.Right - 100, body.Y - 2, 90, 14), "R", Down(11));
            MusicDrawing.Box(sb, new Rectangle(body.X, body.Y + 6, body.Width, body.Height - 6), ShellDark);
            MusicDrawing.Box(sb, new Rectangle(body.X + 2, body.Y + 6, body.Width - 4, body.Height - 10), Shell);
            GameArt.Gradient(sb, new Rectangle(body.X + 8, body.Y + 10, body.Width - 16, 26), ShellLight * 0.55f, Color.Transparent);

            // The dark frame reaches 12 pixels past the screen on each side and 10 above and
            // below.
            var frame = new Rectangle(screen.X - 12, screen.Y - 10, screen.Width + 24, screen.Height + 20);
            MusicDrawing.Box(sb, frame, new Color(24, 22, 36));
            MusicDrawing.Fill(sb, new Rectangle(screen.X - 2, screen.Y - 2, screen.Width + 4, screen.Height + 4), Color.Black);
            // Power LED on the bottom-left corner of the screen.
            bool power = PokemonGame.Playing;
            MusicDrawing.Fill(sb, new Rectangle(frame.X + 5, frame.Bottom - 8, 4, 4),
                power ? new Color(110, 255, 110) : new Color(60, 70, 60));

            // The d-pad is centered in the left handle and the face buttons in the right one, both
            // 10 pixels above the screen's middle.
            int padX = body.X + Pad / 2 + 6;
            int midY = screen.Y + screen.Height / 2 - 10;
            DPad(sb, padX, midY, held);

            int faceX = body.Right - Pad / 2 - 6;
            RoundButton(sb, new Vector2(faceX + 10, midY - 14), "A", Down(8));
            RoundButton(sb, new Vector2(faceX - 12, midY + 12), "B", Down(0));

            // Select and Start sit 14 pixels under the frame, on either side of the body's center.
            int pillY = frame.Bottom + 14;
            Pill(sb, new Rectangle(body.Center.X - 74, pillY, 60, 14), "SELECT", Down(2));
            Pill(sb, new Rectangle(body.Center.X + 14, pillY, 60, 14), "START", Down(3));
            // Speaker slits in the bottom-right corner.
            for (int i = 0; i < 4; i++)
                MusicDrawing.Fill(sb, new Rectangle(body.Right - 54 + i * 9, body.Bottom - 26 - i * 3, 4, 14 + i * 3), ShellDark * 0.9f);
            MusicDrawing.RawText(sb, "IxbeLia  GBA", body.X + 14, body.Bottom - 22, ShellLight, 0.6f);
        }

        /// <summary>
        /// A shoulder button that lights and brightens its label while held.
        /// </summary>
        static void Shoulder(SpriteBatch sb, Rectangle r, string label, bool down) {
            MusicDrawing.Box(sb, r, down ? ShellLight : ShellDark);
            float w = MusicDrawing.Measure(label, 0.5f);
            MusicDrawing.RawText(sb, label, r.Center.X - w / 2, r.Y, down ? Color.White : MusicPlayerWindow.MutedColor, 0.5f);
        }

        /// <summary>
        /// A cross centered on (cx, cy): a 16-pixel center with 18-pixel arms. Shadows go first, 2
        /// and 3 pixels down-right, and an arm is lit while bits 4 to 7 of held say up, down, left
        /// or right.
        /// </summary>
        static void DPad(SpriteBatch sb, int cx, int cy, int held) {
            var baseColor = new Color(30, 28, 44);
            var lit = MusicPlayerWindow.AccentColor;
            void Arm(Rectangle arm, int bit) {
                bool pressed = (held & (1 << bit)) != 0;
                MusicDrawing.Fill(sb, arm, pressed ? lit * 0.85f : baseColor);
            }
            var center = new Rectangle(cx - 8, cy - 8, 16, 16);
            var upArm = new Rectangle(center.X, center.Y - 18, 16, 18);
            var downArm = new Rectangle(center.X, center.Bottom, 16, 18);
            var leftArm = new Rectangle(center.X - 18, center.Y, 18, 16);
            var rightArm = new Rectangle(center.Right, center.Y, 18, 16);
            foreach (var part in new[] { upArm, downArm, leftArm, rightArm, center })
                MusicDrawing.Fill(sb, new Rectangle(part.X + 2, part.Y + 3, part.Width, part.Height), Color.Black * 0.35f);
            MusicDrawing.Fill(sb, center, baseColor);
            Arm(upArm, 4);
            Arm(downArm, 5);
            Arm(leftArm, 6);
            Arm(rightArm, 7);
            MusicDrawing.Fill(sb, new Rectangle(cx - 3, cy - 3, 6, 6), Color.Black * 0.4f);
        }

        /// <summary>
        /// A round face button: a shadow disc, the button, and a highlight that brightens while
        /// pressed.
        /// </summary>
        static void RoundButton(SpriteBatch sb, Vector2 c, string label, bool down) {
            GameArt.Disc(sb, c + new Vector2(2, 3), 34, 34, Color.Black * 0.45f);
            GameArt.Disc(sb, c, 30, 30, down ? new Color(255, 120, 120) : new Color(150, 36, 52));
            GameArt.Disc(sb, c - new Vector2(4, 5), 12, 9, Color.White * (down ? 0.5f : 0.22f));
            float w = MusicDrawing.Measure(label, 0.62f);
            MusicDrawing.RawText(sb, label, c.X - w / 2, c.Y - 8, Color.White, 0.62f);
        }

        /// <summary>
        /// The pill is the middle of the rectangle, 14 pixels in from each end; the label goes
        /// under it.
        /// </summary>
        static void Pill(SpriteBatch sb, Rectangle r, string label, bool down) {
            MusicDrawing.Box(sb, new Rectangle(r.X + 14, r.Y, r.Width - 28, 8), down ? MusicPlayerWindow.AccentColor : new Color(30, 28, 44));
            float w = MusicDrawing.Measure(label, 0.42f);
            MusicDrawing.RawText(sb, label, r.Center.X - w / 2, r.Y + 8, ShellLight, 0.42f);
        }

        /// <summary>
        /// Draws the running game, or the card for a console that is off: DS pictures, the
        /// add-games card without a ROM, or the start card.
        /// </summary>
        static void DrawScreen(SpriteBatch sb, Rectangle screen) {
            var tex = PokemonGame.Screen;
            if (PokemonGame.IsDs && PokemonGame.HasRom && PokemonGame.Playing) { DrawDsScreens(sb, screen); return; }
            if (PokemonGame.Playing && tex != null && !tex.IsDisposed) {
                // The frame is drawn opaque with point or linear sampling as the smoothing option
                // says; GameArt.Smooth afterwards puts the batch back.
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, PokemonGame.Smooth ? SamplerState.LinearClamp : SamplerState.PointClamp,
                    DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
                sb.Draw(tex, screen, Color.White);
                GameArt.Smooth(sb);
                // The label in the corner says why keys do not reach the game: paused, or not
                // focused.
                if (!HasKeys) {
                    string words = (PokemonGame.Machine?.Paused ?? false) ? L10n.T("Paused") : L10n.T("Click to play");
                    float w = MusicDrawing.Measure(words, 0.66f);
                    var r = new Rectangle(screen.Right - (int)w - 26, screen.Y + 8, (int)w + 18, 24);
                    MusicDrawing.Box(sb, r, Color.Black * 0.6f);
                    MusicDrawing.RawText(sb, words, r.X + 9, r.Y + 4, MusicPlayerWindow.AccentColor, 0.66f);
                }
                // A click on the picture focuses the window and is consumed, so it cannot also
                // press something under it.
                if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(screen)) {
                    MusicPlayerWindow.Clicked = false;
                    _focused = true;
                }
                return;
            }
            if (PokemonGame.IsDs && PokemonGame.HasRom) { DrawDsOff(sb, screen); return; }
            NightSky(sb, screen);
            if (!PokemonGame.HasRom) { DrawRomCard(sb, screen); return; }
            DrawStartCard(sb, screen);
        }

        // Twinkling stars over green hills, while the console is off.
        static void NightSky(SpriteBatch sb, Rectangle screen) {
            GameArt.Gradient(sb, screen, new Color(28, 30, 70), new Color(12, 14, 34));
            double now = GameArt.Now;
            for (int i = 0; i < 26; i++) {
                // Star positions come from the index, so they stay put from frame to frame; y is
                // kept in the upper two thirds and the brightness swings between 0.4 and 1.
                int x = screen.X + (i * 97 + 13) % screen.Width;
                int y = screen.Y + (i * 53 + 7) % (screen.Height * 2 / 3);
                float twinkle = 0.4f + 0.6f * (float)Math.Abs(Math.Sin(now * 1.3 + i));
                MusicDrawing.Fill(sb, new Rectangle(x, y, 2, 2), Color.White * twinkle * 0.8f);
            }
            // Hills are columns of at least 8 pixels; a column is 2 to 4 steps high from its index
            // times 7 modulo 3: with step 8, x 24 is index 3 and 16 pixels high, x 32 is index 4
            // and 24.
            int step = Math.Max(2, Zoom) * 4;
            for (int x = screen.X; x < screen.Right; x += step) {
                int h = step * (2 + x / step * 7 % 3);
                // The last column is narrowed to end at the screen's edge; a lighter strip half a
                // step high tops each one.
                MusicDrawing.Fill(sb, new Rectangle(x, screen.Bottom - h, Math.Min(step, screen.Right - x), h), new Color(40, 110, 60));
                MusicDrawing.Fill(sb, new Rectangle(x, screen.Bottom - h, Math.Min(step, screen.Right - x), step / 2), new Color(80, 170, 90));
            }
        }

        /// <summary>
        /// Shown with no ROM loaded: explains that games are brought by the player and offers the
        /// file picker.
        /// </summary>
        static void DrawRomCard(SpriteBatch sb, Rectangle screen) {
            int w = Math.Min(420, screen.Width - 30);
            var card = new Rectangle(screen.Center.X - w / 2, screen.Center.Y - 100, w, 186);
            GameOverlay.MenuPanel(sb, card, new Color(63, 82, 151) * 0.95f, Color.Black);
            Cartridge(sb, new Rectangle(card.Center.X - 50, card.Y + 10, 44, 34), new Color(112, 112, 132), null, "GBA");
            DsCartridge(sb, new Rectangle(card.Center.X + 10, card.Y + 8, 36, 38), null, "DS");
            Tetris.Centered(sb, L10n.T("Bring your own games"), card, card.Y + 50, MusicPlayerWindow.AccentColor, 0.82f);
            // Wrapped by measured width at the text scale, so each line fits the card.
            var lines = Wrap(L10n.T("IxbeLia doesn't include any game. Add your own Game Boy Advance or Nintendo DS games (.gba, .nds or .zip): they're only read, never changed. In Pokémon FireRed, LeafGreen and Emerald you can play as your Terraria character."), (float)(w - 30), 0.6f);
            int y = card.Y + 74;
            foreach (var line in lines) {
                Tetris.Centered(sb, line, card, y, Color.White * 0.9f, 0.62f);
                y += 16;
            }
            // A ROM that was refused leaves its reason in Problem, shown in red under the text.
            if (PokemonGame.Problem != null)
                Tetris.Centered(sb, PokemonGame.Problem, card, y + 2, new Color(255, 150, 150), 0.58f);
            if (MusicDrawing.TextButton(sb, "pkmn:rom", new Rectangle(card.Center.X - 90, card.Bottom - 42, 180, 32), _pickerOpen ? "Choosing..." : "Add games",
                new Color(60, 140, 80), ".gba, .nds or .zip, several at once", !_pickerOpen))
                PickGames();
        }

        /// <summary>
        /// Shown while a game is loaded but off: a picture, the game or trainer name, the save
        /// state, and buttons to play, continue, load a slot or change the game or trainer.
        /// </summary>
        static void DrawStartCard(SpriteBatch sb, Rectangle screen) {
            int w = Math.Min(380, screen.Width - 30);
            // Continue is offered only when a resume point exists and resuming is on.
            bool resume = PokemonGame.HasResume && PokemonGame.Resume;
            var card = new Rectangle(screen.Center.X - w / 2, screen.Center.Y - 104, w, 196);
            GameOverlay.MenuPanel(sb, card, new Color(63, 82, 151) * 0.95f, Color.Black);

            bool trainer = PokemonGame.SupportsTrainer;
            TrainerResult built = PokemonGame.Trainer;
            PlayerFileData file = trainer ? PokemonGame.ChosenFile() : null;
            // For a trainer game with a character chosen, the sprite is built once when neither
            // built nor being built; "..." stands in until it is ready.
            if (file?.Player != null && built == null && !PokemonGame.Building)
                PokemonGame.BuildFor(PokemonGame.LookOf(file.Player));

            var spriteRect = new Rectangle(card.Center.X - 24, card.Y + 6, 48, 72);
            if (!trainer && PokemonGame.IsDs) {
                DsCartridge(sb, new Rectangle(card.Center.X - 33, card.Y + 6, 66, 70), DsIcon(PokemonGame.RomPath), PokemonGame.RomName);
            } else if (!trainer) {
                byte[] rom = PokemonGame.OriginalRom;
                // A GBA cartridge shows the resume picture of the original ROM as its label when
                // there is one.
                Texture2D label = rom != null ? GbaSaves.Picture(PokemonGame.ResumePicture(rom)) : null;
                Cartridge(sb, new Rectangle(card.Center.X - 46, card.Y + 8, 92, 68), CartColor(PokemonGame.RomCode), label, PokemonGame.RomName);
            } else if (file?.Player != null && built != null) {
                TrainerArt.Walk(sb, built, spriteRect, (int)(GameArt.Now / 1.6) % 4, null, null);
            } else if (file?.Player != null) {
                Tetris.Centered(sb, "...", card, card.Y + 30, MusicPlayerWindow.MutedColor, 0.8f);
            } else {
                PixelArt.PokeBall(sb, new Rectangle(card.Center.X - 18, card.Y + 18, 36, 36));
            }

            string name = !trainer ? PokemonGame.RomName
                : file?.Player != null ? file.Player.name
                : L10n.F("{0} / {1} (original)", PokemonGame.TrainerFamily.MaleName, PokemonGame.TrainerFamily.FemaleName);
            Tetris.Centered(sb, name, card, card.Y + 80, Color.White, 0.74f);
            string saved = PokemonGame.HasSave ? L10n.T("Your save is kept in IxbeLia/GBA.") : L10n.T("No save yet: a new adventure!");
            if (PokemonGame.IsDs) saved = L10n.F("{0}  ·  {1}", PokemonGame.Engine.Name, saved);
            Tetris.Centered(sb, saved, card, card.Y + 100, MusicPlayerWindow.MutedColor, 0.58f);
            if (PokemonGame.Problem != null)
                Tetris.Centered(sb, PokemonGame.Problem, card, card.Y + 116, new Color(255, 150, 150), 0.56f);

            // The top row splits the width into three 30-pixel buttons: a 380-wide card gives (380
            // - 48) / 3 = 110 each.
            int half = (w - 36) / 2;
            int rowY = card.Bottom - 74;
            int third = (w - 48) / 3;
            var first = new Rectangle(card.X + 12, rowY, third, 30);
            var second = new Rectangle(first.Right + 12, rowY, third, 30);
            var last = new Rectangle(second.Right + 12, rowY, third, 30);
            // With a resume point: Continue resumes, and a third button powers on from the title
            // screen; without one, Play powers on.
            if (resume) {
                if (MusicDrawing.TextButton(sb, "pkmn:continue", first, "Continue", new Color(60, 140, 80), "Right where you closed it")) {
                    _focused = true;
                    PokemonGame.Start(true);
                }
            } else if (MusicDrawing.TextButton(sb, "pkmn:start", first, "Play", new Color(60, 140, 80), "Turns the console on: title screen, then your in-game save")) {
                _focused = true;
                PokemonGame.Start(false);
            }
            if (MusicDrawing.TextButton(sb, "pkmn:loadgame", second, "Load game", MusicPlayerWindow.PanelColor, "Your saved games (slots)"))
                _page = Page.Saves;
            if (resume && MusicDrawing.TextButton(sb, "pkmn:boot", last, "Power on", MusicPlayerWindow.PanelColor, "Turns the console on: title screen, then your in-game save")) {
                _focused = true;
                PokemonGame.Start(false);
            }

            // The Games button sits left of the Trainer button for trainer games, centered
            // otherwise.
            var gamesRect = trainer ? new Rectangle(card.X + 12, card.Bottom - 38, half, 26) : new Rectangle(card.Center.X - half / 2, card.Bottom - 38, half, 26);
            if (MusicDrawing.TextButton(sb, "pkmn:games", gamesRect, "Games...", MusicPlayerWindow.PanelColor, "Your games: switch or add more"))
                _page = Page.Games;
            if (trainer && MusicDrawing.TextButton(sb, "pkmn:trainer", new Rectangle(card.X + 24 + half, card.Bottom - 38, half, 26), "Trainer...",
                MusicPlayerWindow.PanelColor, "Play as one of your Terraria characters"))
                OpenTrainerPage();
        }

        /// <summary>
        /// The toast lasts 2.2 seconds and fades over the last 0.4: at 2.0 seconds it is at half
        /// strength.
        /// </summary>
        static void DrawToast(SpriteBatch sb, Rectangle screen) {
            double age = GameArt.Now - PokemonGame.ToastAt;
            if (PokemonGame.Toast == null || age > 2.2) return;
            float fade = GameArt.Clamp01((2.2 - age) / 0.4);
            float w = MusicDrawing.Measure(PokemonGame.Toast, 0.7f);
            var r = new Rectangle(screen.Center.X - (int)w / 2 - 12, screen.Bottom - 40, (int)w + 24, 28);
            MusicDrawing.Box(sb, r, Color.Black * 0.75f * fade);
            MusicDrawing.RawText(sb, PokemonGame.Toast, r.X + 12, r.Y + 5, MusicPlayerWindow.AccentColor * fade, 0.7f);
        }

        /// <summary>
        /// The console page's side column, from top to bottom: game picture or DS screen,
        /// Games/Trainer, save buttons, volume, reset and power, DS options, controls and a key
        /// summary.
        /// </summary>
        static void DrawSide(SpriteBatch sb, Rectangle side) {
            MusicDrawing.Box(sb, side, MusicPlayerWindow.PanelDarkColor * 0.9f);
            int x = side.X + 10, w = side.Width - 20, y = side.Y + 10;
            bool trainer = PokemonGame.SupportsTrainer;
            PlayerFileData file = trainer ? PokemonGame.ChosenFile() : null;

            var top = new Rectangle(x, y, w, 84);
            // A DS game shows the other screen or its card here; DrawDsSideTop returns the
            // rectangle it used.
            if (PokemonGame.IsDs) {
                top = DrawDsSideTop(sb, x, y, w);
            } else {
                GameOverlay.MenuPanel(sb, top, new Color(63, 82, 151) * 0.85f, Color.Black);
                if (!trainer) {
                    byte[] rom = PokemonGame.OriginalRom;
                    Texture2D label = rom != null ? GbaSaves.Picture(PokemonGame.ResumePicture(rom)) : null;
                    Cartridge(sb, new Rectangle(top.Center.X - 44, top.Y + 8, 88, 68), CartColor(PokemonGame.RomCode), label, PokemonGame.RomName);
                } else if (file?.Player != null) {
                    TrainerArt.Portrait(sb, file.Player, new Rectangle(top.X + 6, top.Y + 6, 52, 72));
                    TrainerResult built = PokemonGame.Trainer;
                    if (built != null)
                        TrainerArt.Walk(sb, built, new Rectangle(top.Right - 58, top.Y + 6, 48, 72), (int)(GameArt.Now / 1.6) % 4, null, null);
                    PixelArt.Arrow(sb, new Vector2(top.Center.X + 2, top.Center.Y));
                } else {
                    PixelArt.PokeBall(sb, new Rectangle(top.Center.X - 18, top.Center.Y - 18, 36, 36));
                }
            }

            y = top.Bottom + 8;
            int half = (w - 6) / 2;
            if (MusicDrawing.TextButton(sb, "pkmn:side:games", trainer ? new Rectangle(x, y, half, 28) : new Rectangle(x, y, w, 28), "Games",
                MusicPlayerWindow.PanelColor, "Your games: switch or add more"))
                _page = Page.Games;
            if (trainer && MusicDrawing.TextButton(sb, "pkmn:side:trainer", new Rectangle(x + half + 6, y, half, 28), "Trainer",
                MusicPlayerWindow.PanelColor, "Play as one of your Terraria characters"))
                OpenTrainerPage();
            y += 34;

            bool playing = PokemonGame.Playing;
            y += 4;
            MusicDrawing.Text(sb, "Saved games", x, y, MusicPlayerWindow.MutedColor, 0.6f);
            y += 18;
            // Save needs a running game; both buttons only open the Saves page, where the slot is
            // chosen.
            if (MusicDrawing.TextButton(sb, "pkmn:qs", new Rectangle(x, y, half, 28), "Save", MusicPlayerWindow.PanelColor, "Save this moment in a slot (or over one)", playing))
                _page = Page.Saves;
            if (MusicDrawing.TextButton(sb, "pkmn:ql", new Rectangle(x + half + 6, y, half, 28), "Load", MusicPlayerWindow.PanelColor, "Go back to one of your saved games"))
                _page = Page.Saves;
            y += 34;

            MusicDrawing.Text(sb, "Volume", x, y, MusicPlayerWindow.MutedColor, 0.6f);
            y += 18;
            // Volume steps by 10 and is saved at once.
            if (MusicDrawing.TextButton(sb, "pkmn:vol-", new Rectangle(x, y, 28, 24), "-", MusicPlayerWindow.PanelColor)) {
                PokemonGame.SetVolume(PokemonGame.Volume - 10);
                GbaConfig.Save();
            }
            var bar = new Rectangle(x + 34, y + 8, w - 68, 8);
            MusicDrawing.Fill(sb, bar, Color.Black * 0.5f);
            // The bar fills Volume hundredths of its width: 60 on a 122-pixel bar fills 73 pixels.
            MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, bar.Width * PokemonGame.Volume / 100, bar.Height), MusicPlayerWindow.AccentColor);
            if (MusicDrawing.TextButton(sb, "pkmn:vol+", new Rectangle(x + w - 28, y, 28, 24), "+", MusicPlayerWindow.PanelColor)) {
                PokemonGame.SetVolume(PokemonGame.Volume + 10);
                GbaConfig.Save();
            }
            y += 32;

            // Reset needs a running game. Power off stops the game; power on resumes when allowed,
            // and only with a ROM.
            if (MusicDrawing.TextButton(sb, "pkmn:reset", new Rectangle(x, y, half, 26), "Reset", MusicPlayerWindow.PanelColor, "Restarts the console (unsaved progress is lost)", playing))
                PokemonGame.Reset();
            if (MusicDrawing.TextButton(sb, "pkmn:power", new Rectangle(x + half + 6, y, half, 26), playing ? "Off" : "On",
                playing ? new Color(150, 60, 60) : new Color(60, 140, 80), playing ? "Turns it off and keeps this moment" : "Turns it on")) {
                if (playing) PokemonGame.Stop();
                else if (PokemonGame.HasRom) PokemonGame.Start(PokemonGame.HasResume && PokemonGame.Resume);
            }
            y += 34;

            // DS games get the layout and emulator options before the controls button, then their
            // own bottom part instead of the GBA one.
            if (PokemonGame.IsDs) y = DrawDsSideOptions(sb, x, y, w);
            if (Button(sb, "pkmn:side:controls", x, ref y, w, "Controls...", "Change the keys (PokeMMO's by default)"))
                _page = Page.Controls;
            if (PokemonGame.IsDs) { DrawDsSideBottom(sb, side, x, y, w); return; }

            // The time of the game's own save this session, if any; otherwise whether a save file
            // exists.
            DateTime when = PokemonGame.Machine?.LastSaved ?? default(DateTime);
            string saved = when != default(DateTime) ? L10n.F("Game saved at {0}", when.ToString("HH:mm")) : (PokemonGame.HasSave ? L10n.T("Your game save is on disk") : L10n.T("Not saved in the game yet"));
            MusicDrawing.RawText(sb, saved, x, y, when != default(DateTime) ? new Color(140, 230, 140) : MusicPlayerWindow.MutedColor, 0.56f, w);
            y += 20;

            // The key summary stops when fewer than 34 pixels remain, leaving the credit line at
            // the bottom.
            foreach (var (button, label) in new[] {
                (GbaButton.Up, "Move"), (GbaButton.A, "A"), (GbaButton.B, "B"),
                (GbaButton.Start, "Menu"), (GbaButton.Select, "gba::Select"), (GbaButton.Fast, "Fast") }) {
                if (y > side.Bottom - 34) break;
                // The movement row joins the first key of bindings 0, 2, 1 and 3 in that order;
                // every other row lists all keys of its button.
                string keys = button == GbaButton.Up
                    ? GbaConfig.KeyName(GbaConfig.Bindings[0, 0]) + GbaConfig.KeyName(GbaConfig.Bindings[2, 0]) + GbaConfig.KeyName(GbaConfig.Bindings[1, 0]) + GbaConfig.KeyName(GbaConfig.Bindings[3, 0])
                    : GbaConfig.KeysOf(button);
                MusicDrawing.RawText(sb, L10n.T(label), x, y, MusicPlayerWindow.MutedColor, 0.56f, 50);
                MusicDrawing.RawText(sb, keys, x + 52, y, Color.White * 0.85f, 0.56f, w - 52);
                y += 15;
            }
            MusicDrawing.RawText(sb, "mGBA core (MPL 2.0)", x, side.Bottom - 18, MusicPlayerWindow.MutedColor * 0.6f, 0.5f, w);
        }

        /// <summary>
        /// Where the touch screen is drawn this frame, set by TouchArea; empty when no touch screen
        /// is on screen.
        /// </summary>
        static Rectangle _touchRect;
        /// <summary>
        /// True from a click on the touch screen until the button is released.
        /// </summary>
        static bool _touching;

        /// <summary>
        /// Sends the touch state once per frame. The touch ends without a DS game running, a touch
        /// screen on screen or the mouse button down. While held, the position goes as fractions of
        /// the touch area, measured at the pixel's center: x 227 over an area at 100, 256 wide,
        /// gives 127.5 / 256 = 0.498; positions past the edge are passed on as they are.
        /// </summary>
        static void UpdateTouch() {
            if (!PokemonGame.IsDs || !PokemonGame.Playing || _touchRect.IsEmpty || !MusicPlayerWindow.MouseDown) _touching = false;
            if (!_touching) { PokemonGame.Touch(false, 0, 0); return; }
            var m = MusicPlayerWindow.MousePoint;
            var r = _touchRect;
            PokemonGame.Touch(true, (m.X - r.X + 0.5f) / r.Width, (m.Y - r.Y + 0.5f) / r.Height);
        }

        /// <summary>
        /// Records the touch area; a click inside starts a touch, focuses the window and is
        /// consumed.
        /// </summary>
        static void TouchArea(Rectangle r) {
            _touchRect = r;
            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(r)) {
                MusicPlayerWindow.Clicked = false;
                _focused = true;
                _touching = true;
            }
        }

        // Where the two DS screens go in the screen area, for the chosen layout.
        static void DsRects(Rectangle area, out Rectangle main, out Rectangle other) {
            // Stacked splits the height and SideBySide the width, each half the space less the
            // hinge; an area 654 high gives screens 0 to 320 and 334 to 654. Single gives one
            // screen and an empty other.
            switch (PokemonGame.DsLayout) {
                case DsLayout.Stacked: {
                    int h = (area.Height - Hinge) / 2;
                    main = new Rectangle(area.X, area.Y, area.Width, h);
                    other = new Rectangle(area.X, area.Bottom - h, area.Width, h);
                    return;
                }
                case DsLayout.SideBySide: {
                    int w = (area.Width - Hinge) / 2;
                    main = new Rectangle(area.X, area.Y, w, area.Height);
                    other = new Rectangle(area.Right - w, area.Y, w, area.Height);
                    return;
                }
                default:
                    main = area;
                    other = Rectangle.Empty;
                    return;
            }
        }

        // The core draws both screens one above the other in a single picture;
        // a picture of one screen only serves as both.
        static void DsSources(Texture2D tex, out Rectangle top, out Rectangle bottom) {
            // A picture at least about one and a half times as tall as wide holds both screens:
            // 256x384 passes (384 is at least 382) and is cut into two 192-pixel halves; a 256x192
            // picture is one screen and serves as both.
            if (tex.Height >= tex.Width * 3 / 2 - 2) {
                top = new Rectangle(0, 0, tex.Width, tex.Height / 2);
                bottom = new Rectangle(0, tex.Height / 2, tex.Width, tex.Height / 2);
                return;
            }
            top = new Rectangle(0, 0, tex.Width, tex.Height);
            bottom = top;
        }

        /// <summary>
        /// Draws the running DS game. Before the first frame the screens are black with
        /// "Starting..."; afterwards the top and bottom halves go to the two screens, trading
        /// places when swapped.
        /// </summary>
        static void DrawDsScreens(SpriteBatch sb, Rectangle screen) {
            DsRects(screen, out var main, out var other);
            var tex = PokemonGame.Screen;
            var machine = PokemonGame.Machine;
            if (tex == null || tex.IsDisposed || machine == null || machine.FrameCount == 0) {
                MusicDrawing.Fill(sb, main, Color.Black);
                if (!other.IsEmpty) MusicDrawing.Fill(sb, other, Color.Black);
                Tetris.Centered(sb, L10n.T("Starting..."), main, main.Center.Y - 10, MusicPlayerWindow.MutedColor, 0.7f);
                return;
            }
            DsSources(tex, out var top, out var bottom);
            bool swap = PokemonGame.DsSwap;
            // Drawn opaque with linear sampling whatever the smoothing option; GameArt.Smooth
            // restores the batch after.
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None,
                RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
            sb.Draw(tex, main, swap ? bottom : top, Color.White);
            if (!other.IsEmpty) sb.Draw(tex, other, swap ? top : bottom, Color.White);
            GameArt.Smooth(sb);

            // The touch screen is the bottom half: the other screen normally, the main one when
            // swapped. In Single layout unswapped, the side column's small view takes the touch.
            var touch = swap ? main : other;
            if (!touch.IsEmpty) TouchArea(touch);

            if (!HasKeys) {
                string words = machine.Paused ? L10n.T("Paused") : L10n.T("Click to play");
                float w = MusicDrawing.Measure(words, 0.66f);
                var r = new Rectangle(main.Right - (int)w - 26, main.Y + 8, (int)w + 18, 24);
                MusicDrawing.Box(sb, r, Color.Black * 0.6f);
                MusicDrawing.RawText(sb, words, r.X + 9, r.Y + 4, MusicPlayerWindow.AccentColor, 0.66f);
            }
            // A click anywhere on the screens still focuses the window, unless a touch took it
            // first.
            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(screen)) {
                MusicPlayerWindow.Clicked = false;
                _focused = true;
            }
        }

        /// <summary>
        /// A DS game that is off: night sky on each screen and the install or start card.
        /// </summary>
        static void DrawDsOff(SpriteBatch sb, Rectangle screen) {
            DsRects(screen, out var main, out var other);
            NightSky(sb, main);
            if (!other.IsEmpty) NightSky(sb, other);
            // The card needs a main screen at least 400x320; otherwise it spreads over both
            // screens.
            var cardArea = main.Height >= 320 && main.Width >= 400 ? main : screen;
            // Until the chosen emulator is installed, and while one downloads, the install card is
            // shown instead of the start card.
            if (!PokemonGame.Engine.Installed || DsDownload.Busy) { DrawDsInstallCard(sb, cardArea); return; }
            DrawStartCard(sb, cardArea);
        }

        // A DS-like body: shoulders, the screens with a hinge between them, the
        // d-pad on the left, four face buttons, start/select and speaker grilles.
        static readonly Color DsShell = new Color(54, 58, 70);
        static readonly Color DsShellLight = new Color(96, 104, 124);
        static readonly Color DsShellDark = new Color(28, 30, 38);

        /// <summary>
        /// The DS body; drawn before the screens, for any DS ROM, running or not.
        /// </summary>
        static void DrawDsConsole(SpriteBatch sb, Rectangle body, Rectangle screen) {
            int held = PokemonGame.Held;
            bool Down(int bit) => (held & (1 << bit)) != 0;

            DsShoulder(sb, new Rectangle(body.X + 10, body.Y - 2, 90, 14), "L", Down(10));
            DsShoulder(sb, new Rectangle(body.Right - 100, body.Y - 2, 90, 14), "R", Down(11));
            MusicDrawing.Box(sb, new Rectangle(body.X, body.Y + 6, body.Width, body.Height - 6), DsShellDark);
            MusicDrawing.Box(sb, new Rectangle(body.X + 2, body.Y + 6, body.Width - 4, body.Height - 10), DsShell);
            GameArt.Gradient(sb, new Rectangle(body.X + 8, body.Y + 10, body.Width - 16, 26),
                DsShellLight * 0.5f, Color.Transparent);

            // The same screen rectangles as the game picture, so the black borders and the hinge
            // line up with it.
            DsRects(screen, out var main, out var other);
            var Frame = new Rectangle(screen.X - 12, screen.Y - 10, screen.Width + 24, screen.Height + 20);
            MusicDrawing.Box(sb, Frame, new Color(20, 22, 28));
            foreach (var s in new[] { main, other }) {
                if (s.IsEmpty) continue;
                MusicDrawing.Fill(sb, new Rectangle(s.X - 2, s.Y - 2, s.Width + 4, s.Height + 4), Color.Black);
            }
            // The hinge sits in the gap between two screens, with a lighter line along it; a
            // single screen has none.
            if (!other.IsEmpty) {
                var hinge = PokemonGame.DsLayout == DsLayout.Stacked
                    ? new Rectangle(Frame.X - 4, main.Bottom + 2, Frame.Width + 8, 10)
                    : new Rectangle(main.Right + 2, Frame.Y - 4, 10, Frame.Height + 8);
                MusicDrawing.Fill(sb, hinge, DsShellDark);
                MusicDrawing.Fill(sb, PokemonGame.DsLayout == DsLayout.Stacked
                    ? new Rectangle(hinge.X, hinge.Y + 2, hinge.Width, 2)
                    : new Rectangle(hinge.X + 2, hinge.Y, 2, hinge.Height), DsShellLight * 0.4f);
            }
            // Power LED on the bottom-left corner of the screen.
            bool power = PokemonGame.Playing;
            MusicDrawing.Fill(sb, new Rectangle(Frame.X + 5, Frame.Bottom - 8, 4, 4),
                power ? new Color(110, 200, 255) : new Color(60, 66, 76));

            // The controls sit beside the lower screen when the two are stacked,
            // and beside the middle otherwise.
            var touch = PokemonGame.DsLayout == DsLayout.Stacked ? other : screen;
            int midY = touch.Center.Y - 6;

            DPad(sb, body.X + Pad / 2 + 4, midY, held);

            // The four face buttons stand 21 pixels from their center; bit 1 of held lights Y and
            // bit 9 lights X.
            int fX = body.Right - Pad / 2 - 4, fY = midY;   // X top, A right, B bottom, Y left
            FaceButton(sb, new Vector2(fX, fY - 21), "X", Down(9));
            FaceButton(sb, new Vector2(fX + 21, fY), "A", Down(8));
            FaceButton(sb, new Vector2(fX, fY + 21), "B", Down(0));
            FaceButton(sb, new Vector2(fX - 21, fY), "Y", Down(1));
            // Start on top, Select below, as on the real handheld's right side.
            Pill(sb, new Rectangle(fX - 30, midY + 44, 60, 14), "START", Down(3));
            Pill(sb, new Rectangle(fX - 30, midY + 66, 60, 14), "SELECT", Down(2));
            // Speaker grille dots on both handles.
            var handleTop = main;
            for (int side = 0; side < 2; side++) {
                int sx = side == 0 ? body.X + Pad / 2 - 6 : body.Right - Pad / 2 - 6;
                for (int c = 0; c < 3; c++) for (int r = 0; r < 3; r++)
                    MusicDrawing.Fill(sb, new Rectangle(sx + c * 5, handleTop.Y + 12 + r * 5, 2, 2), DsShellDark);
            }
            MusicDrawing.RawText(sb, "IxbeLia  DS", body.X + 14, body.Bottom - 22, DsShellLight, 0.6f);
        }

        /// <summary>
        /// Same as Shoulder, in the DS shell colors.
        /// </summary>
        static void DsShoulder(SpriteBatch sb, Rectangle r, string label, bool down) {
            MusicDrawing.Box(sb, r, down ? DsShellLight : DsShellDark);
            float w = MusicDrawing.Measure(label, 0.5f);
            MusicDrawing.RawText(sb, label, r.Center.X - w / 2, r.Y, down ? Color.White : MusicPlayerWindow.MutedColor, 0.5f);
        }

        /// <summary>
        /// A smaller face button for the DS diamond; a lit button gets dark text.
        /// </summary>
        static void FaceButton(SpriteBatch sb, Vector2 c, string label, bool down) {
            GameArt.Disc(sb, c + new Vector2(1.5f, 2.5f), 24, 24, Color.Black * 0.45f);
            GameArt.Disc(sb, c, 21, 21, down ? MusicPlayerWindow.AccentColor : new Color(34, 36, 46));
            GameArt.Disc(sb, c - new Vector2(3, 4), 8, 6, Color.White * (down ? 0.45f : 0.16f));
            float w = MusicDrawing.Measure(label, 0.5f);
            MusicDrawing.RawText(sb, label, c.X - w / 2, c.Y - 7, down ? Color.Black : Color.White * 0.9f, 0.5f);
        }

        // A DS card: the game's own icon on the sticker, or its initials when
        // there is none.
        static void DsCartridge(SpriteBatch sb, Rectangle r, Texture2D icon, string title) {
            // The card is about as wide as 33/35 of its height, centered in r, with a notch cut
            // from the top right corner that is a seventh of the width, at least 3 pixels.
            int height = r.Height;
            int width = Math.Min(r.Width, height * 33 / 35);
            var c = new Rectangle(r.Center.X - width / 2, r.Y, width, height);
            var shell = new Color(62, 64, 74);
            var shade = new Color(36, 38, 46);
            var face = new Color(104, 108, 122);
            int notch = Math.Max(3, width / 7);
            MusicDrawing.Fill(sb, new Rectangle(c.X + 2, c.Y + 3, c.Width, c.Height), Color.Black * 0.35f);
            MusicDrawing.Fill(sb, new Rectangle(c.X, c.Y, c.Width - notch, c.Height), shell);
            MusicDrawing.Fill(sb, new Rectangle(c.Right - notch, c.Y + notch, notch, c.Height - notch), shell);
            MusicDrawing.Fill(sb, new Rectangle(c.X, c.Y, c.Width - notch, Math.Max(1, height / 30)), face);
            // Ridges along the top edge.
            int stripeH = Math.Max(3, height / 8);
            // Ridges every 5 pixels along the top, stopping before the notch.
            for (int x = c.X + 4; x < c.Right - notch - 3; x += 5)
                MusicDrawing.Fill(sb, new Rectangle(x, c.Y + stripeH / 3, 2, stripeH / 2 + 1), shade);
            MusicDrawing.Fill(sb, new Rectangle(c.X, c.Bottom - Math.Max(2, height / 12), c.Width, Math.Max(2, height / 12)), shade);

            // The sticker leaves a ninth of the width on each side, sits below the ridges and ends
            // above the dark bottom strip.
            var sticker = new Rectangle(c.X + width / 9, c.Y + stripeH + height / 14, width - 2 * (width / 9),
                height - stripeH - height / 14 - Math.Max(2, height / 12) - height / 10);
            MusicDrawing.Fill(sb, new Rectangle(sticker.X - 2, sticker.Y - 2, sticker.Width + 4, sticker.Height + 4), shade);
            GameArt.Gradient(sb, sticker, new Color(236, 238, 244), new Color(196, 202, 216));
            if (icon != null) {
                // The 32x32 icon is drawn at a whole zoom when the sticker has room: a 46-pixel
                // side draws it at 32. A smaller sticker shrinks it to its side, at least 8
                // pixels. Sharp sampling keeps the pixels crisp.
                int side = Math.Min(sticker.Width, sticker.Height) - 4;
                int zoom = Math.Max(1, side / 32);
                int drawn = side >= 32 ? 32 * zoom : Math.Max(8, side);
                GameArt.Sharp(sb);
                sb.Draw(icon, new Rectangle(sticker.Center.X - drawn / 2, sticker.Center.Y - drawn / 2, drawn, drawn), Color.White);
                GameArt.Smooth(sb);
            } else {
                // Without an icon, up to three initials of the title, scaled to the sticker height
                // and at most 1.3.
                string letters = Initials(title);
                float scale = Math.Min(1.3f, sticker.Height / 40f);
                float w = MusicDrawing.Measure(letters, scale);
                MusicDrawing.RawText(sb, letters, sticker.Center.X - w / 2, sticker.Center.Y - 14 * scale, new Color(60, 64, 80), scale);
            }
            GameArt.Frame(sb, sticker, Color.Black * 0.45f);
        }

        // Read from the game's banner once per file and kept; a texture that
        // was disposed is made again.
        static readonly Dictionary<string, Texture2D> _dsIcons = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A cached null means the file has no usable icon and is not read again; a disposed
        /// texture is treated as missing and read again.
        /// </summary>
        static Texture2D DsIcon(string path) {
            if (string.IsNullOrEmpty(path)) return null;
            if (_dsIcons.TryGetValue(path, out var texture) && (texture == null || !texture.IsDisposed))
                return texture;
            texture = null;
            // The icon comes from the ROM's banner; a texture that cannot be made is stored as
            // null.
            var banner = DsRom.Banner(path);
            if (banner?.Icon != null) {
                try {
                    texture = new Texture2D(Main.instance.GraphicsDevice, 32, 32);
                    texture.SetData(banner.Icon);
                } catch { texture = null; }
            }
            _dsIcons[path] = texture;
            return texture;
        }

        // The DS screens ask for a DS core before anything can play, with a
        // progress bar while it downloads.
        static void DrawDsInstallCard(SpriteBatch sb, Rectangle screen) {
            // Shown for a DS game whose emulator is not installed, or while it downloads; the
            // download button starts the game once it is done.
            var engine = PokemonGame.Engine;
            int w = Math.Min(420, screen.Width - 30);
            var card = new Rectangle(screen.Center.X - w / 2, screen.Center.Y - 108, w, 212);
            GameOverlay.MenuPanel(sb, card, new Color(63, 82, 151) * 0.95f, Color.Black);
            DsCartridge(sb, new Rectangle(card.Center.X - 22, card.Y + 8, 44, 46), DsIcon(PokemonGame.RomPath), PokemonGame.RomName);
            Tetris.Centered(sb, PokemonGame.RomName, card, card.Y + 58, Color.White, 0.74f);
            string explain = L10n.F("DS games need an emulator. IxbeLia doesn't include one: {0} is downloaded once (about 1 MB) from libretro's build server into IxbeLia/Libraries.", engine.Name);
            int y = card.Y + 80;
            // The explanation is wrapped by measured width at the text scale and centered line by
            // line.
            foreach (var line in Wrap(explain, (float)(w - 30), (float)0.58)) { Tetris.Centered(sb, line, card, y, Color.White * 0.88f, 0.58f); y += 15; }

            // Three fifths of the row for the main button, the rest for Games.
            var bigMain = new Rectangle(card.X + 12, card.Bottom - 40, (w - 36) * 3 / 5, 30);
            var getRect = new Rectangle(bigMain.Right + 12, bigMain.Y, card.Right - 12 - bigMain.Right - 12, 30);
            // During the download a bar shows the fraction done, and the text gives it as a
            // percent with the name of the emulator being fetched.
            if (DsDownload.Busy) {
                var bar = new Rectangle(card.X + 20, card.Bottom - 58, w - 40, 10);
                MusicDrawing.Fill(sb, bar, Color.Black * 0.5f);
                MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, (int)(bar.Width * DsDownload.Progress), bar.Height), new Color(110, 200, 120));
                Tetris.Centered(sb, L10n.F("Downloading {0}... {1}%", DsDownload.Engine?.Name ?? engine.Name, (int)(DsDownload.Progress * 100)), card, card.Bottom - 36, MusicPlayerWindow.AccentColor, 0.62f);
            } else {
                // A download error is shown before any game problem; the button then reads "Try
                // again".
                if (DsDownload.Error != null)
                    Tetris.Centered(sb, L10n.F("Couldn't download it: {0}", DsDownload.Error), card, card.Bottom - 60, new Color(255, 150, 150), 0.54f);
                else if (PokemonGame.Problem != null)
                    Tetris.Centered(sb, PokemonGame.Problem, card, card.Bottom - 60, new Color(255, 150, 150), 0.54f);
                if (MusicDrawing.TextButton(sb, "pkmn:ds:get", bigMain,
                    DsDownload.Error != null ? "Try again" : "Download and play", new Color(60, 140, 80),
                    engine.Name + " (" + engine.License + "): " + engine.About, true)) {
                    _focused = true;
                    // The callback given to the download starts the game, resuming when allowed.
                    DsDownload.Start(engine, () => PokemonGame.Start(PokemonGame.HasResume && PokemonGame.Resume));
                }
                if (MusicDrawing.TextButton(sb, "pkmn:ds:games", getRect, "Games...",
                    MusicPlayerWindow.PanelColor, "Your games: switch or add more", true)) _page = Page.Games;
            }
        }

        // With one big screen, the other one is shown small here: the touch
        // screen takes the mouse, a click on the top one swaps them.
        static Rectangle DrawDsSideTop(SpriteBatch sb, int x, int y, int w) {
            // Only in Single layout after a first frame: the screen not shown big is drawn here at
            // 4:3 with its name. The touch screen here takes the mouse; a click on the top screen
            // swaps them. Returns the area used, so the side column continues below the swap
            // button.
            var tex = PokemonGame.Screen;
            var m = PokemonGame.Machine;
            if (m != null && m.FrameCount > 0 && PokemonGame.DsLayout == DsLayout.Single && tex != null && !tex.IsDisposed) {
                var both = new Rectangle(x, y, w, w * 3 / 4);
                MusicDrawing.Fill(sb, new Rectangle(both.X - 2, both.Y - 2, both.Width + 4, both.Height + 4), Color.Black);
                DsSources(tex, out var up, out var down);
                // Unswapped, the main screen shows the top half, so this view shows the bottom,
                // touch half.
                bool touch = !PokemonGame.DsSwap;
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None,
                    RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
                sb.Draw(tex, both, new Rectangle?(touch ? down : up), Color.White);
                GameArt.Smooth(sb);
                string which = touch ? L10n.T("Touch screen") : L10n.T("Top screen");
                float labelW = MusicDrawing.Measure(which, 0.5f);
                MusicDrawing.Box(sb, new Rectangle(both.X + 3, both.Y + 3, (int)labelW + 10, 17), Color.Black * 0.6f);
                MusicDrawing.RawText(sb, which, both.X + 8, both.Y + 4, Color.White * 0.9f, 0.5f);
                if (touch) TouchArea(both);
                else if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(both)) {
                    MusicPlayerWindow.Clicked = false;
                    PokemonGame.SwapScreens();
                }
                // The swap button shows the first key bound to Swap.
                string key = GbaConfig.KeyName(GbaConfig.Bindings[(int)GbaButton.Swap, 0]);
                var swapRow = new Rectangle(x, both.Bottom + 6, w, 24);
                if (MusicDrawing.TextButton(sb, "pkmn:ds:swap", swapRow, L10n.F("Swap screens ({0})", key),
                    MusicPlayerWindow.PanelColor, "The big screen and this one trade places", true))
                    PokemonGame.SwapScreens();
                return new Rectangle(x, y, w, swapRow.Bottom - y);
            }

            // Nothing drawn yet, or both screens are in the console: the game's card.
            var box = new Rectangle(x, y, w, 84);
            GameOverlay.MenuPanel(sb, box, new Color(63, 82, 151) * 0.85f, Color.Black);
            DsCartridge(sb, new Rectangle(box.X + 8, box.Y + 8, 64, 68), DsIcon(PokemonGame.RomPath), PokemonGame.RomName);
            int tx = box.X + 80, ty = box.Y + 10;
            foreach (var line in Wrap(PokemonGame.RomName, (float)(box.Right - tx - 6), (float)0.62f)) {
                if (ty > box.Y + 44) break;
                MusicDrawing.RawText(sb, line, tx, ty, Color.White, 0.62f, box.Right - tx - 6);
                ty += 16;
            }
            MusicDrawing.RawText(sb, "Nintendo DS", tx, box.Bottom - 22, MusicPlayerWindow.MutedColor, 0.54f, box.Right - tx - 6);
            return box;
        }

        // The screen layout and the emulator: the options only DS games have.
        static int DrawDsSideOptions(SpriteBatch sb, int x, int y, int w) {
            // Layout buttons in three equal columns with 4-pixel gaps; each tip says what the
            // layout does.
            var layouts = new[] { (DsLayout.Single, "One", "One big screen like any game; the other one here at the side (the swap key trades them)"),
                (DsLayout.Stacked, "Both", "Both screens, one above the other, like the DS"),
                (DsLayout.SideBySide, "Wide", "Both screens side by side") };
            int BtnWidth = (w - 8) / 3;
            for (int i = 0; i < layouts.Length; i++) {
                var r = new Rectangle(x + i * (BtnWidth + 4), y, BtnWidth, 26);
                bool chosen = PokemonGame.DsLayout == layouts[i].Item1;
                if (Choice(sb, "pkmn:ds:layout" + i, r, layouts[i].Item2, chosen, layouts[i].Item3)) PokemonGame.SetLayout(layouts[i].Item1);
            }
            y += 32;
            int b = (w - 6) / 2;
            // One button per known emulator, each half the width; the tip adds that an emulator
            // not installed yet is downloaded first and that each emulator keeps its own saves.
            for (int i = 0; i < DsEngine.All.Length; i++) {
                var e = DsEngine.All[i];
                var r = new Rectangle(x + i * (b + 6), y, b, 26);
                bool chosen = PokemonGame.Engine == e;
                string tip = e.Name + " (" + e.License + "): " + e.About + (e.Installed ? "" : ". Downloaded the first time.") + (chosen ? "" : " Each emulator keeps its own saves.");
                if (Choice(sb, "pkmn:ds:engine" + i, r, e.Name, chosen, tip)) PokemonGame.SetEngine(e);
            }
            // Returns the y under the emulator row for the controls button.
            return y + 32;
        }

        static void DrawDsSideBottom(SpriteBatch sb, Rectangle side, int x, int y, int w) {
            // When the game runs slow, the other core is suggested.
            if (PokemonGame.Playing && PokemonGame.SlowSeconds >= 3) {
                var other = PokemonGame.Engine == DsEngine.MelonDS ? DsEngine.DeSmuME : DsEngine.MelonDS;
                MusicDrawing.RawText(sb, L10n.F("Running at {0}% speed", PokemonGame.SpeedPercent), x, y, new Color(255, 170, 120), 0.56f, w);
                y += 15;
                MusicDrawing.RawText(sb, L10n.F("If it stays slow, try {0}", other.Name), x, y, MusicPlayerWindow.MutedColor, 0.52f, w);
                y += 18;
            } else {
                // When the game last saved.
                var when = PokemonGame.DsLastSaved;
                // Otherwise when the game last saved, or whether a save exists on disk.
                string saved = when != default ? L10n.F("Game saved at {0}", when.ToString("HH:mm")) : (PokemonGame.HasSave ? L10n.T("Your game save is on disk") : L10n.T("Not saved in the game yet"));
                MusicDrawing.RawText(sb, saved, x, y, when != default ? new Color(140, 230, 140) : MusicPlayerWindow.MutedColor, 0.56f, w);
                y += 20;
            }

            // Movement keys are the first keys of bindings 0, 2, 1 and 3 joined, as on the GBA
            // side column; the rows stop 34 pixels above the bottom.
            string keys = GbaConfig.KeyName(GbaConfig.Bindings[0, 0]) + GbaConfig.KeyName(GbaConfig.Bindings[2, 0]) + GbaConfig.KeyName(GbaConfig.Bindings[1, 0]) + GbaConfig.KeyName(GbaConfig.Bindings[3, 0]);
            foreach (var line in new[] {
                ("Move", keys),
                ("A  B", GbaConfig.KeysOf(GbaButton.A) + "  " + GbaConfig.KeysOf(GbaButton.B)),
                ("X  Y", GbaConfig.KeysOf(GbaButton.X) + "  " + GbaConfig.KeysOf(GbaButton.Y)),
                ("gba::Start", GbaConfig.KeysOf(GbaButton.Start)),
                ("Touch", L10n.T("Mouse")) }) {
                if (y > side.Bottom - 34) break;
                MusicDrawing.RawText(sb, L10n.T(line.Item1), x, y, MusicPlayerWindow.MutedColor, 0.56f, 50);
                MusicDrawing.RawText(sb, line.Item2, x + 52, y, Color.White * 0.85f, 0.56f, w - 52);
                y += 15;
            }
            var engine = PokemonGame.Engine;
            // The emulator's name and license at the foot of the column.
            MusicDrawing.RawText(sb, engine.Name + " core (" + engine.License + ")", x, side.Bottom - 18,
                MusicPlayerWindow.MutedColor * 0.6f, 0.5f, w);
        }

        /// <summary>
        /// A full-width 28-pixel button that moves y down 34 pixels, so calls stack.
        /// </summary>
        static bool Button(SpriteBatch sb, string id, int x, ref int y, int w, string label, string tip) {
            var r = new Rectangle(x, y, w, 28);
            bool clicked = MusicDrawing.TextButton(sb, id, r, label, MusicPlayerWindow.PanelColor, tip);
            y += 34;
            return clicked;
        }

        // The game whose trainer is replaced; FireRed when there is none.
        static TrainerGame Family => PokemonGame.TrainerFamily ?? TrainerGame.FireRed;

        /// <summary>
        /// The page starts from the saved choice and body; nothing changes until "Use this trainer"
        /// is clicked.
        /// </summary>
        static void OpenTrainerPage() {
            _page = Page.Trainer;
            _selected = PokemonGame.Character;     // the saved trainer can be shown before the game runs
            _selectedBody = PokemonGame.Body;
        }

        /// <summary>
        /// "original" means the game's own trainer, null. "auto" or nothing means the character
        /// being played. Otherwise the save with that path, matched case-insensitively; null when
        /// it is gone.
        /// </summary>
        static PlayerFileData SelectedFile(List<PlayerFileData> list) {
            if (_selected == "original") return null;
            if (_selected == "auto" || string.IsNullOrEmpty(_selected)) return Main.ActivePlayerFileData;
            return list.Find(p => string.Equals(p.Path, _selected, StringComparison.OrdinalIgnoreCase));
        }

        // --- Cartridges, screen and the window ---

        // DS games show their own icon, the Pokémon games a Poké Ball, the rest
        // a small cartridge.
        static void GameIcon(SpriteBatch sb, Rectangle r) {
            // A DS game shows its banner icon with sharp sampling, or a small DS card. A GBA game
            // whose code starts with "BP" gets the ball, any other a small cartridge in its code's
            // color.
            string code = PokemonGame.HasRom ? PokemonGame.RomCode : "";
            if (PokemonGame.HasRom && PokemonGame.IsDs) {
                var icon = DsIcon(PokemonGame.RomPath);
                if (icon != null) {
                    GameArt.Sharp(sb);
                    sb.Draw(icon, r, Color.White);
                    GameArt.Smooth(sb);
                } else DsCartridge(sb, r, null, PokemonGame.RomName);
                return;
            }
            if (code.StartsWith("BP")) PixelArt.PokeBall(sb, r);
            else Cartridge(sb, new Rectangle(r.X + 2, r.Y + 4, r.Width - 4, r.Height - 8), CartColor(code), null, PokemonGame.HasRom ? PokemonGame.RomName : "GBA");
        }

        // Back to the ordinary batch after a clipped one.
        static void Resume(SpriteBatch sb)
            => sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);

        /// <summary>
        /// The shared top of every page: background, ball, translated title and subtitle, a divider
        /// at 48 pixels and Back. Returns true when Back was clicked; callers change page and stop
        /// drawing.
        /// </summary>
        static bool PageHeader(SpriteBatch sb, Rectangle area, string title, string sub) {
            MusicDrawing.Box(sb, area, MusicPlayerWindow.PanelDarkColor * 0.97f);
            PixelArt.PokeBall(sb, new Rectangle(area.X + 14, area.Y + 12, 24, 24));
            MusicDrawing.RawText(sb, L10n.T(title), area.X + 46, area.Y + 9, MusicPlayerWindow.AccentColor, 0.82f, area.Width - 160);
            MusicDrawing.RawText(sb, L10n.T(sub), area.X + 46, area.Y + 28, MusicPlayerWindow.MutedColor, 0.58f, area.Width - 160);
            MusicDrawing.Fill(sb, new Rectangle(area.X + 12, area.Y + 48, area.Width - 24, 2), Color.Black * 0.35f);
            return MusicDrawing.TextButton(sb, "pkmn:pageback", new Rectangle(area.Right - 102, area.Y + 11, 90, 28),
                "Back", MusicPlayerWindow.PanelColor);
        }

        /// <summary>
        /// Rows are "auto" first, then each saved character, then the original trainer; a character
        /// row says whose body it gets.
        /// </summary>
        static void DrawTrainerPage(SpriteBatch sb, Rectangle area) {
            if (PageHeader(sb, area, "Choose your trainer", "Your Terraria character, without armor, becomes the FireRed player."))
            { _page = Page.Console; return; }

            var list = PokemonGame.Characters();
            var rows = new List<(string Value, PlayerFileData File, string Name, string Info)>();
            rows.Add(("auto", Main.ActivePlayerFileData, Main.ActivePlayerFileData?.Player?.name ?? "", L10n.T("The one you're playing")));
            foreach (var p in list)
                rows.Add((p.Path, p, p.Player.name, L10n.F("{0}'s body", p.Player.Male ? Family.MaleName : Family.FemaleName)));
            rows.Add(("original", null, Family.MaleName + " / " + Family.FemaleName, L10n.T("The game as it is")));

            // The list takes a third of the page, at most 250 pixels; the preview gets the rest.
            var listBox = new Rectangle(area.X + 12, area.Y + 58, Math.Min(250, area.Width / 3), area.Height - 70);
            DrawTrainerList(sb, listBox, rows);

            var preview = new Rectangle(listBox.Right + 12, listBox.Y, area.Right - listBox.Right - 24, listBox.Height);
            DrawTrainerPreview(sb, preview, list);
        }

        /// <summary>
        /// A scrolling list of the trainer choices; each row is 42 pixels with 4 between, so 5 rows
        /// make 5 * 46 - 4 = 226 pixels of content.
        /// </summary>
        static void DrawTrainerList(SpriteBatch sb, Rectangle box, List<(string Value, PlayerFileData File, string Name, string Info)> rows) {
            MusicDrawing.Box(sb, box, Color.Black * 0.25f);
            var inner = new Rectangle(box.X + 4, box.Y + 4, box.Width - 14, box.Height - 8);
            float contentHeight = rows.Count * 46 - 4;
            if (MusicPlayerWindow.WheelDelta != 0 && MusicPlayerWindow.MouseIn(box)) {
                _listScroll -= (MusicPlayerWindow.WheelDelta / 2f);
                MusicPlayerWindow.WheelDelta = 0;
            }
            _listScroll = MathHelper.Clamp(_listScroll, 0, Math.Max(0, contentHeight - inner.Height));

            // Clipped to the inner box like the other scrolling grids; the finally block puts the
            // scissor and the ordinary batch back.
            var dev = Main.instance.GraphicsDevice;
            var oldScissor = dev.ScissorRectangle;
            var clip = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };
            sb.End();
            dev.ScissorRectangle = Rectangle.Intersect(MusicPlayerWindow.ToScreen(inner), dev.Viewport.Bounds);
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, clip, null, Main.UIScaleMatrix);
            try {
            int shown = inner.Y - (int)_listScroll;
            foreach (var (value, file, name, info) in rows) {
                var r = new Rectangle(inner.X, shown, inner.Width, 42);
                shown += 46;
                // Rows wholly outside the box are skipped but still take their place.
                if (r.Bottom < inner.Y || r.Y > inner.Bottom) continue;
                // Compared case-insensitively, with no choice counting as "auto".
                bool chosen = string.Equals(_selected ?? "auto", value, StringComparison.OrdinalIgnoreCase);
                bool hover = MusicPlayerWindow.MouseIn(r) && MusicPlayerWindow.MouseIn(inner);
                ListPanel(sb, r, chosen, hover);

                // Characters get their head drawn; the original and a missing active player get
                // the ball.
                if (file?.Player != null) TrainerArt.Head(sb, file.Player, new Vector2(r.X + 22, r.Center.Y + 1), b => {
                    // Back to the clipped batch after the head is drawn.
                    b.End();
                    b.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, clip, null, Main.UIScaleMatrix);
                });
                else PixelArt.PokeBall(sb, new Rectangle(r.X + 9, r.Y + 9, 24, 24));
                MusicDrawing.RawText(sb, name, r.X + 44, r.Y + 5, Color.White, 0.7f, r.Width - 50);
                MusicDrawing.RawText(sb, info, r.X + 44, r.Y + 23, chosen ? new Color(255, 240, 160) : MusicPlayerWindow.MutedColor, 0.56f, r.Width - 50);

                // A click picks the row only when it is inside the visible part of the list.
                if (hover && MusicPlayerWindow.Clicked) {
                    MusicPlayerWindow.Clicked = false;
                    _selected = value;
                }
            }
            } finally {
                sb.End();
                dev.ScissorRectangle = oldScissor;
                Resume(sb);
            }
            // Same thumb rule as the results grid: at least 24 pixels, in proportion to the
            // visible part.
            if (contentHeight > inner.Height) {
                var track = new Rectangle(box.Right - 8, inner.Y, 4, inner.Height);
                MusicDrawing.Fill(sb, track, Color.Black * 0.4f);
                int thumb = Math.Max(24, (int)(inner.Height * inner.Height / contentHeight));
                int thumbY = track.Y + (int)((inner.Height - thumb) * (_listScroll / Math.Max(1, contentHeight - inner.Height)));
                MusicDrawing.Fill(sb, new Rectangle(track.X, thumbY, 4, thumb), MusicPlayerWindow.MutedColor);
            }
        }

        static void DrawTrainerPreview(SpriteBatch sb, Rectangle area, List<PlayerFileData> list) {
            // The scene is the character beside the sprite made from it; under it the trainer card
            // and battle pictures, then the body picker and the button that applies the choice.
            var file = SelectedFile(list);
            const int spin = 40;
            // The scene on top, the two pictures of the game below it.
            int spriteH = Math.Max(130, Math.Min(190, (area.Height - spin - 12) / 2));
            var spriteBox = new Rectangle(area.X, area.Y, area.Width, spriteH);
            GameArt.Gradient(sb, spriteBox, new Color(150, 200, 240), new Color(214, 236, 250));
            int ground = spriteBox.Bottom - 34;
            MusicDrawing.Fill(sb, new Rectangle(spriteBox.X, ground, spriteBox.Width, spriteBox.Bottom - ground), new Color(112, 176, 112));
            for (int x = spriteBox.X; x < spriteBox.Right - 4; x += 8) {
                // Tufts and specks come from the column number, so the grass stays the same from
                // frame to frame.
                int n = x / 8 * 37 % 5;
                MusicDrawing.Fill(sb, new Rectangle(x, ground - (n == 0 ? 4 : 0), 4, 4 + (n == 0 ? 4 : 0)), new Color(80, 150, 80));
                if (n == 2) MusicDrawing.Fill(sb, new Rectangle(x + 2, ground + 10 + x % 3 * 4, 4, 4), new Color(90, 160, 90));
            }
            GameArt.Frame(sb, spriteBox, Ink, 2);

            TrainerResult it = null;
            if (file?.Player != null) {
                // The preview is made from the character's look with the body chosen on this page,
                // not the saved one.
                it = TrainerArt.Preview(PokemonGame.LookOf(file.Player), _selectedBody);
                // Your character on the left, the sprite made from it on the right.
                int half = spriteBox.Width / 3;
                var mine = new Rectangle(spriteBox.X + half / 2 - 40, ground - 104, 80, 112);
                GameArt.Disc(sb, new Vector2(mine.Center.X, ground + 4), 60, 12, Color.Black * 0.25f);
                TrainerArt.Portrait(sb, file.Player, mine);
                PixelArt.Arrow(sb, new Vector2(spriteBox.Center.X, ground - 44));
                var theirs = new Rectangle(spriteBox.Right - half / 2 - 40, ground - 108, 80, 112);
                if (it != null) TrainerArt.Walk(sb, it, theirs, (int)(GameArt.Now / 1.6) % 4, null);
                else {
                    // Until the sprite exists, the preview's error or a waiting text stands in its
                    // place.
                    string words = TrainerArt.PreviewError ?? L10n.T("Making the sprite...");
                    MusicDrawing.RawText(sb, words, theirs.X - 20, theirs.Center.Y, TrainerArt.PreviewError != null ? new Color(200, 40, 40) : Ink, 0.6f, theirs.Width + 40);
                }
                Tag(sb, file.Player.name, spriteBox.X + 8, spriteBox.Y + 8);
            } else {
                PixelArt.PokeBall(sb, new Rectangle(spriteBox.Center.X - 30, ground - 70, 60, 60));
                Tag(sb, L10n.F("{0} or {1}, as the game made them", Family.MaleName, Family.FemaleName), spriteBox.X + 8, spriteBox.Y + 8);
            }

            int yTop = spriteBox.Bottom + 10;
            // The two picture cards share the space down to the picker row, each half the width
            // less 5.
            int PicH = area.Bottom - spin - 8 - yTop;
            int PicWidth = (area.Width - 10) / 2;
            // The key names the choice and the body, so each combination has its own.
            DrawPictureCard(sb, new Rectangle(area.X, yTop, PicWidth, PicH), "Trainer card", it?.Front, it?.FrontPalette, "front:" + _selected + _selectedBody);
            DrawPictureCard(sb, new Rectangle(area.X + PicWidth + 10, yTop, PicWidth, PicH), "In battle", it?.Back?[0], it?.BackPalette, "back:" + _selected + _selectedBody);

            // The body picker.
            int row = area.Bottom - spin + 6;
            MusicDrawing.RawText(sb, L10n.T("Body"), area.X, row + 6, MusicPlayerWindow.MutedColor, 0.62f);
            var names = new[] { "Auto", Family.MaleName, Family.FemaleName };
            var tips = new[] {
                L10n.F("{0} for men, {1} for women", Family.MaleName, Family.FemaleName),
                L10n.F("Always {0}'s clothes and pose", Family.MaleName),
                L10n.F("Always {0}'s clothes and pose", Family.FemaleName) };
            int x0 = area.X + 44;
            // Three 58-pixel buttons 62 apart: Auto, then the family's male and female names.
            for (int i = 0; i < 3; i++) {
                var r = new Rectangle(x0, row, 58, 28);
                if (Choice(sb, "pkmn:body" + i, r, names[i], _selectedBody == i, tips[i])) _selectedBody = i;
                x0 += 62;
            }

            // The button takes up to 190 pixels of what is left on the row and is left out when
            // fewer than 81 remain.
            int useWidth = Math.Min(190, area.Right - x0 - 10);
            if (useWidth > 80 && MusicDrawing.TextButton(sb, "pkmn:use", new Rectangle(area.Right - useWidth, row, useWidth, 28),
                "Use this trainer", new Color(60, 140, 80)))
            {
                // Saved always; applied to a running game only when the trainer or the body really
                // changed.
                bool changed = PokemonGame.Character != (_selected ?? "auto") || PokemonGame.Body != _selectedBody;
                PokemonGame.Character = _selected ?? "auto";
                PokemonGame.Body = _selectedBody;
                GbaConfig.Save();
                _page = Page.Console;
                if (changed && PokemonGame.Playing) PokemonGame.ApplyCharacter();
            }
        }

        /// <summary>
        /// A dark label sized to its text.
        /// </summary>
        static void Tag(SpriteBatch sb, string text, int x, int y) {
            float w = MusicDrawing.Measure(text, 0.64f);
            var r = new Rectangle(x, y, (int)w + 16, 22);
            MusicDrawing.Box(sb, r, Ink * 0.8f);
            MusicDrawing.RawText(sb, text, x + 8, y + 3, Color.White, 0.64f);
        }

        // The native pictures are tiny (64x64, 32x32), so the card shows them as big as
        // it can keep whole: scaled up by an exact zoom, on a card of their own.
        static void DrawPictureCard(SpriteBatch sb, Rectangle r, string label, byte[,] idx, Rgb[] pal, string key) {
            // The picture is drawn 64 pixels at a whole zoom when the card has room: a 200x170
            // card has 140 pixels, so it is drawn at 128. Smaller cards shrink it. Without a
            // picture, the original trainer gets "As in the game".
            MusicDrawing.Box(sb, r, new Color(248, 248, 232));
            GameArt.Frame(sb, r, Ink, 2);
            MusicDrawing.Fill(sb, new Rectangle(r.X + 2, r.Y + 2, r.Width - 4, 20), new Color(96, 128, 200));
            MusicDrawing.RawText(sb, L10n.T(label), r.X + 8, r.Y + 3, Color.White, 0.6f, r.Width - 16);

            // The real screens are 64x64 (front) and 32x32 (back): drawn at a whole
            // zoom so every pixel stays square, and kept inside the card.
            int show = Math.Min(r.Width - 16, r.Height - 30);
            int zoom = Math.Max(1, show / 64);
            int size = show >= 64 ? 64 * zoom : show;            // smaller cards shrink the picture
            var at = new Rectangle(r.Center.X - size / 2, r.Y + 24 + (r.Height - 28 - size) / 2, size, size);
            if (idx != null && pal != null) TrainerArt.Picture(sb, idx, pal, at, key, false);
            else if (_selected == "original") Tetris.Centered(sb, L10n.T("As in the game"), r, at.Center.Y - 8, Ink * 0.6f, 0.6f);
        }

        // What the Games page knows of a file, read once and kept.
        static GameEntry Entry(string path) {
            // Reads the head of the file once. It is missing when it cannot be read or the console
            // rejects it, and then its title is the file name. Otherwise the DS or GBA title and
            // code are read, and a GBA game is marked if it supports the trainer.
            if (_entries.TryGetValue(path, out var entry)) return entry;
            entry = new GameEntry { Path = path };
            entry.Head = PokemonGame.ReadHead(path);
            if (entry.Head == null || PokemonGame.CheckRom(entry.Head) != null) {
                entry.Missing = true;
                entry.Title = Path.GetFileNameWithoutExtension(path);
            } else if (DsRom.IsDs(entry.Head)) {
                entry.Ds = true;
                entry.Title = DsRom.Title(path, entry.Head);
                entry.Code = DsRom.Code(entry.Head);
            } else {
                entry.Title = PokemonGame.GameTitle(entry.Head);
                entry.Code = FireRedRom.GameCode(entry.Head);
                entry.Trainer = TrainerGame.For(entry.Head) != null;
            }
            _entries[path] = entry;
            return entry;
        }

        /// <summary>
        /// Shell colors by game code prefix; any other code, and an empty one, get grey.
        /// </summary>
        static Color CartColor(string code) {
            if (code.StartsWith("BPR")) return new Color(196, 58, 48);
            if (code.StartsWith("BPG")) return new Color(70, 150, 72);
            if (code.StartsWith("BPE")) return new Color(36, 150, 112);
            if (code.StartsWith("AX4")) return new Color(222, 172, 40);
            if (code.StartsWith("BZM")) return new Color(92, 128, 52);
            return new Color(112, 112, 132);
        }

        // A GBA cartridge: the label picture when there is one, the initials otherwise.
        static void Cartridge(SpriteBatch sb, Rectangle r, Color shell, Texture2D label, string title) {
            // The notch is a sixth of the width, a dark strip takes the bottom eighth, and five
            // ridges sit along the top.
            var dark = Color.Lerp(shell, Color.Black, 0.35f);
            var light = Color.Lerp(shell, Color.White, 0.25f);
            int notch = r.Width / 6;
            MusicDrawing.Fill(sb, new Rectangle(r.X + 2, r.Y + 3, r.Width, r.Height), Color.Black * 0.35f);
            MusicDrawing.Fill(sb, new Rectangle(r.X, r.Y, r.Width - notch, r.Height), shell);
            MusicDrawing.Fill(sb, new Rectangle(r.Right - notch, r.Y + notch / 2, notch, r.Height - notch / 2), shell);
            MusicDrawing.Fill(sb, new Rectangle(r.X, r.Bottom - r.Height / 8, r.Width, r.Height / 8), dark);
            MusicDrawing.Fill(sb, new Rectangle(r.X, r.Y, r.Width - notch, 2), light);
            for (int i = 0; i < 5; i++)
                MusicDrawing.Fill(sb, new Rectangle(r.X + 8 + i * 6, r.Y + 5, 3, r.Height / 10), dark);

            // The sticker is 8/10 of the width and 11/20 of the height, starting a fifth down.
            var sticker = new Rectangle(r.X + r.Width / 10, r.Y + r.Height / 5, r.Width * 8 / 10, r.Height * 11 / 20);
            MusicDrawing.Fill(sb, new Rectangle(sticker.X - 2, sticker.Y - 2, sticker.Width + 4, sticker.Height + 4), dark);
            if (label != null) {
                GameArt.Sharp(sb);
                sb.Draw(label, sticker, Color.White);
                GameArt.Smooth(sb);
            } else {
                GameArt.Gradient(sb, sticker, Color.Lerp(shell, Color.White, 0.55f), Color.Lerp(shell, Color.White, 0.15f));
                string letters = Initials(title);
                float scale = Math.Min(1.4f, sticker.Height / 40f);
                float w = MusicDrawing.Measure(letters, scale);
                MusicDrawing.RawText(sb, letters, sticker.Center.X - w / 2, sticker.Center.Y - 14 * scale, Color.White, scale);
            }
            GameArt.Frame(sb, sticker, Color.Black * 0.5f);
        }

        // Up to three initials of the title's words.
        static string Initials(string title) {
            // Colons count as spaces and only words starting with a letter or digit count: "The
            // Lost Key: Part 2" gives "TLK". A title with no such word gives "GBA".
            string letters = "";
            foreach (var word in title.Replace(":", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                if (char.IsLetterOrDigit(word[0]) && letters.Length < 3)
                    letters += char.ToUpperInvariant(word[0]);
            return letters.Length > 0 ? letters : "GBA";
        }

        /// <summary>
        /// The games grid: one card per game, then the add card and the find card, scrolled and
        /// clipped like the results grid.
        /// </summary>
        static void DrawGamesPage(SpriteBatch sb, Rectangle area) {
            if (PageHeader(sb, area, "Games", "Your Game Boy Advance and DS games. Each one keeps its own saves. Pokémon GBA games can use your Terraria character."))
            { _page = Page.Console; return; }

            var games = GbaConfig.Games;
            var box = new Rectangle(area.X + 12, area.Y + 58, area.Width - 24, area.Height - 70);
            int perRow = Math.Max(1, (box.Width + 12) / (190 + 12));
            int count = games.Count + 2;     // the games, then "Add games" and "Find games"
            // 7 games make 9 cards; with 4 per row that is 3 rows, 3 * 208 - 12 = 612 pixels.
            float contentHeight = (count + perRow - 1) / perRow * (196 + 12) - 12;

            if (MusicPlayerWindow.WheelDelta != 0 && MusicPlayerWindow.MouseIn(box)) {
                _gamesScroll -= (MusicPlayerWindow.WheelDelta / 2f);
                MusicPlayerWindow.WheelDelta = 0;
            }
            _gamesScroll = MathHelper.Clamp(_gamesScroll, 0, Math.Max(0, contentHeight - box.Height));

            int left = box.X + (box.Width - (perRow * (190 + 12) - 12)) / 2;

            var dev = Main.instance.GraphicsDevice;
            var oldScissor = dev.ScissorRectangle;
            var clip = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };
            sb.End();
            dev.ScissorRectangle = Rectangle.Intersect(MusicPlayerWindow.ToScreen(box), dev.Viewport.Bounds);
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, clip, null, Main.UIScaleMatrix);
            string removed = null;
            GameArt.Raster = clip;
            try {
                for (int i = 0; i < count; i++) {
                    var card = new Rectangle(left + i % perRow * (190 + 12), box.Y + i / perRow * (196 + 12) - (int)_gamesScroll, 190, 196);
                    // Cards wholly outside the box are skipped.
                    if (card.Bottom < box.Y || card.Y > box.Bottom) continue;
                    if (i == games.Count) DrawAddCard(sb, card, box);
                    else if (i == games.Count + 1) DrawFindCard(sb, card, box);
                    else if (DrawGameCard(sb, card, box, Entry(games[i]))) removed = games[i];
                }
            } finally {
                GameArt.Raster = RasterizerState.CullCounterClockwise;
                sb.End();
                dev.ScissorRectangle = oldScissor;
                Resume(sb);
            }

            if (contentHeight > box.Height) {
                var track = new Rectangle(box.Right - 4, box.Y, 4, box.Height);
                MusicDrawing.Fill(sb, track, Color.Black * 0.4f);
                int thumb = Math.Max(24, (int)(box.Height * box.Height / contentHeight));
                int thumbY = track.Y + (int)((box.Height - thumb) * (_gamesScroll / Math.Max(1, contentHeight - box.Height)));
                MusicDrawing.Fill(sb, new Rectangle(track.X, thumbY, 4, thumb), MusicPlayerWindow.MutedColor);
            }

            // Taken out after the loop, so the list does not change while it is drawn.
            if (removed != null) {
                PokemonGame.RemoveGame(removed);
                _entries.Remove(removed);
            }
        }

        // One game of the list; true when it is to be taken out.
        static bool DrawGameCard(SpriteBatch sb, Rectangle card, Rectangle box, GameEntry e) {
            // The card of the current game is highlighted and says whether it is playing.
            bool current = string.Equals(e.Path, PokemonGame.RomPath, StringComparison.OrdinalIgnoreCase);
            bool hover = MusicPlayerWindow.MouseIn(card) && MusicPlayerWindow.MouseIn(box);
            ListPanel(sb, card, current, hover);

            // The cartridge rises 3 pixels under the mouse.
            float lift = hover ? 3f : 0f;
            var cart = new Rectangle(card.X + 25, card.Y + 12 - (int)lift, card.Width - 50, 104);
            if (e.Ds) {
                DsCartridge(sb, new Rectangle(card.Center.X - 49, card.Y + 10 - (int)lift, 98, 104), DsIcon(e.Path), e.Title);
            } else {
                // A GBA cartridge shows the resume picture of the file's head as its label.
                Texture2D label = e.Head != null && !e.Missing ? GbaSaves.Picture(PokemonGame.ResumePicture(e.Head)) : null;
                Cartridge(sb, cart, e.Missing ? new Color(70, 70, 80) : CartColor(e.Code), label, e.Title);
            }
            MusicDrawing.RawText(sb, e.Title, card.X + 10, card.Y + 124, Color.White, 0.66f, card.Width - 20);

            int tagY = card.Y + 146;
            int tagX = card.X + 10;
            if (e.Missing) {
                MusicDrawing.RawText(sb, L10n.T("File not found"), tagX, tagY, new Color(255, 150, 150), 0.56f, card.Width - 20);
            } else {
                // Chips go left to right: the state of the current game, then "Your trainer" for
                // trainer games or "DS".
                if (current)
                    tagX = GameOverlay.Chip(sb, L10n.T(PokemonGame.Playing ? "Playing" : "In the console"), tagX, tagY, new Color(60, 140, 80), Color.White, card.Right - 10);
                if (e.Trainer)
                    GameOverlay.Chip(sb, L10n.T("Your trainer"), tagX, tagY, new Color(150, 60, 70), Color.White, card.Right - 10);
                else if (e.Ds)
                    GameOverlay.Chip(sb, "DS", tagX, tagY, new Color(70, 92, 150), Color.White, card.Right - 10);
            }

            int buttonY = card.Bottom - 30;
            bool remove = false;
            // Play selects the game and starts it unless it was already the one running; "Back to
            // it" only returns to the console.
            if (!e.Missing && MusicDrawing.TextButton(sb, "pkmn:game:play:" + e.Path, new Rectangle(card.X + 10, buttonY, card.Width - 50, 24),
                current && PokemonGame.Playing ? "Back to it" : "Play", new Color(60, 140, 80))) {
                bool wasCurrent = current;
                if (PokemonGame.SelectGame(e.Path)) {
                    _page = Page.Console;
                    _focused = true;
                    if (!wasCurrent || !PokemonGame.Playing) PokemonGame.Start(PokemonGame.HasResume && PokemonGame.Resume);
                }
            }

            var del = new Rectangle(card.Right - 34, buttonY, 24, 24);
            string key = "game:" + e.Path;
            // The first click on x arms the question for 3 seconds; a second click on the same
            // game in that time takes it out. A click after the time arms it again.
            bool asking = _confirmGame == key && GameArt.Now < _confirmUntil;
            if (MusicDrawing.TextButton(sb, "pkmn:game:del:" + e.Path, del, asking ? "?" : "x",
                asking ? new Color(160, 50, 50) : MusicPlayerWindow.PanelColor,
                asking ? "Click again to take it out (its saves stay)" : "Take it out of the list")) {
                if (asking) {
                    _confirmGame = null;
                    remove = true;
                } else {
                    _confirmGame = key;
                    _confirmUntil = GameArt.Now + 3;
                }
            } else if (hover && !e.Missing && MusicPlayerWindow.Clicked && !MusicPlayerWindow.MouseIn(new Rectangle(card.X, buttonY, card.Width, 24))) {
                MusicPlayerWindow.Clicked = false;
                PokemonGame.SelectGame(e.Path);
            }
            return remove;
        }

        /// <summary>
        /// Draws the dashed add-games card; a click opens the file picker unless it is already
        /// open.
        /// </summary>
        static void DrawAddCard(SpriteBatch sb, Rectangle card, Rectangle box) {
            bool hover = MusicPlayerWindow.MouseIn(card) && MusicPlayerWindow.MouseIn(box);
            MusicDrawing.Box(sb, card, hover ? new Color(52, 64, 120) : new Color(34, 42, 82));

            var border = MusicPlayerWindow.MutedColor * (hover ? 0.9f : 0.5f);
            for (int x = card.X + 6; x < card.Right - 6; x += 10) {
                MusicDrawing.Fill(sb, new Rectangle(x, card.Y + 4, 5, 2), border);
                MusicDrawing.Fill(sb, new Rectangle(x, card.Bottom - 6, 5, 2), border);
            }
            for (int y = card.Y + 6; y < card.Bottom - 6; y += 10) {
                MusicDrawing.Fill(sb, new Rectangle(card.X + 4, y, 2, 5), border);
                MusicDrawing.Fill(sb, new Rectangle(card.Right - 6, y, 2, 5), border);
            }

            var plus = new Vector2(card.Center.X, card.Y + 70);
            MusicDrawing.Fill(sb, new Rectangle((int)plus.X - 18, (int)plus.Y - 4, 36, 8), border);
            MusicDrawing.Fill(sb, new Rectangle((int)plus.X - 4, (int)plus.Y - 18, 8, 36), border);
            Tetris.Centered(sb, L10n.T(_pickerOpen ? "Choosing..." : "Add games"), card, card.Y + 110, Color.White, 0.72f);
            Tetris.Centered(sb, L10n.T(".gba, .nds or .zip, several at once"), card, card.Y + 132, MusicPlayerWindow.MutedColor, 0.56f);
            Tetris.Centered(sb, L10n.T("You bring the games: none come with IxbeLia."), card, card.Y + 150, MusicPlayerWindow.MutedColor * 0.8f, 0.5f);
            if (hover && MusicPlayerWindow.Clicked && !_pickerOpen) {
                MusicPlayerWindow.Clicked = false;
                PickGames();
            }
        }

        /// <summary>
        /// Returns true on a second click within 3 seconds of the first on the same slot and
        /// action, and clears the question. Otherwise it arms a new one: saving over slot 3 at time
        /// 10 is asked until 13, a click at 11.5 saves, one at 14 asks again.
        /// </summary>
        static bool Confirmed(int slot, string what) {
            if (Asking(slot, what)) {
                _confirm = default;
                return true;
            }
            _confirm = (slot, what, GameArt.Now + 3);
            return false;
        }

        /// <summary>
        /// True while a question is armed for this slot and action; used for the labels and colors.
        /// </summary>
        static bool Asking(int slot, string what) =>
            _confirm.Slot == slot && _confirm.What == what && GameArt.Now < _confirm.Until;

        /// <summary>
        /// Eight slots in two columns of four, each at most 130 high.
        /// </summary>
        static void DrawSavesPage(SpriteBatch sb, Rectangle area) {
            if (PageHeader(sb, area, "Saved games", "Each slot keeps the exact moment and the game's own save. Load one to go back to it."))
            { _page = Page.Console; return; }

            bool playing = PokemonGame.Playing;
            int top = area.Y + 58;
            int cols = 2;
            int rows = (8 + cols - 1) / cols;
            int gap = 8;
            int w = (area.Width - 24 - gap * (cols - 1)) / cols;
            int h = Math.Min(130, (area.Bottom - 12 - top - gap * (rows - 1)) / rows);
            for (int slot = 1; slot <= 8; slot++) {
                int col = (slot - 1) % cols;
                int row = (slot - 1) / cols;
                DrawSlot(sb, new Rectangle(area.X + 12 + col * (w + gap), top + row * (h + gap), w, h), slot, playing);
            }
        }

        static void DrawSlot(SpriteBatch sb, Rectangle card, int slot, bool playing) {
            // A used slot shows its picture, trainer and time, with load, save-over and delete
            // buttons; an empty one only offers to save.
            SaveSlot info = GbaSaves.Info(slot);
            bool hover = MusicPlayerWindow.MouseIn(card);
            MusicDrawing.Box(sb, card, info.Used ? hover ? new Color(62, 78, 146) : new Color(50, 64, 124) : new Color(38, 46, 88));

            // The picture keeps the console's own shape: 3:2 for GBA, 4:3 for DS.
            int ratioW = PokemonGame.IsDs ? 4 : 3;
            int ratioH = PokemonGame.IsDs ? 3 : 2;
            int picH = card.Height - 12;
            int picW = Math.Min(picH * ratioW / ratioH, card.Width / 2 - 10);
            picH = picW * ratioH / ratioW;
            var pic = new Rectangle(card.X + 6, card.Y + (card.Height - picH) / 2, picW, picH);
            MusicDrawing.Fill(sb, new Rectangle(pic.X - 2, pic.Y - 2, pic.Width + 4, pic.Height + 4), Color.Black);
            Texture2D thumb = info.Used ? GbaSaves.Thumb(slot) : null;
            if (thumb != null) {
                GameArt.Sharp(sb);
                sb.Draw(thumb, pic, Color.White);
                GameArt.Smooth(sb);
            } else {
                MusicDrawing.Fill(sb, pic, new Color(20, 24, 46));
                if (info.Used && !PokemonGame.IsDs) PixelArt.PokeBall(sb, new Rectangle(pic.Center.X - 14, pic.Center.Y - 14, 28, 28));
                else Tetris.Centered(sb, L10n.T("Empty"), pic, pic.Center.Y - 8, MusicPlayerWindow.MutedColor * 0.7f, 0.6f);
            }

            int textX = pic.Right + 10;
            int textW = card.Right - textX - 8;
            MusicDrawing.RawText(sb, L10n.F("Slot {0}", slot), textX, card.Y + 6, MusicPlayerWindow.AccentColor, 0.72f, textW);
            if (info.Used) {
                MusicDrawing.RawText(sb, info.Trainer, textX, card.Y + 26, Color.White, 0.62f, textW);
                MusicDrawing.RawText(sb, info.When.ToString("dd/MM/yyyy  HH:mm"), textX, card.Y + 42, MusicPlayerWindow.MutedColor, 0.56f, textW);
            } else {
                MusicDrawing.RawText(sb, L10n.T("Nothing saved here"), textX, card.Y + 26, MusicPlayerWindow.MutedColor, 0.58f, textW);
            }

            int buttonY = card.Bottom - 32;
            int buttonW = Math.Max(56, (textW - 34) / 2);
            // Busy holds the slot being worked on, or a negative value when none; while busy,
            // every slot's load, save and delete are disabled.
            bool busy = GbaSaves.Busy >= 0;
            if (info.Used && MusicDrawing.TextButton(sb, "pkmn:slot:load" + slot, new Rectangle(textX, buttonY, buttonW, 26), "Load", new Color(60, 140, 80),
                playing ? "Go back to this moment (what you haven't saved is lost)" : "Turn the console on at this moment", !busy)) {
                GbaSaves.Load(slot);
                _page = Page.Console;
                _focused = true;
            }

            string saveLabel = Asking(slot, "save") ? "Overwrite?" : info.Used ? "Save here" : "Save";
            var saveRect = info.Used ? new Rectangle(textX + buttonW + 4, buttonY, buttonW, 26) : new Rectangle(textX, buttonY, buttonW, 26);
            if (MusicDrawing.TextButton(sb, "pkmn:slot:save" + slot, saveRect, saveLabel,
                Asking(slot, "save") ? new Color(160, 110, 40) : MusicPlayerWindow.PanelColor,
                playing ? info.Used ? "Click twice to save over this slot" : "Save this moment here" : "Turn the console on to save",
                playing && !busy)) {
                // An empty slot saves at once; a used one asks for a second click first.
                if (!info.Used || Confirmed(slot, "save")) GbaSaves.Save(slot);
            }

            if (info.Used) {
                var del = new Rectangle(card.Right - 30, buttonY, 24, 26);
                // Delete asks the same way, and only when the button was clicked.
                if (MusicDrawing.TextButton(sb, "pkmn:slot:del" + slot, del, Asking(slot, "delete") ? "?" : "x",
                    Asking(slot, "delete") ? new Color(160, 50, 50) : MusicPlayerWindow.PanelColor,
                    Asking(slot, "delete") ? "Click again to delete it" : "Delete this save", !busy) && Confirmed(slot, "delete"))
                    GbaSaves.Delete(slot);
            }

            // The slot being written is covered and labelled.
            if (GbaSaves.Busy == slot) {
                MusicDrawing.Box(sb, card, Color.Black * 0.45f);
                Tetris.Centered(sb, L10n.T("Saving..."), card, card.Center.Y - 8, Color.White, 0.7f);
            }
        }

        // While a key is being rebound, the next new key press becomes it (Esc cancels).
        static void CaptureKey() {
            // Runs once per Update. While listening on the Controls page with Terraria focused,
            // the first key that was up last frame is bound to the waiting slot, Esc cancels, and
            // listening ends. Leaving the page also cancels. The state is stored every call, so a
            // key already held when listening starts is not taken.
            var keys = Main.keyState;
            if (_listenButton.HasValue && _page == Page.Controls && Main.hasFocus) {
                foreach (var key in keys.GetPressedKeys()) {
                    if (_prevKeys.IsKeyDown(key)) continue;
                    if (key != Keys.Escape) GbaConfig.Bind(_listenButton.Value, _listenSlot, key);
                    _listenButton = null;
                    break;
                }
            } else if (_page != Page.Controls) {
                _listenButton = null;
            }
            _prevKeys = keys;
        }

        /// <summary>
        /// Two columns of seven buttons, each with two keys; the listening slot shows "..." until
        /// CaptureKey binds it.
        /// </summary>
        static void DrawControlsPage(SpriteBatch sb, Rectangle area) {
            if (PageHeader(sb, area, "Controls", "Click a key, then press the new one. Right click empties it, Esc cancels.")) {
                _page = Page.Console;
                _listenButton = null;
                return;
            }
            // While listening, keys count as text entry so the press does not also act on
            // Terraria.
            if (_listenButton.HasValue) {
                PlayerInput.WritingText = true;
                Main.chatRelease = false;
            }

            var columns = new[] {
                new[] { GbaButton.Up, GbaButton.Down, GbaButton.Left, GbaButton.Right, GbaButton.Start, GbaButton.Select, GbaButton.Swap },
                new[] { GbaButton.A, GbaButton.B, GbaButton.X, GbaButton.Y, GbaButton.L, GbaButton.R, GbaButton.Fast } };
            int colW = (area.Width - 36) / 2;
            for (int col = 0; col < 2; col++) {
                int x = area.X + 12 + col * (colW + 12);
                int y = area.Y + 62;
                foreach (var button in columns[col]) {
                    var row = new Rectangle(x, y, colW, 32);
                    MusicDrawing.Box(sb, row, new Color(46, 58, 110));
                    ButtonGlyph(sb, button, new Rectangle(row.X + 6, row.Y + 3, 26, 26));
                    MusicDrawing.RawText(sb, L10n.T(GbaConfig.Names[(int)button]), row.X + 40, row.Y + 7, Color.White, 0.66f, 110);
                    // Each key button is half of what the row has after 160 pixels for the glyph
                    // and name, at least 60; slot 0 is left of slot 1.
                    int keyW = Math.Max(60, (row.Width - 160) / 2);
                    for (int slot = 0; slot < 2; slot++) {
                        var r = new Rectangle(row.Right - (2 - slot) * (keyW + 6), row.Y + 3, keyW, 26);
                        bool listening = _listenButton == button && _listenSlot == slot;
                        string label = listening ? "..." : GbaConfig.KeyName(GbaConfig.Bindings[(int)button, slot]);
                        var color = listening ? new Color(150, 120, 40) : MusicPlayerWindow.PanelColor;
                        if (MusicDrawing.TextButton(sb, "pkmn:key:" + button + slot, r, label, color,
                            listening ? "Press a key (Esc cancels)" : "Click, then press a key")) {
                            _listenButton = button;
                            _listenSlot = slot;
                        }
                        // A right click clears that slot.
                        if (MusicPlayerWindow.RightClicked && MusicPlayerWindow.MouseIn(r))
                            GbaConfig.Bind(button, slot, Keys.None);
                    }
                    y += 36;
                }
            }

            int bottom = area.Bottom - 46;
            MusicDrawing.RawText(sb, L10n.T("Gamepad: D-pad or stick, A, B, X, Y, LB / RB, Start, Back = Select, RT = fast forward, LT = swap the DS screens."),
                area.X + 14, bottom - 26, MusicPlayerWindow.MutedColor, 0.58f, area.Width - 28);
            // Puts the default keys back, saves them and stops listening.
            if (MusicDrawing.TextButton(sb, "pkmn:keys:reset", new Rectangle(area.X + 12, bottom, 220, 32), "PokeMMO keys", MusicPlayerWindow.PanelColor,
                "WASD / arrows, Z = A, X = B, C / V = X / Y, Enter = Start, Backspace = Select, Q / E = L / R, Space = fast, Tab = swap screens")) {
                GbaConfig.ResetKeys();
                GbaConfig.Save();
                _listenButton = null;
            }
            if (MusicDrawing.TextButton(sb, "pkmn:keys:done", new Rectangle(area.Right - 152, bottom, 140, 32), "Done", new Color(60, 140, 80))) {
                _page = Page.Console;
                _listenButton = null;
            }
        }

        // A small picture of each button for the controls page.
        static void ButtonGlyph(SpriteBatch sb, GbaButton b, Rectangle r) {
            // A glyph per button: red discs for A and B, grey for X and Y, two stacked screens for
            // Swap, a bar for L/R and for Start/Select, ">>" for Fast, and for the directions a
            // cross with their arm lit.
            var c = new Vector2(r.Center.X, r.Center.Y);
            switch (b) {
                case GbaButton.A:
                case GbaButton.B:
                    GameArt.Disc(sb, c, r.Width, r.Height, new Color(150, 36, 52));
                    Centered(sb, b.ToString(), c, 0.56f);
                    return;
                case GbaButton.X:
                case GbaButton.Y:
                    GameArt.Disc(sb, c, r.Width, r.Height, new Color(70, 76, 96));
                    Centered(sb, b.ToString(), c, 0.56f);
                    return;
                case GbaButton.Swap:
                    MusicDrawing.Box(sb, new Rectangle(r.X + 6, r.Y + 1, r.Width - 12, r.Height / 2 - 2), new Color(30, 28, 44));
                    MusicDrawing.Box(sb, new Rectangle(r.X + 6, r.Center.Y + 1, r.Width - 12, r.Height / 2 - 2), MusicPlayerWindow.AccentColor * 0.8f);
                    return;
                case GbaButton.L:
                case GbaButton.R:
                    MusicDrawing.Box(sb, new Rectangle(r.X, r.Y + 6, r.Width, r.Height - 12), ShellDark);
                    Centered(sb, b.ToString(), c, 0.5f);
                    return;
                case GbaButton.Start:
                case GbaButton.Select:
                    MusicDrawing.Box(sb, new Rectangle(r.X, r.Center.Y - 4, r.Width, 8), new Color(30, 28, 44));
                    return;
                case GbaButton.Fast:
                    Centered(sb, ">>", c, 0.62f);
                    return;
                default: {
                    // A d-pad with the pressed arm lit.
                    MusicDrawing.Fill(sb, new Rectangle(r.Center.X - 4, r.Y + 2, 8, r.Height - 4), new Color(30, 28, 44));
                    MusicDrawing.Fill(sb, new Rectangle(r.X + 2, r.Center.Y - 4, r.Width - 4, 8), new Color(30, 28, 44));
                    Rectangle lit;
                    switch (b) {
                        case GbaButton.Up: lit = new Rectangle(r.Center.X - 4, r.Y + 2, 8, 8); break;
                        case GbaButton.Down: lit = new Rectangle(r.Center.X - 4, r.Bottom - 10, 8, 8); break;
                        case GbaButton.Left: lit = new Rectangle(r.X + 2, r.Center.Y - 4, 8, 8); break;
                        default: lit = new Rectangle(r.Right - 10, r.Center.Y - 4, 8, 8); break;
                    }
                    MusicDrawing.Fill(sb, lit, MusicPlayerWindow.AccentColor);
                    return;
                }
            }
        }

        /// <summary>
        /// Centers text on a point; the upward shift grows with the scale, 9 pixels at 0.6.
        /// </summary>
        static void Centered(SpriteBatch sb, string text, Vector2 c, float scale) {
            float w = MusicDrawing.Measure(text, scale);
            MusicDrawing.RawText(sb, text, c.X - w / 2, c.Y - 9f * scale / 0.6f, Color.White, scale);
        }

        /// <summary>
        /// The panel of a list row or card: the chosen one is brighter with the highlight border, a
        /// hovered one gets a faint border.
        /// </summary>
        internal static void ListPanel(SpriteBatch sb, Rectangle r, bool chosen, bool hover) {
            var fill = chosen ? new Color(73, 94, 171) : hover ? new Color(68, 88, 160) : new Color(63, 82, 151) * 0.7f;
            var border = chosen ? Main.OurFavoriteColor : hover ? Main.OurFavoriteColor * 0.45f : Color.Black;
            GameOverlay.MenuPanel(sb, r, fill, border);
        }

        /// <summary>
        /// A button that shows whether it is the selected option with another color and border; it
        /// is always enabled and returns whether it was clicked.
        /// </summary>
        internal static bool Choice(SpriteBatch sb, string id, Rectangle r, string label, bool on, string tip) {
            bool clicked = MusicDrawing.TextButton(sb, id, r, label, on ? MusicPlayerWindow.SelectedColor : MusicPlayerWindow.PanelColor, tip, true);
            if (on)
                Utils.DrawSplicedPanel(sb, MusicDrawing.Tex("Images/UI/PanelBorder"), r.X, r.Y, r.Width, r.Height, 10, 10, 10, 10, Main.OurFavoriteColor);
            return clicked;
        }

        // Lines that fit a width in pixels at the given text scale.
        internal static string[] Wrap(string text, float width, float scale) {
            // Greedy by measured width: a word moves to a new line when the line with it would be
            // wider than width; a single word wider than width stands alone. Splits on single
            // spaces only, and an empty text gives no lines.
            var lines = new List<string>();
            string line = "";
            foreach (var word in text.Split(' ')) {
                string next = line.Length == 0 ? word : line + " " + word;
                if (MusicDrawing.Measure(next, scale) > width && line.Length > 0) {
                    lines.Add(line);
                    line = word;
                } else {
                    line = next;
                }
            }
            if (line.Length > 0) lines.Add(line);
            return lines.ToArray();
        }

        /// <summary>
        /// Opens one file dialog for several files at a time; the flag blocks a second dialog until
        /// the callback runs, and a null file list adds nothing.
        /// </summary>
        static void PickGames() {
            if (_pickerOpen) return;
            _pickerOpen = true;
            Desktop.OpenFiles("Add Game Boy Advance and DS games",
                new[] {
                    new FileFilter("GBA and DS games (*.gba, *.nds, *.zip)", new[] { ".gba", ".nds", ".srl", ".zip" }),
                    new FileFilter("All files", new[] { "*" }) },
                true, null, files => {
                    _pickerOpen = false;
                    if (files != null) AddPicked(files);
                });
        }

        /// <summary>
        /// Adds the files and returns what AddGames returned, null when nothing was added. The
        /// returned game is selected unless a game is running.
        /// </summary>
        static string AddPicked(string[] files) {
            string added = PokemonGame.AddGames(files);
            if (added != null) {
                if (!PokemonGame.Playing || !PokemonGame.HasRom) PokemonGame.SelectGame(added);
                PokemonGame.ShowToast(L10n.T("Games added"));
            }
            return added;
        }

        // Files dropped on the game window: the games page opens once a world is loaded.
        public static bool AddDroppedGames(string[] files) {
            // Dropped files that add nothing return false. Otherwise the Games page opens now, or
            // once a world is loaded if Terraria is in its menus.
            if (AddPicked(files) == null) return false;
            if (Main.gameMenu) _openWhenInWorld = true;
            else OpenGames();
            return true;
        }

        /// <summary>
        /// The pages of the window; Console is the only one that shows the screens and lets keys
        /// reach the game.
        /// </summary>
        enum Page {
            Console,
            Trainer,
            Controls,
            Saves,
            Games,
            Find,
        }
    }
}
