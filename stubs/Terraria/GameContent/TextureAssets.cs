// Stand-in for the game's TextureAssets: the game's textures as loaded assets. No art ships, so
// each holds a blank placeholder texture and `.Value` is never null.
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria.ID;

namespace Terraria.GameContent
{
	public static partial class TextureAssets
	{
		public static Asset<Texture2D> MagicPixel = Blank("Images/MagicPixel");
		public static Asset<Texture2D> TextBack = Blank("Images/UI/TextBack");
		public static Asset<Texture2D> InventoryBack = Blank("Images/Inventory_Back", 52, 52);
		public static Asset<Texture2D> InventoryTickOn = Blank("Images/UI/InventoryTickOn", 14, 14);
		public static Asset<Texture2D> InventoryTickOff = Blank("Images/UI/InventoryTickOff", 14, 14);
		public static Asset<Texture2D> SettingsPanel = Blank("Images/UI/Settings_Panel");
		public static Asset<Texture2D> ColorBar = Blank("Images/UI/ColorBar");
		public static Asset<Texture2D> ColorSlider = Blank("Images/UI/ColorSlider");
		public static Asset<Texture2D> ColorHighlight = Blank("Images/UI/ColorHighlight");
		public static Asset<Texture2D> Heart = Blank("Images/Heart", 22, 22);
		public static Asset<Texture2D> Heart2 = Blank("Images/Heart2", 22, 22);
		public static Asset<Texture2D> Mana = Blank("Images/Mana", 22, 22);
		public static Asset<Texture2D> LoadingSunflower = Blank("Images/UI/Sunflower_Loading");
		public static Asset<Texture2D> Wire = Blank("Images/Wires");
		public static Asset<Texture2D> Wire2 = Blank("Images/Wires2");
		public static Asset<Texture2D> Wire3 = Blank("Images/Wires3");
		public static Asset<Texture2D> Wire4 = Blank("Images/Wires4");
		public static Asset<Texture2D> Dust = Blank("Images/Dust");
		public static Asset<Texture2D>[] Item = Blanks("Images/Item_", ItemID.Count);
		public static Asset<Texture2D>[] Npc = Blanks("Images/NPC_", NPCID.Count);
		public static Asset<Texture2D>[] Projectile = Blanks("Images/Projectile_", ProjectileID.Count);
		public static Asset<Texture2D>[] Tile = Blanks("Images/Tiles_", TileID.Count);
		public static Asset<Texture2D>[] Wall = Blanks("Images/Wall_", WallID.Count);
		public static Asset<Texture2D>[] Buff = Blanks("Images/Buff_", BuffID.Count);
		public static Asset<Texture2D>[] Extra = Blanks("Images/Extra_", 320);
		public static Asset<Texture2D>[] MapBGs = Blanks("Images/MapBG", 42);
		public static Asset<Texture2D>[] PlayerHair = Blanks("Images/Player_Hair_", 165);

		private static Texture2D _blank;

		private static Asset<Texture2D> Blank(string name, int width = 1, int height = 1)
		{
			// Every 1×1 request reuses one shared blank texture, so those assets hold the same
			// object, while the game loads a separate image for each asset.
			Texture2D texture = width == 1 && height == 1 ? _blank ?? (_blank = new Texture2D(null, 1, 1)) : new Texture2D(null, width, height);
			return new Asset<Texture2D>(name, texture);
		}

		private static Asset<Texture2D>[] Blanks(string prefix, int count)
		{
			Asset<Texture2D>[] assets = new Asset<Texture2D>[count];
			for (int i = 0; i < count; i++)
				assets[i] = Blank(prefix + i);
			return assets;
		}
	}
}
