// Stand-in for the game's SoundEngine: the calls are taken and nothing is played, so no sound
// instance comes back.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Terraria.Audio
{
	public static partial class SoundEngine
	{
		public static SoundPlayer SoundPlayer = new SoundPlayer();

		public static SoundEffectInstance PlaySound(int type, int x = -1, int y = -1, int Style = 1, float volumeScale = 1f, float pitchOffset = 0f) => null;

		public static SoundEffectInstance PlaySound(LegacySoundStyle type, int x = -1, int y = -1) => null;

		public static SoundEffectInstance PlaySound(LegacySoundStyle type, int x, int y, float pitchOffset, float volumeScale) => null;

		public static SoundEffectInstance PlaySound(LegacySoundStyle type, Vector2 position) => null;

		public static SoundEffectInstance PlaySound(LegacySoundStyle type, Vector2 position, float pitchOffset, float volumeScale) => null;
	}
}
