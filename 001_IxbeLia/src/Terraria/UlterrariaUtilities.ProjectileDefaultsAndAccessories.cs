/*
 * Fills in per-type default fields for projectile types 651 through 717, and applies stat changes
 * to a player for a set of accessory item types. ProjectileSetDefaults walks one else-if chain on
 * the projectile's type and writes only the fields listed for that match. Any field it does not
 * assign keeps the value it had before the call, and a type outside the range leaves the
 * projectile untouched. AccessoryEffects takes a player and one item type and adds to, scales or
 * overwrites the player's stat fields. Its checks are several independent if statements and
 * chains, so one type can trigger more than one block.
 */
namespace Terraria {
    partial class UlterrariaUtilities {
        
        //攻击弹幕
        public static void ProjectileSetDefaults(Projectile p) {
			// Each branch matches one type or a contiguous range of types. Because the branches
			// form an else-if chain, the first match wins and at most one branch runs per call.
			if (p.type == 651) {
				p.name = "Ichor Beam";
				p.width = 16;
				p.height = 16;
				p.aiStyle = 27;
				p.melee = true;
				p.penetrate = 3;
				p.light = .5f;
				p.alpha = 255;
                p.friendly = true;
			} else if (p.type == 652) {
				p.name = "Frost Flames";
                p.width = 6;
                p.height = 6;
                p.aiStyle = 23;
                p.friendly = true;
				p.alpha = 255;
                p.penetrate = 3;
				// Two extra updates per tick on top of the normal one, so this projectile moves
				// and checks collisions three times each tick.
				p.extraUpdates = 2;
				p.ranged = true;
			} else if (p.type == 653) {
				p.name = "Fire Bolt";
                p.width = 16;
				p.height = 16;
				p.aiStyle = 125;
				p.friendly = true;
				p.alpha = 255;
				p.penetrate = 10;
                p.magic = true;
			} else if (p.type == 654) {
				p.name = "Cluster Blood";
				p.width = 26;
				p.height = 26;
				p.aiStyle = 16;
				p.hostile = true;
				// A penetrate of -1 is used here instead of a positive hit count. The same choice
				// appears on several other hostile and persistent types below.
				p.penetrate = -1;
			} else if (p.type == 655) {
				p.name = "Kabuffle";
				p.width = 26;
				p.height = 26;
				p.aiStyle = 16;
				p.hostile = true;
				p.penetrate = -1;
			} else if (p.type == 656) {
				p.name = "Blood curl";
				p.width = 16;
				p.height = 16;
				p.aiStyle = 8;
				p.hostile = true;
				p.alpha = 255;
				p.penetrate = 1;
				p.magic = true;
			} else if (p.type == 657) {
				p.name = "Cluster Blood";
				p.width = 26;
				p.height = 26;
				p.aiStyle = 16;
				p.friendly = true;
				p.penetrate = -1;
			} else if (p.type == 658) {
				p.name = "Blood Laser";
				p.width = 10;
				p.height = 10;
				p.aiStyle = 1;
				p.hostile = true;
				p.penetrate = 99;
				p.extraUpdates = 2;
			} else if (p.type == 659) {
				p.name = "Tesla Suction";
				p.width = 12;
				p.height = 12;
				p.aiStyle = 126;
				p.hostile = true;
				p.penetrate = -1;
				p.tileCollide = false;
			} else if (p.type == 660) {
				p.name = "Tesla Star";
				p.width = 46;
				p.height = 46;
				p.aiStyle = 126;
				p.hostile = true;
				p.penetrate = -1;
				p.tileCollide = true;
			} else if (p.type == 661) {
				p.name = "Pharaoh's Serpent";
				p.width = 14;
				p.height = 30;
				p.aiStyle = 13;
				p.friendly = true;
				p.penetrate = -1;
				p.alpha = 255;
                p.melee = true;
				p.extraUpdates = 1;
			} else if (p.type == 662) {
				p.name = "Sun Beam";
				p.width = 4;
                p.height = 4;
				p.aiStyle = 48;
				p.friendly = true;
				p.magic = true;
				// With 100 extra updates per tick, timeLeft 300 runs out within a few ticks of
				// game time, even though the projectile covers a long path.
				p.extraUpdates = 100;
                p.timeLeft = 300;
                p.penetrate = -1;
			} else if (p.type == 663) {
				p.name = "Blazenado";
				p.width = 30;
                p.height = 28;
                p.aiStyle = 51;
				p.friendly = true;
				p.magic = true;
				p.tileCollide = true;
				p.penetrate = 1;
				p.extraUpdates = 1;
			} else if (p.type == 664) {
				p.name = "Flame Rocket";
				p.width = 14;
				p.height = 20;
				p.aiStyle = 34;
				p.friendly = true;
				p.magic = true;
				p.tileCollide = true;
				p.penetrate = 1;
				p.extraUpdates = 1;
			} else if (p.type == 665) {
				p.name = "Small Fire";
				p.width = 14;
				p.height = 16;
				p.aiStyle = 14;
				p.hostile = false;
				p.friendly = true;
				p.tileCollide = true;
				p.penetrate = 1;
				p.timeLeft = 240;
			} else if (p.type >= 666 && p.type <= 673) {
				// This sets the shared default before the switch so that case 669 can raise it to
				// 3. Moving this line below the switch would reset Lust back to 1.
				p.penetrate = 1;
				// The empty string never survives, because the range check above guarantees that
				// one of the eight cases assigns a name.
				string name = "";
				switch (p.type) {
				case 666: name = "Pride"; break;
				case 667: name = "Envy"; break;
				case 668: name = "Gluttony"; break;
				case 669: name = "Lust"; p.penetrate = 3; break;
				case 670: name = "Wrath"; break;
				case 671: name = "Greed"; break;
				case 672: name = "Sloth"; break;
				case 673: name = "Despair"; break;
				}
				p.name = name;
                p.width = 24;
                p.height = 20;
				p.aiStyle = 127;
				p.timeLeft = 70;
                p.friendly = true;
				p.tileCollide = true;
			} else if (p.type >= 674 && p.type <= 677) {
				// This is the same pattern as the range above: every card starts at 1, and type
				// 675 then overrides it to 2.
				p.penetrate = 1;
				if (p.type == 675) {
					p.penetrate = 2;
				}
				p.name = "Card";
				p.width = 20;
				p.height = 24;
				p.aiStyle = 2;
				p.tileCollide = true;
				p.friendly = true;
			} else if (p.type == 678) {
				p.name = "Magic Pen Projectile";
				p.width = 10;
				p.height = 10;
				p.aiStyle = 128;
				p.friendly = true;
				p.timeLeft = 360;
				p.tileCollide = true;
			} else if (p.type == 679) {
				p.name = "Stop Sign";
				p.width = 28;
				p.height = 28;
				p.aiStyle = 1;
				p.friendly = true;
				p.tileCollide = true;
			} else if (p.type == 680) {
				p.name = "Gelatinous Bolt";
				p.width = 14;
				p.height = 14;
				p.aiStyle = 128;
				p.hostile = true;
				p.tileCollide = false;
				p.extraUpdates = 1;
			} else if (p.type == 681) {
				p.name = "Aqua Slam";
				p.width = 12;
				p.height = 12;
				p.aiStyle = 128;
				p.hostile = true;
				p.tileCollide = false;
				p.penetrate = -1;
			} else if (p.type >= 682 && p.type <= 684) {
				p.name = "Coral";
				// All three coral types share the name and behaviour fields and differ only in
				// size: 682 is 20x16, 683 is 16x16 and 684 is 18x18.
				if (p.type == 682) {
					p.width = 20;
					p.height = 16;
				} else if (p.type == 683) {
					p.width = 16;
					p.height = 16;
				} else if (p.type == 684) {
					p.width = 18;
					p.height = 18;
				}
				p.aiStyle = 128;
				p.hostile = true;
				p.tileCollide = false;
				p.timeLeft = 320;
			} else if (p.type == 685) {
				p.name = "Turret Gun";
				p.width = 30;
				p.height = 14;
				// This branch sets neither friendly nor hostile, so both flags keep whatever
				// values the projectile already held.
				p.tileCollide = false;
				p.aiStyle = 128;
			} else if (p.type >= 686 && p.type <= 687) {
				p.name = "Feather Ball";
				p.width = 16;
				p.height = 16;
				p.tileCollide = false;
				p.aiStyle = 129;
				p.penetrate = 1;
				p.timeLeft = 3600;
				p.friendly = true;
			} else if (p.type == 688) {
				p.name = "Throwing Starfish";
				p.width = 22;
				p.height = 22;
				p.aiStyle = 14;
				p.friendly = true;
				p.penetrate = 12;
				p.thrown = true;
			} else if (p.type == 689) {
				p.name = "Tesla";
				p.width = 12;
				p.height = 12;
				p.aiStyle = 130;
				p.friendly = true;
				p.penetrate = 20;
				p.timeLeft = 60;
				p.magic = true;
				p.tileCollide = true;
				p.alpha = 50;
			} else if (p.type == 690) {
                // Like Turret Gun, this branch leaves friendly, hostile and penetrate untouched.
                p.name = "Cursed circle";
				p.width = 16;
				p.height = 16;
				p.aiStyle = 129;
				p.timeLeft = 600;
			} else if (p.type == 691) {
				// The arrow flag is set only on this type in the whole chain.
				p.arrow = true;
				p.name = "Bloodlust Arrow";
				p.width = 10;
				p.height = 10;
				p.aiStyle = 131;
				p.friendly = true;
				p.ranged = true;
			} else if (p.type == 692) {
				p.name = "Spiked Ornament";
				p.width = 18;
				p.height = 18;
				p.aiStyle = 14;
				p.friendly = true;
				p.penetrate = 18;
				p.thrown = true;
			} else if (p.type == 693) {
				p.name = "Pollen Powder";
				p.width = 64;
				p.height = 64;
				p.aiStyle = 132;
				p.friendly = true;
				p.tileCollide = false;
				p.penetrate = -1;
				p.alpha = 255;
				p.ignoreWater = true;
			} else if (p.type == 694 || p.type == 696) {
				// Both cloud types are marked netImportant. Only 694 also passes through tiles and
				// ignores water.
				p.netImportant = true;
				p.name = "Hailstorm Cloud";
				// Type 694 gets 64x34 and type 696 gets 28x28.
				p.width = p.type == 694 ? 64 : 28;
				p.height = p.type == 694 ? 34 : 28;
				p.aiStyle = 45;
				p.penetrate = -1;
				if (p.type == 694) {
					p.tileCollide = false;
					p.ignoreWater = true;
				}
			} else if (p.type == 695) {
				p.ignoreWater = true;
				p.name = "Hail";
				p.width = 4;
				p.height = 40;
				p.aiStyle = 45;
				p.friendly = true;
				p.penetrate = -1;
				p.timeLeft = 300;
				p.scale = 1.1f;
				p.magic = true;
				p.extraUpdates = 1;
			} else if (p.type >= 697 && p.type <= 698) {
				p.name = p.type == 697 ? "Cursed Wall" : "Cursed Wall";
                // Type 697 is 28x28 and type 698 is 18x18. Below, only 697 is made fully
                // transparent and only 698 is marked friendly.
                p.width = p.type == 697 ? 28 : 18;
                p.height = p.type == 697 ? 28 : 18;
				p.aiStyle = 133;
				p.penetrate = -1;
				if (p.type == 697) {
					p.alpha = 255;
				}
				if (p.type == 698) {
					p.friendly = true;
				}
			} else if (p.type == 699) {
				p.name = "Snow Storm";
				p.width = 16;
				p.height = 10;
				p.aiStyle = 134;
				p.penetrate = 3;
				p.friendly = true;
			} else if (p.type >= 700 && p.type <= 701) {
				string name = "";
                // The locals default to 22x22, which type 701 keeps. Type 700 replaces the size
                // with 58x58 and also gets penetrate -1 and a 1.03 scale.
                int width = 22;
                int height = 22;
				if (p.type == 700) {
					name = "Giant Spinning Triangular Mirror";
                    width = 58;
                    height = 58;
					p.penetrate = -1;
				} else if (p.type == 701) {
					name = "Small Spinning Triangular Mirror";
					p.penetrate = 3;
				}
				p.name = name;
                p.width = width;
                p.height = height;
				p.aiStyle = 135;
				if (p.type == 700) {
					p.scale = 1.03f;
				}
				p.friendly = true;
			} else if (p.type == 702) {
				p.name = "Staaf";
				p.width = 20;
				p.height = 8;
				p.aiStyle = 136;
				p.penetrate = 1;
				p.friendly = true;
			} else if (p.type == 703) {
				p.name = "Scalding Blood";
				p.width = 20;
				p.height = 12;
				p.aiStyle = 137;
				p.scale = 1.1f;
				p.penetrate = 1;
				p.friendly = true;
				p.tileCollide = false;
			} else if (p.type == 704) {
				p.name = "Spore Cloud";
				p.width = 20;
				p.height = 12;
				p.aiStyle = 138;
				p.penetrate = 3;
				p.friendly = true;
			} else if (p.type >= 705 && p.type <= 706) {
				p.name = p.type == 705 ? "Blast" : "Big Blast";
				p.width = p.type == 705 ? 24 : 26;
				p.height = 16;
				p.aiStyle = 139;
				p.scale = 1;
				// Blast (705) gets 2 and Big Blast (706) gets 4.
				p.penetrate = p.type == 705 ? 2 : 4;
				p.friendly = true;
			} else if (p.type == 707) {
				p.name = "Amazon Seed";
				// This chained assignment makes the projectile square, 14x14.
				p.width = p.height = 14;
				p.aiStyle = 140;
				p.penetrate = 10;
				p.friendly = true;
			} else if (p.type == 708) {
				p.name = "Cyclone Squall";
				p.width = 44;
				p.height = 44;
				p.aiStyle = 3;
				p.friendly = true;
				p.penetrate = -1;
				p.melee = true;
				p.light = .4f;
				p.coldDamage = true;
			} else if (p.type == 709) {
				p.name = "Lightning Rod";
				p.width = 18;
				p.height = 2;
				p.aiStyle = 19;
				p.friendly = true;
				p.penetrate = -1;
				p.tileCollide = false;
				p.scale = 1.1f;
				p.hide = true;
				// Types 709, 710 and 712 share this spear-like set of fields (aiStyle 19, hide,
				// ownerHitCheck, no tile collision). Only 709 adds cold damage, and 712 is wider
				// and larger.
				p.ownerHitCheck = true;
				p.melee = true;
				p.coldDamage = true;
			} else if (p.type == 710) {
				p.name = "Melter Trident";
				p.width = 18;
				p.height = 2;
				p.aiStyle = 19;
				p.friendly = true;
				p.penetrate = -1;
				p.tileCollide = false;
				p.scale = 1.1f;
				p.hide = true;
				p.ownerHitCheck = true;
				p.melee = true;
			} else if (p.type == 711) {
				p.name = "MIRV Rocket";
				p.width = 14;
				p.height = 20;
				p.aiStyle = 34;
				p.friendly = true;
				p.magic = true;
				p.tileCollide = true;
				p.penetrate = 1;
				p.extraUpdates = 1;
			} else if (p.type == 712) {
				p.name = "Prism Lance";
				p.width = 26;
				p.height = 2;
				p.aiStyle = 19;
				p.friendly = true;
				p.penetrate = -1;
				p.tileCollide = false;
				p.scale = 1.2f;
				p.hide = true;
				p.ownerHitCheck = true;
				p.melee = true;
			} else if (p.type == 713) {
				p.name = "Prism Lance Ex.";
				p.width = p.height = 14;
				p.aiStyle = 141;
				p.penetrate = 3;
				p.friendly = true;
			} else if (p.type == 714) {
				p.name = "Eclipse Charge";
				p.width = p.height = 4;
				p.aiStyle = 141;
				p.penetrate = 5;
				p.friendly = true;
				p.tileCollide = false;
			} else if (p.type == 715) {
				p.name = "Subzero Shot";
				p.width = p.height = 4;
				p.aiStyle = 141;
				p.penetrate = 1;
				p.friendly = true;
			} else if (p.type == 716) {
				p.name = "FoH2";
                p.width = 28;
                p.height = 18;
				p.aiStyle = 141;
				p.penetrate = -1;
				p.friendly = true;
			} else if (p.type == 717) {
				p.name = "FoH1";
                p.width = 20;
                p.height = 14;
				p.aiStyle = 141;
				p.penetrate = -1;
				p.friendly = true;
			}
		}
        
