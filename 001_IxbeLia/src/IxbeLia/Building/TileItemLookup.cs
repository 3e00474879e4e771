/*
 * Holds lookup tables that link Terraria tile and wall IDs to the items that place them, plus
 * helpers for copying and comparing world cells. The literal tables are built at type
 * initialization. TileToItemDictionarySearch and WallToItemDictionarySearch start empty and are
 * filled only by ActivateTileAndWallSearchDict, which scans every item's createTile and
 * createWall. ReturnItemIDUsingTileID does a similar scan on demand for a single tile ID, without
 * caching the result. BuildTileFrameImportantBits packs the game's per-tile frame-important flags
 * into a bitfield, and TilesEqual and IsTileAir compare Tile and TileCopy cells.
 */
using System.Collections.Generic;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Building
{
	public static class TileItemLookup
	{
		/// <summary>
		/// Computed once by BuildTileFrameImportantBits during type initialization, so it reflects
		/// Main.tileFrameImportant as that array stands at that moment; nothing in this class
		/// rebuilds it afterwards.
		/// </summary>
		public static byte[] TEditImportantFrames = BuildTileFrameImportantBits();

		private static Dictionary<int, short> _tileIDToItemID = new Dictionary<int, short>();

		/// <summary>
		/// Keys run from 0 through 198 without gaps, and the tile IDs they map to rise strictly, so
		/// each key is a dense position in this ordered list of tile IDs.
		/// </summary>
		private static Dictionary<int, int> _indexToTileID = new Dictionary<int, int>
		{
			{ 0, 0 },
			{ 1, 1 },
			{ 2, 4 },
			{ 3, 6 },
			{ 4, 7 },
			{ 5, 8 },
			{ 6, 9 },
			{ 7, 22 },
			{ 8, 25 },
			{ 9, 30 },
			{ 10, 37 },
			{ 11, 39 },
			{ 12, 40 },
			{ 13, 41 },
			{ 14, 43 },
			{ 15, 44 },
			{ 16, 56 },
			{ 17, 57 },
			{ 18, 58 },
			{ 19, 59 },
			{ 20, 67 },
			{ 21, 75 },
			{ 22, 81 },
			{ 23, 107 },
			{ 24, 108 },
			{ 25, 111 },
			{ 26, 117 },
			{ 27, 118 },
			{ 28, 119 },
			{ 29, 124 },
			{ 30, 131 },
			{ 31, 140 },
			{ 32, 145 },
			{ 33, 146 },
			{ 34, 147 },
			{ 35, 152 },
			{ 36, 153 },
			{ 37, 154 },
			{ 38, 155 },
			{ 39, 156 },
			{ 40, 157 },
			{ 41, 158 },
			{ 42, 159 },
			{ 43, 160 },
			{ 44, 161 },
			{ 45, 162 },
			{ 46, 163 },
			{ 47, 164 },
			{ 48, 166 },
			{ 49, 167 },
			{ 50, 168 },
			{ 51, 169 },
			{ 52, 174 },
			{ 53, 179 },
			{ 54, 180 },
			{ 55, 181 },
			{ 56, 182 },
			{ 57, 183 },
			{ 58, 188 },
			{ 59, 189 },
			{ 60, 190 },
			{ 61, 191 },
			{ 62, 192 },
			{ 63, 193 },
			{ 64, 194 },
			{ 65, 195 },
			{ 66, 196 },
			{ 67, 197 },
			{ 68, 198 },
			{ 69, 202 },
			{ 70, 203 },
			{ 71, 204 },
			{ 72, 206 },
			{ 73, 208 },
			{ 74, 211 },
			{ 75, 213 },
			{ 76, 214 },
			{ 77, 221 },
			{ 78, 222 },
			{ 79, 223 },
			{ 80, 225 },
			{ 81, 226 },
			{ 82, 229 },
			{ 83, 230 },
			{ 84, 232 },
			{ 85, 248 },
			{ 86, 249 },
			{ 87, 250 },
			{ 88, 252 },
			{ 89, 253 },
			{ 90, 262 },
			{ 91, 263 },
			{ 92, 264 },
			{ 93, 265 },
			{ 94, 266 },
			{ 95, 267 },
			{ 96, 268 },
			{ 97, 272 },
			{ 98, 284 },
			{ 99, 311 },
			{ 100, 314 },
			{ 101, 315 },
			{ 102, 321 },
			{ 103, 322 },
			{ 104, 325 },
			{ 105, 326 },
			{ 106, 327 },
			{ 107, 328 },
			{ 108, 329 },
			{ 109, 336 },
			{ 110, 340 },
			{ 111, 341 },
			{ 112, 342 },
			{ 113, 343 },
			{ 114, 344 },
			{ 115, 345 },
			{ 116, 346 },
			{ 117, 348 },
			{ 118, 357 },
			{ 119, 365 },
			{ 120, 366 },
			{ 121, 367 },
			{ 122, 368 },
			{ 123, 369 },
			{ 124, 370 },
			{ 125, 371 },
			{ 126, 379 },
			{ 127, 381 },
			{ 128, 383 },
			{ 129, 384 },
			{ 130, 385 },
			{ 131, 404 },
			{ 132, 407 },
			{ 133, 408 },
			{ 134, 409 },
			{ 135, 415 },
			{ 136, 416 },
			{ 137, 417 },
			{ 138, 418 },
			{ 139, 420 },
			{ 140, 421 },
			{ 141, 422 },
			{ 142, 423 },
			{ 143, 426 },
			{ 144, 427 },
			{ 145, 429 },
			{ 146, 430 },
			{ 147, 431 },
			{ 148, 432 },
			{ 149, 433 },
			{ 150, 434 },
			{ 151, 435 },
			{ 152, 436 },
			{ 153, 437 },
			{ 154, 438 },
			{ 155, 439 },
			{ 156, 444 },
			{ 157, 445 },
			{ 158, 449 },
			{ 159, 450 },
			{ 160, 451 },
			{ 161, 459 },
			{ 162, 460 },
			{ 163, 472 },
			{ 164, 473 },
			{ 165, 474 },
			{ 166, 478 },
			{ 167, 495 },
			{ 168, 496 },
			{ 169, 500 },
			{ 170, 501 },
			{ 171, 502 },
			{ 172, 503 },
			{ 173, 507 },
			{ 174, 508 },
			{ 175, 512 },
			{ 176, 513 },
			{ 177, 514 },
			{ 178, 515 },
			{ 179, 516 },
			{ 180, 517 },
			{ 181, 534 },
			{ 182, 535 },
			{ 183, 536 },
			{ 184, 537 },
			{ 185, 539 },
			{ 186, 540 },
			{ 187, 546 },
			{ 188, 561 },
			{ 189, 562 },
			{ 190, 563 },
			{ 191, 566 },
			{ 192, 571 },
			{ 193, 574 },
			{ 194, 575 },
			{ 195, 576 },
			{ 196, 577 },
			{ 197, 578 },
			{ 198, 618 }
		};

		/// <summary>
		/// Maps a tile ID to the item that places it, for the tiles listed here. A collection
		/// initializer calls Add, so a repeated key would throw during type initialization and make
		/// every member of this class unusable.
		/// </summary>
		internal static Dictionary<int, short> NonSolidTileIDToItemID = new Dictionary<int, short>
		{
			{ 214, 85 },
			{ 51, 150 },
			{ 124, 480 },
			{ 130, 511 },
			{ 150, 604 },
			{ 248, 1589 },
			{ 249, 1591 },
			{ 336, 2701 },
			{ 340, 2751 },
			{ 341, 2752 },
			{ 342, 2753 },
			{ 343, 2754 },
			{ 344, 2755 },
			{ 351, 2868 },
			{ 213, 965 },
			{ 353, 2996 },
			{ 365, 3077 },
			{ 366, 3078 },
			{ 379, 3214 },
			{ 449, 3739 },
			{ 450, 3740 },
			{ 451, 3741 },
			{ 561, 4554 },
			{ 574, 4717 },
			{ 575, 4718 },
			{ 576, 4719 },
			{ 577, 4720 },
			{ 578, 4721 }
		};

		/// <summary>
		/// Keys 313 through 338 are consecutive, and each tile ID they yield also has an entry in
		/// NonSolidTileIDToItemID, so an index becomes an item in two lookups. Tiles 130 and 249
		/// have item entries but no index here.
		/// </summary>
		public static Dictionary<int, int> IndexToNonSolidTileID = new Dictionary<int, int>
		{
			{ 313, 51 },
			{ 314, 124 },
			{ 315, 150 },
			{ 316, 213 },
			{ 317, 214 },
			{ 318, 248 },
			{ 319, 336 },
			{ 320, 340 },
			{ 321, 341 },
			{ 322, 342 },
			{ 323, 343 },
			{ 324, 344 },
			{ 325, 351 },
			{ 326, 353 },
			{ 327, 365 },
			{ 328, 366 },
			{ 329, 379 },
			{ 330, 449 },
			{ 331, 450 },
			{ 332, 451 },
			{ 333, 561 },
			{ 334, 574 },
			{ 335, 575 },
			{ 336, 576 },
			{ 337, 577 },
			{ 338, 578 }
		};

		/// <summary>
		/// Keys must stay unique for the same reason as the other literal tables, but item IDs
		/// repeat: walls 2, 196 and 284 all map to item 4521. The table therefore cannot be
		/// inverted into an item-to-wall map without losing entries.
		/// </summary>
		internal static Dictionary<int, short> WallIDToItemID = new Dictionary<int, short>
		{
			{ 1, 26 },
			{ 16, 30 },
			{ 4, 93 },
			{ 5, 130 },
			{ 6, 132 },
			{ 17, 135 },
			{ 18, 138 },
			{ 19, 140 },
			{ 10, 142 },
			{ 11, 144 },
			{ 12, 146 },
			{ 20, 330 },
			{ 21, 392 },
			{ 22, 417 },
			{ 23, 418 },
			{ 24, 419 },
			{ 25, 420 },
			{ 26, 421 },
			{ 27, 479 },
			{ 29, 587 },
			{ 30, 592 },
			{ 31, 595 },
			{ 32, 605 },
			{ 33, 606 },
			{ 34, 608 },
			{ 35, 610 },
			{ 36, 615 },
			{ 37, 616 },
			{ 38, 617 },
			{ 39, 618 },
			{ 41, 622 },
			{ 42, 623 },
			{ 43, 624 },
			{ 44, 663 },
			{ 45, 720 },
			{ 46, 721 },
			{ 47, 722 },
			{ 66, 745 },
			{ 67, 746 },
			{ 68, 747 },
			{ 72, 750 },
			{ 73, 752 },
			{ 74, 764 },
			{ 75, 768 },
			{ 76, 769 },
			{ 77, 770 },
			{ 82, 825 },
			{ 84, 884 },
			{ 85, 927 },
			{ 112, 1102 },
			{ 108, 1126 },
			{ 88, 1267 },
			{ 89, 1268 },
			{ 90, 1269 },
			{ 91, 1270 },
			{ 92, 1271 },
			{ 93, 1272 },
			{ 100, 1378 },
			{ 101, 1379 },
			{ 102, 1380 },
			{ 103, 1381 },
			{ 104, 1382 },
			{ 105, 1383 },
			{ 106, 1447 },
			{ 107, 1448 },
			{ 244, 1449 },
			{ 109, 1590 },
			{ 110, 1592 },
			{ 111, 1594 },
			{ 78, 1723 },
			{ 113, 1726 },
			{ 114, 1728 },
			{ 115, 1730 },
			{ 116, 1948 },
			{ 117, 1949 },
			{ 118, 1950 },
			{ 119, 1951 },
			{ 120, 1952 },
			{ 121, 1953 },
			{ 122, 1954 },
			{ 123, 1955 },
			{ 124, 1956 },
			{ 125, 1957 },
			{ 126, 2008 },
			{ 127, 2009 },
			{ 128, 2010 },
			{ 129, 2011 },
			{ 130, 2012 },
			{ 131, 2013 },
			{ 132, 2014 },
			{ 133, 2158 },
			{ 134, 2159 },
			{ 135, 2160 },
			{ 136, 2169 },
			{ 137, 2170 },
			{ 138, 2210 },
			{ 139, 2211 },
			{ 140, 2212 },
			{ 141, 2213 },
			{ 142, 2263 },
			{ 143, 2264 },
			{ 144, 2271 },
			{ 145, 2333 },
			{ 146, 2432 },
			{ 147, 2433 },
			{ 148, 2434 },
			{ 149, 2505 },
			{ 151, 2506 },
			{ 150, 2507 },
			{ 152, 2508 },
			{ 153, 2677 },
			{ 157, 2678 },
			{ 154, 2679 },
			{ 158, 2680 },
			{ 155, 2681 },
			{ 159, 2682 },
			{ 156, 2683 },
			{ 160, 2684 },
			{ 164, 2685 },
			{ 161, 2686 },
			{ 165, 2687 },
			{ 162, 2688 },
			{ 166, 2689 },
			{ 163, 2690 },
			{ 167, 2691 },
			{ 168, 2696 },
			{ 169, 2698 },
			{ 172, 2788 },
			{ 173, 2789 },
			{ 174, 2790 },
			{ 175, 2791 },
			{ 176, 2861 },
			{ 177, 3067 },
			{ 183, 3082 },
			{ 179, 3083 },
			{ 184, 3088 },
			{ 181, 3089 },
			{ 182, 3101 },
			{ 186, 3238 },
			{ 275, 3273 },
			{ 304, 3340 },
			{ 305, 3341 },
			{ 306, 3342 },
			{ 307, 3343 },
			{ 308, 3344 },
			{ 309, 3345 },
			{ 310, 3346 },
			{ 311, 3348 },
			{ 224, 3472 },
			{ 60, 3584 },
			{ 225, 3751 },
			{ 226, 3752 },
			{ 227, 3753 },
			{ 228, 3760 },
			{ 229, 3761 },
			{ 230, 3762 },
			{ 231, 3952 },
			{ 232, 3954 },
			{ 233, 3956 },
			{ 234, 4052 },
			{ 235, 4053 },
			{ 236, 4140 },
			{ 237, 4233 },
			{ 238, 4234 },
			{ 239, 4235 },
			{ 240, 4236 },
			{ 241, 4260 },
			{ 242, 4279 },
			{ 243, 4280 },
			{ 245, 4424 },
			{ 246, 4486 },
			{ 247, 4487 },
			{ 248, 4488 },
			{ 249, 4489 },
			{ 250, 4490 },
			{ 251, 4491 },
			{ 252, 4492 },
			{ 253, 4493 },
			{ 254, 4494 },
			{ 255, 4495 },
			{ 256, 4496 },
			{ 257, 4497 },
			{ 258, 4498 },
			{ 259, 4499 },
			{ 260, 4500 },
			{ 261, 4501 },
			{ 262, 4502 },
			{ 263, 4503 },
			{ 264, 4504 },
			{ 265, 4505 },
			{ 266, 4506 },
			{ 267, 4507 },
			{ 268, 4508 },
			{ 269, 4509 },
			{ 270, 4510 },
			{ 271, 4511 },
			{ 274, 4512 },
			{ 276, 4513 },
			{ 277, 4514 },
			{ 278, 4515 },
			{ 279, 4516 },
			{ 280, 4517 },
			{ 281, 4518 },
			{ 282, 4519 },
			{ 283, 4520 },
			{ 284, 4521 },
			{ 285, 4522 },
			{ 286, 4523 },
			{ 287, 4524 },
			{ 288, 4525 },
			{ 289, 4526 },
			{ 290, 4527 },
			{ 291, 4528 },
			{ 292, 4529 },
			{ 293, 4530 },
			{ 294, 4531 },
			{ 295, 4532 },
			{ 296, 4533 },
			{ 297, 4534 },
			{ 298, 4535 },
			{ 299, 4536 },
			{ 300, 4537 },
			{ 301, 4538 },
			{ 302, 4539 },
			{ 303, 4540 },
			{ 313, 4548 },
			{ 312, 4565 },
			{ 314, 4647 },
			{ 315, 4667 },
			{ 316, 5216 },
			{ 317, 5217 },
			{ 318, 5291 },
			{ 319, 5307 },
			{ 62, 5363 },
			{ 7, 5365 },
			{ 94, 5366 },
			{ 95, 5367 },
			{ 9, 5368 },
			{ 96, 5369 },
			{ 97, 5370 },
			{ 8, 5371 },
			{ 98, 5372 },
			{ 99, 5373 },
			{ 187, 5374 },
			{ 216, 5375 },
			{ 87, 5376 },
			{ 320, 5396 },
			{ 321, 5397 },
			{ 322, 5399 },
			{ 323, 5409 },
			{ 324, 5410 },
			{ 325, 5411 },
			{ 326, 5412 },
			{ 327, 5413 },
			{ 328, 5414 },
			{ 329, 5415 },
			{ 330, 5416 },
			{ 331, 5418 },
			{ 332, 5420 },
			{ 333, 5422 },
			{ 334, 5424 },
			{ 335, 5426 },
			{ 336, 5428 },
			{ 339, 5430 },
			{ 340, 5432 },
			{ 337, 5434 },
			{ 338, 5436 },
			{ 341, 5445 },
			{ 342, 5446 },
			{ 343, 5447 },
			{ 344, 5448 },
			{ 345, 5449 },
			{ 346, 5450 },
			{ 196, 4521 },
			{ 197, 4522 },
			{ 198, 4523 },
			{ 199, 4524 },
			{ 55, 4497 },
			{ 56, 4500 },
			{ 206, 4529 },
			{ 208, 4508 },
			{ 211, 4536 },
			{ 14, 330 },
			{ 15, 4487 },
			{ 2, 4521 },
			{ 63, 745 },
			{ 64, 746 },
			{ 83, 4509 }
		};

		/// <summary>
		/// Filled only by ActivateTileAndWallSearchDict; until that runs, both search tables are
		/// empty and every lookup in them misses.
		/// </summary>
		public static Dictionary<int, int> TileToItemDictionarySearch = new Dictionary<int, int>();

		public static Dictionary<int, int> WallToItemDictionarySearch = new Dictionary<int, int>();

		/// <summary>
		/// Packs one flag per tile ID into bytes, eight tiles per byte with the lowest bit first.
		/// The length rounds up, so a count of 10 gives (10 + 7) / 8 = 2 bytes.
		/// </summary>
		public static byte[] BuildTileFrameImportantBits()
		{
			int count = TileID.Count;
			byte[] bits = new byte[(count + 7) / 8];
			for (int i = 0; i < count; i++)
			{
				// Tile IDs past the end of Main.tileFrameImportant are left as clear bits instead
				// of throwing.
				if (i < Main.tileFrameImportant.Length && Main.tileFrameImportant[i])
				{

					// % binds tighter than <<, so this is 1 << (i % 8): tile 10 lands in byte 1 at
					// bit 2, mask 0x04.
					bits[i / 8] |= (byte)(1 << i % 8);
				}
			}

			return bits;
		}

		/// <summary>
		/// Returns false for null, true for a cell that is not active, and true for an active cell
		/// whose type is one of the listed IDs; every other active tile gives false.
		/// </summary>
		public static bool IsTile(Tile t)
		{
			if (t == null)
			{
				return false;
			}

			if (!t.active() || t.type == 52 || t.type == 71 || t.type == 636 || t.type == 205 || t.type == 352 || t.type == 201 || t.type == 24 || t.type == 69 || t.type == 528 || t.type == 115 || t.type == 113 || t.type == 110 || t.type == 3 || t.type == 73 || t.type == 637 || t.type == 530 || t.type == 61 || t.type == 74 || t.type == 382 || t.type == 638 || t.type == 528 || t.type == 549)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the lowest item ID, from a starting point up to 5454, whose createTile equals
		/// tileID, or 0 when none matches. Each step calls SetDefaults on one reused Item.
		/// </summary>
		public static int ReturnItemIDUsingTileID(int tileID)
		{
			int result = 0;
			Item item = new Item();

			int start = 0;
			// The start grows with the tile ID: 150 begins the scan at item 450, 250 at 1000 and
			// 350 at 2450, while IDs of 100 or less and tile 214 begin at 0. Items below the start
			// are never examined.
			if (tileID == 214)
			{
				start = 0;
			}
			else if (tileID > 300)
			{
				start = tileID * 7;
			}
			else if (tileID > 200)
			{
				start = tileID * 4;
			}
			else if (tileID > 100)
			{
				start = tileID * 3;
			}

			// For tile IDs of 780 and above, start is at least 5460, so the loop body never runs
			// and the result stays 0.
			for (int i = start; i < 5455; i++)
			{
				item.SetDefaults(i);
				if (item.createTile == tileID)
				{
					result = i;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Records the lowest item ID that places each wall and tile ID by calling SetDefaults on a
		/// fresh Item for every ID below ItemID.Count. Existing keys are skipped, so a repeat call
		/// adds nothing and does not throw.
		/// </summary>
		internal static void ActivateTileAndWallSearchDict()
		{
			for (int i = 0; i < ItemID.Count; i++)
			{
				Item item = new Item();
				item.SetDefaults(i);
				// Because of the else, an item with a positive createWall reaches the tile check
				// only when its wall is already recorded. A createTile of 0 is accepted, but a
				// createWall of 0 is not.
				if (item.createWall > 0 && !WallToItemDictionarySearch.ContainsKey(item.createWall))
				{
					WallToItemDictionarySearch.Add(item.createWall, item.type);
				}
				else if (item.createTile >= 0 && !TileToItemDictionarySearch.ContainsKey(item.createTile))
				{
					TileToItemDictionarySearch.Add(item.createTile, item.type);
				}
			}
		}

		/// <summary>
		/// Compares type, wall, liquid amount and kind, slope, half brick, active and actuator
		/// state, paint, visibility, fullbright and all four wires. frameX and frameY are not
		/// compared, so cells that differ only in frame count as equal. Both arguments must be
		/// non-null, since their members are read directly.
		/// </summary>
		public static bool TilesEqual(Tile tile, Tile tile2)
		{
			if (tile.type == tile2.type && tile.wall == tile2.wall && tile.liquid == tile2.liquid && tile.actuator() == tile2.actuator() && tile.slope() + 1 == tile2.slope() + 1 && tile.liquidType() == tile2.liquidType() && tile.inActive() == tile2.inActive() && tile.color() == tile2.color() && tile.wallColor() == tile2.wallColor() && tile.invisibleBlock() == tile2.invisibleBlock() && tile.invisibleWall() == tile2.invisibleWall() && tile.fullbrightBlock() == tile2.fullbrightBlock() && tile.fullbrightWall() == tile2.fullbrightWall() && tile.wire() == tile2.wire() && tile.wire2() == tile2.wire2() && tile.wire3() == tile2.wire3() && tile.wire4() == tile2.wire4() && tile.active() == tile2.active() && tile.halfBrick() == tile2.halfBrick())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True only when the header fields, wall and liquid are all zero; the type and frame
		/// fields are not read at all.
		/// </summary>
		public static bool IsTileAir(TileCopy t)
		{
			if (t.sTileHeader == 0 && t.wall == 0 && t.liquid == 0 && t.bTileHeader == 0 && t.bTileHeader2 == 0 && t.bTileHeader3 == 0)
			{
				return true;
			}

			return false;
		}
	}
}
