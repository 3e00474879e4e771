/*
 * Chat helpers for the client: finding an online player by name, counting down the per-player spam
 * counters, folding repeated chat lines into one counted entry, and the commands behind the chat
 * settings. The setting commands either flip a static flag or set it from an argument, then report
 * the new state through ClientChat.Info. KeepChatCommand and ChatBoxCommand also persist their
 * flag with ClientSettings.Save. ClearChatCommand empties the chat monitor before raising Cleared,
 * so subscribers see the box already empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using Terraria;

namespace IxbeLia.Community
{
    public static class ChatTools
    {
        /// <summary>Find a player by exact or partial (whitespace-insensitive) name.</summary>
        public static Player FindPlayer(string name, out string error)
        {
            error = null;
            // The query and each player name go through the same normalization, so they are
            // compared on equal terms.
            string wanted = RainbowText.Normalize(name);
            List<Player> partial = new List<Player>();
            for (int i = 0; i < Main.maxPlayers; i++)
            {
                Player p = Main.player[i];
                if (p == null || !p.active) continue;
                string pn = RainbowText.Normalize(p.name);
                // An exact match returns at once, even if partial matches were already collected
                // from lower slots.
                if (pn == wanted) return p;
                if (pn.Contains(wanted)) partial.Add(p);
            }
            // A single partial match counts as found; zero or several produce an error, and the
            // error for several lists their names.
            if (partial.Count == 1) return partial[0];
            error = partial.Count == 0
                ? $"No player matches '{name}'."
                : $"Several players match '{name}': {string.Join(", ", partial.Select(p => p.name))}";
            return null;
        }

        // ---- Anti chat spam ----

        /// <summary>Counts down the per-player spam counters and block timers; the local player's counters stay at zero.</summary>
        internal static void UpdateSpamCounters(Player p, int index)
        {
            // Counters fall by 4 each call (particles by 8), which can overshoot: 6 becomes 2,
            // then -2, and the clamps below reset that to 0. For the local player's index they are
            // forced to 0 every call.
            if (p.spammedProjectileCount > 0) p.spammedProjectileCount -= 4;
            if (p.spammedSoundCount > 0) p.spammedSoundCount -= 4;
            if (p.spammedParticleCount > 0) p.spammedParticleCount -= 8;
            if (p.spammedNebulaCount > 0) p.spammedNebulaCount -= 4;
            if (index == Main.myPlayer || p.spammedNebulaCount < 0) p.spammedNebulaCount = 0;
            if (p.blockNebulaRecieveTime > 0) p.blockNebulaRecieveTime--;
            if (index == Main.myPlayer || p.spammedProjectileCount < 0) p.spammedProjectileCount = 0;
            if (index == Main.myPlayer || p.spammedSoundCount < 0) p.spammedSoundCount = 0;
            if (index == Main.myPlayer || p.spammedParticleCount < 0) p.spammedParticleCount = 0;
            if (p.blockProjectileRecieveTime > 0) p.blockProjectileRecieveTime--;
            if (p.blockSoundRecieveTime > 0) p.blockSoundRecieveTime--;
            if (p.blockParticleRecieveTime > 0) p.blockParticleRecieveTime--;
            if (p.spawned) p.joining = false;
        }

        [Setting("AntiChatSpam", Remembered = true)] public static bool AntiChatSpam;

        /// <summary>
        /// Merges a repeated message into one of the two newest entries instead of stacking it
        /// ("hi", "hi x2", "hi x3", ...), so a quick repeat sender cannot push conversation off the screen.</summary>
        public static bool TryMergeSpamMessage(List<Terraria.UI.Chat.ChatMessageContainer> messages, string text, Microsoft.Xna.Framework.Color color, int widthLimitInPixels)
        {
            // Only entries 0 and 1 are examined, so there must be at least two.
            if (!AntiChatSpam || messages.Count < 2 || string.IsNullOrEmpty(text)) return false;
            for (int i = 0; i < 2; i++)
            {
                Terraria.UI.Chat.ChatMessageContainer entry = messages[i];
                if (entry.OriginalText == null || !entry.OriginalText.StartsWith(text)) continue;
                string suffix = entry.OriginalText.Substring(text.Length);
                int count = 1;
                // An entry qualifies if it equals the text or is the text followed by " x" and a
                // number. For example, with text "hi", entry "hi" gives count 1 and becomes "hi
                // x2", and "hi x3" becomes "hi x4". "high" is skipped because its suffix "gh" does
                // not parse.
                if (suffix.Length > 0 && !(suffix.StartsWith(" x") && int.TryParse(suffix.Substring(2), out count))) continue;
                // The translated text is read before SetContents replaces the entry, so it can get
                // the same counter.
                string shown = entry.ShowsTranslation ? entry.ShownText : null;
                entry.SetContents(text + " x" + (count + 1), color, widthLimitInPixels);
                if (shown != null)
                {
                    // Any old " xN" is removed from the translated text first, so the counter is
                    // not appended twice.
                    if (suffix.Length > 0 && shown.EndsWith(suffix, StringComparison.Ordinal))
                        shown = shown.Substring(0, shown.Length - suffix.Length);
                    entry.ShowInstead(shown + " x" + (count + 1));
                }
                return true;
            }
            return false;
        }

        internal static void AntiChatSpamCommand(CommandContext command)
        {
            AntiChatSpam = !AntiChatSpam;
            ClientChat.Info("Anti-Chat Spam " + (AntiChatSpam ? "En" : "Dis") + "abled");
        }

        // ---- Keep chat between worlds ----

        [Setting("KeepChatBetweenWorlds")]
        public static bool KeepChat;

        /// <summary>Fires when .clearchat wipes the box, so the saved copy can follow suit.</summary>
        public static event Action Cleared;

        internal static void KeepChatCommand(CommandContext command)
        {
            // "on", "1" or "true" (words in any case) enable the setting and any other argument
            // disables it. With no argument the setting toggles.
            KeepChat = command.Parts.Length > 1
                ? command.Parts[1].ToLower() == "on" || command.Parts[1] == "1" || command.Parts[1].ToLower() == "true"
                : !KeepChat;
            ClientChat.Info("Keep Chat Between Worlds " + (KeepChat ? "En" : "Dis") + "abled");
            ClientSettings.Save();
        }

        internal static void ClearChatCommand(CommandContext command)
        {
            Main.chatMonitor.Clear();
            try
            {
                // A failing handler is logged instead of propagating; by then the chat box is
                // already cleared.
                Cleared?.Invoke();
            }
            catch (Exception exception)
            {
                ClientLog.LogException(exception);
            }
        }

        // ---- Chat box enhancements ----

        [Setting("EnhancedChatBox")]
        public static bool EnhancedChat = true;

        internal static void ChatBoxCommand(CommandContext command)
        {
            // Same argument rules as KeepChatCommand.
            EnhancedChat = command.Parts.Length > 1
                ? command.Parts[1].ToLower() == "on" || command.Parts[1] == "1" || command.Parts[1].ToLower() == "true"
                : !EnhancedChat;
            ClientChat.Info("Enhanced Chat Box " + (EnhancedChat ? "En" : "Dis") + "abled");
            ClientSettings.Save();
        }
    }
}
