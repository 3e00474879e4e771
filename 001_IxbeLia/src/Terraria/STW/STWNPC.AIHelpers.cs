/*
 * Static movement and combat helpers for STWNPC that read and write an NPC's position, velocity
 * and its ai and localAI slots each frame. WalkerAI drives ground walkers: it runs attackPlayer
 * while ai[0] is 15, keeps a stuck counter, retargets or wanders, then calls setWalkingVelocity
 * and ClimbHalfBricks for stepping, jumping and doors. TeleportCasterAI drives casters on a timer
 * that mixes attacks with teleports near the target, handing particles, attacks, spot checks and
 * idle dust to per-type hooks; handleImmunity can force its next teleport. setVelocity and
 * rotateToPlayer steer toward the target through the distance helpers. The meaning of each ai slot
 * depends on which routine drives the NPC, and damage, door changes and teleport choices happen
 * only when Main.netMode is not 1.
 */
using System;
using Microsoft.Xna.Framework;
using Terraria.ID;

namespace Terraria.STW
{
    public partial class STWNPC : NPC
    {

        /// <summary>
        /// Returns the straight-line pixel distance from the NPC's center to the target player's
        /// center shifted by the offsets; a target of 255 falls back to Main.myPlayer. The player's
        /// half size uses integer division. Example: an NPC at (100,200) sized 20x40 has center
        /// (110,220); a 20x42 player at (300,200) has center (310,221), giving dx 200, dy 1 and a
        /// distance of about 200.0025.
        /// </summary>
        private static float distanceToTargetPlayer(NPC npc, float xOffset = 0f, float yOffset = 0f)
        {
            int targetPlayer = npc.target == 255 ? Main.myPlayer : npc.target;
            Vector2 npcCenter = new Vector2(
                npc.position.X + (float)npc.width * 0.5f,
                npc.position.Y + (float)npc.height * 0.5f);
            float playerToNpcX = Main.player[targetPlayer].position.X + (float)(Main.player[targetPlayer].width / 2) - xOffset - npcCenter.X;
            float playerToNpcY = Main.player[targetPlayer].position.Y + (float)(Main.player[targetPlayer].height / 2) - yOffset - npcCenter.Y;
            float distance = (float)Math.Sqrt((double)(playerToNpcX * playerToNpcX + playerToNpcY * playerToNpcY));
            return distance;
        }

        /// <summary>
        /// Signed horizontal pixel gap from the NPC's center to the target's center minus xOffset,
        /// positive when the target is to the right. Unlike distanceToTargetPlayer it indexes
        /// Main.player with npc.target as is, so the target must be a valid player index.
        /// </summary>
        private static float xDistanceToTargetPlayer(NPC npc, float xOffset = 0f)
        {
            Vector2 npcCenter = new Vector2(
                npc.position.X + (float)npc.width * 0.5f,
                npc.position.Y + (float)npc.height * 0.5f);
            float playerToNpcX = Main.player[npc.target].position.X + (float)(Main.player[npc.target].width / 2) - xOffset - npcCenter.X;
            return playerToNpcX;
        }

        /// <summary>
        /// Signed vertical gap, computed like xDistanceToTargetPlayer; positive when the target's
        /// center is lower than the NPC's, since Y grows downward.
        /// </summary>
        private static float yDistanceToTargetPlayer(NPC npc, float yOffset = 0f)
        {
            Vector2 npcCenter = new Vector2(
                npc.position.X + (float)npc.width * 0.5f,
                npc.position.Y + (float)npc.height * 0.5f);
            float playerToNpcY = Main.player[npc.target].position.Y + (float)(Main.player[npc.target].height / 2) - yOffset - npcCenter.Y;
            return playerToNpcY;
        }

        /// <summary>
        /// Steers toward the target by scaling the gap vector to length speed and nudging each
        /// velocity component by acceleration toward that goal. There is no clamp, so a component
        /// can pass its goal by up to one step and then swing back.
        /// </summary>
        private static void setVelocity(NPC npc, float speed, float acceleration, float xOffset = 0f, float yOffset = 0f)
        {
            float dist = distanceToTargetPlayer(npc, xOffset, yOffset);
            float targetPlayerX = xDistanceToTargetPlayer(npc, xOffset);
            float targetPlayerY = yDistanceToTargetPlayer(npc, yOffset);
            // Example: speed 4 with gap (30,40) and distance 50 gives a factor of 0.08 and a goal
            // velocity of (2.4, 3.2). A zero distance makes the factor infinite and the goals NaN,
            // so no comparison below succeeds and velocity stays as it is.
            float myVelocity = speed / dist;
            targetPlayerX *= myVelocity;
            targetPlayerY *= myVelocity;

            if (npc.velocity.X < targetPlayerX)
            {
                npc.velocity.X += acceleration;
                // While a component still points away from its goal, a second step is added, so
                // turning around runs at twice the rate; e.g. velocity.X -1 toward goal 2.4 with
                // acceleration 0.1 becomes -0.8 in one frame.
                if (npc.velocity.X < 0f && targetPlayerX > 0f)
                {
                    npc.velocity.X += acceleration;
                }
            }
            else if (npc.velocity.X > targetPlayerX)
            {
                npc.velocity.X -= acceleration;
                if (npc.velocity.X > 0f && targetPlayerX < 0f)
                {
                    npc.velocity.X -= acceleration;
                }
            }
            if (npc.velocity.Y < targetPlayerY)
            {
                npc.velocity.Y += acceleration;
                if (npc.velocity.Y < 0f && targetPlayerY > 0f)
                {
                    npc.velocity.Y += acceleration;
                }
            }
            else if (npc.velocity.Y > targetPlayerY)
            {
                npc.velocity.Y -= acceleration;
                if (npc.velocity.Y > 0f && targetPlayerY < 0f)
                {
                    npc.velocity.Y -= acceleration;
                }
            }
        }

