using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Gba.Trainer
{
    /// <summary>What a character looks like, as far as a trainer sprite can show it.</summary>
    public sealed class TrainerLook
    {
        public string Name;
        /// <summary>The game's hair style number.</summary>
        public int Hair;
        public int SkinVariant;
        public Rgb HairColor, SkinColor, EyeColor, ShirtColor, UndershirtColor, PantsColor, ShoeColor;

        /// <summary>The game's skin variants 4 to 7 and 9 are its women's.</summary>
        internal bool Male => !(SkinVariant >= 4 && SkinVariant <= 7 || SkinVariant == 9);

        /// <summary>Everything that changes the sprite, as one string: two looks with the same key build the same ROM.</summary>
        public string Key => string.Join(",", Name, Hair, SkinVariant, HairColor, SkinColor, EyeColor, ShirtColor, UndershirtColor, PantsColor, ShoeColor);
    }

    /// <summary>A ROM with the character in it, and the pictures made for it.</summary>
    public sealed class TrainerResult
    {
        public byte[] Rom;
        /// <summary>The walking frames of the body shown (16×32 each), in <see cref="Palette"/>.</summary>
        public List<byte[,]> Frames;
        public Rgb[] Palette;
        /// <summary>The trainer card picture (64×64), or null when the ROM's battle pictures weren't found.</summary>
        public byte[,] Front;
        public Rgb[] FrontPalette;
        /// <summary>The battle picture's frames, seen from behind (64×64 each).</summary>
        public List<byte[,]> Back;
        public Rgb[] BackPalette;
    }

    /// <summary>
    /// Puts a character into a copy of the ROM: every overworld frame of the player is taken apart
    /// into head and body, the body recoloured part by part, the character's head put on, the whole
    /// set brought down to the palette's 15 colours and written back with the palette and its
    /// reflection; the battle and trainer card pictures are made the same way and written to the
    /// ROM's free space.
    /// </summary>
    public static class TrainerBuilder
    {
        /// <param name="male">Which of the two bodies both of the game's players wear; null keeps each player's own.</param>
        public static TrainerResult Build(byte[] rom, TrainerLook look, bool? male)
        {
            var data = (byte[])rom.Clone();
            var f = new FireRedRom(data);
            TrainerGame game = f.Game;
            var heads = new HeadSet(look);
            var colors = new TrainerColors(look);
            Rgba[][,] painted = Enum.GetValues(typeof(HeadDir)).Cast<HeadDir>().Select(d => heads.Of(d).Paint(colors)).ToArray();

            // Everything is read before anything is written: both bodies, and the battle pictures.
            var bodies = new Dictionary<bool, List<BodyFrame>>();
            foreach (bool red in new[] { true, false })
            {
                bodies[red] = BodyTemplates.Load(f, red);
                BodyTemplates.Analyse(bodies[red], game, red);
            }
            TrainerPics pics = null;
            try { pics = new TrainerPics(f); } catch (InvalidOperationException) { }
            bool shown = male ?? look.Male;
            var battle = pics?.Build(heads, colors, shown);

            // Each player's frames, made from the body it wears; players that share a palette are
            // brought down to its colours together.
            var protect = colors.Skin.Concat(colors.Hair).Concat(new[] { colors.Eye }).ToList();
            var slots = new[] { true, false }.Select(slot =>
            {
                int info = f.GraphicsInfo(slot ? game.Looks[0].IdMale : game.Looks[0].IdFemale);
                bool body = male ?? slot;
                Rgb[] palette = f.Palette(f.U16(f.GraphicsInfo(body ? game.Looks[0].IdMale : game.Looks[0].IdFemale) + 2));
                var made = bodies[body].Take(bodies[slot].Count)
                    .Select(fr => TrainerCompose.Compose(fr, palette, heads, colors, painted)).ToList();
                return new { Slot = slot, Tag = f.U16(info + 2), Reflection = f.U16(info + 4), Made = made };
            }).ToList();

            var result = new TrainerResult();
            foreach (var group in slots.GroupBy(s => s.Tag))
            {
                Rgb[] original = f.Palette(group.Key);
                var (pal, indexed) = TrainerCompose.Quantize(group.SelectMany(s => s.Made).ToList(), protect);
                pal[0] = original[0];
                int at = 0;
                foreach (var s in group)
                {
                    var frames = bodies[s.Slot];
                    for (int i = 0; i < s.Made.Count; i++)
                    {
                        byte[] tiles = FireRedRom.Encode4bpp(indexed[at + i]);
                        Buffer.BlockCopy(tiles, 0, data, frames[i].Off, tiles.Length);
                    }
                    if (s.Slot == shown)
                    {
                        result.Frames = indexed.Skip(at).Take(s.Made.Count).Where((_, i) => frames[i].Kind == "normal").ToList();
                        result.Palette = pal;
                    }
                    at += s.Made.Count;
                }
                f.PutPalette(group.Key, pal);
                int reflection = group.First().Reflection;
                if (f.PaletteAt(reflection) >= 0)
                    f.PutPalette(reflection, TrainerCompose.ReflectionPalette(pal, original, f.Palette(reflection)));
            }

            if (battle != null)
            {
                var (backPal, back) = TrainerCompose.Quantize(battle.Value.Back, protect);
                var (frontPal, front) = TrainerCompose.Quantize(battle.Value.Front, protect);
                if (TrainerPics.FreeSpace(data))
                {
                    pics.Write(true, back, backPal);
                    pics.Write(false, front, frontPal);
                }
                result.Back = back;
                result.BackPalette = backPal;
                result.Front = front[0];
                result.FrontPalette = frontPal;
            }
            result.Rom = data;
            return result;
        }
    }
}
