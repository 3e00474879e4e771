using IxbeLia.Items;
using Microsoft.Xna.Framework;

namespace Terraria
{
	// The client's additions to the game's Item: the mark of an item made with the client's item editor
	// and the shooting options the editor sets.
	public partial class Item
	{
		/// <summary>Set on an item made or changed in the client's item editor: its id, title, tag and creator.</summary>
		public ItemMark bellatroMark;

		/// <summary>How many shots one use fires (at least 1).</summary>
		public ushort timesToShoot = 1;

		/// <summary>The shot pattern: 0 is the item's own, others shoot like the weapon the pattern names.</summary>
		public int itemShootBehavior;

		/// <summary>It, and what it shoots, hurts NPCs that can't be hurt.</summary>
		public bool hitsInvincibleNpc;
	}

	public partial class Player
	{
		/// <summary>
		/// Fires <paramref name="item"/> once as this player would: its projectile, at its shoot speed, from the
		/// player's centre toward the mouse. Nothing is used up and no packet is sent.
		/// </summary>
		public void BellatroPreviewShoot(Item item)
		{
			if (item == null || item.shoot <= 0)
				return;
			Vector2 from = Center;
			Vector2 aim = Main.MouseWorld - from;
			if (aim == Vector2.Zero)
				aim = new Vector2(direction, 0f);
			aim.Normalize();
			Projectile.NewProjectile(null, from, aim * item.shootSpeed, item.shoot, GetWeaponDamage(item), item.knockBack, whoAmI);
		}
	}

	public partial class Main
	{
		/// <summary>While set, projectiles and dust are drawn through this transform (the item editor's shot preview).</summary>
		public static Matrix? BellatroTransform;
	}
}

namespace Terraria.ID
{
	public partial class ItemID
	{
		public partial class Sets
		{
			/// <summary>The client's own items (ids 6196 to 6200), which the game itself doesn't have.</summary>
			public static bool[] CustomClientItem = new SetFactory(Count).CreateBoolSet(6196, 6197, 6198, 6199, 6200);
		}
	}
}
