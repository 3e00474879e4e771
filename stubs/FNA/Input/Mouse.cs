// Stand-in for FNA's mouse input. No device is read: the headless loop feeds the state through
// Feed (a stand-in member).
namespace Microsoft.Xna.Framework.Input
{
	public enum ButtonState { Released, Pressed }

	public struct MouseState
	{
		public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton, ButtonState xButton1, ButtonState xButton2)
		{
			X = x; Y = y; ScrollWheelValue = scrollWheel; LeftButton = leftButton; MiddleButton = middleButton;
			RightButton = rightButton; XButton1 = xButton1; XButton2 = xButton2;
		}

		public int X { get; }
		public int Y { get; }
		public int ScrollWheelValue { get; }
		public ButtonState LeftButton { get; }
		public ButtonState MiddleButton { get; }
		public ButtonState RightButton { get; }
		public ButtonState XButton1 { get; }
		public ButtonState XButton2 { get; }
		public Point Position => new Point(X, Y);
	}

	public static class Mouse
	{
		private static MouseState state;

		public static MouseState GetState() => state;

		public static void SetPosition(int x, int y) =>
			state = new MouseState(x, y, state.ScrollWheelValue, state.LeftButton, state.MiddleButton, state.RightButton, state.XButton1, state.XButton2);

		/// <summary>Stand-in only: sets the mouse state seen from now on.</summary>
		public static void Feed(MouseState next) => state = next;
	}
}
