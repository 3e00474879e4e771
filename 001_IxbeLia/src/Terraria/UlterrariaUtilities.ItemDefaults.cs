/*
 * Fills in the stats of a fixed set of custom item types. ItemSetDefaults takes an existing Item
 * and a numeric type and walks one long if/else-if chain, writing name, size, use timing, damage,
 * projectile, ammo, price, rarity and equipment fields for the branch that matches. Only the first
 * matching branch runs, and each branch writes just the fields it lists, so any field it leaves
 * out keeps whatever value the item already held. A type with no branch, such as 3713, 3719 or
 * 3745 through 3750, leaves the item exactly as it was. Several branches are linked only by shared
 * numbers, such as a weapon's useAmmo equal to another item's ammo value, or consecutive slot,
 * buff and placeStyle ids, so changing one of these numbers can break its partner branch.
 */
using System.Linq;

namespace Terraria
{
    partial class UlterrariaUtilities
    {
        /// <summary>
        /// Returns nothing; the result is the mutated item. The type tests run top to bottom and
        /// stop at the first equal value. The method never checks item for null. A null item with a
        /// matching type throws a NullReferenceException at the first assignment. A null item with
        /// an unmatched type passes through silently, because no branch touches it.
        /// </summary>
        public static void ItemSetDefaults(Item item, int type)
        {
            // Plain melee sword. No shoot field is set, so unlike 3603 this branch gives the item
            // no projectile and its damage comes from the swing alone. Equal useAnimation and
            // useTime of 27 ticks mean one hit per animation.
            if (type == 3602)
            {
                item.name = "Blood Rend";
                item.useStyle = 1;
                item.useAnimation = 27;
                item.useTime = 27;
                item.knockBack = 4.5f;
                item.width = 40;
                item.height = 40;
                item.damage = 42;
                // A scale of 1.15 draws the blade 15 percent larger than its 40 by 40 size. 3603
                // keeps the same scale and size, so the two swords look alike.
                item.scale = 1.15f;
                item.useSound = 1;
                item.rare = 3;
                // Item.sellPrice takes platinum, gold, silver and copper counts in that order, so
                // (0, 0, 54, 0) is 54 silver. The same argument order holds for every sellPrice
                // and buyPrice call below.
                item.value = Item.sellPrice(0, 0, 54, 0);
                item.melee = true;
            }
            else if (type == 3603)
            {
                // Upgraded counterpart of 3602 with the same size, scale and useStyle. It is one
                // tick faster (26 against 27) and more than doubles the damage (42 to 90). It
                // raises rare from 3 to 8 and adds a projectile.
                item.name = "True Blood Rend";
                item.useStyle = 1;
                item.useAnimation = 26;
                item.useTime = 26;
                // shoot names the projectile type spawned on use and shootSpeed gives its starting
                // speed. 651 is not used by any other branch.
                item.shoot = 651;
                item.shootSpeed = 10f;
                item.knockBack = 4.75f;
                item.width = 40;
                item.height = 40;
                item.damage = 90;
                item.scale = 1.15f;
                item.useSound = 1;
                item.rare = 8;
                item.value = Item.sellPrice(0, 10, 0, 0);
                item.melee = true;
            }
            else if (type == 3604)
            {
                // Automatic gun. With autoReuse set and both timings at 9 ticks, held use repeats
                // every 9 ticks: at 60 ticks per second that is about 6.7 shots per second.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 9;
                item.useTime = 9;
                item.name = "Demoshark";
                item.width = 50;
                item.height = 18;
                item.shoot = 10;
                // useAmmo 14 ties this gun to ammunition whose ammo value is 14. The same value is
                // used by 3605, 3631, 3736, 3740, 3741 and 3743, so all of them draw on one pool.
                // No branch in this method sets ammo to 14.
                item.useAmmo = 14;
                item.useSound = 11;
                item.damage = 12;
                item.shootSpeed = 8.5f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.rare = 2;
                // toolTip and toolTip2 are two separate description lines. 3605 repeats both
                // strings word for word.
                item.toolTip = "40% chance to not consume ammo";
                item.toolTip2 = "'Totally awesome!'";
                item.ranged = true;
            }
            else if (type == 3605)
            {
                // Matches 3604 in every field it assigns except the name. A stat change to one of
                // these two guns needs the same edit here if they are meant to stay equal.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 9;
                item.useTime = 9;
                item.name = "Crimshark";
                item.width = 50;
                item.height = 18;
                item.shoot = 10;
                item.useAmmo = 14;
                item.useSound = 11;
                item.damage = 12;
                item.shootSpeed = 8.5f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.rare = 2;
                item.toolTip = "40% chance to not consume ammo";
                item.toolTip2 = "'Totally awesome!'";
                item.ranged = true;
            }
            else if (type == 3606)
            {
                // useTime 6 inside a useAnimation of 30 fits five use intervals into one animation
                // (30 / 6 = 5). This is why the flamethrower fires much more often than its
                // animation length suggests.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 30;
                item.useTime = 6;
                item.name = "Frost-Flamethrower";
                item.width = 50;
                item.height = 18;
                item.shoot = 652;
                // useAmmo 23 equals the ammo value of the Cortex Gel Canister branch (3665), which
                // links the canister to this weapon.
                item.useAmmo = 23;
                item.useSound = 34;
                item.damage = 39;
                // Knockback of 0.2 is close to none, which fits the short 6-tick use interval.
                item.knockBack = 0.2f;
                item.shootSpeed = 7f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 6, 0, 0);
                item.rare = 5;
                item.ranged = true;
                item.toolTip = "'Makes perfect sense'";
            }
            else if (type == 3607)
            {
                // Magic caster costing 10 mana per use. Here useTime 28 is longer than
                // useAnimation 17, the reverse of the flamethrower's ratio.
                item.autoReuse = true;
                item.rare = 2;
                item.mana = 10;
                item.useSound = 21;
                item.name = "Fire Bolt";
                item.useStyle = 5;
                item.damage = 22;
                item.useAnimation = 17;
                item.useTime = 28;
                item.width = 24;
                item.height = 28;
                item.shoot = 653;
                // A scale of .9 draws the staff 10 percent smaller than its 24 by 28 size.
                item.scale = .9f;
                item.shootSpeed = 4.5f;
                item.knockBack = 5f;
                item.toolTip = "Cast a bolt that casts bolts.";
                item.magic = true;
                // The value is a raw copper count rather than a sellPrice call: 50000 copper is 5
                // gold.
                item.value = 50000;
            }
            else if (type == 3608)
            {
                // Crafting-material style item. It has no useStyle, use timing or damage, only
                // stacking to 999, a price of 1 silver, a rarity and a tooltip.
                item.name = "Frostflame";
                item.width = 20;
                item.height = 20;
                item.maxStack = 999;
                item.value = Item.sellPrice(0, 0, 1, 0);
                item.rare = 1;
                item.toolTip = "'Colder than the arctic breeze'";
            }
            else if (type == 3609)
            {
                // Consumable use item that stacks to 20, with a 45-tick use. The tooltip is the
                // only text that describes what using it does. 3619 and 3620 repeat these use
                // fields with a larger 30 by 30 size.
                item.useStyle = 4;
                item.name = "Infamous Mask";
                item.width = 22;
                item.height = 14;
                item.consumable = true;
                item.useAnimation = 45;
                item.useTime = 45;
                item.maxStack = 20;
                item.toolTip = "Summons the Mask of Infamy";
            }
            else if (type == 3610)
            {
                // Shares Fire Bolt's (3607) damage, timing, size, scale, speed, knockback, value
                // and tooltip. It differs in mana (6 against 10), sound (20 against 21) and
                // projectile (655 against 653). It assigns no autoReuse, so that flag keeps
                // whatever value the item held before the call.
                item.rare = 2;
                item.mana = 6;
                item.useSound = 20;
                item.name = "Bumshroom Staff";
                item.useStyle = 5;
                item.damage = 22;
                item.useAnimation = 17;
                item.useTime = 28;
                item.width = 24;
                item.height = 28;
                item.shoot = 655;
                item.scale = .9f;
                item.shootSpeed = 4.5f;
                item.knockBack = 5f;
                item.toolTip = "Cast a bolt that casts bolts.";
                item.magic = true;
                item.value = 50000;
            }
            else if (type == 3611)
            {
                // Magic gun. It sets mana but no useAmmo, so its cost per use is expressed only as
                // 8 mana. useTime 8 fits three full intervals into the 25-tick animation, with one
                // tick left over.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 25;
                item.useTime = 8;
                item.name = "Cursed Expulsor";
                item.width = 50;
                item.height = 28;
                item.shoot = 95;
                item.useSound = 11;
                item.damage = 33;
                item.shootSpeed = 9f;
                item.mana = 8;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.rare = 5;
                item.magic = true;
            }
            else if (type == 3612)
            {
                // Same 9/9 automatic timing as the sharks but magic, spending 5 mana per use
                // instead of ammunition. It fires projectile 280.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 9;
                item.useTime = 9;
                item.name = "Ichor Gatlor";
                item.width = 54;
                item.height = 30;
                item.shoot = 280;
                item.useSound = 11;
                item.damage = 22;
                item.shootSpeed = 9f;
                item.mana = 5;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.rare = 5;
                item.magic = true;
            }
            else if (type == 3613)
            {
                // useTime 6 inside useAnimation 18 gives three intervals per animation. The fields
                // match 3614 and 3615 except for name, damage (25) and mana (6).
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 18;
                item.useTime = 6;
                item.name = "Crystalline Rifle";
                item.width = 54;
                item.height = 30;
                item.shoot = 89;
                item.useSound = 11;
                item.damage = 25;
                item.shootSpeed = 18f;
                item.mana = 6;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.rare = 5;
                item.magic = true;
            }
            else if (type == 3614)
            {
                // First of two branches named "Equirifle". Compared with 3613 it raises damage to
                // 39 and mana to 10, and keeps the same projectile 89, speed 18 and timing.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 18;
                item.useTime = 6;
                item.name = "Equirifle";
                item.width = 54;
                item.height = 30;
                item.shoot = 89;
                item.useSound = 11;
                item.damage = 39;
                item.shootSpeed = 18f;
                item.mana = 10;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.rare = 5;
                item.magic = true;
            }
            else if (type == 3615)
            {
                // Carries the same name as 3614, and every assigned field matches it except damage
                // (44 against 39). The two types therefore can't be told apart by name or stats
                // other than damage.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 18;
                item.useTime = 6;
                item.name = "Equirifle";
                item.width = 54;
                item.height = 30;
                item.shoot = 89;
                item.useSound = 11;
                item.damage = 44;
                item.shootSpeed = 18f;
                item.mana = 10;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.rare = 5;
                item.magic = true;
            }
            else if (type == 3616)
            {
                // Swing-style ranged weapon. noMelee means the swing itself does not hit, so its
                // 28 damage is delivered through projectile 657.
                item.useStyle = 1;
                item.autoReuse = true;
                item.useAnimation = 25;
                item.useTime = 25;
                item.name = "Cluster Blood";
                item.width = 24;
                item.height = 24;
                item.shoot = 657;
                item.useSound = 1;
                item.damage = 28;
                item.shootSpeed = 10f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.rare = 5;
                item.ranged = true;
            }
            else if (type == 3617 || type == 3758)
            {
                // One branch serves two types, 3617 and 3758, which receive the same name,
                // stacking, size and expert flag.
                item.name = "Treasure Bag";
                item.maxStack = 999;
                item.consumable = true;
                item.width = 24;
                item.height = 24;
                item.rare = 4;
                // This line overrides the rare 4 set just above, and only for 3758, so the order
                // of these two lines matters. 3617 ends with rare 4 and 3758 with rare 7. Putting
                // the check before the first assignment would give both types 4.
                if (type == 3758) item.rare = 7;
                item.expert = true;
            }
            else if (type == 3618)
            {
                // Accessory that adds 3 defense. shieldSlot 6 selects which shield sprite is drawn
                // on the player. The tooltip is the only description of the speed effect.
                item.name = "Shield of Infamy";
                item.width = 40;
                item.height = 40;
                item.rare = 5;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.accessory = true;
                item.defense = 3;
                item.toolTip = "Increases movement speed on damage";
                item.shieldSlot = 6;
            }
            else if (type == 3619)
            {
                // Same consumable setup as 3609 (useStyle 4, 45-tick use, stack of 20) at a 30 by
                // 30 size. 3620 repeats this branch except for its name.
                item.useStyle = 4;
                item.name = "Mysterious Tentacle";
                item.width = 30;
                item.height = 30;
                item.consumable = true;
                item.useAnimation = 45;
                item.useTime = 45;
                item.maxStack = 20;
                item.toolTip = "...";
            }
            else if (type == 3620)
            {
                item.useStyle = 4;
                item.name = "Sticky Diode";
                item.width = 30;
                item.height = 30;
                item.consumable = true;
                item.useAnimation = 45;
                item.useTime = 45;
                item.maxStack = 20;
                item.toolTip = "...";
            }
            else if (type == 3621)
            {
                // useTurn and scale are set to explicit values (false, 1) instead of being left
                // alone. An item reused from another type therefore cannot carry over a turning
                // flag or a scale. No rare is assigned.
                item.name = "Desert Sword";
                item.useStyle = 1;
                item.useTurn = false;
                item.useAnimation = 18;
                item.useTime = 18;
                item.width = 36;
                item.height = 42;
                item.damage = 22;
                item.knockBack = 3f;
                item.useSound = 1;
                item.scale = 1f;
                item.value = Item.sellPrice(0, 1, 0, 0);
                item.melee = true;
            }
            else if (type == 3622)
            {
                // First of four millstones, 3622 to 3625. They share a 32 by 28 size and a stack
                // of 99, while price and rarity rise together: 11 silver with rare 1, 40 silver
                // with rare 4, 56 silver with rare 6, then 2 gold 15 silver with rare 7.
                item.name = "Low Quality Millstone";
                item.width = 32;
                item.height = 28;
                item.maxStack = 99;
                item.value = Item.sellPrice(0, 0, 11, 0);
                item.rare = 1;
            }
            else if (type == 3623)
            {
                item.name = "Pressurized Millstone";
                item.width = 32;
                item.height = 28;
                item.maxStack = 99;
                item.value = Item.sellPrice(0, 0, 40, 0);
                item.rare = 4;
            }
            else if (type == 3624)
            {
                item.name = "Lihzahrd Millstone";
                item.width = 32;
                item.height = 28;
                item.maxStack = 99;
                item.value = Item.sellPrice(0, 0, 56, 0);
                item.rare = 6;
            }
            else if (type == 3625)
            {
                item.name = "Luminite Millstone";
                item.width = 32;
                item.height = 28;
                item.maxStack = 99;
                item.value = Item.sellPrice(0, 2, 15, 0);
                item.rare = 7;
            }
            else if (type == 3626)
            {
                // Placeable item: it is consumed on use and places tile 21. useTime 10 inside
                // useAnimation 15, together with autoReuse and useTurn, lets several chests be
                // placed while use is held.
                item.name = "Underworld Chest";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 15;
                item.useTime = 10;
                item.autoReuse = true;
                item.maxStack = 99;
                item.consumable = true;
                item.createTile = 21;
                item.width = 32;
                item.height = 28;
                item.value = 10000;
                // placeStyle selects which variant of tile 21 is placed. 3627 differs from this
                // branch only in name, height (32 against 28) and placeStyle (53 against 52).
                item.placeStyle = 52;
            }
            else if (type == 3627)
            {
                item.name = "Desert Chest";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 15;
                item.useTime = 10;
                item.autoReuse = true;
                item.maxStack = 99;
                item.consumable = true;
                item.createTile = 21;
                item.width = 32;
                item.height = 32;
                item.value = 10000;
                item.placeStyle = 53;
            }
            else if (type == 3628)
            {
                // Two types, 3628 and 3629, share the name "Dungeon Key", stack size and rarity.
                // Only the height differs (34 against 44), so the name alone does not tell them
                // apart.
                item.name = "Dungeon Key";
                item.width = 20;
                item.height = 34;
                item.maxStack = 99;
                item.rare = 8;
            }
            else if (type == 3629)
            {
                item.name = "Dungeon Key";
                item.width = 20;
                item.height = 44;
                item.maxStack = 99;
                item.rare = 8;
            }
            else if (type == 3630)
            {
                // Sets both melee and noMelee. The damage counts as melee, but the held item deals
                // no contact damage, and noUseGraphic hides it during use. Its 100 damage
                // therefore arrives through projectile 661.
                item.autoReuse = true;
                item.name = "Pharaoh's Serpent";
                item.useStyle = 5;
                item.useAnimation = 33;
                item.useTime = 33;
                item.knockBack = 6f;
                item.width = 30;
                item.height = 10;
                item.damage = 100;
                item.scale = 0.9f;
                item.shoot = 661;
                item.shootSpeed = 14f;
                item.useSound = 10;
                item.rare = 8;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.melee = true;
                item.noMelee = true;
                item.toolTip = "'Stay back!'";
                item.noUseGraphic = true;
            }
            else if (type == 3631)
            {
                // autoReuse is written explicitly as false, so each shot needs a fresh use even if
                // the item was previously automatic. The 0.85 scale shrinks the 38 by 22 sprite by
                // 15 percent.
                item.autoReuse = false;
                item.useStyle = 5;
                item.useAnimation = 16;
                item.useTime = 16;
                item.name = "Desert Eagle";
                item.width = 38;
                item.height = 22;
                item.shoot = 14;
                item.knockBack = 3f;
                item.useAmmo = 14;
                item.useSound = 41;
                item.damage = 58;
                item.shootSpeed = 13f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.scale = 0.85f;
                item.rare = 8;
                item.ranged = true;
            }
            else if (type == 3632)
            {
                // Automatic magic weapon costing only 4 mana per 16-tick use: at 60 ticks per
                // second that is 3.75 uses and 15 mana per second.
                item.name = "Desert Sun";
                item.mana = 4;
                item.useSound = 72;
                item.useStyle = 5;
                item.damage = 48;
                item.useAnimation = 16;
                item.useTime = 16;
                item.autoReuse = true;
                item.width = 40;
                item.height = 40;
                item.shoot = 662;
                item.shootSpeed = 6f;
                item.knockBack = 1f;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.magic = true;
                item.rare = 8;
                item.noMelee = true;
            }
            else if (type == 3633)
            {
                // Summon weapon. Unlike the potions, it sets a buffType (83) without a buffTime,
                // so the buff id travels with the weapon itself. noMelee leaves projectile 317 as
                // the only source of damage.
                item.mana = 10;
                item.damage = 37;
                item.useStyle = 1;
                item.name = "Bandage Staff";
                item.shootSpeed = 10f;
                item.shoot = 317;
                item.width = 26;
                item.height = 28;
                item.useSound = 44;
                item.useAnimation = 28;
                item.useTime = 28;
                item.rare = 8;
                item.noMelee = true;
                item.knockBack = 3f;
                item.buffType = 83;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.summon = true;
            }
            else if (type == 3634)
            {
                // Accessory whose branch holds only identity, useStyle, price, size and rarity. No
                // defense or effect field is assigned. 3639 and 3640 follow the same bare pattern.
                item.accessory = true;
                item.name = "Eye of Horus";
                item.useStyle = 1;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.width = 32;
                item.height = 26;
                item.rare = 8;
            }
            else if (type == 3635)
            {
                // Melee swing that also fires projectile 663. It does not set noMelee, so the
                // blade can hit alongside the projectile. With 11-tick timing it is among the
                // faster swings here.
                item.damage = 45;
                item.useStyle = 1;
                item.name = "Blazing Gale";
                item.shootSpeed = 10f;
                item.shoot = 663;
                item.width = 30;
                item.height = 30;
                item.useSound = 1;
                item.useAnimation = 11;
                item.useTime = 11;
                item.rare = 8;
                item.knockBack = 3f;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.melee = true;
            }
            else if (type == 3636)
            {
                // useAmmo 3647 equals the ammo value of the Flame Rocket branch (3647), and shoot
                // 664 matches that rocket's shoot. Changing either number on one side breaks the
                // pairing.
                item.damage = 60;
                item.useStyle = 5;
                item.name = "Mortarus";
                item.shootSpeed = 10f;
                item.shoot = 664;
                item.width = 54;
                item.height = 24;
                item.useSound = 1;
                item.useAmmo = 3647;
                item.useAnimation = 26;
                item.useTime = 26;
                item.rare = 8;
                item.knockBack = 3f;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.ranged = true;
            }
            else if (type == 3637)
            {
                // Magic gun with a high projectile speed of 18 and 89 damage. autoReuse at 17
                // ticks repeats it about 3.5 times per second.
                item.mana = 8;
                item.useStyle = 5;
                item.name = "Seven Sins";
                item.shootSpeed = 18f;
                item.shoot = 666;
                item.width = 54;
                item.damage = 89;
                item.height = 24;
                item.useSound = 72;
                item.useAnimation = 17;
                item.useTime = 17;
                item.rare = 8;
                item.knockBack = 3f;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.noMelee = true;
                item.magic = true;
                item.autoReuse = true;
            }
            else if (type == 3638)
            {
                // Second summon weapon. Unlike 3633 it sets no buffType, so any buff id left on
                // the item from before stays. Its rare of 10 is the highest positive rarity
                // assigned anywhere in this method.
                item.mana = 10;
                item.damage = 40;
                item.useStyle = 1;
                item.name = "Devil Staff";
                item.shootSpeed = 10f;
                item.shoot = 673;
                item.width = 52;
                item.height = 50;
                item.useSound = 44;
                item.useAnimation = 36;
                item.useTime = 36;
                item.rare = 10;
                item.noMelee = true;
                item.knockBack = 2f;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.summon = true;
            }
            else if (type == 3639)
            {
                item.accessory = true;
                item.name = "Phoenix Feather";
                item.useStyle = 1;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.width = 26;
                item.height = 28;
                item.rare = 8;
            }
            else if (type == 3640)
            {
                // Identical to 3639 in every assigned field except the name.
                item.accessory = true;
                item.name = "Froenix Feather";
                item.useStyle = 1;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.width = 26;
                item.height = 28;
                item.rare = 8;
            }
            else if (type == 3641)
            {
                // sellPrice with all zero arguments makes the value 0, and rare is set to 0. This
                // is the lowest non-negative rarity in the method.
                item.name = "Paper";
                item.width = 22;
                item.height = 28;
                item.maxStack = 999;
                item.value = Item.sellPrice(0, 0, 0, 0);
                item.rare = 0;
            }
            else if (type == 3642)
            {
                // First of four card weapons, 3642 to 3645. They share useStyle 1, a 52 by 62
                // size, sound 39, 20-tick autoReuse timing, noUseGraphic, noMelee, melee and rare
                // 5. They differ in projectile (674 to 677 in order), damage (17, 26, 29, 22) and
                // price.
                item.autoReuse = true;
                item.useStyle = 1;
                item.name = "Fan of Cards";
                item.shootSpeed = 18f;
                item.shoot = 674;
                item.damage = 17;
                item.width = 52;
                item.height = 62;
                item.useSound = 39;
                item.useAnimation = 20;
                item.useTime = 20;
                item.noUseGraphic = true;
                item.noMelee = true;
                // 50 silver here, against 1 gold for the other three card weapons.
                item.value = Item.sellPrice(0, 0, 50, 0);
                item.knockBack = 2.75f;
                item.melee = true;
                item.rare = 5;
            }
            else if (type == 3643)
            {
                item.autoReuse = true;
                item.useStyle = 1;
                item.name = "Royal Flush";
                item.shootSpeed = 18f;
                item.shoot = 675;
                item.damage = 26;
                item.width = 52;
                item.height = 62;
                item.useSound = 39;
                item.useAnimation = 20;
                item.useTime = 20;
                item.noUseGraphic = true;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 1, 0, 0);
                item.knockBack = 2.75f;
                item.melee = true;
                item.rare = 5;
            }
            else if (type == 3644)
            {
                item.autoReuse = true;
                item.useStyle = 1;
                item.name = "Blackjack";
                item.shootSpeed = 18f;
                item.shoot = 676;
                item.damage = 29;
                item.width = 52;
                item.height = 62;
                item.useSound = 39;
                item.useAnimation = 20;
                item.useTime = 20;
                item.noUseGraphic = true;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 1, 0, 0);
                // Only Blackjack raises knockback above the 2.75 shared by the other card weapons.
                item.knockBack = 3.5f;
                item.melee = true;
                item.rare = 5;
            }
            else if (type == 3645)
            {
                item.autoReuse = true;
                item.useStyle = 1;
                item.name = "Full House";
                // Only Full House uses a faster shot speed, 21 against 18 for the other card
                // weapons.
                item.shootSpeed = 21f;
                item.shoot = 677;
                item.damage = 22;
                item.width = 52;
                item.height = 62;
                item.useSound = 39;
                item.useAnimation = 20;
                item.useTime = 20;
                item.noUseGraphic = true;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 1, 0, 0);
                item.knockBack = 2.75f;
                item.melee = true;
                item.rare = 5;
            }
            else if (type == 3646)
            {
                // Extremely fast caster. A 2-tick use with autoReuse repeats 30 times per second
                // at 60 ticks per second, and at 1 mana each it spends 30 mana per second.
                // shootSpeed 1 and knockBack 0 keep each shot slow and without push.
                item.name = "Magic Pen";
                item.mana = 1;
                item.useSound = 13;
                item.useStyle = 5;
                item.damage = 7;
                item.useAnimation = 2;
                item.useTime = 2;
                item.autoReuse = true;
                item.width = 44;
                item.height = 44;
                item.shoot = 678;
                item.shootSpeed = 1f;
                item.knockBack = 0f;
                item.value = Item.sellPrice(0, 10, 0, 0);
                item.magic = true;
                item.rare = 7;
                item.noMelee = true;
            }
            else if (type == 3647)
            {
                // Ammunition item whose ammo value 3647 equals its own type number. Mortarus
                // (3636) selects it through useAmmo 3647, and both carry shoot 664.
                item.name = "Flame Rocket";
                item.shoot = 664;
                item.damage = 50;
                item.width = 20;
                item.height = 14;
                item.rare = 6;
                item.maxStack = 999;
                item.consumable = true;
                item.ammo = 3647;
                item.knockBack = 4f;
                // buyPrice, unlike sellPrice, states the price as a purchase cost: (0, 0, 1, 0) is
                // 1 silver.
                item.value = Item.buyPrice(0, 0, 1, 0);
                item.ranged = true;
            }
            else if (type == 3648)
            {
                // useAmmo 3649 matches the ammo value of Stop Sign (3649), and both set shoot 679
                // and damage 59. maxStack 1 is written explicitly, so a stack size left over from
                // earlier cannot remain.
                item.name = "Stop Gun";
                item.shoot = 679;
                item.damage = 59;
                item.useStyle = 5;
                item.autoReuse = true;
                item.shootSpeed = 18f;
                item.useTime = 15;
                item.useAnimation = 15;
                item.useAmmo = 3649;
                item.width = 78;
                item.height = 38;
                item.rare = 9;
                item.value = Item.buyPrice(0, 40, 0, 0);
                item.maxStack = 1;
                item.ranged = true;
            }
            else if (type == 3649)
            {
                item.name = "Stop Sign";
                item.ammo = 3649;
                item.shoot = 679;
                item.damage = 59;
                item.width = 28;
                item.height = 28;
                item.rare = 6;
                // buyPrice (0, 0, 2, 50) is 2 silver and 50 copper.
                item.value = Item.buyPrice(0, 0, 2, 50);
                item.maxStack = 999;
                item.ranged = true;
                item.consumable = true;
            }
            else if (type == 3650)
            {
                // Accessory with only price, size and rarity assigned. Its value of 20 gold puts
                // it with the high-tier desert items 3630 to 3640.
                item.name = "Bulwark of Anubis";
                item.accessory = true;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.width = 22;
                item.height = 34;
                item.rare = 8;
            }
            else if (type == 3651)
            {
                // First of eight rings, 3651 to 3658, all 22 by 34 accessories. They come in pairs
                // with equal price and rarity: copper and tin at 1 silver 50 copper with rare 1,
                // iron and lead at 3 silver with rare 1, silver and tungsten at 4 silver 50 copper
                // with rare 2, gold and platinum at 6 silver with rare 3.
                item.name = "Copper Ring";
                item.accessory = true;
                item.value = Item.sellPrice(0, 0, 1, 50);
                item.width = 22;
                item.height = 34;
                item.rare = 1;
            }
            else if (type == 3652)
            {
                item.name = "Tin Ring";
                item.accessory = true;
                item.value = Item.sellPrice(0, 0, 1, 50);
                item.width = 22;
                item.height = 34;
                item.rare = 1;
            }
            else if (type == 3653)
            {
                item.name = "Iron Ring";
                item.accessory = true;
                item.value = Item.sellPrice(0, 0, 3, 0);
                item.width = 22;
                item.height = 34;
                item.rare = 1;
            }
            else if (type == 3654)
            {
                item.name = "Lead Ring";
                item.accessory = true;
                item.value = Item.sellPrice(0, 0, 3, 0);
                item.width = 22;
                item.height = 34;
                item.rare = 1;
            }
            else if (type == 3655)
            {
                item.name = "Silver Ring";
                item.accessory = true;
                item.value = Item.sellPrice(0, 0, 4, 50);
                item.width = 22;
                item.height = 34;
                item.rare = 2;
            }
            else if (type == 3656)
            {
                item.name = "Tungsten Ring";
                item.accessory = true;
                item.value = Item.sellPrice(0, 0, 4, 50);
                item.width = 22;
                item.height = 34;
                item.rare = 2;
            }
            else if (type == 3657)
            {
                item.name = "Gold Ring";
                item.accessory = true;
                item.value = Item.sellPrice(0, 0, 6, 0);
                item.width = 22;
                item.height = 34;
                item.rare = 3;
            }
            else if (type == 3658)
            {
                item.name = "Platinum Ring";
                item.accessory = true;
                item.value = Item.sellPrice(0, 0, 6, 0);
                item.width = 22;
                item.height = 34;
                item.rare = 3;
            }
            else if (type == 3659)
            {
                // Expert-only accessories run from 3659 to 3664. Each sets accessory and expert
                // together with its own size, price and rare (4, 6, 6, 7, 9 and 7 in order).
                item.name = "Cursed Parchment";
                item.accessory = true;
                item.value = Item.sellPrice(0, 5, 50, 0);
                item.width = 20;
                item.height = 24;
                item.expert = true;
                item.rare = 4;
            }
            else if (type == 3660)
            {
                item.name = "Destroyer Ordinance Unit";
                item.accessory = true;
                item.value = Item.sellPrice(0, 8, 50, 0);
                item.width = 24;
                item.height = 24;
                item.expert = true;
                item.rare = 6;
            }
            else if (type == 3661)
            {
                item.name = "Philosopher's Heart";
                item.accessory = true;
                item.value = Item.sellPrice(0, 2, 50, 0);
                item.width = 26;
                item.height = 26;
                item.expert = true;
                item.rare = 6;
            }
            else if (type == 3662)
            {
                item.name = "Philosopher's Star";
                item.accessory = true;
                item.value = Item.sellPrice(0, 2, 50, 0);
                item.width = 26;
                item.height = 28;
                item.expert = true;
                item.rare = 7;
            }
            else if (type == 3663)
            {
                item.name = "Philosopher's Core";
                item.accessory = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.width = 34;
                item.height = 32;
                item.expert = true;
                item.rare = 9;
            }
            else if (type == 3664)
            {
                item.name = "Prime's Fury";
                item.accessory = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.width = 18;
                item.height = 20;
                item.expert = true;
                item.rare = 7;
            }
            else if (type == 3665)
            {
                // Ammo item, not an accessory. Its ammo value 23 matches the Frost-Flamethrower's
                // (3606) useAmmo. consumable is written explicitly as false. No maxStack is
                // assigned, so the stack size keeps its prior value.
                item.name = "Cortex Gel Canister";
                item.ammo = 23;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.width = 12;
                item.height = 20;
                item.expert = true;
                item.rare = 7;
                item.consumable = false;
            }
            else if (type == 3666)
            {
                // Thrown weapon spent from a stack of up to 999. noUseGraphic hides the held item
                // and noMelee stops it from hitting, leaving projectile 688 to deal the 23 damage.
                // The value is a raw 80 copper.
                item.useStyle = 1;
                item.name = "Throwing Starfish";
                item.shootSpeed = 6f;
                item.shoot = 688;
                item.knockBack = 1f;
                item.damage = 23;
                item.width = 22;
                item.height = 22;
                item.maxStack = 999;
                item.consumable = true;
                item.useSound = 1;
                item.useAnimation = 15;
                item.useTime = 15;
                item.noUseGraphic = true;
                item.noMelee = true;
                item.value = 80;
                item.thrown = true;
            }
            else if (type == 3667)
            {
                // channel is set and shootSpeed is 0, so projectile 689 starts with no velocity.
                // No rare or autoReuse is assigned; both keep the item's previous values.
                item.name = "Tesla Stave";
                item.useStyle = 5;
                item.channel = true;
                item.useAnimation = 20;
                item.useTime = 20;
                item.damage = 48;
                item.knockBack = 0.5f;
                item.shoot = 689;
                item.shootSpeed = 0f;
                item.magic = true;
                item.mana = 15;
                item.value = Item.sellPrice(0, 2, 50, 0);
                item.width = 34;
                item.height = 34;
            }
            else if (type == 3668)
            {
                // Ammo value 1 matches the Rain Bow's (3742) useAmmo 1. consumable is false. With
                // a price of 20 gold it is far dearer than most other ammo here.
                item.name = "Bloodlust Arrow";
                item.shoot = 691;
                item.shootSpeed = 11f;
                item.ammo = 1;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.damage = 13;
                item.width = 12;
                item.height = 20;
                item.rare = 7;
                item.consumable = false;
            }
            else if (type == 3669)
            {
                // Twelve armor sets follow, from 3669 to 3704, each a head, body and leg piece.
                // Across the sets the slot numbers go up by one: head 194 to 205, body 195 to 206,
                // leg 135 to 146. The two masks at 3753 and 3754 continue the head numbering with
                // 206 and 207.
                item.name = "Living Wood Mask";
                item.width = 24;
                item.height = 26;
                // Defense 0 is written explicitly. None of the three Living Wood pieces assigns
                // rare, so their rarity comes from whatever the item held before.
                item.defense = 0;
                item.headSlot = 194;
            }
            else if (type == 3670)
            {
                item.name = "Living Wood Breastplate";
                item.width = 34;
                item.height = 22;
                item.defense = 2;
                item.bodySlot = 195;
            }
            else if (type == 3671)
            {
                item.name = "Living Wood Stumps";
                item.width = 22;
                item.height = 16;
                item.defense = 1;
                item.legSlot = 135;
            }
            else if (type == 3672)
            {
                // Icy set: the three pieces give 1 + 2 + 2 = 5 defense, all with rare 1.
                item.name = "Icy Helmet";
                item.width = 20;
                item.height = 20;
                item.defense = 1;
                item.rare = 1;
                item.headSlot = 195;
            }
            else if (type == 3673)
            {
                item.name = "Icy Chestplate";
                item.width = 30;
                item.height = 18;
                item.defense = 2;
                item.rare = 1;
                item.bodySlot = 196;
            }
            else if (type == 3674)
            {
                item.name = "Icy Boots";
                item.width = 22;
                item.height = 16;
                item.defense = 2;
                item.rare = 1;
                item.legSlot = 136;
            }
            else if (type == 3675)
            {
                item.name = "Bat Hat";
                item.width = 18;
                item.height = 22;
                item.defense = 2;
                item.rare = 1;
                item.headSlot = 196;
            }
            else if (type == 3676)
            {
                // Unlike the Bat Hat and Bat Pantaloons, which both set rare 1, this piece assigns
                // no rare.
                item.name = "Bat Suit";
                item.width = 30;
                item.height = 18;
                item.defense = 3;
                item.bodySlot = 197;
            }
            else if (type == 3677)
            {
                item.name = "Bat Pantaloons";
                item.width = 22;
                item.height = 16;
                item.defense = 2;
                item.rare = 1;
                item.legSlot = 137;
            }
            else if (type == 3678)
            {
                // Skeletor set: 4 + 5 + 3 = 12 defense at rare 2. The Prime Skeletor set (3690 to
                // 3692) reuses the piece names with 8 + 9 + 8 = 25 defense at rare 6.
                item.name = "Skeletor Skull";
                item.width = 20;
                item.height = 20;
                item.defense = 4;
                item.rare = 2;
                item.headSlot = 197;
            }
            else if (type == 3679)
            {
                item.name = "Skeletor Ribs";
                item.width = 30;
                item.height = 18;
                item.defense = 5;
                item.rare = 2;
                item.bodySlot = 198;
            }
            else if (type == 3680)
            {
                item.name = "Skeletor Femurs";
                item.width = 22;
                item.height = 16;
                item.defense = 3;
                item.rare = 2;
                item.legSlot = 138;
            }
            else if (type == 3681)
            {
                // Impsteel set: 6 + 7 + 5 = 18 defense. Its body piece is the largest sprite among
                // the early sets at 34 by 20.
                item.name = "Impsteel Crest";
                item.width = 26;
                item.height = 26;
                item.defense = 6;
                item.rare = 2;
                item.headSlot = 198;
            }
            else if (type == 3682)
            {
                item.name = "Impsteel Chainmail";
                item.width = 34;
                item.height = 20;
                item.defense = 7;
                item.rare = 2;
                item.bodySlot = 199;
            }
            else if (type == 3683)
            {
                item.name = "Impsteel Leggings";
                item.width = 22;
                item.height = 16;
                item.defense = 5;
                item.rare = 2;
                item.legSlot = 139;
            }
            else if (type == 3684)
            {
                // The Corruptor (3684 to 3686) and Herpling (3687 to 3689) sets share the same
                // defense values, 7 + 9 + 7 = 23, and rare 5. They differ only in names, a few
                // sizes and slot numbers.
                item.name = "Corruptor Headpiece";
                item.width = 24;
                item.height = 22;
                item.defense = 7;
                item.rare = 5;
                item.headSlot = 199;
            }
            else if (type == 3685)
            {
                item.name = "Corruptor Plate";
                item.width = 38;
                item.height = 24;
                item.defense = 9;
                item.rare = 5;
                item.bodySlot = 200;
            }
            else if (type == 3686)
            {
                item.name = "Corruptor Leggings";
                item.width = 22;
                item.height = 16;
                item.defense = 7;
                item.rare = 5;
                item.legSlot = 140;
            }
            else if (type == 3687)
            {
                item.name = "Herpling Headpiece";
                item.width = 24;
                item.height = 26;
                item.defense = 7;
                item.rare = 5;
                item.headSlot = 200;
            }
            else if (type == 3688)
            {
                item.name = "Herpling Plate";
                item.width = 38;
                item.height = 20;
                item.defense = 9;
                item.rare = 5;
                item.bodySlot = 201;
            }
            else if (type == 3689)
            {
                item.name = "Herpling Leggings";
                item.width = 22;
                item.height = 16;
                item.defense = 7;
                item.rare = 5;
                item.legSlot = 141;
            }
            else if (type == 3690)
            {
                item.name = "Prime Skeletor Skull";
                item.width = 20;
                item.height = 22;
                item.defense = 8;
                item.rare = 6;
                item.headSlot = 201;
            }
            else if (type == 3691)
            {
                item.name = "Prime Skeletor Ribs";
                item.width = 30;
                item.height = 24;
                item.defense = 9;
                item.rare = 6;
                item.bodySlot = 202;
            }
            else if (type == 3692)
            {
                item.name = "Prime Skeletor Femurs";
                item.width = 22;
                item.height = 16;
                item.defense = 8;
                item.rare = 6;
                item.legSlot = 142;
            }
            else if (type == 3693)
            {
                // Unicorn set: 9 + 11 + 8 = 28 defense at rare 6.
                item.name = "Unicorn Hornpiece";
                item.width = 26;
                item.height = 26;
                item.defense = 9;
                item.rare = 6;
                item.headSlot = 202;
            }
            else if (type == 3694)
            {
                item.name = "Unicorn Coat";
                item.width = 38;
                item.height = 20;
                item.defense = 11;
                item.rare = 6;
                item.bodySlot = 203;
            }
            else if (type == 3695)
            {
                item.name = "Unicorn Hooves";
                item.width = 22;
                item.height = 16;
                item.defense = 8;
                item.rare = 6;
                item.legSlot = 143;
            }
            else if (type == 3696)
            {
                // Necromancer set: 11 + 13 + 11 = 35 defense at rare 7. Its leg piece is 30 by 18,
                // wider than the 22-wide legs of most other sets.
                item.name = "Necromancer Hood";
                item.width = 22;
                item.height = 20;
                item.defense = 11;
                item.rare = 7;
                item.headSlot = 203;
            }
            else if (type == 3697)
            {
                item.name = "Necromancer Robe";
                item.width = 30;
                item.height = 20;
                item.defense = 13;
                item.rare = 7;
                item.bodySlot = 204;
            }
            else if (type == 3698)
            {
                item.name = "Necromancer Garment";
                item.width = 30;
                item.height = 18;
                item.defense = 11;
                item.rare = 7;
                item.legSlot = 144;
            }
            else if (type == 3699)
            {
                // Santank set: 13 + 16 + 11 = 40 defense, the highest total among these sets.
                item.name = "Santank Mask";
                item.width = 26;
                item.height = 32;
                item.defense = 13;
                item.rare = 7;
                item.headSlot = 204;
            }
            else if (type == 3700)
            {
                item.name = "Santank Plate";
                item.width = 42;
                item.height = 24;
                item.defense = 16;
                item.rare = 7;
                item.bodySlot = 205;
            }
            else if (type == 3701)
            {
                item.name = "Santank Tracks";
                item.width = 26;
                item.height = 12;
                item.defense = 11;
                item.rare = 7;
                item.legSlot = 145;
            }
            else if (type == 3702)
            {
                // Fishron set: 10 + 16 + 12 = 38 defense. It fills the last head, body and leg
                // slots of the run (205, 206, 146).
                item.name = "Fishron Maw";
                item.width = 30;
                item.height = 24;
                item.defense = 10;
                item.rare = 7;
                item.headSlot = 205;
            }
            else if (type == 3703)
            {
                item.name = "Fishron Scalemail";
                item.width = 42;
                item.height = 22;
                item.defense = 16;
                item.rare = 7;
                item.bodySlot = 206;
            }
            else if (type == 3704)
            {
                item.name = "Fishron Leggings";
                item.width = 22;
                item.height = 16;
                item.defense = 12;
                item.rare = 7;
                item.legSlot = 146;
            }
            else if (type == 3705)
            {
                // Plant material with a raw value of 100 copper, or 1 silver. The seeds in 3706
                // share its 12 by 14 size and rare 4.
                item.name = "Stormstalk";
                item.maxStack = 99;
                item.width = 12;
                item.height = 14;
                item.rare = 4;
                item.value = 100;
            }
            else if (type == 3706)
            {
                item.autoReuse = true;
                item.name = "Stormstalk Seeds";
                item.useTurn = true;
                item.useStyle = 1;
                item.useAnimation = 15;
                item.useTime = 10;
                item.maxStack = 99;
                item.consumable = true;
                // Places tile 82 with placeStyle 7, using the same 15/10 autoReuse placing pattern
                // as the chests.
                item.createTile = 82;
                item.placeStyle = 7;
                item.width = 12;
                item.height = 14;
                item.rare = 4;
                item.value = Item.buyPrice(0, 0, 5, 0);
            }
            else if (type == 3707)
            {
                // First of four buff potions, 3707 to 3711 without 3710's slot being special, that
                // share a 17-tick use, a stack of 30, a value of 10 silver and rare 4. Their
                // buffType runs 194 to 198 in order. buffTime counts ticks, so 10800 is 3 minutes
                // at 60 ticks per second.
                item.name = "Static Potion";
                item.useSound = 3;
                item.useStyle = 2;
                item.useTurn = true;
                item.useAnimation = 17;
                item.useTime = 17;
                item.maxStack = 30;
                item.consumable = true;
                item.width = 26;
                item.height = 42;
                item.buffType = 194;
                item.buffTime = 10800;
                item.value = 1000;
                item.rare = 4;
            }
            else if (type == 3708)
            {
                item.name = "Storm Potion";
                item.useSound = 3;
                item.useStyle = 2;
                item.useTurn = true;
                item.useAnimation = 17;
                item.useTime = 17;
                item.maxStack = 30;
                item.consumable = true;
                item.width = 28;
                item.height = 44;
                item.buffType = 195;
                item.buffTime = 10800;
                item.value = 1000;
                item.rare = 4;
            }
            else if (type == 3709)
            {
                item.name = "Coolant Potion";
                item.useSound = 3;
                item.useStyle = 2;
                item.useTurn = true;
                item.useAnimation = 17;
                item.useTime = 17;
                item.maxStack = 30;
                item.consumable = true;
                item.width = 20;
                item.height = 52;
                item.buffType = 196;
                // 18000 ticks is 5 minutes, the longest duration among these potions.
                item.buffTime = 18000;
                item.value = 1000;
                item.rare = 4;
            }
            else if (type == 3710)
            {
                item.name = "Shrink Potion";
                item.useSound = 3;
                item.useStyle = 2;
                item.useTurn = true;
                item.useAnimation = 17;
                item.useTime = 17;
                item.maxStack = 30;
                item.consumable = true;
                item.width = 28;
                item.height = 50;
                item.buffType = 197;
                // 1800 ticks is only 30 seconds, a tenth of the Static Potion's duration.
                item.buffTime = 1800;
                item.value = 1000;
                item.rare = 4;
            }
            else if (type == 3711)
            {
                item.name = "Breaking Potion";
                item.useSound = 3;
                item.useStyle = 2;
                item.useTurn = true;
                item.useAnimation = 17;
                item.useTime = 17;
                item.maxStack = 30;
                item.consumable = true;
                item.width = 28;
                item.height = 50;
                item.buffType = 198;
                // 7200 ticks is 2 minutes.
                item.buffTime = 7200;
                item.value = 1000;
                item.rare = 4;
            }
            else if (type == 3712)
            {
                // Consumable with potion-like stacking and price but useStyle 4. It sets no buff,
                // projectile or useSound.
                item.name = "Magic Conch Shell";
                item.useStyle = 4;
                item.useTurn = true;
                item.useAnimation = 17;
                item.useTime = 17;
                item.maxStack = 30;
                item.consumable = true;
                item.width = 34;
                item.height = 36;
                item.value = 1000;
                item.rare = 4;
            }
            else if (type == 3714)
            {
                // Consumable that stacks to 99 and launches projectile 693 at speed 4. It sets no
                // damage, so any effect depends on that projectile.
                item.name = "Pollen Powder";
                item.useStyle = 1;
                item.shootSpeed = 4f;
                item.shoot = 693;
                item.width = 16;
                item.height = 24;
                item.maxStack = 99;
                item.consumable = true;
                item.useSound = 1;
                item.useAnimation = 15;
                item.useTime = 15;
                item.noMelee = true;
                item.toolTip = "Causes overgrowth";
                item.value = 75;
            }
            else if (type == 3715)
            {
                // First of three trophies, 3715 to 3717. All place tile 240 and differ only in
                // name and placeStyle (60, 61, 62), which selects the variant of that tile.
                item.name = "Mask of Infamy Trophy";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 15;
                item.useTime = 10;
                item.autoReuse = true;
                item.maxStack = 99;
                item.consumable = true;
                item.createTile = 240;
                item.width = 30;
                item.height = 30;
                item.value = Item.sellPrice(0, 1, 0, 0);
                item.placeStyle = 60;
                item.rare = 1;
            }
            else if (type == 3716)
            {
                item.name = "Armagoodon Trophy";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 15;
                item.useTime = 10;
                item.autoReuse = true;
                item.maxStack = 99;
                item.consumable = true;
                item.createTile = 240;
                item.width = 30;
                item.height = 30;
                item.value = Item.sellPrice(0, 1, 0, 0);
                item.placeStyle = 61;
                item.rare = 1;
            }
            else if (type == 3717)
            {
                item.name = "Meteor King Trophy";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 15;
                item.useTime = 10;
                item.autoReuse = true;
                item.maxStack = 99;
                item.consumable = true;
                item.createTile = 240;
                item.width = 30;
                item.height = 30;
                item.value = Item.sellPrice(0, 1, 0, 0);
                item.placeStyle = 62;
                item.rare = 1;
            }
            else if (type == 3718)
            {
                // Essences 3718, 3721 and 3739 each use a distinct negative rare (-100, -101,
                // -102) that no other branch uses. They share the same tooltip and differ in price
                // and size.
                item.name = "Imperial Essence";
                item.width = 18;
                item.height = 18;
                item.maxStack = 999;
                item.value = Item.sellPrice(0, 1, 50, 0);
                item.rare = -100;
                item.toolTip = "Dropped from highly prefixed enemies.";
            }
            else if (type == 3720)
            {
                item.name = "Soul of Sleight";
                item.width = 18;
                item.height = 18;
                item.maxStack = 999;
                // A raw value of 1000 copper is 10 silver.
                item.value = 1000;
                item.rare = 6;
            }
            else if (type == 3721)
            {
                item.name = "Strength Essence";
                item.width = 18;
                item.height = 18;
                item.maxStack = 999;
                item.value = Item.sellPrice(0, 0, 5, 0);
                item.rare = -101;
                item.toolTip = "Dropped from highly prefixed enemies.";
            }
            else if (type == 3722)
            {
                // Expert item that is not flagged as an accessory and assigns no rare or useStyle.
                // The tooltip describes its held effect.
                item.name = "Twin Visor";
                item.width = 30;
                item.height = 14;
                item.expert = true;
                item.value = Item.sellPrice(0, 5, 0, 0);
                item.toolTip = "Increases view range when held";
            }
            else if (type == 3723)
            {
                item.name = "Dread Wings";
                item.width = 28;
                item.height = 26;
                item.rare = 5;
                item.value = Item.sellPrice(0, 4, 0, 0);
                item.accessory = true;
                item.toolTip = "Allows flight and slow fall";
                // wingSlot 37 selects the wing sprite, and the accessory flag lets the item be
                // equipped.
                item.wingSlot = 37;
            }
            else if (type == 3724)
            {
                // Swing-style magic weapon (useStyle 1) with noMelee, so only projectile 696 deals
                // its 54 damage, at 10 mana per use.
                item.name = "Hailstorm Rod";
                item.useStyle = 1;
                item.useAnimation = 20;
                item.useTime = 20;
                item.useSound = 66;
                item.damage = 54;
                item.knockBack = 0.5f;
                item.shoot = 696;
                item.shootSpeed = 16f;
                item.magic = true;
                item.mana = 10;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.rare = 8;
                item.width = 44;
                item.height = 44;
            }
            else if (type == 3725)
            {
                // Automatic magic weapon: 23-tick uses at 10 mana each, fired with sound 100 and
                // projectile 699's neighbour 697.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 23;
                item.useTime = 23;
                item.name = "Cursed Flare Staff";
                item.width = 52;
                item.height = 24;
                item.shoot = 697;
                item.useSound = 100;
                item.damage = 58;
                item.shootSpeed = 11f;
                item.mana = 10;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 7, 50, 0);
                item.rare = 8;
                item.magic = true;
            }
            else if (type == 3726)
            {
                // Low-tier automatic caster: 15 damage at 10 mana every 25 ticks, priced at 1 gold
                // 50 silver with rare 2.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 25;
                item.useTime = 25;
                item.name = "Snowstorm";
                item.width = 28;
                item.height = 32;
                item.shoot = 699;
                item.useSound = 9;
                item.damage = 15;
                item.shootSpeed = 11f;
                item.mana = 10;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 1, 50, 0);
                item.rare = 2;
                item.magic = true;
            }
            else if (type == 3727)
            {
                // Slowest and costliest caster here: 30 mana per 34-tick use for 172 damage. That
                // works out to about 53 mana per second at 60 ticks per second.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 34;
                item.useTime = 34;
                item.name = "Nebula Mirror";
                item.width = 26;
                item.height = 26;
                item.shoot = 700;
                item.useSound = 84;
                item.damage = 172;
                item.shootSpeed = 8f;
                item.mana = 30;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 10, 50, 0);
                item.rare = 9;
                item.magic = true;
            }
            else if (type == 3728)
            {
                // A 6-tick use with autoReuse gives 10 uses per second, and at 3 mana each that is
                // 30 mana per second, the same drain as the Magic Pen.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 6;
                item.useTime = 6;
                item.name = "Van De Staaf";
                item.width = 40;
                item.height = 40;
                item.shoot = 702;
                item.useSound = 126;
                item.damage = 21;
                item.shootSpeed = 9f;
                item.mana = 3;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 2, 50, 0);
                item.rare = 3;
                item.magic = true;
            }
            else if (type == 3729)
            {
                // Spends 23 mana per 27-tick use on projectile 703.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 27;
                item.useTime = 27;
                item.name = "Vessel Net";
                item.width = 46;
                item.height = 46;
                item.shoot = 703;
                item.useSound = 21;
                item.damage = 34;
                item.shootSpeed = 10f;
                item.mana = 23;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 10, 50, 0);
                item.rare = 8;
                item.magic = true;
            }
            else if (type == 3730)
            {
                // Cheap per shot, at 4 mana per 23-tick use, with a slow shootSpeed of 4.5.
                item.useStyle = 5;
                item.autoReuse = true;
                item.useAnimation = 23;
                item.useTime = 23;
                item.name = "Viridian Storm";
                item.width = 42;
                item.height = 42;
                item.shoot = 704;
                item.useSound = 11;
                item.damage = 52;
                item.shootSpeed = 4.5f;
                item.mana = 4;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 10, 50, 0);
                item.rare = 8;
                item.magic = true;
            }
            else if (type == 3731)
            {
                // autoReuse is assigned after the other fields here, but the order has no effect
                // because every assignment in a branch is independent.
                item.useStyle = 5;
                item.useAnimation = 20;
                item.useTime = 20;
                item.name = "Nebula Buster";
                item.width = 46;
                item.height = 46;
                item.shoot = 705;
                item.useSound = 11;
                item.damage = 94;
                item.shootSpeed = 16f;
                item.mana = 7;
                item.noMelee = true;
                item.autoReuse = true;
                item.value = Item.sellPrice(0, 10, 50, 0);
                item.rare = 9;
                item.magic = true;
            }
            else if (type == 3732)
            {
                // Melee swing that also fires projectile 707. noMelee is not set, so the blade can
                // hit as well.
                item.name = "Amazon Wrath";
                item.useStyle = 1;
                item.useAnimation = 26;
                item.useTime = 26;
                item.shoot = 707;
                item.shootSpeed = 7f;
                item.knockBack = 5.75f;
                item.width = 52;
                item.height = 52;
                item.damage = 80;
                item.useSound = 1;
                item.rare = 8;
                item.value = Item.sellPrice(0, 10, 0, 0);
                item.melee = true;
            }
            else if (type == 3733)
            {
                // crit is assigned outright as 16, replacing any earlier value, unlike the += in
                // 3736.
                item.crit = 16;
                item.noMelee = true;
                item.useStyle = 1;
                item.name = "Cyclone Squall";
                item.shootSpeed = 16.5f;
                item.shoot = 708;
                item.damage = 64;
                item.knockBack = 8.5f;
                item.width = 28;
                item.height = 28;
                item.useSound = 1;
                item.useAnimation = 15;
                item.useTime = 15;
                item.noUseGraphic = true;
                item.rare = 8;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.melee = true;
            }
            else if (type == 3734)
            {
                // First of three aimed melee weapons (3734, 3735, 3738) that share useStyle 5,
                // noMelee, noUseGraphic, melee and scale 1.1. All their damage goes through their
                // own projectiles 709, 710 and 712.
                item.name = "Lightning Rod";
                item.useStyle = 5;
                item.useAnimation = 25;
                item.useTime = 25;
                item.shootSpeed = 4.75f;
                item.knockBack = 6.7f;
                item.width = 40;
                item.height = 40;
                item.damage = 51;
                item.scale = 1.1f;
                item.useSound = 1;
                item.shoot = 709;
                item.rare = 6;
                item.value = Item.sellPrice(0, 1, 75, 0);
                item.noMelee = true;
                item.noUseGraphic = true;
                item.melee = true;
            }
            else if (type == 3735)
            {
                item.name = "Melter Trident";
                item.useStyle = 5;
                item.useAnimation = 25;
                item.useTime = 25;
                item.shootSpeed = 10.25f;
                item.knockBack = 8.7f;
                item.width = 80;
                item.height = 80;
                item.damage = 140;
                item.scale = 1.1f;
                item.useSound = 1;
                item.shoot = 710;
                item.rare = 9;
                item.value = Item.sellPrice(0, 7, 75, 0);
                item.noMelee = true;
                item.noUseGraphic = true;
                item.melee = true;
            }
            else if (type == 3736)
            {
                // Adds 25 to whatever crit the item already holds, so the result depends on the
                // prior value. Two calls in a row on the same item without a reset would leave
                // crit 50 above its starting value.
                item.crit += 25;
                item.autoReuse = false;
                item.useStyle = 5;
                item.useAnimation = 42;
                item.useTime = 42;
                item.name = "Nucleus Nuetralizer";
                item.width = 100;
                item.height = 34;
                item.shoot = 10;
                item.knockBack = 8f;
                item.useAmmo = 14;
                item.useSound = 40;
                // At 425 damage per 42-tick use, this is the largest damage value in the method.
                item.damage = 425;
                item.shootSpeed = 17f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 10, 0, 0);
                item.rare = 9;
                item.ranged = true;
            }
            else if (type == 3737)
            {
                // useAmmo 3755 matches the ammo value of MIRV Rocket (3755), and both set shoot
                // 711, the same pairing pattern as Mortarus with Flame Rocket.
                item.damage = 95;
                item.useStyle = 5;
                item.name = "MIRV Launcher";
                item.shootSpeed = 9f;
                item.shoot = 711;
                item.width = 66;
                item.height = 28;
                item.useSound = 1;
                item.useAmmo = 3755;
                item.useAnimation = 25;
                item.useTime = 25;
                item.rare = 9;
                item.knockBack = 3f;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.ranged = true;
            }
            else if (type == 3738)
            {
                item.name = "Prism Lance";
                item.useStyle = 5;
                item.useAnimation = 23;
                item.useTime = 23;
                item.shootSpeed = 9.25f;
                item.knockBack = 6.7f;
                item.width = 80;
                item.height = 80;
                item.damage = 70;
                item.scale = 1.1f;
                item.useSound = 1;
                item.shoot = 712;
                item.rare = 9;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.noMelee = true;
                item.noUseGraphic = true;
                item.melee = true;
            }
            else if (type == 3739)
            {
                item.name = "Phantasmagorical Essence";
                item.width = 20;
                item.height = 20;
                item.maxStack = 999;
                item.value = Item.sellPrice(0, 0, 15, 0);
                item.rare = -102;
                item.toolTip = "Dropped from highly prefixed enemies.";
            }
            else if (type == 3740)
            {
                // Its shootSpeed of 26 is the highest in the method. autoReuse is explicitly false
                // for the 42-tick single shots.
                item.autoReuse = false;
                item.useStyle = 5;
                item.useAnimation = 42;
                item.useTime = 42;
                item.name = "Ecliptic";
                item.width = 60;
                item.height = 26;
                item.shoot = 714;
                item.knockBack = 1f;
                item.useAmmo = 14;
                item.useSound = 41;
                item.damage = 100;
                item.shootSpeed = 26f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.rare = 8;
                item.ranged = true;
            }
            else if (type == 3741)
            {
                // A raw value of 250000 copper is 25 gold. No autoReuse is assigned, so that flag
                // keeps the item's prior value.
                item.knockBack = 6.5f;
                item.useStyle = 5;
                item.useAnimation = 35;
                item.useTime = 35;
                item.name = "Frost Shotgun";
                item.width = 50;
                item.height = 14;
                item.shoot = 10;
                item.useAmmo = 14;
                item.useSound = 36;
                item.damage = 26;
                item.shootSpeed = 8f;
                item.noMelee = true;
                item.value = 250000;
                item.rare = 4;
                item.ranged = true;
                item.toolTip = "Fires a spread of bullets";
            }
            else if (type == 3742)
            {
                // useAmmo 1 matches the Bloodlust Arrow's ammo 1. A raw value of 100 copper and no
                // rare make it cheap compared with the arrow it fires.
                item.name = "Rain Bow";
                item.useStyle = 5;
                item.useAnimation = 20;
                item.useTime = 20;
                item.width = 12;
                item.height = 28;
                item.shoot = 1;
                item.useAmmo = 1;
                item.useSound = 5;
                item.damage = 40;
                item.shootSpeed = 8f;
                item.noMelee = true;
                item.value = 100;
                item.ranged = true;
            }
            else if (type == 3743)
            {
                // Automatic ammo gun whose own shoot is 715 rather than the 10 used by the other
                // useAmmo-14 guns.
                item.autoReuse = true;
                item.useStyle = 5;
                item.useAnimation = 13;
                item.useTime = 13;
                item.name = "Subzero MG";
                item.width = 60;
                item.height = 32;
                item.shoot = 715;
                item.knockBack = 1f;
                item.useAmmo = 14;
                item.useSound = 41;
                item.damage = 50;
                item.shootSpeed = 15f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 20, 0, 0);
                item.rare = 8;
                item.ranged = true;
            }
            else if (type == 3744)
            {
                // Fast aimed melee weapon: 8-tick autoReuse, hidden use graphic, noMelee, and 160
                // damage through projectile 717.
                item.autoReuse = true;
                item.useStyle = 5;
                item.useAnimation = 8;
                item.useTime = 8;
                item.name = "Fist of Helios";
                item.width = 26;
                item.height = 26;
                item.shoot = 717;
                item.knockBack = 2f;
                item.useSound = 1;
                item.damage = 160;
                item.shootSpeed = 6f;
                item.noMelee = true;
                item.value = Item.sellPrice(0, 10, 0, 0);
                item.rare = 8;
                item.melee = true;
                item.noUseGraphic = true;
            }
            else if (type == 3751)
            {
                // pick 40 gives mining power, while the separate damage 5 and melee flag let the
                // pickaxe also hit. useTime 16 is shorter than useAnimation 19.
                item.name = "Merchant's Pickaxe";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 19;
                item.useTime = 16;
                item.autoReuse = true;
                item.width = 24;
                item.height = 28;
                item.damage = 5;
                item.pick = 40;
                item.useSound = 1;
                item.knockBack = 2f;
                item.value = Item.buyPrice(0, 0, 40, 0);
                item.melee = true;
            }
            else if (type == 3752)
            {
                item.name = "Merchant's Axe";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 26;
                item.knockBack = 5.5f;
                item.useTime = 24;
                item.autoReuse = true;
                item.width = 24;
                item.height = 28;
                item.damage = 8;
                // Axe power is held in its own field, axe, set here to 10. 3751 sets pick instead.
                item.axe = 10;
                item.scale = 1.12f;
                item.useSound = 1;
                item.value = Item.buyPrice(0, 0, 40, 0);
                item.melee = true;
            }
            else if (type == 3753)
            {
                // Vanity head pieces that set no defense. Their head slots 206 and 207 follow
                // directly after the last armor head slot, 205.
                item.name = "Mask of Infamy";
                item.width = 22;
                item.height = 20;
                item.headSlot = 206;
                item.rare = 2;
                item.vanity = true;
            }
            else if (type == 3754)
            {
                item.name = "Armagoodon Mask";
                item.width = 24;
                item.height = 22;
                item.headSlot = 207;
                item.rare = 5;
                item.vanity = true;
            }
            else if (type == 3755)
            {
                // Ammo whose ammo value 3755 equals its own type number, with the same stacking,
                // damage, size and price as Flame Rocket (3647).
                item.name = "MIRV Rocket";
                item.shoot = 711;
                item.damage = 50;
                item.width = 20;
                item.height = 14;
                item.rare = 6;
                item.maxStack = 999;
                item.consumable = true;
                item.ammo = 3755;
                item.knockBack = 4f;
                item.value = Item.buyPrice(0, 0, 1, 0);
                item.ranged = true;
            }
            else if (type == 3756)
            {
                // Music box that is both placeable (tile 139, placeStyle 38) and flagged as an
                // accessory. No maxStack is assigned, so the stack size keeps its prior value.
                // 3757 differs only in name and placeStyle 39.
                item.name = "Music Box (Slime Rain)";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 15;
                item.useTime = 10;
                item.autoReuse = true;
                item.consumable = true;
                item.createTile = 139;
                item.placeStyle = 38;
                item.width = 24;
                item.height = 24;
                item.rare = 4;
                // A raw value of 100000 copper is 10 gold.
                item.value = 100000;
                item.accessory = true;
            }
            else if (type == 3757)
            {
                item.name = "Music Box (High Tide)";
                item.useStyle = 1;
                item.useTurn = true;
                item.useAnimation = 15;
                item.useTime = 10;
                item.autoReuse = true;
                item.consumable = true;
                item.createTile = 139;
                item.placeStyle = 39;
                item.width = 24;
                item.height = 24;
                item.rare = 4;
                item.value = 100000;
                item.accessory = true;
            }
        }
    }
}
