/*
 * Creates its own ImGui context with a font and theme, and each EndFrame closes whatever the frame
 * left open, finalizes ImGui's draw data and draws it through a BasicEffect. Vertices and indices
 * from every command list are packed into one pair of dynamic buffers that grow as needed. Each
 * draw command is then drawn with its clip rectangle as the scissor and its texture looked up from
 * the ids BindTexture hands out. Device states changed for drawing are put back afterwards. The
 * recovery state is static and shared, and RecoverFromErrors does nothing until StoreErrorState
 * has created and filled it.
 */
using ImGuiNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace IxbeLia.Plugins
{
    // draws ImGui on the game's graphics device; before each frame is rendered it resets
    // ImGui's end-of-frame bookkeeping so unbalanced Begin/End calls don't assert.
    public sealed partial class ImGuiRenderer
    {
        GraphicsDevice _device;
        BasicEffect _effect;
        IntPtr? _fontTextureId;
        DynamicVertexBuffer _vertexBuffer;
        DynamicIndexBuffer _indexBuffer;
        /// <summary>
        /// Unmanaged ANSI copy of the ini path; ImGui holds a pointer to it through IniFilename, so
        /// it has to stay allocated after SetIniFile returns.
        /// </summary>
        IntPtr _iniPath;

        /// <summary>
        /// Native cimgui exports, declared here with cdecl: the state of ImGui's stacks is stored
        /// when a frame starts, and whatever a frame left open is closed back to it.
        /// </summary>
        [DllImport("cimgui", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ImGuiErrorRecoveryState_ImGuiErrorRecoveryState();
        [DllImport("cimgui", CallingConvention = CallingConvention.Cdecl)]
        static extern void igErrorRecoveryStoreState(IntPtr state);
        [DllImport("cimgui", CallingConvention = CallingConvention.Cdecl)]
        static extern void igErrorRecoveryTryToRecoverState(IntPtr state);

        /// <summary>
        /// Shared by every renderer; it stays zero until the first StoreErrorState call creates it.
        /// </summary>
        static IntPtr _errorState;

        /// <summary>
        /// Creates the native state object once, then snapshots ImGui's current stacks into it on
        /// each call; a later RecoverFromErrors unwinds back to the latest snapshot.
        /// </summary>
        static void StoreErrorState()
        {
            if (_errorState == IntPtr.Zero)
                _errorState = ImGuiErrorRecoveryState_ImGuiErrorRecoveryState();
            igErrorRecoveryStoreState(_errorState);
        }

        /// <summary>
        /// Culling is off because ImGui does not keep a consistent triangle winding, and the
        /// scissor test must be on for the per-command ScissorRectangle in DrawCommands to clip
        /// anything.
        /// </summary>
        readonly RasterizerState _rasterizer = new RasterizerState
        {
            CullMode = CullMode.None,
            ScissorTestEnable = true,
            FillMode = FillMode.Solid
        };

        /// <summary>
        /// DrawCommands skips any command whose id is missing here, mapped to null or mapped to a
        /// disposed texture.
        /// </summary>
        readonly Dictionary<IntPtr, Texture2D> _textures = new Dictionary<IntPtr, Texture2D>();
        /// <summary>
        /// Ids start at 1 and only increase, so id zero is never issued and an id is not reused
        /// after UnbindTexture.
        /// </summary>
        int _nextTextureId = 1;
        Vertex[] _vertices = new Vertex[0];
        ushort[] _indices = new ushort[0];

        // iniPath: where ImGui saves this UI's window layout; null keeps everything in memory.
        public ImGuiRenderer(GraphicsDevice device, string iniPath)
        {
            _device = device;

            // The new context is made current so every later ImGui call, including GetIO on the
            // next line, goes to it.
            ImGui.SetCurrentContext(ImGui.CreateContext());
            var io = ImGui.GetIO();
            SetIniFile(io, iniPath);
            io.BackendFlags |= ImGuiBackendFlags.HasMouseCursors;

            // World and View stay identity; DrawCommands sets Projection each frame from the
            // viewport size.
            _effect = new BasicEffect(device)
            {
                TextureEnabled = true,
                VertexColorEnabled = true,
                World = Matrix.Identity,
                View = Matrix.Identity
            };

            LoadFonts(io);
            ImGuiTheme.Apply();
        }

        /// <summary>
        /// A null or empty path sets IniFilename to null, so ImGui neither loads nor saves a
        /// layout; otherwise ImGui is given the unmanaged copy kept in _iniPath.
        /// </summary>
        unsafe void SetIniFile(ImGuiIOPtr io, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                io.NativePtr->IniFilename = null;
                return;
            }
            _iniPath = Marshal.StringToHGlobalAnsi(path);
            io.NativePtr->IniFilename = (byte*)_iniPath;
        }

        /// <summary>
        /// Tries Segoe UI at 17 pixels from the system fonts folder. If the file is missing,
        /// loading throws, or ImGui returns a null font, the built-in default font is added
        /// instead; the atlas is rebuilt after either path.
        /// </summary>
        unsafe void LoadFonts(ImGuiIOPtr io)
        {
            string font = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "segoeui.ttf");
            bool loaded = false;
            if (File.Exists(font))
            {
                try
                {
                    var result = io.Fonts.AddFontFromFileTTF(font, 17);
                    loaded = result.NativePtr != null;
                }
                catch
                {
                }
            }
            if (!loaded)
                io.Fonts.AddFontDefault();
            RebuildFontAtlas();
        }

        /// <summary>
        /// Binding the same texture twice gives two ids, and both stay in the map until each is
        /// unbound.
        /// </summary>
        public IntPtr BindTexture(Texture2D texture)
        {
            IntPtr id = new IntPtr(_nextTextureId++);
            _textures[id] = texture;
            return id;
        }

        /// <summary>
        /// Removing an id that was never bound does nothing; commands that still use a removed id
        /// are skipped when drawn.
        /// </summary>
        public void UnbindTexture(IntPtr id)
        {
            _textures.Remove(id);
        }

        // resets ImGui's end-of-frame bookkeeping so unbalanced Begin/End calls don't assert.
        public static void RecoverFromErrors()
        {
            if (_errorState != IntPtr.Zero)
                igErrorRecoveryTryToRecoverState(_errorState);
        }

        /// <summary>
        /// Open windows and stacks are closed first so that ImGui.Render can finalize a balanced
        /// frame; only then is its draw data drawn.
        /// </summary>
        public void EndFrame()
        {
            RecoverFromErrors();
            ImGui.Render();
            Render(ImGui.GetDrawData());
        }

        void Render(ImDrawDataPtr drawData)
        {
            // Nothing is drawn and no device state is touched when the frame produced no vertices.
            if (drawData.CmdListsCount == 0 || drawData.TotalVtxCount == 0)
                return;

            var previousScissor = _device.ScissorRectangle;
            var previousBlend = _device.BlendState;
            var previousRasterizer = _device.RasterizerState;
            var previousDepthStencil = _device.DepthStencilState;
            var previousSampler = _device.SamplerStates[0];

            // The finally block restores the saved states and unbinds both buffers even if drawing
            // throws, so the game's later drawing is unaffected.
            try
            {
                // ImGui's vertex colors use straight alpha, hence NonPremultiplied; depth testing
                // is off so the UI lands over whatever the game drew.
                _device.BlendState = BlendState.NonPremultiplied;
                _device.RasterizerState = _rasterizer;
                _device.DepthStencilState = DepthStencilState.None;
                _device.SamplerStates[0] = SamplerState.LinearClamp;

                UploadBuffers(drawData);
                DrawCommands(drawData);
            }
            finally
            {
                _device.ScissorRectangle = previousScissor;
                _device.BlendState = previousBlend;
                _device.RasterizerState = previousRasterizer;
                _device.DepthStencilState = previousDepthStencil;
                _device.SamplerStates[0] = previousSampler;
                _device.SetVertexBuffer(null);
                _device.Indices = null;
            }
        }

        unsafe void UploadBuffers(ImDrawDataPtr drawData)
        {
            int vertexCount = drawData.TotalVtxCount;
            int indexCount = drawData.TotalIdxCount;

            // Recreated when it is missing, too small or lost after a device reset. The new size
            // is 1.5 times the need with a floor: 5000 vertices gives max(7500, 4096) = 7500, and
            // 1000 gives 4096. The staging array is resized with it.
            if (_vertexBuffer == null || _vertexBuffer.VertexCount < vertexCount || _vertexBuffer.IsContentLost)
            {
                _vertexBuffer?.Dispose();
                int newSize = Math.Max(vertexCount * 3 / 2, 4096);
                _vertexBuffer = new DynamicVertexBuffer(_device, Vertex.Declaration, newSize, BufferUsage.WriteOnly);
                _vertices = new Vertex[newSize];
            }

            if (_indexBuffer == null || _indexBuffer.IndexCount < indexCount || _indexBuffer.IsContentLost)
            {
                _indexBuffer?.Dispose();
                // Same rule for indices with a floor of 8192, so 10000 indices gives 15000.
                int newSize = Math.Max(indexCount * 3 / 2, 8192);
                _indexBuffer = new DynamicIndexBuffer(_device, IndexElementSize.SixteenBits, newSize, BufferUsage.WriteOnly);
                _indices = new ushort[newSize];
            }

            int vertexOffset = 0;
            int indexOffset = 0;

            fixed (Vertex* vertexPtr = _vertices)
            fixed (ushort* indexPtr = _indices)
            {
                for (int i = 0; i < drawData.CmdListsCount; i++)
                {
                    var cmdList = drawData.CmdLists[i];
                    // The byte counts rely on Vertex having the same 20-byte layout as ImGui's
                    // vertex, because the copy is raw memory.
                    long vertexBytes = (long)cmdList.VtxBuffer.Size * sizeof(Vertex);
                    long indexBytes = (long)cmdList.IdxBuffer.Size * sizeof(ushort);
                    // The destination size is the room left in the array, so a copy that would
                    // overrun throws instead of writing past the end. The arrays hold at least the
                    // total counts, so the copy fits.
                    Buffer.MemoryCopy((void*)cmdList.VtxBuffer.Data, vertexPtr + vertexOffset,
                        (_vertices.Length - vertexOffset) * sizeof(Vertex), vertexBytes);
                    Buffer.MemoryCopy((void*)cmdList.IdxBuffer.Data, indexPtr + indexOffset,
                        (_indices.Length - indexOffset) * sizeof(ushort), indexBytes);
                    vertexOffset += cmdList.VtxBuffer.Size;
                    indexOffset += cmdList.IdxBuffer.Size;
                }
            }

            // Only the used range is uploaded, and Discard replaces the buffer's previous
            // contents.
            _vertexBuffer.SetData(_vertices, 0, vertexCount, SetDataOptions.Discard);
            _indexBuffer.SetData(_indices, 0, indexCount, SetDataOptions.Discard);
        }

        void DrawCommands(ImDrawDataPtr drawData)
        {
            _device.SetVertexBuffer(_vertexBuffer);
            _device.Indices = _indexBuffer;

            var viewport = _device.Viewport;
            // Maps ImGui's pixel coordinates (origin top-left, y down) to clip space: bottom and
            // top are swapped to flip y, and both axes are shifted by half a pixel.
            _effect.Projection = Matrix.CreateOrthographicOffCenter(0.5f, viewport.Width + 0.5f, viewport.Height + 0.5f, 0.5f, -1f, 1f);
            var viewRect = new Rectangle(0, 0, viewport.Width, viewport.Height);

            int vertexOffset = 0;
            int indexOffset = 0;
            for (int i = 0; i < drawData.CmdListsCount; i++)
            {
                var cmdList = drawData.CmdLists[i];
                for (int j = 0; j < cmdList.CmdBuffer.Size; j++)
                {
                    var cmd = cmdList.CmdBuffer[j];
                    // User callbacks are not run; commands with a callback or with no elements are
                    // skipped.
                    if (cmd.UserCallback != IntPtr.Zero || cmd.ElemCount == 0)
                        continue;

                    var clip = cmd.ClipRect;
                    // ImGui's clip rect holds corners (x1, y1, x2, y2), and these become x, y,
                    // width and height. For example, (10, 20, 110, 70) gives (10, 20, 100, 50),
                    // which is then clamped to the viewport.
                    var scissor = Rectangle.Intersect(viewRect,
                        new Rectangle((int)clip.X, (int)clip.Y, (int)(clip.Z - clip.X), (int)(clip.W - clip.Y)));
                    if (scissor.Width <= 0 || scissor.Height <= 0)
                        continue;
                    if (!_textures.TryGetValue(cmd.TextureId, out var texture) || texture == null || texture.IsDisposed)
                        continue;

                    _device.ScissorRectangle = scissor;
                    _effect.Texture = texture;
                    foreach (var pass in _effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        // Indices are 16-bit and relative to their own list, so the base vertex
                        // (the list offset plus VtxOffset) shifts them into the shared buffer. The
                        // start index is the list offset plus IdxOffset, and an ElemCount of 6
                        // gives 2 triangles.
                        _device.DrawIndexedPrimitives(
                            PrimitiveType.TriangleList,
                            vertexOffset + (int)cmd.VtxOffset, 0, cmdList.VtxBuffer.Size,
                            indexOffset + (int)cmd.IdxOffset, (int)cmd.ElemCount / 3);
                    }
                }
                vertexOffset += cmdList.VtxBuffer.Size;
                indexOffset += cmdList.IdxBuffer.Size;
            }
        }

        /// <summary>
        /// Pack = 1 keeps Position, Uv and Color at 8 + 8 + 4 = 20 bytes in that order, so the raw
        /// copy from ImGui's buffers lines up field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct Vertex : IVertexType
        {
            public Vector2 Position;
            public Vector2 Uv;
            public uint Color;

            /// <summary>
            /// The element offsets 0, 8 and 16 follow the field order, and the packed uint color is
            /// read as a Color element.
            /// </summary>
            public static readonly VertexDeclaration Declaration = new VertexDeclaration(
                sizeof(float) * 2 + sizeof(float) * 2 + 4,
                new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
                new VertexElement(sizeof(float) * 2, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(sizeof(float) * 4, VertexElementFormat.Color, VertexElementUsage.Color, 0)
            );

            VertexDeclaration IVertexType.VertexDeclaration => Declaration;
        }
    }
}
