// Stand-in for the game's Tile: plain state.
namespace Terraria
{
	public partial class Tile
	{
		public ushort type;
		public ushort wall;
		public byte liquid;
	}
}
