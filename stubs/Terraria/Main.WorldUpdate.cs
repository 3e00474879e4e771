// Stand-in for the game's update and draw of a world, reduced to their plain steps: the zoom is
// kept in its bounds, players and projectiles update, dust fades; the draw draws no sprite, it only
// goes over the NPCs. The partial methods are where the shipped game was patched to call the client.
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