        //饰品效果
        
		public static void AccessoryEffects(Player p, int type) {
			// This check stands alone, so type 3664 never blocks the chain below and can only ever
			// set this one flag.
			if (type == 3664) {
				p.primesFury = true;
			}
			if (type == 3661) {
				// Multiplying and then truncating to int shrinks the delay to 65 percent, for
				// example 3600 becomes 2340. Because this scales the current value, it acts on
				// whatever earlier effects already left in the field.
				p.potionDelayTime = (int)(p.potionDelayTime * 0.65);
				p.restorationDelayTime = (int)(p.restorationDelayTime * 0.65);
				p.statLifeMax2 += 20;
				p.lifeRegen += 4;
			} else if (type == 3662) {
				// This is a multiplicative cut to 70 percent, not a subtraction.
				p.manaSickReduction *= 0.7f;
				p.statManaMax2 += 40;
				p.manaRegen += 4;
			} else if (type == 3663) {
				p.potionDelayTime = (int)(p.potionDelayTime * 0.65);
				p.restorationDelayTime = (int)(p.restorationDelayTime * 0.65);
				p.manaSickReduction *= 0.7f;
				p.lifeRegen += 10;
				p.manaRegen += 10;
				p.statLifeMax2 += 40;
				p.statManaMax2 += 80;
			} else if (type == 3639) {
				// This only sets the flag. The separate 3639 block further down adds the
				// regeneration, defense and long invincibility for the same item.
				p.phoenixFeather = true;
			} else if (type == 3640) {
				p.froenixFeather = true;
			}
			if (type == 3660) {
				// Comparisons are done in float, so the thresholds are exact quarters. For
				// example, with 300 of 400 life, 300 > 300 fails, 300 > 200 passes, and the bonus
				// is 0.12.
				float life = p.statLife;
				float lifeMax = p.statLifeMax2;
				if (life > lifeMax * .75f) {
					p.minionDamage += .08f;
				} else if (life > lifeMax * .5f) {
					p.minionDamage += .12f;
				} else if (life > lifeMax * .25f) {
					p.minionDamage += .16f;
				} else if (life > 0) {
					p.minionDamage += .2f;
				}
			}
			if (type == 3659) {
				p.cursedParchment = true;
			}
			// Types 3651 through 3658 form one chain, so each of these items applies only its own
			// fixed bonuses.
			if (type == 3651) {
				p.meleeDamage += .04f;
				p.rangedDamage += .04f;
				p.magicDamage += .04f;
				p.minionDamage += .04f;
				p.thrownDamage += .04f;
			} else if (type == 3652) {
				p.statDefense += 2;
			} else if (type == 3653) {
				p.magicCrit += 3;
				p.meleeCrit += 3;
				p.thrownCrit += 3;
				p.rangedCrit += 3;
			} else if (type == 3654) {
				p.statDefense++;
				p.meleeDamage += .03f;
				p.rangedDamage += .03f;
				p.magicDamage += .03f;
				p.minionDamage += .03f;
				p.thrownDamage += .03f;
			} else if (type == 3655) {
				p.meleeDamage += .04f;
				p.rangedDamage += .04f;
				p.magicDamage += .04f;
				p.minionDamage += .04f;
				p.thrownDamage += .04f;
				p.magicCrit += 2;
				p.meleeCrit += 2;
				p.thrownCrit += 2;
				p.rangedCrit += 2;
			} else if (type == 3656) {
				p.statDefense += 2;
				p.meleeSpeed += .05f;
			} else if (type == 3657) {
				p.moveSpeed += .07f;
			} else if (type == 3658) {
				p.statDefense += 3;
				p.moveSpeed += .04f;
			}
			//Debuff无效化
			if (type == 3650) {
				// These are buff immunity flags indexed by buff id. They are set every time this
				// type is processed, whatever the player's health.
				p.buffImmune[33] = true;
				p.buffImmune[36] = true;
				p.buffImmune[30] = true;
				p.buffImmune[20] = true;
				p.buffImmune[32] = true;
				p.buffImmune[31] = true;
				p.buffImmune[35] = true;
				p.buffImmune[23] = true;
				p.buffImmune[22] = true;
				// Thresholds use integer division and the tiers do not stack. For example, with
				// 500 max life the cutoffs are 125, 166 and 250, and at 120 life only the first
				// tier applies.
				if (p.statLife < p.statLifeMax2 / 4) {
					p.meleeCrit += 15;
					p.magicCrit += 15;
					p.rangedCrit += 15;
					p.thrownCrit += 15;
					p.moveSpeed += .2f;
					p.magicDamage += .1f;
					p.meleeDamage += .1f;
					p.minionDamage += .1f;
					p.thrownDamage += .1f;
					p.rangedDamage += .1f;
				} else if (p.statLife < p.statLifeMax2 / 3) {
					p.moveSpeed += .1f;
					p.magicDamage += .1f;
					p.meleeDamage += .1f;
					p.minionDamage += .1f;
					p.thrownDamage += .1f;
					p.rangedDamage += .1f;
				} else if (p.statLife < p.statLifeMax2 / 2) {
					p.magicDamage += .05f;
					p.meleeDamage += .05f;
					p.minionDamage += .05f;
					p.thrownDamage += .05f;
					p.rangedDamage += .05f;
				}
			}
			if (type == 3639) {
				p.lifeRegen += 5;
				p.statDefense += 5;
				p.longInvince = true;
			}
			if (type == 3640) {
				// This compares against half of max life computed in double, so a player with 400
				// max life qualifies at 200 or less.
				if (p.statLife <= p.statLifeMax2 * .5) {
					// A buff is added for a duration of 5 whenever health is at or below the
					// threshold, and the other bonuses follow regardless of health.
					p.AddBuff(62, 5, true);
				}
				p.lifeRegen += 5;
				p.statDefense += 5;
				p.longInvince = true;
			}
			// This uses the same three exclusive, integer-divided health tiers as type 3650, but
			// without the immunity flags.
			if (type == 3634) {
				if (p.statLife < p.statLifeMax2 / 4) {
					p.meleeCrit += 15;
					p.magicCrit += 15;
					p.rangedCrit += 15;
					p.thrownCrit += 15;
					p.moveSpeed += .2f;
					p.magicDamage += .1f;
					p.meleeDamage += .1f;
					p.minionDamage += .1f;
					p.thrownDamage += .1f;
					p.rangedDamage += .1f;
				} else if (p.statLife < p.statLifeMax2 / 3) {
					p.moveSpeed += .1f;
					p.magicDamage += .1f;
					p.meleeDamage += .1f;
					p.minionDamage += .1f;
					p.thrownDamage += .1f;
					p.rangedDamage += .1f;
				} else if (p.statLife < p.statLifeMax2 / 2) {
					p.magicDamage += .05f;
					p.meleeDamage += .05f;
					p.minionDamage += .05f;
					p.thrownDamage += .05f;
					p.rangedDamage += .05f;
				}
			}
			if (type == 3723) {
				// This is an assignment rather than an addition, so it replaces any wing time
				// value set earlier for this player.
				p.wingTimeMax = 100;
			}
		}
    }
}
