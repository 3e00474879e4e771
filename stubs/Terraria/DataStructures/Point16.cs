// Stand-in for the game's Point16: a tile position in two shorts.
namespace Terraria.DataStructures
{
	public struct Point16
	{
		public readonly short X;
		public readonly short Y;

		public Point16(int X, int Y)
		{
			this.X = (short)X;
			this.Y = (short)Y;
		}
	}
}
