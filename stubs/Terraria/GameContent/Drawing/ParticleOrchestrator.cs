// Stand-in for the game's ParticleOrchestrator: the particle kinds the client names and the spawn
// requests, which neither draw nor go over the network here.
using Microsoft.Xna.Framework;

namespace Terraria.GameContent.Drawing
{
	public enum ParticleOrchestraType : byte
	{
		ChlorophyteLeafCrystalPassive, ChlorophyteLeafCrystalShot, Excalibur, FlyMeal, HarpyCharm, Keybrand, NightsEdge, PrincessWeapon, RainbowRodHit,
		SilverBulletSparkle, SlapHand, StardustPunch, StellarTune, TerraBlade, TrueExcalibur, TrueNightsEdge, WaffleIron
	}

	public struct ParticleOrchestraSettings
	{
		public Vector2 PositionInWorld;
		public Vector2 MovementVector;
		public int UniqueInfoPiece;
	}

	public static partial class ParticleOrchestrator
	{
		public static void RequestParticleSpawn(bool clientOnly, ParticleOrchestraType type, ParticleOrchestraSettings settings, int? overrideInvokingPlayerIndex = null) { }

		public static void BroadcastOrRequestParticleSpawn(ParticleOrchestraType type, ParticleOrchestraSettings settings) { }
	}
}
