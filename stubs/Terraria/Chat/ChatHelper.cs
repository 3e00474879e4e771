// Stand-in for the game's chat messages: a line the player sends goes the way the frame sends a
// typed line (Main.SendChatFromClient).
namespace Terraria.Chat
{
	public class ChatMessage
	{
		public string Text;

		public ChatMessage(string message) { Text = message; }
	}

	public static class ChatHelper
	{
		public static void SendChatMessageFromClient(ChatMessage message) => Main.SendChatFromClient(message.Text);
	}
}
