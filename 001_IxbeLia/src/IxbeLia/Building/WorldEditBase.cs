using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.DataStructures;
using Terraria.ID;
using Terraria.ObjectData;

namespace IxbeLia.Building
{
	public class WorldEditBase
	{
		/// <summary>
		/// Writes frames straight into the world instead of going through WorldGen placement.
		/// Returns null when the object is not custom-placed, lies within 10 tiles of the world
		/// edge, fails CanPlace, or overlaps a cell of the same type.
		/// </summary>
		public static TileObjectData PlaceDirectObject(int i, int j, int tileType, out int xCoord, out int yCoord, out TileObject objectData, int placeStyle = 0, int direction = 1, int alternate = -1, int forcedRandom = -1)
		{
			xCoord = -1;
			yCoord = -1;
			objectData = default(TileObject);
			if (!TileObjectData.CustomPlace(tileType, placeStyle))
			{
				ClientChat.Info(string.Format("PlaceDirectObject was called for a non-tile object. ({0}, {1})", TileID.Search.GetName(tileType), tileType));
				return null;
			}

			if (!Terraria.WorldGen.InWorld(i, j, 10))
			{
				return null;
			}

			TileObjectData tileData = TileObjectData.GetTileData(tileType, placeStyle);
			int num = i;
			int num2 = j;
			int tileType2 = tileType;
			int style = placeStyle;
			int direction2 = direction;
			bool checkStay = false;
			int? random = ((forcedRandom != -1) ? new int?(forcedRandom) : null);
			// PlaceAnywhere applies only in single player.
			bool flag = Terraria.Main.netMode == 0 && Placement.PlaceAnywhere;
			if (!TileObject.CanPlace(num, num2, tileType2, style, direction2, out objectData, checkStay, random, flag))
			{
				return null;
			}

			if (forcedRandom != -1)
			{
				objectData.random = forcedRandom;
			}

			ushort tileType3 = (ushort)objectData.type;
			int num3 = 0;
			int num4 = 0;
			if (tileData.AlternatesCount != 0)
			{
				num4 = tileData.AlternatesCount;
				// When no alternate is given, direction -1 picks 0 and any other direction picks
				// 1.
				int alternates = ((alternate != -1) ? alternate : ((direction == -1) ? 0 : 1));
				tileData = TileObjectData.GetTileData(tileType, placeStyle, alternates);
				objectData.alternate = ((alternate != -1) ? alternate : ((direction == -1) ? 0 : 1));
			}
			else
			{
				tileData = TileObjectData.GetTileData(tileType, placeStyle);
			}

			int num5 = tileData.CalculatePlacementStyle(objectData.style, objectData.alternate, objectData.random);
			int num6 = 0;
			xCoord = objectData.xCoord;
			yCoord = objectData.yCoord;
			// Every covered cell is checked before any is written, so a same-type cell aborts with
			// nothing changed.
			for (int k = 0; k < tileData.Width; k++)
			{
				_ = tileData.CoordinateWidth;
				_ = tileData.CoordinatePadding;
				for (int l = 0; l < tileData.Height; l++)
				{
					if (Terraria.Framing.GetTileSafely(xCoord + k, yCoord + l).active() && Terraria.Framing.GetTileSafely(xCoord + k, yCoord + l).type == tileType3)
					{
						return null;
					}
				}
			}

			if (tileData.StyleWrapLimit > 0)
			{
				num6 = num5 / tileData.StyleWrapLimit * tileData.StyleLineSkip;
				num5 %= tileData.StyleWrapLimit;
			}

			if (tileData.StyleHorizontal)
			{
				num3 = tileData.CoordinateFullWidth * num5;
				num4 = tileData.CoordinateFullHeight * num6;
			}
			else
			{
				num3 = tileData.CoordinateFullWidth * num6;
				num4 = tileData.CoordinateFullHeight * num5;
			}

			for (int m = 0; m < tileData.Width; m++)
			{
				// Each column advances frameX by CoordinateWidth plus padding. For example, 16 + 2
				// = 18 per column.
				int num7 = num3 + m * (tileData.CoordinateWidth + tileData.CoordinatePadding);
				int num8 = num4;
				for (int n = 0; n < tileData.Height; n++)
				{
					Tile tile = Terraria.Framing.GetTileSafely(xCoord + m, yCoord + n);
					if (tile.active() && tile.type == tileType3)
					{
						return null;
					}

					tile.active(active: true);
					tile.frameX = (short)num7;
					tile.frameY = (short)num8;
					tile.type = tileType3;
					// Each row advances by its own height, so uneven rows frame correctly.
					num8 += tileData.CoordinateHeights[n] + tileData.CoordinatePadding;
				}
			}

			// The post-placement hook runs only in single player.
			if (Terraria.Main.netMode == 0)
			{
				TileObjectData.CallPostPlacementPlayerHook(i, j, objectData.type, objectData.style, direction, objectData.alternate, objectData);
			}

			return tileData;
		}
	}
}
