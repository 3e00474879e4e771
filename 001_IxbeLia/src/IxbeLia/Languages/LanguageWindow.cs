/*
 * Shows a centered language window as a floating surface drawn by MusicPlayerWindow, and handles
 * the `.language` chat command. Open registers the surface and the LanguageRepo notice handler
 * once, rereads the language files and refreshes the repository list when it is stale. Each frame,
 * Draw switches the sprite batch to smooth text, and DrawWindow lays out the header, the
 * repository status, a scrolling list of packs and a grid of tool buttons; the batch is put back
 * afterwards. Clicking a row goes through Pick to L10n.Select, and it may also start a
 * LanguageRepo download. Import, Export and the command write or copy JSON pack files under
 * L10n.Folder, and every result is reported through Note as a short-lived message under the
 * window.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Core;
using IxbeLia.Hub;
using IxbeLia.Music;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Languages
{
    /// <summary>
    /// The language window: the languages IxbeLia has, yours, the ones the repository
    /// has, how much it is translated, and the tools anyone can use: to export the texts
    /// to translate, to import a file anyone gives you, and to open the repository so
    /// everyone can help (one language per file).
    /// </summary>
    public static class LanguageWindow
    {
        /// <summary>
        /// Surface name: it must be the same string for AddSurface and BringSurfaceToFront, or the
        /// window would not come to the front.
        /// </summary>
        private const string Layer = "language";
        /// <summary>
        /// Preferred size; DrawWindow shrinks it to the screen minus 20 px, so a 1000x500 screen
        /// gives a 560x480 window.
        /// </summary>
        private const int Width = 560;
        private const int Height = 600;

        /// <summary>
        /// Tag pill colors for the language rows: downloading, failed, update, and the default and
        /// auto row.
        /// </summary>
        private static readonly Color Blue = new Color(70, 120, 210);
        private static readonly Color Green = new Color(60, 150, 95);
        private static readonly Color Red = new Color(170, 60, 60);
        private static readonly Color Amber = new Color(150, 115, 50);

        /// <summary>
        /// Makes Open add the surface to MusicPlayerWindow only the first time.
        /// </summary>
        private static bool _registered;
        /// <summary>
        /// Window bounds in screen coordinates, set on every frame by DrawWindow and emptied by
        /// Close; the surface's ScreenRect reads it.
        /// </summary>
        private static Rectangle _screenRect;
        /// <summary>
        /// Keyboard state of the last frame, so Escape closes the window only on the frame it goes
        /// down.
        /// </summary>
        private static KeyboardState _keys;
        private static string _note;
        /// <summary>
        /// Time, in Main.timeForVisualEffects units, at which the note stops being drawn.
        /// </summary>
        private static double _noteUntil;
        /// <summary>
        /// True while a file dialog from Import is waiting for its callback, so a second click does
        /// not open another one.
        /// </summary>
        private static bool _pickerOpen;
        /// <summary>
        /// Makes Open subscribe Note to LanguageRepo.Notice once, so each notice shows one message.
        /// </summary>
        private static bool _listening;

        public static bool Visible { get; private set; }

        public static void Open()
        {
            if (!_registered)
            {
                _registered = true;
                MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
                {
                    Layer = Layer,
                    Shown = () => Visible,
                    ScreenRect = () => _screenRect,
                    Draw = Draw,
                });
            }
            if (!_listening)
            {
                _listening = true;
                LanguageRepo.Notice += Note;
            }
            // Rereads the files on every open, so files edited while the window was closed show
            // up.
            L10n.Reload();
            // The screen keeps your picture when you close it: look again for what is
            // new or changed only when nothing was looked at in the last minute.
            if (!LanguageRepo.CheckedAt.HasValue
                || DateTime.UtcNow - LanguageRepo.CheckedAt.Value > TimeSpan.FromMinutes(1))
            {
                LanguageRepo.Refresh();
            }
            Visible = true;
            // Takes the current keys, so an Escape already held while opening does not close the
            // window on its first frame.
            _keys = Main.keyState;
            MusicPlayerWindow.BringSurfaceToFront(Layer);
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        public static void Close()
        {
            // An already closed window returns early, so there is no second close sound.
            if (!Visible)
            {
                return;
            }
            Visible = false;
            // An empty rect means the surface no longer covers any of the screen until the next
            // draw sets it.
            _screenRect = Rectangle.Empty;
            SoundEngine.PlaySound(SoundID.MenuClose);
        }

        public static void Toggle()
        {
            if (Visible)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        private static void Note(string text)
        {
            // Runs the text through L10n.T, so callers pass the English text, and shows it for 240
            // units of timeForVisualEffects.
            _note = L10n.T(text);
            _noteUntil = Main.timeForVisualEffects + 240;
        }

        /// <summary>Smooth text (the game draws pixel art at pixel art speed): switches
        /// the sprite batch between the two and puts the clip back when done. Opening
        /// one needs no close: ending the batch puts the default state back.</summary>
        private static void Smooth(SpriteBatch sb, Rectangle? clip)
        {
            // Sampler and rasterizer states are fixed at Begin, so the batch must end before they
            // change; whatever was queued is drawn first.
            sb.End();
            RasterizerState rs = RasterizerState.CullCounterClockwise;
            if (clip.HasValue)
            {
                // The clip is in window coordinates: it is turned into screen coordinates and cut
                // to the viewport, and it falls back to a 1x1 rectangle at the origin when nothing
                // is left.
                Rectangle c = Rectangle.Intersect(MusicPlayerWindow.ToScreen(clip.Value), sb.GraphicsDevice.Viewport.Bounds);
                sb.GraphicsDevice.ScissorRectangle = c.Width > 0 && c.Height > 0 ? c : new Rectangle(0, 0, 1, 1);
                // The scissor rasterizer state is made on first use, kept in _scissor and reused
                // on every frame after.
                rs = _scissor ?? (_scissor = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true });
                // Passes the clip, in window coordinates, on to MusicPlayerWindow, and Clipping
                // tells it whether a clip is active.
                MusicPlayerWindow.ClipRect = clip.Value;
                MusicPlayerWindow.Clipping = true;
            }
            else
            {
                // Without a clip the scissor covers the whole viewport again.
                sb.GraphicsDevice.ScissorRectangle = sb.GraphicsDevice.Viewport.Bounds;
                MusicPlayerWindow.Clipping = false;
            }
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.None, rs, null, Main.UIScaleMatrix);
        }

        private static RasterizerState _scissor;

        /// <summary>
        /// Draws the window with smooth text; the finally block ends the batch and begins the
        /// shared one again even when DrawWindow throws.
        /// </summary>
        private static void Draw(SpriteBatch sb, int screenW, int screenH)
        {
            Smooth(sb, null);
            try { DrawWindow(sb, screenW, screenH); }
            finally
            {
                // Whatever the source and the flags looked like, the picture goes back
                // to what every window uses (pixel art in the menus, smooth in game).
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                    Main.gameMenu ? SamplerState.PointClamp : SamplerState.LinearClamp,
                    DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
            }
        }

        private static void DrawWindow(SpriteBatch sb, int screenW, int screenH)
        {
            // Centers the window. On 1920x1080 it is 560x600 at (680, 240).
            int width = Math.Min(Width, screenW - 20);
            int height = Math.Min(Height, screenH - 20);
            Rectangle r = new Rectangle((screenW - width) / 2, (screenH - height) / 2, width, height);
            _screenRect = MusicPlayerWindow.ToScreen(r);

            KeyboardState key = Main.keyState;
            // Escape closes only when it was up on the last frame and no text field has focus, so
            // typing Escape in a field does not close the window.
            if (key.IsKeyDown(Keys.Escape) && !_keys.IsKeyDown(Keys.Escape) && MusicPlayerWindow.FocusedField == null)
            {
                // Saves the keys before returning, or the next open would see a stale state.
                _keys = key;
                Close();
                return;
            }
            _keys = key;

            MusicDrawing.Box(sb, r, MusicPlayerWindow.BackColor * 0.98f);
            // With no current pack it falls back to English, and the flag falls back to "us" when
            // there is no pack at all.
            L10n.Pack current = L10n.CurrentPack ?? L10n.Find("en");
            CountryFlags.Draw(sb, current?.Flag ?? "us", new Rectangle(r.X + 14, r.Y + 13, 30, 20), 1f);
            Utils.DrawBorderStringBig(sb, L10n.T("Language"), new Vector2(r.X + 54, r.Y + 8),
                MusicPlayerWindow.AccentColor, 0.5f, 0f, 0f);
            // Returns right after closing, so nothing more is drawn and no click is handled for a
            // closed window.
            if (MusicDrawing.BareIcon(sb, "language:close", new Rectangle(r.Right - 30, r.Y + 13, 17, 18),
                MusicDrawing.Tex("Images/MapDeath"), null, "Close (Esc)", Color.White))
            {
                Close();
                return;
            }

            MusicDrawing.Text(sb, "IxbeLia's menus, buttons and messages. Commands stay as you type them.",
                r.X + 16, r.Y + 44, MusicPlayerWindow.MutedColor, 0.72f, r.Width - 32);
            DrawSource(sb, new Rectangle(r.X + 10, r.Y + 68, r.Width - 20, 28));

            // With a 600 px window the list runs from r.Y+102 to r.Y+434 (332 px), and the 154 px
            // tools block runs from r.Y+442 to r.Y+596.
            Rectangle list = new Rectangle(r.X + 10, r.Y + 102, r.Width - 20, r.Height - 102 - 166);
            DrawList(sb, list);

            Rectangle tools = new Rectangle(r.X + 10, list.Bottom + 8, r.Width - 20, 154);
            DrawTools(sb, tools);

            // What the last action did, fading out.
            if (_note != null && Main.timeForVisualEffects < _noteUntil)
            {
                Vector2 size = FontAssets.MouseText.Value.MeasureString(_note) * 0.8f;
                // The note pill sits 8 px under the window, centered, as wide as the text at 0.8
                // scale plus 14 px on each side.
                Rectangle pill = new Rectangle(r.Center.X - (int)size.X / 2 - 14, r.Bottom + 8, (int)size.X + 28, 28);
                MusicDrawing.Box(sb, pill, MusicPlayerWindow.PanelColor * 0.98f);
                Utils.DrawBorderString(sb, _note, new Vector2(pill.X + 14, pill.Y + 6), Color.White, 0.8f);
            }

            // The rows and buttons above have already read the click; setting Clicked to false
            // here keeps the windows underneath from acting on it too.
            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(r))
            {
                MusicPlayerWindow.Clicked = false;
            }
            else if (MusicPlayerWindow.Clicked)
            {
                // A click outside the window closes it, like the other windows.
                Close();
            }
        }

        /// <summary>
        /// Shows one status line for the repository: checking, an error with no list, an error with
        /// a cached list, or the count and age of the last check.
        /// </summary>
        private static void DrawSource(SpriteBatch sb, Rectangle area)
        {
            MusicDrawing.Box(sb, area, MusicPlayerWindow.PanelDarkColor * 0.7f);
            bool checking = LanguageRepo.Checking;
            int available = LanguageRepo.Index.Count;
            string text;
            Color color = MusicPlayerWindow.MutedColor;
            if (checking)
            {
                text = L10n.T("Looking for languages...");
            }
            else if (LanguageRepo.CheckError != null && available == 0)
            {
                text = L10n.F("No connection to the languages ({0}): only the ones you have", LanguageRepo.CheckError);
                color = new Color(240, 150, 140);
            }
            else if (LanguageRepo.CheckError != null)
            {
                text = L10n.F("{0} languages (offline: the list you had)", available);
                color = new Color(240, 200, 140);
            }
            else
            {
                text = L10n.F("{0} languages from the IxbeLia repository", available)
                    + (LanguageRepo.CheckedAt.HasValue ? "  ·  " + Ago(LanguageRepo.CheckedAt.Value) : "");
            }
            // The item texture is loaded before its asset is read. While checking, the alpha
            // pulses between 0.5 and 1 as 0.5 + 0.5·|sin(t/20)|.
            Main.instance.LoadItem(4766);
            Texture2D g = TextureAssets.Item[4766]?.Value;
            if (g != null)
            {
                MusicDrawing.Icon(sb, g, g.Bounds, new Rectangle(area.X + 7, area.Y + 4, 20, 20),
                    Color.White * (checking ? 0.5f + 0.5f * (float)Math.Abs(Math.Sin(Main.timeForVisualEffects / 20.0)) : 1f), 2f);
            }
            // The text width leaves 112 px on the right for the button.
            MusicDrawing.RawText(sb, text, area.X + 34, area.Y + 5, color, 0.68f, area.Width - 34 - 112);
            Rectangle btn = new Rectangle(area.Right - 106, area.Y + 2, 102, 24);
            // The last argument turns the button off while a check is running, so a second refresh
            // cannot start.
            if (MusicDrawing.TextButton(sb, "language:check", btn, checking ? "Looking..." : "Check now",
                MusicPlayerWindow.PanelColor, "Looks for new languages and updates the ones you have", !checking))
            {
                LanguageRepo.Refresh();
            }
        }

        private static string Ago(DateTime utc)
        {
            // Whole minutes and hours are cut down, not rounded: 59.9 minutes shows "59 min" and
            // 130 minutes shows "2 h".
            double minutes = (DateTime.UtcNow - utc).TotalMinutes;
            if (minutes < 1)
            {
                return L10n.T("checked just now");
            }
            if (minutes < 60)
            {
                return L10n.F("checked {0} min ago", (int)minutes);
            }
            return L10n.F("checked {0} h ago", (int)(minutes / 60));
        }

        private static void DrawList(SpriteBatch sb, Rectangle area)
        {
            MusicDrawing.Box(sb, area, MusicPlayerWindow.PanelDarkColor * 0.95f);
            Rectangle viewport = new Rectangle(area.X + 4, area.Y + 4, area.Width - 8, area.Height - 8);
            // The scroll offset moves each row up: y starts at viewport.Y - scroll, and each row
            // takes 44 px, 40 drawn and a 4 px gap.
            float scroll = MusicDrawing.BeginScroll("language:list", viewport);
            // Clipping to the viewport hides rows that scroll past its edges.
            Smooth(sb, viewport);
            int y = viewport.Y - (int)scroll;
            int rowHeight = 44;

            L10n.Pack game = L10n.Find(L10n.GameLanguage) ?? L10n.Find("en");
            // Auto: follow the game.
            bool autoSelected = string.IsNullOrWhiteSpace(L10n.Choice);
            if (Row(sb, "auto", new Rectangle(viewport.X, y, viewport.Width - 8, rowHeight - 4), "auto",
                L10n.F("Same as the game ({0})", game?.Name ?? "English"),
                L10n.T("Changes when you change the game's language"), null, Amber, autoSelected, null))
            {
                Pick("");
            }
            y += rowHeight;

            foreach (var pack in L10n.Available)
            {
                // A pack is marked only when auto is off and its code matches Choice, ignoring
                // case.
                bool selected = !autoSelected && string.Equals(L10n.Choice, pack.Code, StringComparison.OrdinalIgnoreCase);
                string detail = pack.Code == "en"
                    ? "IxbeLia's own language"
                    : L10n.F("{0}% translated", (int)Math.Floor(L10n.Coverage(pack) * 100f));
                string title = pack.Name == pack.EnglishName ? pack.Name : pack.Name + "  (" + pack.EnglishName + ")";
                float? progress = LanguageRepo.Progress(pack.Code);
                // The failure is looked up only when no download is running, so a retry that is in
                // progress shows progress and not the old error.
                string failed = progress == null ? LanguageRepo.Failure(pack.Code) : null;
                string tag = null;
                Color tagColor = Amber;
                // Only one tag shows, in this order: downloading, failed (which also replaces the
                // detail), local file, customized, update, download.
                if (progress != null)
                {
                    tag = L10n.F("Downloading {0}%", (int)(progress.Value * 100));
                    tagColor = Blue;
                }
                else if (failed != null)
                {
                    tag = L10n.T("Retry");
                    tagColor = Red;
                    detail = L10n.F("Could not download it: {0}", failed);
                }
                else if (pack.FromFolder) tag = L10n.T("your file");
                else if (pack.Customized) tag = L10n.T("with your changes");
                else if (LanguageRepo.NeedsUpdate(pack.Code)) { tag = L10n.T("Update"); tagColor = Green; }
                else if (pack.Remote) { tag = L10n.T("Download"); tagColor = Blue; }
                Rectangle row = new Rectangle(viewport.X, y, viewport.Width - 8, rowHeight - 4);
                if (Row(sb, "pack:" + pack.Code, row, pack.Flag, title, L10n.T(detail), tag, tagColor,
                    selected, pack.Remote ? L10n.T("Click to download and use it") : null))
                {
                    Pick(pack.Code);
                }
                // The bar is at least 2 px wide, so a download at 0% still shows; at 0.5 it fills
                // half of the row width minus 60.
                if (progress != null && MusicPlayerWindow.Visible(row))
                {
                    Rectangle bar = new Rectangle(row.X + 50, row.Bottom - 6, row.Width - 60, 3);
                    MusicDrawing.Box(sb, bar, MusicPlayerWindow.PanelDarkColor);
                    MusicDrawing.Box(sb, new Rectangle(bar.X, bar.Y, Math.Max(2, (int)(bar.Width * progress.Value)), bar.Height), MusicPlayerWindow.AccentColor);
                }
                y += rowHeight;
            }
            // Drops the clip before EndScroll. The content height is y + scroll - viewport.Y,
            // which is 44 px per row: with five packs and the auto row it is 264.
            Smooth(sb, null);
            MusicDrawing.EndScroll(sb, "language:list", viewport, y + scroll - viewport.Y);
        }

        /// <summary>One row: the flag, the name, how much it is translated, and what you
        /// would do (a language from the repository shows "Download"). All text smooth.</summary>
        private static bool Row(SpriteBatch sb, string id, Rectangle r, string flag, string title, string detail, string tag, Color tagColor, bool selected, string hint)
        {
            // A row outside the visible area draws nothing and never reports a click.
            if (!MusicPlayerWindow.Visible(r))
            {
                return false;
            }
            bool hovered = MusicPlayerWindow.MouseIn(r);
            if (hovered)
            {
                // A selected row shows no hint; other rows show their own hint or the default one.
                MusicDrawing.Hover("language:" + id, selected ? null : (hint ?? "Click to use it"));
            }
            MusicDrawing.Box(sb, r, (selected ? MusicPlayerWindow.SelectedColor : hovered ? MusicPlayerWindow.RowHoverColor : MusicPlayerWindow.PanelColor) * 0.95f);
            CountryFlags.Draw(sb, flag ?? "us", new Rectangle(r.X + 10, r.Y + (r.Height - 20) / 2, 30, 20), 1f);
            MusicDrawing.RawText(sb, title, r.X + 50, r.Y + 3, Color.White, 0.85f, r.Width - 160);
            MusicDrawing.RawText(sb, detail, r.X + 50, r.Y + 21,
                selected ? new Color(230, 236, 255) : MusicPlayerWindow.MutedColor, 0.68f, r.Width - 160);
            if (tag != null)
            {
                float tw = MusicDrawing.Measure(tag, 0.65f) + 14f;
                // The pill moves 40 px from the right edge on the selected row, to make room for
                // the check icon.
                Rectangle pill = new Rectangle(r.Right - (int)tw - (selected ? 40 : 10), r.Y + (r.Height - 18) / 2, (int)tw, 18);
                MusicDrawing.Box(sb, pill, tagColor * 0.95f);
                MusicDrawing.RawText(sb, tag, pill.X + 7, pill.Y + 2, Color.White, 0.65f, 0f);
            }
            if (selected)
            {
                Main.instance.LoadItem(75);
                Texture2D box = TextureAssets.Item[75]?.Value;
                if (box != null)
                {
                    // Uses the item's animation frame when it has one, and the whole texture when
                    // it does not.
                    Rectangle f = Main.itemAnimations[75] != null ? Main.itemAnimations[75].GetFrame(box) : box.Bounds;
                    MusicDrawing.Icon(sb, box, f, new Rectangle(r.Right - 30, r.Y + (r.Height - 22) / 2, 22, 22), Color.White, 2f);
                }
            }
            // A click counts only on the hovered row; the click is consumed later, in DrawWindow.
            return hovered && MusicPlayerWindow.Clicked;
        }

        private static void DrawTools(SpriteBatch sb, Rectangle area)
        {
            // Two columns with an 8 px gap: a 540 px area gives 266 px buttons. Rows sit at 0, 40
            // and 80, and the optional full-width row at 120 ends at 146, inside the 154 px area.
            int half = (area.Width - 8) / 2;
            Rectangle importBtn = new Rectangle(area.X, area.Y, half, 32);
            Rectangle exportBtn = new Rectangle(area.X + half + 8, area.Y, half, 32);
            if (MusicDrawing.TextButton(sb, "language:import", importBtn, "Import a language file", MusicPlayerWindow.PanelColor,
                "Pick a .json language file: it is copied to IxbeLia/Languages and used", true))
            {
                Import();
            }
            if (MusicDrawing.TextButton(sb, "language:export", exportBtn, "Export texts to translate", MusicPlayerWindow.PanelColor,
                "Writes every text of IxbeLia (English, and the language in use) to IxbeLia/Languages/Export, ready to edit", true))
            {
                Export();
            }
            Rectangle folderBtn = new Rectangle(area.X, area.Y + 40, half, 32);
            Rectangle reloadBtn = new Rectangle(area.X + half + 8, area.Y + 40, half, 32);
            if (MusicDrawing.TextButton(sb, "language:folder", folderBtn, "Open the languages folder", MusicPlayerWindow.PanelColor,
                "Your language files: a file for a language IxbeLia has only changes the texts it lists", true))
            {
                // Creates the folder first, so there is something to open on the first run.
                Directory.CreateDirectory(L10n.Folder);
                Utils.OpenFolder(L10n.Folder);
            }
            if (MusicDrawing.TextButton(sb, "language:reload", reloadBtn, "Read the files again", MusicPlayerWindow.PanelColor,
                "After you edit a language file", true))
            {
                L10n.Reload();
                // After a reload, ReadError names the file that failed, or is null when all of
                // them were read.
                Note(L10n.ReadError != null ? "Could not read " + L10n.ReadError : "Language files read again");
            }
            Rectangle helpBtn = new Rectangle(area.X, area.Y + 80, half, 32);
            Rectangle missingBtn = new Rectangle(area.X + half + 8, area.Y + 80, half, 32);
            if (MusicDrawing.TextButton(sb, "language:help", helpBtn, "Help translate", Green,
                "Opens the languages repository: every language is one file anyone can improve", true))
            {
                // Failing to start the browser is shown as a note and does not throw out of the
                // draw.
                try
                {
                    Process.Start(new ProcessStartInfo { FileName = "https://translations.example/languages", UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Note("Could not open the browser: " + ex.Message);
                }
            }
            string logLabel = L10n.T("Note untranslated texts") + ": " + L10n.T(L10n.LogMissing ? "on" : "off");
            if (MusicDrawing.TextButton(sb, "language:missing", missingBtn, logLabel,
                L10n.LogMissing ? MusicPlayerWindow.SelectedColor : MusicPlayerWindow.PanelDarkColor,
                "Every text shown without a translation is written to IxbeLia/Languages/Missing-<language>.txt (for translators)", true))
            {
                // Saves the settings right after the toggle, so the choice is kept.
                L10n.LogMissing = !L10n.LogMissing;
                ClientSettings.Save();
            }
            L10n.Pack current = L10n.CurrentPack;
            // The redownload button shows only when the language in use came from the repository.
            if (current != null && LanguageRepo.IsDownloaded(current.Code))
            {
                Rectangle re = new Rectangle(area.X, area.Y + 120, area.Width, 26);
                if (MusicDrawing.TextButton(sb, "language:redownload", re,
                    L10n.F("Download {0} again", current.Name), MusicPlayerWindow.PanelDarkColor,
                    "Gets a fresh copy from the repository", true))
                {
                    LanguageRepo.Download(current.Code);
                }
            }
        }

        private static void Pick(string code)
        {
            SoundEngine.PlaySound(SoundID.MenuTick);
            // Finds the pack before Select; an empty code means auto and has no pack.
            var pack = string.IsNullOrEmpty(code) ? null : L10n.Find(code);
            L10n.Select(code);
            // A language from the repository: download it so it works with no
            // connection, too.
            if (pack != null && (pack.Remote || LanguageRepo.Failure(code) != null))
            {
                LanguageRepo.Download(code);
                Note(L10n.F("Downloading {0}...", pack.Name));
            }
            else
            {
                Note(string.IsNullOrEmpty(code) ? "IxbeLia follows the game's language" : "Language changed");
            }
        }

        /// <summary>Pick a .json language file anyone gave you and bring it in.</summary>
        private static void Import()
        {
            // The dialog answers through the callback, which clears the flag on every path; a
            // cancelled dialog gives a null file and imports nothing.
            if (_pickerOpen)
            {
                return;
            }
            _pickerOpen = true;
            Desktop.OpenFile("IxbeLia language file", new[]
            {
                new FileFilter("Language files (*.json)", new[] { ".json" }),
                new FileFilter("All files", new[] { "*" }),
            }, null, file =>
            {
                _pickerOpen = false;
                if (file != null)
                {
                    ImportFile(file);
                }
            });
        }

        /// <summary>Bring a language file in: copy it to the languages folder, load it
        /// and switch to it (a file from someone else over one you already have
        /// replaces it, which is how you can update one).</summary>
        public static void ImportFile(string file)
        {
            // Rejects a file with no code or no texts before anything is written into the
            // languages folder.
            L10n.Pack pack = L10n.ReadFile(file);
            if (pack == null || string.IsNullOrWhiteSpace(pack.Code))
            {
                Note("That is not an IxbeLia language file (it needs \"Code\" and \"Strings\")");
                return;
            }
            if (pack.Strings.Count == 0)
            {
                Note("That language file has no texts");
                return;
            }
            try
            {
                Directory.CreateDirectory(L10n.Folder);
                // The target name keeps only letters, digits, '-' and '_' of the code, so "pt-BR"
                // stays "pt-BR.json" and "../x" becomes "x.json".
                string target = Path.Combine(L10n.Folder, Safe(pack.Code) + ".json");
                // Copying is skipped when the chosen file already is the target, so importing a
                // file from the folder itself just reloads it.
                if (!string.Equals(Path.GetFullPath(file), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(file, target, true);
                }
                // Reload comes before Select, so the new pack is known when it is selected.
                L10n.Reload();
                L10n.Select(pack.Code);
                Note(L10n.F("{0} imported ({1} texts)", pack.Name, pack.Strings.Count));
            }
            catch (Exception ex)
            {
                Note("Could not import it: " + ex.Message);
            }
        }

        /// <summary>Write the texts to translate: English with the keys as its own
        /// values, and the language in use with what it translates (empty where it
        /// does not), plus a read-me that explains both files.</summary>
        public static void Export()
        {
            // Any IO error goes to a note, and the files already written stay.
            try
            {
                string folder = Path.Combine(L10n.Folder, "Export");
                Directory.CreateDirectory(folder);
                var keys = L10n.Catalog;
                // The template keeps each key as its own value, under the code "xx", so a
                // translator replaces the right-hand sides.
                Write(Path.Combine(folder, "en.json"), new L10n.Pack
                {
                    Code = "xx",
                    Name = "My language",
                    EnglishName = "My language",
                    Flag = "us",
                    Author = "",
                    Strings = keys.Keys.ToDictionary(key => key, key => key),
                });
                L10n.Pack current = L10n.CurrentPack;
                // A second file is written only for a non-English language in use, with an empty
                // string for each key it does not translate.
                if (current != null && current.Code != "en")
                {
                    Write(Path.Combine(folder, Safe(current.Code) + ".json"), new L10n.Pack
                    {
                        Code = current.Code,
                        Name = current.Name,
                        EnglishName = current.EnglishName,
                        Flag = current.Flag,
                        Author = current.Author,
                        Strings = keys.Keys.ToDictionary(key => key, key => current.Strings.TryGetValue(key, out string v) ? v : ""),
                    });
                }
                // Written as UTF-8 with no byte order mark, like the JSON files.
                File.WriteAllText(Path.Combine(folder, "README.txt"), ReadMe, new UTF8Encoding(false));
                Utils.OpenFolder(folder);
                Note("Texts exported to IxbeLia/Languages/Export");
            }
            catch (Exception ex)
            {
                Note("Could not export: " + ex.Message);
            }
        }

        private static void Write(string path, L10n.Pack pack)
        {
            // The anonymous object limits the JSON to these six properties, in this order,
            // whatever else Pack holds.
            File.WriteAllText(path, Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                pack.Code, pack.Name, pack.EnglishName, pack.Flag, pack.Author, pack.Strings
            }, Newtonsoft.Json.Formatting.Indented), new UTF8Encoding(false));
        }

        private static string Safe(string code)
        {
            return new string(code.Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_').ToArray());
        }

        /// <summary>
        /// Read-me written by Export next to the two JSON files.
        /// </summary>
        private const string ReadMe = "IxbeLia language files\r\n\r\nen.json has every text IxbeLia shows: the English text on the left, its translation on the right.\r\nTo make a new language: copy en.json, set Code (like \"it\" or \"pl\"), Name (the language's own name), EnglishName\r\nand Flag (a country code like \"it\"), and write the translations on the right. Put the file in IxbeLia/Languages\r\n(or use Import in the language window).\r\n\r\nThe other file is the language you use, with every text (empty ones are not translated yet). To fix some\r\ntexts of a language IxbeLia has, keep only those lines: your file changes them and leaves the rest.\r\n\r\nKeep {0}, {1}... (they are filled by the game), commands like .help, and chat tags like [c/FF0000:text].\r\nIn the language window, \"Read the files again\" picks up your changes without restarting.\r\n";

        /// <summary>.language [auto | language | export | import | folder]</summary>
        internal static void LanguageCommand(CommandContext command)
        {
            // Keywords are matched ignoring case; any other text is taken as a language.
            string rest = (command.Rest ?? "").Trim();
            switch (rest.ToLowerInvariant())
            {
                case "":
                    Open();
                    return;
                case "auto":
                case "game":
                    L10n.Select("");
                    ClientChat.Info("IxbeLia follows the game's language.");
                    return;
                case "export":
                    Export();
                    return;
                case "import":
                    // Import opens the window first, so notes about the result have somewhere to
                    // show.
                    Open();
                    Import();
                    return;
                case "folder":
                    Directory.CreateDirectory(L10n.Folder);
                    Utils.OpenFolder(L10n.Folder);
                    return;
            }
            // By code (en, es), and by name as a help.
            L10n.Pack pack = L10n.Find(rest) ?? L10n.Available.FirstOrDefault(p => string.Equals(p.Name, rest, StringComparison.OrdinalIgnoreCase) || string.Equals(p.EnglishName, rest, StringComparison.OrdinalIgnoreCase));
            if (pack == null)
            {
                // The error lists the code of every available pack, so the user can see what to
                // type.
                ClientChat.Error("There is no language called '" + rest + "'. Languages: " + string.Join(", ", L10n.Available.Select(p => p.Code)));
                return;
            }
            L10n.Select(pack.Code);
            ClientChat.Info("Language: " + pack.Name);
        }
    }
}
