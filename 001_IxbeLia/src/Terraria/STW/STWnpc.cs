/*
 * Sets up the stats and flags of each NPC type from 548 through 587, and answers whether an NPC
 * may despawn or be chased by a minion. SetDefaultsSTW and ScaleStatsSTW are static and take any
 * NPC. Each first hands the NPC to the tutorial island map when that map is current.
 * SetDefaultsSTW then fills in fields by matching npc.type. isBiomeGoblinAI and isBiomePortal
 * classify an NPC by aiStyle or by type, and DontDespawn combines them. CanBeChasedByMinion reads
 * the flags those branches set, so whether a minion can target an NPC follows from the branch it
 * took.
 */
using Microsoft.Xna.Framework;

namespace Terraria.STW
{
    public partial class STWNPC : NPC
    {
        /// <summary>
        /// The field initializer runs for each new STWNPC, so every instance holds its own
        /// OverheadMessage rather than sharing one.
        /// </summary>
        public OverheadMessage chatOverhead = new OverheadMessage();
        /// <summary>
        /// Starts false on every new instance. SetDefaultsSTW works on a plain NPC parameter and
        /// never assigns this field.
        /// </summary>
        public bool deathAnimationPlayed = false;

        /// <summary>
        /// Static and taking an NPC rather than using this, so it can be applied to any NPC. It
        /// acts only when the current map is the tutorial island; on any other map the NPC is left
        /// unchanged. It makes the same tutorial-island call as the first step of SetDefaultsSTW,
        /// but without the per-type assignments that follow there.
        /// </summary>
        public static void ScaleStatsSTW(NPC npc)
        {
            if (Main.currentMap == Main.TutorialIsland)
            {
                Terraria.STW.Map.TutorialIsland.setNPCDefaults(npc);
            }
        }

