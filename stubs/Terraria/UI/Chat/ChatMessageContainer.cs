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
		private void Refresh() => Parse(OriginalText);

		/// <summary>Where the shipped game was patched to call the client: a message's lines, parsed, before they are kept for drawing.</summary>
		partial void OnParsed(List<List<TextSnippet>> lines);

		private void Parse(string text)
		{
			var lines = new List<List<TextSnippet>>();
			foreach (string line in (text ?? "").Split('\n'))
				lines.Add(ChatManager.ParseMessage(line, _color));
			OnParsed(lines);
			_parsedText = lines.ConvertAll(line => line.ToArray());
		}

		public int LineCount => _parsedText.Count;

		public TextSnippet[] GetLine(int index) => _parsedText[index];
	}
}
