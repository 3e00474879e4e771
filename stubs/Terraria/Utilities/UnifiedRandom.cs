// Stand-in for the game's UnifiedRandom: the game's seeded random source, here over System.Random.
using System;

namespace Terraria.Utilities
{
	public class UnifiedRandom : Random
	{
		public UnifiedRandom() { }
		public UnifiedRandom(int seed) : base(seed) { }
	}
}
