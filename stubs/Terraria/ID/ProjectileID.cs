// Stand-in for the game's ProjectileID: the projectile ids the client uses, with the game's numbers.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class ProjectileID
	{
		public const short QuarterNote = 76;
		public const short TerraBeam = 132;
		public const short LightBeam = 156;
		public const short NightBeam = 157;
		public static readonly short Count = 1124; // one past the Digtoise's 1123 (DigtoiseMapLayer); 1.4.6.2's own count is not known here

		public static readonly IdDictionary Search = IdDictionary.Create<ProjectileID, short>();
	}
}
