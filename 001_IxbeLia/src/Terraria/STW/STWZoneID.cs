/*
 * Eleven zone values numbered 0 to 10, with None set to -1, so zero is DesertOutpost and not an
 * empty zone.
 */
namespace Terraria.STW
{
	public enum STWZoneID
	{
		None = -1,
		DesertOutpost,
		FossilCave,
		SivaniaForest,
		DeadGreatForest,
		DeadGreatForestBattle,
		FerrousanguisFort,
		FerrousanguisBattleField,
		TutorialTunnel,
		TutorialMountain,
		TutorialFakeBeach,
		IceImpRoom
	}
}
