// Stand-in for the game's UIList and UIScrollbar: a working list that stacks its items top to
// bottom, sorts them, and scrolls its view with the scroll bar and the mouse wheel.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Terraria.UI;

namespace Terraria.GameContent.UI.Elements
{
	public partial class UIList : UIElement, IEnumerable<UIElement>
	{
		protected List<UIElement> _items = new List<UIElement>();
		protected UIScrollbar _scrollbar;
		private float _innerListHeight;
		private float _laidOutAt;
		public float ListPadding = 5f;
		public Action<List<UIElement>> ManualSortMethod;

		public UIList()
		{
			OverflowHidden = true;
		}

		public int Count => _items.Count;

		private float ViewPosition
		{
			get => _scrollbar?.ViewPosition ?? 0f;
			set { if (_scrollbar != null) _scrollbar.ViewPosition = value; }
		}

		public IEnumerator<UIElement> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

		public virtual void Add(UIElement item)
		{
			_items.Add(item);
			Append(item);
			UpdateOrder();
			RecalculateChildren();
		}

		public virtual bool Remove(UIElement item)
		{
			RemoveChild(item);
			UpdateOrder();
			return _items.Remove(item);
		}

		public virtual void Clear()
		{
			RemoveAllChildren();
			_items.Clear();
		}

		public void SetScrollbar(UIScrollbar scrollbar)
		{
			_scrollbar = scrollbar;
			UpdateScrollbar();
		}

		public void UpdateOrder()
		{
			if (ManualSortMethod != null)
				ManualSortMethod(_items);
			else
				_items.Sort((a, b) => a.CompareTo(b));
			UpdateScrollbar();
		}

		public override void ScrollWheel(UIScrollWheelEvent evt)
		{
			base.ScrollWheel(evt);
			ViewPosition -= evt.ScrollWheelValue;
		}

		/// <summary>Stacks the items in their order, ListPadding apart, moved up by the view position.</summary>
		public override void RecalculateChildren()
		{
			_laidOutAt = ViewPosition;
			float top = 0f;
			foreach (UIElement item in _items)
			{
				// In the game's UIList, the items keep their stacked Top and an inner element is
				// shifted by the scroll. Here, the view position is taken off each item's own Top,
				// so an item's Top reads differently.
				item.Top.Set(top - _laidOutAt, 0f);
				item.Recalculate();
				top += item.GetOuterDimensions().Height + ListPadding;
			}
			_innerListHeight = top;
			UpdateScrollbar();
		}

		private void UpdateScrollbar() => _scrollbar?.SetView(GetInnerDimensions().Height, _innerListHeight);

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (_laidOutAt != ViewPosition)
				RecalculateChildren();
		}
	}

	public partial class UIScrollbar : UIElement
	{
		public enum ColorTheme { Blue }

		private float _viewPosition;
		private float _viewSize = 1f;
		private float _maxViewSize = 20f;

		public UIScrollbar() : this(ColorTheme.Blue) { }

		public UIScrollbar(ColorTheme theme)
		{
			Width.Set(20f, 0f);
			MaxWidth.Set(20f, 0f);
			PaddingTop = 5f;
			PaddingBottom = 5f;
		}

		public float ViewPosition
		{
			get => _viewPosition;
			set => _viewPosition = MathHelper.Clamp(value, 0f, Math.Max(0f, _maxViewSize - _viewSize));
		}

		public bool CanScroll => _maxViewSize != _viewSize;

		public void SetView(float viewSize, float maxViewSize)
		{
			_viewSize = MathHelper.Clamp(viewSize, 0f, maxViewSize);
			_maxViewSize = maxViewSize;
			ViewPosition = _viewPosition;
		}

		/// <summary>A press on the bar moves the view to the same share of the list.</summary>
		public override void LeftMouseDown(UIMouseEvent evt)
		{
			base.LeftMouseDown(evt);
			CalculatedStyle inner = GetInnerDimensions();
			// This only jumps the view; the game's scroll bar can also grab its handle and drag
			// it.
			if (inner.Height > 0f)
				ViewPosition = (evt.MousePosition.Y - inner.Y) / inner.Height * _maxViewSize - _viewSize / 2f;
		}
	}
}
