/*
 * Helpers for drawing and updating tiles. The first sets one cull flag per neighbour by comparing
 * each of the eight neighbours' invisibleBlock state with the centre tile's. The second checks the
 * tile above a vine at (i, j) in Main.tile: it retypes the vine to suit that tile, removes it, or
 * leaves it.
 */
using Terraria.ID;

namespace Terraria
{
	public partial class WorldGen
	{
		/// <summary>
		/// A flag is true only when that neighbour is non-null and its invisibleBlock state differs
		/// from the centre's. For example, a visible centre under an invisible top sets CullTop; a
		/// null neighbour never culls.
		/// </summary>
		public static WorldGen.TileMergeCullCache GetTileMergeCulling(Tile tileCache, Tile tileTopCache, Tile tileBottomCache, Tile tileLeftCache, Tile tileRightCache, Tile tileBottomLeftCache, Tile tileBottomRightCache, Tile tileTopLeftCache, Tile tileTopRightCache)
		{
			if (Main.ShouldShowInvisibleBlocksAndWalls())
			{
				// While invisible blocks are being shown, every flag stays false, so no side is
				// culled.
				return default(WorldGen.TileMergeCullCache);
			}
			bool invisibleBlock = tileCache.invisibleBlock();
			return new WorldGen.TileMergeCullCache
			{
				CullTop = (tileTopCache != null && tileTopCache.invisibleBlock() != invisibleBlock),
				CullBottom = (tileBottomCache != null && tileBottomCache.invisibleBlock() != invisibleBlock),
				CullLeft = (tileLeftCache != null && tileLeftCache.invisibleBlock() != invisibleBlock),
				CullRight = (tileRightCache != null && tileRightCache.invisibleBlock() != invisibleBlock),
				CullTopLeft = (tileTopLeftCache != null && tileTopLeftCache.invisibleBlock() != invisibleBlock),
				CullTopRight = (tileTopRightCache != null && tileTopRightCache.invisibleBlock() != invisibleBlock),
				CullBottomLeft = (tileBottomLeftCache != null && tileBottomLeftCache.invisibleBlock() != invisibleBlock),
				CullBottomRight = (tileBottomRightCache != null && tileBottomRightCache.invisibleBlock() != invisibleBlock)
			};
		}

		/// <summary>
		/// Returns true when the vine may stay as it is. Returns false when it was retyped and
		/// reframed or killed, so the caller should not go on handling it.
		/// </summary>
		private static bool CheckVines(int i, int j, int type, Tile tileCache)
		{
			Tile tile = Main.tile[i, j - 1];
			// A missing tile above is treated as support.
			if (tile == null)
			{
				return true;
			}
			int aboveType = -1;
			// Only an active tile without a bottom slope counts as support; otherwise aboveType
			// stays -1, which is marked unsupported further down.
			if (tile.nactive() && !tile.bottomSlope())
			{
				aboveType = tile.type;
			}
			// A vine hanging from the same type continues the chain and needs no other check.
			if (type == aboveType)
			{
				return true;
			}
			bool underJungle = false;
			bool underHallow = false;
			bool underCorruption = false;
			if (aboveType == 60 || aboveType == TileID.LihzahrdBrick || aboveType == 62)
			{
				underJungle = true;
			}
			if (aboveType == 109 || aboveType == 492 || aboveType == 115)
			{
				underHallow = true;
			}
			if (aboveType == 23 || aboveType == 661 || aboveType == 636)
			{
				underCorruption = true;
			}
			bool underCrimson = false;
			bool underGrass = false;
			if (aboveType == 199 || aboveType == 662 || aboveType == 205)
			{
				underCrimson = true;
			}
			if (aboveType == 2 || aboveType == 477 || aboveType == 52)
			{
				underGrass = true;
			}
			bool underFlowerVine = aboveType == 382;
			bool underMushroom = aboveType == 70 || aboveType == 528;
			bool underAsh = aboveType == 633 || aboveType == 638;
			ushort newVineType = 0;
			if (underAsh)
			{
				newVineType = 638;
			}
			if (underMushroom)
			{
				newVineType = 528;
			}
			if (underHallow)
			{
				newVineType = 115;
			}
			if (underJungle)
			{
				newVineType = 62;
			}
			if (underCorruption)
			{
				newVineType = 636;
			}
			if (underCrimson)
			{
				newVineType = 205;
			}
			// A 382 vine under the grass group keeps its type rather than becoming 52.
			if (underGrass && type != 382)
			{
				newVineType = 52;
			}
			if (underFlowerVine)
			{
				newVineType = 382;
			}
			// Retypes in place and reframes the area; for example, a 52 vine under aboveType 60
			// becomes 62.
			if (newVineType != 0 && newVineType != type)
			{
				tileCache.type = newVineType;
				WorldGen.SquareTileFrame(i, j, true);
				return false;
			}
			// This is reached when no retype applies. For example, a 115 vine under 384 gets
			// newVineType 0, and 384 is not allowed for 115, so it is killed.
			bool unsupported = false;
			if (aboveType == -1)
			{
				unsupported = true;
			}
			if ((type == 52 || type == 382) && aboveType != 2 && aboveType != 477 && aboveType != 192)
			{
				unsupported = true;
			}
			if (type == 62 && aboveType != 60 && aboveType != 384 && aboveType != 226)
			{
				unsupported = true;
			}
			if (type == 115 && aboveType != 109 && aboveType != 492)
			{
				unsupported = true;
			}
			if (type == 528 && aboveType != 70)
			{
				unsupported = true;
			}
			if (type == 636 && aboveType != 23 && aboveType != 661)
			{
				unsupported = true;
			}
			if (type == 205 && aboveType != 199 && aboveType != 662)
			{
				unsupported = true;
			}
			if (type == 638 && aboveType != 633)
			{
				unsupported = true;
			}
			if (unsupported)
			{
				WorldGen.KillTile(i, j, false, false, false);
				return false;
			}
			return true;
		}
	}
}
