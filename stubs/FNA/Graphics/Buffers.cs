// Stand-in for FNA's vertex and index buffers, vertex declarations and BasicEffect: they keep
// their sizes and settings; nothing is uploaded to a device or drawn.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum BufferUsage { None, WriteOnly }
	public enum SetDataOptions { None, Discard, NoOverwrite }
	public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
	public enum PrimitiveType { TriangleList, TriangleStrip, LineList, LineStrip }
	public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color }
	public enum VertexElementUsage { Position, Color, TextureCoordinate }

	public struct VertexElement
	{
		/// <summary>
		/// The arguments are dropped here; FNA's VertexElement keeps the offset, format, usage and
		/// usage index.
		/// </summary>
		public VertexElement(int offset, VertexElementFormat elementFormat, VertexElementUsage elementUsage, int usageIndex) { }
	}

	public class VertexDeclaration
	{
		public VertexDeclaration(int vertexStride, params VertexElement[] elements) { }
	}

	public interface IVertexType
	{
		VertexDeclaration VertexDeclaration { get; }
	}

	public class VertexBuffer : GraphicsResource
	{
		public VertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage bufferUsage)
		{
			GraphicsDevice = graphicsDevice; VertexCount = vertexCount;
		}
		public int VertexCount { get; }
		/// <summary>
		/// Data, range and options are ignored here, where FNA copies the data into the buffer on
		/// the device.
		/// </summary>
		public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct { }
	}

	public class DynamicVertexBuffer : VertexBuffer
	{
		public DynamicVertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage bufferUsage)
			: base(graphicsDevice, vertexDeclaration, vertexCount, bufferUsage) { }
		/// <summary>
		/// Fixed at false in this stub; FNA reports whether the device lost the buffer's contents.
		/// </summary>
		public bool IsContentLost => false;
	}

	public class IndexBuffer : GraphicsResource
	{
		public IndexBuffer(GraphicsDevice graphicsDevice, IndexElementSize indexElementSize, int indexCount, BufferUsage bufferUsage)
		{
			GraphicsDevice = graphicsDevice; IndexCount = indexCount;
		}
		public int IndexCount { get; }
		public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct { }
	}

	public class DynamicIndexBuffer : IndexBuffer
	{
		public DynamicIndexBuffer(GraphicsDevice graphicsDevice, IndexElementSize indexElementSize, int indexCount, BufferUsage bufferUsage)
			: base(graphicsDevice, indexElementSize, indexCount, bufferUsage) { }
		public bool IsContentLost => false;
	}

	public class EffectPass
	{
		public void Apply() { }
	}

	public class EffectTechnique
	{
		public List<EffectPass> Passes { get; } = new List<EffectPass> { new EffectPass() };
	}

	public class BasicEffect : Effect
	{
		public BasicEffect(GraphicsDevice device) { GraphicsDevice = device; }
		public bool TextureEnabled { get; set; }
		public bool VertexColorEnabled { get; set; }
		public Matrix World { get; set; } = Matrix.Identity;
		public Matrix View { get; set; } = Matrix.Identity;
		public Matrix Projection { get; set; } = Matrix.Identity;
		public Texture2D Texture { get; set; }
	}
}
