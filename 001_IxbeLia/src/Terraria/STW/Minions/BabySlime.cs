/*
 * Gives the baby slime minion its stats and its per-tick AI. The constructor fills the inherited
 * STWMinion stat fields. BabySlimeAI receives the projectile each tick and branches on
 * minion.ai[0]. Nonzero is a flying mode that ignores tiles and steers toward a point behind the
 * owner. Zero is a ground mode with gravity that walks, jumps at and touches enemies. Across
 * calls, ai[1] is a countdown that blocks targeting and the snap check, and localAI[0] is a
 * post-attack timer that widens the snap distance. UpdateFrames runs at the end of every call.
 */
using System;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.STW;
using Terraria.ID;
using Terraria.STW.Buffs;

namespace Terraria.STW.Minions
{
    public class BabySlime : STWMinion
    {
        public BabySlime()
        {
            MinionID = STWMinionID.BabySlime;
            ProjID = ProjectileID.BabySlime;
            SummonLvl = 1;
            BaseDamage = 5;
            BaseTime = 60;
            ExperienceYield = 50;
        }

        /// <summary>
        /// Always returns true. The first step picks a resting spot: moveLeft and moveRight are set
        /// from the owner's position and may be overridden later by targeting in ground mode.
        /// </summary>
        public static bool BabySlimeAI(Projectile minion)
        {
            bool moveLeft = false;
            bool moveRight = false;
            int margin = 10;
            int slotOffset = 40 * (minion.minionPos + 1) * Main.player[minion.owner].direction;
            // The minion rests in a 20 px window behind the owner's facing side. Example: owner
            // centre x 1000, direction 1, minionPos 0 gives slotOffset 40. The minion moves left
            // when its centre is past 970 and right when it is below 950.
            if (Main.player[minion.owner].position.X + (float)(Main.player[minion.owner].width / 2) < minion.position.X + (float)(minion.width / 2) - (float)margin + (float)slotOffset)
            {
                moveLeft = true;
            }
            else if (Main.player[minion.owner].position.X + (float)(Main.player[minion.owner].width / 2) > minion.position.X + (float)(minion.width / 2) + (float)margin + (float)slotOffset)
            {
                moveRight = true;
            }
            // The snap check runs only while the ai[1] countdown is zero. Example: minionPos 2
            // gives 500 + 80 = 580, or 1180 during the 60 ticks after an attack.
            if (minion.ai[1] == 0f)
            {
                int snapDistance = 500;
                snapDistance += 40 * minion.minionPos;
                if (minion.localAI[0] > 0f)
                {
                    snapDistance += 600;
                }
                STWMinion.SnapToOwner(minion, snapDistance);
            }
            if (minion.ai[0] != 0f)
            {
                float acceleration = 0.2f;
                int landDistance = 200;
                // Flying mode passes through tiles. The flight target is the owner's centre
                // shifted 40 px behind the facing direction.
                minion.tileCollide = false;
                Vector2 center = new Vector2(minion.position.X + (float)minion.width * 0.5f, minion.position.Y + (float)minion.height * 0.5f);
                float toOwnerX = (float)(Main.player[minion.owner].position.X + Main.player[minion.owner].width / 2) - center.X;
                toOwnerX -= (float)(40 * Main.player[minion.owner].direction);
                float targetRange = 700f;
                bool foundTarget = false;
                int targetIndex = -1;
                // Distance here is Manhattan and measured from the owner, not the minion. The
                // first NPC within 700 ends the search even without line of sight. targetIndex is
                // set only when the minion can see that NPC.
                for (int i = 0; i < 200; i++)
                {
                    if (Main.npc[i].CanBeChasedBy(minion, false))
                    {
                        float npcX = Main.npc[i].position.X + (float)(Main.npc[i].width / 2);
                        float npcY = Main.npc[i].position.Y + (float)(Main.npc[i].height / 2);
                        float ownerToNpc = Math.Abs((float)(Main.player[minion.owner].position.X + (float)(Main.player[minion.owner].width / 2) - npcX)) + Math.Abs((float)(Main.player[minion.owner].position.Y + (float)(Main.player[minion.owner].height / 2) - npcY));
                        if (ownerToNpc < targetRange)
                        {
                            if (Collision.CanHit(minion.position, minion.width, minion.height, Main.npc[i].position, Main.npc[i].width, Main.npc[i].height))
                            {
                                targetIndex = i;
                            }
                            foundTarget = true;
                            break;
                        }
                    }
                }
                if (!foundTarget)
                {
                    // With no enemy near the owner, each minion aims a further 40 px per slot
                    // behind, so several slimes spread out.
                    toOwnerX -= (float)(40 * minion.minionPos * Main.player[minion.owner].direction);
                }
                // A visible enemy near the owner switches the minion straight back to ground mode.
                if (foundTarget && targetIndex >= 0)
                {
                    minion.ai[0] = 0f;
                }
                float toOwnerY = (float)(Main.player[minion.owner].position.Y + (float)(Main.player[minion.owner].height / 2) - center.Y);
                float distance = (float)Math.Sqrt((double)(toOwnerX * toOwnerX + toOwnerY * toOwnerY));
                float speed = 10f;
                // Lands only when all four hold: within 200 px of the flight target, the owner not
                // moving vertically, the minion's bottom no lower than the owner's, and the minion
                // not overlapping solid tiles. Upward speed is then capped at 6.
                if (!(!(distance < (float)landDistance) || Main.player[minion.owner].velocity.Y != 0f || minion.position.Y + (float)minion.height > Main.player[minion.owner].position.Y + (float)Main.player[minion.owner].height || Collision.SolidCollision(minion.position, minion.width, minion.height)))
                {
                    minion.ai[0] = 0f;
                    if (minion.velocity.Y < -6f)
                    {
                        minion.velocity.Y = -6f;
                    }
                }
                // Within 60 px the current velocity becomes the target, so the minion coasts
                // instead of jittering around the point.
                if (distance < 60f)
                {
                    toOwnerX = minion.velocity.X;
                    toOwnerY = minion.velocity.Y;
                }
                else
                {
                    // Scales the offset to length 10. Example: offset (300, 400) has distance 500,
                    // factor 0.02, giving a desired velocity of (6, 8).
                    distance = speed / distance;
                    toOwnerX *= distance;
                    toOwnerY *= distance;
                }
                if (minion.velocity.X < toOwnerX)
                {
                    // Steps 0.2 per tick toward the desired velocity. While the sign is still
                    // opposite, a further 0.3 is added, so reversing uses 0.5 per tick.
                    minion.velocity.X = minion.velocity.X + acceleration;
                    if (minion.velocity.X < 0f)
                    {
                        minion.velocity.X = minion.velocity.X + acceleration * 1.5f;
                    }
                }
                if (minion.velocity.X > toOwnerX)
                {
                    minion.velocity.X = minion.velocity.X - acceleration;
                    if (minion.velocity.X > 0f)
                    {
                        minion.velocity.X = minion.velocity.X - acceleration * 1.5f;
                    }
                }
                if (minion.velocity.Y < toOwnerY)
                {
                    minion.velocity.Y = minion.velocity.Y + acceleration;
                    if (minion.velocity.Y < 0f)
                    {
                        minion.velocity.Y = minion.velocity.Y + acceleration * 1.5f;
                    }
                }
                if (minion.velocity.Y > toOwnerY)
                {
                    minion.velocity.Y = minion.velocity.Y - acceleration;
                    if (minion.velocity.Y > 0f)
                    {
                        minion.velocity.Y = minion.velocity.Y - acceleration * 1.5f;
                    }
                }
            }
            else
            {
                Gravity(minion);
                minion.tileCollide = true;
                bool hasTarget = false;
                Vector2 toTarget = Vector2.Zero;
                int slotDistance = 40 * minion.minionPos;
                int attackTime = 60;
                // localAI[0] counts down to 0 after each attack (it is reset to 60 below). It only
                // affects the snap distance above.
                minion.localAI[0] -= 1f;
                if (minion.localAI[0] < 0f)
                {
                    minion.localAI[0] = 0f;
                }
                // While ai[1] is positive no targeting happens this tick, but the walking step
                // below still runs.
                if (minion.ai[1] > 0f)
                {
                    minion.ai[1] -= 1f;
                }
                else
                {
                    // Finds the closest enemy in line of sight (chaseIndex). Until one is found,
                    // it also tracks the closest enemy without line of sight in closestDistance.
                    // targetDistance shrinks only on visible hits, so a later unseen NPC cannot
                    // replace a chosen one.
                    float targetX = minion.position.X;
                    float targetY = minion.position.Y;
                    float targetDistance = 100000f;
                    float closestDistance = targetDistance;
                    int chaseIndex = -1;
                    for (int j = 0; j < 200; j++)
                    {
                        if (Main.npc[j].CanBeChasedBy(minion, false))
                        {
                            float centerX = Main.npc[j].position.X + (float)(Main.npc[j].width / 2);
                            float centerY = Main.npc[j].position.Y + (float)(Main.npc[j].height / 2);
                            float minionToNpc = Math.Abs(minion.position.X + (float)(minion.width / 2) - centerX) + Math.Abs(minion.position.Y + (float)(minion.height / 2) - centerY);
                            if (minionToNpc < targetDistance)
                            {
                                if (chaseIndex == -1 && minionToNpc <= closestDistance)
                                {
                                    closestDistance = minionToNpc;
                                    targetX = centerX;
                                    targetY = centerY;
                                }
                                if (Collision.CanHit(minion.position, minion.width, minion.height, Main.npc[j].position, Main.npc[j].width, Main.npc[j].height))
                                {
                                    targetDistance = minionToNpc;
                                    targetX = centerX;
                                    targetY = centerY;
                                    chaseIndex = j;
                                }
                            }
                        }
                    }
                    // With no visible enemy, the nearest unseen one becomes the distance used for
                    // walking toward it.
                    if (chaseIndex == -1 && closestDistance < targetDistance)
                    {
                        targetDistance = closestDistance;
                    }
                    if (chaseIndex >= 0)
                    {
                        hasTarget = true;
                        toTarget = new Vector2(targetX, targetY) - minion.Center;
                    }
                    float sightRange = 300f;
                    // Below the world surface, 16 px per tile, the unseen-enemy range drops from
                    // 300 to 150 px, plus 40 px per slot.
                    if ((double)minion.position.Y > Main.worldSurface * 16.0)
                    {
                        sightRange = 150f;
                    }
                    // Example: minionPos 2 above the surface walks toward an unseen enemy within
                    // 380 px. A 5 px dead zone prevents flip-flopping.
                    if (targetDistance < sightRange + slotDistance && chaseIndex == -1)
                    {
                        float dx = targetX - (minion.position.X + (float)(minion.width / 2));
                        if (dx < -5f)
                        {
                            moveLeft = true;
                            moveRight = false;
                        }
                        else if (dx > 5f)
                        {
                            moveRight = true;
                            moveLeft = false;
                        }
                    }
                    bool stopAttacking = false;
                    // Contact damage (friendly) is on only while chasing a visible enemy within
                    // 800 px plus the slot distance. Each such tick restarts the 60-tick
                    // localAI[0] timer.
                    if (chaseIndex >= 0 && targetDistance < 800f + slotDistance)
                    {
                        minion.friendly = true;
                        minion.localAI[0] = attackTime;
                        float dxTarget = targetX - (minion.position.X + (float)(minion.width / 2));
                        if (dxTarget < -10f)
                        {
                            moveLeft = true;
                            moveRight = false;
                        }
                        else if (dxTarget > 10f)
                        {
                            moveRight = true;
                            moveLeft = false;
                        }
                        // Jumps only when standing (vertical speed 0), with the target more than
                        // 100 px above and within 50 px horizontally. Example: 150 px above gives
                        // -13. At 380 px or more no jump is made.
                        if (targetY < minion.Center.Y - 100f && dxTarget > -50f && dxTarget < 50f && minion.velocity.Y == 0f)
                        {
                            float heightAbove = Math.Abs(targetY - minion.Center.Y);
                            if (heightAbove < 120f)
                            {
                                minion.velocity.Y = -10f;
                            }
                            else if (heightAbove < 210f)
                            {
                                minion.velocity.Y = -13f;
                            }
                            else if (heightAbove < 270f)
                            {
                                minion.velocity.Y = -15f;
                            }
                            else if (heightAbove < 310f)
                            {
                                minion.velocity.Y = -17f;
                            }
                            else if (heightAbove < 380f)
                            {
                                minion.velocity.Y = -18f;
                            }
                        }
                        if (stopAttacking)
                        {
                            minion.friendly = false;
                            if (minion.velocity.X < 0f)
                            {
                                moveLeft = true;
                            }
                            else if (minion.velocity.X > 0f)
                            {
                                moveRight = true;
                            }
                        }
                    }
                    else
                    {
                        minion.friendly = false;
                    }
                }
                // Walks the way chosen above, at WalkAround's default pace.
                if (moveLeft)
                {
                    minion.velocity.X = Math.Max(minion.velocity.X - 0.08f, -6.5f);
                }
                else if (moveRight)
                {
                    minion.velocity.X = Math.Min(minion.velocity.X + 0.08f, 6.5f);
                }
                else
                {
                    // With no direction chosen, speed decays by 10% per tick, for example 5 → 4.5
                    // → 4.05.
                    minion.velocity.X = minion.velocity.X * 0.9f;
                }
            }
            UpdateFrames(minion);
            return true;
        }

        /// <summary>
        /// Walking frames are 2–5, advancing every 7 ticks. Any frame outside that range, including
        /// the step past 5, resets to 2.
        /// </summary>
        public static void UpdateFrames(Projectile minion)
        {
            minion.frameCounter++;
            if (minion.frameCounter > 6)
            {
                minion.frame++;
                minion.frameCounter = 0;
            }
            if (minion.frame < 2 || minion.frame > 5)
            {
                minion.frame = 2;
            }
            // Tilts with horizontal speed, for example 6.5 → 0.65 rad. Between -0.5 and 0.5 the
            // sprite keeps its last facing.
            minion.rotation = minion.velocity.X * 0.1f;
            if (minion.velocity.X > 0.5)
            {
                minion.spriteDirection = -1;
                return;
            }
            if (minion.velocity.X < -0.5)
            {
                minion.spriteDirection = 1;
            }
        }
    }
}
