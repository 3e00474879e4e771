using Terraria;

namespace IxbeLia.Core
{
	/// <summary>A typed command: its text without the prefix split on spaces, and its lower-case name.</summary>
	public sealed class CommandContext
	{
		public CommandContext(string text)
		{
			Text = text;
			Parts = text.Substring(1).Split(' ');
			Name = Parts[0].ToLower();
		}

		public string Text { get; }
		public string[] Parts { get; }
		public string Name { get; }

		public int ArgumentCount => Parts.Length - 1;

		/// <summary>Everything after the command name and its space, or empty.</summary>
		public string Rest => Text.Length <= Parts[0].Length + 2 ? "" : Text.Substring(Parts[0].Length + 2);

		public Player Player => Main.LocalPlayer;
	}
}
