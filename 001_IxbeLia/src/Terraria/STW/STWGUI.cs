/*
 * Draws the adventure-mode overlays for the local player: overhead NPC chat, a patron counter,
 * quest markers chosen by world ID and quest stage, skill-level bars with hover tooltips, a Hero
 * button and a Leave Instance button, plus the quest-chat option and special NPC chat actions. The
 * fields and methods are all static, so hover flags and button scales persist between calls. World
 * positions become screen positions by subtracting Main.screenPosition, and all drawing goes
 * through Main.spriteBatch, so callers must have that batch begun. DrawInterface draws the skill
 * bars through GUIBarsDrawInner and, inside an instance, the leave button through
 * DrawInstanceInterface. DrawMouseOver must get the same sX the bars were drawn with, and
 * DrawQuestChat's label feeds DrawQuestOptions, whose returned chatFocus the caller passes back
 * next time.
 */
using System;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria.UI.Chat;
using Terraria.STWID;

using Terraria;
using Terraria.ID;
using Terraria.UI;

namespace Terraria.STW
{
    class STWGUI
    {
        /// <summary>
        /// True when the cursor was inside the Hero button's box on the previous DrawInterface
        /// call. It lets the hover sound play only on entry, drives the growth of heroScale, and is
        /// cleared on click so the button starts from rest.
        /// </summary>
        static bool mouseOverHero = false;
        /// <summary>
        /// Counterpart of mouseOverHero for the Leave Instance button in DrawInstanceInterface. It
        /// gates the entry sound and the growth of leaveScale, and is cleared when the button is
        /// clicked.
        /// </summary>
        static bool mouseOverLeave = false;
        public static bool interfaceOpen = false;
        public static bool heroMenuWindow = false;
        /// <summary>
        /// Animated button size. It moves by 0.02 per DrawInterface call between 0.8 and about
        /// 0.96, and drawing uses heroScale - 0.2, so the scale factor runs from 0.6 to about 0.76
        /// before textScale is applied. UpdateMenu and a click both reset it to 0.8.
        /// </summary>
        static float heroScale = 0.8f;
        /// <summary>
        /// Animated size of the Leave Instance text, stepped the same way as heroScale. Because
        /// textScale is forced to 1 there, the drawn scale is leaveScale - 0.2, from 0.6 up to
        /// about 0.76.
        /// </summary>
        static float leaveScale = 0.8f;

        /// <summary>
        /// Every field and every other method is static, so an instance carries no state of its
        /// own.
        /// </summary>
        public STWGUI()
        {
        }

        /// <summary>
        /// Forwards the text to MouseText on the given Main instance. The tooltips in DrawMouseOver
        /// call that method directly instead of going through here.
        /// </summary>
        public static void setMouseText(string cursorText, Main TerrariaMainClass)
        {
            TerrariaMainClass.MouseText(cursorText);
        }

        /// <summary>
        /// Draws and ticks the overhead chat bubbles of every NPC slot. It has side effects on the
        /// timers, so calling it more than once per draw pass shortens how long messages stay up.
        /// </summary>
        public static void drawNPCOverheadChat()
        {
            STWNPC npc = null;
            // Every slot in Main.npc is visited without checking whether the NPC is active. Only
            // the chatOverhead timers decide whether anything is drawn.
            for (int i = 0; i < Main.npc.Length; i++)
            {
                npc = Main.npc[i];
                if (npc.chatOverhead.timeLeft > 0)
                {
                    Vector2 messageSize = npc.chatOverhead.messageSize;
                    // Centres the bubble over the NPC and places its bottom 2 pixels above the
                    // NPC's top. With position (1000, 500), width 18, and messageSize (20, 24), X
                    // = 1000 + 9 - 10 = 999 and Y = 500 - 24 - 2 = 474. width / 2 is integer
                    // division, so odd widths lose the half pixel.
                    Vector2 messagePosition = new Vector2(npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f, npc.position.Y - messageSize.Y - 2f);
                    int hoveredSnippet = 0;
                    // The timer drops before drawing, so a message with timeLeft 1 is drawn on
                    // this call and not again. Once it reaches 0, the else branch starts counting
                    // pauseTime instead.
                    npc.chatOverhead.timeLeft--;
                    // gfxOffY is added so the bubble follows the NPC's visual offset, not just its
                    // hitbox position.
                    messagePosition.Y += npc.gfxOffY;
                    // Floor snaps the position to whole pixels before the screen offset is
                    // applied.
                    messagePosition = messagePosition.Floor();
                    // Subtracting Main.screenPosition turns the world-space point into a
                    // screen-space one. The hovered-snippet index that comes out is not used
                    // afterwards.
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, npc.chatOverhead.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet, -1f, 2f);
                }
                else if (npc.chatOverhead.pauseTime > 0)
                {
                    // pauseTime only counts down after timeLeft has run out. While a message is
                    // showing, its pause stays frozen.
                    npc.chatOverhead.pauseTime--;
                }
            }
        }

