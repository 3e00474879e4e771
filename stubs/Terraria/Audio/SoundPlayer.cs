// Stand-in for the game's SoundPlayer: it holds no playing sounds, so there is nothing to stop.
namespace Terraria.Audio
{
	public partial class SoundPlayer
	{
		public void StopAll() { }
	}
}
