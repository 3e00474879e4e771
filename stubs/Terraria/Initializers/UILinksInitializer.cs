// Stand-in for the game's UILinksInitializer: the headless game has no gamepad, so a slider keeps
// its value.
namespace Terraria.Initializers
{
	public static partial class UILinksInitializer
	{
		public static float HandleSliderHorizontalInput(float currentValue, float min, float max, float deadZone, float sensitivity) => currentValue;
	}
}
