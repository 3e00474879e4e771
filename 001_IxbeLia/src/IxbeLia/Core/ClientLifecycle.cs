using System;
using IxbeLia.Assistant.PluginMaker;
using IxbeLia.ChatImages;
using IxbeLia.Community;
using IxbeLia.Fna;
using IxbeLia.Languages;
using IxbeLia.Menu;
using IxbeLia.Music;
using IxbeLia.Networking;
using IxbeLia.Plugins;
using IxbeLia.Songs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content.Sources;
using Terraria;

namespace IxbeLia.Core
{
    /// <summary>
    /// What the game calls in the client (see Terraria/Main.Hooks.cs): the start once the save path is
    /// known, every update, the menu and in-game draws, a submitted chat line, and entering and leaving
    /// a world. Each per-frame piece of the client has its one line here.
    /// </summary>
    public static class ClientLifecycle
    {
        /// <summary>Off: the IxbeLia message greets you when you join a world.</summary>
        [Setting("HideWelcomeMessage")]
        public static bool HideWelcomeMessage;

        /// <summary>Set from the setting when the settings load; the next world joined shows the message once.</summary>
        public static bool ShowWelcomeMessage = true;

        /// <summary>Once, when the game starts and the save path is known.</summary>
        public static void Start()
        {
            ClientSettings.Load();
            ChatCommands.EnsureRegistered();
            Feedback.FeedbackReports.Initialize();
            SongMiniPlayer.Ensure();
            Terraria.GameInput.PlayerInput.KnownTriggers.AddRange(MusicPlayerWindow.HotkeyTriggers);
            Main.instance.Exiting += (_, _) => { MusicPlayer.Shutdown(); GNS_API.Shutdown(); };
        }

        /// <summary>The content the client serves beside the game folder's own: its FNA shaders, and stand-ins for what an older game folder lacks.</summary>
        public static IContentSource[] ContentSources(string contentDirectory) =>
            new IContentSource[] { new FnaShaders(), new GameFolderContent(contentDirectory) };

        /// <summary>Every update, after the game has read input and chat.</summary>
        public static void Update()
        {
            // The updater's modal takes the menu's clicks before anything else reads them.
            if (Main.gameMenu) Updater.BeginMenuFrame();
            if (Main.gameMenu) Feedback.Polls.BeginMenuFrame();
            ClientSettings.AutoSaveSettings();
            Performance.MeasureUpdateInterval();
            Performance.LowFpsMeasures();
            if (Engine.IsFna) FnaBridge.EveryFrame();
            if (Engine.IsXna) FileDrop.EnsureDropTarget();
            WindowMaximize.Update();
            // Crossplay's connections: their events and received bytes, pumped on the game's thread.
            Terraria.Net.Sockets.GNS_Socket.Update();
            global::IxbeLia.Net.Pipe.PipeNet.Update();
            PacketPacing.Update();
            ServerDetection.Update();
            PeekJoin.Update();
            PeekMap.Update();
            WorldTools.MapTools.UpdateWorldDownload();
            SscSync.Update();
            MultiClient.MultiClientManager.Update();
            MultiClient.Possession.UpdateMainThread();
            BotsMenu.Update();
            ProxyMenu.Update();
            MusicPlayerWindow.Update();
            PluginHost.AfterInput();
            if (Main.drawingPlayerChat && ChatBox.Enabled) ChatBox.Update(); else ChatBox.OnClosed();
            ChatAttachments.BeforeChatBar();
            ChatAttachments.Update();
            GifPicker.Update();
            IncomingTranslation.Update();
            MusicPlayer.Update();
            MediaFocus.Update();
            TitleMusic.Update();
            SongPlayer.Update();
            SongStudio.Update();
            SongVisuals.Update();
            Video.VideoPlayer.Update();
            Games.GameLobby.Update();
            Hub.ClientHub.Update();
            Building.Selection.Update();
            Building.BrushOperations.Update();
            Sharing.ShareChat.Update();
            Items.ItemShare.Update();
            Items.CreatorNames.Update();
            Items.ItemKeeper.Update();
            CheatPanel.UpdateTerminal();
            Gameplay.PlayerCheats.Update();
            Gameplay.Combat.Update();
            Gameplay.BuffTools.Update();
            Gameplay.NpcControl.PossessNPC(true);
            Gameplay.NpcControl.PossessNPC(false);
            Gameplay.RainbowText.UpdateRainbow();
            Gameplay.CharacterPresets.Update();
            Movement.PixieMode.Update();
            Movement.NpcBrain.Update();
            Movement.Noclip.Update();
            Movement.FreeCamera.Update();
            Spectate.UpdateSpectate();
            Rendering.Cosmetics.Update();
            Rendering.Thor.Update();
            Rendering.LucyChorus.Update();
            Rendering.AntiLag.Update();
            Rendering.WorldView.Update();
            if (InputState.TildeTerminal && !Hub.ClientHub.TakesPanel) MenuState.CustomUI2.Update(Main.gameTimeCache);
            PlayerFileDropDialog.BeforeInterface();
            MusicPlayerWindow.BeforeInterface();
        }

