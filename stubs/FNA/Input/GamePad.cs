// Stand-in for FNA's game pad input: no pad is ever connected, so every state reads released.
namespace Microsoft.Xna.Framework
{
	public enum PlayerIndex { One, Two, Three, Four }
}

namespace Microsoft.Xna.Framework.Input
{
	public enum Buttons { Start = 16, Back = 32, LeftShoulder = 256, RightShoulder = 512, A = 4096, B = 8192, X = 16384, Y = 32768 }

	public struct GamePadButtons
	{
		public ButtonState A => ButtonState.Released;
		public ButtonState B => ButtonState.Released;
		public ButtonState X => ButtonState.Released;
		public ButtonState Y => ButtonState.Released;
		public ButtonState Start => ButtonState.Released;
		public ButtonState Back => ButtonState.Released;
		public ButtonState LeftShoulder => ButtonState.Released;
		public ButtonState RightShoulder => ButtonState.Released;
	}

	public struct GamePadDPad
	{
		public ButtonState Up => ButtonState.Released;
		public ButtonState Down => ButtonState.Released;
		public ButtonState Left => ButtonState.Released;
		public ButtonState Right => ButtonState.Released;
	}

	public struct GamePadThumbSticks
	{
		public Vector2 Left => Vector2.Zero;
	}

	public struct GamePadTriggers
	{
		public float Left => 0f;
		public float Right => 0f;
	}

	public struct GamePadState
	{
		/// <summary>
		/// Always false here, so no pad ever appears connected; FNA reports a pad that SDL sees
		/// plugged in, with its live buttons, sticks and triggers.
		/// </summary>
		public bool IsConnected => false;
		public GamePadButtons Buttons => new GamePadButtons();
		public GamePadDPad DPad => new GamePadDPad();
		public GamePadThumbSticks ThumbSticks => new GamePadThumbSticks();
		public GamePadTriggers Triggers => new GamePadTriggers();
		public bool IsButtonDown(Buttons button) => false;
	}

	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex) => new GamePadState();
	}
}
