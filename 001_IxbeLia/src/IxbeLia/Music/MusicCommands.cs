/*
 * Recognizes chat lines that begin with a command prefix and name a music command, then dispatches
 * them to the player, library, window and downloader helpers. TryHandleTyped flags the command as
 * typed before handing it to TryHandleChat. TryHandleChat checks the prefix and runs HandleCommand
 * inside a try, so a failing command becomes a chat error and a log entry and the line still
 * counts as consumed. HandleCommand splits the line into a lowercase command word and a trimmed
 * argument string. The "music" word passes its arguments to MusicCommand for a second level of
 * subcommands, and queue edits take the MusicPlayer.Sync lock before touching TrackQueue.
 */
using System;
using System.Globalization;

namespace IxbeLia.Music
{
    public static class MusicCommands
    {
        // True when the line is one of the music commands (what the chat
        // interception looks for).
        public static bool IsMusicCommand(string text)
        {
            // A line shorter than two characters can hold at most a prefix, so it is rejected
            // before Substring.
            if (string.IsNullOrEmpty(text) || text.Length < 2) return false;
            // The first character is dropped without checking what it is, so the prefix test lives
            // in TryHandleChat; for example "/Play lofi" yields "play".
            string cmd = text.Substring(1).Split(' ')[0].ToLowerInvariant();
            return Array.Exists(MusicPlayer.CommandNames, n => n == cmd);
        }

        // A command typed into the chat box: marks it as typed and runs it.
        public static bool TryHandleTyped(string chatText)
        {
            // Checking first means MarkTypedCommand is called only for text naming a music
            // command; other text returns false with no side effect.
            if (!IsMusicCommand(chatText)) return false;
            MusicPlayer.MarkTypedCommand();
            return TryHandleChat(chatText);
        }

        // Returns true when the chat line was a music command (and shouldn't be sent
        // to the server as a regular message).
        public static bool TryHandleChat(string chatText)
        {
            if (string.IsNullOrEmpty(chatText) || chatText.Length < 2) return false;
            char first = chatText[0];
            // Either the configured command specifier or a dot counts as a prefix.
            if (first != IxbeLia.Core.ChatCommands.CommandSpecifier && first != '.') return false;
            if (!IsMusicCommand(chatText)) return false;

            // Substring(1) strips the prefix; on an exception the line is still reported as
            // handled, so it is not sent as a normal message.
            try { HandleCommand(chatText.Substring(1)); }
            catch (Exception ex) { MusicPlayer.SayError("Error: " + ex.Message); Core.ClientLog.LogException(ex); }
            return true;
        }

