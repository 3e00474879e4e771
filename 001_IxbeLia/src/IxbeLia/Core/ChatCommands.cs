using System;
using System.Collections.Generic;
using System.Text;
using IxbeLia.Assistant;
using IxbeLia.Assistant.PluginMaker;
using IxbeLia.Building;
using IxbeLia.ChatImages;
using IxbeLia.Community;
using IxbeLia.Feedback;
using IxbeLia.Gameplay;
using IxbeLia.Games;
using IxbeLia.Hub;
using IxbeLia.Identity;
using IxbeLia.Items;
using IxbeLia.Languages;
using IxbeLia.Menu;
using IxbeLia.Movement;
using IxbeLia.Music;
using IxbeLia.Networking;
using IxbeLia.Plugins;
using IxbeLia.Rendering;
using IxbeLia.Songs;
using IxbeLia.Video;
using IxbeLia.WorldTools;
using Microsoft.Xna.Framework;

namespace IxbeLia.Core
{
    /// <summary>
    /// The client's chat commands: a typed line that starts with the command prefix goes through the
    /// player's abbreviations and then the command table; <see cref="EnsureRegistered"/> fills the
    /// table once with every command and its help.
    /// </summary>
    public static class ChatCommands
    {
        /// <summary>The symbol client commands start with.</summary>
        [Setting("CommandSpecifier")]
        public static char CommandSpecifier = '.';

        /// <summary>The player's own short names: the word after the prefix, and the command it stands for (with or without its prefix, arguments allowed).</summary>
        public static Dictionary<string, string> CommandAbbreviations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static bool _registered;

        /// <summary>
        /// A prefix is one punctuation mark or symbol. '/' stays the game's own commands and '[' starts
        /// the chat's tags, so neither can be it.
        /// </summary>
        public static bool IsValidSpecifier(char c) =>
            (char.IsPunctuation(c) || char.IsSymbol(c)) && c != '/' && c != '[';

        /// <summary>Whether a chat line is a client command: the prefix followed by a command name.</summary>
        public static bool IsCommand(string text) =>
            text != null && text.Length > 1 && text[0] == CommandSpecifier && char.IsLetterOrDigit(text[1]);

