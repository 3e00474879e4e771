// Stand-in for the game's player update, reduced to its plain steps: the controls are read (the
// stand-in reads no input for them), then the player moves by its velocity (nothing collides) and
// the local player picks up the dropped items it may take.
// The partial methods are where the shipped game was patched to call the client.
using Microsoft.Xna.Framework;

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
			if (i == Main.myPlayer)
				GrabItems(i);
		}

		/// <summary>Takes the dropped items reserved for this player that lie within its reach (42 pixels around it).</summary>
		private void GrabItems(int i)
		{
			Rectangle reach = Hitbox;
			reach.Inflate(42, 42);
			foreach (WorldItem drop in Main.item)
			{
				if (drop == null || !drop.active || drop.playerIndexTheItemIsReservedFor != i || !reach.Intersects(drop.Hitbox))
					continue;
				var taken = new Item();
				taken.CopyFrom(drop);
				drop.stack = GetItem(i, taken, new GetItemSettings()).stack;
				drop.active = drop.stack > 0;
			}
		}
	}
}
