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
			byte author = Speaker(text);
			IxbeLia.Assistant.AiAssistant.OnChatMessage(text, 255);
			IncomingTranslation.BeginMessage(text, author);
			handled = IncomingTranslation.TryHold(message, messages);
			IncomingTranslation.EndMessage();
		}

		// Where each drawn message lies, for copying and translating it with a right click.
		partial void OnBeginDrawChat() => ChatCopy.BeginFrame();

		partial void OnDrawChatLine(ChatMessageContainer message, TextSnippet[] line, Vector2 position, bool drawingPlayerChat) =>
			ChatCopy.TrackLine(message, line, position, drawingPlayerChat);

		partial void OnEndDrawChat() => ChatCopy.EndFrame();

		/// <summary>The player whose line it is, by the name the game puts before a player's line ("&lt;name&gt; text"); 255 for any other line.</summary>
		private static byte Speaker(string text)
		{
			if (text == null || !text.StartsWith("<"))
				return 255;
			int end = text.IndexOf("> ", System.StringComparison.Ordinal);
			string name = end > 1 ? text.Substring(1, end - 1) : null;
			for (int i = 0; i < Main.maxPlayers && name != null; i++)
				if (Main.player[i] != null && Main.player[i].active && Main.player[i].name == name)
					return (byte)i;
			return 255;
		}
	}
}
