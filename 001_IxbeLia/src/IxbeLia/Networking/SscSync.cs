using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Items;
using Terraria;
using Terraria.IO;

namespace IxbeLia.Networking
{
    public static class SscSync
    {
        /// <summary>
        /// While connected to a server that uses ServerSideCharacter, the character file
        /// written to your own save is overwritten with the one the server sent you, so when
        /// you play single player afterwards you play the server's character.
        /// </summary>
        [Setting("KeepSSCCharacter")]
        public static bool Enabled;

        /// <summary>
        /// Two-way: as with <see cref="Enabled"/> the server's character is written to your file,
        /// but when your file changed after that was last done (you played it elsewhere), your
        /// character goes to the server instead. Whichever side changed last wins.
        /// </summary>
        [Setting("TwoWaySSCSync")]
        public static bool TwoWay;

        /// <summary>When each character file was last written with a server's character.</summary>
        [Setting("SSCSyncedAt")]
        public static Dictionary<string, DateTime> SyncedAt = new Dictionary<string, DateTime>();

        /// <summary>Whether the server's character is written to the local file.</summary>
        private static bool Writes { get { return Enabled || TwoWay; } }

        /// <summary>Your own character changed last: it goes to the server on the next update.</summary>
        private static bool _sendLocal;

        /// <summary>Whether the player is on a server that uses server-side characters.</summary>
        public static bool OnSscServer
        {
            get
            {
                // Either the game's global flag or the active file's own flag counts as a
                // server-side character.
                return Main.netMode == 1 && (Main.ServerSideCharacter
                    || (Main.ActivePlayerFileData != null && Main.ActivePlayerFileData.ServerSideCharacter));
            }
        }

        /// <summary>A line of chat for the .ssc status line.</summary>
        public static string StatusText
        {
            get
            {
                if (!Writes)
                    return "Keep SSC Character is off.";
                if (!OnSscServer)
                    return "Keep SSC Character is on (this server does not use server-side characters).";
                if (!_loggedIn)
                    return "Keep SSC Character: waiting for the server to send your character (.ssc save forces it).";
                return "Keep SSC Character: your local character follows this server's character.";
            }
        }

        /// <summary>The server's character, once it has been received this connection.</summary>
        private static bool _loggedIn;

        /// <summary>The chat line explaining the mode was already given this session.</summary>
        private static bool _announced;

        /// <summary>The local character was copied into the SSC Backups folder already.</summary>
        private static bool _backedUp;

        /// <summary>The last write of the server's character to the local file threw.</summary>
        private static bool _saveFailed;

        /// <summary>How many backups of a character to keep, oldest removed.</summary>
        private const int BackupsKept = 10;

        /// <summary>How many server character slots were received since joining.</summary>
        private static int _slotsAfterLogin;

        /// <summary>The slots the server sends on join, so the login slots can be told apart.</summary>
        private const int SlotsNeeded = 10;

        /// <summary>Clears the per connection state.</summary>
        public static void OnConnectionStarting()
        {
            ItemKeeper.OnConnectionStarting();
            _loggedIn = false;
            _announced = false;
            _backedUp = false;
            _sendLocal = false;
            _slotsAfterLogin = 0;
        }

        /// <summary>Starts the count again when a new login begins, so a second one is watched too.</summary>
        public static void OnChatSent(string text)
        {
            if (Main.netMode != 1 || string.IsNullOrEmpty(text))
                return;
            string body = text.TrimStart();
            string lower = body.ToLowerInvariant();
            // "/l " and "/reg " need the space, so commands like "/list" do not reset the count.
            if (lower.StartsWith("/login") || lower.StartsWith("/register") || lower.StartsWith("/l ") || lower.StartsWith("/reg "))
            {
                _loggedIn = false;
                _slotsAfterLogin = 0;
            }
        }

        /// <summary>
        /// Counts the server's slot packets after a login, to know that the character has
        /// arrived.
        /// </summary>
        public static void OnServerSetMySlot()
        {
            // Slot packets are counted only until the character is taken as arrived. Later ones do
            // nothing.
            if (_loggedIn || Main.netMode != 1 || !Main.ServerSideCharacter)
                return;
            _slotsAfterLogin++;
            // Slot packets that arrive before the tenth after joining or a login do not yet mark
            // the character as received.
            if (_slotsAfterLogin < SlotsNeeded)
                return;
            _loggedIn = true;
            string path = Main.ActivePlayerFileData?.Path;
            _sendLocal = TwoWay && path != null && File.Exists(path) && SyncedAt.TryGetValue(path, out DateTime synced) && File.GetLastWriteTimeUtc(path) > synced;
            if (Writes && !_sendLocal)
                ClientChat.Info("Keep SSC Character: the server sent your character, your local character will follow it.");
        }

