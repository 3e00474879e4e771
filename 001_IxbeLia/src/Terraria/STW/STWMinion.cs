/*
 * Defines minion stats and the shared movement routines that minion AI code calls on a summoned
 * Projectile. GetMinion builds the subclass that matches an STWMinionID and scales its stats.
 * MinionAI routes a projectile to the subclass AI routine chosen by its projectile type. The
 * static helpers share ai[0] as a mode flag: SnapToOwner teleports a stray minion or sets ai[0] to
 * 1 (flying follow), FollowOwner flies toward the owner and sets ai[0] back to 0 once it can land,
 * and WalkAround handles ground movement with tile collision, step-up and jumps.
 */
using Terraria;
using Terraria.ID;
using System;
using Microsoft.Xna.Framework;
using Terraria.STW.Minions;

namespace Terraria.STW
{
    public class STWMinion
    {
        public STWMinionID MinionID;			// Identification of the minion

        public int ProjID;          // ID of the projectile that spawns the minion

        public int SummonLvl;		//Requied summoning lvl

        public int BaseDamage, 		// Base damage of the minion
                   BaseTime,		// For how much time does it stay alive
                   BaseKB, 			// Base knockback
                   ExperienceYield;	// Sumoning exp that player recieves from killing the minion

        public int whoAmI;
        /// <summary>
        /// Set in ScaleMinion as BaseTime * 60, so BaseTime counts seconds and TimeLeft counts game
        /// updates at Terraria's 60 per second.
        /// </summary>
        public int TimeLeft;        // Time remaining till minion dies

        /// <summary>
        /// Only BabySlime and Golem create an instance; any other id leaves minion null, so the
        /// ScaleMinion call below throws a NullReferenceException.
        /// </summary>
        public static STWMinion GetMinion(STWMinionID id, float scale = 1f)
        {
            STWMinion minion = null;

            switch (id)
            {
                case STWMinionID.BabySlime:
                    minion = new BabySlime();
                    break;
                case STWMinionID.Golem:
                    minion = new Golem();
                    break;
            }

            // Scaling runs after the subclass constructor, so it acts on the subclass's base stats
            // and also starts TimeLeft from the scaled BaseTime.
            minion.ScaleMinion(scale);

            return minion;
        }

