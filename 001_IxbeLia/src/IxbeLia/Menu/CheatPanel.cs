/*
 * Builds the classic tabbed panel as a UI state: tab buttons down the left, and a scrolling list
 * showing the selected tab's rows. Each Page entry supplies its entries and the functions that
 * create each row and its tooltip. Select rebuilds the list for a tab. The final tab, one past the
 * pages, lists players instead, and every update rebuilds it when the set of active players
 * changes. The static flags are refreshed in Update each frame so other code can tell whether the
 * mouse is over the panel or dragging. The panel gives up updating and drawing while
 * ClientHub.TakesPanel is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Hub;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent.UI.Elements;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Menu
{
    /// <summary>
    /// The classic panel, opened with the ~ key (or the tree button): one tab per page, and the
    /// page's rows built from its entries. The Players tab lists the players of the world.
    /// </summary>
    public class CheatPanel : UIState
    {
        /// <summary>One page of rows: its entries in order, and how each entry's row and tooltip are made.</summary>
        public sealed class Page
        {
            /// <summary>
            /// Shown on the tab button.
            /// </summary>
            public string Title;
            /// <summary>
            /// Colours the tab button and is handed to Create for each of the page's rows.
            /// </summary>
            public Color Color;
            /// <summary>
            /// Rows are added in this order, since the list's sorting is turned off.
            /// </summary>
            public IList<string> Entries;
            /// <summary>
            /// Makes the row for one entry. Rows left without a width or height get defaults from
            /// Sized.
            /// </summary>
            public Func<string, Color, UIElement> Create;
            /// <summary>
            /// Returns null when the page has no tooltip for the name, and Tooltip then moves on to
            /// the next page.
            /// </summary>
            public Func<string, string> Tooltip;
        }

        /// <summary>
        /// Height of every tab button, of Close, and of rows that set none themselves.
        /// InventoryViewer also uses it for its Back button.
        /// </summary>
        public const float RowHeight = 34f;

        /// <summary>The pages in tab order; the Players tab comes after them.</summary>
        public static readonly List<Page> Pages = new List<Page>
        {
            new Page { Title = "Render", Color = new Color(150, 90, 200), Entries = RenderMenu.Entries, Create = RenderMenu.Create, Tooltip = RenderMenu.Tooltip },
            new Page { Title = "Cosmetic", Color = new Color(190, 80, 150), Entries = CosmeticMenu.Entries, Create = CosmeticMenu.Create, Tooltip = CosmeticMenu.Tooltip },
            new Page { Title = "Informational", Color = new Color(70, 110, 200), Entries = InfoMenu.Entries, Create = InfoMenu.Create, Tooltip = InfoMenu.Tooltip },
            new Page { Title = "Audio Tweaks", Color = new Color(60, 140, 120), Entries = AudioMenu.Entries, Create = AudioMenu.Create, Tooltip = AudioMenu.Tooltip },
            new Page { Title = "Music", Color = new Color(200, 80, 120), Entries = MusicMenu.Entries, Create = MusicMenu.Create, Tooltip = MusicMenu.Tooltip },
            new Page { Title = "AI", Color = new Color(50, 150, 130), Entries = AiMenu.Entries, Create = AiMenu.Create, Tooltip = AiMenu.Tooltip },
        };

        /// <summary>
        /// The label of the tab at index Pages.Count, which shows players rather than a page.
        /// </summary>
        private const string PlayersTab = "Players";

        /// <summary>
        /// One shared instance, set as the state by UpdateTerminal and by InventoryViewer's Back
        /// button.
        /// </summary>
        public static readonly CheatPanel UiStateNewCheatPanel = new CheatPanel();

        /// <summary>The mouse is over the panel: the game leaves the click alone.</summary>
        public static bool MousedOver;

        /// <summary>A row's slider is being dragged (set by <see cref="MenuSlider"/> while it holds the mouse).</summary>
        public static bool DraggingSlider;

        /// <summary>
        /// True while the left button is held with the mouse over the scrollbar. Update recomputes
        /// it every frame.
        /// </summary>
        public static bool DraggingScrollbar;

        /// <summary>
        /// Static, so the chosen tab survives reopening the panel and OnInitialize goes back to it.
        /// </summary>
        private static int _tab;
        private UIPanel _panel;
        private UIList _list;
        private UIScrollbar _scrollbar;
        private readonly List<MenuSimpleItem> _tabs = new List<MenuSimpleItem>();
        /// <summary>
        /// The player key the Players list was last built from. Clearing it forces FillPlayers to
        /// rebuild.
        /// </summary>
        private string _players = "";

        /// <summary>The tooltip of an entry: the first page that has one for that name.</summary>
        public static string Tooltip(string cheat)
        {
            // Pages are searched in tab order, so when two pages have a tooltip for the same name,
            // the earlier page's wins.
            foreach (Page page in Pages)
            {
                string tooltip = page.Tooltip(cheat);
                if (tooltip != null)
                    return tooltip;
            }
            return null;
        }

        public override void OnInitialize()
        {
            _panel = new UIPanel();
            _panel.Width.Set(680f, 0f);
            // 85% of the parent's height minus 160 pixels, starting 100 pixels down.
            _panel.Height.Set(-160f, 0.85f);
            _panel.Top.Set(100f, 0f);
            _panel.HAlign = 0.5f;
            _panel.BackgroundColor = new Color(33, 43, 79) * 0.85f;
            Append(_panel);

            UIText title = new UIText("IxbeLia", 0.6f, true);
            _panel.Append(title);

            // Index i of titles matches tab i. The extra last title is the Players tab.
            string[] titles = Pages.Select(p => p.Title).Concat(new[] { PlayersTab }).ToArray();
            for (int i = 0; i < titles.Length; i++)
            {
                // A copy of i for each lambda, so each button selects its own tab rather than the
                // loop's final value.
                int tab = i;
                MenuSimpleItem button = new MenuSimpleItem(() => titles[tab], tab < Pages.Count ? Pages[tab].Color : new Color(73, 94, 171));
                button.Width.Set(150f, 0f);
                button.Height.Set(RowHeight, 0f);
                button.Top.Set(40f + i * (RowHeight + 4f), 0f);
                button.OnMouseOver += (a, b) => SoundEngine.PlaySound(SoundID.MenuTick);
                button.OnLeftClick += (a, b) => Select(tab);
                _tabs.Add(button);
                _panel.Append(button);
            }

            MenuSimpleItem close = new MenuSimpleItem(() => "Close", new Color(150, 58, 58));
            close.Width.Set(150f, 0f);
            close.Height.Set(RowHeight, 0f);
            close.VAlign = 1f;
            close.OnLeftClick += (a, b) => Close();
            _panel.Append(close);

            _list = new UIList();
            _list.Width.Set(-186f, 1f);
            _list.Height.Set(-40f, 1f);
            _list.Left.Set(160f, 0f);
            _list.Top.Set(40f, 0f);
            _list.ListPadding = 4f;
            // A no-op sort keeps rows in the order they were added instead of the list's default
            // ordering.
            _list.ManualSortMethod = _ => { };
            _panel.Append(_list);

            _scrollbar = new UIScrollbar();
            _scrollbar.Height.Set(-40f, 1f);
            _scrollbar.Top.Set(40f, 0f);
            _scrollbar.HAlign = 1f;
            _panel.Append(_scrollbar);
            _list.SetScrollbar(_scrollbar);
            Select(_tab);
        }

        /// <summary>Shows the rows of tab <paramref name="tab"/> (the pages, then Players).</summary>
        public void Select(int tab)
        {
            // The upper bound is Pages.Count, not Pages.Count - 1, so the Players tab can be
            // chosen.
            _tab = Utils.Clamp(tab, 0, Pages.Count);
            for (int i = 0; i < _tabs.Count; i++)
                _tabs[i].IsSelectedTab = i == _tab;
            _list.Clear();
            // Resetting the key makes FillPlayers build the list even when the players are
            // unchanged.
            _players = "";
            if (_tab < Pages.Count)
            {
                Page page = Pages[_tab];
                foreach (string entry in page.Entries)
                    _list.Add(Sized(page.Create(entry, page.Color)));
            }
            else
                FillPlayers();
            // Each tab opens scrolled to the top.
            _scrollbar.ViewPosition = 0f;
            Recalculate();
        }

        /// <summary>The tab shown now.</summary>
        public static int SelectedTab => _tab;

        /// <summary>One row for each player in the world (the server's own row on a server).</summary>
        private void FillPlayers()
        {
            string now = PlayerKey();
            // Rebuilds only when the set of shown slots changed, since Update calls this every
            // frame on the Players tab.
            if (now == _players)
                return;
            _players = now;
            _list.Clear();
            // Checks all 256 player slots. Slot 255 follows its own rule in Shown.
            for (int i = 0; i < 256; i++)
                if (Shown(i))
                    _list.Add(new CharacterListItem(i));
            Recalculate();
        }

        /// <summary>
        /// Slot 255 is listed only when Main.netMode is 1. Every other slot is listed when that
        /// player is active.
        /// </summary>
        private static bool Shown(int index) => index == 255 ? Main.netMode == 1 : Main.player[index].active;

        /// <summary>
        /// The shown slot numbers joined by commas, for example "0,3,255". Any join, leave or
        /// netMode change alters it.
        /// </summary>
        private static string PlayerKey() => string.Join(",", Enumerable.Range(0, 256).Where(Shown));

        private static UIElement Sized(UIElement row)
        {
            // A row with no width fills the list. A row with no height gets RowHeight. Sizes a row
            // already set are kept.
            if (row.Width.Pixels == 0f && row.Width.Precent == 0f)
                row.Width.Set(0f, 1f);
            if (row.Height.Pixels == 0f && row.Height.Precent == 0f)
                row.Height.Set(RowHeight, 0f);
            return row;
        }

        private static void Close()
        {
            // Clearing the terminal flag is what closes the panel. Close changes no UI state here.
            InputState.TildeTerminal = false;
            SoundEngine.PlaySound(SoundID.MenuClose);
        }

        public override void Update(GameTime gameTime)
        {
            // Cleared first each frame. A slider that is held sets it again while the base update
            // runs.
            DraggingSlider = false;
            if (ClientHub.TakesPanel)
            {
                // While the hub takes the panel, both flags are forced false so the game's input
                // is not held back.
                MousedOver = DraggingScrollbar = false;
                return;
            }
            if (_tab == Pages.Count)
                FillPlayers();
            base.Update(gameTime);
            MousedOver = _panel.IsMouseHovering;
            // Read after base.Update, so it reflects this frame's hover state.
            DraggingScrollbar = _scrollbar.IsMouseHovering && Main.mouseLeft;
            if (MousedOver)
                Main.LocalPlayer.mouseInterface = true;
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (!ClientHub.TakesPanel)
                base.Draw(spriteBatch);
        }

        /// <summary>Every update: the panel, opened (by ~, the tree button or .menu) with nothing to show, shows this one.</summary>
        public static void UpdateTerminal()
        {
            // Sets the state only when nothing else is showing, so an open InventoryViewer is left
            // in place.
            if (InputState.TildeTerminal && MenuState.CustomUI2.CurrentState == null)
                MenuState.CustomUI2.SetState(UiStateNewCheatPanel);
        }
    }
}
