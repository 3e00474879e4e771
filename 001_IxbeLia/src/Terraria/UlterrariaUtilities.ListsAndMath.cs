/*
 * Static ID tables plus a few math and combat helpers. CurveAngle turns two angles into unit
 * vectors, hands them to Slerp, and reads the blended angle back with Atan2. PlayerSpeed keeps a
 * rolling history of the local player's speed in that player's speedSlice array and converts its
 * mean to miles per hour, so each call both reads and rewrites that array. LineIntersectsRect
 * reduces a segment-versus-rectangle test to four segment-versus-segment tests in
 * LineIntersectsLine. DoArcHit applies a projectile's scaled damage, hit sound and knockback to
 * one NPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
namespace Terraria
{
	internal class UlterrariaUtilities
	{
        public static List<int> BoomerangsVampireKnivesEtcPrefixedItems = new List<int>
        {
            3733, 3734, 3735, 3738
        };

        public static List<int> MagicSummonerPrefixedItems = new List<int>
        {
            3607, 3610, 3611, 3612, 3613, 3614, 3615, 3632, 3637, 3646, 3667, 3724, 3725, 3726, 3727, 3728, 3729, 3730, 3731
		};

        public static List<int> SpearFlailHarpoonEtcPrefixedItems = new List<int>
        {
        };

        public static List<int> MeleePrefixedItems = new List<int>
        {
            3602, 3603, 3621, 3630, 3635, 3642, 3643, 3644, 3645, 3732, 3744, 3751, 3752
        };

        public static List<int> RangedPrefixedItems = new List<int>
        {
            3604, 3605, 3606, 3616, 3631, 3636, 3648, 3736, 3737, 3740, 3741, 3742, 3743
		};

        public static List<string> GoodPrefixes = new List<string>
        {
            "Vengeful", "Healthy", "Valuable", "Hard", "Armored", "Empowered", "Blessed"
        };

        public static List<int> AutoPickupItem = new List<int>
        {
            3718, 3721, 3739
        };

        public static List<int> DontHavePrefix = new List<int>
        {
			488, 7, 8, 9, 10, 11, 12, 13, 14, 15, 39, 40, 41, 87, 88, 89, 90, 91, 92, 95, 96, 97, 98, 99, 100, 117, 118, 119, 134, 135, 136, 454, 455, 456, 457, 458, 549, 510, 511, 512, 513, 514, 515, 402, 403, 404, 412, 413, 414
		};

        public static List<int> HighTideInvasionEnemies = new List<int>
        {
            545, 546, 547, 548, 549, 550, 551
        };

        public static List<int> SummonItems = new List<int>
        {
            3609, 3619, 3620
        };

        public static List<int> TownNPCFrame = new List<int>
        {
            540
        };

        private static int[] NPCFrameCount = new int[]
        {
            16, 8, 2, 6, 2, 2, 4, 4, 3, 8, 10, 4
        };

        public static Vector2 ScreenFreeze = default(Vector2);

        public static bool LoopScreenFreeze = false;

        /// <summary>
        /// Interpolates from one angle to another, in radians, along the shorter arc. A step of 0
        /// returns from unchanged, and a step of 1 or equal angles return to unchanged; otherwise
        /// the result comes from Atan2 and lies in −π..π. Example: from 0, to π/2, step 0.5 gives
        /// vectors (1,0) and (0,1), Slerp yields about (0.707, 0.707), and Atan2 returns π/4.
        /// </summary>
        private static float CurveAngle(float from, float to, float step)
        {
            bool flag = step == 0f;
            float result;
            if (flag)
            {
                result = from;
            }
            else
            {
                flag = (from == to || step == 1f);
                if (flag)
                {
                    result = to;
                }
                else
                {
                    Vector2 from2 = new Vector2((float)Math.Cos((double)from), (float)Math.Sin((double)from));
                    Vector2 to2 = new Vector2((float)Math.Cos((double)to), (float)Math.Sin((double)to));
                    Vector2 vector = Slerp(from2, to2, step);
                    result = (float)Math.Atan2((double)vector.Y, (double)vector.X);
                }
            }
            return result;
        }

        /// <summary>
        /// Spherical blend in 2D. The angle θ between the vectors comes from Acos of their dot
        /// product, which assumes unit-length inputs. The inputs are weighted by
        /// sin((1−step)θ)/sinθ and sin(step·θ)/sinθ, so the result turns at a constant rate; with θ
        /// = π/2 and step 0.5 both weights are sin(π/4) ≈ 0.707.
        /// </summary>
        private static Vector2 Slerp(Vector2 from, Vector2 to, float step)
        {
            bool flag = step == 0f;
            Vector2 result;
            if (flag)
            {
                result = from;
            }
            else
            {
                flag = (from == to || step == 1f);
                if (flag)
                {
                    result = to;
                }
                else
                {
                    double angle = Math.Acos((double)Vector2.Dot(from, to));
                    flag = (angle == 0.0);
                    if (flag)
                    {
                        result = to;
                    }
                    else
                    {
                        double sinAngle = Math.Sin(angle);
                        result = ((float)(Math.Sin((1f - step) * angle) / sinAngle) * from + (float)(Math.Sin(step * angle) / sinAngle) * to);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the local player's recent average speed in miles per hour. The window grows with
        /// speed: samples = 1 + speed·6, truncated and capped at the array length, so speed 5 uses
        /// 31 entries. Entries shift right, the current speed goes into slot 0, and the window is
        /// summed. Every later slot is overwritten with the mean, so a longer window on a later
        /// call starts from that average. A steady speed of 5 gives 5 × 216000 / 42240 ≈ 25.6.
        /// </summary>
        public static double PlayerSpeed()
        {
            int samples = (int)(1f + Main.player[Main.myPlayer].velocity.Length() * 6f);
            bool tooMany = samples > Main.player[Main.myPlayer].speedSlice.Length;
            if (tooMany)
            {
                samples = Main.player[Main.myPlayer].speedSlice.Length;
            }
            float averageSpeed = 0f;
            for (int i = samples - 1; i > 0; i--)
            {
                Main.player[Main.myPlayer].speedSlice[i] = Main.player[Main.myPlayer].speedSlice[i - 1];
            }
            Main.player[Main.myPlayer].speedSlice[0] = Main.player[Main.myPlayer].velocity.Length();
            for (int j = 0; j < Main.player[Main.myPlayer].speedSlice.Length; j++)
            {
                bool inSample = j < samples;
                if (inSample)
                {
                    averageSpeed += Main.player[Main.myPlayer].speedSlice[j];
                }
                else
                {
                    Main.player[Main.myPlayer].speedSlice[j] = averageSpeed / (float)samples;
                }
            }
            averageSpeed /= (float)samples;
            int pixelsPerMile = 42240;
            int ticksPerHour = 216000;
            float milesPerHour = averageSpeed * (float)ticksPerHour / (float)pixelsPerMile;
            return (double)milesPerHour;
        }

        /// <summary>
        /// True when segment p1–p2 crosses or touches any of the four edges, or when both endpoints
        /// pass Rectangle.Contains. A segment wholly inside crosses no edge, which is why that last
        /// test is needed.
        /// </summary>
        private static bool LineIntersectsRect(Point p1, Point p2, Rectangle r)
        {
            bool result = LineIntersectsLine(p1, p2, new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y)) || LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y), new Point(r.X + r.Width, r.Y + r.Height)) || LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y + r.Height), new Point(r.X, r.Y + r.Height)) || LineIntersectsLine(p1, p2, new Point(r.X, r.Y + r.Height), new Point(r.X, r.Y)) || (r.Contains(p1) && r.Contains(p2));
            return result;
        }

        /// <summary>
        /// Parametric segment test. d2 is the cross product of the two direction vectors; 0 means
        /// parallel or zero-length, and that case is reported as no hit even for overlapping
        /// collinear segments. t1 and t2 locate the crossing along each segment and must both lie
        /// in 0..1, endpoints included. Example: (0,0)–(2,2) against (0,2)–(2,0) gives d2 = −8 and
        /// numerators −4, so t1 = t2 = 0.5 and the result is true.
        /// </summary>
        private static bool LineIntersectsLine(Point l1p1, Point l1p2, Point l2p1, Point l2p2)
        {
            float d1 = (l1p1.Y - l2p1.Y) * (l2p2.X - l2p1.X) - (l1p1.X - l2p1.X) * (l2p2.Y - l2p1.Y);
            float d2 = (l1p2.X - l1p1.X) * (l2p2.Y - l2p1.Y) - (l1p2.Y - l1p1.Y) * (l2p2.X - l2p1.X);
            bool outside = d2 == 0f;
            bool result;
            if (outside)
            {
                result = false;
            }
            else
            {
                float t1 = d1 / d2;
                d1 = (l1p1.Y - l2p1.Y) * (l1p2.X - l1p1.X) - (l1p1.X - l2p1.X) * (l1p2.Y - l1p1.Y);
                float t2 = d1 / d2;
                outside = (t1 < 0f || t1 > 1f || t2 < 0f || t2 > 1f);
                if (outside)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Applies one hit to Main.npc[n], with ratio scaling both damage and knockback. Next(1,
        /// 101) yields 1 to 100, so a magicCrit of 4 crits on 4 rolls in 100. Damage is truncated
        /// after scaling: 25 × 0.5 gives 12. The hit or death sound is chosen by the NPC's life
        /// after the strike.
        /// </summary>
        private static void DoArcHit(int n, float ratio, Projectile projectile)
        {
            bool crit = Main.rand.Next(1, 101) <= Main.player[projectile.owner].magicCrit;
            int damage = projectile.damage;
            damage = (int)((float)damage * ratio);
            Main.npc[n].StrikeNPC(damage, 0f, 0, crit, true, false);
            bool check = Main.npc[n].life > 0;
            if (check)
            {
                Main.PlaySound(3, Main.npc[n].Center, Main.npc[n].soundHit);
            }
            else
            {
                Main.PlaySound(3, Main.npc[n].Center, Main.npc[n].soundKilled);
            }
            // Knockback applies only when knockBackResist is above 0. It is 2 × resist, scaled by
            // (soundDelay + 7)/7 and by ratio. Values above 8 are capped with no crit bonus, while
            // smaller ones get ×1.4 on a crit. Example: resist 1, soundDelay 0 and ratio 1 give 2,
            // or 2.8 on a crit.
            check = (Main.npc[n].knockBackResist > 0f);
            if (check)
            {
                float knockback = 2f * Main.npc[n].knockBackResist;
                knockback *= ((float)projectile.soundDelay + 7f) / 7f * ratio;
                knockback = ((knockback > 8f) ? 8f : (crit ? (knockback * 1.4f) : knockback));
                // The push starts as the projectile-to-NPC offset. When the owner is left of the
                // NPC by more than its height, 8 is taken from Y; otherwise X is nudged 6 away
                // from the projectile's side. Normalizing then scales the push to exactly the
                // knockback.
                Vector2 push = Main.npc[n].position - projectile.position;
                check = (Main.player[projectile.owner].position.X < Main.npc[n].position.X - (float)Main.npc[n].height);
                if (check)
                {
                    push.Y = push.Y - 8f;
                }
                else
                {
                    check = (projectile.position.X < Main.npc[n].position.X);
                    if (check)
                    {
                        push.X = push.X + 6f;
                    }
                    else
                    {
                        push.X = push.X - 6f;
                    }
                }
                push.Normalize();
                push *= knockback;
                // X is added in full, while Y is cut to half for NPCs without gravity and three
                // quarters otherwise. The refs write straight into the array element's velocity.
                ref Vector2 ptr = ref Main.npc[n].velocity;
                ptr.X += push.X;
                push.Y *= (Main.npc[n].noGravity ? 0.5f : 0.75f);
                ref Vector2 ptr2 = ref Main.npc[n].velocity;
                ptr2.Y += push.Y;
            }
            Main.npc[n].immune[projectile.owner] = 1;
        }
	}
}