        private static void HandleCommand(string line)
        {
            // Only the first space separates command from arguments: "play  lofi beats " gives sp
            // 4, cmd "play" and args "lofi beats".
            int sp = line.IndexOf(' ');
            string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            string args = sp < 0 ? "" : line.Substring(sp + 1).Trim();

            // There is no default case, so a name that passes IsMusicCommand but has no case here
            // does nothing yet is still consumed.
            switch (cmd)
            {
                case "play": case "p":
                    // A bare play resumes a paused song and otherwise prints usage.
                    if (args.Length == 0)
                    {
                        if (MusicPlayer.IsPaused) MusicPlayer.Resume();
                        else MusicPlayer.SayError("Usage: .play <song name | link | file>");
                    }
                    else MusicPlayer.Request(args, MusicPlayer.QueuePosition.End);
                    break;

                case "firstplay": case "playfirst": case "pf": case "playnext":
                    if (args.Length == 0) { MusicPlayer.SayError("Usage: .firstplay <song name | link>  (puts it first in the queue)"); break; }
                    MusicPlayer.Request(args, MusicPlayer.QueuePosition.Next);
                    break;

                case "playnow":
                    if (args.Length == 0) { MusicPlayer.SayError("Usage: .playnow <song name | link>  (skips the current song)"); break; }
                    MusicPlayer.Request(args, MusicPlayer.QueuePosition.Now);
                    break;

                case "skip": case "next":
                    // A failed TryParse leaves n at 0, and Math.Max lifts that to 1; ".skip 3"
                    // skips three, ".skip -2" and ".skip abc" skip one.
                    int n = 1;
                    if (args.Length > 0) int.TryParse(args, out n);
                    MusicPlayer.Skip(Math.Max(1, n));
                    break;

                case "stop":
                    MusicPlayer.Stop(true);
                    MusicPlayer.Say("Stopped and cleared the queue.");
                    break;

                case "pause":
                    // Pause acts as a toggle, while resume only resumes.
                    if (MusicPlayer.IsPaused) MusicPlayer.Resume(); else MusicPlayer.Pause();
                    break;

                case "resume": case "unpause":
                    MusicPlayer.Resume();
                    break;

                case "queue": case "q":
                    MusicPlayer.ShowQueue();
                    break;

                case "np": case "nowplaying":
                    MusicPlayer.Say(MusicPlayer.NowPlayingText);
                    break;

                case "volume": case "vol":
                    // "50%" and "37,5" both parse, the latter as 37.5, which becomes 0.375; a
                    // missing or unparsable value changes nothing and only reports the current
                    // volume.
                    if (args.Length > 0 && float.TryParse(args.TrimEnd('%').Replace(',', '.'), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out float pct)) MusicPlayer.SetVolume(pct / 100f);
                    MusicPlayer.Say("Volume: " + (int)Math.Round(MusicPlayer.Volume * 100f) + "%");
                    break;

                case "autoplay":
                    // ParseToggle gets the current state so a bare ".autoplay" flips it.
                    MusicPlayer.SetAutoplay(ParseToggle(args, MusicPlayer.AutoplayEnabled));
                    MusicPlayer.Say("Autoplay " + (MusicPlayer.AutoplayEnabled ? "on: related songs keep playing when the queue ends." : "off."));
                    break;

                case "bgplay": case "background":
                    MusicPlayer.SetPlayInBackground(ParseToggle(args, MusicPlayer.PlayInBackground));
                    MusicPlayer.Say("Play in background " + (MusicPlayer.PlayInBackground
                        ? "on: songs keep playing while the game is minimized or in the background."
                        : "off: songs pause like the game's music when the window loses focus."));
                    break;

                case "loop":
                    MusicPlayer.LoopMode newLoop;
                    switch (args.ToLowerInvariant())
                    {
                        case "song": case "one": newLoop = MusicPlayer.LoopMode.Song; break;
                        case "queue": case "all": newLoop = MusicPlayer.LoopMode.Queue; break;
                        case "off": newLoop = MusicPlayer.LoopMode.Off; break;
                        // Empty or unknown words step to the next enum value by its number,
                        // wrapping from 2 back to 0.
                        default: newLoop = (MusicPlayer.LoopMode)(((int)MusicPlayer.Loop + 1) % 3); break;
                    }
                    MusicPlayer.Loop = newLoop;
                    // Loop is assigned directly, so Save is called here to persist it.
                    MusicPlayer.Save();
                    MusicPlayer.Say("Loop: " + MusicPlayer.Loop);
                    break;

                case "shuffle":
                    MusicPlayer.ToggleShuffle();
                    MusicPlayer.Say("Shuffle " + (MusicPlayer.Shuffle ? "on (the queue was shuffled)." : "off."));
                    break;

                case "musicui": case "player": case "mplayer":
                    MusicPlayerWindow.ToggleWindow();
                    break;

                case "miniplayer": case "mini":
                    MusicPlayerWindow.ToggleMini();
                    break;

                case "prev":
                    MusicPlayer.Previous();
                    break;

                case "fav":
                    // The null-conditional covers both no current track and a track without an Id.
                    if (MusicPlayer.CurrentTrack?.Id == null) { MusicPlayer.Say("Nothing playing."); break; }
                    {
                        // The favorite flag is inverted from its stored state, so repeating .fav
                        // adds and removes in turn.
                        bool nowFav = !MusicLibrary.IsFavorite(MusicPlayer.CurrentTrack.Id);
                        MusicLibrary.SetFavorite(MusicPlayer.CurrentTrack.Id, nowFav);
                        MusicPlayer.Say((nowFav ? "Added to favorites: " : "Removed from favorites: ") + MusicPlayer.CurrentTrack.Display);
                    }
                    break;

                case "qremove":
                    // Positions are 1-based as shown by .queue; a non-number or out-of-range
                    // position falls through to the usage message.
                    if (int.TryParse(args, out int qpos))
                    {
                        // Bounds check, read and removal happen under one lock so the count cannot
                        // change between them.
                        lock (MusicPlayer.Sync)
                        {
                            if (qpos >= 1 && qpos <= MusicPlayer.TrackQueue.Count)
                            {
                                MusicPlayer.Say("Removed " + MusicPlayer.TrackQueue[qpos - 1].Display);
                                MusicPlayer.TrackQueue.RemoveAt(qpos - 1);
                                // Return rather than break skips the usage message below.
                                return;
                            }
                        }
                    }
                    MusicPlayer.SayError("Usage: .qremove <position in .queue>");
                    break;

                case "qclear":
                    // Clearing takes the same lock as other queue edits.
                    lock (MusicPlayer.Sync) MusicPlayer.TrackQueue.Clear();
                    MusicPlayer.Say("Queue cleared.");
                    break;

                case "seek":
                    MusicPlayer.Seek(args);
                    break;

                case "cookies":
                case "loadcookies":
                    YtDlp.LoadCookies(args);
                    break;

                case "ytdlp":
                    // Only "deno" installs Deno; any other argument, including none, updates
                    // yt-dlp.
                    if (args.ToLowerInvariant() == "deno") YtDlp.InstallDeno(); else YtDlp.UpdateYtDlp();
                    break;

                case "songs":
                    MusicPlayer.ShowLibrary(args);
                    break;

                case "musicfolder":
                    YtDlp.OpenFolder();
                    break;

                case "music":
                    MusicCommand(args);
                    break;
            }
        }

