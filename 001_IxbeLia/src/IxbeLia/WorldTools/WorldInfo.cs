/*
 * Turns the global game state in Main, WorldGen and NPC into display strings and runs world debug
 * actions: spawning bosses, starting invasions, smashing orbs, setting difficulty and teleporting
 * to the dungeon. Panel text is looked up by name: PanelValue answers this mod's own settings and
 * passes every other name to WorldInfoValue, which returns null for names it does not know.
 * Actions check Main.netMode first. When it is 1, the case the code labels "Unknown (server)",
 * they send NetMessage.SendData requests. Otherwise they change the world directly. The class
 * keeps no state of its own; everything it reads or writes is shared static game state.
 */
using System;
using System.Runtime.InteropServices;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Movement;
using IxbeLia.Music;
using IxbeLia.Rendering;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.Audio;
using Terraria.Enums;
using Terraria.GameContent;
using Terraria.GameContent.Drawing;
using Terraria.GameContent.Events;
using Terraria.ID;
using Terraria.Localization;
using Terraria.WorldBuilding;
using static System.Net.Mime.MediaTypeNames;

namespace IxbeLia.WorldTools
{
    public static class WorldInfo
    {
        /// <summary>
        /// True whenever netMode is not 1; in netMode 1 it is true only while the sundial cooldown
        /// has reached zero.
        /// </summary>
        public static bool SunDialEnabled
        {
            get
            {
                return Main.netMode != 1 || Main.sundialCooldown == 0;
            }
        }

        /// <summary>
        /// Same rule as SunDialEnabled, applied to the moondial cooldown.
        /// </summary>
        public static bool MoonDialEnabled
        {
            get
            {
                return Main.netMode != 1 || Main.moondialCooldown == 0;
            }
        }
        /// <summary>
        /// A dungeon coordinate of zero or below counts as unknown, so both must be positive.
        /// Dungeon Position and DungeonCommand read this check.
        /// </summary>
        public static bool DoWeHaveDungeonPosition => Main.dungeonX > 0 && Main.dungeonY > 0;

        /// <summary>
        /// Outside netMode 1 this is always true. In netMode 1 it scans tiles near the player for a
        /// matching tile, and SpawnAllBosses uses the result to decide whether to spawn type 245.
        /// </summary>
        public static bool GolemSpawnEnabled
        {
            get
            {
                if (Main.netMode != 1)
                    return true;
                
                // The square covers X-20 through X+19 and Y-20 through Y+19, 40 by 40 tiles. For
                // example, a player at tile (100, 50) scans x 80..119 and y 30..69.
                Point playerTileCoords = Main.LocalPlayer.Center.ToTileCoordinates();
                for (int i = playerTileCoords.X - 20; i < playerTileCoords.X + 20; i++)
                {
                    for (int j = playerTileCoords.Y - 20; j < playerTileCoords.Y + 20; j++)
                    {
                        // InWorld and the null check come first so the array reads at map edges
                        // never go out of bounds. A tile matches only when it is active, of type
                        // 237 and has frame (18, 0).
                        if (WorldGen.InWorld(i, j, 0) && Main.tile[i, j] != null && Main.tile[i, j].active() && Main.tile[i, j].type == 237 && Main.tile[i, j].frameX == 18 && Main.tile[i, j].frameY == 0)
                            return true;
                    }
                }

                return false;
            }
        }

        public static bool MechdusaEnabled
        {
            get
            {
                // Outside netMode 1 this is always true; in netMode 1 it needs both getGoodWorld
                // and remixWorld to be set.
                return Main.netMode != 1 || (Main.getGoodWorld && Main.remixWorld);
            }
        }

