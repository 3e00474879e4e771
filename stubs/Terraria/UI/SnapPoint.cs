// Stand-in for the game's SnapPoint: a named gamepad target on a UI element, placed at an anchor
// (share of the element's size) plus an offset.
using Microsoft.Xna.Framework;

namespace Terraria.UI
{
	public partial class SnapPoint
	{
		private Vector2 _anchor;
		private Vector2 _offset;

		public SnapPoint(string name, int id, Vector2 anchor, Vector2 offset)
		{
			Name = name;
			Id = id;
			_anchor = anchor;
			_offset = offset;
		}

		public string Name { get; private set; }
		public int Id { get; private set; }
		public Vector2 Position { get; private set; }

		public void Calculate(UIElement element)
		{
			CalculatedStyle dimensions = element.GetDimensions();
			Position = dimensions.Position() + _offset + _anchor * new Vector2(dimensions.Width, dimensions.Height);
		}

		/// <summary>Sets the anchor, offset and id anew (the game's own member, under the name the code calls).</summary>
		public void ThisBellaTroHackThatChangesTheSnapPointsInfo(Vector2 anchor, Vector2 offset, int id)
		{
			_anchor = anchor;
			_offset = offset;
			Id = id;
		}
	}
}
