// Stand-in for the game's ChatMessageContainer: one chat message, kept as its text and colour
// and parsed into lines of snippets.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Terraria.UI.Chat
{
	public partial class ChatMessageContainer
	{
		public string OriginalText;
		private Color _color;
		private int _widthLimitInPixels;
		private List<TextSnippet[]> _parsedText = new List<TextSnippet[]>();

		public void SetContents(string text, Color color, int widthLimitInPixels = -1)
		{
			OriginalText = text;
			_color = color;
			_widthLimitInPixels = widthLimitInPixels;
			Refresh();
		}

		/// <summary>Parses the text again into its lines.</summary>
		private void Refresh()
		{
			_parsedText.Clear();
			foreach (string line in (OriginalText ?? "").Split('\n'))
				_parsedText.Add(ChatManager.ParseMessage(line, _color).ToArray());
		}
	}
}
