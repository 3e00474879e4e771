/*
 * Exports the current world's map as a PNG and drives a world download while peeking at a server.
 * SaveMapImage renders every tile on a background task into an RGBA buffer and writes it under the
 * save folder, with the SavingMapImage flag keeping a second export from starting. A download
 * starts with WorldDownloadCommand, which sets WorldDownload and asks PeekMap for the whole map.
 * UpdateWorldDownload runs each update, shows progress and, once PeekMap stops asking, sets
 * DownloadingWorld and saves the world on a background task. The flags are cleared by
 * StopWorldDownload or by the save's finally block.
 */
using IxbeLia.Core;
using IxbeLia.Networking;
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Terraria;
using Terraria.IO;
using Terraria.Map;

namespace IxbeLia.WorldTools
{
    public static class MapTools
    {
        public static bool LoadingChunks;
        public static bool LoadingMap;
        public static int QueuedMapRefreshTime;
        public static bool RevealMapCooldown;
        public static bool DownloadingWorld;
        public static bool SavingMapImage;

        /// <summary>
        /// True from the download command until it is stopped or the save finishes;
        /// UpdateWorldDownload does nothing while it is false.
        /// </summary>
        public static bool WorldDownload;
        public static bool StopMapReveal;

        public static void SaveMapImage()
        {
            if (string.IsNullOrEmpty(Main.worldName) || Main.ActiveWorldFileData == null)
            {
                ClientChat.Error("There is no world data available, or the world name is blank.");
                return;
            }

            if (MapHelper.colorLookup == null)
            {
                MapHelper.Initialize();
            }

            // The color table is set up before this busy check, so a call rejected here still
            // leaves it initialized.
            if (SavingMapImage)
            {
                ClientChat.Error("Already saving the map.");
                return;
            }

            // Set on the calling thread before the task starts, so a call made while the export is
            // running is rejected above; the finally block clears it even when saving throws.
            SavingMapImage = true;
            ClientChat.Info("Saving image of the world...");
            Task.Run(delegate
            {
                try
                {
                    int mapWidth = Main.maxTilesX;
                    int mapHeight = Main.maxTilesY;
                    // Four bytes per tile in row-major order: R, G, B and a fixed alpha of 255.
                    byte[] mapPixels = new byte[mapWidth * mapHeight * 4];
                    // Netmode 1 is a multiplayer client: there only tiles the player has lit
                    // (Light above zero) are colored and the rest are black; otherwise each tile
                    // is built from the world at full light.
                    bool runningLocalWorld = Main.netMode == 1;

                    for (int scanY = 0; scanY < mapHeight; scanY++)
                    {
                        int rowOffset = scanY * mapWidth * 4;
                        for (int scanX = 0; scanX < mapWidth; scanX++)
                        {
                            Color pixelColor;
                            if (runningLocalWorld)
                            {
                                MapTile tile = Main.Map[scanX, scanY];
                                pixelColor = tile.Light > 0 ? MapHelper.GetMapTileXnaColor(tile, scanX, scanY) : Color.Black;
                            }
                            else
                            {
                                pixelColor = MapHelper.GetMapTileXnaColor(MapHelper.CreateMapTile(scanX, scanY, 255, 0), scanX, scanY);
                            }

                            // For example, with a width of 10, the tile at x 3, y 2 starts at
                            // 2*10*4 + 3*4 = 92.
                            int offset = rowOffset + scanX * 4;
                            mapPixels[offset] = pixelColor.R;
                            mapPixels[offset + 1] = pixelColor.G;
                            mapPixels[offset + 2] = pixelColor.B;
                            mapPixels[offset + 3] = 255;
                        }
                    }

                    string directory = System.IO.Path.Combine(Main.SavePath, "Exported Maps");
                    System.IO.Directory.CreateDirectory(directory);

                    char[] invalid = System.IO.Path.GetInvalidFileNameChars();
                    // Invalid file-name characters, spaces, dots and asterisks become hyphens, so
                    // "My World.v2" gives "My-World-v2"; the world's unique id is then appended so
                    // two worlds with one name don't collide.
                    string saveName = new string(Main.worldName.Select(c => invalid.Contains(c) || c == ' ' || c == '.' || c == '*' ? '-' : c).ToArray());
                    string imageName = $"{saveName}-{Main.ActiveWorldFileData.UniqueId}.png";
                    new Pixels(mapWidth, mapHeight, mapPixels).SavePng(System.IO.Path.Combine(directory, imageName));
                    ClientChat.Info($"Image of the world saved as {imageName} in Terraria/Exported Maps.");
                }
                catch (Exception ex)
                {
                    ClientLog.LogException(ex);
                    ClientChat.Error($"Map saving failed: {ex.Message}");
                }
                finally
                {
                    SavingMapImage = false;
                }
            });
        }

