using ImGuiNET;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Plugins
{
    public sealed partial class ImGuiRenderer
    {
        /// <summary>
        /// Uploads ImGui's font atlas as a texture and tells ImGui its id; after fonts change, the
        /// old texture is let go.
        /// </summary>
        public unsafe void RebuildFontAtlas()
        {
            var io = ImGui.GetIO();
            io.Fonts.GetTexDataAsRGBA32(out byte* pixels, out int width, out int height, out int bytesPerPixel);
            var data = new byte[width * height * bytesPerPixel];
            System.Runtime.InteropServices.Marshal.Copy(new System.IntPtr(pixels), data, 0, data.Length);
            var texture = new Texture2D(_device, width, height, false, SurfaceFormat.Color);
            texture.SetData(data);
            if (_fontTextureId.HasValue)
                UnbindTexture(_fontTextureId.Value);
            _fontTextureId = BindTexture(texture);
            io.Fonts.SetTexID(_fontTextureId.Value);
            io.Fonts.ClearTexData();
        }

        /// <summary>Starts an ImGui frame the size of the screen, with this frame's input.</summary>
        public void BeginFrame(ImGuiIOPtr io)
        {
            var viewport = _device.Viewport;
            io.DisplaySize = new System.Numerics.Vector2(viewport.Width, viewport.Height);
            io.DisplayFramebufferScale = System.Numerics.Vector2.One;
            ImGuiInput.Feed(io);
            ImGui.NewFrame();
            StoreErrorState();
        }
    }
}
