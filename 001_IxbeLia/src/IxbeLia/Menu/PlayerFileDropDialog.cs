/*
 * Shows a modal window for a dropped file. Open loads a character through
 * CharacterPresets.LoadFile, and OpenWorld reads world metadata through WorldFile.GetAllMetadata;
 * each one clears what the other had set. IsOpen is also true while ShareDialog, FileShareDialog
 * or SongFileDialog is open, and Draw then darkens the screen and hands drawing to the first of
 * those that is open. BeforeInterface must run each frame before Terraria reads the mouse: it
 * hides the left-click state from the game and, in a world, sets Main.blockInput. Draw puts the
 * saved click state back so only this window's buttons see it.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.UI.States;
using Terraria.ID;
using Terraria.IO;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using IxbeLia.Sharing;
using IxbeLia.Songs;
using ReLogicKeys = Microsoft.Xna.Framework.Input.Keys;

namespace IxbeLia.Menu
{
    /// <summary>
    /// The dialog for whatever file is dropped on the game: a character (.plr) or a world
    /// (.wld). Escape or the Cancel button leaves the file where it was.
    /// </summary>
    public static class PlayerFileDropDialog
    {
        /// <summary>
        /// _player is what the buttons act on; _preview is a serialized clone of it, used only for
        /// the portrait.
        /// </summary>
        static Player _player;
        static Player _preview;
        static string _path;
        /// <summary>
        /// Records that this class set Main.blockInput, so Close and BeforeInterface clear only a
        /// block they made themselves.
        /// </summary>
        static bool _blockedInput;
        /// <summary>
        /// Set when BeforeInterface saved the click state into the two fields below during this
        /// frame; Draw restores them once and then clears it.
        /// </summary>
        static bool _stashed;
        static bool _mouseLeft;
        static bool _mouseLeftRelease;

        // World files ride the same window.
        static WorldFileData _world;
        /// <summary>
        /// Stays null until SaveWorld succeeds; once it is set, DrawWorld shows the confirmation
        /// view in place of the save choice.
        /// </summary>
        static string _worldPath;
        static string _worldSavedAs;

        /// <summary>
        /// Counts the other three dialogs too, so BeforeInterface hides clicks and Draw darkens the
        /// screen for them as well.
        /// </summary>
        public static bool IsOpen { get { return _player != null || _world != null || ShareDialog.IsOpen || FileShareDialog.IsOpen || SongFileDialog.IsOpen; } }

        public static void OpenWorld(string path)
        {
            WorldFileData world = null;
            // A read error is logged and then treated the same as an invalid file.
            try { world = WorldFile.GetAllMetadata(path, false); }
            catch (Exception error) { ClientLog.LogException(error); }
            if (world == null || !world.IsValid)
            {
                // The error goes to chat only in a world; on the menu, the close sound is the only
                // sign of failure.
                if (!Main.gameMenu) ClientChat.Error(Path.GetFileName(path) + " is not a Terraria world this version can read.");
                SoundEngine.PlaySound(SoundID.MenuClose);
                return;
            }
            // Close runs first, so any character still shown is dropped and any input block this
            // class set is lifted before the world fields are filled.
            Close();
            _world = world;
            _worldPath = path;
            _worldSavedAs = null;
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        public static void Open(string path)
        {
            // Draw gives the share dialogs priority and returns early for them, so they are closed
            // here or the character window would stay hidden behind them.
            ShareDialog.Close();
            FileShareDialog.Close();
            string problem;
            Player player = CharacterPresets.LoadFile(path, out problem);
            if (player == null)
            {
                if (!Main.gameMenu) ClientChat.Error(problem);
                SoundEngine.PlaySound(SoundID.MenuClose);
                return;
            }
            _world = null;
            _worldPath = null;
            _worldSavedAs = null;
            _path = path;
            _player = player;
            // The portrait is drawn from this clone, not from the player that the buttons act on.
            _preview = player.SafeSerializedClone();
            SoundEngine.PlaySound(SoundID.MenuOpen);
            CharacterWindow.AddDropped(path, player);
        }

        public static void Close()
        {
            _player = null;
            _preview = null;
            _path = null;
            _world = null;
            _worldPath = null;
            _worldSavedAs = null;
            // Only a block this class set is released; a block set elsewhere is left alone.
            if (_blockedInput)
            {
                Main.blockInput = false;
                _blockedInput = false;
            }
        }

        /// <summary>
        /// Called before Terraria reads its mouse interface: while the window is open the UI
        /// underneath must not see clicks, and in a world the keys go quiet too.
        /// </summary>
        public static void BeforeInterface()
        {
            // Reset every frame, so Draw never restores click state saved in an earlier frame.
            _stashed = false;
            if (!IsOpen)
            {
                // Lifts the input block once every dialog has closed, including one closed by its
                // own code.
                if (_blockedInput) { Main.blockInput = false; _blockedInput = false; }
                return;
            }
            _stashed = true;
            _mouseLeft = Main.mouseLeft;
            _mouseLeftRelease = Main.mouseLeftRelease;
            // Clearing both flags means the UI underneath sees no click this frame; Draw restores
            // them for this window's own buttons.
            Main.mouseLeft = false;
            Main.mouseLeftRelease = false;
            // The block is set only in a world, and only when input is not already blocked, so
            // ownership stays with whoever set it first.
            if (!Main.gameMenu && !Main.blockInput)
            {
                Main.blockInput = true;
                _blockedInput = true;
            }
        }

        public static void Draw(SpriteBatch sb)
        {
            if (!IsOpen) return;
            if (_stashed)
            {
                Main.mouseLeft = _mouseLeft;
                Main.mouseLeftRelease = _mouseLeftRelease;
                _stashed = false;
            }
            Main.LocalPlayer.mouseInterface = true;

            bool onGame = !Main.gameMenu;
            // Drawing works in UI-scaled units. The scale comes from the UI matrix, falling back
            // to Main.UIScale when the matrix scale is near zero. Dividing the larger of the
            // screen and back-buffer sizes by it gives the virtual size: 1920 pixels wide at scale
            // 1.5 gives 1280.
            float scale = Main.UIScaleMatrix.M11 > 0.01f ? Main.UIScaleMatrix.M11 : Main.UIScale;
            PresentationParameters pp = Main.instance.GraphicsDevice.PresentationParameters;
            int width = (int)Math.Ceiling(Math.Max(Main.screenWidth, pp.BackBufferWidth) / scale);
            int height = (int)Math.Ceiling(Math.Max(Main.screenHeight, pp.BackBufferHeight) / scale);
            // The shade rectangle reaches 4000 units past every edge, so it covers the whole
            // screen whatever the offset.
            sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(-4000, -4000, width + 8000, height + 8000), Color.Black * 0.55f);

            // Only one window is drawn per frame, in this order of priority: the share dialog, the
            // file share dialog, the song dialog, the world window, then the character window.
            if (ShareDialog.IsOpen) { ShareDialog.Draw(sb, width, height); return; }
            if (FileShareDialog.IsOpen) { FileShareDialog.Draw(sb, width, height); return; }
            if (SongFileDialog.IsOpen) { SongFileDialog.Draw(sb, width, height); return; }
            if (_world != null) { DrawWorld(sb, width, height); return; }
            int boxW = Math.Min(520, width - 32);
            // In a world the box is taller, to hold a second and third row of buttons and the
            // extra note.
            int boxH = onGame ? 376 : 250;
            Rectangle box = new Rectangle((width - boxW) / 2, (height - boxH) / 2, boxW, boxH);
            UiKit.Panel(sb, box, new Color(33, 43, 79) * 0.97f);

            Terraria.Utils.DrawBorderStringBig(sb, L10n.T("Character file"), new Vector2(box.Center.X, box.Y + 28), new Color(255, 231, 69), 0.5f, 0.5f, 0.5f);

            Rectangle viewer = new Rectangle(box.X + 24, box.Y + 56, 96, 110);
            UiKit.Portrait(sb, _preview, viewer, 1.4f, new Color(20, 26, 50) * 0.9f);
            // The text column starts 16 units right of the portrait and stops 20 units short of
            // the box's right edge.
            int textLeft = (int)(viewer.Right + 16);
            int textW = (int)(box.Right - 20 - textLeft);
            UiKit.Text(sb, _player.name, textLeft, viewer.Y + 16, Color.White, 1f, textW, false);
            UiKit.Text(sb, UiKit.Summary(_player), textLeft, viewer.Y + 44, Color.White, 0.85f, textW, false);
            UiKit.Text(sb, "[c/9AA7BE:" + Path.GetFileName(_path) + "]", textLeft, viewer.Y + 70, Color.White, 0.75f, textW, false);
            if (onGame)
            {
                UiKit.Text(sb, "[c/9AA7BE:Wearing keeps your name; your own character file is never changed.]", textLeft, viewer.Y + 96, Color.White, 0.7f, textW, false);
            }

            // Two buttons share a row: the box width minus the 24-unit margins and a 10-unit gap
            // is halved, so 520 gives (520 - 58) / 2 = 231. The right button starts at 24 + 231 +
            // 10 = 34 + half.
            int half = (box.Width - 48 - 10) / 2;
            int buttonTop = viewer.Bottom + 18;
            if (onGame)
            {
                // Each handler closes the window and returns at once. The later buttons read
                // _player, which Close has just set to null.
                if (UiKit.Button(sb, new Rectangle(box.X + 24, buttonTop, half, 38), "Wear it (clone)", UiKit.Green, true, "Puts this character's look, inventory, equipment, loadouts, life and mana on you.\nRestore My Character (your Player List row, or .wear restore) brings yours back."))
                {
                    CharacterPresets.Wear(_player, WearParts.All, _player.name);
                    Close();
                    return;
                }
                if (UiKit.Button(sb, new Rectangle(box.X + 34 + half, buttonTop, half, 38), "Paste as pixel art", UiKit.Purple, true, "Builds this character out of real blocks and starts a paste (" + CharacterPresets.ArtOptionsText() + ")."))
                {
                    CharacterPresets.RequestPixelArt(_player, _player.name);
                    Close();
                    return;
                }
                // Moves to the next row: a 38-unit button plus an 8-unit gap.
                buttonTop += 46;
            }
            if (UiKit.Button(sb, new Rectangle(box.X + 24, buttonTop, half, 38), "Save to my characters", UiKit.Blue, true, "Copies the file into your Players folder (never overwrites one of yours)."))
            {
                CharacterPresets.ImportFile(_path, _player);
                // On the menu the player list is reloaded, so the imported character shows up
                // without leaving the screen.
                if (Main.gameMenu) Main.LoadPlayers();
                Close();
                return;
            }
            if (onGame)
            {
                if (UiKit.Button(sb, new Rectangle(box.X + 34 + half, buttonTop, half, 38), "Send in chat", new Color(40, 110, 100), true, "Links this character in the chat line: IxbeLia players get the whole file (with its IxbeLia items) through the pipe."))
                {
                    // Path and player are copied to locals before Close clears the fields, then
                    // passed on.
                    string path = _path;
                    Player player = _player;
                    Close();
                    ShareChat.LinkCharacter(path, player);
                    return;
                }
                // In a world, Cancel takes a full-width row of its own below the other buttons.
                buttonTop += 46;
                if (UiKit.Button(sb, new Rectangle(box.X + 24, buttonTop, box.Width - 48, 38), "Cancel", UiKit.Red, true, null))
                {
                    Close();
                    return;
                }
            }
            else if (UiKit.Button(sb, new Rectangle(box.X + 34 + half, buttonTop, half, 38), "Cancel", UiKit.Red, true, null))
            {
                Close();
                return;
            }

            UiKit.EndFrame();
            // Escape is tested on the current key state alone, so the window closes on any frame
            // in which the key is held.
            if (Main.keyState.IsKeyDown(ReLogicKeys.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// The window for a world: size, difficulty and seed read from the file, with the
        /// choice to copy it into your Worlds folder or leave it.
        /// </summary>
        static void DrawWorld(SpriteBatch sb, int screenW, int screenH)
        {
            int boxW = Math.Min(520, screenW - 32);
            int boxH = 236;
            Rectangle box = new Rectangle((screenW - boxW) / 2, (screenH - boxH) / 2, boxW, boxH);
            UiKit.Panel(sb, box, new Color(33, 43, 79) * 0.97f);
            Terraria.Utils.DrawBorderStringBig(sb, L10n.T("World file"), new Vector2(box.Center.X, box.Y + 28), new Color(255, 231, 69), 0.5f, 0.5f, 0.5f);
            float left = box.X + 24;
            float widthW = box.Width - 48;
            UiKit.Text(sb, _world.Name, left, box.Y + 66, Color.White, 1f, widthW, false);
            UiKit.Text(sb, Describe(_world), left, box.Y + 94, Color.White, 0.85f, widthW, false);
            UiKit.Text(sb, "[c/9AA7BE:" + Path.GetFileName(_worldPath) + "]", left, box.Y + 118, Color.White, 0.75f, widthW, false);

            int half = (box.Width - 48 - 10) / 2;
            // Buttons sit 62 units above the bottom edge, which leaves 24 units under the 38-unit
            // row.
            int buttonTop = box.Bottom - 62;
            if (_worldSavedAs != null)
            {
                UiKit.Text(sb, "[c/8CF08C:Added to your worlds as " + _worldSavedAs + ".]", left, box.Y + 146, Color.White, 0.8f, widthW, false);
                if (UiKit.Button(sb, new Rectangle(box.X + 24, buttonTop, half, 38), "Open Worlds folder", UiKit.Blue, true, "Opens the folder with your world files."))
                {
                    // Opens the Worlds folder through the system shell; a failure is only logged,
                    // and the window stays open.
                    try { System.Diagnostics.Process.Start(Main.WorldPath); }
                    catch (Exception error) { ClientLog.LogException(error); }
                }
                if (UiKit.Button(sb, new Rectangle(box.X + 34 + half, buttonTop, half, 38), "OK", UiKit.Green, true, null))
                {
                    Close();
                    return;
                }
            }
            else
            {
                // A world with the same name changes only the note shown; the save path below does
                // not depend on this check.
                bool named = Main.WorldList.Any(w => w != null && w.Name == _world.Name);
                UiKit.Text(sb, named ? "[c/FFE645:You already have a world called " + _world.Name + ": this one is added as a new file.]" : "[c/9AA7BE:Copies the file into your Worlds folder; none of your worlds is overwritten.]", left, box.Y + 146, Color.White, 0.72f, widthW, false);
                if (UiKit.Button(sb, new Rectangle(box.X + 24, buttonTop, half, 38), "Save to my worlds", UiKit.Blue, true, "Copies the world into your Worlds folder (never overwrites one of yours)."))
                {
                    // The window stays open after the click: on success, _worldSavedAs is set and
                    // the next frame shows the confirmation view.
                    SaveWorld();
                }
                if (UiKit.Button(sb, new Rectangle(box.X + 34 + half, buttonTop, half, 38), "Cancel", UiKit.Red, true, null))
                {
                    Close();
                    return;
                }
            }
            UiKit.EndFrame();
            if (Main.keyState.IsKeyDown(ReLogicKeys.Escape)) Close();
        }

        /// <summary>
        /// Size, difficulty, evil and seed of a world on one line.
        /// </summary>
        static string Describe(WorldFileData world)
        {
            string difficulty;
            // Any game mode other than Expert, Master or Creative is shown as Classic.
            switch (world.GameMode)
            {
                case GameModeID.Expert: difficulty = "Expert"; break;
                case GameModeID.Master: difficulty = "Master"; break;
                case GameModeID.Creative: difficulty = "Journey"; break;
                default: difficulty = "Classic"; break;
            }
            // Chooses the size by world width: 8400 or more is Large, 6400 to 8399 is Medium, and
            // anything narrower, such as 4200, is Small.
            string size = world.WorldSizeX >= 8400 ? "Large" : (world.WorldSizeX >= 6400 ? "Medium" : "Small");
            // Only the first true flag is named, tested in this order, so a world marked both
            // Zenith and Drunk shows just the Zenith seed.
            string seed = world.ZenithWorld ? ", Zenith seed" : (world.RemixWorld ? ", Remix seed" : (world.DrunkWorld ? ", Drunk seed" : (world.NotTheBees ? ", Not the Bees seed" : (world.ForTheWorthy ? ", For the Worthy seed" : (world.DontStarve ? ", Constant seed" : (world.Anniversary ? ", Anniversary seed" : (world.NoTrapsWorld ? ", No Traps seed" : (world.SkyblockWorld ? ", Skyblock seed" : ""))))))));
            // For example, a 6400 by 1800 Expert world with HasCorruption false and the Drunk flag
            // reads "Medium (6400x1800), Expert, Crimson, Drunk seed".
            return size + " (" + world.WorldSizeX + "x" + world.WorldSizeY + "), " + difficulty + ", " + (world.HasCorruption ? "Corruption" : "Crimson") + seed;
        }

        static void SaveWorld()
        {
            try
            {
                // Creates the Worlds folder if it does not exist yet, so the copy has somewhere to
                // go.
                Directory.CreateDirectory(Main.WorldPath);
                string target = Main.GetWorldPathFromName(_world.Name, false);
                // With overwrite set to false, File.Copy throws when the target already exists;
                // the catch below then reports the error and closes the window.
                File.Copy(_worldPath, target, false);
                _worldSavedAs = Path.GetFileName(target);
                SoundEngine.PlaySound(SoundID.MenuTick);
                // Worlds are reloaded, and on the menu a world select screen that is current is
                // activated again to pick up the new file.
                Main.LoadWorlds();
                if (Main.gameMenu)
                {
                    UIWorldSelect select = Main.MenuUI?.CurrentState as UIWorldSelect;
                    if (select != null) select.Activate();
                }
                if (!Main.gameMenu) ClientChat.Info("Added " + _worldSavedAs + " to your worlds.");
            }
            catch (Exception error)
            {
                // Any failure along the way is logged, reported in chat when in a world, and
                // closes the window with nothing recorded as saved.
                ClientLog.LogException(error);
                SoundEngine.PlaySound(SoundID.MenuClose);
                if (!Main.gameMenu) ClientChat.Error("Could not copy the world: " + error.Message);
                Close();
            }
        }
    }
}