        /// <summary>
        /// The words of a command line. Double quotes keep spaces inside one word and are taken off:
        /// <c>i "Iron Pickaxe" 5</c> gives i, Iron Pickaxe and 5.
        /// </summary>
        public static List<string> SplitArguments(string text)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, started = false;
            foreach (char c in text ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    started = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (started) words.Add(word.ToString());
                    word.Clear();
                    started = false;
                }
                else
                {
                    word.Append(c);
                    started = true;
                }
            }
            if (started) words.Add(word.ToString());
            return words;
        }

        /// <summary>
        /// The line with an abbreviation in its first word replaced by what it stands for; the rest of
        /// the line follows it. Other lines come back as they are.
        /// </summary>
        public static string ExpandAbbreviation(string text)
        {
            int space = text.IndexOf(' ');
            string head = space < 0 ? text.Substring(1) : text.Substring(1, space - 1);
            if (!CommandAbbreviations.TryGetValue(head, out string meaning) || string.IsNullOrWhiteSpace(meaning))
                return text;
            return CommandSpecifier + meaning.Trim().TrimStart('.', CommandSpecifier) + (space < 0 ? "" : text.Substring(space));
        }

        /// <summary>
        /// Runs a client command; false when the line is not one. A command nobody knows is answered in
        /// the chat, so it is never sent to the server either.
        /// </summary>
        public static bool TryRunCommand(string text)
        {
            if (!IsCommand(text))
                return false;
            EnsureRegistered();
            var command = new CommandContext(ExpandAbbreviation(text));
            if (!CommandRegistry.TryExecute(command))
                ClientChat.Error(L10n.F("There is no command {0}. Type {1} to see them.", CommandSpecifier + command.Name, CommandSpecifier + "help"));
            return true;
        }

        /// <summary>Runs a line as a client command here (bots run theirs through it); the prefix may be left out.</summary>
        public static void RunLocalCommand(string line)
        {
            string text = (line ?? "").Trim();
            if (text.Length > 0 && text[0] != CommandSpecifier)
                text = CommandSpecifier + text.TrimStart('.');
            TryRunCommand(text);
        }

        // ---- General commands ----

        /// <summary>.menu opens or closes the panel; .menu new / .menu classic picks which panel.</summary>
        private static void MenuCommand(CommandContext command)
        {
            string mode = command.ArgumentCount > 0 ? command.Parts[1].ToLowerInvariant() : "";
            if (mode == "new" || mode == "classic" || mode == "old")
            {
                ClientHub.SetClassic(mode != "new");
                ClientChat.Info(mode == "new" ? "The new panel is back." : "The classic panel is back (.menu new for the new one).");
                return;
            }
            InputState.TildeTerminal = !InputState.TildeTerminal;
        }

        private static void PrefixCommand(CommandContext command)
        {
            string value = command.Rest.Trim();
            if (value.Length == 0)
            {
                ClientChat.Info(L10n.F("Commands start with {0} ({0}prefix <symbol> changes it).", CommandSpecifier));
                return;
            }
            if (value.Length != 1 || !IsValidSpecifier(value[0]))
            {
                ClientChat.Error("The prefix is one symbol, like . ! # or $ (not a letter, a digit, / or [).");
                return;
            }
            CommandSpecifier = value[0];
            ClientSettings.Save();
            ClientChat.Info(L10n.F("Commands now start with {0}: {0}help lists them.", CommandSpecifier));
        }

        private static void TextColorCommand(CommandContext command)
        {
            string value = command.Rest.Trim();
            string lower = value.ToLowerInvariant();
            if (lower.Length == 0)
            {
                ClientChat.Info("Client text color: " + ClientChat.Tint(NamedColors.NameOf(ClientChat.AccentColor) ?? NamedColors.Hex(ClientChat.AccentColor), ClientChat.AccentColor)
                    + ". Usage: .textcolor <name | RRGGBB | r g b | default>");
                return;
            }
            if (lower == "default" || lower == "reset")
                ClientChat.TextColor = "";
            else if (ClientChat.TryParseColor(value, out Color color))
                // The default color itself is kept as "", so it keeps following the default.
                ClientChat.TextColor = color == ClientChat.DefaultTextColor ? "" : color.R + "," + color.G + "," + color.B;
            else
            {
                ClientChat.Error("Unknown color '" + value + "'. Colors: " + NamedColors.ColoredList() + ", or RRGGBB, or r g b.");
                return;
            }
            ClientSettings.Save();
            ClientChat.Info("Client text color set.");
        }

        /// <summary>Writes every setting now, as the panel's Save Settings Now does.</summary>
        private static void ConfigCommand(CommandContext command)
        {
            ClientSettings.Save();
            HubPrefs.Save();
            ClientChat.Info("Settings saved.");
        }

        // ---- The table ----

        private static void Add(CommandHandler handler, CommandSection section, string usage, string summary, params string[] names) =>
            CommandRegistry.Register(handler, names).Help(section, usage, summary);

        /// <summary>Fills the command table, once.</summary>
        public static void EnsureRegistered()
        {
            if (_registered)
                return;
            _registered = true;

            CommandSection s = CommandSection.General;
            Add(CommandHelp.HelpCommand, s, "[number | section [page] | .command]", "Lists the command sections, the commands of one, or explains a command.", "help");
            Add(MenuCommand, s, "[new | classic]", "Opens or closes the IxbeLia panel; new or classic picks the new panel or the old one.", "menu");
            Add(PrefixCommand, s, "[symbol]", "Shows or changes the symbol client commands start with.", "prefix");
            Add(TextColorCommand, s, "[name | RRGGBB | r g b | default]", "The color of IxbeLia's messages in the chat.", "textcolor");
            Add(ConfigCommand, s, "", "Saves every setting now.", "config");
            Add(HudButtons.HudCommand, s, "<menu|character|note|all> [on|off] | reset", "Shows or hides the screen buttons next to your hearts, or puts them back in place.", "hud");
            Add(LanguageWindow.LanguageCommand, s, "[auto | <language> | export | import | folder]", "Opens the language window, or picks IxbeLia's language.", "language");
            Add(ClientIdentity.IdCommand, s, "[new]", "Shows your IxbeLia ID; new makes another one.", "isaid");
            Add(FeedbackCommands.ReportCommand, s, "[bug | idea | feedback <text> | list | crashes [on|off]]", "Opens the report panel, or sends a report to the developers.", "report");
            Add(FeedbackCommands.BugCommand, s, "[text]", "Reports a bug (without text the panel opens).", "bug");
            Add(FeedbackCommands.SuggestCommand, s, "[text]", "Suggests a feature (without text the panel opens).", "suggest");
            Add(GameCommands.TicTacToeCommand, s, "<player | all | bot | accept | decline | leave>", "Tic-tac-toe with a player or the computer.", "ttt");
            Add(GameCommands.ChessCommand, s, "<player | all | bot | accept | decline | leave>", "Chess with a player or the computer.", "chess");
            Add(GameCommands.PingPongCommand, s, "<player | all | bot | accept | decline | leave | again | clear>", "Ping Pong with a player or the computer.", "pingpong");
            Add(GameCommands.TetrisCommand, s, "", "Opens Tetris.", "tetris");
            Add(GameCommands.SnakeCommand, s, "", "Opens Snake.", "snake");
            Add(GameCommands.ScoresCommand, s, "", "The best Tetris scores.", "scores");
            Add(SnakeArt.Command, s, "[stop | clear]", "Snake made of real blocks at the mouse.", "snakeart");
            Add(TetrisArt.Command, s, "[stop | clear | music on|off]", "Tetris made of real blocks at the mouse.", "tetrisart");
            Add(BreakoutArt.Command, s, "[stop | clear]", "Breakout made of real blocks at the mouse.", "breakout");

            s = CommandSection.Player;
            Add(ItemTools.HealCommand, s, "[player] [hearts]", "Heals you or another player.", "heal");
            Add(ItemTools.WearCommand, s, "<player name|index> [look|inv|gear|stats|all] | restore", "Wears another player's character; restore gives you yours back.", "wear");
            Add(PixieMode.Command, s, "[attack | npc | <player> | off]", "You fly as a pixie after the nearest player, enemy or the cursor.", "pixie");
            Add(AutoClicker.AutoClickerCommand, s, "[on|off] [hold|click|cycle] [cps] [left|right|both] [hold=seconds] [release=seconds] [min=minutes] [inv]", "Clicks for you.", "autoclick", "ac");
            Add(PlayerCheats.GodModeCommand, s, "", "God mode: your life stays full.", "godmode", "god");
            Add(PlayerCheats.InfiniteManaCommand, s, "", "Your mana stays full.", "infmana");
            Add(PlayerCheats.InfiniteAmmoCommand, s, "", "Your ammo is never used up.", "infammo");
            Add(PlayerCheats.DodgeCommand, s, "", "You dodge every hit.", "dodge");
            Add(PlayerTools.GhostCommand, s, "", "Ghost mode: fly through everything, unseen by monsters.", "ghost");

            s = CommandSection.Items;
            Add(ItemTools.BuffCommand, s, "<id or name> [seconds, -1 = permanent]", "Gives you a buff.", "buff");
            Add(ItemTools.ItemCommand, s, "\"name or id\" [stack] [prefix] [\"player\"] [-c count]", "Spawns items at the cursor or on a player.", "i");
            Add(ItemTools.FishItemCommand, s, "[item id]", "Every catch is this item; without an id it is off.", "fish");
            Add(ItemTools.ZenithItemCommand, s, "[item id | -1]", "The item the Zenith's projectiles show; -1 is off.", "zenithitem");
            Add(ItemTools.ReflectAllCommand, s, "", "Reflects all your projectiles.", "reflectall");
            Add(ItemTools.UnlimitedSnakeRopesCommand, s, "", "Unlimited Snake Ropes.", "snakeropes");
            Add(ItemTools.InFIceCommand, s, "", "Unlimited Magical Ice.", "infice");
            Add(ItemTools.SnakeHCommand, s, "<height>", "The height of Snake Ropes (0 is the normal one).", "snakeh");
            Add(ItemShare.ShareCommand, s, "", "Links the item you hold in the chat.", "share");

            s = CommandSection.Movement;
            Add(Zoom.ZoomCommand, s, "<10-200>", "Zooms the view, below 100% too.", "zoom");
            Add(Noclip.NoclipCommand, s, "[slow | default | fast]", "Fly through blocks with W, A, S and D.", "noclip");
            Add(FreeCamera.FreeCamCommand, s, "", "The camera leaves you and moves with W, A, S and D (Shift faster, Ctrl slower).", "freecam");
            Add(TeleportTools.TeleportCommand, s, "<player | x y | spawn | cursor>", "Teleports you to a player, a tile, the spawn point or the cursor.", "tp");
            Add(NpcBrain.NpcAiCommand, s, "[npc id or name | off]", "You move with an NPC's own AI.", "npcai");

            s = CommandSection.Combat;
            Add(NpcControl.ControlNpcCommand, s, "<npc id or name | 0>", "The NPCs of this type you spawn follow you (offline); 0 stops it.", "cnpc");
            Add(Hitboxes.ExtraProjectileHitboxesCommand, s, "", "Draws the extra hitboxes of projectiles.", "hitboxes");
            Add(WorldView.InvisibleEnemiesCommand, s, "", "Hides enemies (bosses and town NPCs stay).", "invisibleenemies");
            Add(Combat.KillAuraCommand, s, "[tiles]", "Hurts the enemies around you.", "killaura");
            Add(Combat.ButcherCommand, s, "", "Kills every enemy.", "butcher");
            Add(Combat.SpawnMobCommand, s, "<npc id or name> [count]", "Spawns NPCs at the cursor (offline).", "spawnmob");

            s = CommandSection.World;
            Add(WorldInfo.DungeonCommand, s, "", "Teleports you to the dungeon.", "dungeon");
            Add(WorldInfo.WorldDifficultyCommand, s, "[classic | expert | master | journey]", "Shows or changes the world's difficulty.", "difficulty");
            Add(MapTools.ExportMapCommand, s, "", "Saves the map as a picture.", "exportmap");
            Add(MapReveal.RevealMapCommand, s, "", "Asks the server for the whole map (again to stop).", "revmap");
            Add(MapTools.WorldDownloadCommand, s, "", "While peeking: loads the whole map, then saves the world into your worlds (again to stop).", "peekwlddown");
            Add(SscSync.KeepSscCommand, s, "[on | off | save | status | twoway]", "Keeps your server-side character in your own character.", "ssc");

            s = CommandSection.Building;
            Add(TileMapFiles.Command, s, "[file]", "Opens a .tilemap to paste.", "tilemap");
            Add(Placement.PlacementBypassCommand, s, "", "Places blocks anywhere.", "placeanywhere");
            Add(Placement.ForcePaintCommand, s, "<paint id>", "Paints what you place (0 is off).", "paint");
            Add(Placement.ForcePaintCoatCommand, s, "<coating id>", "Coats what you place (0 is off).", "paintcoat");
            Add(Placement.TileSyncTestCommand, s, "", "Tries another way of syncing placed tiles.", "tilesynctest");
            Add(Placement.PaintOnlyTileCommand, s, "[tile id | -1]", "The Super Paint Brush paints only this tile.", "paintonlytile");
            Add(Placement.PaintOnlyWallCommand, s, "[wall id | 0]", "The Super Paint Brush paints only this wall.", "paintonlywall");
            Add(PacketPacing.TilePacketLimitCommand, s, "<rate>", "The pace of tile and wall packets.", "tilerate");
            Add(PacketPacing.ErasePacketLimitCommand, s, "<rate>", "The pace of erase packets.", "eraserate");
            Add(PacketPacing.LiquidPacketLimitCommand, s, "<rate>", "The pace of liquid packets.", "liquidrate");
            Add(PacketPacing.PaintPacketLimitCommand, s, "<rate>", "The pace of paint packets.", "paintrate");
            Add(Selection.CopyCommand, s, "", "Click two corners, then .copy again: copies the area to paste (Ctrl+Z undoes a paste).", "copy");
            Add(Selection.SaveCommand, s, "[name]", "Saves the selected area, or what you copied, as a .TEditSch schematic.", "save");
            Add(BrushState.BrushCommand, s, "[tile | erase | wall | liquidanddry | tilepaint | tileexploit | off] [size]", "Holding the left button in the world brushes with the held block, wall, bucket or paint (shape and pattern: the settings BrushCircle, BrushPattern).", "brush");
            Add(PixelArt.PicScaleCommand, s, "[percent] | max <blocks>", "The scale pictures are shrunk to, or their biggest side in blocks.", "picscale");

            s = CommandSection.Render;
            Add(MuteAll.MuteCommand, s, "", "Turns all game sound off; again gives your volumes back.", "mute");
            Add(Thor.ThorCommand, s, "[per second | flash]", "Colored lightning everyone sees.", "thor");
            Add(LucyChorus.LucyCommand, s, "[say <text> | add <text> | lines | remove <n> | clear | stop | me | mouse | all | <player> [rate]]", "Lucy the Axe talks over you, the mouse or anyone.", "lucy");
            Add(RainbowText.RainbowCommand, s, "<text>", "Writes text over you in rainbow letters.", "rainbow", "rb");
            Add(FullbrightLighting.FullbrightCommand, s, "[0-100]", "Fullbright: light up the whole world, or set the least light.", "fb");
            Add(AntiLag.AntiLagCommand, s, "", "Turns every anti-lag measure on or off.", "antilag");
            Add(AntiLag.ParticleLimiterCommand, s, "[max]", "Limits how many dust particles there are at once.", "particlelimit");
            Add(AntiLag.DustCommand, s, "<0-100>", "How much dust the game makes.", "dust");
            Add(AntiLag.CleanGoresCommand, s, "", "Removes the gore lying around.", "cleangores");
            Add(WorldView.CrtShaderCommand, s, "", "An old-TV screen effect.", "crt");
            Add(WorldView.GameBoyCommand, s, "", "A green handheld look.", "gameboy");
            Add(WorldView.WireKitesCommand, s, "", "Shows the wire kites of other players.", "wirekites");
            Add(WorldView.SeeInvisibleTilesCommand, s, "", "Echo blocks are always visible.", "echotiles");
            Add(WorldView.MapOutsideLightCommand, s, "<0-255>", "Map light for tiles outside the world border.", "maplight");

            s = CommandSection.Info;
            Add(PlayerListPanel.PlayerListCommand, s, "", "Shows or hides the list of players.", "playerlist");
            Add(PlayerListPanel.ClientsCommand, s, "", "Which players use IxbeLia, zMod or TerraAngel.", "clients");
            Add(PlayerListPanel.InformOthersCommand, s, "", "Whether other IxbeLia users see you in their player list.", "shareinfo");
            Add(PlayerListPanel.PlayerVitalsCommand, s, "", "Health, mana and defense under every player.", "vitals");
            Add(PlayerListPanel.PlayerTrackerCommand, s, "", "Tracks other players.", "tracker");
            Add(InfoOverlays.ShowItemOwnerCommand, s, "", "Dropped items show who they are reserved for.", "itemowner");
            Add(InfoOverlays.ShowIdsCommand, s, "", "IDs in the names of items, NPCs and buffs.", "ids");
            Add(InfoOverlays.ExtraItemInfoCommand, s, "", "Extra lines in item tooltips.", "iteminfo");
            Add(InfoOverlays.SeeNpcDataCommand, s, "", "Extra data about the NPC under the mouse.", "npcdata");
            Add(InfoOverlays.SeeTileDataCommand, s, "", "The data of the block under the cursor.", "tiledata");
            Add(NetDebug.NetplayCommand, s, "", "Network details at the top of the screen.", "netplay");
            Add(PeekMap.Command, s, "[x y | all | stop]", "While peeking: asks for the map around a place, or all of it.", "peekmap");
            Add(PeekMap.FollowCommand, s, "", "While peeking: asks for the map under the camera as you move.", "peekfollow");
            Add(PeekTalk.Command, s, "[name]", "While peeking: a bot joins for real and your chat goes out as it.", "peektalk");
            Add(global::IxbeLia.Net.Pipe.PipeNet.PipeCommand, s, "[on | off]", "Turns the pipe between IxbeLia players (games, IxbeLia chat, sharing) on or off.", "pipe");

            s = CommandSection.Chat;
            Add(ChatColor.ChatColorCommand, s, "<name> | <RRGGBB> | <r> <g> <b> | on | off | reset | list", "Your messages go out in your color.", "chatcolor");
            Add(ChatTranslate.TranslateCommand, s, "[<from>] <to> | on | off | swap | list | test <text> | in <language>", "Translates what you write, or the chat you get.", "translate");
            Add(SecretChat.SecretCommand, s, "[text]", "Secret chat that only IxbeLia players can read.", "secret");
            Add(ChatTools.AntiChatSpamCommand, s, "", "Hides repeated spam messages.", "antichatspam");
            Add(ChatTools.KeepChatCommand, s, "[on | off]", "Keeps the chat when you leave a world.", "keepchat");
            Add(ChatTools.ClearChatCommand, s, "", "Empties the chat.", "clearchat");
            Add(ChatTools.ChatBoxCommand, s, "[on | off]", "The multi-line chat box with selection, copy and paste.", "chatbox");
            Add(ChatAttachments.SendPicCommand, s, "[file | paste | clear | folder]", "Sends pictures in the chat.", "sendpic");
            Add(GifPicker.GifCommand, s, "[words]", "Opens the GIF search (anime reactions too); a GIF you pick goes with your next message.", "gif");
            ChatActions.Register();

            s = CommandSection.Music;
            Add(VideoPlayer.VideoCommand, s, "[link, id or words | pause | resume | stop | seek 1:30 | volume <n> | mini | quality <n> | search <words> | download | folder]", "Watches a video in a window, a mini player or full screen.", "video");
            Add(SongCommands.SongCommand, s, "[name | list | stop | pause | next | perform | studio]", "Plays a song of your library with the game's instruments.", "song");
            Add(SongCommands.StudioCommand, s, "[song]", "Opens the Song Studio.", "studio");
            Add(SongCommands.SongsCommand, s, "", "Opens your songs.", "songs");

            s = CommandSection.Bots;
            Add(AskAssistant.AskCommand, s, "<question> | forget | sources", "Asks the AI; the answer is only for you.", "ask");
            Add(PluginAgent.Command, s, "[message]", "The Plugin Maker: tell it what plugin to make.", "pluginai", "pai");
            Add(Hub.HubBots.BotsCommand, s, "", "Opens your bots: the ones running, new ones, sets and options.", "bots");

            s = CommandSection.Menus;
            Add(PlayerCheats.PiggyBankCommand, s, "", "Opens your Piggy Bank.", "piggy", "bank");
            Add(PlayerCheats.SafeCommand, s, "", "Opens your Safe.", "safe");
            Add(PlayerCheats.ForgeCommand, s, "", "Opens your Defender's Forge.", "forge");
            Add(PlayerCheats.VoidVaultCommand, s, "", "Opens your Void Vault.", "void");
            Add(PlayerCheats.ReforgeCommand, s, "", "Opens the reforge menu.", "reforge");
            Add(PlayerCheats.JourneyCommand, s, "", "The Journey menu outside Journey mode.", "journey");
            
            s = CommandSection.Plugins;
            Add(PluginConsoleCommands.PluginsCommand, s, "[list | on <name> | off <name> | reload [name] | folder | forks | console | devtools | system on|off]", "Lists and manages plugins.", "plugins");
            Add(PluginConsoleCommands.TerraAngelCommand, s, "", "Shows or hides the TerraAngel overlay.", "terraangel", "ta");
            Add(PluginConsoleCommands.ConsoleCommand, s, "<command>", "Runs a command of the plugin console.", "pc");

            // The parsers take the commands whose names their own code knows.
            CommandRegistry.RegisterParser(c => MusicCommands.TryHandleTyped(c.Text));
            CommandRegistry.RegisterParser(c => AiAssistant.HandleCommand(c.Name, c.Text, c.Parts));
            CommandRegistry.RegisterParser(c => Proxy.HandleCommand(c.Name, c.Text, c.Parts));
            s = CommandSection.Music;
            CommandRegistry.Describe(s, "<song | link | file>", "Plays a song or adds it to the queue.", "play", "p");
            CommandRegistry.Describe(s, "<song>", "Plays it next.", "firstplay", "playfirst", "pf", "playnext");
            CommandRegistry.Describe(s, "<song>", "Plays it now.", "playnow");
            CommandRegistry.Describe(s, "[count]", "Skips to the next song.", "skip", "next");
            CommandRegistry.Describe(s, "", "Stops the music and empties the queue.", "stop");
            CommandRegistry.Describe(s, "", "Pauses the song.", "pause");
            CommandRegistry.Describe(s, "", "Goes on with the song.", "resume", "unpause");
            CommandRegistry.Describe(s, "", "Shows the queue.", "queue", "q");
            CommandRegistry.Describe(s, "", "The song playing now.", "np", "nowplaying");
            CommandRegistry.Describe(s, "[0-100]", "The music player's own volume.", "volume", "vol");
            CommandRegistry.Describe(s, "", "Keeps playing related songs when the queue ends.", "autoplay");
            CommandRegistry.Describe(s, "[song | queue | off]", "Repeats the song or the queue.", "loop");
            CommandRegistry.Describe(s, "", "Shuffles the queue.", "shuffle");
            CommandRegistry.Describe(s, "<n>", "Takes a song out of the queue.", "qremove");
            CommandRegistry.Describe(s, "", "Empties the queue.", "qclear");
            CommandRegistry.Describe(s, "<1:30>", "Jumps to a time in the song.", "seek");
            CommandRegistry.Describe(s, "", "The previous song.", "prev");
            CommandRegistry.Describe(s, "", "Adds the song to your favorites.", "fav");
            CommandRegistry.Describe(s, "", "Songs keep playing with the game in the background.", "background", "bgplay");
            CommandRegistry.Describe(s, "", "Opens the folder of downloaded songs.", "musicfolder");
            CommandRegistry.Describe(s, "", "Opens the music window.", "musicui", "player", "mplayer");
            CommandRegistry.Describe(s, "", "The small floating player.", "miniplayer", "mini");
            CommandRegistry.Describe(s, "[file | browser | off]", "Cookies for videos that need a login.", "loadcookies", "cookies");
            CommandRegistry.Describe(s, "[deno]", "Updates yt-dlp.", "ytdlp");
            CommandRegistry.Describe(s, "on | off | folder | mute | reload | chat", "The music player itself.", "music");
            CommandRegistry.Describe(CommandSection.Bots, "[--nick <names> | model <name> | test <message> | forget]", "The AI answers for you when someone mentions you.", "ai", "afk");
            CommandRegistry.Describe(CommandSection.Info, "[on | off | fastest | country <code or name> | add <ip:port> | refresh | direct]", "Connects to servers through a proxy.", "proxy", "vpn");
        }
    }
}
