/*
 * Routes the song chat commands to the hub page, library, player, performer setting and studio.
 * The .song handler first checks a fixed set of words, compared case-insensitively, and otherwise
 * looks up the rest as a song name and plays it.
 */
using System;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Hub;
using IxbeLia.Languages;
using Terraria;

namespace IxbeLia.Songs
{
    /// <summary>The .song commands and the Songs page button.</summary>
    public static class SongCommands
    {
        public static void OpenPage()
        {
            // in game the page opens through the console
            if (!Main.gameMenu) IxbeLia.Menu.InputState.TildeTerminal = true;
            HubSongs.OpenLibrary();
            ClientHub.OpenPage("experimental", "Songs");
        }

        internal static void SongsCommand(CommandContext command)
        {
            OpenPage();
        }

        internal static void StudioCommand(CommandContext command)
        {
            string query = command.Rest.Trim();
            // With no query the studio opens the currently loaded entry. If there is no entry, or
            // no match for the query, a new blank song is opened.
            var entry = query.Length > 0 ? SongLibrary.Find(query) : SongPlayer.Entry;
            if (entry != null) SongStudio.Open(entry); else SongStudio.New();
        }

        internal static void SongCommand(CommandContext command)
        {
            string query = command.Rest.Trim();
            // Keywords are matched before any lookup, so a song titled like a keyword can't be
            // started by name here.
            switch (query.ToLowerInvariant())
            {
                case "":
                    OpenPage();
                    return;
                case "list":
                    ClientChat.Info(L10n.F("Songs: {0}", string.Join(", ", SongLibrary.All.Select(e => e.Song.Title).ToArray())));
                    ClientChat.Info("Usage: .song <name> | stop | pause | next | perform | studio");
                    return;
                case "stop":
                    SongPlayer.Stop();
                    return;
                case "pause":
                case "resume":
                    SongPlayer.TogglePause();
                    return;
                case "next":
                case "skip":
                    SongPlayer.Next(true);
                    return;
                case "perform":
                    // The toggle is saved at once, so the setting is kept.
                    SongPerformer.Enabled = !SongPerformer.Enabled;
                    ClientSettings.Save();
                    ClientChat.Info(SongPerformer.Enabled
                        ? "Perform for Everyone on: players near you hear your songs."
                        : "Perform for Everyone off: only you hear your songs.");
                    return;
                case "studio":
                    var loaded = SongPlayer.Entry;
                    if (loaded != null) SongStudio.Open(loaded); else SongStudio.New();
                    return;
            }

            // Anything that is not a keyword is treated as a song name passed to SongLibrary.Find.
            var entry = SongLibrary.Find(query);
            if (entry == null)
            {
                ClientChat.Error(L10n.F("No song called \"{0}\" (.songs shows them all).", query));
                return;
            }
            SongPlayer.Play(entry, 0);
            // The message mentions nearby players only when SongPerformer.Active is true.
            ClientChat.Info(L10n.F("Playing {0}", entry.Song.Title) + (SongPerformer.Active ? L10n.T(" for everyone around you.") : "."));
        }
    }
}
