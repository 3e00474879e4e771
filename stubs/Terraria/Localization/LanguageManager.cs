// Stand-in for the game's LanguageManager: the active culture and the loaded texts. No language
// files are read, so a key with no text stands for itself, as the game shows a missing key.
using System;
using System.Collections.Generic;

namespace Terraria.Localization
{
	public partial class LanguageManager
	{
		public static readonly LanguageManager Instance = new LanguageManager();

		private readonly Dictionary<string, LocalizedText> _texts = new Dictionary<string, LocalizedText>();

		public GameCulture ActiveCulture { get; private set; } = GameCulture.DefaultCulture;

		public event Action<LanguageManager> OnLanguageChanged;

		public void SetLanguage(GameCulture culture)
		{
			if (ActiveCulture == culture)
				return;
			ActiveCulture = culture;
			OnLanguageChanged?.Invoke(this);
		}

		public LocalizedText GetText(string key)
		{
			lock (_texts)
			{
				if (!_texts.TryGetValue(key, out LocalizedText text))
					_texts[key] = text = new LocalizedText(key, key);
				return text;
			}
		}

		public string GetTextValue(string key, params object[] args)
		{
			string value = GetText(key).Value;
			return args == null || args.Length == 0 ? value : string.Format(value, args);
		}
	}
}
