// Stand-in for the game's SoundID: the sound types the client plays (legacy int types) and the
// styles it plays as LegacySoundStyle, with the game's numbers.
using Terraria.Audio;

namespace Terraria.ID
{
	public partial class SoundID
	{
		public const int Dig = 0;
		public const int PlayerHit = 1;
		public const int Item = 2;
		public const int PlayerKilled = 5;
		public const int Grab = 7;
		public const int MenuOpen = 10;
		public const int MenuClose = 11;
		public const int MenuTick = 12;
		public const int Tink = 21;
		public const int Unlock = 22;
		public const int CoinPickup = 38;

		public static readonly LegacySoundStyle NPCHit1 = new LegacySoundStyle(3, 1);
		public static readonly LegacySoundStyle Item1 = new LegacySoundStyle(2, 1);
		public static readonly LegacySoundStyle Item2 = new LegacySoundStyle(2, 2);
		public static readonly LegacySoundStyle Item4 = new LegacySoundStyle(2, 4);
		public static readonly LegacySoundStyle Item6 = new LegacySoundStyle(2, 6);
		public static readonly LegacySoundStyle Item10 = new LegacySoundStyle(2, 10);
		public static readonly LegacySoundStyle Item14 = new LegacySoundStyle(2, 14);
		public static readonly LegacySoundStyle Item16 = new LegacySoundStyle(2, 16);
		public static readonly LegacySoundStyle Item26 = new LegacySoundStyle(2, 26);
		public static readonly LegacySoundStyle Item35 = new LegacySoundStyle(2, 35);
		public static readonly LegacySoundStyle Item37 = new LegacySoundStyle(2, 37);
		public static readonly LegacySoundStyle Item44 = new LegacySoundStyle(2, 44);
		public static readonly LegacySoundStyle Item47 = new LegacySoundStyle(2, 47);
		public static readonly LegacySoundStyle Item173 = new LegacySoundStyle(2, 173);
		// Trackable sounds (type 42): their indexes in the game's trackable list are not known here.
		public static readonly LegacySoundStyle AchievementComplete = new LegacySoundStyle(42, 0);
		public static readonly LegacySoundStyle LucyTheAxeTalk = new LegacySoundStyle(42, 1);
	}
}