        /// <summary>Every draw on the menu, over the game's menu; the updater's modal comes last, on top.</summary>
        public static void DrawMenu()
        {
            SpriteBatch sb = Main.spriteBatch;
            Point mouse = new Point(Main.mouseX, Main.mouseY);
            if (Main.menuMode == 0)
            {
                HudButtons.DrawMusicNoteInMenu(sb, new Vector2(Main.screenWidth - 40, 40));
                HudButtons.DrawMenuButtons(sb, new Vector2(Main.screenWidth - 40, 40));
                CreditsScreen.DrawThanks(sb, new Vector2(Main.screenWidth - 110, Main.screenHeight - 40), mouse);
                CreditsScreen.DrawOriginCredits(sb, new Vector2(Main.screenWidth - 75, Main.screenHeight - 40), mouse);
                CreditsScreen.DrawTerraAngelCredits(sb, new Vector2(Main.screenWidth - 40, Main.screenHeight - 40), mouse);
                MainMenuEntries.Draw(sb);
            }
            PlatformPicker.Draw(sb, mouse);
            ProxyMenu.Draw(sb);
            BotsMenu.Draw(sb);
            MusicPlayerWindow.Draw(sb);
            PlayerFileDropDialog.Draw(sb);
            Feedback.Polls.Draw(sb);
            Updater.Draw(sb);
        }

        /// <summary>Every draw in a world, after the game's interface.</summary>
        public static void DrawInGame()
        {
            SpriteBatch sb = Main.spriteBatch;
            Rendering.Hitboxes.DrawHitboxes(sb);
            PlayerListPanel.DrawPlayerVitals();
            PlayerListPanel.DrawPlayerList(sb);
            Building.Selection.Draw(sb);
            SongVisuals.DrawWorld(sb);
            Games.PingPong.DrawWorld(sb);
            Games.BreakoutArt.DrawWorld(sb);
            MusicPlayerWindow.DrawBehindPanel(sb);
            if (InputState.TildeTerminal && Hub.ClientHub.TakesPanel) Hub.ClientHub.Draw(sb);
            else if (InputState.TildeTerminal) MenuState.CustomUI2.Draw(sb, Main.gameTimeCache);
            HudButtons.DrawInGame(sb);
            NetDebug.DrawNetplayText(sb);
            MultiClient.Possession.Draw(sb);
            if (Main.drawingPlayerChat && ChatBox.Enabled) ChatBox.Draw(sb);
            ChatAttachments.Draw(sb);
            GifPicker.Draw(sb);
            MusicPlayerWindow.Draw(sb);
            PlayerFileDropDialog.Draw(sb);
            Sharing.ShareChat.EndFrame(sb);
        }

        /// <summary>
        /// A chat line the player submitted; true when the client took it, so the game sends nothing.
        /// Client commands come first; then, for plain chat: nothing leaves while peeking, pictures go
        /// with the line that carries them, secret chat goes out encoded, and the rest goes out
        /// translated and in the player's color when those are on. The Plugin Maker's chat mode takes
        /// the line before all of them; typed lines are kept for the history and the autocomplete.
        /// </summary>
        public static bool SubmitChat(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;
            try
            {
                TypedHistory.Add(text);
                CommandAutocomplete.Learn(text);
                return PluginAgent.TryChatMode(text, true)
                    || ChatCommands.TryRunCommand(text)
                    || PeekJoin.BlockChat(text)
                    || ChatAttachments.TrySend(Sharing.ShareChat.TakeShared(text))
                    || SecretChat.TrySendTyped(text)
                    || ChatTranslate.TrySendTyped(text);
            }
            catch (Exception e)
            {
                // A command that throws is reported and logged; its line still counts as taken.
                ClientLog.LogException(e);
                ClientChat.Error(L10n.F("That failed: {0}", e.Message));
                return true;
            }
        }

        /// <summary>The player has entered a world.</summary>
        public static void EnterWorld()
        {
            PeekJoin.OnEnterWorld();
            PluginHost.OnEnterWorld();
            if (!ShowWelcomeMessage)
                return;
            ShowWelcomeMessage = false;
            ClientChat.Info(L10n.F("Welcome to {0}! Type {1}help to see the commands.", ClientInfo.DisplayName, ChatCommands.CommandSpecifier));
        }

        /// <summary>The player is leaving the world for the menu (the settings are saved by the next update, <see cref="ClientSettings.AutoSaveSettings"/>).</summary>
        public static void LeaveWorld()
        {
            SongPerformer.OnLeaveWorld();
            MultiClient.Possession.OnGameDisconnected();
        }
    }
}
