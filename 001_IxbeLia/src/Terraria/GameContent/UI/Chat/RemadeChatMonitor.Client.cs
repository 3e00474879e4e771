using System.Collections.Generic;
using IxbeLia.ChatImages;
using IxbeLia.Community;
using Microsoft.Xna.Framework;
using Terraria.UI.Chat;

namespace Terraria.GameContent.UI.Chat
{
	// The client's side of the chat list: its newest message, taking a message out, and the
	// receive path every added message goes through (merged spam, records between IxbeLia
	// players, secret chat and picture codes shown decoded, lines held back for translation).
	public partial class RemadeChatMonitor
	{
		/// <summary>The message added last; null when the chat is empty.</summary>
		public ChatMessageContainer Newest => _messages.Count > 0 ? _messages[0] : null;

		public void Remove(ChatMessageContainer message) => _messages.Remove(message);

		partial void OnAddNewMessage(ChatMessageContainer message, List<ChatMessageContainer> messages, Color color, int widthLimitInPixels, ref bool handled)
		{
			string text = message.OriginalText;
			if (ChatTools.TryMergeSpamMessage(messages, text, color, widthLimitInPixels))
			{
				handled = true;
				return;
			}
			string carried = ChatData.Receive(text);
			if (carried == "")
			{
				handled = true;
				return;
			}
			string shown = PictureCodes.ExpandShown(SecretChat.Expand(carried ?? text), text);
			if (shown != text)
				message.ShowInstead(shown);
			handled = IncomingTranslation.TryHold(message, messages);
		}
	}
}
