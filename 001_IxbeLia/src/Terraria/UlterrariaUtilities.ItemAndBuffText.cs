/*
 * Supplies English display text for item types and buffs. LangItemName returns names for types
 * 3602 to 3706 and falls back to Main.itemName for any other type. LangItemTooltip1 and
 * LangItemTooltip2 return the first and second tooltip lines, with an empty string meaning that
 * line is absent. The second-line text for the rings reads Main.npc, so it can change with world
 * state between calls. BuffNamesAndTips writes into Main.buffName and Main.buffTip, so it has to
 * run after those arrays are allocated and before that buff text is displayed.
 */
using System.Linq;
using System.Windows.Forms;
using Terraria.GameContent;
using Terraria.GameContent.Achievements;
using Terraria.GameContent.UI.States;
using Terraria.Graphics.Capture;
using Terraria.Graphics.Effects;
using Terraria.Graphics.Shaders;
using Terraria.Graphics;
using Terraria.ID;
using Terraria.IO;
using Terraria.Net.Sockets;
using Terraria.Social;
using Terraria.Utilities;
using Terraria.Net;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;


namespace Terraria
{
	class UlterrariaUtilities
    {
		/// <summary>
		/// Returns a hard-coded name for types 3602 through 3706. For example, 3630 gives
		/// "Pharaoh's Serpent", while 3707 reaches the default and reads Main.itemName[3707].
		/// </summary>
		public static string LangItemName(int type)
		{
			switch (type)
			{
				case 3602: return "Blood Rend";
				case 3603: return "True Blood Rend";
				case 3604: return "Demoshark";
				case 3605: return "Crimshark";
				case 3606: return "Frostflamethrower";
				case 3607: return "Fire Bolt";
				case 3608: return "Frostflame";
				case 3609: return "Infamous Mask";
				case 3610: return "Bumshroom Staff";
				case 3611: return "Cursed Expulsor";
				case 3612: return "Ichor Gatlor";
				case 3613: return "Crystalline Rifle";
				case 3614: return "Equirifle";
				case 3615: return "Equirifle";
				case 3616: return "Cluster Blood";
				case 3617: return "Treasure Bag";
				case 3618: return "Shield of Infamy";
				case 3619: return "Mysterious Tentacle";
				case 3620: return "Sticky Diode";
				case 3621: return "Desert Sword";
				case 3622: return "Low Quality Millstone";
				case 3623: return "Pressurized Millstone";
				case 3624: return "Lihzahrd Millstone";
				case 3625: return "Luminite Millstone";
				case 3626: return "Underworld Chest";
				case 3627: return "Desert Chest";
				case 3628: return "Underworld Key";
				case 3629: return "Desert Key";
				case 3630: return "Pharaoh's Serpent";
				case 3631: return "Desert Eagle";
				case 3632: return "Desert Sun";
				case 3633: return "Bandage Staff";
				case 3634: return "Eye of Horus";
				case 3635: return "Blazing Gale";
				case 3636: return "Mortarus";
				case 3637: return "Seven Sins";
				case 3638: return "Devil Staff";
				case 3639: return "Phoenix Feather";
				case 3640: return "Froenix Feather";
				case 3641: return "Paper";
				case 3642: return "Fan of Cards";
				case 3643: return "Royal Flush";
				case 3644: return "Blackjack";
				case 3645: return "Full House";
				case 3646: return "Magic Pen";
				case 3647: return "Flame Rocket";
				case 3648: return "Stop Gun";
				case 3649: return "Stop Sign";
				case 3650: return "Bulwark of Anubis";
				case 3651: return "Copper Ring";
				case 3652: return "Tin Ring";
				case 3653: return "Iron Ring";
				case 3654: return "Lead Ring";
				case 3655: return "Silver Ring";
				case 3656: return "Tungsten Ring";
				case 3657: return "Gold Ring";
				case 3658: return "Platinum Ring";
				case 3659: return "Cursed Parchment";
				case 3660: return "Destroyer Ordinance Unit";
				case 3661: return "Philosopher's Heart";
				case 3662: return "Philosopher's Star";
				case 3663: return "Philosopher's Core";
				case 3664: return "Prime's Fury";
				case 3665: return "Cortex Gel Canister";
				case 3666: return "Throwing Starfish";
				case 3667: return "Tesla Stave";
				case 3668: return "Bloodlust Arrow";
				case 3669: return "Living Wood Mask";
				case 3670: return "Living Wood Breastplate";
				case 3671: return "Living Wood Stumps";
				case 3672: return "Icy Helmet";
				case 3673: return "Icy Chestplate";
				case 3674: return "Icy Boots";
				case 3675: return "Bat Hat";
				case 3676: return "Bat Suit";
				case 3677: return "Bat Pantaloons";
				case 3678: return "Skeletor Skull";
				case 3679: return "Skeletor Ribs";
				case 3680: return "Skeletor Femurs";
				case 3681: return "Impsteel Crest";
				case 3682: return "Impsteel Chainmail";
				case 3683: return "Impsteel Leggings";
				case 3684: return "Corruptor Headpiece";
				case 3685: return "Corruptor Plate";
				case 3686: return "Corruptor Leggings";
				case 3687: return "Herpling Headpiece";
				case 3688: return "Herpling Plate";
				case 3689: return "Herpling Leggings";
				case 3690: return "Prime Skeletor Skull";
				case 3691: return "Prime Skeletor Ribs";
				case 3692: return "Prime Skeletor Femurs";
				case 3693: return "Unicorn Hornpiece";
				case 3694: return "Unicorn Coat";
				case 3695: return "Unicorn Hooves";
				case 3696: return "Necromancer Hood";
				case 3697: return "Necromancer Robe";
				case 3698: return "Necromancer Garment";
				case 3699: return "Santank Mask";
				case 3700: return "Santank Plate";
				case 3701: return "Santank Tracks";
				case 3702: return "Fishron Maw";
				case 3703: return "Fishron Scalemail";
				case 3704: return "Fishron Leggings";
				case 3705: return "Stormstalk";
				case 3706: return "Stormstalk Seeds";
				// This is the only branch that touches an array, so it is the only way this method
				// can throw. A negative type, or one at or past Main.itemName.Length, raises
				// IndexOutOfRangeException.
				default: return Main.itemName[type];
			}
		}

