// Stand-in for the game's update and draw of a world, reduced to their plain steps: the zoom is
// kept in its bounds, players and projectiles update, dust fades, the map is explored on the screen
// and around the player; the draw draws no sprite, it only goes over the NPCs. The partial methods
// are where the shipped game was patched to call the client.
using Microsoft.Xna.Framework;

namespace Terraria
{
	public partial class Main
	{
		/// <summary>The least zoom the game allows (1); the client may lower it.</summary>
		static partial void OnZoomClamp(ref float minimum);

		private static void DoUpdateInWorld()
		{
			float minimum = 1f;
			OnZoomClamp(ref minimum);
			GameZoomTarget = MathHelper.Clamp(GameZoomTarget, minimum, 2f);
			GameViewMatrix.Zoom = new Vector2(GameZoomTarget);
			for (int i = 0; i < maxPlayers; i++)
				player[i].Update(i);
			for (int i = 0; i < maxProjectiles; i++)
				projectile[i]?.Update(i);
			Dust.UpdateDust();
			RevealMap();
		}

		/// <summary>The map cells on the screen, and on a screen around the local player, are explored, as the player sees them.</summary>
		private static void RevealMap()
		{
			if (Map == null)
				return;
			foreach (Vector2 topLeft in new[] { screenPosition, LocalPlayer.Center - new Vector2(screenWidth, screenHeight) / 2f })
				for (int x = (int)topLeft.X >> 4; x <= (int)topLeft.X + screenWidth >> 4; x++)
					for (int y = (int)topLeft.Y >> 4; y <= (int)topLeft.Y + screenHeight >> 4; y++)
						Map.UpdateLighting(x, y, 255);
		}

		/// <summary>Before an NPC is drawn; set hidden to leave it out.</summary>
		static partial void OnDrawNPC(NPC npc, ref bool hidden);

		private static void DrawNPCs()
		{
			for (int i = 0; i < maxNPCs; i++)
			{
				if (npc[i] == null || !npc[i].active)
					continue;
				bool hidden = false;
				OnDrawNPC(npc[i], ref hidden);
			}
		}
	}
}