        /// <summary>
        /// Draws the number of entries in Patron.patronSteamIds as text centred at a fixed world
        /// point. The message is rebuilt on every call, so the shown count follows the collection's
        /// current size.
        /// </summary>
        public static void drawPatronCount()
        {
            Quest.OverheadMessage patronCountText;
            // Building a new OverheadMessage each call is what makes messageSize match the current
            // digit count. For example, going from 9 to 10 patrons widens the text, and the
            // centring below follows.
            patronCountText = new Quest.OverheadMessage(Patron.patronSteamIds.Count.ToString(), new Color(151, 106, 75));

            Vector2 messageSize2 = patronCountText.messageSize;
            Vector2 messagePosition2;
            // Centres on X 97899. With messageSize (20, 24), X becomes 97889.
            messagePosition2.X = 97899f - messageSize2.X / 2f;
            messagePosition2.Y = 9618f - messageSize2.Y - 2f;
            // The Y maths nets to base - height + 14: 9618 - 24 - 2 + 16 = 9608 for a
            // 24-pixel-tall message. The text's bottom edge therefore sits 14 pixels below the
            // base value.
            messagePosition2.Y += 16;

            int hoveredSnippet2 = 0;
            messagePosition2 = messagePosition2.Floor();
            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, patronCountText.snippets, messagePosition2 - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet2);
        }

        /// <summary>
        /// Draws Quest.questExclimation wherever the local player has something to do, using
        /// Main.worldID to pick the quest set. Each quest block resets doDraw and npc, and its
        /// switch on questStatusMap either draws fixed world-point markers directly or picks an NPC
        /// through STWNPC.getNPC. A shared tail then draws over that NPC when doDraw is true.
        /// questDataMap entries act as per-objective flags, where 0 keeps a marker and 1 counts as
        /// done. Worlds with any other ID draw nothing.
        /// </summary>
        public static void drawQuestIndications()
        {
            // The local variable has the same name as its type. Every later
            // STWPlayer.questStatusMap and STWPlayer.questDataMap read goes through this instance,
            // not a static.
            STWPlayer STWPlayer = Main.player[Main.myPlayer];
            STWNPC npc = null;
            // messageSize is read once and shared by every marker. Each placement subtracts the
            // same half-width and height, so all markers are centred and bottom-aligned the same
            // way.
            Vector2 messageSize = Quest.questExclimation.messageSize;
            Vector2 messagePosition;

            int hoveredSnippet = 0;
            // doDraw only becomes true right after a non-null getNPC result. The tail blocks
            // therefore never dereference a null npc as long as this pairing is kept.
            bool doDraw = false;

            // World 1
            if (Main.worldID == 1180627441)
            {
                // Mushroom Picking
                npc = STWNPC.getNPC(NPCID.Guide);

                // getNPC returns null when no matching NPC is found, and then no marker is drawn
                // for this quest.
                if (npc != null)
                {
                    // Stages 0, 3, and 4 put the marker over NPCID.Guide. Every other stage draws
                    // nothing for this quest.
                    switch (STWPlayer.questStatusMap[STWQuestID.MushroomPicking])
                    {
                        case 0:
                            doDraw = true;
                            break;
                        case 3:
                            doDraw = true;
                            break;
                        case 4:
                            doDraw = true;
                            break;
                        default:
                            doDraw = false;
                            break;
                    }

                    if (doDraw)
                    {
                        // Same placement as overhead chat. With NPC position (1000, 500), width
                        // 18, and messageSize (20, 24), the marker's top-left is (999, 474 +
                        // gfxOffY) in world space.
                        messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                        messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                        messagePosition.Y += npc.gfxOffY;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                    }
                }

                // Temple of Ra
                doDraw = false;
                // Every case in this switch draws fixed markers itself. doDraw stays false, so
                // there is no NPC tail for this quest.
                npc = null;
                switch (STWPlayer.questStatusMap[STWQuestID.TempleOfRa])
                {
                    case 0:
                        // Display on front door
                        messagePosition.X = 37545 - messageSize.X / 2f;
                        messagePosition.Y = 9632 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    // Stages 1–4 and 6 share one spot. Stage 5 has no case and falls to default,
                    // so nothing is drawn then.
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 6:
                        messagePosition.X = 48865 - messageSize.X / 2f;
                        messagePosition.Y = 18144 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                        // For stages 7–15, flag 3 of this quest chooses between two spots. While
                        // it is 0 the first spot is used, and any other value moves the marker to
                        // the second.
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][3] == 0)
                        {
                            // set it to the metal box
                            messagePosition.X = 47657 - messageSize.X / 2f;
                            messagePosition.Y = 17808 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        else
                        {
                            messagePosition.X = 46969 - messageSize.X / 2f;
                            messagePosition.Y = 15088 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        break;
                    // Stage 16 uses its own spot. Any stage above 16 reaches default and shows
                    // nothing.
                    case 16:
                        // Display on back door
                        messagePosition.X = 42785 - messageSize.X / 2f;
                        messagePosition.Y = 4752 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                // Minecart Madness
                doDraw = false;
                npc = null;
                // Minecart Madness can show several markers at once: fixed spots drawn inside the
                // cases plus one NPC marker from the tail.
                switch (STWPlayer.questStatusMap[STWQuestID.MinecartMadness])
                {
                    // Stage 0 draws three fixed markers and also selects NPC type 38. Up to four
                    // markers can appear together.
                    case 0:
                        // On postcard
                        messagePosition.X = 96177 - messageSize.X / 2f;
                        messagePosition.Y = 10864 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);

                        // On the sign by the maze
                        messagePosition.X = 112129 - messageSize.X / 2f;
                        messagePosition.Y = 13040 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);

                        // On the sign by the villains
                        messagePosition.X = 112129 - messageSize.X / 2f;
                        messagePosition.Y = 18416 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);

                        // The NPC is only recorded here. The marker over it is drawn by the tail
                        // after the switch.
                        npc = STWNPC.getNPC(38);

                        if (npc != null)
                        {
                            doDraw = true;
                        }

                        break;
                    case 1:
                        // All three flags 0 means the NPC 38 marker shows. Any nonzero flag swaps
                        // it for the fixed postcard marker. For example, flags (1, 0, 0) draw only
                        // the postcard marker.
                        if ((Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][0] == 0)
                            && (Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][1] == 0)
                            && (Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][2] == 0))
                        {
                            npc = STWNPC.getNPC(38);

                            if (npc != null)
                            {
                                doDraw = true;
                            }
                        }
                        else
                        {
                            // On postcard
                            messagePosition.X = 96177 - messageSize.X / 2f;
                            messagePosition.Y = 10864 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        break;
                    case 2:
                        npc = STWNPC.getNPC(38);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                // Shared tail for this quest. npc is whichever NPC the chosen case found, and
                // doDraw true implies it is non-null.
                if (doDraw)
                {
                    messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                    messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                    messagePosition.Y += npc.gfxOffY;
                    messagePosition = messagePosition.Floor();
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                }

                // Delivery Service
                doDraw = false;
                npc = null;
                // In this world, Delivery Service markers follow the stage. Stage 1 uses a fixed
                // spot, stages 0 and 2 use NPC 553, stages 3–5 use NPC 555, and stages 6–7 use NPC
                // 554. Stages 8–11 are handled in the world 97299846 block.
                switch (STWPlayer.questStatusMap[STWQuestID.MikisDeliveryService])
                {
                    case 0:
                        npc = STWNPC.getNPC(553);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 1:
                        // On note
                        messagePosition.X = 99137 - messageSize.X / 2f;
                        messagePosition.Y = 9472 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    case 2:
                        npc = STWNPC.getNPC(553);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 3:
                        npc = STWNPC.getNPC(555);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 4:
                        npc = STWNPC.getNPC(555);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 5:
                        npc = STWNPC.getNPC(555);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 6:
                        npc = STWNPC.getNPC(554);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 7:
                        npc = STWNPC.getNPC(554);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                if (doDraw)
                {
                    messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                    messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                    messagePosition.Y += npc.gfxOffY;
                    messagePosition = messagePosition.Floor();
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                }

                // Dryad
                doDraw = false;
                npc = null;
                // Dryad's Distress in this world: stage 1 marks NPCID.Dryad and stages 2–7 use a
                // fixed spot. Stage 0 and stages above 7 draw nothing here, though the world
                // 1250247972 block marks several of those stages.
                switch (STWPlayer.questStatusMap[STWQuestID.DryadsDistress])
                {
                    case 1:
                        npc = STWNPC.getNPC(NPCID.Dryad);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        messagePosition.X = 69401 - messageSize.X / 2f;
                        messagePosition.Y = 9600 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                if (doDraw)
                {
                    messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                    messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                    messagePosition.Y += npc.gfxOffY;
                    messagePosition = messagePosition.Floor();
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                }

                // World 2
            }
            else if (Main.worldID == 1307983451)
            {
                // Frozen Mirror
                switch (STWPlayer.questStatusMap[STWQuestID.FrozenMirror])
                {
                    case 0:
                        npc = STWNPC.getNPC(548);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 1:
                        // Display on book
                        messagePosition.X = 10529 - messageSize.X / 2f;
                        messagePosition.Y = 7280 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);

                        npc = STWNPC.getNPC(549);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 2:
                        // Here the extra marker appears only when flag 7 equals 1, the opposite
                        // test from the per-objective flags elsewhere.
                        if (STWPlayer.questDataMap[STWQuestID.FrozenMirror][7] == 1)
                        {
                            messagePosition.X = 11177 - messageSize.X / 2f;
                            messagePosition.Y = 16512 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }

                        npc = STWNPC.getNPC(548);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 3:
                        messagePosition.X = 5473 - messageSize.X / 2f;
                        messagePosition.Y = 9376 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);

                        npc = STWNPC.getNPC(548);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 4:
                        npc = STWNPC.getNPC(548);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 5:
                        messagePosition.X = 4593 - messageSize.X / 2f;
                        messagePosition.Y = 15280 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);

                        npc = STWNPC.getNPC(548);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 6:
                        // The X bases in this world have fractional parts. Floor removes any
                        // fraction left after centring, so the marker still lands on a whole
                        // pixel.
                        messagePosition.X = 11715.4f - messageSize.X / 2f;
                        messagePosition.Y = 16592f - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    case 7:
                        npc = STWNPC.getNPC(548);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 8:
                        npc = STWNPC.getNPC(548);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 9:
                        npc = STWNPC.getNPC(548);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                if (doDraw)
                {
                    messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                    messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                    messagePosition.Y += npc.gfxOffY;
                    messagePosition = messagePosition.Floor();
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                }

                // Coins
                if (STWPlayer.questStatusMap[STWQuestID.FrozenMirror] > 0
                    && STWPlayer.questStatusMap[STWQuestID.FrozenMirror] != Quest.CompletedStage)
                {
                    if (STWPlayer.questDataMap[STWQuestID.FrozenMirror][0] == 0)
                    {
                        messagePosition.X = 7668.2f - messageSize.X / 2f;
                        messagePosition.Y = 15272 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                    }
                    if (STWPlayer.questDataMap[STWQuestID.FrozenMirror][1] == 0)
                    {
                        messagePosition.X = 10148.2f - messageSize.X / 2f;
                        messagePosition.Y = 9672 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                    }
                    if (STWPlayer.questDataMap[STWQuestID.FrozenMirror][2] == 0)
                    {
                        messagePosition.X = 9492.2f - messageSize.X / 2f;
                        messagePosition.Y = 8760 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                    }
                    if (STWPlayer.questDataMap[STWQuestID.FrozenMirror][3] == 0)
                    {
                        messagePosition.X = 7668.2f - messageSize.X / 2f;
                        messagePosition.Y = 10968 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                    }
                    if (STWPlayer.questDataMap[STWQuestID.FrozenMirror][4] == 0)
                    {
                        messagePosition.X = 8900.2f - messageSize.X / 2f;
                        messagePosition.Y = 15368 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                    }
                    if (STWPlayer.questDataMap[STWQuestID.FrozenMirror][4] == 0)
                    {
                        messagePosition.X = 8900.2f - messageSize.X / 2f;
                        messagePosition.Y = 15368 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                    }
                    if (STWPlayer.questDataMap[STWQuestID.FrozenMirror][8] == 0)
                    {
                        messagePosition.X = 4628.2f - messageSize.X / 2f;
                        messagePosition.Y = 15256 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                    }
                }

                // Dryad
            }
            else if (Main.worldID == 1250247972)
            {
                // Dryad's Distress in world 1250247972: stages 2–6, 8, and 9 mark NPCID.Dryad, and
                // stage 10 uses a fixed spot. Stage 7 and the other stages show nothing here.
                doDraw = false;
                npc = null;
                switch (STWPlayer.questStatusMap[STWQuestID.DryadsDistress])
                {
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 8:
                    case 9:
                        npc = STWNPC.getNPC(NPCID.Dryad);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 10:
                        messagePosition.X = 5881f - messageSize.X / 2f;
                        messagePosition.Y = 6784 - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                if (doDraw)
                {
                    messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                    messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                    messagePosition.Y += npc.gfxOffY;
                    messagePosition = messagePosition.Floor();
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                }

                // Delivery Service, continued
            }
            else if (Main.worldID == 97299846)
            {
                doDraw = false;
                npc = null;
                // Delivery Service stages 8–11 put the marker over NPC 561. Stages handled in the
                // first world's block draw nothing here.
                switch (STWPlayer.questStatusMap[STWQuestID.MikisDeliveryService])
                {
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                        npc = STWNPC.getNPC(561);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                if (doDraw)
                {
                    messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                    messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                    messagePosition.Y += npc.gfxOffY;
                    messagePosition = messagePosition.Floor();
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                }

                // A Ghoulish Task
                doDraw = false;
                npc = null;
                // A Ghoulish Task: stage 0 marks NPC 561 and stage 1 marks each unfinished
                // objective. The other stages draw nothing.
                switch (STWPlayer.questStatusMap[STWQuestID.AGhoulishTask])
                {
                    case 0:
                        npc = STWNPC.getNPC(561);

                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 1:
                        // Flags 0–2 each keep a fixed marker while they are 0, so the three
                        // objectives are drawn independently of each other.
                        if (STWPlayer.questDataMap[STWQuestID.AGhoulishTask][0] == 0)
                        {
                            messagePosition.X = 85881 - messageSize.X / 2f;
                            messagePosition.Y = 9584 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.AGhoulishTask][1] == 0)
                        {
                            messagePosition.X = 85369 - messageSize.X / 2f;
                            messagePosition.Y = 9552 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.AGhoulishTask][2] == 0)
                        {
                            messagePosition.X = 84921 - messageSize.X / 2f;
                            messagePosition.Y = 9552 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        // Flag 3 is tracked by an NPC instead of a fixed spot. While it is 0, NPC
                        // 578 gets the marker.
                        if (STWPlayer.questDataMap[STWQuestID.AGhoulishTask][3] == 0)
                        {
                            npc = STWNPC.getNPC(578);

                            if (npc != null)
                            {
                                doDraw = true;
                            }
                        }
                        // Once all four flags equal 1, the marker moves back to NPC 561. This
                        // cannot clash with the NPC 578 choice above, since flag 3 cannot be both
                        // 0 and 1. For example, flags (1, 1, 1, 0) show only the NPC 578 marker.
                        if (STWPlayer.questDataMap[STWQuestID.AGhoulishTask][0] == 1
                            && STWPlayer.questDataMap[STWQuestID.AGhoulishTask][1] == 1
                            && STWPlayer.questDataMap[STWQuestID.AGhoulishTask][2] == 1
                            && STWPlayer.questDataMap[STWQuestID.AGhoulishTask][3] == 1)
                        {
                            npc = STWNPC.getNPC(561);

                            if (npc != null)
                            {
                                doDraw = true;
                            }
                        }
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                if (doDraw)
                {
                    messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                    messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                    messagePosition.Y += npc.gfxOffY;
                    messagePosition = messagePosition.Floor();
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                }

                // World 3
            }
            else if (Main.worldID == 270290441)
            {
                doDraw = false;
                npc = null;
                // Tutorial Troubles has the most stages. Stage 22 has no case and falls to
                // default, and any stage above 29 also draws nothing.
                switch (STWPlayer.questStatusMap[STWQuestID.TutorialTroubles])
                {
                    case 1:
                        // Flags 0–2 each keep a fixed marker while they are 0. When all three
                        // equal 1, a single fourth marker replaces them.
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][0] == 0)
                        {
                            messagePosition.X = 63297 - messageSize.X / 2f;
                            messagePosition.Y = 8112 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][1] == 0)
                        {
                            messagePosition.X = 63361 - messageSize.X / 2f;
                            messagePosition.Y = 8112 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][2] == 0)
                        {
                            messagePosition.X = 63809 - messageSize.X / 2f;
                            messagePosition.Y = 7968 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][0] == 1
                            && STWPlayer.questDataMap[STWQuestID.TutorialTroubles][1] == 1
                            && STWPlayer.questDataMap[STWQuestID.TutorialTroubles][2] == 1)
                        {
                            messagePosition.X = 63425 - messageSize.X / 2f;
                            messagePosition.Y = 8208 - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        break;
                    case 2:
                        messagePosition.X = 59777.0f - messageSize.X / 2f;
                        messagePosition.Y = 5472.0f - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    case 3:
                        messagePosition.X = 60161.0f - messageSize.X / 2f;
                        messagePosition.Y = 5408.0f - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    case 4:
                        // The same flag 3 marker at (59073, 5424) repeats in every case from stage
                        // 4 through 29, so that objective stays marked until its flag changes,
                        // whatever the stage.
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][3] == 0)
                        {
                            messagePosition.X = 59073.0f - messageSize.X / 2f;
                            messagePosition.Y = 5424.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        break;
                    case 5:
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][3] == 0)
                        {
                            messagePosition.X = 59073.0f - messageSize.X / 2f;
                            messagePosition.Y = 5424.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][4] == 0)
                        {
                            messagePosition.X = 57281.0f - messageSize.X / 2f;
                            messagePosition.Y = 6112.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        // Flag 8 marks another spot during stage 5. A further marker below it is
                        // drawn unconditionally for that stage.
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][8] == 0)
                        {
                            messagePosition.X = 58561.0f - messageSize.X / 2f;
                            messagePosition.Y = 5776.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        messagePosition.X = 57147.0f - messageSize.X / 2f;
                        messagePosition.Y = 6064.0f - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    case 6:
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][3] == 0)
                        {
                            messagePosition.X = 59073.0f - messageSize.X / 2f;
                            messagePosition.Y = 5424.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][4] == 0)
                        {
                            messagePosition.X = 57281.0f - messageSize.X / 2f;
                            messagePosition.Y = 6112.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        else if (Main.tile[3590, 369].frameY >= 72)
                        {
                            messagePosition.X = 57451.0f - messageSize.X / 2f;
                            messagePosition.Y = 5872.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        else if (Main.tile[3602, 362].frameY >= 72)
                        {
                            messagePosition.X = 57643.0f - messageSize.X / 2f;
                            messagePosition.Y = 5760.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        else if (Main.tile[3612, 357].frameY >= 72)
                        {
                            messagePosition.X = 57803.0f - messageSize.X / 2f;
                            messagePosition.Y = 5680.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        break;
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][3] == 0)
                        {
                            messagePosition.X = 59073.0f - messageSize.X / 2f;
                            messagePosition.Y = 5424.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        // Stages 7–20 mark NPC 571 in addition to the possible flag 3 marker.
                        npc = STWNPC.getNPC(571);
                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    case 21:
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][3] == 0)
                        {
                            messagePosition.X = 59073.0f - messageSize.X / 2f;
                            messagePosition.Y = 5424.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        // Flags 5 and 6 are fixed spots and flag 7 is tracked through
                        // STWNPC.getNPC(-10). When all three equal 1, the marker moves to NPC 571
                        // instead.
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][5] == 0)
                        {
                            messagePosition.X = 51345.0f - messageSize.X / 2f;
                            messagePosition.Y = 5360.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][6] == 0)
                        {
                            messagePosition.X = 50305.0f - messageSize.X / 2f;
                            messagePosition.Y = 5600.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][7] == 0)
                        {
                            npc = STWNPC.getNPC(-10);

                            if (npc != null)
                            {
                                doDraw = true;
                            }
                        }
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][5] == 1
                            && STWPlayer.questDataMap[STWQuestID.TutorialTroubles][6] == 1
                            && STWPlayer.questDataMap[STWQuestID.TutorialTroubles][7] == 1)
                        {
                            npc = STWNPC.getNPC(571);

                            if (npc != null)
                            {
                                doDraw = true;
                            }
                        }
                        break;
                    case 23:
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][3] == 0)
                        {
                            messagePosition.X = 59073.0f - messageSize.X / 2f;
                            messagePosition.Y = 5424.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        // FindItem's result is treated as absent when it is -1, and the slot is
                        // only indexed otherwise. That check has to come before reading stack.
                        int itemSlot = STWPlayer.FindItem(40);
                        // NPC 571 is marked while any requirement is unmet: item 28 missing, item
                        // 110 missing, or fewer than 25 of item 40 in the found slot. For example,
                        // holding both items but only 24 of item 40 still shows the marker.
                        if (!STWPlayer.HasItem(28) || !STWPlayer.HasItem(110) || (itemSlot == -1 || Main.player[Main.myPlayer].inventory[itemSlot].stack < 25))
                        {
                            npc = STWNPC.getNPC(571);

                            if (npc != null)
                            {
                                doDraw = true;
                            }
                        }
                        // This fixed marker is drawn on every stage-23 call, whether or not the
                        // items are held.
                        messagePosition.X = 52433.0f - messageSize.X / 2f;
                        messagePosition.Y = 5360.0f - messageSize.Y - 2f;
                        messagePosition.Y += 16;
                        messagePosition = messagePosition.Floor();
                        ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        break;
                    case 24:
                    case 25:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                        if (STWPlayer.questDataMap[STWQuestID.TutorialTroubles][3] == 0)
                        {
                            messagePosition.X = 59073.0f - messageSize.X / 2f;
                            messagePosition.Y = 5424.0f - messageSize.Y - 2f;
                            messagePosition.Y += 16;
                            messagePosition = messagePosition.Floor();
                            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                        }
                        npc = STWNPC.getNPC(571);
                        if (npc != null)
                        {
                            doDraw = true;
                        }
                        break;
                    default:
                        doDraw = false;
                        break;
                }

                // Shared tail for Tutorial Troubles. It draws over NPC 571 or over the getNPC(-10)
                // result, whichever the case picked last.
                if (doDraw)
                {
                    messagePosition.X = npc.position.X + (float)(npc.width / 2) - messageSize.X / 2f;
                    messagePosition.Y = npc.position.Y - messageSize.Y - 2f;
                    messagePosition.Y += npc.gfxOffY;
                    messagePosition = messagePosition.Floor();
                    ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, Main.fontMouseText, Quest.questExclimation.snippets, messagePosition - Main.screenPosition, 0f, new Vector2(2f, 2f), Vector2.One, out hoveredSnippet);
                }
            }
        }

        /// <summary>
        /// Draws the skill bars and, when the inventory is open or the player is a ghost, the Hero
        /// button and possibly the Leave Instance button. It returns false on every path, including
        /// when adventureMod is off.
        /// </summary>
        public static bool DrawInterface(Main TerrariaMainClass)
        {
            if (!Main.adventureMod)
            {
                return false;
            }
            else
            {
                // The bars are anchored 800 pixels left of the right screen edge. On a 1920-wide
                // screen, sX is 1120, so the combat label is centred at X 1360.
                GUIBarsDrawInner(Main.screenWidth - 800);
                if (Main.playerInventory || Main.player[Main.myPlayer].ghost)
                {
                    // The leave button is drawn before the Hero button, so it runs its own hover
                    // test and click first.
                    if (Main.currentMap.isInstance)
                        DrawInstanceInterface(TerrariaMainClass);

                    // The text is drawn at xLoc - 400, which is screenWidth - 510, and 20 pixels
                    // above the bottom edge. On 1920×1080 that puts the centre at (1410, 1060).
                    int xLoc = Main.screenWidth - 110;
                    int yLoc = Main.screenHeight - 20;
                    string helloText = "Hero";
                    Vector2 helloTextSize = Main.fontMouseText.MeasureString(helloText);
                    Vector2 settingsTextSize = Main.fontMouseText.MeasureString("Settings");
                    Vector2 settingsAboutSize = Main.fontMouseText.MeasureString(Lang.inter[62]);
                    Vector2 settingsAbout2Size = Main.fontDeathText.MeasureString(Lang.inter[62]);
                    // Ratio of the mouse-font width of "Settings" to the mouse-font width of
                    // Lang.inter[62]. It multiplies the animated scale, so the button's size
                    // follows that pair of string widths.
                    float textScale = settingsTextSize.X / settingsAboutSize.X;
                    // While hovered, the scale grows by 0.02 per call until it passes 0.96.
                    // Otherwise it shrinks back toward 0.8, which gives a smooth grow and shrink
                    // over about eight calls.
                    if (mouseOverHero)
                    {
                        if (heroScale < 0.96)
                            heroScale += 0.02f;
                    }
                    else if (heroScale > 0.8)
                    {
                        heroScale -= 0.02f;
                    }
                    // Passes 0–3 draw the text in black shifted 2 pixels left, right, up, and
                    // down. Pass 4 draws it in white on top, which gives an outline. The white
                    // pass must stay last or the black copies would cover it.
                    for (int i = 0; i < 5; i++)
                    {
                        int diffX = 0;
                        int diffY = 0;
                        Color textColor = Color.Black;
                        if (i == 0)
                        {
                            diffX = -2;
                        }
                        if (i == 1)
                        {
                            diffX = 2;
                        }
                        if (i == 2)
                        {
                            diffY = -2;
                        }
                        if (i == 3)
                        {
                            diffY = 2;
                        }
                        if (i == 4)
                        {
                            textColor = Color.White;
                        }
                        // The origin mixes half the mouse-font width of "Hero" with half the
                        // death-font height of Lang.inter[62]. The drawn glyphs use fontDeathText.
                        Main.spriteBatch.DrawString(Main.fontDeathText, helloText, new Vector2(xLoc + diffX - 400, yLoc + diffY), textColor, 0f, new Vector2(helloTextSize.X / 2, settingsAbout2Size.Y / 2), (heroScale - 0.2f) * textScale, SpriteEffects.None, 0f);
                    }
                    // Hit box: the death-font size of Lang.inter[62] centred on (xLoc - 400,
                    // yLoc), with the bottom edge pulled up 10 pixels. It does not track
                    // heroScale, so the clickable area stays fixed while the text grows.
                    if (Main.mouseX > xLoc - settingsAbout2Size.X / 2 - 400 && Main.mouseX < xLoc + (settingsAbout2Size.X / 2) - 400 && Main.mouseY > yLoc - settingsAbout2Size.Y / 2 && Main.mouseY < yLoc + (settingsAbout2Size.Y / 2) - 10)
                    {
                        if (!mouseOverHero)
                        {
                            // Sound 12 plays only on the transition into hover, because
                            // mouseOverHero is still false from the previous call.
                            Main.PlaySound(12, -1, -1, 1);
                        }
                        mouseOverHero = true;
                        // Marks the local player's mouseInterface so the rest of the game can tell
                        // the cursor is over this button.
                        Main.player[Main.myPlayer].mouseInterface = true;
                        // A click needs both mouseLeftRelease and mouseLeft. The hover state and
                        // scale are reset before HeroMenu.Open, so the button is at rest when it
                        // is next drawn.
                        if (Main.mouseLeftRelease && Main.mouseLeft)
                        {
                            mouseOverHero = false;
                            heroScale = 0.8f;
                            HeroMenu.Open();
                        }
                    }
                    else
                    {
                        mouseOverHero = false;
                    }
                }
                return false;
            }

        }

        /// <summary>
        /// Draws the Leave Instance button with the same outline, hover, and click pattern as the
        /// Hero button. It is only active in adventure mode inside an instance map, with the
        /// inventory open or the player a ghost. It returns false on every path.
        /// </summary>
        static bool DrawInstanceInterface(Main TerrariaMainClass)
        {
            if (!Main.adventureMod || !Main.currentMap.isInstance)
            {
                return false;
            }

            if (Main.playerInventory || Main.player[Main.myPlayer].ghost)
            {
                // Centred at screenWidth - 840 after the later -400 shift. On a 1920-wide screen
                // that is X 1080, left of the Hero button at 1410.
                int xLoc = Main.screenWidth - 440;
                int yLoc = Main.screenHeight - 20;
                string leaveText = "Leave Instance";
                Vector2 leaveTextSize = Main.fontMouseText.MeasureString(leaveText);
                Vector2 settingsTextSize = Main.fontMouseText.MeasureString("Leave Instance");
                Vector2 leaveInstanceSize = Main.fontDeathText.MeasureString("Leave Instance");
                float textScale = settingsTextSize.X / leaveInstanceSize.X;
                // textScale ends as 1, so the drawn scale is just leaveScale - 0.2.
                textScale = 1;

                if (mouseOverLeave)
                {
                    if (leaveScale < 0.96)
                        leaveScale += 0.02f;
                }
                else if (leaveScale > 0.8)
                {
                    leaveScale -= 0.02f;
                }
                for (int i = 0; i < 5; i++)
                {
                    int diffX = 0;
                    int diffY = 0;
                    Color textColor = Color.Black;
                    if (i == 0)
                    {
                        diffX = -2;
                    }
                    if (i == 1)
                    {
                        diffX = 2;
                    }
                    if (i == 2)
                    {
                        diffY = -2;
                    }
                    if (i == 3)
                    {
                        diffY = 2;
                    }
                    if (i == 4)
                    {
                        textColor = Color.White;
                    }
                    Main.spriteBatch.DrawString(Main.fontDeathText, leaveText, new Vector2((xLoc + diffX) - 400, yLoc + diffY), textColor, 0f, new Vector2(leaveTextSize.X / 2, leaveInstanceSize.Y / 2), (leaveScale - 0.2f) * textScale, SpriteEffects.None, 0f);
                }
                // Hit box: the death-font size of "Leave Instance" centred on (xLoc - 400, yLoc),
                // with the bottom pulled up 10 pixels. Like the Hero box, it does not grow with
                // the text.
                if (Main.mouseX > xLoc - leaveInstanceSize.X / 2 - 400 && Main.mouseX < xLoc + (leaveInstanceSize.X / 2) - 400 && Main.mouseY > yLoc - leaveInstanceSize.Y / 2 && Main.mouseY < yLoc + (leaveInstanceSize.Y / 2) - 10)
                {
                    if (!mouseOverLeave)
                    {
                        Main.PlaySound(12, -1, -1, 1);
                    }
                    mouseOverLeave = true;
                    Main.player[Main.myPlayer].mouseInterface = true;
                    if (Main.mouseLeftRelease && Main.mouseLeft)
                    {
                        mouseOverLeave = false;
                        leaveScale = 0.8f;
                        // Hover state and scale are cleared before leaveInstance runs, so a new
                        // screen does not start with the enlarged button.
                        Main.player[Main.myPlayer].leaveInstance();
                    }
                }
                else
                {
                    mouseOverLeave = false;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws the skill rows of the local player, positioned from sX. The combat row is always
        /// shown and the non-combat row only with the inventory open. DrawMouseOver hit-tests the
        /// same pixel ranges.
        /// </summary>
        public static void GUIBarsDrawInner(int sX)
        {
            if (!Main.adventureMod)
                return;

            string meleeLiteral = "Combat:";
            string meleeLvl = Main.player[Main.myPlayer].meleeLvl.ToString();
            string rangeLvl = Main.player[Main.myPlayer].rangeLvl.ToString();
            string magicLvl = Main.player[Main.myPlayer].magicLvl.ToString();
            string summonLvl = "?";
            string miningLiteral = "Non-Combat:";
            string miningLvl = Main.player[Main.myPlayer].miningLvl.ToString();
            string craftingLvl = Main.player[Main.myPlayer].craftingLvl.ToString();
            string chemistryLvl = Main.player[Main.myPlayer].chemistryLvl.ToString();
            string fishingLvl = Main.player[Main.myPlayer].fishingLvl.ToString();
            string meleeXPHover = "EXP to Lvl: " + Main.player[Main.myPlayer].meleeXP + "/" + Main.player[Main.myPlayer].meleeXPtoNext;
            string rangeXPHover = "EXP to Lvl: " + Main.player[Main.myPlayer].rangeXP + "/" + Main.player[Main.myPlayer].rangeXPtoNext;
            string magicXPHover = "EXP to Lvl: " + Main.player[Main.myPlayer].magicXP + "/" + Main.player[Main.myPlayer].magicXPtoNext;
            string summoningXPHover = "?";
            Vector2 meleeLiteralSize = Main.fontMouseText.MeasureString(meleeLiteral);
            Vector2 miningLiteralSize = Main.fontMouseText.MeasureString(miningLiteral);
            Vector2 meleeXPHoverSize100 = Main.fontMouseText.MeasureString("100");
            Vector2 rangeXPHoverSize100 = Main.fontMouseText.MeasureString("100");
            Vector2 magicXPHoverSize100 = Main.fontMouseText.MeasureString("100");
            Vector2 meleeXPHoverSize = Main.fontMouseText.MeasureString(meleeXPHover);
            Vector2 rangeXPHoverSize = Main.fontMouseText.MeasureString(rangeXPHover);
            Vector2 magicXPHoverSize = Main.fontMouseText.MeasureString(magicXPHover);
            Vector2 summoningXPHoverSize = Main.fontMouseText.MeasureString(summonLvl);
            // The label is centred at sX + 240 and 6 pixels from the top. Every colour channel,
            // alpha included, uses Main.mouseTextColor.
            Main.spriteBatch.DrawString(Main.fontMouseText, meleeLiteral, new Vector2((240f - meleeLiteralSize.X * 0.5f) + (float)sX, 6f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            Texture2D swd = Main.itemTexture[4];
            // Icons are drawn at the given scale with an origin of that same fraction of the
            // texture size. X is shifted by the same amount, so the icon's left edge sits near the
            // fixed offset.
            Main.spriteBatch.Draw(swd, new Vector2((float)(120 + sX + swd.Width * 0.7f), 46f), new Microsoft.Xna.Framework.Rectangle(0, 0, swd.Width, swd.Height), new Color(200, 200, 200, 200), 0f, new Vector2(swd.Width * 0.7f, swd.Height * 0.7f), 0.7f, SpriteEffects.None, 0f);
            // Level numbers sit at Y 32 with X offsets of 150, 230, 310, and 390 plus half the
            // heart texture width. DrawMouseOver's boxes span Y 32–49 to cover them.
            Main.spriteBatch.DrawString(Main.fontMouseText, meleeLvl, new Vector2((float)(150 + sX + Main.heartTexture.Width / 2), 32f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            Texture2D bat = Main.itemTexture[39];
            Main.spriteBatch.Draw(bat, new Vector2((float)(213 + sX + bat.Width * 0.8f), 46f), new Microsoft.Xna.Framework.Rectangle(0, 0, bat.Width, bat.Height), new Color(200, 200, 200, 200), -0.5f, new Vector2(bat.Width * 0.8f, bat.Height * 0.8f), 0.8f, SpriteEffects.None, 0f);
            Main.spriteBatch.DrawString(Main.fontMouseText, rangeLvl, new Vector2((float)(230 + sX + Main.heartTexture.Width / 2), 32f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            Texture2D wnd = Main.itemTexture[238];
            // This icon is centred on its own half size, so it is drawn about its middle at 0.647
            // scale. The Y term with wnd.Height - wnd.Height adds nothing.
            Main.spriteBatch.Draw(wnd, new Vector2((float)(280 + sX + wnd.Width / 2), 32f + (float)((float)(wnd.Height - wnd.Height) / 2f) + (float)(wnd.Height / 2)), new Microsoft.Xna.Framework.Rectangle(0, 0, wnd.Width, wnd.Height), new Color(200, 200, 200, 200), 0f, new Vector2((float)(wnd.Width / 2), (float)(wnd.Height / 2)), 0.647f, SpriteEffects.None, 0f);
            Main.spriteBatch.DrawString(Main.fontMouseText, magicLvl, new Vector2((float)(310 + sX + Main.heartTexture.Width / 2), 32f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            Texture2D sum = Main.itemTexture[4214];
            Main.spriteBatch.Draw(sum, new Vector2((float)(360 + sX + sum.Width / 2), 29f + (float)(sum.Height / 2)), new Microsoft.Xna.Framework.Rectangle(0, 0, sum.Width, sum.Height), new Color(200, 200, 200, 200), 0f, new Vector2((float)(sum.Width / 2), (float)(sum.Height / 2)), 0.647f, SpriteEffects.None, 0f);
            Main.spriteBatch.DrawString(Main.fontMouseText, summonLvl, new Vector2((float)(390 + sX + Main.heartTexture.Width / 2), 32f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));

            // The non-combat row sits 62 pixels below the combat row, with levels at Y 94.
            // DrawMouseOver requires Main.playerInventory for the matching tooltips, so hidden
            // numbers never show tooltips.
            if (Main.playerInventory)
            {
                Main.spriteBatch.DrawString(Main.fontMouseText, miningLiteral, new Vector2((217f - meleeLiteralSize.X * 0.5f) + (float)sX, 68f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
                Texture2D hps = Main.itemTexture[1];
                Main.spriteBatch.Draw(hps, new Vector2((float)(120 + sX + hps.Width * 0.7f), 108f), new Microsoft.Xna.Framework.Rectangle(0, 0, hps.Width, hps.Height), new Color(200, 200, 200, 200), 0f, new Vector2(hps.Width * 0.7f, hps.Height * 0.7f), 0.7f, SpriteEffects.None, 0f);
                Main.spriteBatch.DrawString(Main.fontMouseText, miningLvl, new Vector2((float)(140 + sX + Main.heartTexture.Width / 2), 94f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
                Texture2D hmc = Main.itemTexture[35];
                Texture2D hax = Main.itemTexture[7];
                Main.spriteBatch.Draw(hmc, new Vector2((float)(210 + sX + hmc.Width * 0.7f), 112f), new Microsoft.Xna.Framework.Rectangle(0, 0, hmc.Width, hmc.Height), new Color(200, 200, 200, 200), 0f, new Vector2(hmc.Width * 0.7f, hmc.Height * 0.7f), 0.7f, SpriteEffects.None, 0f);
                Main.spriteBatch.Draw(hax, new Vector2((float)(203 + sX + hax.Width * 0.7f), 108f), new Microsoft.Xna.Framework.Rectangle(0, 0, hax.Width, hax.Height), new Color(200, 200, 200, 200), 0f, new Vector2(hax.Width * 0.7f, hax.Height * 0.7f), 0.7f, SpriteEffects.None, 0f);
                Main.spriteBatch.DrawString(Main.fontMouseText, craftingLvl, new Vector2((float)(230 + sX + Main.heartTexture.Width / 2), 94f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
                Texture2D cng = Main.itemTexture[188];
                Main.spriteBatch.Draw(cng, new Vector2((float)(290 + sX + cng.Width * 0.7f), 108f), new Microsoft.Xna.Framework.Rectangle(0, 0, cng.Width, cng.Height), new Color(200, 200, 200, 200), 0f, new Vector2(cng.Width * 0.7f, cng.Height * 0.7f), 0.8f, SpriteEffects.None, 0f);
                Main.spriteBatch.DrawString(Main.fontMouseText, chemistryLvl, new Vector2((float)(310 + sX + Main.heartTexture.Width / 2), 94f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
                Texture2D frd = Main.itemTexture[2291];
                Main.spriteBatch.Draw(frd, new Vector2((float)(360 + sX + frd.Width * 0.7f), 108f), new Microsoft.Xna.Framework.Rectangle(0, 0, frd.Width, frd.Height), new Color(200, 200, 200, 200), 0f, new Vector2(frd.Width * 0.7f, frd.Height * 0.7f), 0.7f, SpriteEffects.None, 0f);
                Main.spriteBatch.DrawString(Main.fontMouseText, fishingLvl, new Vector2((float)(390 + sX + Main.heartTexture.Width / 2), 94f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            }
            // Debug text is drawn after the bars, so with Main.debug on it appears over anything
            // drawn earlier at the same spot.
            if (Main.debug)
                DrawDebugText();
        }

        /// <summary>
        /// Lists the current map name and ID, the player's map, the previous map ID, and the
        /// current instance. Each line is a label with the value appended.
        /// </summary>
        public static void DrawDebugText()
        {
            // X is fixed at 575 regardless of screen width. The five lines sit at Y 6, 32, 58, 84,
            // and 110, 26 pixels apart.
            float xlocation = 575;
            string debugDescription = "Cur World: ";
            string debugID = "Cur World ID: ";
            string debugPlayerID = "Player Cur World ID: ";
            string debugPrevID = "Prev World ID: ";
            string debugInstanceID = "Instance World: ";

            debugDescription += Main.currentMap.MAP_NAME;
            debugID += Main.currentMap.MAP_ID;
            debugPlayerID += Main.player[Main.myPlayer].currentMap;
            debugPrevID += Main.previousMapId;
            debugInstanceID += Main.currentInstance;

            Main.spriteBatch.DrawString(Main.fontMouseText, debugDescription, new Vector2(xlocation, 6f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            Main.spriteBatch.DrawString(Main.fontMouseText, debugID, new Vector2(xlocation, 32f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            Main.spriteBatch.DrawString(Main.fontMouseText, debugPlayerID, new Vector2(xlocation, 58f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            Main.spriteBatch.DrawString(Main.fontMouseText, debugPrevID, new Vector2(xlocation, 84f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
            Main.spriteBatch.DrawString(Main.fontMouseText, debugInstanceID, new Vector2(xlocation, 110f), new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor));
        }

        /// <summary>
        /// Shows the tooltip for whichever skill number the cursor is over. sX must equal the value
        /// GUIBarsDrawInner drew with, or the boxes will not line up.
        /// </summary>
        public static void DrawMouseOver(int sX, Main TerrariaMainClass)
        {
            if (!Main.adventureMod)
                return;

            // HeroMenu.MouseOver runs first. Each skill block below only tests when Main.mouseText
            // is still false, so at most one tooltip wins per call. The order is melee, range,
            // magic, summon, then the inventory-only mining, crafting, chemistry, and fishing.
            HeroMenu.MouseOver();
            if (!Main.mouseText)
            {
                Vector2 meleeLiteralSizePlayer = Main.fontMouseText.MeasureString("Melee Lvl: 100");
                // A box 60 pixels wide from sX + 118 and rows 32–49, matching where the melee icon
                // and number are drawn. Bounds are strict, so the edge pixels do not count.
                if (Main.mouseX > 118 + sX && Main.mouseX < 178 + sX && Main.mouseY > 32 && Main.mouseY < 49)
                {
                    // showItemIcon is turned off so the held-item cursor icon does not sit over
                    // the tooltip.
                    Main.player[Main.myPlayer].showItemIcon = false;
                    string meleeMouseText = "Melee Lvl: " + Main.player[Main.myPlayer].meleeLvl.ToString();
                    meleeMouseText = meleeMouseText + "\nCurrent XP: " + Main.player[Main.myPlayer].meleeXP.ToString();
                    meleeMouseText = meleeMouseText + "\nNext level: " + Main.player[Main.myPlayer].meleeXPtoNext.ToString();
                    // Remainder is XP still needed. With meleeXPtoNext 150 and meleeXP 120, it
                    // shows 30.
                    meleeMouseText = meleeMouseText + "\nRemainder: " + (Main.player[Main.myPlayer].meleeXPtoNext - Main.player[Main.myPlayer].meleeXP).ToString();
                    meleeMouseText = meleeMouseText + "\nMelee total XP: " + Main.player[Main.myPlayer].meleeXPTotal.ToString();

                    TerrariaMainClass.MouseText(meleeMouseText);
                    // Setting Main.mouseText stops every later block in this method from showing a
                    // second tooltip on the same call.
                    Main.mouseText = true;
                }
            }

            if (!Main.mouseText)
            {
                Vector2 rangeLiteralSizePlayer = Main.fontMouseText.MeasureString("Range Lvl: 100");
                if (Main.mouseX > 207 + sX && Main.mouseX < 267 + sX && Main.mouseY > 32 && Main.mouseY < 49)
                {
                    Main.player[Main.myPlayer].showItemIcon = false;
                    string rangeMouseText = "Range Lvl: " + Main.player[Main.myPlayer].rangeLvl.ToString();
                    rangeMouseText = rangeMouseText + "\nCurrent XP: " + Main.player[Main.myPlayer].rangeXP.ToString();
                    rangeMouseText = rangeMouseText + "\nNext level: " + Main.player[Main.myPlayer].rangeXPtoNext.ToString();
                    rangeMouseText = rangeMouseText + "\nRemainder: " + (Main.player[Main.myPlayer].rangeXPtoNext - Main.player[Main.myPlayer].rangeXP).ToString();
                    rangeMouseText = rangeMouseText + "\nRange total XP: " + Main.player[Main.myPlayer].rangeXPTotal.ToString();

                    TerrariaMainClass.MouseText(rangeMouseText);
                    Main.mouseText = true;
                }
            }

            if (!Main.mouseText)
            {
                Vector2 magicLiteralSizePlayer = Main.fontMouseText.MeasureString("Magic Lvl: 100");
                if (Main.mouseX > 286 + sX && Main.mouseX < 346 + sX && Main.mouseY > 32 && Main.mouseY < 49)
                {
                    Main.player[Main.myPlayer].showItemIcon = false;
                    string magicMouseText = "Magic Lvl: " + Main.player[Main.myPlayer].magicLvl.ToString();
                    magicMouseText = magicMouseText + "\nCurrent XP: " + Main.player[Main.myPlayer].magicXP.ToString();
                    magicMouseText = magicMouseText + "\nNext level: " + Main.player[Main.myPlayer].magicXPtoNext.ToString();
                    magicMouseText = magicMouseText + "\nRemainder: " + (Main.player[Main.myPlayer].magicXPtoNext - Main.player[Main.myPlayer].magicXP).ToString();
                    magicMouseText = magicMouseText + "\nMagic total XP: " + Main.player[Main.myPlayer].magicXPTotal.ToString();

                    TerrariaMainClass.MouseText(magicMouseText);
                    Main.mouseText = true;
                }
            }

            if (!Main.mouseText)
            {
                Vector2 summonLiteralSizePlayer = Main.fontMouseText.MeasureString("Summoning Lvl: 100");
                // The summon slot has no stats to show, so its tooltip is a fixed placeholder
                // string.
                if (Main.mouseX > 366 + sX && Main.mouseX < 426 + sX && Main.mouseY > 32 && Main.mouseY < 49)
                {
                    Main.player[Main.myPlayer].showItemIcon = false;
                    string summonMouseText = "???";

                    TerrariaMainClass.MouseText(summonMouseText);
                    Main.mouseText = true;
                }
            }
            // The non-combat boxes use rows 94–111 and also need the inventory open, matching when
            // GUIBarsDrawInner draws that row.
            if (!Main.mouseText && Main.playerInventory)
            {
                Vector2 miningLiteralSizePlayer = Main.fontMouseText.MeasureString("Mining Lvl: 100");

                if (Main.mouseX > 118 + sX && Main.mouseX < 178 + sX && Main.mouseY > 94 && Main.mouseY < 111)
                {
                    Main.player[Main.myPlayer].showItemIcon = false;
                    string miningMouseText = "Mining Lvl: " + Main.player[Main.myPlayer].miningLvl.ToString();
                    miningMouseText = miningMouseText + "\nCurrent XP: " + Main.player[Main.myPlayer].miningXP.ToString();
                    miningMouseText = miningMouseText + "\nNext level: " + Main.player[Main.myPlayer].miningXPtoNext.ToString();
                    miningMouseText = miningMouseText + "\nRemainder: " + (Main.player[Main.myPlayer].miningXPtoNext - Main.player[Main.myPlayer].miningXP).ToString();
                    miningMouseText = miningMouseText + "\nMining total XP: " + Main.player[Main.myPlayer].miningXPTotal.ToString();

                    TerrariaMainClass.MouseText(miningMouseText);
                    Main.mouseText = true;
                }
            }

            if (!Main.mouseText && Main.playerInventory)
            {
                Vector2 craftingLiteralSizePlayer = Main.fontMouseText.MeasureString("Crafting Lvl: 100");
                if (Main.mouseX > 203 + sX && Main.mouseX < 263 + sX && Main.mouseY > 94 && Main.mouseY < 111)
                {
                    Main.player[Main.myPlayer].showItemIcon = false;
                    string craftingMouseText = "Crafting Lvl: " + Main.player[Main.myPlayer].craftingLvl.ToString();
                    craftingMouseText = craftingMouseText + "\nCurrent XP: " + Main.player[Main.myPlayer].craftingXP.ToString();
                    craftingMouseText = craftingMouseText + "\nNext level: " + Main.player[Main.myPlayer].craftingXPtoNext.ToString();
                    craftingMouseText = craftingMouseText + "\nRemainder: " + (Main.player[Main.myPlayer].craftingXPtoNext - Main.player[Main.myPlayer].craftingXP).ToString();
                    craftingMouseText = craftingMouseText + "\nCrafting total XP: " + Main.player[Main.myPlayer].craftingXPTotal.ToString();

                    TerrariaMainClass.MouseText(craftingMouseText);
                    Main.mouseText = true;
                }
            }
            if (!Main.mouseText && Main.playerInventory)
            {
                Vector2 chemistryLiteralSizePlayer = Main.fontMouseText.MeasureString("Chemistry Lvl: 100");
                if (Main.mouseX > 290 + sX && Main.mouseX < 350 + sX && Main.mouseY > 94 && Main.mouseY < 111)
                {
                    Main.player[Main.myPlayer].showItemIcon = false;
                    string chemistryMouseText = "Chemistry Lvl: " + Main.player[Main.myPlayer].chemistryLvl.ToString();
                    chemistryMouseText = chemistryMouseText + "\nCurrent XP: " + Main.player[Main.myPlayer].chemistryXP.ToString();
                    chemistryMouseText = chemistryMouseText + "\nNext level: " + Main.player[Main.myPlayer].chemistryXPtoNext.ToString();
                    chemistryMouseText = chemistryMouseText + "\nRemainder: " + (Main.player[Main.myPlayer].chemistryXPtoNext - Main.player[Main.myPlayer].chemistryXP).ToString();
                    chemistryMouseText = chemistryMouseText + "\nChemistry total XP: " + Main.player[Main.myPlayer].chemistryXPTotal.ToString();

                    TerrariaMainClass.MouseText(chemistryMouseText);
                    Main.mouseText = true;
                }
            }
            if (!Main.mouseText && Main.playerInventory)
            {
                Vector2 fishingLiteralSizePlayer = Main.fontMouseText.MeasureString("Fishing Lvl: 100");
                if (Main.mouseX > 360 + sX && Main.mouseX < 420 + sX && Main.mouseY > 94 && Main.mouseY < 111)
                {
                    Main.player[Main.myPlayer].showItemIcon = false;
                    string fishingMouseText = "Fishing Lvl: " + Main.player[Main.myPlayer].fishingLvl.ToString();
                    fishingMouseText = fishingMouseText + "\nCurrent XP: " + Main.player[Main.myPlayer].fishingXP.ToString();
                    fishingMouseText = fishingMouseText + "\nNext level: " + Main.player[Main.myPlayer].fishingXPtoNext.ToString();
                    fishingMouseText = fishingMouseText + "\nRemainder: " + (Main.player[Main.myPlayer].fishingXPtoNext - Main.player[Main.myPlayer].fishingXP).ToString();
                    fishingMouseText = fishingMouseText + "\nFishing total XP: " + Main.player[Main.myPlayer].fishingXPTotal.ToString();

                    TerrariaMainClass.MouseText(fishingMouseText);
                    Main.mouseText = true;
                }
            }
        }

        /// <summary>
        /// Resets the Hero button to its resting size. mouseOverHero is left as it is.
        /// </summary>
        public static void UpdateMenu()
        {
            heroScale = 0.8f;
        }

        /// <summary>
        /// Returns Lang.inter[64] when the local player is talking to one of the quest-giver NPC
        /// types for the current world, or an empty string otherwise. DrawQuestOptions skips
        /// drawing when it gets the empty string.
        /// </summary>
        public static string DrawQuestChat()
        {
            string questChatText = "";

            // Indexes Main.npc with the player's talkNPC on each comparison, so talkNPC must be a
            // valid slot before this is called. In Main.Sivania, six NPC types qualify. The other
            // worlds each accept a single type.
            if (Main.worldID == Main.Sivania.MAP_ID && (Main.npc[Main.player[Main.myPlayer].talkNPC].type == NPCID.Guide || Main.npc[Main.player[Main.myPlayer].talkNPC].type == 38 || Main.npc[Main.player[Main.myPlayer].talkNPC].type == 553 || Main.npc[Main.player[Main.myPlayer].talkNPC].type == 555 || Main.npc[Main.player[Main.myPlayer].talkNPC].type == 554 || Main.npc[Main.player[Main.myPlayer].talkNPC].type == NPCID.Dryad))
            {
                questChatText = Lang.inter[64];
            }
            else if (Main.worldID == Main.OdinsFjord.MAP_ID && Main.npc[Main.player[Main.myPlayer].talkNPC].type == 548)
            {
                questChatText = Lang.inter[64];
            }
            else if (Main.worldID == 1250247972 && Main.npc[Main.player[Main.myPlayer].talkNPC].type == 20)
            {
                questChatText = Lang.inter[64];
            }
            else if (Main.worldID == Main.Ferrousanguis.MAP_ID && Main.npc[Main.player[Main.myPlayer].talkNPC].type == 561)
            {
                questChatText = Lang.inter[64];
            }
            else if (Main.worldID == Main.TutorialIsland.MAP_ID && Main.npc[Main.player[Main.myPlayer].talkNPC].type == 571)
            {
                questChatText = Lang.inter[64];
            }
            return questChatText;
        }

        /// <summary>
        /// Draws the quest option to the right of the existing chat options and returns the updated
        /// hover state. The caller must store the returned chatFocus and pass it back next call, or
        /// the hover sounds will repeat.
        /// </summary>
        public static bool DrawQuestOptions(int chatLines, int optionX, int xOffset, bool chatFocus, string questText, Color textColor)
        {
            // An empty questText, which DrawQuestChat returns when no quest NPC matches, draws
            // nothing and gives back chatFocus unchanged.
            if (questText != "")
            {
                // X sits one text-width past optionX plus xOffset, and Y steps 30 pixels per chat
                // line from 130. For example, chatLines 3 gives Y 220.
                int mouseTextLocX = optionX + (int)Main.fontMouseText.MeasureString(questText).X + xOffset;
                int mouseTextLocY = 130 + (chatLines * 30);
                float optionScale = 0.9f;

                // The hit box is the unscaled text size from that top-left corner, so it does not
                // change with the 0.9 or 1.1 scale.
                if (Main.mouseX > mouseTextLocX && Main.mouseX < mouseTextLocX + Main.fontMouseText.MeasureString(questText).X && Main.mouseY > mouseTextLocY && Main.mouseY < mouseTextLocY + Main.fontMouseText.MeasureString(questText).Y)
                {
                    Main.player[Main.myPlayer].mouseInterface = true;
                    optionScale = 1.1f;
                    // The sound plays on entering hover and again on leaving it, because each
                    // branch checks the previous chatFocus before overwriting it.
                    if (!chatFocus)
                    {
                        Main.PlaySound(12, -1, -1, 1);
                    }
                    chatFocus = true;
                    // releaseUseItem is cleared while hovering the option.
                    Main.player[Main.myPlayer].releaseUseItem = false;
                }
                else
                {
                    if (chatFocus)
                    {
                        Main.PlaySound(12, -1, -1, 1);
                    }
                    chatFocus = false;
                }

                // The origin is half the text size and the position is offset by the same amount.
                // At scale 1 the text's top-left is the hit box corner, and other scales grow or
                // shrink it about the centre.
                Vector2 optionTextSize = Main.fontMouseText.MeasureString(questText) * 0.5f;
                Utils.DrawBorderStringFourWay(Main.spriteBatch, Main.fontMouseText, questText, (float)mouseTextLocX + optionTextSize.X, (float)mouseTextLocY + optionTextSize.Y, textColor, Color.Black, optionTextSize, optionScale);
            }

            return chatFocus; 
        }

        /// <summary>
        /// Runs the chat action for certain NPC types and returns true when the talked-to NPC's
        /// type is one of them, false otherwise. Types 548, 553, and 369 open a shop, 567 handles a
        /// jail fee, and 587 handles patron rewards.
        /// </summary>
        public static bool SetupMainChatFocus(Main mainInstance, int fee)
        {
            bool solvedNPCDialogue = false;

            // The shop cases close quest chat, open the inventory, clear the chat text, set
            // Main.npcShop, and fill that shop through SetupShop on the given Main. The shop must
            // be set up after npcShop is assigned, since SetupShop reads it as the index.
            if (Main.npc[Main.player[Main.myPlayer].talkNPC].type == 548)
            {
                Main.player[Main.myPlayer].questChatOpen = false;
                Main.playerInventory = true;
                Main.npcChatText = "";
                Main.npcShop = 21;
                mainInstance.shop[Main.npcShop].SetupShop(Main.npcShop);
                Main.PlaySound(12, -1, -1, 1);
                solvedNPCDialogue = true;
            }
            else if (Main.npc[Main.player[Main.myPlayer].talkNPC].type == 553)
            {
                Main.player[Main.myPlayer].questChatOpen = false;
                Main.playerInventory = true;
                Main.npcChatText = "";
                Main.npcShop = 23;
                mainInstance.shop[Main.npcShop].SetupShop(Main.npcShop);
                Main.PlaySound(12, -1, -1, 1);
                solvedNPCDialogue = true;
            }
            else if (Main.npc[Main.player[Main.myPlayer].talkNPC].type == 369)
            {
                Main.player[Main.myPlayer].questChatOpen = false;
                Main.playerInventory = true;
                Main.npcChatText = "";
                Main.npcShop = 24;
                mainInstance.shop[Main.npcShop].SetupShop(Main.npcShop);
                Main.PlaySound(12, -1, -1, 1);
                solvedNPCDialogue = true;
            }
            else if (Main.npc[Main.player[Main.myPlayer].talkNPC].type == 567)
            {
                Main.PlaySound(12, -1, -1, 1);
                // The fee is only taken when it is positive and the player is in a jail cell.
                // Otherwise the NPC refuses with its own line.
                if (fee > 0 && Main.player[Main.myPlayer].inJailCell())
                {
                    // BuyItem's result decides the outcome. On success the door opens and the
                    // player is released. On failure only the chat text changes and the jailed
                    // state stays.
                    if (Main.player[Main.myPlayer].BuyItem(fee))
                    {
                        Main.PlaySound(2, -1, -1, 4);
                        // Each map has its own door coordinates. On any other map no door is
                        // opened, but the rest of the release still runs.
                        if (Main.currentMap == Main.Sivania)
                        {
                            STWMap.OpenLargeDoor(3534, 844, 11);
                        }
                        else if (Main.currentMap == Main.Ferrousanguis)
                        {
                            STWMap.OpenLargeDoor(5719, 785);
                        }
                        
                        Main.npcChatText = "";
                        string chatText = "A pleasure doing business with yah.";
                        // The reply appears as an overhead bubble, which drawNPCOverheadChat later
                        // ticks and draws. Main.npcChatText is cleared just before so the dialog
                        // box goes empty.
                        Main.npc[Main.player[Main.myPlayer].talkNPC].chatOverhead.NewMessage(chatText, Color.White, chatText.Length);
                        Main.player[Main.myPlayer].RemoveSpawn();
                        // RemoveSpawn runs before jailed is cleared.
                        Main.player[Main.myPlayer].jailed = false;
                    }
                    else
                    {
                        Main.npcChatText = "If you can't afford it you'll just have to serve your time.";
                    }
                }
                else
                {
                    Main.npcChatText = "Bribe?! What? I don't take bribes. Get out!";
                }
                solvedNPCDialogue = true;
            }
            else if (Main.npc[Main.player[Main.myPlayer].talkNPC].type == 587)
            {
                Main.PlaySound(12, -1, -1, 1);
                // Rewards stack by tier: Bronze gets item 4215, Silver gets 4215 and 4216, and
                // Gold, Amethyst, Ruby, and Diamond get 4215, 4216, and 4217. A patron of any
                // other tier gets no items but still sees the thank-you text.
                if (Main.playerPatron.isPatron())
                {
                    if (Main.playerPatron.getTier() == PatronTier.Bronze)
                    {
                        Main.player[Main.myPlayer].PutItemInInventory(4215, -1, 1);
                    }
                    if (Main.playerPatron.getTier() == PatronTier.Silver)
                    {
                        Main.player[Main.myPlayer].PutItemInInventory(4215, -1, 1);
                        Main.player[Main.myPlayer].PutItemInInventory(4216, -1, 1);
                    }
                    if (Main.playerPatron.getTier() == PatronTier.Gold || Main.playerPatron.getTier() == PatronTier.Amethyst || Main.playerPatron.getTier() == PatronTier.Ruby || Main.playerPatron.getTier() == PatronTier.Diamond)
                    {
                        Main.player[Main.myPlayer].PutItemInInventory(4215, -1, 1);
                        Main.player[Main.myPlayer].PutItemInInventory(4216, -1, 1);
                        Main.player[Main.myPlayer].PutItemInInventory(4217, -1, 1);
                    }
                    Main.npcChatText = "Enjoy your reward and thank you again for your support of STW!";
                }
                else
                {
                    Main.npcChatText = "We appreciate your interest in becoming a Patron of STW!";
                    // For non-patrons this launches a fixed web address through Process.Start and
                    // sets the interest message.
                    Process.Start("https://patreon.com/ExampleCreator");
                }
                solvedNPCDialogue = true;
            }

            // True only when one of the handled NPC types matched, so the caller can tell whether
            // this method handled the dialogue.
            return solvedNPCDialogue;
        }
    }
}
