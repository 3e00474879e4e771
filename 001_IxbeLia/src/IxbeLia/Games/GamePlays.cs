/*
 * Keeps a play count for each game key in one settings string of "key=count" pairs joined by ';',
 * and uses those counts to sort the default game list. Count and Order both rebuild a dictionary
 * from that string through Read, so the string is the only state and every call sees the latest
 * value. CountMatch maps a match's game to its key and goes through Count; a game it does not
 * recognise is not counted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;
using Terraria.Localization;
using Terraria.UI.Chat;

namespace IxbeLia.Games
{
    /// <summary>
    /// How often each game has been played on this machine, counted per name, so the most played
    /// games can be offered first. Kept in the client settings rather than per character.
    /// </summary>
    public static class GamePlays
    {
        /// <summary>
        /// These keys are written into the counts string, so none may contain ';' or '=' because
        /// Read splits on both.
        /// </summary>
        public const string Casino = "casino";
        public const string Chess = "chess";
        public const string Gba = "gba";
        public const string Tetris = "tetris";
        public const string Snake = "snake";
        public const string TetrisVersus = "versus";
        public const string TicTacToe = "ttt";
        public const string PingPong = "pong";

        /// <summary>The order before anybody has played, which is just the order the games are in.</summary>
        public static readonly string[] Default = new string[] { Casino, Gba, Chess, Tetris, Snake,
            TetrisVersus, TicTacToe, PingPong };

        /// <summary>
        /// Serialized counts, e.g. "chess=3;pong=1"; an empty string means nothing has been played.
        /// </summary>
        [Setting("GamesPlayed")]
        public static string Played = "";

        public static void Count(string key)
        {
            // Read, bump, rewrite: a key that is missing reads as 0, so the first play stores 1.
            var counts = Read();
            counts.TryGetValue(key, out int n);
            counts[key] = n + 1;
            // The whole string is rebuilt from the dictionary, which drops any entries that Read
            // skipped as malformed.
            Played = string.Join(";", counts.Select(p =>
                p.Key + "=" + p.Value.ToString(CultureInfo.InvariantCulture)));
            // If the save fails, the error is logged and the new count is kept in memory.
            try { ClientSettings.Save(); }
            catch (Exception e) { ClientLog.LogException(e); }
        }

        public static void CountMatch(PipeGame game)
        {
            // Each game is matched by reference against that game's static PipeGame instance.
            if (game == IxbeLia.Games.Chess.Game)
                Count(Chess);
            else if (game == TetrisBattle.Game)
                Count(TetrisVersus);
            else if (game == IxbeLia.Games.TicTacToe.Game)
                Count(TicTacToe);
            else if (game == IxbeLia.Games.PingPong.Game)
                Count(PingPong);
        }

        public static string[] Order()
        {
            var counts = Read();
            // Higher counts come first, and ties keep their Default order. With chess=2 and
            // pong=2, Chess (index 2) comes before PingPong (index 7). Keys that are not in
            // Default are left out.
            return Default.Select((key, index) => new { key, index, count = counts.TryGetValue(key, out int n) ? n : 0 })
                .OrderByDescending(g => g.count).ThenBy(g => g.index).Select(g => g.key).ToArray();
        }

        private static Dictionary<string, int> Read()
        {
            var counts = new Dictionary<string, int>();
            // A null Played counts as empty, and empty pieces such as a trailing ';' are dropped.
            foreach (string entry in (Played ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = entry.IndexOf('=');
                // The key must be non-empty and the count must be a positive invariant integer. So
                // "=5", "a=0" and "b=x" are all skipped, and a repeated key keeps its last value.
                if (equals > 0 && int.TryParse(entry.Substring(equals + 1), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out int n) && n > 0)
                    counts[entry.Substring(0, equals)] = n;
            }
            return counts;
        }
    }
}
