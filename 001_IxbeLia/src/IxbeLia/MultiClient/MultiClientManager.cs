using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Assistant;
using IxbeLia.Core;
using Terraria;
using Terraria.IO;

namespace IxbeLia.MultiClient
{
    /// <summary>
    /// The bots: every session running, the one your chat goes out as, what they hear and how they
    /// are doing (said in your chat), your characters to make them from, and the bots' settings
    /// (Bots.json). Its update runs the sessions and the bot sets every frame.
    /// </summary>
    public static class MultiClientManager
    {
        private static readonly List<ClientSession> _sessions = new List<ClientSession>();
        private static ClientSession _chatTarget;
        private static int _made;
        private static Preferences _config;

        /// <summary>Your characters, as read by <see cref="RefreshCharacters"/>.</summary>
        public static List<CharacterEntry> Characters = new List<CharacterEntry>();

        public static string ConfigPath => Path.Combine(ClientSettings.IxbeLiaFolder, "Bots.json");

        /// <summary>A copy of the sessions, safe to change.</summary>
        public static List<ClientSession> All { get { lock (_sessions) return _sessions.ToList(); } }

        public static int Count { get { lock (_sessions) return _sessions.Count; } }

        /// <summary>A new bot named <paramref name="name"/>, playing the character in <paramref name="playerFile"/>
        /// (none: a new one of that name); it joins when told to <see cref="ClientSession.Connect"/>.</summary>
        public static ClientSession CreateFor(string name, string playerFile, string uuid)
        {
            var session = new ClientSession(_made++, name, uuid) { TemplatePath = playerFile };
            if (!string.IsNullOrEmpty(playerFile) && File.Exists(playerFile))
            {
                try
                {
                    PlayerFileData data = Player.LoadPlayer(playerFile, false);
                    if (data?.Player != null)
                        session.Template = data.Player;
                }
                catch (Exception e)
                {
                    ClientLog.LogException(e);
                }
            }
            session.Template.name = session.Name;
            session.OnChat += SessionChatReceived;
            session.OnStateChanged += SessionStateChanged;
            lock (_sessions)
                _sessions.Add(session);
            return session;
        }

        /// <summary>The user takes a bot away: it leaves its server and the list.</summary>
        public static void Remove(ClientSession session)
        {
            if (session == null)
                return;
            session.UserRemoved = true;
            if (_chatTarget == session)
                _chatTarget = null;
            if (!session.Possessed)
                session.Disconnect("Removed");
            Forget(session);
        }

        /// <summary>Drops a session from the list, leaving its connection as it is.</summary>
        public static void Forget(ClientSession session)
        {
            lock (_sessions)
                _sessions.Remove(session);
        }

        public static void Reconnect(ClientSession session)
        {
            if (session != null && !session.Possessed)
                session.Connect(session.Host, session.Port, session.Password);
        }

        /// <summary>Your chat goes out as this bot from now on (null: as yourself).</summary>
        public static void SetChatTarget(ClientSession session) => _chatTarget = session;

        /// <summary>Says the line as the chat target, when there is one in a world; false otherwise.</summary>
        public static bool SayAsChatTarget(string text)
        {
            ClientSession target = _chatTarget;
            if (target == null || target.State != ClientSessionState.InGame)
                return false;
            target.Say(text);
            return true;
        }

        /// <summary>The server the game is in, if it is in one.</summary>
        public static bool TryGetCurrentServer(out string host, out int port)
        {
            host = Netplay.ServerIPText;
            port = Netplay.ListenPort;
            return Main.netMode == 1 && !Main.gameMenu && !string.IsNullOrEmpty(host);
        }

        public static void Announce(string text) => ClientChat.Info("[Bots] " + text);

        public static void AnnounceError(string text) => ClientChat.Error("[Bots] " + text);

        /// <summary>What a bot hears: shown when it is on another server than you; answered when it has AI.</summary>
        public static void SessionChatReceived(ClientSession session, string speaker, string text)
        {
            if (!Possession.IsOnMyServer(session))
                Main.NewText("[" + session.Name + " @ " + session.Host + "] " + (speaker.Length > 0 ? "<" + speaker + "> " : "") + text);
            if (session.AiEnabled && speaker != session.Name)
                AiAssistant.OnSessionChat(session.Agent, session.Name, false, speaker, text, All.Select(s => s.Name).ToList(),
                    session.Host + ":" + session.Port, () => session.AiEnabled && session.State == ClientSessionState.InGame, session.Say);
        }

        /// <summary>A bot came in or went away.</summary>
        public static void SessionStateChanged(ClientSession session)
        {
            if (session.UserRemoved)
                return;
            if (session.State == ClientSessionState.InGame && !session.IsMainSession)
                Announce(session.Name + " is in " + session.Host + ":" + session.Port + ".");
            else if (session.State == ClientSessionState.Disconnected)
                AnnounceError(session.Name + ": " + session.StatusText + ".");
        }

        /// <summary>Reads your characters from the Players folder.</summary>
        public static void RefreshCharacters()
        {
            var list = new List<CharacterEntry>();
            try
            {
                if (Directory.Exists(Main.PlayerPath))
                    foreach (string path in Directory.GetFiles(Main.PlayerPath, "*.plr").OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
                    {
                        PlayerFileData data = Player.LoadPlayer(path, false);
                        Player player = data?.Player;
                        if (player == null || player.loadStatus != 0)
                            continue;
                        list.Add(new CharacterEntry
                        {
                            Path = path, Name = player.name, Player = player,
                            Summary = player.statLifeMax + " life, " + player.statManaMax + " mana",
                        });
                    }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
            Characters = list;
        }

        /// <summary>You left the world: your chat is yours again, and the bots stop following you.</summary>
        public static void OnLeftWorld()
        {
            _chatTarget = null;
            foreach (ClientSession session in All)
                session.Follow(-1);
        }

        /// <summary>Every update: each session's chat and moves, then the bot sets.</summary>
        public static void Update()
        {
            List<ClientSession> sessions = All;
            foreach (ClientSession session in sessions)
                session.Update();
            BotSets.Update(sessions);
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
                _config = _config ?? new Preferences(ConfigPath);
                BotSets.Save(_config);
                _config.Save();
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        public static void Load()
        {
            try
            {
                _config = new Preferences(ConfigPath);
                _config.Load();
                BotSets.Load(_config);
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
        }
    }
}
