// Stand-in for the game's Gore: plain state of a piece of debris (none is ever made).
namespace Terraria
{
	public partial class Gore
	{
		public bool active;
	}
}
