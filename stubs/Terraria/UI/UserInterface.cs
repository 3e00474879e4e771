// Stand-in for the game's UIState, UserInterface and UI events. UserInterface holds one state,
// reads the mouse from Main.mouseX/mouseY/mouseLeft/mouseRight each update and fires the
// elements' over/out, down/up, click and double-click events; Draw draws the state's tree.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.UI
{
	public partial class UIEvent
	{
		public readonly UIElement Target;

		public UIEvent(UIElement target) { Target = target; }
	}

	public partial class UIMouseEvent : UIEvent
	{
		public readonly Vector2 MousePosition;

		public UIMouseEvent(UIElement target, Vector2 mousePosition) : base(target) { MousePosition = mousePosition; }
	}

	public partial class UIScrollWheelEvent : UIMouseEvent
	{
		public readonly int ScrollWheelValue;

		public UIScrollWheelEvent(UIElement target, Vector2 mousePosition, int scrollWheelValue) : base(target, mousePosition) { ScrollWheelValue = scrollWheelValue; }
	}

	public partial class UIState : UIElement
	{
		public UIState()
		{
			Width = StyleDimension.Fill;
			Height = StyleDimension.Fill;
		}

		/// <summary>Runs every update before the mouse is read.</summary>
		public virtual void PreUpdate() { }
	}

	public partial class UserInterface
	{
		private const int DoubleClickMilliseconds = 500;
		public static UserInterface ActiveInstance = new UserInterface();
		private UIState _currentState;
		private UIElement _lastElementHover;
		private UIElement _lastElementLeftDown;
		private UIElement _lastElementRightDown;
		private UIElement _lastElementClicked;
		private int _lastClickTime;
		private bool _wasLeftDown;
		private bool _wasRightDown;
		private int _lastScrollWheel;
		public Vector2 MousePosition;

		public UIState CurrentState => _currentState;

		public void SetState(UIState state)
		{
			if (state == _currentState)
				return;
			_currentState?.Deactivate();
			_currentState = state;
			ResetLasts();
			if (state != null)
			{
				ActiveInstance = this;
				state.Activate();
				state.Recalculate();
			}
		}

		private void ResetLasts()
		{
			_lastElementHover?.MouseOut(new UIMouseEvent(_lastElementHover, MousePosition));
			_lastElementHover = _lastElementLeftDown = _lastElementRightDown = _lastElementClicked = null;
		}

		public void Recalculate() => _currentState?.Recalculate();

		/// <summary>Reads the mouse (in UI coordinates) and fires the events on the element under it, then updates the state.</summary>
		public void Update(GameTime time)
		{
			if (_currentState == null)
				return;
			ActiveInstance = this;
			_currentState.PreUpdate();
			float scale = Main.UIScale > 0f ? Main.UIScale : 1f;
			MousePosition = new Vector2(Main.mouseX, Main.mouseY) / scale;
			bool leftDown = Main.mouseLeft, rightDown = Main.mouseRight;
			UIElement target = _currentState.GetElementAt(MousePosition);
			if (target != _lastElementHover)
			{
				_lastElementHover?.MouseOut(new UIMouseEvent(_lastElementHover, MousePosition));
				target?.MouseOver(new UIMouseEvent(target, MousePosition));
				_lastElementHover = target;
			}
			if (leftDown && !_wasLeftDown && target != null)
			{
				_lastElementLeftDown = target;
				target.LeftMouseDown(new UIMouseEvent(target, MousePosition));
			}
			else if (!leftDown && _wasLeftDown && _lastElementLeftDown != null)
			{
				UIElement down = _lastElementLeftDown;
				if (down.ContainsPoint(MousePosition))
				{
					down.LeftClick(new UIMouseEvent(down, MousePosition));
					if (down == _lastElementClicked && Environment.TickCount - _lastClickTime < DoubleClickMilliseconds)
					{
						down.LeftDoubleClick(new UIMouseEvent(down, MousePosition));
						_lastElementClicked = null;
					}
					else
					{
						_lastElementClicked = down;
						_lastClickTime = Environment.TickCount;
					}
				}
				// A release sends no mouse-up event to the pressed element, only the click and
				// double click above. The game's UserInterface also tells that element the button
				// went up, whether or not the release lands on it.
				_lastElementLeftDown = null;
			}
			// Pressing the right button only records the element here and fires nothing. The
			// game's version also sends a right-mouse-down event to it.
			if (rightDown && !_wasRightDown && target != null)
				_lastElementRightDown = target;
			else if (!rightDown && _wasRightDown && _lastElementRightDown != null)
			{
				UIElement down = _lastElementRightDown;
				if (down.ContainsPoint(MousePosition))
					down.RightClick(new UIMouseEvent(down, MousePosition));
				_lastElementRightDown = null;
			}
			int wheel = ScrollWheelValue();
			if (wheel != _lastScrollWheel && target != null)
				target.ScrollWheel(new UIScrollWheelEvent(target, MousePosition, wheel - _lastScrollWheel));
			_lastScrollWheel = wheel;
			_wasLeftDown = leftDown;
			_wasRightDown = rightDown;
			_currentState?.Update(time);
		}

		private static int ScrollWheelValue() => Microsoft.Xna.Framework.Input.Mouse.GetState().ScrollWheelValue;

		public void Draw(SpriteBatch spriteBatch, GameTime time)
		{
			if (_currentState == null)
				return;
			ActiveInstance = this;
			_currentState.Draw(spriteBatch);
		}
	}
}
