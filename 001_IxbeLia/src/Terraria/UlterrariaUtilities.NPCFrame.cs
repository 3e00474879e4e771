/// --------------------------------------------
/// This code consists of all Utility functions
/// required by the modded Terraria api's.
/// --------------------------------------------

namespace Terraria
{
    /// <summary>
    /// Static helper holder; NPCFrame keeps no state of its own, since all animation state lives on
    /// the NPC passed in (frameCounter and frame.Y), so each call counts as one animation tick for
    /// that NPC.
    /// </summary>
    class UlterrariaUtilities
    {
        /// <summary>
        /// Handles the NPCFrame.
        /// </summary>
        /// <param name="npc">NPC field</param>
        /// <param name="height">frame height</param>
        /// <param name="type">npc type</param>
        /// <param name="speedUpLevel">animation speed-up level</param>
        public static void NPCFrame(NPC npc, int height, int type, int speedUpLevel)
        {
            // Each type block picks a sprite row by setting npc.frame.Y to a multiple of height,
            // so row n sits at n × height pixels; the type checks exclude one another, so at most
            // one block does work per call even where a block falls through to the later checks
            // instead of returning.
            if (type == 551)
            {
                // Four-row loop at three calls per row, a 12-call cycle: starting from counter 0,
                // calls 1–2 give row 0, 3–5 row 1, 6–8 row 2, 9–11 row 3, and call 12 resets to 0
                // and shows row 0, so row 0 also lasts three calls (12, then 1 and 2 of the next
                // cycle).
                npc.frameCounter += 1.0;
                if (npc.frameCounter < 3.0)
                {
                    npc.frame.Y = 0;
                }
                else if (npc.frameCounter < 6.0)
                {
                    npc.frame.Y = height;
                }
                else if (npc.frameCounter < 9.0)
                {
                    npc.frame.Y = height * 2;
                }
                else if (npc.frameCounter < 12.0)
                {
                    npc.frame.Y = height * 3;
                }
                else
                {
                    npc.frameCounter = 0.0;
                    npc.frame.Y = 0;
                }
            }
            // Frame depends on the mode in ai[1] and on whether the NPC is on the ground
            // (velocity.Y exactly zero); this block never sets row 0, uses row 1 as the airborne
            // or mode-1 pose and rows 2–9 as the walk cycle.
            if (type == 550)
            {
                // Mode 0: slow ground cycle through rows 2–9, six calls per row, a 48-call loop.
                if (npc.ai[1] == 0.0)
                {
                    // While airborne the counter is neither advanced nor reset, so on landing the
                    // cycle resumes at the phase it left.
                    if (npc.velocity.Y == 0.0)
                    {
                        npc.frameCounter += 1.0;
                        if (npc.frameCounter < 6.0)
                        {
                            npc.frame.Y = height * 2;
                        }
                        else if (npc.frameCounter < 12.0)
                        {
                            npc.frame.Y = height * 3;
                        }
                        else if (npc.frameCounter < 18.0)
                        {
                            npc.frame.Y = height * 4;
                        }
                        else if (npc.frameCounter < 24.0)
                        {
                            npc.frame.Y = height * 5;
                        }
                        else if (npc.frameCounter < 30.0)
                        {
                            npc.frame.Y = height * 6;
                        }
                        else if (npc.frameCounter < 36.0)
                        {
                            npc.frame.Y = height * 7;
                        }
                        else if (npc.frameCounter < 42.0)
                        {
                            npc.frame.Y = height * 8;
                        }
                        else if (npc.frameCounter < 48.0)
                        {
                            npc.frame.Y = height * 9;
                        }
                        else
                        {
                            // Counter 48 wraps to 0 and reuses row 2, so row 2 shows for six calls
                            // like the others (48, then 1–5).
                            npc.frameCounter = 0.0;
                            npc.frame.Y = height * 2;
                        }
                    }
                    else
                    {
                        npc.frame.Y = height;
                    }
                }
                else if (npc.ai[1] != 1.0)
                {
                    // Mode 2: the same rows 2–9 at two calls per row, a 16-call loop three times
                    // faster than mode 0; an ai[1] value other than 0, 1 or 2 leaves frame.Y and
                    // frameCounter untouched.
                    if (npc.ai[1] == 2.0)
                    {
                        if (npc.velocity.Y == 0.0)
                        {
                            npc.frameCounter += 1.0;
                            if (npc.frameCounter < 2.0)
                            {
                                npc.frame.Y = height * 2;
                            }
                            else if (npc.frameCounter < 4.0)
                            {
                                npc.frame.Y = height * 3;
                            }
                            else if (npc.frameCounter < 6.0)
                            {
                                npc.frame.Y = height * 4;
                            }
                            else if (npc.frameCounter < 8.0)
                            {
                                npc.frame.Y = height * 5;
                            }
                            else if (npc.frameCounter < 10.0)
                            {
                                npc.frame.Y = height * 6;
                            }
                            else if (npc.frameCounter < 12.0)
                            {
                                npc.frame.Y = height * 7;
                            }
                            else if (npc.frameCounter < 14.0)
                            {
                                npc.frame.Y = height * 8;
                            }
                            else if (npc.frameCounter < 16.0)
                            {
                                npc.frame.Y = height * 9;
                            }
                            else
                            {
                                // Counter 16 wraps to 0 and shows row 2 again, giving row 2 two
                                // calls (16 and 1).
                                npc.frameCounter = 0.0;
                                npc.frame.Y = height * 2;
                            }
                        }
                        else
                        {
                            npc.frame.Y = height;
                        }
                    }                    
                }
                else
                {
                    // Mode 1 holds row 1 whatever the velocity and leaves the counter alone.
                    npc.frame.Y = height;                    
                }
            }
            // Same layout as type 550 but the walk cycle has six rows (2–7): 36 calls per loop in
            // mode 0 and 12 in mode 2.
            if (type == 549)
            {
                if (npc.ai[1] == 0.0)
                {
                    if (npc.velocity.Y == 0.0)
                    {
                        npc.frameCounter += 1.0;
                        if (npc.frameCounter < 6.0)
                        {
                            npc.frame.Y = height * 2;
                        }
                        else if (npc.frameCounter < 12.0)
                        {
                            npc.frame.Y = height * 3;
                        }
                        else if (npc.frameCounter < 18.0)
                        {
                            npc.frame.Y = height * 4;
                        }
                        else if (npc.frameCounter < 24.0)
                        {
                            npc.frame.Y = height * 5;
                        }
                        else if (npc.frameCounter < 30.0)
                        {
                            npc.frame.Y = height * 6;
                        }
                        else if (npc.frameCounter < 36.0)
                        {
                            npc.frame.Y = height * 7;
                        }
                        else
                        {
                            // Wrap at counter 36 restarts the six-row cycle on row 2, which again
                            // shows for six calls (36, then 1–5).
                            npc.frameCounter = 0.0;
                            npc.frame.Y = height * 2;
                        }
                    }
                    else
                    {
                        npc.frame.Y = height;                       
                    }
                }
                else if (npc.ai[1] != 1.0)
                {
                    // Mode 2 here steps every two calls; ai[1] values other than 0, 1 or 2 leave
                    // the frame and counter as they are.
                    if (npc.ai[1] == 2.0)
                    {
                        if (npc.velocity.Y == 0.0)
                        {
                            npc.frameCounter += 1.0;
                            if (npc.frameCounter < 2.0)
                            {
                                npc.frame.Y = height * 2;
                            }
                            else if (npc.frameCounter < 4.0)
                            {
                                npc.frame.Y = height * 3;
                            }
                            else if (npc.frameCounter < 6.0)
                            {
                                npc.frame.Y = height * 4;
                            }
                            else if (npc.frameCounter < 8.0)
                            {
                                npc.frame.Y = height * 5;
                            }
                            else if (npc.frameCounter < 10.0)
                            {
                                npc.frame.Y = height * 6;
                            }
                            else if (npc.frameCounter < 12.0)
                            {
                                npc.frame.Y = height * 7;
                            }
                            else
                            {
                                npc.frameCounter = 0.0;
                                npc.frame.Y = height * 2;
                            }
                        }
                        else
                        {
                            npc.frame.Y = height;
                        }
                    }                    
                }
                else
                {
                    // The other paths of this block fall through to the later type checks, which
                    // all fail for type 549, so returning here or not gives the same result.
                    npc.frame.Y = height;
                    return;
                }
            }
            // Rows 0–3 form the ground loop, row 4 is a transition pose and row 5 the held
            // airborne pose; the counter is shared by both states and is cleared on entering a
            // state only when the current row belongs to the other state.
            if (type == 543)
            {
                if (npc.velocity.Y != 0.0)
                {
                    // Taking off from a ground row (0–3) jumps to row 4 with counter 0; the
                    // counter then reaches 4 on the fourth airborne call, so row 4 shows for three
                    // calls before row 5.
                    if (npc.frame.Y < height * 4)
                    {
                        npc.frame.Y = height * 4;
                        npc.frameCounter = 0.0;
                    }
                    // After row 5 is reached the counter keeps growing on every airborne call; it
                    // is only cleared on landing from row 5 or on the next ground row change.
                    if ((npc.frameCounter += 1.0) >= 4.0)
                    {
                        npc.frame.Y = height * 5;
                        return;
                    }
                }
                else
                {
                    // Landing from row 5 goes back to row 4 with counter 0, so the NPC shows the
                    // transition pose before the ground loop restarts.
                    if (npc.frame.Y >= height * 5)
                    {
                        npc.frame.Y = height * 4;
                        npc.frameCounter = 0.0;
                    }
                    // Per-call step is 1, plus 1 when speedUpLevel is positive, plus 1 more when
                    // it is exactly 4: level 0 or below gives 8 calls per row, levels 1–3 give 4,
                    // and level 4 gives 3 (counter 3, 6, 9).
                    npc.frameCounter += 1.0;
                    if (speedUpLevel > 0)
                    {
                        npc.frameCounter += 1.0;
                    }
                    if (speedUpLevel == 4)
                    {
                        npc.frameCounter += 1.0;
                    }
                    if (npc.frameCounter >= 8.0)
                    {
                        npc.frame.Y += height;
                        npc.frameCounter = 0.0;
                        // Wraps the ground loop after row 3 and also ends the row 4 landing pose,
                        // since row 4 + 1 = row 5 passes this test too and is sent to row 0.
                        if (npc.frame.Y >= height * 4)
                        {
                            npc.frame.Y = 0;
                            return;
                        }
                    }
                }
            }
            // Two-row loop: counter 1–3 shows row 0, 4–7 row 1, and counter 8 resets to row 0, an
            // 8-call cycle in which each row shows four calls (row 0 on 8, 1, 2, 3).
            if (type == 545)
            {
                npc.frameCounter += 1.0;
                if (npc.frameCounter < 4.0)
                {
                    npc.frame.Y = 0;
                    return;
                }
                if (npc.frameCounter < 8.0)
                {
                    npc.frame.Y = height;
                    return;
                }
                npc.frameCounter = 0.0;
                npc.frame.Y = 0;
                return;
            }
            else
            {
                // Four rows at seven calls each, a 28-call cycle; counter 28 resets and shows row
                // 0, so row 0 also lasts seven calls (28, then 1–6).
                if (type == 546)
                {
                    npc.frameCounter += 1.0;
                    if (npc.frameCounter < 7.0)
                    {
                        npc.frame.Y = 0;
                        return;
                    }
                    if (npc.frameCounter < 14.0)
                    {
                        npc.frame.Y = height;
                        return;
                    }
                    if (npc.frameCounter < 21.0)
                    {
                        npc.frame.Y = height * 2;
                        return;
                    }
                    if (npc.frameCounter < 28.0)
                    {
                        npc.frame.Y = height * 3;
                        return;
                    }
                    npc.frameCounter = 0.0;
                    npc.frame.Y = 0;
                    return;
                }
                else
                {
                    if (type == 547)
                    {
                        // Same 28-call loop as type 546 but only while ai[4] is zero; any other
                        // value freezes frame.Y and frameCounter where they are, so the loop
                        // resumes at the same point when ai[4] returns to zero.
                        if (npc.ai[4] == 0.0)
                        {
                            npc.frameCounter += 1.0;
                            if (npc.frameCounter < 7.0)
                            {
                                npc.frame.Y = 0;
                                return;
                            }
                            if (npc.frameCounter < 14.0)
                            {
                                npc.frame.Y = height;
                                return;
                            }
                            if (npc.frameCounter < 21.0)
                            {
                                npc.frame.Y = height * 2;
                                return;
                            }
                            if (npc.frameCounter < 28.0)
                            {
                                npc.frame.Y = height * 3;
                                return;
                            }
                            npc.frameCounter = 0.0;
                            npc.frame.Y = 0;
                            return;
                        }
                    }
                    else
                    {
                        if (type == 548)
                        {
                            // ai[1] selects the pose: 0 holds row 0 without touching the counter,
                            // 1 alternates rows 1 and 2 every eight calls, and other values leave
                            // the frame unchanged.
                            if (npc.ai[1] == 0.0)
                            {
                                npc.frame.Y = 0;
                                return;
                            }
                            if (npc.ai[1] == 1.0)
                            {
                                npc.frameCounter += 1.0;
                                if (npc.frameCounter < 8.0)
                                {
                                    npc.frame.Y = height;
                                    return;
                                }
                                if (npc.frameCounter < 16.0)
                                {
                                    npc.frame.Y = height * 2;
                                    return;
                                }
                                // At counter 16 row 1 is set directly and the counter cleared, so
                                // row 1 covers calls 16 and 1–7 and row 2 calls 8–15, eight each.
                                npc.frame.Y = height;
                                npc.frameCounter = 0.0;
                                return;
                            }
                        }
                        else
                        {
                            // Runs the same 28-call, four-row loop as type 546 and then, when
                            // ai[0] is 1, shifts the result down four rows so rows 4–7 play
                            // instead; the counter is shared, so switching ai[0] keeps the phase,
                            // e.g. counter 10 gives row 1 or row 5.
                            if (type == 541)
                            {
                                npc.frameCounter += 1.0;
                                if (npc.frameCounter < 7.0)
                                {
                                    npc.frame.Y = 0;
                                }
                                else if (npc.frameCounter < 14.0)
                                {
                                    npc.frame.Y = height;
                                }
                                else if (npc.frameCounter < 21.0)
                                {
                                    npc.frame.Y = height * 2;
                                }
                                else if (npc.frameCounter < 28.0)
                                {
                                    npc.frame.Y = height * 3;
                                }
                                else
                                {
                                    npc.frameCounter = 0.0;
                                    npc.frame.Y = 0;
                                }
                                if (npc.ai[0] == 1.0)
                                {
                                    npc.frame.Y = npc.frame.Y + height * 4;
                                    return;
                                }
                            }
                            else
                            {
                                // ai[10] picks a static pose, 0 for row 0 and 1 for row 1; other
                                // values leave the frame unchanged, and this type never reads or
                                // changes the counter.
                                if (type == 542)
                                {
                                    if (npc.ai[10] == 0.0)
                                    {
                                        npc.frame.Y = 0;
                                        return;
                                    }
                                    if (npc.ai[10] == 1.0)
                                    {
                                        npc.frame.Y = height;
                                        return;
                                    }
                                }
                                else
                                {
                                    // Same static choice as type 542 but read from ai[11]; values
                                    // other than 0 and 1 return early with the frame unchanged.
                                    if (type == 544)
                                    {
                                        if (npc.ai[11] == 0.0)
                                        {
                                            npc.frame.Y = 0;
                                            return;
                                        }
                                        if (npc.ai[11] != 1.0)
                                        {
                                            return;
                                        }
                                        npc.frame.Y = height;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
