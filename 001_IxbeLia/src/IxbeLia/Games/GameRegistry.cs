using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.Localization;
using IxbeLia.Languages;
using IxbeLia.Music;

namespace IxbeLia.Games
{
    /// <summary>
    /// One playable game — what it is, and which pipe byte carries it on the wire.
    /// </summary>
    public sealed class PipeGame
    {
        public byte Id;
        public string Name;
        public string Description;

        /// <summary>An item id drawn when there is no sprite; 0 for none.</summary>
        public int Icon;
        public Rectangle? Sprite;

        public int[] BoardSizes = { 180, 240, 300 };

        /// <summary>The things the player can decide before a game.</summary>
        public GameOption First;
        public GameOption TurnTime;
        public GameOption BotLevel;

        public bool RealTime;

        public bool Windowless;

        public string Command;

        public double BotDelay = 0.6;

        public byte ScoreBoard;

        public System.Func<IGameBoard> Create;

        public void DrawIcon(SpriteBatch sb, Rectangle area, Color color)
        {
            if (Sprite.HasValue)
            {
                GameArt.Sharp(sb);
                // The smaller side is used so the sprite fits a non-square area.
                float scale = System.Math.Min(area.Width, area.Height);
                GameArt.Sprite(sb, Sprite.Value, new Vector2(area.Center.X, area.Center.Y), scale, color, 0f, SpriteEffects.None);
                GameArt.Smooth(sb);
                return;
            }
            if (Icon <= 0)
                return;

            // The item texture must be loaded before it is read from TextureAssets.
            Main.instance.LoadItem(Icon);
            Texture2D tex = TextureAssets.Item[Icon].Value;
            // Animated items draw their current frame instead of the whole sheet.
            Rectangle frame = Main.itemAnimations[Icon] != null
                ? Main.itemAnimations[Icon].GetFrame(tex, -1)
                : tex.Bounds;
            MusicDrawing.Icon(sb, tex, frame, area, color, 2f);
        }

        /// <summary>
        /// Whoever moves first, seen from whoever asked — an invited player
        /// sees the first two choices flipped.
        /// </summary>
        public string FirstFor(int choice, bool invited)
        {
            if (First == null)
                return null;
            // Only choices 0 and 1 swap, so 0 becomes 1 for an invited player. Choices of 2 and
            // above read the same for both sides.
            if (invited && choice < 2)
                choice = 1 - choice;
            return First.Label(choice);
        }
    }

    /// <summary>
    /// A setting in the invitation box: what it is called, what it does, and
    /// which of its choices it can take.
    /// </summary>
    public sealed class GameOption
    {
        public string Name, Hint;
        public string[] Labels;
        public int[] Values;
        public System.Func<int> Get;
        public System.Action<int> Set;

        public string Label(int value)
        {
            // Labels is indexed in step with Values. A value not listed shows as its number.
            int i = System.Array.IndexOf(Values, value);
            return L10n.T(i >= 0 ? Labels[i] : value.ToString());
        }

        public string Current => Label(Get());
    }

    /// <summary>
    /// One entry on a scoreboard, with the player's look to draw it in.
    /// </summary>
    public sealed class ScoreEntry
    {
        public ulong Id;
        public string Name = "";
        public int Score;
        public long When;

        public long Updated;
        public int Wins, Losses, Draws;
        public bool Computed;

        public int Games => Wins + Losses + Draws;

        public PlayerLook Look;
    }

    /// <summary>
    /// The look a scoreboard entry is drawn in: hair style, skin variant,
    /// hair, skin and eye colors, and the head item worn.
    /// </summary>
    public sealed class PlayerLook
    {
        public int Hair, Variant;
        public Color HairColor, SkinColor, EyeColor;

        /// <summary>The head item id being worn, 0 for none.</summary>
        public int Head;

        public const int Size = 14;

        public static PlayerLook Of(Player player)
        {
            if (player == null)
                return null;
            // Slot 10 wins over slot 0 when both hold an item.
            int head = !player.armor[10].IsAir ? player.armor[10].type
                : !player.armor[0].IsAir ? player.armor[0].type
                : 0;
            return new PlayerLook
            {
                Hair = player.hair,
                Variant = player.skinVariant,
                HairColor = player.hairColor,
                SkinColor = player.skinColor,
                EyeColor = player.eyeColor,
                Head = head,
            };
        }

