// Stand-in for the game's PaintID: every paint, as the paint commands name any id below Count.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class PaintID
	{
		public const byte None = 0;
		public const byte NoPaint = 0; // the client's name for None
		public const byte RedPaint = 1;
		public const byte OrangePaint = 2;
		public const byte YellowPaint = 3;
		public const byte LimePaint = 4;
		public const byte GreenPaint = 5;
		public const byte TealPaint = 6;
		public const byte CyanPaint = 7;
		public const byte SkyBluePaint = 8;
		public const byte BluePaint = 9;
		public const byte PurplePaint = 10;
		public const byte VioletPaint = 11;
		public const byte PinkPaint = 12;
		public const byte DeepRedPaint = 13;
		public const byte DeepOrangePaint = 14;
		public const byte DeepYellowPaint = 15;
		public const byte DeepLimePaint = 16;
		public const byte DeepGreenPaint = 17;
		public const byte DeepTealPaint = 18;
		public const byte DeepCyanPaint = 19;
		public const byte DeepSkyBluePaint = 20;
		public const byte DeepBluePaint = 21;
		public const byte DeepPurplePaint = 22;
		public const byte DeepVioletPaint = 23;
		public const byte DeepPinkPaint = 24;
		public const byte BlackPaint = 25;
		public const byte WhitePaint = 26;
		public const byte GrayPaint = 27;
		public const byte BrownPaint = 28;
		public const byte ShadowPaint = 29;
		public const byte NegativePaint = 30;
		public const byte IlluminantPaint = 31;
		public const byte Count = 32;

		public static readonly IdDictionary Search = IdDictionary.Create<PaintID, byte>();
	}
}
