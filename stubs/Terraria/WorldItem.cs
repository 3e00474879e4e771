// Stand-in for the game's WorldItem: an item lying in the world (the element type of Main.item).
namespace Terraria
{
	public partial class WorldItem : Item
	{
		public int grabDelayTime;
		public int grabDelayPlayer = 255;
		public int playerIndexTheItemIsReservedFor = 255;
	}
}
