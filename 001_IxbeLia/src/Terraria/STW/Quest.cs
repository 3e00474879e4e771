/*
 * Runs scripted quest content for the local player: spawns and battle scripts tied to specific
 * worlds, dialogue options that move quests forward, rewards, and lookups for quest text,
 * requirements and regions. TrySpawning branches on Main.worldID and reads and writes the two
 * static battle timers, so its timed scripts advance only as often as it is called.
 * setQuestDataForNPC picks the quest and step that the NPC being talked to offers and stores them
 * on the player. updateQuestChatOptions then draws the option for that step and, on a click,
 * passes the next step to updateQuestData and fills Main.npcChatText through getText. A stored
 * step equal to CompletedStage (999) means the quest is finished wherever this code checks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Terraria.STWID;
using System.Linq;


namespace Terraria.STW
{
    /// <summary>
    /// One quest as a listing entry: the ID keys into the player's questStatusMap, and the static
    /// members hold the shared spawn, battle and dialogue logic that every quest uses.
    /// </summary>
    public class Quest
    {
        /// <summary>
        /// Key used by isCompleted, isStarted and getRegion to read this quest's step from the
        /// player's questStatusMap.
        /// </summary>
        public STWQuestID questID;
        /// <summary>
        /// Set once from STWLang in the constructor; questList sorts entries by this string when
        /// asked to.
        /// </summary>
        public string name;
        public int x, y;
        public string text;
        /// <summary>
        /// Step value that marks a quest as finished. Each reward branch below writes the literal
        /// 999, which equals this value, so isCompleted returns true right after a reward is
        /// claimed.
        /// </summary>
        public static short CompletedStage = 999;
        /// <summary>
        /// Built by the static initializer, which parses the text and measures it with
        /// Main.fontMouseText. That font must therefore be loaded before any static member of Quest
        /// is first touched, or the measurement runs against an unloaded font.
        /// </summary>
        public static OverheadMessage questExclimation = new OverheadMessage("!", Color.Aqua);
        /// <summary>
        /// Script clock for the DryadsDistress battle in TrySpawning. It rises by one per call
        /// while the battle runs, stalls at 501, 811 and 1101 while enemies remain or the player is
        /// dead, and returns to 0 when the player leaves the battle zone.
        /// </summary>
        public static int DryadsDistressBattleTimer = 0;
		/// <summary>
		/// Counts TrySpawning calls while the player stays in the ice imp room with FrozenMirror at
		/// step 6 or finished: 0 prints the warning, 600 spawns the enemy, and leaving the room
		/// resets it.
		/// </summary>
		public static int IceImpBattleTimer = 0;

        /// <summary>
        /// Only the ID and its localized name are filled in; x, y and text keep their default
        /// values.
        /// </summary>
        public Quest(STWQuestID questID)
        {
            this.questID = questID;
            this.name = STWLang.GetQuestName(questID);
        }
		
        /// <summary>
        /// MemberwiseClone copies every instance field into a new object. Since these fields are
        /// value types or strings, the copy and the original share nothing they can change in each
        /// other; statics are not part of the copy. The result is typed object, so callers must
        /// cast it.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Caches a message's parsed chat snippets and its measured pixel size, so drawing it later
        /// does not have to parse or measure the text again.
        /// </summary>
        public class OverheadMessage
        {
            public string chatText;
            public Terraria.UI.Chat.TextSnippet[] snippets;
            /// <summary>
            /// Measured at unit scale; drawing at another scale needs this size multiplied by that
            /// scale.
            /// </summary>
            public Vector2 messageSize;
            /// <summary>
            /// Neither the constructor nor NewMessage sets this, so a new message starts at 0.
            /// </summary>
            public int timeLeft;
            /// <summary>
            /// The order matters: the snippets must be parsed before GetStringSize can measure
            /// them.
            /// </summary>
            public OverheadMessage(string message, Color color)
            {
                chatText = message;
                snippets = Terraria.UI.Chat.ChatManager.ParseMessage(chatText, color);
                messageSize = Terraria.UI.Chat.ChatManager.GetStringSize(Main.fontMouseText, snippets, Vector2.One);
            }
            /// <summary>
            /// Replaces text, snippets and size together, so one instance such as questExclimation
            /// can be reused without its size going stale.
            /// </summary>
            public void NewMessage(string message, Color color)
            {
                chatText = message;
                snippets = Terraria.UI.Chat.ChatManager.ParseMessage(chatText, color);
                messageSize = Terraria.UI.Chat.ChatManager.GetStringSize(Main.fontMouseText, snippets, Vector2.One);
            }
        }

        /// <summary>
        /// Called with no arguments, it acts only for the world IDs listed in the switch and does
        /// nothing for any other world. Every spawn and timer step depends on how often it is
        /// called, because no real clock is read here.
        /// </summary>
        public static void TrySpawning()
        {
            // Cached player for the DryadsDistress battle, which uses its whoAmI, dead flag and
            // quest map; the other cases index Main.player directly.
            STWPlayer player = Main.player[Main.myPlayer];
            switch (Main.worldID)
            {
                // For this world, NPC type 557 is placed at a fixed tile once the player can see
                // the spot, but only before DryadsDistress has started.
                case 1180627441:
                    // These are tile coordinates. NPC.NewNPC takes pixels, hence the ×16 below:
                    // 4337×16 = 69392 and 603×16 = 9648.
                    int x = 4337;
                    int y = 603;
                    // The line-of-sight test aims at the tile four rows below the spawn tile (y +
                    // 4 = 607), not at the spawn tile itself.
                    if (WorldGen.PlayerLOS(x, y + 4) && WorldGen.PlayerLOS(x, y + 4))
                    {
                        // Nothing spawns while any NPC of type 557, 558, 559 or 20 exists. Because
                        // of this, repeated calls do not stack copies of 557, and it does not
                        // appear while those other types are in the world.
                        if (!NPC.AnyNPCs(557) && !NPC.AnyNPCs(558) && !NPC.AnyNPCs(559) && !NPC.AnyNPCs(20))
                        {
                            // A step of 0 means the quest has not begun. Once it advances, this
                            // spawn stops for good.
                            if(Main.player[Main.myPlayer].questStatusMap[STWQuestID.DryadsDistress] == 0)
                            {
                                NPC.NewNPC(x * 16, y * 16, 557);
                                // Each spawn also sets this conversation entry back to 0, so the
                                // newly spawned NPC's dialogue starts from its first state.
                                STWNPC.conversations[STWLang.STWConvoID.CorruptDevoteAndBoundDryad] = 0;
                            }
                        }
                    }
                break;
                case 1307983451:
                    // Three fixed tile points. Each one goes through the same visibility, census
                    // and spawn checks on its own.
                    Point demoPoint1 = new Point(447, 1032);
                    Point demoPoint2 = new Point(781, 888);
                    Point demoPoint3 = new Point(371, 819);
                    // x and y are reused from the first case's declarations, which are scoped to
                    // the whole switch block.
                    foreach(Point point in new List<Point> { demoPoint1, demoPoint2, demoPoint3})
                    {
                        x = point.X;
                        y = point.Y;
                        // A point the player cannot see is skipped, so spawns only happen at
                        // points in view.
                        if (!WorldGen.PlayerLOS(x, y))
                        {
                            continue;
                        }
                        // Both lists are rebuilt for each point by scanning every NPC slot. Only
                        // active NPCs of type 584 go in the first list and of type 585 in the
                        // second.
                        List<STWNPC> npcList1 = new List<STWNPC>();
                        List<STWNPC> npcList2 = new List<STWNPC>();
                        for (int i = 0; i < Main.npc.Length; i++)
                        {
                            if(Main.npc[i].active && Main.npc[i].type == 584)
                            {
                                npcList1.Add(Main.npc[i]);
                            }
                            else if (Main.npc[i].active && Main.npc[i].type == 585)
                            {
                                npcList2.Add(Main.npc[i]);
                            }
                        }
                        // When no NPC of either type exists anywhere, one type 584 NPC is spawned
                        // at this point, provided the tile check below passes.
                        if (npcList1.Count == 0 && npcList2.Count == 0)
                        {
                            // The tile row checked is two rows above the point, except that 1030
                            // is moved to 1031. Worked through: demoPoint1 y = 1032 gives 1030,
                            // which becomes 1031; demoPoint2 888 gives 886; demoPoint3 819 gives
                            // 817.
                            int forLoopY = y - 2;
                            if(forLoopY == 1030)
                            {
                                forLoopY++;
                            }
                            // The spawn happens only if the tile four columns left of the point,
                            // on that row, has frameX 0. For demoPoint1 that is tile (443, 1031).
                            if(Main.tile[x - 4, forLoopY].frameX == 0)
                            {
                                // homeTileX and homeTileY pin the new NPC to this point. The
                                // home-tile scans on later calls use them to tell that the point
                                // is already occupied.
                                int npcID = NPC.NewNPC(x * 16, y * 16, 584);
                                Main.npc[npcID].homeTileX = x;
                                Main.npc[npcID].homeTileY = y;
                            }
                        }
                        else if (npcList1.Count < 3 || npcList2.Count < 3)
                        {
                            // The flag starts true and is cleared when any listed NPC of either
                            // type has its home at this exact point. So on this path a point only
                            // gets a new NPC when none of these types calls it home.
                            bool hasAllianceWithGobTink = true;
                            foreach (STWNPC npc in npcList1){
                                if (npc.homeTileX == x && npc.homeTileY == y)
                                {
                                    hasAllianceWithGobTink = false;
                                }
                            }
                            if(hasAllianceWithGobTink == true)
                            {
                                // The second scan runs only if the first found no NPC homed here,
                                // since one match is enough to block the spawn.
                                foreach (STWNPC npc in npcList2)
                                {
                                    if (npc.homeTileX == x && npc.homeTileY == y)
                                    {
                                        hasAllianceWithGobTink = false;
                                    }
                                }
                            }
                            if (hasAllianceWithGobTink == true)
                            {
                                // Same row adjustment and frameX test as the empty-world branch
                                // above, so both spawn paths apply the same tile condition.
                                int forLoopY = y - 2;
                                if (forLoopY == 1030)
                                {
                                    forLoopY++;
                                }
                                if (Main.tile[x - 4, forLoopY].frameX == 0)
                                {
                                    int npcID = NPC.NewNPC(x * 16, y * 16, 584);
                                    Main.npc[npcID].homeTileX = x;
                                    Main.npc[npcID].homeTileY = y;
                                }
                            }
                        }
                    }
                    // The ice imp event runs only in this world's zone flag for the room. The
                    // timer advances only when the quest condition below holds too.
                    if (Main.player[Main.myPlayer].zoneIceImpRoom)
                    {
						// The event runs at FrozenMirror step 6, and again on any later entry once
						// the quest is complete; other steps leave the timer untouched while the
						// player is in the room.
						if(Main.player[Main.myPlayer].questStatusMap[STWQuestID.FrozenMirror] == 6 || Main.player[Main.myPlayer].questStatusMap[STWQuestID.FrozenMirror] == Quest.CompletedStage)
						{
							// The warning text appears once per entry, on the first qualifying
							// call.
							if(IceImpBattleTimer == 0)
							{
								Main.NewText("A chilled wind whips across your face, as you enter the large chamber. The hairs on your neck begin to stand, as you realize something is approaching.", 255, 255, 255);	
							}
							// The spawn fires only on the call where the timer equals 600. Because
							// the timer keeps climbing past 600, a single stay produces one spawn.
							// The pixel position is 834×16 = 13344 and 1026×16 = 16416.
							if(IceImpBattleTimer == 600)
							{
								int npcID = NPC.NewNPC(834 * 16, 1026 * 16, 550);
							}
							IceImpBattleTimer += 1;
						}
                    }
					else
					{	
						// After leaving the room, a timer above 600 means the enemy was spawned.
						// Every NPC slot holding type 550 is then deactivated, active or not, so
						// the fight does not continue outside.
						if(IceImpBattleTimer > 600)
						{
						
						    for (int i = 0; i < Main.npc.Length; i++)
						    {
						        if (Main.npc[i].type == 550)
						        {
						    	    Main.npc[i].active = false;
						        }
						    }
						}
						// Resetting on every outside call means that re-entering the room replays
						// the warning and restarts the 600-call wait.
						IceImpBattleTimer = 0;
					}
                    // A second fixed spawn in the same world, at tile (726, 1040). Its
                    // line-of-sight test aims five rows above, at tile (726, 1035).
                    x = 726;
                    y = 1040;
                    if (WorldGen.PlayerLOS(x, y - 5) && WorldGen.PlayerLOS(x, y - 5))
                    {
                        // At most one type 549 NPC is kept from this check: it only spawns when
                        // none exists.
                        if (!NPC.AnyNPCs(549))
                        {
                            NPC.NewNPC(x * 16, y * 16, 549);
                        }
                    }
                break;
                // The DryadsDistress battle script, run while the player is at step 7 and inside
                // the battle zone. DryadsDistressBattleTimer selects which action happens on each
                // call.
                case 1250247972:
                    if(Main.player[Main.myPlayer].questStatusMap[STWQuestID.DryadsDistress] == 7)
                    {
                        // Being in the zone advances the script. Leaving it takes the else branch
                        // below, which cleans up and restarts the battle.
                        if(Main.player[Main.myPlayer].zoneDeadGreatForestBattle)
                        {
                            // Without an NPC of type 20, break leaves the switch before the timer
                            // is incremented or reset, so the script freezes at its current value
                            // until one is found.
                            STWNPC dryad = STWNPC.getNPC(20);
                            if (dryad == null)
                            {
                                break;
                            }
                            // Timer 0 opens the ritual. The NPC speaks, a dust burst marks its old
                            // spot, it is teleported to tile (364, 423), which is pixel (5824,
                            // 6768), with its velocity zeroed, and a second burst marks the new
                            // spot.
                            if (DryadsDistressBattleTimer == 0)
                            {
                                string message = "I'm going to begin the ritual. If it attracts unwanted visitors, please fight them off.";
                                dryad.chatOverhead.NewMessage(message, Color.White, message.Length);
                                for(int i=0; i<50; i++)
                                {
                                    // Fifty particles of dust type 75 at 2.5 scale, with their
                                    // velocity tripled and gravity off. Each teleport in this
                                    // script uses the same burst.
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X,dryad.position.Y), dryad.width, dryad.height, 75, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                                dryad.position.X = 364 * 16;
                                dryad.position.Y = 423 * 16;
                                dryad.velocity.X = 0f;
                                dryad.velocity.Y = 0f;
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X, dryad.position.Y), dryad.width, dryad.height, 75, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                            }
                            // For calls 1 through 360 the NPC's velocity and ai[0] are cleared on
                            // every call, which holds it in place at the ritual spot for the
                            // opening phase.
                            if(DryadsDistressBattleTimer > 0 && DryadsDistressBattleTimer <= 360)
                            {
                                dryad.velocity.X = 0f;
                                dryad.velocity.Y = 0f;
                                dryad.ai[0] = 0f;
                            }
                            // Staggered dust streams begin here. From 60 one particle spawns per
                            // call at pixel (4912, 6720), which is tile (307, 420), and a new
                            // stream joins every 60 calls, so from 300 onward all five run on each
                            // call.
                            if (DryadsDistressBattleTimer >= 60)
                            {
                                int dustID = Dust.NewDust(new Vector2(4912, 6720), 32, 32, 75, 0.2f, 0.2f, 100, new Color(), 1f);
                                Main.dust[dustID].noGravity = false;
                                Main.dust[dustID].velocity.X = Main.dust[dustID].velocity.X * 1f;
                                Main.dust[dustID].velocity.Y = Main.dust[dustID].velocity.Y * 1f;
                            }
                            if (DryadsDistressBattleTimer >= 120)
                            {
                                int dustID = Dust.NewDust(new Vector2(4992, 6736), 16, 16, 75, 0.2f, 0.2f, 100, new Color(), 1f);
                                Main.dust[dustID].noGravity = false;
                                Main.dust[dustID].velocity.X = Main.dust[dustID].velocity.X * 1f;
                                Main.dust[dustID].velocity.Y = Main.dust[dustID].velocity.Y * 1f;
                            }
                            if (DryadsDistressBattleTimer >= 180)
                            {
                                int dustID = Dust.NewDust(new Vector2(5088, 6672), 32, 48, 75, 0.2f, 0.2f, 100, new Color(), 1f);
                                Main.dust[dustID].noGravity = false;
                                Main.dust[dustID].velocity.X = Main.dust[dustID].velocity.X * 1f;
                                Main.dust[dustID].velocity.Y = Main.dust[dustID].velocity.Y * 1f;
                            }
                            if (DryadsDistressBattleTimer >= 240)
                            {
                                int dustID = Dust.NewDust(new Vector2(6656, 6672), 16, 16, 75, 0.2f, 0.2f, 100, new Color(), 1f);
                                Main.dust[dustID].noGravity = false;
                                Main.dust[dustID].velocity.X = Main.dust[dustID].velocity.X * 1f;
                                Main.dust[dustID].velocity.Y = Main.dust[dustID].velocity.Y * 1f;
                            }
                            if (DryadsDistressBattleTimer >= 300)
                            {
                                int dustID = Dust.NewDust(new Vector2(6784, 6656), 32, 48, 75, 0.2f, 0.2f, 100, new Color(), 1f);
                                Main.dust[dustID].noGravity = false;
                                Main.dust[dustID].velocity.X = Main.dust[dustID].velocity.X * 1f;
                                Main.dust[dustID].velocity.Y = Main.dust[dustID].velocity.Y * 1f;
                            }
                            // This warning fires only at exactly 300, when the fifth dust stream
                            // starts.
                            if (DryadsDistressBattleTimer == 300)
                            {
                                Main.NewText("Enemies are approaching. If you go past the runestones you will have to restart the battle.", 255, 255, 255);
                            }
                            // At 400 the first wave arrives: two NPCs of type 559, each 5×48 = 240
                            // pixels (15 tiles) left or right of the NPC's current X, at pixel row
                            // 423×16 = 6768, each with a dust burst of type 173.
                            if(DryadsDistressBattleTimer == 400)
                            {
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X - (5*48), 423 * 16), dryad.width, dryad.height, 173, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                                int leaverID = NPC.NewNPC((int)dryad.position.X - (5*48), 423 * 16, 559);
                                // Slot indexes are stored plus one in localAI, so a stored 0 can
                                // mean "none". For example, slot 12 is stored as 13, and at 500 it
                                // is read back as 13 − 1 = 12.
                                dryad.localAI[0] = leaverID + 1;
                                // ai[3] receives a negative one-based index: the left spawn gets
                                // the player's index (whoAmI 0 gives −1), and the right spawn
                                // below gets the ritual NPC's index. Both are cleared to 0 at 500.
                                Main.npc[leaverID].ai[3] = -(player.whoAmI+1);
                                string message = "Tim knew you would return here. We have been waiting for you.";
                                Main.npc[leaverID].chatOverhead.NewMessage(message, Color.White, message.Length);
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X + (5 * 48), 423 * 16), dryad.width, dryad.height, 173, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                                int attackerID = NPC.NewNPC((int)dryad.position.X + (5 * 48), 423 * 16, 559);
                                dryad.localAI[2] = attackerID + 1;
                                Main.npc[attackerID].ai[3] = -(dryad.whoAmI + 1);
                            }
                            // At 500 both first-wave NPCs are released: ai[3] is zeroed,
                            // TargetClosest picks a target, and netUpdate flags them for a network
                            // sync. The slots come from the localAI values set at 400.
                            if(DryadsDistressBattleTimer == 500)
                            {
                                Main.npc[(int)dryad.localAI[0]-1].ai[3] = 0f;
                                Main.npc[(int)dryad.localAI[0]-1].TargetClosest();
                                Main.npc[(int)dryad.localAI[0]-1].netUpdate = true;
                                Main.npc[(int)dryad.localAI[2]-1].ai[3] = 0f;
                                Main.npc[(int)dryad.localAI[2]-1].TargetClosest();
                                Main.npc[(int)dryad.localAI[2]-1].netUpdate = true;
                            }
                            // This gate holds the script at 501. If the player is dead or any
                            // active type 559 NPC remains, the timer drops to 500 and the single
                            // increment at the end brings it back to 501. The release block above
                            // is not re-entered, because the 500 test runs before the decrement.
                            if(DryadsDistressBattleTimer == 501)
                            {
                                if (player.dead) //he dead, don't progress
                                    DryadsDistressBattleTimer--;
                                else
			{
				    for (int i = 0; i < Main.npc.Length; i++)
				    {
					if (Main.npc[i].type == 559 && Main.npc[i].active)
					{
					    DryadsDistressBattleTimer--;
					    break;
					}
				    }
			}
                            }
                            // At 560 the second phase starts like the first: the NPC speaks and is
                            // teleported back to tile (364, 423) with dust bursts, since it may
                            // have moved during the fight.
                            if (DryadsDistressBattleTimer == 560)
                            {
                                string message = "Thank you, but I cannot pause the ritual. There may be more. Be ready!";
                                dryad.chatOverhead.NewMessage(message, Color.White, message.Length);
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X, dryad.position.Y), dryad.width, dryad.height, 75, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                                dryad.position.X = 364 * 16;
                                dryad.position.Y = 423 * 16;
                                dryad.velocity.X = 0f;
                                dryad.velocity.Y = 0f;
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X, dryad.position.Y), dryad.width, dryad.height, 75, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                            }
                            // For calls 561 through 710 the NPC is held in place again, in the
                            // same way as during 1–360.
                            if (DryadsDistressBattleTimer > 560 && DryadsDistressBattleTimer <= 710)
                            {
                                dryad.velocity.X = 0f;
                                dryad.velocity.Y = 0f;
                                dryad.ai[0] = 0f;
                            }
                            // At 710 the second wave arrives: two type 560 NPCs 10×48 = 480 pixels
                            // (30 tiles) to either side, both speaking, with the same
                            // player/ritual-NPC ai[3] assignment as the first wave.
                            if (DryadsDistressBattleTimer == 710)
                            {
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X - (10 * 48), 423 * 16), dryad.width, dryad.height, 173, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                                int keetonID = NPC.NewNPC((int)dryad.position.X - (10 * 48), 423 * 16, 560);
                                // localAI[0] and localAI[2] are overwritten with the new slots, so
                                // the first wave's slots are no longer tracked by the script.
                                dryad.localAI[0] = keetonID + 1;
                                Main.npc[keetonID].ai[3] = -(player.whoAmI + 1);
                                string message = "Your pathetic magic will not undo our master's work.";
                                Main.npc[keetonID].chatOverhead.NewMessage(message, Color.White, message.Length);
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X + (10 * 48), 423 * 16), dryad.width, dryad.height, 173, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                                int rapiID = NPC.NewNPC((int)dryad.position.X + (10 * 48), 423 * 16, 560);
                                dryad.localAI[2] = rapiID + 1;
                                Main.npc[rapiID].ai[3] = -(dryad.whoAmI + 1);
                                message = "Tim WILL bring our God to this world, and when he does, all life will perish!";
                                Main.npc[rapiID].chatOverhead.NewMessage(message, Color.White, message.Length);
                            }
                            // At 810 the second wave is released in the same way as at 500, using
                            // the slots stored at 710.
                            if (DryadsDistressBattleTimer == 810)
                            {
                                Main.npc[(int)dryad.localAI[0] - 1].ai[3] = 0f;
                                Main.npc[(int)dryad.localAI[0] - 1].TargetClosest();
                                Main.npc[(int)dryad.localAI[0] - 1].netUpdate = true;
                                Main.npc[(int)dryad.localAI[2] - 1].ai[3] = 0f;
                                Main.npc[(int)dryad.localAI[2] - 1].TargetClosest();
                                Main.npc[(int)dryad.localAI[2] - 1].netUpdate = true;
                            }
                            // Same hold-in-place gate as 501, now waiting for every active type
                            // 560 NPC to be gone and the player to be alive.
                            if (DryadsDistressBattleTimer == 811)
                            {
                                if (player.dead)
                                    DryadsDistressBattleTimer--;
                                else
                                {
                                    for (int i = 0; i < Main.npc.Length; i++)
                                    {
                                        if (Main.npc[i].type == 560 && Main.npc[i].active)
                                        {
                                            DryadsDistressBattleTimer--;
                                            break;
                                        }
                                    }
                                }
                            }
                            // At 870 comes the third teleport back to the ritual spot, followed by
                            // another hold from 871 to 930.
                            if (DryadsDistressBattleTimer == 870)
                            {
                                string message = "The ritual is nearly complete!";
                                dryad.chatOverhead.NewMessage(message, Color.White, message.Length);
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X, dryad.position.Y), dryad.width, dryad.height, 75, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                                dryad.position.X = 364 * 16;
                                dryad.position.Y = 423 * 16;
                                dryad.velocity.X = 0f;
                                dryad.velocity.Y = 0f;
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X, dryad.position.Y), dryad.width, dryad.height, 75, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                            }
                            if (DryadsDistressBattleTimer > 870 && DryadsDistressBattleTimer <= 930)
                            {
                                dryad.velocity.X = 0f;
                                dryad.velocity.Y = 0f;
                                dryad.ai[0] = 0f;
                            }
                            // At 930 a single type 558 NPC appears 20×16 = 320 pixels (20 tiles)
                            // left of the ritual NPC. Only localAI[0] is updated, and the ritual
                            // NPC speaks instead of the new arrival.
                            if (DryadsDistressBattleTimer == 930)
                            {
                                for (int i = 0; i < 50; i++)
                                {
                                    int dustID = Dust.NewDust(new Vector2(dryad.position.X - (20 * 16), 423 * 16), dryad.width, dryad.height, 173, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                                int tinyEaterID = NPC.NewNPC((int)dryad.position.X - (20 * 16), 423 * 16, 558);
                                dryad.localAI[0] = tinyEaterID + 1;
                                Main.npc[tinyEaterID].ai[3] = -(player.whoAmI + 1);
                                string message = "Please deal with this monster!";
                                dryad.chatOverhead.NewMessage(message, Color.White, message.Length);
                            }
                            // At 990 the first type 558 NPC found through getNPC speaks and gets a
                            // 100-particle burst. If none exists, nothing happens here.
                            if (DryadsDistressBattleTimer == 990)
                            {
                                STWNPC tinyEater = STWNPC.getNPC(558);
                                if (tinyEater != null)
                                {
                                    string message1 = "Monster? I'll show you a real monster!";
                                    tinyEater.chatOverhead.NewMessage(message1, Color.White, message1.Length);
                                    for (int i = 0; i < 100; i++)
                                    {
                                        int dustID = Dust.NewDust(new Vector2(tinyEater.position.X, tinyEater.position.Y), tinyEater.width, tinyEater.height, 173, 0f, 0f, 100, new Color(), 2.5f);
                                        Main.dust[dustID].velocity *= 3f;
                                        Main.dust[dustID].noGravity = true;
                                    }
                                }
                            }
                            // From 991 to 1099 one dust particle of type 173 per call surrounds
                            // the type 558 NPC while it exists.
                            if(DryadsDistressBattleTimer > 990 && DryadsDistressBattleTimer < 1100)
                            {
                                STWNPC tinyEater = STWNPC.getNPC(558);
                                if (tinyEater != null)
                                {
                                    int dustID = Dust.NewDust(new Vector2(tinyEater.position.X, tinyEater.position.Y), tinyEater.width, tinyEater.height, 173, 0f, 0f, 100, new Color(), 2.5f);
                                    Main.dust[dustID].velocity *= 3f;
                                    Main.dust[dustID].noGravity = true;
                                }
                            }
                            // At 1100 the type 558 NPC takes a 999-damage strike, and a type 94
                            // NPC spawns at its position. The local variable is then pointed at
                            // the new NPC, so the shout and dust belong to it. Without a 558,
                            // nothing spawns and the 1101 gate finds no 94.
                            if (DryadsDistressBattleTimer == 1100)
                            {
                                STWNPC tinyEater = STWNPC.getNPC(558);
                                if (tinyEater != null)
                                {
                                    tinyEater.StrikeNPC(999, 0f, 0, false, false);
                                    int merchantID = NPC.NewNPC((int)tinyEater.position.X, (int)tinyEater.position.Y, 94);
                                    string message = "RRAARRGGG";
                                    tinyEater = Main.npc[merchantID];
                                    tinyEater.chatOverhead.NewMessage(message, Color.White, message.Length);
                                    for (int i = 0; i < 50; i++)
                                    {
                                        int dustID = Dust.NewDust(new Vector2(tinyEater.position.X, tinyEater.position.Y), tinyEater.width, tinyEater.height, 173, 0f, 0f, 100, new Color(), 2.5f);
                                        Main.dust[dustID].velocity *= 3f;
                                        Main.dust[dustID].noGravity = true;
                                    }
                                }
                            }
                            // Final gate: the timer holds at 1101 while the player is dead or any
                            // active type 94 NPC remains.
                            if (DryadsDistressBattleTimer == 1101)
                            {
                                if (player.dead)
                                    DryadsDistressBattleTimer--;
                                else
                                {
                                    for (int i = 0; i < Main.npc.Length; i++)
                                    {
                                        if (Main.npc[i].type == 94 && Main.npc[i].active)
                                        {
                                            DryadsDistressBattleTimer--;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Past 1101 the current step plus one goes to updateQuestData; for
                            // example 7 becomes 8. This runs on every call that still finds step 7
                            // and a timer above 1101.
                            if(DryadsDistressBattleTimer > 1101)
                            {
                                STWQuestID questID = STWQuestID.DryadsDistress;
                                short questStep = player.questStatusMap[questID];
                                questStep++;
                                player.updateQuestData(questID, questStep);
                            }
                            // The one increment per call comes after every check, so each "== N"
                            // action fires on a single call unless a gate holds the timer back.
                            DryadsDistressBattleTimer++;
                        }
                        else
                        {
                            if (DryadsDistressBattleTimer >= 400)
                            {
                                for (int i = 0; i < Main.npc.Length; i++)
                                {
                                    if (Main.npc[i].type == 559 || Main.npc[i].type == 560 || Main.npc[i].type == 558 || Main.npc[i].type == 94)
                                    {
                                        Main.npc[i].active = false;
                                    }
                                }
                            }
                            DryadsDistressBattleTimer = 0;
                        }
                        
                    }
                    else
                    {
                        // After the battle (step 8 or later), the tile at (367, 425) is forced to
                        // type 482. It is killed and re-placed only when it differs, so once it
                        // matches, later calls do nothing.
                        if(player.questStatusMap[STWQuestID.DryadsDistress] >= 8)
                        {
                            if (Main.tile[367, 425].type != 482)
                            {
                                WorldGen.KillTile(367, 425, false, false, true);
                                WorldGen.PlaceTile(367, 425, 482);
                            }
                        }
                    }
                break;
            }
        }
        
        /// <summary>
        /// Draws a "Yes" and a "No" option and handles a click on either. questStep is passed by
        /// value, so increments here change only the local copy; updateQuestData is what records
        /// the new step.
        /// </summary>
        public static void startQuestChatOptions(STWQuestID questID, short questStep, int chatLines, int optionX, Color textColor, int type)
        {
            // Each option's previous flag is passed in and the returned flag is stored back. The
            // horizontal offsets, 235 and 285, place the two options apart.
            Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 235, Main.questOption1, "Yes", textColor);
            Main.questOption2 = STWGUI.DrawQuestOptions(chatLines, optionX, 285, Main.questOption2, "No", textColor);
            // An action needs mouseLeft together with mouseLeftRelease, the press pattern used
            // throughout this file, so each option's action is tied to a press rather than running
            // on every call.
            if (Main.mouseLeft && Main.mouseLeftRelease)
            {
                if (Main.questOption1)
                {
                    bool expectResponse;
                    // STWLang supplies the reply text and reports through expectResponse whether
                    // the conversation continues.
                    Main.npcChatText = STWLang.questChatOptions(type, questID, true, out expectResponse);
                    if (expectResponse)
                    {
                        // If a reply is expected, the quest starts: for example, step 0 becomes 1
                        // and is stored on the player.
                        questStep++;
                        Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                    }
                    else
                    {
                        // Otherwise the quest chat closes, but the reply text just set stays in
                        // npcChatText.
                        Main.player[Main.myPlayer].questChatOpen = false;
                    }
                }
                // "No" closes the quest chat and shows STWLang's decline text; the expectResponse
                // value it returns is not used.
                if (Main.questOption2)
                {
                    Main.player[Main.myPlayer].questChatOpen = false;
                    bool expectResponse;
                    Main.npcChatText = STWLang.questChatOptions(type, questID, false, out expectResponse);
                }
            }
        }

        /// <summary>
        /// Dispatches on quest and step. Most steps draw one option, and a click advances the step
        /// through updateQuestData and loads that step's text from getText for the NPC type that
        /// owns the line. Steps with no case draw nothing. Reward steps add 5 life and set the step
        /// to 999.
        /// </summary>
        public static void updateQuestChatOptions(Main mainInstance, STWQuestID questID, short questStep, int chatLines, int optionX, Color textColor, int type)
        {
            switch (questID)
            {
                // MushroomPicking, voiced by NPC type 22: step 0 offers the quest, step 3 takes a
                // mushroom item, step 4 pays out, and any other step only refreshes the text.
                case STWQuestID.MushroomPicking:
                    switch (questStep)
                    {
                        case 0:
                            Quest.startQuestChatOptions(questID, questStep, chatLines, optionX, textColor, type);
                        break;
                        case 3:
                            // The hand-in option appears only while item 3897 is in the inventory,
                            // at the index FindItem returns.
                            int mushroomIndex = Main.player[Main.myPlayer].FindItem(3897);
                            if(mushroomIndex != -1)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 90, Main.questOption1, "Give Mushroom", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    // One item is consumed. A stack of 1 drops to 0 and the slot
                                    // is replaced with a new empty Item; a stack of 3 just becomes
                                    // 2.
                                    Main.player[Main.myPlayer].inventory[mushroomIndex].stack -= 1;
                                    if(Main.player[Main.myPlayer].inventory[mushroomIndex].stack <= 0)
                                    {
                                        Main.player[Main.myPlayer].inventory[mushroomIndex] = new Item();
                                    }
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(22, questID, questStep);
                                }
                            }
                        break;
                        case 4:
                            // The reward step grants health, unlocks chemistry and gives items,
                            // then marks the quest complete.
                            Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 120, Main.questOption1, "Claim Reward", textColor);
                            if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                            {
                                // statLifeMax, statLifeMax2 and statLife each rise by 5, so
                                // current health grows along with both maximum values instead of
                                // the new capacity starting empty.
                                Main.player[Main.myPlayer].statLifeMax += 5;
                                Main.player[Main.myPlayer].statLifeMax2 += 5;
                                Main.player[Main.myPlayer].statLife += 5;
                                // Health text
                                if (Main.myPlayer == Main.player[Main.myPlayer].whoAmI)
                                {
                                    Main.player[Main.myPlayer].HealEffect(5);
                                }
                                // Chemistry is unlocked and potionUnlockPoints is set to 1,
                                // replacing any earlier value rather than adding to it.
                                Main.player[Main.myPlayer].chemistryUnlocked = true;
                                Main.player[Main.myPlayer].potionUnlockPoints = 1;
                                NetMessage.SendData(67, -1, -1, "", -1, -1f, 1f);
                                // Gives item 126 ×5, item 5 ×3 and item 23 ×9.
                                Main.player[Main.myPlayer].PutItemInInventory(126, -1, 5);
                                Main.player[Main.myPlayer].PutItemInInventory(5, -1, 3);
                                Main.player[Main.myPlayer].PutItemInInventory(23, -1, 9);
                                // 999 equals CompletedStage, so isCompleted reports true from here
                                // on.
                                questStep = 999;
                                Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                Main.npcChatText = getText(22, questID, questStep);
                            }
                        break;
                        // Any other step, such as 1 or 2 while the player gathers, just reloads
                        // the step's text. This is the only quest here with a default branch.
                        default:
                            Main.npcChatText = getText(22, questID, questStep);
                        break;
                    }
                break;
				// FrozenMirror, voiced by NPC type 548: options exist for steps 0, 2, 3, 4, 7, 8
				// and 9. Steps 1, 5 and 6 have none here; step 6 is the one at which TrySpawning
				// runs the ice imp encounter.
				case STWQuestID.FrozenMirror:
				switch (questStep)
					{
						case 0:
		                    Quest.startQuestChatOptions(questID, questStep, chatLines, optionX, textColor, type);
		                break;
						case 2:
							// If you found a frozen viking
							 Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "I found him frozen", textColor);
							// Submit
							if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
							 {
								// Each click moves the step up by one (2 to 3 here) and shows the
								// next line of the type 548 text.
								questStep++;
								Main.player[Main.myPlayer].updateQuestData(questID, questStep);
								Main.npcChatText = getText(548, questID, questStep);
							}
						break;
						case 3:
							// If Kim was entombed within an ice rune
							Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 20, Main.questOption1, "He was encased in ice!", textColor);
							// Submit
							if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
							 {
								questStep++;
								Main.player[Main.myPlayer].updateQuestData(questID, questStep);
								Main.npcChatText = getText(548, questID, questStep);
							}
						break;
						case 4:
							// Step 4 shows its option only when entry 8 of this quest's data array
							// equals 1.
							if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][8]==1)
							{
								Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, -25, Main.questOption1, "I need some Viking Silver", textColor);	
								// Submit
								if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
								 {
									questStep++;
								Main.player[Main.myPlayer].updateQuestData(questID, questStep);
								Main.npcChatText = getText(548, questID, questStep);
								}
							}
						break;
						case 7:
							// For if it was an Ice Imp
							 Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "It was an Ice Imp!", textColor);
							// Submit
							if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
							 {
								questStep++;
								Main.player[Main.myPlayer].updateQuestData(questID, questStep);
								Main.npcChatText = getText(548, questID, questStep);
							}
						break;
						case 8:
							// For getting the crystal
							Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, -50, Main.questOption1, "He dropped this Ice Crystal", textColor);
							// Submit
							if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
							 {
								questStep++;
								Main.player[Main.myPlayer].updateQuestData(questID, questStep);
								Main.npcChatText = getText(548, questID, questStep);
							}
						break;
						// Step 9 grants the +5 life bonus only, with no items, and completes the
						// quest.
						case 9:
							 Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 130, Main.questOption1, "Claim Reward", textColor);
							// Submit
							if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
							 {
								Main.player[Main.myPlayer].statLifeMax += 5;
								Main.player[Main.myPlayer].statLifeMax2 += 5;
								Main.player[Main.myPlayer].statLife += 5;
								// Health text
								if (Main.myPlayer == Main.player[Main.myPlayer].whoAmI)
								{
									Main.player[Main.myPlayer].HealEffect(5);
								}
								questStep = 999;
								Main.player[Main.myPlayer].updateQuestData(questID, questStep);
								Main.npcChatText = getText(548, questID, questStep);
							}
						break;
					}
				break;
                // MinecartMadness, voiced by NPC type 38: step 0 offers the quest, step 1 is the
                // hand-in, and step 2 is the reward.
                case STWQuestID.MinecartMadness:
                    switch (questStep)
                    {
                        case 0:
                            Quest.startQuestChatOptions(questID, questStep, chatLines, optionX, textColor, type);
                        break;
                        case 1:
                            // "All Done!" appears only when data entries 0, 1 and 2 of this quest
                            // are all 0.
                            if(Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][0] == 0 && Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][1] == 0 && Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][2] == 0)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 130, Main.questOption1, "All Done!", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(38, questID, questStep);
                                }
                            }
                        break;
                        case 2:
                            // Reward step: +5 life, then the step becomes 999.
                            Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 130, Main.questOption1, "Claim Reward", textColor);
                            if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                            {
                                Main.player[Main.myPlayer].statLifeMax += 5;
                                Main.player[Main.myPlayer].statLifeMax2 += 5;
                                Main.player[Main.myPlayer].statLife += 5;
                                if (Main.myPlayer == Main.player[Main.myPlayer].whoAmI)
                                {
                                    Main.player[Main.myPlayer].HealEffect(5);
                                }
                                questStep = 999;
                                Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                Main.npcChatText = getText(38, questID, questStep);
                            }
                        break;
                    }
                break;
                // MikisDeliveryService is a relay between NPC types 553, 555, 554 and 561. Each
                // step acts only when the matching NPC type is the one being talked to; other NPCs
                // draw nothing for that step.
                case STWQuestID.MikisDeliveryService:
                    switch (questStep)
                    {
                        case 0:
                            // Any NPC other than 555, 554 and 561 can offer the quest at step 0,
                            // which includes 553.
                            if (type != 555 && type != 554 && type != 561)
                            {
                                Quest.startQuestChatOptions(questID, questStep, chatLines, optionX, textColor, type);
                            }
                        break;
                        case 2:
                            // At step 2, NPC 553 offers the first delivery item when item 4038 is
                            // found in the inventory, in the trash slot or equipped.
                            if (type == 553)
                            {
                                int deliveryIndex = -1;
                                if (Main.player[Main.myPlayer].HasItem(4038) || Main.player[Main.myPlayer].trashItem.type == 4038 || Main.player[Main.myPlayer].HasItemEquipped(4038, out deliveryIndex))
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "Get Delivery Item", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        questStep++;
                                        Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                        Main.npcChatText = getText(553, questID, questStep);
                                        // The step is stored first and then item 4039 is added, so
                                        // the parcel arrives together with step 3.
                                        Main.player[Main.myPlayer].PutItemInInventory(4039, -1, 1);
                                    }
                                }
                            }
                        break;
                        case 3:
                            if (type == 553)
                            {
                                // At step 3, NPC 553 hands out a replacement 4039 when none is in
                                // the inventory or trash. The step is unchanged, so this can be
                                // repeated.
                                if (!(Main.player[Main.myPlayer].HasItem(4039) || Main.player[Main.myPlayer].trashItem.type == 4039))
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "Get Delivery Item", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        Main.npcChatText = "Did you loose them? Be more careful.\n";
                                        Main.npcChatText += getText(553, questID, questStep);
                                        Main.player[Main.myPlayer].PutItemInInventory(4039, -1, 1);
                                    }
                                }
                            }
                            else if (type == 555)
                            {
                                // At step 3, NPC 555 takes one 4039 from its stack (emptying the
                                // slot at 0) and advances to step 4.
                                int osimodixanIndex = Main.player[Main.myPlayer].FindItem(4039);
                                if (osimodixanIndex != -1)
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 130, Main.questOption1, "Pancake Time!", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        Main.player[Main.myPlayer].inventory[osimodixanIndex].stack -= 1;
                                        if (Main.player[Main.myPlayer].inventory[osimodixanIndex].stack <= 0)
                                        {
                                            Main.player[Main.myPlayer].inventory[osimodixanIndex] = new Item();
                                        }
                                        questStep++;
                                        Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                        Main.npcChatText = getText(555, questID, questStep);
                                    }
                                }
                            }
                        break;
                        case 4:
                            // Step 4 at NPC 555 is labelled as a reward but only advances to step
                            // 5; no stats or items change.
                            if (type == 555)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "Claim Reward", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(555, questID, questStep);
                                }
                            }
                        break;
                        case 5:
                            // Step 5 at NPC 555 advances to 6 and gives item 4040.
                            if (type == 555)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "Get Delivery Item", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(555, questID, questStep);
                                    Main.player[Main.myPlayer].PutItemInInventory(4040, -1, 1);
                                }
                            }
                            break;
                        case 6:
                            // At step 6, NPC 555 replaces a lost 4040 without advancing, and NPC
                            // 554 consumes one and advances to 7.
                            if (type == 555)
                            {
                                if (!(Main.player[Main.myPlayer].HasItem(4040) || Main.player[Main.myPlayer].trashItem.type == 4040))
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "Get Delivery Item", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        Main.npcChatText = "That syrup takes awhile to make! Try not to loose it again.\n";
                                        Main.npcChatText += getText(555, questID, questStep);
                                        Main.player[Main.myPlayer].PutItemInInventory(4040, -1, 1);
                                    }
                                }
                            }
                            else if (type == 554)
                            {
                                int reffiyrupIndex = Main.player[Main.myPlayer].FindItem(4040);
                                if (reffiyrupIndex != -1)
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "Syrup and yes....", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        Main.player[Main.myPlayer].inventory[reffiyrupIndex].stack -= 1;
                                        if (Main.player[Main.myPlayer].inventory[reffiyrupIndex].stack <= 0)
                                        {
                                            Main.player[Main.myPlayer].inventory[reffiyrupIndex] = new Item();
                                        }
                                        questStep++;
                                        Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                        Main.npcChatText = getText(554, questID, questStep);
                                    }
                                }
                            }
                        break;
                        case 7:
                            // Step 7 at NPC 554 advances to 8 and gives item 4041.
                            if (type == 554)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "I won't let you down!", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(554, questID, questStep);
                                    Main.player[Main.myPlayer].PutItemInInventory(4041, -1, 1);
                                }
                            }
                        break;
                        case 8:
                            // At step 8, NPC 554 replaces a lost 4041, and NPC 561 consumes one
                            // and advances to 9. This mirrors the steps 3 and 6 pattern.
                            if (type == 554)
                            {
                                if (!(Main.player[Main.myPlayer].HasItem(4041) || Main.player[Main.myPlayer].trashItem.type == 4041))
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "I lost the letter...", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        Main.npcChatText = "You lost the letter?! Don't lose it again or that won't be the only thing you'll lose!\n";
                                        Main.npcChatText += getText(554, questID, questStep);
                                        Main.player[Main.myPlayer].PutItemInInventory(4041, -1, 1);
                                    }
                                }
                            }
                            else if (type == 561)
                            {
                                int letterIndex = Main.player[Main.myPlayer].FindItem(4041);
                                if (letterIndex != -1)
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 15, Main.questOption1, "A letter from Captain Idla", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        Main.player[Main.myPlayer].inventory[letterIndex].stack -= 1;
                                        if (Main.player[Main.myPlayer].inventory[letterIndex].stack <= 0)
                                        {
                                            Main.player[Main.myPlayer].inventory[letterIndex] = new Item();
                                        }
                                        questStep++;
                                        Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                        Main.npcChatText = getText(561, questID, questStep);
                                    }
                                }
                            }
                        break;
                        case 9:
                            // Steps 9 and 10 at NPC 561 are dialogue steps that only advance the
                            // quest.
                            if (type == 561)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 130, Main.questOption1, "Cthulhu?!", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(561, questID, questStep);
                                }
                            }
                        break;
                        case 10:
                            if (type == 561)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 120, Main.questOption1, "I can help!", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(561, questID, questStep);
                                }
                            }
                        break;
                        case 11:
                            // Step 11 at NPC 561 gives +5 life and completes the quest, after
                            // which setQuestDataForNPC routes NPC 561 to AGhoulishTask.
                            if (type == 561)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 68, Main.questOption1, "Accept Terms", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    Main.player[Main.myPlayer].statLifeMax += 5;
                                    Main.player[Main.myPlayer].statLifeMax2 += 5;
                                    Main.player[Main.myPlayer].statLife += 5;
                                    // Health text
                                    if (Main.myPlayer == Main.player[Main.myPlayer].whoAmI)
                                    {
                                        Main.player[Main.myPlayer].HealEffect(5);
                                    }
                                    questStep = 999;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(561, questID, questStep);
                                }
                            }
                        break;
                    }
                break;

                // DryadsDistress, voiced by NPC type 20. Step 7 has no option: it advances to 8
                // only when the timed battle in TrySpawning ends.
                case STWQuestID.DryadsDistress:
                    switch (questStep)
                    {
						case 0:
		                    Quest.startQuestChatOptions(questID, questStep, chatLines, optionX, textColor, type);
		                    break;
                        // Step 1 works in any world; steps 2 to 6, 8 and 9 show their options only
                        // in world 1250247972, the world whose TrySpawning case runs the battle.
                        case 1:
                            Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 130, Main.questOption1, "I will help", textColor);
                            if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                            {
                                questStep++;
                                Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                Main.npcChatText = getText(20, questID, questStep);
                            }
                        break;
                        case 2:
                            if (Main.worldID == 1250247972)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 200, Main.questOption1, "Next", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(20, questID, questStep);
                                }
                            }
                        break;
                        case 3:
                            if (Main.worldID == 1250247972)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 200, Main.questOption1, "Next", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(20, questID, questStep);
                                }
                            }
                        break;
                        case 4:
                            if (Main.worldID == 1250247972)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 200, Main.questOption1, "Next", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(20, questID, questStep);
                                }
                            }
                        break;
                        case 5:
                            if (Main.worldID == 1250247972)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 200, Main.questOption1, "Next", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(20, questID, questStep);
                                }
                            }
                        break;
                        case 6:
                            if (Main.worldID == 1250247972)
                            {
                                // Choosing this moves step 6 to 7, which is the step value that
                                // TrySpawning's battle script requires.
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 50, Main.questOption1, "I've got your back", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(20, questID, questStep);
                                }
                            }
                        break;
                        case 8:
                            if (Main.worldID == 1250247972)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 200, Main.questOption1, "Next", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(20, questID, questStep);
                                }
                            }
                        break;
                        case 9:
                            if (Main.worldID == 1250247972)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 200, Main.questOption1, "Next", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(20, questID, questStep);
                                }
                            }
                        break;
                    }
                break;
                // TutorialTroubles, voiced only by NPC type 571. Steps 7 to 29 have cases, except
                // 22; steps outside these draw nothing here.
                case STWQuestID.TutorialTroubles:
                    switch (questStep)
                    {
                        case 7:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "My ship crashed.", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 8:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, -69, Main.questOption1, "Everyone I've found was dead.", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 9:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, -69, Main.questOption1, "What's that supposed to mean?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 10:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 180, Main.questOption1, "Mages?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 11:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "Are they still here?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 12:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, -93, Main.questOption1, "You think because of the crystal?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 13:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 7, Main.questOption1, "I'll help you, for the crew.", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 14:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 180, Main.questOption1, "Go on.", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 15:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 180, Main.questOption1, "Take", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                    // Item 3069 is added right after the step update. The Magic
                                    // tip is flagged and announced only the first time, because
                                    // gameTipMap records that it was shown.
                                    Main.player[Main.myPlayer].PutItemInInventory(3069, -1, 1);
                                    if (!Main.player[Main.myPlayer].gameTipMap[STWGameTipID.Magic])
                                    {
                                        Main.player[Main.myPlayer].gameTipMap[STWGameTipID.Magic] = true;
                                        Main.player[Main.myPlayer].lastGameTip = STWGameTipID.Magic;
                                        Main.NewText("You've obtained a Magic weapon. Press P to see the Magic Game Tip.");
                                    }
                                }
                            }
                        break;
                        case 16:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 80, Main.questOption1, "What ingredients?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 17:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 75, Main.questOption1, "Okay, what else?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 18:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 150, Main.questOption1, "Aro-What?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                    // Step 18 gives items 2289 and 2002 along with the advance to
                                    // 19.
                                    Main.player[Main.myPlayer].PutItemInInventory(2289, -1, 1);
                                    Main.player[Main.myPlayer].PutItemInInventory(2002, -1, 1);
                                }
                            }
                        break;
                        case 19:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 65, Main.questOption1, "Alright, what else?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 20:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 85, Main.questOption1, "Yeah I think.", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 21:
                            if (type == 571)
                            {
                                // Step 21 first checks for lost starter items: 3069 or 2289
                                // missing, or neither 2002 nor 4119 present. In that case only the
                                // replacement option is shown.
                                if (!Main.player[Main.myPlayer].HasItem(3069) || !Main.player[Main.myPlayer].HasItem(2289) || (!Main.player[Main.myPlayer].HasItem(2002) && !Main.player[Main.myPlayer].HasItem(4119)))
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "I've lost something.", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        Main.npcChatText = "Alright, try to be more careful.\n";
                                        if (!Main.player[Main.myPlayer].HasItem(3069))
                                        {
                                            // Only the missing pieces are re-added, so clicking
                                            // twice does not duplicate items the player still
                                            // holds.
                                            Main.player[Main.myPlayer].PutItemInInventory(3069, -1, 1);
                                        }
                                        if (!Main.player[Main.myPlayer].HasItem(2289))
                                        {
                                            Main.player[Main.myPlayer].PutItemInInventory(2289, -1, 1);
                                        }
                                        // 2002 is given back only when 4119 is absent too, since
                                        // holding either one counts as having it.
                                        if (!Main.player[Main.myPlayer].HasItem(2002) && !Main.player[Main.myPlayer].HasItem(4119))
                                        {
                                            Main.player[Main.myPlayer].PutItemInInventory(2002, -1, 1);
                                        }
                                    }
                                }
                                else if(Main.player[Main.myPlayer].HasItem(502) && Main.player[Main.myPlayer].HasItem(23) && Main.player[Main.myPlayer].HasItem(4119))
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 20, Main.questOption1, "I've got everything!", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        // Every stack of 502 is removed by clearing the first
                                        // match and searching again until FindItem returns −1;
                                        // each pass empties one slot, so the loop ends.
                                        int index = Main.player[Main.myPlayer].FindItem(502);
                                        while(index != -1)
                                        {
                                            Main.player[Main.myPlayer].inventory[index] = new Item();
                                            index = Main.player[Main.myPlayer].FindItem(502);
                                        }
                                        // For item 23 only the first stack found is cleared,
                                        // unlike the loops that remove all 502, 4119 and 2002.
                                        index = Main.player[Main.myPlayer].FindItem(23);
                                        Main.player[Main.myPlayer].inventory[index] = new Item();
                                        index = Main.player[Main.myPlayer].FindItem(4119);
                                        while (index != -1)
                                        {
                                            Main.player[Main.myPlayer].inventory[index] = new Item();
                                            index = Main.player[Main.myPlayer].FindItem(4119);
                                        }
                                        index = Main.player[Main.myPlayer].FindItem(2002);
                                        while (index != -1)
                                        {
                                            Main.player[Main.myPlayer].inventory[index] = new Item();
                                            index = Main.player[Main.myPlayer].FindItem(2002);
                                        }
                                        questStep++;
                                        Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                        Main.npcChatText = getText(571, questID, questStep);
                                        // After the step advances, item 4120 is given, and the
                                        // Chemistry tip is announced once, guarded by its
                                        // gameTipMap flag.
                                        Main.player[Main.myPlayer].PutItemInInventory(4120, -1, 1);
                                        if (!Main.player[Main.myPlayer].gameTipMap[STWGameTipID.Chemistry])
                                        {
                                            Main.player[Main.myPlayer].gameTipMap[STWGameTipID.Chemistry] = true;
                                            Main.player[Main.myPlayer].lastGameTip = STWGameTipID.Chemistry;
                                            Main.NewText("You've been given a potion. Press P to see the Chemistry Game Tip.");
                                        }
                                    }
                                }
                            }
                        break;
                        case 23:
                            if (type == 571)
                            {
                                // Step 23 never advances here. Only the first stack of item 40
                                // found is checked against 25, together with whether items 28 and
                                // 110 are present.
                                int arrowStackIndex = Main.player[Main.myPlayer].FindItem(40);
                                if (!Main.player[Main.myPlayer].HasItem(28) || !Main.player[Main.myPlayer].HasItem(110) || (arrowStackIndex == -1 || Main.player[Main.myPlayer].inventory[arrowStackIndex].stack < 25))
                                {
                                    Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "Take supplies", textColor);
                                    if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                    {
                                        Main.npcChatText = "Sure thing... If you think you need more arrows just craft them.\n";
                                        if (!Main.player[Main.myPlayer].HasItem(28))
                                        {
                                            Main.player[Main.myPlayer].PutItemInInventory(28, -1, 1);
                                        }
                                        if (!Main.player[Main.myPlayer].HasItem(110))
                                        {
                                            Main.player[Main.myPlayer].PutItemInInventory(110, -1, 1);
                                        }
                                        // With no stack of 40 at all, a full 25 is given.
                                        if (arrowStackIndex == -1)
                                        {
                                            Main.player[Main.myPlayer].PutItemInInventory(40, -1, 25);
                                        }
                                        else if(Main.player[Main.myPlayer].inventory[arrowStackIndex].stack < 25)
                                        {
                                            // Otherwise the stack is topped up to 25: a stack of
                                            // 10 receives 25 − 10 = 15 more.
                                            int arrowsNeeded = Main.player[Main.myPlayer].inventory[arrowStackIndex].stack;
                                            arrowsNeeded = 25 - arrowsNeeded;
                                            Main.player[Main.myPlayer].PutItemInInventory(40, -1, arrowsNeeded);
                                        }
                                    }
                                }
                                else
                                {
                                    // When supplies are complete, the only other help is replacing
                                    // a lost 3069.
                                    if(!Main.player[Main.myPlayer].HasItem(3069))
                                    {
                                        Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "I've lost the wand.", textColor);
                                        if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                        {
                                            Main.npcChatText = "Alright, try to be more careful.\n";
                                            if (!Main.player[Main.myPlayer].HasItem(3069))
                                            {
                                                Main.player[Main.myPlayer].PutItemInInventory(3069, -1, 1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With everything in hand, this option only sets a line of
                                        // text; the step stays at 23.
                                        Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "I've got some", textColor);
                                        if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                        {
                                            Main.npcChatText = "Okay... If you need some just let me know.\n";
                                        }
                                    }
                                }
                            }
                        break;
                        case 24:
                            if (type == 571)
                            {
                                // Steps 24 to 28 are dialogue steps that each advance by one.
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, -133, Main.questOption1, "Where did that monster come from?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 25:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 63, Main.questOption1, "An Observer?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 26:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 35, Main.questOption1, "Why do they scout?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 27:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 103, Main.questOption1, "But why?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 28:
                            if (type == 571)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 50, Main.questOption1, "What about you?", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                        case 29:
                            if (type == 571)
                            {
                                // The final step gives +5 life and completes the tutorial quest.
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 10, Main.questOption1, "I'll start my adventure!", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    Main.player[Main.myPlayer].statLifeMax += 5;
                                    Main.player[Main.myPlayer].statLifeMax2 += 5;
                                    Main.player[Main.myPlayer].statLife += 5;
                                    // Health text
                                    if (Main.myPlayer == Main.player[Main.myPlayer].whoAmI)
                                    {
                                        Main.player[Main.myPlayer].HealEffect(5);
                                    }
                                    questStep = 999;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(571, questID, questStep);
                                }
                            }
                        break;
                    }
                break;
                // AGhoulishTask, whose lines come from NPC type 561's text.
                case STWQuestID.AGhoulishTask:
                    switch (questStep)
                    {
                        case 0:
                            startQuestChatOptions(questID, questStep, chatLines, optionX, textColor, type);
                            break;
                        case 1:
                            // The hand-in appears only when data entries 0 to 3 of this quest are
                            // all 1.
                            if(Main.player[Main.myPlayer].questDataMap[STWQuestID.AGhoulishTask][0] == 1
                                && Main.player[Main.myPlayer].questDataMap[STWQuestID.AGhoulishTask][1] == 1
                                && Main.player[Main.myPlayer].questDataMap[STWQuestID.AGhoulishTask][2] == 1
                                && Main.player[Main.myPlayer].questDataMap[STWQuestID.AGhoulishTask][3] == 1)
                            {
                                Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 66, Main.questOption1, "I've finished the task", textColor);
                                if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                                {
                                    questStep++;
                                    Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                    Main.npcChatText = getText(561, questID, questStep);
                                }
                            }
                            break;
                        case 2:
                            // Step 2 gives +5 life and completes the quest.
                            Main.questOption1 = STWGUI.DrawQuestOptions(chatLines, optionX, 160, Main.questOption1, "Will do sir!", textColor);
                            if (Main.mouseLeft && Main.mouseLeftRelease && Main.questOption1)
                            {
                                Main.player[Main.myPlayer].statLifeMax += 5;
                                Main.player[Main.myPlayer].statLifeMax2 += 5;
                                Main.player[Main.myPlayer].statLife += 5;
                                // Health text
                                if (Main.myPlayer == Main.player[Main.myPlayer].whoAmI)
                                {
                                    Main.player[Main.myPlayer].HealEffect(5);
                                }
                                questStep = 999;
                                Main.player[Main.myPlayer].updateQuestData(questID, questStep);
                                Main.npcChatText = getText(561, questID, questStep);
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when quest chat opens with an NPC. It plays a sound, picks the quest the NPC
        /// offers, stores the quest ID, step and open flag on the player, and returns the player's
        /// stored values through the out parameters.
        /// </summary>
        public static void setQuestDataForNPC(out STWQuestID questID, out short questStep, out bool questChatOpen)
        {
            // talkNPC is used as an index into Main.npc, so it must name the NPC the local player
            // is talking to.
            STWNPC questNPC = Main.npc[Main.player[Main.myPlayer].talkNPC];
            STWPlayer player = Main.player[Main.myPlayer];
            int count = 0;
            Main.PlaySound(12, -1, -1, 1);
            List<STWQuestID> questList = questNPC.GetQuests();
            count = questList.Count;
            // With exactly one quest, the player fields change only if questStatusMap holds that
            // quest. If it does not, the values already on the player are returned unchanged.
            if (count == 1)
            {
                questID = questList[0];
                if (player.questStatusMap.TryGetValue(questID, out questStep))
                {
                    questChatOpen = true;
                    player.questID = questID;
                    player.questStep = questStep;
                    player.questChatOpen = questChatOpen;
                }
            }
            else if (count > 1)
            {
                // Of the NPCs offering several quests, only type 561 is handled: it offers
                // AGhoulishTask once MikisDeliveryService is complete, and MikisDeliveryService
                // before that.
                if (questNPC.type == 561)
                {
                    if (player.questStatusMap[STWQuestID.MikisDeliveryService] == Quest.CompletedStage)
                    {
                        questChatOpen = true;
                        player.questID = STWQuestID.AGhoulishTask;
                        player.questStep = player.questStatusMap[STWQuestID.AGhoulishTask];
                        player.questChatOpen = questChatOpen;
                    }
                    else
                    {
                        questChatOpen = true;
                        player.questID = STWQuestID.MikisDeliveryService;
                        player.questStep = player.questStatusMap[STWQuestID.MikisDeliveryService];
                        player.questChatOpen = questChatOpen;
                    }
                }
            }
            // The out values always come from the player fields. With no quests, several quests at
            // another NPC type, or a missing map key, the caller gets whatever quest, step and
            // open flag the player already held.
            questID = player.questID;
            questStep = player.questStep;
            questChatOpen = player.questChatOpen;
        }

        /// <summary>
        /// Maps an NPC type to its STWLang text function for the given quest and step.
        /// updateQuestChatOptions passes the type of the NPC whose line is shown.
        /// </summary>
        public static string getText(int npcType, STWQuestID questID, int questStep)
        {
            string text;
            switch (npcType)
            {
                case 20:
                    text = STWLang.getDryadText(questID, questStep);
                break;
                case 22:
                    text = STWLang.getGuideText(questID, questStep);
                break;
                case 38:
                    text = STWLang.getDemolitionistText(questID, questStep);
                break;
				case 548:
					text = STWLang.getVikingText(questID, questStep);
				break;
                case 553: // Osono
                    text = STWLang.getOsonoText(questID, questStep);
                    break;
                case 555: // PaulB Painter
                    text = STWLang.getPaulBText(questID, questStep);
                    break;
                case 554: // Idla Stylist
                    text = STWLang.getIdlaText(questID, questStep);
                    break;
                case 561: // Jesse Witch Doctor
                    text = STWLang.getJesseText(questID, questStep);
                    break;
                case 571:
                    text = STWLang.getOldHermitText(questID, questStep);
                    break;
                // Any unlisted NPC type gets the fixed "no quests" line.
                default:
                    text = "I do not have any quests for you right now.";
                break;
            }
            return text;
        }

        public static bool hasRequirements(STWPlayer player, STWQuestID questID)
        {
            // Quests not listed in the switch have no level gate and return true.
            bool hasRequirements = true;
            switch (questID)
            {
                case STWQuestID.MinecartMadness:
                    // Both skills must be at least 8: crafting 8 with mining 7 fails, while
                    // crafting 9 with mining 8 passes.
                    hasRequirements = player.craftingLvl >= 8 && player.miningLvl >= 8 ? true : false; // requires at least level 8, to be an active adventurer, etc
                break;
				case STWQuestID.FrozenMirror:
                    // Crafting must be at least 15, plus any one of melee, range or magic at 15 or
                    // more. For example, crafting 15 with magic 15 and melee 3 passes.
                    hasRequirements = player.craftingLvl >= 15 && (player.meleeLvl >= 15 || player.rangeLvl >= 15 || player.magicLvl >= 15) ? true : false;
                break;
            }
            return hasRequirements;
        }
        
        /// <summary>
        /// Builds one Quest for each enum value 0 through 7 by casting the loop index, giving eight
        /// entries, and loads each name through the constructor.
        /// </summary>
        public static List<Quest> questList(bool sorted = true)
        {
            List<Quest> questList = new List<Quest>();
            for(int i=0; i<8; i++)
            {
                Quest quest = new Quest((STWQuestID)i);
                questList.Add(quest);
            }
            if (sorted)
            {
                // OrderBy uses the default string comparer and is a stable sort, so quests with
                // equal names keep their enum order.
                questList = questList.OrderBy(o => o.name).ToList();
            }
            return questList;
        }

        /// <summary>
        /// True only when the stored step equals CompletedStage, which every reward branch sets
        /// through the literal 999.
        /// </summary>
        public bool isCompleted(STWPlayer player)
        {
            if (player.questStatusMap[this.questID] == Quest.CompletedStage)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A quest counts as started when it is not complete and its step is not 0. A step of 999
        /// is therefore complete, not started.
        /// </summary>
        public bool isStarted(STWPlayer player)
        {
            if (!this.isCompleted(player))
            {
                if (player.questStatusMap[this.questID] != 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns the region number for this quest: 0 for TutorialTroubles, 1 for the five listed
        /// quests, 3 for FrozenMirror, 4 for AGhoulishTask, and −1 for any other value. No quest
        /// here maps to 2.
        /// </summary>
        public int getRegion()
        {
            if (questID == STWQuestID.TutorialTroubles)
            {
                return 0;
            }
            if (questID == STWQuestID.MushroomPicking || questID == STWQuestID.TempleOfRa || questID == STWQuestID.MinecartMadness || questID == STWQuestID.MikisDeliveryService || questID == STWQuestID.DryadsDistress)
            {
                return 1;
            }
            if (questID == STWQuestID.FrozenMirror)
            {
                return 3;
            }
            if (questID == STWQuestID.AGhoulishTask)
            {
                return 4;
            }
            return -1;
        }
    }
}
