/*
 * Routes song sources into the app. A file path, a multi-file pick or the clipboard is checked
 * with `Accepts` and sent through `Open`: audio goes to the conversion panel of `SongFileDialog`,
 * and everything else is parsed into songs and shown in its list. Export clones the songs and
 * writes them as MIDI or through `SongLibrary.Export`, depending on the extension chosen. Copying
 * and sharing both write the song in the `SongFormat` text form. Sharing saves it to a shared
 * folder before attaching it to chat.
 */
using System;
using System.IO;
using System.Text;
using IxbeLia.Core;
using IxbeLia.Items;
using IxbeLia.Languages;
using Terraria;

namespace IxbeLia.Songs
{
    /// <summary>
    /// Song files: importing (.isasong, .json, .mid, audio/MIDI links), exporting and creating one
    /// from the clipboard.
    /// </summary>
    public static class SongFiles
    {
        /// <summary>
        /// `.isasong` files and anything `SongConvert` treats as MIDI or audio pass on the path
        /// alone. `.json` and `.txt` files must be under 16 MiB and must parse into at least one
        /// song. Any error while checking counts as not accepted.
        /// </summary>
        public static bool Accepts(string path)
        {
            string ext = Path.GetExtension(path ?? "").ToLowerInvariant();
            if (ext == ".isasong" || SongConvert.IsMidi(path) || SongConvert.IsAudio(path)) return true;
            if (ext != ".json" && ext != ".txt") return false;
            try { return new FileInfo(path).Length < 16 * 1024 * 1024 && SongFormat.LooksLikeSongs(File.ReadAllText(path)); }
            catch { return false; }
        }

        /// <summary>
        /// Audio opens the conversion panel, and other files are parsed into a song list. An empty
        /// result or an exception is reported in chat with the file name only; exceptions are also
        /// logged.
        /// </summary>
        public static void Open(string path)
        {
            try
            {
                if (SongConvert.IsAudio(path))
                {
                    SongFileDialog.OpenAudio(path);
                    return;
                }
                var songs = SongLibrary.ReadFile(path);
                if (songs.Count == 0)
                {
                    ClientChat.Error("No songs were found in " + Path.GetFileName(path) + ".");
                    return;
                }
                SongFileDialog.Open(songs, Path.GetFileName(path));
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                ClientChat.Error("Could not read " + Path.GetFileName(path) + ": " + e.Message);
            }
        }

        /// <summary>Opens one or more song files in a native dialog.</summary>
        public static void Import()
        {
            // The read callback hands back an action that opens each chosen file in turn. Each
            // successful `Open` replaces the panel opened before it, so after picking several
            // files, only the last one's panel stays.
            ItemFiles.OpenDialog("Open songs",
                new[]
                {
                    new FileFilter("Songs, MIDI and audio", ".isasong", ".json", ".mid", ".midi", ".mp3", ".wav",
                        ".ogg", ".m4a", ".flac", ".aac", ".wma"),
                    new FileFilter("Songs (*.isasong, *.json)", ".isasong", ".json"),
                    new FileFilter("MIDI (*.mid)", ".mid", ".midi"),
                    new FileFilter("Audio", ".mp3", ".wav", ".ogg", ".m4a", ".flac", ".aac", ".wma"),
                    new FileFilter("All files", "*")
                },
                multiple: true, folder: Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                read: files => () => { foreach (var f in files) Open(f); });
        }

