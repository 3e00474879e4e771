// Stand-in for the game's ContentSamples: a sample of each item and NPC by id. Initialize fills the
// items at start, one per item id with its defaults; the NPCs hold only what is put in them.
using System.Collections.Generic;

namespace Terraria.ID
{
	public static partial class ContentSamples
	{
		public static Dictionary<int, Item> ItemsByType = new Dictionary<int, Item>();
		public static Dictionary<int, NPC> NpcsByNetId = new Dictionary<int, NPC>();

		public static void Initialize()
		{
			for (int i = 1; i < ItemID.Count; i++)
			{
				Item item = new Item();
				item.SetDefaults(i);
				ItemsByType[i] = item;
			}
		}
	}
}