        /// <summary>
        /// Drives horizontal walking toward npc.direction at up to speed pixels per frame; a
        /// direction of 0 leaves velocity unchanged unless the NPC is over the speed limit.
        /// </summary>
        private static void setWalkingVelocity(NPC npc, float speed = 1f, float acceleration = 0.07f)
        {
            // Above the limit, for example after knockback, the NPC slows only while grounded: the
            // whole velocity is scaled by 0.8 each frame, and in the air it keeps its speed.
            if (npc.velocity.X < -speed || npc.velocity.X > speed)
            {
                if (npc.velocity.Y == 0f)
                {
                    npc.velocity *= 0.8f;
                }
            }
            else if (npc.velocity.X < speed && npc.direction == 1)
            {
                // Example: speed 1, acceleration 0.07 and velocity.X 0.95 facing right gives 1.02,
                // which is clamped back to 1.
                npc.velocity.X = npc.velocity.X + acceleration;
                if (npc.velocity.X > speed)
                {
                    npc.velocity.X = speed;
                }
            }
            else if (npc.velocity.X > -speed && npc.direction == -1)
            {
                npc.velocity.X = npc.velocity.X - acceleration;
                if (npc.velocity.X < -speed)
                {
                    npc.velocity.X = -speed;
                }
            }
        }

        /// <summary>
        /// Runs one frame of a melee swing: ai[1] counts the swing down, ai[2] equal to 1 allows
        /// chaining into another swing, and ai[0] 15 is the attack state WalkerAI checks. Only type
        /// 556 gets damage, knockback, hitbox size and cooldowns; other types keep zeros.
        /// </summary>
        private static void attackPlayer(NPC npc)
        {
            int attackTime = NPCID.Sets.AttackTime[npc.type];
            float attackDamage_ForProjectiles = 1f;
            bool canChainAttack = npc.ai[2] == 1f;
            int cooldownBase = 0;
            int cooldownRandom = 0;
            // A timer equal to AttackTime marks the first frame of a swing, so the animation
            // counter and localAI[3] restart there.
            if (attackTime == npc.ai[1])
            {
                npc.frameCounter = 0.0;
                npc.localAI[3] = 0f;
            }
            int damage = 0;
            float knockBack = 0f;
            int width = 0;
            int height = 0;
            if (npc.type == 556)
            {
                damage = 10;
                height = (width = 32);
                cooldownBase = 15;
                cooldownRandom = 8;
                knockBack = 5f;
            }
            if (Main.expertMode)
            {
                damage = (int)((float)damage * Main.expertNPCDamage);
            }
            // The factor is 1, so damage keeps its expert-scaled value, truncated to int.
            damage = (int)((float)damage * attackDamage_ForProjectiles);
            // The NPC slides to a stop during the swing, losing 20 percent of its horizontal speed
            // each frame.
            npc.velocity.X = npc.velocity.X * 0.8f;
            npc.ai[1]--;
            // The hitbox comes from GetSwingStats for the current frame of a swing lasting twice
            // AttackTime, is shifted left by its width when facing left and up by its height, then
            // adjusted by TweakSwingStats.
            if (Main.netMode != 1)
            {
                Tuple<Vector2, float> swingStats = npc.GetSwingStats(attackTime * 2, (int)npc.ai[1], npc.spriteDirection, width, height);
                Rectangle hitBox = new Rectangle((int)swingStats.Item1.X, (int)swingStats.Item1.Y, width, height);
                if (npc.spriteDirection == -1)
                {
                    hitBox.X -= width;
                }
                hitBox.Y -= height;
                npc.TweakSwingStats(attackTime * 2, (int)npc.ai[1], npc.spriteDirection, ref hitBox);
                int plr = npc.target;
                STWPlayer player = Main.player[plr];
                // Damage and StatusPlayerSTW apply only when the hitbox overlaps the player and a
                // line-of-sight check also passes.
                if (hitBox.Intersects(player.Hitbox))
                {
                    if (Collision.CanHit(npc.position, npc.width, npc.height, player.position, player.width, player.height))
                    {
                        player.Hurt(damage, npc.spriteDirection, false, false, " was slain...", false, -1);
                        player.StatusPlayerSTW(npc);
                        // On a landed hit, type 556 speaks its line, turns friendly, clears ai[0],
                        // ai[2] and ai[3] and switches to aiStyle 7; returning here skips the
                        // cooldown block below.
                        if (npc.type == 556)
                        {
                            string message = "Let's see how you like being shackled and put in a cell!";
                            Main.npc[npc.whoAmI].chatOverhead.NewMessage(message, Color.White, message.Length);
                            npc.friendly = true;
                            npc.justHit = false;
                            npc.ai[0] = 0f;
                            npc.ai[2] = 0f;
                            npc.ai[3] = 0f;
                            npc.aiStyle = 7;
                            return;
                        }
                    }
                }
            }
            // When the swing timer runs out, a chained swing starts if chaining is allowed and the
            // target's center is within 50 pixels with a clear line; it resets ai[1] to
            // AttackTime, faces the target and clears ai[2], so the next swing cannot chain unless
            // ai[2] is set to 1 again.
            if (npc.ai[1] <= 0f)
            {
                bool attackChained = false;
                if (canChainAttack)
                {
                    if (!attackChained)
                    {
                        float chainAttackTime = (float)attackTime;
                        int targetInReach = -1;

                        Vector2 diff = npc.Center - Main.player[npc.target].Center;
                        if (diff.Length() < 50f && Collision.CanHit(npc.Center, 1, 1, Main.player[npc.target].Center, 1, 1))
                        {
                            targetInReach = 1;
                        }

                        if (targetInReach != -1)
                        {
                            npc.ai[0] = 15f;
                            npc.ai[1] = chainAttackTime;
                            npc.ai[2] = 0f;
                            npc.localAI[3] = 0f;
                            npc.direction = ((npc.position.X < Main.player[npc.target].position.X)?1:-1);
                            npc.netUpdate = true;
                            attackChained = true;
                        }
                        else
                        {
                            attackChained = false;
                        }
                    }
                }
                // Otherwise the NPC leaves the attack state: ai[0] becomes 8 when localAI[2] is 8
                // and chaining was allowed, else 0. For type 556, ai[1] becomes 15 plus a random 0
                // to 7, so 15 to 22 frames, and localAI[1] and localAI[3] become 7 plus a random 0
                // to 7.
                if (!attackChained)
                {
                    npc.ai[0] = ((npc.localAI[2] == 8f && canChainAttack) ? 8 : 0);
                    npc.ai[1] = cooldownBase + Main.rand.Next(cooldownRandom);
                    npc.ai[2] = 0f;
                    npc.localAI[1] = (npc.localAI[3] = cooldownBase / 2 + Main.rand.Next(cooldownRandom));
                    npc.netUpdate = true;
                }
            }
        }

