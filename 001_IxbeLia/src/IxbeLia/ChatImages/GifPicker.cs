/*
 * Draws and handles two panels by the chat bar. GifPicker sends searches to ChatPictures.Run,
 * which runs them off the game thread, and queues the results back to the game thread. A numbered
 * search counter lets only the newest search set the results; the results list is swapped under a
 * lock and handed out as a copy. Update and Draw share the same Panel, Tab and Cell layout, so a
 * click lands on what was drawn. EmoticonPicker is laid out around the button rectangle its caller
 * passes in, and BeforeChatBar consumes clicks on the button and its panel before the chat bar
 * sees them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.ChatImages
{
    /// <summary>
    /// The GIF search over the chat bar: what is trending, a search for words, or anime reactions
    /// by kind. A click on a result attaches it to the next message (it is already hosted, so
    /// nothing is uploaded).
    /// </summary>
    public static class GifPicker
    {
        /// <summary>
        /// Draw shows at most Columns * 8 results, and the panel is sized for those 8 rows.
        /// </summary>
        private const int Columns = 4, CellW = 150, CellH = 24;
        private static readonly object _lock = new object();
        private static List<GifItem> _results = new List<GifItem>();
        /// <summary>
        /// Number of the newest search; only that search's callback may replace the results.
        /// </summary>
        private static int _search;

        public static bool IsOpen { get; private set; }

        /// <summary>The words searched (or the anime kind shown), and what is happening.</summary>
        public static string Query { get; private set; } = "";
        public static string Status { get; private set; } = "";

        /// <summary>
        /// A copy, so callers can loop over it while a search replaces the list.
        /// </summary>
        public static List<GifItem> Results
        {
            get { lock (_lock) return _results.ToList(); }
        }

        /// <summary>Opens the picker on a search for the words (trending without any).</summary>
        public static void Open(string query = null)
        {
            IsOpen = true;
            // An empty query is shown as "trending" in the header.
            Search(query ?? "", false);
        }

        public static void Close() => IsOpen = false;

        /// <summary>.gif [words]: opens the GIF search.</summary>
        internal static void GifCommand(CommandContext command) => Open(command.Rest.Trim());

        /// <summary>Looks for GIFs off the game thread; a newer search wins over an older one still running.</summary>
        public static void Search(string query, bool anime)
        {
            // Query and Status change at once, but the old results stay until the new ones arrive.
            int search = ++_search;
            Query = query;
            Status = "Searching...";
            ChatPictures.Run(() =>
            {
                List<GifItem> found = null;
                string error = null;
                try { found = anime ? GifSources.Anime(query, 20) : GifSources.Search(query, 20); }
                catch (Exception e) { error = e.Message; }
                // Results and Status are set on the game thread, where Update and Draw read them.
                Main.QueueMainThreadAction(() =>
                {
                    if (search != _search)
                        return;
                    // A failed search leaves an empty list, not the previous results.
                    lock (_lock) _results = found ?? new List<GifItem>();
                    // Three outcomes: the error, "No GIFs found." for an empty list, or an empty
                    // string that clears "Searching...".
                    Status = error != null ? "Couldn't search: " + error : found.Count == 0 ? "No GIFs found." : "";
                });
            });
        }

        /// <summary>Attaches a result to the next message and closes the picker.</summary>
        public static bool Pick(GifItem gif)
        {
            // If the attachment is refused, the picker stays open.
            if (!ChatAttachments.AddLink(gif))
                return false;
            Close();
            // Opens the chat so the attached GIF can go with the next message, unless a menu is up
            // or the chat is already open.
            if (!Main.gameMenu && !Main.drawingPlayerChat)
                Main.OpenPlayerChat();
            return true;
        }

        /// <summary>
        /// 612 wide and 252 tall (8 rows of 24 plus 60 for tabs and the header), ending 120 pixels
        /// above the screen bottom.
        /// </summary>
        private static Rectangle Panel => new Rectangle(78, Main.screenHeight - 120 - 8 * CellH - 60, Columns * CellW + 12, 8 * CellH + 60);

        /// <summary>
        /// Tabs sit in a row at the top of the panel, spaced 50 pixels apart.
        /// </summary>
        private static Rectangle Tab(int i) => new Rectangle(Panel.X + 6 + i * 50, Panel.Y + 6, 48, 20);

        /// <summary>
        /// Cells fill rows of 4 below the header, e.g. i = 5 is column 1 of row 1, at Panel.X + 156
        /// and Panel.Y + 76.
        /// </summary>
        private static Rectangle Cell(int i) => new Rectangle(Panel.X + 6 + i % Columns * CellW, Panel.Y + 52 + i / Columns * CellH, CellW - 4, CellH - 2);

        /// <summary>Every update: Escape closes it; a click picks a result or an anime kind.</summary>
        public static void Update()
        {
            if (!IsOpen)
                return;
            // Closes only on the frame Escape goes down, not while it is held.
            if (Main.keyState.IsKeyDown(Keys.Escape) && !Main.oldKeyState.IsKeyDown(Keys.Escape))
            {
                Close();
                return;
            }
            // Only a fresh left click inside the panel is handled; clearing mouseLeftRelease
            // consumes it so the click is not used again this frame.
            if (!Main.mouseLeft || !Main.mouseLeftRelease || !Panel.Contains(Main.mouseX, Main.mouseY))
                return;
            Main.mouseLeftRelease = false;
            // Tabs are checked before result cells, so a tab click starts an anime search.
            for (int i = 0; i < GifSources.AnimeKinds.Length; i++)
                if (Tab(i).Contains(Main.mouseX, Main.mouseY))
                {
                    Search(GifSources.AnimeKinds[i], true);
                    return;
                }
            List<GifItem> results = Results;
            for (int i = 0; i < results.Count; i++)
                if (Cell(i).Contains(Main.mouseX, Main.mouseY))
                {
                    Pick(results[i]);
                    return;
                }
        }

        public static void Draw(SpriteBatch sb)
        {
            if (!IsOpen)
                return;
            Rectangle panel = Panel;
            // Marks the mouse as over the interface while it is on the panel.
            if (panel.Contains(Main.mouseX, Main.mouseY))
                Main.LocalPlayer.mouseInterface = true;
            sb.Draw(TextureAssets.MagicPixel.Value, panel, new Color(24, 20, 40) * 0.92f);
            for (int i = 0; i < GifSources.AnimeKinds.Length; i++)
                Utils.DrawBorderString(sb, GifSources.AnimeKinds[i], new Vector2(Tab(i).X + 2, Tab(i).Y + 2), new Color(255, 182, 193), 0.7f);
            Utils.DrawBorderString(sb, "GIFs: " + (Query.Length > 0 ? Query : "trending") + (Status.Length > 0 ? "  " + Status : ""), new Vector2(panel.X + 6, panel.Y + 30), Color.White, 0.8f);
            List<GifItem> results = Results;
            for (int i = 0; i < results.Count && i < Columns * 8; i++)
            {
                Rectangle cell = Cell(i);
                bool hover = cell.Contains(Main.mouseX, Main.mouseY);
                sb.Draw(TextureAssets.MagicPixel.Value, cell, hover ? new Color(120, 70, 180) : new Color(60, 50, 90));
                string title = string.IsNullOrWhiteSpace(results[i].Title) ? "GIF " + (i + 1) : results[i].Title;
                // Titles longer than 20 characters are cut to 19 plus an ellipsis, so none is
                // wider than 20.
                Utils.DrawBorderString(sb, title.Length > 20 ? title.Substring(0, 19) + "…" : title, new Vector2(cell.X + 3, cell.Y + 3), Color.White, 0.7f);
            }
        }
    }

    /// <summary>The emote bubble on the chat bar and its panel of text emoticons; a click writes one into the message.</summary>
    public static class EmoticonPicker
    {
        [Setting("ChatEmoticonsButton")]
        public static bool Button = true;

        /// <summary>
        /// 20 emoticons fill 5 rows of 4 cells in the panel.
        /// </summary>
        public static readonly string[] Emoticons = { ":)", ":D", ";)", ":P", ":(", ":'(", ":O", "<3", "^_^", "^^", "uwu", "owo", ">_<", "-_-", "o/", "\\o/", "xD", "T_T", ":3", "¯\\_(ツ)_/¯" };

        public static bool Open { get; private set; }

        /// <summary>
        /// The panel sits above the button: its right edge is 20 pixels past the button's and its
        /// bottom 8 pixels above the button's top.
        /// </summary>
        private static Rectangle PanelRect(Rectangle button) => new Rectangle(button.X - 200 + button.Width, button.Y - 140, 220, 132);

        private static Rectangle Cell(Rectangle button, int i)
        {
            Rectangle panel = PanelRect(button);
            // Cells are 54 apart across and 25 down, e.g. i = 6 is column 2 of row 1; 5 rows end
            // at 129, inside the 132-pixel panel.
            return new Rectangle(panel.X + 4 + i % 4 * 54, panel.Y + 4 + i / 4 * 25, 52, 23);
        }

        /// <summary>Takes the click meant for the button or the panel; true when it did.</summary>
        public static bool BeforeChatBar(Rectangle button)
        {
            // The panel closes whenever the button is off or the chat is not open, so it never
            // stays open on its own.
            if (!Button || !Main.drawingPlayerChat)
            {
                Open = false;
                return false;
            }
            if (!Main.mouseLeft || !Main.mouseLeftRelease)
                return false;
            // The button toggles the panel, even while the panel is open.
            if (button.Contains(Main.mouseX, Main.mouseY))
            {
                Main.mouseLeftRelease = false;
                Open = !Open;
                return true;
            }
            if (!Open)
                return false;
            for (int i = 0; i < Emoticons.Length; i++)
                if (Cell(button, i).Contains(Main.mouseX, Main.mouseY))
                {
                    Main.mouseLeftRelease = false;
                    // Adds a space first unless the text is empty or already ends in one, and
                    // always one after, e.g. "hi" becomes "hi :) ".
                    Main.chatText += (Main.chatText.Length > 0 && !Main.chatText.EndsWith(" ") ? " " : "") + Emoticons[i] + " ";
                    return true;
                }
            // A click elsewhere, even inside the panel's gaps, is left for the chat bar.
            return false;
        }

        public static void DrawButton(SpriteBatch sb, Rectangle button)
        {
            bool hover = button.Contains(Main.mouseX, Main.mouseY);
            if (hover)
                Main.LocalPlayer.mouseInterface = true;
            // The bubble is drawn inset from the button rectangle, 3 pixels at the sides.
            sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(button.X + 3, button.Y + 5, button.Width - 6, button.Height - 12), hover ? new Color(255, 225, 120) : new Color(222, 172, 64));
            // The 0.5 anchors centre the text on the button.
            Utils.DrawBorderString(sb, ":)", new Vector2(button.Center.X, button.Center.Y), Color.White, 0.7f, 0.5f, 0.5f);
        }

        public static void DrawPanel(SpriteBatch sb, Rectangle button)
        {
            if (!Open)
                return;
            Rectangle panel = PanelRect(button);
            if (panel.Contains(Main.mouseX, Main.mouseY))
                Main.LocalPlayer.mouseInterface = true;
            sb.Draw(TextureAssets.MagicPixel.Value, panel, new Color(24, 20, 40) * 0.92f);
            for (int i = 0; i < Emoticons.Length; i++)
            {
                Rectangle cell = Cell(button, i);
                // A cell under the mouse is drawn in the lighter purple, as in the GIF picker's
                // cells.
                sb.Draw(TextureAssets.MagicPixel.Value, cell, cell.Contains(Main.mouseX, Main.mouseY) ? new Color(120, 70, 180) : new Color(60, 50, 90));
                Utils.DrawBorderString(sb, Emoticons[i], new Vector2(cell.Center.X, cell.Center.Y), Color.White, 0.75f, 0.5f, 0.5f);
            }
        }
    }
}
