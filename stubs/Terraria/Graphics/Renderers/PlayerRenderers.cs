// Stand-in for the game's player, player-head and map icon renderers: nothing is drawn.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.Graphics.Renderers
{
	public interface IPlayerRenderer
	{
		void DrawPlayer(Camera camera, Player drawPlayer, Vector2 position, float rotation, Vector2 rotationOrigin, float shadow = 0f, float scale = 1f);
		void DrawPlayerHead(Camera camera, Player drawPlayer, Vector2 position, float alpha = 1f, float scale = 1f, Color borderColor = default(Color));
	}

	public partial class LegacyPlayerRenderer : IPlayerRenderer
	{
		/// <summary>
		/// Empty here; the game's renderer builds the player's draw layers and draws them.
		/// </summary>
		public void DrawPlayer(Camera camera, Player drawPlayer, Vector2 position, float rotation, Vector2 rotationOrigin, float shadow = 0f, float scale = 1f) { }
		public void DrawPlayerHead(Camera camera, Player drawPlayer, Vector2 position, float alpha = 1f, float scale = 1f, Color borderColor = default(Color)) { }
	}

	public partial class MapHeadRenderer
	{
		public void DrawPlayerHead(Camera camera, Player drawPlayer, Vector2 position, float alpha = 1f, float scale = 1f, Color borderColor = default(Color)) { }
	}

	// No icon is ever rendered, so none is ready.
	public partial class MapItemIconRenderer
	{
		public bool RequestAndTryGet(int itemType, out RenderTarget2D iconTarget)
		{
			iconTarget = null;
			return false;
		}
	}
}
