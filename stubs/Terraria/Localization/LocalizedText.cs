// Stand-in for the game's LocalizedText: a key and the text shown for it.
namespace Terraria.Localization
{
	public partial class LocalizedText
	{
		public readonly string Key;

		public string Value { get; private set; }

		internal LocalizedText(string key, string text)
		{
			Key = key;
			Value = text;
		}

		public override string ToString() => Value;
	}
}
