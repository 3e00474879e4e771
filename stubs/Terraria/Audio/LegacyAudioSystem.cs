// Stand-in for the game's audio system: the music slots, holding the tracks that the game plays.
// Nothing is played here.
using Microsoft.Xna.Framework.Audio;

namespace Terraria.Audio
{
	public interface IAudioSystem { }

	public interface IAudioTrack
	{
		bool IsPlaying { get; }
		bool IsStopped { get; }
		void Stop(AudioStopOptions options);
	}

	public partial class LegacyAudioSystem : IAudioSystem
	{
		public IAudioTrack[] AudioTracks;
	}
}
