/*
 * Builds and enters temporary instance worlds. CreateNewInstanceWorld picks a world name and
 * records where to return to. The Default and fallback branches make the new map current and queue
 * a thread-pool job. That job saves the player and the world, then queues a second job that
 * clears, generates, saves and starts the new world. The PlayerHouse branch instead copies a
 * stored world file into a per-session file and hands it to ALREDORPlayer.SaveAndTransfer. The
 * static worldType is written before any job is queued and read later on the pool thread.
 */
using Terraria.GameContent.Achievements;
using Terraria.GameContent.UI.States;
using Terraria.IO;
using Terraria.Net;
using Terraria.Social;
using Terraria.World.Generation;
using Terraria.ID;
using System;
using System.IO;
using System.Threading;
using Terraria.Localization;

namespace Terraria.ALREDOR.Map {
    public class InstanceWorld {
        /// <summary>
        /// Leading separator because this is appended directly to ALREDORWorldPath; the extension
        /// is added separately.
        /// </summary>
        private static string HouseFileName = "\\NorrofenPOW";
        /// <summary>
        /// Computed once at type initialisation, then recomputed by each PlayerHouse call from the
        /// base name it uses.
        /// </summary>
        private static string HouseFile = Main.ALREDORWorldPath + HouseFileName;
        private static string WorldExtension = ".wld";

        /// <summary>
        /// Static, so it is shared by every instance and by pool threads; the last
        /// CreateNewInstanceWorld call decides what worldGenCallBack generates.
        /// </summary>
        private static WorldType worldType;

        public ALREDORMap CreateNewInstanceWorld(WorldType type, string name = null) {
            InstanceWorld.worldType = type;
            string tempName = null;

            ALREDORMap map;

            // With no name given, the local time formatted to ten-thousandths of a second gives an
            // 18-digit name.
            string actualName = name == null ? DateTime.Now.ToString("yyyyMMddHHmmssffff") : name;

            // Only leaving a non-instance map updates the return point, so hopping between
            // instances still returns to the original map.
            if (!Main.currentMap.isInstance) {
                Main.previousMapId = Main.currentMap.MAP_ID;
            }

            // Default names get a separator but no extension, while the fallback branch below adds
            // ".wld".
            if (type == WorldType.Default) {
                Main.ActiveWorldFileData = WorldFile.CreateMetadata(actualName, false, false);
                // Names are appended straight to ALREDORWorldPath, so they need a leading
                // separator.
                actualName = actualName.Insert(0, "\\");

                map = new ALREDORMap(-1, actualName);
                tempName = actualName;

                Main.currentMap = map;

                SaveAndCreateInstanceWorld();
            } else if (type == WorldType.PlayerHouse) {
                string baseName = name == null ? InstanceWorld.HouseFileName : name;

                InstanceWorld.HouseFile = Main.ALREDORWorldPath + baseName;

                // The saved house is keyed by player name, while the live session copy is keyed by
                // Steam ID; with no name both start with "\NorrofenPOW ".
                string playerWorldFile = baseName + " " + Main.player[Main.myPlayer].name + InstanceWorld.WorldExtension;
                string sessionId = baseName + " " + Main.playerPatron.getSteamID() + InstanceWorld.WorldExtension;
                string sessionPath = Main.ALREDORWorldPath + sessionId;

                tempName = sessionId;

                try {
                    // A player's saved house is moved into the session file by copy then delete;
                    // otherwise the template house is copied.
                    if (File.Exists(Main.ALREDORWorldPath + playerWorldFile)) {
                        File.Copy(Main.ALREDORWorldPath + playerWorldFile, sessionPath);
                        File.Delete(Main.ALREDORWorldPath + playerWorldFile);
                    } else {
                        File.Copy(InstanceWorld.HouseFile + InstanceWorld.WorldExtension, sessionPath);
                    }                
                } catch (IOException) {
                    tempName = "woops";
                    if (!File.Exists(sessionPath)) {
                        throw;
                    }
                }

                map = new ALREDORMap(1, sessionId);

                // This branch does not touch currentMap or queue generation; the switch is left to
                // SaveAndTransfer.
                Main.transferWorld = map;

                ALREDORPlayer.SaveAndTransfer();
            } else {
                Main.ActiveWorldFileData = WorldFile.CreateMetadata(actualName, false, false);
                actualName = actualName.Insert(0, "\\");
                actualName = actualName + ".wld";

                map = new ALREDORMap(-1, actualName);
                tempName = actualName;

                Main.currentMap = map;
                // The fallback branch alone resets worldID before the save and generate jobs run.
                Main.worldID = -1;

                SaveAndCreateInstanceWorld();
            }

            return map;
        }

