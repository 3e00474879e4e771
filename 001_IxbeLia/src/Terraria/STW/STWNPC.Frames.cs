/*
 * Picks the animation frame of each of the mod's NPC types every tick, draws NPCs during death,
 * finds NPCs by type and spawns town NPCs on free home tiles. FindFrame and FindDeathFrames keep
 * frame.Y as a pixel offset into a vertical strip, where frame n is n times frameHeight (texture
 * height over frame count), and use frameCounter as a tick count. For type 578, FindFrame's cycle
 * turns back at frame 21, and FindDeathFrames moves it from 22 to the strip's end. DrawNPCsDeath
 * draws whatever frame those methods left, and getNPC is the lookup the overhead dialogue uses to
 * find its speakers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Terraria.STW
{
    public partial class STWNPC : NPC
    {
        /// <summary>
        /// Spawns one NPC of the given type at each listed home tile that no NPC of that type
        /// already claims. It runs only when the list holds more points than numOfNPC: 3 points
        /// with numOfNPC 2 go ahead, 2 points with 2 do nothing. numOfNPC is used in no other way.
        /// </summary>
        public static void SpawnTownNPC(List<Point> spawnLocations, int type, int numOfNPC)
        {
            if (spawnLocations.Count() > numOfNPC)
            {
                // locations is the same List object as spawnLocations, so the removals below also
                // shrink the caller's list.
                List<Point> locations = spawnLocations;
                for (int i = 0; i < Main.npc.Length; i++)
                {
                    if (Main.npc[i].type == type)
                    {
                        // An NPC of this type whose home matches a listed point takes that point
                        // out, so the tile is not filled twice. Remove drops only the first equal
                        // Point.
                        Point npcPos = new Point(Main.npc[i].homeTileX, Main.npc[i].homeTileY);
                        locations.Remove(npcPos);
                    }
                }

                if (locations.Count() > 0)
                {
                    string name = "";
                    // The loop index chooses the name only for the Merchant, where the first two
                    // spawned get different names.
                    for (int i = 0; i < locations.Count(); i++)
                    {
                        switch (type)
                        {
                            case NPCID.Guide:
                                name = "Siv";
                                break;
                            case NPCID.Merchant:
                                switch (i)
                                {
                                    case 0:
                                        name = "Seymour";
                                        break;
                                    case 1:
                                        name = "Frederick";
                                        break;
                                }
                                break;
                            case NPCID.Demolitionist:
                                name = "Urist";
                                break;
                            case NPCID.Nurse:
                                name = "Molly";
                                break;
                            case NPCID.DyeTrader:
                                name = "Yutpan";
                                break;
                            case NPCID.Angler:
                                name = "Jimmy";
                                break;
                            case NPCID.Dryad:
                                name = "Elysia";
                                break;
                        }

                        // Tile coordinates times 16 give world pixels, since a tile is 16 pixels
                        // wide.
                        int npcIndex = NPC.NewNPC(locations[i].X * 16, locations[i].Y * 16, type);
                        // Types with no case above leave name empty, and the NPC keeps the display
                        // name NewNPC gave it.
                        if (!name.Equals(""))
                            Main.npc[npcIndex].displayName = name;

                        // The NPC is marked as housed at the very tile it spawned on.
                        Main.npc[npcIndex].homeless = false;
                        Main.npc[npcIndex].homeTileX = locations[i].X;
                        Main.npc[npcIndex].homeTileY = locations[i].Y;

                        // Type 566 is moved half a tile, 8 pixels, to the right.
                        if (type == 566)
                            Main.npc[npcIndex].position.X += 8f;

                        // Type 567 faces right on the Sivania map. Elsewhere it keeps the
                        // direction NewNPC gave it.
                        if (type == 567)
                        {
                            if (Main.currentMap == Main.Sivania)
                            {
                                Main.npc[npcIndex].direction = 1;
                                Main.npc[npcIndex].spriteDirection = Main.npc[npcIndex].direction;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first slot whose type matches, active or not, or null when none matches. The
        /// dialogue code checks active itself.
        /// </summary>
        public static STWNPC getNPC(int npcID)
        {
            STWNPC npc = null;
            for (int i = 0; i < Main.npc.Length; i++)
            {
                if (Main.npc[i].type == npcID)
                {
                    npc = Main.npc[i];
                    break;
                }
            }

            return npc;
        }

        /// <summary>
        /// Draws NPC i's current frame once in its lit color and, when it carries a tint, a second
        /// time on top in that tint.
        /// </summary>
        public static void DrawNPCsDeath(int i)
        {
            int npcType = Main.npc[i].type;
            float extraOffsetY = 0f;
            float addHeight = Main.NPCAddHeight(i);
            // The origin is the center of one frame, not of the whole strip, so rotation and scale
            // act about the frame's middle.
            Vector2 origin = new Vector2((float)(Main.npcTexture[npcType].Width / 2), (float)(Main.npcTexture[npcType].Height / Main.npcFrameCount[npcType] / 2));
            Rectangle frameRect = Main.npc[i].frame;
            // Light is taken from the tile under the NPC's center.
            Color lightColor = Lighting.GetColor((int)((double)Main.npc[i].position.X + (double)Main.npc[i].width * 0.5) / 16, (int)(((double)Main.npc[i].position.Y + (double)Main.npc[i].height * 0.5) / 16.0));
            SpriteEffects spriteEffects = SpriteEffects.None;
            if (Main.npc[i].spriteDirection == 1)
            {
                spriteEffects = SpriteEffects.FlipHorizontally;
            }
            // The horizontal terms center the frame on the hitbox. Vertically the frame's bottom
            // lands 4 pixels below the hitbox's bottom, plus addHeight and gfxOffY. With scale 1,
            // frame height 50 and hitbox height 40, the origin lands at position.Y + 40 - 50 + 4 +
            // 25 = 19, so the bottom is at 44.
            Main.spriteBatch.Draw(Main.npcTexture[npcType], new Vector2(Main.npc[i].position.X - Main.screenPosition.X + (float)(Main.npc[i].width / 2) - (float)Main.npcTexture[npcType].Width * Main.npc[i].scale / 2f + origin.X * Main.npc[i].scale, Main.npc[i].position.Y - Main.screenPosition.Y + (float)Main.npc[i].height - (float)Main.npcTexture[npcType].Height * Main.npc[i].scale / (float)Main.npcFrameCount[npcType] + 4f + origin.Y * Main.npc[i].scale + addHeight + extraOffsetY + Main.npc[i].gfxOffY), new Rectangle?(frameRect), Main.npc[i].GetAlpha(lightColor), Main.npc[i].rotation, origin, Main.npc[i].scale, spriteEffects, 0f);
            // default(Color) is all zeros. Any other color adds a second pass drawn with GetColor.
            if (Main.npc[i].color != default(Color))
            {
                Main.spriteBatch.Draw(Main.npcTexture[npcType], new Vector2(Main.npc[i].position.X - Main.screenPosition.X + (float)(Main.npc[i].width / 2) - (float)Main.npcTexture[npcType].Width * Main.npc[i].scale / 2f + origin.X * Main.npc[i].scale, Main.npc[i].position.Y - Main.screenPosition.Y + (float)Main.npc[i].height - (float)Main.npcTexture[npcType].Height * Main.npc[i].scale / (float)Main.npcFrameCount[npcType] + 4f + origin.Y * Main.npc[i].scale + addHeight + extraOffsetY + Main.npc[i].gfxOffY), new Rectangle?(frameRect), Main.npc[i].GetColor(lightColor), Main.npc[i].rotation, origin, Main.npc[i].scale, spriteEffects, 0f);
            }
        }

        /// <summary>
        /// Only type 578 has death frames here. They run from frame 22 to the last frame, one step
        /// every 6 ticks. deathAnimationPlayed then ends the sequence, so it plays once.
        /// </summary>
        public override void FindDeathFrames()
        {
            int frameHeight = 0;

            // A dedicated server has no textures, so frameHeight stays 0. For 578 both frame
            // checks then pass on the first call, and deathAnimationPlayed is set at once.
            if (!Main.dedServ)
            {
                if (!Main.NPCLoaded[type] || Main.npcTexture[type] == null)
                    return;

                frameHeight = Main.npcTexture[type].Height / Main.npcFrameCount[type];
            }

            if (type == 578 && !deathAnimationPlayed)
            {
                // FindFrame's living cycle for 578 turns back at frame 21, so any frame at or
                // below 21 jumps straight to the first death frame, 22.
                if (frame.Y <= frameHeight * 21)
                    frame.Y = 22 * frameHeight;

                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type]) // This stops it from looping
                    deathAnimationPlayed = true;
            }
        }

        /// <summary>
        /// base.FindFrame runs first, and the branches below overwrite frame.Y for their own types.
        /// Most branches advance one frame when frameCounter reaches 6. Setting frameCounter to -18
        /// adds 18 ticks, so that frame stays up for 24 ticks instead of 6.
        /// </summary>
        public override void FindFrame()
        {
            base.FindFrame();
            // On a dedicated server frameHeight stays 1, so frame.Y there counts frames directly.
            int frameHeight = 1;
            int moveState = 0;

            if (!Main.dedServ)
            {
                if (!Main.NPCLoaded[type] || Main.npcTexture[type] == null)
                    return;

                frameHeight = Main.npcTexture[type].Height / Main.npcFrameCount[type];
            }
            // moveState is set only when aiAction is 0: 2 when rising, 3 when falling, 1 when
            // moving sideways on level ground, 0 when still. Otherwise it stays 0.
            if (aiAction == 0) { if (velocity.Y < 0f) { moveState = 2; } else { if (velocity.Y > 0f) { moveState = 3; } else { if (velocity.X != 0f) { moveState = 1; } else { moveState = 0; } } } }

            // The counter gains 1 per tick, or 2 while moving, so the frame advances every 8 ticks
            // when idle and every 4 when moving.
            if (type == 547)
            {
                frameCounter += 1.0;
                if (moveState > 0)
                    frameCounter += 1.0;

                if (moveState == 4)
                    frameCounter += 1.0;

                if (frameCounter >= 8.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = 0;
            }
            else if (type == 550)
            {
                // Facing is updated only while the NPC stands on the ground.
                if (velocity.Y == 0f)
                {
                    if (direction == 1)
                        spriteDirection = 1;

                    if (direction == -1)
                        spriteDirection = -1;
                }

                // While ai[1] is positive, frames 4 to 9 play for 4 ticks each. Coming from an
                // idle frame below 4 restarts the counter, so the sequence starts at frame 4.
                if (ai[1] > 0f)
                {
                    if (frame.Y < frameHeight * 4)
                        frameCounter = 0.0;

                    frameCounter += 1.0;
                    if (frameCounter <= 4.0)
                        frame.Y = frameHeight * 4;
                    else if (frameCounter <= 8.0)
                        frame.Y = frameHeight * 5;
                    else if (frameCounter <= 12.0)
                        frame.Y = frameHeight * 6;
                    else if (frameCounter <= 16.0)
                        frame.Y = frameHeight * 7;
                    else if (frameCounter <= 20.0)
                        frame.Y = frameHeight * 8;
                    else
                    {
                        frame.Y = frameHeight * 9;
                        // 100 keeps the counter above 20, so frame 9 holds for as long as ai[1]
                        // stays positive. When ai[1] drops, the idle branch sees a counter of at
                        // least 16 and resets it to 0.
                        frameCounter = 100.0;
                    }
                }
                else
                {
                    // The idle loop shows frames 0 to 3 for 4 ticks each, a 16-tick cycle.
                    frameCounter += 1.0;
                    if (frameCounter <= 4.0)
                        frame.Y = 0;
                    else if (frameCounter <= 8.0)
                        frame.Y = frameHeight;
                    else if (frameCounter <= 12.0)
                        frame.Y = frameHeight * 2;
                    else
                    {
                        frame.Y = frameHeight * 3;
                        if (frameCounter >= 16.0)
                            frameCounter = 0.0;
                    }
                }
            }
            else if (type == 557)
            {
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }
                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = 0;
            }
            else if (type == 558)
            {
                // The counter steps by 1 per tick, or by 2 when ai[1] is 1, and wraps at 49. A
                // full cycle is then 49 ticks, or about 25.
                frameCounter += 1.0;
                if (ai[1] == 1f)
                    frameCounter += 1.0;

                if (frameCounter >= 49.0)
                    frameCounter = 0.0;

                // Seven ticks per step gives 0 to 6. Values 4, 5 and 6 fold to 2, 1 and 0, so the
                // frames run 0, 1, 2, 3, 2, 1, 0. A counter of 35 gives 5, which folds to frame 1.
                int pingPongFrame = (int)frameCounter % 49 / 7;
                if (pingPongFrame >= 4)
                    pingPongFrame = 6 - pingPongFrame;

                frame.Y = frameHeight * pingPongFrame;
            }
            else if (type == 559 || type == 560)
            {
                if (velocity.Y == 0f)
                {
                    if (direction == 1)
                        spriteDirection = 1;

                    if (direction == -1)
                        spriteDirection = -1;

                    // ai[2] picks the attack frame: 1 shows frame 2 and 3 shows frame 4. The
                    // counter is zeroed so walking later starts its step fresh.
                    if (ai[2] > 0f)// Attacking animation
                    {
                        spriteDirection = direction;
                        frame.Y = ((int)ai[2] - 1 + 2) * frameHeight;
                        frameCounter = 0.0;
                    }
                    else if (velocity.X != 0f)
                    {
                        // The walk cycle uses frames 7 through the last frame.
                        if (frame.Y < frameHeight * 7)
                            frame.Y = frameHeight * 7;

                        // Speed drives the walk: at 1.5 pixels per tick the counter gains 3 per
                        // tick. It must pass 6, so the frame advances every third tick.
                        frameCounter += Math.Abs(velocity.X) * 2f;
                        if (frameCounter > 6.0)
                        {
                            frame.Y += frameHeight;
                            frameCounter = 0.0;
                        }

                        if (frame.Y / frameHeight >= Main.npcFrameCount[type])
                            frame.Y = frameHeight * 7;
                    }
                    else
                    {
                        frame.Y = 0;
                    }
                }
                else
                {
                    // In the air the NPC shows frame 1, and the counter is held at 0.
                    frameCounter = 0.0;
                    frame.Y = frameHeight;
                }
            }
            else if (type == 562)
            {
                // On the Ferrousanguis map, 562 faces right while left of tile column 5510 and
                // left otherwise. Dividing position.X by 16 turns pixels into tile columns.
                if (Main.currentMap.MAP_ID == Main.Ferrousanguis.MAP_ID)
                {
                    if (position.X / 16f < 5510f)
                    {
                        direction = 1;
                        spriteDirection = 1;
                    }
                    else
                    {
                        direction = -1;
                        spriteDirection = -1;
                    }
                }
                
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }
                // The moment frame 13 is reached, three rolls in four send it back to 0. Frames
                // past 13 play on about one cycle in four.
                if (frame.Y == frameHeight * 13 && frameCounter == 0.0)
                {
                    int roll = STWUtils.Random.Next(4);
                    if (roll != 3)
                        frame.Y = 0;
                }
                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = 0;
            }
            else if (type == 563 || type == 564 || type == 565)
            {
                // On that map 563 always faces right and 564 always faces left. 565 faces left
                // while left of tile column 5771, the opposite rule from 562.
                if (Main.currentMap.MAP_ID == Main.Ferrousanguis.MAP_ID)
                {
                    if (type == 563)
                    {
                        direction = 1;
                        spriteDirection = 1;
                    }
                    else if (type == 564)
                    {
                        direction = -1;
                        spriteDirection = -1;
                    }

                    if (type == 565)
                    {
                        if (position.X / 16f < 5771f)
                        {
                            direction = -1;
                            spriteDirection = -1;
                        }
                        else
                        {
                            direction = 1;
                            spriteDirection = 1;
                        }
                    }
                }

                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }
                // Frame 0 with a counter of 5 is one tick before it would advance. Nineteen rolls
                // in 20 reset the counter, so frame 0 holds and rolls again every 5 ticks, with a
                // 1 in 20 chance to play on.
                if (frame.Y == 0 && frameCounter == 5.0)
                {
                    int roll = STWUtils.Random.Next(20);
                    if (roll != 19)
                        frameCounter = 0.0;
                }
                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                {
                    frame.Y = 0;
                    // After a full cycle the -18 counter makes frame 0 wait 23 ticks before its
                    // first roll.
                    frameCounter = -18.0;
                }
            }
            else if (type == 566)
            {
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }
                // On reaching frame 4, 1 roll in 10 plays on through frames 5 to 8. Otherwise 24
                // in 25 go back to 0 with the delay, and 1 in 25 jump to frame 9 and play to the
                // end. That gives 86.4% for the short loop 0 to 4, 10% for 0 to 8, and 3.6% for 0
                // to 4 followed by 9 to the end.
                if (frame.Y == frameHeight * 4 && frameCounter == 0.0)
                {
                    int roll = STWUtils.Random.Next(10);
                    if (roll != 9)
                    {
                        roll = STWUtils.Random.Next(25);
                        if (roll != 24)
                        {
                            frame.Y = 0;
                            frameCounter = -18.0;
                        }
                        else
                        {
                            frame.Y = frameHeight * 9;
                        }
                    }
                }
                // Frame 8 returns to 0 one tick before it would advance, so the 5-to-8 path never
                // runs into frame 9.
                if (frame.Y == frameHeight * 8 && frameCounter == 5.0)
                {
                    frame.Y = 0;
                    frameCounter = -18.0;
                }
                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                {
                    frame.Y = 0;
                    frameCounter = -18.0;
                }
            }
            else if (type == 567)
            {
                // While the local player talks to this NPC, it holds frame 0 and its counter
                // stops. The looping animation below never goes back to frame 0.
                if (Main.player[Main.myPlayer].talkNPC == whoAmI)
                {
                    frame.Y = 0;
                    return;
                }
                
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = frameHeight; // Loop to frame 1, not 0.
            }
            else if (type == 568 || type == 569)
            {
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = 0;
            }
            else if (type == 570)
            {
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                // One tick before frame 0 would advance: a roll of 0 holds frame 0 for another 23
                // ticks, a roll of 2 skips to frame 5, and rolls of 1 or 3 let it go on to frame
                // 1.
                if (frame.Y == 0 && frameCounter == 5.0)
                {
                    int roll = STWUtils.Random.Next(4);
                    if (roll < 1)
                    {
                        frame.Y = 0;
                        frameCounter = -18.0;
                    }
                    else if (roll == 2)
                    {
                        frame.Y = frameHeight * 5;
                        frameCounter = 0.0;
                    }
                }

                // At the end of frame 4, half the time it loops back to frame 1 and otherwise
                // returns to 0 with the delay. Frames 1 to 4 can repeat several times, and frames
                // from 5 on are reached only through the roll of 2 above.
                if (frame.Y == 4 * frameHeight && frameCounter == 5.0)
                {
                    int roll = STWUtils.Random.Next(2);
                    if (roll == 0)
                    {
                        frame.Y = frameHeight;
                        frameCounter = 0.0;
                    }
                    else
                    {
                        frame.Y = 0;
                        frameCounter = -18.0;
                    }
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                {
                    frame.Y = 0;
                    frameCounter = -18.0;
                }
            }
            else if (type == 572)
            {
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = 0;
            }
            else if (type == 574)
            {
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = 0;
            }
            else if (isBiomeGoblinAI(aiStyle))
            {
                if (velocity.Y != 0)
                    frame.Y = frameHeight;
                else if (velocity.X != 0)
                {
                    if (frame.Y < frameHeight * 2)
                        frame.Y = frameHeight * 2;

                    frameCounter += 1.0;
                    if (frameCounter >= 5.0)
                    {
                        frame.Y += frameHeight;
                        frameCounter = 0.0;
                    }

                    if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                        frame.Y = frameHeight * 2;
                }
                else
                    frame.Y = 0;
            }
            else if (isBiomePortal(this))
            {
                // Frames 0 to 14 play once, and after that the loop repeats 15 to the last frame.
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }
                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = frameHeight * 15;
            }
            else if (type == 577)
            {
                // Same layout as the goblin branch: frame 1 in the air, 0 when still, and walking
                // from frame 2 on, but at 6 ticks per frame.
                if (velocity.Y != 0f)
                {
                    frame.Y = frameHeight;
                }
                else if (velocity.X == 0f)
                {
                    frame.Y = 0;
                }
                else
                {
                    if (frame.Y < frameHeight * 2)
                    {
                        frame.Y = frameHeight * 2;
                    }
                    frameCounter += 1.0;
                    if (frameCounter >= 6.0)
                    {
                        frame.Y += frameHeight;
                        frameCounter = 0.0;
                    }
                    if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    {
                        frame.Y = frameHeight * 2;
                    }
                }
            }
            else if (type == 578)
            {
                // 578 holds frame 0 until frame.Y is set to at least one frame from outside this
                // branch. From then on it plays frames 1 to 20, 6 ticks each.
                if (frame.Y >= frameHeight)
                {
                    frameCounter += 1.0;
                    if (frameCounter >= 6.0)
                    {
                        frame.Y += frameHeight;
                        frameCounter = 0.0;
                    }

                    // On reaching frame 21 it returns to 0 and spawns a type 577 at its feet. The
                    // spawn sits 31 pixels in from its right edge when facing right, or from its
                    // left edge otherwise, and faces the same way. ai[2] counts these spawns.
                    if (frame.Y >= frameHeight * 21)
                    {
                        frame.Y = 0;
                        float spawnY = position.Y + height;
                        float spawnX;
                        if (direction == 1)
                            spawnX = position.X + width - 31f;
                        else
                            spawnX = position.X + 31f;

                        int npcIndex = NPC.NewNPC((int)spawnX, (int)spawnY, 577, 0, 0f, 0f, spawnX, spawnY, 255);
                        Main.npc[npcIndex].direction = direction;
                        Main.npc[npcIndex].spriteDirection = direction;
                        // netUpdate marks the new NPC so its state is sent to other clients.
                        Main.npc[npcIndex].netUpdate = true;
                        ai[2] += 1f;
                    }
                }
            }
            else if (type == 583)
            {
                // At frame 0, each 6-tick step has a 1 in 10 chance to start the animation. Once
                // it starts, it steps every 6 ticks to the end and wraps to 0 with no roll. The
                // roll is drawn on every step, even when it is not used.
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    int roll = STWUtils.Random.Next(10);
                    if (frame.Y == 0 && roll == 9)
                        frame.Y += frameHeight;
                    else if (frame.Y != 0)
                        frame.Y += frameHeight;

                    frameCounter = 0.0;
                }
                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                {
                    frame.Y = 0;
                }
            }
            else if (type == 584)
            {
                // While ai[0] is below 3, frames 0 to 14 loop every 10 ticks. From 3 up, ai[0]
                // picks a fixed frame from 15 to 22 in bands of 6: ai[0] of 20 shows 18, and 42 or
                // more shows 22. The first band, 3 to 6, is only 3 wide.
                if (ai[0] < 3f)
                {
                    // After ai[0] falls back below 3, a frame above 15 steps back down one frame
                    // every 6 ticks. At frame 15 the else branch resets it straight to 0.
                    if (frame.Y > frameHeight * 15)
                    {
                        frameCounter += 1.0;
                        if (frameCounter >= 6.0)
                        {
                            frame.Y -= frameHeight;
                            frameCounter = 0.0;
                        }
                    }
                    else
                    {
                        frameCounter += 1.0;
                        if (frameCounter >= 10.0)
                        {
                            frame.Y += frameHeight;
                            frameCounter = 0.0;
                        }

                        if (frame.Y >= frameHeight * 15)
                        {
                            frame.Y = 0;
                        }
                    }
                }
                else if (ai[0] < 6f)
                {
                    frame.Y = frameHeight * 15;
                }
                else if (ai[0] < 12f)
                {
                    frame.Y = frameHeight * 16;
                }
                else if (ai[0] < 18f)
                {
                    frame.Y = frameHeight * 17;
                }
                else if (ai[0] < 24f)
                {
                    frame.Y = frameHeight * 18;
                }
                else if (ai[0] < 30f)
                {
                    frame.Y = frameHeight * 19;
                }
                else if (ai[0] < 36f)
                {
                    frame.Y = frameHeight * 20;
                }
                else if (ai[0] < 42f)
                {
                    frame.Y = frameHeight * 21;
                }
                else
                {
                    frame.Y = frameHeight * 22;
                }
            }
            else if (type == 585)
            {
                // Same as the 577 branch, but the walk advances every 5 ticks.
                if (velocity.Y != 0f)
                {
                    frame.Y = frameHeight;
                }
                else if (velocity.X == 0f)
                {
                    frame.Y = 0;
                }
                else
                {
                    if (frame.Y < frameHeight * 2)
                    {
                        frame.Y = frameHeight * 2;
                    }
                    frameCounter += 1.0;
                    if (frameCounter >= 5.0)
                    {
                        frame.Y += frameHeight;
                        frameCounter = 0.0;
                    }
                    if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    {
                        frame.Y = frameHeight * 2;
                    }
                }
            }
            else if (type == 586)
            {
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                    frame.Y = 0;
            }
            else if (type == 587)
            {
                frameCounter += 1.0;
                if (frameCounter >= 6.0)
                {
                    frame.Y += frameHeight;
                    frameCounter = 0.0;
                }

                // One tick before frame 0 would advance, 1 roll in 10 goes on to frame 1.
                // Otherwise frame 0 holds for 23 more ticks before the next roll. Once started,
                // the frames run to the end and wrap to 0 with no delay.
                if (frame.Y == 0 && frameCounter == 5)
                {
                    int roll = STWUtils.Random.Next(10);
                    if (roll == 0)
                    {
                        frame.Y = frameHeight;
                        frameCounter = 0.0;
                    }
                    else
                    {
                        frame.Y = 0;
                        frameCounter = -18.0;
                    }
                }

                if (frame.Y >= frameHeight * Main.npcFrameCount[type])
                {
                    frame.Y = 0;
                }
            }
        }
    }
}
