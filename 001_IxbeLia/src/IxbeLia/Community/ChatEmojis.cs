/*
 * Turns :name: codes in outgoing messages into [i:N] item tags using a fixed table of names and
 * item IDs. Replace is the entry point. Names missing from the table, and messages that start with
 * the command prefix, are returned unchanged. Because the result is a tag the game already
 * understands, the text needs no further handling on the sending side.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IxbeLia.Core;

namespace IxbeLia.Community
{
    /// <summary>
    /// :name: codes in outgoing messages. They become the vanilla [i:] tag, which the server
    /// already knows how to show, so nobody needs the client.
    /// </summary>
    public static class ChatEmojis
    {
        /// <summary>
        /// A name is 1 to 32 letters, digits, underscores, pluses or hyphens between two colons.
        /// Matches never overlap, so in ":a:b:" only ":a:" is tried, and "b:" is left over.
        /// </summary>
        private static readonly Regex Code = new Regex(":([a-z0-9_+\\-]{1,32}):",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Each value is the number placed inside the [i:] tag. Lookup ignores case, so ":Fire:"
        /// and ":fire:" both match. Several names can map to the same number as aliases.
        /// </summary>
        public static readonly Dictionary<string, int> Items = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "skull", 193 }, { "skull_and_crossbones", 1274 },
            { "heart", 58 }, { "hearts", 58 }, { "red_heart", 58 }, { "two_hearts", 1859 },
            { "sparkling_heart", 29 }, { "heartpulse", 1291 }, { "blue_heart", 109 }, { "eyes", 4804 }, { "eye", 43 },
            { "fire", 2701 }, { "flame", 2701 }, { "star", 75 }, { "star2", 75 }, { "stars", 1431 }, { "sparkles", 1431 },
            { "dizzy", 184 }, { "crown", 264 }, { "gem", 1527 }, { "diamond", 182 }, { "ring", 2276 }, { "trophy", 4601 },
            { "moneybag", 3213 }, { "money", 73 }, { "coin", 73 }, { "dollar", 73 },
            { "bomb", 166 }, { "boom", 167 }, { "collision", 167 }, { "dash", 1168 },
            { "rocket", 771 }, { "gift", 1869 }, { "present", 1869 }, { "tada", 1345 }, { "confetti_ball", 1345 },
            { "partying_face", 3732 }, { "balloon", 159 }, { "cake", 3750 }, { "birthday", 3750 },
            { "pizza", 4029 }, { "hamburger", 4015 }, { "burger", 4015 }, { "fries", 4021 }, { "hotdog", 4025 },
            { "spaghetti", 4036 }, { "meat_on_bone", 4037 }, { "cut_of_meat", 4037 }, { "egg", 4020 },
            { "cookie", 4017 }, { "icecream", 4026 }, { "ice_cream", 4026 }, { "candy", 1867 }, { "lollipop", 1734 },
            { "coffee", 5042 }, { "tea", 5009 }, { "beer", 353 }, { "beers", 353 }, { "sake", 2266 },
            { "tropical_drink", 4619 }, { "milkshake", 4027 },
            { "apple", 4009 }, { "banana", 4283 }, { "cherries", 4286 }, { "grapes", 4023 }, { "lemon", 4291 },
            { "peach", 4293 }, { "pineapple", 4294 }, { "coconut", 4287 }, { "mango", 4292 },
            { "mushroom", 5 }, { "rose", 208 }, { "hibiscus", 208 }, { "sunflower", 63 }, { "cactus", 276 },
            { "seedling", 27 }, { "chestnut", 27 },
            { "pumpkin", 1725 }, { "jack_o_lantern", 1813 }, { "ghost", 1752 }, { "zombie", 1304 },
            { "smiling_imp", 4549 }, { "imp", 4549 }, { "clown", 503 }, { "clown_face", 503 },
            { "robot", 263 }, { "tophat", 239 }, { "sunglasses", 237 }, { "cool", 237 },
            { "sob", 23 }, { "poop", 5395 }, { "shit", 5395 }, { "toilet", 358 },
            { "frog", 2121 }, { "fish", 261 }, { "tropical_fish", 261 }, { "duck", 2123 }, { "bird", 2015 },
            { "owl", 4395 }, { "penguin", 2205 }, { "turtle", 4464 }, { "snail", 2006 }, { "rabbit", 2019 },
            { "bunny", 2019 }, { "mouse", 2003 }, { "rat", 4375 }, { "scorpion", 2157 }, { "worm", 2002 },
            { "squirrel", 2018 }, { "butterfly", 1994 }, { "cricket", 2740 }, { "bee", 842 }, { "unicorn", 526 },
            { "feather", 320 }, { "bone", 154 }, { "tooth", 69 },
            { "spider_web", 150 }, { "dagger", 24 }, { "crossed_swords", 65 }, { "sword", 65 }, { "gun", 164 },
            { "pistol", 2269 }, { "pick", 1 }, { "hammer", 7 }, { "axe", 10 }, { "shield", 156 },
            { "key", 327 }, { "old_key", 329 }, { "bell", 507 }, { "musical_note", 576 }, { "notes", 576 },
            { "harp", 508 }, { "book", 149 }, { "books", 354 }, { "clock", 17 }, { "watch", 17 },
            { "crystal_ball", 487 }, { "umbrella", 946 }, { "cloud", 751 }, { "cloud_rain", 765 },
            { "snowflake", 664 }, { "snowball", 949 }, { "rainbow", 495 }, { "sun", 899 }, { "sunny", 899 },
            { "moon", 900 }, { "crescent_moon", 485 }, { "zap", 898 }, { "candle", 8 }, { "torch", 8 },
            { "wood", 9 }, { "potion", 188 }, { "test_tube", 188 },
            { "santa", 588 }, { "cowboy", 873 }, { "pirate_flag", 876 }, { "mage", 238 }, { "wizard", 238 },
            { "brain", 2104 }, { "angel", 520 }, { "new_moon_with_face", 521 },
        };

        /// <summary>Swaps known codes for item tags; commands and unknown codes pass through untouched.</summary>
        public static string Replace(string text)
        {
            // These are quick exits: empty text, text with no colon, or text that starts with the
            // command prefix.
            if (string.IsNullOrEmpty(text) || text.IndexOf(':') < 0 || text[0] == ChatCommands.CommandSpecifier)
                return text;

            // A name that is not in the table keeps its full match, colons included. For example,
            // "gg :fire: :nope:" becomes "gg [i:2701] :nope:".
            return Code.Replace(text, m => Items.TryGetValue(m.Groups[1].Value, out int item) ? "[i:" + item + "]" : m.Value);
        }
    }
}