        public static void Update()
        {
            if (_sendLocal && !Main.gameMenu)
            {
                _sendLocal = false;
                Player own = CharacterPresets.LoadFile(Main.ActivePlayerFileData.Path, out _);
                if (own != null)
                {
                    CharacterPresets.ApplyToMe(own, WearParts.All, true);
                    ClientChat.Info("Two-Way SSC Sync: your own character changed last, so it was sent to the server.");
                }
            }
            // The notice is given once per connection, since OnConnectionStarting resets the flag.
            // It is skipped if the character has already arrived.
            if (_announced || !Writes || !OnSscServer || Main.gameMenu)
                return;
            _announced = true;
            if (!_loggedIn)
                ClientChat.Info("Keep SSC Character: this server uses server-side characters. Your local character is written once the server sends you yours.");
        }

        public static bool ShouldSync(PlayerFileData playerFile)
        {
            // Only the active, local, named character with a file path is ever overwritten.
            return Writes && _loggedIn && playerFile != null && playerFile == Main.ActivePlayerFileData
                && !playerFile.IsCloudSave && !string.IsNullOrEmpty(playerFile.Path) && playerFile.Player != null
                && !string.IsNullOrEmpty(playerFile.Player.name);
        }

        public static void Save(PlayerFileData playerFile)
        {
            bool wasServerSide = playerFile.ServerSideCharacter;
            try
            {
                // The backup is taken before the file is overwritten.
                Backup(playerFile);
                // Clearing the flag makes the written file a plain local character.
                playerFile.BellatroSetServerSide(false);
                Player.BellatroWritePlayerFile(playerFile);
                SyncedAt[playerFile.Path] = File.GetLastWriteTimeUtc(playerFile.Path);
                ClientSettings.Save();
            }
            catch (Exception exception)
            {
                _saveFailed = true;
                ClientLog.LogException(exception);
            }
            finally
            {
                // The flag is restored even if the write throws, so the running session stays
                // server-side.
                playerFile.BellatroSetServerSide(wasServerSide);
            }
        }

        public static void SaveNow()
        {
            if (Main.gameMenu || !OnSscServer)
            {
                ClientChat.Error("You are not on a server with server-side characters.");
                return;
            }
            // Marking the character as received skips the slot count, so the player can force a
            // save.
            _loggedIn = true;
            bool previous = Enabled;
            Enabled = true;
            _saveFailed = false;
            try
            {
                Player.SavePlayer(Main.ActivePlayerFileData);
            }
            finally
            {
                // The player's setting is restored even if saving throws.
                Enabled = previous;
            }
            if (_saveFailed)
            {
                ClientChat.Error("Could not save this server's character to your local file.");
                return;
            }
            ClientChat.Info("Saved this server's character to your local " + Path.GetFileName(Main.ActivePlayerFileData.Path) + ".");
        }

        /// <summary>
        /// Copies the local character file aside before the server's version overwrites it,
        /// once per session, keeping the newest ten.
        /// </summary>
        private static void Backup(PlayerFileData playerFile)
        {
            // A missing file does not set the flag, so a later save still gets a backup.
            if (_backedUp || !File.Exists(playerFile.Path))
                return;
            string folder = Path.Combine(Main.PlayerPath, "SSC Backups");
            Directory.CreateDirectory(folder);
            string name = Path.GetFileNameWithoutExtension(playerFile.Path);
            // The name carries the time to the second, so two backups in the same second replace
            // each other.
            File.Copy(playerFile.Path, Path.Combine(folder, name + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".plr"), true);
            _backedUp = true;
            // Sorted newest first by creation time, everything after the first ten is deleted.
            FileInfo[] older = new DirectoryInfo(folder).GetFiles(name + "_????-??-??_??-??-??.plr")
                .OrderByDescending(f => f.CreationTimeUtc).Skip(BackupsKept).ToArray();
            foreach (FileInfo file in older)
            {
                // A backup that cannot be deleted is left for a later run.
                try
                {
                    file.Delete();
                }
                catch
                {
                }
            }
        }

        internal static void KeepSscCommand(CommandContext command)
        {
            if (command.Parts.Length > 1 && command.Parts[1].ToLower() == "save")
                SaveNow();
            else if (command.Parts.Length > 1 && command.Parts[1].ToLower() == "status")
                ClientChat.Info(StatusText);
            else if (command.Parts.Length > 1 && command.Parts[1].ToLower() == "twoway")
            {
                TwoWay = !TwoWay;
                ClientSettings.Save();
                ClientChat.Info("Two-Way SSC Sync " + (TwoWay ? "on: whichever side changed last wins." : "off."));
            }
            else
            {
                // With an argument, only "on", "1" or "true" turn it on and anything else turns it
                // off; with no argument the setting flips.
                Enabled = command.Parts.Length > 1
                    ? command.Parts[1].ToLower() == "on" || command.Parts[1] == "1" || command.Parts[1].ToLower() == "true"
                    : !Enabled;
                // The choice is written to the settings at once, so it survives a restart.
                ClientSettings.Save();
                ClientChat.Info(StatusText);
            }
        }
    }
}