        /// <summary>
        /// Returns null on the main menu or with no active world, so callers must handle null. Keys
        /// must match these case-sensitive strings exactly, and an unmatched key also falls through
        /// to null.
        /// </summary>
        public static string WorldInfoValue(string name)
        {
            if (Main.gameMenu || Main.ActiveWorldFileData == null)
                return null;

            switch (name)
            {
                case "World Name":
                    return Main.worldName;
                case "World GUID":
                    return Main.ActiveWorldFileData.UniqueId.ToString();
                case "World ID":
                    return Main.worldID.ToString();
                case "World Generator Version":
                    return Main.ActiveWorldFileData.WorldGeneratorVersion.ToString();
                case "World Evil":
                    return WorldGen.crimson ? "Crimson" : "Corruption";
                case "World Size":
                    return WorldSizeName();
                case "World Difficulty":
                    return WorldDifficultyName();
                case "World Infection":
                    return WorldPurityStatus();
                case "Seed":
                    // An empty seed text drops to the fallback below, whose wording depends on
                    // netMode.
                    string seedText = Main.ActiveWorldFileData.GetFullSeedText(forDisplay: false);
                    if (!string.IsNullOrEmpty(seedText))
                        return seedText;

                    return Main.netMode == 1 ? "Unknown (server)" : "No Seed (World too old?)";
                case "Moon Type":
                    return Main.moonType.ToString();
                case "Moon Phase":
                    return MoonPhaseName();
                case "Spawn Position":
                    return $"X: {Main.spawnTileX} Y: {Main.spawnTileY}";
                case "Dungeon Position":
                    return DoWeHaveDungeonPosition ? $"X: {Main.dungeonX} Y: {Main.dungeonY}" : "Unknown";
                case "Jungle Background Style":
                    return Main.jungleBackStyle.ToString();
                case "Ice Background Style":
                    return Main.iceBackStyle.ToString();
                case "Hell Background Style":
                    return Main.hellBackStyle.ToString();
                case "World Surface":
                    // worldSurface and rockLayer are doubles, and the int cast drops the fraction,
                    // so 301.7 prints as "Y: 301".
                    return $"Y: {(int)Main.worldSurface}";
                case "Rock Layer":
                    return $"Y: {(int)Main.rockLayer}";
                case "Smashed Orb Count":
                    // In netMode 1 the orb count is not shown; "Unknown (server)" is returned
                    // instead.
                    return Main.netMode == 1 ? "Unknown (server)" : WorldGen.shadowOrbCount.ToString();
                case "Copper Ore":
                    // Each ore row passes the saved tier and the two tile IDs with their names,
                    // and OreName picks which label fits.
                    return OreName(WorldGen.SavedOreTiers.Copper, 7, "Copper", 166, "Tin");
                case "Iron Ore":
                    return OreName(WorldGen.SavedOreTiers.Iron, 6, "Iron", 167, "Lead");
                case "Silver Ore":
                    return OreName(WorldGen.SavedOreTiers.Silver, 9, "Silver", 168, "Tungsten");
                case "Gold Ore":
                    return OreName(WorldGen.SavedOreTiers.Gold, 8, "Gold", 169, "Platinum");
                case "Cobalt Ore":
                    return OreName(WorldGen.SavedOreTiers.Cobalt, 107, "Cobalt", 221, "Palladium");
                case "Mythril Ore":
                    return OreName(WorldGen.SavedOreTiers.Mythril, 108, "Mythril", 222, "Orichalcum");
                case "Adamantite Ore":
                    return OreName(WorldGen.SavedOreTiers.Adamantite, 111, "Adamantite", 223, "Titanium");
                case "Invasion Type":
                    return InvasionName(Main.invasionType);
                case "Sandstorm Severity":
                    // The "0.000" format always gives three decimals, so 0.5 prints as "0.500".
                    return Sandstorm.IntendedSeverity.ToString("0.000");
                case "Max Raining":
                    return Main.maxRaining.ToString("0.000");
                case "Enchanted Sundial Cooldown":
                    return $"{Main.sundialCooldown} day(s)";
                case "Enchanted Moondial Cooldown":
                    return $"{Main.moondialCooldown} day(s)";
                case "Smashed Altar Count":
                    return Main.netMode == 1 ? "Unknown (server)" : WorldGen.altarCount.ToString();
                case "Generating Hardmode":
                    return WorldGen.TransformingWorld ? "True" : "False";
            }

            return null;
        }

        /// <summary>
        /// Checks go in order: first ID, second ID, then -1, which means "Not decided yet". Any
        /// other value is shown raw. For example, tier 166 against (7, 166) gives "Tin", and tier
        /// 42 gives "Unknown (42)".
        /// </summary>
        private static string OreName(int tier, int first, string firstName, int second, string secondName)
        {
            if (tier == first)
                return firstName;
            if (tier == second)
                return secondName;
            if (tier == -1)
                return "Not decided yet";

            return "Unknown (" + tier + ")";
        }

