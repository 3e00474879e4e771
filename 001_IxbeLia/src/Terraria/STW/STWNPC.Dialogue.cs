/*
 * Runs two kinds of NPC-driven dialogue on static state: a fishing challenge handled through the
 * chat window for the local player, and scripted overhead conversations between NPCs.
 * handleFishingChallenge either starts a challenge or, on a later call, takes matching fish from
 * the inventory, reports progress and, once all three are turned in or the timer is zero, resets
 * the challenge and grants fishing experience. UpdateOverheadMessages walks the conversations
 * table, where each entry holds the current step of a back-and-forth exchange. It hands the next
 * line to the next speaker's OverheadMessage once the previous speaker's pause has reached zero.
 */
using System;
using System.Collections.Generic;
using Terraria.IO;
using Terraria.Graphics;
using Terraria.STWID;
using Terraria.Localization;
using Microsoft.Xna.Framework;
using Terraria.GameContent.UI;
using Terraria.GameContent.Tile_Entities;
using Terraria.Audio;
using Terraria.GameContent.Achievements;
using Terraria.ID;
using Terraria.Shaders;
using Terraria.UI.Chat;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using Terraria.DataStructures;

namespace Terraria.STW
{
    public partial class STWNPC : NPC
    {
        /// <summary>
        /// Holds one line of speech shown above an NPC: its raw text, the chat snippets parsed from
        /// it, their measured size and two countdowns set in proportion to a display time.
        /// </summary>
        public struct OverheadMessage
        {
            public string chatText;
            public Terraria.UI.Chat.TextSnippet[] snippets;
            public Vector2 messageSize;
            public int timeLeft;
            public int pauseTime;

            /// <summary>
            /// Replaces the whole message at once, recomputing snippets and size from the new text
            /// so they always match it. timeLeft is three times displayTime and pauseTime twice it,
            /// so pauseTime is always the smaller: a displayTime of 40 gives timeLeft 120 and
            /// pauseTime 80.
            /// </summary>
            public void NewMessage(string message, Color color, int displayTime)
            {
                chatText = message;
                snippets = ChatManager.ParseMessage(chatText, color);
                messageSize = ChatManager.GetStringSize(Main.fontMouseText, snippets, Vector2.One, -1.0f);
                timeLeft = displayTime * 3;
                pauseTime = displayTime * 2;
            }
        }

        /// <summary>
        /// Static, so one map is shared by every STWNPC instance; each int key holds a list of
        /// quest IDs.
        /// </summary>
        public static Dictionary<int, List<STWQuestID>> npcQuestsMap = new Dictionary<int, List<STWQuestID>>();

        /// <summary>
        /// Maps each scripted conversation to its current step; UpdateOverheadMessages reads and
        /// advances these values, and the listed entry starts at step 0.
        /// </summary>
        public static Dictionary<STWLang.STWConvoID, int> conversations = new Dictionary<STWLang.STWConvoID, int> 
        {
            {STWLang.STWConvoID.CorruptDevoteAndBoundDryad, 0},
        };

