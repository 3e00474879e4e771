// Stand-in for the loading client's Module base class: one plug-in module with its hotkeys, help
// text, chat command and the game hooks the client calls it from. The client (here the example in
// Example/) creates the modules, calls OnInitialize, polls the hotkeys and calls the hooks.
using System.Collections.Generic;
using Terraria;

namespace Terraria_NorteVio
{
	public abstract class Module
	{
		/// <summary>The hotkeys the client polls for this module.</summary>
		public List<Hotkey> Hotkeys { get; } = new List<Hotkey>();

		/// <summary>The help the client shows for this module.</summary>
		public string HelpText => GetHelpText();

		protected virtual string GetHelpText() => "";

		public virtual void OnInitialize() { }

		/// <summary>A chat line starting with "." split at spaces; true means handled, so the line is not sent.</summary>
		public virtual bool OnCommand(string cmd, string[] args) => false;

		/// <summary>Called before the game's equipment update of a player.</summary>
		public virtual void UpdateEquipsPre(Player player) { }

		/// <summary>Called after the game's equipment update of a player.</summary>
		public virtual void UpdateEquipsPost(Player player) { }

		/// <summary>Called when a player picks up an item; true means the game's own pickup is skipped.</summary>
		public virtual bool GetItem(Player player, Item pickup, GetItemSettings settings) => false;

		/// <summary>Called on a right click of an item slot; true means the click is used up.</summary>
		public virtual bool RightClick_ItemSlot(Item[] inv, int context, int slot) => false;
	}
}
