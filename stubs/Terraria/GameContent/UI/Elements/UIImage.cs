// Stand-in for the game's image elements (UIImage, UIImageButton, UIColoredImageButton,
// UIImageFramed, UISlicedImage, UICyclingImage, UIHorizontalSeparator): they keep their texture
// and look, size themselves to the texture where the game does, and draw nothing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria.UI;

namespace Terraria.GameContent.UI.Elements
{
	public partial class UIImage : UIElement
	{
		private Asset<Texture2D> _texture;
		public float ImageScale = 1f;
		public bool ScaleToFit;
		public bool AllowResizingDimensions = true;
		public Color Color = Color.White;
		public Rectangle? Frame;

		public UIImage() { }

		public UIImage(Asset<Texture2D> texture) { SetImage(texture); }

		public void SetImage(Asset<Texture2D> texture)
		{
			_texture = texture;
			// Sets Width and Height here, where the game's UIImage sets MinWidth and MinHeight; a
			// null asset or texture leaves the size as it was.
			if (AllowResizingDimensions && texture?.Value != null)
			{
				Width.Set(texture.Value.Width, 0f);
				Height.Set(texture.Value.Height, 0f);
			}
		}
	}

	public partial class UIImageButton : UIElement
	{
		private Asset<Texture2D> _texture;
		protected float _visibilityActive = 1f;
		protected float _visibilityInactive = 0.4f;

		public UIImageButton(Asset<Texture2D> texture) { SetImage(texture); }

		public void SetImage(Asset<Texture2D> texture)
		{
			_texture = texture;
			Width.Set(texture.Value.Width, 0f);
			Height.Set(texture.Value.Height, 0f);
		}

		public void SetVisibility(float whenActive, float whenInactive)
		{
			_visibilityActive = MathHelper.Clamp(whenActive, 0f, 1f);
			_visibilityInactive = MathHelper.Clamp(whenInactive, 0f, 1f);
		}
	}

	public partial class UIColoredImageButton : UIElement
	{
		private Asset<Texture2D> _texture;
		private Color _color = Color.White;
		public bool RescaleToSize;

		public UIColoredImageButton(Asset<Texture2D> texture, bool bRounded = false)
		{
			SetImage(texture);
			Width.Set(44f, 0f);
			Height.Set(44f, 0f);
		}

		public void SetImage(Asset<Texture2D> texture) => _texture = texture;
		public void SetColor(Color color) => _color = color;
	}

	public partial class UIImageFramed : UIElement
	{
		private Asset<Texture2D> _texture;
		private Rectangle _frame;
		public Color Color = Color.White;

		public UIImageFramed(Asset<Texture2D> texture, Rectangle frame)
		{
			_texture = texture;
			SetFrame(frame);
		}

		public void SetImage(Asset<Texture2D> texture, Rectangle frame)
		{
			_texture = texture;
			SetFrame(frame);
		}

		public void SetFrame(Rectangle frame)
		{
			_frame = frame;
			Width.Set(frame.Width, 0f);
			Height.Set(frame.Height, 0f);
		}

		public void SetFrame(int frameCountHorizontal, int frameCountVertical, int frameX, int frameY, int sizeOffsetX = 0, int sizeOffsetY = 0) =>
			SetFrame(_texture.Value.Frame(frameCountHorizontal, frameCountVertical, frameX, frameY, sizeOffsetX, sizeOffsetY));
	}

	public partial class UISlicedImage : UIElement
	{
		private Asset<Texture2D> _texture;
		private int _leftSliceDepth;
		private int _rightSliceDepth;
		private int _topSliceDepth;
		private int _bottomSliceDepth;
		public Color Color = Color.White;

		public UISlicedImage(Asset<Texture2D> texture)
		{
			_texture = texture;
			Width.Set(texture.Value.Width, 0f);
			Height.Set(texture.Value.Height, 0f);
		}

		public void SetSliceDepths(int fluff) => _leftSliceDepth = _rightSliceDepth = _topSliceDepth = _bottomSliceDepth = fluff;
	}

	public partial class UICyclingImage : UIElement
	{
		private readonly List<Asset<Texture2D>> _textures;
		private int _currentIndex;

		public UICyclingImage(List<Asset<Texture2D>> textures)
		{
			_textures = textures;
			if (textures.Count > 0)
			{
				Width.Set(textures[0].Value.Width, 0f);
				Height.Set(textures[0].Value.Height, 0f);
			}
		}

		public override void LeftClick(UIMouseEvent evt)
		{
			if (_textures.Count > 0)
				_currentIndex = (_currentIndex + 1) % _textures.Count;
			base.LeftClick(evt);
		}
	}

	public partial class UIHorizontalSeparator : UIElement
	{
		public Color Color = Color.White;

		public UIHorizontalSeparator(int EdgeWidth = 2, bool highlightSideUp = true)
		{
			Width.Set(0f, 1f);
			Height.Set(2f, 0f);
		}
	}
}
