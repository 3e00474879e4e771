// Stand-in for the loading client's Utils: small helpers over the game's state. It hides
// Terraria.Utils for the modules, whose namespace lies inside this one.
using System;
using Microsoft.Xna.Framework;
using Terraria;

namespace Terraria_NorteVio
{
	public static class Utils
	{
		public static Player LocalPlayer => Main.LocalPlayer;

		/// <summary>Shows a line in the player's chat.</summary>
		public static void ChatMessage(string message) => Main.NewText(message);

		/// <summary>The first active player with that name, or null.</summary>
		public static Player GetPlayerByName(string name, bool ignoreCase)
		{
			foreach (Player player in Main.player)
				if (player != null && player.active && string.Equals(player.name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
					return player;
			return null;
		}

		public static bool InGame() => !Main.gameMenu;

		public static Vector2 GetMousePositionInWorld() => Main.MouseWorld;
	}
}
