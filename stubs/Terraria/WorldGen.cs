// Stand-in for the game's WorldGen: the world's generation state and the tile calls the client
// makes. It generates no world: placing puts plain tiles into Main.tile, framing does nothing, and
// leaving a world saves the player and returns to the menu.
using System;
using Terraria.ID;
using Terraria.Utilities;

namespace Terraria
{
	public partial class WorldGen
	{
		public static UnifiedRandom genRand = new UnifiedRandom();
		public static bool crimson;
		public static int shadowOrbCount;
		public static bool shadowOrbSmashed;
		public static int altarCount;
		public static byte tGood;
		public static byte tEvil;
		public static byte tBlood;
		public static bool TransformingWorld;

		/// <summary>The ore tile each tier of this world uses (copper, iron, silver, gold, cobalt, mythril, adamantite until set).</summary>
		public static class SavedOreTiers
		{
			public static int Copper = 7;
			public static int Iron = 6;
			public static int Silver = 9;
			public static int Gold = 8;
			public static int Cobalt = 107;
			public static int Mythril = 108;
			public static int Adamantite = 111;
		}

		/// <summary>The secret-seed switches of this world.</summary>
		public static class SecretSeed
		{
			public static class Variations
			{
				public static bool actuallyNoTrapsForRealIMeanIt;
			}
		}

		public struct TileMergeCullCache
		{
			public bool CullTop;
			public bool CullBottom;
			public bool CullLeft;
			public bool CullRight;
			public bool CullTopLeft;
			public bool CullTopRight;
			public bool CullBottomLeft;
			public bool CullBottomRight;
		}

		public static bool InWorld(int x, int y, int fluff = 0) => x >= fluff && x < Main.maxTilesX - fluff && y >= fluff && y < Main.maxTilesY - fluff;

		/// <summary>0 small, 1 medium, 2 large, from the world's width.</summary>
		public static int GetWorldSize() => Main.maxTilesX <= 4200 ? 0 : Main.maxTilesX <= 6400 ? 1 : 2;

		public static void setWorldSize()
		{
			Main.maxSectionsX = Main.maxTilesX / 200;
			Main.maxSectionsY = Main.maxTilesY / 150;
		}

		/// <summary>An empty world of Main.maxTilesX by Main.maxTilesY, with no creatures, items or projectiles.</summary>
		public static void clearWorld()
		{
			Main.tile = new Tile[Main.maxTilesX, Main.maxTilesY];
			for (int x = 0; x < Main.maxTilesX; x++)
				for (int y = 0; y < Main.maxTilesY; y++)
					Main.tile[x, y] = new Tile();
			foreach (NPC npc in Main.npc)
				if (npc != null)
					npc.active = false;
			foreach (Item item in Main.item)
				if (item != null)
					item.active = false;
			foreach (Projectile projectile in Main.projectile)
				if (projectile != null)
					projectile.active = false;
			shadowOrbCount = altarCount = 0;
			shadowOrbSmashed = false;
		}

		public static void SaveAndQuit(Action callback = null)
		{
			OnLeaveWorld();
			Player.SavePlayer(Main.ActivePlayerFileData);
			// Leaving a server's world ends the connection too.
			if (Main.netMode == 1)
				Netplay.Disconnect = true;
			Main.gameMenu = true;
			Main.menuMode = 0;
			Main.netMode = 0;
			Main.tile = null;
			callback?.Invoke();
		}

		public static void KillTile(int i, int j, bool fail = false, bool effectOnly = false, bool noItem = false)
		{
			if (!fail && !effectOnly && InWorld(i, j))
				Framing.GetTileSafely(i, j).ClearTile();
		}

		public static void SquareTileFrame(int i, int j, bool resetFrame = true) { }

		public static void SectionTileFrame(int startX, int startY, int endX, int endY) { }

		public static void TriggerLunarApocalypse() { }

		/// <summary>A 3 by 2 object whose bottom middle tile is (x, y).</summary>
		public static void Place3x2(int x, int y, ushort type, int style = 0) => PlaceObject(x - 1, y - 1, 3, 2, type, style);

		public static void AddShadowOrb(int x, int y, bool crimson = false) => PlaceObject(x - 1, y - 1, 2, 2, TileID.ShadowOrbs, crimson ? 1 : 0);

		public static void AddLihzahrdAltar(int x, int y) => PlaceObject(x, y, 3, 2, 237, 0);

		public static void AddBeeLarva(int x, int y) => PlaceObject(x, y, 3, 3, 231, 0);

		/// <summary>Puts a width by height object of one type at (left, top) when every tile there is free, framing its tiles by column, row and style.</summary>
		private static void PlaceObject(int left, int top, int width, int height, ushort type, int style)
		{
			if (!InWorld(left, top, 1) || !InWorld(left + width - 1, top + height - 1, 1))
				return;
			for (int x = left; x < left + width; x++)
				for (int y = top; y < top + height; y++)
					if (Framing.GetTileSafely(x, y).active())
						return;
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++)
				{
					Tile tile = Main.tile[left + x, top + y];
					tile.active(true);
					tile.type = type;
					tile.frameX = (short)((style * width + x) * 18);
					tile.frameY = (short)(y * 18);
				}
		}
	}
}
