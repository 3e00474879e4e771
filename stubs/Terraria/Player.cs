// Stand-in for the game's Player: plain state.
using Microsoft.Xna.Framework;

namespace Terraria
{
	public partial class Player
	{
		public int whoAmI;
		public bool active;
		public string name = "";
		public Vector2 position;
		public Vector2 velocity;
		public int width = 20;
		public int height = 42;

		public Vector2 Center
		{
			get => new Vector2(position.X + width / 2f, position.Y + height / 2f);
			set => position = new Vector2(value.X - width / 2f, value.Y - height / 2f);
		}
	}
}
