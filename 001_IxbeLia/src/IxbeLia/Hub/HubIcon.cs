using System;
using IxbeLia.Games;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>What a tile or feature is drawn with. Most features are one of the game's own
    /// items, so they already look like the game. The rest carry a texture path (the menu
    /// buttons, the item switches) or a sprite from our own sheet (the games).</summary>
    internal readonly struct HubIcon
    {
        /// <summary>
        /// Resolve checks the sprite first, then the item, then the texture path. The first one
        /// present is the one drawn.
        /// </summary>
        private readonly int _item;
        private readonly string _texture;
        private readonly Rectangle? _frame;
        private readonly Func<Texture2D> _sprite;

        private HubIcon(int item, string texture, Rectangle? frame, Func<Texture2D> sprite = null)
        {
            _item = item;
            _texture = texture;
            _frame = frame;
            _sprite = sprite;
        }

        public static HubIcon Item(int type) => new HubIcon(type, null, null);
        public static HubIcon Texture(string path, Rectangle? frame = null) => new HubIcon(0, path, frame);
        /// <summary>
        /// The texture is fetched through the delegate at each draw, not at construction.
        /// </summary>
        public static HubIcon Sprite(Func<Texture2D> texture, Rectangle frame) =>
            new HubIcon(0, null, frame, texture);

        /// <summary>A game is its picture out of our own sheet. A game that ships without one
        /// is still there, represented by what it is made out of.</summary>
        public static HubIcon Game(PipeGame game) => game.Sprite.HasValue
            ? Sprite(() => GameArt.Atlas, game.Sprite.Value)
            : Item(game.Icon);

        /// <summary>
        /// An item type of 0 or less counts as no item.
        /// </summary>
        public bool IsEmpty => _item <= 0 && _texture == null && _sprite == null;

        public int ItemType => _item;

        public void Draw(SpriteBatch sb, Rectangle area) => Draw(sb, area, Color.White);

        public void Draw(SpriteBatch sb, Rectangle area, Color color, float maxScale = 2f, float rotation = 0f)
        {
            if (!Resolve(out var texture, out var source))
                return;
            // Fits the source inside the area on both axes, capped at maxScale (2 by default) so
            // small item art is not blown up further. For example, a 20x30 frame in a 22x22 area
            // scales by min(1.1, 0.733) = 0.733.
            float fit = Math.Min(Math.Min(area.Width / (float)source.Width, area.Height / (float)source.Height), maxScale);
            var center = new Vector2(area.X + area.Width / 2f, area.Y + area.Height / 2f);

            if (_sprite != null)
            {
                // Sprites ignore maxScale and always fill the area.
                fit = Math.Min(area.Width / (float)source.Width, area.Height / (float)source.Height);
                // The batch is restarted with PointClamp so sheet art scales without blurring. It
                // keeps the scissor when clipping and keeps the hub matrix.
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
                    DepthStencilState.None,
                    HubInput.Clipping
                        ? new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true }
                        : RasterizerState.CullCounterClockwise,
                    null, HubInput.Matrix);
                sb.Draw(texture, center, source, color, rotation,
                    new Vector2(source.Width, source.Height) / 2f, fit, SpriteEffects.None, 0f);
                // Returns the batch to the standard state, keeping the scissor if one was active.
                HubInput.Restart(sb, HubInput.Clipping);
                return;
            }
            sb.Draw(texture, center, source, color, rotation,
                new Vector2(source.Width, source.Height) / 2f, fit, SpriteEffects.None, 0f);
        }

        private bool Resolve(out Texture2D texture, out Rectangle source)
        {
            texture = null;
            source = Rectangle.Empty;
            try
            {
                if (_sprite != null)
                {
                    texture = _sprite();
                    source = _frame ?? texture.Bounds;
                    return texture != null;
                }
                // Item types outside the texture table fall through to the texture path.
                if (_item > 0 && _item < TextureAssets.Item.Length)
                {
                    // Item textures are loaded on demand, so the item is loaded before Value is
                    // read.
                    Main.instance.LoadItem(_item);
                    texture = TextureAssets.Item[_item].Value;
                    // Animated items draw their current frame, not the whole strip.
                    source = Main.itemAnimations[_item] != null
                        ? Main.itemAnimations[_item].GetFrame(texture)
                        : texture.Frame();
                    return true;
                }
                if (_texture != null)
                {
                    // ImmediateLoad makes Value usable on this same frame.
                    texture = Main.Assets.Request<Texture2D>(_texture,
                        AssetRequestMode.ImmediateLoad).Value;
                    source = _frame ?? texture.Bounds;
                    return true;
                }
            }
            catch { /* an icon that cannot load draws as a tile without one */ }
            // false draws nothing. Draw returns without touching the batch.
            return false;
        }
    }
}
