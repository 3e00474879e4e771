/*
 * Lists the game's sprites by kind, filters them by name or numeric id, previews the picked one
 * and turns its pixels into a block paste. Draw lays out the header, search field and kind
 * buttons, then hands the filtered list to DrawGrid and the selection to DrawPicked. DrawGrid sets
 * _picked when a cell is chosen. DrawPicked recomputes the picked pixels only when its cache key
 * changes, and its button calls Paste, which rebuilds the pixels and passes them to
 * CharacterArt.LoadIntoPaste. All state lives in static fields that persist between frames; each
 * kind's list is built lazily on first use and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxbeLia.Building;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Hub
{
    // The pixel art page: pick a sprite of the whole game (items, NPCs, bosses,
    // projectiles, buffs, draw straight from the game assets) and paste it into
    // the world as real blocks.
    internal static class HubSpriteArt
    {
        /// <summary>
        /// Indexed in step with the Kind enum and KindIcons: Draw casts the button index straight
        /// to Kind, so all three must keep the same order and length.
        /// </summary>
        private static readonly string[] KindNames = { "Items", "NPCs", "Bosses", "Projectiles", "Buffs" };
        /// <summary>
        /// Item ids drawn as the icons of the kind buttons, one per entry of KindNames at the same
        /// index.
        /// </summary>
        private static readonly int[] KindIcons = { ItemID.IronPickaxe, 267, 43, ItemID.WoodenArrow, 289 };

        /// <summary>
        /// The order must match KindNames, because both Draw and DrawPicked convert between Kind
        /// and an array index by casting.
        /// </summary>
        private enum Kind { Items, Npcs, Bosses, Projectiles, Buffs }

        /// <summary>
        /// Identifies a sprite by kind and game id; selection checks compare only Kind and Type,
        /// and Name is used for display and search.
        /// </summary>
        private readonly struct Sprite
        {
            public readonly Kind Kind;
            public readonly int Type;
            public readonly string Name;

            public Sprite(Kind kind, int type, string name)
            {
                Kind = kind;
                Type = type;
                Name = name;
            }
        }

        /// <summary>
        /// Part of the pixel cache key in DrawPicked, so flipping it makes the preview pixels be
        /// read again on the next frame.
        /// </summary>
        [Setting("SpriteArtHalf")] public static bool Half = true;
        [Setting("SpriteArtFlip")] public static bool Flip;

        private static HubTheme Theme => HubTheme.Current;

        /// <summary>
        /// One list per kind, built the first time that kind is asked for and never cleared, so
        /// names are captured as they were at that moment.
        /// </summary>
        private static readonly Dictionary<Kind, List<Sprite>> _lists = new();
        private static Kind _kind = Kind.Items;
        private static string _search = "";
        /// <summary>
        /// Kind and trimmed query of the last filtering, as "Items|sword"; a different key
        /// refilters and sends the grid back to the top.
        /// </summary>
        private static string _resultsKey;
        private static List<Sprite> _results = new();
        private static float _scroll;
        /// <summary>
        /// Drag state owned by HubKit.Scrollbar, passed to it by ref each frame together with
        /// _scrollDragFrom.
        /// </summary>
        private static string _scrollDrag;
        private static float _scrollDragFrom;
        /// <summary>
        /// Null means nothing is selected; changing the kind clears it.
        /// </summary>
        private static Sprite? _picked;
        /// <summary>
        /// Animation frame of the picked sprite; DrawPicked clamps it to the current frame count.
        /// </summary>
        private static int _frame;

        // The picked sprite's cropped pixels are cached: reading them back from
        // the GPU every frame locks up the game.
        private static Color[] _pixels;
        private static int _pixelsW, _pixelsH;
        /// <summary>
        /// Joins kind, type, frame, Half and Flip; any change to one of them triggers a new GPU
        /// readback.
        /// </summary>
        private static string _pixelsKey;

        /// <summary>
        /// Builds a kind's list in id order starting at 1, skipping entries with blank names. If
        /// the scan throws, the exception is logged and whatever was added before it is stored and
        /// reused for that kind.
        /// </summary>
        private static List<Sprite> List(Kind kind)
        {
            if (_lists.TryGetValue(kind, out List<Sprite> existing))
                return existing;

            List<Sprite> list = new();
            try
            {
                switch (kind)
                {
                    case Kind.Items:
                        for (int i = 1; i < ItemID.Count; i++)
                        {
                            string name = Lang.GetItemNameValue(i);
                            // Besides blank names, deprecated item ids are left out.
                            if (string.IsNullOrWhiteSpace(name) || ItemID.Sets.Deprecated[i]) continue;
                            list.Add(new Sprite(kind, i, name));
                        }
                        break;

                    case Kind.Npcs:
                    case Kind.Bosses:
                        // NPCs and Bosses share one scan; Npcs keeps every named NPC, Bosses keeps
                        // only those passing the boss test below.
                        for (int i = 1; i < NPCID.Count; i++)
                        {
                            string name = Lang.GetNPCNameValue(i);
                            if (string.IsNullOrWhiteSpace(name)) continue;
                            // && binds tighter than ||, so an NPC counts as a boss when its
                            // content sample exists and has boss set, or when the bestiary boss
                            // flag is set on its own.
                            bool boss = ContentSamples.NpcsByNetId.TryGetValue(i, out NPC sample) && sample.boss
                                || NPCID.Sets.ShouldBeCountedAsBossForBestiary[i];
                            if (kind == Kind.Npcs || boss)
                                list.Add(new Sprite(kind, i, name));
                        }
                        break;

                    case Kind.Projectiles:
                        for (int i = 1; i < ProjectileID.Count; i++)
                        {
                            string name = Lang.GetProjectileName(i).Value;
                            // A projectile without a localized name yields its lookup key, which
                            // begins with "ProjectileName."; such entries are skipped.
                            if (string.IsNullOrWhiteSpace(name) || name.StartsWith("ProjectileName.")) continue;
                            list.Add(new Sprite(kind, i, name));
                        }
                        break;

                    case Kind.Buffs:
                        for (int i = 1; i < BuffID.Count; i++)
                        {
                            string name = Lang.GetBuffName(i);
                            if (string.IsNullOrWhiteSpace(name)) continue;
                            list.Add(new Sprite(kind, i, name));
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }

            _lists[kind] = list;
            return list;
        }

        // The game texture of the sprite; animations come as frames stacked vertically.
        // A waiting request loads the texture right away.
        private static Texture2D Texture(Sprite s, out int frames, bool wait = false)
        {
            frames = 1;
            try
            {
                ReLogic.Content.Asset<Texture2D> asset;
                switch (s.Kind)
                {
                    case Kind.Items:
                        frames = Main.itemAnimations[s.Type] != null ? Math.Max(1, Main.itemAnimations[s.Type].FrameCount) : 1;
                        asset = TextureAssets.Item[s.Type];
                        break;
                    case Kind.Npcs:
                    case Kind.Bosses:
                        frames = Math.Max(1, Main.npcFrameCount[s.Type]);
                        asset = TextureAssets.Npc[s.Type];
                        break;
                    case Kind.Projectiles:
                        frames = Math.Max(1, Main.projFrames[s.Type]);
                        asset = TextureAssets.Projectile[s.Type];
                        break;
                    default:
                        asset = TextureAssets.Buff[s.Type];
                        break;
                }

                if (asset.IsLoaded)
                    return asset.Value;

                ReLogic.Content.Asset<Texture2D> loaded = Main.Assets.Request<Texture2D>(
                    asset.Name, wait ? ReLogic.Content.AssetRequestMode.ImmediateLoad : ReLogic.Content.AssetRequestMode.AsyncLoad);
                return loaded.IsLoaded ? loaded.Value : null;
            }
            catch
            {
                return null;
            }
        }

        // Rectangle of one frame inside a (possibly vertical sheet) texture.
        private static Rectangle Frame(Texture2D texture, int frames, int frame)
        {
            int height = texture.Height / Math.Max(1, frames);
            return new Rectangle(0, Utils.Clamp(frame, 0, frames - 1) * height, texture.Width, height);
        }

        /// <summary>
        /// Refilters only when the kind or trimmed query changes. A numeric query matches the exact
        /// id as well as any name containing it, so "12" finds type 12 and every name containing
        /// "12". With an empty query the cached kind list itself is returned, not a copy.
        /// </summary>
        private static List<Sprite> Results()
        {
            string query = (_search ?? "").Trim();
            string key = _kind + "|" + query;
            if (key == _resultsKey) return _results;

            _resultsKey = key;
            _scroll = 0f;

            List<Sprite> all = List(_kind);
            if (query.Length == 0)
                _results = all;
            else
            {
                bool number = int.TryParse(query, out int id);
                _results = all.Where(s => number && s.Type == id || s.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }

            return _results;
        }

        /// <summary>
        /// Loads the texture immediately and reads one frame back from the GPU, then converts it to
        /// opaque or transparent pixels, optionally downsamples, crops and mirrors it. width and
        /// height stay 0 when the texture is missing.
        /// </summary>
        private static Color[] Pixels(Sprite s, int frame, out int width, out int height)
        {
            width = height = 0;
            Texture2D texture = Texture(s, out int frames, true);
            if (texture == null) return null;

            Rectangle src = Frame(texture, frames, frame);
            Color[] raw = new Color[src.Width * src.Height];
            texture.GetData(0, src, raw, 0, raw.Length);

            // A block can't be half transparent: undo the premultiplied alpha so edges keep their
            // colour, and drop any faint antialiasing.
            for (int i = 0; i < raw.Length; i++)
            {
                Color c = raw[i];
                // Alpha below 110 becomes fully transparent; for the rest colour is divided by
                // alpha: A 170 and R 100 gives a of about 0.667 and R 150, capped at 255, with
                // alpha forced to 255. Pixels already at 255 are left as they are.
                if (c.A < 110) raw[i] = Color.Transparent;
                else if (c.A < 255)
                {
                    float a = c.A / 255f;
                    raw[i] = new Color((int)Math.Min(255, c.R / a), (int)Math.Min(255, c.G / a), (int)Math.Min(255, c.B / a), 255);
                }
            }

            // Sprites are drawn with 2x2 art pixels: one block per art pixel keeps the
            // sharp edges.
            int w = src.Width, h = src.Height;
            // Sprites smaller than 4 pixels on either side skip downsampling and stay at full
            // resolution.
            if (Half && w >= 4 && h >= 4)
                raw = CharacterArt.Downsample(raw, w, h, out w, out h);

            // Crop may return null, which is why the mirror step checks for it; the mirror
            // reverses each row of the cropped result in place.
            raw = CharacterArt.Crop(raw, w, h, out width, out height);
            if (raw != null && Flip)
                for (int y = 0; y < height; y++)
                    Array.Reverse(raw, y * width, width);

            return raw;
        }

        /// <summary>
        /// Does nothing when no sprite is picked or the game is on the main menu. It reads the
        /// pixels again instead of using the preview cache, and the size in the chat message is
        /// read from Selection only after LoadIntoPaste has run.
        /// </summary>
        private static void Paste()
        {
            if (_picked == null || Main.gameMenu) return;
            Sprite s = _picked.Value;

            try
            {
                Color[] pixels = Pixels(s, _frame, out int width, out int height);
                if (pixels == null || width == 0 || height == 0)
                {
                    ClientChat.Error(L10n.F("{0} has nothing to draw.", s.Name));
                    return;
                }

                CharacterArt.LoadIntoPaste(pixels, width, height, CharacterPresets.ArtScale, CharacterPresets.ArtWalkThrough, CharacterPresets.ArtGlow);
                ClientChat.Info(L10n.F("Pixel art of {0} ready to paste ({1}x{2} blocks). Left click in the world to place it; Ctrl+Z undoes it.", s.Name, Selection.SchematicSizeX, Selection.SchematicSizeY));
                Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuTick);
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                ClientChat.Error("Could not make the pixel art: " + e.Message);
            }
        }

        /// <summary>
        /// Scissor test keeps clipped regions cutting sprites drawn after Sharp restarts the batch.
        /// </summary>
        private static readonly RasterizerState ScissorRasterizer = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };

        // Restarts the batch with point filtering so sprites stay pixel art.
        private static void Sharp(SpriteBatch sb)
        {
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
                HubInput.Clipping ? ScissorRasterizer : RasterizerState.CullCounterClockwise,
                null, HubInput.Matrix);
        }

        // A sprite inside a rectangle, whole zoom, never stretched.
        private static void DrawSprite(SpriteBatch sb, Texture2D texture, Rectangle src, Rectangle box, bool flip, float maxScale)
        {
            float scale = Math.Min((float)box.Width / src.Width, (float)box.Height / src.Height);
            if (scale >= 1f) scale = Math.Min((float)Math.Floor(scale), maxScale);
            Vector2 size = new Vector2(src.Width, src.Height) * scale;
            sb.Draw(texture, new Vector2((float)Math.Round(box.Center.X - size.X / 2f), (float)Math.Round(box.Center.Y - size.Y / 2f)),
                src, Color.White, 0f, Vector2.Zero, scale, flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws the whole page at the given top left and returns the height it used, measured from
        /// startY to just under the grid.
        /// </summary>
        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int startY = y;

            Rectangle hero = new Rectangle(x, y, width, 50);
            HubKit.Box(sb, hero, Color.Lerp(Theme.Card, new Color(255, 150, 110), 0.12f) * HubPrefs.Opacity);
            HubIcon.Item(3059).Draw(sb, new Rectangle(hero.X + 12, hero.Y + 9, 32, 32), Color.White, 3f);
            HubKit.Text(sb, "Sprite Art", hero.X + 54, hero.Y + 6, Color.White, 0.88f);
            HubKit.Text(sb, "Any sprite of the game, built out of real blocks: pick one, then paste it in the world.",
                hero.X + 54, hero.Y + 27, Theme.Muted, 0.64f, width - 70);
            y = hero.Bottom + 10;

            // Search and the kind of thing to look for.
            _search = HubKit.Field(sb, "spriteart:search", new Rectangle(x, y, width, 30), _search,
                L10n.T("Search sprites by name or id..."), 40, HubIcon.Texture("Images/UI/Cursor_2"));
            y += 38;

            int kindX = x;
            for (int i = 0; i < KindNames.Length; i++)
            {
                string label = L10n.T(KindNames[i]);
                int buttonWidth = (int)HubKit.Measure(label, 0.78f) + 50;
                bool selected = (int)_kind == i;
                if (HubKit.Button(sb, "spriteart:kind:" + i, new Rectangle(kindX, y, buttonWidth, 30), label,
                    selected ? Color.Lerp(Theme.Slot, Theme.Accent, 0.45f) : Theme.Slot, null, true, HubIcon.Item(KindIcons[i])))
                {
                    // Switching kind drops the selection, since the picked sprite belongs to the
                    // old list.
                    _kind = (Kind)i;
                    _picked = null;
                }
                kindX += buttonWidth + 5;
            }

            List<Sprite> results = Results();
            string count = L10n.F("{0} sprites", results.Count);
            HubKit.Text(sb, count, x + width - HubKit.Measure(count, 0.64f), y + 8, Theme.Muted, 0.64f);
            y += 40;

            // The grid and side panel fill the remaining page view height, never less than 300;
            // the side panel is a fixed 250 wide and the grid takes the rest minus a 22 pixel gap.
            int height = Math.Max(300, ClientHub.PageViewHeight - (y - startY) - 20);
            Rectangle grid = new Rectangle(x, y, width - 250 - 22, height);
            Rectangle side = new Rectangle(grid.Right + 22, y, 250, height);

            DrawGrid(sb, grid, results);
            DrawPicked(sb, side);

            return grid.Bottom + 8 - startY;
        }

        /// <summary>
        /// Cells are 46 pixels on a 50 pixel pitch. A 404 wide view fits (404 + 4) / 50 = 8 per
        /// row, and 20 results then make 3 rows.
        /// </summary>
        private static void DrawGrid(SpriteBatch sb, Rectangle area, List<Sprite> results)
        {
            HubKit.Box(sb, area, Color.Black * 0.25f);

            Rectangle view = new Rectangle(area.X + 6, area.Y + 6, area.Width - 22, area.Height - 12);
            int perRow = Math.Max(1, (view.Width + 4) / 50);
            int rows = (results.Count + perRow - 1) / perRow;
            float contentH = rows * 50;

            HubInput.InnerScroll = area;
            // The wheel is zeroed once used here so the page around the grid doesn't scroll as
            // well.
            if (HubInput.Wheel != 0 && HubInput.In(area)) { _scroll -= HubInput.Wheel / 2f; HubInput.Wheel = 0; }
            _scroll = MathHelper.Clamp(_scroll, 0f, Math.Max(0f, contentH - view.Height));
            _scroll = HubKit.Scrollbar(sb, "spriteart:bar", new Rectangle(area.Right - 12, area.Y + 6, 10, area.Height - 12),
                _scroll, contentH, view.Height, ref _scrollDrag, ref _scrollDragFrom);

            if (results.Count == 0)
            {
                HubKit.Text(sb, "Nothing found.", view.X + 8, view.Y + 8, Theme.Muted, 0.72f);
                return;
            }

            bool outerClip = HubInput.Clipping;
            Rectangle outerRegion = HubInput.Clip;
            // The outer clip is saved and intersected so the grid never draws outside its parent's
            // region; it is restored after the grid.
            HubInput.BeginClip(sb, outerClip ? Rectangle.Intersect(view, outerRegion) : view);

            int firstRow = (int)(_scroll / 50f);
            // Only visible rows are drawn: scroll 120 gives first row 2, and a 300 tall view gives
            // last row 2 + 6 + 1 = 9, capped at the final row.
            int lastRow = Math.Min(rows - 1, firstRow + view.Height / 50 + 1);

            // Slots first, then all the sprites behind one single Sharp swap.
            List<(Rectangle cell, Sprite sprite)> drawn = new();
            for (int row = firstRow; row <= lastRow; row++)
                for (int column = 0; column < perRow; column++)
                {
                    int index = row * perRow + column;
                    if (index >= results.Count) break;
                    Sprite s = results[index];

                    Rectangle cell = new Rectangle(view.X + column * 50, view.Y + row * 50 - (int)_scroll, 46, 46);
                    bool selected = _picked != null && _picked.Value.Kind == s.Kind && _picked.Value.Type == s.Type;
                    bool hover = HubInput.In(cell);
                    HubKit.Slot(sb, cell, selected ? Color.Lerp(Theme.Slot, Theme.Accent, 0.55f) : hover ? Color.Lerp(Theme.Slot, Color.White, 0.15f) : Theme.Slot);
                    // Selecting a cell resets the frame to 0 because frame counts differ between
                    // sprites.
                    if (hover && HubInput.Hover("spriteart:" + s.Kind + ":" + s.Type, s.Name + "  #" + s.Type))
                    {
                        _picked = s;
                        _frame = 0;
                        Terraria.Audio.SoundEngine.PlaySound(SoundID.MenuTick);
                    }

                    drawn.Add((cell, s));
                }

            Sharp(sb);
            foreach ((Rectangle cell, Sprite s) in drawn)
            {
                // Loads asynchronously, so sprites whose textures aren't ready are skipped this
                // frame and show up once loaded.
                Texture2D texture = Texture(s, out int frames);
                if (texture == null) continue;
                Rectangle inner = new Rectangle(cell.X + 5, cell.Y + 5, cell.Width - 10, cell.Height - 10);
                DrawSprite(sb, texture, Frame(texture, frames, 0), inner, false, 1f);
            }
            HubInput.Restart(sb, HubInput.Clipping);

            HubInput.EndClip(sb);
            if (outerClip) HubInput.BeginClip(sb, outerRegion);
        }

        /// <summary>
        /// Shows the picked sprite with frame controls, its size in blocks, the scale and option
        /// toggles, and the paste button.
        /// </summary>
        private static void DrawPicked(SpriteBatch sb, Rectangle area)
        {
            HubKit.Box(sb, area, Theme.Card * HubPrefs.Opacity);

            if (_picked == null)
            {
                HubIcon.Item(1071).Draw(sb, new Rectangle(area.Center.X - 20, area.Y + 120, 40, 40), Color.White * 0.5f, 3f);
                HubKit.Text(sb, "Pick a sprite on the left.", area.X + 16, area.Y + 172, Theme.Muted, 0.72f, area.Width - 32);
                return;
            }

            Sprite s = _picked.Value;
            Texture2D texture = Texture(s, out int frames, true);
            // Clamped every frame because the frame count can be smaller than the stored frame
            // after the picked sprite changes.
            _frame = Utils.Clamp(_frame, 0, frames - 1);

            // Checkered backdrop so transparency shows before pasting.
            Rectangle preview = new Rectangle(area.X + 10, area.Y + 10, area.Width - 20, Math.Max(80, area.Height - 236));
            // 10 pixel tiles alternating by the parity of column plus row; the last column and row
            // are trimmed to fit the preview.
            for (int py = 0; py < preview.Height; py += 10)
                for (int px = 0; px < preview.Width; px += 10)
                    HubKit.Fill(sb, new Rectangle(preview.X + px, preview.Y + py, Math.Min(10, preview.Width - px), Math.Min(10, preview.Height - py)),
                        ((px / 10 + py / 10) % 2 == 0) ? new Color(40, 44, 70) : new Color(50, 55, 86));

            if (texture != null)
            {
                Sharp(sb);
                // Up to 8x zoom, mirrored with the same Flip setting the paste uses.
                DrawSprite(sb, texture, Frame(texture, frames, _frame), new Rectangle(preview.X + 8, preview.Y + 8, preview.Width - 16, preview.Height - 16), Flip, 8f);
                HubInput.Restart(sb, HubInput.Clipping);
            }

            int y = preview.Bottom + 8;
            HubKit.RawText(sb, s.Name, area.X + 12, y, Color.White, 0.84f, area.Width - 24);
            y += 20;
            HubKit.RawText(sb, L10n.T(KindNames[(int)s.Kind]) + "  #" + s.Type, area.X + 12, y, Theme.Muted, 0.6f);

            if (frames > 1)
            {
                string label = L10n.F("Frame {0}/{1}", _frame + 1, frames);
                // Both buttons wrap: previous from the first frame goes to the last, next from the
                // last goes to the first.
                if (HubKit.Button(sb, "spriteart:prev", new Rectangle(area.Right - 112, y - 4, 26, 24), "<", Theme.Slot, null, true)) _frame = (_frame + frames - 1) % frames;
                HubKit.RawText(sb, (_frame + 1) + "/" + frames, area.Right - 80, y, Color.White, 0.66f);
                if (HubKit.Button(sb, "spriteart:next", new Rectangle(area.Right - 38, y - 4, 26, 24), ">", Theme.Slot, label, true)) _frame = (_frame + 1) % frames;
            }
            y += 24;

            string key = s.Kind + ":" + s.Type + ":" + _frame + ":" + Half + ":" + Flip;
            if (key != _pixelsKey)
            {
                _pixelsKey = key;
                // On failure the cache is emptied but the key kept, so the readback isn't retried
                // until sprite, frame or options change.
                try { _pixels = Pixels(s, _frame, out _pixelsW, out _pixelsH); }
                catch (Exception e) { ClientLog.LogException(e); _pixels = null; _pixelsW = _pixelsH = 0; }
            }
            Color[] pixels = _pixels;
            int width = _pixelsW, height = _pixelsH;
            int scale = CharacterPresets.ArtScale;
            // Block count is the cropped pixel size times ArtScale: 30x40 pixels at x2 shows 60 x
            // 80 blocks.
            HubKit.RawText(sb, L10n.F("{0} x {1} blocks", width * scale, height * scale), area.X + 12, y, Theme.Accent, 0.72f);
            y += 22;

            HubKit.Text(sb, "Size", area.X + 12, y + 5, Theme.Muted, 0.64f);
            for (int i = 1; i <= 4; i++)
                if (HubKit.Button(sb, "spriteart:scale:" + i, new Rectangle(area.X + 60 + (i - 1) * 44, y, 40, 24), "x" + i,
                    scale == i ? Color.Lerp(Theme.Slot, Theme.Accent, 0.45f) : Theme.Slot, null, true))
                {
                    // The chosen scale is saved at once and is read by both the size label and
                    // Paste.
                    CharacterPresets.ArtScale = i;
                    ClientSettings.Save();
                }
            y += 30;

            int half = (area.Width - 26) / 2;
            Toggle(sb, "spriteart:half", "Art pixels", "Terraria draws sprites with 2x2 pixels: one block per art pixel (off: one per screen pixel, twice as big).", Half, v => Half = v, new Rectangle(area.X + 10, y, half, 30));
            Toggle(sb, "spriteart:flip", "Mirror", "Faces the other way.", Flip, v => Flip = v, new Rectangle(area.X + 16 + half, y, half, 30));
            y += 34;
            Toggle(sb, "spriteart:walk", "Walk-through", "Blocks you can walk through (actuated).", CharacterPresets.ArtWalkThrough, v => CharacterPresets.ArtWalkThrough = v, new Rectangle(area.X + 10, y, half, 30));
            Toggle(sb, "spriteart:glow", "Glow", "Glows in the dark (Illuminant Coating).", CharacterPresets.ArtGlow, v => CharacterPresets.ArtGlow = v, new Rectangle(area.X + 16 + half, y, half, 30));

            Rectangle pasteButton = new Rectangle(area.X + 10, area.Bottom - 42, area.Width - 20, 32);
            // Disabled while there are no pixels or the game is on the main menu, the same
            // conditions Paste itself checks.
            bool pasteReady = pixels != null && width > 0 && !Main.gameMenu;
            // The warning is based on the total block count: 100x150 pixels at x2 is exactly 60000
            // and still gets the normal hint.
            string hint = width * height * scale * scale > 60000 ? "Very big: it takes a while to paste." : "Arms the paste: left click in the world to place it. Ctrl+Z undoes it.";
            if (HubKit.Button(sb, "spriteart:paste", pasteButton, "Paste as pixel art", new Color(60, 140, 80), hint, pasteReady, HubIcon.Item(1071)))
                Paste();
        }

        /// <summary>
        /// A card with a label and switch; when HubInput.Hover reports true over the card the value
        /// is inverted through the setter and settings are saved. For Half and Flip this changes
        /// the pixel cache key, so the preview is rebuilt on the next frame.
        /// </summary>
        private static void Toggle(SpriteBatch sb, string id, string label, string tip, bool value, Action<bool> set, Rectangle card)
        {
            bool hover = HubInput.In(card);
            float fade = HubInput.Anim(id + ":card", hover, 0.2f);
            HubKit.Box(sb, card, Color.Lerp(Theme.Slot, Color.White, 0.08f * fade) * 0.9f);
            HubKit.Text(sb, label, card.X + 8, card.Y + 8, value ? Color.White : Theme.Muted, 0.64f, card.Width - 56);
            HubKit.Switch(sb, id, new Rectangle(card.Right - 50, card.Y + 4, 44, 22), value, hover);
            if (hover && HubInput.Hover(id + "card", tip))
            {
                set(!value);
                ClientSettings.Save();
            }
        }
    }
}
