/*
 * Draws a centred, tabbed hero panel every frame and handles its input: six buttons on the left
 * choose a category, and the right pane shows a chemistry unlock grid, a quest log, lore books,
 * single-player toggles or game tips. The Open methods close other windows and set the shared
 * static state, which is the window flag, the category, the chosen quest, book or tip, and the
 * page numbers. Draw reads that state, tests hover and clicks while it draws, and writes hover
 * indices back for the next frame. Hover found in one frame drives the tick sounds and scale
 * animation of the following frame, so those fields must be compared, stored, reset and set again
 * in that order. The Draw helpers each draw one item, return whether the mouse is over it, and
 * share valuePosition so values and bars can be chained after a row label.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using Terraria.ID;
using Terraria.STW.UI;
using Terraria.STWID;

namespace Terraria.STW
{
    public static class HeroMenu
    {
        /// <summary>
        /// Size in pixels of the inner panel. Draw centres it on screen and derives every panel
        /// edge, button row and icon column from these two values, so changing them moves the whole
        /// layout.
        /// </summary>
        public const int width = 670,
            height = 480;

        /// <summary>
        /// One animated scale per left-hand button, indexed by the button number passed to
        /// DrawLeftSide (0 to 5). Draw keeps each entry between 0.7 and 0.8, and the Open methods
        /// set them to 0 so the first frame clamps them back to their smallest size.
        /// </summary>
        public static float[] leftScale = new float[] { 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f };

        /// <summary>
        /// Scale per right-hand list row. Draw steps entries 0 to 13 each frame and sets them all
        /// to 0 when the category changes; list rows read their entry to fade from gray to white.
        /// </summary>
        public static float[] rightScale = new float[] { 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f };

        /// <summary>
        /// Icon scales for the chemistry grid, indexed [tier - 1][row]: four tiers of twelve rows,
        /// matching the 48 icon slots drawn in category 0.
        /// </summary>
        public static float[][] chemScale = new float[][]
        {
            new float[] { 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f },
            new float[] { 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f },
            new float[] { 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f },
            new float[] { 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f, 0.7f }
        };

        /// <summary>
        /// Index of the left button under the mouse, or -1. It is set while the buttons are drawn
        /// and read at the start of the next Draw for the tick sound and the grow animation.
        /// </summary>
        public static int leftHover = -1;

        /// <summary>
        /// Row under the mouse on the right side, or -1. In the chemistry grid it holds the row
        /// within the tier stored in chemHover.
        /// </summary>
        public static int rightHover = -1;

        /// <summary>
        /// Zero-based tier of the chemistry icon under the mouse, or -1 when no icon is hovered.
        /// </summary>
        public static int chemHover = -1;

        /// <summary>
        /// Value of leftHover from the previous frame; a difference, with a real hover, plays one
        /// tick when the mouse moves onto a new button.
        /// </summary>
        public static int oldLeftHover = -1;

        /// <summary>
        /// Previous-frame copy of rightHover, used the same way as oldLeftHover for right-hand
        /// rows.
        /// </summary>
        public static int oldRightHover = -1;

        /// <summary>
        /// Row held highlighted while the left mouse button stays down. Draw sets it back to -1 on
        /// any frame the button is up, and while it is set it outranks rightHover for scaling and
        /// blocks chemistry icon growth.
        /// </summary>
        public static int rightLock = -1;

        /// <summary>
        /// True only while the mouse is inside the bar that DrawValueBar last drew; Draw clears it
        /// each frame before the right side is drawn.
        /// </summary>
        public static bool inBar = false;

        /// <summary>
        /// Cleared by Draw on every frame where rightLock is -1, so it can only stay set while a
        /// row is locked.
        /// </summary>
        public static bool notBar = false;

        /// <summary>
        /// Suppresses the click tick for a single frame; Draw clears it right after checking it.
        /// </summary>
        public static bool noSound = false;

        /// <summary>
        /// Whole padded frame rectangle saved by Draw so MouseOver, which runs outside Draw, can
        /// test the mouse against it.
        /// </summary>
        private static Rectangle _GUIHover = new Rectangle();

        /// <summary>
        /// Selected right-hand view: 0 chemistry, 1 quests, 2 lore, 3 beta options, 4 game tips.
        /// The left button of the same index is drawn gold.
        /// </summary>
        public static int category = 0;

        /// <summary>
        /// Quest shown in the quest view; None shows the list of quests instead of a log.
        /// </summary>
        public static STWQuestID activeQuest = STWQuestID.None;

        /// <summary>
        /// One-based page of the wrapped quest log text; the page buttons keep it between 1 and the
        /// page count.
        /// </summary>
        public static int questLogPage = 1;

        /// <summary>
        /// Lore topic chosen in the lore view; None shows the topic list.
        /// </summary>
        public static STWLoreID activeLore = STWLoreID.None;

        /// <summary>
        /// Book opened within the chosen lore topic; None shows the topic's book list.
        /// </summary>
        public static STWLoreBookID loreBook = STWLoreBookID.None;

        /// <summary>
        /// One-based page of the open lore book.
        /// </summary>
        public static int loreBookPage = 1;

        /// <summary>
        /// Game tip group: -1 shows the group list, 0 to 2 pick General Gameplay, Combat Skills or
        /// Non-Combat Skills.
        /// </summary>
        public static int gameTipCategory = -1;

        /// <summary>
        /// Tip index within gameTipCategory, or -1 to show that group's list of tips.
        /// </summary>
        public static int gameTip = -1;

        /// <summary>
        /// One-based page of the open game tip.
        /// </summary>
        public static int gameTipPage = 1;

        /// <summary>
        /// Running pen position shared by the row helpers: DrawRightSide puts it at the right edge
        /// of a row label, DrawValue draws there and moves it right, and DrawValueBar moves it left
        /// by the bar width.
        /// </summary>
        public static Vector2 valuePosition = Vector2.Zero;

        /// <summary>
        /// Opens the panel on the chemistry grid with every sub-view cleared.
        /// </summary>
        public static void OpenChem()
        {
            // Open closes other windows, sets category 0 and shrinks the left buttons; the lines
            // after it clear any quest, book or tip left from an earlier visit.
            Open();
            HeroMenu.activeQuest = STWQuestID.None;
            HeroMenu.questLogPage = 1;
            HeroMenu.activeLore = STWLoreID.None;
            HeroMenu.loreBook = STWLoreBookID.None;
            HeroMenu.loreBookPage = 1;
            HeroMenu.gameTipCategory = -1;
            HeroMenu.gameTip = -1;
            HeroMenu.gameTipPage = 1;
            HeroMenu.category = 0;
            Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
        }

        /// <summary>
        /// Opens the panel on the lore topic list, with every sub-view cleared.
        /// </summary>
        public static void OpenLore()
        {
            Open();
            HeroMenu.activeQuest = STWQuestID.None;
            HeroMenu.questLogPage = 1;
            HeroMenu.activeLore = STWLoreID.None;
            HeroMenu.loreBook = STWLoreBookID.None;
            HeroMenu.loreBookPage = 1;
            HeroMenu.gameTipCategory = -1;
            HeroMenu.gameTip = -1;
            HeroMenu.gameTipPage = 1;
            // Set after Open, which sets category 0, so the lore view is what the first frame
            // shows.
            HeroMenu.category = 2;
            Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
        }

        /// <summary>
        /// Opens the panel straight onto one lore book, on its first page. It does its own window
        /// setup rather than calling Open, and leaves the quest and tip fields as they were.
        /// </summary>
        public static void OpenLore(STWLoreID activeLore, STWLoreBookID loreBook)
        {
            // Closes quest chat, the inventory, chest editing and NPC dialogue so they do not draw
            // over or compete with the panel.
            Main.player[Main.myPlayer].questChatOpen = false;
            Main.playerInventory = false;
            Main.editChest = false;
            Main.npcChatText = "";
            Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
            // Setting this flag is what makes the panel draw and MouseOver respond.
            STWGUI.heroMenuWindow = true;
            HeroMenu.category = 2;
            HeroMenu.activeLore = activeLore;
            HeroMenu.loreBook = loreBook;
            HeroMenu.loreBookPage = 1;
            // Zeroed scales are clamped to 0.7 in the next Draw, so the buttons start from their
            // resting size.
            for (int i = 0; i < HeroMenu.leftScale.Length; i++)
            {
                HeroMenu.leftScale[i] = 0f;
            }
        }

        /// <summary>
        /// Opens the panel on one game tip given by group and index, on page 1. A group of -1 lands
        /// on the group list and a tip of -1 on that group's tip list.
        /// </summary>
        public static void OpenGameTip(int gameTipCategory, int gameTip)
        {
            Main.player[Main.myPlayer].questChatOpen = false;
            Main.playerInventory = false;
            Main.editChest = false;
            Main.npcChatText = "";
            Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
            STWGUI.heroMenuWindow = true;
            HeroMenu.category = 4;
            HeroMenu.gameTipCategory = gameTipCategory;
            HeroMenu.gameTip = gameTip;
            HeroMenu.gameTipPage = 1;
            for (int i = 0; i < HeroMenu.leftScale.Length; i++)
            {
                HeroMenu.leftScale[i] = 0f;
            }
        }

        /// <summary>
        /// Opens the panel on the game tip named by an enum value, turning it into a group and
        /// index with GameTipCategory and GameTipPage.
        /// </summary>
        public static void OpenGameTip(STWGameTipID gameTip)
        {
            Main.player[Main.myPlayer].questChatOpen = false;
            Main.playerInventory = false;
            Main.editChest = false;
            Main.npcChatText = "";
            Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
            STWGUI.heroMenuWindow = true;
            HeroMenu.category = 4;
            // A value that the helper does not map gives -1, so the view falls back to the group
            // list instead of a tip page.
            HeroMenu.gameTipCategory = GameTipCategory(gameTip);
            HeroMenu.gameTip = GameTipPage(gameTip);
            HeroMenu.gameTipPage = 1;
            for (int i = 0; i < HeroMenu.leftScale.Length; i++)
            {
                HeroMenu.leftScale[i] = 0f;
            }
        }

        /// <summary>
        /// Shared window setup: closes competing windows, plays the open sound, shows the panel on
        /// the chemistry view and shrinks the left buttons.
        /// </summary>
        public static void Open()
        {
            Main.player[Main.myPlayer].questChatOpen = false;
            Main.playerInventory = false;
            Main.editChest = false;
            Main.npcChatText = "";
            Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
            STWGUI.heroMenuWindow = true;
            // Callers that want another view overwrite category after this call.
            HeroMenu.category = 0;
            for (int i = 0; i < HeroMenu.leftScale.Length; i++)
            {
                HeroMenu.leftScale[i] = 0f;
            }
        }

        /// <summary>
        /// Opens the panel directly on one quest's log, first page, with lore and tip state
        /// cleared.
        /// </summary>
        public static void OpenQuest(STWQuestID questID)
        {
            Open();
            // Category 1 is set here; the left-hand Quest Log button does not set it but leaves
            // the panel for QuestUI.
            HeroMenu.category = 1;
            HeroMenu.activeQuest = questID;
            HeroMenu.questLogPage = 1;
            HeroMenu.activeLore = STWLoreID.None;
            HeroMenu.loreBook = STWLoreBookID.None;
            HeroMenu.loreBookPage = 1;
            HeroMenu.gameTipCategory = -1;
            HeroMenu.gameTip = -1;
            HeroMenu.gameTipPage = 1;
            Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
        }
        /// <summary>
        /// Hides the panel and returns the player to the inventory, doing nothing while Main.setKey
        /// is not -1.
        /// </summary>
        public static void Close()
        {
            // Leaves the panel open while Main.setKey holds a value other than -1; Draw's death
            // path sets it to -1 first so this return cannot block that close.
            if (Main.setKey != -1)
            {
                return;
            }

            // Settings are saved before the flag is cleared, so a change made in the panel is
            // stored even if drawing stops this frame.
            Main.SaveSettings();
            STWGUI.heroMenuWindow = false;
            Main.PlaySound(SoundID.MenuClose, -1, -1, 1);
            // Rebuilds the craftable list before the inventory reopens, which also picks up recipe
            // sets swapped by the beta crafting toggle.
            Recipe.FindRecipes();
            Main.playerInventory = true;
        }

        /// <summary>
        /// Per-frame draw and input for the whole panel. It lays out the frame, animates and
        /// handles the left buttons, resets right-side animation on a category change, then draws
        /// one of five right-hand views and finally the cursor on top.
        /// </summary>
        public static void Draw(Main mainInstance, SpriteBatch sb)
        {
            STWPlayer sp = Main.player[Main.myPlayer];
            // A dead player who is not a ghost closes the panel at once and nothing else is drawn.
            if (sp.dead && !sp.ghost)
            {
                // Cleared first so Close does not return early on its setKey check.
                Main.setKey = -1;
                Close();
                // Close opens the inventory, so it is closed again here for the dead player.
                Main.playerInventory = false;
                return;
            }
            Vector2 MousePosition = new Vector2((float)Main.mouseX, (float)Main.mouseY);
            // Holds only on the frame that both mouse flags are set, which is used as the click
            // for buttons and rows.
            bool LeftRelease = Main.mouseLeft && Main.mouseLeftRelease;
            // Despite the name this is the full screen size; the next lines halve it.
            Vector2 ScreenHalf = new Vector2((float)Main.screenWidth, (float)Main.screenHeight);
            Vector2 VectorSize = new Vector2((float)HeroMenu.width, (float)HeroMenu.height);
            // Top-left of the centred panel; on a 1920 by 1080 screen it is (960 - 335, 540 - 240)
            // = (625, 300).
            Vector2 VectorPos = ScreenHalf / 2 - VectorSize / 2;
            Vector2 Margin = new Vector2(0, 10);
            int Right = 20;
            // Padded frame, 20 px wider on every side: 710 by 520 px for the default size.
            // MouseOver reads this copy.
            HeroMenu._GUIHover = new Rectangle((int)(VectorPos.X - Right), (int)(VectorPos.Y - Right), (int)(VectorSize.X + Right * 2), (int)(VectorSize.Y + Right * 2));
            // Outer backdrop drawn in a dark purple at 68.5% strength, behind both inner panels.
            Utils.DrawInvBG(sb, VectorPos.X - Right, VectorPos.Y - Right, VectorSize.X + Right * 2, VectorSize.Y + Right * 2, new Color(33, 15, 91, 255) * 0.685f);

            // Same rectangle as _GUIHover in a local; the variable is reused later for the other
            // hover boxes.
            Rectangle GUIHover = new Rectangle((int)VectorPos.X - Right, (int)VectorPos.Y - Right, (int)VectorSize.X + Right * 2, (int)VectorSize.Y + Right * 2);
            if (GUIHover.Contains(new Point(Main.mouseX, Main.mouseY)))
            {
                // Marks the mouse as over the interface whenever it is anywhere on the frame.
                sp.mouseInterface = true;
            }

            // Left panel: 10 px in from the left edge, 30 px below the top (Right * 5 / 2 is
            // integer 50, minus 20), about 203 px wide (670 / 3 - 20) and 441 px tall (480 - 60 +
            // 21).
            Utils.DrawInvBG(sb, VectorPos.X + Right / 2, VectorPos.Y + Right * 5 / 2 - 20, VectorSize.X / 3 - Right, VectorSize.Y - Right * 3 + 21, default(Color));
            // Right panel starts one third across the width and is about 428 px wide (446.7 - 30 +
            // 11), sharing the left panel's top and height.
            Utils.DrawInvBG(sb, VectorPos.X + Right / 2 + VectorSize.X / 3, VectorPos.Y + Right * 5 / 2 - 20, VectorSize.X / 3 * 2 - Right * 3 / 2 + 11, VectorSize.Y - Right * 3 + 21, default(Color));

            // Title centred horizontally at the panel's top edge, lifted 10 px by Margin, at 1.5
            // scale.
            Utils.DrawBorderString(sb, "Hero Menu", VectorPos + VectorSize * new Vector2(0.5f, 0f) - Margin, Color.White, 1.5f, 0.5f, 0f, -1);

            // Range and step for the left buttons: a hovered or selected button grows 0.01 per
            // frame from 0.7 to 0.8, so ten frames to full size. The right side replaces these
            // values further down.
            float minScale = 0.7f, maxScale = 0.8f, speedScale = .01f;
            // Compares this frame's incoming hover with last frame's, so the tick sounds once when
            // the mouse lands on a new button and not on every frame it stays.
            if (!HeroMenu.oldLeftHover.Equals(HeroMenu.leftHover) && HeroMenu.leftHover != -1)
            {
                Main.PlaySound(SoundID.MenuTick, -1, -1, 1);
            }

            if (!HeroMenu.oldRightHover.Equals(HeroMenu.rightHover) && HeroMenu.rightHover != -1)
            {
                Main.PlaySound(SoundID.MenuTick, -1, -1, 1);
            }

            // Click tick for right-hand rows, skipped for one frame when noSound is set.
            if (LeftRelease && HeroMenu.rightHover != -1 && !HeroMenu.noSound)
            {
                Main.PlaySound(SoundID.MenuTick, -1, -1, 1);
            }

            // Stored before leftHover is reset below, so the next frame compares against what the
            // mouse was over during this frame.
            HeroMenu.oldLeftHover = HeroMenu.leftHover;
            HeroMenu.oldRightHover = HeroMenu.rightHover;

            HeroMenu.noSound = false;

            // LeftSide
            int n = HeroMenu.leftScale.Length;
            // Left column centre: X at one sixth of the panel width (about 111.7 px in), Y at the
            // left panel's top.
            Vector2 leftAnchor = new Vector2(VectorPos.X + VectorSize.X / 6, VectorPos.Y + Right * 5 / 2 - 20);
            // Spacing computed as 420 / 7 = 60 px, but DrawLeftSide replaces its Y with 61, so
            // buttons sit 61, 122, 183, 244, 305 and 366 px below the anchor.
            Vector2 leftOffset = new Vector2(0, VectorSize.Y - Right * 3) / (n + 1);

            for (int i = 0; i < n; i++)
            {
                // The selected category stays grown even when not hovered, so the current button
                // is always at 0.8 once the animation settles.
                if (HeroMenu.leftHover == i || i == HeroMenu.category)
                {
                    HeroMenu.leftScale[i] += speedScale;
                }
                else
                {
                    HeroMenu.leftScale[i] -= speedScale;
                }

                // Clamps keep the scale in 0.7 to 0.8; after an Open sets 0, the first step gives
                // 0.01 or -0.01 and this raises it to 0.7.
                if (HeroMenu.leftScale[i] < minScale)
                {
                    HeroMenu.leftScale[i] = minScale;
                }

                if (HeroMenu.leftScale[i] > maxScale)
                {
                    HeroMenu.leftScale[i] = maxScale;
                }
            }
            // Cleared before the buttons are drawn; each button that reports the mouse over it
            // sets it again for the next frame.
            HeroMenu.leftHover = -1;

            // Category before any button click this frame, compared after the buttons to decide
            // whether to reset the right-side animation.
            int tempCat = HeroMenu.category;
            // DrawLeftSide returns true when the mouse is over the label; a click on this frame
            // also selects the view.
            if (HeroMenu.DrawLeftSide(sb, "Chemistry", 0, leftAnchor, leftOffset, HeroMenu.leftScale, minScale, maxScale, speedScale))
            {
                HeroMenu.leftHover = 0;
                if (LeftRelease)
                {
                    // Each category button clears every sub-view so the chosen view opens at its
                    // top-level list and page 1.
                    HeroMenu.activeQuest = STWQuestID.None;
                    HeroMenu.questLogPage = 1;
                    HeroMenu.activeLore = STWLoreID.None;
                    HeroMenu.loreBook = STWLoreBookID.None;
                    HeroMenu.loreBookPage = 1;
                    HeroMenu.gameTipCategory = -1;
                    HeroMenu.gameTip = -1;
                    HeroMenu.gameTipPage = 1;
                    HeroMenu.category = 0;
                    Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
                }
            }

            // Hovering and clicking follow the same pattern as the other buttons, but this one
            // leaves the panel.
            if (HeroMenu.DrawLeftSide(sb, "Quest Log", 1, leftAnchor, leftOffset, HeroMenu.leftScale, minScale, maxScale, speedScale))
            {
                HeroMenu.leftHover = 1;
                if (LeftRelease)
                {
                    HeroMenu.activeQuest = STWQuestID.None;
                    HeroMenu.questLogPage = 1;
                    HeroMenu.activeLore = STWLoreID.None;
                    HeroMenu.loreBook = STWLoreBookID.None;
                    HeroMenu.loreBookPage = 1;
                    HeroMenu.gameTipCategory = -1;
                    HeroMenu.gameTip = -1;
                    HeroMenu.gameTipPage = 1;
                    // The panel is closed and QuestUI opened in its place, so category is not
                    // changed here. Close may stay open if Main.setKey is not -1, while
                    // QuestUI.Open still runs.
                    HeroMenu.Close();
                    QuestUI.Open();
                    Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
                }
            }

            // Lore button: index 2 matches category 2, so it is drawn gold while lore is shown.
            if (HeroMenu.DrawLeftSide(sb, "Lore", 2, leftAnchor, leftOffset, HeroMenu.leftScale, minScale, maxScale, speedScale))
            {
                HeroMenu.leftHover = 2;
                if (LeftRelease)
                {
                    HeroMenu.activeQuest = STWQuestID.None;
                    HeroMenu.questLogPage = 1;
                    HeroMenu.activeLore = STWLoreID.None;
                    HeroMenu.loreBook = STWLoreBookID.None;
                    HeroMenu.loreBookPage = 1;
                    HeroMenu.gameTipCategory = -1;
                    HeroMenu.gameTip = -1;
                    HeroMenu.gameTipPage = 1;
                    HeroMenu.category = 2;
                    Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
                }
            }

            // Beta options button, category 3.
            if (HeroMenu.DrawLeftSide(sb, "Beta", 3, leftAnchor, leftOffset, HeroMenu.leftScale, minScale, maxScale, speedScale))
            {
                HeroMenu.leftHover = 3;
                if (LeftRelease)
                {
                    HeroMenu.activeQuest = STWQuestID.None;
                    HeroMenu.questLogPage = 1;
                    HeroMenu.activeLore = STWLoreID.None;
                    HeroMenu.loreBook = STWLoreBookID.None;
                    HeroMenu.loreBookPage = 1;
                    HeroMenu.gameTipCategory = -1;
                    HeroMenu.gameTip = -1;
                    HeroMenu.gameTipPage = 1;
                    HeroMenu.category = 3;
                    Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
                }
            }
            // Game tips button, category 4.
            if (HeroMenu.DrawLeftSide(sb, "Game Tips", 4, leftAnchor, leftOffset, HeroMenu.leftScale, minScale, maxScale, speedScale))
            {
                HeroMenu.leftHover = 4;
                if (LeftRelease)
                {
                    HeroMenu.activeQuest = STWQuestID.None;
                    HeroMenu.questLogPage = 1;
                    HeroMenu.activeLore = STWLoreID.None;
                    HeroMenu.loreBook = STWLoreBookID.None;
                    HeroMenu.loreBookPage = 1;
                    HeroMenu.gameTipCategory = -1;
                    HeroMenu.gameTip = -1;
                    HeroMenu.gameTipPage = 1;
                    HeroMenu.category = 4;
                    Main.PlaySound(SoundID.MenuOpen, -1, -1, 1);
                }
            }

            // Sixth button, labelled from the language table; a click clears sub-views and closes
            // the panel, with the close sound from Close.
            if (HeroMenu.DrawLeftSide(sb, Lang.menu[118], 5, leftAnchor, leftOffset, HeroMenu.leftScale, minScale, maxScale, speedScale))
            {
                HeroMenu.leftHover = 5;
                if (LeftRelease)
                {
                    HeroMenu.activeQuest = STWQuestID.None;
                    HeroMenu.questLogPage = 1;
                    HeroMenu.activeLore = STWLoreID.None;
                    HeroMenu.loreBook = STWLoreBookID.None;
                    HeroMenu.loreBookPage = 1;
                    HeroMenu.gameTipCategory = -1;
                    HeroMenu.gameTip = -1;
                    HeroMenu.gameTipPage = 1;
                    HeroMenu.Close();
                }
            }
            // end of LeftSide

            if (tempCat != HeroMenu.category)
            {
                // Zeroes right-side scales when a click changed the category. The clamps below
                // raise them back to the minimum on this same frame, so rows return to their
                // unhovered look instead of keeping the old view's highlight.
                for (int i = 0; i < HeroMenu.rightScale.Length; i++)
                {
                    HeroMenu.rightScale[i] = 0f;
                }

                for (int j = 0; j < HeroMenu.chemScale.Length; j++)
                {
                    for (int i = 0; i < HeroMenu.chemScale[j].Length; i++)
                    {
                        HeroMenu.chemScale[j][i] = 0f;
                    }
                }
            }

            // RightSide
            int rowCount = 0;

            // rowCount is the number of right-hand rows used for spacing: 12 chemistry icons per
            // tier, or 8 rows for the text lists.
            switch (HeroMenu.category)
            {
                // Every view uses a right-side scale range of 1 to 1.001 with a 0.001 step; only
                // rowCount differs.
                case 0: // Chemistry
                {
                    rowCount = 12;
                    // The range is 0.001 wide and the step is 0.001, so a row's colour fraction
                    // moves from 0 to about 1 in a frame and hovered rows turn white almost at
                    // once while the drawn size stays about 1.
                    minScale = 1f;
                    maxScale = 1.001f;
                    speedScale = .001f;
                    break;
                }

                case 1: // Quests
                {
                    rowCount = 8;
                    minScale = 1f;
                    maxScale = 1.001f;
                    speedScale = .001f;
                    break;
                }

                case 2: // Lore
                {
                    rowCount = 8;
                    minScale = 1f;
                    maxScale = 1.001f;
                    speedScale = .001f;
                    break;
                }

                case 3: // Beta
                {
                    rowCount = 8;
                    minScale = 1f;
                    maxScale = 1.001f;
                    speedScale = .001f;
                    break;
                }

                case 4: // Game Tips
                {
                    rowCount = 8;
                    minScale = 1f;
                    maxScale = 1.001f;
                    speedScale = .001f;
                    break;
                }

            }
            // Right column centre: three quarters across the panel (about 502.5 px) and 60 px
            // below its top; each view shifts X left from here.
            Vector2 rightAnchor = new Vector2(VectorPos.X + VectorSize.X * 3 / 4, VectorPos.Y + Right * 5 / 2 + 10);
            // Row spacing divides the usable 420 px height into rowCount + 1 gaps: about 32.3 px
            // for chemistry and about 46.7 px for the lists.
            Vector2 rightOffset = new Vector2(0, VectorSize.Y - Right * 3) / (rowCount + 1);

            // Steps all 14 entries of rightScale. A locked row wins; the hovered row only grows
            // when nothing is locked.
            for (int i = 0; i < 14; i++)
            {
                if (HeroMenu.rightLock == i || (HeroMenu.rightHover == i && HeroMenu.rightLock == -1))
                {
                    HeroMenu.rightScale[i] += speedScale;
                }
                else
                {
                    HeroMenu.rightScale[i] -= speedScale;
                }

                // Clamped to the right-side range, which also lifts entries zeroed on a category
                // change.
                if (HeroMenu.rightScale[i] < minScale)
                {
                    HeroMenu.rightScale[i] = minScale;
                }

                if (HeroMenu.rightScale[i] > maxScale)
                {
                    HeroMenu.rightScale[i] = maxScale;
                }
            }

            // Chemistry icons grow only when their tier and row both match the hover and no row is
            // locked; every other icon shrinks toward the minimum.
            for (int j = 0; j < HeroMenu.chemScale.Length; j++)
            {
                for (int i = 0; i < HeroMenu.chemScale[j].Length; i++)
                {
                    if (HeroMenu.chemHover == j && HeroMenu.rightHover == i && HeroMenu.rightLock == -1)
                    {
                        HeroMenu.chemScale[j][i] += speedScale;
                    }
                    else
                    {
                        HeroMenu.chemScale[j][i] -= speedScale;
                    }

                    if (HeroMenu.chemScale[j][i] < minScale)
                    {
                        HeroMenu.chemScale[j][i] = minScale;
                    }

                    if (HeroMenu.chemScale[j][i] > maxScale)
                    {
                        HeroMenu.chemScale[j][i] = maxScale;
                    }
                }
            }

            // Hover values are cleared here and set again by whichever row or icon the mouse is
            // over while drawing below, for the next frame's sounds and scaling.
            inBar = false;
            HeroMenu.chemHover = -1;
            HeroMenu.rightHover = -1;

            // A lock lasts only while the left mouse button is held.
            if (!Main.mouseLeft)
            {
                HeroMenu.rightLock = -1;
            }

            if (HeroMenu.rightLock == -1)
            {
                notBar = false;
            }

            // Chemistry view: four tier columns of twelve icons, the unlock points line, and
            // click-to-learn handling.
            if (HeroMenu.category == 0)
            {
                float width = VectorSize.X / 3 * 2 - Right * 3 / 2 + 11;
                // Moves the first icon column 200 px left, so the four columns at 100 px spacing
                // sit at about 302.5, 402.5, 502.5 and 602.5 px from the panel's left edge.
                rightAnchor.X -= 200;
                Color Green = new Color(200, 200, 200, 200);
                Vector2 rightText = rightAnchor;
                rightText.Y -= 20;
                // Tier labels start 20 px above and 12 px left of the first column's anchor.
                rightText.X -= 12;

                Utils.DrawBorderString(sb, "Tier 1:", rightText, Color.White, 1f, 0.5f, 0f, -1);

                // The 100 px step matches the (i - 1) * 100 shift in DrawChemistryIcon, keeping
                // each label over its column.
                rightText.X += 100;

                Utils.DrawBorderString(sb, "Tier 2:", rightText, Color.White, 1f, 0.5f, 0f, -1);

                rightText.X += 100;

                Utils.DrawBorderString(sb, "Tier 3:", rightText, Color.White, 1f, 0.5f, 0f, -1);

                rightText.X += 100;

                Utils.DrawBorderString(sb, "Tier 4:", rightText, Color.White, 1f, 0.5f, 0f, -1);

                // Moves the text to the bottom of the column: 480 - 60 - 10 = 410 px lower.
                rightText.Y += VectorSize.Y - Right * 3 - 10;
                rightText.X -= 10;

                string pointsText = "Unlock Points: " + sp.potionUnlockPoints;

                Utils.DrawBorderString(sb, pointsText, rightText, Color.White, 1f, 0.5f, 0f, -1);

                // Hover box for the points line: 145 by 19 px starting 72 px left of its centre,
                // roughly covering the centred text.
                GUIHover = new Rectangle((int)rightText.X - 72, (int)rightText.Y, 145, 19);

                if (GUIHover.Contains(new Point(Main.mouseX, Main.mouseY)))
                {
                    string nextPointText;

                    // Shows the next chemistry level that gives a point, or a hint when chemistry
                    // is still locked.
                    if (sp.chemistryUnlocked)
                    {
                        int lvl = sp.chemistryLvl;
                        nextPointText = "Next Point earned at Chemistry lvl: ";
                        // Levels 47 to 52 point to 50 or 53: 47, 48 and 49 all give 50, and 50, 51
                        // and 52 all give 53. Elsewhere the result is the next odd level above: 10
                        // gives 11, 11 gives 13.
                        if (lvl >= 47 && lvl <= 52)
                        {
                            switch (lvl)
                            {
                                case 47:
                                case 50:
                                    lvl += 3;
                                    break;
                                case 48:
                                case 51:
                                    lvl += 2;
                                    break;
                                case 49:
                                case 52:
                                    lvl += 1;
                                    break;
                            }
                        }
                        else if (lvl % 2 == 0)
                        {
                            lvl += 1;
                        }
                        else
                        {
                            lvl += 2;
                        }

                        nextPointText += lvl;
                    }
                    else
                    {
                        nextPointText = "Speak to the Guide to unlock your first potions.";
                    }

                    // Tooltip text is handed to the GUI helper instead of drawn here.
                    STWGUI.setMouseText(nextPointText, mainInstance);
                }

                // Draws tiers 4 down to 1 and rows 11 down to 0. When hit boxes overlap, the last
                // match in this order sets the hover, which favours lower tiers and lower rows.
                for (int i = 4; i >= 1; i--)
                {
                    for (int j = rowCount - 1; j >= 0; j--)
                    {
                        // Flat slot index, row plus twelve per earlier tier: tier 3 row 5 gives 5
                        // + 24 = 29. The same index picks the texture, the tooltip and the potion
                        // ID below.
                        Texture2D chemIcon = Main.chemistryIconTexture[j + (i - 1) * 12];

                        // The colour fraction comes from this icon's scale within the current
                        // range; DrawChemistryIcon ignores the scale argument and forces full
                        // colour for learned recipes.
                        if (HeroMenu.DrawChemistryIcon(sb, chemIcon, i, j, rightAnchor, rightOffset, HeroMenu.chemScale[i - 1][j], (HeroMenu.chemScale[i - 1][j] - minScale) / (maxScale - minScale), default(Color)))
                        {
                            // Stored zero-based to index chemScale, while i itself counts tiers
                            // from 1.
                            HeroMenu.chemHover = i - 1;
                            HeroMenu.rightHover = j;
                            // Base tooltip for the slot, with a status line appended below.
                            String potionTooltip = STWLang.chemToolTip[j + (i - 1) * 12];

                            // Learned recipes only show a status line and take no click.
                            if (sp.t1PotUnlocked[i - 1][j])
                            {
                                potionTooltip += "\nPotion Recipe Learned";
                            }
                            else if (i == 1 || sp.canUnlockPotion(i))
                            {
                                // Tier 1 can always be learned; higher tiers depend on
                                // canUnlockPotion for that tier.
                                potionTooltip += "\nClick To Learn Recipe";
                                // The click is read directly from the mouse flags, so it only
                                // counts while this icon is hovered.
                                if (Main.mouseLeftRelease && Main.mouseLeft)
                                {
                                    // Without points the click does nothing even though the
                                    // tooltip still offers it.
                                    if (sp.potionUnlockPoints > 0)
                                    {
                                        short potionID = 0;
                                        // The point is spent and the slot marked before the potion
                                        // ID is looked up.
                                        sp.potionUnlockPoints--;
                                        sp.t1PotUnlocked[i - 1][j] = true;
                                        // This switch covers every flat slot from 0 to 47. A new
                                        // icon slot needs its own case here, or potionID stays 0
                                        // and that entry is what gets marked and sent.
                                        switch (j + (i - 1) * 12)
                                        {
                                            case 0:
                                                potionID = 3816;
                                                break;
                                            case 1:
                                                potionID = 3819;
                                                break;
                                            case 2:
                                                potionID = 3822;
                                                break;
                                            case 3:
                                                potionID = 3825;
                                                break;
                                            case 4:
                                                potionID = 3828;
                                                break;
                                            case 5:
                                                potionID = 3831;
                                                break;
                                            case 6:
                                                potionID = 3834;
                                                break;
                                            case 7:
                                                potionID = 3837;
                                                break;
                                            case 8:
                                                potionID = 3840;
                                                break;
                                            case 9:
                                                potionID = 3843;
                                                break;
                                            case 10:
                                                potionID = 3846;
                                                break;
                                            case 11:
                                                potionID = 3849;
                                                break;
                                            case 12:
                                                potionID = 2344;
                                                break;
                                            case 13:
                                                potionID = 303;
                                                break;
                                            case 14:
                                                potionID = 2346;
                                                break;
                                            case 15:
                                                potionID = 292;
                                                break;
                                            case 16:
                                                potionID = 2345;
                                                break;
                                            case 17:
                                                potionID = 294;
                                                break;
                                            case 18:
                                                potionID = 293;
                                                break;
                                            case 19:
                                                potionID = 2347;
                                                break;
                                            case 20:
                                                potionID = 289;
                                                break;
                                            case 21:
                                                potionID = 290;
                                                break;
                                            case 22:
                                                potionID = 2359;
                                                break;
                                            case 23:
                                                potionID = 2349;
                                                break;
                                            case 24:
                                                potionID = 3817;
                                                break;
                                            case 25:
                                                potionID = 3820;
                                                break;
                                            case 26:
                                                potionID = 3823;
                                                break;
                                            case 27:
                                                potionID = 3826;
                                                break;
                                            case 28:
                                                potionID = 3829;
                                                break;
                                            case 29:
                                                potionID = 3832;
                                                break;
                                            case 30:
                                                potionID = 3835;
                                                break;
                                            case 31:
                                                potionID = 3838;
                                                break;
                                            case 32:
                                                potionID = 3841;
                                                break;
                                            case 33:
                                                potionID = 3844;
                                                break;
                                            case 34:
                                                potionID = 3847;
                                                break;
                                            case 35:
                                                potionID = 3850;
                                                break;
                                            case 36:
                                                potionID = 3818;
                                                break;
                                            case 37:
                                                potionID = 3821;
                                                break;
                                            case 38:
                                                potionID = 3824;
                                                break;
                                            case 39:
                                                potionID = 3827;
                                                break;
                                            case 40:
                                                potionID = 3830;
                                                break;
                                            case 41:
                                                potionID = 3833;
                                                break;
                                            case 42:
                                                potionID = 3836;
                                                break;
                                            case 43:
                                                potionID = 3839;
                                                break;
                                            case 44:
                                                potionID = 3842;
                                                break;
                                            case 45:
                                                potionID = 3845;
                                                break;
                                            case 46:
                                                potionID = 3848;
                                                break;
                                            case 47:
                                                potionID = 3851;
                                                break;
                                        }

                                        // Marks the potion as unlocked in the player's ID-keyed
                                        // map, updates its experience entry, then sends message 67
                                        // with the potion ID as its numeric argument.
                                        sp.potionUnlockedMap[potionID] = true;
                                        sp.updatePotionXPMap(potionID);
                                        NetMessage.SendData(67, -1, -1, "", -1, (int)potionID);
                                    }
                                }
                            }
                            else
                            {
                                // Names the previous tier: a locked tier 3 icon says "Unlock all
                                // Tier 2 potions".
                                potionTooltip += "\nUnlock all Tier " + (i - 1) + " potions to unlock this tier";
                            }

                            // Set inside the hover branch, so only the hovered icon's tooltip is
                            // shown.
                            STWGUI.setMouseText(potionTooltip, mainInstance);
                        }
                    }
                }
            }

            // Quest view: a list of six quests, or the paged log of the chosen one.
            if (HeroMenu.category == 1)
            {
                // rightText sits 20 px above the shifted anchor for titles; rightDown is placed
                // 385 px below it (420 - 35) for the page controls.
                rightAnchor.X -= 50;
                Vector2 rightText = rightAnchor;
                Vector2 rightDown = rightAnchor;
                rightText.Y -= 20;
                rightDown.X -= 12;
                rightDown.Y += VectorSize.Y - Right * 3 - 35;
                // List mode: each row's index i picks both its scale entry and its row position,
                // and a click selects the quest.
                if (HeroMenu.activeQuest == STWQuestID.None)
                {
                    Utils.DrawBorderString(sb, "Quests", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    int i = 0;
                    // Row text is centred at the anchor plus (1 + i) row spacings, about 46.7 px
                    // each in this view.
                    if (HeroMenu.DrawRightSide(sb, "A Dryad's Distress", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeQuest = STWQuestID.DryadsDistress;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, "Frozen Mirror on the Wall", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeQuest = STWQuestID.FrozenMirror;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, "Miki's Delivery Service", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeQuest = STWQuestID.MikisDeliveryService;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, "Minecart Madness", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeQuest = STWQuestID.MinecartMadness;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, "Mushroom Picking", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeQuest = STWQuestID.MushroomPicking;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, "The Temple of Ra", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeQuest = STWQuestID.TempleOfRa;
                        }
                    }
                }
                else if (HeroMenu.activeQuest >= 0)
                {
                    // Text shade leans two parts on the pulsing mouse text value to one part
                    // white: a value of 200 gives (400 + 255) / 3 = 218.
                    int shade = ((Main.mouseTextColor * 2) + 255) / 3;
                    Color mouseTextColor = new Color(shade, shade, shade, shade);
                    Vector2 rightText2 = rightText;
                    // Log text starts 175 px left of the title centre and 40 px below it, leaving
                    // room for 12 lines at 30 px.
                    rightText2.X -= 175;
                    rightText2.Y += 40;
                    // Title matching the selected quest; a value not named here draws no title.
                    if (HeroMenu.activeQuest == STWQuestID.MushroomPicking)
                    {
                        Utils.DrawBorderString(sb, "Mushroom Picking", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    }
                    else if (HeroMenu.activeQuest == STWQuestID.FrozenMirror)
                    {
                        Utils.DrawBorderString(sb, "Frozen Mirror on the Wall", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    }
                    else if (HeroMenu.activeQuest == STWQuestID.MinecartMadness)
                    {
                        Utils.DrawBorderString(sb, "Minecart Madness", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    }
                    else if (HeroMenu.activeQuest == STWQuestID.MikisDeliveryService)
                    {
                        Utils.DrawBorderString(sb, "Miki's Delivery Service", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    }
                    else if (HeroMenu.activeQuest == STWQuestID.DryadsDistress)
                    {
                        Utils.DrawBorderString(sb, "A Dryad's Distress", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    }
                    else if (HeroMenu.activeQuest == STWQuestID.TempleOfRa)
                    {
                        Utils.DrawBorderString(sb, "The Temple of Ra", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    }
                    // The log text is drawn only when the player has a status for this quest;
                    // otherwise only the title shows.
                    if (sp.questStatusMap.TryGetValue(HeroMenu.activeQuest, out short questStatus))
                    {
                        int maxPages = 1;
                        // Text depends on the quest and its current status, so the log changes as
                        // the quest advances.
                        string Base = STWLang.getQuestLogText(HeroMenu.activeQuest, questStatus, false);
                        // Wraps at 360 px with up to 150 lines; lineAmount comes back as the index
                        // of the last line.
                        string[] lineArray = Utils.WordwrapString(Base, Main.fontMouseText, 360, 150, out int lineAmount);
                        // Twelve lines per page, rounded up: 25 lines make 3 pages. lineAmount is
                        // the last line's index, so one is added to get the line count.
                        maxPages = (int)Math.Ceiling((lineAmount + 1) / 12f);
                        // DrawBorderString returns the drawn size, which sizes the hover box
                        // around the "page/total" text.
                        Vector2 pageTxt = Utils.DrawBorderString(sb, HeroMenu.questLogPage + "/" + maxPages, rightDown, Color.White, 1f, 0.5f, 0f, -1);
                        // Box centred on the text with a few pixels of padding and a 10 px
                        // downward shift.
                        GUIHover = new Rectangle((int)rightDown.X - (int)pageTxt.X / 2 - 3, (int)rightDown.Y - (int)pageTxt.Y / 2 + 10, (int)pageTxt.X + 5, (int)pageTxt.Y + 3);
                        if (GUIHover.Contains(new Point(Main.mouseX, Main.mouseY)))
                        {
                            STWGUI.setMouseText("Page " + HeroMenu.questLogPage + " of " + maxPages, mainInstance);
                        }

                        // Previous Page is offered only past page 1, so a click here cannot go
                        // below page 1.
                        if (maxPages > 1 && HeroMenu.questLogPage > 1)
                        {
                            // Shifted 145 px left to draw the button, then shifted back so Next
                            // Page is placed from the same centre.
                            rightDown.X -= 145;
                            Vector2 textSize = Utils.DrawBorderString(sb, "Previous Page", rightDown, Color.White, 1f, 0.5f, 0f, -1);
                            Rectangle GUIHoverLeft = new Rectangle((int)rightDown.X - (int)textSize.X / 2 - 3, (int)rightDown.Y - (int)textSize.Y / 2 + 10, (int)textSize.X + 5, (int)textSize.Y + 3);
                            if (GUIHoverLeft.Contains(new Point(Main.mouseX, Main.mouseY)))
                            {
                                STWGUI.setMouseText("Click to go to Page " + (HeroMenu.questLogPage - 1), mainInstance);
                                if (Main.mouseLeftRelease && Main.mouseLeft)
                                {
                                    // The page changes during drawing, so the lines drawn below
                                    // already use the new page.
                                    HeroMenu.questLogPage--;
                                }
                            }

                            rightDown.X += 145;
                        }

                        // Next Page is shown until the last page, which keeps the page from going
                        // past maxPages by this button.
                        if (maxPages > 1 && HeroMenu.questLogPage >= 0 && HeroMenu.questLogPage != maxPages)
                        {
                            // Placed 170 px right of the page indicator and moved back afterwards.
                            rightDown.X += 170;
                            Vector2 textSize = Utils.DrawBorderString(sb, "Next Page", rightDown, Color.White, 1f, 0.5f, 0f, -1);
                            Rectangle GUIHoverLeft = new Rectangle((int)rightDown.X - (int)textSize.X / 2 - 3, (int)rightDown.Y - (int)textSize.Y / 2 + 10, (int)textSize.X + 5, (int)textSize.Y + 3);
                            if (GUIHoverLeft.Contains(new Point(Main.mouseX, Main.mouseY)))
                            {
                                STWGUI.setMouseText("Click to go to Page " + (HeroMenu.questLogPage + 1), mainInstance);
                                if (Main.mouseLeftRelease && Main.mouseLeft)
                                {
                                    HeroMenu.questLogPage++;
                                }
                            }

                            rightDown.X -= 170;
                        }

                        // Start index is 12 * (page - 1), found by adding 12 once per page
                        // starting from -12: page 3 gives 24. The page must be at least 1 for this
                        // loop to end.
                        int firstLine = -12;
                        for (int pagesLeft = HeroMenu.questLogPage; pagesLeft != 0; pagesLeft--)
                        {
                            firstLine += 12;
                        }

                        // Once a page's first line is skipped as blank, every later line on that
                        // page moves up 30 px to close the gap.
                        bool endLine = false;
                        // Draws at most 12 lines, stopping early after lineAmount on the last
                        // page.
                        for (int i = firstLine; i <= lineAmount && i < firstLine + 12; i++)
                        {
                            // Lines are 30 px apart, so a full page spans 360 px.
                            int dist = (i - firstLine) * 30;
                            if (endLine)
                            {
                                dist -= 30;
                            }

                            // Only the first line of a page is checked, so a blank " \n" line is
                            // dropped from the top of a page and kept elsewhere.
                            if (i == 0 || i % 12 == 0)
                            {
                                if (lineArray[i] == " \n")
                                {
                                    endLine = true;
                                    continue;
                                }
                            }

                            // Drawn with a black outline at the pulsing shade from above.
                            Utils.DrawBorderStringFourWay(sb, Main.fontMouseText, lineArray[i], rightText2.X, rightText2.Y + dist, mouseTextColor, Color.Black, Vector2.Zero, 1f);
                        }
                    }
                }
            }
            else if (HeroMenu.category == 2) // Lore
            {
                // Lore view: topic list, then a topic's book list, then a book's paged text.
                rightAnchor.X -= 50;
                Vector2 rightText = rightAnchor;
                Vector2 rightDown = rightAnchor;
                rightText.Y -= 20;
                rightDown.X -= 12;
                rightDown.Y += VectorSize.Y - Right * 3 - 35;
                // Topic list of three rows, named through STWLang; a click sets activeLore and
                // leaves loreBook at None.
                if (HeroMenu.activeLore == STWLoreID.None)
                {
                    Utils.DrawBorderString(sb, "Lore", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    int i = 0;
                    if (HeroMenu.DrawRightSide(sb, STWLang.GetLoreName(STWLoreID.Corruption), i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeLore = STWLoreID.Corruption;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, STWLang.GetLoreName(STWLoreID.TheIceQueen), i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeLore = STWLoreID.TheIceQueen;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, STWLang.GetLoreName(STWLoreID.Ra), i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.activeLore = STWLoreID.Ra;
                        }
                    }
                }
                else
                {
                    // Corruption topic: its book entry depends on quest progress, and at most one
                    // book is listed.
                    if (HeroMenu.activeLore == STWLoreID.Corruption && HeroMenu.loreBook == STWLoreBookID.None)
                    {
                        Utils.DrawBorderString(sb, STWLang.GetLoreName(STWLoreID.Corruption), rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        int i = 0;
                        // Read with the indexer rather than TryGetValue, so this path expects the
                        // player to hold a status for this quest.
                        short dryadStatus = sp.questStatusMap[STWQuestID.DryadsDistress];
                        // Third data value of the tutorial quest, compared against 1 below.
                        int erenStatus = (int)sp.questDataMap[STWQuestID.TutorialTroubles][2];
                        int captainsLogCount = sp.FindItem(4121);
                        // The Captain's Log entry needs that value to be 1 and FindItem(4121) to
                        // return -1; when it shows, Elysia's Notes is not offered on the same
                        // frame.
                        if (erenStatus == 1 && captainsLogCount == -1)
                        {
                            if (HeroMenu.DrawRightSide(sb, STWLang.GetLoreBookName(STWLoreBookID.CaptainsLog), i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                            {
                                HeroMenu.rightHover = i;
                                if (LeftRelease)
                                {
                                    HeroMenu.loreBook = STWLoreBookID.CaptainsLog;
                                }
                            }
                        }
                        else if (dryadStatus >= 10)
                        {
                            // Elysia's Notes is offered once the Dryad quest status reaches 10,
                            // provided the Captain's Log case above did not apply.
                            if (HeroMenu.DrawRightSide(sb, STWLang.GetLoreBookName(STWLoreBookID.ElysiasNotes), i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                            {
                                HeroMenu.rightHover = i;
                                if (LeftRelease)
                                {
                                    HeroMenu.loreBook = STWLoreBookID.ElysiasNotes;
                                }
                            }
                        }
                        else
                        {
                            // Message is drawn 40 px lower and rightText restored, so the detail
                            // section below still starts from the title line.
                            rightText.Y += 40;
                            Utils.DrawBorderString(sb, "You have not found any Lore yet.", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                            rightText.Y -= 40;
                        }
                    }
                    else if (HeroMenu.activeLore == STWLoreID.TheIceQueen && HeroMenu.loreBook == STWLoreBookID.None)
                    {
                        Utils.DrawBorderString(sb, STWLang.GetLoreName(STWLoreID.TheIceQueen), rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        int i = 0;
                        // Sixth data value of the Frozen Mirror quest; 1 makes the Merchant's
                        // Diary available.
                        int merchantStatus = (int)sp.questDataMap[STWQuestID.FrozenMirror][5];
                        if (merchantStatus == 1)
                        {
                            if (HeroMenu.DrawRightSide(sb, STWLang.GetLoreBookName(STWLoreBookID.MerchantsDiary), i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                            {
                                HeroMenu.rightHover = i;
                                if (LeftRelease)
                                {
                                    HeroMenu.loreBook = STWLoreBookID.MerchantsDiary;
                                }
                            }
                        }
                        else
                        {
                            rightText.Y += 40;
                            Utils.DrawBorderString(sb, "You have not found any Lore yet.", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                            rightText.Y -= 40;
                        }
                    }
                    else if (HeroMenu.activeLore == STWLoreID.Ra && HeroMenu.loreBook == STWLoreBookID.None)
                    {
                        Utils.DrawBorderString(sb, STWLang.GetLoreName(STWLoreID.Ra), rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        int i = 0;
                        // Without a Temple of Ra status entry, neither the book nor the "not
                        // found" message appears, only the topic title.
                        if (sp.questStatusMap.TryGetValue(STWQuestID.TempleOfRa, out short raStatus))
                        {
                            // The book unlocks only at the quest's completed stage.
                            if (raStatus == Quest.CompletedStage)
                            {
                                if (HeroMenu.DrawRightSide(sb, STWLang.GetLoreBookName(STWLoreBookID.TheTempleOfRa), i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                                {
                                    HeroMenu.rightHover = i;
                                    if (LeftRelease)
                                    {
                                        HeroMenu.loreBook = STWLoreBookID.TheTempleOfRa;
                                    }
                                }
                            }
                            else
                            {
                                rightText.Y += 40;
                                Utils.DrawBorderString(sb, "You have not found any Lore yet.", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                                rightText.Y -= 40;
                            }
                        }
                    }

                    // Same text shade and column as the quest log.
                    int shade = ((Main.mouseTextColor * 2) + 255) / 3;
                    Color mouseTextColor = new Color(shade, shade, shade, shade);
                    Vector2 rightText2 = rightText;
                    rightText2.X -= 175;
                    rightText2.Y += 40;
                    // Book title drawn in place of the topic title once a book is open.
                    if (HeroMenu.activeLore == STWLoreID.Corruption && HeroMenu.loreBook != STWLoreBookID.None)
                    {
                        if (HeroMenu.loreBook == STWLoreBookID.ElysiasNotes)
                        {
                            Utils.DrawBorderString(sb, STWLang.GetLoreBookName(STWLoreBookID.ElysiasNotes), rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.loreBook == STWLoreBookID.CaptainsLog)
                        {
                            Utils.DrawBorderString(sb, STWLang.GetLoreBookName(STWLoreBookID.CaptainsLog), rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                    }
                    else if (HeroMenu.activeLore == STWLoreID.TheIceQueen && HeroMenu.loreBook != STWLoreBookID.None)
                    {
                        if (HeroMenu.loreBook == STWLoreBookID.MerchantsDiary)
                        {
                            Utils.DrawBorderString(sb, STWLang.GetLoreBookName(STWLoreBookID.MerchantsDiary), rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                    }
                    else if (HeroMenu.activeLore == STWLoreID.Ra && HeroMenu.loreBook != STWLoreBookID.None)
                    {
                        if (HeroMenu.loreBook == STWLoreBookID.TheTempleOfRa)
                        {
                            Utils.DrawBorderString(sb, STWLang.GetLoreBookName(STWLoreBookID.TheTempleOfRa), rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                    }

                    // Paging and line drawing follow the quest log rules: 12 lines per page,
                    // 1-based page, blank first line skipped.
                    if (HeroMenu.activeLore != STWLoreID.None && HeroMenu.loreBook != STWLoreBookID.None)
                    {
                        int maxPages = 1;
                        // Text is chosen by topic and book together.
                        string Base = STWLang.GetLoreBookText(HeroMenu.activeLore, HeroMenu.loreBook);
                        string[] lineArray = Utils.WordwrapString(Base, Main.fontMouseText, 360, 150, out int lineAmount);
                        // Page count rounded up: 13 lines (lineAmount 12) make 2 pages.
                        maxPages = (int)Math.Ceiling((lineAmount + 1) / 12f);
                        Vector2 pageTxt = Utils.DrawBorderString(sb, HeroMenu.loreBookPage + "/" + maxPages, rightDown, Color.White, 1f, 0.5f, 0f, -1);
                        GUIHover = new Rectangle((int)rightDown.X - (int)pageTxt.X / 2 - 3, (int)rightDown.Y - (int)pageTxt.Y / 2 + 10, (int)pageTxt.X + 5, (int)pageTxt.Y + 3);
                        if (GUIHover.Contains(new Point(Main.mouseX, Main.mouseY)))
                        {
                            STWGUI.setMouseText("Page " + HeroMenu.loreBookPage + " of " + maxPages, mainInstance);
                        }

                        // Previous and Next keep loreBookPage between 1 and maxPages, as in the
                        // quest log.
                        if (maxPages > 1 && HeroMenu.loreBookPage > 1)
                        {
                            rightDown.X -= 145;
                            Vector2 textSize = Utils.DrawBorderString(sb, "Previous Page", rightDown, Color.White, 1f, 0.5f, 0f, -1);
                            Rectangle GUIHoverLeft = new Rectangle((int)rightDown.X - (int)textSize.X / 2 - 3, (int)rightDown.Y - (int)textSize.Y / 2 + 10, (int)textSize.X + 5, (int)textSize.Y + 3);
                            if (GUIHoverLeft.Contains(new Point(Main.mouseX, Main.mouseY)))
                            {
                                STWGUI.setMouseText("Click to go to Page " + (HeroMenu.loreBookPage - 1), mainInstance);
                                if (Main.mouseLeftRelease && Main.mouseLeft)
                                {
                                    HeroMenu.loreBookPage--;
                                }
                            }

                            rightDown.X += 145;
                        }

                        if (maxPages > 1 && HeroMenu.loreBookPage >= 0 && HeroMenu.loreBookPage != maxPages)
                        {
                            rightDown.X += 170;
                            Vector2 textSize = Utils.DrawBorderString(sb, "Next Page", rightDown, Color.White, 1f, 0.5f, 0f, -1);
                            Rectangle GUIHoverLeft = new Rectangle((int)rightDown.X - (int)textSize.X / 2 - 3, (int)rightDown.Y - (int)textSize.Y / 2 + 10, (int)textSize.X + 5, (int)textSize.Y + 3);
                            if (GUIHoverLeft.Contains(new Point(Main.mouseX, Main.mouseY)))
                            {
                                STWGUI.setMouseText("Click to go to Page " + (HeroMenu.loreBookPage + 1), mainInstance);
                                if (Main.mouseLeftRelease && Main.mouseLeft)
                                {
                                    HeroMenu.loreBookPage++;
                                }
                            }

                            rightDown.X -= 170;
                        }

                        int firstLine = -12;
                        for (int pagesLeft = HeroMenu.loreBookPage; pagesLeft != 0; pagesLeft--)
                        {
                            firstLine += 12;
                        }

                        bool endLine = false;
                        for (int i = firstLine; i <= lineAmount && i < firstLine + 12; i++)
                        {
                            int dist = (i - firstLine) * 30;
                            if (endLine)
                            {
                                dist -= 30;
                            }

                            // Blank first-line check per page, as in the quest log.
                            if (i == 0 || i % 12 == 0)
                            {
                                if (lineArray[i] == " \n")
                                {
                                    endLine = true;
                                    continue;
                                }
                            }

                            Utils.DrawBorderStringFourWay(sb, Main.fontMouseText, lineArray[i], rightText2.X, rightText2.Y + dist, mouseTextColor, Color.Black, Vector2.Zero, 1f);
                        }
                    }
                }
            }
            else if (HeroMenu.category == 3) // Beta
            {
                // Each label names the action a click takes, so it reads Disable while the option
                // is on and Enable while it is off.
                string tipTXT = Main.enableMining ? "Disable" : "Enable";
                string tipTXT2 = Main.enableTilePlacing ? "Disable" : "Enable";
                string tipTXT3 = Main.enableCrafting ? "Disable" : "Enable";
                rightAnchor.X -= 50;
                Vector2 rightText = rightAnchor;
                Vector2 rightDown = rightAnchor;
                rightText.Y -= 20;
                rightText.X -= 12;
                rightDown.X -= 12;
                rightDown.Y += VectorSize.Y - Right * 3 - 35;
                // Three toggle rows on fixed indices 0 to 2, sharing the right-side row animation.
                Utils.DrawBorderString(sb, "Single Player Beta Options", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                int i = 0;
                if (HeroMenu.DrawRightSide(sb, tipTXT + " Any Tile Mining", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                {
                    HeroMenu.rightHover = i;
                    if (LeftRelease)
                    {
                        // Flips on the click frame; the label text changes on the next frame since
                        // it was built above.
                        Main.enableMining = !Main.enableMining;
                    }
                }
                i++;
                if (HeroMenu.DrawRightSide(sb, tipTXT2 + " Any Tile Placing", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                {
                    HeroMenu.rightHover = i;
                    if (LeftRelease)
                    {
                        Main.enableTilePlacing = !Main.enableTilePlacing;
                    }
                }
                i++;
                // Crafting toggle also swaps the whole recipe set.
                if (HeroMenu.DrawRightSide(sb, tipTXT3 + " All Item Crafting", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                {
                    HeroMenu.rightHover = i;
                    if (LeftRelease)
                    {
                        // Messages chosen from the state before the flip.
                        string Loading = Main.enableCrafting ? "Unloading Recipe Data." : "Loading Recipe Data.";
                        string DoneLoading = Main.enableCrafting ? "Done Unloading Recipe Data." : "Done Loading Recipe Data.";

                        // Drawn only on the click frame, at the bottom of the pane.
                        Utils.DrawBorderString(sb, Loading, rightDown, Color.White, 1f, 0.5f, 0f, -1);

                        Main.NewText(Loading, 50, 255, 130, false);

                        // Flipped before the rebuild so the branch below loads the set for the new
                        // state.
                        Main.enableCrafting = !Main.enableCrafting;
                        // Fresh arrays clear every recipe slot; numRecipes goes to 0 so setup
                        // counts from the start.
                        Main.recipe = new Recipe[Recipe.maxRecipes];
                        Main.availableRecipeY = new float[Recipe.maxRecipes];
                        Recipe.numRecipes = 0;
                        for (int j = 0; j < Recipe.maxRecipes; j++)
                        {
                            Main.recipe[j] = new Recipe();
                            // Each slot's list offset is 65 px times its index: slot 3 starts at
                            // 195.
                            Main.availableRecipeY[j] = 65 * j;
                        }

                        // Turning crafting on loads Recipe.SetupRecipes; turning it off loads
                        // STWRecipe.SetupSTWRecipes.
                        if (Main.enableCrafting)
                        {
                            Recipe.SetupRecipes();
                        }
                        else
                        {
                            STWRecipe.SetupSTWRecipes();
                        }

                        // Close runs FindRecipes when the panel is hidden, which refreshes the
                        // craftable list against the new set.
                        Main.NewText(DoneLoading, 50, 255, 130, false);
                    }
                }
            }
            else if (HeroMenu.category == 4) // Game Tips
            {
                // Game tips view: group list, then a group's tip list, then the paged tip text.
                rightAnchor.X -= 50;
                Vector2 rightText = rightAnchor;
                Vector2 rightDown = rightAnchor;
                rightText.Y -= 20;
                rightDown.X -= 12;
                rightDown.Y += VectorSize.Y - Right * 3 - 35;
                // Group list with rows 0 to 2; a click sets gameTipCategory to the row index.
                if (HeroMenu.gameTipCategory == -1)
                {
                    Utils.DrawBorderString(sb, "Game Tips", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                    int i = 0;
                    if (HeroMenu.DrawRightSide(sb, "General Gameplay", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.gameTipCategory = 0;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, "Combat Skills", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.gameTipCategory = 1;
                        }
                    }
                    i++;
                    if (HeroMenu.DrawRightSide(sb, "Non-Combat Skills", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                    {
                        HeroMenu.rightHover = i;
                        if (LeftRelease)
                        {
                            HeroMenu.gameTipCategory = 2;
                        }
                    }
                }
                else if (HeroMenu.gameTipCategory >= 0)
                {
                    // General Gameplay has six tips, indices 0 to 5, matching GameTipPage for its
                    // enum values.
                    if (HeroMenu.gameTipCategory == 0 && HeroMenu.gameTip == -1)
                    {
                        Utils.DrawBorderString(sb, "General Gameplay", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        int i = 0;
                        // Each tip row sets gameTip to its own index, which later picks the title
                        // and the text.
                        if (HeroMenu.DrawRightSide(sb, "Lighting", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 0;
                            }
                        }
                        i++;

                        if (HeroMenu.DrawRightSide(sb, "Tile Placing", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 1;
                            }
                        }

                        i++;
                        if (HeroMenu.DrawRightSide(sb, "Destroying Tiles", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 2;
                            }
                        }

                        i++;
                        if (HeroMenu.DrawRightSide(sb, "Health", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 3;
                            }
                        }

                        i++;
                        if (HeroMenu.DrawRightSide(sb, "Quest Items", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 4;
                            }
                        }

                        i++;
                        if (HeroMenu.DrawRightSide(sb, "General Info", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 5;
                            }
                        }
                    }
                    else if (HeroMenu.gameTipCategory == 1 && HeroMenu.gameTip == -1)
                    {
                        // Combat Skills has four rows, indices 0 to 3.
                        Utils.DrawBorderString(sb, "Combat Skills", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        int i = 0;
                        if (HeroMenu.DrawRightSide(sb, "Melee", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 0;
                            }
                        }
                        i++;

                        if (HeroMenu.DrawRightSide(sb, "Range", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 1;
                            }
                        }

                        i++;
                        if (HeroMenu.DrawRightSide(sb, "Magic", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 2;
                            }
                        }

                        i++;
                        // Row 3 has no counterpart in GameTipPage, so it is reachable only from
                        // this list.
                        if (HeroMenu.DrawRightSide(sb, "???", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 3;
                            }
                        }
                    }
                    else if (HeroMenu.gameTipCategory == 2 && HeroMenu.gameTip == -1)
                    {
                        // Non-Combat Skills has four rows, indices 0 to 3.
                        Utils.DrawBorderString(sb, "Non-Combat Skills", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        int i = 0;
                        if (HeroMenu.DrawRightSide(sb, "Mining", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 0;
                            }
                        }
                        i++;

                        if (HeroMenu.DrawRightSide(sb, "Crafting", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 1;
                            }
                        }

                        i++;
                        if (HeroMenu.DrawRightSide(sb, "Chemistry", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 2;
                            }
                        }

                        i++;
                        if (HeroMenu.DrawRightSide(sb, "Fishing", i, rightAnchor, rightOffset, HeroMenu.rightScale[i], (HeroMenu.rightScale[i] - minScale) / (maxScale - minScale)))
                        {
                            HeroMenu.rightHover = i;
                            if (LeftRelease)
                            {
                                HeroMenu.gameTip = 3;
                            }
                        }

                        i++;
                    }

                    // Same text shade and column as the other paged views.
                    int shade = ((Main.mouseTextColor * 2) + 255) / 3;
                    Color mouseTextColor = new Color(shade, shade, shade, shade);
                    Vector2 rightText2 = rightText;
                    rightText2.X -= 175;
                    rightText2.Y += 40;
                    // Title for the open tip; an index with no branch draws no title.
                    if (HeroMenu.gameTipCategory == 0 && HeroMenu.gameTip >= 0)
                    {
                        if (HeroMenu.gameTip == 0)
                        {
                            Utils.DrawBorderString(sb, "Lighting", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 1)
                        {
                            Utils.DrawBorderString(sb, "Tile Placing", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 2)
                        {
                            Utils.DrawBorderString(sb, "Destroying Tiles", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 3)
                        {
                            Utils.DrawBorderString(sb, "Health", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 4)
                        {
                            Utils.DrawBorderString(sb, "Quest Items", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 5)
                        {
                            Utils.DrawBorderString(sb, "General Info", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                    }
                    else if (HeroMenu.gameTipCategory == 1 && HeroMenu.gameTip >= 0)
                    {
                        if (HeroMenu.gameTip == 0)
                        {
                            Utils.DrawBorderString(sb, "Melee", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 1)
                        {
                            // The title reads "Ranged" while the list row above reads "Range".
                            Utils.DrawBorderString(sb, "Ranged", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 2)
                        {
                            Utils.DrawBorderString(sb, "Magic", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 3)
                        {
                            Utils.DrawBorderString(sb, "???", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                    }
                    else if (HeroMenu.gameTipCategory == 2 && HeroMenu.gameTip >= 0)
                    {
                        if (HeroMenu.gameTip == 0)
                        {
                            Utils.DrawBorderString(sb, "Mining", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 1)
                        {
                            Utils.DrawBorderString(sb, "Crafting", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 2)
                        {
                            Utils.DrawBorderString(sb, "Chemistry", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                        else if (HeroMenu.gameTip == 3)
                        {
                            Utils.DrawBorderString(sb, "Fishing", rightText, Color.White, 1.2f, 0.5f, 0f, -1);
                        }
                    }

                    // Paged text for the chosen tip, using the same page and line rules as quests
                    // and lore.
                    if (HeroMenu.gameTipCategory >= 0 && HeroMenu.gameTip >= 0)
                    {
                        int maxPages = 1;
                        // Text chosen by group and tip index together.
                        string Base = STWLang.GetGameTipText(HeroMenu.gameTipCategory, HeroMenu.gameTip);
                        string[] lineArray = Utils.WordwrapString(Base, Main.fontMouseText, 360, 150, out int lineAmount);
                        maxPages = (int)Math.Ceiling((lineAmount + 1) / 12f);
                        Vector2 pageTxt = Utils.DrawBorderString(sb, HeroMenu.gameTipPage + "/" + maxPages, rightDown, Color.White, 1f, 0.5f, 0f, -1);
                        GUIHover = new Rectangle((int)rightDown.X - (int)pageTxt.X / 2 - 3, (int)rightDown.Y - (int)pageTxt.Y / 2 + 10, (int)pageTxt.X + 5, (int)pageTxt.Y + 3);
                        if (GUIHover.Contains(new Point(Main.mouseX, Main.mouseY)))
                        {
                            STWGUI.setMouseText("Page " + HeroMenu.gameTipPage + " of " + maxPages, mainInstance);
                        }

                        // Previous and Next keep gameTipPage between 1 and maxPages.
                        if (maxPages > 1 && HeroMenu.gameTipPage > 1)
                        {
                            rightDown.X -= 145;
                            Vector2 textSize = Utils.DrawBorderString(sb, "Previous Page", rightDown, Color.White, 1f, 0.5f, 0f, -1);
                            Rectangle GUIHoverLeft = new Rectangle((int)rightDown.X - (int)textSize.X / 2 - 3, (int)rightDown.Y - (int)textSize.Y / 2 + 10, (int)textSize.X + 5, (int)textSize.Y + 3);
                            if (GUIHoverLeft.Contains(new Point(Main.mouseX, Main.mouseY)))
                            {
                                STWGUI.setMouseText("Click to go to Page " + (HeroMenu.gameTipPage - 1), mainInstance);
                                if (Main.mouseLeftRelease && Main.mouseLeft)
                                {
                                    HeroMenu.gameTipPage--;
                                }
                            }

                            rightDown.X += 145;
                        }

                        if (maxPages > 1 && HeroMenu.gameTipPage >= 0 && HeroMenu.gameTipPage != maxPages)
                        {
                            rightDown.X += 170;
                            Vector2 textSize = Utils.DrawBorderString(sb, "Next Page", rightDown, Color.White, 1f, 0.5f, 0f, -1);
                            Rectangle GUIHoverLeft = new Rectangle((int)rightDown.X - (int)textSize.X / 2 - 3, (int)rightDown.Y - (int)textSize.Y / 2 + 10, (int)textSize.X + 5, (int)textSize.Y + 3);
                            if (GUIHoverLeft.Contains(new Point(Main.mouseX, Main.mouseY)))
                            {
                                STWGUI.setMouseText("Click to go to Page " + (HeroMenu.gameTipPage + 1), mainInstance);
                                if (Main.mouseLeftRelease && Main.mouseLeft)
                                {
                                    HeroMenu.gameTipPage++;
                                }
                            }

                            rightDown.X -= 170;
                        }

                        int firstLine = -12;
                        for (int pagesLeft = HeroMenu.gameTipPage; pagesLeft != 0; pagesLeft--)
                        {
                            firstLine += 12;
                        }

                        bool endLine = false;
                        for (int i = firstLine; i <= lineAmount && i < firstLine + 12; i++)
                        {
                            int dist = (i - firstLine) * 30;
                            if (endLine)
                            {
                                dist -= 30;
                            }

                            if (i == 0 || i % 12 == 0)
                            {
                                if (lineArray[i] == " \n")
                                {
                                    endLine = true;
                                    continue;
                                }
                            }

                            Utils.DrawBorderStringFourWay(sb, Main.fontMouseText, lineArray[i], rightText2.X, rightText2.Y + dist, mouseTextColor, Color.Black, Vector2.Zero, 1f);
                        }
                    }
                }
            }

            // Cursor is drawn last so it sits above the panel; the returned offset applies to both
            // draws.
            Vector2 cursorPos = Main.DrawThickCursor(false);
            // Shadow copy one pixel down and right, at 20% of the cursor colour, half alpha and
            // 10% larger.
            sb.Draw(Main.cursorTextures[0], new Vector2((float)Main.mouseX, (float)Main.mouseY) + cursorPos + Vector2.One, null, new Color((int)(Main.cursorColor.R * 0.2f), (int)(Main.cursorColor.G * 0.2f), (int)(Main.cursorColor.B * 0.2f), (int)(Main.cursorColor.A * 0.5f)), 0f, default(Vector2), Main.cursorScale * 1.1f, SpriteEffects.None, 0f);
            // The cursor itself at its normal colour and scale.
            sb.Draw(Main.cursorTextures[0], new Vector2((float)Main.mouseX, (float)Main.mouseY) + cursorPos, null, Main.cursorColor, 0f, default(Vector2), Main.cursorScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Maps a tip enum to its group index for gameTipCategory: 0 General Gameplay, 1 Combat
        /// Skills, 2 Non-Combat Skills, and -1 for any other value.
        /// </summary>
        private static int GameTipCategory(STWGameTipID tip)
        {
            switch (tip)
            {
                case STWGameTipID.Lighting:
                case STWGameTipID.TilePlacing:
                case STWGameTipID.DestroyingTiles:
                case STWGameTipID.Health:
                case STWGameTipID.QuestItems:
                case STWGameTipID.GeneralInfo:
                    return 0;
                case STWGameTipID.Melee:
                case STWGameTipID.Ranged:
                case STWGameTipID.Magic:
                    return 1;
                case STWGameTipID.Mining:
                case STWGameTipID.Crafting:
                case STWGameTipID.Chemistry:
                case STWGameTipID.Fishing:
                    return 2;
            }

            return -1;
        }

        /// <summary>
        /// Maps a tip enum to its index inside its group, matching the row order of the lists in
        /// Draw (Health and Fishing both give 3, in different groups); unlisted values give -1.
        /// </summary>
        private static int GameTipPage(STWGameTipID tip)
        {
            switch (tip)
            {
                case STWGameTipID.Lighting:
                case STWGameTipID.Melee:
                case STWGameTipID.Mining:
                    return 0;
                case STWGameTipID.TilePlacing:
                case STWGameTipID.Ranged:
                case STWGameTipID.Crafting:
                    return 1;
                case STWGameTipID.DestroyingTiles:
                case STWGameTipID.Magic:
                case STWGameTipID.Chemistry:
                    return 2;
                case STWGameTipID.Health:
                case STWGameTipID.Fishing:
                    return 3;
                case STWGameTipID.QuestItems:
                    return 4;
                case STWGameTipID.GeneralInfo:
                    return 5;
            }

            return -1;
        }

        /// <summary>
        /// Sets Main.mouseText while the mouse is over the frame saved by the last Draw, and does
        /// nothing when the panel is hidden.
        /// </summary>
        public static void MouseOver()
        {
            if (!STWGUI.heroMenuWindow)
            {
                return;
            }

            // Uses the rectangle from the previous Draw, so it lags one frame behind a change of
            // screen size.
            if (HeroMenu._GUIHover.Contains(Utils.ToPoint(Main.MouseScreen)))
            {
                Main.mouseText = true;
            }
        }

        /// <summary>
        /// Draws one left-hand button centred in its row and returns whether the mouse is over it.
        /// The caller decides what hover and clicks do.
        /// </summary>
        public static bool DrawLeftSide(SpriteBatch sb, string txt, int i, Vector2 anchor, Vector2 offset, float[] scales, float minscale = 0.7f, float maxscale = 0.8f, float scalespeed = 0.01f)
        {
            // The button of the current category counts as selected and is drawn gold.
            bool hover = i == HeroMenu.category;
            // Other buttons fade from gray to white with their scale: 0.75 in a 0.7 to 0.8 range
            // gives a fraction of 0.5.
            Color color = Color.Lerp(Color.Gray, Color.White, (scales[i] - minscale) / (maxscale - minscale));
            if (hover)
            {
                color = Color.Gold;
            }

            // Fixed 61 px spacing; the offset's Y from the caller is replaced.
            offset.Y = 61f;
            // Centred text, so the hit box below is built around the same centre from the returned
            // size.
            Vector2 tSize = Utils.DrawBorderStringBig(sb, txt, anchor + offset * (1 + i), color, scales[i], 0.5f, 0.5f, -1);
            bool mouseover = new Rectangle((int)anchor.X - (int)tSize.X / 2, (int)anchor.Y + (int)(offset.Y * (1 + i)) - (int)tSize.Y / 2, (int)tSize.X, (int)tSize.Y).Contains(new Point(Main.mouseX, Main.mouseY));

            return mouseover;
        }

        /// <summary>
        /// Draws one centred right-hand row label, records its right edge in valuePosition, and
        /// returns whether the mouse is over it.
        /// </summary>
        public static bool DrawRightSide(SpriteBatch sb, string txt, int i, Vector2 anchor, Vector2 offset, float scale, float colorScale, Color over = default)
        {
            Color color = Color.Lerp(Color.Gray, Color.White, colorScale);
            // default(Color) equals Color.Transparent, so callers that leave over at its default
            // keep the faded colour.
            if (over != Color.Transparent)
            {
                color = over;
            }

            Vector2 tSize = Utils.DrawBorderString(sb, txt, anchor + offset * (1 + i), color, scale, 0.5f, 0.5f, -1);
            // Right edge of the label on its centre line, where DrawValue or DrawValueBar can
            // continue the row.
            valuePosition = anchor + offset * (1 + i) + tSize * new Vector2(0.5f, 0);

            // Hit box is the measured text size centred on the row point.
            bool mouseover = new Rectangle((int)anchor.X - (int)tSize.X / 2, (int)anchor.Y + (int)(offset.Y * (1 + i)) - (int)tSize.Y / 2, (int)tSize.X, (int)tSize.Y).Contains(new Point(Main.mouseX, Main.mouseY));
            return mouseover;
        }

        /// <summary>
        /// Draws one chemistry icon in column i (tier 1 to 4) and row index, and returns whether
        /// the mouse is over it.
        /// </summary>
        public static bool DrawChemistryIcon(SpriteBatch sb, Texture2D chemIcon, int i, int index, Vector2 anchor, Vector2 offset, float scale, float colorScale, Color over = default)
        {
            STWPlayer sp = Main.player[Main.myPlayer];
            // Tier columns are 100 px apart, counted from the anchor for tier 1.
            anchor.X += (i - 1) * 100;
            // Draw size is fixed at 0.8 whatever scale the caller passes.
            scale = 0.8f;

            // Learned recipes draw in full white regardless of hover.
            if (sp.t1PotUnlocked[i - 1][index])
            {
                colorScale = 1;
            }

            Color color = Color.Lerp(Color.Gray, Color.White, colorScale);
            if (over != Color.Transparent)
            {
                color = over;
            }

            // The origin is the texture's bottom-right corner, so that corner sits on the row
            // point and the icon extends up and left from it.
            Main.spriteBatch.Draw(chemIcon, anchor + offset * (1 + index), new Rectangle(0, 0, chemIcon.Width, chemIcon.Height), color, 0, new Vector2(chemIcon.Width, chemIcon.Height), scale, SpriteEffects.None, 0f);
            // Hit box starts the scaled width and height up and left from the row point, matching
            // the bottom-right origin.
            int posX = (int)anchor.X + (int)offset.X * (1 + index) - (int)(chemIcon.Width * scale);
            int posY = (int)anchor.Y + (int)offset.Y * (1 + index) - (int)(chemIcon.Height * scale);

            bool mouseover = new Rectangle(posX, posY, (int)(chemIcon.Width * scale), (int)(chemIcon.Height * scale)).Contains(new Point(Main.mouseX, Main.mouseY));
            return mouseover;
        }

        /// <summary>
        /// Draws a value left-aligned at valuePosition, gray or white on hover unless overridden,
        /// then moves valuePosition right by its width so calls can be chained.
        /// </summary>
        public static bool DrawValue(SpriteBatch sb, string txt, int i, float scale, Color over = default)
        {
            Color color = Color.Gray;
            // Measured with the mouse text font and scaled, matching the size used for the hover
            // box.
            Vector2 tSize = Main.fontMouseText.MeasureString(txt) * scale;

            // Box starts at the pen position and is centred vertically on it, since the text is
            // drawn with a 0.5 vertical origin.
            bool mouseover = new Rectangle((int)valuePosition.X, (int)valuePosition.Y - (int)tSize.Y / 2, (int)tSize.X, (int)tSize.Y).Contains(new Point(Main.mouseX, Main.mouseY));
            if (mouseover)
            {
                color = Color.White;
            }

            if (over != Color.Transparent)
            {
                color = over;
            }

            Utils.DrawBorderString(sb, txt, valuePosition, color, scale, 0, 0.5f, -1);

            // Advance by the measured width, so the next value starts where this one ends.
            valuePosition.X += tSize.X;
            return mouseover;
        }

        /// <summary>
        /// Draws a colour bar ending at valuePosition with a gradient and a slider at perc, and
        /// returns the fraction under the mouse, clamped to 0 or 1 when the mouse is left or right
        /// of the bar.
        /// </summary>
        public static float DrawValueBar(SpriteBatch sb, float scale, float perc)
        {
            Texture2D barTexture = Main.colorBarTexture;

            Vector2 tSize = new Vector2(barTexture.Width, barTexture.Height) * scale;
            // Moves the pen left by the bar width, so the bar's right edge lands where the pen
            // was; the pen stays at the bar's left edge afterwards.
            valuePosition.X -= (int)(tSize.X);

            Rectangle bar = new Rectangle((int)valuePosition.X, (int)valuePosition.Y - (int)tSize.Y / 2, (int)tSize.X, (int)tSize.Y);
            sb.Draw(barTexture, bar, Color.White);

            // Gradient of 167 blips, one scaled pixel apart, from black to white: blip 83 gets a
            // fraction of about 0.497.
            int allAmount = 167;
            // Blips start 5 px right of and 4 px below the bar's corner, both scaled.
            float drawX = bar.X + 5 * scale;
            float drawY = bar.Y + 4 * scale;
            for (int i = 0; i < allAmount; i++)
            {
                float amountPerTile = i / (float)allAmount;
                sb.Draw(Main.colorBlipTexture, new Vector2(drawX + (i * scale), drawY), null, Color.Lerp(Color.Black, Color.White, amountPerTile), 0f, Vector2.Zero, (float)scale, SpriteEffects.None, 0f);
            }

            // Slider centred at perc of the 167 px gradient span, 4 scaled px below the blips:
            // perc 0.5 at scale 1 puts it 83.5 px right of the first blip.
            sb.Draw(Main.colorSliderTexture, new Vector2(drawX + 167 * scale * perc, drawY + 4 * scale), null, Color.White, 0, new Vector2(0.5f * Main.colorSliderTexture.Width, 0.5f * Main.colorSliderTexture.Height), scale, SpriteEffects.None, 0f);

            // The hit rectangle moves to the gradient start while keeping the full texture size.
            bar.X = (int)drawX;
            bar.Y = (int)drawY;
            bool mouseInRect = bar.Contains(new Point(Main.mouseX, Main.mouseY));
            float newPerc;
            // Inside the bar's horizontal span the fraction follows the mouse: bar.X 100, width
            // 200 and mouse X 150 give 0.25. inBar also needs the mouse inside vertically.
            if (Main.mouseX >= bar.X && Main.mouseX <= bar.X + bar.Width)
            {
                HeroMenu.inBar = mouseInRect;
                newPerc = (Main.mouseX - bar.X) / (float)bar.Width;
            }
            else
            {
                HeroMenu.inBar = false;
                // Outside the span, left of the bar gives 0 and right of it gives 1, and inBar is
                // cleared.
                if (bar.X > Main.mouseX)
                {
                    newPerc = 0f;
                }
                else
                {
                    newPerc = 1f;
                }
            }

            return newPerc;
        }
    }
}
