// Stand-in for the game's UIElement: a plain working element tree. Layout is computed from the
// StyleDimensions against the parent's inner box; mouse events are fired by UserInterface and
// bubble up to the parents. Drawing draws nothing of its own, only the children.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.UI
{
	public partial class UIElement : IComparable
	{
		public delegate void MouseEvent(UIMouseEvent evt, UIElement listeningElement);
		public delegate void ElementEvent(UIElement affectedElement);

		protected readonly List<UIElement> Elements = new List<UIElement>();
		public UIElement Parent { get; private set; }
		public StyleDimension Top;
		public StyleDimension Left;
		public StyleDimension Width;
		public StyleDimension Height;
		public StyleDimension MaxWidth = StyleDimension.Fill;
		public StyleDimension MaxHeight = StyleDimension.Fill;
		public StyleDimension MinWidth = StyleDimension.Empty;
		public StyleDimension MinHeight = StyleDimension.Empty;
		public float PaddingTop;
		public float PaddingLeft;
		public float PaddingRight;
		public float PaddingBottom;
		public float MarginTop;
		public float HAlign;
		public float VAlign;
		public bool OverflowHidden;
		public bool IgnoresMouseInteraction;
		protected CalculatedStyle _outerDimensions;
		protected CalculatedStyle _dimensions;
		protected CalculatedStyle _innerDimensions;
		private SnapPoint _snapPoint;

		private bool IsInitialized { get; set; }
		public bool IsMouseHovering { get; private set; }

		public event MouseEvent OnLeftMouseDown;
		public event MouseEvent OnLeftClick;
		public event MouseEvent OnLeftDoubleClick;
		public event MouseEvent OnRightClick;
		public event MouseEvent OnMouseOver;
		public event MouseEvent OnMouseOut;
		public event ElementEvent OnUpdate;

		public void Append(UIElement element)
		{
			element.Remove();
			element.Parent = this;
			Elements.Add(element);
			element.Recalculate();
		}

		public void Remove() => Parent?.RemoveChild(this);

		public void RemoveChild(UIElement child)
		{
			if (Elements.Remove(child))
				child.Parent = null;
		}

		public void RemoveAllChildren()
		{
			foreach (UIElement element in Elements)
				element.Parent = null;
			Elements.Clear();
		}

		private void ExecuteRecursively(Action<UIElement> action)
		{
			action(this);
			foreach (UIElement element in Elements.ToArray())
				element.ExecuteRecursively(action);
		}

		public void SetPadding(float pixels)
		{
			PaddingTop = PaddingLeft = PaddingRight = PaddingBottom = pixels;
		}

		public void CopyStyle(UIElement element)
		{
			Top = element.Top;
			Left = element.Left;
			Width = element.Width;
			Height = element.Height;
			PaddingTop = element.PaddingTop;
			PaddingLeft = element.PaddingLeft;
			PaddingRight = element.PaddingRight;
			PaddingBottom = element.PaddingBottom;
			HAlign = element.HAlign;
			VAlign = element.VAlign;
			MinWidth = element.MinWidth;
			MaxWidth = element.MaxWidth;
			MinHeight = element.MinHeight;
			MaxHeight = element.MaxHeight;
			Recalculate();
		}

		public CalculatedStyle GetOuterDimensions() => _outerDimensions;
		public CalculatedStyle GetDimensions() => _dimensions;
		public CalculatedStyle GetInnerDimensions() => _innerDimensions;

		/// <summary>The box the parent offers: its inner box, or the whole (UI-scaled) screen.</summary>
		protected virtual CalculatedStyle GetParentBox()
		{
			if (Parent != null)
				return Parent.GetInnerDimensions();
			float scale = Main.UIScale > 0f ? Main.UIScale : 1f;
			return new CalculatedStyle(0f, 0f, Main.screenWidth / scale, Main.screenHeight / scale);
		}

		public virtual void Recalculate()
		{
			CalculatedStyle parent = GetParentBox();
			float width = MathHelper.Clamp(Width.GetValue(parent.Width), MinWidth.GetValue(parent.Width), MaxWidth.GetValue(parent.Width));
			float height = MathHelper.Clamp(Height.GetValue(parent.Height), MinHeight.GetValue(parent.Height), MaxHeight.GetValue(parent.Height));
			height += MarginTop;
			float x = parent.X + Left.GetValue(parent.Width) + (parent.Width - width) * HAlign;
			float y = parent.Y + Top.GetValue(parent.Height) + (parent.Height - height) * VAlign;
			_outerDimensions = new CalculatedStyle(x, y, width, height);
			_dimensions = new CalculatedStyle(x, y + MarginTop, width, height - MarginTop);
			_innerDimensions = new CalculatedStyle(_dimensions.X + PaddingLeft, _dimensions.Y + PaddingTop, _dimensions.Width - PaddingLeft - PaddingRight, _dimensions.Height - PaddingTop - PaddingBottom);
			RecalculateChildren();
		}

		public virtual void RecalculateChildren()
		{
			foreach (UIElement element in Elements)
				element.Recalculate();
		}

		public virtual bool ContainsPoint(Vector2 point) => _dimensions.Contains(point);

		/// <summary>
		/// The sprite batch is ignored here, and the rectangle stays in UI units, exactly the inner
		/// box. The game's version takes the graphics device's scissor rectangle and scales the box
		/// to screen pixels before clipping it.
		/// </summary>
		public Rectangle GetClippingRectangle(SpriteBatch spriteBatch) => _innerDimensions.ToRectangle();

		/// <summary>The topmost element under the point that takes the mouse (children drawn last are on top).</summary>
		public UIElement GetElementAt(Vector2 point)
		{
			for (int i = Elements.Count - 1; i >= 0; i--)
			{
				UIElement child = Elements[i];
				if (!child.IgnoresMouseInteraction && child.ContainsPoint(point) && (!OverflowHidden || ContainsPoint(point)))
					return child.GetElementAt(point);
			}
			return IgnoresMouseInteraction || !ContainsPoint(point) ? null : this;
		}

		public void Initialize()
		{
			OnInitialize();
			IsInitialized = true;
		}

		public virtual void OnInitialize() { }

		public void Activate()
		{
			if (!IsInitialized)
				Initialize();
			OnActivate();
			foreach (UIElement element in Elements.ToArray())
				element.Activate();
		}

		public virtual void OnActivate() { }

		public void Deactivate()
		{
			OnDeactivate();
			foreach (UIElement element in Elements.ToArray())
				element.Deactivate();
		}

		public virtual void OnDeactivate() { }

		public virtual void Update(GameTime gameTime)
		{
			OnUpdate?.Invoke(this);
			foreach (UIElement element in Elements.ToArray())
				element.Update(gameTime);
		}

		public virtual void Draw(SpriteBatch spriteBatch)
		{
			DrawSelf(spriteBatch);
			DrawChildren(spriteBatch);
		}

		protected virtual void DrawSelf(SpriteBatch spriteBatch) { }

		/// <summary>Draws the children; with OverflowHidden, only those that reach into the inner box.</summary>
		protected virtual void DrawChildren(SpriteBatch spriteBatch)
		{
			foreach (UIElement element in Elements.ToArray())
			{
				CalculatedStyle box = element._dimensions;
				// Only the vertical extent is tested here, and a child that reaches partly outside
				// the inner box is still drawn whole. The game's UIElement instead clips
				// everything it draws to the inner box with a scissor rectangle.
				if (!OverflowHidden || (box.Y + box.Height > _innerDimensions.Y && box.Y < _innerDimensions.Y + _innerDimensions.Height))
					element.Draw(spriteBatch);
			}
		}

		public virtual void LeftMouseDown(UIMouseEvent evt)
		{
			OnLeftMouseDown?.Invoke(evt, this);
			Parent?.LeftMouseDown(evt);
		}

		public virtual void LeftClick(UIMouseEvent evt)
		{
			OnLeftClick?.Invoke(evt, this);
			Parent?.LeftClick(evt);
		}

		public virtual void LeftDoubleClick(UIMouseEvent evt)
		{
			OnLeftDoubleClick?.Invoke(evt, this);
			Parent?.LeftDoubleClick(evt);
		}

		public virtual void RightClick(UIMouseEvent evt)
		{
			OnRightClick?.Invoke(evt, this);
			Parent?.RightClick(evt);
		}

		public virtual void MouseOver(UIMouseEvent evt)
		{
			IsMouseHovering = true;
			OnMouseOver?.Invoke(evt, this);
			Parent?.MouseOver(evt);
		}

		public virtual void MouseOut(UIMouseEvent evt)
		{
			IsMouseHovering = false;
			OnMouseOut?.Invoke(evt, this);
			Parent?.MouseOut(evt);
		}

		public virtual void ScrollWheel(UIScrollWheelEvent evt)
		{
			Parent?.ScrollWheel(evt);
		}

		public void SetSnapPoint(string name, int id, Vector2? anchor = null, Vector2? offset = null)
		{
			_snapPoint = new SnapPoint(name, id, anchor ?? new Vector2(0.5f), offset ?? Vector2.Zero) ;
		}

		public bool GetSnapPoint(out SnapPoint point)
		{
			point = _snapPoint;
			_snapPoint?.Calculate(this);
			return point != null;
		}

		/// <summary>The snap points of this element and all below it, placed on their elements.</summary>
		public List<SnapPoint> GetSnapPoints()
		{
			List<SnapPoint> points = new List<SnapPoint>();
			ExecuteRecursively(e => { if (e.GetSnapPoint(out SnapPoint p)) points.Add(p); });
			return points;
		}

		public virtual int CompareTo(object obj) => 0;
	}
}
