using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxbeLia.Building;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Gba;
using IxbeLia.Psp;
using IxbeLia.Songs;
using Terraria;
using Terraria.ID;
using Terraria.Audio;

namespace IxbeLia.Menu;

/// <summary>
/// Drag & drop into the client.
/// - Character/world files (.plr/.wld) pop up the player/world file dialog.
/// - Schematics (.TEditSch) go straight into the schematic tools.
/// - Songs are handed to the song player.
/// - Handheld games open in their emulator windows, images in the pixel art tools.
/// </summary>
public static class FileDrop
{
    private static readonly string[] _imageExtensions = PhotoImport.Extensions;
    private static bool _dropTargetRegistered;

    internal static void EnsureDropTarget()
    {
        // Returns without setting the flag while the game instance is missing, so a later call can
        // still register.
        if (_dropTargetRegistered || Main.instance == null)
            return;
        // The flag is set before the engine check, so non-XNA builds and failed attempts are never
        // retried.
        _dropTargetRegistered = true;

        if (Engine.IsXna)
            XnaDropTarget();
    }

    // XNA's window has no Drop event, but on Windows the native window handle
    // still talks to .NET WinForms, so we can attach a handler to it.
    private static void XnaDropTarget()
    {
        try
        {
            Control control = Control.FromHandle(Main.instance.Window.Handle);
            // FromHandle gives no Form when the handle isn't a WinForms window; then no drop
            // target exists.
            if (control is not System.Windows.Forms.Form form)
                return;

            form.AllowDrop = true;
            form.DragEnter += (_, e) =>
            {
                // Only file lists get a Copy cursor; any other dragged data is refused.
                e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop)
                    ? System.Windows.Forms.DragDropEffects.Copy
                    : System.Windows.Forms.DragDropEffects.None;
            };
            form.DragDrop += (_, e) =>
            {
                // Empty or missing lists are skipped because Open reads files[0].
                if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0)
                    Dropped(files);
            };
        }
        catch (Exception e)
        {
            ClientLog.LogException(e);
        }
    }

    /// <summary>Opens a whole batch of dropped files at once, on the game thread.</summary>
    public static void Dropped(string[] files)
        => Main.QueueMainThreadAction(() => Open(files));

    private static void Open(string[] files)
    {
        string path = files[0];

        // Games dropped together are opened together: every handheld
        // game in the batch is handed to the same window.
        string[] pspGames = files.Where(IsPspFile).ToArray();
        // A .zip holding a PSP game counts only as PSP, so it never opens in both windows.
        string[] gbaGames = files.Where(f => IsGbaFile(f) && !pspGames.Contains(f)).ToArray();

        if (pspGames.Length > 0)
        {
            PspWindow.AddDroppedGames(pspGames);
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        // Single-file handlers run only when the batch has no games, and only for the first file;
        // the rest are ignored.
        if (gbaGames.Length > 0)
            OnGamesDropped(gbaGames);
        else if (pspGames.Length == 0)
            OnFileDropped(path);
    }

    private static bool IsPspFile(string path)
    {
        // A folder counts as a PSP game only when it contains EBOOT.PBP.
        if (Directory.Exists(path))
            return File.Exists(Path.Combine(path, "EBOOT.PBP"));

        string extension = Path.GetExtension(path).ToLowerInvariant();
        return PspLibrary.Accepts(path) || (extension == ".zip" && PspLibrary.ZipHasGame(path));
    }

    private static bool IsGbaFile(string path)
    {
        string extension = Path.GetExtension(path).ToLowerInvariant();
        // Any .zip counts here; AddDroppedGames decides whether it really holds a game.
        return extension is ".gba" or ".nds" or ".zip";
    }

    /// <summary>Handles game files (.gba, .nds, .zip) -
    /// every one of them in the batch opens up in the same window.</summary>
    private static void OnGamesDropped(string[] files)
    {
        if (PokemonWindow.AddDroppedGames(files))
            SoundEngine.PlaySound(SoundID.MenuOpen);
        else if (!Main.gameMenu)
            ClientChat.Error(PokemonGame.Problem ?? "That isn't a Game Boy Advance or DS game.");
    }

    private static void OnFileDropped(string path)
    {
        string extension = Path.GetExtension(path).ToLowerInvariant();

        if (extension == ".plr")
        {
            PlayerFileDropDialog.Open(path);
            return;
        }

        if (extension == ".wld")
        {
            PlayerFileDropDialog.OpenWorld(path);
            return;
        }

        // On the menu a .tilemap falls through to the unsupported-file branch, which stays silent
        // there.
        if (extension == ".tilemap" && !Main.gameMenu)
        {
            TileMapFiles.Open(path);
            return;
        }

        if (SongFiles.Accepts(path))
        {
            SongFiles.Open(path);
            return;
        }

        // The extension is lowercased, so ".TEditSch" matches.
        bool isSchematic = extension == ".teditsch";
        // Matches only if the extension list holds lowercase, dotted entries.
        bool isImage = _imageExtensions.Contains(extension);

        if (!isSchematic && !isImage)
        {
            if (!Main.gameMenu)
                ClientChat.Error("Drop a .plr character, a .wld world, a .TEditSch schematic, a song (.isasong, MIDI or audio), a .gba / .nds / PSP game or an image (png, jpg, webp, bmp, gif...).");
            return;
        }

        // Schematics and images load only in a world; on the menu they just tick.
        if (Main.gameMenu)
        {
            SoundEngine.PlaySound(SoundID.MenuTick);
            return;
        }

        SoundEngine.PlaySound(SoundID.MenuOpen);
        ClientChat.Info("Loaded " + Path.GetFileName(path) + " from drag & drop.");

        if (isSchematic)
        {
            SchematicFiles.ForcedDialogPath = path;
            SchematicFiles.Load();
            return;
        }

        Building.PixelArt.DrawPhotoMode = false;
        SchematicFiles.ForcedDialogPath = path;
        Building.PixelArt.LoadPhotosFromFile();
    }
}
