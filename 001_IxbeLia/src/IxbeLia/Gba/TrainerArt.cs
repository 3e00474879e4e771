/*
 * Supplies the menu drawings: previews of the trainer built from the ROM, its walking animation,
 * indexed pictures, the Terraria character and small letter-based icons. Preview builds one
 * trainer at a time on a background task and hands the result to the main thread through a queued
 * action. It keeps at most twelve built previews, dropping the oldest first. Textures are cached
 * per result or per key, and the character is drawn from a clone stripped of equipment. PixelArt
 * scales a grid of letters uniformly into a rectangle and fills one rectangle per coloured cell.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Gba.Trainer;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Gba
{
    // The trainer sprites, cards and the character, drawn for the menus.
    public static class TrainerArt
    {
        /// <summary>
        /// Cached previews by key; _order records insertion order so the oldest entry is removed
        /// first.
        /// </summary>
        private static readonly Dictionary<string, TrainerResult> _previews = new Dictionary<string, TrainerResult>();
        private static readonly List<string> _order = new List<string>();
        /// <summary>
        /// Only one build runs at a time; _workingKey names the key of the latest build.
        /// </summary>
        private static Task _working;
        private static string _workingKey;
        /// <summary>
        /// Written by the background task when a build throws, and read by callers to show the
        /// failure.
        /// </summary>
        public static string PreviewError;

        // The trainer as the settings want it, built from the original ROM. Null while it is being
        // built or when building it failed (see PreviewError); the caller asks again.
        public static TrainerResult Preview(TrainerLook look, int body)
        {
            // The key includes the ROM code, so a different ROM never reuses a cached preview.
            string key = PokemonGame.RomCode + "|" + look.Key + "|" + body;
            TrainerResult r;
            if (_previews.TryGetValue(key, out r)) return r;
            // While any build is still running, the call returns null without starting a new one,
            // even for another key.
            if (_working != null && !_working.IsCompleted) return null;
            // A failed key is not retried until some other key has been asked for, because that
            // call replaces _workingKey and clears the error.
            if (_workingKey == key && PreviewError != null) return null;
            if (!PokemonGame.LoadRom()) { PreviewError = "Choose the ROM first."; return null; }
            PreviewError = null;
            _workingKey = key;
            byte[] rom = PokemonGame.OriginalRom;
            // body 1 selects the male sprite, 2 the female sprite, and any other value passes null
            // to the builder.
            bool? red = body == 1 ? true : body == 2 ? (bool?)false : null;
            _working = Task.Run(() =>
            {
                try
                {
                    TrainerResult made = TrainerBuilder.Build(rom, look, red);
                    // The cached result keeps no ROM bytes.
                    made.Rom = null;
                    // The cache is changed only on the main thread, so a finished preview shows up
                    // on a later call rather than this one.
                    Main.QueueMainThreadAction(() =>
                    {
                        _previews[key] = made;
                        _order.Add(key);
                        // Adding the 13th entry removes the oldest one.
                        if (_order.Count > 12) { _previews.Remove(_order[0]); _order.RemoveAt(0); }
                    });
                }
                catch (Exception ex) { PreviewError = ex.Message; ClientLog.LogException(ex); }
            });
            return null;
        }

        private static Texture2D Texture(int w, int h, Color[] px)
        {
            var tex = new Texture2D(Main.instance.GraphicsDevice, w, h);
            tex.SetData(px);
            return tex;
        }

        private static Color ToColor(Rgb c) { return new Color(c.R, c.G, c.B); }

        /// <summary>
        /// Keyed weakly on the result, so an entry goes away when its result is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<TrainerResult, Texture2D> _walkTex =
            new ConditionalWeakTable<TrainerResult, Texture2D>();
        /// <summary>
        /// Four frame indices per direction, cycled in turn. Directions 1 and 3 share frames and
        /// direction 3 is flipped when drawn. The highest index is 8, which is why Walk needs nine
        /// frames.
        /// </summary>
        private static readonly int[][] Walks = { new[] { 3, 0, 4, 0 }, new[] { 7, 2, 8, 2 }, new[] { 5, 1, 6, 1 }, new[] { 7, 2, 8, 2 } };

        // The first frames of the trainer side by side in one strip, 16 by 32 each.
        private static Texture2D WalkTexture(TrainerResult t)
        {
            Texture2D whole;
            if (_walkTex.TryGetValue(t, out whole) && !whole.IsDisposed) return whole;
            // At most 20 frames go into the strip.
            int steps = Math.Min(20, t.Frames.Count);
            // Row-major layout, 16 * steps pixels wide. With 20 steps, pixel (x 3, y 1) of step 2
            // lands at 1 * 320 + 32 + 3 = 355.
            var px = new Color[16 * steps * 32];
            for (int step = 0; step < steps; step++)
            {
                byte[,] f = t.Frames[step];
                for (int y = 0; y < 32 && y < f.GetLength(0); y++)
                    for (int x = 0; x < 16 && x < f.GetLength(1); x++)
                    {
                        byte i = f[y, x];
                        // Index 0 stays default Color, which is fully transparent.
                        if (i != 0) px[y * 16 * steps + step * 16 + x] = ToColor(t.Palette[i]);
                    }
            }
            whole = Texture(16 * steps, 32, px);
            // ConditionalWeakTable.Add throws when the key is already present, so an entry holding
            // a disposed texture is removed first.
            _walkTex.Remove(t);
            _walkTex.Add(t, whole);
            return whole;
        }

        // The trainer walking in place in a box, facing dir: four steps from the frames the ROM has.
        public static void Walk(SpriteBatch sb, TrainerResult t, Rectangle box, int dir,
            Action<SpriteBatch> sharp = null, Action<SpriteBatch> restore = null)
        {
            if (t?.Frames == null || t.Frames.Count < 9) return;
            Texture2D whole = WalkTexture(t);
            // The whole part of GameArt.Now * 6, modulo 4, picks the step.
            int s = Walks[dir][(int)(GameArt.Now * 6) % 4];
            // The top 4 rows of each frame are left out, so the drawn part is 16 by 28.
            var src = new Rectangle(s * 16, 4, 16, 28);
            // Whole-number scale of at least 1. For example, a 70 by 100 box gives min(4.375,
            // 3.57), floored to 3, so the sprite is drawn at 48 by 84.
            float k = Math.Max(1, (float)Math.Floor(Math.Min(box.Width / 16f, box.Height / 28f)));
            int w = (int)(16 * k), h = (int)(28 * k);
            // Centred, the feet on the bottom of the box.
            var r = new Rectangle(box.Center.X - w / 2, box.Bottom - h, w, h);
            // A shadow under the feet.
            GameArt.Disc(sb, new Vector2(r.Center.X, r.Bottom - k * 2), w * 0.9f, k * 5, Color.Black * 0.3f);
            (sharp ?? GameArt.Sharp)(sb);
            // Direction 3 reuses the frames of direction 1, mirrored.
            sb.Draw(whole, r, src, Color.White, 0, Vector2.Zero, dir == 3 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
            (restore ?? GameArt.Smooth)(sb);
        }

        private static readonly Dictionary<string, Texture2D> _pictures = new Dictionary<string, Texture2D>();

        // An indexed picture in its palette, cached by key and framed like a music box page.
        public static void Picture(SpriteBatch sb, byte[,] idx, Rgb[] pal, Rectangle box, string key, bool framed = true)
        {
            if (idx == null) return;
            Texture2D whole;
            // A cached texture is returned for any known key, so the key must change whenever the
            // picture or palette changes.
            if (!_pictures.TryGetValue(key, out whole) || whole.IsDisposed)
            {
                int m = idx.GetLength(0), w = idx.GetLength(1);
                var px = new Color[w * m];
                for (int y = 0; y < m; y++)
                    for (int x = 0; x < w; x++)
                        if (idx[y, x] != 0) px[y * w + x] = ToColor(pal[idx[y, x]]);
                whole = Texture(w, m, px);
                // Over the cap the whole cache is dropped.
                if (_pictures.Count > 40)
                {
                    foreach (Texture2D t in _pictures.Values) t.Dispose();
                    _pictures.Clear();
                }
                _pictures[key] = whole;
            }
            if (framed) MusicBox(sb, box);
            GameArt.Sharp(sb);
            sb.Draw(whole, box, Color.White);
            GameArt.Smooth(sb);
        }

        // The music box frame: a light page with a dark border.
        private static void MusicBox(SpriteBatch sb, Rectangle r)
        {
            MusicDrawing.Fill(sb, r, new Color(232, 232, 216));
            GameArt.Frame(sb, r, Color.Black * 0.6f, 2);
        }

        /// <summary>
        /// One stripped clone per player, made on first use; later changes to the source player do
        /// not reach the clone.
        /// </summary>
        private static readonly ConditionalWeakTable<Player, Player> _bare = new ConditionalWeakTable<Player, Player>();

        private static Player Bare(Player p)
        {
            Player bare;
            if (_bare.TryGetValue(p, out bare)) return bare;
            try
            {
                bare = p.SerializedClone();
                for (int i = 0; i < bare.armor.Length; i++) bare.armor[i] = new Item();
                for (int i = 0; i < bare.dye.Length; i++) bare.dye[i] = new Item();
                for (int i = 0; i < bare.miscEquips.Length; i++) bare.miscEquips[i] = new Item();
            }
            catch (Exception ex) { ClientLog.LogException(ex); bare = p; }
            _bare.Add(p, bare);
            return bare;
        }

        // The character without equipment, standing, fitted into the box.
        public static void Portrait(SpriteBatch sb, Player source, Rectangle box)
        {
            Player p = Bare(source);
            // Fitted to a 40 by 56 reference size.
            float scale = Math.Min(box.Width / 40f, box.Height / 56f);
            try
            {
                p.bellatroAlwaysLit = true;
                p.socialIgnoreLight = true;
                p.direction = 1;
                p.gravDir = 1f;
                p.ResetEffects();
                p.ResetVisibleAccessories();
                p.UpdateMiscCounter();
                p.UpdateDyes();
                p.PlayerFrame();
                // Row 0 of the body, leg and head sheets is the standing frame.
                p.bodyFrame.Y = p.legFrame.Y = p.headFrame.Y = 0;
                // The held item is not drawn.
                int slot = p.selectedItem;
                Item held = p.inventory[slot];
                p.inventory[slot] = new Item();
                // The batch is restarted in immediate mode with point sampling and the UI scale
                // matrix; the finally block restores the smooth state.
                sb.End();
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp,
                    DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
                var feet = new Vector2(box.Center.X - p.width / 2f, box.Center.Y + p.height * scale / 2f - p.height);
                // The screen point is offset by Main.screenPosition before it is passed to the
                // renderer.
                Main.PlayerRenderer.DrawPlayer(Main.Camera, p, feet + Main.screenPosition, 0f, Vector2.Zero, 0f, scale);
                p.inventory[slot] = held;
            }
            catch (Exception ex) { ClientLog.LogException(ex); }
            finally { GameArt.Smooth(sb); }
        }

        // The character's head alone, around center.
        public static void Head(SpriteBatch sb, Player source, Vector2 center, Action<SpriteBatch> restore = null)
        {
            Player p = Bare(source);
            try
            {
                // The terms net out to an offset of (0, -5) from center.
                var at = new Vector2(center.X - 4f + 4f, center.Y - 14f + 9f);
                Main.PlayerRenderer.DrawPlayerHead(Main.Camera, p, at, 1f, 1f, Color.Transparent);
            }
            catch (Exception ex) { ClientLog.LogException(ex); }
            (restore ?? GameArt.Smooth)(sb);
        }
    }

    // Small pictures drawn from rows of letters, one letter per colour.
    public static class PixelArt
    {
        /// <summary>
        /// Uses the built-in five-colour palette below.
        /// </summary>
        private static void Draw(SpriteBatch sb, string[] art, Rectangle area)
        {
            Draw(sb, art, area, Palette);
        }

        /// <summary>
        /// '.' and any other unlisted letter are transparent, and Draw skips them.
        /// </summary>
        private static Color Palette(char c)
        {
            switch (c)
            {
                case 'k': return new Color(24, 24, 32);
                case 'r': return new Color(230, 64, 64);
                case 'w': return new Color(245, 245, 245);
                case 'g': return new Color(180, 184, 196);
                case 'y': return new Color(255, 222, 80);
            }
            return Color.Transparent;
        }

        public static void Draw(SpriteBatch sb, string[] art, Rectangle area, Func<char, Color> palette)
        {
            // Every row is assumed to be as long as the first. The scale is uniform and the grid
            // is centred: a 14 by 14 ball in a 40 by 30 area gets a cell size of 30 / 14, about
            // 2.14, and starts 5 pixels in from the left.
            int rows = art.Length, cols = art[0].Length;
            float s = Math.Min((float)area.Width / cols, (float)area.Height / rows);
            float ox = area.X + (area.Width - s * cols) / 2f, oy = area.Y + (area.Height - s * rows) / 2f;
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                {
                    var c = palette(art[y][x]);
                    if (c.A == 0) continue;
                    // Each cell edge is rounded on its own, so neighbouring cells share an edge
                    // with no gaps even at fractional sizes.
                    int x0 = (int)Math.Round(ox + x * s), y0 = (int)Math.Round(oy + y * s);
                    int x1 = (int)Math.Round(ox + (x + 1) * s), y1 = (int)Math.Round(oy + (y + 1) * s);
                    MusicDrawing.Fill(sb, new Rectangle(x0, y0, x1 - x0, y1 - y0), c);
                }
        }

        public static void PokeBall(SpriteBatch sb, Rectangle area)
        {
            Draw(sb, Ball, area);
        }

        // A Pokeball, 14 by 14.
        private static readonly string[] Ball = {
            "....kkkkkk....",
            "..kkrrrrrrkk..",
            ".krrrrrrwwrrk.",
            ".krrrrrrrwwrk.",
            "krrrrrrrrrrrrk",
            "krrrrrkkkrrrrk",
            "kkkkkkwwwkkkkk",
            "kwwwwkwgwkwwwk",
            "kwwwwkkkkkwwwk",
            "kwwwwwwwwwwwwk",
            ".kwwwwwwwwwwk.",
            ".kgwwwwwwwwgk.",
            "..kkggggggkk..",
            "....kkkkkk....",
        };

        private static readonly string[] ArrowArt = {
            "...k....",
            "...kk...",
            "kkkkyk..",
            "kyyyyyk.",
            "kyyyyyyk",
            "kyyyyyk.",
            "kkkkyk..",
            "...kk...",
            "...k....",
        };

        // A small arrow pointing right that bobs sideways.
        public static void Arrow(SpriteBatch sb, Vector2 center)
        {
            // A horizontal sway of up to 2 pixels each way, despite the variable name.
            float y = (float)Math.Sin(GameArt.Now * 5) * 2f;
            // The 8 by 9 arrow is fitted into a 20 by 22 box, giving a cell size of min(2.5,
            // 2.44).
            Draw(sb, ArrowArt, new Rectangle((int)(center.X - 10 + y), (int)center.Y - 11, 20, 22));
        }
    }
}
