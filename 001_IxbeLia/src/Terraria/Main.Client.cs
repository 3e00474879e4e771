using IxbeLia.Core;

namespace Terraria
{
	// The client's additions to the game's Main: sending a chat line from the client's own code.
	public partial class Main
	{
		/// <summary>
		/// Sends a chat line as if the player had typed and submitted it: a line alone goes through the
		/// client's commands and chat filters first; <paramref name="extra"/> (links or data that ride with
		/// the line) goes out after the text untouched.
		/// </summary>
		public static void SubmitChatLine(string text, string extra = null)
		{
			text = text ?? "";
			if (extra == null && ClientLifecycle.SubmitChat(text))
				return;
			SendChatFromClient(extra == null ? text : text.Trim().Length == 0 ? extra : text + " " + extra);
		}

		/// <summary>Sends the line exactly as it is, past the client's commands and filters.</summary>
		public static void SendRawChat(string text) => SendChatFromClient(text);
	}
}
