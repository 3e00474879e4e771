using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLia.ChatImages;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Net.Pipe;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Community
{
    // An action is a row: a command with its two lines, and the rest is shared.
    // `.hug name` means somebody hugs that player. Alone (`.hug`) it is the same
    // with nobody named.
    public static class ChatActions
    {
        // one in flight at a time, not one per command: a second `.pat` while the
        // first is still fetching would send the two of them back to back.
        static bool _busy;

        /// <summary>
        /// Hex without "#", the form the [c/RRGGBB:text] chat tag takes.
        /// </summary>
        private const string ByColor = "FFD66E"; // warm gold for who says it
        private const string ToColor = "8ED2FF"; // cool blue for who it is aimed at

        /// <summary>
        /// Shared by Show and Line so the printed colour and the tagged colour agree.
        /// </summary>
        private static readonly Color LineColor = new Color(255, 196, 230);

        /// <summary>The action a command is for. The three lines are how it reads to
        /// everyone - sent as the sender's own line, with the same colours - and
        /// Alone is the same with nobody named.</summary>
        public sealed class Reaction
        {
            public string Command;
            public string Category; // nekos.best category
            /// <summary>
            /// The first argument is the sender and the second is the target. Both may already be
            /// wrapped in colour tags.
            /// </summary>
            public Func<string, string, string> ToSomeone; // {by} {to}
            public Func<string, string> Alone; // {by}
        }

        /// <summary>
        /// A short builder so each row of All stays on one line.
        /// </summary>
        private static Reaction A(string command, string category,
            Func<string, string, string> toSomeone, Func<string, string> alone) =>
            new() { Command = command, Category = category, ToSomeone = toSomeone, Alone = alone };

        /// <summary>
        /// Find matches Command exactly and takes the first hit, so each command must be unique or
        /// later rows are never reached. Category is what gets passed to the GIF fetch.
        /// </summary>
        public static readonly List<Reaction> All = new()
        {
            A("hug", "hug", (by, to) => L10n.F("{0} hugs {1}!", by, to), by => L10n.F("{0} wants a hug!", by)),
            A("pat", "pat", (by, to) => L10n.F("{0} pats {1}.", by, to), by => L10n.F("{0} wants headpats.", by)),
            A("kiss", "kiss", (by, to) => L10n.F("{0} kisses {1}!", by, to), by => L10n.F("{0} blows kisses to everyone!", by)),
            A("cuddle", "cuddle", (by, to) => L10n.F("{0} cuddles {1}.", by, to), by => L10n.F("{0} wants to cuddle.", by)),
            A("poke", "poke", (by, to) => L10n.F("{0} pokes {1}.", by, to), by => L10n.F("{0} pokes everyone.", by)),
            A("slap", "slap", (by, to) => L10n.F("{0} slaps {1}!", by, to), by => L10n.F("{0} slaps the air.", by)),
            A("bite", "bite", (by, to) => L10n.F("{0} bites {1}!", by, to), by => L10n.F("{0} bites!", by)),
            A("highfive", "highfive", (by, to) => L10n.F("{0} high-fives {1}!", by, to), by => L10n.F("{0} wants a high five!", by)),
            A("handhold", "handhold", (by, to) => L10n.F("{0} holds {1}'s hand.", by, to), by => L10n.F("{0} wants to hold hands.", by)),
            A("handshake", "handshake", (by, to) => L10n.F("{0} shakes {1}'s hand.", by, to), by => L10n.F("{0} offers a handshake.", by)),
            A("tickle", "tickle", (by, to) => L10n.F("{0} tickles {1}!", by, to), by => L10n.F("{0} tickles everyone!", by)),
            A("feed", "feed", (by, to) => L10n.F("{0} feeds {1}.", by, to), by => L10n.F("{0} is hungry.", by)),
            A("bonk", "bonk", (by, to) => L10n.F("{0} bonks {1}!", by, to), by => L10n.F("{0} bonks!", by)),
            A("punch", "punch", (by, to) => L10n.F("{0} punches {1}!", by, to), by => L10n.F("{0} punches the air!", by)),
            A("kick", "kick", (by, to) => L10n.F("{0} kicks {1}!", by, to), by => L10n.F("{0} kicks the air!", by)),
            A("peck", "peck", (by, to) => L10n.F("{0} gives {1} a little kiss.", by, to), by => L10n.F("{0} gives a little kiss.", by)),
            A("wave", "wave", (by, to) => L10n.F("{0} waves at {1}!", by, to), by => L10n.F("{0} waves at everyone!", by)),
            A("stare", "stare", (by, to) => L10n.F("{0} stares at {1}...", by, to), by => L10n.F("{0} stares...", by)),
            A("baka", "baka", (by, to) => L10n.F("{0} calls {1} baka!", by, to), by => L10n.F("{0}: baka!", by)),
            A("yeet", "yeet", (by, to) => L10n.F("{0} yeets {1}!", by, to), by => L10n.F("{0} yeets!", by)),
            A("lappillow", "lappillow", (by, to) => L10n.F("{0} lets {1} rest on their lap.", by, to), by => L10n.F("{0} offers a lap pillow.", by)),
            A("carry", "carry", (by, to) => L10n.F("{0} carries {1}!", by, to), by => L10n.F("{0} wants to be carried.", by)),
            A("kabedon", "kabedon", (by, to) => L10n.F("{0} corners {1} against the wall!", by, to), by => L10n.F("{0} leans on the wall.", by)),
            A("blowkiss", "blowkiss", (by, to) => L10n.F("{0} blows a kiss to {1}!", by, to), by => L10n.F("{0} blows a kiss!", by)),
            A("thumbsup", "thumbsup", (by, to) => L10n.F("{0} gives {1} a thumbs up!", by, to), by => L10n.F("{0} gives a thumbs up!", by)),
            A("salute", "salute", (by, to) => L10n.F("{0} salutes {1}!", by, to), by => L10n.F("{0} salutes!", by)),
            A("shoot", "shoot", (by, to) => L10n.F("{0} shoots {1}!", by, to), by => L10n.F("{0} shoots!", by)),
            A("smile", "smile", (by, to) => L10n.F("{0} smiles at {1}.", by, to), by => L10n.F("{0} smiles.", by)),
            A("happy", "happy", (by, to) => L10n.F("{0} is happy with {1}!", by, to), by => L10n.F("{0} is happy!", by)),
            A("laugh", "laugh", (by, to) => L10n.F("{0} laughs at {1}!", by, to), by => L10n.F("{0} laughs!", by)),
            A("cry", "cry", (by, to) => L10n.F("{0} cries because of {1}...", by, to), by => L10n.F("{0} cries...", by)),
            A("dance", "dance", (by, to) => L10n.F("{0} dances with {1}!", by, to), by => L10n.F("{0} dances!", by)),
            A("blush", "blush", (by, to) => L10n.F("{0} blushes at {1}.", by, to), by => L10n.F("{0} blushes.", by)),
            A("pout", "pout", (by, to) => L10n.F("{0} pouts at {1}.", by, to), by => L10n.F("{0} pouts.", by)),
            A("shrug", "shrug", (by, to) => L10n.F("{0} shrugs at {1}.", by, to), by => L10n.F("{0} shrugs.", by)),
            A("sleep", "sleep", (by, to) => L10n.F("{0} falls asleep on {1}.", by, to), by => L10n.F("{0} falls asleep.", by)),
            A("think", "think", (by, to) => L10n.F("{0} thinks about {1}...", by, to), by => L10n.F("{0} is thinking...", by)),
            A("facepalm", "facepalm", (by, to) => L10n.F("{0} facepalms at {1}.", by, to), by => L10n.F("{0} facepalms.", by)),
            A("nod", "nod", (by, to) => L10n.F("{0} nods at {1}.", by, to), by => L10n.F("{0} nods.", by)),
            A("nope", "nope", (by, to) => L10n.F("{0} says nope to {1}.", by, to), by => L10n.F("{0}: nope.", by)),
            A("clap", "clap", (by, to) => L10n.F("{0} claps for {1}!", by, to), by => L10n.F("{0} claps!", by)),
            A("angry", "angry", (by, to) => L10n.F("{0} is angry with {1}!", by, to), by => L10n.F("{0} is angry!", by)),
            A("bored", "bored", (by, to) => L10n.F("{0} is bored of {1}.", by, to), by => L10n.F("{0} is bored.", by)),
            A("yawn", "yawn", (by, to) => L10n.F("{0} yawns at {1}.", by, to), by => L10n.F("{0} yawns.", by)),
            A("wink", "wink", (by, to) => L10n.F("{0} winks at {1}.", by, to), by => L10n.F("{0} winks.", by)),
            A("smug", "smug", (by, to) => L10n.F("{0} looks smugly at {1}.", by, to), by => L10n.F("{0} looks smug.", by)),
            A("confused", "confused", (by, to) => L10n.F("{0} is confused by {1}.", by, to), by => L10n.F("{0} is confused.", by)),
            A("shocked", "shocked", (by, to) => L10n.F("{0} is shocked by {1}!", by, to), by => L10n.F("{0} is shocked!", by)),
            A("run", "run", (by, to) => L10n.F("{0} runs from {1}!", by, to), by => L10n.F("{0} runs away!", by)),
            A("sip", "sip", (by, to) => L10n.F("{0} sips tea looking at {1}.", by, to), by => L10n.F("{0} sips tea.", by)),
            A("nom", "nom", (by, to) => L10n.F("{0} noms {1}!", by, to), by => L10n.F("{0}: nom nom.", by)),
            A("teehee", "teehee", (by, to) => L10n.F("{0} giggles at {1}.", by, to), by => L10n.F("{0}: teehee.", by)),
            A("wag", "wag", (by, to) => L10n.F("{0} wags at {1}!", by, to), by => L10n.F("{0} wags happily!", by)),
            A("tableflip", "tableflip", (by, to) => L10n.F("{0} flips a table at {1}!", by, to), by => L10n.F("{0} flips a table!", by)),
            A("spin", "spin", (by, to) => L10n.F("{0} spins around {1}!", by, to), by => L10n.F("{0} spins!", by)),
            A("shake", "shake", (by, to) => L10n.F("{0} shakes {1}!", by, to), by => L10n.F("{0} shakes!", by)),
            A("bleh", "bleh", (by, to) => L10n.F("{0} sticks their tongue out at {1}.", by, to), by => L10n.F("{0}: bleh!", by)),
            A("nya", "nya", (by, to) => L10n.F("{0} meows at {1}: nya!", by, to), by => L10n.F("{0}: nya!", by)),
            A("lurk", "lurk", (by, to) => L10n.F("{0} lurks behind {1}...", by, to), by => L10n.F("{0} lurks...", by)),
        };

        public static void Register()
        {
            foreach (Reaction action in All)
            {
                // Each registered command closes over its own row.
                Reaction a = action;
                CommandRegistry.Register(c => Run(a, c), a.Command)
                    .Help(CommandSection.Chat, "[player]", "Says it in the chat with an anime GIF (nekos.best).");
            }
            // Both "actions" and "reactions" are names for the same list.
            CommandRegistry.Register(ListCommand, "actions", "reactions")
                .Help(CommandSection.Chat, "",
                    "Lists the anime reaction commands (.hug, .pat, .kiss...): each says it in the chat with a GIF.");
        }

        /// <summary>
        /// Tries three ways of sending, in order: the pipe, a batch of data records, then plain
        /// text with an attachment. The first that works returns, so only one copy of the line ever
        /// goes out.
        /// </summary>
        private static void Run(Reaction action, CommandContext command)
        {
            // In the menu of a single-player game there is no chat to say any of this in.
            if (Main.netMode == NetmodeID.SinglePlayer && Main.gameMenu)
                return;
            if (_busy)
            {
                ClientChat.Notice("Still getting the last GIF...");
                return;
            }
            // Without a local player the sender part is empty rather than null.
            string me = Main.LocalPlayer?.name ?? "";
            // Whitespace alone counts as no target, which gives the Alone line.
            string rest = command.Rest.Trim();
            string target = null;
            if (rest.Length > 0)
            {
                // If nobody matches, the name is used as typed, so the line still reads naturally.
                Player p = ChatTools.FindPlayer(rest, out _);
                target = p != null ? p.name : rest;
            }
            // Set before the fetch starts, and cleared only in the queued main-thread action
            // below.
            _busy = true;
            // The fetch runs off the game thread so the game does not stall while it waits. The
            // result comes back through the main-thread queue, because chat is touched there.
            Task.Run(() =>
            {
                string gif = null;
                string error = null;
                try
                {
                    gif = GifSources.RandomAnime(action.Category);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                Main.QueueMainThreadAction(() =>
                {
                    // This is cleared before anything is sent, so an exception in any of the send
                    // paths below cannot leave every action stuck on "Still getting the last GIF".
                    _busy = false;
                    // There is no return here: a failed fetch still sends the line, just without a
                    // GIF.
                    if (gif == null)
                        ClientChat.Notice("Couldn't get a GIF" + (error != null ? ": " + error : "") + ".");
                    // When the pipe can send, the line goes to the server in its own
                    // packet and the server adds the GIF on its end.
                    if (PipeNet.CanSend)
                    {
                        // An empty target stands for nobody named. A null gif is passed on as it
                        // is.
                        PipeChat.SendReaction(action.Command, target ?? "", gif);
                        return;
                    }
                    // Record when the whole line fits in the batch, link as its own
                    // record; plain text with the attachment when it doesn't.
                    var records = new List<byte[]> { ChatData.ReactionRecord(action.Command, me, target ?? "") };
                    // The link record is added only when there is a GIF.
                    if (gif != null)
                        records.Add(ChatData.LinkRecord(gif));
                    List<string> frames = ChatData.Encode(records);
                    // A null result means the records don't fit in one batch. In that case it
                    // falls through to plain text.
                    if (frames != null)
                    {
                        ChatData.SendAlone(frames);
                        return;
                    }
                    // Plain names here, with no colour tags, since this is sent as ordinary text.
                    string line = target != null ? action.ToSomeone(me, target) : action.Alone(me);
                    ChatAttachments.SendNow(line, gif != null ? new List<string> { gif } : new List<string>());
                });
            });
        }

        /// <summary>The action a command is for, or null.</summary>
        public static Reaction Find(string command) =>
            All.FirstOrDefault(a => a.Command == command);

        /// <summary>Says the action in the chat: the sender's part in that line's
        /// own colour, their target in theirs, and the GIF after it.</summary>
        public static void Show(Reaction reaction, string by, string to, string gif)
        {
            string line = Line(reaction.Command, by, to);
            // The GIF is appended only when it looks like an image link. Anything else is dropped
            // and the line is shown on its own.
            if (!string.IsNullOrEmpty(gif) && ChatImages.ChatImages.IsImageLink(gif))
                line = line + " " + gif;
            // This is the same LineColor used in Line, so untagged text matches the colour the
            // line is printed in.
            Main.NewText(line, LineColor.R, LineColor.G, LineColor.B);
        }

        /// <summary>The reaction a command is for, with its two names in the colours
        /// the line is said in, and the line's own colour - the link part of it as
        /// much as the text next to it.</summary>
        public static string Line(string command, string by, string to)
        {
            Reaction reaction = Find(command);
            // Unknown commands give null rather than throwing.
            if (reaction == null)
                return null;
            string byTag = "[c/" + ByColor + ":" + Tag(by) + "]";
            // A null or empty target picks the Alone line.
            string toTag = string.IsNullOrEmpty(to) ? null : "[c/" + ToColor + ":" + Tag(to) + "]";
            // The whole line is wrapped in LineColor, so the text outside the two name tags takes
            // the line's own colour.
            return ChatColor.Colorize(toTag != null ? reaction.ToSomeone(byTag, toTag) : reaction.Alone(byTag),
                LineColor);
        }

        /// <summary>
        /// A "]" in a name would end the colour tag early, so it is escaped. For example, "a]b"
        /// becomes "a\]b". A null name becomes empty.
        /// </summary>
        private static string Tag(string name) => (name ?? "").Replace("]", "\\]");

        // .actions: the commands there are - each says something in the chat with
        // an anime GIF.
        private static void ListCommand(CommandContext command) =>
            ClientChat.Info(L10n.T("Reactions (with an anime GIF): ") +
                string.Join(" ", All.Select(a => "." + a.Command)) + L10n.T("  ·  .gif opens the GIF search."));
    }
}
