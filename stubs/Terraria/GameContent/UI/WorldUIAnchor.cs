// Stand-in for the game's in-world UI pieces: the anchor an emote bubble hangs on (an entity or
// nothing), the emote sheet's layout, and the colours of item rarities.
using Microsoft.Xna.Framework;

namespace Terraria.GameContent.UI
{
	public partial class WorldUIAnchor
	{
		public enum AnchorType { Entity, None }

		public AnchorType type = AnchorType.None;
		public object entity;

		public WorldUIAnchor() { }

		public WorldUIAnchor(object anchor)
		{
			type = AnchorType.Entity;
			entity = anchor;
		}
	}

	public partial class EmoteBubble
	{
		public const int EMOTE_SHEET_VERTICAL_FRAMES = 38;
	}

	public static partial class ItemRarity
	{
		/// <summary>Item names are drawn white (no rarity colours are kept).</summary>
		public static Color GetColor(int rarity) => Color.White;
	}
}