        /// <summary>
        /// Handles terrain for a walker: detects ground under the feet, lifts the NPC up low steps
        /// and half bricks, and when grounded works doors and picks jumps. canOpenDoors negates
        /// npcHasWeapon, which always returns false, so it is true. ai[1] and ai[2] act as door
        /// counters here, the same slots attackPlayer uses for its swing timer and chain flag, and
        /// ai[3] is WalkerAI's stuck counter.
        /// </summary>
        private static void ClimbHalfBricks(NPC npc)
        {
            bool canOpenDoors = !npcHasWeapon(npc);
            bool onGround = false;
            // Ground is checked only when vertical speed is exactly 0, on the tile row 7 pixels
            // below the feet across the NPC's width; a null tile in that row ends the whole method
            // for this frame.
            if (npc.velocity.Y == 0f)
            {
                int groundTileY = (int)(npc.position.Y + (float)npc.height + 7f) / 16;
                int leftTileX = (int)npc.position.X / 16;
                int rightTileX = (int)(npc.position.X + (float)npc.width) / 16;
                for (int tilei = leftTileX; tilei <= rightTileX; tilei++)
                {
                    if (Main.tile[tilei, groundTileY] == null)
                    {
                        return;
                    }
                    if (Main.tile[tilei, groundTileY].nactive() && Main.tileSolid[(int)Main.tile[tilei, groundTileY].type])
                    {
                        onGround = true;
                        break;
                    }
                }
            }
            // Step-up runs while not rising. The probed column lies one pixel past the leading
            // edge at the next position; e.g. width 18, X 100 and velocity.X 2 give (102 + 9 + 10)
            // / 16, column 7. With no horizontal motion the column under the center is used.
            if (npc.velocity.Y >= 0f)
            {
                int moveDirection = 0;
                if (npc.velocity.X < 0f)
                {
                    moveDirection = -1;
                }
                if (npc.velocity.X > 0f)
                {
                    moveDirection = 1;
                }
                Vector2 nextPosition = npc.position;
                nextPosition.X += npc.velocity.X;
                int tilei = (int)((nextPosition.X + (float)(npc.width / 2) + (float)(npc.width / 2 + 1) * (float)moveDirection) / 16f);
                int footTileY = (int)((nextPosition.Y + (float)npc.height - 1f) / 16f);
                // Missing tiles in the probed column and the one behind it are filled with empty
                // Tile objects so the checks below can read them.
                if (Main.tile[tilei, footTileY] == null)
                {
                    Main.tile[tilei, footTileY] = new Tile();
                }
                if (Main.tile[tilei, footTileY - 1] == null)
                {
                    Main.tile[tilei, footTileY - 1] = new Tile();
                }
                if (Main.tile[tilei, footTileY - 2] == null)
                {
                    Main.tile[tilei, footTileY - 2] = new Tile();
                }
                if (Main.tile[tilei, footTileY - 3] == null)
                {
                    Main.tile[tilei, footTileY - 3] = new Tile();
                }
                if (Main.tile[tilei, footTileY + 1] == null)
                {
                    Main.tile[tilei, footTileY + 1] = new Tile();
                }
                if (Main.tile[tilei - moveDirection, footTileY - 3] == null)
                {
                    Main.tile[tilei - moveDirection, footTileY - 3] = new Tile();
                }
                bool blocked;
                // A step is climbable when the column overlaps the NPC, the foot tile is a solid,
                // unsloped, non-solid-top block or the tile above it is an active half brick, and
                // the three tiles above are open or solid-top, with a half brick above the foot
                // also needing an open tile four up. Even then, a solid tile three up in the
                // column behind blocks it.
                if (tilei * 16 < nextPosition.X + (float)npc.width && tilei * 16 + 16 > nextPosition.X && ((Main.tile[tilei, footTileY].nactive() && !Main.tile[tilei, footTileY].topSlope() && !Main.tile[tilei, footTileY - 1].topSlope() && Main.tileSolid[(int)Main.tile[tilei, footTileY].type] && !Main.tileSolidTop[(int)Main.tile[tilei, footTileY].type]) || (Main.tile[tilei, footTileY - 1].halfBrick() && Main.tile[tilei, footTileY - 1].nactive())) && (!Main.tile[tilei, footTileY - 1].nactive() || !Main.tileSolid[(int)Main.tile[tilei, footTileY - 1].type] || Main.tileSolidTop[(int)Main.tile[tilei, footTileY - 1].type] || (Main.tile[tilei, footTileY - 1].halfBrick() && (!Main.tile[tilei, footTileY - 4].nactive() || !Main.tileSolid[(int)Main.tile[tilei, footTileY - 4].type] || Main.tileSolidTop[(int)Main.tile[tilei, footTileY - 4].type]))) && (!Main.tile[tilei, footTileY - 2].nactive() || !Main.tileSolid[(int)Main.tile[tilei, footTileY - 2].type] || Main.tileSolidTop[(int)Main.tile[tilei, footTileY - 2].type]) && (!Main.tile[tilei, footTileY - 3].nactive() || !Main.tileSolid[(int)Main.tile[tilei, footTileY - 3].type] || Main.tileSolidTop[(int)Main.tile[tilei, footTileY - 3].type]))
                {
                    blocked = (Main.tile[tilei - moveDirection, footTileY - 3].nactive() && Main.tileSolid[(int)Main.tile[tilei - moveDirection, footTileY - 3].type]);
                }
                else
                {
                    blocked = true;
                }
                if (!blocked)
                {
                    // stepTop is the new bottom edge: the top of the foot tile, 8 pixels lower for
                    // a half-brick foot and 8 higher for a half brick above it. Example: a bottom
                    // at 320 gives foot row 19 and stepTop 304; the 16 pixel rise is within 16.1
                    // and sets stepSpeed 2, while a half-brick foot gives an 8 pixel rise and
                    // stepSpeed 1.
                    float stepTop = (float)(footTileY * 16);
                    if (Main.tile[tilei, footTileY].halfBrick())
                    {
                        stepTop += 8f;
                    }
                    if (Main.tile[tilei, footTileY - 1].halfBrick())
                    {
                        stepTop -= 8f;
                    }
                    if (stepTop < nextPosition.Y + (float)npc.height)
                    {
                        float stepHeight = nextPosition.Y + (float)npc.height - stepTop;
                        float maxStepHeight = 16.1f;
                        if (stepHeight <= maxStepHeight)
                        {
                            // The raise is added to gfxOffY while position jumps up at once.
                            npc.gfxOffY += npc.position.Y + (float)npc.height - stepTop;
                            npc.position.Y = stepTop - (float)npc.height;
                            if (stepHeight < 9f)
                            {
                                npc.stepSpeed = 1f;
                            }
                            else
                            {
                                npc.stepSpeed = 2f;
                            }
                        }
                    }
                }
            }
            if (onGround)
            {
                // The front probe sits 15 pixels ahead of the center in the facing direction and
                // 15 pixels above the feet; nearby tiles are filled in if null, as for the step
                // probe.
                int frontTileX = (int)((npc.position.X + (float)(npc.width / 2) + (float)(15 * npc.direction)) / 16f);
                int frontTileY = (int)((npc.position.Y + (float)npc.height - 15f) / 16f);
                if (Main.tile[frontTileX, frontTileY] == null)
                {
                    Main.tile[frontTileX, frontTileY] = new Tile();
                }
                if (Main.tile[frontTileX, frontTileY - 1] == null)
                {
                    Main.tile[frontTileX, frontTileY - 1] = new Tile();
                }
                if (Main.tile[frontTileX, frontTileY - 2] == null)
                {
                    Main.tile[frontTileX, frontTileY - 2] = new Tile();
                }
                if (Main.tile[frontTileX, frontTileY - 3] == null)
                {
                    Main.tile[frontTileX, frontTileY - 3] = new Tile();
                }
                if (Main.tile[frontTileX, frontTileY + 1] == null)
                {
                    Main.tile[frontTileX, frontTileY + 1] = new Tile();
                }
                if (Main.tile[frontTileX + npc.direction, frontTileY - 1] == null)
                {
                    Main.tile[frontTileX + npc.direction, frontTileY - 1] = new Tile();
                }
                if (Main.tile[frontTileX + npc.direction, frontTileY + 1] == null)
                {
                    Main.tile[frontTileX + npc.direction, frontTileY + 1] = new Tile();
                }
                if (Main.tile[frontTileX - npc.direction, frontTileY + 1] == null)
                {
                    Main.tile[frontTileX - npc.direction, frontTileY + 1] = new Tile();
                }
                // For tile types 10 and 388, ai[2] counts frames spent against the tile and every
                // 60 frames the NPC bounces back at 0.5 pixels per frame and adds 5 (type 10) or 2
                // (type 388) to ai[1]. Once ai[1] reaches 10 it is held there and an opening is
                // tried: after 120 frames for type 10, 300 for type 388.
                if (Main.tile[frontTileX, frontTileY - 1].nactive() && (Main.tile[frontTileX, frontTileY - 1].type == 10 || Main.tile[frontTileX, frontTileY - 1].type == 388) && canOpenDoors)
                {
                    npc.ai[2]++;
                    npc.ai[3] = 0f;
                    if (npc.ai[2] >= 60f)
                    {
                        npc.velocity.X = 0.5f * (float)(-(float)npc.direction);
                        int doorDamage = 5;
                        if (Main.tile[frontTileX, frontTileY - 1].type == 388)
                        {
                            doorDamage = 2;
                        }
                        npc.ai[1] += (float)doorDamage;
                        npc.ai[2] = 0f;
                        bool doorBroken = false;
                        if (npc.ai[1] >= 10f)
                        {
                            doorBroken = true;
                            npc.ai[1] = 10f;
                        }
                        // KillTile is passed fail as true, so the tile takes a hit without being
                        // removed.
                        WorldGen.KillTile(frontTileX, frontTileY - 1, true, false, false);
                        // This condition reduces to doorBroken while Main.netMode is not 1. A
                        // failed OpenDoor or ShiftTallGate sets ai[3] to 60, WalkerAI's stuck
                        // limit; after a success a server sends message 19 to clients, with action
                        // 0 for type 10 and 4 for type 388.
                        if ((Main.netMode != 1 || !doorBroken) && doorBroken && Main.netMode != 1)
                        {
                            if (Main.tile[frontTileX, frontTileY - 1].type == 10)
                            {
                                bool doorOpened = WorldGen.OpenDoor(frontTileX, frontTileY - 1, npc.direction);
                                if (!doorOpened)
                                {
                                    npc.ai[3] = 60f;
                                    npc.netUpdate = true;
                                }
                                if (Main.netMode == 2 && doorOpened)
                                {
                                    NetMessage.SendData(19, -1, -1, "", 0, (float)frontTileX, (float)(frontTileY - 1), (float)npc.direction, 0, 0, 0);
                                }
                            }
                            if (Main.tile[frontTileX, frontTileY - 1].type == 388)
                            {
                                bool gateShifted = WorldGen.ShiftTallGate(frontTileX, frontTileY - 1, false);
                                if (!gateShifted)
                                {
                                    npc.ai[3] = 60f;
                                    npc.netUpdate = true;
                                }
                                if (Main.netMode == 2 && gateShifted)
                                {
                                    NetMessage.SendData(19, -1, -1, "", 4, (float)frontTileX, (float)(frontTileY - 1), 0f, 0, 0, 0);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Jump checks run only while moving the way the sprite faces. An NPC 32 or
                    // more pixels tall with a solid tile two rows up jumps at -7, or -8 if the
                    // tile three up is solid too; otherwise a solid tile one up gives -6.
                    int spriteDirection = npc.spriteDirection;
                    if ((npc.velocity.X < 0f && spriteDirection == -1) || (npc.velocity.X > 0f && spriteDirection == 1))
                    {
                        if (npc.height >= 32 && Main.tile[frontTileX, frontTileY - 2].nactive() && Main.tileSolid[(int)Main.tile[frontTileX, frontTileY - 2].type])
                        {
                            if (Main.tile[frontTileX, frontTileY - 3].nactive() && Main.tileSolid[(int)Main.tile[frontTileX, frontTileY - 3].type])
                            {
                                npc.velocity.Y = -8f;
                                npc.netUpdate = true;
                            }
                            else
                            {
                                npc.velocity.Y = -7f;
                                npc.netUpdate = true;
                            }
                        }
                        else
                        {
                            if (Main.tile[frontTileX, frontTileY - 1].nactive() && Main.tileSolid[(int)Main.tile[frontTileX, frontTileY - 1].type])
                            {
                                npc.velocity.Y = -6f;
                                npc.netUpdate = true;
                            }
                            else
                            {
                                // A -5 hop clears a solid, unsloped tile in the probe row when the
                                // feet are more than 20 pixels below that row's top.
                                if (npc.position.Y + (float)npc.height - (float)(frontTileY * 16) > 20f && Main.tile[frontTileX, frontTileY].nactive() && !Main.tile[frontTileX, frontTileY].topSlope() && Main.tileSolid[(int)Main.tile[frontTileX, frontTileY].type])
                                {
                                    npc.velocity.Y = -5f;
                                    npc.netUpdate = true;
                                }
                                else
                                {
                                    // When directionY is negative, the type is not 67 and the tile
                                    // under the probe is open, the NPC looks one column further;
                                    // no solid ground there means a -8 leap at 1.5 times
                                    // horizontal speed. With ground ahead the door counters are
                                    // cleared.
                                    bool groundAhead = true;
                                    if (npc.directionY < 0 && npc.type != 67 && (!Main.tile[frontTileX, frontTileY + 1].nactive() || !Main.tileSolid[(int)Main.tile[frontTileX, frontTileY + 1].type]))
                                    {
                                        groundAhead = (Main.tile[frontTileX + npc.direction, frontTileY + 1].nactive() && Main.tileSolid[(int)Main.tile[frontTileX + npc.direction, frontTileY + 1].type]);
                                    }
                                    if (!groundAhead)
                                    {
                                        npc.velocity.Y = -8f;
                                        npc.velocity.X = npc.velocity.X * 1.5f;
                                        npc.netUpdate = true;
                                    }
                                    else
                                    {
                                        if (canOpenDoors)
                                        {
                                            npc.ai[1] = 0f;
                                            npc.ai[2] = 0f;
                                        }
                                    }
                                }
                            }
                        }
                        // A grounded NPC with zero horizontal speed that was not just hit hops at
                        // -5 when the stuck counter ai[3] is exactly 1.
                        bool stuck = false;
                        if (npc.velocity.X == 0f)
                        {
                            stuck = true;
                        }
                        if (npc.justHit)
                        {
                            stuck = false;
                        }
                        if (npc.velocity.Y == 0f && stuck && npc.ai[3] == 1f)
                        {
                            npc.velocity.Y = -5f;
                        }
                    }
                }
            }
            else
            {
                // Off the ground the door counters ai[1] and ai[2] are cleared, so door progress
                // restarts after leaving the ground.
                if (canOpenDoors)
                {
                    npc.ai[1] = 0f;
                    npc.ai[2] = 0f;
                }
            }
        }

        /// <summary>
        /// True only for type 575; WalkerAI stops retargeting such an NPC by day unless an eclipse
        /// is on.
        /// </summary>
        private static bool fleesInDaylight(NPC npc)
        {
            bool result;
            if (npc.type == 575)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Always returns false, so every walker uses setWalkingVelocity and may open doors.
        /// </summary>
        private static bool npcHasWeapon(NPC npc)
        {
            bool result = false;
            return result;
        }



        /// <summary>
        /// Per-frame walker routine. ai[0] 15 runs a swing first, but the movement code below still
        /// runs in the same frame and its wander step writes ai[0]. ai[3] is the stuck counter,
        /// updated only while ai[2] is 0 or less.
        /// </summary>
        private static void WalkerAI(NPC npc, float speed = 1f, float acceleration = 0.07f)
        {
            if (npc.ai[0] == 15f)
            {
                attackPlayer(npc);
            }
            int stuckLimit = 60;
            bool movingAgainstDirection = false;
            bool skipStuckCheck = false;
            bool canCheckStuck = true;
            if (npc.ai[2] > 0f)
            {
                canCheckStuck = false;
            }
            // Below 60 the stuck counter rises on frames where X did not change or a grounded NPC
            // moves against its facing, and drops by 1 when moving faster than 0.9. From 60 it
            // rises every frame until it passes 600 and resets to 0, so a stuck NPC wanders for
            // about 540 frames before chasing again. A hit resets it, and a network sync is
            // requested exactly at 60.
            if (!skipStuckCheck && canCheckStuck)
            {
                if (npc.velocity.Y == 0f)
                {
                    if (npc.velocity.X > 0f)
                    {
                        if (npc.direction < 0)
                        {
                            movingAgainstDirection = true;
                        }
                    }
                    if (npc.velocity.X < 0f)
                    {
                        if (npc.direction > 0)
                        {
                            movingAgainstDirection = true;
                        }
                    }
                }
                if (npc.position.X == npc.oldPosition.X || npc.ai[3] >= (float)stuckLimit || movingAgainstDirection)
                {
                    npc.ai[3] += 1f;
                }
                else if ((double)Math.Abs(npc.velocity.X) > 0.9 && npc.ai[3] > 0f)
                {
                    npc.ai[3] -= 1f;
                }
                if (npc.ai[3] > (float)(stuckLimit * 10))
                {
                    npc.ai[3] = 0f;
                }
                if (npc.justHit)
                {
                    npc.ai[3] = 0f;
                }
                if (npc.ai[3] == (float)stuckLimit)
                {
                    npc.netUpdate = true;
                }
            }
            // Below the stuck limit the NPC turns toward the closest target, unless it flees
            // daylight during a day without an eclipse.
            if (npc.ai[3] < (float)stuckLimit && (Main.eclipse || !Main.dayTime || !fleesInDaylight(npc)))
            {
                npc.TargetClosest(true);
            }
            else if (npc.ai[2] <= 0f || !fleesInDaylight(npc))
            {
                if (npc.velocity.X == 0f)
                {
                    if (npc.velocity.Y == 0f)
                    {
                        npc.ai[0] += 1f;
                        if (npc.ai[0] >= 2f)
                        {
                            npc.direction *= -1;
                            npc.spriteDirection = npc.direction;
                            npc.ai[0] = 0f;
                        }
                    }
                }
                else
                {
                    npc.ai[0] = 0f;
                }
                if (npc.direction == 0)
                {
                    npc.direction = 1;
                }
            }
            if (!npcHasWeapon(npc))
            {
                setWalkingVelocity(npc, speed, acceleration);
            }
            ClimbHalfBricks(npc);
        }

        /// <summary>
        /// Per-frame caster routine. ai[0] is the teleport timer, ai[1] the attack countdown, and
        /// ai[2] and ai[3] hold the tile of a pending teleport, with 0 meaning none. By default it
        /// teleports every 650 frames.
        /// </summary>
        private static void TeleportCasterAI(NPC npc, float teleportFrequency = 650f, float attackFrequency = 25f, float attackDelay = 5f, int attackCount = 0)
        {
            npc.TargetClosest(true);
            // Horizontal speed decays by 7 percent a frame and snaps to 0 below 0.1.
            npc.velocity.X = npc.velocity.X * 0.93f;
            if (npc.velocity.X > -0.1 && npc.velocity.X < 0.1)
            {
                npc.velocity.X = 0f;
            }
            // A fresh NPC's timer starts at teleportFrequency minus 150, 500 by default, so its
            // first teleport comes about 150 frames in.
            if (npc.ai[0] == 0f)
            {
                npc.ai[0] = teleportFrequency - 150f;
            }
            // Type 172 fades by one alpha step a frame and becomes fully opaque when hit.
            if (npc.type == 172)
            {
                if (npc.alpha < 255)
                {
                    npc.alpha++;
                }
                if (npc.justHit)
                {
                    npc.alpha = 0;
                }
            }
            // A pending spot is applied on the frame after it was chosen, with sound and 50
            // particles at each end. The NPC is centered on tile column ai[2] with its bottom on
            // the top edge of tile row ai[3]; a spot in row or column 0 cannot be stored, since 0
            // means none.
            if (npc.ai[2] != 0f && npc.ai[3] != 0f)
            {
                if (npc.type == 172)
                {
                    npc.alpha = 255;
                }

                Main.PlaySound(2, (int)npc.position.X, (int)npc.position.Y, 8);
                for (int i = 0; i < 50; i++)
                {
                    getTeleportCasterParticles(npc);
                }
                npc.position.X = npc.ai[2] * 16f - (float)(npc.width / 2) + 8f;
                npc.position.Y = npc.ai[3] * 16f - (float)npc.height;
                npc.velocity.X = 0f;
                npc.velocity.Y = 0f;
                npc.ai[2] = 0f;
                npc.ai[3] = 0f;
                Main.PlaySound(2, (int)npc.position.X, (int)npc.position.Y, 8);
                for (int i = 0; i < 50; i++)
                {
                    getTeleportCasterParticles(npc);
                }
            }
            npc.ai[0] += 1f;
            // With attackCount 0, attacks are scheduled at timer values 100, 200 and 300.
            // Otherwise they come every teleportFrequency / attackCount frames, truncated: 650
            // with 3 gives 216, so at 216, 432 and 648; an attackCount above teleportFrequency
            // makes the interval 0 and the modulo throws.
            if (attackCount == 0)
            {
                if (npc.ai[0] == 100f || npc.ai[0] == 200f || npc.ai[0] == 300f)
                {
                    // Starting the countdown at attackFrequency + attackDelay means the cast fires
                    // after attackDelay decrements below.
                    npc.ai[1] = attackFrequency + attackDelay;
                    npc.netUpdate = true;
                }
            }
            else
            {
                int attackInterval = (int)teleportFrequency / attackCount;
                if ((int)npc.ai[0] % attackInterval == 0)
                {
                    npc.ai[1] = attackFrequency + attackDelay;
                    npc.netUpdate = true;
                }
            }
            // The timer restarts at 1 even when no spot is found. A target more than 2000 pixels
            // away, summing the X and Y gaps, skips the search, so no teleport follows.
            if (npc.ai[0] >= teleportFrequency && Main.netMode != 1)
            {
                npc.ai[0] = 1f;
                int playerTileX = (int)Main.player[npc.target].position.X / 16;
                int playerTileY = (int)Main.player[npc.target].position.Y / 16;
                int npcTileX = (int)npc.position.X / 16;
                int npcTileY = (int)npc.position.Y / 16;
                int searchRange = 20;
                int attempts = 0;
                bool foundSpot = false;
                if (Math.Abs(npc.position.X - Main.player[npc.target].position.X) + Math.Abs(npc.position.Y - Main.player[npc.target].position.Y) > 2000f)
                {
                    attempts = 100;
                    foundSpot = true;
                }
                // Up to 100 tries each pick a random column and start row within 20 tiles of the
                // target (upper bound exclusive) and scan down. A spot is an active solid tile
                // outside the 9x9 tiles around the target and the 3x3 around the NPC, with no lava
                // just above, a 3-wide, 4-tall space above free of solid tiles, and the per-type
                // check passing.
                while (!foundSpot && attempts < 100)
                {
                    attempts++;
                    int tilei = Main.rand.Next(playerTileX - searchRange, playerTileX + searchRange);
                    int startY = Main.rand.Next(playerTileY - searchRange, playerTileY + searchRange);
                    for (int tileY = startY; tileY < playerTileY + searchRange; tileY++)
                    {
                        if ((tileY < playerTileY - 4 || tileY > playerTileY + 4 || tilei < playerTileX - 4 || tilei > playerTileX + 4) && (tileY < npcTileY - 1 || tileY > npcTileY + 1 || tilei < npcTileX - 1 || tilei > npcTileX + 1) && Main.tile[tilei, tileY].nactive())
                        {
                            bool noLavaAbove = true;
                            if (Main.tile[tilei, tileY - 1].lava())
                            {
                                noLavaAbove = false;
                            }
                            if (noLavaAbove && Main.tileSolid[(int)Main.tile[tilei, tileY].type] && !Collision.SolidTiles(tilei - 1, tilei + 1, tileY - 4, tileY - 1) && doTeleportCasterTeleValidations(npc, tilei, tileY))
                            {
                                // On success the attack countdown is set to attackFrequency minus
                                // attackDelay.
                                npc.ai[1] = attackFrequency + -1f * attackDelay;
                                npc.ai[2] = (float)tilei;
                                npc.ai[3] = (float)tileY;
                                foundSpot = true;
                                break;
                            }
                        }
                    }
                }
                npc.netUpdate = true;
            }
            // The countdown casts when it reaches attackFrequency: sound plays everywhere, the
            // attack itself only when Main.netMode is not 1.
            if (npc.ai[1] > 0f)
            {
                npc.ai[1] -= 1f;
                if (npc.ai[1] == attackFrequency)
                {
                    Main.PlaySound(2, (int)npc.position.X, (int)npc.position.Y, 8);
                    if (Main.netMode != 1)
                    {
                        doTeleportCasterAttack(npc);
                    }
                }
            }
            handleTeleportCasterIdle(npc);
        }

        /// <summary>
        /// For type 550, emits one dust of type 92 with tripled velocity and no gravity; other
        /// types get none.
        /// </summary>
        private static void getTeleportCasterParticles(NPC npc)
        {
            if (npc.type == 550)
            {
                int dustIndex = Dust.NewDust(new Vector2((float)npc.position.X, (float)npc.position.Y), npc.width, npc.height, 92, 0f, 0f, 50, default(Color), 1.2f);
                Main.dust[dustIndex].velocity *= 3f;
                Main.dust[dustIndex].noGravity = true;
            }
        }

        /// <summary>
        /// Type 550 spawns an NPC of type 551 8 pixels ahead of its center and 20 pixels below its
        /// top; other types do nothing.
        /// </summary>
        private static void doTeleportCasterAttack(NPC npc)
        {
            if (npc.type == 550)
            {
                NPC.NewNPC((int)npc.position.X + npc.width / 2 + npc.direction * 8, (int)npc.position.Y + 20, 551, 0, 0f, 0f, 0f, 0f, 255);
            }
        }

        /// <summary>
        /// Spots are always valid except for type 550 on the OdinsFjord map, where the tile must be
        /// type 19 with frameY 432.
        /// </summary>
        private static bool doTeleportCasterTeleValidations(NPC npc, int x, int y)
        {
            bool valid = true;
            if (npc.type == 550 && Main.currentMap == Main.OdinsFjord && (Main.tile[x, y].type != 19 || Main.tile[x, y].frameY != 432))
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Type 550 emits a gravity-free dust on about half of all frames, moving at a fifth of the
        /// NPC's velocity.
        /// </summary>
        private static void handleTeleportCasterIdle(NPC npc)
        {
            if (npc.type == 550 && Main.rand.Next(2) == 0)
            {
                int dustIndex = Dust.NewDust(new Vector2((float)npc.position.X, (float)npc.position.Y + 2f), npc.width, npc.height, 92, npc.velocity.X * 0.2f, npc.velocity.Y * 0.2f, 50, default(Color), 1.2f);
                Main.dust[dustIndex].noGravity = true;
                Main.dust[dustIndex].velocity.X *= 1f;
                Main.dust[dustIndex].velocity.Y *= 1f;
            }
        }

        /// <summary>
        /// Returns false only for type 550 struck by projectile type 118 or item type 4177. Any
        /// other call for type 550, including one with both arguments null, sets ai[0] to 650 and
        /// clears the attack countdown, so TeleportCasterAI with defaults searches for a new spot
        /// on its next host frame.
        /// </summary>
        public static bool handleImmunity(NPC npc, Projectile projectile = null, Item item = null)
        {
            bool result = true;
            if (npc.type == 550)
            {
                if (!((projectile != null && projectile.type == 118) || (item != null && item.type == 4177)))
                {
                    npc.ai[0] = 650f;
                    npc.ai[1] = 0f;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns npc.rotation toward the target by rotationAcc per call along the shorter way
        /// round; a quarter turn is added to the Atan2 angle, so a target straight above gives a
        /// goal of 0. Goal and rotation are wrapped into about 0 to 2π by one add or subtract, so
        /// an offset near a full turn can leave values outside it.
        /// </summary>
        private static void rotateToPlayer(NPC npc, float rotationAcc = 0.1f, float rotationOffset = 0f, float xOffset = 0f, float yOffset = 0f)
        {
            float halfTurn = 3.1415f;
            float fullTurn = 6.283f;
            float quarterTurn = 1.57f;
            float targetX = xDistanceToTargetPlayer(npc, xOffset);
            float targetY = yDistanceToTargetPlayer(npc, yOffset);
            float targetRotation = (float)Math.Atan2((double)targetY, (double)targetX) + quarterTurn + rotationOffset;
            if (targetRotation < 0f)
            {
                targetRotation += fullTurn;
            }
            else if ((double)targetRotation > 6.283)
            {
                targetRotation -= fullTurn;
            }
            if (npc.rotation < targetRotation)
            {
                if ((double)(targetRotation - npc.rotation) > 3.1415)
                {
                    npc.rotation -= rotationAcc;
                }
                else
                {
                    npc.rotation += rotationAcc;
                }
            }
            else if (npc.rotation > targetRotation)
            {
                if ((double)(npc.rotation - targetRotation) > 3.1415)
                {
                    npc.rotation += rotationAcc;
                }
                else
                {
                    npc.rotation -= rotationAcc;
                }
            }
            // A rotation within one step of the goal snaps to it, so it does not oscillate around
            // the goal.
            if (npc.rotation > targetRotation - rotationAcc && npc.rotation < targetRotation + rotationAcc)
            {
                npc.rotation = targetRotation;
            }
            if (npc.rotation < 0f)
            {
                npc.rotation += fullTurn;
            }
            else if ((double)npc.rotation > 6.283)
            {
                npc.rotation -= fullTurn;
            }
            // The snap repeats after wrapping. Example: rotation 6.2, goal 0.1, step 0.1: the gap
            // 6.1 exceeds a half turn, so rotation rises to 6.3, wraps to about 0.017, and this
            // snap sets it to 0.1.
            if (npc.rotation > targetRotation - rotationAcc && npc.rotation < targetRotation + rotationAcc)
            {
                npc.rotation = targetRotation;
            }
        }

    }
}
