using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Menu
{
	/// <summary>The client's own title look: its tree (the panel button's icon) and its title music.</summary>
	public static class ClientLogo
	{
		/// <summary>Off: the game's own title screen and music.</summary>
		[Setting("ClientLogo")] public static bool Enabled = true;

		private static Texture2D _tree;

		/// <summary>The tree icon: the art is not in the tree, so this is a plain placeholder square.</summary>
		public static Texture2D Tree
		{
			get
			{
				if (_tree == null || _tree.IsDisposed)
				{
					_tree = new Texture2D(Main.instance.GraphicsDevice, 16, 16);
					Color[] pixels = new Color[16 * 16];
					for (int i = 0; i < pixels.Length; i++)
						pixels[i] = new Color(60, 150, 80);
					_tree.SetData(pixels);
				}
				return _tree;
			}
		}
	}
}