        /// <summary>Saves one song (as .isasong, .json or .mid) or several (as .isasong or .json).</summary>
        public static void Export(System.Collections.Generic.IList<Song> songs, string suggested)
        {
            if (songs == null || songs.Count == 0) return;
            // The save callback writes these clones, not the list that was passed in.
            var copies = new System.Collections.Generic.List<Song>(System.Linq.Enumerable.Select(songs, s => s.Clone()));
            var filters = new System.Collections.Generic.List<FileFilter>
            {
                new FileFilter("IxbeLia song (*.isasong)", ".isasong"),
                new FileFilter("JSON (*.json)", ".json")
            };
            // MIDI is offered only for a single song, since `MidiImport.Write` takes just
            // `copies[0]`.
            if (copies.Count == 1) filters.Add(new FileFilter("MIDI (*.mid)", ".mid"));

            ItemFiles.SaveDialog("Export songs", filters.ToArray(), SongLibrary.SafeName(suggested) + ".isasong",
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                path => 
                {
                    // The extension test ignores case, so ".MID" also writes MIDI. Every other
                    // extension goes to `SongLibrary.Export`. The returned action posts the
                    // confirmation.
                    if (Path.GetExtension(path).Equals(".mid", StringComparison.OrdinalIgnoreCase))
                        File.WriteAllBytes(path, MidiImport.Write(copies[0]));
                    else
                        SongLibrary.Export(copies, path);
                    return () => ClientChat.Info(L10n.F("Exported to {0}", Path.GetFileName(path)));
                });
        }

        // --- the clipboard ---

        public static void CopyToClipboard(Song song)
        {
            try
            {
                // The compact, unindented form keeps the copied text on one line.
                Desktop.ClipboardText = SongFormat.Write(song, false);
                ClientChat.Info("Song copied: paste it in the Songs page, or send the file to a friend.");
            }
            catch (Exception e) { ClientLog.LogException(e); }
        }

        /// <summary>Opens the songs in the clipboard (files or song text), or converts a link found there.</summary>
        public static bool Paste()
        {
            try
            {
                // Files on the clipboard take priority. If none of them is accepted, the text on
                // the clipboard is tried next.
                var files = Desktop.ClipboardFiles();
                if (files.Length > 0)
                {
                    bool opened = false;
                    foreach (var f in files)
                        if (Accepts(f)) { Open(f); opened = true; }
                    if (opened) return true;
                }

                if (Desktop.HasClipboardText)
                {
                    string text = Desktop.ClipboardText.Trim();
                    // A link is converted at once with the shared `HubSongsOptions.Current`,
                    // without the options panel.
                    if (SongConvert.IsLink(text))
                    {
                        SongConvert.Start(text, HubSongsOptions.Current);
                        ClientChat.Info("Converting the link in your clipboard (Experimental > Songs > Convert).");
                        return true;
                    }
                    // Text that isn't valid JSON makes `Read` throw. The exception is caught
                    // below, logged, and followed by the same "no song" message.
                    var songs = SongFormat.Read(text);
                    if (songs.Count > 0)
                    {
                        SongFileDialog.Open(songs, "Clipboard");
                        return true;
                    }
                }
            }
            catch (Exception e) { ClientLog.LogException(e); }

            // Reached when nothing on the clipboard gave a song, or when an error was thrown.
            ClientChat.Error("The clipboard has no song, song file or link.");
            return false;
        }

        /// <summary>A song written with ".isasong" in the folder of the files shared in the chat.</summary>
        public static string ShareFile(Song song)
        {
            // The file name comes only from the title, so sharing two songs with the same title
            // writes to the same file. `CreateDirectory` does nothing when the folder already
            // exists.
            string dir = Path.Combine(ClientSettings.IxbeLiaFolder, "Shared", "Songs");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, SongLibrary.SafeName(song.Title) + ".isasong");
            // UTF-8 without a byte-order mark.
            File.WriteAllText(path, SongFormat.Write(song, false), new UTF8Encoding(false));
            return path;
        }

        /// <summary>Writes the song to a shared file and attaches it to the chat.</summary>
        public static void SendInChat(Song song)
        {
            // On the main menu the song is refused before any file is written.
            if (Main.gameMenu)
            {
                ClientChat.Error("Join a world to send songs in the chat.");
                return;
            }
            try { IxbeLia.Sharing.FileShare.Attach(ShareFile(song)); }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                ClientChat.Error("Could not send the song: " + e.Message);
            }
        }
    }
}