        public static WorldType getCurrentWorldType() {
            return InstanceWorld.worldType;
        }

        /// <summary>
        /// Runs on a pool thread. Sound failures are ignored so saving still happens. Single-player
        /// saves the world; multiplayer disconnects and drops to single-player without saving it.
        /// </summary>
        public static void SaveAndCreateInstanceWorldCallBack(object threadContext) {
            try {
                Main.PlaySound(34, -1, -1, 0);
                Main.PlaySound(35, -1, -1, 0);
            } catch { }

            if (Main.netMode == 0) {
                WorldFile.CacheSaveTime();
            }

            Main.invasionProgress = 0;
            Main.invasionProgressDisplayLeft = 0;
            Main.invasionProgressAlpha = 0f;
            Main.menuMode = 10;
            Main.gameMenu = true;
            
            Main.ActivePlayerFileData.StopPlayTimer();
            Player.SavePlayer(Main.ActivePlayerFileData, false);

            if (Main.netMode == 0) {
                WorldFile.saveWorld();
                Main.PlaySound(10, -1, -1, 1);
            } else {
                Netplay.disconnect = true;
                Main.netMode = 0;
            }

            Main.fastForwardTime = false;
            Main.UpdateSundial();

            // threadContext is the optional Action passed to SaveAndCreateInstanceWorld; it runs
            // after saving and before generation is queued.
            if (threadContext != null) {
                ((Action)threadContext)();
            }

            GenerationProgress genProg = new GenerationProgress();
            InstanceWorld.CreateNewWorld(genProg);
        }

        public static void SaveAndCreateInstanceWorld(Action callback = null) {
            Main.PlaySound(11, -1, -1, 1);
            ThreadPool.QueueUserWorkItem(new WaitCallback(SaveAndCreateInstanceWorldCallBack), callback);
        }

        /// <summary>
        /// Generation uses the static worldType, then saves to ActiveWorldFileData, which
        /// CreateNewInstanceWorld replaced with fresh metadata, before playWorld starts the result.
        /// </summary>
        public static void worldGenCallBack(object threadContext) {
            Main.PlaySound(10, -1, -1, 1);
            WorldGen.clearWorld();

            InstanceWorldGen.generateInstanceWorld(InstanceWorld.worldType, threadContext as GenerationProgress);

            WorldFile.saveWorld(Main.ActiveWorldFileData.IsCloudSave, true);

            WorldGen.playWorld();
            Main.menuMode = 10;

            Main.PlaySound(10, -1, -1, 1);
        }

        /// <summary>
        /// A null progress reaches the generator as null, because of the "as" cast in
        /// worldGenCallBack.
        /// </summary>
        public static void CreateNewWorld(GenerationProgress progress = null) {
            ThreadPool.QueueUserWorkItem(new WaitCallback(InstanceWorld.worldGenCallBack), progress);
        }

        /// <summary>
        /// worldName must carry its own leading separator, as the names built above do; any
        /// failure, including a missing file, is swallowed.
        /// </summary>
        public static void DestroyWorld(string worldName) {
            try {
                string statePath = Main.ALREDORWorldPath + worldName;
                File.Delete(statePath);
            } catch (Exception) { }
        }

        /// <summary>
        /// The map view is enabled exactly when the current map spawns normal mobs.
        /// </summary>
        public static void ApplyInstanceSettings() {
            if (!Main.currentMap.SpawnNormalMobs()) {
                Main.mapEnabled = false;
                return;
            } else {
                Main.mapEnabled = true;
            }
        }
    }
}
