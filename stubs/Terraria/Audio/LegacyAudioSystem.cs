// Stand-in for the game's audio system: the music slots, holding the tracks that the game plays.
// The game's own tracks keep their state and play nothing.
using Microsoft.Xna.Framework.Audio;

namespace Terraria.Audio
{
	public interface IAudioSystem { }

	public interface IAudioTrack
	{
		bool IsPlaying { get; }
		bool IsStopped { get; }
		void Stop(AudioStopOptions options);
		void Play();
		void SetVariable(string variableName, float value);
		void Update();
	}

	/// <summary>One of the game's music tracks: playing, stopped and its volume, and no sound.</summary>
	public class SilentAudioTrack : IAudioTrack
	{
		public bool IsPlaying { get; private set; }
		public bool IsStopped => !IsPlaying;
		public float Volume;

		public void Play() => IsPlaying = true;
		public void Stop(AudioStopOptions options) => IsPlaying = false;
		public void SetVariable(string variableName, float value)
		{
			if (variableName == "Volume")
				Volume = value;
		}
		public void Update() { }
	}

	public partial class LegacyAudioSystem : IAudioSystem
	{
		/// <summary>The game's music slots (MusicID numbers).</summary>
		public const int MusicCount = 92;

		public IAudioTrack[] AudioTracks = NewTracks();

		/// <summary>The content sources (resource packs) were applied again: every slot gets its track anew.</summary>
		public void UseSources()
		{
			OnBeforeSources(this);
			foreach (IAudioTrack track in AudioTracks)
				track?.Stop(AudioStopOptions.Immediate);
			AudioTracks = NewTracks();
		}

		/// <summary>Before the tracks are made anew from the sources.</summary>
		static partial void OnBeforeSources(LegacyAudioSystem audio);

		static IAudioTrack[] NewTracks()
		{
			var tracks = new IAudioTrack[MusicCount];
			for (int i = 1; i < tracks.Length; i++)
				tracks[i] = new SilentAudioTrack();
			return tracks;
		}
	}
}
