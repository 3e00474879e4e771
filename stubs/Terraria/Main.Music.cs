// Stand-in for the game's music picker and player: once an update it picks the track for where the
// player is (the title track on the menu; day, night, windy day or storm in a world), fades it in and
// the others out, and hands each playing track its volume. The tracks themselves play nothing
// (Audio/LegacyAudioSystem.cs).
using Microsoft.Xna.Framework.Audio;
using Terraria.Audio;

namespace Terraria
{
	public partial class Main
	{
		public const int MusicOverworldDay = 1, MusicNight = 3, MusicWindyDay = 44, MusicTitleScreen = 51, MusicStorm = 52;

		/// <summary>The track the picker chose this update.</summary>
		public static int newMusic;

		private static bool _sourcesApplied;

		/// <summary>The picker, before it reads the weather: where the game was patched to let the client change what it reads and how loud (0 to 1) the music plays.</summary>
		static partial void OnPickMusic(ref float loudness);

		public static void UpdateAudio()
		{
			if (!(audioSystem is LegacyAudioSystem legacy))
				return;
			// The game applies its content sources once when it starts.
			if (!_sourcesApplied)
			{
				_sourcesApplied = true;
				legacy.UseSources();
			}
			float loudness = 1f;
			OnPickMusic(ref loudness);
			newMusic = gameMenu ? MusicTitleScreen
				: _shouldUseStormMusic ? MusicStorm
				: dayTime && _shouldUseWindyDayMusic ? MusicWindyDay
				: dayTime ? MusicOverworldDay : MusicNight;

			IAudioTrack[] tracks = legacy.AudioTracks;
			for (int i = 1; i < tracks.Length && i < musicFade.Length; i++)
			{
				IAudioTrack track = tracks[i];
				if (track == null)
					continue;
				// A track fades in over a second, and out over two.
				musicFade[i] = i == newMusic ? System.Math.Min(1f, musicFade[i] + 1f / 60f) : System.Math.Max(0f, musicFade[i] - 1f / 120f);
				if (i == newMusic && !track.IsPlaying)
					track.Play();
				else if (i != newMusic && musicFade[i] <= 0f && track.IsPlaying)
					track.Stop(AudioStopOptions.Immediate);
				if (track.IsPlaying)
				{
					track.SetVariable("Volume", musicFade[i] * musicVolume * loudness);
					track.Update();
				}
			}
		}
	}
}
