// Stand-in for the game's SpriteFrame: one cell of a sprite sheet.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.DataStructures
{
	public struct SpriteFrame
	{
		public readonly byte ColumnCount;
		public readonly byte RowCount;
		public byte CurrentColumn;
		public byte CurrentRow;

		public SpriteFrame(byte columns, byte rows, byte currentColumn, byte currentRow)
		{
			ColumnCount = columns;
			RowCount = rows;
			CurrentColumn = currentColumn;
			CurrentRow = currentRow;
		}

		public Rectangle GetSourceRectangle(Texture2D texture) => texture.Frame(ColumnCount, RowCount, CurrentColumn, CurrentRow);
	}
}
