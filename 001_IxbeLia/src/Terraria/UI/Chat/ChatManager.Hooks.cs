using System.Text.RegularExpressions;
using IxbeLia.Items;
using IxbeLia.Sharing;
using Microsoft.Xna.Framework;

namespace Terraria.UI.Chat
{
	// The client's side of the chat tag hook: item tags that carry a share (character, style, schematic,
	// file) draw as its card, and an IxbeLia item's tag shows the item once its design is here (asked
	// for over the pipe until then).
	public static partial class ChatManager
	{
		private static readonly Regex ItemCode = new Regex(@"(?:^|,)c([0-9a-fA-F]{8})");

		static partial void OnParseTag(string tag, string options, string text, Color baseColor, ref TextSnippet snippet)
		{
			if (options == null || options.Length == 0 || (tag != "i" && tag != "item"))
				return;
			if ("kywa".IndexOf(options[0]) >= 0)
			{
				snippet = ShareChat.Snippet(options);
				return;
			}
			Match code = ItemCode.Match(options);
			if (!code.Success)
				return;
			if (ItemShare.TryGet(code.Groups[1].Value, out ItemDesign design))
				snippet = new TextSnippet("[" + (string.IsNullOrEmpty(design.Name) ? Lang.GetItemNameValue(design.Type) : design.Name) + "]", baseColor);
			else
				ItemShare.Missing(code.Groups[1].Value);
		}
	}
}
