/*
 * Assigns hit and death effects and starting stats to NPC type ids 540 through 551, using two
 * independent static helpers in the partial UlterrariaUtilities class. Gores runs on an NPC after
 * it takes damage. While life is above zero it emits dust in proportion to the hit; once life is
 * at or below zero it emits a fixed dust burst plus gore pieces at the NPC's center. Because Gores
 * reads npc.life as it stands, calling it before damage is subtracted shows hit effects instead of
 * death effects. NPCSetDefaults fills in name, size, AI style, combat stats, sounds and value for
 * one type, and raises the caller's flag for three of them.
 */
using Microsoft.Xna.Framework;

namespace Terraria
{
	partial class UlterrariaUtilities
	{
		/// <summary>
		/// Spawns gores in case if entity just got damaged or even died.
		/// </summary>
		public static void Gores(NPC npc, double dmg, int hitDirection)
		{
			// A single counter is shared by every loop below, and each loop resets it to zero.
			int i;
			// Each type id selects one branch. Ids with no branch here, such as 542 and 544, fall
			// through and nothing is spawned.
			if (npc.type == 540)
			{
				if (npc.life > 0)
				{
					// Dust count scales with the share of max life taken. With lifeMax 70, a 14
					// damage hit gives 14/70*100 = 20, so 20 dusts. Because i starts at 0 and the
					// test is strict, any positive dmg yields at least one dust, and zero or
					// negative dmg yields none.
					for (i = 0; (double)i < dmg / (double)npc.lifeMax * 100; i++)
					{
						// Hit dust takes on the NPC's alpha, color and scale, moving along
						// hitDirection with a speedY of -1.
						Dust.NewDust(npc.position, npc.width, npc.height, 18, (float)hitDirection, -1f, npc.alpha, npc.color, npc.scale);
					}
				}
				else
				{
					// The death burst always makes 40 base dusts. On each pass, a one-in-three
					// roll from Main.rand.Next(3) adds an extra dust, about 13 extras on average.
					for (i = 0; i < 40; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 18, (float)hitDirection, -1f, 0, default(Microsoft.Xna.Framework.Color), 1f);
						if (Main.rand.Next(3) == 0)
						{
							// NewDust returns an index into Main.dust, so the extra particle is
							// read from that array and changed in place: no gravity, 1.5 scale, a
							// fade-in, and three times the velocity NewDust gave it.
							Dust dust = Main.dust[Dust.NewDust(npc.position, npc.width, npc.height, 18, 0f, 0f, 0, default(Microsoft.Xna.Framework.Color), 1f)];
							dust.noGravity = true;
							dust.scale = 1.5f;
							dust.fadeIn = 1f;
							dust.velocity *= 3f;
						}
					}
					// One gore piece spawns at the center, carrying the NPC's current velocity and
					// scale.
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 911, npc.scale);
				}
			}
			else if (npc.type == 541)
			{
				if (npc.life > 0)
				{
					// This type uses a factor of 20 instead of 100. With lifeMax 6240, a 312
					// damage hit gives 312/6240*20 = 1, so one base dust. Each base dust also has
					// a one-in-four chance of an extra dust of type 6.
					for (i = 0; (double)i < dmg / (double)npc.lifeMax * 20; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 270, (float)hitDirection, -1f, 0, default(Microsoft.Xna.Framework.Color), 1f);
						if (Main.rand.Next(4) == 0)
						{
							Dust dust = Main.dust[Dust.NewDust(npc.position, npc.width, npc.height, 6, 0f, 0f, 0, default(Microsoft.Xna.Framework.Color), 1f)];
							dust.noGravity = true;
							dust.scale = 1.5f;
							dust.fadeIn = 1f;
							dust.velocity *= 3f;
						}
					}
				}
				else
				{
					for (i = 0; i < 40; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 270, (float)hitDirection, -1f, 0, default(Microsoft.Xna.Framework.Color), 1f);
						if (Main.rand.Next(3) == 0)
						{
							Dust dust = Main.dust[Dust.NewDust(npc.position, npc.width, npc.height, 6, 0f, 0f, 0, default(Microsoft.Xna.Framework.Color), 1f)];
							dust.noGravity = true;
							dust.scale = 1.5f;
							dust.fadeIn = 1f;
							dust.velocity *= 3f;
						}
					}
					// Four gore pieces with consecutive ids spawn from the same point with the
					// same velocity.
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 907, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 908, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 909, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 910, npc.scale);
				}
			}
			else if (npc.type == 543)
			{
				// This type has effects only on death; a hit that leaves it alive spawns nothing.
				if (npc.life <= 0)
				{
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 912, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 913, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 914, npc.scale);
				}
			}
			else if (npc.type == 545)
			{
				if (npc.life <= 0)
				{
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 915, npc.scale);
				}
			}
			else if (npc.type == 546)
			{
				if (npc.life > 0)
				{
					// Same proportional hit dust as type 540. A 175 life NPC hit for 35 gets
					// 35/175*100 = 20 dusts.
					for (i = 0; (double)i < dmg / (double)npc.lifeMax * 100; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 5, (float)hitDirection, -1f, npc.alpha, npc.color, npc.scale);
					}
				}
				else
				{
					for (i = 0; i < 40; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 5, (float)hitDirection, -1f, 0, default(Microsoft.Xna.Framework.Color), 1f);
						if (Main.rand.Next(3) == 0)
						{
							Dust dust = Main.dust[Dust.NewDust(npc.position, npc.width, npc.height, 5, 0f, 0f, 0, default(Microsoft.Xna.Framework.Color), 1f)];
							dust.noGravity = true;
							dust.scale = 1.5f;
							dust.fadeIn = 1f;
							dust.velocity *= 3f;
						}
					}
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 916, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 917, npc.scale);
				}
			}
			else if (npc.type == 547)
			{
				if (npc.life > 0)
				{
					for (i = 0; (double)i < dmg / (double)npc.lifeMax * 100; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 5, (float)hitDirection, -1f, npc.alpha, npc.color, npc.scale);
					}
				}
				else
				{
					for (i = 0; i < 40; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 5, (float)hitDirection, -1f, 0, default(Microsoft.Xna.Framework.Color), 1f);
						// Types 547 and 548 roll one in four for the extra death dust, where 540
						// and 546 roll one in three.
						if (Main.rand.Next(4) == 0)
						{
							Dust dust = Main.dust[Dust.NewDust(npc.position, npc.width, npc.height, 5, 0f, 0f, 0, default(Microsoft.Xna.Framework.Color), 1f)];
							dust.noGravity = true;
							dust.scale = 1.5f;
							dust.fadeIn = 1f;
							dust.velocity *= 3f;
						}
					}
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 918, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 919, npc.scale);
				}
			}
			else if (npc.type == 548)
			{
				if (npc.life > 0)
				{
					for (i = 0; (double)i < dmg / (double)npc.lifeMax * 100; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 5, (float)hitDirection, -1f, npc.alpha, npc.color, npc.scale);
					}
				}
				else
				{
					for (i = 0; i < 40; i++)
					{
						Dust.NewDust(npc.position, npc.width, npc.height, 5, (float)hitDirection, -1f, 0, default(Microsoft.Xna.Framework.Color), 1f);
						if (Main.rand.Next(4) == 0)
						{
							Dust dust = Main.dust[Dust.NewDust(npc.position, npc.width, npc.height, 5, 0f, 0f, 0, default(Microsoft.Xna.Framework.Color), 1f)];
							dust.noGravity = true;
							dust.scale = 1.5f;
							dust.fadeIn = 1f;
							dust.velocity *= 3f;
						}
					}
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 920, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 921, npc.scale);
				}
			}
			else if (npc.type == 549)
			{
				// Types 549, 550 and 551 each spawn two gore pieces on death and nothing on a hit.
				if (npc.life <= 0)
				{
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 922, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 923, npc.scale);
				}
			}
			else if (npc.type == 550)
			{
				if (npc.life <= 0)
				{
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 924, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 925, npc.scale);
				}
			}
			else if (npc.type == 551)
			{
				if (npc.life <= 0)
				{
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 926, npc.scale);
					Gore.NewGore(new Vector2(npc.Center.X, npc.Center.Y), npc.velocity, 927, npc.scale);
				}
			}
		}
		
		/// <summary>
		/// Sets the defaults of the custom NPCs.
		/// </summary>
		public static void NPCSetDefaults(NPC npc, ref bool flag)
		{
			// Each branch writes only the fields it lists, so any field not set here keeps the
			// value the NPC had before the call.
			if (npc.type == 540)
			{
				npc.name = "Rotten Cyclops";
				npc.width = 18;
				npc.height = 44;
				npc.aiStyle = 3;
				npc.damage = 25;
				npc.defense = 10;
				npc.lifeMax = 70;
				npc.soundHit = 1;
				npc.soundKilled = 2;
				npc.knockBackResist = 0.4f;
				npc.value = 200f;
				// buffImmune is indexed by buff id, so only these two entries change, and the rest
				// keep their prior values.
				npc.buffImmune[20] = true;
				npc.buffImmune[31] = false;
			}
			else if (npc.type == 541)
			{
				npc.name = "Mask of Infamy";
				npc.width = 152;
				npc.height = 108;
				npc.aiStyle = 102;
				npc.damage = 38;
				npc.defense = 14;
				npc.lifeMax = 6240;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0f;
				npc.noGravity = true;
				npc.noTileCollide = true;
				// timeLeft is thirty times NPC.activeTime, the same multiple used by every boss
				// branch here.
				npc.timeLeft = NPC.activeTime * 30;
				npc.boss = true;
				npc.value = 30000f;
				npc.npcSlots = 5f;
				// flag is raised only for types 541, 542 and 543; every other branch, including
				// 544, leaves the caller's value unchanged.
				flag = true;
			}
			else if (npc.type == 542)
			{
				npc.name = "Tentaveii";
				npc.width = 155;
				npc.height = 170;
				npc.aiStyle = 103;
				npc.damage = 28;
				npc.defense = 14;
				npc.lifeMax = 6240;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0f;
				npc.noGravity = true;
				npc.noTileCollide = true;
				npc.timeLeft = NPC.activeTime * 30;
				npc.boss = true;
				npc.value = 30000f;
				// This boss takes 15 NPC slots, where the other bosses here take 5.
				npc.npcSlots = 15f;
				npc.scale = 1.08f;
				flag = true;
			}
			else if (npc.type == 543)
			{
				npc.name = "Armagoodon";
				npc.width = 184;
				npc.height = 124;
				npc.aiStyle = 104;
				npc.damage = 70;
				npc.defense = 30;
				npc.lifeMax = 31000;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0f;
				// Unlike the other bosses here, gravity and tile collision are explicitly left on,
				// and three buff immunities are set.
				npc.noGravity = false;
				npc.noTileCollide = false;
				npc.timeLeft = NPC.activeTime * 30;
				npc.boss = true;
				npc.value = 30000f;
				npc.npcSlots = 5f;
				npc.scale = 1.08f;
				npc.buffImmune[20] = true;
				npc.buffImmune[24] = true;
				npc.buffImmune[39] = true;
				flag = true;
			}
			else if (npc.type == 544)
			{
				npc.name = "Meteor King";
				npc.width = 102;
				npc.height = 114;
				npc.aiStyle = 105;
				npc.damage = 35;
				npc.defense = 20;
				npc.lifeMax = 4535;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0f;
				npc.noGravity = true;
				npc.noTileCollide = true;
				npc.timeLeft = NPC.activeTime * 30;
				npc.boss = true;
				npc.value = 30000f;
				npc.npcSlots = 5f;
			}
			else if (npc.type == 545)
			{
				npc.name = "Hungry Starfish";
				npc.width = 22;
				npc.height = 22;
				// Types 545 through 551 all share aiStyle 106 and differ only in the stats set
				// below.
				npc.aiStyle = 106;
				npc.damage = 52;
				npc.defense = 5;
				npc.lifeMax = 85;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0.8f;
				npc.value = 200f;
				npc.npcSlots = 1f;
			}
			else if (npc.type == 546)
			{
				npc.name = "Crabman";
				npc.width = 52;
				npc.height = 50;
				npc.aiStyle = 106;
				npc.damage = 45;
				npc.defense = 15;
				npc.lifeMax = 175;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0.8f;
				npc.value = 200f;
				npc.npcSlots = 1f;
			}
			else if (npc.type == 547)
			{
				npc.name = "Sharkopter";
				npc.width = 100;
				npc.height = 50;
				npc.aiStyle = 106;
				npc.damage = 25;
				npc.defense = 15;
				npc.lifeMax = 370;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0.1f;
				npc.value = 500f;
				npc.npcSlots = 1f;
				// Among the aiStyle 106 types, noGravity is set only for 547 and 551.
				npc.noGravity = true;
			}
			else if (npc.type == 548)
			{
				npc.name = "Gelatinous Caster";
				npc.width = 36;
				npc.height = 50;
				npc.aiStyle = 106;
				npc.damage = 36;
				npc.defense = 15;
				npc.lifeMax = 115;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0.3f;
				npc.value = 200f;
				npc.npcSlots = 1f;
			}
			else if (npc.type == 549)
			{
				npc.name = "Coral Golem";
				npc.width = 54;
				npc.height = 50;
				npc.aiStyle = 106;
				npc.damage = 36;
				npc.defense = 15;
				npc.lifeMax = 115;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0.2f;
				npc.value = 500f;
				npc.npcSlots = 1f;
			}
			else if (npc.type == 550)
			{
				npc.name = "Coral Diver";
				npc.width = 54;
				npc.height = 50;
				npc.aiStyle = 106;
				npc.damage = 36;
				npc.defense = 15;
				npc.lifeMax = 140;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0.1f;
				npc.value = 500f;
				npc.npcSlots = 1f;
			}
			else if (npc.type == 551)
			{
				npc.name = "Tank Crab";
				npc.width = 58;
				npc.height = 34;
				npc.aiStyle = 106;
				npc.damage = 68;
				npc.defense = 18;
				npc.lifeMax = 660;
				npc.soundHit = 1;
				npc.soundKilled = 1;
				npc.knockBackResist = 0.1f;
				npc.value = 700f;
				npc.npcSlots = 1f;
				npc.noGravity = true;
			}
		}
	}
}
