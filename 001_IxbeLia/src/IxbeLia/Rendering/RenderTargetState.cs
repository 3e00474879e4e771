using Microsoft.Xna.Framework.Graphics;
using System;
using System.Reflection;

namespace IxbeLia.Rendering
{
	public static class RenderTargetState
	{
		/// <summary>
		/// Null where Texture2D has no such field; Usable then checks only disposal.
		/// </summary>
		private static readonly FieldInfo NativeTexture = typeof(Texture2D).GetField("pComPtr", BindingFlags.Instance | BindingFlags.NonPublic);

		public static bool DeviceReady(GraphicsDevice device) { return device != null && !device.IsDisposed && device.GraphicsDeviceStatus == GraphicsDeviceStatus.Normal; }

		// XNA may lose a render target's native object without replacing the managed object.
		public static unsafe bool Usable(RenderTarget2D target)
		{
			if (target == null || target.IsDisposed) return false;
			if (NativeTexture == null) return true;
			// A read that throws counts as usable, the same as a missing field.
			try { return new IntPtr(Pointer.Unbox(NativeTexture.GetValue(target))) != IntPtr.Zero; }
			catch (Exception) { return true; }
		}
	}
}
