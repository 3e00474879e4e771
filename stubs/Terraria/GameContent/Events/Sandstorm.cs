// Stand-in for the game's Sandstorm: its plain weather state.
namespace Terraria.GameContent.Events
{
	public static partial class Sandstorm
	{
		public static float IntendedSeverity;
	}
}
