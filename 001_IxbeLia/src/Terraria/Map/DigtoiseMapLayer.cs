/*
 * Marks on the map the first active projectile of either listed type that the local player owns,
 * picks the sprite frame from its facing, and sets the hover text when the cursor is over it.
 */
using Microsoft.Xna.Framework;
using Terraria.DataStructures;
using Terraria.GameContent;
using Terraria.Localization;
using Terraria.UI;

namespace Terraria.Map
{
	public class DigtoiseMapLayer : IMapLayer
	{
		public void Draw(ref MapOverlayDrawContext context, ref string text)
		{
			Player localPlayer = Main.LocalPlayer;
			for (int i = 0; i < Main.maxProjectiles; i++)
			{
				Projectile projectile = Main.projectile[i];
				if (projectile.active && projectile.owner == localPlayer.whoAmI && (projectile.type == 1098 || projectile.type == 1123))
				{
					Vector2 offset = new Vector2(0.5f, 0f);
					// Dividing by 16 turns pixel coordinates into tile coordinates, the same units
					// as the half-tile offset.
					Vector2 position = projectile.Bottom / 16f;
					var drawResult = context.Draw(TextureAssets.Extra[305].Value, position + offset, new SpriteFrame(2, 1, (byte)((projectile.spriteDirection <= 0) ? 1 : 0), 0), Alignment.Bottom);
					if (drawResult.IsMouseOver)
					{
						text = Language.GetTextValue("UI.Digtoise");
					}
					break;
				}
			}
		}
	}
}
