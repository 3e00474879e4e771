/*
 * Loads and saves client settings through one Preferences store at QuameNex.json, inside the
 * IxbeLia folder under the game's save path. The store is opened when the class is first used,
 * after an older config file may have been moved or copied into place. Load reads the fields, then
 * corrects out-of-range values and lets dependent subsystems load. Save rebuilds the store from
 * scratch. AutoSaveSettings is called repeatedly and saves only when the terminal closes or the
 * game enters the menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Terraria;
using Terraria.GameContent.Drawing;
using Terraria.IO;
using IxbeLia.Assistant;
using IxbeLia.Building;
using IxbeLia.Gameplay;
using IxbeLia.Menu;
using IxbeLia.Misc;
using IxbeLia.Movement;
using IxbeLia.MultiClient;
using IxbeLia.Music;
using IxbeLia.Networking;
using IxbeLia.Rendering;

namespace IxbeLia.Core
{
    public static class ClientSettings
    {
        public static string IxbeLiaFolder => Path.Combine(Main.SavePath, "IxbeLia");

        /// <summary>
        /// Because this is a static initializer, OpenStore runs, and may move or copy files, the
        /// first time ClientSettings is touched.
        /// </summary>
        public static Preferences Store = OpenStore();

        public static void Load(bool noCheats = false)
        {
            // When the store fails to load, the current field values are written to the store and
            // to disk, so the reads below get those values back.
            if (!Store.Load())
                Save();
            SettingFields.Read(Store, false);
            // The second pass, with true, runs only when Selection.RememberEnabled is set and
            // noCheats is false.
            if (Selection.RememberEnabled && !noCheats)
                SettingFields.Read(Store, true);
            // This comes after the field reads because it checks and corrects the values they set.
            LoadSpecialValues();
            AiAssistant.Load();
            MusicPlayer.Load();
            MultiClientManager.Load();
            Proxy.Load();
            ItemModPresets.RefreshAllPresets();
        }

        public static void Save()
        {
            // The lobby's section order is stored by LobbySections itself, so it is kept across the clear.
            List<string> lobbyOrder = Store.Get<List<string>>("LobbySectionOrder", null);
            // Clear drops every key, so any key not written again below disappears from the file.
            Store.Clear();
            if (lobbyOrder != null) Store.Put("LobbySectionOrder", lobbyOrder);
            SettingFields.Write(Store);
            Store.Put("NetworkProtocol", NetworkVersion.Name);
            Store.Put("CommandAbbreviations", ChatCommands.CommandAbbreviations);
            MusicPlayer.Save();
            Store.Save(true);
        }

        internal static void AutoSaveSettings()
        {
            bool panelOpen = InputState.TildeTerminal;
            bool inMenu = Main.gameMenu;
            // Leaving a world shows up as the step from not in the menu to in the menu between two
            // calls.
            if (!MenuState.LastInMenu && inMenu)
                MultiClientManager.OnLeftWorld();
            // A save happens when the terminal goes from open to closed, or on entering the menu.
            // Errors are logged, not thrown.
            if ((MenuState.LastPanelOpen && !panelOpen) || (!MenuState.LastInMenu && inMenu))
            {
                try { Save(); }
                catch (Exception ex) { ClientLog.LogException(ex); }
            }
            // Storing the states is what makes these checks edge-triggered; without it, each call
            // would see the same transition again.
            MenuState.LastPanelOpen = panelOpen;
            MenuState.LastInMenu = inMenu;
        }

        private static void LoadSpecialValues()
        {
            Wiki.MoveOldKey();
            // When the key is missing, the V1461 protocol name is used.
            NetworkVersion.Current = NetworkVersion.Parse(Store.Get("NetworkProtocol", NetworkVersion.NameOf(NetworkVersion.Protocol.V1461)));
            Dictionary<string, string> abbreviations = Store.Get<Dictionary<string, string>>("CommandAbbreviations", null);
            // The dictionary is rebuilt with OrdinalIgnoreCase so lookups ignore case, whatever
            // comparer the stored dictionary had.
            ChatCommands.CommandAbbreviations = abbreviations != null
                ? new Dictionary<string, string>(abbreviations, StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // An invalid command specifier falls back to '.'.
            if (!ChatCommands.IsValidSpecifier(ChatCommands.CommandSpecifier))
                ChatCommands.CommandSpecifier = '.';
            ClientLifecycle.ShowWelcomeMessage = !ClientLifecycle.HideWelcomeMessage;
            // Only 9, 25 and 64 are accepted. For example, a stored 30 becomes 25.
            if (Noclip.Speed != 9 && Noclip.Speed != 25 && Noclip.Speed != 64)
                Noclip.Speed = 25;
            // A stored dash type of 4 is reset to 0.
            if (PlayerCheats.ForceDashType == 4)
                PlayerCheats.ForceDashType = 0;
            // The id is clamped to 0..255 before the lookup. If it is not in the list, it is
            // replaced by the list's first entry; the two checks below work the same way.
            if (Array.IndexOf(Cosmetics.DeathParticles, (ParticleOrchestraType)Utils.Clamp(Cosmetics.DeathParticleCosmeticId, 0, 255)) < 0)
                Cosmetics.DeathParticleCosmeticId = (byte)Cosmetics.DeathParticles[0];
            if (Array.IndexOf(Cosmetics.DeathEffects, Cosmetics.DeathGoreCosmeticId) < 0)
                Cosmetics.DeathGoreCosmeticId = Cosmetics.DeathEffects[0];
            if (Array.IndexOf(Cosmetics.DeathSounds, (ParticleOrchestraType)Utils.Clamp(Cosmetics.DeathSoundCosmeticId, 0, 255)) < 0)
                Cosmetics.DeathSoundCosmeticId = (byte)Cosmetics.DeathSounds[0];
            FullbrightLighting.OnSettingsLoaded();
        }

        private static Preferences OpenStore()
        {
            // This is the only settings file the store reads and writes.
            string path = Path.Combine(IxbeLiaFolder, "QuameNex.json");
            try
            {
                // The folder has to exist before a file can be moved or copied into it.
                Directory.CreateDirectory(IxbeLiaFolder);
                string migrated = Path.Combine(IxbeLiaFolder, "Config.json");
                string welberio = Path.Combine(Main.SavePath, "WelberioWorldEdit Config.json");
                // An existing QuameNex.json wins; otherwise Config.json is moved in, else the
                // Welberio file is copied and left in place. Failures are ignored and the same
                // path is opened.
                if (!File.Exists(path) && File.Exists(migrated))
                    File.Move(migrated, path);
                else if (!File.Exists(path) && File.Exists(welberio))
                    File.Copy(welberio, path);
            }
            catch {}
            // The store is opened at the same path even if the migration failed or nothing was
            // migrated.
            return new Preferences(path);
        }
    }
}
