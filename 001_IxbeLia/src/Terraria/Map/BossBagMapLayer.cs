/*
 * Draws an icon on the map overlay for each active world item flagged as a boss bag, and sets the
 * hover text to that item's name when the cursor is over its icon.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria.ID;
using Terraria.UI;

namespace Terraria.Map
{
	public class BossBagMapLayer : IMapLayer
	{
		public void Draw(ref MapOverlayDrawContext context, ref string text)
		{
			for (int i = 0; i < Main.maxItems; i++)
			{
				WorldItem worldItem = Main.item[i];
				if (worldItem != null && worldItem.active && ItemID.Sets.BossBag[worldItem.type])
				{
					Main.instance.LoadItem(worldItem.type);
					RenderTarget2D iconTargetToUse;
					// When the icon is not ready yet, the item is skipped this frame, and the
					// request is made again on the next draw.
					if (Main.ItemMapIconRenderer.RequestAndTryGet(worldItem.type, out iconTargetToUse))
					{
						var drawResult = context.Draw(iconTargetToUse, worldItem.Center.ToTileCoordinates().ToVector2() + new Vector2(0.5f, 0.5f), Alignment.Center);
						if (drawResult.IsMouseOver)
						{
							text = worldItem.Name;
						}
					}
				}
			}
		}
	}
}
