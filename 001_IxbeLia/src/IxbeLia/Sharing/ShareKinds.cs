/*
 * Gives each share kind an item number and a one-letter tag, and converts byte arrays to and from
 * lowercase hex text. StyleLook captures a player's hair, body variant, voice, pitch and seven
 * colours. It packs them into a fixed 28-byte record whose hex form is the shared payload, and can
 * also write and read an indented JSON template. The name is not in that record; it travels on its
 * own through NameHex and NameFromHex. A decoded look is put onto a player with ApplyTo, or onto a
 * fresh Player through Mannequin for drawing a preview.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Sharing
{
    /// <summary>
    /// Helpers for the kinds of things this client passes directly between itself and another
    /// player: the item that stands for each kind, its letter, and hex encoding.
    /// </summary>
    public static class ShareKinds
    {

        /// <summary>
        /// Character and Style have their own item numbers; every other kind falls to the default.
        /// </summary>
        public static int Item(ShareKind kind)
        {
            switch (kind)
            {
                case ShareKind.Character: return 498;
                case ShareKind.Style: return 1071;
                default: return 3061;
            }
        }

        /// <summary>
        /// Same fallback shape as Item: any kind not named here gets the default letter.
        /// </summary>
        public static char Letter(ShareKind kind)
        {
            switch (kind)
            {
                case ShareKind.Character: return 'k';
                case ShareKind.Style: return 'y';
                default: return 'w';
            }
        }

        /// <summary>
        /// Each byte becomes two lowercase digits, so {0x0A, 0xFF} gives "0aff" and the output is
        /// always twice the input length.
        /// </summary>
        public static string Hex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes) { sb.Append(b.ToString("x2")); }
            return sb.ToString();
        }

        public static byte[] FromHex(string hex)
        {
            // Null or odd-length input returns null rather than a partial array, and one bad pair
            // anywhere also returns null. HexNumber parsing reads either case, so "0AFF" decodes
            // like "0aff".
            if (hex == null || hex.Length % 2 != 0) { return null; }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }

        /// <summary>The name is told across separately from the look, to keep a share code
        /// within the size there is; it is hex again because the item name carries only ASCII.</summary>
        public static string NameHex(string name)
        {
            // The name is trimmed and then shortened one character at a time until it fits: 30
            // ASCII letters lose their last 6. The hex result is therefore at most 48 digits.
            name = (name ?? "").Trim();
            // At most 24 bytes of UTF-8; a longer name is cut from the end.
            while (Encoding.UTF8.GetByteCount(name) > 24) { name = name.Substring(0, name.Length - 1); }
            return Hex(Encoding.UTF8.GetBytes(name));
        }

        public static string NameFromHex(string hex)
        {
            byte[] bytes = FromHex(hex);
            // Bad hex yields an empty name, never null.
            return bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        }
    }

    public sealed class StyleLook
    {
        /// <summary>
        /// 1 version byte + 2 hair + 1 body variant + 1 voice + 2 pitch + 7 colours × 3 bytes = 28.
        /// </summary>
        public const int Size = 28;

        public int Hair;
        public int SkinVariant;
        public int Voice;
        public float VoicePitch;

        /// <summary>Ships the palette as well, so a share arrives with its colours and nothing
        /// has to be applied by hand afterwards.</summary>
        public static StyleLook Of(Player p)
        {
            // Color is a struct, so the look holds its own copies and later changes to the player
            // do not reach it.
            return new StyleLook
            {
                Hair = p.hair, SkinVariant = p.skinVariant, Voice = p.voiceVariant, VoicePitch = p.voicePitchOffset,
                HairColor = p.hairColor, EyeColor = p.eyeColor, SkinColor = p.skinColor,
                ShirtColor = p.shirtColor, UnderShirtColor = p.underShirtColor, PantsColor = p.pantsColor,
                ShoeColor = p.shoeColor, Name = p.name ?? ""
            };
        }

        public void ApplyTo(Player p)
        {
            // Out-of-range hair and body variants are left as the player has them.
            if (Hair >= 0 && Hair < 228) { p.hair = Hair; }
            // Voice, pitch and all colours are applied without any range check.
            if (SkinVariant >= 0 && SkinVariant < PlayerVariantID.Count) { p.skinVariant = SkinVariant; }
            p.voiceVariant = Voice;
            p.voicePitchOffset = VoicePitch;
            p.hairColor = HairColor;
            p.eyeColor = EyeColor;
            p.skinColor = SkinColor;
            p.shirtColor = ShirtColor;
            p.underShirtColor = UnderShirtColor;
            p.pantsColor = PantsColor;
            p.shoeColor = ShoeColor;
        }

        /// <summary>A body built from a look, rather than the local player's own, so the same
        /// renderer that draws an open style preview can draw this one.</summary>
        public Player Mannequin()
        {
            // The name is set before ApplyTo, which does not touch it. PlayerFrame runs last, once
            // every appearance field is in place.
            Player p = new Player();
            p.name = Name;
            ApplyTo(p);
            // Clears hair dye so the stored hair colour is what shows.
            p.hairDye = 0;
            p.PlayerFrame();
            return p;
        }

        public byte[] ToBytes()
        {
            byte[] bytes = new byte[Size];
            // Format version; FromBytes rejects any record whose first byte is not 1.
            bytes[0] = 1;
            // A negative hair value is stored as 0.
            BitConverter.GetBytes((ushort)Math.Max(0, Hair)).CopyTo(bytes, 1);
            // Only the low byte survives, so a variant of 300 would read back as 44.
            bytes[3] = (byte)SkinVariant;
            bytes[4] = (byte)Voice;
            // Pitch is kept in thousandths: 0.25 becomes 250 and reads back as 0.25. Only pitches
            // within about ±32.767 fit a short.
            BitConverter.GetBytes((short)Math.Round(VoicePitch * 1000f)).CopyTo(bytes, 5);
            // Colours start at offset 7, three bytes each with alpha dropped, so the shoe colour
            // ends at byte 27.
            int at = 7;
            foreach (Color c in new[] { HairColor, EyeColor, SkinColor, ShirtColor, UnderShirtColor, PantsColor, ShoeColor })
            {
                bytes[at++] = c.R; bytes[at++] = c.G; bytes[at++] = c.B;
            }
            return bytes;
        }

        public static StyleLook FromBytes(byte[] b)
        {
            // A null record, one shorter than 28 bytes, or an unknown version byte gives null.
            // Longer arrays are accepted and their extra bytes ignored.
            if (b == null || b.Length < Size || b[0] != 1) { return null; }
            // Hair is read unclamped; ApplyTo is what keeps it in range.
            StyleLook look = new StyleLook
            {
                Hair = BitConverter.ToUInt16(b, 1),
                SkinVariant = b[3],
                Voice = b[4],
                VoicePitch = BitConverter.ToInt16(b, 5) / 1000f
            };
            Color[] colours = new Color[7];
            // Colour i sits at offsets 7+3i to 9+3i, in the same order ToBytes wrote them.
            for (int i = 0; i < 7; i++) { colours[i] = new Color(b[7 + i * 3], b[8 + i * 3], b[9 + i * 3]); }
            look.HairColor = colours[0]; look.EyeColor = colours[1]; look.SkinColor = colours[2];
            look.ShirtColor = colours[3]; look.UnderShirtColor = colours[4]; look.PantsColor = colours[5]; look.ShoeColor = colours[6];
            return look;
        }

        /// <summary>
        /// Name is not encoded, so a look rebuilt by FromHex has an empty Name until the caller
        /// sets it.
        /// </summary>
        public string Hex() { return ShareKinds.Hex(ToBytes()); }
        public static StyleLook FromHex(string hex) { return FromBytes(ShareKinds.FromHex(hex)); }

        /// <summary>The same look as a plain, indented JSON template file.</summary>
        public string ToTemplate()
        {
            // Colours are written as "#RRGGBB" in uppercase. The name is not included.
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "version", 1 },
                { "hairStyle", Hair },
                { "clothingStyle", SkinVariant },
                { "voiceStyle", Voice },
                { "voicePitch", VoicePitch },
                { "hairColor", HexOf(HairColor) },
                { "eyeColor", HexOf(EyeColor) },
                { "skinColor", HexOf(SkinColor) },
                { "shirtColor", HexOf(ShirtColor) },
                { "underShirtColor", HexOf(UnderShirtColor) },
                { "pantsColor", HexOf(PantsColor) },
                { "shoeColor", HexOf(ShoeColor) }
            }, Formatting.Indented);
        }

        static string HexOf(Color c) { return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"); }

        /// <summary>Reads the template back. Returns null for anything that does not look like
        /// one, which keeps the unknown path falling through.</summary>
        public static StyleLook FromTemplate(string text)
        {
            // A cheap substring test rejects text lacking either key before any JSON parsing is
            // tried.
            if (string.IsNullOrEmpty(text)
                || text.IndexOf("hairStyle", StringComparison.OrdinalIgnoreCase) < 0
                || text.IndexOf("skinColor", StringComparison.OrdinalIgnoreCase) < 0) { return null; }
            try
            {
                // Only the span from the first '{' to the last '}' is parsed, so text around the
                // object is tolerated.
                int open = text.IndexOf('{');
                int close = text.LastIndexOf('}');
                if (open < 0 || close <= open) { return null; }
                Dictionary<string, object> d = JsonConvert.DeserializeObject<Dictionary<string, object>>(text.Substring(open, close - open + 1));
                if (d == null) { return null; }
                // Keys are matched case-insensitively.
                Dictionary<string, object> lower = new Dictionary<string, object>();
                // If two keys differ only in case, the later one wins.
                foreach (KeyValuePair<string, object> kv in d) { lower[kv.Key.ToLowerInvariant()] = kv.Value; }
                StyleLook look = new StyleLook();
                // Missing keys fall back to hair 0, clothing 0, voice 1 and pitch 0; missing
                // colours stay white.
                look.Hair = Int(lower, "hairstyle", 0);
                look.SkinVariant = Int(lower, "clothingstyle", 0);
                look.Voice = Int(lower, "voicestyle", 1);
                // A value that cannot be converted throws, and the catch turns that into a null
                // result.
                look.VoicePitch = lower.TryGetValue("voicepitch", out object vp) ? System.Convert.ToSingle(vp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
                look.HairColor = ReadColor(lower, "haircolor", look.HairColor);
                look.EyeColor = ReadColor(lower, "eyecolor", look.EyeColor);
                look.SkinColor = ReadColor(lower, "skincolor", look.SkinColor);
                look.ShirtColor = ReadColor(lower, "shirtcolor", look.ShirtColor);
                look.UnderShirtColor = ReadColor(lower, "undershirtcolor", look.UnderShirtColor);
                look.PantsColor = ReadColor(lower, "pantscolor", look.PantsColor);
                look.ShoeColor = ReadColor(lower, "shoecolor", look.ShoeColor);
                return look;
            }
            catch { return null; }
        }

        static int Int(Dictionary<string, object> d, string key, int fallback)
        {
            // A JSON number with a fraction is rounded by Convert.ToInt32 rather than rejected.
            return d.TryGetValue(key, out object v) ? System.Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture) : fallback;
        }

        static Color ReadColor(Dictionary<string, object> d, string key, Color fallback)
        {
            // A colour given as anything but a string keeps its fallback.
            if (!d.TryGetValue(key, out object v) || !(v is string s)) { return fallback; }
            s = s.TrimStart('#');
            // Only the first six digits count: "#FF800080" reads as FF8000, which gives (255, 128,
            // 0).
            if (s.Length < 6 || !int.TryParse(s.Substring(0, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb)) { return fallback; }
            return new Color((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff);
        }

        /// <summary>
        /// Every colour starts white, which is what template reads fall back to.
        /// </summary>
        public Color HairColor = Color.White;
        public Color EyeColor = Color.White;
        public Color SkinColor = Color.White;
        public Color ShirtColor = Color.White;
        public Color UnderShirtColor = Color.White;
        public Color PantsColor = Color.White;
        public Color ShoeColor = Color.White;
        /// <summary>
        /// Empty by default; ToBytes never includes it.
        /// </summary>
        public string Name = "";
    }
}
