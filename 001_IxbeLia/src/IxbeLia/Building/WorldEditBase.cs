/*
 * Writes a multi-tile object straight into the world's tiles. It validates the spot with
 * TileObject.CanPlace and works out frame coordinates from the object's style, alternate and wrap
 * settings. It then sets each cell's active flag, frame and type, and returns the TileObjectData
 * it used, or null when any check fails.
 */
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
		/// xCoord and yCoord come back as the object's top-left cell, or as -1 when the call is
		/// rejected before CanPlace runs.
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

			// Cells within 10 tiles of the world edge are rejected.
			if (!Terraria.WorldGen.InWorld(i, j, 10))
			{
				return null;
			}

			TileObjectData tileData = TileObjectData.GetTileData(tileType, placeStyle);
			bool checkStay = false;
			int? random = ((forcedRandom != -1) ? new int?(forcedRandom) : null);
			// The PlaceAnywhere option is honoured only when netMode is 0, that is, single player.
			bool placeAnywhere = Terraria.Main.netMode == 0 && Placement.PlaceAnywhere;
			if (!TileObject.CanPlace(i, j, tileType, placeStyle, direction, out objectData, checkStay, random, placeAnywhere))
			{
				return null;
			}

			if (forcedRandom != -1)
			{
				objectData.random = forcedRandom;
			}

			ushort placedType = (ushort)objectData.type;
			int frameX = 0;
			int frameY = 0;
			if (tileData.AlternatesCount != 0)
			{
				frameY = tileData.AlternatesCount;
				// An explicit alternate wins; otherwise direction -1 picks alternate 0 and any
				// other direction picks 1.
				int alternates = ((alternate != -1) ? alternate : ((direction == -1) ? 0 : 1));
				tileData = TileObjectData.GetTileData(tileType, placeStyle, alternates);
				objectData.alternate = ((alternate != -1) ? alternate : ((direction == -1) ? 0 : 1));
			}
			else
			{
				tileData = TileObjectData.GetTileData(tileType, placeStyle);
			}

			int placementStyle = tileData.CalculatePlacementStyle(objectData.style, objectData.alternate, objectData.random);
			int styleLine = 0;
			xCoord = objectData.xCoord;
			yCoord = objectData.yCoord;
			// If any cell in the footprint already holds this type, null is returned before
			// anything is written.
			for (int k = 0; k < tileData.Width; k++)
			{
				_ = tileData.CoordinateWidth;
				_ = tileData.CoordinatePadding;
				for (int l = 0; l < tileData.Height; l++)
				{
					if (Terraria.Framing.GetTileSafely(xCoord + k, yCoord + l).active() && Terraria.Framing.GetTileSafely(xCoord + k, yCoord + l).type == placedType)
					{
						return null;
					}
				}
			}

			if (tileData.StyleWrapLimit > 0)
			{
				// With a wrap limit of 36, a line skip of 1 and style 40, styleLine becomes 1 and
				// placementStyle becomes 4.
				styleLine = placementStyle / tileData.StyleWrapLimit * tileData.StyleLineSkip;
				placementStyle %= tileData.StyleWrapLimit;
			}

			if (tileData.StyleHorizontal)
			{
				frameX = tileData.CoordinateFullWidth * placementStyle;
				frameY = tileData.CoordinateFullHeight * styleLine;
			}
			else
			{
				frameX = tileData.CoordinateFullWidth * styleLine;
				frameY = tileData.CoordinateFullHeight * placementStyle;
			}

			for (int m = 0; m < tileData.Width; m++)
			{
				// With CoordinateWidth 16 and padding 2, column 1 starts 18 past frameX; rows step
				// by their own CoordinateHeights entry plus the padding.
				int cellFrameX = frameX + m * (tileData.CoordinateWidth + tileData.CoordinatePadding);
				int cellFrameY = frameY;
				for (int n = 0; n < tileData.Height; n++)
				{
					Tile tile = Terraria.Framing.GetTileSafely(xCoord + m, yCoord + n);
					if (tile.active() && tile.type == placedType)
					{
						return null;
					}

					// Only the active flag, frame and type are written; no neighbour reframing or
					// network message is issued here.
					tile.active(active: true);
					tile.frameX = (short)cellFrameX;
					tile.frameY = (short)cellFrameY;
					tile.type = placedType;
					cellFrameY += tileData.CoordinateHeights[n] + tileData.CoordinatePadding;
				}
			}

			if (Terraria.Main.netMode == 0)
			{
				// The post-placement hook runs only in single player.
				TileObjectData.CallPostPlacementPlayerHook(i, j, objectData.type, objectData.style, direction, objectData.alternate, objectData);
			}

			return tileData;
		}
	}
}
