using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;

namespace IxbeLia.MultiClient
{
    /// <summary>
    /// A bot's steps: its login, its set's steps, its own and the ones every bot does, one line at a
    /// time once it is in the world. A line is said in the chat, or, with the command prefix, is one of
    /// the bots' own commands (.follow, .fight, .goto, .pixie) or any client command run as the bot.
    /// </summary>
    public sealed class BotScript
    {
        private readonly List<string> _lines;
        private readonly float _gap;
        private int _next;
        private DateTime _due = DateTime.MinValue;

        public BotScript(List<string> lines, float gap)
        {
            _lines = lines;
            _gap = Math.Max(0.1f, gap);
        }

        /// <summary>Every line has been run.</summary>
        public bool Done => _next >= _lines.Count;

        /// <summary>Starts a bot's steps when it has come into the world (again), then runs them one by one.</summary>
        public static void Tick(ClientSession session, DateTime now)
        {
            if (session.State != ClientSessionState.InGame || !session.Spawned || session.Possessed)
                return;
            if (session.ScriptJoin != session.Joins)
            {
                session.ScriptJoin = session.Joins;
                session.Script = Start(session, session.Joins > 1);
            }
            BotScript script = session.Script;
            if (script == null || script.Done || now < script._due)
                return;
            string line = script._lines[script._next++];
            script._due = now.AddSeconds(script._gap);
            RunLine(session, line);
        }

        private static BotScript Start(ClientSession session, bool again)
        {
            BotSet set = BotSets.SetOf(session);
            var lines = new List<string>();
            if (!string.IsNullOrWhiteSpace(session.Member?.Login))
                lines.Add(session.Member.Login);
            if (set != null && (!again || set.StepsOnReconnect))
            {
                lines.AddRange(set.Steps);
                lines.AddRange(session.Member?.Steps ?? new List<string>());
            }
            if (!again || BotSets.AnyStepsOnReconnect)
                lines.AddRange(BotSets.AnySteps);
            if (set != null && set.FollowMe)
                session.Follow(Main.myPlayer);
            lines.RemoveAll(string.IsNullOrWhiteSpace);
            return new BotScript(lines, set?.StepGap ?? BotSets.AnyStepGap);
        }

        /// <summary>Runs one line as the bot.</summary>
        public static void RunLine(ClientSession session, string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0)
                return;
            if (line[0] != '.' && line[0] != ChatCommands.CommandSpecifier)
            {
                session.Say(line);
                return;
            }
            List<string> words = ChatCommands.SplitArguments(line.Substring(1));
            string verb = words.Count > 0 ? words[0].ToLowerInvariant() : "";
            string arg = words.Count > 1 ? words[1] : "";
            switch (verb)
            {
            case "follow":
                Player who = arg.Length == 0 ? Main.LocalPlayer : FindPlayer(arg);
                session.Follow(who?.whoAmI ?? -1);
                break;
            case "fight":
                session.FightOverride = arg.Length == 0 ? !session.FightOverride : arg == "on";
                break;
            case "pixie":
                session.IsPixie = arg.Length == 0 ? !session.IsPixie : arg == "on";
                session.ResendBuffs();
                break;
            case "goto":
                if (words.Count >= 3 && int.TryParse(words[1], out int x) && int.TryParse(words[2], out int y))
                    session.PlaceAt(new Vector2(x * 16f, y * 16f));
                else
                    session.TeleportTo(arg.Length == 0 ? Main.LocalPlayer : FindPlayer(arg));
                break;
            default:
                if (!BotCommands.Run(session, line, out string error))
                    MultiClientManager.AnnounceError(error);
                break;
            }
        }

        private static Player FindPlayer(string name) =>
            Main.player.FirstOrDefault(p => p != null && p.active && string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase))
            ?? Main.player.FirstOrDefault(p => p != null && p.active && p.name.StartsWith(name, StringComparison.OrdinalIgnoreCase));
    }
}
