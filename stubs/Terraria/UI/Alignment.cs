// Stand-in for the game's Alignment: where a drawn thing sits against its position.
using Microsoft.Xna.Framework;

namespace Terraria.UI
{
	public struct Alignment
	{
		public static readonly Alignment Center = new Alignment(0.5f, 0.5f);
		public static readonly Alignment Bottom = new Alignment(0.5f, 1f);
		public readonly Vector2 OffsetMultiplier;

		private Alignment(float x, float y) { OffsetMultiplier = new Vector2(x, y); }
	}
}
