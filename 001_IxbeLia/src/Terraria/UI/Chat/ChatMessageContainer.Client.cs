using Microsoft.Xna.Framework;

namespace Terraria.UI.Chat
{
	// The client's additions to a chat message: another text shown in place of the original (a
	// translation, decoded secret chat), while the original stays for copying and hovering.
	public partial class ChatMessageContainer
	{
		private string _shown;
		private string _shownFor;

		/// <summary>True while another text stands in for this message's own (and the message hasn't been changed since).</summary>
		public bool ShowsTranslation => _shown != null && _shownFor == OriginalText;

		/// <summary>The text the chat shows for this message.</summary>
		public string ShownText => ShowsTranslation ? _shown : OriginalText;

		/// <summary>Shows the text in place of the message's own; null shows its own again.</summary>
		public void ShowInstead(string text)
		{
			_shown = text;
			_shownFor = OriginalText;
			Parse(ShownText);
		}

		// Addresses in the shown lines become links.
		partial void OnParsed(System.Collections.Generic.List<System.Collections.Generic.List<TextSnippet>> lines) => IxbeLia.Community.ChatLinks.Linkify(lines);
	}
}
