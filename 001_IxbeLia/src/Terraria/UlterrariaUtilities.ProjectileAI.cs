/*
 * Runs one tick of behaviour for projectiles with aiStyle 125 through 141. It picks a branch by
 * aiStyle and then, in most styles, by p.type. Each branch keeps its state on the projectile
 * itself: the ai slots serve as tick counters and flags, and frame, frameCounter, alpha, rotation
 * and circularAngle carry over from tick to tick. Style 130 also keeps its mainArc and
 * secondaryArc point arrays there. The counters only mean ticks if the method runs once per
 * projectile per update. Many branches read or write the shared Main arrays (npc, player,
 * projectile, dust, tile) to home on or orbit targets, spawn child projectiles, shock wet
 * creatures or place tiles.
 */
using System;
using Microsoft.Xna.Framework;
using Terraria.Utilities;



namespace Terraria
{
    partial class UlterrariaUtilities
    {
        /// <summary>
        /// Reads aiStyle separately from p, so the caller chooses the style. Any aiStyle outside
        /// 125–141, and any type a style does not list, matches no branch and leaves p unchanged
        /// for the tick. Several branches call p.Kill() and then carry on with the rest of the
        /// branch in the same call.
        /// </summary>
        public static void ProjectileAiStyles(Projectile p, int aiStyle)
        {
            // Style 125 has a case for type 656 and a case for type 653; both draw the same trail
            // and differ only in dust type and in how the shot ends.
            if (aiStyle == 125)
            {
                if (p.type == 656)
                {
                    // Spreads five dusts back along the path: dust i is moved back by
                    // velocity/3*i. With velocity (9,0) the offsets are 0, 3, 6, 9 and 12 px
                    // behind the spawn point, so the head looks like it leaves a streak.
                    for (int i = 0; i < 5; i++)
                    {
                        float x = p.velocity.X / 3f * i;
                        float y = p.velocity.Y / 3f * i;
                        // Shrinks the spawn box by 4 px on every side, so a 16×16 projectile
                        // spawns its trail dust only in its central 8×8.
                        int num = 4;
                        int num2 = Dust.NewDust(new Vector2(p.position.X + num, p.position.Y + num), p.width - num * 2, p.height - num * 2, 6, 0f, 0f, 100, default(Color), 1.2f);
                        Main.dust[num2].noGravity = true;
                        // Damps the random spawn velocity to 10% and then adds 10% of the
                        // projectile's velocity, so the trail drifts slightly forward with the
                        // shot instead of scattering.
                        Main.dust[num2].velocity *= 0.1f;
                        Main.dust[num2].velocity += p.velocity * 0.1f;
                        Main.dust[num2].position.X -= x;
                        Main.dust[num2].position.Y -= y;
                    }
                    // About one tick in five also adds a smaller 0.6-scale dust that keeps half
                    // the projectile's velocity and, unlike the trail, still has gravity.
                    if (Main.rand.Next(5) == 0)
                    {
                        int num4 = 4;
                        int num3 = Dust.NewDust(new Vector2(p.position.X + num4, p.position.Y + num4), p.width - num4 * 2, p.height - num4 * 2, 6, 0f, 0f, 100, default(Color), 0.6f);
                        Main.dust[num3].velocity *= 0.25f;
                        Main.dust[num3].velocity += p.velocity * 0.5f;
                    }
                    // While ai[1] is 0, ai[0] counts ticks up to 45 and the projectile dies on the
                    // next tick, for a life of 46 ticks. This branch never raises ai[1] from 0 by
                    // itself.
                    if (p.ai[0] < 45f && p.ai[1] == 0f)
                    {
                        p.ai[0] += 1f;
                    }
                    else if (p.ai[0] == 45f && p.ai[1] == 0f)
                    {
                        p.Kill();
                    }
                    else if (p.ai[1] == 1f)
                    {
                        p.velocity *= 1.4f;
                        p.ai[1] += 1f;
                    }
                    else
                    {
                        // After the boost, ai[1] climbs by one each tick.
                        if (p.ai[1] >= 1f && p.ai[1] < 40f)
                            p.ai[1] += 1f;
                    }
                    // This check runs after the increment, so the projectile dies on the tick
                    // ai[1] reaches 10, which is eight ticks after the boost tick.
                    if (p.ai[1] >= 10f)
                        p.Kill();
                }
                else if (p.type == 653)
                {
                    // Type 653 uses the same five-dust trail and the same one-in-five extra dust
                    // as type 656, with dust type 180 instead of 6.
                    for (int i = 0; i < 5; i++)
                    {
                        float x = p.velocity.X / 3f * i;
                        float y = p.velocity.Y / 3f * i;
                        int inset = 4;
                        int dust = Dust.NewDust(new Vector2(p.position.X + inset, p.position.Y + inset), p.width - inset * 2, p.height - inset * 2, 180, 0f, 0f, 100, default(Color), 1.2f);
                        Main.dust[dust].noGravity = true;
                        Main.dust[dust].velocity *= 0.1f;
                        Main.dust[dust].velocity += p.velocity * 0.1f;
                        Main.dust[dust].position.X -= x;
                        Main.dust[dust].position.Y -= y;
                    }
                    if (Main.rand.Next(5) == 0)
                    {
                        int sparkInset = 4;
                        int spark = Dust.NewDust(new Vector2(p.position.X + sparkInset, p.position.Y + sparkInset), p.width - sparkInset * 2, p.height - sparkInset * 2, 180, 0f, 0f, 100, default(Color), 0.6f);
                        Main.dust[spark].velocity *= 0.25f;
                        Main.dust[spark].velocity += p.velocity * 0.5f;
                    }
                    // ai[0] counts ticks, so the steering below runs while ai[0] is 1 through 89.
                    p.ai[0]++;
                    // Steers toward the local player (Main.myPlayer), not toward p.owner. Each
                    // tick the velocity is rebuilt as the offset to that player's center, capped
                    // at 8 px per tick. At 100 px away the velocity becomes the unit direction
                    // times 8.
                    if (p.ai[0] < 90f)
                    {
                        float maxSpeed = 8f;
                        Vector2 toPlayer = Main.player[Main.myPlayer].Center - p.Center;
                        // Computes the length of the offset by hand, using the usual square root
                        // of the sum of squares.
                        float distance = (float)Math.Sqrt(toPlayer.X * toPlayer.X + toPlayer.Y * toPlayer.Y);
                        // Only offsets longer than 8 px are scaled down. A shorter offset, for
                        // example 5 px, is used as it is, so the projectile lands exactly on the
                        // center that tick instead of overshooting.
                        if (distance > maxSpeed)
                        {
                            toPlayer *= maxSpeed / distance;
                        }
                        p.velocity = toPlayer;
                    }
                    else
                    {
                        // From tick 90 on, the projectile stops steering and its speed grows 2%
                        // per tick. Starting at 8 it passes 16 after about 35 ticks, since 1.02^35
                        // ≈ 2.
                        p.velocity *= 1.02f;
                    }
                }
            }
            else if (aiStyle == 126)
            {
                // Type 659: ai[0] counts ticks, and ai[1] chooses between a short-lived dusty shot
                // (0) and a wide hit area (1).
                if (p.type == 659)
                {
                    p.ai[0]++;
                    // With ai[1] at 0, ticks 1–29 only emit two dusts per tick that move with the
                    // shot. On tick 30 the else branch runs and ends the projectile.
                    if (p.ai[0] < 30f && p.ai[1] == 0f)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            int num7 = Dust.NewDust(p.position, p.width, p.height, 135, p.velocity.X, p.velocity.Y, 0, default(Color), 1f);
                            Main.dust[num7].noGravity = true;
                        }
                    }
                    else
                    {
                        // An ai[2] of 10 together with ai[1] at 0 ends the projectile.
                        if (p.ai[2] == 10f && p.ai[1] == 0f)
                            p.Kill();
                        // With ai[1] at 1, the first condition above never holds, so this resize
                        // and damage setup runs on every tick from the first.
                        if (p.ai[1] == 1f)
                        {
                            // Resizes around the center: first move position to the center, then
                            // set the new size, then step back by half of it. A 16×16 projectile
                            // at (100,100) has its center at (108,108) and ends up at (-404,44) as
                            // a 1024×128 box with the same center. Integer halves are used for the
                            // size.
                            p.position.X = p.position.X + p.width / 2;
                            p.position.Y = p.position.Y + p.height / 2;
                            p.width = 1024;
                            p.height = 128;
                            p.position.X = p.position.X - p.width / 2;
                            p.position.Y = p.position.Y - p.height / 2;
                            // Fixes the hit values directly (45 damage, knockback 16) on every
                            // tick, whatever the projectile was spawned with.
                            p.damage = 45;
                            p.knockBack = 16f;
                            p.ai[2] = 10f;
                        }
                        else
                            p.Kill();
                    }
                }
                else if (p.type == 660)
                {
                    // Type 660 turns 54° per tick, about one full turn every 6.7 ticks, and drops
                    // five gravity-free dusts per tick that take its velocity.
                    p.rotation += MathHelper.ToRadians(54f);
                    for (int i = 0; i < 5; i++)
                    {
                        int num11 = Dust.NewDust(p.position, p.width, p.height, 41, p.velocity.X, p.velocity.Y, 0, default(Color), 1f);
                        Main.dust[num11].noGravity = true;
                    }
                }
            }
            else if (aiStyle == 127)
            {
                // Style 127: ai[0] counts ticks, and drag starts after tick 15. Type 669 loses 4%
                // of its speed per tick; every other type under this style loses 2.5%.
                p.ai[0]++;
                if (p.ai[0] > 15f)
                {
                    if (p.type == 669)
                        p.velocity *= 0.96f;
                    else
                        p.velocity *= 0.975f;
                }
                // The sprite faces p.direction. For a negative direction the angle is taken from
                // the negated velocity, which differs by half a turn, so the mirrored sprite still
                // points along its flight and is not drawn upside down.
                p.spriteDirection = p.direction;
                if (p.direction < 0)
                    p.rotation = (float)Math.Atan2(-(double)p.velocity.Y, -(double)p.velocity.X);
                else
                    p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                // Because the counter must exceed 4, the frame advances on every 5th tick; with
                // frames 0–3 that gives a 20-tick animation loop.
                p.frameCounter++;
                if (p.frameCounter > 4)
                {
                    p.frame++;
                    p.frameCounter = 0;
                }
                if (p.frame > 3)
                    p.frame = 0;
            }
            else if (aiStyle == 128)
            {
                // Style 128 has cases for types 678, 680, 681, 682–684 and 685.
                if (p.type == 678)
                {
                    // Type 678: ai[0] goes up each tick. When it reaches 1 it drops one motionless
                    // dust and is reset to -2, so it runs -1, 0, 1 again and a dust appears every
                    // third tick.
                    p.ai[0]++;
                    if (p.ai[0] == 1f)
                    {
                        // Uses a fixed 14×14 box at p.position, not the projectile's own width and
                        // height.
                        int num1 = Dust.NewDust(p.position, 14, 14, 197, 0f, 0f, 0, default(Color), 1f);
                        Main.dust[num1].velocity = new Vector2(0f, 0f);
                        Main.dust[num1].noGravity = true;
                        p.ai[0] = -2f;
                    }
                }
                else if (p.type == 680)
                {
                    // Type 680 points along its travel and leaves two motionless, gravity-free
                    // dusts per tick, which marks the path it has flown.
                    p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                    for (int i = 0; i < 2; i++)
                    {
                        int num1 = Dust.NewDust(p.position, p.width, p.height, 271, 0f, 0f, 0, default(Color), 1f);
                        Main.dust[num1].noGravity = true;
                        Main.dust[num1].velocity = new Vector2(0f, 0f);
                    }
                }
                else if (p.type == 681)
                {
                    // Type 681 circles the NPC whose index is stored in ai[1]. ai[0] counts ticks
                    // and the orbit lasts while ai[0] is below 320; the projectile dies on tick
                    // 320 or once that NPC's life is 0 or less.
                    p.ai[0]++;
                    if (p.ai[0] < 320f)
                    {
                        // The step is π/30 rad (6°) per tick, so one turn takes 60 ticks, at a
                        // radius of 50 px.
                        float num4 = 0.10471976f;
                        float num3 = 50f;
                        p.circularAngle += num4;
                        // Writes p.position (the top-left corner), not the center, onto the circle
                        // each tick, so velocity has no effect here and the box is drawn offset
                        // from the NPC's center by its own size.
                        p.position.X = (float)Math.Cos((double)p.circularAngle) * num3 + Main.npc[(int)p.ai[1]].Center.X;
                        p.position.Y = (float)Math.Sin((double)p.circularAngle) * num3 + Main.npc[(int)p.ai[1]].Center.Y;
                        for (int i = 0; i < 4; i++)
                        {
                            // Four dusts per tick in a fixed 12×12 box at the orbit point.
                            int num1 = Dust.NewDust(p.position, 12, 12, 252, 0f, 0f, 0, default(Color), 1f);
                            Main.dust[num1].noGravity = true;
                        }
                        if (Main.npc[(int)p.ai[1]].life <= 0)
                            p.Kill();
                    }
                    else
                        p.Kill();
                }
                else if (p.type >= 682 && p.type <= 684)
                {
                    p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                }
                else if (p.type == 685)
                {
                    // Type 685 uses ai[5] as its life counter and has three phases. For ticks
                    // 1–899 it is pinned to NPC ai[1] as a turret. At tick 900 it chooses a spin
                    // sense. After that it falls free.
                    p.ai[5]++;
                    if (p.ai[5] < 900f)
                    {
                        // Each tick the projectile is moved onto the center of NPC ai[1], so the
                        // turret travels with that NPC.
                        p.Center = new Vector2(Main.npc[(int)p.ai[1]].Center.X, Main.npc[(int)p.ai[1]].Center.Y);
                        // The offset runs from the NPC's target player to the projectile, so its
                        // angle points away from that player.
                        Vector2 vector2_9 = p.Center - new Vector2(Main.player[Main.npc[(int)p.ai[1]].target].Center.X, Main.player[Main.npc[(int)p.ai[1]].target].Center.Y);
                        float num13 = (float)Math.Atan2(vector2_9.Y, vector2_9.X);
                        // CurveAngle receives the current rotation, the new angle and 0.06, and
                        // its result becomes the rotation.
                        p.rotation = CurveAngle(p.rotation, num13, 0.06f);
                        // ai[0] counts to 10 and is then reset, so a shot is fired every 10 ticks.
                        p.ai[0]++;
                        if (p.ai[0] == 10f)
                        {
                            // The shot is built from the rotation at speed 9 and then negated.
                            // Since the rotation is aimed away from the player, the type 14
                            // projectile flies toward the player, with 40 damage.
                            Vector2 vector2_10 = new Vector2((float)Math.Cos((double)p.rotation), (float)Math.Sin((double)p.rotation));
                            vector2_10 *= 9f;
                            int num14 = Projectile.NewProjectile(p.Center.X, p.Center.Y, -vector2_10.X, -vector2_10.Y, 14, 40, 1f, Main.myPlayer, 0f, 0f);
                            // The shot is owned by the local player, so it is marked hostile and
                            // not friendly here so that it hurts players rather than NPCs.
                            Main.projectile[num14].hostile = true;
                            Main.projectile[num14].friendly = false;
                            p.ai[0] = 0f;
                        }
                        // The turret phase ends early with Kill once the host NPC's life is 0 or
                        // less.
                        if (Main.npc[(int)p.ai[1]].life <= 0)
                            p.Kill();
                    }
                    else if (p.ai[5] == 900f)
                        p.ai[4] = (float)Main.rand.Next(2);
                    else
                    {
                        // Multiplies the current vertical speed by 1.008 each tick, enables tile
                        // collision, and turns 0.5° per tick, positive when ai[4] is 0 and
                        // negative when it is 1.
                        p.velocity.Y = p.velocity.Y * 1.008f;
                        p.tileCollide = true;
                        p.rotation += p.ai[4] == 0f ? MathHelper.ToRadians(0.5f) : MathHelper.ToRadians(-0.5f);
                    }
                }
            }
            else if (aiStyle == 129)
            {
                // Every tick, each projectile in the array with type 690, other than p itself, is
                // killed, whatever p's own type is.
                for (int i = 0; i < Main.projectile.Length; i++)
                {
                    if (Main.projectile[i].type == 690 && i != p.whoAmI)
                        Main.projectile[i].Kill();
                }
                // Sets the orbit period in ticks by type: 120 for 686, 45 for 690, 90 for any
                // other. angleStep is 2π divided by the period; for 686 that is about 0.0524 rad
                // (3°) per tick.
                int periodTicks = p.type == 686 ? 120 : p.type == 690 ? 45 : 90;
                float angleStep = (float)(6.283185307179586 / (double)periodTicks);
                float radius = 40f;
                // The angle is kept in circularAngle between ticks. The top-left corner is placed
                // 40 px from the owner's center and then moved 10 px up and to the left.
                p.circularAngle += angleStep;
                p.position.X = (float)Math.Cos((double)p.circularAngle) * radius + Main.player[p.owner].Center.X - 10f;
                p.position.Y = (float)Math.Sin((double)p.circularAngle) * radius + Main.player[p.owner].Center.Y - 10f;
                // Eight gravity-free dusts per tick, with the dust type chosen by projectile type
                // (686, 687 or 690).
                for (int j = 0; j < 8; j++)
                {
                    int dust = 0;
                    if (p.type == 686)
                        dust = Dust.NewDust(p.position, 16, 16, 6, 0f, 0f, 0, default(Color), 1f);
                    else if (p.type == 687)
                        dust = Dust.NewDust(p.position, 16, 16, 135, 0f, 0f, 0, default(Color), 1f);
                    else if (p.type == 690)
                        dust = Dust.NewDust(p.position, 16, 16, 227, 0f, 0f, 0, default(Color), 1f);
                    Main.dust[dust].noGravity = true;
                }
            }
            else if (aiStyle == 130)
            {
                // Style 130 does all its work on its first tick, while ai[0] is 0. The ai[0]
                // increment at the end of the branch means later ticks skip straight past it.
                if (p.ai[0] == 0f)
                {
                    // These locals track the first non-lava liquid tile the main arc crosses.
                    // target holds the chosen NPC index; any value not below Main.npc.Length means
                    // there is none.
                    int waterX = 0;
                    int waterY = 0;
                    int target = 400;
                    bool hitWater = false;
                    // dest is the mouse position in world coordinates: the screen mouse offset
                    // plus screenPosition.
                    p.dest = new Vector2(Main.mouseX + Main.screenPosition.X, Main.mouseY + Main.screenPosition.Y);
                    // The bolt gets one point per 34 px from the local player to dest, and eleven
                    // fewer branches than points, with at least 4 of each. At 340 px that is 10
                    // points and 4 branches; at 680 px it is 20 points and 9 branches.
                    int pointCount = (int)(Vector2.Distance(Main.player[Main.myPlayer].Center, p.dest) / 34f);
                    int branchCount = pointCount - 11;
                    if (pointCount < 4)
                        pointCount = 4;
                    if (branchCount < 4)
                        branchCount = 4;
                    // Allocates the arc storage on the projectile. Every branch gets exactly 8
                    // points.
                    p.mainArc = new Vector2[pointCount];
                    p.secondaryArc = new Vector2[branchCount][];
                    for (int i = 0; i < p.secondaryArc.Length; i++)
                        p.secondaryArc[i] = new Vector2[8];
                    // The projectile stays still; only the drawn points and the hits matter.
                    p.velocity = Vector2.Zero;
                    Vector2 aim = p.dest;
                    float searchRadius = 220f;
                    float nearest = searchRadius;
                    float lastNearest = nearest;
                    int lastTarget = target;
                    // Looks for an NPC to snap to. Only non-friendly NPCs whose center lies within
                    // 220 px of dest are considered. Then each of their four corners is tested
                    // (top-left, bottom-left, bottom-right, top-right in that order), and the NPC
                    // with the single nearest corner under 220 px wins.
                    for (int i = 0; i < Main.npc.Length; i++)
                    {
                        if (!Main.npc[i].friendly && Vector2.Distance(p.dest, Main.npc[i].Center) < searchRadius)
                        {
                            lastNearest = nearest;
                            lastTarget = target;
                            Vector2 corner = new Vector2(Main.npc[i].position.X, Main.npc[i].position.Y);
                            Vector2 offset = corner - aim;
                            float distance;
                            if ((distance = offset.Length()) <= searchRadius && distance < nearest)
                            {
                                nearest = distance;
                                target = i;
                            }
                            corner.Y += Main.npc[i].height;
                            offset = corner - aim;
                            if ((distance = offset.Length()) <= searchRadius && distance < nearest)
                            {
                                nearest = distance;
                                target = i;
                            }
                            corner.X += Main.npc[i].width;
                            offset = corner - aim;
                            if ((distance = offset.Length()) <= searchRadius && distance < nearest)
                            {
                                nearest = distance;
                                target = i;
                            }
                            corner.Y -= Main.npc[i].height;
                            offset = corner - aim;
                            if ((distance = offset.Length()) <= searchRadius && distance < nearest)
                            {
                                nearest = distance;
                                target = i;
                            }
                        }
                    }
                    // When the chosen NPC is active, aim becomes a vector relative to p.position,
                    // built from that NPC's center and the projectile's half size. Otherwise
                    // target is set to Main.npc.Length + 1, which fails every later `target <
                    // Main.npc.Length` test, and aim is made the same way from dest.
                    if (target < Main.npc.Length && Main.npc[target].active)
                    {
                        aim.X = Main.npc[target].position.X + (Main.npc[target].width >> 1) - p.position.X + (p.width >> 1);
                        aim.Y = Main.npc[target].position.Y + (Main.npc[target].height >> 1) - p.position.Y + (p.height >> 1);
                    }
                    else
                    {
                        target = Main.npc.Length + 1;
                        aim.X = p.dest.X - p.position.X + (p.width >> 1);
                        aim.Y = p.dest.Y - p.position.Y + (p.height >> 1);
                    }
                    // direction is the unit aim. The first step adds a random unit vector scaled
                    // by 1/6 before normalizing, which tilts the start of the bolt by up to about
                    // 10° (asin 1/6).
                    Vector2 direction = Vector2.Normalize(aim);
                    Vector2 step = Vector2.Normalize(Vector2.Normalize(new Vector2((float)Main.rand.Next(-100, 100) / 100f, (float)Main.rand.Next(-100, 100) / 100f)) / 6f + direction);
                    // Segment lengths come from one third of the aim distance.
                    float arcLength = aim.Length() / 3f;
                    // The first point is p.position plus half the height in X and half the width
                    // in Y; for a square projectile that is its center.
                    p.mainArc[0] = new Vector2(p.position.X + (p.height >> 1), p.position.Y + (p.width >> 1));
                    // Each new point pulls the step back toward direction, adds a random unit
                    // jitter weighted 0.35, and steps arcLength/i + 1 px. With aim 600, arcLength
                    // is 200, so the segments are about 201, 101, 67.7 and 51 px long; the early
                    // points carry most of the reach.
                    for (int i = 1; i < p.mainArc.Length; i++)
                    {
                        step = Vector2.Normalize(step + direction);
                        p.mainArc[i] = Vector2.Normalize(step + Vector2.Normalize(new Vector2(Main.rand.Next(-100, 100) / 120f, Main.rand.Next(-100, 100) / 120f)) * 0.35f) * (arcLength / (float)i + 1f) + p.mainArc[i - 1];
                    }
                    // The last point is forced onto aim + position, so the bolt always ends at the
                    // target, however far the random walk wandered.
                    p.mainArc[p.mainArc.Length - 1] = aim + p.position;
                    // Walks each main segment in 16 px (one tile) steps, finding the tile by
                    // adding step*travelled/16 to the start tile. Tiles flagged in tileSolidTop do
                    // not stop it.
                    for (int i = 0; i < p.mainArc.Length - 1; i++)
                    {
                        bool blocked = false;
                        step = p.mainArc[i + 1] - p.mainArc[i];
                        float segmentLength = step.Length();
                        step.Normalize();
                        float travelled = 0f;
                        int startTileX = (int)p.mainArc[i].X >> 4;
                        int startTileY = (int)p.mainArc[i].Y >> 4;
                        while (travelled < segmentLength && !blocked)
                        {
                            travelled += 16f;
                            int tileX = (int)(step.X * travelled / 16f) + startTileX;
                            int tileY = (int)(step.Y * travelled / 16f) + startTileY;
                            // Only the first non-lava liquid tile met is recorded, because
                            // hitWater then stays true. It becomes the center of the water shock
                            // further down.
                            if (!hitWater && Main.tile[tileX, tileY] != null && Main.tile[tileX, tileY].liquid > 0 && !Main.tile[tileX, tileY].lava())
                            {
                                hitWater = true;
                                waterX = tileX;
                                waterY = tileY;
                            }
                            // A solid tile moves the segment's end point onto that tile's center
                            // (tile*16+8) and ends the walk of this segment.
                            if (Main.tile[tileX, tileY] != null && Main.tile[tileX, tileY].active() && Main.tileSolid[(int)Main.tile[tileX, tileY].type] && !Main.tileSolidTop[(int)Main.tile[tileX, tileY].type])
                            {
                                p.mainArc[i + 1].X = tileX * 16 + 8;
                                p.mainArc[i + 1].Y = tileY * 16 + 8;
                                blocked = true;
                            }
                            // A blocked bolt loses its target, so no NPC gets the full 1f hit.
                            // Points from i+2 up to the second-to-last become default (zero),
                            // which the damage pass treats as no segment. The final point is left
                            // as it was.
                            if (blocked)
                            {
                                target = Main.npc.Length + 1;
                                for (int j = i + 2; j < p.mainArc.Length - 1; j++)
                                    p.mainArc[j] = default(Vector2);
                            }
                        }
                    }
                    // Branches use 45% of the main reach: with arcLength 200, branch segment k is
                    // 90/k + 1.25 px, about 91, 46 and 31 px for k = 1, 2, 3.
                    arcLength *= 0.45f;
                    // i only advances inside the loop, so the outer loop keeps sweeping the main
                    // points until every branch slot is used.
                    for (int i = 0; i < p.secondaryArc.Length; )
                    {
                        for (int j = 1; j < p.mainArc.Length - 1; j++)
                        {
                            // Main.rand.Next(j) > 0 holds with chance (j−1)/j. Point 1 therefore
                            // never starts a branch, point 2 does half the time, and point 5 does
                            // 80% of the time, so branches gather toward the far end. i advances
                            // even when the point is zeroed, which leaves that branch all zero.
                            if (i < p.secondaryArc.Length && Main.rand.Next(j) > 0)
                            {
                                Vector2 branchStart = p.mainArc[j];
                                if (branchStart != default(Vector2))
                                {
                                    p.secondaryArc[i][0] = p.mainArc[j];
                                    // The branch's first step mixes a full-weight random unit
                                    // vector with direction, so a branch can leave up to about 90°
                                    // off the bolt. After that, each step is pulled back only by
                                    // direction/2.
                                    step = Vector2.Normalize(Vector2.Normalize(Vector2.Normalize(new Vector2((float)Main.rand.Next(-100, 100) / 100f, (float)Main.rand.Next(-100, 100) / 100f))) + direction);
                                    for (int k = 1; k < p.secondaryArc[i].Length; k++)
                                    {
                                        step = Vector2.Normalize(step + direction / 2f);
                                        p.secondaryArc[i][k] = Vector2.Normalize(step + Vector2.Normalize(Vector2.Normalize(Vector2.Normalize(new Vector2((float)Main.rand.Next(-100, 100) / 100f, (float)Main.rand.Next(-100, 100) / 100f))))) * (arcLength / (float)k + 1.25f) + p.secondaryArc[i][k - 1];
                                    }
                                }
                                i++;
                            }
                        }
                    }
                    // The branches get the same tile walk as the main arc but never record water
                    // and never clear target. A block zeroes points from j+2 to index 6 and keeps
                    // index 7.
                    for (int i = 0; i < p.secondaryArc.Length; i++)
                    {
                        for (int j = 0; j < p.secondaryArc[i].Length - 1; j++)
                        {
                            bool blocked = false;
                            step = p.secondaryArc[i][j + 1] - p.secondaryArc[i][j];
                            float segmentLength = step.Length();
                            step.Normalize();
                            float travelled = 0f;
                            int startTileX = (int)p.secondaryArc[i][j].X >> 4;
                            int startTileY = (int)p.secondaryArc[i][j].Y >> 4;
                            while (travelled < segmentLength && !blocked)
                            {
                                travelled += 16f;
                                int tileX = (int)(step.X * travelled / 16f) + startTileX;
                                int tileY = (int)(step.Y * travelled / 16f) + startTileY;
                                if (Main.tile[tileX, tileY] != null && Main.tile[tileX, tileY].active() && Main.tileSolid[(int)Main.tile[tileX, tileY].type] && !Main.tileSolidTop[(int)Main.tile[tileX, tileY].type])
                                {
                                    p.secondaryArc[i][j + 1].X = tileX * 16 + 8;
                                    p.secondaryArc[i][j + 1].Y = tileY * 16 + 8;
                                    blocked = true;
                                }
                                if (blocked)
                                {
                                    for (int k = j + 2; k < p.secondaryArc[i].Length - 1; k++)
                                        p.secondaryArc[i][k] = default(Vector2);
                                }
                            }
                        }
                    }
                    // Damage pass along the main arc: each segment whose end point is non-zero is
                    // tested against every non-friendly NPC's box. DoArcHit is called once per
                    // segment crossed, so an NPC spanning several segments is passed to it several
                    // times.
                    for (int i = 0; i < p.mainArc.Length - 1; i++)
                    {
                        if (p.mainArc[i + 1] != default(Vector2))
                        {
                            Point point = new Point((int)p.mainArc[i].X, (int)p.mainArc[i].Y);
                            Point point2 = new Point((int)p.mainArc[i + 1].X, (int)p.mainArc[i + 1].Y);
                            for (int j = 0; j < Main.npc.Length; j++)
                            {
                                if (!Main.npc[j].friendly)
                                {
                                    Rectangle targetRectangle = new Rectangle((int)Main.npc[j].position.X, (int)Main.npc[j].position.Y, Main.npc[j].width, Main.npc[j].height);
                                    if (LineIntersectsRect(point, point2, targetRectangle))
                                    {
                                        // Only the chosen, unblocked target gets factor 1f; any
                                        // other NPC the bolt crosses gets 0.75f.
                                        if (j == target && target < Main.npc.Length)
                                            DoArcHit(j, 1f, p);
                                        else
                                            DoArcHit(j, 0.75f, p);
                                    }
                                }
                            }
                        }
                    }
                    // Every segment of every branch that crosses an NPC calls DoArcHit with factor
                    // 0.5f, whether or not that NPC is the target.
                    for (int i = 0; i < p.secondaryArc.Length; i++)
                    {
                        for (int j = 0; j < p.secondaryArc[i].Length - 1; j++)
                        {
                            if (p.secondaryArc[i][j + 1] != default(Vector2))
                            {
                                Point point = new Point((int)p.secondaryArc[i][j].X, (int)p.secondaryArc[i][j].Y);
                                Point point2 = new Point((int)p.secondaryArc[i][j + 1].X, (int)p.secondaryArc[i][j + 1].Y);
                                for (int k = 0; k < Main.npc.Length; k++)
                                {
                                    if (!Main.npc[k].friendly)
                                    {
                                        Rectangle targetRectangle = new Rectangle((int)Main.npc[k].position.X, (int)Main.npc[k].position.Y, Main.npc[k].width, Main.npc[k].height);
                                        if (LineIntersectsRect(point, point2, targetRectangle))
                                            DoArcHit(k, 0.5f, p);
                                    }
                                }
                            }
                        }
                    }
                    // Water shock: a square of side 512 + 4·soundDelay centered on the recorded
                    // liquid tile. For example, soundDelay 10 gives 552 px, reaching 276 px each
                    // way.
                    if (hitWater)
                    {
                        int shockSize = 512 + (p.soundDelay << 2);
                        float shockX = (float)(waterX << 4) + 8f;
                        float shockY = (float)(waterY << 4) + 8f;
                        Rectangle rectangle = new Rectangle((int)shockX - (shockSize >> 1), (int)shockY - (shockSize >> 1), shockSize, shockSize);
                        for (int k = 0; k < Main.npc.Length; k++)
                        {
                            // A non-friendly NPC is shocked only if it is wet but not lava-wet,
                            // its box overlaps the square, and Collision.CanHit passes from the
                            // shock center to it.
                            if (!Main.npc[k].friendly && (Main.npc[k].wet && !Main.npc[k].lavaWet && rectangle.Intersects(new Rectangle((int)Main.npc[k].position.X, (int)Main.npc[k].position.Y, Main.npc[k].width, Main.npc[k].height))) && Collision.CanHit(new Vector2(shockX, shockY), 1, 1, Main.npc[k].position, Main.npc[k].width, Main.npc[k].height))
                            {
                                // Next(1,101) yields 1–100, so a magicCrit of 4 gives a 4% crit
                                // chance.
                                bool crit = Main.rand.Next(1, 101) <= Main.player[p.owner].magicCrit;
                                // Base damage is 15 + soundDelay + a random value below timeLeft.
                                // It is scaled by (size − distance)/size, measured to the NPC's
                                // top-left corner: with size 512 and distance 128 the factor is
                                // 0.75.
                                float baseDamage = 15 + p.soundDelay + Main.rand.Next(p.timeLeft);
                                float shockReach = shockSize;
                                Vector2 fromShock = Main.npc[k].position - new Vector2(shockX, shockY);
                                int damage = Main.DamageVar(baseDamage * ((shockReach - fromShock.Length()) / (float)shockSize));
                                // StrikeNPC with 0 knockback; then immune[owner] is set to 5–9
                                // ticks.
                                Main.npc[k].StrikeNPC(damage, 0f, 0, crit, true, false);
                                Main.npc[k].immune[p.owner] = Main.rand.Next(5, 10);
                            }
                        }
                        // The owner can shock themself too. That check runs only on the owner's
                        // own client, and only if the owner is not immune, is wet but not
                        // lava-wet, overlaps the square and is reachable from the shock center.
                        if (Main.myPlayer == Main.player[p.owner].whoAmI && !Main.player[p.owner].immune && Main.player[p.owner].wet && !Main.player[p.owner].lavaWet && rectangle.Intersects(new Rectangle((int)Main.player[p.owner].position.X, (int)Main.player[p.owner].position.Y, Main.player[p.owner].width, Main.player[p.owner].height)) && Collision.CanHit(new Vector2(shockX, shockY), 1, 1, Main.player[p.owner].position, Main.player[p.owner].width, Main.player[p.owner].height))
                        {
                            bool crit = Main.rand.Next(1, 101) <= Main.player[p.owner].magicCrit;
                            float baseDamage = 15 + p.soundDelay + Main.rand.Next(p.timeLeft);
                            float shockReach = shockSize;
                            Vector2 fromShock = Main.player[p.owner].position - new Vector2(shockX, shockY);
                            int damage = Main.DamageVar(baseDamage * ((shockReach - fromShock.Length()) / (float)shockSize));
                            // noKnockback is forced on around Hurt and then restored to its saved
                            // value, so the self-shock does not push the player.
                            bool noKnockback = Main.player[p.owner].noKnockback;
                            Main.player[p.owner].noKnockback = true;
                            Main.player[p.owner].Hurt(damage, Main.player[p.owner].direction, false, false, " electrocuted themself...", crit, -1);
                            // After the self-shock the owner's immunity is set to 5–9 ticks.
                            Main.player[p.owner].immuneTime = Main.rand.Next(5, 10);
                            Main.player[p.owner].noKnockback = noKnockback;
                        }
                    }
                    // Once the bolt has fired, the projectile's own damage is set to 0 and
                    // penetrate to 20; all of its damage has already been dealt through DoArcHit
                    // and the shock.
                    p.penetrate = 20;
                    p.damage = 0;
                }
                // Runs on every tick, so after the first tick ai[0] is no longer 0 and the setup
                // above never repeats.
                p.ai[0] += 1f;
            }
            else if (aiStyle == 131)
            {
                // Style 131 flies straight for 10 ticks and then homes; ai[0] also acts as its
                // life counter.
                p.ai[0]++;
                if (p.ai[0] > 10f)
                {
                    float num = p.Center.X;
                    float num2 = p.Center.Y;
                    float num3 = 400f;
                    bool flag = false;
                    // Scans NPC indices 0–199 for ones that CanBeChasedBy and that
                    // Collision.CanHit reaches. It keeps the one with the smallest |dx|+|dy|
                    // distance, which must be under 400 px.
                    for (int i = 0; i < 200; i++)
                    {
                        if (Main.npc[i].CanBeChasedBy(p, false) && Collision.CanHit(p.Center, 1, 1, Main.npc[i].Center, 1, 1))
                        {
                            float num4 = Main.npc[i].position.X + (float)(Main.npc[i].width / 2);
                            float num5 = Main.npc[i].position.Y + (float)(Main.npc[i].height / 2);
                            float num6 = (float)(Math.Abs(p.position.X + (float)(p.width / 2) - num4) + Math.Abs(p.position.Y + (float)(p.height / 2) - num5));
                            if (num6 < num3)
                            {
                                num3 = num6;
                                num = num4;
                                num2 = num5;
                                flag = true;
                            }
                        }
                    }
                    if (flag)
                    {
                        // Blends 20 parts old velocity with 1 part a speed-8 vector toward the
                        // target. From rest, facing a target straight to the right, the first tick
                        // gives (8/21, 0) ≈ (0.381, 0), so the turn is gradual.
                        float num7 = 8f;
                        Vector2 vector = new Vector2(p.position.X + (float)p.width * 0.5f, p.position.Y + (float)p.height * 0.5f);
                        float num8 = num - vector.X;
                        float num9 = num2 - vector.Y;
                        float num10 = (float)Math.Sqrt((double)(num8 * num8 + num9 * num9));
                        num10 = num7 / num10;
                        num8 *= num10;
                        num9 *= num10;
                        p.velocity.X = (p.velocity.X * 20f + num8) / 21f;
                        p.velocity.Y = (p.velocity.Y * 20f + num9) / 21f;
                    }
                }
                // The check runs after the increment, so the projectile dies on tick 121, whether
                // it found a target or not.
                if (p.ai[0] > 120f)
                {
                    p.Kill();
                }
                // Rotation is the travel angle plus a quarter turn (1.5707964 ≈ π/2).
                p.rotation = (float)Math.Atan2((double)p.velocity.Y, (double)p.velocity.X) + 1.5707964f;
            }
            else if (aiStyle == 132)
            {
                // Style 132 loses 5% of its speed per tick and dies on tick 180.
                p.velocity *= 0.95f;
                p.ai[0]++;
                if (p.ai[0] == 180f)
                    p.Kill();
                // On the first tick only, ai[1] is set to 1 and 30 dusts of type 152 or 153 burst
                // out; Next(0,2) yields 0 or 1.
                if (p.ai[1] == 0f)
                {
                    p.ai[1] = 1f;
                    for (int i = 0; i < 30; i++)
                    {
                        int num = Dust.NewDust(p.position, p.width, p.height, 152 + Main.rand.Next(0, 2), p.velocity.X, p.velocity.Y, 50, default(Color), 1f);
                    }
                }
                // The tile range reaches one tile before and two tiles past the projectile box and
                // is clamped to the world size. The exact overlap test below narrows it to the
                // tiles actually covered.
                int num3 = (int)(p.position.X / 16f) - 1;
                int num4 = (int)((p.position.X + p.width) / 16f) + 2;
                int num5 = (int)(p.position.Y / 16f) - 1;
                int num6 = (int)((p.position.Y + p.height) / 16f) + 2;
                if (num3 < 0)
                    num3 = 0;
                if (num4 > Main.maxTilesX)
                    num4 = Main.maxTilesX;
                if (num5 < 0)
                    num5 = 0;
                if (num6 > Main.maxTilesY)
                    num6 = Main.maxTilesY;
                for (int i = num3; i < num4; i++)
                {
                    for (int l = num5; l < num6; l++)
                    {
                        Vector2 vector;
                        vector.X = (float)(i * 16);
                        vector.Y = (float)(l * 16);
                        // The test needs the tile to overlap the box, the local player to own the
                        // projectile, and the tile to be missing or inactive, so only the owner's
                        // client edits tiles.
                        if ((double)p.position.X + (double)p.width > vector.X && (double)p.position.X < (double)vector.X + 16.0 && (double)p.position.Y + (double)p.height > (double)vector.Y && (double)p.position.Y < (double)vector.Y + 16.0 && Main.myPlayer == p.owner && (Main.tile[i, l] == null || !Main.tile[i, l].active()))
                        {
                            // Missing Tile objects are created for this cell and the one below, so
                            // the property reads that follow do not meet null.
                            if (Main.tile[i, l] == null)
                            {
                                Main.tile[i, l] = new Tile();
                            }
                            if (Main.tile[i, l + 1] == null)
                            {
                                Main.tile[i, l + 1] = new Tile();
                            }
                            // Places only in an empty, liquid-free cell that holds none of the
                            // five types this branch places (3, 73, 110, 113, 74) and has a solid
                            // tile below. The frame, slope and half-brick state are cleared first.
                            if (Main.tile[i, l].type != 3 && Main.tile[i, l].type != 73 && Main.tile[i, l].type != 110 && Main.tile[i, l].type != 113 && Main.tile[i, l].type != 74 && !Main.tile[i, l].active() && Main.tile[i, l].liquid == 0 && Main.tile[i, l + 1] != null && WorldGen.SolidTile(i, l + 1))
                            {
                                Main.tile[i, l].frameY = 0;
                                Main.tile[i, l].slope(0);
                                Main.tile[i, l].halfBrick(false);
                                // Below type 2: a coin flip chooses type 3 (frame index 6–10) or
                                // type 73 (6–20). Each loop re-rolls index 8 (frameX 144); for
                                // type 3 that succeeds with chance 4/5 per roll.
                                if (Main.tile[i, l + 1].type == 2)
                                {
                                    if (Main.rand.Next(2) == 0)
                                    {
                                        Main.tile[i, l].active(true);
                                        Main.tile[i, l].type = 3;
                                        Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(6, 11));
                                        while (Main.tile[i, l].frameX == 144)
                                        {
                                            Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(6, 11));
                                        }
                                    }
                                    else
                                    {
                                        Main.tile[i, l].active(true);
                                        Main.tile[i, l].type = 73;
                                        Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(6, 21));
                                        while (Main.tile[i, l].frameX == 144)
                                        {
                                            Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(6, 21));
                                        }
                                    }
                                    // A multiplayer client (netMode 1) sends the changed one-tile
                                    // square so that others see it.
                                    if (Main.netMode == 1)
                                    {
                                        NetMessage.SendTileSquare(-1, i, l, 1);
                                    }
                                }
                                else if (Main.tile[i, l + 1].type == 109)
                                {
                                    if (Main.rand.Next(2) == 0)
                                    {
                                        Main.tile[i, l].active(true);
                                        Main.tile[i, l].type = 110;
                                        Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(4, 7));
                                        while (Main.tile[i, l].frameX == 90)
                                        {
                                            Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(4, 7));
                                        }
                                    }
                                    else
                                    {
                                        Main.tile[i, l].active(true);
                                        Main.tile[i, l].type = 113;
                                        Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(2, 8));
                                        while (Main.tile[i, l].frameX == 90)
                                        {
                                            Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(2, 8));
                                        }
                                    }
                                    if (Main.netMode == 1)
                                    {
                                        NetMessage.SendTileSquare(-1, i, l, 1);
                                    }
                                }
                                else if (Main.tile[i, l + 1].type == 60)
                                {
                                    Main.tile[i, l].active(true);
                                    Main.tile[i, l].type = 74;
                                    Main.tile[i, l].frameX = (short)(18 * Main.rand.Next(9, 17));
                                    if (Main.netMode == 1)
                                    {
                                        NetMessage.SendTileSquare(-1, i, l, 1);
                                    }
                                }
                                // Any cell that passed the placement test kills the projectile,
                                // even when the type below matched none of the three cases and
                                // nothing was placed.
                                p.Kill();
                            }
                        }
                    }
                }
            }
            else if (aiStyle == 133)
            {
                // Style 133: on its first tick, type 697 clears every existing type 698 projectile
                // and lays a fresh ring; on any later tick it kills itself.
                if (p.ai[0] == 0f && p.type == 697)
                {
                    for (int i = 0; i < Main.projectile.Length; i++)
                    {
                        if (Main.projectile[i].type == 698)
                            Main.projectile[i].Kill();
                    }
                    // Sixty 6° steps add up to exactly one turn, so the points sit evenly on a 120
                    // px circle around the local player. The positions are computed once, so the
                    // ring does not follow the player afterwards.
                    Vector2[] arrayOuter = new Vector2[60];
                    for (int i = 0; i < 60; i++)
                    {
                        p.circularAngle += 0.10471976f;
                        arrayOuter[i] = new Vector2((float)Math.Cos((double)p.circularAngle) * 120f + Main.player[Main.myPlayer].Center.X - 10f, (float)Math.Sin((double)p.circularAngle) * 120f + Main.player[Main.myPlayer].Center.Y - 10f);
                    }
                    foreach (Vector2 item in arrayOuter)
                    {
                        // Each ring point spawns a motionless type 698 with damage 48 and
                        // knockback 10, owned by the local player.
                        Projectile.NewProjectile(item.X, item.Y, 0f, 0f, 698, 48, 10f, Main.myPlayer, 0f, 0f);
                    }
                }
                else if (p.type == 697)
                    p.Kill();
                // ai[0] counts ticks for both types. Type 697 only ever reads 0 here, and type 698
                // uses the count as its lifetime.
                p.ai[0]++;
                if (p.type == 698)
                {
                    // A type 698 lives until ai[0] reaches 3600 and emits two gravity-free dusts
                    // per tick, spawned from its center rather than its corner.
                    if (p.ai[0] < 3600f)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            int num = Dust.NewDust(p.Center, p.width, p.height, 75, 0f, 0f, 100, default(Color), 1f);
                            Main.dust[num].noGravity = true;
                        }
                    }
                    else
                        p.Kill();
                }
            }
            else if (aiStyle == 134)
            {
                // Style 134 adds 0.04 px per tick of downward acceleration and keeps the sprite
                // along its velocity.
                p.velocity.Y += 0.04f;
                p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
            }
            else if (aiStyle == 135)
            {
                // The counter must exceed 5, so the frame advances every 6 ticks, cycling through
                // frames 0–3.
                p.frameCounter++;
                if (p.frameCounter > 5)
                {
                    p.frame++;
                    p.frameCounter = 0;
                }
                if (p.frame > 3)
                    p.frame = 0;
                p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                // The sprite is turned a quarter turn past the travel angle.
                p.rotation += MathHelper.ToRadians(90f);
                if (p.type == 700)
                {
                    // After 94 ticks, type 700 fades by 10 alpha per tick; starting from 0, it
                    // passes 255 and dies 26 ticks later.
                    p.ai[0]++;
                    if (p.ai[0] > 94f)
                    {
                        p.alpha += 10;
                        if (p.alpha > 255)
                            p.Kill();
                    }
                    // Every 10 ticks type 700 fires a type 701 at speed 9 and 78 damage. It adds a
                    // random angle of up to ±360° to its rotation, so the direction is effectively
                    // any way round.
                    if (p.ai[0] % 10f == 0f)
                    {
                        float num = MathHelper.ToRadians(Main.rand.Next(-360, 361));
                        Vector2 vector = new Vector2((float)Math.Cos((double)(p.rotation + num)), (float)Math.Sin((double)(p.rotation + num)));
                        vector *= 9f;
                        Projectile.NewProjectile(p.Center.X, p.Center.Y, -vector.X, -vector.Y, 701, 78, 2f, Main.myPlayer, 0f, 0f);
                    }
                }
                else if (p.type == 701)
                {
                    // Type 701 spawns nothing and follows the same 94-tick delay and fade as its
                    // parent.
                    p.ai[0]++;
                    if (p.ai[0] > 94f)
                    {
                        p.alpha += 10;
                        if (p.alpha > 255)
                            p.Kill();
                    }
                }
            }
            else if (aiStyle == 136)
            {
                // Style 136 animates frames 0–3 every 6 ticks and points along its travel.
                p.frameCounter++;
                if (p.frameCounter > 5)
                {
                    p.frame++;
                    p.frameCounter = 0;
                }
                if (p.frame > 3)
                    p.frame = 0;
                p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                // Fades by 9 alpha per tick with no delay; from 0 it passes 255 on tick 29 (9·29 =
                // 261), which sets its lifetime.
                p.alpha += 9;
                if (p.alpha > 255)
                    p.Kill();
            }
            else if (aiStyle == 137)
            {
                // Style 137 alternates frames 0 and 1, switching every 5 ticks.
                p.frameCounter++;
                if (p.frameCounter > 4)
                {
                    p.frame++;
                    p.frameCounter = 0;
                }
                if (p.frame > 1)
                    p.frame = 0;
                p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                float num = p.Center.X;
                float num2 = p.Center.Y;
                float num3 = 400f;
                bool flag = false;
                // Uses the same search and 20:1 blend as style 131, but it homes from the first
                // tick and has no lifetime of its own here.
                for (int i = 0; i < 200; i++)
                {
                    if (Main.npc[i].CanBeChasedBy(p, false) && Collision.CanHit(p.Center, 1, 1, Main.npc[i].Center, 1, 1))
                    {
                        float num4 = Main.npc[i].position.X + (float)(Main.npc[i].width / 2);
                        float num5 = Main.npc[i].position.Y + (float)(Main.npc[i].height / 2);
                        float num6 = (float)(Math.Abs(p.position.X + (float)(p.width / 2) - num4) + Math.Abs(p.position.Y + (float)(p.height / 2) - num5));
                        if (num6 < num3)
                        {
                            num3 = num6;
                            num = num4;
                            num2 = num5;
                            flag = true;
                        }
                    }
                }
                if (flag)
                {
                    float num7 = 8f;
                    Vector2 vector = new Vector2(p.position.X + (float)p.width * 0.5f, p.position.Y + (float)p.height * 0.5f);
                    float num8 = num - vector.X;
                    float num9 = num2 - vector.Y;
                    float num10 = (float)Math.Sqrt((double)(num8 * num8 + num9 * num9));
                    num10 = num7 / num10;
                    num8 *= num10;
                    num9 *= num10;
                    p.velocity.X = (p.velocity.X * 20f + num8) / 21f;
                    p.velocity.Y = (p.velocity.Y * 20f + num9) / 21f;
                }
            }
            else if (aiStyle == 138)
            {
                // Style 138 animates over Main.projFrames[p.type] frames, one every 6 ticks.
                p.frameCounter++;
                if (p.frameCounter > 5)
                {
                    p.frame++;
                    p.frameCounter = 0;
                }
                // The tick the frame wraps back to 0 skips the else, so ai[1] counts only the
                // other ticks.
                if (p.frame >= Main.projFrames[p.type])
                    p.frame = 0;
                else
                {
                    p.ai[1]++;
                    // After 540 counted ticks, alpha goes up by 3 per tick; from 0 the projectile
                    // dies about 86 ticks later (3·86 = 258).
                    if (p.ai[1] > 540f)
                    {
                        p.alpha += 3;
                        if (p.alpha > 255)
                        {
                            p.Kill();
                        }
                    }
                }
            }
            else if (aiStyle == 139)
            {
                p.frameCounter++;
                if (p.frameCounter > 5)
                {
                    p.frame++;
                    p.frameCounter = 0;
                }
                // Style 139 uses the same frame cycling, and again the wrap tick skips everything
                // in the else.
                if (p.frame >= Main.projFrames[p.type])
                {
                    p.frame = 0;
                }
                else
                {
                    p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                    // The sprite is turned a quarter turn back from the travel angle.
                    p.rotation -= MathHelper.ToRadians(90f);
                    p.ai[1]++;
                    // After 140 counted ticks it fades by 2 alpha per tick; from 0 it dies about
                    // 128 ticks later.
                    if (p.ai[1] > 140f)
                    {
                        p.alpha += 2;
                        if (p.alpha > 255)
                        {
                            p.Kill();
                        }
                    }
                    // num is the dust type for the coloured flecks below, picked from five values,
                    // or from three when the type is 706.
                    int num = Utils.SelectRandom<int>(Main.rand, new int[]
                    {
                        242,
                        73,
                        72,
                        71,
                        255
                    });
                    if (p.type == 706)
                    {
                        num = Utils.SelectRandom<int>(Main.rand, new int[]
                        {
                            242,
                            59,
                            88
                        });
                    }
                    // One tick in twelve adds a type 31 dust. UnitX is turned by a small random
                    // angle (0.196 rad, π/16, as the limit) and then by the travel angle, and
                    // negated to point backwards. It is placed half a width behind the center plus
                    // twice the velocity ahead.
                    if (Main.rand.Next(12) == 0)
                    {
                        for (int i = 0; i < 1; i++)
                        {
                            Vector2 vector = Utils.RotatedByRandom(Vector2.UnitX, 0.19634954631328583);
                            double rotation = Utils.ToRotation(p.velocity);
                            vector = -Utils.RotatedBy(vector, rotation, default(Vector2));
                            int num2 = Dust.NewDust(p.position, p.width, p.height, 31, 0f, 0f, 100, default(Color), 1f);
                            Main.dust[num2].velocity *= 0.1f;
                            Main.dust[num2].position = p.Center + vector * (float)p.width / 2f + p.velocity * 2f;
                            Main.dust[num2].fadeIn = 0.9f;
                        }
                    }
                    // One tick in 64 adds a fainter dust (alpha 155, scale 0.8) with double the
                    // angle limit, and half of these also get fadeIn 1.4.
                    if (Main.rand.Next(64) == 0)
                    {
                        for (int i = 0; i < 1; i++)
                        {
                            Vector2 vector2 = Utils.RotatedByRandom(Vector2.UnitX, 0.39269909262657166);
                            double rotation2 = Utils.ToRotation(p.velocity);
                            vector2 = -Utils.RotatedBy(vector2, rotation2, default(Vector2));
                            int num3 = Dust.NewDust(p.position, p.width, p.height, 31, 0f, 0f, 155, default(Color), 0.8f);
                            Main.dust[num3].velocity *= 0.3f;
                            Main.dust[num3].position = p.Center + vector2 * (float)p.width / 2f;
                            if (Main.rand.Next(2) == 0)
                            {
                                Main.dust[num3].fadeIn = 1.4f;
                            }
                        }
                    }
                    // One tick in four adds two gravity-free dusts of type num within a π/4 limit,
                    // along the trailing half-width.
                    if (Main.rand.Next(4) == 0)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            Vector2 vector3 = Utils.RotatedByRandom(Vector2.UnitX, 0.7853981852531433);
                            double rotation3 = Utils.ToRotation(p.velocity);
                            vector3 = -Utils.RotatedBy(vector3, rotation3, default(Vector2));
                            int num4 = Dust.NewDust(p.position, p.width, p.height, num, 0f, 0f, 0, default(Color), 1.2f);
                            Main.dust[num4].velocity *= 0.3f;
                            Main.dust[num4].noGravity = true;
                            Main.dust[num4].position = p.Center + vector3 * (float)p.width / 2f;
                            if (Main.rand.Next(2) == 0)
                            {
                                Main.dust[num4].fadeIn = 1.4f;
                            }
                        }
                    }
                    // Type 634 adds a chosen-colour dust on one tick in twelve, and type 635 a
                    // larger 1.5-scale one on one tick in three.
                    if (Main.rand.Next(12) == 0 && p.type == 634)
                    {
                        for (int i = 0; i < 1; i++)
                        {
                            Vector2 vector4 = Utils.RotatedByRandom(Vector2.UnitX, 0.19634954631328583);
                            double rotation4 = Utils.ToRotation(p.velocity);
                            vector4 = -Utils.RotatedBy(vector4, rotation4, default(Vector2));
                            int num5 = Dust.NewDust(p.position, p.width, p.height, num, 0f, 0f, 100, default(Color), 1f);
                            Main.dust[num5].velocity *= 0.3f;
                            Main.dust[num5].position = p.Center + vector4 * (float)p.width / 2f;
                            Main.dust[num5].fadeIn = 0.9f;
                            Main.dust[num5].noGravity = true;
                        }
                    }
                    if (Main.rand.Next(3) == 0 && p.type == 635)
                    {
                        for (int i = 0; i < 1; i++)
                        {
                            Vector2 vector5 = Utils.RotatedByRandom(Vector2.UnitX, 0.19634954631328583);
                            double rotation5 = Utils.ToRotation(p.velocity);
                            vector5 = -Utils.RotatedBy(vector5, rotation5, default(Vector2));
                            int num6 = Dust.NewDust(p.position, p.width, p.height, num, 0f, 0f, 100, default(Color), 1f);
                            Main.dust[num6].velocity *= 0.3f;
                            Main.dust[num6].position = p.Center + vector5 * (float)p.width / 2f;
                            Main.dust[num6].fadeIn = 1.2f;
                            Main.dust[num6].scale = 1.5f;
                            Main.dust[num6].noGravity = true;
                        }
                    }
                }
            }
            else if (aiStyle == 140)
            {
                // Style 140 falls with 0.09 px per tick of gravity and spins about 0.197 rad
                // (about 11.3°) per tick.
                p.velocity.Y += 0.09f;
                p.rotation += 0.19703424f;
                // Checks NPC indices 0–199 for overlap with the projectile and moves it onto the
                // center of each NPC it overlaps. The rectangle is rebuilt from p.position on
                // every pass, so later NPCs are tested at the snapped position.
                for (int i = 0; i < 200; i++)
                {
                    Rectangle rectangle = new Rectangle((int)Main.npc[i].position.X, (int)Main.npc[i].position.Y, Main.npc[i].width, Main.npc[i].height);
                    if (rectangle.Intersects(new Rectangle((int)p.position.X, (int)p.position.Y, p.width, p.height)))
                    {
                        p.Center = Main.npc[i].Center;
                        // The projectile dies when an NPC it overlaps has life 0 or less.
                        if (Main.npc[i].life <= 0)
                        {
                            p.Kill();
                        }
                    }
                }
            }
            else if (aiStyle == 141)
            {
                // Style 141 has cases for types 713, 714, 715, 716 and 717.
                if (p.type == 713)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Type 713 spawns three motionless, gravity-free dusts per tick at its
                        // center, with types 272–278, since Next(0,7) yields 0–6.
                        int num = Dust.NewDust(p.Center, 0, 0, 272 + Main.rand.Next(0, 7), 0f, 0f, 50, default(Color), 1.13f);
                        Main.dust[num].noGravity = true;
                        Main.dust[num].velocity = new Vector2(0f, 0f);
                    }
                }
                else if (p.type == 714)
                {
                    // Types 714 and 715 point along their travel and add light at their center
                    // each tick, each with its own fixed RGB.
                    p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                    Lighting.AddLight(p.Center, new Vector3(0.384f, 0.081f, 0.687f));
                }
                else if (p.type == 715)
                {
                    p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                    Lighting.AddLight(p.Center, new Vector3(0.057f, 0.564f, 0.708f));
                }
                else if (p.type == 716 || p.type == 717)
                {
                    // Types 716 and 717 point along their travel and die on tick 16, because ai[0]
                    // is checked after it is raised.
                    p.rotation = (float)Math.Atan2(p.velocity.Y, p.velocity.X);
                    p.ai[0]++;
                    if (p.ai[0] > 15f)
                    {
                        p.Kill();
                    }
                }
            }
        }
    }
}
