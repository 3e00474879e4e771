// Stand-in for the loading client's Hotkey: a key, the modifiers it wants (or ignores) and the
// action the client runs when it is pressed.
using System;
using Microsoft.Xna.Framework.Input;

namespace Terraria_NorteVio
{
	public class Hotkey
	{
		public Keys Key;
		/// <summary>Alt or Control must be held (set) or must not be (unset), unless ignored.</summary>
		public bool Alt;
		public bool Control;
		public bool IgnoreAlt;
		public bool IgnoreControl;
		/// <summary>Unless set, the hotkey does not fire while Shift is held.</summary>
		public bool IgnoreShift;
		/// <summary>Fires only in a world and while the chat line is closed.</summary>
		public bool InGameOnly;
		/// <summary>Milliseconds between repeats while the key is held.</summary>
		public int RepeatRate;
		public Action Action;
	}
}
