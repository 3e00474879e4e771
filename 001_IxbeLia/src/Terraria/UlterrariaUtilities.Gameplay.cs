/*
 * Static gameplay hooks that take a Player, NPC, Projectile, Dust or Item and add custom
 * projectile deaths, arc drawing, dust light, buffs, armour and set bonuses, summons, drops, chat
 * commands and a boss health bar. Several methods share boolean flags on Player.
 * DisablePlayerVariables clears them, while SetBonuses and the wider game set them, and
 * PlayerUpdate and PlayerHurt act on them. So that the flags reflect only what is worn now, the
 * clear has to run before the code that sets them in each update. Every effect is chosen by
 * comparing a numeric type id; an unmatched id does nothing.
 */
using System;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria.GameContent.Generation;
using Terraria.ID;
using Steamworks;

namespace Terraria
{
	partial class UlterrariaUtilities
	{
		#region Generic
		/// <summary>
		/// Each projectile type is tested in its own if, so a type matching none of them leaves no
		/// effect. Main.rand.Next(a, b) excludes b, so Next(-2, 3) yields -2 to 2 and gives each
		/// dust a small random drift.
		/// </summary>
		public static void ProjectileKilled(Projectile p)
		{
			if (p.type == 700) //Igniana on Prime Cannon, Sparky Cannon hit on Conduit Plating
			{
				// Eight projectiles of type 701 burst out with each velocity axis drawn from -8 to
				// 8, with damage 101 and knockback 6. They are owned by the local player
				// (Main.myPlayer), not by the projectile's owner.
				for (int i = 0; i < 8; i++)
				{
					Projectile.NewProjectile(p.Center.X, p.Center.Y, Main.rand.Next(-8, 9), Main.rand.Next(-8, 9), 701, 101, 6f, Main.myPlayer);
				}
				for (int i = 0; i < 18; i++)
				{
					Dust.NewDust(p.Center, p.width, p.height, 212, Main.rand.Next(-2, 3), Main.rand.Next(-2, 3));
				}
			}
			if (p.type == 702) //Cursed Flame hit on Wall of Shadows
			{
				for (int i = 0; i < 13; i++)
				{
					Dust.NewDust(p.Center, p.width, p.height, 169, Main.rand.Next(-2, 3), Main.rand.Next(-2, 3));
				}
			}
			if (p.type == 706) //Ichor hit on Spooky Wood Wall
			{
				for (int i = 0; i < 6; i++)
				{
					Dust.NewDust(p.Center, p.width, p.height, 255, Main.rand.Next(-1, 2), Main.rand.Next(-1, 2));
				}
			}
			if (p.type == 707) //Dead Man Book
			{
				for (int i = 0; i < 7; i++)
				{
					Dust.NewDust(p.Center, p.width, p.height, 207, Main.rand.Next(-1, 2), Main.rand.Next(-1, 2));
				}
			}
			if (p.type == 717 || p.type == 716) //Flameburst Tower
			{
				for (int i = 0; i < 5; i++)
				{
					Dust.NewDust(p.Center, p.width, p.height, 174, Main.rand.Next(-1, 2), Main.rand.Next(-1, 2));
				}
			}
		}
		
