// Stand-in for the game's Language: the static way in to LanguageManager.Instance.
namespace Terraria.Localization
{
	public static partial class Language
	{
		public static GameCulture ActiveCulture => LanguageManager.Instance.ActiveCulture;

		public static LocalizedText GetText(string key) => LanguageManager.Instance.GetText(key);

		public static string GetTextValue(string key, params object[] args) => LanguageManager.Instance.GetTextValue(key, args);
	}
}
