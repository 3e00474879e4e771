// Stand-in for the game's gamepad navigation of the UI: the link points (made on first use),
// their positions and neighbours, and the point in focus. The headless game has no gamepad, so
// nothing moves the focus but ChangePoint.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Terraria.UI.Gamepad
{
	public partial class UILinkPoint
	{
		public int ID;
		public bool Enabled = true;
		public Vector2 Position;
		public int Left = -1;
		public int Right = -1;
		public int Up = -1;
		public int Down = -1;

		public UILinkPoint(int id, bool enabled, int left, int right, int up, int down)
		{
			ID = id;
			Enabled = enabled;
			SetLinks(left, right, up, down);
		}

		public void SetLinks(int left, int right, int up, int down)
		{
			Left = left;
			Right = right;
			Up = up;
			Down = down;
		}
	}

	public static partial class UILinkPointNavigator
	{
		public static class Shortcuts
		{
			public static int BackButtonCommand;
		}

		/// <summary>The link points by id; a point is made the first time its id is asked for.</summary>
		public class PointTable : Dictionary<int, UILinkPoint>
		{
			public new UILinkPoint this[int id]
			{
				get
				{
					if (!TryGetValue(id, out UILinkPoint point))
						Add(id, point = new UILinkPoint(id, true, -1, -1, -1, -1));
					return point;
				}
			}
		}

		public static readonly PointTable Points = new PointTable();
		public static int CurrentPoint { get; private set; } = -1;

		public static void ChangePoint(int PointID) => CurrentPoint = PointID;

		public static void SetPosition(int ID, Vector2 Position) => Points[ID].Position = Position;
	}
}
