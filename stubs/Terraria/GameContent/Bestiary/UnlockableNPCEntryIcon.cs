// Stand-in for the game's bestiary creature icon: no creature is drawn.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.GameContent.Bestiary
{
	public struct BestiaryUICollectionInfo
	{
	}

	public struct EntryIconDrawSettings
	{
		public bool IsPortrait;
		public bool IsHovered;
		public Rectangle iconbox;
	}

	public partial class UnlockableNPCEntryIcon
	{
		public UnlockableNPCEntryIcon(int npcNetId, float ai0 = 0f, float ai1 = 0f, float ai2 = 0f, float ai3 = 0f, string overrideNameKey = null) { }

		/// <summary>
		/// Empty in this stub, unlike the game, which animates its creature here.
		/// </summary>
		public void Update(BestiaryUICollectionInfo providedInfo, Rectangle hitbox, EntryIconDrawSettings settings) { }

		public void Draw(BestiaryUICollectionInfo providedInfo, SpriteBatch spriteBatch, EntryIconDrawSettings settings) { }
	}
}