		/// <summary>
		/// Returns the first tooltip line for a type, or "" when the type has no case. For example,
		/// 3602 has a name in LangItemName but no case here, so it gets "". No array is read, so
		/// any int, including a negative one, is accepted.
		/// </summary>
		public static string LangItemTooltip1(int type)
		{

			switch (type)
			{
				case 3604:
					return "40% chance to not consume ammo";
				case 3605:
					return "40% chance to not consume ammo";
				case 3606:
					return "'Makes perfect sense'";
				case 3607:
					return "Cast a bolt that explodes into 16 of bolts.";
				case 3608:
					return "'Colder than the Arctic breeze'";
				case 3609:
					return "Summons the Mask of Infamy";
				case 3618:
					return "'The rage of the mask is infused in here...'";
				// The stacked labels share one return, so all four types from 3622 to 3625 show
				// the same line. Splitting them means giving each label its own return.
				case 3622:
				case 3623:
				case 3624:
				case 3625:
					return "'Reduces the price of reforging'";
				case 3628:
					return "Unlocks an Underworld Chest in the dungeon";
				case 3629:
					return "Unlocks a Desert Chest in the dungeon";
				case 3630:
					return "'Stay back!'";
				case 3647:
					return "Medium explosion. Will not destroy tiles.";
				case 3648:
					return "'Stop right there, criminal scum!'";
				case 3650:
					return "'A shield for a God! Kind of...'";
				// The eight types from 3651 to 3658 share this fixed first line. Their second
				// line, in LangItemTooltip2, is the only tooltip text here that depends on live
				// game state.
				case 3651:
				case 3652:
				case 3653:
				case 3654:
				case 3655:
				case 3656:
				case 3657:
				case 3658:
					return "A beautiful ring.";
				case 3659:
					return "Protection at a cost.";
				case 3660:
					return "Increased summon damage depending on health";
				case 3664:
					return "Press 'F' to summon Prime's Fury";
				case 3665:
					return "Infinite Gel Ammo";
				case 3667:
					return "'Back from the dead!'";
				case 3669:
					return "Increased Minion Damage by 4%";
				case 3672:
					return "Increased Minion Damage by 4%";
				case 3674:
					return "Normal movement on ice";
				case 3675:
					return "Increased Minion Damage by 8%";
				case 3676:
					return "Increased maximum number of minions by 1";
				case 3677:
					return "Increased Jump Height";
				case 3678:
					return "Increased Minion Damage by 5%";
				case 3679:
					return "Increased maximum number of minions by 1";
				case 3680:
					return "Increased maximum number of minions by 1";
				case 3681:
					return "Increased Minion Damage by 8%";
				case 3682:
					return "Increased maximum number of minions by 1";
				case 3683:
					return "Increased Minion Damage by 7%";
				// These pairs share text: 3684 and 3687 get 11%, 3685 and 3688 get two minions,
				// and 3686 and 3689 get 8%. LangItemTooltip2 pairs 3686 with 3689 again.
				case 3684:
				case 3687:
					return "Increased Minion Damage by 11%";
				case 3685:
				case 3688:
					return "Increased maximum number of minions by 2";
				case 3686:
				case 3689:
					return "Increased Minion Damage by 8%";
				case 3690:
					return "Increased maximum number of minions by 1";
				case 3691:
					return "Increased maximum number of minions by 1";
				case 3692:
					return "Increased movement speed by 12%";
				case 3693:
					return "Increased Minion Damage by 5%";
				case 3694:
					return "Increased movement speed by 10%";
				case 3695:
					return "Increased movement speed by 15%";
				case 3696:
					return "Increased Minion Damage by 9%";
				case 3697:
					return "Increased movement speed by 10%";
				case 3698:
					return "Increased movement speed by 10%";
				case 3699:
					return "Increased Minion Damage by 10%";
				case 3700:
					return "Increased movement speed by 11%";
				case 3701:
					return "Increased movement speed by 15%";
				case 3702:
					return "Increased Minion Damage by 23%";
				case 3703:
					return "Increased Minion Damage by 22%";
				case 3704:
					return "Increased movement speed by 15%";
				// Types from 3707 upward have tooltip text here but no case in LangItemName. Their
				// names therefore come from Main.itemName.
				case 3707:
					return "Reduces movement speed by 50%";
				case 3708:
					return "Movement speed increases your damage";
				case 3709:
					return "Immunity to On Fire! and Cursed Inferno";
				case 3710:
					return "You shrink enemies the first time you hit them";
				case 3711:
					return "Increase armor penetration";
				case 3712:
					return "Summons the High Tide";
				case 3714:
					return "Causes overgrowth";
				// Three non-adjacent types, 3718, 3721 and 3739, share one line. Types between
				// them, such as 3719, fall through to "".
				case 3718:
				case 3721:
				case 3739:
					return "Drops from highly prefixed enemies";
				case 3720:
					return "The essence of mischievous creatures";
				case 3722:
					return "Increases view range when held";
				case 3723:
					return "Allows flight and slow fall";
				case 3751:
					return "'The paint is coming off'";
				case 3752:
					return "'The axe head is... not sharp'";
			}
			// Reached for every type without a case above, so unknown input produces no tooltip
			// instead of an error.
			return "";
		}


