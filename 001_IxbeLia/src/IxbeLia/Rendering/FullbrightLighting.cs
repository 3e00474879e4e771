using System;
using System.Globalization;
using IxbeLia.Core;
using Microsoft.Xna.Framework;

namespace IxbeLia.Rendering
{
	/// <summary>
	/// Fullbright: the least light any block can have, from 0 (the game's own light) to 1 (every
	/// block fully lit, lighting skipped). The game's lighting asks <see cref="Apply"/> for each color.
	/// </summary>
	public static class FullbrightLighting
	{
		[Setting("FullbrightLevel", Remembered = true, Min = 0d, Max = 1d)]
		public static float Level;

		/// <summary>The brightness .fb turns back on to.</summary>
		private static float _lastOn = 1f;

		public static bool Enabled => Level > 0f;

		/// <summary>Sets the least light (0 to 1); <paramref name="save"/> writes the settings.</summary>
		public static void Set(float level, bool save)
		{
			Level = MathHelper.Clamp(level, 0f, 1f);
			if (Level > 0f)
				_lastOn = Level;
			if (save)
				ClientSettings.Save();
		}

		/// <summary>Off, or back on at the brightness it had.</summary>
		public static void Toggle() => Set(Enabled ? 0f : _lastOn, true);

		/// <summary>A level read from the settings that is out of range is brought back into it.</summary>
		public static void OnSettingsLoaded() => Set(Level, false);

		/// <summary>The light of a block with fullbright: each channel at least the level.</summary>
		public static Color Apply(Color light)
		{
			if (Level <= 0f)
				return light;
			int least = (int)Math.Round(Level * 255f);
			return new Color(Math.Max(light.R, least), Math.Max(light.G, least), Math.Max(light.B, least), light.A);
		}

		/// <summary>.fb turns it on or off; .fb 75 sets the least light to 75%.</summary>
		internal static void FullbrightCommand(CommandContext command)
		{
			if (command.ArgumentCount > 0)
			{
				if (!float.TryParse(command.Parts[1].TrimEnd('%').Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float percent) || percent < 0f || percent > 100f)
				{
					ClientChat.Error("Usage: .fb [0-100]");
					return;
				}
				Set(percent / 100f, true);
			}
			else
				Toggle();
			ClientChat.Info(Enabled ? "Fullbright on (" + Math.Round(Level * 100f) + "%)." : "Fullbright off.");
		}
	}
}
