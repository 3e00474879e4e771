// Stand-in for the game's LegacySoundStyle: a sound id and its style number.
namespace Terraria.Audio
{
	public partial class LegacySoundStyle
	{
		public int SoundId { get; private set; }
		public int Style { get; private set; }

		public LegacySoundStyle(int soundId, int style)
		{
			SoundId = soundId;
			Style = style;
		}
	}
}
