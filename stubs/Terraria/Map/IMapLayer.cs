// Stand-in for the game's map overlay layers and their draw context. No map is drawn, so nothing is
// ever under the mouse.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria.DataStructures;
using Terraria.UI;

namespace Terraria.Map
{
	public interface IMapLayer
	{
		void Draw(ref MapOverlayDrawContext context, ref string text);
	}

	public struct MapOverlayDrawContext
	{
		public struct DrawResult
		{
			public readonly bool IsMouseOver;
		}

		public DrawResult Draw(Texture2D texture, Vector2 position, Alignment alignment) => default;

		public DrawResult Draw(Texture2D texture, Vector2 position, SpriteFrame frame, Alignment alignment) => default;
	}
}
