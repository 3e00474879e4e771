/*
 * Draws and runs a casino screen: a lobby, a slot machine played against the local wallet, and
 * roulette and horse-race tables whose rounds are held in BetsNet. `Page` picks which of four draw
 * paths `Draw` takes. `OpenGame` and `BackToLobby` switch pages and enter or leave the network
 * table. Slot state lives in static fields: `Spin` charges the wallet and picks stops, `SlotsTick`
 * (through `Update`) stops the reels over time and then evaluates and pays, and the drawing code
 * only reads that state. The table screens read phase, outcome, race and stakes from BetsNet and
 * turn clicks into `Place`, `Remove`, `Undo` or `Go` calls. All custom sprites are rectangles cut
 * from one atlas that is loaded on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxbeLia.Languages;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Music;
using IxbeLia.Net.Pipe;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Casino {
    /// <summary>Slots and the betting tables: roulette, horse races.</summary>
    public static class BetsWindow {
        /// <summary>
        /// Item id drawn on the lobby felt; the same id is also one entry of `SymbolItems`, so it
        /// also appears on a reel.
        /// </summary>
        public const int BetsItem = 5574;
        // --- the games -----------------------------------------------
        public static CasinoGame Page = CasinoGame.Lobby;
        /// <summary>
        /// Cached atlas texture; null until the first successful load.
        /// </summary>
        static Texture2D _atlas;
        /// <summary>
        /// Set when loading the atlas threw, so `Atlas` stops retrying every frame and keeps
        /// returning null.
        /// </summary>
        static bool _failed;
        const float CabinetScale = 2f;
        const int CellH = 68;
        /// <summary>
        /// True from `Spin` until `SlotsTick` has seen all three reels stop. While true, bet
        /// changes, the lever, the spin button and leaving the page are blocked.
        /// </summary>
        static bool _spinning;
        /// <summary>
        /// Time of the current spin; each reel's stop time in `ReelTime` is measured from it.
        /// </summary>
        static double _spinAt;
        /// <summary>
        /// How many reels have stopped, from 0 to 3, left to right. `ReelAt` freezes every reel
        /// whose index is below it.
        /// </summary>
        static int _reelsDone;
        /// <summary>
        /// Chips paid by the last finished spin. `Spin` resets it to 0, so the banner and coins
        /// never show during a spin.
        /// </summary>
        static long _lastWin;
        /// <summary>
        /// Auto-spin switch. It is cleared by `BackToLobby`, by returning to the main menu, and
        /// when the wallet cannot cover a bet.
        /// </summary>
        static bool _auto;
        /// <summary>
        /// Earliest time the next automatic spin may start.
        /// </summary>
        static double _autoAt;
        const float WheelTurns = 6f;
        /// <summary>
        /// Time of the last ball-bounce tick, so the sound repeats at most every 0.22 s.
        /// </summary>
        static double _ballSound;
        const int BoardCols = 12;
        /// <summary>
        /// Course length in screen pixels. Race positions are fractions of it, so 1 is the finish
        /// line at world x 3000.
        /// </summary>
        const float TrackLength = 3000f;
        static Color Cream => CasinoArt.Cream;
        static Color Gold => CasinoArt.Gold;
        static Color Muted => new Color(214, 196, 170);
        static Color GreenButton => new Color(44, 120, 70);
        static Color RedButton => new Color(140, 40, 46);
        static Color GoldButton => new Color(150, 106, 34);
        static Color PlainButton => new Color(44, 50, 88);
        static Color Panel => new Color(30, 38, 76);
        static Color PanelEdge => new Color(10, 12, 24);
        /// <summary>
        /// Index into `BetsLimits.Chips`; a left click on the roulette board or an odds cell places
        /// that amount.
        /// </summary>
        static int _chip = 1;
        /// <summary>
        /// Every timestamp and timer in this class is read from this one clock.
        /// </summary>
        static double Now => GameArt.Now;

        /// <summary>
        /// Loads the embedded PNG on first access using the game's graphics device. Any exception
        /// is logged and sets `_failed`, so later calls return null instead of retrying.
        /// </summary>
        static Texture2D Atlas {
            get {
                if (_atlas == null && !_failed) {
                    try {
                        using (var s = typeof(BetsWindow).Assembly.GetManifestResourceStream("IxbeLia.Assets.CasinoBets.png"))
                            _atlas = Texture2D.FromStream(Main.instance.GraphicsDevice, s);
                    } catch (Exception ex) { _failed = true; ClientLog.LogException(ex); }
                }
                // Null when loading failed. Callers either check for null or go through `Px` and
                // `Strip`, which skip drawing.
                return _atlas;
            }
        }
        /// <summary>
        /// Draws an atlas rectangle at a rounded pixel position, so pixel art is not placed between
        /// pixels. It draws nothing without the atlas.
        /// </summary>
        static void Px(SpriteBatch sb, Rectangle src, Vector2 at, float scale, Color? color = null) {
            if (Atlas != null) sb.Draw(Atlas, new Vector2((float)Math.Round(at.X), (float)Math.Round(at.Y)),
                new Rectangle?(src), color ?? Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
        /// <summary>One sprite, repeated until it covers the width.</summary>
        static void Strip(SpriteBatch sb, Rectangle src, Rectangle area, float scroll, float scale = 1f) {
            if (Atlas == null) return;
            float width = src.Width * scale;
            // Wraps the scroll into the tile width so tiling starts at or left of the area's edge.
            // With width 32 and scroll 40, x = -8. With scroll -40, the inner modulo gives -8,
            // then +32 and a second modulo give 24, so x = -24. The added width keeps negative
            // scrolls working.
            float x = -(scroll % width + width) % width;
            while (x < area.Width) {
                // `from` and `to` clip the current tile to the area in screen pixels. The first
                // and last tiles are cut, and middle tiles draw whole.
                float from = Math.Max(0, -x), to = Math.Min(width, area.Width - x);
                if (to > from) {
                    // Converts the clipped screen span back to source pixels by dividing by
                    // `scale`. Ceiling keeps a partly covered last source column.
                    var part = new Rectangle(src.X + (int)(from / scale), src.Y, (int)Math.Ceiling((to - from) / scale), src.Height);
                    sb.Draw(Atlas, new Rectangle(area.X + (int)(x + from), area.Y, (int)(to - from), (int)(src.Height * scale)), new Rectangle?(part), Color.White);
                }
                // Steps one scaled tile width until the area's width is covered.
                x += width;
            }
        }
        /// <summary>
        /// Makes sure the game has loaded the item's texture. Animated items get the frame their
        /// animation returns; other items use the whole texture.
        /// </summary>
        static Texture2D ItemTexture(int item, out Rectangle frame) {
            Main.instance.LoadItem(item);
            var tex = Terraria.GameContent.TextureAssets.Item[item].Value;
            frame = Main.itemAnimations[item] != null ? Main.itemAnimations[item].GetFrame(tex, -1) : tex.Bounds;
            return tex;
        }

        // --- flow ----------------------------------------------------
        public static void OpenLobby() {
            // Leaving a game first exits its network table before the lobby opens.
            if (Page != CasinoGame.Lobby) BackToLobby();
            CasinoWindow.OpenBets();
        }
        /// <summary>Opens one game; the tables share one server table while online.</summary>
        public static void OpenGame(CasinoGame game) {
            // `BackToLobby` runs before `Page` changes, so it exits the previous game's table;
            // moving from roulette to horses leaves one table before entering the other. Slots
            // never enter a network table.
            CasinoWindow.OpenBets();
            if (Page != game) BackToLobby();
            Page = game;
            if (game != CasinoGame.Slots) BetsNet.Enter(game);
        }
        /// <summary>
        /// Slots can be left whenever the reels are still. A table blocks leaving only while its
        /// round is running and the player has chips down; being away from the table, any other
        /// phase, or a zero stake all allow it.
        /// </summary>
        public static bool CanLeave => Page == CasinoGame.Slots ? !_spinning : !BetsNet.AtTable || BetsNet.Phase != BetsPhase.Running || BetsNet.Staked <= 0;
        /// <summary>
        /// Stops auto-spin and exits any table before showing the lobby.
        /// </summary>
        public static void BackToLobby() {
            _auto = false;
            if (BetsNet.AtTable) BetsNet.Exit();
            Page = CasinoGame.Lobby;
        }
        /// <summary>
        /// Title and subtitle for the window header. The slots subtitle quotes `Slots.Pays[8]`, the
        /// three-of-a-kind pay for symbol 8, which the reels draw as the seven sprite.
        /// </summary>
        public static void Titles(out string title, out string sub) {
            switch (Page) {
                case CasinoGame.Slots: title = L10n.T("Slot machine"); sub = L10n.F("Five lines. Three sevens pay {0} times a line's bet.", Slots.Pays[8].ToString("N0")); break;
                case CasinoGame.Roulette: title = L10n.T("Roulette"); sub = TableLine(); break;
                case CasinoGame.Horses: title = L10n.T("Horse races"); sub = TableLine(); break;
                default: title = L10n.T("Bets"); sub = L10n.T("The house takes the bets"); break;
            }
        }
        /// <summary>
        /// `Members` does not include the local player here, so one is added. Two members read as
        /// "3 players at this table", and none gives the alone message.
        /// </summary>
        static string TableLine() {
            if (BetsNet.Waiting) return L10n.T("Finding the table...");
            int n = BetsNet.Members.Count + 1;
            if (n <= 1) return L10n.T("You're alone: the others can join");
            return L10n.F("{0} players at this table", n);
        }
        /// <summary>
        /// Only slots need a per-update tick; the table games advance inside BetsNet and are only
        /// drawn here.
        /// </summary>
        public static void Update() => SlotsTick();
        public static void Draw(SpriteBatch sb, Rectangle body) {
            switch (Page) {
                case CasinoGame.Slots: DrawSlots(sb, body); break;
                case CasinoGame.Roulette: DrawRoulette(sb, body); break;
                case CasinoGame.Horses: DrawHorses(sb, body); break;
                default: DrawLobby(sb, body); break;
            }
        }

        // --- the lobby -----------------------------------------------
        static void DrawLobby(SpriteBatch sb, Rectangle body) {
            CasinoArt.Room(sb, body, 0.46f);
            // Left: the showroom.
            var rail = new Rectangle(body.X + 10, body.Y + 8, 320, 252);
            var show = new Vector2(rail.Center.X, rail.Y + 158);
            // Sine bob between -1 and 1, about 0.5 cycles per second, that sways the showroom
            // figure's offset by up to 30 px.
            float bob = (float)Math.Sin(Now * 3.2);
            // Vector from a point 90 px above the show spot to the mouse. It is normalized only
            // when longer than 1 px, since normalizing a zero vector gives NaN.
            Vector2 aim = MusicPlayerWindow.MousePoint.ToVector2() - (show + new Vector2(0, -90));
            CasinoArt.MoonLord(sb, show, 0.2f, Vector2.Zero, new Vector2(30 + (bob * 30f), -250), 0, 0,
                aim.LengthSquared() > 1f ? Vector2.Normalize(aim) : Vector2.Zero);
            var felt = new Rectangle(rail.X - 4, rail.Y + 186, rail.Width + 8, 66);
            CasinoArt.Table(sb, felt, new Color(120, 40, 150), new Color(70, 22, 100));
            // Item sprites are drawn between `GameArt.Sharp` and `GameArt.Smooth`, the same pair
            // this file places around every pixel-art draw.
            GameArt.Sharp(sb);
            // Two items placed at fixed offsets left of the rail's center on the felt.
            foreach (var (item, dx) in new[] { (BetsItem, -82), (158, -36) }) {
                var tex = ItemTexture(item, out Rectangle frame);
                sb.Draw(tex, new Vector2(rail.Center.X + dx, rail.Y + 203), new Rectangle?(frame), Color.White, 0f, Vector2.Zero, 1.1f, SpriteEffects.None, 0f);
            }
            CasinoArt.Chips(sb, new Vector2(rail.Center.X + 54, rail.Y + 236), 1630, 1f, 5);
            GameArt.Smooth(sb);
            // The wallet panel fills the left column below the showroom rail, down to 10 px above
            // the body's bottom.
            CasinoWindow.DrawWalletPanel(sb, new Rectangle(body.X + 10, rail.Bottom + 10, 320, body.Bottom - rail.Bottom - 20));
            // Right: one poster per game.
            var cols = new Rectangle(rail.Right + 14, body.Y + 8, body.Right - rail.Right - 24, body.Height - 18);
            // Three equal posters with two 10 px gaps. With a column 620 px tall, each is 200 px,
            // starting at 0, 210 and 420.
            int height = (cols.Height - 20) / 3;
            SlotsCard(sb, new Rectangle(cols.X, cols.Y, cols.Width, height));
            RouletteCard(sb, new Rectangle(cols.X, cols.Y + height + 10, cols.Width, height));
            HorsesCard(sb, new Rectangle(cols.X, cols.Y + (height + 10) * 2, cols.Width, height));
        }
        /// <summary>A poster for one game; true when the button is pressed.</summary>
        static bool GameCard(SpriteBatch sb, Rectangle r, Color back, Action<Rectangle> art, string id, string title, string line, string status, string button, Color statusColor) {
            GameOverlay.MenuPanel(sb, r, Panel * 0.95f, PanelEdge);
            var stage = new Rectangle(r.X + 10, r.Y + 10, 170, r.Height - 20);
            GameOverlay.MenuPanel(sb, stage, back, new Color(8, 10, 22));
            art(stage);
            int left = stage.Right + 16, width = r.Right - left - 14;
            MusicDrawing.RawText(sb, title, left, r.Y + 12, Gold, 0.92f, width);
            int y = r.Y + 42;
            // Description lines are spaced 18 px apart; `Wrap` stops at three, so longer text is
            // cut off.
            foreach (var w in Wrap(line, width, 0.64f, 3)) { MusicDrawing.RawText(sb, w, left, y, Cream * 0.86f, 0.64f); y += 18; }
            // Status width leaves 150 px for the button at the bottom right.
            if (status != null) MusicDrawing.RawText(sb, status, left, r.Bottom - 34, statusColor, 0.64f, width - 150);
            return CasinoArt.Button(sb, id, new Rectangle(r.Right - 146, r.Bottom - 46, 132, 34), button, GreenButton);
        }
        /// <summary>
        /// Greedy word wrap by measured width. A word is moved to a new row only if the current row
        /// is not empty, so a single word wider than `width` stays on its own row. Rows past
        /// `lines` are dropped.
        /// </summary>
        static IEnumerable<string> Wrap(string text, int width, float scale, int lines) {
            var rows = new List<string>();
            string row = "";
            foreach (var word in text.Split(' ')) {
                string next = row.Length == 0 ? word : row + " " + word;
                if (MusicDrawing.Measure(next, scale) > width && row.Length > 0) { rows.Add(row); row = word; }
                else row = next;
            }
            rows.Add(row);
            return rows.Take(lines);
        }
        static void RouletteCard(SpriteBatch sb, Rectangle r) {
            // Status comes from the first advertised roulette table, if any. Without one, it
            // depends on being online.
            BetsAd ad = BetsNet.Ads.FirstOrDefault(a => a.Game == CasinoGame.Roulette);
            string status = ad != null ? L10n.F("{0} playing now", ad.Players) : Online ? L10n.T("Be the first at the table") : L10n.T("Alone until you join a server");
            // The art callback draws a wheel turning at 0.35 rad per second, 12 px smaller than
            // the stage's height.
            if (GameCard(sb, r, new Color(24, 96, 62), box => {
                float size = box.Height - 12;
                Wheel(sb, new Vector2(box.Center.X, box.Center.Y), size, (float)(Now * 0.35));
            }, "bets:roulette", L10n.T("Roulette"), L10n.T("One zero, the same table for everyone on the server: the same ball, everyone's chips on the same felt."), status, L10n.T(ad != null ? "Join" : "Play"), ad != null ? CasinoArt.SoftGreen : Muted))
                OpenGame(CasinoGame.Roulette);
        }
        static void HorsesCard(SpriteBatch sb, Rectangle r) {
            BetsAd ad = BetsNet.Ads.FirstOrDefault(a => a.Game == CasinoGame.Horses);
            string status = ad != null ? L10n.F("{0} playing now", ad.Players) : Online ? L10n.T("Be the first at the table") : L10n.T("Alone until you join a server");
            // The art callback draws a grass band with a scrolling rail above it, and a
            // standing-still first horse drawn with its running frames.
            if (GameCard(sb, r, new Color(50, 120, 170), box => {
                MusicDrawing.Fill(sb, new Rectangle(box.X + 3, box.Bottom - 34, box.Width - 6, 31), new Color(70, 150, 76));
                GameArt.Sharp(sb);
                Strip(sb, Rail, new Rectangle(box.X + 3, box.Bottom - 48, box.Width - 6, 20), (float)(Now * 90));
                DrawHorse(sb, 0, new Vector2(box.Center.X + 6, box.Bottom - 10), true, 0.95f);
                GameArt.Smooth(sb);
            }, "bets:horses", L10n.T("Horse races"), L10n.T("Six horses, odds for each one, and a race everyone on the server watches together."), status, L10n.T(ad != null ? "Join" : "Play"), ad != null ? CasinoArt.SoftGreen : Muted))
                OpenGame(CasinoGame.Horses);
        }
        /// <summary>
        /// Online means a multiplayer client (`netMode` 1) with the pipe connection enabled and
        /// ready.
        /// </summary>
        static bool Online => Main.netMode == 1 && PipeNet.Enabled && PipeNet.Ready;

        // --- slots ---------------------------------------------------
        static readonly int[] SymbolItems = { 4286, 4291, 4290, 4284, 425, 5574, 4954, 1527, 0 };
        /// <summary>
        /// Seconds after the spin at which each reel stops, staggered left to right.
        /// </summary>
        static readonly double[] ReelTime = { 1.1, 1.55, 2 };
        /// <summary>
        /// Extra cells each reel rolls before landing; longer for reels that stop later.
        /// </summary>
        static readonly int[] ReelTurns = { 21, 29, 37 };
        /// <summary>
        /// Current resting cell of each reel. `_startStops` takes a copy of these before each new
        /// spin.
        /// </summary>
        static int[] _stops = { 3, 11, 19 };
        static int[] _startStops = { 3, 11, 19 };
        /// <summary>
        /// Winning lines of the last evaluated spin; `Spin` replaces it with an empty list.
        /// </summary>
        static List<SlotWin> _wins = new List<SlotWin>();
        /// <summary>
        /// Starts far in the past so timed win effects (banner, coins, fast bulbs) are already over
        /// when the window first opens.
        /// </summary>
        static double _winAt = -100;
        /// <summary>
        /// Index into `Slots.Bets`; starts at the third bet.
        /// </summary>
        static int _betIndex = 2;

        static void SlotsCard(SpriteBatch sb, Rectangle r) {
            if (GameCard(sb, r, new Color(72, 30, 110), box => {
                GameArt.Sharp(sb);
                // Scales the cabinet to the stage height less 10 px and centers it horizontally.
                float scale = (box.Height - 10f) / Cabinet.Height;
                var at = new Vector2(box.Center.X - Cabinet.Width * scale / 2f, box.Y + 5);
                if (Atlas != null) sb.Draw(Atlas, at, new Rectangle?(Cabinet), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                // The reel window is 138 atlas pixels wide, so a third of it is one reel. The
                // poster shows symbol 8 on all three reels, placed 26 px into the 84 px-down
                // window.
                float cell = 138f * scale / 3f;
                for (int i = 0; i < 3; i++)
                    Symbol(sb, 8, new Rectangle((int)(at.X + 26 * scale + i * cell), (int)(at.Y + 84 * scale + 26 * scale), (int)cell, (int)(50 * scale)), null, 1f);
                GameArt.Smooth(sb);
            }, "bets:slots", L10n.T("Slot machine"), L10n.T("Fruit, bells, diamonds and sevens on five lines. Just you and the machine."), L10n.F("Up to {0} times a line", Slots.Pays[8].ToString("N0")), L10n.T("Play"), Muted))
                OpenGame(CasinoGame.Slots);
        }
        static int SlotBet => Slots.Bets[_betIndex];
        /// <summary>
        /// Order matters. A broke player is first gifted enough for the smallest bet, then the bet
        /// steps down until it fits the free chips (index 0 at worst), and only then is it charged.
        /// A failed charge also stops auto-spin. Setting `_leverAt` here animates the lever whether
        /// the spin came from it, the button or auto.
        /// </summary>
        static void Spin() {
            if (_spinning) return;
            CasinoWallet.GiftIfBroke(Slots.Bets[0]);
            while (_betIndex > 0 && SlotBet > CasinoWallet.Free) _betIndex--;
            if (!CasinoWallet.ChargeBet(SlotBet)) { _auto = false; return; }
            // Previous stops are kept before new ones are drawn from `Slots.Spin`.
            _startStops = (int[])_stops.Clone();
            _stops = Slots.Spin();
            _spinning = true; _spinAt = Now; _leverAt = Now;
            _reelsDone = 0; _wins = new List<SlotWin>(); _lastWin = 0;
            SoundEngine.PlaySound(SoundID.Unlock);
        }
        /// <summary>
        /// Advances the slot machine once per update: stops reels whose time has passed, pays once
        /// all three are down, and starts the next auto spin when it is due.
        /// </summary>
        static void SlotsTick() {
            // Going back to the main menu ends auto-spin.
            if (Main.gameMenu) _auto = false;
            if (_spinning) {
                // A loop rather than an if, so a long frame can stop more than one reel; each stop
                // plays its own sound.
                while (_reelsDone < 3 && Now - _spinAt >= ReelTime[_reelsDone]) {
                    _reelsDone++;
                    SoundEngine.PlaySound(SoundID.Grab);
                }
                // Runs once per spin because `_spinning` is cleared immediately, so the wallet is
                // paid exactly once.
                if (_reelsDone == 3) {
                    _spinning = false;
                    _wins = Slots.Evaluate(_stops);
                    // Per line, on the bet that was charged: one of five lines.
                    long line = SlotBet / 5;
                    long pay = _wins.Sum(w => (long)w.Pay * line);
                    _lastWin = pay; _winAt = Now;
                    CasinoWallet.BetResult(SlotBet, pay);
                    // After a win, auto waits 1.6 s so the win can be seen; otherwise it waits 0.6
                    // s.
                    _autoAt = Now + (pay > 0 ? 1.6 : 0.6);
                    if (pay > 0) SoundEngine.PlaySound(SoundID.CoinPickup);
                    // News is posted only on a profit over the stake. The jackpot flag is passed
                    // when any winning line is three of symbol 8.
                    if (pay > SlotBet) CasinoNews.Won(CasinoGame.Slots, pay - SlotBet, _wins.Any(w => w.Symbol == 8 && w.Count == 3) ? CasinoNews.Jackpot : 0);
                }
            } else if (_auto && Page == CasinoGame.Slots && Now >= _autoAt) Spin();
        }
        /// <summary>One symbol, as its item, or the sprite where there is no item.</summary>
        static void Symbol(SpriteBatch sb, int symbol, Rectangle cell, Rectangle? clip, float alpha) {
            Texture2D tex; Rectangle frame;
            int item = SymbolItems[symbol];
            // The no-item symbol uses the atlas seven; with no atlas, `tex` is null and nothing is
            // drawn.
            if (item == 0) { tex = Atlas; frame = SevenSrc; }
            else tex = ItemTexture(item, out frame);
            if (tex == null) return;
            // Fits the frame inside the cell less 6 px, capped at 2×. Scales above 1 are floored
            // to half steps, so 1.8 becomes 1.5.
            float scale = Math.Min(2f, Math.Min((cell.Width - 6f) / frame.Width, (cell.Height - 6f) / frame.Height));
            if (scale > 1) scale = (float)Math.Floor(scale * 2) / 2f;
            int w = (int)(frame.Width * scale), h = (int)(frame.Height * scale);
            var dst = new Rectangle(cell.Center.X - w / 2, cell.Center.Y - h / 2, w, h);
            if (clip.HasValue) {
                var c = clip.Value;
                // `cut` is how far the sprite sticks out above the clip, and `over` how far below.
                // If together they reach the full height, nothing is visible.
                int cut = Math.Max(0, c.Y - dst.Y), over = Math.Max(0, dst.Bottom - c.Bottom);
                if (cut + over >= h) return;
                // The source frame is trimmed by the same amounts divided by the scale, so the
                // visible part keeps its proportions.
                frame = new Rectangle(frame.X, frame.Y + (int)(cut / scale), frame.Width, frame.Height - (int)(cut / scale) - (int)(over / scale));
                dst = new Rectangle(dst.X, dst.Y + cut, w, h - cut - over);
            }
            sb.Draw(tex, dst, new Rectangle?(frame), Color.White * alpha);
        }
        /// <summary>Where each reel is: it spins until it is told to stop.</summary>
        static double ReelAt(int reel) {
            if (!_spinning || _reelsDone > reel) return _stops[reel];
            float t = GameArt.Clamp01((Now - _spinAt) / ReelTime[reel]);
            float eased = 1f - (float)Math.Pow(1 - t, 2.4);
            return _stops[reel] + ReelTurns[reel] * (1d - eased);
        }
        static void DrawSlots(SpriteBatch sb, Rectangle body) {
            // A 58 px control bar at the bottom; the room and cabinet fill the space above it.
            var strip = new Rectangle(body.X, body.Bottom - 58, body.Width, 58);
            var area = new Rectangle(body.X, body.Y, body.Width, strip.Y - body.Y - 4);
            CasinoArt.Room(sb, area, 0.5f);
            //                 the cabinet, large enough to be looked at
            float scale = Math.Min(2f, (area.Height - 16f) / Cabinet.Height);
            int cab = (int)(Cabinet.Height * scale);
            int cabWidth = (int)(Cabinet.Width * scale);
            var at = new Vector2(area.X + 56, area.Bottom - cab - 8);
            MusicDrawing.Fill(sb, new Rectangle((int)at.X + 8, area.Bottom - 12, cabWidth - 16, 8), Color.Black * 0.4f);
            GameArt.Sharp(sb);
            if (Atlas != null) sb.Draw(Atlas, at, new Rectangle?(Cabinet), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            // Reel window in cabinet atlas coordinates (26, 84, 138 × 102), scaled. It is split
            // into three reels and three rows.
            var window = new Rectangle((int)(at.X + 26 * scale), (int)(at.Y + 84 * scale), (int)(138 * scale), (int)(102 * scale));
            int reelW = window.Width / 3, cellH = window.Height / 3;
            for (int reel = 0; reel < 3; reel++) {
                var col = new Rectangle(window.X + reel * reelW, window.Y, reelW, window.Height);
                double pos = ReelAt(reel);
                // Starts one cell above the first visible one and draws six cells, so cells cut by
                // either edge of the window while rolling are covered.
                int top = (int)Math.Floor(pos) - 1;
                for (int slot = top; slot <= top + 5; slot++) {
                    // Screen y comes from the cell's offset from the fractional reel position;
                    // cells fully outside the window are skipped.
                    int y = (int)Math.Round(window.Y + (slot - pos) * cellH);
                    if (y + cellH <= window.Y || y >= window.Bottom) continue;
                    // After a spin with wins, cells not on a winning line are dimmed. `slot -
                    // _stops[reel]` is the row in the window (0 to 2), compared with the line's
                    // row for that reel. `reel < w.Count` keeps only the matching run counted from
                    // the left.
                    float alpha = _wins.Count == 0 || _spinning ? 1f :
                        _wins.Any(w => Slots.LineRows[w.Line][reel] == slot - _stops[reel] && reel < w.Count) ? 1f : 0.35f;
                    Symbol(sb, Slots.Symbol(reel, 0, slot), new Rectangle(col.X, y, reelW, cellH), window, alpha);
                }
                // Two-pixel divider between adjacent reels.
                if (reel > 0) MusicDrawing.Fill(sb, new Rectangle(col.X - 1, col.Y, 2, col.Height), new Color(190, 170, 130));
            }
            // The glass: the reels go down into it.
            for (int i = 0; i < 12; i++) {
                float shade = 0.26f * (1f - i / 12f);
                MusicDrawing.Fill(sb, new Rectangle(window.X, window.Y + i, window.Width, 1), Color.Black * shade);
                MusicDrawing.Fill(sb, new Rectangle(window.X, window.Bottom - 1 - i, window.Width, 1), Color.Black * shade);
            }
            GameArt.Smooth(sb);
            // Cycles through the winning lines, 1.1 s each. With three wins at 2.5 s, (int)(2.5 /
            // 1.1) % 3 = 2.
            if (!_spinning && _wins.Count > 0) {
                double shown = Now - _winAt;
                SlotWin win = _wins[(int)(shown / 1.1) % _wins.Count];
                // Center of the cell the shown line passes through on a given reel.
                Vector2 Spot(int reel) => new Vector2(window.X + reel * reelW + reelW / 2f, window.Y + Slots.LineRows[win.Line][reel] * cellH + cellH / 2f);
                Color glow = Color.Lerp(Gold, Color.White, GameArt.Pulse(0.5));
                // The line is drawn from the window's left edge through the three cells to the
                // right edge.
                GameArt.Line(sb, new Vector2(window.X + 2, Spot(0).Y), Spot(0), 4f, glow);
                GameArt.Line(sb, Spot(0), Spot(1), 4f, glow);
                GameArt.Line(sb, Spot(1), Spot(2), 4f, glow);
                GameArt.Line(sb, Spot(2), new Vector2(window.Right - 2, Spot(2).Y), 4f, glow);
            }
            DrawBulbs(sb, at, scale);
            DrawLever(sb, new Vector2(at.X + cabWidth - 2, at.Y + 118 * scale));
            var tray = new Rectangle((int)(at.X + 30 * scale), (int)(at.Y + 216 * scale), (int)(130 * scale), (int)(12 * scale));
            // The amount won is written over the coin tray, and hidden during a spin.
            if (_lastWin > 0 && !_spinning) {
                string won = "+" + _lastWin.ToString("N0");
                float w = MusicDrawing.Measure(won, 0.7f);
                MusicDrawing.RawText(sb, won, tray.Center.X - w / 2, tray.Y + 1, Gold, 0.7f);
            }
            DrawCoins(sb, new Vector2(tray.Center.X, tray.Y), scale);
            Banner(sb, new Vector2(at.X + cabWidth / 2f, window.Y + window.Height / 2f));
            // The pay table fills the space right of the cabinet, 76 px away from it.
            PayTable(sb, new Rectangle((int)at.X + cabWidth + 76, area.Y + 12, area.Right - ((int)at.X + cabWidth + 76) - 12, area.Height - 24));
            SlotsBar(sb, strip);
        }
        /// <summary>
        /// Shown for 2.6 s after a result, and only for wins of at least five times the bet. Three
        /// sevens read JACKPOT, 20× or more reads BIG WIN, and anything else NICE WIN. A bet of 100
        /// winning 600 is NICE; winning 2500 is BIG.
        /// </summary>
        static void Banner(SpriteBatch sb, Vector2 center) {
            if (_spinning || Now - _winAt > 2.6 || _lastWin < SlotBet * 5) return;
            string text = L10n.T(_wins.Any(w => w.Symbol == 8 && w.Count == 3) ? "JACKPOT!" : _lastWin >= SlotBet * 20 ? "BIG WIN!" : "NICE WIN!");
            // The banner pops in with an overshooting ease over its first 0.3 s.
            float pop = GameArt.EaseBack(GameArt.Clamp01((Now - _winAt) / 0.3));
            float scale = 1.25f * pop;
            float width = MusicDrawing.Measure(text, scale);
            var r = new Rectangle((int)(center.X - width / 2 - 20), (int)center.Y - 24, (int)width + 40, 48);
            GameOverlay.MenuPanel(sb, r, new Color(90, 20, 40) * 0.96f, Gold);
            MusicDrawing.RawText(sb, text, r.X + 20, r.Y + 10, Color.Lerp(Gold, Color.White, GameArt.Pulse(0.4)), scale);
        }
        /// <summary>
        /// A ring of bulbs around the top panel with every third bulb lit. `phase` shifts which
        /// ones are lit, so the light runs around the ring: fast for 3 s after a win, medium while
        /// spinning, slow otherwise.
        /// </summary>
        static void DrawBulbs(SpriteBatch sb, Vector2 cab, float scale) {
            var r = new Rectangle((int)(cab.X + 14 * scale), (int)(cab.Y + 14 * scale), (int)(162 * scale), (int)(50 * scale));
            double speed = !_spinning && _lastWin > 0 && Now - _winAt < 3 ? 14 : _spinning ? 8 : 2;
            int phase = (int)(Now * speed);
            int n = 0;
            void Bulb(int x, int y) {
                // `n` counts bulbs in drawing order around the ring, so "lit" follows the ring and
                // not the screen axes.
                bool lit = (n++ + phase) % 3 == 0;
                MusicDrawing.Fill(sb, new Rectangle(x - 3, y - 3, 6, 6), new Color(40, 20, 50));
                MusicDrawing.Fill(sb, new Rectangle(x - 2, y - 2, 4, 4), lit ? new Color(255, 236, 150) : new Color(150, 90, 40));
            }
            for (int x = r.X + 10; x < r.Right - 6; x += 18) Bulb(x, r.Y - 8);
            for (int y = r.Y; y < r.Bottom; y += 18) Bulb(r.Right + 8, y);
            for (int x = r.Right - 10; x > r.X + 6; x -= 18) Bulb(x, r.Bottom + 8);
            for (int y = r.Bottom - 2; y > r.Y; y -= 18) Bulb(r.X - 8, y);
        }
        /// <summary>
        /// Starts in the past so the lever rests until the first spin.
        /// </summary>
        static double _leverAt = -100;
        /// <summary>
        /// Animates a pull down over 0.18 s, a return over the next 0.4 s, and rest after 0.6 s. At
        /// 0.38 s, pull = 1 and swing = 0.5, so down = 0.5 and the grip is 75 px below rest.
        /// </summary>
        static void DrawLever(SpriteBatch sb, Vector2 at) {
            float pull = GameArt.Clamp01((Now - _leverAt) / 0.18);
            float swing = GameArt.Clamp01((Now - _leverAt - 0.18) / 0.4);
            float down = Now - _leverAt < 0.6 ? pull * (1 - swing) : 0;
            var grip = at + new Vector2(36, -92 + down * 150);
            MusicDrawing.Fill(sb, new Rectangle((int)at.X - 2, (int)at.Y - 12, 22, 24), new Color(16, 14, 26));
            MusicDrawing.Fill(sb, new Rectangle((int)at.X, (int)at.Y - 10, 18, 20), new Color(120, 84, 26));
            MusicDrawing.Fill(sb, new Rectangle((int)at.X, (int)at.Y - 10, 18, 4), Gold);
            GameArt.Line(sb, at + new Vector2(16, 0), grip, 8f, new Color(16, 14, 26));
            GameArt.Line(sb, at + new Vector2(16, 0), grip, 5f, new Color(208, 208, 224));
            GameArt.Sharp(sb);
            var knob = new Rectangle((int)grip.X - 13, (int)grip.Y - 13, 26, 26);
            // The knob is drawn with an item texture stretched into a 26 px square.
            var tex = ItemTexture(ItemID.LifeCrystal, out Rectangle frame);
            sb.Draw(tex, knob, new Rectangle?(frame), Color.White);
            GameArt.Smooth(sb);
            // The clickable area is 8 px larger than the knob on each side. The click is cleared
            // so no other control in the same frame also takes it.
            if (MusicPlayerWindow.MouseIn(new Rectangle(knob.X - 8, knob.Y - 8, knob.Width + 16, knob.Height + 16)) && !_spinning) {
                MusicDrawing.Hover("bets:lever", L10n.T("Pull to spin"));
                if (MusicPlayerWindow.Clicked) { MusicPlayerWindow.Clicked = false; Spin(); }
            }
        }
        /// <summary>
        /// For 1.8 s after a win, gold coins burst from the tray. The count is 4 plus 3 per
        /// multiple of the bet, capped at 26; a bet of 100 paying 500 gives 19.
        /// </summary>
        static void DrawCoins(SpriteBatch sb, Vector2 tray, float scale) {
            double t = Now - _winAt;
            if (_spinning || _lastWin <= 0 || t > 1.8) return;
            int count = Math.Min(26, 4 + (int)((double)_lastWin / Math.Max(1, SlotBet) * 3));
            GameArt.Sharp(sb);
            var tex = ItemTexture(ItemID.GoldCoin, out Rectangle frame);
            for (int i = 0; i < count; i++) {
                // Coins leave in nine staggered waves, 0.12 s apart, and each is drawn for 1.1 s.
                double delay = (i % 9) * 0.12, age = t - delay;
                if (age < 0 || age > 1.1) continue;
                // Multiply-and-modulo spreads give each coin a fixed sideways speed of -110 to 110
                // px/s and an upward speed of 190 to 269 px/s. Adding 300·age² makes each one rise
                // and fall along a parabola.
                double sway = ((i * 37) % 21 - 10) * 11;
                double rise = 190 + ((i * 53) % 80);
                var at = tray + new Vector2((float)(sway * age), (float)(-rise * age + 300 * age * age));
                sb.Draw(tex, at, new Rectangle?(frame), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            GameArt.Smooth(sb);
        }
        static void PayTable(SpriteBatch sb, Rectangle r) {
            GameOverlay.MenuPanel(sb, r, Panel * 0.95f, PanelEdge);
            MusicDrawing.RawText(sb, L10n.T("What it pays"), r.X + 14, r.Y + 10, Gold, 0.82f);
            string bet = L10n.F("{0} a line", (SlotBet / 5).ToString("N0"));
            MusicDrawing.RawText(sb, bet, r.Right - 14 - MusicDrawing.Measure(bet, 0.62f), r.Y + 13, Muted, 0.62f);
            int y = r.Y + 40;
            long line = SlotBet / 5;
            // Row height is at most 38 px; 116 px are reserved for the header and the line
            // diagrams below the ten pay rows.
            int each = Math.Min(38, (r.Height - 116) / 10);
            // Three-of-a-kind rows from symbol 8 down to 0 pay `Pays[s]` times the line bet. The
            // extra row below is two of symbol 0 at three line bets.
            for (int s = 8; s >= 0; s--) { DrawPayRow(sb, r, y, each, s, 3, Slots.Pays[s] * line); y += each; }
            DrawPayRow(sb, r, y, each, 0, 2, 3 * line); y += each + 8;
            int lineX = r.X + 14;
            // Five small diagrams of the paylines: each marks one cell per reel at the line's row,
            // 9 px per row.
            for (int l = 0; l < 5; l++) {
                var cell = new Rectangle(lineX, y, 42, 30);
                MusicDrawing.Fill(sb, cell, new Color(14, 16, 34));
                for (int c = 0; c < 3; c++) MusicDrawing.Fill(sb, new Rectangle(cell.X + 4 + c * 12, cell.Y + 3 + Slots.LineRows[l][c] * 9, 10, 6), Gold);
                lineX += 48;
            }
            MusicDrawing.RawText(sb, L10n.T("Lines"), lineX + 6, y + 6, Muted, 0.62f);
        }
        static void DrawPayRow(SpriteBatch sb, Rectangle r, int y, int h, int symbol, int count, long chips) {
            // A row is highlighted when the last spin won with that symbol and count.
            bool lit = !_spinning && _wins.Any(w => w.Symbol == symbol && w.Count == count);
            if (lit) MusicDrawing.Fill(sb, new Rectangle(r.X + 8, y, r.Width - 16, h - 2), Gold * 0.22f);
            GameArt.Sharp(sb);
            for (int i = 0; i < count; i++) Symbol(sb, symbol, new Rectangle(r.X + 14 + i * 36, y - 2, 36, h + 2), null, 1f);
            GameArt.Smooth(sb);
            string pay = chips.ToString("N0");
            MusicDrawing.RawText(sb, pay, r.Right - 16 - MusicDrawing.Measure(pay, 0.72f), y + h / 2f - 9, symbol == 8 ? Gold : Cream, 0.72f);
        }
        /// <summary>The slots' own bar: bets, the lever spins.</summary>
        static void SlotsBar(SpriteBatch sb, Rectangle bar) {
            GameOverlay.MenuPanel(sb, bar, new Color(28, 32, 62) * 0.97f, PanelEdge);
            int bx = bar.X + 14, by = bar.Y + 12;
            MusicDrawing.RawText(sb, L10n.T("Bet"), bx, by + 7, Muted, 0.68f);
            bx += (int)MusicDrawing.Measure(L10n.T("Bet"), 0.68f) + 12;
            for (int i = 0; i < Slots.Bets.Length; i++) {
                string text = Slots.Bets[i].ToString("N0");
                int width = (int)MusicDrawing.Measure(text, 0.72f) + 24;
                var chip = new Rectangle(bx, by, width, 34);
                bool on = i == _betIndex, hover = MusicPlayerWindow.MouseIn(chip);
                GameOverlay.MenuPanel(sb, chip, on ? new Color(70, 80, 150) : hover ? new Color(46, 54, 104) : new Color(30, 36, 70),
                    on ? Gold : hover ? Gold * 0.5f : PanelEdge);
                MusicDrawing.RawText(sb, text, chip.X + 12, chip.Y + 7, on ? Color.White : Cream * 0.8f, 0.72f);
                // Selecting a bet consumes the click and is ignored during a spin.
                if (hover && !_spinning && MusicPlayerWindow.Clicked) { MusicPlayerWindow.Clicked = false; _betIndex = i; SoundEngine.PlaySound(SoundID.MenuTick); }
                bx += width + 4;
            }
            var spin = new Rectangle(bar.Right - 170, bar.Y + 10, 158, 38);
            // The spin button is disabled while spinning; its tooltip gives the whole bet across
            // five lines.
            if (CasinoArt.Button(sb, "bets:spin", spin, "Spin", GoldButton, L10n.F("{0} chips, all five lines", SlotBet.ToString("N0")), !_spinning))
                Spin();
            var auto = new Rectangle(spin.X - 92, bar.Y + 12, 84, 34);
            // Setting `_autoAt` to now lets the first automatic spin start on the next tick.
            if (CasinoArt.Button(sb, "bets:auto", auto, _auto ? "Stop" : "Auto", _auto ? RedButton : PlainButton, "Keeps spinning until you stop it or the chips run out"))
                { _auto = !_auto; _autoAt = Now; }
        }

        // --- roulette ------------------------------------------------
        static readonly Rectangle Rotor = new Rectangle(0, 0, 320, 320);
        static readonly Rectangle Bowl = new Rectangle(322, 0, 320, 320);
        static readonly Rectangle Cabinet = new Rectangle(0, 322, 190, 236);
        static readonly Rectangle SevenSrc = new Rectangle(192, 322, 32, 32);
        static readonly Rectangle Ball = new Rectangle(226, 322, 10, 10);
        static readonly Rectangle Turret = new Rectangle(238, 322, 34, 34);
        static readonly Rectangle Stands = new Rectangle(280, 322, 256, 96);
        static readonly Rectangle Hills = new Rectangle(280, 420, 256, 64);
        static readonly Rectangle Rail = new Rectangle(192, 358, 32, 20);
        static readonly Rectangle Post = new Rectangle(226, 358, 16, 72);
        static readonly Rectangle Flag = new Rectangle(244, 358, 24, 16);
        static readonly Rectangle Gate = new Rectangle(192, 380, 20, 72);
        /// <summary>Bowl, rotor and turret, the rotor and turret turned.</summary>
        static void Wheel(SpriteBatch sb, Vector2 center, float size, float turn) {
            if (Atlas == null) return;
            float scale = size / 320f;
            sb.Draw(Atlas, center, new Rectangle?(Bowl), Color.White, 0f, new Vector2(160, 160), scale, SpriteEffects.None, 0f);
            sb.Draw(Atlas, center, new Rectangle?(Rotor), Color.White, turn, new Vector2(160, 160), scale * 0.9f, SpriteEffects.None, 0f);
            sb.Draw(Atlas, center, new Rectangle?(Turret), Color.White, turn, new Vector2(17, 17), scale * 1.7f, SpriteEffects.None, 0f);
        }
        /// <summary>
        /// Progress of the running round from 0 to 1. It reaches 1 0.4 s before `RunSeconds`, so
        /// the ball is settled before the round ends. Result reads as 1, and betting reads as 0.
        /// </summary>
        static float SpinOf() {
            if (BetsNet.Phase == BetsPhase.Running) return GameArt.Clamp01((Now - BetsNet.RunStart) / (BetsNet.RunSeconds - 0.4));
            return BetsNet.Phase == BetsPhase.Result ? 1 : 0;
        }
        /// <summary>
        /// Angle of a number's pocket from its index in the wheel order, 37 pockets starting at the
        /// top (-π/2). Index 10 is -π/2 + 10·2π/37.
        /// </summary>
        static float PocketAngle(int number) {
            int pocket = Array.IndexOf(Roulette.Wheel, number);
            return (float)(-Math.PI / 2 + pocket * Math.PI * 2 / 37);
        }
        /// <summary>Rotor and bowl, and the ball that ends in the outcome's pocket.</summary>
        static void DrawWheelGame(SpriteBatch sb, Vector2 center, float size) {
            // The rotor adds up to six full turns with a quadratic ease-out over the run, on top
            // of a slow 0.3 rad/s idle turn.
            float eased = SpinOf(), spent = 6f * MathHelper.TwoPi * (1 - (1 - eased) * (1 - eased));
            float turn = (float)(Now * 0.3) + spent;
            Wheel(sb, center, size, turn);
            // The ball is hidden while bets are open.
            if (BetsNet.Phase == BetsPhase.Betting || Atlas == null) return;
            float scale = size / 320f;
            // `phase` reaches 1 at 84% of the spin. The ball's angle starts 34 rad (about 5.4
            // turns) behind its pocket and closes with the cube of the remaining phase. It is
            // added to `turn`, so the ball ends riding the rotor in its pocket.
            float phase = Math.Min(1f, eased / 0.84f), inv = 1 - phase;
            float pocket = PocketAngle(BetsNet.Outcome) - 34 * inv * inv * inv;
            // Over the last 38% of `phase`, the ball's radius drops from 140 to 94 atlas pixels
            // (scaled) on an ease-in curve.
            float from = 140 * scale, to = 94 * scale;
            float slide = GameArt.Clamp01((phase - 0.62f) / 0.38f);
            // Three shrinking hops of up to 12 px (scaled) while the ball drops inward, reaching
            // zero as it lands.
            float bounce = (float)(Math.Abs(Math.Sin(slide * Math.PI * 3)) * (1 - slide) * 12 * scale);
            float radius = MathHelper.Lerp(from, to, slide * slide) + bounce;
            float angle = turn + pocket;
            var at = center + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
            sb.Draw(Atlas, at, new Rectangle?(Ball), Color.White, 0f, new Vector2(5, 5), Math.Max(0.9f, scale * 1.2f), SpriteEffects.None, 0f);
            // A tick plays on visible bounces, at most every 0.22 s, and stops once the spin has
            // finished.
            if (eased < 1 && slide > 0 && Now - _ballSound > 0.22 && bounce > 1) { _ballSound = Now; SoundEngine.PlaySound(SoundID.MenuTick); }
        }
        /// <summary>Red, black and green as European tables show them.</summary>
        static Color NumberColor(int n) => n == 0 ? new Color(30, 130, 76) : Roulette.IsRed(n) ? new Color(176, 34, 46) : new Color(26, 26, 36);
        /// <summary>The number in a cell, column first, top row first within it.</summary>
        static int NumberAt(int col, int row) => col * 3 + (3 - row);
        /// <summary>The felt: zero on the left, three rows, and the outside bets below.</summary>
        sealed class Board {
            public Rectangle Grid, Zero;
            public readonly List<(Rectangle Area, ulong Mask, string Label, Color Color)> Outside = new List<(Rectangle, ulong, string, Color)>();
            public int Cell, CellH;
            /// <summary>
            /// Inverse of `NumberAt`. For 17: column (17 - 1) / 3 = 5 and row 2 - 16 % 3 = 1, which
            /// is the middle row.
            /// </summary>
            public Vector2 Center(int n) {
                if (n == 0) return new Vector2(Zero.Center.X, Zero.Center.Y);
                int col = (n - 1) / 3, row = 2 - (n - 1) % 3;
                return new Vector2(Grid.X + col * Cell + Cell / 2f, Grid.Y + row * CellH + CellH / 2f);
            }
            /// <summary>
            /// Where a chip for a bet sits. An outside cell with exactly that mask gives its
            /// center. Otherwise it is the average of the covered numbers' centers (bit n stands
            /// for number n), so a split lands on the shared line and a corner on the shared point.
            /// A three-number mask is pushed to the grid's bottom edge, where streets are clicked.
            /// </summary>
            public Vector2 Spot(ulong mask) {
                foreach (var cell in Outside) if (cell.Mask == mask) return new Vector2(cell.Area.Center.X, cell.Area.Center.Y);
                Vector2 sum = Vector2.Zero; int n = 0;
                for (int i = 0; i <= 36; i++) if ((mask & (1UL << i)) != 0) { sum += Center(i); n++; }
                var c = sum / Math.Max(1, n);
                return n == 3 ? new Vector2(c.X, Grid.Bottom) : c;
            }
        }
        /// <summary>
        /// Builds the felt from the top-left corner and cell size. Zero is 36 px wide and three
        /// rows tall, the grid is 12 cells, column bets are 44 px wide on the right, dozens are
        /// four cells wide below, and six even-money cells two cells wide sit under those.
        /// </summary>
        static Board MakeBoard(int x, int y, int cell, int cellH) {
            var b = new Board { Cell = cell, CellH = cellH };
            int zeroWidth = 36;
            b.Zero = new Rectangle(x, y, zeroWidth, cellH * 3);
            b.Grid = new Rectangle(x + zeroWidth, y, cell * 12, cellH * 3);
            var green = new Color(26, 112, 68);
            for (int r = 0; r < 3; r++) // column bets run down the right, top row first
                b.Outside.Add((new Rectangle(b.Grid.Right, y + (2 - r) * cellH, 44, cellH), Roulette.Column(r), "2:1", green));
            int below = b.Grid.Bottom;
            string[] dozen = { "1st 12", "2nd 12", "3rd 12" };
            for (int d = 0; d < 3; d++)
                b.Outside.Add((new Rectangle(b.Grid.X + d * cell * 4, below, cell * 4, 34), Roulette.Dozen(d), dozen[d], green));
            int half = cell * 2;
            var simple = new[] {
                (Roulette.Low, "1-18", green), (Roulette.Even, "Even", green), (Roulette.Red, "Red", new Color(176, 34, 46)),
                (Roulette.Black, "Black", new Color(26, 26, 36)), (Roulette.Odd, "Odd", green), (Roulette.High, "19-36", green)
            };
            for (int i = 0; i < simple.Length; i++)
                b.Outside.Add((new Rectangle(b.Grid.X + i * half, below + 34, half, 34), simple[i].Item1, simple[i].Item2, simple[i].Item3));
            return b;
        }
        /// <summary>The stake a mouse press places: a line between two cells, a corner between four.</summary>
        static ulong BetUnderMouse(Board b) {
            var at = MusicPlayerWindow.MousePoint;
            if (b.Zero.Contains(at)) return Roulette.Of(0);
            foreach (var cell in b.Outside) if (cell.Area.Contains(at)) return cell.Mask;
            if (!b.Grid.Contains(at)) return 0;
            int col = (at.X - b.Grid.X) / b.Cell, row = (at.Y - b.Grid.Y) / b.CellH;
            float fx = (float)(at.X - b.Grid.X - col * b.Cell) / b.Cell;
            float fy = (float)(at.Y - b.Grid.Y - row * b.CellH) / b.CellH;
            int onX = fx < 0.2f ? -1 : fx > 0.8f ? 1 : 0;
            int onY = fy < 0.2f ? -1 : fy > 0.8f ? 1 : 0;
            // The bottom row holds col × 3 + 1, so the street is that number and the two above it.
            if (onY == 1 && row == 2 && onX == 0) return Roulette.Of(col * 3 + 1, col * 3 + 2, col * 3 + 3);
            int nx = col + onX, ny = row + onY;
            bool neighborX = nx >= 0 && nx < 12, neighborY = ny >= 0 && ny < 3;
            if (onX != 0 && onY != 0 && neighborX && neighborY)
                return Roulette.Of(NumberAt(col, row), NumberAt(nx, row), NumberAt(col, ny), NumberAt(nx, ny));
            if (onX != 0 && onY == 0 && neighborX) return Roulette.Of(NumberAt(col, row), NumberAt(nx, row));
            if (onY != 0 && onX == 0 && neighborY) return Roulette.Of(NumberAt(col, row), NumberAt(col, ny));
            return Roulette.Of(NumberAt(col, row));
        }
        /// <summary>
        /// The wheel is sized to at most 340 px or the cloth height less 150, with the players
        /// panel under it. The board fills the rest: the width left after the wheel, zero (36) and
        /// column bets (44) is split into 12 cells, and each row is 76 px tall.
        /// </summary>
        static void DrawRoulette(SpriteBatch sb, Rectangle body) {
            var bar = new Rectangle(body.X, body.Bottom - 58, body.Width, 58);
            var area = new Rectangle(body.X, body.Y, body.Width, bar.Y - body.Y - 4);
            CasinoArt.Room(sb, area, 0.16f);
            //                   the table cloth the wheel and the board sit on
            var table = new Rectangle(area.X + 8, area.Y + 56, area.Width - 16, area.Height - 62);
            GameOverlay.MenuPanel(sb, table, new Color(92, 54, 30), new Color(40, 22, 12));
            var cloth = new Rectangle(table.X + 10, table.Y + 10, table.Width - 20, table.Height - 20);
            GameArt.Gradient(sb, cloth, new Color(34, 132, 82), new Color(22, 96, 60));
            GameArt.Frame(sb, cloth, new Color(14, 60, 38), 2);
            float wheelSize = Math.Min(340, cloth.Height - 150);
            var wheelAt = new Vector2(cloth.X + 14 + wheelSize / 2, cloth.Y + 12 + wheelSize / 2);
            DrawWheelGame(sb, wheelAt, wheelSize);
            PlayersPanel(sb, new Rectangle(cloth.X + 12,
                (int)(wheelAt.Y + wheelSize / 2) + 10, (int)wheelSize + 4, cloth.Bottom - (int)(wheelAt.Y + wheelSize / 2) - 20));
            // The board, right of the wheel.
            int bx = (int)(cloth.X + wheelSize + 34), cell = (cloth.Right - 12 - bx - 36 - 44) / 12;
            Board b = MakeBoard(bx, cloth.Y + 96, cell, 76);
            DrawHistory(sb, new Rectangle(bx, area.Y + 12, cloth.Right - bx, 36));
            DrawRouletteStatus(sb, new Rectangle(bx, cloth.Y + 14, cloth.Right - bx - 12, 70));
            DrawBoard(sb, b);
            ResultBanner(sb, new Vector2(b.Grid.Center.X, b.Grid.Bottom + 96));
            SharedBar(sb, bar, "Spin", "Throw the ball");
        }

        /// <summary>What the wheel said last, newest first.</summary>
        static void DrawHistory(SpriteBatch sb, Rectangle r) {
            int x = r.X;
            foreach (int n in BetsNet.History.Take(14)) {
                var cell = new Rectangle(x, r.Y + 2, 32, 30);
                GameOverlay.MenuPanel(sb, cell, NumberColor(n), PanelEdge);
                string text = n.ToString();
                MusicDrawing.RawText(sb, text, cell.Center.X - MusicDrawing.Measure(text, 0.68f) / 2, cell.Y + 6, Color.White, 0.68f);
                x += 35;
                if (x + 32 > r.Right) break;
            }
            if (BetsNet.History.Count == 0) MusicDrawing.RawText(sb, L10n.T("No numbers yet"), r.X, r.Y + 8, Muted, 0.66f);
        }
        /// <summary>
        /// Priority: finding the table, then open bets, then the ball still rolling, then the
        /// outcome. The outcome already shows while the round is running once `SpinOf` has reached
        /// 1.
        /// </summary>
        static void DrawRouletteStatus(SpriteBatch sb, Rectangle r) {
            string line;
            Color color = Cream;
            if (BetsNet.Waiting) line = L10n.T("Finding the table...");
            else if (BetsNet.Phase == BetsPhase.Betting) { line = L10n.T("Place your bets"); color = Gold; }
            else if (BetsNet.Phase == BetsPhase.Running && SpinOf() < 1) { line = L10n.T("No more bets"); color = Muted; }
            else {
                int n = BetsNet.Outcome; line = n + "  " + L10n.T(n == 0 ? "Zero" : Roulette.IsRed(n) ? "Red" : "Black");
                color = n == 0 ? CasinoArt.SoftGreen : Roulette.IsRed(n) ? CasinoArt.SoftRed : Color.White;
            }
            MusicDrawing.RawText(sb, line, r.X, r.Y, color, 1.1f, r.Width);
            MusicDrawing.RawText(sb, L10n.T("Click a number, a line between two, a corner or an outside bet. Right click takes it off."), r.X, r.Y + 36, Cream * 0.75f, 0.58f, r.Width);
        }
        /// <summary>Zero and the grid, with chips on them: your own full size, the others' faded.</summary>
        static void DrawBoard(SpriteBatch sb, Board b) {
            ulong hover = BetsNet.CanBet ? BetUnderMouse(b) : 0;
            bool lit = BetsNet.Phase == BetsPhase.Result;
            int won = BetsNet.Outcome;
            void Square(Rectangle area, Color color, string label, float scale, ulong mask) {
                bool hot = hover != 0 && (hover & mask) == mask && mask != 0;
                bool wins = lit && ((long)mask & (1L << won)) != 0 && Roulette.Covers(mask) == 1;
                MusicDrawing.Fill(sb, area, Color.Lerp(color, Color.White, hot ? 0.3f : 0f));
                GameArt.Frame(sb, area, new Color(236, 224, 190) * 0.7f, 1);
                if (wins) GameArt.Frame(sb, area, Color.Lerp(Gold, Color.White, GameArt.Pulse(0.6)), 3);
                float w = MusicDrawing.Measure(label, scale);
                MusicDrawing.RawText(sb, label, (float)Math.Round(area.Center.X - w / 2f), (float)Math.Round(area.Center.Y - 11f * scale / 0.8f), Color.White, scale);
            }
            Square(b.Zero, NumberColor(0), "0", 0.84f, Roulette.Of(0));
            for (int col = 0; col < 12; col++) for (int r = 0; r < 3; r++) {
                int number = NumberAt(col, r);
                Square(new Rectangle(b.Grid.X + col * b.Cell, b.Grid.Y + r * b.CellH, b.Cell, b.CellH), NumberColor(number), number.ToString(), 0.8f, Roulette.Of(number));
            }
            foreach (var cell in b.Outside) {
                bool hot = hover == cell.Mask;
                MusicDrawing.Fill(sb, cell.Area, Color.Lerp(cell.Color, Color.White, hot ? 0.3f : 0f));
                GameArt.Frame(sb, cell.Area, new Color(236, 224, 190) * 0.7f, 1);
                if (lit && ((long)cell.Mask & (1L << won)) != 0) GameArt.Frame(sb, cell.Area, Gold, 2);
                string label = L10n.T(cell.Label);
                float w = MusicDrawing.Measure(label, 0.66f);
                MusicDrawing.RawText(sb, label, (float)Math.Round(cell.Area.Center.X - w / 2f), cell.Area.Center.Y - 9, Color.White, 0.66f);
            }
            // Other players' chips are drawn 6 px off and faded, then the player's own chips are
            // drawn on top at full strength.
            foreach (var other in BetsNet.Others.Values) foreach (var bet in other)
                BetChip(sb, b.Spot(bet.Key) + new Vector2(6, 6), bet.Value, 0.6f);
            foreach (var bet in BetsNet.Mine) BetChip(sb, b.Spot(bet.Key), bet.Value, 1f);
            if (hover != 0) {
                int covers = Roulette.Covers(hover);
                // Pays 36 divided by the numbers covered, less 1, to 1. A split (2) pays 17 to 1,
                // a street (3) 11, a corner (4) 8, a column or dozen (12) 2, and an even-money bet
                // (18) 1.
                MusicDrawing.Hover("bets:board:" + hover, L10n.F("Pays {0} to 1", 36 / covers - 1));
                // A left click adds the selected chip's amount to that bet; a right click removes
                // that bet.
                if (MusicPlayerWindow.Clicked) { MusicPlayerWindow.Clicked = false; BetsNet.Place(hover, BetsLimits.Chips[_chip]); }
                else if (MusicPlayerWindow.RightClicked) BetsNet.Remove(hover);
            }
        }
        /// <summary>One chip and what it says is there, whoever put it down.</summary>
        static void BetChip(SpriteBatch sb, Vector2 center, int amount, float alpha = 1f) {
            GameArt.Sharp(sb);
            CasinoArt.Chip(sb, center, CasinoArt.ChipFor(amount), 1.4f, alpha);
            GameArt.Smooth(sb);
            string text = Short(amount);
            float w = MusicDrawing.Measure(text, 0.5f);
            MusicDrawing.RawText(sb, text, (float)Math.Round(center.X - w / 2), center.Y - 7, Color.White * alpha, 0.5f);
        }
        /// <summary>Chips in a short form: 950, 1.2k, 3.5M.</summary>
        static string Short(long chips) {
            if (chips >= 1000000) return (chips / 100000 / 10d).ToString("0.#") + "M";
            if (chips < 1000) return chips.ToString();
            return (chips / 100 / 10d).ToString("0.#") + "k";
        }
        // --- horse races ---------------------------------------------
        static Texture2D HorseSheet(int kind) {
            if (_horses[kind] == null)
                _horses[kind] = Main.Assets.Request<Texture2D>("Images/Extra_" + (161 + kind), ReLogic.Content.AssetRequestMode.ImmediateLoad).Value;
            return _horses[kind];
        }
        static readonly Texture2D[] _horses = new Texture2D[3];
        /// <summary>The horses' coats, white being the sprite as drawn.</summary>
        static Color Coat(int horse) => horse < 3 ? Color.White
            : new[] { new Color(255, 214, 170), new Color(190, 200, 255), new Color(170, 150, 150) }[horse - 3];
        /// <summary>One horse from its sprite sheet, standing or running, its feet at the given point.</summary>
        static void DrawHorse(SpriteBatch sb, int horse, Vector2 feet, bool running, float scale) {
            var tex = HorseSheet(horse % 3);
            int frame = running ? 9 + (int)((Now * 13 + horse * 1.7) % 7) : 0;
            var src = new Rectangle(0, frame * 82, 126, 80);
            sb.Draw(tex, new Vector2((float)Math.Round(feet.X), (float)Math.Round(feet.Y)), new Rectangle?(src), Coat(horse), 0f, new Vector2(70, 76), scale, SpriteEffects.None, 0f);
        }
        /// <summary>The race's own clock; zero while the bets are open.</summary>
        static double RaceTime => BetsNet.Phase == BetsPhase.Betting ? 0 : Now - BetsNet.RunStart;
        /// <summary>
        /// Track on top, 262 px tall. Below it sit the 620 px field list, the players panel, and
        /// the last winners at the right.
        /// </summary>
        static void DrawHorses(SpriteBatch sb, Rectangle body) {
            var bar = new Rectangle(body.X, body.Bottom - 58, body.Width, 58);
            var track = new Rectangle(body.X, body.Y, body.Width, 262);
            DrawTrack(sb, track);
            var under = new Rectangle(body.X, track.Bottom + 4, body.Width, bar.Y - track.Bottom - 8);
            CasinoArt.Room(sb, under, 0f);
            int fieldWidth = 620;
            DrawField(sb, new Rectangle(under.X + 6, under.Y + 6, fieldWidth, under.Height - 12));
            var right = new Rectangle(under.X + fieldWidth + 14, under.Y + 6, under.Width - fieldWidth - 20, under.Height - 12);
            PlayersPanel(sb, new Rectangle(right.X, right.Y, right.Width, right.Height - 92));
            DrawWinners(sb, new Rectangle(right.X, right.Bottom - 84, right.Width, 84));
            SharedBar(sb, bar, "Start the race", "They run now");
        }
        /// <summary>
        /// The camera follows the leader so it sits two-thirds of the way across. It stops 110 px
        /// past the finish and never moves left of -120. On a 900 px track with the leader halfway,
        /// look = 1500 - 594 = 906.
        /// </summary>
        static void DrawTrack(SpriteBatch sb, Rectangle r) {
            HorseRace race = BetsNet.Race;
            double now = RaceTime;
            bool racing = BetsNet.Phase != BetsPhase.Betting && race?.Order != null;
            float leader = 0;
            if (racing) for (int h = 0; h < 6; h++) leader = Math.Max(leader, (float)race.Position(h, now));
            float look = Math.Min(leader * TrackLength - r.Width * 0.66f, TrackLength + 110 - r.Width * 0.66f);
            look = Math.Max(-120, look);
            int sky = 58;
            GameArt.Gradient(sb, new Rectangle(r.X, r.Y, r.Width, sky + 40), new Color(96, 170, 236), new Color(190, 226, 246));
            GameArt.Sharp(sb);
            // Parallax: hills scroll at 0.15 of the camera, stands at 0.5, and the rail at full
            // speed.
            Strip(sb, Hills, new Rectangle(r.X, r.Y + 12, r.Width, 64), look * 0.15f);
            Strip(sb, Stands, new Rectangle(r.X, r.Y + 34, r.Width, 96), look * 0.5f);
            int top = r.Y + 130;
            GameArt.Smooth(sb);
            MusicDrawing.Fill(sb, new Rectangle(r.X, top, r.Width, r.Bottom - top), new Color(84, 168, 86));
            // Alternating 120 px grass stripes, wrapped into range the same way `Strip` wraps its
            // offset.
            float stripe = 120, shift = -((look % (stripe * 2) + stripe * 2) % (stripe * 2));
            for (; shift < r.Width; shift += stripe * 2) {
                int from = Math.Max(0, (int)shift), to = Math.Min(r.Width, (int)(shift + stripe));
                if (to > from) MusicDrawing.Fill(sb, new Rectangle(r.X + from, top, to - from, r.Bottom - top), new Color(74, 154, 78));
            }
            GameArt.Sharp(sb);
            Strip(sb, Rail, new Rectangle(r.X, top - 12, r.Width, 20), look);
            // Screen x of the finish. The checkered band is two columns of 8 px squares
            // alternating by row, drawn only when within 40 px of the view.
            float finish = TrackLength - look;
            if (finish > -40 && finish < r.Width + 40) {
                for (int y = top + 6; y < r.Bottom; y += 8) for (int s = 0; s < 2; s++) {
                    var cell = new Rectangle(r.X + (int)finish + s * 8, y, 8, 8);
                    if (cell.X >= r.X && cell.Right <= r.Right) MusicDrawing.Fill(sb,
                        new Rectangle(cell.X, Math.Min(cell.Y, r.Bottom - 8), 8, Math.Min(8, r.Bottom - cell.Y)),
                        ((y / 8 + s) % 2 == 0) ? Color.White : new Color(24, 24, 30));
                }
                Px(sb, Post, new Vector2(r.X + finish - 4, top - 66), 1f, null);
                Px(sb, Flag, new Vector2(r.X + finish + 10, top - 66), 1f, null);
            }
            if (race != null) {
                // The starting gate stands at world x 0 in each lane and is drawn only while the
                // camera is near the start.
                float gate = 0 - look;
                for (int h = 0; h < 6; h++) {
                    // Lanes are 19 px apart, starting 26 px below the grass edge.
                    float y = top + 26 + h * 19;
                    float x = (racing ? (float)race.Position(h, now) * TrackLength : 0) - look;
                    if (gate + 40 > -30) Px(sb, Gate, new Vector2(r.X + gate + 30, y - 66), 1f, null);
                    if (x > -90 && x < r.Width + 90) {
                        // Horses keep their running frames until 1.045 of the course, slightly
                        // past the line, then stand.
                        DrawHorse(sb, h, new Vector2(r.X + x, y), racing && (float)race.Position(h, now) < 1.045f, 0.8f);
                        CasinoArt.Seated(sb, CasinoArt.Bot(h * 3), new Vector2(r.X + x - 12, y - 24), true, 0.8f, CasinoWindow.Resume);
                        GameArt.Sharp(sb);
                    }
                }
                GameArt.Smooth(sb);
                // Silks are drawn in a second pass so no horse or rider in a lower lane covers a
                // number.
                for (int h = 0; h < 6; h++) {
                    float y = top + 26 + h * 19;
                    float x = (racing ? (float)race.Position(h, now) * TrackLength : 0) - look;
                    if (x > -30 && x < r.Width + 30) Saddle(sb, h, new Vector2(r.X + x - 14, y - 28));
                }
            }
            GameArt.Smooth(sb);
            GameArt.Frame(sb, r, PanelEdge, 2);
            TrackMap(sb, new Rectangle(r.X + 12, r.Y + 8, r.Width - 24, 22), race, now, racing);
            // The podium shows in the result phase once the finish order exists; while betting, a
            // prompt box shows instead.
            if (BetsNet.Phase == BetsPhase.Result && race?.Order != null)
                Podium(sb, new Vector2(r.Center.X, r.Y + 96), race);
            else if (BetsNet.Phase == BetsPhase.Betting) {
                string waiting = L10n.T(BetsNet.Waiting ? "Finding the table..." : "Place your bets");
                float w = MusicDrawing.Measure(waiting, 1f);
                var box = new Rectangle((int)(r.Center.X - w / 2f - 20f), r.Y + 40, (int)w + 40, 36);
                GameOverlay.MenuPanel(sb, box, new Color(20, 24, 48) * 0.92f, Gold);
                MusicDrawing.RawText(sb, waiting, box.X + 20, box.Y + 8, Gold, 1f);
            }
            ResultBanner(sb, new Vector2(r.X + r.Width / 2, r.Bottom - 30));
        }
        /// <summary>A horse's silk with its number on it.</summary>
        static void Saddle(SpriteBatch sb, int horse, Vector2 center) {
            var silk = HorseRace.Silks[horse];
            var color = new Color((int)silk.Item1, (int)silk.Item2, (int)silk.Item3);
            var r = new Rectangle((int)center.X - 10, (int)center.Y - 9, 20, 18);
            MusicDrawing.Fill(sb, r, new Color(12, 12, 20));
            MusicDrawing.Fill(sb, new Rectangle(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2), color);
            string number = (horse + 1).ToString();
            MusicDrawing.RawText(sb, number, r.Center.X - MusicDrawing.Measure(number, 0.6f) / 2f, r.Y + 1, Color.White, 0.6f);
        }
        /// <summary>The whole course as one line, with every runner on it while the race runs.</summary>
        static void TrackMap(SpriteBatch sb, Rectangle r, HorseRace race, double now, bool racing) {
            if (!racing || race == null || BetsNet.Phase != BetsPhase.Running) return;
            var line = new Rectangle(r.X + 12, r.Y + 9, r.Width - 24, 4);
            MusicDrawing.Fill(sb, new Rectangle(line.X - 1, line.Y - 1, line.Width + 2, line.Height + 2), new Color(12, 12, 20) * 0.8f);
            MusicDrawing.Fill(sb, line, Cream * 0.9f);
            foreach (int h in race.Standing(now).AsEnumerable().Reverse()) {
                float at = Math.Min(1, (float)race.Position(h, now));
                Saddle(sb, h, new Vector2(line.X + at * line.Width, line.Y + 2));
            }
        }
        /// <summary>
        /// Shows the first three finishers with a medal item each, their names, and their win odds;
        /// the winner's name is gold.
        /// </summary>
        static void Podium(SpriteBatch sb, Vector2 center, HorseRace race) {
            var panel = new Rectangle((int)center.X - 250, (int)center.Y - 60, 500, 120);
            GameOverlay.MenuPanel(sb, panel, new Color(20, 24, 48) * 0.95f, Gold);
            int[] medals = { 4601, 4600, 4599 };
            for (int p = 0; p < 3; p++) {
                int horse = race.Order[p];
                int cell = panel.X + 14 + p * 160;
                GameArt.Sharp(sb);
                var tex = ItemTexture(medals[p], out Rectangle frame);
                sb.Draw(tex, new Vector2(cell + 54, panel.Y + 10), new Rectangle?(frame), Color.White, 0f, Vector2.Zero, 1.3f, SpriteEffects.None, 0f);
                GameArt.Smooth(sb);
                Saddle(sb, horse, new Vector2(cell + 24, panel.Y + 34));
                string name = L10n.T(HorseRace.Names[horse]);
                float width = Math.Min(150f, MusicDrawing.Measure(name, 0.64f));
                MusicDrawing.RawText(sb, name, cell + 72f - width / 2f, panel.Y + 66, p == 0 ? Gold : Cream, 0.64f, 150);
                string odds = "x" + race.OddsWin[horse].ToString("0.0");
                MusicDrawing.RawText(sb, odds, cell + 72f - MusicDrawing.Measure(odds, 0.6f) / 2f, panel.Y + 88, Muted, 0.6f);
            }
        }
        /// <summary>The runners: silk, chance, place while running, and the odds to stake on.</summary>
        static void DrawField(SpriteBatch sb, Rectangle r) {
            GameOverlay.MenuPanel(sb, r, Panel * 0.95f, PanelEdge);
            HorseRace race = BetsNet.Race;
            if (race == null) { MusicDrawing.RawText(sb, L10n.T("Finding the table..."), r.X + 14, r.Y + 12, Muted, 0.7f); return; }
            int winX = r.Right - 216, placeX = r.Right - 112;
            int y = r.Y + 8;
            MusicDrawing.RawText(sb, L10n.T("Horse"), r.X + 44, y, Muted, 0.6f);
            MusicDrawing.RawText(sb, L10n.T("Chance"), r.X + 246, y, Muted, 0.6f);
            MusicDrawing.RawText(sb, L10n.T("To win"), winX + 10, y, Gold, 0.6f);
            MusicDrawing.RawText(sb, L10n.T("First two"), placeX + 8, y, Gold, 0.6f);
            y += 22;
            int row = Math.Max(24, (r.Bottom - y - 8) / 6);
            // Standings are only computed while running, so the place column is empty otherwise.
            int[] order = (BetsNet.Phase == BetsPhase.Running && race.Order != null) ? race.Standing(RaceTime) : null;
            for (int h = 0; h < 6; h++) {
                var lane = new Rectangle(r.X + 8, y, r.Width - 16, row - 3);
                MusicDrawing.Fill(sb, lane, new Color(14, 16, 34) * 0.75f);
                Saddle(sb, h, new Vector2(lane.X + 18, lane.Center.Y));
                MusicDrawing.RawText(sb, L10n.T(HorseRace.Names[h]), r.X + 44, lane.Y + 3, Cream, 0.68f, 190);
                var bar = new Rectangle(r.X + 246, lane.Center.Y - 3, 90, 6);
                MusicDrawing.Fill(sb, bar, Color.Black * 0.5f);
                MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, (int)(bar.Width * Math.Min(1, race.Chance[h] * 2.2)), bar.Height),
                    Color.Lerp(CasinoArt.SoftRed, CasinoArt.SoftGreen, (float)Math.Min(1, race.Chance[h] * 2.5)));
                if (order != null) MusicDrawing.RawText(sb, "#" + (Array.IndexOf(order, h) + 1), r.X + 346, lane.Y + 3, Gold, 0.64f);
                OddsCell(sb, new Rectangle(winX, lane.Y + 1, 98, lane.Height - 2), h, 0, race.OddsWin[h]);
                OddsCell(sb, new Rectangle(placeX, lane.Y + 1, 98, lane.Height - 2), h, 1, race.OddsTopTwo[h]);
                y += row;
            }
        }
        /// <summary>Odds you can stake on, and what is staked on them.</summary>
        static void OddsCell(SpriteBatch sb, Rectangle r, int horse, int kind, double odds) {
            var key = HorseRace.Key(horse, kind);
            bool hover = BetsNet.CanBet && MusicPlayerWindow.MouseIn(r);
            BetsNet.Mine.TryGetValue(key, out int mine);
            int theirs = BetsNet.Others.Values.Sum(o => o.TryGetValue(key, out int v) ? v : 0);
            bool won = BetsNet.Phase == BetsPhase.Result && BetsNet.Race?.Order != null &&
                       (BetsNet.Race.Order[0] == horse || (kind == 1 && BetsNet.Race.Order[1] == horse));
            GameOverlay.MenuPanel(sb, r, mine > 0 ? new Color(120, 84, 22) : hover ? new Color(60, 70, 130) : new Color(36, 42, 84),
                won ? CasinoArt.SoftGreen : hover ? Gold : PanelEdge);
            string label = "x" + odds.ToString("0.0");
            MusicDrawing.RawText(sb, label, r.X + 8, r.Y + 2, Color.White, 0.66f);
            string staked = mine > 0 ? Short(mine) : theirs > 0 ? Short(theirs) : "";
            if (staked.Length > 0) MusicDrawing.RawText(sb, staked, r.Right - 7 - MusicDrawing.Measure(staked, 0.58f), r.Y + 3, mine > 0 ? Gold : Muted, 0.58f);
            if (hover) {
                MusicDrawing.Hover("bets:horse:" + key, L10n.F("Each chip gives back {0}", odds.ToString("0.0")));
                if (MusicPlayerWindow.Clicked) { MusicPlayerWindow.Clicked = false; BetsNet.Place(key, BetsLimits.Chips[_chip]); }
                else if (MusicPlayerWindow.RightClicked) BetsNet.Remove(key);
            }
        }
        /// <summary>
        /// Up to ten recent winners as silks 26 px apart, stopping early at the panel's edge.
        /// </summary>
        static void DrawWinners(SpriteBatch sb, Rectangle r) {
            GameOverlay.MenuPanel(sb, r, Panel * 0.94f, PanelEdge);
            MusicDrawing.RawText(sb, L10n.T("Last winners"), r.X + 12, r.Y + 8, Gold, 0.66f);
            int cx = r.X + 24;
            foreach (int h in BetsNet.History.Take(10)) {
                if (cx + 12 > r.Right) break;
                Saddle(sb, h, new Vector2(cx, r.Y + 50));
                cx += 26;
            }
            if (BetsNet.History.Count == 0) MusicDrawing.RawText(sb, L10n.T("None yet"), r.X + 12, r.Y + 36, Muted, 0.62f);
        }

        // --- shared --------------------------------------------------
        /// <summary>The chips to bet with; returns where the row ends.</summary>
        static int ChipPicker(SpriteBatch sb, int x, int y) {
            GameArt.Sharp(sb);
            for (int i = 0; i < BetsLimits.Chips.Length; i++) {
                int amount = BetsLimits.Chips[i];
                var cell = new Rectangle(x, y, 38, 38);
                bool hover = MusicPlayerWindow.MouseIn(cell), on = i == _chip;
                if (on) MusicDrawing.Fill(sb, new Rectangle(cell.X + 3, cell.Bottom + 1, cell.Width - 6, 3), Gold);
                CasinoArt.Chip(sb, new Vector2(cell.Center.X, cell.Center.Y - (on || hover ? 2 : 0)), CasinoArt.ChipFor(amount), on ? 2.05f : 1.8f, 1f);
                if (hover) {
                    MusicDrawing.Hover("bets:chip:" + i, L10n.F("Bet {0} at a time", amount.ToString("N0")));
                    if (MusicPlayerWindow.Clicked) { MusicPlayerWindow.Clicked = false; _chip = i; SoundEngine.PlaySound(SoundID.MenuTick); }
                }
                x += 42;
            }
            GameArt.Smooth(sb);
            return x;
        }
        /// <summary>
        /// Shared table bar. Undo, Clear and Repeat only work while betting and when there is
        /// something to act on. The right-hand slot shows a start button when no countdown is
        /// running (`SecondsLeft` &lt; 0), a countdown while one is, and a status line after
        /// betting closes.
        /// </summary>
        static void SharedBar(SpriteBatch sb, Rectangle bar, string goLabel, string goTip) {
            GameOverlay.MenuPanel(sb, bar, new Color(28, 32, 62) * 0.97f, PanelEdge);
            int bx = ChipPicker(sb, bar.X + 12, bar.Y + 8) + 8, by = bar.Y + 12;
            bool betting = BetsNet.CanBet;
            if (CasinoArt.Button(sb, "bets:undo", new Rectangle(bx, by, 74, 34), "Undo", PlainButton,
                    "Takes back the last chips you put", betting && BetsNet.Mine.Count > 0)) BetsNet.Undo();
            bx += 80;
            if (CasinoArt.Button(sb, "bets:clear", new Rectangle(bx, by, 74, 34), "Clear", PlainButton,
                    "All your chips back", betting && BetsNet.Mine.Count > 0)) BetsNet.ClearBets();
            bx += 80;
            if (CasinoArt.Button(sb, "bets:repeat", new Rectangle(bx, by, 84, 34), "Repeat", PlainButton,
                    "The same bets as last round", betting && BetsNet.Last.Count > 0)) BetsNet.Repeat();
            bx += 96;
            long staked = BetsNet.Staked;
            MusicDrawing.RawText(sb, staked > 0 ? L10n.F("Bet: {0}", staked.ToString("N0")) : L10n.T("No bets yet"), bx, by + 7, staked > 0 ? Gold : Muted, 0.7f, bar.Right - bx - 200);
            var go = new Rectangle(bar.Right - 180, bar.Y + 10, 168, 38);
            // While still finding the table, the right-hand slot stays empty.
            if (BetsNet.Waiting) return;
            if (BetsNet.Phase == BetsPhase.Betting && BetsNet.SecondsLeft < 0) {
                // The start button is passed whether this client hosts the table and whether
                // anything is staked.
                if (CasinoArt.Button(sb, "bets:go", go, goLabel, GoldButton, goTip, BetsNet.Hosting, staked > 0))
                    BetsNet.Go();
            } else if (BetsNet.Phase == BetsPhase.Betting) {
                // Rounds the countdown up: 4.2 s left reads 5, and it turns red at 5 or below.
                int left = (int)Math.Ceiling(BetsNet.SecondsLeft);
                GameOverlay.MenuPanel(sb, go, new Color(12, 12, 24), new Color(8, 8, 16));
                string text = L10n.F("{0} s to bet", left);
                float w = MusicDrawing.Measure(text, 0.76f);
                MusicDrawing.RawText(sb, text, go.Center.X - w / 2, go.Y + 9, left <= 5 ? CasinoArt.SoftRed : Gold, 0.76f);
            } else {
                GameOverlay.MenuPanel(sb, go, new Color(12, 12, 24), new Color(8, 8, 16));
                string text = L10n.T(BetsNet.Phase == BetsPhase.Result ? "Next round soon" : "No more bets");
                float w = MusicDrawing.Measure(text, 0.76f);
                MusicDrawing.RawText(sb, text, go.Center.X - w / 2, go.Y + 9, Muted, 0.76f);
            }
        }
        /// <summary>Who is at the table and what they have down, the host first.</summary>
        static void PlayersPanel(SpriteBatch sb, Rectangle r) {
            GameOverlay.MenuPanel(sb, r, Panel * 0.94f, PanelEdge);
            MusicDrawing.RawText(sb, L10n.T("At the table"), r.X + 12, r.Y + 8, Gold, 0.66f);
            int y = r.Y + 30;
            var players = new List<int> { BetsNet.Me };
            if (!BetsNet.Hosting && BetsNet.Host >= 0) players.Add(BetsNet.Host);
            players.AddRange(BetsNet.Members.Where(p => !players.Contains(p)));
            foreach (int p in players) {
                if (y + 18 > r.Bottom - 4) break;
                long staked = p == BetsNet.Me ? BetsNet.Staked :
                    (BetsNet.Others.TryGetValue(p, out var chips) ? chips.Values.Sum(v => (long)v) : 0);
                string amount = staked > 0 ? staked.ToString("N0") : "-";
                MusicDrawing.RawText(sb, GameLobby.Name(p), r.X + 12, y, p == BetsNet.Me ? MusicPlayerWindow.AccentColor : Cream * 0.86f, 0.62f, r.Width - 84);
                MusicDrawing.RawText(sb, amount, r.Right - 12 - MusicDrawing.Measure(amount, 0.62f), y, staked > 0 ? Gold : Muted, 0.62f);
                y += 19;
            }
        }
        /// <summary>What the round did for your own stake.</summary>
        static void ResultBanner(SpriteBatch sb, Vector2 center) {
            if (BetsNet.Phase != BetsPhase.Result || BetsNet.LastStake <= 0) return;
            long net = BetsNet.LastPayout - BetsNet.LastStake;
            string text = net > 0 ? L10n.F("You won {0}", net.ToString("N0")) : net == 0 ? L10n.T("You got your bet back") : L10n.F("You lost {0}", (-net).ToString("N0"));
            Color color = net > 0 ? Gold : net == 0 ? Cream : CasinoArt.SoftRed;
            float w = MusicDrawing.Measure(text, 0.92f);
            var r = new Rectangle((int)(center.X - w / 2 - 22), (int)center.Y - 18, (int)w + 44, 36);
            GameOverlay.MenuPanel(sb, r, new Color(70, 44, 18) * 0.96f, color);
            MusicDrawing.RawText(sb, text, r.X + 22, r.Y + 8, color, 0.92f);
        }

        // --- test helpers --------------------------------------------
        /// <summary>Runs one test command and reports the state it leaves.</summary>
        internal static string Test(string what) {
            var words = what.Split(' ');
            switch (words[0]) {
                case "lobby": OpenLobby(); break;
                // "jackpot" sets each reel one cell before the first 8 on its strip, then
                // evaluates and sets the win display directly. It skips the wallet and the tick.
                case "slots": OpenGame(CasinoGame.Slots); if (words.Length > 1 && words[1] == "spin") Spin(); if (words.Length > 1 && words[1] == "jackpot") { _stops = new[] { Array.IndexOf(Slots.Strips[0], 8) - 1, Array.IndexOf(Slots.Strips[1], 8) - 1, Array.IndexOf(Slots.Strips[2], 8) - 1 }; _wins = Slots.Evaluate(_stops); _lastWin = _wins.Sum(w => (long)w.Pay * (SlotBet / 5)); _winAt = Now; } break;
                case "roulette":
                    OpenGame(CasinoGame.Roulette);
                    // Places a spread of sample bets: red, a straight, a split, a corner and the
                    // second dozen.
                    if (words.Length > 1 && words[1] == "bet") { BetsNet.Place(Roulette.Red, 100); BetsNet.Place(Roulette.Of(17), 50); BetsNet.Place(Roulette.Of(20, 23), 50); BetsNet.Place(Roulette.Of(25, 26, 28, 29), 500); BetsNet.Place(Roulette.Dozen(1), 100); }
                    if (words.Length > 1 && words[1] == "go") BetsNet.Go();
                    break;
                case "horses":
                    OpenGame(CasinoGame.Horses);
                    if (words.Length > 1 && words[1] == "bet") { BetsNet.Place(HorseRace.Key(1, 0), 100); BetsNet.Place(HorseRace.Key(4, 1), 500); }
                    if (words.Length > 1 && words[1] == "go") BetsNet.Go();
                    break;
                case "leave": BackToLobby(); break;
                case "state": return "at " + BetsNet.AtTable + " " + BetsNet.Game + " table " + BetsNet.TableId + " host " + BetsNet.Host + " hosting " + BetsNet.Hosting + " members " + string.Join(",", BetsNet.Members) + " round " + BetsNet.Round + " " + BetsNet.Phase + " left " + BetsNet.SecondsLeft.ToString("0.0") + " outcome " + BetsNet.Outcome + " mine " + BetsNet.Staked + " others " + BetsNet.Others.Count + " history " + string.Join(",", BetsNet.History) + " ads " + BetsNet.Ads.Count + " line " + CasinoNews.LastLine;
                case "click": return CasinoNews.TestClick();
                case "win": CasinoNews.Won(CasinoGame.Poker, 8290, 0); break;
                case "cards": return "at " + CasinoNet.AtTable + " " + CasinoNet.Game + " host " + CasinoNet.Host + " hosting " + CasinoNet.Hosting + " ads " + CasinoNet.Ads.Count;
                case "leavecards": CasinoNet.Close(false); break;
                case "poker":
                    CasinoNet.HostPoker(50, 5000, 1, true);
                    CasinoWindow.OpenCards();
                    break;
                // What the games pay over a long run.
                case "rtp": return "slots return " + Slots.ReturnRate().ToString("0.0000") + "; " + TestRoulette() + "; " + TestRaces();
            }
            return BetsNet.Phase + " " + BetsNet.Outcome + " free " + CasinoWallet.Free;
        }
        /// <summary>
        /// Averages the chips returned per chip staked over all 37 outcomes for eight kinds of bet,
        /// each kind weighted equally.
        /// </summary>
        static string TestRoulette() {
            double back = 0;
            ulong[] bets = { Roulette.Of(17), Roulette.Of(1, 2), Roulette.Of(1, 2, 3), Roulette.Of(1, 2, 4, 5), Roulette.Red, Roulette.Dozen(0), Roulette.Column(2), Roulette.Even };
            foreach (var bet in bets) for (int n = 0; n <= 36; n++) back += Roulette.Payout(bet, 1, n);
            return "roulette return " + (back / (37 * bets.Length)).ToString("0.0000");
        }
        /// <summary>Long runs of races: what the bets return, and whether the standing late in the race matches the finish.</summary>
        static string TestRaces() {
            var rng = new Random(5);
            double win = 0, place = 0;
            var count = new int[6];
            const int rounds = 40000;
            bool matches = true;
            for (int i = 0; i < rounds; i++) {
                var race = new HorseRace(rng.Next()); race.Run(rng.Next());
                int h = rng.Next(6);
                win += race.Payout(HorseRace.Key(h, 0), 100) / 100.0;
                place += race.Payout(HorseRace.Key(h, 1), 100) / 100.0;
                count[race.Order[0]]++;
                if (i < 300 && race.Standing(31.200000000000003)[0] != race.Order[0]) matches = false;
            }
            return "race return win " + (win / rounds).ToString("0.000") + " top two " + (place / rounds).ToString("0.000") + " finish matches " + matches;
        }
    }
}
