// Stand-in for the game's world generation namespace: the client's files import it, but the
// stand-in generates no world, so its variables class holds nothing.
namespace Terraria.WorldBuilding
{
	public static partial class GenVars
	{
	}
}