        /// <summary>
        /// Counts the sections of the full section grid not yet loaded; zero means every section is
        /// present.
        /// </summary>
        public static int DetermineUnloadedSections
        {
            get
            {
                int unloadedSections = 0;
                for (int sectionX = 0; sectionX < Main.maxSectionsX; sectionX++)
                {
                    for (int sectionY = 0; sectionY < Main.maxSectionsY; sectionY++)
                    {
                        if (!Main.sectionManager.SectionLoaded(sectionX, sectionY))
                        {
                            unloadedSections++;
                        }
                    }
                }
                return unloadedSections;
            }
        }

        internal static void ExportMapCommand(CommandContext command)
        {
            SaveMapImage();
        }

        /// <summary>.peekwlddown: while peeking, asks for the whole map (as .peekmap all), then saves the world held here into your worlds; again, or leaving, stops it.</summary>
        internal static void WorldDownloadCommand(CommandContext command)
        {
            // The command toggles: a second use while a download is on stops it instead of
            // starting another.
            if (WorldDownload)
            {
                StopWorldDownload();
                ClientChat.Info("World download stopped.");
                return;
            }
            if (!PeekJoin.Active)
            {
                ClientChat.Error(PeekJoin.OnlyWhilePeeking);
                return;
            }
            WorldDownload = true;
            PeekMap.Command(new CommandContext(".peekmap all"));
        }

        /// <summary>Every update: the download's status, and the save once no more of the map is coming.</summary>
        public static void UpdateWorldDownload()
        {
            // DownloadingWorld is true while the save task runs, so later updates neither restart
            // it nor overwrite its status text.
            if (!WorldDownload || DownloadingWorld)
                return;
            // Leaving the peek mid-download cancels it rather than saving a partial world.
            if (!PeekJoin.Active)
            {
                StopWorldDownload();
                return;
            }
            Main.statusText = $"Downloading the world: {PeekMap.LoadedSections} of {PeekMap.TotalSections} sections";
            // Waits until PeekMap is no longer asking for sections before saving.
            if (PeekMap.Asking)
                return;
            // Set before the task starts so the next update returns early instead of launching a
            // second save.
            DownloadingWorld = true;
            Main.statusText = "Saving the world...";
            Task.Run(SaveDownloadedWorld);
        }

        private static void StopWorldDownload()
        {
            // The stop request is sent only while still peeking; either way the flag and status
            // text are cleared.
            if (PeekJoin.Active)
                PeekMap.Command(new CommandContext(".peekmap stop"));
            WorldDownload = false;
            Main.statusText = "";
        }

        /// <summary>Into the worlds folder under the world's name, beside (never over) a world of the same name.</summary>
        private static void SaveDownloadedWorld()
        {
            try
            {
                string name = Main.worldName;
                // Tries the plain name first, then "Name 2", "Name 3" and so on, taking the first
                // one with no file.
                for (int i = 2; File.Exists(Main.GetWorldPathFromName(name, false)); i++)
                    name = Main.worldName + " " + i;
                // The world is made active under the new path and the current map size, so
                // SaveWorld writes the tiles held in memory to that file.
                new WorldFileData(Main.GetWorldPathFromName(name, false), false) { Name = name, WorldSizeX = Main.maxTilesX, WorldSizeY = Main.maxTilesY }.SetAsActive();
                WorldFile.SaveWorld();
                ClientChat.Info($"World saved as {Path.GetFileName(Main.ActiveWorldFileData.Path)} in your worlds.");
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
                ClientChat.Error($"World download failed: {ex.Message}");
            }
            finally
            {
                // Both flags are cleared on success or failure, letting a new download start.
                WorldDownload = DownloadingWorld = false;
                Main.statusText = "";
            }
        }
    }
}