		/// <summary>
		/// Returns the second tooltip line, or "" when there is none. Checked case by case, every
		/// type given a second line here also has a first line in LangItemTooltip1. A caller that
		/// shows the second line only under a non-empty first line therefore loses nothing.
		/// </summary>
		public static string LangItemTooltip2(int type)
		{
			
			switch (type)
			{
				case 3604:
					return "'Totally awesome!'";
				case 3605:
					return "'Totally awesome!'";
				case 3648:
					return "Our jokes never die.";
				case 3651:
				case 3652:
				case 3653:
				case 3654:
				case 3655:
				case 3656:
				case 3657:
				case 3658:
					// Walks every slot of Main.npc and stops at the first active NPC whose type is
					// 18. The cost grows with Main.npc.Length on each call, and the result is
					// recomputed every time instead of stored. As a result, the ring tooltip flips
					// as soon as such an NPC becomes active or inactive.
					for (int i = 0; i < Main.npc.Length; i++)
					{
						// The active test comes first, so a reused slot still holding type 18 from
						// a dead NPC does not count.
						if (Main.npc[i].active && Main.npc[i].type == 18)
						{
							return "The nurse said no.";	
						}
					}
					// With no active type-18 NPC, the rings have no second line. The method
					// returns here directly, without reaching the shared return after the switch.
					return "";
				case 3664:
					return "Increases Damage, but reduces defense";
				case 3686:
				case 3689:
					return "Increased movement speed by 10%";
				case 3693:
				case 3694:
				case 3695:
				case 3696:
				case 3697:
				case 3698:
				case 3699:
				case 3700:
				case 3701:
				// Ten types share this line, including 3704. The types 3702 and 3703, which fall
				// between them, get the two-minion line below.
				case 3704:
					return "Increased maximum number of minions by 1";
				case 3702:
				case 3703:
					return "Increased maximum number of minions by 2";
				case 3707:
					return "Increases damage by 50%";
				case 3709:
					return "'You're blue now.'";
				case 3710:
					return "Only applies to Melee";
				
			}
			// Reached for every type not matched above, including negative ids. Like the
			// first-line method, it never reads an item array.
			return "";
		}