        public static string WorldSizeName()
        {
            string text;
            // Only exact widths are named, and heights are ignored. Width 6400 gives the localized
            // medium label, while a 4000x1200 world gives "Custom: 4000x1200".
            switch (Main.maxTilesX)
            {
                case 4200:
                    text = Language.GetTextValue("Terraria.UI.WorldSizeSmall");
                    break;
                case 6400:
                    text = Language.GetTextValue("Terraria.UI.WorldSizeMedium");
                    break;
                case 8400:
                    text = Language.GetTextValue("Terraria.UI.WorldSizeLarge");
                    break;
                case 5000:
                    text = "Pre-Alpha";
                    break;
                case 1750:
                    text = "Legacy Tiny";
                    break;
                default:
                    text = $"Custom: {Main.maxTilesX}x{Main.maxTilesY}";
                    break;
            }
            return text;
        }

        public static string WorldDifficultyName()
        {
            // GameMode 3 returns the creative label straight away, so getGoodWorld never adds to
            // it.
            if (Main.GameMode == 3)
            {
                return Language.GetTextValue("Terraria.UI.Creative");
            }

            // Maps GameMode to a rank: 1 becomes 2, 2 becomes 3, and anything else, 0 included,
            // becomes 1.
            int rank = Main.GameMode switch
            {
                1 => 2,
                2 => 3,
                _ => 1,
            };
            // getGoodWorld moves the rank up one step. GameMode 2 then reaches rank 4, Legendary,
            // and GameMode 0 reaches rank 2, Expert.
            if (Main.getGoodWorld)
            {
                rank++;
            }

            // Rank 1 and any rank not listed fall to the Normal label.
            return rank switch
            {
                2 => Language.GetTextValue("Terraria.UI.Expert"),
                3 => Language.GetTextValue("Terraria.UI.Master"),
                4 => Language.GetTextValue("Terraria.UI.Legendary"),
                _ => Language.GetTextValue("Terraria.UI.Normal"),
            };
        }

        public static string WorldPurityStatus()
        {
            int tEvil = WorldGen.tEvil;
            int tBlood = WorldGen.tBlood;
            int tGood = WorldGen.tGood;
            // The world reads as pure only when all three values are zero or below.
            if (tEvil <= 0 && tBlood <= 0 && tGood <= 0)
            {
                return "100% Pure";
            }

            // Each positive value is appended, with " & " before every part after the first. For
            // example, tEvil 5 and tGood 12 give "5% Corrupted & 12% Hallowed". Negative values
            // are skipped.
            string text = "";
            if (tEvil > 0)
            {
                text = tEvil + "% Corrupted";
            }

            if (tBlood > 0)
            {
                text = text + ((text.Length > 0) ? " & " : "") + tBlood + "% Crimson";
            }

            if (tGood > 0)
            {
                text = text + ((text.Length > 0) ? " & " : "") + tGood + "% Hallowed";
            }

            return text;
        }

        public static string MoonPhaseName()
        {
            // Phases 0 through 7 get localized names, and any other value prints as its raw
            // number.
            string textValue = Main.moonPhase switch
            {
                0 => Language.GetTextValue("GameUI.FullMoon"),
                1 => Language.GetTextValue("GameUI.WaningGibbous"),
                2 => Language.GetTextValue("GameUI.ThirdQuarter"),
                3 => Language.GetTextValue("GameUI.WaningCrescent"),
                4 => Language.GetTextValue("GameUI.NewMoon"),
                5 => Language.GetTextValue("GameUI.WaxingCrescent"),
                6 => Language.GetTextValue("GameUI.FirstQuarter"),
                7 => Language.GetTextValue("GameUI.WaxingGibbous"),
                _ => Main.moonPhase.ToString(),
            };
            return textValue;
        }

        private static string InvasionName(int type)
        {
            string text;
            // Types 0 through 4 are named here; any other type prints as its number.
            switch (type)
            {
                case 0:
                    text = "None";
                    break;
                case 1:
                    text = "Goblin Army";
                    break;
                case 2:
                    text = "Frost Legion";
                    break;
                case 3:
                    text = "Pirates";
                    break;
                case 4:
                    text = "Martian Madness";
                    break;
                default:
                    text = type.ToString();
                    break;
            }
            return text;
        }
        
