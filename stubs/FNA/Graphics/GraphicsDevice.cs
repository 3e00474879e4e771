// Stand-in for FNA's graphics device: it keeps the state the game sets (viewport, scissor,
// render targets, states) and draws nothing. No renderer is rebuilt.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public struct Viewport
	{
		public Viewport(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; MinDepth = 0f; MaxDepth = 1f; }
		public Viewport(Rectangle bounds) : this(bounds.X, bounds.Y, bounds.Width, bounds.Height) { }
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public float MinDepth { get; set; }
		public float MaxDepth { get; set; }
		public Rectangle Bounds { get => new Rectangle(X, Y, Width, Height); set { X = value.X; Y = value.Y; Width = value.Width; Height = value.Height; } }
		public float AspectRatio => Height == 0 ? 0f : (float)Width / Height;
	}

	public class PresentationParameters
	{
		/// <summary>
		/// The back buffer starts at 1920 by 1080 here; FNA's GraphicsDeviceManager defaults to 800
		/// by 480.
		/// </summary>
		public int BackBufferWidth { get; set; } = 1920;
		public int BackBufferHeight { get; set; } = 1080;
		public bool IsFullScreen { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }
	}

	public class TextureCollection
	{
		private readonly Texture[] textures = new Texture[16];
		public Texture this[int index] { get => textures[index]; set => textures[index] = value; }
	}

	public class BlendState
	{
		public static readonly BlendState AlphaBlend = new BlendState();
		public static readonly BlendState Additive = new BlendState();
		public static readonly BlendState NonPremultiplied = new BlendState();
		public static readonly BlendState Opaque = new BlendState();
	}

	public class SamplerState
	{
		public static readonly SamplerState PointClamp = new SamplerState();
		public static readonly SamplerState PointWrap = new SamplerState();
		public static readonly SamplerState LinearClamp = new SamplerState();
		public static readonly SamplerState LinearWrap = new SamplerState();
		public static readonly SamplerState AnisotropicClamp = new SamplerState();
		public static readonly SamplerState AnisotropicWrap = new SamplerState();
	}

	public class DepthStencilState
	{
		public static readonly DepthStencilState None = new DepthStencilState();
		public static readonly DepthStencilState Default = new DepthStencilState();
		public static readonly DepthStencilState DepthRead = new DepthStencilState();
	}

	public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }

	public enum FillMode { Solid, WireFrame }

	public enum GraphicsDeviceStatus { Normal, Lost, NotReset }

	public class SamplerStateCollection
	{
		private readonly SamplerState[] states = new SamplerState[16];
		public SamplerState this[int index] { get => states[index]; set => states[index] = value; }
	}

	public sealed class GraphicsAdapter
	{
		public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();
		public string Description => "Headless stand-in";
	}

	/// <summary>A render target as bound to the device.</summary>
	public struct RenderTargetBinding
	{
		public RenderTargetBinding(RenderTarget2D renderTarget) { RenderTarget = renderTarget; }
		public Texture RenderTarget { get; }
		public static implicit operator RenderTargetBinding(RenderTarget2D renderTarget) => new RenderTargetBinding(renderTarget);
	}

	public class RasterizerState
	{
		public static readonly RasterizerState CullNone = new RasterizerState();
		/// <summary>
		/// None of these presets sets CullMode, so all three report CullMode.None; in FNA,
		/// CullClockwise and CullCounterClockwise report their matching cull faces.
		/// </summary>
		public static readonly RasterizerState CullClockwise = new RasterizerState();
		public static readonly RasterizerState CullCounterClockwise = new RasterizerState();
		public CullMode CullMode { get; set; }
		public FillMode FillMode { get; set; }
		public bool ScissorTestEnable { get; set; }
	}

	public class GraphicsDevice : IDisposable
	{
		public GraphicsDevice()
		{
			PresentationParameters = new PresentationParameters();
			Viewport = new Viewport(0, 0, PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight);
			ScissorRectangle = Viewport.Bounds;
		}

		public Viewport Viewport { get; set; }
		public Rectangle ScissorRectangle { get; set; }
		public PresentationParameters PresentationParameters { get; }
		public TextureCollection Textures { get; } = new TextureCollection();
		public SamplerStateCollection SamplerStates { get; } = new SamplerStateCollection();
		public IndexBuffer Indices { get; set; }
		public bool IsDisposed { get; private set; }
		/// <summary>
		/// Fixed at Normal: this device is never lost or reset.
		/// </summary>
		public GraphicsDeviceStatus GraphicsDeviceStatus => GraphicsDeviceStatus.Normal;
		public RasterizerState RasterizerState { get; set; } = RasterizerState.CullCounterClockwise;
		public BlendState BlendState { get; set; } = BlendState.Opaque;
		public DepthStencilState DepthStencilState { get; set; } = DepthStencilState.Default;

		private RenderTargetBinding[] targets = new RenderTargetBinding[0];
		public void SetRenderTarget(RenderTarget2D target) => targets = target == null ? new RenderTargetBinding[0] : new RenderTargetBinding[] { target };
		public void SetRenderTargets(params RenderTargetBinding[] renderTargets) => targets = renderTargets == null ? new RenderTargetBinding[0] : (RenderTargetBinding[])renderTargets.Clone();
		public RenderTargetBinding[] GetRenderTargets() => (RenderTargetBinding[])targets.Clone();
		/// <summary>Nothing is drawn, but clearing a bound render target sets its pixels.</summary>
		public void Clear(Color color)
		{
			// With no render target bound nothing is cleared, as there is no back buffer here; FNA
			// clears the back buffer in that case.
			foreach (RenderTargetBinding binding in targets)
				if (binding.RenderTarget is Texture2D target) target.Fill(color);
		}
		public void SetVertexBuffer(VertexBuffer vertexBuffer) { }
		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
		public void Dispose() => IsDisposed = true;
	}
}
