/*
 * Runs a single-player Tetris window inside the game's overlay, built around one TetrisField and a
 * four-state machine (Idle, Playing, Paused, Over). Ensure registers a floating surface with
 * MusicPlayerWindow once, and that surface calls Draw while the window is open outside the main
 * menu. Update handles music, focus and pausing, steps the field, and calls Finish when the field
 * reports Over, which submits the score. Draw lays out the card and reacts to clicks that change
 * focus and state. Update and Draw share state only through the static fields at the end of the
 * class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.ID;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameInput;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Games.Support;
using IxbeLia.Identity;
using IxbeLia.Music;
namespace IxbeLia.Games;

public static class Tetris
{
    /// <summary>
    /// Read only by NewGame when it builds a field, so a change made mid-game takes effect from the
    /// next game.
    /// </summary>
    [Setting("TetrisSpeed", Min = 0, Max = 2)]
    public static int Speed = 1;

    /// <summary>
    /// Values line up by index with Labels, and Get/Set read and write Speed directly.
    /// </summary>
    public static readonly GameOption SpeedOption = new()
    {
        Name = "Speed",
        Hint = "How fast pieces fall at the start and how soon it speeds up.",
        Labels = ["Slow", "Normal", "Fast"],
        Values = [0, 1, 2],
        Get = () => Speed,
        Set = v => Speed = v
    };

    public static bool IsOpen => _open;
    public static bool Playing => _open && !_minimized && _state == State.Playing && !Main.gameMenu;
    /// <summary>
    /// Music stays on while a TetrisBattle is active, even when this window is closed or paused.
    /// </summary>
    public static bool MusicOn => TetrisMusic.Enabled && (Playing || TetrisBattle.Active != null);

    public static void Open()
    {
        // Opening from the main menu is ignored, because Update would immediately close the window
        // there anyway.
        if (Main.gameMenu) return;
        Ensure();
        // Counts a play only when the window goes from closed to open, so calling Open again while
        // it is open does not count twice.
        if (!_open)
            GamePlays.Count(GamePlays.Tetris);
        _open = true;
        _minimized = false;
        MusicPlayerWindow.BringSurfaceToFront(_panel.Layer);
    }
    public static void Close()
    {
        // Closing during play or pause ends the game so its score is submitted. Idle and Over skip
        // Finish.
        if (_state == State.Playing || _state == State.Paused) Finish();
        _open = false;
        _focused = false;
    }

    private static readonly GameOverlay.Panel _panel = new() { Layer = "games:tetris" };

    // ---- lifecycle ---- //
    private static void Ensure()
    {
        // _registered keeps the surface and the MediaFocus delegate from being added more than
        // once.
        if (_registered) return;
        _registered = true;
        // The delegate reads MusicOn each time it is called, so it follows later state changes.
        MediaFocus.GamePlaying = () => MusicOn;
        MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
        {
            Layer = _panel.Layer,
            Shown = () => _open && !Main.gameMenu,
            ScreenRect = () => _panel.ScreenRect,
            Draw = Draw
        });
    }
    private static void NewGame()
    {
        // The old field stays in place until this point, so the last score remains visible on the
        // game-over overlay.
        _field = new TetrisField(Speed);
        _field.Start();
        _newBest = false;
        _state = State.Playing;
        // Focus is taken at once so keys go to the new game without an extra click.
        _focused = true;
        TetrisMusic.Restart();
        SoundEngine.PlaySound(SoundID.MenuOpen);
    }
    private static void Finish()
    {
        // Makes Finish idempotent, so a Close after the game has ended does not submit the score
        // again.
        if (_state == State.Over) return;
        _state = State.Over;
        // Timestamp that drives the delayed fade and slide-in of the game-over card in
        // DrawOverlay.
        _overAt = GameArt.Now;
        // Submit's result decides both the sound and the "New best!" line on the overlay.
        _newBest = Scores.Submit((byte)Core.Net.ScoreGame.Tetris, _field.Score);
        if (_newBest) SoundEngine.PlaySound(SoundID.AchievementComplete);
        else SoundEngine.PlaySound(SoundID.PlayerKilled);
    }

    public static void Update()
    {
        // Also called here, so the music hook and surface exist even if Open has never run.
        Ensure();
        var battle = TetrisBattle.Active;
        // Music runs before the _open check so battle music keeps its level with the window
        // closed. The level comes from the battle if one is active, otherwise from the local
        // field.
        TetrisMusic.Update(MusicOn, battle != null ? battle.Level : _field.Level);
        if (!_open) return;
        // Going back to the main menu drops the game without Finish, so no score is submitted and
        // the state resets to Idle.
        if (Main.gameMenu) { _open = false; _state = State.Idle; return; }

        bool mouse = Main.mouseLeft;
        // Only a fresh press outside the panel removes focus. Holding the button after clicking
        // inside does not.
        if (mouse && !_prevMouse && !_panel.ScreenRect.Contains(Main.mouseX, Main.mouseY))
            _focused = false;
        _prevMouse = mouse;

        var keys = Main.keyState;
        // Chat, sign or chest editing, a window without focus, or a minimized panel all withhold
        // game input.
        bool wantGame = _focused && Main.hasFocus && !Main.drawingPlayerChat
                      && !Main.editSign && !Main.editChest && !_minimized;
        // Losing input pauses automatically. P only toggles between Playing and Paused on a
        // key-down edge, and leaves Idle and Over unchanged. When the game has just auto-paused,
        // the P check is skipped for that tick.
        if (_state == State.Playing && !wantGame) _state = State.Paused;
        else if (wantGame && keys.IsKeyDown(Keys.P) && !_prevKeys.IsKeyDown(Keys.P))
            _state = _state == State.Playing ? State.Paused : _state == State.Paused ? State.Playing : _state;

        if (_state == State.Playing)
        {
            // The field gets both key states so it can tell new presses from held keys.
            _field.Step(keys, _prevKeys, wantGame);
            // Checked right after the step so Finish records the final score.
            if (_field.Over) Finish();
        }
        // Updated on every open tick in any state, so a key held during a pause does not count as
        // a fresh press later.
        _prevKeys = keys;
    }

    // ---- drawing ---- //
    private const int Side = 116;
    private const int HeaderH = 46;
    /// <summary>
    /// Size 0 gives 18, size 2 gives 26, and any other value gives 22.
    /// </summary>
    private static int CellSize => GameOverlay.Size == 0 ? 18 : GameOverlay.Size == 2 ? 26 : 22;

    private static void Draw(SpriteBatch sb, int screenW, int screenH)
    {
        int cell = CellSize;
        int boardW = TetrisField.Cols * cell;
        int boardH = TetrisField.Rows * cell;
        // Two side columns plus gaps and padding: 116 + 10 + boardW + 10 + 116 + 24 = boardW +
        // 276.
        int cardW = Side + 10 + boardW + 10 + Side + 24;

        if (_minimized)
        {
            // The minimized strip is 300x40 and shows the icon, the live score and a restore
            // button.
            var raw = GameOverlay.Place(_panel, 300, 40, screenW, screenH);
            GameOverlay.Window(sb, raw);
            DrawIcon(sb, new Rectangle(raw.X + 10, raw.Y + 9, 22, 22));
            MusicDrawing.RawText(sb, "Tetris  ·  " + _field.Score.ToString("N0"),
                raw.X + 40, raw.Y + 11, Color.White, 0.74f, raw.Width - 80);
            if (MusicDrawing.TextButton(sb, "tetris:restore", new Rectangle(raw.Right - 34, raw.Y + 9, 24, 22),
                    "+", MusicPlayerWindow.PanelColor, "Show", true))
                _minimized = false;
            // The drag area leaves out the right 40 pixels so the restore button stays clickable.
            GameOverlay.Drag(_panel, new Rectangle(raw.X, raw.Y, raw.Width - 40, raw.Height), screenW, screenH);
            return;
        }

        // Header 46, then the board, a 14-pixel gap and 26 pixels for the help line.
        int cardH = HeaderH + boardH + 14 + 26;
        var card = GameOverlay.Place(_panel, cardW, cardH, screenW, screenH);
        GameOverlay.Window(sb, card, HeaderH);
        GameOverlay.Grip(sb, card);
        // True means Close was clicked, and the state has changed, so nothing else is drawn this
        // frame.
        if (DrawHeader(sb, card)) return;

        int left = card.X + 12;
        var well = new Rectangle(left + Side + 10, card.Y + HeaderH, boardW, boardH);
        GameOverlay.MenuPanel(sb, new Rectangle(well.X - 6, well.Y - 6, well.Width + 12, well.Height + 12),
            new Color(14, 16, 34), _focused && _state == State.Playing ? Main.OurFavoriteColor * 0.8f : Color.Black);
        _field.DrawWell(sb, well, cell);
        // The larger of the stored best and the current score is shown, so the Best figure rises
        // live when the current run beats it.
        DrawHoldAndStats(sb, _field, new Rectangle(left, well.Y, Side, boardH), Math.Max(Scores.Best((byte)Core.Net.ScoreGame.Tetris), _field.Score));
        DrawRight(sb, new Rectangle(well.Right + 10, well.Y, Side, boardH));
        DrawOverlay(sb, well);
        if (_focused && _state == State.Playing)
        {
            // Set every frame of focused play so Terraria's input handling treats the keys as text
            // entry while the game uses them.
            PlayerInput.WritingText = true;
            Main.chatRelease = false;
        }
        Help(sb, card, well.Bottom + 12);
        // Runs after DrawOverlay, whose button clears Clicked, so a Start or Continue click is not
        // also handled as a board click. A board click focuses the game and resumes a paused one.
        if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(well))
        {
            MusicPlayerWindow.Clicked = false;
            _focused = true;
            if (_state == State.Paused) _state = State.Playing;
        }
        // A click elsewhere on the card only takes focus and does not resume.
        if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(card)) _focused = true;
        // The drag strip is the header minus its right 76 pixels, where the minimize and close
        // buttons sit.
        GameOverlay.Drag(_panel, new Rectangle(card.X, card.Y, card.Width - 76, HeaderH - 4), screenW, screenH);
    }

    public static void Help(SpriteBatch sb, Rectangle r, int y)
    {
        string t = L10n.T("Arrows/WASD move · Up rotate · Space drop · C hold · P pause");
        // The width is clamped to the text limit so the line stays centered inside the card even
        // when it is cut.
        float w = Math.Min(MusicDrawing.Measure(t, 0.6f), r.Width - 24);
        MusicDrawing.RawText(sb, t, r.X + (r.Width - w) / 2f, y, MusicPlayerWindow.MutedColor * 0.85f,
            0.6f, r.Width - 24);
    }

    public static void DrawIcon(SpriteBatch sb, Rectangle area)
    {
        // For a 30-pixel area, c = 10 and the rows sit at Y+5 and Y+15, so the shape fills Y+5 to
        // Y+25 and is centered vertically.
        int c = area.Width / 3;
        // A little stack: three on the top row, one below the middle.
        var cells = new[]
        {
            new Rectangle(area.X, area.Y + c / 2, c, c),
            new Rectangle(area.X + c, area.Y + c / 2, c, c),
            new Rectangle(area.X + 2 * c, area.Y + c / 2, c, c),
            new Rectangle(area.X + c, area.Y + c / 2 + c, c, c),
        };
        // Blocks are drawn between Sharp and Smooth. Keep the two calls paired.
        GameArt.Sharp(sb);
        foreach (var r in cells)
            TetrisField.Block(sb, (int)TetrisField.Kind.Orange, r, 1f);
        GameArt.Smooth(sb);
    }
    private static bool DrawHeader(SpriteBatch sb, Rectangle r)
    {
        DrawIcon(sb, new Rectangle(r.X + 12, r.Y + 8, 30, 30));
        MusicDrawing.RawText(sb, "Tetris", r.X + 50, r.Y + 9, MusicPlayerWindow.AccentColor, 0.86f);
        int best = Scores.Best((byte)Core.Net.ScoreGame.Tetris);
        // Rank and player count are shown only when best > 0. Otherwise a prompt is shown.
        int rank = Scores.RankOf((byte)Core.Net.ScoreGame.Tetris, ClientIdentity.Id);
        int of = Scores.Ranking((byte)Core.Net.ScoreGame.Tetris).Count;
        string line = best > 0 ? L10n.F("Your best {0}  ·  #{1} of {2}", best.ToString("N0"), rank, of)
                               : L10n.T("No score yet: play a game!");
        MusicDrawing.RawText(sb, line, r.X + 50, r.Y + 28, MusicPlayerWindow.MutedColor, 0.64f, r.Width - 140);
        if (MusicDrawing.TextButton(sb, "tetris:min", new Rectangle(r.Right - 66, r.Y + 11, 24, 22),
                "-", MusicPlayerWindow.PanelColor, "Minimize"))
        {
            _minimized = true;
            _focused = false;
        }
        // Returning true tells Draw to stop, since Close has already changed the state.
        if (MusicDrawing.BareIcon(sb, "tetris:close", new Rectangle(r.Right - 34, r.Y + 13, 17, 18),
                MusicDrawing.Tex($"Images/MapDeath"), null, "Close", Color.White))
        {
            Close();
            return true;
        }
        return false;
    }

    public static void DrawHoldAndStats(SpriteBatch sb, TetrisField field, Rectangle area, int best)
    {
        // The hold box is 92 pixels tall, and the held piece is dimmed to 0.4 while CanHold is
        // false.
        var hold = new Rectangle(area.X, area.Y, area.Width, 92);
        Box(sb, hold, "tetris::Hold");
        TetrisField.MiniPiece(sb, field.Hold, new Rectangle(hold.X + 8, hold.Y + 24, hold.Width - 16, hold.Height - 30),
            18, field.CanHold ? 1f : 0.4f);

        // Each Stat returns the next y: a 46-pixel box plus a 6-pixel gap. The Best row appears
        // only when best > 0.
        int y = hold.Bottom + 10;
        y = Stat(sb, area.X, y, area.Width, "Score", field.Score.ToString("N0"), Color.White, 0.95f);
        y = Stat(sb, area.X, y, area.Width, "Level", field.Level.ToString(), new Color(140, 220, 255), 0.85f);
        y = Stat(sb, area.X, y, area.Width, "Lines", field.Lines.ToString(), new Color(170, 230, 140), 0.85f);
        if (best > 0)
            Stat(sb, area.X, y, area.Width, "Best", best.ToString("N0"), MusicPlayerWindow.AccentColor, 0.85f);
    }
    private static int Stat(SpriteBatch sb, int x, int y, int width, string label, string value, Color color, float scale)
    {
        var box = new Rectangle(x, y, width, 46);
        MusicDrawing.Box(sb, box, MusicPlayerWindow.PanelDarkColor * 0.9f);
        MusicDrawing.Text(sb, label, box.X + 10, box.Y + 5, MusicPlayerWindow.MutedColor, 0.6f);
        MusicDrawing.RawText(sb, value, box.X + 10, box.Y + 20, color, scale, width - 16);
        return box.Bottom + 6;
    }

    public static void Box(SpriteBatch sb, Rectangle r, string title)
    {
        MusicDrawing.Box(sb, r, MusicPlayerWindow.PanelDarkColor * 0.9f);
        MusicDrawing.Text(sb, title, r.X + 10, r.Y + 5, MusicPlayerWindow.MutedColor, 0.62f);
    }

    public static Rectangle DrawNext(SpriteBatch sb, TetrisField field, Rectangle area, int count)
    {
        // The box is 176 pixels tall for three or more previews, otherwise 96. The first piece
        // uses 18-pixel cells in a 56-pixel slot. Later pieces use 13-pixel cells in 40-pixel
        // slots that start at +84 and step by 44. For example, i = 2 gives a top of Y+128, ending
        // at Y+168 inside 176.
        var back = new Rectangle(area.X, area.Y, area.Width, count >= 3 ? 176 : 96);
        Box(sb, back, "Next");
        // Stops at field.Next.Count, so a shorter queue draws fewer pieces.
        for (int i = 0; i < Math.Min(count, field.Next.Count); i++)
        {
            int cell = i == 0 ? 18 : 13;
            int top = i == 0 ? back.Y + 24 : back.Y + 84 + (i - 1) * 44;
            TetrisField.MiniPiece(sb, field.Next[i], new Rectangle(back.X, top, back.Width, i == 0 ? 56 : 40),
                cell, i == 0 ? 1f : 0.75f);
        }
        return back;
    }

    private static void DrawRight(SpriteBatch sb, Rectangle area)
    {
        var next = DrawNext(sb, _field, area, 3);
        // The top-players list fills whatever height remains below the Next box.
        DrawTop(sb, (byte)Core.Net.ScoreGame.Tetris, new Rectangle(area.X, next.Bottom + 10,
            area.Width, area.Bottom - next.Bottom - 10));
    }

    public static void DrawTop(SpriteBatch sb, byte game, Rectangle top5)
    {
        Box(sb, top5, "Top players");
        var list = Scores.Ranking(game);
        int y = top5.Y + 26;
        // Rows fit at 22 pixels each after a 30-pixel header, capped by the list length and
        // floored at zero. A height of 200 gives 170/22 = 7 rows.
        int rows = Math.Max(0, Math.Min(list.Count, (top5.Height - 30) / 22));
        for (int i = 0; i < rows; i++)
        {
            var s = list[i];
            // The local player's row is highlighted by matching ClientIdentity.Id.
            bool you = s.Id == ClientIdentity.Id;
            if (you) MusicDrawing.Fill(sb, new Rectangle(top5.X + 4, y - 2, top5.Width - 8, 21),
                MusicPlayerWindow.AccentColor * 0.15f);
            MusicDrawing.RawText(sb, (i + 1).ToString(), top5.X + 8, y, Medal(i), 0.66f);
            MusicDrawing.RawText(sb, s.Name, top5.X + 26, y, you ? MusicPlayerWindow.AccentColor : Color.White,
                0.6f, top5.Width - 32);
            MusicDrawing.RawText(sb, s.Score.ToString("N0"), top5.X + 26, y + 10,
                MusicPlayerWindow.MutedColor, 0.5f);
            y += 22;
        }
        if (list.Count == 0)
            MusicDrawing.Text(sb, "Nobody yet.", top5.X + 10, top5.Y + 28, MusicPlayerWindow.MutedColor,
                0.6f, top5.Width - 16);
    }

    /// <summary>
    /// Indexes 0 to 2 get medal colors, and every later index gets the same gray.
    /// </summary>
    public static Color Medal(int index) => index switch
    {
        0 => new Color(255, 214, 80), 1 => new Color(210, 220, 235),
        2 => new Color(230, 150, 90), _ => new Color(170, 180, 200)
    };

    private static void DrawOverlay(SpriteBatch sb, Rectangle well)
    {
        // No overlay is drawn during play.
        if (_state == State.Playing) return;
        // After a game over, the dim stays clear for 0.6 s, then grows to 0.35 by 1.0 s. Idle and
        // Paused use a fixed 0.45.
        MusicDrawing.Fill(sb, well, Color.Black * (_state == State.Over
            ? 0.35f * GameArt.Clamp01((GameArt.Now - _overAt - 0.6) / 0.4) : 0.45f));
        // The card waits until 0.9 s after the end, then slides up 30 pixels over 0.35 s with
        // EaseBack.
        if (_state == State.Over && GameArt.Now - _overAt < 0.9) return;
        float appear = _state == State.Over ? GameArt.EaseBack(GameArt.Clamp01((GameArt.Now - _overAt - 0.9) / 0.35)) : 1f;
        var card = new Rectangle(well.X + 12, well.Center.Y - 90 + (int)((1 - appear) * 30), well.Width - 24, 180);
        GameOverlay.Window(sb, card, 30);

        // The Idle title is passed through unlocalized.
        string title = _state == State.Idle ? "Tetris" : _state == State.Paused ? L10n.T("Paused") : L10n.T("Game over");
        var tc = _state == State.Over ? new Color(255, 140, 140) : MusicPlayerWindow.AccentColor;
        Title(sb, title, card, tc);

        int y = card.Y + 58;
        if (_state == State.Over)
        {
            Centered(sb, _field.Score.ToString("N0"), card, y, Color.White, 0.95f);
            int rank = Scores.RankOf((byte)Core.Net.ScoreGame.Tetris, ClientIdentity.Id);
            int of = Scores.Ranking((byte)Core.Net.ScoreGame.Tetris).Count;
            string line = _newBest ? L10n.F("New best!  #{0} of {1}", rank, of)
                                   : L10n.F("Best {0}  ·  #{1} of {2}", Scores.Best((byte)Core.Net.ScoreGame.Tetris).ToString("N0"), rank, of);
            Centered(sb, line, card, y + 26, _newBest ? new Color(255, 214, 80) : MusicPlayerWindow.MutedColor, 0.7f);
        }
        else
        {
            Centered(sb, _state == State.Paused ? L10n.T("Click the board or press P to go on.")
                : L10n.T("Clear lines with gemspark blocks."), card, y + 8,
                MusicPlayerWindow.MutedColor, 0.66f);
        }
        string label = _state == State.Paused ? "Continue" : _state == State.Over ? "Play again" : "Start";
        if (MusicDrawing.TextButton(sb, "tetris:play", new Rectangle(card.Center.X - 70, card.Bottom - 46, 140, 32), label,
                new Color(60, 140, 80)))
        {
            // Consumes the click so Draw's board-click check does not also act on it.
            MusicPlayerWindow.Clicked = false;
            // Paused resumes the current field. Idle and Over both start a new game.
            if (_state == State.Paused) { _state = State.Playing; _focused = true; }
            else NewGame();
        }
    }

    public static void Title(SpriteBatch sb, string title, Rectangle card, Color color)
    {
        const float scale = 0.6f;
        // The title is fitted to the card width at scale 0.6, then measured with the same font and
        // centered horizontally.
        string fit = MusicDrawing.FitBig(title, card.Width - 20, scale);
        var size = FontAssets.DeathText.Value.MeasureString(fit) * scale;
        Utils.DrawBorderStringBig(sb, fit, new Vector2(card.Center.X - size.X / 2f, card.Y + 12),
            color, scale);
    }
    public static void Centered(SpriteBatch sb, string text, Rectangle card, int y, Color color, float scale)
    {
        // Centering uses the clamped width, so long text starts at the card's inner edge.
        float w = Math.Min(MusicDrawing.Measure(text, scale), card.Width - 16);
        MusicDrawing.RawText(sb, text, card.Center.X - w / 2f, y, color, scale, card.Width - 16);
    }

    // ---- state ---- //
    private static TetrisField _field = new(1);
    private enum State { Idle, Playing, Paused, Over }
    /// <summary>
    /// Starts as Idle, the enum's first value.
    /// </summary>
    private static State _state;
    private static bool _newBest;
    private static double _overAt;
    private static bool _registered, _open, _minimized, _focused;
    /// <summary>
    /// Previous keyboard and mouse states are kept for the edge detection of P and of clicks
    /// outside the panel.
    /// </summary>
    private static KeyboardState _prevKeys;
    private static bool _prevMouse;
}
