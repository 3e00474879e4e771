using System.Collections.Generic;
using IxbeLia.Community;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Movement
{
	/// <summary>Teleports of your character, told to the server; and a movement packet sent with other values than yours.</summary>
	public static class TeleportTools
	{
		/// <summary>The game's packet that moves an entity.</summary>
		private const int TeleportMessage = 65;

		/// <summary>Puts you at <paramref name="position"/> (the top left of your hitbox).</summary>
		public static void TeleportTo(Vector2 position)
		{
			Player me = Main.LocalPlayer;
			me.position = position;
			me.velocity = Vector2.Zero;
			me.fallStart = (int)(position.Y / 16f);
			if (Main.netMode == NetmodeID.MultiplayerClient)
				NetMessage.SendData(TeleportMessage, -1, -1, null, 0, me.whoAmI, position.X, position.Y, 1);
		}

		/// <summary>Puts you standing on tile (<paramref name="x"/>, <paramref name="y"/>).</summary>
		public static void TeleportToTile(int x, int y)
		{
			Player me = Main.LocalPlayer;
			TeleportTo(new Vector2(x * 16f + 8f - me.width / 2f, y * 16f - me.height));
		}

		/// <summary>
		/// Sends the movement packet as if you stood at <paramref name="position"/> holding slot
		/// <paramref name="selectedItem"/>; here nothing of yours changes.
		/// </summary>
		public static void FakeNetMessage13(Vector2 position, int selectedItem)
		{
			Player me = Main.LocalPlayer;
			Vector2 oldPosition = me.position;
			int oldItem = me.selectedItem;
			me.position = position;
			me.selectedItem = selectedItem;
			try
			{
				NetMessage.SendData(MessageID.PlayerControls, -1, -1, null, Main.myPlayer);
			}
			finally
			{
				me.position = oldPosition;
				me.selectedItem = oldItem;
			}
		}

		/// <summary>.tp &lt;player | x y | spawn | cursor&gt;: x and y are tiles.</summary>
		internal static void TeleportCommand(CommandContext command)
		{
			if (Main.gameMenu)
			{
				ClientChat.Error("Enter a world first.");
				return;
			}
			List<string> args = ChatCommands.SplitArguments(command.Rest);
			if (args.Count == 2 && int.TryParse(args[0], out int x) && int.TryParse(args[1], out int y))
			{
				if (x < 0 || y < 0 || x >= Main.maxTilesX || y >= Main.maxTilesY)
				{
					ClientChat.Error("That place is outside the world (" + Main.maxTilesX + " x " + Main.maxTilesY + " tiles).");
					return;
				}
				TeleportToTile(x, y);
				ClientChat.Info("Teleported to " + x + ", " + y + ".");
				return;
			}
			string what = string.Join(" ", args);
			if (what.Length == 0)
			{
				ClientChat.Error("Usage: .tp <player | x y | spawn | cursor>");
				return;
			}
			if (what.Equals("spawn", System.StringComparison.OrdinalIgnoreCase))
			{
				TeleportToTile(Main.spawnTileX, Main.spawnTileY);
				ClientChat.Info("Teleported to the spawn point.");
				return;
			}
			if (what.Equals("cursor", System.StringComparison.OrdinalIgnoreCase) || what.Equals("mouse", System.StringComparison.OrdinalIgnoreCase))
			{
				Player me = Main.LocalPlayer;
				TeleportTo(Main.MouseWorld - new Vector2(me.width / 2f, me.height));
				ClientChat.Info("Teleported to the cursor.");
				return;
			}
			Player target = ChatTools.FindPlayer(what, out string error);
			if (target == null)
			{
				ClientChat.Error(error);
				return;
			}
			Spectate.TeleportToPlayer(target.whoAmI);
		}
	}
}
