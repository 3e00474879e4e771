/*
 * Suggests completions for the chat line in three cases: a server command that starts with '/', a
 * client command that starts with the command specifier, and an emoji name after a colon. Compute
 * builds a Suggestion from several sources: learned history entries, the built-in server usage
 * templates, registered client commands and abbreviations, and active player names. It ranks them
 * by learned score and then by a fixed order. Active caches that result for the current chat text.
 * Tab and Apply write the chosen option into Main.chatText and keep a cycle state so repeated Tab
 * steps through the options. DrawGhost paints the unmatched tail or a usage hint after the cursor,
 * and Learn records executed lines into a per-server history that is loaded lazily, trimmed by
 * score and rewritten after every change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI.Chat;
using IxbeLia.Core;
using IxbeLia.Networking;

namespace IxbeLia.Community
{
    // Terminal-style auto-suggestion for the chat line. While a command is
    // typed, a grey ghost of the most likely completion is drawn after the
    // cursor and Tab accepts it.
    //
    // Suggestions are ranked by:
    //   1. Local history: every command you run is remembered per server and
    //      weighted by frequency with recency decay, and also folded into a
    //      per-command-head score that prefers the arguments you actually use.
    //   2. The server commands: a built-in list of usage lines gives the
    //      command names and the arguments they take.
    public static class CommandAutocomplete
    {
        /// <summary>
        /// When set, Compute returns a suggestion with no options for any line starting with the
        /// client command specifier.
        /// </summary>
        [Setting("NoCommandAutocomplete")]
        public static bool NoClient;

        /// <summary>
        /// When set, Compute returns a suggestion with no options for any line starting with '/'.
        /// </summary>
        [Setting("NoServerCommandAutocomplete")]
        public static bool NoServer;

        // Stop remembering what is typed (history and the stored summary); the
        // argument completion of the registered commands is unaffected.
        [Setting("NoSmartAutocomplete")]
        public static bool NoLearning;

        /// <summary>
        /// Once Learn pushes the history past this count, it sorts entries by Score and drops the
        /// lowest, so the saved file never holds more lines than this.
        /// </summary>
        private const int MaxEntries = 400;
        /// <summary>
        /// Learn ignores a trimmed line longer than this, so overlong pasted text is never stored.
        /// </summary>
        private const int MaxLineLength = 150;

        // Word tokens which can never be arguments of any command: what a word
        // template's placeholder stands for.
        private static readonly HashSet<string> Placeholders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "player", "players", "name", "id", "text", "n", "number", "ticks",
            "message", "folder", "value", "tile", "rate", "item", "file", "command", "time", "code",
            "amount", "x", "y", "link", "second", "seconds", "percent", "npc", "projectile", "height",
            "width", "abbreviation", "rrggbb", "section", "stack", "prefix", "hearts", "path", "port",
            "ip", "key", "uuid", "url", "query", "question", "words", "what", "count", "lines", "speed",
            "song", "search", "character", "type", "style", "seed", "volume", "user", "nick", "language",
            "lang", "model", "prompt", "times", "min", "max", "note", "rotation", "damage", "enemy",
            "wall", "buff", "idea", "your", "from", "to", "in", "as", "per",
        };

        // Server command usages, split into templates for the command names
        // and the arguments they take.
        private static readonly string[] ServerUsages =
        {
            "login [password]", "login <username> <password>", "register <password>", "logout",
            "password <oldpassword> <newpassword>", "help [command/page]", "playing|online|who [-i]",
            "me <text>", "party|p <team chat text>", "whisper|w|tell|pm|dm <player> <message>",
            "reply|r <message>", "wallow|wa", "rules", "motd", "spawn", "home", "warp [name]",
            "warp list [page]", "warp add <name>", "warp del <name>", "warp hide <name> <true/false>",
            "warp send <player> <warpname>", "tp <player> [player 2]", "tphere <player|*>",
            "tpnpc <npc>", "tppos <tile x> <tile y>", "tpallow", "pos [player]", "death",
            "pvpdeath", "alldeath", "allpvpdeath", "bossdamage", "accountinfo|ai <username>",
            "aliases <command or alias>", "sync", "respawn [player]", "kick <player> [reason]",
            "ban add <target> [reason] [duration] [flags]", "ban del <ticket number>", "ban list [page]",
            "ban details <ticket number>", "ban help [command]", "mute|unmute <player> [reason]",
            "user add <username> <password> <group>", "user del <username>",
            "user password <username> <newpassword>", "user group <username> <newgroup>",
            "user help", "userinfo|ui <player>", "tempgroup <username> <new group> [time]",
            "group add <group name> [permissions]", "group del <group name>",
            "group addperm <group name> <permissions...>", "group delperm <group name> <permissions...>",
            "group listperm <group name> [page]", "group list [page]",
            "group parent <group name> [new parent group name]", "group prefix <group name> [new prefix]",
            "group suffix <group name> [new suffix]", "group color <group name> [rrr,ggg,bbb]",
            "group rename <group> <new name>", "group help", "su", "sudo <command>",
            "broadcast|bc|say <message>", "item|i <item name/id> [item amount] [prefix id/name]",
            "give|g <item type/id> <player> [item amount] [prefix id/name]",
            "buff <buff id/name> [time in seconds]", "gbuff|buffplayer <player> <buff id/name> [time in seconds]",
            "heal [player]", "godmode|god [player]", "kill|slay <player>", "slap <player> [damage]",
            "annoy <player> [seconds]", "rocket <player>", "firework <player> [red/green/blue/yellow]",
            "spawnboss|sb <boss type> [amount]", "spawnmob|sm <mob type> [amount]", "butcher [mob type]",
            "renamenpc <guide, nurse, etc.> <newname>", "maxspawns <count/default/superfast>",
            "spawnrate <rate/default/fast>", "clear <item/npc/projectile> [radius]", "clearangler [player]",
            "time <day/night/noon/midnight/hh:mm>", "wind <speed in mph>",
            "worldevent <meteor/fullmoon/bloodmoon/eclipse/invasion/sandstorm/rain/lanternsnight/meteorshower>",
            "worldevent invasion [invasion type] [invasion wave]",
            "worldmode|gamemode <normal/expert/master/journey>", "hardmode",
            "evil <corruption/crimson>", "grow <tree/epictree/mushroom/cactus/herb/palm/...>",
            "forcehalloween", "forcexmas", "antibuild", "protectspawn", "setspawn", "setdungeon",
            "settle", "save", "worldinfo", "serverinfo", "region define <name>", "region delete <name>",
            "region set <1/2>", "region clear", "region allow <name> <region>", "region remove <name> <region>",
            "region allowg <group> <region>", "region removeg <group> <region>", "region list [page]",
            "region info <region> [-d] [page]", "region protect <name> <true/false>", "region z <name> <#>",
            "region resize <region> <u/d/l/r> <amount>", "region rename <region> <new name>",
            "region tp <region>", "region name [-u] [-z] [-p]", "region help", "itemban add <item name>",
            "itemban del <item name>", "itemban allow <item name> <group name>",
            "itemban disallow <item name> <group name>", "itemban list [page]", "projban add <proj id>",
            "projban del <id>", "projban allow <id> <group>", "projban disallow <id> <group name>",
            "projban list [page]", "tileban add <tile id>", "tileban del <id>", "tileban allow <id> <group>",
            "tileban disallow <id> <group name>", "tileban list [page]", "whitelist <ip[/range]>",
            "overridessc|ossc <player name>", "savessc", "uploadssc [player]", "displaylogs", "reload",
            "serverpassword <password>", "version", "checkupdates", "off|exit|stop [reason]",
            "off-nosave|exit-nosave|stop-nosave [reason]", "rest listusers [page]", "rest destroytokens",
            "setup <code>", "dump-reference-data", "roll",
        };

        /// <summary>
        /// Learned history shared by every server; each Entry's Server field keeps them apart.
        /// Filled once from disk by EnsureLoaded and changed only by Learn.
        /// </summary>
        private static readonly List<Entry> _entries = new List<Entry>();
        /// <summary>
        /// Server command names in the order they first appear in ServerUsages. AddServerCommands
        /// uses the index as a tie-break order, so built-in names keep their list order among equal
        /// scores.
        /// </summary>
        private static List<string> _serverNames;
        /// <summary>
        /// Maps each server command name, case-insensitively, to every usage template that lists it
        /// among its '|' alternatives. A template is the word array from SplitUsage, and its first
        /// word still holds all the alternatives.
        /// </summary>
        private static Dictionary<string, List<string[]>> _serverTemplates;
        /// <summary>
        /// Set before the file is read, so a failed or missing read is not retried later.
        /// </summary>
        private static bool _loaded;

        /// <summary>
        /// Suggestion computed for the current chat text. It is reused until the text changes, and
        /// Learn and a finishing Apply clear it.
        /// </summary>
        private static Suggestion _current;
        /// <summary>
        /// While Tab is cycling, this holds the suggestion whose option was written into the chat
        /// line, and _cycleText holds the exact text written. As long as chatText still equals that
        /// text, Active returns this suggestion instead of recomputing from the filled-in line.
        /// </summary>
        private static Suggestion _cycle;
        private static string _cycleText;
        /// <summary>
        /// Index into Options of the option shown by DrawGhost or applied by Tab; reset to 0
        /// whenever a fresh suggestion is computed.
        /// </summary>
        private static int _selected;
        /// <summary>
        /// Built lazily by HeadScore with keys like "server|/head" plus "*|/head" for all servers
        /// together; Learn sets it to null so new history is counted.
        /// </summary>
        private static Dictionary<string, double> _headScores;

        private static readonly Color GhostColor = new Color(125, 125, 135);
        private static readonly Color UsageColor = new Color(150, 155, 175);

        private static bool Smart => !NoLearning;

        /// <summary>
        /// Builds the template tables on first use; later calls return at once. Example:
        /// "whisper|w|tell|pm|dm &lt;player&gt; &lt;message&gt;" becomes three words, and the same
        /// array is registered under whisper, w, tell, pm and dm.
        /// </summary>
        private static void EnsureServerTemplates()
        {
            if (_serverTemplates != null)
            {
                return;
            }

            _serverNames = new List<string>();
            _serverTemplates = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
            foreach (string usage in ServerUsages)
            {
                string[] words = SplitUsage(usage);
                foreach (string name in words[0].Split('|'))
                {
                    if (!_serverTemplates.TryGetValue(name, out List<string[]> templates))
                    {
                        templates = new List<string[]>();
                        _serverTemplates[name] = templates;
                        _serverNames.Add(name);
                    }
                    templates.Add(words);
                }
            }
        }

        /// <summary>
        /// Splits only on spaces outside brackets, so "&lt;tile x&gt;" and "[time in seconds]" each
        /// stay one word. Example: "tppos &lt;tile x&gt; &lt;tile y&gt;" gives "tppos", "&lt;tile
        /// x&gt;", "&lt;tile y&gt;". depth counts the '&lt;' and '[' still open, and a stray
        /// closing bracket never drives it below zero.
        /// </summary>
        private static string[] SplitUsage(string usage)
        {
            List<string> words = new List<string>();
            int depth = 0;
            int start = 0;
            // The loop runs one step past the end so the last word is flushed. The i > start check
            // means repeated spaces produce no empty words.
            for (int i = 0; i <= usage.Length; i++)
            {
                if (i == usage.Length || (usage[i] == ' ' && depth == 0))
                {
                    if (i > start)
                    {
                        words.Add(usage.Substring(start, i - start));
                    }
                    start = i + 1;
                }
                else if (usage[i] == '<' || usage[i] == '[')
                {
                    depth++;
                }
                else if (usage[i] == '>' || usage[i] == ']')
                {
                    depth = Math.Max(0, depth - 1);
                }
            }
            return words.ToArray();
        }

        /// <summary>
        /// A template word is literal when it does not open with a bracket, like "list" in "warp
        /// list [page]". An empty token counts as not literal.
        /// </summary>
        private static bool IsLiteral(string token)
        {
            return token.Length > 0 && token[0] != '<' && token[0] != '[';
        }

        /// <summary>
        /// Adds argument completions for a '/' line that already contains a space. tokens[0] is the
        /// typed command name; a name with no templates adds nothing and leaves the usage unset.
        /// </summary>
        private static void AddServerArguments(List<Candidate> candidates, Suggestion s,
            string text, string before, string word)
        {
            EnsureServerTemplates();
            string[] tokens = text.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0 || !_serverTemplates.TryGetValue(tokens[0], out List<string[]> all))
            {
                return;
            }

            // completed counts the words fully typed, including the command name; a word still
            // being typed is left out. Example: "/warp l" gives tokens warp and l, word "l",
            // completed 1. "/warp " gives the single token warp, word "", completed 1.
            int completed = word.Length > 0 ? tokens.Length - 1 : tokens.Length;
            List<string[]> templates = new List<string[]>();
            foreach (string[] template in all)
            {
                bool match = true;
                // A template is kept when every literal among the already typed argument positions
                // equals the typed word, ignoring case. Placeholder positions accept anything, and
                // typed words beyond the template's length are not checked.
                for (int j = 1; j < completed && j < template.Length; j++)
                {
                    if (IsLiteral(template[j]) && !string.Equals(template[j], tokens[j], StringComparison.OrdinalIgnoreCase))
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                {
                    templates.Add(template);
                }
            }

            // Orders start at 50 so that, at equal score, these literals sort ahead of the usage
            // literals and player names that Compute numbers from 100.
            int order = 50;
            if (word.Length > 0)
            {
                foreach (string[] template in templates)
                {
                    // Only a literal at the position being typed that is longer than the typed
                    // part is offered. Example: "/warp l" offers "/warp list", and "/warp d"
                    // offers "/warp del". The early return means no usage hint is set while a word
                    // is partly typed.
                    if (completed < template.Length && IsLiteral(template[completed])
                        && template[completed].Length > word.Length
                        && template[completed].StartsWith(word, StringComparison.OrdinalIgnoreCase))
                    {
                        candidates.Add(new Candidate { Text = before + template[completed], Word = true, Order = order++ });
                    }
                }
                return;
            }

            // Nothing typed yet for this word: show the possible arguments,
            // grey, the way a shell lists directory entries. With several
            // alternatives the usage line alone is the hint.
            List<string> usages = new List<string>();
            foreach (string[] template in templates)
            {
                if (completed >= template.Length)
                {
                    continue;
                }
                if (IsLiteral(template[completed]))
                {
                    if (!usages.Contains(template[completed]))
                    {
                        usages.Add(template[completed]);
                    }
                    continue;
                }
                // A placeholder adds the rest of its template only when it is the sole matching
                // template or nothing has been collected yet. Example: "/tp " gives "<player>
                // [player 2]". "/warp " first adds "[name]", then the literals, giving "[name] |
                // list | add | del | hide | send".
                if (templates.Count == 1 || usages.Count == 0)
                {
                    string rest = string.Join(" ", template, completed, template.Length - completed);
                    if (!usages.Contains(rest))
                    {
                        usages.Add(rest);
                    }
                }
            }
            // DrawGhost shows this usage only when no option yields a ghost.
            if (usages.Count > 0)
            {
                s.Usage = string.Join(" | ", usages);
            }
        }

        /// <summary>
        /// One entry per line, with tab-separated fields: count, last use in Unix seconds, server
        /// key, then the text.
        /// </summary>
        private static string HistoryPath => Path.Combine(ClientSettings.IxbeLiaFolder, "CommandHistory.txt");

        // History is kept per server, so new servers start from empty history
        // instead of remembering /tp of a world the player never entered.
        private static string ServerKey =>
            Main.netMode != 1 ? "local" :
            ((Netplay.ServerIPText ?? "").Trim().ToLowerInvariant()) + ":" + Netplay.ListenPort;

        /// <summary>
        /// Returns the cycling suggestion while the chat line still holds what Tab wrote; any other
        /// edit ends the cycle. Otherwise it recomputes only when the text differs from the cached
        /// suggestion. If Compute throws, the error is logged and an empty suggestion for this text
        /// is cached, so the same text is not computed again until it changes.
        /// </summary>
        private static Suggestion Active
        {
            get
            {
                string text = Main.chatText ?? "";
                if (_cycle != null && text == _cycleText)
                {
                    return _cycle;
                }

                _cycle = null;
                if (_current == null || _current.Text != text)
                {
                    try
                    {
                        _current = Compute(text);
                    }
                    catch (Exception e)
                    {
                        ClientLog.LogException(e);
                        _current = new Suggestion { Text = text };
                    }
                    _selected = 0;
                }
                return _current;
            }
        }

        // -------------------------------------------------------------- learn

        public static void Learn(string line)
        {
            try
            {
                // Nothing is stored when learning is off, or when the trimmed line is shorter than
                // 2 characters, longer than MaxLineLength or contains a newline.
                line = (line ?? "").Trim();
                if (!Smart || line.Length < 2 || line.Length > MaxLineLength || line.IndexOf('\n') >= 0)
                {
                    return;
                }

                string server;
                // '/' lines are stored under the current server key. Client command lines are
                // stored under "" and only when their head is registered or resolves through
                // Resolve, so mistyped commands are not learned. Any other chat text is never
                // stored.
                if (line[0] == '/')
                {
                    server = ServerKey;
                }
                else if (line[0] == ChatCommands.CommandSpecifier)
                {
                    ChatCommands.EnsureRegistered();
                    string command = Head(line);
                    if (!CommandRegistry.IsRegistered(command) && Resolve(command) == null)
                    {
                        return;
                    }
                    server = "";
                }
                else
                {
                    return;
                }

                EnsureLoaded();
                // Collapsing double spaces makes "/tp  Bob" and "/tp Bob" one entry. Matching is
                // case-insensitive but only within the same server key.
                line = CollapseSpaces(line);
                Entry entry = _entries.Find(e => e.Server == server
                    && string.Equals(e.Text, line, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    entry = new Entry { Text = line, Server = server };
                    _entries.Add(entry);
                }
                entry.Text = line; // keep the casing used last time
                entry.Count++;
                entry.Last = Now;

                // Example of the trim order: a new entry with count 1 scores 1 + 2 = 3, while an
                // entry used 7 times two days ago scores 3 + 0.74, about 3.74, so the older entry
                // ranks higher. The sort also reorders the list that Save writes.
                if (_entries.Count > MaxEntries)
                {
                    _entries.Sort((a, b) => Score(b).CompareTo(Score(a)));
                    _entries.RemoveRange(MaxEntries, _entries.Count - MaxEntries);
                }

                // Clearing both caches makes the next Active call and HeadScore lookup include the
                // new entry.
                _current = null;
                _headScores = null;
                Save();
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Score is log2(1 + count) plus a recency bonus of 2·exp(-hours/48). Example: count 3 used
        /// just now gives 2 + 2 = 4. After 48 hours it gives 2 + 0.74, about 2.74, and after a week
        /// the bonus is about 0.06. A Last in the future is clamped to age 0.
        /// </summary>
        private static double Score(Entry entry)
        {
            double age = Math.Max(0, (Now - entry.Last) / 3600.0);
            return Math.Log(1 + entry.Count, 2) + 2 * Math.Exp(-age / 48.0);
        }

        /// <summary>
        /// Takes the word after the one-character prefix, lowercased: "/Warp add x" gives "warp"
        /// and "/home" gives "home". The line must be non-empty.
        /// </summary>
        private static string Head(string line)
        {
            int space = line.IndexOf(' ');
            return (space < 0 ? line.Substring(1) : line.Substring(1, space - 1)).ToLowerInvariant();
        }

        /// <summary>
        /// The loop is needed because one pass of Replace on three spaces leaves two: "a   b"
        /// becomes "a  b", then "a b".
        /// </summary>
        private static string CollapseSpaces(string line)
        {
            while (line.Contains("  "))
            {
                line = line.Replace("  ", " ");
            }
            return line;
        }

        /// <summary>
        /// Reads the history only on the first call. Each row is split into at most four fields so
        /// a tab inside the text stays part of it. Rows with unparsable numbers or text shorter
        /// than 2 characters are skipped, and a read error is logged, keeping whatever rows were
        /// already added.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (_loaded)
            {
                return;
            }
            _loaded = true;

            try
            {
                if (!File.Exists(HistoryPath))
                {
                    return;
                }
                foreach (string raw in File.ReadAllLines(HistoryPath))
                {
                    string[] parts = raw.Split(new[] { '\t' }, 4);
                    if (parts.Length == 4
                        && int.TryParse(parts[0], out int count)
                        && long.TryParse(parts[1], out long last)
                        && parts[3].Length > 1)
                    {
                        _entries.Add(new Entry { Count = count, Last = last, Server = parts[2], Text = parts[3] });
                    }
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        // Written straight away: a crash moments later loses nothing that was
        // typed before it. Growth stays bounded by Learn, which trims to its
        // most useful lines.
        private static void Save()
        {
            // Rewrites the whole file from _entries in their current order. A failure is only
            // logged, and the in-memory history stays as it is.
            try
            {
                Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
                List<string> lines = new List<string>(_entries.Count);
                foreach (Entry entry in _entries)
                {
                    lines.Add(entry.Count.ToString(CultureInfo.InvariantCulture) + "\t"
                        + entry.Last.ToString(CultureInfo.InvariantCulture) + "\t" + entry.Server + "\t" + entry.Text);
                }
                File.WriteAllLines(HistoryPath, lines);
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        // -------------------------------------------------------------- rank

        private static double HeadScore(char prefix, string head, string server)
        {
            // Adds up entry scores per command head. An entry with no arguments contributes its
            // full Score, and one with arguments contributes 30 percent of it. Each entry counts
            // under its own server and under "*", and server null asks for the "*" total. Example:
            // on server A, "/warp" scoring 4 and "/warp shop" scoring 3 give "A|/warp" = 4 + 0.9 =
            // 4.9.
            if (!Smart)
            {
                return 0;
            }

            if (_headScores == null)
            {
                _headScores = new Dictionary<string, double>();
                foreach (Entry entry in _entries)
                {
                    double weight = entry.Text.IndexOf(' ') < 0 ? Score(entry) : Score(entry) * 0.3;
                    string key = entry.Text[0] + Head(entry.Text);
                    foreach (string srv in new[] { "*", entry.Server })
                    {
                        string full = srv + "|" + key;
                        _headScores[full] = (_headScores.TryGetValue(full, out double old) ? old : 0) + weight;
                    }
                }
            }

            return _headScores.TryGetValue((server ?? "*") + "|" + prefix + head, out double value) ? value : 0;
        }

        // ------------------------------------------------------- compute

        private static Suggestion Compute(string text)
        {
            // Empty text, or text containing a newline, gets a suggestion with no options and no
            // usage.
            Suggestion s = new Suggestion { Text = text };
            if (text.Length == 0 || text.IndexOf('\n') >= 0)
            {
                return s;
            }

            char prefix = text[0];
            // Emoji completion runs before the command checks on every line except client
            // commands, so "/me hi :sm" completes an emoji and returns without server completion.
            if (prefix != ChatCommands.CommandSpecifier && AddEmojis(s, text))
            {
                return s;
            }
            if (prefix != '/' && prefix != ChatCommands.CommandSpecifier)
            {
                return s;
            }
            if ((prefix == '/' && NoServer) || (prefix != '/' && NoClient))
            {
                return s;
            }

            EnsureLoaded();
            bool server = prefix == '/';
            if (!server)
            {
                ChatCommands.EnsureRegistered();
            }
            string serverKey = server ? ServerKey : "";

            List<Candidate> candidates = new List<Candidate>();
            // Every history entry for this server key that extends the typed text,
            // case-insensitively, becomes a candidate scored by Score. These candidates have Word
            // false, so finishing one adds no trailing space.
            foreach (Entry entry in _entries)
            {
                if (Smart && entry.Server == serverKey && entry.Text.Length > text.Length
                    && entry.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                {
                    candidates.Add(new Candidate { Text = entry.Text, Score = Score(entry) });
                }
            }

            // With no space yet, the user is still typing the command name. word is the text after
            // the prefix and may be empty.
            int space = text.IndexOf(' ');
            if (space < 0)
            {
                string word = text.Substring(1);
                if (server)
                {
                    AddServerCommands(candidates, word, serverKey);
                }
                else
                {
                    AddClientCommands(candidates, word);
                }
            }
            else
            {
                // word is the text after the last space, which is empty right after a space, and
                // before keeps everything up to it, so each candidate replaces only the last word.
                int start = text.LastIndexOf(' ') + 1;
                string word = text.Substring(start);
                string before = text.Substring(0, start);

                // Only client lines resolve their head to a help entry; server lines rely on the
                // templates instead.
                CommandInfo command = server ? null : Resolve(text.Substring(1, space - 1).ToLowerInvariant());

                if (word.Length > 0)
                {
                    int order = 100;
                    if (command != null && !string.IsNullOrEmpty(command.Usage))
                    {
                        foreach (string literal in Literals(command.Usage))
                        {
                            if (literal.Length > word.Length
                                && literal.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                            {
                                candidates.Add(new Candidate { Text = before + literal, Word = true, Order = order++ });
                            }
                        }
                    }
                    // Player names are offered for every server argument, and for client commands
                    // whose usage text contains "player"; their order continues after the usage
                    // literals.
                    if (server || (command != null && command.Usage != null && command.Usage.IndexOf("player", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        foreach (string name in PlayerNames(word))
                        {
                            candidates.Add(new Candidate { Text = before + name, Word = true, Order = order++ });
                        }
                    }
                }

                if (server)
                {
                    AddServerArguments(candidates, s, text, before, word);
                }
                else if (command != null && !string.IsNullOrEmpty(command.Usage) && text.Substring(space).Trim().Length == 0)
                {
                    s.Usage = command.Usage;
                }
            }

            // Sorted by higher Score first, then lower Order, then ordinal text. Unscored
            // candidates rank below all history and learned heads. Among them, server template
            // literals (50 and up) come before usage literals and player names (100 and up), which
            // come before command names (1000 and up). Suggestion.Add then drops case-insensitive
            // duplicates, keeping the better-ranked first one.
            candidates.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score)
                : a.Order != b.Order ? a.Order.CompareTo(b.Order) : string.CompareOrdinal(a.Text, b.Text));
            foreach (Candidate candidate in candidates)
            {
                s.Add(candidate.Text, candidate.Word);
            }
            return s;
        }

        // --------------------------------------------------------- vocabulary

        // Emoji names after a lone trailing ':' on any line but a client
        // command; Tab inserts the name and leaves the cursor after the
        // closing ':'.
        private static bool AddEmojis(Suggestion s, string text)
        {
            // The last word must be ':' followed by at least two characters and no further colon.
            // Example: "hi :sm" gives letters "sm", while a finished ":smile:" is skipped. When no
            // name matches, it returns false so command completion can still run.
            int start = text.LastIndexOf(' ') + 1;
            string word = text.Substring(start);
            if (word.Length < 3 || word[0] != ':' || word.IndexOf(':', 1) >= 0)
            {
                return false;
            }

            string letters = word.Substring(1);
            List<string> names = new List<string>();
            foreach (string name in ChatEmojis.Items.Keys)
            {
                if (name.StartsWith(letters, StringComparison.OrdinalIgnoreCase))
                {
                    names.Add(name);
                }
            }
            if (names.Count == 0)
            {
                return false;
            }
            // Shorter names come first, so the closest full match leads the options; names of
            // equal length are ordered ordinally.
            names.Sort((a, b) => a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b));
            string before = text.Substring(0, start);
            foreach (string name in names)
            {
                s.Add(before + ":" + name + ":", false);
            }
            return true;
        }

        /// <summary>
        /// Candidate heads come from '/' history entries across every server, plus all built-in
        /// names once at least one letter is typed. On an empty word, only heads with a positive
        /// learned score are shown.
        /// </summary>
        private static void AddServerCommands(List<Candidate> candidates, string word, string serverKey)
        {
            HashSet<string> heads = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Entry entry in _entries)
            {
                if (Smart && entry.Text[0] == '/')
                {
                    heads.Add(Head(entry.Text));
                }
            }

            bool empty = word.Length == 0;
            EnsureServerTemplates();
            if (!empty)
            {
                foreach (string name in _serverNames)
                {
                    heads.Add(name);
                }
            }

            int order = 1000;
            foreach (string head in heads)
            {
                if (head.Length <= word.Length || !head.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // The score is this server's head score plus half the all-server total. Example:
                // "warp" with 2 on this server and 3 overall gives 2 + 1.5 + 0.01 = 3.51. The 0.01
                // puts even an unlearned built-in name above unscored candidates, and a head
                // absent from the built-in list gets order 1000 because IndexOf returns -1.
                double score = HeadScore('/', head, serverKey) + HeadScore('/', head, null) * 0.5;
                if (empty && score <= 0)
                {
                    continue; // do not dump the whole command list on an empty line
                }
                candidates.Add(new Candidate { Text = "/" + head, Word = true, Score = score + 0.01, Order = order + (_serverNames.IndexOf(head.ToLowerInvariant()) + 1) });
            }
        }

        /// <summary>
        /// For each help entry, the best matching name wins. The primary name at index 0 ranks
        /// before aliases, and shorter names rank before longer ones. Example: a four-letter
        /// primary name ranks 4, and a three-letter alias ranks 1003. Names for which
        /// ServerModes.BlocksCommand returns true are skipped.
        /// </summary>
        private static void AddClientCommands(List<Candidate> candidates, string word)
        {
            char prefix = ChatCommands.CommandSpecifier;
            bool empty = word.Length == 0;
            foreach (CommandInfo info in CommandRegistry.HelpEntries)
            {
                string match = null;
                int matchRank = int.MaxValue;
                for (int i = 0; i < info.Names.Count; i++)
                {
                    string name = info.Names[i];
                    if (name.Length > word.Length && name.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                    {
                        int rank = (i == 0 ? 0 : 1000) + name.Length; // primary name, shortest spelling
                        if (rank < matchRank)
                        {
                            matchRank = rank;
                            match = name;
                        }
                    }
                }
                if (match == null || ServerModes.BlocksCommand(match))
                {
                    continue;
                }

                // Learned scores of all names of one command are summed, so history typed under an
                // alias still raises the primary name. Unlike server names, the 0.01 boost is
                // added only when the score is positive.
                double score = 0;
                foreach (string name in info.Names)
                {
                    score += HeadScore(prefix, name.ToLowerInvariant(), null);
                }
                if (empty && score <= 0)
                {
                    continue; // do not dump the whole command list on an empty line
                }
                candidates.Add(new Candidate { Text = prefix + match, Word = true, Score = score > 0 ? score + 0.01 : 0, Order = 1000 + matchRank });
            }

            // Abbreviations are offered only after a letter is typed. Order 1500 plus length puts
            // them after commands that have the same score.
            if (word.Length == 0)
            {
                return;
            }
            foreach (KeyValuePair<string, string> abbreviation in ChatCommands.CommandAbbreviations)
            {
                if (abbreviation.Key.Length > word.Length && abbreviation.Key.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                {
                    double score = HeadScore(prefix, abbreviation.Key.ToLowerInvariant(), null);
                    candidates.Add(new Candidate { Text = prefix + abbreviation.Key, Word = true, Score = score > 0 ? score + 0.01 : 0, Order = 1500 + abbreviation.Key.Length });
                }
            }
        }

        // Names of the active players. Names containing spaces are quoted so
        // they read back as one argument.
        private static IEnumerable<string> PlayerNames(string word)
        {
            // A leading quote typed by the user is ignored when matching, and only names longer
            // than the typed part are returned. Names containing a space come back quoted.
            string wanted = word.TrimStart('"');
            for (int i = 0; i < 255; i++)
            {
                Player player = Main.player[i];
                if (player == null || !player.active || string.IsNullOrEmpty(player.name))
                {
                    continue;
                }
                string name = player.name;
                if (name.Length > wanted.Length
                    && name.StartsWith(wanted, StringComparison.OrdinalIgnoreCase))
                {
                    yield return name.IndexOf(' ') >= 0 ? "\"" + name + "\"" : name;
                }
            }
        }

        /// <summary>
        /// Looks up help directly first. Failing that, it follows the abbreviation table: it strips
        /// leading '.' and specifier characters from the target and looks up its first word.
        /// Example: a target of ".foo bar" resolves to help for "foo".
        /// </summary>
        private static CommandInfo Resolve(string command)
        {
            CommandInfo info = CommandRegistry.FindHelp(command);
            if (info == null && ChatCommands.CommandAbbreviations.TryGetValue(command, out string target))
            {
                info = CommandRegistry.FindHelp((target ?? "").TrimStart('.', ChatCommands.CommandSpecifier).Split(' ')[0]);
            }
            return info;
        }

        // Every alternative of a usage string that could be typed literally:
        // lowercase set values and command aliases. Placeholders are
        // angle-bracketed in a usage but bare words ('rate', 'stack', 'text')
        // show up in value sets too, so a list of known placeholder words
        // keeps them out.
        private static IEnumerable<string> Literals(string usage)
        {
            // Every bracket and parenthesis becomes '|', so alternatives and bracketed pieces
            // split apart. Only the first token of each piece counts, and only when it is two or
            // more lowercase letters and not a placeholder. Example: "<day|night> [ticks]" yields
            // "day" and "night". Slash sets like "red/green" contain '/', so they are not
            // returned.
            string flat = usage.Replace('<', '|').Replace('>', '|').Replace('[', '|').Replace(']', '|')
                .Replace('(', '|').Replace(')', '|');
            foreach (string alternative in flat.Split('|'))
            {
                string trimmed = alternative.Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }
                // First token of an alternative.
                string token = trimmed.Split(' ')[0];
                bool literal = token.Length > 1;
                foreach (char c in token)
                {
                    if (!char.IsLower(c))
                    {
                        literal = false;
                        break;
                    }
                }
                if (literal && !Placeholders.Contains(token))
                {
                    yield return token;
                }
            }
        }

        // ------------------------------------------------------------- cycle

        // True when it handled Tab: fills the line with the first suggestion
        // when typing, cycles to the next one while already filled in. A
        // completed word gets a trailing space so Tab can open its arguments.
        public static bool Tab(bool backwards)
        {
            // When not cycling, the first Tab applies option 0. While cycling, Tab steps forward
            // or back with wraparound: with 3 options, backwards from 0 gives (0 + 2) % 3 = 2. A
            // lone option finishes at once.
            Suggestion s = Active;
            if (s.Options.Count == 0)
            {
                return false;
            }
            if (s == _cycle)
            {
                _selected = (_selected + (backwards ? s.Options.Count - 1 : 1)) % s.Options.Count;
            }
            Apply(s, _selected, s.Options.Count == 1);
            return true;
        }

        /// <summary>
        /// Finishing adds a trailing space for words and drops both caches, so the next Active call
        /// computes fresh from the completed line, for example the command's arguments. Otherwise
        /// the written option becomes _cycleText, which keeps Active returning s on later Tabs.
        /// </summary>
        private static void Apply(Suggestion s, int index, bool finish)
        {
            string option = s.Options[index];
            if (finish)
            {
                Main.chatText = s.Words[index] ? option + " " : option;
                _cycle = null;
                _current = null;
            }
            else
            {
                Main.chatText = option;
                _cycle = s;
                _cycleText = option;
                _selected = index;
            }
            SoundEngine.PlaySound(SoundID.MenuTick);
        }

        // ------------------------------------------------------------- draw

        public static void DrawGhost(SpriteBatch spriteBatch, Vector2 textEnd)
        {
            // While cycling, the chosen option is already in the line, so no option ghost is drawn
            // and only a usage can appear. The ghost is the tail of the selected option when it
            // extends the typed text case-insensitively; otherwise the usage is drawn, dimmed to
            // 75 percent.
            Suggestion s = Active;
            string ghost = null;
            bool usage = false;
            if (s != _cycle && s.Options.Count > 0)
            {
                string option = s.Options[_selected];
                if (option.Length > s.Text.Length && option.StartsWith(s.Text, StringComparison.OrdinalIgnoreCase))
                {
                    ghost = option.Substring(s.Text.Length);
                }
            }
            if (ghost == null && s.Usage != null)
            {
                ghost = s.Usage;
                usage = true;
            }

            if (ghost != null)
            {
                Shadowed(spriteBatch, ghost, textEnd, usage ? UsageColor * 0.75f : GhostColor, 1f);
            }
        }

        /// <summary>
        /// Draws one colored snippet with a shadow in the mouse-text font at the given position;
        /// empty text is skipped.
        /// </summary>
        private static void Shadowed(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float scale)
        {
            if (text.Length == 0)
            {
                return;
            }
            TextSnippet[] snippets = { new TextSnippet(text, color) };
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, FontAssets.MouseText.Value,
                snippets, position, 0f, Vector2.Zero, new Vector2(scale), out _, -1f, 2f);
        }

        // ------------------------------------------------------- suggestions

        private sealed class Suggestion
        {
            /// <summary>
            /// Options and Words are parallel lists, and Add keeps them aligned. An option equal to
            /// an existing one, ignoring case, is dropped, so the first and better-ranked spelling
            /// wins.
            /// </summary>
            public readonly List<string> Options = new List<string>();
            public readonly List<bool> Words = new List<bool>(); // Word: trailing space when finished
            public string Text;
            public string Usage; // signature to show as-is, next to the cursor

            public void Add(string option, bool word)
            {
                foreach (string existing in Options)
                {
                    if (string.Equals(existing, option, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
                Options.Add(option);
                Words.Add(word);
            }
        }

        private sealed class Candidate
        {
            /// <summary>
            /// Full chat line this candidate would put in place of the typed text.
            /// </summary>
            public string Text;
            /// <summary>
            /// True when finishing this candidate should add a trailing space.
            /// </summary>
            public bool Word;
            /// <summary>
            /// Learned score; 0 means unscored and ranks after every positive score.
            /// </summary>
            public double Score;
            /// <summary>
            /// Tie-break among equal scores; lower numbers come first.
            /// </summary>
            public int Order;
        }

        private sealed class Entry
        {
            /// <summary>
            /// Text as typed the last time, with double spaces collapsed.
            /// </summary>
            public string Text;
            /// <summary>
            /// Server key: "" for client commands, "local" when not connected as a client, and
            /// otherwise the lowercased address and port.
            /// </summary>
            public string Server;
            /// <summary>
            /// Number of times the line was run, used by Score.
            /// </summary>
            public int Count;
            /// <summary>
            /// Last use in Unix seconds (UTC), used for the recency bonus in Score.
            /// </summary>
            public long Last;
        }
    }
}
