// Stand-in for the game's Chest: a container's slots (also the player's banks).
namespace Terraria
{
	public partial class Chest
	{
		public const int maxItems = 40;

		public Item[] item = new Item[maxItems];
		public int x;
		public int y;
		public string name = "";
		public bool bankChest;

		public Chest(bool bank = false)
		{
			bankChest = bank;
			for (int i = 0; i < item.Length; i++)
				item[i] = new Item();
		}
	}
}
