/*
 * Loads .tilemap files and hands their cells to the selection as a paste. Command turns a chat
 * argument into a path. Open reads the file on a background task and then queues the switch into
 * paste mode on the main thread. Read parses the binary layout: a marker byte, width and height,
 * all tile IDs, all wall IDs, then one paint byte per cell.
 */
using IxbeLia.Core;
using System;
using System.Collections.Generic;
using System.IO;
using Terraria;
using Terraria.ID;
using Terraria.Utilities.FileBrowser;

namespace IxbeLia.Building;

/// <summary>
///     Reads .tilemap: a grid of tile, wall and paint ids.
/// </summary>
internal static class TileMapFiles
{
    public const string Extension = ".tilemap";

    /// <summary>
    /// Marks a cell that has no block or no wall.
    /// </summary>
    private const ushort None = 0xFFFF;

    /// <summary>Terraria/TerraAngel/Imagenes</summary>
    public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Games", "Terraria", "TerraAngel", "Imagenes");

    /// <summary>
    /// With no argument after the command word, the file picker opens instead.
    /// </summary>
    public static void Command(CommandContext command)
    {
        string[] parts = command.Parts;
        if (parts.Length < 2)
        {
            Open(null);
            return;
        }

        // Everything after the command word is rejoined, so names with spaces work. For example,
        // [cmd, my, house] gives "my house", which becomes "my house.tilemap" in Folder unless "my
        // house" is itself an existing file.
        string name = string.Join(" ", parts, 1, parts.Length - 1).Trim('"');

        string path = File.Exists(name) ? name : Path.Combine(Folder, name.EndsWith(Extension, StringComparison.OrdinalIgnoreCase) ? name : name + Extension);
        if (!File.Exists(path))
        {
            ClientChat.Error($"No tilemap called {name} in {Folder}");
            return;
        }

        Open(path);
    }

    /// <summary>Reads the file and makes it the current selection.</summary>
    public static void Open(string path)
    {
        // Open checks this flag but does not set it itself.
        if (Selection.OpeningTEDITSchematic)
        {
            ClientChat.Error("Already loading a schematic, please wait for the operation to finish.");
            return;
        }

        // File picking and reading happen off the main thread, and every change to game state is
        // deferred through QueueMainThreadAction.
        System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                int width;
                int height;
                if (path == null)
                {
                    path = FileBrowser.OpenFilePanel("Select a TileMap", new ExtensionFilter("TileMap Files", "tilemap"));
                }

                // A cancelled picker leaves path empty, and the load ends without a message.
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                List<TileCopy> tiles = Read(path, out width, out height);

                PhotoImport.Cancel();
                Main.QueueMainThreadAction(delegate
                {
                    BrushState.DisableBrushes();
                    Selection.SelectionMode = false;
                    Selection.CopyMode = false;
                    PixelArt.DrawPhotoMode = false;

                    // The list is handed over as is, so cells that share a TileCopy in it stay
                    // shared in the selection.
                    Selection.CopiedTiles = tiles;
                    Selection.SchematicSizeX = width;
                    Selection.SchematicSizeY = height;
                    Selection.PasteMode = true;
                    Selection.PasteDelayCounter = Selection.PasteDelay;

                    ClientChat.Info($"Selected: {path}  |  Size: [X: {width}, Y: {height}]");
                });
            }
            catch (Exception ex)
            {
                // Catches both the format errors thrown by Read and I/O failures; path here is the
                // picked file if the picker was used.
                ClientChat.Error($"Could not load {Path.GetFileName(path)}: {ex.Message}");
                ClientLog.LogException(ex);
            }
        });
    }

    public static List<TileCopy> Read(string path, out int width, out int height)
    {
        using BinaryReader reader = new BinaryReader(File.OpenRead(path));

        if (reader.ReadByte() != 100)
        {
            throw new InvalidDataException("not a .tilemap file");
        }

        width = reader.ReadInt32();
        height = reader.ReadInt32();
        // The product is computed as a long so large sizes cannot overflow int; the cap is
        // 16,777,216 cells, for example 4096 by 4096.
        if (width <= 0 || height <= 0 || (long)width * height > 16777216L)
        {
            throw new InvalidDataException($"bad size {width}x{height}");
        }

        int count = width * height;
        ushort[] tiles = new ushort[count];
        ushort[] walls = new ushort[count];
        // Data is planar: all tile IDs come first, then all wall IDs, each a little-endian ushort,
        // so the body takes 5 bytes per cell.
        for (int i = 0; i < count; i++)
        {
            tiles[i] = reader.ReadUInt16();
        }

        for (int i = 0; i < count; i++)
        {
            walls[i] = reader.ReadUInt16();
        }

        // ReadBytes returns fewer bytes at end of stream instead of throwing, which is why the
        // length is checked; a file cut short earlier fails inside ReadUInt16.
        byte[] paint = reader.ReadBytes(count);
        if (paint.Length != count)
        {
            throw new InvalidDataException("the file is cut short");
        }

        Dictionary<long, TileCopy> built = new Dictionary<long, TileCopy>();
        List<TileCopy> map = new List<TileCopy>(count);
        for (int i = 0; i < count; i++)
        {
            // The tile sits from bit 24 up, the wall in bits 8 to 23 and the paint in bits 0 to 7,
            // so no fields overlap: tile 1, wall 4, paint 2 gives 16,778,242. Cells with equal
            // keys reuse one TileCopy, so changing one entry of the returned list changes every
            // cell that shares it.
            long key = ((long)tiles[i] << 24) | ((long)walls[i] << 8) | paint[i];
            if (!built.TryGetValue(key, out TileCopy copy))
            {
                copy = new TileCopy();
                // A tile ID that is None or out of range leaves the cell without a block. Every
                // placed block gets frame (18, 18), whatever its neighbours are.
                if (tiles[i] != None && tiles[i] < TileID.Count)
                {
                    copy.active(true);
                    copy.type = tiles[i];
                    copy.color(paint[i]);
                    copy.frameX = 18;
                    copy.frameY = 18;
                }

                // Wall 0 is skipped just like None, and the same paint byte colours both the block
                // and the wall.
                if (walls[i] != None && walls[i] > 0 && walls[i] < WallID.Count)
                {
                    copy.wall = walls[i];
                    copy.wallColor(paint[i]);
                }

                built[key] = copy;
            }

            map.Add(copy);
        }

        return map;
    }
}