		/// <summary>
		/// Overwrites the name and tip for the fixed buff ids 191 through 198. Both arrays need at
		/// least 199 entries, or the first out-of-range write throws and leaves later ids unset.
		/// Each call writes the same constants, so repeating it leaves the same result. Anything
		/// else that writes these indices afterwards replaces this text.
		/// </summary>
		public static void BuffNamesAndTips()
		{
			// Buff 191 uses the same name as item 3659. Its tip drops the trailing period that the
			// item's first tooltip line has.
			Main.buffName[191] = "Cursed Parchment";
			Main.buffTip[191] = "Protection at a cost";
			// Buff 192 uses the same name as item 3664. Its tip restates that item's second line:
			// more damage, less defense.
			Main.buffName[192] = "Prime's Fury";
			Main.buffTip[192] = "Greatly lowered defense, greatly increased damage";
			Main.buffName[193] = "Patella Pace";
			Main.buffTip[193] = "Greatly increased movement speed";
			Main.buffName[194] = "Static Charge";
			Main.buffTip[194] = "You feel the power inside of you";
			// Buff 195's tip says the same thing as item 3708's first line, that speed raises
			// damage.
			Main.buffName[195] = "Enchanted Storm";
			Main.buffTip[195] = "Your speed increases your weapon damage";
			Main.buffName[196] = "Coolant";
			Main.buffTip[196] = "Freezing to the touch";
			// Buff 197 describes the same first-hit shrink as item 3710, but without the
			// melee-only limit that 3710's second line adds.
			Main.buffName[197] = "Shrink";
			Main.buffTip[197] = "When you attack an enemy, the first time shrinks them.";
			// Buff 198, the last id written, matches item 3711's armor penetration line. A new
			// entry here needs an index inside both arrays.
			Main.buffName[198] = "Breaking";
			Main.buffTip[198] = "Increases armor penetration.";
		}
	}
}
