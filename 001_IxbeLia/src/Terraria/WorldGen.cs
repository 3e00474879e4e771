namespace Terraria
{
	public partial class WorldGen
	{
		public static WorldGen.TileMergeCullCache GetTileMergeCulling(Tile tileCache, Tile tileTopCache, Tile tileBottomCache, Tile tileLeftCache, Tile tileRightCache, Tile tileBottomLeftCache, Tile tileBottomRightCache, Tile tileTopLeftCache, Tile tileTopRightCache)
		{
			if (Main.ShouldShowInvisibleBlocksAndWalls())
			{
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

		private static bool CheckVines(int i, int j, int type, Tile tileCache)
		{
			Tile tile = Main.tile[i, j - 1];
			if (tile == null)
			{
				return true;
			}
			int num = -1;
			if (tile.nactive() && !tile.bottomSlope())
			{
				num = (int)tile.type;
			}
			if (type == num)
			{
				return true;
			}
			bool flag = false;
			bool flag2 = false;
			bool flag3 = false;
			if (num == 60 || num == 226 || num == 62)
			{
				flag = true;
			}
			if (num == 109 || num == 492 || num == 115)
			{
				flag2 = true;
			}
			if (num == 23 || num == 661 || num == 636)
			{
				flag3 = true;
			}
			bool flag4 = false;
			bool flag5 = false;
			if (num == 199 || num == 662 || num == 205)
			{
				flag4 = true;
			}
			if (num == 2 || num == 477 || num == 52)
			{
				flag5 = true;
			}
			bool flag6 = num == 382;
			bool flag7 = num == 70 || num == 528;
			bool flag8 = num == 633 || num == 638;
			ushort num2 = 0;
			if (flag8)
			{
				num2 = 638;
			}
			if (flag7)
			{
				num2 = 528;
			}
			if (flag2)
			{
				num2 = 115;
			}
			if (flag)
			{
				num2 = 62;
			}
			if (flag3)
			{
				num2 = 636;
			}
			if (flag4)
			{
				num2 = 205;
			}
			if (flag5 && type != 382)
			{
				num2 = 52;
			}
			if (flag6)
			{
				num2 = 382;
			}
			if (num2 != 0 && (int)num2 != type)
			{
				tileCache.type = num2;
				WorldGen.SquareTileFrame(i, j, true);
				return false;
			}
			bool flag9 = false;
			if (num == -1)
			{
				flag9 = true;
			}
			if ((type == 52 || type == 382) && num != 2 && num != 477 && num != 192)
			{
				flag9 = true;
			}
			if (type == 62 && num != 60 && num != 384 && num != 226)
			{
				flag9 = true;
			}
			if (type == 115 && num != 109 && num != 492)
			{
				flag9 = true;
			}
			if (type == 528 && num != 70)
			{
				flag9 = true;
			}
			if (type == 636 && num != 23 && num != 661)
			{
				flag9 = true;
			}
			if (type == 205 && num != 199 && num != 662)
			{
				flag9 = true;
			}
			if (type == 638 && num != 633)
			{
				flag9 = true;
			}
			if (flag9)
			{
				WorldGen.KillTile(i, j, false, false, false);
				return false;
			}
			return true;
		}
	}
}
