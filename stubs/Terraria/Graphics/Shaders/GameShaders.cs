// Stand-in for the game's GameShaders. The client names this namespace (InitData) and calls no
// shader, so it holds nothing.
namespace Terraria.Graphics.Shaders
{
	public static partial class GameShaders { }
}
