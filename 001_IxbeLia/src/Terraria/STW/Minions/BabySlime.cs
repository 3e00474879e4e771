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

        public static bool BabySlimeAI(Projectile minion)
        {
            bool attackedNPC = false;
            bool hitNPC = false;
            int num = 10;
            int num4 = 40 * (minion.minionPos + 1) * Main.player[minion.owner].direction;
            if (Main.player[minion.owner].position.X + (float)(Main.player[minion.owner].width / 2) < minion.position.X + (float)(minion.width / 2) - (float)num + (float)num4)
            {
                attackedNPC = true;
            }
            else if (Main.player[minion.owner].position.X + (float)(Main.player[minion.owner].width / 2) > minion.position.X + (float)(minion.width / 2) + (float)num + (float)num4)
            {
                hitNPC = true;
            }
            if (minion.ai[1] == 0f)
            {
                int num5 = 500;
                num5 += 40 * minion.minionPos;
                if (minion.localAI[0] > 0f)
                {
                    num5 += 600;
                }
                STWMinion.SnapToOwner(minion, num5);
            }
            if (minion.ai[0] != 0f)
            {
                float num6 = 0.2f;
                int num7 = 200;
                minion.tileCollide = false;
                Vector2 value = new Vector2(minion.position.X + (float)minion.width * 0.5f, minion.position.Y + (float)minion.height * 0.5f);
                float num8 = (float)(Main.player[minion.owner].position.X + Main.player[minion.owner].width / 2) - value.X;
                num8 -= (float)(40 * Main.player[minion.owner].direction);
                float num9 = 700f;
                bool flag = false;
                int num10 = -1;
                for (int i = 0; i < 200; i++)
                {
                    if (Main.npc[i].CanBeChasedBy(minion, false))
                    {
                        float npcX = Main.npc[i].position.X + (float)(Main.npc[i].width / 2);
                        float npcY = Main.npc[i].position.Y + (float)(Main.npc[i].height / 2);
                        float num13 = Math.Abs((float)(Main.player[minion.owner].position.X + (float)(Main.player[minion.owner].width / 2) - npcX)) + Math.Abs((float)(Main.player[minion.owner].position.Y + (float)(Main.player[minion.owner].height / 2) - npcY));
                        if (num13 < num9)
                        {
                            if (Collision.CanHit(minion.position, minion.width, minion.height, Main.npc[i].position, Main.npc[i].width, Main.npc[i].height))
                            {
                                num10 = i;
                            }
                            flag = true;
                            break;
                        }
                    }
                }
                if (!flag)
                {
                    num8 -= (float)(40 * minion.minionPos * Main.player[minion.owner].direction);
                }
                if (flag && num10 >= 0)
                {
                    minion.ai[0] = 0f;
                }
                float num14 = (float)(Main.player[minion.owner].position.Y + (float)(Main.player[minion.owner].height / 2) - value.Y);
                float num15 = (float)Math.Sqrt((double)(num8 * num8 + num14 * num14));
                float num16 = 10f;
                float num17 = num15;
                if (!(!(num15 < (float)num7) || Main.player[minion.owner].velocity.Y != 0f || minion.position.Y + (float)minion.height > Main.player[minion.owner].position.Y + (float)Main.player[minion.owner].height || Collision.SolidCollision(minion.position, minion.width, minion.height)))
                {
                    minion.ai[0] = 0f;
                    if (minion.velocity.Y < -6f)
                    {
                        minion.velocity.Y = -6f;
                    }
                }
                if (num15 < 60f)
                {
                    num8 = minion.velocity.X;
                    num14 = minion.velocity.Y;
                }
                else
                {
                    num15 = num16 / num15;
                    num8 *= num15;
                    num14 *= num15;
                }
                if (minion.velocity.X < num8)
                {
                    minion.velocity.X = minion.velocity.X + num6;
                    if (minion.velocity.X < 0f)
                    {
                        minion.velocity.X = minion.velocity.X + num6 * 1.5f;
                    }
                }
                if (minion.velocity.X > num8)
                {
                    minion.velocity.X = minion.velocity.X - num6;
                    if (minion.velocity.X > 0f)
                    {
                        minion.velocity.X = minion.velocity.X - num6 * 1.5f;
                    }
                }
                if (minion.velocity.Y < num14)
                {
                    minion.velocity.Y = minion.velocity.Y + num6;
                    if (minion.velocity.Y < 0f)
                    {
                        minion.velocity.Y = minion.velocity.Y + num6 * 1.5f;
                    }
                }
                if (minion.velocity.Y > num14)
                {
                    minion.velocity.Y = minion.velocity.Y - num6;
                    if (minion.velocity.Y > 0f)
                    {
                        minion.velocity.Y = minion.velocity.Y - num6 * 1.5f;
                    }
                }
            }
            else
            {
                bool flag5 = false;
                Vector2 vector3 = Vector2.Zero;
                bool flag6 = false;
                int num21 = 40 * minion.minionPos;
                int num22 = 60;
                minion.localAI[0] -= 1f;
                if (minion.localAI[0] < 0f)
                {
                    minion.localAI[0] = 0f;
                }
                if (minion.ai[1] > 0f)
                {
                    minion.ai[1] -= 1f;
                }
                else
                {
                    float num23 = minion.position.X;
                    float num24 = minion.position.Y;
                    float num25 = 100000f;
                    float num26 = num25;
                    int num27 = -1;
                    for (int j = 0; j < 200; j++)
                    {
                        if (Main.npc[j].CanBeChasedBy(minion, false))
                        {
                            float num28 = Main.npc[j].position.X + (float)(Main.npc[j].width / 2);
                            float num29 = Main.npc[j].position.Y + (float)(Main.npc[j].height / 2);
                            float num30 = Math.Abs(minion.position.X + (float)(minion.width / 2) - num28) + Math.Abs(minion.position.Y + (float)(minion.height / 2) - num29);
                            if (num30 < num25)
                            {
                                if (num27 == -1 && num30 <= num26)
                                {
                                    num26 = num30;
                                    num23 = num28;
                                    num24 = num29;
                                }
                                if (Collision.CanHit(minion.position, minion.width, minion.height, Main.npc[j].position, Main.npc[j].width, Main.npc[j].height))
                                {
                                    num25 = num30;
                                    num23 = num28;
                                    num24 = num29;
                                    num27 = j;
                                }
                            }
                        }
                    }
                    if (num27 == -1 && num26 < num25)
                    {
                        num25 = num26;
                    }
                    if (num27 >= 0)
                    {
                        flag5 = true;
                        vector3 = new Vector2(num23, num24) - minion.Center;
                    }
                    float num31 = 300f;
                    if ((double)minion.position.Y > Main.worldSurface * 16.0)
                    {
                        num31 = 150f;
                    }
                    if (num25 < num31 + num21 && num27 == -1)
                    {
                        float num32 = num23 - (minion.position.X + (float)(minion.width / 2));
                        if (num32 < -5f)
                        {
                            attackedNPC = true;
                            hitNPC = false;
                        }
                        else if (num32 > 5f)
                        {
                            hitNPC = true;
                            attackedNPC = false;
                        }
                    }
                    bool flag7 = false;
                    if (num27 >= 0 && num25 < 800f + num21)
                    {
                        minion.friendly = true;
                        minion.localAI[0] = num22;
                        float num33 = num23 - (minion.position.X + (float)(minion.width / 2));
                        if (num33 < -10f)
                        {
                            attackedNPC = true;
                            hitNPC = false;
                        }
                        else if (num33 > 10f)
                        {
                            hitNPC = true;
                            attackedNPC = false;
                        }
                        if (num24 < minion.Center.Y - 100f && num33 > -50f && num33 < 50f && minion.velocity.Y == 0f)
                        {
                            float num37 = Math.Abs(num24 - minion.Center.Y);
                            if (num37 < 120f)
                            {
                                minion.velocity.Y = -10f;
                            }
                            else if (num37 < 210f)
                            {
                                minion.velocity.Y = -13f;
                            }
                            else if (num37 < 270f)
                            {
                                minion.velocity.Y = -15f;
                            }
                            else if (num37 < 310f)
                            {
                                minion.velocity.Y = -17f;
                            }
                            else if (num37 < 380f)
                            {
                                minion.velocity.Y = -18f;
                            }
                        }
                        if (flag7)
                        {
                            minion.friendly = false;
                            if (minion.velocity.X < 0f)
                            {
                                attackedNPC = true;
                            }
                            else if (minion.velocity.X > 0f)
                            {
                                hitNPC = true;
                            }
                        }
                    }
                    else
                    {
                        minion.friendly = false;
                    }
                }
            }
            UpdateFrames(minion);
            return true;
        }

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
