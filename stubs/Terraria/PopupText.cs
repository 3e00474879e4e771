// Stand-in for the game's PopupText: the pickup and notice texts over the world, kept in
// Main.popupText; nothing is drawn.
using Microsoft.Xna.Framework;

namespace Terraria
{
	public partial class PopupText
	{
		public bool active;
		public string name;
		public int stack;
		public Vector2 position;
		public Vector2 velocity;
		public Color color;
		public int lifeTime;
		public PopupTextContext context;

		/// <summary>Shows an item pickup; with noStack unset, an active text for the same item adds the stack to its own.</summary>
		public static int NewText(PopupTextContext context, Item newItem, int stack, bool noStack = false, bool longText = false)
		{
			if (!noStack)
				for (int i = 0; i < Main.popupText.Length; i++)
				{
					PopupText same = Main.popupText[i];
					if (same != null && same.active && same.name == newItem.AffixName() && same.context == context)
					{
						same.stack += stack;
						same.lifeTime = longText ? 300 : 120;
						return i;
					}
				}
			int index = FreeSlot();
			if (index >= 0)
				Main.popupText[index].Set(context, newItem.AffixName(), stack, newItem.Center, Color.White, longText ? 300 : 120, Vector2.Zero);
			return index;
		}

		public static int NewText(AdvancedPopupRequest request, Vector2 position)
		{
			int index = FreeSlot();
			if (index >= 0)
				Main.popupText[index].Set(PopupTextContext.Advanced, request.Text, 0, position, request.Color, request.DurationInFrames, request.Velocity);
			return index;
		}

		private static int FreeSlot()
		{
			for (int i = 0; i < Main.popupText.Length; i++)
			{
				PopupText text = Main.popupText[i] ?? (Main.popupText[i] = new PopupText());
				if (!text.active)
					return i;
			}
			return -1;
		}

		private void Set(PopupTextContext context, string name, int stack, Vector2 position, Color color, int lifeTime, Vector2 velocity)
		{
			active = true;
			this.context = context;
			this.name = name;
			this.stack = stack;
			this.position = position;
			this.color = color;
			this.lifeTime = lifeTime;
			this.velocity = velocity;
		}
	}

	public enum PopupTextContext
	{
		RegularItemPickup,
		ItemPickupToVoidContainer,
		Advanced
	}

	public struct AdvancedPopupRequest
	{
		public string Text;
		public Color Color;
		public int DurationInFrames;
		public Vector2 Velocity;
	}
}