        /// <summary>
        /// Fills in an NPC's stats by its type number. Each branch assigns only some fields, and
        /// the rest keep whatever value they had before the call. For example, Observer Shield
        /// (573) sets no damage or knockBackResist. Types outside 548 through 587 match no branch
        /// and keep all their fields.
        /// </summary>
        public static void SetDefaultsSTW(NPC npc)
        {
            // This runs before the type branches, so any field it sets that the matching branch
            // also assigns ends up with the branch's value.
            if (Main.currentMap == Main.TutorialIsland)
            {
                Terraria.STW.Map.TutorialIsland.setNPCDefaults(npc);
            }
            // The branches form a single else-if chain of equality tests on distinct numbers, so
            // at most one branch runs for a given type and their order does not change the result.
            if (npc.type == 548) //Viking
            {
                // A friendly town NPC. It shares aiStyle 7 with types 553 to 556, 561 and 571.
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Viking";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 7;
                npc.damage = 30;
                npc.defense = 15;
                npc.lifeMax = 300;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.5f;
            }
            else if (npc.type == 549)
            {
                // Damage is blocked in two ways: dontTakeDamage is set and takenDamageMultiplier
                // is 0, the same pair Pat (587) uses. Because friendly is true,
                // CanBeChasedByMinion returns false for this NPC even when ignoreDontTakeDamage is
                // passed.
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Frozen Merchant";
                npc.width = 18;
                npc.height = 34;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 250;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0f;
                npc.scale = 0.9f;
                npc.dontTakeDamage = true;
                npc.takenDamageMultiplier = 0f;
            }
            else if (npc.type == 550)
            {
                npc.npcSlots = 3f;
                npc.name = "Ice Imp";
                npc.width = 18;
                npc.height = 40;
                // The aiStyle equals the type number itself, as it does for 572, 573, 575 to 578,
                // 583 and 584.
                npc.aiStyle = 550;
                npc.damage = 30;
                npc.defense = 16;
                npc.lifeMax = 70;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.5f;
                npc.value = 350f;
                // One buffImmune entry is set true and index 31 is explicitly set false. Observer
                // Spawn (574) and Ice Nymph (585) also clear index 31.
                npc.buffImmune[20] = true;
                npc.buffImmune[31] = false;
                npc.coldDamage = true;
                // All three immunity flags are set. Traced through CanBeChasedByMinion, a minion
                // flagged melee, ranged or magic gets false from the damage-class clause: the
                // ternary's condition is true, then ranged needs !immuneToRange and the others
                // need neither magic nor melee. Only a minion with none of the three flags passes
                // that clause.
                npc.immuneToMelee = true;
                npc.immuneToRange = true;
                npc.immuneToMagic = true;
            }
            else if (npc.type == 551)
            {
                npc.name = "Freezing Sphere";
                npc.width = 16;
                npc.height = 16;
                npc.aiStyle = 9;
                npc.damage = 30;
                npc.defense = 0;
                // A lifeMax of 1 is below the lifeMax > 5 test in CanBeChasedByMinion, so minions
                // never pick this NPC. Observer Spawn (574), with lifeMax 3, is excluded the same
                // way.
                npc.lifeMax = 1;
                npc.soundHit = 3;
                npc.soundKilled = 3;
                npc.noGravity = true;
                npc.noTileCollide = true;
                npc.knockBackResist = 0f;
                npc.alpha = 100;
                npc.coldDamage = true;
            }
            else if (npc.type == 552)
            {
                // Like the Ice Imp, it sets buffImmune entry 20, but it sets no damage-class
                // immunities.
                npc.name = "Upset Nimbus";
                npc.width = 34;
                npc.height = 26;
                npc.aiStyle = 49;
                npc.damage = 8;
                npc.defense = 10;
                npc.lifeMax = 100;
                npc.soundHit = 30;
                npc.soundKilled = 33;
                npc.knockBackResist = 0.3f;
                npc.value = 100f;
                npc.buffImmune[20] = true;
            }
            else if (npc.type == 553 || npc.type == 554 || npc.type == 555)
            {
                // Fields shared by 553 to 555 are set once around the switch: the town flags
                // before it, and the sounds and knockback after it. Each case therefore assigns
                // only what differs.
                npc.townNPC = true;
                npc.friendly = true;
                switch (npc.type)
                {
                    case 553: //Osono
                        npc.name = "Osono";
                        npc.width = 18;
                        npc.height = 40;
                        npc.aiStyle = 7;
                        npc.damage = 20;
                        npc.defense = 10;
                        npc.lifeMax = 200;
                        break;
                    case 554: //Captain Idla
                        npc.name = "Captain Idla";
                        npc.width = 18;
                        npc.height = 40;
                        npc.aiStyle = 7;
                        npc.damage = 40;
                        npc.defense = 20;
                        npc.lifeMax = 400;
                        break;
                    // Dale K. uses exactly the same numbers as Captain Idla (554); only the name
                    // differs.
                    case 555:
                        npc.name = "Dale K.";
                        npc.width = 18;
                        npc.height = 40;
                        npc.aiStyle = 7;
                        npc.damage = 40;
                        npc.defense = 20;
                        npc.lifeMax = 400;
                        break;
                }
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.5f;
            }
            else if (npc.type == 556)
            {
                // The only branch in this chain that sets neutral.
                npc.townNPC = true;
                npc.neutral = true;
                npc.friendly = true;
                npc.name = "Ferrousanguis Soldier";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 7;
                npc.damage = 10;
                npc.defense = 20;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.5f;
            }
            else if (npc.type == 557)
            {
                // Shares defense, lifeMax, scale, aiStyle and zero knockback with the Frozen
                // Merchant (549). It sets friendly without townNPC and adds noGravity.
                npc.noGravity = true;
                npc.friendly = true;
                npc.name = "Bound Dryad";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 250;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0f;
                npc.scale = 0.9f;
            }
            else if (npc.type == 558) //Corrupt Devote
            {
                // Types 558 to 560 all set chaseable false, so CanBeChasedByMinion returns false
                // for them whatever their other flags. They also take zero npcSlots and set
                // netAlways and lavaImmune.
                npc.name = "Corrupt Devote";
                npc.lifeMax = 200;
                npc.defense = 0;
                npc.damage = 0;
                npc.width = 22;
                npc.height = 40;
                npc.aiStyle = 83;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.value = 0;
                npc.npcSlots = 0f;
                npc.knockBackResist = 0f;
                npc.lavaImmune = true;
                npc.netAlways = true;
                npc.chaseable = false;
            }
            else if (npc.type == 559)
            {
                // Archer and Mage (560) differ only in name, damage (10 vs 12) and lifeMax (105 vs
                // 100).
                npc.name = "Corrupt Archer";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 3;
                npc.damage = 10;
                npc.defense = 7;
                npc.lifeMax = 105;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.55f;
                npc.value = 1000f;
                npc.npcSlots = 0f;
                npc.lavaImmune = true;
                npc.netAlways = true;
                npc.chaseable = false;
            }
            else if (npc.type == 560)
            {
                npc.name = "Corrupt Mage";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 3;
                npc.damage = 12;
                npc.defense = 7;
                npc.lifeMax = 100;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.55f;
                npc.value = 1000f;
                npc.npcSlots = 0f;
                npc.lavaImmune = true;
                npc.netAlways = true;
                npc.chaseable = false;
            }
            else if (npc.type == 561) //General Jesse
            {
                // Same combat numbers as Captain Idla and Dale K., set in its own branch.
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "General Jesse";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 7;
                npc.damage = 40;
                npc.defense = 20;
                npc.lifeMax = 400;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.5f;
            }
            else if (npc.type == 562)
            {
                // Types 562 to 569 are identical apart from their names: friendly town NPCs with
                // aiStyle 0, damage 10, defense 15, lifeMax 200 and no knockback.
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Training Soldier";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 563)
            {
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Soldier Drinking";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 564)
            {
                // Type 563 has the same name, and 568 and 569 also share one. Names alone cannot
                // tell these types apart, so code that needs to distinguish them has to compare
                // npc.type.
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Soldier Drinking";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 565)
            {
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Soldier Eating";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 566)
            {
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Soldier Guard";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 567)
            {
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Jailer";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 568)
            {
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Soldier Training";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 569)
            {
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Soldier Training";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 10;
                npc.defense = 15;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 570) //Guard Dog
            {
                // Lower defense and lifeMax than the soldiers above, with the same hitbox and
                // aiStyle 0.
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Guard Dog";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 20;
                npc.defense = 5;
                npc.lifeMax = 100;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.0f;
            }
            else if (npc.type == 571) //Old Hermit
            {
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Old Hermit";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 7;
                npc.damage = 20;
                npc.defense = 10;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.5f;
            }
            else if (npc.type == 572)//observer
            {
                // Flagged boss and noGravity, but not noTileCollide. Its shield (573) and spawn
                // (574) are separate types with their own branches.
                npc.name = "Observer";
                npc.width = 90;
                npc.height = 80;
                npc.aiStyle = 572;
                npc.damage = 10;
                npc.defense = 0;
                npc.lifeMax = 100;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0f;
                npc.scale = 1f;
                npc.noGravity = true;
                npc.boss = true;
            }
            else if (npc.type == 573)
            {
                // Sets melee and ranged immunity but leaves immuneToMagic as it was before the
                // call. With lifeMax 50, it passes the lifeMax > 5 test in CanBeChasedByMinion.
                // ellipseBox is set here and on Observer Spawn.
                npc.name = "Observer Shield";
                npc.lifeMax = 50;
                npc.width = 190;
                npc.defense = 0;
                npc.height = 150;
                npc.aiStyle = 573;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.npcSlots = 0f;
                npc.noTileCollide = true;
                npc.canGhostHeal = false;
                npc.immuneToMelee = true;
                npc.immuneToRange = true;
                npc.ellipseBox = true;
            }
            else if (npc.type == 574)
            {
                npc.name = "Observer Spawn";
                npc.width = 22;
                npc.height = 30;
                npc.aiStyle = 2;
                npc.damage = 2;
                npc.defense = 1;
                npc.lifeMax = 3;
                npc.soundHit = 1;
                npc.knockBackResist = 0.8f;
                npc.soundKilled = 1;
                npc.value = 75f;
                npc.buffImmune[31] = false;
                npc.ellipseBox = true;
            }
            else if (npc.type == 575)
            {
                // The three goblins (575, 579, 581) share aiStyle 575. isBiomeGoblinAI matches
                // that style, so DontDespawn returns true for them. They differ only in name and
                // lifeMax: 50 here, 100 for the other two.
                npc.name = "Forest Goblin";
                npc.width = 18;
                npc.height = 30;
                npc.aiStyle = 575;
                npc.damage = 0;
                npc.defense = 0;
                npc.lifeMax = 50;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 1.1f;
                npc.timeLeft = 18000;
                npc.townNPC = true;
            }
            else if (npc.type == 576)
            {
                // The three portals (576, 580, 582) are identical except for their names, and they
                // are the types isBiomePortal lists. Each sets dontTakeDamage and noGravity, and
                // sets timeLeft from the inherited MaxMoonLordCountdown constant.
                npc.name = "Forest Biome Portal";
                npc.width = 36;
                npc.height = 49;
                npc.aiStyle = 576;
                npc.damage = 0;
                npc.defense = 10;
                npc.lifeMax = 100;
                npc.knockBackResist = 1.1f;
                npc.noGravity = true;
                npc.dontTakeDamage = true;
                npc.timeLeft = MaxMoonLordCountdown;
                npc.townNPC = true;
            }
            else if (npc.type == 577) //Ghoul
            {
                // Shares soundKilled 2 with the Ghoul Nest and Ice Nymph; every other branch that
                // sets it uses a different value.
                npc.name = "Ghoul";
                npc.width = 62;
                npc.height = 38;
                npc.aiStyle = 577;
                npc.damage = 20;
                npc.defense = 7;
                npc.lifeMax = 60;
                npc.soundHit = 1;
                npc.soundKilled = 2;
                npc.knockBackResist = 0.6f;
            }
            else if (npc.type == 578) //Ghoul Nest
            {
                // The only branch in the chain that sets hide or hasDeathAnimation.
                npc.name = "Ghoul Nest";
                npc.width = 88;
                npc.height = 40;
                npc.aiStyle = 578;
                npc.damage = 0;
                npc.defense = 10;
                npc.lifeMax = 60;
                npc.soundHit = 1;
                npc.soundKilled = 2;
                npc.knockBackResist = 0f;
                npc.hide = true;
                npc.hasDeathAnimation = true;
            }
            else if (npc.type == 579)
            {
                npc.name = "Tundra Goblin";
                npc.width = 18;
                npc.height = 30;
                npc.aiStyle = 575;
                npc.damage = 0;
                npc.defense = 0;
                npc.lifeMax = 100;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 1.1f;
                npc.timeLeft = 18000;
                npc.townNPC = true;
            }
            else if (npc.type == 580)
            {
                npc.name = "Tundra Biome Portal";
                npc.width = 36;
                npc.height = 49;
                npc.aiStyle = 576;
                npc.damage = 0;
                npc.defense = 10;
                npc.lifeMax = 100;
                npc.knockBackResist = 1.1f;
                npc.noGravity = true;
                npc.dontTakeDamage = true;
                npc.timeLeft = MaxMoonLordCountdown;
                npc.townNPC = true;
            }
            else if (npc.type == 581)
            {
                npc.name = "Crimson Goblin";
                npc.width = 18;
                npc.height = 30;
                npc.aiStyle = 575;
                npc.damage = 0;
                npc.defense = 0;
                npc.lifeMax = 100;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 1.1f;
                npc.timeLeft = 18000;
                npc.townNPC = true;
            }
            else if (npc.type == 582)
            {
                npc.name = "Crimson Biome Portal";
                npc.width = 36;
                npc.height = 49;
                npc.aiStyle = 576;
                npc.damage = 0;
                npc.defense = 10;
                npc.lifeMax = 100;
                npc.knockBackResist = 1.1f;
                npc.noGravity = true;
                npc.dontTakeDamage = true;
                npc.timeLeft = MaxMoonLordCountdown;
                npc.townNPC = true;
            }
            else if (npc.type == 583)
            {
                npc.noGravity = true;
                // With lifeMax 10 it passes the lifeMax test in CanBeChasedByMinion. It still
                // fails the dontTakeDamage test unless the caller passes ignoreDontTakeDamage as
                // true.
                npc.name = "Ice Bat Eyes";
                npc.width = 12;
                npc.height = 10;
                npc.aiStyle = 583;
                npc.damage = 0;
                npc.defense = 1;
                npc.lifeMax = 10;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0f;
                npc.dontTakeDamage = true;
            }
            else if (npc.type == 584)
            {
                // Defense 30, the highest any branch in this chain assigns.
                npc.name = "Freezing Girl";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 584;
                npc.damage = 10;
                npc.defense = 30;
                npc.lifeMax = 100;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0.5f;
            }
            else if (npc.type == 585) //Ice Nymph
            {
                // A value of 10000, the largest value assigned in this chain.
                npc.name = "Ice Nymph";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 3;
                npc.damage = 17;
                npc.defense = 8;
                npc.lifeMax = 150;
                npc.soundHit = 1;
                npc.soundKilled = 2;
                npc.knockBackResist = 0.4f;
                npc.value = 10000f;
                npc.buffImmune[31] = false;
            }
            else if (npc.type == 586) //Hungry Viking
            {
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Hungry Viking";
                npc.width = 18;
                npc.height = 40;
                npc.aiStyle = 0;
                npc.damage = 20;
                npc.defense = 5;
                npc.lifeMax = 100;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0f;
            }
            else if (npc.type == 587) //Pat
            {
                // A 142 by 108 hitbox. Like the Frozen Merchant, it combines dontTakeDamage with a
                // zero takenDamageMultiplier.
                npc.townNPC = true;
                npc.friendly = true;
                npc.name = "Pat";
                npc.width = 142;
                npc.height = 108;
                npc.aiStyle = 0;
                npc.damage = 20;
                npc.defense = 5;
                npc.lifeMax = 200;
                npc.soundHit = 1;
                npc.soundKilled = 1;
                npc.knockBackResist = 0f;
                npc.dontTakeDamage = true;
                npc.takenDamageMultiplier = 0f;
            }
        }
        /// <summary>
        /// Tests the AI style rather than the type, so any NPC given aiStyle 575 counts, including
        /// types 575, 579 and 581. Every other value returns false.
        /// </summary>
        public static bool isBiomeGoblinAI(int aiStyle)
        {
            switch (aiStyle)
            {
                case 575:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches by type only the three portals 576, 580 and 582. All three also share aiStyle
        /// 576, but this test does not look at it.
        /// </summary>
        public static bool isBiomePortal(NPC npc)
        {
            switch (npc.type)
            {
                case 576:
                case 580:
                case 582:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when either check matches and false for every other NPC. For example, a
        /// Tundra Goblin (579, aiStyle 575) returns true from the first test, a Crimson Biome
        /// Portal (582) from the second, and a Ghoul (577) falls through to false.
        /// </summary>
        public static bool DontDespawn(NPC npc)
        {
            if (isBiomeGoblinAI(npc.aiStyle))
            {
                return true; //dont despawn
            }
            if (isBiomePortal(npc))
            {
                return true; //dont despawn
            }
            return false; //despawn
        }

        /// <summary>
        /// Every base test must hold: active and chaseable, lifeMax above 5, neither friendly nor
        /// immortal, and dontTakeDamage false unless ignoreDontTakeDamage is passed. The
        /// damage-class clause is true whenever the minion is magic or melee and the NPC lacks that
        /// immunity. Otherwise, a ranged minion needs immuneToRange false, and any other minion
        /// must be neither magic nor melee. Example: an NPC immune to melee and ranged but not
        /// magic, against a magic minion, gives (false || false) in the first test, so the clause
        /// returns true.
        /// </summary>
        public bool CanBeChasedByMinion(Projectile minion, bool ignoreDontTakeDamage = false) =>
              active && chaseable && lifeMax > 5 &&
              (!dontTakeDamage || ignoreDontTakeDamage) &&
              !friendly && !immortal &&
              ((immuneToMagic || !minion.magic) && (immuneToMelee || !minion.melee) ? (minion.ranged ? !immuneToRange : (!minion.magic && !minion.melee)) : true)
              ;
    }
}
