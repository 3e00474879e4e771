// Stand-in for the game's chat monitor: the list of chat messages shown to the player (newest
// first), drawn above the chat bar, and the chat tags the game itself handles.
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Terraria.UI.Chat;

namespace Terraria.GameContent.UI.Chat
{
	public interface IChatMonitor
	{
		void NewText(string newText, byte R = 255, byte G = 255, byte B = 255);
		void Clear();
		void Offset(int linesOffset);
	}

	public partial class RemadeChatMonitor : IChatMonitor
	{
		private const int MaxMessages = 500;
		private int _startChatLine;
		private List<ChatMessageContainer> _messages = new List<ChatMessageContainer>();

		public void NewText(string newText, byte R = 255, byte G = 255, byte B = 255) => AddNewMessage(newText, new Color(R, G, B));

		/// <summary>Where the shipped game was patched to call the client: a message about to be
		/// added; set handled when the client took it (merged it or holds it back).</summary>
		partial void OnAddNewMessage(ChatMessageContainer message, List<ChatMessageContainer> messages, Color color, int widthLimitInPixels, ref bool handled);

		public void AddNewMessage(string text, Color color, int widthLimitInPixels = -1)
		{
			ChatMessageContainer message = new ChatMessageContainer();
			message.SetContents(text, color, widthLimitInPixels);
			bool handled = false;
			OnAddNewMessage(message, _messages, color, widthLimitInPixels, ref handled);
			if (handled)
				return;
			_messages.Insert(0, message);
			if (_messages.Count > MaxMessages)
				_messages.RemoveAt(MaxMessages);
		}

		public void Clear()
		{
			_messages.Clear();
			_startChatLine = 0;
		}

		/// <summary>Where the shipped game was patched to call the client: around the chat's draw, and for each line drawn.</summary>
		partial void OnBeginDrawChat();
		partial void OnDrawChatLine(ChatMessageContainer message, TextSnippet[] line, Vector2 position, bool drawingPlayerChat);
		partial void OnEndDrawChat();

		/// <summary>The newest lines above the chat bar, newest lowest (more while the chat is open); the snippet under
		/// the mouse is hovered, and clicked while the chat is open.</summary>
		public void DrawChat(bool drawingPlayerChat)
		{
			OnBeginDrawChat();
			int room = drawingPlayerChat ? 15 : 10;
			Vector2 position = new Vector2(88, Main.screenHeight - 36);
			for (int m = _startChatLine; m < _messages.Count && room > 0; m++)
				for (int l = _messages[m].LineCount - 1; l >= 0 && room > 0; l--, room--)
				{
					position.Y -= 21;
					TextSnippet[] line = _messages[m].GetLine(l);
					ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, FontAssets.MouseText.Value, line, position, 0f, Vector2.Zero, Vector2.One, out int hovered);
					OnDrawChatLine(_messages[m], line, position, drawingPlayerChat);
					if (hovered < 0)
						continue;
					line[hovered].OnHover();
					if (drawingPlayerChat && Main.mouseLeft && Main.mouseLeftRelease)
						line[hovered].OnClick();
				}
			OnEndDrawChat();
		}

		/// <summary>Scrolls the shown lines, kept within the messages there are.</summary>
		public void Offset(int linesOffset) => _startChatLine = System.Math.Max(0, System.Math.Min(_startChatLine + linesOffset, _messages.Count - 1));
	}

	/// <summary>"[c/RRGGBB:text]": the text in that colour.</summary>
	public partial class ColorTagHandler : ITagHandler
	{
		public TextSnippet Parse(string text, Color baseColor = default, string options = null)
		{
			if (!int.TryParse(options, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
				return new TextSnippet(text, baseColor);
			return new TextSnippet(text, new Color((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255, baseColor.A));
		}
	}

	/// <summary>"[n:name]": a player's name.</summary>
	public partial class NameTagHandler : ITagHandler
	{
		public TextSnippet Parse(string text, Color baseColor = default, string options = null) => new TextSnippet("<" + text.Replace("\\[", "[").Replace("\\]", "]") + ">", baseColor);

		public static string GenerateTag(string name) => "[n:" + name.Replace("[", "\\[").Replace("]", "\\]") + "]";
	}

	/// <summary>"[g:name]": a controller glyph; shown as its name.</summary>
	public partial class GlyphTagHandler : ITagHandler
	{
		public static float GlyphsScale = 1f;

		public TextSnippet Parse(string text, Color baseColor = default, string options = null) => new TextSnippet(text, baseColor, GlyphsScale);
	}
}
