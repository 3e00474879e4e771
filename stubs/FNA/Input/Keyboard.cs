// Stand-in for FNA's keyboard input. No device is read: the headless loop feeds the held keys
// through Feed (a stand-in member); a key newly pressed that types a control character (Back, Tab,
// Enter, Delete) types it through TextInputEXT, as FNA does.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
	public enum KeyState { Up, Down }

	public struct KeyboardState
	{
		private readonly Keys[] keys;

		public KeyboardState(params Keys[] keys) { this.keys = keys == null ? new Keys[0] : (Keys[])keys.Clone(); }

		public KeyState this[Keys key] => IsKeyDown(key) ? KeyState.Down : KeyState.Up;
		public bool IsKeyDown(Keys key) => keys != null && keys.Contains(key);
		public bool IsKeyUp(Keys key) => !IsKeyDown(key);
		public Keys[] GetPressedKeys() => keys == null ? new Keys[0] : (Keys[])keys.Clone();

		public static bool operator ==(KeyboardState a, KeyboardState b) => a.GetPressedKeys().OrderBy(k => k).SequenceEqual(b.GetPressedKeys().OrderBy(k => k));
		public static bool operator !=(KeyboardState a, KeyboardState b) => !(a == b);
		public override bool Equals(object obj) => obj is KeyboardState k && this == k;
		public override int GetHashCode() => GetPressedKeys().Aggregate(0, (h, k) => h ^ (int)k);
	}

	public static class Keyboard
	{
		private static KeyboardState state = new KeyboardState();
		private static readonly Dictionary<Keys, char> controlCharacters = new Dictionary<Keys, char>
		{
			{ Keys.Back, '\b' }, { Keys.Tab, '\t' }, { Keys.Enter, '\r' }, { Keys.Delete, (char)127 },
		};

		public static KeyboardState GetState() => state;

		/// <summary>Stand-in only: sets the keys held from now on.</summary>
		public static void Feed(IEnumerable<Keys> held)
		{
			KeyboardState old = state;
			state = new KeyboardState(held.ToArray());
			foreach (Keys key in state.GetPressedKeys())
				if (!old.IsKeyDown(key) && controlCharacters.TryGetValue(key, out char character))
					TextInputEXT.Feed(character);
		}
	}
}
