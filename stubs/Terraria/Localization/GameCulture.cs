// Stand-in for the game's GameCulture: one of the languages the game can show, by its culture code.
using System.Collections.Generic;
using System.Globalization;

namespace Terraria.Localization
{
	public partial class GameCulture
	{
		public enum CultureName { English, German, Italian, French, Spanish, Russian, Chinese, Portuguese, Polish }

		private static readonly string[] Codes = { "en-US", "de-DE", "it-IT", "fr-FR", "es-ES", "ru-RU", "zh-Hans", "pt-BR", "pl-PL" };
		private static readonly Dictionary<CultureName, GameCulture> Cultures = new Dictionary<CultureName, GameCulture>();

		public static readonly GameCulture DefaultCulture = FromCultureName(CultureName.English);

		public readonly string Name;
		public readonly CultureInfo CultureInfo;

		public bool IsActive => Language.ActiveCulture == this;

		private GameCulture(string name)
		{
			Name = name;
			CultureInfo = new CultureInfo(name);
		}

		public static GameCulture FromCultureName(CultureName name)
		{
			lock (Cultures)
			{
				if (!Cultures.TryGetValue(name, out GameCulture culture))
					Cultures[name] = culture = new GameCulture(Codes[(int)name]);
				return culture;
			}
		}
	}
}
