using System.Collections.Generic;
using Terraria;

namespace IxbeLia.Building
{
	/// <summary>The brush's stroke queue, and the packets one stroke sends for the tile it covers.</summary>
	public static class BrushOperations
	{
		/// <summary>One cell of a stroke: where, and which brush (a <see cref="BrushId"/>).</summary>
		public struct BrushData
		{
			public int X;
			public int Y;
			public int BrushType;
		}

		/// <summary>Cells waiting to be sent, oldest first; lock the list to change it.</summary>
		public static readonly List<BrushData> TilesToBrush = new List<BrushData>();

		/// <summary>
		/// Sends the cell's edit with the held item's tile, wall or paint, and counts each packet in
		/// <paramref name="tileCount"/>: 0 tiles and walls, 1 erases, 2 liquids, 3 paint (the forced paint).
		/// </summary>
		public static void SendBrushPackets(BrushData data, int[] tileCount)
		{
			Item held = Main.LocalPlayer.HeldItem;
			int x = data.X, y = data.Y;
			switch (data.BrushType)
			{
				case BrushId.EraseBrush:
					NetMessage.SendData(17, -1, -1, null, 4, x, y);
					NetMessage.SendData(17, -1, -1, null, 2, x, y);
					tileCount[1] += 2;
					break;
				case BrushId.WallBrush:
					if (held.createWall > 0)
					{
						NetMessage.SendData(17, -1, -1, null, 3, x, y, held.createWall);
						tileCount[0]++;
					}
					break;
				case BrushId.LiquidAndDryBrush:
					NetMessage.SendData(48, -1, -1, null, x, y);
					tileCount[2]++;
					break;
				case BrushId.TilePaintBrush:
					NetMessage.SendData(63, -1, -1, null, x, y, Placement.PaintOverride);
					tileCount[3]++;
					break;
				default:
					if (held.createTile >= 0)
					{
						NetMessage.SendData(17, -1, -1, null, 1, x, y, held.createTile, held.placeStyle);
						tileCount[0]++;
					}
					break;
			}
		}
	}
}