		/// <summary>
		/// Only type 689 is drawn here. Its lightning is stored as a main point chain (mainArc) and
		/// several branch chains (secondaryArc). A point equal to the zero vector marks an unused
		/// slot, so a segment whose end point is zero is skipped in both the light and the draw
		/// passes.
		/// </summary>
		public static void DrawProjectiles (SpriteBatch spriteBatch, Projectile projectile)
		{
			if (projectile.type == 689) //Stormstrider Arc
			{				
				// Alpha fades with the remaining time and adds jitter. With timeLeft 30, the base
				// is 30/60*175 = 87.5, truncated to 87, plus a random value from -25 to 74.
				projectile.alpha = (int)(projectile.timeLeft / 60f * 175f) + Main.rand.Next(-25, 75);
				// Scale grows with soundDelay, shrinks as timeLeft runs out, and is multiplied by
				// a random 0.40 to 1.79 each frame, so the arc flickers. For example, soundDelay
				// 20 and timeLeft 29 give 0.25*2*(30/30) = 0.5 before the random factor.
				projectile.scale = 0.25f * (projectile.soundDelay / 20f + 1f) * ((projectile.timeLeft + 1) / (float)(projectile.soundDelay + 10f)) * (Main.rand.Next(40, 180) / 100f);
				Vector2[] mainPoints = projectile.mainArc;
				Vector2[][] secondaryPoints = projectile.secondaryArc;
				// Light is added once per segment at its midpoint, shifted by 8 pixels on each
				// axis, so a long arc lights its length without a light per drawn stamp.
				for(int i=0; i<mainPoints.Length-1; i++)
				{
					if(mainPoints[i+1] != new Vector2(0f,0f))
					{
						Vector2 v = mainPoints[i] + (mainPoints[i+1]-mainPoints[i])/2;
						Lighting.AddLight(new Vector2(v.X+8, v.Y+8), new Vector3(0.178f, 0.229f, 0.255f));
					}
				}
				for(int i=0; i<secondaryPoints.Length; i++)
				{
					for(int j=0; j<secondaryPoints[i].Length-1; j++)
					{
						if(secondaryPoints[i][j+1] != new Vector2(0f,0f))
						{
							Vector2 v = secondaryPoints[i][j] + (secondaryPoints[i][j+1]-secondaryPoints[i][j])/2;
							Lighting.AddLight(new Vector2(v.X+8, v.Y+8), new Vector3(0.178f, 0.229f, 0.255f));
						}
					}
				}
				
				SpriteEffects spriteEffects = SpriteEffects.None;
				Texture2D texture = Main.projectileTexture[projectile.type];
				float scale = projectile.scale;
				// Alpha goes into the fourth channel of a white tint.
				Color color = new Color(255, 255, 255, projectile.alpha);
				float width = 10f;
		    	float height = 10f;
				// The origin is the bottom-right corner of the 10x10 source, and the position is
				// shifted by half the size. At scale 1 this centres each stamp on the arc point.
				// At other scales the stamp shifts by 5*(1 - scale) pixels.
				Vector2 halfSize = new Vector2(width/2, height/2);
				for(int i=0; i<mainPoints.Length-1; i++)
				{
					if(mainPoints[i+1] != new Vector2(0f,0f))
					{
						Vector2 start = mainPoints[i];
						Vector2 end = mainPoints[i+1];
						Vector2 normal = end - start;
						float length = normal.Length();
						normal.Normalize();
						// The texture is stamped every 1.5 pixels along the segment to form a
						// solid line. A segment 15 pixels long gets 10 stamps. A zero-length
						// segment draws nothing, because the loop condition fails at once.
						for (float j = 0f; j < length; j+= 1.5f)
						{
							Vector2 position = start + normal*j - Main.screenPosition + halfSize;
							spriteBatch.Draw(texture,	 position, new Rectangle(0, 0, (int)width, (int)height), color, 0f, new Vector2(width, height), scale, spriteEffects, 0f);
						}
					}
				}
				// Branches use half the main arc's scale, so they draw thinner than the trunk.
				scale = projectile.scale / 2;
				for(int i=0; i<secondaryPoints.Length; i++)
				{
					for(int j=0; j<secondaryPoints[i].Length-1; j++)
					{
						if(secondaryPoints[i][j+1] != new Vector2(0f,0f))
						{
							Vector2 start = secondaryPoints[i][j];
							Vector2 end = secondaryPoints[i][j+1];
							Vector2 normal = end - start;
							float length = normal.Length();
							normal.Normalize();
							for (float k = 0f; k < length; k+= 1.5f)
							{
								Vector2 position = start + normal*k - Main.screenPosition + halfSize;
								spriteBatch.Draw(texture,	 position, new Rectangle(0, 0, (int)width, (int)height), color, 0f, new Vector2(width, height), scale, spriteEffects, 0f);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Dust position is in pixels, while Lighting.AddLight here takes tile coordinates, hence
		/// the division by 16. A dust at x 800 lights tile column 50.
		/// </summary>
		public static void DustLighting (int type, Dust dust)
		{
			if (type == 268)
			{
				Lighting.AddLight((int)(dust.position.X / 16f), (int)(dust.position.Y / 16f), 0.025f,0.915f, 0.925f);
			}
			else if (type == 271)
			{
				Lighting.AddLight((int)(dust.position.X / 16f), (int)(dust.position.Y / 16f), 0.49f, 0.0f, 0.42f);
			}
		}
		#endregion
		
		#region Players
		/// <summary>
		/// Runs once per player update. Pressing F while the game window has focus grants buff 192
		/// for 30*60 = 1800 ticks. It is granted only when primesFury is set and the buff is
		/// absent, so holding F does not keep refreshing it. HasBuff returns -1 when the player
		/// lacks the buff.
		/// </summary>
		public static void PlayerUpdate(Player p)
		{
            if (Main.keyState.IsKeyDown(Keys.F) && Main.hasFocus && p.primesFury && p.HasBuff(192) == -1)
            {
                p.AddBuff(192, 30 * 60, true);
            }
            int fireDaggers = 0;
            int frostDaggers = 0;
            // Every active projectile in the world is counted, whoever owns it, so the cap of four
            // daggers below is shared by all players.
            for (int i = 0; i < Main.projectile.Length; i++)
            {
                if (Main.projectile[i].active && Main.projectile[i].type == 686) //Fire Dagger
                {
                    fireDaggers++;
                }
                if (Main.projectile[i].active && Main.projectile[i].type == 687) //Frost Dagger
                {
                    frostDaggers++;
                }
            }
            // Each update has a 1 in 800 chance, since Next(800) yields 0 to 799 and exactly one
            // value matches. The dagger appears motionless at the player's centre with damage 67.
            // If three exist, one more may spawn; at four, none do.
            if (p.phoenixFeather && Main.rand.Next(800) == 69 && fireDaggers < 4) //Wings of Phoenix
            {
                Projectile.NewProjectile(p.Center.X, p.Center.Y, 0f, 0f, 686, 67, 0f, Main.myPlayer);
            }
            if (p.froenixFeather && Main.rand.Next(800) == 69 && frostDaggers < 4) //Wings of Frost
            {
                Projectile.NewProjectile(p.Center.X, p.Center.Y, 0f, 0f, 687, 67, 0f, Main.myPlayer);
            }
		}
		
		/// <summary>
		/// Sets defense to zero rather than subtracting from it. For this to hold, it has to run
		/// after every other defense bonus in the update; anything added afterwards would survive.
		/// </summary>
		public static void LatePlayerUpdate(Player p)
		{
			if (p.breakingPotion)
			{
				p.statDefense = 0;
			}
		}
		
		/// <summary>
		/// Buff 191 is added for 600 ticks only when it is absent, so repeated hits during the buff
		/// do not extend it. Next(0, 10) == 1 gives a 1 in 10 chance per hit to throw an ornament
		/// (projectile 692). It moves sideways at -7 to 7, slightly upward, and deals damage 11.
		/// </summary>
		public static void PlayerHurt(Player p)
        {
            if (p.HasBuff(191) == -1 && p.cursedParchment)
            {
                p.AddBuff(191, 10 * 60, true);
            }
            if (p.spikedOrnaments && Main.rand.Next(0, 10) == 1)
            {
                Projectile.NewProjectile(p.Center.X, p.Center.Y, Main.rand.Next(-7,8), -1f, 692, 11, 0f, Main.myPlayer);
            }
        }
		
		/// <summary>
		/// itemTime == 0 with itemAnimation &gt; 0 marks the start of a use. Setting itemTime to
		/// the item's useTime afterwards stops the same swing from firing again. The sound plays on
		/// every side, but only a non-client (netMode other than 1) starts the invasion, and only
		/// when no invasion is running. invasionDelay is cleared first.
		/// </summary>
		public static void PlayerUseInvasionSummon(Player p, Item item)
		{
			if (p.itemTime == 0 && p.itemAnimation > 0 && item.type == 3711 && Main.CanStartInvasion(5, true))
			{
				p.itemTime = item.useTime;
				Main.PlaySound(15, (int)p.position.X, (int)p.position.Y, 0);
				if (Main.netMode != 1)
				{
					if (Main.invasionType == 0)
					{
						Main.invasionDelay = 0;
						Main.StartInvasion(5);
					}
				}
			}
		}
		
		/// <summary>
		/// The parameter i is the player index handed to NPC.SpawnOnPlayer. As with invasions, a
		/// multiplayer client only plays the sound and consumes the use, leaving the spawn to the
		/// other side.
		/// </summary>
		public static void PlayerUseSummon(Player p, Item item, int i)
		{
			if (item.type == 3619) //Drakey
            {
                p.itemTime = item.useTime;
                Main.PlaySound(15, (int)p.position.X, (int)p.position.Y, 0);
                if (Main.netMode != 1)
                {
                    NPC.SpawnOnPlayer(i, 542);
                }
            }
			else if (item.type == 3620) //Nightmare Beast
			{
				// At daytime this item does nothing at all: itemTime is not set and no sound
				// plays, so the use is not consumed.
				if (!Main.dayTime)
				{
					p.itemTime = item.useTime;
					Main.PlaySound(15, (int)p.position.X, (int)p.position.Y, 0);
					if (Main.netMode != 1)
					{
						NPC.SpawnOnPlayer(i, 543);
					}
				}
			}
			else if (item.type == 3609) //Nsistant
			{
				p.itemTime = item.useTime;
				Main.PlaySound(15, (int)p.position.X, (int)p.position.Y, 0);
				if (Main.netMode != 1)
				{
					NPC.SpawnOnPlayer(i, 541);
				}
			}
		}
		
		/// <summary>
		/// Applies the stat changes of the buff whose type is k to player p. Damage and speed
		/// values are additive fractions, so 0.6 adds 60 percentage points to the multiplier.
		/// </summary>
		public static void Buffs(int k, Player p)
		{
			if (k == 191) //Death
			{
				// A projectile of type 690 is created at the local player's centre, not at p's,
				// and one is created on every call while the buff applies.
				Projectile.NewProjectile(Main.player[Main.myPlayer].Center.X, Main.player[Main.myPlayer].Center.Y,
						0f, 0f, 690, 0, 0f, Main.myPlayer);
				p.statDefense += 15;
				p.meleeDamage -= 0.15f;
				p.rangedDamage -= 0.15f;
				p.magicDamage -= 0.15f;
				p.minionDamage -= 0.15f;
				p.thrownDamage -= 0.15f;
				p.moveSpeed -= 0.1f;
				p.meleeSpeed -= 0.05f;
			}
			if (k == 192) //Fury
			{
				p.statDefense -= 25;
				p.meleeDamage += 0.6f;
				p.magicDamage += 0.6f;
				p.minionDamage += 0.6f;
				p.thrownDamage += 0.6f;
				p.rangedDamage += 0.6f;
			}
			if (k == 193) //Nightmare
			{
				p.moveSpeed += 0.55f;
			}
			if (k == 194) //Lethargy
			{
				p.moveSpeed -= 0.5f;
				p.meleeDamage += 0.5f;
				p.magicDamage += 0.5f;
				p.minionDamage += 0.5f;
				p.thrownDamage += 0.5f;
				p.rangedDamage += 0.5f;
			}
			if (k == 195) //Instinct
			{
				// The bonus is the rounded result of PlayerSpeed() divided by 150. A result of 30
				// gives 0.2, which is +20% to melee, magic, ranged and thrown damage, while
				// movement drops by 0.2.
				float bonus = (float)(System.Math.Round(PlayerSpeed()) / 150);
				p.meleeDamage += bonus;
				p.magicDamage += bonus;
				p.rangedDamage += bonus;
				p.thrownDamage += bonus;
				p.moveSpeed -= 0.2f;
			}
			if (k == 196)
			{
				// Index 24 is the same immunity slot the Embur set bonus uses for 'On Fire!'.
				p.buffImmune[24] = p.buffImmune[39] = true;
			}
			if (k == 197)
			{
				p.shrink = true;
			}
			if (k == 198)
			{
				p.armorPenetration += 8;
			}
		}
		#endregion
		
		#region Items
		/// <summary>
		/// Applies the bonus of one equipped item whose type is given. Each bonus adds to the
		/// current totals, so equipping several pieces stacks their values. Only one branch can
		/// match a given type, because no id appears in two conditions.
		/// </summary>
		public static void ArmorEffects(Player p, int type)
		{
			if (type == 3669) //Boreal Minion Damage
			{
				p.minionDamage += 0.04f;
			}
			if (type == 3672) //Embur Minion Damage
			{
				p.minionDamage += 0.04f;
			}
			if (type == 3674) //Tundra helmet
			{
				p.iceSkate = true;
			}
			if (type == 3675) //Tundra Minion Damage
			{
				p.minionDamage += 0.08f;
			}
			if (type == 3676) //Spectre Max Minions
			{
				p.maxMinions++;
			}
			if (type == 3677) //Rocket Boots
			{
				p.jumpBoost2 = true;
			}
			if (type == 3678) //Desert helmet
			{
				p.minionDamage += 0.05f;
			}
			if (type == 3679) //Aztec Max Minions
			{
				p.maxMinions++;
			}
			if (type == 3680) //Reef Max Minions
			{
				p.maxMinions++;
			}
			if (type == 3681) //Congregation of Leviathan, Igniter Minion Damage
			{
				p.minionDamage += 0.08f;
			}
			if (type == 3682) //Congregation of Leviathan Max Minions
			{
				p.maxMinions++;
			}
			if (type == 3683) //Reef Minion Damage
			{
				p.minionDamage += 0.07f;
			}
			if (type == 3684 || type == 3687) //Forgotten Relic, Shattered Heart Minion Damage
			{
				p.minionDamage += 0.11f;
			}
			if (type == 3685 || type == 3688) //Forgotten Legacy, Shattered Soul Max Minions
			{
				p.maxMinions += 2;
			}
			if (type == 3686 || type == 3689) //Accelerator, Igniter Movement Speed and Minion Damage
			{
				p.moveSpeed += 0.1f;
				p.minionDamage += 0.08f;
			}
			if (type == 3690) //Relic III Max Minions
			{
				p.maxMinions++;
			}
			if (type == 3691) //Legacy III Max Minions
			{
				p.maxMinions++;
			}
			if (type == 3692) //Accelerator II Movement Speed
			{
				p.moveSpeed += 0.12f;
			}
			if (type == 3693) //Heart III Minion Damage/Max Minions
			{
				p.minionDamage += 0.05f;
				p.maxMinions++;
			}
			if (type == 3694) //Soul III Movement Speed/Max Minions
			{
				p.moveSpeed += 0.1f;
				p.maxMinions++;
			}
			if (type == 3695) //Accelerator III Movement Speed/Max Minions
			{
				p.moveSpeed += 0.12f;
				p.maxMinions++;
			}
            if (type == 3696) //Big Heart Minion Damage/Max Minions
			{
				p.minionDamage += 0.09f;
				p.maxMinions++;
			}
			if (type == 3697) //Big Soul Movement Speed/Max Minions
			{
				p.moveSpeed += 0.1f;
				p.maxMinions++;
			}
			if (type == 3698) //Accelerator Big Movement Speed/Max Minions
			{
				p.moveSpeed += 0.1f;
				p.maxMinions++;
			}
			if (type == 3699) //Big Heart II Minion Damage/Max Minions
			{
				p.minionDamage += 0.1f;
				p.maxMinions++;
			}
			if (type == 3700) //Big Soul II Movement Speed/Max Minions
			{
				p.moveSpeed += 0.11f;
				p.maxMinions++;
			}
			if (type == 3701) //Accelerator Big II Movement Speed/Max Minions
			{
				p.moveSpeed += 0.15f;
				p.maxMinions++;
			}
			if (type == 3702) //Forgotten Aura Minion Damage/Max Minions
			{
				p.minionDamage += 0.23f;
				p.maxMinions += 2;
			}
			if (type == 3703) //Shattered Aura Minion Damage/Max Minions
			{
				p.minionDamage += 0.22f;
				p.maxMinions += 2;
			}
			if (type == 3704) //Accelerator Will Movement Speed/Max Minions
			{
				p.moveSpeed += 0.15f;
				p.maxMinions++;
			}
		}
		
		/// <summary>
		/// A set bonus needs all three slots (head, body, legs) to hold the matching ids. setBonus
		/// receives the text shown for the set. The flags set here (cursedFlames, ichorQ,
		/// primeSkelArmour, shadowflame, spikedOrnaments) are among those DisablePlayerVariables
		/// clears.
		/// </summary>
		public static void SetBonuses(Player p)
		{
			if (p.head == 194 && p.body == 195 && p.legs == 135) //Boreal
			{
				p.maxMinions++;
				p.setBonus = "Increases your max number of minions by 1";
			}
			if (p.head == 195 && p.body == 196 && p.legs == 136) //Tundra
			{
				p.buffImmune[46] = true;
				p.setBonus = "Grants you immunity to the 'Chilled' debuff";
			}
			if (p.head == 196 && p.body == 197 && p.legs == 137) //Desert
			{
				// Buff 12 is re-added for 60 ticks whenever it is missing. It stays up while the
				// set is worn and runs out within a second of removing it.
				if (p.HasBuff(12) == -1)
				{
					p.AddBuff(12, 1 * 60, true);
				}
				p.setBonus = "Grants you Night Vision";
			}
			if (p.head == 197 && p.body == 198 && p.legs == 138) //Spectre
			{
				p.endurance += 0.07f;
				p.setBonus = "Reduces damage taken by 7%";
			}
			if (p.head == 198 && p.body == 199 && p.legs == 139) //Embur
			{
				p.buffImmune[24] = true;
				p.setBonus = "Grants you immunity to the 'On Fire!' debuff";
			}
			if (p.head == 199 && p.body == 200 && p.legs == 140) //Aztec
			{
				p.cursedFlames = true;
				p.setBonus = "Minions and weapons now inflict 'Cursed Inferno'";
			}
			if (p.head == 200 && p.body == 201 && p.legs == 141) //Reef
			{
				p.ichorQ = true;
				p.setBonus = "Minions and weapons now inflict 'Ichor'";
			}
			if (p.head == 201 && p.body == 202 && p.legs == 142) //Relic
			{
				p.primeSkelArmour = true;
				p.setBonus = "Greatly increased movement speed after striking an enemy";
			}
			if (p.head == 202 && p.body == 203 && p.legs == 143) //Congregation
			{
				// The light source is placed at the tile under the player's centre, computed from
				// pixel position / 16, and added anew on each call.
				Lighting.AddLight((int)(p.position.X + (p.width/2)) / 16, (int)(p.position.Y + (p.height/2)) / 16, 0.8f, 0.95f, 1f);
				p.setBonus = "You now emit light";
			}
			if (p.head == 203 && p.body == 204 && p.legs == 144) //Legacy
			{
				p.shadowflame = true;
				p.setBonus = "Minions and weapons now inflict 'Shadowflame'";
			}
			if (p.head == 204 && p.body == 205 && p.legs == 145) //Accelerator
			{
				p.spikedOrnaments = true;
				p.setBonus = "Drop Spiked Ornaments when damaged";                
			}
			// The set text is shown regardless, but the 30% minion damage applies only while the
			// player is wet.
			if (p.head == 205 && p.body == 206 && p.legs == 146) //Pirate
			{
				if (p.wet)
				{
					p.minionDamage += 0.3f;
				}
				p.setBonus = "Minions do more damage underwater";
			}
		}
        #endregion

		#region NPCs
        public static void NPCPostLoot(NPC npc)
        {
            // Next(5000) == 0 gives a 1 in 5000 chance per kill of NPC type 174 or 177. Both items
            // drop together: one of type 3648 and a stack of 350 to 899 of type 3649.
            if((npc.type == 174 || npc.type == 177) && Main.rand.Next(5000) == 0) //Creator Set Random Drop
			{
				Item.NewItem((int)npc.position.X, (int)npc.position.Y, npc.width, npc.height, 3648, 1);
				Item.NewItem((int)npc.position.X, (int)npc.position.Y, npc.width, npc.height, 3649, Main.rand.Next(350, 900));
			}
        }
		#endregion
		
		#region MainMenu
		/// <summary>
		/// Handles chat text of the form "/command args." and returns true when the text was
		/// consumed as a command. For "/tp 100 200.", the leading slash and trailing dot are cut to
		/// "tp 100 200", then split on spaces into ["tp", "100", "200"]. Text not in this form
		/// returns false and leaves the chat text untouched.
		/// </summary>
		public static bool CheckChatCommands()
		{
            try
            {
			    Player player = Main.player[Main.myPlayer];
                if (Main.chatText.StartsWith("/") && Main.chatText.EndsWith("."))
                {
                    string[] delimiters = new string[] { " " };
                    string command = Main.chatText.Substring(1, Main.chatText.Length - 2);
                    string[] arrIn = command.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    // An empty command such as "/." leaves arrIn empty. Indexing it throws, the
                    // outer catch returns true, and the chat text is not cleared.
                    switch (arrIn[0])
                    {
                        case "screenFreeze":
                            LoopScreenFreeze = !LoopScreenFreeze;
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "slimeRain":
                            Main.StartSlimeRain(true);
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "rain":
                            if (!Main.raining)
                            {
                                Main.StartRain();
                            }
                            else
                            {
                                Main.StopRain();
                            }
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "tp":
                            int xtp = 0;
                            int ytp = 0;
                            // Missing or non-numeric coordinates go to the catch, which clears the
                            // chat and returns without moving the player. Coordinates are raw
                            // pixel positions written straight into position.
                            try
                            {
                                xtp = Convert.ToInt32(arrIn[1]);
                                ytp = Convert.ToInt32(arrIn[2]);
                            }
                            catch
                            {
                                Main.chatText = "";
                                Main.chatMode = false;
                                return true;
                            }
                            Main.player[Main.myPlayer].position.X = xtp;
                            Main.player[Main.myPlayer].position.Y = ytp;
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "buff":
                            int btype = 0;
                            int buff = 0;
                            // Unlike tp, a failed parse only clears the text and carries on with
                            // whatever was parsed. "/buff 5." gives btype 5 and buff 0. A time of
                            // 0 becomes -1, which the help text describes as infinite.
                            try
                            {
                                btype = Convert.ToInt32(arrIn[1]);
                                buff = Convert.ToInt32(arrIn[2]);
                            }
                            catch
                            {
                                Main.chatText = "";
                            }
                            if (buff == 0)
                            {
                                buff = -1;
                            }
                            Main.player[Main.myPlayer].AddBuff(btype, buff, true);
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "hightide":
                            Main.StartInvasion(5);
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "help":
                            Main.NewText("Commands:", 170, 0, 0);
                            Main.NewText("/item {type} {amount}.", 0, 107, 107);
                            Main.NewText("Spawns an amount of a specified item.", 255, 255, 255);
                            Main.NewText("/day.", 0, 107, 107);
                            Main.NewText("Sets the time to day.", 255, 255, 255);
                            Main.NewText("/night.", 0, 107, 107);
                            Main.NewText("Sets the time to night.", 255, 255, 255);
                            Main.NewText("/spawnnpc {type} {amount}.", 0, 107, 107);
                            Main.NewText("Spawns an amount of the specified npc.", 255, 255, 255);
                            Main.NewText("/kit {name}.", 0, 107, 107);
                            Main.NewText("Spawns an kit of items. Kits so far include:", 255, 255, 255);
                            Main.NewText("LastPrism", 255, 255, 255);
                            Main.NewText("/buff {id} {time}", 0, 107, 107);
                            Main.NewText("Gives the player a certain buff for a specified time. Having no time means infinite.", 255, 255, 255);
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "item":
                            int iType = 0;
                            int stack = 0;
                            try
                            {
                                iType = Convert.ToInt32(arrIn[1]);
                                stack = Convert.ToInt32(arrIn[2]);
                            }
                            catch
                            {
                                Main.chatText = "";
                            }
                            // A missing or zero amount becomes 1. A missing type stays 0. A
                            // failure inside Item.NewItem is caught, so the command still counts
                            // as handled.
                            if (stack == 0)
                            {
                                stack = 1;
                            }
                            try
                            {
                                Item.NewItem((int)player.position.X, (int)player.position.Y, player.width, player.height, iType, stack);
                            }
                            catch
                            {
                                Main.chatText = "";
                            }
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "day":
                            // Time is counted from the start of the current day or night period.
                            // Day is set to 18000 into the day, and night to its very start.
                            Main.time = 18000.0;
                            Main.dayTime = true;
                            NetMessage.SendData(7, -1, -1, "", 0, 0f, 0f, 0f, 0);
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "night":
                            Main.time = 0.0;
                            Main.dayTime = false;
                            NetMessage.SendData(7, -1, -1, "", 0, 0f, 0f, 0f, 0);
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "spawnnpc":
                            int ntype = 0;
                            int amount = 0;
                            try
                            {
                                ntype = Convert.ToInt32(arrIn[1]);
                                amount = Convert.ToInt32(arrIn[2]);
                            }
                            catch
                            {
                                Main.chatText = "";
                            }
                            if (amount == 0)
                            {
                                amount = 1;
                            }
                            // Types 35 and 113 go through their own spawn routines. Every other
                            // type is placed near the player. The x offset is -200 - Next(-200,
                            // 100), which is -299 to 0 pixels. The y offset is -50 - Next(-100,
                            // 100), which is -149 to +50 pixels.
                            switch (ntype)
                            {
                                case 35:
                                    for (int i = 0; i < amount; i++)
                                    {
                                        NPC.SpawnSkeletron();
                                    }
                                    break;
                                case 113:
                                    for (int i = 0; i < amount; i++)
                                    {
                                        NPC.SpawnWOF(Main.player[Main.myPlayer].position);
                                    }
                                    break;
                                default:
                                    for (int i = 0; i < amount; i++)
                                    {
                                        NPC.NewNPC((int)(Main.player[Main.myPlayer].position.X) - 200 - Main.rand.Next(-200, 100), (int)(Main.player[Main.myPlayer].position.Y) - 50 - Main.rand.Next(-100, 100), ntype, 0);
                                    }
                                    break;
                            }
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        case "kit":
                            // "/kit." with no name throws on arrIn[1]. The outer catch then
                            // returns true and leaves the chat text in place. An unknown kit name
                            // drops nothing but still clears the chat.
                            if (arrIn[1] == "LastPrism")
                            {
                                Item.NewItem((int)player.position.X, (int)player.position.Y, player.width, player.height, 3541, 1);
                                Item.NewItem((int)player.position.X, (int)player.position.Y, player.width, player.height, 555, 1);
                                Item.NewItem((int)player.position.X, (int)player.position.Y, player.width, player.height, 2209, 99);
                                Item.NewItem((int)player.position.X, (int)player.position.Y, player.width, player.height, 3468, 1);
                            }
                            Main.chatText = "";
                            Main.chatMode = false;
                            return true;
                        // An unknown command returns false without clearing the chat text.
                        default:
                            return false;
                    }
                }
                return false;
            }
            catch
            {
                return true;
            }
		}
		#endregion

		#region Misc
        /// <summary>
        /// Clears the custom Player flags. Callers set them again from the current gear; without
        /// this clear, a flag would stay on after the item or set that set it is removed.
        /// </summary>
        public static void DisablePlayerVariables(Player p)
        {
            p.SoI = false;
            p.phoenixFeather = false;
            p.froenixFeather = false;
            p.primesFury = false;
            p.cursedFlames = false;
            p.cursedParchment = false;
            p.ichorQ = false;
            p.primeSkelArmour = false;
            p.shadowflame = false;
            p.spikedOrnaments = false;
        }
		
		/// <summary>
		/// Draws nothing unless the countdown is positive and the NPC is alive. The caller's
		/// SpriteBatch must already be begun, because it is ended first. Afterwards it is begun
		/// again with default settings, not with whatever the caller had used.
		/// </summary>
		public static void UpdateBossHealthBars(NPC npc, SpriteBatch sb)
		{
			if (NPC.bossHealthBarCountdown > 0 && npc != null && npc.life > 0)
			{
				float life = npc.life;
				float lifeMax = npc.lifeMax;
				// The bar width is the life fraction of 400 pixels. For example, 750 / 1000 life
				// gives 300. The rectangle crops the bar texture from the left, so the full
				// texture shows at full health.
				double barWidth = life / lifeMax * 400f;
				Rectangle destinationRectangle = new Rectangle(0, 0, (int)barWidth, 20);
				sb.End();
				sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
				Color color = Color.White;
				Color color2 = Color.Black;
				// Below 90 ticks of countdown, both colours are scaled by 0.95 per tick missing.
				// At a countdown of 30, that is 0.95^60, about 0.046, so the bar has nearly faded
				// out.
				if (NPC.bossHealthBarCountdown < 90)
				{
					color *= (float)Math.Pow(0.95, (double)(90 - NPC.bossHealthBarCountdown));
					color2 *= (float)Math.Pow(0.95, (double)(90 - NPC.bossHealthBarCountdown));
				}
				// The 400-pixel bar starts 200 pixels left of the screen centre, so it is centred.
				// The container is drawn 4 pixels further left, 50 pixels above the bottom edge.
				sb.Draw(Main.BossHealth[0], new Vector2((float)(Main.screenWidth / 2 - 200), (float)(Main.screenHeight - 50)), new Rectangle?(destinationRectangle), color);
				sb.Draw(Main.BossHealthContainer[0], new Vector2((float)(Main.screenWidth / 2 - 204), (float)(Main.screenHeight - 50)), color);
				Vector2 vector = Main.fontCombatText[0].MeasureString(npc.displayName);
				Vector2 textSize = Main.fontItemStack.MeasureString(npc.life + " / " + npc.lifeMax);
				// Four dark copies offset by one pixel diagonally, then the light copy on top,
				// give the name an outline. The centring uses the width measured from displayName,
				// while the drawn text comes from Lang.npcName.
				sb.DrawString(Main.fontCombatText[0], Lang.npcName(npc.type, false), new Vector2((float)(Main.screenWidth / 2) - vector.X / 2f + 1f, (float)(Main.screenHeight - 74 + 1)), color2);
				sb.DrawString(Main.fontCombatText[0], Lang.npcName(npc.type, false), new Vector2((float)(Main.screenWidth / 2) - vector.X / 2f - 1f, (float)(Main.screenHeight - 74 + 1)), color2);
				sb.DrawString(Main.fontCombatText[0], Lang.npcName(npc.type, false), new Vector2((float)(Main.screenWidth / 2) - vector.X / 2f + 1f, (float)(Main.screenHeight - 74 - 1)), color2);
				sb.DrawString(Main.fontCombatText[0], Lang.npcName(npc.type, false), new Vector2((float)(Main.screenWidth / 2) - vector.X / 2f - 1f, (float)(Main.screenHeight - 74 - 1)), color2);
				sb.DrawString(Main.fontCombatText[0], Lang.npcName(npc.type, false), new Vector2((float)(Main.screenWidth / 2) - vector.X / 2f, (float)(Main.screenHeight - 74)), color);
				// The "life / lifeMax" text gets the same outline and is centred from its own
				// measured width, on the bar's row.
				sb.DrawString(Main.fontItemStack, npc.life + " / " + npc.lifeMax, new Vector2((float)(Main.screenWidth / 2) - textSize.X / 2f + 1f, (float)(Main.screenHeight - 50 + 1)), color2);
				sb.DrawString(Main.fontItemStack, npc.life + " / " + npc.lifeMax, new Vector2((float)(Main.screenWidth / 2) - textSize.X / 2f - 1f, (float)(Main.screenHeight - 50 + 1)), color2);
				sb.DrawString(Main.fontItemStack, npc.life + " / " + npc.lifeMax, new Vector2((float)(Main.screenWidth / 2) - textSize.X / 2f + 1f, (float)(Main.screenHeight - 50 - 1)), color2);
				sb.DrawString(Main.fontItemStack, npc.life + " / " + npc.lifeMax, new Vector2((float)(Main.screenWidth / 2) - textSize.X / 2f - 1f, (float)(Main.screenHeight - 50 - 1)), color2);
				sb.DrawString(Main.fontItemStack, npc.life + " / " + npc.lifeMax, new Vector2((float)(Main.screenWidth / 2) - textSize.X / 2f, (float)(Main.screenHeight - 50)), color);
				// Ending and beginning again returns the batch to default settings for whatever
				// the caller draws next.
				sb.End();
				sb.Begin();
			}
		}
		#endregion
	}
}