        /// <summary>
        /// Places a point 300 pixels to the side of the screen center that the player faces and 100
        /// pixels above center. For example, screenPosition (1000, 500) on a 1920x1080 screen
        /// facing right gives (2260, 940). The width and height halves use integer division.
        /// </summary>
        private static Vector2 BossSpawnPoint()
        {
            Player player = Main.LocalPlayer;
            float x = Main.screenPosition.X + Main.screenWidth / 2 + ((player.direction == 1) ? 300 : (-300));
            float y = Main.screenPosition.Y + Main.screenHeight / 2 - 100f;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Sound 11 always plays, and sound 15 plays for every type except the listed ones. Outside
        /// netMode 1 the boss spawns locally. In netMode 1 the code sends message 61 with the
        /// player index and a type value, and some types map to special values.
        /// </summary>
        public static void SpawnBoss(int type)
        {
            SoundEngine.PlaySound(11);
            Player localPlayer = Main.LocalPlayer;
            switch (type)
            {
                case 113:
                case 222:
                case 262:
                case 370:
                case 398:
                case 439:
                case 636:
                    break;
                default:
                    SoundEngine.PlaySound(15, (int)localPlayer.position.X, (int)localPlayer.position.Y, 0);
                    break;
            }
            if (type == 222)
            {
                SoundEngine.PlaySound(Terraria.ID.SoundID.Item173, (int)localPlayer.position.X, (int)localPlayer.position.Y, 0f, 1f);
            }
            // The spawn point is worked out before the netMode branch even though only types 370,
            // 439 and 636 use it.
            Vector2 spawnPoint = BossSpawnPoint();
            if (Main.netMode != 1)
            {
                int spawned;
                switch (type)
                {
                    case -2:
                        // mechQueen is set to -2 before the spawn and then replaced with the index
                        // FindFirstNPC returns. The extra spawns below run only if that lookup
                        // found an NPC of type 127.
                        NPC.mechQueen = -2;
                        NPC.SpawnOnPlayer(Main.myPlayer, 127);
                        NPC.mechQueen = NPC.FindFirstNPC(127);
                        if (NPC.mechQueen >= 0)
                        {
                            Vector2 center = Main.npc[NPC.mechQueen].Center;
                            NPC.NewNPC(NPC.GetBossSpawnSource(Main.myPlayer), (int)center.X, (int)center.Y, 125, 1);
                            NPC.NewNPC(NPC.GetBossSpawnSource(Main.myPlayer), (int)center.X, (int)center.Y, 126, 1);
                            // The index returned for type 134 is kept and passed to both type 139
                            // spawns as an ai value, together with -1 or 1 to set them apart.
                            int destroyer = NPC.NewNPC(NPC.GetBossSpawnSource(Main.myPlayer), (int)center.X, (int)center.Y, 134, 1);
                            NPC.NewNPC(NPC.GetBossSpawnSource(Main.myPlayer), (int)center.X, (int)center.Y, 139, 1, 0f, 0f, destroyer, -1f);
                            NPC.NewNPC(NPC.GetBossSpawnSource(Main.myPlayer), (int)center.X, (int)center.Y, 139, 1, 0f, 0f, destroyer, 1f);
                        }

                        break;
                    case 113:
                        // This type is spawned at the player's position, not at the screen-based
                        // spawn point.
                        NPC.SpawnWOF(localPlayer.position);
                        break;
                    case 125:
                        NPC.SpawnOnPlayer(Main.myPlayer, 125);
                        NPC.SpawnOnPlayer(Main.myPlayer, 126);
                        break;
                    case 370:
                        // The +100 cancels the -100 in BossSpawnPoint, so this NPC appears at
                        // screen-center height. The announcement uses the spawned NPC's TypeName.
                        spawned = NPC.NewNPC(NPC.GetBossSpawnSource(Main.myPlayer), (int)spawnPoint.X, (int)spawnPoint.Y + 100, 370);
                        Main.NewText(L10n.T(Language.GetTextValue("Announcement.HasAwoken", Main.npc[spawned].TypeName)), 175, 75);
                        break;
                    case 439:
                        spawned = NPC.NewNPC(NPC.GetBossSpawnSource(Main.myPlayer), (int)spawnPoint.X, (int)spawnPoint.Y, 439);
                        // The NPC is placed on the side the player faces and turned the other way,
                        // back toward the player. Player direction 1 gives it -1, and direction 0
                        // or below gives it 1.
                        Main.npc[spawned].direction = Main.npc[spawned].spriteDirection = ((localPlayer.direction <= 0) ? 1 : (-1));
                        Main.NewText(L10n.T(Language.GetTextValue("Announcement.HasAwoken", Main.npc[spawned].TypeName)), 175, 75);
                        break;
                    case 636:
                        // Spawned through NPC.SpawnBoss at the screen-based point, not through
                        // SpawnOnPlayer.
                        NPC.SpawnBoss((int)spawnPoint.X, (int)spawnPoint.Y, type, Main.myPlayer);
                        break;
                    default:
                        NPC.SpawnOnPlayer(Main.myPlayer, type);
                        break;
                }
            }
            else if (type == -2)
            {
                // In netMode 1 the combined case -2 is requested with the value -16, not with its
                // own type.
                NetMessage.SendData(61, -1, -1, null, Main.myPlayer, -16f);
            }
            else if (type == 125)
            {
                // Type 125 sends two requests, one for 125 and one for 126, matching the two
                // SpawnOnPlayer calls on the local path.
                NetMessage.SendData(61, -1, -1, null, Main.myPlayer, 125f);
                NetMessage.SendData(61, -1, -1, null, Main.myPlayer, 126f);
            }
            else if (type == 398)
            {
                NetMessage.SendData(61, -1, -1, null, Main.myPlayer, -8f);
            }
            else
            {
                // Type 35 sends message 51 with 1 after the spawn request and returns early so the
                // general send below is not repeated.
                if (type == 35)
                {
                    NetMessage.SendData(61, -1, -1, null, Main.myPlayer, type);
                    NetMessage.SendData(51, -1, -1, null, Main.myPlayer, 1f);
                    return;
                }

                NetMessage.SendData(61, -1, -1, null, Main.myPlayer, type);
            }
        }

        /// <summary>
        /// Calls SpawnBoss in a fixed order, so each call plays its own sounds. Type 113 and the
        /// three hardmode types 262, 636 and 439 are skipped in netMode 1, since SpawnBoss has no
        /// request path of its own for them.
        /// </summary>
        public static void SpawnAllBosses(bool hardmode)
        {
            if (!hardmode)
            {
                SpawnBoss(50);
                SpawnBoss(4);
                SpawnBoss(13);
                SpawnBoss(266);
                SpawnBoss(35);
                SpawnBoss(222);
                SpawnBoss(668);
                if (Main.netMode != 1)
                    SpawnBoss(113);
            }
            else
            {
                SpawnBoss(657);
                // In a world with both remixWorld and getGoodWorld, the combined case -2 takes the
                // place of separate spawns of 134, 125 and 127.
                if (Main.remixWorld && Main.getGoodWorld)
                {
                    SpawnBoss(-2);
                }
                else
                {
                    SpawnBoss(134);
                    SpawnBoss(125);
                    SpawnBoss(127);
                }
                if (Main.netMode != 1)
                {
                    SpawnBoss(262);
                    SpawnBoss(636);
                    SpawnBoss(439);
                }
                // In netMode 1, 245 is requested only when a matching tile is near the player, as
                // GolemSpawnEnabled checks.
                if (GolemSpawnEnabled)
                    SpawnBoss(245);
                SpawnBoss(370);
                SpawnBoss(398);
            }
        }

        /// <summary>
        /// Takes negative event codes. In netMode 1, -98 sends message 113 with the player's tile
        /// coordinates. Codes of -10 and above send message 61, and lower codes such as -97 send
        /// nothing.
        /// </summary>
        public static void SpawnInvasion(int type)
        {
            SoundEngine.PlaySound(11);
            if (type != -98)
                SoundEngine.PlaySound(15, (int)Main.LocalPlayer.position.X, (int)Main.LocalPlayer.position.Y, 0);
            if (Main.netMode == 1)
            {
                if (type == -98)
                {
                    NetMessage.SendData(113, -1, -1, null, (int)Main.LocalPlayer.Center.X / 16, (int)Main.LocalPlayer.Center.Y / 16);
                    return;
                }

                if (type >= -10)
                    NetMessage.SendData(61, -1, -1, null, Main.myPlayer, type);
                return;
            }
            switch (type)
            {
                case -98:
                    // The crystal goes two tiles left of the tile under the player's top-center
                    // point.
                    DD2Event.SummonCrystalDirect((int)Main.LocalPlayer.Top.X / 16 - 2, (int)Main.LocalPlayer.Top.Y / 16, Main.myPlayer);
                    break;
                case -7:
                case -3:
                case -2:
                case -1:
                    // The current invasion, its size and its delay are cleared before starting a
                    // new one. Code -7 starts 4, -3 starts 3, -2 starts 2 and -1 starts 1.
                    Main.invasionType = 0;
                    Main.invasionSize = (Main.invasionDelay = 0);
                    Main.StartInvasion((type == -7) ? 4 : ((type == -3) ? 3 : ((type != -2) ? 1 : 2)));
                    // For every code but -7, invasionX is set one tile left of the spawn tile and
                    // invasionWarn is set to 2.
                    if (type != -7)
                    {
                        Main.invasionX = Main.spawnTileX - 1;
                        Main.invasionWarn = 2;
                    }
                    break;
                case -97:
                    WorldGen.TriggerLunarApocalypse();
                    break;
                case -4:
                    Main.NewText(L10n.T(Terraria.Lang.misc[31].Value), 50, 255, 130);
                    Main.startPumpkinMoon();
                    break;
                case -5:
                    Main.NewText(L10n.T(Terraria.Lang.misc[34].Value), 50, 255, 130);
                    Main.startSnowMoon();
                    break;
                case -6:
                    Main.eclipse = true;
                    Main.NewText(L10n.T(Main.remixWorld ? Terraria.Lang.misc[106].Value : Terraria.Lang.misc[20].Value), 50, 255, 130);
                    break;
                case -10:
                    Main.bloodMoon = true;
                    // If the moon phase reads as Empty, it is changed to phase 5 when the blood
                    // moon is set.
                    if (Main.GetMoonPhase() == MoonPhase.Empty)
                        Main.moonPhase = 5;
                    Main.NewText(L10n.T(Terraria.Lang.misc[8].Value), 50, 255, 130);
                    break;
            }
        }

        /// <summary>
        /// Counts each smash. On the third, the matching boss spawns and the count resets; earlier
        /// smashes only show a message. For example, count 0 becomes 1 and shows misc[10], 1
        /// becomes 2 and shows misc[11], and 2 becomes 3 and spawns.
        /// </summary>
        public static void SmashOrb(bool crimson)
        {
            SoundEngine.PlaySound(11);
            WorldGen.shadowOrbSmashed = true;
            WorldGen.shadowOrbCount++;
            if (WorldGen.shadowOrbCount >= 3)
            {
                // If the matching boss is already present, the method returns before resetting, so
                // the count stays at 3 or more and the next smash tries the spawn again.
                if (crimson && NPC.AnyNPCs(266) || !crimson && NPC.AnyNPCs(13))
                    return;

                WorldGen.shadowOrbCount = 0;
                // crimson picks type 266 and otherwise 13. The check above uses the same pair.
                NPC.SpawnOnPlayer(Main.myPlayer, crimson ? 266 : 13);
            }
            else
            {
                Main.NewText(L10n.T((WorldGen.shadowOrbCount == 2 ? Terraria.Lang.misc[11] : Terraria.Lang.misc[10]).Value), 50, 255, 130);
            }
        }
        
        /// <summary>
        /// Treats parts[1] as the argument. With no argument, or only whitespace, it prints the
        /// current mode and its ID, and "Unknown" when GameMode is outside 0..3.
        /// </summary>
        internal static void WorldDifficultyCommand(CommandContext command)
        {
            var parts = command.Parts;
            string[] difficulties = { "Classic", "Expert", "Master", "Journey" };

            if (parts.Length <= 1 || string.IsNullOrWhiteSpace(parts[1]))
            {
                ClientChat.Info($"Current world difficulty: {(Main.GameMode >= 0 && Main.GameMode < difficulties.Length ? difficulties[Main.GameMode] : "Unknown")} (ID: {Main.GameMode})");
                return;
            }

            // Lowercasing makes the aliases case-insensitive, so "EXPERT" and "E" both map to 1.
            string difficulty = parts[1].ToLowerInvariant();
            int newDifficulty;
            switch (difficulty)
            {
                case "classic":
                case "normal":
                case "c":
                case "0":
                    newDifficulty = 0;
                    break;
                case "expert":
                case "e":
                case "1":
                    newDifficulty = 1;
                    break;
                // "legend" and "legendary" choose mode 2 here. WorldDifficultyName shows Legendary
                // only for mode 2 with getGoodWorld set.
                case "master":
                case "legend":
                case "legendary":
                case "m":
                case "2":
                    newDifficulty = 2;
                    break;
                case "journey":
                case "creative":
                case "cr":
                case "j":
                case "3":
                    newDifficulty = 3;
                    break;
                default:
                    ClientChat.Error("Invalid world difficulty.");
                    return;
            }

            // GameMode is written directly, and no network message is sent from here.
            Main.GameMode = newDifficulty;
            ClientChat.Info($"World difficulty changed to: {difficulties[newDifficulty]} (ID: {newDifficulty})");
        }

        /// <summary>
        /// Turns this mod's own integer setting modes into labels. Every other name falls through
        /// to WorldInfoValue, so a single lookup serves the whole panel and unknown names end up as
        /// null.
        /// </summary>
        public static string PanelValue(string name)
        {
            switch (name)
            {
                case "Surface Friction":
                    switch (Travel.SurfaceFrictionMode)
                    {
                        case 1:
                            return "None";
                        case 2:
                            return "Icy";
                        case 3:
                            return "No Friction";
                        default:
                            return "Normal";
                    }
                case "Conveyer Belt Handling":
                    switch (Travel.ConveyerBeltMode)
                    {
                        case 1:
                            return "Ignored";
                        case 2:
                            return "Force Clockwise";
                        case 3:
                            return "Force Counter-Clockwise";
                        default:
                            return "Normal";
                    }
                case "Hitbox Style":
                    switch (Hitboxes.HitBoxesTexture)
                    {
                        case 1:
                            return "Border w/ Overlay";
                        case 2:
                            return "Flat Overlay";
                        default:
                            return "Border";
                    }
                case "Walking Particles":
                    switch (Cosmetics.WalkParticleType)
                    {
                        case 1:
                            return "Aetherium Block";
                        case 2:
                            return "Flames";
                        case 3:
                            return "Flames (Dyed)";
                        default:
                            return "None";
                    }
                case "Death Particle":
                    // The stored cosmetic ID is cast to ParticleOrchestraType before its name is
                    // looked up.
                    return Cosmetics.ParticleName((ParticleOrchestraType)Cosmetics.DeathParticleCosmeticId);
                case "Death Effect":
                    return Cosmetics.DeathEffectName(Cosmetics.DeathGoreCosmeticId);
                case "Death Sound":
                    return Cosmetics.ParticleName((ParticleOrchestraType)Cosmetics.DeathSoundCosmeticId);
                case "Lucy Messages":
                    switch (Cosmetics.LucyMessagesMode)
                    {
                        case 1:
                            return "Forced Off";
                        case 2:
                            return "Forced On";
                        case 3:
                            return "Forced On (Everyone)";
                        default:
                            return "No Override";
                    }
                case "Lucy Message on Death":
                    switch (Cosmetics.LucyDeathMessageMode)
                    {
                        case 1:
                            return "Self";
                        case 2:
                            return "Others";
                        case 3:
                            return "Everyone";
                        default:
                            return "Disabled";
                    }
                case "Force Soundtrack":
                    switch (AudioTweaks.ForceSoundtrackId)
                    {
                        case 1:
                            return "Terraria";
                        case 2:
                            return "Terraria: Otherworld";
                        default:
                            return "No Override";
                    }
                default:
                    return WorldInfoValue(name);
            }
        }
        
        /// <summary>
        /// Outside netMode 1 it teleports even when the stored coordinates are not positive. In
        /// netMode 1 it needs DoWeHaveDungeonPosition and reports an error otherwise.
        /// </summary>
        internal static void DungeonCommand(CommandContext command)
        {
            if (Main.netMode != 1 || DoWeHaveDungeonPosition)
            {
                TeleportTools.TeleportToTile(Main.dungeonX, Main.dungeonY);
                ClientChat.Info("Teleported to the dungeon.");
            }
            else ClientChat.Error("The dungeon position is unavailable.");
        }
    }
}
