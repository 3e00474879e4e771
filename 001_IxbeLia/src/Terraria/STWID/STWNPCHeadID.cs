/*
 * Head icon ids 24 through 36 for added NPCs, with TypeToHeadID mapping an NPC type number (the
 * STWNPCID values) to its head id. Count is 13, the number of ids from 24 through 36.
 */
using Terraria.ID;

namespace Terraria.STWID
{
    public class STWNPCHeadID
	{
		public const short Viking = 24;
		public const short Osono = 25;
		public const short PaulB = 26;
		public const short Idla = 27;
		public const short Jesse = 28;
		public const short Hermit = 29;
		public const short BiomeGoblinForest = 30;
		public const short BiomePortalForest = 31;
		public const short BiomeGoblinTundra = 32;
		public const short BiomePortalTundra = 33;
		public const short BiomeGoblinCrimson = 34;
		public const short BiomePortalCrimson = 35;
		public const short Pat = 36;
		public const short Count = 13;

		public static int TypeToHeadID(int type)
		{
			int result;
			switch (type)
			{
			// The case numbers are STWNPCID constants: 553 (Osono) gives 25, while Idla 554 maps
			// to 27 and PaulB 555 to 26. Any other type gives -1.
			case 548:
				result = 24;
				break;
			case 553:
				result = 25;
				break;
			case 555:
				result = 26;
				break;
			case 554:
				result = 27;
				break;
			case 561:
				result = 28;
				break;
			case 571:
				result = 29;
				break;
			case 575:
				result = 30;
				break;
			case 576:
				result = 31;
				break;
			case 579:
				result = 32;
				break;
			case 580:
				result = 33;
				break;
			case 581:
				result = 34;
				break;
			case 582:
				result = 35;
				break;
			case 587:
				result = 36;
				break;
			default:
				result = -1;
				break;
			}
			return result;
		}
	}
}
