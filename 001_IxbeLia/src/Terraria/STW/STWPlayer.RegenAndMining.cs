/*
 * Applies this player's per-tick rules for movement slowdown, life and mana regeneration, status
 * effects from touching NPCs, armor set bonuses on hurt, hit and shot, burnout of held torches and
 * glowsticks, lore items, and permission and damage for mining tiles. Several methods share
 * fields. `bowCharge` slows movement and blocks mana regen while a magic item is held, and
 * `ModProjectileSTW` spends it and resets it to zero. `jailed`, set by `StatusPlayerSTW`, fixes
 * the hand slots in `UpdateMoveSpeedSTW`. `gameTipMap` lets each game tip message appear once.
 */
using System;
using Terraria;
using Terraria.STW;
using Microsoft.Xna.Framework;
using Terraria.STW.Map;
using STWX;
using System.Linq;
using Terraria.STWID;

namespace Terraria.STW
{
    public partial class STWPlayer : Player
    {
        /// <summary>
        /// Scales the movement values for blocking and bow charge. Both blocks can run in the same
        /// call, so their multipliers stack on top of each other.
        /// </summary>
        public override void UpdateMoveSpeedSTW()
        {
            // Blocking cuts acceleration and top speed to a fifth and triples run slowdown. For
            // example, a maxRunSpeed of 3 becomes 0.6.
            if(blocking) 
            {
				this.moveSpeed *= 0.2f;
				this.maxRunSpeed *= 0.2f;
				this.runSlowdown *= 3f;
                // Lowering maxRunSpeed alone would not slow a player who is already moving faster,
                // so horizontal velocity is clamped at once into plus or minus the new limit.
                if (this.velocity.X > this.maxRunSpeed)
                {
                    this.velocity.X = this.maxRunSpeed;
                }
                if (this.velocity.X < -this.maxRunSpeed)
                {
                    this.velocity.X = -this.maxRunSpeed;
                }

                // Lowers the jump boost by a fixed 2 while blocking.
                this.jumpSpeedBoost += -2f;

			}

			// Charge slows the player only when the spear knockback flag is off. The slow factor
			// grows linearly with the charge.
			if ( bowCharge > 0f && spearKB == false ) 
			{
				// `bowCharge` is a float, so the division is not truncated. A charge of 30 gives
				// slow = 1.5: speeds divide by 1.5, run slowdown multiplies by 1.5, and the jump
				// boost drops by 1.5. A charge of 60 halves the speeds.
				float slow = 1f + bowCharge / 60;
				this.moveSpeed *= 1 / slow;
				this.maxRunSpeed *= 1 / slow;
				this.runSlowdown *= slow;
                if (this.velocity.X > this.maxRunSpeed)
                {
                    this.velocity.X = this.maxRunSpeed;
                }
                if (this.velocity.X < -this.maxRunSpeed)
                {
                    this.velocity.X = -this.maxRunSpeed;
                }
                this.jumpSpeedBoost -= slow;
			}
            // While jailed, the hand accessory slots are forced to fixed values on every call.
            if (jailed)
            {
                handon = 12;
                handoff = 7;
            }
        }
        /// <summary>
        /// Builds this tick's lifeRegen from debuffs, campfire and time spent without
        /// damage-over-time. It adds that rate to lifeRegenCount, then turns each 120 units of that
        /// counter into one point of life gained or lost.
        /// </summary>
        public override void UpdateLifeRegenSTW()
        {
            // Each damage-over-time debuff follows the same pattern. A positive regen is dropped
            // to zero, the regen timer restarts, and a fixed drain is subtracted. Several debuffs
            // add up: poisoned plus onFire gives -12.
            if (poisoned)
            {
                if (base.lifeRegen > 0)
                {
                    base.lifeRegen = 0;
                }
                base.lifeRegenTime = 0;
                base.lifeRegen -= 4;
            }
            if (venom)
            {
                if (base.lifeRegen > 0)
                {
                    base.lifeRegen = 0;
                }
                base.lifeRegenTime = 0;
                base.lifeRegen -= 12;
            }
            if (onFire)
            {
                if (base.lifeRegen > 0)
                {
                    base.lifeRegen = 0;
                }
                base.lifeRegenTime = 0;
                base.lifeRegen -= 8;
            }
            if (onFrostBurn)
            {
                if (base.lifeRegen > 0)
                {
                    base.lifeRegen = 0;
                }
                base.lifeRegenTime = 0;
                base.lifeRegen -= 12;
            }
            if (onFire2)
            {
                if (base.lifeRegen > 0)
                {
                    base.lifeRegen = 0;
                }
                base.lifeRegenTime = 0;
                base.lifeRegen -= 12;
            }
            if (burned)
            {
                if (base.lifeRegen > 0)
                {
                    base.lifeRegen = 0;
                }
                base.lifeRegenTime = 0;
                base.lifeRegen -= 60;
                // Burning also halves move speed, besides its drain of 60.
                this.moveSpeed *= 0.5f;
            }
            if (suffocating)
            {
                if (base.lifeRegen > 0)
                {
                    base.lifeRegen = 0;
                }
                base.lifeRegenTime = 0;
                base.lifeRegen -= 40;
            }
            if (electrified)
            {
                if (base.lifeRegen > 0)
                {
                    base.lifeRegen = 0;
                }
                base.lifeRegenTime = 0;
                base.lifeRegen -= 8;
                // Electrified drains 8, or 40 in total while a left or right control is held.
                if ((controlLeft || controlRight))
                {
                    base.lifeRegen -= 32;
                }
            }
            // The campfire bonus applies only on the local player's own instance. It adds one
            // point to both the rate and the timer.
            if ((base.whoAmI == Main.myPlayer) && Main.campfire)
            {
                base.lifeRegen++;
                base.lifeRegenTime++;
            }
            // Each tier reached by lifeRegenTime adds one point. The six tiers from 300 to 1800
            // step by 300, then come 2400, 3000 and 3600, so the bonus tops out at 9.
            float regenBonus = 0f;
            if (base.lifeRegenTime >= 300)
            {
                regenBonus += 1f;
            }
            if (base.lifeRegenTime >= 600)
            {
                regenBonus += 1f;
            }
            if (base.lifeRegenTime >= 900)
            {
                regenBonus += 1f;
            }
            if (base.lifeRegenTime >= 1200)
            {
                regenBonus += 1f;
            }
            if (base.lifeRegenTime >= 1500)
            {
                regenBonus += 1f;
            }
            if (base.lifeRegenTime >= 1800)
            {
                regenBonus += 1f;
            }
            if (base.lifeRegenTime >= 2400)
            {
                regenBonus += 1f;
            }
            if (base.lifeRegenTime >= 3000)
            {
                regenBonus += 1f;
            }
            if (base.lifeRegenTime >= 3600)
            {
                regenBonus += 1f;
                // Clamping the timer at the last tier keeps it from growing without bound once the
                // full bonus is reached.
                base.lifeRegenTime = 3600;
            }
            // Moving horizontally while not grappling halves the bonus. Standing still, or moving
            // while grappling, raises it by a quarter. Full tiers give 4.5 or 11.25.
            if ((base.velocity.X != 0f) && (base.grappling[0] <= 0))
            {
                regenBonus *= 0.5f;
            }
            else
            {
                regenBonus *= 1.25f;
            }
            if ((base.whoAmI == Main.myPlayer) && Main.campfire)
            {
                regenBonus *= 1.1f;
            }
            // The bonus scales with max life as 0.15 + 0.85 × max/400. At 400 max life the factor
            // is 1. At 100 it is 0.3625, so 11.25 becomes about 4.08.
            float maxLifeScale = (((float)base.statLifeMax2) / 400f);
            maxLifeScale *= 0.85f;
            maxLifeScale += 0.15f;
            regenBonus *= maxLifeScale;
            // Math.Round(double) rounds halves to even, so 2.5 adds 2 and 3.5 adds 4.
            base.lifeRegen += (int)Math.Round((double)regenBonus);
            base.lifeRegenCount += base.lifeRegen;
            // Every full 120 in the counter heals one point, capped at statLifeMax2. Leftover
            // counter value carries into the next tick. For example, a rate of 40 heals one point
            // every third tick.
            while (base.lifeRegenCount >= 120)
            {
                base.lifeRegenCount -= 120;
                if (base.statLife < base.statLifeMax2)
                {
                    base.statLife++;
                }
                if (base.statLife > base.statLifeMax2)
                {
                    base.statLife = base.statLifeMax2;
                }
            }
            // Life loss from the negative counter is not applied here while burned, while
            // suffocating, or while tongued in expert mode. The counter is simply left negative.
            if (!burned && !suffocating && !(tongued && Main.expertMode))
            {
                while (base.lifeRegenCount <= -120)
                {
                    // Loss is taken in chunks of up to 4 points per pass, each with floating
                    // combat text. From -500 the first pass adds 480 and removes 4 life, leaving
                    // -20, which ends the loop. From -250 the passes remove 2 life and then stop
                    // at -10.
                    if (base.lifeRegenCount <= -480)
                    {
                        base.lifeRegenCount += 480;
                        base.statLife -= 4;
                        CombatText.NewText(new Rectangle((int)position.X, (int)position.Y, base.width, base.height), CombatText.LifeRegen, string.Concat(new object[] { 4 }), false, true);
                    }
                    else if (base.lifeRegenCount <= -360)
                    {
                        base.lifeRegenCount += 360;
                        base.statLife -= 3;
                        CombatText.NewText(new Rectangle((int)position.X, (int)position.Y, base.width, base.height), CombatText.LifeRegen, string.Concat(new object[] { 3 }), false, true);
                    }
                    else if (base.lifeRegenCount <= -240)
                    {
                        base.lifeRegenCount += 240;
                        base.statLife -= 2;
                        CombatText.NewText(new Rectangle((int)position.X, (int)position.Y, base.width, base.height), CombatText.LifeRegen, string.Concat(new object[] { 2 }), false, true);
                    }
                    else
                    {
                        base.lifeRegenCount += 120;
                        base.statLife--;
                        CombatText.NewText(new Rectangle((int)position.X, (int)position.Y, base.width, base.height), CombatText.LifeRegen, string.Concat(new object[] { 1 }), false, true);
                    }
                    // Only the local player's instance kills the player when life reaches zero.
                    // The death text index is chosen by poisoned or venom first, then electrified,
                    // else the default.
                    if ((base.statLife <= 0) && (base.whoAmI == Main.myPlayer))
                    {
                        if (poisoned || venom)
                        {
                            KillMe(10.0, 0, false, " " + Lang.dt[0]);
                        }
                        else if (electrified)
                        {
                            KillMe(10.0, 0, false, " " + Lang.dt[3]);
                        }
                        else
                        {
                            KillMe(10.0, 0, false, " " + Lang.dt[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes manaRegen once the regen delay runs out. It adds that rate to manaRegenCount
        /// and turns each 120 units into one mana point, with a sound and dust when the local
        /// player fills up.
        /// </summary>
        public override void UpdateManaRegenSTW()
        {
            // While charging with a magic item, no mana regen runs at all. The Nebula counter, the
            // delay and manaRegenCount are all left frozen.
            if (bowCharge > 0 && inventory[selectedItem].magic == true )
            {
                return;
            }
            else
            {

                //Nebula Armor Mana thing
                if (nebulaLevelMana > 0)
                {
                    // The Nebula counter gains nebulaLevelMana per call and pays one mana each
                    // time it reaches 6. Level 2 gives one mana every third call. At most one
                    // point is paid per call, and any excess is carried over.
                    int manaPerPoint = 6;
                    nebulaManaCounter += nebulaLevelMana;
                    if (nebulaManaCounter >= manaPerPoint)
                    {
                        nebulaManaCounter -= manaPerPoint;
                        statMana++;
                        if (statMana >= statManaMax2)
                        {
                            statMana = statManaMax2;
                        }
                    }
                }
                else
                {
                    nebulaManaCounter = 0;
                }
                // The delay drops by 1 plus manaRegenDelayBonus each tick. It drops one more when
                // grappling[0] is 0 or higher, or when the regen buff is active.
                if (base.manaRegenDelay > 0)
                {
                    base.manaRegenDelay--;
                    base.manaRegenDelay -= manaRegenDelayBonus;
                    if ((base.grappling[0] >= 0) || base.manaRegenBuff)
                    {
                        base.manaRegenDelay--;
                    }
                }
                // The regen buff caps the remaining delay by magnitude: 40, 30, 20 or 10 ticks for
                // magnitudes 0 to 3.
                if (base.manaRegenBuff)
                {
                    if ((this.manaRegenBuffMagnitude == 0) && (base.manaRegenDelay > 40))
                    {
                        base.manaRegenDelay = 40;
                    }
                    if ((this.manaRegenBuffMagnitude == 1) && (base.manaRegenDelay > 30))
                    {
                        base.manaRegenDelay = 30;
                    }
                    if ((this.manaRegenBuffMagnitude == 2) && (base.manaRegenDelay > 20))
                    {
                        base.manaRegenDelay = 20;
                    }
                    if ((this.manaRegenBuffMagnitude == 3) && (base.manaRegenDelay > 10))
                    {
                        base.manaRegenDelay = 10;
                    }
                }
                // With the delay done, the base rate is max/14 + 1 + bonus, using integer
                // division. It doubles when the player is fully still, and the buff adds max/4.
                if (base.manaRegenDelay <= 0)
                {
                    base.manaRegenDelay = 0;
                    base.manaRegen = this.statManaMax2 / 14 + 1 + base.manaRegenBonus;
                    if ((base.velocity.X == 0f) && (base.velocity.Y == 0f))
                    {
                        base.manaRegen *= 2;
                    }
                    if (base.manaRegenBuff)
                    {
                        base.manaRegen += this.statManaMax2 / 4;
                    }
                    // The scale rises with current fullness from 0.2 when empty to 1.0 when full,
                    // plus the buff's magnitude bonus. Regen is therefore slower when mana is low.
                    float manaScale = (((float)base.statMana) / ((float)this.statManaMax2)) * 0.8f;
                    manaScale += 0.2f;
                    if (base.manaRegenBuff)
                    {
                        switch (this.manaRegenBuffMagnitude)
                        {
                            case 0:
                                manaScale += 0.25f;
                                break;

                            case 1:
                                manaScale += 0.5f;
                                break;

                            case 2:
                                manaScale += 1f;
                                break;

                            case 3:
                                manaScale += 1.5f;
                                break;
                        }
                    }
                    // The result is truncated toward zero and floored at 1. For example, with max
                    // 200, mana 100, standing and no buff: 200/14 + 1 = 15, doubled to 30, scale
                    // 0.6, so 30 × 0.6 × 1.15 = 20.7 becomes 20.
                    base.manaRegen = (int)((base.manaRegen * manaScale) * 1.15);
                    if (base.manaRegen < 1)
                    {
                        base.manaRegen = 1;
                    }
                }
                else
                {
                    base.manaRegen = 0;
                }
                base.manaRegenCount += base.manaRegen;
                // Each 120 in the counter restores one mana. Any surplus past the maximum is
                // dropped by the clamp below.
                while (base.manaRegenCount >= 120)
                {
                    bool manaGained = false;
                    base.manaRegenCount -= 120;
                    if (base.statMana < this.statManaMax2)
                    {
                        base.statMana++;
                        manaGained = true;
                    }
                    if (base.statMana >= this.statManaMax2)
                    {
                        // The fill sound and dust play only on the local instance, and only on the
                        // pass that actually raised mana to the cap. They don't play when mana was
                        // already full.
                        if ((base.whoAmI == Main.myPlayer) && manaGained)
                        {
                            Main.PlaySound(0x19, -1, -1, 1);
                            for (int i = 0; i < 5; i++)
                            {
                                int dustIndex = Dust.NewDust(base.position, base.width, base.height, 0x2d, 0f, 0f, 0xff, new Color(), ((float)Main.rand.Next(20, 0x1a)) * 0.1f);
                                Main.dust[dustIndex].noLight = true;
                                Main.dust[dustIndex].noGravity = true;
                                Main.dust[dustIndex].velocity *= 0.5f;
                            }
                        }
                        base.statMana = this.statManaMax2;
                    }
                }
            }
        }

        /// <summary>
        /// Applies status effects to this player when hit by certain NPC types.
        /// </summary>
        public override void StatusPlayerSTW(NPC npc)
        {
            // There is a one-in-three chance of a 1200-tick buff. If that lands and the player is
            // not frozen, a further one-in-ten roll adds a 60-tick buff, so about 1 in 30 contacts
            // overall.
            if (npc.type == 0x227 && Main.rand.Next(3) == 0)
            {
                AddBuff(0x2e, 1200, true, 1);
                if (frozen == false && Main.rand.Next(10) == 0)
                {
                    AddBuff(47, 60, true, 1);
                }
            }
            else if (npc.type == 556)
            {
                // This NPC type always applies a 600-tick buff, sets jailed, and sets
                // teleportDelay to 300. Setting jailed changes the hand slots in
                // UpdateMoveSpeedSTW.
                Main.PlaySound(22, (int)position.X, (int)position.Y, 1);
                AddBuff(200, 600, true, 1);
                jailed = true;
                teleportDelay = 300;
            }
        }
        /// <summary>
        /// With ShadowSet on, every hit applies a 180-tick buff to the NPC at npcIndex in Main.npc.
        /// </summary>
        public override void StatusNPCSTW(int itemType, int npcIndex)
        {
            if (ShadowSet == true)
            {
                Main.npc[npcIndex].AddBuff(196, 180, false);
            }
        }

        /// <summary>
        /// Runs when this player is hurt. It shows the health game tip once, and with
        /// MeteorSetMelee it drops one projectile from above aimed at the player.
        /// </summary>
        public override void OnHurtSTWPlayer()
        {
            // The gameTipMap flag makes this message appear only on the first hurt. lastGameTip
            // records it for the P key.
            if (!gameTipMap[STWGameTipID.Health])
            {
                gameTipMap[STWGameTipID.Health] = true;
                lastGameTip = STWGameTipID.Health;
                Main.NewText("You lost some HP. Press P to see the Health Game Tip and learn how to recover HP.", 255, 255, 255, false);
            }
            if (MeteorSetMelee == true)
            {
                float xStart = position.X;
                // The projectile starts directly above the player's left edge, 500 to 799 pixels
                // up, because Next has an exclusive upper bound.
                float yStart = position.Y - (float)Main.rand.Next(500, 800);
                Vector2 value = new Vector2(xStart, yStart);
                float velX = position.X + (width / 2) - value.X;
                float velY = position.Y + (height / 2) - value.Y;
                // The aim point gets a horizontal jitter of -100 to 100 pixels, so the projectile
                // lands near the player rather than exactly on them.
                velX = velX + Main.rand.Next(-100, 101);
                int speed = 23;
                // The aim vector is normalized and rescaled to length 23, so every drop has the
                // same speed whatever the start height or jitter.
                float speedScale = (float)Math.Sqrt(velX * velX + velY * velY);
                speedScale = speed / speedScale;
                velX = velX * speedScale;
                velY = velY * speedScale;
                int index = Projectile.NewProjectile(xStart, yStart, velX, velY, 135, 30, 2f, whoAmI, 0.0f, 0.0f);
                // The player's Y position at spawn time is written into ai[1], and tile collision
                // is turned off so the projectile can pass through terrain.
                Main.projectile[index].ai[1] = position.Y;
                Main.projectile[index].tileCollide = false;
            }
        }

        public override void onNPCHitSTW()
        {
            // Each NPC hit runs the Crimson set lifesteal.
            CrimsonLifesteal();
        }
        #region Crimson Armor Lifesteal
        /// <summary>
        /// With crimsonRegen, heals the local player (Main.myPlayer) by 5% of the held item's
        /// damage plus 0.25, truncated, then caps this player's life at statLifeMax2.
        /// </summary>
        public void CrimsonLifesteal()
        {
            if (crimsonRegen == true)
            {
                // A damage of 20 gives 1.25 and heals 1. Any damage of 14 or less gives under 1.0
                // and heals nothing, and a damage of 60 heals 3.
                float healthRegen = inventory[selectedItem].damage * 0.05f + 0.25f;
                Main.player[Main.myPlayer].statLife += (int)healthRegen;
                if (statLife > statLifeMax2)
                {
                    statLife = statLifeMax2;
                }
            }
        }
        #endregion
        #region Torch Burning
        /// <summary>
        /// Lights one tile near the player's top edge, 8 pixels ahead of the horizontal center in
        /// the facing direction. Dividing by 16 turns pixels into tile coordinates.
        /// </summary>
        public override void GiveLightRadiusSTW(float R, float G, float B)
        {
            int tileX = (int)(position.X + (float)(width / 2) + (float)(8 * direction)) / 16;
            int tileY = (int)(position.Y + 2f) / 16;
            Lighting.AddLight(tileX, tileY, R, G, B);
        }

        /// <summary>
        /// Advances a separate burn counter for the torch type currently selected in the inventory.
        /// Each counter runs 1 to 1000, warns at 750, and at 1000 removes one torch from the stack.
        /// </summary>
        public override void TorchBurnerSTW(int type)
        {
                int torchCountLocal = 0;
                string torchName = "";
                if (!gameTipMap[STWGameTipID.Lighting])
                {
                    gameTipMap[STWGameTipID.Lighting] = true;
                    lastGameTip = STWGameTipID.Lighting;
                    Main.NewText("Your torch is burning. Press P to see the Lighting Game Tip.", 255, 255, 255, false);
                }
                // The switch reads the selected inventory item's type. Each case keeps its own
                // counter field, so different torch kinds burn down independently.
                switch (inventory[selectedItem].type)
                {
                    case 8:
                        torchName = "Torch";
                        // A counter left at 1000 by the previous burnout is reset before
                        // incrementing, so the next torch starts again at 1.
                        if (torchCounter == 1000)
                        {
                            torchCounter = 0;
                        }
                        torchCountLocal = torchCounter;
                        torchCountLocal++;
                        torchCounter = torchCountLocal;
                        break;

                    case 974:
                        torchName = "Ice Torch";
                        if (iceTorchCounter == 1000)
                        {
                            iceTorchCounter = 0;
                        }
                        torchCountLocal = iceTorchCounter;
                        torchCountLocal++;
                        iceTorchCounter = torchCountLocal;
                        break;

                    case 428:
                        torchName = "Red Torch";
                        if (redTorchCounter == 1000)
                        {
                            redTorchCounter = 0;
                        }
                        torchCountLocal = redTorchCounter;
                        torchCountLocal++;
                        redTorchCounter = torchCountLocal;
                        break;

                    case 1245:
                        torchName = "Orange Torch";
                        if (orangeTorchCounter == 1000)
                        {
                            orangeTorchCounter = 0;
                        }
                        torchCountLocal = orangeTorchCounter;
                        torchCountLocal++;
                        orangeTorchCounter = torchCountLocal;
                        break;
                    case 432:
                        torchName = "Yellow Torch";
                        if (yellowTorchCounter == 1000)
                        {
                            yellowTorchCounter = 0;
                        }
                        torchCountLocal = yellowTorchCounter;
                        torchCountLocal++;
                        yellowTorchCounter = torchCountLocal;
                        break;

                    case 429:
                        torchName = "Green Torch";
                        if (greenTorchCounter == 1000)
                        {
                            greenTorchCounter = 0;
                        }
                        torchCountLocal = greenTorchCounter;
                        torchCountLocal++;
                        greenTorchCounter = torchCountLocal;
                        break;

                    case 427:
                        torchName = "Blue Torch";
                        if (blueTorchCounter == 1000)
                        {
                            blueTorchCounter = 0;
                        }
                        torchCountLocal = blueTorchCounter;
                        torchCountLocal++;
                        blueTorchCounter = torchCountLocal;
                        break;

                    case 430:
                        torchName = "Purple Torch";
                        if (purpleTorchCounter == 1000)
                        {
                            purpleTorchCounter = 0;
                        }
                        torchCountLocal = purpleTorchCounter;
                        torchCountLocal++;
                        purpleTorchCounter = torchCountLocal;
                        break;

                    case 431:
                        torchName = "White Torch";
                        if (whiteTorchCounter == 1000)
                        {
                            whiteTorchCounter = 0;
                        }
                        torchCountLocal = whiteTorchCounter;
                        torchCountLocal++;
                        whiteTorchCounter = torchCountLocal;
                        break;

                    case 433:
                        torchName = "Demon Torch";
                        if (demonTorchCounter == 1000)
                        {
                            demonTorchCounter = 0;
                        }
                        torchCountLocal = demonTorchCounter;
                        torchCountLocal++;
                        demonTorchCounter = torchCountLocal;
                        break;

                    case 523:
                        torchName = "Cursed Torch";
                        if (cursedTorchCounter == 1000)
                        {
                            cursedTorchCounter = 0;
                        }
                        torchCountLocal = cursedTorchCounter;
                        torchCountLocal++;
                        cursedTorchCounter = torchCountLocal;
                        break;

                    case 1333:
                        torchName = "Ichor Torch";
                        if (ichorTorchCounter == 1000)
                        {
                            ichorTorchCounter = 0;
                        }
                        torchCountLocal = ichorTorchCounter;
                        torchCountLocal++;
                        ichorTorchCounter = torchCountLocal;
                        break;

                    case 2274:
                        torchName = "Ultra Bright Torch";
                        if (ultrabrightTorchCounter == 1000)
                        {
                            ultrabrightTorchCounter = 0;
                        }
                        torchCountLocal = ultrabrightTorchCounter;
                        torchCountLocal++;
                        ultrabrightTorchCounter = torchCountLocal;
                        break;

                    case 3004:
                        torchName = "Bone Torch";
                        if (boneTorchCounter == 1000)
                        {
                            boneTorchCounter = 0;
                        }
                        torchCountLocal = boneTorchCounter;
                        torchCountLocal++;
                        boneTorchCounter = torchCountLocal;
                        break;

                    case 3045:
                        torchName = "Rainbow Torch";
                        if (rainbowTorchCounter == 1000)
                        {
                            rainbowTorchCounter = 0;
                        }
                        torchCountLocal = rainbowTorchCounter;
                        torchCountLocal++;
                        rainbowTorchCounter = torchCountLocal;
                        break;

                    case 3114:
                        torchName = "Pink Torch";
                        if (pinkTorchCounter == 1000)
                        {
                            pinkTorchCounter = 0;
                        }
                        torchCountLocal = pinkTorchCounter;
                        torchCountLocal++;
                        pinkTorchCounter = torchCountLocal;
                        break;
                }
            // Lets The Player Know the torch will start to burn out
            if (torchCountLocal % 750 == 0)
            {
                // Within a 1 to 1000 cycle, the modulo test matches only at 750, giving one
                // warning 250 ticks before burnout.
                Main.NewText("The light from your " + torchName + " is waning...", 255, 255, 255, false);
            }
            // Oh no, it's out!
            if (torchCountLocal == 1000)
            {
                // At 1000 one torch is removed from the selected stack. The next call resets the
                // counter, so each further torch in the stack lasts another 1000 calls.
                inventory[selectedItem].stack--;
                Main.NewText("The " + torchName + " you were holding burned out.", 255, 255, 255, false);
            }
        }
         #endregion
        // Glowstick Burning
        #region Glowstick Burning
         public override void GlowstickBurnerSTW(int type)
         {
             // Works the same way as the torch burner: a per-type counter cycles 1 to 1000, warns
             // at 750, and at 1000 removes one glowstick from the selected stack.
             int localGowstickCounter = 0;
             string glowstickName = "";
             switch (inventory[selectedItem].type)
             {
                 case 282:
                     glowstickName = "Glowstick";
                     if (glowstickCounter == 1000)
                     {
                         glowstickCounter = 0;
                     }
                     localGowstickCounter = glowstickCounter;
                     localGowstickCounter++;
                     glowstickCounter = localGowstickCounter;
                     break;

                 case 286:
                     glowstickName = "Sticky Glowstick";
                     if (stickyGlowstickCounter == 1000)
                     {
                         stickyGlowstickCounter = 0;
                     }
                     localGowstickCounter = stickyGlowstickCounter;
                     localGowstickCounter++;
                     stickyGlowstickCounter = localGowstickCounter;
                     break;
                 case 3002:
                     glowstickName = "Spelunker Glowstick";
                     if (spelunkerGlowstickCounter == 1000)
                     {
                         spelunkerGlowstickCounter = 0;
                     }
                     localGowstickCounter = spelunkerGlowstickCounter;
                     localGowstickCounter++;
                     spelunkerGlowstickCounter = localGowstickCounter;
                     break;
                 case 3112:
                     glowstickName = "Bouncy Glowstick";
                     if (bouncyGlowstickCounter == 1000)
                     {
                         bouncyGlowstickCounter = 0;
                     }
                     localGowstickCounter = bouncyGlowstickCounter;
                     localGowstickCounter++;
                     bouncyGlowstickCounter = localGowstickCounter;
                     break;
             }
             // Lets The Player Know the glowstick will start to burn out
             if (localGowstickCounter % 750 == 0)
             {
                 Main.NewText("The light from your " + glowstickName + " is waning...", 255, 255, 255, false);
             }
             // Oh no, it's out!
             if (localGowstickCounter == 1000)
             {
                 inventory[selectedItem].stack--;
                 Main.NewText("The " + glowstickName + " you were holding has gone dark.", 255, 255, 255, false);
             }
         }
         #endregion

         #region Lore
         /// <summary>
         /// Opens a lore entry when one of two lore items is used. It runs only while an item
         /// animation is playing and itemTime has reached zero.
         /// </summary>
         public override void ReadLore()
         {
             int questLoreStatus;
             if (itemAnimation > 0 && base.itemTime == 0)
             {
             switch (inventory[selectedItem].type)
             {
                 case 3974:
                     questLoreStatus = questDataMap[STWQuestID.FrozenMirror][5];
                     // Each lore item opens its entry only when its quest data slot equals exactly
                     // 1. The item is then consumed by setting its stack to 0. Any other value
                     // leaves the item untouched and opens nothing.
                     if (questLoreStatus == 1)
                     {
                         inventory[selectedItem].stack = 0;
                         HeroMenu.OpenLore(STWLoreID.TheIceQueen, STWLoreBookID.MerchantsDiary);
                     }
                     break;
                 case 4121:
                     questLoreStatus = questDataMap[STWQuestID.TutorialTroubles][2];
                     if (questLoreStatus == 1)
                     {
                         inventory[selectedItem].stack = 0;
                         HeroMenu.OpenLore(STWLoreID.Corruption, STWLoreBookID.CaptainsLog);
                     }
                     break;
             }
             }
         }
         #endregion

         #region Meteor Set Range Projectile things
         /// <summary>
         /// Adjusts a newly fired projectile for the Meteor ranged set, for pistols, and for a
         /// charged staff or spear. It spends bowCharge in the last two cases.
         /// </summary>
         public override void ModProjectileSTW(Projectile proj)
         {
             float slow;
             if (MeteorSetRange == true && inventory[selectedItem].ranged == true)
             {
                 // Penetration is raised to at least 1 and then increased by one, so values of 1
                 // or less become 2 and a 3 becomes 4. maxPenetrate is synced to the new value.
                 if (proj.penetrate < 1)
                 {
                     proj.penetrate = 1;
                 }
                 proj.penetrate++;
                 proj.maxPenetrate = proj.penetrate;
             }
             // Pistol shots live at most 60 ticks; longer lifetimes are cut down.
             if (inventory[selectedItem].weaponType == WeaponType.Pistol)
             {
                 if (proj.timeLeft > 60)
                 {
                     proj.timeLeft = 60;
                 }
             }
             if (bowCharge > 0)
             {
                 if (inventory[selectedItem].weaponType == WeaponType.Staff)
                 {
                     // A staff scales both damage and size by 1 + charge/60, then clears the
                     // charge. A charge of 30 turns 40 damage into 60.
                     slow = 1f + bowCharge / 60;
                     proj.damage = (int)(proj.damage * slow);
                     proj.scale *= slow;
                     bowCharge = 0;
                 }
                 else if (inventory[selectedItem].weaponType == WeaponType.Spear)
                 {
                     // A spear pushes the player along the projectile's direction and spends the
                     // charge. The push is 0.8 × charge/60 times the projectile's horizontal
                     // velocity, and half that factor on the vertical velocity. A charge of 60
                     // with a projectile velocity of (10, -2) adds 8 to X and -0.8 to Y. Clearing
                     // spearKB lets charge slow movement again.
                     float launch = 0.0f;
                     if (bowCharge > 0)
                     {
                         launch = bowCharge / 60;
                         bowCharge = 0;
                         spearKB = false;
                     }
                     launch *= 0.8f;
                     float backwards = launch / 2f;
                     this.velocity.X += launch * proj.velocity.X;
                     this.velocity.Y += backwards * proj.velocity.Y;
                 }
             }
         }
         #endregion

         #region Add Set Bonus Torch Weapons
         /// <summary>
         /// With the Meteor magic set and a magic item held, fires one extra copy of the item's
         /// projectile. It goes from the player's center toward the cursor at a third of the item's
         /// damage.
         /// </summary>
         public override void STWAddProjectileWeapon()
         {
             if (inventory[selectedItem].magic == true && MeteorSetMagic == true)
             {
                 Vector2 origin = new Vector2(position.X + width * 0.5f, position.Y + height * 0.5f);
                 // Mouse coordinates are in screen space. Adding screenPosition converts them to
                 // world space before taking the direction from the player's center.
                 float velX = Main.mouseX + Main.screenPosition.X - origin.X;
                 float velY = Main.mouseY + Main.screenPosition.Y - origin.Y;
                 float speedScale = (float)Math.Sqrt((double)(velX * velX + velY * velY));
                 speedScale = inventory[selectedItem].shootSpeed / speedScale;
                 velX *= speedScale;
                 velY *= speedScale;
                 // Integer division drops the remainder, so 50 damage becomes 16. The knockback is
                 // fixed at 1.
                 int index = Projectile.NewProjectile(origin.X, origin.Y, velX, velY, inventory[selectedItem].shoot, inventory[selectedItem].damage / 3, 1f, whoAmI, 0.0f, 0.0f);
             }
         }
         #endregion

         #region Mining
         /// <summary>
         /// Decides whether the local player may mine the targeted tile. Quest exceptions and the
         /// mining-level check can each set the result to true, and none of them set it back to
         /// false.
         /// </summary>
         public override bool CanMineSTW(Tile targetTile)
         {
             bool OreTypeCheck = false;
             int localOrelevel = 0;
             ushort type = targetTile.type;
             bool isOre = targetTile.isOreTile;
             bool wasMined = targetTile.wasMinedBy(Main.myPlayer);
             // Tiles painted with color 25 can never be mined. This check comes before the game
             // tip, so such tiles don't trigger it.
             if (targetTile.color() == 25)
             {
                 return false;
             }

             // The destroying-tiles tip is shown once, the first time any other tile is tried.
             if (!gameTipMap[STWGameTipID.DestroyingTiles])
             {
                 gameTipMap[STWGameTipID.DestroyingTiles] = true;
                 lastGameTip = STWGameTipID.DestroyingTiles;
                 Main.NewText("You are attempting to remove a tile. Press P to see the Destroying Tiles Game Tip.", 255, 255, 255, false);
             }
             //Allow stones to be mined during Minecart Madness
             if (type == 1)
             {
                 // Stone is allowed only while the Minecart Madness quest is active (status 1 or
                 // above, and not 999), its data slot 1 is positive, the player is on the Sivania
                 // map, and the target position is one of the listed junction stones.
                 if (questStatusMap[STWQuestID.MinecartMadness] >= 1 && questStatusMap[STWQuestID.MinecartMadness] != 999)
                 {
                     if (questDataMap[STWQuestID.MinecartMadness][1] > 0)
                     {
                         if (Main.currentMap.MAP_ID == Main.Sivania.MAP_ID)
                         {
                             if (Sivania.stonesInMineJunction.ContainsKey(new Point(Player.tileTargetX, Player.tileTargetY)))
                             {
                                 OreTypeCheck = true;
                             }
                         }
                     }
                 }
             }

             // Lower Mining Level for the Tutorial Island
             if (Main.currentMap == Main.TutorialIsland)
             {
                 // The special rules below apply only while the current map is the Tutorial
                 // Island.
                 if (type == 7)
                 {
                     int workbenchSlot = -1;
                     bool cursorHovering = false;
                     int stackAmount = 0;

                     // Counts item 12 held in the inventory slot found, plus one if the item is on
                     // the cursor. The pickaxe swap below needs more than 2.
                     if (hasItemInInvOrTash(12, out workbenchSlot, out cursorHovering))
                     {
                         if (workbenchSlot > -1)
                         {
                             stackAmount = inventory[workbenchSlot].stack;
                         }

                         if (cursorHovering)
                         {
                             stackAmount++;
                         }
                     }

                     if (stackAmount > 2)
                     {
                         Item table = inventory[selectedItem];
                         // When the selected item is 4114, it is replaced in place with a fresh
                         // item 4122. This branch never sets the result to true, so it doesn't
                         // make the tile minable.
                         if (table.type == 4114)
                         {
                             short pickQuestData = Main.player[Main.myPlayer].questStatusMap[STWQuestID.TutorialTroubles];

                             inventory[selectedItem] = new Item();
                             inventory[selectedItem].SetDefaults(4122);

                             // Damage Status
                             if (pickQuestData == 2)
                             {
                                 // The quest advances from 2 to 3 only once. Later swaps at other
                                 // statuses change no quest data.
                                 pickQuestData++;
                                 Main.player[Main.myPlayer].updateQuestData(STWQuestID.TutorialTroubles, pickQuestData);
                                 Main.NewText("Your damaged pickaxe completely broke. Try to repair it.", 255, 255, 255, false);
                             }
                         }
                     }
                 }

                 // Rubble can be mined only with quest status 3 or above while not holding item
                 // 4114, and only at listed tunnel positions. In every other case the warning is
                 // shown, and that includes status 3 or above while still holding 4114.
                 if (type == 123)
                 {
                     short pickQuestData = Main.player[Main.myPlayer].questStatusMap[STWQuestID.TutorialTroubles];

                     if (pickQuestData >= 3 && inventory[selectedItem].type != 4114)
                     {
                         if (Terraria.STW.Map.TutorialIsland.tunnelRubble.ContainsKey(new Point(Player.tileTargetX, Player.tileTargetY)))
                         {
                             OreTypeCheck = true;
                         }
                     }
                     else
                     {
                         Main.NewText("This pickaxe is too damaged to mine through all of this.", 255, 255, 255, false);
                     }
                 }

                 // Hallow Crystals in the final mine!
                 if (type == 129)
                 {
                     short pickQuestData = Main.player[Main.myPlayer].questStatusMap[STWQuestID.TutorialTroubles];

                     // Crystals can be mined only at quest status 21 or above, and only at listed
                     // positions. Below that status the warning is shown.
                     if (pickQuestData >= 21)
                     {
                         if (Terraria.STW.Map.TutorialIsland.hallowCrystals.ContainsKey(new Point(Player.tileTargetX, Player.tileTargetY)))
                         {
                             OreTypeCheck = true;
                         }
                     }
                     else
                     {
                         Main.NewText("I don't think I should touch these crystals.", 255, 255, 255, false);
                     }
                 }
             }

             // The level check runs for types in the ore level map, when mining is globally
             // enabled, for type 189, or when canMineOtherTile is set. TryGetValue leaves
             // localOrelevel at 0 for types not in the map, so those pass whenever miningLvl is 0
             // or more.
             if (XP.oreLevelMap.TryGetValue(type, out localOrelevel) ||
                     Main.enableMining || type == 189 || this.canMineOtherTile)
             {
                 if (localOrelevel <= miningLvl)
                 {
                     OreTypeCheck = true;
                 }
                 else
                 {
                     // When the level is too low, the player gets a red message naming the
                     // required level and the item that the tile maps to, and the result stays as
                     // set by earlier checks.
                     Main.NewText("You need a mining level of " + localOrelevel + " to mine " + Lang.itemName(STWMap.tileToItemMap[type]), 255, 0, 0, false);
                 }
             }

             // Returns false for any tile that matched none of the rules above.
             return OreTypeCheck;
         }

         /// <summary>
         /// Returns the damage a mining hit does to a tile. Listed ore types scale power by
         /// XP.OreHPMod with a per-group argument that rises through the chain. Every other tile
         /// takes power unchanged.
         /// </summary>
         public override int DamageTileSTW(Tile tile, int power)
         {
             int damage;
             // Paired tile types share one argument, so both members of a pair take the same
             // damage from the same hit. Math.Ceiling rounds any fraction up, so a positive
             // product below 1 still deals 1.
             if (tile.type == 7 || tile.type == 166)
             {
                 damage = (int)Math.Ceiling(power * XP.OreHPMod(5));
             }
             else
             {
                 if (tile.type == 6 || tile.type == 167)
                 {
                     damage = (int)Math.Ceiling(power * XP.OreHPMod(9));
                 }
                 else
                 {
                     if (tile.type == 9 || tile.type == 168)
                     {
                         damage = (int)Math.Ceiling(power * XP.OreHPMod(12));
                     }
                     else
                     {
                         if (tile.type == 8 || tile.type == 169)
                         {
                             damage = (int)Math.Ceiling(power * XP.OreHPMod(18));
                         }
                         else
                         {
                             if (tile.type == 22 || tile.type == 204)
                             {
                                 damage = (int)Math.Ceiling(power * XP.OreHPMod(30));
                             }
                             else
                             {
                                 if (tile.type == 37)
                                 {
                                     damage = (int)Math.Ceiling(power * XP.OreHPMod(48));
                                 }
                                 else
                                 {
                                     if (tile.type == 56)
                                     {
                                         damage = (int)Math.Ceiling(power * XP.OreHPMod(78));
                                     }
                                     else
                                     {
                                         if (tile.type == 58)
                                         {
                                             damage = (int)Math.Ceiling(power * XP.OreHPMod(126));
                                         }
                                         else
                                         {
                                             if (tile.type == 107 || tile.type == 221)
                                             {
                                                 damage = (int)Math.Ceiling(power * XP.OreHPMod(204));
                                             }
                                             else
                                             {
                                                 if (tile.type == 108 || tile.type == 222)
                                                 {
                                                     damage = (int)Math.Ceiling(power * XP.OreHPMod(330));
                                                 }
                                                 else
                                                 {
                                                     if (tile.type == 111 || tile.type == 223)
                                                     {
                                                         damage = (int)Math.Ceiling(power * XP.OreHPMod(432));
                                                     }
                                                     else
                                                     {
                                                         if (tile.type == 527)
                                                         {
                                                             damage = (int)Math.Ceiling(power * XP.OreHPMod(597));
                                                         }
                                                         else
                                                         {
                                                             if (tile.type == 211)
                                                             {
                                                                 damage = (int)Math.Ceiling(power * XP.OreHPMod(813));
                                                             }
                                                             else
                                                             {
                                                                 // Tiles outside every listed group take the raw pick
                                                                 // power with no scaling.
                                                                 damage = power;
                                                             }
                                                         }
                                                     }
                                                 }
                                             }
                                         }
                                     }
                                 }
                             }
                         }
                     }
                 }
             }
             return damage;
         }
         #endregion
     }
 }
