// Stand-in for the game's MoonPhase, in the order of Main.moonPhase.
namespace Terraria.Enums
{
	public enum MoonPhase
	{
		Full,
		ThreeQuartersAtLeft,
		HalfAtLeft,
		QuarterAtLeft,
		Empty,
		QuarterAtRight,
		HalfAtRight,
		ThreeQuartersAtRight
	}
}
