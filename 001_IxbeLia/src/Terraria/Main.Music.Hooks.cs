using IxbeLia.Music;
using IxbeLia.Songs;

namespace Terraria
{
	// The client's side of the game's music hook points.
	public partial class Main
	{
		/// <summary>The picker reads the weather after the soundtrack switches had their say; the game's music gives way to songs, videos and games.</summary>
		static partial void OnPickMusic(ref float loudness)
		{
			AudioTweaks.ApplyWeatherMusicOverrides();
			loudness = MediaFocus.SilencesGameMusic ? 0f : loudness * SongPlayer.GameMusicScale * MediaFocus.GameSoundScale;
		}
	}
}

namespace Terraria.Audio
{
	public partial class LegacyAudioSystem
	{
		/// <summary>The title slot holds the game's own track again before the sources make it anew.</summary>
		static partial void OnBeforeSources(LegacyAudioSystem audio) => TitleMusic.BeforeSources(audio);
	}
}
