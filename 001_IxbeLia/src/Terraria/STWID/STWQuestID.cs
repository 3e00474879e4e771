/*
 * Eight quest values numbered 0 to 7, with None at -1 and Count equal to 8.
 */
namespace Terraria.STWID
{
	public enum STWQuestID
	{
		None = -1,
		MushroomPicking,
		FrozenMirror,
		TempleOfRa,
		MinecartMadness,
		MikisDeliveryService,
		DryadsDistress,
		TutorialTroubles,
		AGhoulishTask,
		Count
	}
}
