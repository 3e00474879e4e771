/*
 * Supplies the English text for the game's added content: NPC dialogue, item and NPC names,
 * tooltips, sign and lore text, help pages and quest-log entries. Most methods are switches from
 * an id to a literal and return a fixed fallback when nothing matches. Several also read the local
 * player's quest data through Main.player[Main.myPlayer], and GetQuestSignText writes to it and
 * grants a reward. setLang must run first: it fills the static arrays declared at the bottom, and
 * its call to setQuestText builds the quest-log strings that getQuestLogText later stacks newest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Terraria.ID;
using Terraria.STWID;
using System.Linq;

namespace Terraria.STW
{
    /// <summary>
    /// Every member is static, so all lookups and tables are global. The string arrays at the end
    /// are shared, mutable state: setLang and setQuestText write them, and getQuestLogText and
    /// outside callers read them. Nothing here synchronises that access. Most methods return a
    /// fresh string and touch no state. The exceptions are GetQuestSignText, which changes player
    /// data, GetChestErrorText, which posts chat messages, and setLang and setQuestText, which
    /// overwrite the tables.
    /// </summary>
    public static class STWLang
    {
        /// <summary>
        /// Names the scripted overhead conversations that GetNPCOverheadChat can return.
        /// CorruptDevoteAndBoundDryad is the only value and the only case in that method's outer
        /// switch. A value added here returns an empty string for every message index until a
        /// matching case is added there too.
        /// </summary>
        public enum STWConvoID
        {
            CorruptDevoteAndBoundDryad,
        }

        /// <summary>
        /// Returns one line of an overhead conversation, chosen by conversation id and message
        /// index. The result starts as an empty string and is replaced only by a matching case. An
        /// unknown conversation, or a message index outside 0–3, therefore returns "" rather than
        /// null. A caller stepping through the lines can stop at the first empty result, because no
        /// later index in this conversation has text either.
        /// </summary>
        public static string GetNPCOverheadChat(STWConvoID convoID, int messageID)
        {
            string convoText = "";
            switch (convoID)
            {
                case STWConvoID.CorruptDevoteAndBoundDryad:
                    // Message indexes 0 to 3 form one ordered exchange; messageID 2, for example,
                    // returns the third line. Index 4 or any negative index reaches the default
                    // branch and keeps the empty string. The inner switch has no knowledge of
                    // which NPC speaks each line, so the caller decides where each line is drawn.
                    switch (messageID)
                    { 
                        case 0:
                            convoText = "You've delayed our master's plans, and you will not be permitted to do so again.";
                            break;
                        case 1:
                            convoText = "I won't let my friends suffer at the hand of that monster. I will save the forest at all costs!";
                            break;
                        case 2:
                            convoText = "We'll see about that after we take you to his tower!";
                            break;
                        case 3:
                            convoText = "Aarrgghh! Ahhhh! Help me!";
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return convoText;
        }

        /// <summary>
        /// Maps an NPC type and an option number to a line of chat. The npc numbers are the same
        /// ids that npcName names in this class: 548 is "Viking", 553 "Osono", 571 "Old Hermit",
        /// and so on. Options start at 1 for every NPC except the Angler, which also uses 0. An
        /// unmatched npc or option keeps the fallback text assigned first, so the result is never
        /// null. A caller passing an option one past the last defined line still gets that visible
        /// fallback, not an empty string.
        /// </summary>
        public static string STW_dialog(int npc, int option)
        {
            // Assigned before the switch so that every inner default branch, which only breaks,
            // leaves this text in place. It is also what the Angler's option 0 returns when no
            // challenge is active, and what option 2 returns when more than three fish remain.
            string text = "Thanks for playing Super Terraria World. Also you shouldn't see this text. Let a developer know please.";

            switch (npc)
            {
                // Seven options for npc 548. Options 1 and 2 offer passage in one direction and
                // options 3 and 4 in the other. Nothing here checks where the player is, so the
                // caller must pass the option that fits. Options 5 to 7 are general remarks.
                case 548://Viking
                    switch (option)
                    {
                        case 1:
                            text = "If you want a ride to Odin's Fjord, hop in my ship.";
                            break;
                        case 2:
                            text = "I can bring you to Odin's Fjord. When you are ready, board my ship.";
                            break;
                        case 3:
                            text = "What? You're frozen and want a ride back to Sivania? Well just hop in my ship.";
                            break;
                        case 4:
                            text = "I can bring you to Sivania. When you are ready, board my ship.";
                            break;
                        case 5:
                            text = "You call that a weapon? Let me show you MY AXE!";
                            break;
                        case 6:
                            text = "I sell a bunch of items, including 'genuine' Viking Helmets.";
                            break;
                        case 7:
                            text = "I'm often trade my goods here at the outpost. I can take you to the Sivania's east coast island or to Odin's Fjord.";
                            break;
                        default:
                            break;
                    }
                    break;
                // Four idle lines for npc 553. They are chosen only by option number. The quest
                // lines for the same NPC type come from getOsonoText, keyed by quest step, not
                // from this switch.
                case 553://Osono
                    switch (option)
                    {
                        case 1:
                            text = "Do you smell that?! The bread has finished baking.";
                            break;
                        case 2:
                            text = "It's a small town and that's how I like it.";
                            break;
                        case 3:
                            text = "There's a room upstairs if you find yourself in need of some rest.";
                            break;
                        case 4:
                            text = "Didn't you used to have a cat Miki?";
                            break;
                        default:
                            break;
                    }
                    break;
                // Three idle lines for npc 554. Any other option, including 0, falls back to the
                // default text set at the top of the method.
                case 554://Captain Idla
                    switch (option)
                    {
                        case 1:
                            text = "I'm in charge of keeping this outpost safe. Report any suspicious activity to one of my guards.";
                            break;
                        case 2:
                            text = "Don't mess with the Ferrousanguis Kingdom - we're tougher than all others.";
                            break;
                        case 3:
                            text = "The desert to the west is too dangerous for residents of Sivania.";
                            break;
                        default:
                            break;
                    }
                    break;
                // Three lines for npc 555, selected only by option number; option 4 or above
                // returns the fallback.
                case 555://Paul B.
                    switch (option)
                    {
                        case 1:
                            text = "The name's Paul B. I run the Sawmill of Sivania.";
                            break;
                        case 2:
                            text = "You want to know how tough I am? I once faught a thunderstorm!";
                            break;
                        case 3:
                            text = "TTTIIMMMMMMMBBBEEERRRRRRR!!!!!";
                            break;
                        default:
                            break;
                    }
                    break;
                // Lines for npc 561, which questChatOptions and getJesseText also handle for
                // quests. Here the option number alone selects the text, with no check of quest
                // state.
                case 561://General Jesse
                    switch (option)
                    {
                        case 1:
                            text = "What is a civilian doing here?";
                            break;
                        case 2:
                            text = "Can't you see I'm busy?!";
                            break;
                        case 3:
                            text = "I've got a crisis on my hands. Why are you here?";
                            break;
                        default:
                            break;
                    }
                    break;
                // npc 562 has a single line, so only option 1 returns anything other than the
                // fallback.
                case 562://Training Soldier
                    switch (option)
                    {
                        case 1:
                            text = "Got to train to stay strong!";
                            break;
                        default:
                            break;
                    }
                    break;
                // Types 563, 564 and 565 share these two lines through stacked case labels.
                // npcName calls 563 and 564 "Soldier Drinking" and 565 "Soldier Eating", so three
                // NPC types speak identical dialogue. Giving one of them its own lines means
                // splitting its label out of this group.
                case 563:
                case 564:
                case 565:
                    switch (option)
                    {
                        case 1:
                            text = "Finally some time off.";
                            break;
                        case 2:
                            text = "The best part of my day is when I can hang out at the mess hall.";
                            break;
                        default:
                            break;
                    }
                    break;
                // npc 566 has one line; every other option keeps the fallback.
                case 566://Soldier Guard
                    switch (option)
                    {
                        case 1:
                            text = "Go away. I'm busy.";
                            break;
                        default:
                            break;
                    }
                    break;
                // Three lines for npc 567; options 1–3 are the valid range.
                case 567://Jailer
                    switch (option)
                    {
                        case 1:
                            text = "*Yawn* Haven't I seen you before?";
                            break;
                        case 2:
                            text = "Argh! I was sleeping. What do you want?";
                            break;
                        case 3:
                            text = "What, can't a guy get a little shut eye?";
                            break;
                        default:
                            break;
                    }
                    break;
                // npc 568 and npc 569 share the name "Soldier Training" in npcName, but each has
                // its own line. The two ids must therefore stay separate cases here.
                case 568://Soldier Training
                    switch (option)
                    {
                        case 1:
                            text = "Hah! You'll never hit me like that, try more like this!";
                            break;
                        default:
                            break;
                    }
                    break;
                case 569://Soldier Training
                    switch (option)
                    {
                        case 1:
                            text = "I'll get you yet!";
                            break;
                        default:
                            break;
                    }
                    break;
                // npc 570 has one line, for option 1.
                case 570://Guard Dog
                    switch (option)
                    {
                        case 1:
                            text = "Woof! Woof!";
                            break;
                        default:
                            break;
                    }
                    break;
                // Four lines for npc 571, chosen by option only. Its quest-stage dialogue comes
                // from getOldHermitText.
                case 571://Old Hermit
                    switch (option)
                    {
                        case 1:
                            text = "My goodness, where did you come from?";
                            break;
                        case 2:
                            text = "Oh... What's that you say?";
                            break;
                        case 3:
                            text = "You can rest here if you need to.";
                            break;
                        case 4:
                            text = "The bugs are getting you? These are nothing, I've seen bugs with stingers as big as your head!";
                            break;
                        default:
                            break;
                    }
                    break;
                // All six ids share the one instance-world notice. npcName names 575, 579 and 581
                // as goblins and 576, 580 and 582 as biome portals, so either kind shows the same
                // text. Only option 1 is defined.
                case 575:
                case 576:
                case 579:
                case 580:
                case 581:
                case 582:
                    switch (option)
                    { 
                        case 1:
                            // Every operand of the + chain is a string literal, so C# treats the
                            // whole expression as one constant string. The "\n" escapes give the
                            // four sentences separate lines when the text is drawn.
                            text = "You are about to enter an instance world!\n" +
                            "You will only gain half as much experience while inside, however, there are many more resources to gather.\n" +
                            "Ores will not respawn, and any ore shards that you mine will be automatically converted into half as much ore when you leave the instance.\n" +
                            "You can leave at any time by selecting the 'Leave Instance' option on your inventory screen, but you will be kicked out of the instance if you die, so make sure you enter prepared!";
                            break;
                        default:
                            break;
                    }
                    break;
                // npc 586 has a single line, for option 1.
                case 586://Hungry Viking
                    switch (option)
                    {
                        case 1:
                            text = "The secret to a good roast is the frequency at which it spins.";
                            break;
                        default:
                            break;
                    }
                    break;
                // npc 587 builds its greeting from Main.playerPatron at call time, so the name and
                // tier reflect whatever that object reports at that moment. Option 1 includes the
                // tier string. Option 2 is the invitation text. Nothing here chooses between them;
                // the caller must pass the option that matches the player's patron status.
                case 587://Pat
                    switch (option)
                    {
                        case 1:
                            text = "Hello there " + Main.playerPatron.getSteamName() + ". You are a " + Main.playerPatron.getTierString() + "! Would you like to claim your reward?";
                            break;
                        case 2:
                            text = "Hello there " + Main.playerPatron.getSteamName() + "! Would you like to become a Patron and help support the development of this mod?";
                            break;
                        default:
                            break;
                    }
                    break;
                // The Angler's options follow the local player's fishing challenge. Option 0 is a
                // reminder shown while onChallenge is set. Option 1 lists all three required
                // catches from fishChallenge. Option 2 lists what is still outstanding in
                // fishChallenge2. Every branch reads Main.player[Main.myPlayer], so the text
                // always describes the local player.
                case NPCID.Angler:
                    switch (option)
                    {
                        case 0:
                            // When onChallenge is false, this branch assigns nothing. Option 0
                            // then returns the developer fallback text, not an empty string.
                            if (Main.player[Main.myPlayer].onChallenge)
                            {
                                text = "Those fish aren't going to catch themselves, you know.";
                            }
                            break;
                        case 1:
                            // Reads fishChallenge[0] to [2], so that array needs at least three
                            // entries whenever option 1 is requested. STWItem.getItemName turns
                            // each id into a name. Each name is followed by AnglerFishHints, whose
                            // results begin with a space so they read on from "You can find
                            // those". With id 2455 in the matching world, the clause becomes "You
                            // can find those anywhere on the surface."
                            text = "First, I need you to catch a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge[0]) +
                            ". You can find those" + AnglerFishHints(Main.player[Main.myPlayer].fishChallenge[0]) +
                            " Then, I need you to catch a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge[1]) +
                            ". You can find those" + AnglerFishHints(Main.player[Main.myPlayer].fishChallenge[1]) +
                            " Finally, I need you to catch a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge[2]) +
                            ". You can find those" + AnglerFishHints(Main.player[Main.myPlayer].fishChallenge[2]);
                            break;
                        case 2:
                            switch (Main.player[Main.myPlayer].fishChallenge2.Count)
                            {
                                case 0:
                                    text = "You caught everything? Guess I should've given you more work...";
                                    break;
                                case 1:
                                    text = "I still need you to catch a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge2[0]);
                                    break;
                                case 2:
                                    text = "I still need you to catch a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge2[0]) +
                                    " and a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge2[1]);
                                    break;
                                case 3:
                                    text = "I still need you to catch a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge2[0]) +
                                    ", " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge2[1]) +
                                    ", and a " + STWItem.getItemName(Main.player[Main.myPlayer].fishChallenge2[2]);
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Returns a location phrase for a fish id, meant to follow "You can find those" in
        /// STW_dialog. Hints exist only when Main.worldID equals one fixed value. In any other
        /// world, and for any id not listed, the generic sentence at the end is returned. Every
        /// return is a non-empty literal starting with a space, so the result is never null or
        /// empty.
        /// </summary>
        public static string AnglerFishHints(int fishID)
        {
            // The world check wraps the whole switch. The listed ids therefore still get the
            // generic answer when the player is in any other world.
            if (Main.worldID == 1180627441)
            {
                switch (fishID)
                {
                    // Six ids share the surface hint and the next four share the lake hint. A new
                    // fish gets a specific hint only once its id is added to one of these groups,
                    // or to a new group with its own return.
                    case 2455:
                    case 2456:
                    case 2474:
                    case 2479:
                    case 2481:
                    case 2487:
                        return " anywhere on the surface.";
                    case 2450:
                    case 2464:
                    case 2469:
                    case 2478:
                        return " in the underground lake.";
                    default:
                        break;
                }
            }
            return " I don't know where to find them.";
        }

        /// <summary>
        /// Fills the static string tables that other methods and callers index: potion tooltips,
        /// the chest name in Lang.chestType[52], two buff names and tips, the quest-log arrays
        /// through setQuestText, and the three menu labels. Some of these arrays are owned by other
        /// classes. Lang.chestType, Main.buffName and Main.buffTip must already be allocated with
        /// room for index 52 and for 199–200, or the assignments throw IndexOutOfRangeException.
        /// Running it again simply overwrites the same slots.
        /// </summary>
        public static void setLang( bool english )
        {
            {
                // chemToolTip holds four tiers of twelve potions, at index tier × 12 + potion. The
                // tiers are Lesser, normal, Greater and Super. The potions run Ammo Reservation,
                // Archery, Endurance, Ironskin, Life Force, Magic Power, Mana Regen, Rage,
                // Regeneration, Swiftness, Elemental Resist, Wrath. Greater Ironskin, for example,
                // is 2 × 12 + 3 = 27. Each entry is a title, a newline and an effect line, so a
                // reader can split at the first "\n".
                chemToolTip[0] = "Lesser Ammo Reservation Potion\nPotion grants +10% Chance To Save Ammo";
                chemToolTip[1] = "Lesser Archery Potion\nPotion grants +10% Range Damage";
                chemToolTip[2] = "Lesser Endurance Potion\nPotion grants +5% Damage Reduction";
                chemToolTip[3] = "Lesser Ironskin Potion\nPotion grants +2 Defense";
                chemToolTip[4] = "Lesser Life Force Potion\nPotion grants +10% Max HP";
                chemToolTip[5] = "Lesser Magic Power Potion\nPotion grants +10% Magic Damage";
                chemToolTip[6] = "Lesser Mana Regen Potion\nPotion grants a minor level of Mana Regen";
                chemToolTip[7] = "Lesser Rage Potion\nPotion grants +5% Critical Hit Chance";
                chemToolTip[8] = "Lesser Regeneration Potion\nPotion grants +1 HP Regen Per Second";
                chemToolTip[9] = "Lesser Swiftness Potion\nPotion grants +5% Movement Speed";
                chemToolTip[10] = "Lesser Elemental Resist Potion\nPotion grants +10% Damage Reduction while in specified Biome";
                chemToolTip[11] = "Lesser Wrath Potion\nPotion grants +5% Damage";
                chemToolTip[12] = "Ammo Reservation Potion\nPotion grants +15% Chance To Save Ammo";
                chemToolTip[13] = "Archery Potion\nPotion grants +15% Range Damage";
                chemToolTip[14] = "Endurance Potion\nPotion grants +10% Damage Reduction";
                chemToolTip[15] = "Ironskin Potion\nPotion grants +4 Defense";
                chemToolTip[16] = "Life Force Potion\nPotion grants +15% Max HP";
                chemToolTip[17] = "Magic Power Potion\nPotion grants +15% Magic Damage";
                chemToolTip[18] = "Mana Regen Potion\nPotion grants a good amount of Mana Regen";
                chemToolTip[19] = "Rage Potion\nPotion grants +10% Critical Hit Chance";
                chemToolTip[20] = "Regeneration Potion\nPotion grants +2 HP Regen Per Second";
                chemToolTip[21] = "Swiftness Potion\nPotion grants +15% Movement Speed";
                chemToolTip[22] = "Elemental Resist Potion\nPotion grants +15% Damage Reduction while in specified Biome";
                chemToolTip[23] = "Wrath Potion\nPotion grants +10% Damage";
                chemToolTip[24] = "Greater Ammo Reservation Potion\nPotion grants +20% Chance To Save Ammo";
                chemToolTip[25] = "Greater Archery Potion\nPotion grants +20% Range Damage";
                chemToolTip[26] = "Greater Endurance Potion\nPotion grants +15% Damage Reduction";
                chemToolTip[27] = "Greater Ironskin Potion\nPotion grants +8 Defense";
                chemToolTip[28] = "Greater Life Force Potion\nPotion grants +20% Max HP";
                chemToolTip[29] = "Greater Magic Power Potion\nPotion grants +20% Magic Damage";
                chemToolTip[30] = "Greater Mana Regen Potion\nPotion grants great levels of Mana Regen";
                chemToolTip[31] = "Greater Rage Potion\nPotion grants +15% Critical Hit Chance";
                chemToolTip[32] = "Greater Regeneration Potion\nPotion grants +3 HP Regen Per Second";
                chemToolTip[33] = "Greater Swiftness Potion\nPotion grants +25% Movement Speed";
                chemToolTip[34] = "Greater Elemental Resist Potion\nPotion grants +20% Damage Reduction while in specified Biome";
                chemToolTip[35] = "Greater Wrath Potion\nPotion grants +15% Damage";
                chemToolTip[36] = "Super Ammo Reservation Potion\nPotion grants +25% Chance To Save Ammo";
                chemToolTip[37] = "Super Archery Potion\nPotion grants +25% Range Damage";
                chemToolTip[38] = "Super Endurance Potion\nPotion grants +20% Damage Reduction";
                chemToolTip[39] = "Super Ironskin Potion\nPotion grants +16 Defense";
                chemToolTip[40] = "Super Life Force Potion\nPotion grants +25% Max HP";
                chemToolTip[41] = "Super Magic Power Potion\nPotion grants +25% Magic Damage";
                chemToolTip[42] = "Super Mana Regen Potion\nPotion grants insane levels of Mana Regen";
                chemToolTip[43] = "Super Rage Potion\nPotion grants +20% Critical Hit Chance";
                chemToolTip[44] = "Super Regeneration Potion\nPotion grants +4 HP Regen Per Second";
                chemToolTip[45] = "Super Swiftness Potion\nPotion grants +35% Movement Speed";
                chemToolTip[46] = "Super Elemental Resist Potion\nPotion grants +25% Damage Reduction while in specified Biome";
                chemToolTip[47] = "Super Wrath Potion\nPotion grants +20% Damage";

                // Only slot 52 of the shared chest-name table is overwritten. The name matches
                // item 3988 in itemName, and "Golden Ark" is also a chest handled by
                // GetChestErrorText.
                Lang.chestType[52] = "Golden Ark";

                // Buff slots 199 and 200 get names and tips. The item tooltips for 4045–4049 in
                // itemToolTip refer to the Sugar Rush buff named here.
                Main.buffName[199] = "Sugar Rush";
                Main.buffTip[199] = "Yay sugar!";
                Main.buffName[200] = "Shackled";
                Main.buffTip[200] = "Movement reduce severely";

                // setQuestText reads the local player's questDataMap while building two entries.
                // Calling setLang before Main.player[Main.myPlayer] and its quest data exist would
                // therefore throw. Those two entries keep the state of this moment until
                // setQuestText runs again.
                setQuestText();

                // The trailing spaces are stored with each label and drawn with it. Trimming them
                // changes each label's rendered width.
                menu[0] = "Chemistry Menu   ";
                menu[1] = "Quest Log      ";
                menu[2] = "Lore Books      ";
            }
        }

        /// <summary>
        /// Returns a title picked at random on every call, so two calls can return different
        /// strings. It reads no state except Main.rand.
        /// </summary>
        public static string STWTitle()
        {
            // Main.rand.Next(11) yields 0 to 10. Values 1–10 pick a tagline, and 0 falls into the
            // default branch, so the plain welcome title comes up one time in eleven on average.
            // Adding a tagline means raising the argument as well as adding a case, or the new
            // case can never be drawn.
            switch (Main.rand.Next(11))
            {
                case 1:
                    return "Super Terraria World: Visit us on r/Terraria!";
                case 2:
                    return "Super Terraria World: Let us know what you think!";
                case 3:
                    return "Super Terraria World: Get back to work, Zenronor!";
                case 4:
                    return "Super Terraria World: Visit us on Terraria Community Forums!";
                case 5:
                    return "Super Terraria World: Tweet us @SampleGameTeam!";
                case 6:
                    return "Super Terraria World: The Best Terraria!";
                case 7:
                    return "Super Terraria World: Braroria Approved!";
                case 8:
                    return "Super Terraria World: Sprites by Ixnono!";
                case 9:
                    return "Super Terraria World: Send help, Evveto won't let us out of the basement!";
                case 10:
                    return "Super Terraria World: No more movie puns up here!";
                default:
                    return "Welcome to Super Terraria World!";
            }
        }

        /// <summary>
        /// Returns the display name for an added item id. It returns an empty string when the id
        /// has no case or the language test fails. The test passes when english is true or
        /// Lang.lang is at most 1, so every other language setting gets "" for every id. Callers
        /// must treat "" as "no name from here". itemNameSTW, by contrast, signals a miss with
        /// null.
        /// </summary>
        public static string itemName(int itemID, bool english)
        {
            if (Lang.lang <= 1 || english)
            {
                switch (itemID)
                {
                    // 3797–3815 are the arrows, one id per metal. The metal order is the same one
                    // the spear, boomerang, pistol, staff, bullet and shard blocks below follow.
                    case 3797:
                        return "Copper Arrow";
                    case 3798:
                        return "Tin Arrow";
                    case 3799:
                        return "Iron Arrow";
                    case 3800:
                        return "Lead Arrow";
                    case 3801:
                        return "Silver Arrow";
                    case 3802:
                        return "Tungsten Arrow";
                    case 3803:
                        return "Gold Arrow";
                    case 3804:
                        return "Platinum Arrow";
                    case 3805:
                        return "Demonite Arrow";
                    case 3806:
                        return "Crimtane Arrow";
                    case 3807:
                        return "Hellstone Arrow";
                    case 3808:
                        return "Cobalt Arrow";
                    case 3809:
                        return "Palladium Arrow";
                    case 3810:
                        return "Mythril Arrow";
                    case 3811:
                        return "Orichalcum Arrow";
                    case 3812:
                        return "Adamantite Arrow";
                    case 3813:
                        return "Titanium Arrow";
                    case 3814:
                        return "Hallowed Arrow";
                    case 3815:
                        return "Shroomite Arrow";
                    // From 3816 to 3851, each of twelve potions has three consecutive ids in the
                    // order Lesser, Greater, Super; 3825–3827, for example, are Ironskin. The
                    // normal strength is not in this block. itemToolTip gives those in-between
                    // effects under separate ids such as 292 ("Increases defense by 4").
                    case 3816:
                        return "Lesser Ammo Reservation Potion";
                    case 3817:
                        return "Greater Ammo Reservation Potion";
                    case 3818:
                        return "Super Ammo Reservation Potion";
                    case 3819:
                        return "Lesser Archery Potion";
                    case 3820:
                        return "Greater Archery Potion";
                    case 3821:
                        return "Super Archery Potion";
                    case 3822:
                        return "Lesser Endurance Potion";
                    case 3823:
                        return "Greater Endurance Potion";
                    case 3824:
                        return "Super Endurance Potion";
                    case 3825:
                        return "Lesser Ironskin Potion";
                    case 3826:
                        return "Greater Ironskin Potion";
                    case 3827:
                        return "Super Ironskin Potion";
                    case 3828:
                        return "Lesser Lifeforce Potion";
                    case 3829:
                        return "Greater Lifeforce Potion";
                    case 3830:
                        return "Super Lifeforce Potion";
                    case 3831:
                        return "Lesser Magic Power Potion";
                    case 3832:
                        return "Greater Magic Power Potion";
                    case 3833:
                        return "Super Magic Power Potion";
                    case 3834:
                        return "Lesser Mana Regen Potion";
                    case 3835:
                        return "Greater Mana Regen Potion";
                    case 3836:
                        return "Super Mana Regen Potion";
                    case 3837:
                        return "Lesser Rage Potion";
                    case 3838:
                        return "Greater Rage Potion";
                    case 3839:
                        return "Super Rage Potion";
                    case 3840:
                        return "Lesser Regeneration Potion";
                    case 3841:
                        return "Greater Regeneration Potion";
                    case 3842:
                        return "Super Regeneration Potion";
                    case 3843:
                        return "Lesser Swiftness Potion";
                    case 3844:
                        return "Greater Swiftness Potion";
                    case 3845:
                        return "Super Swiftness Potion";
                    case 3846:
                        return "Lesser Warmth Potion";
                    case 3847:
                        return "Greater Warmth Potion";
                    case 3848:
                        return "Super Warmth Potion";
                    case 3849:
                        return "Lesser Wrath Potion";
                    case 3850:
                        return "Greater Wrath Potion";
                    case 3851:
                        return "Super Wrath Potion";
                    // 3852–3869 are six fish with three stages each, in the order Fry, Elder,
                    // Ancient.
                    case 3852:
                        return "Armored Cavefish Fry";
                    case 3853:
                        return "Elder Armored Cavefish";
                    case 3854:
                        return "Ancient Armored Cavefish";
                    case 3855:
                        return "Double Cod Fry";
                    case 3856:
                        return "Elder Double Cod";
                    case 3857:
                        return "Ancient Double Cod";
                    case 3858:
                        return "Hemopiranha Fry";
                    case 3859:
                        return "Elder Hemopiranha";
                    case 3860:
                        return "Ancient Hemopiranha";
                    case 3861:
                        return "Frost Minnow Fry";
                    case 3862:
                        return "Elder Frost Minnow";
                    case 3863:
                        return "Ancient Frost Minnow";
                    case 3864:
                        return "Ebonkoi Fry";
                    case 3865:
                        return "Elder Ebonkoi";
                    case 3866:
                        return "Ancient Ebonkoi";
                    case 3867:
                        return "Prismite Fry";
                    case 3868:
                        return "Elder Prismite";
                    case 3869:
                        return "Ancient Prismite";
                    case 3870:
                        return "Contact Lens";
                    case 3871:
                        return "Gradient Index Lens";
                    case 3872:
                        return "Super Lens";
                    case 3873:
                        return "Deathseed";
                    case 3874:
                        return "Deathfern";
                    case 3875:
                        return "Deathplant";
                    // 3876 is the Wooden Staff. 3877–3896 add meteorite and obsidian items and the
                    // helmet variants that setBonus and itemToolTip pair up by id.
                    case 3876:
                        return "Wooden Staff";
                    case 3877:
                        return "Meteorite Arrow";
                    case 3878:
                        return "Obsidian Arrow";
                    case 3879:
                        return "Obsidian Bar";
                    case 3880:
                        return "Hallowed Ore";
                    case 3881:
                        return "Shadow Mask";
                    case 3882:
                        return "Shadow Hat";
                    case 3883:
                        return "Crimson Mask";
                    case 3884:
                        return "Crimson Hat";
                    case 3885:
                        return "Meteor Helmet";
                    case 3886:
                        return "Meteor Mask";
                    case 3887:
                        return "Hellstone Mask";
                    case 3888:
                        return "Hellstone Hat";
                    case 3889:
                        return "Obsidian Helmet";
                    case 3890:
                        return "Obsidian Mask";
                    case 3891:
                        return "Obsidian Hat";
                    case 3892:
                        return "Obsidian Breastplate";
                    case 3893:
                        return "Obsidian Greaves";
                    case 3894:
                        return "Obsidian Sword";
                    case 3895:
                        return "Obsidian Bow";
                    case 3896:
                        return "Obsidian Pickaxe";
                    case 3897:
                        return "Slimey Mushroom";
                    case 3898:
                        return "Copper Spear";
                    case 3899:
                        return "Tin Spear";
                    case 3900:
                        return "Iron Spear";
                    case 3901:
                        return "Lead Spear";
                    case 3902:
                        return "Silver Spear";
                    case 3903:
                        return "Tungsten Spear";
                    case 3904:
                        return "Gold Spear";
                    case 3905:
                        return "Platinum Spear";
                    case 3906:
                        return "Meteorite Spear";
                    case 3907:
                        return "Obsidian Spear";
                    case 3908:
                        return "Hellstone Spear";
                    case 3909:
                        return "Copper Boomerang";
                    case 3910:
                        return "Tin Boomerang";
                    case 3911:
                        return "Iron Boomerang";
                    case 3912:
                        return "Lead Boomerang";
                    case 3913:
                        return "Silver Boomerang";
                    case 3914:
                        return "Tungsten Boomerang";
                    case 3915:
                        return "Gold Boomerang";
                    case 3916:
                        return "Platinum Boomerang";
                    case 3917:
                        return "Demonite Boomerang";
                    case 3918:
                        return "Crimtane Boomerang";
                    case 3919:
                        return "Meteorite Boomerang";
                    case 3920:
                        return "Obsidian Boomerang";
                    case 3921:
                        return "Hellstone Boomerang";
                    case 3922:
                        return "Cobalt Boomerang";
                    case 3923:
                        return "Palladium Boomerang";
                    case 3924:
                        return "Mythril Boomerang";
                    case 3925:
                        return "Orichalcum Boomerang";
                    case 3926:
                        return "Adamantite Boomerang";
                    case 3927:
                        return "Titanium Boomerang";
                    case 3928:
                        return "Hallowed Boomerang";
                    case 3929:
                        return "Chlorophyte Boomerang";
                    case 3930:
                        return "Copper Pistol";
                    case 3931:
                        return "Tin Pistol";
                    case 3932:
                        return "Iron Pistol";
                    case 3933:
                        return "Lead Pistol";
                    case 3934:
                        return "Silver Pistol";
                    case 3935:
                        return "Tungsten Pistol";
                    case 3936:
                        return "Gold Pistol";
                    case 3937:
                        return "Platinum Pistol";
                    case 3938:
                        return "Demonite Pistol";
                    case 3939:
                        return "Crimtane Pistol";
                    case 3940:
                        return "Meteorite Pistol";
                    case 3941:
                        return "Obsidian Pistol";
                    case 3942:
                        return "Hellstone Pistol";
                    case 3943:
                        return "Cobalt Pistol";
                    case 3944:
                        return "Palladium Pistol";
                    case 3945:
                        return "Mythril Pistol";
                    case 3946:
                        return "Orichalcum Pistol";
                    case 3947:
                        return "Adamantite Pistol";
                    case 3948:
                        return "Titanium Pistol";
                    case 3949:
                        return "Hallowed Pistol";
                    case 3950:
                        return "Chlorophyte Pistol";
                    case 3951:
                        return "Copper Staff";
                    case 3952:
                        return "Tin Staff";
                    case 3953:
                        return "Iron Staff";
                    case 3954:
                        return "Lead Staff";
                    case 3955:
                        return "Silver Staff";
                    case 3956:
                        return "Tungsten Staff";
                    case 3957:
                        return "Gold Staff";
                    case 3958:
                        return "Platinum Staff";
                    case 3959:
                        return "Demonite Staff";
                    case 3960:
                        return "Crimtane Staff";
                    case 3961:
                        return "Meteorite Staff";
                    case 3962:
                        return "Obsidian Staff";
                    case 3963:
                        return "Hellstone Staff";
                    case 3964:
                        return "Cobalt Staff";
                    case 3965:
                        return "Palladium Staff";
                    case 3966:
                        return "Mythril Staff";
                    case 3967:
                        return "Orichalcum Staff";
                    case 3968:
                        return "Adamantite Staff";
                    case 3969:
                        return "Titanium Staff";
                    case 3970:
                        return "Hallowed Staff";
                    case 3971:
                        return "Chlorophyte Staff";
                    // 3972 continues the spear family after the staves. 3973 has no case and
                    // returns the empty string.
                    case 3972:
                        return "Demonite Spear";
                    case 3974:
                        return "Merchant's Diary";
                    case 3975:
                        return "Ice Crystal";
                    case 3976:
                        return "Viking Silver Bar";
                    case 3977:
                        return "Blue Meteor Pick";
                    case 3978:
                        return "Green Meteor Pick";
                    case 3979:
                        return "Purple Meteor Pick";
                    case 3980:
                        return "Red Meteor Pick";
                    case 3981:
                        return "White Meteor Pick";
                    case 3982:
                        return "Yellow Meteor Pick";
                    case 3983:
                        return "Meteor Bow";
                    case 3984:
                        return "Wooden Closet";
                    case 3985:
                        return "Boreal Wood Closet";
                    case 3986:
                        return "Palm Wood Closet";
                    case 3987:
                        return "Boreal Lectern";
                    case 3988:
                        return "Golden Ark";
                    case 3989:
                        return "Relic of Ra";
                    case 3990:
                        return "Red Scroll";
                    case 3991:
                        return "Sandstone Bookcase";
                    case 3992:
                        return "Skyware Altar";
                    case 3993:
                        return "Sandstone Altar";
                    case 3994:
                        return "Sandstone Lectern";
                    case 3995:
                        return "Skyware Lectern";
                    case 3996:
                        return "Copper Bullet";
                    case 3997:
                        return "Tin Bullet";
                    case 3998:
                        return "Iron Bullet";
                    case 3999:
                        return "Lead Bullet";
                    // Bullet ids run 3996–4014 and then 4016; 4015 has no case, so it gets "".
                    case 4000:
                        return "Tungsten Bullet";
                    case 4001:
                        return "Gold Bullet";
                    case 4002:
                        return "Platinum Bullet";
                    case 4003:
                        return "Demonite Bullet";
                    case 4004:
                        return "Crimtane Bullet";
                    case 4005:
                        return "Meteorite Bullet";
                    case 4006:
                        return "Obsidian Bullet";
                    case 4007:
                        return "Hellstone Bullet";
                    case 4008:
                        return "Cobalt Bullet";
                    case 4009:
                        return "Palladium Bullet";
                    case 4010:
                        return "Mythril Bullet";
                    case 4011:
                        return "Orichalcum Bullet";
                    case 4012:
                        return "Adamantite Bullet";
                    case 4013:
                        return "Titanium Bullet";
                    case 4014:
                        return "Hallowed Bullet";
                    case 4016:
                        return "Shroomite Bullet";
                    case 4017:
                        return "Sign (Right)";
                    case 4018:
                        return "Sign (Left)";
                    case 4019:
                        return "Hanging Sign (Right)";
                    case 4020:
                        return "Hanging Sign (Left)";
                    case 4021:
                        return "Great Axe";
                    case 4038:
                        return "Miki's Boots";
                    case 4039:
                        return "Pancake in a Box";
                    case 4040:
                        return "Bottled Syrup";
                    case 4041:
                        return "Idla's Letter";
                    case 4042:
                        return "Baguette";
                    case 4043:
                        return "Woodsman Axe";
                    case 4044:
                        return "Ferrousangui Sword";
                    case 4045:
                        return "Slice of Blueberry Pie";
                    case 4046:
                        return "Chocolate Chip Cookie";
                    case 4047:
                        return "Chocolate Chip Muffin";
                    case 4048:
                        return "Strawberry Cake";
                    case 4049:
                        return "Swiss Roll";
                    case 4050:
                        return "Bread Roll";
                    case 4051:
                        return "Copper Wand";
                    case 4052:
                        return "Tin Wand";
                    case 4053:
                        return "Iron Wand";
                    case 4054:
                        return "Lead Wand";
                    case 4055:
                        return "Silver Wand";
                    case 4056:
                        return "Tungsten Wand";
                    case 4057:
                        return "Gold Wand";
                    case 4058:
                        return "Platinum Wand";
                    // Case order does not matter in a switch on constants. 4072, 4073, 4078 and
                    // 4081 sit ahead of 4074–4077 without changing any result. C# rejects
                    // duplicate case labels, so each id can map to only one name.
                    case 4072:
                        return "Sandstone Door";
                    case 4073:
                        return "Iron Brazier";
                    case 4078:
                        return "Sandstone Table";
                    case 4081:
                        return "Sandstone Bed";
                    case 4074:
                        return "Viking Shield (Red)";
                    case 4075:
                        return "Viking Shield (Blue & Yellow)";
                    case 4076:
                        return "Viking Shield (Gray)";
                    case 4077:
                        return "Viking Shield (Green)";
                    case 4079:
                        return "Dark Wooden Stool";
                    case 4080:
                        return "Melted Candle";
                    case 4082:
                        return "Magic Leaf";
                    case 4083:
                        return "Spinning Fan";
                    case 4084:
                        return "The Word of Ra";
                    case 4085:
                        return "The Golden Word of Ra";
                    case 4086:
                        return "Sarcophagus";
                    case 4087:
                        return "Ferrousanguis Banner";
                    case 4088:
                        return "Ferrousanguis Battle Standard";
                    case 4089:
                        return "Ferrousanguis Sheild and Swords";
                    case 4090:
                        return "Ferrousanguis Suit of Armor";
                    case 4091:
                        return "Ferrousanguis Stone Statue";
                    case 4092:
                        return "Stack of Cannon Balls";
                    case 4093:
                        return "Leaning Skeleton";
                    case 4095:
                        return "Spear Rack";
                    case 4096:
                        return "Sword Rack";
                    case 4097:
                        return "Halberd Rack";
                    case 4098:
                        return "Ferrousanguis Cannon";
                    case 4099:
                        return "Large Stone Forge";
                    case 4100:
                        return "Ferrousanguis Door";
                    case 4101:
                        return "Jail Door";
                    case 4102:
                        return "Bucket of Blood";
                    case 4103:
                        return "Iron Stove";
                    case 4104:
                        return "Kitchen Rack";
                    case 4105:
                        return "Ham Roast";
                    case 4106:
                        return "Frying Pan";
                    case 4107:
                        return "Dead Soldier";
                    case 4108:
                        return "Ferrousanguis Bed";
                    case 4109:
                        return "Hay Bed";
                    case 4110:
                        return "Rusty Anvil";
                    case 4111:
                        return "Dead Sailor";
                    case 4112:
                        return "Dead Sailor Stabbed";
                    case 4113:
                        return "Dead Sailor Shot";
                    case 4114:
                        return "Damaged Copper Pickaxe";
                    case 4115:
                        return "Old Copper Axe";
                    case 4116:
                        return "Hermit's Knife";
                    case 4117:
                        return "Bloody Copper Broadsword";
                    case 4118:
                        return "Cracked Wooden Bow";
                    case 4119:
                        return "Golden Arowana";
                    case 4120:
                        return "Foul Smelling Brew";
                    case 4121:
                        return "Captain's Log";
                    case 4122:
                        return "Broken Pickaxe";
                    // 4123–4143 are the ore shards, one per metal in the same order as the arrow
                    // and pistol blocks. The shard tooltips in itemToolTip and itemToolTip2 depend
                    // on membership in STWItemSets.instanceOres, not on this id range.
                    case 4123:
                        return "Copper Shard";
                    case 4124:
                        return "Tin Shard";
                    case 4125:
                        return "Iron Shard";
                    case 4126:
                        return "Lead Shard";
                    case 4127:
                        return "Silver Shard";
                    case 4128:
                        return "Tungsten Shard";
                    case 4129:
                        return "Gold Shard";
                    case 4130:
                        return "Platinum Shard";
                    case 4131:
                        return "Demonite Shard";
                    case 4132:
                        return "Crimtane Shard";
                    case 4133:
                        return "Meteorite Shard";
                    case 4134:
                        return "Obsidian Shard";
                    case 4135:
                        return "Hellstone Shard";
                    case 4136:
                        return "Cobalt Shard";
                    case 4137:
                        return "Palladium Shard";
                    case 4138:
                        return "Mythril Shard";
                    case 4139:
                        return "Orichalcum Shard";
                    case 4140:
                        return "Adamantite Shard";
                    case 4141:
                        return "Titanium Shard";
                    case 4142:
                        return "Hallowed Shard";
                    case 4143:
                        return "Chlorophyte Shard";
                    case 4144:
                        return "Damaged Ferrousanguis Helmet";
                    case 4145:
                        return "Damaged Ferrousanguis Chainmail";
                    case 4146:
                        return "Damaged Ferrousanguis Greaves";
                    case 4147:
                        return "Ferrousanguis Helmet";
                    case 4148:
                        return "Ferrousanguis Chainmail";
                    case 4149:
                        return "Ferrousanguis Greaves";
                    // Portal items differ only by the region in parentheses; 4187 is the second
                    // one.
                    case 4150:
                        return "Player Owned Portal (Ayeswell)";
                    case 4151:
                        return "Frozen Anvil";
                    case 4152:
                        return "Viking Shield and Spear (Red)";
                    case 4153:
                        return "Viking Shield and Spear (Blue & Yellow)";
                    case 4154:
                        return "Viking Shield and Spear (Gray)";
                    case 4155:
                        return "Viking Shield and Spear (Green)";
                    case 4156:
                        return "Viking Helmet Rack";
                    case 4157:
                        return "Viking Banner 1";
                    case 4158:
                        return "Viking Banner 2";
                    case 4159:
                        return "Viking Banner 3";
                    case 4160:
                        return "Boreal Wood Candelabra";
                    case 4161:
                        return "Boreal Wood Candle";
                    case 4162:
                        return "Boreal Wood Chandelier";
                    case 4163:
                        return "Boreal Wood Lamp";
                    case 4164:
                        return "Boreal Wood Lantern";
                    case 4165:
                        return "Frozen Door";
                    case 4166:
                        return "Stone Emblem: Battle Axe";
                    case 4167:
                        return "Stone Emblem: Bow";
                    case 4168:
                        return "Stone Emblem: Crossbow";
                    case 4169:
                        return "Stone Emblem: Flail";
                    case 4170:
                        return "Stone Emblem: Mace";
                    case 4171:
                        return "Stone Emblem: Morning Star";
                    case 4172:
                        return "Stone Emblem: Spear";
                    case 4173:
                        return "Stone Emblem: Sword";
                    case 4174:
                        return "Stone Emblem: War Axe";
                    case 4175:
                        return "Stone Emblem: Warhammer";
                    case 4176:
                        return "Frozen Mirror";
                    case 4177:
                        return "Silver Ice Blade";
                    case 4178:
                        return "Ice Obelisk";
                    case 4179:
                        return "Wooden Viking Door";
                    case 4180:
                        return "Brown Bear Skin (Vertical)";
                    // 4213 is placed beside 4180 because both are bear skins; where it sits does
                    // not change the lookup.
                    case 4213:
                        return "Brown Bear Skin (Horizontal)";
                    case 4181:
                        return "Tall Viking Crate";
                    case 4182:
                        return "Silver Ice Bow";
                    case 4183:
                        return "Silver Ice Staff";
                    case 4184:
                        return "Viking Crate";
                    case 4185:
                        return "Viking Barrel";
                    case 4186:
                        return "Wide Viking Crate";
                    case 4187:
                        return "Player Owned Portal (Kriki)";
                    case 4188:
                        return "Viking Window (2x2)";
                    case 4189:
                        return "Viking Window (2x3)";
                    case 4190:
                        return "Viking Window (3x2)";
                    case 4191:
                        return "Viking Window (3x3)";
                    case 4192:
                        return "Mudstone Chimney";
                    case 4193:
                        return "Gray Brick Chimney";
                    case 4194:
                        return "Tanning Rack";
                    case 4195:
                        return "Ice Slab";
                    // 4198 appears after 4195 and before 4196; the lookup result is the same
                    // wherever the label sits.
                    case 4198:
                        return "Frozen Slab";
                    case 4196:
                        return "Raw Beef";
                    case 4197:
                        return "Raw Chicken";
                    case 4199:
                        return "Hanging Viking Clothes";
                    case 4200:
                        return "Lockbox";
                    case 4201:
                        return "Sword Stand";
                    case 4202:
                        return "Folded Viking Clothes";
                    case 4203:
                        return "Turnip Stand";
                    case 4204:
                        return "Leek Stand";
                    case 4205:
                        return "Carrot Stand";
                    case 4206:
                        return "Sack of Potatoes";
                    case 4207:
                        return "Hanging Frost Minnow";
                    case 4208:
                        return "Hanging Atlantic Cod";
                    case 4209:
                        return "Hanging Bass";
                    case 4210:
                        return "Stuffed Winter Sabertooth Tiger";
                    case 4211:
                        return "Buck Head Plaque";
                    case 4212:
                        return "Viking Torch";
                    case 4214:
                        return "Summoning Focus";
                    case 4215:
                        return "Bronze Helm";
                    case 4216:
                        return "Silver Helm";
                    case 4217:
                        return "Gold Helm";
                    // 4218 has a placeholder name but still returns a non-empty string. A caller's
                    // empty-string test will not flag it.
                    case 4218:
                        return "???";
                }
            }
            // Reached both when the language test fails and when no case matches; the caller
            // cannot tell the two apart.
            return "";
        }

        /// <summary>
        /// Returns display names for the added NPC types, using the same language test as itemName
        /// and returning "" on any miss. These ids are the ones STW_dialog, questChatOptions and
        /// the quest-text helpers switch on.
        /// </summary>
        public static string npcName(int npcID, bool english)
        {
            if (Lang.lang <= 1 || english)
            {
                switch (npcID)
                {
                    case 547:
                        return "Mushroom Slime";
                    case 548:
                        return "Viking";
                    case 549:
                        return "Frozen Merchant";
                    case 550:
                        return "Ice Imp";
                    case 551:
                        return "Freezing Sphere";
                    case 553:
                        return "Osono";
                    case 554:
                        return "Captain Idla";
                    case 555:
                        return "Paul B.";
                    case 556:
                        return "Ferrousanguis Soldier";
                    case 557:
                        return "Bound Dryad";
                    case 558:
                        return "Corrupt Devote";
                    case 559:
                        return "Corrupt Archer";
                    case 560:
                        return "Corrupt Mage";
                    case 561:
                        return "General Jesse";
                    case 562:
                        return "Training Soldier";
                    // 563 and 564 share a name, as do 568 and 569 below. A name alone therefore
                    // cannot identify those types.
                    case 563:
                    case 564:
                        return "Soldier Drinking";
                    case 565:
                        return "Soldier Eating";
                    case 566:
                        return "Soldier Guard";
                    case 567:
                        return "Jailer";
                    case 568:
                        return "Soldier Training";
                    case 569:
                        return "Soldier Training";
                    case 570:
                        return "Guard Dog";
                    case 571:
                        return "Old Hermit";
                    case 572:
                        return "Observer";
                    case 573:
                        return "Observer Shield";
                    case 574:
                        return "Observer Spawn";
                    case 575:
                        return "Forest Goblin";
                    case 576:
                        return "Forest Biome Portal";
                    case 577:
                        return "Ghoul";
                    case 578:
                        return "Ghoul Nest";
                    // 581 and 582 are listed before 579 and 580, which does not affect the lookup.
                    // Ids 552 and 583–585 have no case and return "".
                    case 581:
                        return "Crimson Goblin";
                    case 582:
                        return "Crimson Biome Portal";
                    case 579:
                        return "Tundra Goblin";
                    case 580:
                        return "Tundra Biome Portal";
                    case 586:
                        return "Hungry Viking";
                    case 587:
                        return "Pat";
                    default:
                        break;
                }
            }
            return "";
        }

        /// <summary>
        /// Overrides the names of two ids, 123 and 127, under the same language test as itemName. A
        /// miss returns null, not "". A caller can therefore keep the base name exactly when the
        /// result is null.
        /// </summary>
        public static string itemNameSTW(int itemID, bool english)
        {
            if (Lang.lang <= 1 || english)
            {
                switch (itemID)
                {
                    case 123:
                        return "Meteor Hat";
                    case 127:
                        return "Space Phaser";
                    default:
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns set-bonus text keyed by a head item id, or "" for any other id. Several ids
        /// share one entry through stacked labels, so changing a bonus text changes it for every
        /// head listed above that return.
        /// </summary>
        public static string setBonus(int head, bool english = false)
        {
            switch (head)
            {
                case 727:
                    return "Stand still to look like a bald tree.";
                // These pairs step the defense bonus: 89/687 give +1, 90/690 +2, 91/693 +3 and
                // 92/696 +4.
                case 89:
                case 687:
                    return "+1 defense";
                case 90:
                case 690:
                    return "+2 defense";
                case 91:
                case 693:
                    return "+3 defense";
                case 92:
                case 696:
                    return "+4 defense";
                // itemName names 3881 and 3882 Shadow Mask and Shadow Hat. Those two share the
                // shadow bonus with id 102. The next group does the same for 3883 and 3884, the
                // Crimson pieces, together with 792.
                case 102:
                case 3881:
                case 3882:
                    return "Inflict Shadow Damage onto enemies";
                case 792:
                case 3883:
                case 3884:
                    return "Steal life from enemies";
                // 123 is renamed Meteor Hat by itemNameSTW. 3885 and 3886 are the Meteor Helmet
                // and Meteor Mask in itemName, and each of the three has its own bonus.
                case 123:
                    return "Shoot a second projectile with magic weapons";
                case 3886:
                    return "Ranged weapons pierce more enemies";
                case 3885:
                    return "Meteors fall on your head when you take damage";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the first tooltip line for an item id. It returns null when no case matches and
        /// the id is not an instance ore. itemToolTip2 supplies an optional second line under the
        /// same rules, so the two are read together.
        /// </summary>
        public static string itemToolTip(int itemID)
        {
            switch (itemID)
            {
                case 4042://Baguette
                    return "A few days old and too hard to eat.";
                case 3876://Wooden Staff
                    return "It's a slightly magical stick.";
                // 102 and the two shadow pieces share the movement line, as they share the bonus
                // in setBonus. 792 and the two crimson pieces split melee, magic and ranged damage
                // between them.
                case 102:
                    return "+5% movement speed";
                case 3882://Shadow Hat
                    return "+5% movement speed";
                case 3881://Shadow Mask
                    return "+5% movement speed";
                case 792:
                    return "+3% melee damage";
                case 3884://Crimson Hat
                    return "+3% magic damage";
                case 3883://Crimson Mask
                    return "+3% ranged damage";
                case 793:
                    return "+1% damage";
                case 794:
                    return "+1% damage;";
                case 123://Meteor Hat
                    return "Increases magic potency.";
                case 3885://Meteor Helmet
                    return "Increases melee potency.";
                case 3886://Meteor Mask
                    return "Increases range potency.";
                // All six colored meteor picks, 3977–3982 in itemName, share one tooltip.
                case 3977://Meteor Pick
                    return "Able to mine Obsidian";
                case 3978://Meteor Pick
                    return "Able to mine Obsidian";
                case 3979://Meteor Pick
                    return "Able to mine Obsidian";
                case 3980://Meteor Pick
                    return "Able to mine Obsidian";
                case 3981://Meteor Pick
                    return "Able to mine Obsidian";
                case 3982://Meteor Pick
                    return "Able to mine Obsidian";
                case 3879://Obsidian Bar
                    return "'Made from 100% pure Obsidian'";
                case 3889://Obsidian Helmet
                    return "Increases melee potency.";
                case 3891://Obsidian Hat
                    return "Increases magic potency.";
                case 3890://Obsidian Mask
                    return "Increases range potency.";
                case 231:
                    return "Increases melee potency.";
                case 3888://Hellstone Hat
                    return "Increases magic potency.";
                case 3887://Hellstone Mask
                    return "Increases range potency.";
                case 3897://Slimey Mushroom
                    return "Yuck, It's covered in slime!";
                case 3974://Merchant's Diary
                    return "'Dear Diary...'";
                case 3975://Ice Crystal
                    return "It's extremely reflective and doesn't melt";
                case 3976://Viking Silver Bar
                    return "Made from the finest Viking Silver";
                case 3989://Relic of Ra
                    return "Made of gold and shaped like the sun";
                case 3990://Red Scroll
                    return "Currently useless.";
                case 4038://Miki's Boots
                    return "Miki wears these when doing deliveries";
                case 4039://Pancake in a Box
                    return "Must deliver... not eat...";
                case 4040://Bottled Syrup
                    return "If only I had some pancakes...";
                case 4041://Idla's Letter
                    return "An offical Ferrousanguis letter from Idla";
                case 4082://Magic Leaf
                    return "You will fall slower while holding this";
                case 4119://Golden Arowana
                    return "Worth 10,000 Bells";
                case 4120://Foul Smelling Brew
                    return "Permanently imbues you with hallow magic";
                case 4122://Broken Pickaxe
                    return "A Copper Bar at an anvil will fix this";
                case 4121://Captain's Log
                    return "Can be read";
                case 4144://Damaged Ferrousanguis Helmet
                case 4145://Damaged Ferrousanguis Chainmail
                case 4146://Damaged Ferrousanguis Greaves
                    return "Can be fixed with Iron Bars";
                // Lesser potion ids are 3816 + 3n for potion n from 0 to 11, in the same order as
                // itemName's triples. For example, n = 3 gives 3825, Ironskin, with +2 defense.
                case 3816:
                    return "Gives 10% chance to not consume ammo";
                case 3819:
                    return "10% increased arrow speed and damage";
                case 3822:
                    return "Reduces damage taken by 10%";
                case 3825:
                    return "Increases defense by 2";
                case 3828:
                    return "Increases max life by 10%";
                case 3831:
                    return "10% increased magic damage";
                case 3834:
                    return "Slightly increased mana regeneration";
                case 3837:
                    return "Increases critical strike chance by 5%";
                case 3840:
                    return "Restores 1 health per second";
                case 3843:
                    return "5% increased movement speed";
                case 3846:
                    return "Reduces damage from cold sources by 10%";
                case 3849:
                    return "Increases damage by 5%";
                // The middle-strength lines use ids outside the 3816–3851 block (2344, 303, 2346
                // and so on), in the same potion order. The Greater lines then continue at 3817 +
                // 3n and the Super lines at 3818 + 3n. Each step raises the effect: Ironskin goes
                // 2, 4, 8, 16 defense.
                case 2344:
                    return "Gives 15% chance to not consume ammo";
                case 303:
                    return "15% increased arrow speed and damage";
                case 2346:
                    return "Reduces damage taken by 15%";
                case 292:
                    return "Increases defense by 4";
                case 2345:
                    return "Increases max life by 15%";
                case 294:
                    return "15% increased magic damage";
                case 293:
                    return "Increased mana regeneration";
                case 2347:
                    return "Increases critical strike chance by 10%";
                case 289:
                    return "Restores 2 health per second";
                case 290:
                    return "15% increased movement speed";
                case 2359:
                    return "Reduces damage from cold sources by 20%";
                case 2349:
                    return "Increases damage by 10%";
                case 3817:
                    return "Gives 20% chance to not consume ammo";
                case 3820:
                    return "20% increased arrow speed and damage";
                case 3823:
                    return "Reduces damage taken by 20%";
                case 3826:
                    return "Increases defense by 8";
                case 3829:
                    return "Increases max life by 20%";
                case 3832:
                    return "20% increased magic damage";
                case 3835:
                    return "Greatly increased mana regeneration";
                case 3838:
                    return "Increases critical strike chance by 15%";
                case 3841:
                    return "Restores 3 health per second";
                case 3844:
                    return "25% increased movement speed";
                case 3847:
                    return "Reduces damage from cold sources by 30%";
                case 3850:
                    return "Increases damage by 15%";
                case 3818:
                    return "Gives 25% chance to not consume ammo";
                case 3821:
                    return "25% increased arrow speed and damage";
                case 3824:
                    return "Reduces damage taken by 25%";
                case 3827:
                    return "Increases defense by 16";
                case 3830:
                    return "Increases max life by 25%";
                case 3833:
                    return "25% increased magic damage";
                case 3836:
                    return "Incredibly increased mana regeneration";
                case 3839:
                    return "Increases critical strike chance by 20%";
                case 3842:
                    return "Restores 4 health per second";
                case 3845:
                    return "35% increased movement speed";
                case 3848:
                    return "Reduces damage from cold sources by 40%";
                case 3851:
                    return "Increases damage by 20%";
                // The five baked goods 4045–4049 share the Sugar Rush line, which refers to the
                // buff named in setLang. 4050 has its own text.
                case 4045://Slice of Blueberry Pie
                    return "Gives Sugar Rush Buff";
                case 4046://Chocolate Chip Cookie
                    return "Gives Sugar Rush Buff";
                case 4047://Chocolate Chip Muffin
                    return "Gives Sugar Rush Buff";
                case 4048://Strawberry Cake
                    return "Gives Sugar Rush Buff";
                case 4049://Swiss Roll
                    return "Gives Sugar Rush Buff";
                case 4050://Bread Roll
                    return "Nom Nom Nom";
                case 4110://Rusty Anvil
                    return "Used to craft items from metal bars";
                case 4151://Frozen Anvil
                    return "Used to craft items from metal bars";
                case 4177://Silver Ice Blade
                    return "Can Reflect Ice Projectiles";
                case 4182://Silver Ice Bow
                    return "Shoots an ice bolt";
                case 4183://Silver Ice Staff
                    return "Shoots an ice bolt";
                // When no case matches, an item gets the shard line only if
                // STWItemSets.instanceOres contains its id cast to short. Contains scans the whole
                // set on each pass, so the result does not depend on i. If the set is empty, the
                // loop body never runs and null is returned. The int-to-short cast is unchecked,
                // so an id above 32767 would wrap before the comparison.
                default:
                    for (int i = 0; i < STWItemSets.instanceOres.Length; i++)
                    {
                        if (STWItemSets.instanceOres.Contains((short)itemID))
                        {
                            return "A small shard of metal";
                        }
                    }
                    break;
            }
            // null means "no tooltip"; callers must check for it before concatenating or measuring
            // the result.
            return null;
        }

        /// <summary>
        /// Looks up a second tooltip line the same way as itemToolTip and returns null on a miss.
        /// For an instance ore both methods return text: the first line names the shard, and this
        /// one states that it converts to ore.
        /// </summary>
        public static string itemToolTip2(int itemID)
        {
            switch (itemID)
            {
                case 3974://Merchant's Diary
                    return "Can be read";
                case 4110://Rusty Anvil
                    return "'If gold rust what shall the iron do.'";
                case 4120://Foul Smelling Brew
                    return "'Drink it. I don't care what you smell!'";
                default:
                    // Same instance-ore test as in itemToolTip; the two must stay in step, or an
                    // ore would get only one of its two lines.
                    for (int i = 0; i < STWItemSets.instanceOres.Length; i++)
                    {
                        if (STWItemSets.instanceOres.Contains((short)itemID))
                        {
                            return "Converts to ore when you leave the instance";
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Turns a WeaponType into its display word. A value without a case returns null, so a new
        /// enum member shows no word until it is listed here.
        /// </summary>
        public static string STWWeaponType(WeaponType weapon)
        {
            switch (weapon)
            {
                case WeaponType.Boomerang:
                    return "Boomerang";
                case WeaponType.Bow:
                    return "Bow";
                case WeaponType.Broadsword:
                    return "Broadsword";
                case WeaponType.Greatsword:
                    return "Greatsword";
                case WeaponType.Pistol:
                    return "Pistol";
                case WeaponType.Rifle:
                    return "Rifle";
                case WeaponType.Shortsword:
                    return "Shortsword";
                case WeaponType.Spear:
                    return "Spear";
                case WeaponType.Spellbook:
                    return "Spellbook";
                case WeaponType.Staff:
                    return "Staff";
                case WeaponType.Wand:
                    return "Wand";
                case WeaponType.Arrow:
                    return "Arrow";
                case WeaponType.Bullet:
                    return "Bullet";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the empty string for every weapon and prefix number, so callers that append its
        /// result add nothing.
        /// </summary>
        public static string STWPrefix(WeaponType weapon, byte prefixNumber)
        {
            string str = "";
            return str;
        }

        /// <summary>
        /// Produces chest error text for two chests. Only CANNOT_PLACE text goes back to the
        /// caller. The EQUIPPED, IN_INVENTORY and IN_TRASH cases post their message straight to
        /// chat through Main.NewText, in white (255, 255, 255), and return "". A caller that also
        /// displays the return value should skip empty results, since those errors have already
        /// been reported.
        /// </summary>
        public static string GetChestErrorText(STWChestID chestId, STWChestError error, string itemName)
        {
            string errorText = "";
            switch (chestId)
            {
                case STWChestID.GoldenArk:
                    switch (error)
                    {
                        case STWChestError.CANNOT_PLACE:
                            errorText = "A magical force prevents you from placing any items in the chest.";
                            break;
                        case STWChestError.EQUIPPED:
                            // itemName is inserted into the sentence unchanged, so it should
                            // already be a display name. In C#, concatenating a null string
                            // inserts nothing, so a null name leaves a gap in the sentence.
                            Main.NewText("Since you have a " + itemName + " equipped, a magical force prevents you from grabbing another.", 255, 255, 255);
                            break;
                        case STWChestError.IN_INVENTORY:
                            Main.NewText("Since you have a " + itemName + " in your Inventory, a magical force prevents you from grabbing another.", 255, 255, 255);
                            break;
                        case STWChestError.IN_TRASH:
                            Main.NewText("Since you have a " + itemName + " in your Trash Can, a magical force prevents you from grabbing another.", 255, 255, 255);
                            break;
                    }
                    break;
                case STWChestID.MikisChest:
                    switch (error)
                    {
                        case STWChestError.CANNOT_PLACE:
                            // The second chest uses first-person wording for the same four errors.
                            // As above, only CANNOT_PLACE text is returned.
                            errorText = "This chest belongs to Miki, I shouldn't place anything in it.";
                            break;
                        case STWChestError.EQUIPPED:
                            Main.NewText("I already have " + itemName + " equipped.", 255, 255, 255);
                            break;
                        case STWChestError.IN_INVENTORY:
                            Main.NewText("I already have " + itemName + " in my Inventory.", 255, 255, 255);
                            break;
                        case STWChestError.IN_TRASH:
                            Main.NewText("I have " + itemName + " in my Trash Can.", 255, 255, 255);
                            break;
                    }
                    break;
            }
            // Empty for the three chat-posted errors, for any chest id without a case, and for any
            // error value without a case.
            return errorText;
        }

        /// <summary>
        /// Returns a quest's display name, or "Invalid Quest ID" for any value without a case.
        /// </summary>
        public static string GetQuestName(STWQuestID questID)
        {
            string name = "Invalid Quest ID";
            switch (questID)
            {
                case STWQuestID.DryadsDistress:
                    name = "A Dryad's Distress";
                    break;
                case STWQuestID.FrozenMirror:
                    name = "Frozen Mirror on the Wall";
                    break;
                case STWQuestID.MikisDeliveryService:
                    name = "Miki's Delivery Service";
                    break;
                case STWQuestID.MinecartMadness:
                    name = "Minecart Madness";
                    break;
                case STWQuestID.MushroomPicking:
                    name = "Mushroom Picking";
                    break;
                case STWQuestID.TempleOfRa:
                    name = "The Temple of Ra";
                    break;
                case STWQuestID.TutorialTroubles:
                    name = "Tutorial Troubles";
                    break;
                case STWQuestID.AGhoulishTask:
                    name = "A Ghoulish Task";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Returns the empty string for any NPC, so callers drawing overhead quest chat draw
        /// nothing.
        /// </summary>
        public static string GetQuestNPCOverheadChat(STWNPC npc)
        {
            string chatText = "";
            return chatText;
        }

        /// <summary>
        /// Returns the text of a quest sign and records that the local player has read it. Signs
        /// 0–4 and 9 set FrozenMirror slots 0–4 and 8. Signs 5, 6 and 8 set TempleOfRa slots 0, 1
        /// and 2. getQuestLogText and setQuestText read those same slots to list riddles and
        /// inscriptions. Sign 7 instead pays the temple reward based on the step passed in. Any
        /// other index returns "" and changes nothing.
        /// </summary>
        public static string GetQuestSignText(int signIndex, STWQuestID questIDForSign, short questStepForSign)
        {
            string signText = "";
            switch (signIndex)
            {
                case 0:
                    // Each flag is written only while it is still 0. Reading a sign again leaves
                    // any non-zero value in that slot as it was, and returns the same text.
                    if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][0] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][0] = 1;
                    }
                    signText = "The tool of a warrior. I fell timber and man alike. Be warned, those who wield me. I'm hard to defend with, and my razor sharp edges mean little room for error.";
                    break;
                case 1:
                    if(Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][1] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][1] = 1;
                    }
                    signText = "My pointed blade can pierce armor with ease. If you wish to wield me, you must be agile and fast. I have superior reach, and you can even throw me, but my body breaks easily.";
                    break;
                case 2:
                    if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][2] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][2] = 1;
                    }
                    signText = "Blades? I have none, but I can crush my foes. You must be big and strong to truly master me. My little cousin may be useful on nails, but  I am much handier in battle.";
                    break;
                case 3:
                    if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][3] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][3] = 1;
                    }
                    signText = "If you prefer to strike from a distance, then I'm the one for you. My attacks pierce armor, like butter. Be ready to move after you use me, because I take a while to reload.";
                    break;
                case 4:
                    if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][4] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][4] = 1;
                    }
                    signText = "Sometimes I am blunt, and other times I have spikes. Swing me at your enemies, and I will crush them. I come in many sizes, but one thing remains the same. I'm only as strong as my weakest link.";
                    break;
                case 5:
                    // Signs 5, 6 and 8 feed the temple clue list. getQuestLogText prepends
                    // inscriptions 3, 2 and 1 from TempleOfRaQuestClues when slots 0, 1 and 2 are
                    // non-zero.
                    if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][0] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][0] = 1;
                    }
                    signText = "Though the hieroglyphics are worn and faded, you are able to translate a portion of them:\n\n\"...entrance is given to those who wield the gift of the Great Forest. Prove your worth, and reach the lever to proceed.\"";
                    break;
                case 6:
                    if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][1] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][1] = 1;
                    }
                    signText = "You quickly translate the message:\n\n \"Find the Key and obtain mastery of the air to soar to the sun.\"";
                    break;
                // Sign 7 depends on the quest step passed in, not on a flag. Its text stays
                // "........" unless that step ends up above 16.
                case 7:
                    signText = "........";

                    // Step 16 pays the reward. The step becomes 17 and is saved, the temple lore
                    // book is unlocked, the quest is then set to 999, and the player gains 5
                    // maximum and 5 current life. questStepForSign is a local copy and now holds
                    // 17, so the check below also passes in this same call and the completion text
                    // appears at once.
                    if (questStepForSign == 16 /*Reward for pyramid completion*/)
                    {
                        //Update QuestLogText step
                        questStepForSign++;
                        // The order is: step 17 saved, then the lore opened, then 999 saved. The
                        // quest's final recorded value is the 999 written last.
                        Main.player[Main.myPlayer].updateQuestData(questIDForSign, questStepForSign);
                        //Add Lore
                        HeroMenu.OpenLore(STWLoreID.Ra, STWLoreBookID.TheTempleOfRa);
                        //Update Step
                        Main.player[Main.myPlayer].updateQuestData(questIDForSign, 999);
                        // Raising statLifeMax, statLifeMax2 and statLife together applies the new
                        // cap at once and keeps the player's current life level with it. For
                        // example, 100 of 100 becomes 105 of 105.
                        Main.player[Main.myPlayer].statLifeMax += 5;
                        Main.player[Main.myPlayer].statLifeMax2 += 5;
                        Main.player[Main.myPlayer].statLife += 5;

                        // The +5 heal effect is shown only when the local player index equals this
                        // player's whoAmI.
                        if (Main.myPlayer == Main.player[Main.myPlayer].whoAmI)
                        {
                            Main.player[Main.myPlayer].HealEffect(5);
                        }
                    }

                    // Any step above 16, including the 999 marker, shows the completion summary
                    // instead of the dots.
                    if (questStepForSign > 16 /*Reward for pyramid completion*/)
                    {
                        signText = "Temple of Ra Completed! You've been rewarded:\n    * Ability to craft Cloud in a Bottle:\n      Each cloud you mine grants +2 charges.\n      Each Upset Nimbus killed grants +100 charges.\n      The Cloud in a Bottle can have 200 charges.\n    * +5 to Max HP!";
                    }
                    break;
                case 8:
                    if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][2] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][2] = 1;
                    }
                    signText = "Though the symbols prove troublesome, you are able to translate most of them:\n\n\"...gift from Ra, lord of the sun... ...bottle can contain the power of the winds... ...Release the gale to soar... ...Pass his test to receive his blessing...\"";
                    break;
                // Sign 9 sets FrozenMirror slot 8. setQuestText uses the same slot to word log
                // entry 4, and getQuestLogText lists it as "A new recipe for a weapon".
                case 9:
                    if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][8] == 0)
                    {
                        Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][8] = 1;
                    }
                    signText = "Ice that flowed through silver viens can be forge together to reflect pains.\nThese items made on anvils of ice will not shatter and require no vise.";
                    break;
                default:
                    break;
            }
            return signText;
        }

        /// <summary>
        /// Returns the text of a fixed world sign for indexes 0–21, or "" for any other index.
        /// Unlike GetQuestSignText, it neither reads nor writes player state. Most signs come in
        /// pairs that give the current location and one direction. 18 and 19 are identical.
        /// </summary>
        public static string GetWorldSignText(int signIndex)
        {
            string signText = "";
            switch (signIndex)
            {
                case 0:
                    signText = "Current Location: East Sivania Shores. \nEast: Island and Viking Dock.";
                    break;
                case 1:
                    signText = "Current Location: East Sivania Shores. \nWest: Siv's Hut, Mountain Pass, and Ayeswell.";
                    break;
                case 2:
                    signText = "Current Location: East Mountain Pass Entrance. \nEast: Siv's Hut, Ocean Temple, and Viking Dock.";
                    break;
                case 3:
                    signText = "Current Location: East Mountain Pass Entrance. \nWest: Decrepit Temple, Ayeswell, and Sawmill. \nNOTICE: Uneven terrian ahead.";
                    break;
                case 4:
                    signText = "Current Location: West Mountain Pass Entrance. \nEast: Siv's Hut, Ocean Temple, and Viking Dock. \nNOTICE: Uneven terrian ahead.";
                    break;
                case 5:
                    signText = "Current Location: West Mountain Pass Entrance. \nWest: Decrepit Temple, Ayeswell, and Sawmill.";
                    break;
                case 6:
                    signText = "Current Location: East Pond. \nWest: Ayeswell, Sawmill, and Great Forest.";
                    break;
                case 7:
                    signText = "Current Location: East Pond. \nEast: Decrepit Temple, Mountain Pass, and Siv's Hut.";
                    break;
                case 8:
                    signText = "Minecart Junction.";
                    break;
                case 9:
                    signText = "Ayeswell Well.";
                    break;
                case 10:
                    signText = "Upper Western Mines";
                    break;
                case 11:
                    signText = "Current Location: West Pond. \nWest: Sawmill, Great Forest, and Desert Outpost. \nNOTICE: It's a day's trek to the Desert Outpost from this point.";
                    break;
                case 12:
                    signText = "Current Location: West Pond. \nEast: Ayeswell, Decrepit Temple, and Mountain Pass.";
                    break;
                case 13:
                    signText = "Current Location: East Great Forest Entrance. \nEast: Sawmill, Ayeswell, and Decrepit Temple."; 
                    break;
                case 14: 
                    signText = "Current Location: East Great Forest Entrance. \nWest: Desert Outpost";
                    break;
                case 15:
                    signText = "Current Location: West Great Forest Entrance. \nEast: Sawmill and Ayeswell.";
                    break;
                case 16:
                    signText = "Current Location: West Great Forest Entrance. \nWest: Desert Outpost.";
                    break;
                case 17:
                    signText = "Upper Eastern Mines.";
                    break;
                case 18:
                    signText = "Underground Lake and Bait Shop.";
                    break;
                case 19:
                    signText = "Underground Lake and Bait Shop.";
                    break;
                case 20:
                    signText = "Lower Eastern Mines.";
                    break;
                case 21:
                    signText = "You are able to translate only a couple of the hieroglyphics. Without a better understanding of this ancient language, "+
                                " you will be unable read the message.\n\n"+
                                "Return once you have obtained an item to help you translate this carving.";
                    break;
                default:
                    break;
            }
            return signText;
        }

        /// <summary>
        /// Builds every quest-log array from literals. Two entries are computed from the local
        /// player's quest flags: FrozenMirror entry 4 and TutorialTroubles entry 6. The text shown
        /// later keeps those flags as they were at this call until setQuestText runs again. Each
        /// array is sized to exactly its entry count, and getQuestLogText treats the last index as
        /// the completed text. Adding a stage means enlarging the array in its field declaration,
        /// or the assignment throws IndexOutOfRangeException.
        /// </summary>
        public static void setQuestText(bool english = true)
        {
            // Six entries, indexes 0–5. Each ends with a blank line because getQuestLogText joins
            // entries end to end without adding separators.
            MushroomPickingQuestLogText[0] = "I should speak with Siv the Guide to see if he has any quests for me.\n\n";
            MushroomPickingQuestLogText[1] = "Siv has asked me to find a mushroom for him that is in a cave to the West of his shack. He said that he could teach me how to make something with it.\n\n";
            MushroomPickingQuestLogText[2] = "When I tried to pick the mushroom a Slime attacked me. It was covered in the mushrooms that Siv wants. If I kill it, it should drop a mushroom.\n\n";
            MushroomPickingQuestLogText[3] = "After defeating the mushroom slime it dropped... well.. a mushroom covered in slime... I should bring it to Siv.\n\n";
            MushroomPickingQuestLogText[4] = "I gave the Slimey Mushroom to Siv. He said I could claim my reward from him.\n\n";
            MushroomPickingQuestLogText[5] = "Siv taught me how to make health, mana, and buff potions. I need to keep practicing to learn how to make even stronger potions.\n\n";

            FrozenMirrorQuestLogText[0] = "The Viking Tribe of Odin's Fjord might have some work for me.\n";
            FrozenMirrorQuestLogText[1] = "The Viking Ferryman has asked me to rescue a merchant from a \"Fate worse than death\"... he said that the merchant wandered off into what he calls \"The Lost Caverns\". I should enter these caverns and look for some clues. Perhaps even err on the side of caution.\n\n";
            FrozenMirrorQuestLogText[2] = "I managed to find the Merchant at the end of the Caverns. He was enclosed in Ice! I need to go alert the Viking of what I've found.\n\n";
            FrozenMirrorQuestLogText[3] = "He isn't taking this very seriously I should be more specific!\n\n";
            // Picks one of two sentences from FrozenMirror slot 8, which sign 9 sets to 1 in
            // GetQuestSignText. Any other value, including 0, selects the second sentence.
            FrozenMirrorQuestLogText[4] = "I've now been asked to find find and kill the monster that did this to the merchant. "+((Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][8]==1)?"I bet that riddle in room with the Frozen Anvil means something.":"I should check out that room with the Frozen Anvil.")+"\n\n";
            FrozenMirrorQuestLogText[5] = "That riddle talked about Silver and these Vikings are known for their Silver. I should buy some from him. It also talked about some special type of ice, and this Ice Crystal that I got from the merchant seems unique to me.\n\n";
            FrozenMirrorQuestLogText[6] = "I crafted a Silver Sword at the Frozen Anvil and used the Ice Crystal with it. When I did the crystal became a liquid and adhered to it. It's quite a nice weapon. I'm sure it will help me slay any monster I find in these Caverns.\n\n";
            FrozenMirrorQuestLogText[7] = "When I went into the chamber room at the end of the Caverns I felt a chill in the air and shortly afterwards and Ice Imp attacked! He had magical powers which allowed him to evade my attacks, but my new sword was able to reflect his own magic back at him until I ultimately defeated him.\n\n";
            FrozenMirrorQuestLogText[8] = "I told the Viking about the Ice Imp, but he wants me to prove it. I should show him the Ice Crystal he dropped.\n\n";
            FrozenMirrorQuestLogText[9] = "I have proven myself worthy of entering Kriki and also uncovered a new mystery about these Caverns. He told me that he would also teach me how to make something with some more of their Silver and this Ice Crystal. I should accept his offer.\n\n";

            // Four entries, 0–3. In the full log getQuestLogText attaches the live work counts to
            // entry 1.
            MinecartMadnessQuestLogText[0] = "Ayeswell will surely have some work for me.\n";
            MinecartMadnessQuestLogText[1] = "A cave in has caused the Mining Junction of Sivania to be inoperable. I was asked to help fix up the junction. I can help by laying down Minecart Tracks where they removed the broken tracks, clear away the rubble from the tracks, and fortify the tunnel by with wooden beams. If I have any questions I should ask Urist for more information.\n\n";
            MinecartMadnessQuestLogText[2] = "Urist thanked me for my help with the Mining Junction. He said I could claim my reward from him.\n\n";
            MinecartMadnessQuestLogText[3] = "I have been allowed to use the Mining Junction anytime I want for a small fee of one silver per use. This will surely help me traverse the tunnels under Sivania quicker.\n\n";

            // Thirteen entries, 0–12. Entry 0 ends with one newline and later entries with two;
            // all spacing lives in the strings themselves.
            MikisDeliveryQuestLogText[0] = "I should check out the Bakery and Inn in Ayeswell\n";
            MikisDeliveryQuestLogText[1] = "Osono, the owner of the Bakery, asked if I was Miki. I said yes and now she wants me to grab Miki's Boots. I'm not sure why I lied to her, but it seems like she just needs some help with a delivery. I'm sure Miki won't mind if I borrow her boots.\n\n";
            MikisDeliveryQuestLogText[2] = "Alright, I grabbed these boots I found upstairs. Judging by the smell they have been worn for a very long time. Interestingly they also have wings on them...\n\n";
            MikisDeliveryQuestLogText[3] = "Osono wants me to deliver some pancakes to the Lumberjack, Paul B., that works at the Sawmill. She told me that the Sawmill is located in the forest to the west of Ayeswell. I guess I should get running!\n\n";
            MikisDeliveryQuestLogText[4] = "After traveling through the forest to the west of Ayeswell I came across a great Sawmill. Nearby I found Paul B. who was eagerly waiting his pancake delivery from \"Miki\"... I delivered the pancakes. I wonder if he will reward me.\n\n";
            MikisDeliveryQuestLogText[5] = "So it turns out this whole delivery thing is a bit more complicated than I originally thought. Instead of getting a reward Paul B. asked me to take some syrup to his good friend named Idla. She is a Ferrousangui Commander stationed at the Desert Outpost to the west. I need to talk to him to get the syrup.\n\n";
            MikisDeliveryQuestLogText[6] = "Alright, I got the syrup for Idla. I will quickly deliver it to her and head back to Osono for my reward!\n\n";
            MikisDeliveryQuestLogText[7] = "So it seems that Paul B. tricked me into delivering the Syrup because he and Idla fought recently... I am not sure what's that all about.\nAnyways, Idla needs a messenger and I seem to fit the bill since I can run so fast, and I have to thank Osono and Miki's Boots for that. I should help her out because she seems a bit desperate and this is important to her.\n\n";
            MikisDeliveryQuestLogText[8] = "Idla gave me a letter that I must deliver to the General at the Praesidum Fortress. The fort is located in the region to the West called the Ferrousanguis Kingdom. I will have to cross the desert to find the trade route that leads to this fort. This letter seems really important and I should deliver it right away.\n\n";
            MikisDeliveryQuestLogText[9] = "I gave the letter to General Jesse who was a bit upset to see me. He seems to have just finished a battle with Cthulhu! I should ask him more about it.\n\n";
            MikisDeliveryQuestLogText[10] = "He didn't give me much information except that he and his men tried to contain the battle within the kingdom. It seems like Idla's letter implied that there is some trouble in Sivania because of Cthulhu. I should see if I can help.\n\n";
            MikisDeliveryQuestLogText[11] = "The General seems to think that I may be of some use since I passed Idla's judgement. I'll have to be patient while he comes up with a plan. I hope that he'll give me some more information soon, but in the meantime he gave me access to train my skills in the fort. I'll need to make sure I don't anger any of his men though.\n\n";
            MikisDeliveryQuestLogText[12] = "I've accepted the General's terms. I'll wait for him to decide what to do before helping clean up the mess from the battle with Cthulhu. I guess I'll keep hold of Miki's Boots for a bit longer, or at least until I find where Miki has gone. I should probably let Osono know that I finished the delivery as well.\n\n";

            // Twelve entries, 0–11. This quest has no progress block in getQuestLogText, so these
            // strings are the whole log.
            DryadsDistressQuestLogText[0] = "There is a Great Forest that lies between the Desert Outpost and Ayeswell. I should explore it.\n\n";
            DryadsDistressQuestLogText[1] = "While exploring the forest I ran into some shadowy figures who were attacking an unharmed woman. When I tried to intervene they attacked me. I managed to defeat them and save the woman. I should check if she is alright.\n\n";
            DryadsDistressQuestLogText[2] = "The woman I saved is a guardian of the Great Forest! Her name is Elysia and she needs some more help with saving the forest from a curse. She asked me to meet her in the Great Forest. I can enter it at the passage where I first found her.\n\n";
            DryadsDistressQuestLogText[3] = "I met Elysia in a great dead forest. She has started to explain what's going on with this forest and that a village similar to this one is also dying.\n\n";
            DryadsDistressQuestLogText[4] = "Elysia believes that this is the work of someone trying to bring Corruption to Sivania. Who would be that mad?\n\n";
            DryadsDistressQuestLogText[5] = "While on her investigation she ran into others like the ones who I saved her from. He warned her to leave or the fate as the forest would come to her, it looks like they were trying to keep that promise.\n\n";
            DryadsDistressQuestLogText[6] = "Elysia plans to revive the forest here with her magic. If she is able to here, she feels like she will be able to restore the life in the other village thus saving her friends!\n\n";
            DryadsDistressQuestLogText[7] = "A dark presence is in the air as Elysia performs her ritual. I need to stay vigilant.\n\n";
            DryadsDistressQuestLogText[8] = "Several hooded figures tried to prevent Elysia from doing her ritual. One of them at the end turned into a living monster. We manged to fight them all off and complete the ritual...\n\n";
            DryadsDistressQuestLogText[9] = "Elysia has purged the Corruption from this part of the forest, but she cannot restore it. She is hopeful to be able to still save her friends though.\n\n";
            DryadsDistressQuestLogText[10] = "A wizard name Tim seems to behind all of this. Elysia has asked me to provide her any information on him if I find it on my adventures. She also told me about a magical leaf that her ritual seems to have grown. I should take it before I leave.\n\n";
            DryadsDistressQuestLogText[11] = "I got a Magical Leaf from the ritual that Elysia performed to try to save this area of the Great Forest. I should talk to Elysia if I want more information about the leaf.\n\n";

            // Eighteen entries, 0–17. getQuestLogText attaches the relic note to entry 5 and puts
            // the inscription list ahead of all of them.
            TempleOfRaQuestLogText[0] = "There are rumors of a Pyramid to the West of the Desert Outpost of Sivania.";
            TempleOfRaQuestLogText[1] = "I made it past the entrance room of this pyramid by using the Magical Leaf that I obtained from helping the Dryad attempt to revive the Great Forest. I wonder what other puzzles and traps await me.\n\n";
            TempleOfRaQuestLogText[2] = "I could not reach a ledge in the room after the entrance and so I continued forward through the pyramid. I found myself in a room that required me to carefully float in air to the other side using my Magical Leaf.\n\n";
            TempleOfRaQuestLogText[3] = "The last room I just cleared required me to jump on pillars to reach the top. If that wasn't hard enough I had to dodge falling boulders and darts! I hear more boulders - they sound like they are rolling towards me!\n\n";
            TempleOfRaQuestLogText[4] = "I used my amazing cat like reflexes to jump over some boulders rolling down a ramp. The room I am now standing in has a magical feeling to me, and there are mechanical noises which seem to be covering up the faint sound of finger nails scratching wood.\n\n";
            TempleOfRaQuestLogText[5] = "I followed the moving platforms that snaked through the last room and arrived in a library. I should look around for anything that can help me find the end of this pyramid.\n\n";
            TempleOfRaQuestLogText[6] = "I just had to dodge darts while jumping on ropes... needless to say it wasn't easy, but it looks like the hard work has paid off I found what appears to be a treasure room! I wonder what is in the chest!\n\n";
            TempleOfRaQuestLogText[7] = "Inside the chest was an empty bottle. While it looks normal I feel a magical aura when I hold it. I wonder how I can use it to further my progress in this pyramid.\n\n";
            TempleOfRaQuestLogText[8] = "I used the Bottle to capture some air from the pyramid's ventilation system. When I placed the cap on the bottle the air condensed into a small cloud. I feel like when I hold this Cloud in a Bottle I can jump better.\n\n";
            TempleOfRaQuestLogText[9] = "I used the Cloud in a Bottle to reach the ledge in the room after the entrance. I climbed some stairs to reach another level of the pyramid. I'm now looking down a long dark room. I have a bad feeling about this.\n\n"; 
            TempleOfRaQuestLogText[10] = "I am out of breath from running from so many boulders. I'm now below a series of ropes that I'll need to climb. My only concern is that I cannot see the top...\n\n";
            TempleOfRaQuestLogText[11] = "I managed to dodge falling boulders as I climbed up some rope. I'm now looking down a very long drop. Luckily I have an item to slow my fall so I don't get hurt.\n\n";
            TempleOfRaQuestLogText[12] = "There are spikes everywhere in here. Thanks to this Cloud in a Bottle I am able to jump over them more easily.\n\n"; 
            TempleOfRaQuestLogText[13] = "The dark room I just exited from had darts flying at me from everywhere. Hopefully that's the last of them!\n\n";
            TempleOfRaQuestLogText[14] = "I've made it through another room with spikes. These rooms are getting smaller. I must be getting close to the top.\n\n";
            TempleOfRaQuestLogText[15] = "That last room had even more darts for me to dodge. I am so done with these traps! There is another set of stairs in front of me and I'm feeling good about these stairs, but I'm not getting my hopes up just yet.\n\n";
            TempleOfRaQuestLogText[16] = "As I approached an altar in the pyramid the relic I found started to glow. When I touched it to the altar I was blinded by a flash of light and appeared in a temple floating in the clouds.\n\n";
            TempleOfRaQuestLogText[17] = "I found some information about this Temple of Ra on a nearby lectern. I can mine the clouds from this temple to increase the charges of my Cloud in a Bottle. I am a little curious about what happened to the people that build this temple...\n\n";

            // Index 0 is the heading. Indexes 1–3 are the inscriptions from signs 8, 6 and 5.
            // Index 4 is the relic note that getQuestLogText attaches from stage 5 when TempleOfRa
            // slot 3 is non-zero.
            TempleOfRaQuestClues[0] = "Inscriptions Found:\n";
            TempleOfRaQuestClues[1] = "* ...gift from Ra, lord of the sun... ...bottle can contain the power of the winds... ...Release the gale to soar... ...Pass his test to receive his blessing...\n";
            TempleOfRaQuestClues[2] = "* Find the Key and obtain mastery of the air to soar to the sun.\n";
            TempleOfRaQuestClues[3] = "* ...entrance is given to those who wield the gift of the Great Forest. Prove your worth, and reach the lever to proceed.\n";
            TempleOfRaQuestClues[4] = "I found something! It's a small golden relic in the shape of the Sun. I could probably sell it, but something tells me its value goes beyond coins.\n\n";

            // Entry 0 is empty, so a full log at stage 0 shows nothing. The first text appears at
            // stage 1, together with the found-item list.
            TutorialTroublesQuestLogText[0] = "";
            TutorialTroublesQuestLogText[1] = "Ow my head hurts. What happened to the ship and the crew? I should look around for some clues.\n\n";
            TutorialTroublesQuestLogText[2] = "The ship I was on is beached and everyone inside is dead. I should look around for some survivors and try to figure out what happened to the crew.\n\n";
            TutorialTroublesQuestLogText[3] = "While mining some copper ore my pickaxe completely broke! It looks like I got enough ore to smelt one copper bar. I'll use that and the broken pickaxe to make a new one.\n\n";
            TutorialTroublesQuestLogText[4] = "The pickaxe I crafted looks brand new! I should be able to use it to mine through all of the rubble in the tunnel. I think I see a body on the other side. I'll check to see if he is alright.\n\n";
            TutorialTroublesQuestLogText[5] = "I've been injured badly by a pitfall and it's pretty dark down here. I should look around for something to help me see. I do feel a cool breeze so there must be a way out.\n\n";
            // Wording depends on TutorialTroubles slot 8, the same slot getQuestLogText reports as
            // "Some Torches".
            TutorialTroublesQuestLogText[6] = "I've found the exit to this tunnel, but the gate is locked. There must be a way to unlock it. I'll search around, but " + ((Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][8] == 1) ? "even with my torches it's still " : "it's ")+ "really hard to see.\n\n";
            TutorialTroublesQuestLogText[7] = "I found another sailor, dead. I used his bow with some arrows to light the braziers. Once all four were lit the door opened. I'll continue to look for some help. The fact that there are structures built on this island means there are people.\n\n";
            TutorialTroublesQuestLogText[8] = "There was a shack in the jungle inhabited by an Old Hermit. He seems curious as to why I'm on 'his' island. I told him that the ship I was on crashed.\n\n";
            TutorialTroublesQuestLogText[9] = "I let him know that I was the only survivor on the ship. I'm not sure that was a good idea, but he knows this island better than I do. If I'm honest with him I might just be able to get off.\n\n";
            TutorialTroublesQuestLogText[10] = "He told me that my ship crashing wasn't an accident and mentioned some mages... I'm not sure if he is crazy or not... Most likely crazy.\n\n";
            TutorialTroublesQuestLogText[11] = "I asked about the mages. Maybe they conjured up that storm for some reason and we just got unlucky. I'll ask for more information.\n\n";
            TutorialTroublesQuestLogText[12] = "So, when the mages left monsters started to appear on the island and a strange purple crystal was left behind. I wonder if the crystal is some type of summoning stone.\n\n";
            TutorialTroublesQuestLogText[13] = "The hermit does believe the crystal is the source of the problems around this island and wants to destroy it, but he will need my help.\n\n";
            TutorialTroublesQuestLogText[14] = "Of course I said I would help, I need his help to get off the island. I guess I am a bit curious also as to what's going on. I will find out soon enough.\n\n";
            TutorialTroublesQuestLogText[15] = "He can tell that I've played around with magic when I was a kid and believes I can use an old wand to help fight monsters on the island.\n\n";
            TutorialTroublesQuestLogText[16] = "This wand looks more like a stick than an actual wand... Anyways, it seems like we are going to harness the natural powers on this island to counter the dark magic the crystal gives off. We can use this power to destroy it. \n\n";
            TutorialTroublesQuestLogText[17] = "Apparently hallow crystals grow natural in a cave nearby. He believes the mages were trying to 'corrupt' the crystals, but they failed. We are going to use some of these crystal shards to help us.\n\n";
            TutorialTroublesQuestLogText[18] = "I should be able to use my new pickaxe to get some of these crystals. Let me see what else he needs.\n\n";
            TutorialTroublesQuestLogText[19] = "I think he wants me to catch some native fish? He gave me a fishing pole and some bait. I can catch them to the west of his shack.\n\n";
            TutorialTroublesQuestLogText[20] = "Let me ask the hermit if he needs anything else.\n\n";
            TutorialTroublesQuestLogText[21] = "The last thing I need to get is some Gel from one of the slimes, that's easy enough.\n\n";
            TutorialTroublesQuestLogText[22] = "I gave him all of the ingredients he asked for and he made me the worst smelling potion that I've ever came across. He really wants me to drink this! If I don't die from it being poisonous I surely will from the taste!\n\n";
            TutorialTroublesQuestLogText[23] = "I drank the potion and feel fine... In fact I feel pretty energized. I feel like I could easily take on anything evil. I should speak with the Old Hermit before I head to the mountain.\n\n";
            TutorialTroublesQuestLogText[24] = "I just... I just... fought... some monster! It gazed at me with so many horrible eyes. I don't know where it came from. The hermit seems to be alright. I should check on him.\n\n";
            TutorialTroublesQuestLogText[25] = "The damn Old Hermit seems to be better off than me... He said the monster appeared when I destroyed the crystal. He said that he has heard of monsters like this before and that they are called Observers.\n\n";
            TutorialTroublesQuestLogText[26] = "I asked what an Observer was. He doesn't know where they come from considering they shouldn't be real, but apparently they are said to have the ability to hide in plain sight and scout areas. He doesn't think this is good and I tend to agree!\n\n";
            TutorialTroublesQuestLogText[27] = "I asked why they scout, he thinks that an invasion is now going to come and that those mages summoned it and used the crystal to conceal him while he watched over the island. It seems plausable, but I'm not sure about the invasion part.\n\n";
            TutorialTroublesQuestLogText[28] = "When I asked why he wasn't able to give me an answer, but he believes that it has something to do with trying to 'corrupt' the hallow crystals.\n\n";
            TutorialTroublesQuestLogText[29] = "He wants me to use his boat on the other side of the island to reach the main land, Sivania. I asked if he was going to come, but he seems persistent on wanting to stay on the island. He wants to do some research on the hallow crystals. I should speak with him to start my adventure!\n\n";

            // Three entries, 0–2. Entry 1 carries the battlefield progress list in
            // getQuestLogText.
            AGhoulishTaskQuestLogText[0] = "The Praesidium Fortress guards the Ferrousanguis Region and the trade route to Sivania. I'm sure I could find somethings to do there.\n\n";
            AGhoulishTaskQuestLogText[1] = "I've been asked to help clear the battlefield outside the fortress to prove my abilities to the General. I should burn the dead soldier bodies so the ghouls cannot feast. I should also destory the ghoul nest to prevent ghouls from spawning.\n\n";
            AGhoulishTaskQuestLogText[2] = "I've finshed the Gerneral's task and should continue to burn any bodies that I come across so that the ghouls cannot eat. I can talk to him to finish my task.\n\n";
        }

        /// <summary>
        /// Returns quest-log text for a quest and stage. With thisStepOnly set, it returns the
        /// entry for questStep, or the last entry when questStep equals Quest.CompletedStage.
        /// Otherwise it joins entries 0 through the stage, newest first. Some quests attach a block
        /// built from questDataMap after one fixed entry. questStep must be a valid index or
        /// CompletedStage, because any other value indexes the array directly. The arrays must
        /// already hold text: String.Insert throws ArgumentNullException on a null value.
        /// </summary>
        public static string getQuestLogText(STWQuestID questID, int questStep, bool thisStepOnly = false)
        {
            string text = "";
            string dataText = "";
            // step stays 0 unless the stage is the completed one, and the single-entry branches
            // depend on that: a step of 0 means "use questStep".
            int step = 0;
            switch (questID)
            {
                case STWQuestID.MushroomPicking:
                    if (thisStepOnly)
                    {
                        // Worked example: at questStep 3, step stays 0 and entry 3 is returned. At
                        // CompletedStage, step becomes 6 − 1 = 5 and the last entry is returned.
                        if (questStep == Quest.CompletedStage)
                        {
                            step = MushroomPickingQuestLogText.Length - 1;
                        }
                        return (step == 0) ? MushroomPickingQuestLogText[questStep] : MushroomPickingQuestLogText[step];
                    }
                    else
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = MushroomPickingQuestLogText.Length - 1;
                        }
                        else
                        {
                            step = questStep;
                        }
                        // Insert(0, …) puts each later entry in front. For questStep 2 the text is
                        // entry 2, then 1, then 0, so the latest progress is read first.
                        for (int i = 0; i <= step; i++)
                        {
                            text = text.Insert(0, MushroomPickingQuestLogText[i]);
                        }
                    }
                    return text;
                case STWQuestID.FrozenMirror:
                    // The discovery block is built for any stage from 1 on. It is attached only
                    // under entry 1 in the full log; the single-entry branch below returns the
                    // plain entry without it.
                    if (questStep >= 1)
                    {
                        dataText = "I've found the following in the Caverns:\n";

                        // Slots 0–4 are set by signs 0–4 in GetQuestSignText, so each riddle is
                        // listed once its obelisk has been read. Each line needs its slot to be
                        // exactly 1.
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][0] == 1)
                        {
                            dataText += " * An Obelisk with a riddle: The tool of a warrior. I fell timber and man alike. Be warned, those who wield me. I'm hard to defend with, and my razor sharp edges mean little room for error.\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][1] == 1)
                        {
                            dataText += " * An Obelisk with a riddle: My pointed blade can pierce armor with ease. If you wish to wield me, you must be agile and fast. I have superior reach, and you can even throw me, but my body breaks easily.\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][2] == 1)
                        {
                            dataText += " * An Obelisk with a riddle: Blades? I have none, but I can crush my foes. You must be big and strong to truly master me. My little cousin may be useful on nails, but  I am much handier in battle.\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][3] == 1)
                        {
                            dataText += " * An Obelisk with a riddle: If you prefer to strike from a distance, then I'm the one for you. My attacks pierce armor, like butter. Be ready to move after you use me, because I take a while to reload.\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][4] == 1)
                        {
                            dataText += " * An Obelisk with a riddle: Sometimes I am blunt, and other times I have spikes. Swing me at your enemies, and I will crush them. I come in many sizes, but one thing remains the same. I'm only as strong as my weakest link.\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][5] == 1)
                        {
                            dataText += " * The Merchant's Diary which I can read.\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][6] == 1)
                        {
                            dataText += " * A Strange Ice Crystal heled by the Merchant.\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][7] == 1)
                        {
                            dataText += " * A shortcut to the end of the Caverns.\n";
                        }
                        // Slot 8 is also the flag sign 9 sets, so the recipe line appears once
                        // that sign has been read.
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][8] == 1)
                        {
                            dataText += " * A new recipe for a weapon.\n";
                        }
                        dataText += "\n";
                    }
                    if (thisStepOnly)
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = FrozenMirrorQuestLogText.Length - 1;
                        }
                        return (step == 0) ? FrozenMirrorQuestLogText[questStep] : FrozenMirrorQuestLogText[step];
                    }
                    else
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = FrozenMirrorQuestLogText.Length - 1;
                        }
                        else
                        {
                            step = questStep;
                        }
                        for (int i = 0; i <= step; i++)
                        {
                            // The discovery list sits under entry 1 at every later stage, so it
                            // stays in the full log after the quest moves on.
                            if(i == 1)
                            {
                                text = text.Insert(0, FrozenMirrorQuestLogText[i] + dataText);
                            }
                            else
                            {
                                text = text.Insert(0, FrozenMirrorQuestLogText[i]);
                            }
                        }
                    }
                    return text;
                // The temple log adds two extras: the relic note after entry 5 and, ahead of
                // everything, the inscription list. Unlike the other quests, both branches fall
                // through to the shared clue block below, so even a single-entry request can begin
                // with the inscriptions.
                case STWQuestID.TempleOfRa:
                    if (questStep >= 5)
                    {
                        // The relic note needs stage 5 or higher and a non-zero TempleOfRa slot 3.
                        // Otherwise dataText stays empty and entry 5 is shown plain.
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][3] != 0)
                        {
                            dataText = TempleOfRaQuestClues[4];
                        }
                    }
                    if (thisStepOnly)
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = TempleOfRaQuestLogText.Length - 1;
                        }
                        // At stage 5 the note is appended directly. A CompletedStage request takes
                        // the else branch and returns the last entry without it.
                        if (questStep == 5)
                        {
                            text = TempleOfRaQuestLogText[questStep] + dataText;
                        }
                        else
                        {
                            text = (step == 0) ? TempleOfRaQuestLogText[questStep] : TempleOfRaQuestLogText[step];
                        }

                    }
                    else
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = TempleOfRaQuestLogText.Length - 1;
                        }
                        else
                        {
                            step = questStep;
                        }
                        for (int i = 0; i <= step; i++)
                        {
                            if(i == 5)
                            {
                                // i == 5 places the relic note after entry 5 in the full log,
                                // matching what a single-entry request at stage 5 shows.
                                text = text.Insert(0, TempleOfRaQuestLogText[i] + dataText);
                            }
                            else
                            {
                                text = text.Insert(0, TempleOfRaQuestLogText[i]);
                            }
                        }
                    }
                    // Runs when any of slots 0–2 is non-zero. Every Insert(0, …) goes in front, so
                    // the final order is heading, inscription 3 (slot 0), inscription 2 (slot 1),
                    // inscription 1 (slot 2), then the log. With only slot 1 set, the text starts
                    // with the heading followed by inscription 2.
                    if (!(Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][0] == 0 && Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][1] == 0 && Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][2] == 0))
                    {
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][2] != 0)
                        {
                            text = text.Insert(0, TempleOfRaQuestClues[1]);
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][1] != 0)
                        {
                            text = text.Insert(0, TempleOfRaQuestClues[2]);
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TempleOfRa][0] != 0)
                        {
                            text = text.Insert(0, TempleOfRaQuestClues[3]);
                        }
                        text = text.Insert(0, TempleOfRaQuestClues[0]);
                    }
                    return text;
                // The minecart work is tracked by three counters in slots 0–2, and the log prints
                // each one as the amount still to do.
                case STWQuestID.MinecartMadness:
                    if (questStep >= 1)
                    {
                        // The sum of the three counts decides the message. A sum of 0 means all
                        // work is done. Any other total, such as 1 + 0 + 2 = 3, prints each count
                        // on its own line.
                        int difference = Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][0] + Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][1] + Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][2];
                        if (difference == 0)
                        {
                            dataText = "I have finished all the work Urist asked me to do.";
                        }
                        else
                        {
                            // The labels are padded with spaces so the numbers line up, and the
                            // block ends with a blank line like the stored entries.
                            dataText = "I still need to do the following:\nLay Minecart Tracks: " + Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][0] +
                                "\nMine Rubble:         " + Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][1] +
                                "\n Place Wooden Beams: " + Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][2]+"\n\n";
                        }
                    }
                    if (thisStepOnly)
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = MinecartMadnessQuestLogText.Length - 1;
                        }

                        // At stage 1 the count summary follows the stage text. A later stage in
                        // single-entry mode shows the entry without it.
                        if (questStep == 1)
                        {
                            text = MinecartMadnessQuestLogText[questStep] + dataText;
                        }
                        else
                        {
                            text = (step == 0) ? MinecartMadnessQuestLogText[questStep] : MinecartMadnessQuestLogText[step];

                        }
                    }
                    else
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = MinecartMadnessQuestLogText.Length - 1;
                        }
                        else
                        {
                            step = questStep;
                        }
                        for (int i = 0; i <= step; i++)
                        {
                            if (i == 1)
                            {
                                // In the full log the counts sit under entry 1 at every later
                                // stage, so the finished message stays visible after the work is
                                // done.
                                text = text.Insert(0, MinecartMadnessQuestLogText[i] + dataText);
                            }
                            else
                            {
                                text = text.Insert(0, MinecartMadnessQuestLogText[i]);
                            }
                        }
                    }
                    return text;
                // This quest and the next have no progress block: both branches only select or
                // stack the stored entries.
                case STWQuestID.MikisDeliveryService:
                    if (thisStepOnly)
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = MikisDeliveryQuestLogText.Length - 1;
                        }
                        return (step == 0) ? MikisDeliveryQuestLogText[questStep] : MikisDeliveryQuestLogText[step];
                    }
                    else
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = MikisDeliveryQuestLogText.Length - 1;
                        }
                        else
                        {
                            step = questStep;
                        }
                        for (int i = 0; i <= step; i++)
                        {
                            text = text.Insert(0, MikisDeliveryQuestLogText[i]);
                        }
                    }
                    return text;
                case STWQuestID.DryadsDistress:
                    if (thisStepOnly)
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = DryadsDistressQuestLogText.Length - 1;
                        }
                        return (step == 0) ? DryadsDistressQuestLogText[questStep] : DryadsDistressQuestLogText[step];
                    }
                    else
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = DryadsDistressQuestLogText.Length - 1;
                        }
                        else
                        {
                            step = questStep;
                        }
                        for (int i = 0; i <= step; i++)
                        {
                            text = text.Insert(0, DryadsDistressQuestLogText[i]);
                        }
                    }
                    return text;
                // The found-item block is built at every non-negative stage and attached under
                // entry 1 in the full log. Since entry 0 is empty, a full log at stage 0 is empty
                // even though the block was built.
                case STWQuestID.TutorialTroubles:
                    if (questStep >= 0)
                    {
                        dataText = "While searching inside the ship I found:\n";
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][0] == 1)
                        {
                            dataText += " * An old axe\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][1] == 1)
                        {
                            dataText += " * A damaged pickaxe\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][2] == 1)
                        {
                            dataText += " * The Captain's log\n";
                        }
                        dataText += "\n";

                        dataText += "While searching outside the ship I found:\n";
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][3] == 1)
                        {
                            dataText += " * A bloody sword\n";
                        }
                        // Slot 4 is tested with > 0 rather than == 1, so any positive value lists
                        // the bow and arrows. Every other slot here must be exactly 1.
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][4] > 0)
                        {
                            dataText += " * A cracked bow and some arrows\n";
                        }
                        dataText += "\n";

                        dataText += "Other items obtained:\n";
                        // Slot 8 is listed first among other items even though it is the highest
                        // slot. The same slot picks the torch wording of entry 6 in setQuestText.
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][8] == 1)
                        {
                            dataText += " * Some Torches\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][5] == 1)
                        {
                            dataText += " * Crystal Shards\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][6] == 1)
                        {
                            dataText += " * An Arowana\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.TutorialTroubles][7] == 1)
                        {
                            dataText += " * Some weird Gel\n";
                        }
                        dataText += "\n";
                    }
                    if (thisStepOnly)
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = TutorialTroublesQuestLogText.Length - 1;
                        }
                        return (step == 0) ? TutorialTroublesQuestLogText[questStep] : TutorialTroublesQuestLogText[step];
                    }
                    else
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = TutorialTroublesQuestLogText.Length - 1;
                        }
                        else
                        {
                            step = questStep;
                        }
                        for (int i = 0; i <= step; i++)
                        {
                            // Entry 1 carries the found-item lists at every later stage, so they
                            // remain in the full log as the quest goes on.
                            if (i == 1)
                            {
                                text = text.Insert(0, TutorialTroublesQuestLogText[i] + dataText);
                            }
                            else
                            {
                                text = text.Insert(0, TutorialTroublesQuestLogText[i]);
                            }
                        }
                    }
                    return text;
                // Slots 0–3 record the three salvageable bodies and the nest. Each line appears
                // only when its slot is exactly 1.
                case STWQuestID.AGhoulishTask:
                    if (questStep >= 1)
                    {
                        dataText = "I've done the following in the battlefield:\n";

                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.AGhoulishTask][0] == 1)
                        {
                            dataText += " * Burned a soldier's body whose helmet is salvageable\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.AGhoulishTask][1] == 1)
                        {
                            dataText += " * Burned a soldier's body whose greaves are salvageable\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.AGhoulishTask][2] == 1)
                        {
                            dataText += " * Burned a soldier's body whose chainmail is salvageable\n";
                        }
                        if (Main.player[Main.myPlayer].questDataMap[STWQuestID.AGhoulishTask][3] == 1)
                        {
                            dataText += " * Destroyed the ghoul nest\n";
                        }
                        dataText += "\n";
                    }
                    if (thisStepOnly)
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = AGhoulishTaskQuestLogText.Length - 1;
                        }
                        return (step == 0) ? AGhoulishTaskQuestLogText[questStep] : AGhoulishTaskQuestLogText[step];
                    }
                    else
                    {
                        if (questStep == Quest.CompletedStage)
                        {
                            step = AGhoulishTaskQuestLogText.Length - 1;
                        }
                        else
                        {
                            step = questStep;
                        }
                        for (int i = 0; i <= step; i++)
                        {
                            if (i == 1)
                            {
                                text = text.Insert(0, AGhoulishTaskQuestLogText[i] + dataText);
                            }
                            else
                            {
                                text = text.Insert(0, AGhoulishTaskQuestLogText[i]);
                            }
                        }
                    }
                    return text;
                // text is still empty here, so every quest id without a case returns noQuestText.
                default:
                    if (text.Equals(""))
                    {
                        text = noQuestText;
                    }
                    return text;
            }
        }

        /// <summary>
        /// Returns a lore topic's name, or "Invalid Lore ID" for an unlisted value.
        /// </summary>
        public static string GetLoreName(STWLoreID loreID)
        {
            string name = "Invalid Lore ID";
            switch (loreID)
            {
                case STWLoreID.Corruption:
                    name = "Corruption";
                    break;
                case STWLoreID.TheIceQueen:
                    name = "The Ice Queen";
                    break;
                case STWLoreID.Ra:
                    name = "The Temple of Ra";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Returns a lore book's name, or "Invalid Lore Book ID" for an unlisted value.
        /// </summary>
        public static string GetLoreBookName(STWLoreBookID loreBookID)
        {
            string name = "Invalid Lore Book ID";
            switch (loreBookID)
            {
                case STWLoreBookID.CaptainsLog:
                    name = "Captain's Log";
                    break;
                case STWLoreBookID.ElysiasNotes:
                    name = "Elysia's Notes";
                    break;
                case STWLoreBookID.MerchantsDiary:
                    name = "Merchant's Diary";
                    break;
                case STWLoreBookID.TheTempleOfRa:
                    name = "The Temple of Ra";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Returns a book's body only for four topic-and-book pairs: Corruption with the captain's
        /// log or Elysia's notes, TheIceQueen with the merchant's diary, and Ra with the temple
        /// book. Any other pair, such as Corruption with the diary, keeps "This book has no
        /// text...". Each body is built with += from entries separated by blank lines.
        /// </summary>
        public static string GetLoreBookText(STWLoreID activeLore, STWLoreBookID loreBook)
        {
            string bookText = "This book has no text...";
            switch (activeLore)
            {
                case STWLoreID.Corruption:
                    if(loreBook == STWLoreBookID.CaptainsLog)
                    {
                        bookText = "58th of Khaja, 79-2E\n\nWe pulled into port this morning, and unloaded our cargo. Thankfully payment was made in advance, because the recipient wasn't happy. Some of the cargo got pretty banged up, but we can't help it. The seas south of Sivania have been unusually rough these past months. It is not worth the risk if people are just going to back out of payment over a few bruised apples. Thankfully a deckhand named Jim recommended we demand payment up front prior to delivery. Going to promote him as soon as we get back to Sivania.";
                        bookText += "\n\n59th of Khaja, 79-2E\n\nI was overseeing the final loading procedures early this morning, when I was approached by two strangers, a man and a woman, who asked for passage to Sivania. I told them that we only deliver cargo, and that there are a number of passenger ships that leave this port, but they insisted that they needed more discrete transportation. My entire career, I have managed to avoid shady or illegal deals, but when they flashed a handful of platinum coins at me... business is getting harder to come by. How could I say no?";
                        bookText += "\n\n2nd of Jessje, 29-2E\n\nThree days at sea, and for once it was calm...should've known it wasn't going to last. Around midnight, I woke to a pounding on my door, informing me of a massive storm rolling in. Got all hands on deck, and tried to prepare for the storm, but it wasn't like anything we've experienced before. Massive waves were crashing against our hull within minutes. The deafening wind was only drowned out by explosions of thunder. I'd swear that the lightning was a shade of purple I have never seen. The ship grazed a large rock as we ran ashore. Many of the crew are dead or injured. Our two passengers have been unconscious all night. I'm not sure they will make it. The sun will be up soon, and when it is, we will bury the dead, and head into the jungle to find help.\n----------\nI don't know what is happening on this island, but it feels wrong. The men have become anxious, and complain about hearing voices. A few hours ago, I sent two people into the jungle to scout, and they came back less than ten minutes later seeming distant. They won't answer any of my questions. I'm reluctant to send anyone else, so maybe we should just set up camp on the beach, and wait for another ship to pass.";
                        bookText += "\n\n3rd of Jessje, 79-2E\n\nI woke up this morning to find most of our cargo gone. Tools and weapons. I know some of it washed out to sea, but not this much. At first I suspected our travelers, but when I went to check on them, one had died and one was still unconscious. The sailor I assigned to watch over them was nowhere to be found. When I tried to question some of the crew about it, they became nearly violent. I have never seen them act this way before...I trust all of them with my life. Jim grabbed a sword and headed into the jungle, threatening to kill anyone who followed him. Shortly after, Rob grabbed a bow and arrows and set off after. Normally, those two are close friends, but there was something in Rob's eyes...\n----------\n*The second half of this entry is hastily scribbled*\n\nI have locked myself in my cabin. The crew have gone insane, and are killing each other. Even now, I can hear them at the door. I don't know why I've been spared this madness, but I won't survive to find out. If anyone finds this logbook, get off of this island as soon as you can. Something evil lives here. And if you make it to Sivania, tell my wife....";
                    }
                    else
                        if(loreBook == STWLoreBookID.ElysiasNotes)
                        {
                            bookText = "...As you can see this part of the forest is dead. This is the work of the wizard who sent those men after me. A few weeks ago, I arrived in Sivania to visit some good friends in the nearby tree village. When I arrived, everyone was weak and dying. It wasn't just the villagers, but the forest around them. As if they were struck by a blight.";
                            bookText += "\n\nI travelled through the forest to a neighboring tree village...that is where we stand, now, and you see exactly what I found. This forest is dying, and it is not a natural death. I have investigated this for the past couple of weeks, and I am certain that this is the result of some insane attempts to bring corruption to Sivania. This was the first failed test. The results were that the forest died. I believe my friends in the other forest are the second attempt.";
                            bookText += "\n\nAs I continued my investigation, I was approached by a hooded figure, warning me to leave the forest. I tried to explain that the forest was in danger, and that I was working to revive it, but the man simply said 'if you do not leave the forest, my master demands that the same fate befalls you.' He vanished shortly after. The men who attacked me wore the same garments, and I know their 'master' is behind all of this.";
                            bookText += "\n\nI want to purge my friends of the corruption, but it is too dangerous to test how my magic will react with the curse, while they are still alive. I may in fact make things worse. So, I have decided to come here, and attempt to restore life to the forest. The trees and their inhabitants share a link. The life of one affects the life of the other. If I can revive the forest here, I know I can cure from my friends.";
                        }
                    break;
                case STWLoreID.TheIceQueen:
                    if(loreBook == STWLoreBookID.MerchantsDiary)
                    {
                        bookText = "53rd of Khaja, 79-2E,\n\nWhile looking for rare books to trade in the lower levels of the Library, I found a very curious one wedged in a crevice in the wall. By just browsing it, it seemed to talk about an old Kingdom in the North, a territory that I've discovered to be now Odin's Fjord. I find it to be very fascinating and I can't stop thinking about it. I can't wait to be done with my trading, so that I can get back to reading it.";
                        bookText += "\n\n56th of Khaja, 79-2E,\n\nI've finished it! The book was quite interesting.The Kingdom was rich with silver from the mountains and it was built completly out of ice crystals! What also intrigued me is the magical properties of these crystals. It seems like it was extremely reflective and couldn't melt! I also read that The Ice Queen's (her name was never mentioned) craftsmen discovered that their frozen silver could be enchanced with this everlasting ice. They used their new discovery to make their silver items very powerful... This story gives me an idea that could make me rich!";
                        bookText += "\n\n4th of Jessje, 79-2E,\n\nI've done it! I have it all figured out! The silver, the ice crystals and the lost Kingdom! The key is the Viking Tribe that lives beyond Odin's Fjord. I often trade my goods with them for their silver they mine and forge from the mountains. This silver must be the same as the one from the book. I did some research about lost structures around Odin's Fjord and I discovered that there are some caverns that have been cleared out that date before the Vikings ruled over those lands. Those caverns must be the entrance to the lost, and now buried Kingdom. I am going to find it and bring the ice back with me. I'll also need some more silver from the Vikings to complete my plan.";
                        bookText += "\n\n10th of Jessje, 79-2E,\n\nI asked the Viking Ferryman to stop at the coast of Odin's Fjord so that we could rest. My intentions are to start searching for the caverns when he is not looking, hoping that he doesn't see me leaving... I really don't want to be threatened by his axe again...";
                        bookText += "\n\nI'll keep this short because I don't like the noises I am hearing. I found the caverns! This definitely seems to be the right place! This place is a maze where tunnels are labeled with stone emblems depicting weapons. There are ice obelisks that give out riddles. It seems they point out which tunnels to traverse.";
                        bookText += "\n\nRiddle 1: \"The tool of a warrior. I fell timber and man alike. Be warned, those who wield me. I'm hard to defend with, and my razor sharp edges mean little room for error.\" - This clearly is the Battle Axe.";
                        bookText += "\n\nRiddle 2: \"My pointed blade can pierce armor with ease. If you wish to wield me, you must be agile and fast. I have superior reach, and you can even throw me, but my body breaks easily.\" - This weapon is a Spear.";
                        bookText += "\n\nRiddle 3: \"Blades? I have none, but I can crush my foes. You must be big and strong to truly master me. My little cousin may be useful on nails, but  I am much handier in battle.\" - This sounds like a War Hammer to me. ";
                        bookText += "\n\nRiddle 4: \"If you prefer to strike from a distance, then I'm the one for you. My attacks pierce armor, like butter. Be ready to move after you use me, because I take a while to reload.\" - The might ranged weapon, the Crossbow";
                        bookText += "\n\nRiddle 5: \"Sometimes I am blunt, and other times I have spikes. Swing me at your enemies, and I will crush them. I come in many sizes, but one thing remains the same. I'm only as strong as my weakest link.\" - A truly unique weapon, the Flail.";
                        bookText += "\n\n----------\n*This next entry is barely legible.*\n\nI managed to clear the caverns safely, but at a great cost. My passage through the tunnels hasn't gone unnoticed. I found a large chamber at the very end. There was some furniture including a large frozen mirror on the wall. I looked at the frozen table nearby and saw a unique Ice Crystal and took it. When I did,  a horrible chill filled the chamber, I did not stay long. I'm writing this now as I run away, so that in the worst case scenario if someone finds this they will know not to...\n----------\n*The writing abruptly stops here.*\n\n";
                    }
                    break;
                case STWLoreID.Ra: // The Temple of Ra
                    if(loreBook == STWLoreBookID.TheTempleOfRa)
                    {
                        bookText = "... and so it was decided that an enormous Temple would be built near the river to honor the great Sun God's blessing of fertile land. After years of constructing the temple out of only the finest materials provided by Ra, it finally was complete. When Ra looked down upon his Temple he decided that he wanted his followers to be closer to him and so he lifted it into the skies and left behind a sandstone altar where the Temple had been. On this altar laid a single golden relic in the shape of the Sun, and whenever anyone touched it they were transported into his Temple that lie in the heavens above...";
                        bookText += "\n\n ... Ra continued to provide for his followers by giving unto them enchanted bottles that could store the clouds on which the Temple laid. He warned though the powers that the clouds provided did not last forever whilst kept in the bottles...";
                    }
                    break;
                default:
                    break;
            }
            return bookText;
        }

        /// <summary>
        /// Returns a help page by category and tip. Category 0 has tips 0–5, and categories 1 and 2
        /// have tips 0–3. Anything else, such as tip 4 of category 1 or any category above 2,
        /// returns "Coming soon!".
        /// </summary>
        public static string GetGameTipText(int gameTipCategory, int gameTip)
        {
            string gameTipText = "Coming soon!";
            switch (gameTipCategory)
            {
                case 0:  //Getting Started
                    switch (gameTip)
                    {
                        case 0:
                            // Each page is one string joined with +. Sections are separated by
                            // "\n\n" and list items are indented with spaces, so the layout
                            // appears only where the display honours newlines.
                            gameTipText = "Light Radius:\n"+
                                          "Your character now always gives off a faint default light raidus around you which will help light up dark areas. "+
                                          "Some gear when equipped will boost this default light radius.\n\n"+
                                          "Torches & Glowsticks:\n"+
                                          "Torches and glowsticks can be held by your character, but after a period of time they will burn out and fade. "+
                                          "At this point the item is consumed and the item stack will decrease by one until you have none left. "+
                                          "Glowsticks can be thrown to light up an area for a period of time. "+
                                          "After the period of time, the glowstick will vanish.";
                            break;
                        case 1:
                            gameTipText = "Static Worlds:\n"+
                                          "The Regions of Super Terraria World are static and therefore tiles cannot be placed or removed. "+
                                          "These Regions and the structures in them are designed for the unique gameplay found only in STW. "+
                                          "Some quests in STW do require tiles to be placed or removed though, so keep an eye out for these specific places while doing a quest.\n\n"+
                                          "Instance Worlds:\n"+
                                          "Accessed through special portals created by Biome Goblins when they are close to death, these extra small worlds are randomly generated, "+
                                          "and only accessible for a short time. Inside, you will gain reduced experience, but will have access to many more resources, "+
                                          "as well as special treasures which you can display in your Player Owned World. Be cautious though, these "+
                                          "worlds can be extremely dangerous, and if you die you'll be kicked out!\n\n"+
                                          "Player Owned Worlds:\n"+
                                          "These small worlds are found through Portals located in certain cities and towns. Each region has a unique Portal leading you to "+
                                          "a preset world where you can build the home of your dreams. You'll need to brave the dangers of Instance Worlds in order to get the "+
                                          "resources to do so!"+
                                          "Soon, you'll also be able to visit your friends' Player Owned Worlds, so you can rightfully show off your achievements.";
                            break;
                        // Tips 1 and 2 both describe the regions; the caller's index alone decides
                        // which one is shown.
                        case 2:
                            gameTipText = "The regions of Super Terraria World are static and therefore tiles cannot be destroyed. "+
                                          "These regions and structures in them are designed for STW and are meant to be played specfically for the way they were designed. "+
                                          "Some quests in STW do require tiles to be destroyed though, so keep an eye out for these specific places when doing a quest.\n"+
                                          "Some tiles, like ores, can be mined for their precious metals, but the tile will not be destroyed. "+
                                          "When an ore tile is mined, the tile will turn gray and can no longer be mined for a period of time. "+
                                          "After this period of time is over the ore will replenish with a chance of a new ore type spawning!\n\n"+
                                          "Trees in STW can also be chopped for wood. When the tree is chopped completely, a "+
                                          "sapling will be planted where the tree once stood.\n\n"+
                                          "Instanced Worlds:\n"+
                                          "Coming soon to STW are Instanced Worlds. These extra small maps are generated randomly on demand and will allow "+
                                          "all tiles to be destroyed.\n\n"+
                                          "Player Home World\n"+
                                          "Coming soon to STW is a Player Home World. This extra small map is designed to allow players to destroy the tiles around to "+
                                          "help build their unique house.";
                            break;
                        case 3:
                            gameTipText = "Be careful not to take too many hits from enemies or traps as your health will lower until you "+
                                          "eventually die. When you die you will spawn at your last spawn point that was set. "+
                                          "To restore lost health you can stand near a campfire to regain it overtime. "+
                                          "Some items like Cooked Fish, Bottles of Water, and Health Potions can "+
                                          "instantly heal you for a set amount as well. Note - To make potions "+
                                          "you must first complete the quest titled \"Mushroom Picking\" to unlock the Chemistry Skill.";
                            break;
                        case 4:
                            gameTipText = "Quest items are items that are useful during and sometimes after the completion of a quest. "+
                                          "These items can be identified by their names written in orange text. "+
                                          "These items can also not be dropped and instead will go directly to your trash can if attempted.";
                            break;
                        case 5:
                            // Tip 5 is the welcome page and lists the current regions.
                            gameTipText = "Welcome to Super Terraria World!\n"+
                                          "Super Terraria World is broken up into Terraria maps that are called Regions. "+
                                          "You are currently in the Tutorial Island Region. In this Region you will complete the \"Tutorial Troubles\" quest. "+
                                          "You can view your Quest Log at any time by pressing L. When the quest is not highlighed it will show the most "+
                                          "recent entry. Click on the quest to expand it and see the whole log.\n\n"+
                                          "\nCurrent Regions:"+
                                          "\n  Tutorial Island"+
                                          "\n   Sivania"+
                                          "\n   Odin's Fjord"+
                                          "\n   Ferrousanguis Kingdom"+
                                          "\n   The Great Forest"+
                                          "\n\nRegion Transitioning:\n"+
                                          "To travel to a new Region you must enter a transition point. Transition points can be nearly anything like "+
                                          "boats, the edge of a Region, or background tunnels.";
                            break;
                    }
                    break;
                case 1:  //Combat
                    switch (gameTip)
                    {
                        case 0:
                            gameTipText = "Gaining XP:\n" +
                                          "Equipping a weapon that does Melee damage and killing an enemy with it will grant you with XP in the Melee Skill!"+
                                          "\n\nWeapon Types:\nThere are three main Melee style weapons:\n" +
                                          "  Shortswords - Low Damage, Short Range, Very Fast Attack Speed, Weak Knockback\n" +
                                          "  BroadSword - High Damage, Average Range, Average/Fast Attack Speed, Average Knockback\n" +
                                          "  Spears - Low Damage, Long Range, Slow Attack Speed, Strong Knockback\n\n" +
                                          "Alternate Attacks:\n" +
                                          "Some weapons have an alternate right-click attack now:\n" +
                                          "  Broadsword - Block incoming attacks\n" +
                                          "  Spears - Charge up for a power thrust\n\n" +
                                          "Leveling Benefits:\n" +
                                          "All Combat Skills govern what armor you can wear, but leveling the Melee Skill will allow you to wear Melee style helmets. "+
                                          "Your Melee level also modifies the base damage of Melee weapon types - the amount of modified damage is more noticable with higher level gear.";
                            break;
                        case 1:
                            gameTipText = "Gaining XP:\n"+
                                          "Equipping a weapon that does Ranged damage and killing an enemy with it will grant you with XP in the Ranged Skill!\n\n" +
                                          "Weapon Types:\nThere are three main Ranged style weapons:\n" +
                                          "  Bows - Average Damage, Long Range, Average Attack Speed, Variable Knockback, Requires Arrows\n" +
                                          "  Pistols - Low Damage, Average Range, Very Fast Attack Speed, Variable Knockback, Requires Bullets\n" +
                                          "  Boomerangs - Average/High Damage, Short Range, Very Fast Attack Speed, Average Knockback\n\n" +
                                          "Alternate Attacks:\n" +
                                          "Some weapons have an alternate right-click attack now:\n" +
                                          "  Bows - Charged shot to increase arrow range and damage\n" +
                                          "  Pistols - Hit back your enemies with a quick hit with the pistol\n\n" +
                                          "Leveling Benefits:\n" +
                                          "All Combat Skills govern what armor you can wear, but leveling the Ranged Skill will allow you to wear Ranged style helmets. "+
                                          "Your Ranged level also modifies the base damage of Ranged weapon types - the amount of modified damage is more noticable with higher level gear.\n\n" +
                                          "Where to Obtain Ammo:\n" +
                                          "  Arrows: Chop wood to craft normal arrows. Mine ore and chop wood to craft metal arrows!\n" +
                                          "  Bullets: Obtain empty bullets from the Merchant and mine ore to craft metal bullets!";
                            break;
                        case 2:
                            gameTipText = "Gaining XP:\n"+
                                          "Equipping a weapon that does Magic damage and killing an enemy with it will grant you with XP in the Magic Skill!\n"+
                                          "\nWeapon Types:\nThere are three main Magic style weapons:\n"+
                                          "  Staves - High Damage, Average Range, Very Slow Attack Speed, Weak Knockback, Average Mana Usage\n" +
                                          "  Wands - Low Damage, Short Range, Fast Attack Speed, Weak Knockback, Low Mana Usage\n" +
                                          "  Spellbooks - Coming Soon!\n\n" +
                                          "Alternate Attacks:\n" +
                                          "Some weapons have an alternate right-click attack now:\n" +
                                          "  Staves - Charged shot to increase bolt size and damage\n\n" +
                                          "Leveling Benefits:\n" +
                                          "All Combat Skills govern what armor you can wear, but leveling the Magic Skill will allow you to wear Magic style helmets. "+
                                          "Your Magic level also modifies the base damage of Magic weapon types - the amount of modified damage is more noticable with higher level gear. "+
                                          "Every five levels gained will also increase your total Mana by five!";
                            break;
                        case 3:
                            // Combat tip 3 holds three dots instead of falling back to "Coming
                            // soon!".
                            gameTipText = "...\n";
                            break;
                    }
                    break;
                case 2:  //Crafting/Professions
                    switch (gameTip)
                    {
                        case 0:
                            gameTipText = "Gaining XP:\n"+
                                          "Mining ores will grant you with XP in the Mining Skill!\n"+
                                          "\nOre Tiers:\n"+
                                          "  Copper/Tin - Requires level 1\n"+
                                          "  Iron/Lead - Requires level 8\n"+
                                          "  Silver/Tungsten - Requires level 15\n"+
                                          "  Gold/Platinum - Requires level 20\n"+
                                          "  Demonite/Crimtane - Requires level 25\n"+
                                          "  Meteorite - Requires level 30\n"+
                                          "  Obsidian - Requires level 35\n"+
                                          "  Hellstone - Requires level 40\n"+
                                          "  Cobalt/Palladium - Requires level 50\n"+
                                          "  Mythril/Orichalcum - Requires level 60\n"+
                                          "  Adamantium/Titanium - Requires level 70\n"+
                                          "  Hallowed - Requires level 75\n"+
                                          "  Chlorophyte - Requires level 80\n"+
                                          "  Luminite to be added in a future update\n\n"+
                                          "Leveling Benefits:\n"+
                                          "As you increase your Mining level you will be able to mine better ores.";
                            break;
                        case 1:
                            gameTipText = "Gaining XP:\n"+
                                          "Crafting items will grant you with XP in the Crafting Skill! Note - crafting potions gives Chemistry XP.\n"+
                                          "\nBase Ingredient Tiers:\n"+
                                          "  Copper/Tin - Requires level 1\n"+
                                          "  Iron/Lead - Requires level 8\n"+
                                          "  Silver/Tungsten - Requires level 15\n"+
                                          "  Gold/Platinum - Requires level 20\n"+
                                          "  Demonite/Crimtane - Requires level 25\n"+
                                          "  Meteorite - Requires level 30\n"+
                                          "  Obsidian - Requires level 35\n"+
                                          "  Hellstone - Requires level 40\n"+
                                          "  Cobalt/Palladium - Requires level 50\n"+
                                          "  Mythril/Orichalcum - Requires level 60\n"+
                                          "  Adamantium/Titanium - Requires level 70\n"+
                                          "  Hallowed - Requires level 75\n"+
                                          "  Chlorophyte - Requires level 80\n"+
                                          "  Luminite to be added in a future update\n"+
                                          "\nLeveling Benefits:\n"+
                                          "As you increase your Crafting level you will be able to craft better items.";
                            break;
                        case 2:
                            gameTipText = "Gaining XP:\n"+
                                          "Crafting potions will grant you with XP in the Chemistry Skill!\n"+
                                          "\nUnlocking the Skill:\n"+
                                          "The completion of the Quest titled \"Mushroom Picking\" is required to start crafting potions."+
                                          "\n\nBase Potion Tiers:\n"+
                                          "  Lesser - Requires level 1-25 \n"+
                                          "  Normal - Requires level 25-50\n"+
                                          "  Greater - Requires level 50-75\n"+
                                          "  Super - Requires level 75-100\n"+
                                          "\nLeveling Benefits:\n"+
                                          "As you increase your Chemistry level you will be able to choose a new buff potion to unlock via the "+
                                          "Chemistry Skill interface on the Hero Menu. About every three levels gained in the Chemistry Skill "+
                                          "will grant you with an unlock point. HP and Mana potions are automatically unlocked when you complete \"Mushroom Picking\".";
                            break;
                        case 3:
                            gameTipText = "Gaining XP:\n" +
                                          "Catching fish will grant you with XP in the Fishing Skill! "+
                                          "In addition to catching fish, the player can complete a new type of fishing challenge given by the Angler for a chunk of Fishing XP. "+
                                          "Note - Fishing Challenges in STW are not the same as the ones in Terraria.\n" +
                                          "\nBase Fish Tiers:\n" +
                                          "  Fry - Requires level 1-25 \n" +
                                          "  Normal - Requires level 25-50\n" +
                                          "  Alpha - Requires level 50-75\n" +
                                          "  Elder - Requires level 75-100\n" +
                                          "\nLeveling Benefits:\n" +
                                          "As you increase your Fishing level you will be able to catch better fish which can be used to make better buff potions or cooked to allow for an alternative way to heal "+
                                          "yourself instantly besides using a potion.\n"+
                                          "\nWhere to Obtain Bait:"+
                                          "\n  Worms: Sold by the Merchant\n" +
                                          "  Apprentice, Journeyman, and Master Bait: Sold by the Angler in Sivania. Journeyman requires level 25 and Master requires level 50";
                            break;
                    }
                    break;
            }  
            return gameTipText;
        }

        public static string questChatOptions(int npcID, STWQuestID questID, bool acceptQuest, out bool updateQuestStatus)
        {
            string chatResult = "I have nothing to say here.";
            updateQuestStatus = true;
            if (npcID == NPCID.Guide)
            {
                if (questID == STWQuestID.MushroomPicking)
                {
                    if (acceptQuest)
                    {
                        chatResult = "Great thanks! I'll teach you how to make something with it when you return.";
                    }
                    else
                    {
                        chatResult = "Oh... Well let me know if you change your mind.";
                    }
                }
            }
            else if (npcID == 548)//Viking
            {
                if (questID == STWQuestID.FrozenMirror)
                {
                    if (acceptQuest)
                    {
                        // Failing the requirements does two things: the reply states the needed
                        // levels, and the out flag is cleared so the caller does not start the
                        // quest. The levels quoted in the reply are text only; hasRequirements
                        // alone decides.
                        if (Quest.hasRequirements(Main.player[Main.myPlayer], questID))
                        {
                            if (acceptQuest)
                            {
                                chatResult = "Hah! You'll regret this. A merchant who buys our silver wandered off yesterday. His tracks led into The Lost Caverns. If you can rescue him from a fate worse than death I'll bring you to the village.";
                            }
                        }
                        else
                        {
                            updateQuestStatus = false;
                            chatResult = "I can tell just by looking at you that you're not strong enough. Get your crafting to level 15 and one of your combat levels to 15.";
                        }
                    }
                    else
                    {
                        chatResult = "Haha! I knew a weakling like you wasn't worthy!";
                    }
                }
            }
            else if (npcID == NPCID.Demolitionist)
            {
                if (questID == STWQuestID.MinecartMadness)
                {
                    if (acceptQuest)
                    {
                        if (Quest.hasRequirements(Main.player[Main.myPlayer], questID))
                        {
                            if (acceptQuest)
                            {
                                chatResult = "Fantastic! With your help we'll get the Minecart Junction repaired in no time. Please help by laying down four Minecart Tracks where we removed the broken tracks, mine five pieces of rubble that are on other tracks, and add six Wooden Beams where the supports gave way to the weight of the tunnel. We will take care of the rest. Speak with me again if you need more information.";
                            }
                        }
                        else
                        {
                            updateQuestStatus = false;
                            chatResult = "Ah... I got too excited for a second there, you'll need to train your Crafting and Mining skills to level 8 before you can help. Please come back once your skills are higher.";
                        }
                    }
                    else
                    {
                        chatResult = "Well, then you are just getting in my way!";
                    }
                }
            }
            else if (npcID == 553)//Osono
            {
                if (questID == STWQuestID.MikisDeliveryService)
                {
                    if (acceptQuest)
                    {
                        chatResult = "I thought that was you; you know how these old eyes cannot see well... Go grab your boots from the chest upstairs. When you have your boots speak to me and I'll give you more information about your delivery.";
                    }
                    else
                    {
                        chatResult = "Oh darn these old eyes! Go find Miki for me please.";
                    }
                }
            }
            else if (npcID == 561)//General Jesse
            {
                if (questID == STWQuestID.AGhoulishTask)
                {
                    if (acceptQuest)
                    {
                        chatResult = "This should be a simple, but messy task. Last night there was a ghoul attack and some soldiers were slain. I need you to go out on the battlefield and burn their bodies with a torch. The ghouls feed off of the dead flesh and will continue to spawn from that nest of theirs while food is around. Destroy that nest as well. Come back when you're done, and don't get yourself eaten!";
                    }
                    else
                    {
                        chatResult = "THe Ferrousanguis Kingdom doesn't mess around. Get out then!";
                    }
                }
            }
            return chatResult;
        }

        /// <summary>
        /// Returns Osono's line for the delivery quest at a given stage. Stages 0–3 have set lines,
        /// and stages 2 and 3 also inspect the player's items. Any stage above 3 gets a closing
        /// line. Every other quest gets the no-quests text.
        /// </summary>
        public static string getOsonoText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            int result;
            switch (questID)
            {
                case STWQuestID.MikisDeliveryService:
                    switch (questStep)
                    {
                        case 0:
                            text = "Miki is that you?";
                            break;
                        case 1:
                            text = "You need your boots to complete the delivery. Go grab them from the chest upstairs.";
                            break;
                        case 2:
                            // result only receives HasItemEquipped's out value. The three checks
                            // are joined with ||, so the equipped check runs only when the item is
                            // in neither the inventory nor the trash slot.
                            result = -1;
                            // 4038 is Miki's Boots in itemName. Holding them, having them in the
                            // trash or wearing them all count; only their absence sends the player
                            // back upstairs.
                            if (Main.player[Main.myPlayer].HasItem(4038) || Main.player[Main.myPlayer].trashItem.type == 4038 || Main.player[Main.myPlayer].HasItemEquipped(4038, out result))
                            {
                                text = "Miki is that you? .... OH that smell! Of course it's you I can smell your boots! Now your task is to deliver some pancakes to the Lumberjack Paul B. at the Sawmill in the forest to the west.";
                            }
                            else
                            {
                                text = "You need your boots to complete the delivery. Go grab them from the chest upstairs.";
                            }
                            break;
                        case 3:
                            // 4039 is the Pancake in a Box. Only the trash slot is checked, so a
                            // player without the pancakes at all still gets the ordinary reminder.
                            if (Main.player[Main.myPlayer].trashItem.type == 4039)
                            {
                                text = "Why are MY pancakes in your trash?! Put them in your inventory and deliver them right away!";
                            }
                            else
                            {
                                text = "Okay, I gave you the pancakes, now go and deliver them to the Paul B. Remember he is at the Sawmill to the west.";
                            }
                            break;
                        // Stages above 3 share one closing line, while negative stages keep the
                        // no-quests text.
                        default:
                            if (questStep > 3)
                            {
                                text = "I hope Paul B. liked the pancakes today!";
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Delivery-quest lines for stages 3–6, plus one closing line for any stage above 6. Stages
        /// below 3 and every other quest keep the no-quests text.
        /// </summary>
        public static string getPaulBText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            switch (questID)
            {
                case STWQuestID.MikisDeliveryService:
                    switch (questStep)
                    {
                        case 3:
                            text = "I wonder when Osono's pancakes will be coming, I'm getting hungry.";
                            break;
                        case 4:
                            text = "Those are Osono's pancakes, thanks! Hmm.. Usually Miki delivers my pancakes. Did Osono hire on some extra help..? Well, just be here more quickly next time, like Miki.";
                            break;
                        case 5:
                            text = "Reward? .... HA HA HA! I like your sense of humor! First, Osono pays you, not me. Second, you're not done yet with the job. You need to take this Syrup to my good friend in the Desert Outpost to the west. Her name is Idla and she is the Ferrousangui Commander stationed at the outpost. I wish I could bring it,  but... uh... she.. well I'm just too busy with work.";
                            break;
                        case 6:
                            text = "Deliver the Syrup to Idla at the Desert Outpost to the west. Be careful with the bottle.";
                            break;
                        default:
                            if (questStep > 6)
                            {
                                text = "You gave her the syrup? Did say anything about me? What..? Oh yeah sorry for making you deliver it. I was a little afraid of how she would react. I made a mistake recently... I'm sure thanks to you though things will get better!";
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Delivery-quest lines for stages 6–8, plus a closing line for any stage above 8. Earlier
        /// stages keep the no-quests text.
        /// </summary>
        public static string getIdlaText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            switch (questID)
            {
                case STWQuestID.MikisDeliveryService:
                    switch (questStep)
                    {
                        case 6:
                            text = "What's that you got there?! Did you stop by the Sawmill and see Paul B.?";
                            break;
                        case 7:
                            text = "I see, so he conned you into bring me some syrup... I guess giving syrup is the only way he knows how to apologize. It would have been nice for him to bring it to me himself though - sorry for that. \nAnyways, luck would have it that you delivered this to me as I am in dire need of a messenger. Normally there is a process for this, but under these circumstances I'll just skip to using my judgment which never lets me down. Can I count on you to deliver a message?";
                            break;
                        case 8:
                            text = "Oh, I know you won't - failure is not an option. This letter needs to reach the General of the Praesidium Fortress to the West. Past the desert you will find the trade route to the Ferrousanguis Kingdom from Sivania. The fortress guards this trade route and inside you'll find the General. Now make haste!";
                            break;
                        default:
                            if (questStep > 8)
                            {
                                text = "Glad to hear that you delivered the letter. I knew I could count on you 'soldier'. We'll have to wait for more commands at this point in time. Until then, I'll just keep my men on alert here at the outpost.";
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Lines for the forest quest depend on both the stage and Main.worldID. Stage 1 has one
        /// line in every world. Stages 2–10 and the 999 reward have one text for each of two world
        /// ids and keep the no-quests text in any other world. From stage 3 on, the first world
        /// only repeats the invitation, while the second tells the story.
        /// </summary>
        public static string getDryadText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            switch (questID)
            {
                case STWQuestID.DryadsDistress:
                    switch (questStep)
                    {
                        case 1:
                            text = "Thank you for the assistance... I cannot reward you now. I must fight the wizard's curse that is killing the Great Forest!";
                            break;
                        case 2:
                            // Main.worldID is compared with two fixed ids. In a world matching
                            // neither, the no-quests text set at the top remains.
                            if (Main.worldID == 1180627441)
                            {
                                text = "Once again thank you. My name is Elysia and I am a guardian of the Great Forest. You can enter the Great Forest from this passage here. I believe you'll need to press UP... Whatever that means. Anyways, I'll meet up with you soon. I want to make sure we are not followed.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "I'm glad you made it. As you can see this part of the forest is dead. This is the work of the wizard who sent those men after me. A few weeks ago, I arrived in Sivania to visit some good friends in the nearby tree village. When I arrived, everyone was weak and dying. It wasn't just the villagers, but the forest around them. As if they were struck by a blight.";
                                }
                            }
                            break;
                        case 3:
                            if (Main.worldID == 1180627441)
                            {
                                text = "Meet me in the Great Forest if you want to help.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "I travelled through the forest to a neighboring tree village...that is where we stand, now, and you see exactly what I found. This forest is dying, and it is not a natural death. I have investigated this for the past couple of weeks, and I am certain that this is the result of some insane attempts to bring corruption to Sivania. This was the first failed test. The results were that the forest died. I believe my friends in the other forest are the second attempt.";
                                }
                            }
                            break;
                        case 4:
                            if (Main.worldID == 1180627441)
                            {
                                text = "Meet me in the Great Forest if you want to help.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "As I continued my investigation, I was approached by a hooded figure, warning me to leave the forest. I tried to explain that the forest was in danger, and that I was working to revive it, but the man simply said 'if you do not leave the forest, my master demands that the same fate befalls you.' He vanished shortly after. The men who attacked me wore the same garments, and I know their 'master' is behind all of this.";
                                }
                            }
                            break;
                        case 5:
                            if (Main.worldID == 1180627441)
                            {
                                text = "Meet me in the Great Forest if you want to help.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "I want to purge my friends of the corruption, but it is too dangerous to test how my magic will react with the curse, while they are still alive. I may in fact make things worse. So, I have decided to come here, and attempt to restore life to the forest. The trees and their inhabitants share a link. The life of one affects the life of the other. If I can revive the forest here, I know I can cure from my friends. ";
                                }
                            }
                            break;
                        case 6:
                            if (Main.worldID == 1180627441)
                            {
                                text = "Meet me in the Great Forest if you want to help.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "Although I ensured we weren't followed, I sense a dark presence still within this part of the forest. Please protect me as I try to restore the trees.";
                                }
                            }
                            break;
                        case 7:
                            if (Main.worldID == 1180627441)
                            {
                                text = "Meet me in the Great Forest if you want to help.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "Don't interrupt me. Stay focused!";
                                }
                            }
                            break;
                        case 8:
                            if (Main.worldID == 1180627441)
                            {
                                text = "Meet me in the Great Forest if you want to help.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "Thank you very much for keeping me safe. Unfortunately, it seems restoring this area of the forest is beyond my power. This wasn't a total loss, however. I have removed any lingering traces of corruption from the earth. While I may not be able to breathe life into the ground again, I do feel I can take what I've learned here, and use it to help my friends.";
                                }
                            }
                            break;
                        case 9:
                            if (Main.worldID == 1180627441)
                            {
                                text = "Meet me in the Great Forest if you want to help.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "Also, we finally know the name of the person behind all of this...Tim... Does that name sound familiar to you? No? I feel that in order to completely cure my friends, I am going to have to confront that wizard. Please, I beg of you, if you hear or find anything in your adventures that gives you any insight into who Tim is, or where in the forest he is hiding, bring it to me. The village may not have long before the curse takes them.";
                                }
                            }
                            break;
                        case 10:
                            if (Main.worldID == 1180627441)
                            {
                                text = "Meet me in the Great Forest if you want to help.";
                            }
                            else
                            {
                                if (Main.worldID == 1250247972)
                                {
                                    text = "Ah, but you deserve a reward for your efforts, and I have already promised you such. The leaf that grows at our feet. Take it. It would only wither away here. The trees in this forest hold magic properties. The villagers use leaves such as this to float through the air. Perhaps you can do the same. Thank you once again, and again, if you learn anything more about Tim, please tell me.\nNOTE: Clues and a new quest about Tim will be added in a future update. - STW Devs";
                                }
                            }
                            break;
                        default:
                            // 999 marks a rewarded quest, the same value GetQuestSignText stores
                            // for the temple. The summary for the second world adds the lore-notes
                            // line.
                            if (questStep == 999 /*Quest Reward*/)
                            {
                                if (Main.worldID == 1180627441)
                                {
                                    text = "A Dryad's Distress Completed! You've been rewarded:\n" +
                                                            "    * Obtained Magic Leaf! Use it to glide\n" +
                                                            "      through the air and soar up in wind\n" +
                                                            "      tunnels.\n" +
                                                            "    * +5 to Max HP!";
                                }
                                else
                                {
                                    if (Main.worldID == 1250247972)
                                    {
                                        text = "A Dryad's Distress Completed! You've been rewarded:\n" +
                                                            "    * Obtained Magic Leaf! Use it to glide\n" +
                                                            "      through the air and soar up in wind\n" +
                                                            "      tunnels.\n" +
                                                            "    * Elysia's Notes on Corruption have been\n" +
                                                            "      added to your Lore books.\n"+
                                                            "    * +5 to Max HP!";
                                    }
                                }
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Lines for two quests: the delivery quest at stages 8–11 and 999, and the ghoul quest at
        /// stages 0–2 and 999. Any other stage of either quest keeps the no-quests text.
        /// </summary>
        public static string getJesseText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            switch (questID)
            {
                case STWQuestID.MikisDeliveryService:
                    switch (questStep)
                    {
                        case 8:
                            text = "You better explain yourself right away! I'm very busy dealing with the aftermath of that battle.";
                            break;
                        case 9:
                            text = "I did not realize you were a messenger for the Captain since you are not wearing our colors.  Why did she send you? Hmm.. Oh. I see it's explained here in this letter... It seems that our battle here with Cthulhu had some rippling effects in Sivania, and she couldn't spare any soldiers.";
                            break;
                        case 10:
                            text = "Yes, that's correct. We tried hard to keep this contained to just our kingdom, but it seems like we have some cleaning up to do in Sivania as well... I need you to leave now while I plan our next steps.";
                            break;
                        case 11:
                            text = "Maybe you can since Idla has chosen you, and I trust her judgment more than any of my other Captains. Right now though I will need to strategize. You may walk freely around my fort and train you skills, but do not anger my soldiers or they will throw you in a cell.";
                            break;
                        default:
                            if (questStep == 999 /*Quest Reward*/)
                            {
                                text = "Miki's Delivery Service Completed! You've been rewarded:\n" +
                                                "    * Miki's Boots! Use these to run really fast!\n" +
                                                "    * Can now use crafting stations throughout the fort.\n" +
                                                "    * +5 to Max HP!";
                            }
                            break;
                    }
                    break;
                case STWQuestID.AGhoulishTask:
                    switch (questStep)
                    {
                        case 0:
                            text = "Are you ready to prove your abilities to me?";
                            break;
                        case 1:
                            text = "Burn the bodies, destory the ghoul nest, and don't die. Simply enough, right?";
                            break;
                        case 2:
                            text = "See that was simple, just like I said. Please continue to burn any bodies that you come across. Now go to the medical bay and to get healed up. I'm almost ready to announce our next steps to reunite with the castle in the west.";
                            break;
                        default:
                            if (questStep == 999 /*Quest Reward*/)
                            {
                                text = "A Ghoulish Task Completed! You've been rewarded:\n" +
                                                "    * Access to materials to craft Ferrousanguis Armor -\n" +
                                                "      requires level 8 in crafting.\n" +
                                                "    * +5 to Max HP!";
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Lines for the tutorial quest at stages 7–29 and 999. Stage 23 alone also reads live game
        /// state: the player's mountain-zone flag and whether NPC 572 exists.
        /// </summary>
        public static string getOldHermitText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            switch (questID)
            {
                case STWQuestID.TutorialTroubles:
                    switch (questStep)
                    {
                        case 7:
                            text = "Well?! Spit it out already. I'm not very fond of strangers on my island.";
                            break;
                        case 8:
                            text = "Oh my goodness... Well.. I can see that you are in one piece... Well... Barely. How's your crew holding?";
                            break;
                        case 9:
                            text = "I'm sorry to hear that, but I'm not surprised. I am surprised that you've made it here though.";
                            break;
                        case 10:
                            text = "Well... As you've seen there are monsters here on this island, and I don't think your shipped crashed on accident... No. You see, I've lived on this island my whole life, and it wasn't always like this. I opened a small mine here in my younger days. I would trade the copper with the main land. I did this for most of my life. Hired on a few miners when I could. Everything seemed great... Well... Until those mages came. ";
                            break;
                        case 11:
                            text = "Yes... They came from nowhere and camped out on that mountain to the west. They could have easily killed me and my men, but they didn't so we let them be... Even if we heard strange noises at night.";
                            break;
                        case 12:
                            text = "No... They left... But then the problems came. You see... When they left... A giant purple crystal had appeared on the top of the mountain. It was then monsters started to appear on the island. Now... lately there has been bad weather. The clouds seem to circle around the mountain top.";
                            break;
                        case 13:
                            text = "I do... I've been studying it now for years. I think I know how to destroy it now, but my body has gotten weaker over the years. Can you help me?";
                            break;
                        case 14:
                            text = "Oh bless you! I knew since you have survived this long on the island that you would be the answer to save it! We've got some things to do before we can destroy it now.";
                            break;
                        case 15:
                            text = "First things first. You seem like... a fighter and possess the ability to use magic. Take this wand an old friend gave me. You can test it out back on that... dummy.";
                            break;
                        case 16:
                            text = "Okay... Now I've examined the crystal and I can be honest... I've smacked it with my pick  without making a scratch. I believe we'll need some natural powers created from ingredients found on this island to help us.";
                            break;
                        case 17:
                            text = "I'm glad that you asked... You see... I think there is a reason those mages chose this island for that crystal of theirs, and specifically on that mountain. You'll find a cave in that mountain that has natural growing hallow crystals. I believe the mages were trying to corrupt them. Luckily for us it looks like they failed. Bring me some shards from these hallow crystals.";
                            break;
                        case 18:
                            text = "The next thing I'll have you to do is... catch an Arowana. ";
                            break;
                        case 19:
                            text = "Yes... Take this pole and bait and catch an Arowana. You'll find them swimming in the river to the west of the mountain.";
                            break;
                        case 20:
                            text = "Lastly, bring me some gel from one of those slime monsters. We'll use their essence against it! You got all of that?";
                            break;
                        case 21:
                            text = "Okay... Bring me: \n* Some crystal shards \n* An Arowana \n* A bit of Gel.";
                            break;
                        case 22:
                            text = "Excellent! I've used the gel as a base for this potion. Combining it with the hallow properties of crystal shards and the natural oils of the Arowana. When you drink this you will permanently have the ability to destroy the evil crystal that those mages summoned.";
                            break;
                        case 23:
                            // zoneTutorialMountain false means the player is elsewhere, so the
                            // reply only gives the meeting place.
                            if (!Main.player[Main.myPlayer].zoneTutorialMountain)
                            {
                                text = "I can tell you drank the potion from the.... aura (not your breath) that you're giving off. I think you're ready to destroy the crystal now. I will meet you on the summit of the mountain to the west. Once up there head east and you'll find it. I want you to use any means to destroy it! Before we go do though, do you want some supplies?";
                            }
                            else
                            {
                                // STWNPC.getNPC(572) looks up type 572, which npcName calls
                                // Observer. null means none is present, and the reply changes to
                                // match.
                                STWNPC npc = STWNPC.getNPC(572);//Observer
                                if (npc == null)
                                {
                                    text = "The crystal is right over there. Destroy it by any means! Do you want some supplies?";
                                }
                                else
                                {
                                    text = "Why are you talking to me?! Kill it! Do you need some supplies?!";
                                }
                            }
                            break;
                        case 24:
                            text = "Are... Are you alright? Your brave actions saved us and this island!";
                            break;
                        case 25:
                            text = "It seemed to have appeared when you destroyed the crystal. Wait a minute... Did you notice the number of eyes it had? Yes... I've heard of this monster before, but it was supposed to be just a story. What we encountered was an Observer.";
                            break;
                        case 26:
                            text = "That's correct... They are evil creature of unknown origins. It is said that they can hide in plain sight and are a scouting monster... This is not good.";
                            break;
                        case 27:
                            text = "Not for finding the best place to have a picnic that's for sure! It's for an invasion! I don't know what is being planned by those mages, but they must have summoned it along with that Corruption Crystal! The crystal was probably used to help conceal the Observer while it watched over this island.";
                            break;
                        case 28:
                            text = "That is the true question. I'm.... I'm not sure I have the answer. They were watching over this island for some reason, and they were trying to corrupt those hallow crystals... It's all connected somehow, but I'm not sure... You should leave this island. Head west until you reach the shore. There you will find a small boat. Take it to Sivania, it's the main land to the north west.";
                            break;
                        case 29:
                            text = "I'm not going to leave this island if that's what you're asking. I'll stay behind and keep an eye on things. I'll see if I can do some more research on the hallow crystals. You need to see what you can find in Sivania and the neighboring regions. I'm sure there is plenty to explore as well. You can train your skills and help around.";
                            break;
                        default:
                            if (questStep == 999 /*Quest Reward*/)
                            {
                                text = "Tutorial Trouble Completed! You've been rewarded:\n" +
                                                        "    * Access to Sivania where you can train your skills, \n" +
                                                        "      complete quests, and freely travel to other regions! \n" +
                                                        "    * +5 to Max HP!";
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Lines for the minecart quest at stages 0–2 and 999. The stage-1 task list is fixed text;
        /// the live remaining counts appear only in getQuestLogText.
        /// </summary>
        public static string getDemolitionistText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            switch (questID)
            {
                case STWQuestID.MinecartMadness:
                    switch (questStep)
                    {
                        case 0:
                            text = "This is horrible! The Minecart Junction just caved in! Are you able to help?";
                            break;
                        case 1:
                            text = "We need you to do the following: \n * Lay five Minecart Tracks: Iron and lead Ore can be \n" +
                                "  found in the mine below. Smelt the ore into bars, use \n" +
                                "  the bars with some wood at an anvil. \n" +
                                "* Mine twenty pieces of rubble: Some stones have \n" +
                                "  fallen on the tracks, clear them off. \n" +
                                "* Add six Wooden Beams where the tunnel supports \n" +
                                "  are missing: Get some wood and bring it to my \n" +
                                "  Sawmill and turn them to beams.";
                            break;
                        case 2:
                            text = "Excellent work! The Minecart Junction will be repaired in no time now thanks to you. I can give you a reward for your help as well!";
                            break;
                        default:
                            if (questStep == 999 /*Quest Reward*/)
                            {
                                text = "Minecart Madness Completed! You've been rewarded:\n" +
                                                        "    * Access to the Minecart Junction! \n" +
                                                        "      Just right click on a track and hop \n" +
                                                        "      in a Minecart to quickly travel through the mines. \n" +
                                                        "      There is a small fee of one silver coin per use.\n" +
                                                        "    * +5 to Max HP!";
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Lines for the Frozen Mirror quest. Stages 1 and 2 share a line through stacked labels,
        /// the other stages from 0 to 9 have one each, and 999 gives the reward summary.
        /// </summary>
        public static string getVikingText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            switch (questID)
            {
                case STWQuestID.FrozenMirror:
                    switch (questStep)
                    {
                        case 0:
                            text = "What's that? You want to go to our village, Kriki? Well only Vikings are allowed to enter. Perhaps, though, you can prove you are worthy. Do you think you're strong enough?";
                            break;
                        // Both stages give the same reminder, so advancing from 1 to 2 does not
                        // change what this NPC says.
                        case 1:
                        case 2:
                            text = "Go on now, save the merchant.";
                            break;
                        case 3:
                            text = "That does sound plausible, it's very cold in there. Either way though you failed to save him. You won't be given access to the village.";
                            break;
                        case 4:
                            text = "Well that's a bit more strange, and I don't like the sound of that. Here is your second chance to gain access. Find and kill whatever entrapped him. I don't want to have to deal with it. I'll be out here tending the fire if you need something.";
                            break;
                        case 5:
                            text = "You'll have to buy it from my shop if you want some, I don't run a charity. I also recommend buying a good even number, like 10!";
                            break;
                        case 6:
                            text = "What's that you go there? Did you find that blade? It looks like a sword I've heard described to me when I was a lad. Well... I guess maybe with that weapon you'll be able to kill whatever got the Merchant.";
                            break;
                        case 7:
                            text = "Well have you found the monster yet?";
                            break;
                        case 8:
                            text = "An ICE IMP?! Those creatures are supposed to have just been legends. Do you have any proof?";
                            break;
                        case 9:
                            text = "Oh mighty Allfather! That is a precious item there. It would seem the legends about the Ice Realm could be true. I need to inform the Elders about this Imp and the Ice Realm... I'll grant you access to my village for your bravery. It is said that the reflective ice has magical properties when imbuned with our frozen silver. I will teach you how to make a good luck trinket as well.";
                            break;
                        default:
                            if (questStep == 999 /*Quest Reward*/)
                            {
                                text = "Frozen Mirror on the Wall Completed! You've been rewarded:\n" +
                                                        "    * Ability to craft Ice Mirrors:\n" +
                                                        "      Have 2 Viking Silver Bars + 1 Magic Ice\n" +
                                                        "      in your inventory at the Frozen Anvil to craft.\n" +
                                                        "    * Ability to craft Range and Mage Silver Ice\n" +
                                                        "       Weapons:\n" +
                                                        "      Have 10 Viking Silver Bars + 1 Magic Ice per\n" +
                                                        "      weapon in your inventory at the Frozen\n" +
                                                        "       Anvil to craft.\n" +
                                                        "    * Access to Kriki, the Viking Village!\n" +
                                                        "    * Access to the Ice Imp Battle!\n"+
                                                        "    * +5 to Max HP!";
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Lines for the mushroom quest at stages 0–4 and 999; any other stage keeps the no-quests
        /// text.
        /// </summary>
        public static string getGuideText(STWQuestID questID, int questStep)
        {
            string text = "I am sorry, I currently have no quests for you.";
            switch (questID)
            {
                case STWQuestID.MushroomPicking:
                    switch (questStep)
                    {
                        case 0:
                            text = "I am seeking a blue mushroom... It is found in a cave to the West of here. Can you bring it to me?";
                            break;
                        case 1:
                            text = "The cave that has the mushroom is found to the West of here. Bring me the mushroom when you find it.";
                            break;
                        case 2:
                            text = "A Slime covered in mushrooms attacked you when you tried to get the mushroom?! I bet it is guarding the mushrooms!";
                            break;
                        case 3:
                            text = "You killed the Mushroom Slime?! Did it drop any mushrooms?";
                            break;
                        case 4:
                            text = "Fantastic! This is exactly what I needed to make a mana potion!";
                            break;
                        default:
                            if (questStep == 999 /*Quest Reward*/)
                            {
                                text = "Mushroom Picking Completed! You've been rewarded:\n" +
                                                        "    * Chemistry Skill unlocked!\n" +
                                                        "    * Health and Mana potions unlocked!\n" +
                                                        "    * Siv gave you some Bottles of Water, Gel\n" +
                                                        "      and Mushrooms to create some potions!\n" +
                                                        "    * +1 Buff Potion Unlock Point earned!\n" +
                                                        "    * +5 to Max HP!";
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Forty-eight potion tooltips laid out as tier × 12 + potion by setLang. Like the other
        /// arrays here, every entry is null until setLang or setQuestText fills it, and the lengths
        /// must match the indexes those methods write.
        /// </summary>
        public static string[] chemToolTip = new string[48];
        //-- Main Menu --
        public static string[] menu = new string[3];
        /// <summary>
        /// Returned by getQuestLogText for a quest id without a case. It is set inline, so unlike
        /// the arrays it can be used before setLang runs.
        /// </summary>
        public static string noQuestText = "This quest is still being worked on, and is not available to play.";
        //MushroomPicking
        public static string[] MushroomPickingQuestLogText = new string[6];
        //FrozenMirror
        public static string[] FrozenMirrorQuestLogText = new string[10];
        //The Temple of Ra
        public static string[] TempleOfRaQuestLogText = new string[18];
        /// <summary>
        /// Five clue strings: heading, three inscriptions and relic note. getQuestLogText uses
        /// indexes 0–4 directly, so this length must stay at least 5.
        /// </summary>
        public static string[] TempleOfRaQuestClues = new string[5];
        //Minecart Madness
        public static string[] MinecartMadnessQuestLogText = new string[4];
        //Miki's Delivery Service
        public static string[] MikisDeliveryQuestLogText = new string[13];
        //Dryad's Distress
        public static string[] DryadsDistressQuestLogText = new string[12];
        //TutorialTroubles
        public static string[] TutorialTroublesQuestLogText = new string[30];
        //A Ghoulish Task
        public static string[] AGhoulishTaskQuestLogText = new string[3];
    }
}
