// Stand-in for the loading client's ParseableInt: a whole-number command argument.
using System.Globalization;

namespace Terraria_NorteVio
{
	public class ParseableInt
	{
		public long Value;

		/// <summary>Parses the text; on failure tells the player which argument (its position in the
		/// chat line, or -1 for none) is not a number.</summary>
		public bool TryParse(string text, int argument)
		{
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
			{
				Value = value;
				return true;
			}
			Utils.ChatMessage(argument < 0 ? $"'{text}' is not a number!" : $"Argument {argument} ('{text}') is not a number!");
			return false;
		}
	}
}
