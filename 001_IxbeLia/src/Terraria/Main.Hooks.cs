using IxbeLia.Core;

namespace Terraria
{
	// The client's side of the game's hook points: each leads to the client's one per-frame entry.
	public partial class Main
	{
		static partial void OnClientStart() => ClientLifecycle.Start();

		static partial void OnClientUpdate() => ClientLifecycle.Update();

		static partial void OnClientDrawMenu() => ClientLifecycle.DrawMenu();

		static partial void OnClientDrawInGame() => ClientLifecycle.DrawInGame();

		static partial void OnChatSubmit(string text, ref bool handled) => handled = ClientLifecycle.SubmitChat(text);

		static partial void OnEnterWorld() => ClientLifecycle.EnterWorld();
	}

	public partial class WorldGen
	{
		static partial void OnLeaveWorld() => ClientLifecycle.LeaveWorld();
	}

	// The world's update and draw: the zoom's lower bound, the NPCs left out of the draw.
	public partial class Main
	{
		static partial void OnZoomClamp(ref float minimum) => minimum = IxbeLia.Rendering.Zoom.Min;

		static partial void OnDrawNPC(NPC npc, ref bool hidden) => hidden |= IxbeLia.Rendering.WorldView.HideNPC(npc);
	}

	// The player's update: the auto clicker's controls, and the pixie's flight around the collision.
	public partial class Player
	{
		static partial void OnUpdateControls(Player player) => IxbeLia.Gameplay.AutoClicker.Apply(player);

		static partial void OnBeforeCollision(Player player) => IxbeLia.Movement.PixieMode.BeforeCollision(player);

		static partial void OnAfterCollision(Player player) => IxbeLia.Movement.PixieMode.AfterCollision(player);
	}

	public partial class Projectile
	{
		// A box tested for hits that is not the projectile's own hitbox is one of its extra hitboxes.
		static partial void OnDamageHitbox(Projectile projectile, Microsoft.Xna.Framework.Rectangle hitbox)
		{
			if (hitbox != projectile.Hitbox)
				IxbeLia.Rendering.Hitboxes.RecordExtraProjectileHitbox(hitbox);
		}
	}

	public partial class Dust
	{
		static partial void OnNewDust(ref bool blocked) => blocked |= IxbeLia.Rendering.AntiLag.SkipDust();
	}

	public static partial class Lighting
	{
		static partial void OnGetColor(int x, int y, ref Microsoft.Xna.Framework.Color color) => color = IxbeLia.Rendering.FullbrightLighting.Apply(color);
	}
}
