// Stand-in for FNA's TextInputEXT: the window's text input event. No device is read: the headless
// loop types characters through Feed (a stand-in member), and Keyboard.Feed types the control
// characters that Back, Tab, Enter and Delete give.
using System;

namespace Microsoft.Xna.Framework.Input
{
	public static class TextInputEXT
	{
		public static event Action<char> TextInput;

		/// <summary>Stand-in only: one character typed.</summary>
		public static void Feed(char character) => TextInput?.Invoke(character);
	}
}
