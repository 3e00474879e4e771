/*
 * Type numbers for added NPCs, 547 through 587, plus Angler at 369, together with per-type
 * behaviour tables. Sets builds local arrays through a factory sized 588, one past the highest id
 * here, so each constant indexes in range. InitializeSets writes the same values straight into the
 * shared NPCID.Sets arrays using raw type numbers, so those writes must be kept in step with the
 * constants and the local tables by hand. The seven listed NPCs share every value except a shorter
 * danger range for two of them.
 */
using Terraria.ID;

namespace Terraria.STWID
{
	public class STWNPCID
	{
		public const short Angler = 369;
		public const short MushroomSlime = 547;
		public const short Viking = 548;
		public const short FrozenMerchant = 549;
		public const short IceImp = 550;
		public const short FreezingSphere = 551;
		public const short UpsetNimbus = 552;
		public const short Osono = 553;
		public const short Idla = 554;
		public const short PaulB = 555;
		public const short FerrousMeleeMale = 556;
		public const short BoundDryad = 557;
		public const short CorruptDevote = 558;
		public const short CorruptArcher = 559;
		public const short CorruptMage = 560;
		public const short Jesse = 561;
		public const short SoldierAndDummy = 562;
		public const short SoldierDrinking1 = 563;
		public const short SoldierDrinking2 = 564;
		public const short SoldierEating = 565;
		public const short SoldierGuard = 566;
		public const short SoldierSleeping = 567;
		public const short SoldierTrainingLeft = 568;
		public const short SoldierTrainingRight = 569;
		public const short GuardDogSitting = 570;
		public const short OldHermit = 571;
		public const short Observer = 572;
		public const short ObserverShield = 573;
		public const short ObserverSpawn = 574;
		public const short BiomeGoblinForest = 575;
		public const short BiomePortalForest = 576;
		public const short Ghoul = 577;
		public const short GhoulNest = 578;
		public const short BiomeGoblinTundra = 579;
		public const short BiomePortalTundra = 580;
		public const short BiomeGoblinCrimson = 581;
		public const short BiomePortalCrimson = 582;
		public const short IceBatEyes = 583;
		public const short FreezingGirl = 584;
		public const short IceNymph = 585;
		public const short VikingWithRoast = 586;
		public const short Pat = 587;
		/// <summary>
		/// 41 is the number of types from 547 through 587.
		/// </summary>
		public const short Count = 41;

		public static class Sets
		{
			/// <summary>
			/// Arrays from this factory have 588 entries, so index 587 (Pat) is the last valid one.
			/// </summary>
			public static SetFactory Factory = new SetFactory(588);

			/// <summary>
			/// This set is built from NPCID's factory rather than the local one, so its length
			/// follows NPCID.Sets, not 588; only FreezingSphere is set true.
			/// </summary>
			public static bool[] ProjectileNPC = NPCID.Sets.Factory.CreateBoolSet(new int[]
			{
				STWNPCID.FreezingSphere
			});

			/// <summary>
			/// CreateIntSet takes a default and then id/value pairs: here each listed type gets 115
			/// and every other type gets 0.
			/// </summary>
			public static int[] FaceEmote = Factory.CreateIntSet(0, new int[]
			{
				STWNPCID.Viking, 
				115, 
				STWNPCID.Osono, 
				115, 
				STWNPCID.Idla, 
				115, 
				STWNPCID.PaulB, 
				115, 
				STWNPCID.FerrousMeleeMale, 
				115, 
				STWNPCID.Jesse, 
				115, 
				STWNPCID.OldHermit, 
				115
			});

			public static int[] ExtraFramesCount = Factory.CreateIntSet(0, new int[]
			{
				STWNPCID.Viking, 
				9, 
				STWNPCID.Osono, 
				9, 
				STWNPCID.Idla, 
				9, 
				STWNPCID.PaulB, 
				9, 
				STWNPCID.FerrousMeleeMale, 
				9, 
				STWNPCID.Jesse, 
				9, 
				STWNPCID.OldHermit, 
				9
			});

			public static int[] AttackFrameCount = Factory.CreateIntSet(0, new int[]
			{
				STWNPCID.Viking, 
				4, 
				STWNPCID.Osono, 
				4, 
				STWNPCID.Idla, 
				4, 
				STWNPCID.PaulB, 
				4, 
				STWNPCID.FerrousMeleeMale, 
				4, 
				STWNPCID.Jesse, 
				4, 
				STWNPCID.OldHermit, 
				4
			});

			/// <summary>
			/// Unlisted types default to -1; Osono and OldHermit get 50 and the other five get 60.
			/// </summary>
			public static int[] DangerDetectRange = Factory.CreateIntSet(-1, new int[]
			{
				STWNPCID.Viking, 
				60, 
				STWNPCID.Osono, 
				50, 
				STWNPCID.Idla, 
				60, 
				STWNPCID.PaulB, 
				60, 
				STWNPCID.FerrousMeleeMale, 
				60, 
				STWNPCID.Jesse, 
				60, 
				STWNPCID.OldHermit, 
				50
			});

			/// <summary>
			/// Unlisted types default to -1; all seven listed types get 15.
			/// </summary>
			public static int[] AttackTime = Factory.CreateIntSet(-1, new int[]
			{
				STWNPCID.Viking, 
				15, 
				STWNPCID.Osono, 
				15, 
				STWNPCID.Idla, 
				15, 
				STWNPCID.PaulB, 
				15, 
				STWNPCID.FerrousMeleeMale, 
				15, 
				STWNPCID.Jesse, 
				15, 
				STWNPCID.OldHermit, 
				15
			});

