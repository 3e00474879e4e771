/*
 * Advances custom NPC behaviours one step at a time, choosing a branch by npc.aiStyle from 102 to
 * 106 and, under 106, by npc.type. All state lives in npc.ai and npc.localAI slots used as timers,
 * phase numbers and flags. Most branches count a timer up, pick a phase by comparing it with fixed
 * thresholds, then reset it to restart the cycle. Several branches share one dash pattern: aim at
 * a fixed speed, coast while damping, count finished dashes, and set target to 255 so the next
 * call's target check runs TargetClosest again. Projectiles and extra NPCs are spawned directly
 * inside the branches.
 */
using System;
using Microsoft.Xna.Framework;
using Terraria.ID;

namespace Terraria
{
    partial class UlterrariaUtilities
    {
        /// <summary>
        /// Runs one step for npc. Branching reads npc.aiStyle, and any value other than 102–106
        /// leaves the NPC untouched. Every timer below counts calls to this method, so a threshold
        /// of 600 means 600 calls.
        /// </summary>
        public static void NPCAiStyles(NPC npc, int aiStyle)
        {
            // In this style ai[11] counts every call and delays the catch-up move. ai[0] is 0 in
            // the normal phase and 1 once enraged. ai[9] and ai[8] are the normal and enraged
            // phase timers. ai[1]–ai[3] drive normal dashes, ai[5]–ai[7] drive enraged dashes, and
            // ai[4] marks that the enrage dust burst was shown.
            if (npc.aiStyle == 102)
            {
                npc.ai[11]++;
                // Keeps the current target unless its index is negative or 255, or the player is
                // dead or inactive. Dash ends set 255, which lands here on the next call.
                if (!(npc.target >= 0 && npc.target != 255 && !Main.player[npc.target].dead && Main.player[npc.target].active))
                {
                    npc.TargetClosest(false);
                }
                // Everything below needs a living target; without one, the final else lets the NPC
                // float upward.
                if (!Main.player[npc.target].dead && Main.player[npc.target].active)
                {
                    float distance = Vector2.Distance(npc.Center, Main.player[npc.target].Center);
                    // The threshold is 60% of lifeMax in expert mode and 50% otherwise; with
                    // lifeMax 10000 in expert, this applies below 6000.
                    float enrageRatio = Main.expertMode ? 0.6f : 0.5f;
                    if (npc.life < npc.lifeMax * enrageRatio)
                    {
                        // Runs on every call while under the threshold, not just once. The
                        // normal-phase slots ai[1]–ai[3] and ai[9] are zeroed each time, and ai[0]
                        // = 1 routes control into the enraged branch below.
                        npc.ai[0] = 1f;
                        npc.ai[1] = 0f;
                        npc.ai[2] = 0f;
                        npc.ai[3] = 0f;
                        npc.ai[9] = 0f;
                        // ai[4] goes from 0 to 1 after the burst, so the 20 dust particles appear
                        // only on the first enraged call.
                        if (npc.ai[4] == 0f)
                        {
                            for (int d = 0; d < 20; d++)
                            {
                                int dust = Dust.NewDust(new Vector2(npc.position.X + Main.rand.Next(-2, 2), npc.position.Y + Main.rand.Next(-2, 2)), npc.width, npc.height, 270, Main.rand.Next(-3, 3), Main.rand.Next(-3, 3), 0, default(Color), 1.3f);
                                // Vector multiplication is per component, so each particle's
                                // velocity is scaled by the NPC's; a motionless NPC leaves the
                                // dust motionless.
                                Main.dust[dust].velocity *= npc.velocity;
                            }
                            npc.ai[4]++;
                        }
                        // While netSpam is above 10, it is clamped to 10 and the rest of the call
                        // is skipped, so the NPC keeps its old velocity for that call.
                        npc.netUpdate = true;
                        if (npc.netSpam > 10)
                        {
                            npc.netSpam = 10;
                            return;
                        }
                    }
                    // Catch-up move, checked before both attack phases. After the first 180 calls,
                    // if the target is over 750 units away and neither phase timer has reached
                    // 600, the NPC heads for a point 200 units above the target. Its speed is
                    // capped at 30 per call, so a 1000-unit gap becomes a velocity of length 30.
                    if (distance > 750f && npc.ai[11] > 180f && npc.ai[9] < 600f && npc.ai[8] < 600f)
                    {
                        float maxSpeed = 30f;
                        Vector2 toTarget = new Vector2(Main.player[npc.target].Center.X, Main.player[npc.target].Center.Y - 200f) - npc.Center;
                        float length = toTarget.Length();
                        if (length > maxSpeed)
                        {
                            toTarget *= maxSpeed / length;
                        }
                        npc.velocity = toTarget;
                    }
                    else if (npc.ai[0] == 0f)
                    {
                        // Normal phase: ai[9] runs through 0–1199. Below 600 the NPC dashes, and
                        // from 600 to 1199 it drifts and shoots. On reaching 1200 the timer resets
                        // to 0 for one call with no change of velocity.
                        npc.ai[9]++;
                        if (npc.ai[9] < 600f)
                        {
                            // ai[1] 0 means take a fresh aim. Velocity is set outright to the unit
                            // direction toward the target times 10 (11 in expert), and ai[1] = 1
                            // starts the coast.
                            if (npc.ai[1] == 0f)
                            {
                                float speed = Main.expertMode ? 11f : 10f;
                                Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                                float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - center.X;
                                float dy = Main.player[npc.target].position.Y + Main.player[npc.target].height / 2 - center.Y;
                                float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                                npc.velocity.X = dx * scale;
                                npc.velocity.Y = dy * scale;
                                npc.ai[1] = 1f;
                                npc.netUpdate = true;
                                if (npc.netSpam > 10)
                                {
                                    npc.netSpam = 10;
                                }
                            }
                            else if (npc.ai[1] == 1f)
                            {
                                // ai[2] counts calls in the current dash window. From call 20 on,
                                // velocity shrinks 3% per call (0.97 × 0.98 ≈ 0.95 in expert), and
                                // any component smaller than 0.1 snaps to 0.
                                npc.ai[2]++;
                                if (npc.ai[2] >= 20f)
                                {
                                    npc.velocity *= 0.97f;
                                    if (Main.expertMode)
                                    {
                                        npc.velocity *= 0.98f;
                                    }
                                    if (npc.velocity.X > -0.1 && npc.velocity.X < 0.1)
                                    {
                                        npc.velocity.X = 0f;
                                    }
                                    if (npc.velocity.Y > -0.1 && npc.velocity.Y < 0.1)
                                    {
                                        npc.velocity.Y = 0f;
                                    }
                                }
                                // A window lasts 30 calls (45 in expert). Each window end bumps
                                // ai[3], resets ai[2] and clears the target to force a retarget.
                                // Only after the third window does ai[1] return to 0 for a new
                                // aim; the two windows in between just coast on the leftover
                                // velocity.
                                int dashTime = Main.expertMode ? 45 : 30;
                                if (npc.ai[2] >= dashTime)
                                {
                                    npc.ai[3] += 1f;
                                    npc.ai[2] = 0f;
                                    npc.target = 255;
                                    if (npc.ai[3] >= 3f)
                                    {
                                        npc.ai[1] = 0f;
                                        npc.ai[3] = 0f;
                                    }
                                    else
                                    {
                                        npc.ai[1] = 1f;
                                    }
                                }
                            }
                        }
                        else if (npc.ai[9] < 1200f)
                        {
                            // Drift: every call re-aims at 1.5 (2.6 in expert) and then damps by
                            // 0.98 (0.95), for a net speed of 1.47 (2.47); beyond 750 units this
                            // is tripled. Setting ai[1] = 1 here means the next dash phase begins
                            // by coasting, without a fresh aim.
                            float speed = Main.expertMode ? 2.6f : 1.5f;
                            Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                            float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - center.X;
                            float dy = Main.player[npc.target].position.Y + Main.player[npc.target].height / 2 - center.Y;
                            float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                            npc.velocity.X = dx * scale;
                            npc.velocity.Y = dy * scale;
                            npc.ai[1] = 1f;
                            npc.netUpdate = true;
                            if (npc.netSpam > 10)
                            {
                                npc.netSpam = 10;
                            }
                            npc.velocity *= Main.expertMode ? 0.95f : 0.98f;
                            // Shots fire when ai[9] is a multiple of the rate. With rate 30 that
                            // is 600, 630, … 1170, or 20 shots per drift; rate 15 in expert gives
                            // 40. Horizontal speed is the negated roll of Next(-7, 7), so −6 to 7,
                            // and vertical speed is −7 to 1. Outside expert mode the damage is 0.
                            int fireRate = Main.expertMode ? 15 : 30;
                            int damage = Main.expertMode ? 5 : 0;
                            if (distance > 750f)
                            {
                                npc.velocity *= 3f;
                            }
                            if (npc.ai[9] % fireRate == 0f)
                            {
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, -Main.rand.Next(-7, 7), Main.rand.Next(-7, 2), 654, damage, 4f, Main.myPlayer, 0f, 0f);
                            }
                            // Expert mode adds a second projectile type with damage 23 every 60
                            // calls.
                            if (npc.ai[9] % 60f == 0f && Main.expertMode)
                            {
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, -Main.rand.Next(-7, 7), Main.rand.Next(-7, 2), 656, 23, 4f, Main.myPlayer, 0f, 0f);
                            }
                        }
                        else
                        {
                            // Wrap point of the normal cycle.
                            npc.ai[9] = 0f;
                        }
                    }
                    else
                    {
                        // Enraged phase: ai[8] runs through 0–900. Below 600 the NPC makes faster
                        // dashes, using ai[5] as the aim flag, ai[6] as the calls in a window and
                        // ai[7] as the window count. From 600 to 900 inclusive it closes in and
                        // fires rings, and past 900 the timer resets.
                        npc.ai[8]++;
                        if (npc.ai[8] < 600f)
                        {
                            if (npc.ai[5] == 0f)
                            {
                                // Dash speed is 12, or 14 in expert.
                                float speed = Main.expertMode ? 14f : 12f;
                                Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                                float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - center.X;
                                float dy = Main.player[npc.target].position.Y + Main.player[npc.target].height / 2 - center.Y;
                                float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                                npc.velocity.X = dx * scale;
                                npc.velocity.Y = dy * scale;
                                npc.ai[5] = 1f;
                                npc.netUpdate = true;
                                if (npc.netSpam > 10)
                                {
                                    npc.netSpam = 10;
                                }
                            }
                            else if (npc.ai[5] == 1f)
                            {
                                npc.ai[6]++;
                                // Damping here is 4% per call, about 6% in expert (0.96 × 0.98).
                                if (npc.ai[6] >= 20f)
                                {
                                    npc.velocity *= 0.96f;
                                    if (Main.expertMode)
                                    {
                                        npc.velocity *= 0.98f;
                                    }
                                    if (npc.velocity.X > -0.1 && npc.velocity.X < 0.1)
                                    {
                                        npc.velocity.X = 0f;
                                    }
                                    if (npc.velocity.Y > -0.1 && npc.velocity.Y < 0.1)
                                    {
                                        npc.velocity.Y = 0f;
                                    }
                                }
                                // Same three-window rule as the normal dashes: one fresh aim, then
                                // two coasting windows.
                                int dashTime = Main.expertMode ? 45 : 30;
                                if (npc.ai[6] >= dashTime)
                                {
                                    npc.ai[7]++;
                                    npc.ai[6] = 0f;
                                    npc.target = 255;
                                    if (npc.ai[7] >= 3f)
                                    {
                                        npc.ai[5] = 0f;
                                        npc.ai[7] = 0f;
                                    }
                                    else
                                    {
                                        npc.ai[5] = 1f;
                                    }
                                }
                            }
                        }
                        else if (npc.ai[8] <= 900f)
                        {
                            // Approaches a point 200 units above the target at 2.3 (4.3 in
                            // expert), with no damping. It writes ai[1], a normal-phase slot that
                            // the enrage block zeroes again on the next call.
                            float speed = Main.expertMode ? 4.3f : 2.3f;
                            Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                            float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - center.X;
                            float dy = Main.player[npc.target].position.Y - 200f + Main.player[npc.target].height / 2 - center.Y;
                            float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                            npc.velocity.X = dx * scale;
                            npc.velocity.Y = dy * scale;
                            npc.ai[1] = 1f;
                            npc.netUpdate = true;
                            if (npc.netSpam > 10)
                            {
                                npc.netSpam = 10;
                            }
                            // A ring fires every 90 calls (60 in expert): at 630, 720, 810 and 900
                            // for four rings, or six in expert from 600 to 900. Each ring is eight
                            // projectiles at 45° steps. Axis shots move at 8 and diagonal ones at
                            // (±4, ±4), about 5.66, so the diagonals trail behind.
                            int fireRate = Main.expertMode ? 60 : 90;
                            int ringDamage = Main.expertMode ? 20 : 5;
                            int spreadDamage = Main.expertMode ? 20 : 5;
                            if (npc.ai[8] % fireRate == 0f)
                            {
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, 0f, 8f, 654, ringDamage, 4f, Main.myPlayer, 0f, 0f);
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, 4f, 4f, 654, ringDamage, 4f, Main.myPlayer, 0f, 0f);
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, 8f, 0f, 654, ringDamage, 4f, Main.myPlayer, 0f, 0f);
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, 4f, -4f, 654, ringDamage, 4f, Main.myPlayer, 0f, 0f);
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, 0f, -8f, 654, ringDamage, 4f, Main.myPlayer, 0f, 0f);
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, -4f, -4f, 654, ringDamage, 4f, Main.myPlayer, 0f, 0f);
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, -8f, 0f, 654, ringDamage, 4f, Main.myPlayer, 0f, 0f);
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, -4f, 4f, 654, ringDamage, 4f, Main.myPlayer, 0f, 0f);
                            }
                            // Expert mode adds a random-direction shot every 60 calls. Both damage
                            // values are 20 in expert and 5 otherwise.
                            if (npc.ai[8] % 60f == 0f && Main.expertMode)
                            {
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y + 3f, -Main.rand.Next(-7, 7), Main.rand.Next(-7, 2), 656, spreadDamage, 4f, Main.myPlayer, 0f, 0f);
                            }
                        }
                        else
                        {
                            // Wrap point of the enraged cycle.
                            npc.ai[8] = 0f;
                        }
                    }
                }
                else
                {
                    // No living target: timeLeft is pinned at 10 while the NPC accelerates upward.
                    // It gains 0.17 per call while still moving down and 0.11 once rising, and
                    // horizontal speed shrinks 9% per call.
                    npc.timeLeft = 10;
                    if (npc.velocity.Y > 0f)
                    {
                        npc.velocity.Y -= 0.17f;
                    }
                    else
                    {
                        npc.velocity.Y -= 0.11f;
                    }
                    npc.velocity.X *= 0.91f;
                }
            }
            else if (npc.aiStyle == 103)
            {
                // In this style ai[9] 0 lets the sprite turn toward the target each call and
                // ai[10] records which side the target is on. ai[0] is the cycle timer,
                // ai[4]–ai[6] run the dash phase, and ai[1] counts splits. The retarget test is
                // the same as in style 102.
                if (!(npc.target >= 0 && npc.target != 255 && !Main.player[npc.target].dead && Main.player[npc.target].active))
                {
                    npc.TargetClosest(false);
                }
                if (npc.ai[1] == 1f)
                {
                    npc.scale = 0.5f;
                }
                if (npc.ai[9] == 0f)
                {
                    // Atan2 gives −π..π measured from the right, and adding π/2 makes 0° mean
                    // straight up. Degrees outside 0–180 mean the target is left of the NPC. A
                    // target directly left gives π + π/2 = 270°, so ai[10] = 1; one directly right
                    // gives 90°, so ai[10] = 0.
                    Vector2 aim = Main.player[npc.target].Center - npc.Center;
                    aim.Normalize();
                    float angle = (float)Math.Atan2(aim.Y, aim.X) + 1.5707964f;
                    float degrees = MathHelper.ToDegrees(angle);
                    if (degrees < 0f || degrees > 180f)
                    {
                        npc.ai[10] = 1f;
                    }
                    else
                    {
                        npc.ai[10] = 0f;
                    }
                    npc.rotation = MathHelper.ToRadians(degrees);
                }
                if (!Main.player[npc.target].dead && Main.player[npc.target].active)
                {
                    // The attack cycle runs only while ai[2] and ai[3] are both 0. The two NPCs
                    // spawned by the split get one of these set to 1 through NewNPC's ai2 and ai3
                    // arguments, so they skip it.
                    if (npc.ai[2] == 0f && npc.ai[3] == 0f)
                    {
                        // The split happens once: below half life while ai[1] is still 0. If
                        // netSpam is above 10 the call returns first, and the split waits for a
                        // later call. Otherwise ai[1] is raised so it cannot repeat, the NPC
                        // deactivates itself, and two NPCs of type 542 appear at its center. The
                        // rest of this call still runs on the deactivated NPC.
                        if (npc.life < npc.lifeMax / 2f && npc.ai[1] == 0f)
                        {
                            npc.ai[0] = 1f;
                            npc.ai[9] = 0f;
                            npc.netUpdate = true;
                            if (npc.netSpam > 10)
                            {
                                npc.netSpam = 10;
                                return;
                            }
                            npc.ai[1]++;
                            npc.active = false;
                            NPC.NewNPC((int)npc.Center.X, (int)npc.Center.Y, 542, 0, 0f, 0f, 1f, 0f, 255);
                            NPC.NewNPC((int)npc.Center.X, (int)npc.Center.Y, 542, 0, 0f, 0f, 0f, 1f, 255);
                        }
                        // ai[0] runs through 0–1499: under 600 a slow chase with aimed shots,
                        // 600–1499 long dashes to points near the target, then a reset to 0.
                        npc.ai[0]++;
                        if (npc.ai[0] < 600f)
                        {
                            npc.ai[9] = 0f;
                            // Chase speed is 1.1, or 1.8 in expert; ai[9] 0 keeps the sprite
                            // facing the target.
                            float speed = Main.expertMode ? 1.8f : 1.1f;
                            Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                            float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - center.X;
                            float dy = Main.player[npc.target].position.Y + Main.player[npc.target].height / 2 - center.Y;
                            float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                            npc.velocity.X = dx * scale;
                            npc.velocity.Y = dy * scale;
                            npc.netUpdate = true;
                            if (npc.netSpam > 10)
                            {
                                npc.netSpam = 10;
                            }
                            // Shot velocity is the unit vector from target to NPC times 20 (28 in
                            // expert), negated when fired so it heads for the target. A target 300
                            // units left gives away = (300, 0) and a fired velocity of (−20, 0).
                            // Shots come every 45 calls (30 in expert), each with damage 1.
                            float shotSpeed = Main.expertMode ? 1.4f : 1f;
                            Vector2 away = npc.Center - Main.player[npc.target].Center;
                            float shotScale = shotSpeed / (float)Math.Sqrt(away.X * away.X + away.Y * away.Y);
                            Vector2 shot = new Vector2(away.X * shotScale, away.Y * shotScale);
                            shot *= 20f;
                            int fireRate = Main.expertMode ? 30 : 45;
                            if (npc.ai[0] % fireRate == 0f)
                            {
                                Projectile.NewProjectile(npc.Center.X, npc.Center.Y, -shot.X, -shot.Y, 100, 1, 2f, Main.myPlayer, 0f, 0f);
                            }
                        }
                        else if (npc.ai[0] < 1500f)
                        {
                            // A fresh dash aims at a point 200–300 units off the target on each
                            // axis, with the side of each chosen by a coin flip, so the
                            // destination is always at least 200 units away on both axes. Speed is
                            // 34 (45 in expert), and the sprite is turned toward the destination
                            // by the same angle rule as above.
                            if (npc.ai[4] == 0f)
                            {
                                float speed = Main.expertMode ? 45f : 34f;
                                Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                                int offsetX = Main.rand.Next(2) == 0 ? Main.rand.Next(200, 301) : Main.rand.Next(-300, -199);
                                int offsetY = Main.rand.Next(2) == 0 ? Main.rand.Next(200, 301) : Main.rand.Next(-300, -199);
                                float dx = Main.player[npc.target].position.X + offsetX + Main.player[npc.target].width / 2 - center.X;
                                float dy = Main.player[npc.target].position.Y + offsetY + Main.player[npc.target].height / 2 - center.Y;
                                float length = (float)Math.Sqrt(dx * dx + dy * dy);
                                Vector2 aim = new Vector2(Main.player[npc.target].Center.X + offsetX, Main.player[npc.target].Center.Y + offsetY) - npc.Center;
                                aim.Normalize();
                                float angle = (float)Math.Atan2(aim.Y, aim.X) + 1.5707964f;
                                float degrees = MathHelper.ToDegrees(angle);
                                if (degrees < 0f || degrees > 180f)
                                {
                                    npc.ai[10] = 1f;
                                }
                                else
                                {
                                    npc.ai[10] = 0f;
                                }
                                npc.rotation = MathHelper.ToRadians(degrees);
                                float scale = speed / length;
                                npc.velocity.X = dx * scale;
                                npc.velocity.Y = dy * scale;
                                npc.ai[4] = 1f;
                                npc.netUpdate = true;
                                if (npc.netSpam > 10)
                                {
                                    npc.netSpam = 10;
                                }
                            }
                            else if (npc.ai[4] == 1f)
                            {
                                // ai[5] counts calls. From call 10, velocity shrinks 4% per call,
                                // about 8.8% in expert (0.96 × 0.95).
                                npc.ai[5]++;
                                if (npc.ai[5] >= 10f)
                                {
                                    npc.velocity *= 0.96f;
                                    if (Main.expertMode)
                                    {
                                        npc.velocity *= 0.95f;
                                    }
                                    if (npc.velocity.X > -0.1 && npc.velocity.X < 0.1)
                                    {
                                        npc.velocity.X = 0f;
                                    }
                                    if (npc.velocity.Y > -0.1 && npc.velocity.Y < 0.1)
                                    {
                                        npc.velocity.Y = 0f;
                                    }
                                }
                                // Windows last 30 calls (35 in expert). After three windows,
                                // counted in ai[6], ai[4] returns to 0 to pick a new destination.
                                int dashTime = Main.expertMode ? 35 : 30;
                                if (npc.ai[5] >= dashTime)
                                {
                                    npc.ai[6]++;
                                    npc.ai[5] = 0f;
                                    npc.target = 255;
                                    if (npc.ai[6] >= 3f)
                                    {
                                        npc.ai[4] = 0f;
                                        npc.ai[6] = 0f;
                                    }
                                    else
                                    {
                                        npc.ai[4] = 1f;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Wrap point of this style's cycle.
                            npc.ai[0] = 0f;
                        }
                    }
                }
                else
                {
                    // No living target: the NPC accelerates upward by 0.05 per call, with its
                    // facing unlocked.
                    npc.ai[9] = 0f;
                    npc.velocity.Y -= 0.05f;
                }
            }
            else if (npc.aiStyle == 104)
            {
                // ai[19] is extra upward jump speed. It is cleared every call and set to 50 only
                // when no living player can be targeted. The hopping block runs only while ai[11]
                // is 1; the ai[10] cycle at the end switches it off during special attacks.
                npc.ai[19] = 0f;
                if (npc.ai[11] == 1f)
                {
                    // teleporting blocks the ground jump logic while a vanish or reappear stage
                    // runs; hidden drives invisibility and damage immunity.
                    bool teleporting = false;
                    bool hidden = false;
                    npc.aiAction = 0;
                    // ai[3] stores lifeMax once, while it is still 0 and the NPC is alive.
                    if (npc.ai[3] == 0f && npc.life > 0)
                    {
                        npc.ai[3] = npc.lifeMax;
                    }
                    // First-call setup, marked by localAI[3] and done only where netMode is not 1.
                    // The jump timer ai[0] starts at −100, so the first jump is delayed.
                    if (npc.localAI[3] == 0f && Main.netMode != 1)
                    {
                        npc.ai[0] = -100f;
                        npc.localAI[3] = 1f;
                        npc.TargetClosest(true);
                        npc.netUpdate = true;
                    }
                    // When the target is dead and retargeting finds only dead players, timeLeft is
                    // set to 0. Direction then points away from that player, and jumps gain 50
                    // extra upward speed.
                    if (Main.player[npc.target].dead)
                    {
                        npc.TargetClosest(true);
                        if (Main.player[npc.target].dead)
                        {
                            npc.timeLeft = 0;
                            if (Main.player[npc.target].Center.X < npc.Center.X)
                            {
                                npc.direction = 1;
                            }
                            else
                            {
                                npc.direction = -1;
                            }
                            npc.ai[19] = 50f;
                        }
                    }
                    // Teleport trigger: ai[2] builds up below whenever the target is out of sight
                    // or more than 320 units off vertically. Once it reaches 300, the NPC has no
                    // vertical speed, and it is not already teleporting (ai[1] below 5), ai[1] = 5
                    // starts the vanish stage and the counters reset.
                    if (!Main.player[npc.target].dead && npc.ai[2] >= 300f && npc.ai[1] < 5f && npc.velocity.Y == 0f)
                    {
                        npc.ai[2] = 0f;
                        npc.ai[0] = 0f;
                        npc.ai[1] = 5f;
                        if (Main.netMode != 1)
                        {
                            npc.TargetClosest(false);
                            Point npcTile = Utils.ToTileCoordinates(npc.Center);
                            Point targetTile = Utils.ToTileCoordinates(Main.player[npc.target].Center);
                            Vector2 toTarget = Main.player[npc.target].Center - npc.Center;
                            // Destination search, done only where netMode is not 1. Up to 100
                            // random tiles are tried, within 10 tiles either side of the target's
                            // tile and up to 10 above it. A candidate is rejected if it is within
                            // 7 tiles of the target, on the NPC's own tile (exclusion 0) or
                            // occupied. Example: target tile (100, 50) gives candidates X 90–110,
                            // Y 40–50; (95, 45) falls inside the 7-tile box, while (92, 45) does
                            // not.
                            int range = 10;
                            int npcExclusion = 0;
                            int targetExclusion = 7;
                            int attempts = 0;
                            bool farAway = false;
                            // Beyond 2000 units the search is skipped by forcing attempts to 100,
                            // which selects the fallback below.
                            if (toTarget.Length() > 2000f)
                            {
                                farAway = true;
                                attempts = 100;
                            }
                            while (!farAway && attempts < 100)
                            {
                                attempts++;
                                int tileX = Main.rand.Next(targetTile.X - range, targetTile.X + range + 1);
                                int tileY = Main.rand.Next(targetTile.Y - range, targetTile.Y + 1);
                                if ((tileY >= targetTile.Y - targetExclusion && tileY <= targetTile.Y + targetExclusion && tileX >= targetTile.X - targetExclusion && tileX <= targetTile.X + targetExclusion)
                                    || (tileY >= npcTile.Y - npcExclusion && tileY <= npcTile.Y + npcExclusion && tileX >= npcTile.X - npcExclusion && tileX <= npcTile.X + npcExclusion)
                                    || Main.tile[tileX, tileY].nactive())
                                {
                                    continue;
                                }
                                int drop = 0;
                                if (Main.tile[tileX, tileY].nactive() && Main.tileSolid[Main.tile[tileX, tileY].type] && !Main.tileSolidTop[Main.tile[tileX, tileY].type])
                                {
                                    drop = 1;
                                }
                                else
                                {
                                    // From the empty tile, scans down at most 150 tiles, never
                                    // past the world's bottom row, for a solid tile that is not
                                    // solid only on top. It then steps back one, so tileY becomes
                                    // the last free tile above that floor. If no floor is found,
                                    // drop ends at 150.
                                    while (drop < 150 && tileY + drop < Main.maxTilesY)
                                    {
                                        int checkY = tileY + drop;
                                        if (Main.tile[tileX, checkY].nactive() && Main.tileSolid[Main.tile[tileX, checkY].type] && !Main.tileSolidTop[Main.tile[tileX, checkY].type])
                                        {
                                            drop--;
                                            break;
                                        }
                                        drop++;
                                    }
                                }
                                tileY += drop;
                                bool valid = true;
                                // A candidate is dropped if its final tile holds lava, or if there
                                // is no clear line between the NPC's and the target's centers.
                                if (valid && Main.tile[tileX, tileY].lava())
                                {
                                    valid = false;
                                }
                                if (valid && !Collision.CanHitLine(npc.Center, 0, 0, Main.player[npc.target].Center, 0, 0))
                                {
                                    valid = false;
                                }
                                if (valid)
                                {
                                    // Stored in pixels as the future Bottom point: tile X × 16 + 8
                                    // is the tile's horizontal middle, and tile Y × 16 + 16 is its
                                    // lower edge. Tile (92, 45) gives (1480, 736).
                                    npc.localAI[1] = tileX * 16 + 8;
                                    npc.localAI[2] = tileY * 16 + 16;
                                    break;
                                }
                            }
                            // Fallback, used when the target was over 2000 away or all 100
                            // attempts ran out: the bottom of the player closest to the NPC.
                            if (attempts >= 100)
                            {
                                Vector2 bottom = Main.player[Player.FindClosest(npc.position, npc.width, npc.height)].Bottom;
                                npc.localAI[1] = bottom.X;
                                npc.localAI[2] = bottom.Y;
                            }
                        }
                    }
                    // These two increments feed the teleport trigger and can both apply, adding 2
                    // per call.
                    if (!Collision.CanHitLine(npc.Center, 0, 0, Main.player[npc.target].Center, 0, 0))
                    {
                        npc.ai[2] += 1f;
                    }
                    if (Math.Abs(npc.Top.Y - Main.player[npc.target].Bottom.Y) > 320f)
                    {
                        npc.ai[2] += 1f;
                    }
                    // Vanish stage: ai[0] counts calls. From 60 the NPC is hidden, and where
                    // netMode is not 1 it moves to the stored destination, with ai[1] becoming 6
                    // in the same call. Where netMode is 1, the stage ends locally at 120 instead.
                    // Dust surrounds the NPC until it hides.
                    if (npc.ai[1] == 5f)
                    {
                        teleporting = true;
                        npc.aiAction = 1;
                        npc.ai[0]++;
                        if (npc.ai[0] >= 60f)
                        {
                            hidden = true;
                        }
                        if (npc.ai[0] >= 60f && Main.netMode != 1)
                        {
                            npc.Bottom = new Vector2(npc.localAI[1], npc.localAI[2]);
                            npc.ai[1] = 6f;
                            npc.ai[0] = 0f;
                            npc.netUpdate = true;
                        }
                        if (Main.netMode == 1 && npc.ai[0] >= 120f)
                        {
                            npc.ai[1] = 6f;
                            npc.ai[0] = 0f;
                        }
                        if (!hidden)
                        {
                            for (int d = 0; d < 10; d++)
                            {
                                int dust = Dust.NewDust(npc.position + Vector2.UnitX * -20f, npc.width + 40, npc.height, 4, npc.velocity.X, npc.velocity.Y, 150, new Color(78, 136, 255, 80), 2f);
                                Main.dust[dust].noGravity = true;
                                Main.dust[dust].velocity *= 0.5f;
                            }
                        }
                    }
                    else if (npc.ai[1] == 6f)
                    {
                        teleporting = true;
                        npc.aiAction = 0;
                        npc.ai[0]++;
                        if (npc.ai[0] >= 30f && Main.netMode != 1)
                        {
                            npc.ai[1] = 0f;
                            npc.ai[0] = 0f;
                            npc.netUpdate = true;
                            npc.TargetClosest(true);
                        }
                        if (Main.netMode == 1 && npc.ai[0] >= 60f)
                        {
                            npc.ai[1] = 0f;
                            npc.ai[0] = 0f;
                            npc.TargetClosest(true);
                        }
                        for (int d = 0; d < 10; d++)
                        {
                            int dust = Dust.NewDust(npc.position + Vector2.UnitX * -20f, npc.width + 40, npc.height, 4, npc.velocity.X, npc.velocity.Y, 150, new Color(78, 136, 255, 80), 2f);
                            Main.dust[dust].noGravity = true;
                            Main.dust[dust].velocity *= 2f;
                        }
                    }
                    // Both are set from hidden on every call, so they switch off again on the
                    // first call after the move, once ai[1] is 6.
                    npc.dontTakeDamage = npc.hide = hidden;
                    // With no vertical speed, horizontal speed shrinks 20% per call and snaps to 0
                    // below 0.1. Unless teleporting, the jump timer ai[0] rises by 2 plus a bonus
                    // for each life threshold passed. Below 10% life these add up to 2 + 1 + 1 + 2
                    // + 3 + 4 = 13 per call, so a −120 wait lasts 10 calls instead of 60.
                    if (npc.velocity.Y == 0f)
                    {
                        npc.velocity.X = npc.velocity.X * 0.8f;
                        if (npc.velocity.X > -0.1 && npc.velocity.X < 0.1)
                        {
                            npc.velocity.X = 0f;
                        }
                        if (!teleporting)
                        {
                            npc.ai[0] += 2f;
                            if (npc.life < npc.lifeMax * 0.8)
                            {
                                npc.ai[0] += 1f;
                            }
                            if (npc.life < npc.lifeMax * 0.6)
                            {
                                npc.ai[0] += 1f;
                            }
                            if (npc.life < npc.lifeMax * 0.4)
                            {
                                npc.ai[0] += 2f;
                            }
                            if (npc.life < npc.lifeMax * 0.2)
                            {
                                npc.ai[0] += 3f;
                            }
                            if (npc.life < npc.lifeMax * 0.1)
                            {
                                npc.ai[0] += 4f;
                            }
                            // A jump fires at 0, and ai[1] counts jumps 0–3. Jumps 0 and 1 go up 8
                            // and across 5, and jump 2 goes up 6 and across 12. Jump 3 goes up 12
                            // and across 6, with a longer −200 wait, after which ai[1] is back at
                            // 0. ai[19] adds to every upward speed.
                            if (npc.ai[0] >= 0f)
                            {
                                npc.netUpdate = true;
                                npc.TargetClosest(true);
                                if (npc.ai[1] == 3f)
                                {
                                    npc.velocity.Y = -12f - npc.ai[19];
                                    npc.velocity.X = npc.velocity.X + 6f * npc.direction;
                                    npc.ai[0] = -200f;
                                    npc.ai[1] = 0f;
                                }
                                else if (npc.ai[1] == 2f)
                                {
                                    npc.velocity.Y = -6f - npc.ai[19];
                                    npc.velocity.X = npc.velocity.X + 12f * npc.direction;
                                    npc.ai[0] = -120f;
                                    npc.ai[1] += 1f;
                                }
                                else
                                {
                                    npc.velocity.Y = -8f - npc.ai[19];
                                    npc.velocity.X = npc.velocity.X + 5f * npc.direction;
                                    npc.ai[0] = -120f;
                                    npc.ai[1] += 1f;
                                }
                            }
                            else if (npc.ai[0] >= -30f)
                            {
                                npc.aiAction = 1;
                            }
                        }
                    }
                    else if (npc.target < 255 && ((npc.direction == 1 && npc.velocity.X < 3f) || (npc.direction == -1 && npc.velocity.X > -3f)))
                    {
                        if ((npc.direction == -1 && npc.velocity.X < 0.1) || (npc.direction == 1 && npc.velocity.X > -0.1))
                        {
                            npc.velocity.X = npc.velocity.X + 0.2f * npc.direction;
                        }
                        else
                        {
                            npc.velocity.X = npc.velocity.X * 0.93f;
                        }
                    }
                    // Trail dust is emitted on every call the hopping block runs.
                    int trailDust = Dust.NewDust(npc.position, npc.width, npc.height, 4, npc.velocity.X, npc.velocity.Y, 255, new Color(0, 80, 255, 80), npc.scale * 1.2f);
                    Main.dust[trailDust].noGravity = true;
                    Main.dust[trailDust].velocity *= 0.5f;
                }
                // The ai[10] cycle advances on every call, even while ai[11] is 0. Below 600 it is
                // normal movement; 600–699 is a stop with ring bursts; 700–879 is a rotating aimed
                // volley; 880–1199 is movement again. At 1200 three heights are chosen, 1201–1499
                // is a shielded barrage, and at 1500 the cycle restarts from 1.
                npc.ai[10]++;
                if (npc.ai[10] < 600f)
                {
                    npc.ai[11] = 1f;
                }
                else if (npc.ai[10] < 700f)
                {
                    // Burst phase: horizontal speed is divided by 1.1 each call, and ai[11] 0
                    // pauses hopping. Every fourth call one of 24 preset offsets, up to 80 units
                    // out and spread around a circle, is picked. Two projectiles spawn, at that
                    // offset and at its mirror, each moving back through the center at offset/40.
                    // Offset (80, 0) spawns one at +80 moving −2 and one at −80 moving +2.
                    npc.velocity.X /= 1.1f;
                    npc.ai[11] = 0f;
                    if (npc.ai[10] % 4f == 0f)
                    {
                        float offsetX = 0f;
                        float offsetY = 0f;
                        switch (Main.rand.Next(0, 24))
                        {
                            case 0:
                                offsetX = 80f;
                                offsetY = 0f;
                                break;
                            case 1:
                                offsetX = 74f;
                                offsetY = 6f;
                                break;
                            case 2:
                                offsetX = 60f;
                                offsetY = 20f;
                                break;
                            case 3:
                                offsetX = 40f;
                                offsetY = 40f;
                                break;
                            case 4:
                                offsetX = 20f;
                                offsetY = 60f;
                                break;
                            case 5:
                                offsetX = 4f;
                                offsetY = 74f;
                                break;
                            case 6:
                                offsetX = 0f;
                                offsetY = 80f;
                                break;
                            case 7:
                                offsetX = -6f;
                                offsetY = 74f;
                                break;
                            case 8:
                                offsetX = -20f;
                                offsetY = 60f;
                                break;
                            case 9:
                                offsetX = -40f;
                                offsetY = 40f;
                                break;
                            case 10:
                                offsetX = -60f;
                                offsetY = 20f;
                                break;
                            case 11:
                                offsetX = -74f;
                                offsetY = 6f;
                                break;
                            case 12:
                                offsetX = -80f;
                                offsetY = 0f;
                                break;
                            case 13:
                                offsetX = -74f;
                                offsetY = -6f;
                                break;
                            case 14:
                                offsetX = -60f;
                                offsetY = -20f;
                                break;
                            case 15:
                                offsetX = -40f;
                                offsetY = -40f;
                                break;
                            case 16:
                                offsetX = -20f;
                                offsetY = -60f;
                                break;
                            case 17:
                                offsetX = -6f;
                                offsetY = -74f;
                                break;
                            case 18:
                                offsetX = 0f;
                                offsetY = -80f;
                                break;
                            case 19:
                                offsetX = 6f;
                                offsetY = -74f;
                                break;
                            case 20:
                                offsetX = 20f;
                                offsetY = -60f;
                                break;
                            case 21:
                                offsetX = 40f;
                                offsetY = -40f;
                                break;
                            case 22:
                                offsetX = 60f;
                                offsetY = -20f;
                                break;
                            case 23:
                                offsetX = 74f;
                                offsetY = -6f;
                                break;
                        }
                        float spawnX = npc.Center.X + offsetX;
                        float spawnY = npc.Center.Y + offsetY;
                        Projectile.NewProjectile(spawnX, spawnY, -offsetX / 40f, -offsetY / 40f, 659, 50, 5f, Main.myPlayer, 0f, 0f);
                        Projectile.NewProjectile(npc.Center.X - offsetX, npc.Center.Y - offsetY, offsetX / 40f, offsetY / 40f, 659, 50, 5f, Main.myPlayer, 0f, 0f);
                    }
                }
                else if (npc.ai[10] < 880f)
                {
                    // Every 15 calls from 705 to 870, the next of 12 aim points about 100 units
                    // out is taken, sweeping from left through up, right and down and back toward
                    // left. 700 is not a multiple of 15, so the first shot falls at 705, and every
                    // firing call matches a case.
                    if (npc.ai[10] % 15f == 0f)
                    {
                        Vector2 aimPoint = new Vector2(0f, 0f);
                        Vector2 center = npc.Center;
                        switch ((int)npc.ai[10])
                        {
                            case 705:
                                aimPoint = new Vector2(center.X + -100f, center.Y + 0f);
                                break;
                            case 720:
                                aimPoint = new Vector2(center.X + -67f, center.Y + -33f);
                                break;
                            case 735:
                                aimPoint = new Vector2(center.X + -33f, center.Y + -67f);
                                break;
                            case 750:
                                aimPoint = new Vector2(center.X + 0f, center.Y + -100f);
                                break;
                            case 765:
                                aimPoint = new Vector2(center.X + 33f, center.Y + -67f);
                                break;
                            case 780:
                                aimPoint = new Vector2(center.X + 67f, center.Y + -33f);
                                break;
                            case 795:
                                aimPoint = new Vector2(center.X + 100f, center.Y + 0f);
                                break;
                            case 810:
                                aimPoint = new Vector2(center.X + 67f, center.Y + 33f);
                                break;
                            case 825:
                                aimPoint = new Vector2(center.X + 33f, center.Y + 67f);
                                break;
                            case 840:
                                aimPoint = new Vector2(center.X + 0f, center.Y + 100f);
                                break;
                            case 855:
                                aimPoint = new Vector2(center.X + -33f, center.Y + 67f);
                                break;
                            case 870:
                                aimPoint = new Vector2(center.X + -67f, center.Y + 33f);
                                break;
                        }
                        // The shot moves from the center toward the aim point at 20 (28 in
                        // expert); at 705 it heads left at 20.
                        float shotSpeed = Main.expertMode ? 1.4f : 1f;
                        Vector2 away = npc.Center - aimPoint;
                        float shotScale = shotSpeed / (float)Math.Sqrt(away.X * away.X + away.Y * away.Y);
                        Vector2 shot = new Vector2(away.X * shotScale, away.Y * shotScale);
                        shot *= 20f;
                        Projectile.NewProjectile(npc.Center.X, npc.Center.Y, -shot.X, -shot.Y, 660, 45, 2f, Main.myPlayer, 0f, 0f);
                    }
                }
                else if (npc.ai[10] < 1200f)
                {
                    // Hopping resumes, and ai[18] is cleared.
                    npc.ai[11] = 1f;
                    npc.ai[18] = 0f;
                }
                else if (npc.ai[10] == 1200f)
                {
                    // Three shot heights are fixed on this one call: ai[20] is 21–44 units above
                    // the center, ai[21] 100–299 above that, and ai[22] 100–199 above ai[21].
                    // Center Y 1000 with rolls 30, 150 and 120 gives 970, 820 and 700.
                    npc.ai[20] = npc.Center.Y - Main.rand.Next(21, 45);
                    npc.ai[21] = npc.ai[20] - Main.rand.Next(100, 300);
                    npc.ai[22] = npc.ai[21] - Main.rand.Next(100, 200);
                }
                else if (npc.ai[10] < 1500f)
                {
                    // Shield phase, 1201–1499: defense is 600, incoming projectiles are reflected,
                    // hopping is paused, and ai[15] and ai[16] are set to 1. Every 8 calls (6 in
                    // expert), three projectiles at speed 25 cross horizontally at the stored
                    // heights. They start 1000 units right, left and right of the target's current
                    // X.
                    npc.defense = 600;
                    npc.reflectingProjectiles = true;
                    npc.velocity.X /= 1.1f;
                    npc.ai[11] = 0f;
                    npc.ai[15] = 1f;
                    npc.ai[16] = 1f;
                    int fireRate = Main.expertMode ? 6 : 8;
                    if (npc.ai[10] % fireRate == 0f)
                    {
                        Projectile.NewProjectile(Main.player[npc.target].Center.X + 1000f, npc.ai[20], -25f, 0f, 435, 30, 2f, Main.myPlayer, 0f, 0f);
                        Projectile.NewProjectile(Main.player[npc.target].Center.X - 1000f, npc.ai[21], 25f, 0f, 435, 30, 2f, Main.myPlayer, 0f, 0f);
                        Projectile.NewProjectile(Main.player[npc.target].Center.X + 1000f, npc.ai[22], -25f, 0f, 435, 30, 2f, Main.myPlayer, 0f, 0f);
                    }
                }
                else
                {
                    // End of the cycle: defense returns to 28 and reflection stops; ai[10]
                    // restarts at 1 rather than 0.
                    npc.defense = 28;
                    npc.reflectingProjectiles = false;
                    npc.ai[15] = 0f;
                    npc.ai[10] = 1f;
                }
            }
            else if (npc.aiStyle == 105)
            {
                // Style 105 keeps its facing flag in ai[11] and its cycle timer in ai[10]: under
                // 600 it dashes, 600–1199 is a slow chase with shots, then the timer resets. ai[9]
                // is 1 while coasting, which freezes the sprite rotation, and ai[1]–ai[3] run the
                // dash as in style 102.
                if (!(npc.target >= 0 && npc.target != 255 && !Main.player[npc.target].dead && Main.player[npc.target].active))
                {
                    npc.TargetClosest(false);
                }
                if (npc.ai[9] == 0f)
                {
                    Vector2 aim = Main.player[npc.target].Center - npc.Center;
                    aim.Normalize();
                    float angle = (float)Math.Atan2(aim.Y, aim.X) + 1.5707964f;
                    float degrees = MathHelper.ToDegrees(angle);
                    if (degrees < 0f || degrees > 180f)
                    {
                        npc.ai[11] = 1f;
                    }
                    else
                    {
                        npc.ai[11] = 0f;
                    }
                    npc.rotation = MathHelper.ToRadians(degrees);
                }
                // With no living target no branch runs, so the NPC keeps its velocity and only the
                // facing update above applies.
                if (!Main.player[npc.target].dead && Main.player[npc.target].active)
                {
                    npc.ai[10]++;
                    if (npc.ai[10] < 600f)
                    {
                        // Each fresh aim also spawns an NPC of type 23, 600 units above the
                        // center, and fires a projectile along the dash at twice the dash speed
                        // (damage 36, owner 255). Fresh aims come once every three dash windows.
                        if (npc.ai[1] == 0f)
                        {
                            NPC.NewNPC((int)npc.Center.X, (int)npc.Center.Y - 600, 23, 0, 0f, 0f, 0f, 0f, 255);
                            npc.ai[9] = 0f;
                            float speed = Main.expertMode ? 11f : 10f;
                            Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                            float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - center.X;
                            float dy = Main.player[npc.target].position.Y + Main.player[npc.target].height / 2 - center.Y;
                            float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                            npc.velocity.X = dx * scale;
                            npc.velocity.Y = dy * scale;
                            Projectile.NewProjectile(npc.Center.X, npc.Center.Y, npc.velocity.X * 2f, npc.velocity.Y * 2f, 258, 36, 1f, 255, 0f, 0f);
                            npc.ai[1] = 1f;
                            npc.netUpdate = true;
                            if (npc.netSpam > 10)
                            {
                                npc.netSpam = 10;
                            }
                        }
                        else if (npc.ai[1] == 1f)
                        {
                            // Coasting freezes the rotation; damping, window length and the
                            // three-window rule match style 102.
                            npc.ai[9] = 1f;
                            npc.ai[2]++;
                            if (npc.ai[2] >= 20f)
                            {
                                npc.velocity *= 0.97f;
                                if (Main.expertMode)
                                {
                                    npc.velocity *= 0.98f;
                                }
                                if (npc.velocity.X > -0.1 && npc.velocity.X < 0.1)
                                {
                                    npc.velocity.X = 0f;
                                }
                                if (npc.velocity.Y > -0.1 && npc.velocity.Y < 0.1)
                                {
                                    npc.velocity.Y = 0f;
                                }
                            }
                            int dashTime = Main.expertMode ? 45 : 30;
                            if (npc.ai[2] >= dashTime)
                            {
                                npc.ai[3] += 1f;
                                npc.ai[2] = 0f;
                                npc.target = 255;
                                if (npc.ai[3] >= 3f)
                                {
                                    npc.ai[1] = 0f;
                                    npc.ai[3] = 0f;
                                }
                                else
                                {
                                    npc.ai[1] = 1f;
                                }
                            }
                        }
                    }
                    else if (npc.ai[10] < 1200f)
                    {
                        npc.ai[9] = 0f;
                        float speed = Main.expertMode ? 2f : 1f;
                        Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                        float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - center.X;
                        float dy = Main.player[npc.target].position.Y + Main.player[npc.target].height / 2 - center.Y;
                        float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                        npc.velocity.X = dx * scale;
                        npc.velocity.Y = dy * scale;
                        if (npc.ai[10] % 5f == 0f)
                        {
                            int projectile = Projectile.NewProjectile(npc.Center.X, npc.Center.Y, npc.velocity.X * 7f, npc.velocity.Y * 7f, 85, 40, 0f, 255, 0f, 0f);
                            Main.projectile[projectile].hostile = true;
                        }
                    }
                    else
                    {
                        npc.ai[10] = 0f;
                    }
                }
            }
            else if (npc.aiStyle == 106)
            {
                // Style 106 picks its behaviour by npc.type, and each type reads its own ai slots.
                // Where direction follows the target's X with two separate tests, an exact tie
                // keeps the old direction.
                if (npc.type == 545)
                {
                    npc.TargetClosest(false);
                    if (npc.position.X < Main.player[npc.target].position.X)
                    {
                        npc.direction = 1;
                    }
                    if (npc.position.X > Main.player[npc.target].position.X)
                    {
                        npc.direction = -1;
                    }
                    // ai[0] runs a 480-call cycle: first 240 calls of rolling toward the target,
                    // then a leap and a dash, restarting early on landing.
                    npc.ai[0]++;
                    if (npc.ai[0] < 240f)
                    {
                        // Rolling: with zero horizontal speed the NPC hops up at 4. Rotation
                        // follows horizontal speed at 2° per unit per call, so speed 4 spins 8°
                        // per call. Speed ramps 0.1 per call toward direction, up to 4.
                        if (npc.velocity.X == 0f)
                        {
                            npc.velocity.Y = -4f;
                        }
                        npc.rotation += MathHelper.ToRadians(npc.velocity.X * 2f);
                        if (npc.velocity.X < 4f && npc.direction == 1)
                        {
                            npc.velocity.X = npc.velocity.X + 0.1f;
                            if (npc.velocity.X > 4f)
                            {
                                npc.velocity.X = 4f;
                            }
                        }
                        else if (npc.velocity.X > -4f && npc.direction == -1)
                        {
                            npc.velocity.X = npc.velocity.X - 0.1f;
                            if (npc.velocity.X < -4f)
                            {
                                npc.velocity.X = -4f;
                            }
                        }
                    }
                    else if (npc.ai[0] < 480f)
                    {
                        // Leap phase: horizontal speed decays 5% per call, and for calls 240–269
                        // the NPC is driven up at 10.
                        npc.velocity.X *= 0.95f;
                        if (npc.ai[0] < 270f)
                        {
                            npc.velocity.Y = -10f;
                        }
                        else if (npc.ai[0] == 290f)
                        {
                            // At exactly 290, a dash toward the target at 8% of the horizontal
                            // distance, capped at 40: 300 units gives 24, while 600 gives 48, cut
                            // to 40.
                            float distance = Vector2.Distance(npc.Center, new Vector2(Main.player[npc.target].Center.X, npc.Center.Y));
                            float dashSpeed = distance * 0.08f;
                            if (dashSpeed > 40f)
                            {
                                dashSpeed = 40f;
                            }
                            if (dashSpeed < -40f)
                            {
                                dashSpeed = -40f;
                            }
                            npc.velocity.X = npc.direction * dashSpeed;
                        }
                        else if (npc.ai[0] > 290f && npc.ai[0] < 479f)
                        {
                            // From 291 to 478 it spins 12° per call and restarts the cycle as soon
                            // as its vertical speed is 0.
                            if (npc.velocity.Y == 0f)
                            {
                                npc.ai[0] = 0f;
                            }
                            npc.rotation += MathHelper.ToRadians(12f);
                        }
                    }
                    else
                    {
                        npc.ai[0] = 0f;
                    }
                }
                else if (npc.type == 546)
                {
                    // Walker: when both speeds are 0 it hops, up 6 and across 1.6. Horizontal
                    // speed is pushed 0.1 per call toward direction and clamped at 1.6; motion the
                    // other way is pushed back, not damped.
                    npc.TargetClosest(false);
                    if (npc.position.X < Main.player[npc.target].position.X)
                    {
                        npc.direction = 1;
                    }
                    if (npc.position.X > Main.player[npc.target].position.X)
                    {
                        npc.direction = -1;
                    }
                    npc.spriteDirection = npc.direction;
                    if (npc.velocity.X == 0f && npc.velocity.Y == 0f)
                    {
                        npc.velocity.Y = -6f;
                        npc.velocity.X = 1.6f * npc.direction;
                    }
                    if (npc.velocity.X < 1.6f && npc.direction == 1)
                    {
                        npc.velocity.X = npc.velocity.X + 0.1f;
                        if (npc.velocity.X > 1.6f)
                        {
                            npc.velocity.X = 1.6f;
                        }
                    }
                    else if (npc.velocity.X > -1.6f && npc.direction == -1)
                    {
                        npc.velocity.X = npc.velocity.X - 0.1f;
                        if (npc.velocity.X < -1.6f)
                        {
                            npc.velocity.X = -1.6f;
                        }
                    }
                }
                else if (npc.type == 547)
                {
                    // Once below half life, ai[12] latches and damage, defense and their stored
                    // base values each rise by 10.
                    if (npc.life < npc.lifeMax / 2 && npc.ai[12] == 0f)
                    {
                        npc.ai[12] = 1f;
                        npc.damage += 10;
                        npc.defense += 10;
                        npc.defDamage += 10;
                        npc.defDefense += 10;
                    }
                    npc.TargetClosest(false);
                    if (npc.position.X < Main.player[npc.target].position.X)
                    {
                        npc.direction = 1;
                    }
                    if (npc.position.X > Main.player[npc.target].position.X)
                    {
                        npc.direction = -1;
                    }
                    npc.spriteDirection = npc.direction;
                    // Hovering lasts until the NPC is within 50 units of the target horizontally
                    // and at least 20 above it, and never runs during a dive (ai[14] 1). The hover
                    // speed ai[6] ramps 0.1 per call up to 4, so full speed takes 40 calls.
                    if ((npc.Center.X > Main.player[npc.target].Center.X + 50f || npc.Center.X < Main.player[npc.target].Center.X - 50f || npc.Center.Y > Main.player[npc.target].Center.Y - 20f) && npc.ai[14] == 0f)
                    {
                        npc.ai[4] = 0f;
                        if (npc.ai[6] < 4f)
                        {
                            npc.ai[6] += 0.1f;
                        }
                        // The hover aims at the target shifted by ai[10] horizontally (−60 to 60)
                        // and ai[11] upward (270–389). The offset is re-rolled whenever ai[0] is a
                        // multiple of 15; ai[0] advances only in the dive, which ends by resetting
                        // it to 0. When ai[0] is exactly 180, the fixed offset (0, 330) is used
                        // instead.
                        if (npc.ai[0] == 180f)
                        {
                            npc.ai[10] = 0f;
                            npc.ai[11] = 330f;
                        }
                        else if (npc.ai[0] % 15f == 0f)
                        {
                            npc.ai[10] = Main.rand.Next(-60, 61);
                            npc.ai[11] = Main.rand.Next(270, 390);
                        }
                        Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                        float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - npc.ai[10] - center.X;
                        float dy = Main.player[npc.target].position.Y + Main.player[npc.target].height / 2 - npc.ai[11] - center.Y;
                        float scale = npc.ai[6] / (float)Math.Sqrt(dx * dx + dy * dy);
                        npc.velocity.X = dx * scale;
                        npc.velocity.Y = dy * scale;
                    }
                    else
                    {
                        // The dive runs 240 calls and cannot be cut short. Calls 1–119 fall,
                        // gaining 0.6 per call up to 16, with horizontal speed decaying 4% and
                        // ai[4] set to 1. Calls 120–239 climb, losing 0.4 per call down to −3,
                        // with no horizontal motion. Then ai[14] and ai[0] reset, and ai[6] was
                        // zeroed so the next hover ramps up from rest.
                        npc.ai[14] = 1f;
                        npc.ai[0]++;
                        if (npc.ai[0] < 120f)
                        {
                            npc.ai[6] = 0f;
                            npc.velocity.X *= 0.96f;
                            npc.ai[4] = 1f;
                            if (npc.velocity.Y < 16f)
                            {
                                npc.velocity.Y += 0.6f;
                            }
                            if (npc.velocity.Y >= 16f)
                            {
                                npc.velocity.Y = 16f;
                            }
                        }
                        else if (npc.ai[0] < 240f)
                        {
                            npc.velocity.X = 0f;
                            npc.ai[4] = 0f;
                            if (npc.velocity.Y > -3f)
                            {
                                npc.velocity.Y -= 0.4f;
                            }
                            else
                            {
                                npc.velocity.Y = -3f;
                            }
                        }
                        else
                        {
                            npc.ai[14] = 0f;
                            npc.ai[0] = 0f;
                        }
                    }
                }
                else if (npc.type == 548)
                {
                    npc.TargetClosest(false);
                    if (npc.position.X < Main.player[npc.target].position.X)
                    {
                        npc.direction = 1;
                    }
                    if (npc.position.X > Main.player[npc.target].position.X)
                    {
                        npc.direction = -1;
                    }
                    npc.spriteDirection = npc.direction;
                    // A 600-call cycle: calls 1–239 walk as type 546 does, with ai[1] 0. Calls
                    // 240–599 slow 7% per call with ai[1] 1, firing an aimed shot at speed 4 every
                    // 120 calls (80 in expert): three shots at 240, 360 and 480, or five in
                    // expert. Then the cycle resets.
                    npc.ai[0]++;
                    if (npc.ai[0] < 240f)
                    {
                        npc.ai[1] = 0f;
                        if (npc.velocity.X == 0f && npc.velocity.Y == 0f)
                        {
                            npc.velocity.Y = -6f;
                            npc.velocity.X = 1.6f * npc.direction;
                        }
                        if (npc.velocity.X < 1.6f && npc.direction == 1)
                        {
                            npc.velocity.X = npc.velocity.X + 0.1f;
                            if (npc.velocity.X > 1.6f)
                            {
                                npc.velocity.X = 1.6f;
                            }
                        }
                        else if (npc.velocity.X > -1.6f && npc.direction == -1)
                        {
                            npc.velocity.X = npc.velocity.X - 0.1f;
                            if (npc.velocity.X < -1.6f)
                            {
                                npc.velocity.X = -1.6f;
                            }
                        }
                    }
                    else if (npc.ai[0] < 600f)
                    {
                        npc.velocity.X *= 0.93f;
                        npc.ai[1] = 1f;
                        int fireRate = Main.expertMode ? 80 : 120;
                        if (npc.ai[0] % fireRate == 0f)
                        {
                            Vector2 away = npc.Center - Main.player[npc.target].Center;
                            float shotScale = 1f / (float)Math.Sqrt(away.X * away.X + away.Y * away.Y);
                            Vector2 shot = new Vector2(away.X * shotScale, away.Y * shotScale);
                            shot *= 4f;
                            Projectile.NewProjectile(npc.Center.X, npc.Center.Y, -shot.X, -shot.Y, 680, 20, 3f, 255, 0f, 0f);
                        }
                    }
                    else
                    {
                        npc.ai[0] = 0f;
                    }
                }
                else if (npc.type == 549 || npc.type == 550)
                {
                    npc.TargetClosest(false);
                    if (npc.position.X < Main.player[npc.target].position.X)
                    {
                        npc.direction = 1;
                    }
                    if (npc.position.X > Main.player[npc.target].position.X)
                    {
                        npc.direction = -1;
                    }
                    npc.spriteDirection = npc.direction;
                    // An 800-call cycle shared by both types: calls 1–479 walk as type 546 does,
                    // calls 480–799 run the type's attack, then a reset.
                    npc.ai[0]++;
                    if (npc.ai[0] < 480f)
                    {
                        npc.ai[1] = 0f;
                        if (npc.velocity.X == 0f && npc.velocity.Y == 0f)
                        {
                            npc.velocity.Y = -6f;
                            npc.velocity.X = 1.6f * npc.direction;
                        }
                        if (npc.velocity.X < 1.6f && npc.direction == 1)
                        {
                            npc.velocity.X = npc.velocity.X + 0.1f;
                            if (npc.velocity.X > 1.6f)
                            {
                                npc.velocity.X = 1.6f;
                            }
                        }
                        else if (npc.velocity.X > -1.6f && npc.direction == -1)
                        {
                            npc.velocity.X = npc.velocity.X - 0.1f;
                            if (npc.velocity.X < -1.6f)
                            {
                                npc.velocity.X = -1.6f;
                            }
                        }
                    }
                    else if (npc.ai[0] < 800f)
                    {
                        // Type 549: defense becomes 35. From 480 to 540 it spawns a projectile at
                        // its top-left position every 10 calls, seven in all, passing its whoAmI
                        // as the second ai value. After 580, ai[1] 2 marks a charge that hops up
                        // 12 if fully stopped and pushes horizontal speed 0.5 per call toward
                        // direction until it reaches 8.
                        if (npc.type == 549)
                        {
                            npc.defense = 35;
                            if (npc.velocity.X > 0f || npc.velocity.X < 0f)
                            {
                                npc.velocity.X *= 0.96f;
                            }
                            if (npc.ai[0] % 10f == 0f && npc.ai[0] < 541f)
                            {
                                npc.ai[1] = 1f;
                                Projectile.NewProjectile(npc.position.X, npc.position.Y, 0f, 0f, 681, 35, 5f, Main.myPlayer, 0f, npc.whoAmI);
                            }
                            if (npc.ai[0] > 580f)
                            {
                                npc.ai[1] = 2f;
                                if (npc.velocity.X == 0f && npc.velocity.Y == 0f)
                                {
                                    npc.velocity.Y = -12f;
                                    npc.velocity.X = 1.6f * npc.direction;
                                }
                                if (npc.velocity.X < 8f && npc.direction == 1)
                                {
                                    npc.velocity.X += 0.5f;
                                }
                                else if (npc.velocity.X > -8f && npc.direction == -1)
                                {
                                    npc.velocity.X -= 0.5f;
                                }
                            }
                        }
                        else
                        {
                            // Type 550: ai[1] is 3. Every 40 calls, eight times per attack phase,
                            // one of three projectile types chosen at random flies toward the
                            // target at 8, starting from the NPC's top-left position.
                            npc.ai[1] = 3f;
                            if (npc.ai[0] % 40f == 0f)
                            {
                                int projectileType = Utils.SelectRandom<int>(Main.rand, new int[] { 682, 683, 684 });
                                Vector2 away = npc.Center - Main.player[npc.target].Center;
                                float shotScale = 1f / (float)Math.Sqrt(away.X * away.X + away.Y * away.Y);
                                Vector2 shot = new Vector2(away.X * shotScale, away.Y * shotScale);
                                shot *= 8f;
                                Projectile.NewProjectile(npc.position.X, npc.position.Y, -shot.X, -shot.Y, projectileType, 25, 2f, Main.myPlayer, 0f, 0f);
                            }
                        }
                    }
                    else
                    {
                        npc.ai[0] = 0f;
                    }
                }
                else if (npc.type == 551)
                {
                    // On the first call one projectile is spawned with this NPC's whoAmI as its
                    // second ai value. ai[0] is then set to 69, so the spawn never repeats.
                    if (npc.ai[0] == 0f)
                    {
                        Projectile.NewProjectile(npc.Center.X, npc.Center.Y, 0f, 0f, 685, 0, 0f, Main.myPlayer, 0f, npc.whoAmI);
                        npc.ai[0] = 69f;
                    }
                    // While ai[12] is below 900 the NPC hunts; after that it only drifts upward,
                    // gaining 0.05 per call.
                    npc.ai[12]++;
                    if (npc.ai[12] < 900f)
                    {
                        // On every hunting call, each other NPC slot of type 551 is deactivated.
                        for (int other = 0; other < Main.npc.Length; other++)
                        {
                            if (Main.npc[other].type == 551 && Main.npc[other] != npc)
                            {
                                Main.npc[other].active = false;
                            }
                        }
                        npc.TargetClosest(false);
                        Player player = Main.player[npc.target];
                        // Direction has a 20-unit dead zone around the target's X, inside which it
                        // is 0.
                        if (npc.position.X < player.position.X - 20f)
                        {
                            npc.direction = 1;
                        }
                        else if (npc.position.X > player.position.X + 20f)
                        {
                            npc.direction = -1;
                        }
                        else
                        {
                            npc.direction = 0;
                        }
                        // Tilt follows direction at 0.3° per call and is limited to 15° either
                        // way, so reaching the limit from level takes 50 calls. With direction 0
                        // the tilt eases back by 0.3° per call and snaps to 0 once within 1°.
                        if (npc.direction == -1)
                        {
                            npc.rotation -= MathHelper.ToRadians(0.3f);
                            if (npc.rotation < MathHelper.ToRadians(-15f) && npc.rotation > MathHelper.ToRadians(-345f))
                            {
                                npc.rotation = MathHelper.ToRadians(-15f);
                            }
                        }
                        else if (npc.direction == 1)
                        {
                            npc.rotation += MathHelper.ToRadians(0.3f);
                            if (npc.rotation > MathHelper.ToRadians(15f) && npc.rotation < MathHelper.ToRadians(345f))
                            {
                                npc.rotation = MathHelper.ToRadians(15f);
                            }
                        }
                        else if (npc.direction == 0)
                        {
                            if (npc.rotation > 0f)
                            {
                                npc.rotation -= MathHelper.ToRadians(0.3f);
                            }
                            if (npc.rotation < 0f)
                            {
                                npc.rotation += MathHelper.ToRadians(0.3f);
                            }
                            if (npc.rotation > MathHelper.ToRadians(-1f) && npc.rotation < MathHelper.ToRadians(1f))
                            {
                                npc.rotation = 0f;
                            }
                        }
                        // Steers toward a point 200 units above the target. The desired velocity
                        // is the unit direction times 6, and each axis moves 0.06 per call toward
                        // it. This doubles to 0.12 when the current velocity points the other way,
                        // so X at −2 against a desired +4 grows 0.12 per call until it turns
                        // positive.
                        float speed = 6f;
                        float acceleration = 0.06f;
                        Vector2 center = new Vector2(npc.position.X + npc.width * 0.5f, npc.position.Y + npc.height * 0.5f);
                        float dx = Main.player[npc.target].position.X + Main.player[npc.target].width / 2 - center.X;
                        float dy = Main.player[npc.target].position.Y + Main.player[npc.target].height / 2 - 200f - center.Y;
                        float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                        dx *= scale;
                        dy *= scale;
                        if (npc.velocity.X < dx)
                        {
                            npc.velocity.X += acceleration;
                            if (npc.velocity.X < 0f && dx > 0f)
                            {
                                npc.velocity.X += acceleration;
                            }
                        }
                        else if (npc.velocity.X > dx)
                        {
                            npc.velocity.X -= acceleration;
                            if (npc.velocity.X > 0f && dx < 0f)
                            {
                                npc.velocity.X -= acceleration;
                            }
                        }
                        if (npc.velocity.Y < dy)
                        {
                            npc.velocity.Y += acceleration;
                            if (npc.velocity.Y < 0f && dy > 0f)
                            {
                                npc.velocity.Y += acceleration;
                            }
                        }
                        else if (npc.velocity.Y > dy)
                        {
                            npc.velocity.Y -= acceleration;
                            if (npc.velocity.Y > 0f && dy < 0f)
                            {
                                npc.velocity.Y -= acceleration;
                            }
                        }
                    }
                    else
                    {
                        // Past the hunting window the NPC only rises.
                        npc.velocity.Y -= 0.05f;
                    }
                }
                else if (npc.type == 552)
                {
                    // Seeks a point 200 units below the target at speed 6, turning its sprite to
                    // its velocity and steering at 0.09 per call with the same doubling rule as
                    // type 551.
                    npc.TargetClosest(false);
                    Player player = Main.player[npc.target];
                    if (npc.position.X < player.position.X)
                    {
                        npc.direction = 1;
                    }
                    if (npc.position.X > player.position.X)
                    {
                        npc.direction = -1;
                    }
                    npc.spriteDirection = npc.direction;
                    // Coming within 5 units of the target's X starts the dive. The check repeats
                    // every call, so a dive that ends there starts another at once.
                    if (npc.Center.X > player.Center.X - 5f && npc.Center.X < player.Center.X + 5f)
                    {
                        npc.ai[0] = 1f;
                    }
                    if (npc.ai[0] == 0f)
                    {
                        npc.rotation = (float)Math.Atan2(npc.velocity.Y, npc.velocity.X);
                        float speed = 6f;
                        float acceleration = 0.09f;
                        Vector2 center = npc.Center;
                        float dx = player.Center.X - center.X;
                        float dy = player.Center.Y + 200f - center.Y;
                        float scale = speed / (float)Math.Sqrt(dx * dx + dy * dy);
                        dx *= scale;
                        dy *= scale;
                        if (npc.velocity.X < dx)
                        {
                            npc.velocity.X += acceleration;
                            if (npc.velocity.X < 0f && dx > 0f)
                            {
                                npc.velocity.X += acceleration;
                            }
                        }
                        else if (npc.velocity.X > dx)
                        {
                            npc.velocity.X -= acceleration;
                            if (npc.velocity.X > 0f && dx < 0f)
                            {
                                npc.velocity.X -= acceleration;
                            }
                        }
                        if (npc.velocity.Y < dy)
                        {
                            npc.velocity.Y += acceleration;
                            if (npc.velocity.Y < 0f && dy > 0f)
                            {
                                npc.velocity.Y += acceleration;
                            }
                        }
                        else if (npc.velocity.Y > dy)
                        {
                            npc.velocity.Y -= acceleration;
                            if (npc.velocity.Y > 0f && dy < 0f)
                            {
                                npc.velocity.Y -= acceleration;
                            }
                        }
                    }
                    else if (npc.ai[0] == 1f)
                    {
                        // ai[1] runs a 360-call dive. For 180 calls horizontal speed decays 5% and
                        // the NPC rises, gaining 0.05 upward per call. For the next 180 it falls,
                        // gaining 0.2 per call once moving down and 0.05 before that. Then both
                        // slots reset and seeking resumes.
                        npc.ai[1]++;
                        if (npc.ai[1] < 180f)
                        {
                            npc.velocity.X *= 0.95f;
                            npc.velocity.Y -= 0.05f;
                        }
                        else if (npc.ai[1] < 360f)
                        {
                            if (npc.velocity.Y > 0f)
                            {
                                npc.velocity.Y += 0.2f;
                            }
                            else
                            {
                                npc.velocity.Y += 0.05f;
                            }
                        }
                        else
                        {
                            npc.ai[0] = 0f;
                            npc.ai[1] = 0f;
                        }
                    }
                }
            }
        }
    }
}