        // Parses on/off toggles: empty or unknown arg toggles the current value.
        private static bool ParseToggle(string args, bool current)
        {
            // Any word besides the listed on and off forms, including an empty one, flips the
            // current value.
            switch (args.ToLowerInvariant())
            {
                case "on": case "true": case "1": return true;
                case "off": case "false": case "0": return false;
                default: return !current;
            }
        }

        private static void MusicCommand(string args)
        {
            // At most two parts, so parts[1] keeps the rest with its spaces; with no arguments
            // parts is empty, sub is "" and the status help is shown.
            string[] parts = args.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string sub = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            switch (sub)
            {
                case "on": MusicPlayer.SetEnabled(true); break;
                case "off": MusicPlayer.SetEnabled(false); break;
                case "folder": YtDlp.OpenFolder(); break;
                case "mute":
                    // Without a second word the mute setting flips.
                    MusicPlayer.MuteGameMusic = parts.Length > 1 ? ParseToggle(parts[1], MusicPlayer.MuteGameMusic) : !MusicPlayer.MuteGameMusic;
                    MusicPlayer.Save();
                    MusicPlayer.Say("Mute Terraria music while a song plays: " + (MusicPlayer.MuteGameMusic ? "on" : "off"));
                    break;
                case "reload":
                    MusicPlayer.Load();
                    MusicPlayer.Say("CylaVel.json reloaded.");
                    break;
                case "chat":
                    {
                        // A missing mode gives "", which maps to null below.
                        string mode = parts.Length > 1 ? parts[1].Trim().ToLowerInvariant() : "";
                        MusicPlayer.ChatMessageMode? parsed = mode switch
                        {
                            "off" => MusicPlayer.ChatMessageMode.Off,
                            "commands" or "command" => MusicPlayer.ChatMessageMode.Commands,
                            "all" or "on" => MusicPlayer.ChatMessageMode.All,
                            _ => null
                        };
                        // Only a recognized mode changes the setting, saved through
                        // ClientSettings; either way the current mode and the choices are
                        // reported.
                        if (parsed.HasValue) { MusicPlayer.ChatMessages = parsed.Value; Core.ClientSettings.Save(); }
                        Core.ClientChat.Info("Music chat messages: " + MusicPlayer.ChatMessages +
                            ".  .music chat off | commands (answers to typed commands and errors) | all");
                    }
                    break;
                default:
                    // Reached for no subcommand and for unknown ones: prints a status line, then
                    // three help lines in the info color.
                    MusicPlayer.Say("Music module " + (MusicPlayer.Enabled ? "on" : "off") + ". " +
                        MusicPlayer.NowPlayingText + "  Queue: " + MusicPlayer.QueueCount + "  Volume: " +
                        (int)Math.Round(MusicPlayer.Volume * 100f) + "%  Autoplay: " + (MusicPlayer.AutoplayEnabled ? "on" : "off") +
                        "  Loop: " + MusicPlayer.Loop);
                    MusicPlayer.Say(".play <song|link|file>  .firstplay <song>  .playnow <song>  .skip [n]  .pause  .stop  .queue  .np  .seek 1:30  .volume 0-100", Core.ClientChat.InfoColor);
                    MusicPlayer.Say(".autoplay  .loop [song|queue|off]  .shuffle  .prev  .fav  .qremove <n>  .qclear  .songs [search]  .loadcookies [file|browser]  .ytdlp [deno]  .music on|off|folder|mute|chat", Core.ClientChat.InfoColor);
                    MusicPlayer.Say(".musicui (music window)  .miniplayer (floating player)", Core.ClientChat.InfoColor);
                    break;
            }
        }
    }
}
