// Stand-in for the game's player update, reduced to its plain steps: the controls are read (the
// stand-in reads no input for them), then the player moves by its velocity (nothing collides).
// The partial methods are where the shipped game was patched to call the client.
namespace Terraria
{
	public partial class Player
	{
		/// <summary>After the controls are set for this update.</summary>
		static partial void OnUpdateControls(Player player);

		/// <summary>Right before the player's collision with the world.</summary>
		static partial void OnBeforeCollision(Player player);

		/// <summary>Right after the player's collision with the world.</summary>
		static partial void OnAfterCollision(Player player);

		public void Update(int i)
		{
			if (!active || dead)
				return;
			controlUseItem = false;
			controlUseTile = false;
			OnUpdateControls(this);
			OnBeforeCollision(this);
			position += velocity;
			OnAfterCollision(this);
		}
	}
}
