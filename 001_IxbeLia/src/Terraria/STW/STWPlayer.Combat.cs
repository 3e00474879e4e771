/*
 * Carries the combat side of STWPlayer: armor set bonuses, right-click alternate attacks, minion
 * summoning and upkeep, boomerang and ammo rules, biome flag reset, and per-tick buff effects.
 * Right-click state flows through bowCharge and blocking. RightClickSTW builds charge or starts a
 * block each call, and RightClickReleaseSTW spends the charge, sets rightClickCD and restores a
 * pistol that was turned into a melee weapon. SummonMinionSTW also reads and clears bowCharge,
 * then adds buffs 202 and 201, which UpdateBuffsSTW turns into the SummoningSickness flag and
 * minion flags. UpdateSummons keeps each summoned projectile alive until its minion's TimeLeft
 * runs out.
 */
using System;
using Microsoft.Xna.Framework;
using Terraria.STWID;

namespace Terraria.STW
{
    public partial class STWPlayer : Player
    {
        /// <summary>
        /// Holds the pistol whose fields RightClickSTW rewrote for melee, so release restores that
        /// same object even if the selection changed. It is null when no swap is pending.
        /// </summary>
        private Item gunMeleeItem;
        public override void UpdateArmorSetsSTW(int i)
        {
            // The first matching set wins. Several tiers accept either of two full piece
            // combinations, and anything unmatched falls through to the base UpdateArmorSets.
            if ((head == STWItem.getHeadID(727) && body == STWItem.getBodyID(728) && legs == STWItem.getLegsID(729)))
            {
                setBonus = STWLang.setBonus(727, false);
            }
            else if ((head == STWItem.getHeadID(89) && body == STWItem.getBodyID(80) && legs == STWItem.getLegsID(76)) || (head == STWItem.getHeadID(687) && body == STWItem.getBodyID(688) && legs == STWItem.getLegsID(689)))
            {
                setBonus = STWLang.setBonus(89, false);
                // The defense bonus rises by tier, from +1 here to +4 on the fourth set.
                statDefense++;
            }
            else if ((head == STWItem.getHeadID(90) && body == STWItem.getBodyID(81) && legs == STWItem.getLegsID(77)) || (head == STWItem.getHeadID(690) && body == STWItem.getBodyID(691) && legs == STWItem.getLegsID(692)))
            {
                setBonus = STWLang.setBonus(90, false);
                statDefense += 2;
            }
            else if ((head == STWItem.getHeadID(91) && body == STWItem.getBodyID(82) && legs == STWItem.getLegsID(78)) || (head == STWItem.getHeadID(693) && body == STWItem.getBodyID(694) && legs == STWItem.getLegsID(695)))
            {
                setBonus = STWLang.setBonus(91, false);
                statDefense += 3;
            }
            else if ((head == STWItem.getHeadID(92) && body == STWItem.getBodyID(83) && legs == STWItem.getLegsID(79)) || (head == STWItem.getHeadID(696) && body == STWItem.getBodyID(697) && legs == STWItem.getLegsID(698)))
            {
                setBonus = STWLang.setBonus(92, false);
                statDefense += 4;
            }
            else if (body == STWItem.getBodyID(101) && legs == STWItem.getLegsID(100))
            {
                // These three sets share body and legs and differ only by helmet. Each helmet
                // gives speed and crit to one damage class; any other helmet defers to the base
                // logic.
                if (head == STWItem.getHeadID(102))
                {
                    setBonus = STWLang.setBonus(102, false);
                    meleeSpeed += 0.15f;
                    ShadowSet = true;
                    meleeCrit++;
                }
                else if (head == STWItem.getHeadID(3882))
                {
                    setBonus = STWLang.setBonus(3882, false);
                    magicSpeed += 0.1f;
                    ShadowSet = true;
                    magicCrit++;
                }
                else if (head == STWItem.getHeadID(3881))
                {
                    setBonus = STWLang.setBonus(3881, false);
                    rangedSpeed += 0.1f;
                    ShadowSet = true;
                    rangedCrit++;
                }
                else
                {
                    UpdateArmorSets(i);
                }
            }
            else if (body == STWItem.getBodyID(793) && legs == STWItem.getLegsID(794))
            {
                // The three helmet variants of this set give the same crimsonRegen effect and
                // differ only in the bonus text they show.
                if (head == STWItem.getHeadID(792))
                {
                    setBonus = STWLang.setBonus(792, false);
                    crimsonRegen = true;
                }
                else if (head == STWItem.getHeadID(3884))
                {
                    setBonus = STWLang.setBonus(3884, false);
                    crimsonRegen = true;
                }
                else if (head == STWItem.getHeadID(3883))
                {
                    setBonus = STWLang.setBonus(3883, false);
                    crimsonRegen = true;
                }
                else
                {
                    UpdateArmorSets(i);
                }
            }
            else if (body == STWItem.getBodyID(124) && legs == STWItem.getLegsID(125))
            {
                if (head == STWItem.getHeadID(123))
                {
                    setBonus = STWLang.setBonus(123, false);
                    MeteorSetMagic = true;
                }
                else if (head == STWItem.getHeadID(3885))
                {
                    setBonus = STWLang.setBonus(3885, false);
                    MeteorSetMelee = true;
                }
                else if (head == STWItem.getHeadID(3886))
                {
                    setBonus = STWLang.setBonus(3886, false);
                    MeteorSetRange = true;
                }
                else
                {
                    UpdateArmorSets(i);
                }
            }
            else
            {
                UpdateArmorSets(i);
            }
        }
        public override void AddBuffSTW(int type, int time, int magnitude = 0, bool quiet = true)
        {

        }
        public override void ItemHoldStyle(Item item, float playerOffsetHitbox)
        {
            // This pose applies only when not on a pulley and only to item 4082.
            if (!pulley)
            {
                if (item.type == 4082)
                {
                    itemRotation = 0;
                    itemLocation.X = position.X + width * 0.5f - 16 * (float)direction;
                    itemLocation.Y = position.Y + 6 + playerOffsetHitbox;
                    // fallStart is reset to the current tile row on every call, so fall distance
                    // never builds up while the item is held.
                    fallStart = (int)(position.Y / 16f);
                    if (gravDir == -1f)
                    {
                        itemRotation = -itemRotation;
                        // Under reversed gravity the item's Y is mirrored across the player's
                        // hitbox, and the speed clamp applies upward instead of downward.
                        itemLocation.Y = (position.Y + height) + ((position.Y) - itemLocation.Y);
                        if (velocity.Y < -2f)
                        {
                            velocity.Y = -2f;
                        }
                    }
                    else
                    {
                        // Vertical speed is capped at 2 in the direction of gravity, which slows
                        // the fall.
                        if (velocity.Y > 2f)
                        {
                            velocity.Y = 2f;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Turns the player toward the mouse and sets itemLocation and itemRotation so the held
        /// item points at the cursor. Spears add a π/4 tilt and sit 16 pixels higher.
        /// </summary>
        private void UpdateItemLocation(Item item)
        {
            float rotationOffset = 0f;
            float spriteOffsetY = 0f;
            float gfxOffsetY = 0f;
            if (item.weaponType == WeaponType.Spear)
            {
                rotationOffset = 0.7853982f;
                gfxOffsetY = -16;
            }

            Vector2 center = RotatedRelativePoint(MountedCenter, true);
            Vector2 facing = Utils.RotatedBy(Vector2.UnitX, (double)fullRotation, default(Vector2));
            Vector2 toMouse = Main.MouseWorld - center;
            if (toMouse != Vector2.Zero)
            {
                toMouse.Normalize();
            }
            // The sign of the dot product between the facing vector and the cursor direction picks
            // the side. For example, facing (1,0) with the cursor at (-1,0) gives -1, which turns
            // the player left and negates the spear tilt.
            float dot = Vector2.Dot(facing, toMouse);
            if (dot > 0f)
            {
                ChangeDir(1);
            }
            else
            {
                ChangeDir(-1);
                rotationOffset *= -1f;
            }
            float mouseOffsetX = Main.mouseX + Main.screenPosition.X - center.X;
            float mouseOffsetY = (float)Main.mouseY + Main.screenPosition.Y - center.Y;
            itemLocation.X = spriteOffsetY + position.X + width * 0.5f - Main.itemTexture[item.type].Width * 0.5f - direction * 2;
            itemLocation.Y = gfxOffsetY + MountedCenter.Y - Main.itemTexture[item.type].Height * 0.5f;
            // Multiplying both offsets by direction mirrors the angle when facing left, so the
            // rotation is relative to the facing side. For example, facing right with the cursor
            // straight above gives atan2(-1, 0) = -π/2, before subtracting fullRotation.
            itemRotation = (float)Math.Atan2((double)(mouseOffsetY * direction), (double)(mouseOffsetX * direction)) - fullRotation + rotationOffset;
        }
        public override void RightClickSTW(Item item)
        {
            // While rightClickCD is positive or items are disabled, any block or charge in
            // progress is cancelled and nothing new starts.
            if (!(rightClickCD <= 0 && !noItems))
            {
                if (blocking || bowCharge > 0)
                {
                    releaseUseItem = true;
                    itemAnimation = 0;
                    bowCharge = 0f;
                    blocking = false;
                }
                return;
            }
            // Blocking keeps right-click enabled. Hovering an item icon, a sign bubble or a
            // running animation disables it, and that stays set until the release handler clears
            // it.
            if (blocking)
            {
                noRightClick = false;
            }
            else if (showItemIcon || Main.signBubble || itemAnimation > 0)
            {
                noRightClick = true;
            }
            // Once charge has started, noRightClick no longer stops it from building.
            if (bowCharge == 0f && noRightClick)
            {
                return;
            }
            if (item.weaponType == WeaponType.Broadsword)
            {
                // The block holds itemAnimation at 7 and clears releaseUseItem, so the use input
                // cannot fire while blocking.
                blocking = true;
                releaseUseItem = false;
                itemAnimation = 7;
            }
            else if (item.weaponType == WeaponType.Spear)
            {
                spearKB = true;
                // Charge is capped near 120, and each weapon fills it at its own rate per call.
                // Spears gain 3 and reach 120 after 40 calls; bows gain 1 and need 120 calls.
                if (bowCharge < 120f)
                {
                    bowCharge += 3f;
                }
                UpdateItemLocation(item);
            }
            else if (item.weaponType == WeaponType.Bow && HasAmmo(item, false))
            {
                if (bowCharge < 120f)
                {
                    bowCharge++;
                }
                UpdateItemLocation(item);
            }
            else if (item.weaponType == WeaponType.Staff && (double)statMana >= (double)item.mana * 3.0)
            {
                if (bowCharge < 120f)
                {
                    bowCharge++;
                }
                float holdDistance = 6f;
                UpdateItemLocation(item);
                itemLocation = MountedCenter;
                // After aiming, the staff is placed 6 pixels from the mounted center along its
                // rotation.
                itemLocation += itemRotation.ToRotationVector2() * holdDistance * (float)direction;
            }
            else if (item.weaponType == WeaponType.Pistol)
            {
                // The melee conversion writes directly onto the pistol item, so it lasts until
                // release restores it. Setting controlUseItem starts the swing immediately.
                if (!gunMelee)
                {
                    gunMelee = true;
                    gunMeleeItem = item;
                    item.noMelee = false;
                    item.useStyle = 1;
                    item.knockBack = 2f;
                    item.shoot = 0;
                    item.useAnimation = 24;
                    item.useTime = 24;
                    controlUseItem = true;
                }
            }
            else if (item.summon)
            {
                if (bowCharge < 120f)
                {
                    // Summon charge grows by 0.66 per call. Because the cap is checked before
                    // adding, it can end just above 120, at about 120.1.
                    bowCharge += 0.66f;
                }
                UpdateItemLocation(item);
            }
            else
            {
                blocking = false;
                spearKB = false;
            }
        }
        public override void RightClickReleaseSTW()
        {
            noRightClick = false;
            if (blocking)
            {
                // Releasing a block sets a 36-tick cooldown and drops any charge.
                rightClickCD = 36;
                bowCharge = 0f;
            }
            blocking = false;
            if (bowCharge > 0f)
            {
                controlUseItem = true;
                // The mana cost scales with charge by 1 + charge/60, so a full charge of 120
                // triples it.
                manaCost *= 1f + bowCharge / 60f;
                if (inventory[selectedItem].weaponType == WeaponType.Bow)
                {
                    rightClickCD = 35;
                }
                else if (inventory[selectedItem].weaponType == WeaponType.Staff)
                {
                    rightClickCD = 40;
                }
                else if (inventory[selectedItem].weaponType == WeaponType.Spear)
                {
                    // A spear's cooldown after a charged release is three times its useTime. Bows
                    // and staves use fixed cooldowns.
                    rightClickCD = inventory[selectedItem].useTime * 3;
                }
            }
            // The pistol is restored only once the swing has finished. If itemAnimation is still
            // running, gunMelee stays true and a later release restores it. The restored values
            // are fixed constants, not the pistol's earlier values.
            if (gunMelee && itemAnimation == 0)
            {
                gunMelee = false;
                Item gunItem = gunMeleeItem ?? inventory[selectedItem];
                gunMeleeItem = null;
                gunItem.noMelee = true;
                gunItem.useStyle = 5;
                gunItem.knockBack = 0f;
                gunItem.shoot = 14;
                gunItem.useAnimation = 15;
                gunItem.useTime = 15;
            }
            noRightClick = false;
        }
        public override bool SummonMinionSTW(Item focus)
        {
            // SummoningSickness comes from buff 202 in UpdateBuffsSTW, which this method itself
            // adds. That blocks a new summon until the buff ends.
            if (SummoningSickness)
            {
                return false;
            }
            // The minion kind is stored in the focus item's charges field.
            STWMinion m = STWMinion.GetMinion((STWMinionID)(focus.charges), 1f);
            int cost = m.GetHealthCost(this);
            // Only one active minion is kept: the previous one's projectile is deactivated and it
            // leaves the list before the new one is added.
            if (activeMinion != null)
            {
                Main.projectile[activeMinion.whoAmI].active = false;
                activeMinions.Remove(activeMinion);
            }
            activeMinion = m;
            activeMinions.Add(m);
            float damageMult = 1f;
            Vector2 pos = new Vector2();
            pos.X = (float)Main.mouseX + Main.screenPosition.X;
            pos.Y = (float)Main.mouseY + Main.screenPosition.Y;
            if (bowCharge > 0f)
            {
                // Charge raises damage and duration by 1 + charge/120. For example, a full 120
                // charge doubles both, and the charge is then consumed.
                damageMult = 1f + bowCharge / 120f;
                bowCharge = 0f;
            }
            int damage = (int)(activeMinion.BaseDamage * damageMult);
            // The summon adds 300 ticks of buff 202, then costs health through Hurt. It then adds
            // buff 201 with the projectile ID as its magnitude, which UpdateBuffsSTW reads to set
            // minion flags.
            AddBuff(202, 300, true, 1);
            Hurt(cost, 0, false, true, " split his soul too far...", false);
            AddBuff(201, (int)(activeMinion.BaseTime * 60 * damageMult), true, activeMinion.ProjID);
            // The projectile index is stored on the minion so that UpdateSummons and later
            // replacements can reach its projectile.
            activeMinion.whoAmI = Projectile.NewProjectile(pos.X, pos.Y, 0f, 0f, activeMinion.ProjID, damage, (float)activeMinion.BaseKB, whoAmI, 0f, 0f);
            return true;
        }
        public void UpdateSummons()
        {
            // On death, every minion record is dropped without touching their projectiles.
            if (dead)
            {
                if (activeMinions.Count > 0)
                {
                    activeMinions.Clear();
                }
                activeMinion = null;
                return;
            }
            // The loop runs backward so RemoveAt does not skip the next entry.
            for (int i = activeMinions.Count - 1; i >= 0; i--)
            {
                STWMinion m = activeMinions[i];
                m.TimeLeft--;
                if (m.TimeLeft > 0)
                {
                    // Refreshing timeLeft to 2 each call keeps the projectile alive. Once TimeLeft
                    // reaches 0 the refresh stops, and the projectile expires on its own shortly
                    // after.
                    Main.projectile[m.whoAmI].timeLeft = 2;
                }
                else
                {
                    if (m == activeMinion)
                    {
                        activeMinion = null;
                    }
                    activeMinions.RemoveAt(i);
                }
            }
        }
        public override bool ItemMultiUseSTW(Item item, int stackSize)
        {
            if (noItems)
            {
                return false;
            }
            // Boomerangs are limited to the stack size in flight. For example, with a stack of 2
            // and two of the local player's matching projectiles active, use is refused.
            if (item.weaponType == WeaponType.Boomerang)
            {
                int count = 0;
                for (int j = 0; j < 1000; j++)
                {
                    if (Main.projectile[j].active && Main.projectile[j].owner == Main.myPlayer && Main.projectile[j].type == item.shoot)
                    {
                        count++;
                    }
                }
                if (count >= item.stack)
                {
                    return false;
                }
            }
            return true;
        }
        public override bool ItemAmmoSaveSTW(Item item)
        {
            if (item.ranged && archery)
            {
                // Next(100) yields 0 to 99, so magnitudes 0 to 3 return false 10, 15, 20 or 25
                // percent of the time. Other magnitudes, non-ranged items or no archery buff
                // always return true.
                int chance = Main.rand.Next(100);
                switch (archeryPotionBuffMagnitude)
                {
                    case 0:
                        if (chance < 10)
                        {
                            return false;
                        }
                        break;
                    case 1:
                        if (chance < 15)
                        {
                            return false;
                        }
                        break;
                    case 2:
                        if (chance < 20)
                        {
                            return false;
                        }
                        break;
                    case 3:
                        if (chance < 25)
                        {
                            return false;
                        }
                        break;
                }
            }

            return true;
        }
        public override void UpdateBiomesSTW()
        {
            // The custom zone flags are cleared before UpdateBiomes so that only zones detected
            // this tick stay set.
            zoneDesertOutpost = false;
            zoneFossilCave = false;
            zoneSivaniaForest = false;
            zoneDeadGreatForest = false;
            zoneDeadGreatForestBattle = false;
            zoneFerrousanguisFort = false;
            zoneFerrousanguisBattleField = false;
            zoneTutorialTunnel = false;
            zoneTutorialMountain = false;
            zoneTutorialFakeBeach = false;
            zoneIceImpRoom = false;
            UpdateBiomes();
            // This is cleared after UpdateBiomes, so any value set during that call is
            // overwritten.
            TravelZoneVikingBoat = false;
        }

        #region Buff Update
        public override void UpdateBuffsSTW(int i)
        {
            // Soul Drain
            if (soulDrain > 0 && whoAmI == Main.myPlayer)
            {
                // The two-tick buff is re-added on every call while soulDrain is positive, so it
                // lasts exactly as long as the drain.
                AddBuff(151, 2, true, 1);
            }
            // Set owned projectile counts.
            for (int p = 0; p < 1000; p++)
            {
                // These counts are tallied before the buff loop because the parrot case reads them
                // to decide whether to spawn.
                if (Main.projectile[p].active && Main.projectile[p].owner == i)
                {
                    ownedProjectileCounts[Main.projectile[p].type]++;
                }
            }
            // Buffs:
            for (int j = 0; j < 22; j++)
            {
                // Each of the 22 buff slots is used only if both its type and its remaining time
                // are positive.
                if (buffType[j] <= 0 || buffTime[j] <= 0)
                {
                    continue;
                }
                if (whoAmI == Main.myPlayer && buffType[j] != 28)
                {
                    // Only the local player's buffs count down here, and buff 28 is never
                    // decremented.
                    buffTime[j]--;
                }
                switch (buffType[j])
                {
                    case 26:
                        wellFed = true;
                        // wellFed adds 1 life regen on about half of the calls, which averages
                        // half a point.
                        if (Main.rand.Next(2) == 1) // 50%
                        {
                            lifeRegen++;
                        }
                        break;
                    case 2:
                        // Most stat buffs map magnitudes 0 to 3 onto a fixed table, and any other
                        // magnitude adds nothing.
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                lifeRegen++;
                                break;
                            case 1:
                                lifeRegen += 2;
                                break;
                            case 2:
                                lifeRegen += 3;
                                break;
                            case 3:
                                lifeRegen += 4;
                                break;
                        }
                        break;
                    case 3:
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                moveSpeed += 0.15f;
                                break;
                            case 1:
                                moveSpeed += 0.25f;
                                break;
                            case 2:
                                moveSpeed += 0.35f;
                                break;
                            case 3:
                                moveSpeed += 0.50f;
                                break;
                        }
                        break;
                    case 5:
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                statDefense += 2;
                                break;
                            case 1:
                                statDefense += 4;
                                break;
                            case 2:
                                statDefense += 8;
                                break;
                            case 3:
                                statDefense += 16;
                                break;
                        }
                        break;
                    case 6:
                        manaRegenBuff = true;
                        manaRegenBuffMagnitude = buffMagnitude[j];
                        break;
                    case 7:
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                magicDamage += 0.10f;
                                break;
                            case 1:
                                magicDamage += 0.15f;
                                break;
                            case 2:
                                magicDamage += 0.20f;
                                break;
                            case 3:
                                magicDamage += 0.25f;
                                break;
                        }
                        break;
                    case 16:
                        archery = true;
                        archeryPotionBuffMagnitude = buffMagnitude[j];
                        break;
                    case 112:
                        ammoPotion = true;
                        ammoPotionBuffMagnitude = buffMagnitude[j];
                        break;
                    case 113:
                        lifeForce = true;
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                // The bonus is a multiple of one twentieth of base max life, using
                                // integer division. For example, 400 life at magnitude 0 gives 20
                                // × 2 = 40, and 390 gives 19 × 2 = 38.
                                statLifeMax2 += (statLifeMax / 20) * 2;
                                break;
                            case 1:
                                statLifeMax2 += (statLifeMax / 20) * 3;
                                break;
                            case 2:
                                statLifeMax2 += (statLifeMax / 20) * 4;
                                break;
                            case 3:
                                statLifeMax2 += (statLifeMax / 20) * 5;
                                break;
                        }
                        break;
                    case 114:
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                endurance += 0.05f;
                                break;
                            case 1:
                                endurance += 0.10f;
                                break;
                            case 2:
                                endurance += 0.15f;
                                break;
                            case 3:
                                endurance += 0.20f;
                                break;
                        }
                        break;
                    case 115:
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                meleeCrit += 5;
                                rangedCrit += 5;
                                magicCrit += 5;
                                break;
                            case 1:
                                meleeCrit += 10;
                                rangedCrit += 10;
                                magicCrit += 10;
                                break;
                            case 2:
                                meleeCrit += 15;
                                rangedCrit += 15;
                                magicCrit += 15;
                                break;
                            case 3:
                                meleeCrit += 20;
                                rangedCrit += 20;
                                magicCrit += 20;
                                break;
                        }
                        break;
                    case 117:
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                meleeDamage += 0.05f;
                                rangedDamage += 0.05f;
                                magicDamage += 0.05f;
                                minionDamage += 0.05f;
                                break;
                            case 1:
                                meleeDamage += 0.10f;
                                rangedDamage += 0.10f;
                                magicDamage += 0.10f;
                                minionDamage += 0.10f;
                                break;
                            case 2:
                                meleeDamage += 0.15f;
                                rangedDamage += 0.15f;
                                magicDamage += 0.15f;
                                minionDamage += 0.15f;
                                break;
                            case 3:
                                meleeDamage += 0.20f;
                                rangedDamage += 0.20f;
                                magicDamage += 0.20f;
                                minionDamage += 0.20f;
                                break;
                        }
                        break;
                    case 124:
                        // The three biome resist buffs share one pair of fields, so if several are
                        // active, the last slot processed sets biomeResisted and the resist
                        // amount.
                        biomeResist = true;
                        biomeResisted = 1;
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                biomeDamageResist = 0.10f;
                                break;
                            case 1:
                                biomeDamageResist = 0.20f;
                                break;
                            case 2:
                                biomeDamageResist = 0.30f;
                                break;
                            case 3:
                                biomeDamageResist = 0.40f;
                                break;
                        }
                        break;
                    case 197:
                        biomeResist = true;
                        biomeResisted = 2;
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                biomeDamageResist = 0.10f;
                                break;
                            case 1:
                                biomeDamageResist = 0.20f;
                                break;
                            case 2:
                                biomeDamageResist = 0.30f;
                                break;
                            case 3:
                                biomeDamageResist = 0.40f;
                                break;
                        }
                        break;
                    case 198:
                        biomeResist = true;
                        biomeResisted = 3;
                        switch (buffMagnitude[j])
                        {
                            case 0:
                                biomeDamageResist = 0.10f;
                                break;
                            case 1:
                                biomeDamageResist = 0.20f;
                                break;
                            case 2:
                                biomeDamageResist = 0.30f;
                                break;
                            case 3:
                                biomeDamageResist = 0.40f;
                                break;
                        }
                        break;
                    case 1:
                        lavaImmune = true;
                        fireWalk = true;
                        buffImmune[24] = true;
                        break;
                    case 30:
                        bleed = true;
                        break;
                    case 31:
                        confused = true;
                        break;
                    case 32:
                        slow = true;
                        break;
                    case 35:
                        silence = true;
                        break;
                    case 160:
                        dazed = true;
                        break;
                    case 46:
                        chilled = true;
                        break;
                    case 47:
                        frozen = true;
                        break;
                    case 156:
                        stoned = true;
                        break;
                    case 69:
                        ichor = true;
                        statDefense -= 20;
                        break;
                    case 36:
                        brokenArmor = true;
                        break;
                    case 88:
                        chaosState = true;
                        break;
                    case 144:
                        electrified = true;
                        Lighting.AddLight((int)Center.X / 16, (int)Center.Y / 16, 0.3f, 0.8f, 1.1f);
                        break;
                    case 94:
                        manaSick = true;
                        // The reduction shrinks as the buff runs down. For example, with half of
                        // manaSickTime left, it is half of manaSickLessDmg.
                        manaSickReduction = manaSickLessDmg * ((float)buffTime[j] / (float)manaSickTime);
                        break;
                    case 70:
                        venom = true;
                        break;
                    case 20:
                        poisoned = true;
                        break;
                    case 21:
                        // potionDelay mirrors the remaining time of buff 21.
                        potionDelay = buffTime[j];
                        break;
                    case 22:
                        blind = true;
                        break;
                    case 80:
                        blackout = true;
                        break;
                    case 23:
                        noItems = true;
                        break;
                    case 24:
                        onFire = true;
                        break;
                    case 103:
                        dripping = true;
                        break;
                    case 137:
                        drippingSlime = true;
                        break;
                    case 67:
                        burned = true;
                        break;
                    case 68:
                        suffocating = true;
                        break;
                    case 39:
                        onFire2 = true;
                        break;
                    case 44:
                        onFrostBurn = true;
                        break;
                    case 163:
                        headcovered = true;
                        bleed = true;
                        break;
                    case 199:
                        moveSpeed += 0.05f;
                        jumpSpeedBoost -= 2f;
                        autoJump = true;
                        break;
                    case 200:
                        noItems = true;
                        // This multiplies rather than adds, so speed bonuses from earlier slots
                        // are cut to a tenth while ones added in later slots are not.
                        moveSpeed *= 0.1f;
                        jumpHeight = 0;
                        break;
                    case 54:
                        //Summon Parrot Minion
                        buffTime[j] = 18000;
                        parrot = true;
                        if (ownedProjectileCounts[208] <= 0 && whoAmI == Main.myPlayer)
                        {
                            Projectile.NewProjectile(position.X + (float)(width / 2), position.Y + (float)(height / 2), 0f, 0f, 208, 0, 0f, whoAmI);
                        }
                        break;
                    case 201:
                        // The magnitude holds the projectile ID passed by SummonMinionSTW, which
                        // picks the minion flag to set.
                        switch (buffMagnitude[j])
                        {
                            case 266:
                                slime = true;
                                break;
                            case 373:
                                hornetMinion = true;
                                break;
                        }
                        break;
                    case 202:
                        SummoningSickness = true;
                        break;
                }
            }
        }
        #endregion
    }
}
