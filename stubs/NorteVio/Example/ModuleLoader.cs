// Stand-in for the loading client's module host, as the example does it: it finds the modules in
// their assembly, creates them and calls OnInitialize, polls their hotkeys on the keyboard state,
// hands them "." commands, and calls them from the game's pickup, equipment update and item-slot
// right click.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Terraria;

namespace Terraria_NorteVio.Example
{
	public class ModuleLoader
	{
		public readonly List<Module> Modules = new List<Module>();

		public void Load(Assembly assembly)
		{
			foreach (Type type in assembly.GetTypes())
				if (!type.IsAbstract && typeof(Module).IsAssignableFrom(type))
					Modules.Add((Module)Activator.CreateInstance(type));
			foreach (Module module in Modules)
				module.OnInitialize();
		}

		/// <summary>A chat line starting with "."; false when nobody handled it. ".help" shows every module's help.</summary>
		public bool Command(string line)
		{
			string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return false;
			if (parts[0] == ".help")
			{
				foreach (Module module in Modules)
					Utils.ChatMessage(module.HelpText);
				return true;
			}
			string[] args = parts.Skip(1).ToArray();
			return Modules.Any(module => module.OnCommand(parts[0], args));
		}

		/// <summary>Runs the hotkeys whose key went down since the last poll and whose modifiers match.</summary>
		public void PollHotkeys()
		{
			KeyboardState now = Main.keyState, before = Main.oldKeyState;
			bool alt = now.IsKeyDown(Keys.LeftAlt) || now.IsKeyDown(Keys.RightAlt);
			bool control = now.IsKeyDown(Keys.LeftControl) || now.IsKeyDown(Keys.RightControl);
			bool shift = now.IsKeyDown(Keys.LeftShift) || now.IsKeyDown(Keys.RightShift);
			foreach (Hotkey hotkey in Modules.SelectMany(module => module.Hotkeys).ToList())
			{
				if (!now.IsKeyDown(hotkey.Key) || before.IsKeyDown(hotkey.Key))
					continue;
				if (hotkey.InGameOnly && (!Utils.InGame() || Main.drawingPlayerChat))
					continue;
				if ((!hotkey.IgnoreAlt && hotkey.Alt != alt) || (!hotkey.IgnoreControl && hotkey.Control != control) || (!hotkey.IgnoreShift && shift))
					continue;
				hotkey.Action();
			}
		}

		/// <summary>The hooks around the game's equipment update of a player.</summary>
		public void UpdateEquips(Player player)
		{
			foreach (Module module in Modules)
				module.UpdateEquipsPre(player);
			foreach (Module module in Modules)
				module.UpdateEquipsPost(player);
		}

		/// <summary>Before the game's pickup; true means a module took the item and the game's pickup is skipped.</summary>
		public bool GetItem(Player player, Item pickup, GetItemSettings settings) => Modules.Any(module => module.GetItem(player, pickup, settings));

		/// <summary>Before the game's right click on an item slot; true means the click is used up.</summary>
		public bool RightClick(Item[] inv, int context, int slot) => Modules.Any(module => module.RightClick_ItemSlot(inv, context, slot));
	}
}
