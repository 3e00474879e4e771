using IxbeLia.Core;

namespace IxbeLia.Movement
{
	/// <summary>The Travel page's ground settings, read by the game's movement code.</summary>
	public static class Travel
	{
		/// <summary>0 normal, 1 none, 2 icy, 3 no friction.</summary>
		[Setting("SurfaceFrictionMode", Remembered = true, Min = 0, Max = 3)] public static int SurfaceFrictionMode;

		/// <summary>0 normal, 1 ignored, 2 always clockwise, 3 always counter-clockwise.</summary>
		[Setting("ConveyerBeltMode", Remembered = true, Min = 0, Max = 3)] public static int ConveyerBeltMode;
	}
}
