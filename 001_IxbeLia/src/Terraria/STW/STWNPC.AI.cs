/*
 * Runs per-tick custom AI for NPCs through one static method, STWAI. A block for NPC type 571 on
 * the tutorial map runs first, whatever its aiStyle. After that, the code dispatches on aiStyle or
 * type to one behaviour: a hovering bouncer, walking goblins, portals, a teleporting caster, a
 * three-phase caster (572) with its barrier (573) and lanterns (574), a leashed lunging walker
 * (577), spawner styles (578, 583), and a dormant NPC (584) that turns into a walker (585). State
 * is kept in the NPC's ai and localAI slots, and some NPCs read each other's slots by index. The
 * method returns false for type 574 and at the end of the last fallback branch, and true on every
 * other path.
 */
using System;
using System.Collections.Generic;
using Terraria.STWID;
using Terraria.STW.Map;
using Terraria.DataStructures;
using Microsoft.Xna.Framework;
using Terraria.Graphics.Effects;
using Terraria.GameContent.Achievements;
using Terraria.ID;
using Terraria.UI;
using Terraria.GameContent.UI;
using Terraria.GameContent.UI.States;

namespace Terraria.STW
{
	public partial class STWNPC : NPC

	{

        /// <summary>
        /// Each branch owns the meaning of the ai and localAI slots for its NPCs, so a slot's
        /// meaning changes from branch to branch. Changes to one slot must be checked against every
        /// other read of it in that same branch.
        /// </summary>
        public static bool STWAI(NPC npc)
        {
            // This block runs before the aiStyle dispatch below, so type 571 also gets the
            // behaviour its aiStyle selects.
            if (npc.type == 571 && Main.currentMap == Main.TutorialIsland)
            {
                // This applies while the local player is inside the tutorial mountain zone and the
                // quest status is 23. If the NPC is outside that zone, it is moved to a fixed
                // world position every tick until it is back inside.
                if (Main.player[Main.myPlayer].zoneTutorialMountain && Main.player[Main.myPlayer].questStatusMap[STWQuestID.TutorialTroubles] == 23 && !STWMap.checkZoneAreas(Main.npc[npc.whoAmI], STWZoneID.TutorialMountain))
                {
                    npc.position.X = 45200;
                    npc.position.Y = 4208;
                }
                // Pixel coordinates are divided by 16 to give tile coordinates, which is the unit
                // the Area below uses.
                int tileX = (int)npc.position.X / 16;
                int tileY = (int)npc.position.Y / 16;
                // The Area is built from tile bounds 2750..2900 horizontally and 225..275
                // vertically. It is rebuilt each tick.
                Area area = new Area(2750, 225, 2900, 275, "");
                if (area.containsLocation(tileX, tileY))
                {
                    // Inside the area the NPC cannot be harmed by two separate means: the damage
                    // flag, and a damage multiplier of zero.
                    npc.dontTakeDamage = true;
                    npc.takenDamageMultiplier = 0f;
                    if (NPC.AnyNPCs(572))
                    {
                        NPC barrier = getNPC(572);
                        if (barrier != null)
                        {
                            // localAI[2] is a tick counter that advances only while the NPC is in
                            // the area and an NPC of type 572 exists. The post-increment tests the
                            // old value, so a message appears on the first such tick (counter 0)
                            // and then every 180 ticks.
                            if (npc.localAI[2]++ % 180 == 0)
                            {
                                String text = "";
                                // The hint follows the phase stored in ai[0] of the type 572 NPC
                                // (0, 1 or 2, set in that NPC's branch below). If ai[0] is any
                                // other value, text stays empty and an empty message is still
                                // posted.
                                if (barrier.ai[0] == 0)
                                {
                                    text = "Use Magic to break his shield!";
                                    // The later checks overwrite text, so the last threshold
                                    // passed wins. With a counter of 20000, for example, the
                                    // second line is shown, and above 36000 the third line is
                                    // shown.
                                    if (npc.localAI[2] > 18000)
                                    {
                                        text = "I should've picked a better adventurer...";
                                    }
                                    if (npc.localAI[2] > 36000)
                                    {
                                        text = "I'm dying of old age... Even I could do better than this!";
                                    }
                                }
                                else if (barrier.ai[0] == 1)
                                {
                                    text = "Fire back with Ranged!";
                                }
                                else if (barrier.ai[0] == 2)
                                {
                                    text = "Use Melee to knock him away!";
                                }
                                // The message goes to the same NPC through its slot in Main.npc.
                                // The text length is passed as the last argument.
                                Main.npc[npc.whoAmI].chatOverhead.NewMessage(text, Color.White, text.Length);
                            }
                        }
                    }
                }
            }
            // aiStyle -1 is a hovering bouncer. ai[0] is 0 while it rests, nonzero once woken, and
            // forced to 2 near death.
            if (npc.aiStyle == -1)
            {
                npc.noGravity = false;
                npc.TargetClosest(true);
                // Near death, life is clamped at 10 and the NPC is made invulnerable, so this
                // style cannot be killed through damage. Setting ai[0] to 2 also means a resting
                // NPC is woken.
                if (npc.life <= 10 && npc.ai[0] < 3)
                {
                    npc.ai[0] = 2f;
                    npc.life = 10;
                    npc.dontTakeDamage = true;
                }
                if (npc.ai[0] == 0f)
                {
                    // A horizontal speed of zero and a vertical speed between 0 and 0.3 count as
                    // resting. Any other velocity, such as being knocked back, wakes the NPC and
                    // reverses its facing.
                    if (!(npc.velocity.X == 0f && npc.velocity.Y >= 0f && npc.velocity.Y <= 0.3))
                    {
                        npc.ai[0] = 1f;
                        npc.netUpdate = true;
                        npc.direction = -npc.direction;
                    }
                    else
                    {
                        Rectangle victim = new Rectangle((int)Main.player[npc.target].position.X, (int)Main.player[npc.target].position.Y, Main.player[npc.target].width, Main.player[npc.target].height);
                        // The danger zone is the NPC's hitbox grown by 100 pixels on every side.
                        // The NPC also wakes if it has lost any life.
                        Rectangle danger = new Rectangle((int)npc.position.X - 100, (int)npc.position.Y - 100, npc.width + 200, npc.height + 200);
                        if (danger.Intersects(victim) || npc.life < npc.lifeMax)
                        {
                            npc.ai[0] = 1f;
                            npc.netUpdate = true;
                            npc.direction = -npc.direction;
                        }
                    }
                }
                else if (!Main.player[npc.target].dead)
                {
                    // A wall hit reverses the facing and sends the NPC back at half its previous
                    // horizontal speed.
                    if (npc.collideX) //on colliding horizontally, bounce
                    {
                        npc.direction *= -1;
                        npc.velocity.X = npc.oldVelocity.X * -0.5f;
                        // After a bounce, horizontal speed is at least 2 pixels per tick away from
                        // the wall. For example, hitting at 3 gives -1.5, which is raised to 2 in
                        // magnitude in the new facing.
                        if (npc.direction == -1 && npc.velocity.X > 0f && npc.velocity.X < 2f) npc.velocity.X = 2f;
                        if (npc.direction == 1 && npc.velocity.X < 0f && npc.velocity.X > -2f) npc.velocity.X = -2f;
                    }
                    if (npc.collideY) //on colliding vertically, bounce
                    {
                        npc.velocity.Y = npc.oldVelocity.Y * -0.5f;
                        if (npc.velocity.Y > 0f && npc.velocity.Y < 1f) npc.velocity.Y = 1f;
                        if (npc.velocity.Y < 0f && npc.velocity.Y > -1f) npc.velocity.Y = -1f;
                    }
                    // Each tick speed changes by 0.1 in the facing direction, or 0.15 while still
                    // moving the other way (0.05 extra). Speed is held at 3 in the facing
                    // direction. For example, a horizontal speed of 1 while facing left becomes
                    // 0.9 and then 0.85.
                    if (npc.direction == -1 && npc.velocity.X > -3f) //move left and right, faster
                    {
                        npc.velocity.X = npc.velocity.X - 0.1f;
                        if (npc.velocity.X > 3f)
                        {
                            npc.velocity.X = npc.velocity.X - 0.1f;
                        }
                        else if (npc.velocity.X > 0f)
                        {
                            npc.velocity.X = npc.velocity.X - 0.05f;
                        }
                        if (npc.velocity.X < -3f)
                        {
                            npc.velocity.X = -3;
                        }
                    }
                    else if (npc.direction == 1 && npc.velocity.X < 3f)
                    {
                        npc.velocity.X = npc.velocity.X + 0.1f;
                        if (npc.velocity.X < -3f)
                        {
                            npc.velocity.X = npc.velocity.X + 0.1f;
                        }
                        else if (npc.velocity.X < 0f)
                        {
                            npc.velocity.X = npc.velocity.X + 0.05f;
                        }
                        if (npc.velocity.X > 3f)
                        {
                            npc.velocity.X = 3;
                        }
                    }
                    // The probe column is one tile ahead in the facing direction, starting at the
                    // tile that holds the NPC's feet.
                    int tileX = (int)((npc.position.X + (npc.width / 2)) / 16f) + npc.direction;
                    int tileY = (int)((npc.position.Y + npc.height) / 16f);
                    bool noGround = true;
                    int depth = 15;
                    bool nearGround = false;
                    // The scan goes down up to 15 tiles and stops at the first active solid tile
                    // or any tile with liquid. Both count as ground, so the NPC also hovers over
                    // water.
                    for (int y = tileY; y < tileY + depth; ++y)
                    {
                        // A null tile is replaced by a new Tile, so this scan can write into the
                        // world tile array.
                        if (Main.tile[tileX, y] == null)
                        {
                            Main.tile[tileX, y] = new Tile();
                        }
                        if (Main.tile[tileX, y].nactive() && Main.tileSolid[(int)Main.tile[tileX, y].type] || Main.tile[tileX, y].liquid > (byte)0)
                        {
                            // Ground within the first 5 tiles counts as near, which adds extra
                            // lift below.
                            if (y < tileY + 5)
                            {
                                nearGround = true;
                            }
                            noGround = false;
                            break;
                        }
                    }
                    // With no ground, the NPC sinks by 0.05 per tick. With ground, it rises by
                    // 0.1, or by 0.3 in total when the ground is near. Vertical speed is then
                    // limited to the range -4 to 2, which keeps it floating at a short height.
                    if (noGround)
                    {
                        npc.velocity.Y = npc.velocity.Y + 0.05f;
                    }
                    else
                    {
                        npc.velocity.Y = npc.velocity.Y - 0.1f;
                    }
                    if (nearGround)
                    {
                        npc.velocity.Y = npc.velocity.Y - 0.2f;
                    }
                    if (npc.velocity.Y > 2f)
                    {
                        npc.velocity.Y = 2f;
                    }
                    if (npc.velocity.Y < -4f)
                    {
                        npc.velocity.Y = -4f;
                    }
                }
            }
            else if (isBiomeGoblinAI(npc.aiStyle))
            {
                // Goblin-style NPCs have confused set every tick, and their sprite faces the way
                // they move.
                npc.confused = true;
                npc.spriteDirection = npc.direction;
                // They stand still until the target player is closer than 500 by
                // distanceToTargetPlayer or until they have taken damage. After that, WalkerAI
                // runs with 4 and 0.1.
                if (distanceToTargetPlayer(npc, 0, 0) < 500f || npc.life < npc.lifeMax)
                {
                    WalkerAI(npc, 4f, 0.1f);
                }
            }
            else if (isBiomePortal(npc))
            {
                //PORTAL STUFF
                if (npc.ai[0] == 0f)
                {
                    // On the first tick (ai[0] 0), a 7 by 7 tile area centred on the portal is
                    // registered as an instance area leading to GetPortalWorld for this type.
                    // ai[0] is then set to 1 so this is done only once.
                    Area area = new Area((int)(npc.position.X / 16) - 3, (int)(npc.position.Y / 16) - 3, (int)(npc.position.X / 16) + 3, (int)(npc.position.Y / 16) + 3, "");
                    Main.currentMap.AddInstanceAreas(area, GetPortalWorld(npc.type), MaxMoonLordCountdown, true, false, false, false, null);
                    npc.ai[0] = 1f;
                }
                // The portal deactivates itself when every instance portal on the map leads to a
                // PlayerHouse. This includes the case where the list is empty.
                bool onlyPlayerHouses = true;
                foreach (Tuple<Area, WorldType> tup in Main.currentMap.instancePortals)
                {
                    if (tup.Item2 != WorldType.PlayerHouse)
                    {
                        onlyPlayerHouses = false;
                        break;
                    }
                }
                if (onlyPlayerHouses) npc.active = false;
            }
            else if (npc.aiStyle == 550)
            {
                // aiStyle 550 delegates its movement to TeleportCasterAI and adds a close-range
                // attack.
                TeleportCasterAI(npc, 200f, 1, 1, 3);
                // Within 80 of the target, one projectile of type 654 is fired each tick. It is
                // aimed by the angle from the NPC's centre to the player's centre and moves at
                // speed 6.
                if (STWUtils.DistanceBetweenEntities(npc, Main.player[npc.target]) < 80f)
                {
                    Vector2 toPlayer = Main.player[npc.target].Center - npc.Center;
                    float rotation = (float)Math.Atan2((double)toPlayer.Y, (double)toPlayer.X);
                    Vector2 projVector = new Vector2(6, 0).RotatedBy((double)rotation, default(Vector2));
                    Projectile.NewProjectile(npc.Center.X, npc.Center.Y, projVector.X, projVector.Y, 654, 5, 7f, 255);
                }
                // On a hit, ai[0] becomes 650 and ai[1] becomes 0. These are the values
                // TeleportCasterAI sees on the next tick.
                if (npc.justHit)
                {
                    npc.ai[0] = 650;
                    npc.ai[1] = 0;
                }
            }
            else
            {
                if (npc.aiStyle == 572)
                {
                    // This is the cleanup path. When the local player has left the tutorial
                    // mountain while the quest status is 23, the encounter is undone and the NPC
                    // deactivates itself.
                    if (!Main.player[Main.myPlayer].zoneTutorialMountain && Main.player[Main.myPlayer].questStatusMap[STWQuestID.TutorialTroubles] == 23)
                    {
                        // localAI[1] holds the index of the barrier spawned in phase 0. The type
                        // is checked because that slot may since have been reused by another NPC.
                        if (Main.npc[(int)npc.localAI[1]].type == 573)
                        {
                            Main.npc[(int)npc.localAI[1]].active = false;
                        }
                        if (Filters.Scene["STWBoss"].IsActive())
                        {
                            Filters.Scene.Deactivate("STWBoss", new object[] { Main.player[Main.myPlayer].position, new object[0] });
                        }
                        // Saved crystal tiles are restored at their positions, in both the
                        // foreground and background dictionaries. Positions whose tile type is
                        // already 385 are skipped. Each restored tile is reframed with
                        // WorldGen.SquareTileFrame.
                        foreach (KeyValuePair<Point, Tile> j in TutorialIsland.corruptionCrystal)
                        {
                            if (Main.tile[j.Key.X, j.Key.Y].type != 385)
                            {
                                Main.tile[j.Key.X, j.Key.Y] = new Tile();
                                Main.tile[j.Key.X, j.Key.Y].CopyFrom(j.Value);
                                WorldGen.SquareTileFrame(j.Key.X, j.Key.Y, false);
                            }
                        }
                        foreach (KeyValuePair<Point, Tile> j in TutorialIsland.backgroundCorruptionCrystal)
                        {
                            if (Main.tile[j.Key.X, j.Key.Y].type != 385)
                            {
                                Main.tile[j.Key.X, j.Key.Y] = new Tile();
                                Main.tile[j.Key.X, j.Key.Y].CopyFrom(j.Value);
                                WorldGen.SquareTileFrame(j.Key.X, j.Key.Y, false);
                            }
                        }
                        // Returning here skips the rest of the method for this tick.
                        npc.active = false;
                        return true;
                    }
                    else
                    {
                        if (!Filters.Scene["STWBoss"].IsActive())
                        {
                            Filters.Scene.Activate("STWBoss", Main.player[Main.myPlayer].position);
                        }
                        // The scene filter's intensity fades with the phase tick counter ai[1].
                        // For example, ai[1] = 90 gives 0.5, and 180 or more gives full intensity.
                        Filters.Scene["STWBoss"].GetShader().UseIntensity(MathHelper.Clamp((npc.ai[1]) / 180f, 0f, 1f));
                        // The phase is chosen from life every tick: 50 or less gives phase 2,
                        // below 100 gives phase 1, and otherwise phase 0 while the barrier is
                        // alive. Phase 1 also sets localAI[3] to 1, the side multiplier that phase
                        // 2 reads.
                        if (npc.life <= 50)
                        {
                            npc.ai[0] = 2;
                        }
                        else if (npc.life < 100)
                        {
                            npc.ai[0] = 1;
                            npc.localAI[3] = 1;
                        }
                        else if (npc.localAI[0] == -1)
                        {
                            // localAI[0] is -1 only after a barrier has been spawned. Phase 0 ends
                            // as soon as that barrier is no longer active.
                            if (Main.npc[(int)npc.localAI[1]].active)
                            {
                                npc.ai[0] = 0;
                            }
                            else
                            {
                                npc.ai[0] = 1;
                            }
                        }
                        // In phase 0 only magic can hurt this NPC. Vertical speed follows a cosine
                        // of ai[1] / 60, which makes it bob in place.
                        if (npc.ai[0] == 0)
                        {
                            npc.immuneToMagic = false;
                            npc.immuneToMelee = true;
                            npc.immuneToRange = true;
                            npc.velocity.Y = 0.25f * (float)Math.Cos(npc.ai[1] / 60d);
                            // The barrier is spawned once, on the first phase 0 tick, and not when
                            // Main.netMode is 1. The guards on ai[3] and localAI[0] stop it from
                            // spawning a second time.
                            if (npc.ai[3] == 0 && npc.localAI[0] == 0 && Main.netMode != 1)
                            {
                                int barrier = NPC.NewNPC((int)npc.Center.X, (int)npc.Center.Y, 573, npc.whoAmI, npc.whoAmI, 0, 0, 0, 255);
                                // ai[3] stores the barrier index plus one, so 0 still means that
                                // no barrier exists. localAI[1] keeps the plain index for the
                                // checks above.
                                npc.ai[3] = barrier + 1;
                                npc.localAI[0] = -1;
                                npc.localAI[1] = barrier;
                                npc.netUpdate = true;
                                // The barrier's ai[0] is given this NPC's index, which is how the
                                // barrier branch finds its host.
                                Main.npc[barrier].ai[0] = npc.whoAmI;
                                Main.npc[barrier].netUpdate = true; 
                            }
                            int lightCount = 0;
                            int compCount = 0;
                            // All 200 NPC slots are scanned to count active type 572 and type 574
                            // NPCs.
                            for (int j = 0; j < 200; j++)
                            {
                                if (Main.npc[j].active)
                                {
                                    if (Main.npc[j].type == 572)
                                    {
                                        compCount++;
                                    }
                                    if (Main.npc[j].type == 574)
                                    {
                                        lightCount++;
                                    }
                                }
                            }
                            if (compCount > 0)
                            {
                                // Integer division shares the lanterns among all casters. For
                                // example, 2 casters and 7 lanterns give 3 each. With no caster
                                // counted, ai[2] keeps its previous value.
                                lightCount = lightCount / compCount;
                                npc.ai[2] = lightCount;
                            }
                            // ai[1] advances every phase 0 tick because the increment comes before
                            // the &&. A lantern is spawned when the old value is a multiple of 180
                            // and the share is at most 3, which allows up to 4 per caster.
                            if (npc.ai[1]++ % 180 == 0 && npc.ai[2] <= 3)
                            {
                                float spawnX = npc.Center.X;
                                float spawnY = npc.Center.Y;
                                int lantern = NPC.NewNPC((int)spawnX, (int)spawnY, 574, 0, 0f, 0f, 0f, 0f, 255);
                                // Each lantern starts with a random velocity between -3 and 3 on
                                // each axis, in steps of 0.1.
                                Main.npc[lantern].velocity = new Vector2((float)Main.rand.Next(-30, 31) * 0.1f, (float)Main.rand.Next(-30, 31) * 0.1f);
                                Main.npc[lantern].netUpdate = true;
                                npc.ai[2] += 1;
                            }
                        }
                        else if (npc.ai[0] == 1) //mid-life attack projectiles
                        {
                            // In phase 1 only ranged attacks can hurt this NPC, and it steers
                            // toward a point 200 pixels above its target.
                            npc.TargetClosest(true);
                            npc.immuneToMelee = true;
                            npc.immuneToMagic = true;
                            npc.immuneToRange = false;
                            float spawnX = npc.Center.X;
                            float spawnY = npc.Center.Y;
                            float speed = 4;
                            float inertia = 0.25f;
                            Vector2 npcCenter = new Vector2(npc.Center.X, npc.Center.Y);
                            float targetPlayerVecX = Main.player[npc.target].Center.X - npcCenter.X;
                            float targetPlayerVecY = Main.player[npc.target].Center.Y - npcCenter.Y - 200;
                            float targetPlayerVecLength = (float)Math.Sqrt((targetPlayerVecX * targetPlayerVecX) + (targetPlayerVecY * targetPlayerVecY));
                            // Within 20 pixels of that point, the desired velocity becomes the
                            // current velocity, so the NPC keeps its motion instead of jittering.
                            if (targetPlayerVecLength < 20)
                            {
                                targetPlayerVecX = npc.velocity.X;
                                targetPlayerVecY = npc.velocity.Y;
                            }
                            else
                            {
                                // The offset is scaled to length 4. For example, an offset of
                                // (300, -400) has length 500 and gives a desired velocity of (2.4,
                                // -3.2).
                                targetPlayerVecLength = speed / targetPlayerVecLength;
                                targetPlayerVecX = targetPlayerVecX * targetPlayerVecLength;
                                targetPlayerVecY = targetPlayerVecY * targetPlayerVecLength;
                            }
                            // Each axis moves 0.25 toward the desired value per tick. When the
                            // current and desired signs are opposite, an extra 0.5 is applied, so
                            // the NPC turns around faster.
                            if (npc.velocity.X < targetPlayerVecX)
                            {
                                npc.velocity.X = npc.velocity.X + inertia;
                                if (npc.velocity.X < 0f && targetPlayerVecX > 0f)
                                {
                                    npc.velocity.X = npc.velocity.X + inertia * 2;
                                }
                            }
                            else if (npc.velocity.X > targetPlayerVecX)
                            {
                                npc.velocity.X = npc.velocity.X - inertia;
                                if (npc.velocity.X > 0f && targetPlayerVecX < 0f)
                                {
                                    npc.velocity.X = npc.velocity.X - inertia * 2;
                                }
                            }
                            if (npc.velocity.Y < targetPlayerVecY)
                            {
                                npc.velocity.Y = npc.velocity.Y + inertia;
                                if (npc.velocity.Y < 0f && targetPlayerVecY > 0f)
                                {
                                    npc.velocity.Y = npc.velocity.Y + inertia * 2;
                                }
                            }
                            else if (npc.velocity.Y > targetPlayerVecY)
                            {
                                npc.velocity.Y = npc.velocity.Y - inertia;
                                if (npc.velocity.Y > 0f && targetPlayerVecY < 0f)
                                {
                                    npc.velocity.Y = npc.velocity.Y - inertia * 2;
                                }
                            }
                            // Every 180 ticks, projectile 96 is dropped from the centre with a
                            // downward speed of 4. Its horizontal speed is taken from the NPC's
                            // own.
                            if (npc.ai[1]++ % 180 == 0)
                            {
                                Projectile.NewProjectile(spawnX, spawnY, npc.velocity.X, 4, 96, 5, 0f, 255, 0f, 0f);
                            }
                            // Resetting ai[1] on entry to phase 2 starts that phase's 240-tick
                            // cycle from zero.
                            if (npc.life <= 50)
                            {
                                npc.ai[0] = 2;
                                npc.ai[1] = 0;
                            }
                        }
                        else if (npc.ai[0] == 2)
                        {
                            // In phase 2 only melee can hurt this NPC. localAI[2] switches between
                            // hovering (0) and the move done by setVelocity (1).
                            npc.immuneToMelee = false;
                            npc.immuneToMagic = true;
                            npc.immuneToRange = true;
                            npc.TargetClosest(true);
                            float spawnX = npc.Center.X;
                            float spawnY = npc.Center.Y;
                            if (npc.localAI[2] == 0)
                            {
                                float speed = 4;
                                float inertia = 0.25f;
                                Vector2 npcCenter = new Vector2(npc.Center.X, npc.Center.Y);
                                // The hover point is 200 pixels above the player and shifted
                                // sideways by 200 times localAI[3]. That value is 1 after phase 1,
                                // is flipped by hits, and gives no shift if it is still 0.
                                float targetPlayerVecX = Main.player[npc.target].Center.X - npcCenter.X - (200 * npc.localAI[3]);
                                float targetPlayerVecY = Main.player[npc.target].Center.Y - npcCenter.Y - 200;
                                float targetPlayerVecLength = (float)Math.Sqrt((double)((targetPlayerVecX * targetPlayerVecX) + (targetPlayerVecY * targetPlayerVecY)));
                                if (targetPlayerVecLength < 20)
                                {
                                    targetPlayerVecX = npc.velocity.X;
                                    targetPlayerVecY = npc.velocity.Y;
                                }
                                else
                                {
                                    targetPlayerVecLength = speed / targetPlayerVecLength;
                                    targetPlayerVecX = targetPlayerVecX * targetPlayerVecLength;
                                    targetPlayerVecY = targetPlayerVecY * targetPlayerVecLength;
                                }
                                if (npc.velocity.X < targetPlayerVecX)
                                {
                                    npc.velocity.X = npc.velocity.X + inertia;
                                    if (npc.velocity.X < 0f && targetPlayerVecX > 0f)
                                    {
                                        npc.velocity.X = npc.velocity.X + inertia * 2;
                                    }
                                }
                                else if (npc.velocity.X > targetPlayerVecX)
                                {
                                    npc.velocity.X = npc.velocity.X - inertia;
                                    if (npc.velocity.X > 0f && targetPlayerVecX < 0f)
                                    {
                                        npc.velocity.X = npc.velocity.X - inertia * 2;
                                    }
                                }
                                if (npc.velocity.Y < targetPlayerVecY)
                                {
                                    npc.velocity.Y = npc.velocity.Y + inertia;
                                    if (npc.velocity.Y < 0f && targetPlayerVecY > 0f)
                                    {
                                        npc.velocity.Y = npc.velocity.Y + inertia * 2;
                                    }
                                }
                                else if (npc.velocity.Y > targetPlayerVecY)
                                {
                                    npc.velocity.Y = npc.velocity.Y - inertia;
                                    if (npc.velocity.Y > 0f && targetPlayerVecY < 0f)
                                    {
                                        npc.velocity.Y = npc.velocity.Y - inertia * 2;
                                    }
                                }
                            }
                            else if (npc.localAI[2] == 1)
                            {
                                // setVelocity is called here with 4 and 0.5.
                                setVelocity(npc, 4f, 0.5f, 0, 0);
                            }
                            // The switch to mode 1 and the sound happen when the old ai[1] leaves
                            // a remainder of 180 when divided by 240, that is at 180, 420, 660 and
                            // so on.
                            if (npc.ai[1]++ % 240 == 180)
                            {
                                npc.localAI[2] = 1;
                                Main.PlaySound(36, (int)npc.position.X, (int)npc.position.Y, 0);
                            }
                            // A hit during mode 1 ends it and flips localAI[3]. The next hover
                            // point is then on the other side of the player.
                            if (npc.localAI[2] == 1f && npc.justHit)
                            {
                                npc.localAI[2] = 0;
                                npc.localAI[3] *= -1;
                            }
                        }
                    }
                }
                if (npc.aiStyle == 573)
                {
                    // ai[0] holds the index of the host, written when the host spawned this NPC.
                    int prevestigeIndex = (int)npc.ai[0];
                    if (Main.npc[prevestigeIndex].active && Main.npc[prevestigeIndex].type == 572)
                    {
                        npc.velocity = Vector2.Zero;
                        // The NPC stays centred on its host: the host's centre minus half this
                        // NPC's size. The host's gfxOffY is copied so both are drawn with the same
                        // offset.
                        npc.position = Main.npc[prevestigeIndex].Center;
                        npc.position.X -= npc.width / 2;
                        npc.position.Y -= npc.height / 2;
                        // Light is added at the NPC's centre tile.
                        npc.gfxOffY = Main.npc[prevestigeIndex].gfxOffY;
                        Lighting.AddLight((int)npc.Center.X / 16, (int)npc.Center.Y / 16, 0.1f, 0.5f, 0.7f);
                    }
                    else
                    {
                        // Once the host is inactive or its slot holds another type, the NPC's life
                        // is set to 0, the hit effect is played and the NPC is deactivated.
                        npc.life = 0;
                        npc.HitEffect(0, 10);
                        npc.active = false;
                    }
                }
                else if (npc.type == 574)
                {
                    // Type 574 only rotates toward the player and then returns false.
                    rotateToPlayer(npc, 0.1f, 3.1415f, 0f, 0f);
                    return false;
                }
                else if (npc.aiStyle == 577)
                {
                    npc.spriteDirection = npc.direction;
                    float speed = 2.3f;
                    // The spawn values in ai[2] and ai[3] are copied once into localAI[2] and
                    // localAI[3] as a home point. This must happen before ai[3] is reused as the
                    // lunge counter. It is skipped if either spawn value is 0, which leaves the
                    // home point at (0, 0).
                    if (npc.ai[2] != 0 && npc.ai[3] != 0 && npc.localAI[2] == 0 && npc.localAI[3] == 0)
                    {
                        npc.localAI[2] = npc.ai[2];
                        npc.localAI[3] = npc.ai[3];
                    }
                    // On the ground, a horizontal speed above 8.25 is damped by 0.8 each tick.
                    if ((npc.velocity.X < -8.25f || npc.velocity.X > 8.25f) && npc.velocity.Y == 0f)
                    {
                        npc.velocity *= 0.8f;
                    }
                    // Knockback resistance is reset every tick, and then cleared to 0 while
                    // lunging (ai[0] 1) or returning home.
                    npc.knockBackResist = .45f * Main.knockBackMultiplier;
                    if (npc.ai[0] == 1)
                    {
                        npc.knockBackResist = 0f;
                    }
                    else
                    {
                        Vector2 pos = new Vector2(npc.localAI[2], npc.localAI[3]);
                        // More than 1400 pixels from home, the NPC starts returning (localAI[0]
                        // 1). It turns toward home once, and TargetClosest is not called while it
                        // returns.
                        if (npc.Distance(pos) > 1400 && npc.localAI[0] == 0)
                        {
                            npc.localAI[0] = 1;
                            npc.direction = npc.DirectionTo(pos).X < 0f ? -1 : 1;
                        }
                        else if (npc.localAI[0] == 1)
                        {
                            // While returning, speed is 4.6 instead of 2.3. Within 100 pixels of
                            // home it heals fully and stops returning.
                            speed += 2.3f;
                            npc.knockBackResist = 0;
                            if (npc.Distance(pos) < 100)
                            {
                                npc.life = npc.lifeMax;
                                npc.localAI[0] = 0;
                            }
                        }
                        else
                        {
                            npc.TargetClosest(true);
                        }
                    }
                    // The lunge needs a clear line from the NPC's centre to the target's centre.
                    if (Collision.CanHit(npc.Center, 1, 1, Main.player[npc.target].Center, 1, 1))
                    {
                        Vector2 pVec = Main.player[npc.target].Center - npc.Center;
                        float pDis = pVec.Length();
                        // ai[3] from 0 to 10 allows 11 lunge ticks. On the ground a lunge begins
                        // with a jump and a horizontal speed boost. Once the NPC is falling, ai[0]
                        // = 1 marks it as airborne.
                        if (pDis <= 100 && npc.ai[3] <= 10)
                        {
                            if (npc.velocity.Y == 0f)
                            {
                                npc.velocity.Y = -(4.6f);
                                npc.velocity.X = npc.velocity.X * 2.3f;
                            }
                            else
                            {
                                if (npc.velocity.Y > 0)
                                {
                                    npc.ai[0] = 1;
                                }
                            }
                            pVec.Normalize();
                            // The pull grows with distance. At 90 pixels it is 4.5 + 0.3 = 4.8,
                            // and it is blended in at 1/30 per tick against 29/30 of the current
                            // velocity.
                            pVec *= (4.5f + (pDis / 300f));
                            // Returning here skips the reset of ai[0] and the walking step, so the
                            // lunge keeps its own motion.
                            npc.velocity = ((npc.velocity * 29f) + pVec) / 30f;
                            npc.ai[3]++;
                            return true;
                        }
                        else
                        {
                            // After a lunge, ai[3] rises only while the target is within 100
                            // pixels. At 100 it resets to 0, so the cooldown lasts 89 close ticks
                            // before lunging is possible again.
                            if (pDis <= 100)
                            {
                                npc.ai[3]++;
                            }
                            if (npc.ai[3] >= 100)
                            {
                                npc.ai[3] = 0;
                            }
                        }
                    }
                    // On every path that does not lunge, the airborne flag is cleared and the NPC
                    // walks at the chosen speed, climbing half bricks.
                    npc.ai[0] = 0;
                    setWalkingVelocity(npc, speed, 0.07f);
                    ClimbHalfBricks(npc);
                    return true;
                }
                else
                {
                    if (npc.aiStyle == 578)
                    {
                        // As with the lanterns, active type 577 NPCs are shared by integer
                        // division among the type 578 NPCs. The result is stored in ai[2].
                        int memberCount = 0;
                        int compCount = 0;
                        for (int j = 0; j < 200; j++)
                        {
                            if (Main.npc[j].active)
                            {
                                if (Main.npc[j].type == 578)
                                {
                                    compCount++;
                                }
                                if (Main.npc[j].type == 577)
                                {
                                    memberCount++;
                                }
                            }
                        }
                        if (compCount > 0)
                        {
                            memberCount = memberCount / compCount;
                            npc.ai[2] = memberCount;
                        }
                        // ai[1] advances every tick. Every 200 ticks, while the share is at most
                        // 2, frame.Y is moved from 0 to the NPC's height.
                        if (npc.ai[1]++ % 200 == 0 && npc.ai[2] <= 2)
                        {
                            if (npc.frame.Y == 0)
                            {
                                npc.frame.Y = npc.height;
                            }
                        }
                    }
                    else if (npc.aiStyle == 583)
                    {
                        // The count of active type 150 NPCs is shared among the type 583 NPCs in
                        // the same way and stored in ai[2].
                        int compCount = 0;
                        int spawnCount = 0;
                        for (int j = 0; j < 200; j++)
                        {
                            if (Main.npc[j].active)
                            {
                                if (Main.npc[j].type == 583)
                                {
                                    compCount++;
                                }
                                if (Main.npc[j].type == 150)
                                {
                                    spawnCount++;
                                }
                            }
                        }
                        if (compCount > 0)
                        {
                            spawnCount = spawnCount / compCount;
                            npc.ai[2] = spawnCount;
                        }
                        if (npc.ai[2] < 1)
                        {
                            // While the share is below 1, a type 150 NPC is spawned at the centre
                            // with a 1 in 1000 chance each tick.
                            int chance = Main.rand.Next(1000);
                            if (chance == 999)
                            {
                                float spawnX = npc.Center.X;
                                float spawnY = npc.Center.Y;
                                int spawned = NPC.NewNPC((int)spawnX, (int)spawnY, 150, 0, 0f, 0f, 0f, 0f, 255);
                                // One in 100 of those spawned NPCs has its display name replaced.
                                if (Main.rand.Next(100) == 0)
                                {
                                    Main.npc[spawned].displayName = "Billy";
                                }
                                Main.npc[spawned].netUpdate = true;
                                // The increment here blocks a second spawn until the next tick's
                                // recount sets ai[2] from the live count again.
                                npc.ai[2] += 1;
                            }
                        }
                    }
                    else if (npc.aiStyle == 584)
                    {
                        npc.TargetClosest(true);
                        // ai[0] is 0 while this NPC is dormant and counts ticks after it is
                        // triggered.
                        if (npc.ai[0] == 0f)
                        {
                            if (npc.target >= 0)
                            {
                                Vector2 npcCenter = new Vector2(npc.position.X + (npc.width * 0.5f), npc.position.Y + (npc.height * 0.5f));
                                float targetX = Main.player[npc.target].position.X + (Main.player[npc.target].width * 0.5f) - npcCenter.X;
                                // The vertical offset is measured to the player's top edge, not to
                                // the centre. Triggering needs a distance under 200 and an
                                // unblocked line between the two hitboxes.
                                float targetY = Main.player[npc.target].position.Y - npcCenter.Y;
                                float targetVecLength = (float)Math.Sqrt((targetX * targetX) + (targetY * targetY));
                                if ((targetVecLength < 200) && (Collision.CanHit(npc.position, npc.width, npc.height, Main.player[npc.target].position, Main.player[npc.target].width, Main.player[npc.target].height)))
                                {
                                    npc.ai[0] = 1f;
                                }
                            }
                            // Moving (anything other than zero horizontal speed and a vertical
                            // speed from 0 to 2) or losing life also triggers the NPC, and then
                            // the method returns early. A trigger that comes only from the player
                            // being close falls through to the final return.
                            if (!((npc.velocity.X == 0f && npc.velocity.Y >= 0f && npc.velocity.Y <= 2f) && (npc.life == npc.lifeMax)))
                            {
                                npc.ai[0] = 1f;
                                return true;
                            }
                        }
                        else
                        {
                            // From the trigger value 1, the counter reaches 4 after three ticks,
                            // 43 after 42 ticks and 54 after 53 ticks.
                            npc.ai[0]++;
                            if (npc.ai[0] == 4f)
                            {
                                // At count 4, if the home tile is at least 4 tiles in and 2 tiles
                                // down, a 3 by 2 block of tiles up and left of home has frameX
                                // raised by 162.
                                if (npc.homeTileX >= 4 && npc.homeTileY >= 2)
                                {
                                    int sendX = npc.homeTileX - 4;
                                    int sendY = npc.homeTileY - 2;
                                    if (sendY == 1030)
                                    {
                                        sendY++;
                                    }
                                    // The shift is applied only when the block's first tile has
                                    // frameX below 54, so a block that has already been shifted is
                                    // not shifted again.
                                    short frameCheck = Main.tile[sendX, sendY].frameX;
                                    if (frameCheck < 54)
                                    {
                                        for (int x = sendX; x < sendX + 3; x++)
                                        {
                                            for (int y = sendY; y < sendY + 2; y++)
                                            {
                                                frameCheck = Main.tile[x, y].frameX;
                                                Main.tile[x, y].frameX = (short)(frameCheck + 162);
                                            }
                                        }
                                    }
                                }
                            }
                            // At count 43, six gore pieces are spawned at vertical offsets of 0,
                            // 20 and 34 pixels, two at each offset.
                            if (npc.ai[0] == 43)
                            {
                                Gore.NewGore(npc.position, npc.velocity, 1008, npc.scale);
                                Gore.NewGore(npc.position, npc.velocity, 1009, npc.scale);
                                Gore.NewGore(new Vector2(npc.position.X, npc.position.Y + 20), npc.velocity, 1010, npc.scale);
                                Gore.NewGore(new Vector2(npc.position.X, npc.position.Y + 20), npc.velocity, 1011, npc.scale);
                                Gore.NewGore(new Vector2(npc.position.X, npc.position.Y + 34), npc.velocity, 1012, npc.scale);
                                Gore.NewGore(new Vector2(npc.position.X, npc.position.Y + 34), npc.velocity, 1013, npc.scale);
                            }
                            if (npc.ai[0] >= 54f)
                            {
                                // The home tile is saved before Transform and written back after
                                // it, so the new type 585 NPC keeps the same home whatever
                                // Transform does to those fields.
                                int sendHomeTile = npc.homeTileX;
                                int sendHomeTile2 = npc.homeTileY;
                                npc.ai[0] = 54;
                                npc.Transform(585);
                                npc.homeTileX = sendHomeTile;
                                npc.homeTileY = sendHomeTile2;
                                return true;
                            }
                        }
                    }
                    // Type 585 walks toward its closest target at 2.5 and requests a network
                    // update every tick.
                    if (npc.type == 585)
                    {
                        npc.TargetClosest(true);
                        npc.spriteDirection = npc.direction;
                        setWalkingVelocity(npc, 2.5f, 0.07f);
                        ClimbHalfBricks(npc);
                        npc.netUpdate = true;
                        return true;
                    }
                    // Styles 578, 583 and 584 that reach this point, and any unhandled style in
                    // this branch, return false.
                    return false;
                }
            }
            // aiStyle -1, goblins, portals, 550, 572 outside this last branch, and the barrier all
            // end here.
            return true;
        }

	}

}