			/// <summary>
			/// The default is 1, equal to each listed value, so every type in this table reads 1.
			/// </summary>
			public static int[] AttackAverageChance = Factory.CreateIntSet(1, new int[]
			{
				STWNPCID.Viking, 
				1, 
				STWNPCID.Osono, 
				1, 
				STWNPCID.Idla, 
				1, 
				STWNPCID.PaulB, 
				1, 
				STWNPCID.FerrousMeleeMale, 
				1, 
				STWNPCID.Jesse, 
				1, 
				STWNPCID.OldHermit, 
				1
			});

			/// <summary>
			/// Unlisted types default to -1; the seven listed types get 3.
			/// </summary>
			public static int[] AttackType = Factory.CreateIntSet(-1, new int[]
			{
				STWNPCID.Viking, 
				3, 
				STWNPCID.Osono, 
				3, 
				STWNPCID.Idla, 
				3, 
				STWNPCID.PaulB, 
				3, 
				STWNPCID.FerrousMeleeMale, 
				3, 
				STWNPCID.Jesse, 
				3, 
				STWNPCID.OldHermit, 
				3
			});

			/// <summary>
			/// Each helper writes a different NPCID.Sets array, so their order does not matter;
			/// those arrays must exist and reach index 571 before this runs.
			/// </summary>
			public static void InitializeSets()
			{
				Sets.InitializeAttackAverageChanceSet();
				Sets.InitializeAttackFrameCountSet();
				Sets.InitializeAttackTimeSet();
				Sets.InitializeAttackTypeSet();
				Sets.InitializeDangerDetectRangeSet();
				Sets.InitializeExtraFramesCountSet();
				Sets.InitializeFaceEmoteSet();
				Sets.InitializeProjectileNPCSet();
			}

			private static void InitializeProjectileNPCSet()
			{
				// 551 is FreezingSphere.
				NPCID.Sets.ProjectileNPC[551] = true;
			}

			private static void InitializeFaceEmoteSet()
			{
				// The raw numbers are STWNPCID constants: 548 Viking, 553 Osono, 554 Idla, 555
				// PaulB, 556 FerrousMeleeMale, 561 Jesse and 571 OldHermit; the same list recurs
				// in each helper below.
				NPCID.Sets.FaceEmote[548] = 115;
				NPCID.Sets.FaceEmote[553] = 115;
				NPCID.Sets.FaceEmote[554] = 115;
				NPCID.Sets.FaceEmote[555] = 115;
				NPCID.Sets.FaceEmote[556] = 115;
				NPCID.Sets.FaceEmote[561] = 115;
				NPCID.Sets.FaceEmote[571] = 115;
			}

			private static void InitializeExtraFramesCountSet()
			{
				NPCID.Sets.ExtraFramesCount[548] = 9;
				NPCID.Sets.ExtraFramesCount[553] = 9;
				NPCID.Sets.ExtraFramesCount[554] = 9;
				NPCID.Sets.ExtraFramesCount[555] = 9;
				NPCID.Sets.ExtraFramesCount[556] = 9;
				NPCID.Sets.ExtraFramesCount[561] = 9;
				NPCID.Sets.ExtraFramesCount[571] = 9;
			}

			private static void InitializeAttackFrameCountSet()
			{
				NPCID.Sets.AttackFrameCount[548] = 4;
				NPCID.Sets.AttackFrameCount[553] = 4;
				NPCID.Sets.AttackFrameCount[554] = 4;
				NPCID.Sets.AttackFrameCount[555] = 4;
				NPCID.Sets.AttackFrameCount[556] = 4;
				NPCID.Sets.AttackFrameCount[561] = 4;
				NPCID.Sets.AttackFrameCount[571] = 4;
			}

			private static void InitializeDangerDetectRangeSet()
			{
				// These values match the local DangerDetectRange table: 50 for Osono (553) and
				// OldHermit (571), 60 for the rest.
				NPCID.Sets.DangerDetectRange[548] = 60;
				NPCID.Sets.DangerDetectRange[553] = 50;
				NPCID.Sets.DangerDetectRange[554] = 60;
				NPCID.Sets.DangerDetectRange[555] = 60;
				NPCID.Sets.DangerDetectRange[556] = 60;
				NPCID.Sets.DangerDetectRange[561] = 60;
				NPCID.Sets.DangerDetectRange[571] = 50;
			}

			private static void InitializeAttackTimeSet()
			{
				NPCID.Sets.AttackTime[548] = 15;
				NPCID.Sets.AttackTime[553] = 15;
				NPCID.Sets.AttackTime[554] = 15;
				NPCID.Sets.AttackTime[555] = 15;
				NPCID.Sets.AttackTime[556] = 15;
				NPCID.Sets.AttackTime[561] = 15;
				NPCID.Sets.AttackTime[571] = 15;
			}

			private static void InitializeAttackAverageChanceSet()
			{
				NPCID.Sets.AttackAverageChance[548] = 1;
				NPCID.Sets.AttackAverageChance[553] = 1;
				NPCID.Sets.AttackAverageChance[554] = 1;
				NPCID.Sets.AttackAverageChance[555] = 1;
				NPCID.Sets.AttackAverageChance[556] = 1;
				NPCID.Sets.AttackAverageChance[561] = 1;
				NPCID.Sets.AttackAverageChance[571] = 1;
			}

			private static void InitializeAttackTypeSet()
			{
				NPCID.Sets.AttackType[548] = 3;
				NPCID.Sets.AttackType[553] = 3;
				NPCID.Sets.AttackType[554] = 3;
				NPCID.Sets.AttackType[555] = 3;
				NPCID.Sets.AttackType[556] = 3;
				NPCID.Sets.AttackType[561] = 3;
				NPCID.Sets.AttackType[571] = 3;
			}
		}
	}
}