        /// <summary>
        /// Routes by projectile type, not by STWMinionID: the Golem minion runs on the Hornet
        /// projectile type. Unmatched types return false without running any AI.
        /// </summary>
        public static bool MinionAI(Projectile minion)      // NOTE: IS NOT TO BE CALLED BY ITSELF; INSTEAD USED FOR THE STWMINION.AI CHECK
        {
            switch (minion.type)
            {
                case ProjectileID.BabySlime:
                    return BabySlime.BabySlimeAI(minion);
                case ProjectileID.Hornet:
                    return Golem.GolemAI(minion);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A quarter of the player's max life, truncated: 500 max life costs 125, and 3 max life
        /// costs 0.
        /// </summary>
        public int GetHealthCost(STWPlayer player)
        {
            int healthCost = (int)(player.statLifeMax * 0.25f);

            return healthCost;
        }

        /// <summary>
        /// Each stat is multiplied and truncated toward zero, so with scale 0.5 a BaseKB of 3
        /// becomes 1. Calling this twice compounds the factor and restarts TimeLeft. Example:
        /// BaseTime 10 at scale 1.5 becomes 15, so TimeLeft becomes 900.
        /// </summary>
        public void ScaleMinion(float scaleFactor)
        {
            // Change some stats in order to get a scaled minion
            BaseKB = (int)(BaseKB * scaleFactor);
            BaseDamage = (int)(BaseDamage * scaleFactor);
            BaseTime = (int)(BaseTime * scaleFactor);
            ExperienceYield = (int)(ExperienceYield * scaleFactor);

            TimeLeft = BaseTime * 60;
        }

        /// <summary>
        /// Adds this amount on every call and never limits the resulting fall speed.
        /// </summary>
        public static void Gravity(Projectile minion, float gravityScale = 1f)
        {
            // Make minion fall with the world's gravity
            minion.velocity.Y += Player.defaultGravity * gravityScale;
        }

        /// <summary>
        /// ai[0] = 1 switches the minion to FollowOwner's flying mode. The rocketDelay2 check does
        /// not return, so the teleport below can still happen in the same call.
        /// </summary>
        public static void SnapToOwner(Projectile minion, int distanceThreshold = 500)
        {
            // Teleport the minion to its owner or switch it to following mode
            if (Main.player[minion.owner].rocketDelay2 > 0)
            {
                minion.ai[0] = 1f;
            }

            // Distance is measured between the minion's center and the owner's center, in pixels.
            Vector2 npc_center = new Vector2(minion.position.X + minion.width * 0.5f, minion.position.Y + minion.height * 0.5f);

            float interval_x = (float)Main.player[minion.owner].position.X + Main.player[minion.owner].width / 2 - npc_center.X;
            float interval_y = (float)Main.player[minion.owner].position.Y + Main.player[minion.owner].height / 2 - npc_center.Y;

            float distance = (float)Math.Sqrt((double)(interval_x * interval_x + interval_y * interval_y));

            // Beyond 2000 px the minion's center is placed on the owner's center without changing
            // its mode. Otherwise it starts following when it is farther than distanceThreshold,
            // or more than 300 px off vertically while localAI[0] <= 0. Example: 600 px with the
            // default 500 switches it to following.
            if (distance > 2000f)
            {
                minion.position.X = Main.player[minion.owner].position.X + Main.player[minion.owner].width / 2 - minion.width / 2;
                minion.position.Y = Main.player[minion.owner].position.Y + Main.player[minion.owner].height / 2 - minion.height / 2;
            }
            else if (distance > distanceThreshold || (Math.Abs(interval_y) > 300f && minion.localAI[0] <= 0f))
            {
                minion.ai[0] = 1f;
            }
        }

        /// <summary>
        /// Tile collision is turned off so the minion can fly through blocks toward the owner.
        /// </summary>
        public static void FollowOwner(Projectile minion, float acceleration = 0.2f, int maxDist = 200)
        {
            // Make minion to follow owner
            minion.tileCollide = false;

            Vector2 npc_center = new Vector2(minion.position.X + minion.width * 0.5f, minion.position.Y + minion.height * 0.5f);

            float interval_x = (float)Main.player[minion.owner].position.X + Main.player[minion.owner].width / 2 - npc_center.X;
            float interval_y = (float)Main.player[minion.owner].position.Y + Main.player[minion.owner].height / 2 - npc_center.Y;

            float distance = (float)Math.Sqrt((double)(interval_x * interval_x + interval_y * interval_y));
            float velocity = 10.0f;

            // The minion drops back to walking mode (ai[0] = 0) only when it is within maxDist,
            // the owner is not moving vertically, the minion's bottom is not below the owner's
            // bottom, and it does not overlap solid tiles. Upward speed is then capped at 6 so it
            // does not overshoot.
            if (distance < maxDist && Main.player[minion.owner].velocity.Y == 0.0f && minion.position.Y + minion.height <= Main.player[minion.owner].position.Y + Main.player[minion.owner].height && !Collision.SolidCollision(minion.position, minion.width, minion.height))
            {
                minion.ai[0] = 0f;
                if (minion.velocity.Y < -6.0f)
                {
                    minion.velocity.Y = -6.0f;
                }
            }

            // Within 60 px the target velocity equals the current velocity, so the four
            // adjustments below leave the velocity unchanged.
            if (distance < 60)
            {
                interval_x = minion.velocity.X;
                interval_y = minion.velocity.Y;
            }
            else
            {
                // Scales the offset to a target velocity of length 10: an offset of (300, 400) at
                // distance 500 gives factor 0.02 and target (6, 8).
                distance = velocity / distance;
                interval_x *= distance;
                interval_y *= distance;
            }

            // Each axis moves toward its target by acceleration per call. When the current
            // velocity points the other way, an extra 1.5 times is added, so with 0.2 a minion
            // moving left at -3 gains 0.5 per call toward the right.
            if (minion.velocity.X < interval_x)
            {
                minion.velocity.X += acceleration;
                if (minion.velocity.X < 0.0f)
                {
                    minion.velocity.X += acceleration * 1.5f;
                }
            }

            if (minion.velocity.X > interval_x)
            {
                minion.velocity.X -= acceleration;
                if (minion.velocity.X > 0.0f)
                {
                    minion.velocity.X -= acceleration * 1.5f;
                }
            }

            if (minion.velocity.Y < interval_y)
            {
                minion.velocity.Y += acceleration;
                if (minion.velocity.Y < 0.0f)
                {
                    minion.velocity.Y += acceleration * 1.5f;
                }
            }

            if (minion.velocity.Y > interval_y)
            {
                minion.velocity.Y -= acceleration;
                if (minion.velocity.Y > 0.0f)
                {
                    minion.velocity.Y -= acceleration * 1.5f;
                }
            }

            // A sprite direction of -1 means the minion moves right. Speeds between -0.5 and 0.5
            // keep the previous facing, which avoids flicker near zero.
            if (minion.velocity.X > 0.5)
            {
                minion.spriteDirection = -1;
            }
            else if (minion.velocity.X < -0.5)
            {
                minion.spriteDirection = 1;
            }

            // Rotation points along the velocity, plus about pi when the sprite faces the other
            // way, so the art is not drawn upside down.
            if (minion.spriteDirection == -1)
            {
                minion.rotation = (float)Math.Atan2(minion.velocity.Y, minion.velocity.X);
            }
            else
            {
                minion.rotation = (float)Math.Atan2(minion.velocity.Y, minion.velocity.X) + 3.14f;
            }
        }

        /// <summary>
        /// Horizontal movement toward the owner starts only when the owner's center is more than
        /// `distance` px to one side. Any nonzero ai[1] cancels that seeking, so the minion only
        /// slows down.
        /// </summary>
        public static void WalkAround(Projectile minion, int distance = 85, float acceleration = 0.08f, float maxVelocity = 6.5f)
        {
            // Make minion to walk around the world
            bool left = false;
            bool right = false;
            bool forjump = false;
            int tileX;
            int tileY;

            if (Main.player[minion.owner].position.X + Main.player[minion.owner].width / 2 < minion.position.X + minion.width / 2 - distance)
            {
                left = true;
            }
            else if (Main.player[minion.owner].position.X + Main.player[minion.owner].width / 2 > minion.position.X + minion.width / 2 + distance)
            {
                right = true;
            }

            if (minion.ai[1] != 0.0f)
            {
                left = false;
                right = false;
            }
            minion.tileCollide = true;

            // Below 3.5 px per update the minion gains full acceleration. Above that it gains a
            // quarter: at 0.08, a speed of 4 grows by 0.02 per call.
            if (left)
            {
                if (minion.velocity.X > -3.5)
                {
                    minion.velocity.X = minion.velocity.X - acceleration;
                }
                else
                {
                    minion.velocity.X = minion.velocity.X - acceleration * 0.25f;
                }
            }
            else if (right)
            {
                if (minion.velocity.X < 3.5)
                {
                    minion.velocity.X = minion.velocity.X + acceleration;
                }
                else
                {
                    minion.velocity.X = minion.velocity.X + acceleration * 0.25f;
                }
            }
            else
            {
                // Friction multiplies speed by 0.9 and snaps it to 0 inside the acceleration band.
                // Example with 0.08: 0.1 goes to 0.09, then 0.081, then 0.0729, and then 0.
                minion.velocity.X = minion.velocity.X * 0.9f;

                if (minion.velocity.X >= -acceleration && minion.velocity.X <= acceleration)
                {
                    minion.velocity.X = 0f;
                }
            }

            if (left || right)
            {
                // Converts the center to 16-px tile coordinates. It then probes one tile ahead in
                // the walking direction plus the whole-number part of the speed; a solid tile
                // there marks the need to jump.
                tileX = (int)(minion.position.X + minion.width / 2) / 16;
                tileY = (int)(minion.position.Y + minion.height / 2) / 16;

                if (left)
                {
                    tileX--;
                }
                if (right)
                {
                    tileX++;
                }
                tileX += (int)minion.velocity.X;

                if (WorldGen.SolidTile(tileX, tileY))
                {
                    forjump = true;
                }
            }

            // StepUp runs first so that single-tile steps are climbed without a jump.
            Collision.StepUp(ref minion.position, ref minion.velocity, minion.width, minion.height, ref minion.stepSpeed, ref minion.gfxOffY, 1, false, 0);

            // A jump happens only while the minion is grounded (no vertical speed) and the tile
            // under its feet is solid, a half brick or a slope.
            if (minion.velocity.Y == 0)
            {
                if (forjump)
                {
                    tileX = (int)(minion.position.X + minion.width / 2) / 16;
                    tileY = (int)(minion.position.Y + minion.height) / 16 + 1;

                    if (WorldGen.SolidTile(tileX, tileY) || Main.tile[tileX, tileY].halfBrick() || Main.tile[tileX, tileY].slope() > 0)
                    {
                        try
                        {
                            tileX = (int)(minion.position.X + minion.width / 2) / 16;
                            tileY = (int)(minion.position.Y + minion.height / 2) / 16;

                            if (left)
                            {
                                tileX--;
                            }
                            if (right)
                            {
                                tileX++;
                            }

                            tileX += (int)minion.velocity.X;

                            // Jump strength follows the height of the obstacle ahead. If the two
                            // tiles above the probe are open, the jump is -5.1; if only the second
                            // is open, -7.1. Otherwise a solid tile five up gives -11.1, one four
                            // up gives -10.1, and anything else gives -9.1.
                            if (!WorldGen.SolidTile(tileX, tileY - 1) && !WorldGen.SolidTile(tileX, tileY - 2))
                            {
                                minion.velocity.Y = -5.1f;
                            }
                            else if (!WorldGen.SolidTile(tileX, tileY - 2))
                            {
                                minion.velocity.Y = -7.1f;
                            }
                            else if (WorldGen.SolidTile(tileX, tileY - 5))
                            {
                                minion.velocity.Y = -11.1f;
                            }
                            else if (WorldGen.SolidTile(tileX, tileY - 4))
                            {
                                minion.velocity.Y = -10.1f;
                            }
                            else
                            {
                                minion.velocity.Y = -9.1f;
                            }
                        }
                        catch
                        {
                            // Any exception from these tile lookups falls back to the -9.1 jump.
                            minion.velocity.Y = -9.1f;
                        }
                    }
                }
            }

            // The horizontal speed is clamped to plus or minus maxVelocity after the jump logic,
            // so the probe above used the unclamped speed.
            if (minion.velocity.X > maxVelocity)
            {
                minion.velocity.X = maxVelocity;
            }

            if (minion.velocity.X < -maxVelocity)
            {
                minion.velocity.X = -maxVelocity;
            }

            // A speed of exactly 0 keeps the previous direction. The two checks after this let an
            // active seek side confirm the direction once speed passes acceleration.
            if (minion.velocity.X < 0)
            {
                minion.direction = -1;
            }

            if (minion.velocity.X > 0)
            {
                minion.direction = 1;
            }

            if (minion.velocity.X > acceleration && right)
            {
                minion.direction = 1;
            }

            if (minion.velocity.X < -acceleration && left)
            {
                minion.direction = -1;
            }

            // The sprite direction is always set opposite to the movement direction, matching the
            // convention in FollowOwner.
            if (minion.direction == -1)
            {
                minion.spriteDirection = 1;
            }

            if (minion.direction == 1)
            {
                minion.spriteDirection = -1;
            }
        }
    }
}
