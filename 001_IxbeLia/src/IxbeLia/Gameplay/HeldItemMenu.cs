using Terraria;

namespace IxbeLia.Gameplay
{
	/// <summary>The value rows of the classic panel that read the item you hold.</summary>
	public static class HeldItemMenu
	{
		/// <summary>The value for a held-item row; null for the rows of other pages.</summary>
		public static string HeldItemValue(string name)
		{
			if (name != "Held Item" || Main.gameMenu)
				return null;
			Item held = Main.LocalPlayer.HeldItem;
			return held == null || held.IsAir ? "" : held.Name;
		}
	}
}
