/*
 * Toggles the local player's ghost flag, plays a menu open or close sound to match, and reports
 * the new state in chat; it does nothing on the main menu or without a local player.
 */
using IxbeLia.Core;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
	/// <summary>Ghost mode: you fly through everything, unseen by monsters (.ghost).</summary>
	public static class PlayerTools
	{
		public static void ToggleGhost()
		{
			Player me = Main.LocalPlayer;
			if (Main.gameMenu || me == null)
				return;
			me.ghost = !me.ghost;
			SoundEngine.PlaySound(me.ghost ? SoundID.MenuOpen : SoundID.MenuClose);
			ClientChat.Info(me.ghost ? "Ghost mode on: you fly through everything. " + ChatCommands.CommandSpecifier + "ghost again turns it off." : "Ghost mode off.");
		}

		/// <summary>
		/// The command's context is ignored.
		/// </summary>
		internal static void GhostCommand(CommandContext command) => ToggleGhost();
	}
}