        /// <summary>
        /// Null never matches.
        /// </summary>
        public bool Same(PlayerLook other) =>
            other != null && other.Hair == Hair && other.Variant == Variant
            && other.HairColor == HairColor && other.SkinColor == SkinColor
            && other.EyeColor == EyeColor && other.Head == Head;

        Player _dummy;

        /// <summary>
        /// An empty body to hang these colors on, made once and kept.
        /// </summary>
        public Player Dummy()
        {
            // This is built on the first call and kept, so changing fields afterward does not
            // change the dummy.
            if (_dummy == null)
            {
                Player p = new Player();
                // Clamped so a value read from bytes or JSON cannot index past the hair textures
                // or skin variants.
                p.hair = System.Math.Max(0, System.Math.Min(Hair, TextureAssets.PlayerHair.Length - 1));
                p.skinVariant = System.Math.Max(0, System.Math.Min(Variant, PlayerVariantID.Count - 1));
                p.hairColor = HairColor;
                p.skinColor = SkinColor;
                p.eyeColor = EyeColor;
                // Head ids outside 1 to ItemID.Count - 1 are skipped rather than set.
                if (Head > 0 && Head < ItemID.Count)
                    p.armor[0].SetDefaults(Head, null);
                p.PlayerFrame();
                _dummy = p;
            }
            return _dummy;
        }

        /// <summary>
        /// Fixed 14-byte layout matching Size: hair as 2 bytes, variant as 1, then R, G, B for the
        /// hair, skin and eye colors, then head as 2. Alpha is dropped, and hair and head keep only
        /// their low 16 bits.
        /// </summary>
        public void Write(System.Collections.Generic.List<byte> data)
        {
            data.AddRange(System.BitConverter.GetBytes((ushort)Hair));
            data.Add((byte)Variant);
            foreach (Color c in new[] { HairColor, SkinColor, EyeColor })
            {
                data.Add(c.R);
                data.Add(c.G);
                data.Add(c.B);
            }
            data.AddRange(System.BitConverter.GetBytes((ushort)Head));
        }

        /// <summary>
        /// Offsets must mirror Write, and at least Size bytes are needed from at. Colors come back
        /// fully opaque.
        /// </summary>
        public static PlayerLook Read(byte[] data, int at) => new PlayerLook
        {
            Hair = System.BitConverter.ToUInt16(data, at),
            Variant = data[at + 2],
            HairColor = new Color(data[at + 3], data[at + 4], data[at + 5]),
            SkinColor = new Color(data[at + 6], data[at + 7], data[at + 8]),
            EyeColor = new Color(data[at + 9], data[at + 10], data[at + 11]),
            Head = System.BitConverter.ToUInt16(data, at + 12),
        };

        /// <summary>
        /// Unlike the compact form, packed values here keep alpha.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject ToJson() => new Newtonsoft.Json.Linq.JObject
        {
            ["Hair"] = Hair,
            ["Variant"] = Variant,
            ["HairColor"] = HairColor.PackedValue,
            ["SkinColor"] = SkinColor.PackedValue,
            ["EyeColor"] = EyeColor.PackedValue,
            ["Head"] = Head,
        };

        public static PlayerLook FromJson(Newtonsoft.Json.Linq.JToken json)
        {
            // Anything but an object yields null. Missing numbers become 0 and missing colors take
            // the fixed defaults below.
            if (!(json is Newtonsoft.Json.Linq.JObject o))
                return null;
            return new PlayerLook
            {
                Hair = ((int?)o["Hair"]).GetValueOrDefault(),
                Variant = ((int?)o["Variant"]).GetValueOrDefault(),
                HairColor = new Color { PackedValue = ((uint?)o["HairColor"]).GetValueOrDefault(0xff375ad7u) },
                SkinColor = new Color { PackedValue = ((uint?)o["SkinColor"]).GetValueOrDefault(0xff5a7dffu) },
                EyeColor = new Color { PackedValue = ((uint?)o["EyeColor"]).GetValueOrDefault(0xff4b5a69u) },
                Head = ((int?)o["Head"]).GetValueOrDefault(),
            };
        }
    }
}
