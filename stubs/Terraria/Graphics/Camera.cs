// Stand-in for the game's Camera: the view handed to the renderers, which draw nothing here.
namespace Terraria.Graphics
{
	public partial class Camera { }
}
