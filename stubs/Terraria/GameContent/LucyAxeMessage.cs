// Stand-in for the game's LucyAxeMessage: Lucy the Axe's speech popups. The stand-in keeps the
// last message asked for; nothing is drawn or sent.
using Microsoft.Xna.Framework;

namespace Terraria.GameContent
{
	public static partial class LucyAxeMessage
	{
		public enum MessageSource { Idle, Storage, ThrownAway, PickedUp, ChoppedTree, ChoppedGemTree, ChoppedCactus, Count }

		public static MessageSource LastSource;
		public static Vector2 LastPosition;

		public static void Create(MessageSource source, Vector2 position, Vector2 velocity, bool sync, byte variation)
		{
			LastSource = source;
			LastPosition = position;
		}
	}
}
