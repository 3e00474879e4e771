// Stand-in for the game's ContentSamples: a sample of each item and NPC by id. The stand-in knows no
// content table, so these hold only what is put in them.
using System.Collections.Generic;

namespace Terraria.ID
{
	public static partial class ContentSamples
	{
		public static Dictionary<int, Item> ItemsByType = new Dictionary<int, Item>();
		public static Dictionary<int, NPC> NpcsByNetId = new Dictionary<int, NPC>();
	}
}
