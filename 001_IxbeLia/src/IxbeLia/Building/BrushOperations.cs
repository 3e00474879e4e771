using System;
using System.Collections.Generic;
using IxbeLia.Networking;
using Microsoft.Xna.Framework;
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

		/// <summary>The buckets the liquid brush pours, by liquid (water, lava, honey); with anything else held it dries.</summary>
		private static readonly int[] Buckets = { 206, 207, 1128 };

		/// <summary>
		/// Every update: while a brush is on, holding the left button in the world brushes the cells under
		/// the mouse here at once; on a server they are queued and go out as the packet pace lets them (or
		/// shared out by Multi Paste when it is on).
		/// </summary>
		public static void Update()
		{
			if (Main.netMode != 1)
				lock (TilesToBrush) TilesToBrush.Clear();
			if (Main.gameMenu)
				return;
			if (BrushState.ActiveBrush >= 0 && Main.mouseLeft && !Main.LocalPlayer.mouseInterface && !Main.drawingPlayerChat
				&& !Menu.InputState.TildeTerminal && !Menu.InputState.PlayerInputWritingText())
				foreach (Point cell in BrushState.Cells(Selection.MouseTile))
				{
					var data = new BrushData { X = cell.X, Y = cell.Y, BrushType = BrushState.ActiveBrush };
					if (Brush(data) && Main.netMode == 1)
						lock (TilesToBrush) TilesToBrush.Add(data);
				}
			if (Main.netMode != 1 || TilesToBrush.Count == 0 || PacketPacing.HandlingPackets || MultiClient.MultiPaste.TryStartBrush())
				return;
			int[] tileCount = new int[4];
			lock (TilesToBrush)
				while (TilesToBrush.Count > 0 && PacketPacing.QueuedPackets == 0)
				{
					SendBrushPackets(TilesToBrush[0], tileCount);
					TilesToBrush.RemoveAt(0);
				}
		}

		/// <summary>Brushes the cell in the world held here; false where it already is as the brush leaves it.</summary>
		private static bool Brush(BrushData data)
		{
			if (!WorldGen.InWorld(data.X, data.Y))
				return false;
			Tile tile = Main.tile[data.X, data.Y] ?? (Main.tile[data.X, data.Y] = new Tile());
			Item held = Main.LocalPlayer.HeldItem;
			switch (data.BrushType)
			{
				case BrushId.EraseBrush:
					if (!tile.active() && tile.wall == 0)
						return false;
					tile.ClearTile();
					tile.wall = 0;
					break;
				case BrushId.WallBrush:
					if (held.createWall <= 0 || tile.wall == held.createWall)
						return false;
					tile.wall = (ushort)held.createWall;
					break;
				case BrushId.LiquidAndDryBrush:
					int liquid = Array.IndexOf(Buckets, held.type);
					byte amount = (byte)(liquid < 0 ? 0 : 255);
					if (tile.liquid == amount && (liquid < 0 || tile.liquidType() == liquid))
						return false;
					tile.liquid = amount;
					tile.liquidType(Math.Max(0, liquid));
					break;
				case BrushId.TilePaintBrush:
					if (!tile.active() || tile.color() == Placement.PaintOverride)
						return false;
					tile.color(Placement.PaintOverride);
					break;
				default:
					if (held.createTile < 0 || tile.active())
						return false;
					tile.active(true);
					tile.type = (ushort)held.createTile;
					WorldGen.SquareTileFrame(data.X, data.Y);
					break;
			}
			return true;
		}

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