        /// <summary>
        /// Acts on Main.myPlayer only. A call while no challenge is active starts one; later calls
        /// turn in fish and, when the challenge is over, pay out experience.
        /// </summary>
        public static void handleFishingChallenge()
        {
            Main.npcChatCornerItem = 0;
            Main.PlaySound(12, -1, -1, 1);
            // Taken before the timer is reset to 0 further down, so finishing with all three fish
            // still rewards the time left: a timer of 600 gives a bonus of 60.
            int timeBonus = Main.player[Main.myPlayer].fishingTimer / 10;
            if (!Main.player[Main.myPlayer].onChallenge)
            {
                Main.player[Main.myPlayer].setFishingChallenge();
                Main.npcChatText = STWLang.STW_dialog(369, 1);
            }
            else
            {
                int invIndex = 0;
                // Each of the three target slots consumes at most one matching item, and a slot
                // that is turned in is set to -1, which is how the count below knows it is done.
                for (int j = 0; j < 3; j++)
                {
                    invIndex = Main.player[Main.myPlayer].FindItem(Main.player[Main.myPlayer].fishChallenge[j]);
                    if (invIndex != -1)
                    {
                        Main.player[Main.myPlayer].inventory[invIndex].stack--;
                        // An emptied stack is replaced with a fresh Item so no zero-stack item
                        // stays in the slot.
                        if (Main.player[Main.myPlayer].inventory[invIndex].stack <= 0)
                        {
                            Main.player[Main.myPlayer].inventory[invIndex] = new Item();
                        }
                        Main.PlaySound(24, -1, -1, 1);
                        Main.NewText("Congratulations, you have caught and turned in a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge[j]), 255, 255, 255, false);
                        Main.player[Main.myPlayer].fishChallenge[j] = -1;
                    }
                }
                // Counts slots marked -1, including ones turned in on earlier calls, so progress
                // accumulates across visits.
                int fishCaught = 0;
                for (int k = 0; k < 3; k++)
                {
                    if (Main.player[Main.myPlayer].fishChallenge[k] == -1)
                    {
                        fishCaught++;
                    }
                }
                // Reports progress while time remains; the fish still needed are listed from
                // fishChallenge2, not from fishChallenge.
                if (Main.player[Main.myPlayer].fishingTimer > 0)
                {
                    Main.npcChatText = STWLang.STW_dialog(369, 2);
                    Main.NewText("You are currently on a fishing challenge!", 255, 255, 255, false);
                    Main.NewText("You have " + (int)(Main.player[Main.myPlayer].fishingTimer / MaxMoonLordCountdown) + " minutes left!", 255, 255, 255, false);
                    Main.NewText("You still need to catch: ", 255, 255, 255, false);

                    foreach (int id in Main.player[Main.myPlayer].fishChallenge2)
                    {
                        Main.NewText(STWItem.getItemName(id), 255, 255, 255, false);
                    }
                }
                // Ends the challenge on a full catch or an expired timer; this can run in the same
                // call as the progress report above when the last fish is turned in with time
                // left.
                if (fishCaught == 3 || Main.player[Main.myPlayer].fishingTimer == 0)
                {
                    Main.player[Main.myPlayer].onChallenge = false;
                    Main.player[Main.myPlayer].fishingTimer = 0;
                    // Overwrites the three slots with zeros rather than -1, so none of them counts
                    // as caught until a fish is turned in again.
                    int[] noFish = new int[3];
                    Array.Copy(noFish, Main.player[Main.myPlayer].fishChallenge, 3);
                    Main.player[Main.myPlayer].fishChallenge2.Clear();
                    Main.PlaySound(24, -1, -1, 1);
                    // Base experience is fishingLvl * 25 per fish caught: at level 4, two fish
                    // give 200, and catching none gives 0 and grants nothing.
                    int fishingXP = Main.player[Main.myPlayer].fishingLvl * 25 * fishCaught;
                    if (fishCaught == 0)
                    {
                        Main.NewText("You didn't catch any fish! Better luck next time!", 255, 255, 255, false);
                    }
                    else if (fishCaught == 1)
                    {
                        Main.NewText("You caught 1 of 3 fish! Try harder next time for a better reward!", 255, 255, 255, false);
                        Main.player[Main.myPlayer].UpdateExperience(Skill.Fishing, fishingXP);
                    }
                    else if (fishCaught == 2)
                    {
                        Main.NewText("You caught 2 of 3 fish! Catch all 3 for the best reward!", 255, 255, 255, false);
                        Main.player[Main.myPlayer].UpdateExperience(Skill.Fishing, fishingXP);
                    }
                    else if (fishCaught == 3)
                    {
                        Main.NewText("You caught all 3 fish! You gain a huge bonus for your Master Baiting!", 255, 255, 255, false);
                        // Full catches get 1.5 times the base plus the time bonus: at level 4 the
                        // base of 300 becomes 450, and with a bonus of 60 the total is 510.
                        fishingXP = (int)((float)fishingXP * 1.5f) + timeBonus;
                        Main.player[Main.myPlayer].UpdateExperience(Skill.Fishing, fishingXP);
                    }
                }
            }
        }

        /// <summary>
        /// Advances every scripted conversation by at most one step per call.
        /// </summary>
        public static void UpdateOverheadMessages()
        {
            // Keys are copied first because the loop writes new step values into conversations,
            // and changing a Dictionary while enumerating it directly can throw.
            List<STWLang.STWConvoID> keys = new List<STWLang.STWConvoID>(conversations.Keys);

            foreach(STWLang.STWConvoID key in keys)
            {
                STWLang.STWConvoID convo = key;
                int state = conversations[convo];

                if (convo == STWLang.STWConvoID.CorruptDevoteAndBoundDryad)
                {
                    // Steps 0 to 3 alternate speakers between 557 and 558: each step waits for the
                    // last speaker's pauseTime to reach 0, gives the other speaker the line for
                    // that step, and advances.
                    switch (state)
                    {
                        case 0:
                            STWNPC npc = getNPC(557);
                            // A missing or inactive speaker skips this conversation with the step
                            // unchanged, so it resumes from the same point on a later call.
                            if (npc == null || !npc.active)
                            {
                                continue;
                            }

                            if (npc.chatOverhead.pauseTime == 0)
                            {
                                npc = getNPC(558);
                                if (npc == null || !npc.active)
                                {
                                    continue;
                                }

                                string text = STWLang.GetNPCOverheadChat(convo, state);
                                // The text length is the display time, so a 30-character line gets
                                // timeLeft 90 and pauseTime 60, and longer lines hold the
                                // conversation longer.
                                npc.chatOverhead.NewMessage((string)text, Color.White, text.Length);
                                state += 1;
                                conversations[convo] = state;
                            }
                            break;
                        case 1:
                            npc = getNPC(558);
                            if (npc == null || !npc.active)
                            {
                                continue;
                            }

                            if (npc.chatOverhead.pauseTime == 0)
                            {
                                npc = getNPC(557);
                                if (npc == null || !npc.active)
                                {
                                    continue;
                                }

                                string text = STWLang.GetNPCOverheadChat(convo, state);
                                npc.chatOverhead.NewMessage((string)text, Color.White, text.Length);
                                state += 1;
                                conversations[convo] = state;
                            }
                            break;
                        case 2:
                            npc = getNPC(557);
                            if (npc == null || !npc.active)
                            {
                                continue;
                            }

                            if (npc.chatOverhead.pauseTime == 0)
                            {
                                npc = getNPC(558);
                                if (npc == null || !npc.active)
                                {
                                    continue;
                                }

                                string text = STWLang.GetNPCOverheadChat(convo, state);
                                npc.chatOverhead.NewMessage((string)text, Color.White, text.Length);
                                state += 1;
                                conversations[convo] = state;
                            }
                            break;
                        case 3:
                            npc = getNPC(558);
                            if (npc == null || !npc.active)
                            {
                                continue;
                            }

                            if (npc.chatOverhead.pauseTime == 0)
                            {
                                npc = getNPC(557);
                                if (npc == null || !npc.active)
                                {
                                    continue;
                                }

                                string text = STWLang.GetNPCOverheadChat(convo, state);
                                npc.chatOverhead.NewMessage((string)text, Color.White, text.Length);
                                // Wraps to step 0 instead of advancing, so the exchange loops.
                                state = 0;
                                conversations[convo] = state;
                            }
                            break;
                    }
                }
            }
        }
        private static int goblinTimer = 10800;
    }
}
